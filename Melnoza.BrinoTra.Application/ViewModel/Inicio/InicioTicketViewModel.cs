/*
 * View model for a ticket start screen with a bus command and a ferry command. Both commands push
 * a TicketsViewModel and pass the same flag, true only when the current AppClient's Codigo equals
 * `AppClientEnum.Barcas.Codigo`. The chosen button therefore does not change the flag. The
 * constructor starts NavigationService resolution on a thread-pool task and does not wait for it,
 * so the service is assigned after construction returns.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class InicioTicketViewModel : NavigationViewModel, INotifyPropertyChanged
    {

        public InicioTicketViewModel()
        {
            Title = "Tickets";
            Task.Run(() => { NavigationService = IoCContainer.Container.Resolve<INavigationService>(); });
        }     

        #region Ônibus Command

        ICommand _onibusCommand;
        public ICommand OnibusCommand
        {
            // Lazily created and cached command that forwards to ExecuteOnibusCommand.
            get => _onibusCommand ?? (_onibusCommand = new Command(async () => await ExecuteOnibusCommand()));
        }

        /// <summary>
        /// The push is queued on the UI thread with BeginInvokeOnMainThread, so this method
        /// finishes before navigation happens.
        /// </summary>
        public virtual async Task ExecuteOnibusCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Example: when the app client is Barcas, TicketsViewModel receives true; for any
                // other client it receives false.
                await NavigationService.PushAsync(new ViewModel.Ticket.TicketsViewModel(GlobalResources.Current.AppClient.Codigo.Equals(Infra.Business.Entities.Enums.AppClientEnum.Barcas.Codigo))); ;
            });
        }

        #endregion

        #region Barca Command

        ICommand _barcaCommand;
        public ICommand BarcaCommand
        {
            get => _barcaCommand ?? (_barcaCommand = new Command(async () => await ExecuteBarcaCommand()));
        }

        public virtual async Task ExecuteBarcaCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // Same call as in ExecuteOnibusCommand, so both buttons open the ticket list with
                // a flag that depends only on the app client.
                await NavigationService.PushAsync(new ViewModel.Ticket.TicketsViewModel(GlobalResources.Current.AppClient.Codigo.Equals(Infra.Business.Entities.Enums.AppClientEnum.Barcas.Codigo))); ;
            });
        }

        #endregion
    }
}
