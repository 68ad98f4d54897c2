using System;
using System.IO;
using System.Linq;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.TemplateSelector;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xamarin.Forms;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>Bus tickets (Ônibus build): hub, lines and favourites, buy, my tickets, use, reissue, statement.</summary>
    public class TicketsTests
    {
        /// <summary>
        /// Every login in this class picks this praça, and the orders written below carry pracaId
        /// 2.
        /// </summary>
        private const string Praca = "Região Metropolitana";

        // An app user of its own in praça 2, so the orders a test makes are its own.
        private static (string email, string id) NovoUsuario()
        {
            var u = Usuarios.Novo("tickets", "Teste Tickets");
            // The id is returned as text because the order's systemUserId is compared as a string.
            return (u.email, u.id.ToString());
        }

        // A bus order for line 101 placed for the user, paid or not, as the backend keeps it.
        private static PedidoTicket NovoPedido(string usuarioId, bool pago)
        {
            var s = Store.Current;
            lock (Store.Gate)
            {
                // A paid order awaits service with its item PENDING, and an unpaid one has both at
                // aguardandoPagamento; AnOrderPaidMeanwhile flips the same three fields to
                // simulate a payment.
                var p = new PedidoTicket
                {
                    id = s.NextId(), pracaId = 2, systemUserId = usuarioId, createDate = DateTime.UtcNow, value = 4.7, tax = 0.3, paymentType = 9,
                    tipoTransporte = "ONIBUS", cardTypeId = 50, pago = pago, status = pago ? "aguardandoAtendimento" : "aguardandoPagamento",
                };
                p.items.Add(new ItemTicket
                {
                    id = s.NextId(), lineCode = "101", lineId = 101, lineDescription = "101 - Centro / Rodoviária", cardTypeId = 50, value = 4.7,
                    createDate = p.createDate, ticketExpirationDate = DateTime.UtcNow.AddDays(30), status = pago ? "PENDING" : "aguardandoPagamento",
                });
                s.PedidosTicket.Add(p);
                return p;
            }
        }

        private static PhoneHost Entrar(string email) => AppSession.LoggedIn(email, "senha123", Praca);

        // Logged in with a paid order, its ticket issued by the app on opening Meus Tickets.
        private static PhoneHost ComTicketEmitido(out PedidoTicket pedido)
        {
            // The phone is returned open on Meus Tickets; the caller owns it and disposes it.
            var (email, id) = NovoUsuario();
            pedido = NovoPedido(id, pago: true);
            var phone = Entrar(email);
            phone.Run("tap Tickets");
            phone.Run("tap \"Meus Tickets\"");
            return phone;
        }

        // A paid order's ticket used on a new phone, so it comes from the backend with the validity left given.
        private static PhoneHost UsadoEmOutroAparelho(TimeSpan validade)
        {
            var (email, id) = NovoUsuario();
            var pedido = NovoPedido(id, pago: true);
            // The first phone opens Meus Tickets so the ticket gets issued, and is then closed.
            using (var primeiro = Entrar(email))
            {
                primeiro.Run("tap Tickets");
                primeiro.Run("tap \"Meus Tickets\"");
            }
            var phone = Entrar(email);
            phone.Run("tap Tickets");
            phone.Run("tap \"Meus Tickets\"");
            // The expiry is changed after the use dialog opens and before it is accepted, so the
            // store holds the chosen validity when the second phone opens the ticket.
            phone.Run("tap Atendido");
            lock (Store.Gate) Store.Current.Tickets.Single(t => t.orderId == pedido.id).expirationDate = DateTime.UtcNow.Add(validade);
            phone.Run("sim");
            return phone;
        }

        [Fact]
        public void TicketHubOpensFromHomeAndFromTheSideMenu()
        {
            // The hub is reached once from the home page and once from the side menu, and both
            // times lands on TicketsPage.
            using (var phone = Entrar("maria@exemplo.com.br"))
            {
                phone.Run("tap Tickets");
                Assert.Equal("TicketsPage", phone.CurrentPage.GetType().Name);
                Assert.Contains("Comprar Tickets", phone.Screen());
                phone.Run("tap Início");
                phone.Run("menu");
                phone.Run("tap Tickets");
                Assert.Equal("TicketsPage", phone.CurrentPage.GetType().Name);
                Assert.Contains("Extrato de Tickets", phone.Screen());
            }
        }

        [Fact]
        public void LinesAreFilteredAndAFavouriteIsKeptBetweenStarts()
        {
            var (email, _) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                // Icara without the accent still matches Icaraí; each filter only applies on
                // submit.
                phone.Run("type \"Filtrar por\" Icara");
                phone.Run("submit \"Filtrar por\"");
                var tela = phone.Screen();
                Assert.Contains("202 - Icaraí / Centro", tela);
                Assert.DoesNotContain("101 - Centro", tela);
                phone.Run("type \"Filtrar por\" 101");
                phone.Run("submit \"Filtrar por\"");
                tela = phone.Screen();
                Assert.Contains("101 - Centro", tela);
                Assert.DoesNotContain("202 - Icaraí / Centro", tela);
            }
            // Reset true starts a phone with no saved state, so the login is done by hand.
            var opcoes = new PhoneOptions { UrlBase = BackendServer.Url, Reset = true };
            using (var phone = PhoneHost.Start(opcoes))
            {
                Login(phone, email);
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                // Tapping element 7 of the line list offers to mark a line as favourite, and it is
                // accepted.
                phone.Run("tap 7");
                Assert.Contains("Marcar linha como favorita?", string.Join("\n", phone.DialogTexts));
                phone.Run("sim");
            }
            // The same options without reset: the favourite saved in the run before must survive
            // the restart, and the login is repeated only if the app did not open on InicioPage.
            opcoes.Reset = false;
            using (var phone = PhoneHost.Start(opcoes))
            {
                if (phone.CurrentPage.GetType().Name != "InicioPage") Login(phone, email);
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                var tela = phone.Screen();
                Assert.Contains("ic_favorito.png", tela);
                // Tapping the favourite again offers to remove it instead.
                phone.Run("tap 7");
                Assert.Contains("Remover linha da lista de favoritas?", string.Join("\n", phone.DialogTexts));
            }
        }

        private static void Login(PhoneHost phone, string email)
        {
            // The praça list is answered only when a Selecione prompt shows; the final não
            // declines the question asked after Entrar.
            if (phone.Screen().Contains("Selecione")) { phone.Run("tap Selecione"); phone.Run($"pick {Praca}"); }
            phone.Run($"type \"E-mail\" {email}");
            phone.Run("type Senha senha123");
            phone.Run("tap Entrar");
            phone.Run("não");
        }

        [Fact]
        public void BuyingTicketsCreatesTheOrderAwaitingItsPixPayment()
        {
            var (email, id) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                phone.Run("tap \"202 - Icaraí / Centro\"");
                Assert.Equal("ComprarTicketPage", phone.CurrentPage.GetType().Name);
                // Below one ticket the quantity stays at one.
                phone.Run("tap -");
                Assert.Contains("R$ 4,70", phone.Screen());
                // Two tickets: 2 × 4,70 = 9,40, and R$ 9,70 with R$ 0,30 on top.
                phone.Run("tap +");
                var tela = phone.Screen();
                Assert.Contains("R$ 9,40", tela);
                Assert.Contains("R$ 9,70", tela);
                // Comprar without a payment method is refused with a dialog.
                phone.Run("tap Comprar");
                Assert.Contains("Selecione uma forma de pagamento.", string.Join("\n", phone.DialogTexts));
                phone.Run("ok");
                phone.Run("pick Selecione PIX");
                phone.Run("tap Comprar");
                Assert.Equal("CobrancaPixPage", phone.CurrentPage.GetType().Name);

                lock (Store.Gate)
                {
                    // The user has exactly one order, with two items and a value of 9,40 without
                    // the 0,30, and the charge keyed by its id is unpaid.
                    var pedido = Store.Current.PedidosTicket.Single(p => p.systemUserId == id);
                    Assert.Equal("aguardandoPagamento", pedido.status);
                    Assert.Equal(2, pedido.items.Count);
                    Assert.Equal(9.4, pedido.value, 2);
                    Assert.False(Store.Current.CobrancaPaga(pedido.id.ToString()));
                }
            }
        }

        [Fact]
        public void OnceThePixChargeIsPaidTheTicketsAreIssued()
        {
            var (email, id) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                phone.Run("tap \"101 - Centro / Rodoviária\"");
                phone.Run("pick Selecione PIX");
                phone.Run("tap Comprar");
                lock (Store.Gate)
                {
                    var pedido = Store.Current.PedidosTicket.Single(p => p.systemUserId == id);
                    // The charge is found by orderCode equal to the order id and marked paid by
                    // its own id, still inside the lock.
                    Store.Current.MarcarCobrancaPaga(Store.Current.Cobrancas.Single(c => c.orderCode == pedido.id.ToString()).id);
                }
                // Verifying now issues the tickets, reports their validity and leads to Meus
                // Tickets.
                phone.Run("tap \"Verificar pagamento\"");
                Assert.Contains("Pedido gerado com sucesso. A validade do ticket é até", string.Join("\n", phone.DialogTexts));
                phone.Run("ok");
                Assert.Equal("MeusTicketsPage", phone.CurrentPage.GetType().Name);
                Assert.Contains("Atendido até", phone.Screen());
            }
        }

        [Fact]
        public void TheDebitCardsRefusalAtThe3DSecureStepIsShown()
        {
            var (email, _) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Tickets\"");
                phone.Run("tap \"101 - Centro / Rodoviária\"");
                phone.Run("pick Selecione Cartão de Débito");
                phone.Run("tap Comprar");
                // The debit card is paid through CartaoCredito.Pagar; the wait covers the 3-D
                // Secure step, after which the refusal leaves the card page open.
                CartaoCredito.Pagar(phone, "MARIA A SOUZA");
                phone.Run("wait 2");
                Assert.Contains("Não foi possível confirmar o pagamento", string.Join("\n", phone.DialogTexts));
                Assert.Equal("CartaoCreditoPage", phone.CurrentPage.GetType().Name);
            }
        }

        [Fact]
        public void AnOrderAwaitingPaymentIsListedAndOffersANewPurchase()
        {
            var (email, id) = NovoUsuario();
            NovoPedido(id, pago: false);
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Meus Tickets\"");
                Assert.Contains("Aguardando Pagamento", phone.Screen());
                // A search sent before anything is typed keeps the order.
                phone.Run("submit \"Filtrar por\"");
                // No loading marker on screen means the empty search has finished and left the
                // list as it was.
                Assert.DoesNotContain("-- loading:", phone.Screen());
                // Tapping the unpaid order offers a new purchase, and accepting opens the line
                // list.
                phone.Run("tap \"Aguardando Pagamento\"");
                Assert.Contains("Deseja fazer uma nova compra?", string.Join("\n", phone.DialogTexts));
                phone.Run("sim");
                Assert.Equal("LinhasTarifasPage", phone.CurrentPage.GetType().Name);
            }
        }

        [Fact]
        public void AnOrderPaidMeanwhileShowsOnceTheListIsPulledDown()
        {
            var (email, id) = NovoUsuario();
            var pedido = NovoPedido(id, pago: false);
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Meus Tickets\"");
                Assert.Contains("Aguardando Pagamento", phone.Screen());
                lock (Store.Gate)
                {
                    // These are the same three fields NovoPedido sets for a paid order.
                    pedido.pago = true;
                    pedido.status = "aguardandoAtendimento";
                    pedido.items[0].status = "PENDING";
                }
                // Pulling the list down reloads it from the store, so the order no longer shows as
                // awaiting payment.
                phone.Run("refresh 5");
                Assert.DoesNotContain("Aguardando Pagamento", phone.Screen());
            }
        }

        [Fact]
        public void APaidOrderGetsItsTicketIssuedInMyTickets()
        {
            using (var phone = ComTicketEmitido(out var pedido))
            {
                string ticketId;
                // The ticket id is read under the lock; opening Meus Tickets must have filled it
                // in.
                lock (Store.Gate) ticketId = pedido.items[0].ticketId;
                Assert.NotNull(ticketId);
                var tela = phone.Screen();
                Assert.Contains("Ticket: " + ticketId, tela);
                Assert.Contains("Atendido até", tela);
            }
        }

        [Fact]
        public void UsingATicketShowsItsQrCodeAndValidity()
        {
            using (var phone = ComTicketEmitido(out _))
            {
                // Tapping the issued ticket asks whether to use it now.
                phone.Run("tap Atendido");
                Assert.Contains("Usar Ticket agora?", string.Join("\n", phone.DialogTexts));
                phone.Run("sim");
                Assert.Equal("UsarTicketPage", phone.CurrentPage.GetType().Name);
                // The wait lets the countdown tick below 01:30:00.
                phone.Run("wait 2");
                var tela = phone.Screen();
                Assert.Contains("POSICIONE O CÓDIGO NO LEITOR", tela);
                // The line's 90 minutes counted down from the ticket's issue.
                Assert.Contains("Tempo de validade: 01:29:", tela);
                Assert.Contains("Emitido em", tela);
            }
        }

        [Fact]
        public void ATicketValidForMoreThanADayIsNotCalledExpiredWithAWholeDayLeft()
        {
            // Validity of one day and six seconds; after the eight-second wait about 23:59:58 is
            // left, so the remaining time crosses below a full day and must still not count as
            // expired.
            using (var phone = UsadoEmOutroAparelho(TimeSpan.FromDays(1).Add(TimeSpan.FromSeconds(6))))
            {
                phone.Run("wait 8");
                Assert.DoesNotContain("O prazo de utilização do Ticket expirou", string.Join("\n", phone.DialogTexts));
                Assert.Equal("UsarTicketPage", phone.CurrentPage.GetType().Name);
            }
        }

        [Fact]
        public void ATicketLeftBeforeItExpiresDoesNotCloseTheListLater()
        {
            // Validity of five seconds: the page is left after one second and the expiry passes
            // during the six seconds that follow on the list.
            using (var phone = UsadoEmOutroAparelho(TimeSpan.FromSeconds(5)))
            {
                phone.Run("wait 1");
                phone.Run("up");
                phone.Run("wait 6");
                Assert.DoesNotContain("O prazo de utilização do Ticket expirou", string.Join("\n", phone.DialogTexts));
                Assert.Equal("MeusTicketsPage", phone.CurrentPage.GetType().Name);
            }
        }

        [Fact]
        public void WhereThePracaOffersNfcTheTicketIsReadByTheValidator()
        {
            // The property is read and its value discarded before the store is accessed.
            _ = BackendServer.Url;
            var ticket2d = Store.Current.Praca(2).funcionalidade["ticket2d"];
            // NFC is switched on for praça 2 in the shared store, and the finally block switches
            // it off again even when an assertion fails.
            lock (Store.Gate) ticket2d["nfc"] = true;
            try
            {
                using (var phone = ComTicketEmitido(out var pedido))
                {
                    phone.Run("tap Atendido");
                    phone.Run("sim");
                    // Toggle 9 switches the ticket page to NFC mode.
                    phone.Run("toggle 9");
                    Assert.Contains("APROXIME SEU APARELHO DO LEITOR", phone.Screen());
                    // The card emulation carries the ticket's own frame.
                    string frame;
                    lock (Store.Gate) frame = Store.Current.Tickets.Single(t => t.orderId == pedido.id).frame;
                    // Convert.ToHexString gives uppercase hex with no separators, so the stored
                    // frame must match the card data read on the main thread in that form.
                    Assert.Equal(frame, Convert.ToHexString(phone.OnMainThread(() => GlobalResources.Current.NFCCardData)));
                    // Tapping to generate puts the page into waiting for a reader.
                    phone.Run("tap \"TOQUE PARA GERAR O TICKET\"");
                    Assert.Contains("AGUARDANDO LEITURA...", phone.Screen());
                    // SUCESSO shows for two seconds, then the offer to generate again.
                    var saida = phone.Run("nfc used");
                    Assert.Contains("label \"SUCESSO\"", saida);
                    Assert.Contains("TOQUE PARA GERAR O TICKET", saida);
                }
            }
            finally
            {
                lock (Store.Gate) ticket2d["nfc"] = false;
            }
        }

        /// <summary>
        /// Sets the expiry of every ticket of the order and of each order item to the given number
        /// of days plus one minute ago; 2 gives two days and a minute in the past.
        /// </summary>
        private static void Expirar(PedidoTicket pedido, int diasAtras)
        {
            lock (Store.Gate)
            {
                var quando = DateTime.UtcNow.AddDays(-diasAtras).AddMinutes(-1);
                foreach (var t in Store.Current.Tickets.Where(t => t.orderId == pedido.id)) t.expirationDate = quando;
                foreach (var i in pedido.items) i.ticketExpirationDate = quando;
            }
        }

        [Fact]
        public void AnExpiredTicketWithinTheWindowIsReissuedFreeOfCharge()
        {
            using (var phone = ComTicketEmitido(out var pedido))
            {
                // Two days back is inside the reissue window, and going back and reopening Meus
                // Tickets reloads the list with the new expiry.
                Expirar(pedido, 2);
                phone.Run("back");
                phone.Run("tap \"Meus Tickets\"");
                phone.Run("tap Atendido");
                Assert.Contains("Solicitar reemisão de um novo ticket?", string.Join("\n", phone.DialogTexts));
                phone.Run("sim");
                Assert.Contains("Deseja gerar um novo ticket agora?", string.Join("\n", phone.DialogTexts));
                phone.Run("sim");
                Assert.Contains("Novo ticket gerado com sucesso", string.Join("\n", phone.DialogTexts));
                lock (Store.Gate)
                {
                    // The new order is found through its item's link to the old item; it costs
                    // nothing, has its own ticket, and the old item is marked USED.
                    var novo = Store.Current.PedidosTicket.Single(p => p.items.Any(i => i.orderItenIdRefus == pedido.items[0].id));
                    Assert.Equal(0, novo.value);
                    Assert.NotNull(novo.items[0].ticketId);
                    Assert.Equal("USED", pedido.items[0].ticketEventStatus);
                }
            }
        }

        [Fact]
        public void AnExpiredTicketPastTheWindowIsNotReissued()
        {
            using (var phone = ComTicketEmitido(out var pedido))
            {
                // Forty days back is past the reissue window.
                Expirar(pedido, 40);
                phone.Run("back");
                phone.Run("tap \"Meus Tickets\"");
                phone.Run("tap Atendido");
                phone.Run("sim");
                Assert.Contains("já se passaram mais dias do que o permitido", string.Join("\n", phone.DialogTexts));
                // No order refers to the old ticket, so nothing was reissued.
                lock (Store.Gate) Assert.DoesNotContain(Store.Current.PedidosTicket, p => p.refundOf == pedido.items[0].ticketId);
            }
        }

        [Fact]
        public void TheStatementListsTheIssuedTickets()
        {
            using (var phone = ComTicketEmitido(out _))
            {
                // Back to the hub, then the statement lists the issued ticket at R$ 4,70.
                phone.Run("back");
                phone.Run("tap \"Extrato de Tickets\"");
                Assert.Equal("ExtratoTicketsPage", phone.CurrentPage.GetType().Name);
                var tela = phone.Screen();
                Assert.Contains("TICKET 2D", tela);
                Assert.Contains("Vendido em:", tela);
                Assert.Contains("R$ 4,70", tela);
            }
        }

        [Fact]
        public void PullingTheStatementDownShowsATicketUsedMeanwhile()
        {
            using (var phone = ComTicketEmitido(out var pedido))
            {
                phone.Run("back");
                phone.Run("tap \"Extrato de Tickets\"");
                Assert.DoesNotContain("Utilizado", phone.Screen());
                // The ticket is marked used in the store after the statement has loaded, so only
                // the pull-down in refresh 5 can show it.
                lock (Store.Gate) Store.Current.Tickets.Single(t => t.id == pedido.items[0].ticketId).status = "USED";
                phone.Run("refresh 5");
                Assert.Contains("Utilizado", phone.Screen());
            }
        }

        [Fact]
        public void MyTicketsPicksTheTemplateByKindOfOrder()
        {
            // A bus order gets the bus template; a boat order gets the scheduled template when
            // IsHoraMarcadaVeiculo is set and the plain boat template otherwise.
            var onibus = new DataTemplate();
            var barcas = new DataTemplate();
            var horaMarcada = new DataTemplate();
            var seletor = new MeusTicketsTemplateSelector { TicketOnibusTemplate = onibus, TicketBarcasTemplate = barcas, TicketBarcasHoraMarcadaTemplate = horaMarcada };
            Assert.Same(onibus, seletor.SelectTemplate(new PedidoTicketBarcasDTO { IsOnibus = true }, null));
            Assert.Same(horaMarcada, seletor.SelectTemplate(new PedidoTicketBarcasDTO { IsBarcas = true, IsHoraMarcadaVeiculo = true }, null));
            Assert.Same(barcas, seletor.SelectTemplate(new PedidoTicketBarcasDTO { IsBarcas = true }, null));
        }
    }
}
