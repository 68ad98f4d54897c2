/*
 * Hook that receives the navigation service to register pages on.
 */
namespace Melnoza.BrinoTra.Infra.Application.Navigation
{
    public interface IRegisterNavigationServiceViews
    {
        void RegisterViews(INavigationService navigationService);
    }
}
