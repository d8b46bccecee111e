/*
 * Runs the tutorial boss fight. Gameplay runs normally until wave index 8 completes. Spawning then
 * pauses for a warning dialogue and resumes when the dialogue ends. While the boss fight runs, a
 * boss-HP hook raises the boss's health once, when it first falls low. Whichever happens first, a
 * kill or a failure, shows its own dialogue. Closing that dialogue restores spawning and completes
 * the step, so the step finishes whether or not the boss is beaten.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using SwiftGoogleSheetParser;
using ZalraTia;
using UnityEngine;

namespace GalaxyMerge.Tutorial
{
    public class TutorialStep11: TutorialStep
    {
        private bool completed;
        private DialogueWindow dialogueWindow;
        private EnemyBehaviour _boss;
        /// <summary>
        /// Guards KeepBossAlive so the health boost is applied at most once per step.
        /// </summary>
        private bool _addedHealth;
        
        public override void OnStepStart()
        {
            SingletonBehaviour<BoosterController>.Instance.CanSpawnBooster = false;
            // All buttons are enabled except daily login and the damage booster, which stay
            // disabled.
            Window.Get<GamePlayWindow>().EnableAllButtons(true);
            Window.Get<GamePlayWindow>().DailyLoginButton.interactable = false;
            Window.Get<GamePlayWindow>().DamageBoosterButton.interactable = false;
            MergeController.Instance.CanBuySuggested = true;
            MergeController.Instance.CanDrag = true;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = true;
            SingletonBehaviour<WaveController>.Instance.OnWaveCompleted += WaitForBoss;
        }

        private void WaitForBoss(Wave wave)
        {
            // Completions of other waves are ignored. The handler stays attached until the wave
            // with index 8 completes.
            if(wave.Index != 8)
                return;
            
            SingletonBehaviour<WaveController>.Instance.OnWaveCompleted -= WaitForBoss;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = false;
            
            dialogueWindow = Window.Get<DialogueWindow>();
            dialogueWindow.ShowDialogue("Here comes the real opponent. But hurry up, we've only got 30 seconds to win!");
            dialogueWindow.OnDialogueEnd += BossFight;
            
            // The HP hook is attached here, before spawning resumes in BossFight, so it is already
            // in place when the boss wave starts.
            SingletonBehaviour<WaveController>.Instance.OnBossHPChanged += KeepBossAlive;
        }

        /// <summary>
        /// The first call that finds any active enemy takes ActiveEnemies[0] as the boss. When that
        /// enemy's Hp is at or below IdealDamage scaled by 30, it is reset to IdealDamage scaled by
        /// TutorBossHP and refilled to full. _addedHealth keeps this to one reset.
        /// </summary>
        private void KeepBossAlive(float bossHp)
        {
            if (_boss == null && SingletonBehaviour<EnemyController>.Instance.ActiveEnemies.Count > 0)
            {
                _boss = SingletonBehaviour<EnemyController>.Instance.ActiveEnemies[0];
            }
            
            if (_boss != null && !_addedHealth && _boss.Hp <=
                SingletonBehaviour<DebugDamageInfo>.Instance.IdealDamage.MultiplyByFloat(30f, 1000))
            {
                _addedHealth = true;
                
                _boss.Hp = SingletonBehaviour<DebugDamageInfo>.Instance.IdealDamage.MultiplyByFloat(SheetSingleton<GlobalConfig, GlobalConfigManager>.Main.TutorBossHP, 1000);
                _boss.CurrentHp = _boss.Hp;
            }
        }

        private void BossFight()
        {
            dialogueWindow.OnDialogueEnd -= BossFight;
            
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = true;
            
            SingletonBehaviour<WaveController>.Instance.OnWaveFailed += BossFailed;
            // Both outcomes are subscribed together. Each handler removes both, so only the first
            // result of the fight is handled.
            SingletonBehaviour<WaveController>.Instance.OnWaveCompleted += BossKilled;
        }

        /// <summary>
        /// This runs on the first wave completion after BossFight and does not check the wave
        /// index.
        /// </summary>
        private void BossKilled(Wave wave)
        {
            SingletonBehaviour<WaveController>.Instance.OnWaveFailed -= BossFailed;
            SingletonBehaviour<WaveController>.Instance.OnWaveCompleted -= BossKilled;
            
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = false;
            dialogueWindow.ShowDialogue("Wow! I didn't really expect you'd get him. Great job!");
            dialogueWindow.OnDialogueEnd += CompleteStep;
        }

        private void BossFailed(Wave wave)
        {
            SingletonBehaviour<WaveController>.Instance.OnWaveFailed -= BossFailed;
            SingletonBehaviour<WaveController>.Instance.OnWaveCompleted -= BossKilled;
            
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = false;
            dialogueWindow.ShowDialogue("He got away! But don't worry, we'll get him next time!");
            dialogueWindow.OnDialogueEnd += CompleteStep;
        }

        private void CompleteStep()
        {
            // Spawning is resumed here because both BossKilled and BossFailed stop it before
            // showing their dialogue.
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = true;
            dialogueWindow.OnDialogueEnd -= CompleteStep;
            
            SingletonBehaviour<WaveController>.Instance.OnBossHPChanged -= KeepBossAlive;
            
            completed = true;
        }

        public override bool IsStepDone()
        {
            return completed;
        }

        public override void OnStepFinish()
        {
            Session.OnStepComplete();
        }
    }
}
