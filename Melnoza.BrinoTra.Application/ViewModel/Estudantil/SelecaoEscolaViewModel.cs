/*
 * Lets the user pick a school from a list loaded from the re-registration service, narrow it by
 * name, mark one entry as selected and then open the photo step. ListaEscolas and EscolaFiltered
 * stay null until Inicializar loads them, and the filter, selection and forward commands work on
 * those collections. The two constructors differ only in whether a card is supplied, and
 * NavigateFowardCommand uses whether Cartao is null to pick which FotoViewModel constructor to
 * call.
 */
using Xamarin.Forms;
using Autofac;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Collections.ObjectModel;
using Melnoza.BrinoTra.Application.IoC;
using System.Collections.Generic;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using System.Linq;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Business.Entities;
using System.ComponentModel;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class SelecaoEscolaViewModel : NavigationViewModel
    {
        #region Fields
        private string filtro;
        private ObservableCollection<OrganizacaoDTO> listaEscolas;
        private ObservableCollection<OrganizacaoDTO> escolaFiltered;
        IRecadastramentoService _recadastramentoService;
        /// <summary>
        /// Stored only to be passed on, unchanged, to FotoViewModel.
        /// </summary>
        ParametrosRecEstudantilDTO PeriodoRec;
        private OrganizacaoDTO escola;
        /// <summary>
        /// Left null by the constructor that takes a card type, which sends navigation down the
        /// no-card branch.
        /// </summary>
        private CartaoDTO cartao;
        /// <summary>
        /// Set only by the second constructor and passed to FotoViewModel only when Cartao is null.
        /// </summary>
        private string tipoCartao;
        #endregion

        #region Properties
        /// <summary>
        /// Setting the text does not filter the list on its own; FiltroCommand applies it.
        /// </summary>
        public string Filtro
        {
            get { return filtro; }
            set
            {
                if (filtro == value)
                    return;

                filtro = value;
                OnPropertyChanged(nameof(Filtro));
            }
        }

        public ObservableCollection<OrganizacaoDTO> ListaEscolas
        {
            get { return listaEscolas; }
            set
            {
                // ObservableCollection does not override Equals, so this compares references and a
                // new collection always raises the change.
                if (Equals(listaEscolas, value))
                    return;

                listaEscolas = value;
                OnPropertyChanged(nameof(ListaEscolas));
            }
        }

        public ObservableCollection<OrganizacaoDTO> EscolaFiltered
        {
            get { return escolaFiltered; }
            set
            {
                if (Equals(escolaFiltered, value))
                    return;

                escolaFiltered = value;
                OnPropertyChanged(nameof(EscolaFiltered));
            }
        }

        public OrganizacaoDTO Escola
        {
            get { return escola; }
            set
            {
                if (Equals(escola, value))
                    return;

                escola = value;
                OnPropertyChanged(nameof(Escola));
            }
        }

        public CartaoDTO Cartao
        {
            get { return cartao; }
            set
            {
                if (Equals(cartao, value))
                    return;

                cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        public string TipoCartao
        {
            get { return tipoCartao; }
            set
            {
                if (tipoCartao == value)
                    return;

                tipoCartao = value;
                OnPropertyChanged(nameof(TipoCartao));
            }
        }
        #endregion

        public SelecaoEscolaViewModel(CartaoDTO cartao, ParametrosRecEstudantilDTO periodoRec)
        {
            Title = "Selecione a Escola";
            Cartao = new CartaoDTO();
            Cartao = cartao;
            PeriodoRec = periodoRec;
            InitializeIoC();
        }

        /// <summary>
        /// Leaves Cartao null, so moving forward calls FotoViewModel with TipoCartao and false.
        /// </summary>
        public SelecaoEscolaViewModel(ParametrosRecEstudantilDTO periodoRec, string tipoCartao)
        {
            Title = "Selecione a Escola";
            PeriodoRec = periodoRec;
            TipoCartao = tipoCartao;
            InitializeIoC();
        }

        public async Task Inicializar()
        {
            // Prevents a second load from starting while one is running.
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();

                await CarregarEscolas();
            }
            catch (AppException ex)
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
                // The alert is posted to the UI thread because the await above may resume on
                // another thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }

        private void InitializeIoC()
        {
            // The services are resolved on a pool thread, and Wait blocks until both are set, so
            // they are ready before the constructor returns; a resolution failure surfaces as an
            // AggregateException.
            Task.Run(() =>
           {
               NavigationService = IoCContainer.Container.Resolve<INavigationService>();
               _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
           }).Wait();
        }

        #region Commands
        /// <summary>
        /// The command is created on first access and cached in the field below.
        /// </summary>
        public ICommand SelectCardCommand => _selectCardCommand ?? (_selectCardCommand = new Command(async (obj) => await ExecuteSelectCardCommand(obj)));
        ICommand _selectCardCommand;
        public virtual async Task ExecuteSelectCardCommand(object obj)
        {
            // Expects the ItemTappedEventArgs of a list tap and reads the tapped school from it.
            var item = (obj as ItemTappedEventArgs).Item as OrganizacaoDTO;

            // Clearing every school in the full list first leaves at most one school marked.
            // EscolaFiltered holds the same objects, so the mark also shows in the filtered view.
            foreach (var card in ListaEscolas)
                card.Selecionado = false;

            item.Selecionado = true;
        }

        public ICommand FiltroCommand => _filtroCommand ?? (_filtroCommand = new Command(async () => await ExecuteFiltroCommand()));
        ICommand _filtroCommand;
        public virtual async Task ExecuteFiltroCommand()
        {
            // Ignores the request while another operation holds the busy flag.
            if (IsBusy)
                return;

            try
            {
                Busy();
                FiltrarEscolas();
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                NotBusy();
            }
        }

        /// <summary>
        /// Matching is a case-insensitive substring test: with Filtro "centro", a school named
        /// "Escola Centro" matches, because both sides are lower-cased before Contains.
        /// </summary>
        public void FiltrarEscolas()
        {
            // Whitespace-only text counts as no filter, so the else branch rebuilds the full list.
            if (!String.IsNullOrEmpty(Filtro) && !String.IsNullOrWhiteSpace(Filtro))
            {
                IEnumerable<OrganizacaoDTO> escolasFiltradas = ListaEscolas.Where(e => e.name.ToLower().Contains(Filtro.ToLower()));

                // A new collection is assigned each time so the setter raises the change; its
                // items are the same objects, so their Selecionado flags carry over.
                EscolaFiltered = new ObservableCollection<OrganizacaoDTO>(escolasFiltradas);
            }

            else
                EscolaFiltered = new ObservableCollection<OrganizacaoDTO>(ListaEscolas);
        }

        public ICommand NavigateBackCommand => _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));
        ICommand _navigateBackCommand;
        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await NavigationService.PopAsync();
            });
        }

        public ICommand NavigateFowardCommand => _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));
        ICommand _navigateFowardCommand;
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            // Searches only the filtered list, so a school that is selected but hidden by the
            // current filter is not found and the alert is shown.
            Escola = EscolaFiltered.FirstOrDefault(e => e.Selecionado == true);

            if (Escola == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", "Selecione uma escola para continuar!", "OK");
                });
            }

            else if (Cartao == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PushAsync(new FotoViewModel(Escola, PeriodoRec, TipoCartao, false, IoCContainer.Container.Resolve<IRecargaServices>()));
                });
            }

            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PushAsync(new FotoViewModel(Escola, Cartao, PeriodoRec, IoCContainer.Container.Resolve<IRecargaServices>()));
                });
            }
        }
        #endregion

        private async Task CarregarEscolas()
        {
            // Passes the stored CAS username, password, URL and database, plus the re-registration
            // host from the current user's settings.
            var retorno = await _recadastramentoService.ListarOrganizacoes(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword,
                                                                           GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase,
                                                                           GlobalResources.Current.Usuario.funcionalidade.recadastramento.host);

            ListaEscolas = new ObservableCollection<OrganizacaoDTO>(retorno);
            // Both properties point to the same collection instance until the first filter
            // replaces EscolaFiltered.
            EscolaFiltered = ListaEscolas;
        }
    }
}
