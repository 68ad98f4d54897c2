// Shared plumbing: JSON replies in the envelope shapes the app's DTOs parse, request-body reading,
// the per-host credential checks and the host map (which path prefix stands for which company host).
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Melnoza.BrinoTra.Backend
{
    public static class Api
    {
        public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            PropertyNamingPolicy = null,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        };

        /// <summary>Base URL all hosts are built on: --base-url if given, else the request's own scheme://host.</summary>
        public static string BaseUrlOption;
        public static string Base(HttpRequest r) => (BaseUrlOption ?? $"{r.Scheme}://{r.Host}").TrimEnd('/');

        // Path prefixes standing for the company's hosts, per praça. The client appends "/x" to all of them,
        // except the "cadastros operacionais" product host, to which it appends "api/..." with no slash.
        public static string HostPraca(HttpRequest r, int praca) => $"{Base(r)}/sistema/{praca}";
        public static string HostRecarga(HttpRequest r, int praca) => $"{Base(r)}/recarga/{praca}";
        public static string HostTicket(HttpRequest r, int praca) => $"{Base(r)}/ticket2d/{praca}";
        public static string HostGateway(HttpRequest r, int praca) => $"{Base(r)}/gateway/{praca}";
        public static string HostRecadastramento(HttpRequest r, int praca) => $"{Base(r)}/recadastramento/{praca}"; // client rewrites to /recadastramento-mobile/{praca}
        public static string HostCas(HttpRequest r) => $"{Base(r)}/cas";
        public static string HostCadastrosOperacionais(HttpRequest r, int praca) => $"{Base(r)}/cadastros-operacionais/{praca}/";

        public static IResult Reply(object body, int status = 200) =>
            Results.Text(JsonSerializer.Serialize(body, Json), "application/json; charset=utf-8", Encoding.UTF8, status);

        /// <summary>
        /// Envelope carrying both spellings the DTOs use: "success" (JsonProperty) and "_success" (plain
        /// property name), "messages" and "_messages", plus errors/warnings/infos.
        /// </summary>
        public static Dictionary<string, object> Env(bool ok, string erro = null, string sourceKey = null)
        {
            var errors = new List<object>();
            var messages = new List<object>();
            if (erro != null)
            {
                errors.Add(new Dictionary<string, object> { ["description"] = erro, ["sourceKey"] = sourceKey ?? erro });
                messages.Add(new Dictionary<string, object> { ["description"] = erro, ["type"] = "ERROR" });
            }
            return new Dictionary<string, object>
            {
                ["success"] = ok, ["_success"] = ok,
                ["error"] = !ok, ["_error"] = !ok,
                ["warning"] = false, ["_warning"] = false,
                ["info"] = false, ["_info"] = false,
                ["errors"] = errors, ["warnings"] = new List<object>(), ["infos"] = new List<object>(),
                ["messages"] = messages, ["_messages"] = messages,
            };
        }

        /// <summary>Envelope with a values list, as the paged list DTOs read it.</summary>
        public static Dictionary<string, object> Values<T>(IEnumerable<T> values)
        {
            var list = values.Cast<object>().ToList();
            var e = Env(true);
            e["values"] = list;
            e["totalResults"] = list.Count; e["_totalResults"] = list.Count;
            e["pageSize"] = list.Count; e["_pageSize"] = list.Count;
            e["pageIndex"] = 0; e["_pageIndex"] = 0;
            e["totalPages"] = 1; e["_totalPages"] = 1;
            return e;
        }

        /// <summary>A "codigo"-style reply (Codigo/codigo, mensagem/Mensagem): 200 and the fields given.</summary>
        public static Dictionary<string, object> Cod(int codigo, string mensagem = null, bool withErrors = true)
        {
            var e = Env(codigo >= 200 && codigo < 300, codigo >= 200 && codigo < 300 ? null : mensagem);
            e["codigo"] = codigo;
            e["mensagem"] = mensagem;
            return e;
        }

        /// <summary>Brazilian currency text ("R$ 1.234,50") without culture data (the program runs with invariant globalization).</summary>
        public static string Reais(double v) => "R$ " + v.ToString("N2", System.Globalization.CultureInfo.InvariantCulture).Replace(",", "#").Replace(".", ",").Replace("#", ".");

        public static IResult Fail400(string mensagem) => Reply(Cod(400, mensagem), 400);

        // ---- request bodies -------------------------------------------------------------------

        /// <summary>
        /// Reads the JSON body. Lenient the way the client's SendAsync variants are: a JSON string holding
        /// JSON, or its Base64, is unwrapped; a one-item array (asList) is kept as an array.
        /// </summary>
        public static async Task<JsonNode> Body(HttpRequest r)
        {
            using var sr = new StreamReader(r.Body, Encoding.UTF8);
            var text = (await sr.ReadToEndAsync()).Trim();
            if (text.Length == 0) return new JsonObject();
            JsonNode node;
            try { node = JsonNode.Parse(text); }
            catch (JsonException)
            {
                try { node = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(text))); }
                catch { return new JsonObject(); }
            }
            if (node is JsonValue v && v.TryGetValue<string>(out var inner))
            {
                try { return JsonNode.Parse(inner); }
                catch (JsonException) { try { return JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(inner))); } catch { return new JsonObject(); } }
            }
            return node ?? new JsonObject();
        }

        /// <summary>The body as an object: the first element when an array was sent.</summary>
        public static JsonObject Obj(JsonNode n) => n as JsonObject ?? (n as JsonArray)?.OfType<JsonObject>().FirstOrDefault() ?? new JsonObject();

        /// <summary>Case-insensitive member lookup.</summary>
        public static JsonNode Get(JsonObject o, string name)
        {
            if (o == null) return null;
            if (o.TryGetPropertyValue(name, out var n)) return n;
            foreach (var kv in o) if (string.Equals(kv.Key, name, StringComparison.OrdinalIgnoreCase)) return kv.Value;
            return null;
        }

        public static string Str(JsonObject o, string name)
        {
            var n = Get(o, name);
            if (n == null) return null;
            if (n is JsonValue v)
            {
                if (v.TryGetValue<string>(out var s)) return s;
                return v.ToJsonString().Trim('"');
            }
            return n.ToJsonString();
        }

        public static double Num(JsonObject o, string name, double def = 0)
        {
            var s = Str(o, name);
            if (string.IsNullOrWhiteSpace(s)) return def;
            s = s.Trim();
            if (s.Contains(',') && !s.Contains('.')) s = s.Replace(',', '.');
            return double.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d) ? d : def;
        }

        public static int Int(JsonObject o, string name, int def = 0) => (int)Num(o, name, def);
        public static bool Bool(JsonObject o, string name) { var s = Str(o, name); return s != null && (s.Equals("true", StringComparison.OrdinalIgnoreCase) || s == "1"); }
        public static JsonObject Sub(JsonObject o, string name) => Get(o, name) as JsonObject;
        public static IEnumerable<JsonObject> Arr(JsonObject o, string name) => (Get(o, name) as JsonArray)?.OfType<JsonObject>() ?? Enumerable.Empty<JsonObject>();

        // ---- credentials ------------------------------------------------------------------------

        /// <summary>Authorization header as the praça's raw "Authorization" ("scheme param") sets it.</summary>
        public static bool AuthPraca(HttpRequest r, Praca p) =>
            p != null && string.Equals(r.Headers.Authorization.ToString().Trim(), p.Authorization, StringComparison.Ordinal);

        /// <summary>"Auth-Token" header as the praça's raw "AuthToken".</summary>
        public static bool AuthToken(HttpRequest r, Praca p) =>
            p != null && string.Equals(r.Headers["Auth-Token"].ToString().Trim(), p.AuthToken, StringComparison.Ordinal);

        /// <summary>HTTP Basic with the praça's CAS user and credential (the recadastramento services).</summary>
        public static bool AuthBasicCas(HttpRequest r, Praca p)
        {
            var h = r.Headers.Authorization.ToString();
            if (p == null || !h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase)) return false;
            try { return Encoding.UTF8.GetString(Convert.FromBase64String(h.Substring(6).Trim())) == p.user + ":" + p.cred; }
            catch { return false; }
        }

        public static int RoutePraca(HttpContext c) => int.TryParse(c.GetRouteValue("praca")?.ToString(), out var n) ? n : 0;

        /// <summary>Refuses every route of the group whose credential check fails for the praça in the path.</summary>
        public static void Guard(RouteGroupBuilder g, Func<HttpRequest, Praca, bool> check, string what)
        {
            g.AddEndpointFilter(async (ctx, next) =>
            {
                var p = Store.Current.Praca(RoutePraca(ctx.HttpContext));
                if (p == null) return Reply(Cod(404, "Praça não encontrada."), 404);
                if (!check(ctx.HttpContext.Request, p)) return Unauthorized(what);
                return await next(ctx);
            });
        }

        public static IResult Unauthorized(string what) =>
            Reply(new Dictionary<string, object>(Cod(401, $"Não autorizado: {what} ausente ou inválido.")), 401);
    }
}
