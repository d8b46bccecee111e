/*
 * Lazily loads the single asset of type TM from Resources, using the folder path that TM itself
 * declares.
 */
using UnityEngine;

namespace SwiftGoogleSheetParser
{
	/// <summary>
	/// Sheet dictionary singleton.
	/// </summary>
	public abstract class SheetDictionarySingleton<T, TM> : SheetDictionary<T>
		where TM : SheetDictionarySingleton<T, TM> 
		where T : class, IUniqueItem, new()
	{
		protected abstract string ResourcesFolder { get; }

		private static TM _instance;

		public static TM Instance {
			get {
				if (_instance == null) {
					// A temporary instance exists only to read the abstract folder path and is
					// destroyed right away. The editor uses DestroyImmediate because deferred
					// Destroy cannot run outside play mode.
					var dumb = CreateInstance<TM>();
					dumb.name = typeof(TM).Name;
                    var path = dumb.ResourcesFolder;
                    if (Application.isEditor)
						DestroyImmediate(dumb);
					else
						Destroy(dumb);
					_instance = Resources.Load<TM>(path);
					// A failed load leaves _instance null, so the next access repeats the whole
					// lookup.
					if (_instance == null) {
						Debug.LogError("Cannot find instance of " + typeof(T).Name + $" under path: {path}!");
					}
				}

				return _instance;
			}
		}
	}
}
