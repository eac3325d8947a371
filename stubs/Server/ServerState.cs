// Server stand-in: its whole in-memory state (accounts, bearer tokens, Strava links, uploaded
// rides) and the workout catalogue read from catalogue.json. Every method takes the one lock.
using System.Security.Cryptography;
using System.Text.Json;

namespace EndlessCycle.Server;

public sealed class Account
{
    public int Id;
    public string Username, Email, Gender, Birthdate;
    public float Weight;
    public int FitnessLevel, Ftp;
    public byte[] Salt, Hash;
    public long StravaExpiresAt; // 0 while no Strava account is linked

    public object User() => new { id = Id, username = Username, email = Email, gender = Gender, birthdate = Birthdate,
        weight = Weight, fitness_level = FitnessLevel, ftp = Ftp };
}

public sealed class Ride
{
    public int Id, AccountId;
    public string Email, Username, FitFileName;
    public Dictionary<string, string> Fields;
    public byte[] Fit;
    public DateTime ReceivedAt;
}

public record CatalogueInterval(string title, int duration, float resistance, bool isAdaptative);
public record CataloguePhase(string title, CatalogueInterval[] intervals);
public record CatalogueSession(int id, string name, string categorie, string sub_categorie, string licence,
    string description, CataloguePhase[] phases);

public sealed class ServerState
{
    readonly object gate = new();
    readonly List<Account> accounts = new();
    readonly Dictionary<string, int> tokens = new();        // bearer token -> account id
    readonly Dictionary<string, int> stravaStates = new();  // one-time authorisation state -> account id
    readonly List<Ride> rides = new();
    int nextAccount = 1, nextRide = 1;

    public IReadOnlyList<CatalogueSession> Catalogue { get; }

    public ServerState(string cataloguePath) =>
        Catalogue = JsonSerializer.Deserialize<CatalogueSession[]>(File.ReadAllText(cataloguePath));

    static string NewSecret() => Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
    static byte[] HashOf(string password, byte[] salt) =>
        Rfc2898DeriveBytes.Pbkdf2(password, salt, 10000, HashAlgorithmName.SHA256, 32);
    Account ByEmail(string email) => accounts.Find(a => string.Equals(a.Email, email?.Trim(), StringComparison.OrdinalIgnoreCase));

    public (int accounts, int rides) Counts() { lock (gate) return (accounts.Count, rides.Count); }
    public bool EmailExists(string email) { lock (gate) return ByEmail(email) != null; }

    /// <summary>Null when the e-mail already has an account.</summary>
    public Account Register(Account account, string password)
    {
        lock (gate)
        {
            if (ByEmail(account.Email) != null) return null;
            account.Id = nextAccount++;
            account.Email = account.Email.Trim();
            account.Salt = RandomNumberGenerator.GetBytes(16);
            account.Hash = HashOf(password, account.Salt);
            accounts.Add(account);
            return account;
        }
    }

    public Account CheckPassword(string email, string password)
    {
        lock (gate)
        {
            Account a = ByEmail(email);
            return a != null && CryptographicOperations.FixedTimeEquals(a.Hash, HashOf(password, a.Salt)) ? a : null;
        }
    }

    public string IssueToken(Account account) { lock (gate) { string t = NewSecret(); tokens[t] = account.Id; return t; } }

    public Account ByToken(string token)
    {
        lock (gate) return token != null && tokens.TryGetValue(token, out int id) ? accounts.Find(a => a.Id == id) : null;
    }

    /// <summary>Rotation: the old token is forgotten, a new one is returned (null if the old one was unknown).</summary>
    public string Refresh(string token)
    {
        lock (gate)
        {
            if (token == null || !tokens.Remove(token, out int id)) return null;
            string t = NewSecret();
            tokens[t] = id;
            return t;
        }
    }

    /// <summary>Removes the account, its tokens, pending Strava states and its rides.</summary>
    public void Delete(Account account)
    {
        lock (gate)
        {
            accounts.Remove(account);
            foreach (var t in tokens.Where(p => p.Value == account.Id).Select(p => p.Key).ToList()) tokens.Remove(t);
            foreach (var s in stravaStates.Where(p => p.Value == account.Id).Select(p => p.Key).ToList()) stravaStates.Remove(s);
            rides.RemoveAll(r => r.AccountId == account.Id);
        }
    }

    public void SetFtp(Account account, int ftp) { lock (gate) account.Ftp = ftp; }

    public string NewStravaState(Account account) { lock (gate) { string s = NewSecret(); stravaStates[s] = account.Id; return s; } }

    /// <summary>Links the account the state was issued for (once); null for an unknown state.</summary>
    public Account LinkStrava(string state, long expiresAt)
    {
        lock (gate)
        {
            if (state == null || !stravaStates.Remove(state, out int id)) return null;
            Account a = accounts.Find(x => x.Id == id);
            if (a != null) a.StravaExpiresAt = expiresAt;
            return a;
        }
    }

    public Ride AddRide(Ride ride) { lock (gate) { ride.Id = nextRide++; rides.Add(ride); return ride; } }
    public List<Ride> Rides() { lock (gate) return rides.ToList(); }
}
