/*
 * Wraps one database connection and uses it to read and write mapping sets and rules, find
 * document XML paths, and list partners, documents, attachments, column catalogues and field
 * values of a document. The connection is either opened here from an XML configuration or taken
 * over from the editor. Keyed queries get their SQL text from SqlSourceProvider, with a
 * placeholder dictionary that always carries "DB" from m_Schema. Writes are assembled as SQL text,
 * quoted for MS SQL or HANA through m_Q, m_N, m_C and m_Tab. Callers must run
 * m_NacitajKonfiguraciu then m_Pripoj, or call m_Pouzi, first, because the command helpers throw
 * while no connection is held.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>Pristup k databáze a k čítaniu vlastných mapovacích pravidiel.</summary>
	public class Data
	{
		/// <summary>
		/// Current connection: null until m_Pripoj or m_Pouzi sets it, and null again after
		/// m_Zavri.
		/// </summary>
		private IDbConnection _con;
		/// <summary>
		/// True only when m_Pripoj opened the connection; m_Zavri closes and disposes a connection
		/// only in that case.
		/// </summary>
		private bool _bVlastne;
		/// <summary>
		/// Drives quoting, the IFNULL/ISNULL choice and the HANA rewrite in m_Dialekt; it keeps its
		/// default value until m_Pripoj or m_Pouzi assigns it.
		/// </summary>
		private DbPlatform _platform;
		/// <summary>
		/// Recreated whenever _platform is assigned, so its SQL texts follow the platform;
		/// m_NastavSchemy is called on each new instance.
		/// </summary>
		private SqlSourceProvider _sql;

		public Data() {
			// _platform still holds its default here; m_Pripoj and m_Pouzi replace this provider
			// once the platform is known.
			_sql = new SqlSourceProvider(_platform);
		}

		/// <summary>
		/// Filled by m_NacitajKonfiguraciu and read by m_Pripoj; p_FiremnaDb also names the
		/// database or schema used in every query.
		/// </summary>
		public string p_Server   { get; set; }
		public string p_FiremnaDb { get; set; }
		public string p_CommonDb { get; set; }
		public string p_Pouzivatel { get; set; }
		/// <summary>
		/// Left unchanged by m_NacitajKonfiguraciu when the configuration marks the password as
		/// encrypted.
		/// </summary>
		public string p_Heslo { get; set; }
		/// <summary>Integrated Security.</summary>
		public bool p_Windows { get; set; }
		/// <summary>
		/// True when the configuration has a HanaConnection node with a non-empty Server attribute;
		/// m_Pripoj then builds a HANA connection.
		/// </summary>
		public bool p_Hana { get; set; }

		public IDbConnection p_Spojenie { get { return _con; } }
		public DbPlatform p_Platforma { get { return _platform; } }

		/// <summary>
		/// True when a connection is held that this class did not open, that is, one handed in
		/// through m_Pouzi.
		/// </summary>
		public bool p_Prevzate { get { return _con != null && !_bVlastne; } }

		/// <summary>Načíta SqlConnection / HanaConnection z konfiguračného XML.</summary>
		public bool m_NacitajKonfiguraciu(string a_sCesta) {
			// A load or XPath error returns false, the same result as a missing file or node.
			try {
				if (!System.IO.File.Exists(a_sCesta)) {
					return false;
				}
				XmlDocument doc = new XmlDocument();
				doc.Load(a_sCesta);

				// The HANA node wins only when it has a Server value; a HanaConnection with
				// Server="" falls back to the SqlConnection node.
				XmlNode n = doc.SelectSingleNode("/CALLAZA_KurierApi/HanaConnection");
				p_Hana = n != null && m_Atr(n, "Server").Length > 0;
				if (!p_Hana) {
					n = doc.SelectSingleNode("/CALLAZA_KurierApi/SqlConnection");
				}
				if (n == null) {
					return false;
				}

				// Only the server attribute name differs between the two node kinds; all other
				// attributes share their names.
				p_Server = m_Atr(n, p_Hana ? "Server" : "DataSource");
				p_CommonDb = m_Atr(n, "CommonDb");
				p_FiremnaDb = m_Atr(n, "WorkDb");
				p_Pouzivatel = m_Atr(n, "UserID");
				// Integrated security applies only to MS SQL, and only for the value Y in any
				// letter case.
				p_Windows = !p_Hana && String.Equals(m_Atr(n, "IntegratedSecurity"), "Y", StringComparison.OrdinalIgnoreCase);
				// An encrypted password is not read at all, so p_Heslo keeps whatever it held
				// before.
				if (!String.Equals(m_Atr(n, "PasswordEncrypted"), "Y", StringComparison.OrdinalIgnoreCase)) {
					p_Heslo = m_Atr(n, "Password");
				}
				return true;
			}
			catch {
				return false;
			}
		}

		private static string m_Atr(XmlNode a_n, string a_sMeno) {
			// A missing attribute reads as an empty string and values are trimmed, so callers test
			// Length rather than null.
			XmlAttribute a = a_n.Attributes[a_sMeno];
			return a != null ? a.Value.Trim() : "";
		}

		/// <summary>Použije spojenie odovzdané z Editora.</summary>
		public void m_Pouzi(IDbConnection a_con, DbPlatform a_platform, string a_sFiremnaDb, string a_sCommonDb) {
			// Null is rejected before m_Zavri runs, so a failed call leaves the current connection
			// in place.
			if (a_con == null) {
				throw new ArgumentNullException("a_con");
			}
			// An owned earlier connection is closed and disposed; a taken-over one is only
			// forgotten.
			m_Zavri();
			_con = a_con;
			_bVlastne = false;
			_platform = a_platform;
			_sql = new SqlSourceProvider(_platform);
			// With no company database given, the database the connection currently points to is
			// used.
			p_FiremnaDb = String.IsNullOrEmpty(a_sFiremnaDb) ? a_con.Database : a_sFiremnaDb;
			p_CommonDb = a_sCommonDb ?? "";
			// Schemas go to the new provider only after p_FiremnaDb and p_CommonDb hold their
			// final values.
			_sql.m_NastavSchemy(_con, p_FiremnaDb, p_CommonDb);
		}

		/// <summary>Otvorí vlastné spojenie podľa načítanej konfigurácie
		/// a podľa toho, či je nastavené meno a heslo.</summary>
		public void m_Pripoj() {
			DbPlatform pl = p_Hana ? DbPlatform.Hana : DbPlatform.MsSql;
			// With Windows authentication on MS SQL the user is passed as an empty string to the
			// string builder, while the password is still passed.
			bool w = p_Windows && !p_Hana;
			string s = p_Hana
				? DbTovaren.m_RetazecHana(p_Server, p_FiremnaDb, p_Pouzivatel, p_Heslo)
				: DbTovaren.m_RetazecMsSql(p_Server, p_FiremnaDb, w ? "" : p_Pouzivatel, p_Heslo);

			// The old connection is dropped before the new one opens; if Open throws, _con stays
			// null and the object is left unconnected.
			m_Zavri();
			IDbConnection spojenie = DbTovaren.m_Spojenie(pl, s);
			spojenie.Open();
			_con = spojenie;
			// Marks the connection as owned so that m_Zavri will close and dispose it.
			_bVlastne = true;
			_platform = pl;
			_sql = new SqlSourceProvider(_platform);
			_sql.m_NastavSchemy(_con, p_FiremnaDb, p_CommonDb);
		}

		/// <summary>Zatvorí spojenie iba ak bolo otvorené vlastné —
		/// prevzaté spojenie patrí Editoru.</summary>
		public void m_Zavri() {
			// Does nothing when no connection is held, so repeated calls are harmless.
			if (_con == null) {
				return;
			}
			if (_bVlastne) {
				// Errors from Close or Dispose are swallowed so the reference below is cleared in
				// every case.
				try {
					if (_con.State != ConnectionState.Closed) {
						_con.Close();
					}
					_con.Dispose();
				}
				catch {
				}
			}
			// Owned and taken-over connections both end up forgotten here, and ownership is reset.
			_con = null;
			_bVlastne = false;
		}

		/// <summary>Mapovacie sady zo zoznamu CALLAZA_FEXTSPP.</summary>
		public List<Sada> m_Sady() {
			// Null placeholders make m_Prikaz supply only DB; NULL columns read as empty strings
			// or 0, and a flag is true only for exactly "Y" after trimming.
			List<Sada> oVysledok = new List<Sada>();
			using (IDbCommand c = m_Prikaz("SelectMapperSets", null))
			using (IDataReader rd = c.ExecuteReader()) {
				while (rd.Read()) {
					Sada oSada = new Sada();
					oSada.p_Id = m_I(rd, "Id");
					oSada.p_Kod = m_S(rd, "Kod");
					oSada.p_Nazov = m_S(rd, "Nazov");
					oSada.p_TypKluca = m_S(rd, "KlucTyp");
					oSada.p_Kluc = m_S(rd, "Kluc");
					oSada.p_Priorita = m_I(rd, "Priorita");
					oSada.p_Aktivna = m_S(rd, "Aktivna") == "Y";
					oVysledok.Add(oSada);
				}
			}
			return oVysledok;
		}

		/// <summary>Pravidlá mapovania zo zoznamu CALLAZA_FEXTSPP1.</summary>
		public List<Pravidlo> m_Pravidla(int a_iSada) {
			List<Pravidlo> oVysledok = new List<Pravidlo>();
			// Placeholders are the schema and the set key as invariant digits; for example, set 7
			// gives "7".
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			dic["SetId"] = m_N(a_iSada);
			using (IDbCommand c = m_Prikaz("SelectMapperRules", dic))
			using (IDataReader rd = c.ExecuteReader()) {
				while (rd.Read()) {
					Pravidlo oPravidlo = new Pravidlo();
					oPravidlo.p_Code = m_S(rd, "Code");
					oPravidlo.p_Sada = m_I(rd, "SetId");
					oPravidlo.p_Poradie = m_I(rd, "Poradie");
					oPravidlo.p_Akcia = m_S(rd, "Akcia");
					oPravidlo.p_Ciel = m_S(rd, "Ciel");
					oPravidlo.p_Vyskyt = m_S(rd, "Vyskyt");
					oPravidlo.p_Atribut = m_S(rd, "Atribut");
					oPravidlo.p_Zdroj = m_S(rd, "Zdroj");
					oPravidlo.p_Hodnota = m_S(rd, "Hodnota");
					oPravidlo.p_Tabulka = m_S(rd, "SapTab");
					oPravidlo.p_Pole = m_S(rd, "SapPole");
					// Only "Y" gives true; "N", an empty value or NULL all give false.
					oPravidlo.p_Prepis = m_S(rd, "Prepis") == "Y";
					oPravidlo.p_Aktivne = m_S(rd, "Aktivne") == "Y";
					oVysledok.Add(oPravidlo);
				}
			}
			return oVysledok;
		}

		/// <summary>Ak editor beží len na pozeranie, zápis do databázy odmietne.</summary>
		private static void m_OverZapis() {
			// Throws before any SQL runs, so no write reaches the database; a non-empty licence
			// description is appended on a new line.
			if (!Licencia.m_SmieMenit()) {
				throw new InvalidOperationException(
					Texty.m_T("Editor beží len na pozeranie — do databázy sa nezapisuje.")
					+ (String.IsNullOrEmpty(Licencia.p_Popis) ? "" : "\r\n" + Licencia.p_Popis));
			}
		}

		/// <summary>Uloží pravidlo — nové (Code je prázdne) dostane ďalší voľný kľúč.</summary>
		public string m_Uloz(Pravidlo a_p) {
			m_OverZapis();
			string sTab = m_Tab("@CALLAZA_FEXTSPP1");
			// An empty Code marks a new rule; its key comes from a scalar query and is rendered as
			// invariant digits.
			if (String.IsNullOrEmpty(a_p.p_Code)) {
				Dictionary<string, string> dic = new Dictionary<string, string>();
				dic["DB"] = m_Schema();
				object o = m_Skalar("SelectMapperNextCode", dic);
				// The key is stored on a_p before the INSERT runs and is also the return value.
				a_p.p_Code = Convert.ToInt32(o, System.Globalization.CultureInfo.InvariantCulture).ToString(System.Globalization.CultureInfo.InvariantCulture);
				// Name is action and target joined by a space and cut to 100 characters; a
				// 70-character action plus a 40-character target gives 111 characters, and the
				// first 100 are stored.
				string s = a_p.p_Akcia + " " + a_p.p_Ciel;
				if (s.Length > 100) {
					s = s.Substring(0, 100);
				}
				// Empty or null strings become SQL NULL through m_Q, and the two flags are written
				// as Y or N.
				m_Vykonaj("INSERT INTO " + sTab + " ("
					+ m_C("Code") + ", " + m_C("Name") + ", " + m_C("U_CALLAZA_SPP") + ", "
					+ m_C("U_CALLAZA_PORAD") + ", " + m_C("U_CALLAZA_AKCIA") + ", " + m_C("U_CALLAZA_CIEL") + ", "
					+ m_C("U_CALLAZA_VYSKYT") + ", " + m_C("U_CALLAZA_ZDROJ") + ", " + m_C("U_CALLAZA_HODN") + ", "
					+ m_C("U_CALLAZA_TAB") + ", " + m_C("U_CALLAZA_POLE") + ", " + m_C("U_CALLAZA_ATRIB") + ", "
					+ m_C("U_CALLAZA_PREPIS") + ", " + m_C("U_CALLAZA_AKT") + ") VALUES ("
					+ m_Q(a_p.p_Code) + ", " + m_Q(s) + ", " + m_N(a_p.p_Sada) + ", "
					+ m_N(a_p.p_Poradie) + ", " + m_Q(a_p.p_Akcia) + ", " + m_Q(a_p.p_Ciel) + ", "
					+ m_Q(a_p.p_Vyskyt) + ", " + m_Q(a_p.p_Zdroj) + ", " + m_Q(a_p.p_Hodnota) + ", "
					+ m_Q(a_p.p_Tabulka) + ", " + m_Q(a_p.p_Pole) + ", " + m_Q(a_p.p_Atribut) + ", "
					+ m_Q(a_p.p_Prepis ? "Y" : "N") + ", " + m_Q(a_p.p_Aktivne ? "Y" : "N") + ")");
			}
			else {
				// An existing rule is matched by Code as text, and every column except Code and
				// Name is rewritten.
				m_Vykonaj("UPDATE " + sTab + " SET "
					+ m_C("U_CALLAZA_SPP") + " = " + m_N(a_p.p_Sada) + ", "
					+ m_C("U_CALLAZA_PORAD") + " = " + m_N(a_p.p_Poradie) + ", "
					+ m_C("U_CALLAZA_AKCIA") + " = " + m_Q(a_p.p_Akcia) + ", "
					+ m_C("U_CALLAZA_CIEL") + " = " + m_Q(a_p.p_Ciel) + ", "
					+ m_C("U_CALLAZA_VYSKYT") + " = " + m_Q(a_p.p_Vyskyt) + ", "
					+ m_C("U_CALLAZA_ZDROJ") + " = " + m_Q(a_p.p_Zdroj) + ", "
					+ m_C("U_CALLAZA_HODN") + " = " + m_Q(a_p.p_Hodnota) + ", "
					+ m_C("U_CALLAZA_TAB") + " = " + m_Q(a_p.p_Tabulka) + ", "
					+ m_C("U_CALLAZA_POLE") + " = " + m_Q(a_p.p_Pole) + ", "
					+ m_C("U_CALLAZA_ATRIB") + " = " + m_Q(a_p.p_Atribut) + ", "
					+ m_C("U_CALLAZA_PREPIS") + " = " + m_Q(a_p.p_Prepis ? "Y" : "N") + ", "
					+ m_C("U_CALLAZA_AKT") + " = " + m_Q(a_p.p_Aktivne ? "Y" : "N")
					+ " WHERE " + m_C("Code") + " = " + m_Q(a_p.p_Code));
			}
			// Runs after either branch, so every saved rule raises its set's U_CALLAZA_VERZ
			// counter by one.
			m_ZvysVerziu(a_p.p_Sada);
			return a_p.p_Code;
		}

		/// <summary>Uloží novú sadu a vráti jej kľúč.</summary>
		public int m_UlozSadu(Sada a_s) {
			m_OverZapis();
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			// The new set key comes from the database before the INSERT and is stored in Code as
			// its text form.
			int iKod = System.Convert.ToInt32(m_Skalar("SelectMapperNextSetCode", dic),
				System.Globalization.CultureInfo.InvariantCulture);

			// Null code and name become empty strings before trimming.
			string sKod = (a_s.p_Kod ?? "").Trim();
			string sNazov = (a_s.p_Nazov ?? "").Trim();
			// Name is cut to 100 characters before it is used for both Name and U_CALLAZA_NAZOV.
			if (sNazov.Length > 100) {
				sNazov = sNazov.Substring(0, 100);
			}

			// Name falls back to the code when the name is empty; the version starts at 1, and
			// m_ZvysVerziu is not called for a new set.
			m_Vykonaj("INSERT INTO " + m_Tab("@CALLAZA_FEXTSPP") + " ("
				+ m_C("Code") + ", " + m_C("Name") + ", " + m_C("U_CALLAZA_KOD") + ", "
				+ m_C("U_CALLAZA_NAZOV") + ", " + m_C("U_CALLAZA_KLUCTYP") + ", " + m_C("U_CALLAZA_KLUC") + ", "
				+ m_C("U_CALLAZA_PRIOR") + ", " + m_C("U_CALLAZA_AKT") + ", " + m_C("U_CALLAZA_VERZ") + ") VALUES ("
				+ m_Q(iKod.ToString(System.Globalization.CultureInfo.InvariantCulture)) + ", "
				+ m_Q(sNazov.Length > 0 ? sNazov : sKod) + ", " + m_Q(sKod) + ", " + m_Q(sNazov) + ", "
				+ m_Q(a_s.p_TypKluca) + ", " + m_Q(a_s.p_Kluc) + ", " + m_N(a_s.p_Priorita) + ", "
				+ m_Q(a_s.p_Aktivna ? "Y" : "N") + ", 1)");
			// The key is copied back to a_s only after the INSERT succeeded.
			a_s.p_Id = iKod;
			return iKod;
		}

		/// <summary>Upraví sadu a zvýši jej verziu (U_CALLAZA_VERZ).</summary>
		public void m_UpravSadu(Sada a_s) {
			m_OverZapis();
			// Applies the same trimming, 100-character cut and Name fallback as m_UlozSadu.
			string sKod = (a_s.p_Kod ?? "").Trim();
			string sNazov = (a_s.p_Nazov ?? "").Trim();
			if (sNazov.Length > 100) {
				sNazov = sNazov.Substring(0, 100);
			}
			// Code is cast to INT for the match, so p_Id 5 matches a stored code of "5".
			m_Vykonaj("UPDATE " + m_Tab("@CALLAZA_FEXTSPP") + " SET "
				+ m_C("Name") + " = " + m_Q(sNazov.Length > 0 ? sNazov : sKod) + ", "
				+ m_C("U_CALLAZA_KOD") + " = " + m_Q(sKod) + ", " + m_C("U_CALLAZA_NAZOV") + " = " + m_Q(sNazov) + ", "
				+ m_C("U_CALLAZA_KLUCTYP") + " = " + m_Q(a_s.p_TypKluca) + ", " + m_C("U_CALLAZA_KLUC") + " = " + m_Q(a_s.p_Kluc) + ", "
				+ m_C("U_CALLAZA_PRIOR") + " = " + m_N(a_s.p_Priorita) + ", "
				+ m_C("U_CALLAZA_AKT") + " = " + m_Q(a_s.p_Aktivna ? "Y" : "N")
				+ " WHERE CAST(" + m_C("Code") + " AS INT) = " + m_N(a_s.p_Id));
			// The version bump is a separate statement run after the update.
			m_ZvysVerziu(a_s.p_Id);
		}

		/// <summary>Zmaže pravidlo.</summary>
		public void m_Zmaz(Pravidlo a_p) {
			m_OverZapis();
			// Deletes by Code, then bumps the version of the set recorded in a_p rather than one
			// read back from the table.
			m_Vykonaj("DELETE FROM " + m_Tab("@CALLAZA_FEXTSPP1") + " WHERE " + m_C("Code") + " = " + m_Q(a_p.p_Code));
			m_ZvysVerziu(a_p.p_Sada);
		}

		/// <summary>Zvýši verziu sady (U_CALLAZA_VERZ).</summary>
		private void m_ZvysVerziu(int a_iSada) {
			// A NULL version counts as 0, so the first bump stores 1; HANA and MS SQL name the
			// null function differently.
			string sIfn = _platform == DbPlatform.Hana ? "IFNULL" : "ISNULL";
			m_Vykonaj("UPDATE " + m_Tab("@CALLAZA_FEXTSPP") + " SET "
				+ m_C("U_CALLAZA_VERZ") + " = " + sIfn + "(" + m_C("U_CALLAZA_VERZ") + ", 0) + 1"
				+ " WHERE CAST(" + m_C("Code") + " AS INT) = " + m_N(a_iSada));
		}

		/// <summary>Cesta k XML dokladu.</summary>
		public string m_CestaKXml(string a_sObjType, int a_iDocEntry) {
			string sVystup;
			// The output path from m_CestyKXml is discarded.
			return m_CestyKXml(a_sObjType, a_iDocEntry, out sVystup);
		}

		/// <summary>Cesta k XML dokladu aj výstupná cesta.</summary>
		public string m_CestyKXml(string a_sObjType, int a_iDocEntry, out string a_sVystup)
		{
			// The out value is set first so it is empty on every early return.
			a_sVystup = "";
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			// ObjType goes in as an N'' literal with apostrophes doubled, and DocEntry as a bare
			// number.
			dic["ObjType"] = m_Q(a_sObjType);
			dic["DocEntry"] = m_N(a_iDocEntry);
			using (IDbCommand c = m_Prikaz("SelectMapperXmlPath", dic))
			using (IDataReader rd = c.ExecuteReader()) {
				// When no row matches, both the returned path and the output path are empty
				// strings.
				if (!rd.Read()) {
					return "";
				}
				// CestaVystup is optional: if the query returns no such column, m_SVolitelny
				// yields an empty string instead of throwing.
				a_sVystup = m_SVolitelny(rd, "CestaVystup");
				return m_S(rd, "Cesta");
			}
		}

		/// <summary>Skutočná tabuľka hlavičky dokladu.</summary>
		public string m_TabulkaDokladu(string a_sObjType)
		{
			// An unknown document type gives null, which callers treat as having no table; "13"
			// gives [db].dbo.[OINV] on MS SQL and "db"."OINV" on HANA.
			string sPrefix = m_Prefix(a_sObjType);
			if (sPrefix == null) {
				return null;
			}
			return _platform == DbPlatform.Hana
				? "\"" + p_FiremnaDb + "\".\"O" + sPrefix + "\""
				: "[" + (p_FiremnaDb ?? "").Replace("]", "]]") + "].dbo.[O" + sPrefix + "]";
		}

		/// <summary>Partneri s dokladmi druhu a_sObjType, s počtom a posledným dátumom.</summary>
		public List<string[]> m_Partneri(string a_sObjType)
		{
			List<string[]> vysledok = new List<string[]>();
			string sTab = m_TabulkaDokladu(a_sObjType);
			// An unsupported document type returns an empty list without querying.
			if (sTab == null) {
				return vysledok;
			}
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			dic["DocTable"] = sTab;
			using (IDbCommand c = m_Prikaz("SelectMapperPartneri", dic))
			using (IDataReader rd = c.ExecuteReader()) {
				while (rd.Read()) {
					// Each entry holds code, name, count as text and the last date as dd.MM.yyyy.
					vysledok.Add(new string[] {
						m_S(rd, "CardCode"), m_S(rd, "CardName"), m_S(rd, "Pocet"), m_Datum(rd, "Posledny") });
				}
			}
			return vysledok;
		}

		/// <summary>Doklady partnera — oba tvary nesie SqlSourceProvider.</summary>
		public List<string[]> m_DokladyPartnera(string a_sObjType, string a_sCardCode)
		{
			List<string[]> vysledok = new List<string[]>();
			string sTab = m_TabulkaDokladu(a_sObjType);
			if (sTab == null) {
				return vysledok;
			}
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			dic["DocTable"] = sTab;
			// With no card code, the placeholder receives the expression T0.CardCode itself; a
			// given code becomes a quoted literal with apostrophes doubled.
			dic["CardCode"] = String.IsNullOrEmpty(a_sCardCode)
				? "T0.CardCode" : "'" + a_sCardCode.Replace("'", "''") + "'";
			using (IDbCommand c = m_Prikaz("SelectMapperDoklady", dic))
			using (IDataReader rd = c.ExecuteReader()) {
				while (rd.Read()) {
					// Each entry holds DocEntry, DocNum, date, total, currency and NumAtCard, all
					// as text.
					vysledok.Add(new string[] {
						m_S(rd, "DocEntry"), m_S(rd, "DocNum"), m_Datum(rd, "DocDate"),
						m_S(rd, "DocTotal"), m_S(rd, "DocCur"), m_S(rd, "NumAtCard") });
				}
			}
			return vysledok;
		}

		/// <summary>Posledná chyba pri načítaní reťaze dokladu.</summary>
		public string p_PoslednaChybaRetaze { get; private set; }

		/// <summary>Reťaz dokladu.</summary>
		public List<Lib.Efm.EfmTabulka> m_Retaz(string a_sObjType, int a_iDocEntry) {
			List<Lib.Efm.EfmTabulka> vysledok = new List<Lib.Efm.EfmTabulka>();
			// Returns an empty list when no connection is held, when DocEntry is 0 or negative, or
			// when the type is not an integer.
			if (_con == null || a_iDocEntry <= 0) {
				return vysledok;
			}
			int iObjType;
			if (!int.TryParse((a_sObjType ?? "").Trim(), out iObjType)) {
				return vysledok;
			}
			try {
				// Only HANA receives the schema name; on MS SQL, null is passed instead.
				vysledok = Lib.Efm.EfmPrehlad.m_Nacitaj(
					_con,
					_platform == DbPlatform.Hana ? Lib.Efm.EfmDbType.Hana : Lib.Efm.EfmDbType.MsSql,
					_platform == DbPlatform.Hana ? p_FiremnaDb : null,
					null,
					iObjType,
					a_iDocEntry,
					null,
					null);
			}
			catch (Exception ex) {
				// Errors are not rethrown: the message is kept and the empty list is returned, and
				// a later successful call does not clear the message.
				p_PoslednaChybaRetaze = ex.Message;
			}
			return vysledok;
		}

		/// <summary>Hodnoty všetkých tabuliek dokladu — „Tabuľka.Pole" → hodnoty
		/// poľa zo všetkých riadkov.</summary>
		public Dictionary<string, List<string>> m_HodnotyTabuliek(string a_sObjType, int a_iDocEntry, string a_sCardCode)
		{
			// Keys are "Table.Column", compared without regard to case, and each holds one value
			// per row in read order.
			Dictionary<string, List<string>> vysledok = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
			if (_con == null || a_iDocEntry <= 0) {
				return vysledok;
			}
			// The prefix may be null; then only the partner, company and payment tables are read.
			string sPrefix = m_Prefix(a_sObjType);
			string sDe = a_iDocEntry.ToString(System.Globalization.CultureInfo.InvariantCulture);
			// A null card code becomes an empty literal, which matches only blank codes.
			string sCc = "'" + (a_sCardCode ?? "").Replace("'", "''") + "'";
			// Each source pairs a real table name with WHERE and ORDER BY text in MS SQL form;
			// m_Dialekt adapts that text for HANA.
			List<string[]> zdroje = new List<string[]>();
			if (sPrefix != null) {
				zdroje.Add(new string[] { "O" + sPrefix, "WHERE T0.DocEntry = " + sDe });
				zdroje.Add(new string[] { sPrefix + "1", "WHERE T0.DocEntry = " + sDe + " ORDER BY T0.LineNum" });
				zdroje.Add(new string[] { sPrefix + "12", "WHERE T0.DocEntry = " + sDe });
			}
			zdroje.Add(new string[] { "OCRD", "WHERE T0.CardCode = " + sCc });
			zdroje.Add(new string[] { "CRD1", "WHERE T0.CardCode = " + sCc + " ORDER BY T0.Address" });
			// An empty condition reads every row of these tables.
			zdroje.Add(new string[] { "OADM", "" });
			zdroje.Add(new string[] { "ADM1", "" });
			zdroje.Add(new string[] { "OPYM", "" });
			if (sPrefix != null) {
				// VAT groups are limited by a subquery to those used on the document's lines.
				string sSada = "WHERE T0.Code IN (SELECT L.VatGroup FROM " + m_TabulkaMenom(sPrefix + "1") + " L WITH (NOLOCK) WHERE L.DocEntry = " + sDe + ")";
				zdroje.Add(new string[] { "OVTG", sSada + " ORDER BY T0.Code" });
				zdroje.Add(new string[] { "VTG1", sSada + " ORDER BY T0.Code" });
				// The attachment tables follow the document header's AtcEntry; TOP 1 keeps the
				// subquery to a single value.
				string sPrilohy = "WHERE T0.AbsEntry = (SELECT TOP 1 D.AtcEntry FROM "
					+ m_TabulkaMenom("O" + sPrefix) + " D WITH (NOLOCK) WHERE D.DocEntry = " + sDe + ")";
				zdroje.Add(new string[] { "OATC", sPrilohy });
				zdroje.Add(new string[] { "ATC1", sPrilohy + " ORDER BY T0.Line" });
			}
			foreach (string[] zdroj in zdroje) {
				string sTab = m_TabulkaMenom(zdroj[0]);
				if (sTab == null) {
					continue;
				}
				Dictionary<string, string> dic = new Dictionary<string, string>();
				dic["DB"] = m_Schema();
				dic["DocTable"] = sTab;
				dic["Kde"] = m_Dialekt(zdroj[1]);
				try {
					using (IDbCommand c = m_Prikaz("SelectMapperRiadky", dic))
					using (IDataReader rd = c.ExecuteReader()) {
						while (rd.Read()) {
							for (int i = 0; i < rd.FieldCount; i++) {
								// Rows pile up under the same key, so a document with two lines
								// gives a two-item list under "INV1.LineNum" for type "13".
								string sKluc = zdroj[0] + "." + rd.GetName(i);
								List<string> zoznam;
								if (!vysledok.TryGetValue(sKluc, out zoznam)) {
									zoznam = new List<string>();
									vysledok[sKluc] = zoznam;
								}
								// A NULL becomes an empty string so that list positions stay
								// aligned with rows across columns.
								zoznam.Add(rd.IsDBNull(i) ? "" : m_NaText(rd.GetValue(i)));
							}
						}
					}
				}
				catch {
					// Jeden zdroj nesmie zhodiť zvyšok.
				}
			}
			return vysledok;
		}

		/// <summary>
		/// Podmienky vyššie sú v tvare MS SQL. HANA číta mená bez úvodzoviek veľkými písmenami
		/// a NOLOCK nepozná, preto sa mená stĺpcov za aliasom dajú do úvodzoviek a NOLOCK vypadne.
		/// </summary>
		private string m_Dialekt(string a_sKde)
		{
			// MS SQL text is returned untouched.
			if (_platform != DbPlatform.Hana) {
				return a_sKde;
			}
			// Text v apostrofoch (kód partnera) ostane, ako je.
			return System.Text.RegularExpressions.Regex.Replace(a_sKde.Replace(" WITH (NOLOCK)", ""),
				@"'[^']*'|\b(T0|L|D)\.([A-Za-z]\w*)",
				m => m.Groups[1].Success ? m.Groups[1].Value + ".\"" + m.Groups[2].Value + "\"" : m.Value);
		}

		/// <summary>Heslo zámku.</summary>
		internal string m_HesloZamku(DruhZamku a_druh)
		{
			// Mapovanie selects U_CALLAZA_HESMAP; every other lock kind reads U_CALLAZA_HESEDS.
			string sPole = a_druh == DruhZamku.Mapovanie ? "U_CALLAZA_HESMAP" : "U_CALLAZA_HESEDS";
			try {
				// The query has no filter, and only the first row returned is used.
				string sSql = "SELECT " + m_C(sPole) + " AS H "
					+ " FROM " + m_Tab("@CALLAZA_FNAS");
				using (IDbCommand c = p_Spojenie.CreateCommand()) {
					c.CommandText = sSql;
					// This timeout is shorter than the 60 seconds used by the other helpers.
					c.CommandTimeout = 15;
					using (IDataReader rd = c.ExecuteReader()) {
						if (rd.Read() && !rd.IsDBNull(0)) {
							return Convert.ToString(rd.GetValue(0)).Trim();
						}
					}
				}
			}
			catch {
			}
			// An error, a missing row and a NULL value all return an empty string, so callers
			// cannot tell them apart.
			return "";
		}

		/// <summary>Uloží zahashované heslo.</summary>
		internal void m_UlozHesloZamku(DruhZamku a_druh, string a_sHash)
		{
			string sPole = a_druh == DruhZamku.Mapovanie ? "U_CALLAZA_HESMAP" : "U_CALLAZA_HESEDS";
			// The UPDATE has no WHERE clause, so every row of that table receives the hash; no
			// licence check or version bump happens here.
			m_Vykonaj("UPDATE " + m_Tab("@CALLAZA_FNAS")
				+ " SET " + m_C(sPole) + " = " + m_Q(a_sHash));
		}

		private string m_TabulkaMenom(string a_sTab)
		{
			// Builds a fully qualified name in the company database; null or empty input gives
			// null, which m_HodnotyTabuliek skips.
			if (String.IsNullOrEmpty(a_sTab)) {
				return null;
			}
			return _platform == DbPlatform.Hana
				? "\"" + p_FiremnaDb + "\".\"" + a_sTab + "\""
				: "[" + (p_FiremnaDb ?? "").Replace("]", "]]") + "].dbo.[" + a_sTab + "]";
		}

		/// <summary>Hodnota ako text — dátum bez času ak ho nemá, čísla bez
		/// zbytočných núl.</summary>
		private static string m_NaText(object a_o)
		{
			// Midnight dates drop the time part, and numbers keep at most four decimals in the
			// current culture; 12.50 gives "12,5" under a comma-decimal culture.
			if (a_o == null) {
				return "";
			}
			if (a_o is DateTime) {
				DateTime d = (DateTime)a_o;
				return d.TimeOfDay == TimeSpan.Zero ? d.ToString("dd.MM.yyyy") : d.ToString("dd.MM.yyyy HH:mm");
			}
			if (a_o is decimal) {
				return ((decimal)a_o).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
			}
			if (a_o is double) {
				return ((double)a_o).ToString("0.####", System.Globalization.CultureInfo.CurrentCulture);
			}
			return Convert.ToString(a_o, System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>Dátum ako dd.MM.yyyy.</summary>
		private static string m_Datum(IDataReader a_rd, string a_sStlpec)
		{
			try {
				// A missing column or a read error gives an empty string instead of an exception.
				int i = a_rd.GetOrdinal(a_sStlpec);
				if (a_rd.IsDBNull(i)) {
					return "";
				}
				object o = a_rd.GetValue(i);
				return o is DateTime ? ((DateTime)o).ToString("dd.MM.yyyy") : Convert.ToString(o);
			}
			catch {
				return "";
			}
		}

		/// <summary>Prílohy dokladu — [Meno, Cesta k súboru, Riadok].</summary>
		public List<string[]> m_Prilohy(string a_sObjType, int a_iDocEntry)
		{
			List<string[]> vysledok = new List<string[]>();
			// An unknown document type gives an empty list without querying.
			string sPrefix = m_Prefix(a_sObjType);
			if (sPrefix == null) {
				return vysledok;
			}
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic["DB"] = m_Schema();
			dic["DocEntry"] = m_N(a_iDocEntry);
			// Built the same way as in m_TabulkaDokladu.
			dic["DocTable"] = _platform == DbPlatform.Hana
				? "\"" + p_FiremnaDb + "\".\"O" + sPrefix + "\""
				: "[" + (p_FiremnaDb ?? "").Replace("]", "]]") + "].dbo.[O" + sPrefix + "]";
			try {
				using (IDbCommand c = m_Prikaz("SelectMapperPrilohy", dic))
				using (IDataReader rd = c.ExecuteReader()) {
					while (rd.Read()) {
						string sMeno = m_S(rd, "Meno");
						string sPripona = m_S(rd, "Pripona");
						string sCesta = m_S(rd, "Cesta");
						// Meno "faktura", Pripona "pdf" and Cesta "D:\docs\" give "faktura.pdf"
						// and "D:\docs\faktura.pdf"; a trailing backslash is trimmed before one is
						// added back.
						string sPlna = sMeno + (sPripona.Length > 0 ? "." + sPripona : "");
						string sUrcenie = sCesta.Length > 0 ? sCesta.TrimEnd('\\') + "\\" + sPlna : sPlna;
						vysledok.Add(new string[] { sPlna, sUrcenie, m_S(rd, "Riadok") });
					}
				}
			}
			catch {
			}
			return vysledok;
		}

		/// <summary>Stĺpce tabuliek dokladu a súvisiacich tabuliek —
		/// [Stĺpec, Typ, Popis] pre mapovací editor.</summary>
		public Dictionary<string, List<string[]>> m_Katalog(string a_sObjType)
		{
			// Mirrors the sources of m_HodnotyTabuliek, except that the VAT and attachment tables
			// are listed even when the prefix is unknown.
			string sPrefix = m_Prefix(a_sObjType);
			List<string> zoznam = new List<string>();
			if (sPrefix != null) {
				zoznam.Add("O" + sPrefix);
				zoznam.Add(sPrefix + "1");
			}
			if (sPrefix != null) {
				zoznam.Add(sPrefix + "12");
			}
			zoznam.Add("OCRD");
			zoznam.Add("CRD1");
			zoznam.Add("OADM");
			zoznam.Add("ADM1");
			zoznam.Add("OPYM");
			zoznam.Add("OVTG");
			zoznam.Add("VTG1");
			zoznam.Add("OATC");
			zoznam.Add("ATC1");

			Dictionary<string, List<string[]>> vysledok = new Dictionary<string, List<string[]>>();
			foreach (string sMeno in zoznam) {
				List<string[]> riadky = new List<string[]>();
				Dictionary<string, string> dic = new Dictionary<string, string>();
				dic["DB"] = m_Schema();
				// TabQ always uses the MS SQL form from m_PlneMeno, while SchemaQ and TabName
				// supply the schema and the bare table name separately.
				dic["TabQ"] = m_Q(m_PlneMeno(sMeno));
				dic["SchemaQ"] = m_Q(p_FiremnaDb);
				dic["TabName"] = m_Q(sMeno);
				using (IDbCommand c = m_Prikaz("SelectMapperColumns", dic))
				using (IDataReader rd = c.ExecuteReader()) {
					while (rd.Read()) {
						riadky.Add(new string[] { m_S(rd, "Stlpec"), m_S(rd, "Typ"), m_SVolitelny(rd, "Popis") });
					}
				}
				// Tables with no returned columns are left out; there is no try here, so a failing
				// query ends the whole catalogue.
				if (riadky.Count > 0) {
					vysledok[sMeno] = riadky;
				}
			}
			return vysledok;
		}

		/// <summary>Mapuje logickú tabuľku (ODOC, DOC1, DOC12) na skutočnú
		/// tabuľku daného druhu dokladu.</summary>
		public static string m_RealnaTabulka(string a_sLogicka, string a_sObjType)
		{
			// ODOC with type "14" gives ORIN, and doc1 gives RIN1 because case is ignored; an
			// unknown type or any other name is returned unchanged.
			if (String.IsNullOrEmpty(a_sLogicka)) {
				return "";
			}
			string sPrefix = m_Prefix(a_sObjType);
			if (sPrefix == null) {
				return a_sLogicka;
			}
			switch (a_sLogicka.Trim().ToUpperInvariant()) {
			case "ODOC":
				return "O" + sPrefix;
			case "DOC1":
				return sPrefix + "1";
			case "DOC12":
				return sPrefix + "12";
			default:
				return a_sLogicka;
			}
		}

		/// <summary>Opačný krok — skutočná tabuľka dokladu na logickú.</summary>
		public static string m_GenerickaTabulka(string a_sSkutocna, string a_sObjType)
		{
			// Reverse of m_RealnaTabulka: "oinv" with type "13" gives ODOC, and any other name is
			// returned as given.
			if (String.IsNullOrEmpty(a_sSkutocna)) {
				return "";
			}
			string sPrefix = m_Prefix(a_sObjType);
			if (sPrefix == null) {
				return a_sSkutocna;
			}
			string u = a_sSkutocna.Trim().ToUpperInvariant();
			if (u == ("O" + sPrefix).ToUpperInvariant()) {
				return "ODOC";
			}
			if (u == (sPrefix + "1").ToUpperInvariant()) {
				return "DOC1";
			}
			if (u == (sPrefix + "12").ToUpperInvariant()) {
				return "DOC12";
			}
			return a_sSkutocna;
		}

		/// <summary>Prefix tabuľky hlavičky dokladu daného druhu.</summary>
		public static string m_Prefix(string a_sObjType) {
			// The code is trimmed before matching; any other value, including null, gives null,
			// and every caller treats that as having no document tables.
			switch ((a_sObjType ?? "").Trim()) {
			case "13": return "INV";
			case "14": return "RIN";
			case "15": return "DLN";
			case "16": return "RDN";
			case "17": return "RDR";
			case "18": return "PCH";
			case "19": return "RPC";
			case "20": return "PDN";
			case "21": return "RPD";
			case "22": return "POR";
			case "23": return "QUT";
			case "203": return "DPI";
			case "204": return "DPO";
			case "165": return "CSI";
			case "166": return "CSV";
			case "163": return "CPI";
			case "164": return "CPV";
			default: return null;
			}
		}

		/// <summary>
		/// Returns a command the caller must dispose; if building the SQL text fails, the command
		/// is disposed and the error rethrown.
		/// </summary>
		private IDbCommand m_Prikaz(string a_sUid, Dictionary<string, string> a_dic) {
			if (_con == null) {
				throw new InvalidOperationException("Editor nie je pripojeny k databaze.");
			}
			if (a_dic == null) {
				a_dic = new Dictionary<string, string>();
				a_dic["DB"] = m_Schema();
			}
			IDbCommand c = _con.CreateCommand();
			try {
				c.CommandText = _sql.m_GetSelect(a_sUid, a_dic);
				c.CommandTimeout = 60;
				return c;
			}
			catch {
				c.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Unlike m_Prikaz, a null dictionary is passed straight to the provider.
		/// </summary>
		private object m_Skalar(string a_sUid, Dictionary<string, string> a_dic) {
			if (_con == null) {
				throw new InvalidOperationException("Editor nie je pripojeny k databaze.");
			}
			using (IDbCommand c = _con.CreateCommand()) {
				c.CommandText = _sql.m_GetSelect(a_sUid, a_dic);
				c.CommandTimeout = 60;
				return c.ExecuteScalar();
			}
		}

		/// <summary>
		/// Runs finished SQL text without parameters or a transaction, so a write and its later
		/// version bump commit separately.
		/// </summary>
		private void m_Vykonaj(string a_sSql) {
			if (_con == null) {
				throw new InvalidOperationException("Editor nie je pripojeny k databaze.");
			}
			using (IDbCommand c = _con.CreateCommand()) {
				c.CommandText = a_sSql;
				c.CommandTimeout = 60;
				c.ExecuteNonQuery();
			}
		}

		/// <summary>Schéma firemnej databázy pre SQL texty.</summary>
		private string m_Schema() {
			// Falls back to the connection's database and throws when neither is known; on MS SQL
			// the name is bracketed with ] doubled, so a]b becomes [a]]b], while HANA gets the
			// bare name.
			string sMeno = p_FiremnaDb;
			if (String.IsNullOrEmpty(sMeno) && _con != null) {
				sMeno = _con.Database;
			}
			if (String.IsNullOrEmpty(sMeno)) {
				throw new InvalidOperationException("Nie je znama firemna databaza.");
			}
			return _platform == DbPlatform.Hana ? sMeno : "[" + sMeno.Replace("]", "]]") + "]";
		}

		/// <summary>
		/// On MS SQL this gives only the bracketed table, resolved in the connection's current
		/// database; on HANA it is qualified with p_FiremnaDb.
		/// </summary>
		private string m_Tab(string a_sMeno) {
			return _platform == DbPlatform.Hana
				? "\"" + p_FiremnaDb + "\".\"" + a_sMeno + "\""
				: "[" + a_sMeno.Replace("]", "]]") + "]";
		}

		private string m_C(string a_sMeno) {
			// On MS SQL, "]" is doubled inside the brackets; on HANA, the name is simply wrapped
			// in double quotes.
			return _platform == DbPlatform.Hana ? "\"" + a_sMeno + "\"" : "[" + a_sMeno.Replace("]", "]]") + "]";
		}

		/// <summary>Plné meno tabuľky ([DB].dbo.[T]) pre metadátový dotaz.</summary>
		private string m_PlneMeno(string a_sMeno) {
			// Always uses the MS SQL three-part form, whatever the platform.
			return "[" + (p_FiremnaDb ?? "").Replace("]", "]]") + "].dbo.[" + a_sMeno.Replace("]", "]]") + "]";
		}

		private static string m_Q(string a_s) {
			// Null and empty both give NULL; other text becomes an N'' literal with apostrophes
			// doubled, so it's becomes N'it''s'.
			return String.IsNullOrEmpty(a_s) ? "NULL" : "N'" + a_s.Replace("'", "''") + "'";
		}

		private static string m_N(int a_i) {
			return a_i.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		private static string m_S(IDataReader a_rd, string a_sMeno) {
			// A missing column throws from GetOrdinal; m_SVolitelny turns that into an empty
			// string.
			int i = a_rd.GetOrdinal(a_sMeno);
			return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
		}

		private static string m_SVolitelny(IDataReader a_rd, string a_sMeno) {
			try {
				return m_S(a_rd, a_sMeno);
			}
			catch {
				return "";
			}
		}

		/// <summary>
		/// NULL and unparsable text both give 0; "12" gives 12, but "12.0" gives 0 because only
		/// integer syntax is accepted.
		/// </summary>
		private static int m_I(IDataReader a_rd, string a_sMeno) {
			int i = a_rd.GetOrdinal(a_sMeno);
			if (a_rd.IsDBNull(i)) {
				return 0;
			}
			int iVysledok;
			if (!int.TryParse(Convert.ToString(a_rd.GetValue(i)), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out iVysledok)) {
				return 0;
			}
			return iVysledok;
		}
	}
}
