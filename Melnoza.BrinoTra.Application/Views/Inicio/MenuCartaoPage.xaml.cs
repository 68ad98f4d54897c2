/*
 * Shows card pickers for the start menu and turns the chosen entry into an id and a name, which go
 * to the view model to navigate forward, request a second copy or cancel the card. Each picker
 * item is a string split on '-', with the first part as the id and the second as the name.
 * Assigning ViewModel also sets the BindingContext, so the XAML bindings follow it. OnAppearing
 * reruns initialisation on every appearance, and the back button minimizes the app instead of
 * leaving the page.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xfx;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Melnoza.BrinoTra.Application.IoC;
using Autofac;
using Melnoza.BrinoTra.Application.ViewModel;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using System.ComponentModel;
using System.CodeDom.Compiler;

namespace Melnoza.BrinoTra.Application.Views.Inicio
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuCartaoPage : ContentPage, IViewFor<MenuCartaoViewModel>
	{
		private MenuCartaoViewModel _vm;
		/// <summary>
		/// Setting a different instance raises notifications under both the interface-qualified
		/// name and the plain name and then rebinds the page; setting an equal instance does
		/// nothing.
		/// </summary>
		public MenuCartaoViewModel ViewModel
		{
			get
			{
				return this._vm;
			}
			set
			{
				if (object.Equals(this._vm, value))
				{
					return;
				}
				this._vm = value;
				this.OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
				this.OnPropertyChanged("ViewModel");
				this.BindingContext = this._vm;
			}
		}

		/// <summary>
		/// The navigation layer uses this explicit form. The value is cast, so anything that is not
		/// a MenuCartaoViewModel throws InvalidCastException, while null passes the cast and clears
		/// the binding context.
		/// </summary>
		object IViewFor.ViewModel
		{
			get
			{
				return this._vm;
			}
			set
			{
				if (object.Equals(this.ViewModel, value))
				{
					return;
				}
				this.ViewModel = (MenuCartaoViewModel)value;
				this.OnPropertyChanged("Melnoza.BrinoTra.Infra.Application.Navigation.IViewFor.ViewModel");
			}
		}

		public MenuCartaoPage()
		{
			this.InitializeComponent();
			IoCContainer.Container.Resolve<IDevice>().SetStatusBarColor((Xamarin.Forms.Color)Xamarin.Forms.Application.Current.Resources["Primary"]);
			Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page.SetLargeTitleDisplay(base.On<Xamarin.Forms.PlatformConfiguration.iOS>(), LargeTitleDisplayMode.Automatic);
			Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, Xamarin.Forms.Application.Current.Resources["BackButtonTitle"].ToString());
		}

		/// <summary>
		/// Returning true consumes the back press, so the navigation stack is not popped.
		/// </summary>
		protected override bool OnBackButtonPressed()
		{
			ViewModel.MinimizeApp();
			return true;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
			await ViewModel.Inicializar();
		}

		private async void Cartao_picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cartao_picker.SelectedItem == null)
				return;

			var strCartao = cartao_picker.SelectedItem.ToString();
            // Example: '0042 - Escolar' gives id '0042' and nome 'Escolar' after trimming. '0042'
            // with no dash gives an empty nome, and with extra dashes only the second part becomes
            // the name.
            var cartaoParts = strCartao.Split('-');
            var id = cartaoParts[0].Trim(); // ID do cartão
            var nome = cartaoParts.Length > 1 ? cartaoParts[1].Trim() : ""; // Nome do cartão

            // Task.Run moves the view model call off the UI thread, and awaiting it keeps the
            // handler pending until navigation finishes.
            await Task.Run(async () =>
			{
				await ViewModel.ExecuteNavigateFowardCommand(id, nome);
			});
		}

		private void ShowPicker(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				DelayQueryCandidates();
			});
		}

		private async void Cartao_picker_novamente_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (cartao_picker_novamente.SelectedItem == null)
				return;

			var strCartao = cartao_picker_novamente.SelectedItem.ToString();
			// Unlike the first picker, these parts are not trimmed, so '0042 - Escolar' yields id
			// '0042 ' and nome ' Escolar'.
			var splitCartao = strCartao.Split('-');
			var id = splitCartao[0]; // ID do cartão
			var nome = splitCartao.Length > 1 ? splitCartao[1] : ""; // Nome do cartão

			await Task.Run(async () =>
			{
				await ViewModel.ExecuteNavigateFowardCommand(id, nome);
			});
		}

		private void ShowPickerNovamente(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(100); // Adiciona um pequeno atraso para garantir que o layout esteja exibido
				try
				{
					cartao_picker_novamente.Focus(); // Tenta focar o Picker novamente
				}
				catch (Exception)
				{
				}
			});
		}

		private async void Cartao2Via_picker_SelectedIndexChanged(object sender, EventArgs e)
        {
			if (cartao2Via_picker.SelectedItem == null)
				return;
			
			var strCartao = cartao2Via_picker.SelectedItem.ToString();
			var splitCartao = strCartao.Split('-');
			var id = splitCartao[0]; // ID do cartão
			var nome = splitCartao[1]; // Nome do cartão

			await Task.Run(async () =>
			{
				await ViewModel.Solicitar2ViaCartao(id, nome);
			});
		}

		private void ShowPicker2Via(object sender, EventArgs args)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				await Task.Delay(100); // Adiciona um pequeno atraso para garantir que o layout esteja exibido
				try
				{
					cartao2Via_picker.Focus(); // Tenta focar o Picker novamente
				}
				catch (Exception)
				{
				}
			});
		}

		private async void restricao_picker_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (restricao_picker.SelectedItem == null)
				return;

			var strCartao = restricao_picker.SelectedItem.ToString();
			var splitCartao = strCartao.Split('-');
			var id = splitCartao[0]; // ID do cartão
			var nome = splitCartao[1]; // Nome do cartão
			await Task.Run(async () =>
			{
				// Cancelar cartão
				await ViewModel.ExecuteCancelarCartaoCommand(id, nome);
			});
		}

		private void ShowPickerBloqueio(object sender, EventArgs args)
		{
			// This picker is focused immediately, without the delay and exception handling that
			// the other picker openers use.
			restricao_picker.Focus(); // Tenta focar o Picker novamente
		}
	}
}
