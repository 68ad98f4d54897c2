/*
 * A popup page shows a NomearCartaoViewModel, the view model for naming a card. Setting the view
 * model through either the typed property or the IViewFor interface stores it, raises change
 * notifications and makes it the binding context. The constructor loads the XAML and sets the iOS
 * large-title mode and the back-button title. Pressing back clears the card name before the
 * default back handling runs.
 */
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NomearCartaoPage : PopupPage, IViewFor<NomearCartaoViewModel>
    {
		private NomearCartaoViewModel _vm;
		public NomearCartaoViewModel ViewModel
		{
			get => _vm;
			set
			{
				// Setting the same instance again returns early, so no notifications fire and the
				// binding context is not reset.
				if (Equals(_vm, value))
				{
					return;
				}
				_vm = value;
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
                OnPropertyChanged(nameof(ViewModel));
				// XAML bindings resolve against the binding context, so it must follow each new
				// view model.
				BindingContext = _vm;
			}
		}

		object IViewFor.ViewModel 	
		{
			get => _vm;
			set
			{
				if (Equals(ViewModel, value))
				{
					return;
				}
				// The cast throws if the value is not a NomearCartaoViewModel.
				ViewModel = (NomearCartaoViewModel)value;
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
			}
		}


        #region CONSTRUCTOR
        public NomearCartaoPage()
        {
            InitializeComponent();
            On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always); 
            // The "BackButtonTitle" key must exist in the application resources, or the lookup
            // throws.
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
        }

        protected override bool OnBackButtonPressed()
        {
            // This requires ViewModel to have been set, and it discards any typed name on back.
            ViewModel.NomeCartao = string.Empty;            

            return base.OnBackButtonPressed();
        }

        #endregion
    }
}
