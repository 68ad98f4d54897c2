/*
 * View-model side of ComprarHoraMarcadaVeiculoPage. The typed and untyped ViewModel properties
 * share one backing field, and assigning either raises change notifications and makes the view
 * model the page's BindingContext. OnAppearing starts the view model's Inicializar once per view
 * model.
 */
using System;
using System.Threading.Tasks;
using static System.Environment;
using Melnoza.BrinoTra.Application.ViewModel.Base;
using Melnoza.BrinoTra.Application.Helpers;

using XF = Xamarin.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

using System.Security.Cryptography;
using Melnoza.BrinoTra.Infra.Application.Navigation;

using Melnoza.BrinoTra.Application.Views.Ticket;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarHoraMarcadaVeiculoPage : ContentPage, IViewFor<ComprarHoraMarcadaVeiculoViewModel>, IViewFor
    {
        private ComprarHoraMarcadaVeiculoViewModel _vm;

        public ComprarHoraMarcadaVeiculoViewModel ViewModel
        {
            get
            {
                return _vm;
            }

            set
            {
                if (object.Equals(_vm, value))
                {
                    return;
                }

                // Storing the field before raising notifications lets listeners read the new value
                // from ViewModel.
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                this.BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get
            {
                return _vm;
            }
            set
            {
                if (object.Equals(this.ViewModel, value)) { return; }

                this.ViewModel = (ComprarHoraMarcadaVeiculoViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Throws NullReferenceException if ViewModel was never set. The flag lives on the view
            // model and is set without waiting for Inicializar, so Inicializar runs only on the
            // first appearance.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }
    }


}
