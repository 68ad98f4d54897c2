namespace Melnoza.BrinoTra.Infra.Business.Entities
{
    public class DadosUsuarioRecEstudDTO
    {
        public int id { get; set; }
        public string nome { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public string complemento { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public int cidade { get; set; }
        public int estado { get; set; }
        public string telefone { get; set; }
        public string nomeMae { get; set; }
        public string birthDate { get; set; }
        public string grau { get; set; }
        public string serie { get; set; }
    }
}
