/*
 * Builds the folder paths used for the PEPPOL protocol, starting from an export base path read
 * from the company's database. m_VstupnyAdresar asks SqlSourceProvider for the
 * "SelectExportBasePath" query and runs it. If that returns nothing, it uses the caller's
 * fallback, and if both are empty it throws. It then appends the server name without its port, the
 * company database and "PEPPOL". The output, received, status and generated folders are siblings
 * of that input folder, named by adding a suffix to its last segment. Database names in the
 * queries are prefixed according to the platform, which is HANA or bracketed SQL Server syntax.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
    /// <summary>
    /// Cesty pre export a zber ciest PEPPOL.
    ///
    /// Korenny adresar exportu sa cita z ECM1.EDSExportBasePath. Ked je prazdny,
    /// pouzije sa zalozna cesta (a_sZaloha).
    /// </summary>
    public static class PeppolPaths
    {
        public const string i_sProtokol = "PEPPOL";

        public static string m_VstupnyAdresar(IDbConnection a_con, SqlSourceProvider a_sql,
            string a_sCompanyDb, string a_sAppServer)
        {
            // With no fallback, a missing database setting ends in the exception below rather than
            // a default folder.
            return m_VstupnyAdresar(a_con, a_sql, a_sCompanyDb, a_sAppServer, null);
        }

        public static string m_VstupnyAdresar(IDbConnection a_con, SqlSourceProvider a_sql,
            string a_sCompanyDb, string a_sAppServer, string a_sZaloha)
        {
            if (a_con == null) throw new ArgumentNullException("a_con");
            if (a_sql == null) throw new ArgumentNullException("a_sql");

            // Exceptions from the query are not caught here, so connection or SQL errors reach the
            // caller.
            string sBasePath = m_ExportBasePath(a_con, a_sql, a_sCompanyDb);
            if (string.IsNullOrEmpty(sBasePath))
            {
                // A null fallback becomes an empty string, so the check below treats null, empty
                // and whitespace-only fallbacks alike.
                sBasePath = (a_sZaloha ?? "").Trim();
            }
            if (string.IsNullOrEmpty(sBasePath))
            {
                throw new Exception("Zakladny adresar XML sa nepodarilo zistit. EDS ho nema nastaveny "
                    + "(ECM1.EDSExportBasePath pre protokol PEPPOL) a prazdne je aj @CALLAZA_FNAS.U_CALLAZA_PATHO. "
                    + "Vyplnte jedno z toho.");
            }
            // Example: base "D:\Exp", server "srv01:30015" and database "FIRMA" give
            // "D:\Exp\srv01\FIRMA\PEPPOL". A null database drops that segment.
            return Path.Combine(sBasePath, m_BezPortu(a_sAppServer), a_sCompanyDb ?? "", i_sProtokol);
        }

        /// <summary>
        /// Susedny adresar vstupneho adresara (jeho nazov + "_OUTPUT").
        /// </summary>
        public static string m_VystupnyAdresar(string a_sVstupny)
        {
            return m_SusednyAdresar(a_sVstupny, "_OUTPUT");
        }

        public static string m_PrijatyAdresar(string a_sVstupny)
        {
            return m_SusednyAdresar(a_sVstupny, "_INPUT");
        }

        public static string m_StavovyAdresar(string a_sVstupny)
        {
            return m_SusednyAdresar(a_sVstupny, "_STAV");
        }

        public static string m_GenerovanyAdresar(string a_sVstupny)
        {
            return m_SusednyAdresar(a_sVstupny, "_GENDFEF");
        }

        public static string m_SusednyAdresar(string a_sVstupny, string a_sPripona)
        {
            if (string.IsNullOrEmpty(a_sVstupny)) throw new ArgumentNullException("a_sVstupny");
            // Trailing backslashes are removed so that GetFileName returns the last folder name
            // and not an empty string. For example, "D:\Exp\srv01\FIRMA\PEPPOL\" with "_OUTPUT"
            // becomes "D:\Exp\srv01\FIRMA\PEPPOL_OUTPUT".
            string sParent = a_sVstupny.TrimEnd('\\');
            return Path.Combine(Path.GetDirectoryName(sParent), Path.GetFileName(sParent) + a_sPripona);
        }

        public static string m_PrilohyAdresar(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
        {
            // Unlike the base-path lookup, any failure here, including an exception, gives ""
            // rather than an error.
            try
            {
                Dictionary<string, string> dctParams = new Dictionary<string, string>();
                dctParams["FirmaDB"] = m_Prefix(a_sql, a_sCompanyDb);
                using (IDbCommand cmd = a_con.CreateCommand())
                {
                    cmd.CommandText = a_sql.m_GetSelect("SelectPrilohyAdresar", dctParams);
                    cmd.CommandTimeout = 30;
                    object o = cmd.ExecuteScalar();
                    return (o == null || o == DBNull.Value) ? "" : Convert.ToString(o).Trim();
                }
            }
            catch
            {
                return "";
            }
        }

        public static string m_BezPortu(string a_sServer)
        {
            string sServer = (a_sServer ?? "").Trim();
            int iPort = sServer.IndexOf(':');
            // The check uses > 0, so a colon at position 0 leaves the string whole. "srv01:30015"
            // becomes "srv01".
            return iPort > 0 ? sServer.Substring(0, iPort) : sServer;
        }

        private static string m_ExportBasePath(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
        {
            Dictionary<string, string> dctParams = new Dictionary<string, string>();
            dctParams["FirmaDB"] = m_Prefix(a_sql, a_sCompanyDb);
            // Single quotes are doubled so the value can sit inside a SQL string literal. The
            // constant has none, so it passes through unchanged.
            dctParams["Protokol"] = i_sProtokol.Replace("'", "''");

            using (IDbCommand cmd = a_con.CreateCommand())
            {
                cmd.CommandText = a_sql.m_GetSelect("SelectExportBasePath", dctParams);
                cmd.CommandTimeout = 30;
                object o = cmd.ExecuteScalar();
                // Returns null when no row or value is found, which the caller then replaces with
                // the fallback.
                return (o == null || o == DBNull.Value) ? null : Convert.ToString(o).Trim();
            }
        }

        private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
        {
            // An empty prefix leaves object names in the query unqualified, so they resolve
            // against the connection's current database.
            if (string.IsNullOrEmpty(a_sDb)) return "";
            // "FIRMA" becomes "\"FIRMA\"." on HANA and "[FIRMA].dbo." elsewhere.
            return (a_sql.p_Platform == DbPlatform.Hana) ? "\"" + a_sDb + "\"." : "[" + a_sDb + "].dbo.";
        }
    }
}
