/*
 * Downloads the updates chosen for install on a BackgroundWorker that polls the engine every half
 * second and reports progress to the UI thread. When the download finishes without an error, the
 * parent presenter installs and closes the wizard. A non-fatal download error is retried with a
 * longer wait each time. After the retries run out, or on a fatal error, the error page is shown.
 * Back and Cancel cancel the worker, and the engine's download is cancelled before the worker
 * ends.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class DownloadingPagePresenter : UpdateServicePagePresenterBase, IDownloadingPagePresenter
    {
        /// <summary>
        /// With three retries there are at most four attempts in all, waiting 0, 10, 20 and 30
        /// seconds before each one.
        /// </summary>
        const int MaxRetries = 3;

        IDownloadingPageView downloadingPageView;
        BackgroundWorker downloader;

        IUpdateEngine engine;
        /// <summary>
        /// Keeps its value across retries within one page instance and sets the wait before each
        /// attempt.
        /// </summary>
        int retries = 0;

        public DownloadingPagePresenter(IUpdateEngine engine, IUpdateServicePresenter parentPresenter)
            : base(parentPresenter)
        {
            this.engine = engine;
        }

        #region Private methods
        /// <summary>
        /// Runs on the UI thread for each tick the worker reports; the progress value is ignored
        /// and the current state is read from the engine instead.
        /// </summary>
        void OnDownloadProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            DownloadInformation info = engine.GetDownloadInformation();

            if (info.Uncompressing)
            {
                // While uncompressing, the overall bar is shown as full and the file bar tracks
                // how many files have been uncompressed.
                downloadingPageView.SetTotalProgress(100, 100);
                downloadingPageView.SetOverallLabelUncompressing();
                downloadingPageView.SetCurrentProgress(info.TotalNumber, info.CurrentNumber);
            }
            else
            {
                // The overall bar counts finished files, so while file 2 of 5 downloads it shows 1
                // of 5.
                downloadingPageView.SetTotalProgress(info.TotalNumber, info.CurrentNumber - 1);

                if (info.IsProgressKnown)
                {
                    // Guards the unsigned subtraction below, which would wrap to a huge value if
                    // more bytes were left than the file holds; the error is fatal so no retry
                    // follows.
                    if (info.CurrentSize < info.CurrentSizeLeft)
                    {
                        parentPresenter.Exception = new UpdateServiceException(ErrorType.DownloadError, "Invalid download size.", true); // fatal - lets not retry
                        downloader.CancelAsync();
                        parentPresenter.ChangePage(typeof(IErrorPageView), false);
                        return;
                    }

                    ulong sizeDownloaded = info.CurrentSize - info.CurrentSizeLeft;

                    if (info.TotalTime > TimeSpan.FromMilliseconds(0))
                    {
                        downloadingPageView.SetOverallLabelDownloading(info.CurrentNumber, info.TotalNumber, info.TotalTime);
                    }
                    else
                    {
                        downloadingPageView.SetOverallLabelDownloading(info.CurrentNumber, info.TotalNumber);
                    }

                    if (info.CurrentSize > 0)
                    {
                        // Decimal division keeps the fraction before scaling: a 200-byte file with
                        // 50 bytes left gives 150 / 200 * 100 = 75 percent. A zero size is shown
                        // as 0 to avoid division by zero.
                        downloadingPageView.SetCurrentProgress(100, (int)((decimal)sizeDownloaded / info.CurrentSize * 100));
                    }
                    else
                    {
                        downloadingPageView.SetCurrentProgress(100, 0);
                    }

                    downloadingPageView.SetCurrentLabelDownloading(info.CurrentName, sizeDownloaded, info.CurrentSize);
                }
                else
                {
                    // When the size is unknown, the file bar switches to a continuous animation
                    // and no byte counts are shown.
                    downloadingPageView.SetOverallLabelDownloading(info.CurrentNumber, info.TotalNumber);
                    downloadingPageView.SetCurrentProgressContinuous();
                }
            }
        }
        #endregion Private methods

        #region IPresenter Members

        public override string HelpPage
        {
            get
            {
                return "US_DownloadingPage.html";
            }
        }

        #endregion Members

        #region IView Members

        public IView View
        {
            get
            {
                return downloadingPageView;
            }
            set
            {
                downloadingPageView = (IDownloadingPageView)value;
            }
        }

        #endregion

        #region IUpdateServicePagePresenterBase<IDownloadPageView> Members

        public override void Display()
        {
            parentPresenter.EnableUIElements(UIElements.BackButton | UIElements.CancelButton | UIElements.OptionsLink);

            downloader = new BackgroundWorker();
            downloader.WorkerReportsProgress = true;
            downloader.DoWork += new DoWorkEventHandler(OnDownloadFilesDoWork);
            downloader.RunWorkerCompleted += new RunWorkerCompletedEventHandler(OnDownloadFilesCompleted);
            downloader.ProgressChanged += new ProgressChangedEventHandler(OnDownloadProgressChanged);
            downloader.WorkerSupportsCancellation = true;
            downloader.RunWorkerAsync();
        }

        public override void Back()
        {
            downloader.CancelAsync();
            base.Back();
        }

        public override void Cancel()
        {
            downloader.CancelAsync();
            base.Cancel();
        }

        void OnDownloadFilesCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A cancelled run does nothing here, because Back or Cancel has already moved the
            // wizard on.
            if (!e.Cancelled)
            {
                if (parentPresenter.Exception == null)
                {
                    parentPresenter.InstallUpdates();
                }
                else
                {
                    // Only non-fatal download errors are retried. Example: the first failure
                    // raises retries to 1, so the next attempt waits 10 seconds. The third failure
                    // raises it to 3, which turns on forced statistics logging for the last
                    // attempt. A fourth failure goes to the error page.
                    if (parentPresenter.Exception.GetErrorType == ErrorType.DownloadError &&
                        !parentPresenter.Exception.Fatal && retries < MaxRetries)
                    {
                        // Retry
                        parentPresenter.Exception = null;
                        // Clearing the Exception and resetting downloads before rerunning the same
                        // worker lets the next completion judge only the new attempt.
                        engine.ResetDownloads(false);
                        retries += 1;

                        if (retries >= MaxRetries)
                        {
                            engine.SetForceDownloadStatisticsLogging(true);
                        }

                        downloader.RunWorkerAsync();
                    }
                    else
                    {
                        parentPresenter.ChangePage(typeof(IErrorPageView), false);
                    }
                }
            }
        }

        void OnDownloadFilesDoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The wait grows by 10 seconds per retry and is zero on the first attempt;
                // cancellation is not checked during the wait.
                Thread.Sleep(retries * 10 * 1000);  // sleep for more and more time between retries
                BackgroundWorker worker = (BackgroundWorker)sender;
                engine.Download();

                // The loop ends when the engine finishes, reports an error or cancellation is
                // asked for; each tick makes OnDownloadProgressChanged read fresh information.
                while (true)
                {
                    if (engine.IsFinishedDownloadingAndUncompressing() || engine.IsErrorDownloadingOrUncompressing())
                    {
                        break;
                    }

                    if (worker.CancellationPending)
                    {
                        break;
                    }

                    downloader.ReportProgress(0);
                    Thread.Sleep(500);
                }

                if (engine.IsErrorDownloadingOrUncompressing())
                {
                    // The engine decides whether this error is fatal, which controls whether the
                    // completion handler retries.
                    parentPresenter.Exception = new UpdateServiceException(ErrorType.DownloadError, "Downloading errored", engine.IsErrorDownloadingFatal());
                }

                if (worker.CancellationPending)
                {
                    // Cancelling the engine's download before Cancel is set means no download is
                    // still running once the worker reports completion.
                    engine.CancelDownload(); // This blocks until cancel actually happens
                    e.Cancel = true;
                }
            }
            catch (UpdateServiceException ex)
            {
                parentPresenter.Exception = ex;
            }
            catch (Exception ex)
            {
                parentPresenter.Exception = new UpdateServiceException(ErrorType.DownloadError, "MonitorDownload failed", ex, true);
            }
        }
        #endregion
    }
}
