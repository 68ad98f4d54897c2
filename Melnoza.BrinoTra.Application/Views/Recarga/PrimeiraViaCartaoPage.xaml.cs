/*
 * Code-behind for a page bound to a PrimeiraViaCartaoViewModel. Construction styles the status bar
 * and navigation bar from application resources, and setting ViewModel makes the view model the
 * BindingContext. The first appearance starts the view model's Inicializar in the background.
 * ViewModel must be assigned before the page appears, since OnAppearing reads it without a null
 * check.
 */
using System;
using System.Threading.Tasks;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.ViewModel.Recarga;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.PlatformConfiguration;
using NavigationPage = Xamarin.Forms.NavigationPage;
using Entry = Xamarin.Forms.Entry;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Recarga
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PrimeiraViaCartaoPage : ContentPage, IViewFor<PrimeiraViaCartaoViewModel>
	{
		public PrimeiraViaCartaoPage()
		{
			InitializeComponent();
			IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Color)Xamarin.Forms.Application.Current.Resources["Primary"]);

			this.On<iOS>().SetLargeTitleDisplay(LargeTitleDisplayMode.Always);
			NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
		}

		PrimeiraViaCartaoViewModel _vm;
		public PrimeiraViaCartaoViewModel ViewModel
		{
			get => _vm;
			set
			{
				// Skipping an equal value avoids raising change notifications and resetting
				// BindingContext when nothing changed.
				if (Equals(_vm, value))
				{
					return;
				}

				_vm = value;
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
				OnPropertyChanged();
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

				ViewModel = (PrimeiraViaCartaoViewModel)value;
				OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
			}
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// PageDidLoaded is set right after Inicializar is queued, without waiting for it, so
			// later appearances of the same view model never start it again.
			if (!ViewModel.PageDidLoaded)
			{
				Task.Run(() => ViewModel.Inicializar());
				ViewModel.PageDidLoaded = true;
			}
		}

		private void Entry_TextChanged(object sender, TextChangedEventArgs e)
		{
			// Restores the two-decimal zero when an edit leaves "R$ 0,0", for example after
			// deleting the last digit of "R$ 0,00". ToUpper makes the match case-insensitive, and
			// a change from null text is ignored.
			if (e != null && e.OldTextValue != null && e.NewTextValue != null && e.NewTextValue.ToUpper().Equals("R$ 0,0"))
				((Entry)sender).Text = "R$ 0,00";
		}

		private void btnFormaPagamento_Clicked(object sender, EventArgs e)
		{
			pickerFormaPagamento.Focus();

		}
	}
}
