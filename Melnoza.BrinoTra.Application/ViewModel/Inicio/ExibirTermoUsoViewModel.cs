/*
 * View model for a popup that shows the terms-of-use text of the current praça. The constructor
 * resolves the navigation service, IEnderecoServices and IKeyboardHelper from the Autofac
 * container. Inicializar copies `termoUso` from `GlobalResources.Current.Praca` into the bound
 * `TermosDeUso` property, or a fixed message when that text is missing. `CancelarCommand` closes
 * the popup through the navigation service.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class ExibirTermoUsoViewModel : NavigationViewModel
    {
       
        private IEnderecoServices _enderecoServicesField;
        /// <summary>
        /// Raises PropertyChanged under the name "_enderecoServices" only when a different instance
        /// is assigned, compared with object.Equals.
        /// </summary>
        protected IEnderecoServices _enderecoServices
        {
            get => _enderecoServicesField;
            set
            {
                if (object.Equals(_enderecoServicesField, value))
                    return;
                _enderecoServicesField = value;
                OnPropertyChanged("_enderecoServices");
            }
        }
        protected IKeyboardHelper _keyboardHelper;
    

        public event OnSelectedEventArgs OnSelected;
               
        private string _termosDeUso;
        public string TermosDeUso
        {
            get => _termosDeUso;
            set
            {
                // Ordinal comparison, so assigning identical text raises no PropertyChanged and
                // the bound view is not refreshed needlessly.
                if (string.Equals(_termosDeUso, value, StringComparison.Ordinal))
                    return;
                _termosDeUso = value;
                OnPropertyChanged("TermosDeUso");
            }
        }

        public ExibirTermoUsoViewModel()
        {
            Title = "Termo de Uso";
            // Resolution runs on a thread-pool thread, but Wait blocks the constructor until it
            // finishes, so all three dependencies are set before any command or Inicializar can
            // run.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _keyboardHelper = IoCContainer.Container.Resolve<IKeyboardHelper>();
             }).Wait();
        }

        /// <summary>
        /// Returns at once while IsBusy is set, so overlapping calls do nothing. Busy and NotBusy
        /// bracket the work, and the finally block clears the busy state even after an
        /// AppException.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();
                // Requires `GlobalResources.Current.Praca` to have been set beforehand;
                // LocalidadeViewModel is the code here that assigns it.
                TermosDeUso = GlobalResources.Current.Praca.termoUso;
                // Both null and "" lead to the fallback message, so the view never shows an empty
                // terms page.
                if(string.IsNullOrEmpty(TermosDeUso))
                {
                    TermosDeUso = "Não há um termo de uso disponível para essa praça!";
                }
            }
            catch (AppException ex)
            {
                HideLoading();
                await DisplayAlertAsync("Atenção!", ex.Message, "OK");

            }
            finally
            {
                NotBusy();
            }
        }

     
        #region Cancelar Command

        ICommand _cancelarCommand;
        public ICommand CancelarCommand
        {
            // The Command is built on first access and cached, so every binding gets the same
            // instance.
            get => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));
        }

        /// <summary>
        /// Virtual so a subclass can change what Cancel does. By default it pops the topmost popup.
        /// </summary>
        public virtual async Task ExecuteCancelarCommand() =>await NavigationService.PopPopupAsync();
        #endregion
    }
}
