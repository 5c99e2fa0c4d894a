using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Windows.Forms;
using System.Xml;
using StructureMap;

namespace PriroRio.Common
{
    /// <summary>
    /// Static underlying methods of publishing toast notifications to Toaster.
    /// </summary>
    public class ToastPublisher
    {
        static private readonly string ToasterTask = "ToasterLauncher";

        /// <summary>
        /// The name of the scheduled task Toaster uses to monitor messages.
        /// </summary>
        static public string ToasterTaskName
        {
            get
            {
                return ToasterTask;
            }
        }

        /// <summary>
        /// Publish a toast notification.
        /// </summary>
        /// <param name="toast">Toast notification to publish to Toaster.</param>
        /// <returns>True if successfully published, false otherwise.</returns>
        static public bool Publish(ToastData toast)
        {
            XmlDocument xmlDocument = toast.ToXml();

            SignXml(xmlDocument);

            FileInfo info = new FileInfo(toast.Filename);

            if (!info.Directory.Exists)
            {
                info.Directory.Create();
            }

            try
            {
                xmlDocument.Save(toast.Filename);
            }
            catch (XmlException e)
            {
                throw new Exception("Unable to save toast XML out to file", e);
            }

            ITaskScheduler scheduler = ObjectFactory.GetInstance<ITaskScheduler>();
            return scheduler.ScheduleTask(ToasterTask, UpdateConstants.ToasterExe, UpdateConstants.ToasterExe, DateTime.Now,
                                        	 ScheduledExecutionFrequency.OnceOnlyTask);

        }

        /// <summary>
        /// Remove a toast notification.
        /// </summary>
        /// <param name="toast">Toast to remove.</param>
        /// <returns>True if successfully removed, false otherwise</returns>
        static public bool Remove(ToastData toast)
        {

            if (!File.Exists(toast.Filename))
                return false;

            try
            {
                File.Delete(toast.Filename);
                return true;
            }
            catch (IOException)
            {
            }

            return false;
        }

    	private static void SignXml(XmlDocument xmlDocument)
        {
            // Check arguments.
            if (xmlDocument == null)
                throw new ArgumentException("Invalid xmlDocument for signing");

            // Generate a signing key.
            CspParameters cp = new CspParameters();
            cp.KeyContainerName = "XML_DSIG_RSA_KEY_ALLATRO";
            RSACryptoServiceProvider key = new RSACryptoServiceProvider(cp);

            // Create a SignedXml object.
            SignedXml signedXml = new SignedXml(xmlDocument);

            // Add the key to the SignedXml document. 
            signedXml.SigningKey = key;

            // Create a reference to be signed.
            Reference reference = new Reference();
            reference.Uri = "";

            // Add an enveloped transformation to the reference.
            XmlDsigEnvelopedSignatureTransform env =
                   new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);

            // Add the reference to the SignedXml object.
            signedXml.AddReference(reference);

            // Compute the signature.
            signedXml.ComputeSignature();

            // Get the XML representation of the signature and save
            // it to an XmlElement object.
            XmlElement xmlDigitalSignature = signedXml.GetXml();

            // Append the element to the XML document.
            xmlDocument.DocumentElement.AppendChild(
                xmlDocument.ImportNode(xmlDigitalSignature, true));

        }
    }
}
