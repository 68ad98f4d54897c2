/*
 * Delegate signature passing the sender and the item it selected.
 */
namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public delegate void OnSelectedEventArgs(object sender, object selectedItem);
}
