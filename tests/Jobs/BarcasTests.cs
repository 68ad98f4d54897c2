/*
 * Drives the Barcas build of the app through a PhoneHost against the shared Store. Tests either
 * book a vehicle crossing through the screens and then read the order the backend saved, or seed a
 * paid booking with PedidoHoraMarcada and open it from Meus Tickets to use or reschedule it. Each
 * test makes its own user first, so the Single lookups by user id and the taps on the ticket list
 * meet that test's orders. Store state is read and changed under Store.Gate.
 */
using System;
using System.Linq;
using Melnoza.BrinoTra.Backend;
using Melnoza.BrinoTra.Phone;
using Melnoza.BrinoTra.Tests.App;
using Melnoza.BrinoTra.Tests.Backend;
using Xunit;

namespace Melnoza.BrinoTra.Tests.Jobs
{
    /// <summary>Ferry (Barcas build): book a scheduled crossing with a vehicle, my tickets and a ticket's detail and use, reschedule.</summary>
    public class BarcasTests
    {
        /// <summary>
        /// The praça name passed to every login here.
        /// </summary>
        private const string Praca = "Barcas";

        // An app user of its own in praça 1, so the orders a test makes are its own.
        private static (string email, string id) NovoUsuario()
        {
            // The user is created in praça 1, the praça where PedidoHoraMarcada looks for trips.
            var u = Usuarios.Novo("barcas", "Teste Barcas", 1);
            return (u.email, u.id.ToString());
        }

        // A paid booking of a vehicle (Fiat Uno, driver and one passenger) on a trip of PCA-ARA, as the backend keeps it.
        // Its items carry the boarding time, or the given time (the app opens the use window 30 minutes before it and closes it 60 after).
        private static PedidoTicket PedidoHoraMarcada(string usuarioId, int reagendamentos = 0, DateTime? embarque = null)
        {
            var s = Store.Current;
            // The trip choice, the slot decrement and the new order happen under Store.Gate as one
            // step on the shared store.
            lock (Store.Gate)
            {
                var v = s.Viagens.Where(x => x.pracaId == 1 && x.linhaId == 11 && x.vagasVeiculo > 0).OrderBy(x => x.dataHora).First(x => x.dataHora > DateTime.Now.AddDays(2));
                // Takes the slot the booking occupies, as a booking made through the app would.
                v.vagasVeiculo--;
                // The status follows the count: a booking never rescheduled waits for service, and
                // one rescheduled before is marked reagendado. value 52.7 is the sum of the three
                // items below (45.0 + 7.7 + 0.0), which the detail screen shows as R$ 52,70.
                var p = new PedidoTicket
                {
                    id = s.NextId(), pracaId = 1, systemUserId = usuarioId, createDate = DateTime.UtcNow, value = 52.7, tax = 62.7, paymentType = 9, pago = true,
                    isHoraMarcada = true, isVehicle = true, scheduleId = v.id, plate = "ABC1D23", modelId = 101, tipoTransporte = "BARCAS", cardTypeId = 61,
                    reagendamentos = reagendamentos, status = reagendamentos == 0 ? "aguardandoAtendimento" : "reagendado",
                };
                // One item per (card type, value) pair, in this order, so the 45.0 item is index
                // 0, the one the pedestrian test removes. Each item's expiration is the boarding
                // time in UTC: embarque when given, else the trip's time.
                foreach (var (ct, valor) in new[] { (71, 45.0), (61, 7.7), (61, 0.0) })
                    p.items.Add(new ItemTicket
                    {
                        id = s.NextId(), lineCode = "PCA-ARA", lineId = 11, lineDescription = "Praça XV / Araribóia", cardTypeId = ct, value = valor,
                        createDate = p.createDate, ticketExpirationDate = (embarque ?? v.dataHora).ToUniversalTime(), status = "PENDING",
                    });
                // Added to the store before returning, so the app finds it on its next Meus
                // Tickets load.
                s.PedidosTicket.Add(p);
                return p;
            }
        }

        /// <summary>
        /// Logs into the Barcas build with the fixed test password.
        /// </summary>
        private static PhoneHost Entrar(string email) => AppSession.LoggedIn(email, "senha123", Praca, AppSession.Barcas);

        /// <summary>
        /// Joins all open dialog texts so that one Contains can check any of them.
        /// </summary>
        private static string Dialogos(PhoneHost phone) => string.Join("\n", phone.DialogTexts);

        /// <summary>
        /// Fixed once when the class is first used, in the dd/MM/yyyy form typed into the date
        /// field.
        /// </summary>
        private static readonly string DataViagem = DateTime.Now.AddDays(2).ToString("dd/MM/yyyy");

