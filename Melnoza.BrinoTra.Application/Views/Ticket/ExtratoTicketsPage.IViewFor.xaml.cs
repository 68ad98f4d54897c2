using Melnoza.BrinoTra.Application.Helpers;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;

using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    public partial class ExtratoTicketsPage : SearchPage, IViewFor<ExtratoTicketsViewModel>, IViewFor
    {
    }
}
