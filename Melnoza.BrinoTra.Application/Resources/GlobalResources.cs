/*
 * Holds app-wide state in one shared, bindable instance: the API address, parameter sets, session
 * and user data, card templates, the selected praca and NFC card data. Each setter ignores a value
 * equal to the current one and otherwise stores it and raises PropertyChanged through the single
 * OnPropertyChanged path, so bound views refresh only on real changes.
 * LoginServices.CachearUsuario fills the user and template properties here after login. Two plain
 * events report HCE ticket outcomes, and listeners are notified through the InvokeHCETicket
 * methods.
 */
using Melnoza.BrinoTra.Infra.Business.Entities;
using Melnoza.BrinoTra.Infra.Business.Entities.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Melnoza.BrinoTra.Application.Resources
{
    public class GlobalResources : INotifyPropertyChanged
    {
        /// <summary>
        /// Every caller reads and writes through this one static instance. Handlers attach to the
        /// object itself, so assigning a new instance to Current leaves existing subscribers on the
        /// old one.
        /// </summary>
        public static GlobalResources Current = new GlobalResources();

        public readonly string ChaveCripto = "<CRYPTO_KEY_PLACEHOLDER>";
        public readonly string ChaveLogin = "<LOGIN_KEY_PLACEHOLDER>";

        private string _appVersion;
        public string AppVersion
        {
            get => _appVersion;
            set
            {
                // The ordinal comparison is exact and case-sensitive. "1.0" to "1.0" raises
                // nothing, null to null raises nothing, and "V1" to "v1" counts as a change.
                if (string.Equals(_appVersion, value, StringComparison.Ordinal))
                {
                    return;
                }

                _appVersion = value;
                OnPropertyChanged(nameof(AppVersion));
            }
        }

        private string _urlEstudantil = "https://203.0.113.90:8843/recadastramento/api";
        public string UrlEstudantil
        {
            get => _urlEstudantil;
            set
            {
                // The same ordinal rule applies as for AppVersion. Setting the URL to its current
                // text is a no-op, so listeners are not told to reconnect.
                if (string.Equals(_urlEstudantil, value, StringComparison.Ordinal))
                {
                    return;
                }

                _urlEstudantil = value;
                OnPropertyChanged(nameof(UrlEstudantil));
            }
        }

        //Cas Parametros
        private ParametrosCasDTO _parametrosCas;
        public ParametrosCasDTO ParametrosCas
        {
            get { return _parametrosCas; }
            set
            {
                // The static object.Equals returns true for the same reference or for both null.
                // Otherwise it defers to the DTO's own Equals, so a different instance raises the
                // event unless that type defines equality by content.
                if (Equals(_parametrosCas, value))
                    return;

                _parametrosCas = value;
                OnPropertyChanged(nameof(ParametrosCas));
            }
        }

        //Barcas Parametros
        private IEnumerable<ParametrosDTO> _parametrosBarcas;
        public IEnumerable<ParametrosDTO> ParametrosBarcas
        {
            get { return _parametrosBarcas; }
            set
            {
                // Reassigning the same collection instance is a no-op because object.Equals first
                // checks reference identity. Changes made to the collection in place are therefore
                // never reported; assign a new instance to notify.
                if (Equals(_parametrosBarcas, value))
                    return;

                _parametrosBarcas = value;
                OnPropertyChanged(nameof(ParametrosBarcas));
            }
        }

        //Estudantil Parametros
        private ICollection<ParametrosRecEstudantilDTO> _parametrosRecEstudantil;
        public ICollection<ParametrosRecEstudantilDTO> ParametrosRecEstudantil
        {
            get { return _parametrosRecEstudantil; }
            set
            {
                // The same reference rule as ParametrosBarcas applies. Adding items to the
                // existing ICollection raises no PropertyChanged.
                if (Equals(_parametrosRecEstudantil, value))
                    return;

                _parametrosRecEstudantil = value;
                OnPropertyChanged(nameof(ParametrosRecEstudantil));
            }
        }

        private bool _possuiRecarga;
        public bool PossuiRecarga
        {
            get => _possuiRecarga;
            set
            {
                // A plain value comparison: setting true twice raises one event, not two.
                if (_possuiRecarga == value)
                {
                    return;
                }

                _possuiRecarga = value;
                OnPropertyChanged(nameof(PossuiRecarga));
            }
        }

        private bool _possuiTicket;
        public bool PossuiTicket
        {
            get => _possuiTicket;
            set
            {
                if (_possuiTicket == value)
                {
                    return;
                }

                _possuiTicket = value;
                OnPropertyChanged(nameof(PossuiTicket));
            }
        }

        private int _usuarioTransporte;
        /// <summary>
        /// The lower-case name is passed through nameof, so the event carries "usuarioTransporte"
        /// exactly as spelled. Bindings must use that spelling.
        /// </summary>
        public int usuarioTransporte
        {
            get => _usuarioTransporte;
            set
            {
                // For an int, setting 0 over a field that is still 0 raises nothing. A freshly
                // created instance therefore never reports its first zero assignment.
                if (_usuarioTransporte == value)
                {
                    return;
                }

                _usuarioTransporte = value;
                OnPropertyChanged(nameof(usuarioTransporte));
            }
        }

        private int _organizacaoId;
        /// <summary>
        /// As with usuarioTransporte, notifications carry the lower-case name "organizacaoId".
        /// </summary>
        public int organizacaoId
        {
            get => _organizacaoId;
            set
            {
                if (_organizacaoId == value)
                {
                    return;
                }

                _organizacaoId = value;
                OnPropertyChanged(nameof(organizacaoId));
            }
        }

        private AppClientEnum _appClient;
        public AppClientEnum AppClient
        {
            get { return _appClient; }
            set
            {
                // For enums, object.Equals compares the boxed values. Assigning the same member
                // again raises no event.
                if (Equals(_appClient, value))
                    return;

                _appClient = value;
                OnPropertyChanged(nameof(AppClient));
            }
        }

        private AppEnviromentEnum _appEnviroment;
        public AppEnviromentEnum AppEnviroment
        {
            get { return _appEnviroment; }
            set
            {
                if (Equals(_appEnviroment, value))
                    return;

                _appEnviroment = value;
                OnPropertyChanged(nameof(AppEnviroment));
            }
        }

        private RedeSocialEnum _loginSocial;
        public RedeSocialEnum LoginSocial
        {
            get { return _loginSocial; }
            set
            {
                if (Equals(_loginSocial, value))
                    return;

                _loginSocial = value;
                OnPropertyChanged(nameof(LoginSocial));
            }
        }

        private UsuarioAutenticadoDTO _usuario;
        public UsuarioAutenticadoDTO Usuario
        {
            get => _usuario;
            set
            {
                // Whether a new UsuarioAutenticadoDTO with the same data counts as a change
                // depends on that DTO's Equals. A distinct instance normally raises the event.
                if (Equals(_usuario, value))
                    return;

                _usuario = value;
                OnPropertyChanged(nameof(Usuario));
            }
        }

        private UsuarioDTO _dadosUsuario;
        public UsuarioDTO DadosUsuario
        {
            get => _dadosUsuario;
            set
            {
                if (Equals(_dadosUsuario, value))
                    return;

                _dadosUsuario = value;
                OnPropertyChanged(nameof(DadosUsuario));
            }
        } 

        private IEnumerable<CartaoDTO> _cartoesUsuario;
        public IEnumerable<CartaoDTO> CartoesUsuario
        {
            get => _cartoesUsuario;
            set
            {
                // The cards are compared by reference. Refreshing them requires assigning a new
                // sequence, not editing the current one.
                if (Equals(_cartoesUsuario, value))
                    return;

                _cartoesUsuario = value;
                OnPropertyChanged(nameof(CartoesUsuario));
            }
        }

        private string _usuarioIdRecadastramento;
        public string UsuarioIdRecadastramento
        {
            get => _usuarioIdRecadastramento;
            set
            {
                if (string.Equals(_usuarioIdRecadastramento, value, StringComparison.Ordinal))
                {
                    return;
                }

                _usuarioIdRecadastramento = value;
                OnPropertyChanged(nameof(UsuarioIdRecadastramento));
            }
        }

        TemplateDTO _templateCartao;
        public TemplateDTO TemplateCartao
        {
            get => _templateCartao;
            set
            {
                // Set by CachearUsuario from the user's template list. The value becomes null when
                // no template matches the code, and null to null raises nothing.
                if (Equals(_templateCartao, value))
                    return;

                _templateCartao = value;
                OnPropertyChanged(nameof(TemplateCartao));
            }
        }

        private TemplateDTO _templateInfoCharge;
        public TemplateDTO TemplateInfoCharge
        {
            get => _templateInfoCharge;
            set
            {
                if (Equals(_templateInfoCharge, value))
                    return;

                _templateInfoCharge = value;
                OnPropertyChanged(nameof(TemplateInfoCharge));
            }
        }

        private TemplateDTO _templateTicket;
        public TemplateDTO TemplateTicket
        {
            get => _templateTicket;
            set
            {
                if (Equals(_templateTicket, value))
                    return;

                _templateTicket = value;
                OnPropertyChanged(nameof(TemplateTicket));
            }
        }

        private TemplateDTO _templateInfoFotoRecadastramento;
        public TemplateDTO TemplateInfoFotoRecadastramento
        {
            get => _templateInfoFotoRecadastramento;
            set
            {
                if (Equals(_templateInfoFotoRecadastramento, value))
                    return;

                _templateInfoFotoRecadastramento = value;
                OnPropertyChanged(nameof(TemplateInfoFotoRecadastramento));
            }
        }

        private TemplateDTO _templateImgCardOrientation;
        public TemplateDTO TemplateImgCardOrientation
        {
            get => _templateImgCardOrientation;
            set
            {
                if (Equals(_templateImgCardOrientation, value))
                    return;

                _templateImgCardOrientation = value;
                OnPropertyChanged(nameof(TemplateImgCardOrientation));
            }
        }

        private ObservableCollection<PracaDTO> _pracas;
        /// <summary>
        /// Replacing the whole collection raises PropertyChanged here. Adding or removing items
        /// raises only the collection's own CollectionChanged, never this event.
        /// </summary>
        public ObservableCollection<PracaDTO> Pracas
        {
            get => _pracas;
            set
            {
                if (Equals(_pracas, value))
                    return;

                _pracas = value;
                OnPropertyChanged(nameof(Pracas));
            }
        }

        private PracaDTO _praca;
        public PracaDTO Praca
        {
            get => _praca;
            set
            {
                // The selected praca is separate from Pracas. Nothing here checks that it is an
                // element of that collection.
                if (Equals(_praca, value))
                    return;

                _praca = value;
                OnPropertyChanged(nameof(Praca));
            }
        }

        private bool _podeGerarTicketNFC;
        public bool PodeGerarTicketNFC
        {
            get => _podeGerarTicketNFC;
            set
            {
                if (_podeGerarTicketNFC == value)
                {
                    return;
                }

                _podeGerarTicketNFC = value;
                OnPropertyChanged(nameof(PodeGerarTicketNFC));
            }
        }

        private byte[] _nfcCardData;
        public byte[] NFCCardData
        {
            get => _nfcCardData;
            set
            {
                // Arrays compare by reference. A new array with identical bytes still raises the
                // event, while editing bytes inside the current array raises nothing.
                if (Equals(_nfcCardData, value))
                    return;

                _nfcCardData = value;
                OnPropertyChanged(nameof(NFCCardData));
            }
        }

        /// <summary>
        /// The two events carry no data beyond the sender, which is always this shared instance.
        /// Listeners distinguish outcomes only by which event fired.
        /// </summary>
        public event EventHandler HCETicketUsed;
        public event EventHandler HCETicketRejected;

        public void InvokeHCETicketUsedEvent()
        {
            // With no handler attached the call does nothing, so invoking before anyone subscribes
            // loses the notification.
            if (HCETicketUsed != null)
            {
                HCETicketUsed.Invoke(this, EventArgs.Empty);
            }
        }

        public void InvokeHCETicketRejectedEvent()
        {
            if (HCETicketRejected != null)
            {
                HCETicketRejected.Invoke(this, EventArgs.Empty);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Wraps the name in event args so every setter funnels through the virtual overload below.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Public and virtual, so a subclass can intercept every notification, and outside code can
        /// raise one with any property name.
        /// </summary>
        public virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // The delegate is copied to a local before the null-conditional invoke. The invocation
            // therefore uses one consistent handler list.
            var handler = PropertyChanged;
            handler?.Invoke(this, eventArgs);
        }
    }
}
