// CAS single sign-on (login page with an LT- ticket and a session cookie; the credential POST
// answers 302 with a CASTGC cookie and Location: <service>?ticket=ST-...), the services behind it
// ("cadastros operacionais" for the ferries, and recadastramento as sent), and student
// re-registration at recadastramento-mobile (HTTP Basic with the praça's CAS user/credential).
using System.Globalization;
using System.Net;
using System.Text.Json.Nodes;

namespace Melnoza.BrinoTra.Backend
{
    public static class Cas
    {
        class LoginTicket { public string Lt; public string Session; public DateTime Validade; }
        class ServiceTicket { public string St; public string Service; public int Praca; public DateTime Validade; public bool Usado; }

        static readonly Dictionary<string, LoginTicket> Lts = new();
        static readonly Dictionary<string, ServiceTicket> Sts = new();
        static int _n;

        /// <summary>True when the request carries a service ticket this CAS issued for this service and praça; the ticket is spent.</summary>
        public static bool TicketValido(HttpRequest r, Praca p)
        {
            string st = r.Query["ticket"];
            lock (Store.Gate)
            {
                // The ticket is checked and spent right here, inside the service's own request.
                // Under the CAS protocol, the service would instead send the ticket to the CAS
                // server's serviceValidate endpoint and act on the answer.
                if (st == null || !Sts.TryGetValue(st, out var t) || t.Usado || DateTime.UtcNow > t.Validade || t.Praca != p.id) return false;
                if (!Uri.TryCreate(t.Service, UriKind.Absolute, out var svc)) return false;
                var pedido = (r.PathBase + r.Path).ToString().TrimEnd('/');
                // Only the path of the ticket's service URL has to match the requested path;
                // scheme, host and query are ignored. CAS validation, by contrast, rejects a
                // ticket whose service identifier differs from the one it was issued for.
                if (!string.Equals(Uri.UnescapeDataString(svc.AbsolutePath).TrimEnd('/'), pedido, StringComparison.Ordinal)) return false;
                t.Usado = true;
                return true;
            }
        }

