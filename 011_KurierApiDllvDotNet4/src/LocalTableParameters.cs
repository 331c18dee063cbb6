using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Text.RegularExpressions;

namespace KurierApiDllvDotNet4
{
	/// <summary>
	/// Lokalne parametre jedneho behu scenara: hodnoty z volania runKurierAPI a vystupy krokov,
	/// ktore uz prebehli. K SQL prikazu daju jeho parametre - "local + api": parametre z
	/// KurierAPIParameter (SqlResources_Code = kod prikazu) a lokalne hodnoty, na ktore sa text
	/// prikazu odvolava ako @Meno alebo :Meno.
	/// <para>Zastupny tvar v HodnParam, URL, Path, Header a TemplateIN je %%Meno%%.</para>
	/// </summary>
	class LocalTableParameters
	{
		public const string c_sVstup = "VSTUP";
		public const string c_sVystup = "VYSTUP";
		public const string c_sPathToFile = "PATHTOFILE";
		public const string c_sTable = "TABLE";

		/// <summary>Oddelovac opakovanych hodnot (Opak = 'Y').</summary>
		public const string c_sOpak = "####";

		private static readonly Regex c_rxZastupny = new Regex("%%([A-Za-z0-9_.]+)%%", RegexOptions.Compiled);

		private readonly Dictionary<string, string> _dicHodnoty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private readonly DataTable _dtSqlResources;

		/// <param name="a_dtSqlResources">SqlResources modulu KurierAPI_DLL - z textu prikazu sa zisti, ktore lokalne hodnoty pouziva.</param>
		public LocalTableParameters(DataTable a_dtSqlResources)
		{
			_dtSqlResources = a_dtSqlResources;
		}

		/// <summary>Lokalna hodnota podla mena; prazdny retazec, ak nie je.</summary>
		public string this[string a_sMeno]
		{
			get
			{
				string s;
				return a_sMeno != null && _dicHodnoty.TryGetValue(a_sMeno, out s) ? s : "";
			}
			set
			{
				if (!string.IsNullOrEmpty(a_sMeno)) _dicHodnoty[a_sMeno] = value ?? "";
			}
		}

		public bool m_Ma(string a_sMeno)
		{
			return a_sMeno != null && _dicHodnoty.ContainsKey(a_sMeno);
		}

		/// <summary>Mena a hodnoty vsetkych lokalnych parametrov (do logu).</summary>
		public IEnumerable<KeyValuePair<string, string>> p_Hodnoty
		{
			get { return _dicHodnoty; }
		}

		/// <summary>
		/// Dosadi %%Meno%% lokalnymi hodnotami. Neznamy zastupny znak ostane, ako bol.
		/// a_fnUprav upravi dosadzanu hodnotu (napr. escape pre JSON alebo URL).
		/// </summary>
		public string m_Dosad(string a_sText, Func<string, string> a_fnUprav)
		{
			if (string.IsNullOrEmpty(a_sText) || a_sText.IndexOf("%%", StringComparison.Ordinal) < 0) return a_sText ?? "";

			return c_rxZastupny.Replace(a_sText, delegate(Match a_m)
			{
				string sMeno = a_m.Groups[1].Value;
				if (!m_Ma(sMeno)) return a_m.Value;
				string s = this[sMeno];
				return a_fnUprav == null ? s : a_fnUprav(s);
			});
		}

		public string m_Dosad(string a_sText)
		{
			return m_Dosad(a_sText, null);
		}

		/// <summary>
		/// Hodnota vstupneho parametra: HodnParam s dosadenymi %%Meno%%; prazdny HodnParam berie
		/// lokalnu hodnotu s menom parametra. PATHTOFILE cita obsah suboru, Code64 'E' ho zakoduje
		/// do base64, 'D' dekoduje.
		/// </summary>
		public string m_HodnotaVstupu(string a_sNazov, string a_sHodnParam, string a_sDefinicia, string a_sCode64)
		{
			string sHodnota = string.IsNullOrEmpty(a_sHodnParam) ? this[a_sNazov] : m_Dosad(a_sHodnParam);
			string sKod = (a_sCode64 ?? "").Trim().ToLowerInvariant();

			if (string.Equals((a_sDefinicia ?? "").Trim(), c_sPathToFile, StringComparison.OrdinalIgnoreCase))
				return KurierApi.sGetFileContentFromPath(sHodnota, sKod);

			return m_Base64(sHodnota, sKod);
		}

		/// <summary>'e' zakoduje text (UTF-8) do base64, 'd' base64 dekoduje na text, inak bez zmeny.</summary>
		public static string m_Base64(string a_sHodnota, string a_sCode64Lower)
		{
			if (string.IsNullOrEmpty(a_sHodnota)) return a_sHodnota ?? "";
			if (a_sCode64Lower == "e") return Convert.ToBase64String(new UTF8Encoding(false).GetBytes(a_sHodnota));
			if (a_sCode64Lower == "d") return new UTF8Encoding(false).GetString(Convert.FromBase64String(a_sHodnota.Trim()));
			return a_sHodnota;
		}

		/// <summary>Prazdna tabulka parametrov behu (dtParameters).</summary>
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
		/// Doplni do dtParameters parametre prikazu sCode: najprv parametre z KurierAPIParameter
		/// (bez webservisu, SqlResources_Code = sCode) v poradi Poradie, potom lokalne hodnoty,
		/// na ktore sa text prikazu odvolava a ktore ziaden z nich nepomenuva, v poradi vyskytu.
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

		/// <summary>Mena @Meno / :Meno v texte prikazu sCode v poradi prveho vyskytu (mimo retazcov v apostrofoch).</summary>
		private IList<string> m_MenaVPrikaze(string a_sCode)
		{
			List<string> lst = new List<string>();
			if (_dtSqlResources == null) return lst;

			DataRow[] drRows = _dtSqlResources.Select("Code = '" + (a_sCode ?? "").Replace("'", "''") + "'");
			if (drRows.Length == 0) return lst;

			string sText = drRows[0]["CommandText"].ToString();
			bool bRetazec = false;
			for (int i = 0; i < sText.Length; i++)
			{
				char c = sText[i];
				if (c == '\'') { bRetazec = !bRetazec; continue; }
				if (bRetazec || (c != '@' && c != ':')) continue;
				// "::" je pretypovanie, "@@" systemova premenna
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
