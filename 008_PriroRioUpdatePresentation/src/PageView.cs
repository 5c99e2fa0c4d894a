/*
 * Base for wizard pages: each page registers itself as its presenter's view, then stacks controls
 * down the page with a running offset that starts under a bold title. Display passes straight to
 * the presenter, which fills the page in.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PriroRio.UpdatePresentation
{
    /// <summary>
    /// A wizard page: a control that hands itself to its presenter, and whose Display lets the
    /// presenter fill it in.
    /// </summary>
    public abstract class PageView : UserControl, IPageView
    {
        private readonly IPagePresenter presenter;
        private int nextTop = 15;

        protected PageView(IPagePresenter presenter, string title)
        {
            this.presenter = presenter;
            // The presenter gets this view in the base constructor, before any derived page has
            // added its own controls.
            presenter.View = this;
            Size = new Size(620, 390);
            Label heading = AddLabel(title);
            heading.Font = new Font(Font.FontFamily, 12F, FontStyle.Bold);
            heading.Height = 30;
            // Add moved nextTop to 15 + 22 + 8 = 45, and the heading made 30 high also ends at 45;
            // adding 10 places the first page control at 55.
            nextTop += 10;
        }

        public void Display()
        {
            presenter.Display();
        }

        public UpdateServicePagePresenterBase Presenter
        {
            get { return (UpdateServicePagePresenterBase)presenter; }
        }

        /// <summary>Adds a control below the ones added before.</summary>
        protected T Add<T>(T control, int height) where T : Control
        {
            control.Location = new Point(20, nextTop);
            control.Size = new Size(580, height);
            control.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(control);
            // The 20-pixel left offset and 580 width leave equal margins in the 620-wide page,
            // with 8 pixels between stacked controls.
            nextTop += height + 8;
            return control;
        }

        protected Label AddLabel(string text)
        {
            Label label = new Label();
            label.Text = text;
            return Add(label, 22);
        }

        protected ProgressBar AddProgressBar()
        {
            return Add(new ProgressBar(), 20);
        }

        protected static DialogResult Ask(string text, MessageBoxButtons buttons)
        {
            return MessageBox.Show(text, "Update Service", buttons, buttons == MessageBoxButtons.OK ? MessageBoxIcon.Information : MessageBoxIcon.Question);
        }

        protected static void SetProgress(ProgressBar bar, int max, int value)
        {
            bar.Style = ProgressBarStyle.Continuous;
            // Maximum is set before Value so the clamp uses the new range, and a max of 0 becomes
            // 1: max 0 with value 5 ends at 1 of 1.
            bar.Maximum = max > 0 ? max : 1;
            bar.Value = value < 0 ? 0 : (value > bar.Maximum ? bar.Maximum : value);
        }
    }
}
