/*
 * Base asset whose subclasses do the actual download; Load adapts it to ILoadable by starting a
 * download.
 */
using System;
using UnityEngine;

namespace SwiftGoogleSheetParser
{
	/// <summary>
	/// Download object.
	/// </summary>
	public abstract class DownloadableObject : ScriptableObject, ILoadable
	{
		/// <summary>
		/// Gets or sets a value indicating whether this <see cref="SwiftGoogleSheetParser.DownloadableObject"/> is downloading.
		/// </summary>
		/// <value><c>true</c> if is downloading; otherwise, <c>false</c>.</value>
		public bool IsDownloading { get; set; }
		/// <summary>
		/// Starts the downloading.
		/// </summary>
		/// <param name="downloadCallback">Download callback.</param>
		public abstract void StartDownloading (Action<bool> downloadCallback);
		/// <summary>
		/// Load the specified onLoad.
		/// </summary>
		/// <param name="onLoad">On load.</param>
		public void Load(Action onLoad)
		{
			// The success flag is discarded, so onLoad runs after a failed download just as after
			// a successful one, provided the subclass invokes the callback.
			this.StartDownloading(succ => onLoad());
		}
	}
}
