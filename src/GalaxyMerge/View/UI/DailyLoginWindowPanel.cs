/*
 * Daily login panel with one item per DailyLoginConfig. After setup it lights the streak nodes up
 * to CurrentStreak and, when ReadyToReceive holds, marks the current day's item available.
 * CheckReward runs the same date test and calls ReceiveReward, which updates the streak, grants
 * the day's item through DailyRewardWindow, stores today's date with hours and minutes removed,
 * moves CurrentDay forward in a cycle and saves. When that reward window closes, a second window
 * 0.1 s later grants CurrentStreak gems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Configs;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using SwiftGoogleSheetParser;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.View.UI
{
    public class DailyLoginWindowPanel : ShopWindow<DailyLoginConfig,DailyLoginItem>
    {
        [SerializeField]
        private List<UpgradeNode> nodes = new List<UpgradeNode>();
        [SerializeField] private RectTransform _supportContainer;
        [SerializeField] private RectTransform _commonContainer;
        private Image icon;

        protected override Type GetWindowType()
        {
            return typeof(DailyLoginWindowPanel);
        }

        protected override void OnShow()
        {
            base.OnShow();
            GetComponentInChildren<ScrollRect>().verticalNormalizedPosition = 1f;
       
        }

        private bool ReadyToReceive()
        {
            // Parses the string that ReceiveReward wrote with DateTime.ToString, using the current
            // culture's format.
            DateTime lastDate = DateTime.Parse(DailyLoginData.Data.LastLoginDate);
            DateTime today = DateTime.Now;
            if((today - lastDate).TotalDays >= 1 )
            {
                if((today-lastDate).TotalDays < 2)
                {
                    return true;
                }
            }
            if((today-lastDate).TotalDays >= 2 || DailyLoginData.Data.CurrentDay == 0)
            {
                return true;
            }

            return false;
        }
        

        public void CheckReward()
        {
            DateTime lastDate = DateTime.Parse(DailyLoginData.Data.LastLoginDate);
            DateTime today = DateTime.Now;
            // A gap of 1 up to 2 days keeps the streak. A gap of 2 or more days, or a first claim
            // with CurrentDay 0, starts it again at 1. A gap under a day with CurrentDay set
            // grants nothing. ReadyToReceive uses the same bands.
            if((today - lastDate).TotalDays >= 1 )
            {
                if((today-lastDate).TotalDays < 2)
                {
                    ReceiveReward(true);
                    return;
                }
            }
            if((today-lastDate).TotalDays >= 2 || DailyLoginData.Data.CurrentDay == 0)
            {
                ReceiveReward(false);
            }
       
        }

        private void ReceiveReward(bool keepStreak)
        {
            if(DailyLoginData.Data.CurrentDay == 0)
            {
                DailyLoginData.Data.CurrentDay = 1;
            }
            if(keepStreak)
            {
                // The streak is capped at 5, so 3 becomes 4 while 5 stays 5.
                DailyLoginData.Data.CurrentStreak = DailyLoginData.Data.CurrentStreak == 5?5:DailyLoginData.Data.CurrentStreak+1;
            }
            else
            {
                DailyLoginData.Data.CurrentStreak = 1;
            }
            // The reward is granted before CurrentDay moves forward, so ReceiveDailyReward reads
            // the day being claimed.
            ReceiveDailyReward();
            DateTime lastDate = DateTime.Now;
            // Only hours and minutes are taken off, so seconds remain; for example, 14:30:20 is
            // stored as 00:00:20 that day. Measuring from near midnight lets the next claim open
            // early the next calendar day instead of a full 24 hours after the claim.
            lastDate = lastDate.AddHours(-DateTime.Now.Hour);
            lastDate = lastDate.AddMinutes(-DateTime.Now.Minute);
            DailyLoginData.Data.LastLoginDate = lastDate.ToString();
            DailyLoginData.Data.CurrentDay++;
            // Wraps past the last config; for example, with 7 configs, day 8 becomes day 1.
            if (DailyLoginData.Data.CurrentDay > SheetDictionarySingleton<DailyLoginConfig, DailyLoginConfigManager>.Instance.Items.Count)
            {
                DailyLoginData.Data.CurrentDay = 1;
            }
            DailyLoginData.Save();
        }

        private void ReceiveDailyReward()
        {
            // CurrentDay is 1-based, so 1 is subtracted to get the item index.
            int dayIndex = DailyLoginData.Data.CurrentDay-1;
            var window = Window.Get<DailyRewardWindow>();
            DailyLoginConfig item = Items[dayIndex].Item;
            Items[dayIndex].RecieveItem();
            window.ShowReward("Your reward", item.Description, item.PrefabWithEffect);
            // The handler removes itself when it runs, so each close of the reward window leads to
            // one streak reward.
            window.OnWindowClosed += OpeningStreakRewardWindow;
            
        }

        private void OpeningStreakRewardWindow()
        {
            Window.Get<DailyRewardWindow>().OnWindowClosed -= OpeningStreakRewardWindow;
            StartCoroutine(WaitBeforeOpeningStreakRewardWindow());
        }

        private IEnumerator WaitBeforeOpeningStreakRewardWindow()
        {
            // Waits 0.1 s after the close before the same DailyRewardWindow is shown again.
            yield return new WaitForSeconds(0.1f);
            ReceiveStreakReward();
        }

        private void ReceiveStreakReward()
        {
            var window = Window.Get<DailyRewardWindow>();
            int dayIndex = DailyLoginData.Data.CurrentDay-1;
            DailyLoginConfig item = Items[dayIndex].Item;
            int streakReward = DailyLoginData.Data.CurrentStreak;
            // A null prefab makes DailyRewardWindow use its gem prefab, and the gems added equal
            // the streak; for example, a streak of 3 grants 3 gems.
            window.ShowReward("Your reward for login streak", streakReward + " gems", null);
            ShopManager.Instance.Gems += streakReward;
        }

        protected override void OnSetUpDone()
        {
            base.OnSetUpDone();
            for (int i = 0; i < nodes.Count; i++)
            {
                // Node i is lit when the streak is at least i + 1, so a streak of 2 lights nodes 0
                // and 1.
                nodes[i].SetUpgraded(DailyLoginData.Data.CurrentStreak >= i + 1);
            }
            if(ReadyToReceive())
            {
                // CurrentDay 0 means no claim yet and points to the first item, as day 1 does.
                int dayIndex = DailyLoginData.Data.CurrentDay == 0?0:DailyLoginData.Data.CurrentDay-1;
                Items[dayIndex].SetAvailable();
            }
        }

        protected override List<DailyLoginConfig> GetConfigs()
        {
            return SheetDictionarySingleton<DailyLoginConfig, DailyLoginConfigManager>.Instance.Items;
        }
    }
}
