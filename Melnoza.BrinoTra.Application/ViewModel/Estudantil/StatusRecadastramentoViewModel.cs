/*
 * Backs a status screen for a student re-registration request. One of three constructors receives
 * the request plus either the user's cards and a period or a selected organization and card type,
 * and resolves its services from the IoC container before returning. Inicializar then runs the
 * loads in a fixed order: period (only for the cardless path), school, appointment, user data with
 * state and city, and finally the status flags. Each load calls the re-registration or address
 * service with credentials and hosts read from GlobalResources.Current. Results go into bindable
 * properties that raise OnPropertyChanged so the view refreshes. Three commands close the popup
 * and then open the registration-data screen or the card-selection screen, or just close it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Autofac;
using Melnoza.BrinoTra.Application.IoC;
using Melnoza.BrinoTra.Application.Resources;
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Data.Web.Rest;
using Melnoza.BrinoTra.Infra.Business.Interfaces.Domain;
using Melnoza.BrinoTra.Infra.Library.ExtendedException;
using Melnoza.BrinoTra.Infra.Navigation.ViewModel;
using Xamarin.Forms;

namespace Melnoza.BrinoTra.Application.ViewModel.Estudantil
{
    public class StatusRecadastramentoViewModel : NavigationViewModel
    {
        #region Propriedades   

        /// <summary>
        /// Like every property below, the setter compares the new value with the backing field and
        /// raises OnPropertyChanged only on a real change; this one notifies under its own
        /// lowercase name and stores into _RecadastramentoService.
        /// </summary>
        protected IRecadastramentoService _recadastramentoService
        {
            get => _RecadastramentoService;
            set
            {
                if (Equals(_RecadastramentoService, value))
                    return;
                _RecadastramentoService = value;
                OnPropertyChanged("_recadastramentoService");
            }
        }

        protected IEnderecoServices _enderecoServices
        {
            get => _EnderecoServices;
            set
            {
                if (Equals(_EnderecoServices, value))
                    return;
                _EnderecoServices = value;
                OnPropertyChanged("_enderecoServices");
            }
        }

        protected IRecargaServices _recargaServices;
        private ICartaoServices _cartaoServices;
        private IRecadastramentoRestService _recadastramentoRestService;


        /// <summary>
        /// Filled by CarregarPostosAtendimento as an ObservableCollection; its first entry supplies
        /// the address shown in enderecoOrganizacao.
        /// </summary>
        public ICollection<PostoAtendimentoDTO> ListaPostoAtendimento
        {
            get => _ListaPostoAtendimento;
            set
            {
                if (Equals(_ListaPostoAtendimento, value))
                    return;
                _ListaPostoAtendimento = value;
                OnPropertyChanged("ListaPostoAtendimento");
            }
        }

        public bool PermiteRecadastramentoEstudantil
        {
            get => _permiteRecadastramentoEstudantil;
            set
            {
                if (_permiteRecadastramentoEstudantil == value)
                    return;

                _permiteRecadastramentoEstudantil = value;
                OnPropertyChanged("PermiteRecadastramentoEstudantil");
            }
        }

        public DadosUsuarioRecEstudDTO UsuarioDados
        {
            get => _UsuarioDados;
            set
            {
                if (Equals(_UsuarioDados, value))
                    return;
                _UsuarioDados = value;
                OnPropertyChanged("UsuarioDados");
            }
        }

        /// <summary>
        /// Source for every load: its cartao serial picks Cartao, organizacao.id drives the school
        /// and user queries, agendaRecad the appointment query and statusRecad the visibility
        /// flags.
        /// </summary>
        public GetRecadastramentoDTO Recadastramento
        {
            get => _Recadastramento;
            set
            {
                if (Equals(_Recadastramento, value))
                    return;
                _Recadastramento = value;
                OnPropertyChanged("Recadastramento");
            }
        }

        /// <summary>
        /// Looked up by serial number among GlobalResources.Current.CartoesUsuario; a null value
        /// marks the cardless path taken by Inicializar and ExecuteRecadastroEstudantilCommand.
        /// </summary>
        public CartaoDTO Cartao
        {
            get => _Cartao;
            set
            {
                if (Equals(_Cartao, value))
                    return;
                _Cartao = value;
                OnPropertyChanged("Cartao");
            }
        }

        /// <summary>
        /// Holds the Description of the StatusRecadastramentoEnum entry matching
        /// Recadastramento.statusRecad, set in ObterDadosRecadastramento.
        /// </summary>
        public string StatusRecadastramento
        {
            get => _StatusRecadastramento;
            set
            {
                if (string.Equals(_StatusRecadastramento, value, StringComparison.Ordinal))
                    return;
                _StatusRecadastramento = value;
                OnPropertyChanged("StatusRecadastramento");
            }
        }

        public AgendamentoRecadastramentoDTO Agendamento
        {
            get => _Agendamento;
            set
            {
                if (Equals(_Agendamento, value))
                    return;
                _Agendamento = value;
                OnPropertyChanged("Agendamento");
            }
        }

        public OrganizacaoDTO Escola
        {
            get => _Escola;
            set
            {
                if (Equals(_Escola, value))
                    return;
                _Escola = value;
                OnPropertyChanged("Escola");
            }
        }

        public ObservableCollection<EstadoDTO> Estados
        {
            get => _Estados;
            set
            {
                if (Equals(_Estados, value))
                    return;
                _Estados = value;
                OnPropertyChanged("Estados");
            }
        }

        /// <summary>
        /// Chosen from the ConsultarEstados result by UsuarioDados.estado; it must be set before
        /// CunsultarCidade runs, because that method passes Estado.id.
        /// </summary>
        public EstadoDTO Estado
        {
            get => _Estado;
            set
            {
                if (Equals(_Estado, value))
                    return;
                _Estado = value;
                OnPropertyChanged("Estado");
            }
        }

        public ObservableCollection<CidadeDTO> Cidades
        {
            get => _Cidades;
            set
            {
                if (Equals(_Cidades, value))
                    return;
                _Cidades = value;
                OnPropertyChanged("Cidades");
            }
        }

        /// <summary>
        /// First set to a placeholder that carries only the id, then replaced by the full record
        /// from CunsultarCidade.
        /// </summary>
        public CidadeDTO Cidade
        {
            get => _Cidade;
            set
            {
                if (Equals(_Cidade, value))
                    return;
                _Cidade = value;
                OnPropertyChanged("Cidade");
            }
        }

        /// <summary>
        /// Set only by the third constructor and forwarded to DadosCadastraisViewModel on the
        /// cardless path.
        /// </summary>
        public bool StatusAprovacao
        {
            get => _statusAprovacao;
            set
            {
                if (_statusAprovacao == value)
                    return;

                _statusAprovacao = value;
                OnPropertyChanged("StatusAprovacao");
            }
        }

        /// <summary>
        /// Starts false in every constructor and becomes true only when the loaded appointment has
        /// an organization with an id above zero.
        /// </summary>
        public bool AgendamentoVisivel
        {
            get => _agendamentoVisivel;
            set
            {
                if (_agendamentoVisivel == value)
                    return;

                _agendamentoVisivel = value;
                OnPropertyChanged("AgendamentoVisivel");
            }
        }

        /// <summary>
        /// True only for statuses other than APROVADO and EM_ANALISE.
        /// </summary>
        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                    return;

                _isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public bool PossuiCartao
        {
            get => _PossuiCartao;
            set
            {
                if (_PossuiCartao == value)
                    return;

                _PossuiCartao = value;
                OnPropertyChanged("PossuiCartao");
            }
        }

        /// <summary>
        /// Display label built as "Cartão: " plus the serial; set only when a matching card was
        /// found.
        /// </summary>
        public string cartaoDescricao
        {
            get => _cartaoDescricao;
            set
            {
                if (string.Equals(_cartaoDescricao, value, StringComparison.Ordinal))
                    return;
                _cartaoDescricao = value;
                OnPropertyChanged("cartaoDescricao");
            }
        }

        /// <summary>
        /// Display label with the card type description; not the same as TipoCartao, which differs
        /// only in case.
        /// </summary>
        public string tipoCartao
        {
            get => _tipoCartao;
            set
            {
                if (string.Equals(_tipoCartao, value, StringComparison.Ordinal))
                    return;
                _tipoCartao = value;
                OnPropertyChanged("tipoCartao");
            }
        }

        /// <summary>
        /// Holds the card type id as a string, set by the third constructor; carregarPeriodo sends
        /// it as the query filter, and a non-null value with no Cartao triggers that load.
        /// </summary>
        public String TipoCartao
        {
            get => _TipoCartao;
            set
            {
                if (string.Equals(_TipoCartao, value, StringComparison.Ordinal))
                    return;
                _TipoCartao = value;
                OnPropertyChanged("TipoCartao");
            }
        }

        public string enderecoOrganizacao
        {
            get => _enderecoOrganizacao;
            set
            {
                if (string.Equals(_enderecoOrganizacao, value, StringComparison.Ordinal))
                    return;
                _enderecoOrganizacao = value;
                OnPropertyChanged("enderecoOrganizacao");
            }
        }        

        /// <summary>
        /// True only when the status is neither APROVADO nor EM_ANALISE and listCartoes holds more
        /// than one card.
        /// </summary>
        public bool exibirOpcaoAlteraCartao
        {
            get => _exibirOpcaoAlteraCartao;
            set
            {
                if (_exibirOpcaoAlteraCartao == value)
                    return;

                _exibirOpcaoAlteraCartao = value;
                OnPropertyChanged("exibirOpcaoAlteraCartao");
            }
        }

        public List<CartaoDTO> listCartoes
        {
            get => _listCartoes;
            set
            {
                if (Equals(_listCartoes, value))
                    return;
                _listCartoes = value;
                OnPropertyChanged("listCartoes");
            }
        }
        
        #endregion Propriedades     

        #region Construtores      

        /// <summary>
        /// Takes the period directly. When the request carries a card serial, this constructor
        /// finds the card, builds the labels and stores cards and period; PeriodoRec is assigned
        /// only in that branch. Otherwise the screen is titled for a new registration and Cartao
        /// stays null.
        /// </summary>
        public StatusRecadastramentoViewModel(GetRecadastramentoDTO recadastramento, List<CartaoDTO> cartoes, ParametrosRecEstudantilDTO periodo)
        {
            InitializeIoC();
            Recadastramento = recadastramento;
            AgendamentoVisivel = false;

            if (recadastramento.cartao != null && recadastramento.cartao.cardSerialNumber != null)
            {
                this.Title = "Recadastramento Estudantil";
                PossuiCartao = true;
                Cartao = GlobalResources.Current.CartoesUsuario.FirstOrDefault(c => c.NumeroSerieCartao == Recadastramento.cartao.cardSerialNumber);
                cartaoDescricao = "Cartão: " + Cartao.NumeroSerieCartao;
                tipoCartao = "Tipo: " + Cartao.AreaPermiteRecarga.TipoCartaoDesc;
                listCartoes = cartoes;
                PeriodoRec = periodo;
            }
            else
            {
                this.Title = "Cadastramento";
            }
        }

        /// <summary>
        /// Same flow as the first constructor, but the period argument is not stored. If no user
        /// card matches the serial, it queues a popup close and an alert on the main thread instead
        /// of building the labels.
        /// </summary>
        public StatusRecadastramentoViewModel(GetRecadastramentoDTO recadastramento, List<CartaoDTO> cartoes, PeriodoRecadastramento periodo)
        {
            InitializeIoC();
            Recadastramento = recadastramento;
            AgendamentoVisivel = false;

            if (recadastramento.cartao != null && recadastramento.cartao.cardSerialNumber != null)
            {
                this.Title = "Recadastramento Estudantil";
                PossuiCartao = true;
                Cartao = GlobalResources.Current.CartoesUsuario.FirstOrDefault(c => c.NumeroSerieCartao == Recadastramento.cartao.cardSerialNumber);

                // A null here means the request's card serial is not among the cards held in
                // GlobalResources.Current.CartoesUsuario.
                if (Cartao == null)
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await this.NavigationService.PopPopupAsync();
                        await this.DisplayAlertAsync("Atenção!", "Houve um problema ao associar a solicitação de recadastramento com o CPF autenticado. Entre em contato pelo fale conosco para saber mais.", "OK");
                    });                    
                }
                else
                {
                    cartaoDescricao = "Cartão: " + Cartao.NumeroSerieCartao;
                    tipoCartao = "Tipo: " + Cartao.AreaPermiteRecarga.TipoCartaoDesc;
                    listCartoes = cartoes;
                }
            }
            else
            {
                this.Title = "Cadastramento";
            }
        }

        /// <summary>
        /// Cardless path: no card lookup happens, so Cartao stays null, and the non-null TipoCartao
        /// makes Inicializar load the period for this card type.
        /// </summary>
        public StatusRecadastramentoViewModel(GetRecadastramentoDTO recadastramento, int selecionaOrg, int tipId, bool StatusAguardarAprovacao)
        {
            InitializeIoC();
            Recadastramento = recadastramento;
            AgendamentoVisivel = false;
            TipoCartao = tipId.ToString();
            SelecionaOrg = selecionaOrg;
            StatusAprovacao = StatusAguardarAprovacao;
            this.Title = "Cadastramento";
        }

        #endregion Construtores     

        #region Metodos Publicos   

        /// <summary>
        /// Fetches the periods for TipoCartao, lets the service keep those valid on the current
        /// date, and stores the first one, or null when none match. Its finally clears the loading
        /// and busy state, also when called from Inicializar, before the remaining loads run.
        /// </summary>
        public async Task carregarPeriodo()
        {
            try
            {
                var parametros = await _recadastramentoService.getPeriodosPorTipoCartao(
                  GlobalResources.Current.ParametrosCas.CasUsername,
                  GlobalResources.Current.ParametrosCas.CasPassword,                
                  GlobalResources.Current.ParametrosCas.CasUrl,
                  GlobalResources.Current.ParametrosCas.CasDatabase,
                  GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                  TipoCartao
                );
                // If this returns no entries, FirstOrDefault leaves PeriodoRec null.
                var parametroNaDataAtual = _recadastramentoService.ObterPeriodoRecadastramentoEstudantilNaDataAtual(parametros);

                PeriodoRec = parametroNaDataAtual.FirstOrDefault();
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, 
                        "OK");
                });
            }
            finally
            {
                this.HideLoading();
                this.NotBusy();
            }
        }

        #endregion Metodos Publicos    

        #region Metodos Privados   

        /// <summary>
        /// Resolves the navigation and domain services on a thread-pool task and blocks with Wait
        /// until it finishes, so the services are set before the constructor goes on; the two
        /// service properties raise change notifications as they are assigned.
        /// </summary>
        private void InitializeIoC()
        {
            Task.Run(() =>
            {
                NavigationService = IoCContainer.Container.Resolve<Infra.Application.Navigation.INavigationService>();
                _recadastramentoService = IoCContainer.Container.Resolve<IRecadastramentoService>();
                _enderecoServices = IoCContainer.Container.Resolve<IEnderecoServices>();
                _recargaServices = IoCContainer.Container.Resolve<IRecargaServices>();                
            }).Wait();
        }

        /// <summary>
        /// The period load comes first because ObterDadosRecadastramento may call
        /// CarregarPostosAtendimento, which reads PeriodoRec. Only AppException is turned into an
        /// alert; other exceptions propagate to the caller after the finally block clears the
        /// loading state.
        /// </summary>
        public async Task Inicializar()
        {
            try
            {
                this.ShowLoading("Carregando...");
                this.Busy();
                // Only the cardless path from the third constructor has a card type and no Cartao;
                // the card paths either received a period in the constructor or use Cartao.Periodo
                // later.
                if (Cartao == null && TipoCartao != null)
                {
                    await carregarPeriodo();
                }

                await CarregarEscola();

                await CarregarAgendamento();

                await ObterDadosUsuario();

                await ObterDadosRecadastramento();

                this.HideLoading();
                this.NotBusy();
            }
            catch (AppException ex)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message, 
                        "OK");
                });
            }
            finally
            {
                this.HideLoading();
                this.NotBusy();
            }
        }

        /// <summary>
        /// First asks for the user's data scoped to the request's organization id. If that yields
        /// null or an empty name, it repeats the call without the organization. It then loads the
        /// state list and resolves the state and city from the returned ids.
        /// </summary>
        private async Task ObterDadosUsuario()
        {
            try
            {
                UsuarioDados = await _recadastramentoService.getDadosCadastrais(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    GlobalResources.Current.UsuarioIdRecadastramento,
                    Recadastramento.organizacao.id.ToString()
                );

                if (UsuarioDados == null || string.IsNullOrEmpty(UsuarioDados.nome))
                {
                    UsuarioDados = await _recadastramentoService.getDadosCadastrais(
                        GlobalResources.Current.ParametrosCas.CasUsername,
                        GlobalResources.Current.ParametrosCas.CasPassword,
                        GlobalResources.Current.ParametrosCas.CasUrl,
                        GlobalResources.Current.ParametrosCas.CasDatabase,
                        GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                        GlobalResources.Current.UsuarioIdRecadastramento
                    );
                }

                var EstadoUsuario = await _enderecoServices.ConsultarEstados(
                    GlobalResources.Current.Praca.host, 
                    GlobalResources.Current.Praca.RawDescriptografado);

                // Estado becomes null when no state id matches.
                Estado = EstadoUsuario.FirstOrDefault(e => e.id == UsuarioDados.estado);
                // The placeholder exists so CunsultarCidade can read Cidade.id.
                Cidade = new CidadeDTO { id = UsuarioDados.cidade };
                Cidade = await CunsultarCidade();
            }
            catch (Exception ex)
            {
                // Rethrown so an AppException reaches the alert handler in Inicializar.
                throw ex;
            }
        }

        

        /// <summary>
        /// Queries cities by state id and the city id as a string and returns the first result, or
        /// null when the list is empty.
        /// </summary>
        private async Task<CidadeDTO> CunsultarCidade()
        {
            try
            {   
                return  (await _enderecoServices.ConsultarCidades(
                    GlobalResources.Current.Praca.host, 
                    GlobalResources.Current.Praca.RawDescriptografado, 
                    Estado.id,
                    Cidade.id.ToString()))
                    .FirstOrDefault();
            }
            catch (Exception ex)
            {                
                throw ex;
            }
        }
        
        /// <summary>
        /// Runs only when the request references an appointment; otherwise Agendamento and
        /// AgendamentoVisivel keep their earlier values, which is false for the flag.
        /// </summary>
        private async Task CarregarAgendamento()
        {
            try
            {
                if (Recadastramento.agendaRecad != null)
                {
                    Agendamento = await _recadastramentoService.ConsultarAgendamento(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    Recadastramento.agendaRecad.id
                );

                    AgendamentoVisivel = (Agendamento != null && Agendamento.organizacao != null && Agendamento.organizacao.id > 0);
                }

                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Loads the school record for the request's organization id into Escola.
        /// </summary>
        private async Task CarregarEscola()
        {
            try
            {
                    Escola = await _recadastramentoService.ConsultarOrganizacao(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    Recadastramento.organizacao.id
                );
                
             
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Example: statusRecad "APROVADO" hides the edit area and the card option, shows the
        /// address and loads service posts for it. "EM_ANALISE" hides both without loading an
        /// address. Any other status shows the edit area; the card option then appears with two
        /// cards in listCartoes but not with one card or a null list.
        /// </summary>
        private async Task ObterDadosRecadastramento()
        {
            try
            {
                StatusRecadastramento = StatusRecadastramentoEnum.Get(Recadastramento.statusRecad).Description;
                if (Recadastramento.statusRecad == "APROVADO" || Recadastramento.statusRecad == "EM_ANALISE")
                {
                    IsVisible = false;
                    exibirOpcaoAlteraCartao = false;

                    if (Recadastramento.statusRecad == "APROVADO")
                    {
                        exibirEndereco = true;
                        // CarregarPostosAtendimento reads PeriodoRec.id, so the period must
                        // already come from the first constructor or carregarPeriodo.
                        await CarregarPostosAtendimento();
                        enderecoOrganizacao = "Posto de atendimento: " + ListaPostoAtendimento.FirstOrDefault().EnderecoCompleto;
                    }

                }
                else
                {
                    if(listCartoes != null && listCartoes.Count() > 1)
                        exibirOpcaoAlteraCartao = true;
                    else
                        exibirOpcaoAlteraCartao = false;

                    IsVisible = true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Loads the service posts for the current period and wraps them in an ObservableCollection
        /// for binding.
        /// </summary>
        private async Task CarregarPostosAtendimento()
        {
            try
            {
                var postos = await _recadastramentoService.ConsultarPostosAtendimento(
                    GlobalResources.Current.ParametrosCas.CasUsername,
                    GlobalResources.Current.ParametrosCas.CasPassword,
                    GlobalResources.Current.ParametrosCas.CasUrl,
                    GlobalResources.Current.ParametrosCas.CasDatabase,
                    GlobalResources.Current.Usuario.funcionalidade.recadastramento.host,
                    PeriodoRec.id
                );

                ListaPostoAtendimento = new ObservableCollection<PostoAtendimentoDTO>(postos);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        #endregion Metodos Privados

        #region Commands   

        /// <summary>
        /// Organization selection from the third constructor, passed on to
        /// DadosCadastraisViewModel.
        /// </summary>
        public int SelecionaOrg;
        private bool _exibirEndereco;
        public bool exibirEndereco
        {
            get => _exibirEndereco;
            set
            {
                if (_exibirEndereco == value)
                    return;

                _exibirEndereco = value;
                OnPropertyChanged("exibirEndereco");
            }
        }
        private bool _exibirOpcaoAlteraCartao;
        public bool alterarCartao = false;
        /// <summary>
        /// Set by the first constructor or carregarPeriodo; read by CarregarPostosAtendimento and
        /// handed to DadosCadastraisViewModel on the cardless path.
        /// </summary>
        private ParametrosRecEstudantilDTO PeriodoRec;


        #region RecadastroEstudantilCommand   
        private List<CartaoDTO> _listCartoes;
        ICommand _recadastroEstudantilCommand;
        /// <summary>
        /// The command is created on first access and cached, so bindings always receive the same
        /// instance.
        /// </summary>
        public ICommand RecadastroEstudantilCommand
        {
            get { return _recadastroEstudantilCommand ?? (_recadastroEstudantilCommand = new Xamarin.Forms.Command(async () => await ExecuteRecadastroEstudantilCommand())); }
        }

        /// <summary>
        /// Both branches queue a popup close and a push on the main thread. Without a card, it
        /// passes a null card with PeriodoRec, SelecionaOrg, TipoCartao and StatusAprovacao; with a
        /// card, it passes Cartao and Cartao.Periodo. BeginInvokeOnMainThread only queues the work,
        /// so the loading indicator is hidden again before navigation runs.
        /// </summary>
        public virtual async Task ExecuteRecadastroEstudantilCommand()
        {
            try
            {
                if (Cartao == null)
                {
                    Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PopPopupAsync());
                    this.ShowLoading("Carregando...");
                    this.Busy();
                    Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PushAsync(new DadosCadastraisViewModel(null, PeriodoRec, SelecionaOrg, TipoCartao, StatusAprovacao)));
                    this.HideLoading();
                    this.NotBusy();
                }
                else
                {
                    Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PopPopupAsync());
                    this.ShowLoading("Carregando...");
                    this.Busy();

                    Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PushAsync(new DadosCadastraisViewModel(Cartao, Cartao.Periodo)));

                    this.HideLoading();
                    this.NotBusy();
                }

                this.HideLoading();
                this.NotBusy();
            }
            catch (AppException ex)
            {
                this.HideLoading();
                this.NotBusy();
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await this.DisplayAlertAsync("Atenção!", ex.Message,
                        "OK");
                });
            }
        }
        #endregion RecadastroEstudantilCommand



        #region CancelarCommand   

        ICommand _cancelarCommand;
        public ICommand CancelarCommand
        {
            get { return _cancelarCommand ?? (_cancelarCommand = new Xamarin.Forms.Command(async () => await ExecuteCancelarCommand())); }
        }

        /// <summary>
        /// Only closes the popup; no state is changed.
        /// </summary>
        public virtual async Task ExecuteCancelarCommand()
        {
            Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PopPopupAsync());
        }
        #endregion CancelarCommand   

        #region AlterarCartaoCommand   

        ICommand _alterarCartaoCommand;
        public ICommand AlterarCartaoCommand
        {
            get { return _alterarCartaoCommand ?? (_alterarCartaoCommand = new Xamarin.Forms.Command(async () => await ExecuteAlterarCartaoCommand())); }
        }

        /// <summary>
        /// Closes the popup and opens card selection with listCartoes. The two actions are queued
        /// separately, so the push is not chained to the end of the pop.
        /// </summary>
        public virtual async Task ExecuteAlterarCartaoCommand()
        {
            Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PopPopupAsync());
            Device.BeginInvokeOnMainThread(async () => await this.NavigationService.PushAsync(new SelecionarCartaoViewModel(listCartoes)));
        }
        #endregion AlterarCartaoCommand   

        #endregion Commands    

        #region Propriedades Internas    

        private IRecadastramentoService _RecadastramentoService;

        private IEnderecoServices _EnderecoServices;

        private ICollection<PostoAtendimentoDTO> _ListaPostoAtendimento;

        private DadosUsuarioRecEstudDTO _UsuarioDados;

        private GetRecadastramentoDTO _Recadastramento;

        private CartaoDTO _Cartao;

        private string _StatusRecadastramento;

        private AgendamentoRecadastramentoDTO _Agendamento;

        private OrganizacaoDTO _Escola;

        private ObservableCollection<EstadoDTO> _Estados;

        private EstadoDTO _Estado;

        private ObservableCollection<CidadeDTO> _Cidades;

        private CidadeDTO _Cidade;

        private bool _statusAprovacao = false;

        private bool _agendamentoVisivel;

        private bool _isVisible = false;

        private bool _PossuiCartao = false;

        private string _cartaoDescricao;

        /// <summary>
        /// Backs the display label tipoCartao; _TipoCartao below backs the card type id.
        /// </summary>
        private string _tipoCartao;

        private String _TipoCartao;

        private string _enderecoOrganizacao;

        private bool _permiteRecadastramentoEstudantil=false;

        #endregion Propriedades Internas    
    }
}
