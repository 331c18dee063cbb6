/*
 * Builds service names and display names from a company database and an optional role, and reads
 * typed settings from this process's appSettings or from another executable's config file. Role
 * text always passes through m_Rola first, which trims and upper-cases it and turns ALL or VSETKO
 * into empty, meaning the service does everything. m_SmieRobit compares the role configured for
 * this service with a requested one. Every reader falls back to its default when a value is
 * missing, empty, unparsable or unreadable.
 */
using System;
using System.Configuration;
using System.IO;

namespace CALLAZA.EFAKTURY.Svc
{
    internal static class Nastavenia
    {
        /// <summary>
        /// Returned alone when no company database is given, and used as the start of every other
        /// service name.
        /// </summary>
        public const string i_sPredpona = "dFeFaktura";

        public static string m_MenoSluzby(string a_sCompanyDb) { return m_MenoSluzby(a_sCompanyDb, ""); }

        /// <summary>
        /// Example: company "SBO Demo" with role "send" gives "dFeFaktura_SBO_Demo_SEND"; an empty
        /// company ignores the role and gives just the prefix.
        /// </summary>
        public static string m_MenoSluzby(string a_sCompanyDb, string a_sRola)
        {
            string l_sDb = (a_sCompanyDb ?? "").Trim();
            if (l_sDb.Length == 0) return i_sPredpona;
            // Slashes, backslashes, spaces and tabs in the database name become underscores.
            foreach (char ch in new[] { '/', '\\', ' ', '\t' }) l_sDb = l_sDb.Replace(ch, '_');
            string l_sRola = m_Rola(a_sRola);
            if (l_sRola.Length > 0) l_sDb = l_sDb + "_" + l_sRola;
            return i_sPredpona + "_" + l_sDb;
        }

        /// <summary>Rola sluzby. Prazdna = sluzba robi vsetko.</summary>
        public static string m_Rola(string a_sRola)
        {
            string l_s = (a_sRola ?? "").Trim().ToUpperInvariant();
            // An explicit all-role normalizes to empty, so it yields the same names as passing no
            // role.
            return (l_s == "ALL" || l_s == "VSETKO") ? "" : l_s;
        }

        public static string m_ZobrazovaneMeno(string a_sCompanyDb) { return m_ZobrazovaneMeno(a_sCompanyDb, ""); }

        public static string m_ZobrazovaneMeno(string a_sCompanyDb, string a_sRola)
        {
            string l_sDb = (a_sCompanyDb ?? "").Trim();
            // With no company database the role is ignored.
            if (l_sDb.Length == 0) return "brileMex eFaktura";
            string l_sRola = m_Rola(a_sRola);
            // The role description is appended after " - " inside the parentheses only when the
            // normalized role is not empty.
            return "brileMex eFaktura (" + l_sDb + (l_sRola.Length == 0 ? "" : " - " + m_PopisRoly(l_sRola)) + ")";
        }

        public static string m_PopisRoly(string a_sRola)
        {
            // Unknown roles fall to the default text, as does an empty or all-role.
            switch (m_Rola(a_sRola))
            {
                case "SEND": return "odosielanie";
                case "STAT": return "zisťovanie stavov";
                case "RECV": return "príjem pošty";
                case "GEN": return "generovanie XML";
                default: return "všetko";
            }
        }

        /// <summary>Rola tejto konkretnej sluzby, berie sa z jej .config. Prazdna = robi vsetko.</summary>
        public static string p_Rola
        {
            // Read from the config on every access, not cached.
            get { return m_Rola(m_Text("Rola", "")); }
        }

        /// <summary>Ma tato sluzba robit a_sRola? Sluzba bez roly robi vsetko.</summary>
        public static bool m_SmieRobit(string a_sRola)
        {
            string l_s = p_Rola;
            // A service with no role allows everything; otherwise the normalized roles must match
            // exactly, so asking for "ALL" is allowed only when this service has no role.
            return l_s.Length == 0 || l_s == m_Rola(a_sRola);
        }

        public static string m_Text(string a_sMeno, string a_sPredvolene)
        {
            string l_s = ConfigurationManager.AppSettings[a_sMeno];
            // An empty setting counts as missing.
            return string.IsNullOrEmpty(l_s) ? a_sPredvolene : l_s;
        }

        public static int m_Cislo(string a_sMeno, int a_iPredvolene)
        {
            int l_i;
            // Missing or non-integer text gives the default.
            return int.TryParse(m_Text(a_sMeno, ""), out l_i) ? l_i : a_iPredvolene;
        }

        public static bool m_Ano(string a_sMeno, bool a_bPredvolene)
        {
            bool l_b;
            // bool.TryParse accepts only "true" or "false" in any letter case, so values like "1"
            // or "yes" give the default.
            return bool.TryParse(m_Text(a_sMeno, ""), out l_b) ? l_b : a_bPredvolene;
        }

        /// <summary>CompanyDb z App.config.</summary>
        public static string p_CompanyDb
        {
            get { return m_Text("CompanyDb", ""); }
        }

        /// <summary>Hodnota z .config inej exe.</summary>
        public static string m_ZoSuboru(string a_sCestaExe, string a_sMeno, string a_sPredvolene)
        {
            try
            {
                // Surrounding quotes are stripped so a quoted executable path still works.
                string l_s = (a_sCestaExe ?? "").Trim().Trim('"');
                if (l_s.Length == 0) return a_sPredvolene;
                // The config sits next to the executable with ".config" appended, e.g. "a.exe"
                // gives "a.exe.config".
                string l_sConfig = l_s + ".config";
                if (!File.Exists(l_sConfig)) return a_sPredvolene;
                ExeConfigurationFileMap l_map = new ExeConfigurationFileMap();
                l_map.ExeConfigFilename = l_sConfig;
                Configuration l_cfg = ConfigurationManager.OpenMappedExeConfiguration(l_map, ConfigurationUserLevel.None);
                KeyValueConfigurationElement l_e = l_cfg.AppSettings.Settings[a_sMeno];
                return l_e == null || string.IsNullOrEmpty(l_e.Value) ? a_sPredvolene : l_e.Value;
            }
            catch
            {
                // Any failure opening or reading the config returns the default.
                return a_sPredvolene;
            }
        }
    }
}
