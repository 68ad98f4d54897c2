/*
 * Popup page that holds a ReagendarTicketRegrasViewModel; setting it through the typed property or
 * the untyped interface property stores it, raises change notifications and makes it the binding
 * context.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ReagendarTicketRegrasPage : PopupPage, IViewFor<ReagendarTicketRegrasViewModel>
    {
        private ReagendarTicketRegrasViewModel _vm;
        public ReagendarTicketRegrasViewModel ViewModel
        {
            get => _vm;
            set
            {
                // Setting the same model again raises no notifications and leaves the binding
                // context alone.
                if (object.Equals(_vm, value))
                    return;
                _vm = value;
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
                // Assigned after the notifications, so XAML bindings re-evaluate against the new
                // model.
                BindingContext = _vm;
            }
        }
        object IViewFor.ViewModel
        {
            get { return _vm; }
            set
            {
                if (object.Equals(ViewModel, value))
                    return;
                // A non-null value of another type throws InvalidCastException here; null passes
                // the cast.
                ViewModel = (ReagendarTicketRegrasViewModel)value;
                // Raise explicit property changed for the interface member
                OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
            }
        }
        public ReagendarTicketRegrasPage()
        {
            InitializeComponent();
        }
    }
}
