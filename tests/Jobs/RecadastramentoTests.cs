/*
 * End-to-end tests for student benefit re-registration. Each test drives a scripted phone shell
 * (PhoneHost) with text commands such as tap, wait, type, pick, answer, sim and ok. It checks the
 * rendered screen text, the open dialogs and the current page type against an in-memory backend
 * Store. Helpers seed a user, cards and existing records under Store.Gate, and tests read back
 * what the app saved in the same way. Caminhar walks the wizard in its fixed order and stops at a
 * requested page, so each later step relies on the earlier ones having passed. Tests that change
 * shared seed data, such as the period end or the praça's site flag, restore it in a finally
 * block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>Student benefit re-registration (praça 2, card type 2 "Estudante" in period 31): start
    /// from the card menu or the side menu, status, card choice, personal data, school, selfie,
    /// documents, appointment, review and submit, the external-site popup.</summary>
    public class RecadastramentoTests
    {
        /// <summary>
        /// Region name handed to AppSession.LoggedIn at every login in this class.
        /// </summary>
        private const string Praca = "Região Metropolitana";

        // An app user of its own in praça 2 whose holder has the given cards (type 2 "Estudante" or
        // 1 "Comum"), each in area entity 20710 (the holder's school).
        private static (string Email, Portador Portador, Cartao[] Cartoes) NovoEstudante(params int[] tipos)
        {
            // Each call makes a separate user. The later Recadastramentos.Single lookups by usuId
            // depend on that, since no other record shares the holder.
            var u = Usuarios.Novo("estudante", "Estudante Teste");
            var s = Store.Current;
            // The store is also written by the running backend, because submitted records appear
            // in Store.Current.Recadastramentos. So every seed write here holds Store.Gate.
            lock (Store.Gate)
            {
                // The personal-data tests expect this birth date shown in dd/MM/yyyy form and
                // saved back unchanged. They also expect this phone to survive a failed
                // validation.
                u.dtNascimento = "2006-05-20";
                u.telefone = "(21) 99999-1111";
                u.numero = "10";
                var p = s.PortadorDoUsuario(u);
                p.nomeMae = "Mãe Teste";
                // Gives the holder the same entity id as every seeded card area below, so holder
                // and cards point at one school.
                p.orgId = 20710;
                // ToArray runs the lambda at once, inside the lock. A bare deferred Select would
                // seed cards later, outside the lock, and again on every enumeration.
                var cartoes = tipos.Select(t =>
                {
                    // One NextId value feeds both card ids. For example, cid 42 gives serial
                    // "6000000042" and CartaoId 800042.
                    var cid = s.NextId();
                    var c = new Cartao
                    {
                        NumeroSerieCartao = (6000000000L + cid).ToString(), CartaoId = 800000 + cid, CalId = 2, usuId = p.usuId, pracaId = 2,
                        Areas = { new Area { TipoCartaoId = t, TipoCartaoDesc = t == 2 ? "Estudante" : "Comum", PermiteRecarga = true, EntidadeId = 20710, Saldo = 5.0, Status = "A", TipoArea = 1, dataAtualizacaoSaldo = DateTime.UtcNow } },
                    };
                    // The card goes into the seed and its serial into the user's card list. One
                    // test later moves the card to another holder while the serial stays on this
                    // account.
                    s.Seed.cartoes.Add(c);
                    u.cartoes.Add(c.NumeroSerieCartao);
                    return c;
                }).ToArray();
                // With no types given, as in NovoEstudante(), the holder gets no cards. That is
                // how a second holder's usuId is obtained.
                return (u.email, p, cartoes);
            }
        }

        /// <summary>
        /// Seeds a re-registration for the card in period 31 and entity 20710 with the given
        /// status. Opening the card menu then leads to the status page instead of the personal-data
        /// form, and justificativa is what the status page shows after "Motivo:".
        /// </summary>
        private static Recadastramento NovoRegistro(Portador p, Cartao c, string status, string justificativa = null)
        {
            var s = Store.Current;
            lock (Store.Gate)
            {
                var r = new Recadastramento
                {
                    id = s.NextId(), pracaId = 2, idUsuario = p.usuId, numeroSerieCartao = c.NumeroSerieCartao, idPeriodo = 31, idOrganizacao = 20710,
                    statusRecad = status, justificativa = justificativa, criado = DateTime.UtcNow,
                };
                s.Recadastramentos.Add(r);
                return r;
            }
        }

        /// <summary>
        /// Compares by the runtime type name of the shown page, so assertions use strings like
        /// "DadosCadastraisPage".
        /// </summary>
        private static string Pagina(PhoneHost phone) => phone.CurrentPage.GetType().Name;

        /// <summary>
        /// Joins every open dialog's text with newlines, so one Contains check matches whichever
        /// dialog holds the message.
        /// </summary>
        private static string Alerta(PhoneHost phone) => string.Join("\n", phone.DialogTexts);

        /// <summary>
        /// Writes into one fixed temp folder; CreateDirectory does nothing if it exists. A file
        /// with the same name is overwritten on each call, and the returned path is what an
        /// "answer" command feeds to the file picker.
        /// </summary>
        private static string Arquivo(string nome, byte[] conteudo)
        {
            var pasta = Path.Combine(Path.GetTempPath(), "melnoza-recadastramento-tests");
            Directory.CreateDirectory(pasta);
            var caminho = Path.Combine(pasta, nome);
            File.WriteAllBytes(caminho, conteudo);
            return caminho;
        }

        /// <summary>
        /// These are properties, so each read rewrites the file and returns its path.
        /// </summary>
        private static string Jpg => Arquivo("foto.jpg", Convert.FromHexString("FFD8FFE000104A46494600010100000100010000FFD9"));
        private static string Pdf => Arquivo("matricula.pdf", System.Text.Encoding.ASCII.GetBytes("%PDF-1.4\n%%EOF\n"));

        // The number the shell gives the first element whose line matches.
        private static string Numero(PhoneHost phone, string padrao)
        {
            // Multiline makes ^ and $ match per screen line, and padrao is inserted unescaped, so
            // it is read as regex. For a line "  12. item 2" and padrao "item 2", the result is
            // "12". Only the first match counts, and a miss fails the test with the screen dumped.
            var m = Regex.Match(phone.Screen(), @"^\s*(\d+)\. " + padrao + "$", RegexOptions.Multiline);
            Assert.True(m.Success, "no element " + padrao + " in\n" + phone.Screen());
            return m.Groups[1].Value;
        }

        // The number of the k-th tappable frame of the appointment page (0 place, 1 date, 2 time).
        private static string Quadro(PhoneHost phone, int k)
        {
            // Only lines of the form "N. tappable ExtFrame" count, in screen order; the assertion
            // requires more than k of them.
            var m = Regex.Matches(phone.Screen(), @"^\s*(\d+)\. tappable ExtFrame$", RegexOptions.Multiline);
            Assert.True(m.Count > k, phone.Screen());
            return m[k].Groups[1].Value;
        }

        private static PhoneHost PeloMenuCartoes(string email)
        {
            // Every seeded user logs in with the same password and the Praca region, then opens
            // the card menu's re-registration entry. The waits let the asynchronous page loads
            // finish before the caller reads the screen.
            var phone = AppSession.LoggedIn(email, "senha123", Praca);
            phone.Run("tap Cartões");
            phone.Run("wait 1");
            phone.Run("tap \"Recadastro de Benefício\"");
            phone.Run("wait 2");
            return phone;
        }

        // Walks a one-student-card user from the card menu up to the page of the given step.
        private static PhoneHost Ate(string email, string pagina)
        {
            var phone = PeloMenuCartoes(email);
            // The caller's using block has not received the phone yet, so a failed step must
            // dispose it here. The bare throw keeps the original stack trace.
            try
            {
                Caminhar(phone, pagina);
            }
            catch
            {
                phone.Dispose();
                throw;
            }
            return phone;
        }

        /// <summary>
        /// The state picker's change reaches the page once the data has loaded and may clear the
        /// city (the page's own race); a user would pick it again.
        /// </summary>
        private static void CidadeDeNovo(PhoneHost phone)
        {
            // The lambda returns 0 only to give the call a result. The view model is read on the
            // UI thread because it is the page's binding context.
            phone.OnMainThread(() =>
            {
                var vm = (DadosCadastraisViewModel)phone.CurrentPage.BindingContext;
                // A city already set is left alone. Only an empty one is filled from the seed city
                // whose id is in UsuarioDados.cidade, and First throws if there is none.
                if (string.IsNullOrEmpty(vm.Cidade?.descricao))
                {
                    var cidade = Store.Current.Seed.cidades.First(c => c.id == vm.UsuarioDados.cidade);
                    vm.Cidade = new Melnoza.BrinoTra.Infra.Business.Entities.CidadeDTO { id = cidade.id, descricao = cidade.descricao, estadoId = cidade.estadoId };
                }
                return 0;
            });
        }

        private static void Caminhar(PhoneHost phone, string pagina)
        {
            // Each stage asserts its page and then returns if it is the requested one. A name not
            // matched here walks all the way to ResumoPage and asserts that page.
            Assert.Equal("DadosCadastraisPage", Pagina(phone));
            if (pagina == "DadosCadastraisPage") return;
            phone.Run("wait 1");
            // The city is restored after the wait and before AVANÇAR, so the form validates with a
            // city set.
            CidadeDeNovo(phone);
            phone.Run("tap \"AVANÇAR >\"");
            // AVANÇAR asks for confirmation before saving. "sim" accepts it, and the next page
            // appears only after the wait.
            Assert.True(Alerta(phone).Contains("Seus dados serão atualizados"), phone.Screen());
            phone.Run("sim");
            phone.Run("wait 2");
            Assert.Equal("SelecaoEscolaPage", Pagina(phone));
            if (pagina == "SelecaoEscolaPage") return;
            // The school is picked by the shell number of the line "item 2" in the current list.
            phone.Run("tap " + Numero(phone, @"item 2"));
            phone.Run("tap \"AVANÇAR >\"");
            Assert.Equal("FotoPage", Pagina(phone));
            if (pagina == "FotoPage") return;
            phone.Run("tap \"Tirar Foto\"");
            phone.Run("answer " + Jpg);
            phone.Run("tap \"AVANÇAR >\"");
            phone.Run("wait 1");
            Assert.Equal("AnexarDocumentosPage", Pagina(phone));
            if (pagina == "AnexarDocumentosPage") return;
            // The first "Anexar" gets the pdf through the "Escolher Foto" option. The second match
            // is taken from a fresh screen read, because shell numbers come from whatever is shown
            // after the first attachment.
            phone.Run("tap " + Numero(phone, "button \"Anexar\""));
            phone.Run("pick Escolher Foto");
            phone.Run("answer " + Pdf);
            var anexar = Regex.Matches(phone.Screen(), "^\\s*(\\d+)\\. button \"Anexar\"$", RegexOptions.Multiline)[1].Groups[1].Value;
            phone.Run("tap " + anexar);
            phone.Run("pick Tirar Foto");
            phone.Run("answer " + Jpg);
            phone.Run("tap \"AVANÇAR >\"");
            phone.Run("wait 1");
            Assert.Equal("AgendamentoPage", Pagina(phone));
            // The extra wait comes before the early return, so callers stopping at the appointment
            // page also get it.
            phone.Run("wait 1");
            if (pagina == "AgendamentoPage") return;
            // After place and date, frame 2 opens the time choice and entry "3" is tapped in it.
            EscolherLocalEData(phone);
            phone.Run("tap " + Quadro(phone, 2));
            phone.Run("tap 3");
            phone.Run("tap \"AVANÇAR >\"");
            phone.Run("wait 1");
            Assert.Equal("ResumoPage", Pagina(phone));
        }

        // The first free slot of the service post, in the place and calendar popups.
        private static DateTime EscolherLocalEData(PhoneHost phone)
        {
            DateTime dia;
            lock (Store.Gate)
            {
                // The date is the earliest future start of a post in organization 20800 that still
                // has slots, turned into a local calendar date. It is read under the lock, and Min
                // throws if no such post exists.
                dia = Store.Current.Postos.Where(p => p.organizacaoId == 20800 && p.quantidadeAtendimentos > 0 && p.inicio > DateTime.UtcNow).Min(p => p.inicio).ToLocalTime().Date;
            }
            phone.Run("tap " + Quadro(phone, 0));
            phone.Run("tap 3");
            phone.Run("tap " + Quadro(phone, 1));
            // The calendar is paged forward with ">" until the month header appears in pt-BR form,
            // a lower-case Portuguese month name followed by the year.
            while (!phone.Screen().Contains(dia.ToString("MMMM yyyy", new System.Globalization.CultureInfo("pt-BR"))))
            {
                phone.Run("tap \">\"");
            }
            // Taps the day button of the computed date, then confirms with SELECIONAR. The date is
            // returned so callers can check what the page shows.
            phone.Run("tap " + Numero(phone, $"button \"{dia.Day}\""));
            phone.Run("tap SELECIONAR");
            phone.Run("wait 1");
            return dia;
        }

        // ---- start and routing ----

        [Fact]
        public void TheCardMenuTakesTheHolderOfOneStudentCardToPersonalData()
        {
            // A holder with a single student card skips the card choice. The form shows that
            // card's serial, the seeded birth date reformatted and the mother's name.
            var (email, _, cartoes) = NovoEstudante(2);
            using (var phone = PeloMenuCartoes(email))
            {
                Assert.Equal("DadosCadastraisPage", Pagina(phone));
                var tela = phone.Screen();
                Assert.Contains(cartoes[0].NumeroSerieCartao, tela);
                Assert.Contains("\"Data de nascimento*\" = \"20/05/2006\"", tela);
                Assert.Contains("\"Nome da mãe\" = \"Mãe Teste\"", tela);
            }
        }

        [Fact]
        public void StartIsRefusedWithoutAStudentCardOutsideThePeriodAndForABlockedCard()
        {
            // Only a "Comum" card: no card of a re-registration type.
            var (comum, _, _) = NovoEstudante(1);
            using (var phone = PeloMenuCartoes(comum))
            {
                Assert.Contains("Não encontramos nenhum cartão associado ao CPF", Alerta(phone));
                Assert.Equal("MenuCartaoPage", Pagina(phone));
            }

            // A student card, but the period is over: no current period.
            var (fora, _, _) = NovoEstudante(2);
            // The period is fetched outside the lock but changed under it. Its end becomes a day
            // in the past, and the finally block puts the old end back so later tests still see an
            // open period.
            var periodo = Store.Current.Seed.periodos.Single(x => x.id == 31);
            DateTime fim;
            lock (Store.Gate)
            {
                fim = periodo.dataFinal;
                periodo.dataFinal = DateTime.UtcNow.AddDays(-1);
            }
            try
            {
                using (var phone = PeloMenuCartoes(fora))
                {
                    Assert.Contains("Você não possui cartão em período de recadastramento", Alerta(phone));
                }
            }
            finally
            {
                lock (Store.Gate)
                {
                    periodo.dataFinal = fim;
                }
            }

            var (bloqueado, _, cartoes) = NovoEstudante(2);
            lock (Store.Gate)
            {
                // With the card's block flag set, the start is refused with a message about the
                // card's state.
                cartoes[0].bloqueiaRecadastro = true;
            }
            using (var phone = PeloMenuCartoes(bloqueado))
            {
                Assert.Contains("Verifique a situação do cartão", Alerta(phone));
                Assert.Equal("MenuCartaoPage", Pagina(phone));
            }
        }

        [Fact]
        public void TheSideMenuRoutesLikeTheCardMenuAndTheChosenCardIsSent()
        {
            // With two student cards, the side-menu entry leads to card selection. The second card
            // is chosen there, and the stored record must carry that card's serial.
            var (email, p, cartoes) = NovoEstudante(2, 2);
            using (var phone = AppSession.LoggedIn(email, "senha123", Praca))
            {
                phone.Run("menu");
                phone.Run("tap \"Recadastramento Estudantil\"");
                phone.Run("wait 2");
                Assert.Contains("SelecionarCartaoPage", phone.Screen());
                phone.Run("menu");
                phone.Run("tap " + Numero(phone, "item 2"));
                phone.Run("tap \"AVANÇAR >\"");
                phone.Run("wait 2");
                // Caminhar works here because it only needs the personal-data page to be showing,
                // however it was reached.
                Caminhar(phone, "ResumoPage");
                phone.Run("tap FINALIZAR");
                phone.Run("sim");
                phone.Run("wait 1");
                Assert.Contains("Solicitação enviada para análise com sucesso.", Alerta(phone));
                lock (Store.Gate)
                {
                    Assert.Equal(cartoes[1].NumeroSerieCartao, Store.Current.Recadastramentos.Single(r => r.idUsuario == p.usuId).numeroSerieCartao);
                }
            }
        }

        [Fact]
        public void TheSideMenuFindsTheAccountsStudentCardWhenTheCpfHasNone()
        {
            // The student card on the account is another holder's: the CPF finds none, the account finds it.
            var (email, _, cartoes) = NovoEstudante(2);
            var (_, outro, _) = NovoEstudante();
            // The card moves to the other holder while its serial stays in this user's card list.
            // A lookup by the holder's CPF then finds nothing, but a lookup by the account does.
            lock (Store.Gate) cartoes[0].usuId = outro.usuId;
            using (var phone = AppSession.LoggedIn(email, "senha123", Praca))
            {
                phone.Run("menu");
                phone.Run("tap \"Recadastramento Estudantil\"");
                phone.Run("wait 2");
                Assert.DoesNotContain("Você não possui cartão em período de recadastramento", Alerta(phone));
                Assert.Contains("DadosCadastraisPage", phone.Screen());
            }
        }

        [Fact]
        public void OfTwoStudentCardsOneMustBeChosen()
        {
            // Two student cards force the selection page. AVANÇAR without a choice is refused with
            // an alert, and choosing item 2 opens that card's form.
            var (email, _, cartoes) = NovoEstudante(2, 2);
            using (var phone = PeloMenuCartoes(email))
            {
                Assert.Equal("SelecionarCartaoPage", Pagina(phone));
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("Selecione um cartão!", Alerta(phone));
                phone.Run("ok");

                phone.Run("tap " + Numero(phone, "item 2"));
                phone.Run("tap \"AVANÇAR >\"");
                phone.Run("wait 2");
                Assert.Equal("DadosCadastraisPage", Pagina(phone));
                Assert.Contains(cartoes[1].NumeroSerieCartao, phone.Screen());
            }
        }

        // ---- status ----

        [Fact]
        public void AnExistingRecordOpensTheStatusWithItsReasonAndTheWaysToEditOrChangeCard()
        {
            var (email, p, cartoes) = NovoEstudante(2, 2);
            // A refused record on the first of two cards. The status page shows the reason, the
            // school, and both the edit and change-card actions.
            NovoRegistro(p, cartoes[0], "RECUSADO", "Foto ilegível");
            using (var phone = PeloMenuCartoes(email))
            {
                Assert.Equal("StatusRecadastramentoPage", Pagina(phone));
                var tela = phone.Screen();
                Assert.Contains("Recadastramento Estudantil", tela);
                Assert.Contains("Escola: Escola Estadual Exemplo", tela);
                Assert.Contains("Motivo: Foto ilegível", tela);
                Assert.Contains("EDITAR", tela);
                Assert.Contains("Alterar Cartão", tela);
            }
        }

        [Fact]
        public void EditAndChangeCardOpenTheirPages()
        {
            // Seeded: two student cards, the first one's record refused.
            using (var phone = PeloMenuCartoes("lucas@exemplo.com.br"))
            {
                phone.Run("tap EDITAR");
                Assert.Equal("DadosCadastraisPage", Pagina(phone));
                Assert.Contains("0007770001", phone.Screen());
                phone.Run("up");
                phone.Run("tap \"Recadastro de Benefício\"");
                phone.Run("wait 2");
                phone.Run("tap \"Alterar Cartão\"");
                Assert.Equal("SelecionarCartaoPage", Pagina(phone));
            }
        }

        [Fact]
        public void AnApprovedRecordShowsTheServicePostAndNoEdit()
        {
            var (email, p, cartoes) = NovoEstudante(2);
            // An approved record shows the service post's address and hides EDITAR.
            NovoRegistro(p, cartoes[0], "APROVADO");
            using (var phone = PeloMenuCartoes(email))
            {
                Assert.Equal("StatusRecadastramentoPage", Pagina(phone));
                var tela = phone.Screen();
                Assert.Contains("Posto de atendimento: Avenida Visconde do Rio Branco, 500 - loja 3", tela);
                Assert.DoesNotContain("EDITAR", tela);
            }
        }

        // ---- personal data ----

        [Fact]
        public void PersonalDataLooksTheCepUpAndIsSavedWithTheStateAndCityChosen()
        {
            var (email, p, _) = NovoEstudante(2);
            using (var phone = Ate(email, "DadosCadastraisPage"))
            {
                // Submitting the CEP field starts the lookup, and after the wait the neighbourhood
                // and street come back filled.
                phone.Run("type CEP* 24220000");
                phone.Run("submit CEP*");
                phone.Run("wait 1");
                var tela = phone.Screen();
                Assert.Contains("\"Bairro*\" = \"Icaraí\"", tela);
                Assert.Contains("\"Logradouro*\" = \"Rua Gavião Peixoto\"", tela);

                phone.Run("type Celular* 21988887777");
                // The two search buttons are told apart only by screen order: the first opens the
                // state picker, the second the city list.
                var lupas = Regex.Matches(phone.Screen(), "^\\s*(\\d+)\\. button \"ic_pesquisa.png\"$", RegexOptions.Multiline);
                phone.Run("tap " + lupas[0].Groups[1].Value);
                phone.Run("pick São Paulo");
                phone.Run("tap " + lupas[1].Groups[1].Value);
                phone.Run("tap " + Numero(phone, "item 2"));
                phone.Run("tap Selecionar");
                // The state change can clear the city chosen just before, so it is restored before
                // advancing.
                CidadeDeNovo(phone);
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("Seus dados serão atualizados", Alerta(phone));
                phone.Run("sim");
                phone.Run("wait 1");
                Assert.Equal("SelecaoEscolaPage", Pagina(phone));
                lock (Store.Gate)
                {
                    Assert.Equal("24220000", p.cep);
                    Assert.Equal("Rua Gavião Peixoto", p.logradouro);
                    Assert.Equal("21988887777", p.telefone);
                    Assert.Equal("2006-05-20", p.dtNascimento);
                    // The stored state and city ids must be those of the picked state and city.
                    Assert.Equal((35, 3509502), (p.estadoId, p.cidadeId));
                }
            }
        }

        [Fact]
        public void EachMissingFieldGetsItsMessageAndNothingIsSaved()
        {
            var (email, p, _) = NovoEstudante(2);
            lock (Store.Gate)
            {
                // Clearing the mother's name makes the responsible-person message appear among the
                // errors.
                p.nomeMae = null;
            }
            using (var phone = Ate(email, "DadosCadastraisPage"))
            {
                // Four phone digits and four CEP digits fall short of the 10 and 8 minimums.
                // Together with the cleared neighbourhood, every field shows its own message.
                phone.Run("type Celular* 2199");
                phone.Run("type CEP* 2402");
                phone.Run("clear Bairro*");
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("O formulário apresentou problemas de preenchimento", Alerta(phone));
                phone.Run("ok");
                var tela = phone.Screen();
                Assert.Contains("Preencha o nome do responsável", tela);
                Assert.Contains("Preencha o Celular corretamente (mínimo de 10 dígitos)", tela);
                Assert.Contains("Preencha o CEP corretamente (mínimo de 8 dígitos)", tela);
                Assert.Contains("Preencha o bairro", tela);
                Assert.Equal("DadosCadastraisPage", Pagina(phone));
                lock (Store.Gate)
                {
                    // The phone still holds the seeded value, which shows the failed form wrote
                    // nothing to the holder.
                    Assert.Equal("(21) 99999-1111", p.telefone);
                }
            }
        }

        [Fact]
        public void AHolderWithNoStateStoredGetsTheFormLoaded()
        {
            var (email, p, _) = NovoEstudante(2);
            lock (Store.Gate)
            {
                // A stored state of 0 means no state. The form must still load and accept typing.
                p.estadoId = 0;
                p.nomeMae = null;
            }
            using (var phone = Ate(email, "DadosCadastraisPage"))
            {
                phone.Run("wait 1");
                phone.Run("type \"Nome da mãe\" Mãe Teste");
                Assert.Contains("\"Nome da mãe\" = \"Mãe Teste\"", phone.Screen());
            }
        }

        // ---- school, selfie, documents ----

        [Fact]
        public void TheSchoolIsChosenFromTheFilteredList()
        {
            var (email, _, _) = NovoEstudante(2);
            using (var phone = Ate(email, "SelecaoEscolaPage"))
            {
                // AVANÇAR with no school chosen is refused with an alert.
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("Selecione uma escola para continuar!", Alerta(phone));
                phone.Run("ok");

                // Filtering leaves only matching schools, so the university is item 1 afterwards.
                phone.Run("type \"Digite para filtrar\" Universidade");
                var tela = phone.Screen();
                Assert.Contains("Universidade Exemplo - Campus Centro", tela);
                Assert.DoesNotContain("Escola Estadual Exemplo", tela);
                phone.Run("tap " + Numero(phone, "item 1"));
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Equal("FotoPage", Pagina(phone));
            }
        }

        [Fact]
        public void TheSelfieIsRequiredAndComesFromTheGallery()
        {
            var (email, _, _) = NovoEstudante(2);
            using (var phone = Ate(email, "FotoPage"))
            {
                Assert.Contains("Tire uma foto do rosto", phone.Screen());
                // The selfie is required, and a gallery pick is accepted in place of the camera.
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("Você precisa de uma foto para prosseguir.", Alerta(phone));
                phone.Run("ok");

                phone.Run("tap \"Escolher Foto\"");
                phone.Run("answer " + Jpg);
                phone.Run("tap \"AVANÇAR >\"");
                phone.Run("wait 1");
                Assert.Equal("AnexarDocumentosPage", Pagina(phone));
            }
        }

        [Fact]
        public void EveryRequiredDocumentMustBeAttached()
        {
            var (email, _, _) = NovoEstudante(2);
            using (var phone = Ate(email, "AnexarDocumentosPage"))
            {
                var tela = phone.Screen();
                Assert.Contains("Declaração de matrícula", tela);
                Assert.Contains("Comprovante de residência", tela);

                // Documents are checked in screen order: the enrolment declaration is reported
                // first and the identity document after it.
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("O campo Declaração de matrícula é obrigatório.", Alerta(phone));
                phone.Run("ok");
                phone.Run("wait 1");

                phone.Run("tap " + Numero(phone, "button \"Anexar\""));
                phone.Run("pick Escolher Foto");
                phone.Run("answer " + Pdf);
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("O campo Documento de identidade é obrigatório.", Alerta(phone));
                phone.Run("ok");

                // A document file must be a pdf or an image.
                var anexar = Regex.Matches(phone.Screen(), "^\\s*(\\d+)\\. button \"Anexar\"$", RegexOptions.Multiline)[1].Groups[1].Value;
                phone.Run("tap " + anexar);
                phone.Run("pick Escolher Arquivo");
                // A text file is rejected at pick time. The slot stays empty, so advancing still
                // reports the identity document as missing.
                phone.Run("answer " + Arquivo("identidade.txt", System.Text.Encoding.ASCII.GetBytes("RG")));
                Assert.Contains("Arquivo não suportado", Alerta(phone));
                phone.Run("ok");
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("O campo Documento de identidade é obrigatório.", Alerta(phone));
                phone.Run("ok");

                // The same slot number is reused, since the rejected pick left the screen's
                // numbering unchanged.
                phone.Run("tap " + anexar);
                phone.Run("pick Escolher Arquivo");
                phone.Run("answer " + Pdf);
                phone.Run("tap \"AVANÇAR >\"");
                phone.Run("wait 1");
                Assert.Equal("AgendamentoPage", Pagina(phone));
            }
        }

        // ---- appointment ----

        [Fact]
        public void TheAppointmentNeedsPlaceDateAndTimeAndOnlyOfferedDates()
        {
            var (email, _, _) = NovoEstudante(2);
            using (var phone = Ate(email, "AgendamentoPage"))
            {
                // Advancing with nothing chosen is refused with an alert.
                phone.Run("tap \"AVANÇAR >\"");
                Assert.Contains("Selecione o local, data e horário de atendimento para continuar", Alerta(phone));
                phone.Run("ok");

                var dia = EscolherLocalEData(phone);
                // After picking, the page shows the chosen date as dd/MM/yyyy.
                Assert.Contains(dia.ToString("dd/MM/yyyy"), phone.Screen());

                // A weekend day in the calendar's range has no slot.
                var sabado = dia.AddDays(((int)DayOfWeek.Saturday - (int)dia.DayOfWeek + 7) % 7);
                phone.Run("tap " + Quadro(phone, 1));
                while (!phone.Screen().Contains(sabado.ToString("MMMM yyyy", new System.Globalization.CultureInfo("pt-BR"))))
                {
                    phone.Run("tap \">\"");
                }
                phone.Run("tap " + Numero(phone, $"button \"{sabado.Day}\""));
                phone.Run("tap SELECIONAR");
                // The calendar refuses a date with no offered slot, and CANCELAR closes it,
                // leaving the earlier date in place.
                Assert.Contains("Data indisponível para seleção.", Alerta(phone));
                phone.Run("ok");
                phone.Run("tap CANCELAR");

                phone.Run("tap " + Quadro(phone, 2));
                // The time frame opens a list titled "Selecione o horário", and entry "3"
                // completes the appointment.
                Assert.Contains("Selecione o horário", phone.Screen());
                phone.Run("tap 3");
                phone.Run("tap \"AVANÇAR >\"");
                phone.Run("wait 1");
                Assert.Equal("ResumoPage", Pagina(phone));
            }
        }

        // ---- review and submit, then status ----

        [Fact]
        public void TheReviewedReRegistrationIsSentAndThenShownAsUnderAnalysis()
        {
            var (email, p, cartoes) = NovoEstudante(2);
            using (var phone = Ate(email, "ResumoPage"))
            {
                var tela = phone.Screen();
                // The review lists the card, the school and the service post chosen along the
                // walk.
                Assert.Contains("Cartão: " + cartoes[0].NumeroSerieCartao, tela);
                Assert.Contains("Escola Estadual Exemplo", tela);
                Assert.Contains("Posto de Atendimento Centro", tela);

                phone.Run("tap FINALIZAR");
                Assert.Contains("Você deseja confirmar os dados e finalizar a solicitação?", Alerta(phone));
                phone.Run("sim");
                phone.Run("wait 1");
                Assert.Contains("Solicitação enviada para análise com sucesso.", Alerta(phone));
                // After submission the app returns to the start page while the success dialog is
                // still open.
                Assert.Equal("InicioPage", Pagina(phone));
                phone.Run("ok");

                lock (Store.Gate)
                {
                    var rec = Store.Current.Recadastramentos.Single(r => r.idUsuario == p.usuId);
                    Assert.Equal(cartoes[0].NumeroSerieCartao, rec.numeroSerieCartao);
                    // The saved record is under analysis, with document types 1 and 2 and an
                    // appointment id set.
                    Assert.Equal("EM_ANALISE", rec.statusRecad);
                    Assert.Equal(new[] { 1, 2 }, rec.documentos.Select(d => (int)d["documentTypeId"]).OrderBy(x => x));
                    Assert.True(rec.idAgendamento > 0);
                }

                phone.Run("tap Cartões");
                phone.Run("wait 1");
                phone.Run("tap \"Recadastro de Benefício\"");
                phone.Run("wait 1");
                // Re-entering now opens the status page for the new record.
                Assert.Equal("StatusRecadastramentoPage", Pagina(phone));
                Assert.Contains("Status: Em análise", phone.Screen());
            }
        }

        // ---- external site ----

        [Fact]
        public void TheSitePopupLeadsOnToTheReRegistration()
        {
            var (email, _, _) = NovoEstudante(2);
            var praca = Store.Current.Praca(2);
            lock (Store.Gate)
            {
                // Turning the praça's site flag on makes the card-menu entry open the
                // external-site popup first. The finally block turns it off again for the other
                // tests.
                praca.siteRecadastroAtivo = 1;
            }
            try
            {
                using (var phone = AppSession.LoggedIn(email, "senha123", Praca))
                {
                    phone.Run("tap Cartões");
                    phone.Run("wait 1");
                    phone.Run("tap \"Recadastro de Benefício\"");
                    phone.Run("wait 1");
                    Assert.Equal("PopUpSite", Pagina(phone));
                    // Tapping the link only produces a device message naming the page it opens,
                    // and the app stays on the popup.
                    Assert.Contains("device: opens https://recadastro.melnoza.example/regiao", phone.Run("tap " + Numero(phone, "link \"Clique aqui para acessar\"")));
                    // AVANCAR on the popup carries on to the usual personal-data form.
                    phone.Run("tap AVANCAR");
                    phone.Run("wait 1");
                    Assert.Equal("DadosCadastraisPage", Pagina(phone));
                }
            }
            finally
            {
                lock (Store.Gate)
                {
                    praca.siteRecadastroAtivo = 0;
                }
            }
        }
    }
}
