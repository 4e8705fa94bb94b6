// Stand-in for the Windows Installer automation object "WindowsInstaller.Installer" (msi.dll), which this machine lacks.
// It reads the tables of an MSI file with msitools (msiinfo export) and answers the two SQL shapes the setup sends;
// installed products are those recorded under HKLM\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using WindowsInstaller;

namespace WindowsInstallerStandIn
{
    /// <summary>
    /// The automation object: opens MSI databases, creates records and reports installed products.
    /// </summary>
    [ComVisible(true)]
    [ProgId("WindowsInstaller.Installer")]
    public class InstallerStandIn : Installer
    {
        /// <summary>
        /// Registry key under HKLM where installed products are recorded.
        /// </summary>
        public const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// Opens an MSI file; throws if it is missing.
        /// </summary>
        public Database OpenDatabase(string DatabasePath, object OpenMode)
        {
            if (!File.Exists(DatabasePath))
            {
                throw new COMException("OpenDatabase, DatabasePath: " + DatabasePath);
            }
            return new MsiDatabase(DatabasePath);
        }

        /// <summary>
        /// Creates a record with the given number of fields.
        /// </summary>
        public Record CreateRecord(int Count)
        {
            return new MsiRecord(new string[Count]);
        }

        /// <summary>
        /// 5 (installed) for a recorded product, else -1 (unknown).
        /// </summary>
        public int ProductState(string Product)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + Product))
            {
                return key == null ? -1 : 5;
            }
        }

        /// <summary>
        /// VersionString or ProductName of a recorded product.
        /// </summary>
        public string ProductInfo(string Product, string Attribute)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(UninstallKey + "\\" + Product))
            {
                if (key == null)
                {
                    throw new COMException("ProductInfo, Product: " + Product);
                }
                return key.GetValue(Attribute == "VersionString" ? "DisplayVersion" : "DisplayName")?.ToString();
            }
        }
    }

    /// <summary>
    /// An open MSI file.
    /// </summary>
    public class MsiDatabase : Database
    {
        private readonly string path;

        /// <summary>
        /// Opens the MSI file at path.
        /// </summary>
        public MsiDatabase(string path)
        {
            this.path = path;
        }

        /// <summary>
        /// Prepares "SELECT columns FROM table WHERE column=? | 'value'".
        /// </summary>
        public View OpenView(string Sql)
        {
            Match query = Regex.Match(Sql, @"^SELECT (.+) FROM (\w+) WHERE (\w+)\s*=\s*(\?|'([^']*)')$");
            if (!query.Success)
            {
                throw new COMException("OpenView, Sql: " + Sql);
            }
            return new MsiView(this.path, query);
        }
    }

    /// <summary>
    /// A query on one table of an MSI file.
    /// </summary>
    public class MsiView : View
    {
        private readonly string path;
        private readonly Match query;
        private Queue<MsiRecord> results;

        /// <summary>
        /// Creates the view for a parsed query.
        /// </summary>
        public MsiView(string path, Match query)
        {
            this.path = path;
            this.query = query;
        }

        /// <summary>
        /// Runs the query; the record gives the value for '?'.
        /// </summary>
        public void Execute(Record Params)
        {
            string[] lines = ExportTable(this.path, this.query.Groups[2].Value);
            string[] columns = lines[0].Split('\t');
            int whereColumn = Array.IndexOf(columns, this.query.Groups[3].Value);
            string wanted = this.query.Groups[4].Value == "?" ? Params[1] : this.query.Groups[5].Value;
            int[] selected = this.query.Groups[1].Value.Trim() == "*"
                ? Enumerable.Range(0, columns.Length).ToArray()
                : this.query.Groups[1].Value.Split(',').Select(c => Array.IndexOf(columns, c.Trim())).ToArray();

            this.results = new Queue<MsiRecord>(lines.Skip(3)
                .Select(line => line.Split('\t'))
                .Where(row => row.Length == columns.Length && row[whereColumn] == wanted)
                .Select(row => new MsiRecord(selected.Select(i => row[i]).ToArray())));
        }

        /// <summary>
        /// The next result, or null.
        /// </summary>
        public Record Fetch()
        {
            return this.results.Count > 0 ? this.results.Dequeue() : null;
        }

        /// <summary>
        /// Ends the query.
        /// </summary>
        public void Close()
        {
            this.results = null;
        }

        private static string[] ExportTable(string path, string table)
        {
            ProcessStartInfo start = new ProcessStartInfo("msiinfo", "export \"" + path + "\" " + table);
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            start.RedirectStandardError = true;
            using (Process msiinfo = Process.Start(start))
            {
                string output = msiinfo.StandardOutput.ReadToEnd();
                msiinfo.WaitForExit();
                if (msiinfo.ExitCode != 0)
                {
                    throw new COMException("Execute, cannot read table " + table + " of " + path);
                }
                return output.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            }
        }
    }

    /// <summary>
    /// A record: fields 1 to FieldCount.
    /// </summary>
    public class MsiRecord : Record
    {
        private readonly string[] fields;

        /// <summary>
        /// Creates a record holding the given fields.
        /// </summary>
        public MsiRecord(string[] fields)
        {
            this.fields = fields;
        }

        /// <summary>
        /// Field by its 1-based number.
        /// </summary>
        public string this[int Field]
        {
            get { return this.fields[Field - 1]; }
            set { this.fields[Field - 1] = value; }
        }

        /// <summary>
        /// Number of fields.
        /// </summary>
        public int FieldCount
        {
            get { return this.fields.Length; }
        }
    }
}
