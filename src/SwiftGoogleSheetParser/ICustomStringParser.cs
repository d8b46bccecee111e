/*
 * Reads one sheet cell into a value of the field types it claims; the sheet loader asks each
 * parser in turn whether it handles a field's type.
 */
using System;

namespace SwiftGoogleSheetParser
{
	public interface ICustomStringParser
	{
		bool TryParse(string field, out object result);
		bool IsOfType(Type type);
	}
}
