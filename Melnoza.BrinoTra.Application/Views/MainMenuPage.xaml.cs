/*
 * Code-behind for the menu page. It holds a MainMenuViewModel, exposes it both typed and through
 * the untyped IViewFor.ViewModel, and makes it the BindingContext that the XAML bindings read.
 */
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Melnoza.BrinoTra.Application.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainMenuPage : ContentPage, IViewFor<MainMenuViewModel>
    {
        public MainMenuPage()
        {
            InitializeComponent();
        }

        private MainMenuViewModel _vm;
        public MainMenuViewModel ViewModel
        {
            get { return _vm; }
            set
            {
                if (object.Equals(_vm, value))
                    return;

                _vm = value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
                OnPropertyChanged(nameof(ViewModel));
                // BindingContext changes only when a different instance is assigned.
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

                // Null passes the cast, but any other type throws InvalidCastException.
                this.ViewModel = (MainMenuViewModel)value;
                OnPropertyChanged(nameof(IViewFor.ViewModel));
            }
        }
    }
}
