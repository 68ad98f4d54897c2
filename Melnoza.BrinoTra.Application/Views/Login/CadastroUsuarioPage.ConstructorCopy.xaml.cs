/*
 * Declares the parameterless constructor of the registration page, which only builds the page's
 * controls.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Melnoza.BrinoTra.Application.Converter;
using Melnoza.BrinoTra.Application.ViewModel.Login;

using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Application;
using Melnoza.BrinoTra.Infra.Application.Behavior;
using Melnoza.BrinoTra.Infra.Application.Controls;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using FFImageLoading.Forms;
using Xfx;

namespace Melnoza.BrinoTra.Application.Views.Login
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CadastroUsuarioPage : ContentPage, IViewFor<CadastroUsuarioViewModel>
    {
        /// <summary>
        /// Nothing here sets BindingContext or any view model, so the page starts with whatever the
        /// XAML itself defines.
        /// </summary>
        public CadastroUsuarioPage()
        {
            InitializeComponent();
        }
    }
}
