/*
 * Passes state and city lookups through to a REST address service using the given base URL and
 * security context. City lookups first require a state id, and the shorter overload passes a null
 * city id to the full one.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class EnderecoServices : DisposableObject, IEnderecoServices
    {
        protected IEnderecoRestService _enderecoRestService;
        public EnderecoServices(IEnderecoRestService enderecoRestService)
        {
            _enderecoRestService = enderecoRestService;
        }

        /// <summary>
        /// No input is checked here; the result comes straight from the REST service.
        /// </summary>
        public async Task<ICollection<EstadoDTO>> ConsultarEstados(string urlBase, PracaSegurancaDTO pracaSeguranca)
        {
            try
            {
                return await _enderecoRestService.ConsultarEstados(urlBase, pracaSeguranca);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        public async Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId)
        {
            // The null city id leaves it to the REST service to decide which cities to return.
            return await ConsultarCidades(urlBase, pracaSeguranca, estadoId, null);
        }

        public async Task<ICollection<CidadeDTO>> ConsultarCidades(string urlBase, PracaSegurancaDTO pracaSeguranca, int estadoId, string cidadeId)
        {
            try
            {
                // Only zero counts as a missing state. Negative ids reach the REST service
                // unchanged.
                if (estadoId == 0)
                {
                    throw new DomainValidationException("Informe o estado.");
                }

                return await _enderecoRestService.ConsultarCidades(urlBase, pracaSeguranca, estadoId, cidadeId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

    }
}
