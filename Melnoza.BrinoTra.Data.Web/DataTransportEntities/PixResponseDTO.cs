/*
 * Holds a Pix result: imagemQRcode and textoImagemQRcode, idTransacao, status, instituicao, the
 * value and time fields as strings, a Success flag and typed message and error collections.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public class PixResponseDTO
    {
        public String Message { get; set; }
       
        public string imagemQRcode { get; set; }

        public string textoImagemQRcode { get; set; }

        public string idTransacao { get; set; }

        public string status { get; set; }

        /// <summary>
        /// valor, dataHora and tempoExpiracao are strings, so any parsing into numbers or dates has
        /// to happen outside this class.
        /// </summary>
        public string valor { get; set; }

        public string dataHora { get; set; }

        public string instituicao { get; set; }

        public string tempoExpiracao { get; set; }

        public bool Success { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }

    }

}
