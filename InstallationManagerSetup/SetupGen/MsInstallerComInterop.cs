using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using WindowsInstaller;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// Access to Windows Installer: msi.dll and the COM automation object on Windows; elsewhere the automation
    /// class found in the application folder, which takes the place of COM's class registration.
    /// </summary>
    public static class MsInstallerComInterop
    {
        /// <summary>
        /// Product property with the installed version string.
        /// </summary>
        public const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";

        /// <summary>
        /// Returned off Windows for an unknown product, the same code msi.dll gives for it.
        /// </summary>
        private const uint ERROR_UNKNOWN_PRODUCT = 1605;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfoW(string product, string property, StringBuilder valueBuf, ref int len);

        private static bool IsWindows
        {
            // Win32NT covers all NT-based Windows; every other platform takes the automation path.
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        /// <summary>
        /// Gets a property of an installed product.
        /// </summary>
        /// <param name="product">Product code.</param>
        /// <param name="property">Property name, e.g. INSTALLPROPERTY_VERSIONSTRING.</param>
        /// <param name="value">The value of the property.</param>
        /// <returns>0 on success, 1605 if the product is not installed, else a Windows Installer error.</returns>
        public static uint MsiGetProductInfo(string product, string property, out string value)
        {
            if (IsWindows)
            {
                // len goes in as the buffer capacity in characters and comes back as the length of
                // the value.
                int len = 512;
                StringBuilder buffer = new StringBuilder(len);
                uint result = MsiGetProductInfoW(product, property, buffer, ref len);
                value = buffer.ToString();
                return result;
            }

            // Off Windows, the Installer type comes from the class with the matching ProgId in the
            // application folder.
            Installer installer = (Installer)Activator.CreateInstance(GetTypeFromProgID("WindowsInstaller.Installer"));
            // ProductState -1 means the product is not known.
            if (installer.ProductState(product) == -1)
            {
                value = null;
                return ERROR_UNKNOWN_PRODUCT;
            }
            value = installer.ProductInfo(product, property);
            return 0;
        }

        /// <summary>
        /// Gets the type of a COM class by its ProgID; off Windows, the class in the application folder that carries [ProgId(progID)].
        /// </summary>
        /// <param name="progID">The ProgID, e.g. "WindowsInstaller.Installer".</param>
        /// <returns>The type or null.</returns>
        public static Type GetTypeFromProgID(string progID)
        {
            if (IsWindows)
            {
                return Type.GetTypeFromProgID(progID);
            }

            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Executables are searched before libraries, and the first assembly with a matching
            // class wins.
            foreach (string file in Directory.GetFiles(folder, "*.exe").Concat(Directory.GetFiles(folder, "*.dll")))
            {
                Type[] types;
                try
                {
                    types = Assembly.LoadFrom(file).GetTypes();
                }
                catch (Exception)
                {
                    // Assemblies that cannot be loaded, or whose types cannot all be read, are
                    // skipped.
                    continue;
                }
                Type type = types.FirstOrDefault(t => t.GetCustomAttribute<ProgIdAttribute>()?.Value == progID);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }

        /// <summary>
        /// Releases a COM object; a managed object has nothing to release.
        /// </summary>
        /// <param name="o">The object.</param>
        public static void FinalReleaseComObject(object o)
        {
            // Null and managed objects are skipped; only a runtime callable wrapper is released.
            if (o != null && Marshal.IsComObject(o))
            {
                Marshal.FinalReleaseComObject(o);
            }
        }
    }
}
