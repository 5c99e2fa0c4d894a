/*
 * Holds one update read from catalog XML and answers whether it should be offered and installed.
 * FromXML builds an instance and rejects XML that lacks any of eight required elements. Assigning
 * Plugin hands the saved plugin XML to that plugin and keeps the returned position. NeedUpdate,
 * SetInstall and the version checks then pass that position back to the same plugin. PluginXml
 * must therefore be set before Plugin, which FromXML's parse order ensures.
 */
namespace PriroRio.UpdateEngine
{
    using PriroRio.Common;
    using StructureMap;
    using System;
    using System.Collections.Generic;
    using System.Xml;

    public class EngineUpdate : UpdateBase
    {
        /// <summary>
        /// Resolved once, when the type is first used, and shared by every instance, including the
        /// static FromXML.
        /// </summary>
        private static readonly IReport m_report = ObjectFactory.GetInstance<IReport>();

        private UpdateSoftwareType m_updateSoftwareType;
        private bool m_bActivationRequired;
        private int m_gatingDays;
        private string m_pluginXml;
        private string m_pluginType;
        /// <summary>
        /// Set only through the Plugin property, whose setter also fills m_pluginPos; every later
        /// call to the plugin uses that pair.
        /// </summary>
        private IUpdatePlugin m_plugin;
        /// <summary>
        /// Position returned by the plugin's ParseXml; it is only meaningful to the plugin that
        /// returned it.
        /// </summary>
        private int m_pluginPos;
        private List<UpdateInfoInstallCondition> m_installConditions;
        private List<UpdateInfoHardware> m_unsupportedHardware;
        private List<UpdateInstallerPart> m_installerParts;
        private List<string> m_languages;

        public UpdateSoftwareType SoftwareType
        {
            get { return m_updateSoftwareType; }
            set { m_updateSoftwareType = value; }
        }

        public int GatingDays
        {
            get { return m_gatingDays; }
            set { m_gatingDays = value; }
        }

        public string PluginType
        {
            get { return m_pluginType; }
            set { m_pluginType = value; }
        }

        public string PluginXml
        {
            get { return m_pluginXml; }
            set { m_pluginXml = value; }
        }

        public IUpdatePlugin Plugin
        {
            get { return m_plugin; }
            set
            {
                // m_plugin is assigned before parsing, so if ParseXml or IsDownloaded throws, the
                // plugin stays set while the position and downloaded flag keep their old values.
                try
                {
                    m_plugin = value;
                    // Passes GetUpdateData as a callback so the plugin can read this update's
                    // fields while it parses; the XML is the plugin element saved by FromXML.
                    m_pluginPos = m_plugin.ParseXml(m_pluginXml, new UpdateFieldDelegate(GetUpdateData));
                    downloaded = m_plugin.IsDownloaded(m_pluginPos);
                }
                catch(Exception exc)
                {
                    // Any failure, including the "Unknown field" exception from GetUpdateData,
                    // reaches callers only as this CheckingForUpdatesError exception, with the
                    // original kept as the inner exception.
                    throw new UpdateServiceException(ErrorType.CheckingForUpdatesError, "Error parsing plugin information", exc, true);
                }
            }
        }

        public int PluginPosition
        {
            get { return m_pluginPos; }
        }

        public List<UpdateInfoInstallCondition> InstallConditions
        {
            get { return m_installConditions; }
            set { m_installConditions = value; }
        }

        public List<UpdateInfoHardware> UnsupportedHardware
        {
            get { return m_unsupportedHardware; }
            set { m_unsupportedHardware = value; }
        }

        public List<string> Languages
        {
            get { return m_languages; }
            set { m_languages = value; }
        }

        public bool ActivationRequired
        {
            get { return m_bActivationRequired; }
            set { m_bActivationRequired = value; }
        }

        public List<UpdateInstallerPart> InstallerParts
        {
            get { return m_installerParts; }
            set { m_installerParts = value; }
        }

        /// <summary>
        /// Constructor.  Sets instance variables to default values.
        /// </summary>
        public EngineUpdate()
        {
            // The lists are created empty up front so FromXML and callers can add to them without
            // null checks; licensedProducts and warningMessages are inherited fields.
            m_installConditions = new List<UpdateInfoInstallCondition>();
            m_unsupportedHardware = new List<UpdateInfoHardware>();
            licensedProducts = new List<LicensedProduct>();
            warningMessages = new List<WarningMessage>();
            m_languages = new List<string>();
            m_installerParts = new List<UpdateInstallerPart>();
        }

