/*
 * Service calls for the recadastramento flow. Fifteen methods take the same five leading values:
 * username, password, URL, integer database and base service URL. ListarCartaoesUsuario,
 * ConsultarEnderecoPorCEP and ConsultarDistanciaEntreEnderecos instead take urlBase and a
 * PracaSegurancaDTO. The methods read periods, records, user data, CEP data, service points,
 * schedules, organizations and document lists. Two of them write: putDadosCadastrais sends user
 * data and SalvarRecadastramento sends the record to save.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface IRecadastramentoRestService
    {
        Task<ICollection<CardHistoryDTO>> getHistoricoDeBloqueio(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string numeroCartao);

        /// <summary>
        /// The user id is a string here, but an int in SalvarRecadastramentoDTO.idUsuario.
        /// </summary>
        Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario);

        /// <summary>
        /// Takes an int carId beside idUsuario and returns GetRecadastramentoDTO items, the element
        /// type of RecadastramentoDTO.Recadastramentos.
        /// </summary>
        Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, int carId);

        Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, string organizacaoId);

        /// <summary>
        /// There are two CEP lookups: this one uses the five-value connection and returns CepDTO,
        /// while ConsultarEnderecoPorCEP uses urlBase credentials and returns EnderecoCepDTO.
        /// </summary>
        Task<CepDTO> getCep(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string cep);

        /// <summary>
        /// Takes the same DadosUsuarioRecEstudDTO that getDadosCadastrais returns, so a read record
        /// can be edited and sent back; the result is only a bool.
        /// </summary>
        Task<bool> putDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, DadosUsuarioRecEstudDTO usuario);

        Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        /// <summary>
        /// This overload takes idPeriodosRec, the same int that ConsultarListaDocumentos takes.
        /// </summary>
        Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idPeriodosRec);

        Task<AgendamentoRecadastramentoDTO> ConsultarAgendamento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idAgendamento);

        Task<ICollection<OrganizacaoDTO>> ListarOrganizacoes(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        /// <summary>
        /// Returns RecDocumentoDTO items, whose Anexado and Imagem raise PropertyChanged when they
        /// change.
        /// </summary>
        Task<ICollection<RecDocumentoDTO>> ConsultarListaDocumentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idPeriodosRec);

        /// <summary>
        /// dados is typed object, so both SalvarRecadastramentoDTO and SalvarCadastramentoDTO
        /// compile as arguments; the result is a RecadastramentoSalvoDTO.
        /// </summary>
        Task<RecadastramentoSalvoDTO> SalvarRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, object dados);

        /// <summary>
        /// RecadastramentoCartaoDTO has no members, so the returned items carry no fields.
        /// </summary>
        Task<ICollection<RecadastramentoCartaoDTO>> ListarCartaoesUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario);

        Task<EnderecoCepDTO> ConsultarEnderecoPorCEP(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep);

        /// <summary>
        /// Takes origin and destination postal code strings and returns a ConsultarDistanciaDTO.
        /// </summary>
        Task<ConsultarDistanciaDTO> ConsultarDistanciaEntreEnderecos(string urlBase, PracaSegurancaDTO pracaSeguranca, string postalCodeOrigem, string postalCodeDestino);

        /// <summary>
        /// Returns a raw string rather than a DTO.
        /// </summary>
        Task<string> PostTesteRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        /// <summary>
        /// Works like getPeriodos but is keyed by a tipoCartao string instead of idUsuario.
        /// </summary>
        Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosPorTipoCartao(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string tipoCartao);

        /// <summary>
        /// Fetches one OrganizacaoDTO by integer id; ListarOrganizacoes returns a collection of the
        /// same type.
        /// </summary>
        Task<OrganizacaoDTO> obterOrganizacaoPorId(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idOrganizacao);
    }
}
