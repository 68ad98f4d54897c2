/*
 * A view model for a summary screen that shows the data gathered in earlier steps (photo, school,
 * document images and an optional service-desk appointment) and then submits the request. The
 * constructor stores those inputs and resolves the services from the container before it returns.
 * Inicializar then loads the states list, the user's registered data and the list height, in that
 * order. The forward command asks for confirmation and calls SalvarRecadastramento, which takes
 * one of two paths. With no Cartao it creates a first-copy card order before saving the
 * registration. With a Cartao it re-registers that card. Both paths read shared settings and user
 * data from GlobalResources.Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Application.ViewModel.Inicio;
using Melnoza.BrinoTra.Infra.Application.Navigation;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;


namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    /// <summary>
    /// Every property setter below works the same way: it returns early when Equals reports the new
    /// value as equal to the stored one, and otherwise stores the value and raises
    /// OnPropertyChanged with the property's own name, so bindings refresh only on real changes.
    /// </summary>
    public class ResumoViewModel : NavigationViewModel
    {
        #region Properties
        /// <summary>
        /// The three service properties are assigned only by InitializeIoC in the code shown, and
        /// all HTTP calls in this class go through them.
        /// </summary>
        protected IRecadastramentoService _recadastramentoService
        {
            get => recadastramentoService;
            set
            {
                if (Equals(recadastramentoService, value))
                {
                    return;
                }

                recadastramentoService = value;
                OnPropertyChanged(nameof(_recadastramentoService));
            }
        }

        protected IEnderecoServices _enderecoServices
        {
            get => enderecoServices;
            set
            {
                if (Equals(enderecoServices, value))
                {
                    return;
                }

                enderecoServices = value;
                OnPropertyChanged(nameof(_enderecoServices));
            }
        }

        protected IRecargaServices _recargaServices
        {
            get => recargaServices;
            set
            {
                if (Equals(recargaServices, value))
                {
                    return;
                }

                recargaServices = value;
                OnPropertyChanged(nameof(_recargaServices));
            }
        }

        /// <summary>
        /// Filled by CarregarEstados; ObterDadosUsuario searches it to pick Estado, so it must be
        /// loaded first.
        /// </summary>
        private List<EstadoDTO> Estados
        {
            get => estados;
            set
            {
                if (Equals(estados, value))
                {
                    return;
                }

                estados = value;
                OnPropertyChanged(nameof(Estados));
            }
        }

        /// <summary>
        /// A null Cartao selects the first-issue path in SalvarRecadastramento, and
        /// ObterDadosUsuario then takes its ids from GlobalResources. Only the second and third
        /// constructors set it.
        /// </summary>
        public CartaoDTO Cartao
        {
            get => cartao;
            set
            {
                if (Equals(cartao, value))
                {
                    return;
                }

                cartao = value;
                OnPropertyChanged(nameof(Cartao));
            }
        }

        /// <summary>
        /// Sent as Base64 in imagemSelf on every save path, so it must be non-null by the time the
        /// user confirms.
        /// </summary>
        public byte[] Foto
        {
            get => foto;
            set
            {
                if (Equals(foto, value))
                {
                    return;
                }

                foto = value;
                OnPropertyChanged(nameof(Foto));
            }
        }

        public OrganizacaoDTO Escola
        {
            get => escola;
            set
            {
                if (Equals(escola, value))
                {
                    return;
                }

                escola = value;
                OnPropertyChanged(nameof(Escola));
            }
        }

        public DadosUsuarioRecEstudDTO UsuarioDados
        {
            get => usuarioDados;
            set
            {
                if (Equals(usuarioDados, value))
                {
                    return;
                }

                usuarioDados = value;
                OnPropertyChanged(nameof(UsuarioDados));
            }
        }

        /// <summary>
        /// Set by CalcHeightListView to 50 per document; for example, 3 documents give 150.
        /// </summary>
        public int HeightListView
        {
            get => heightListView;
            set
            {
                if (heightListView == value)
                {
                    return;
                }

                heightListView = value;
                OnPropertyChanged(nameof(HeightListView));
            }
        }

        public ICollection<RecDocumentoDTO> ListaDocumentos
        {
            get => listaDocumentos;
            set
            {
                if (Equals(listaDocumentos, value))
                {
                    return;
                }

                listaDocumentos = value;
                OnPropertyChanged(nameof(ListaDocumentos));
            }
        }

        

        /// <summary>
        /// Set only by the third constructor; AgendamentoVisivel becomes true only when it is
        /// non-null with an id above 0.
        /// </summary>
        public PostoAtendimentoDTO PostoAtendimento
        {
            get => postoAtendimento;
            set
            {
                if (Equals(postoAtendimento, value))
                {
                    return;
                }

                postoAtendimento = value;
                OnPropertyChanged(nameof(PostoAtendimento));
            }
        }

        /// <summary>
        /// Its idAgendamento is sent as idAgendamentoRecadastramento; when it is null, 0 is sent
        /// instead.
        /// </summary>
        public PeriodoPostoAtendimentoDTO PeriodoAgendamento
        {
            get => periodoAgendamento;
            set
            {
                if (Equals(periodoAgendamento, value))
                {
                    return;
                }

                periodoAgendamento = value;
                OnPropertyChanged(nameof(PeriodoAgendamento));
            }
        }

        public bool AgendamentoVisivel
        {
            get => agendamentoVisivel;
            set
            {
                if (agendamentoVisivel == value)
                {
                    return;
                }

                agendamentoVisivel = value;
                OnPropertyChanged(nameof(AgendamentoVisivel));
            }
        }

        public bool DocumentosVisivel
        {
            get => documentosVisivel;
            set
            {
                if (documentosVisivel == value)
                {
                    return;
                }

                documentosVisivel = value;
                OnPropertyChanged(nameof(DocumentosVisivel));
            }
        }

        /// <summary>
        /// Set only by the first constructor. On the first-issue path, true creates the order as
        /// AguardarAprovacao and false as AguardarAtendimento.
        /// </summary>
        public bool StatusAguardarAprovacao
        {
            get => statusAguardarAprovacao;
            set
            {
                if (statusAguardarAprovacao == value)
                {
                    return;
                }

                statusAguardarAprovacao = value;
                OnPropertyChanged(nameof(StatusAguardarAprovacao));
            }
        }

        /// <summary>
        /// True whenever a school was passed to the constructor.
        /// </summary>
        public bool ExibirDescricoes
        {
            get => exibirDescricoes;
            set
            {
                if (exibirDescricoes == value)
                {
                    return;
                }

                exibirDescricoes = value;
                OnPropertyChanged(nameof(ExibirDescricoes));
            }
        }


        /// <summary>
        /// Looked up from Estados by the state id in UsuarioDados. It stays null when no state
        /// matches.
        /// </summary>
        public EstadoDTO Estado
        {
            get => estado;
            set
            {
                if (Equals(estado, value))
                {
                    return;
                }

                estado = value;
                OnPropertyChanged(nameof(Estado));
            }
        }

        public ICollection<CidadeDTO> Cidades
        {
            get => cidades;
            set
            {
                if (Equals(cidades, value))
                {
                    return;
                }

                cidades = value;
                OnPropertyChanged(nameof(Cidades));
            }
        }

        /// <summary>
        /// ObterDadosUsuario first sets this to a placeholder holding only the user's city id, then
        /// replaces it with the lookup result, which may be null.
        /// </summary>
        public CidadeDTO Cidade
        {
            get => cidade;
            set
            {
                if (Equals(cidade, value))
                {
                    return;
                }

                cidade = value;
                OnPropertyChanged(nameof(Cidade));
            }
        }
        #endregion


        #region Construtores
        /// <summary>
        /// Used for a new card request. Cartao stays null, so saving goes through the first-issue
        /// path, and tipoCartao must be a numeric string because it is later parsed with int.Parse.
        /// </summary>
        public ResumoViewModel(byte[] foto, OrganizacaoDTO escola, ICollection<RecDocumentoDTO> listaDocumentos,
            ParametrosRecEstudantilDTO periodoRec, string tipoCartao, bool necessitaAprovacao)
        {
            Title = "Resumo";
            Escola = escola;
            Foto = foto;
            ListaDocumentos = listaDocumentos;
            PeriodoRec = periodoRec;
            TipoCartao = tipoCartao;
            StatusAguardarAprovacao = necessitaAprovacao;

            ExibirDescricoes = escola != null;

            // Runs last; it blocks until the services are resolved, so they are available as soon
            // as the constructor returns.
            InitializeIoC();
        }

        /// <summary>
        /// Used for an existing card with no appointment; StatusAguardarAprovacao keeps its default
        /// of false.
        /// </summary>
        public ResumoViewModel(byte[] foto, OrganizacaoDTO escola, CartaoDTO cartao, ICollection<RecDocumentoDTO> listaDocumentos, ParametrosRecEstudantilDTO periodoRec)
        {
            Title = "Resumo";
            Escola = escola;
            Foto = foto;
            Cartao = cartao;
            ListaDocumentos = listaDocumentos;
            PeriodoRec = periodoRec;

            ExibirDescricoes = escola != null;

            InitializeIoC();
        }

        /// <summary>
        /// Same as the previous constructor but also takes the chosen service desk and appointment
        /// slot, which drive AgendamentoVisivel and the appointment id sent on save.
        /// </summary>
        public ResumoViewModel(ParametrosRecEstudantilDTO periodoRec, byte[] foto, OrganizacaoDTO escola, CartaoDTO cartao,
            ICollection<RecDocumentoDTO> listaDocumentos, PostoAtendimentoDTO postoAtendimento,
            PeriodoPostoAtendimentoDTO periodoAgendamento)
        {
            Title = "Resumo";
            Escola = escola;
            Foto = foto;
            Cartao = cartao;
            ListaDocumentos = listaDocumentos;
            PeriodoRec = periodoRec;

            ExibirDescricoes = escola != null;

            PostoAtendimento = postoAtendimento;
            PeriodoAgendamento = periodoAgendamento;

            InitializeIoC();
        }

        #endregion

        #region Inicializar
        /// <summary>
        /// Returns at once while busy, so repeated calls do not overlap. The order of calls
        /// matters: ObterDadosUsuario needs Estados from CarregarEstados, and CalcHeightListView
        /// needs ListaDocumentos to be non-null.
        /// </summary>
        public async Task Inicializar()
        {
            if (IsBusy)
                return;

            try
            {
                ShowLoading("Carregando...");

                Busy();
                
                await CarregarEstados();
                await ObterDadosUsuario();
                await CalcHeightListView();

                // The visibility flags are computed only after every load succeeds; if a load
                // throws, they keep their previous values.
                AgendamentoVisivel = PostoAtendimento != null && PostoAtendimento.id > 0;
                DocumentosVisivel = ListaDocumentos != null && ListaDocumentos.Count > 0;
            }
            catch (AppException ae)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ae.Message, "OK");
                });
            }
            finally
            {
                // Runs on every path through the try, so the loading indicator and busy state are
                // always cleared.
                HideLoading();
                NotBusy();
            }
        }

        #endregion


        #region IoC
        /// <summary>
        /// Resolves the navigation service and the three domain services from the Autofac container
        /// on a thread-pool task and waits for it. A resolve failure surfaces from Wait as an
        /// AggregateException in the constructor.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<INavigationService>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();
            }).Wait();
        }

        #endregion


        #region Métodos HTTP GET

        private async Task CarregarEstados()
        {
            // Passes the current location's host and its decrypted raw value; the result is copied
            // into a new list.
            var estado = await this._enderecoServices.ConsultarEstados(GlobalResources.Current.Praca.host,
                GlobalResources.Current.Praca.RawDescriptografado);

            this.Estados = new List<EstadoDTO>(estado);
        }

        /// <summary>
        /// Loads the user's registered data, then uses it to pick the state and city shown on
        /// screen. If no data comes back after both attempts, it returns and leaves Estado and
        /// Cidade unchanged.
        /// </summary>
        private async Task ObterDadosUsuario()
        {
            // The entity and user ids come from the card when there is one (its
            // AreaPermiteRecarga.EntidadeId and UsuarioId); otherwise they come from the global
            // organization id and transport user.
            var entidade = Cartao == null ? GlobalResources.Current.organizacaoId.ToString() : Cartao.AreaPermiteRecarga.EntidadeId.ToString();
            var usuarioTransporte = Cartao == null ? GlobalResources.Current.usuarioTransporte.ToString() : Cartao.UsuarioId.ToString();
            UsuarioDados = await this._recadastramentoService.getDadosCadastrais(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, usuarioTransporte, entidade);

            // When the first lookup returns nothing, or a record with an empty name, it is retried
            // with the overload that takes only UsuarioIdRecadastramento.
            if (UsuarioDados == null || string.IsNullOrEmpty(UsuarioDados.nome))
            {
                UsuarioDados = await this._recadastramentoService.getDadosCadastrais(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, GlobalResources.Current.UsuarioIdRecadastramento);
            }
            if (UsuarioDados == null)
                return;
            Estado = Estados.FirstOrDefault(e => e.id == UsuarioDados.estado);
            // This placeholder exists so that CunsultarCidadeEspecifica can read Cidade.id; the
            // method also reads Estado.id, so a state must have matched.
            Cidade = new CidadeDTO { id = UsuarioDados.cidade };

            Cidade = await CunsultarCidadeEspecifica();
        }

        #endregion


        #region Botões da Parte de Baixo
        /// <summary>
        /// The command is created on first access and cached, so bindings always get the same
        /// instance.
        /// </summary>
        private ICommand _navigateBackCommand;
        public ICommand NavigateBackCommand =>
            _navigateBackCommand ??
            (_navigateBackCommand = new Command(async () => await ExecuteNavigateBackCommand()));

        /// <summary>
        /// Replaces the detail page with the card menu; the switch is posted to the UI thread.
        /// </summary>
        public virtual async Task ExecuteNavigateBackCommand()
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                this.NavigationService.SwitchDetailPage(new MenuCartaoViewModel());
            });
        }

        private ICommand _navigateFowardCommand;
        public ICommand NavigateFowardCommand =>
            _navigateFowardCommand ??
            (_navigateFowardCommand = new Command(async () => await ExecuteNavigateFowardCommand()));

        /// <summary>
        /// Asks for confirmation and then saves. A result with an id above 0 counts as success; a
        /// null result or one with id 0 ends quietly, because SalvarRecadastramento has already
        /// shown its own warning for the order failures.
        /// </summary>
        public virtual async Task ExecuteNavigateFowardCommand()
        {
            if (IsBusy)
                return;

            try
            {
                Busy();
                bool confirm = await DisplayQuestionAsync("Atenção!",
                    "Você deseja confirmar os dados e finalizar a solicitação?");

                if (confirm)
                {
                    ShowLoading("Carregando...");
                    var saveRecapastramento = await SalvarRecadastramento();
                    if (saveRecapastramento != null && saveRecapastramento.id > 0)
                    {
                        // The success text points to a different menu depending on whether this
                        // was a new card request or a re-registration of an existing card.
                        if (Cartao == null)
                            this.DisplaySuccessAlert("Atenção!", "Solicitação enviada para análise com sucesso. Acompanhe o resultado no menu Solicitações de Cartão.");
                        else
                            this.DisplaySuccessAlert("Atenção!", "Solicitação enviada para análise com sucesso. Acompanhe o resultado no menu Recadastro de Benefício.");

                        // Clears the cached periods and registrations on the shared user object
                        // once the request has been saved.
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.Periodos = null;
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.Recadastramentos = null;

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // Navigates to the home page on the UI thread after a successful save.
                            this.NavigationService.SwitchDetailPage(new InicioViewModel());
                        });
                    }
                }

                HideLoading();
                NotBusy();
            }
            catch (AppException ae)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ae.Message, "OK");
                });
            }
            catch (Exception e)
            {
                HideLoading();
                NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", "Não foi possível salvar o recadastramento, tente novamente.", "OK");
                });
            }
            finally
            {
                HideLoading();
                NotBusy();
            }
        }

        #endregion

        #region Métodos HTTP POST
        /// <summary>
        /// Builds the request and sends it, returning the saved record or null. Null means the
        /// order step on the first-issue path failed and an alert was already shown. On both paths
        /// the documents go out as Base64 with their type ids, and the period id comes from
        /// PeriodoRec.
        /// </summary>
        private async Task<RecadastramentoSalvoDTO> SalvarRecadastramento()
        {
            try
            {
                ShowLoading("Carregando...");

                var listDocRec = new List<DocumentosCadastramentoDTO>();

                // ListaDocumentos must be non-null; entries without an image are skipped, so 4
                // documents with 1 missing image send 3.
                foreach (var item in ListaDocumentos)
                {
                    if (item.Imagem != null)
                    {
                        var docRec = new DocumentosCadastramentoDTO
                        {
                            documentTypeId = item.tdpId,
                            imagem = Convert.ToBase64String(item.Imagem)
                        };

                        listDocRec.Add(docRec);
                    }
                }

                SalvarRecadastramentoDTO param;
                  
                // First-issue path: create a first-copy card order, then save a registration
                // linked to that order's item.
                if (Cartao == null)
                {
                    ShowLoading("Criando o pedido...");

                    Busy();

                    string ipeId = null;
                    var orgId = 0;

                    StatusPedidoEnum statusPedId = this.StatusAguardarAprovacao ? StatusPedidoEnum.AguardarAprovacao : StatusPedidoEnum.AguardarAtendimento;

                    try
                    {

                        // The organization is the chosen school when one was given, otherwise the
                        // global organization id; the same value is used for the order and for the
                        // registration.
                        orgId = Escola != null ? Escola.id : GlobalResources.Current.organizacaoId;

                        // TipoCartao and the user id must parse as integers. The zeros and the
                        // null are passed to the order call exactly as written here.
                        var pedido = await this._recargaServices.SolicitarPrimeiraVia(GlobalResources.Current.Usuario.funcionalidade.recarga.host,
                            GlobalResources.Current.Praca.RawDescriptografado, GlobalResources.Current.usuarioTransporte,
                            int.Parse(GlobalResources.Current.Usuario.usuarioId), orgId,
                            int.Parse(TipoCartao), 0, 0, 0, TipoPedidoEnum.PrimeriaViaCartao, null, statusPedId);

                        // A null pedidos list means no order was created: the service's message is
                        // shown and null is returned, so the caller shows no success message.
                        if (pedido.pedidos == null)
                        {
                            HideLoading();
                            NotBusy();
                            DisplayWarningAlert("Atenção!", pedido.mensagem + ". Entre em contato com o posto de atendimento.");
                            return null;
                        }

                        // The item id of the first order is kept as a string and later converted
                        // with long.Parse into itemPedido.
                        ipeId = pedido.pedidos.FirstOrDefault().itens.ToString();
                    }
                    catch (Exception e)
                    {
                        HideLoading();
                        NotBusy();
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await this.DisplayAlertAsync("Atenção!", "Não foi possível salvar o criar o pedido de cartão, tente novamente.", "OK");
                        });
                        return null;
                    }

                    // The first-issue path sends a SalvarCadastramentoDTO, a different type from
                    // the SalvarRecadastramentoDTO used for existing cards.
                    var paramCadastramento = new SalvarCadastramentoDTO
                    {
                        idUsuario = GlobalResources.Current.usuarioTransporte,
                        idPeriodo = PeriodoRec.id,
                        itemPedido = long.Parse(ipeId),
                        idOrganizacao = orgId,
                        idAgendamentoRecadastramento = (PeriodoAgendamento != null) ? PeriodoAgendamento.idAgendamento : 0,
                        imagemSelf = Convert.ToBase64String(Foto),
                        documentosRecadastramento = listDocRec
                    };

                    ShowLoading("Fazendo o upload dos documentos...");

                    var registro =
                        await _recadastramentoService.SalvarRecadastramento(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, paramCadastramento);

                    
                    return registro;
                }

                // Existing-card path: looks up the card's type in the user's re-registration card
                // types. If that type lets the user select an organization, Escola must be set;
                // otherwise the organization is the entity of the first user card of the same
                // type.
                if (GlobalResources.Current.Usuario.funcionalidade.recadastramento.tiposCartao.FirstOrDefault(tc => tc.id == Cartao.AreaPermiteRecarga.TipoCartaoId).selecionaOrg)
                {
                    param = new SalvarRecadastramentoDTO
                    {
                        idUsuario = int.Parse(Cartao.UsuarioId),
                        numeroSerieCartao = Cartao.NumeroSerieCartao,
                        idPeriodo = PeriodoRec.id,
                        idOrganizacao = Escola.id,
                        idAgendamentoRecadastramento = (PeriodoAgendamento != null) ? PeriodoAgendamento.idAgendamento : 0,
                        imagemSelf = Convert.ToBase64String(Foto),
                        documentosRecadastramento = listDocRec
                    };
                }

                else
                {
                    var ent = GlobalResources.Current.CartoesUsuario.FirstOrDefault(tc => tc.AreaPermiteRecarga.TipoCartaoId == Cartao.AreaPermiteRecarga.TipoCartaoId).AreaPermiteRecarga.EntidadeId;

                    param = new SalvarRecadastramentoDTO
                    {
                        idUsuario = int.Parse(Cartao.UsuarioId),
                        numeroSerieCartao = Cartao.NumeroSerieCartao,
                        idPeriodo = PeriodoRec.id,
                        idOrganizacao = ent,
                        idAgendamentoRecadastramento = (PeriodoAgendamento != null) ? PeriodoAgendamento.idAgendamento : 0,
                        imagemSelf = Convert.ToBase64String(Foto),
                        documentosRecadastramento = listDocRec
                    };
                }


                ShowLoading("Fazendo o upload dos documentos...");

                var registro2 =
                    await _recadastramentoService.SalvarRecadastramento(GlobalResources.Current.ParametrosCas.CasUsername, GlobalResources.Current.ParametrosCas.CasPassword, GlobalResources.Current.ParametrosCas.CasUrl, GlobalResources.Current.ParametrosCas.CasDatabase, GlobalResources.Current.Usuario.funcionalidade.recadastramento.host, param);

                return registro2;
            }
            catch (Exception e)
            {
                throw e;
            }
        }
        #endregion

        #region Métodos
        /// <summary>
        /// Does its work synchronously; it awaits a completed task only to keep the async signature
        /// that Inicializar awaits.
        /// </summary>
        private async Task CalcHeightListView()
        {
            HeightListView = ListaDocumentos.Count() * 50;  //50 por item
            await Task.FromResult(0);
        }
        #endregion

        /// <summary>
        /// Queries cities by the selected state's id and the placeholder city id, and returns the
        /// first match, or null when none is found.
        /// </summary>
        private async Task<CidadeDTO> CunsultarCidadeEspecifica()
        {
            var enderecoEspecifico = await this._enderecoServices.ConsultarCidades(GlobalResources.Current.Praca.host, GlobalResources.Current.Praca.RawDescriptografado, Estado.id, Cidade.id.ToString());

            return enderecoEspecifico.FirstOrDefault();
        }

        /// <summary>
        /// A numeric string set only by the first constructor and parsed with int.Parse when the
        /// card order is created.
        /// </summary>
        public string TipoCartao;
        /// <summary>
        /// Its id is sent as idPeriodo on every save path, so it must be non-null when saving.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;
        private IRecadastramentoService recadastramentoService;
        private IEnderecoServices enderecoServices;
        private IRecargaServices recargaServices;
        private List<EstadoDTO> estados;
        private CartaoDTO cartao;
        private byte[] foto;
        private OrganizacaoDTO escola;
        private DadosUsuarioRecEstudDTO usuarioDados;
        private int heightListView;
        private ICollection<RecDocumentoDTO> listaDocumentos;
        private PostoAtendimentoDTO postoAtendimento;
        private PeriodoPostoAtendimentoDTO periodoAgendamento;
        private bool agendamentoVisivel;
        private bool documentosVisivel;
        private bool statusAguardarAprovacao;
        private bool exibirDescricoes;
        private EstadoDTO estado;
        private ICollection<CidadeDTO> cidades;
        private CidadeDTO cidade;
    }
}
