/*
 * Keeps the AppCacheDTO entries as one JSON array under the app-cache settings key through
 * AppSettings. FindAllAsync is the only read path: every other method calls it, changes the list
 * in memory and, for writes, serializes the whole list back with SetAppCache. Entries are matched
 * by Id, and InsertAsync does not check whether that Id already exists. Caught exceptions are
 * thrown again, so callers see the same exception object.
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
    public class AppCacheRepository : BaseRepositoryAsync<AppCacheDTO>, IAppCacheRepository
    {
        public override async Task<IEnumerable<AppCacheDTO>> FindAllAsync()
        {
            try
            {
                var cacheList =  JsonConvert.DeserializeObject<IEnumerable<AppCacheDTO>>(await AppSettings.GetAppCache());
                // Null comes back when the stored string is the empty default or the JSON literal
                // null; substituting an empty list means callers never handle null.
                if(cacheList == null)
                {
                    cacheList = new List<AppCacheDTO>();
                }
                return cacheList;
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        public override async Task<IEnumerable<AppCacheDTO>> FindAsync(Func<AppCacheDTO, bool> predicate)
        {
            try
            {
                // ToList applies the predicate immediately to this snapshot, so later writes to
                // storage do not change the returned result.
                return (await FindAllAsync()).Where(predicate).ToList();
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
        public override async Task InsertAsync(AppCacheDTO entity)
        {
            try
            {
                var list = (await FindAllAsync()).ToList();
                list.Add(entity);
                await AppSettings.SetAppCache(JsonConvert.SerializeObject(list));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task UpdateAsync(AppCacheDTO entity)
        {
            try
            {
                IEnumerable<AppCacheDTO> list = await FindAllAsync();
                var newList = list.ToList();
                // entityToRemove is an instance from the same deserialized collection that newList
                // was copied from, so Remove finds it by reference. Only the first match is
                // removed and the new entity is appended, so [1,2,3] updated with Id 2 becomes
                // [1,3,2']. If no Id matches, nothing is removed and the call acts as an insert.
                var entityToRemove = list?.Where(c => c.Id == entity.Id)?.FirstOrDefault();
                newList.Remove(entityToRemove);

                newList.Add(entity);
                await AppSettings.SetAppCache(JsonConvert.SerializeObject(newList));
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public override async Task DeleteAsync(AppCacheDTO entity)
        {
            try
            {
                IEnumerable<AppCacheDTO> list = await FindAllAsync();
                var entityToRemove = list.Where(p => p.Id == entity.Id).FirstOrDefault();
                var newList = list.ToList();
                newList.Remove(entityToRemove);

                await AppSettings.SetAppCache(JsonConvert.SerializeObject(newList));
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
                var list = await FindAllAsync();
                // Writes an empty JSON array, which FindAllAsync then reads back as an empty list.
                await AppSettings.SetAppCache(JsonConvert.SerializeObject(new List<AppCacheDTO>()));
            }
            catch(Exception ex)
            {
                throw ex;
            }
        }
    }
}
