using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using PriroRio.UpdatePresentation;
using StructureMap;
using Xunit;

namespace PriroRio.Tests
{
    /// <summary>
    /// Starts the update service as its Main does, on a UI thread of its own, and works its windows
    /// the way a user does: clicking buttons and links and answering the dialogs.
    /// </summary>
    public sealed class WizardDriver : IDisposable
    {
        // All windows live on one UI thread: Mono posts the BackgroundWorkers' completions to the
        // first thread that ran a message loop.
        private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private static readonly Thread ui = StartUiThread();
        private readonly ManualResetEvent ended = new ManualResetEvent(false);
        private Exception failure;

        private static Thread StartUiThread()
        {
            Thread thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                // An exception in the message loop ends the program's run as a failure, not in a dialog.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.ThrowException);
                foreach (Action action in work.GetConsumingEnumerable())
                    action();
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            return thread;
        }

        public WizardDriver(bool singleInstance, params string[] args)
            : this(Starter(singleInstance, args))
        {
        }

        private static Action Starter(bool singleInstance, string[] args)
        {
            TestEnvironment.Init();
            TestEnvironment.ResetContainer();
            ICommandLine line = new CommandLine();
            line.Parse(args);
            return () => ObjectFactory.GetInstance<IUpdateServiceStarterView>().StartUpdateService(line, singleInstance);
        }

        /// <summary>Runs a program's windows on the UI thread.</summary>
        public WizardDriver(Action program)
        {
            work.Add(() =>
            {
                try
                {
                    program();
                }
                catch (Exception e)
                {
                    failure = e;
                }
                ended.Set();
            });
        }

        /// <summary>Runs the function on the UI thread, where the update service runs.</summary>
        public static T OnUiThread<T>(Func<T> function)
        {
            T result = default(T);
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                work.Add(() => { result = function(); done.Set(); });
                done.WaitOne();
            }
            return result;
        }

        public static WizardDriver Start(params string[] args)
        {
            return new WizardDriver(true, args);
        }

        /// <summary>Waits for the update service to end, as it does when its window closes.</summary>
        public void AssertEnds()
        {
            Assert.True(ended.WaitOne(60000), "The update service did not end.");
            Assert.Null(failure);
        }

        public static T Until<T>(Func<T> probe, string what) where T : class
        {
            for (int i = 0; i < 600; i++)
            {
                T found = probe();
                if (found != null)
                    return found;
                Thread.Sleep(100);
            }
            Assert.Fail("Waited in vain for " + what + "; open: " + String.Join(", ", OpenForms().Select(f => f.GetType().Name + " '" + f.Text + "'").ToArray()));
            return null;
        }

        public static Form[] OpenForms()
        {
            return new ArrayList(Application.OpenForms).Cast<Form>().ToArray();
        }

        public static R On<R>(Control control, Func<R> action)
        {
            return (R)control.Invoke(action);
        }

        public UpdateServiceView Window
        {
            get { return Until(() => OpenForms().OfType<UpdateServiceView>().FirstOrDefault(f => f.Visible), "the wizard window"); }
        }

        public Control Find(string name)
        {
            UpdateServiceView window = Window;
            return On(window, () => window.Controls.Find(name, true).FirstOrDefault());
        }

        /// <summary>Waits until the wizard shows a page of this type.</summary>
        public T Page<T>() where T : class
        {
            Control panel = Find("pagePanel");
            return Until(() => On(panel, () => panel.Controls.Count > 0 ? panel.Controls[0] as T : null), "the page " + typeof(T).Name);
        }

        public bool Enabled(string name)
        {
            Control control = Find(name);
            return On(control, () => control.Enabled);
        }

        public string Text(string name)
        {
            Control control = Find(name);
            return On(control, () => control.Text);
        }

        /// <summary>Clicks a button or a link of the wizard, without waiting for what it does.</summary>
        public void Click(string name)
        {
            Click(Find(name));
        }

        public static void Click(Control control)
        {
            LinkLabel link = control as LinkLabel;
            if (link != null)
            {
                MethodInfo onClicked = typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance);
                control.BeginInvoke((Action)(() => onClicked.Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) })));
            }
            else if (control is Button)
            {
                control.BeginInvoke((Action)(() => ((Button)control).PerformClick()));
            }
            else
            {
                MethodInfo onClick = typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance);
                control.BeginInvoke((Action)(() => onClick.Invoke(control, new object[] { EventArgs.Empty })));
            }
        }

        /// <summary>
        /// Waits for a dialog (a message box, or a window other than the wizard), types the text into
        /// its file name box when given, clicks the button of the answer, and returns the dialog's
        /// message.
        /// </summary>
        public static string Answer(string button, string fileName = null)
        {
            Form dialog = Dialog();
            return On(dialog, () =>
            {
                Control[] controls = All(dialog);
                if (fileName != null)
                    controls.OfType<ComboBox>().First(box => box.Text.EndsWith(".txt")).Text = fileName;
                FieldInfo message = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                string text = message == null ? dialog.Text : (string)message.GetValue(dialog);
                Click(controls.OfType<Button>().First(b => b.Text.Replace("&", "") == button));
                return text;
            });
        }

        /// <summary>Waits for a window other than the wizard.</summary>
        public static Form Dialog()
        {
            return Until(() => OpenForms().FirstOrDefault(f => !(f is UpdateServiceView) && f.Visible), "a dialog");
        }

        /// <summary>The texts of the page's controls, one a line.</summary>
        public static string Texts(Control page)
        {
            return On(page, () => String.Join("\n", All(page).Select(c => c.Text).ToArray()));
        }

        public static Control[] All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c))).ToArray();
        }

        public void Dispose()
        {
            foreach (Form form in OpenForms().Reverse())
            {
                try
                {
                    form.Invoke((Action)form.Close);
                }
                catch (Exception)
                {
                }
            }
            ended.WaitOne(10000);
        }
    }
}
