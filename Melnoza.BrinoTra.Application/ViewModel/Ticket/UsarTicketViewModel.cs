/*
 * Shows one ticket so it can be used at a reader, either as a QR code image or as an emulated NFC
 * card (HCE). The constructor resolves services and fills in placeholder text. Inicializar must be
 * called next: it decodes the ticket frame, checks expiry, starts a once-a-second countdown and,
 * when the user's feature flag and the device allow it, subscribes to the global HCE used/rejected
 * events. Each countdown timer stops itself when this view model is no longer bound to a page in
 * the navigation stack or when the time runs out. The two commands drive NFC: one publishes or
 * clears the ticket bytes as global card data, and the other opens a short window in which the
 * shared PodeGerarTicketNFC flag is true.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Melnoza.BrinoTra.Application.Resources;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    /// <summary>
    /// Each public property setter returns early when the value is equal and otherwise raises
    /// PropertyChanged, so bindings refresh only on real changes.
    /// </summary>
    public class UsarTicketViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected ITicketServices _ticketServices;
        private INFCService _nfcService;
        private IBarcodeServices _barcodeServices;

        private PedidoTicketBarcasDTO pedidoTicket;
        public PedidoTicketBarcasDTO PedidoTicket
        {
            get => pedidoTicket;
            set
            {
                if (Equals(pedidoTicket, value))
                {
                    return;
                }

                pedidoTicket = value;
                OnPropertyChanged();
            }
        }

        private TicketDTO ticket;
        public TicketDTO Ticket
        {
            get => ticket;
            set
            {
                if (Equals(ticket, value))
                {
                    return;
                }

                ticket = value;
                OnPropertyChanged();
            }
        }

        private byte[] ticketSourceNFC;
        public byte[] TicketSourceNFC
        {
            get => ticketSourceNFC;
            set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // bytes still raises a change.
                if (Equals(ticketSourceNFC, value))
                {
                    return;
                }

                ticketSourceNFC = value;
                OnPropertyChanged();
            }
        }

        private string qrCode;
        public string QRCode
        {
            get => qrCode;
            set
            {
                if (string.Equals(qrCode, value, StringComparison.Ordinal))
                {
                    return;
                }

                qrCode = value;
                OnPropertyChanged();
            }
        }

        private string tempoValidadeTicket;
        public string TempoValidadeTicket
        {
            get => tempoValidadeTicket;
            set
            {
                if (string.Equals(tempoValidadeTicket, value, StringComparison.Ordinal))
                {
                    return;
                }

                tempoValidadeTicket = value;
                OnPropertyChanged();
            }
        }

        private DateTime _emissao;
        public DateTime emissao
        {
            get => _emissao;
            set
            {
                if (_emissao == value)
                {
                    return;
                }

                _emissao = value;
                OnPropertyChanged();
            }
        }

        private bool _ticketEstaNoPeriodoUtilizacao;
        public bool TicketEstaNoPeriodoUtilizacao
        {
            get => _ticketEstaNoPeriodoUtilizacao;
            set
            {
                if (_ticketEstaNoPeriodoUtilizacao == value)
                {
                    return;
                }

                _ticketEstaNoPeriodoUtilizacao = value;
                OnPropertyChanged();
            }
        }

        private string instrucao;
        public string Instrucao
        {
            get => instrucao;
            set
            {
                if (string.Equals(instrucao, value, StringComparison.Ordinal))
                {
                    return;
                }

                instrucao = value;
                OnPropertyChanged();
            }
        }

        private string instrucaoGerarNFC;
        public string InstrucaoGerarNFC
        {
            get => instrucaoGerarNFC;
            set
            {
                if (string.Equals(instrucaoGerarNFC, value, StringComparison.Ordinal))
                {
                    return;
                }

                instrucaoGerarNFC = value;
                OnPropertyChanged();
            }
        }

        private bool _nfc_hce_habilitado;
        public bool NFC_HCE_Habilitado
        {
            get => _nfc_hce_habilitado;
            set
            {
                if (_nfc_hce_habilitado == value)
                {
                    return;
                }

                _nfc_hce_habilitado = value;
                OnPropertyChanged();
            }
        }

        private bool _usarNfc;
        public bool UsarNFC
        {
            get => _usarNfc;
            set
            {
                if (_usarNfc == value)
                {
                    return;
                }

                _usarNfc = value;
                OnPropertyChanged();
            }
        }

        private StatusGerarTicketNFCEnum _statusGerarTicketNFC;
        public StatusGerarTicketNFCEnum StatusGerarTicketNFC
        {
            get => _statusGerarTicketNFC; set
            {
                if (_statusGerarTicketNFC == value)
                {
                    return;
                }

                _statusGerarTicketNFC = value;
                OnPropertyChanged();
            }
        }

        private bool isHoraMarcada;
        public bool IsHoraMarcada
        {
            get => isHoraMarcada;
            set
            {
                if (isHoraMarcada == value)
                {
                    return;
                }

                isHoraMarcada = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Total validity span from the ticket service; ContarTempo measures elapsed and remaining
        /// time against it.
        /// </summary>
        private TimeSpan __validadeTicket;
        private TimeSpan _validadeTicket
        {
            get => __validadeTicket; set
            {
                if (Equals(__validadeTicket, value))
                {
                    return;
                }

                __validadeTicket = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Whole seconds of validity already used, recomputed on every countdown tick.
        /// </summary>
        private long segundosValidadeGastos;
        private long _segundosValidadeGastos
        {
            get => segundosValidadeGastos;
            set
            {
                if (segundosValidadeGastos == value)
                {
                    return;
                }

                segundosValidadeGastos = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Texts shown to the user for the reading mode and for each NFC generation state.
        /// </summary>
        private const string INSTRUCAO_QRCODE = "POSICIONE O CÓDIGO NO LEITOR";
        private const string INSTRUCAO_NFC = "APROXIME SEU APARELHO DO LEITOR";
        private const string INSTRUCAO_GERAR_NFC_LIGADO = "AGUARDANDO LEITURA...";
        private const string INSTRUCAO_GERAR_NFC_DESLIGADO = "TOQUE PARA GERAR O TICKET";
        private const string INSTRUCAO_NFC_TICKET_USADO = "SUCESSO";
        private const string INSTRUCAO_NFC_TICKET_REJEITADO = "ERRO";

        /// <summary>
        /// Ensures that at most one generation timer is started from this view model at a time.
        /// </summary>
        private bool timerGerarTicketIniciado;
        private bool _timerGerarTicketIniciado
        {
            get => timerGerarTicketIniciado;
            set
            {
                if (timerGerarTicketIniciado == value)
                {
                    return;
                }

                timerGerarTicketIniciado = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Seconds elapsed in the current NFC generation window; 0 means no window is counting or
        /// one has just opened.
        /// </summary>
        private int _tempoGerarTicketNFC;

        private bool processandoUsoTicket;
        private bool _processandoUsoTicket
        {
            get => processandoUsoTicket;
            set
            {
                if (processandoUsoTicket == value)
                {
                    return;
                }

                processandoUsoTicket = value;
                OnPropertyChanged();
            }
        }

        public UsarTicketViewModel(PedidoTicketBarcasDTO pedidoTicket, TicketDTO ticket)
        {
            Title = "Meus Tickets";

            // Resolves the services on a thread-pool task and blocks until done. The NFC service
            // is resolved only on Android, so elsewhere _nfcService stays null and any code that
            // calls it must check the platform first.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>(); 
                _barcodeServices = IoCContainer.Container.Resolve<IBarcodeServices>();
                if (Device.RuntimePlatform == "Android")
                {
                    _nfcService = IoCContainer.Container.Resolve<INFCService>();
                }
            }).Wait();

            PedidoTicket = pedidoTicket;
            Ticket = ticket;
            // Reads from the ticket immediately, so a null ticket fails here.
            emissao = Ticket.issueDate;
            // Placeholder until the first countdown tick writes the real remaining time.
            TempoValidadeTicket = "Carregando...";
            Instrucao = INSTRUCAO_QRCODE;
            InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_DESLIGADO;
            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.DESLIGADO;
        }

        public async Task Inicializar()
        {
            // Calls made while a previous one is still running return at once.
            if (IsBusy)
            {
                return;
            }

            try
            {
                Busy();
                
                // When IsBarcas is false, the path with the server-time check and a countdown to
                // ExpirationDate runs. A Barcas ticket with either hora-marcada flag takes the
                // scheduled path. A Barcas ticket with neither flag gets no decoding, no QR code
                // and no countdown, only NFC setup.
                if (PedidoTicket.IsBarcas == false)
                {
                    await EmitirTicketOnibus();
                }
                else if (PedidoTicket.IsBarcas && (PedidoTicket.IsHoraMarcadaVeiculo || PedidoTicket.IsHoraMarcadaPedestre))
                {
                    IsHoraMarcada = true;
                    await EmitirTicketHoraMarcada();
                }

                // Runs after either path, including when that path returned early after showing
                // the expiry alert.
                InicializarNFC();

                NotBusy();
            }
            catch (Exception ex)
            {
                // Any failure, including one rethrown from the emit methods, clears busy, shows
                // its message and leaves the page.
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        private void InicializarNFC()
        {
            if (GlobalResources.Current.Usuario.funcionalidade.ticket2d.nfc)
            {
                // The && short-circuits, so _nfcService is called only on Android, where it was
                // resolved.
                if (Device.RuntimePlatform == "Android" && _nfcService.IsHCESupported())
                {
                    NFC_HCE_Habilitado = true;

                    // Each handler is removed before it is added, so repeated initialisation
                    // leaves one subscription per event on the shared global object.
                    GlobalResources.Current.HCETicketUsed -= Current_HCETicketUsed;
                    GlobalResources.Current.HCETicketUsed += Current_HCETicketUsed;
                    GlobalResources.Current.HCETicketRejected -= Current_HCETicketRejected;
                    GlobalResources.Current.HCETicketRejected += Current_HCETicketRejected;
                }
            }
        }

        /// <summary>
        /// async void is needed to match the event handler signature.
        /// </summary>
        private async void Current_HCETicketUsed(object sender, EventArgs e)
        {
            await ProcessarTicketUsado();
        }

        private async void Current_HCETicketRejected(object sender, EventArgs e)
        {
            await ProcessarTicketRejeitado();
        }

        private async Task ProcessarTicketUsado()
        {
            // Closes the generation flag first, then shows success for 2 seconds before returning
            // to the off state. A running generation timer sees USADO on its next tick and stops.
            GlobalResources.Current.PodeGerarTicketNFC = false;
            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.USADO;
            InstrucaoGerarNFC = INSTRUCAO_NFC_TICKET_USADO;

            //Delay para exibir sucesso
            await Task.Delay(2000);

            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.DESLIGADO;
            InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_DESLIGADO;
        }

        private async Task ProcessarTicketRejeitado()
        {
            // Same sequence as the used case, but shows the rejection text.
            GlobalResources.Current.PodeGerarTicketNFC = false;
            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.REJEITADO;
            InstrucaoGerarNFC = INSTRUCAO_NFC_TICKET_REJEITADO;

            //Delay para exibir erro
            await Task.Delay(2000);

            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.DESLIGADO;
            InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_DESLIGADO;
        }

        /// <summary>
        /// Passing true sets the global card data to null, which clears what is emulated; otherwise
        /// it publishes the decoded ticket bytes.
        /// </summary>
        private void InicializarHCE(Boolean limparHCE = false)
        {
            //Atualizar string de ticket to NFC PDF417 session
            GlobalResources.Current.NFCCardData = limparHCE ? null : TicketSourceNFC;
        }

        /// <summary>
        /// Exibe a instrução de leitura do ticket (Cartão/QR Code)
        /// </summary>
        private void ExibirInstrucao()
        {
            if (UsarNFC)
            {
                Instrucao = INSTRUCAO_NFC;
            }
            else
            {
                Instrucao = INSTRUCAO_QRCODE;
            }
        }

        /// <summary>
        /// Opens a generation window of about six seconds. If the window starts at tick 0, ticks 1
        /// to 5 raise the counter from 0 to 5 while keeping the flag on, and tick 6 sees 5 and
        /// closes the window.
        /// </summary>
        private void IniciarTimerGerarTicketNFC()
        {
            // The window turns on immediately instead of waiting a second for the first tick. A
            // tap in the middle of a window (counter above 0) neither resets it nor extends it.
            if(_tempoGerarTicketNFC == 0)
            {
                GlobalResources.Current.PodeGerarTicketNFC = true;
                StatusGerarTicketNFC = StatusGerarTicketNFCEnum.LIGADO;
                InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_LIGADO;
            }

            if (!_timerGerarTicketIniciado)
            {
                _timerGerarTicketIniciado = true;

                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // The window also ends early when an HCE event has set USADO or REJEITADO.
                    // Only a status that is still LIGADO is switched to off here, so the
                    // used/rejected handlers keep control of their own message.
                    if(_tempoGerarTicketNFC >= 5 || StatusGerarTicketNFC == StatusGerarTicketNFCEnum.USADO || StatusGerarTicketNFC == StatusGerarTicketNFCEnum.REJEITADO)
                    {
                        _tempoGerarTicketNFC = 0;
                        _timerGerarTicketIniciado = false;
                        GlobalResources.Current.PodeGerarTicketNFC = false;
                        if (StatusGerarTicketNFC == StatusGerarTicketNFCEnum.LIGADO)
                        {
                            StatusGerarTicketNFC = StatusGerarTicketNFCEnum.DESLIGADO;
                            InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_DESLIGADO;
                        }
                    }
                    else
                    {
                        _tempoGerarTicketNFC++;
                        GlobalResources.Current.PodeGerarTicketNFC = true;
                        StatusGerarTicketNFC = StatusGerarTicketNFCEnum.LIGADO;
                        InstrucaoGerarNFC = INSTRUCAO_GERAR_NFC_LIGADO;
                    }

                    // Returning false stops Device.StartTimer. It is false only in the closing
                    // branch, because the else branch has just set the flag to true.
                    return GlobalResources.Current.PodeGerarTicketNFC;
                });
            }
        }

        private async Task EmitirTicketOnibus()
        {
            try
            {
                // The frame is a hex string. Decoding its bytes as ISO-8859-1 and encoding them
                // back gives the same byte values, because that encoding maps each byte to one
                // character.
                var encoding = Encoding.GetEncoding("iso-8859-1");
                //convert PDF417 string to NFC format
                byte[] ticketHex = StringExtensions.ConvertHexStringToByteArray(Ticket.Frame);
                string tdata = encoding.GetString(ticketHex, 0, ticketHex.Length);
                byte[] tdataBytes = encoding.GetBytes(tdata);

                //Atualizar string de ticket to NFC PDF417 session
                TicketSourceNFC = tdataBytes;

                QRCode = Ticket.imageBase64;

                // The current time comes from the ticket service for the user's host and Praca, so
                // the expiry check does not depend on the device clock.
                DateTime dataHoraAtual = Convert.ToDateTime(await _ticketServices.DataHoraAtual(
                    GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                    GlobalResources.Current.Praca.RawDescriptografado));

                // A false result means the ticket has expired. The alert and pop are shown, and
                // the return prevents the countdown from ever starting.
                if (!_ticketServices.ValidarTicketExpirado(Ticket.ExpirationDate, dataHoraAtual, CultureInfo.CurrentCulture))
                {
                    DisplayErrorAlert("Atenção!", "O prazo de utilização do Ticket expirou");
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
                    return;
                }

                // Must be set before the timer starts, because ContarTempo uses it on every tick.
                _validadeTicket = await _ticketServices.ObterTempoExpiracaoTicket(Ticket, CultureInfo.CurrentCulture);

                //Invoca o evento para o time recursivo de segundo em segundo a cada 1 segundo
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    // Stops the timer once no page on the navigation stack has this view model as
                    // its BindingContext, for example after the user navigates back.
                    if (NavigationService.NavigationStack?.Any(p => p.BindingContext == this) != true)
                        return false;

                    var timeToShowOnUi = ContarTempo(Ticket.ExpirationDate);

                    // At zero or below, the alert is shown, the page is popped and the timer
                    // stops. TempoValidadeTicket has already been updated for this tick.
                    if (timeToShowOnUi <= TimeSpan.Zero)
                    {
                        DisplayErrorAlert("Atenção!", "O prazo de utilização do Ticket expirou");
                        Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
                        return false;
                    }

                    //StartTimer has to return true to repeat the event
                    return true;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task EmitirTicketHoraMarcada()
        {
            try
            {
                var encoding = Encoding.GetEncoding("iso-8859-1");
                //convert PDF417 string to NFC format
                byte[] ticketHex = StringExtensions.ConvertHexStringToByteArray(Ticket.Frame);
                string tdata = encoding.GetString(ticketHex, 0, ticketHex.Length);
                byte[] tdataBytes = encoding.GetBytes(tdata);

                //Atualizar string de ticket to NFC PDF417 session
                TicketSourceNFC = tdataBytes;

                QRCode = Ticket.imageBase64;

                //verificar se o ticket expirou
                if (!_ticketServices.ValidarTicketHoraMarcadaExpirado(Ticket.ValidadeTicketHoraMarcada))
                {
                    DisplayErrorAlert("Atenção!", "O prazo de utilização do Ticket expirou");
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
                    return;
                }

                _validadeTicket = await _ticketServices.ObterTempoExpiracaoTicketHoraMarcada(Ticket, CultureInfo.CurrentCulture);

                //Invoca o evento para o time recursivo de segundo em segundo a cada 1 segundo
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (NavigationService.NavigationStack?.Any(p => p.BindingContext == this) != true)
                        return false;

                    // Outside the usage period the timer keeps ticking without updating the
                    // countdown. TempoValidadeTicket keeps its previous text ("Carregando..."
                    // until the period first starts) and the page stays open.
                    TicketEstaNoPeriodoUtilizacao = _ticketServices.ValidarTicketHoraMarcadaEstaPeriodoUtilizacao(this.Ticket.ValidadeTicketHoraMarcada);

                    if (TicketEstaNoPeriodoUtilizacao == false)
                        return true;

                    // Inside the period, the countdown runs to DataMaxima instead of
                    // ExpirationDate.
                    var timeToShowOnUi = ContarTempo(Ticket.ValidadeTicketHoraMarcada.DataMaxima);

                    if (timeToShowOnUi <= TimeSpan.Zero)
                    {
                        DisplayErrorAlert("Atenção!", "O prazo de utilização do Ticket expirou");
                        Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
                        return false;
                    }

                    //StartTimer has to return true to repeat the event
                    return true;
                });
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private TimeSpan ContarTempo(DateTime ticketExpirationDate)
        {
            // Seconds used = total validity minus (expiration minus now). For example, a validity
            // of 2 h with 1 h 30 min left gives 7200 − 5400 = 1800. Remaining time = 7200 − 1800 =
            // 5400 seconds, shown as 01:30:00. DateTime.UtcNow is subtracted directly, so the
            // expiration value is treated as UTC.
            _segundosValidadeGastos = (long)_validadeTicket.Subtract(ticketExpirationDate.Subtract(DateTime.UtcNow)).TotalSeconds;

            //Reduzir
            var timeToShowOnUi = _validadeTicket.Subtract(TimeSpan.FromSeconds(_segundosValidadeGastos));
            //Formatar show on UI
            TempoValidadeTicket = timeToShowOnUi.ToString(@"hh\:mm\:ss");
            return timeToShowOnUi;
        }

        /// <summary>
        /// Comando para usar o ticket via NFC
        /// </summary>
        private ICommand _usarNFCCommand;
        public ICommand UsarNFCCommand
        {
            get
            {
                // Created on first access and cached, so every binding gets the same Command
                // instance.
                return _usarNFCCommand ?? (_usarNFCCommand = new Command(async () =>
                {
                    await ExecuteUsarNFCCommand();
                }));
            }
        }
        public virtual async Task ExecuteUsarNFCCommand()
        {
            try
            {
                // Calls _nfcService without a platform check. If the user agrees, NFC settings are
                // opened and the method returns without touching HCE, so the command has to be run
                // again. If the user declines, execution continues with NFC still off.
                if (_nfcService.IsNFCEnabled() == false)
                {
                    bool habilitarNFC = await DisplayQuestionAsync("Atenção", "É necessário habilitar o NFC nas configuações do dispositivo. Deseja habilitar agora?", "Sim", "Não");

                    if (habilitarNFC)
                    {
                        _nfcService.EnableNFC();
                        return;
                    }
                }

                // Reads UsarNFC as it is when the command runs: true publishes the ticket bytes as
                // card data, and false clears them. The instruction text is then switched to
                // match.
                InicializarHCE(!UsarNFC);
                ExibirInstrucao() ;
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        private ICommand _gerarTicketNFCCommand;
        public ICommand GerarTicketNFCCommand
        {
            get
            {
                return _gerarTicketNFCCommand ?? (_gerarTicketNFCCommand = new Command(async () =>
                {
                    await ExecuteGerarTicketNFCCommand();
                }));
            }
        }
        public virtual async Task ExecuteGerarTicketNFCCommand()
        {
            try
            {
                // Only starts or continues the generation window; the HCE events report the
                // outcome.
                IniciarTimerGerarTicketNFC();
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
    }
}
