/*
 * Holds the state of the card-selection view model: the services its other part resolves, the
 * chosen card, the observable list shown on screen and the raw card list it was built from. Each
 * property setter returns early when the value is unchanged and raises PropertyChanged otherwise.
 * The command fields back the commands that are created on first read.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Platform.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Xamarin.Forms;
using Xfx;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public partial class SelecionarCartaoViewModel : NavigationViewModel
    {
        #region Services
        IRecadastramentoService _recadastramentoService;
        protected ICartaoServices _cartaoServices;
        /// <summary>
        /// Wraps _deviceService with change notification under the name _device. In the shown code
        /// it is set only by InitializeIoC.
        /// </summary>
        private IDevice _device
        {
            get => _deviceService;
            set
            {
                if (Equals(_deviceService, value))
                {
                    return;
                }

                _deviceService = value;
                OnPropertyChanged(nameof(_device));
            }
        }
        private IDevice _deviceService;
        #endregion
        
        #region Properties
        /// <summary>
        /// Ordinal comparison means only an exact text change raises PropertyChanged.
        /// </summary>
        public string base64Image
        {
            get => _base64Image;
            set
            {
                if (string.Equals(_base64Image, value, StringComparison.Ordinal))
                {
                    return;
                }

                _base64Image = value;
                OnPropertyChanged(nameof(base64Image));
            }
        }

        private string _base64Image;
              
        ParametrosRecEstudantilDTO PeriodoRec;

        /// <summary>
        /// Stays null until the user taps a card, and ExecuteNavigateFowardCommand checks for that.
        /// </summary>
        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value))
                {
                    return;
                }
                
                _cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }
        private CartaoDTO _cartao;

        /// <summary>
        /// Built as a new ObservableCollection copied from the constructor's list. Adding or
        /// removing items here leaves CartoesBruto's list as it is, but the CartaoDTO objects are
        /// shared, so Selecionado changes show in both.
        /// </summary>
        public ObservableCollection<CartaoDTO> ListaCartoes
        {
            get => _listaCartoes;
            set
            {
                if (Equals(_listaCartoes, value))
                {
                    return;
                }
                
                _listaCartoes = value;
                OnPropertyChanged(nameof(ListaCartoes));
            }
        }
        private ObservableCollection<CartaoDTO> _listaCartoes;
        IEnumerable<CartaoDTO> CartoesBruto
        {
            get => _cartoesBruto;
            set
            {
                if (Equals(_cartoesBruto, value))
                {
                    return;
                }

                _cartoesBruto = value;
                OnPropertyChanged(nameof(CartoesBruto));
            }
        }
        IEnumerable<CartaoDTO> _cartoesBruto;
        #endregion

        #region Construtor
        /// <summary>
        /// cartoes must not be null, because the ObservableCollection constructor throws on null.
        /// Construction blocks on InitializeIoC, so the services are ready once the constructor
        /// returns.
        /// </summary>
        public SelecionarCartaoViewModel(List<CartaoDTO> cartoes)
        {
            Title = "Selecionar Cartão";

            CartoesBruto = cartoes;
            ListaCartoes = new ObservableCollection<CartaoDTO>(cartoes);

            InitializeIoC();
        }
        #endregion

        #region Commands
        #region SelectCardCommand
        ICommand _selectCardCommand;
        #endregion               
        ICommand _navigateBackCommand;
        #region NavigateFowardCommand
        ICommand _navigateFowardCommand;
        #endregion
        #endregion
    }
}
