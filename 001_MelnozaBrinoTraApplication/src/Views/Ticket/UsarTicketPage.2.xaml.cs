using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UsarTicketPage : ContentPage, IViewFor<UsarTicketViewModel>, IViewFor
	{
		private CancellationTokenSource mToken;
		
		public UsarTicketPage()
		{
			InitializeComponent();

			if (Device.RuntimePlatform == "WinPhone")
			{
				// corta cantos para arredondar a imagem
				QrCode.Clip = new Xamarin.Forms.RoundRectangleGeometry(new CornerRadius(1), new Rectangle(0, 0, QrCode.Width, QrCode.Height));
			}
		}

		protected override bool OnBackButtonPressed()
		{
			return true;
		}

		protected override async void OnAppearing()
		{
			UsarTicketViewModel viewModel = (UsarTicketViewModel)BindingContext;
			(mToken, QrCode.Source) = await viewModel.GenerateQrCodeV2();

			await viewModel.LoadTicket();

			viewModel.Page = this;

			viewModel.CreateEvents();
		}
	}
}
