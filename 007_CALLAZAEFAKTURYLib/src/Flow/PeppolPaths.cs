/*
 * Works out where the PEPPOL exchange folders sit on disk. A base folder is read from the company
 * database through a named select from SqlSourceProvider, or taken from a fallback path when the
 * query returns nothing. The input folder is built under that base from the server and company
 * names. Every other PEPPOL folder is a sibling of the input folder with a suffix appended.
 * m_VsetkyAdresare gathers all configured, derived and attachment folders into one list with no
 * duplicates, each tagged with where it came from.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
	public static class PeppolPaths
	{
		public const string i_sProtokol = "PEPPOL";

		/// <summary>
		/// Same as the five-argument overload with no fallback, so an empty export base path
		/// throws.
		/// </summary>
		public static string m_VstupnyAdresar(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb, string a_sAppServer)
		{
			return m_VstupnyAdresar(a_con, a_sql, a_sCompanyDb, a_sAppServer, null);
		}

		/// <summary>
		/// Example: base "D:\EDS", server "srv:30015" and company "FIRMA" give
		/// "D:\EDS\srv\FIRMA\PEPPOL". Errors from the base-path query are not caught here and reach
		/// the caller.
		/// </summary>
		public static string m_VstupnyAdresar(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb, string a_sAppServer, string a_sZaloha)
		{
			if (a_con == null) throw new ArgumentNullException("a_con");
			if (a_sql == null) throw new ArgumentNullException("a_sql");

			string l_sZaklad = m_ExportBasePath(a_con, a_sql, a_sCompanyDb);
			// EDS prazdny - pouzije sa zaloha. Co nema ani tu, padne nahlas hned tu.
			if (string.IsNullOrEmpty(l_sZaklad))
				l_sZaklad = (a_sZaloha ?? "").Trim();

			if (string.IsNullOrEmpty(l_sZaklad))
				throw new System.Exception("Zakladny adresar XML sa nepodarilo zistit. EDS ho nema nastaveny (ECM1.EDSExportBasePath pre protokol PEPPOL) a prazdne je aj @CALLAZA_FNAS.U_CALLAZA_PATHO. Vyplnte jedno z toho.");

			// A null company name drops that segment, and the port is stripped from the server
			// first.
			return Path.Combine(l_sZaklad, m_BezPortu(a_sAppServer), a_sCompanyDb ?? "", i_sProtokol);
		}

		// ------------------------------------------------------------------ od vstupneho zaklada

		public static string m_VystupnyAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_OUTPUT"); }

		public static string m_PrijatyAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_INPUT"); }

		public static string m_StavovyAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_STAV"); }

		public static string m_PodstrceneAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_INPUT_FILE"); }

		public static string m_DuplicitaAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_INPUT_DUPL"); }

		public static string m_GenerovanyAdresar(string a_sVstupny) { return m_SusednyAdresar(a_sVstupny, "_GENDFEF"); }

		/// <summary>
		/// Example: "D:\EDS\srv\FIRMA\PEPPOL\" with "_OUTPUT" becomes
		/// "D:\EDS\srv\FIRMA\PEPPOL_OUTPUT", a sibling of the input folder rather than a subfolder
		/// of it.
		/// </summary>
		public static string m_SusednyAdresar(string a_sVstupny, string a_sPripona)
		{
			if (string.IsNullOrEmpty(a_sVstupny)) throw new ArgumentNullException("a_sVstupny");

			// Koncovy oddelovac nas zmate: GetFileName by vratil prazdnu cast a cely adresar
			// by sa uchytil ako listina - a *GetDirectoryName* zase vrati rodica.
			string l_sClip = a_sVstupny.TrimEnd('\\');
			return Path.Combine(Path.GetDirectoryName(l_sClip), Path.GetFileName(l_sClip) + a_sPripona);
		}

		// ------------------------------------------------------------------ ostatne adresare

		public static string m_PrilohyAdresar(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
		{
			// Returns "" on any failure, or when the select yields no row or DBNull, so callers
			// need not handle errors.
			try
			{
				Dictionary<string, string> l_dicVars = new Dictionary<string, string>();
				l_dicVars["FirmaDB"] = m_Prefix(a_sql, a_sCompanyDb);

				using (IDbCommand l_cmd = a_con.CreateCommand())
				{
					l_cmd.CommandText = a_sql.m_GetSelect("SelectPrilohyAdresar", l_dicVars);
					l_cmd.CommandTimeout = 30;

					object l_o = l_cmd.ExecuteScalar();
					return l_o == null || l_o == System.DBNull.Value ? "" : Convert.ToString(l_o).Trim();
				}
			}
			catch
			{
				return ""; // nekriticke
			}
		}

		/// <summary>
		/// Example: "srv:30015" gives "srv". A colon at index 0 is not treated as a port separator,
		/// and the string comes back unchanged apart from trimming.
		/// </summary>
		public static string m_BezPortu(string a_sServer)
		{
			string l_s = (a_sServer ?? "").Trim();
			int l_i = l_s.IndexOf(':');
			return l_i > 0 ? l_s.Substring(0, l_i) : l_s;
		}

		/// <summary>
		/// Order matters, because m_Pridaj keeps the first label for a path. Configured bases and
		/// logs come first, then the derived PEPPOL folders, and the SAP attachment folder comes
		/// last.
		/// </summary>
		public static System.Collections.Generic.IList<AdresarSegmentu> m_VsetkyAdresare(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb,
			string a_sAppServer, string a_sZakladOdoslania, string a_sZakladPrijmu, string a_sLog1, string a_sLog2, string a_sDllLog)
		{
			System.Collections.Generic.List<AdresarSegmentu> l_lst = new System.Collections.Generic.List<AdresarSegmentu>();

			m_Pridaj(l_lst, a_sZakladOdoslania, "@CALLAZA_FNAS.U_CALLAZA_PATHO");
			m_Pridaj(l_lst, a_sZakladPrijmu,    "@CALLAZA_FNAS.U_CALLAZA_PATHP");
			m_Pridaj(l_lst, a_sLog1,            "@CALLAZA_FSERV.U_CALLAZA_LOGP1");
			m_Pridaj(l_lst, a_sLog2,            "@CALLAZA_FSERV.U_CALLAZA_LOGP2");
			m_Pridaj(l_lst, a_sDllLog,          "odvodene od U_CALLAZA_LOGP2");

			// If the input folder cannot be resolved, the query fails or the base is empty, so all
			// derived folders are skipped together, while the entries already added and the
			// attachment folder still end up in the list.
			try
			{
				string l_sVstup = m_VstupnyAdresar(a_con, a_sql, a_sCompanyDb, m_BezPortu(a_sAppServer), a_sZakladOdoslania);
				string l_sPrijem = m_PrijatyAdresar(l_sVstup);

				m_Pridaj(l_lst, l_sVstup,                    "PEPPOL - sem pise EDS");
				m_Pridaj(l_lst, m_VystupnyAdresar(l_sVstup), "PEPPOL_OUTPUT - odoslanie");
				m_Pridaj(l_lst, l_sPrijem,                   "PEPPOL_INPUT - prijata posta");
				m_Pridaj(l_lst, m_StavovyAdresar(l_sVstup),   "PEPPOL_STAV - stavove subory");
				m_Pridaj(l_lst, m_GenerovanyAdresar(l_sVstup), "PEPPOL_GENDFEF - nase XML");
				m_Pridaj(l_lst, m_PodstrceneAdresar(l_sVstup), "PEPPOL_INPUT_FILE - rucne podstrcene spravy");
				m_Pridaj(l_lst, m_DuplicitaAdresar(l_sVstup),  "PEPPOL_INPUT_DUPL - uz prevzate");
				m_Pridaj(l_lst, Path.Combine(l_sPrijem, "PRILOHY"), "nahradny adresar priloh");
			}
			catch
			{
			}

			m_Pridaj(l_lst, m_PrilohyAdresar(a_con, a_sql, a_sCompanyDb), "OADP.AttachPath - prilohy SAP");

			return l_lst;
		}

		/// <summary>
		/// Skips blank paths and any path already in the list, compared without regard to case.
		/// </summary>
		private static void m_Pridaj(System.Collections.Generic.IList<AdresarSegmentu> a_lst, string a_sCesta, string a_sOdkial)
		{
			string l_s = (a_sCesta ?? "").Trim();
			if (l_s.Length == 0) return;

			foreach (AdresarSegmentu l_pred in a_lst)
				if (string.Equals(l_pred.p_Cesta, l_s, StringComparison.OrdinalIgnoreCase))
					return;

			a_lst.Add(new AdresarSegmentu(l_s, a_sOdkial));
		}

		public class AdresarSegmentu
		{
			public AdresarSegmentu(string a_sCesta, string a_sOdkial)
			{
				p_Cesta = (a_sCesta ?? "").Trim();
				p_Odkial = a_sOdkial ?? "";
			}

			public string p_Cesta { get; private set; }
			public string p_Odkial { get; private set; }
		}

		// ---------------------------------------------------------------------- interne

		public static string m_Zaklad(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb, string a_sZaloha)
		{
			string l_s = "";
			try { l_s = m_ExportBasePath(a_con, a_sql, a_sCompanyDb); }
			catch { /* tabulka moze chybat */ }

			if (string.IsNullOrEmpty(l_s))
				l_s = (a_sZaloha ?? "").Trim();

			return (l_s ?? "").Trim();
		}

		/// <summary>
		/// Returns null when no row or DBNull comes back. The company prefix and protocol are
		/// substituted into the select text as variables.
		/// </summary>
		private static string m_ExportBasePath(System.Data.IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
		{
			Dictionary<string, string> l_dicVars = new Dictionary<string, string>();
			l_dicVars["FirmaDB"] = m_Prefix(a_sql, a_sCompanyDb);
			l_dicVars["Protokol"] = i_sProtokol.Replace("'", "''"); // neviem, co by sa tam mohlo niekedy dostat

			using (IDbCommand l_cmd = a_con.CreateCommand())
			{
				l_cmd.CommandText = a_sql.m_GetSelect("SelectExportBasePath", l_dicVars);
				l_cmd.CommandTimeout = 30;

				object l_o = l_cmd.ExecuteScalar();
				return l_o == null || l_o == System.DBNull.Value ? null : Convert.ToString(l_o).Trim();
			}
		}

		/// <summary>
		/// Builds the database qualifier for the select. For HANA, "FIRMA" becomes "\"FIRMA\".";
		/// otherwise "AB]C" becomes "[AB]]C].dbo.", with embedded closing characters doubled. An
		/// empty name gives no prefix at all.
		/// </summary>
		private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
		{
			if (string.IsNullOrEmpty(a_sDb))
				return "";

			return a_sql.p_Platform == DbPlatform.Hana ? "\"" + a_sDb.Replace("\"", "\"\"") + "\"." : "[" + a_sDb.Replace("]", "]]") + "].dbo.";
		}
	}
}
