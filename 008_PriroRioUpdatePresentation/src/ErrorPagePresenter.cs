/*
 * Shows the error stored in the parent presenter and logs it through the report. A fatal error
 * leaves only the Finish button, which closes the wizard. A non-fatal one offers Back when there
 * is a page to return to, and Cancel and Options otherwise.
 */
using System;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public class ErrorPagePresenter : UpdateServicePagePresenterBase, IErrorPagePresenter
    {
        #region Private member variables
        IErrorPageView errorPageView;
        IReport report;
        #endregion

        #region Constructor
        public ErrorPagePresenter(IUpdateServicePresenter parentPresenter, IReport report)
            : base(parentPresenter)
        {
            this.report = report;
        }
        #endregion

        #region IView Members

        public IView View
        {
            get
            {
                return errorPageView;
            }
            set
            {
                errorPageView = (IErrorPageView)value;
            }
        }

        #endregion

        #region IPresenter Members

        public override string HelpPage
        {
            get
            {
                return "US_ErrorPage.html";
            }
        }

        #endregion

        #region IErrorPagePresenter Members

        public override void Display()
        {
            // Display expects the parent's Exception to be set; every page sets it before moving
            // here.
            report.LogError("Error Page", parentPresenter.Exception);
            errorPageView.SetError(parentPresenter.Exception.GetErrorType);

            if (parentPresenter.Exception.Fatal)
            {
                parentPresenter.EnableUIElements(UIElements.FinishButton);
            }
            else
            {
                // Starts with no flags, so Back is only added when the stack holds a page.
                UIElements elements = 0;
                if (parentPresenter.CanGoBack())
                {
                    elements |= UIElements.BackButton;
                }
                parentPresenter.EnableUIElements(elements | UIElements.CancelButton | UIElements.OptionsLink);
            }
        }

        #endregion 
    }
}
