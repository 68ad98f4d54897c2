/*
 * Keeps the CartaoDTO entries as one JSON array under the cards settings key. Every method loads
 * the full list through FindAllAsync, edits it in memory and writes all of it back through
 * SetCartoes. Each method body is wrapped in Task.Run, so the work starts on the thread pool.
 * Awaiting that task brings any exception back into the surrounding catch, which throws it again.
 * Cards are matched by Id.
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
    public class CartoesRepository : BaseRepositoryAsync<CartaoDTO>, ICartoesRepository
    {
        public override async Task<IEnumerable<CartaoDTO>> FindAllAsync()
        {
            try
            {
                return await Task.Run(async () =>
                {
                    // An empty stored string deserializes to null, and it is replaced with an
                    // empty list so callers always get a collection.
                    var cacheList = JsonConvert.DeserializeObject<IEnumerable<CartaoDTO>>(await AppSettings.GetCartoes());
                    if (cacheList == null)
                    {
                        cacheList = new List<CartaoDTO>();
                    }
                    return cacheList;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override async Task<IEnumerable<CartaoDTO>> FindAsync(Func<CartaoDTO, bool> predicate)
        {
            try
            {
                return await Task.Run(async () =>
                {
                    // FindAllAsync starts its own Task.Run inside this one. ToList makes the
                    // filter run now rather than when the caller enumerates the result.
                    return (await FindAllAsync()).Where(predicate).ToList();
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        public override async Task InsertAsync(CartaoDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = (await FindAllAsync()).ToList();
                    list.Add(entity);
                    await  AppSettings.SetCartoes(JsonConvert.SerializeObject(list));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task UpdateAsync(CartaoDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = await FindAllAsync();
                    var newList = list.ToList();
                    // Only the first card with this Id is removed, and the new card is appended,
                    // so an updated card moves to the end of the list. If no Id matches, the card
                    // is simply added.
                    var entityToRemove = list?.Where(c => c.Id == entity.Id)?.FirstOrDefault();
                    newList.Remove(entityToRemove);

                    newList.Add(entity);
                    await AppSettings.SetCartoes(JsonConvert.SerializeObject(newList));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task DeleteAsync(CartaoDTO entity)
        {
            try
            {
                await Task.Run(async () =>
                {
                    var list = await FindAllAsync();
                    var entityToRemove = list.Where(p => p.Id == entity.Id).FirstOrDefault();
                    var newList = list.ToList();
                    // Removing the instance taken from the same deserialized list works by
                    // reference. An unknown Id leaves the entries unchanged, but the list is still
                    // written back.
                    newList.Remove(entityToRemove);

                    await AppSettings.SetCartoes(JsonConvert.SerializeObject(newList));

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
                    await  AppSettings.SetCartoes(JsonConvert.SerializeObject(new List<CartaoDTO>()));
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
