/*
 * Bit flags naming main-window controls. Each member is a distinct bit, so they combine with |:
 * FinishButton | OptionsLink = 0x0280.
 */
using System;

namespace PriroRio.UpdatePresentation
{
  [Flags]
  public enum UIElements
  {
    None = 0,
	InstallButton = 0x0001,
	CheckForUpdatesButton = 0x0002,
	RemoveCacheButton = 0x0004,

	SelectAllLink = 0x0008,
	SelectNoneLink = 0x0010,
	SelectedItemStatusLabel = 0x0020,

	BackButton = 0x0040,
	FinishButton = 0x0080,
	CancelButton = 0x0100,
	OptionsLink = 0x0200,
	SaveLink = 0x0400,
  }
}
