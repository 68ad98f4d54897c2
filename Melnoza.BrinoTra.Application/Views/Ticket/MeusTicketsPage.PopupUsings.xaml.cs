using Melnoza.BrinoTra.Application.Services;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket {
    public partial class MeusTicketsPage : SearchPage, IViewFor<MeusTicketsViewModel> {

    }
}
