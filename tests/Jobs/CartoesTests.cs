/*
 * Drives the app through a PhoneHost against the shared Store to test the card screens in two
 * setups. The default build on praça 2 prices first and second copies and blocks and leads to
 * payment, while the Barcas build on praça 1 makes them free. Most tests create their own user,
 * with or without one card, through NovoUsuario and NovoCartao, and the others sign in as a seeded
 * account that already has cards. Tests that change praça-wide settings restore them in finally
 * blocks, since the Store is shared. Checks read the screen, the dialogs, the page type and the
 * stored orders and charges.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>Cards (Ônibus build, praça 2; Barcas build, praça 1, where card requests are free):
    /// card menu, my cards, add / rename / remove, statement, requests, first and second copy, block,
    /// pickup photo.</summary>
    public class CartoesTests
    {
        /// <summary>
        /// The praça name for the default-build login. Barcas logins use "Barcas" instead.
        /// </summary>
        private const string Praca = "Região Metropolitana";

        // An app user of its own in praça 2 (or 1), with one "Comum" ("Barcas Comum") card of its own or none.
        private static (string Email, Usuario Usuario, Cartao Cartao) NovoUsuario(bool comCartao, int praca = 2)
        {
            // The user is created in the given praça, 2 by default.
            var u = Usuarios.Novo("cartoes", "Teste Cartoes", praca);
            var s = Store.Current;
            lock (Store.Gate)
            {
                // Stays null when comCartao is false.
                Cartao c = null;
                if (comCartao)
                {
                    // The card belongs to the user's holder record. On praça 1 it is type 11,
                    // "Barcas Comum"; otherwise it is type 1, "Comum", on praça 2. Only its serial
                    // number goes on the account list.
                    c = praca == 1 ? NovoCartao(s.PortadorDoUsuario(u).usuId, 11, "Barcas Comum", 1) : NovoCartao(s.PortadorDoUsuario(u).usuId, 1, "Comum");
                    u.cartoes.Add(c.NumeroSerieCartao);
                }
                return (u.email, u, c);
            }
        }

        /// <summary>
        /// Creates a card with one area holding a 10.0 balance and puts it in the seed data, but on
        /// no account. Callers add the serial to an account themselves when the test needs it.
        /// </summary>
        private static Cartao NovoCartao(int usuId, int tipo, string descricao, int praca = 2)
        {
            var s = Store.Current;
            lock (Store.Gate)
            {
                // The serial and CartaoId both come from this id, so for id 42 the serial is
                // "7000000042" and CartaoId is 900042, different on each call.
                var id = s.NextId();
                var c = new Cartao
                {
                    NumeroSerieCartao = (7000000000L + id).ToString(), CartaoId = 900000 + id, CalId = 1, usuId = usuId, pracaId = praca,
                    Areas = { new Area { TipoCartaoId = tipo, TipoCartaoDesc = descricao, Saldo = 10.0, dataAtualizacaoSaldo = DateTime.UtcNow } },
                };
                s.Seed.cartoes.Add(c);
                return c;
            }
        }

        /// <summary>
        /// The Barcas build logs into praça "Barcas"; the other path uses Praca and the default
        /// build of LoggedIn.
        /// </summary>
        private static PhoneHost Entrar(string email, bool barcas) =>
            barcas ? AppSession.LoggedIn(email, "senha123", "Barcas", AppSession.Barcas) : AppSession.LoggedIn(email, "senha123", Praca);

        /// <summary>
        /// Signs in and opens the card menu, then waits before returning, since the callers read
        /// the menu right away.
        /// </summary>
        private static PhoneHost MenuCartoes(string email, bool barcas = false)
        {
            var phone = Entrar(email, barcas);
            phone.Run("tap Cartões");
            phone.Run("wait 1");
            return phone;
        }

        /// <summary>
        /// Reaches the card list through Recarga de Cartão.
        /// </summary>
        private static PhoneHost MeusCartoes(string email, bool barcas = false)
        {
            var phone = MenuCartoes(email, barcas);
            phone.Run("tap \"Recarga de Cartão\"");
            phone.Run("tap \"Meus Cartões\"");
            phone.Run("wait 1");
            return phone;
        }

        /// <summary>
        /// Pages are identified by their type name.
        /// </summary>
        private static string Pagina(PhoneHost phone) => phone.CurrentPage.GetType().Name;

        // ---- card menu ----

        [Fact]
        public void TheCardMenuShowsTheEntriesTheUsersParametersAllow()
        {
            // Uses a seeded account that has cards, so every entry, re-registration included,
            // should be listed.
            using (var phone = MenuCartoes("maria@exemplo.com.br"))
            {
                Assert.Equal("MenuCartaoPage", Pagina(phone));
                var tela = phone.Screen();
                // Each entry is asserted on its own, so a failure names the absent one.
                foreach (var entrada in new[] { "Recarga de Cartão", "Solicitação de 1ª Via de Cartão", "Solicitação de 2ª Via de Cartão", "Bloqueio de cartão", "Recadastro de Benefício", "Extrato do usuário", "Solicitações de Cartão" })
                {
                    Assert.Contains(entrada, tela);
                }
                // With cards and re-registration on, the first-copy entry is the "again" one: only
                // the types that allow another first card.
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                Assert.Contains("1 - Comum", phone.Screen());
                Assert.DoesNotContain("Estudante", phone.Screen());
            }
        }

        [Fact]
        public void ThePickersListTheirItemsOnceWhenTheMenuReappears()
        {
            // Leaving the menu and coming back makes it appear again.
            using (var phone = MenuCartoes("maria@exemplo.com.br"))
            {
                phone.Run("tap \"Recarga de Cartão\"");
                phone.Run("back");
                phone.Run("wait 1");
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                // Exactly one match in each picker: the menu appearing again must not add the same
                // items twice.
                Assert.Single(Regex.Matches(phone.Screen(), "1 - Comum"));
                phone.Run("cancel");
                phone.Run("tap \"Bloqueio de cartão\"");
                Assert.Single(Regex.Matches(phone.Screen(), "1-Perda"));
            }
        }

        [Fact]
        public void AUserWithoutCardsGetsTheFirstCardEntryWithEveryTypeAndNoReRegistration()
        {
            // A user with no cards sees no re-registration entry, and the first-copy picker lists
            // every type, Estudante included.
            var (email, _, _) = NovoUsuario(comCartao: false);
            using (var phone = MenuCartoes(email))
            {
                Assert.DoesNotContain("Recadastro de Benefício", phone.Screen());
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                Assert.Contains("1 - Comum", phone.Screen());
                Assert.Contains("2 - Estudante", phone.Screen());
            }
        }

        [Fact]
        public void WithoutReRegistrationInThePracaTheCardMenuStillLoadsTheBlockReasons()
        {
            var (email, _, _) = NovoUsuario(comCartao: true);
            // Praça 2's feature settings, changed here and put back in finally so later tests see
            // them intact.
            var funcionalidade = Store.Current.Praca(2).funcionalidade;
            System.Text.Json.Nodes.JsonNode recadastramento;
            // The value is saved and then removed under the lock, so the menu loads with no
            // recadastramento setting at all.
            lock (Store.Gate) { recadastramento = funcionalidade["recadastramento"]; funcionalidade.Remove("recadastramento"); }
            try
            {
                using (var phone = Entrar(email, barcas: false))
                {
                    // The output of the tap and of the wait is collected to check that no
                    // unhandled exception was printed while the menu loaded.
                    var saida = phone.Run("tap Cartões");
                    saida += phone.Run("wait 1");
                    Assert.DoesNotContain("unhandled exception", saida);
                    phone.Run("tap \"Bloqueio de cartão\"");
                    // The block reasons still load without that setting.
                    Assert.Contains("1-Perda", phone.Screen());
                }
            }
            finally
            {
                // Restored even when an assertion above fails.
                lock (Store.Gate) funcionalidade["recadastramento"] = recadastramento;
            }
        }

        // ---- my cards ----

        [Fact]
        public void MyCardsListsTheCardsWithTheirBalancesAndTheSearchNarrowsThem()
        {
            using (var phone = MeusCartoes("maria@exemplo.com.br"))
            {
                Assert.Equal("CartoesPage", Pagina(phone));
                var tela = phone.Screen();
                // The seeded account's cards, one shown with its R$ 23,50 balance.
                Assert.Contains("0001234567", tela);
                Assert.Contains("Saldo: R$ 23,50", tela);
                Assert.Contains("0009876543", tela);

                // A search sent before anything is typed keeps every card.
                phone.Run("submit \"Filtrar por\"");
                // No loading marker is left on screen, so the empty search finished.
                Assert.DoesNotContain("-- loading:", phone.Screen());
                Assert.Contains("0001234567", phone.Screen());

                // Filtering by the type name keeps the student card and drops the other.
                phone.Run("type \"Filtrar por\" Estudante");
                phone.Run("submit \"Filtrar por\"");
                tela = phone.Screen();
                Assert.Contains("0009876543", tela);
                Assert.DoesNotContain("0001234567", tela);
            }
        }

        [Fact]
        public void OnTheBarcasPracaTappingACardOpensItsTopUp()
        {
            using (var phone = MeusCartoes("ana@exemplo.com.br", barcas: true))
            {
                // The list's only item.
                phone.Run("tap 6");
                // Tapping the card opens its top-up page, which shows its serial.
                phone.Run("wait 1");
                Assert.Equal("ComprarRecargaCartaoPage", Pagina(phone));
                Assert.Contains("1100200300", phone.Screen());
            }
        }

        // ---- add a card ----

        [Fact]
        public void AddingACardBySerialNumberListsIt()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            // The card belongs to another holder (usuId 3002) and is on no account; type 3 is a
            // type this new user may add.
            var cartao = NovoCartao(3002, 3, "Vale-Transporte");
            using (var phone = MeusCartoes(email))
            {
                phone.Run("tap \"Adicionar Cartão\"");
                phone.Run($"type 4 {cartao.NumeroSerieCartao}");
                phone.Run("type 8 Trabalho");
                phone.Run("tap Confirmar");
                Assert.Contains("Cartão adicionado com sucesso!", phone.Screen());
                phone.Run("ok");
                phone.Run("wait 1");
                Assert.Contains(cartao.NumeroSerieCartao, phone.Screen());
                Assert.Contains("Trabalho", phone.Screen());
                // The account list in the store now holds the serial too, not only the screen.
                Assert.Contains(cartao.NumeroSerieCartao, usuario.cartoes);
            }
        }

        [Fact]
        public void AnUnknownSerialOrACardTypeTheUserMayNotHoldGivesTheAppsMessage()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            // This card exists in the seed, but type 9 is one the user may not hold, unlike type 3
            // in the test above.
            var outroTipo = NovoCartao(3002, 9, "Empresa");
            using (var phone = MeusCartoes(email))
            {
                phone.Run("tap \"Adicionar Cartão\"");
                // A serial that no card has.
                phone.Run("type 4 9999999999");
                phone.Run("type 8 Teste");
                phone.Run("tap Confirmar");
                Assert.Contains("Cartão não encontrado", phone.Screen());
                phone.Run("ok");

                phone.Run($"type 4 {outroTipo.NumeroSerieCartao}");
                phone.Run("tap Confirmar");
                Assert.Contains("O usuário não possui permissão para esse tipo de cartão", phone.Screen());
                phone.Run("ok");
                // Neither refusal adds anything to the account.
                Assert.Empty(usuario.cartoes);
            }
        }

        // ---- rename, remove ----

        [Fact]
        public void ARenamedCardKeepsItsNicknameWhenTheAppStartsAgain()
        {
            var (email, _, cartao) = NovoUsuario(comCartao: true);
            using (var phone = MeusCartoes(email))
            {
                // With a single card listed, Renomear acts on it.
                phone.Run("tap Renomear");
                phone.Run("type 4 Escola");
                phone.Run("tap Confirmar");
                Assert.Contains("O cartão foi renomeado com sucesso!", phone.Screen());
                phone.Run("ok");
            }
            // A new phone session started directly with the Ônibus build against the same backend
            // URL. After signing in again, the card must still show its new nickname.
            using (var phone = PhoneHost.Start(new PhoneOptions { UrlBase = BackendServer.Url, Build = AppSession.Onibus }))
            {
                phone.Run("type Senha senha123");
                phone.Run("tap Entrar");
                phone.Run("não");
                phone.Run("tap Cartões");
                phone.Run("wait 1");
                phone.Run("tap \"Recarga de Cartão\"");
                phone.Run("tap \"Meus Cartões\"");
                phone.Run("wait 1");
                Assert.Contains(cartao.NumeroSerieCartao, phone.Screen());
                Assert.Contains("Escola", phone.Screen());
            }
        }

        [Fact]
        public void AnEmptyNicknameIsRefusedWithTheAppsMessage()
        {
            var (email, _, _) = NovoUsuario(comCartao: true);
            using (var phone = MeusCartoes(email))
            {
                phone.Run("tap Renomear");
                // "type 4" with no text leaves the nickname field empty.
                phone.Run("type 4");
                phone.Run("tap Confirmar");
                Assert.Contains("Informe o nome do cartão", phone.Screen());
            }
        }

        [Fact]
        public void RemovingACardAsksFirstThenDropsItFromTheList()
        {
            var (email, usuario, cartao) = NovoUsuario(comCartao: true);
            using (var phone = MeusCartoes(email))
            {
                // Removed meanwhile elsewhere: the refusal is shown and the screen freed.
                lock (Store.Gate) usuario.cartoes.Clear();
                // The card is already off the account when the request is sent, so the backend
                // answers Não Encontrado.
                phone.Run("tap Remover");
                phone.Run("sim");
                Assert.Contains("Não Encontrado.", phone.Screen());
                phone.Run("ok");
                Assert.DoesNotContain("-- loading:", phone.Screen());
                // Put back so that the second removal reaches the backend with the card present.
                lock (Store.Gate) usuario.cartoes.Add(cartao.NumeroSerieCartao);

                phone.Run("tap Remover");
                // The app asks first, naming the card's serial.
                Assert.Contains($"Você quer desassociar o cartão {cartao.NumeroSerieCartao}?", phone.Screen());
                phone.Run("sim");
                Assert.Contains("foi desassociado da sua conta", phone.Screen());
                phone.Run("ok");
                phone.Run("wait 1");
                Assert.DoesNotContain(cartao.NumeroSerieCartao, phone.Screen());
                // After the removal the account list is empty again.
                Assert.Empty(usuario.cartoes);
            }
        }

        [Fact]
        public void WithTheFrequentListMyCardsKeepTheHoldersStudentCardAndOneWithoutARecordStaysListed()
        {
            // The holder's student card (with a "Comum" area too), found by the CPF only: not on the account.
            var (email, usuario, _) = NovoUsuario(comCartao: true);
            var estudante = NovoCartao(Store.Current.PortadorDoUsuario(usuario).usuId, 2, "Estudante");
            lock (Store.Gate)
            {
                // The extra Comum area gives the student card two areas. listaFrequentes is
                // switched on for praça 2 and switched off again in finally.
                estudante.Areas.Add(new Area { TipoCartaoId = 1, TipoCartaoDesc = "Comum", Saldo = 1.0, dataAtualizacaoSaldo = DateTime.UtcNow });
                Store.Current.Praca(2).listaFrequentes = true;
            }
            try
            {
                using (var phone = MeusCartoes(email))
                {
                    Assert.Contains(estudante.NumeroSerieCartao, phone.Screen());
                    // The card stays listed after the list is refreshed and after filtering by
                    // Estudante.
                    phone.Run("refresh 5");
                    phone.Run("wait 1");
                    Assert.Contains(estudante.NumeroSerieCartao, phone.Screen());
                    phone.Run("type \"Filtrar por\" Estudante");
                    phone.Run("submit \"Filtrar por\"");
                    Assert.Contains(estudante.NumeroSerieCartao, phone.Screen());

                    // In a re-registration period with no record: one alert, and the list stays.
                    phone.Run("tap 6");
                    phone.Run("wait 1");
                    // One re-registration alert, checked by joining all dialog texts.
                    Assert.Contains("realize o recadastro de benefício", string.Join("\n", phone.DialogTexts));
                    phone.Run("ok");
                    phone.Run("wait 1");
                    // Dismissing it leaves no further dialog, and the app stays on the card list.
                    Assert.Empty(phone.DialogTexts);
                    Assert.Equal("CartoesPage", Pagina(phone));
                }
            }
            finally
            {
                lock (Store.Gate) Store.Current.Praca(2).listaFrequentes = false;
            }
        }

        // ---- usage statement ----

        [Fact]
        public void TheUsageStatementListsTheEventsAndTheOriginFilterNarrowsThem()
        {
            using (var phone = MenuCartoes("maria@exemplo.com.br"))
            {
                // The seeded account's statement holds both usage and top-up events.
                phone.Run("tap \"Extrato do usuário\"");
                phone.Run("wait 1");
                Assert.Equal("ExtratoUsuarioPage", Pagina(phone));
                Assert.Contains("Evento: Utilização", phone.Screen());
                Assert.Contains("Evento: Recarga", phone.Screen());
                Assert.Contains("Área: Comum", phone.Screen());

                phone.Run("tap \"Filtrar por Origem\"");
                // Choosing Recarga as the origin keeps top-ups and hides usage events.
                phone.Run("pick Recarga");
                Assert.Contains("Evento: Recarga", phone.Screen());
                Assert.DoesNotContain("Evento: Utilização", phone.Screen());
            }
        }

        // ---- first copy ----

        [Fact]
        public void APaidFirstCardOpensThePaymentPageWithItsOrderAndAmount()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                // For a user without cards, item 1 in the picker is Comum. It is priced, so the
                // confirmation warns of the payment page.
                phone.Run("pick 1");
                Assert.Contains("Você será redirecionado para a tela de pagamento", phone.Screen());
                phone.Run("sim");
                Assert.Equal("PrimeiraViaCartaoPage", Pagina(phone));
                Assert.Contains("R$ 30,00", phone.Screen());
                // Pagar with no payment method selected is refused with a prompt.
                phone.Run("tap Pagar");
                Assert.Contains("Selecione a forma de pagamento.", phone.Screen());
                phone.Run("ok");
                phone.Run("pick Selecione PIX");
                phone.Run("tap Pagar");
                Assert.Equal("CobrancaPixPage", Pagina(phone));

                // The one order for this user has type primeiraViaComRecarga, waits for payment
                // and is worth 30.0. Its charge is found by the order id as orderCode and carries
                // the same 30.0.
                var pedido = Store.Current.PedidosRecarga.Single(p => p.usuarioSistemaId == usuario.id);
                Assert.Equal("primeiraViaComRecarga", pedido.tipoPedido);
                Assert.Equal("aguardandoPagamento", pedido.status);
                Assert.Equal(30.0, pedido.Valor);
                var cobranca = Store.Current.Cobrancas.Single(c => c.orderCode == pedido.PedidoId.ToString());
                Assert.Equal(30.0, cobranca.amount);
            }
        }

        [Fact]
        public void AnotherFirstCardOfATypeThatAllowsItGoesToPaymentToo()
        {
            // A holder of a card of another type may ask for a "Comum" first card again.
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            // A Vale-Transporte card (type 3) of this holder is put on the account, so the user
            // now holds a card and gets the "again" list.
            var vt = NovoCartao(Store.Current.PortadorDoUsuario(usuario).usuId, 3, "Vale-Transporte");
            lock (Store.Gate) { usuario.cartoes.Add(vt.NumeroSerieCartao); }
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                // Only the types that allow another first card appear, so Estudante is absent.
                Assert.DoesNotContain("Estudante", phone.Screen());
                phone.Run("pick 1");
                phone.Run("sim");
                Assert.Equal("PrimeiraViaCartaoPage", Pagina(phone));
                // The same 30,00 price as the first card of a user with no cards.
                Assert.Contains("R$ 30,00", phone.Screen());
            }
        }

        [Fact]
        public void BackFromAnotherFirstCardsPaymentReturnsToTheCardMenu()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            var vt = NovoCartao(Store.Current.PortadorDoUsuario(usuario).usuId, 3, "Vale-Transporte");
            lock (Store.Gate) { usuario.cartoes.Add(vt.NumeroSerieCartao); }
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                phone.Run("pick 1");
                phone.Run("sim");
                Assert.Equal("PrimeiraViaCartaoPage", Pagina(phone));
                // The menu reappearing clears the picker the card type was chosen from.
                var saida = phone.Run("back");
                saida += phone.Run("wait 1");
                Assert.Equal("MenuCartaoPage", Pagina(phone));
                // Going back must not print an unhandled exception.
                Assert.DoesNotContain("unhandled exception", saida);
            }
        }

        [Fact]
        public void BackOnTheFirstCardPaymentPageReturnsToTheCardMenu()
        {
            var (email, _, _) = NovoUsuario(comCartao: false);
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                phone.Run("pick 1");
                phone.Run("sim");
                Assert.Equal("PrimeiraViaCartaoPage", Pagina(phone));
                // Without other cards, going back also lands on the menu.
                phone.Run("back");
                phone.Run("wait 1");
                Assert.Equal("MenuCartaoPage", Pagina(phone));
            }
        }

        [Fact]
        public void AFirstCardOfATypeInAReRegistrationPeriodGoesToTheRegistrationData()
        {
            var (email, _, _) = NovoUsuario(comCartao: false);
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                // Estudante, second in the list, is in a re-registration period, so the app asks
                // for registration data instead of payment.
                phone.Run("pick 2");
                phone.Run("wait 1");
                Assert.Equal("DadosCadastraisPage", Pagina(phone));
            }
        }

        [Fact]
        public void AFirstCardTypeIsReadByItsWholeNameAndOneWithoutItsOrganizationStops()
        {
            // Listed before "Estudante", a type whose name holds it, awaiting approval with no organization.
            var noturno = new System.Text.Json.Nodes.JsonObject
            {
                ["id"] = "4", ["nome"] = "Estudante Noturno", ["flagVerificaAprovacao"] = "1", ["permitePrimeiraViaNovamente"] = 0,
                ["selecionaEscola"] = "0", ["valorOrganizacao"] = "0", ["verificarControleVisual"] = "0",
            };
            // The type's name holds "Estudante", and it needs approval (flagVerificaAprovacao "1")
            // with valorOrganizacao "0".
            var (email, _, _) = NovoUsuario(comCartao: false);
            // Inserted at index 1, after Comum, so it becomes item 2 in the picker and Estudante
            // moves to 3.
            lock (Store.Gate) Store.Current.Praca(2).cartoesPrimeiraVia.Insert(1, noturno);
            try
            {
                using (var phone = MenuCartoes(email))
                {
                    phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                    // Picking 2 chooses the Noturno type, whose organization fails to load. After
                    // ok, no loading marker is left on screen.
                    phone.Run("pick 2");
                    Assert.Contains("Não foi possivel carregar a organização parametrizada", string.Join("\n", phone.DialogTexts));
                    phone.Run("ok");
                    Assert.DoesNotContain("-- loading:", phone.Screen());

                    phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                    // Estudante, now item 3, still goes to the registration data, so it is not
                    // confused with the type whose name contains it.
                    phone.Run("pick 3");
                    phone.Run("wait 1");
                    Assert.Equal("DadosCadastraisPage", Pagina(phone));
                }
            }
            finally
            {
                // Removed in finally so other tests see the usual list.
                lock (Store.Gate) Store.Current.Praca(2).cartoesPrimeiraVia.Remove(noturno);
            }
        }

        // ---- pickup photo (after a free first copy of a type that asks for it: praça 1's) ----

        [Fact]
        public void AFreeFirstCardAsksForThePickupPhotoAndSavesIt()
        {
            // A praça 1 user with no card, where first copies are free.
            var (email, usuario, _) = NovoUsuario(comCartao: false, praca: 1);
            // The file name carries the user id, so each user gets its own file.
            var foto = Path.Combine(Path.GetTempPath(), $"cartoes-foto-{usuario.id}.jpg");
            // Writes the given bytes to that file, which the photo picker is answered with below.
            File.WriteAllBytes(foto, Convert.FromBase64String("/9j/4AAQSkZJRgABAQEASABIAAD/2wBDAP//////////////////////////////////////////////////////////////////////////////////////wgALCAABAAEBAREA/8QAFBABAAAAAAAAAAAAAAAAAAAAAP/aAAgBAQABPxA="));
            using (var phone = MenuCartoes(email, barcas: true))
            {
                phone.Run("tap \"Solicitação de 1ª Via de Cartão\"");
                phone.Run("pick 1");
                // On praça 1, item 1 is Barcas Comum, and the free request asks only for a yes or
                // no.
                Assert.Contains("Tem certeza que você deseja solicitar um novo cartão Barcas Comum ?", phone.Screen());
                phone.Run("sim");
                // This type needs a photo, so the app asks for one and opens FotoPage.
                Assert.Contains("Para o cartão selecionado é necessário anexar uma foto.", phone.Screen());
                phone.Run("ok");
                Assert.Equal("FotoPage", Pagina(phone));

                var pedido = Store.Current.PedidosRecarga.Single(p => p.usuarioSistemaId == usuario.id);
                // The order is already stored and waits for service, with no payment step.
                Assert.Equal("aguardandoAtendimento", pedido.status);

                phone.Run("tap \"Escolher Foto\"");
                // The picker is answered with the temp file's path.
                phone.Run($"answer {foto}");
                phone.Run("tap \"AVANÇAR >\"");
                // With the photo saved, the pickup address.
                Assert.Contains("Dirija - se a ao posto de atendimento para retirar seu cartão. Praça Quinze de Novembro, 1", phone.Screen());
                // The holder's record now holds a photo.
                Assert.False(string.IsNullOrEmpty(Store.Current.PortadorDoUsuario(usuario).foto));
            }
        }

        // ---- second copy ----

        [Fact]
        public void ASecondCopyShowsItsFeeAndOpensPaymentForTheChosenCard()
        {
            var (email, usuario, cartao) = NovoUsuario(comCartao: true);
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitação de 2ª Via de Cartão\"");
                // Loss as the reason; on praça 2 it leads to payment.
                phone.Run("pick 1-Perda");
                Assert.Contains("Após selecionar o cartão, você será redirecionado para a tela de pagamento.", phone.Screen());
                phone.Run("sim");
                // The card is chosen by tapping its serial, and the choice is then confirmed.
                phone.Run($"tap {cartao.NumeroSerieCartao}");
                phone.Run("sim");
                Assert.Equal("SegundaViaCartaoPage", Pagina(phone));
                // The fee line shows 1,50, and R$ 26,50 is the amount the Pix charge is created
                // with below.
                Assert.Contains("(+) Taxa administrativa: R$ 1,50", phone.Screen());
                Assert.Contains("R$ 26,50", phone.Screen());
                phone.Run("pick Selecione PIX");
                phone.Run("tap Pagar");
                Assert.Equal("CobrancaPixPage", Pagina(phone));

                var pedido = Store.Current.PedidosRecarga.Single(p => p.usuarioSistemaId == usuario.id);
                Assert.Equal("segundaVia", pedido.tipoPedido);
                // The order's first item names the chosen card.
                Assert.Equal(cartao.NumeroSerieCartao, pedido.Itens[0].NumeroSerieCartao);
                var cobranca = Store.Current.Cobrancas.Single(c => c.orderCode == pedido.PedidoId.ToString());
                Assert.Equal(26.5, cobranca.amount);
                // The Pix charge carries the second copy's order type.
                Assert.Equal(Store.Current.Codes.TipoPedidoMelnoza["segundaVia"], cobranca.orderType);

                // Once paid, the pickup address the order came back with.
                lock (Store.Gate) { Store.Current.MarcarCobrancaPaga(cobranca.id); }
                // With the charge marked paid in the store, Verificar pagamento gets the order
                // back with its pickup address, which is shown in a dialog.
                phone.Run("tap \"Verificar pagamento\"");
                Assert.Contains("retirar seu cartão. Avenida Visconde do Rio Branco, 500, Centro", string.Join("\n", phone.DialogTexts));
            }
        }

        [Fact]
        public void AFreeSecondCopyIsOrderedForTheChosenCard()
        {
            var (email, usuario, cartao) = NovoUsuario(comCartao: true, praca: 1);
            using (var phone = MenuCartoes(email, barcas: true))
            {
                phone.Run("tap \"Solicitação de 2ª Via de Cartão\"");
                // Damage as the reason on praça 1 gives a plain confirmation and no payment.
                phone.Run("pick 3-Dano");
                Assert.Contains("Tem certeza que deseja continuar?", phone.Screen());
                phone.Run("sim");
                phone.Run($"tap {cartao.NumeroSerieCartao}");
                phone.Run("sim");
                // The pickup message comes straight after confirming the card.
                Assert.Contains("Dirija - se a ao posto de atendimento para retirar seu cartão", phone.Screen());
                var pedido = Store.Current.PedidosRecarga.Single(p => p.usuarioSistemaId == usuario.id);
                Assert.Equal(cartao.NumeroSerieCartao, pedido.Itens[0].NumeroSerieCartao);
            }
        }

        // ---- block ----

        [Fact]
        public void AFreeBlockBlocksTheChosenCard()
        {
            var (email, _, cartao) = NovoUsuario(comCartao: true, praca: 1);
            using (var phone = MenuCartoes(email, barcas: true))
            {
                phone.Run("tap \"Bloqueio de cartão\"");
                // Theft as the reason on praça 1, where blocking is free.
                phone.Run("pick 2-Roubo/Furto");
                Assert.Contains("Tem certeza que deseja continuar com o bloqueio de cartão?", phone.Screen());
                phone.Run("sim");
                // A search sent before anything is typed keeps the card.
                phone.Run("submit \"Filtrar por\"");
                Assert.DoesNotContain("-- loading:", phone.Screen());
                // The card list's only item.
                phone.Run("tap 3");
                // The confirmation names the card by its CartaoId, not by its serial.
                Assert.Contains($"bloquear o cartão {cartao.CartaoId} selecionado?", phone.Screen());
                phone.Run("sim");
                Assert.Contains("Sucesso!", phone.Screen());
                phone.Run("ok");
                // The card's status in the store is now "D".
                Assert.Equal("D", cartao.Status);
            }
        }

        [Fact]
        public void BlockingACardAlreadyBlockedShowsTheRefusal()
        {
            var (email, _, cartao) = NovoUsuario(comCartao: true, praca: 1);
            // The card is already "D" before the app opens.
            lock (Store.Gate) { cartao.Status = "D"; }
            using (var phone = MenuCartoes(email, barcas: true))
            {
                phone.Run("tap \"Bloqueio de cartão\"");
                phone.Run("pick 2-Roubo/Furto");
                phone.Run("sim");
                phone.Run("tap 3");
                phone.Run("sim");
                // The backend refuses the block, and no success message appears.
                Assert.Contains("Este cartão já está bloqueado.", phone.Screen());
                Assert.DoesNotContain("Sucesso!", phone.Screen());
            }
        }

        [Fact]
        public void ABlockWithAFeeGoesToThePaymentChoiceWithItsAmount()
        {
            var (email, usuario, cartao) = NovoUsuario(comCartao: true);
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Bloqueio de cartão\"");
                // Loss as the reason on praça 2, where the block is priced.
                phone.Run("pick 1-Perda");
                Assert.Contains("Você será redirecionado para a tela de pagamento.", phone.Screen());
                phone.Run("sim");
                phone.Run("tap 3");
                phone.Run("sim");
                Assert.Equal("PagarBloqueioViaCartaoPage", Pagina(phone));
                // The block costs R$ 8,00, shown on the choice page and again on the card form.
                Assert.Contains("R$ 8,00", phone.Screen());
                phone.Run("pick Selecione 1");
                phone.Run("tap Pagar");
                Assert.Equal("CartaoCreditoPage", Pagina(phone));
                Assert.Contains("PAGAR R$ 8,00", phone.Screen());
                var pedido = Store.Current.PedidosRecarga.Single(p => p.usuarioSistemaId == usuario.id);
                // A bloqueio order is stored, waiting for payment.
                Assert.Equal("bloqueio", pedido.tipoPedido);
                Assert.Equal("aguardandoPagamento", pedido.status);

                // Asked again while that block awaits payment.
                phone.Run("back");
                // Back on the choice page, asking again is refused while that order awaits
                // payment.
                phone.Run("tap Pagar");
                Assert.Contains("Já existe um pedido aguardando pagamento.", phone.Screen());
            }
        }

        // ---- card requests ----

        [Fact]
        public void CardRequestsListTheOrdersAndAFirstCopyOpensItsStatus()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            var s = Store.Current;
            long item;
            int pedidoId;
            // Both ids are taken under the lock and kept for the tap below.
            lock (Store.Gate)
            {
                var portador = s.PortadorDoUsuario(usuario);
                item = s.NextId();
                pedidoId = s.NextId();
                // A free first-copy order with one item for this user's holder.
                s.PedidosRecarga.Add(new PedidoRecarga
                {
                    PedidoId = pedidoId, pracaId = 2, usuarioSistemaId = usuario.id, tipoPedido = "primeiraVia", status = "aguardandoAtendimento",
                    DataPedido = DateTime.UtcNow, Valor = 0, Itens = { new ItemPedido { idItem = item, usuId = portador.usuId, tipoCartao = 2, orgId = 20710 } },
                });
                // The re-registration record points at the order's item through itemPedido. The
                // last test places the same kind of order without such a record and gets a message
                // instead of the status page.
                s.Recadastramentos.Add(new Recadastramento
                {
                    id = s.NextId(), pracaId = 2, idUsuario = portador.usuId, itemPedido = item, idPeriodo = 31, idOrganizacao = 20710,
                    statusRecad = "EM_ANALISE", criado = DateTime.UtcNow,
                });
            }
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitações de Cartão\"");
                phone.Run("wait 1");
                Assert.Equal("SolicitacoesUsuarioPage", Pagina(phone));
                // The order is found on the list by its number.
                phone.Run($"tap \"Número do Pedido: {pedidoId}\"");
                phone.Run("wait 1");
                Assert.Equal("StatusPrimeiraViaPage", Pagina(phone));
            }
        }

        [Fact]
        public void AnOrderPlacedMeanwhileAppearsWhenTheRequestsArePulled()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            using (var phone = MenuCartoes(email))
            {
                // The request list is already open before the order is added.
                phone.Run("tap \"Solicitações de Cartão\"");
                phone.Run("wait 1");
                int pedidoId;
                lock (Store.Gate)
                {
                    var s = Store.Current;
                    pedidoId = s.NextId();
                    // Added while the list is on screen, so only reloading it can show the order.
                    s.PedidosRecarga.Add(new PedidoRecarga
                    {
                        PedidoId = pedidoId, pracaId = 2, usuarioSistemaId = usuario.id, tipoPedido = "segundaVia", status = "aguardandoAtendimento",
                        DataPedido = DateTime.UtcNow, Itens = { new ItemPedido { idItem = s.NextId(), usuId = s.PortadorDoUsuario(usuario).usuId, tipoCartao = 1 } },
                    });
                }
                // Reloading the list brings the new order in.
                phone.Run("refresh 7");
                phone.Run("wait 1");
                Assert.Contains($"Número do Pedido: {pedidoId}", phone.Screen());
            }
        }

        [Fact]
        public void AFirstCopyWithoutABenefitRecordSaysSo()
        {
            var (email, usuario, _) = NovoUsuario(comCartao: false);
            var s = Store.Current;
            int pedidoId;
            lock (Store.Gate)
            {
                pedidoId = s.NextId();
                // The same kind of first-copy order as in the request-list test, but with no
                // re-registration record for its item.
                s.PedidosRecarga.Add(new PedidoRecarga
                {
                    PedidoId = pedidoId, pracaId = 2, usuarioSistemaId = usuario.id, tipoPedido = "primeiraVia", status = "aguardandoAtendimento",
                    DataPedido = DateTime.UtcNow, Itens = { new ItemPedido { idItem = s.NextId(), usuId = s.PortadorDoUsuario(usuario).usuId, tipoCartao = 1 } },
                });
            }
            using (var phone = MenuCartoes(email))
            {
                phone.Run("tap \"Solicitações de Cartão\"");
                phone.Run("wait 1");
                phone.Run($"tap \"Número do Pedido: {pedidoId}\"");
                // Opening it shows the no-record message instead of the status page.
                Assert.Contains("Não possui cadastro de benefício para essa solicitação de primeira via.", phone.Screen());
            }
        }
    }
}
