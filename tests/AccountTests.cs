// Issue 3: accounts. Each job through the scenes the host builds, against the server stand-in;
// then the rules: validation branches, message mapping, token refresh failure. Scenes owned by
// other issues (BLE Management, Session Selector) are bare placeholders here: the tests check
// that Navigation asks for them.
using System;
using System.IO;
using System.Linq;
using EndlessCycle.Server;
using Host;
using UnityEngine;
using Xunit;
using static Tests.TestKit;

namespace Tests
{
    public class AccountTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;
        public AccountTests(ServerFixture server) => this.server = server;

        /// <summary>
        /// Takes the first 8 of the 32 hex digits of a new GUID, so each call gives a new address;
        /// the tests share one fixture server, and ServerState.Register refuses an e-mail it
        /// already holds.
        /// </summary>
        static string NewEmail() => Guid.NewGuid().ToString("N")[..8] + "@example.org";

        /// <summary>A fresh start on the server.</summary>
        void Start(params Player[] saved)
        {
            // Called with no players, SavePlayers gets an empty array.
            Fresh(server);
            SavePlayers(saved);
        }

        static void GoTo(int scene)
        {
            // Settle runs after the scene change, so the assertions that follow read the scene
            // Navigation asked for.
            Navigation.Instance.GoToScene(scene);
            Commands.Settle();
        }

        static Player Saved(string email) =>
            JsonUtility.FromJson<PlayersContainer>(File.ReadAllText(Path.Combine(DataDir, "players.json"))).Players.SingleOrDefault(p => p.Email == email);

        /// <summary>
        /// A null value stands for the e-mail passed to FillTo, through the "?? email" in FillTo.
        /// Step 3 (FTP) has no entry, so FillTo leaves the FTP field as the screen filled it unless
        /// the field to change is FtpInput.
        /// </summary>
        static readonly (int step, string field, string value)[] ValidInputs =
        {
            (0, "EmailInput", null),
            (1, "NameInput", "Rider"), (1, "PasswordInput", "password1"), (1, "ConfirmationInput", "password1"),
            (2, "SexInput", "1"), (2, "BirthDateInput", "01/01/1990"), (2, "WeightInput", "70"), (2, "LevelInput", "3"),
        };

        /// <summary>Fills Player Creation 2 with valid values up to the given step (the field given is
        /// set to the value given instead) and presses that step's continue button.</summary>
        static void FillTo(int step, string email, string field = null, string value = null)
        {
            // Every step from 0 up to the given one is filled and continued, so the given step is
            // the last one clicked and its error text is the one left on screen.
            for (int s = 0; s <= step; s++)
            {
                foreach (var input in ValidInputs.Where(i => i.step == s))
                {
                    // The conditional binds loosest: this reads (last step and named field) ?
                    // value : (input.value ?? email). For example, FillTo(1, e, "PasswordInput",
                    // "pass1") types e on step 0, then Rider, pass1 and password1 on step 1. A
                    // null value concatenates as an empty text.
                    string text = s == step && input.field == field ? value : input.value ?? email;
                    // Sex and level are chosen rather than typed. In the creation test, choice "1"
                    // ends up as "Homme" locally and "male" on the server, and "3" as
                    // "Intermédiaire" and level 3.
                    Run((input.field is "SexInput" or "LevelInput" ? "choose" : "type")
                        + $" Canvas/Step{s}/{input.field} {text}");
                }
                // Without this line, Create is pressed with whatever FTP the screen proposed,
                // which is 210 in the creation test.
                if (s == 3 && field == "FtpInput") Run("type Canvas/Step3/FtpInput " + value);
                Run($"click Canvas/Step{s}/{(s == 3 ? "Create" : "Continue")}");
            }
        }

        [Fact]
        public void AddPlayerNeedsTheConnection()
        {
            Start(Rider("Alice", NewEmail()));
            Load("Player Selector");
            Run("click Canvas/AddPlayerButton");
            Assert.Equal("Player Creation 2", Scene);

            // This half calls Fresh without the fixture, and the same Add click must then stay on
            // Player Selector and show the connection message.
            Fresh();
            SavePlayers(Rider("Alice", NewEmail()));
            Load("Player Selector");
            Run("click Canvas/AddPlayerButton");
            Assert.Equal("Player Selector", Scene);
            Assert.Equal("Internet connection required for adding a player", Text("Canvas/ErrorText"));
        }

