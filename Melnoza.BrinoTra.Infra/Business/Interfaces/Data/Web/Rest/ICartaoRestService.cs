/*
 * Card lookups and add or remove calls against a service at urlBase. Every method takes urlBase
 * and the PracaSegurancaDTO credentials first, then the user and card identifiers. Lookups return
 * CartaoDTO sequences, while add and remove share AdicionarRemoverCartaoDTO.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest
{
    public interface ICartaoRestService
    {
        /// <summary>
        /// numeroSerieCartao defaults to "", as does cpf in the two CPF variants, so an omitted
        /// value arrives as an empty string rather than null.
        /// </summary>
        Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao = "");

        Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string cpf = "");

        Task<IEnumerable<CartaoDTO>> ConsultaCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string numeroSerieCartao = "");

        /// <summary>
        /// Adding and removing share one parameter list and one result type.
        /// </summary>
        Task<AdicionarRemoverCartaoDTO> AdicionarCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao);

        Task<AdicionarRemoverCartaoDTO> RemoverCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao);

        Task<IEnumerable<CartaoDTO>> ConsultarTodosCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string cpf = "");
    }
}
