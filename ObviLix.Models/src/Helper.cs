/*
 * Static helpers that load an XML file into a document, turn a product code GUID into a package
 * identifier, and format an exception chain as text. None of them keep state, so they can be
 * called in any order.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace ObviLix.Models
{
    public static class Helper
    {
        public const string BundleSettingsFilename = "MsiBundle.config";

        public static XmlDocument LoadXmlDocument(string filePath)
        {
            // A null resolver keeps LoadXml from fetching external DTDs or entities while it
            // parses the file.
            var xmlDocument = new XmlDocument { XmlResolver = null };

            // A missing file returns null instead of throwing, so every caller must check for
            // null.
            if (!File.Exists(filePath))
            {
                return null;
            }

            using (var streamReader = new StreamReader(filePath))
            {
                var xml = streamReader.ReadToEnd();
                xmlDocument.LoadXml(xml);
            }

            return xmlDocument;
        }

        public static string GetPackageIdFromProductCode(string guid)
        {
            // Braces are removed and hyphens become underscores, with the case kept: "{1A2B-3C4D}"
            // becomes "Package_1A2B_3C4D". A null guid throws.
            return "Package_" +
                   guid
                       .Replace("{", string.Empty)
                       .Replace("}", string.Empty)
                       .Replace("-", "_");
        }

        public static string GetExceptionDetailReport(Exception exception)
        {
            var sb = new StringBuilder();

            // The recursion writes the innermost exception first, so the report reads from the
            // root cause outward to this exception.
            if (exception.InnerException != null)
            {
                sb.Append(GetExceptionDetailReport(exception.InnerException) + "\n");
            }
            sb.Append("--- Exception Details ---\n");
            sb.Append(exception.Message + "\n");
            // Exceptions that were created but never thrown have no stack trace, so their section
            // is left out.
            if (!string.IsNullOrEmpty(exception.StackTrace))
            {
                sb.Append("--- Stack Trace ---\n");
                sb.Append(exception.StackTrace + "\n");
            }

            return sb.ToString();
        }
    }
}
