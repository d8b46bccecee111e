/*
 * Builds the tutorial's list of steps from the saved tutorial progress, so a player who quits
 * partway through resumes at the first unfinished step. Each step calls back into this session
 * through OnStepComplete when it finishes. That callback increments and saves the stored step
 * counter, which is the same counter OnSessionStart reads on the next launch. OnSessionFinish
 * marks the tutorial completed and turns back on every gameplay feature the steps switch off.
 */
using GalaxyMerge.Behaviours;
using GalaxyMerge.Configs;
using GalaxyMerge.Controllers;
using GalaxyMerge.Managers;
using GalaxyMerge.Profile;
using GalaxyMerge.Utils;
using GalaxyMerge.View.UI;
using ZalraTia;
using UnityEngine;

namespace GalaxyMerge.Tutorial
{
    public class TutorialSession0: TutorialSession
    {
        /// <summary>
        /// Each check compares the saved counter with that step's zero-based position, so only
        /// unfinished steps are queued, in order. For example, a saved Step of 0 queues all
        /// thirteen steps. A saved Step of 5 skips steps 1 to 5 and queues steps 6 to 13. A value
        /// above 12 queues nothing.
        /// </summary>
        public override void OnSessionStart()
        {
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 0)
                Steps.Add(new TutorialStep1());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 1)
                Steps.Add(new TutorialStep2());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 2)
                Steps.Add(new TutorialStep3());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 3)
                Steps.Add(new TutorialStep4());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 4)
                Steps.Add(new TutorialStep5());

            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 5)
                Steps.Add(new TutorialStep6());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 6)
                Steps.Add(new TutorialStep7());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 7)
                Steps.Add(new TutorialStep8());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 8)
                Steps.Add(new TutorialStep9());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 9)
                Steps.Add(new TutorialStep10());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 10)
                Steps.Add(new TutorialStep11());
            
            if(ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 11)
                Steps.Add(new TutorialStep12());

            if (ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step <= 12)
                Steps.Add(new TutorialStep13());
            
            // The back-reference is set only after every step has been added. The steps call
            // Session.OnStepComplete in OnStepFinish, so a step without it could not report its
            // completion.
            foreach (var step in Steps)
            {
                step.Session = this;
            }
        }

        public override void OnSessionFinish()
        {
            // Completed is set before Save so that the completed flag is written to the profile in
            // the same save.
            ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Completed = true;
            SingletonBehaviour<IngameAssistLogic>.Instance.ActivateAssistLogic(true);
            ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Save();

            // These flags reverse the restrictions the steps apply in OnStepStart, such as free
            // drops, boosters, buttons, buying, dragging and waves, which the steps switch off or
            // on in different combinations.
            SingletonBehaviour<ShopManager>.Instance.FreeDropEnabled = true;
            SingletonBehaviour<BoosterController>.Instance.CanSpawnBooster = true;
            Window.Get<GamePlayWindow>().EnableAllButtons(true);
            MergeController.Instance.CanBuySuggested = true;
            MergeController.Instance.CanDrag = true;
            SingletonBehaviour<WaveController>.Instance.CanSpawnWave = true;
            
            Debug.Log("Tutorial was finished");
        }

        public override void OnStepComplete()
        {
            // The log shows the counter before the increment. Finishing step index 0 logs "Step 0
            // finished" and stores 1, so the next OnSessionStart skips TutorialStep1.
            Debug.Log($"Step {ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step} finished");
            ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Data.Step++;
            ProfileNode<TutorialData.TutorialDataContainer, TutorialData>.Save();
            // Both the tutorial node and the whole profile are saved on every step, so progress
            // survives a crash between steps.
            ProfileManager.Save();
        }
    }
}
