/*
 * Tests the config managers: their rows as loaded from Resources, and replacing those rows with a
 * CSV sheet downloaded from a local SheetServer. Each test gets a fresh data folder through
 * GALAXYMERGE_DATA and a reset player loop, and is reset again when disposed. Download starts a
 * manager's download and runs frames until the callback answers. The private _sheetUrl of each
 * manager is read and set by reflection to point at the loopback server or at a closed port, and
 * restored in finally blocks, because the managers are shared across tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using SwiftGoogleSheetParser;
using UnityEngine.Headless;
using Xunit;

namespace GalaxyMerge.Tests
{
    // Config assets from Resources, and sheet downloads from a sheet service on loopback.
    public class ConfigTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty data folder
        /// and a reset loop.
        /// </summary>
        public ConfigTests()
        {
            Environment.SetEnvironmentVariable("GALAXYMERGE_DATA", Directory.CreateTempSubdirectory("gm-config-").FullName);
            Player.Reset();
        }

        public void Dispose() => Player.Reset();

        [Fact]
        public void ConfigAssetHoldsItsRows()
        {
            var aircraft = AircraftConfigManager.Instance;

            // There is one aircraft row per level up to MaxLevel, and an unknown id gives null,
            // not an exception.
            Assert.Equal(GlobalConfigManager.Main.MaxLevel, aircraft.Items.Count);
            Assert.Equal(1, aircraft.GetById("plane1").Level);
            Assert.Null(aircraft.GetById("no such plane"));
            Assert.Equal(new BigInteger(100), GlobalConfigManager.Main.StartGold.GetValue());
        }

        [Fact]
        public void DownloadReplacesItemsWithParsedRows()
        {
            using var server = new SheetServer();
            var upgrades = UpgradeConfigManager.Instance;
            var inapps = InappConfigManager.Instance;
            var oldUrls = (SheetUrl(upgrades), SheetUrl(inapps));
            try
            {
                SetSheetUrl(upgrades, server.Url + "UpgradeConfigManager.csv");
                SetSheetUrl(inapps, server.Url + "InappConfigManager.csv");
                // Emptied first, so rows found afterwards can only have come from the download.
                upgrades.Items = new List<UpgradeConfig>();
                inapps.Items = new List<InappConfig>();

                Assert.True(Download(upgrades));
                Assert.True(Download(inapps));

                Assert.False(upgrades.IsDownloading);
                Assert.Equal(5, upgrades.Items.Count);
                var damage = upgrades.GetById("damage");
                Assert.Equal(UpgradeType.Damage, damage.UpgradeType);
                Assert.Equal(new BigInteger(500), damage.BasePrice.GetValue());
                Assert.Equal(new BigInteger(1250), damage.Prices[1].GetValue());
                Assert.Equal(0.2f, damage.Multipliers[1]);
                Assert.Equal(1f, damage.MultiplierRange.Max);
                Assert.Equal(InappType.NoAds, inapps.GetById("com.example.galaxymerge.noads").InappType);
            }
            finally
            {
                // Restored even after a failed assertion, so later tests do not read from this
                // test's server.
                SetSheetUrl(upgrades, oldUrls.Item1);
                SetSheetUrl(inapps, oldUrls.Item2);
            }
        }

        [Fact]
        public void FailedDownloadKeepsItems()
        {
            var aircraft = AircraftConfigManager.Instance;
            var items = aircraft.Items;
            var count = items.Count;
            var oldUrl = SheetUrl(aircraft);
            try
            {
                // A port that was free a moment ago and is now closed, so the request should fail
                // to connect.
                SetSheetUrl(aircraft, $"http://127.0.0.1:{FreePort()}/AircraftConfigManager.csv");

                Assert.False(Download(aircraft));

                Assert.False(aircraft.IsDownloading);
                // The same list object is still in place, not a copy with the same rows.
                Assert.Same(items, aircraft.Items);
                Assert.Equal(count, aircraft.Items.Count);
                Assert.NotNull(aircraft.GetById("plane1"));
            }
            finally
            {
                SetSheetUrl(aircraft, oldUrl);
            }
        }

        // The download runs on a background task and answers on the player loop: run frames until it does.
        private static bool? Download(DownloadableObject sheet)
        {
            bool? result = null;
            sheet.StartDownloading(ok => result = ok);
            var deadline = DateTime.UtcNow.AddSeconds(10);
            // Wall-clock deadline of ten seconds, with a frame run every 5 ms; on timeout it
            // returns null, which both Assert.True and Assert.False reject.
            while (result == null && DateTime.UtcNow < deadline)
            {
                Player.Frame();
                Thread.Sleep(5);
            }
            return result;
        }

        /// <summary>
        /// GetField on the closed generic type SheetDictionary&lt;T&gt; finds the private instance
        /// field _sheetUrl.
        /// </summary>
        private static FieldInfo SheetUrlField<T>() where T : class, IUniqueItem, new() =>
            typeof(SheetDictionary<T>).GetField("_sheetUrl", BindingFlags.Instance | BindingFlags.NonPublic);

        private static string SheetUrl<T>(SheetDictionary<T> sheet) where T : class, IUniqueItem, new() =>
            (string)SheetUrlField<T>().GetValue(sheet);

        private static void SetSheetUrl<T>(SheetDictionary<T> sheet, string url) where T : class, IUniqueItem, new() =>
            SheetUrlField<T>().SetValue(sheet, url);

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read back and released once the
            // listener stops.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
