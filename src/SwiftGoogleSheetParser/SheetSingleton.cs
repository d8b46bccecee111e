/*
 * A sheet-backed config asset holding a single row, reached through the static Main.
 */
using System.Collections.Generic;

namespace SwiftGoogleSheetParser
{
	public abstract class SheetSingleton<T, TM> : SheetDictionarySingleton<T, TM>
		where TM : SheetSingleton<T, TM>
		where T : class, IUniqueItem, new()
	{
		public static T Main => Instance.Items[0];

		public override void OnItemsDownloaded(List<T> items)
		{
		}
	}
}
