/*
 * Tutorial step that resumes play with boosters allowed. When the first booster spawns, it pauses
 * waves, shows a dialogue and points the finger at the dropped booster until the booster window
 * opens. It then points at the activation button and completes when the window closes, which turns
 * wave spawning back on and clears StopBooster.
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
  public class TutorialStep13 : TutorialStep
  {
    bool completed;
    private bool boosterClicked;
    private DialogueWindow _dialogueWindow;
    private BoosterWindow _boosterWindow;

    public override void OnStepStart()
    {
      Window.Get<GamePlayWindow>().EnableAllButtons(true);

      MergeController.Instance.CanBuySuggested = true;
      MergeController.Instance.CanDrag = true;
      WaveController.Instance.CanSpawnWave = true;
      BoosterController.Instance.CanSpawnBooster = true;
      BoosterController.Instance.OnBoosterSpawn += BoosterSpawned;

      _dialogueWindow = Window.Get<DialogueWindow>();
      _boosterWindow = Window.Get<BoosterWindow>();
    }

    /// <summary>
    /// Runs once: it unsubscribes itself, so later booster spawns do not repeat the flow.
    /// </summary>
    private void BoosterSpawned()
    {
      WaveController.Instance.CanSpawnWave = false;
      BoosterController.Instance.OnBoosterSpawn -= BoosterSpawned;
      SwiftRoutine.Start(AnimateBooster());
      _dialogueWindow.OnDialogueEnd += OnDialogueEnd;
    }

    IEnumerator AnimateBooster()
    {
      yield return new WaitForSeconds(.5f);
      _dialogueWindow.ShowDialogue("What is it flying over there?");
      // Stops the booster partway through its float time. For example, a BoosterFloatingDuration
      // of 10 stops it after 0.5 + 4 = 4.5 s from the spawn.
      yield return new WaitForSeconds(GlobalConfigManager.Main.BoosterFloatingDuration / 2.5f);
      BoosterController.Instance.StopBooster = true;
    }

    private void OnDialogueEnd()
    {
      _dialogueWindow.OnDialogueEnd -= OnDialogueEnd;
      SwiftRoutine.Start(PointAtBooster());
      _boosterWindow.OnWindowOpen += OnWindowShown;
    }

    /// <summary>
    /// Re-shows the finger on the drop every 3 s until OnWindowShown sets boosterClicked.
    /// </summary>
    IEnumerator PointAtBooster()
    {
      while (!boosterClicked)
      {
        TutorialController.Instance.ShowFingerClickAnim(BoosterController.Instance.Drop.transform);
        yield return new WaitForSeconds(3f);
      }
    }

    private void OnWindowShown()
    {
      boosterClicked = true;
      _boosterWindow.OnWindowOpen -= OnWindowShown;

      TutorialController.Instance.StopFingerAnim();
      TutorialController.Instance.ShowFingerClickAnim(_boosterWindow.ActivationButton.transform, 1f, true);
      _boosterWindow.OnWindowClosed += CompleteStep;
    }

    /// <summary>
    /// Undoes the pause from BoosterSpawned: waves spawn again and StopBooster is cleared.
    /// </summary>
    private void CompleteStep()
    {
      _boosterWindow.OnWindowClosed -= CompleteStep;
      completed = true;
      WaveController.Instance.CanSpawnWave = true;
      BoosterController.Instance.StopBooster = false;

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
