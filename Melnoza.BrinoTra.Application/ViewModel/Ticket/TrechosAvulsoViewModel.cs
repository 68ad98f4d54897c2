/*
 * Lists fare routes for a single-ticket purchase and opens the purchase screen for the route the
 * user taps. The constructor blocks until the navigation and ticket services are resolved.
 * Inicializar and the refresh command both fill Trechos through CarregarTrechos, which queries
 * ConsultarLinhasTarifasBarcas with values read from GlobalResources.Current. A failed first load
 * shows an alert and then pops the screen, while a failed refresh only alerts. Tapping a list item
 * stores it in Trecho and pushes a ComprarTicketViewModel for it.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Ticket
{
    public class TrechosAvulsoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected ITicketServices _ticketServices;

        public ObservableCollection<LinhaTarifaDTO> Trechos
        {
            get => _trechos;
            set
            {
                if (object.Equals(_trechos, value)) return;
                _trechos = value;
                OnPropertyChanged("Trechos");
            }
        }

        public LinhaTarifaDTO Trecho
        {
            get => _trecho;
            set
            {
                if (object.Equals(_trecho, value)) return;
                _trecho = value;
                OnPropertyChanged("Trecho");
            }
        }

        public TrechosAvulsoViewModel()
        {
            this.Title = "Comprar Ticket Avulso";
            Task.Run(() =>
            {
                this.NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _ticketServices = IoCContainer.Container.Resolve<ITicketServices>();

            }).Wait();
        }

        /// <summary>
        /// While busy, HasRecords is forced to true whatever the list holds. Otherwise it is true
        /// only for a non-null, non-empty list, so a query that returns zero routes gives false.
        /// </summary>
        protected override void SetHasRecords()
        {
            if (this.IsBusy)
            {
                this.HasRecords = true;
                return;
            }
            this.HasRecords = Trechos != null && Trechos.Count > 0;
        }

        public async Task Inicializar()
        {
            if (this.IsBusy) return;
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();

                await CarregarTrechos();

                this.HideLoading();
                this.NotBusy();
                this.SetHasRecords();
            }
            catch (AppException ex)
            {
                this.HideLoading();
                this.NotBusy();
                this.SetHasRecords();
                // The pop is awaited after the alert inside the same queued lambda, so the screen
                // closes only once the user dismisses the message.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    await this.NavigationService.PopAsync();
                });
            }
        }

        private async Task CarregarTrechos()
        {
            try
            {
                // The fourth argument is passed as null. ParametrosBarcas needs at least one
                // entry, because FirstOrDefault on an empty sequence yields null and reading
                // tipoCartaoAvulsoId would then throw a NullReferenceException.
                var trechos = await this._ticketServices
                        .ConsultarLinhasTarifasBarcas(GlobalResources.Current.Usuario.funcionalidade.ticket2d.host,
                                                    GlobalResources.Current.Praca.RawDescriptografado,
                                                    GlobalResources.Current.Usuario.usuarioId, null,
                                                    GlobalResources.Current.ParametrosBarcas.FirstOrDefault().tipoCartaoAvulsoId);
                // A new collection replaces the old one instead of being changed item by item, so
                // the Trechos setter raises a single change notification for the list.
                Trechos = new ObservableCollection<LinhaTarifaDTO>(trechos);
            }
            catch (Exception e)
            {
                // Every exception goes back to the caller, where Inicializar and
                // ExecuteRefreshCommand handle only AppException.
                throw e;
            }
        }

        #region Refresh
        public ICommand RefreshCommand => _refreshCommand ?? (_refreshCommand = new Command(
            async () => await ExecuteRefreshCommand()));

        /// <summary>
        /// There is no IsBusy guard here; the refresh state is separate from busy, so SetHasRecords
        /// reports the real list contents unless a busy operation is running.
        /// </summary>
        public virtual async Task ExecuteRefreshCommand()
        {
            try
            {
                this.Refreshing();
                await CarregarTrechos();
                this.NotRefreshing();
                this.SetHasRecords();
            }
            catch (AppException ex)
            {
                this.NotRefreshing();
                this.SetHasRecords();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
        }
        #endregion
        #region Comprar
        public ICommand ComprarCommand => _comprarCommand ?? (_comprarCommand = new Command<object>(
            async (object obj) => await ExecuteComprarCommand(obj)));


        public virtual async Task ExecuteComprarCommand(object obj)
        {
            try
                {
                    // obj is expected to be the ItemTappedEventArgs of a list tap; for any other
                    // type, as yields null and reading Item throws a NullReferenceException.
                    ItemTappedEventArgs item = obj as ItemTappedEventArgs;
                    Trecho = item.Item as LinhaTarifaDTO;
                    if (Trecho != null)
                    {
                        // Nothing is pushed when the tapped item is not a LinhaTarifaDTO, because
                        // Trecho is then null; otherwise the purchase screen receives the tapped
                        // route and true.
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            //WORKAROUND para corrigir o bug do Modal não exibir o LOADER
                            await NavigationService.PushAsync(new ComprarTicketViewModel(Trecho, true));
                        });
                    }
                }
                catch (AppException e)
                {
                    await this.DisplayAlertAsync("Atenção!", e.Message, "OK");
                }
            }
        #endregion

        private ICommand _refreshCommand;
        private ICommand _comprarCommand;
        private ObservableCollection<LinhaTarifaDTO> _trechos;
        private LinhaTarifaDTO _trecho;
    }
}
