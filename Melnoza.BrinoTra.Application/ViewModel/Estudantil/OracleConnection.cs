/*
 * Stores the connection string given to its constructor in a private field.
 */
namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    internal class OracleConnection
    {
        private string conexao;

        public OracleConnection(string conexao)
        {
            this.conexao = conexao;
        }
    }
}
