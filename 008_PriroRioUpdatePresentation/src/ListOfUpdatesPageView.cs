/*
 * Keeps each update object in its row's Tag, so GetCheckedUpdates hands back the same objects the
 * caller added. Service contract warnings live in a side dictionary and join the update's own
 * warnings, both in the row and in the saved text file. AddUpdate builds a row's text once, so
 * contract warnings must be added before the update's row for them to show there. Clear empties
 * rows and warnings together.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    /// <summary>
    /// A checked row per update with its warnings; checking a row recalculates the status label.
    /// </summary>
    [Pluggable("Default")]
    public class ListOfUpdatesPageView : PageView, IListOfUpdatesPageView
    {
        private readonly IListOfUpdatesPagePresenter presenter;
        private readonly ListView updates;
        /// <summary>
        /// Keyed by the update object; several warnings for one update collect in one list.
        /// </summary>
        private readonly Dictionary<UpdateBase, List<string>> sspWarnings = new Dictionary<UpdateBase, List<string>>();

        public ListOfUpdatesPageView(IListOfUpdatesPagePresenter presenter)
            : base(presenter, "Updates available")
        {
            this.presenter = presenter;
            AddLabel("Select the updates to install, then click Install.");
            updates = Add(new ListView(), 280);
            updates.Name = "updatesList";
            updates.View = View.Details;
            updates.CheckBoxes = true;
            updates.Columns.Add("Update", 230);
            updates.Columns.Add("Version", 70);
            updates.Columns.Add("Size", 70);
            updates.Columns.Add("Warnings", 200);
            updates.ItemChecked += delegate { presenter.CalculateStatusLabel(); };
        }

        private List<string> Warnings(UpdateBase update)
        {
            List<string> warnings = new List<string>();
            foreach (WarningMessage warning in update.WarningMessages)
                warnings.Add(warning.Text);
            List<string> ssp;
            if (sspWarnings.TryGetValue(update, out ssp))
                warnings.AddRange(ssp);
            return warnings;
        }

        public void Clear()
        {
            updates.Items.Clear();
            // Clearing the warnings too keeps a previous list's contract warnings from reaching
            // updates added next.
            sspWarnings.Clear();
        }

        public void AddUpdate(UpdateBase update, bool updateChecked, bool updateMinimized)
        {
            ListViewItem item = new ListViewItem(new[] { update.Name, update.DisplayVersion,
                String.Format("{0:0.0} MB", update.Size / (1024.0 * 1024.0)), String.Join("; ", Warnings(update).ToArray()) });
            item.Tag = update;
            item.ToolTipText = update.Description;
            item.Checked = updateChecked;
            updates.Items.Add(item);
        }

        private void AddSspWarning(UpdateBase update, string warning)
        {
            // Creates the list on an update's first warning; later warnings append to it.
            if (!sspWarnings.ContainsKey(update))
                sspWarnings[update] = new List<string>();
            sspWarnings[update].Add(warning);
        }

        public void AddSspNotFoundWarningToUpdate(UpdateBase update)
        {
            AddSspWarning(update, "No service contract was found for this update.");
        }

        public void AddSspExpiredWarningToUpdate(UpdateBase update, DateTime sspExpiration)
        {
            // The date uses the current culture's short format.
            AddSspWarning(update, "The service contract for this update expired on " + sspExpiration.ToShortDateString() + ".");
        }

        public IEnumerable<UpdateBase> GetCheckedUpdates()
        {
            List<UpdateBase> selected = new List<UpdateBase>();
            // Every row comes from AddUpdate, whose Tag is the UpdateBase.
            foreach (ListViewItem item in updates.CheckedItems)
                selected.Add((UpdateBase)item.Tag);
            return selected;
        }

        public bool DisplayWarningMessages(IEnumerable<WarningMessage> warningsForChecked)
        {
            List<string> texts = new List<string>();
            foreach (WarningMessage warning in warningsForChecked)
                texts.Add(warning.Text);
            // Returns true only when the user clicks OK; each warning text sits on its own line
            // under the heading, and an empty list shows the heading alone.
            return Ask("Please note before installing:" + Environment.NewLine + String.Join(Environment.NewLine, texts.ToArray()),
                MessageBoxButtons.OKCancel) == DialogResult.OK;
        }

        private void Check(bool isChecked)
        {
            // Each change raises ItemChecked, so the status label is recalculated once per row.
            foreach (ListViewItem item in updates.Items)
                item.Checked = isChecked;
        }

        public void SelectAll() { Check(true); }
        public void SelectNone() { Check(false); }

        /// <summary>Writes the list as plain text to a file the user picks.</summary>
        public void SaveUpdateList(IEnumerable<UpdateBase> updatesToSave)
        {
            using (SaveFileDialog dialog = new SaveFileDialog())
            {
                dialog.Filter = "Text files (*.txt)|*.txt";
                dialog.FileName = "Updates.txt";
                // Cancelling the dialog writes nothing.
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;

                PlaintextWriter writer = new PlaintextWriter();
                writer.DrawText("Available updates", FileWriterStyle.LargeBold);
                writer.DrawDivisionLine(true);
                // For each update, writes the name and version, then the description and every
                // warning indented one step.
                foreach (UpdateBase update in updatesToSave)
                {
                    writer.DrawText(update.Name + " " + update.DisplayVersion, FileWriterStyle.Normal, true);
                    writer.IncreaseIndent();
                    writer.DrawParagraph(update.Description, FileWriterStyle.Normal);
                    foreach (string warning in Warnings(update))
                        writer.DrawText(warning, FileWriterStyle.NormalItalic, true);
                    writer.DecreaseIndent();
                }
                writer.WriteToFile(dialog.FileName);
            }
        }
    }
}
