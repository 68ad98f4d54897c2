/*
 * Lists the signed-in user's cards so that one can be chosen for blocking, using the restriction
 * id, description, value, fees and operation code the caller passes in. Inicializar must run
 * first: it loads the cards by CPF into CartoesBruto, fills Cartoes with the unfiltered list and
 * computes ValorComTaxa from Valor, ValorTaxa and Operacao. FiltroCommand rebuilds Cartoes from
 * CartoesBruto by a text match. SelecionarCommand asks for confirmation, then either opens a
 * payment page when a charge applies or requests the block directly and routes by the returned
 * code. IsBusy keeps these operations from overlapping.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Newtonsoft.Json;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Essentials;
using Melnoza.BrinoTra.Application.IoC;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class BloquearCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;
        protected ICartaoServices _cartaoServices;
        protected IKeyboardHelper _keyboardHelper;
        private string _textoFiltro = string.Empty;
        /// <summary>
        /// Full result of the last query; FiltrarCartoes reads it and builds Cartoes from it.
        /// </summary>
        private IEnumerable<CartaoDTO> _cartoesBruto;
        private IDevice _dispositivo;
        private ObservableCollection<CartaoDTO> _cartoes;
        private ICommand _filtroCommand;
        private CartaoDTO _cartao;
        private ICommand _selecionarCommand;
        public ObservableCollection<CartaoDTO> Cartoes
        {
            get => _cartoes;
            set
            {
                if (Equals(_cartoes, value)) return;
                _cartoes = value;
                OnPropertyChanged();
            }
        }

        private IEnumerable<CartaoDTO> CartoesBruto
        {
            get => _cartoesBruto;
            set
            {
                if (Equals(_cartoesBruto, value)) return;
                _cartoesBruto = value;
                OnPropertyChanged();
            }
        }

        private string TextoFiltro
        {
            get => _textoFiltro;
            set
            {
                if (string.Equals(_textoFiltro, value, StringComparison.Ordinal)) return;
                _textoFiltro = value;
                OnPropertyChanged();
            }
        }

        private IDevice _device
        {
            get => _dispositivo;
            set
            {
                if (Equals(_dispositivo, value)) return;
                _dispositivo = value;
                OnPropertyChanged();
            }
        }

        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value)) return;
                _cartao = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Restriction id, kept as a string and parsed to int only when the block is requested
        /// directly.
        /// </summary>
        string IdRestricao;
        /// <summary>
        /// Operation code: calcularValor adds the fee for 0, subtracts it for 1 and adds it for any
        /// other value; it is also passed on to the block request and the payment page.
        /// </summary>
        int _Operacao;
        string Descricao;
        double _Valor;
        double _ValorTaxa;
        double _ValorComTaxa;
        string _Endereco;
        bool _haTaxas;
        ObservableCollection<DetalheTaxaDTO> _taxas;

        private int Operacao
        {
            get => _Operacao;
            set
            {
                if (_Operacao == value) return;
                _Operacao = value;
                OnPropertyChanged();
            }
        }
        public double Valor
        {
            get => _Valor;
            set
            {
                if (_Valor == value) return;
                _Valor = value;
                OnPropertyChanged();
            }
        }
        public double ValorTaxa
        {
            get => _ValorTaxa;
            set
            {
                if (_ValorTaxa == value) return;
                _ValorTaxa = value;
                OnPropertyChanged();
            }
        }
        /// <summary>
        /// Set in this class only by calcularValor during Inicializar; ExecuteSelecionarCommand
        /// uses it to decide whether payment is required.
        /// </summary>
        public double ValorComTaxa
        {
            get => _ValorComTaxa;
            set
            {
                if (_ValorComTaxa == value) return;
                _ValorComTaxa = value;
                OnPropertyChanged();
            }
        }
        public string Endereco
        {
            get => _Endereco;
            set
            {
                if (string.Equals(_Endereco, value, StringComparison.Ordinal)) return;
                _Endereco = value;
                OnPropertyChanged();
            }
        }

        public bool HaTaxas
        {
            get => _haTaxas;
            set
            {
                if (_haTaxas == value) return;
                _haTaxas = value;
                OnPropertyChanged();
            }
        }

        public ObservableCollection<DetalheTaxaDTO> Taxas
        {
            get => _taxas;
            set
            {
                if (Equals(_taxas, value)) return;
                _taxas = value;
                OnPropertyChanged();
            }
        }
        public BloquearCartaoViewModel(string id, string nome, double valor, ObservableCollection<DetalheTaxaDTO> taxas, double valorTaxa, bool haTaxas, int operacao)
        {
            Title = "Bloquear Cartão";

            // Resolution runs on a thread-pool task, so the services and _device are assigned only
            // once that task has run, not when the constructor returns.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            });
            // Caller values are stored as given; ValorComTaxa is derived later, in Inicializar.
            IdRestricao = id;
            Descricao = nome;
            Valor = valor;
            Taxas = taxas;
            HaTaxas = haTaxas;
            ValorTaxa = valorTaxa;
            Operacao = operacao;
        }
        /// <summary>
        /// Example: Valor 10 and ValorTaxa 2 give 12 for operacao 0, 8 for operacao 1 and 12 for
        /// any other code.
        /// </summary>
        private void calcularValor(int operacao)
        {
            switch (operacao)
            {
                case 0:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
                case 1:
                    ValorComTaxa = Valor - ValorTaxa;
                    break;
                default:
                    ValorComTaxa = Valor + ValorTaxa;
                    break;
            }
        }

        /// <summary>
        /// Relies on _device, which is set by the constructor's background task.
        /// </summary>
        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// While busy, HasRecords is forced to true; otherwise it is true only when Cartoes holds
        /// at least one card and false when it is null or empty.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
            {
                HasRecords = true;
                return;
            }

            HasRecords = Cartoes != null && Cartoes.Count > 0;
        }
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();
                // Order matters: FiltrarCartoes reads CartoesBruto, so the query must finish
                // first, and the empty filter keeps every card that has at least one searched
                // field set.
                await ConsultarCartoes();
                await FiltrarCartoes(string.Empty);
                calcularValor(Operacao);

                HideLoading();

                NotBusy();
                SetHasRecords();

            }
            catch (AppException appEx)
            {
                HideLoading();

                NotBusy();
                SetHasRecords();

                // After a failed load the alert is shown first, and then the page is popped.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", appEx.Message, "OK");
                    await NavigationService.PopAsync();
                });
            }
        }

        private async Task ConsultarCartoes()
        {
            try
            {
                // Queries by the CPF in DadosUsuario, limited to the card types the user may
                // recharge; exceptions of any type are rethrown, but Inicializar handles only
                // AppException.
                CartoesBruto = await _cartaoServices.ConsultarCartoesCpf(
                    host: GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                    raw: GlobalResources.Current.Praca.RawDescriptografado,
                    usuarioId: GlobalResources.Current.Usuario.usuarioId,
                    tiposPermitidos: GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos,
                    cpf: GlobalResources.Current.DadosUsuario.cpf);

            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private async Task FiltrarCartoes(string filtro)
        {
            await Task.Run(() =>
            {
                // A card matches when its serial number, card type description, name or balance
                // contains the filter, compared in lower case; the balance is formatted as
                // currency under the current culture. Example: filter "a12" matches serial "A123".
                var itens = CartoesBruto.Where(p =>
                    (p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower()))
                    || (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower()))
                    || (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower()))
                    || (p.AreaPermiteRecarga?.Saldo != null && p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower()))
                );

                // A new collection replaces the old one, so the Cartoes setter raises
                // PropertyChanged and bound lists refresh.
                Cartoes = new ObservableCollection<CartaoDTO>(itens);
            });
        }
        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async (obj) => await ExecuteFiltroCommand(obj)));

        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();

                SetHasRecords();

                // A null command parameter becomes the empty string, which restores the full list.
                TextoFiltro = obj?.ToString() ?? string.Empty;

                await FiltrarCartoes(TextoFiltro);

                // The keyboard is hidden on the UI thread once the filtered list is in place.
                Device.BeginInvokeOnMainThread(() => { _keyboardHelper.HideKeyboard(); });
                
                HideLoading();

                NotBusy();
                SetHasRecords();
            }
            catch (AppException appEx)
            {
                HideLoading();

                NotBusy();
                SetHasRecords();
                
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", appEx.Message, "OK");
                });
            }
        }

        public ICommand SelecionarCommand => _selecionarCommand ?? (_selecionarCommand = new Command(async () => await ExecuteSelecionarCommand()));

        public virtual async Task ExecuteSelecionarCommand()
        {
            if (IsBusy)
                return;

            // Busy is set before the try, so the finally clears it on every path, including the
            // early return to the payment page and a declined confirmation.
            Busy();
            try
            {
                // Cartao must already be selected because its CartaoId is read for the question;
                // declining ends the command with nothing changed.
                if (await DisplayQuestionAsync("Atenção!", "Tem certeza que você deseja bloquear o cartão " + Cartao.CartaoId.ToString() + " selecionado?"))
                {
                    // A positive total or any fees means the stored values and the selected card
                    // go to PagarBloqueioCartaoViewModel instead of the block being requested
                    // here.
                    if ((ValorComTaxa > 0 || HaTaxas))
                    {
                        ShowLoading("Carregando...");
                        HideLoading();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushAsync(new PagarBloqueioCartaoViewModel(Valor, Taxas, ValorTaxa, HaTaxas, Cartao, IdRestricao, Descricao, Operacao));
                        });
                        return;
                    }
                    else
                    {
                        ShowLoading("Carregando...");
                        HideLoading();
                        // The card's UsuarioId, the user id and IdRestricao must be numeric
                        // strings; otherwise int.Parse throws FormatException, which the
                        // AppException handler below does not catch.
                        var CartUsuId = int.Parse(Cartao.UsuarioId);
                        SolicitarBloqueioCartaoDTO result = await _recargaServices.SolicitarBloqueioCartao(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, CartUsuId, int.Parse(GlobalResources.Current.Usuario.usuarioId), Cartao.CartaoId, int.Parse(IdRestricao), Descricao, Valor, ValorTaxa, Operacao, 0);
                        // A 400 whose message contains "existe um pedido" is treated as an already
                        // pending request: a fixed alert replaces the server text and the user is
                        // sent to MenuCartaoViewModel.
                        if (result.codigo == 400 && result.mensagem.Contains("existe um pedido"))
                        {
                            // Reading indexes 2 and 4 requires at least five colon-separated
                            // segments, otherwise IndexOutOfRangeException is thrown.
                            var vetMens = result.mensagem.Split(':');
                            var AtendenteNome = vetMens[2];
                            var Mensagem = vetMens[4];
                            await DisplayAlertAsync("Atenção!", "Já existe um pedido para o usuário em análise.  Em caso de dúvidas entre em contato pelo formulário fale conosco no menu cadastre-se.", "OK");
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new MenuCartaoViewModel());
                            });
                        }
                        else if (result.codigo >= 400)
                        {
                            // Any other code of 400 or above shows the server's message and leaves
                            // the user on this page.
                            await DisplayAlertAsync("Atenção!", result.mensagem, "OK");
                        }
                        else
                        {
                            // On success the server's message is shown, or empty text when it is
                            // null, and then the detail page is replaced with InicioViewModel.
                            await DisplayAlertAsync("Sucesso!",result.mensagem == null? "": result.mensagem, "OK");
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                NavigationService.SwitchDetailPage(new InicioViewModel());
                            });
                        }
                        NotBusy();
                        HideLoading();
                    }
                }
            }
            catch (AppException appEx)
            {
                HideLoading();

                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", appEx.Message, "OK");
                });
            }
            finally
            {
                NotBusy();
            }
        }
    }
}
