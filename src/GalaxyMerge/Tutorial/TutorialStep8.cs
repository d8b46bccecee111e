/*
 * Tutorial step that locks everything except dragging. For each aircraft whose box is active, it
 * shows a finger hint and waits for that box to open.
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
  public class TutorialStep8: TutorialStep
  {
    bool completed;
    private AircraftBehaviour _aircraft;

    public override void OnStepStart()
    {
      ShopManager.Instance.FreeDropEnabled = false;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = false;
      
      // If no aircraft has an active box, no handler is subscribed and completed stays false.
      foreach (var aircraft in AircraftController.Instance.Aircrafts)
      {
        if (aircraft.BoxIsActive())
        {
          _aircraft = aircraft;
          // Start and target are the same position, so the drag hint stays on the aircraft.
          TutorialController.Instance.ShowFingerDragAnim(aircraft.CachedTransform, aircraft.CachedTransform.position, 1f, true);
          _aircraft.OnBoxOpened += CompleteStep;
        }
      }
    }

    private void CompleteStep()
    {
      _aircraft.OnBoxOpened -= CompleteStep;
      completed = true;
      TutorialController.Instance.StopFingerAnim();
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
