using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Install
{
	/// <summary>
	/// Checks and installs the database structure: the database (or schema), its tables, columns,
	/// indexes, defaults, checks, and stored procedures, functions, triggers and views.
	/// </summary>
	public class InstalaciaCommon
	{
		/// <summary>
		/// The backup log. Each installation adds one record per procedure, trigger, view and function that
		/// would overwrite a DIFFERENT definition already in a database - before overwriting it. An
		/// identical definition is not saved: overwriting it loses nothing.
		/// </summary>
		public const string c_sZaloha = "CALLAZA_Instalacia";

		private readonly IDbConnection _con;
		private readonly DbPlatform _platforma;

		public InstalaciaCommon(IDbConnection a_con)
			: base()
		{
			if (a_con == null)
			{
				throw new ArgumentNullException("a_con");
			}
			_con = a_con;
			_platforma = DbTovaren.m_Platforma(a_con);
		}

		public DbPlatform p_Platforma
		{
			get
			{
				return _platforma;
			}
		}

		private bool m_Hana()
		{
			return _platforma == DbPlatform.Hana;
		}

		/// <summary>
		/// What the user of the connection may do: create databases on the server, create tables and
		/// alter schemas in the named one. On HANA all of it is taken as allowed.
		/// </summary>
		public InstalaciaPrava m_Prava(string a_sDb)
		{
			if (string.IsNullOrEmpty(a_sDb))
			{
				throw new ArgumentException("Meno databazy nie je zadane.", "a_sDb");
			}
			if (_con.State != ConnectionState.Open)
			{
				_con.Open();
			}
			InstalaciaPrava pra = new InstalaciaPrava();
			pra.p_Kto = m_Text(m_Hana() ? "SELECT CURRENT_USER FROM DUMMY" : "SELECT SUSER_SNAME()");
			pra.p_JeDb = m_JeDb(a_sDb);
			// The database's existence is checked before this return, so it is reported on HANA
			// too.
			if (m_Hana())
			{
				pra.p_MozeZalozitDb = true;
				pra.p_MozeZalozitTabulky = true;
				pra.p_MozeMenit = true;
				return pra;
			}
			// HAS_PERMS_BY_NAME returns 1, 0 or NULL; NULL reads as 0 here and counts as not
			// allowed. The rights within the database are only checked when the database exists;
			// otherwise they stay at their defaults.
			pra.p_MozeZalozitDb = m_Skalar0("SELECT HAS_PERMS_BY_NAME(NULL, NULL, 'CREATE ANY DATABASE')") == 1;
			if (pra.p_JeDb)
			{
				pra.p_MozeZalozitTabulky = m_SkalarDb(a_sDb, "CREATE TABLE");
				pra.p_MozeMenit = m_SkalarDb(a_sDb, "ALTER ANY SCHEMA");
			}
			return pra;
		}

		/// <summary>
		/// The state of a database as it sits now: does it exist, how many of CALLAZA's tables it holds, which
		/// versions have written into it and how many records they left. Read-only.
		/// </summary>
		public InstalaciaStav m_Stav(string a_sDb)
		{
			if (string.IsNullOrEmpty(a_sDb))
			{
				throw new ArgumentException("Meno databazy nie je zadane.", "a_sDb");
			}
			if (_con.State != ConnectionState.Open)
			{
				_con.Open();
			}
			InstalaciaStav stv = new InstalaciaStav();
			stv.p_Db = a_sDb;
			stv.p_TabuliekCakanych = Struktura.c_arrTabulky.Length;
			stv.p_Prava = m_Prava(a_sDb);
			stv.p_Je = stv.p_Prava.p_JeDb;
			if (!stv.p_Je)
			{
				return stv;
			}
			Dictionary<string, int> vrz = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
			foreach (string sTab in Struktura.c_arrTabulky)
			{
				if (!m_JeTabulka(a_sDb, sTab))
				{
					continue;
				}
				stv.p_Tabuliek++;
				if (!m_JeStlpec(a_sDb, sTab, "CALLAZA_UID"))
				{
					continue;
				}
				// The tables are listed from the expected structure, so they do not depend on what
				// the database holds. Only rows with CALLAZA_UID are counted. A table without that
				// column adds nothing.
				stv.p_Zaznamov += m_Skalar0("SELECT COUNT(*) FROM " + m_Tab(a_sDb, sTab) + " WHERE " + m_Quote("CALLAZA_UID") + " IS NOT NULL");
				if (!m_JeStlpec(a_sDb, sTab, "CALLAZA_Verzia"))
				{
					continue;
				}
				string sCol = m_Quote("CALLAZA_Verzia");
				// The same version text found in several tables is counted once per table. The
				// count is kept in vrz, but only the keys are used.
				foreach (string s in m_Texty("SELECT DISTINCT LTRIM(RTRIM(" + sCol + ")) FROM " + m_Tab(a_sDb, sTab) + " WHERE " + sCol + " IS NOT NULL AND LTRIM(RTRIM(" + sCol + ")) <> ''"))
				{
					int iPocet;
					vrz[s] = vrz.TryGetValue(s, out iPocet) ? iPocet + 1 : 1;
				}
			}
			List<string> lstVerzie = new List<string>(vrz.Keys);
			// Ordinal sort and then Reverse put the highest string first. The comparison works on
			// text, not numbers, so "10.0" sorts before "9.0".
			lstVerzie.Sort(StringComparer.OrdinalIgnoreCase);
			lstVerzie.Reverse();
			foreach (string sV in lstVerzie)
			{
				stv.p_Verzie.Add(sV);
			}
			if (m_JeTabulka(a_sDb, "CALLAZA_Verzie"))
			{
				string sV2 = m_Tab(a_sDb, "CALLAZA_Verzie");
				if (m_Hana())
				{
					stv.p_VerziaDennik = m_Text("SELECT TOP 1 IFNULL(\"Verzia\", '') FROM " + sV2 + " ORDER BY \"ID\" DESC");
					stv.p_PoslednaDodavka = m_Text("SELECT TOP 1 TO_VARCHAR(\"Kedy\", 'YYYY-MM-DD HH24:MI:SS') || IFNULL('  ' || NULLIF(\"Kto\", ''), '') || '  záznamov ' || TO_VARCHAR(IFNULL(\"Zaznamov\", 0)) || CASE WHEN IFNULL(\"Konfliktov\", 0) > 0 THEN ', KONFLIKTOV ' || TO_VARCHAR(\"Konfliktov\") ELSE '' END FROM " + sV2 + " ORDER BY \"ID\" DESC");
				}
				else
				{
					stv.p_VerziaDennik = m_Text("SELECT TOP 1 ISNULL([Verzia], N'') FROM " + sV2 + " ORDER BY [ID] DESC");
					stv.p_PoslednaDodavka = m_Text("SELECT TOP 1 CONVERT(NVARCHAR(19), [Kedy], 120) + ISNULL(N'  ' + NULLIF([Kto], N''), N'') + N'  záznamov ' + CONVERT(NVARCHAR(10), ISNULL([Zaznamov], 0)) + CASE WHEN ISNULL([Konfliktov], 0) > 0 THEN N', KONFLIKTOV ' + CONVERT(NVARCHAR(10), [Konfliktov]) ELSE N'' END FROM " + sV2 + " ORDER BY [ID] DESC");
				}
			}
			if (m_JeTabulka(a_sDb, c_sZaloha))
			{
				string sZ = m_Tab(a_sDb, c_sZaloha);
				stv.p_PoslednaInstalacia = m_Hana() ? m_Text("SELECT TOP 1 TO_VARCHAR(\"Kedy\", 'YYYY-MM-DD HH24:MI:SS') || IFNULL('  verzia ' || NULLIF(\"Verzia\", ''), '') || IFNULL('  ' || \"Druh\" || ' ' || \"Objekt\", '') FROM " + sZ + " ORDER BY \"ID\" DESC") : m_Text("SELECT TOP 1 CONVERT(NVARCHAR(19), [Kedy], 120) + ISNULL(N'  verzia ' + NULLIF([Verzia], N''), N'') + ISNULL(N'  ' + [Druh] + N' ' + [Objekt], N'') FROM " + sZ + " ORDER BY [ID] DESC");
			}
			return stv;
		}

		/// <summary>
		/// Compares the database with the structure as it should stand, and lists what is missing or
		/// differs. Nothing is changed.
		/// </summary>
		public IList<InstalaciaKrok> m_Over(string a_sDb, StrukturaPodklad a_pod)
		{
			return m_Rob(a_sDb, a_pod, false);
		}

		/// <summary>
		/// Creates the database if it is not there, adds whatever is missing, and replaces procedures,
		/// functions, triggers and views that differ from the structure as it should stand.
		/// </summary>
		public IList<InstalaciaKrok> m_Vykonaj(string a_sDb, StrukturaPodklad a_pod)
		{
			return m_Rob(a_sDb, a_pod, true);
		}

		/// <summary>
		/// The version, written in the backup log by the installations this installer makes - "x.y.z.w" or
		/// empty. Set before m_Vykonaj.
		/// </summary>
		public string p_Verzia { get; set; }

		private IList<InstalaciaKrok> m_Rob(string a_sDb, StrukturaPodklad a_pod, bool a_bNaozaj)
		{
			if (string.IsNullOrEmpty(a_sDb))
			{
				throw new ArgumentException("Meno databazy nie je zadane.", "a_sDb");
			}
			if (a_pod == null || a_pod.p_Tabulky.Count == 0)
			{
				throw new ArgumentException("Podklad na strukturu je prazdny.", "a_pod");
			}
			IList<StrukturaTabulka> lst = a_pod.p_Tabulky;

			List<InstalaciaKrok> lstKroky = new List<InstalaciaKrok>();
			if (_con.State != ConnectionState.Open)
			{
				_con.Open();
			}
			// In a dry run a missing database is only reported. Every table is then listed as
			// "would be created" and the loop below is skipped, because no catalogue can be read
			// yet.
			bool bDb = m_JeDb(a_sDb);
			if (bDb)
			{
				m_Pridaj(lstKroky, ' ', "databáza " + a_sDb, "už je");
			}
			else if (!a_bNaozaj)
			{
				m_Pridaj(lstKroky, '+', "databáza " + a_sDb, "založila by sa");
			}
			else if (m_Hana())
			{
				m_Prikaz("CREATE SCHEMA " + m_Quote(a_sDb), null);
				m_Pridaj(lstKroky, '+', "schéma " + a_sDb, "ZALOŽENÁ");
				bDb = true;
			}
			else
			{
				// The name goes in as a parameter and is quoted by QUOTENAME on the server. CREATE
				// DATABASE takes no parameter for its name, so it has to be built as dynamic SQL.
				m_Prikaz("DECLARE @s NVARCHAR(300) = N'CREATE DATABASE ' + QUOTENAME(@db); EXEC sp_executesql @s;", a_sDb);
				m_Pridaj(lstKroky, '+', "databáza " + a_sDb, "ZALOŽENÁ");
				bDb = true;
			}
			if (!bDb)
			{
				foreach (StrukturaTabulka t in lst)
				{
					m_Pridaj(lstKroky, '+', t.p_Meno, "založila by sa s databázou");
				}
				return lstKroky;
			}
			string sPre = m_Pre(a_sDb);
			foreach (StrukturaTabulka t in lst)
			{
				if (!m_JeTabulka(a_sDb, t.p_Meno))
				{
					if (!a_bNaozaj)
					{
						m_Pridaj(lstKroky, '+', t.p_Meno, "založila by sa, " + t.p_Stlpce.Count.ToString() + " stĺpcov");
					}
					else
					{
						m_Prikaz(Struktura.m_CreateTable(t, sPre, _platforma), null);
						m_Pridaj(lstKroky, '+', t.p_Meno, "ZALOŽENÁ, " + t.p_Stlpce.Count.ToString() + " stĺpcov");
					}
					continue;
				}
				List<string> lstHave = m_Stlpce(a_sDb, t.p_Meno);
				int iDopln = 0;
				foreach (StrukturaStlpec c in t.p_Stlpce)
				{
					// Existing columns are matched without regard to case. A column that differs
					// only in case counts as present and is never added a second time.
					if (m_Obsahuje(lstHave, c.p_Meno))
					{
						continue;
					}
					if (!a_bNaozaj)
					{
						m_Pridaj(lstKroky, '+', t.p_Meno + "." + c.p_Meno, "doplnil by sa " + c.m_Typ(_platforma));
					}
					else
					{
						m_Prikaz(Struktura.m_AddColumn(t, c, sPre, _platforma), null);
						m_Pridaj(lstKroky, '+', t.p_Meno + "." + c.p_Meno, "DOPLNENÝ " + c.m_Typ(_platforma));
					}
					iDopln++;
				}
				if (iDopln == 0)
				{
					m_Pridaj(lstKroky, ' ', t.p_Meno, "je v poriadku");
				}
			}

			// Indexes, defaults and checks after all the tables.
			foreach (StrukturaTabulka t in lst)
			{
				if (!m_JeTabulka(a_sDb, t.p_Meno))
				{
					continue;
				}
				foreach (StrukturaIndex x in t.p_Indexy)
				{
					m_Objekt(lstKroky, a_sDb, a_bNaozaj, "index " + x.p_Meno, m_JeIndex(a_sDb, t.p_Meno, x.p_Meno), Struktura.m_CreateIndex(t, x, sPre, _platforma));
				}
				foreach (StrukturaDefault d in t.p_Defaulty)
				{
					m_Objekt(lstKroky, a_sDb, a_bNaozaj, "default " + d.p_Meno, m_JeObjekt(a_sDb, d.p_Meno), Struktura.m_CreateDefault(t, d, sPre, _platforma));
				}
				foreach (StrukturaCheck ch in t.p_Checky)
				{
					m_Objekt(lstKroky, a_sDb, a_bNaozaj, "check " + ch.p_Meno, m_JeObjekt(a_sDb, ch.p_Meno), Struktura.m_CreateCheck(t, ch, sPre, _platforma));
				}
				// And the table's own triggers, after the tables themselves and before the stored ones.
				foreach (StrukturaModul m in t.p_Triggre)
				{
					m_Modul(lstKroky, a_sDb, a_bNaozaj, m);
				}
			}
			foreach (StrukturaModul m in a_pod.p_Moduly)
			{
				// Stored modules come last, after every table and its triggers exist, so that a
				// view or procedure can use any of them.
				m_Modul(lstKroky, a_sDb, a_bNaozaj, m);
			}
			return lstKroky;
		}

		/// <summary>
		/// One constraint or index: one that exists is left, one missing is created from its definition.
		/// An empty definition means the platform has no such object.
		/// </summary>
		private void m_Objekt(IList<InstalaciaKrok> a_lst, string a_sDb, bool a_bNaozaj, string a_sCo, bool a_bJe, string a_sSql)
		{
			if (a_bJe)
			{
				m_Pridaj(a_lst, ' ', a_sCo, "je");
				return;
			}
			if (string.IsNullOrEmpty(a_sSql))
			{
				m_Pridaj(a_lst, ' ', a_sCo, "na HANA sa nerobí - taký objekt nemá");
				return;
			}
			if (!a_bNaozaj)
			{
				m_Pridaj(a_lst, '+', a_sCo, "doplnil by sa");
				return;
			}
			try
			{
				// A failed index or constraint becomes a '!' step and does not stop the run. In
				// the same way, one bad object does not hide the remaining steps.
				m_Prikaz(m_VDb(a_sDb, a_sSql), null);
				m_Pridaj(a_lst, '+', a_sCo, "DOPLNENÝ");
			}
			catch (Exception e)
			{
				m_Pridaj(a_lst, '!', a_sCo, "NEPODARILO SA: " + e.Message);
			}
		}

		private void m_Modul(IList<InstalaciaKrok> a_lst, string a_sDb, bool a_bNaozaj, StrukturaModul a_m)
		{
			string sCo = a_m.p_Druh.ToLowerInvariant() + " " + a_m.p_Meno;
			// A module meant for the other platform is skipped and leaves no step in the list.
			if (!a_m.m_PlatiPre(_platforma))
			{
				return;
			}
			string sDef = m_DefiniciaModulu(a_sDb, a_m.p_Meno);
			if (sDef == null)
			{
				if (!a_bNaozaj)
				{
					m_Pridaj(a_lst, '+', sCo, "založil by sa");
					return;
				}
				try
				{
					m_Prikaz(m_VDb(a_sDb, Struktura.m_ModulPrikaz(a_m, false, _platforma)), null);
					m_Pridaj(a_lst, '+', sCo, "ZALOŽENÝ");
				}
				catch (Exception e)
				{
					m_Pridaj(a_lst, '!', sCo, "NEPODARILO SA: " + e.Message);
				}
				return;
			}
			StrukturaModul mNaDb = new StrukturaModul();
			mNaDb.p_Definicia = sDef;
			// Both sides go through the same m_NaPorovnanie, so the database text and the wanted
			// one are compared in the same normalised form. Only an ordinal mismatch after that
			// leads to a backup and an overwrite.
			if (string.Equals(mNaDb.m_NaPorovnanie(), a_m.m_NaPorovnanie(), StringComparison.Ordinal))
			{
				m_Pridaj(a_lst, ' ', sCo, "sedí");
				return;
			}
			if (!a_bNaozaj)
			{
				m_Pridaj(a_lst, '+', sCo, "líši sa - pôvodná by sa odložila a prepísal by sa");
				return;
			}
			try
			{
				// The old definition is saved before the drop. If saving fails, m_Odloz returns 0
				// and the overwrite still goes ahead; the step then reports "#0" and has no record
				// behind it.
				long lKde = m_Odloz(a_sDb, a_m.p_Druh, a_m.p_Meno, sDef);
				string sDrop = Struktura.m_ModulDrop(a_m, m_Pre(a_sDb), _platforma);
				// An empty drop statement means the platform's create command replaces the object
				// itself, so no separate drop is run.
				if (sDrop.Length > 0)
				{
					m_Prikaz(m_VDb(a_sDb, sDrop), null);
				}
				m_Prikaz(m_VDb(a_sDb, Struktura.m_ModulPrikaz(a_m, true, _platforma)), null);
				m_Pridaj(a_lst, '+', sCo, "líšil sa - PREPÍSANÝ, pôvodný odložený ako " + c_sZaloha + " #" + lKde.ToString());
			}
			catch (Exception e)
			{
				m_Pridaj(a_lst, '!', sCo, "PREPIS ZLYHAL: " + e.Message);
			}
		}

		/// <summary>
		/// Saves the definition that is about to be overwritten and returns the record's ID, or 0 when
		/// saving failed.
		/// </summary>
		private long m_Odloz(string a_sDb, string a_sDruh, string a_sObjekt, string a_sPovodne)
		{
			try
			{
				m_ZarucZalohu(a_sDb);
				string sTab = m_Tab(a_sDb, c_sZaloha);
				string sStlpce = " (" + m_Quote("Kedy") + ", " + m_Quote("Verzia") + ", " + m_Quote("Druh") + ", " + m_Quote("Objekt") + ", " + m_Quote("Povodne") + ")";
				if (m_Hana())
				{
					// On HANA the values are put in as literals and not as parameters. The new ID
					// is then read with CURRENT_IDENTITY_VALUE on the same connection.
					m_Prikaz("INSERT INTO " + sTab + sStlpce + " VALUES (CURRENT_TIMESTAMP, " + m_Lit(p_Verzia ?? "") + ", " + m_Lit(a_sDruh ?? "") + ", " + m_Lit(a_sObjekt ?? "") + ", " + m_Lit(a_sPovodne ?? "") + ")", null);
					using (IDbCommand cmd = _con.CreateCommand())
					{
						cmd.CommandText = "SELECT CURRENT_IDENTITY_VALUE() FROM DUMMY";
						object o = cmd.ExecuteScalar();
						return o == null || o == DBNull.Value ? 0 : Convert.ToInt64(o);
					}
				}
				using (IDbCommand cmd = _con.CreateCommand())
				{
					// The insert and SCOPE_IDENTITY share one batch, so the ID returned belongs to
					// this insert and not to one made by a trigger.
					cmd.CommandText = "INSERT INTO " + sTab + sStlpce + " VALUES (GETDATE(), @v, @d, @o, @p); SELECT CAST(SCOPE_IDENTITY() AS BIGINT)";
					m_Par(cmd, "@v", p_Verzia ?? "");
					m_Par(cmd, "@d", a_sDruh ?? "");
					m_Par(cmd, "@o", a_sObjekt ?? "");
					m_Par(cmd, "@p", a_sPovodne ?? "");
					object o = cmd.ExecuteScalar();
					return o == null || o == DBNull.Value ? 0 : Convert.ToInt64(o);
				}
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// The backup log, created here when the database has no such table.
		/// </summary>
		private void m_ZarucZalohu(string a_sDb)
		{
			if (m_Hana())
			{
				if (m_JeTabulka(a_sDb, c_sZaloha))
				{
					return;
				}
				m_Prikaz("CREATE COLUMN TABLE " + m_Tab(a_sDb, c_sZaloha) + " ( \"ID\" BIGINT GENERATED BY DEFAULT AS IDENTITY NOT NULL, \"Kedy\" TIMESTAMP NOT NULL, \"Verzia\" NVARCHAR(50) NULL, \"Druh\" NVARCHAR(30) NULL, \"Objekt\" NVARCHAR(200) NULL, \"Povodne\" NCLOB NULL, CONSTRAINT \"PK_CALLAZA_Instalacia\" PRIMARY KEY (\"ID\"))", null);
				return;
			}
			// Only on SQL Server: the CREATE TABLE runs through the database's own sp_executesql,
			// so the table lands in that database and not in the connection's current one.
			// OBJECT_ID with the three-part name keeps a second call from failing on an existing
			// table.
			m_Prikaz("IF OBJECT_ID('" + m_Quote(a_sDb).Replace("'", "''") + ".dbo.CALLAZA_Instalacia') IS NULL " + "EXEC " + m_Quote(a_sDb) + "..sp_executesql N'CREATE TABLE [dbo].[CALLAZA_Instalacia] (" + " [ID] BIGINT IDENTITY(1,1) NOT NULL," + " [Kedy] DATETIME NOT NULL," + " [Verzia] NVARCHAR(50) NULL," + " [Druh] NVARCHAR(30) NULL," + " [Objekt] NVARCHAR(200) NULL," + " [Povodne] NVARCHAR(MAX) NULL," + " CONSTRAINT [PK_CALLAZA_Instalacia] PRIMARY KEY ([ID]))'", null);
		}

		/// <summary>
		/// A definition, run within its own database: on SQL Server after USE through sp_executesql, so
		/// that it is the first statement of its batch.
		/// </summary>
		private string m_VDb(string a_sDb, string a_sSql)
		{
			if (string.IsNullOrEmpty(a_sSql))
			{
				return "";
			}
			if (m_Hana())
			{
				return a_sSql;
			}
			// USE and the definition cannot share a batch, because CREATE PROCEDURE, VIEW,
			// FUNCTION or TRIGGER must open its batch. Wrapping the definition in sp_executesql
			// gives it a batch of its own inside the chosen database. Quotes are doubled because
			// the definition becomes an N'...' literal.
			return "USE " + m_Quote(a_sDb) + "; EXEC sp_executesql N'" + a_sSql.Replace("'", "''") + "'";
		}

		/// <summary>
		/// Does the database (on HANA the schema) exist?
		/// </summary>
		public bool m_JeDb(string a_sDb)
		{
			if (m_Hana())
			{
				return m_Skalar0("SELECT COUNT(*) FROM SYS.SCHEMAS WHERE SCHEMA_NAME = " + m_Lit(a_sDb)) > 0;
			}
			return m_Skalar("SELECT COUNT(*) FROM sys.databases WHERE name = @db", a_sDb) > 0;
		}

		private bool m_JeTabulka(string a_sDb, string a_sTab)
		{
			if (m_Hana())
			{
				// No N prefix on HANA literals.
				return m_Skalar0("SELECT COUNT(*) FROM SYS.TABLES WHERE SCHEMA_NAME = " + m_Lit(a_sDb) + "   AND TABLE_NAME = " + m_Lit(a_sTab)) > 0;
			}
			// Only the database name is built into the statement, quoted with m_Quote. The table
			// name travels in the @db parameter that m_Skalar always binds, although it holds the
			// table and not the database.
			return m_Skalar("SELECT COUNT(*) FROM " + m_Quote(a_sDb) + ".sys.tables WHERE name = @db", a_sTab) > 0;
		}

		private bool m_JeIndex(string a_sDb, string a_sTab, string a_sIndex)
		{
			if (m_Hana())
			{
				return m_Skalar0("SELECT COUNT(*) FROM SYS.INDEXES WHERE SCHEMA_NAME = " + m_Lit(a_sDb) + "   AND TABLE_NAME = " + m_Lit(a_sTab) + "   AND INDEX_NAME = " + m_Lit(a_sIndex)) > 0;
			}
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM " + m_Quote(a_sDb) + ".sys.indexes i"
					+ "  JOIN " + m_Quote(a_sDb) + ".sys.tables t"
					+ "    ON t.object_id = i.object_id"
					+ " WHERE t.name = @t AND i.name = @i";
				m_Par(cmd, "@t", a_sTab);
				m_Par(cmd, "@i", a_sIndex);
				return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
			}
		}

		private bool m_JeObjekt(string a_sDb, string a_sMeno)
		{
			if (m_Hana())
			{
				return m_Skalar0("SELECT COUNT(*) FROM SYS.OBJECTS WHERE SCHEMA_NAME = " + m_Lit(a_sDb) + "   AND OBJECT_NAME = " + m_Lit(a_sMeno)) > 0;
			}
			return m_Skalar("SELECT COUNT(*) FROM " + m_Quote(a_sDb) + ".sys.objects WHERE name = @db", a_sMeno) > 0;
		}

		/// <summary>
		/// Definition of a procedure, function, trigger or view that already stands there, or null when it
		/// stands nowhere.
		/// </summary>
		private string m_DefiniciaModulu(string a_sDb, string a_sMeno)
		{
			using (IDbCommand cmd = _con.CreateCommand())
			{
				if (m_Hana())
				{
					string sDb = m_Lit(a_sDb);
					string sM = m_Lit(a_sMeno);
					cmd.CommandText = "SELECT DEFINITION FROM SYS.TRIGGERS  WHERE SCHEMA_NAME = " + sDb + " AND TRIGGER_NAME = " + sM
						+ " UNION ALL SELECT DEFINITION FROM SYS.VIEWS  WHERE SCHEMA_NAME = " + sDb + " AND VIEW_NAME = " + sM
						+ " UNION ALL SELECT DEFINITION FROM SYS.PROCEDURES  WHERE SCHEMA_NAME = " + sDb + " AND PROCEDURE_NAME = " + sM
						+ " UNION ALL SELECT DEFINITION FROM SYS.FUNCTIONS  WHERE SCHEMA_NAME = " + sDb + " AND FUNCTION_NAME = " + sM;
				}
				else
				{
					cmd.CommandText = "SELECT m.definition FROM " + m_Quote(a_sDb) + ".sys.sql_modules m"
						+ "  JOIN " + m_Quote(a_sDb) + ".sys.objects o"
						+ "    ON o.object_id = m.object_id"
						+ " WHERE o.name = @n";
					m_Par(cmd, "@n", a_sMeno);
				}
				object o2 = cmd.ExecuteScalar();
				// When several objects share the name, only the first row is read. No row or a
				// NULL gives null, which the caller takes to mean the object is missing and must
				// be created.
				return o2 == null || o2 == DBNull.Value ? null : Convert.ToString(o2);
			}
		}

		/// <summary>
		/// One count from a statement where the table may not be there; any error counts as 0.
		/// </summary>
		private int m_Skalar0(string a_sSql)
		{
			// Every error, including a bad connection, is read as zero. A count of 0 can therefore
			// mean "missing" or "could not be read".
			try
			{
				using (IDbCommand cmd = _con.CreateCommand())
				{
					cmd.CommandText = a_sSql;
					object o = cmd.ExecuteScalar();
					return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
				}
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// One value from a statement where the table may not be there; any error gives an empty string.
		/// </summary>
		private string m_Text(string a_sSql)
		{
			try
			{
				using (IDbCommand cmd = _con.CreateCommand())
				{
					cmd.CommandText = a_sSql;
					object o = cmd.ExecuteScalar();
					return o == null || o == DBNull.Value ? "" : Convert.ToString(o);
				}
			}
			catch
			{
				return "";
			}
		}

		private List<string> m_Texty(string a_sSql)
		{
			List<string> lst = new List<string>();
			try
			{
				using (IDbCommand cmd = _con.CreateCommand())
				{
					cmd.CommandText = a_sSql;
					using (IDataReader dr = cmd.ExecuteReader())
					{
						while (dr.Read())
						{
							if (!dr.IsDBNull(0))
							{
								lst.Add(Convert.ToString(dr.GetValue(0)).Trim());
							}
						}
					}
				}
			}
			catch
			{
				// No such table.
			}
			return lst;
		}

		/// <summary>
		/// A column's presence - on HANA in the catalogue of the schema, on Microsoft in sys.columns of
		/// the named database.
		/// </summary>
		private bool m_JeStlpec(string a_sDb, string a_sTab, string a_sStlpec)
		{
			if (m_Hana())
			{
				// No N prefix on HANA literals (m_JeTabulka).
				return m_Skalar0("SELECT COUNT(*) FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = " + m_Lit(a_sDb) + "   AND TABLE_NAME = " + m_Lit(a_sTab) + "   AND COLUMN_NAME = " + m_Lit(a_sStlpec)) > 0;
			}
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = "SELECT COUNT(*) FROM " + m_Quote(a_sDb) + ".sys.columns c"
					+ "  JOIN " + m_Quote(a_sDb) + ".sys.tables t"
					+ "    ON t.object_id = c.object_id"
					+ " WHERE t.name = @t AND c.name = @c";
				m_Par(cmd, "@t", a_sTab);
				m_Par(cmd, "@c", a_sStlpec);
				try
				{
					return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
				}
				catch
				{
					return false;
				}
			}
		}

		/// <summary>
		/// A database-level permission of the connected user in the named database.
		/// </summary>
		private bool m_SkalarDb(string a_sDb, string a_sPravo)
		{
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = "SELECT HAS_PERMS_BY_NAME(@db, 'DATABASE', @p)";
				m_Par(cmd, "@db", a_sDb);
				m_Par(cmd, "@p", a_sPravo);
				try
				{
					object o = cmd.ExecuteScalar();
					return o != null && o != DBNull.Value && Convert.ToInt32(o) == 1;
				}
				catch
				{
					return false;
				}
			}
		}

		private static void m_Par(IDbCommand a_cmd, string a_sMeno, string a_sHodnota)
		{
			IDbDataParameter par = a_cmd.CreateParameter();
			par.ParameterName = a_sMeno;
			// A null value is bound as an empty string, never DBNull. The object overload below
			// binds DBNull instead.
			par.Value = a_sHodnota ?? "";
			a_cmd.Parameters.Add(par);
		}

		private List<string> m_Stlpce(string a_sDb, string a_sTab)
		{
			List<string> lst = new List<string>();
			if (m_Hana())
			{
				return m_Texty("SELECT COLUMN_NAME FROM SYS.TABLE_COLUMNS WHERE SCHEMA_NAME = " + m_Lit(a_sDb) + "   AND TABLE_NAME = " + m_Lit(a_sTab));
			}
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = "SELECT c.name"
					+ " FROM " + m_Quote(a_sDb) + ".sys.columns c"
					+ "  JOIN " + m_Quote(a_sDb) + ".sys.tables t"
					+ "    ON t.object_id = c.object_id"
					+ " WHERE t.name = @db";
				// The parameter is named @db but holds the table name, to match the statement
				// above.
				m_Par(cmd, "@db", a_sTab);
				using (IDataReader dr = cmd.ExecuteReader())
				{
					while (dr.Read())
					{
						if (!dr.IsDBNull(0))
						{
							lst.Add(dr.GetString(0));
						}
					}
				}
			}
			return lst;
		}

		private string m_Quote(string a_s)
		{
			string s = a_s ?? "";
			if (!m_Hana())
			{
				return "[" + s.Replace("]", "]]") + "]";
			}
			return "\"" + s.Replace("\"", "\"\"") + "\"";
		}

		private string m_Lit(string a_s)
		{
			// On SQL Server literals carry N so Unicode names survive; HANA literals take no
			// prefix.
			return (m_Hana() ? "'" : "N'") + (a_s ?? "").Replace("'", "''") + "'";
		}

		private string m_Pre(string a_sDb)
		{
			if (string.IsNullOrEmpty(a_sDb))
			{
				return "";
			}
			if (!m_Hana())
			{
				return m_Quote(a_sDb) + ".dbo.";
			}
			// On HANA the database is the schema - no owner part.
			return m_Quote(a_sDb) + ".";
		}

		private string m_Tab(string a_sDb, string a_sTab)
		{
			return m_Pre(a_sDb) + m_Quote(a_sTab);
		}

		private void m_Prikaz(string a_sSql, string a_sDb)
		{
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = a_sSql;
				if (a_sDb != null)
				{
					m_Par(cmd, "@db", a_sDb);
				}
				cmd.ExecuteNonQuery();
			}
		}

		private int m_Skalar(string a_sSql, string a_sPar)
		{
			using (IDbCommand cmd = _con.CreateCommand())
			{
				cmd.CommandText = a_sSql;
				m_Par(cmd, "@db", a_sPar);
				object o = cmd.ExecuteScalar();
				if (o == null || o == DBNull.Value)
				{
					return 0;
				}
				return Convert.ToInt32(o, CultureInfo.InvariantCulture);
			}
		}

		private static void m_Par(IDbCommand a_cmd, string a_sMeno, object a_o)
		{
			IDbDataParameter par = a_cmd.CreateParameter();
			par.ParameterName = a_sMeno;
			par.Value = a_o == null ? DBNull.Value : a_o;
			a_cmd.Parameters.Add(par);
		}

		private static bool m_Obsahuje(IList<string> a_lst, string a_s)
		{
			foreach (string s in a_lst)
			{
				if (string.Equals(s, a_s, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		private static void m_Pridaj(IList<InstalaciaKrok> a_lst, char a_c, string a_sCo, string a_sText)
		{
			InstalaciaKrok k = new InstalaciaKrok();
			k.p_Znak = a_c;
			k.p_Co = a_sCo;
			k.p_Text = a_sText;
			a_lst.Add(k);
		}
	}
}
