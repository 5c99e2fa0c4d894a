/*
 * Lists each installed update with its result in a two-column list and shows a failure note only
 * after DisplayItemFailedMessage; Clear resets both.
 */
using System.Windows.Forms;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class FinalDialogPageView : PageView, IFinalDialogPageView
    {
        private readonly ListView history;
        private readonly Label failedLabel;

        public FinalDialogPageView(IFinalDialogPagePresenter presenter)
            : base(presenter, "Installed updates")
        {
            history = Add(new ListView(), 220);
            history.Name = "historyList";
            history.View = View.Details;
            history.Columns.Add("Update", 420);
            history.Columns.Add("Result", 140);
            failedLabel = AddLabel("Some updates failed to install.");
            // Hidden until a caller reports a failure.
            failedLabel.Visible = false;
        }

        public void AddHistoryEntry(string title, bool success)
        {
            // The bool decides the Result column: true shows Installed, false shows Failed.
            history.Items.Add(new ListViewItem(new[] { title, success ? "Installed" : "Failed" }));
        }

        public void Clear()
        {
            history.Items.Clear();
            // Hides the note again so a new run starts without it.
            failedLabel.Visible = false;
        }

        public void DisplayItemFailedMessage()
        {
            failedLabel.Visible = true;
        }
    }
}
