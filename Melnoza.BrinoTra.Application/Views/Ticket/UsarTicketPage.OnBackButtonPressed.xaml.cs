/*
 * Consumes every hardware back press on UsarTicketPage by returning true, so the back button never
 * pops it.
 */
using Melnoza.BrinoTra.Application.ViewModel.Ticket;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Rg.Plugins.Popup.Contracts;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Melnoza.BrinoTra.Application.Views.Ticket
{
	public partial class UsarTicketPage : ContentPage, IViewFor<UsarTicketViewModel>, IViewFor
	{
		protected override bool OnBackButtonPressed()
		{
			return true;
		}
	}
}
