// Server stand-in: the account service that AuthService calls (e-mail check, registration, log-in,
// token refresh, profile, deletion) and the Strava link (authorisation URL, its page, status).
using static EndlessCycle.Server.ServerApp;

namespace EndlessCycle.Server;

record EmailBody(string email);
record LoginBody(string email, string password);
record RegisterBody(string username, string email, string password, string gender, string birthdate,
    float weight, int fitness_level, int ftp);

static class AccountEndpoints
{
    /// <summary>Where the authorisation page sends the browser back to: the game's deep link.</summary>
    public const string StravaSuccessLink = "endlesscycle://app/strava-success";

    static bool ValidEmail(string email) =>
        !string.IsNullOrWhiteSpace(email) && System.Text.RegularExpressions.Regex.IsMatch(email.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$");

    public static void Map(WebApplication app)
    {
        app.MapPost("/auth/check-email", async (HttpContext http, ServerState s) =>
        {
            var body = await Body<EmailBody>(http);
            if (!ValidEmail(body?.email)) return Fail(400, "Adresse email invalide");
            bool exists = s.EmailExists(body.email);
            return Results.Json(new { success = true, exists, message = exists ? "Un compte existe déjà pour cet email" : "Aucun compte pour cet email" });
        });

        app.MapPost("/auth/register", async (HttpContext http, ServerState s) =>
        {
            var b = await Body<RegisterBody>(http);
            if (b == null) return Fail(400, "Requête invalide");
            if (!ValidEmail(b.email)) return Fail(400, "Adresse email invalide");
            if (string.IsNullOrWhiteSpace(b.username)) return Fail(400, "Le nom d'utilisateur est requis");
            if (s.EmailExists(b.email)) return Fail(409, "Un utilisateur avec cet email existe déjà");
            if (string.IsNullOrEmpty(b.password) || b.password.Length < 6) return Fail(400, "Le mot de passe doit contenir au moins 6 caractères");
            var account = s.Register(new Account
            {
                Username = b.username.Trim(), Email = b.email, Gender = b.gender, Birthdate = b.birthdate,
                Weight = b.weight, FitnessLevel = b.fitness_level, Ftp = b.ftp
            }, b.password);
            if (account == null) return Fail(409, "Un utilisateur avec cet email existe déjà");
            return Results.Json(new { success = true, message = "Compte créé", user = account.User(), token = s.IssueToken(account) }, statusCode: 201);
        });

        app.MapPost("/auth/login", async (HttpContext http, ServerState s) =>
        {
            var b = await Body<LoginBody>(http);
            if (string.IsNullOrWhiteSpace(b?.email) || string.IsNullOrEmpty(b.password)) return Fail(400, "Email et mot de passe requis");
            Account account = s.CheckPassword(b.email, b.password);
            if (account == null) return Fail(401, "Email ou mot de passe incorrect");
            return Results.Json(new { success = true, message = "Connexion réussie", user = account.User(), token = s.IssueToken(account) });
        });

        app.MapPost("/auth/refresh", (HttpContext http, ServerState s) =>
        {
            string token = s.Refresh(BearerToken(http));
            return token == null ? Fail(401, "Token invalide ou expiré") : Results.Json(new { success = true, message = "Token rafraîchi", token });
        });

        app.MapGet("/auth/profile", (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            return refusal ?? Results.Json(new { success = true, message = "Profil utilisateur", user = account.User() });
        });

        app.MapDelete("/auth/account", (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            s.Delete(account);
            return Results.Json(new { success = true, message = "Compte supprimé" });
        });

        // Strava: the game opens authUrl in the browser; that page (served here) links the account
        // and redirects to the game's deep link.
        app.MapGet("/api/strava", (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            string page = $"{http.Request.Scheme}://{http.Request.Host}/strava/authorize?state={s.NewStravaState(account)}";
            return Results.Json(new { authUrl = page });
        });

        app.MapGet("/strava/authorize", (string state, ServerState s) =>
        {
            Account account = s.LinkStrava(state, DateTimeOffset.UtcNow.AddHours(6).ToUnixTimeSeconds());
            return account == null
                ? Results.Content("<html><body>Lien d'autorisation Strava invalide ou déjà utilisé.</body></html>", "text/html; charset=utf-8", null, 400)
                : Results.Redirect(StravaSuccessLink);
        });

        app.MapGet("/api/strava/status", (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            if (account.StravaExpiresAt == 0) return Fail(404, null, new { connected = false, message = "Aucun compte Strava lié" });
            string[] names = account.Username.Split(' ', 2);
            return Results.Json(new
            {
                connected = true, expires_at = account.StravaExpiresAt,
                athlete = new { username = account.Username, firstname = names[0], lastname = names.Length > 1 ? names[1] : "" }
            });
        });
    }
}
