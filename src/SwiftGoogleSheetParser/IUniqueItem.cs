/*
 * A sheet row with an id; SheetDictionary.GetById looks rows up by it.
 */
namespace SwiftGoogleSheetParser
{
	public interface IUniqueItem
	{
		string UniqueId { get; }
	}
}
