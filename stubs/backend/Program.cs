// Melnoza BrinoTra backend stand-in.
//
// This program stands in for the company's API that the app calls (the praça directory, the
// "usuariosistema" user service, top-up/cards, 2D tickets, the payment gateway, the CAS single
// sign-on with its "cadastros operacionais" services, and student re-registration). The real
// services can't be reached here, so this small replacement does their work in memory: state is
// seeded from seed.json beside the program, and everything the app creates (users, linked cards,
// orders, tickets, charges, re-registrations) lives until the process stops. Payments are only
// recorded, never approved (see Pagamentos.cs).
//
// All the app's hosts live under one origin, each under its own path prefix (see Api.Host*):
//   /praca                       the bootstrap URL (AppEnviromentEnum.UrlBase)
//   /sistema/{praca}             praça host (usuariosistema, endereco)
//   /recarga/{praca}             funcionalidade.recarga.host (cards, top-up, card requests, fees)
//   /ticket2d/{praca}            funcionalidade.ticket2d.host (lines, ticket orders, tickets)
//   /gateway/{praca}             funcionalidade.integracaoPagamento.host (payments)
//   /cas                         funcionalidade.cas.url (CAS login)
//   /cadastros-operacionais/{praca}/   produtos[CadastrosOperacionais].host (behind CAS)
//   /recadastramento-mobile/{praca}    recadastramento.host after the client's "-mobile" rewrite (Basic auth)
//   /recadastramento/{praca}           recadastramento.host as sent (behind CAS)
//
// Usage: dotnet run --project stubs/backend -- [--port 5080] [--base-url http://127.0.0.1:5080] [--seed path]
using Melnoza.BrinoTra.Backend;

int port = 5080;
string seedPath = Path.Combine(AppContext.BaseDirectory, "seed.json");
for (int i = 0; i < args.Length; i++)
{
    switch (args[i])
    {
        case "--port" when i + 1 < args.Length: port = int.Parse(args[++i]); break;
        case "--base-url" when i + 1 < args.Length: Api.BaseUrlOption = args[++i]; break;
        case "--seed" when i + 1 < args.Length: seedPath = args[++i]; break;
    }
}
if (!File.Exists(seedPath)) seedPath = Path.Combine(Directory.GetCurrentDirectory(), "seed.json");

var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>(), ContentRootPath = AppContext.BaseDirectory });
builder.Logging.ClearProviders();
builder.WebHost.ConfigureKestrel(k => k.Listen(System.Net.IPAddress.Loopback, port));

var app = builder.Build();
BackendApp.Configure(app, seedPath);

Console.WriteLine($"Melnoza backend stand-in listening on http://127.0.0.1:{port} (seed: {seedPath})");
app.Run();

namespace Melnoza.BrinoTra.Backend
{
    public static class BackendApp
    {
        /// <summary>Loads the seed and maps every route onto the app; tests hosting the stand-in in-process call this.</summary>
        public static Store Configure(WebApplication app, string seedPath)
        {
            var store = Store.Load(seedPath);
            app.Use(async (ctx, next) =>
            {
                try { await next(); }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    if (!ctx.Response.HasStarted)
                    {
                        ctx.Response.StatusCode = 500;
                        ctx.Response.ContentType = "application/json; charset=utf-8";
                        await ctx.Response.WriteAsync(System.Text.Json.JsonSerializer.Serialize(Api.Cod(500, "Erro interno do serviço."), Api.Json));
                    }
                }
                Console.WriteLine($"{DateTime.Now:HH:mm:ss} {ctx.Request.Method} {ctx.Request.Path}{ctx.Request.QueryString} -> {ctx.Response.StatusCode}");
            });
            PracaUsuario.Map(app);
            Recarga.Map(app);
            Tickets.Map(app);
            Pagamentos.Map(app);
            Cas.Map(app);
            app.MapFallback((HttpContext ctx) => Api.Reply(Api.Cod(404, $"Rota não encontrada: {ctx.Request.Method} {ctx.Request.Path}"), 404));
            return store;
        }
    }
}
