/*
 * Response shape with a ResponseCode and a Message, untyped object arrays for Warnings, Errors,
 * Infos and Messages, and four status flags whose names start with an underscore and a capital
 * letter.
 */
namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class ReagendarPedidoResponseDTO
    {
        public int ResponseCode { get; set; }
        public string Message { get; set; }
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
