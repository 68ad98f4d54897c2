/*
 * View model for a step where the user attaches documents to a re-registration request. It is
 * built with a photo, a school, an optional card and period parameters, and the constructor
 * resolves its services from the container before returning. Inicializar loads the list of
 * documents for the period, moves straight to the next page when the list is empty, and then asks
 * whether a site pop-up is active and stores its link. Each document row's attach command lets the
 * user take a photo, pick a photo or pick a file, then writes the bytes, the file name and the
 * Anexado flag into that row's RecDocumentoDTO. Forward navigation stays on the page until every
 * required document is attached, then opens either a summary page or a scheduling page depending
 * on the card.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using System.Windows.Input;
using System.Globalization;
using Autofac;
using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Plugin.FilePicker.Abstractions;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Library.Media;
using Melnoza.BrinoTra.Infra.Library.File;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Library.Extensions;
using Xamarin.Essentials;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// Holds the state gathered so far (photo, school, card, period, order item) and passes it on
    /// to the next page. Each bindable setter raises PropertyChanged only when the new value
    /// differs from the stored one.
    /// </summary>
    public class AnexarDocumentosViewModel : NavigationViewModel, INotifyPropertyChanged
    {
        protected IRecadastramentoService _recadastramentoService
        {
            get { return pRecadastramentoService; }
            set
            {
                if (Equals(pRecadastramentoService, value))
                {
                    return;
                }

                pRecadastramentoService = value;
                OnPropertyChanged(nameof(_recadastramentoService));
            }
        }
        private IRecadastramentoService pRecadastramentoService;

        private IUsuarioServices _usuarioServices;
        /// <summary>
        /// The period whose id selects the document list. It is passed unchanged to the next page
        /// and raises no change notification.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;
        /// <summary>
        /// Replaced as a whole by ConsultaDocumentos. The attach command later changes the items in
        /// place, which does not raise a change notification for this property.
        /// </summary>
        public ICollection<RecDocumentoDTO> ListaDocumentos
        {
            get { return pListaDocumentos; }
            set
            {
                if (Equals(pListaDocumentos, value))
                {
                    return;
                }

                pListaDocumentos = value;
                OnPropertyChanged(nameof(ListaDocumentos));
            }
        }
        private ICollection<RecDocumentoDTO> pListaDocumentos;
        public OrganizacaoDTO Escola
        {
            get { return Escola1; }
            set
            {
                if (Equals(Escola1, value))
                {
                    return;
                }

                Escola1 = value;
                OnPropertyChanged(nameof(Escola));
            }
        }
        private OrganizacaoDTO Escola1;
        public CartaoDTO Cartao
        {
            get { return Cartao1; }
            set
            {
                if (Equals(Cartao1, value))
                {
                    return;
                }

                Cartao1 = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }
        private CartaoDTO Cartao1;
        /// <summary>
        /// Equals on two arrays compares references, so assigning a new array with the same bytes
        /// still raises PropertyChanged.
        /// </summary>
        public byte[] Foto
        {
            get { return Foto1; }
            set
            {
                if (Equals(Foto1, value))
                {
                    return;
                }

                Foto1 = value;
                OnPropertyChanged(nameof(Foto));
            }
        }
        private byte[] Foto1;
        public bool TirouFoto
        {
            get { return pTirouFoto; }
            set
            {
                if (pTirouFoto == value)
                {
                    return;
                }

                pTirouFoto = value;
                OnPropertyChanged(nameof(TirouFoto));
            }
        }
        private Boolean pTirouFoto;
        public bool StatusAguardarAprovacao
        {
            get { return pStatusAguardarAprovacao; }
            set
            {
                if (pStatusAguardarAprovacao == value)
                {
                    return;
                }

                pStatusAguardarAprovacao = value;
                OnPropertyChanged(nameof(StatusAguardarAprovacao));
            }
        }
        private Boolean pStatusAguardarAprovacao;
        /// <summary>
        /// Set only by the constructor without a card, and passed to ResumoViewModel only when
        /// Cartao is null.
        /// </summary>
        public string ItemPedido
        {
            get { return pItemPedido; }
            set
            {
                if (String.Equals(pItemPedido, value, StringComparison.Ordinal))
                {
                    return;
                }

                pItemPedido = value;
                OnPropertyChanged(nameof(ItemPedido));
            }
        }
        private string pItemPedido;
        public ConsultarSiteDTO consultarSite
        {
            get { return pconsultarSite; }
            set
            {
                if (Equals(pconsultarSite, value))
                {
                    return;
                }

                pconsultarSite = value;
                OnPropertyChanged(nameof(consultarSite));
            }
        }
        private ConsultarSiteDTO pconsultarSite;
        /// <summary>
        /// Set in Inicializar from the pop-up query's indAtivo flag; link is filled only when this
        /// becomes true.
        /// </summary>
        public bool LinkRedirecionamento
        {
            get { return LinkRedirecionamento1; }
            set
            {
                if (LinkRedirecionamento1 == value)
                {
                    return;
                }

                LinkRedirecionamento1 = value;
                OnPropertyChanged(nameof(LinkRedirecionamento));
            }
        }
        private bool LinkRedirecionamento1;
        public string link
        {
            get { return Plink; }
            set
            {
                if (String.Equals(Plink, value, StringComparison.Ordinal))
                {
                    return;
                }

                Plink = value;
                OnPropertyChanged(nameof(link));
            }
        }
        private string Plink;

        /// <summary>
        /// Card flow: ItemPedido stays null and StatusAguardarAprovacao stays false. InitializeIoC
        /// runs after the fields are assigned.
        /// </summary>
        public AnexarDocumentosViewModel(Byte[] foto, OrganizacaoDTO escola, CartaoDTO cartao, ParametrosRecEstudantilDTO periodoRec)
        {
            Title = "Anexar Documentos";
            Escola = escola;
            Cartao = cartao;
            Foto = foto;
            PeriodoRec = periodoRec;
            InitializeIoC();
        }

        /// <summary>
        /// Flow without a card: Cartao stays null, so forward navigation always goes to the
        /// ResumoViewModel overload that takes the order item and the approval status.
        /// </summary>
        public AnexarDocumentosViewModel(Byte[] foto, OrganizacaoDTO escola, ParametrosRecEstudantilDTO periodoRec, string itemPedido, bool aguardarAprovacao)
        {
            Title = "Anexar Documentos";
            Foto = foto;
            PeriodoRec = periodoRec;
            ItemPedido = itemPedido;
            Escola = escola != null ? escola : null;
            StatusAguardarAprovacao = aguardarAprovacao;
            InitializeIoC();
        }

        /// <summary>
        /// Returns at once if a load is already running, so overlapping calls do not query the
        /// services twice. SetHasRecords runs both before and after the load.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy == true)
            {
                return;
            }
            try
            {
                ShowLoading("Carregando...");
                Busy();
                SetHasRecords();
                await ConsultaDocumentos();
                // An empty list leaves nothing to attach, so the forward check finds no pending
                // required document and pushes the next page right away. The pop-up query below
                // still runs afterwards.
                if (ListaDocumentos.Count == 0)
                {
                    await this.ExecuteNavigateFowardCommand();
                }
                consultarSite = await _usuarioServices.HabilitarPopUpSite(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado);
                // The assignment inside the condition sets LinkRedirecionamento, and the value it
                // assigns becomes the if result. For example, indAtivo 1 gives true and link takes
                // valorParam, while indAtivo 0 gives false and link keeps its previous value.
                if (consultarSite.indAtivo == 1 ? LinkRedirecionamento = true : LinkRedirecionamento = false)
                {
                    link = consultarSite.valorParam;
                }
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
                SetHasRecords();
            }
        }
        /// <summary>
        /// Builds a new command on every get. The bound string is parsed into a Uri, and a
        /// malformed URL or a launch failure is shown as an alert instead of being thrown.
        /// </summary>
        public ICommand ClickCommand
        {
            get
            {
                return new Command<string>(async (url) =>
                {
                    try
                    {
                        await Launcher.OpenAsync(new Uri(url));
                    }
                    catch (Exception ex)
                    {
                        await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                    }
                });
            }
        }
        /// <summary>
        /// Resolves the services on a thread-pool task and blocks on Wait, so NavigationService and
        /// both services are set before the constructor returns. Inicializar and the navigation
        /// methods depend on this.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _usuarioServices = IoCContainer.Container.Resolve<IUsuarioServices>();
            }).Wait();
        }
        public ICommand NavigateBackCommand
        {
            get
            {
                return _navigateBackCommand ?? (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));
            }
        }
        private ICommand _navigateBackCommand;
        public virtual async Task ExecuteNavigateBackCommand()
        {
            // Only schedules the pop on the main thread, so the returned task completes before the
            // page is actually removed.
            Device.BeginInvokeOnMainThread(async () => await NavigationService.PopAsync());
        }
        public ICommand NavigateFowardCommand
        {
            get
            {
                return _navigateFowardCommand ?? (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));
            }
        }
        private ICommand _navigateFowardCommand;
        /// <summary>
        /// Looks for the first document that is required and not yet attached. For example, if
        /// required A is attached and required B is not, an alert names B and nothing is pushed.
        /// </summary>
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            var doc = ListaDocumentos.FirstOrDefault(l => l.required == true && l.Anexado == false);
            if (doc == null)
            {
                if (Cartao == null)
                {
                    // With no card, the summary page is pushed directly on the current thread; the
                    // other two branches marshal the push to the main thread.
                    await this.NavigationService.PushAsync(new ResumoViewModel(Foto, Escola, ListaDocumentos, PeriodoRec, ItemPedido, StatusAguardarAprovacao));
                }
                else
                {
                    // Checks whether the user's re-registration card types contain one whose id
                    // matches the card's TipoCartaoId and that is flagged presencial. A match
                    // leads to the scheduling page; anything else leads to the card summary page.
                    if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.Where(tc => tc.id == Cartao.AreaPermiteRecarga.TipoCartaoId && tc.presencial).Count() > 0)
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await this.NavigationService.PushAsync(new AgendamentoViewModel(Foto, Escola, Cartao, ListaDocumentos, PeriodoRec));
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await this.NavigationService.PushAsync(new ResumoViewModel(Foto, Escola, Cartao, ListaDocumentos, PeriodoRec));
                        });
                    }
                }
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", $"O campo {doc.nameDocument} é obrigatório.");
                });
            }
        }
        private async Task ConsultaDocumentos()
        {
            // Sends the CAS credentials, URL and database, the re-registration host and the period
            // id. PeriodoRec must not be null at this point.
            ListaDocumentos = await _recadastramentoService.ConsultarListaDocumentos(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, PeriodoRec.id);
        }
        /// <summary>
        /// Opens the front camera with cropping enabled, compression quality 92, and saving to the
        /// album. The file name is built from the local time of day. After an AppException it shows
        /// an alert and returns null; other exceptions reach the caller.
        /// </summary>
        private async Task<MediaFile> TirarFoto()
        {
            try
            {
                var options = new StoreCameraMediaOptions()
                {
                    AllowCropping = true,
                    PhotoSize = PhotoSize.Custom,
                    CustomPhotoSize = 30,
                    CompressionQuality = 92,
                    DefaultCamera = CameraDevice.Front,
                    SaveToAlbum = true,
                    Name = string.Format("MobilePay_{0}", DateTimeExtensions.UTCToLocalTime(DateTime.UtcNow, CultureInfo.CurrentCulture).TimeOfDay)
                };

                return await MediaHelper.TakePhotoAsync(options);
            }
            catch (AppException ex)
            {
                HideLoading();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await DisplayAlertAsync("Atenção!", ex.Message, "OK");
                });
            }
            finally
            {
                HideLoading();
            }
            return null;
        }
        /// <summary>
        /// Lets the user pick a file, then keeps it only if its extension is pdf, jpg, jpeg, png or
        /// bmp. Otherwise it shows an alert and returns null.
        /// </summary>
        private async Task<Plugin.FilePicker.Abstractions.FileData> EscolherArquivo()
        {
            try
            {
                var retorno = await FileHelper.PickFileAsync();
                if (retorno != null)
                {
                    // The name is lowercased and split on '.', and the last segment is tested with
                    // Contains. For example, "Notas.PDF" gives ["notas","pdf"] and is accepted,
                    // while "notas.txt" is rejected.
                    var nomeArquivo = retorno.FileName.ToLower().Split('.');

                    if (nomeArquivo.LastOrDefault().Contains("pdf")
                        || nomeArquivo.LastOrDefault().Contains("jpg")
                        || nomeArquivo.LastOrDefault().Contains("png")
                        || nomeArquivo.LastOrDefault().Contains("bmp")
                        || nomeArquivo.LastOrDefault().Contains("jpeg"))
                    {
                        return retorno;
                    }
                    else
                    {
                        // For a rejected file, the alert is queued on the main thread after a
                        // one-second wait, and null is returned.
                        await Task.Delay(1000);
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await DisplayAlertAsync("Atenção!", "Arquivo não suportado");
                        });
                    }
                }
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// Picks a photo from the gallery at Large size and quality 92. Any exception turns into
        /// null, which the caller treats as "nothing chosen".
        /// </summary>
        private async Task<MediaFile> EscolherFoto()
        {
            try
            {
                var options = new PickMediaOptions();
                options.PhotoSize = PhotoSize.Large;
                options.CompressionQuality = 92;

                return await MediaHelper.PickPhotoAsync(options);
            }
            catch (Exception)
            {
                return null;
            }
        }

        public ICommand EscolherFotoCommand
        {
            get
            {
                return _escolherFotoCommand ?? (_escolherFotoCommand = new Command<object>(async (obj) => await ExecuteEscolherFotoCommand(obj)));
            }
        }
        private ICommand _escolherFotoCommand;
        /// <summary>
        /// obj is the bound RecDocumentoDTO row. The action sheet has an empty cancel label and
        /// three choices, and each choice fills Imagem, NomeArquivo and Anexado on that row.
        /// ExecuteNavigateFowardCommand then reads Anexado. Exceptions are swallowed.
        /// </summary>
        public virtual async Task ExecuteEscolherFotoCommand(object obj)
        {

            try
            {
                var item = obj as RecDocumentoDTO;
                var opcao = await DisplayActionSheetAsync("Anexar Foto", string.Empty, "Tirar Foto", "Escolher Foto", "Escolher Arquivo");
                if (opcao.Equals("Tirar Foto"))
                {
                    var file = await TirarFoto();
                    if (file != null)
                    {
                        item.Anexado = true;
                        // The file name is the text after the last '/'. For example, "a/b/c.jpg"
                        // gives "c.jpg"; a path without '/' gives LastIndexOf -1, so the start
                        // index is 0 and the whole path is used.
                        item.NomeArquivo = file.Path.Substring(file.Path.LastIndexOf(@"/") + 1);
                        using (file)
                        {
                            using (var stream = file.GetStream())
                            {
                                // Copies the camera stream into memory so the DTO keeps a byte
                                // array that outlives the disposed file and stream.
                                MemoryStream ms = new MemoryStream();
                                stream.CopyTo(ms);
                                item.Imagem = ms.ToArray();
                                return;
                            }
                        }
                    }
                }
                else if (opcao.Equals("Escolher Foto"))
                {
                    var file = await EscolherFoto();
                    if (file != null)
                    {
                        using (file)
                        using (var stream = file.GetStream())
                        {
                            MemoryStream ms = new MemoryStream();
                            stream.CopyTo(ms);
                            item.Imagem = ms.ToArray();
                            item.NomeArquivo = file.Path.Substring(file.Path.LastIndexOf(@"/") + 1);
                            item.Anexado = true;
                            return;
                        }
                    }
                }
                else if (opcao.Equals("Escolher Arquivo"))
                {
                    var arquivo = await EscolherArquivo();
                    if (arquivo != null)
                    {
                        // A picked file already carries its bytes and name, so no stream copy is
                        // needed and its FileName is used as is.
                        item.Imagem = arquivo.DataArray;
                        item.NomeArquivo = arquivo.FileName;
                        item.Anexado = true;
                    }
                }
            }
            catch (Exception)
            {

            }
        }

    }
}
