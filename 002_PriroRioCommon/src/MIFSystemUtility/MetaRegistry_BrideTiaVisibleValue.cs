/*
 * Defines the visibility values Hidden, Visible and OEMVisible, implicitly numbered 0, 1 and 2.
 */
namespace PriroRio.Common.MIFSystemUtility
{
	public enum MetaRegistry_BrideTiaVisibleValue
	{
		MetaRegistry_BRIDETIAVisible_Hidden = 0,
		MetaRegistry_BRIDETIAVisible_Visible,
		MetaRegistry_BRIDETIAVisible_OEMVisible
	}
}
