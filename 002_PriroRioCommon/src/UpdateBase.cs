/*
 * Base data object for an available update. Plain properties carry its identity, version text,
 * flags, size, warnings, licensed products and go-live date, and the constructor creates both
 * lists empty. Displayed and Toasted are not kept in the object: each read or write goes to the
 * IUpdateConfig instance resolved from StructureMap's ObjectFactory, keyed by the update's Id
 * under its own section. Subclasses can use the protected fields directly.
 */
using System;
using System.Collections.Generic;
using StructureMap;

namespace PriroRio.Common
{
    public class UpdateBase
    {
        #region Constructor

        /// <summary>
        /// Both lists start empty, so callers such as SerialNumber.IsSerialNumberForProduct can
        /// iterate them without a null check unless a setter later assigns null.
        /// </summary>
        public UpdateBase()
        {
            warningMessages = new List<WarningMessage>();
            licensedProducts = new List<LicensedProduct>();
        }
        #endregion Constructor

        protected string name;
        protected string id;
        protected string relatedId;
        protected string displayVersion;
        protected bool critical;
        protected bool patch;
        protected string description;
        protected List<WarningMessage> warningMessages;
        protected string moreInfoUrl;
        protected ulong size;
        protected int enginePosition;
        protected bool downloaded;
        protected bool sspRequired;
        protected List<LicensedProduct> licensedProducts;
        /// <summary>
        /// Holds DateTime.MinValue until it is set.
        /// </summary>
        protected DateTime goLive;

        #region Public Properties

        public string Name
        {
            set { name = value; }
            get { return name; }
        }

        public string Id
        {
            set { id = value; }
            get { return id; }
        }

        public string RelatedId
        {
            set { relatedId = value; }
            get { return relatedId; }
        }

        public string DisplayVersion
        {
            set { displayVersion = value; }
            get { return displayVersion; }
        }

        public bool Critical
        {
            set { critical = value; }
            get { return critical;}
        }

        public bool Patch
        {
            set { patch = value; }
            get { return patch; }
        }
        public string Description
        {
            set { description = value; }
            get { return description; }
        }

        public string MoreInfoUrl
        {
            set { moreInfoUrl = value; }
            get { return moreInfoUrl; }
        }

        public ulong Size
        {
            set { size = value; }
            get { return size; }
        }

        public List<WarningMessage> WarningMessages
        {
            set { warningMessages = value; }
            get { return warningMessages; }
        }

        public int EnginePosition
        {
            get { return enginePosition; }
            set { enginePosition = value; }
        }

        public bool Downloaded
        {
            get { return downloaded; }
            set { downloaded = value; }
        }

        public bool SspRequired
        {
            get { return sspRequired; }
            set { sspRequired = value; }
        }

        public List<LicensedProduct> LicensedProducts
        {
            get { return licensedProducts; }
            set { licensedProducts = value; }
        }

        /// <summary>
        /// Reads and writes go to configuration keyed by Id, so two UpdateBase objects with the
        /// same Id share one flag, and Id must be set before the flag is used. A fresh
        /// ObjectFactory lookup happens on every access.
        /// </summary>
        public bool Displayed
        {
            get
            {
                return ObjectFactory.GetInstance<IUpdateConfig>().GetBool(UpdateConfig.DisplayedUpdatesSection, this.Id, false, false);
            }

            set
            {
                ObjectFactory.GetInstance<IUpdateConfig>().SetObject(UpdateConfig.DisplayedUpdatesSection, this.Id, value);
            }
        }

        /// <summary>
        /// Works like Displayed but under the toasted section, so the two flags are tracked
        /// independently for each Id.
        /// </summary>
        public bool Toasted
        {
            get
            {
                return ObjectFactory.GetInstance<IUpdateConfig>().GetBool(UpdateConfig.ToastedUpdatesSection, this.Id, false, false);
            }

            set
            {
                ObjectFactory.GetInstance<IUpdateConfig>().SetObject(UpdateConfig.ToastedUpdatesSection, this.Id, value);
            }
        }

        public DateTime GoLive
        {
            set { goLive = value; }
            get { return goLive; }
        }
        #endregion Public Properties

    }
}
