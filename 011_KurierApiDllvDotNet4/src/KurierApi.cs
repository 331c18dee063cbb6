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
	/// Spusta scenar kuriera zo spolocnej databazy: kroky scenara (KurierAPISekvencia) su SQL prikazy
	/// zo SqlResources a volania webservisov z KurierAPIWebServis, ich vstupy a vystupy su
	/// v KurierAPIParameter. Vysledok je JSON s ErrorCode, ErrorMsg, IDdoklad, StatusDoklad
	/// a vystupmi, ktore maju vyplneny VystupParam.
	/// <para>Kniznica sa stavia dvakrat: KurierApiDllvDotNet4.dll pre MS SQL
	/// a KurierApiDllvDotNet4H.dll (symbol HANA) pre HANA.</para>
	/// </summary>
	public class KurierApi
	{
		/// <summary>Prikaz zo SqlResources, ktory vrati kroky scenara.</summary>
		public const string c_sSelectScenar = "SelectScenar";

		public const string c_sErrorCode = "ErrorCode";
		public const string c_sErrorMsg = "ErrorMsg";
		public const string c_sIDdoklad = "IDdoklad";
		public const string c_sStatusDoklad = "StatusDoklad";

		/// <summary>Kody chyb, ktore dava sama kniznica.</summary>
		public const string c_sChybaHttp = "HTTP_";
		public const string c_sChybaSpojenie = "SPOJENIE";
		public const string c_sChybaHodnota = "HODNOTA";
		public const string c_sChybaScenar = "SCENAR";
		public const string c_sChyba = "CHYBA";

		/// <summary>Cas na jedno volanie webservisu v milisekundach.</summary>
		private const int c_iTimeoutWs = 100000;

#if HANA
		private const KIS.Database.DatabasePlatform c_platforma = KIS.Database.DatabasePlatform.Hana;
#else
		private const KIS.Database.DatabasePlatform c_platforma = KIS.Database.DatabasePlatform.MsSql;
#endif

		private static string _sCommonDb = "";

		private readonly IDbConnection _con;

		static KurierApi()
		{
			KIS.Database.DatabaseHelper.Platform = c_platforma;
		}

		/// <param name="a_con">Otvorene spojenie, cez ktore sa citaju tabulky spolocnej databazy.</param>
		public KurierApi(IDbConnection a_con)
		{
			if (a_con == null) throw new ArgumentNullException("a_con");
			_con = a_con;
		}

		/// <summary>
		/// Spolocna databaza (na HANA schema) s tabulkami KurierAPI*. Nastavuje ju volajuci pred
		/// vytvorenim KurierApi.
		/// </summary>
		public static string CommonDb
		{
			get { return _sCommonDb; }
			set
			{
				_sCommonDb = (value ?? "").Trim();
				KIS.Database.DatabaseHelper.Platform = c_platforma;
				KIS.Database.DatabaseHelper.CommonDatabase = _sCommonDb;
			}
		}

		#region runKurierAPI

		/// <summary>Starsi tvar volania (bez databazy, priznakov a typu dokladu).</summary>
		public string runKurierAPI(string a_sScenar, int a_iAbsEntry, string a_sUuid, string a_sAkciaStitok,
			int a_iPrintFrom, int a_iPrintTo, IDbConnection a_con)
		{
			return runKurierAPI(a_sScenar, "", a_iAbsEntry, a_sUuid, a_sAkciaStitok, a_iPrintFrom, a_iPrintTo,
				false, false, a_con, "", "", "");
		}

		public string runKurierAPI(string a_sScenar, string a_sDbName, int a_iAbsEntry, string a_sUuid, string a_sAkciaStitok,
			int a_iPrintFrom, int a_iPrintTo, bool a_bApiTable, bool a_bExpEnd, IDbConnection a_con, string a_sObjType)
		{
			return runKurierAPI(a_sScenar, a_sDbName, a_iAbsEntry, a_sUuid, a_sAkciaStitok, a_iPrintFrom, a_iPrintTo,
				a_bApiTable, a_bExpEnd, a_con, a_sObjType, "", "");
		}

		public string runKurierAPI(string a_sScenar, string a_sDbName, int a_iAbsEntry, string a_sUuid, string a_sAkciaStitok,
			int a_iPrintFrom, int a_iPrintTo, bool a_bApiTable, bool a_bExpEnd, IDbConnection a_con, string a_sObjType,
			string a_sDocNum)
		{
			return runKurierAPI(a_sScenar, a_sDbName, a_iAbsEntry, a_sUuid, a_sAkciaStitok, a_iPrintFrom, a_iPrintTo,
				a_bApiTable, a_bExpEnd, a_con, a_sObjType, a_sDocNum, "");
		}

		/// <summary>
		/// Spusti scenar a_sScenar. Argumenty su pre kroky scenara lokalne hodnoty %%Scenar%%,
		/// %%DbName%%, %%AbsEntry%%, %%Uuid%%, %%AkciaStitok%%, %%PrintFrom%%, %%PrintTo%%,
		/// %%ApiTable%%, %%ExpEnd%%, %%ObjType%%, %%DocNum%%, %%LogCesta%% (a %%CommonDb%%,
		/// %%Kurier%%, %%Mod%% zo scenara). Log volania ide do a_sLogCesta, inak do
		/// KurierAPIScenar.CestaLog, inak do %TEMP%\CALLAZA_KurierApi.
		/// </summary>
		/// <returns>JSON; chyba je v ErrorCode a ErrorMsg, vynimku metoda nevyhadzuje.</returns>
		public string runKurierAPI(string a_sScenar, string a_sDbName, int a_iAbsEntry, string a_sUuid, string a_sAkciaStitok,
			int a_iPrintFrom, int a_iPrintTo, bool a_bApiTable, bool a_bExpEnd, IDbConnection a_con, string a_sObjType,
			string a_sDocNum, string a_sLogCesta)
		{
			IDbConnection con = a_con ?? _con;
			JObject joVysledok = new JObject();
			joVysledok[c_sErrorCode] = "";
			joVysledok[c_sErrorMsg] = "";
			joVysledok[c_sIDdoklad] = "";
			joVysledok[c_sStatusDoklad] = "";

			StringBuilder sbLog = new StringBuilder();
			string sKurier = "";
			string sCestaLogScenara = "";

			sbLog.AppendLine("==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture)
				+ "  scenar " + a_sScenar + "  " + GetType().Assembly.GetName().Name);

			try
			{
				// tabulky konfiguracie
				TableKurierApiParameter tkap = new TableKurierApiParameter(con);
				TableKurierAPIWebServis tws = new TableKurierAPIWebServis(con);
				TableSqlResources tsr = new TableSqlResources(con);

				LocalTableParameters tp = new LocalTableParameters(tsr.datatable);
				tp["Scenar"] = a_sScenar ?? "";
				tp["DbName"] = a_sDbName ?? "";
				tp["AbsEntry"] = a_iAbsEntry.ToString(CultureInfo.InvariantCulture);
				tp["Uuid"] = a_sUuid ?? "";
				tp["AkciaStitok"] = a_sAkciaStitok ?? "";
				tp["PrintFrom"] = a_iPrintFrom.ToString(CultureInfo.InvariantCulture);
				tp["PrintTo"] = a_iPrintTo.ToString(CultureInfo.InvariantCulture);
				tp["ApiTable"] = a_bApiTable ? "Y" : "N";
				tp["ExpEnd"] = a_bExpEnd ? "Y" : "N";
				tp["ObjType"] = a_sObjType ?? "";
				tp["DocNum"] = a_sDocNum ?? "";
				tp["LogCesta"] = a_sLogCesta ?? "";
				tp["CommonDb"] = _sCommonDb;

				DataTable dtParameters = LocalTableParameters.m_NovaTabulka();

				// kroky scenara
				DataTable dtKroky = tsr.RunSqlResourcesCommandToDataTable(c_sSelectScenar, dtParameters, tsr.datatable, tp, tkap, con);
				if (dtKroky.Rows.Count == 0)
				{
					m_Chyba(joVysledok, c_sChybaScenar, "Scenar '" + a_sScenar + "' v konfiguracii nie je.");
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
				m_ZapisLog(sbLog.ToString(), a_sLogCesta, sCestaLogScenara, sKurier, a_sObjType, a_iAbsEntry, a_sDocNum);
			}

			return joVysledok.ToString(Formatting.None);
		}

		#endregion

		#region SQL krok

		/// <summary>
		/// Vystupy SQL prikazu a_sKod: hodnota ide do lokalnych parametrov pod Nazov a do vysledku
		/// pod VystupParam. False, ak vystup nesplnil HodnOK.
		/// </summary>
		private static bool m_PrevezmiVystupySql(string a_sKod, DataTable a_dtParameters, LocalTableParameters a_tp, JObject a_joVysledok, StringBuilder a_sbLog)
		{
			DataRow[] drVystupy = a_dtParameters.Select(
				"SqlResources_Code = '" + a_sKod.Replace("'", "''") + "' AND DruhParam = '" + LocalTableParameters.c_sVystup + "'");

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

				a_sbLog.AppendLine("   " + sNazov + " = " + m_Skrat(sHodnota));
				if (!m_Vystup(sNazov, dr["VystupParam"].ToString().Trim(), dr["HodnOK"].ToString(), bOpak, lst, a_tp, a_joVysledok))
					return false;
			}
			return true;
		}

		#endregion

		#region webservis

		/// <summary>
		/// Zavola webservis a_drWs: URL + Path, metoda z Druh, hlavicky z Header (riadky "Meno: hodnota"),
		/// telo z TemplateIN. Vstupy (VSTUP) su pred volanim lokalne hodnoty %%Nazov%%, vystupy
		/// (VYSTUP) sa vyberaju z odpovede cez XPath (JSON sa na to prevedie na XML s korenom root).
		/// False, ak sa ma scenar zastavit.
		/// </summary>
		private bool m_VolajWebServis(DataRow a_drWs, DataTable a_dtKap, LocalTableParameters a_tp, JObject a_joVysledok, StringBuilder a_sbLog)
		{
			long lIdWs = Convert.ToInt64(a_drWs["ID"], CultureInfo.InvariantCulture);
			bool bIgnoruj = m_Text(a_drWs, "IgnorujError").Trim().Equals("Y", StringComparison.OrdinalIgnoreCase);
			string sContentType = m_Text(a_drWs, "ContentType").Trim();

			DataRow[] drParametre = a_dtKap.Select("ID_KurierAPIWebServis = " + lIdWs.ToString(CultureInfo.InvariantCulture), "Poradie ASC, ID ASC");

			// vstupy
			foreach (DataRow dr in drParametre)
			{
				if (!dr["DruhParam"].ToString().Trim().Equals(LocalTableParameters.c_sVstup, StringComparison.OrdinalIgnoreCase)) continue;

				string sNazov = dr["Nazov"].ToString().Trim();
				a_tp[sNazov] = a_tp.m_HodnotaVstupu(sNazov, dr["HodnParam"].ToString(), dr["Definicia"].ToString(), dr["Code64"].ToString());
			}

			string sUrl = m_Url(a_tp.m_Dosad(m_Text(a_drWs, "URL").Trim(), Uri.EscapeDataString),
				a_tp.m_Dosad(m_Text(a_drWs, "Path").Trim(), Uri.EscapeDataString));

			Func<string, string> fnTelo = null;
			if (sContentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0)
				fnTelo = delegate(string s) { string sJ = JsonConvert.ToString(s ?? ""); return sJ.Substring(1, sJ.Length - 2); };
			string sTelo = a_tp.m_Dosad(m_Text(a_drWs, "TemplateIN"), fnTelo);
			string sMetoda = m_Metoda(m_Text(a_drWs, "Druh"), sTelo);

			int iStav;
			string sOdpoved;
			string sChybaSpojenia;
			m_Http(sMetoda, sUrl, a_tp.m_Dosad(m_Text(a_drWs, "Header")), sContentType, sTelo, a_sbLog,
				out iStav, out sOdpoved, out sChybaSpojenia);

			if (sChybaSpojenia != null)
			{
				if (bIgnoruj)
				{
					a_sbLog.AppendLine("   chyba sa ignoruje (IgnorujError)");
					return true;
				}
				m_Chyba(a_joVysledok, c_sChybaSpojenie, sMetoda + " " + sUrl + ": " + sChybaSpojenia);
				return false;
			}

			a_tp["HttpStatus"] = iStav.ToString(CultureInfo.InvariantCulture);
			XPathNavigator nav = m_Dokument(sOdpoved);

			// vystupy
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
					lst.Add(a_tp.m_Dosad(dr["HodnParam"].ToString()));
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

				a_sbLog.AppendLine("   " + sNazov + " = " + m_Skrat(string.Join(LocalTableParameters.c_sOpak, lst.ToArray())));
				if (!m_Vystup(sNazov, dr["VystupParam"].ToString().Trim(), dr["HodnOK"].ToString(), bOpak, lst, a_tp, a_joVysledok))
				{
					bDalej = false;
					break;
				}
			}

			if (iStav < 200 || iStav > 299)
			{
				if (bIgnoruj)
				{
					a_sbLog.AppendLine("   HTTP " + iStav.ToString(CultureInfo.InvariantCulture) + " sa ignoruje (IgnorujError)");
					return bDalej;
				}
				// chyba od poskytovatela ma prednost - ak ju vystupy nevybrali, ide kod HTTP
				if (string.IsNullOrEmpty((string)a_joVysledok[c_sErrorCode]))
					m_Chyba(a_joVysledok, c_sChybaHttp + iStav.ToString(CultureInfo.InvariantCulture), m_Skrat(sOdpoved ?? ""));
				return false;
			}
			return bDalej;
		}

		/// <summary>HTTP volanie. a_sChybaSpojenia je null, ak server odpovedal (aj chybovym stavom).</summary>
		private static void m_Http(string a_sMetoda, string a_sUrl, string a_sHlavicky, string a_sContentType, string a_sTelo,
			StringBuilder a_sbLog, out int a_iStav, out string a_sOdpoved, out string a_sChybaSpojenia)
		{
			a_iStav = 0;
			a_sOdpoved = "";
			a_sChybaSpojenia = null;

			a_sbLog.AppendLine(">> " + a_sMetoda + " " + a_sUrl);

			HttpWebRequest req = (HttpWebRequest)WebRequest.Create(a_sUrl);
			req.Method = a_sMetoda;
			req.Timeout = c_iTimeoutWs;
			req.ReadWriteTimeout = c_iTimeoutWs;
			req.ServicePoint.Expect100Continue = false;
			req.Proxy = null;

			foreach (string sRiadok in (a_sHlavicky ?? "").Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int iDvoj = sRiadok.IndexOf(':');
				if (iDvoj <= 0) continue;
				string sMeno = sRiadok.Substring(0, iDvoj).Trim();
				string sHodnota = sRiadok.Substring(iDvoj + 1).Trim();
				a_sbLog.AppendLine("   " + sMeno + ": " + sHodnota);

				if (sMeno.Equals("Accept", StringComparison.OrdinalIgnoreCase)) req.Accept = sHodnota;
				else if (sMeno.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) a_sContentType = sHodnota;
				else if (sMeno.Equals("User-Agent", StringComparison.OrdinalIgnoreCase)) req.UserAgent = sHodnota;
				else req.Headers[sMeno] = sHodnota;
			}

			try
			{
				if (!string.IsNullOrEmpty(a_sTelo) && a_sMetoda != "GET")
				{
					byte[] arrTelo = new UTF8Encoding(false).GetBytes(a_sTelo);
					req.ContentType = string.IsNullOrEmpty(a_sContentType) ? "text/plain; charset=utf-8" : a_sContentType;
					req.ContentLength = arrTelo.Length;
					a_sbLog.AppendLine("   Content-Type: " + req.ContentType);
					a_sbLog.AppendLine(a_sTelo);
					using (Stream st = req.GetRequestStream()) st.Write(arrTelo, 0, arrTelo.Length);
				}
				else if (a_sMetoda != "GET")
				{
					// prazdne telo s Content-Length: 0, inak server odmietne POST bez dlzky (411)
					req.ContentLength = 0;
					using (req.GetRequestStream()) { }
				}

				using (HttpWebResponse resp = (HttpWebResponse)req.GetResponse())
				{
					a_iStav = (int)resp.StatusCode;
					a_sOdpoved = m_Citaj(resp);
				}
			}
			catch (WebException ex)
			{
				HttpWebResponse resp = ex.Response as HttpWebResponse;
				if (resp == null)
				{
					a_sChybaSpojenia = ex.Message;
					a_sbLog.AppendLine("!! " + ex.Status + ": " + ex.Message);
					return;
				}
				using (resp)
				{
					a_iStav = (int)resp.StatusCode;
					a_sOdpoved = m_Citaj(resp);
				}
			}

			a_sbLog.AppendLine("<< HTTP " + a_iStav.ToString(CultureInfo.InvariantCulture));
			a_sbLog.AppendLine(a_sOdpoved);
		}

		private static string m_Citaj(HttpWebResponse a_resp)
		{
			using (Stream st = a_resp.GetResponseStream())
			using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
				return sr.ReadToEnd();
		}

		private static string m_Url(string a_sUrl, string a_sPath)
		{
			if (a_sPath.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || a_sPath.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
				return a_sPath;
			if (a_sPath.Length == 0) return a_sUrl;
			return a_sUrl.TrimEnd('/') + (a_sPath.StartsWith("/", StringComparison.Ordinal) ? "" : "/") + a_sPath;
		}

		/// <summary>Druh je HTTP metoda; ina hodnota znamena POST s telom a GET bez neho.</summary>
		private static string m_Metoda(string a_sDruh, string a_sTelo)
		{
			string s = (a_sDruh ?? "").Trim().ToUpperInvariant();
			switch (s)
			{
				case "GET":
				case "POST":
				case "PUT":
				case "DELETE":
				case "PATCH":
					return s;
			}
			return string.IsNullOrEmpty(a_sTelo) ? "GET" : "POST";
		}

		/// <summary>
		/// Odpoved ako XML bez mennych priestorov (XPath bez prefixov); JSON sa prevedie na XML
		/// s korenom root (pole na najvyssej urovni ako root/item). Iny text - null.
		/// </summary>
		private static XPathNavigator m_Dokument(string a_sOdpoved)
		{
			string s = (a_sOdpoved ?? "").Trim();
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

		/// <summary>Hodnoty, ktore vrati XPath: texty uzlov, alebo jedna hodnota vyrazu (count(), string()...).</summary>
		private static IEnumerable<string> m_XPath(XPathNavigator a_nav, string a_sXPath)
		{
			object o = a_nav.Evaluate(a_sXPath);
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

		#region vystupy a chyby

		/// <summary>
		/// Zapise vystup: lokalna hodnota a_sNazov (opakovane spojene ####) a vo vysledku a_sVystupParam
		/// (pole pri Opak). HodnOK - hodnoty oddelene ';', jedna z nich musi sediet, inak chyba.
		/// </summary>
		private static bool m_Vystup(string a_sNazov, string a_sVystupParam, string a_sHodnOK, bool a_bOpak, List<string> a_lst,
			LocalTableParameters a_tp, JObject a_joVysledok)
		{
			a_tp[a_sNazov] = string.Join(LocalTableParameters.c_sOpak, a_lst.ToArray());

			if (a_sVystupParam.Length > 0)
			{
				if (a_bOpak) a_joVysledok[a_sVystupParam] = new JArray(a_lst.ToArray());
				else a_joVysledok[a_sVystupParam] = a_lst.Count > 0 ? a_lst[0] : "";
			}

			string sOk = (a_sHodnOK ?? "").Trim();
			if (sOk.Length == 0) return true;

			string sPrva = a_lst.Count > 0 ? a_lst[0] : "";
			foreach (string s in sOk.Split(';'))
			{
				if (string.Equals(s.Trim(), sPrva.Trim(), StringComparison.OrdinalIgnoreCase)) return true;
			}

			if (string.IsNullOrEmpty((string)a_joVysledok[c_sErrorCode]))
				m_Chyba(a_joVysledok, c_sChybaHodnota, a_sNazov + " = '" + sPrva + "', ocakava sa " + sOk + ".");
			return false;
		}

		private static void m_Chyba(JObject a_joVysledok, string a_sKod, string a_sSprava)
		{
			a_joVysledok[c_sErrorCode] = a_sKod;
			a_joVysledok[c_sErrorMsg] = a_sSprava ?? "";
		}

		private static string m_Skrat(string a_s)
		{
			if (a_s == null) return "";
			return a_s.Length <= 2000 ? a_s : a_s.Substring(0, 2000) + "...";
		}

		#endregion

		#region log

		/// <summary>
		/// Log volania: adresar a_sLogCesta, inak CestaLog scenara, inak %TEMP%\CALLAZA_KurierApi;
		/// subor {ObjType}_{AbsEntry}_{DocNum}.{Kurier}.txt, bez cisla dokladu {AbsEntry}.{Kurier}.txt.
		/// </summary>
		private static void m_ZapisLog(string a_sText, string a_sLogCesta, string a_sCestaScenara, string a_sKurier,
			string a_sObjType, int a_iAbsEntry, string a_sDocNum)
		{
			try
			{
				string sAdr = (a_sLogCesta ?? "").Trim();
				if (sAdr.Length == 0) sAdr = (a_sCestaScenara ?? "").Trim();
				if (sAdr.Length == 0) sAdr = Path.Combine(Path.GetTempPath(), "CALLAZA_KurierApi");
				Directory.CreateDirectory(sAdr);

				string sKurier = string.IsNullOrEmpty(a_sKurier) ? "KurierApi" : a_sKurier;
				string sEntry = a_iAbsEntry.ToString(CultureInfo.InvariantCulture);
				string sDoc = (a_sDocNum ?? "").Trim();
				string sObj = (a_sObjType ?? "").Trim();
				string sMeno = sDoc.Length > 0
					? (sObj.Length > 0 ? sObj + "_" : "") + sEntry + "_" + sDoc + "." + sKurier + ".txt"
					: sEntry + "." + sKurier + ".txt";

				File.AppendAllText(Path.Combine(sAdr, sMeno), a_sText + Environment.NewLine, new UTF8Encoding(false));
			}
			catch (Exception)
			{
				// log nesmie zastavit scenar
			}
		}

		#endregion

		#region pomocne

		/// <summary>
		/// Obsah suboru: code64 "e" - bajty suboru v base64, "d" - subor nesie base64 a vrati sa
		/// dekodovany text, inak text suboru (UTF-8).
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

		private static string m_Text(DataRow a_dr, string a_sStlpec)
		{
			if (!a_dr.Table.Columns.Contains(a_sStlpec)) return "";
			object o = a_dr[a_sStlpec];
			return o == null || o == DBNull.Value ? "" : Convert.ToString(o, CultureInfo.InvariantCulture);
		}

		private static long m_Cislo(DataRow a_dr, string a_sStlpec)
		{
			string s = m_Text(a_dr, a_sStlpec).Trim();
			long l;
			return long.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l) ? l : 0;
		}

		#endregion
	}
}
