/*
 * Applies the same gameplay lockdown as the previous no-wait steps and is marked complete
 * immediately, so the session's next Update advances past it.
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
  public class TutorialStep3 : TutorialStep
  {
    bool completed;

    public override void OnStepStart()
    {
      completed = true;
      ShopManager.Instance.FreeDropEnabled = false;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = false;
      WaveController.Instance.CanSpawnWave = false;
    }

    public override bool IsStepDone()
    {
      return completed;
    }

    /// <summary>
    /// Reports completion to the owning session as it advances.
    /// </summary>
    public override void OnStepFinish()
    {
      Session.OnStepComplete();
    }
  }
}
