/*
 * Builds the ExtratoTicketsPage search page from its compiled XAML and ties it to
 * ExtratoTicketsViewModel through IViewFor.
 */
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Ticket;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtratoTicketsPage : SearchPage, IViewFor<ExtratoTicketsViewModel>
    {
        public ExtratoTicketsPage() : base()
        {
            // Loads the XAML layout, so named controls stay null until this call runs.
            InitializeComponent();
        }
    }
}
