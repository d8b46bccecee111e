/*
 * Persisted tutorial progress; the default is not completed, at step 0.
 */
using UnityEngine;

namespace GalaxyMerge.Profile
{
	public class TutorialData : ProfileNode<TutorialData.TutorialDataContainer, TutorialData>
	{
		[System.Serializable]
		public class TutorialDataContainer
		{
			public bool Completed;
			public int Step;
			public bool NewTutorialCompleted;
		}

		public override TutorialDataContainer GetDefaultData()
		{
			// Step is also the gate for every node's Save, which writes nothing while Step is 7 or
			// less.
			return new TutorialDataContainer();
		}
	}
}
