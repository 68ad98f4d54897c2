/*
 * A Xamarin.Forms search page bound to an ExtratoRecargaViewModel through IViewFor. It sets the
 * status bar colour, iOS large titles and the back button title, and starts the view model's
 * initialization the first time it appears. At the root of the navigation stack, back minimizes
 * the app, and clearing the search box resets the filter.
 */
namespace Melnoza.BrinoTra.Application.Views.Recarga
{
    using Melnoza.BrinoTra.Application.IoC;
    using Melnoza.BrinoTra.Application.ViewModel.Base;
    using Melnoza.BrinoTra.Application.ViewModel.Recarga;
    using Melnoza.BrinoTra.Infra.Application.Controls;
    using Melnoza.BrinoTra.Infra.Application.Navigation;
    using Melnoza.BrinoTra.Infra.Platform.Services;

    using Xamarin.Forms;
    using Xamarin.Forms.PlatformConfiguration;
    using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
    using Xamarin.Forms.Xaml;

    using System.Threading.Tasks;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExtratoRecargaPage : SearchPage, IViewFor<ExtratoRecargaViewModel>
	{
		private ExtratoRecargaViewModel _vm;
		public ExtratoRecargaViewModel ViewModel
		{
			get
			{
				return _vm;
			}
			set
			{
				// Returning early skips repeated notifications and rebinding when the same
				// instance is assigned again.
				if (Equals(_vm, value))
					return;

				_vm = value;

				// The interface's qualified name is raised so listeners on the explicit
				// IViewFor.ViewModel member also see the change.
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
				// To support tools like visual studio and blend to display
				// the property without having to cast it to the IViewFor interface.
				OnPropertyChanged(nameof(ViewModel));
				BindingContext = _vm;
			}
		}

		object IViewFor.ViewModel
		{
			get => ViewModel;
			set
			{
				if (Equals(ViewModel, value))
					return;

				// A value of another type makes this cast throw; the typed setter does the
				// binding.
				ViewModel = (ExtratoRecargaViewModel)value;
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
			}
		}

		public ExtratoRecargaPage ()
		{
			InitializeComponent();

			IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

			On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
			Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();

			if (!ViewModel.PageDidLoaded)
			{
				// Inicializar runs on the thread pool without being awaited, so the flag is set at
				// once and a later appearance won't start it again.
				_ = Task.Run(() => ViewModel.Inicializar());

				ViewModel.PageDidLoaded = true;
			}
        }

		protected override bool OnBackButtonPressed()
		{
			// A count of 1 means this page is the root; a null anywhere makes the test false and
			// falls back to default handling.
			if (ViewModel?.NavigationService?.NavigationStack?.Count == 1)
			{
				ViewModel.MinimizeApp();

				return true;
			}

			return base.OnBackButtonPressed();
		}

		private void txtSearch_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Only an emptied box resets the filter, by passing an empty string; other text
			// changes do nothing here.
			if (string.IsNullOrEmpty(e.NewTextValue))
			{
				ViewModel?.FiltroCommand?.Execute(string.Empty);
			}
		}
	}
}
