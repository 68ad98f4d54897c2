using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    public partial class ExtratoUsuarioPage : SearchPage, IViewFor<ExtratoUsuarioViewModel>
    {
    }
}
