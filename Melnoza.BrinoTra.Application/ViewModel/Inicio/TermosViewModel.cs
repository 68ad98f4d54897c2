/*
 * Backs the main terms-of-use screen. The constructor blocks until the navigation service and the
 * platform device service are resolved, so both can be used as soon as construction ends.
 * Inicializar copies the current Praca's termoUso into TermosDeUso, and MinimizeApp hands off to
 * the device service.
 */
using System;
using System.Threading.Tasks;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Application.IoC;
using Autofac;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    public class TermosViewModel : NavigationViewModel
    {
        #region Properties
        private IDevice _privateDevice;

        /// <summary>
        /// This private property wraps _privateDevice and raises a change notification when a
        /// different device service is assigned.
        /// </summary>
        private IDevice _device
        {
            get => _privateDevice;
            set
            {
                if (Equals(_privateDevice, value))
                    return;

                _privateDevice = value;
                OnPropertyChanged(nameof(_device));
            }
        }
        #endregion

        #region Properties
        private string _termosDeUso;

        public string TermosDeUso
        {
            get => _termosDeUso;
            set
            {
                if (string.Equals(_termosDeUso, value))
                    return;

                _termosDeUso = value;
                OnPropertyChanged(nameof(TermosDeUso));
            }
        }
        #endregion

        #region Constructors
        public TermosViewModel() : base()
        {
            Title = "Termos de uso";

            // Wait blocks the constructor until both services are resolved, so _device is set
            // before MinimizeApp can be called.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _device = IoCContainer.Container.Resolve<IDevice>();
            }).Wait();
        }
        #endregion

        #region Methods
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                // The text comes from the currently loaded Praca; no loading indicator is shown
                // for this read.
                TermosDeUso = GlobalResources.Current.Praca.termoUso;
            }
            catch (AppException ex)
            {
                HideLoading();
                // The alert is awaited directly here instead of being posted to the main thread.
                await DisplayAlertAsync("Atenção!", ex.Message, "OK");
            }
            finally
            {
                // The finally block clears the busy flag after both success and a caught
                // AppException.
                NotBusy();
            }
        }

        /// <summary>
        /// Delegates to the platform IDevice implementation resolved in the constructor.
        /// </summary>
        public void MinimizeApp() => _device.MinimizeApp();

        #endregion
    }
}
