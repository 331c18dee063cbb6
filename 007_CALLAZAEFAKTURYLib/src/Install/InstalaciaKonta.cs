/*
 * Gives a supplier login access to its company database and to the shared databases, on MS SQL
 * Server or SAP HANA, and checks what that login can already do. m_Zaruc creates the login or user
 * if it is absent. It then grants SELECT on the shared, company and SBO common databases and write
 * rights on the rule and run tables, copies roles from the company's derived _RW account, and lets
 * the _RW and _RO accounts read the shared database. Each action appends one InstalaciaKrok, so a
 * failure is recorded and the next step still runs; the exception is a failed login creation,
 * which ends the run. All statements run on the caller's connection through m_Cislo and m_Vykonaj,
 * which open it on demand.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;


namespace CALLAZA.EFAKTURY.Lib.Install
{
	/// <summary>
	/// Založenie prístupu dodávateľovi do JEHO databázy.
	/// </summary>
	public static class InstalaciaKonta
	{
		/// <summary>
		/// m_Zisti checks these rule tables for INSERT, UPDATE and DELETE, and both grant paths
		/// grant those rights on them; the run tables below get the same grants but are not checked
		/// by m_Zisti.
		/// </summary>
		public static readonly string[] i_asTabulkyPravidiel = new string[] { "@CALLAZA_FEXTSPP", "@CALLAZA_FEXTSPP1", "@CALLAZA_FPREV" };
		public static readonly string[] i_asTabulkyBehu = new string[] { "@CALLAZA_FXMLIO", "@CALLAZA_FXMLIO1", "@CALLAZA_FSBEH", "@CALLAZA_FSPOK", "@CALLAZA_FNAS", "@CALLAZA_FSERV" };

		/// <summary>
		/// Reports what the login may do without changing anything. A missing login returns with
		/// every other flag left at its default. On HANA the flags are set true without any check.
		/// On MS SQL each database's SELECT is tested, and writing rules counts as allowed only
		/// when every rule table has all three rights.
		/// </summary>
		public static KontoPrava m_Zisti(IDbConnection a_con, string a_sCommon, string a_sFirma, string a_sUser)
		{
			KontoPrava prava = new KontoPrava();
			prava.p_JePrihlasenie = m_JePrihlasenie(a_con, a_sUser);
			if (!prava.p_JePrihlasenie) return prava;

			if (m_Hana(a_con))
			{
				prava.p_SelectCommon = true;
				prava.p_SelectFirma = true;
				prava.p_ZapisPravidla = true;
				return prava;
			}

			prava.p_SelectCommon = m_MaDbPravo(a_con, a_sCommon, a_sUser, "SELECT");
			prava.p_SelectFirma = m_MaDbPravo(a_con, a_sFirma, a_sUser, "SELECT");

			prava.p_ZapisPravidla = true;
			foreach (string sTab in i_asTabulkyPravidiel)
				foreach (string sPravo in new string[] { "INSERT", "UPDATE", "DELETE" })
					if (!m_MaObjektPravo(a_con, a_sFirma, a_sUser, sTab, sPravo))
					{
						// Once one right is missing the flag stays false. break leaves only the
						// inner loop, so later tables are still queried, but nothing sets the flag
						// back to true.
						prava.p_ZapisPravidla = false;
						break;
					}
			return prava;
		}

		private static bool m_Hana(IDbConnection a_con)
		{
			return CALLAZA.EFAKTURY.Lib.Data.DbTovaren.m_Platforma(a_con) == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana;
		}

		/// <summary>
		/// Meno prihlásenia/používateľa na zapísanie do SQL-u.
		/// </summary>
		private static string m_MenoUzivatela(IDbConnection a_con, string a_s)
		{
			// On HANA a plain name such as ABC_1 is written as is. Any other name, and every name
			// on MS SQL, is quoted by m_Zatv.
			if (m_Hana(a_con) && m_JeHolyIdentifikator(a_s))
				return (a_s ?? "").Trim();
			return m_Zatv(a_con, a_s);
		}

		private static bool m_JeHolyIdentifikator(string a_s)
		{
			string s = (a_s ?? "").Trim();
			// A plain name has 1 to 127 characters after trimming, does not start with a digit,
			// and contains only letters, digits and underscores. "dodavatel_1" passes, while "1x"
			// and "a-b" fail. char.IsLetterOrDigit also accepts non-ASCII letters.
			if (s.Length == 0 || s.Length > 127) return false;
			if (char.IsDigit(s[0])) return false;
			foreach (char c in s) if (!char.IsLetterOrDigit(c) && c != '_') return false;
			return true;
		}

		// ──────────────────────────────────────────────────────────────────
		// Názov objektu v príkaze: MS SQL chce zátvorky a zdvojí vnútorné ],
		// HANA chce dvojité úvodzovky.
		// ──────────────────────────────────────────────────────────────────
		private static string m_Zatv(IDbConnection a_con, string a_s)
		{
			string s = a_s ?? "";
			// Doubling the closing quote character keeps the whole name as one identifier, e.g.
			// a]b becomes [a]]b].
			return m_Hana(a_con) ? "\"" + s.Replace("\"", "\"\"") + "\"" : "[" + s.Replace("]", "]]") + "]";
		}

		// Literál v SQL príkaze: N'…' pre MS SQL, '…' pre HANA.
		private static string m_Lit(IDbConnection a_con, string a_s)
		{
			// The N prefix makes MS SQL read the literal as Unicode, and single quotes are
			// doubled: O'Neil becomes N'O''Neil'.
			return (m_Hana(a_con) ? "'" : "N'") + (a_s ?? "").Replace("'", "''") + "'";
		}

		/// <summary>
		/// Existuje také prihlásenie (používateľ)?
		/// </summary>
		public static bool m_JePrihlasenie(IDbConnection a_con, string a_sUser)
		{
			try
			{
				// HANA matches the name against SYS.USERS case-insensitively. MS SQL uses
				// SUSER_ID, which is null when no such login exists. Any query error is reported
				// as "no login".
				if (m_Hana(a_con))
					return m_Cislo(a_con, "SELECT COUNT(*) FROM SYS.USERS WHERE UPPER(USER_NAME) = UPPER(" + m_Lit(a_con, a_sUser) + ")") > 0;
				return m_Cislo(a_con, "SELECT CASE WHEN SUSER_ID(" + m_Lit(a_con, a_sUser) + ") IS NULL THEN 0 ELSE 1 END") == 1;
			}
			catch
			{
				return false;
			}
		}

		public static IList<InstalaciaKrok> m_Zaruc(
			IDbConnection a_con, string a_sCommon, string a_sFirma, string a_sUser, string a_sHeslo)
		{
			// This overload passes MsSql, which only selects the SBO common database name.
			return m_Zaruc(a_con, a_sCommon, a_sFirma, a_sUser, a_sHeslo, CALLAZA.EFAKTURY.Lib.Data.DbPlatform.MsSql);
		}

		public static IList<InstalaciaKrok> m_Zaruc(
			IDbConnection a_con, string a_sCommon, string a_sFirma, string a_sUser, string a_sHeslo,
			CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma)
		{
			List<InstalaciaKrok> kroky = new List<InstalaciaKrok>();

			// Which branch runs is decided by the connection, not by a_platforma; a_platforma only
			// picks the SBO common database name.
			if (m_Hana(a_con)) return m_ZarucHana(a_con, a_sCommon, a_sFirma, a_sUser, a_sHeslo, a_platforma, kroky);

			if (m_JePrihlasenie(a_con, a_sUser))
				kroky.Add(m_Krok(' ', "prihlásenie " + a_sUser, "už je"));
			else
			{
				try
				{
					// The login name goes through the one-argument m_Zatv, which always uses
					// brackets. The password goes in as a literal with its quotes doubled.
					m_Vykonaj(a_con, "CREATE LOGIN " + m_Zatv(a_sUser)
						+ " WITH PASSWORD = " + m_Lit(a_con, a_sHeslo));
					kroky.Add(m_Krok('+', "prihlásenie " + a_sUser, "ZALOŽENÉ"));
				}
				catch (Exception ex)
				{
					kroky.Add(m_Krok('!', "prihlásenie " + a_sUser, "NEPODARILO SA ZALOŽIŤ: " + ex.Message));
					return kroky;  // bez prihlásenia nie je zmysel pridávať práva
				}
			}

			// Only the company database (a_bPravidla true) gets write rights on the rule and run
			// tables; the shared databases get SELECT only.
			m_ZarucVDb(a_con, a_sCommon, a_sUser, false, kroky);
			m_ZarucVDb(a_con, a_sFirma, a_sUser, true, kroky);

			m_ZarucVDb(a_con, m_SboCommon(a_platforma), a_sUser, false, kroky);

			// Role copying comes after the company database user has been ensured, because ALTER
			// ROLE ADD MEMBER needs that user.
			m_SkopirujRoly(a_con, a_sFirma, a_sUser, kroky);
			m_ZarucCitanieSapKont(a_con, a_sCommon, a_sFirma, kroky);
			return kroky;
		}

		private static IList<InstalaciaKrok> m_ZarucHana(
			IDbConnection a_con, string a_sCommon, string a_sFirma, string a_sUser, string a_sHeslo,
			CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma,
			IList<InstalaciaKrok> a_kroky)
		{
			if (m_JePrihlasenie(a_con, a_sUser))
				a_kroky.Add(m_Krok(' ', "používateľ " + a_sUser, "už je"));
			else
			{
				try
				{
					// This check runs before CREATE USER because the name is inserted unquoted. A
					// name that fails it stops the whole run with a '!' step.
					if (!m_JeHolyIdentifikator(a_sUser))
					{
						a_kroky.Add(m_Krok('!', "používateľ " + a_sUser,
							  "NEPODARILO SA ZALOŽIŤ: meno smie mať len písmená, číslice a podčiarkovník - HANA ho v CREATE USER neberie v úvodzovkách."));
						return a_kroky;
					}
					// The password is wrapped in double quotes with inner double quotes doubled.
					// NO FORCE_FIRST_PASSWORD_CHANGE means HANA does not demand a new password at
					// the first login.
					m_Vykonaj(a_con, "CREATE USER " + a_sUser + " PASSWORD \""
						+ (a_sHeslo ?? "").Replace("\"", "\"\"") + "\" NO FORCE_FIRST_PASSWORD_CHANGE");
					a_kroky.Add(m_Krok('+', "používateľ " + a_sUser, "ZALOŽENÝ"));
				}
				catch (Exception ex)
				{
					a_kroky.Add(m_Krok('!', "používateľ " + a_sUser, "NEPODARILO SA ZALOŽIŤ: " + ex.Message));
					return a_kroky;
				}
			}

			// On HANA, SELECT covers whole schemas and each table gets all three rights in one
			// GRANT, with no prior check. MS SQL instead checks each right separately and skips
			// those already held.
			m_DajPravoHana(a_con, a_sCommon, a_sUser, null, "SELECT", a_kroky);
			m_DajPravoHana(a_con, a_sFirma, a_sUser, null, "SELECT", a_kroky);
			m_DajPravoHana(a_con, m_SboCommon(a_platforma), a_sUser, null, "SELECT", a_kroky);
			foreach (string sTab in i_asTabulkyPravidiel)
				m_DajPravoHana(a_con, a_sFirma, a_sUser, sTab, "INSERT, UPDATE, DELETE", a_kroky);
			foreach (string sTab in i_asTabulkyBehu)
				m_DajPravoHana(a_con, a_sFirma, a_sUser, sTab, "INSERT, UPDATE, DELETE", a_kroky);

			m_SkopirujRolyHana(a_con, a_sFirma, a_sUser, a_kroky);
			m_ZarucCitanieSapKont(a_con, a_sCommon, a_sFirma, a_kroky);
			return a_kroky;
		}

		private static void m_DajPravoHana(
			IDbConnection a_con, string a_sSchema, string a_sUser, string a_sTabulka, string a_sPrava, IList<InstalaciaKrok> a_kroky)
		{
			// Label for the result line, e.g. "SELECT na X" or "INSERT, UPDATE, DELETE na
			// @CALLAZA_FNAS".
			string co = a_sPrava + (a_sTabulka == null ? " na " + a_sSchema : " na " + a_sTabulka);
			try
			{
				// With no table the target is SCHEMA "X"; with a table it is "X"."@CALLAZA_FNAS".
				string obj = a_sTabulka == null
					? "SCHEMA " + m_Zatv(a_con, a_sSchema)
					: m_Zatv(a_con, a_sSchema) + "." + m_Zatv(a_con, a_sTabulka);
				m_Vykonaj(a_con, "GRANT " + a_sPrava + " ON " + obj + " TO " + m_MenoUzivatela(a_con, a_sUser));
				a_kroky.Add(m_Krok('+', co, "PRIDELENÉ"));
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', co, "CHYBA: " + ex.Message));
			}
		}

		/// <summary>
		/// Skopíruje roly firemného užívateľa _RW na nového používateľa.
		/// </summary>
		private static void m_SkopirujRolyHana(
			IDbConnection a_con, string a_sFirma, string a_sUser, IList<InstalaciaKrok> a_kroky)
		{
			string sSap = m_SapRwKonto(a_sFirma);
			try
			{
				List<string> asRoly = new List<string>();
				using (IDbCommand cm = a_con.CreateCommand())
				{
					// ExecuteReader needs an open connection. Role names are trimmed, and empty
					// names or duplicates are dropped.
					if (a_con.State != ConnectionState.Open) a_con.Open();
					cm.CommandText = "SELECT ROLE_NAME FROM SYS.GRANTED_ROLES WHERE UPPER(GRANTEE) = UPPER(" + m_Lit(a_con, sSap) + ")";
					cm.CommandTimeout = 30;
					using (IDataReader rd = cm.ExecuteReader())
						while (rd.Read())
						{
							string sRola = (rd.IsDBNull(0) ? "" : rd.GetString(0)).Trim();
							if (sRola.Length > 0 && !asRoly.Contains(sRola)) asRoly.Add(sRola);
						}
				}

				// When the template has roles, each one except PUBLIC is granted, and a failed
				// grant does not stop the rest. The method then returns before the fallback below.
				if (asRoly.Count > 0)
				{
					foreach (string sRola in asRoly)
					{
						if (string.Equals(sRola, "PUBLIC", StringComparison.OrdinalIgnoreCase))
						{
							a_kroky.Add(m_Krok(' ', "rola " + sRola, "má ju každý automaticky - neprideľuje sa"));
							continue;
						}
						try
						{
							m_Vykonaj(a_con, "GRANT " + m_Zatv(a_con, sRola) + " TO " + m_MenoUzivatela(a_con, a_sUser));
							a_kroky.Add(m_Krok('+', "rola " + sRola, "PRIDELENÁ (podľa " + sSap + ")"));
						}
						catch (Exception ex)
						{
							a_kroky.Add(m_Krok('!', "rola " + sRola, "CHYBA: " + ex.Message));
						}
					}
					return;
				}

				// Without granted roles, the method looks for a role named after the template
				// account itself. If there is no such role, it only reports whether the template
				// exists as a user, and a failed user lookup counts as "not a user".
				if (m_Cislo(a_con, "SELECT COUNT(*) FROM SYS.ROLES WHERE ROLE_NAME = " + m_Lit(a_con, sSap)) <= 0)
				{
					bool bUzivatel = false;
					try { bUzivatel = m_Cislo(a_con, "SELECT COUNT(*) FROM SYS.USERS WHERE UPPER(USER_NAME) = UPPER(" + m_Lit(a_con, sSap) + ")") > 0; }
					catch { }
					if (bUzivatel)
						a_kroky.Add(m_Krok(' ', "vzor " + sSap, "používateľ existuje, ale NEMÁ ŽIADNU ROLU - nie je čo kopírovať; potrebné práva sú pridelené priamo vyššie"));
					else
						a_kroky.Add(m_Krok('!', "rola " + sSap, "v systéme nie je - práva nad rámec SELECT-u NEBOLI pridelené, doriešiť musí správca"));
					return;
				}
				m_Vykonaj(a_con, "GRANT " + m_Zatv(a_con, sSap) + " TO " + m_MenoUzivatela(a_con, a_sUser));
				a_kroky.Add(m_Krok('+', "rola " + sSap, "PRIDELENÁ"));
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', "rola " + sSap, "CHYBA: " + ex.Message));
			}
		}

		public static string m_SboCommon(CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma)
		{
			// On HANA the common data is a schema named SBOCOMMON; on MS SQL it is a database
			// named SBO-COMMON, which the brackets from m_Zatv allow.
			if (a_platforma == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana) return "SBOCOMMON";
			return "SBO-COMMON";
		}

		/// <summary>
		/// Ensures the login has a user in a_sDb, then SELECT on the whole database. For the
		/// company database it also grants INSERT, UPDATE and DELETE on 3 rule and 6 run tables,
		/// which is 27 checks. If the user can be neither found nor created, no rights are
		/// attempted in that database.
		/// </summary>
		private static void m_ZarucVDb(
			IDbConnection a_con, string a_sDb, string a_sUser, bool a_bPravidla, IList<InstalaciaKrok> a_kroky)
		{
			string sKde = " v " + a_sDb;
			try
			{
				if (m_Cislo(a_con, m_VDb(a_sDb,
						"SELECT CASE WHEN DATABASE_PRINCIPAL_ID(" + m_Lit(a_con, a_sUser) + ") IS NULL THEN 0 ELSE 1 END")) == 1)
				{
					a_kroky.Add(m_Krok(' ', "používateľ" + sKde, "už je"));
					// An existing user is checked for a broken login link before its rights are
					// handled.
					m_NapojSirotu(a_con, a_sDb, a_sUser, sKde, a_kroky);
				}
				else
				{
					m_Vykonaj(a_con, m_VDb(a_sDb, "CREATE USER " + m_Zatv(a_con, a_sUser)
						+ " FOR LOGIN " + m_Zatv(a_con, a_sUser)));
					a_kroky.Add(m_Krok('+', "používateľ" + sKde, "ZALOŽENÝ"));
				}
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', "používateľ" + sKde, "CHYBA: " + ex.Message));
				return;
			}

			m_DajPravo(a_con, a_sDb, a_sUser, null, "SELECT", a_kroky);

			if (!a_bPravidla) return;

			foreach (string sTab in i_asTabulkyPravidiel)
				foreach (string sPravo in new string[] { "INSERT", "UPDATE", "DELETE" })
					m_DajPravo(a_con, a_sDb, a_sUser, sTab, sPravo, a_kroky);

			foreach (string sTab in i_asTabulkyBehu)
				foreach (string sPravo in new string[] { "INSERT", "UPDATE", "DELETE" })
					m_DajPravo(a_con, a_sDb, a_sUser, sTab, sPravo, a_kroky);
		}

		/// <summary>
		/// Používateľa bez platného prihlásenia (osirotený) napojí späť na prihlásenie.
		/// </summary>
		private static void m_NapojSirotu(IDbConnection a_con, string a_sDb, string a_sUser, string a_sKde, IList<InstalaciaKrok> a_kroky)
		{
			try
			{
				// Counts SQL ('S') or Windows ('U') users with this name whose SID is missing or
				// matches no login. A count of zero means there is nothing to relink.
				if (m_Cislo(a_con, m_VDb(a_sDb,
					"SELECT COUNT(*) FROM sys.database_principals WHERE name = " + m_Lit(a_con, a_sUser)
					+ " AND type IN ('S', 'U') AND (sid IS NULL OR SUSER_SNAME(sid) IS NULL)")) <= 0)
					return;
				m_Vykonaj(a_con, m_VDb(a_sDb, "ALTER USER " + m_Zatv(a_con, a_sUser)
					+ " WITH LOGIN = " + m_Zatv(a_con, a_sUser)));
				a_kroky.Add(m_Krok('+', "používateľ" + a_sKde, "BOL OSIROTENÝ - napojený späť na prihlásenie"));
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', "používateľ" + a_sKde, "je osirotený a napojiť sa nepodaril: " + ex.Message
					+ "  Prihlásiť sa cezeň nedá."));
			}
		}

		private static void m_DajPravo(
			IDbConnection a_con, string a_sDb, string a_sUser, string a_sTabulka, string a_sPravo, IList<InstalaciaKrok> a_kroky)
		{
			// The label reads, for example, "INSERT na @CALLAZA_FNAS" or "SELECT na FIRMA".
			string co = a_sPravo + (a_sTabulka == null ? " na " + a_sDb : " na " + a_sTabulka);
			try
			{
				// The check uses the user's effective permissions, so a right the user already
				// holds, even through a role, gives a ' ' step and no GRANT.
				if (a_sTabulka == null
					? m_MaDbPravo(a_con, a_sDb, a_sUser, a_sPravo)
					: m_MaObjektPravo(a_con, a_sDb, a_sUser, a_sTabulka, a_sPravo))
				{
					a_kroky.Add(m_Krok(' ', co, "už má - nemení sa nič"));
					return;
				}
				// For example GRANT INSERT ON [@CALLAZA_FNAS] TO [user], run inside the target
				// database through m_VDb. Without a table, GRANT SELECT TO [user] applies to the
				// whole database.
				m_Vykonaj(a_con, m_VDb(a_sDb, "GRANT " + a_sPravo
					+ (a_sTabulka == null ? "" : " ON " + m_Zatv(a_con, a_sTabulka))
					+ " TO " + m_Zatv(a_con, a_sUser)));
				a_kroky.Add(m_Krok('+', co, "PRIDELENÉ"));
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', co, "CHYBA: " + ex.Message));
			}
		}

		public static string m_SapRwKonto(string a_sDb)
		{
			return m_SapKonto(a_sDb, "_RW");
		}

		public static string m_SapKonto(string a_sDb, string a_sPripona)
		{
			// Each ASCII byte of the name becomes two hex digits: "AB" gives bytes 0x41 0x42, so
			// the result is "B1_4142_RW". Non-ASCII characters become '?' (3F), so different such
			// names can map to the same account.
			StringBuilder sb = new StringBuilder("B1_");
			foreach (byte b in Encoding.ASCII.GetBytes(a_sDb ?? ""))
				sb.Append(b.ToString("X2", CultureInfo.InvariantCulture));
			return sb.Append(a_sPripona).ToString();
		}

		private static void m_ZarucCitanieSapKont(IDbConnection a_con, string a_sCommon, string a_sFirma, IList<InstalaciaKrok> a_kroky)
		{
			// Both the read-write and the read-only account get SELECT on the shared database. An
			// account that does not exist is skipped and recorded with ' ', not as an error.
			foreach (string sPripona in new string[] { "_RW", "_RO" })
			{
				string sSap = m_SapKonto(a_sFirma, sPripona);
				string co = "čítanie " + a_sCommon + " pre " + sSap;
				try
				{
					if (!m_JePrihlasenie(a_con, sSap))
					{
						a_kroky.Add(m_Krok(' ', co, "konto v systéme nie je - preskočené"));
						continue;
					}
					if (m_Hana(a_con))
					{
						m_Vykonaj(a_con, "GRANT SELECT ON SCHEMA " + m_Zatv(a_con, a_sCommon)
							+ " TO " + m_MenoUzivatela(a_con, sSap));
					}
					else
					{
						// On MS SQL the account first needs a user in the shared database. GRANT
						// SELECT without ON then applies to the whole database.
						if (m_Cislo(a_con, m_VDb(a_sCommon,
								"SELECT CASE WHEN DATABASE_PRINCIPAL_ID(" + m_Lit(a_con, sSap) + ") IS NULL THEN 0 ELSE 1 END")) != 1)
						{
							m_Vykonaj(a_con, m_VDb(a_sCommon, "CREATE USER " + m_Zatv(a_con, sSap)
								+ " FOR LOGIN " + m_Zatv(a_con, sSap)));
						}
						m_Vykonaj(a_con, m_VDb(a_sCommon, "GRANT SELECT TO " + m_Zatv(a_con, sSap)));
					}
					a_kroky.Add(m_Krok('+', co, "PRIDELENÉ"));
				}
				catch (Exception ex)
				{
					a_kroky.Add(m_Krok('!', co, "CHYBA: " + ex.Message + "  (AddOn potom nenájde zoznam poštárov - dorieši správca)"));
				}
			}
		}

		private static void m_SkopirujRoly(
			IDbConnection a_con, string a_sFirma, string a_sUser, IList<InstalaciaKrok> a_kroky)
		{
			// Adds the new user to every database role that the _RW template belongs to in the
			// company database. Memberships that already exist are reported and skipped.
			string sSap = m_SapRwKonto(a_sFirma);

			IList<string> asRoly;
			try
			{
				asRoly = m_Roly(a_con, a_sFirma, sSap);
			}
			catch (Exception ex)
			{
				a_kroky.Add(m_Krok('!', "vzor " + sSap, "nedá sa prečítať: " + ex.Message));
				return;
			}
			// If the template has no roles and exists, this is reported with ' ', since the rights
			// were already granted directly. A template that is missing is marked '!', and a
			// failed existence check counts as missing.
			if (asRoly.Count == 0)
			{
				bool bExistuje = false;
				try
				{
					bExistuje = m_Cislo(a_con, m_VDb(a_sFirma,
							"SELECT COUNT(*) FROM sys.database_principals WHERE name = "
							+ m_Lit(a_con, sSap))) > 0;
				}
				catch { }
				if (bExistuje)
					a_kroky.Add(m_Krok(' ', "vzor " + sSap, "používateľ existuje, ale NEMÁ ŽIADNU ROLU - nie je čo kopírovať; potrebné práva sú pridelené priamo vyššie"));
				else
					a_kroky.Add(m_Krok('!', "vzor " + sSap, "v databáze nie je - práva NEBOLI pridelené, doriešiť musí správca"));
				return;
			}
			foreach (string sRola in asRoly)
			{
				try
				{
					if (m_Cislo(a_con, m_VDb(a_sFirma,
							"SELECT COUNT(*) FROM sys.database_role_members m"
							+ " JOIN sys.database_principals r ON r.principal_id = m.role_principal_id"
							+ " JOIN sys.database_principals u ON u.principal_id = m.member_principal_id"
							+ " WHERE r.name = " + m_Lit(a_con, sRola) + " AND u.name = " + m_Lit(a_con, a_sUser))) > 0)
					{
						a_kroky.Add(m_Krok(' ', "rola " + sRola, "už v nej je"));
						continue;
					}
					m_Vykonaj(a_con, m_VDb(a_sFirma, "ALTER ROLE " + m_Zatv(a_con, sRola)
						+ " ADD MEMBER " + m_Zatv(a_con, a_sUser)));
					a_kroky.Add(m_Krok('+', "rola " + sRola, "PRIDANÉ (podľa " + sSap + ")"));
				}
				catch (Exception ex)
				{
					a_kroky.Add(m_Krok('!', "rola " + sRola, "CHYBA: " + ex.Message));
				}
			}
		}

		/// <summary>
		/// Returns the role names of a_sUser in a_sDb. Unlike the m_MaPravo checks, errors are not
		/// caught here, so the caller handles them.
		/// </summary>
		private static IList<string> m_Roly(IDbConnection a_con, string a_sDb, string a_sUser)
		{
			List<string> asRoly = new List<string>();
			if (a_con.State != ConnectionState.Open) a_con.Open();
			using (IDbCommand cm = a_con.CreateCommand())
			{
				cm.CommandText = m_VDb(a_sDb,
					"SELECT r.name FROM sys.database_role_members m"
					+ " JOIN sys.database_principals r ON r.principal_id = m.role_principal_id"
					+ " JOIN sys.database_principals u ON u.principal_id = m.member_principal_id"
					+ " WHERE u.name = " + m_Lit(a_con, a_sUser));
				using (IDataReader rd = cm.ExecuteReader())
					while (rd.Read())
						if (!rd.IsDBNull(0)) asRoly.Add(rd.GetString(0));
			}
			return asRoly;
		}

		// ──────────────────────────────────────────────────────────────────
		// Skúška prihlásenia kontom dodávateľa: do spoločnej databázy
		// a do firemnej. Vráti správu len pri chybe.
		// ──────────────────────────────────────────────────────────────────
		public static string m_OverPrihlasenim(
			string a_sServer, string a_sUser, string a_sHeslo, string a_sCommon, string a_sFirma)
		{
			return m_OverPrihlasenim(a_sServer, a_sUser, a_sHeslo, a_sCommon, a_sFirma, CALLAZA.EFAKTURY.Lib.Data.DbPlatform.MsSql);
		}

		public static string m_OverPrihlasenim(
			string a_sServer, string a_sUser, string a_sHeslo, string a_sCommon, string a_sFirma,
			CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma)
		{
			bool bHana = a_platforma == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana;
			// A query runs after the connection opens, so a login that can connect but cannot read
			// still fails the check.
			string s = m_Skuska(a_platforma, a_sServer, a_sUser, a_sHeslo, a_sCommon,
				bHana ? "SELECT COUNT(*) FROM SYS.TABLES WHERE SCHEMA_NAME = CURRENT_SCHEMA" : "SELECT COUNT(*) FROM sys.tables");
			if (s.Length > 0) return (bHana ? "spoločná schéma " : "spoločná databáza ") + a_sCommon + ": " + s;
			s = m_Skuska(a_platforma, a_sServer, a_sUser, a_sHeslo, a_sFirma,
				bHana ? "SELECT COUNT(*) FROM \"@CALLAZA_FNAS\"" : "SELECT COUNT(*) FROM [@CALLAZA_FNAS]");
			if (s.Length > 0) return (bHana ? "firemná schéma " : "firemná databáza ") + a_sFirma + ": " + s;
			return "";
		}

		private static string m_Skuska(
			CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma, string a_sServer, string a_sUser, string a_sHeslo, string a_sDb, string a_sSql)
		{
			try
			{
				string sKonekcny = a_platforma == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana
					? CALLAZA.EFAKTURY.Lib.Data.DbTovaren.m_RetazecHana(a_sServer, a_sDb, a_sUser, a_sHeslo)
					: CALLAZA.EFAKTURY.Lib.Data.DbTovaren.m_RetazecMsSql(a_sServer, a_sDb, a_sUser, a_sHeslo);
				// This connection is created and disposed here and is separate from the a_con that
				// the other methods use. The method returns the exception message, or "" on
				// success.
				using (IDbConnection con = CALLAZA.EFAKTURY.Lib.Data.DbTovaren.m_Spojenie(a_platforma, sKonekcny))
				{
					con.Open();
					using (IDbCommand cm = con.CreateCommand())
					{
						cm.CommandText = a_sSql;
						cm.ExecuteScalar();
					}
				}
				return "";
			}
			catch (Exception ex)
			{
				return ex.Message;
			}
		}

		// Príkaz vykonaný v inej databáze cez jej sp_executesql.
		private static string m_VDb(string a_sDb, string a_sSql)
		{
			// Runs a statement in another MS SQL database by calling that database's
			// sp_executesql. Quotes in the statement are doubled to fit inside N'…': m_VDb("X",
			// "SELECT N'a'") becomes EXEC [X].sys.sp_executesql N'SELECT N''a'''.
			return "EXEC " + m_Zatv(a_sDb) + ".sys.sp_executesql N'" + a_sSql.Replace("'", "''") + "'";
		}

		private static bool m_MaDbPravo(IDbConnection a_con, string a_sDb, string a_sUser, string a_sPravo)
		{
			return m_MaPravo(a_con, a_sDb, "SELECT HAS_PERMS_BY_NAME(NULL, 'DATABASE', " + m_Lit(a_sPravo) + ")", a_sUser);
		}

		private static bool m_MaObjektPravo(IDbConnection a_con, string a_sDb, string a_sUser, string a_sTabulka, string a_sPravo)
		{
			return m_MaPravo(a_con, a_sDb, "SELECT HAS_PERMS_BY_NAME(" + m_Lit(a_sTabulka) + ", 'OBJECT', " + m_Lit(a_sPravo) + ")", a_sUser);
		}

		private static bool m_MaPravo(IDbConnection a_con, string a_sDb, string a_sOtazka, string a_sUser)
		{
			try
			{
				// EXECUTE AS makes HAS_PERMS_BY_NAME report the database user's own rights, and
				// REVERT switches back to the caller. A missing user yields 0, and any error
				// counts as "no right".
				return m_Cislo(a_con, m_VDb(a_sDb,
					"IF DATABASE_PRINCIPAL_ID(" + m_Lit(a_sUser) + ") IS NULL SELECT 0 ELSE BEGIN EXECUTE AS USER = "
					+ m_Lit(a_sUser) + "; " + a_sOtazka + "; REVERT; END")) == 1;
			}
			catch
			{
				return false;
			}
		}

		private static int m_Cislo(IDbConnection a_con, string a_sSql)
		{
			if (a_con.State != ConnectionState.Open) a_con.Open();
			using (IDbCommand cm = a_con.CreateCommand())
			{
				cm.CommandText = a_sSql;
				object o = cm.ExecuteScalar();
				// A null or DBNull result becomes 0, so an empty answer reads as "no".
				if (o == null || o == DBNull.Value) return 0;
				return Convert.ToInt32(o, CultureInfo.InvariantCulture);
			}
		}

		private static void m_Vykonaj(IDbConnection a_con, string a_sSql)
		{
			if (a_con.State != ConnectionState.Open) a_con.Open();
			using (IDbCommand cm = a_con.CreateCommand())
			{
				cm.CommandText = a_sSql;
				cm.ExecuteNonQuery();
			}
		}

		/// <summary>
		/// This overload and the one-argument m_Zatv always produce MS SQL syntax, whatever the
		/// connection is.
		/// </summary>
		private static string m_Lit(string a_s)
		{
			return "N'" + (a_s ?? "").Replace("'", "''") + "'";
		}

		private static string m_Zatv(string a_s)
		{
			return "[" + (a_s ?? "").Replace("]", "]]") + "]";
		}

		private static InstalaciaKrok m_Krok(char a_cZnak, string a_sCo, string a_sText)
		{
			return new InstalaciaKrok { p_Znak = a_cZnak, p_Co = a_sCo, p_Text = a_sText };
		}
	}
}
