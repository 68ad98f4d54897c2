/*
 * One element of ObterViagens, with date and time as separate strings and a nested VagasViagemDTO
 * that holds only a pedestre count.
 */
namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class ViagemDTO
    {
        public int id { get; set; }
        public string data { get; set; }
        public string hora { get; set; }
        public VagasViagemDTO vagas { get; set; }
        public int VagasDisponiveisVeiculo { get; set; }
    }

    public class VagasViagemDTO
    {
        public int pedestre { get; set; }
    }
}
