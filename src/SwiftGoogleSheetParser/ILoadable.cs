/*
 * Something the loading screen waits for: Load calls onLoad once it is done, whatever the outcome.
 */
using System;

namespace SwiftGoogleSheetParser
{
	public interface ILoadable
	{
		void Load(Action onLoad);
	}
}