        [Fact]
        public void CreatingAnAccountRegistersItSavesThePlayerAndOffersStrava()
        {
            Start();
            Load("Player Creation 2");
            string email = NewEmail();
            FillTo(2, email);
            Assert.Contains("input Canvas/Step3/FtpInput: 210", Screen()); // FTPEstimator: 70 kg x 3.0 W/kg
            Run("type Canvas/Step3/FtpInput 240");
            Run("click Canvas/Step3/Create");
            Assert.Contains("button Canvas/Step4/Ignore", Screen());
            Player saved = Saved(email);
            // The typed "01/01/1990" reaches the server as "1990-01-01", and the locally saved sex
            // and level are labels while the server keeps "male" and 3.
            Assert.Equal(("Rider", 240, "Homme", "Intermédiaire"), (saved.Name, saved.FTP, saved.Sex, saved.FitnessLevel));
            // The saved token has to resolve through ServerState.ByToken, which shows that
            // creation both registered the account and stored a token it issued.
            Account account = server.State.ByToken(saved.AuthToken);
            Assert.Equal((email, 240, "male", 3, "1990-01-01"), (account.Email, account.Ftp, account.Gender, account.FitnessLevel, account.Birthdate));
            Run("click Canvas/Step4/Ignore");
            Assert.Equal("BLE Management", Scene);
        }

        [Fact]
        public void AnExistingAccountLogsInFromTheExistingUserStep()
        {
            string email = NewEmail();
            // The account exists before the flow starts, so FillTo(0) stops at the e-mail step,
            // and the screen answers with the ExistingUser panel already holding the address.
            server.SignUp("Bob", email, ftp: 310);
            Start();
            Load("Player Creation 2");
            FillTo(0, email);
            Assert.Contains("input Canvas/ExistingUser/EmailInput: " + email, Screen());
            Run("type Canvas/ExistingUser/PasswordInput wrongpass");
            Run("click Canvas/ExistingUser/LogIn");
            // This text ends with a full stop, while Player Login's message for the same case does
            // not; the assertions compare exact strings.
            Assert.Equal("Email ou mot de passe incorrect.", Text("Canvas/ExistingUser/ErrorText"));
            Run("type Canvas/ExistingUser/PasswordInput password1");
            Run("click Canvas/ExistingUser/LogIn");
            Assert.Equal("BLE Management", Scene);
            Player saved = Saved(email);
            // Name and FTP come from the server account, since no profile step was filled in.
            Assert.Equal(("Bob", 310), (saved.Name, saved.FTP));
            Assert.NotNull(server.State.ByToken(saved.AuthToken));
        }

        [Fact]
        public void APlayerWithoutTokenSignsInOnPlayerLogin()
        {
            string email = NewEmail();
            server.SignUp("Carol", email, ftp: 220);
            Start(Rider("Carol", email));
            Load("Player Selector");
            Run("click Canvas/Players/PlayerButton(Clone)");
            Assert.Equal("Player Login", Scene);
            Assert.Contains("input Canvas/EmailInput: " + email, Screen());
            // The e-mail is cleared first so the required-e-mail check is met before the password
            // check.
            Run("type Canvas/EmailInput ");
            Run("click Canvas/LogIn");
            Assert.Equal("L'email du joueur est requis", Text("Canvas/ErrorText"));
            Run("type Canvas/EmailInput " + email);
            Run("type Canvas/PasswordInput wrongpass");
            Run("click Canvas/LogIn");
            Assert.Equal("Email ou mot de passe incorrect", Text("Canvas/ErrorText"));
            Run("type Canvas/PasswordInput password1");
            Run("click Canvas/LogIn");
            Assert.Equal("BLE Management", Scene);
            Assert.Equal(220, Saved(email).FTP);
            Assert.NotNull(server.State.ByToken(Saved(email).AuthToken));
        }

        [Fact]
        public void APlayerWithTokenIsRefreshedAndTakesTheServerProfile()
        {
            string email = NewEmail();
            string token = server.SignUp("Dan", email, ftp: 280);
            // The saved name differs from the server's, so the assertions below show the profile
            // was replaced with the server's data.
            Start(Rider("Old name", email, token));
            Load("Player Selector");
            Run("click Canvas/Players/PlayerButton(Clone)");
            Assert.Equal("BLE Management", Scene);
            Player saved = Saved(email);
            Assert.Equal(("Dan", 280), (saved.Name, saved.FTP));
            // ServerState.Refresh removes the old token when it issues the new one, so a null here
            // shows the selector rotated the token.
            Assert.Null(server.State.ByToken(token));
            Assert.Equal(email, server.State.ByToken(saved.AuthToken).Email);
        }