        /// <summary>
        /// Answers the plugin's field queries by boxing the matching property value; fields without
        /// a case throw a plain Exception.
        /// </summary>
        public object GetUpdateData(AllUpdateFields field)
        {
            switch(field)
            {
                case AllUpdateFields.Id:
                    return Id;
                case AllUpdateFields.Name:
                    return Name;
                case AllUpdateFields.DisplayVersion:
                    return DisplayVersion;
                case AllUpdateFields.Description:
                    return Description;
                case AllUpdateFields.PluginType:
                    return PluginType;
                case AllUpdateFields.Critical:
                    return Critical;
                case AllUpdateFields.Size:
                    return Size;
                case AllUpdateFields.GatingDays:
                    return GatingDays;
                case AllUpdateFields.SSPRequired:
                    return SspRequired;
                case AllUpdateFields.SoftwareType:
                    return SoftwareType;
                case AllUpdateFields.ActivationRequired:
                    return ActivationRequired;
                case AllUpdateFields.Patch:
                    return Patch;
                default:
                    throw new Exception("Unknown field");
            }
        }

        /// <summary>
        /// Set the members of update from string in format specified by API.
        /// </summary>
        /// <param name="xml">XML to parse in API format.</param>
        /// <returns>New Update filled in by passed in XML.</returns>
        static public EngineUpdate FromXML(string xml)
        {
            EngineUpdate returnUpdate = new EngineUpdate();
            XmlDocument updateInfoDocument;

            // LoadXml failures are rethrown as ArgumentException. Parse errors inside the element
            // loop below, such as a bad Boolean or number, propagate as their own exception types.
            try
            {
                updateInfoDocument = new XmlDocument();
                updateInfoDocument.LoadXml(xml);
            }
            catch(Exception exc)
            {
                throw new ArgumentException("Failed to parse update", exc);
            }
         
            // Only a root element named "update" is accepted; any other root is rejected at the
            // end of the method.
            if (updateInfoDocument.DocumentElement.Name == "update")
            {
                // Counts the eight required elements: productName, ID, displayVersion, critical,
                // softwareType, requiresSSP, downloadSize and plugin. It counts occurrences, so a
                // repeated required element also adds one. For example, two ID elements and no
                // plugin element still total eight.
                int requiredFieldCount = 0;
                foreach (XmlNode node in updateInfoDocument.DocumentElement.ChildNodes)
                {
                    switch (node.Name)
                    {
                        case "productName":
                            returnUpdate.Name = node.InnerText;
                            requiredFieldCount++;
                            break;
                        case "ID":
                            returnUpdate.Id = node.InnerText;
                            requiredFieldCount++;
                            break;
                        case "locale":
                            // Each locale element adds one language, so an update can list
                            // several.
                            returnUpdate.Languages.Add(node.InnerText);
                            break;
                        case "relatedId":
                            returnUpdate.RelatedId = node.InnerText;
                            break;
                        case "displayVersion":
                            returnUpdate.DisplayVersion = node.InnerText;
                            requiredFieldCount++;
                            break;
                        case "goLive":
                            // Date keeps only the calendar day, so a value with a time part still
                            // yields midnight for the gating arithmetic.
                            returnUpdate.GoLive = DateTime.Parse(node.InnerText).Date;
                            break;
                        case "critical":
                            returnUpdate.Critical = Boolean.Parse(node.InnerText);
                            requiredFieldCount++;
                            break;
                        case "patch":
                            returnUpdate.Patch = Boolean.Parse(node.InnerText);
                            break;
                        case "description":
                            returnUpdate.Description = node.InnerText;
                            break;
                        case "url":
                            returnUpdate.MoreInfoUrl = node.InnerText;
                            break;
                        case "requiresActivation":
                            returnUpdate.ActivationRequired = Boolean.Parse(node.InnerText);
                            break;
                        case "softwareType":
                            // The type comes from the code attribute, not the element text. A
                            // missing attribute throws here, and an unrecognised code throws
                            // ArgumentException from ConvertTextToSoftwareType.
                            if (node.Attributes["code"] != null)
                                returnUpdate.SoftwareType = ConvertTextToSoftwareType(node.Attributes["code"].InnerText);
                            else
                                throw new Exception();
                            requiredFieldCount++;
                            break;
                        case "requiresSSP":
                            returnUpdate.SspRequired = Boolean.Parse(node.InnerText);
                            requiredFieldCount++;
                            break;
                        case "downloadSize":
                            if (UInt64.Parse(node.InnerText) >= 0)
                            {
                                returnUpdate.Size = UInt64.Parse(node.InnerText);
                                requiredFieldCount++;
                            }
                            else
                                throw new Exception("Unable to parse download size");
                            break;
                        case "gatingDays":
                            returnUpdate.GatingDays = Int32.Parse(node.InnerText);
                            break;
                        case "plugin":
                            // OuterXml keeps the whole plugin element, tag included, for the
                            // plugin's ParseXml when Plugin is assigned later. The type attribute
                            // is mandatory.
                            returnUpdate.PluginXml = node.OuterXml;
                            if (node.Attributes["type"] != null)
                                returnUpdate.m_pluginType = node.Attributes["type"].InnerText;
                            else
                                throw new Exception();
                            requiredFieldCount++;
                            break;
                        case "installConditions":
                            // Only installCondition children are kept; other child elements are
                            // skipped without any log entry.
                            foreach (XmlNode installNode in node.ChildNodes)
                            {
                                if (installNode.Name == "installCondition")
                                    returnUpdate.InstallConditions.Add(new UpdateInfoInstallCondition(installNode));
                            }
                            break;
                        case "unsupportedHardware":
                            // Only device children are kept as unsupported hardware; others are
                            // ignored.
                            foreach (XmlNode hwNode in node.ChildNodes)
                            {
                                if (hwNode.Name == "device")
                                    returnUpdate.UnsupportedHardware.Add(new UpdateInfoHardware(hwNode));
                            }
                            break;
                        case "licensedProducts":
                            // Licensed product entries are not fatal: a bad or missing version is
                            // logged and that entry is dropped, while parsing continues.
                            foreach (XmlNode prodInfoNode in node.ChildNodes)
                            {
                                if (prodInfoNode.Name == "licensedProduct")
                                {
                                    if (prodInfoNode.Attributes["version"] != null)
                                    {
                                        try
                                        {
                                            // Version needs at least two parts. For example, "2.1"
                                            // parses, while "2" throws and is caught just below.
                                            Version productVersion = new Version(prodInfoNode.Attributes["version"].InnerText);
                                            LicensedProduct license = new LicensedProduct(prodInfoNode.InnerText, productVersion);
                                            returnUpdate.LicensedProducts.Add(license);
                                        }
                                        catch (Exception exc)
                                        {
                                            if (m_report.IsErrorReportingEnabled)
                                                m_report.LogError("Update:FromXML", "Unable to parse licensed products", exc);
                                        }
                                    }
                                    else
                                    {
                                        if (m_report.IsErrorReportingEnabled)
                                            m_report.LogError("Update:FromXML", "Unable to parse licensed products: version not found");
                                    }
                                }
                                else if (m_report.IsErrorReportingEnabled)
                                    m_report.LogError("Update:FromXML", "Unable to parse licensed products: product not found");
                            }
                            break;
                        case "installerParts":
                            // Unlike licensed products, a part that fails to parse is logged and
                            // then rethrown, which aborts the whole FromXML call.
                            foreach(XmlNode partNode in node.ChildNodes)
                            {
                                if(partNode.Name == "part")
                                {
                                    try
                                    {
                                        returnUpdate.InstallerParts.Add(new UpdateInstallerPart(partNode));
                                    }
                                    catch(Exception exc)
                                    {
                                        if(m_report.IsErrorReportingEnabled)
                                            m_report.LogError("Update:FromXML", "Unable to parse installer parts", exc);
                                        throw;
                                    }
                                }
                                else if(m_report.IsErrorReportingEnabled)
                                    m_report.LogError("Update:FromXML", "Unable to parse licensed products: product not found");

                            }
                            break;
                        // Unknown element names are ignored, so extra catalog fields do not break
                        // parsing.
                        default:
                            break;
                    }
                }
                // Exactly eight required occurrences must have been seen; this runs only after the
                // whole loop, so earlier parse exceptions take precedence.
                if (requiredFieldCount != 8)
                    throw new ArgumentException("Not all required information present");
            }
            else
                throw new ArgumentException("Failed to get update node");

            return returnUpdate;
        }