        // Step 1 to step 2: a trip of Praça XV / Araribóia two days ahead, then the vehicle form.
        private static void AteOVeiculo(PhoneHost phone)
        {
            phone.Run("tap Tickets");
            phone.Run("tap \"Comprar Hora Marcada Veículo\"");
            phone.Run("date 5 " + DataViagem);
            phone.Run("pick 7 1");
            phone.Run("tap Buscar");
            phone.Run("tap 14");
        }

        [Fact]
        public void BookingAVehicleCrossingSendsTheOrderAndOpensTheCardPayment()
        {
            // A fresh user, so the Single below finds exactly the order this test placed.
            var (email, id) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                AteOVeiculo(phone);
                phone.Run("pick Marca Fiat");
                phone.Run("pick Modelo Uno");
                phone.Run("type Passageiros 2");
                // The plate is typed with a hyphen, "ABC-1D23", and the stored order is checked
                // below to hold it without one.
                phone.Run("type 6 ABC-1D23");
                phone.Run("tap Confirmar");
                // Vehicle R$ 45,00 and two passengers at R$ 7,70; the driver travels free.
                Assert.Contains("Total: R$ 123,10", phone.Screen());
                // The summary shows R$ 60,40, the fares alone (45,00 + 2 × 7,70), which is also
                // the stored order value, while the total and the card charge show 123,10.
                phone.Run("tap Comprar");
                Assert.Equal("ResumoHoraMarcadaVeiculoPage", phone.CurrentPage.GetType().Name);
                var resumo = phone.Screen();
                Assert.Contains("Uno - Fiat", resumo);
                Assert.Contains("R$ 60,40", resumo);
                phone.Run("pick Selecione 1");
                // The first Finalizar only asks for the terms. The second one, after they are
                // accepted, leads to the card payment page.
                phone.Run("tap Finalizar");
                Assert.Contains("Aceitar Termos", phone.Screen());
                phone.Run("tap \"Aceitar Termos\"");
                phone.Run("tap Finalizar");
                Assert.Equal("CartaoCreditoPage", phone.CurrentPage.GetType().Name);
                Assert.Contains("PAGAR R$ 123,10", phone.Screen());
            }
            lock (Store.Gate)
            {
                var p = Store.Current.PedidosTicket.Single(x => x.systemUserId == id);
                Assert.True(p.isVehicle && p.isHoraMarcada);
                Assert.Equal("ABC1D23", p.plate);
                Assert.Equal(60.4, p.value, 2);
                // The order waits for payment with one payment record already attached, though the
                // card form is never submitted in this test.
                Assert.Equal("aguardandoPagamento", p.status);
                Assert.Single(p.pagamentos);
            }
        }

