using Tornetec.SetupGen.Logging;
using System;
using System.Linq;
using System.Text;
using System.IO;

namespace InstallationManagerSetup
{
    /// <summary>
    /// <para>Will read and remember the sections and settings of a given ini file.</para>
    /// <para>Settings, which will occur more than once in the same section will be added an array.</para>
    /// <para>These values can be obtained by the Settings and Section property.</para>
    /// </summary>
    public class IniFileHandler
    {
        /// <summary>
        /// "\r\n" must stay first. Split takes the first separator that matches at each position,
        /// so a Windows line end counts as one break and not as "\r" plus an empty line from "\n".
        /// The reported line numbers depend on this. ToString writes index 0 as the line ending.
        /// </summary>
        private readonly string[] LineEndings = { "\r\n", "\n", "\r" };
        /// <summary>
        /// Nothing in this class clears the collection, so reading a second file adds to what the
        /// first read left.
        /// </summary>
        private Sections m_Sections = new Sections();

        public IniFileHandler() { }

        /// <summary>
        /// <para>Will all section found in given ini file.</para>
        /// </summary>
        public Sections Sections
        {
            get { return m_Sections; }
        }

        /// <summary>
        /// <para>Will return the section with given name.</para>
        /// </summary>
        /// <param name="name">Section name without any brackets.</param>
        /// <returns>Section object or 'null', if no section with name was found.</returns>
        public Section GetSection(string name)
        {
            return this.Sections.GetSection(name);
        }

        /// <summary>
        /// <para>Will return the section with given index.</para>
        /// </summary>
        /// <param name="index">Index zero based.</param>
        /// <returns>Section object or 'null', if no section with index was found.</returns>
        public Section GetSection(int index)
        {
            return this.Sections.GetSection(index);
        }

