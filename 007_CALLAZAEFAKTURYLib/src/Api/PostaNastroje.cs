using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
	/// <summary>
	/// Pomocne funkcie pre POSTu: stiahnutie odpovede z API, citanie XML dokladov a dotazy
	/// do databazy firmy (MSSQL aj HANA).
	/// </summary>
	internal static class PostaNastroje
	{
		// -------------------------------------------------------------------------------------
		// Stiahnutie odpovede z API. Vysledok sa zapise do a_aOut, neprazdna navratova hodnota
		// je text chyby.
		//   a_aOut[0] = textova odpoved
		//   a_aOut[1] = Content-Type
		//   a_aOut[2] = nazov suboru z hlavicky Content-Disposition (moze byt prazdny)
		// -------------------------------------------------------------------------------------
		public static string m_Stiahni(string a_sUrl, string a_sKluc, string[] a_aOut)
		{
			return m_Stiahni(a_sUrl, "X-API-KEY", a_sKluc, a_aOut);
		}

		// To iste s vlastnou hlavickou (napr. Authorization: Bearer ...); prazdna hodnota sa neposiela.
		public static string m_Stiahni(string a_sUrl, string a_sHlavicka, string a_sKluc, string[] a_aOut)
		{
			// Defaults are set before the request so every exit path leaves all three slots
			// filled; a_aOut needs at least three elements.
			a_aOut[0] = ""; a_aOut[1] = "(ziadny)"; a_aOut[2] = "";

			try
			{
				HttpWebRequest oReq = (HttpWebRequest)HttpWebRequest.Create(a_sUrl);
				oReq.Method           = "GET";
				oReq.Accept           = "*/*";
				if (!string.IsNullOrEmpty(a_sKluc))
					oReq.Headers.Add(a_sHlavicka, a_sKluc);
				// Proxy is cleared so the request goes directly to the host.
				oReq.Proxy            = null;
				oReq.KeepAlive        = false;
				oReq.ProtocolVersion  = HttpVersion.Version11;
				oReq.Timeout          = 60000;
				oReq.ReadWriteTimeout = 60000;

				using (HttpWebResponse oResp = (HttpWebResponse)oReq.GetResponse())
				{
					if (!string.IsNullOrEmpty(oResp.ContentType))
						a_aOut[1] = oResp.ContentType;

					string sCD = oResp.Headers["Content-Disposition"];
					if (!string.IsNullOrEmpty(sCD))
					{
						int iPoz = sCD.IndexOf("filename=", StringComparison.OrdinalIgnoreCase);
						if (iPoz >= 0)
						{
							// "filename=" is 9 characters, so the name starts right after the
							// equals sign; a following parameter after ';' is cut off and
							// surrounding quotes are dropped.
							string sMeno = sCD.Substring(iPoz + 9).Trim();
							int iStrih = sMeno.IndexOf(';');
							if (iStrih > 0) sMeno = sMeno.Substring(0, iStrih);
							sMeno = sMeno.Trim().Trim('"');
							// A name starting with '*' is skipped, which leaves a_aOut[2] empty
							// for a filename* parameter; with "filename*=UTF-8''a.pdf" the search
							// for "filename=" lands inside "filename*=" only if written that way,
							// otherwise it finds the plain parameter.
							if (!sMeno.StartsWith("*", StringComparison.Ordinal)) a_aOut[2] = sMeno;
						}
					}

					// The body is always decoded as UTF-8, whatever charset the Content-Type
					// names.
					using (StreamReader oR = new StreamReader(oResp.GetResponseStream(), Encoding.UTF8))
						a_aOut[0] = oR.ReadToEnd();
				}

				return "";
			}
			catch (WebException oEx)
			{
				// On a WebException the return value is non-empty, so callers can tell failure
				// from success by length alone; a_aOut keeps the defaults set at the start.
				string sT = oEx.Status.ToString();
				string sViac = "";
				if (oEx.Response != null)
				{
					// Reading the error body is best effort; any failure there still returns the
					// status text and URL.
					try
					{
						HttpWebResponse oChyba = (HttpWebResponse)oEx.Response;
						sT += " | HTTP " + ((int)oChyba.StatusCode).ToString() + " " + oChyba.StatusDescription;
						using (StreamReader oR = new StreamReader(oChyba.GetResponseStream(), Encoding.UTF8))
							sViac = oR.ReadToEnd();
					}
					catch { }
				}
				return sT + Environment.NewLine + "      URL: " + a_sUrl + (string.IsNullOrEmpty(sViac) ? "" : Environment.NewLine + "      " + sViac);
			}
		}

		// -------------------------------------------------------------------------------------
		// Nazov suboru bez znakov, ktore system odmietne.
		// -------------------------------------------------------------------------------------
		public static string m_BezpecneMeno(string a_sMeno)
		{
			if (string.IsNullOrEmpty(a_sMeno)) return "";
			char[] aZle = Path.GetInvalidFileNameChars();
			StringBuilder oVyst = new StringBuilder();
			for (int i = 0; i < a_sMeno.Length; i++)
				oVyst.Append(Array.IndexOf<char>(aZle, a_sMeno[i]) >= 0 ? '_' : a_sMeno[i]);
			return oVyst.ToString().Trim();
		}

		public static bool m_JeDoklad(string a_sMenoPrvku)
		{
			// Case-insensitive local-name match, so namespace prefixes on the root do not matter.
			return a_sMenoPrvku.Equals("Invoice", StringComparison.OrdinalIgnoreCase)
			    || a_sMenoPrvku.Equals("CreditNote", StringComparison.OrdinalIgnoreCase)
			    || a_sMenoPrvku.Equals("ApplicationResponse", StringComparison.OrdinalIgnoreCase);
		}

		// -------------------------------------------------------------------------------------
		// Hodnota z XML dokladu podla volieb tvaru "Elem/SubElem|alt|...". Elementy sa hladaju
		// v kazdom mennom priestore (local-name), predpona "ns:" sa ignoruje.
		// -------------------------------------------------------------------------------------
		public static string m_HodnotaZXml(string a_sXml, string a_sVolby)
		{
			if (string.IsNullOrEmpty(a_sXml) || string.IsNullOrEmpty(a_sVolby)) return "";
			try
			{
				XmlDocument oXml = new XmlDocument(); oXml.PreserveWhitespace = false;
				oXml.LoadXml(a_sXml);
				XmlNode oDok = m_NajdiDoklad(oXml);
				return oDok == null ? "" : m_PrvaHodnota(oDok, a_sVolby);
			}
			catch { return ""; }
		}

		// Korenovy element dokladu, inak prvy element, ktory je dokladom.
		private static XmlNode m_NajdiDoklad(XmlDocument a_oXml)
		{
			XmlNode uzlDok = a_oXml.DocumentElement;
			// When the root is not a document (for example an envelope), the first document
			// element in document order wins.
			if (uzlDok != null && !m_JeDoklad(uzlDok.LocalName))
			{
				uzlDok = null;
				foreach (XmlNode uzl in a_oXml.GetElementsByTagName("*"))
					if (m_JeDoklad(uzl.LocalName)) { uzlDok = uzl; break; }
			}
			return uzlDok;
		}

		// Prva neprazdna hodnota z volieb; posledny element cesty nesmie mat podelementy.
		private static string m_PrvaHodnota(XmlNode a_uzlDok, string a_sVolby)
		{
			string sHodn = "";
			foreach (string sVolba in a_sVolby.Split('|'))
			{
				// Each alternative is tried in order; the first one yielding non-empty text ends
				// the search, so "A|B" returns B only when A is missing or blank.
				string[] aCesta = sVolba.Trim().Split('/');
				XmlNode uzlAkt = a_uzlDok;
				for (int i = 0; i < aCesta.Length && uzlAkt != null; i++)
				{
					string sCast = aCesta[i].Trim();
					int iDvoj = sCast.IndexOf(':');
					// Only a prefix before the first colon at a position above zero is dropped;
					// "cbc:ID" matches local name "ID".
					string sMeno = iDvoj > 0 ? sCast.Substring(iDvoj + 1) : sCast;
					bool bPosledny = i == aCesta.Length - 1;
					XmlNode uzlNajdeny = null;
					// Each step searches all descendants, not just direct children, so a path step
					// may skip levels and matches the first hit in document order.
					foreach (XmlNode uzl in uzlAkt.SelectNodes(".//*"))
					{
						if (!uzl.LocalName.Equals(sMeno, StringComparison.OrdinalIgnoreCase)) continue;
						if (bPosledny)
						{
							bool bPodprvky = false;
							foreach (XmlNode uzlDieta in uzl.ChildNodes)
								if (uzlDieta is XmlElement) { bPodprvky = true; break; }
							// The last step skips elements that have child elements, so it lands
							// on a leaf holding text rather than a container with the same name.
							if (bPodprvky) continue;
						}
						uzlNajdeny = uzl;
						break;
					}
					uzlAkt = uzlNajdeny;
					// sHodn is only overwritten when the last step is reached; an earlier empty
					// result keeps it "" for the next alternative.
					if (bPosledny && uzlAkt != null) sHodn = (uzlAkt.InnerText ?? "").Trim();
				}
				if (sHodn.Length > 0) break;
			}
			return sHodn;
		}

		// -------------------------------------------------------------------------------------
		// Odoslatel z XML: RegistrationName dodavatela a CompanyID pod PartyTaxScheme.
		// -------------------------------------------------------------------------------------
		public static void m_OdosielatelZXml(string a_sXml, string[] a_aOut)
		{
			a_aOut[0] = ""; a_aOut[1] = "";
			if (string.IsNullOrEmpty(a_sXml)) return;
			try
			{
				XmlDocument oXml = new XmlDocument(); oXml.PreserveWhitespace = false;
				oXml.LoadXml(a_sXml);
				foreach (XmlNode uzl in oXml.GetElementsByTagName("*"))
				{
					// The first RegistrationName anywhere in the document is taken, whichever
					// party it belongs to.
					if (a_aOut[0].Length == 0 && uzl.LocalName.Equals("RegistrationName", StringComparison.OrdinalIgnoreCase))
						a_aOut[0] = (uzl.InnerText ?? "").Trim();
					// CompanyID counts only directly under PartyTaxScheme, so IDs under other
					// schemes are ignored.
					if (a_aOut[1].Length == 0 && uzl.LocalName.Equals("CompanyID", StringComparison.OrdinalIgnoreCase)
						&& uzl.ParentNode != null && uzl.ParentNode.LocalName.Equals("PartyTaxScheme", StringComparison.OrdinalIgnoreCase))
						a_aOut[1] = (uzl.InnerText ?? "").Trim();
					if (a_aOut[0].Length > 0 && a_aOut[1].Length > 0) break;
				}
			}
			catch { /* odpoved mimo XML (HTML/text) ostava bez odosielatela */ }
		}

		// -------------------------------------------------------------------------------------
		// Potvrdenie (ApplicationResponse) z odpovede servera. Poradie aOut je pevne:
		//   [0] ID, [1] ID odkazovaneho dokladu, [2] kod odpovede, [3] popis, [4] datum vydania,
		//   [5] EndpointID odosielatela (schemeID:hodnota).
		// -------------------------------------------------------------------------------------
		public static void m_PotvrdenieZXml(string a_sXml, string[] a_aOut)
		{
			// Every slot is cleared so a missing element reads as "", and a_aOut must hold at
			// least six elements.
			for (int i = 0; i < a_aOut.Length; i++) a_aOut[i] = "";
			if (string.IsNullOrEmpty(a_sXml)) return;

			try
			{
				XmlDocument oXml = new XmlDocument(); oXml.PreserveWhitespace = false;
				oXml.LoadXml(a_sXml);

				XmlNode uzlPotvr = null;
				foreach (XmlNode uzl in oXml.GetElementsByTagName("*"))
					if (uzl.LocalName.Equals("ApplicationResponse", StringComparison.OrdinalIgnoreCase)) { uzlPotvr = uzl; break; }
				if (uzlPotvr == null) return;

				// priame deti ApplicationResponse: cislo a datum potvrdenia, posielajuci blok
				foreach (XmlNode uzlDieta in uzlPotvr.ChildNodes)
				{
					// Only direct children are checked here, so the ID and IssueDate of nested
					// references do not override the response's own values.
					if (!(uzlDieta is XmlElement)) continue;
					if (a_aOut[0].Length == 0 && uzlDieta.LocalName.Equals("ID", StringComparison.OrdinalIgnoreCase))
						a_aOut[0] = (uzlDieta.InnerText ?? "").Trim();
					if (a_aOut[4].Length == 0 && uzlDieta.LocalName.Equals("IssueDate", StringComparison.OrdinalIgnoreCase))
						a_aOut[4] = (uzlDieta.InnerText ?? "").Trim();
					if (a_aOut[5].Length == 0 && uzlDieta.LocalName.Equals("SenderParty", StringComparison.OrdinalIgnoreCase))
						foreach (XmlNode uzl in uzlDieta.SelectNodes(".//*"))
							if (uzl.LocalName.Equals("EndpointID", StringComparison.OrdinalIgnoreCase))
							{
								string sSh = "";
								if (uzl.Attributes != null && uzl.Attributes["schemeID"] != null) sSh = uzl.Attributes["schemeID"].Value;
								// With schemeID "0245" and text "123" the result is "0245:123";
								// without the attribute only the text is kept. The break stops at
								// the first EndpointID.
								a_aOut[5] = (string.IsNullOrEmpty(sSh) ? "" : sSh + ":") + (uzl.InnerText ?? "").Trim(); break;
							}
				}

				StringBuilder oPop = new StringBuilder();
				foreach (XmlNode uzl in uzlPotvr.SelectNodes(".//*"))
				{
					if (a_aOut[2].Length == 0 && uzl.LocalName.Equals("ResponseCode", StringComparison.OrdinalIgnoreCase))
						a_aOut[2] = (uzl.InnerText ?? "").Trim();
					if (a_aOut[1].Length == 0 && uzl.LocalName.Equals("DocumentReference", StringComparison.OrdinalIgnoreCase))
						foreach (XmlNode uzlDieta in uzl.ChildNodes)
							if (uzlDieta.LocalName.Equals("ID", StringComparison.OrdinalIgnoreCase)) { a_aOut[1] = (uzlDieta.InnerText ?? "").Trim(); break; }
					if (uzl.LocalName.Equals("Description", StringComparison.OrdinalIgnoreCase))
					{
						string sDesc = (uzl.InnerText ?? "").Trim();
						// A description already contained in the joined text (case-insensitive) is
						// skipped, so repeated texts at different levels appear once.
						if (sDesc.Length > 0 && oPop.ToString().IndexOf(sDesc, StringComparison.OrdinalIgnoreCase) < 0)
							oPop.Append(oPop.Length > 0 ? " | " : "").Append(sDesc);
					}
				}
				a_aOut[3] = oPop.ToString();
			}
			catch { /* odpoved mimo XML */ }
		}

		// -------------------------------------------------------------------------------------
		// Ulozi binarne prilohy (EmbeddedDocumentBinaryObject) z XML do adresara a_sKamDir. Nazov
		// suboru je zakladne meno + atribut filename (alebo "prilohaN.bin"). Vrati popis
		// ulozenych suborov; aiOut[0] = celkovo kB.
		// -------------------------------------------------------------------------------------
		// a_lstMena/a_lstOk su volitelne: ak su dodane, doplnia sa do nich nazvy vsetkych priloh
		// (aj tych, ktore sa nepodarilo ulozit, s false).
		public static string m_UlozPrilohy(string a_sXml, string a_sKamDir, string a_sZakladMena, int[] a_aiOut)
		{
			return m_UlozPrilohy(a_sXml, a_sKamDir, a_sZakladMena, a_aiOut, null, null);
		}

		public static string m_UlozPrilohy(string a_sXml, string a_sKamDir, string a_sZakladMena, int[] a_aiOut,
			IList<string> a_lstMena, IList<bool> a_lstOk)
		{
			// The total is reset first, so a_aiOut[0] is 0 whenever the XML is empty, unreadable
			// or has no attachments.
			a_aiOut[0] = 0;
			if (string.IsNullOrEmpty(a_sXml) || string.IsNullOrEmpty(a_sKamDir)) return "";

			StringBuilder oPopis = new StringBuilder();
			int iUlozene = 0;
			try
			{
				XmlDocument oXml = new XmlDocument(); oXml.PreserveWhitespace = false;
				oXml.LoadXml(a_sXml);
				// The target directory is created only after the XML loads.
				if (!Directory.Exists(a_sKamDir)) Directory.CreateDirectory(a_sKamDir);

				foreach (XmlNode uzl in oXml.GetElementsByTagName("*"))
				{
					if (!uzl.LocalName.Equals("EmbeddedDocumentBinaryObject", StringComparison.OrdinalIgnoreCase)) continue;
					string sB64 = (uzl.InnerText ?? "").Trim();
					if (sB64.Length == 0) continue;

					string sMeno = "";
					if (uzl.Attributes != null && uzl.Attributes["filename"] != null) sMeno = uzl.Attributes["filename"].Value;
					// Unnamed attachments are numbered by the count saved so far, so a failed save
					// before them reuses the same number.
					if (string.IsNullOrEmpty(sMeno)) sMeno = "priloha" + (iUlozene + 1).ToString() + ".bin";

					// m_VolneMeno is applied before writing, so an existing file is never
					// overwritten.
					string sCesta = m_VolneMeno(Path.Combine(a_sKamDir, a_sZakladMena + "_" + m_BezpecneMeno(sMeno)));
					try
					{
						byte[] aB = Convert.FromBase64String(sB64);
						File.WriteAllBytes(sCesta, aB);
						iUlozene++;
						// Integer division truncates each file separately: two 1500-byte files add
						// 1 + 1 = 2 kB, and a file under 1024 bytes adds 0.
						a_aiOut[0] += aB.Length / 1024;
						oPopis.Append(oPopis.Length > 0 ? "; " : "").Append(Path.GetFileName(sCesta)).Append(" (").Append(aB.Length / 1024).Append(" kB)");
						if (a_lstMena != null) a_lstMena.Add(Path.GetFileName(sCesta));
						if (a_lstOk != null) a_lstOk.Add(true);
					}
					catch (Exception oE)
					{
						// A bad Base64 value or write failure is recorded in the description and
						// the loop continues with the next attachment.
						oPopis.Append(oPopis.Length > 0 ? "; " : "").Append(sMeno).Append(" - CHYBA: ").Append(oE.Message);
						// On failure the raw attribute name is listed, not the sanitized path.
						if (a_lstMena != null) a_lstMena.Add(sMeno);
						if (a_lstOk != null) a_lstOk.Add(false);
					}
				}
			}
			catch { /* XML sa neda nacitat, prilohy sa preskocia */ }

			return oPopis.ToString();
		}

		// Neprepise existujuci subor, k nazvu pripoji cislo v zatvorkach (" (1)", " (2)"...),
		// po 999 pokusoch casovu peciatku.
		public static string m_VolneMeno(string a_sPlnaCesta)
		{
			// An empty path or one not yet taken is returned unchanged.
			if (string.IsNullOrEmpty(a_sPlnaCesta) || !File.Exists(a_sPlnaCesta)) return a_sPlnaCesta;
			string sAdr = Path.GetDirectoryName(a_sPlnaCesta) ?? "";
			string sZak = Path.GetFileNameWithoutExtension(a_sPlnaCesta);
			string sExt = Path.GetExtension(a_sPlnaCesta);
			for (int i = 1; i <= 999; i++)
			{
				// For "C:\x\a.pdf" already present this tries "a (1).pdf", then "a (2).pdf", up to
				// "a (999).pdf".
				string s = Path.Combine(sAdr, sZak + " (" + i.ToString(CultureInfo.InvariantCulture) + ")" + sExt);
				if (!File.Exists(s)) return s;
			}
			// After 999 taken names the timestamp to milliseconds is used without checking that it
			// is free.
			return Path.Combine(sAdr, sZak + "_" + DateTime.Now.ToString("yyyyMMddHHmmssfff", CultureInfo.InvariantCulture) + sExt);
		}

		// -------------------------------------------------------------------------------------
		// Najde odoslany doklad podla cisla dokladu (U_CALLAZA_DOCNUM):
		// aOut[0] = objektovy typ, aOut[1] = DocEntry (vyplnia sa iba ak pre to cislo existuje prave
		// jedno odoslanie, inak prazdne), aOut[2] = pocet, aOut[3] = zoznam kandidatov.
		// -------------------------------------------------------------------------------------
		public static void m_NajdiOdoslany(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb,
			string a_sCisloDokl, string[] a_aOut)
		{
			for (int i = 0; i < a_aOut.Length; i++) a_aOut[i] = "";
			a_aOut[2] = "0";

			int iDok;
			// A non-numeric, zero or negative number returns at once with count "0" and empty
			// fields.
			if (!int.TryParse((a_sCisloDokl ?? "").Trim(), out iDok) || iDok <= 0) return;

			int iPoc = 0;
			string sTyp = "", sEnt = "";
			StringBuilder oZoznam = new StringBuilder();

			using (IDbCommand oCmd = a_con.CreateCommand())
			{
				Dictionary<string, string> dicProm = new Dictionary<string, string>();
				dicProm["FirmaDB"] = m_Prefix(a_sql, a_sCompanyDb);
				dicProm["DocNum"]  = iDok.ToString(CultureInfo.InvariantCulture);
				oCmd.CommandText = a_sql.m_GetSelect("SelectOdoslanyPodlaCisla", dicProm);
				oCmd.CommandTimeout = 30;

				using (IDataReader oRd = oCmd.ExecuteReader())
				{
					while (oRd.Read())
					{
						string sTypK = m_S(oRd, "U_CALLAZA_OBJTYP");
						string sEntK = m_S(oRd, "U_CALLAZA_DOCENT");
						// A numeric DocEntry such as "12.0" is normalized to "12"; a non-numeric
						// value is kept as read.
						double dEnt; if (double.TryParse(sEntK, NumberStyles.Any, CultureInfo.InvariantCulture, out dEnt)) sEntK = ((int)dEnt).ToString();

						if (iPoc == 0) { sTyp = sTypK; sEnt = sEntK; }
						oZoznam.Append(oZoznam.Length > 0 ? ", " : "").Append(sTypK).Append("/").Append(sEntK)
							.Append(" (").Append(m_S(oRd, "U_CALLAZA_EPOST")).Append(", riadok ").Append(m_S(oRd, "Code")).Append(")");
						iPoc++;
					}
				}
			}

			a_aOut[2] = iPoc.ToString();
			a_aOut[3] = oZoznam.ToString();
			// Type and DocEntry are filled only for exactly one match, so an ambiguous number
			// never picks a record even though the first row was remembered.
			if (iPoc == 1) { a_aOut[0] = sTyp; a_aOut[1] = sEnt; }
		}

		// -------------------------------------------------------------------------------------
		// Text chyby zo spolocnej databazy podla kuriera, operacie, stavu a kodu:
		// aOut[0] = stav, aOut[1] = typ zaznamu, aOut[2], aOut[3] = texty s doplnenymi %KOD% /
		// %MSG% / %STAV%, skratene na 254 znakov. Nenajdeny zaznam alebo chyba DB = prazdne texty.
		// -------------------------------------------------------------------------------------
		public static void m_Chybnik(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCommonDb,
			string a_sKurier, string a_sOperacia, string a_sStav, string a_sKod, string a_sMsg, string[] a_aOut)
		{
			for (int i = 0; i < a_aOut.Length; i++) a_aOut[i] = "";

			try
			{
				using (IDbCommand oCmd = a_con.CreateCommand())
				{
					Dictionary<string, string> dicProm = new Dictionary<string, string>();
					dicProm["CommonDB"]  = m_Prefix(a_sql, a_sCommonDb);
					// Every text value is quote-doubled via m_Q before it enters the SQL template.
					dicProm["Kurier"]    = m_Q(a_sKurier);
					dicProm["Operacia"]  = m_Q(a_sOperacia);
					dicProm["Stav"]      = m_Q(a_sStav);
					dicProm["Kod"]       = m_Q(a_sKod);
					oCmd.CommandText = a_sql.m_GetSelect("SelectChybnik", dicProm);
					oCmd.CommandTimeout = 30;

					using (IDataReader oRd = oCmd.ExecuteReader())
					{
						if (oRd.Read())
						{
							a_aOut[0] = m_S(oRd, "EFM_Status");
							a_aOut[1] = m_S(oRd, "EFM_LogType");
							a_aOut[2] = m_S(oRd, "TextECM3");
							a_aOut[3] = m_S(oRd, "TextECM2");
						}
					}
				}
			}
			catch { /* pri chybe ostanu texty prazdne */ }

			// Placeholders are filled only in the two text slots and only after the query, so they
			// are replaced even when the lookup failed only partly; empty texts stay empty.
			for (int i = 2; i <= 3; i++)
			{
				if (a_aOut[i].Length == 0) continue;
				a_aOut[i] = a_aOut[i].Replace("%KOD%", a_sKod ?? "").Replace("%MSG%", a_sMsg ?? "").Replace("%STAV%", a_sStav ?? "");
				// Texts are cut to 254 characters after substitution, so a long %MSG% value may be
				// truncated.
				if (a_aOut[i].Length > 254) a_aOut[i] = a_aOut[i].Substring(0, 254);
			}
		}

		/// <summary>
		/// Doubles single quotes for SQL string literals; null becomes "".
		/// </summary>
		public static string m_Q(string a_s) { return (a_s ?? "").Replace("'", "''"); }

		// Prefix databazy: MSSQL [db].dbo., HANA "db".
		private static string m_Prefix(SqlSourceProvider a_sql, string a_sDb)
		{
			if (string.IsNullOrEmpty(a_sDb)) return "";
			if (a_sql.p_Platform != DbPlatform.Hana) return "[" + a_sDb + "].dbo.";
			return "\"" + a_sDb + "\".";
		}

		public static string m_S(IDataReader a_rd, string a_sMeno)
		{
			try
			{
				int iPoz = a_rd.GetOrdinal(a_sMeno);
				// Missing column, DBNull or a read error all give "", so callers cannot tell them
				// apart.
				return a_rd.IsDBNull(iPoz) ? "" : Convert.ToString(a_rd.GetValue(iPoz)).Trim();
			}
			catch { return ""; }
		}

		public static string m_Prvok(IList<string> a_lst, int a_i)
		{
			// A negative index is not checked here and reaches the list indexer.
			return (a_lst != null && a_i < a_lst.Count && a_lst[a_i] != null) ? a_lst[a_i] : "";
		}
		// -------------------------------------------------------------------------------------
		// Nazov suboru z masky s castami {cesta_k_elementu(|alternativa...)}, cesty ako
		// v m_HodnotaZXml. Pre ApplicationResponse sa pouzije a_sMaskaOdpoved, inak
		// a_sMaskaDoklad. Z hodnoty sa berie cast po prvu medzeru, ciarku alebo bodku (skratena
		// na a_iMaxDielu). Prazdne oddelovace sa zlucia; ak nema hodnotu ziadna cast, vrati "".
		// -------------------------------------------------------------------------------------
		public static string m_MenoZMasky(string a_sXml, string a_sMaskaDoklad, string a_sMaskaOdpoved, int a_iMaxDielu)
		{
			if (string.IsNullOrEmpty(a_sXml)) return "";
			try
			{
				XmlDocument oXml = new XmlDocument(); oXml.PreserveWhitespace = false;
				oXml.LoadXml(a_sXml);
				XmlNode uzlDok = m_NajdiDoklad(oXml);
				if (uzlDok == null) return "";

				string sMaska = uzlDok.LocalName.Equals("ApplicationResponse", StringComparison.OrdinalIgnoreCase) ? a_sMaskaOdpoved : a_sMaskaDoklad;
				if (string.IsNullOrEmpty(sMaska)) return "";

				string sVyst = sMaska;
				int iPouzite = 0;
				foreach (Match oM in Regex.Matches(sMaska, @"\{([^}]+)\}"))
				{
					string c_pPrvok = m_PrvaHodnota(uzlDok, oM.Groups[1].Value);
					// do nazvu suboru patri iba prva cast hodnoty
					int iMedz = c_pPrvok.IndexOfAny(new char[] { ' ', ',', '.' });
					// A value whose first character is a separator, or which has none, is not cut
					// nor shortened to a_iMaxDielu.
					if (iMedz > 0)
					{
						c_pPrvok = c_pPrvok.Substring(0, iMedz);
						if (a_iMaxDielu > 0 && c_pPrvok.Length > a_iMaxDielu) c_pPrvok = c_pPrvok.Substring(0, a_iMaxDielu);
					}
					// Trailing punctuation is trimmed so it cannot collide with the mask's
					// separators.
					c_pPrvok = c_pPrvok.TrimEnd('.', ',', '-', '_', ' ');
					if (c_pPrvok.Length > 0) iPouzite++;
					// Replace swaps every occurrence of the same placeholder, including later
					// repeats in the mask.
					sVyst = sVyst.Replace(oM.Value, c_pPrvok);
				}
				// When no placeholder produced a value the whole name is "", even if the mask has
				// literal text.
				if (iPouzite == 0) return "";

				// uhladi separatory (_), ktorym chybal obsah
				while (sVyst.IndexOf("__") >= 0) sVyst = sVyst.Replace("__", "_");
				// An underscore left before the extension is removed, and leading or trailing
				// underscores and spaces are trimmed.
				sVyst = sVyst.Replace("_.", ".").Trim('_', ' ');
				return sVyst;
			}
			catch { return ""; }
		}
	}
	/// <summary>
	/// Kluc dokladu v prehlade: objektovy typ a DocEntry, pripadne Code riadku.
	/// </summary>
	public class PrehladKluc
	{
		public PrehladKluc(string a_sObjTyp, int a_iDocEntry)
			: this(a_sObjTyp, a_iDocEntry, "") { }

		public PrehladKluc(string a_sObjTyp, int a_iDocEntry, string a_sCode)
		{
			// Null type or code is stored as "", so m_KdeDetail can test Code length without a
			// null check.
			p_ObjTyp   = a_sObjTyp ?? "";
			p_DocEntry = a_iDocEntry;
			p_Code     = a_sCode ?? "";
		}

		public string p_ObjTyp   { get; set; }
		public int    p_DocEntry { get; set; }
		// Code riadku: ak DocEntry nie je kladny a Code je zadany, riadok sa hlada podla neho.
		public string p_Code     { get; set; }
	}

