// funcionalidade.ticket2d.host: lines and fares, ticket orders (bus, single ferry crossing,
// scheduled ferry crossing with a vehicle), their payment records, ticket issue/reissue, refunds
// (reissue of an expired ticket) and rescheduling. Every route checks the praça Authorization.
using System.Globalization;
using System.Text.Json.Nodes;

namespace Melnoza.BrinoTra.Backend
{
    public static class Tickets
    {
        public static void Map(WebApplication app)
        {
            var s = Store.Current;
            var g = app.MapGroup("/ticket2d/{praca:int}");
            Api.Guard(g, Api.AuthPraca, "Authorization");

            g.MapGet("/lineRates", (int praca, string code, int? cardTypeId) => Api.Reply(Api.Values(Linhas(s, praca, code, cardTypeId, null))));
            g.MapGet("/lineRates/tipo-linhas", (int praca, int? cardTypeId, string idsLinhas) =>
                Api.Reply(Api.Values(Linhas(s, praca, null, cardTypeId, idsLinhas?.Split(',', ';').Select(x => x.Trim()).Where(x => x.Length > 0).ToList()))));

            g.MapPost("/order", async (HttpRequest r, int praca) => NovoPedido(s, praca, Api.Obj(await Api.Body(r))));
            g.MapGet("/order", (int praca, string systemUserId, string tipoTransporte, string id, string ticketId, string saleDate) =>
            {
                lock (Store.Gate)
                {
                    var desde = DateTime.TryParse(saleDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var d) ? d : DateTime.UtcNow.AddDays(-31);
                    var lista = s.PedidosTicket.Where(p => p.pracaId == praca && p.systemUserId == systemUserId && p.refundOf == null
                        && (string.IsNullOrEmpty(tipoTransporte) || p.tipoTransporte == tipoTransporte)
                        && (string.IsNullOrEmpty(id) || p.id.ToString() == id)
                        && (string.IsNullOrEmpty(ticketId) || p.items.Any(i => i.ticketId == ticketId))
                        && (p.createDate >= desde || !string.IsNullOrEmpty(id) || !string.IsNullOrEmpty(ticketId)));
                    return Api.Reply(Api.Values(lista.OrderByDescending(p => p.id).Select(p => PedidoJson(s, p))));
                }
            });
            g.MapPost("/payment", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r)); // sent as a one-item array
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, Api.Str(b, "orderId"));
                    if (p == null) return Api.Reply(Env(false, "Pedido não encontrado.", 2), 404);
                    var valor = Api.Num(b, "value");
                    // The app records the order's value without the fee (the card charge carries the total), or a rescheduling product's value.
                    if (Math.Abs(valor - p.value) > 0.01 && !p.produtos.Any(x => Math.Abs((double)x["value"]! - valor) <= 0.01))
                        return Api.Reply(Env(false, $"Valor do pagamento (R$ {valor:0.00}) difere do valor do pedido (R$ {p.value:0.00}).", 2), 400);
                    var pg = new JsonObject { ["id"] = s.NextId(), ["paymentType"] = Api.Int(b, "paymentType"), ["value"] = valor, ["date"] = DateTime.UtcNow };
                    p.pagamentos.Add(pg);
                    p.paymentType = Api.Int(b, "paymentType");
                    var e = Env(true, null, 0);
                    e["id"] = (int)pg["id"];
                    e["message"] = "Pagamento registrado no pedido. Aguardando confirmação.";
                    return Api.Reply(e, 201);
                }
            });
            g.MapPut("/order/alterarStatus", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, Api.Str(b, "orderId"));
                    if (p == null) return Api.Reply(Env(false, "Pedido não encontrado.", 2), 404);
                    var st = Api.Str(b, "status");
                    if (st == s.StatusTicket("aguardandoAtendimento"))
                    {
                        if (!Pago(s, p)) return Api.Reply(Env(false, "O pagamento do pedido ainda não foi confirmado.", 2), 409);
                        if (p.status == "aguardandoPagamento") { p.status = "aguardandoAtendimento"; foreach (var i in p.items) i.status = "PENDING"; }
                    }
                    else if (st == "USED")
                    {
                        foreach (var t in s.Tickets.Where(t => t.orderId == p.id)) { t.status = "USED"; t.atualizacaoStatus = DateTime.UtcNow; }
                        foreach (var i in p.items) i.ticketEventStatus = "USED";
                    }
                    else return Api.Reply(Env(false, $"Status não permitido: {st}.", 2), 400);
                    var e = Env(true, null, 0); e["message"] = "Status do pedido alterado.";
                    return Api.Reply(e);
                }
            });
            g.MapPost("/point-of-sale-event/issue/order", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, Api.Str(b, "id"));
                    if (p == null) return Api.Reply(new Dictionary<string, object> { ["message"] = "Pedido não encontrado.", ["responseCode"] = s.Codes.TicketErro, ["values"] = new object[0] }, 404);
                    if (!Pago(s, p)) return Api.Reply(new Dictionary<string, object> { ["message"] = "O pagamento do pedido ainda não foi confirmado.", ["responseCode"] = s.Codes.TicketErro, ["orderId"] = p.id, ["values"] = new object[0] }, 409);
                    foreach (var it in p.items.Where(i => i.ticketId == null)) Emitir(s, p, it);
                    p.status = p.reagendamentos == 0 ? "atendido" : p.status;
                    var tickets = s.Tickets.Where(t => t.orderId == p.id).Select(TicketJson).ToList();
                    return Api.Reply(new Dictionary<string, object> { ["message"] = "Tickets emitidos.", ["responseCode"] = 0, ["orderId"] = p.id, ["values"] = tickets });
                }
            });
            g.MapPost("/point-of-sale-event/reissue", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var t = s.Tickets.FirstOrDefault(x => x.id == Api.Str(b, "ticketId"));
                    var p = t == null ? null : s.PedidosTicket.FirstOrDefault(x => x.id == t.orderId && x.pracaId == praca);
                    if (p == null) return Api.Reply(new Dictionary<string, object> { ["message"] = "Ticket não encontrado.", ["statusCode"] = s.Codes.TicketErro }, 404);
                    if (t.status != "SOLD") return Api.Reply(new Dictionary<string, object> { ["message"] = "Ticket já utilizado ou cancelado.", ["statusCode"] = s.Codes.TicketErro }, 409);
                    t.frame = Store.Token(12).ToUpperInvariant();
                    var j = TicketJson(t);
                    j["message"] = "Ticket reemitido."; j["statusCode"] = 0;
                    return Api.Reply(j);
                }
            });
            g.MapGet("/point-of-sale-event/extract", (int praca, string userId, string tipoTransporte) =>
            {
                lock (Store.Gate)
                {
                    var lista = s.Tickets.Where(t => t.systemUserId == userId && (string.IsNullOrEmpty(tipoTransporte) || t.tipoTransporte == tipoTransporte)
                        && s.PedidosTicket.Any(p => p.id == t.orderId && p.pracaId == praca));
                    return Api.Reply(Api.Values(lista.OrderByDescending(t => t.issueDate).Select(t => new
                    {
                        ticketId = t.id, status = Expirado(t) ? "EXPIRED" : t.status, value = t.value, saleDate = t.issueDate, t.repaymentDate, t.atualizacaoStatus, t.isVehicle,
                        cardType = new { id = t.cardTypeId, cardTypeDescription = Descricao(s, praca, t.cardTypeId) }, expirationDate = t.expirationDate,
                    })));
                }
            });
            g.MapGet("/ticket/horario-atual", () => { var e = Env(true, null, 0); e["message"] = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"); e["values"] = new object[0]; return Api.Reply(e); });
            g.MapGet("/ressarcimento", (int praca) => Dias(s.Praca(praca).diasRessarcimento));
            g.MapGet("/ressarcimento/tempoanalise", (int praca) => Dias(s.Praca(praca).diasAnaliseRessarcimento));
            g.MapPost("/order/refund", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var t = s.Tickets.FirstOrDefault(x => x.id == Api.Str(b, "ticketId") && x.systemUserId == Api.Str(b, "systemUserId"));
                    IResult Nao(string m) { var e = Env(false, m, 2); e["ticketId"] = t?.id; return Api.Reply(e, 409); }
                    if (t == null) return Nao("Ticket não encontrado.");
                    if (t.status == "USED") return Nao("Este ticket já foi utilizado.");
                    if (t.status == "AWAIT_REPAY" || t.status == "REPAYED") return Nao("Reembolso já solicitado para este ticket.");
                    if (!Expirado(t)) return Nao("O ticket ainda está dentro da validade.");
                    var dias = (DateTime.UtcNow - t.expirationDate).TotalDays;
                    var p = s.PedidosTicket.First(x => x.id == t.orderId);
                    var refund = new PedidoTicket { id = s.NextId(), pracaId = praca, systemUserId = t.systemUserId, refundOf = t.id, createDate = DateTime.UtcNow, tipoTransporte = p.tipoTransporte, pago = true };
                    // Within the praça's window the reissue is approved at once; later ones go to analysis.
                    refund.status = dias <= s.Praca(praca).diasRessarcimento ? "atendido" : "emAnalise";
                    s.PedidosTicket.Add(refund);
                    t.status = "AWAIT_REPAY"; t.atualizacaoStatus = DateTime.UtcNow;
                    var ok = Env(true, null, 0);
                    ok["orderId"] = refund.id.ToString(); ok["ticketId"] = t.id; ok["status"] = s.StatusTicket(refund.status);
                    return Api.Reply(ok, 201);
                }
            });
            g.MapPut("/order/confirmRefund", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var rf = s.PedidosTicket.FirstOrDefault(x => x.pracaId == praca && x.id.ToString() == Api.Str(b, "orderId") && x.refundOf != null);
                    if (rf == null || rf.status != "atendido") return Api.Reply(Env(false, "Reemissão não aprovada ou inexistente.", 2), 409);
                    rf.status = "efetivado";
                    var t = s.Tickets.First(x => x.id == rf.refundOf);
                    t.status = "REPAYED"; t.repaymentDate = DateTime.UtcNow; t.atualizacaoStatus = DateTime.UtcNow;
                    var e = Env(true, null, 0); e["message"] = "Reemissão efetivada.";
                    return Api.Reply(e);
                }
            });
            g.MapPut("/order/alterarStatusItemReIssue", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    // The app sends the id of the order item whose ticket was reissued; an order id marks all its items.
                    var item = s.PedidosTicket.Where(x => x.pracaId == praca).SelectMany(x => x.items).FirstOrDefault(i => i.id.ToString() == Api.Str(b, "orderId")?.Trim());
                    var p = item == null ? Pedido(s, praca, Api.Str(b, "orderId")) : null;
                    if (item == null && p == null) return Api.Reply(Env(false, "Pedido não encontrado.", 2), 404);
                    var st = Api.Str(b, "status");
                    foreach (var i in item != null ? new List<ItemTicket> { item } : p.items) i.ticketEventStatus = st;
                    var e = Env(true, null, 0); e["message"] = "Status dos itens alterado.";
                    return Api.Reply(e);
                }
            });
            g.MapGet("/vehicle", (int praca, string placa, string idPedido) =>
            {
                lock (Store.Gate)
                {
                    var p = !string.IsNullOrEmpty(idPedido) ? Pedido(s, praca, idPedido)
                        : s.PedidosTicket.LastOrDefault(x => x.pracaId == praca && x.isVehicle && string.Equals(x.plate, placa?.Replace("-", ""), StringComparison.OrdinalIgnoreCase));
                    if (p == null || !p.isVehicle) return Api.Reply(Env(false, "Pedido de veículo não encontrado.", 2), 404);
                    var modelo = s.Seed.marcas.SelectMany(m => m.modelos.Select(x => (m, x))).FirstOrDefault(t => t.x.id == p.modelId);
                    var veic = p.items.First();
                    var e = Env(true, null, 0);
                    e["_id"] = p.id.ToString(); e["value"] = p.value; e["tax"] = p.tax; e["status"] = s.StatusTicket(p.status);
                    e["vehicle"] = new { Id = p.id, Plate = p.plate, ModelId = p.modelId, BrandId = modelo.m?.id, Value = veic.value, desMarca = modelo.m?.descricao, desModelo = modelo.x?.descricao };
                    var v = s.Viagens.FirstOrDefault(x => x.id == p.scheduleId);
                    e["travel"] = v == null ? null : new { v.id, data = v.dataHora.ToString("dd/MM/yyyy"), hora = v.dataHora.ToString("HH:mm"), v.linhaId };
                    e["ticket"] = new { id = veic.ticketId };
                    e["passengers"] = p.items.Skip(1).Select(i => new { Valor = i.value, cardTypeId = i.cardTypeId }).ToList();
                    e["gratuities"] = new object[0]; e["additionals"] = new object[0]; e["products"] = p.produtos;
                    return Api.Reply(e);
                }
            });
            g.MapGet("/calendario", (int praca, string id) =>
            {
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, id);
                    if (p == null || !p.isHoraMarcada) return Api.Reply(Env(false, "Pedido de hora marcada não encontrado.", 2), 404);
                    var atual = s.Viagens.FirstOrDefault(v => v.id == p.scheduleId);
                    var dias = s.Viagens.Where(v => v.linhaId == atual?.linhaId && v.dataHora > DateTime.Now && v.vagasVeiculo > 0 && v.id != p.scheduleId)
                        .Select(v => v.dataHora.Date).Distinct().OrderBy(d => d)
                        .Select(d => new { ano = d.Year.ToString(), mes = d.Month.ToString(), dia = d.Day.ToString() });
                    var e = Env(true, null, 0); e["values"] = dias.ToList();
                    return Api.Reply(e);
                }
            });
            g.MapPost("/order/produto", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, Api.Str(b, "IdPedido"));
                    var prod = s.Seed.produtos.FirstOrDefault(x => x.id == Api.Str(b, "IdProduto"));
                    if (p == null || prod == null) return Api.Reply(Env(false, "Pedido ou produto não encontrado.", 2), 404);
                    // The app records the product once its charge (the order's, complement "-R") is approved: it is paid with that charge.
                    var item = new JsonObject { ["id"] = s.NextId().ToString(), ["productId"] = prod.id, ["description"] = prod.description, ["value"] = Api.Num(b, "Valor"), ["paid"] = s.Cobrancas.Any(c => c.orderCode == p.id.ToString() && c.complementCode == "-R" && c.status == "PAGA") };
                    p.produtos.Add(item);
                    var e = Env(true, null, 0); e["Id"] = item["id"]!.ToString();
                    return Api.Reply(e, 201);
                }
            });
            g.MapPost("/order/reagendar", async (HttpRequest r, int praca) =>
            {
                var b = Api.Obj(await Api.Body(r));
                lock (Store.Gate)
                {
                    var p = Pedido(s, praca, Api.Str(b, "IdPedido"));
                    var nova = s.Viagens.FirstOrDefault(v => v.id == Api.Int(b, "IdViagemAnterior"));
                    if (p == null || !p.isHoraMarcada || p.systemUserId != Api.Str(b, "IdUsuario")) return Api.Reply(Env(false, "Pedido não encontrado.", 3), 404);
                    if (nova == null || nova.dataHora <= DateTime.Now || nova.vagasVeiculo <= 0) return Api.Reply(Env(false, "Viagem indisponível.", 3), 409);
                    if (!Pago(s, p)) return Api.Reply(Env(false, "O pagamento do pedido ainda não foi confirmado.", 3), 409);
                    // The first reschedule is free; later ones need the paid rescheduling product.
                    if (p.reagendamentos >= 1 && !p.produtos.Any(x => x["paid"]?.GetValue<bool>() == true))
                        return Api.Reply(Env(false, "O reagendamento adicional exige o pagamento da taxa de reagendamento.", 3), 402);
                    var antiga = s.Viagens.FirstOrDefault(v => v.id == p.scheduleId);
                    if (antiga != null) antiga.vagasVeiculo++;
                    nova.vagasVeiculo--;
                    p.scheduleIdAnterior = p.scheduleId; p.scheduleId = nova.id; p.reagendamentos++;
                    p.status = p.reagendamentos == 1 ? "reagendado" : "reagendadoNovamente";
                    foreach (var i in p.items) i.ticketExpirationDate = nova.dataHora.ToUniversalTime();
                    foreach (var t in s.Tickets.Where(t => t.orderId == p.id)) t.expirationDate = nova.dataHora.ToUniversalTime();
                    var e = Env(true, null, 0); e["message"] = "Pedido reagendado.";
                    return Api.Reply(e);
                }
            });
        }

        static Dictionary<string, object> Env(bool ok, string erro, int responseCode)
        {
            var e = Api.Env(ok, erro);
            e["responseCode"] = responseCode;
            e["message"] = erro;
            return e;
        }

        static IResult Dias(int dias)
        {
            var e = Env(true, null, 0);
            e["values"] = new[] { new { id = (long)dias } };
            return Api.Reply(e);
        }

        static PedidoTicket Pedido(Store s, int praca, string id) => s.PedidosTicket.FirstOrDefault(p => p.pracaId == praca && p.id.ToString() == id?.Trim());

        static bool Pago(Store s, PedidoTicket p) => p.pago || s.CobrancaPaga(p.id.ToString());

        static bool Expirado(Ticket t) => t.status == "SOLD" && t.expirationDate < DateTime.UtcNow;

        static string Descricao(Store s, int praca, int cardTypeId) =>
            s.Seed.linhas.Where(l => l.pracaId == praca).SelectMany(l => l.rates).Select(r => r["cardType"] as JsonObject)
                .FirstOrDefault(c => (int?)c?["id"] == cardTypeId)?["cardTypeDescription"]?.ToString() ?? s.Seed.tiposCartao.FirstOrDefault(t => t.id == cardTypeId)?.descricao;

        static List<object> Linhas(Store s, int praca, string code, int? cardTypeId, List<string> ids)
        {
            var res = new List<object>();
            foreach (var l in s.Seed.linhas.Where(l => l.pracaId == praca && (string.IsNullOrEmpty(code) || l.code == code) && (ids == null || ids.Count == 0 || ids.Contains(l.id.ToString()) || ids.Contains(l.code))))
            {
                var rates = l.rates.Where(r => cardTypeId == null || (int?)r["cardType"]?["id"] == cardTypeId).Select(r => r.DeepClone()).ToList();
                if (rates.Count == 0) continue;
                res.Add(new Dictionary<string, object> { ["line"] = new { l.id, l.code, l.description, l.ticketExpirationMinutes }, ["rates"] = rates });
            }
            return res;
        }

        static JsonObject RateDe(Store s, Linha l, int cardTypeId) => l?.rates.FirstOrDefault(r => (int?)r["cardType"]?["id"] == cardTypeId);

        static IResult NovoPedido(Store s, int praca, JsonObject b)
        {
            lock (Store.Gate)
            {
                IResult Erro(string m, int status = 400) => Api.Reply(new Dictionary<string, object> { ["responseCode"] = s.Codes.TicketIndisponivel, ["message"] = m }, status);
                var uid = Api.Str(b, "systemUserId");
                if (s.Usuario(praca, uid) == null) return Erro("Usuário não encontrado.");
                var itens = Api.Arr(b, "items").ToList();
                if (itens.Count == 0 || itens.Count != Api.Int(b, "itemCount", itens.Count) && Api.Get(b, "scheduleId") == null) return Erro("Quantidade de itens inválida.");
                int forma = Api.Int(b, "paymentType");
                double tax = Math.Round(Api.Num(b, "tax"), 2);
                var p = new PedidoTicket { id = s.NextId(), pracaId = praca, systemUserId = uid, createDate = DateTime.UtcNow, tax = tax, paymentType = forma, cardTypeId = Api.Int(b, "cardTypeId") };
                var sched = Api.Get(b, "scheduleId") == null ? (int?)null : Api.Int(b, "scheduleId");
                Viagem viagem = null;
                if (sched != null)
                {
                    viagem = s.Viagens.FirstOrDefault(v => v.id == sched && v.pracaId == praca);
                    if (viagem == null || viagem.dataHora <= DateTime.Now) return Erro("Viagem indisponível.");
                    if (viagem.vagasVeiculo <= 0) return Erro("Não há vagas para veículo nesta viagem.");
                    var veh = Api.Sub(b, "vehicle");
                    p.isHoraMarcada = true; p.isVehicle = veh != null; p.scheduleId = sched;
                    p.plate = Api.Str(veh, "plate")?.Replace("-", "").ToUpperInvariant();
                    p.modelId = veh == null ? null : Api.Int(veh, "fabricatorModelId");
                    if (p.isVehicle && (string.IsNullOrEmpty(p.plate) || !s.Seed.marcas.Any(m => m.modelos.Any(x => x.id == p.modelId)))) return Erro("Veículo inválido.");
                }
                long refus = 0;
                foreach (var it in itens)
                {
                    var linha = s.Seed.linhas.FirstOrDefault(l => l.pracaId == praca && l.code == Api.Str(Api.Sub(it, "line"), "code"));
                    var ct = Api.Int(Api.Sub(it, "cardType"), "id");
                    if (linha == null) return Erro("Linha não encontrada.");
                    double rate = Api.Num(it, "rate");
                    if (viagem == null)
                    {
                        var tarifa = RateDe(s, linha, ct);
                        if (tarifa == null || Math.Abs((double)tarifa["rate"] - rate) > 0.005) return Erro("Tarifa inválida para a linha.");
                    }
                    else
                    {
                        var tb = s.Seed.tarifasBarcas.FirstOrDefault(t => t.linhaId == linha.id && t.tipoCartaoId == ct);
                        if (tb == null || tb.valorTarifa > rate + 0.005) return Erro("Tarifa inválida para o trecho.");
                    }
                    refus = Math.Max(refus, (long)Api.Num(it, "orderItenIdRefus"));
                    p.tipoTransporte = linha.tipoTransporte;
                    // A booking's items carry the boarding time: the app opens the use window the fare's anticipation minutes before it.
                    var exp = viagem != null ? viagem.dataHora.ToUniversalTime() : DateTime.UtcNow.AddDays(30);
                    p.items.Add(new ItemTicket { id = s.NextId(), lineCode = linha.code, lineId = linha.id, lineDescription = linha.description, cardTypeId = ct, value = rate, createDate = p.createDate, ticketExpirationDate = exp, orderItenIdRefus = (long)Api.Num(it, "orderItenIdRefus") });
                }
                // A vehicle booking's last passenger item is the driver, who travels free (the app's cart: "Motorista" R$ 0,00).
                if (p.isVehicle && p.items.Count > 1) p.items[p.items.Count - 1].value = 0;
                p.value = Math.Round(p.items.Sum(i => i.value), 2);
                if (Math.Abs(p.value - Math.Round(Api.Num(b, "value"), 2)) > 0.01 && refus == 0)
                {
                    // The ferry cart adds the product's fee on top of the fares: accept the client's total if it is not lower.
                    if (viagem == null || Api.Num(b, "value") < p.value) return Erro($"Valor do pedido não confere (esperado R$ {p.value:0.00}).");
                    p.value = Math.Round(Api.Num(b, "value"), 2);
                }
                if (refus > 0)
                {
                    // Free reissue of an expired ticket: only for an item whose reissue was approved and effected.
                    var antigo = s.PedidosTicket.SelectMany(x => x.items).FirstOrDefault(i => i.id == refus);
                    var efetivado = antigo != null && s.PedidosTicket.Any(x => x.refundOf == antigo.ticketId && x.status == "efetivado");
                    if (!efetivado || s.PedidosTicket.Any(x => x.items.Any(i => i.orderItenIdRefus == refus) && x.id != p.id)) return Erro("Reemissão não autorizada para este ticket.", 409);
                    p.value = 0; p.tax = 0; p.pago = true;
                }
                else if (p.value + p.tax <= 0) return Erro("Valor do pedido inválido.");
                p.status = p.pago ? "aguardandoAtendimento" : "aguardandoPagamento";
                foreach (var i in p.items) i.status = p.pago ? "PENDING" : "aguardandoPagamento";
                if (viagem != null) viagem.vagasVeiculo--;
                s.PedidosTicket.Add(p);
                return Api.Reply(new Dictionary<string, object> { ["responseCode"] = 0, ["message"] = p.pago ? "Pedido registrado." : "Pedido registrado. Aguardando pagamento.", ["id"] = p.id.ToString() }, 201);
            }
        }

        static void Emitir(Store s, PedidoTicket p, ItemTicket it)
        {
            var agora = DateTime.UtcNow;
            var t = new Ticket
            {
                id = "TK" + s.NextId(), orderId = p.id, orderItemId = it.id, frame = Store.Token(12).ToUpperInvariant(), issueDate = agora,
                expirationDate = p.isHoraMarcada ? it.ticketExpirationDate : p.tipoTransporte == "ONIBUS" ? agora.AddMinutes(s.Seed.linhas.First(l => l.id == it.lineId).ticketExpirationMinutes) : agora.AddDays(30), status = "SOLD", value = it.value, cardTypeId = it.cardTypeId,
                isVehicle = p.isVehicle, tipoTransporte = p.tipoTransporte, systemUserId = p.systemUserId, atualizacaoStatus = agora,
            };
            s.Tickets.Add(t);
            it.ticketId = t.id; it.status = "atendido"; it.ticketEventStatus = "SOLD"; it.ticketExpirationDate = t.expirationDate;
        }

        static Dictionary<string, object> TicketJson(Ticket t) => new Dictionary<string, object>
        {
            ["id"] = t.id, ["_id"] = t.id, ["frame"] = t.frame, ["issueDate"] = t.issueDate, ["expirationDate"] = t.expirationDate,
            ["imageBase64"] = Pagamentos.QrPng, ["orderItemId"] = t.orderItemId.ToString(), ["status"] = t.status,
        };

        static object PedidoJson(Store s, PedidoTicket p)
        {
            var v = s.Viagens.FirstOrDefault(x => x.id == p.scheduleId);
            var linha = p.items.Count > 0 ? s.Seed.linhas.FirstOrDefault(l => l.id == p.items[0].lineId) : null;
            var modelo = s.Seed.marcas.SelectMany(m => m.modelos.Select(x => (m, x))).FirstOrDefault(t => t.x.id == p.modelId);
            return new Dictionary<string, object>
            {
                ["id"] = p.id.ToString(), ["status"] = s.StatusTicket(p.status), ["isHoraMarcada"] = p.isHoraMarcada, ["isVehicle"] = p.isVehicle,
                ["value"] = p.value, ["taxValue"] = p.tax, ["paymentType"] = p.paymentType, ["createDate"] = p.createDate, ["transactionId"] = p.transactionId,
                ["ticketEventStatus"] = p.items.Select(i => i.ticketEventStatus).FirstOrDefault(x => x != null),
                ["items"] = p.items.Select(i => new Dictionary<string, object>
                {
                    ["id"] = i.id, ["ticketId"] = i.ticketId, ["status"] = i.status == "PENDING" ? "PENDING" : s.StatusTicket(i.status), ["value"] = i.value,
                    ["ticketExpirationDate"] = i.ticketExpirationDate, ["createDate"] = i.createDate, ["itemTicketStatusEnum"] = i.ticketEventStatus,
                    ["cardType"] = new { id = i.cardTypeId }, ["line"] = new { id = i.lineId, code = i.lineCode, description = i.lineDescription },
                }).ToList(),
                ["trip"] = v == null ? new List<object>() : new List<object> { new { tripTime = v.dataHora, linId = v.linhaId, desLine = linha?.description } },
                ["vehicle"] = p.isVehicle ? new { id = p.id, plate = p.plate, brandId = modelo.m?.id, modelId = p.modelId, desMarca = modelo.m?.descricao, desModelo = modelo.x?.descricao } : null,
            };
        }
    }
}
