// The start: plays Unity's part. Registers every scene's builder, loads Player Selector, runs
// frames and takes one typed command a line from standard input.
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Host
{
    public static class Program
    {
        public static void Main()
        {
            Scenes.RegisterAll();
            bool quit = false;
            Application.quitHandler = () => quit = true;
            SceneManager.LoadScene("Player Selector");
            EngineLoop.Step(Commands.FrameSeconds);
            EngineLoop.ApplicationFocus(true);
            Commands.Settle();
            Console.WriteLine("ready: type screen, click PATH, type PATH TEXT, choose PATH N, wait SECONDS, open URL or quit");
            string line;
            while (!quit && (line = Console.ReadLine()) != null)
            {
                var output = Commands.Run(line);
                if (output == null) break;
                foreach (string l in output) Console.WriteLine(l);
            }
        }
    }
}
