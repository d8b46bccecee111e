/*
 * Runs a tutorial as an ordered chain of steps. Prepare copies the Steps list into a queue and
 * starts the first step, and each Update call advances once the current step reports it is done.
 * Advancing finishes the current step, then starts the next queued one, or calls OnSessionFinish
 * when the queue is empty.
 */
using System.Collections.Generic;
using GalaxyMerge.Controllers;
using UnityEngine;

namespace GalaxyMerge.Tutorial
{
  public abstract class TutorialSession
  {
    protected TutorialStep _currentStep;

    protected List<TutorialStep> Steps = new List<TutorialStep>();
    private readonly Queue<TutorialStep> _steps = new Queue<TutorialStep>();

    public abstract void OnSessionStart();
    public abstract void OnSessionFinish();
    public abstract void OnStepComplete();

    public void Update()
    {
      if (_currentStep != null && _currentStep.IsStepDone())
      {
        ProceedToNextStep();
      }
    }

    public void Prepare()
    {
      // Clearing first lets Prepare restart from the full Steps list with no leftover queued
      // steps; with an empty list, ProceedToNextStep goes straight to OnSessionFinish.
      _steps.Clear();
      foreach (var step in Steps)
      {
        _steps.Enqueue(step);
      }
      ProceedToNextStep();
      OnPrepare();
    }

    public void OnPrepare()
    {
    }

    protected void ProceedToNextStep()
    {
      if (_currentStep != null)
      {
        _currentStep.OnStepFinish();
      }

      // Nulled before the empty check so that after the last step Update finds no current step and
      // stops polling.
      _currentStep = null;
      if (_steps.Count == 0)
      {
        OnSessionFinish();
        return;
      }

      _currentStep = _steps.Dequeue();
      _currentStep.OnStepStart();
      Debug.Log("Step proceeded");
    }
  }

  public abstract class TutorialStep
  {
    public TutorialSession Session;

    public TutorialStep(TutorialSession session)
    {
      Session = session;
    }

    public TutorialStep()
    {
    }

    public abstract void OnStepStart();

    public abstract bool IsStepDone();

    public abstract void OnStepFinish();
  }
}
