/*
 * Carries the result of adding a product: a nullable code, a string id, untyped object arrays for
 * notices, and four status flags.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class AdicionarProdutoResponseDTO
    {
        /// <summary>
        /// Nullable, so an unset code reads as null rather than 0.
        /// </summary>
        public int? ResponseCode { get; set; }
        public string Message { get; set; }
        public string Id { get; set; }
        public object[] Warnings { get; set; }
        public object[] Errors { get; set; }
        public object[] Infos { get; set; }
        public object[] Messages { get; set; }
        public bool _Success { get; set; }
        public bool _Warning { get; set; }
        public bool _Info { get; set; }
        public bool _Error { get; set; }
    }
}
