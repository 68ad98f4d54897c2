/*
 * Declares a parameterless view model that has no members yet.
 */
namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    class SolicitarNovoCartaoViewModel
    {
        public SolicitarNovoCartaoViewModel()
        {
        }
    }
}
