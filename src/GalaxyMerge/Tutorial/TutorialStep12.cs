/*
 * Tutorial step that opens normal play and waits for a completed wave whose Index % 10 is 8. It
 * then walks the player through buying a damage booster with gems before the next waves. Control
 * passes through a chain of one-shot handlers: each unsubscribes itself and subscribes the next,
 * from wave completion to dialogue end, booster window open, gem purchase, window close, and
 * finally the wave outcome. The step is done only when a wave completes after the purchase; a
 * failed wave reruns OnStepStart.
 */
using System.Collections;
using System.Collections.Generic;
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using SwiftGoogleSheetParser;
using ZalraTia;
using UnityEngine;
using UnityEngine.UI;

namespace GalaxyMerge.Tutorial
{
  public class TutorialStep12 : TutorialStep
  {
    bool completed;
    private bool _boughtBooster;
    private DialogueWindow _dialogueWindow;
    private DamageBoosterWindow _boosterWindow;

    public override void OnStepStart()
    {
      Debug.Log("Step 12 started");
      // Booster spawns, daily login and the damage booster button are turned off, so only the flow
      // below opens the booster window.
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(true);
      Window.Get<GamePlayWindow>().DailyLoginButton.interactable = false;
      Window.Get<GamePlayWindow>().DamageBoosterButton.interactable = false;

      MergeController.Instance.CanBuySuggested = true;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = true;
      WaveController.Instance.OnWaveCompleted += WaitForBoss;
    }

    private void WaitForBoss(Wave wave)
    {
      // Only waves with Index % 10 == 8 go on. For example, index 18 gives 8 and continues, while
      // index 19 gives 9 and returns with the handler still subscribed.
      if (wave.Index % 10 != 8)
        return;

      WaveController.Instance.OnWaveCompleted -= WaitForBoss;
      // Spawning stops so no wave runs while the dialogue and the booster purchase are shown.
      WaveController.Instance.CanSpawnWave = false;

      _dialogueWindow = Window.Get<DialogueWindow>();
      _dialogueWindow.ShowDialogue("Captain, use energy crystals to power up weapons!");
      _dialogueWindow.OnDialogueEnd += DamageBooster;
    }

    private void DamageBooster()
    {
      _dialogueWindow.OnDialogueEnd -= DamageBooster;
      var playWindow = Window.Get<GamePlayWindow>();
      playWindow.DamageBoosterButton.interactable = true;
      TutorialController.Instance.ShowFingerClickAnim(playWindow.DamageBoosterButton.transform, 1f, true);

      _boosterWindow = Window.Get<DamageBoosterWindow>();
      _boosterWindow.OnWindowOpen += DamageBoosterWindowOpened;
    }

    private void DamageBoosterWindowOpened()
    {
      _boosterWindow.OnWindowOpen -= DamageBoosterWindowOpened;
      // BlockExit stays true until OnBoosterBought sets it back to false after the gem purchase.
      _boosterWindow.BlockExit = true;

      // Adds one booster's gem price to the balance before the finger points at the gem purchase.
      ShopManager.Instance.Gems += GlobalConfigManager.Main.DamageBoosterGemPrice;

      TutorialController.Instance.StopFingerAnim();
      SwiftRoutine.Start(PointFingerAtBuyForGems());
      _boosterWindow.OnBuyForGems += OnBoosterBought;
    }

    /// <summary>
    /// Shows the finger on the gem button about every 2 s (a 0.5 s wait, the hint, then a 1.5 s
    /// wait) until OnBoosterBought sets _boughtBooster.
    /// </summary>
    IEnumerator PointFingerAtBuyForGems()
    {
      while (!_boughtBooster)
      {
        yield return new WaitForSeconds(.5f);
        TutorialController.Instance.ShowFingerClickAnim(_boosterWindow.GemButton.transform);
        yield return new WaitForSeconds(1.5f);
      }
    }

    private void OnBoosterBought()
    {
      _boughtBooster = true;
      _boosterWindow.OnBuyForGems -= OnBoosterBought;
      _boosterWindow.BlockExit = false;
      TutorialController.Instance.StopFingerAnim();
      _boosterWindow.OnWindowClosed += BossFight;
    }

    private void BossFight()
    {
      _boosterWindow.OnWindowClosed -= BossFight;

      WaveController.Instance.CanSpawnWave = true;
      WaveController.Instance.OnWaveCompleted += CompleteStep;
      WaveController.Instance.OnWaveFailed += RestartStage;
    }

    /// <summary>
    /// A failed wave drops both outcome handlers and reruns OnStepStart. That turns spawning back
    /// on and waits again for a wave with Index % 10 == 8.
    /// </summary>
    private void RestartStage(Wave wave)
    {
      WaveController.Instance.OnWaveCompleted -= CompleteStep;
      WaveController.Instance.OnWaveFailed -= RestartStage;

      OnStepStart();
    }

    /// <summary>
    /// Any wave completed after the purchase ends the step; the session's Update then sees
    /// completed and advances.
    /// </summary>
    private void CompleteStep(Wave wave)
    {
      WaveController.Instance.OnWaveCompleted -= CompleteStep;
      WaveController.Instance.OnWaveFailed -= RestartStage;
      completed = true;
    }

    public override bool IsStepDone()
    {
      return completed;
    }

    /// <summary>
    /// Called by the session while advancing; it needs Session assigned, because the parameterless
    /// constructor leaves it null.
    /// </summary>
    public override void OnStepFinish()
    {
      Debug.Log("Step 12 finished");
      Session.OnStepComplete();
    }
  }
}
