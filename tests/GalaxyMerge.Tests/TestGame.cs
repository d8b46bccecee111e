using System;
using System.IO;
using System.Linq;
using GalaxyMerge.View.UI;
using UnityEngine.Headless;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>
    /// A game started as the app starts: its own profile folder (a fresh one unless given), a new
    /// player and game state, a seeded Random, scene 0 built through the project's start, and frames
    /// run until loading is over and GlobalController has initialised (the HUD shown; on a new profile
    /// the tutorial's first step too). Run drives it with the host's commands.
    /// </summary>
    public class TestGame
    {
        public string Folder { get; }

        public TestGame(string folder = null, int seed = 1)
        {
            Folder = folder ?? Directory.CreateTempSubdirectory("galaxymerge").FullName;
            Environment.SetEnvironmentVariable("GALAXYMERGE_DATA", Folder);
            Player.Reset();
            TestStatics.Reset();
            UnityEngine.Random.InitState(seed);
            Scene0.Register();
            Player.LoadScene(0);

            for (int frame = 0; frame < 30 * 30 && !Started; frame++)
            {
                Player.Frame();
            }

            Assert.True(Started, "GlobalController did not finish initialising");
        }

        /// <summary>
        /// A player past the tutorial: a new game that the cheat marks completed, then whatever play
        /// does, a quit, and the game started again from that folder.
        /// </summary>
        public static TestGame PastTheTutorial(Action<TestGame> play = null)
        {
            var game = new TestGame();
            game.Run("click CheatsWindow.MarkTutorialCompleted");
            play?.Invoke(game);
            game.Run("quit");
            return new TestGame(game.Folder);
        }

        public static bool Started => WindowsManager.Instance != null && Window.Get<GamePlayWindow>().IsShown;

        /// <summary>The commands in turn through the host's command reader; what each did, a line each.</summary>
        public string Run(params string[] commands)
        {
            return string.Join("\n", commands.Select(Commands.Execute));
        }
    }
}
