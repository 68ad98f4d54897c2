/*
 * Looks up a user's transport cards through a REST service and reshapes them for the caller, and
 * keeps user-chosen card names in a local repository. The query methods check their input, fetch
 * raw cards remotely and pass them to ProcessarCartoesUsuario. That method takes each card's name
 * from the repository and splits the card into one copy per eligible area. Adding a card first
 * checks that its area types match the caller's allowed types. Removing a card goes straight to
 * the REST service, and naming a card only touches the repository. Every method catches an
 * exception and throws it again.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.DB;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Melnoza.BrinoTra.Domain.Services
{
    public class CartaoServices : DisposableObject, ICartaoServices
    {
        /// <summary>
        /// Remote source for card data and for adding or removing cards.
        /// </summary>
        protected ICartaoRestService _cartaoRestService;

        /// <summary>
        /// Local store of card names, matched by user id and serial number.
        /// </summary>
        protected ICartoesRepository _cartoesRepository;
        public CartaoServices(ICartaoRestService cartaoRestService, ICartoesRepository cartoesRepository)
        {
            _cartaoRestService = cartaoRestService;
            _cartoesRepository = cartoesRepository;
        }

        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId)
        {
            try
            {
                return await ConsultarCartoes(urlBase, pracaSeguranca, null, usuarioId, false, null);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Passing null for tiposPermitidos turns off the type filter in ProcessarCartoesUsuario.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca,  ICollection<int> tiposPermitidos, string usuarioId, bool areaPrioritaria, string numeroSerieCartao = "")
        {
            try
            {
                // Rejects a null, empty or whitespace-only user id before any remote call is made.
                if (string.IsNullOrEmpty(usuarioId) || string.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }
                IEnumerable<CartaoDTO> cartoes = await _cartaoRestService.ConsultarCartoes(urlBase, pracaSeguranca, usuarioId, numeroSerieCartao);

                // Recharge filtering is always on for this query; areaPrioritaria chooses whether
                // prioritized areas are preferred.
                return await ProcessarCartoesUsuario(cartoes, tiposPermitidos, true, areaPrioritaria, usuarioId);
              
          
            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Returns one clone of a card for each of its areas that passes the recharge, priority and
        /// type filters, with the area set in AreaPermiteRecarga, so a card can appear several
        /// times or not at all.
        /// </summary>
        private async Task<IEnumerable<CartaoDTO>> ProcessarCartoesUsuario(IEnumerable<CartaoDTO> cartoes,  ICollection<int> tiposPermitidos, bool permiteRecarga, bool areaPrioritaria, string usuarioId)
        {
            try
            {
                List<CartaoDTO> cartoesRetorno = new List<CartaoDTO>();

                foreach (CartaoDTO cartao in cartoes)
                {
                  // Loads every stored record again on each pass, so names saved by NomearCartao
                  // are seen here.
                  IEnumerable<CartaoDTO>  cartoesRemotos = await _cartoesRepository.FindAllAsync();
                    // The last matching record wins, and a record can match through either the
                    // requesting user or the card's own UsuarioId. For example, a card whose
                    // serial has no record gets the default name.
                    CartaoDTO cartaoCadastrado = cartoesRemotos?.LastOrDefault(c => (c.UsuarioId == usuarioId || c.UsuarioId == cartao.UsuarioId) && c.NumeroSerieCartao == cartao.NumeroSerieCartao);
                    cartao.Nome = cartaoCadastrado?.Nome ?? "Insira o Nome";

                    ICollection<AreaDTO> areas = cartao.Areas;

                    // With recharge filtering on and exactly one area, that area stays only if it
                    // allows recharge. When none of these branches runs, all areas are kept, as in
                    // the CPF queries that pass false.
                    if (permiteRecarga && areas.Count == 1)
                        areas = cartao.Areas?.Where(c => c.PermiteRecarga)?.ToList();
                    else if (areas.Count > 1 && permiteRecarga && areaPrioritaria)
                    {
                        // Prefers recharge-enabled areas marked TipoPrioritario 1. Say areas are
                        // A(priority 1, recharge), B(type 2, recharge) and C(type 1, recharge):
                        // only A is kept.
                        areas = cartao.Areas?.Where(c => c.PermiteRecarga && c.TipoPrioritario == 1)?.ToList();
                        if (areas.Count == 0)
                            areas = cartao.Areas?.Where(c => c.PermiteRecarga && c.TipoCartaoId != 1)?.ToList();
                    }

                    foreach (AreaDTO area in areas)
                        if (tiposPermitidos == null || tiposPermitidos.Where(t => t == area?.TipoCartaoId).Count() > 0)
                        {
                            // Cloning lets each returned entry carry its own area without changing
                            // the shared source card.
                            CartaoDTO c = cartao.Clone();
                            c.AreaPermiteRecarga = area;
                            cartoesRetorno.Add(c);
                        }


                }
                return cartoesRetorno;
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Authorizes the card by its area types before asking the REST service to link it to the
        /// user.
        /// </summary>
        public async Task<AdicionarRemoverCartaoDTO> AdicionarCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao, List<int> tiposPermitidos)
        {
            try
            {
                if (string.IsNullOrEmpty(usuarioId) || string.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                if (string.IsNullOrEmpty(numeroSerieCartao) || string.IsNullOrWhiteSpace(numeroSerieCartao))
                {
                    throw new DomainValidationException("Informe o cartão");
                }

                // May return several cards for one serial number. Area types from all of them are
                // pooled.
                IEnumerable<CartaoDTO> cartao = await _cartaoRestService.ConsultaCartao(urlBase, pracaSeguranca, numeroSerieCartao);

                ArrayList tiposCartao = new ArrayList();

                foreach (CartaoDTO cartaos in cartao)
                {
                    foreach (AreaDTO area in cartaos.Areas)
                    {
                        tiposCartao.Add(area.TipoCartaoId);
                    }
                }

                bool autorizado = false;

                // One shared type is enough. For example, area types {2, 5} with allowed {5} are
                // authorized. A lookup that returns no cards or no areas leaves the flag false and
                // the call is rejected.
                foreach (int tipoPermitido in tiposCartao)
                {
                    if (tiposPermitidos.Contains(tipoPermitido))
                    {
                        autorizado = true;
                        break;
                    }
                }

                if (!autorizado)
                {
                    throw new DomainValidationException("O usuário não possui permissão para esse tipo de cartão");
                }

                return await _cartaoRestService.AdicionarCartao(urlBase, pracaSeguranca, usuarioId, numeroSerieCartao);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Checks the ids and then lets the REST service remove the card. Nothing in the local name
        /// store changes.
        /// </summary>
        public async Task<AdicionarRemoverCartaoDTO> RemoverCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao)
        {
            try
            {
                if (string.IsNullOrEmpty(usuarioId) || string.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                if (string.IsNullOrEmpty(numeroSerieCartao) || string.IsNullOrWhiteSpace(numeroSerieCartao))
                {
                    throw new DomainValidationException("Informe o cartão");
                }

                return await _cartaoRestService.RemoverCartao(urlBase, pracaSeguranca, usuarioId, numeroSerieCartao);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Creates or updates the local name for a user's card and returns true once the write
        /// finishes.
        /// </summary>
        public async Task<bool> NomearCartao(string usuarioId, string numeroSerieCartao, string nomeCartao)
        {
            try
            {
                if (string.IsNullOrEmpty(usuarioId) || string.IsNullOrWhiteSpace(usuarioId))
                {
                    throw new DomainValidationException("Informe o usuário");
                }

                if (string.IsNullOrEmpty(numeroSerieCartao) || string.IsNullOrWhiteSpace(numeroSerieCartao))
                {
                    throw new DomainValidationException("Informe o cartão");
                }

                if (string.IsNullOrEmpty(nomeCartao) || string.IsNullOrWhiteSpace(nomeCartao))
                {
                    throw new DomainValidationException("Informe o nome do cartão");
                }

                // If several records match, the last one is updated.
                CartaoDTO cartao = (await _cartoesRepository.FindAsync(c => c.UsuarioId == usuarioId && c.NumeroSerieCartao == numeroSerieCartao))?.LastOrDefault();

                if (cartao == null || string.IsNullOrEmpty(cartao.NumeroSerieCartao) || string.IsNullOrEmpty(cartao.NumeroSerieCartao))
                {
                    // A new record gets a fresh Guid and stores the user id and serial so that
                    // later lookups in ProcessarCartoesUsuario find it.
                    cartao = new CartaoDTO() { Id = Guid.NewGuid(), UsuarioId = usuarioId, NumeroSerieCartao = numeroSerieCartao, Nome = nomeCartao };
                    await _cartoesRepository.InsertAsync(cartao);
                }
                else
                {
                    cartao.Nome = nomeCartao;
                    await _cartoesRepository.UpdateAsync(cartao);
                }

                return true;
            }
            catch (Exception e)
            {
                throw e;
            }
        }



        public async Task<IEnumerable<TipoCartaoDTO>> ObterTiposCartao(CartaoDTO cartao)
        {
            try
            {
                // ToList copies the areas right away, so later changes to cartao.Areas do not
                // affect the returned sequence. Each area becomes one type entry, and duplicates
                // are kept.
                IEnumerable<TipoCartaoDTO> tiposCartao = (from a in cartao?.Areas?.ToList() select new TipoCartaoDTO { Id = a.TipoCartaoId, Descricao = a.TipoCartaoDesc });
                return tiposCartao;
            }
            catch (Exception e)
            {
                throw e;
            }
        }


        /// <summary>
        /// Works like the overload below but takes recadastramento type descriptors. Both use their
        /// id values as the allowed type filter.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, IList<TiposCartaoRecadastramentoDTO> tiposPermitidos, string cpf = "")
        {
            try
            {
                IEnumerable<CartaoDTO> cartoes = await _cartaoRestService.ConsultarCartoesCpf(urlBase, pracaSeguranca, usuarioId, cpf);

                // An empty remote result is returned as it is, without building the type list.
                if (cartoes.Count() == 0)
                    return cartoes;

                List<int> tiposPermitidosInt = tiposPermitidos.Select(c => c.id)?.ToList();

                // Recharge and priority filtering are off, so every area of every card is a
                // candidate and only the type filter applies.
                return await ProcessarCartoesUsuario(cartoes, tiposPermitidosInt, false, false, usuarioId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }




        public async Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, ICollection<TiposPermitidoDTO> tiposPermitidos, string cpf = "")
        {
            try
            {
                IEnumerable<CartaoDTO> cartoes = await _cartaoRestService.ConsultarCartoesCpf(urlBase, pracaSeguranca, usuarioId, cpf);

                if (cartoes.Count() == 0)
                    return cartoes;

                List<int> tiposPermitidosInt = tiposPermitidos.Select(c => c.id)?.ToList();

                return await ProcessarCartoesUsuario(cartoes, tiposPermitidosInt, false, false, usuarioId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Unlike ConsultarCartoesCpf, this uses the "all cards" REST query and turns on recharge
        /// filtering, with priority preference chosen by areaPrioritaria.
        /// </summary>
        public async Task<IEnumerable<CartaoDTO>> ConsultarTodosCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, ICollection<TiposPermitidoDTO> tiposPermitidos, bool areaPrioritaria, string cpf = "")
        {
            try
            {
                IEnumerable<CartaoDTO> cartoes = await _cartaoRestService.ConsultarTodosCartoesCpf(urlBase, pracaSeguranca, usuarioId, cpf);

                if (cartoes.Count() == 0)
                    return cartoes;

                List<int> tiposPermitidosInt = tiposPermitidos.Select(c => c.id)?.ToList();

                return await ProcessarCartoesUsuario(cartoes, tiposPermitidosInt, true, areaPrioritaria, usuarioId);
            }
            catch (Exception e)
            {
                throw e;
            }
        }
    }
}
