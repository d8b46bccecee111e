/*
 * Shop panel that lists the aircraft configs from the sheet-backed AircraftConfigManager. Init
 * binds SetItems to GlobalController's init-done event. After each setup, when a rewarded video is
 * ready, the item for the highest-cost gold aircraft is marked free, and the upgrades window
 * refreshes its resource text.
 */
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using SwiftGoogleSheetParser;
using UnityEngine;

namespace GalaxyMerge.View.UI
{
	public class AircraftShopWindowPanel : ShopWindowPanel<AircraftConfig, AircraftShopItem>
	{
		private UpgradesWindow _upgradesWindow;

		public override void Init()
		{
			base.Init();
			GlobalController.Instance.OnInitDone += SetItems;
			_upgradesWindow = Window.Get<UpgradesWindow>();
		}

		protected override void OnSetUpDone()
		{
			if (ShopManager.Instance.IsVideoAdReady(Swift.Ads.AdType.Rewarded))
			{
				var aircraftConfig = ShopManager.Instance.GetHighestCostAircraftForGold();
				for (var i = 0; i < Items.Count; i++)
				{
					var item = Items[i];
					// Compares by reference, and only the first matching item is made free.
					if (item.Item == aircraftConfig)
					{
						item.SetFree();
						break;
					}
				}
			}

			// Looks the window up again if the lookup during Init returned null.
			if (_upgradesWindow == null)
			{
				_upgradesWindow = Window.Get<UpgradesWindow>();
			}
			_upgradesWindow.UpdateResourcesText();
		}

		protected override List<AircraftConfig> GetConfigs()
		{
			return SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.Items;
		}
	}
}
