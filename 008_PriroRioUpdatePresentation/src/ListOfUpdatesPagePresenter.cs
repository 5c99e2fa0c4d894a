/*
 * Lists the evaluated updates with critical ones first and adds support-contract warnings to each
 * row where needed. The status label shows the count and remaining download size of the checked
 * rows. Install either relaunches the wizard when the process is not elevated, or confirms
 * warnings, marks the checked updates in the engine and pushes the downloading page. The updates
 * list is rebuilt on every Display and also serves as the source for saving the list.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class ListOfUpdatesPagePresenter : UpdateServicePagePresenterBase, IListOfUpdatesPagePresenter
    {
        #region Private member variables
        IListOfUpdatesPageView updateView;
        List<UpdateBase> updates;
        /// <summary>
        /// Guards against starting a second elevated instance when Install is pressed again before
        /// this one has closed; Display clears it.
        /// </summary>
        bool shouldClose = false;
        #endregion

        #region Constructor
        public ListOfUpdatesPagePresenter(IUpdateServicePresenter parentPresenter)
            : base(parentPresenter)
        {
        }
        #endregion

        #region IView Members

        public IView View
        {
            get
            {
                return updateView;
            }
            set
            {
                updateView = (IListOfUpdatesPageView)value;
            }
        }

        #endregion

        #region IPresenter Members

        public override string HelpPage
        {
            get
            {
                return "US_ListOfUpdatesPage.html";
            }
        }

        #endregion

        public override void Display()
        {
            parentPresenter.EnableUIElements(UIElements.InstallButton
                | UIElements.SelectAllLink | UIElements.SelectNoneLink | UIElements.SelectedItemStatusLabel
                | UIElements.CancelButton | UIElements.OptionsLink | UIElements.SaveLink);

            // The engine is marked as displayed only after all rows and the status label are in
            // place.
            DisplayUpdates();

            shouldClose = false;
        }

        void DisplayUpdates()
        {
            updateView.Clear();
            updates = new List<UpdateBase>();

            OrderUpdatesForPresentation();

            foreach (UpdateBase u in updates)
            {
                AddWarning(u);
                updateView.AddUpdate(u, false, true);
            }

            CalculateStatusLabel();

            IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
            engine.SetDisplayed(true);
        }

        void AddWarning(UpdateBase u)
        {
            ISerialNumberManager serialNumberManager = ObjectFactory.GetInstance<ISerialNumberManager>();

            // A warning is only added for an update that needs a support contract and that the
            // user is entitled to neither as a product nor as an update; with no matching serial
            // number, no warning is shown.
            if (u.SspRequired)
            {
                if (!serialNumberManager.IsUserEntitledToProduct(u) && !serialNumberManager.IsUserEntitledToUpdate(u))
                {
                    SerialNumber sn = serialNumberManager.GetBestSerialNumberForUpdate(u);
                    if (sn != null)
                    {
                        switch (sn.Ssp)
                        {
                            // A Valid status with DateTime.MinValue as its expiry date gets the
                            // not-found warning; one with a real date gets the expired warning
                            // showing that date. Any status other than Valid or NotFound adds
                            // nothing.
                            case SerialNumberSSPStatus.Active:
                                if (sn.SspExpires == DateTime.MinValue)
                                {
                                    updateView.AddSspNotFoundWarningToUpdate(u);
                                }
                                else
                                {
                                    updateView.AddSspExpiredWarningToUpdate(u, sn.SspExpires);
                                }
                                break;
                            case SerialNumberSSPStatus.NotFound:
                                updateView.AddSspNotFoundWarningToUpdate(u);
                                break;
                            default:
                                break;
                        }
					}
                }
            }
        }

        /// <summary>
        /// The count takes in every checked update, while the size only adds those not yet
        /// downloaded; for example, checked sizes 10, 20 and 30 with the second already downloaded
        /// give a count of 3 and a size of 40.
        /// </summary>
        public void CalculateStatusLabel()
        {
            ulong sizeLeft = 0;
            int count = 0;

            // Add the size of all checked updates that has NOT been downloaded
            foreach (UpdateBase ub in updateView.GetCheckedUpdates())
            {
                if (!ub.Downloaded)
                {
                    sizeLeft += ub.Size;
                }
                count++;
            }

            parentPresenter.SetStatusLabel(count, sizeLeft);
        }

        bool SetInstall()
        {
            IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
            // Earlier install marks are reset first, so only the rows checked now are installed;
            // EnginePosition ties each row back to its index in the engine.
            engine.ResetDownloads(true);
            foreach (UpdateBase ub in updateView.GetCheckedUpdates())
            {
                engine.SetInstall(ub.EnginePosition);
            }

            return true;
        }

        void OrderUpdatesForPresentation()
        {
            // Order the updates to get critical ones first
            IUpdateEngine engine = ObjectFactory.GetInstance<IUpdateEngine>();
            int updateCount = engine.GetUpdateCount();

            // Each critical update is inserted at the front, so critical ones appear in reverse
            // engine order ahead of the others: engine order A (critical), B, C (critical) becomes
            // C, A, B.
            for (int i = 0; i < updateCount; i++)
            {
                UpdateBase ub = engine.GetUpdate(i);
                if (ub.Critical)
                {
                    updates.Insert(0, ub);
                }
                else
                {
                    this.updates.Add(ub);
                }
            }
        }

        public override void Install()
        {
            // Without elevation, the wizard starts a new instance of the service executable on the
            // display page and closes itself once the launch returns anything but -1; on failure,
            // the flag is cleared so Install can be tried again.
            if (!OSUtils.IsElevated())
            {
                if (!shouldClose)
                {
                    shouldClose = true;

					ILaunchProcess launchProcess = ObjectFactory.GetInstance<ILaunchProcess>();

                    if (launchProcess.Launch(UpdateConstants.UpdateServiceExe, "/page display", false, true) != -1)
                    {
                        parentPresenter.Close();
                    }
                    else
                    {
                        shouldClose = false;
                    }
                }
                return;
            }

            List<WarningMessage> warnings = GetWarningMessages();

            // Without warnings the install goes ahead at once; otherwise it goes ahead only if the
            // user accepts them in the view.
            if ((warnings.Count == 0) || (updateView.DisplayWarningMessages(warnings)))
            {

                SetInstall();
                // Pushed, so Back from downloading returns to this list and Display rebuilds it.
                parentPresenter.ChangePage(typeof(IDownloadingPageView), true);
            }
        }
        #region Private help methods
        List<WarningMessage> GetWarningMessages()
        {
            List<WarningMessage> displayedMessages = new List<WarningMessage>();

            foreach (UpdateBase update in updateView.GetCheckedUpdates())
            {
                displayedMessages.AddRange(update.WarningMessages);
            }

            return displayedMessages;
        }
        #endregion Private help methods

        #region Calls from the presenter
        public override void SaveUpdatesList()
        {
            updateView.SaveUpdateList(updates);
        }

        public override void SelectAll()
        {
            updateView.SelectAll();
        }

        public override void SelectNone()
        {
            updateView.SelectNone();
        }
        #endregion
    }
}
