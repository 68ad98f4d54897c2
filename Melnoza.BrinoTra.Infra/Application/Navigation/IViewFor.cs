/*
 * Lets NavigationService set a page's view model without knowing its type.
 */
namespace Melnoza.BrinoTra.Infra.Application.Navigation
{
    public interface IViewFor
    {
        object ViewModel { get; set; }
    }

    public interface IViewFor<T> : IViewFor
    {
        new T ViewModel { get; set; }
    }
}
