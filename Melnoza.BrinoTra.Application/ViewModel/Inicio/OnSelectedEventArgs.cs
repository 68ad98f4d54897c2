namespace Melnoza.BrinoTra.Application.ViewModel.Inicio
{
    /// <summary>
    /// Handler signature receiving the sender and the selected item object.
    /// </summary>
    public delegate void OnSelectedEventArgs(object sender, object selectedItem);

}
