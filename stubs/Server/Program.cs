// Server stand-in: builds the ASP.NET Core app (loopback, in-memory state) for `dotnet run` and for
// tests, which call ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" }) and StartAsync it.
using System.Text.Json;

namespace EndlessCycle.Server;

public static class ServerApp
{
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
        if (string.IsNullOrEmpty(builder.Configuration["urls"])) builder.WebHost.UseUrls("http://127.0.0.1:5080");
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        // Field names go out exactly as written: the game parses them with JsonUtility.
        builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
        string catalogue = builder.Configuration["catalogue"] ?? Path.Combine(AppContext.BaseDirectory, "catalogue.json");
        builder.Services.AddSingleton(new ServerState(catalogue));

        var app = builder.Build();
        app.MapMethods("/", new[] { "GET", "HEAD" }, (ServerState s) =>
        {
            var (accounts, rides) = s.Counts();
            return Results.Text($"EndlessCycle stand-in: {accounts} compte(s), {rides} séance(s) reçue(s)\n");
        });
        AccountEndpoints.Map(app);
        GameEndpoints.Map(app);
        return app;
    }

    /// <summary>The state of a built app, for tests.</summary>
    public static ServerState State(WebApplication app) => app.Services.GetRequiredService<ServerState>();

    public static void Main(string[] args) => Build(args).Run();

    // ---- helpers shared by the endpoint files ----

    internal static IResult Fail(int status, string message, object extra = null) =>
        Results.Json(extra ?? new { success = false, message }, statusCode: status);

    /// <summary>The account of the request's bearer token, or the refusal to send.</summary>
    internal static (Account account, IResult refusal) Authorize(HttpContext http, ServerState state)
    {
        string token = BearerToken(http);
        if (string.IsNullOrEmpty(token)) return (null, Fail(401, "Token d'authentification manquant"));
        Account account = state.ByToken(token);
        return account == null ? (null, Fail(401, "Token invalide ou expiré")) : (account, null);
    }

    internal static string BearerToken(HttpContext http)
    {
        string header = http.Request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header[7..].Trim() : null;
    }

    /// <summary>The JSON body as T, or default when it is missing or malformed.</summary>
    internal static async Task<T> Body<T>(HttpContext http)
    {
        try { return await JsonSerializer.DeserializeAsync<T>(http.Request.Body, new JsonSerializerOptions(JsonSerializerDefaults.Web)); }
        catch (JsonException) { return default; }
    }
}
