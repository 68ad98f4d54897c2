/*
 * Master-detail page. Its constructor resolves the navigation service from the static container
 * and gives the menu and start child pages their own new view models. The page's own MainViewModel
 * is assigned from outside through either ViewModel property and becomes its BindingContext.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Application.Views.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : MasterDetailPage, IViewFor<MainViewModel>
    {
        private INavigationService _navigationServiceField;

        protected INavigationService _navigationService
        {
            get { return _navigationServiceField; }
            set
            {
                if (object.Equals(_navigationServiceField, value))
                    return;

                _navigationServiceField = value;
                OnPropertyChanged(nameof(_navigationService));
            }
        }

        public MainPage()
        {
            InitializeComponent();

            // IoCContainer.Container must already be assigned before this page is constructed, as
            // App's constructor does.
            this._navigationService = IoCContainer.Container.Resolve<INavigationService>();

            // menuNav and inicioPage come from the XAML, so they exist only after
            // InitializeComponent. Each constructed page gets a new view model.
            this.menuNav.ViewModel = new MainMenuViewModel();
            this.inicioPage.ViewModel = new InicioViewModel();
        }

        private MainViewModel _vm;
        public MainViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                if (object.Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                OnPropertyChanged(nameof(ViewModel));
                this.BindingContext = _vm;
            }
        }

        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (object.Equals(this.ViewModel, value))
                    return;

                // Null passes the cast, but a value of another type throws InvalidCastException.
                this.ViewModel = (MainViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }
    }
}
