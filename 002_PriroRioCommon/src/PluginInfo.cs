/*
 * Describes a plugin by name, version and file path, with an optional culture. The constructor
 * sets the first three values, while Culture stays null until it is assigned through its property.
 */
using System;
using StructureMap.Attributes;
using System.Globalization;

namespace PriroRio.Common
{
    public class PluginInfo
    {
        #region Constructor

        public PluginInfo(string name, Version version, string filePath)
        {
            m_name = name;
            m_version = version;
            m_filePath = filePath;
        }
        #endregion Constructor

        #region Private Members

        private string m_name;
        private Version m_version;
        private string m_filePath;
        private CultureInfo m_culture;

        #endregion Private Members

        #region Public Properties

        public string Name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        public Version PluginVersion
        {
            set { m_version = value; }
            get { return m_version; }
        }

        public string FilePath
        {
            set { m_filePath = value; }
            get { return m_filePath; }
        }

        /// <summary>
        /// Not set by the constructor, so code that reads it must handle null for plugins whose
        /// culture was never assigned.
        /// </summary>
        public CultureInfo Culture
        {
            get { return m_culture; }
            set { m_culture = value; }
        }
        #endregion Public Properties
    }
}
