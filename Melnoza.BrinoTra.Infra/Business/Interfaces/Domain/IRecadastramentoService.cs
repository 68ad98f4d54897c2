/*
 * Declares the re-registration contract: listing a user's cards, address and distance lookups by
 * postal code, document lists, saving a re-registration, block history, periods, saved records,
 * user data, organizations, service points and appointments. Two connection styles coexist. The
 * first three methods take a URL and a PracaSegurancaDTO, while most of the others take
 * casUsername, casPassword, casUrl, an int casDatabase and a baseServiceUrl on every call.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface IRecadastramentoService
    {
        Task<ICollection<RecadastramentoCartaoDTO>> ListarCartaoesUsuario(string urlBase, PracaSegurancaDTO pracaSeguranca, string idUsuario);

        Task<EnderecoCepDTO> ConsultarEnderecoPorCEP(string urlBase, PracaSegurancaDTO pracaSeguranca, string cep);

        Task<ConsultarDistanciaDTO> ConsultarDistanciaEntreEnderecos(string urlBase, PracaSegurancaDTO pracaSeguranca, string postalCodeOrigem, string postalCodeDestino);

        Task<ICollection<RecDocumentoDTO>> ConsultarListaDocumentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idPeriodosRec);

        /// <summary>
        /// dados is typed as object, so this contract does not fix the shape of the payload.
        /// </summary>
        Task<RecadastramentoSalvoDTO> SalvarRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, object dados);

        Task<CardHistoryDTO> getHistoricoDeBloqueio(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string numeroCartao);

        /// <summary>
        /// Takes the user's cards as a collection alongside the user id.
        /// </summary>
        Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, ICollection<CartaoDTO> cartoesUsuario);

        Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int recadastramentoId, string idUsuario, int carId);

        /// <summary>
        /// This is the only synchronous member and the only one without connection data. It works
        /// on a period collection the caller already holds and returns a List.
        /// </summary>
        List<ParametrosRecEstudantilDTO> ObterPeriodoRecadastramentoEstudantilNaDataAtual(ICollection<ParametrosRecEstudantilDTO> paramRec);

        /// <summary>
        /// Two overloads: this one adds an organizacaoId string, and the next takes only the user
        /// id.
        /// </summary>
        Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario, string organizacaoId);

        Task<DadosUsuarioRecEstudDTO> getDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string idUsuario);

        Task<CepDTO> getCep(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string cep);

        Task<ICollection<OrganizacaoDTO>> ListarOrganizacoes(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        Task<OrganizacaoDTO> ConsultarOrganizacao(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idOrganizacao);

        Task<bool> putDadosCadastrais(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, DadosUsuarioRecEstudDTO usuario);

        /// <summary>
        /// The period id is nullable here.
        /// </summary>
        Task<ICollection<PostoAtendimentoDTO>> ConsultarPostosAtendimento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int? idperiodo);

        Task<AgendamentoRecadastramentoDTO> ConsultarAgendamento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, int idAgendamento);

        Task<string> PostTesteRecadastramento(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl);

        /// <summary>
        /// The card type id is passed as a string here.
        /// </summary>
        Task<ICollection<ParametrosRecEstudantilDTO>> getPeriodosPorTipoCartao(string casUsername, string casPassword, string casUrl, int casDatabase, string baseServiceUrl, string tipoCartaoId);
    }
}
