/*
 * Builds an MSI-based update from plugin feed XML and from field values supplied through an
 * UpdateFieldDelegate, then decides whether that update applies to this machine. FromXML reads
 * four required feed fields and an optional minimum version. It then fills the display fields from
 * the delegate and derives CacheLocation from Name and UpdateProductVersion, so it must run before
 * CacheLocation or NeedUpdate are used. NeedUpdate matches the stored product code and version
 * range against the installed products, which it gets from an IMSIFramework resolved through
 * StructureMap, and leaves the final answer to the base class.
 */
using System;
using System.Linq;
using System.Xml;
using PriroRio.Common;
using System.IO;
using System.ComponentModel;
using StructureMap;
using PriroRio.UpdatePluginBase;

namespace PriroRio.UpdatePluginMSI
{
    public class MSIUpdate : BaseUpdate
    {
        private string updateProductCode;
        private Version updateProductVersion;
        /// <summary>
        /// Defaults to 0.0 so that, when the feed omits updateMinimumVersion, every installed
        /// version passes the lower-bound check in NeedUpdate.
        /// </summary>
        private Version updateMinimumVersion = new Version(0, 0);
        private UpdateSoftwareType softwareType;
        private string description;
        private ulong size;
        private string cacheLocation;
        /// <summary>
        /// Browsable(false) hides this property and the next three from a PropertyGrid, while the
        /// Description-tagged properties below stay visible with that text.
        /// </summary>
        [Browsable(false)]
        public ulong Size
        {
            get { return size; }
            set { size = value; }
        }
        
        [Browsable(false)]
        public string UpdateProductCode
        {
            get { return updateProductCode; }
            set { updateProductCode = value; }
        }

        [Browsable(false)]
        public Version UpdateProductVersion
        {
            get { return updateProductVersion; }
            set { updateProductVersion = value; }
        }

        [Browsable(false)]
        public Version UpdateMinimumVersion
        {
            get { return updateMinimumVersion; }
            set { updateMinimumVersion = value; }
        }

        [Description("Type of software")]
        public UpdateSoftwareType SoftwareType
        {
            get { return softwareType; }
            set { softwareType = value; }
        }