        public static void Map(WebApplication app)
        {
            var s = Store.Current;

            // Every GET shows the form again, and the CASTGC cookie set at login is never read
            // back. In CAS, a valid ticket-granting cookie makes /login redirect straight to the
            // service with a fresh service ticket, without asking for credentials.
            app.MapGet("/cas/login", (HttpContext ctx, string service) =>
            {
                var n = Interlocked.Increment(ref _n);
                var lt = new LoginTicket { Lt = $"LT-{n}-{Store.Token(10)}", Session = Store.Token(16).ToUpperInvariant(), Validade = DateTime.UtcNow.AddMinutes(10) };
                lock (Store.Gate) Lts[lt.Lt] = lt;
                ctx.Response.Headers.Append("Set-Cookie", $"JSESSIONID={lt.Session}; Path=/cas; HttpOnly");
                var html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Autenticação</title></head><body>"
                         + "<form id=\"fm1\" method=\"post\"><label>Usuário <input name=\"username\"/></label><label>Senha <input name=\"password\" type=\"password\"/></label>"
                         + "<label>Base <input name=\"database\"/></label><input type=\"hidden\" name=\"execution\" value=\"e1s1\"/><input type=\"hidden\" name=\"_eventId\" value=\"submit\"/>"
                         + $"<input type=\"hidden\" name=\"lt\" value=\"{lt.Lt}\"/><input type=\"submit\" name=\"submit\" value=\"LOGIN\"/></form></body></html>";
                return Results.Content(html, "text/html; charset=utf-8");
            });
            app.MapPost("/cas/login", async (HttpContext ctx, string service) =>
            {
                var form = await ctx.Request.ReadFormAsync();
                string lt = form["lt"], user = form["username"], pwd = form["password"];
                IResult Recusa(string m) => Results.Content($"<!DOCTYPE html><html><body><p class=\"errors\">{WebUtility.HtmlEncode(m)}</p></body></html>", "text/html; charset=utf-8", null, 401);
                lock (Store.Gate)
                {
                    if (lt == null || !Lts.Remove(lt, out var t) || DateTime.UtcNow > t.Validade) return Recusa("Ticket de login inválido ou expirado.");
                    if (ctx.Request.Cookies["JSESSIONID"] != t.Session) return Recusa("Sessão inválida.");
                    if (string.IsNullOrEmpty(service) || !Uri.TryCreate(service, UriKind.Absolute, out _)) return Recusa("Serviço inválido.");
                    if (!int.TryParse(form["database"], out _)) return Recusa("Base de dados inválida.");
                    var praca = s.Seed.pracas.FirstOrDefault(p => p.user == user && p.cred == pwd);
                    if (praca == null) return Recusa("Usuário ou senha inválidos.");
                    var st = new ServiceTicket { St = $"ST-{Interlocked.Increment(ref _n)}-{Store.Token(12)}", Service = service, Praca = praca.id, Validade = DateTime.UtcNow.AddMinutes(5) };
                    Sts[st.St] = st;
                    ctx.Response.Headers.Append("Set-Cookie", $"CASTGC=TGT-{_n}-{Store.Token(16)}; Path=/cas; HttpOnly");
                    ctx.Response.Headers.Location = service + (service.Contains('?') ? "&" : "?") + "ticket=" + st.St;
                    return Results.StatusCode(302);
                }
            });

            // ---- cadastros operacionais (CAS) ----
            var co = app.MapGroup("/cadastros-operacionais/{praca:int}/api");
            Api.Guard(co, TicketValido, "ticket CAS");
            co.MapGet("/parametros", (int praca) => Api.Reply(Api.Values(new[] { s.Praca(praca).parametrosBarcas?.DeepClone() ?? new JsonObject() })));
            co.MapGet("/viagem", (int praca, int linhaId, string dataInicio, string dataFim, int? tipoBilhete) =>
            {
                lock (Store.Gate)
                {
                    var ini = Data(dataInicio) ?? DateTime.Today;
                    var fim = Data(dataFim) ?? ini;
                    var lista = s.Viagens.Where(v => v.pracaId == praca && v.linhaId == linhaId && v.dataHora.Date >= ini.Date && v.dataHora.Date <= fim.Date
                        && v.dataHora > DateTime.Now && (tipoBilhete == null || v.tipoBilhete == tipoBilhete)).OrderBy(v => v.dataHora);
                    // "hora" and "Hora" both: ReagendarTicketPage binds Hora, the rest of the app reads hora.
                    return Api.Reply(Api.Values(lista.Select(v => new Dictionary<string, object>
                    {
                        ["id"] = v.id, ["data"] = v.dataHora.ToString("dd/MM/yyyy"), ["hora"] = v.dataHora.ToString("HH:mm"), ["Hora"] = v.dataHora.ToString("HH:mm"),
                        ["vagas"] = new { pedestre = v.vagasPedestre, veiculo = v.vagasVeiculo }, ["VagasDisponiveisVeiculo"] = v.vagasVeiculo, ["linhaId"] = v.linhaId,
                    })));
                }
            });
            co.MapGet("/marcaVeiculos", () => Api.Reply(Api.Values(s.Seed.marcas.OrderBy(m => m.descricao).Select(m => new { m.id, m.descricao }))));
            co.MapGet("/modeloVeiculos", (HttpRequest r) =>
            {
                int.TryParse(r.Query["marcaVeiculo.id"], out var marca);
                var m = s.Seed.marcas.FirstOrDefault(x => x.id == marca);
                return Api.Reply(Api.Values((m?.modelos ?? new List<Modelo>()).Select(x => new
                {
                    x.id, x.descricao, grupoVeiculo = new { quantidadePassageiros = x.quantidadePassageiros, tipoCartao = new { id = x.tipoCartaoId } },
                })));
            });
            co.MapGet("/tarifaBarcas", (int linhaId, int tipoCartaoId) =>
                Api.Reply(Api.Values(s.Seed.tarifasBarcas.Where(t => t.linhaId == linhaId && t.tipoCartaoId == tipoCartaoId).Select(t => new { t.tipoCartaoId, t.valorTarifa, t.linhaId }))));
            co.MapGet("/product/{code}", (string code) =>
            {
                var p = s.Seed.produtos.FirstOrDefault(x => x.id == code);
                if (p == null) return Api.Reply(Api.Env(false, "Produto não encontrado."), 404);
                var e = Api.Env(true);
                e["description"] = p.description; e["productValue"] = p.productValue; e["calculoPercentual"] = p.calculoPercentual;
                e["_id"] = p.id; e["_version"] = 1; e["_deleted"] = false; e["_created"] = "2024-01-01T00:00:00.000Z"; e["_updated"] = "2024-01-01T00:00:00.000Z";
                return Api.Reply(e);
            });

            // ---- recadastramento: "-mobile" with Basic auth (what the app calls), and the plain host behind CAS ----
            var mob = app.MapGroup("/recadastramento-mobile/{praca:int}");
            Api.Guard(mob, Api.AuthBasicCas, "Authorization Basic");
            Recadastramento(mob, s);
            var cas = app.MapGroup("/recadastramento/{praca:int}");
            Api.Guard(cas, TicketValido, "ticket CAS");
            Recadastramento(cas, s);
        }

