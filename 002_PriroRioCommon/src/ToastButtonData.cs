/*
 * Holds the settings of one notification button and converts them to and from XML child elements.
 * The XML constructor reads each known child into a property and counts the children it
 * recognised, requiring seven. ToXml writes the same seven element names, with the booleans as
 * "True"/"False" and the hour count as digits, so Convert can read them back and ToXml output can
 * be fed to the XML constructor.
 */
namespace PriroRio.Common {
	using System;
	using System.Xml;

	public class ToastButtonData
	{
		/// <summary>
		/// Starts every string as empty rather than null, so GetHashCode and comparisons work on a
		/// fresh instance; PersistHours keeps its default of zero.
		/// </summary>
		public ToastButtonData()
		{
			Label = "";
			Command = "";
			Arguments = "";
			Persist = false;
			Visible = false;
			RequiresElevation = false;
		}

		/// <summary>
		/// Any child name outside the seven known ones throws XmlException, and so do comment or
		/// whitespace nodes if the document keeps them; unparsable booleans or numbers throw from
		/// Convert.
		/// </summary>
		public ToastButtonData(XmlNode node) {

			int count = 0;
			foreach (XmlNode n in node.ChildNodes)
			{
				switch (n.Name)
				{
					case "label":
						Label = n.InnerText;
						count++;
						break;
					case "command":
						Command = n.InnerText;
						count++;
						break;
					case "arguments":
						Arguments = n.InnerText;
						count++;
						break;
					case "persist":
						Persist = Convert.ToBoolean(n.InnerText);
						count++;
						break;
					case "persistHours":
						PersistHours = Convert.ToInt32(n.InnerText);
						count++;
						break;
					case "visible":
						Visible = Convert.ToBoolean(n.InnerText);
						count++;
						break;
					case "elevationRequired":
						RequiresElevation = Convert.ToBoolean(n.InnerText);
						count++;
						break;
					default:
						throw new XmlException("Invalid XML element");
				}
			}
			// A node with fewer recognised children, for example one without persistHours, leaves
			// count at 6 and throws.
			if (count != 7)
				throw new Exception("Missing toast button information");
		}

		public string Label { get; set; }
		public string Command { get; set; }
		public string Arguments { get; set; }
		public bool Persist { get; set; }
		public int PersistHours { get; set; }
		public bool Visible { get; set; }
		public bool RequiresElevation { get; set; }

		/// <summary>
		/// Delegates to the == operator, so a null argument or one that is not a ToastButtonData
		/// compares false.
		/// </summary>
		public override bool Equals(object obj) {
			return this == (obj as ToastButtonData);
		}
		
		public override int GetHashCode()
		{
			return Label.GetHashCode();
		}

		public static bool operator ==(ToastButtonData x, ToastButtonData y)
		{
			if (ReferenceEquals(x, y))
				return true;
			if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
				return false;
			return (x.Label == y.Label) &&
				(x.Command == y.Command) &&
				(x.Arguments == y.Arguments) &&
				(x.Persist == y.Persist) &&
				(x.PersistHours == y.PersistHours) &&
				(x.Visible == y.Visible) &&
				(x.RequiresElevation == y.RequiresElevation);
		}

		public static bool operator !=(ToastButtonData x, ToastButtonData y)
		{
			return !(x == y);
		}
		
		public void ToXml(XmlDocument xmlDoc, XmlElement xmlElement) {
			addElement(xmlDoc, xmlElement, "label", Label);
			addElement(xmlDoc, xmlElement, "command", Command);
			addElement(xmlDoc, xmlElement, "arguments", Arguments);
			addElement(xmlDoc, xmlElement, "persist", Persist.ToString());
			addElement(xmlDoc, xmlElement, "persistHours", PersistHours.ToString());
			addElement(xmlDoc, xmlElement, "visible", Visible.ToString());
			addElement(xmlDoc, xmlElement, "elevationRequired", RequiresElevation.ToString());
		}

		private void addElement(XmlDocument xmlDoc, XmlElement xmlElement, String elementName, String elementValue) {
			XmlElement element = xmlDoc.CreateElement(elementName);
			element.InnerText = elementValue;
			xmlElement.AppendChild(element);
		}
	}
}
