/*
 * Runs the check for updates as three chained BackgroundWorkers: collect system information, check
 * the catalog, then evaluate updates. Each completion handler stops its progress indicator. It
 * then starts the next worker only if no error was stored in the parent presenter's shared
 * Exception; otherwise it moves to the error page. Before collecting, it asks whether a newer
 * version of the wizard itself exists, and if so it offers the self-updater instead of continuing.
 * After a successful evaluation it records the check time and shows either the list of updates or
 * the no-updates page.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Security.Cryptography;
using Nini.Config;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class CheckingForUpdatesPresenter : UpdateServicePagePresenterBase, ICheckingForUpdatesPagePresenter
    {
        #region Private member variables
        ICheckingForUpdatesPageView checkingForUpdatesPageView;

        BackgroundWorker systemInformationCollector;
        BackgroundWorker checkForUpdates;
        BackgroundWorker updatesEvaluator;
        IUpdateEngine engine;
        #endregion

        #region Constructor
        public CheckingForUpdatesPresenter(IUpdateEngine engine, IUpdateServicePresenter parentPresenter) : base(parentPresenter)
        {
            this.engine = engine;
        }
        #endregion

        #region IPresenter Members

        public override string HelpPage
        {
            get
            {
                return "US_CheckForUpdatesPage.html";
            }
        }

        #endregion Members

        #region IView Members

        public IView View
        {
            get
            {
                return checkingForUpdatesPageView;
            }
            set
            {
                checkingForUpdatesPageView = (ICheckingForUpdatesPageView)value;
            }
        }

        public override void Display()
        {
            parentPresenter.EnableUIElements(UIElements.BackButton | UIElements.CancelButton | UIElements.OptionsLink);

            checkingForUpdatesPageView.StartCollectingProgress();

            // Fresh workers are built on every Display, so coming back to this page restarts the
            // whole chain from system collection.
            InitializeBackgroundWorker(ref systemInformationCollector, new DoWorkEventHandler(OnCollectSystemInformationDoWork), new RunWorkerCompletedEventHandler(OnCollectSystemInformationCompleted));
            InitializeBackgroundWorker(ref checkForUpdates, new DoWorkEventHandler(OnCheckForUpdatesDoWork), new RunWorkerCompletedEventHandler(OnCheckForUpdatesCompleted));
            InitializeBackgroundWorker(ref updatesEvaluator, new DoWorkEventHandler(OnEvaluateUpdatesDoWork), new RunWorkerCompletedEventHandler(OnEvaluateUpdatesCompleted));

            systemInformationCollector.RunWorkerAsync();
        }

        static void InitializeBackgroundWorker(ref BackgroundWorker worker, DoWorkEventHandler doWorkEvent, RunWorkerCompletedEventHandler runWorkerCompletedEvent)
        {
            worker = new BackgroundWorker();
            worker.DoWork += doWorkEvent;
            worker.RunWorkerCompleted += runWorkerCompletedEvent;
            worker.WorkerSupportsCancellation = true;
        }

        /// <summary>
        /// Cancelling all three is enough because only one runs at a time; the flag is checked
        /// after the engine call returns, so a running step finishes and only the next step, or
        /// the move to the results, is skipped.
        /// </summary>
        public override void Back()
        {
            systemInformationCollector.CancelAsync();
            checkForUpdates.CancelAsync();
            updatesEvaluator.CancelAsync();
        }

        void OnCollectSystemInformationDoWork(object sender, DoWorkEventArgs e)
        {
            // The result tells the completion handler whether a wizard update was found; false by
            // default so a failure falls through to the Exception check.
            e.Result = false;

            try
            {
                // When an update for the wizard itself exists, system collection is skipped
                // entirely and the self-update path takes over.
                if (!engine.IsUpdateServiceUpdateAvailable())
                {
                    engine.CollectSystemInformation();
                }
                else
                {
                    e.Result = true;
                }
            }
            catch (UpdateServiceException ex)
            {
                parentPresenter.Exception = ex;
            }
            catch (Exception ex)
            {
                parentPresenter.Exception = new UpdateServiceException(ErrorType.Unknown, "Collecing system information failed", ex, true);
            }

            // Cancellation is only detected once the engine call has finished; setting Cancel
            // makes the completion handler return without starting the next stage or navigating.
            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        void OnCollectSystemInformationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!systemInformationCollector.IsBusy)
            {
                checkingForUpdatesPageView.StopCollectingProgress();
            }

            if (e.Cancelled)
                return;

            // The self-update check comes before the error check, so a found wizard update wins
            // even though no collection took place.
            if ((bool)e.Result)
            {
                OnAssertSelfUpdaterUpdateAvailable();
                return;
            }

            if (parentPresenter.Exception != null)
            {
                parentPresenter.ChangePage(typeof(IErrorPageView), false);
                return;
            }

            checkingForUpdatesPageView.StartCheckingProgress();

            checkForUpdates.RunWorkerAsync();
        }

        void OnCheckForUpdatesDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                IUpdateStatistics stats = ObjectFactory.GetInstance<IUpdateStatistics>();
                // The check is counted in statistics before the engine call, so a failed check is
                // still logged.
                stats.LogInitialCheckForUpdates(UpdateCheckInvokerType.UI);

                // A false return without an exception is also treated as a failure, using a
                // generic error that is marked fatal.
                if (!engine.CheckForUpdates())
                {
                    parentPresenter.Exception = new UpdateServiceException(ErrorType.Unknown, "Checking for updates failed", true);
                }
            }
            catch (UpdateServiceException ex)
            {
                parentPresenter.Exception = ex;
            }
            catch (Exception ex)
            {
                parentPresenter.Exception = new UpdateServiceException(ErrorType.Unknown, "Checking for updates failed", ex, true);
            }

            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        void OnCheckForUpdatesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!checkForUpdates.IsBusy)
            {
                checkingForUpdatesPageView.StopCheckingProgress();
            }

            if (e.Cancelled)
                return;

            // Only an error-free check moves on to evaluation.
            if (parentPresenter.Exception == null)
            {
                checkingForUpdatesPageView.StartEvaluatingProgress();
                updatesEvaluator.RunWorkerAsync();
            }
            else
            {
                parentPresenter.ChangePage(typeof(IErrorPageView), false);
            }
        }

        void OnEvaluateUpdatesDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                engine.EvaluateUpdates(true);
            }
            catch (UpdateServiceException ex)
            {
                parentPresenter.Exception = ex;
            }
            catch (Exception ex)
            {
                parentPresenter.Exception = new UpdateServiceException(ErrorType.Unknown, "Evaluating updates failed", ex, true);
            }

            if (((BackgroundWorker)sender).CancellationPending)
            {
                e.Cancel = true;
            }
        }

        void OnEvaluateUpdatesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (!updatesEvaluator.IsBusy)
            {
                checkingForUpdatesPageView.StopEvaluatingProgress();
            }

            if (e.Cancelled)
                return;

            if (parentPresenter.Exception == null)
            {
                IUpdateConfig config = ObjectFactory.GetInstance<IUpdateConfig>();
                // The time is stored as DateTime ticks, and only after evaluation succeeds, so
                // failed or cancelled checks leave the last check date unchanged.
                config.SetObject(UpdateConfig.ActionsHistorySection, "LastCheckDate", DateTime.Now.Ticks);

                OnUpdatesAvailable();
            }
            else
            {
                parentPresenter.ChangePage(typeof(IErrorPageView), false);
            }
        }

        void OnAssertSelfUpdaterUpdateAvailable()
        {
            IUpdateServiceAccessMode updateServiceAccessMode = ObjectFactory.GetInstance<IUpdateServiceAccessMode>();

            // When the update service is disabled, the user is told a wizard update exists and the
            // wizard closes without offering to install it.
            if (!updateServiceAccessMode.IsEnabled())
            {
                checkingForUpdatesPageView.DisplayDisabledWithUpdateServiceUpdateMessage();
                parentPresenter.Close();
                return;
            }

            if (checkingForUpdatesPageView.AskUserToUpdateUpdateService())
            {
                ISelfUpdaterLauncher selfUpdater = ObjectFactory.GetInstance<ISelfUpdaterLauncher>();

                try
                {
                    // Once the self-updater has been launched, this wizard closes; if the launch
                    // fails, the error page explains why.
                    selfUpdater.LaunchSelfUpdater(false);
                    parentPresenter.Close();
                }
                catch (UpdateServiceException ex)
                {
                    parentPresenter.Exception = ex;
                    parentPresenter.ChangePage(typeof(IErrorPageView), false);
                }
            }
            else
            {
                // Declining the wizard update also closes the wizard, so checking never goes on
                // with the older version.
                parentPresenter.Close();
            }
        }

        void OnUpdatesAvailable()
        {
            // A count of zero leads to the no-updates page; neither move is pushed, so Back from
            // the result returns to the page before checking.
            if (engine.GetUpdateCount() > 0)
            {
                parentPresenter.ChangePage(typeof(IListOfUpdatesPageView), false);
            }
            else
            {
                parentPresenter.ChangePage(typeof(INoUpdatesAvailablePageView), false);
            }
        }
        #endregion
    }
}
