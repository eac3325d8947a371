// Server stand-in: the game's backend (workout catalogue, FTP, ride upload with its FIT file,
// summit best times) and a small read-out of the held rides for tests.
using System.Globalization;
using static EndlessCycle.Server.ServerApp;

namespace EndlessCycle.Server;

record FtpBody(int ftp);

static class GameEndpoints
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/sessions", (HttpContext http, ServerState s) =>
        {
            var (_, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            var data = s.Catalogue.Select(c =>
            {
                var intervals = c.phases.SelectMany(p => p.intervals).ToArray();
                return new
                {
                    c.id, cat = "online", c.name, duration = intervals.Sum(i => i.duration), c.description,
                    intervals = intervals.Select(i => new { i.duration, i.resistance }), c.licence, c.categorie, c.sub_categorie
                };
            }).ToArray();
            return Results.Json(new { success = true, data, message = $"{data.Length} séances disponibles" });
        });

        app.MapGet("/session/{id:int}", (int id, HttpContext http, ServerState s) =>
        {
            var (_, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            CatalogueSession c = s.Catalogue.FirstOrDefault(x => x.id == id);
            if (c == null) return Fail(404, $"Séance {id} introuvable");
            var phases = c.phases.Select(p => new { p.title, duration = p.intervals.Sum(i => i.duration), p.intervals }).ToArray();
            return Results.Json(new { success = true, data = new { c.name, duration = phases.Sum(p => p.duration), phases }, message = "Séance trouvée" });
        });

        app.MapPut("/ftp", async (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            var body = await Body<FtpBody>(http);
            if (body == null || body.ftp <= 0) return Fail(400, "FTP invalide");
            s.SetFtp(account, body.ftp);
            return Results.Json(new { success = true, message = "FTP mis à jour", ftp = body.ftp });
        });

        app.MapPost("/session/done/fit", async (HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            if (!http.Request.HasFormContentType) return Fail(400, "Formulaire multipart attendu");
            var form = await http.Request.ReadFormAsync();
            IFormFile file = form.Files.GetFile("fitFile");
            if (file == null || file.Length == 0) return Fail(400, "Fichier FIT manquant");
            using var bytes = new MemoryStream();
            await file.CopyToAsync(bytes);
            Ride ride = s.AddRide(new Ride
            {
                AccountId = account.Id, Email = account.Email, Username = account.Username, FitFileName = file.FileName,
                Fields = form.ToDictionary(f => f.Key, f => f.Value.ToString()), Fit = bytes.ToArray(), ReceivedAt = DateTime.UtcNow
            });
            return Results.Json(new
            {
                success = true, message = "Séance enregistrée",
                data = new { id = ride.Id, sessionId = Field(ride, "sessionId"), sessionName = Field(ride, "sessionName"), fitSize = ride.Fit.Length }
            });
        });

        // Best ascent times of the summit rides uploaded with this session id (times in seconds).
        app.MapGet("/session/summit/{id:int}", (int id, HttpContext http, ServerState s) =>
        {
            var (account, refusal) = Authorize(http, s);
            if (refusal != null) return refusal;
            var climbs = s.Rides()
                .Where(r => Field(r, "sessionType") == "SUMMIT" && Field(r, "sessionId") == id.ToString(CultureInfo.InvariantCulture))
                .Select(r => (r.AccountId, r.Username, time: Number(Field(r, "ascentTime"))))
                .Where(c => c.time > 0).ToList();
            var riders = climbs.GroupBy(c => c.AccountId).Select(g => g.OrderBy(c => c.time).First()).OrderBy(c => c.time).ToList();
            float Best(int rank) => rank < riders.Count ? riders[rank].time : 0f;
            string Name(int rank) => rank < riders.Count ? riders[rank].Username : "";
            float mine = climbs.Where(c => c.AccountId == account.Id).Select(c => c.time).DefaultIfEmpty(0f).Min();
            return Results.Json(new
            {
                success = true,
                message = climbs.Count == 0 ? "Aucun temps enregistré sur ce sommet" : $"{climbs.Count} montée(s) enregistrée(s)",
                data = new
                {
                    personalBestSeconds = mine,
                    allTimeBest1 = Best(0), allTimeBest1Name = Name(0),
                    allTimeBest2 = Best(1), allTimeBest2Name = Name(1),
                    allTimeBest3 = Best(2), allTimeBest3Name = Name(2),
                    avgTime = climbs.Count == 0 ? 0f : climbs.Average(c => c.time)
                }
            });
        });

        app.MapGet("/debug/rides", (ServerState s) => s.Rides().Select(r => new
        {
            id = r.Id, email = r.Email, username = r.Username, receivedAt = r.ReceivedAt.ToString("o"), fields = r.Fields,
            fitFileName = r.FitFileName, fitLength = r.Fit.Length
        }));
        app.MapGet("/debug/rides/{id:int}/fit", (int id, ServerState s) =>
            s.Rides().FirstOrDefault(r => r.Id == id) is Ride r ? Results.File(r.Fit, "application/octet-stream", r.FitFileName) : Results.NotFound());
    }

    static string Field(Ride r, string name) => r.Fields.TryGetValue(name, out string v) ? v : null;
    static float Number(string text) =>
        float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float v) ? v : 0f;
}
