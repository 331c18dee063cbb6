using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace KurierApiDllvDotNet4
{
	/// <summary>
	/// Lokálne parametre jedného behu scenára: hodnoty z volania runKurierAPI a výstupy krokov,
	/// ktoré už prebehli. K SQL príkazu dajú jeho parametre - "local + api": parametre z
	/// KurierAPIParameter (SqlResources_Code = kód príkazu) a lokálne hodnoty, na ktoré sa text
	/// príkazu odvoláva ako @Meno alebo :Meno.
	/// <para>Zástupný tvar v HodnParam, URL, Path, Header a TemplateIN je %%Meno%%.</para>
	/// </summary>
	class LocalTableParameters
	{
		public const string c_sVstup = "VSTUP";
		public const string c_sVystup = "VYSTUP";
		public const string c_sPathToFile = "PATHTOFILE";
		public const string c_sTable = "TABLE";

		/// <summary>Oddeľovač opakovaných hodnôt (Opak = 'Y').</summary>
		public const string c_sOpak = "####";

		private static readonly Regex c_rxZastupny = new Regex("%%([A-Za-z0-9_.]+)%%", RegexOptions.Compiled);

		private readonly Dictionary<string, string> dicHodnoty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly DataTable dtSqlResources;

		/// <param name="dtSqlResources">SqlResources modulu KurierAPI_DLL - z textu príkazu sa zistí, ktoré lokálne hodnoty používa.</param>
		public LocalTableParameters(DataTable dtSqlResources)
		{
			this.dtSqlResources = dtSqlResources;
		}

		/// <summary>Lokálna hodnota podľa mena; prázdny reťazec, ak nie je.</summary>
		public string this[string sMeno]
		{
			get
			{
				string s;
				return sMeno != null && dicHodnoty.TryGetValue(sMeno, out s) ? s : "";
			}
			set
			{
				if (!string.IsNullOrEmpty(sMeno)) dicHodnoty[sMeno] = value ?? "";
			}
		}

		public bool m_Ma(string sMeno)
		{
			return sMeno != null && dicHodnoty.ContainsKey(sMeno);
		}

		/// <summary>Mená a hodnoty všetkých lokálnych parametrov (do logu).</summary>
		public IEnumerable<KeyValuePair<string, string>> p_Hodnoty
		{
			get { return dicHodnoty; }
		}

		/// <summary>
		/// Dosadí %%Meno%% lokálnymi hodnotami. Neznámy zástupný znak ostane, ako bol.
		/// fnUprav upraví dosadzovanú hodnotu (napr. escape pre JSON alebo URL).
		/// </summary>
		public string m_Dosad(string sText, Func<string, string> fnUprav)
		{
			if (string.IsNullOrEmpty(sText) || sText.IndexOf("%%", StringComparison.Ordinal) < 0) return sText ?? "";

			return c_rxZastupny.Replace(sText, delegate(Match m)
			{
				string sMeno = m.Groups[1].Value;
				if (!m_Ma(sMeno)) return m.Value;
				string s = this[sMeno];
				return fnUprav == null ? s : fnUprav(s);
			});
		}

		public string m_Dosad(string sText)
		{
			return m_Dosad(sText, null);
		}

		/// <summary>
		/// Hodnota vstupného parametra: HodnParam s dosadenými %%Meno%%; prázdny HodnParam berie
		/// lokálnu hodnotu s menom parametra. PATHTOFILE číta obsah súboru, Code64 'E' ho zakóduje
		/// do base64, 'D' dekóduje.
		/// </summary>
		public string m_HodnotaVstupu(string sNazov, string sHodnParam, string sDefinicia, string sCode64)
		{
			string sHodnota = string.IsNullOrEmpty(sHodnParam) ? this[sNazov] : m_Dosad(sHodnParam);
			string sKod = (sCode64 ?? "").Trim().ToLowerInvariant();

			if (string.Equals((sDefinicia ?? "").Trim(), c_sPathToFile, StringComparison.OrdinalIgnoreCase))
				return KurierApi.sGetFileContentFromPath(sHodnota, sKod);

			return m_Base64(sHodnota, sKod);
		}

		/// <summary>'e' zakóduje text (UTF-8) do base64, 'd' base64 dekóduje na text, inak bez zmeny.</summary>
		public static string m_Base64(string sHodnota, string sCode64Lower)
		{
			if (string.IsNullOrEmpty(sHodnota)) return sHodnota ?? "";
			if (sCode64Lower == "e") return Convert.ToBase64String(new UTF8Encoding(false).GetBytes(sHodnota));
			if (sCode64Lower == "d") return new UTF8Encoding(false).GetString(Convert.FromBase64String(sHodnota.Trim()));
			return sHodnota;
		}

		/// <summary>Prázdna tabuľka parametrov behu (dtParameters).</summary>
		public static DataTable m_NovaTabulka()
		{
			DataTable dt = new DataTable("LocalParameters");
			foreach (string sStlpec in new string[] { "SqlResources_Code", "DruhParam", "Nazov", "Definicia", "Code64", "Opak", "Hodnota", "VystupParam", "HodnOK" })
			{
				DataColumn dc = new DataColumn(sStlpec, typeof(string));
				dc.AllowDBNull = true;
				dt.Columns.Add(dc);
			}
			return dt;
		}

		/// <summary>
		/// Doplní do dtParameters parametre príkazu sCode: najprv parametre z KurierAPIParameter
		/// (bez webservisu, SqlResources_Code = sCode) v poradí Poradie, potom lokálne hodnoty,
		/// na ktoré sa text príkazu odvoláva a ktoré žiaden z nich nepomenúva, v poradí výskytu.
		/// </summary>
		public void GetParameters(string sCode, DataTable dtParameters, DataTable kurierApiParameterTable)
		{
			List<string> lstMena = new List<string>();

			DataRow[] drApi = kurierApiParameterTable.Select(
				"SqlResources_Code = '" + (sCode ?? "").Replace("'", "''") + "' AND (ID_KurierAPIWebServis IS NULL OR ID_KurierAPIWebServis <= 0)",
				"Poradie ASC, ID ASC");

			foreach (DataRow dr in drApi)
			{
				string sDruh = dr["DruhParam"].ToString().Trim().ToUpperInvariant();
				string sNazov = dr["Nazov"].ToString().Trim();

				DataRow drNovy = dtParameters.NewRow();
				drNovy["SqlResources_Code"] = sCode;
				drNovy["DruhParam"] = sDruh;
				drNovy["Nazov"] = sNazov;
				drNovy["Definicia"] = dr["Definicia"].ToString().Trim();
				drNovy["Code64"] = dr["Code64"].ToString().Trim();
				drNovy["Opak"] = dr["Opak"].ToString().Trim();
				drNovy["VystupParam"] = dr["VystupParam"].ToString().Trim();
				drNovy["HodnOK"] = dr["HodnOK"].ToString();
				drNovy["Hodnota"] = sDruh == c_sVstup
					? m_HodnotaVstupu(sNazov, dr["HodnParam"].ToString(), dr["Definicia"].ToString(), dr["Code64"].ToString())
					: "";
				dtParameters.Rows.Add(drNovy);

				if (sDruh == c_sVstup) lstMena.Add(sNazov);
			}

			foreach (string sMeno in m_MenaVPrikaze(sCode))
			{
				if (lstMena.Exists(delegate(string s) { return string.Equals(s, sMeno, StringComparison.OrdinalIgnoreCase); })) continue;
				if (!m_Ma(sMeno)) continue;

				DataRow drNovy = dtParameters.NewRow();
				drNovy["SqlResources_Code"] = sCode;
				drNovy["DruhParam"] = c_sVstup;
				drNovy["Nazov"] = sMeno;
				drNovy["Definicia"] = "";
				drNovy["Code64"] = "";
				drNovy["Opak"] = "";
				drNovy["VystupParam"] = "";
				drNovy["HodnOK"] = "";
				drNovy["Hodnota"] = this[sMeno];
				dtParameters.Rows.Add(drNovy);
				lstMena.Add(sMeno);
			}
		}

		/// <summary>Mená @Meno / :Meno v texte príkazu sCode v poradí prvého výskytu (mimo reťazcov v apostrofoch).</summary>
		private IList<string> m_MenaVPrikaze(string sCode)
		{
			List<string> lst = new List<string>();
			if (this.dtSqlResources == null) return lst;

			DataRow[] drRows = this.dtSqlResources.Select("Code = '" + (sCode ?? "").Replace("'", "''") + "'");
			if (drRows.Length == 0) return lst;

			string sText = drRows[0]["CommandText"].ToString();
			bool bRetazec = false;
			for (int i = 0; i < sText.Length; i++)
			{
				char c = sText[i];
				if (c == '\'') { bRetazec = !bRetazec; continue; }
				if (bRetazec || (c != '@' && c != ':')) continue;
				// "::" je pretypovanie, "@@" systémová premenná
				if (i + 1 < sText.Length && sText[i + 1] == c) { i++; continue; }
				if (i > 0 && (char.IsLetterOrDigit(sText[i - 1]) || sText[i - 1] == '_' || sText[i - 1] == c)) continue;

				int j = i + 1;
				while (j < sText.Length && (char.IsLetterOrDigit(sText[j]) || sText[j] == '_')) j++;
				if (j == i + 1) continue;

				string sMeno = sText.Substring(i + 1, j - i - 1);
				if (!lst.Exists(delegate(string s) { return string.Equals(s, sMeno, StringComparison.OrdinalIgnoreCase); })) lst.Add(sMeno);
				i = j - 1;
			}
			return lst;
		}
	}
}
