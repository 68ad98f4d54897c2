// Praça directory (GET /praca, with the encrypted keys) and the praça host: usuariosistema
// (register, login, look-up, password reset, delete) and endereco (states, cities, CEP).
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Melnoza.BrinoTra.Infra.Library.Security;
using Melnoza.BrinoTra.Infra.Library.Security.TOTP;

namespace Melnoza.BrinoTra.Backend
{
    public static class PracaUsuario
    {
        // The same Base64 constant the app's PracaCriptoServices decodes at run time; the plain text is never written down.
        const string ChaveBase64 = "UGxhY2Vob2xkZXI=";
        const int Digits = 10, SecondsPin = 20, SecondsKey = 3600;
        static string Chave => Encoding.UTF8.GetString(Convert.FromBase64String(ChaveBase64));

        /// <summary>The PIN must be the TOTP of the current 20-second window for this X-UUID, or of the one before (clock edges).</summary>
        public static bool PinValido(string uuid, string pin)
        {
            if (string.IsNullOrWhiteSpace(uuid) || string.IsNullOrWhiteSpace(pin)) return false;
            var secret = CryptoHelper.SHA256Hex(Chave + uuid);
            var now = DateTimeOffset.UtcNow;
            return pin.Trim() == TOTPHelper.GenerateNewPIN(secret, Digits, SecondsPin, now)
                || pin.Trim() == TOTPHelper.GenerateNewPIN(secret, Digits, SecondsPin, now.AddSeconds(-SecondsPin));
        }

