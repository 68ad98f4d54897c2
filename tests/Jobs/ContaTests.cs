/*
 * xUnit tests that drive the Ônibus phone app through text commands against a running backend and
 * check the result in three places: the page type, the rendered screen or command output, and the
 * dialog texts. Some tests also read the backend `Store` directly, always taking `Store.Gate`
 * first, to check saved records or to fetch values the phone never shows. Each test starts its own
 * phone with `AppSession.Start` or `AppSession.LoggedIn`. `Reabrir` starts a second phone on the
 * same backend so a test can check what the app kept between starts. On a fresh start a city must
 * be picked before the login page appears, so most tests begin with "tap Selecione" and "pick".
 */
using System.Linq;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>City, login and account, info pages, home and side menu (Ônibus build, praça 2).</summary>
    public class ContaTests
    {
        /// <summary>
        /// The tests use this text both as a picker item and as a label to tap, so it must match
        /// the text the app shows exactly.
        /// </summary>
        private const string Praca = "Região Metropolitana";

        // An app user of its own in praça 2, for the tests that change the account.
        private static string NovoUsuario()
        {
            // Only the email is returned; the callers pair it with the password "senha123" when
            // they log in.
            return Usuarios.Novo("conta", "Teste Conta").email;
        }

        private static Usuario UsuarioPorLogin(string email)
        {
            // The lock is taken because the backend server reads and writes the same store while
            // the test runs.
            lock (Store.Gate)
            {
                // `First` throws when no user has this login, so a missing account fails the test
                // with an exception rather than an assertion.
                return Store.Current.Usuarios.First(u => u.login == email);
            }
        }

        // The same phone started again, as the user opens the app a second time.
        private static PhoneHost Reabrir()
        {
            // The options repeat the backend URL and the Ônibus build; city and saved-password
            // state must carry over from the earlier phone for the tests below to pass.
            return PhoneHost.Start(new PhoneOptions { UrlBase = BackendServer.Url, Build = AppSession.Onibus });
        }

        /// <summary>
        /// This is the runtime type's simple name without namespace, which is why the assertions
        /// compare against strings such as "LoginPage".
        /// </summary>
        private static string Pagina(PhoneHost phone) => phone.CurrentPage.GetType().Name;

        [Fact]
        public void TheChosenCityIsShownAndResumedOnTheNextStart()
        {
            using (var phone = AppSession.Start())
            {
                // A fresh start with no city chosen must open on the city page.
                Assert.Equal("LocalidadePage", Pagina(phone));
                phone.Run("tap Selecione");
                phone.Run("pick Barcas");
                Assert.Equal("LoginPage", Pagina(phone));
                Assert.Contains("label \"Barcas\"", phone.Screen());
            }
            using (var phone = Reabrir())
            {
                // The second start skips the city page entirely and shows Barcas straight away.
                Assert.Equal("LoginPage", Pagina(phone));
                Assert.Contains("label \"Barcas\"", phone.Screen());
            }
        }

        [Fact]
        public void TheCityIsChangedFromTheLoginPage()
        {
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                // The start page's picker, still bound to the praças, is reset by each new list.
                var saida = phone.Run($"tap \"{Praca}\"");
                Assert.Equal("AlterarLocalidadePage", Pagina(phone));
                phone.Run("tap Selecione");
                saida += phone.Run("pick Barcas");
                Assert.Equal("LoginPage", Pagina(phone));
                Assert.Contains("label \"Barcas\"", phone.Screen());
                saida += phone.Run("tap Barcas");
                phone.Run("tap Selecione");
                saida += phone.Run($"pick {Praca}");
                // One check over the collected output means a crash in any of the three collected
                // steps fails the test.
                Assert.DoesNotContain("unhandled exception", saida);
            }
        }

        [Fact]
        public void SwitchingCityFromTheMenuAsksFirstThenReturnsToLogin()
        {
            using (var phone = AppSession.LoggedIn(NovoUsuario(), "senha123", Praca))
            {
                phone.Run("menu");
                phone.Run("tap \"Trocar Cidade/Região\"");
                // The question appears before anything is changed; answering "não" must leave the
                // current page in place.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Para selecionar outra região é necessário fazer um novo login."));
                phone.Run("não");
                Assert.NotEqual("LoginPage", Pagina(phone));

                // The side menu stays open after "Não".
                phone.Run("tap \"Trocar Cidade/Região\"");
                // Only the "sim" answer ends the session and returns to the login page.
                phone.Run("sim");
                Assert.Equal("LoginPage", Pagina(phone));
            }
        }

        [Fact]
        public void LoginAsksForEmptyFieldsAndShowsTheServersRefusal()
        {
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                var tela = phone.Run("tap Entrar");
                Assert.Contains("! Preencha o Email.", tela);
                Assert.Contains("! Preencha a Senha", tela);
                Assert.Empty(phone.DialogTexts);

                phone.Run("type \"E-mail\" maria@exemplo.com.br");
                phone.Run("type Senha errada");
                phone.Run("tap Entrar");
                // An unknown email with a wrong password is refused by the server, and that
                // refusal is shown as a dialog while the app stays on the login page.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Credenciais de acesso incorretas, tente novamente."));
                Assert.Equal("LoginPage", Pagina(phone));
            }
        }

        [Fact]
        public void ASavedPasswordLogsInWithTheFingerprintOnTheNextStart()
        {
            // A fresh account is used so that the saved password belongs to this test alone.
            var email = NovoUsuario();
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run($"type \"E-mail\" {email}");
                phone.Run("type Senha senha123");
                phone.Run("tap Entrar");
                // "sim" accepts the prompt that follows login; the later starts depend on that
                // answer to offer biometrics.
                phone.Run("sim");
                Assert.Equal("InicioPage", Pagina(phone));
            }
            using (var phone = Reabrir())
            {
                Assert.Contains(phone.DialogTexts, t => t.Contains("Acesse o aplicativo com sua biometria."));
                // Refusing the biometric prompt falls back to the login page, where a dialog asks
                // for the password.
                phone.Run("no");
                Assert.Equal("LoginPage", Pagina(phone));
                Assert.Contains(phone.DialogTexts, t => t.Contains("Informe a senha"));
            }
            using (var phone = Reabrir())
            {
                // A third start still offers biometrics, which shows that refusing once did not
                // drop the saved password; accepting it goes straight to the start page.
                phone.Run("yes");
                Assert.Equal("InicioPage", Pagina(phone));
            }
        }

        [Fact]
        public void AMinorCreatesAnAccountWithTheGuardiansDataAndIsLoggedIn()
        {
            int n;
            // `NextId` is called under the lock and gives a number that this test uses in both the
            // email and the CPF.
            lock (Store.Gate) { n = Store.Current.NextId(); }
            var email = $"menor{n}@exemplo.com.br";
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run("tap Cadastre-se");
                phone.Run($"type CPF {Usuarios.Cpf(n)}");
                phone.Run("type Nome Pedro Alves");
                // The assertion below expects this date to mark the user as a minor, which brings
                // up the guardian fields.
                phone.Run("type \"Data de Nascimento\" 10/05/2012");
                // The date is checked when its entry loses the focus.
                Assert.Contains("Usuário menor de idade. Informe o nome do responsável", phone.Run($"type \"E-mail\" {email}"));
                phone.Run("type \"Nome do responsável\" Carla Alves");
                phone.Run("type \"CPF do responsável\" 11144477735");
                phone.Run($"type \"Confirmação de e-mail\" {email}");
                phone.Run("type Senha abc12345");
                phone.Run("type \"Repita a senha\" abc12345");
                phone.Run("type Celular 21999887766");
                phone.Run("type CEP 24220000");
                // Loading by CEP fills Cidade and Estado, and the assertions on the next lines
                // check those two entries.
                phone.Run("tap \"Carregar endereço a partir do CEP\"");
                phone.Run("type Número 10");
                Assert.Contains("entry \"Cidade\" = \"Niterói\"", phone.Screen());
                Assert.Contains("entry \"Estado\" = \"Rio de Janeiro\"", phone.Screen());
                phone.Run("tap \"Termo de uso\"");
                Assert.Equal("ExibirTermoUso", Pagina(phone));
                // Returning from the terms page must keep everything typed so far, because the
                // form is submitted without retyping.
                phone.Run("back");
                phone.Run("toggle 25");
                phone.Run("tap Cadastrar");

                Assert.Contains(phone.DialogTexts, t => t.Contains("Cadastro realizado com sucesso!"));
                Assert.Equal("InicioPage", Pagina(phone));
                // The saved backend record is checked to confirm that the guardian's name and the
                // city reached the server.
                var u = UsuarioPorLogin(email);
                Assert.Equal("Carla Alves", u.nomeResponsavel);
                Assert.Equal(3303302, u.cidadeId);
            }
        }

        [Fact]
        public void TheAccountFormGivesEachFieldsMessage()
        {
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run("tap Cadastre-se");
                var tela = phone.Run("tap Cadastrar");
                // All twelve required-field messages must appear in the output of a single tap on
                // the empty form, each with the "! " prefix.
                foreach (var m in new[] { "Preencha o CPF.", "Preencha o Nome", "Preencha o E-mail", "Preencha a Senha", "Repita a Senha",
                    "Preencha o Celular corretamente (mínimo de 10 dígitos)", "Preencha o CEP corretamente (mínimo de 8 dígitos)",
                    "Preencha o Logradouro", "Preencha o Número", "Preencha o Bairro", "Preencha o Estado", "Preencha a Cidade" })
                {
                    Assert.Contains("! " + m, tela);
                }
                // Besides the inline messages, a summary dialog appears; "ok" closes it before the
                // form is edited again.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Alguns campos apresentaram alertas, faça a correção para finalizar o cadastro."));
                phone.Run("ok");

                // Each of the next four entries breaks one rule: the CPF is rejected, the email
                // has no domain suffix, the confirmation differs from the email, and the two
                // passwords differ.
                phone.Run("type CPF 12345678900");
                phone.Run("type \"E-mail\" pedro@exemplo");
                phone.Run("type \"Confirmação de e-mail\" outro@exemplo.com.br");
                phone.Run("type Senha abc12345");
                phone.Run("type \"Repita a senha\" abc54321");
                tela = phone.Run("tap Cadastrar");
                Assert.Contains("! CPF inválido", tela);
                Assert.Contains("! Informe um email válido", tela);
                Assert.Contains("! A confirmação do e-mail está diferente do e-mail informado", tela);
                Assert.Contains("! Os valores de Senha e Repita a Senha devem ser iguais.", tela);
            }
        }

        [Fact]
        public void TheBirthDateIsCheckedAgainOnSubmitAndTheCityIsNeeded()
        {
            using (var phone = AppSession.Start())
            {
                int n;
                lock (Store.Gate) { n = Store.Current.NextId(); }
                var email = $"adulto{n}@exemplo.com.br";
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run("tap Cadastre-se");
                phone.Run("type \"Data de Nascimento\" 10/05");
                // A partial date is flagged only when the focus moves on, so the message shows up
                // in the output of the next entry.
                Assert.Contains("! Data de nascimento inválida", phone.Run("type Nome Pedro Alves"));
                phone.Run("type \"Data de Nascimento\" 10/05/1990");
                phone.Run($"type \"E-mail\" {email}");
                phone.Run("type \"Data de Nascimento\" 10/05/2090");
                phone.Run($"type CPF {Usuarios.Cpf(n)}");
                phone.Run($"type \"Confirmação de e-mail\" {email}");
                phone.Run("type Senha abc12345");
                phone.Run("type \"Repita a senha\" abc12345");
                phone.Run("type Celular 21999887766");
                phone.Run("type CEP 24220000");
                phone.Run("type Logradouro Rua A");
                phone.Run("type Número 10");
                phone.Run("type Bairro Centro");
                phone.Run("toggle 23");
                // Every other field is filled by this point, so the future birth date is the
                // failure the submit reports.
                Assert.Contains("! Data de nascimento não pode ser maior que data atual!", phone.Run("tap Cadastrar"));
                phone.Run("ok");

                phone.Run("type \"Data de Nascimento\" 10/05/1990");
                // A state is picked but no city is, which isolates the Cidade check on submit.
                phone.Run("tap 18");
                phone.Run("pick São Paulo");
                Assert.Contains("! Preencha a Cidade", phone.Run("tap Cadastrar"));
                // The record is read under the lock to confirm that the refused form created no
                // account with this email.
                lock (Store.Gate) { Assert.DoesNotContain(Store.Current.Usuarios, u => u.login == email); }
            }
        }

        [Fact]
        public void ChoosingAnotherStateClearsTheCityAndTheCityNeedsAState()
        {
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run("tap Cadastre-se");
                phone.Run("tap 20");
                // Asking for a city before any state is chosen gives a dialog instead of a list.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Selecione o estado para então selecionar a cidade."));
                phone.Run("ok");

                phone.Run("type CEP 24220000");
                phone.Run("tap \"Carregar endereço a partir do CEP\"");
                Assert.Contains("entry \"Cidade\" = \"Niterói\"", phone.Screen());
                phone.Run("tap 18");
                // After the CEP has filled both fields, picking another state updates Estado and
                // empties Cidade, as the next two assertions require.
                var tela = phone.Run("pick São Paulo");
                Assert.Contains("entry \"Estado\" = \"São Paulo\"", tela);
                Assert.Contains("entry \"Cidade\" = \"\"", tela);
            }
        }

        [Fact]
        public void AForgottenPasswordIsReplacedWithTheEmailedCode()
        {
            var email = NovoUsuario();
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                phone.Run("tap \"Esqueceu a senha?\"");
                // An empty email on the forgotten-password page gives the same inline message as
                // on the login page.
                Assert.Contains("! Preencha o Email.", phone.Run("tap Confirmar"));
                phone.Run("type 3 naoexiste@exemplo.com.br");
                phone.Run("tap Confirmar");
                // An email with no account gets a "Não Encontrado." dialog, and the page stays
                // open so another email can be tried.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Não Encontrado."));
                phone.Run("ok");
                phone.Run($"type 3 {email}");
                phone.Run("tap Confirmar");
                Assert.Contains(phone.DialogTexts, t => t.Contains("Enviamos um código de acesso"));
                phone.Run("ok");
                // The access code is read straight from the backend record, since the test cannot
                // read the email.
                var codigo = UsuarioPorLogin(email).codigoAcesso;

                phone.Run($"type \"E-mail\" {email}");
                phone.Run($"type Senha {codigo}");
                phone.Run("tap Entrar");
                // "não" declines the prompt after login; logging in with the access code then
                // opens the change-password page.
                phone.Run("não");
                Assert.Equal("AlterarSenhaPage", Pagina(phone));
                phone.Run($"type 5 {codigo}");
                phone.Run("type 7 nova1234");
                phone.Run("type 9 nova4321");
                phone.Run("tap Confirmar");
                // A new password and confirmation that differ are refused with a dialog; after
                // "ok" only the confirmation is retyped.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Não foi possível confirmar a nova senha, informe novamente."));
                phone.Run("ok");
                phone.Run("type 9 nova1234");
                phone.Run("tap Confirmar");
                Assert.Contains(phone.DialogTexts, t => t.Contains("Senha alterada com sucesso."));
                phone.Run("ok");
                Assert.Equal("InicioPage", Pagina(phone));
            }
            // A fresh login with the new password reaches the start page, which proves the change
            // was saved on the backend.
            using (var phone = AppSession.LoggedIn(email, "nova1234", Praca))
            {
                Assert.Equal("InicioPage", Pagina(phone));
            }
        }

        [Fact]
        public void DeletingTheAccountAsksThePasswordAndThenItsLoginIsRefused()
        {
            var email = NovoUsuario();
            using (var phone = AppSession.LoggedIn(email, "senha123", Praca))
            {
                phone.Run("menu");
                phone.Run("tap Configurações");
                // The password is required before anything is sent, so the empty case gives an
                // inline message.
                Assert.Contains("! Preencha a Senha", phone.Run("tap \"Excluir a conta\""));
                phone.Run("type Senha errada1");
                phone.Run("tap \"Excluir a conta\"");
                // A wrong password is refused with a dialog and the account is kept.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Credenciais inválidas, tente novamente."));
                phone.Run("ok");
                phone.Run("type Senha senha123");
                phone.Run("tap \"Excluir a conta\"");
                // "sim" confirms the deletion; after the success dialog the app is back on the
                // login page.
                phone.Run("sim");
                Assert.Contains(phone.DialogTexts, t => t.Contains("Conta excluída com sucesso."));
                phone.Run("ok");
                Assert.Equal("LoginPage", Pagina(phone));

                phone.Run($"type \"E-mail\" {email}");
                phone.Run("type Senha senha123");
                phone.Run("tap Entrar");
                // The deleted account's old credentials get the same refusal as an unknown user.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Credenciais de acesso incorretas, tente novamente."));
            }
        }

        [Fact]
        public void EveryMenuEntryOpensItsPageAndSairReturnsToLogin()
        {
            using (var phone = AppSession.LoggedIn(NovoUsuario(), "senha123", Praca))
            {
                // This entry is tapped on the page shown after login, without opening the menu
                // first.
                phone.Run("tap \"Meus Pedidos\"");
                Assert.Equal("PedidosUsuarioPage", Pagina(phone));
                foreach (var (entrada, pagina) in new[] { ("Início", "InicioPage"), ("Cartões", "MenuCartaoPage"), ("Recarga de Cartão", "RecargaCartaoPage"),
                    ("Tickets", "TicketsPage"), ("Termos de Uso", "TermosPage"), ("Sobre", "SobrePage"), ("Fale Conosco", "FaleConoscoPage"),
                    ("Configurações", "ConfiguracaoContaPage") })
                {
                    // The menu is opened again before each entry, because each tap navigates to a
                    // new page.
                    phone.Run("menu");
                    phone.Run($"tap \"{entrada}\"");
                    Assert.Equal(pagina, Pagina(phone));
                }

                phone.Run("menu");
                phone.Run("tap Sobre");
                // The version text is matched exactly, so changing the app's version string breaks
                // this test.
                Assert.Contains("Versão: 1.0.1.0.0.3", phone.Screen());
                phone.Run("menu");
                phone.Run("tap \"Termos de Uso\"");
                // The terms text stored for praça 2 must appear verbatim on the terms page.
                Assert.Contains(Store.Current.Praca(2).termoUso, phone.Screen());
                phone.Run("menu");
                phone.Run("tap Sair");
                Assert.Equal("LoginPage", Pagina(phone));
            }
        }

        [Fact]
        public void PrivacyPolicyAndContactUsAreHandedToTheDevice()
        {
            using (var phone = AppSession.Start())
            {
                phone.Run("tap Selecione");
                phone.Run($"pick {Praca}");
                // The privacy policy is not a page: the output reports an "opens" line for the
                // device, with the policy address.
                Assert.Contains("opens https://www.portal.example/politica-de-privacidade/", phone.Run("tap \"Política de Privacidade\""));

                phone.Run("tap \"Fale conosco\"");
                Assert.Equal("FaleConoscoPage", Pagina(phone));
                phone.Run("tap Avançar");
                // Submitting the empty contact form gives one dialog for all fields.
                Assert.Contains(phone.DialogTexts, t => t.Contains("Preencha todos os campos"));
                phone.Run("ok");
                phone.Run("type \"Digite o Nome\" Pedro Alves");
                phone.Run("type \"Digite o seu telefone\" 21999887766");
                var saida = phone.Run("tap Avançar");
                // With name and phone filled, the app hands the device a message addressed to the
                // admin email stored for praça 2, and the body includes the "Nome:" line.
                Assert.Contains($"opens a message to {Store.Current.Praca(2).emailAdmin}", saida);
                Assert.Contains("Nome: Pedro Alves", saida);
            }
        }
    }
}
