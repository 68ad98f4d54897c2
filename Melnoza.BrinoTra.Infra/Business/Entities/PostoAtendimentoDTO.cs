/*
 * Service point with its organization, capacity, opening window and slot list. EnderecoCompleto
 * builds one display line from the organization's address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class PostoAtendimentoDTO
    {
        public int id { get; set; }
        public AgendamentoOrganizacaoDTO organizacao { get; set; }
        public int quantidadeAtendimentos { get; set; }
        public DateTime inicioAtendimento { get; set; }
        public DateTime fimAtendimento { get; set; }

        public ICollection<PeriodoPostoAtendimentoDTO> Atendimentos { get; set; }

        // One line with the address parts AgendamentoLocalPage shows for the same organization.
        public string EnderecoCompleto
        {
            get
            {
                var endereco = organizacao?.adress;
                if (endereco == null)
                {
                    return string.Empty;
                }

                // Blank parts are dropped at every level. For example, street "S", number "10", no
                // complement, neighborhood "B", city "C" and state "E" give "S, 10 - B - C, E".
                var rua = string.Join(", ", new[] { endereco.description, endereco.number }.Where(p => !string.IsNullOrWhiteSpace(p)));
                var cidade = string.Join(", ", new[] { endereco.city?.description, endereco.city?.state?.description }.Where(p => !string.IsNullOrWhiteSpace(p)));
                // The complement is used only when hasComplement is true, even if its text is set.
                var partes = new[] { rua, endereco.hasComplement ? endereco.complement : null, endereco.neighborhood, cidade };
                return string.Join(" - ", partes.Where(p => !string.IsNullOrWhiteSpace(p)));
            }
        }
    }
}
