/*
 * Loads an XML file and, when both the AddinAssemblyVersion and AddinFileVersion attributes on its
 * root element hold text, writes one Info line naming them through the given logger.
 */
using System.IO;
using System.Xml;

namespace Tornetec.SetupGen.Logging
{
    public class LogApplication
    {
        public static void LogPackageDbCreationVersions(string filename, Logger logger)
        {
            FileInfo fi = new FileInfo(filename);
            // A missing file raises LoggingException before loading; after loading, an absent or
            // empty version attribute makes the method return without logging anything.
            if (!fi.Exists) { throw new LoggingException(string.Format("The file {0} does not exist.",filename)); }
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            if (doc.DocumentElement == null) { return; }
            XmlAttribute assemblyVersionAttribute = doc.DocumentElement.Attributes["AddinAssemblyVersion"];
            XmlAttribute fileVersionAttribute = doc.DocumentElement.Attributes["AddinFileVersion"];
            string av = string.Empty, fv = string.Empty;
            if (assemblyVersionAttribute != null) { av = assemblyVersionAttribute.Value; }
            if (fileVersionAttribute != null) { fv = fileVersionAttribute.Value; }
            if (string.IsNullOrEmpty(av) || string.IsNullOrEmpty(fv)) { return; }
            string mymessage = string.Format("PackageDB has been created with Add-in {0}\tFile version: {1}.",av,fv);
            logger.LogInfoMessage(mymessage);
        }
    }
}
