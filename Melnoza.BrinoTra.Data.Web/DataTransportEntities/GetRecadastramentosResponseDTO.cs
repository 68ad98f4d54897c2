/*
 * Binds a JSON object with a GetRecadastramentoDTO values list, typed errors, warnings, infos and
 * messages lists declared as IList, a totalResults count and four flags.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    public partial class GetRecadastramentosResponseDTO
    {
        [JsonProperty(PropertyName = "values", NullValueHandling = NullValueHandling.Ignore)]
        public IList<GetRecadastramentoDTO> values { get; set; }

        /// <summary>
        /// errors, warnings and infos lack Ignore, so writing an instance whose lists are null
        /// emits them as JSON null.
        /// </summary>
        [JsonProperty(PropertyName = "errors")]
        public IList<ErrorDTO> errors { get; set; }

        [JsonProperty(PropertyName = "warnings")]
        public IList<WarningDTO> warnings { get; set; }

        [JsonProperty(PropertyName = "infos")]
        public IList<InfoDTO> infos { get; set; }

        [JsonProperty(PropertyName = "messages", NullValueHandling = NullValueHandling.Ignore)]
        public IList<MessageDTO> _messages { get; set; }

        /// <summary>
        /// totalResults is the only paging member here, and a null or missing count reads as 0.
        /// </summary>
        [JsonProperty(PropertyName = "totalResults", NullValueHandling = NullValueHandling.Ignore)]
        public int _totalResults { get; set; }

        /// <summary>
        /// Each flag reads false when its key is null or missing.
        /// </summary>
        [JsonProperty(PropertyName = "info", NullValueHandling = NullValueHandling.Ignore)]
        public bool _info { get; set; }

        [JsonProperty(PropertyName = "warning", NullValueHandling = NullValueHandling.Ignore)]
        public bool _warning { get; set; }

        [JsonProperty(PropertyName = "success", NullValueHandling = NullValueHandling.Ignore)]
        public bool _success { get; set; }

        [JsonProperty(PropertyName = "error", NullValueHandling = NullValueHandling.Ignore)]
        public bool _error { get; set; }
    }
}
