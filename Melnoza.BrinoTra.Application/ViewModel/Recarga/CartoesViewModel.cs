/*
 * Loads the signed-in user's cards and exposes a filtered list of them for the bound view, then
 * gates each selected card before opening the recharge purchase page. Inicializar must run first:
 * it fills CartoesBruto, loads parametroControleFrequencia, may load CartoesCpf, and builds
 * Cartoes through one of two filter methods. The refresh and filter commands reuse the same branch
 * on parametroControleFrequencia.active. ExecuteDetalheCommand checks the card and area status
 * codes and, when the parameter is active and the card is flagged, consults re-registration
 * periods and records before navigating. Session data comes from GlobalResources.Current, and
 * every command shares the IsBusy guard set through Busy and NotBusy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Infra.Platform.Tools;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Newtonsoft.Json;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class CartoesViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Services are assigned in the constructor by resolving them from the Autofac container,
        /// so they are set before any command or Inicializar can run.
        /// </summary>
        protected IRecargaServices _recargaServices;
        protected ICartaoServices _cartaoServices;
        protected IKeyboardHelper _keyboardHelper;
        private IRecadastramentoService _recadastramentoService;
        /// <summary>
        /// Set in ExecuteDetalheCommand to the first period the service reports for the current
        /// date; its name and start and end dates are used to pick the matching re-registration
        /// record.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;

        #endregion

        #region Properties


        /// <summary>
        /// Complete card list from the last ConsultarCartoes call, never shown directly; both
        /// filter methods read from it, so it must be loaded before either runs.
        /// </summary>
        private IEnumerable<CartaoDTO> _cartoesBruto;
        private IEnumerable<CartaoDTO> CartoesBruto
        {
            get => _cartoesBruto;
            set
            {
                if (Equals(_cartoesBruto, value))
                    return;
                _cartoesBruto = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Cards found by the user's CPF, loaded only when parametroControleFrequencia is active;
        /// FiltrarCartoesFrequentesAtivo enumerates it, so it needs to be non-null when that method
        /// runs.
        /// </summary>
        private IEnumerable<CartaoDTO> _cartoesCpf;
        private IEnumerable<CartaoDTO> CartoesCpf
        {
            get => _cartoesCpf;
            set
            {
                if (Equals(_cartoesCpf, value))
                    return;
                _cartoesCpf = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Last text applied by FiltroCommand, kept so a refresh reapplies the same filter; it
        /// starts empty and FiltroCommand turns a null argument into empty, so the filter methods
        /// never get null from it.
        /// </summary>
        private string _textoFiltro = string.Empty;
        private string TextoFiltro
        {
            get => _textoFiltro;
            set
            {
                if (string.Equals(_textoFiltro, value, StringComparison.Ordinal))
                    return;
                _textoFiltro = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Bound list; each filter call replaces it with a new collection rather than editing it,
        /// so the setter raises PropertyChanged on every rebuild.
        /// </summary>
        private ObservableCollection<CartaoDTO> _cartoes; 
        public ObservableCollection<CartaoDTO> Cartoes
        {
            get => _cartoes;
            set
            {
                if (Equals(_cartoes, value))
                    return;
                _cartoes = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null until carregarParametroListaFrequentes runs; after that it is always a fresh
        /// instance whose active flag chooses between the CPF-merged and plain card lists and also
        /// gates the re-registration checks in ExecuteDetalheCommand.
        /// </summary>
        private ConsumerParameterDTO _parametroControleFrequencia;
        private ConsumerParameterDTO parametroControleFrequencia
        {
            get => _parametroControleFrequencia;
            set
            {
                if (Equals(_parametroControleFrequencia, value))
                    return;
                _parametroControleFrequencia = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Card selected in the view; ExecuteDetalheCommand and getRecadastramentos read it, so the
        /// binding has to set it before DetalheCommand fires.
        /// </summary>
        private CartaoDTO _cartao;
        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value))
                    return;
                _cartao = value;
                OnPropertyChanged();
            }
        }

        private string _filtro;
        public string Filtro
        {
            get => _filtro;
            set
            {
                if (string.Equals(_filtro, value, StringComparison.Ordinal))
                    return;
                _filtro = value;
                OnPropertyChanged();
            }
        }

        private bool _searchBarIOS10OrMinorVisible;
        public bool SearchBarIOS10OrMinorVisible
        {
            get => _searchBarIOS10OrMinorVisible;
            set
            {
                if (_searchBarIOS10OrMinorVisible == value)
                    return;
                _searchBarIOS10OrMinorVisible = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Toggled by the Busy and NotBusy overrides below, so the add-card control is hidden for
        /// as long as an operation holds the busy state.
        /// </summary>
        private bool _adicionarCartaoVisivel;
        public bool AdicionarCartaoVisivel
        {
            get => _adicionarCartaoVisivel;
            set
            {
                if (_adicionarCartaoVisivel == value)
                    return;
                _adicionarCartaoVisivel = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the last frequent-list result or becomes true when the matching re-registration is
        /// APROVADO; ExecuteDetalheCommand navigates to the purchase page only when it is true on
        /// the re-registration path.
        /// </summary>
        private bool _frequente;
        public bool Frequente
        {
            get => _frequente;
            set
            {
                if (_frequente == value)
                    return;
                _frequente = value;
                OnPropertyChanged();
            }
        }

        private bool _verificarRecadastramento;
        public bool VerificarRecadastramento
        {
            get => _verificarRecadastramento;
            set
            {
                if (_verificarRecadastramento == value)
                    return;
                _verificarRecadastramento = value;
                OnPropertyChanged();
            }
        }

        private int _usuarioTransporte;
        public int UsuarioTransporte
        {
            get => _usuarioTransporte;
            set
            {
                if (_usuarioTransporte == value)
                    return;

                _usuarioTransporte = value;
                OnPropertyChanged();
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Service resolution runs on a thread-pool task and Wait blocks until it finishes, so all
        /// five services are assigned before the constructor returns; a resolution failure surfaces
        /// from Wait as an AggregateException.
        /// </summary>
        public CartoesViewModel() : base()
        {
            Title = "Meus Cartões";
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
            }).Wait();
            SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10,3);
            AdicionarCartaoVisivel = false;
            SearchBarIOS10OrMinorVisible = PlatformTools.CheckiOSSystemVersion(10,3);
        }


        /// <summary>
        /// Extends the base busy state by hiding the add-card control; NotBusy below shows it
        /// again.
        /// </summary>
        protected override void Busy()
        {
            base.Busy();
            AdicionarCartaoVisivel = false;
        }

        protected override void NotBusy()
        {
            base.NotBusy();
            AdicionarCartaoVisivel = true;
        }

        /// <summary>
        /// While busy it reports records so the empty state is not shown during a load; otherwise
        /// it is true only for a non-null Cartoes with at least one item, e.g. an empty collection
        /// after a filter gives false.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (IsBusy)
                HasRecords = true;
            else
                HasRecords = Cartoes != null && Cartoes.Count > 0;
        }


        /// <summary>
        /// The IsBusy check stops a second call from starting while an earlier load still holds the
        /// busy state.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                // Cards are fetched before the parameter because both filter paths below enumerate
                // CartoesBruto.
                await ConsultarCartoes();

                await carregarParametroListaFrequentes();
                // CPF cards are fetched only when the re-registration feature has a positive id
                // and at least one host and the frequent-list parameter is active; if the
                // parameter is active but the feature is absent, CartoesCpf is not loaded here.
                if (GlobalResources.Current.Usuario.funcionalidade.recadastramento != null 
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.id > 0
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host != null
                    && GlobalResources.Current.Usuario.funcionalidade.recadastramento.host.Count() > 0) {

                    if (parametroControleFrequencia != null && parametroControleFrequencia.active)
                    {
                        await ConsultarCartoesCpf();
                    }
                }

                // With an empty filter every card that has at least one non-null searchable field
                // passes, since Contains with an empty string is true; e.g. a card with only Nome
                // set still appears.
                if (parametroControleFrequencia != null && parametroControleFrequencia.active)
                {
                    await FiltrarCartoesFrequentesAtivo(string.Empty);
                }
                else
                {
                    await FiltrarCartoes(string.Empty);

                }

                // Loading is hidden and the busy state released before SetHasRecords, so the
                // record check uses the real item count rather than the busy shortcut.
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });

                
            }
        }


        //Parametro de frequentes
        private async Task carregarParametroListaFrequentes() {
            // The parameter is replaced with a new instance before the service call, so even when
            // the call throws it stays non-null with active at its default of false.
            try
            {
                parametroControleFrequencia = new ConsumerParameterDTO();
                ConsumerParameterDTO parametro = await _recargaServices.ParamListaDeFrequentes(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado);

                // A null response from the service turns the feature off; otherwise both active
                // and value are copied from the response.
                if (parametro != null) {
                    parametroControleFrequencia.active = parametro.active;
                    parametroControleFrequencia.value = parametro.value;

                }
                else {
                    parametroControleFrequencia.active = false;
                }
            }
            catch (Exception ex)
            {

                HideLoading();
                NotBusy();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await NavigationService.PopAsync();
                });


            }
        }

        /// <summary>
        /// Shows a loading message, waits one second, then asks the recharge service whether the
        /// given user is on the frequent list and stores the answer in Frequente as well as
        /// returning it.
        /// </summary>
        private async Task<bool> consultarAlunoFrequente(string usuarioCartao)
        {
            try
            {
                ShowLoading("Carregando informações do usuário na lista de frequentes...");
                await Task.Delay(1000);

                Frequente = await _recargaServices.ListaFrequente(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, usuarioCartao);
                return Frequente;
            }
            catch (Exception e)
            {

                throw e;
            }   

        }

        //Metodo comum para consulta de cartões
        private async Task ConsultarCartoes()
        {
            // Passes the host, the decrypted praça value, the ids of the permitted card types, the
            // user id, the priority area and an empty last argument; the result is stored in
            // CartoesBruto and any exception is rethrown to the caller.
            try
            {
                var cartoes = await _cartaoServices.ConsultarCartoes(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                 GlobalResources.Current.Praca.RawDescriptografado,
                                                                 GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos.Select(c => c.id).ToList(),
                                                                 GlobalResources.Current.Usuario.usuarioId,
                                               
                                                                 GlobalResources.Current.Usuario.funcionalidade.recarga.areaPrioritatia,
                                                                 "");

                CartoesBruto = cartoes;
            }
            catch (Exception e)
            {
                throw e;
            }
            
        }

        private async Task ConsultarCartoesCpf()
        {
            try
            {
                // Card types configured on the re-registration feature take precedence; when they
                // are null, the permitted recharge types are passed instead, and both calls use
                // the user's CPF from DadosUsuario.
                if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao != null)
                {
                    CartoesCpf = await _cartaoServices.ConsultarCartoesCpf(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                           GlobalResources.Current.Praca.RawDescriptografado,
                                                                           GlobalResources.Current.Usuario.usuarioId,
                                                                          GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao,
                                                                          GlobalResources.Current.DadosUsuario.cpf);
                }
                else
                {
                    CartoesCpf = await _cartaoServices.ConsultarCartoesCpf(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                                                                           GlobalResources.Current.Praca.RawDescriptografado,
                                                                           GlobalResources.Current.Usuario.usuarioId,
                                                                          GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos,
                                                                          GlobalResources.Current.DadosUsuario.cpf);
                }

            }
            catch (Exception e)
            {
                throw e;
            }

        }

        /// <summary>
        /// Keeps cards whose serial, type description, name or currency-formatted balance contains
        /// the filter, ignoring case; e.g. filter "12" matches serial "0012345". The filter must be
        /// non-null, because ToLower is called on it.
        /// </summary>
        private async Task FiltrarCartoes(string filtro)
        {
            await Task.Run(() =>
            {
                var response = CartoesBruto.Where(p =>
                    (p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower())) ||
                    (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower())) ||
                    (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower())) ||
                    (p.AreaPermiteRecarga?.Saldo != null &&
                     p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower())));

                // The result is materialised into a new ObservableCollection here, inside the
                // background task, before being assigned to Cartoes.
                Cartoes = new ObservableCollection<CartaoDTO>(response);
            });
        }
        
        /// <summary>
        /// Builds a merged list from the same four-field match: CPF cards first, each flagged
        /// verificarRecadastramento, then CartoesBruto cards whose CartaoId is not already present.
        /// E.g. CPF ids 1,2 and stored ids 2,3 give 1,2,3, with only 1 and 2 flagged.
        /// </summary>
        private async Task FiltrarCartoesFrequentesAtivo(string filtro) {
            await Task.Run(() =>
            {
                var cartoes = new ObservableCollection<CartaoDTO>();
                foreach ( var item in CartoesCpf.Where(p =>
                  (p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower())) ||
                  (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower())) ||
                  (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower())) ||
                  (p.AreaPermiteRecarga?.Saldo != null &&
                   p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower())))) {
                    // The flag is set on the shared DTO itself, so it stays set on that object for
                    // later selections and later filters.
                    item.verificarRecadastramento = true;
                    cartoes.Add(item);
                }

                foreach (var cartao in CartoesBruto.Where(p => 
                  (p.NumeroSerieCartao != null && p.NumeroSerieCartao.ToLower().Contains(filtro.ToLower())) ||
                  (p.AreaPermiteRecarga?.TipoCartaoDesc != null && p.AreaPermiteRecarga.TipoCartaoDesc.ToLower().Contains(filtro.ToLower())) ||
                  (p.Nome != null && p.Nome.ToLower().Contains(filtro.ToLower())) ||
                  (p.AreaPermiteRecarga?.Saldo != null &&
                   p.AreaPermiteRecarga.Saldo.ToString("C").ToLower().Contains(filtro.ToLower())))) {

                    // The duplicate check compares CartaoId only, so when a card appears in both
                    // sources the CPF instance, which carries the flag, is the one kept.
                    if (!cartoes.Any(item => item.CartaoId.Equals(cartao.CartaoId)))
                    {
                        cartoes.Add(cartao);
                    }
                }

                Cartoes = cartoes;
            });

                
        }


        //Metodo para remover cartões
        private async Task<AdicionarRemoverCartaoDTO> RemoverCartao(string numeroSerieCartao)
        {
            return await _cartaoServices.RemoverCartao(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.usuarioId,
                numeroSerieCartao);
        }

        #endregion


        #region Commands

        private ICommand _detalheCommand;

        /// <summary>
        /// Created on first access and cached in the backing field, so the view always binds to the
        /// same command instance.
        /// </summary>
        public ICommand DetalheCommand => _detalheCommand ??
                                        (_detalheCommand =
                                            new Command(async () => await ExecuteDetalheCommand()));

        /// <summary>
        /// Checks run in layers: the card's own status first, then its recharge area's status, and
        /// for status codes A or U the frequent-list and re-registration rules decide whether the
        /// purchase page opens.
        /// </summary>
        public virtual async Task ExecuteDetalheCommand()
        {
            if (IsBusy)
                return;
            
            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (Cartao.Status.Equals("A") || Cartao.Status.Equals("U"))
                {
                    if (Cartao.AreaPermiteRecarga.Status.Equals("A") || Cartao.AreaPermiteRecarga.Status.Equals("U"))
                    {
                        // A card with exactly one area has its flag cleared, so it skips the
                        // re-registration block; if periods exist and the parameter is active it
                        // then falls to the holder-only alert below and does not reach the
                        // purchase page.
                        if (Cartao.Areas.Count == 1) {
                            Cartao.verificarRecadastramento = false;
                        }

                        ShowLoading("Carregando...");
                        // Periods are fetched for the card type on every pass through this branch,
                        // using the CAS credentials from the session, even when the result ends up
                        // unused.
                        ICollection<ParametrosRecEstudantilDTO> periodoRec = await _recadastramentoService.getPeriodosPorTipoCartao(GlobalResources.Current.ParametrosCas.CasUsername,
                          GlobalResources.Current.ParametrosCas.CasPassword,
                          GlobalResources.Current.ParametrosCas.CasUrl,
                          GlobalResources.Current.ParametrosCas.CasDatabase,
                          GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                          Cartao.AreaPermiteRecarga.TipoCartaoId.ToString());

                        // The full re-registration check runs only when the feature is active and
                        // the selected card was flagged by FiltrarCartoesFrequentesAtivo.
                        if (parametroControleFrequencia.active && Cartao.verificarRecadastramento)
                        {

                            if (periodoRec != null && periodoRec.ToList().Count > 0)
                            {
                                PeriodoRec = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(periodoRec).FirstOrDefault();

                                // Fetches or reuses the re-registration records for this card and
                                // keeps the first whose period matches PeriodoRec by name, start
                                // date and end date.
                                GetRecadastramentoDTO getRecadastramentoInfo = (await getRecadastramentos(Cartao.CartaoId)).FirstOrDefault(r => r.periodoRecadastramento.name == PeriodoRec.name && r.periodoRecadastramento.dataInicial == PeriodoRec.dataInicial && r.periodoRecadastramento.dataFinal == PeriodoRec.dataFinal);
                                // No record for the current period means the benefit was never
                                // re-registered; the user is told to re-register and the method
                                // exits before any navigation.
                                if (getRecadastramentoInfo == null)
                                {

                                    Device.BeginInvokeOnMainThread(async () =>
                                    {

                                        await DisplayAlertAsync("Atenção!", "Não foi possível avançar, realize o recadastro de benefício e tente novamente. Em caso de dúvidas entre em contato pelo fale conosco.", "OK");
                                    });
                                    HideLoading();
                                    NotBusy();
                                    return;
                                }
                                else
                                {
                                    // EM_ANALISE and RECUSADO each show their own alert and exit;
                                    // APROVADO sets Frequente to true; any other status leaves
                                    // Frequente as it was.
                                    if (getRecadastramentoInfo.statusRecad.Equals("EM_ANALISE"))
                                    {

                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DisplayAlertAsync("Atenção", "Existe um pedido de recadastro de beneficio em análise. Aguarde a inspenção e tente novamente. Em caso de dúvidas entre em contato pelo fale conosco.");
                                        });

                                        HideLoading();
                                        NotBusy();
                                        return;
                                    }
                                    else if (getRecadastramentoInfo.statusRecad.Equals("RECUSADO"))
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            await DisplayAlertAsync("Atenção", "Não foi possível avançar porque o recadastrado de beneficio foi reprovado. Acesse o menu de Recadastramento para saber mais.");
                                        });

                                        HideLoading();
                                        NotBusy();
                                        return;
                                    }
                                    else if (getRecadastramentoInfo.statusRecad.Equals("APROVADO"))
                                    {
                                        Frequente = true;
                                    }

                                }

                            }
                            else if (periodoRec != null && periodoRec.ToList().Count == 0)
                            {
                                await consultarAlunoFrequente(Cartao.UsuarioId);
                            }

                            if (Frequente == true)
                            {
                                Device.BeginInvokeOnMainThread(async () => { await NavigationService.PushAsync(new ComprarRecargaCartaoViewModel(Cartao)); });
                            }
                            else
                            {
                                // The alert is queued on the main thread while PopAsync below is
                                // awaited straight away, so the page is popped without waiting for
                                // the alert to close.
                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await DisplayAlertAsync("Atenção", "O usuário: " + Cartao.UsuarioId + " não está com o benefício estudantil ativo, por esse motivo não é possivel prosseguir. Em caso de dúvidas entre em contato pelo fale conosco.");

                                });
                                await NavigationService.PopAsync();
                            }

                        }
                        else if (periodoRec != null && periodoRec.ToList().Count > 0 && Cartao.verificarRecadastramento == false && parametroControleFrequencia.active == true)
                        {
                            await DisplayAlertAsync("Atenção", "Existe um período de recadastro de benefício para a área do cartão selecionada. Apenas o titular do cartão pode prosseguir com o pedido.");
                            await NavigationService.PopAsync();
                        }
                        else
                        {
                            // Every remaining case, such as the parameter being inactive, goes
                            // straight to the purchase page for the selected card.
                            Device.BeginInvokeOnMainThread(async () => { await NavigationService.PushAsync(new ComprarRecargaCartaoViewModel(Cartao)); });
                        }
                        HideLoading();
                        NotBusy();
                    }
                    else
                    {
                        // Area status codes other than A and U get the inactive-card message.
                        await DisplayAlertAsync(
                            "O cartão está inativo. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                        HideLoading();
                        NotBusy();
                        return;
                    }
                }
                else if (Cartao.Status.Equals("T") || Cartao.Status.Equals("C"))
                {
                    await DisplayAlertAsync(
                        "O cartão está com restrição. Necessário realizar o recadastramento. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                    HideLoading();
                    NotBusy();
                }
                else if (Cartao.Status.Equals("D"))
                {
                    await DisplayAlertAsync(
                        "O cartão está bloqueado. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                    HideLoading();
                    NotBusy();
                }
                else
                {
                    await DisplayAlertAsync(
                        "O cartão está inativo. Em caso de dúvidas entre em contato pelo Fale Conosco.");
                    HideLoading();
                    NotBusy();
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
        }

        /// <summary>
        /// Uses the records cached on the session's re-registration feature and reloads them when
        /// the cache is null, empty, or holds any record for a different card. E.g. a cache with
        /// records for cards 10 and 20 reloads when card 10 is asked for.
        /// </summary>
        private async Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(int carId) {
            try
            {
                var recadastramentos = GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos;
                if (recadastramentos == null || !recadastramentos.Any() || recadastramentos.Any(r => r.cartao?.id != carId))
                {
                    // Before the service call, the session's re-registration user id is set from
                    // the selected Cartao rather than from a parameter, and that id is passed to
                    // the service.
                    GlobalResources.Current.UsuarioIdRecadastramento = Cartao.UsuarioId;

                    RecadastramentoDTO funcionalidadeReca = GlobalResources.Current.Usuario.funcionalidade.recadastramento;
                    ICollection<GetRecadastramentoDTO> data = await _recadastramentoService.getRecadastramentos(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, GlobalResources.Current.Usuario.funcionalidade.recadastramento.id, GlobalResources.Current.UsuarioIdRecadastramento, carId);
                    funcionalidadeReca.Recadastramentos = data;
                }

                // The result is read back from the feature object, so it is the new data after a
                // reload or the untouched cache otherwise.
                return GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos;

            }
            catch (Exception e)
            {
                throw e;
            }
            
        }

        private ICommand _refreshCommand;

        public ICommand RefreshCommand => _refreshCommand ??
                                          (_refreshCommand =
                                              new Command(async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// Reloads cards and, when the parameter is active, CPF cards, then reapplies TextoFiltro;
        /// it has no IsBusy guard and reuses the parameter loaded by Inicializar without fetching
        /// it again.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                Refreshing();
                await ConsultarCartoes();
                if (parametroControleFrequencia != null && parametroControleFrequencia.active)
                {
                    await ConsultarCartoesCpf();
                    await FiltrarCartoesFrequentesAtivo(TextoFiltro);
                }
                else
                {
                    await FiltrarCartoes(TextoFiltro);
                }
                NotRefreshing();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                NotRefreshing();
                SetHasRecords();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        private ICommand _adicionarCommand;

        public ICommand AdicionarCommand => _adicionarCommand ??
                                          (_adicionarCommand =
                                              new Command(async () => await ExecuteAdicionarCommand()));

        /// <summary>
        /// The popup is pushed on the main thread and gets this view model; the busy state is
        /// released right after the push is queued, not when the popup closes.
        /// </summary>
        public virtual async Task ExecuteAdicionarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PushPopupAsync(new AdicionarCartaoViewModel(this));
                });

                HideLoading();
                NotBusy();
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
        }

        private ICommand _nomearCartaoCommand;

        public ICommand NomearCartaoCommand => _nomearCartaoCommand ??
                                               (_nomearCartaoCommand =
                                                   new Command<object>(async (obj) => await ExecuteNomearCartaoCommand(obj)));

        /// <summary>
        /// A command argument that is not a CartaoDTO opens nothing, and the method just clears the
        /// loading and busy state.
        /// </summary>
        public virtual async Task ExecuteNomearCartaoCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (obj is CartaoDTO cartao)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.PushPopupAsync(new NomearCartaoViewModel(this, cartao));
                    });
                }
                
                HideLoading();
                NotBusy();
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
        }

        private ICommand _removerCartaoCommand;

        public ICommand RemoverCartaoCommand => _removerCartaoCommand ??
                                               (_removerCartaoCommand =
                                                   new Command<object>(async (obj) => await ExecuteRemoverCartaoCommand(obj)));

        /// <summary>
        /// Busy is set before asking for confirmation, but loading is shown only after the user
        /// agrees; declining goes straight to NotBusy.
        /// </summary>
        public virtual async Task ExecuteRemoverCartaoCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                if (obj is CartaoDTO cartao)
                {
                    if (await DisplayQuestionAsync("Atenção!",
                        $"Você quer desassociar o cartão {cartao.NumeroSerieCartao}?"))
                    {                        
                        ShowLoading("Carregando...");
                        var result = await RemoverCartao(cartao.NumeroSerieCartao);
                        // On success the service message is shown and RefreshCommand is executed;
                        // Execute does not wait for the asynchronous refresh, so NotBusy below
                        // runs while the reload may still be in progress.
                        if (result.Sucesso)
                        {
                            HideLoading();
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await DisplayAlertAsync("Atenção!", result.Mensagem, "OK");
                            });
                            RefreshCommand.Execute(null);
                        }
                    }
                }

                NotBusy();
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
        }

        private ICommand _filtroCommand;

        public ICommand FiltroCommand => _filtroCommand ??
                                         (_filtroCommand =
                                             new Command<object>(async (obj) => await ExecuteFiltroCommand(obj)));

        /// <summary>
        /// The argument's text becomes TextoFiltro, with null treated as empty so all cards are
        /// shown again, and the list is rebuilt by the same parameter branch as Inicializar.
        /// </summary>
        public virtual async Task ExecuteFiltroCommand(object obj)
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                // Called while busy, so it reports records and the empty state stays hidden while
                // filtering; the call after NotBusy gives the real result.
                SetHasRecords();
                TextoFiltro = obj?.ToString() ?? string.Empty;
                
                if (parametroControleFrequencia != null && parametroControleFrequencia.active)
                {
                    await FiltrarCartoesFrequentesAtivo(TextoFiltro);
                }
                else
                {
                    await FiltrarCartoes(TextoFiltro);
                }

                // The keyboard is hidden on the main thread once the filtered list has been
                // assigned.
                Device.BeginInvokeOnMainThread(() => { _keyboardHelper.HideKeyboard(); });
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion
    }
}
