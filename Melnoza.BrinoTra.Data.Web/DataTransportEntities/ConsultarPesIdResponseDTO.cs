/*
 * Binds a JSON reply holding Codigo, mensagem and a nested usuario object. usuario declares plain
 * public fields, which Json.NET reads and writes like properties, matching keys by member name.
 */
using System;
using System.Web;

namespace Melnoza.BrinoTra.Data.Web.DataTransportEntities
{
    /// <summary>
    /// With no access modifier the class is internal to its assembly.
    /// </summary>
    class ConsultarPesIdResponseDTO
    {
        public int Codigo { get; set; }
        public string mensagem { get; set; }
        public usuario usuario { get; set; }
    }
    public class usuario
    {
        /// <summary>
        /// The ids and usuStatus are long, while usuEndNum and calId are int. Every date-like
        /// member is declared as a string.
        /// </summary>
        public long cidId;
        public long usuId;
        public string usuNome;
        public String usuDtCadastro;
        public String usuMatricula;
        public long usuStatus;
        public String usuAbreviatura;
        public String usuDtNascto;
        public String usuTelefone;
        public String usuCpf;
        public String usuRg;
        public string usuCep;
        public string usuBairro;
        public string usuObs;
        public string usuEndereco;
        public string usuRespNome;
        public string usuRespRg;
        public String usuUf;
        public String usuNomeMae;
        public String usuCartProf;
        public String usuCartEstudante;
        public String usuCurso;
        public String usuGrau;
        public String usuSerie;
        public int usuEndNum;
        public string usuEndCompl;
        public string usuRgOrgaoemissor;
        public int calId;
        public string usuSexo;
        public long pesID;

    }
}