        [Fact]
        public void SkippingThePlayerOpensDemoMode()
        {
            Start(Rider("Alice", NewEmail()));
            Load("Player Selector");
            // A current player is set first, so the null at the end shows that skipping cleared
            // it.
            PlayersDataManager.Instance.SetCurrentPlayer(PlayersDataManager.Instance.players[0]);
            Run("click Canvas/SkipPlayerButton");
            Run("click Canvas/SkipPlayerPopup/Confirm");
            Assert.Equal("BLE Management", Scene);
            Assert.Null(PlayersDataManager.Instance.GetCurrentPlayer());
        }

        /// <summary>Opens User Account for the first saved player, from the Session Selector.</summary>
        static void OpenAccount()
        {
            Load("Player Selector");
            // players[0] is the first player passed to Start.
            PlayersDataManager.Instance.SetCurrentPlayer(PlayersDataManager.Instance.players[0]);
            Load("Session Selector");
            GoTo(6); // the Session Selector's account button
        }

        [Fact]
        public void UserAccountShowsThePlayerSwitchesLanguageAndNavigates()
        {
            string email = NewEmail();
            // SignUp's return value is stored as the saved rider's token, so User Account opens on
            // a player with a token the server knows.
            Start(Rider("Eve", email, server.SignUp("Eve", email)));
            OpenAccount();
            Assert.Equal("User Account", Scene);
            Assert.Equal(("Eve", email, "250 W"), (Text("Canvas/Name"), Text("Canvas/Email"), Text("Canvas/FTP")));
            Assert.Equal("Se connecter à Strava", Text("Canvas/StravaButton/Text"));
            // The title is compared before and after the switch rather than with a fixed English
            // text; the French labels are the starting language here.
            string french = Text("Canvas/Title");
            Run("click Canvas/LanguageButton");
            Run("click Canvas/LanguagesPopup/English");
            Assert.NotEqual(french, Text("Canvas/Title"));
            Assert.Equal("Log out", Text("Canvas/Logout/Text"));
            Run("click Canvas/Back");
            Assert.Equal("Session Selector", Scene);
            GoTo(6);
            Run("click Canvas/Logout");
            Assert.Equal("Player Selector", Scene);
            // Log out keeps the local player, unlike Remove and Delete.
            Assert.NotNull(Saved(email));
        }

        [Fact]
        public void UserAccountWorksWithoutACurrentPlayer()
        {
            Start(Rider("Alice", NewEmail()));
            Load("User Account");
            // "-" stands in the name field when no player is current, and Remove must still lead
            // back to Player Selector.
            Assert.Equal("-", Text("Canvas/Name"));
            Run("click Canvas/LanguageButton");
            Run("click Canvas/LanguagesPopup/English");
            Assert.Equal("Log out", Text("Canvas/Logout/Text"));
            Run("click Canvas/Remove");
            Run("click Canvas/RemovePopup/Confirm");
            Assert.Equal("Player Selector", Scene);
        }

        [Theory]
        [InlineData("Remove", true)]
        [InlineData("Delete", false)]
        public void RemoveDropsTheLocalPlayerDeleteAlsoTheAccount(string button, bool accountKept)
        {
            string email = NewEmail();
            // The second rider is only saved locally. Only Fay's account exists on the server, so
            // EmailExists answers for her alone.
            Start(Rider("Fay", email, server.SignUp("Fay", email)), Rider("Other", NewEmail()));
            OpenAccount();
            Run($"click Canvas/{button}");
            Run($"click Canvas/{button}Popup/Confirm");
            Assert.Equal("Player Selector", Scene);
            Assert.Null(Saved(email));
            // Delete has to reach ServerState.Delete, which drops the account together with its
            // tokens, Strava states and rides, so EmailExists becomes false; Remove leaves the
            // server untouched.
            Assert.Equal(accountKept, server.State.EmailExists(email));
        }

        [Fact]
        public void StravaLinkComesBackByDeepLinkAndGoesHome()
        {
            Start();
            Load("Player Creation 2");
            string email = NewEmail();
            // FillTo(3) presses Create, so the account exists and Step4 is open before the Strava
            // button is clicked.
            FillTo(3, email);
            Assert.Equal("Se connecter à Strava", Text("Canvas/Step4/StravaButton/Text"));
            Run("click Canvas/Step4/StravaButton");
            Assert.Equal("BLE Management", Scene);
            GoTo(6);
            Assert.Equal("Connecté à Strava", Text("Canvas/StravaButton/Text"));
            // No further input follows the Strava click, so the link must be complete by the time
            // the flow reaches BLE Management; the account screen then shows it as connected and
            // disabled.
            Assert.Contains("button Canvas/StravaButton (not interactable)", Screen());
        }

