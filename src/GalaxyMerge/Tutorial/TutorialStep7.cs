/*
 * Tutorial step that locks all gameplay, shows a dialogue inviting the player to look inside, and
 * completes when that dialogue ends.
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
using UnityEngine.UI;

namespace GalaxyMerge.Tutorial
{
  public class TutorialStep7 : TutorialStep
  {
    bool completed;

    public override void OnStepStart()
    {
      ShopManager.Instance.FreeDropEnabled = false;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = false;
      WaveController.Instance.CanSpawnWave = false;
      var dialog = Window.Get<DialogueWindow>();
      dialog.ShowDialogue("What is it? Let's take a look inside!");
      dialog.OnDialogueEnd += CompleteStep;
    }

    private void CompleteStep()
    {
      completed = true;
      // Fetches the window again to unsubscribe, which relies on Window.Get returning the instance
      // that was subscribed in OnStepStart.
      Window.Get<DialogueWindow>().OnDialogueEnd -= CompleteStep;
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
