// In-memory state of the backend stand-in, seeded from seed.json at start. Every handler takes
// Store.Gate before touching it, so the lists below need no other locking.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Melnoza.BrinoTra.Backend
{
    // ---- seeded reference data ---------------------------------------------------------------

    /// <summary>Wire values of the app's enums (Infra) that this stand-in emits or reads. Kept in seed.json
    /// so they can follow the Infra enums without touching code.</summary>
    public class Codes
    {
        public int NotFound { get; set; } = 2;          // CodeRestResultEnum.NotFound
        public int Error { get; set; } = 3;             // CodeRestResultEnum.Error
        public int TicketErro { get; set; } = 2;        // RequestStatusResultEnum.Erro
        public int TicketIndisponivel { get; set; } = 3; // RequestStatusResultEnum.Indisponivel
        public Dictionary<string, int> FormaPagamento { get; set; } = new();       // credito, debito, boleto, pix, livre -> FormaPagamentoEnum.Codigo
        public Dictionary<string, string> FormaPagamentoMelnoza { get; set; } = new(); // same keys -> CodigoMelnoza (charging.formaPagamento); pix uses PIX.Descricao
        public Dictionary<string, string> TipoPedido { get; set; } = new();        // recarga, segundaVia, bloqueio, primeiraVia, primeiraViaComRecarga, ticket, ressarcimento -> Codigo (as string)
        public Dictionary<string, string> TipoPedidoMelnoza { get; set; } = new(); // same keys -> CodigoMelnoza (URL segments, bodies)
        public Dictionary<string, string> StatusPedidoRecarga { get; set; } = new(); // aguardandoPagamento, aguardandoAtendimento, aguardandoAprovacao, atendido, efetivado, excluido -> PedidoDTO.Status
        public Dictionary<string, string> StatusPedido { get; set; } = new();      // StatusPedidoEnum.CodigoMelnoza -> key of StatusPedidoRecarga
        public Dictionary<string, string> StatusTicket { get; set; } = new();      // StatusPedidoTicketEnum.CodigoIngles by key
        public string ProdutoCadastrosOperacionais { get; set; } = "CADASTROS_OPERACIONAIS";
        public string PixDescricao { get; set; } = "PIX";
    }

    public class Estado { public int id { get; set; } public string descricao { get; set; } public string sigla { get; set; } }
    public class Cidade { public int id { get; set; } public string descricao { get; set; } public int estadoId { get; set; } }
    public class Cep { public string cep { get; set; } public string rua { get; set; } public string bairro { get; set; } public int cidadeId { get; set; } }

    public class Praca
    {
        public int id { get; set; }
        public string descricao { get; set; }
        public string termoUso { get; set; }
        public string Authorization { get; set; }
        public string AuthToken { get; set; }
        public string user { get; set; }
        public string cred { get; set; }
        public JsonObject funcionalidade { get; set; }      // hosts are filled in per request
        public JsonArray templates { get; set; }
        public string emailAdmin { get; set; }
        public string siteRecadastro { get; set; }
        public int siteRecadastroAtivo { get; set; }
        public bool areaPrioritaria { get; set; }
        public bool listaFrequentes { get; set; }
        public Dictionary<string, double> valorServico { get; set; } = new(); // key of Codes.TipoPedido -> price
        public List<Taxa> taxas { get; set; } = new();
        public List<Restricao> restricoes { get; set; } = new();
        public List<JsonObject> cartoesPrimeiraVia { get; set; } = new();
        public int diasRessarcimento { get; set; } = 30;
        public int diasAnaliseRessarcimento { get; set; } = 5;
        public JsonObject parametrosBarcas { get; set; }   // CAS api/parametros
    }

    public class Taxa
    {
        public string tipoPedido { get; set; }   // key of Codes.TipoPedido
        public string descricao { get; set; }
        public double fixo { get; set; }
        public double percentual { get; set; }
        public Dictionary<string, double> percentualPorPagamento { get; set; } = new(); // FormaPagamento code -> percent
    }

    public class Restricao { public int id { get; set; } public string descricao { get; set; } public bool segundaVia { get; set; } }

    public class TipoCartao { public int id { get; set; } public int pracaId { get; set; } public string descricao { get; set; } public double compraMaxima { get; set; } public double saldoMaximo { get; set; } }

    public class Portador // usuário de transporte (card holder)
    {
        public int usuId { get; set; }
        public int pracaId { get; set; }
        public string cpf { get; set; }
        public string nome { get; set; }
        public string nomeMae { get; set; }
        public string dtNascimento { get; set; }
        public string telefone { get; set; }
        public string logradouro { get; set; }
        public int numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public int cidadeId { get; set; }
        public int estadoId { get; set; }
        public int orgId { get; set; }
        public long pesId { get; set; }
        public bool frequente { get; set; }
        public string grau { get; set; }
        public string serie { get; set; }
        public string foto { get; set; }  // base64
    }

    public class Area
    {
        public int TipoCartaoId { get; set; }
        public string TipoCartaoDesc { get; set; }
        public bool PermiteRecarga { get; set; } = true;
        public int TipoPrioritario { get; set; }
        public int TipoArea { get; set; } = 1;
        public int EntidadeId { get; set; }
        public double Saldo { get; set; }
        public string Status { get; set; } = "A";
        public DateTime dataAtualizacaoSaldo { get; set; }
    }

    public class Cartao
    {
        public string NumeroSerieCartao { get; set; }
        public int CartaoId { get; set; }
        public int CalId { get; set; }
        public int usuId { get; set; }
        public int pracaId { get; set; }
        public string Status { get; set; } = "A";
        public int statusCartao { get; set; } = 1;  // recadastramento/verificar-bloqueio (2 = bloqueado)
        public bool bloqueiaRecadastro { get; set; }
        public List<Area> Areas { get; set; } = new();
    }

    public class Evento { public int usuId { get; set; } public string numeroSerieCartao { get; set; } public string origem { get; set; } public string linha { get; set; } public int pontoVendaId { get; set; } public int tipoDebito { get; set; } public double valor { get; set; } public double saldo { get; set; } public int diasAtras { get; set; } public DateTime dataHora { get; set; } public long id { get; set; } }

    public class Linha // bus line or ferry route with its fares (lineRates)
    {
        public int pracaId { get; set; }
        public int id { get; set; }
        public string code { get; set; }
        public string description { get; set; }
        public int ticketExpirationMinutes { get; set; }
        public string tipoTransporte { get; set; }  // TipoTransporteEnum.Code
        public List<JsonObject> rates { get; set; } = new(); // {rate, cardType{id, cardTypeDescription, expirationDay, ticketAnticipationMinutes, ticketExpirationMinutes}}
    }

    public class Horario { public int linhaId { get; set; } public List<string> horas { get; set; } = new(); public int vagasPedestre { get; set; } public int vagasVeiculo { get; set; } public int tipoBilhete { get; set; } public int dias { get; set; } = 30; }
    public class Viagem { public int id { get; set; } public int pracaId { get; set; } public int linhaId { get; set; } public DateTime dataHora { get; set; } public int vagasPedestre { get; set; } public int vagasVeiculo { get; set; } public int tipoBilhete { get; set; } }
    public class Marca { public int id { get; set; } public string descricao { get; set; } public List<Modelo> modelos { get; set; } = new(); }
    public class Modelo { public int id { get; set; } public string descricao { get; set; } public int quantidadePassageiros { get; set; } public int tipoCartaoId { get; set; } }
    public class TarifaBarca { public int linhaId { get; set; } public int tipoCartaoId { get; set; } public double valorTarifa { get; set; } }
    public class Produto { public string id { get; set; } public string description { get; set; } public int productValue { get; set; } public bool calculoPercentual { get; set; } }

    public class Periodo { public int id { get; set; } public int pracaId { get; set; } public string name { get; set; } public int inicioDias { get; set; } public int fimDias { get; set; } public List<int> tiposCartao { get; set; } = new(); public DateTime dataInicial { get; set; } public DateTime dataFinal { get; set; } }
    public class Organizacao { public int id { get; set; } public int pracaId { get; set; } public string name { get; set; } public string phoneNumber { get; set; } public string logradouro { get; set; } public string numero { get; set; } public string complemento { get; set; } public string bairro { get; set; } public string cep { get; set; } public int cidadeId { get; set; } public bool postoAtendimento { get; set; } public string cnpj { get; set; } }
    public class Posto { public int id { get; set; } public int organizacaoId { get; set; } public int periodoId { get; set; } public int quantidadeAtendimentos { get; set; } public DateTime inicio { get; set; } public DateTime fim { get; set; } }
    public class TipoDocumento { public int tdpId { get; set; } public bool required { get; set; } public string nameDocument { get; set; } public string descriptionName { get; set; } public List<int> periodos { get; set; } = new(); }

    public class Seed
    {
        public Codes codes { get; set; } = new();
        public List<Estado> estados { get; set; } = new();
        public List<Cidade> cidades { get; set; } = new();
        public List<Cep> ceps { get; set; } = new();
        public List<Praca> pracas { get; set; } = new();
        public List<TipoCartao> tiposCartao { get; set; } = new();
        public List<Portador> portadores { get; set; } = new();
        public List<Cartao> cartoes { get; set; } = new();
        public List<Evento> eventos { get; set; } = new();
        public List<SeedUsuario> usuarios { get; set; } = new();
        public List<Linha> linhas { get; set; } = new();
        public List<Horario> horarios { get; set; } = new();
        public List<Marca> marcas { get; set; } = new();
        public List<TarifaBarca> tarifasBarcas { get; set; } = new();
        public List<Produto> produtos { get; set; } = new();
        public List<Periodo> periodos { get; set; } = new();
        public List<Organizacao> organizacoes { get; set; } = new();
        public List<SeedPosto> postos { get; set; } = new();
        public List<TipoDocumento> tiposDocumento { get; set; } = new();
        public List<Recadastramento> recadastramentos { get; set; } = new();
    }

    public class SeedUsuario { public int pracaId { get; set; } public string cpf { get; set; } public string nome { get; set; } public string dtNascimento { get; set; } public string email { get; set; } public string telefone { get; set; } public string senha { get; set; } public string logradouro { get; set; } public string numero { get; set; } public string complemento { get; set; } public string bairro { get; set; } public string cep { get; set; } public int cidadeId { get; set; } public List<string> cartoes { get; set; } = new(); }
    public class SeedPosto { public int organizacaoId { get; set; } public int periodoId { get; set; } public List<string> horas { get; set; } = new(); public int vagas { get; set; } public int dias { get; set; } = 10; }

    // ---- state written by the app --------------------------------------------------------------

    public class Usuario // usuário do sistema (app login)
    {
        public int id { get; set; }
        public int pracaId { get; set; }
        public string cpf { get; set; }
        public string nome { get; set; }
        public string dtNascimento { get; set; }
        public string email { get; set; }
        public string telefone { get; set; }
        public string login { get; set; }
        public string senhaHash { get; set; }
        public string logradouro { get; set; }
        public string numero { get; set; }
        public string complemento { get; set; }
        public string bairro { get; set; }
        public string cep { get; set; }
        public int cidadeId { get; set; }
        public string nomeResponsavel { get; set; }
        public string cpfResponsavel { get; set; }
        public bool novaSenha { get; set; }
        public string codigoAcesso { get; set; }      // password reset code, single use
        public DateTime codigoAcessoValidade { get; set; }
        public List<string> cartoes { get; set; } = new();
        public bool excluido { get; set; }
    }

    public class ItemPedido { public long idItem { get; set; } public string NumeroSerieCartao { get; set; } public int usuId { get; set; } public int tipoCartao { get; set; } public double valor { get; set; } public double taxa { get; set; } public int orgId { get; set; } public int carId { get; set; } public int restId { get; set; } }

    public class PedidoRecarga
    {
        public int PedidoId { get; set; }
        public int pracaId { get; set; }
        public int usuarioSistemaId { get; set; }
        public string tipoPedido { get; set; }   // key of Codes.TipoPedido
        public string status { get; set; }       // key of Codes.StatusPedidoRecarga
        public DateTime DataPedido { get; set; }
        public double Valor { get; set; }
        public double Taxa { get; set; }
        public int formaPagamento { get; set; }  // FormaPagamentoEnum.Codigo
        public List<ItemPedido> Itens { get; set; } = new();
        public List<string> cobrancas { get; set; } = new(); // Charge ids
        public string justificativa { get; set; }
        public bool creditado { get; set; }
    }

    public class ItemTicket { public long id { get; set; } public string lineCode { get; set; } public int lineId { get; set; } public string lineDescription { get; set; } public int cardTypeId { get; set; } public double value { get; set; } public string status { get; set; } public string ticketId { get; set; } public string ticketEventStatus { get; set; } public DateTime createDate { get; set; } public DateTime ticketExpirationDate { get; set; } public long orderItenIdRefus { get; set; } public bool reemitido { get; set; } }

    public class PedidoTicket
    {
        public int id { get; set; }
        public int pracaId { get; set; }
        public string systemUserId { get; set; }
        public string status { get; set; }       // key of Codes.StatusTicket
        public double value { get; set; }
        public double tax { get; set; }
        public int paymentType { get; set; }
        public bool pago { get; set; }
        public bool isHoraMarcada { get; set; }
        public bool isVehicle { get; set; }
        public int cardTypeId { get; set; }
        public int? scheduleId { get; set; }
        public int? scheduleIdAnterior { get; set; }
        public int reagendamentos { get; set; }
        public string plate { get; set; }
        public int? modelId { get; set; }
        public string tipoTransporte { get; set; }
        public DateTime createDate { get; set; }
        public List<ItemTicket> items { get; set; } = new();
        public List<JsonObject> produtos { get; set; } = new();
        public List<JsonObject> pagamentos { get; set; } = new();
        public string transactionId { get; set; }
        public string refundOf { get; set; }
    }

    public class Ticket { public string id { get; set; } public int orderId { get; set; } public long orderItemId { get; set; } public string frame { get; set; } public DateTime issueDate { get; set; } public DateTime expirationDate { get; set; } public string status { get; set; } public double value { get; set; } public int cardTypeId { get; set; } public bool isVehicle { get; set; } public string tipoTransporte { get; set; } public string systemUserId { get; set; } public DateTime? repaymentDate { get; set; } public DateTime atualizacaoStatus { get; set; } }

    /// <summary>A charge recorded by the billing stand-in. It starts refused (cards) or pending
    /// (Pix, boleto) and only <see cref="Store.MarcarCobrancaPaga"/> moves it to paid.</summary>
    public class Cobranca
    {
        public string id { get; set; }
        public int pracaId { get; set; }
        public string gateway { get; set; }       // Rede, Stone, Adyen, Cielo, Pix
        public string meio { get; set; }          // credito, debito, boleto, pix
        public string orderType { get; set; }     // TipoPedidoEnum.Codigo or CodigoMelnoza as sent
        public string orderCode { get; set; }
        public string complementCode { get; set; }
        public double amount { get; set; }
        public string reference { get; set; }
        public string status { get; set; }        // RECUSADA, PENDENTE, AUTENTICACAO_PENDENTE, PAGA
        public string motivo { get; set; }
        public string txid { get; set; }
        public string pixCopiaECola { get; set; }
        public string linhaDigitavel { get; set; }
        public DateTime criada { get; set; }
        public DateTime expira { get; set; }
        public string threeDSFailureUrl { get; set; }
        public string threeDSSuccessUrl { get; set; }
    }

    public class Recadastramento
    {
        public int id { get; set; }
        public int pracaId { get; set; }
        public int idUsuario { get; set; }
        public string numeroSerieCartao { get; set; }
        public long itemPedido { get; set; }
        public int idPeriodo { get; set; }
        public int idOrganizacao { get; set; }
        public int idAgendamento { get; set; }
        public string statusRecad { get; set; } = "EM_ANALISE";
        public string justificativa { get; set; }
        public DateTime criado { get; set; }
        public List<JsonObject> documentos { get; set; } = new();
        public bool temSelfie { get; set; }
    }

    public class Store
    {
        public static readonly object Gate = new object();
        public static Store Current { get; private set; }

        public Codes Codes;
        public Seed Seed;
        public List<Usuario> Usuarios = new();
        public List<PedidoRecarga> PedidosRecarga = new();
        public List<PedidoTicket> PedidosTicket = new();
        public List<Ticket> Tickets = new();
        public List<Cobranca> Cobrancas = new();
        public List<Viagem> Viagens = new();
        public List<Posto> Postos = new();
        public List<Recadastramento> Recadastramentos = new();
        public Dictionary<string, JsonObject> DadosCadastrais = new(); // "praca:usuId" -> edited data
        int _seq = 1000;

        public int NextId() => Interlocked.Increment(ref _seq);

        public static Store Load(string path)
        {
            var opts = new JsonSerializerOptions { PropertyNameCaseInsensitive = true, ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
            var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), opts);
            var s = new Store { Seed = seed, Codes = seed.codes };
            var now = DateTime.UtcNow;
            var hoje = DateTime.Today;

            foreach (var e in seed.eventos) e.dataHora = now.AddDays(-e.diasAtras).AddHours(-e.id % 12);
            foreach (var c in seed.cartoes) foreach (var a in c.Areas) a.dataAtualizacaoSaldo = now.AddHours(-6);
            foreach (var r in seed.recadastramentos) { r.criado = now.AddDays(-3); s.Recadastramentos.Add(r); }
            foreach (var p in seed.periodos) { p.dataInicial = hoje.AddDays(p.inicioDias).ToUniversalTime(); p.dataFinal = hoje.AddDays(p.fimDias).AddHours(23).AddMinutes(59).ToUniversalTime(); }

            foreach (var u in seed.usuarios)
            {
                s.Usuarios.Add(new Usuario
                {
                    id = s.NextId(), pracaId = u.pracaId, cpf = Digits(u.cpf), nome = u.nome, dtNascimento = u.dtNascimento, email = u.email, login = u.email,
                    telefone = u.telefone, senhaHash = Hash(u.senha), logradouro = u.logradouro, numero = u.numero, complemento = u.complemento,
                    bairro = u.bairro, cep = u.cep, cidadeId = u.cidadeId, cartoes = new List<string>(u.cartoes)
                });
            }

            // Trips: the seeded timetable laid over the coming days, each trip with its own seats.
            int vid = 5000;
            foreach (var h in seed.horarios)
            {
                var linha = seed.linhas.First(l => l.id == h.linhaId);
                for (int d = 0; d < h.dias; d++)
                    foreach (var hora in h.horas)
                    {
                        var t = TimeSpan.Parse(hora);
                        s.Viagens.Add(new Viagem { id = ++vid, pracaId = linha.pracaId, linhaId = h.linhaId, dataHora = hoje.AddDays(d).Add(t), vagasPedestre = h.vagasPedestre, vagasVeiculo = h.vagasVeiculo, tipoBilhete = h.tipoBilhete });
                    }
            }

            // Service-post slots: weekdays from tomorrow, one slot per seeded hour.
            int pid = 700;
            foreach (var sp in seed.postos)
            {
                int made = 0;
                for (var d = hoje.AddDays(1); made < sp.dias; d = d.AddDays(1))
                {
                    if (d.DayOfWeek == DayOfWeek.Saturday || d.DayOfWeek == DayOfWeek.Sunday) continue;
                    made++;
                    foreach (var hora in sp.horas)
                    {
                        var ini = d.Add(TimeSpan.Parse(hora));
                        s.Postos.Add(new Posto { id = ++pid, organizacaoId = sp.organizacaoId, periodoId = sp.periodoId, quantidadeAtendimentos = sp.vagas, inicio = ini.ToUniversalTime(), fim = ini.AddMinutes(30).ToUniversalTime() });
                    }
                }
            }
            Current = s;
            return s;
        }

        public static string Digits(string s) => s == null ? null : new string(s.Where(char.IsDigit).ToArray());
        public static string Hash(string senha) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("melnoza-stand-in:" + (senha ?? ""))));
        public static string Token(int bytes = 8) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();

        public Praca Praca(int id) => Seed.pracas.FirstOrDefault(p => p.id == id);
        public Portador PortadorPorCpf(int pracaId, string cpf) => Seed.portadores.FirstOrDefault(p => p.pracaId == pracaId && p.cpf == Digits(cpf));
        public Portador Portador(int pracaId, int usuId) => Seed.portadores.FirstOrDefault(p => p.pracaId == pracaId && p.usuId == usuId);
        public Cartao Cartao(int pracaId, string serie) => Seed.cartoes.FirstOrDefault(c => c.pracaId == pracaId && c.NumeroSerieCartao == serie?.Trim());
        public Usuario Usuario(int pracaId, string id) => Usuarios.FirstOrDefault(u => u.pracaId == pracaId && !u.excluido && u.id.ToString() == id?.Trim());
        public Usuario UsuarioPorLogin(int pracaId, string login) => Usuarios.FirstOrDefault(u => u.pracaId == pracaId && !u.excluido && string.Equals(u.login, login?.Replace(" ", ""), StringComparison.OrdinalIgnoreCase));

        /// <summary>The transport-user (holder) record behind an app user: the holder with the user's CPF,
        /// created on first use for users who have none yet (they may then ask for a first card).</summary>
        public Portador PortadorDoUsuario(Usuario u)
        {
            var p = PortadorPorCpf(u.pracaId, u.cpf);
            if (p != null) return p;
            p = new Portador
            {
                usuId = NextId(), pracaId = u.pracaId, cpf = u.cpf, nome = u.nome, dtNascimento = u.dtNascimento, telefone = u.telefone, logradouro = u.logradouro,
                numero = int.TryParse(u.numero, out var n) ? n : 0, complemento = u.complemento, bairro = u.bairro, cep = u.cep, cidadeId = u.cidadeId,
                estadoId = Seed.cidades.FirstOrDefault(c => c.id == u.cidadeId)?.estadoId ?? 0, pesId = NextId() + 900000
            };
            Seed.portadores.Add(p);
            return p;
        }

        public string StatusRecarga(string key) => Codes.StatusPedidoRecarga.TryGetValue(key, out var v) ? v : key;
        public string StatusTicket(string key) => Codes.StatusTicket.TryGetValue(key, out var v) ? v : key;
        public string TipoPedidoKey(string code)
        {
            if (code == null) return null;
            foreach (var kv in Codes.TipoPedidoMelnoza) if (string.Equals(kv.Value, code, StringComparison.OrdinalIgnoreCase)) return kv.Key;
            foreach (var kv in Codes.TipoPedido) if (string.Equals(kv.Value, code, StringComparison.OrdinalIgnoreCase)) return kv.Key;
            return Codes.TipoPedido.ContainsKey(code) ? code : null;
        }
        public string FormaKey(int code) => Codes.FormaPagamento.FirstOrDefault(kv => kv.Value == code).Key;

        /// <summary>
        /// Marks a recorded charge as paid, as the payment provider's confirmation would. No route calls
        /// this: the stand-in never approves a payment by itself; tests may call it to walk the paid path.
        /// The order the charge belongs to moves on accordingly (a top-up is credited to the card).
        /// </summary>
        public bool MarcarCobrancaPaga(string cobrancaId)
        {
            lock (Gate)
            {
                var c = Cobrancas.FirstOrDefault(x => x.id == cobrancaId || x.txid == cobrancaId);
                if (c == null) return false;
                c.status = "PAGA";
                c.motivo = null;
                if (int.TryParse(c.orderCode, out var pedidoId))
                {
                    var pr = PedidosRecarga.FirstOrDefault(p => p.PedidoId == pedidoId);
                    if (pr != null) Recarga.PedidoPago(this, pr);
                    var pt = PedidosTicket.FirstOrDefault(p => p.id == pedidoId);
                    if (pt != null)
                    {
                        // A confirmed payment moves the order on to be attended: its items wait for their tickets.
                        pt.pago = true;
                        if (pt.status == "aguardandoPagamento") { pt.status = "aguardandoAtendimento"; foreach (var i in pt.items) i.status = "PENDING"; }
                    }
                }
                return true;
            }
        }

        public bool CobrancaPaga(string orderCode) => Cobrancas.Any(c => c.orderCode == orderCode && c.status == "PAGA");
    }
}
