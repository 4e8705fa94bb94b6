using System;
using System.IO;
using System.Xml.Linq;
using Microsoft.Win32;

namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Backup of the registered installation instances.
    /// </summary>
    public static class SaveConfiguration
    {
        /// <summary>
        /// Writes the XML file target: a Configuration element (Name, Description, Date) with one
        /// InstallationInstance element (Name, InstallationRoot, Release) per registered installation instance.
        /// </summary>
        /// <param name="name">Name of the configuration.</param>
        /// <param name="description">Description of the configuration.</param>
        /// <param name="target">File to write.</param>
        public static void Save(string name, string description, string target)
        {
            // name and description must not be null, since an attribute value cannot be null.
            XElement configuration = new XElement("Configuration",
                new XAttribute("Name", name),
                new XAttribute("Description", description),
                new XAttribute("Date", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")));

            // Reads the 32-bit registry view path directly. If the key is missing, the file holds
            // no instances.
            using (RegistryKey instances = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\torneTec\InstallationInformation\InstallationInstances"))
            {
                foreach (string instanceName in instances?.GetSubKeyNames() ?? new string[0])
                {
                    using RegistryKey instance = instances.OpenSubKey(instanceName);
                    // A missing instance key or root value yields an empty root, which is written
                    // as is.
                    string root = instance?.GetValue("InstallationRoot")?.ToString() ?? string.Empty;
                    string info = Path.Combine(root, "InstallationSet", "Info", "InstallationSetInstance.xml");
                    // Release stays null when the info file or its Release attribute is missing,
                    // and is then written as empty.
                    string release = File.Exists(info) ? (string)XDocument.Load(info).Root.Attribute("Release") : null;
                    configuration.Add(new XElement("InstallationInstance",
                        new XAttribute("Name", instanceName),
                        new XAttribute("InstallationRoot", root),
                        new XAttribute("Release", release ?? string.Empty)));
                }
            }

            configuration.Save(target);
        }
    }
}
