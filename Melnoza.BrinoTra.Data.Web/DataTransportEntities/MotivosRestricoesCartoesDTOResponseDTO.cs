/*
 * Carries one response shape: a codigo and mensagem pair, warnings, errors, infos and _messages
 * collections, the restricoes list of MotivosRestricoesCartoesDTO items and four status flags. All
 * members are plain auto-properties with no logic.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.Collections.Generic;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    /// <summary>
    /// The class has no access modifier, so it is internal and only code in this assembly can use
    /// it.
    /// </summary>
    class MotivosRestricoesCartoesDTOResponseDTO
    {
        public int codigo { get; set; }
        public string mensagem { get; set; }
        public ICollection<object> warnings { get; set; }
        public ICollection<ErrorDTO> errors { get; set; }
        public ICollection<object> infos { get; set; }
        public ICollection<ErrorMessageDTO> _messages { get; set; }
        public ICollection<MotivosRestricoesCartoesDTO> restricoes { get; set; }
        public bool _success { get; set; }
        public bool _error { get; set; }
        public bool _warning { get; set; }
        public bool _info { get; set; }
    }
}
