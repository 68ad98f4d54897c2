/*
 * Drives the phone app through card top-ups, from entering a value to checking the order and
 * charge the backend store keeps. Each test seeds its own user and card, opens that card's top-up
 * page with RecargaDoCartao, pays by Pix, credit, debit or boleto, and then checks the screen
 * against what UltimoPedido and UltimaCobranca read back from the store. Pagar fills the value and
 * the payment method, and Dispensar collects and dismisses the alerts that follow. A provider's
 * payment is simulated by calling MarcarCobrancaPaga on the store, followed by the app's own
 * verify or pull-to-refresh action. The last tests write orders straight into the store through
 * Pedidos to exercise My Orders and the card-status checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>Top up a card and pay (card with 3-D Secure, Pix, boleto), the top-up history and my orders.</summary>
    public class RecargaTests
    {
        /// <summary>
        /// Every login in this class picks this praça; the seeded card and orders below carry
        /// pracaId 2.
        /// </summary>
        private const string Praca = "Região Metropolitana";

        // An app user of its own in praça 2 with one "Comum" card (R$ 10,00; purchase maximum R$ 300,00) in the given status.
        private static (string Email, Usuario Usuario, Cartao Cartao) NovoUsuario(string statusCartao = "A")
        {
            // A fresh user per call keeps each test's orders apart in the shared store, so the
            // lookups by user id below find only that test's data.
            var u = Usuarios.Novo("recarga", "Teste Recarga");
            var s = Store.Current;
            // The card goes into the store's seed list and into the user's own card list under
            // Store.Gate, the same lock the lookup helpers below take.
            lock (Store.Gate)
            {
                var id = u.id;
                // Serial and CartaoId are offset by the user id, so each user's card gets its own
                // numbers; for a user id of 42 the serial is 6000000042 and CartaoId is 800042.
                var c = new Cartao
                {
                    NumeroSerieCartao = (6000000000L + id).ToString(), CartaoId = 800000 + id, CalId = 1, usuId = s.PortadorDoUsuario(u).usuId, pracaId = 2, Status = statusCartao,
                    Areas = { new Area { TipoCartaoId = 1, TipoCartaoDesc = "Comum", Saldo = 10.0, dataAtualizacaoSaldo = DateTime.UtcNow } },
                };
                s.Seed.cartoes.Add(c);
                u.cartoes.Add(c.NumeroSerieCartao);
                // The email is used to log in, the Usuario to find the user's orders by id, and
                // the Cartao to read the balance after a paid top-up.
                return (u.email, u, c);
            }
        }

        /// <summary>
        /// Only the email changes between tests; the password and praça are the same for all of
        /// them.
        /// </summary>
        private static PhoneHost Entrar(string email) => AppSession.LoggedIn(email, "senha123", Praca);

        // Logged in, at "Recarga de Cartão" for the user's only card.
        private static PhoneHost RecargaDoCartao(string email)
        {
            // Each wait lets the next screen load before a tap, first the card list and then the
            // top-up page opened from its first item.
            var phone = Entrar(email);
            phone.Run("tap Cartões");
            phone.Run("tap \"Recarga de Cartão\"");
            phone.Run("tap \"Meus Cartões\"");
            phone.Run("wait 1");
            // 6: the list's first item.
            phone.Run("tap 6");
            phone.Run("wait 1");
            return phone;
        }

        // Value and payment method chosen, "Pagar" tapped; returns the alerts shown on the way, each dismissed.
        private static List<string> Pagar(PhoneHost phone, string valor, string forma)
        {
            // Field 9 takes the value as digits; by the totals the tests assert, 2000 ends up as
            // R$ 20,00 and 1500 as R$ 15,00.
            phone.Run($"type 9 {valor}");
            phone.Run($"pick 15 {forma}");
            phone.Run("tap Pagar");
            phone.Run("wait 1");
            // The alerts raised after the tap are gathered and dismissed, so the caller continues
            // on whatever page the payment method leads to.
            return Dispensar(phone);
        }

        /// <summary>
        /// Collects the text of every open dialog and presses ok, then repeats while dialogs
        /// remain, for at most five rounds so a dialog that keeps coming back cannot loop forever;
        /// an empty list means none was shown.
        /// </summary>
        private static List<string> Dispensar(PhoneHost phone)
        {
            var vistos = new List<string>();
            for (int i = 0; i < 5 && phone.DialogTexts.Count > 0; i++)
            {
                vistos.AddRange(phone.DialogTexts);
                phone.Run("ok");
            }
            return vistos;
        }

        /// <summary>
        /// Pages are identified by runtime class name, so credit and debit both report
        /// CartaoCreditoPage and only the title tells them apart.
        /// </summary>
        private static string Pagina(PhoneHost phone) => phone.CurrentPage.GetType().Name;

        private static PedidoRecarga UltimoPedido(Usuario u)
        {
            lock (Store.Gate)
            {
                // The user's orders are sorted by PedidoId and the highest is taken as the newest;
                // null comes back when the user has none, which RegrasDoPedido asserts.
                return Store.Current.PedidosRecarga.Where(p => p.usuarioSistemaId == u.id).OrderBy(p => p.PedidoId).LastOrDefault();
            }
        }

        private static Cobranca UltimaCobranca(PedidoRecarga p)
        {
            lock (Store.Gate)
            {
                // A charge points to its order through orderCode, which holds the order id as
                // text; the last match is returned, or null when the order has no charge yet. The
                // order passed in must not be null.
                return Store.Current.Cobrancas.LastOrDefault(c => c.orderCode == p.PedidoId.ToString());
            }
        }

        [Fact]
        public void RecargaPorPixMostraOCodigoCopiaEAindaNaoPaga()
        {
            var (email, u, _) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                // The steps are done by hand instead of through Pagar, so the fee and total can be
                // read off the screen before paying.
                phone.Run("type 9 2000");
                phone.Run("pick 15 PIX");
                // Value plus the fee the praça charges (2 %), as the app computes it.
                Assert.Contains("(+) Taxa de conveniência: R$ 0,40", phone.Screen());
                // R$ 20,00 plus the R$ 0,40 fee gives the R$ 20,40 total label.
                Assert.Contains("label \"R$ 20,40\"", phone.Screen());
                phone.Run("tap Pagar");
                phone.Run("wait 1");
                var alertas = Dispensar(phone);
                // Among the dismissed alerts is the notice that the purchase maximum is checked
                // later; the app then opens the Pix charge page.
                Assert.Contains(alertas, a => a.Contains("A Compra Máxima permitida será validada"));
                Assert.Equal("CobrancaPixPage", Pagina(phone));

                var pedido = UltimoPedido(u);
                var cobranca = UltimaCobranca(pedido);
                // The order and its charge both hold the total including the fee, compared to two
                // decimals, and a new Pix charge starts PENDENTE.
                Assert.Equal(20.40, pedido.Valor, 2);
                Assert.Equal("pix", cobranca.meio);
                Assert.Equal(20.40, cobranca.amount, 2);
                Assert.Equal("PENDENTE", cobranca.status);
                // The page shows only the first 30 characters of the Pix code followed by an
                // ellipsis.
                Assert.Contains(cobranca.pixCopiaECola.Substring(0, 30) + "...", phone.Screen());

                // Copying puts the whole code on the clipboard, not the shortened text, as the
                // host's output reports; a dialog then confirms the copy.
                var copia = phone.Run("tap \"Copiar código\"");
                Assert.Contains("copied to the clipboard: \"" + cobranca.pixCopiaECola + "\"", copia);
                Assert.Contains(phone.DialogTexts, d => d.Contains("Código para pagamento copiado para a área de transferência!"));
                phone.Run("ok");

                // Verifying before any confirmation tells the user the Pix is not yet confirmed
                // and leaves the order at aguardandoPagamento.
                phone.Run("tap \"Verificar pagamento\"");
                phone.Run("wait 1");
                Assert.Contains(phone.DialogTexts, d => d.Contains("O pagamento pix ainda não foi confirmado."));
                Assert.Equal("aguardandoPagamento", UltimoPedido(u).status);
            }
        }

        [Fact]
        public void PixPagoConfirmaARecargaEOExtratoAMostra()
        {
            var (email, u, c) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                // R$ 15,00 with the praça's fee makes R$ 15,30 to pay.
                Pagar(phone, "1500", "PIX");
                var pedido = UltimoPedido(u);
                // The provider's confirmation, which only code among the tests can give.
                Assert.True(Store.Current.MarcarCobrancaPaga(UltimaCobranca(pedido).txid));

                phone.Run("tap \"Verificar pagamento\"");
                // The longer wait covers the confirmation dialog; after ok the app moves on to the
                // top-up history.
                phone.Run("wait 3");
                Assert.Contains(phone.DialogTexts, d => d.Contains("O seu pedido de recarga foi confirmado."));
                phone.Run("ok");
                phone.Run("wait 1");
                Assert.Equal("ExtratoRecargaPage", Pagina(phone));
                Assert.Contains("Efetivado", phone.Screen());
                // The history shows the paid total R$ 15,30, while the card balance grows by the
                // value alone: 10,00 + 15,00 = 25,00.
                Assert.Contains("R$ 15,30", phone.Screen());
                Assert.Equal(25.0, c.Areas[0].Saldo, 2);

                // The status filter: no order of this user awaits service.
                phone.Run("pick 5 Aguardando Atendimento");
                phone.Run("wait 1");
                Assert.DoesNotContain("R$ 15,30", phone.Screen());
                // Switching back to Efetivado brings the order back, showing that its absence a
                // step earlier came from the filter.
                phone.Run("pick 5 Efetivado");
                phone.Run("wait 1");
                Assert.Contains("R$ 15,30", phone.Screen());
            }
        }

        [Fact]
        public void RegrasDoPedido_ValorFormaDePagamentoECompraMaxima()
        {
            var (email, u, _) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                // Paying with nothing filled in raises one dialog that names both missing fields.
                phone.Run("tap Pagar");
                Assert.Contains(phone.DialogTexts, d => d.Contains("Preencha o valor.") && d.Contains("Selecione a forma de pagamento."));
                phone.Run("ok");

                // Above the card's purchase maximum (R$ 300,00): the app's own message, and no order.
                var alertas = Pagar(phone, "40000", "Boleto");
                Assert.Contains(alertas, a => a.Contains("O valor máximo permitido para compra é R$300"));
                Assert.Equal("ComprarRecargaCartaoPage", Pagina(phone));
                Assert.Null(UltimoPedido(u));
            }
        }

        [Fact]
        public void CartaoDeCreditoValidaOFormularioEMostraARecusa()
        {
            var (email, u, _) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                // Method "1" opens the card form, which shows the same R$ 20,40 total as the Pix
                // case.
                Pagar(phone, "2000", "1");
                Assert.Equal("CartaoCreditoPage", Pagina(phone));
                Assert.Contains("PAGAR R$ 20,40", phone.Screen());

                // Only the number, the name and a two-digit security code are typed, so the form
                // must flag the empty month and year and the short code but not the number.
                phone.Run("type \"Número do cartão\" 4111111111111111");
                phone.Run("type \"Nome impresso\" MARIA A SOUZA");
                phone.Run("type \"Código de segurança\" 12");
                phone.Run("tap PAGAR");
                // The confirmation shown after PAGAR is accepted; only then does the field check
                // report its alerts.
                phone.Run("sim");
                Assert.Contains(phone.DialogTexts, d => d.Contains("Alguns campos apresentaram alertas"));
                phone.Run("ok");
                var tela = phone.Screen();
                Assert.Contains("Preencha o mês de validade", tela);
                Assert.Contains("Preencha o ano de validade.", tela);
                Assert.Contains("Código de segurança inválido.", tela);
                Assert.DoesNotContain("Preencha o número do cartão", tela);

                // CartaoCredito.Pagar is called with this holder name; the charge that results is
                // refused and the app shows its generic failure message.
                CartaoCredito.Pagar(phone, "MARIA A SOUZA");
                phone.Run("wait 1");
                Assert.Contains(phone.DialogTexts, d => d.Contains("Não foi possível confirmar o pagamento, verifique os dados e tente novamente."));

                var pedido = UltimoPedido(u);
                var cobranca = UltimaCobranca(pedido);
                // The refused charge is stored with gateway Rede and meio credito, while the order
                // itself stays aguardandoPagamento.
                Assert.Equal("Rede", cobranca.gateway);
                Assert.Equal("credito", cobranca.meio);
                Assert.Equal("RECUSADA", cobranca.status);
                Assert.Equal("aguardandoPagamento", pedido.status);
            }
        }

        [Fact]
        public void CartaoDeCreditoSemCidadeNoCadastroPedeQueSejaPreenchida()
        {
            var (email, u, _) = NovoUsuario();
            // The user's city is cleared under the lock before login, so the credit payment stops
            // at the profile check.
            lock (Store.Gate) u.cidadeId = 0;
            using (var phone = RecargaDoCartao(email))
            {
                Pagar(phone, "2000", "1");
                CartaoCredito.Pagar(phone, "MARIA A SOUZA");
                phone.Run("wait 1");
                Assert.Contains(phone.DialogTexts, d => d.Contains("É necessário que o(s) campo(s) Cidade, Estado do seu cadastro"));
                // The order exists but has no charge, so the profile check ends the payment before
                // a charge is created.
                Assert.Null(UltimaCobranca(UltimoPedido(u)));
            }
        }

        [Fact]
        public void DebitoRedePassaPelo3DSEVoltaRecusado()
        {
            var (email, u, _) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                // Method "2" opens the same card page class, titled for debit.
                Pagar(phone, "2000", "2");
                Assert.Equal("Cartão de Débito", phone.CurrentPage.Title);
                var saida = CartaoCredito.Pagar(phone, "MARIA A SOUZA");
                // The wait's output is appended so the web view's redirect, logged during the
                // wait, is in the text searched below.
                saida += phone.Run("wait 2");

                var cobranca = UltimaCobranca(UltimoPedido(u));
                // The challenge page the web view opened, and its redirect to the app's failure URL.
                Assert.Contains($"/gateway/2/3ds/{cobranca.id} redirects to http://www.pagamentos-app.example/failure", saida);
                Assert.Contains(phone.DialogTexts, d => d.Contains("Não foi possível confirmar o pagamento"));
                Assert.Equal("debito", cobranca.meio);
                Assert.Equal("RECUSADA", cobranca.status);
                // After the refusal the app stays on the card page.
                Assert.Equal("CartaoCreditoPage", Pagina(phone));
            }
        }

        [Fact]
        public void BoletoGeradoEAbertoDoExtrato()
        {
            var (email, u, _) = NovoUsuario();
            using (var phone = RecargaDoCartao(email))
            {
                Pagar(phone, "2000", "Boleto");
                Assert.Equal("BoletoPage", Pagina(phone));
                // The praça's boleto goes through Stone, which asks for the district and address type too.
                phone.Run("tap GERAR");
                // Tapping GERAR with an empty form raises the field alerts first.
                Assert.Contains(phone.DialogTexts, d => d.Contains("Alguns campos apresentaram alertas"));
                phone.Run("ok");
                Assert.Contains("Preencha o bairro", phone.Screen());
                Assert.Contains("Preencha o tipo de endereço", phone.Screen());

                // Every field is filled; the address type and the state are each chosen from a
                // list with pick after typing into their field.
                phone.Run("type \"Primeiro nome\" Maria");
                phone.Run("type \"Último nome\" Souza");
                phone.Run("type CPF 11111111111");
                phone.Run("type Rua Rua das Flores");
                phone.Run("type Número 100");
                phone.Run("type \"Tipo de Endereço\" x");
                phone.Run("pick Residencial");
                phone.Run("type Bairro Centro");
                phone.Run("type Cidade Niterói");
                phone.Run("type Estado x");
                phone.Run("pick Rio de Janeiro");
                phone.Run("type CEP 24020000");
                phone.Run("tap GERAR");
                // A CPF of eleven equal digits is refused on screen; Dispensar clears any alert
                // that came with it.
                Assert.Contains("CPF inválido", phone.Screen());
                Dispensar(phone);

                // Replacing only the CPF with a valid number is enough for the form to pass.
                phone.Run("type CPF 52998224725");
                // The output of the tap and the wait together holds the browser opening the
                // boleto, whose URL is built from the charge id.
                var saida = phone.Run("tap GERAR");
                saida += phone.Run("wait 1");
                var pedido = UltimoPedido(u);
                var cobranca = UltimaCobranca(pedido);
                Assert.Equal("Stone", cobranca.gateway);
                Assert.Equal("boleto", cobranca.meio);
                Assert.Equal("PENDENTE", cobranca.status);
                var url = $"/gateway/2/boleto/{cobranca.id}";
                Assert.Contains(url + " in the browser", saida);
                Assert.Contains(phone.DialogTexts, d => d.Contains("Pedido feito com sucesso, o boleto foi gerado."));
                phone.Run("ok");
                // After the success dialog the app opens the history, which does not yet list this
                // order since it is unpaid.
                Assert.Equal("ExtratoRecargaPage", Pagina(phone));
                // The history lists orders past payment only.
                Assert.Contains("Não há pedidos.", phone.Screen());

                // Paid meanwhile: the page pulled down shows it.
                Assert.True(Store.Current.MarcarCobrancaPaga(cobranca.id));
                // refresh 7 pulls down element 7 of the history to reload it.
                phone.Run("refresh 7");
                phone.Run("wait 1");
                Assert.Contains("Efetivado", phone.Screen());
                // Tapping the boleto icon asks to view it, and accepting opens the same URL again.
                phone.Run("tap ic_boleto.png");
                Assert.Contains(phone.DialogTexts, d => d.Contains("Visualizar o boleto?"));
                Assert.Contains(url + " in the browser", phone.Run("sim"));
            }
        }

        // Orders of the user as the backend keeps them: a Pix top-up awaiting payment with its charge,
        // a credit-card one, and a first card awaiting service.
        private static (PedidoRecarga pix, Cobranca cobranca, PedidoRecarga credito, PedidoRecarga atendimento) Pedidos(Usuario u, Cartao c)
        {
            // All three orders and the charge are added under one hold of Store.Gate.
            var s = Store.Current;
            lock (Store.Gate)
            {
                // Each order and its single item take fresh ids from NextId and point at the
                // user's card, with the item's value equal to the order's.
                PedidoRecarga Novo(string tipo, string status, int forma, double valor)
                {
                    var p = new PedidoRecarga
                    {
                        PedidoId = s.NextId(), pracaId = 2, usuarioSistemaId = u.id, tipoPedido = tipo, status = status, DataPedido = DateTime.UtcNow,
                        Valor = valor, formaPagamento = forma,
                        Itens = { new ItemPedido { idItem = s.NextId(), NumeroSerieCartao = c.NumeroSerieCartao, usuId = c.usuId, tipoCartao = 1, valor = valor, carId = c.CartaoId } },
                    };
                    s.PedidosRecarga.Add(p);
                    return p;
                }
                // The Pix order uses forma 4 and the other two forma 1.
                var pix = Novo("recarga", "aguardandoPagamento", 4, 12.24);
                // The charge is tied to the Pix order through orderCode, with a txid built from
                // the order id and an expiry an hour away; the tests mark it paid by that txid.
                var cob = new Cobranca
                {
                    id = "CB" + s.NextId(), pracaId = 2, gateway = "Pix", meio = "pix", orderType = "1", orderCode = pix.PedidoId.ToString(), complementCode = "",
                    amount = 12.24, status = "PENDENTE", txid = "MLZT" + pix.PedidoId, criada = DateTime.UtcNow, expira = DateTime.UtcNow.AddHours(1),
                };
                s.Cobrancas.Add(cob);
                // Returns the Pix order, its charge, the credit-card order and the first-card
                // order awaiting service, in that order.
                return (pix, cob, Novo("recarga", "aguardandoPagamento", 1, 31.62), Novo("primeiraVia", "aguardandoAtendimento", 1, 15.0));
            }
        }

        [Fact]
        public void MeusPedidosReabreOPagamentoOuPedeQueAguarde()
        {
            var (email, u, c) = NovoUsuario();
            var (pix, cobranca, credito, atendimento) = Pedidos(u, c);
            using (var phone = Entrar(email))
            {
                phone.Run("tap \"Meus Pedidos\"");
                phone.Run("wait 1");
                Assert.Equal("PedidosUsuarioPage", Pagina(phone));
                Assert.Contains("Aguardando Atendimento", phone.Screen());

                // An order awaiting service cannot be paid from the list, so the app only asks the
                // user to wait.
                phone.Run($"tap \"Número do Pedido: {atendimento.PedidoId}\"");
                Assert.Contains(phone.DialogTexts, d => d.Contains("Aguarde o atendimento do pedido."));
                phone.Run("ok");

                // The credit order reopens the card page with its stored value, R$ 31,62; up
                // returns to the list.
                phone.Run($"tap \"Número do Pedido: {credito.PedidoId}\"");
                phone.Run("wait 1");
                Assert.Equal("CartaoCreditoPage", Pagina(phone));
                Assert.Contains("PAGAR R$ 31,62", phone.Screen());
                phone.Run("up");

                // The stored charge, not a new one.
                phone.Run($"tap \"Número do Pedido: {pix.PedidoId}\"");
                phone.Run("wait 1");
                Assert.Equal("CobrancaPixPage", Pagina(phone));
                Assert.Contains("Valor: R$ 12,24", phone.Screen());
                // The stored charge is marked paid by its txid before the app checks it.
                Store.Current.MarcarCobrancaPaga(cobranca.txid);
                phone.Run("tap \"Verificar pagamento\"");
                phone.Run("wait 1");
                Assert.Contains(phone.DialogTexts, d => d.Contains("O seu pedido foi pago com sucesso."));
                lock (Store.Gate)
                {
                    // Still exactly one charge for the Pix order after verifying.
                    Assert.Equal(1, Store.Current.Cobrancas.Count(x => x.orderCode == pix.PedidoId.ToString()));
                }
            }
        }

        [Fact]
        public void UmPedidoPagoNoMeioTempoApareceAoPuxarALista()
        {
            var (email, u, c) = NovoUsuario();
            var (_, cobranca, _, _) = Pedidos(u, c);
            using (var phone = Entrar(email))
            {
                phone.Run("tap \"Meus Pedidos\"");
                phone.Run("wait 1");
                // The charge is marked paid only after the list has loaded, so only the pull-down
                // in refresh 6 can show the change.
                Store.Current.MarcarCobrancaPaga(cobranca.txid);
                phone.Run("refresh 6");
                phone.Run("wait 1");
                Assert.Contains("label \"Efetivado\"", phone.Screen());
            }
        }

        [Fact]
        public void CartaoBloqueadoOuComRestricaoNaoAbreARecarga()
        {
            // Status D makes the app refuse the top-up as blocked and leave the user on the cards
            // page.
            var (email, _, _) = NovoUsuario("D");
            using (var phone = RecargaDoCartao(email))
            {
                Assert.Contains(phone.DialogTexts, d => d.Contains("O cartão está bloqueado."));
                phone.Run("ok");
                Assert.Equal("CartoesPage", Pagina(phone));
            }
            (email, _, _) = NovoUsuario("T");
            using (var phone = RecargaDoCartao(email))
            {
                Assert.Contains(phone.DialogTexts, d => d.Contains("O cartão está com restrição. Necessário realizar o recadastramento."));
            }
        }
    }
}
