// Test helpers: a fresh engine and data folder per test, the host's scenes and commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EndlessCycle.Server;
using Host;
using Microsoft.AspNetCore.Builder;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The server stand-in on a loopback port, one per test class.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public readonly WebApplication App;
        public readonly string Url;
        public ServerFixture()
        {
            // Port 0 lets the operating system pick a free loopback port, so test classes never
            // clash over a fixed port.
            App = ServerApp.Build(new[] { "--urls", "http://127.0.0.1:0" });
            App.StartAsync().Wait();
            // Read only after StartAsync has finished, so the URL carries the port actually bound;
            // only the first listening address is used.
            Url = App.Urls.First();
        }
        public ServerState State => ServerApp.State(App);

        /// <summary>Opens an account on the server and returns its token.</summary>
        public string SignUp(string name, string email, string password = "password1", int ftp = 250)
        {
            using var http = new System.Net.Http.HttpClient();
            var body = new System.Net.Http.StringContent(System.Text.Json.JsonSerializer.Serialize(new
            {
                username = name, email, password, gender = "male", birthdate = "1990-01-01", weight = 70, fitness_level = 3, ftp
            }), System.Text.Encoding.UTF8, "application/json");
            string answer = http.PostAsync(Url + "/auth/register", body).Result.Content.ReadAsStringAsync().Result;
            // Blocks on the request; if the reply has no token property, GetProperty throws and
            // the calling test fails here.
            return System.Text.Json.JsonDocument.Parse(answer).RootElement.GetProperty("token").GetString();
        }
        /// <summary>
        /// Stops the server when xUnit disposes the fixture after the test class has finished.
        /// </summary>
        public void Dispose() => App.StopAsync().Wait();
    }

    public static class TestKit
    {
        /// <summary>
        /// Set by Fresh and shared by all helpers; one static value works only because the assembly
        /// attribute runs tests one at a time.
        /// </summary>
        public static string DataDir;

        /// <summary>Destroys everything, points persistentDataPath at a new folder and registers the
        /// scenes; web requests go to the server given, or nowhere.</summary>
        public static string Fresh(ServerFixture server = null)
        {
            // Overwritten on every call, so without a fixture no request can reach a server left
            // from an earlier test.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", server?.Url ?? "http://127.0.0.1:9");
            EngineLoop.Reset();
            // The "N" format gives 32 hex digits without dashes, and each call gets a new folder,
            // so no test sees another's saved files.
            DataDir = Path.Combine(Path.GetTempPath(), "endless-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", DataDir);
            Scenes.RegisterAll();
            return DataDir;
        }

        public static void Load(string scene)
        {
            SceneManager.LoadScene(scene);
            Commands.Settle();
        }

        public static List<string> Screen() => Commands.Screen();
        public static string Scene => SceneManager.GetActiveScene().name;

        public static void Run(string command)
        {
            List<string> output = Commands.Run(command);
            // Any output line fails the test with the lines as the message, except for "screen",
            // whose output is the point.
            Assert.True(output == null || output.Count == 0 || command == "screen", string.Join("\n", output ?? new List<string>()));
        }

        /// <summary>Pairs the simulated trainer, and the strap if asked, in BLE Management as a rider does.</summary>
        public static void Pair(bool strap = false)
        {
            Load("BLE Management");
            Commands.Wait(3f);
            Run("click Canvas/Devices/DeviceButton(Clone)");
            Commands.Wait(5f);
            if (!strap) return;
            // The second device button is the strap, clicked only after the trainer has been
            // paired.
            Run("click Canvas/Devices/DeviceButton(Clone)#2");
            Commands.Wait(5f);
        }

        /// <summary>
        /// The 7 is the length of "text " plus ": "; for path "A/B", the line "text A/B: Hi" gives
        /// "Hi". Returns null when no line matches.
        /// </summary>
        public static string Text(string path) => Screen().FirstOrDefault(l => l.StartsWith("text " + path + ": "))?.Substring(path.Length + 7);

        /// <summary>
        /// Needs Fresh first, since Path.Combine throws when DataDir is null; any existing
        /// players.json is overwritten.
        /// </summary>
        public static void SavePlayers(params Player[] players) =>
            File.WriteAllText(Path.Combine(DataDir, "players.json"),
                JsonUtility.ToJson(new PlayersContainer { Players = players.ToList() }, true));

        public static Player Rider(string name, string email, string token = "") => new Player
        {
            Name = name, Email = email, FTP = 250, Weight = 70, Sex = "Homme", FitnessLevel = "Intermédiaire",
            BirthDate = new DateTime(1990, 1, 1), AuthToken = token
        };
    }
}
