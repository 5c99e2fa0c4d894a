using System;
using System.Xml;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Contains information about a piece of hardware that may be
    /// installed on the system.  Used by the Driver Plugin
    /// to determine if a hardware device is present or not before
    /// running an update.
    /// </summary>
    public class UpdateInfoHardware
    {
        private string _name;
        private string _pnpstring;
        private string _hardwareId;

        /// <summary>
        /// Friendly name of the hardware
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Windows Plug and Play String. 
        /// </summary>
        public string PnpString
        {
            get { return _pnpstring; }
            set { _pnpstring = value; }
        }

        /// <summary>
        /// Internal TELRAVIK specific ID
        /// </summary>
        public string HardwareId
        {
            get { return _hardwareId; }
            set { _hardwareId = value; }
        }

        /// <summary>
        /// Construct an UpdateInfoHardware object from an XML Node.
        /// </summary>
        /// <param name="node">XmlNode to get information from.</param>
        public UpdateInfoHardware(XmlNode node)
        {
            if(node.Attributes["name"] != null)
            {
                _name = node.Attributes["name"].InnerText;
            }

            foreach (XmlNode child in node.ChildNodes)
            {
                switch (child.Name)
                {
                    case "pnpString":
                        _pnpstring = child.InnerText;
                        break;
                    case "hardwareId":
                        _hardwareId = child.InnerText;
                        break;
                }
            }
        }

        /// <summary>
        /// Constructor to create a Hardware object.
        /// </summary>
        /// <param name="name">Friendly name of the hardware</param>
        /// <param name="pnpString">Plug and Play string of the hardware</param>
        public UpdateInfoHardware(string name, string pnpString)
        {
            _pnpstring = pnpString;
            _name = name;
        }

        /// <summary>
        /// Evaluates whether or not this piece of hardware
        /// is present on this machine.
        /// </summary>
        /// <returns>True if the Hardware is present,  false otherwise</returns>
        public bool SystemContainsDevice()
        {
            IHardwareInterface hwInt = ObjectFactory.GetInstance<IHardwareInterface>();
            return hwInt.IsHardwarePresent(_pnpstring);
        }
    }
}
