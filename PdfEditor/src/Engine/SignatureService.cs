using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using PdfSharpCore.Pdf;
using PdfSharpCore.Pdf.Advanced;
using PdfSharpCore.Pdf.IO;

namespace PdfEditor.Engine
{
    /// <summary>
    /// Signs a PDF digitally with the certificate and private key of a PFX (.pfx / .p12) file.
    /// The signature is a CMS (PKCS#7) detached signature, SHA-256, over the whole file except
    /// the signature value itself (/SubFilter /adbe.pkcs7.detached), held by an invisible
    /// signature field on the first page.
    /// </summary>
    public class SignatureService
    {
        /// <summary>
        /// Error stays empty on success; SignerName and SignedAt are set only then.
        /// </summary>
        public sealed class SignResult
        {
            public bool Success { get; set; }
            public string Error { get; set; } = "";
            public string SignerName { get; set; } = "";
            public DateTime SignedAt { get; set; }
        }

        /// <summary>Bytes reserved for the encoded CMS; written as twice as many hex digits.</summary>
        private const int SignatureSpace = 16384;

        /// <summary>Written in place of /ByteRange, then overwritten with the real numbers in the
        /// same width.</summary>
        private const string ByteRangePlaceholder = "[0 0000000000 0000000000 0000000000]";

        /// <summary>
        /// Failures of the caught kinds come back as Error with Success false. Other exceptions
        /// propagate.
        /// </summary>
        public SignResult Sign(string inputPath, string outputPath, string pfxPath, string pfxPassword, string reason)
        {
            var result = new SignResult();
            X509Certificate2 cert;
            try
            {
                // EphemeralKeySet keeps the private key in memory instead of persisting it to a
                // key store.
                cert = X509CertificateLoader.LoadPkcs12FromFile(pfxPath, pfxPassword, X509KeyStorageFlags.EphemeralKeySet);
            }
            catch (CryptographicException ex)
            {
                result.Error = "The certificate could not be opened (wrong password or not a PFX file): " + ex.Message;
                return result;
            }

            using (cert)
            {
                if (!cert.HasPrivateKey)
                {
                    result.Error = "The certificate file holds no private key.";
                    return result;
                }

                try
                {
                    var signedAt = DateTime.UtcNow;
                    string signer = cert.GetNameInfo(X509NameType.SimpleName, false);
                    byte[] pdf = WriteWithSignatureField(inputPath, signer, reason, signedAt);

                    // Locate the placeholders that PdfSharpCore wrote out as they were given.
                    string text = Encoding.Latin1.GetString(pdf);
                    int rangeAt = text.LastIndexOf(ByteRangePlaceholder, StringComparison.Ordinal);
                    int contentsAt = text.LastIndexOf("<" + new string('0', SignatureSpace * 2) + ">", StringComparison.Ordinal);
                    if (rangeAt < 0 || contentsAt < 0)
                    {
                        result.Error = "The signature placeholder was not found in the written file.";
                        return result;
                    }

                    // Everything but the <...> hex string is signed.
                    int afterContents = contentsAt + SignatureSpace * 2 + 2;
                    // Each D10 field fills the placeholder's ten digits exactly, so the file
                    // length and every offset stay unchanged.
                    string range = string.Format(CultureInfo.InvariantCulture, "[0 {0:D10} {1:D10} {2:D10}]",
                        contentsAt, afterContents, pdf.Length - afterContents);
                    Encoding.ASCII.GetBytes(range).CopyTo(pdf, rangeAt);

                    // The signed bytes are the file with the hex string cut out, taken after
                    // /ByteRange holds its real numbers so those are signed too.
                    var signedBytes = new byte[contentsAt + pdf.Length - afterContents];
                    Array.Copy(pdf, 0, signedBytes, 0, contentsAt);
                    Array.Copy(pdf, afterContents, signedBytes, contentsAt, pdf.Length - afterContents);

                    var cms = new SignedCms(new ContentInfo(signedBytes), detached: true);
                    var cmsSigner = new CmsSigner(SubjectIdentifierType.IssuerAndSerialNumber, cert)
                    {
                        DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1"), // SHA-256
                        IncludeOption = X509IncludeOption.WholeChain,
                    };
                    cmsSigner.SignedAttributes.Add(new Pkcs9SigningTime(signedAt));
                    // silent: true stops any prompt for access to the private key.
                    cms.ComputeSignature(cmsSigner, silent: true);
                    byte[] signature = cms.Encode();
                    // The encoded CMS must fit in SignatureSpace bytes; its hex then fills at most
                    // the placeholder, and the zeros left over stay as padding.
                    if (signature.Length > SignatureSpace)
                    {
                        result.Error = "The signature is larger than the space reserved for it.";
                        return result;
                    }

                    // The +1 skips the '<'; the hex overwrites the leading zeros.
                    Encoding.ASCII.GetBytes(Convert.ToHexString(signature)).CopyTo(pdf, contentsAt + 1);
                    // The output is written only once fully assembled, so an error leaves
                    // outputPath untouched.
                    File.WriteAllBytes(outputPath, pdf);

                    result.Success = true;
                    result.SignerName = signer;
                    result.SignedAt = signedAt;
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or CryptographicException or PdfSharpCore.Pdf.IO.PdfReaderException)
                {
                    result.Error = ex.Message;
                }
            }
            return result;
        }

