using System.Linq;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Tests.Backend;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>App users of the job tests' own, in the backend stand-in's store, so what a test
    /// changes or orders is its own.</summary>
    internal static class Usuarios
    {
        // A user of the praça with password "senha123", e-mail {prefixo}{id}@exemplo.com.br and
        // name "{nome} {id}". Callers that change it more do so under Store.Gate.
        public static Usuario Novo(string prefixo, string nome, int pracaId = 2)
        {
            _ = BackendServer.Url;
            var s = Store.Current;
            lock (Store.Gate)
            {
                var id = s.NextId();
                var email = $"{prefixo}{id}@exemplo.com.br";
                var u = new Usuario
                {
                    id = id, pracaId = pracaId, cpf = Cpf(id), nome = $"{nome} {id}", dtNascimento = "1990-01-01", email = email, login = email,
                    telefone = "(21) 99999-0000", senhaHash = Store.Hash("senha123"), logradouro = "Rua A", numero = "1", bairro = "Centro",
                    cep = "24020005", cidadeId = 3303302,
                };
                s.Usuarios.Add(u);
                return u;
            }
        }

        // A valid CPF (its two check digits computed) of its own for each n.
        public static string Cpf(int n)
        {
            var d = (100000000 + n % 800000000).ToString().Select(c => c - '0').ToList();
            for (int k = 0; k < 2; k++)
            {
                var r = d.Select((x, i) => x * (d.Count + 1 - i)).Sum() % 11;
                d.Add(r < 2 ? 0 : 11 - r);
            }
            return string.Concat(d);
        }
    }
}