        /// <summary>Encrypts the praça keys the way PracaCriptoServices.DescriptografarChaveRaw decrypts them:
        /// AES-128-CBC/PKCS7 under SHA256(hourly TOTP)[0..16], IV first, all in Base64.</summary>
        public static string CifrarRaw(Praca p, string uuid)
        {
            var json = JsonSerializer.Serialize(new { p.AuthToken, p.Authorization, p.cred, p.user });
            var pinHora = TOTPHelper.GenerateNewPIN(CryptoHelper.SHA256Hex(Chave + uuid), Digits, SecondsKey);
            var key = CryptoHelper.SHA256(pinHora).AsSpan(0, 16).ToArray();
            using var aes = Aes.Create();
            aes.Key = key;
            var iv = RandomNumberGenerator.GetBytes(16);
            var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), iv, PaddingMode.PKCS7);
            return Convert.ToBase64String(iv.Concat(cipher).ToArray());
        }

        static object PracaJson(HttpRequest r, Praca p, string uuid) => new Dictionary<string, object>
        {
            ["id"] = p.id, ["descricao"] = p.descricao, ["host"] = Api.HostPraca(r, p.id), ["raw"] = CifrarRaw(p, uuid), ["termoUso"] = p.termoUso,
        };

        public static void Map(WebApplication app)
        {
            var s = Store.Current;

            // ---- praça directory (base E) ----
            app.MapGet("/praca", (HttpRequest r) =>
            {
                string uuid = r.Headers["X-UUID"], pin = r.Headers["X-PIN-ID"];
                if (!PinValido(uuid, pin)) return Api.Reply(Api.Cod(400, "Falha na autenticação do aplicativo (PIN inválido ou expirado)."), 401);
                lock (Store.Gate)
                {
                    var e = Api.Cod(200, null);
                    e["pracas"] = s.Seed.pracas.Select(p => PracaJson(r, p, uuid)).ToList();
                    return Api.Reply(e);
                }
            });
            app.MapGet("/praca/{id}", (HttpRequest r, string id) =>
            {
                string uuid = r.Headers["X-UUID"], pin = r.Headers["X-PIN-ID"];
                if (!PinValido(uuid, pin)) return Api.Reply(Api.Cod(400, "Falha na autenticação do aplicativo (PIN inválido ou expirado)."), 401);
                var p = int.TryParse(id, out var n) ? s.Praca(n) : null;
                if (p == null) return Api.Reply(Api.Cod(400, "Praça não encontrada."), 404);
                var e = Api.Cod(200, null);
                e["praca"] = PracaJson(r, p, uuid);
                return Api.Reply(e);
            });

            // ---- praça host: every route checks the praça's Authorization header ----
            var g = app.MapGroup("/sistema/{praca:int}");
            Api.Guard(g, Api.AuthPraca, "Authorization");

            g.MapPost("/usuariosistema", async (HttpRequest r, int praca) => Cadastrar(r, praca, Api.Obj(await Api.Body(r))));
            g.MapPost("/usuariosistema/login", async (HttpRequest r, int praca) => Login(r, praca, Api.Obj(await Api.Body(r))));
            g.MapPost("/usuariosistema/loginsocial", (int praca) =>
                Api.Reply(Api.Cod(s.Codes.NotFound, "Login por rede social não está disponível."), 400));
            g.MapGet("/usuariosistema", (int praca, string login, string idusuario) =>
            {
                lock (Store.Gate)
                {
                    var u = s.UsuarioPorLogin(praca, login);
                    if (u == null || (!string.IsNullOrEmpty(idusuario) && u.id.ToString() != idusuario))
                        return Api.Reply(Api.Cod(s.Codes.NotFound, "Usuário não encontrado."), 404);
                    var e = Api.Cod(200, null);
                    e["id"] = u.id.ToString(); e["cpf"] = u.cpf; e["nome"] = u.nome; e["email"] = u.email; e["telefone"] = u.telefone; e["login"] = u.login;
                    e["dtNascimento"] = u.dtNascimento;
                    e["endereco"] = Endereco(s, u);
                    return Api.Reply(e);
                }
            });
            g.MapPut("/usuariosistema", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, Api.Str(b, "id"));
                    if (u == null) return Api.Reply(Api.Cod(s.Codes.NotFound, "Usuário não encontrado."), 404);
                    u.nome = Api.Str(b, "nome") ?? u.nome;
                    u.telefone = Api.Str(b, "telefone") ?? u.telefone;
                    var end = Api.Sub(b, "endereco");
                    if (end != null) LerEndereco(u, end);
                    return Api.Reply(Api.Cod(200, "Dados atualizados com sucesso."));
                }
            });
            g.MapGet("/usuariosistema/usuByUss/{uss}", (int praca, string uss) =>
            {
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, uss);
                    var list = new List<object>();
                    if (u != null) { var p = s.PortadorDoUsuario(u); list.Add(new { usuId = p.usuId, orgId = p.orgId }); }
                    var e = Api.Values(list);
                    e["codigo"] = 200;
                    return Api.Reply(e);
                }
            });
            g.MapGet("/usuariosistema/cep/{cep}", (int praca, string cep) => CepReply(s, cep));
            g.MapPut("/usuariosistema/senha/recuperar", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var u = s.UsuarioPorLogin(praca, Api.Str(b, "login"));
                    if (u == null) return Api.Reply(Api.Cod(s.Codes.NotFound, "Não existe usuário cadastrado com esse e-mail."), 404);
                    u.codigoAcesso = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                    u.codigoAcessoValidade = DateTime.UtcNow.AddMinutes(30);
                    // No mail server here: the e-mail the real service would send is printed instead.
                    Console.WriteLine($"[e-mail] Para: {u.email} | Assunto: Recuperação de senha | Código de acesso: {u.codigoAcesso} (válido por 30 minutos, uso único)");
                    return Api.Reply(Api.Cod(200, $"Enviamos um código de acesso para o e-mail {u.email}. Use-o para entrar e cadastrar uma nova senha."));
                }
            });
            g.MapPut("/usuariosistema/senha/alterar", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var u = s.UsuarioPorLogin(praca, Api.Str(b, "login"));
                    if (u == null) return Api.Reply(Api.Cod(s.Codes.NotFound, "Usuário não encontrado."), 404);
                    var codigo = Api.Str(b, "codigoAcesso")?.Trim();
                    var nova = Api.Str(b, "novaSenha");
                    if (u.codigoAcesso == null || codigo != u.codigoAcesso || DateTime.UtcNow > u.codigoAcessoValidade)
                        return Api.Reply(Api.Cod(s.Codes.Error, "Código de acesso inválido ou expirado."), 400);
                    if (string.IsNullOrWhiteSpace(nova) || nova.Length < 4)
                        return Api.Reply(Api.Cod(s.Codes.Error, "A nova senha deve ter ao menos 4 caracteres."), 400);
                    u.senhaHash = Store.Hash(nova);
                    u.codigoAcesso = null; // works once
                    u.novaSenha = false;
                    return Api.Reply(Api.Cod(200, "Senha alterada com sucesso."));
                }
            });
            g.MapGet("/usuariosistema/emailAdmin", (int praca) =>
                Api.Reply(Api.Values(new[] { new { id = 1, nomeParam = "EMAIL_ADMIN", valorParam = s.Praca(praca).emailAdmin } })));
            g.MapGet("/usuariosistema/site/info", (int praca) =>
            {
                var p = s.Praca(praca);
                return Api.Reply(Api.Values(new[] { new { id = 2, nomeParam = "SITE_RECADASTRO", valorParam = p.siteRecadastro, indAtivo = p.siteRecadastroAtivo } }));
            });
            g.MapDelete("/usuariosistema", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, Api.Str(b, "usuarioSistema"));
                    if (u == null || !string.Equals(u.email, Api.Str(b, "email")?.Trim(), StringComparison.OrdinalIgnoreCase) || u.senhaHash != Store.Hash(Api.Str(b, "senha")))
                        return Api.Reply(Api.Cod(s.Codes.NotFound, "Credenciais de acesso incorretas."), 400);
                    u.excluido = true;
                    return Api.Reply(Api.Cod(200, "Conta excluída com sucesso."));
                }
            });

            g.MapGet("/endereco/estado", () =>
            {
                var e = Api.Env(true);
                e["estados"] = s.Seed.estados.Select(x => new { x.id, x.descricao, x.sigla }).ToList();
                return Api.Reply(e);
            });
            g.MapGet("/endereco/cidade", (int? estado, int? id) =>
            {
                var e = Api.Env(true);
                e["cidades"] = s.Seed.cidades.Where(c => (estado == null || estado == 0 || c.estadoId == estado) && (id == null || c.id == id)).Select(c => new { c.id, c.descricao, c.estadoId }).ToList();
                return Api.Reply(e);
            });

            // DadosCadastraisViewModel looks CEPs up under GlobalResources.UrlEstudantil, whatever prefix the
            // phone shell gives it: answer ".../usuariosistema/cep/{cep}" under any other prefix too.
            app.MapGet("/{**prefixo}", (HttpRequest r, string prefixo) =>
            {
                var parts = (prefixo ?? "").TrimEnd('/').Split('/');
                if (parts.Length >= 3 && parts[^3] == "usuariosistema" && parts[^2] == "cep" && s.Seed.pracas.Any(p => Api.AuthPraca(r, p)))
                    return CepReply(s, parts[^1]);
                return Api.Reply(Api.Cod(404, $"Rota não encontrada: GET /{prefixo}"), 404);
            });
        }

        static IResult CepReply(Store s, string cepTxt)
        {
            var cep = s.Seed.ceps.FirstOrDefault(c => c.cep == Store.Digits(cepTxt));
            if (cep == null)
            {
                var nf = Api.Env(false, "CEP não encontrado.");
                return Api.Reply(nf, 404);
            }
            var cid = s.Seed.cidades.FirstOrDefault(c => c.id == cep.cidadeId);
            var uf = s.Seed.estados.FirstOrDefault(x => x.id == cid?.estadoId);
            var e = Api.Env(true);
            e["rua"] = cep.rua; e["bairro"] = cep.bairro; e["cidade"] = cid?.descricao; e["uf"] = uf?.sigla;
            return Api.Reply(e);
        }

        static object Endereco(Store s, Usuario u)
        {
            var c = s.Seed.cidades.FirstOrDefault(x => x.id == u.cidadeId);
            return new
            {
                logradouro = u.logradouro, numero = u.numero, complemento = u.complemento, bairro = u.bairro, cep = u.cep,
                cidade = c == null ? null : new { c.id, c.descricao, c.estadoId },
            };
        }

        static void LerEndereco(Usuario u, JsonObject end)
        {
            u.logradouro = Api.Str(end, "logradouro") ?? u.logradouro;
            u.numero = Api.Str(end, "numero") ?? u.numero;
            u.complemento = Api.Str(end, "complemento") ?? u.complemento;
            u.bairro = Api.Str(end, "bairro") ?? u.bairro;
            u.cep = Store.Digits(Api.Str(end, "cep")) ?? u.cep;
            var cid = Api.Sub(end, "cidade");
            if (cid != null) u.cidadeId = Api.Int(cid, "id", u.cidadeId);
        }

        public static bool CpfValido(string cpf)
        {
            cpf = Store.Digits(cpf);
            if (cpf == null || cpf.Length != 11 || cpf.Distinct().Count() == 1) return false;
            int Dv(int n) { int sum = 0; for (int i = 0; i < n; i++) sum += (cpf[i] - '0') * (n + 1 - i); int r = sum * 10 % 11; return r == 10 ? 0 : r; }
            return Dv(9) == cpf[9] - '0' && Dv(10) == cpf[10] - '0';
        }

        static IResult Cadastrar(HttpRequest r, int praca, JsonObject b)
        {
            var s = Store.Current;
            lock (Store.Gate)
            {
                var cpf = Store.Digits(Api.Str(b, "cpf"));
                var login = Api.Str(b, "login")?.Replace(" ", "");
                var email = Api.Str(b, "email")?.Trim();
                var senha = Api.Str(b, "senha");
                string erro = null;
                if (!CpfValido(cpf)) erro = "CPF inválido.";
                else if (string.IsNullOrWhiteSpace(Api.Str(b, "nome"))) erro = "Informe o nome.";
                else if (string.IsNullOrWhiteSpace(login)) erro = "Informe o login.";
                else if (string.IsNullOrWhiteSpace(senha)) erro = "Informe a senha.";
                if (erro != null) return Api.Reply(Api.Cod(s.Codes.Error, erro), 400);
                if (s.Usuarios.Any(u => u.pracaId == praca && !u.excluido && u.cpf == cpf))
                    return Api.Reply(Api.Cod(s.Codes.Error, "Já existe um usuário cadastrado com esse CPF!"), 409);
                if (s.UsuarioPorLogin(praca, login) != null)
                    return Api.Reply(Api.Cod(s.Codes.Error, "Já existe um usuário cadastrado com esse e-mail!"), 409);
                var u = new Usuario
                {
                    id = s.NextId(), pracaId = praca, cpf = cpf, nome = Api.Str(b, "nome").Trim(), dtNascimento = Api.Str(b, "dtNascimento"), email = email,
                    telefone = Api.Str(b, "telefone"), login = login, senhaHash = Store.Hash(senha),
                    nomeResponsavel = Api.Str(b, "nomeResponsavel"), cpfResponsavel = Store.Digits(Api.Str(b, "cpfResponsavel")),
                };
                var end = Api.Sub(b, "endereco");
                if (end != null) LerEndereco(u, end);
                s.Usuarios.Add(u);
                var holder = s.PortadorDoUsuario(u);
                // Cards already issued to this CPF are linked to the new account.
                u.cartoes.AddRange(s.Seed.cartoes.Where(c => c.pracaId == praca && c.usuId == holder.usuId).Select(c => c.NumeroSerieCartao));
                var e = Api.Cod(200, "Cadastro realizado com sucesso!");
                e["usuarioId"] = u.id.ToString();
                e["funcionalidades"] = Funcionalidade(r, s.Praca(praca));
                e["templates"] = s.Praca(praca).templates?.DeepClone();
                return Api.Reply(e, 201);
            }
        }

        static IResult Login(HttpRequest r, int praca, JsonObject b)
        {
            var s = Store.Current;
            lock (Store.Gate)
            {
                var u = s.UsuarioPorLogin(praca, Api.Str(b, "login"));
                var senha = Api.Str(b, "senha") ?? "";
                bool comSenha = u != null && u.senhaHash == Store.Hash(senha);
                bool comCodigo = u != null && u.codigoAcesso != null && senha.Trim() == u.codigoAcesso && DateTime.UtcNow <= u.codigoAcessoValidade;
                if (!comSenha && !comCodigo)
                    return Api.Reply(Api.Cod(s.Codes.NotFound, "Credenciais de acesso incorretas, tente novamente."), 400);
                u.novaSenha = comCodigo && !comSenha; // logged in with the e-mailed code: the app must ask for a new password
                var e = Api.Cod(200, "Login realizado com sucesso.");
                e["usuarioId"] = u.id.ToString();
                e["novaSenha"] = u.novaSenha;
                e["funcionalidade"] = Funcionalidade(r, s.Praca(praca));
                e["templates"] = s.Praca(praca).templates?.DeepClone();
                return Api.Reply(e);
            }
        }

        /// <summary>The praça's feature set with every host pointing back at this stand-in.</summary>
        public static JsonObject Funcionalidade(HttpRequest r, Praca p)
        {
            var f = (JsonObject)(p.funcionalidade?.DeepClone() ?? new JsonObject());
            void Host(string name, string key, string value) { if (f[name] is JsonObject o) o[key] = value; }
            Host("recarga", "host", Api.HostRecarga(r, p.id));
            Host("ticket2d", "host", Api.HostTicket(r, p.id));
            Host("integracaoPagamento", "host", Api.HostGateway(r, p.id));
            Host("recadastramento", "host", Api.HostRecadastramento(r, p.id));
            f["cas"] = new JsonObject { ["url"] = Api.HostCas(r) };
            var produtos = f["produtos"] as JsonArray ?? new JsonArray();
            var co = produtos.OfType<JsonObject>().FirstOrDefault(x => x["produto"]?.ToString() == Store.Current.Codes.ProdutoCadastrosOperacionais);
            if (co == null) produtos.Add(co = new JsonObject { ["produto"] = Store.Current.Codes.ProdutoCadastrosOperacionais });
            co["host"] = Api.HostCadastrosOperacionais(r, p.id);
            f["produtos"] = produtos;
            return f;
        }
    }
}
