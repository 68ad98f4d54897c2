/*
 * Feature configuration tree. A root object groups settings for recharge, ticket2d,
 * re-registration, payment integration and cas, plus a city, a product list and an optional flag.
 * The recharge, ticket2d, payment-integration and product entries each carry their own host, so
 * each feature can be served from a different base address.
 */
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class FuncionalidadeDTO
    {
        public FuncionalidadeRecargaDTO recarga { get; set; }
        public FuncionalidadeTicket2dDTO ticket2d { get; set; }
        public RecadastramentoDTO recadastramento { get; set; }
        public FuncionalidadeIntegracaoPagamentoDTO integracaoPagamento { get; set; }
        public FuncionalidadeCasDTO cas { get; set; }
        public CidadeDTO cidade { get; set; }
        public ICollection<FuncionalidadeProdutoDTO> produtos { get; set; }
        /// <summary>
        /// Nullable, so a missing value stays null and can be told apart from an explicit false.
        /// </summary>
        public bool? exibirQrCodePagamento { get; set; }
    }

    public class FuncionalidadeRecargaDTO
    {
        public string host { get; set; }
        public bool recargaCartao { get; set; }
        public bool areaPrioritatia { get; set; }
        public bool bloquearCartao { get; set; }
        public bool extratoUsuario { get; set; }
        public bool pedidosUsuario { get; set; }
        public bool primeiraViaCartao { get; set; }
        public bool segundaViaCartao { get; set; }
        public bool solicitacoesCartao { get; set; }
        public bool exibeSaldo { get; set; }
        /// <summary>
        /// Recharge and ticket2d each keep their own payment-method list, so the options offered
        /// can differ between them.
        /// </summary>
        public ICollection<TiposPermitidoDTO> tiposPermitidos { get; set; }
        public ICollection<FormasPagamentoDTO> formasPagamento { get; set; }
    }

    public class FuncionalidadeTicket2dDTO
    {
        public string host { get; set; }
        public int qtdeTicket { get; set; }
        public bool nfc { get; set; }
        public string linId { get; set; }
        public string tipId { get; set; }
        public ICollection<FormasPagamentoDTO> formasPagamento { get; set; }
    }

    public class FuncionalidadeIntegracaoPagamentoDTO
    {
        public string host { get; set; }
        public int id { get; set; }
    }

    public class FuncionalidadeCasDTO
    {
        public string url { get; set; }
    }

    public class FuncionalidadeProdutoDTO
    {
        public string produto { get; set; }
        public string host { get; set; }
    }
}
