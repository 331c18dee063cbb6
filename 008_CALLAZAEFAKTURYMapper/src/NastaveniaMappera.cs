/*
 * Keeps small settings of the standalone editor in CALLAZA\dFeMapper.xml under the user's roaming
 * application data folder. The file is loaded once on first access and then kept in memory. Each
 * value is an element directly under the root; it is read with a default, and each write saves the
 * whole document straight away. Errors never reach callers: a read returns the default and a
 * failed write is dropped.
 */
using System;
using System.Xml;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>Malé lokálne nastavenia samostatného editora. Zachováva existujúci pracovný súbor.</summary>
    internal static class NastaveniaMappera
    {
        private static XmlDocument _doc;
        private static string _sSubor;

        private static string m_Subor()
        {
            // The path is computed once and cached.
            if (_sSubor != null) { return _sSubor; }
            _sSubor = System.IO.Path.Combine(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALLAZA"), "dFeMapper.xml");
            return _sSubor;
        }

        private static XmlDocument m_Doc()
        {
            if (_doc != null) { return _doc; }
            _doc = new XmlDocument();
            // A file that loads with a root element is used as it is, keeping any existing
            // elements; an unreadable file is replaced in memory by an empty document with a new
            // root.
            try { if (System.IO.File.Exists(m_Subor())) { _doc.Load(m_Subor()); if (_doc.DocumentElement != null) { return _doc; } } }
            catch { _doc = new XmlDocument(); }
            _doc.AppendChild(_doc.CreateElement("dFeMapper"));
            return _doc;
        }

        public static String m_Citaj(String a_sMeno, String a_sPredvolene)
        {
            try
            {
                XmlNode n = m_Doc().DocumentElement.SelectSingleNode(a_sMeno);
                // A missing or empty element gives the default.
                return n == null || String.IsNullOrEmpty(n.InnerText) ? a_sPredvolene : n.InnerText;
            }
            catch { return a_sPredvolene; }
        }

        public static void m_Zapis(String a_sMeno, String a_sHodnota)
        {
            try
            {
                XmlDocument d = m_Doc();
                XmlNode n = d.DocumentElement.SelectSingleNode(a_sMeno);
                // A missing element is created on its first write.
                if (n == null) { n = d.CreateElement(a_sMeno); d.DocumentElement.AppendChild(n); }
                n.InnerText = a_sHodnota ?? "";
                string sDir = System.IO.Path.GetDirectoryName(m_Subor());
                // The folder is created if needed before saving.
                if (!System.IO.Directory.Exists(sDir)) { System.IO.Directory.CreateDirectory(sDir); }
                d.Save(m_Subor());
            }
            catch { }
        }

        /// <summary>Cesta PEPPOL adresára v lokálnej podobe, napríklad C:\PeppolAdresar.</summary>
        public static string p_PeppolAdresar
        {
            get { return m_Citaj("PeppolAdresar", ""); }
            set { m_Zapis("PeppolAdresar", value); }
        }

        /// <summary>Odhad administrativnej UNC cesty k lokalnej ceste; meno pocitaca sa berie z druheho segmentu cesty.</summary>
        public static string m_OdhadUnc(String a_sLokalna)
        {
            try
            {
                String p = (a_sLokalna ?? "").Trim();
                // Requires at least four characters, with a colon after the drive letter.
                if (p.Length < 4 || p[1] != ':') { return ""; }
                Char drive = p[0];
                String zvysok = p.Substring(3).TrimStart('\\');
                String[] seg = zvysok.Split('\\');
                if (seg.Length < 2) { return ""; }
                // For example, "C:\Data\PC01\Adresar" leaves "Data\PC01\Adresar", whose second
                // segment "PC01" gives "\\PC01\C$\Data\PC01\Adresar"; fewer than two segments, or
                // an empty second one, gives "".
                String pc = seg[1];
                if (pc.Length == 0) { return ""; }
                return "\\\\" + pc + "\\" + drive + "$\\" + zvysok;
            }
            catch { return ""; }
        }
    }
}
