/*
 * Focuses cartao_picker after a 100 ms pause, run fire-and-forget because the method is async
 * void.
 */
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
    public partial class MenuCartaoPage : ContentPage, IViewFor<MenuCartaoViewModel>
    {
        async void DelayQueryCandidates()
        {
            await Task.Delay(100);
            try
            {
                // Errors are caught here because an async void method has no caller to receive
                // them.
                cartao_picker?.Focus();
            }
            catch (Exception) { }
        }
    }
}
