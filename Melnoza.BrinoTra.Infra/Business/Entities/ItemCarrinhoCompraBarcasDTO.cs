/*
 * Cart line whose kind is fixed at construction, with editable text, quantity and amount.
 */
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ItemCarrinhoCompraBarcasDTO
    {
        /// <summary>
        /// There is no parameterless constructor, so the kind must be supplied and cannot change
        /// afterwards.
        /// </summary>
        public ItemCarrinhoCompraBarcasDTO(TipoItemCarrinhoBarcaEnum tipo)
        {
            Tipo = tipo;
        }

        public TipoItemCarrinhoBarcaEnum Tipo { get; }
        public string Descricao { get; set; }
        public int Quantidade { get; set; }
        public double Valor { get; set; }
    }
}
