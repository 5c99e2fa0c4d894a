/*
 * Builds every control in code and loads the current options into them; the scheduling boxes stay
 * disabled while scheduled checking is off. Each combo item carries a number, so loading looks an
 * item up by number, and saving reads the number back and casts it to the option's enum. Cancel
 * closes without touching the options.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using PriroRio.Common;

namespace PriroRio.UpdatePresentation
{
    /// <summary>
    /// The update options: scheduled checking with its day and hour, which updates to show, and
    /// whether toasts warn of updates with warnings. OK saves them and reschedules the check.
    /// </summary>
    public class OptionsDialog : Form
    {
        private readonly IUpdateOptions options;
        private readonly IBackgroundChecker backgroundChecker;
        private readonly CheckBox scheduledCheckBox = new CheckBox();
        private readonly ComboBox dayComboBox = new ComboBox();
        private readonly ComboBox hourComboBox = new ComboBox();
        private readonly ComboBox selectionComboBox = new ComboBox();
        private readonly CheckBox toastWarningsCheckBox = new CheckBox();

        public OptionsDialog(IUpdateOptions options, IBackgroundChecker backgroundChecker)
        {
            this.options = options;
            this.backgroundChecker = backgroundChecker;

            Text = "Update Service Options";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 230);

            // Days 0 to 6 follow DayOfWeek, Sunday first, and keep that number, so choosing Monday
            // saves OptionsScheduleDays with value 1; the last item carries EveryDay's own number.
            for (int day = 0; day < 7; day++)
                dayComboBox.Items.Add(new DropDownItem(((DayOfWeek)day).ToString(), day));
            dayComboBox.Items.Add(new DropDownItem("Every day", (int)OptionsScheduleDays.EveryDay));
            for (int hour = 0; hour < 24; hour++)
                hourComboBox.Items.Add(new DropDownItem(String.Format("{0:00}:00", hour), hour));
            selectionComboBox.Items.Add(new DropDownItem("All updates", (int)OptionsUpdateSelection.All));
            selectionComboBox.Items.Add(new DropDownItem("Critical updates", (int)OptionsUpdateSelection.Critical));

            scheduledCheckBox.Text = "Check for updates on a schedule";
            toastWarningsCheckBox.Text = "Tell me of updates that come with warnings";
            scheduledCheckBox.Checked = options.ScheduledChecking;
            Select(dayComboBox, (int)options.ScheduleDay);
            Select(hourComboBox, options.ScheduleHour);
            Select(selectionComboBox, (int)options.UpdateSelection);
            toastWarningsCheckBox.Checked = options.ToastWarningUpdates;
            scheduledCheckBox.CheckedChanged += delegate { dayComboBox.Enabled = hourComboBox.Enabled = scheduledCheckBox.Checked; };
            // The handler runs only on later changes, so the starting state is set here as well.
            dayComboBox.Enabled = hourComboBox.Enabled = scheduledCheckBox.Checked;

            Place(scheduledCheckBox, null, 10, 300);
            Place(dayComboBox, "Day:", 40, 150);
            Place(hourComboBox, "Hour:", 70, 150);
            Place(selectionComboBox, "Show:", 110, 150);
            Place(toastWarningsCheckBox, null, 145, 300);

            Button ok = new Button();
            ok.Name = "okButton";
            ok.Text = "OK";
            ok.Location = new Point(190, 190);
            // Setting DialogResult closes the modal dialog after the options are saved.
            ok.Click += delegate { Save(); DialogResult = DialogResult.OK; };
            Button cancel = new Button();
            cancel.Name = "cancelButton";
            cancel.Text = "Cancel";
            cancel.Location = new Point(275, 190);
            // Cancel closes through its DialogResult alone, so nothing is saved.
            cancel.DialogResult = DialogResult.Cancel;
            Controls.Add(ok);
            Controls.Add(cancel);
            // Enter acts as OK and Escape acts as Cancel.
            AcceptButton = ok;
            CancelButton = cancel;
        }

        private void Place(Control control, string label, int top, int width)
        {
            // Unlabeled controls start at x 15; labeled ones get their label at x 35 and start at
            // x 100.
            int left = 15;
            // A label means the control is a combo box, and the cast below fails for anything
            // else; DropDownList keeps the user from typing a value with no item behind it.
            if (label != null)
            {
                Label text = new Label();
                text.Text = label;
                text.Location = new Point(35, top + 3);
                text.Width = 60;
                Controls.Add(text);
                left = 100;
                ((ComboBox)control).DropDownStyle = ComboBoxStyle.DropDownList;
            }
            control.Location = new Point(left, top);
            control.Width = width;
            Controls.Add(control);
        }

        private static void Select(ComboBox comboBox, int number)
        {
            foreach (DropDownItem item in comboBox.Items)
            {
                // Compares every item, so with duplicate numbers the last match wins; with no
                // match, the selection is left unchanged.
                if (item.Number == number)
                    comboBox.SelectedItem = item;
            }
        }

        private static int Selected(ComboBox comboBox)
        {
            return ((DropDownItem)comboBox.SelectedItem).Number;
        }

        private void Save()
        {
            // Every option is written even when scheduled checking is off, so day and hour keep
            // their last values.
            options.ScheduledChecking = scheduledCheckBox.Checked;
            options.ScheduleDay = (OptionsScheduleDays)Selected(dayComboBox);
            options.ScheduleHour = Selected(hourComboBox);
            options.UpdateSelection = (OptionsUpdateSelection)Selected(selectionComboBox);
            options.ToastWarningUpdates = toastWarningsCheckBox.Checked;
            // The schedule is set from the values just stored, so the stored options and the
            // schedule match.
            backgroundChecker.ScheduleBackgroundChecking(options.ScheduledChecking, options.ScheduleDay, options.ScheduleHour);
        }
    }
}
