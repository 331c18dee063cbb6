using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace KurierApiDllvDotNet4
{
	/// <summary>
	/// Spúšťa scenár kuriéra zo spoločnej databázy: kroky scenára (KurierAPISekvencia) sú SQL príkazy
	/// zo SqlResources a volania webservisov z KurierAPIWebServis, ich vstupy a výstupy sú
	/// v KurierAPIParameter. Výsledok je JSON s ErrorCode, ErrorMsg, IDdoklad, StatusDoklad
	/// a výstupmi, ktoré majú vyplnený VystupParam.
	/// <para>Knižnica sa stavia dvakrát: KurierApiDllvDotNet4.dll pre MS SQL
	/// a KurierApiDllvDotNet4H.dll (symbol HANA) pre HANA.</para>
	/// </summary>
	public class KurierApi
	{
		/// <summary>Príkaz zo SqlResources, ktorý vráti kroky scenára.</summary>
		public const string c_sSelectScenar = "SelectScenar";

		public const string c_sErrorCode = "ErrorCode";
		public const string c_sErrorMsg = "ErrorMsg";
		public const string c_sIDdoklad = "IDdoklad";
		public const string c_sStatusDoklad = "StatusDoklad";

		/// <summary>Kódy chýb, ktoré dáva sama knižnica.</summary>
		public const string c_sChybaHttp = "HTTP_";
		public const string c_sChybaSpojenie = "SPOJENIE";
		public const string c_sChybaHodnota = "HODNOTA";
		public const string c_sChybaScenar = "SCENAR";
		public const string c_sChyba = "CHYBA";

		/// <summary>Čas na jedno volanie webservisu v milisekundách.</summary>
		private const int c_iTimeoutWs = 100000;

#if HANA
		private const KIS.Database.DatabasePlatform c_platforma = KIS.Database.DatabasePlatform.Hana;
#else
		private const KIS.Database.DatabasePlatform c_platforma = KIS.Database.DatabasePlatform.MsSql;
#endif

		private static string sCommonDb = "";

		private readonly IDbConnection scon;

		static KurierApi()
		{
			KIS.Database.DatabaseHelper.Platform = c_platforma;
		}

		/// <param name="scon">Otvorené spojenie, cez ktoré sa čítajú tabuľky spoločnej databázy.</param>
		public KurierApi(IDbConnection scon)
		{
			if (scon == null) throw new ArgumentNullException("scon");
			this.scon = scon;
		}

		/// <summary>
		/// Spoločná databáza (na HANA schéma) s tabuľkami KurierAPI*. Nastavuje ju volajúci pred
		/// vytvorením KurierApi.
		/// </summary>
		public static string CommonDb
		{
			get { return sCommonDb; }
			set
			{
				sCommonDb = (value ?? "").Trim();
				KIS.Database.DatabaseHelper.Platform = c_platforma;
				KIS.Database.DatabaseHelper.CommonDatabase = sCommonDb;
			}
		}

		#region runKurierAPI

		/// <summary>Starší tvar volania (bez databázy, príznakov a typu dokladu).</summary>
		public string runKurierAPI(string sScenar, int iAbsEntry, string sUuid, string sAkciaStitok,
			int iPrintFrom, int iPrintTo, IDbConnection scon)
		{
			return runKurierAPI(sScenar, "", iAbsEntry, sUuid, sAkciaStitok, iPrintFrom, iPrintTo,
				false, false, scon, "", "", "");
		}

		public string runKurierAPI(string sScenar, string sDbName, int iAbsEntry, string sUuid, string sAkciaStitok,
			int iPrintFrom, int iPrintTo, bool bApiTable, bool bExpEnd, IDbConnection scon, string sObjType)
		{
			return runKurierAPI(sScenar, sDbName, iAbsEntry, sUuid, sAkciaStitok, iPrintFrom, iPrintTo,
				bApiTable, bExpEnd, scon, sObjType, "", "");
		}

		public string runKurierAPI(string sScenar, string sDbName, int iAbsEntry, string sUuid, string sAkciaStitok,
			int iPrintFrom, int iPrintTo, bool bApiTable, bool bExpEnd, IDbConnection scon, string sObjType,
			string sDocNum)
		{
			return runKurierAPI(sScenar, sDbName, iAbsEntry, sUuid, sAkciaStitok, iPrintFrom, iPrintTo,
				bApiTable, bExpEnd, scon, sObjType, sDocNum, "");
		}

		/// <summary>
		/// Spustí scenár sScenar. Argumenty sú pre kroky scenára lokálne hodnoty %%Scenar%%,
		/// %%DbName%%, %%AbsEntry%%, %%Uuid%%, %%AkciaStitok%%, %%PrintFrom%%, %%PrintTo%%,
		/// %%ApiTable%%, %%ExpEnd%%, %%ObjType%%, %%DocNum%%, %%LogCesta%% (a %%CommonDb%%,
		/// %%Kurier%%, %%Mod%% zo scenára). Log volania ide do sLogCesta, inak do
		/// KurierAPIScenar.CestaLog, inak do %TEMP%\CALLAZA_KurierApi.
		/// </summary>
		/// <returns>JSON; chyba je v ErrorCode a ErrorMsg, výnimku metóda nevyhadzuje.</returns>
		public string runKurierAPI(string sScenar, string sDbName, int iAbsEntry, string sUuid, string sAkciaStitok,
			int iPrintFrom, int iPrintTo, bool bApiTable, bool bExpEnd, IDbConnection scon, string sObjType,
			string sDocNum, string sLogCesta)
		{
			IDbConnection con = scon ?? this.scon;
			JObject joVysledok = new JObject();
			joVysledok[c_sErrorCode] = "";
			joVysledok[c_sErrorMsg] = "";
			joVysledok[c_sIDdoklad] = "";
			joVysledok[c_sStatusDoklad] = "";

			StringBuilder sbLog = new StringBuilder();
			string sKurier = "";
			string sCestaLogScenara = "";

			sbLog.AppendLine("==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
				+ "  scenar " + sScenar + "  " + GetType().Assembly.GetName().Name);

			try
			{
				// tabuľky konfigurácie
				TableKurierApiParameter tkap = new TableKurierApiParameter(con);
				TableKurierAPIWebServis tws = new TableKurierAPIWebServis(con);
				TableSqlResources tsr = new TableSqlResources(con);

				LocalTableParameters tp = new LocalTableParameters(tsr.datatable);
				tp["Scenar"] = sScenar ?? "";
				tp["DbName"] = sDbName ?? "";
				tp["AbsEntry"] = iAbsEntry.ToString(CultureInfo.InvariantCulture);
				tp["Uuid"] = sUuid ?? "";
				tp["AkciaStitok"] = sAkciaStitok ?? "";
				tp["PrintFrom"] = iPrintFrom.ToString(CultureInfo.InvariantCulture);
				tp["PrintTo"] = iPrintTo.ToString(CultureInfo.InvariantCulture);
				tp["ApiTable"] = bApiTable ? "Y" : "N";
				tp["ExpEnd"] = bExpEnd ? "Y" : "N";
				tp["ObjType"] = sObjType ?? "";
				tp["DocNum"] = sDocNum ?? "";
				tp["LogCesta"] = sLogCesta ?? "";
				tp["CommonDb"] = sCommonDb;

				DataTable dtParameters = LocalTableParameters.m_NovaTabulka();

				// kroky scenára
				DataTable dtKroky = tsr.RunSqlResourcesCommandToDataTable(c_sSelectScenar, dtParameters, tsr.datatable, tp, tkap, con);
				if (dtKroky.Rows.Count == 0)
				{
					m_Chyba(joVysledok, c_sChybaScenar, "Scenar '" + sScenar + "' v konfiguracii nie je.");
					return joVysledok.ToString(Formatting.None);
				}

				sKurier = m_Text(dtKroky.Rows[0], "Kurier").Trim();
				sCestaLogScenara = m_Text(dtKroky.Rows[0], "CestaLog").Trim();
				tp["Kurier"] = sKurier;
				tp["Mod"] = m_Text(dtKroky.Rows[0], "Mod").Trim();

				foreach (KeyValuePair<string, string> kvp in tp.p_Hodnoty)
					sbLog.AppendLine("  " + kvp.Key + " = " + kvp.Value);

				foreach (DataRow drKrok in dtKroky.Rows)
				{
					string sKod = m_Text(drKrok, "Code_SqlResources").Trim();
					long lWs = m_Cislo(drKrok, "ID_KurierAPIWebServis");
					string sKrok = m_Text(drKrok, "KrokVolania");

					if (sKod.Length > 0)
					{
						sbLog.AppendLine("-- krok " + sKrok + ": SQL " + sKod);
						tsr.RunSqlResourcesCommand(sKod, dtParameters, tsr.datatable, tp, tkap, con);
						if (!m_PrevezmiVystupySql(sKod, dtParameters, tp, joVysledok, sbLog)) break;
					}

					if (lWs > 0)
					{
						DataRow drWs = tws.drGetWebServiceDefinition(lWs, tws.datatable);
						sbLog.AppendLine("-- krok " + sKrok + ": webservis " + lWs.ToString(CultureInfo.InvariantCulture) + " " + m_Text(drWs, "Popis"));
						if (!m_VolajWebServis(drWs, tkap.datatable, tp, joVysledok, sbLog)) break;
					}
				}
			}
			catch (Exception ex)
			{
				m_Chyba(joVysledok, c_sChyba, ex.Message);
				sbLog.AppendLine("!! " + ex);
			}
			finally
			{
				sbLog.AppendLine("<< " + joVysledok.ToString(Formatting.None));
				m_ZapisLog(sbLog.ToString(), sLogCesta, sCestaLogScenara, sKurier, sObjType, iAbsEntry, sDocNum);
			}

			return joVysledok.ToString(Formatting.None);
		}

		#endregion

		#region SQL krok

		/// <summary>
		/// Výstupy SQL príkazu sKod: hodnota ide do lokálnych parametrov pod Nazov a do výsledku
		/// pod VystupParam. False, ak výstup nesplnil HodnOK.
		/// </summary>
		private static bool m_PrevezmiVystupySql(string sKod, DataTable dtParameters, LocalTableParameters tp, JObject joVysledok, StringBuilder sbLog)
		{
			DataRow[] drVystupy = dtParameters.Select(
				"SqlResources_Code = '" + sKod.Replace("'", "''") + "' AND DruhParam = '" + LocalTableParameters.c_sVystup + "'");

			foreach (DataRow dr in drVystupy)
			{
				string sNazov = dr["Nazov"].ToString();
				string sHodnota = dr["Hodnota"] == DBNull.Value ? "" : dr["Hodnota"].ToString();
				bool bOpak = dr["Opak"].ToString().Equals("Y", StringComparison.OrdinalIgnoreCase);

				List<string> lst = new List<string>();
				if (bOpak)
				{
					if (sHodnota.Length > 0) lst.AddRange(sHodnota.Split(new string[] { LocalTableParameters.c_sOpak }, StringSplitOptions.None));
				}
				else
				{
					lst.Add(sHodnota);
				}

				sbLog.AppendLine("   " + sNazov + " = " + m_Skrat(sHodnota));
				if (!m_Vystup(sNazov, dr["VystupParam"].ToString().Trim(), dr["HodnOK"].ToString(), bOpak, lst, tp, joVysledok))
					return false;
			}
			return true;
		}

		#endregion

		#region webservis

		/// <summary>
		/// Zavolá webservis drWs: URL + Path, metóda z Druh, hlavičky z Header (riadky "Meno: hodnota"),
		/// telo z TemplateIN. Vstupy (VSTUP) sú pred volaním lokálne hodnoty %%Nazov%%, výstupy
		/// (VYSTUP) sa vyberajú z odpovede cez XPath (JSON sa na to prevedie na XML s koreňom root).
		/// False, ak sa má scenár zastaviť.
		/// </summary>
		private bool m_VolajWebServis(DataRow drWs, DataTable dtKap, LocalTableParameters tp, JObject joVysledok, StringBuilder sbLog)
		{
			long lIdWs = Convert.ToInt64(drWs["ID"], CultureInfo.InvariantCulture);
			bool bIgnoruj = m_Text(drWs, "IgnorujError").Trim().Equals("Y", StringComparison.OrdinalIgnoreCase);
			string sContentType = m_Text(drWs, "ContentType").Trim();

			DataRow[] drParametre = dtKap.Select("ID_KurierAPIWebServis = " + lIdWs.ToString(CultureInfo.InvariantCulture), "Poradie ASC, ID ASC");

			// vstupy
			foreach (DataRow dr in drParametre)
			{
				if (!dr["DruhParam"].ToString().Trim().Equals(LocalTableParameters.c_sVstup, StringComparison.OrdinalIgnoreCase)) continue;

				string sNazov = dr["Nazov"].ToString().Trim();
				tp[sNazov] = tp.m_HodnotaVstupu(sNazov, dr["HodnParam"].ToString(), dr["Definicia"].ToString(), dr["Code64"].ToString());
			}

			string sUrl = m_Url(tp.m_Dosad(m_Text(drWs, "URL").Trim(), Uri.EscapeDataString),
				tp.m_Dosad(m_Text(drWs, "Path").Trim(), Uri.EscapeDataString));

			Func<string, string> fnTelo = null;
			if (sContentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
				fnTelo = delegate(string s) { string sJ = JsonConvert.ToString(s ?? ""); return sJ.Substring(1, sJ.Length - 2); };
			string sTelo = tp.m_Dosad(m_Text(drWs, "TemplateIN"), fnTelo);
			string sMetoda = m_Metoda(m_Text(drWs, "Druh"), sTelo);

			int iStav;
			string sOdpoved;
			string sChybaSpojenia;
			m_Http(sMetoda, sUrl, tp.m_Dosad(m_Text(drWs, "Header")), sContentType, sTelo, sbLog,
				out iStav, out sOdpoved, out sChybaSpojenia);

			if (sChybaSpojenia != null)
			{
				if (bIgnoruj)
				{
					sbLog.AppendLine("   chyba sa ignoruje (IgnorujError)");
					return true;
				}
				m_Chyba(joVysledok, c_sChybaSpojenie, sMetoda + " " + sUrl + ": " + sChybaSpojenia);
				return false;
			}

			tp["HttpStatus"] = iStav.ToString(CultureInfo.InvariantCulture);
			XPathNavigator nav = m_Dokument(sOdpoved);

			// výstupy
			bool bDalej = true;
			foreach (DataRow dr in drParametre)
			{
				if (!dr["DruhParam"].ToString().Trim().Equals(LocalTableParameters.c_sVystup, StringComparison.OrdinalIgnoreCase)) continue;

				string sNazov = dr["Nazov"].ToString().Trim();
				string sXPath = dr["XPath"].ToString().Trim();
				bool bOpak = dr["Opak"].ToString().Trim().Equals("Y", StringComparison.OrdinalIgnoreCase);
				string sKod = dr["Code64"].ToString().Trim().ToLowerInvariant();

				List<string> lst = new List<string>();
				if (sXPath.Length == 0)
				{
					lst.Add(tp.m_Dosad(dr["HodnParam"].ToString()));
				}
				else if (nav != null)
				{
					foreach (string s in m_XPath(nav, sXPath))
					{
						lst.Add(LocalTableParameters.m_Base64(s, sKod));
						if (!bOpak) break;
					}
				}
				if (!bOpak && lst.Count == 0) lst.Add("");

				sbLog.AppendLine("   " + sNazov + " = " + m_Skrat(string.Join(LocalTableParameters.c_sOpak, lst.ToArray())));
				if (!m_Vystup(sNazov, dr["VystupParam"].ToString().Trim(), dr["HodnOK"].ToString(), bOpak, lst, tp, joVysledok))
				{
					bDalej = false;
					break;
				}
			}

			if (iStav < 200 || iStav > 299)
			{
				if (bIgnoruj)
				{
					sbLog.AppendLine("   HTTP " + iStav.ToString(CultureInfo.InvariantCulture) + " sa ignoruje (IgnorujError)");
					return bDalej;
				}
				// chyba od poskytovateľa má prednosť - ak ju výstupy nevybrali, ide kód HTTP
				if (string.IsNullOrEmpty((string)joVysledok[c_sErrorCode]))
					m_Chyba(joVysledok, c_sChybaHttp + iStav.ToString(CultureInfo.InvariantCulture), m_Skrat(sOdpoved ?? ""));
				return false;
			}
			return bDalej;
		}

		/// <summary>HTTP volanie. sChybaSpojenia je null, ak server odpovedal (aj chybovým stavom).</summary>
		private static void m_Http(string sMetoda, string sUrl, string sHlavicky, string sContentType, string sTelo,
			StringBuilder sbLog, out int iStav, out string sOdpoved, out string sChybaSpojenia)
		{
			iStav = 0;
			sOdpoved = "";
			sChybaSpojenia = null;

			sbLog.AppendLine(">> " + sMetoda + " " + sUrl);

			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(sUrl);
			req.Method = sMetoda;
			req.Timeout = c_iTimeoutWs;
			req.ReadWriteTimeout = c_iTimeoutWs;
			req.ServicePoint.Expect100Continue = false;
			req.Proxy = null;

			foreach (string sRiadok in (sHlavicky ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int iDvoj = sRiadok.IndexOf(':');
				if (iDvoj <= 0) continue;
				string sMeno = sRiadok.Substring(0, iDvoj).Trim();
				string sHodnota = sRiadok.Substring(iDvoj + 1).Trim();
				sbLog.AppendLine("   " + sMeno + ": " + sHodnota);

				if (sMeno.Equals("Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = sHodnota;
				else if (sMeno.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) sContentType = sHodnota;
				else if (sMeno.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = sHodnota;
				else req.Headers[sMeno] = sHodnota;
			}

			try
			{
				if (!string.IsNullOrEmpty(sTelo) && sMetoda != "GET")
				{
					byte[] arrTelo = new UTF8Encoding(false).GetBytes(sTelo);
					req.ContentType = string.IsNullOrEmpty(sContentType) ? "text/plain; charset=utf-8" : sContentType;
					req.ContentLength = arrTelo.Length;
					sbLog.AppendLine("   Content-Type: " + req.ContentType);
					sbLog.AppendLine(sTelo);
					using (Stream st = req.GetRequestStream()) st.Write(arrTelo, 0, arrTelo.Length);
				}
				else if (sMetoda != "GET")
				{
					// prázdne telo s Content-Length: 0, inak server odmietne POST bez dĺžky (411)
					req.ContentLength = 0;
					using (req.GetRequestStream()) { }
				}

				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					iStav = (int)resp.StatusCode;
					sOdpoved = m_Citaj(resp);
				}
			}
			catch (WebException ex)
			{
				HttpWebResponse resp = ex.Response as HttpWebResponse;
				if (resp == null)
				{
					sChybaSpojenia = ex.Message;
					sbLog.AppendLine("!! " + ex.Status + ": " + ex.Message);
					return;
				}
				using (resp)
				{
					iStav = (int)resp.StatusCode;
					sOdpoved = m_Citaj(resp);
				}
			}

			sbLog.AppendLine("<< HTTP " + iStav.ToString(CultureInfo.InvariantCulture));
			sbLog.AppendLine(sOdpoved);
		}

		private static string m_Citaj(HttpWebResponse resp)
		{
			using (Stream st = resp.GetResponseStream())
			using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
				return sr.ReadToEnd();
		}

		private static string m_Url(string sUrl, string sPath)
		{
			if (sPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || sPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				return sPath;
			if (sPath.Length == 0) return sUrl;
			return sUrl.TrimEnd('/') + (sPath.StartsWith("/", StringComparison.Ordinal) ? "" : "/") + sPath;
		}

		/// <summary>Druh je HTTP metóda; iná hodnota znamená POST s telom a GET bez neho.</summary>
		private static string m_Metoda(string sDruh, string sTelo)
		{
			string s = (sDruh ?? "").Trim().ToUpperInvariant();
			switch (s)
			{
				case "GET":
				case "POST":
				case "PUT":
				case "DELETE":
				case "PATCH":
					return s;
			}
			return string.IsNullOrEmpty(sTelo) ? "GET" : "POST";
		}

		/// <summary>
		/// Odpoveď ako XML bez menných priestorov (XPath bez prefixov); JSON sa prevedie na XML
		/// s koreňom root (pole na najvyššej úrovni ako root/item). Iný text - null.
		/// </summary>
		private static XPathNavigator m_Dokument(string sOdpoved)
		{
			string s = (sOdpoved ?? "").Trim();
			if (s.Length == 0) return null;

			try
			{
				XDocument xd;
				if (s.StartsWith("{", StringComparison.Ordinal) || s.StartsWith("[", StringComparison.Ordinal))
				{
					if (s.StartsWith("[", StringComparison.Ordinal)) s = "{\"item\":" + s + "}";
					xd = JsonConvert.DeserializeXNode(s, "root");
				}
				else if (s.StartsWith("<", StringComparison.Ordinal))
				{
					xd = XDocument.Parse(s);
				}
				else
				{
					return null;
				}

				foreach (XElement xe in xd.Root.DescendantsAndSelf())
				{
					xe.Name = xe.Name.LocalName;
					List<XAttribute> lstAtr = new List<XAttribute>(xe.Attributes());
					xe.RemoveAttributes();
					foreach (XAttribute xa in lstAtr)
					{
						if (xa.IsNamespaceDeclaration) continue;
						xe.SetAttributeValue(xa.Name.LocalName, xa.Value);
					}
				}
				return xd.CreateNavigator();
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>Hodnoty, ktoré vráti XPath: texty uzlov, alebo jedna hodnota výrazu (count(), string()...).</summary>
		private static IEnumerable<string> m_XPath(XPathNavigator nav, string sXPath)
		{
			object o = nav.Evaluate(sXPath);
			XPathNodeIterator it = o as XPathNodeIterator;
			if (it == null)
			{
				if (o is bool) yield return (bool)o ? "true" : "false";
				else if (o is double) yield return ((double)o).ToString(CultureInfo.InvariantCulture);
				else yield return Convert.ToString(o, CultureInfo.InvariantCulture);
				yield break;
			}
			while (it.MoveNext()) yield return it.Current.Value;
		}

		#endregion

		#region výstupy a chyby

		/// <summary>
		/// Zapíše výstup: lokálna hodnota sNazov (opakované spojené ####) a vo výsledku sVystupParam
		/// (pole pri Opak). HodnOK - hodnoty oddelené ';', jedna z nich musí sedieť, inak chyba.
		/// </summary>
		private static bool m_Vystup(string sNazov, string sVystupParam, string sHodnOK, bool bOpak, List<string> lst,
			LocalTableParameters tp, JObject joVysledok)
		{
			tp[sNazov] = string.Join(LocalTableParameters.c_sOpak, lst.ToArray());

			if (sVystupParam.Length > 0)
			{
				if (bOpak) joVysledok[sVystupParam] = new JArray(lst.ToArray());
				else joVysledok[sVystupParam] = lst.Count > 0 ? lst[0] : "";
			}

			string sOk = (sHodnOK ?? "").Trim();
			if (sOk.Length == 0) return true;

			string sPrva = lst.Count > 0 ? lst[0] : "";
			foreach (string s in sOk.Split(';'))
			{
				if (string.Equals(s.Trim(), sPrva.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
			}

			if (string.IsNullOrEmpty((string)joVysledok[c_sErrorCode]))
				m_Chyba(joVysledok, c_sChybaHodnota, sNazov + " = '" + sPrva + "', ocakava sa " + sOk + ".");
			return false;
		}

		private static void m_Chyba(JObject joVysledok, string sKod, string sSprava)
		{
			joVysledok[c_sErrorCode] = sKod;
			joVysledok[c_sErrorMsg] = sSprava ?? "";
		}

		private static string m_Skrat(string s)
		{
			if (s == null) return "";
			return s.Length <= 2000 ? s : s.Substring(0, 2000) + "...";
		}

		#endregion

		#region log

		/// <summary>
		/// Log volania: adresár sLogCesta, inak CestaLog scenára, inak %TEMP%\CALLAZA_KurierApi;
		/// súbor {ObjType}_{AbsEntry}_{DocNum}.{Kurier}.txt, bez čísla dokladu {AbsEntry}.{Kurier}.txt.
		/// </summary>
		private static void m_ZapisLog(string sText, string sLogCesta, string sCestaScenara, string sKurier,
			string sObjType, int iAbsEntry, string sDocNum)
		{
			try
			{
				string sAdr = (sLogCesta ?? "").Trim();
				if (sAdr.Length == 0) sAdr = (sCestaScenara ?? "").Trim();
				if (sAdr.Length == 0) sAdr = Path.Combine(Path.GetTempPath(), "CALLAZA_KurierApi");
				Directory.CreateDirectory(sAdr);

				string sMenoKuriera = string.IsNullOrEmpty(sKurier) ? "KurierApi" : sKurier;
				string sEntry = iAbsEntry.ToString(CultureInfo.InvariantCulture);
				string sDoc = (sDocNum ?? "").Trim();
				string sObj = (sObjType ?? "").Trim();
				string sMeno = sDoc.Length > 0
					? (sObj.Length > 0 ? sObj + "_" : "") + sEntry + "_" + sDoc + "." + sMenoKuriera + ".txt"
					: sEntry + "." + sMenoKuriera + ".txt";

				File.AppendAllText(Path.Combine(sAdr, sMeno), sText + Environment.NewLine, new UTF8Encoding(false));
			}
			catch (Exception)
			{
				// log nesmie zastaviť scenár
			}
		}

		#endregion

		#region pomocné

		/// <summary>
		/// Obsah súboru: code64 "e" - bajty súboru v base64, "d" - súbor nesie base64 a vráti sa
		/// dekódovaný text, inak text súboru (UTF-8).
		/// </summary>
		public static string sGetFileContentFromPath(string sPath, string sCode64)
		{
			string sCesta = (sPath ?? "").Trim();
			if (sCesta.Length == 0) return "";
			if (!File.Exists(sCesta)) throw new FileNotFoundException("Subor sa nenasiel: " + sCesta, sCesta);

			string sKod = (sCode64 ?? "").Trim().ToLowerInvariant();
			if (sKod == "e") return Convert.ToBase64String(File.ReadAllBytes(sCesta));
			if (sKod == "d") return new UTF8Encoding(false).GetString(Convert.FromBase64String(File.ReadAllText(sCesta).Trim()));
			return File.ReadAllText(sCesta, Encoding.UTF8);
		}

		private static string m_Text(DataRow dr, string sStlpec)
		{
			if (!dr.Table.Columns.Contains(sStlpec)) return "";
			object o = dr[sStlpec];
			return o == null || o == DBNull.Value ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		private static long m_Cislo(DataRow dr, string sStlpec)
		{
			string s = m_Text(dr, sStlpec).Trim();
			long l;
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : 0;
		}

		#endregion
	}
}