        /// <summary>
        /// The document with a signature field whose value has a /ByteRange and /Contents
        /// placeholder, saved to memory.
        /// </summary>
        private static byte[] WriteWithSignatureField(string inputPath, string signer, string reason, DateTime signedAt)
        {
            // The input is read whole, so no handle on it stays open when the result is written,
            // even to the same path.
            using var input = new MemoryStream(File.ReadAllBytes(inputPath));
            using var doc = PdfReader.Open(input, PdfDocumentOpenMode.Modify);

            var sig = new PdfDictionary(doc);
            sig.Elements.SetName("/Type", "/Sig");
            sig.Elements.SetName("/Filter", "/Adobe.PPKLite");
            sig.Elements.SetName("/SubFilter", "/adbe.pkcs7.detached");
            sig.Elements.SetString("/Name", signer);
            sig.Elements.SetString("/Reason", reason ?? "");
            sig.Elements.SetString("/M", "D:" + signedAt.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + "Z");
            // PdfLiteral is written as given, which is what lets Sign find both placeholders and
            // overwrite them in place.
            sig.Elements["/ByteRange"] = new PdfLiteral(ByteRangePlaceholder);
            sig.Elements["/Contents"] = new PdfLiteral("<" + new string('0', SignatureSpace * 2) + ">");
            doc.Internals.AddObject(sig);

            // The field always goes on the first page.
            var page = doc.Pages[0];
            var widget = new PdfDictionary(doc);
            widget.Elements.SetName("/Type", "/Annot");
            widget.Elements.SetName("/Subtype", "/Widget");
            widget.Elements.SetName("/FT", "/Sig");
            // A zero-size rect keeps the widget invisible.
            widget.Elements["/Rect"] = new PdfArray(doc, new PdfInteger(0), new PdfInteger(0), new PdfInteger(0), new PdfInteger(0));
            widget.Elements.SetInteger("/F", 132); // print + locked
            widget.Elements.SetReference("/P", page.Reference);
            widget.Elements.SetReference("/V", sig.Reference);
            doc.Internals.AddObject(widget);

            // /Annots may be direct or an indirect reference; an existing array in either form is
            // reused.
            var annots = page.Elements["/Annots"] as PdfArray ?? (page.Elements["/Annots"] as PdfReference)?.Value as PdfArray;
            if (annots == null)
            {
                annots = new PdfArray(doc);
                page.Elements["/Annots"] = annots;
            }
            annots.Elements.Add(widget.Reference);

            var catalog = doc.Internals.Catalog;
            var form = catalog.Elements["/AcroForm"] as PdfDictionary ?? (catalog.Elements["/AcroForm"] as PdfReference)?.Value as PdfDictionary;
            if (form == null)
            {
                form = new PdfDictionary(doc);
                doc.Internals.AddObject(form);
                catalog.Elements["/AcroForm"] = form.Reference;
            }
            var fields = form.Elements["/Fields"] as PdfArray ?? (form.Elements["/Fields"] as PdfReference)?.Value as PdfArray;
            if (fields == null)
            {
                fields = new PdfArray(doc);
                form.Elements["/Fields"] = fields;
            }
            // The name counts existing fields, so with 2 fields it becomes "Signature3".
            widget.Elements.SetString("/T", "Signature" + (fields.Elements.Count + 1).ToString(CultureInfo.InvariantCulture));
            fields.Elements.Add(widget.Reference);
            form.Elements.SetInteger("/SigFlags", 3); // signatures exist, append only

            using var output = new MemoryStream();
            // The false leaves the stream open.
            doc.Save(output, false);
            return output.ToArray();
        }
    }
}
