/*
 * Tutorial step that opens normal play with the shop as the only gameplay button enabled. It waits
 * for one wave to complete, then stops spawning and shows an upgrade dialogue, and it completes
 * when that dialogue ends.
 */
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
  public class TutorialStep9 : TutorialStep
  {
    bool completed;
    private DialogueWindow dialogueWindow;

    public override void OnStepStart()
    {
      ShopManager.Instance.FreeDropEnabled = true;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      Window.Get<GamePlayWindow>().ShopButton.interactable = true;
      MergeController.Instance.CanBuySuggested = true;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = true;
      WaveController.Instance.OnWaveCompleted += CompleteWave;
    }

    private void CompleteWave(Wave wave)
    {
      // Unsubscribing first means only the first completed wave triggers the dialogue.
      WaveController.Instance.OnWaveCompleted -= CompleteWave;
      // Spawning is halted so no wave runs while the upgrade dialogue is open.
      WaveController.Instance.CanSpawnWave = false;
      
      dialogueWindow = Window.Get<DialogueWindow>();
      dialogueWindow.ShowDialogue("Captain, you have an upgrade available!");
      dialogueWindow.OnDialogueEnd += CompleteStep;
    }

    private void CompleteStep()
    {
      dialogueWindow.OnDialogueEnd -= CompleteStep;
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
