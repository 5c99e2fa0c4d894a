/*
 * View contract for the error page, which shows one ErrorType.
 */
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
	[PluginFamily("Default")]
	public interface IErrorPageView : IPageView
	{
		void SetError(ErrorType type);
	}
}
