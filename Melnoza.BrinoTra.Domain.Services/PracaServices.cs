/*
 * Forwards the base URL, pin and device id to the injected IPracaRestService, plus pracaId for a
 * single lookup, and returns its PracaDTO results unchanged. No validation or caching is added.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class PracaServices : DisposableObject, IPracaServices
    {
        /// <summary>
        /// Protected, so subclasses can reach the same REST service. In this class it is assigned
        /// only in the constructor.
        /// </summary>
        protected IPracaRestService _pracaRestService;

        public PracaServices(IPracaRestService pracaRestService)
        {
            _pracaRestService = pracaRestService;
        }

        public async Task<IEnumerable<PracaDTO>> ListarPracas(string urlBase, string pin, string deviceId)
        {
            try
            {
                return await _pracaRestService.ListarPracas(urlBase, pin, deviceId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<PracaDTO> BuscarPraca(string urlBase, string pin, string deviceId, int pracaId)
        {
            try
            {
                return await _pracaRestService.BuscarPraca(urlBase, pin, deviceId, pracaId);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
