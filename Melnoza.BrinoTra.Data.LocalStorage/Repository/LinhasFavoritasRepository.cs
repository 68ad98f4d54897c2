/*
 * Stores favourite lines, as LinhaTarifaDTO entries, in one JSON array under the favourite-lines
 * settings key through AppSettings. Every method runs in Task.Run, loads the full list with
 * FindAllAsync, edits it in memory and writes the whole list back. Entries are identified by the
 * pair of UsuarioId and line.code, not by an Id. The same line code can therefore be stored for
 * different users, and each copy is matched separately.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.LocalStorage.Repository
{
    public class LinhasFavoritasRepository : BaseRepositoryAsync<LinhaTarifaDTO>, ILinhasFavoritasRepository
    {
        public override async Task<IEnumerable<LinhaTarifaDTO>> FindAllAsync()
        {
            try
            {
                return await Task.Run(async () =>
                {
                    // A null result from an empty or never-written stored string becomes an empty
                    // list.
                    var cacheList = JsonConvert.DeserializeObject<IEnumerable<LinhaTarifaDTO>>(await AppSettings.GetLinhasFavoritas());
                    if (cacheList == null)
                    {
                        cacheList = new List<LinhaTarifaDTO>();
                    }
                    return cacheList;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override async Task<IEnumerable<LinhaTarifaDTO>> FindAsync(Func<LinhaTarifaDTO, bool> predicate)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    return (await FindAllAsync()).Where(predicate).ToList();
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override async Task InsertAsync(LinhaTarifaDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    // Insert does not check the UsuarioId and line.code pair, so adding an
                    // existing favourite stores a duplicate. Update and Delete then act only on
                    // the first copy.
                    var list = (await FindAllAsync()).ToList();
                    list.Add(entity);
                    await AppSettings.SetLinhasFavoritas(JsonConvert.SerializeObject(list));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task UpdateAsync(LinhaTarifaDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = await FindAllAsync();
                    var newList = list.ToList();
                    // Both the stored entries and the incoming entity need a non-null line, or
                    // reading line.code throws and the catch throws the exception again. For
                    // example, with entries (u1,A) and (u2,A), updating (u2,A) removes the second
                    // entry and appends the new one, leaving (u1,A) untouched.
                    var entityToRemove = list?.Where(c=> c.UsuarioId == entity.UsuarioId && c.line.code == entity.line.code)?.FirstOrDefault();
                    newList.Remove(entityToRemove);

                    newList.Add(entity);
                    await AppSettings.SetLinhasFavoritas(JsonConvert.SerializeObject(newList));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task DeleteAsync(LinhaTarifaDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = await FindAllAsync();
                    // If no entry matches the pair, entityToRemove is null, nothing is removed,
                    // and the list is written back unchanged.
                    var entityToRemove = list.Where(l => l.UsuarioId == entity.UsuarioId && l.line.code == entity.line.code).FirstOrDefault();
                    var newList = list.ToList();
                    newList.Remove(entityToRemove);

                    await AppSettings.SetLinhasFavoritas(JsonConvert.SerializeObject(newList));

                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task DeleteAllAsync()
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = await FindAllAsync();
                    // Clears the favourites of every user at once, not just those of one
                    // UsuarioId.
                    await AppSettings.SetLinhasFavoritas(JsonConvert.SerializeObject(new List<LinhaTarifaDTO>()));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
