/*
 * Describes one installer part of an update by name, upgrade code and version, plus lists of
 * product ranges that it is incompatible with or depends on. It can be built directly or parsed
 * from an XML element: the name, upgradeCode and version attributes are required, and
 * incompatibilities and dependencies children list the ranges. The static methods compare two
 * parts by upgrade code and inclusive version range. Incompatibility is checked in both
 * directions, but dependency only from the first part to the second.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace PriroRio.Common
{
    public class UpdateInstallerPart
    {
        #region Constructor

        public UpdateInstallerPart(string name, string upgradeCode, Version version)
        {
            m_name = name;
            m_upgradeCode = upgradeCode;
            m_version = version;

            m_Incompatibilities = new List <ProductIncompatibility>();
            m_Dependencies = new List<ProductDependency>();
        }

        /// <summary>
        /// Construct from the XML node
        /// </summary>
        /// <param name="node"></param>
        public UpdateInstallerPart(XmlNode node)
        {
            m_Dependencies = new List<ProductDependency>();
            m_Incompatibilities = new List<ProductIncompatibility>();

            // If any of the three attributes is missing, an ArgumentException with the same
            // message is thrown before any child is read; a malformed version string makes the
            // Version constructor throw instead.
            if (node.Attributes["name"] != null)
            {
                if (node.Attributes["upgradeCode"] != null && node.Attributes["version"] != null)
                {
                    m_name = node.Attributes["name"].InnerText;
                    m_upgradeCode = node.Attributes["upgradeCode"].InnerText;
                    m_version = new Version(node.Attributes["version"].InnerText);
                }
                else
                    throw new ArgumentException("Missing installer part information");
            }
            else
            {
                throw new ArgumentException("Missing installer part information");
            }
            // Only direct children named exactly incompatibilities or dependencies are read, and
            // every child node under them becomes an entry. Other elements are ignored, and
            // repeated sections append to the same list.
            foreach (XmlNode subNode in node.ChildNodes)
            {
                if (subNode.Name == "incompatibilities")
                {
                    foreach (XmlNode incompatibleProductNode in subNode.ChildNodes)
                    {
                        m_Incompatibilities.Add(new ProductIncompatibility(incompatibleProductNode));
                    }
                }
                else if (subNode.Name == "dependencies")
                {
                    foreach (XmlNode dependedProductNode in subNode.ChildNodes)
                    {
                        m_Dependencies.Add(new ProductDependency(dependedProductNode));
                    }
                }
            }
        }
        #endregion Constructor

        #region Static Methods
        /// <summary>
        /// Symmetric: if A excludes B's upgrade code for 1.0 to 2.0 and B is 1.5, then
        /// IsIncompatible(A, B) and IsIncompatible(B, A) are both true.
        /// </summary>
        public static bool IsIncompatible(UpdateInstallerPart part1, UpdateInstallerPart part2)
        {
            return IsIncompatibleDirection(part1, part2) || IsIncompatibleDirection(part2, part1);
        }
        /// <summary>
        /// One-directional: true only when part1 declares a dependency matching part2's upgrade
        /// code, with part2's version inside the inclusive minimum-to-maximum range. For example, a
        /// range of 1.0 to 2.0 accepts 1.0 and 2.0 but not 2.0.1. An empty dependency list returns
        /// false.
        /// </summary>
        public static bool IsDependent(UpdateInstallerPart part1, UpdateInstallerPart part2)
        {
            foreach (ProductDependency prodEntry in part1.Dependencies)
            {
                // check upgrade codes
                if (prodEntry.UpgradeCode == part2.UpgradeCode)
                {
                    // check version
                    if (part2.Version >= prodEntry.MinimumVersion)
                    {
                        if (part2.Version <= prodEntry.MaximumVersion)
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Checks only whether part1 excludes part2; IsIncompatible calls it both ways.
        /// </summary>
        private static bool IsIncompatibleDirection(UpdateInstallerPart part1, UpdateInstallerPart part2)
        {
            foreach (ProductIncompatibility prodEntry in part1.Incompatibilities)
            {
                // check upgrade codes
                if (prodEntry.UpgradeCode == part2.UpgradeCode)
                {
                    // check version
                    if (part2.Version >= prodEntry.MinimumVersion)
                    {
                        if (part2.Version <= prodEntry.MaximumVersion)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        #endregion Static Methods

        #region Private Members

        private string m_name;
        private string m_upgradeCode;
        private Version m_version;
        private List<ProductIncompatibility> m_Incompatibilities;
        private List<ProductDependency> m_Dependencies;

        #endregion

        #region Public Properties

        public string Name
        {
            set { m_name = value; }
            get { return m_name; }
        }

        public string UpgradeCode
        {
            set { m_upgradeCode = value; }
            get { return m_upgradeCode; }
        }

        public Version Version
        {
            set { m_version = value; }
            get { return m_version; }
        }

        public List<ProductIncompatibility> Incompatibilities
        {
            set { m_Incompatibilities = value; }
            get { return m_Incompatibilities; }
        }

        public List<ProductDependency> Dependencies
        {
            set { m_Dependencies = value; }
            get { return m_Dependencies; }
        }

        #endregion Public Properties
    }
}
