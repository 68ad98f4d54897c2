/*
 * Binds a JSON object to typed members for Json.NET. The payload is a Cartoes list plus Codigo and
 * Mensagem, and beside it sit the errors, messages, warnings and infos status lists and four
 * boolean flags, each matched by its key.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class ConsultarCartoesResponseDTO
    {
        /// <summary>
        /// These three carry no JsonProperty attribute, so under default settings they match their
        /// keys by name and ignore case on read ("codigo" fills Codigo). On write they keep their
        /// C# casing.
        /// </summary>
        public int Codigo { get; set; }
        public string Mensagem { get; set; }
        public ICollection<CartaoDTO> Cartoes { get; set; }
        [JsonProperty(PropertyName = "errors")]
        public ICollection<ErrorDTO> errors { get; set; }
        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        [JsonProperty(PropertyName = "warnings")]
        public ICollection<Object> warnings { get; set; }
        [JsonProperty(PropertyName = "infos")]
        public ICollection<Object> infos { get; set; }
        /// <summary>
        /// NullValueHandling.Ignore makes a JSON null skip this bool instead of failing the
        /// conversion, so "success": null leaves it false.
        /// </summary>
        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }
        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }
        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }
    }
        
}
