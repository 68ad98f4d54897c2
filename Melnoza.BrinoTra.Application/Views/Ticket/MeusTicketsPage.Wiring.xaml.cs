/*
 * Hooks MeusTicketsPage up to its view model's alert, confirmation and error messaging after the
 * XAML is loaded. The constructor chains WireMessage, WireMasterDetail and WireError; WireMessage
 * and WireError return the page so the calls can follow one another, and each wiring step runs
 * inside TryCatch.
 */
using Autofac;
using Melnoza.BrinoTra.Application.ViewModel.Checkin;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Behavior;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Autofac;
using System.Runtime.CompilerServices;
using Melnoza.BrinoTra.Infra.Application.Converter;
using Xamarin.Forms.Internals;
using Melnoza.BrinoTra.Infra.Application.Controls;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel>
    {
        public MeusTicketsPage()
        {
            this.TryCatch(() =>
            {
                InitializeComponent();

                // BindingContext takes whatever ViewModel holds at this moment, before any of the
                // wiring calls run.
                this.BindingContext = ViewModel;
                this.WireMessage()
                    .WireMasterDetail()
                    .WireError();

            });
        }

        #region MasterDetail
        /// <summary>
        /// Holds the root page; nothing in this code assigns it.
        /// </summary>
        public RootPage RootPage { get; set; }
        #endregion

        #region MessageAlert

        /// <summary>
        /// Subscribes to the MessagingCenter to listen for MessageToDisplayAlert
        /// </summary>
        public MeusTicketsPage WireMessage()
        {
            return this.TryCatch(() =>
            {

                this.WireAlertMessageSend(ViewModel);

                this.WireMessageConfirmation(ViewModel);

                this.WireMessageForgotPasswordConfirmation(ViewModel);

                // Returning the page lets WireMasterDetail follow in the constructor's chain.
                return this;

            });
        }

        #endregion

        #region Error

        public MeusTicketsPage WireError()
        {
            return this.TryCatch(() =>
            {

                this.WireAlertMessageError(ViewModel);

                return this;

            });
        }

        #endregion
    }
}
