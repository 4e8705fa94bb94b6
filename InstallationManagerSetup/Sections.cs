/*
 * Stores parsed ini sections by name and index. AddSetting files each setting under the section
 * added last, so AddSection must come first. A repeated header name adds a second entry, which
 * lookup by name does not return.
 */
using Tornetec.SetupGen.Logging;
using System.Collections.Specialized;

namespace InstallationManagerSetup
{
    /// <summary>
    /// <para>Holds all sections of an ini file, accessible by name or index.</para>
    /// </summary>
    public class Sections : NameObjectCollectionBase
    {
        private Section m_Section;
        public Sections() { }

        public void AddSection(string name)
        {
            m_Section = new Section(name);
            this.BaseAdd(name, m_Section);
        }

        public void AddSetting(string name, string value)
        {
            m_Section.AddSetting(name, value);
        }

        public Section GetSection(string name)
        {
            return (Section)this.BaseGet(name);
        }

        public Section GetSection(int index)
        {
            return (Section)this.BaseGet(index);
        }

    }
}
