using System.Web;
using Xamarin.Forms;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Microsoft.Win32;
using Melnoza.BrinoTra.Data.LocalStorage;
using Plugin.Settings;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.Internals;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ComprarHoraMarcadaVeiculoPage : ContentPage, IViewFor<ComprarHoraMarcadaVeiculoViewModel>
    {
    }
}