        /// <summary>
        /// The plugin check runs first and throws if no plugin is set. Install conditions are
        /// evaluated only when the plugin reports the update is needed, because &amp;&amp;
        /// short-circuits. Each false path records a failure statistic.
        /// </summary>
        public bool NeedUpdate()
        {
            if (CheckPluginUpdateNeeded())
            {
                if (CheckReleaseEnvironment() && CheckInstallConditions())
                    return true;
            }
            return false;
        }

        private bool CheckReleaseEnvironment()
        {
            return true;
        }

        /// <summary>
        /// Decides by server time whether the gating window lets this update through. Gating is
        /// skipped when ignoreGating is set, gatingDays is 0, or the server is already past goLive
        /// plus gatingDays. Otherwise a random release offset inside the window is drawn, so
        /// repeated calls can give different answers.
        /// </summary>
        public bool GetNeedFromGating(bool ignoreGating)
        {
            if (!ignoreGating)
            {
                // The server time comes from the plugin as text, so a plugin must be set and its
                // string must be parseable by DateTime.Parse.
                DateTime serverTime = DateTime.Parse(m_plugin.GetServerDateTime());
                if (m_gatingDays == 0 || serverTime > this.goLive.AddDays(m_gatingDays))
                    return true;
                Random numberGenerator = new Random();
                IUpdateOptions options = ObjectFactory.GetInstance<IUpdateOptions>();
                if (options.ScheduleDay == OptionsScheduleDays.EveryDay)
                {
                    // Next(m_gatingDays) returns 0 to gatingDays-1. For example, with gatingDays 5
                    // the update opens 0 to 4 days after goLive.
                    DateTime offsetDate = this.goLive.AddDays(numberGenerator.Next(m_gatingDays));
                    return offsetDate < serverTime;
                }
                else
                {
                    // For schedules other than every day, the offset is a whole number of weeks.
                    // For example, gatingDays 10 gives Ceiling(10/7) = 2, Next(2) yields 0 or 1,
                    // and the offset is 0 or 7 days after goLive.
                    int numberOfWeekGatingPossibilities = (int)Math.Ceiling((double)m_gatingDays / 7);
                    //number of weeks that update could get gated
                    int weeksUpdateWillBeGated = numberGenerator.Next(numberOfWeekGatingPossibilities);
                    DateTime offsetDate = this.goLive.AddDays(weeksUpdateWillBeGated * 7);
                    return offsetDate < serverTime;
                }
            }
            else
                return true;
        }