        static DateTime? Data(string t)
        {
            if (string.IsNullOrWhiteSpace(t)) return null;
            var formatos = new[] { "yyyy-MM-dd", "dd/MM/yyyy", "yyyy-MM-ddTHH:mm:ss.fffZ", "yyyy-MM-ddTHH:mm:ss" };
            return DateTime.TryParseExact(t.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : DateTime.TryParse(t, CultureInfo.InvariantCulture, DateTimeStyles.None, out d) ? d : null;
        }

        static object PeriodoJson(Periodo p) => new
        {
            p.id, p.name, p.dataInicial, p.dataFinal, cartoes = p.tiposCartao.Select(t => new { cardType = new { id = t } }).ToList(),
        };

        static object Endereco(Store s, Organizacao o)
        {
            var c = s.Seed.cidades.FirstOrDefault(x => x.id == o.cidadeId);
            var e = s.Seed.estados.FirstOrDefault(x => x.id == c?.estadoId);
            return new
            {
                description = o.logradouro, number = o.numero, complement = o.complemento, hasComplement = !string.IsNullOrEmpty(o.complemento), neighborhood = o.bairro, postalCode = o.cep,
                city = new { id = c?.id, description = c?.descricao, state = new { id = e?.id, description = e?.descricao, initials = e?.sigla } },
            };
        }

        static object OrgJson(Store s, Organizacao o)
        {
            var c = s.Seed.cidades.FirstOrDefault(x => x.id == o.cidadeId);
            var e = s.Seed.estados.FirstOrDefault(x => x.id == c?.estadoId);
            return new
            {
                o.id, o.name, o.phoneNumber, adress = Endereco(s, o),
                endereco = new { o.logradouro, o.numero, o.complemento, o.bairro, cidade = c?.descricao, uf = e?.sigla, possuiComplemento = !string.IsNullOrEmpty(o.complemento) },
            };
        }

        static object PostoJson(Store s, Posto p)
        {
            var o = s.Seed.organizacoes.First(x => x.id == p.organizacaoId);
            return new
            {
                p.id, organizacao = OrgJson(s, o), p.quantidadeAtendimentos, inicioAtendimento = p.inicio, fimAtendimento = p.fim,
                periodoRecadastramento = new { id = p.periodoId }, EnderecoCompleto = $"{o.logradouro}, {o.numero} - {o.bairro}",
            };
        }

        static void Recadastramento(RouteGroupBuilder g, Store s)
        {
            g.MapGet("/recadastramentos/verificar-bloqueio/{serie}", (int praca, string serie) =>
            {
                var c = s.Cartao(praca, serie);
                if (c == null) return Api.Reply(Api.Env(false, "Cartão não encontrado."), 404);
                return Api.Reply(Api.Values(new[] { new { statusCartao = c.statusCartao, bloqueiaRecadastro = c.bloqueiaRecadastro, numeroSerie = c.NumeroSerieCartao } }));
            });
            g.MapGet("/periodos", (int praca, string usuario) =>
                Api.Reply(Api.Values(s.Seed.periodos.Where(p => p.pracaId == praca).Select(PeriodoJson))));
            g.MapGet("/periodos/tipoCartao", (int praca, int tipId) =>
                Api.Reply(Api.Values(s.Seed.periodos.Where(p => p.pracaId == praca && p.tiposCartao.Contains(tipId)).Select(PeriodoJson))));
            g.MapGet("/recadastramentos/recad", (int praca, int usuario, int? cartao) =>
            {
                lock (Store.Gate)
                {
                    var lista = s.Recadastramentos.Where(x => x.pracaId == praca && x.idUsuario == usuario
                        && (cartao == null || cartao == 0 || s.Cartao(praca, x.numeroSerieCartao)?.CartaoId == cartao)).OrderBy(x => x.id);
                    return Api.Reply(Api.Values(lista.Select(x =>
                    {
                        var c = s.Cartao(praca, x.numeroSerieCartao);
                        var per = s.Seed.periodos.FirstOrDefault(p => p.id == x.idPeriodo);
                        return new
                        {
                            x.id, x.statusRecad, cartao = new { id = c?.CartaoId ?? 0, cardSerialNumber = c?.NumeroSerieCartao }, organizacao = new { id = x.idOrganizacao },
                            agendaRecad = new { id = x.idAgendamento }, periodoRecadastramento = per == null ? null : PeriodoJson(per), inspectionResult = new { justificativa = x.justificativa },
                            itemPedido = x.itemPedido, dataCadastro = x.criado,
                        };
                    })));
                }
            });
            g.MapGet("/dadoscadastrais/{usuario}/{org?}", (int praca, int usuario, string org) =>
            {
                lock (Store.Gate)
                {
                    var p = s.Portador(praca, usuario);
                    if (p == null) return Api.Reply(Api.Env(false, "Usuário não encontrado."), 404);
                    var e = Api.Env(true);
                    e["id"] = p.usuId; e["nome"] = p.nome; e["bairro"] = p.bairro; e["cep"] = p.cep; e["complemento"] = p.complemento; e["cidade"] = p.cidadeId; e["estado"] = p.estadoId;
                    e["logradouro"] = p.logradouro; e["numero"] = p.numero; e["telefone"] = p.telefone; e["nomeMae"] = p.nomeMae; e["birthDate"] = Data(p.dtNascimento)?.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) ?? p.dtNascimento; e["grau"] = p.grau; e["serie"] = p.serie;
                    return Api.Reply(e);
                }
            });
            g.MapPut("/dadoscadastrais/{usuario}", async (HttpRequest r, int praca, int usuario) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = s.Portador(praca, usuario);
                    if (p == null) return Api.Reply(Api.Env(false, "Usuário não encontrado."), 404);
                    if (string.IsNullOrWhiteSpace(Api.Str(b, "nome"))) return Api.Reply(Api.Env(false, "Informe o nome."), 400);
                    p.nome = Api.Str(b, "nome").Trim(); p.bairro = Api.Str(b, "bairro"); p.cep = Store.Digits(Api.Str(b, "cep")); p.complemento = Api.Str(b, "complemento");
                    p.cidadeId = Api.Int(b, "cidade", p.cidadeId); p.estadoId = Api.Int(b, "estado", p.estadoId); p.logradouro = Api.Str(b, "logradouro");
                    p.numero = Api.Int(b, "numero", p.numero); p.telefone = Api.Str(b, "telefone"); p.nomeMae = Api.Str(b, "nomeMae"); p.dtNascimento = Data(Api.Str(b, "birthDate"))?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) ?? p.dtNascimento;
                    p.grau = Api.Str(b, "grau"); p.serie = Api.Str(b, "serie");
                    return Api.Reply(Api.Env(true));
                }
            });
            g.MapGet("/ceps/{cep}", (string cep) =>
            {
                var c = s.Seed.ceps.FirstOrDefault(x => x.cep == Store.Digits(cep));
                if (c == null) return Api.Reply(Api.Env(false, "CEP não encontrado."), 404);
                var e = Api.Env(true); e["rua"] = c.rua; e["bairro"] = c.bairro;
                return Api.Reply(e);
            });
            g.MapGet("/agendamentos", (HttpRequest r, int praca) =>
            {
                int.TryParse(r.Query["periodoRecadastramento.id"], out var per);
                lock (Store.Gate)
                {
                    var lista = s.Postos.Where(p => s.Seed.organizacoes.Any(o => o.id == p.organizacaoId && o.pracaId == praca) && (per == 0 || p.periodoId == per) && p.inicio > DateTime.UtcNow);
                    return Api.Reply(Api.Values(lista.OrderBy(p => p.inicio).Select(p => PostoJson(s, p))));
                }
            });
            g.MapGet("/agendamentos/{id:int}", (int id) =>
            {
                lock (Store.Gate)
                {
                    var p = s.Postos.FirstOrDefault(x => x.id == id);
                    return Api.Reply(Api.Values(p == null ? new object[0] : new[] { PostoJson(s, p) }));
                }
            });
            g.MapGet("/organizacoes", (int praca) => Api.Reply(Api.Values(s.Seed.organizacoes.Where(o => o.pracaId == praca && !o.postoAtendimento).OrderBy(o => o.name).Select(o => OrgJson(s, o)))));
            g.MapGet("/organizacoes/{id:int}", (int praca, int id) => Api.Reply(Api.Values(s.Seed.organizacoes.Where(o => o.pracaId == praca && o.id == id).Select(o => OrgJson(s, o)))));
            g.MapGet("/documentType/transporte", (int? preId) =>
                Api.Reply(Api.Values(s.Seed.tiposDocumento.Where(d => preId == null || preId == 0 || d.periodos.Count == 0 || d.periodos.Contains(preId.Value))
                    .Select(d => new { d.tdpId, d.required, d.nameDocument, d.descriptionName }))));
            g.MapPost("/recadastramentos", async (HttpRequest r, int praca) => Salvar(s, praca, Api.Obj(await Api.Body(r))));
        }

        static IResult Salvar(Store s, int praca, JsonObject b)
        {
            lock (Store.Gate)
            {
                IResult Erro(string m, string key = null, int status = 400) { var e = Api.Env(false, m, key); return Api.Reply(e, status); }
                var holder = s.Portador(praca, Api.Int(b, "idUsuario"));
                if (holder == null) return Erro("Usuário não encontrado.");
                var per = s.Seed.periodos.FirstOrDefault(p => p.pracaId == praca && p.id == Api.Int(b, "idPeriodo"));
                if (per == null || DateTime.UtcNow < per.dataInicial || DateTime.UtcNow > per.dataFinal) return Erro("Período de recadastramento fechado ou inexistente.");
                var serie = Api.Str(b, "numeroSerieCartao");
                long item = (long)Api.Num(b, "itemPedido");
                Cartao cartao = null;
                if (!string.IsNullOrEmpty(serie))
                {
                    cartao = s.Cartao(praca, serie);
                    if (cartao == null || cartao.usuId != holder.usuId) return Erro("Cartão não pertence ao usuário.");
                    if (cartao.bloqueiaRecadastro) return Erro("Cartão bloqueado para recadastramento.");
                }
                else if (item == 0 || !s.PedidosRecarga.Any(p => p.pracaId == praca && p.Itens.Any(i => i.idItem == item && i.usuId == holder.usuId)))
                    return Erro("Informe o cartão ou o item do pedido de 1ª via.");
                if (s.Recadastramentos.Any(x => x.pracaId == praca && x.idUsuario == holder.usuId && x.idPeriodo == per.id && x.numeroSerieCartao == serie && x.itemPedido == item && x.statusRecad != "RECUSADO"))
                    return Erro("Recadastramento já realizado para este período.", "20101 - Recadastramento já realizado para este período.", 409);
                if (string.IsNullOrEmpty(Api.Str(b, "imagemSelf"))) return Erro("Envie a foto (selfie).");
                var docs = Api.Arr(b, "documentosRecadastramento").ToList();
                foreach (var d in s.Seed.tiposDocumento.Where(d => d.required && (d.periodos.Count == 0 || d.periodos.Contains(per.id))))
                    if (!docs.Any(x => Api.Int(x, "documentTypeId") == d.tdpId && !string.IsNullOrEmpty(Api.Str(x, "imagem")))) return Erro($"O documento {d.nameDocument} é obrigatório.");
                int ag = Api.Int(b, "idAgendamentoRecadastramento");
                if (ag > 0)
                {
                    var posto = s.Postos.FirstOrDefault(p => p.id == ag);
                    if (posto == null || posto.quantidadeAtendimentos <= 0 || posto.inicio <= DateTime.UtcNow) return Erro("Horário de atendimento indisponível.");
                    posto.quantidadeAtendimentos--;
                }
                var org = Api.Int(b, "idOrganizacao");
                if (org > 0 && !s.Seed.organizacoes.Any(o => o.id == org && o.pracaId == praca)) return Erro("Escola não encontrada.");
                var rec = new Recadastramento
                {
                    id = s.NextId(), pracaId = praca, idUsuario = holder.usuId, numeroSerieCartao = serie, itemPedido = item, idPeriodo = per.id, idOrganizacao = org > 0 ? org : holder.orgId,
                    idAgendamento = ag, criado = DateTime.UtcNow, temSelfie = true,
                    documentos = docs.Select(x => new JsonObject { ["id"] = s.NextId(), ["documentTypeId"] = Api.Int(x, "documentTypeId") }).ToList(),
                };
                s.Recadastramentos.Add(rec);
                if (org > 0) holder.orgId = org;
                var e = Api.Env(true);
                e["id"] = rec.id; e["responseCode"] = 0; e["message"] = "Recadastramento enviado para análise.";
                e["fotoRecadastroUsuario"] = $"selfie-{rec.id}.jpg";
                e["documentosRecadastramento"] = rec.documentos.Select(x => x.DeepClone()).ToList();
                return Api.Reply(e, 201);
            }
        }
    }
}
