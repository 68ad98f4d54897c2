/*
 * Keeps one app-cache record in a repository. Each of the four public operations reads every
 * stored record and works only on the first one, so whichever entry the repository lists first is
 * treated as the cache. The save operations upsert: they insert a new record when none exists and
 * otherwise change fields on the existing record, so they can be called in any order. The password
 * login and the social login each set the login-mode flag, and the social login also blanks the
 * username and password. Repository exceptions pass back to the caller.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Linq;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class AppServices : DisposableObject, IAppServices
    {
        /// <summary>
        /// Injected once through the constructor and never checked for null, so a null repository
        /// fails only when an operation first runs.
        /// </summary>
        protected IAppCacheRepository _appCacheRepository;


        public AppServices(IAppCacheRepository appCacheRepository)
        {
            _appCacheRepository = appCacheRepository;
        }


        #region Métodos IAppServices
        public async Task<AppCacheDTO> GetAppCache()
        {
            try
            {
                var appCacheList = await _appCacheRepository.FindAllAsync();
                // Returns null when the repository holds no record, so callers must handle a
                // missing cache.
                return appCacheList.FirstOrDefault();
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        public async Task SalvarPracaAppCache(int pracaId)
        {
            try
            {
                var appCacheList = await _appCacheRepository.FindAllAsync();
                var appCache = appCacheList.FirstOrDefault();

                // For example, a first SalvarPracaAppCache(5) on an empty store takes this branch
                // and inserts a record with PracaId 5. A later call with 7 finds that record and
                // updates it in place.
                if (appCache == null)
                {
                    // Only PracaId is set here, so every other field keeps the AppCacheDTO
                    // default, including Id.
                    appCache = new AppCacheDTO
                    {
                        PracaId = pracaId,
                    };

                    await _appCacheRepository.InsertAsync(appCache);
                }
                else
                {
                    // Only PracaId changes, which keeps any stored login data intact.
                    appCache.PracaId = pracaId;
                    await _appCacheRepository.UpdateAsync(appCache);
                }
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        public async Task SalvarLoginAppCache(string login)
        {
            try
            {
                var appCacheList = await _appCacheRepository.FindAllAsync();
                var appCache = appCacheList.FirstOrDefault();

                if (appCache == null)
                {
                    // Creates the record with a fresh Guid and the social flag off.
                    appCache = new AppCacheDTO
                    {
                        Id = Guid.NewGuid(),
                        Username = login,
                        LoginSocialHabilitado = false,

                    };

                    await _appCacheRepository.InsertAsync(appCache);
                }
                else
                {
                    // SocialId and SocialToken are left as stored, so only LoginSocialHabilitado
                    // tells which login mode is active.
                    appCache.Username = login;
                    appCache.LoginSocialHabilitado = false;
                    await _appCacheRepository.UpdateAsync(appCache);
                }
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }

        public async Task SalvarLoginSocialAppCache(string socialId, string socialToken)
        {
            try
            {
                var appCacheList = await _appCacheRepository.FindAllAsync();
                var appCache = appCacheList.FirstOrDefault();

                if (appCache == null)
                {
                    // Username and Password are set to empty strings rather than left null, and
                    // the social flag is on.
                    appCache = new AppCacheDTO
                    {
                        Id = Guid.NewGuid(),
                        Username = string.Empty,
                        Password = string.Empty,
                        LoginSocialHabilitado = true,
                        SocialId = socialId,
                        SocialToken = socialToken
                    };

                    await _appCacheRepository.InsertAsync(appCache);
                }
                else
                {
                    // Empties the credentials of an earlier password login before storing the
                    // social id and token.
                    appCache.Username = string.Empty;
                    appCache.Password = string.Empty;
                    appCache.LoginSocialHabilitado = true;
                    appCache.SocialId = socialId;
                    appCache.SocialToken = socialToken;
                    await _appCacheRepository.UpdateAsync(appCache);
                }
            }
            catch (Exception ex)
            {
                //cada camada tem a sua resposabilidade, apartir do domínio, não existe o conceito "Log"
                throw ex;
            }
        }
        #endregion


    }
}
