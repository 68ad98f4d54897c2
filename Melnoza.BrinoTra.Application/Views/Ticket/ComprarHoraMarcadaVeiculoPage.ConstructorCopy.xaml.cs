/*
 * Defines a Xamarin.Forms content page, compiled from XAML and declared as IViewFor of
 * ComprarHoraMarcadaVeiculoViewModel, whose constructor only builds its controls.
 */
using System.Web;
using Melnoza.BrinoTra.Domain.Interface.RequestProvider;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Domain.Interface.Storage;
using Microsoft.Win32;
using Melnoza.BrinoTra.Data.LocalStorage;
using Melnoza.BrinoTra.Data.DB.DbInterface;
using Plugin.Settings;
using Melnoza.BrinoTra.Application.Views.Menu;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComprarHoraMarcadaVeiculoPage : ContentPage, IViewFor<ComprarHoraMarcadaVeiculoViewModel>
    {
        /// <summary>
        /// Parameterless constructor; it assigns no view model or binding context.
        /// </summary>
        public ComprarHoraMarcadaVeiculoPage ()
		{
			// Builds the controls declared in XAML; named elements stay null until this runs.
			InitializeComponent();
		}
    }
}
