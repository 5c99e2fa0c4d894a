/*
 * View contract for the list of updates: filling and clearing it, reading back the checked items,
 * bulk selection, saving, and per-update warnings.
 */
using System;
using System.Collections.Generic;
using StructureMap;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
	[PluginFamily("Default")]
	public interface IListOfUpdatesPageView : IPageView
	{
		void Clear();
		void AddUpdate(UpdateBase update, bool updateChecked, bool updateMinimized);
		IEnumerable<UpdateBase> GetCheckedUpdates();
		bool DisplayWarningMessages(IEnumerable<WarningMessage> warningsForChecked);
		void SelectAll();
		void SelectNone();
		void SaveUpdateList(IEnumerable<UpdateBase> updates);
      
        void AddSspNotFoundWarningToUpdate(UpdateBase update);
        /// <summary>
        /// Takes the expiration date to show alongside the expired warning.
        /// </summary>
        void AddSspExpiredWarningToUpdate(UpdateBase update, DateTime sspExpiration);
     }
}
