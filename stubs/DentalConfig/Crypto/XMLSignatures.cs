// Stand-in for the maker's DentalConfig assembly, type DentalConfig.Crypto.XMLSignatures.
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

namespace DentalConfig.Crypto;

// Enveloped XML signatures (XML-DSig, RSA-SHA256) over whole documents.
public static partial class XMLSignatures
{
    // Adds a Signature element to the document root; existing signatures are removed first when asked.
    public static void SignXml(XmlDocument xmlDoc, RSA key, bool removeExistingSignatures = true)
    {
        if (xmlDoc?.DocumentElement == null)
            throw new ArgumentException("No XML document to sign.", nameof(xmlDoc));
        if (key == null)
            throw new ArgumentNullException(nameof(key));
        if (removeExistingSignatures)
        {
            foreach (var existing in xmlDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).Cast<XmlNode>().ToList())
                existing.ParentNode?.RemoveChild(existing);
        }

        var signedXml = new SignedXml(xmlDoc) { SigningKey = key };
        signedXml.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
        var reference = new Reference { Uri = "", DigestMethod = SignedXml.XmlDsigSHA256Url };
        reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
        signedXml.AddReference(reference);
        signedXml.ComputeSignature();
        xmlDoc.DocumentElement.AppendChild(xmlDoc.ImportNode(signedXml.GetXml(), true));
    }

    // True when the document carries exactly one signature and it verifies with the key.
    public static bool VerifyXml(XmlDocument xmlDoc, RSA key, bool throwOnError = false)
    {
        try
        {
            if (xmlDoc == null)
                throw new ArgumentNullException(nameof(xmlDoc));
            if (key == null)
                throw new ArgumentNullException(nameof(key));
            var nodes = xmlDoc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl);
            if (nodes.Count != 1)
            {
                if (throwOnError)
                    throw new CryptographicException(nodes.Count == 0 ? "The document is not signed." : "The document has more than one signature.");
                return false;
            }
            var signedXml = new SignedXml(xmlDoc);
            signedXml.LoadXml((XmlElement)nodes[0]);
            return signedXml.CheckSignature(key);
        }
        catch (Exception) when (!throwOnError)
        {
            return false;
        }
    }
}