        /// <summary>
        /// Stops at the first condition that is false or throws, records why, and returns false. An
        /// empty list passes.
        /// </summary>
        private bool CheckInstallConditions()
        {
            foreach (UpdateInfoInstallCondition condition in m_installConditions)
            {
                try
                {
                    if (condition.Evaluate() == false)
                    {
                        AddEvaluationFailureStatistics(String.Format("Launch condition evaluated false: {0}", condition.Condition));
                        return false;
                    }
                }
                catch
                {
                    AddEvaluationFailureStatistics(String.Format("Error evaluating launch condition: {0}", condition.Condition));
                    return false;
                }
            }
            return true;
        }
        
        /// <summary>
        /// Records a displayed-update statistic carrying the failure reason for this update's id;
        /// the statistics service is resolved on every call.
        /// </summary>
        private void AddEvaluationFailureStatistics(string reason)
        {
            IUpdateStatistics statManager = ObjectFactory.GetInstance<IUpdateStatistics>();
            statManager.LogDisplayedUpdate(id, new DisplayStatistics(false, SspRequired, true, false, reason));
        }

        /// <summary>
        /// Returns false, after logging the plugin's update method, when the plugin says this
        /// position needs no update.
        /// </summary>
        private bool CheckPluginUpdateNeeded()
        {
            if(m_plugin == null)
                throw new Exception("Plugin must be set to install");
            if (!m_plugin.NeedUpdate(m_pluginPos))
            {
                AddEvaluationFailureStatistics(String.Format("Plugin \"{0}\" set update not needed", m_plugin.GetUpdateMethod()));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Marks this update for installation inside its plugin, by position; without a plugin it
        /// throws.
        /// </summary>
        public void SetInstall()
        {
            if(m_plugin != null)
                m_plugin.SetInstall(m_pluginPos);
            else
                throw new Exception("Plugin must be set to install");
        }

        /// <summary>
        /// Matching is case sensitive. "addon" maps to Toolkit, both "Other" and "dataserver" map
        /// to Other, and any other text throws ArgumentException.
        /// </summary>
        static private UpdateSoftwareType ConvertTextToSoftwareType(string text)
        {
            switch(text)
            {
                case "apiCodeLib":
                    return UpdateSoftwareType.API;
                case "applicationSoftware":
                    return UpdateSoftwareType.Application;
                case "module":
                    return UpdateSoftwareType.Module;
                case "addon":
                    return UpdateSoftwareType.Toolkit;
                case "hardwareDriver":
                    return UpdateSoftwareType.Driver;
                case "firmware":
                    return UpdateSoftwareType.Firmware;
                case "swutility":
                    return UpdateSoftwareType.Utility;
                case "runtime":
                    return UpdateSoftwareType.RunTime;
                case "Other":
                    return UpdateSoftwareType.Other;
                case "dataserver":
                    return UpdateSoftwareType.Other;
                default:
                    throw new ArgumentException("Type not found");
            }
        }

        /// <summary>
        /// Asks this update's plugin to compare its own position with the other update's position;
        /// it returns false when no plugin is set.
        /// </summary>
        public bool IsSameProduct(EngineUpdate update)
        {
            return m_plugin != null && m_plugin.IsSameProduct(m_pluginPos, update.m_pluginPos);
        }

        /// <summary>
        /// When both updates share the same plugin instance, compared by reference, the plugin
        /// compares versions by position. If the plugin throws NotImplementedException, or the
        /// plugins differ, display versions are compared instead. Without a plugin the result is
        /// false.
        /// </summary>
        public bool IsVersionGreaterThan(EngineUpdate update)
        {
            if(m_plugin != null)
            {
                try
                {
                    if(this.Plugin == update.Plugin)
                        return m_plugin.IsVersionGreater(this.PluginPosition, update.PluginPosition);
                }
                catch(System.NotImplementedException)
                {
                    //let it go through and check the display version
                }
                return IsDisplayVersionGreaterThan(update.DisplayVersion);
            }
            return false;
        }

        public bool IsDisplayVersionGreaterThan(string otherDisplayVersion)
        {
            // Both strings go through ConvertDisplayVersionToVersion, so text that cannot be
            // parsed counts as 0.0 and never compares greater than 0.0.
            return ConvertDisplayVersionToVersion(displayVersion) > ConvertDisplayVersionToVersion(otherDisplayVersion);
        }

        /// <summary>
        /// Turns display text into a Version and falls back to 0.0 when it cannot. For example, "5"
        /// fails as a single component, is retried as "5.0" and gives 5.0. "abc" is retried as
        /// "abc.0", fails with FormatException and gives 0.0. "1.x" gives 0.0 straight away.
        /// </summary>
        public Version ConvertDisplayVersionToVersion(string displayVersion)
        {
            try
            {
                return new Version(displayVersion);
            }
            catch (ArgumentException)
            {
                if (!displayVersion.Contains("."))
                    return ConvertDisplayVersionToVersion(displayVersion + ".0");
            }
            catch (FormatException)
            {
            }
            return new Version(0, 0);
        }

        /// <summary>
        /// Compares every installer part of this update with every part of the other and returns
        /// true on the first incompatible pair. If either list is empty, the result is false.
        /// </summary>
        public bool IsIncompatible(EngineUpdate update)
        {
            foreach (UpdateInstallerPart thisPart in this.InstallerParts)
            {
                foreach (UpdateInstallerPart otherPart in update.InstallerParts)
                {
                    if (UpdateInstallerPart.IsIncompatible(thisPart, otherPart))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Uses the same pairwise scan as IsIncompatible, with this update's part passed first to
        /// UpdateInstallerPart.IsDependent. It returns true on the first dependent pair.
        /// </summary>
        public bool IsDependent(EngineUpdate update)
        {
            foreach (UpdateInstallerPart thisPart in this.InstallerParts)
            {
                foreach (UpdateInstallerPart otherPart in update.InstallerParts)
                {
                    if (UpdateInstallerPart.IsDependent(thisPart, otherPart))
                        return true;
                }
            }
            return false;
        }
    }
}
