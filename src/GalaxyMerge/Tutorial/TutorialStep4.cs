/*
 * Tutorial step that locks everything except dragging and keeps animating a finger that drags the
 * first aircraft toward a fixed point until the merger reports an activated item. Activation locks
 * dragging too and spawns one enemy with 25 HP. A kill then grants the configured start gold both
 * as earned gold and to the shop balance, and completes the step.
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
  public class TutorialStep4 : TutorialStep
  {
    bool completed;
    private bool _activatedPlane;
    AircraftBehaviour _aircraft;
    
    /// <summary>
    /// Fixed target of the drag hint; it is not read from the scene.
    /// </summary>
    Vector3 _battlePoint = new Vector3(0,4,0);

    public override void OnStepStart()
    {
      ShopManager.Instance.FreeDropEnabled = false;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = false;

      // Expects at least one aircraft; the hint is drawn from the aircraft at index 0.
      _aircraft = AircraftController.Instance.Aircrafts[0];
      SwiftRoutine.Start(FingerCoroutine());
      AircraftController.Instance.Merger.OnItemActivated += OnPlaneActivation;
    }

    IEnumerator FingerCoroutine()
    {
      // Replays the 2 s drag animation every 3.5 s until an activation sets _activatedPlane.
      while (!_activatedPlane)
      {
        TutorialController.Instance.ShowFingerDragAnim(_aircraft.transform, _battlePoint, 2f, false);
        yield return new WaitForSeconds(3.5f);
      }
    }

    /// <summary>
    /// Any activated item counts, not only _aircraft; the handler unsubscribes itself so it runs
    /// once.
    /// </summary>
    private void OnPlaneActivation(IMergeItem item)
    {
      AircraftController.Instance.Merger.OnItemActivated -= OnPlaneActivation;
      _activatedPlane = true;
      
      TutorialController.Instance.StopFingerAnim();
      ShopManager.Instance.FreeDropEnabled = false;
      BoosterController.Instance.CanSpawnBooster = false;
      Window.Get<GamePlayWindow>().EnableAllButtons(false);
      MergeController.Instance.CanBuySuggested = false;
      MergeController.Instance.CanDrag = false;
      WaveController.Instance.CanSpawnWave = false;
      EnemyController.Instance.SpawnEnemy(new EnemySpawn()
      {
        Hp = 25,
        Id = "small"
      });
      MergeController.Instance.CanDrag = false;
      // Any enemy kill completes the step; wave spawning is off at this point.
      EnemyController.Instance.OnEnemyKilled += CompleteStep;

    }

    private void CompleteStep(EnemyBehaviour enemy)
    {
      EnemyController.Instance.OnEnemyKilled -= CompleteStep;
      // StartGold.GetValue() is read twice, once for each counter.
      GoldEarningController.Instance.AddEarnedGold(GlobalConfigManager.Main.StartGold.GetValue());
      ShopManager.Instance.Gold += GlobalConfigManager.Main.StartGold.GetValue();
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
