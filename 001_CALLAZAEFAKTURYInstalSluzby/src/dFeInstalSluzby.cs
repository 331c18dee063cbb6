/*
 * Reads the installer's settings from command-line switches and optional key=value files, checks
 * them, and describes them for the console and the log. Optional settings are read from the
 * company database, and every step is logged through LogInstalacie. Parametre.m_Precitaj merges
 * file and command-line values into one case-insensitive dictionary, fills a Parametre object,
 * splits the role list and collects validation messages in a caller-supplied list instead of
 * throwing. NastaveniaZDb.m_Precitaj takes a filled Parametre, opens one connection and reads five
 * values from two settings tables, one query each; any failure leaves empty strings. Both readers
 * report through LogInstalacie, which writes to the console and, when possible, appends to a daily
 * log file.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;


namespace CALLAZA.EFAKTURY.InstalSluzby
{
	//==============================================================================
	// Log inštalácie.
	//
	// Každý riadok ide na konzolu a do denného súboru v CommonApplicationData.
	// ---------------------------------------------------------------------------
	public class LogInstalacie
	{
		/// <summary>
		/// Full path of the log file, or "" when the folder could not be made; m_Riadok then writes
		/// to the console only.
		/// </summary>
		readonly string _sSubor;

		/// <summary>
		/// The file name carries the date taken once here, so a run that crosses midnight keeps
		/// writing to the file of the day it started.
		/// </summary>
		public LogInstalacie()
		{
			string sDir = "";
			try
			{
				// Path.Combine with two segments is nested because .NET Framework callers often
				// target the two-argument overload; the result is
				// <CommonApplicationData>\brileMex\dFeFaktura.
				sDir = Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
					Path.Combine("brileMex", "dFeFaktura"));
				if (!Directory.Exists(sDir)) Directory.CreateDirectory(sDir);
				// A name like instalacia_20240131.log: digits of year, month and day in invariant
				// culture, so the name does not depend on the machine's locale.
				sDir = Path.Combine(sDir,
					"instalacia_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
			}
			catch { sDir = ""; }  // log nesmie zhodiť inštaláciu
			_sSubor = sDir;
		}


		public string p_Subor { get { return _sSubor; } }


		// ---------------------------------------------------------------------------

		public void m_Hlavicka(string a_sText)
		{
			// An empty line first, so that each section header stands apart in both the console
			// and the file.
			m_Riadok("");
			m_Riadok("=== " + a_sText + "   " +
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + " ===");
		}

		public void m_Riadok(string a_sText)
		{
			string sText = a_sText ?? "";
			Console.WriteLine(sText);
			// Checked after the console write, so output still appears when the file path could
			// not be built.
			if (_sSubor.Length == 0) return;
			try
			{
				// Opens, appends and closes the file on every line, so nothing is left unwritten
				// if the process stops abruptly; UTF-8 keeps accented text readable.
				File.AppendAllText(_sSubor, sText + Environment.NewLine, Encoding.UTF8);
			}
			catch { }                  // chyba logu NESMIE zhodiť inštaláciu
		}


		public void m_Blok(string a_sText)
		{
			// Null or empty text writes nothing at all, not even an empty line.
			if (string.IsNullOrEmpty(a_sText)) return;
			// CRLF is turned into LF before the split, so Windows and Unix line ends both give one
			// log line per text line; a trailing newline would give a trailing empty line, which
			// is why callers trim first.
			foreach (string sRiadok in a_sText.Replace("\r\n", "\n").Split('\n')) m_Riadok(sRiadok);
		}


		public void m_Chyba(string a_sText) { m_Riadok("CHYBA: " + a_sText); }

		/// <summary>Chyba aj so správou výnimky a jej vnútornej výnimky.</summary>
		public void m_Chyba(string a_sText, Exception a_ex)
		{
			// The seven spaces below line up the exception texts under the text after "CHYBA: ",
			// which is seven characters long; only one level of inner exception is printed.
			m_Riadok("CHYBA: " + a_sText);
			if (a_ex != null)
			{
				m_Riadok("       " + a_ex.Message);
				if (a_ex.InnerException != null) m_Riadok("       " + a_ex.InnerException.Message);
			}
		}
	} // trieda LogInstalacie




	//==============================================================================
	// Nastavenia aplikácie z firemnej databázy.
	//
	// Spoločná databáza a cesty (odosielanie, príjem, logy) sa čítajú z tabuliek
	// @CALLAZA_FNAS a @CALLAZA_FSERV firemnej databázy.
	// ---------------------------------------------------------------------------
	public class NastaveniaZDb
	{

		/// <summary>
		/// Every path and the common database start as "" rather than null, so m_Adresare, m_Popis
		/// and Length checks work even when nothing was read.
		/// </summary>
		public NastaveniaZDb()
		{
			p_CommonDb = "";
			p_CestaOdoslanie = "";
			p_CestaPrijem = "";
			p_CestaLog = "";
			p_CestaApiLog = "";
		}


		//==============================================================================

		public string p_CommonDb { get; set; }

		public string p_CestaOdoslanie { get; set; }

		public string p_CestaPrijem { get; set; }

		public string p_CestaLog { get; set; }

		public string p_CestaApiLog { get; set; }


		/// <summary>Pripojenie vyšlo. False = predvoľby ostanú, a tým sa nič nehádže.</summary>
		public bool p_Pripojene { get; set; }




		//==============================================================================
		// Zoznam adresárov pre parameter /adresare - oddelené bodkočiarkou, duplicity
		// vyhodené.
		// ---------------------------------------------------------------------------
		public string m_Adresare()
		{
			// The order is kept as sending, receiving, log, API log; a path is dropped if an
			// earlier one matches it ignoring case, e.g. "C:\xml", "c:\XML", "", "D:\log" give
			// "C:\xml;D:\log".
			List<string> lst = new List<string>();
			foreach (string sAdr in new string[] { p_CestaOdoslanie, p_CestaPrijem, p_CestaLog, p_CestaApiLog })
			{
				// Null and whitespace-only paths are treated as absent and skipped.
				string s = (sAdr ?? "").Trim();
				if (s.Length == 0) continue;
				bool bDuplicita = false;
				foreach (string t in lst)
				{
					if (string.Equals(t, s, StringComparison.OrdinalIgnoreCase)) { bDuplicita = true; break; }
				}
				if (!bDuplicita) lst.Add(s);
			}
			return string.Join(";", lst.ToArray());
		}


		// ---------------------------------------------------------------------------

		public string m_Popis()
		{
			StringBuilder sb = new StringBuilder();
			// Without a connection there is nothing to show, so the caller logs no summary block.
			if (!p_Pripojene) return "";

			// An empty common database value gets a readable note instead of an empty gap after
			// the label.
			sb.Append("  spoločná DB  ").AppendLine(p_CommonDb.Length == 0 ? "@CALLAZA_FNAS.U_CALLAZA_DBN je prázdne" : p_CommonDb);
			string sAdr = m_Adresare();
			sb.Append("  adresáre     ").AppendLine(sAdr.Length == 0 ? "v nastaveniach žiadne nie sú" : sAdr);
			return sb.ToString();
		}


		//==============================================================================
		// Prečíta nastavenia z firemnej databázy.
		//
		// Čo sa v nej nenájde, zostane prázdne. Keď sa nedá pripojiť, nehádže -
		// vráti predvoľby.
		// ---------------------------------------------------------------------------
		public static NastaveniaZDb m_Precitaj(Parametre a_par, LogInstalacie a_log)
		{
			// The object starts with empty values; each return below hands it back, possibly
			// untouched.
			NastaveniaZDb oNas = new NastaveniaZDb();
			a_log.m_Riadok("");
			a_log.m_Riadok("--- nastavenia z firemnej databázy ---");

			bool bHana = a_par.p_Hana;
			// Without a company database or server there is nothing to connect to, so the defaults
			// are returned with p_Pripojene still false.
			if (a_par.p_CompanyDb.Length == 0 || a_par.p_Server.Length == 0)
			{
				a_log.m_Riadok("  nie je zadaná firemná databáza alebo server - nečíta sa.");
				return oNas;
			}
			// HANA bez uživateľa a hesla na čítanie sa neotvorí.
			if (bHana && a_par.p_SqlUser.Length == 0)
			{
				a_log.m_Riadok("  HANA - nie je zadaný používateľ, nečíta sa.");
				return oNas;
			}

			// The connection string is chosen by platform; for SQL Server the user and password
			// are passed on even when empty, and the shown code gives no further meaning to that
			// case.
			string sRetazec = bHana
				? DbTovaren.m_RetazecHana(a_par.p_Server, a_par.p_CompanyDb, a_par.p_SqlUser, a_par.p_SqlHeslo)
				: DbTovaren.m_RetazecMsSql(a_par.p_Server, a_par.p_CompanyDb, a_par.p_SqlUser, a_par.p_SqlHeslo);

			try
			{
				// One connection serves all five reads; the using block closes it even when a read
				// fails.
				using (IDbConnection con = DbTovaren.m_Spojenie(bHana ? DbPlatform.Hana : DbPlatform.MsSql, sRetazec))
				{
					con.Open();
					// Set right after Open succeeds, before any field is read, so a connection
					// that works but finds no tables still counts as connected.
					oNas.p_Pripojene = true;

					oNas.p_CommonDb = m_Pole(con, bHana, a_par.p_CompanyDb, "@CALLAZA_FNAS", "U_CALLAZA_DBN", a_log);
					oNas.p_CestaOdoslanie = m_Pole(con, bHana, a_par.p_CompanyDb, "@CALLAZA_FNAS", "U_CALLAZA_PATHO", a_log);
					oNas.p_CestaPrijem = m_Pole(con, bHana, a_par.p_CompanyDb, "@CALLAZA_FNAS", "U_CALLAZA_PATHP", a_log);
					oNas.p_CestaLog = m_Pole(con, bHana, a_par.p_CompanyDb, "@CALLAZA_FSERV", "U_CALLAZA_LOGP1", a_log);
					oNas.p_CestaApiLog = m_Pole(con, bHana, a_par.p_CompanyDb, "@CALLAZA_FSERV", "U_CALLAZA_LOGP2", a_log);
				}
				// TrimEnd drops the final newline from m_Popis, which m_Blok would otherwise log
				// as an extra empty line.
				a_log.m_Blok(oNas.m_Popis().TrimEnd());
			}
			catch (Exception ex)
			{
				// Nehádzať: predvoľby zostanú prázdne.
				a_log.m_Riadok("  nepripojilo sa (" + ex.Message + ")");
				// Only creating or opening the connection can land here, because m_Pole catches
				// its own errors.
				a_log.m_Riadok("  predvoľby zostanú prázdne - nič sa nehádza.");
			}
			return oNas;
		}


		//==============================================================================
		// Jedno pole. Chýbajúca tabuľka alebo stĺpec nie je chyba - vráti sa "".
		// ---------------------------------------------------------------------------
		static string m_Pole(IDbConnection a_con, bool a_bHana, string a_sDb, string a_sTab, string a_sPole, LogInstalacie a_log)
		{
			// Declared outside the try so the catch block can log the exact query that failed.
			string sSql = "";
			try
			{
				using (IDbCommand cmd = a_con.CreateCommand())
				{
					// Apostrophes and closing brackets are doubled for the SQL Server text below,
					// where names sit inside a quoted literal and inside [ ] brackets.
					string sTab = a_sTab.Replace("'", "''").Replace("]", "]]");
					string sPole = a_sPole.Replace("'", "''").Replace("]", "]]");
					string sDb = a_sDb.Replace("'", "''").Replace("]", "]]");

					if (a_bHana)
					{
						// HANA names are quoted with double quotes, so only those are doubled; the
						// query has no row limit and ExecuteScalar takes the first column of the
						// first row.
						sSql = "SELECT TRIM(COALESCE(\"" + a_sPole.Replace("\"", "\"\"") + "\", '')) " +
							"FROM \"" + a_sDb.Replace("\"", "\"\"") + "\".\"" + a_sTab.Replace("\"", "\"\"") + "\"";
					}
					else
					{
						// COL_LENGTH gives NULL when the table or column is missing; the SELECT
						// runs through EXEC only when it exists, so a missing column is not an
						// error, no result set comes back, ExecuteScalar yields null and the
						// method returns "".
						sSql = "IF COL_LENGTH('" + sDb + ".dbo.[" + sTab + "]', '" + sPole + "') IS NOT NULL " +
							"EXEC('SELECT TOP 1 LTRIM(RTRIM(ISNULL([" + sPole + "], ''''))) " +
							"FROM [" + sDb + "].dbo.[" + sTab + "] WITH (NOLOCK)')";
					}

					cmd.CommandText = sSql;
					// Fifteen seconds per query, so five fields wait at most about 75 seconds on a
					// stalled server.
					cmd.CommandTimeout = 15;
					object o = cmd.ExecuteScalar();
					// Both null (no row or no result set) and DBNull (a NULL cell) become "".
					return (o == null || o == DBNull.Value) ? "" : Convert.ToString(o).Trim();
				}
			}
			catch (Exception ex)
			{
				// The log may be null here, so a failed read can still return "" quietly.
				if (a_log != null)
				{
					a_log.m_Riadok("  " + a_sTab + "." + a_sPole + " sa nedalo prečítať - zostáva prázdne (" + ex.Message + ")");
					a_log.m_Riadok("    " + sSql);
				}
				return "";
			}
		}

	} // trieda NastaveniaZDb




	//==============================================================================
	// Parametre príkazového riadka.
	//
	// Tvar: /kľúč=hodnota, kľúč bez ohľadu na veľkosť písma.
	//   /firma=SBO_brileMex_PROD
	//   /rola=SEND|STAT|RECV|GEN   viac rolí oddeľ čiarkou; prázdne = jedna služba
	//                              robí všetko (meno bez prípony)
	//   /zdroj=C:\...\Svc
	//   /addonpath=...    odkiaľ si služba pri každom štarte preberá novšie knižnice;
	//                     prázdne = to isté čo /zdroj, "-" = preberanie vypnuté
	//   /zaklad=C:\ProgramCALLAZA\dFeFaktura
	//   /common=DF_Common
	//   /server=SQLSERVER
	//   /licencny=SERVER:30000   licenčný server SAP (AppServer v .config)
	//   /sld=SERVER:40000        SLD (SldServer); INÝ port než licenčný
	//   /restport=8731           port REST rozhrania (RestPort); každá inštancia svoj
	//   /platforma=MsSql|Hana
	//   /kurierapi=C:\...\KurierApiDllvDotNet4.dll
	//   /sqluser=meno         /sqlheslo=   (prázdne = prihlásenie Windows)
	//   /konto=DOMENA\meno    /kontoheslo=
	//   /adresare=c:\xml;\\server\prilohy
	//   /upgrade              LEN vymení súbory existujúcej inštancie - .config,
	//                         registrácia ani konto sa nedotknú. Stačí /firma,
	//                         /rola a /zdroj.
	//   /over                 len povie, čo by urobil, a skončí
	//   /parametre=subor.txt  v súbore kľúč=hodnota, jeden na riadok (# je komentár)
	//
	// Heslá na príkazový riadok NEPATRIA - vidno ich v zozname procesov. Buď v
	// súbore /parametre, alebo ich program vypýta na konzole.
	// ---------------------------------------------------------------------------
	public class Parametre
	{

		/// <summary>
		/// Defaults give a complete object: base folder and platform MsSql are preset, all other
		/// text is "", and lists are empty until m_Precitaj and m_Role fill them.
		/// </summary>
		public Parametre()
		{
			p_Zaklad = @"C:\ProgramCALLAZA\dFeFaktura";
			p_CommonDb = "";
			p_Platforma = "MsSql";
			p_Adresare = new List<string>();
			p_CompanyDb = "";
			p_Zdroj = "";
			p_AddOnPath = "";
			p_Server = "";
			p_LicencnyServer = "";
			p_KurierApi = "";
			p_Sld = "";
			p_SapDbTyp = "";
			p_SqlUser = "";
			p_SqlHeslo = "";
			p_Konto = "";
			p_KontoHeslo = "";
			p_Rola = "";
			p_RestPort = "";
			p_Roly = new List<string>();
		}


		//==============================================================================

		public string p_CompanyDb { get; set; }

		public string p_Rola { get; set; }


		/// <summary>
		/// Všetky roly. Prvá je prítomná vždy - "" znamená, že sa nainštaluje
		/// jedna služba robiaca všetko a dostane meno bez prípony.
		/// </summary>
		public IList<string> p_Roly { get; private set; }


		// zdroj: odkiaľ sa kopíruje
		public string p_Zdroj { get; set; }

		// addonpath: odkiaľ si služba preberá novšie knižnice
		public string p_AddOnPath { get; set; }


		/// <summary>
		/// Cesta z /addonpath. Prázdne znamená "to isté čo /zdroj",
		/// "-" vypína preberanie a vráti "".
		/// </summary>
		public string m_AddOnPath()
		{
			// Examples: "-" gives "" (updates off), "  " gives p_Zdroj, "D:\AddOn" gives
			// "D:\AddOn".
			string sCesta = (p_AddOnPath ?? "").Trim();
			if (sCesta == "-") return "";
			if (sCesta.Length > 0) return sCesta;
			return p_Zdroj;
		}


		/// <summary>Základ, do ktorého príde podadresár inštancie.</summary>
		public string p_Zaklad { get; set; }

		public string p_CommonDb { get; set; }

		public string p_Server { get; set; }

		public string p_LicencnyServer { get; set; }

		/// <summary>Port REST rozhrania služby.</summary>
		public string p_RestPort { get; set; }

		public string p_Sld { get; set; }

		public string p_Platforma { get; set; }

		/// <summary>DI-API typ pripojenia.</summary>
		public string p_SapDbTyp { get; set; }

		public string p_KurierApi { get; set; }


		public string p_SqlUser { get; set; }

		public string p_SqlHeslo { get; set; }


		public string p_Konto { get; set; }

		public string p_KontoHeslo { get; set; }


		public IList<string> p_Adresare { get; private set; }


		public bool p_LenOver { get; set; }

		public bool p_Vynut { get; set; }

		/// <summary>Nainštaluje, ale nespustí.</summary>
		public bool p_Nespustat { get; set; }

		/// <summary>
		/// Len výmena dlls/exe v existujúcej inštancii. .config, registrácia v SAP
		/// ani konto sa nedotknú a na nič sa nepýta - preto stačí /firma, /rola
		/// a /zdroj.
		/// </summary>
		public bool p_Upgrade { get; set; }

		/// <summary>
		/// Matching ignores case, so "hana" and "HANA" both count; any other value counts as not
		/// HANA.
		/// </summary>
		public bool p_Hana { get { return string.Equals(p_Platforma, "Hana", StringComparison.OrdinalIgnoreCase); } }


		// ---------------------------------------------------------------------------

		public string m_Cielovy()
		{
			// rola je v podadresári - viď InstalaciaSluzby.m_MenoSluzby
			// prázdna rola = jedna služba robiaca všetko, adresár bez prípony.
			string sAdr = p_CompanyDb;
			// The role goes through InstalaciaSluzby.m_Rola, as for the service name, so folder
			// and service name are built from the same role text.
			string sR = InstalaciaSluzby.m_Rola(p_Rola);
			// With company FIRMA and role SEND the folder is <base>\FIRMA_SEND; with an empty role
			// it is <base>\FIRMA.
			if (sR.Length > 0) sAdr = sAdr + "_" + sR;
			return Path.Combine(p_Zaklad, sAdr);
		}


		public string m_MenoSluzby()
		{
			return InstalaciaSluzby.m_MenoSluzby(p_CompanyDb, p_Rola);
		}


		public string m_MenoKurierApi()
		{
			// The HANA variant of the library name is chosen by platform alone, no matter what
			// /kurierapi holds.
			return p_Hana ? "KurierApiDllvDotNet4H.dll" : "KurierApiDllvDotNet4.dll";
		}




		//==============================================================================

		public static Parametre m_Precitaj(string[] a_args, IList<string> a_lstChyby)
		{
			// Keys are compared ignoring case, so /Firma and /FIRMA set the same entry, and a
			// later setting overwrites an earlier one.
			Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			//-----------------------------------------------------------------------
			// najprv súbor, aby príkazový riadok prebil, čo je v ňom
			foreach (string sArg in a_args)
			{
				string sKluc, sHodn;
				// Only /parametre switches count in this pass; with several files, a key in a
				// later file overwrites one from an earlier file.
				if (!m_Rozober(sArg, out sKluc, out sHodn)) continue;
				if (!string.Equals(sKluc, "parametre", StringComparison.OrdinalIgnoreCase)) continue;
				m_ZoSuboru(sHodn, dic, a_lstChyby);
			}

			// Second pass over the same arguments: values given directly now overwrite file
			// values, and only here are unreadable arguments reported, so each is reported once.
			foreach (string sArg in a_args)
			{
				string sKluc, sHodn;
				if (!m_Rozober(sArg, out sKluc, out sHodn))
				{
					a_lstChyby.Add("Nerozumiem parametru: " + sArg);
					continue;
				}
				if (string.Equals(sKluc, "parametre", StringComparison.OrdinalIgnoreCase)) continue;
				// Command-line values keep their quotes stripped by m_Rozober; file values go in
				// as written.
				dic[sKluc] = sHodn;
			}

			//-----------------------------------------------------------------------
			Parametre par = new Parametre();

			// m_Daj returns the default for a missing or blank key, so "/firma=" leaves the
			// company database empty and m_Skontroluj reports it.
			par.p_CompanyDb = m_Daj(dic, "firma", par.p_CompanyDb).Trim();
			par.p_Rola = m_Daj(dic, "rola", par.p_Rola).Trim();
			par.p_Zdroj = m_Daj(dic, "zdroj", par.p_Zdroj).Trim();
			par.p_AddOnPath = m_Daj(dic, "addonpath", par.p_AddOnPath).Trim();

			par.p_Zaklad = m_Daj(dic, "zaklad", par.p_Zaklad).Trim();
			par.p_CommonDb = m_Daj(dic, "common", par.p_CommonDb).Trim();
			par.p_Server = m_Daj(dic, "server", par.p_Server).Trim();
			par.p_LicencnyServer = m_Daj(dic, "licencny", par.p_LicencnyServer).Trim();
			par.p_RestPort = m_Daj(dic, "restport", par.p_RestPort).Trim();
			par.p_Sld = m_Daj(dic, "sld", par.p_Sld).Trim();

			par.p_Platforma = m_Daj(dic, "platforma", par.p_Platforma).Trim();
			par.p_SapDbTyp = m_Daj(dic, "sapdbtyp", par.p_SapDbTyp).Trim();
			par.p_KurierApi = m_Daj(dic, "kurierapi", par.p_KurierApi).Trim();

			par.p_SqlUser = m_Daj(dic, "sqluser", par.p_SqlUser).Trim();
			// Passwords take no extra Trim, though m_Daj already returns a trimmed value.
			par.p_SqlHeslo = m_Daj(dic, "sqlheslo", par.p_SqlHeslo);
			par.p_Konto = m_Daj(dic, "konto", par.p_Konto).Trim();
			par.p_KontoHeslo = m_Daj(dic, "kontoheslo", par.p_KontoHeslo);

			// A flag is on when present with no value, with an empty value, or with 1, true or
			// ano; e.g. /over=0 leaves it off.
			par.p_LenOver = m_JeZapnute(dic, "over");
			par.p_Nespustat = m_JeZapnute(dic, "nespustat");
			par.p_Vynut = m_JeZapnute(dic, "vynut");
			par.p_Upgrade = m_JeZapnute(dic, "upgrade");

			// Semicolon-separated paths; blank pieces such as the end of "c:\xml;" are skipped.
			foreach (string sA in m_Daj(dic, "adresare", "").Split(';'))
			{
				if (sA.Trim().Length > 0) par.p_Adresare.Add(sA.Trim());
			}

			// m_Role must run before m_Skontroluj and before m_Cielovy or m_MenoSluzby, since it
			// replaces p_Rola with the first valid role.
			par.m_Role(par.p_Rola, a_lstChyby);
			par.m_Skontroluj(a_lstChyby);
			return par;
		}


		// ---------------------------------------------------------------------------

		public void m_Role(string a_sZoznam, IList<string> a_lstChyby)
		{
			// Cleared so that calling the method again replaces the list rather than adding to it.
			p_Roly.Clear();
			// Null is treated as "", which splits into one empty role, meaning a single service
			// that does everything.
			foreach (string sRola in (a_sZoznam ?? "").Split(','))
			{
				// The value returned by InstalaciaSluzby.m_Rola is what gets checked and stored; a
				// bad role is reported and skipped, and a repeated role is kept once.
				string s = InstalaciaSluzby.m_Rola(sRola);
				// prázdne = jedna služba robí všetko (meno bez prípony).
				if (s.Length > 0 && s != "SEND" && s != "STAT" && s != "RECV" && s != "GEN")
				{
					a_lstChyby.Add("Rola môže byť SEND, STAT, RECV, GEN alebo prázdna (= jedna služba robí všetko), nie '" + sRola.Trim() + "'.");
				}
				else if (!p_Roly.Contains(s))
				{
					p_Roly.Add(s);
				}
			}

			// When every entry was invalid the list would be empty, so "" is added to keep the
			// rule that a first role always exists.
			if (p_Roly.Count == 0) p_Roly.Add("");
			// Only the first role drives the target folder and service name; e.g. "STAT,SEND"
			// gives STAT if m_Rola returns those names unchanged.
			p_Rola = p_Roly[0];
		}


		public void m_Skontroluj(IList<string> a_lstChyby)
		{
			// Company database and source are required in every mode, upgrade included.
			if (p_CompanyDb.Length == 0) a_lstChyby.Add("Chýba /firma - firemná databáza inštancie.");
			if (p_Zdroj.Length == 0) a_lstChyby.Add("Chýba /zdroj - odkiaľ sa kopírujú súbory služby.");

			// pri upgrade sa platforma ani nepíše do .config - overovať ju by
			// upgrade zhodilo na parametri, ktorý sa nepoužije.
			if (p_Upgrade) return;

			if (!string.Equals(p_Platforma, "MsSql", StringComparison.OrdinalIgnoreCase) && !p_Hana)
			{
				a_lstChyby.Add("Platforma môže byť MsSql alebo Hana, nie '" + p_Platforma + "'.");
			}
			if (p_Hana && p_SqlUser.Length == 0)
			{
				a_lstChyby.Add("HANA nepozná prihlásenie Windows - zadaj /sqluser.");
			}
		}


		//==============================================================================

		static void m_ZoSuboru(string a_sCesta, IDictionary<string, string> a_dic, IList<string> a_lstChyby)
		{
			try
			{
				// A missing file is recorded as an error and the command-line values still apply.
				if (!File.Exists(a_sCesta))
				{
					a_lstChyby.Add("Súbor s parametrami neexistuje: " + a_sCesta);
					return;
				}
				// ReadAllLines reads the whole file before the loop, so a read error adds no
				// entries at all.
				foreach (string sRiadok in File.ReadAllLines(a_sCesta, Encoding.UTF8))
				{
					string s = sRiadok.Trim();
					// Blank lines and lines starting with # are skipped after trimming, so an
					// indented # is a comment too.
					if (s.Length == 0 || s[0] == '#') continue;
					int n = s.IndexOf('=');
					// Lines with no '=' or with '=' first, which would give an empty key, are
					// ignored without a message.
					if (n <= 0) continue;
					// The value is everything after the first '=', so a password containing '='
					// stays whole; quotes are not stripped here.
					a_dic[s.Substring(0, n).Trim()] = s.Substring(n + 1).Trim();
				}
			}
			catch (Exception ex)
			{
				a_lstChyby.Add("Súbor s parametrami sa nedá prečítať: " + ex.Message);
			}
		}


		/// <summary>"/firma=ABC" alebo "-firma=ABC" alebo "/nespustat".</summary>
		static bool m_Rozober(string a_s, out string a_sKluc, out string a_sHodnota)
		{
			a_sKluc = "";
			a_sHodnota = "";
			string s = (a_s ?? "").Trim();
			// The argument must start with / or - and have at least one more character, so "/" or
			// "firma=X" is not understood.
			if (s.Length < 2 || (s[0] != '/' && s[0] != '-')) return false;
			s = s.Substring(1);
			int n = s.IndexOf('=');
			// A bare switch such as /nespustat gets the value "1", which m_JeZapnute counts as on.
			if (n < 0)
			{
				a_sKluc = s.Trim();
				a_sHodnota = "1";
			}
			else
			{
				a_sKluc = s.Substring(0, n).Trim();
				// Surrounding quotes are removed, so -zdroj="C:\My Svc" gives C:\My Svc.
				a_sHodnota = s.Substring(n + 1).Trim().Trim('"');
			}
			// "/=x" gives an empty key and is rejected like any other unreadable argument.
			return a_sKluc.Length > 0;
		}


		static string m_Daj(IDictionary<string, string> a_dic, string a_sKluc, string a_sPredvolene)
		{
			string s;
			// Whitespace-only values count as not given, so the default wins.
			return (a_dic.TryGetValue(a_sKluc, out s) && s.Trim().Length > 0) ? s.Trim() : a_sPredvolene;
		}


		static bool m_JeZapnute(IDictionary<string, string> a_dic, string a_sKluc)
		{
			string s;
			// An absent key is off, however the flag's default is described.
			if (!a_dic.TryGetValue(a_sKluc, out s)) return false;
			s = (s ?? "").Trim();
			return s.Length == 0 || s == "1" || string.Equals(s, "true", StringComparison.OrdinalIgnoreCase)
				|| string.Equals(s, "ano", StringComparison.OrdinalIgnoreCase);
		}


		// ---------------------------------------------------------------------------

		public string m_Popis()
		{
			// Lines are label plus value for the console and the log; m_MenoSluzby and m_Cielovy
			// use the current p_Rola, so this belongs after m_Role.
			StringBuilder sb = new StringBuilder();
			sb.Append("firma      ").AppendLine(p_CompanyDb);
			sb.Append("rola       ").AppendLine(InstalaciaSluzby.m_PopisRoly(p_Rola));
			sb.Append("služba     ").AppendLine(m_MenoSluzby());
			sb.Append("zdroj      ").AppendLine(p_Zdroj);
			sb.Append("cieľ       ").AppendLine(m_Cielovy());
			// Pri upgrade sa platforma, servery ani heslá nepoužijú - .config ostáva,
			// ako je. Ukázať ich tu by len zmiatlo, čo sa v skutočnosti zmení.
			if (p_Upgrade)
			{
				// In upgrade mode the text stops here, so server, platform and account are not
				// shown.
				sb.AppendLine("REŽIM      UPGRADE - vymenia sa LEN súbory; .config, registrácia");
				sb.AppendLine("           ani konto sa nemenia");
				if (p_LenOver) sb.AppendLine("REŽIM      len overenie, nič sa nemení");
				return sb.ToString();
			}
			// cesta sa ukáže taká, aká bude; prázdna = preberanie vypnuté.
			sb.Append("AddOn      ").AppendLine(m_AddOnPath().Length == 0 ? "preberanie knižníc pri štarte VYPNUTÉ" : m_AddOnPath());
			sb.Append("common     ").AppendLine(p_CommonDb);
			sb.Append("platforma  ").AppendLine(p_Platforma);
			if (p_Server.Length > 0) sb.Append("server     ").AppendLine(p_Server);
			if (p_LicencnyServer.Length > 0) sb.Append("licencny   ").AppendLine(p_LicencnyServer);
			if (p_RestPort.Length > 0) sb.Append("restport   ").AppendLine(p_RestPort);
			if (p_Sld.Length > 0) sb.Append("SLD        ").AppendLine(p_Sld);
			if (p_SapDbTyp.Length > 0) sb.Append("DI-API typ ").AppendLine(p_SapDbTyp);
			// Only whether a password exists is shown, never the password itself.
			sb.Append("SQL        ").AppendLine(p_SqlUser.Length == 0 ? "prihlásenie Windows (konto služby)" : p_SqlUser + (p_SqlHeslo.Length == 0 ? "  BEZ HESLA" : "  s heslom"));
			// An empty account is shown as LocalSystem.
			sb.Append("konto      ").AppendLine(p_Konto.Length == 0 ? "LocalSystem" : p_Konto);
			foreach (string sA in p_Adresare) sb.Append("adresár    ").AppendLine(sA);
			if (p_LenOver) sb.AppendLine("REŽIM      len overenie, nič sa nemení");
			if (p_Nespustat) sb.AppendLine("REŽIM      nespúšťať po inštalácii");
			return sb.ToString();
		}


		public static string m_Navod()
		{
			// Fixed text that does not read any parsed values; the keys listed must match the
			// names m_Precitaj looks up.
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("dFeInstalSluzby - inštalácia služby dFeFaktura");
			sb.AppendLine();
			sb.AppendLine("  /firma=SBO_brileMex_PROD      firemná databáza (povinné)");
			sb.AppendLine("  /rola=SEND|STAT|RECV|GEN   viac rolí oddeľ čiarkou;");
			sb.AppendLine("                             prázdne alebo VSETKO = jedna služba");
			sb.AppendLine("                             robí všetko (meno bez prípony)");
			sb.AppendLine("  /zdroj=C:\\...\\Svc          odkiaľ kopírovať (povinné)");
			sb.AppendLine("  /addonpath=C:\\...\\AddOn    odkiaľ si služba pri každom štarte");
			sb.AppendLine("                             preberá novšie knižnice;");
			sb.AppendLine("                             prázdne = to isté čo /zdroj,");
			sb.AppendLine("                             /addonpath=- preberanie vypne");
			sb.AppendLine("  /zaklad=C:\\ProgramCALLAZA\\dFeFaktura");
			sb.AppendLine("  /common=DF_Common          spoločná databáza; bez nej");
			sb.AppendLine("                             sa pri pýtaní ponúkne");
			sb.AppendLine("                             @CALLAZA_FNAS.U_CALLAZA_DBN, a keď");
			sb.AppendLine("                             ani tá nie je, zostane prázdna");
			sb.AppendLine("  /server=SQLSERVER          DataSource do .config");
			sb.AppendLine("  /licencny=SERVER:30000     licenčný server SAP -> AppServer;");
			sb.AppendLine("                             bez neho sa služba do SAP neprihlási");
			sb.AppendLine("  /sld=SERVER:40000          SLD -> SldServer; INÝ port než licenčný,");
			sb.AppendLine("                             bez neho -4009 Failed to connect SLD");
			sb.AppendLine("  /restport=8731             port REST rozhrania -> RestPort;");
			sb.AppendLine("                             KAŽDÁ inštancia musí mať svoj vlastný");
			sb.AppendLine("  /platforma=MsSql|Hana");
			sb.AppendLine("  /sapdbtyp=dst_MSSQL2019    typ DB servera pre DI-API -> SapDbServerType");
			sb.AppendLine("  /kurierapi=C:\\...\\KurierApiDllvDotNet4.dll");
			sb.AppendLine("  /sqluser=meno              prázdne = prihlásenie Windows");
			sb.AppendLine("  /konto=DOMENA\\meno         prázdne = LocalSystem");
			sb.AppendLine("  /adresare=c:\\xml;\\\\server\\prilohy");
			sb.AppendLine("                             bez neho sa pri pýtaní ponúknu");
			sb.AppendLine("                             PATHO, PATHP, LOGP1, LOGP2");
			sb.AppendLine("                             z nastavení firmy");
			sb.AppendLine("  /upgrade                   LEN vymení súbory existujúcej");
			sb.AppendLine("                             inštancie - .config, registrácia");
			sb.AppendLine("                             ani konto sa nedotknú a na nič");
			sb.AppendLine("                             sa nepýta. Bežiacu službu zastaví");
			sb.AppendLine("                             a spustí späť; zastavenú nechá tak.");
			sb.AppendLine("                             Keď služba neexistuje, NEINŠTALUJE.");
			sb.AppendLine("                             Stačí /firma, /rola a /zdroj.");
			sb.AppendLine("  /over                      len povie, čo by urobil");
			sb.AppendLine("  /vynut                     inštaluje aj keď predpoklady nesedia");
			sb.AppendLine("  /nespustat                 nainštaluje, ale nespustí");
			sb.AppendLine("  /parametre=subor.txt       kľúč=hodnota, jeden na riadok");
			sb.AppendLine();
			sb.AppendLine("HESLÁ NA PRÍKAZOVÝ RIADOK NEPATRIA - vidno ich v zozname");
			sb.AppendLine("procesov. Buď v súbore /parametre (sqlheslo=, kontoheslo=),");
			sb.AppendLine("alebo ich program vypýta na konzole.");
			sb.AppendLine();
			sb.AppendLine("Návratové kódy: 0 hotovo, 1 zlé parametre,");
			sb.AppendLine("2 nebeží ako správca, 3 inštalácia zlyhala,");
			sb.AppendLine("4 zastavené na predpokladoch.");
			return sb.ToString();
		}

	} // trieda Parametre


} // koniec namespace
