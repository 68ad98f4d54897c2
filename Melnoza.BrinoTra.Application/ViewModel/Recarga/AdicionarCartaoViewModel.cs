/*
 * Backs a popup that registers a card by serial number for the signed-in user and gives it a name.
 * The constructor resolves services from the IoC container on a background task and uses the
 * user's templates to decide whether a card orientation image is shown. Confirming calls the card
 * service to add the card and then to name it. Only when both succeed does it close the popup,
 * show the server's message and refresh the CartoesViewModel passed in. Cancelling clears the two
 * inputs and closes the popup, and IsBusy keeps either command from starting while another run is
 * in progress.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;

namespace Melnoza.BrinoTra.Application.ViewModel.Recarga
{
    public class AdicionarCartaoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecargaServices _recargaServices;
        protected ICartaoServices _cartaoServices;
        protected ICartaoServices _consultarCartao;
        private string _numeroSerieCartao;
        private string _nomeCartao;
        /// <summary>
        /// Parent list view model whose RefreshCommand is run after a card is added and named, so
        /// the list reloads.
        /// </summary>
        private CartoesViewModel _cartoesViewModel;
        private ICommand _cancelarCommand;
        private ICommand _confirmarCartaoCommand;
        
        public string NumeroSerieCartao
        {
            get => _numeroSerieCartao;
            set
            {
                if (string.Equals(_numeroSerieCartao, value, StringComparison.Ordinal)) return;
                _numeroSerieCartao = value;
                OnPropertyChanged();
            }
        }

        public string NomeCartao
        {
            get => _nomeCartao;
            set
            {
                if (string.Equals(_nomeCartao, value, StringComparison.Ordinal)) return;
                _nomeCartao = value;
                OnPropertyChanged();
            }
        }
        
        private CartaoDTO _cartao;
        public CartaoDTO Cartao
        {
            get => _cartao;
            set
            {
                if (Equals(_cartao, value)) return;
                _cartao = value;
                OnPropertyChanged();
            }
        }
        private bool _haImagemDeCartaoParaCadastro;
        public bool HaImagemDeCartaoParaCadastro
        {
            get => _haImagemDeCartaoParaCadastro;
            set
            {
                if (_haImagemDeCartaoParaCadastro == value) return;
                _haImagemDeCartaoParaCadastro = value;
                OnPropertyChanged();
            }
        }
        string _imageCardOrientation;
        public string ImageCardOrientation
        {
            get => _imageCardOrientation;
            set
            {
                if (string.Equals(_imageCardOrientation, value, StringComparison.Ordinal)) return;
                _imageCardOrientation = value;
                OnPropertyChanged();
            }
        }

        public AdicionarCartaoViewModel(CartoesViewModel cartoesViewModel)
        {
            // Services are resolved on a thread-pool task, so the constructor returns without
            // waiting; NavigationService and _cartaoServices hold values only once that task has
            // run.
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
                _cartaoServices = IoCContainer.Container.Resolve<ICartaoServices>();
            });

            _cartoesViewModel = cartoesViewModel;
            
            try
            {
                // Matches the template whose codigo equals the card-orientation template code,
                // ignoring case; a null templates list gives null through ?., leaving
                // HaImagemDeCartaoParaCadastro at its default false.
                var imageCardOrientation = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateImgCardOrientation.Codigo.ToLower()));
                if (imageCardOrientation != null)
                    HaImagemDeCartaoParaCadastro = !(imageCardOrientation.imagem == null || string.IsNullOrEmpty(imageCardOrientation.imagem));

                // The image shown comes from GlobalResources.Current.TemplateImgCardOrientation,
                // not from the template matched above, which only decides whether an image is
                // shown.
                if (HaImagemDeCartaoParaCadastro)
                {
                    ImageCardOrientation = GlobalResources.Current.TemplateImgCardOrientation.imagem;
                }
            }
            catch (Exception ex)
            {
                // A failure while reading the templates becomes an alert marshalled to the UI
                // thread, so construction still completes.
                Device.BeginInvokeOnMainThread(async () => { await DisplayAlertAsync("Atenção!", ex.Message, "OK"); });
            }
        }

        private async Task<bool> NomearCartao()
        {
            try
            {
                // Resolves to true when the service accepted the name;
                // ExecuteConfirmarCartaoCommand combines it with the add result.
                return await _cartaoServices.NomearCartao(GlobalResources.Current.Usuario.usuarioId,  NumeroSerieCartao, NomeCartao);
            }
            catch (AppException appEx)
            {
                throw appEx;
            }
        }

        private async Task<AdicionarRemoverCartaoDTO> AdicionarCartao()
        {
            try
            {
                // Sends the recarga host, the decrypted praça data, the user id, the typed serial
                // number and only the ids of the card types the user may recharge.
                return await _cartaoServices.AdicionarCartao(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado,GlobalResources.Current.Usuario.usuarioId,NumeroSerieCartao, GlobalResources.Current.Usuario.funcionalidade.recarga.tiposPermitidos.Select(c => c.id).ToList());
            }
            catch (AppException appEx)
            {
                throw appEx;
            }
        }

        /// <summary>
        /// Created on first access and cached, so bindings always receive the same Command
        /// instance.
        /// </summary>
        public ICommand CancelarCommand => _cancelarCommand ?? (_cancelarCommand = new Command(async () => await ExecuteCancelarCommand()));

        public virtual async Task ExecuteCancelarCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();

                // Both inputs are cleared before closing so the entered serial and name are not
                // left on this view model.
                NumeroSerieCartao = string.Empty;
                NomeCartao = string.Empty;

                Device.BeginInvokeOnMainThread(async () =>
                {
                    await NavigationService.PopPopupAsync();
                });

                NotBusy();
            }
            catch (AppException appEx)
            {
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", appEx.Message, "OK");
                });
            }
        }
        
        public ICommand ConfirmarCartaoCommand => _confirmarCartaoCommand ?? (_confirmarCartaoCommand = new Command(async () => await ExecuteConfirmarCartaoCommand()));

        public virtual async Task ExecuteConfirmarCartaoCommand()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");
                
                Busy();
                
                // The card is added first and named second; an AppException from either call jumps
                // to the catch below and skips the remaining steps.
                var addCartaoResultado = await AdicionarCartao();
                var nomearCartaoResultado = await NomearCartao();
                
                // Both results must be true; if either is false the popup stays open, no message
                // is shown and only the loading indicator is hidden.
                if (addCartaoResultado.Sucesso & nomearCartaoResultado)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await NavigationService.PopPopupAsync();
                    });

                    HideLoading();

                    DisplaySuccessAlert("Sucesso!", addCartaoResultado.Mensagem);
                    
                    // Asks the parent list to reload so it includes the new card.
                    _cartoesViewModel.RefreshCommand.Execute(null);
                }

                HideLoading();
                
                NotBusy();
            }
            catch (AppException appEx)
            {
                HideLoading();

                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", appEx.Message, "OK");
                });
            }
        }
    }
}
