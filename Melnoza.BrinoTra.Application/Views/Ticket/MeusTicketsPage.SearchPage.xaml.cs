using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class MeusTicketsPage : Melnoza.BrinoTra.Infra.Application.Controls.SearchPage, IViewFor<MeusTicketsViewModel>
    {
    }
}
