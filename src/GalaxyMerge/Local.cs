/*
 * Returns each lookup key unchanged, so any translated text equals its key.
 */
namespace GalaxyMerge {
	static public class Local {
		static public string Translate(string key) {
			return key;
		}
	}
}
