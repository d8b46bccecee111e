using System;
using System.IO;
using System.Numerics;
using GalaxyMerge.Model;
using GalaxyMerge.Profile;
using UnityEngine.Headless;
using Xunit;

namespace GalaxyMerge.Tests
{
    /// <summary>The profile's nodes written to the PlayerPrefs file and read back after a restart.</summary>
    public class ProfileTests
    {
        private static void Launch(string folder)
        {
            Environment.SetEnvironmentVariable("GALAXYMERGE_DATA", folder);
            Player.Reset();
            TestStatics.Reset();
        }

        [Fact]
        public void SavedNodesSurviveARestart()
        {
            var folder = Directory.CreateTempSubdirectory("galaxymerge-profile").FullName;
            Launch(folder);
            TutorialData.Data.Step = 8;
            ShopData.Data.Gold = new SerializedBigInteger(12345);
            ShopData.Data.HighestAircraftLevel = 4;
            ShopData.Save();
            TutorialData.Save();
            ProfileManager.Save();

            Launch(folder);
            Assert.Equal(new BigInteger(12345), ShopData.Data.Gold.GetValue());
            Assert.Equal(4, ShopData.Data.HighestAircraftLevel);
            Assert.Equal(8, TutorialData.Data.Step);
        }

        [Fact]
        public void NodesAreNotWrittenBeforeTheTutorialPassesStepSeven()
        {
            var folder = Directory.CreateTempSubdirectory("galaxymerge-profile").FullName;
            Launch(folder);
            TutorialData.Data.Step = 7;
            ShopData.Data.HighestAircraftLevel = 4;
            ShopData.Save();
            ProfileManager.Save();

            Launch(folder);
            Assert.Equal(1, ShopData.Data.HighestAircraftLevel);
        }

        [Fact]
        public void DeleteAllStartsANewProfile()
        {
            var folder = Directory.CreateTempSubdirectory("galaxymerge-profile").FullName;
            Launch(folder);
            TutorialData.Data.Step = 9;
            TutorialData.Save();
            ProfileManager.Save();
            ProfileManager.DeleteAll();

            Launch(folder);
            Assert.Equal(0, TutorialData.Data.Step);
        }
    }
}
