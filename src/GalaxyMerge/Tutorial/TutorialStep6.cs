/*
 * Tutorial step that allows only free drops and dragging, sets the last free drop time and
 * finishes two seconds after the first free drop. It raises FreeAircraft on the config for the
 * highest aircraft level at start and lowers it again on the drop, so the increase lasts only
 * until the drop.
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
  public class TutorialStep6 : TutorialStep
  {
    bool completed;

    public override void OnStepStart()
    {
      ShopManager.Instance.FreeDropEnabled = true;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = false;
      ShopManager.Instance.OnFreeDrop += CompleteStep;
      // The last free drop time is set to -10 before the step waits for OnFreeDrop.
      ShopManager.Instance.SetLastFreeDropTime(-10);
      
      var conf = AircraftConfigManager.Instance.GetByLevel(ProfileNode<ShopData.ShopDataContainer, ShopData>.Data.HighestAircraftLevel);
      conf.FreeAircraft++;
    }

    private void CompleteStep()
    {
      ShopManager.Instance.FreeDropEnabled = false;
      ShopManager.Instance.OnFreeDrop -= CompleteStep;
      SwiftRoutine.Start(WaitCoroutine());
      // Dragging is locked during the 2 s wait that follows.
      MergeController.Instance.CanDrag = false;
      var conf = AircraftConfigManager.Instance.GetByLevel(ProfileNode<ShopData.ShopDataContainer, ShopData>.Data.HighestAircraftLevel);
      conf.FreeAircraft--;
    }

    /// <summary>
    /// Counts down 2 s of frame time, about 120 frames at 60 fps, before marking the step complete.
    /// </summary>
    private IEnumerator WaitCoroutine()
    {
      var t = 2f;
      while (t > 0)
      {
        t -= Time.deltaTime;
        yield return null;
      }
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
