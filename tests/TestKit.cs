// Test helpers: a fresh engine and data folder per test, the host's scenes and commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class TestKit
    {
        public static string DataDir;

        /// <summary>Destroys everything, points persistentDataPath at a new folder and registers the scenes.</summary>
        public static string Fresh()
        {
            EngineLoop.Reset();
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
            Assert.True(output == null || output.Count == 0 || command == "screen", string.Join("\n", output ?? new List<string>()));
        }

        public static string Text(string path) => Screen().FirstOrDefault(l => l.StartsWith("text " + path + ": "))?.Substring(path.Length + 7);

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
