/*
 * Runs the card-selection step before the registration-data page. A tap makes a card from
 * ListaCartoes the current Cartao and the only one flagged Selecionado. Moving forward fetches the
 * card's block history through the recadastramento service and either alerts or pushes
 * DadosCadastraisViewModel. Going back clears every flag and swaps the detail page for
 * InicioViewModel. Services are resolved from the global container while the view model is built,
 * and alerts and navigation are posted to the main thread.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public partial class SelecionarCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Returns at once while busy; otherwise it shows the overlay and marks the view model
        /// busy. The finally block hides the overlay again, and an AppException is shown as an
        /// alert on the main thread.
        /// </summary>
        public async Task Inicializar()
        {
            if (this.IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK")
                );
            }
            finally
            {
                HideLoading();
            }
        }

        public void MinimizeApp()
        {
            _device.MinimizeApp();
        }

        /// <summary>
        /// Resolves the four services on a worker thread and blocks until they are done. Every
        /// service field is therefore set before the constructor returns.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();
        }

        #region Commands
        public ICommand SelectCardCommand =>
            _selectCardCommand ??
            (_selectCardCommand = new Command(async (obj) => await ExecuteSelectCardCommand(obj)));

        /// <summary>
        /// Expects the ItemTappedEventArgs of a list tap. It clears Selecionado on every card and
        /// then sets it on the tapped one, so that card is the only one marked when it belongs to
        /// ListaCartoes.
        /// </summary>
        public virtual async Task ExecuteSelectCardCommand(object obj)
        {
            var itemTapped = obj as ItemTappedEventArgs;
            Cartao = itemTapped.Item as CartaoDTO;

            foreach (var cartao in ListaCartoes)
            {
                cartao.Selecionado = false;
            }

            Cartao.Selecionado = true;
        }

        public ICommand NavigateBackCommand =>
            _navigateBackCommand ??
            (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));

        /// <summary>
        /// Clears every card's flag before leaving, so the cards hold no selection when shown
        /// again.
        /// </summary>
        public virtual async Task ExecuteNavigateBackCommand()
        {
            foreach (var cartao in ListaCartoes)
            {
                cartao.Selecionado = false;
            }

            Device.BeginInvokeOnMainThread(() =>
                NavigationService.SwitchDetailPage(new InicioViewModel()));

        }

        public ICommand NavigateFowardCommand =>
            _navigateFowardCommand ??
            (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));

        public virtual async Task ExecuteNavigateFowardCommand()
        {
            // With no card chosen, only an alert appears and nothing navigates.
            if(Cartao == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                    await DisplayAlertAsync("Atenção!", "Selecione um cartão!", "OK"));
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    CardHistoryDTO historico;
                    try
                    {
                        // Any failure while fetching the history is shown as an alert and stops
                        // navigation.
                        historico = await BuscarHistoricoDeBloqueio(Cartao.NumeroSerieCartao);
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                        return;
                    }

                    // A card with statusCartao 2 and bloqueiaRecadastro true gets the blocked-card
                    // alert instead of moving on. Any other combination continues to the next
                    // page.
                    if(historico.statusCartao == 2 && historico.bloqueiaRecadastro == true)
                    {
                        exibirALertaBloqueioCartao();
                        return;
                    }

                    // The chosen card and its Periodo go to DadosCadastraisViewModel.
                    await NavigationService.PushAsync(new DadosCadastraisViewModel(Cartao, Cartao.Periodo));
                });
            }
        }

        /// <summary>
        /// Shows the blocked-card alert, then hides the loading overlay and clears the busy flag
        /// once the alert's task completes.
        /// </summary>
        private void exibirALertaBloqueioCartao()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DisplayAlertAsync("Atenção!", "Verifique a situação do cartão antes de realizar o recadastramento. Para mais informações entre em contato com um posto de atendimento.", "OK");
                HideLoading();
                NotBusy();
            });
        }

        /// <summary>
        /// Passes the CAS credentials, URL and database from GlobalResources.ParametrosCas, the
        /// host of the user's recadastramento feature and the card serial. ParametrosCas is filled
        /// by LoginViewModel.CarregarParametrizacao during login.
        /// </summary>
        private async Task<CardHistoryDTO> BuscarHistoricoDeBloqueio(String numeroCartao)
        {
            try
            {
                return await _recadastramentoService.getHistoricoDeBloqueio(GlobalResources.Current.ParametrosCas.CasUsername,
                GlobalResources.Current.ParametrosCas.CasPassword,
                GlobalResources.Current.ParametrosCas.CasUrl,
                GlobalResources.Current.ParametrosCas.CasDatabase,
                GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                numeroCartao);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion
    }
}
