/*
 * Service layer for recadastramento that sits between callers and the injected
 * IRecadastramentoRestService. Most methods pass their arguments unchanged to the REST service
 * method of the same or a similar name and return its result. Any exception is caught and thrown
 * again to the caller. A few methods add logic of their own: checking card-type overlap, taking
 * the first block-history entry, keeping periods that match the user's card types, keeping periods
 * open at the current UTC time, and grouping service posts by organization. The only state is the
 * REST service reference set in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Library.GarbageCollector;

namespace Melnoza.BrinoTra.Domain.Services
{
    /// <summary>
    /// Holds no data of its own besides the REST client, so every result comes from the REST layer
    /// or from in-memory filtering of what it returns.
    /// </summary>
    public class RecadastramentoService : DisposableObject, IRecadastramentoService
    {
        /// <summary>
        /// Assigned once in the constructor and read by every asynchronous method. A null argument
        /// is not checked, so the first call on such an instance fails with NullReferenceException.
        /// </summary>
        private IRecadastramentoRestService _recadastramentoRestService;

        public RecadastramentoService(IRecadastramentoRestService recadastramentoRestService)
        {
            _recadastramentoRestService = recadastramentoRestService;
        }

        /// <summary>
        /// Pure pass-through, like most members below: same arguments in, the REST result out, and
        /// an exception from the REST call reaches the caller through the catch block.
        /// </summary>
        public async Task<ICollection<RecadastramentoCartaoDTO>> ListarCartaoesUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario)
        {
            try
            {
                return await _recadastramentoRestService.ListarCartaoesUsuario(urlBase, pracaSeguranca, idUsuario);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<EnderecoCepDTO> ConsultarEnderecoPorCEP(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep)
        {
            try
            {
                return await _recadastramentoRestService.ConsultarEnderecoPorCEP(urlBase, pracaSeguranca, cep);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        public async Task<ConsultarDistanciaDTO> ConsultarDistanciaEntreEnderecos(string urlBase, PracaSegurancaDTO pracaSeguranca, string postalCodeOrigem, string postalCodeDestino)
        {
            try
            {
                return await _recadastramentoRestService.ConsultarDistanciaEntreEnderecos(urlBase, pracaSeguranca, postalCodeOrigem, postalCodeDestino);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// The cas* parameters (user, password, URL, database number) and baseServiceUrl are handed
        /// on as given; this service neither validates nor stores them.
        /// </summary>
        public async Task<ICollection<RecDocumentoDTO>> ConsultarListaDocumentos(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, int idPeriodosRec)
        {
            try
            {
                return await _recadastramentoRestService.ConsultarListaDocumentos(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, idPeriodosRec);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// dados is typed as object and forwarded as is, so its shape is whatever the REST layer
        /// serializes.
        /// </summary>
        public async Task<RecadastramentoSalvoDTO> SalvarRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, object dados)
        {
            try
            {
                return await _recadastramentoRestService.SalvarRecadastramento(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, dados);
            }
            catch (Exception ex)
            {

                throw ex;
            }
        }

        /// <summary>
        /// True when at least one entry of listaCartoesPermiteRec has an id contained in
        /// tipoCartao. For example, tipoCartao {3, 7} and list ids {1, 7} give true through id 7.
        /// If either list is empty the result is false.
        /// </summary>
        public bool PermiteRecadastramento(IList<int> tipoCartao, IList<TiposCartaoRecadastramentoDTO> listaCartoesPermiteRec)
        {
            return listaCartoesPermiteRec.Where(c => tipoCartao.Contains(c.id)).Count() > 0;
        }

        public async Task<CardHistoryDTO> getHistoricoDeBloqueio(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string numeroCartao)
        {
            try
            {
                // Starts with an empty DTO so the method never returns null: a null or empty
                // history yields this default object instead.
                CardHistoryDTO ultimoBloqueio = new CardHistoryDTO();

                ICollection<CardHistoryDTO> listaBloqueios = await _recadastramentoRestService.getHistoricoDeBloqueio(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, numeroCartao);

                if (listaBloqueios != null && listaBloqueios.Count > 0)
                {
                    // Uses the first element as the result, so which block counts as the last one
                    // depends entirely on the order the REST layer returns.
                    ultimoBloqueio = listaBloqueios.First();
                }

                return ultimoBloqueio;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string idUsuario, ICollection<CartaoDTO> cartoesUsuario)
        {
            try
            {

                // Collects matching periods in the order the REST service returned them.
                List<ParametrosRecEstudantilDTO> periodos = new List<ParametrosRecEstudantilDTO>();

                ICollection<ParametrosRecEstudantilDTO> listaPeriodos = await _recadastramentoRestService.getPeriodos(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, idUsuario);

                // A null listaPeriodos, or a period with null cartoes, makes the foreach throw,
                // and the catch then passes the error on.
                foreach (ParametrosRecEstudantilDTO periodo in listaPeriodos)
                {
                    foreach (var cartaoPeriodo in periodo.cartoes)
                    {
                        // Compares the period card's cardType.id with the user card's
                        // AreaPermiteRecarga.TipoCartaoId. For example, a period with card types
                        // {2, 5} and a user holding type 5: type 2 finds nothing, type 5 matches,
                        // and the period is added. A user card whose AreaPermiteRecarga is null
                        // throws here.
                        CartaoDTO cartao = cartoesUsuario.FirstOrDefault(c => c.AreaPermiteRecarga.TipoCartaoId == cartaoPeriodo.cardType.id);
                        if (cartao != null)
                        {
                            periodos.Add(periodo);
                            // The break stops the inner loop once a match is found, so each period
                            // appears at most once even if several of its cards match.
                            break;
                        }
                    }
                }

                return periodos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, int recadastramentoId, string idUsuario, int carId)
        {
            try
            {
                // Materializes the REST result into a List. The returned ICollection is therefore
                // a list owned by the caller.
                return (await _recadastramentoRestService.getRecadastramentos(casUsername, casPassword, casUrl, casDatabase,
                                                                                    baseServiceUrl, idUsuario, carId)).ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Has two different empty outcomes. An empty paramRec returns null, while a non-empty
        /// input with no current period returns an empty list, so callers must handle both. A null
        /// paramRec throws on Count.
        /// </summary>
        public List<ParametrosRecEstudantilDTO> ObterPeriodoRecadastramentoEstudantilNaDataAtual(ICollection<ParametrosRecEstudantilDTO> paramRec)
        {
            List<ParametrosRecEstudantilDTO> periodos = new List<ParametrosRecEstudantilDTO>();
            if (paramRec.Count > 0)
            {
                foreach (var item in paramRec)
                {
                    // Both bounds are inclusive and are compared with UtcNow. DateTime comparison
                    // ignores Kind, so dataInicial and dataFinal are effectively treated as UTC.
                    // For example, a period from day 1 to day 10 is kept on day 10 but not on day
                    // 11.
                    if (DateTime.UtcNow >= item.dataInicial && DateTime.UtcNow <= item.dataFinal)
                    {
                        periodos.Add(item);
                    }
                }
                return periodos;
            }

            return null;
        }

        public async Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string idUsuario, string organizacaoId)
        {
            try
            {
                DadosUsuarioRecEstudDTO usuario = await _recadastramentoRestService.getDadosCadastrais(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, idUsuario, organizacaoId);

                return usuario;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Overload without an organization, calling the same REST method with organizacaoId set to
        /// null.
        /// </summary>
        public async Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string idUsuario)
        {
            try
            {
                DadosUsuarioRecEstudDTO usuario = await _recadastramentoRestService.getDadosCadastrais(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, idUsuario, null);

                return usuario;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Forwards the CEP string unchanged; formatting or validation, if any, happens in the REST
        /// layer.
        /// </summary>
        public async Task<CepDTO> getCep(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string cep)
        {
            try
            {
                CepDTO dtoCep = await _recadastramentoRestService.getCep(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, cep);

                return dtoCep;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<OrganizacaoDTO>> ListarOrganizacoes(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                                                    string baseServiceUrl)
        {
            try
            {
                return await _recadastramentoRestService.ListarOrganizacoes(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl);
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        public async Task<OrganizacaoDTO> ConsultarOrganizacao(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                                    string baseServiceUrl, int idOrganizacao)
        {
            try
            {
                // Maps to the REST method obterOrganizacaoPorId, so the two names differ though
                // the call is a direct pass-through.
                return await _recadastramentoRestService.obterOrganizacaoPorId(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl, idOrganizacao);
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        /// <summary>
        /// Returns the REST layer's boolean result as is; a false result is not turned into an
        /// exception here.
        /// </summary>
        public async Task<bool> putDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, DadosUsuarioRecEstudDTO usuario)
        {
            try
            {
                return await _recadastramentoRestService.putDadosCadastrais(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, usuario);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                                                        string baseServiceUrl, int? idperiodo)
        {
            try
            {
                // A null, zero or negative idperiodo selects the overload without a period. Only a
                // positive value is cast to int and sent.
                ICollection<PostoAtendimentoDTO> postos = null;
                if (idperiodo != null && idperiodo > 0)
                {
                    postos = await _recadastramentoRestService.ConsultarPostosAtendimento(casUsername, casPassword, casUrl, casDatabase,
                                                                            baseServiceUrl, (int)idperiodo);
                }
                else
                {
                    postos = await _recadastramentoRestService.ConsultarPostosAtendimento(casUsername, casPassword, casUrl, casDatabase,
                                                                            baseServiceUrl);
                }
                
                // Result holds one representative post per organization.
                List<PostoAtendimentoDTO> postosAtendimentoFiltroOrg = new List<PostoAtendimentoDTO>();
                // A null postos collection makes this loop throw.
                foreach (var postoAtendimento in postos)
                {
                    // The first post of an organization that has quantidadeAtendimentos > 0
                    // becomes its representative. A post with zero quantity is skipped without
                    // blocking later posts of the same organization, and a null organizacao throws
                    // here.
                    if (postosAtendimentoFiltroOrg.FirstOrDefault(p => p.organizacao.id == postoAtendimento.organizacao.id) == null)
                    {
                        if(postoAtendimento.quantidadeAtendimentos > 0)
                        {
                            // Gathers every post of the same organization with a positive
                            // quantity, the representative included, as periods: id becomes
                            // idAgendamento. For example, A(org 1, 0), B(org 1, 2), C(org 1, 1)
                            // and D(org 2, 0) give only B, with Atendimentos [B, C]; org 2 is left
                            // out. The Atendimentos property is set on the object returned by the
                            // REST layer, not on a copy.
                            postoAtendimento.Atendimentos = postos.Where(p => p.organizacao.id == postoAtendimento.organizacao.id && p.quantidadeAtendimentos > 0)
                                    .Select(p => new PeriodoPostoAtendimentoDTO()
                                    {
                                        idAgendamento = p.id,
                                        inicioAtendimento = p.inicioAtendimento,
                                        fimAtendimento = p.fimAtendimento
                                    }).ToList();
                            postosAtendimentoFiltroOrg.Add(postoAtendimento);
                        }                     
                    }
                }
                // Organizations whose posts all have zero quantity are absent from the result,
                // which can be an empty list.
                return postosAtendimentoFiltroOrg;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        public async Task<AgendamentoRecadastramentoDTO> ConsultarAgendamento(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                                                    string baseServiceUrl, int idAgendamento)
        {
            try
            {
                // Pass-through lookup of one schedule by id; a missing schedule is reported in
                // whatever way the REST layer chooses.
                return await _recadastramentoRestService.ConsultarAgendamento(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl, idAgendamento);
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }


        /// <summary>
        /// Returns the REST layer's string response directly without interpreting it.
        /// </summary>
        public async Task<string> PostTesteRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                                string baseServiceUrl)
        {
            try
            {
                return await _recadastramentoRestService.PostTesteRecadastramento(casUsername, casPassword, casUrl, casDatabase, baseServiceUrl);
            }
            catch (Exception erro)
            {
                throw erro;
            }
        }

        public async Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosPorTipoCartao(string casUsername, string casPassword, string casUrl, int casDatabase,
                                                        string baseServiceUrl, string tipoCartao)
        {
            try
            {
                // tipoCartao is passed as a string, unlike the integer card-type ids used in
                // PermiteRecadastramento.
                return await _recadastramentoRestService.getPeriodosPorTipoCartao(casUsername, casPassword, casUrl, casDatabase,
                                                            baseServiceUrl, tipoCartao);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
