/*
 * Drives the photo step of the student card flows. The user takes a picture with the front camera
 * or picks one from the gallery, and the bytes are kept in Foto. The forward command then either
 * saves them through IRecargaServices or passes them to AnexarDocumentosViewModel. The constructor
 * used fixes the path: the one taking a user id and an address sets PrimeiraViaComRecarga, the one
 * taking only a user id sets SomenteControleVisual, and the two taking a school leave both flags
 * false. In the two user-id modes Inicializar must run before moving forward, because it loads
 * PesId, whose id every save call needs. The capture, pick and forward commands return at once
 * while IsBusy is set, and they clear the busy flag and the loading overlay in finally blocks.
 */
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Media;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Plugin.Media.Abstractions;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Android.Media;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// Bound to a page; each bindable property below raises OnPropertyChanged only when its value
    /// actually changes.
    /// </summary>
    public class FotoViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        private readonly FaceValidationService _faceValidationService;
        /// <summary>
        /// Raw bytes of the current photo, taken from the camera, the gallery or the server; while
        /// it is null the forward command refuses to continue.
        /// </summary>
        private byte[] _foto;
        /// <summary>
        /// Recomputed as Foto != null after every capture or pick, and after a saved photo is
        /// loaded.
        /// </summary>
        private bool _tirouFoto;
        private bool _statusAguardarAprovacao;
        /// <summary>
        /// Mode flag set only by the constructor that takes an address; forward saves the photo and
        /// shows Endereco in the success message.
        /// </summary>
        private bool _primeiraViaComRecarga;
        /// <summary>
        /// Mode flag set only by the constructor that takes just a user id; forward only saves the
        /// photo and returns to the main page.
        /// </summary>
        private bool _somenteControleVisual;
        private string _observacoes;
        private string _endereco;
        private OrganizacaoDTO _escola;
        /// <summary>
        /// Set only by the four-argument constructor; when it is null outside first-copy mode,
        /// forward opens the document step without a card.
        /// </summary>
        private CartaoDTO _cartao;
        
        private int _usuId;
        /// <summary>
        /// Filled only by Inicializar in the two user-id modes; its id keys both buscarFoto and
        /// salvarFoto.
        /// </summary>
        private PesIdDTO _PesId;
        /// <summary>
        /// Only passed on to AnexarDocumentosViewModel.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;
        /// <summary>
        /// Injected by the two school constructors and resolved from the container by the two
        /// user-id constructors.
        /// </summary>
        protected IRecargaServices _recargaServices;
        private bool _haTextoInformativo;
        
        private const string ServiceUrl = "http://203.0.113.30:21024/facesvalidationservice";
        
        private string _tipoCartao;

        private System.Windows.Input.ICommand _tirarFotoCommand;
        private System.Windows.Input.ICommand _escolherFotoCommand;
        private System.Windows.Input.ICommand _navigateBackCommand;
        private System.Windows.Input.ICommand _navigateFowardCommand;

        public byte[] Foto {
            get { return _foto; }
            set {
                // Equals on arrays compares references, so a new array holding identical bytes
                // still raises the change.
                if (Equals(_foto, value))
                    return;
                _foto = value;
                OnPropertyChanged("Foto");
            }
        }

        public bool TirouFoto {
            get { return _tirouFoto; }
            set {
                if (_tirouFoto == value)
                    return;
                _tirouFoto = value;
                OnPropertyChanged("TirouFoto");
            }
        }

        public bool StatusAguardarAprovacao {
            get { return _statusAguardarAprovacao; }
            set {
                if (_statusAguardarAprovacao == value)
                    return;
                _statusAguardarAprovacao = value;
                OnPropertyChanged("StatusAguardarAprovacao");
            }
        }

        public bool PrimeiraViaComRecarga {
            get { return _primeiraViaComRecarga; }
            set {
                if (_primeiraViaComRecarga == value)
                    return;
                _primeiraViaComRecarga = value;
                OnPropertyChanged("PrimeiraViaComRecarga");
            }
        }

        public bool SomenteControleVisual {
            get { return _somenteControleVisual; }
            set {
                if (_somenteControleVisual == value)
                    return;
                _somenteControleVisual = value;
                OnPropertyChanged("SomenteControleVisual");
            }
        }

        public string Observacoes {
            get { return _observacoes; }
            set {
                // Ordinal comparison, so a change of letter case alone counts as new text.
                if (string.Equals(_observacoes, value, StringComparison.Ordinal))
                    return;
                _observacoes = value;
                OnPropertyChanged("Observacoes");
            }
        }
        
        public string Endereco {
            get { return _endereco; }
            set {
                if (string.Equals(_endereco, value, StringComparison.Ordinal))
                    return;
                _endereco = value;
                OnPropertyChanged("Endereco");
            }
        }

        public OrganizacaoDTO Escola {
            get { return _escola; }
            set {
                if (Equals(_escola, value))
                    return;
                _escola = value;
                OnPropertyChanged("Escola");
            }
        }

        public CartaoDTO Cartao {
            get { return _cartao; }
            set {
                if (Equals(_cartao, value))
                    return;
                _cartao = value;
                OnPropertyChanged("Cartao");
            }
        }

        /// <summary>
        /// Value passed to consultarPesId to look up PesId.
        /// </summary>
        public int usuId {
            get { return _usuId; }
            set {
                if (_usuId == value)
                    return;
                _usuId = value;
                OnPropertyChanged("usuId");
            }
        }

        public PesIdDTO PesId {
            get { return _PesId; }
            set {
                if (Equals(_PesId, value))
                    return;
                _PesId = value;
                OnPropertyChanged("PesId");
            }
        }

        public bool HaTextoInformativo {
            get { return _haTextoInformativo; }
            set {
                if (_haTextoInformativo == value)
                    return;
                _haTextoInformativo = value;
                OnPropertyChanged("HaTextoInformativo");
            }
        }

        public string TipoCartao {
            get { return _tipoCartao; }
            set {
                if (string.Equals(_tipoCartao, value, StringComparison.Ordinal))
                    return;
                _tipoCartao = value;
                OnPropertyChanged("TipoCartao");
            }
        }

        /// <summary>
        /// New registration without an existing card: Cartao stays null, so forward opens the
        /// document step and passes along TipoCartao and StatusAguardarAprovacao.
        /// </summary>
        public FotoViewModel(OrganizacaoDTO escola, ParametrosRecEstudantilDTO periodoRec, string tipoCartao, bool statusAguardarAprovacao, IRecargaServices recargaServices)
        {
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _recargaServices = recargaServices;
            _faceValidationService = new FaceValidationService();
            Foto = null;
            Escola = escola != null ? escola : null;
            PeriodoRec = periodoRec;
            TipoCartao = tipoCartao;
            PrimeiraViaComRecarga = false;
            StatusAguardarAprovacao = statusAguardarAprovacao;
        }
        
        /// <summary>
        /// First-copy mode: the address given here appears later in the pickup message shown after
        /// saving.
        /// </summary>
        public FotoViewModel(int UsuId, string end)
        {
            _faceValidationService = new FaceValidationService();
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();;
            Foto = null;
            usuId = UsuId;
            PrimeiraViaComRecarga = true;
            Endereco = end;
        }
        
        /// <summary>
        /// Photo-update-only mode: forward saves the photo and starts over at the main view model.
        /// </summary>
        public FotoViewModel(int UsuId)
        {
            _faceValidationService = new FaceValidationService();
            NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();;
            Foto = null;
            usuId = UsuId;
            SomenteControleVisual = true;
        }
        
        /// <summary>
        /// Re-registration with an existing card; this is the only constructor that sets the page
        /// title.
        /// </summary>
        public FotoViewModel(OrganizacaoDTO escola, CartaoDTO cartao, ParametrosRecEstudantilDTO periodoRec, IRecargaServices recargaServices)
        {
            _faceValidationService = new FaceValidationService();
            _recargaServices = recargaServices;
            Title = "Tire sua foto";
            Foto = null;
            Escola = escola;
            Cartao = cartao;
            PeriodoRec = periodoRec;
            // Blocks the constructor until the navigation service has been resolved on a worker
            // thread, so NavigationService is set before the instance is returned.
            Task.Run(() =>
			{
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
            }).Wait();
        }

        public async Task Inicializar()
        {

            // Returns early while busy; this method clears the busy flag but never sets it.
            if (IsBusy) return;

            try
            {
                // Matches the template code case-insensitively by lowering both sides; if the
                // templates list is null, the result is null.
                TemplateDTO tmpInfoFotoRec = GlobalResources.Current.Usuario.templates?.FirstOrDefault(t => t.codigo.ToLower().Equals(TemplateEnum.TemplateInfoFotoRecadastramento.Codigo.ToLower()));
                // When no template matches, HaTextoInformativo keeps its current value, which is
                // false for a new instance.
                if(tmpInfoFotoRec != null)
                    this.HaTextoInformativo = tmpInfoFotoRec.texto != null && !string.IsNullOrEmpty(tmpInfoFotoRec.texto);
                // The displayed text is read from
                // GlobalResources.Current.TemplateInfoFotoRecadastramento, not from the entry
                // matched above.
                if (HaTextoInformativo)
                    Observacoes = GlobalResources.Current.TemplateInfoFotoRecadastramento.texto;
                else
                    Observacoes = "Tire ou escolha uma foto do seu rosto.";

                ShowLoading("Carregando...");
                
                
                // Only the user-id modes load data. PesId comes first because buscarFoto needs its
                // id, then any stored photo is fetched so the user can keep it.
                if(SomenteControleVisual || PrimeiraViaComRecarga) 
                {
                    PesId = await _recargaServices.consultarPesId(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, usuId);
                    FotoDTO fotoGet = await _recargaServices.buscarFoto(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, PesId.id);
                    // A stored photo fills Foto and sets TirouFoto; otherwise both stay as the
                    // constructor left them.
                    if(fotoGet.foto != null)
                    {
                        Foto = fotoGet.foto;
                        TirouFoto = Foto != null;
                    }
                }
                

                NotBusy();
            }
            catch (AppException appEx)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }

        }
        
        /// <summary>
        /// Sends the image as Base64 text to verificarFoto and returns the reply unchanged. On
        /// failure it shows an alert and returns the marker "Erro app." for AppException or "Erro"
        /// for anything else. For example, a null array makes Convert.ToBase64String throw
        /// ArgumentNullException, so the method returns "Erro".
        /// </summary>
        public async Task<string> ValidateFaceAsync(byte[] imageData)
        {
            try
            {
                string base64Image = Convert.ToBase64String(imageData);

                string result = await _recargaServices.verificarFoto(base64Image);

                return result;
            }
            catch (AppException ex) {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
                return "Erro app.";
            }
            catch (Exception e) {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", e.Message, "OK"));
                return "Erro";
            }
        }

        /// <summary>
        /// Captures with the front camera, resets the EXIF orientation and copies the file into
        /// Foto; a cancelled capture leaves Foto as it was.
        /// </summary>
        async Task TirarFoto()
        {
            try
            {
                // With PhotoSize.Custom, Plugin.Media scales the image to CustomPhotoSize percent,
                // here 50, and applies compression quality 80 out of 100.
                StoreCameraMediaOptions cameraOptions = new StoreCameraMediaOptions()
                {
                    AllowCropping = true,
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 50,
                    CompressionQuality = 80,
                    DefaultCamera = CameraDevice.Front
                };
                // The name ends with the local time of day, so captures taken at different moments
                // get different file names.
                cameraOptions.Name = $"MobilePay_{DateTimeExtensions.UTCToLocalTime(DateTime.UtcNow, CultureInfo.CurrentCulture).TimeOfDay}";

                using (MediaFile file = await MediaHelper.TakePhotoAsync(cameraOptions))
                {
                    // A null file means the user cancelled the camera.
                    if (file != null)
                    {
                        // Orientation is written as 1 on the file itself before it is read, so the
                        // copied bytes carry the rewritten tag.
                        ExifInterface exif = new ExifInterface(file.Path);
                        exif.SetAttribute(ExifInterface.TagOrientation, "1");
                        exif.SaveAttributes();
                        using (Stream stream = file.GetStream())
                        {
                            // The bytes are copied into a MemoryStream so they stay available
                            // after the MediaFile and its stream are disposed.
                            var manualStream = new MemoryStream();
                            stream.CopyTo(manualStream);
                            Foto = manualStream.ToArray();
                        }
                    }
                    // This also runs after a cancel, so TirouFoto stays true if an earlier photo
                    // is still in Foto.
                    TirouFoto = Foto != null;
                }
            }
            catch (AppException appEx)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
            }
        } 
        
        /// <summary>
        /// Picks from the gallery at 65 percent size and quality 92. A cancelled pick returns
        /// before Foto or TirouFoto is touched, and unlike TirarFoto every exception is caught and
        /// its message shown.
        /// </summary>
        async Task EscolherFoto()
        {
            try
            {
                PickMediaOptions pickMedia = new PickMediaOptions();
                pickMedia.PhotoSize = PhotoSize.Custom;
                pickMedia.CustomPhotoSize = 65;
                pickMedia.CompressionQuality = 92;
                using (MediaFile file = await MediaHelper.PickPhotoAsync(pickMedia))
                {
                    if (file == null)
                        return;
                    using (Stream stream = file.GetStream())
                    {
                        var manualStream = new MemoryStream();
                        stream.CopyTo(manualStream);
                        Foto = manualStream.ToArray();
                    }
                    TirouFoto = Foto != null;
                }
            }
            catch (Exception ex)
            {
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", ex.Message, "OK"));
            }
        }
        
        /// <summary>
        /// Created on first read and then cached, so the binding always gets the same instance.
        /// </summary>
        public ICommand TirarFotoCommand =>
            _tirarFotoCommand ?? (_tirarFotoCommand = new Command(async () => await ExecuteTirarFotoCommand()));

        public virtual async Task ExecuteTirarFotoCommand()
        {
            // The busy check stops a second tap from opening another capture while one is still
            // running.
            if (IsBusy) return;

            try
            {
                Busy();
                await TirarFoto();
                NotBusy();
            }
            catch (AppException appEx)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }
        
        public ICommand EscolherFotoCommand =>
            _escolherFotoCommand ?? (_escolherFotoCommand = new Command(async () => await ExecuteEscolherFotoCommand()));

        public virtual async Task ExecuteEscolherFotoCommand()
        {
            if (IsBusy) return;

            try
            {
                Busy();
                await EscolherFoto();
                NotBusy();
            }
            catch (AppException appEx)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }
        
        public ICommand NavigateBackCommand =>
            _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));

        /// <summary>
        /// Queues the pop on the main thread and returns without waiting for it to finish.
        /// </summary>
        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
        }
        
        public ICommand NavigateFowardCommand =>
            _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));

        /// <summary>
        /// Chooses the next step from the mode flags, checked in this order: no photo stops with an
        /// alert; SomenteControleVisual saves the photo; no card outside first-copy mode opens the
        /// document step without a card; first-copy mode saves and shows the pickup address;
        /// anything else opens the document step with the card. Example: the four-argument
        /// constructor given a non-null card leaves both flags false and reaches the last branch.
        /// </summary>
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            if (IsBusy) return;

            try
            {
                ShowLoading("Carregando...");
                Busy();

                if (Foto == null)
                {
                    Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção", "Você precisa de uma foto para prosseguir."));
                    // This return still passes through finally, which clears the overlay and the
                    // busy flag.
                    return;
                }

                if (SomenteControleVisual)
                {
                    // Relies on PesId loaded by Inicializar. A response code of 400 carries a
                    // message that is shown to the user, and the page stays open.
                    FotoDTO salvarFoto = await _recargaServices.salvarFoto(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, PesId.id, Foto);

                    if (salvarFoto.codigo == 400) {
                        await DisplayAlertAsync("Atenção!", salvarFoto.mensagem, "OK");
                    }
                    else
                    {
                        DisplaySuccessAlert("Sucesso", $"Foto salva com sucesso");
                        // On success, sets a new main page built from MainViewModel instead of
                        // popping back.
                        NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                    }
                        
                    NotBusy();
                    HideLoading();
                    
                    return;
                }

                // Reached from the first constructor, or from the four-argument one given a null
                // card; in the latter case TipoCartao is passed as null and
                // StatusAguardarAprovacao as false.
                if (!PrimeiraViaComRecarga && Cartao == null)
                {
                    // The push is queued on the main thread and not awaited, so the loading
                    // overlay is hidden before the next page appears.
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new AnexarDocumentosViewModel(_foto, Escola, PeriodoRec, TipoCartao, StatusAguardarAprovacao)));
                }
                else{
                    if(PrimeiraViaComRecarga)
                    {
                        FotoDTO salvarFoto = await _recargaServices.salvarFoto(GlobalResources.Current.Usuario.funcionalidade.recarga.host, GlobalResources.Current.Praca.RawDescriptografado, PesId.id, Foto);

                        if (salvarFoto.codigo == 400) {
                            await DisplayAlertAsync("Atenção!", salvarFoto.mensagem, "OK");
                        }
                        else
                        {
                            // The message includes the Endereco given to the two-argument
                            // constructor.
                            DisplaySuccessAlert("Sucesso", $"Dirija - se a ao posto de atendimento para retirar seu cartão. {Endereco} Portando seu documento de idenficação.");
                            NavigationService.SetMainPage(NavigationService.GetPage(new MainViewModel()));
                        }
                        
                        NotBusy();
                        HideLoading();
                        
                        return;
                    }
                    Device.BeginInvokeOnMainThread(async () => await NavigationService.PushAsync(new AnexarDocumentosViewModel(_foto, Escola, Cartao, PeriodoRec)));
                }
                    
                HideLoading();
                NotBusy();
            }
            catch (AppException appEx)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () => await DisplayAlertAsync("Atenção!", appEx.Message, "OK"));
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }
    }
}
