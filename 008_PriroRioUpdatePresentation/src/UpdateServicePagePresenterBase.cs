/*
 * Base class for every wizard page presenter, holding the parent presenter that pages use to
 * navigate, enable buttons and share errors. By default, Cancel closes the whole wizard, Back does
 * nothing and there is no help page. Every other action throws NotImplementedException, so each
 * page must override only the buttons it enables.
 */
using System;
using PriroRio.Common;
using StructureMap;

namespace PriroRio.UpdatePresentation
{
    [Pluggable("Default")]
    public abstract class UpdateServicePagePresenterBase
    {
        protected readonly IUpdateServicePresenter parentPresenter;

        public UpdateServicePagePresenterBase(IUpdateServicePresenter parentPresenter)
        {
            this.parentPresenter = parentPresenter;
        }

        public abstract void Display();
        /// <summary>
        /// A null value is handed to the view's DisplayHelp when a page has no help topic.
        /// </summary>
        public virtual string HelpPage { get { return null; } }
        public virtual void Cancel() { parentPresenter.Close(); }
        /// <summary>
        /// Pages with background work override this to cancel it before the parent pops back to the
        /// previous page.
        /// </summary>
        public virtual void Back() { }

        public virtual void AdvancedInstall() { throw new NotImplementedException(); }
        public virtual void Install() { throw new NotImplementedException(); }
        public virtual void RemoveCache() { throw new NotImplementedException(); }
        public virtual void SaveUpdatesList() { throw new NotImplementedException(); }
        public virtual void SelectAll() { throw new NotImplementedException(); }
        public virtual void SelectNone() { throw new NotImplementedException(); }
        public virtual void CheckForUpdates() { throw new NotImplementedException(); }
    }
}
