/*
 * View contract for the downloading page: total and current progress bars set by maximum and
 * value, plus labels for the downloading and uncompressing phases.
 */
using System;

using StructureMap;

namespace PriroRio.UpdatePresentation
{
	[PluginFamily("Default")]
	public interface IDownloadingPageView : IPageView
	{
		void SetTotalProgress(int max, int value);
		void SetCurrentProgress(int max, int value);
		void SetOverallLabelDownloading(int current, int overall, TimeSpan timeLeft);
		/// <summary>
		/// Overload without a time-left estimate.
		/// </summary>
		void SetOverallLabelDownloading(int current, int overall);
		void SetCurrentLabelDownloading(string name, ulong sizeDownloaded, ulong sizeTotal);
		void SetOverallLabelUncompressing();
		void SetCurrentLabelUncompressing(int current, int total);
		void SetCurrentProgressContinuous();
	}
}
