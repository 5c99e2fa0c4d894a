using System;
using System.Collections;
using System.Xml;
using PriroRio.Common;

namespace PriroRio.UpdateEngine
{
    /// <summary>
    /// Represents the entire update catalog and all updates within it.
    /// </summary>
    public class UpdateCatalog
    {
        #region Constructor
        /// <summary>
        /// Default constructor.
        /// </summary>
        public UpdateCatalog()
        {
            _Updates = new ArrayList();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the array of Updates.
        /// </summary>
        public ArrayList Updates
        {
            get
            {
                return _Updates;
            }

            set
            {
                _Updates = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates an instance of UpdateCatalog from the given xml.
        /// </summary>
        /// <param name="xml">The xml serialized version of UpdateCatalog</param>
        /// <returns>An UpdateCatalog object.</returns>
        public static UpdateCatalog FromXML(string xml)
        {
            try
            {
                UpdateCatalog catalog = new UpdateCatalog();

                // Create the XmlDocument.
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(xml);

                // Save each update to the array.
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name == "update")
                    {
                        catalog.Updates.Add(EngineUpdate.FromXML(node.OuterXml));
                    }
                }

                return catalog;
            }
            catch (Exception ex)
            {
                // Wrap the exception.
                throw new UpdateServiceException(ErrorType.CheckingForUpdatesError, "Error parsing catalog", ex, true);
            }
        }
        #endregion

        #region Private members
        /// <summary>
        /// Array of EngineUpdate object.
        /// </summary>
        private ArrayList _Updates;
        #endregion
    } // End class UpdateCatalog

} // End namespace PriroRio.UpdateEngine
