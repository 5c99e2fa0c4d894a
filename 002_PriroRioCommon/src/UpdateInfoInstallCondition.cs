using System;
using System.Xml;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Contains a install condition found in a package,  which when
    /// evaluated to true,  means the packge should not be installed.
    /// </summary>
    public class UpdateInfoInstallCondition
    {
        private string type;
        private string condition;

        /// <summary>
        /// Type of install condition (Only MSI currently supported)
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Actual condition 
        /// </summary>
        public string Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        /// <summary>
        /// The UpdateInfoInstallCondition Class Constructor
        /// </summary>
        /// <param name="type">Type of the install condition</param>
        /// <param name="condition">Actual install condition</param>
        public UpdateInfoInstallCondition(string type, string condition)
        {
            this.type = type;
            this.condition = condition;
        }

        /// <summary>
        /// Constructor for the UpdateInfoInstallCondition class.
        /// </summary>
        /// <param name="node">XmlNode containing Install Condition information.</param>
        public UpdateInfoInstallCondition(XmlNode node)
        {
            if (node.Attributes["type"] != null)
                this.type = node.Attributes["type"].InnerText;
            
            this.condition = node.InnerText;
        }

        /// <summary>
        /// Evaluate the condition on the system,  to tell us whether or not
        /// the package should be installed.
        /// </summary>
        /// <returns>True if the condition evaluates,  false otherwise</returns>
        public bool Evaluate()
        {
            if (type == "MSI")
            {
                IMSIFramework msi = ObjectFactory.GetInstance<IMSIFramework>();
                return msi.EvaluateLaunchConditions(this.condition);
            }
            return false;
        }
    }
}
