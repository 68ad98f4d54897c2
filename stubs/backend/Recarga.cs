// funcionalidade.recarga.host: the user's cards, top-up orders, fees, card requests (first/second
// copy, block), the user statement and the photo for card pickup. Every route checks Auth-Token.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Melnoza.BrinoTra.Backend
{
    public static class Recarga
    {
        static readonly string[] Abertos = { "aguardandoPagamento", "aguardandoAtendimento", "aguardandoAprovacao" };

        public static void Map(WebApplication app)
        {
            var s = Store.Current;
            var g = app.MapGroup("/recarga/{praca:int}");
            Api.Guard(g, Api.AuthToken, "Auth-Token");

            // ---- cards ----
            g.MapGet("/usuariosistema/{usuarioId}/cartao/{serie?}", (int praca, string usuarioId, string serie) =>
            {
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, usuarioId);
                    if (u == null) return Api.Fail400("Usuário não encontrado.");
                    var cartoes = u.cartoes.Select(n => s.Cartao(praca, n)).Where(c => c != null && (string.IsNullOrEmpty(serie) || c.NumeroSerieCartao == serie));
                    var e = Api.Cod(200, null);
                    e["Cartoes"] = cartoes.Select(c => CartaoJson(s, c)).ToList();
                    return Api.Reply(e);
                }
            });
            g.MapGet("/usuariosistema/transp/cpf/{cpf}", (HttpRequest r, int praca, string cpf) =>
            {
                lock (Store.Gate)
                {
                    var status = r.Query["statusCard"].Select(x => int.TryParse(x, out var n) ? n : -1).ToList();
                    var holder = s.PortadorPorCpf(praca, cpf);
                    var cartoes = holder == null ? new List<Cartao>() : s.Seed.cartoes.Where(c => c.pracaId == praca && c.usuId == holder.usuId && (status.Count == 0 || status.Contains(c.statusCartao))).ToList();
                    var e = Api.Cod(200, cartoes.Count == 0 ? "Nenhum cartão encontrado para o CPF." : null);
                    e["Cartoes"] = cartoes.Select(c => CartaoJson(s, c)).ToList();
                    return Api.Reply(e);
                }
            });
            g.MapGet("/usuariocartao/{serie}", (int praca, string serie) =>
            {
                lock (Store.Gate)
                {
                    var c = s.Cartao(praca, serie);
                    if (c == null) return Api.Fail400("Cartão não encontrado. Verifique o número de série impresso no cartão.");
                    var e = Api.Cod(200, null);
                    e["Cartoes"] = new[] { CartaoJson(s, c) };
                    return Api.Reply(e);
                }
            });
            g.MapPost("/usuariosistema/cartao", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, Api.Str(b, "usuarioId"));
                    var c = s.Cartao(praca, Api.Str(b, "numeroSerieCartao"));
                    if (u == null || c == null) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 2, ["Mensagem"] = "Cartão não encontrado." }, 404);
                    if (u.cartoes.Contains(c.NumeroSerieCartao)) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 3, ["Mensagem"] = "Este cartão já está associado à sua conta." }, 409);
                    u.cartoes.Add(c.NumeroSerieCartao);
                    return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 200, ["Mensagem"] = "Cartão adicionado com sucesso!" });
                }
            });
            g.MapDelete("/usuariosistema/{usuarioId}/cartao/{serie}", (int praca, string usuarioId, string serie) =>
            {
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, usuarioId);
                    if (u == null || !u.cartoes.Remove(serie?.Trim())) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 2, ["Mensagem"] = "Cartão não associado a este usuário." }, 404);
                    return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 200, ["Mensagem"] = $"O cartão {serie} foi desassociado da sua conta." });
                }
            });

            // ---- fees, limits, service prices ----
            g.MapPost("/pedido/taxanewcalc", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var valor = Api.Num(b, "valorTotal");
                    if (valor <= 0) return Api.Fail400("Informe um valor maior que zero.");
                    var (taxa, detalhes) = CalcularTaxa(s, s.Praca(praca), s.TipoPedidoKey(Api.Str(b, "tipoPedido")), valor, Api.Int(b, "tipoPagamento"));
                    var e = Api.Cod(200, detalhes.Count == 0 ? "Sem taxas para este pedido." : null);
                    e["valorTaxa"] = taxa;
                    e["detalhes"] = detalhes;
                    return Api.Reply(e);
                }
            });
            g.MapGet("/pedido/taxa/{tipo}", (int praca, string tipo) =>
            {
                var key = s.TipoPedidoKey(tipo);
                var e = Api.Cod(200, null);
                e["taxas"] = s.Praca(praca).taxas.Where(t => t.tipoPedido == key).Select(t => new { t.descricao, t.fixo, t.percentual, tipoPedido = tipo }).ToList();
                return Api.Reply(e);
            });
            g.MapGet("/pedido/cmm", (int praca, int tipId, int carId) =>
            {
                lock (Store.Gate)
                {
                    var c = s.Seed.cartoes.FirstOrDefault(x => x.pracaId == praca && x.CartaoId == carId);
                    var area = c?.Areas.FirstOrDefault(a => a.TipoCartaoId == tipId);
                    if (area == null) return Api.Fail400("Cartão ou tipo de cartão não encontrado.");
                    // 210: a purchase maximum applies to this card (the app then warns and holds the value to it).
                    var e = new Dictionary<string, object>(Api.Cod(210, null)) { ["CmmResult"] = Cmm(s, praca, area) };
                    return Api.Reply(e);
                }
            });
            g.MapGet("/pedido/valorServico/{tipo}", (int praca, string tipo) =>
            {
                var key = s.TipoPedidoKey(tipo);
                var p = s.Praca(praca);
                if (key == null || !p.valorServico.TryGetValue(key, out var v)) return Api.Reply(Api.Cod(404, "Serviço sem valor cadastrado."), 404);
                var e = Api.Cod(200, null);
                e["valor"] = v; e["hasValor"] = v > 0;
                return Api.Reply(e);
            });
            g.MapGet("/pedido/cartoesParaPrimeiraVia", (int praca) =>
            {
                var e = Api.Cod(200, null);
                e["cartoes"] = s.Praca(praca).cartoesPrimeiraVia.Select(x => x.DeepClone()).ToList();
                return Api.Reply(e);
            });
            g.MapGet("/usuariocartao/restricao", (int praca) =>
            {
                var e = Api.Cod(200, null);
                e["restricoes"] = s.Praca(praca).restricoes.Select(x => new { id = x.id.ToString(), x.descricao }).ToList();
                return Api.Reply(e);
            });
            g.MapGet("/pedido/verificar-area-prioritaria", (int praca) => Parametro(1, "AREA_PRIORITARIA", s.Praca(praca).areaPrioritaria));
            g.MapGet("/usuario/verificar-lista-frequente", (int praca) => Parametro(2, "LISTA_FREQUENTES", s.Praca(praca).listaFrequentes));
            g.MapGet("/usuario/usuario-frequente/{usuId}", (int praca, int usuId) =>
            {
                var p = s.Portador(praca, usuId);
                var e = Api.Cod(p == null ? 404 : 200, p == null ? "Usuário de transporte não encontrado." : null);
                e["frequente"] = p?.frequente ?? false;
                e["userFrequence"] = new List<object>();
                return Api.Reply(e);
            });

            // ---- top-up orders ----
            g.MapPost("/pedido", async (HttpRequest r, int praca) => SalvarPedido(s, praca, Api.Obj(await Api.Body(r))));
            g.MapPut("/pedido", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = s.PedidosRecarga.FirstOrDefault(x => x.pracaId == praca && x.PedidoId == Api.Int(b, "pedId"));
                    if (p == null) return Api.Fail400("Pedido não encontrado.");
                    if (!s.CobrancaPaga(p.PedidoId.ToString()))
                        return Api.Fail400("O pagamento deste pedido não foi confirmado pela operadora.");
                    PedidoPago(s, p);
                    return Api.Reply(Api.Cod(200, "Pagamento confirmado."));
                }
            });
            g.MapGet("/usuariosistema/{usuarioId}/pedido", (int praca, string usuarioId, string pedidoId) =>
            {
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, usuarioId);
                    if (u == null) return Api.Fail400("Usuário não encontrado.");
                    var lista = s.PedidosRecarga.Where(p => p.pracaId == praca && p.usuarioSistemaId == u.id && p.tipoPedido == "recarga" && (string.IsNullOrEmpty(pedidoId) || p.PedidoId.ToString() == pedidoId));
                    var e = Api.Cod(200, null);
                    e["pedidos"] = lista.OrderByDescending(p => p.PedidoId).Select(p => PedidoJson(s, p)).ToList();
                    return Api.Reply(e);
                }
            });
            // The client sends "{tipoPedido}" and "{statusPedido}" literally (RecargaRestService.ListarTodosPedidos):
            // a segment that is not a known code means "any".
            g.MapGet("/usuariosistema/{usuarioId}/pedido/{tipo}/status/{status}", (int praca, string usuarioId, string tipo, string status, int? numDias) =>
            {
                lock (Store.Gate)
                {
                    var u = s.Usuario(praca, usuarioId);
                    if (u == null) return Api.Fail400("Usuário não encontrado.");
                    var tipoKey = s.TipoPedidoKey(tipo);
                    var desde = DateTime.UtcNow.AddDays(-(numDias ?? 3650));
                    var lista = s.PedidosRecarga.Where(p => p.pracaId == praca && p.usuarioSistemaId == u.id && p.DataPedido >= desde
                        && (tipoKey == null || p.tipoPedido == tipoKey)
                        && (!s.Codes.StatusPedidoRecarga.Values.Contains(status) || s.StatusRecarga(p.status) == status));
                    var e = Api.Cod(200, null);
                    e["pedidos"] = lista.OrderByDescending(p => p.PedidoId).Select(p => PedidoJson(s, p)).ToList();
                    return Api.Reply(e);
                }
            });
            g.MapGet("/pedido/cobranca/{pedidoId}", (int praca, int pedidoId) =>
            {
                lock (Store.Gate)
                {
                    var p = s.PedidosRecarga.FirstOrDefault(x => x.pracaId == praca && x.PedidoId == pedidoId);
                    if (p == null) return Api.Fail400("Pedido não encontrado.");
                    var e = Api.Cod(200, null);
                    e["cobrancas"] = s.Cobrancas.Where(c => c.orderCode == pedidoId.ToString()).Select(c => new { c.id, c.meio, c.status, valor = c.amount, c.txid, dataCriacao = c.criada }).ToList();
                    return Api.Reply(e);
                }
            });

            // ---- card requests ----
            g.MapPost("/pedido/cartao/novo", async (HttpRequest r, int praca) => SolicitarVia(s, praca, Api.Obj(await Api.Body(r)), segunda: false));
            g.MapPost("/pedido/cartao/segundavia", async (HttpRequest r, int praca) => SolicitarVia(s, praca, Api.Obj(await Api.Body(r)), segunda: true));
            g.MapPost("/usuariocartao/restrito", async (HttpRequest r, int praca) => Bloquear(s, praca, Api.Obj(await Api.Body(r))));
            g.MapGet("/usuariosistema/{usuId}/pedido-primeira-via/{item}", (int praca, int usuId, long item) =>
            {
                lock (Store.Gate)
                {
                    var rec = s.Recadastramentos.FirstOrDefault(x => x.pracaId == praca && x.itemPedido == item);
                    if (rec == null) return Api.Reply(Api.Cod(404, "Não há cadastro de benefício para esta solicitação."), 404);
                    var e = Api.Cod(200, null);
                    e["nomeUsuario"] = s.Portador(praca, rec.idUsuario)?.nome;
                    e["nomeOrg"] = s.Seed.organizacoes.FirstOrDefault(o => o.id == rec.idOrganizacao)?.name;
                    e["justificativa"] = rec.justificativa ?? (rec.statusRecad == "EM_ANALISE" ? "Solicitação em análise." : null);
                    e["status"] = rec.statusRecad;
                    return Api.Reply(e);
                }
            });

            // ---- statement and pickup photo ----
            g.MapGet("/usuariocartao/{usuId}/extrato", (int praca, int usuId) =>
            {
                lock (Store.Gate)
                {
                    var e = Api.Cod(200, null);
                    e["eventos"] = s.Seed.eventos.Where(x => x.usuId == usuId).OrderByDescending(x => x.dataHora).Select(x => new
                    {
                        x.id, x.dataHora, x.origem, x.linha, x.pontoVendaId, tipoDebito = new { codigo = x.tipoDebito }, x.numeroSerieCartao, x.saldo, x.valor,
                        tipoCartao = s.Cartao(praca, x.numeroSerieCartao)?.Areas.FirstOrDefault()?.TipoCartaoDesc,
                    }).ToList();
                    return Api.Reply(e);
                }
            });
            g.MapGet("/usuario/pessoa/{usuId}", (int praca, int usuId) =>
            {
                var p = s.Portador(praca, usuId);
                if (p == null) return Api.Reply(Api.Cod(404, "Usuário de transporte não encontrado."), 404);
                var e = Api.Cod(200, null);
                e["usuario"] = new Dictionary<string, object> { ["usuId"] = p.usuId, ["usuNome"] = p.nome, ["usuCpf"] = p.cpf, ["usuDtNascto"] = p.dtNascimento, ["usuNomeMae"] = p.nomeMae, ["usuCep"] = p.cep, ["usuBairro"] = p.bairro, ["usuEndereco"] = p.logradouro, ["usuEndNum"] = p.numero, ["pesID"] = p.pesId };
                return Api.Reply(e);
            });
            g.MapPost("/usuario/foto", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = s.Seed.portadores.FirstOrDefault(x => x.pracaId == praca && x.pesId == (long)Api.Num(b, "pesId"));
                    var img = Api.Str(b, "image");
                    if (p == null) return Api.Fail400("Pessoa não encontrada.");
                    if (string.IsNullOrEmpty(img)) return Api.Fail400("Envie a foto.");
                    p.foto = img;
                    return Api.Reply(Api.Cod(200, "Foto salva com sucesso"));
                }
            });
            g.MapGet("/usuario/foto/{pesId}", (int praca, long pesId) =>
            {
                var p = s.Seed.portadores.FirstOrDefault(x => x.pracaId == praca && x.pesId == pesId);
                if (p == null) return Api.Reply(Api.Cod(404, "Pessoa não encontrada."), 404);
                var e = Api.Cod(200, p.foto == null ? "Nenhuma foto cadastrada." : null);
                e["photo"] = new { id = p.pesId, meaningfulNumber = 0, image = p.foto };
                return Api.Reply(e);
            });
        }

        static IResult Parametro(int id, string nome, bool ativo)
        {
            var e = Api.Cod(200, null);
            e["parametroGeral"] = new { id, name = nome, active = ativo, value = ativo ? "1" : "0" };
            return Api.Reply(e);
        }

        public static object CartaoJson(Store s, Cartao c)
        {
            return new Dictionary<string, object>
            {
                ["NumeroSerieCartao"] = c.NumeroSerieCartao, ["UsuarioId"] = c.usuId.ToString(), ["CartaoId"] = c.CartaoId, ["CalId"] = c.CalId,
                ["Status"] = c.Status, ["verificarRecadastramento"] = s.Seed.periodos.Any(p => p.pracaId == c.pracaId && c.Areas.Any(a => p.tiposCartao.Contains(a.TipoCartaoId))),
                ["Areas"] = c.Areas.Select(a => new { a.TipoCartaoId, a.TipoCartaoDesc, a.PermiteRecarga, a.TipoPrioritario, a.TipoArea, a.EntidadeId, Saldo = Math.Round(a.Saldo, 2), a.Status, dataAtualizacaoSaldo = a.dataAtualizacaoSaldo.ToString("yyyy-MM-dd HH:mm:ss.f", System.Globalization.CultureInfo.InvariantCulture) }).ToList(),
            };
        }

        static double Cmm(Store s, int praca, Area area)
        {
            var t = s.Seed.tiposCartao.FirstOrDefault(x => x.pracaId == praca && x.id == area.TipoCartaoId);
            if (t == null) return 0;
            return Math.Max(0, Math.Round(Math.Min(t.compraMaxima, t.saldoMaximo - area.Saldo), 2));
        }

        /// <summary>Fee for an order: fixed part plus a percentage of the amount (per payment method when configured).</summary>
        public static (double, List<object>) CalcularTaxa(Store s, Praca p, string tipoKey, double valor, int tipoPagamento)
        {
            var detalhes = new List<object>();
            double total = 0;
            foreach (var t in p.taxas.Where(x => x.tipoPedido == tipoKey))
            {
                var pct = t.percentualPorPagamento.TryGetValue(tipoPagamento.ToString(), out var pp) ? pp : t.percentual;
                var v = Math.Round(t.fixo + valor * pct / 100.0, 2);
                if (v <= 0) continue;
                total += v;
                detalhes.Add(new { operacao = "(+) ", descricao = $"{t.descricao}: {Api.Reais(v)}" });
            }
            return (Math.Round(total, 2), detalhes);
        }

        static IResult SalvarPedido(Store s, int praca, JsonObject b)
        {
            lock (Store.Gate)
            {
                IResult Erro(string m) => Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = m, ["erros"] = new[] { m } }, 400);
                var u = s.Usuario(praca, Api.Str(b, "usuarioId"));
                if (u == null) return Erro("Usuário não encontrado.");
                var item = Api.Arr(b, "itensPedidos").FirstOrDefault();
                if (item == null) return Erro("O pedido não tem itens.");
                var valor = Api.Num(item, "itemValor", Api.Num(b, "pedidoValor"));
                var tipoCartao = Api.Int(item, "tipoCartao");
                var entidade = Api.Int(item, "entidade");
                var cartao = u.cartoes.Select(n => s.Cartao(praca, n)).FirstOrDefault(c => c != null && c.usuId == entidade && c.Areas.Any(a => a.TipoCartaoId == tipoCartao));
                if (cartao == null) return Erro("Cartão não encontrado na sua conta.");
                var area = cartao.Areas.First(a => a.TipoCartaoId == tipoCartao);
                if (cartao.Status != "A" || !area.PermiteRecarga) return Erro("Este cartão não permite recarga.");
                if (valor <= 0) return Erro("Informe um valor maior que zero.");
                var max = Cmm(s, praca, area);
                if (valor > max) return Erro($"O valor máximo permitido para compra é R${max:0.00}.");
                var forma = Api.Int(b, "tipoPagamentoId");
                var formas = (s.Praca(praca).funcionalidade?["recarga"]?["formasPagamento"] as JsonArray)?.Select(x => x?["id"]?.GetValue<int>()).ToList() ?? new List<int?>();
                if (!formas.Contains(forma)) return Erro("Forma de pagamento não disponível.");
                // The fee the app shows: the payment method's, else (no fee lines for it) the general one.
                var (taxa, linhas) = CalcularTaxa(s, s.Praca(praca), "recarga", valor, forma);
                if (linhas.Count == 0) (taxa, _) = CalcularTaxa(s, s.Praca(praca), "recarga", valor, 0);
                var p = new PedidoRecarga
                {
                    PedidoId = s.NextId(), pracaId = praca, usuarioSistemaId = u.id, tipoPedido = "recarga", status = "aguardandoPagamento", DataPedido = DateTime.UtcNow,
                    Valor = Math.Round(valor + taxa, 2), Taxa = taxa, formaPagamento = forma,
                    Itens = { new ItemPedido { idItem = s.NextId(), NumeroSerieCartao = cartao.NumeroSerieCartao, usuId = cartao.usuId, tipoCartao = tipoCartao, valor = valor, taxa = taxa, carId = cartao.CartaoId } },
                };
                s.PedidosRecarga.Add(p);
                return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 201, ["Mensagem"] = "Pedido de recarga registrado. Aguardando pagamento.", ["PedidoId"] = p.PedidoId.ToString(), ["EntidadeId"] = cartao.usuId, ["erros"] = new string[0] }, 201);
            }
        }

        /// <summary>Effect of a confirmed payment on an order: a top-up is credited to the card, a card request goes to pickup, a block is applied.</summary>
        public static void PedidoPago(Store s, PedidoRecarga p)
        {
            if (p.status != "aguardandoPagamento") return;
            p.status = "aguardandoAtendimento";
            foreach (var it in p.Itens)
            {
                var c = s.Seed.cartoes.FirstOrDefault(x => x.pracaId == p.pracaId && x.NumeroSerieCartao == it.NumeroSerieCartao);
                if (p.tipoPedido == "recarga" && c != null && !p.creditado)
                {
                    var a = c.Areas.First(x => x.TipoCartaoId == it.tipoCartao);
                    a.Saldo = Math.Round(a.Saldo + it.valor, 2);
                    a.dataAtualizacaoSaldo = DateTime.UtcNow;
                    p.creditado = true;
                    p.status = "efetivado";
                    s.Seed.eventos.Add(new Evento { id = s.NextId(), usuId = c.usuId, numeroSerieCartao = c.NumeroSerieCartao, origem = "EVENTO_RECARGA", dataHora = DateTime.UtcNow, valor = it.valor, saldo = a.Saldo, tipoDebito = 1 });
                }
                if (p.tipoPedido == "bloqueio" && c != null) { c.Status = "D"; c.statusCartao = 2; }
            }
        }

        public static object PedidoJson(Store s, PedidoRecarga p)
        {
            var formaKey = s.FormaKey(p.formaPagamento);
            var charging = new List<object>();
            var cobs = s.Cobrancas.Where(c => c.orderCode == p.PedidoId.ToString()).ToList();
            var pix = cobs.LastOrDefault(c => c.meio == "pix");
            if (p.formaPagamento != 0 && formaKey != null && formaKey != "livre")
            {
                string fp = formaKey == "pix" ? s.Codes.PixDescricao : (s.Codes.FormaPagamentoMelnoza.TryGetValue(formaKey, out var m) ? m : formaKey);
                charging.Add(new Dictionary<string, object>
                {
                    ["formaPagamento"] = fp, ["valorCobranca"] = p.Valor, ["CodPix"] = pix?.txid, ["ImageQr"] = pix == null ? null : Pagamentos.QrPng,
                    ["ExpirationDate"] = pix?.expira.ToString("yyyy-MM-ddTHH:mm:ss"), ["status"] = cobs.LastOrDefault()?.status ?? "SEM_COBRANCA",
                });
            }
            var boleto = cobs.LastOrDefault(c => c.meio == "boleto");
            return new Dictionary<string, object>
            {
                ["PedidoId"] = p.PedidoId.ToString(), ["Status"] = s.StatusRecarga(p.status), ["DataPedido"] = p.DataPedido.ToString("yyyy-MM-ddTHH:mm:ss"),
                ["Valor"] = p.Valor, ["tipoPedido"] = s.Codes.TipoPedido.TryGetValue(p.tipoPedido, out var tp) ? tp : p.tipoPedido,
                ["Itens"] = p.Itens.Select(i => new { i.idItem, i.NumeroSerieCartao }).ToList(), ["charging"] = charging,
                ["linhaDigitavel"] = boleto?.linhaDigitavel,
            };
        }

        static string StatusDeCodigo(Store s, string codigo, double valor)
        {
            if (codigo != null && s.Codes.StatusPedido.TryGetValue(codigo, out var key)) return key;
            return valor > 0 ? "aguardandoPagamento" : "aguardandoAtendimento";
        }

        static Organizacao PostoRetirada(Store s, int praca, int orgId) =>
            s.Seed.organizacoes.FirstOrDefault(o => o.pracaId == praca && o.id == orgId && o.postoAtendimento) ?? s.Seed.organizacoes.First(o => o.pracaId == praca && o.postoAtendimento);

        static string EnderecoTexto(Store s, Organizacao o) =>
            $"{o.name}, {o.logradouro}, {o.numero} - {o.bairro} - {s.Seed.cidades.FirstOrDefault(c => c.id == o.cidadeId)?.descricao}";

        static IResult SolicitarVia(Store s, int praca, JsonObject b, bool segunda)
        {
            lock (Store.Gate)
            {
                var it = Api.Arr(b, "itensPedidos").FirstOrDefault();
                if (it == null) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = "O pedido não tem itens." }, 400);
                int usuId = Api.Int(it, "UsuId"), uss = Api.Int(it, "usuIdSistema"), orgId = Api.Int(it, "orgId"), carId = Api.Int(it, "carId");
                var u = s.Usuario(praca, uss.ToString());
                var holder = s.Portador(praca, usuId);
                if (u == null || holder == null) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = "Usuário não encontrado." }, 400);
                double valor = Api.Num(it, "itemValor"), taxa = Api.Num(it, "taxa");
                int forma = Api.Int(it, "tipoPagamentoId");
                string tipoKey = segunda ? "segundaVia" : (s.TipoPedidoKey(Api.Str(it, "tipPedido")) ?? "primeiraVia");
                Cartao cartaoAtual = null;
                int tipoCartao = carId;
                if (segunda)
                {
                    cartaoAtual = s.Seed.cartoes.FirstOrDefault(c => c.pracaId == praca && c.usuId == usuId && c.CartaoId == carId);
                    if (cartaoAtual == null) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = "Cartão não encontrado para este usuário." }, 400);
                    tipoCartao = cartaoAtual.Areas.First().TipoCartaoId;
                }
                var posto = PostoRetirada(s, praca, orgId);
                var existente = s.PedidosRecarga.FirstOrDefault(p => p.pracaId == praca && p.tipoPedido == tipoKey && Abertos.Contains(p.status) && p.Itens.Any(i => i.usuId == usuId && i.tipoCartao == tipoCartao));
                if (existente != null)
                {
                    // Format the app splits on ':' (parts 2, 4 and 6: order, status, pickup address).
                    var msg = $"Já existe um pedido para este cartão:Pedido:{existente.PedidoId}:Status:{s.StatusRecarga(existente.status)}:Retirada:{EnderecoTexto(s, posto)} - Item";
                    return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = msg }, 409);
                }
                var status = segunda ? (valor + taxa > 0 && forma != 0 ? "aguardandoPagamento" : "aguardandoAtendimento") : StatusDeCodigo(s, Api.Str(it, "statusPedido"), valor + taxa);
                var pedido = new PedidoRecarga
                {
                    PedidoId = s.NextId(), pracaId = praca, usuarioSistemaId = u.id, tipoPedido = tipoKey, status = status, DataPedido = DateTime.UtcNow,
                    Valor = Math.Round(valor + taxa, 2), Taxa = taxa, formaPagamento = forma,
                    Itens = { new ItemPedido { idItem = s.NextId(), usuId = usuId, tipoCartao = tipoCartao, valor = valor, taxa = taxa, orgId = orgId, carId = carId, restId = Api.Int(it, "restId"), NumeroSerieCartao = cartaoAtual?.NumeroSerieCartao } },
                };
                s.PedidosRecarga.Add(pedido);
                var cid = s.Seed.cidades.FirstOrDefault(c => c.id == posto.cidadeId);
                var uf = s.Seed.estados.FirstOrDefault(e => e.id == cid?.estadoId);
                var resp = new Dictionary<string, object>
                {
                    ["Codigo"] = 200,
                    ["Mensagem"] = status == "aguardandoPagamento" ? "Pedido registrado. Aguardando pagamento." : "Pedido registrado com sucesso.",
                    ["pedidos"] = new[] { new Dictionary<string, object>
                    {
                        ["id"] = pedido.PedidoId, ["carId"] = carId, ["usuarioId"] = usuId, ["rua"] = posto.logradouro, ["numero"] = int.TryParse(posto.numero, out var n) ? n : 0,
                        ["bairro"] = posto.bairro, ["cep"] = posto.cep, ["cidade"] = cid?.descricao, ["estado"] = uf?.sigla, ["itens"] = pedido.Itens[0].idItem,
                        ["organizacao"] = new { entEnd = posto.logradouro, entBairro = posto.bairro, entCEP = posto.cep, entCidade = cid?.descricao, entCGC = posto.cnpj, entNome = posto.name },
                    } },
                };
                return Api.Reply(resp, 201);
            }
        }

        static IResult Bloquear(Store s, int praca, JsonObject b)
        {
            lock (Store.Gate)
            {
                int usuId = Api.Int(b, "usuId"), carId = Api.Int(b, "carId");
                var u = s.Usuario(praca, Api.Str(b, "usuIdSistema"));
                var c = s.Seed.cartoes.FirstOrDefault(x => x.pracaId == praca && x.CartaoId == carId && x.usuId == usuId);
                if (u == null || c == null) return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = "Cartão não encontrado para este usuário." }, 400);
                if (c.Status == "D") return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = "Este cartão já está bloqueado." }, 409);
                var existente = s.PedidosRecarga.FirstOrDefault(p => p.pracaId == praca && p.tipoPedido == "bloqueio" && Abertos.Contains(p.status) && p.Itens.Any(i => i.carId == carId));
                // Format the app splits on ':' (parts 2 and 4: order, status).
                if (existente != null)
                    return Api.Reply(new Dictionary<string, object> { ["Codigo"] = 400, ["Mensagem"] = $"Já existe um pedido de bloqueio para este cartão:Pedido:{existente.PedidoId}:Status:{s.StatusRecarga(existente.status)}" }, 409);
                double valor = Api.Num(b, "valorServico"), taxa = Api.Num(b, "taxa");
                int forma = Api.Int(b, "pendenciaIdSindic");
                bool pago = valor + taxa <= 0 || forma == 0;
                var p = new PedidoRecarga
                {
                    PedidoId = s.NextId(), pracaId = praca, usuarioSistemaId = u.id, tipoPedido = "bloqueio", status = "aguardandoPagamento", DataPedido = DateTime.UtcNow,
                    Valor = Math.Round(valor + taxa, 2), Taxa = taxa, formaPagamento = forma, justificativa = Api.Str(b, "descricaoRestricao"),
                    Itens = { new ItemPedido { idItem = s.NextId(), usuId = usuId, carId = carId, NumeroSerieCartao = c.NumeroSerieCartao, tipoCartao = c.Areas.First().TipoCartaoId, restId = Api.Int(b, "restId"), valor = valor, taxa = taxa } },
                };
                s.PedidosRecarga.Add(p);
                if (pago) { PedidoPago(s, p); p.status = "atendido"; }
                return Api.Reply(new Dictionary<string, object>
                {
                    ["Codigo"] = 200, ["pedidoId"] = p.PedidoId.ToString(),
                    ["Mensagem"] = pago ? $"O cartão {c.NumeroSerieCartao} foi bloqueado. Pedido {p.PedidoId}." : $"Pedido de bloqueio {p.PedidoId} registrado. O cartão será bloqueado após a confirmação do pagamento.",
                });
            }
        }
    }
}
