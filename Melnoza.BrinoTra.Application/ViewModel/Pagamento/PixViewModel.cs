/*
 * Creates or redisplays a Pix charge for an order and lets the user check whether it has been
 * paid. The first constructor takes order data and leaves Txid null, so Inicializar calls
 * GerarCobranca and fills the QR image, QR text, amount, transaction id, issue time and expiry
 * from the reply. The second constructor receives an existing charge's Txid, QR image and dates,
 * so Inicializar only sets up the display. VerificaPagamentoCommand then queries the charge by
 * Txid and raises OnPagamentoAprovado when the status is CONCLUIDA. The QR code is shown as an
 * image, or as text cut to 30 characters that ExibirCodigoCompletoCommand expands to full length.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Data.Web.DataTransportEntities;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Pagamento
{
    public class PixViewModel : NavigationViewModel
    {
        private IDevice _deviceValue;
        private IDevice _device
        {
            get => _deviceValue;
            set
            {
                if (Equals(_deviceValue, value)) return;
                _deviceValue = value;
                OnPropertyChanged(nameof(_device));
            }
        }

        private IPagamentoServices _pagamentoServices;

        private PagamentoPixDTO _pixResponse;
        private PagamentoPixDTO PixResponse
        {
            get => _pixResponse;
            set
            {
                if (Equals(_pixResponse, value)) return;
                _pixResponse = value;
                OnPropertyChanged(nameof(PixResponse));
            }
        }

        private string _textoImagemQrCode;
        public string TextoImagemQrCode
        {
            get => _textoImagemQrCode;
            set
            {
                if (string.Equals(_textoImagemQrCode, value, StringComparison.Ordinal))
                    return;

                _textoImagemQrCode = value;
                // Also raises a change for ExibirCodigoCompletoCommand, so bindings re-read that
                // command whenever the full QR text changes.
                OnPropertyChanged("ExibirCodigoCompletoCommand");
                OnPropertyChanged(nameof(TextoImagemQrCode));
            }
        }

        private string _qrCode;
        public string QRCode
        {
            get => _qrCode;
            set
            {
                if (string.Equals(_qrCode, value, StringComparison.Ordinal))
                    return;

                _qrCode = value;
                OnPropertyChanged(nameof(QRCode));
            }
        }

        private string _nomeCartao;
        public string NomeCartao
        {
            get => _nomeCartao;
            set
            {
                if (string.Equals(_nomeCartao, value, StringComparison.Ordinal))
                    return;

                _nomeCartao = value;
                OnPropertyChanged(nameof(NomeCartao));
            }
        }

        private string _nomeCartaoErro;
        public string NomeCartaoErro
        {
            get => _nomeCartaoErro;
            set
            {
                if (string.Equals(_nomeCartaoErro, value, StringComparison.Ordinal))
                    return;

                _nomeCartaoErro = value;
                OnPropertyChanged(nameof(NomeCartaoErro));
            }
        }

        /// <summary>
        /// Expiry of the charge. validadeCobranca computes it for a new charge; the second
        /// constructor parses it from dataValidade.
        /// </summary>
        private DateTime _validade;
        public DateTime validade
        {
            get => _validade;
            set
            {
                if (Equals(_validade, value)) return;
                _validade = value;
                OnPropertyChanged(nameof(validade));
            }
        }

        /// <summary>
        /// The amount is kept as text. For a new charge the server's Valor string later replaces
        /// the constructor's formatted value.
        /// </summary>
        private string _valor;
        public string Valor
        {
            get => _valor;
            set
            {
                if (string.Equals(_valor, value, StringComparison.Ordinal))
                    return;

                _valor = value;
                OnPropertyChanged(nameof(Valor));
            }
        }

        private string _pedidoIdValue;
        public string _pedidoId
        {
            get => _pedidoIdValue;
            set
            {
                if (string.Equals(_pedidoIdValue, value, StringComparison.Ordinal))
                    return;

                _pedidoIdValue = value;
                OnPropertyChanged(nameof(_pedidoId));
            }
        }

        private string _pedidoIdComplementoValue;
        private string _pedidoIdComplemento
        {
            get => _pedidoIdComplementoValue;
            set
            {
                if (string.Equals(_pedidoIdComplementoValue, value, StringComparison.Ordinal))
                    return;

                _pedidoIdComplementoValue = value;
                OnPropertyChanged(nameof(_pedidoIdComplemento));
            }
        }

        private string _txid;
        public string Txid
        {
            get => _txid;
            set
            {
                if (string.Equals(_txid, value, StringComparison.Ordinal))
                    return;

                _txid = value;
                OnPropertyChanged(nameof(Txid));
            }
        }

        private string _dataHora;
        public string DataHora
        {
            get => _dataHora;
            set
            {
                if (string.Equals(_dataHora, value, StringComparison.Ordinal))
                    return;

                _dataHora = value;
                OnPropertyChanged(nameof(DataHora));
            }
        }

        /// <summary>
        /// Inicializar always sets this to the fixed image name img_pix.png before anything else.
        /// </summary>
        private string _qrCodePagamento;
        public string PhotoPix
        {
            get => _qrCodePagamento;
            set
            {
                if (string.Equals(_qrCodePagamento, value, StringComparison.Ordinal))
                    return;

                _qrCodePagamento = value;
                OnPropertyChanged(nameof(PhotoPix));
            }
        }

        private TipoPedidoEnum _tipoPedido;
        public TipoPedidoEnum TipoPedido
        {
            get => _tipoPedido;
            set
            {
                if (Equals(_tipoPedido, value)) return;
                _tipoPedido = value;
                OnPropertyChanged(nameof(TipoPedido));
            }
        }

        private FormaPagamentoEnum _formaPagamentoValue;
        private FormaPagamentoEnum _formaPagamento
        {
            get => _formaPagamentoValue;
            set
            {
                if (Equals(_formaPagamentoValue, value)) return;
                _formaPagamentoValue = value;
                OnPropertyChanged(nameof(_formaPagamento));
            }
        }

        public event EventHandler OnPagamentoAprovado;
        public event EventHandler OnPagamentoNaoAprovado;

        /// <summary>
        /// Image mode is the default. Only an explicit false in the user's exibirQrCodePagamento
        /// flag switches to text mode.
        /// </summary>
        private bool _exibirImagemQrCode = true;
        public bool ExibirImagemQrCode
        {
            get { return _exibirImagemQrCode; }
            set
            {
                if (_exibirImagemQrCode == value) return;
                _exibirImagemQrCode = value;
                OnPropertyChanged(nameof(ExibirImagemQrCode));
            }
        }
        private bool _exibirTextoQrCode;
        public bool ExibirTextoQrCode
        {
            get { return _exibirTextoQrCode; }
            set
            {
                if (_exibirTextoQrCode == value) return;
                _exibirTextoQrCode = value;
                OnPropertyChanged(nameof(ExibirTextoQrCode));
            }
        }
        /// <summary>
        /// Holds the text shown in text mode: the truncated QR text after a charge is created, or
        /// the full text after ExibirCodigoCompletoCommand runs.
        /// </summary>
        public string _textoQrCode;
        public string TextoQrCodeManipulado
        {
            get { return _textoQrCode; }
            set
            {
                if (_textoQrCode != value)
                {
                    _textoQrCode = value;
                    OnPropertyChanged(nameof(TextoQrCodeManipulado));
                }
            }
        }

        /// <summary>
        /// Construtor para chamar dados de cobrança
        /// </summary>
        public PixViewModel(
            TipoPedidoEnum tipoPedido,
            FormaPagamentoEnum formaPagamento,
            string pedidoId,
            string pedidoIdComplemento,
            double valor,
            bool onibus,
            bool horaMarcada,
            bool reagendamento)
        {
            // Resolves the services on a pool thread and blocks until that finishes, so every
            // service field is set before the assignments below run.
            Task.Run(() =>
            {
                _device = IoCContainer.Container.Resolve<IDevice>();
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
            }).Wait();

            TipoPedido = tipoPedido;
            _formaPagamento = formaPagamento;
            _pedidoIdComplemento = pedidoIdComplemento;
            // Default ToString uses the current culture, e.g. 12.5 becomes "12.5" under en-US or
            // "12,5" under pt-BR. GerarCobranca parses this same string back with double.Parse, so
            // both steps must run under one culture.
            Valor = valor.ToString();
            _pedidoId = pedidoId;
        }

        /// <summary>
        /// Construtor para chamar quando vem da consulta de pagamento na tela inicial
        /// </summary>
        public PixViewModel(
            TipoPedidoEnum tipoPedido,
            FormaPagamentoEnum formaPagamento,
            string pedidoId,
            double valor,
            string txid,
            string imageQr,
            string dataValidade,
            string dataEmissao
            )
        {
            // Uses the same blocking resolution as the other constructor, so the services exist
            // before the fields are filled.
            Task.Run(() =>
            {
                _device = IoCContainer.Container.Resolve<IDevice>();
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _pagamentoServices = IoCContainer.Container.Resolve<IPagamentoServices>();
            }).Wait();

            TipoPedido = tipoPedido;
            _formaPagamento = formaPagamento;
            // N2 gives two decimals with group separators, e.g. 1234.5 becomes "1,234.50" in
            // en-US. Txid is set here, so Inicializar creates no new charge and GerarCobranca
            // never parses this string.
            Valor = valor.ToString("N2");
            _pedidoId = pedidoId;
            Txid = txid;
            QRCode = imageQr;
            // Parsed with the current culture. A string that culture cannot read throws
            // FormatException out of the constructor.
            validade = DateTime.Parse(dataValidade);
            DataHora = dataEmissao;
        }


        /// <summary>
        /// Inicialização da view, tenta criar a cobrança e carregar os dados do QRCode
        /// </summary>
        public async Task Inicializar()
        {
            // Returns at once if the busy state is already set. An AppException is shown as an
            // alert on the UI thread. The finally block clears the overlay and busy state on every
            // path, including exceptions of other types that still propagate to the caller.
            if (IsBusy)
                return;

            try
            {

                PhotoPix = "img_pix.png";

                // The flag is a nullable bool: null and true keep image mode, and only false hides
                // the image and shows the text.
                if (GlobalResources.Current.Usuario.funcionalidade.exibirQrCodePagamento != null)
                {
                    switch (GlobalResources.Current.Usuario.funcionalidade.exibirQrCodePagamento ?? false)
                    {
                        case false:
                            ExibirImagemQrCode = false;
                            ExibirTextoQrCode = true;
                            break;
                    }
                }

                // Txid is null only after the first constructor, so a charge is created only for a
                // new order. The second constructor's data is shown as passed.
                if (Txid == null)
                {
                    PagamentoPixDTO response = await GerarCobranca();
                    // GerarCobranca returns null after it has already shown its own error alert;
                    // in that case no field is updated.
                    if (response != null)
                    {
                        QRCode = response.ImagemQRcode;
                        TextoImagemQrCode = response.TextoImagemQRcode;
                        Valor = response.Valor;
                        Txid = response.IdTransacao;
                        // DataHora must be assigned before validadeCobranca, which reads it and
                        // trims it in place.
                        DataHora = response.DataHora;
                        validadeCobranca(response.TempoExpiracao);
                        // Truncation reads TextoImagemQrCode, so it must come after that property
                        // is set above.
                        TextoQrCodeManipulado = ManipulateTextQrCode(TextoImagemQrCode);
                    }
                }
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        /// <summary>
        /// Keeps the first 30 characters and appends "...", e.g. a 120-character Pix text becomes
        /// 33 characters. The input must be non-null and at least 30 characters long, or Length or
        /// Substring throws and the exception is rethrown.
        /// </summary>
        private string ManipulateTextQrCode(string textoQrCode)
        {

            try
            {
                int characters = textoQrCode.Length;

                return textoQrCode.Substring(0, 30) + "...";
            }
            catch(Exception ex )
            {
                throw ex;
            }
        }
        /// <summary>
        /// Shows the whole QR text in text mode by copying TextoImagemQrCode over the truncated
        /// value.
        /// </summary>
        private void AmpliateTextQrCode()
        {
            try
            {
                TextoQrCodeManipulado = TextoImagemQrCode;
            }
            catch(Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Calcula a validade da cobrança com base no tempo de expiração
        /// </summary>
        private DateTime validadeCobranca(string tempoExpiracao)
        {
           
            // Drops the last character of DataHora and writes the shorter text back to DataHora.
            // This changes the issue time on display, and a second call would trim it again. A
            // null DataHora throws here. The rest is parsed with the invariant culture.
            DataHora = DataHora.Substring(0, DataHora.Length - 1);
            var dataHora = System.DateTime.Parse(DataHora, System.Globalization.CultureInfo.InvariantCulture);
            
            // TempoExpiracao is read as seconds: "3600" gives 60 minutes, which are added to the
            // issue time. double.Parse uses the current culture, and a null or non-numeric value
            // throws.
            var tempoMinutos = double.Parse(tempoExpiracao) / 60;
            validade = dataHora.AddMinutes(tempoMinutos);

            return validade;
        }


        /// <summary>
        /// Gera a api de cobrança para o pagamento via pix
        /// </summary>
        private async Task<PagamentoPixDTO> GerarCobranca()
        {
            // Sends the gateway host from the user's functionality settings, the decrypted Praca
            // data, the order type, both order ids and the amount parsed from Valor. Any
            // exception, including one from double.Parse or a null Praca, is shown in an alert
            // with its full ToString text, and the method returns null. The finally block clears
            // the overlay and busy state on both paths.
            try
            {
                ShowLoading("Gerando cobrança Pix");
                PixResponse = await _pagamentoServices.ProcessarPagamentoPix(
                                            GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host,
                                            GlobalResources.Current.Praca.RawDescriptografado,
                                            TipoPedido,
                                            _pedidoId,
                                            _pedidoIdComplemento,
                                            double.Parse(Valor));
                HideLoading();
                // Copies the reply into a new DTO holding only the fields Inicializar reads.
                // Status is not carried over, while PixResponse keeps the full reply.
                return new PagamentoPixDTO
                {
                    IdTransacao = PixResponse.IdTransacao,
                    ImagemQRcode = PixResponse.ImagemQRcode,
                    Valor = PixResponse.Valor,
                    Instituicao = PixResponse.Instituicao,
                    TempoExpiracao = PixResponse.TempoExpiracao,
                    TextoImagemQRcode = PixResponse.TextoImagemQRcode,
                    DataHora = PixResponse.DataHora
                };
            }
            catch (Exception e)
            {
                await DisplayAlertAsync(e.ToString());
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
            return null;
        }

        ICommand _verificaPagamentoCommand;
        public ICommand VerificaPagamentoCommand => _verificaPagamentoCommand
            ?? (_verificaPagamentoCommand = new Command(async () => await VerificarCobrancaCommand()));


        /// <summary>
        /// Verifica se o pagamento foi concluido
        /// </summary>
        public async Task VerificarCobrancaCommand()
        {
            // Queries the charge by Txid, so it depends on Txid having been set by either
            // constructor path. The status check is an exact, case-sensitive comparison with
            // CONCLUIDA; any other value shows the not-confirmed alert. A null Status throws and
            // ends in the catch as an alert.
            try
            {
                ShowLoading("Verificando o pagamento...");

                PixResponse = await _pagamentoServices.ConsultarPagamentoPix(GlobalResources.Current.Usuario.funcionalidade.integracaoPagamento.host, GlobalResources.Current.Praca.RawDescriptografado, Txid);

                if (PixResponse.Status.Equals("CONCLUIDA"))
                {
                    HideLoading();
                    ShowLoading("Pagamento confirmado");

                    // The approval event fires only when a handler is attached. With none, the
                    // finally block closes the confirmation overlay and nothing else happens.
                    if (OnPagamentoAprovado != null)
                    {
                        OnPagamentoAprovado(this, EventArgs.Empty);
                        HideLoading();
                        NotBusy();
                    }
                }
                else
                {
                    await DisplayAlertAsync("Atencão", "O pagamento pix ainda não foi confirmado.", "OK");
                }
            }
            catch(Exception e )
            {
                await DisplayAlertAsync("Atenção!", e.Message, "OK");
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        public void MinimizeApp() => _device.MinimizeApp();

        #region ExibirCodigoCompletoCommand
        ICommand _exibirCodigoCompletoCommand;
        public ICommand ExibirCodigoCompletoCommand => _exibirCodigoCompletoCommand ??
            (_exibirCodigoCompletoCommand = new Command(() => ExecuteExibirCodigoCompletoCommand()));

        public virtual void ExecuteExibirCodigoCompletoCommand()
        {
            AmpliateTextQrCode();
        }
        #endregion

        #region ExibirAlertaCommand
        ICommand _exibirAlertaCommand;
        public ICommand ExibirAlertaCommand => _exibirAlertaCommand
            ?? (_exibirAlertaCommand = new Command(() => ExibirAlerta()));

        /// <summary>
        /// Only shows the confirmation message. Nothing in this method writes to the clipboard.
        /// </summary>
        public virtual void ExibirAlerta()
        {
            DisplaySuccessAlert("Ok!", "Código para pagamento copiado para a área de transferência!");
        }



        #endregion
    }
}
