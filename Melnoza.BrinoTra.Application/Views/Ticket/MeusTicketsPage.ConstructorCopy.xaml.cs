/*
 * Builds the MeusTicketsPage view, a SearchPage that serves as the view for MeusTicketsViewModel,
 * by creating the controls declared in its XAML markup when an instance is constructed.
 */
using Melnoza.BrinoTra.Application.Managers;
using Melnoza.BrinoTra.Application.Menu;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Application.ViewModels;
using Melnoza.BrinoTra.Data.LocalStorage.Ticket;
using Melnoza.BrinoTra.Data.Web.SkyNet;
using Melnoza.BrinoTra.Domain.Constants;
using Melnoza.BrinoTra.Domain.Constants.Enums;
using Melnoza.BrinoTra.Domain.Entities;
using Melnoza.BrinoTra.Domain.Interfaces;
using Melnoza.BrinoTra.Domain.Interfaces.Local;
using Melnoza.BrinoTra.Domain.Resources;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Ioc.AutoFac;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Services;
using Telerik.XamarinForms.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel>, IViewFor
    {
        /// <summary>
        /// The constructor takes no arguments and does nothing beyond loading the markup.
        /// </summary>
        public MeusTicketsPage()
        {
            // InitializeComponent creates the controls declared in the XAML. Any code that reads
            // those named elements must run after this call, because before it they are still
            // null.
            this.InitializeComponent();
        }
    }
}