#if PREHLAD_STARY // older copies of PrehladSprav (Api/PrehladSprav.cs) and OrganizaciaPostara (Api/OrganizationLoggedUser.cs)
	/// <summary>
	/// Filtre a SQL dotazy pre prehlad odoslanych/prijatych dokladov, ich behov a priloh.
	/// </summary>
	public class PrehladSprav
	{
		private readonly SqlSourceProvider _sql;
		private readonly string _sCompanyDb;
		private readonly DbPlatform _platform;

		public PrehladSprav(SqlSourceProvider a_sql, string a_sCompanyDb, DbPlatform a_platform)
		{
			if (a_sql == null) throw new ArgumentNullException("a_sql");
			_sql       = a_sql;
			_sCompanyDb = a_sCompanyDb ?? "";
			_platform  = a_platform;

			p_Do         = DateTime.Today;
			// By default the range is yesterday and today, because the end date is made exclusive
			// one day later.
			p_Od         = DateTime.Today.AddDays(-1);
			p_PodlaDokladu = false;
			p_Smer       = "*";
			p_ObjTyp     = "";
			p_DocNum     = 0;
			p_Partner    = "";
			p_Stav       = "*";
		}

		public DateTime p_Od           { get; set; }
		public DateTime p_Do           { get; set; }
		public bool     p_PodlaDokladu { get; set; }
		public string   p_Smer         { get; set; }   // * / O / I
		public string   p_ObjTyp       { get; set; }
		public int      p_DocNum       { get; set; }
		public string   p_Partner      { get; set; }
		public string   p_Stav         { get; set; }   // * / N / V / S / E

		public string m_SqlDoklady()
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["FirmaDB"] = m_Prefix();
			dic["Kde"]     = m_KdeDoklady();
			return _sql.m_GetSelect("SelectPrehladDoklady", dic);
		}

		public string m_SqlBehy(IList<PrehladKluc> a_lstKluce)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["FirmaDB"] = m_Prefix();
			dic["Kde"]     = m_KdeDetail("X", a_lstKluce, true);
			return _sql.m_GetSelect("SelectPrehladBehy", dic);
		}

		public string m_SqlPrilohy(IList<PrehladKluc> a_lstKluce)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["FirmaDB"] = m_Prefix();
			dic["Kde"]     = m_KdeDetail("X", a_lstKluce, false);
			return _sql.m_GetSelect("SelectPrehladPrilohy", dic);
		}

		public string m_SqlPriloha(int a_iCode)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["FirmaDB"] = m_Prefix();
			dic["Code"]    = a_iCode.ToString(CultureInfo.InvariantCulture);
			return _sql.m_GetSelect("SelectPrehladPriloha", dic);
		}

		private string m_KdeDoklady()
		{
			List<string> lst = new List<string>();
			lst.Add(m_DatumOd());
			lst.Add(m_DatumDo());

			string sSm = (p_Smer ?? "*").Trim().ToUpperInvariant();
			if (sSm == "O" || sSm == "I") lst.Add("X.\"U_CALLAZA_SMER\" = " + m_Lit(sSm));

			string sTyp = (p_ObjTyp ?? "").Trim();
			// Type "-" selects received records (direction I) instead of filtering by object type.
			if (sTyp == "-") lst.Add("X.\"U_CALLAZA_SMER\" = " + m_Lit("I"));
			else if (sTyp.Length > 0 && sTyp != "*") lst.Add("X.\"U_CALLAZA_OBJTYP\" = " + m_Lit(sTyp));

			if (p_DocNum > 0) lst.Add("X.\"U_CALLAZA_DOCNUM\" = " + p_DocNum.ToString(CultureInfo.InvariantCulture));

			string sPart = (p_Partner ?? "").Trim();
			if (sPart.Length > 0) lst.Add("X.\"U_CALLAZA_CARD\" = " + m_Lit(sPart));

			// The two date conditions are always present, so the result always starts with WHERE.
			return lst.Count > 0 ? "WHERE " + string.Join(" AND ", lst.ToArray()) : "";
		}

		// datum podla dokladu berieme z originalneho dokladu v DB, nie z ulozenej hodnoty
		private string m_DatumOd()
		{
			if (!p_PodlaDokladu) return "X.\"U_CALLAZA_DATUM\" >= " + m_Datum(p_Od);
			// With p_PodlaDokladu the document date comes from the source table for the record's
			// object type; other types yield NULL and drop out of the range.
			return m_DatumDokladu() + " >= " + m_Datum(p_Od);
		}

		private string m_DatumDo()
		{
			// The end day is made exclusive at midnight of the next day, so all times on p_Do are
			// included.
			DateTime dDo = p_Do.Date.AddDays(1);
			if (!p_PodlaDokladu) return "X.\"U_CALLAZA_DATUM\" < " + m_Datum(dDo);
			return m_DatumDokladu() + " < " + m_Datum(dDo);
		}

		private string m_DatumDokladu()
		{
			string sDb = m_Prefix();
			return "(CASE X.\"U_CALLAZA_OBJTYP\" "
			     + "WHEN '13'  THEN (SELECT D.\"DocDate\" FROM " + sDb + "\"OINV\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") "
			     + "WHEN '14'  THEN (SELECT D.\"DocDate\" FROM " + sDb + "\"ORIN\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") "
			     + "WHEN '203' THEN (SELECT D.\"DocDate\" FROM " + sDb + "\"ODPI\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") "
			     + "WHEN '165' THEN (SELECT D.\"DocDate\" FROM " + sDb + "\"OCSI\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") "
			     + "WHEN '166' THEN (SELECT D.\"DocDate\" FROM " + sDb + "\"OCSV\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") "
			     + "ELSE NULL END)";
		}

		private string m_KdeDetail(string a_sAlias, IList<PrehladKluc> a_lstKluce, bool a_bStav)
		{
			List<string> lst = new List<string>();
			if (a_lstKluce == null || a_lstKluce.Count == 0)
			{
				// ziadny doklad nesplna filter - prazdny prehlad
				lst.Add("1 = 0");
			}
			else
			{
				List<string> o_zoZnamKlucov = new List<string>();
				foreach (PrehladKluc o in a_lstKluce)
				{
					// A key with DocEntry zero or below and a non-empty Code is matched by row
					// Code; otherwise by object type and DocEntry, even if DocEntry is zero.
					if (o.p_DocEntry <= 0 && o.p_Code.Length > 0)
						o_zoZnamKlucov.Add("(" + a_sAlias + ".\"Code\" = " + m_Lit(o.p_Code) + ")");
					else
						o_zoZnamKlucov.Add("(" + a_sAlias + ".\"U_CALLAZA_OBJTYP\" = " + m_Lit(o.p_ObjTyp) + " AND " + a_sAlias
							+ ".\"U_CALLAZA_DOCENT\" = " + o.p_DocEntry.ToString(CultureInfo.InvariantCulture) + ")");
				}
				lst.Add("(" + string.Join(" OR ", o_zoZnamKlucov.ToArray()) + ")");
			}
			if (a_bStav)
			{
				string sSt = (p_Stav ?? "*").Trim().ToUpperInvariant();
				// Any status other than N, V, S or E, including "*", adds no condition.
				if (sSt == "N" || sSt == "V" || sSt == "S" || sSt == "E") lst.Add(a_sAlias + ".\"U_CALLAZA_STAV\" = " + m_Lit(sSt));
			}
			return "WHERE " + string.Join(" AND ", lst.ToArray());
		}

		private bool m_Hana() { return _platform == DbPlatform.Hana; }
		/// <summary>
		/// NOLOCK hints are added only on SQL Server; HANA does not take them.
		/// </summary>
		private string m_Nolock() { return m_Hana() ? "" : " WITH (NOLOCK)"; }

		private string m_Prefix()
		{
			if (string.IsNullOrEmpty(_sCompanyDb)) return "";
			if (!m_Hana()) return "[" + _sCompanyDb + "].dbo.";
			return "\"" + _sCompanyDb + "\".";
		}

		private string m_Lit(string a_s)
		{
			string sV = (a_s ?? "").Replace("'", "''");
			// SQL Server literals get the N prefix for Unicode text; single quotes are doubled on
			// both platforms.
			return m_Hana() ? "'" + sV + "'" : "N'" + sV + "'";
		}

		private string m_Datum(DateTime a_dt)
		{
			return m_Hana() ? "TO_DATE('" + a_dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "')"
			                : "'" + a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
		}
	}

	internal class OrganizaciaPostara
	{
		public string p_Id          { get; set; }
		public string p_Nazov       { get; set; }
		public string p_Ico         { get; set; }
		public string p_Dic         { get; set; }
		public string p_IcDph       { get; set; }
		public string p_PeppolId    { get; set; }

		public override string ToString()
		{
			return "id " + p_Id + "  " + p_Nazov + "   ICO " + m_Alebo(p_Ico) + ", DIC " + m_Alebo(p_Dic) + ", IC DPH " + m_Alebo(p_IcDph)
			     + ", PEPPOL " + m_Alebo(p_PeppolId);
		}

		/// <summary>
		/// Empty identifiers show as "-".
		/// </summary>
		private static string m_Alebo(string a_s) { return string.IsNullOrEmpty(a_s) ? "-" : a_s; }
	}
#endif
}
