/*
 * A Xamarin.Forms page that uses an AlterarLocalidadeViewModel as its binding context, exposed
 * both typed and through IViewFor. Each constructor, and the button handler, makes
 * pickerLocalidade visible but fully transparent and focuses it, so the picker opens without the
 * control being drawn. On first appearance the view model's Inicializar runs on a background task.
 * The hardware back button minimizes the app instead of leaving the page.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Localidade;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Localidade
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlterarLocalidadePage : ContentPage, IViewFor<AlterarLocalidadeViewModel>
    {
        AlterarLocalidadeViewModel _vm;

        public AlterarLocalidadeViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Skipping an equal value avoids raising notifications and resetting
                // BindingContext when the same view model is assigned again.
                if (Equals(_vm, value))
                {
                    return;
                }
                _vm = value;
                // Raised under the explicit interface property's full name as well, so listeners
                // of either property see the change.
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get => _vm;
            set
            {
                if (Equals(ViewModel, value))
                {
                    return;
                }
                // A non-null value of another type throws InvalidCastException here; the typed
                // setter then sets BindingContext and raises the notifications.
                ViewModel = (AlterarLocalidadeViewModel)value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }

        int contador;

        /// <summary>
        /// ViewModel stays null with this constructor, and OnAppearing reads it, so it must be
        /// assigned before the page appears.
        /// </summary>
        public AlterarLocalidadePage()
        {
            InitializeComponent();
            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
        }

        public AlterarLocalidadePage(AlterarLocalidadeViewModel viewModel)
        {
            InitializeComponent();
            ViewModel = viewModel;
            BindingContext = ViewModel;
            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();
            //  set color status bar 
            IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
        }

        private void ExtButton_Clicked(object sender, EventArgs e)
        {
            pickerLocalidade.IsVisible = true;
            pickerLocalidade.Opacity = 0;
            pickerLocalidade.Focus();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The flag lives on the view model, so Inicializar runs once per view model even
            // though OnAppearing fires on each return. Task.Run is not awaited, so the flag is set
            // before Inicializar finishes.
            if (!ViewModel.PageDidLoaded)
            {
                Task.Run(() => ViewModel.Inicializar());
                ViewModel.PageDidLoaded = true;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            ViewModel.MinimizeApp();
            // Returning true marks the press as handled, so the page is not popped.
            return true;
        }
    }
}
