/*
 * Finds the SAP Business One client configuration file and reads licence-server and SLD values
 * from it. m_Cesta first walks upward from the application directory, then tries the SAP folder
 * under both Program Files locations. Each value lookup resolves the path and parses the XML
 * again, and every failure yields an empty string.
 */
using System;
using System.IO;
using System.Xml;

namespace CALLAZA.EFAKTURY.InstalSluzby
{
    /// <summary>
    /// Konfigurácia SAP B1 klienta - odtiaľ sa berie licenčný server a SLD.
    /// </summary>
    public static class SapKlient
    {
        private const string c_sSubor = @"Conf\b1-local-machine.xml";

        public static string m_Sld()              { return m_Hodnota("SLDAddress"); }
        public static string m_LicencnyServer()   { return m_Hodnota("LicenseServer"); }

        /// <summary>Cesta ku konfigurácii klienta, alebo "" keď sa nenašla.</summary>
        public static string m_Cesta()
        {
            try
            {
                // Checks Conf\b1-local-machine.xml in the base directory and in each parent up to
                // the root. An exception ends the whole walk and moves on to the Program Files
                // search.
                for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                {
                    string s = Path.Combine(d.FullName, c_sSubor);
                    if (File.Exists(s))
                        return s;
                }
            }
            catch
            {
            }

            foreach (string sSkratka in new string[] { Environment.GetEnvironmentVariable("ProgramFiles"),
                                      Environment.GetEnvironmentVariable("ProgramFiles(x86)") })
            {
                if (string.IsNullOrEmpty(sSkratka)) continue;
                try
                {
                    string s = Path.Combine(sSkratka, Path.Combine(@"SAP\SAP Business One", c_sSubor));
                    if (File.Exists(s))
                        return s;
                }
                catch
                {
                    // zlá premenná
                }
            }
            return "";
        }

        private static string m_Hodnota(string a_sMeno)
        {
            string sSubor = m_Cesta();
            if (sSubor.Length == 0)
                return "";
            try
            {
                var doc = new XmlDocument();
                doc.Load(sSubor);
                // Matches the value child of any leaf element whose name attribute equals a_sMeno,
                // anywhere in the document.
                XmlNodeList lst = doc.SelectNodes("//leaf[@name='" + a_sMeno + "']/value");
                if (lst == null) return "";
                // The first match with non-empty trimmed text wins. Blank matches are skipped, and
                // "" is returned when none has text.
                foreach (object o in lst)
                {
                    string s = (((XmlNode) o).InnerText ?? "").Trim();
                    if (s.Length > 0) return s;
                }
            }
            catch
            {
            }
            return "";
        }
    }
}