        [Theory]
        [InlineData(0, "EmailInput", "", "L'email du joueur est requis")]
        [InlineData(0, "EmailInput", "rider@example", "Veuillez entrer une adresse email valide")]
        [InlineData(0, "EmailInput", "SAVED@example.org", "Vous êtes déjà enregistré sur cet appareil.")]
        [InlineData(1, "NameInput", "", "Le nom du joueur est requis")]
        [InlineData(1, "ConfirmationInput", "", "Les mots de passe sont requis")]
        [InlineData(1, "PasswordInput", "pass1", "Le mot de passe doit contenir au moins 8 caractères")]
        [InlineData(1, "ConfirmationInput", "password2", "Les mots de passe ne correspondent pas")]
        [InlineData(2, "SexInput", "0", "Toutes les données sont requises")]
        [InlineData(2, "BirthDateInput", "1990-01-01", "La date de naissance est invalide, le format attendu est DD/MM/YYYY")]
        [InlineData(2, "BirthDateInput", "01/01/2020", "La date de naissance est invalide, le format attendu est DD/MM/YYYY")]
        [InlineData(2, "WeightInput", "10", "Le poids est invalide.")]
        [InlineData(2, "LevelInput", "0", "Toutes les données sont requises")]
        [InlineData(3, "FtpInput", "", "La FTP est requise.")]
        [InlineData(3, "FtpInput", "10", "La FTP est invalide, elle doit être supérieure à 10.")]
        public void EachStepRefusesWhatItChecks(int step, string field, string value, string expected)
        {
            Start(Rider("Saved", "saved@example.org"));
            Load("Player Creation 2");
            // Only the rows about EmailInput replace the NewEmail address. "01/01/2020" is well
            // formed yet gets the format message, as do "1990-01-01", weight "10" and FTP "10".
            FillTo(step, NewEmail(), field, value);
            Assert.Equal(expected, Text($"Canvas/Step{step}/ErrorText"));
            // Besides the text, the refused field's Image must turn to colour (1, 0.8, 0.8).
            Assert.Equal(new Color(1f, 0.8f, 0.8f), Commands.Find<UnityEngine.UI.Image>($"Canvas/Step{step}/{field}").color);
        }

        [Theory]
        [InlineData("/missing", 0, "Service temporairement indisponible. Réessayez plus tard.")]
        [InlineData("closed", 0, "Connexion indisponible. Réessayez plus tard.")]
        [InlineData("", 3, "Un utilisateur avec ce nom ou cet email existe déjà.")]
        public void ServiceAnswersAreMappedToMessages(string route, int step, string expected)
        {
            Start();
            Load("Player Creation 2");
            string email = NewEmail();
            // For step 3, the e-mail check on step 0 passes first. Then SignUp takes the address,
            // so the server's Register returns null at Create and the screen shows the "already
            // exists" message.
            if (step == 3)
            {
                FillTo(2, email);
                server.SignUp("Taken", email); // registered elsewhere between the check and the creation
                Run("click Canvas/Step3/Create");
            }
            else
            {
                // SetEnvironmentVariable changes the whole process's environment, so the value
                // stays set after this test unless something resets it. "/missing" keeps the
                // fixture's server and adds that path, while "closed" names a local address the
                // test expects nothing to answer on.
                Environment.SetEnvironmentVariable("WEB_SERVER_URL", route == "closed" ? "http://127.0.0.1:9" : server.Url + route);
                FillTo(0, email);
            }
            Assert.Equal(expected, Text($"Canvas/Step{step}/ErrorText"));
        }

        [Fact]
        public void ATokenTheServerNoLongerKnowsSendsTheRiderToLogin()
        {
            string email = NewEmail();
            string token = server.SignUp("Gus", email);
            // Refresh's new token is discarded. The old one is removed from ServerState, so the
            // saved rider holds a token the server no longer knows.
            server.State.Refresh(token);
            Start(Rider("Gus", email, token));
            Load("Player Selector");
            Run("click Canvas/Players/PlayerButton(Clone)");
            Assert.Equal("Player Login", Scene);
            Assert.Contains("input Canvas/EmailInput: " + email, Screen());
        }
    }
}
