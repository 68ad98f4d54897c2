/*
 * Declares card operations for a user: listing cards, optionally filtered by permitted types, a
 * serial number or a CPF, adding and removing a card by serial number, and naming it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Infra.Business.Entities;

namespace Melnoza.BrinoTra.Infra.Business.Interfaces.Domain
{
    public interface ICartaoServices
    {
        Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId);

        Task<IEnumerable<CartaoDTO>> ConsultarCartoes(string urlBase, PracaSegurancaDTO pracaSeguranca, ICollection<int> tiposPermitidos, string usuarioId, bool areaPrioritaria, string numeroSerieCartao = "");

        Task<AdicionarRemoverCartaoDTO> AdicionarCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao, List<int> tiposPermitidos);

        Task<AdicionarRemoverCartaoDTO> RemoverCartao(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, string numeroSerieCartao);

        /// <summary>
        /// Unlike every other member, it takes no URL or PracaSegurancaDTO, only the user, the
        /// serial number and the name.
        /// </summary>
        Task<bool> NomearCartao(string usuarioId, string numeroSerieCartao, string nomeCartao);

        /// <summary>
        /// The two CPF overloads differ only in the element type of the permitted-types collection.
        /// cpf defaults to an empty string in both.
        /// </summary>
        Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string host, PracaSegurancaDTO raw, string usuarioId, IList<TiposCartaoRecadastramentoDTO> tiposPermitidos, string cpf = "");

        Task<IEnumerable<CartaoDTO>> ConsultarCartoesCpf(string host, PracaSegurancaDTO raw, string usuarioId, ICollection<TiposPermitidoDTO> tiposPermitidos, string cpf = "");

        Task<IEnumerable<CartaoDTO>> ConsultarTodosCartoesCpf(string urlBase, PracaSegurancaDTO pracaSeguranca, string usuarioId, ICollection<TiposPermitidoDTO> tiposPermitidos, bool areaPrioritaria, string cpf = "");
    }
}
