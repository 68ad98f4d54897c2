/*
 * Delegate signature for handlers told which item a sender selected.
 */
namespace Melnoza.BrinoTra.Application.ViewModel.Endereco
{
    public delegate void OnSelectedEventArgs(object sender, object selectedItem);
}