        [Fact]
        public void AnsweringNoToTheUpdateKeepsTheBookingsTotal()
        {
            var (email, _) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                AteOVeiculo(phone);
                phone.Run("pick Marca Fiat");
                phone.Run("pick Modelo Uno");
                phone.Run("type Passageiros 2");
                phone.Run("type 6 ABC-1D23");
                phone.Run("tap Confirmar");
                // The change to 1 passenger is not applied until Atualizar Informações is
                // confirmed.
                phone.Run("type Passageiros 1");
                phone.Run("tap \"Atualizar Informações\"");
                Assert.Contains("As informações da compra serão atualizadas, continuar?", Dialogos(phone));
                // Answering não leaves the old 123,10 total. Answering sim on the next try
                // recomputes it, so it no longer matches.
                phone.Run("não");
                Assert.Contains("Total: R$ 123,10", phone.Screen());
                phone.Run("tap \"Atualizar Informações\"");
                phone.Run("sim");
                Assert.DoesNotContain("Total: R$ 123,10", phone.Screen());
            }
        }

        [Fact]
        public void BookingStepsGiveTheAppsMessagesForAPastDateTooManyPassengersAndAnInvalidPlate()
        {
            var (email, _) = NovoUsuario();
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Comprar Hora Marcada Veículo\"");
                // Buscar with no route chosen yet gives the route prompt.
                phone.Run("tap Buscar");
                Assert.Contains("Selecione o trecho", Dialogos(phone));
                phone.Run("ok");
                // Yesterday's date fails the check that the trip be after today.
                phone.Run("date 5 " + DateTime.Now.AddDays(-1).ToString("dd/MM/yyyy"));
                phone.Run("pick 7 1");
                phone.Run("tap Buscar");
                Assert.Contains("A data da viagem deve ser posterior à data atual", Dialogos(phone));
                phone.Run("ok");
                // Backs out, then takes the normal path to the vehicle step with a valid date.
                phone.Run("back");
                AteOVeiculo(phone);
                phone.Run("pick Marca Fiat");
                // The Strada allows one passenger at most, so 2 is refused.
                phone.Run("pick Modelo Strada");
                phone.Run("type Passageiros 2");
                phone.Run("type 6 ABC1D23");
                phone.Run("tap Confirmar");
                Assert.Contains("A quantidade máxima de passageiros é de 1", Dialogos(phone));
                phone.Run("ok");
                phone.Run("type Passageiros 1");
                // A plate that is too short, one with a leading digit and one with four letters
                // are each refused. The dialog is dismissed each time, so every check starts with
                // none open.
                foreach (var placa in new[] { "ABC12", "1BC1D23", "ABCD123" })
                {
                    phone.Run("type 6 " + placa);
                    phone.Run("tap Confirmar");
                    Assert.Contains("Informe uma placa válida", Dialogos(phone));
                    phone.Run("ok");
                }
                // ABC1234, three letters and four digits, is accepted just as ABC1D23 is in the
                // booking test: no dialog appears and the purchase step shows.
                phone.Run("type 6 ABC1234");
                phone.Run("tap Confirmar");
                Assert.Empty(phone.DialogTexts);
                Assert.Contains("Comprar", phone.Screen());
            }
        }

        // Meus Tickets → the booking's detail.
        private static void NoDetalhe(PhoneHost phone)
        {
            phone.Run("tap Tickets");
            phone.Run("tap \"Meus Tickets\"");
            Assert.Contains("Hora Marcada Veículo", phone.Screen());
            // Opens the list's item, since each test user has only its one booking there.
            phone.Run("tap 7");
            Assert.Equal("DetalheTicketPage", phone.CurrentPage.GetType().Name);
        }

        /// <summary>
        /// The seeded booking is at least two days ahead, so Usar Ticket is early. The window runs
        /// from 30 minutes before boarding to 60 minutes after, the dialog names its start, and the
        /// app stays on the detail page.
        /// </summary>
        [Fact]
        public void MyTicketsOpensTheBookingsDetailAndUseOutsideTheWindowOnlyWarns()
        {
            var (email, id) = NovoUsuario();
            var p = PedidoHoraMarcada(id);
            var embarque = Store.Current.Viagens.Single(v => v.id == p.scheduleId).dataHora;
            using (var phone = Entrar(email))
            {
                NoDetalhe(phone);
                var tela = phone.Screen();
                // The detail shows boarding as "dd/MM/yyyy às HH:mm" with the window bounds. For a
                // 14:00 trip these read "de" 13:30 and "até" 15:00.
                Assert.Contains(embarque.ToString("dd/MM/yyyy") + " às " + embarque.ToString("HH:mm"), tela);
                Assert.Contains("de " + embarque.AddMinutes(-30).ToString("dd/MM/yyyy HH:mm"), tela);
                Assert.Contains("até " + embarque.AddMinutes(60).ToString("dd/MM/yyyy HH:mm"), tela);
                Assert.Contains("Uno - Fiat", tela);
                Assert.Contains("R$ 52,70", tela);
                phone.Run("tap \"Usar Ticket\"");
                Assert.Contains("O prazo de utilização do Ticket é de " + embarque.AddMinutes(-30).ToString("dd/MM/yyyy HH:mm"), Dialogos(phone));
                phone.Run("ok");
                Assert.Equal("DetalheTicketPage", phone.CurrentPage.GetType().Name);
            }
        }

        [Fact]
        public void APedestrianBookingIsListedInMyTickets()
        {
            var (email, id) = NovoUsuario();
            var p = PedidoHoraMarcada(id);
            // Turns the seed into a pedestrian booking: the vehicle flag and plate are cleared and
            // the 45.0 vehicle item (index 0) is removed, leaving the two type 61 items.
            lock (Store.Gate) { p.isVehicle = false; p.plate = null; p.items.RemoveAt(0); }
            using (var phone = Entrar(email))
            {
                phone.Run("tap Tickets");
                phone.Run("tap \"Meus Tickets\"");
                Assert.Contains("Hora Marcada Pedestre", phone.Screen());
            }
        }

        [Fact]
        public void UsingABookingInsideItsWindowShowsTheTicketAndAfterItSaysItExpired()
        {
            var (email, id) = NovoUsuario();
            // Boarding 10 minutes from now falls inside the window, which opened 20 minutes ago
            // and closes in 70, so the ticket page opens with no dialog.
            PedidoHoraMarcada(id, embarque: DateTime.Now.AddMinutes(10));
            using (var phone = Entrar(email))
            {
                NoDetalhe(phone);
                phone.Run("tap \"Usar Ticket\"");
                Assert.Empty(phone.DialogTexts);
                Assert.Equal("UsarTicketPage", phone.CurrentPage.GetType().Name);
            }
            (email, id) = NovoUsuario();
            // Boarding 61 minutes ago puts the end of the window one minute in the past, so use is
            // refused as expired.
            PedidoHoraMarcada(id, embarque: DateTime.Now.AddMinutes(-61));
            using (var phone = Entrar(email))
            {
                NoDetalhe(phone);
                phone.Run("tap \"Usar Ticket\"");
                Assert.Contains("O prazo de utilização do Ticket expirou", Dialogos(phone));
                Assert.Equal("DetalheTicketPage", phone.CurrentPage.GetType().Name);
            }
        }

        // Detail → rules → a trip four days ahead → the summary, terms accepted, Finalizar.
        private static void Reagendar(PhoneHost phone, bool pago)
        {
            // The rules page comes first, then Confirmar leads to the trip search, here for four
            // days ahead.
            phone.Run("tap Reagendar");
            Assert.Equal("ReagendarTicketRegrasPage", phone.CurrentPage.GetType().Name);
            phone.Run("tap Confirmar");
            phone.Run("date 5 " + DateTime.Now.AddDays(4).ToString("dd/MM/yyyy"));
            phone.Run("tap Buscar");
            phone.Run("tap 14");
            Assert.Equal("ResumoHoraMarcadaVeiculoPage", phone.CurrentPage.GetType().Name);
            // Only a priced reschedule needs a payment option chosen on the summary.
            if (pago) phone.Run("pick Selecione 1");
            phone.Run("tap Finalizar");
            phone.Run("tap \"Aceitar Termos\"");
            phone.Run("tap Finalizar");
        }

        [Fact]
        public void TheFirstRescheduleIsFree()
        {
            var (email, id) = NovoUsuario();
            var p = PedidoHoraMarcada(id);
            var anterior = p.scheduleId;
            using (var phone = Entrar(email))
            {
                NoDetalhe(phone);
                // Rescheduling a booking with no earlier reschedule asks for no payment.
                Reagendar(phone, pago: false);
                Assert.Contains("O seu pedido foi reagendando com sucesso.", Dialogos(phone));
                Assert.Equal("MeusTicketsPage", phone.CurrentPage.GetType().Name);
            }
            lock (Store.Gate)
            {
                // The count goes from 0 to 1, the trip changes, and no charge was created whose
                // orderCode starts with this order's id.
                Assert.Equal(1, p.reagendamentos);
                Assert.NotEqual(anterior, p.scheduleId);
                Assert.DoesNotContain(Store.Current.Cobrancas, c => c.orderCode != null && c.orderCode.StartsWith(p.id.ToString()));
            }
        }

        [Fact]
        public void ASecondRescheduleIsPricedAndTakesTheNewTripOnceItsChargeIsPaid()
        {
            var (email, id) = NovoUsuario();
            // Already rescheduled once, so this reschedule is priced.
            var p = PedidoHoraMarcada(id, reagendamentos: 1);
            var anterior = p.scheduleId;
            using (var phone = Entrar(email))
            {
                NoDetalhe(phone);
                Reagendar(phone, pago: true);
                Assert.Equal("CartaoCreditoPage", phone.CurrentPage.GetType().Name);
                // Fares again plus the rescheduling fee (R$ 10,00) on the vehicle and the passenger fare.
                Assert.Contains("PAGAR R$ 72,70", phone.Screen());
                // Paying on the card form does not move the booking: the count and the trip stay
                // as they were until the charge itself is marked paid.
                CartaoCredito.Pagar(phone, "ANA B LIMA");
                lock (Store.Gate)
                {
                    Assert.Equal(1, p.reagendamentos);
                    Assert.Equal(anterior, p.scheduleId);
                }
                // Once its charge is paid, paying again takes the new trip.
                phone.Run("ok");
                // Marks as paid the latest charge for this order whose complementCode is "-R".
                lock (Store.Gate) Store.Current.MarcarCobrancaPaga(Store.Current.Cobrancas.Last(c => c.orderCode == p.id.ToString() && c.complementCode == "-R").id);
                phone.Run("tap PAGAR");
                // With that charge paid, PAGAR and then sim complete the reschedule.
                phone.Run("sim");
                Assert.Contains("O ticket foi reagendado com sucesso.", Dialogos(phone));
            }
            lock (Store.Gate)
            {
                // Only now does the count reach 2 and the trip differ from the booked one.
                Assert.Equal(2, p.reagendamentos);
                Assert.NotEqual(anterior, p.scheduleId);
            }
        }
    }
}