        [Description("Description of this update")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [Description("Directory of this update on the drive")]
        public string CacheLocation
        {
            get { return cacheLocation; }
            set { cacheLocation = value; }
        }

        /// <summary>
        /// Creates an MSIUpdate object from a given XML string and UpdateInfo delegate. 
        /// </summary>
        /// <param name="xml">An XML string containing the update name, description, and type</param>
        /// <param name="updateInfo">The UpdateInfo delegate for this update</param>
        /// <returns>An MSIUpdate object from the given information</returns>
        public static MSIUpdate FromXML(string xml, UpdateFieldDelegate updateInfo)
        {
            MSIUpdate msiUpdate = new MSIUpdate();
            XmlDocument doc = new XmlDocument();
            int requiredFieldCount = 0;
            try
            {
                doc.LoadXml(xml);
                // Only the first child of the document is examined, so the plugin element must
                // come first; an XML declaration or comment ahead of it takes the failure branch.
                if (doc.ChildNodes[0].Name == "plugin")
                {
                    // Four fields are explicitly needed from the plugin XML file, walk through them.
                    foreach (XmlNode childNode in doc.ChildNodes[0].ChildNodes)
                    {
                        switch (childNode.Name)
                        {
                            case "downloadUrl":
                                msiUpdate.DownloadUrl = childNode.InnerText;
                                // Each of the four required cases adds one, so a repeated element
                                // counts again and its later value wins; for example, two
                                // downloadUrl elements plus the other three required fields give a
                                // count of 5 and fail the check below.
                                requiredFieldCount++;
                                break;
                            case "downloadChecksum":
                                msiUpdate.DownloadChecksum = childNode.InnerText;
                                requiredFieldCount++;
                                break;
                            case "updateProductCode":
                                msiUpdate.UpdateProductCode = childNode.InnerText;
                                requiredFieldCount++;
                                break;
                            case "updateProductVersion":
                                // A malformed version string makes the Version constructor throw,
                                // and that exception ends up wrapped by the catch below.
                                msiUpdate.UpdateProductVersion = new Version(childNode.InnerText);
                                requiredFieldCount++;
                                break;
                            case "updateMinimumVersion":
                                msiUpdate.UpdateMinimumVersion = new Version(childNode.InnerText);
                                break;
                            default:
                                break;
                        }
                    }
                    // If all four fields weren't filled in, then there's something wrong with the plugin feed.
                    if (requiredFieldCount != 4)
                    {
                        throw new ArgumentException("Not all required information present");
                    }
                }
                else
                {
                    throw new ArgumentException("Failed to get update plugin node");
                }
            }
            catch (Exception ex)
            {
                // The ArgumentExceptions thrown above are caught here as well, so callers see the
                // outer "Failed to parse update plugin" message with the specific reason as its
                // InnerException.
                throw new ArgumentException("Failed to parse update plugin", ex);
            }

            // These are the fields needed to display the update in the user interface
            msiUpdate.Name = (string)updateInfo(AllUpdateFields.Name);
            // These casts sit outside the try, so a delegate value of the wrong type raises a cast
            // exception directly rather than an ArgumentException; Size is unboxed, so the
            // delegate must return a boxed ulong for it.
            msiUpdate.SoftwareType = (UpdateSoftwareType)updateInfo(AllUpdateFields.SoftwareType);
            msiUpdate.Description = (string)updateInfo(AllUpdateFields.Description);
            msiUpdate.Size = (ulong)updateInfo(AllUpdateFields.Size);
            msiUpdate.Id = (string)updateInfo(AllUpdateFields.Id);
            // Determine where this update will be stored on the disk.
            if (UpdateConstants.InstallerCacheEnabled)
            {
                // Name must already be set at this point; for example, Name "Foo" with version 2.1
                // gives the folder "Foo 2.1" under InstallerCacheDir, after the text passes
                // through FileUtils.RemoveIllegalFileChars.
                msiUpdate.CacheLocation = Path.Combine(UpdateConstants.InstallerCacheDir, FileUtils.RemoveIllegalFileChars(msiUpdate.Name + " " + msiUpdate.UpdateProductVersion));
            }
            else
            {
                // Uses the same folder name as above, placed under the temporary directory
                // instead.
                msiUpdate.CacheLocation = Path.Combine(Path.GetTempPath(), FileUtils.RemoveIllegalFileChars(msiUpdate.Name + " " + msiUpdate.UpdateProductVersion));
            }
            return msiUpdate;
        }

        /// <summary>
        /// Checks to see if this update needs to installed based on the current software installed on the machine.
        /// </summary>
        /// <returns>True if the update is needed, false otherwise.</returns>
        public bool NeedUpdate()
        {
            // An update carrying the UpdateServiceUPC product code is never reported as needed,
            // and no installed-product query is made for it.
            if (updateProductCode == UpdateConstants.UpdateServiceUPC)
            {
                return false;
            }
            // Resolves whichever IMSIFramework implementation is registered with StructureMap.
            IMSIFramework msiFramework = ObjectFactory.GetInstance<IMSIFramework>();
            foreach (Product product in msiFramework.GetInstalledProducts())
            {
                // Needs an installed product with the same code whose version is strictly below
                // the update and at least the minimum; for example, with update 2.0 and minimum
                // 1.5, an installed 1.8 matches, while 2.0 or 1.4 do not.
                if (product.Code == updateProductCode && product.Version < updateProductVersion && product.Version >= updateMinimumVersion)
                {
                    // The first matching product hands the decision to BaseUpdate.NeedUpdate; if
                    // no product matches, the loop falls through to false.
                    return base.NeedUpdate();
                }
            }
            return false;
        }
    }
}
