using Tornetec.SetupGen.Logging;
using System.Collections.Generic;

namespace InstallationManagerSetup
{
    /// <summary>
    /// <para>Holds a section name and all its settings.</para>
    /// </summary>
    public class Section
    {
        private string m_SectionName = string.Empty;
        /// <summary>
        /// Keys use the default string comparer, so setting names are case-sensitive.
        /// </summary>
        private Dictionary<string, IList<string>> m_Settings = new Dictionary<string, IList<string>>();

        public Section(string name)
        {
            m_SectionName = name;
        }

        public string Name
        {
            get { return m_SectionName; }
        }

        /// <summary>
        /// A repeated name appends to its list, so all values are kept in file order.
        /// </summary>
        public void AddSetting(string name, string value)
        {
            if (ContainsSetting(name))
            {
                m_Settings[name].Add(value);
            }
            else
            {
                IList<string> iniValues = new List<string>();
                iniValues.Add(value);

                m_Settings.Add(name, iniValues);
            }
        }

        public bool ContainsSetting(string name)
        {
            return m_Settings.ContainsKey(name);
        }

        /// <summary>
        /// Will give a Dictionar with all parameter names in the section
        /// and list of values of these parameters.
        /// </summary>
        public Dictionary<string, IList<string>> Settings
        {
            // Returns the internal dictionary itself, so changes by callers change the section.
            get
            {
                return m_Settings;
            }
        }

        /// <summary>
        /// Only the first value of a repeated name is returned; null if the name is absent.
        /// </summary>
        public string Setting(string name)
        {
            if (ContainsSetting(name))
            {
                return m_Settings[name][0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// For a known name the live list is returned. For an unknown name a new empty list is
        /// returned, which is not stored.
        /// </summary>
        public IList<string> AllSettings(string name)
        {
            if (ContainsSetting(name))
            {
                return m_Settings[name];
            }
            else
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Return a generic enumerator with all names of the setting.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<string> GetKeyEnumerator()
        {
            return m_Settings.Keys.GetEnumerator();
        }

        /// <summary>
        /// Return a generic enumerator with all values of setting.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<IList<string>> GetAllSettingsEnumerator()
        {
            return m_Settings.Values.GetEnumerator();
        }

    }
}
