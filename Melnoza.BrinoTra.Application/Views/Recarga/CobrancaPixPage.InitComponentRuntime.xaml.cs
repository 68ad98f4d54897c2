/*
 * Builds the Pix charge page from its XAML at runtime, then binds the two named labels to their
 * fields.
 */
using System.CodeDom.Compiler;
using Melnoza.BrinoTra.Application.ViewModel.Pagamento;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
	public partial class CobrancaPixPage : ContentPage, IViewFor<PixViewModel>
	{
		private void __InitComponentRuntime()
		{
			this.LoadFromXaml(typeof(CobrancaPixPage));
			// These lookups only work after LoadFromXaml has built the element tree; a missing
			// name leaves the field null.
			entryTextoQr = this.FindByName<Label>("entryTextoQr");
			textCopyAndPaste = this.FindByName<Label>("textCopyAndPaste");
		}
	}
}
