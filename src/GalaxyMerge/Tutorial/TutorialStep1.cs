/*
 * Teaches buying and merging. The step locks most gameplay, shows a welcome dialogue, places a
 * level-1 aircraft in slot 5 and points a finger at the buy button. After the purchase it points a
 * repeating drag hint from the placed aircraft to the bought one. The merge unlocks the
 * aircraft-unlock window. The step counts as done once that window closes. Each handler
 * unsubscribes itself before wiring the next, so every stage runs once.
 */
using System.Collections;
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
    public class TutorialStep1: TutorialStep
    {
        /// <summary>
        /// Set only in CompleteStep. IsStepDone reports this value.
        /// </summary>
        private bool completed;
        private bool _mergedPlanes;
        /// <summary>
        /// _aircraft1 is the aircraft placed by the tutorial. _aircraft2 is the one the player
        /// buys. They are the start and end points of the drag hint.
        /// </summary>
        private AircraftBehaviour _aircraft1;
        private AircraftBehaviour _aircraft2;

        private DialogueWindow dialogueWindow;
        
        public override void OnStepStart()
        {
            // Buying the suggested aircraft is the only action left enabled. Dragging stays off
            // until the purchase so the player cannot merge early.
            SingletonBehaviour<ShopManager>.Instance.FreeDropEnabled = false;
            SingletonBehaviour<BoosterController>.Instance.CanSpawnBooster = false;
            Window.Get<GamePlayWindow>().EnableAllButtons(false);
            MergeController.Instance.CanBuySuggested = true;
            MergeController.Instance.CanDrag = false;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = false;
            
            dialogueWindow = Window.Get<DialogueWindow>();
            dialogueWindow.ShowDialogue("Welcome aboard, new Captain, nya!");
            
            // The handler is attached after ShowDialogue and removes itself on its first call.
            dialogueWindow.OnDialogueEnd += BuySuggestedStep;
        }

        private void BuySuggestedStep()
        {
            dialogueWindow.OnDialogueEnd -= BuySuggestedStep;
            
            // A level-1 aircraft is placed in slot 5 so the player's purchase gives a matching
            // pair to merge.
            SingletonBehaviour<AircraftController>.Instance.AddAircraftToSlot(SheetDictionarySingleton<AircraftConfig, AircraftConfigManager>.Instance.GetByLevel(1), SingletonBehaviour<AircraftController>.Instance.Merger.GetSlot(5), out _aircraft1);
            SingletonBehaviour<TutorialController>.Instance.ShowFingerClickAnim(MergeController.Instance.BuyButton.transform, 2f, true);
            
            SingletonBehaviour<AircraftController>.Instance.OnBuySuggested += MergePlanesStep;
        }

        private void MergePlanesStep()
        {
            SingletonBehaviour<AircraftController>.Instance.OnBuySuggested -= MergePlanesStep;

            // The loop keeps the last aircraft in the list that is not _aircraft1. This assumes
            // the board holds only the placed aircraft and the bought one at this point.
            foreach (var aircraft in SingletonBehaviour<AircraftController>.Instance.Aircrafts)
            {
                if(aircraft != _aircraft1)
                    _aircraft2 = aircraft;
            }
            
            SingletonBehaviour<TutorialController>.Instance.StopFingerAnim();
            MergeController.Instance.CanDrag = true;
            MergeController.Instance.CanBuySuggested = false;
            // The hint coroutine starts before the merge handler is attached. It stops on its own
            // once OnPlanesMerged sets _mergedPlanes.
            SwiftRoutine.Start(MergePlanesCoroutine());
            SingletonBehaviour<AircraftController>.Instance.Merger.OnItemsMerged += OnPlanesMerged;
        }

        /// <summary>
        /// The drag hint repeats about every 3 seconds: a 0.5 s pause, the hint, then 2.5 s. The
        /// check after the first pause stops the hint if the merge happened during that pause.
        /// </summary>
        private IEnumerator MergePlanesCoroutine()
        {
            while (!_mergedPlanes)
            {
                yield return new WaitForSeconds(0.5f);
                if (_mergedPlanes)
                    yield break;
                
                SingletonBehaviour<TutorialController>.Instance.ShowFingerDragAnim(_aircraft1.transform, _aircraft2.transform.position, 1f, false);
                
                yield return new WaitForSeconds(2.5f);
            }
        }

        private void OnPlanesMerged(IMergeItem item)
        {
            SingletonBehaviour<AircraftController>.Instance.Merger.OnItemsMerged -= OnPlanesMerged;
            
            _mergedPlanes = true;
            SingletonBehaviour<TutorialController>.Instance.StopFingerAnim();
            
            // The step does not complete on the merge itself. It waits for the aircraft-unlock
            // window that follows to be closed.
            Window.Get<AircraftUnlockWindow>().OnWindowClosed += CompleteStep;
        }
        
        private void CompleteStep()
        {
            Window.Get<AircraftUnlockWindow>().OnWindowClosed -= CompleteStep;
            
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