        /// <summary>
        /// <para>Will read ini file at given position.</para>
        /// </summary>
        /// <param name="strINIFile">File name with path.</param>
        /// <param name="logger">torneTec log object</param>
        /// <returns>True if operation were successful, otherwise false.</returns>
        public bool ReadFile(string strINIFile, Logger logger)
        {
            // Exceptions from opening, reading or FromString are all caught here, so the caller
            // only ever sees false.
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Read ini file: \"{strINIFile}\"");
            bool blnOpOK;
            try
            {
                StreamReader objReader = File.OpenText(strINIFile);
                string strINIContent = objReader.ReadToEnd();
                objReader.Close();
                objReader.Dispose();
                blnOpOK = FromString(strINIContent, logger);
            }
            catch (Exception ex)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error reading ini file: \"{strINIFile}\", exception: \"{ex.Message}\".");
                blnOpOK = false;
            }
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Finished reading ini file.");
            return blnOpOK;
        }

        /// <summary>
        /// <para>Will decode given string to get sections and settings.</para>
        /// </summary>
        /// <param name="iniFileString">ini file content.</param>
        /// <returns>True if operation were successful, otherwise false.</returns>
        public bool FromString(string iniFileString, Logger logger)
        {
            // Parsing stops at the first bad line and returns false. Sections and settings added
            // before that line stay in m_Sections.
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage("Decode ini file from string");
            bool blnOpOK = true;
            int intLineNo = 0;

            try
            {
                // None keeps blank lines in the array, so intLineNo matches the line number in the
                // file.
                string[] astrIniFileLines = iniFileString.Split(LineEndings, StringSplitOptions.None);
                string strSection = string.Empty;

                foreach (string strIniFileLine in astrIniFileLines)
                {
                    intLineNo++;

                    //Trim the line.
                    string strData = strIniFileLine.Trim();

                    // Only a leading ';' marks a comment. A ';' after a value stays part of the
                    // value.
                    if (strData.Length > 0 && !strData.StartsWith(";"))
                    {
                        if (strData.StartsWith("["))
                        {
                            // "[Main]" has length 6, so Substring(1, 4) gives "Main". An unclosed
                            // "[Main" also gives "Main". "[" and "[]" both give "", which is
                            // rejected below.
                            strSection = strData.Substring(1, strData.Length - (strData.EndsWith("]") ? 2 : 1));

                            //Currently spaces at the beginning or end of a section name are not allowed and removed.
                            strSection = strSection.Trim();

                            if (0 < strSection.Length)
                            {
                                m_Sections.AddSection(strSection);
                            }
                            else
                            {
                                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error in line {intLineNo.ToString()}: empty section name.");
                                blnOpOK = false;
                                break;
                            }
                        }
                        else
                        {
                            // A name = value line before the first section header is an error, not
                            // ignored.
                            if (0 < strSection.Length)
                            {
                                string strName = string.Empty;
                                string strValue = string.Empty;
                                // Only the first '=' splits, so "Path=a=b" gives name "Path" and
                                // value "a=b". "Key=" stores an empty value.
                                int intEqualSign = strData.IndexOf("=");

                                if (-1 != intEqualSign)
                                {
                                    //Currently spaces at the beginning or end of a setting name or value are not allowed and removed.
                                    strName = strData.Substring(0, intEqualSign).Trim();
                                    strValue = strData.Substring(intEqualSign + 1, strData.Length - (intEqualSign + 1)).Trim();

                                    if (0 < strName.Length)
                                    {
                                        m_Sections.AddSetting(strName, strValue);
                                    }
                                    else
                                    {
                                        Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error in line {intLineNo.ToString()}: empty name in name = value pair.");
                                        blnOpOK = false;
                                        break;
                                    }
                                }
                                else
                                {
                                    Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error in line {intLineNo.ToString()}: no '=' found.");
                                    blnOpOK = false;
                                    break;
                                }
                            }
                            else
                            {
                                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error in line {intLineNo.ToString()}: name = value not allowed without preceding section header.");
                                blnOpOK = false;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Error decoding ini file string, exception: \"{ex.Message}\".");
                blnOpOK = false;
                // Unexpected exceptions are logged and then passed on, so false only reports
                // format errors.
                throw ex;
            }

            // When parsing stopped early, this count ends at the failing line.
            Tornetec.SetupGen.Logging.Logger.Instance.LogTraceMessage($"Finished decoding ini file from string. {intLineNo.ToString()} lines read");

            return blnOpOK;
        }
        /// <summary>
        /// <para>Will parse all sections and settings to be stored in a given file.</para>
        /// </summary>
        /// <param name="fileName">File name with path.</param>
        public void WriteFile(string fileName, Logger logger)
        {
            try
            {
                // If there are no sections, or ToString failed, nothing is written and an existing
                // file is left as it was. Otherwise FileMode.Create replaces the whole file.
                string strIniContent = ToString();
                if (null != strIniContent && 0 < strIniContent.Length)
                {
                    // Encoding.UTF8 makes the StreamWriter start the file with a byte order mark.
                    using (FileStream objFile = new FileStream(fileName, FileMode.Create, FileAccess.Write))
                    using (StreamWriter objFileStreamWriter = new StreamWriter(objFile, Encoding.UTF8))
                    {
                        objFileStreamWriter.Write(strIniContent);
                    }
                }
            }
            catch (Exception ex)
            {
                Tornetec.SetupGen.Logging.Logger.Instance.LogErrorMessage($"Can't write ini file \"{fileName}\": Exception: \"{ex.Message}\".");
                throw;
            }
        }

        /// <summary>
        /// <para>Will parse all sections and settings to string.</para>
        /// </summary>
        /// <returns>Ini file content</returns>
        public override string ToString()
        {
            // Each stored value becomes its own line, so repeated keys are written as repeated
            // lines. Section "S" with key "A" holding "1" and "2" gives
            // "[S]\r\nA=1\r\nA=2\r\n\r\n". Any exception yields "", which WriteFile treats as
            // nothing to write.
            string strIniFileContent = string.Empty;

            try
            {
                var stringBuilder = new StringBuilder();
                for (int i = 0; i < Sections.Count; i++)
                {
                    Section currentSection = Sections.GetSection(i);

                    stringBuilder.Append("[");
                    stringBuilder.Append(currentSection.Name);
                    stringBuilder.Append("]");
                    stringBuilder.Append(LineEndings[0]); //always use WinLineEnding

                    foreach (string iniKey in currentSection.Settings.Keys)
                    {
                        foreach (string iniValue in currentSection.Settings[iniKey])
                        {
                            stringBuilder.Append(iniKey);
                            stringBuilder.Append("=");
                            stringBuilder.Append(iniValue);
                            stringBuilder.Append(LineEndings[0]); //always use WinLineEnding
                        }
                    }

                    stringBuilder.Append(LineEndings[0]); //always use WinLineEnding
                }

                strIniFileContent = stringBuilder.ToString();
            }
            catch (Exception)
            {
                strIniFileContent = string.Empty;
            }

            return strIniFileContent;
        }
    }
}
