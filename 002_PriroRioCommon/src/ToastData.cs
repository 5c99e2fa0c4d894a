/*
 * Holds one pop-up notification and moves it between memory and XML. Every constructor first sets
 * fresh defaults. Those are then overwritten either from a toastData node or from a file whose XML
 * signature is checked against an RSA key from a named key container. ToXml writes the same tags
 * and button positions that Parse reads, so its output parses back. The file constructor also
 * needs exactly one Signature element, which ToXml never writes. Equality compares every field,
 * including the cached file name, and compares dates by their string form.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace PriroRio.Common
{
    public class ToastData
    {
        // Public Types
        #region Public Types

        /// <summary>
        /// Determines the background color
        /// </summary>
        public enum BackgroundType
        {
            /// <summary>
            /// The default that the parameterless constructor sets; Parse maps the text
            /// "UpdateService" here and any other background text to NI.
            /// </summary>
            UpdateService,
            NI
        }

        /// <summary>
        /// Each value is the index into m_buttons and the number carried in a button's position
        /// attribute: Left is 0, Right is 1, Close is 2.
        /// </summary>
        public enum ButtonLocationId
        {
            Left,
            Right,
            Close,
        }

        #endregion

        // Members
        #region Members
        private const String CurrentVersion = "1.0.0";
        /// <summary>
        /// Together with the toast id and FileSuffix, this forms the default file name, e.g. id
        /// "abc" gives "AllaTro.abc.xml".
        /// </summary>
        private const String FilePrefix = "AllaTro.";
        private const String FileSuffix = ".xml";

        /// <summary>
        /// A new GUID string unless Parse reads an id element; also the only input to GetHashCode.
        /// </summary>
        String m_toastID;
        DateTime m_creationDate;
        DateTime m_displayDate;
        Version m_version = new Version(CurrentVersion);
        /// <summary>
        /// Starts equal to the toast id and is replaced by the text of the "type" element when
        /// parsing.
        /// </summary>
        String m_uniqueFamilyId;
        String m_text = String.Empty;
        String m_title = String.Empty;
        /// <summary>
        /// Always three slots, one per ButtonLocationId, because the length is Close plus one.
        /// </summary>
        ToastButtonData[] m_buttons = new ToastButtonData[(int)ButtonLocationId.Close + 1];
        BackgroundType m_background;
        String m_filename;

        #region XML Tags
        const String ToastXmlToastDataTag = "toastData";

        const String ToastXmlVerTag = "version";
        const String ToastXmlTypeTag = "type";
        const String ToastXmlIdTag = "id";
        const String ToastXmlCreationDateTag = "creationDate";
        const String ToastXmlDisplayDateTag = "displayDate";
        const String ToastXmlTitleTag = "title";
        const String ToastXmlTextTag = "text";
        const String ToastXmlButtonsBlock = "buttons";
        const String ToastXmlButtonTag = "button";
        const String ToastXmlButtonPositionAttr = "position";
        const String ToastXmlSignatureTag = "Signature";
        const String ToastXmlBackgroundTag = "background";

        #endregion
        #endregion

        // Members of Interest
        #region Members of Interest

        public System.DateTime CreationDate
        {
            get
            {
                return m_creationDate;
            }
        }

        public System.DateTime DisplayDate
        {
            get
            {
                return m_displayDate;
            }
            set
            {
                m_displayDate = value;
            }
        }
        public System.Version Version
        {
            get
            {
                return m_version;
            }
            set
            {
                m_version = value;
            }
        }

        public String Text
        {
            get
            {
                return m_text;
            }
            set
            {
                m_text = value;
            }
        }

        public String Title
        {
            get
            {
                return m_title;
            }
            set
            {
                m_title = value;
            }
        }

        public ToastButtonData[] Buttons
        {
            get
            {
                return m_buttons;
            }
            set
            {
                m_buttons = value;
            }
        }

        public static string Prefix
        {
            get { return FilePrefix; }
        }

        public static string Suffix
        {
            get { return FileSuffix; }
        }

        public String UniqueFamilyId
        {
            get
            {
                return m_uniqueFamilyId;
            }
            set
            {
                m_uniqueFamilyId = value;
            }
        }

        public BackgroundType BackgroundImage
        {
            get
            {
                return m_background;
            }
            set
            {
                m_background = value;
            }
        }

        public String Filename
        {
            get
            {
                // The name is built once and cached, so it uses whatever id is set on first read.
                // The file constructor pre-fills it with the path it was given, and then this
                // branch never runs.
                if (m_filename == null)
                    m_filename = Path.Combine(UpdateConstants.ToastDirectory, String.Format("{0}{1}{2}", FilePrefix, m_toastID, FileSuffix));
                return m_filename;
            }
        }
        #endregion

        /// <summary>
        /// Default constructor
        /// </summary>
        public ToastData()
        {
            m_background = BackgroundType.UpdateService;

            // set to the default buttons
            for (int i = 0; i < m_buttons.Length; i++)
            {
                // Defaults fill every slot so ToXml and the == operator can index all three. Parse
                // only replaces the slots named by position attributes.
                m_buttons[i] = new ToastButtonData();
            }

            // the default constructor creates a new toast ID
            m_creationDate = System.DateTime.Now;
            m_displayDate = m_creationDate;
            m_toastID = Guid.NewGuid().ToString();
            // Until Parse reads a "type" element, the family id is the toast's own id.
            m_uniqueFamilyId = m_toastID;
        }

        public ToastData(XmlNode node)
            : this()
        {
            // Runs after this() has set the defaults, so any field Parse does not touch keeps its
            // default. No signature check happens on this path, and Parse's exceptions reach the
            // caller unwrapped.
            this.Parse(node);
        }

        /// <summary>
        /// Constructor that initializes the object from a toast file
        /// </summary>
        /// <param name="toastFileName">the file to parse</param>
        public ToastData(String toastFileName)
            : this()
        {
            if (!File.Exists(toastFileName))
                throw new Exception("Failed to find toast file");

            // Set before parsing, so a toast loaded from disk reports the actual path rather than
            // one built from its id.
            m_filename = toastFileName;

            // attempt to open the file
            String fileData;
            try
            {
                fileData = File.ReadAllText(toastFileName);
            }
            catch (Exception ex)
            {
                throw new Exception("Error reading toast file", ex);
            }

            // create an XML document from the toast file
            XmlDocument toastDocument = new XmlDocument();
            try
            {
                // load the XML document
                toastDocument.LoadXml(fileData);

                // verify that the signature matches
                if (!VerifyXmlToast(toastDocument))
                    throw new XmlException("Toast Signature Rejected");

                // Only the first toastData element is parsed. If there is none, the null node
                // fails inside Parse, and that failure is wrapped below like any other.
                this.Parse(toastDocument.GetElementsByTagName(ToastXmlToastDataTag)[0]);
            }
            catch (Exception ex)
            {
                // Signature rejection, bad versions, bad dates and missing fields all end up here
                // as one wrapped exception, with the cause kept as the inner exception.
                throw new Exception("Failed to parse toast", ex);
            }
        }

        private void Parse(XmlNode nodeToast)
        {
            // Counts each recognised element as it is met. Seven single fields plus three
            // positioned buttons make the 10 required at the end. Background and Signature add
            // nothing.
            int metrics = 0;

            if (nodeToast.Name != ToastXmlToastDataTag)
                throw new XmlException("Invalid XML: Cannot find toastData block");

            foreach (XmlNode nodeInfo in nodeToast.ChildNodes)
            {
                switch (nodeInfo.Name)
                {
                    case ToastXmlVerTag:
                        this.m_version = new Version(nodeInfo.InnerText);
                        // Version "1.0" does not equal "1.0.0", because the missing build part is
                        // -1 rather than 0, so that text is rejected as well.
                        if (!this.m_version.Equals(new Version(CurrentVersion)))
                            throw new ArgumentException("Toast file contains incorrect version");
                        ++metrics;
                        break;
                    case ToastXmlTypeTag:
                        this.m_uniqueFamilyId = nodeInfo.InnerText;
                        ++metrics;
                        break;
                    case ToastXmlIdTag:
                        this.m_toastID = nodeInfo.InnerText;
                        ++metrics;
                        break;
                    case ToastXmlCreationDateTag:
                        // The text is read with the current culture's date rules, the same culture
                        // ToXml used to write it, so a file may not parse under a different
                        // culture.
                        this.m_creationDate = Convert.ToDateTime(nodeInfo.InnerText);
                        ++metrics;
                        break;
                    case ToastXmlDisplayDateTag:
                        this.m_displayDate = Convert.ToDateTime(nodeInfo.InnerText);
                        ++metrics;
                        break;
                    case ToastXmlTitleTag:
                        this.m_title = nodeInfo.InnerText;
                        ++metrics;
                        break;
                    case ToastXmlTextTag:
                        this.m_text = nodeInfo.InnerText;
                        ++metrics;
                        break;
                    case ToastXmlButtonsBlock:
                        foreach (XmlNode nodeButton in nodeInfo.ChildNodes)
                        {
                            // Children of the buttons block that are not button elements, or that
                            // lack a position attribute, are skipped without counting.
                            if (nodeButton.Name == ToastXmlButtonTag && nodeButton.Attributes[ToastXmlButtonPositionAttr] != null)
                            {
                                ++metrics;
                                int buttonPosition = Convert.ToInt32(nodeButton.Attributes[ToastXmlButtonPositionAttr].InnerText);
                                // The position must be 0, 1 or 2. Any other number fails on the
                                // array index and aborts the parse.
                                m_buttons[buttonPosition] = new ToastButtonData(nodeButton);
                            }
                        }

                        break;
                    case ToastXmlSignatureTag:
                        // Lets an enveloped signature sit inside toastData; its content is checked
                        // only by VerifyXmlToast.
                        break;
                    case ToastXmlBackgroundTag:
                        if (nodeInfo.InnerText == "UpdateService")
                            m_background = BackgroundType.UpdateService;
                        else if (nodeInfo.InnerText == "NI")
                            m_background = BackgroundType.NI;
                        else
                            m_background = BackgroundType.NI;
                        break;
                    // Any other child of toastData, including a comment node, aborts parsing.
                    default:
                        // if it's a bogus parameter
                        throw new XmlException("Invalid XML element");
                }
            }

            // if we found all the parameters that we need
            if (metrics != 10)
                throw new XmlException("Not all required information present");
        }

        /// <summary>
        /// Verifies the signature matches what we're expecting
        /// </summary>
        /// <param name="xmlDocument">The toast file in XML form</param>
        /// <returns></returns>
        private static bool VerifyXmlToast(XmlDocument xmlDocument)
        {
            if (xmlDocument == null)
                throw new ArgumentException("Invalid xmlDocument for signing");

            CspParameters cspParams = new CspParameters();
            cspParams.KeyContainerName = "XML_DSIG_RSA_KEY_ALLATRO";
            // The key used for verification comes from the named CSP key container on this
            // machine. If the container does not exist, the provider creates a new key in it.
            RSACryptoServiceProvider keyPair = new RSACryptoServiceProvider(cspParams);
            SignedXml signedToast = new SignedXml(xmlDocument);

            // verify there's one signature block
            XmlNodeList nodeList = xmlDocument.GetElementsByTagName(ToastXmlSignatureTag);
            // More than one Signature element counts as a failed verification, not as a rejected
            // signature, so the caller sees the exception rather than false.
            if (nodeList.Count != 1)
                throw new CryptographicException("Verification failed: Must have one and only one signature");

            // load the signature element into the SignedXml object
            signedToast.LoadXml((XmlElement)nodeList[0]);

            // A valid signature alone is not enough. The loop below also requires that it covers
            // the element that will be parsed.
            if (!signedToast.CheckSignature(keyPair))
                return false;

            // the signature must cover the toastData block that gets parsed
            XmlNode toastRoot = xmlDocument.GetElementsByTagName(ToastXmlToastDataTag)[0];
            // A reference with an empty URI signs the whole document and is accepted. A "#id"
            // reference is accepted only when that id resolves to the first toastData element.
            // References with no URI are ignored.
            foreach (Reference reference in signedToast.SignedInfo.References)
            {
                String uri = reference.Uri;
                if (uri == null)
                    continue;
                if (uri.Length == 0)
                    return true;
                if (uri[0] == '#' && toastRoot != null &&
                    signedToast.GetIdElement(xmlDocument, uri.Substring(1)) == toastRoot)
                    return true;
            }

            // No reference covered toastData, e.g. a signature over some other element only, so
            // the document is treated as unsigned.
            return false;
        }

        /// <summary>
        /// converts the info to an XML toast
        /// </summary>
        public XmlDocument ToXml()
        {
            XmlDocument toastDocument = new XmlDocument();

            // create the declaration
            toastDocument.AppendChild(toastDocument.CreateNode(XmlNodeType.XmlDeclaration, "", ""));

            // create the root
            XmlElement nodeToast = toastDocument.CreateElement(ToastXmlToastDataTag);
            toastDocument.AppendChild(nodeToast);

            // create the meta-info block
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlVerTag, CurrentVersion);
            // The family id is written under the "type" tag, which is where Parse reads it back
            // from.
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlTypeTag, m_uniqueFamilyId);
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlIdTag, m_toastID);
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlCreationDateTag, m_creationDate.ToString());
            // Dates are written with DateTime.ToString, in the current culture and without
            // fractions of a second.
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlDisplayDateTag, m_displayDate.ToString());

            // create the widget info block
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlTitleTag, m_title);
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlTextTag, m_text);
            // The enum name is written, so "UpdateService" or "NI" map back to the same value in
            // Parse.
            PopulateXmlToast(toastDocument, nodeToast, ToastXmlBackgroundTag, m_background.ToString());

            // create the buttons
            XmlElement xmlButtonNode = toastDocument.CreateElement(ToastXmlButtonsBlock);
            nodeToast.AppendChild(xmlButtonNode);

            // The array index becomes the position attribute, so slot 1 is written with position
            // "1" and Parse puts it back in the Right slot.
            int buttonPosition = 0;
            foreach (ToastButtonData newButton in m_buttons)
            {
                XmlElement buttonXmlElement = toastDocument.CreateElement(ToastXmlButtonTag);
                buttonXmlElement.SetAttribute(ToastXmlButtonPositionAttr, buttonPosition.ToString());
                newButton.ToXml(toastDocument, buttonXmlElement);
                xmlButtonNode.AppendChild(buttonXmlElement);
                ++buttonPosition;
            }

            // The returned document has no Signature element, so the file constructor would reject
            // it as it stands.
            return toastDocument;
        }

        /// <summary>
        /// Populates an entry in the toast file
        /// </summary>
        /// <param name="xmlDocument">Toast document</param>
        /// <param name="node">Node to populate</param>
        /// <param name="xmlTag">Tag to use</param>
        /// <param name="toastContents">Node contents</param>
        static void PopulateXmlToast(XmlDocument xmlDocument, XmlElement node, String xmlTag, String toastContents)
        {
            XmlElement xmlTagNode = xmlDocument.CreateElement(xmlTag);
            xmlTagNode.InnerText = toastContents;
            node.AppendChild(xmlTagNode);
        }

        /// <summary>
        /// Equals override
        /// </summary>
        /// <param name="obj">object to compare with</param>
        /// <returns></returns>
        public override bool Equals(Object obj)
        {
            // All comparison is delegated to the == operator, so null or another type compares false.
            return this == (obj as ToastData);
        }

        public override int GetHashCode()
        {
            // Uses only the id. This stays consistent with == because equal toasts must have the
            // same id.
            return m_toastID.GetHashCode();
        }

        public static bool operator ==(ToastData x, ToastData y)
        {
            // Dates are compared as strings. For example, 10:15:30.250 and 10:15:30.900 on the
            // same day print alike and count as equal. m_filename is compared too, so a toast read
            // from a file and one built from the same node differ unless both hold the same path.
            if (ReferenceEquals(x, y))
                return true;
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
                return false;
            if ((x.m_toastID == y.m_toastID) &&
                (x.m_creationDate.ToString() == y.m_creationDate.ToString()) &&
                (x.m_displayDate.ToString() == y.m_displayDate.ToString()) &&
                (x.m_version == y.m_version) &&
                (x.m_uniqueFamilyId == y.m_uniqueFamilyId) &&
                (x.m_text == y.m_text) &&
                (x.m_title == y.m_title) &&
                (x.m_filename == y.m_filename) &&
                (x.m_buttons[(int)ButtonLocationId.Left] == y.m_buttons[(int)ButtonLocationId.Left]) &&
                (x.m_buttons[(int)ButtonLocationId.Right] == y.m_buttons[(int)ButtonLocationId.Right]) &&
                (x.m_buttons[(int)ButtonLocationId.Close] == y.m_buttons[(int)ButtonLocationId.Close]) &&
                (x.m_background == y.m_background))
                return true;

            return false;
        }

        public static bool operator !=(ToastData x, ToastData y)
        {
            // Defined as the exact negation of ==, so the two operators never disagree.
            return !(x == y);
        }
    }
}
