/*
 * View model for the app's menu. Each command opens a screen in one of three ways: it replaces the
 * detail page, it pushes a page or popup, or it resets the main page to login. All commands except
 * re-registration first return if the inherited busy flag is set, and most show AppException
 * messages in an alert. The student re-registration command loads the user's cards, the
 * re-registration periods and the existing records in that order. It caches each on
 * GlobalResources.Current so later calls reuse them, then opens a status popup, a data form or a
 * card-selection page. Logout clears those caches and signs out of the social provider used at
 * login.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Estudantil;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Application.ViewModel.Login;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using PageTicket = Melnoza.BrinoTra.Application.ViewModel.Ticket.TicketsViewModel;

namespace Melnoza.BrinoTra.Application.ViewModel
{
    /// <summary>
    /// Navigation, busy state, loading indicator and alerts come from NavigationViewModel. Data
    /// shared with other screens is read from and written to GlobalResources.Current, not kept in
    /// fields here.
    /// </summary>
    public class MainMenuViewModel : NavigationViewModel
    {
        /// <summary>
        /// These service fields are set once in the constructor and only read after that. The
        /// Facebook and Google services are used only by logout.
        /// </summary>
        private IFacebookService _facebookService;
        private IGoogleService _googleService;
        private IRecadastramentoService _recadastramentoService;
        private ICartaoServices _cartaoServices;
        bool permiteRecadastramentoEstudantil;

        /// <summary>
        /// Bound flag that enables student re-registration. It raises a change notification only
        /// when the value really changes. The re-registration command also reads it to decide
        /// whether to set UsuarioIdRecadastramento.
        /// </summary>
        public bool PermiteRecadastramentoEstudantil
        {
            get => permiteRecadastramentoEstudantil;
            set
            {
                if (permiteRecadastramentoEstudantil == value)
                    return;
                permiteRecadastramentoEstudantil = value;
                OnPropertyChanged("PermiteRecadastramentoEstudantil");
            }
        }

        /// <summary>
        /// Today's re-registration period, chosen by ExecuteIrParaRecadastramentoCommand. It is
        /// copied onto each eligible card and passed to the next page. It is null when no current
        /// period is found.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;


        public MainMenuViewModel()
        {
            // Resolution runs on a thread-pool task, and Wait blocks the constructor until all
            // five services are assigned. So every command can use them as soon as the object
            // exists.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _facebookService = IoCContainer.Container.Resolve<IFacebookService>();
                _googleService = IoCContainer.Container.Resolve<IGoogleService>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
            }).Wait();

            Icon = "ic_menu.png";

            // Re-registration is allowed only when the user's feature set has a re-registration
            // entry with a positive id and a non-null host. For example, an entry with id 0 leaves
            // the flag false. Usuario and funcionalidade must already be set when this view model
            // is built.
            this.PermiteRecadastramentoEstudantil = GlobalResources.Current.Usuario.funcionalidade.recadastramento != null && 
                                                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.id > 0 &&
                                                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host != null;
        }


        /// <summary>
        /// Returns the cached card list whenever one exists, whatever isCpf is. Otherwise it asks
        /// the card service, using the recharge host, either by the user's CPF or by the configured
        /// card type ids and priority area. The result is not stored here; callers assign it to
        /// CartoesUsuario.
        /// </summary>
        private async Task<IEnumerable<CartaoDTO>> ConsultarCartoes(bool isCpf)
        {
            if(GlobalResources.Current.CartoesUsuario != null)
            { 
                return GlobalResources.Current.CartoesUsuario;
            }
            if (isCpf) 
            { 
                return await _cartaoServices.ConsultarCartoesCpf(
                     GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                     GlobalResources.Current.Praca.RawDescriptografado,
                     GlobalResources.Current.Usuario.usuarioId,
                     GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao,
                     GlobalResources.Current.DadosUsuario.cpf);
            }
            return await _cartaoServices.ConsultarCartoes(
                GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                GlobalResources.Current.Praca.RawDescriptografado,
                GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.Select(c => c.id).ToList(),
                GlobalResources.Current.Usuario.usuarioId,
                GlobalResources.Current.Usuario.funcionalidade.recarga.areaPrioritatia,
                "");
        }

        /// <summary>
        /// Fetches the periods once per re-registration entry and stores them on that entry, so
        /// later calls return the stored list without a service call. CartoesUsuario must be
        /// non-null here because its ToList is sent with the request. Failures are rethrown to the
        /// command, which shows the message.
        /// </summary>
        private async Task<ICollection<ParametrosRecEstudantilDTO>> CarregarPeriodosRecadastramento()
        {
            try
            {
                if(GlobalResources.Current.Usuario.funcionalidade.recadastramento.Periodos == null)
                {
                    var recadastramento = GlobalResources.Current.Usuario.funcionalidade.recadastramento;
                    var periodos = await  _recadastramentoService.getPeriodosRecadastramento(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        GlobalResources.Current.UsuarioIdRecadastramento,
                        GlobalResources.Current.CartoesUsuario.ToList());
                    recadastramento.Periodos = periodos;
                }
                return GlobalResources.Current.Usuario.funcionalidade.recadastramento.Periodos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Cached records are reloaded when the cache is missing or empty, or when any cached
        /// record belongs to a card other than carId. A record with no card counts as a different
        /// card. For example, records cached for card 7 are reused for a request for card 7, but a
        /// request for card 9 reloads. The new list replaces the cache on the entry.
        /// </summary>
        private async Task<ICollection<GetRecadastramentoDTO>> getRecadastramentos(int carId)
        {
            try
            {
                var cache = GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos;
                if(cache == null || !cache.Any() || cache.Any(r => r.cartao?.id != carId))
                {
                    var recadastramento = GlobalResources.Current.Usuario.funcionalidade.recadastramento;
                    var recadastramentos = await _recadastramentoService.getRecadastramentos(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.id,
                        GlobalResources.Current.UsuarioIdRecadastramento,
                        carId);
                    recadastramento.Recadastramentos = recadastramentos;
                }
                return GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }


        #region InicioCommands

        ICommand _inicioCommand;
        /// <summary>
        /// Each command is created on first access and the same instance is reused after that. Its
        /// lambda awaits the matching Execute method.
        /// </summary>
        public ICommand InicioCommand =>
            _inicioCommand ?? (_inicioCommand = new Command(async () => await ExecuteInicioCommand()));

        public virtual async Task ExecuteInicioCommand()
        {
            // A second tap while another command holds the busy flag is ignored.
            if (IsBusy)
                return;


            try
            {
                Busy();

                // The page switch is queued on the main thread. NotBusy below runs right after
                // queuing, not after the new page appears.
                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new InicioViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion InicioCommands

        #region TicketsCommands

        ICommand _ticketsCommand;
        public ICommand TicketsCommand =>
            _ticketsCommand ?? (_ticketsCommand = new Command(async () => await ExecuteTicketsCommand()));

        public virtual async Task ExecuteTicketsCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // The tickets page gets true only when the app client code equals the Barcas
                    // code.
                    NavigationService
                        .SwitchDetailPage(new PageTicket(GlobalResources.Current.AppClient.Codigo.Equals(AppClientEnum.Barcas.Codigo)));
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }

        }

        #endregion TicketsCommands

        #region MenuCartoesCommands

        ICommand _menucartoesCommand;
        public ICommand MenuCartoesCommand =>
            _menucartoesCommand ?? (_menucartoesCommand = new Command(async () => await ExecuteMenuCartoesCommand()));

        /// <summary>
        /// Same busy-guard and main-thread switch as the start command, opening the card menu.
        /// </summary>
        public virtual async Task ExecuteMenuCartoesCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new MenuCartaoViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion MenuCartoesCommands

        #region RecargaCartaoCommands

        ICommand _recargaCartaoCommand;
        public ICommand RecargaCartaoCommand =>
            _recargaCartaoCommand ?? (_recargaCartaoCommand = new Command(async () => await ExecuteRecargaCartaoCommand()));

        /// <summary>
        /// Same pattern, opening the card recharge page.
        /// </summary>
        public virtual async Task ExecuteRecargaCartaoCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(() =>
                {
                    NavigationService.SwitchDetailPage(new RecargaCartaoViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion RecargaCartaoCommands

        #region TrocaCidadeRegiaoCommands

        ICommand _trocaCidadeRegiaoCommand;
        public ICommand TrocaCidadeRegiaoCommand =>
            _trocaCidadeRegiaoCommand ?? (_trocaCidadeRegiaoCommand = new Command(async () => await ExecuteTrocaCidadeRegiaoCommand()));

        /// <summary>
        /// Shows a confirmation whose title is the current region's description. Only on yes is the
        /// main page replaced with a new navigation page rooted at login, which drops the current
        /// navigation stack. The busy flag stays set while the question is open, so other commands
        /// return early.
        /// </summary>
        public virtual async Task ExecuteTrocaCidadeRegiaoCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                if (await DisplayQuestionAsync(GlobalResources.Current.Praca.descricao, "Para selecionar outra região é necessário fazer um novo login.\n\nVocê quer continuar?"))
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        NavigationService.SetMainPage(new NavigationPage(NavigationService.GetPage(new LoginViewModel())));
                    });
                }

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion TrocaCidadeRegiaoCommands

        #region IrParaRecadastramentoCommands

        ICommand _irParaRecadastramentoCommand;
        public ICommand IrParaRecadastramentoCommand =>
            _irParaRecadastramentoCommand ?? (_irParaRecadastramentoCommand = new Command(async () => await ExecuteIrParaRecadastramentoCommand()));

        /// <summary>
        /// Card lookup tries the CPF first when the user has one. If no cards come back, the cache
        /// is cleared and cards are fetched by card type. Then today's period is chosen and cards
        /// are filtered by type. Finally, whether a record already exists for that period decides
        /// which page opens.
        /// </summary>
        public virtual async Task ExecuteIrParaRecadastramentoCommand()
        {
            try
            {
                ShowLoading("Carregando...");
                Busy();
                // carId stays 0 unless the CPF lookup runs with re-registration allowed and
                // returns a card. It is the card id later passed to getRecadastramentos.
                int carId = 0;
                // With no card types configured, the flow goes straight to the "no periods
                // available" warning in the else branch.
                if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao != null)
                {
                    if (GlobalResources.Current.DadosUsuario.cpf != null && GlobalResources.Current.DadosUsuario.cpf.Length > 0)
                    {
                        // ConsultarCartoes returns any cached list first, so the service is called
                        // only when CartoesUsuario is still null.
                        GlobalResources.Current.CartoesUsuario = await ConsultarCartoes(true);
                        if (PermiteRecadastramentoEstudantil)
                        {
                            // The first card supplies both the re-registration user id and the
                            // card id used for the record lookup.
                            CartaoDTO cartaoRec = GlobalResources.Current.CartoesUsuario.FirstOrDefault();
                            if (cartaoRec != null) 
                            {
                                GlobalResources.Current.UsuarioIdRecadastramento = cartaoRec.UsuarioId;
                                carId = cartaoRec.CartaoId;
                            }
                        }
                    }

                    // Fallback for when the CPF lookup gave no cards, or was skipped and nothing
                    // was cached. Clearing the list first makes ConsultarCartoes skip its cache
                    // and query by card type. On this path the logged-in user's id becomes the
                    // re-registration user id.
                    if (GlobalResources.Current.CartoesUsuario == null || GlobalResources.Current.CartoesUsuario.Count() == 0)
                    {
                        GlobalResources.Current.CartoesUsuario = null;
                        GlobalResources.Current.CartoesUsuario = await ConsultarCartoes(false);                        
                        if (PermiteRecadastramentoEstudantil)
                        {
                            GlobalResources.Current.UsuarioIdRecadastramento = GlobalResources.Current.Usuario.usuarioId;
                        };
                    }

                    

                    // The period request sends CartoesUsuario and UsuarioIdRecadastramento, so it
                    // must come after the card lookup above.
                    var periodos = await CarregarPeriodosRecadastramento();
                    // Only the first of the periods the service finds for today is used. A null
                    // result also leaves PeriodoRec null.
                    PeriodoRec = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(periodos)?.FirstOrDefault();

                    if(PeriodoRec == null)
                    {
                        // Early returns must hide the loading indicator and clear busy themselves,
                        // because the cleanup at the end of the block is not reached.
                        HideLoading();
                        NotBusy();
                        this.DisplayWarningAlert("Atenção!", "Você não possui cartão em período de recadastramento");
                        return;
                    }
                    
                    // A card qualifies when its AreaPermiteRecarga.TipoCartaoId matches a
                    // configured card type. For example, with types 1 and 3 and cards of types 1,
                    // 2 and 3, two cards are kept. Each kept card gets the period attached, which
                    // changes the cached card objects themselves.
                    var cartoesRecadastramento = new List<CartaoDTO>();
                    foreach(CartaoDTO cartao in GlobalResources.Current.CartoesUsuario)
                    {
                        if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.Count(t => t.id == cartao.AreaPermiteRecarga.TipoCartaoId) > 0)
                        {
                            cartao.Periodo = PeriodoRec;
                            cartoesRecadastramento.Add(cartao);
                        }
                    }
                    if (cartoesRecadastramento.Count == 0)
                    {
                        HideLoading();
                        NotBusy();
                        this.DisplayWarningAlert("Atenção!", "Você não possui cartão em período de recadastramento");
                        return;
                    }

                    // Looks up records for carId. A record matches when its period has the same
                    // name, start date and end date as PeriodoRec.
                    var recadastramentos = await getRecadastramentos(carId);
                    GetRecadastramentoDTO rec = recadastramentos.FirstOrDefault((r) => (r.periodoRecadastramento.name == PeriodoRec.name
                                                                    && r.periodoRecadastramento.dataInicial == PeriodoRec.dataInicial
                                                                    && r.periodoRecadastramento.dataFinal == PeriodoRec.dataFinal));

                    // An existing record for this period opens the status popup with the eligible
                    // cards. Without one, the next page depends on how many cards qualified.
                    if (rec != null)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await NavigationService.PushPopupAsync(new StatusRecadastramentoViewModel(rec, cartoesRecadastramento, PeriodoRec));
                            
                        });
                    }
                    else
                    {
                        // With exactly one eligible card, the data form opens directly for that
                        // card and period.
                        if(cartoesRecadastramento.Count() == 1)
                        {
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new DadosCadastraisViewModel(cartoesRecadastramento.FirstOrDefault(), PeriodoRec));
                            });
                        }
                        else
                        {
                            // Every card's Selecionado is reset so the selection page starts with
                            // none chosen.
                            foreach(CartaoDTO by in cartoesRecadastramento)
                            {
                                by.Selecionado = false;
                            }

                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await NavigationService.PushAsync(new SelecionarCartaoViewModel(cartoesRecadastramento));
                                
                            });
                        }
                    }

                    // Runs right after navigation is queued on the main thread, so the loading
                    // indicator may hide before the new page appears.
                    HideLoading();
                    NotBusy();
                }
                else
                {
                    // Reached when the re-registration entry has no card types configured.
                    this.DisplayWarningAlert("Atenção!", "Não há períodos de recadastramento disponíveis agora. Tente fazer o recadastro em um outro momento.");
                    HideLoading();
                    NotBusy();
                }
            }
            catch (Exception ex)
            {
                // Any exception ends here, including those rethrown by the loaders. Loading and
                // busy are cleared before the message is shown on the main thread.
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion IrParaRecadastramentoCommands

        #region TermoUsoCommands

        ICommand _termoUsoCommand;
        public ICommand TermoUsoCommand =>
            _termoUsoCommand ?? (_termoUsoCommand = new Command(async () => await ExecuteTermoUsoCommand()));

        public virtual async Task ExecuteTermoUsoCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Same pattern, opening the terms page.
                    NavigationService.SwitchDetailPage(new TermosViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion TermoUsoCommands

        #region SobreCommands

        ICommand _sobreCommand;
        public ICommand SobreCommand =>
            _sobreCommand ?? (_sobreCommand = new Command(async () => await ExecuteSobreCommand()));

        public virtual async Task ExecuteSobreCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Same pattern, opening the about page.
                    NavigationService.SwitchDetailPage(new SobreViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion SobreCommands

        #region EnviarCommands      

        ICommand _enviarCommand;
        public ICommand EnviarCommand =>
            _enviarCommand ?? (_enviarCommand = new Command(async () => await ExecuteEnviarCommand()));

        private async Task ExecuteEnviarCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Same pattern, opening the contact page. Unlike most commands here, this one
                    // is private and not virtual.
                    NavigationService.SwitchDetailPage(new FaleConoscoViewModel());
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion EnviarCommands

        #region ConfigCommands      

        ICommand _configCommand;
        public ICommand ConfigCommand =>
            _configCommand ?? (_configCommand = new Command(async () => await ExecuteConfigCommand()));

        public virtual async Task ExecuteConfigCommand()
        {
            if (IsBusy)
                return;


            try
            {
                Busy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Same pattern, opening account settings. Unlike the other commands, its catch
                    // handles any Exception.
                    NavigationService.SwitchDetailPage(new ConfiguracaoContaViewModel());
                });

                NotBusy();
            }
            catch (Exception ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion ConfigCommands

        #region SairCommands

        ICommand _sairCommand;
        public ICommand SairCommand =>
            _sairCommand ?? (_sairCommand = new Command(async () => await ExecuteSairCommand()));

        public virtual async Task ExecuteSairCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                // Clears the cached re-registration entry and card list so the next session
                // reloads them. The constructor's permission check reads that entry.
                GlobalResources.Current.Usuario.funcionalidade.recadastramento = null;
                GlobalResources.Current.CartoesUsuario = null;

                // Signs out only of the provider whose code matches LoginSocial. A null
                // LoginSocial or any other code matches no case, so no provider logout happens.
                switch (GlobalResources.Current.LoginSocial?.Codigo)
                {
                    case int value when value == RedeSocialEnum.Facebook.Codigo:
                        _facebookService.Logout();
                        break;
                    case int value when value == RedeSocialEnum.Google.Codigo:
                        _googleService.Logout();
                        break;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    // Replaces the whole navigation with a new stack rooted at the login page.
                    NavigationService.SetMainPage(new NavigationPage(NavigationService.GetPage(new LoginViewModel())));
                });

                NotBusy();
            }
            catch (AppException ex)
            {
                NotBusy();

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }

        #endregion SairCommands
    }
}
