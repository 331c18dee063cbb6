/*
 * Classifies the records of a configuration package against the live rows of a fixed set of target
 * tables on MS SQL or HANA, then writes the package into those tables, replacing or adding rows.
 * m_Analyzuj first ensures the CALLAZA_* tracking columns exist. It then reads every table the
 * package touches and walks the tables in parent-before-child order, so each record can find its
 * parent's target ID. Each record gets a decision by comparing its stored CALLAZA_Suma with sums
 * recomputed from the live row. In replace mode it also builds a delete plan. m_Vykonaj takes the
 * result of m_Analyzuj, registers a run and takes the single lock row, backs up the planned
 * tables, then deletes, inserts or updates and writes the journal row inside one transaction
 * before marking the run and releasing the lock. Both phases share the connection and the
 * per-table column-type cache that m_Citaj fills and the writers read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Instaluje balik priamo do cielovej databazy a vie ho z nej odstranit.
    /// </summary>
    public class DodavkaInstalator
    {
        #region *** PRIVATE ***
        /// <summary>
        /// Opened lazily by each method that needs it when it is not already open; nothing in this
        /// class closes it, so ownership stays with the caller.
        /// </summary>
        private readonly IDbConnection  _con;
        /// <summary>
        /// Database (MS SQL) or schema (HANA) name used to qualify every table; an empty value
        /// leaves names unqualified, so the connection's current database or schema is used.
        /// </summary>
        private readonly String         _sDb;
        /// <summary>
        /// Every branch tests for Hana and otherwise emits MS SQL syntax; m_Citaj alone tests for
        /// MsSql explicitly when adding the NOLOCK hint.
        /// </summary>
        private readonly DbPlatform     _platforma;

        /// <summary>
        /// Cache of table name to column name to CLR type, case-insensitive at both levels. m_Citaj
        /// replaces an entry on every read and m_Typy reads it. It decides which package values can
        /// be written, because columns the target lacks are skipped, and which CALLAZA_* columns
        /// get filled.
        /// </summary>
        private readonly Dictionary<String, Dictionary<String, Type>> _dicTypy = new Dictionary<String, Dictionary<String, Type>>(StringComparer.OrdinalIgnoreCase);

        #region --- konstanty, stlpce on-prem ---
        /// <summary>
        /// Value of the Modul column that limits which SqlResources rows the replace plan may
        /// delete or count.
        /// </summary>
        private const String c_sModul = "KurierAPI_DLL";

        /// <summary>
        /// Pocet povodnych kopii, ktore sa nechavaju.
        /// </summary>
        private const int c_iZaloh = 1;

        /// <summary>
        /// Tabulky behov instalacie a zamku instalacie. Jeden kluc, cely system.
        /// </summary>
        public const String c_sBeh    = "CALLAZA_InstalBeh";
        /// <summary>
        /// Only one row ever lives here, keyed by c_sZamokKluc; its primary key makes a second
        /// INSERT fail, which is how m_ZaberZamok detects that another run holds the lock.
        /// </summary>
        public const String c_sZamok  = "CALLAZA_InstalZamok";
        /// <summary>
        /// Fixed key of the one lock row; the lock is global for the whole target database, not per
        /// package or per courier.
        /// </summary>
        private const String c_sZamokKluc = "POSTARI";

        /// <summary>
        /// Age threshold in minutes: m_ZacniBeh refuses to start against a younger lock and takes
        /// over an older one; m_BeziInstalacia uses the same bound.
        /// </summary>
        private const Int32 c_iZamokMinut = 30;

        /// <summary>
        /// Run states stored in c_sBeh. m_NedotknutelneZalohy treats every state other than OK, so
        /// BEZI as well as CHYBA, as a run whose backup must survive pruning.
        /// </summary>
        private const String c_sStavBezi  = "BEZI";
        private const String c_sStavOk    = "OK";
        private const String c_sStavChyba = "CHYBA";

        /// <summary>
        /// Dennik dodavok.
        /// </summary>
        public const String c_sDennik = "CALLAZA_Verzie";

        /// <summary>
        /// Poradie tabuliek: rodic pred svojimi detmi, SqlResources nakoniec.
        /// </summary>
        private static readonly String[] c_arrPoradie = new String[]
        {
            "KurierAPI", "KurierAPIWebServis", "KurierAPIParameter", "KurierAPIScenar",
            "KurierAPISekvencia", "KurierAPIChybnik", "SqlResources"
        };

        /// <summary>
        /// Tracking columns that m_ZarucStrukturu adds as nullable to every table in c_arrPoradie,
        /// with types from m_TypStlpca. m_PridajEvidenciu fills the ones that are present on each
        /// write.
        /// </summary>
        private static readonly String[] c_arrEvidencia = new String[]
        { "CALLAZA_UID", "CALLAZA_Verzia", "CALLAZA_Zmena", "CALLAZA_Suma" };
        #endregion
        #endregion

        #region --- inicializacia, priama instalacia ---
        /// <summary>
        /// Only stores its arguments and touches no database; a null connection is rejected, while
        /// a null database name becomes the empty string.
        /// </summary>
        public DodavkaInstalator(IDbConnection a_con, String a_sCommonDb, DbPlatform a_platforma)
        {
            if (a_con == null) throw new ArgumentNullException("a_con");

            _con       = a_con;
            // Trimmed so that a name made only of spaces behaves like no name in m_Meno and the
            // other qualifying code.
            _sDb       = (a_sCommonDb ?? "").Trim();
            _platforma = a_platforma;
        }
        #endregion

        #region --- ANALYZA ---
        /// <summary>
        /// Besides reading, this changes both the database and the package. It may add columns
        /// through ALTER TABLE, and on HANA it rewrites CommandText and p_Suma of package records
        /// in place. The returned result carries the findings in c_arrPoradie order, warnings,
        /// structure notes and, in replace mode, the delete plan.
        /// </summary>
        public VysledokInstalacie m_Analyzuj(Balik a_balik)
        {
            VysledokInstalacie l_res;
            Dictionary<String, List<Dictionary<String, Object>>> l_dic;
            Dictionary<String, Int32> l_dicIdRodica;

            l_res = new VysledokInstalacie();
            // A null or invalid package yields a result with only this warning and no findings, so
            // m_Vykonaj would then write nothing but the journal row.
            if (a_balik == null || !a_balik.p_JeDobra)
            {
                l_res.p_Varovania.Add("Dodavka sa neda pouzit.");
                return l_res;
            }

            // Only a warning: analysis and later installation still go ahead on such a target.
            if (m_JeTabulka("KurierAPIVerzie"))
            {
                l_res.p_Varovania.Add(
                    "CIELOM JE NAS REFERENCNY SYSTEM - je v nom KurierAPIVerzie. Zapis doplni na konfiguracne tabulky " +
                    "stlpce CALLAZA_* a ich naplnenie spusti triggre, takze Verzia a Upd prestanu hovorit, kedy sa zaznam naozaj zmenil.");
            }

            // Must run before any sum is compared, so that on HANA each record's CommandText and
            // p_Suma already hold the HANA text that will be installed and recorded.
            m_PrepniDialekt(a_balik, l_res);
            // This runs ALTER TABLE even during analysis. It must come before m_Citaj, so that the
            // type cache and the rows already include the CALLAZA_* columns. A missing target
            // table throws here.
            m_ZarucStrukturu(l_res.p_Struktura);

            // Each target table is read once however many records point at it, and only tables
            // that some record names are read.
            l_dic = new Dictionary<String, List<Dictionary<String, Object>>>(StringComparer.OrdinalIgnoreCase);
            foreach (BalikPostar l_bp in a_balik.p_Postari)
            {
                foreach (DodavkaZaznam l_z in l_bp.p_Zaznamy)
                {
                    // m_Citaj also refreshes the type cache for this table, which later decides
                    // the columns m_Zaloz and m_Uprav write.
                    if (!l_dic.ContainsKey(l_z.p_Tabulka)) l_dic[l_z.p_Tabulka] = m_Citaj(l_z.p_Tabulka);
                }
            }

            // Postupne dopocitavame, k comu sa dostali rodicovia.
            l_dicIdRodica  = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);

            // The outer loop fixes the processing order. A record whose table is not in
            // c_arrPoradie is never judged and produces no finding, so m_Vykonaj never writes it.
            foreach (String l_sTab in c_arrPoradie)
            {
                foreach (BalikPostar l_bp in a_balik.p_Postari)
                {
                    foreach (DodavkaZaznam l_z in l_bp.p_Zaznamy)
                    {
                        if (!String.Equals(l_z.p_Tabulka, l_sTab, StringComparison.OrdinalIgnoreCase)) continue;

                        // m_Posud reads l_dicIdRodica to resolve the parent's target ID, which
                        // exists only because parent tables come earlier in c_arrPoradie.
                        NalezInstalacie l_n = m_Posud(l_z, l_dic[l_z.p_Tabulka], l_dicIdRodica, l_res);
                        l_res.p_Nalezy.Add(l_n);

                        // A record with no matching target row registers nothing, so its children
                        // also fail the parent lookup in m_Posud and become Novy as well.
                        if (l_n.p_IdCiela <= 0) continue;

                        // Rodic sa pamata pod ID zo zdroja aj pod svojim klucom.
                        if (l_z.p_IdZdroja > 0)
                        {
                            // For example, a KurierAPI record with source ID 5 matched to target
                            // ID 12 stores key "KurierAPI", \x1, "#5" mapped to 12, so a child
                            // carrying parent ID 5 resolves to 12.
                            l_dicIdRodica[m_KlucIdRodica(l_z.p_Tabulka, l_z.p_IdZdroja)] = l_n.p_IdCiela;
                        }
                        // Second key built from table, courier and natural key, used when a child
                        // has no usable source parent ID but carries the parent's key.
                        l_dicIdRodica[m_KlucRodica(l_z.p_Tabulka, l_z.p_Kurier, l_z.p_Kluc)] = l_n.p_IdCiela;
                    }
                }
            }

            // Runs last because, in replace mode, it overwrites every finding just produced.
            m_PlanVymazu(a_balik, l_res);

            return l_res;
        }

        /// <summary>
        /// Pri "nahradit" urci, co sa BUDE mazat - este pred instalaciou, aby to uzivatel videl vopred.
        /// </summary>
        private void m_PlanVymazu(Balik a_balik, VysledokInstalacie a_res)
        {
            // Builds the SQL conditions that delete the whole configuration tree of the package's
            // couriers, and counts the rows each would hit, so that the user sees the scope before
            // m_Vykonaj runs.
            List<String> l_lstKurieri, l_lstMody, l_lstKody;
            String l_sKurieri, l_sMody, l_sSetup, l_sIdWs, l_sIdScen, l_sPodmKody, l_sKody;

            // The result's flag starts from the package and may be turned off below; m_Zalohuj and
            // m_ZmazVTransakcii both key off it.
            a_res.p_JeNahradit = a_balik != null && a_balik.p_Nahradit;
            if (!a_res.p_JeNahradit) return;

            l_lstKurieri = new List<String>();
            l_lstMody    = new List<String>();

            // l_lstMody collects every postar with a non-blank courier, while l_lstKurieri keeps
            // only those that also carry a KurierAPI row. Chybnik deletion uses the wider list and
            // all other tables use the narrower one.
            foreach (BalikPostar l_bp in a_balik.p_Postari)
            {
                String l_sKurier = (l_bp.p_Kurier ?? "").Trim();
                if (l_sKurier.Length == 0) continue;

                if (!l_lstMody.Contains(l_sKurier)) l_lstMody.Add(l_sKurier);

                foreach (DodavkaZaznam l_z in l_bp.p_Zaznamy)
                {
                    if (String.Equals(l_z.p_Tabulka, "KurierAPI", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!l_lstKurieri.Contains(l_sKurier)) l_lstKurieri.Add(l_sKurier);
                        // One KurierAPI row is enough to qualify the courier, so the inner scan
                        // stops there.
                        break;
                    }
                }
            }

            // Without any KurierAPI row nothing would anchor the subqueries, so the mode drops to
            // add and the findings keep their normal decisions.
            if (l_lstKurieri.Count == 0)
            {
                a_res.p_Varovania.Add(Texty.m_T(
                    "Dodavka ziada rezim 'nahradit', ale nenesie ani jeden riadok KurierAPI - nie je co nahradit a NIC SA " +
                    "NEZMAZE. Instaluje sa ako 'doplnit'."));
                a_res.p_JeNahradit = false;
                return;
            }

            // Kody SqlResources, ktore balik nesie.
            l_lstKody = new List<String>();
            // Collects distinct non-blank SqlResources codes carried by the package; only these
            // codes are ever deleted from SqlResources.
            foreach (BalikPostar l_bp in a_balik.p_Postari)
            {
                foreach (DodavkaZaznam l_z in l_bp.p_Zaznamy)
                {
                    if (!String.Equals(l_z.p_Tabulka, "SqlResources", StringComparison.OrdinalIgnoreCase)) continue;

                    String l_sKod = (l_z.p_Kluc ?? "").Trim();
                    if (l_sKod.Length > 0 && !l_lstKody.Contains(l_sKod)) l_lstKody.Add(l_sKod);
                }
            }

            // m_Zoznam quotes and comma-joins the values, doubling embedded apostrophes.
            l_sKurieri = m_Zoznam(l_lstKurieri);
            l_sMody = m_Zoznam(l_lstMody);
            // This subquery selects the live KurierAPI IDs of the package's couriers and is reused
            // inside every other condition, so the conditions depend on those KurierAPI rows still
            // existing when they run.
            l_sSetup = "SELECT " + m_Obal("ID") + " FROM " + m_Meno("KurierAPI")
                     + " WHERE " + m_Obal("Kurier") + " IN (" + l_sKurieri + ")";

            l_sIdWs = "SELECT " + m_Obal("ID") + " FROM " + m_Meno("KurierAPIWebServis")
                    + " WHERE " + m_Obal("ID_KurierAPI") + " IN (" + l_sSetup + ")";

            l_sIdScen = "SELECT " + m_Obal("ID") + " FROM " + m_Meno("KurierAPIScenar")
                      + " WHERE " + m_Obal("ID_KurierAPI") + " IN (" + l_sSetup + ")";

            // Stays null when the package carries no SqlResources codes; then SqlResources gets no
            // delete entry and the parameter condition gets no OR branch.
            l_sPodmKody = l_lstKody.Count == 0 ? null
                : m_Obal("Modul") + " = '" + c_sModul + "' AND " + m_Obal("Code") + " IN (" + m_Zoznam(l_lstKody) + ")";

            l_sKody = l_sPodmKody == null ? null
                : "SELECT " + m_Obal("Code") + " FROM " + m_Meno("SqlResources") + " WHERE " + l_sPodmKody;

            // The order of these calls is the delete order: children before parents, because
            // m_ZmazVTransakcii runs the plan as listed. Parameter goes before SqlResources
            // because its OR branch selects from SqlResources. KurierAPI goes last because every
            // other condition selects from it.
            m_PridajVymaz(a_res, "KurierAPIParameter",
                m_Obal("ID_KurierAPIWebServis") + " IN (" + l_sIdWs + ")"
                + (l_sKody == null ? "" : " OR " + m_Obal("SqlResources_Code") + " IN (" + l_sKody + ")"));

            // Sequences are caught both through their scenario and through a direct ID_KurierAPI
            // link, so both kinds of row are removed before KurierAPIScenar is emptied.
            m_PridajVymaz(a_res, "KurierAPISekvencia",
                m_Obal("ID_KurierAPIScenar") + " IN (" + l_sIdScen + ") OR "
                + m_Obal("ID_KurierAPI") + " IN (" + l_sSetup + ")");

            m_PridajVymaz(a_res, "KurierAPIScenar",
                m_Obal("ID_KurierAPI") + " IN (" + l_sSetup + ")");

            m_PridajVymaz(a_res, "KurierAPIWebServis",
                m_Obal("ID_KurierAPI") + " IN (" + l_sSetup + ")");

            // Chybnik rows are matched by courier text directly, so they go even for a postar that
            // carries no KurierAPI row.
            m_PridajVymaz(a_res, "KurierAPIChybnik",
                m_Obal("Kurier") + " IN (" + l_sMody + ")");

            if (l_sPodmKody != null)
            {
                m_PridajVymaz(a_res, "SqlResources", l_sPodmKody);
            }

            // Deleted last; if it went earlier, the l_sSetup subqueries above would find no IDs
            // and leave the child rows in place.
            m_PridajVymaz(a_res, "KurierAPI", m_Obal("Kurier") + " IN (" + l_sKurieri + ")");

            // Vsetko sa zaklada nanovo, s novymi ID - nic sa neparovalo.
            foreach (NalezInstalacie l_n in a_res.p_Nalezy)
            {
                // Every old row is deleted, so each finding becomes an insert. IdCiela is reset to
                // 0 so that m_Vykonaj does not seed its ID map with IDs about to vanish, and the
                // difference list is cleared with it.
                l_n.p_Rozhodnutie = Rozhodnutie.Novy;
                l_n.p_Preco       = "rezim nahradit - zaklada sa nanovo";
                l_n.p_IdCiela     = 0;
                l_n.p_KodCiela    = null;
                l_n.p_Rozdiely.Clear();
            }
        }

        /// <summary>
        /// Tables absent from the target are skipped here, so the plan, the backups and the deletes
        /// only cover tables that exist.
        /// </summary>
        private void m_PridajVymaz(VysledokInstalacie a_res, String a_sTab, String a_sPodm)
        {
            PlanVymazu l_p;

            // Tato IS nemusi mat vsetky tabulky (napr. bez SqlResources) - vtedy ich preskakujeme.
            if (!m_JeTabulka(a_sTab)) return;

            l_p = new PlanVymazu();
            l_p.p_Tabulka   = a_sTab;
            l_p.p_Podmienka = a_sPodm;
            // Counted now against live data, so the number is a preview; the DELETE later
            // re-evaluates the same condition and may hit a different count.
            l_p.p_Pocet     = m_Spocitaj(a_sTab, a_sPodm);
            a_res.p_Vymaz.Add(l_p);
        }

        /// <summary>
        /// Runs without a transaction. A null scalar becomes 0 through m_Int.
        /// </summary>
        private Int32 m_Spocitaj(String a_sTab, String a_sPodm)
        {
            if (_con.State != ConnectionState.Open) _con.Open();

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.CommandText = "SELECT COUNT(*) FROM " + m_Meno(a_sTab) + " WHERE " + a_sPodm;
                return m_Int(l_cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// IN ('a', 'b', ...). Nie prazdny zoznam - prazdny IN () je syntakticka chyba.
        /// </summary>
        private static String m_Zoznam(IList<String> a_lst)
        {
            // For example, the values A and O'B give 'A', 'O''B'. An empty list gives '' so that
            // the IN clause still parses; it then matches only empty-string values.
            StringBuilder l_sb = new StringBuilder();
            foreach (String l_s in a_lst)
            {
                if (l_sb.Length > 0) l_sb.Append(", ");
                l_sb.Append('\'').Append((l_s ?? "").Replace("'", "''")).Append('\'');
            }
            return l_sb.Length == 0 ? "''" : l_sb.ToString();
        }
        #endregion

        #region --- ZALOHA STAROYCH DAT ---
        /// <summary>
        /// Pri "nahradit" prekopiruje existujuce zaznamy do [Tabulka]_yyyyMMdd_HHmmss,
        /// skor nez sa nad zivymi prevedie vymaz + zapis.
        /// </summary>
        private void m_Zalohuj(VysledokInstalacie a_res, DateTime a_dt, Int32 a_iBeh)
        {
            // Copies every table in the delete plan before anything is deleted. It runs outside
            // the install transaction, so its backups remain even if the transaction later rolls
            // back.
            String l_sPecat;

            // In add mode nothing is deleted, so no backup is made.
            if (!a_res.p_JeNahradit) return;

            // Fifteen characters in the form yyyyMMdd_HHmmss, taken from the same instant
            // m_Vykonaj writes to CALLAZA_Zmena; as text it sorts chronologically.
            l_sPecat = a_dt.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture);

            // Pecat zalohy sa zapise k behu este pred kopirovanim - ak instalacia nedobehne,
            // je zapisane, kde zaloha je.
            m_ZapisZalohuDoBehu(a_iBeh, l_sPecat);

            // Zalohy behov, ktore neskoncili dobre, sa nemazu.
            Dictionary<String, Boolean> l_dicChranene = m_NedotknutelneZalohy();

            // For each planned table, old backups are pruned first and only then is the new copy
            // created, so the copy just made can never be pruned in the same pass.
            foreach (PlanVymazu l_p in a_res.p_Vymaz)
            {
                // The protected set includes the current run, because its stamp was stored in
                // c_sBeh with state BEZI just above.
                m_UpracZalohy(l_p.p_Tabulka, a_res, l_dicChranene);

                // If a table with this stamp already exists, m_VolneMeno appends _2 up to _99.
                l_p.p_Zaloha = m_VolneMeno(l_p.p_Tabulka + "_" + l_sPecat);
                // m_SqlZaloha creates the backup table from the live rows and fails if the name is
                // taken, which is why a free name is chosen first.
                m_Prikaz(m_SqlZaloha(l_p.p_Tabulka, l_p.p_Zaloha));
            }
        }

        /// <summary>
        /// Stare zalohy drzia miesto v databaze. Zmazu sa vsetky okrem chranenych.
        /// </summary>
        private void m_UpracZalohy(String a_sTab, VysledokInstalacie a_res, Dictionary<String, Boolean> a_dicChranene)
        {
            // Any failure during pruning turns into a warning, so a leftover backup never stops
            // the installation.
            try
            {
                List<String> l_lst;
                // 0 = nenechava sa ziadna.
                Int32 l_iNechat;

                l_lst = new List<String>();
                foreach (String l_s in m_NajdiZalohy(a_sTab))
                {
                    // Cuts off the table name and the underscore; for KurierAPI_12345678_123456
                    // the stamp is 12345678_123456, the form stored in the c_sBeh Zaloha column.
                    String l_sPecat = l_s.Substring(a_sTab.Length + 1);

                    if (a_dicChranene != null && a_dicChranene.ContainsKey(l_sPecat))
                    {
                        a_res.p_Varovania.Add(Texty.m_T(
                            "Zaloha {0} zostava - patri behu, ktory neskoncil dobre.", l_s));
                        continue;
                    }

                    l_lst.Add(l_s);
                }
                // Names share the table prefix, so case-insensitive order equals stamp order with
                // the oldest first.
                l_lst.Sort(StringComparer.OrdinalIgnoreCase);   // meno nesie datum, vzostupne = najstarsie prve

                // With zero kept, the loop drops every listed backup; a positive count would keep
                // that many of the newest, since they sit at the end of the sorted list.
                l_iNechat = 0;
                if (l_iNechat < 0) l_iNechat = 0;

                for (Int32 i = 0; i < l_lst.Count - l_iNechat; i++)
                {
                    // Runs outside any transaction, so each drop is final even if a later one
                    // fails.
                    m_Prikaz("DROP TABLE " + m_Meno(l_lst[i]));
                }
            }
            catch (Exception l_exc)
            {
                // Reached on the first failing drop; backups after it in the list stay until the
                // next replace run.
                a_res.p_Varovania.Add(Texty.m_T("Stare zalohy tabulky {0} sa nepodarilo upratat: {1} Instalacia pokracuje.", a_sTab, l_exc.Message));
            }
        }

        /// <summary>
        /// Tabulky, ktore su nasou zalohou: [Tabulka]_yyyyMMdd_HHmmss.
        /// </summary>
        private List<String> m_NajdiZalohy(String a_sTab)
        {
            // Lists every table in the target database or schema and keeps the names that
            // m_JeZaloha accepts as backups of a_sTab.
            List<String> l_lst = new List<String>();
            String l_sSql;

            // HANA reads SYS.TABLES for the named schema, or for CURRENT_SCHEMA when none is set;
            // the name is quoted with apostrophes doubled.
            if (_platforma == DbPlatform.Hana)
            {
                l_sSql = "SELECT TABLE_NAME FROM SYS.TABLES WHERE SCHEMA_NAME = "
                       + (_sDb.Length == 0 ? "CURRENT_SCHEMA" : "'" + _sDb.Replace("'", "''") + "'");
            }
            else
            {
                // MS SQL reads sys.tables of the named database, or of the current one, which
                // covers every schema there, not only dbo.
                l_sSql = "SELECT name FROM " + (_sDb.Length == 0 ? "" : "[" + _sDb + "].") + "sys.tables WITH (NOLOCK)";
            }

            if (_con.State != ConnectionState.Open) _con.Open();

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.CommandText = l_sSql;

                using (IDataReader l_dr = l_cmd.ExecuteReader())
                {
                    while (l_dr.Read())
                    {
                        // A NULL name becomes the empty string, which m_JeZaloha rejects.
                        String l_sMeno = l_dr.IsDBNull(0) ? "" : Dodavka.m_Text(l_dr.GetValue(0));
                        if (m_JeZaloha(a_sTab, l_sMeno)) l_lst.Add(l_sMeno);
                    }
                }
            }

            return l_lst;
        }

        /// <summary>
        /// Accepts Tabulka_ followed by 8 digits, an underscore and 6 digits, optionally followed
        /// by one more underscore and digits. For KurierAPI, KurierAPI_12345678_123456 and
        /// KurierAPI_12345678_123456_2 pass, while KurierAPIWebServis_12345678_123456 fails the
        /// prefix check because the character after KurierAPI is not an underscore.
        /// </summary>
        private static Boolean m_JeZaloha(String a_sTab, String a_sMeno)
        {
            String l_s;
            // Datum (8) _cas (6), niekde s poradovym cislom.
            String[] l_arr;

            if (String.IsNullOrEmpty(a_sMeno)) return false;

            l_s = a_sTab + "_";
            // The prefix includes the underscore, so the backups of a table whose name merely
            // starts with a_sTab are not taken for a_sTab's own.
            if (!a_sMeno.StartsWith(l_s, StringComparison.OrdinalIgnoreCase)) return false;

            // Splitting on underscores gives two parts for a plain stamp, or three when
            // m_VolneMeno added a counter.
            l_arr = a_sMeno.Substring(l_s.Length).Split(new Char[] { '_' });
            // Any other part count, such as a fourth underscore segment, means the table is not a
            // backup.
            if (l_arr.Length < 2 || l_arr.Length > 3) return false;
            // The first part must be exactly the 8-digit date and the second exactly the 6-digit
            // time.
            if (l_arr[0].Length != 8 || l_arr[1].Length != 6) return false;

            foreach (String l_sCast in l_arr)
            {
                // An empty part, from a doubled or trailing underscore, is rejected before the
                // digit check.
                if (l_sCast.Length == 0) return false;
                foreach (Char ch in l_sCast)
                {
                    if (ch < '0' || ch > '9') return false;
                }
            }
            return true;
        }
        #endregion

        #region --- STAV INSTALACIE ---
        /// <summary>
        /// Each probe calls m_JeTabulka and therefore costs one query. The bare name is used when
        /// free, then _2 through _99, and the method throws once all 98 suffixes are taken.
        /// </summary>
        private String m_VolneMeno(String a_sMeno)
        {
            String l_s;

            if (!m_JeTabulka(a_sMeno)) return a_sMeno;

            for (Int32 i = 2; i < 100; i++)
            {
                l_s = a_sMeno + "_" + i.ToString(CultureInfo.InvariantCulture);
                if (!m_JeTabulka(l_s)) return l_s;
            }

            throw new InvalidOperationException("Nenaslo sa volne meno pre zalohu " + a_sMeno + ".");
        }
        #endregion

        #region --- VYMAZ PRED INSTALACIOU ---
        /// <summary>
        /// Runs on the install transaction, so the deletes roll back together with the inserts if
        /// anything later fails.
        /// </summary>
        private void m_ZmazVTransakcii(IDbTransaction a_tr, VysledokInstalacie a_res)
        {
            if (!a_res.p_JeNahradit) return;

            // Plan je uz zoradeny - najprv deti.
            foreach (PlanVymazu l_p in a_res.p_Vymaz)
            {
                // The conditions are the subqueries built in m_PlanVymazu and are re-evaluated
                // here against the data as it is now.
                m_Prikaz(a_tr, "DELETE FROM " + m_Meno(l_p.p_Tabulka) + " WHERE " + l_p.p_Podmienka);
            }
        }
        #endregion

        #region --- SQL: ZALOHA ---
        /// <summary>
        /// Both forms create the backup table from the query result and fail if the name exists. On
        /// MS SQL, SELECT INTO brings columns and data but not keys or indexes.
        /// </summary>
        private String m_SqlZaloha(String a_sTab, String a_sZaloha)
        {
            if (_platforma == DbPlatform.Hana)
            {
                return "CREATE COLUMN TABLE " + m_Meno(a_sZaloha) + " AS (SELECT * FROM " + m_Meno(a_sTab) + ")";
            }

            return "SELECT * INTO " + m_Meno(a_sZaloha) + " FROM " + m_Meno(a_sTab) + " WITH (NOLOCK)";
        }
        #endregion

        #region --- UPRATANIE PO NEUDACI ---
        /// <summary>
        /// Does not open the connection: a live transaction implies it is already open.
        /// </summary>
        private void m_Prikaz(IDbTransaction a_tr, String a_sSql)
        {
            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.Transaction = a_tr;
                l_cmd.CommandText = a_sSql;
                l_cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region --- PRIVATE SUPPORT ---
        /// <summary>
        /// Zapamata si ID, ktore zaznam dostal v cielovej databaze, pod ID zo zdroja aj pod klucom.
        /// </summary>
        private static void m_Zapamataj(Dictionary<String, Int32> a_dic, DodavkaZaznam a_z, Int32 a_iIdCiela)
        {
            // Registers the same two keys that m_Analyzuj registers, so m_Vazby can resolve a
            // child by parent source ID or by parent key.
            if (a_z.p_IdZdroja > 0)
                a_dic[m_KlucIdRodica(a_z.p_Tabulka, a_z.p_IdZdroja)] = a_iIdCiela;

            a_dic[m_KlucRodica(a_z.p_Tabulka, a_z.p_Kurier, a_z.p_Kluc)] = a_iIdCiela;
        }

        /// <summary>
        /// For example, table KurierAPIScenar, courier X and key A give the three parts joined by
        /// \x1; a null courier or key contributes nothing between the separators.
        /// </summary>
        private static String m_KlucRodica(String a_sTab, String a_sKurier, String a_sKluc)
        {
            return a_sTab + "\x1" + a_sKurier + "\x1" + a_sKluc;
        }

        /// <summary>
        /// The # after the separator keeps an ID key such as table plus #5 apart from natural keys
        /// in the same dictionary.
        /// </summary>
        private static String m_KlucIdRodica(String a_sTab, Int32 a_iId)
        {
            return a_sTab + "\x1#" + a_iId.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Tabulky, ktore visia na inej z tohto isteho zoznamu, a cim konkretne.
        /// </summary>
        private static Boolean m_Vazba(String a_sTab, out String a_sStlpec, out String a_sRodic)
        {
            a_sStlpec = null;
            a_sRodic  = null;

            // Only these four tables link to a parent in the list; KurierAPI, KurierAPIChybnik and
            // SqlResources return false with both outputs null.
            switch ((a_sTab ?? "").ToUpperInvariant())
            {
                case "KURIERAPIWEBSERVIS": a_sStlpec = "ID_KurierAPI";        a_sRodic = "KurierAPI";        return true;
                case "KURIERAPIPARAMETER": a_sStlpec = "ID_KurierAPIWebServis"; a_sRodic = "KurierAPIWebServis"; return true;
                case "KURIERAPISCENAR":    a_sStlpec = "ID_KurierAPI";        a_sRodic = "KurierAPI";        return true;
                case "KURIERAPISEKVENCIA": a_sStlpec = "ID_KurierAPIScenar";  a_sRodic = "KurierAPIScenar";  return true;
                default: return false;
            }
        }

        /// <summary>
        /// Zistuje, ako ten zaznam ovplyvnit, a podla toho navrhne rozhodnutie.
        /// </summary>
        private NalezInstalacie m_Posud(DodavkaZaznam a_z, List<Dictionary<String, Object>> a_lstRiadkov,
                                        Dictionary<String, Int32> a_dicIdRodica, VysledokInstalacie a_res)
        {
            NalezInstalacie l_n = new NalezInstalacie();
            l_n.p_Zaznam = a_z;

            // Stays 0 unless a parent is resolved below; m_Najdi then filters child rows by this
            // value.
            Int32 l_iIdRodica = 0;
            String l_sVazba, l_sRodic;
            // For tables with a parent link, l_sVazba names the link column, and m_Najdi restricts
            // matches to rows under the resolved target parent.
            Boolean l_bJeVazba = m_Vazba(a_z.p_Tabulka, out l_sVazba, out l_sRodic);
            // A linked record with neither source parent ID nor parent key skips the lookup; it is
            // matched only against rows whose link column is NULL or 0, because l_iIdRodica stays
            // 0.
            Boolean l_bBezRodica = a_z.p_IdRodica <= 0 && String.IsNullOrEmpty(a_z.p_KlucRodica);

            // The lookup tries the source parent ID first and falls back to the parent key, the
            // same order m_Vazby uses at write time.
            if (l_bJeVazba && !l_bBezRodica)
            {
                Boolean l_bMaRodica = false;
                if (a_z.p_IdRodica > 0)
                {
                    l_bMaRodica = a_dicIdRodica.TryGetValue(m_KlucIdRodica(l_sRodic, a_z.p_IdRodica), out l_iIdRodica);
                }
                if (!l_bMaRodica)
                {
                    l_bMaRodica = a_dicIdRodica.TryGetValue(m_KlucRodica(l_sRodic, a_z.p_Kurier, a_z.p_KlucRodica), out l_iIdRodica);
                }

                if (!l_bMaRodica)
                {
                    // Rodic sa u zakaznika este nenasiel - zaznam sa zalozi spolu s nim.
                    l_n.p_Rozhodnutie = Rozhodnutie.Novy;
                    // The parent is being created in this install, so the child cannot exist under
                    // it yet and is inserted without searching.
                    l_n.p_Preco       = "rodic (" + l_sRodic + " [" + a_z.p_KlucRodica + "]) sa u zakaznika zaklada az teraz";
                    return l_n;
                }
            }

            // Null means no live row matches by UID or by key under the parent.
            Dictionary<String, Object> l_dr = m_Najdi(a_z, a_lstRiadkov, l_sVazba, l_iIdRodica);
            if (l_dr == null)
            {
                l_n.p_Rozhodnutie = Rozhodnutie.Novy;
                l_n.p_Preco       = "u zakaznika nie je";
                return l_n;
            }

            // Target ID and Code come from the matched row; m_Uprav later uses ID, or Code for
            // SqlResources, in its WHERE clause.
            l_n.p_IdCiela  = m_Int(m_Val(l_dr, "ID"));
            l_n.p_KodCiela = Dodavka.m_Text(m_Val(l_dr, "Code"));

            // Zaznam, ako ho ma zakaznik TERAZ, len na nasich stlpcoch.
            Dictionary<String, String> l_dicJeho = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            // Only columns the package carries are compared, minus those that
            // Dodavka.m_JeMimoSuctu excludes, so extra live columns never change the decision.
            foreach (String l_sStl in a_z.p_Hodnoty.Keys)
            {
                if (Dodavka.m_JeMimoSuctu(l_sStl)) continue;
                l_dicJeho[l_sStl] = Dodavka.m_Text(m_Val(l_dr, l_sStl));
            }
            // Fingerprint of the live row now, computed the same way as the p_Suma of package
            // records.
            String l_sAkyJe        = Dodavka.m_Sucet(l_dicJeho);
            // Fingerprint stored at the last install; m_PridajEvidenciu writes the record's p_Suma
            // into CALLAZA_Suma on every insert or update.
            String l_sAkyBolPredNami = Dodavka.m_Text(m_Val(l_dr, "CALLAZA_Suma"));
            // The row counts as untouched if either sum form matches the stored CALLAZA_Suma.
            String l_sAkyJeV2 = Dodavka.m_Sucet(l_dicJeho, 2);

            Guid l_uidJeho;
            // The tests run in this order. With neither UID nor sum the row is taken over. A UID
            // without a sum is a conflict. A live sum equal to the stored one means the row was
            // untouched. A live sum equal to the package's means the same edit. Anything else is a
            // conflict. A row with a sum but no UID still reaches the comparisons.
            if (!m_Uid(m_Val(l_dr, "CALLAZA_UID"), out l_uidJeho) && String.IsNullOrEmpty(l_sAkyBolPredNami))
            {
                // Riadok bez CALLAZA_UID aj CALLAZA_Suma - este nebol pod nasou spravou.
                l_n.p_Rozhodnutie = Rozhodnutie.Prepisat;
                l_n.p_Preco       = "prva dodavka - zaznam sa prevezme pod nasu spravu";
                // The difference list lets the user see what the takeover will overwrite.
                m_Rozdiely(l_n, l_dicJeho, a_z);
                return l_n;
            }

            if (String.IsNullOrEmpty(l_sAkyBolPredNami))
            {
                l_n.p_Rozhodnutie = Rozhodnutie.Konflikt;
                l_n.p_Preco       = "ma CALLAZA_UID, ale nema CALLAZA_Suma - neda sa zistit, ci nan zakaznik siahol";
                m_Rozdiely(l_n, l_dicJeho, a_z);
                return l_n;
            }

            // Sucet riadka sa zhoduje s tym, co sme naposledy dodali - zakaznik nan nesiahol.
            if (String.Equals(l_sAkyJe, l_sAkyBolPredNami, StringComparison.Ordinal)
                || String.Equals(l_sAkyJeV2, l_sAkyBolPredNami, StringComparison.Ordinal))
            {
                // No difference list here, since the customer's values are exactly what was last
                // delivered.
                l_n.p_Rozhodnutie = Rozhodnutie.Prepisat;
                l_n.p_Preco       = "nesiahal nan";
                return l_n;
            }

            // Zakaznik riadok zmenil, ale na to iste, co dodavame.
            if (String.Equals(l_sAkyJe, a_z.p_Suma, StringComparison.Ordinal))
            {
                // m_Vykonaj updates only the CALLAZA_* columns for this decision, which re-stamps
                // the row as the current delivery.
                l_n.p_Rozhodnutie = Rozhodnutie.RovnakaOprava;
                l_n.p_Preco       = "upravil si to sam, ale rovnako ako my";
                return l_n;
            }

            // Konflikt rows are written only when p_PrepisatKonflikty is true; see m_MaSaZapisat.
            l_n.p_Rozhodnutie = Rozhodnutie.Konflikt;
            l_n.p_Preco       = "upravil si to a my dodavame nieco ine";
            m_Rozdiely(l_n, l_dicJeho, a_z);
            return l_n;
        }

        /// <summary>
        /// Ktore stlpce su v zakaznikovom zazname ine nez v nasom.
        /// </summary>
        private static void m_Rozdiely(NalezInstalacie a_n, Dictionary<String, String> a_dicJeho, DodavkaZaznam a_z)
        {
            // Takes the union of column names from both sides, sorted case-insensitively, so the
            // report order is stable.
            List<String> l_lst = new List<String>();

            // Linear Contains checks, so each name appears once even when both sides carry it.
            foreach (String l_sS in a_dicJeho.Keys) if (!l_lst.Contains(l_sS)) l_lst.Add(l_sS);
            foreach (String l_sS in a_z.p_Hodnoty.Keys) if (!l_lst.Contains(l_sS)) l_lst.Add(l_sS);
            l_lst.Sort(StringComparer.OrdinalIgnoreCase);

            foreach (String l_sStl in l_lst)
            {
                String l_sJ, l_sN;

                a_dicJeho.TryGetValue(l_sStl, out l_sJ);
                a_z.p_Hodnoty.TryGetValue(l_sStl, out l_sN);

                // Ordinal comparison, so a change of letter case counts as a difference. A column
                // present on one side only has null on the other side and is reported unless the
                // present value is null as well.
                if (String.Equals(l_sJ, l_sN, StringComparison.Ordinal)) continue;

                RozdielStlpca l_r = new RozdielStlpca();
                l_r.p_Stlpec = l_sStl;
                l_r.p_Jeho   = l_sJ;
                l_r.p_Nas    = l_sN;
                a_n.p_Rozdiely.Add(l_r);
            }
        }

        /// <summary>
        /// Ktory riadok je jeho - podla UID, inak podla kluca. Pri detoch sa porovnava CIELOVY rodic.
        /// </summary>
        private Dictionary<String, Object> m_Najdi(DodavkaZaznam a_z, List<Dictionary<String, Object>> a_lst,
                                                   String a_sStlpecVazby, Int32 a_iIdRodica)
        {
            // No rows were read for the table, so nothing can match.
            if (a_lst == null) return null;

            // The UID pass runs only when the record has a UID, and it matches only when the
            // stored value is a Guid object equal to it.
            if (a_z.p_Uid != Guid.Empty)
            {
                foreach (Dictionary<String, Object> l_dr in a_lst)
                {
                    Object l_o = m_Val(l_dr, "CALLAZA_UID");
                    if (l_o is Guid && (Guid)l_o == a_z.p_Uid) return l_dr;
                }
            }

            // The key pass; the first qualifying row wins, so with duplicate keys under one parent
            // the earlier row read is chosen.
            foreach (Dictionary<String, Object> l_dr in a_lst)
            {
                // For linked tables, rows under a different target parent are skipped, so equal
                // keys under different parents never match.
                if (a_sStlpecVazby != null && m_Int(m_Val(l_dr, a_sStlpecVazby)) != a_iIdRodica) continue;

                // m_Kluc rebuilds the natural key from the live row's columns, and the comparison
                // ignores case.
                if (String.Equals(m_Kluc(a_z.p_Tabulka, l_dr), a_z.p_Kluc, StringComparison.OrdinalIgnoreCase)) return l_dr;
            }

            return null;
        }

        private static String m_Kluc(String a_sTab, Dictionary<String, Object> a_dr)
        {
            // Each case names the columns that form a table's natural key. Dodavka.m_Kluc combines
            // them, and the result must equal p_Kluc for m_Najdi to pair a row with a record.
            switch ((a_sTab ?? "").ToUpperInvariant())
            {
                case "KURIERAPI":
                    return Dodavka.m_Kluc(
                        Dodavka.m_Text(m_Val(a_dr, "Kurier")),
                        Dodavka.m_Text(m_Val(a_dr, "Mod")));

                case "KURIERAPIWEBSERVIS":
                    return Dodavka.m_Kluc(
                        Dodavka.m_Text(m_Val(a_dr, "Druh")),
                        Dodavka.m_Text(m_Val(a_dr, "Path")));

                case "KURIERAPIPARAMETER":
                    return m_KlucParametra(a_dr);

                case "KURIERAPISCENAR":
                    return Dodavka.m_Kluc(Dodavka.m_Text(m_Val(a_dr, "Nazov")));

                case "KURIERAPISEKVENCIA":
                    return Dodavka.m_Kluc(Dodavka.m_Text(m_Val(a_dr, "KrokVolania")));

                case "KURIERAPICHYBNIK":
                    return Dodavka.m_Kluc(
                        Dodavka.m_Text(m_Val(a_dr, "Kurier")),
                        Dodavka.m_Text(m_Val(a_dr, "Operacia")),
                        Dodavka.m_Text(m_Val(a_dr, "Poradie")));

                case "SQLRESOURCES":
                    return Dodavka.m_Kluc(Dodavka.m_Text(m_Val(a_dr, "Code")));

                default:
                    // Any table not listed gets an empty key.
                    return "";
            }
        }

        /// <summary>
        /// Kluc parametra: pri webservise jeho Nazov, inak SqlResources_Code a Nazov.
        /// </summary>
        private static String m_KlucParametra(Dictionary<String, Object> a_dr)
        {
            // The parameter key depends on what the parameter is attached to, because the same
            // Nazov can occur under different webservices or SQL resources.
            String l_sNazov = Dodavka.m_Text(m_Val(a_dr, "Nazov"));

            // Webservice parameters are keyed by Nazov alone, because m_Najdi already limits them
            // to rows under the resolved webservice.
            if (m_Int(m_Val(a_dr, "ID_KurierAPIWebServis")) > 0)
            {
                // Patri webservisu.
                return Dodavka.m_Kluc(l_sNazov);
            }

            // Otherwise a parameter bound to a SQL resource combines its code with Nazov.
            String l_sSql = (Dodavka.m_Text(m_Val(a_dr, "SqlResources_Code")) ?? "").Trim();
            if (l_sSql.Length != 0)
            {
                return Dodavka.m_Kluc(l_sSql, l_sNazov);
            }

            // With neither a webservice nor a code the key is Nazov alone.
            return Dodavka.m_Kluc(l_sNazov);
        }
        #endregion

        #region --- PUBLIC ---
        /// <summary>
        /// Ked je true, riadok, ktory si zakaznik upravil sam a my dodavame nieco ine, sa aj tak prepise
        /// nasim. Default false = neprepisuje.
        /// </summary>
        public Boolean p_PrepisatKonflikty { get; set; }

        /// <summary>
        /// Vykona instalaciu podla vysledku analyzy.
        /// </summary>
        /// <param name="a_res">Vysledok analyzy.</param>
        /// <param name="a_sVerzia">Verzia, ktora sa zapise do CALLAZA_Verzia.</param>
        /// <returns>Pocet zapisanych zaznamov.</returns>
        public Int32 m_Vykonaj(VysledokInstalacie a_res, String a_sVerzia)
        {
            // With no package the journal row gets NULL in Vydane, Vydal and Popis.
            return m_Vykonaj(a_res, a_sVerzia, (Balik)null);
        }

        /// <summary>
        /// Vykona instalaciu podla vysledku analyzy, s verziou a udajmi balika v denniku.
        /// </summary>
        public Int32 m_Vykonaj(VysledokInstalacie a_res, Balik a_balik)
        {
            // The version comes from the package itself and is passed on together with it for the
            // journal.
            if (a_balik == null) throw new ArgumentNullException("a_balik");
            return m_Vykonaj(a_res, a_balik.p_Verzia, a_balik);
        }

        /// <summary>
        /// Expects a result produced by m_Analyzuj on this instance, since it relies on its
        /// findings, delete plan and type cache. Returns the number of records written, counting
        /// inserts and updates together.
        /// </summary>
        private Int32 m_Vykonaj(VysledokInstalacie a_res, String a_sVerzia, Balik a_balik)
        {
            Int32 l_iPocet;
            DateTime l_dt;
            Dictionary<String, Int32> l_dicId, l_dicIdKuriera;
            Int32 l_iBeh;

            // A null or empty version is rejected before any lock or run row exists, so the
            // database stays untouched.
            if (a_res == null) throw new ArgumentNullException("a_res");
            if (String.IsNullOrEmpty(a_sVerzia)) throw new ArgumentException("Verzia dodavky musi byt zadana.", "a_sVerzia");

            // The transaction below needs an open connection; the helpers used before it also open
            // it on demand.
            if (_con.State != ConnectionState.Open) _con.Open();

            l_iPocet = 0;
            // One timestamp serves the backup stamp, CALLAZA_Zmena and the journal's Kedy.
            l_dt     = DateTime.Now;

            // ID z analyzy, aby sa deti pripojili k rodicovi, ktory sa uz pri analyze nasiel.
            l_dicIdKuriera = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            // Seeded from findings that already have a target row, so children of existing parents
            // link to them. In replace mode all findings were reset to 0, so both maps start
            // empty.
            l_dicId        = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);

            foreach (NalezInstalacie l_n in a_res.p_Nalezy)
            {
                if (l_n.p_IdCiela <= 0) continue;

                m_Zapamataj(l_dicId, l_n.p_Zaznam, l_n.p_IdCiela);

                // Courier text maps to the KurierAPI target ID; m_Vazby uses it to fill
                // ID_KurierAPI when no parent link supplied it.
                if (String.Equals(l_n.p_Zaznam.p_Tabulka, "KurierAPI", StringComparison.OrdinalIgnoreCase))
                {
                    l_dicIdKuriera[l_n.p_Zaznam.p_Kurier] = l_n.p_IdCiela;
                }
            }

            // Created outside the transaction, so the journal table remains even if the install
            // fails.
            m_ZarucDennik();

            // Called outside the try, so when it throws because the lock is held elsewhere, the
            // finally below does not delete a lock belonging to another run.
            l_iBeh = m_ZacniBeh(a_sVerzia, a_res.p_Varovania);

            try
            {
                // Backups run before the transaction begins; a failure here skips every delete and
                // write, and the catch marks the run CHYBA.
                m_Zalohuj(a_res, l_dt, l_iBeh);

                // Deletes, inserts, updates and the journal row commit or roll back together.
                using (IDbTransaction l_tr = _con.BeginTransaction())
                {
                    try
                    {
                        // Runs first so that new rows do not collide with the old rows they
                        // replace.
                        m_ZmazVTransakcii(l_tr, a_res);

                        // Parents are written before their children, the same order as analysis,
                        // so m_Vazby finds every parent's new ID.
                        foreach (String l_sTab in c_arrPoradie)
                        {
                            foreach (NalezInstalacie l_n in a_res.p_Nalezy)
                            {
                                if (!String.Equals(l_n.p_Zaznam.p_Tabulka, l_sTab, StringComparison.OrdinalIgnoreCase)) continue;
                                // Skips Konflikt rows unless p_PrepisatKonflikty is set, and skips
                                // decisions such as Cudzi.
                                if (!m_MaSaZapisat(l_n)) continue;

                            // The new ID is registered at once under both keys, so children
                            // written later in this loop can resolve it.
                            if (l_n.p_Rozhodnutie == Rozhodnutie.Novy)
                            {
                                Int32 l_iNovy = m_Zaloz(l_tr, l_n, a_sVerzia, l_dt, l_dicId, l_dicIdKuriera);
                                l_n.p_IdCiela = l_iNovy;
                                m_Zapamataj(l_dicId, l_n.p_Zaznam, l_iNovy);

                                // A new KurierAPI row also becomes the courier's ID_KurierAPI
                                // target for the tables that follow.
                                if (String.Equals(l_sTab, "KurierAPI", StringComparison.OrdinalIgnoreCase))
                                {
                                    l_dicIdKuriera[l_n.p_Zaznam.p_Kurier] = l_iNovy;
                                }
                            }
                            else
                            {
                                // For RovnakaOprava only the CALLAZA_* columns are updated, since
                                // the content already matches.
                                m_Uprav(l_tr, l_n, a_sVerzia, l_dt, l_n.p_Rozhodnutie != Rozhodnutie.RovnakaOprava);
                            }
                            // Counts each written record, including inserts into SqlResources,
                            // where m_Zaloz returns ID 0.
                            l_iPocet++;
                            }
                        }

                        // Dennik sa zapisuje v tej istej transakcii.
                        m_ZapisDennik(l_tr, a_sVerzia, a_balik, a_res, l_dt, l_iPocet);

                        // After the commit the live tables hold the package and the journal row
                        // together.
                        l_tr.Commit();
                    }
                    catch
                    {
                        // A failing rollback is ignored so that the original exception is the one
                        // rethrown.
                        try { l_tr.Rollback(); } catch { }
                        throw;
                    }
                }

                // Marked OK only after the commit has succeeded.
                m_UkonciBeh(l_iBeh, c_sStavOk, null);
            }
            catch (Exception l_exc)
            {
                // The run row keeps the message, and its stamp stays protected from pruning
                // because its state is not OK.
                m_UkonciBeh(l_iBeh, c_sStavChyba, l_exc.Message);
                throw;
            }
            finally
            {
                // The lock row is deleted on every path that got past m_ZacniBeh, successful or
                // not.
                m_UvolniZamok();
            }

            return l_iPocet;
        }

        /// <summary>
        /// Ci sa ma zaznam zapisat. Konflikty len ked je zapnute p_PrepisatKonflikty.
        /// </summary>
        private Boolean m_MaSaZapisat(NalezInstalacie a_n)
        {
            // Cudzi and any other decision are never written.
            switch (a_n.p_Rozhodnutie)
            {
                case Rozhodnutie.Novy:            return true;
                case Rozhodnutie.Prepisat:        return true;
                case Rozhodnutie.RovnakaOprava:   return true;
                case Rozhodnutie.Konflikt:        return p_PrepisatKonflikty;
                default:                          return false;
            }
        }
        #endregion

        #region --- DENNIK ---
        private void m_ZarucDennik()
        {
            // Created once per target; its existence is checked with a query each time an install
            // runs.
            if (m_JeTabulka(c_sDennik)) return;

            // HANA creates a column table with an identity ID in the schema m_Meno names.
            if (_platforma == DbPlatform.Hana)
            {
                m_Prikaz("CREATE COLUMN TABLE " + m_Meno(c_sDennik) + " ( "
                    + "\"ID\" INTEGER GENERATED BY DEFAULT AS IDENTITY (START WITH 1 INCREMENT BY 1), "
                    + "\"Verzia\" NVARCHAR(20), \"Vydane\" NVARCHAR(30), \"Vydal\" NVARCHAR(100), \"Popis\" NCLOB, "
                    + "\"Kedy\" TIMESTAMP NOT NULL, \"Kto\" NVARCHAR(100), \"SumaDodavky\" NVARCHAR(100), "
                    + "\"Zaznamov\" INTEGER, \"Novych\" INTEGER, \"Prepisanych\" INTEGER, "
                    + "\"RovnakychOprav\" INTEGER, \"Konfliktov\" INTEGER, \"Cudzich\" INTEGER, "
                    + "\"Sprava\" NCLOB, PRIMARY KEY (\"ID\"))");
            }
            else
            {
                // MS SQL places it in dbo. With a named database, the DDL goes through that
                // database's sp_executesql with apostrophes doubled, so dbo resolves there and not
                // in the connection's database.
                String l_sDdl = "CREATE TABLE [dbo].[" + c_sDennik + "] ( "
                    + "[ID] INT IDENTITY(1,1) NOT NULL, "
                    + "[Verzia] NVARCHAR(20) NULL, [Vydane] NVARCHAR(30) NULL, [Vydal] NVARCHAR(100) NULL, "
                    + "[Popis] NVARCHAR(MAX) NULL, "
                    + "[Kedy] DATETIME NOT NULL, [Kto] NVARCHAR(100) NULL, [SumaDodavky] NVARCHAR(100) NULL, "
                    + "[Zaznamov] INT NULL, [Novych] INT NULL, [Prepisanych] INT NULL, "
                    + "[RovnakychOprav] INT NULL, [Konfliktov] INT NULL, [Cudzich] INT NULL, "
                    + "[Sprava] NVARCHAR(MAX) NULL, CONSTRAINT [PK_" + c_sDennik + "] PRIMARY KEY ([ID]))";

                if (_sDb.Length == 0) m_Prikaz(l_sDdl);
                else m_Prikaz("EXEC " + m_Obal(_sDb) + "..sp_executesql N'" + l_sDdl.Replace("'", "''") + "'");
            }
        }

        private void m_ZapisDennik(IDbTransaction a_tr, String a_sVerzia, Balik a_balik, VysledokInstalacie a_res, DateTime a_dt, Int32 a_iPocet)
        {
            // Column names and values are built as parallel lists, and parameter i binds value i,
            // so both lists must keep the same order.
            List<String> l_lstStlp = new List<String>();
            List<Object> l_lstHod  = new List<Object>();

            l_lstStlp.Add("Verzia");   l_lstHod.Add(a_sVerzia);
            l_lstStlp.Add("Vydane");   l_lstHod.Add(a_balik == null ? null : (Object)a_balik.p_Vydane);
            l_lstStlp.Add("Vydal");    l_lstHod.Add(a_balik == null ? null : (Object)a_balik.p_Vydal);
            l_lstStlp.Add("Popis");    l_lstHod.Add(a_balik == null ? null : (Object)a_balik.p_Popis);
            l_lstStlp.Add("Kedy");     l_lstHod.Add(a_dt);
            l_lstStlp.Add("Kto");      l_lstHod.Add(m_Kto());
            l_lstStlp.Add("SumaDodavky"); l_lstHod.Add(m_SumaBaliku(a_res));
            l_lstStlp.Add("Zaznamov"); l_lstHod.Add(a_iPocet);
            // The decision counts come from a_res.m_Pocet over all findings, while Zaznamov is the
            // number actually written, so skipped conflicts still appear in Konfliktov.
            l_lstStlp.Add("Novych");   l_lstHod.Add(a_res.m_Pocet(Rozhodnutie.Novy));
            l_lstStlp.Add("Prepisanych"); l_lstHod.Add(a_res.m_Pocet(Rozhodnutie.Prepisat));
            l_lstStlp.Add("RovnakychOprav"); l_lstHod.Add(a_res.m_Pocet(Rozhodnutie.RovnakaOprava));
            l_lstStlp.Add("Konfliktov"); l_lstHod.Add(a_res.m_Pocet(Rozhodnutie.Konflikt));
            l_lstStlp.Add("Cudzich");  l_lstHod.Add(a_res.m_Pocet(Rozhodnutie.Cudzi));
            l_lstStlp.Add("Sprava");   l_lstHod.Add(a_res.m_Prehlad());

            StringBuilder l_sbStl = new StringBuilder();
            StringBuilder l_sbPar = new StringBuilder();
            for (Int32 i = 0; i < l_lstStlp.Count; i++)
            {
                if (i > 0) { l_sbStl.Append(", "); l_sbPar.Append(", "); }
                l_sbStl.Append(m_Obal(l_lstStlp[i]));
                l_sbPar.Append(m_MenoPar(i));
            }

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.Transaction = a_tr;
                // The insert joins the install transaction, so the journal row exists only if the
                // install committed.
                l_cmd.CommandText = "INSERT INTO " + m_Meno(c_sDennik) + " (" + l_sbStl + ") VALUES (" + l_sbPar + ")";
                for (Int32 i = 0; i < l_lstHod.Count; i++) m_Par(l_cmd, m_MenoPar(i), l_lstHod[i]);
                l_cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns domain backslash user, or the user alone when the domain is empty; any exception
        /// from Environment gives the empty string.
        /// </summary>
        private static String m_Kto()
        {
            try
            {
                String l_sD = Environment.UserDomainName;
                return (l_sD.Length > 0 ? l_sD + "\\" : "") + Environment.UserName;
            }
            catch { return ""; }
        }

        /// <summary>
        /// Order-independent fingerprint of the package. Each finding becomes a Tabulka|Kluc|Suma
        /// line, the lines are sorted ordinally and keyed 000000, 000001 and so on, and
        /// Dodavka.m_Sucet hashes the result. The same records in another order give the same
        /// value.
        /// </summary>
        private static String m_SumaBaliku(VysledokInstalacie a_res)
        {
            List<String> l_lst = new List<String>();
            foreach (NalezInstalacie l_n in a_res.p_Nalezy)
                l_lst.Add(l_n.p_Zaznam.p_Tabulka + "|" + l_n.p_Zaznam.p_Kluc + "|" + l_n.p_Zaznam.p_Suma);
            l_lst.Sort(StringComparer.Ordinal);

            Dictionary<String, String> l_dic = new Dictionary<String, String>(StringComparer.Ordinal);
            for (Int32 i = 0; i < l_lst.Count; i++)
                l_dic[i.ToString("D6", CultureInfo.InvariantCulture)] = l_lst[i];

            return Dodavka.m_Sucet(l_dic);
        }
        #endregion

        /// <summary>
        /// Zalozi zaznam v jednej tabulke a vrati ID, ktore mu databaza pridelila (0 pri tabulke bez identity).
        /// </summary>
        private Int32 m_Zaloz(IDbTransaction a_tr, NalezInstalacie a_n, String a_sVerzia, DateTime a_dt,
                              Dictionary<String, Int32> a_dicId,
                              Dictionary<String, Int32> a_dicIdKuriera)
        {
            // Inserts one record; the type cache decides which package columns exist in the target
            // and their CLR types.
            DodavkaZaznam l_z = a_n.p_Zaznam;
            Dictionary<String, Type> l_dicTypy = m_Typy(l_z.p_Tabulka);

            List<String> l_lstStlp = new List<String>();
            List<Object> l_lstHod  = new List<Object>();

            foreach (KeyValuePair<String, String> l_dvo in l_z.p_Hodnoty)
            {
                // Package columns the target lacks are dropped without notice.
                if (!l_dicTypy.ContainsKey(l_dvo.Key)) continue;
                l_lstStlp.Add(l_dvo.Key);
                // Package values arrive as text; Dodavka.m_ZTextu converts each one to the
                // column's CLR type before binding.
                l_lstHod.Add(Dodavka.m_ZTextu(l_dvo.Value, l_dicTypy[l_dvo.Key]));
            }

            // Vazby na uz zalozenych rodicov.
            Dictionary<String, Int32> l_dicVazby = m_Vazby(l_z, l_dicTypy, a_dicId, a_dicIdKuriera);
            foreach (KeyValuePair<String, Int32> l_dvo in l_dicVazby)
            {
                l_lstStlp.Add(l_dvo.Key);
                l_lstHod.Add(l_dvo.Value);
            }

            // The CALLAZA_* columns are added after content and links, and the parameter indexes
            // follow that same order.
            m_PridajEvidenciu(l_lstStlp, l_lstHod, l_dicTypy, l_z, a_sVerzia, a_dt, m_HodnotaUid(l_z.p_Uid));

            // Placeholders p0 to pN follow the column list, so value i binds to column i.
            StringBuilder l_sbStl = new StringBuilder();
            StringBuilder l_sbPar = new StringBuilder();
            for (Int32 i = 0; i < l_lstStlp.Count; i++)
            {
                if (i > 0) { l_sbStl.Append(", "); l_sbPar.Append(", "); }
                l_sbStl.Append(m_Obal(l_lstStlp[i]));
                l_sbPar.Append(m_MenoPar(i));
            }

            // Decided by name alone; only SqlResources counts as a table without identity.
            Boolean l_bIdentita = m_MaIdentitu(l_z.p_Tabulka);
            String l_sSql = "INSERT INTO " + m_Meno(l_z.p_Tabulka) + " (" + l_sbStl + ") VALUES (" + l_sbPar + ")";

            // The identity query rides in the same batch, so SCOPE_IDENTITY returns the ID of this
            // very insert.
            if (l_bIdentita && _platforma != DbPlatform.Hana)
            {
                l_sSql += "; SELECT CAST(SCOPE_IDENTITY() AS INT)";
            }

            Object l_o = null;
            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.Transaction = a_tr;
                l_cmd.CommandText = l_sSql;

                for (Int32 i = 0; i < l_lstHod.Count; i++)
                    m_Par(l_cmd, m_MenoPar(i), l_lstHod[i]);

                if (l_bIdentita && _platforma != DbPlatform.Hana)
                {
                    l_o = l_cmd.ExecuteScalar();
                }
                else
                {
                    l_cmd.ExecuteNonQuery();
                }
            }

            // Without identity the caller stores 0 as the target ID; SqlResources rows are matched
            // by Code instead.
            if (!l_bIdentita) return 0;

            // HANA vracia pridelene ID samostatnym dotazom.
            if (_platforma == DbPlatform.Hana)
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    l_cmd.Transaction = a_tr;
                    // Runs on the same connection and transaction right after the insert, so it
                    // reports the ID that insert generated.
                    l_cmd.CommandText = "SELECT CURRENT_IDENTITY_VALUE() FROM DUMMY";
                    l_o = l_cmd.ExecuteScalar();
                }
            }

            Int32 l_iId = m_Int(l_o);
            // A missing ID throws, which rolls back the whole install transaction in m_Vykonaj.
            if (l_iId <= 0)
                throw new InvalidOperationException("Po zalozeni zaznamu " + l_z.p_Tabulka + " [" + l_z.p_Kluc + "] sa nepodarilo zistit pridelene ID.");

            return l_iId;
        }

        #region --- UPRAVA ---
        /// <summary>
        /// Aktualizuje existujuci zaznam podla jeho ID, pri tabulke bez identity podla Code.
        /// </summary>
        private void m_Uprav(IDbTransaction a_tr, NalezInstalacie a_n, String a_sVerzia, DateTime a_dt, Boolean a_bAjObsah)
        {
            // Updates one row found during analysis. With a_bAjObsah false, for RovnakaOprava,
            // only the CALLAZA_* columns are set.
            DodavkaZaznam l_z = a_n.p_Zaznam;
            Dictionary<String, Type> l_dicTypy = m_Typy(l_z.p_Tabulka);

            List<String> l_lstStlp = new List<String>();
            List<Object> l_lstHod  = new List<Object>();

            if (a_bAjObsah)
            {
                // Same column filtering and conversion as m_Zaloz, so a column missing in the
                // target is left out.
                foreach (KeyValuePair<String, String> l_dvo in l_z.p_Hodnoty)
                {
                    if (!l_dicTypy.ContainsKey(l_dvo.Key)) continue;
                    l_lstStlp.Add(l_dvo.Key);
                    l_lstHod.Add(Dodavka.m_ZTextu(l_dvo.Value, l_dicTypy[l_dvo.Key]));
                }
            }

            // Tracking columns are always set, which re-stamps the row's version, time and stored
            // sum for the next analysis.
            m_PridajEvidenciu(l_lstStlp, l_lstHod, l_dicTypy, l_z, a_sVerzia, a_dt, m_HodnotaUid(l_z.p_Uid));

            StringBuilder l_sbStl = new StringBuilder();
            for (Int32 i = 0; i < l_lstStlp.Count; i++)
            {
                if (i > 0) l_sbStl.Append(", ");
                // For example, two columns give [A] = @p0, [B] = @p1; placeholder i matches value
                // i bound below.
                l_sbStl.Append(m_Obal(l_lstStlp[i])).Append(" = @p").Append(i.ToString(CultureInfo.InvariantCulture));
            }

            // SqlResources rows are located by Code and every other table by ID, both taken from
            // the analysis finding.
            Boolean l_bKodom = !m_MaIdentitu(l_z.p_Tabulka);

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.Transaction = a_tr;
                l_cmd.CommandText = "UPDATE " + m_Meno(l_z.p_Tabulka) + " SET " + l_sbStl
                                  + " WHERE " + m_Obal(l_bKodom ? "Code" : "ID") + " = @kluc";

                for (Int32 i = 0; i < l_lstHod.Count; i++) m_Par(l_cmd, m_MenoPar(i), l_lstHod[i]);
                // The key value comes from the finding, so the update targets the row matched
                // during analysis.
                m_Par(l_cmd, "@kluc", l_bKodom ? (Object)a_n.p_KodCiela : (Object)a_n.p_IdCiela);

                l_cmd.ExecuteNonQuery();
            }
        }
        #endregion

        #region --- STROM: VAZBY MEDZI TABULKAMI ---
        /// <summary>
        /// Vazby zaznamu na jeho rodica, postara a odkazovany webservis v cielovej databaze.
        /// </summary>
        private Dictionary<String, Int32> m_Vazby(DodavkaZaznam a_z, Dictionary<String, Type> a_dicTypy,
                                                  Dictionary<String, Int32> a_dicId, Dictionary<String, Int32> a_dicIdKuriera)
        {
            // Returns link column names mapped to target IDs; a link that cannot be resolved is
            // left out, so the column is not written.
            Dictionary<String, Int32> l_dic = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            String l_sStlpec, l_sRodic;

            // Applies only when the table has a parent link and the target actually has that
            // column, according to the type cache.
            if (m_Vazba(a_z.p_Tabulka, out l_sStlpec, out l_sRodic) && a_dicTypy.ContainsKey(l_sStlpec))
            {
                Int32 l_iId = 0;
                Boolean l_bMa = false;

                // Source parent ID is tried first, then the parent key, the same order m_Posud
                // follows.
                if (a_z.p_IdRodica > 0)
                {
                    l_bMa = a_dicId.TryGetValue(m_KlucIdRodica(l_sRodic, a_z.p_IdRodica), out l_iId);
                }
                if (!l_bMa)
                {
                    l_bMa = a_dicId.TryGetValue(m_KlucRodica(l_sRodic, a_z.p_Kurier, a_z.p_KlucRodica), out l_iId);
                }

                // An unresolved parent leaves the link column unwritten.
                if (l_bMa) l_dic[l_sStlpec] = l_iId;
            }

            // Odkaz na postara, ak ho tabulka ma a nevyplnil sa vazbou na rodica.
            if (a_dicTypy.ContainsKey("ID_KurierAPI") && !l_dic.ContainsKey("ID_KurierAPI"))
            {
                // Used for tables that have ID_KurierAPI but did not receive it through the parent
                // link above, taking the courier's KurierAPI ID from this run.
                Int32 l_iIdKuriera;
                if (a_dicIdKuriera.TryGetValue(a_z.p_Kurier ?? "", out l_iIdKuriera))
                {
                    l_dic["ID_KurierAPI"] = l_iIdKuriera;
                }
            }

            // Odkaz na webservis. Ked sa v cielovej databaze nenajde, ostava NULL.
            if (!String.IsNullOrEmpty(a_z.p_KlucOdkazu) && a_dicTypy.ContainsKey("ID_KurierAPIWebServis") && !l_dic.ContainsKey("ID_KurierAPIWebServis"))
            {
                // Resolved only for records carrying a webservice key, through the webservice's
                // source ID first and its key second.
                Int32 l_iId2;
                Boolean l_bMaV2 = false;
                if (a_z.p_IdOdkazu > 0)
                {
                    l_bMaV2 = a_dicId.TryGetValue(m_KlucIdRodica("KurierAPIWebServis", a_z.p_IdOdkazu), out l_iId2);
                }
                else
                {
                    l_iId2 = 0;
                }
                if (!l_bMaV2)
                {
                    l_bMaV2 = a_dicId.TryGetValue(m_KlucRodica("KurierAPIWebServis", a_z.p_Kurier, a_z.p_KlucOdkazu), out l_iId2);
                }
                // If neither lookup finds the webservice, the column is not written and stays
                // NULL.
                if (l_bMaV2) l_dic["ID_KurierAPIWebServis"] = l_iId2;
            }

            return l_dic;
        }
        #endregion

        #region --- POMOCNE METODY ---
        /// <summary>
        /// Prida stlpce evidencie, ktore tabulka ma.
        /// </summary>
        private static void m_PridajEvidenciu(List<String> a_lstStlpce, List<Object> a_lstHodnoty,
                                              Dictionary<String, Type> a_dicTypy, DodavkaZaznam a_z,
                                              String a_sVerzia, DateTime a_dt, Object a_oUid)
        {
            // Always appended in the order UID, Verzia, Zmena, Suma and only where the target has
            // the column; the placeholders continue from the content columns.
            if (a_dicTypy.ContainsKey("CALLAZA_UID"))    { a_lstStlpce.Add("CALLAZA_UID");    a_lstHodnoty.Add(a_oUid); }
            if (a_dicTypy.ContainsKey("CALLAZA_Verzia")) { a_lstStlpce.Add("CALLAZA_Verzia"); a_lstHodnoty.Add(a_sVerzia); }
            if (a_dicTypy.ContainsKey("CALLAZA_Zmena"))  { a_lstStlpce.Add("CALLAZA_Zmena");  a_lstHodnoty.Add(a_dt); }
            // The package's fingerprint is stored, and the next m_Posud compares it with a sum
            // recomputed from the live row.
            if (a_dicTypy.ContainsKey("CALLAZA_Suma"))   { a_lstStlpce.Add("CALLAZA_Suma");   a_lstHodnoty.Add(a_z.p_Suma); }
        }

        /// <summary>
        /// Meno parametra podla platformy.
        /// </summary>
        private String m_MenoPar(Int32 a_i)
        {
            // DbTovaren supplies the platform's parameter form for the names p0, p1 and so on.
            return DbTovaren.m_NazovParametra(_platforma, "p" + a_i.ToString(CultureInfo.InvariantCulture));
        }

        private static void m_Par(IDbCommand a_cmd, String a_sMeno, Object a_o)
        {
            IDbDataParameter l_par = a_cmd.CreateParameter();
            l_par.ParameterName = a_sMeno;
            // C# null becomes DBNull, so missing values reach the database as NULL.
            l_par.Value         = a_o == null ? (Object)DBNull.Value : a_o;
            a_cmd.Parameters.Add(l_par);
        }
        #endregion

        #region --- OBNOVA ZO ZALOHY ---
        /// <summary>
        /// Tabulky s identitou. SqlResources identitu nema.
        /// </summary>
        private static Boolean m_MaIdentitu(String a_sTab)
        {
            // Every table other than SqlResources is treated as having an identity ID.
            return !String.Equals(a_sTab, "SqlResources", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Vrati konfiguraciu postarov do stavu poslednej uplnej zalohy. Vola sa zvlast, len na vyslovnu ziadost.
        /// </summary>
        public String m_ObnovZoZalohy()
        {
            // Restores from the newest stamp that has a backup for every present table; if there
            // is none, it throws before touching any data.
            String l_sSet = m_NajnovsiSet();
            if (l_sSet == null)
                throw new Exception(Texty.m_T("V databaze nie je ziadna uplna zaloha konfiguracie postarov - niet z coho obnovovat."));

            StringBuilder l_sb = new StringBuilder();
            l_sb.AppendLine(Texty.m_T("=== NAVRAT ZO ZALOHY {0} ===", l_sSet));

            if (_con.State != ConnectionState.Open) _con.Open();

            List<String> l_lstTab = new List<String>();
            // Only tables that have both a live table and a backup under that stamp are restored.
            foreach (String l_sTab in c_arrPoradie)
            {
                if (m_JeTabulka(l_sTab) && m_JeTabulka(l_sTab + "_" + l_sSet)) l_lstTab.Add(l_sTab);
            }

            // Column lists are read before the transaction starts.
            Dictionary<String, String> l_dicSpolocne = new Dictionary<String, String>(StringComparer.OrdinalIgnoreCase);
            // Column lists are read through m_StlpceTabulky, which runs commands without the
            // transaction, so this must happen before BeginTransaction.
            foreach (String l_sTab in l_lstTab) l_dicSpolocne[l_sTab] = m_SpolocneStlpce(l_sTab, l_sTab + "_" + l_sSet);

            using (IDbTransaction l_tr = _con.BeginTransaction())
            {
                // The live tables are emptied completely in reverse c_arrPoradie order, children
                // first, and not only the rows of some couriers.
                try
                {
                    // Mazanie v opacnom poradi - najprv deti.
                    for (Int32 i = l_lstTab.Count - 1; i >= 0; i--)
                        m_Prikaz(l_tr, "DELETE FROM " + m_Meno(l_lstTab[i]));

                    // Naplnenie zo zalohy, s ID zo zalohy.
                    foreach (String l_sTab in l_lstTab)
                    {
                        // The backup table name is the table name, an underscore and the stamp,
                        // matching what m_Zalohuj creates.
                        String l_sZal = l_sTab + "_" + l_sSet;

                        String l_sSpolocne = l_dicSpolocne[l_sTab];
                        // Without shared columns the table stays empty after the delete above, and
                        // the report notes the skip.
                        if (l_sSpolocne.Length == 0)
                        {
                            l_sb.AppendLine(Texty.m_T("  {0} - zaloha nema ani jeden spolocny stlpec, preskocene", l_sTab));
                            continue;
                        }

                        // On MS SQL, IDENTITY_INSERT lets the backup's IDs go in unchanged, so the
                        // links between restored tables still match.
                        Boolean l_bIdentita = m_MaIdentitu(l_sTab) && _platforma != DbPlatform.Hana;
                        if (l_bIdentita) m_Prikaz(l_tr, "SET IDENTITY_INSERT " + m_Meno(l_sTab) + " ON");
                        try
                        {
                            m_Prikaz(l_tr, "INSERT INTO " + m_Meno(l_sTab) + " (" + l_sSpolocne + ") SELECT " + l_sSpolocne + " FROM " + m_Meno(l_sZal));
                        }
                        finally
                        {
                            // Switched off in finally because MS SQL allows IDENTITY_INSERT on
                            // only one table per session at a time, and the next table needs it.
                            if (l_bIdentita) m_Prikaz(l_tr, "SET IDENTITY_INSERT " + m_Meno(l_sTab) + " OFF");
                        }

                        l_sb.AppendLine("  " + l_sTab + " <- " + l_sZal);
                    }
                    // All tables are restored or none.
                    l_tr.Commit();
                }
                catch
                {
                    try { l_tr.Rollback(); } catch { }
                    throw;
                }
            }

            // Pocitadla identity sa nastavia za najvyssie obnovene ID.
            foreach (String l_sTab in l_lstTab)
            {
                // Counter resets run after the commit and outside the transaction; a failure is
                // written into the report and not thrown.
                if (m_MaIdentitu(l_sTab)) m_NastavPocitadlo(l_sTab, l_sb);
            }

            return l_sb.ToString();
        }

        /// <summary>
        /// Najnovsia pecat zalohy, ktora existuje pre vsetky pritomne tabulky. Null, ak ziadna.
        /// </summary>
        private String m_NajnovsiSet()
        {
            // Counts, for each stamp, how many present tables have a backup with it; l_iTab counts
            // the tables that exist.
            Dictionary<String, Int32> l_dic = new Dictionary<String, Int32>(StringComparer.OrdinalIgnoreCase);
            Int32 l_iTab = 0;

            foreach (String l_sTab in c_arrPoradie)
            {
                if (!m_JeTabulka(l_sTab)) continue;
                l_iTab++;

                foreach (String l_s in m_NajdiZalohy(l_sTab))
                {
                    String l_sPecat = l_s.Substring(l_sTab.Length + 1);
                    Int32 l_i;
                    l_dic[l_sPecat] = l_dic.TryGetValue(l_sPecat, out l_i) ? l_i + 1 : 1;
                }
            }

            List<String> l_lst = new List<String>();
            foreach (KeyValuePair<String, Int32> l_dvo in l_dic)
            {
                // A stamp qualifies only when every present table has it. With three present
                // tables, a stamp found for all three qualifies, while one found for only two does
                // not.
                if (l_dvo.Value >= l_iTab) l_lst.Add(l_dvo.Key);
            }

            if (l_lst.Count == 0) return null;

            l_lst.Sort(StringComparer.OrdinalIgnoreCase);
            // Stamps sort as text in time order, so the last one is the newest; suffixed names
            // such as _2 count as separate stamps.
            return l_lst[l_lst.Count - 1];    // yyyyMMdd_HHmmss - posledna je najnovsia
        }

        /// <summary>
        /// Stlpce, ktore maju obe tabulky, v poradi zivej tabulky.
        /// </summary>
        private String m_SpolocneStlpce(String a_sTab, String a_sZaloha)
        {
            // Returns the quoted shared columns in live-table order. The same text serves both the
            // INSERT list and the SELECT list, so the columns line up; no shared column gives the
            // empty string.
            List<String> l_lstZal = m_StlpceTabulky(a_sZaloha);

            Dictionary<String, Boolean> l_dic = new Dictionary<String, Boolean>(StringComparer.OrdinalIgnoreCase);
            foreach (String l_s in l_lstZal) l_dic[l_s] = true;

            StringBuilder l_sb = new StringBuilder();
            foreach (String l_s in m_StlpceTabulky(a_sTab))
            {
                if (!l_dic.ContainsKey(l_s)) continue;
                if (l_sb.Length > 0) l_sb.Append(", ");
                l_sb.Append(m_Obal(l_s));
            }
            return l_sb.ToString();
        }

        /// <summary>
        /// Nastavi pocitadlo identity za najvyssie ID v tabulke.
        /// </summary>
        private void m_NastavPocitadlo(String a_sTab, StringBuilder a_sb)
        {
            try
            {
                Int32 l_iMax;
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    // An empty table gives a NULL maximum, which m_Int turns into 0.
                    l_cmd.CommandText = "SELECT MAX(" + m_Obal("ID") + ") FROM " + m_Meno(a_sTab);
                    l_iMax = m_Int(l_cmd.ExecuteScalar());
                }

                if (_platforma == DbPlatform.Hana)
                {
                    // On HANA the identity restarts at the maximum plus one.
                    m_Prikaz("ALTER TABLE " + m_Meno(a_sTab) + " ALTER (" + m_Obal("ID") + " BIGINT GENERATED BY DEFAULT AS IDENTITY (RESTART WITH " + (l_iMax + 1).ToString(CultureInfo.InvariantCulture) + "))");
                }
                else
                {
                    // On MS SQL the reseed to the maximum makes the next generated ID follow it.
                    m_Prikaz("DBCC CHECKIDENT ('" + m_Meno(a_sTab) + "', RESEED, " + l_iMax.ToString(CultureInfo.InvariantCulture) + ")");
                }

                a_sb.AppendLine(Texty.m_T("  pocitadlo {0} za {1}", a_sTab, l_iMax));
            }
            catch (Exception l_exc)
            {
                // A failure only adds a line to the report, since the data is already committed.
                a_sb.AppendLine(Texty.m_T("  ! pocitadlo {0} sa nepodarilo nastavit: {1}", a_sTab, l_exc.Message));
            }
        }
        #endregion

        #region --- STRUKTURA (evidencia na cielovych tabulkach) ---
        /// <summary>
        /// Skontroluje, ze cielove tabulky existuju a maju stlpce evidencie; chybajuce doplni ako nullable.
        /// Vrati true, ak sa nieco doplnilo.
        /// </summary>
        public Boolean m_ZarucStrukturu(IList<String> a_lstHlasenia)
        {
            // A null list gets a throwaway one, so callers may ignore the messages.
            if (a_lstHlasenia == null) a_lstHlasenia = new List<String>();
            Boolean l_bDopln = false;

            // Every table in c_arrPoradie, SqlResources included, must exist; analysis stops with
            // an exception on the first missing one.
            foreach (String l_sTab in c_arrPoradie)
            {
                // An empty list means the table is missing or unreadable, because m_StlpceTabulky
                // swallows the error.
                List<String> l_lst = m_StlpceTabulky(l_sTab);
                if (l_lst.Count == 0)
                    throw new Exception("V cielovej databaze nie je tabulka " + l_sTab + " - dodavka sa nema kam nainstalovat.");

                foreach (String l_sCol in c_arrEvidencia)
                {
                    // The check ignores case, so an existing column differing only in case is not
                    // added twice.
                    if (m_Obsahuje(l_lst, l_sCol)) continue;

                    // Added as nullable so existing rows stay valid; the NULL values later count
                    // as not yet managed in m_Posud.
                    String l_sDef = m_Obal(l_sCol) + " " + m_TypStlpca(l_sCol) + " NULL";
                    // HANA chce pri ALTER TABLE ADD definiciu v zatvorkach, MS SQL bez nich.
                    m_Prikaz("ALTER TABLE " + m_Meno(l_sTab) + " ADD " + (_platforma == DbPlatform.Hana ? "(" + l_sDef + ")" : l_sDef));
                    a_lstHlasenia.Add("doplneny stlpec " + l_sTab + "." + l_sCol);
                    l_bDopln = true;
                }
            }

            return l_bDopln;
        }

        /// <summary>
        /// Na HANA nahradi CommandText jeho HANA znenim (CommandText_H) a prepocita sucet zaznamu.
        /// </summary>
        private void m_PrepniDialekt(Balik a_balik, VysledokInstalacie a_res)
        {
            // On HANA, swaps CommandText for CommandText_H in package records, in place, and
            // recomputes their fingerprint; on other platforms it returns at once.
            Int32 l_iPrePrepisanych = 0;
            List<String> l_lstBezHana = new List<String>();

            if (_platforma != DbPlatform.Hana) return;

            foreach (BalikPostar l_bp in a_balik.p_Postari)
            {
                foreach (DodavkaZaznam l_z in l_bp.p_Zaznamy)
                {
                    // Only records that carry CommandText are touched.
                    if (!l_z.p_Hodnoty.ContainsKey("CommandText")) continue;

                    String l_sH = null;
                    if (l_z.p_Hodnoty.ContainsKey("CommandText_H"))
                        l_sH = l_z.p_Hodnoty["CommandText_H"];

                    // A record without HANA text keeps its original command and is listed in the
                    // warning by key, or by ? when it has none.
                    if (String.IsNullOrEmpty(l_sH))
                    {
                        l_lstBezHana.Add(l_z.p_Kluc ?? "?");
                        continue;
                    }

                    l_z.p_Hodnoty["CommandText"] = l_sH;
                    // Recomputed over all values, so the sum that m_Posud compares and
                    // CALLAZA_Suma stores reflects the text actually installed.
                    l_z.p_Suma = Dodavka.m_Sucet(l_z.p_Hodnoty);
                    l_iPrePrepisanych++;
                }
            }

            if (l_iPrePrepisanych > 0)
                a_res.p_Struktura.Add("HANA: prepnutych prikazov na HANA dialekt: " + l_iPrePrepisanych.ToString(CultureInfo.InvariantCulture));

            if (l_lstBezHana.Count > 0)
                a_res.p_Varovania.Add("HANA: " + l_lstBezHana.Count.ToString(CultureInfo.InvariantCulture)
                    + " dotazov nema HANA text (CommandText_H) a zostava v nich MS SQL prikaz, ktory na HANA spadne"
                    + ": " + String.Join(", ", l_lstBezHana.ToArray()));
        }

        private String m_TypStlpca(String a_sStlpec)
        {
            Boolean l_bHana = _platforma == DbPlatform.Hana;

            // The switch is case-sensitive, and the callers pass the exact names from
            // c_arrEvidencia.
            switch (a_sStlpec)
            {
                case "CALLAZA_UID":        return l_bHana ? "NVARCHAR(36)" : "UNIQUEIDENTIFIER";
                case "CALLAZA_Verzia":     return "NVARCHAR(20)";
                case "CALLAZA_Zmena":      return l_bHana ? "TIMESTAMP" : "DATETIME";
                case "CALLAZA_Suma":       return "NVARCHAR(100)";
                default: throw new ArgumentException("Neznamy stlpec evidencie: " + a_sStlpec);
            }
        }
        #endregion

        #region --- UID <-> HODNOTA V TABULKE ---
        /// <summary>
        /// UID z hodnoty v tabulke. HANA vracia NVARCHAR(36), MS SQL uniqueidentifier.
        /// </summary>
        private static Boolean m_Uid(Object a_o, out Guid a_g)
        {
            // Null, DBNull, text that does not parse and the empty Guid all return false, which
            // m_Posud treats as having no UID.
            a_g = Guid.Empty;
            if (a_o == null || a_o == DBNull.Value) return false;
            if (a_o is Guid) { a_g = (Guid)a_o; return a_g != Guid.Empty; }

            // HANA stores the UID as NVARCHAR(36), so text is trimmed and parsed.
            String l_s = Dodavka.m_Text(a_o).Trim();
            if (l_s.Length == 0) return false;

            try { a_g = new Guid(l_s); }
            catch { return false; }

            return a_g != Guid.Empty;
        }

        private Object m_HodnotaUid(Guid a_g)
        {
            // Matches the column type that m_TypStlpca creates on each platform.
            if (_platforma != DbPlatform.Hana) return a_g;  // MS SQL: uniqueidentifier
            return a_g.ToString();                          // HANA: NVARCHAR(36)
        }
        #endregion

        #region --- NASTROJE ---
        private static Boolean m_Obsahuje(IList<String> a_lst, String a_s)
        {
            // Linear scan ignoring case.
            foreach (String l_s in a_lst) if (String.Equals(l_s, a_s, StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Mena stlpcov tabulky v cielovej databaze. Prazdny zoznam, ak tabulka nie je.
        /// </summary>
        private List<String> m_StlpceTabulky(String a_sTab)
        {
            List<String> l_lst = new List<String>();

            if (_con.State != ConnectionState.Open) _con.Open();

            try
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    // WHERE 1 = 0 returns no rows but still yields the column metadata.
                    l_cmd.CommandText = "SELECT * FROM " + m_Meno(a_sTab) + " WHERE 1 = 0";
                    using (IDataReader l_dr = l_cmd.ExecuteReader())
                    {
                        for (Int32 i = 0; i < l_dr.FieldCount; i++) l_lst.Add(l_dr.GetName(i));
                    }
                }
            }
            catch
            {
                // Tabulka tu nie je - zoznam ostava prazdny.
            }

            // Any error, whether a missing table or a refused permission, gives an empty list, so
            // callers cannot tell them apart.
            return l_lst;
        }
        /// <summary>
        /// Each call runs a query, so loops such as m_VolneMeno cost one round-trip per probe.
        /// </summary>
        private Boolean m_JeTabulka(String a_sTab) { return m_StlpceTabulky(a_sTab).Count > 0; }

        private void m_Prikaz(String a_sSql)
        {
            // Runs outside any transaction; the callers use it for DDL, backups, lock handling and
            // counter resets.
            if (_con.State != ConnectionState.Open) _con.Open();

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.CommandText = a_sSql;
                l_cmd.ExecuteNonQuery();
            }
        }

        private String m_Obal(String a_sMeno)
        {
            // MS SQL uses brackets and HANA double quotes, around the name exactly as given.
            if (_platforma != DbPlatform.Hana) return "[" + a_sMeno + "]";
            return "\"" + a_sMeno + "\"";
        }

        /// <summary>
        /// Nacita vsetky riadky tabulky a zapamata si typy jej stlpcov.
        /// </summary>
        private List<Dictionary<String, Object>> m_Citaj(String a_sTab)
        {
            // On MS SQL the read uses NOLOCK, so uncommitted changes of other sessions may be
            // seen.
            String l_sSql = "SELECT * FROM " + m_Meno(a_sTab) + (_platforma == DbPlatform.MsSql ? " WITH (NOLOCK)" : "");
            List<Dictionary<String, Object>> l_lst = new List<Dictionary<String, Object>>();

            if (_con.State != ConnectionState.Open) _con.Open();

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                l_cmd.CommandText = l_sSql;

                using (IDataReader l_dr = l_cmd.ExecuteReader())
                {
                    Dictionary<String, Type> l_dicTypy = new Dictionary<String, Type>(StringComparer.OrdinalIgnoreCase);
                    // The cache entry is replaced on every read, so it reflects any columns
                    // m_ZarucStrukturu just added.
                    for (Int32 i = 0; i < l_dr.FieldCount; i++) l_dicTypy[l_dr.GetName(i)] = l_dr.GetFieldType(i);
                    _dicTypy[a_sTab] = l_dicTypy;

                    while (l_dr.Read())
                    {
                        Dictionary<String, Object> l_dicRiadok = new Dictionary<String, Object>(StringComparer.OrdinalIgnoreCase);
                        for (Int32 i = 0; i < l_dr.FieldCount; i++)
                            l_dicRiadok[l_dr.GetName(i)] = l_dr.IsDBNull(i) ? null : l_dr.GetValue(i);
                        l_lst.Add(l_dicRiadok);
                    }
                }
            }

            return l_lst;
        }

        private Dictionary<String, Type> m_Typy(String a_sTab)
        {
            Dictionary<String, Type> l_dic;

            // A cached table returns at once; otherwise the whole table is read only to fill the
            // cache.
            if (_dicTypy.TryGetValue(a_sTab, out l_dic)) return l_dic;

            m_Citaj(a_sTab);
            // If the table is still not cached, an empty map comes back, and m_Zaloz and m_Uprav
            // then write no columns for it.
            if (!_dicTypy.TryGetValue(a_sTab, out l_dic))
                return new Dictionary<String, Type>(StringComparer.OrdinalIgnoreCase);

            return l_dic;
        }

        private String m_Meno(String a_sTab)
        {
            // With schema X, HANA gets "X"."KurierAPI" and MS SQL gets [X].dbo.[KurierAPI]; with
            // no name, the table name alone.
            if (_platforma == DbPlatform.Hana)
            {
                if (_sDb.Length != 0) return "\"" + _sDb + "\".\"" + a_sTab + "\"";
                return "\"" + a_sTab + "\"";
            }

            if (_sDb.Length != 0) return "[" + _sDb + "].dbo.[" + a_sTab + "]";
            return "[" + a_sTab + "]";
        }

        private static Object m_Val(Dictionary<String, Object> a_dr, String a_sCol)
        {
            Object l_o;
            // A column missing from the row returns null, the same as a NULL value.
            if (!a_dr.TryGetValue(a_sCol, out l_o)) return null;
            return l_o;
        }

        private static Int32 m_Int(Object a_o)
        {
            // Null and DBNull give 0, and a failed conversion also gives 0, so non-numeric text
            // reads as 0.
            if (a_o == null || a_o == DBNull.Value) return 0;

            try { return Convert.ToInt32(a_o, CultureInfo.InvariantCulture); }
            catch { return 0; }
        }

        /// <summary>
        /// Zalozi tabulky behov a zamku instalacie, ak chybaju.
        /// </summary>
        private void m_ZarucBeh()
        {
            // Each table is created only when missing; HANA uses identity and timestamp columns
            // and MS SQL goes through m_DdlVDatabaze.
            if (!m_JeTabulka(c_sBeh))
            {
                if (_platforma == DbPlatform.Hana)
                {
                    m_Prikaz("CREATE COLUMN TABLE " + m_Meno(c_sBeh) + " ( "
                        + "\"ID\" INTEGER GENERATED BY DEFAULT AS IDENTITY (START WITH 1 INCREMENT BY 1), "
                        + "\"Zaciatok\" TIMESTAMP NOT NULL, \"Koniec\" TIMESTAMP, "
                        + "\"Stav\" NVARCHAR(10) NOT NULL, \"Verzia\" NVARCHAR(20), "
                        + "\"Kto\" NVARCHAR(100), \"Pocitac\" NVARCHAR(100), "
                        + "\"Zaloha\" NVARCHAR(20), \"Chyba\" NCLOB, PRIMARY KEY (\"ID\"))");
                }
                else
                {
                    m_DdlVDatabaze("CREATE TABLE [dbo].[" + c_sBeh + "] ( "
                        + "[ID] INT IDENTITY(1,1) NOT NULL, "
                        + "[Zaciatok] DATETIME NOT NULL, [Koniec] DATETIME NULL, "
                        + "[Stav] NVARCHAR(10) NOT NULL, [Verzia] NVARCHAR(20) NULL, "
                        + "[Kto] NVARCHAR(100) NULL, [Pocitac] NVARCHAR(100) NULL, "
                        + "[Zaloha] NVARCHAR(20) NULL, [Chyba] NVARCHAR(MAX) NULL, "
                        + "CONSTRAINT [PK_" + c_sBeh + "] PRIMARY KEY ([ID]))");
                }
            }

            // The lock table gets Kluc as its primary key, which is what makes a second lock
            // insert fail.
            if (m_JeTabulka(c_sZamok)) return;

            if (_platforma == DbPlatform.Hana)
            {
                m_Prikaz("CREATE COLUMN TABLE " + m_Meno(c_sZamok) + " ( "
                    + "\"Kluc\" NVARCHAR(20) NOT NULL, \"Kedy\" TIMESTAMP NOT NULL, "
                    + "\"Kto\" NVARCHAR(100), \"Pocitac\" NVARCHAR(100), \"Beh\" INTEGER, "
                    + "PRIMARY KEY (\"Kluc\"))");
            }
            else
            {
                m_DdlVDatabaze("CREATE TABLE [dbo].[" + c_sZamok + "] ( "
                    + "[Kluc] NVARCHAR(20) NOT NULL, "
                    + "[Kedy] DATETIME NOT NULL, [Kto] NVARCHAR(100) NULL, [Pocitac] NVARCHAR(100) NULL, "
                    + "[Beh] INT NULL, CONSTRAINT [PK_" + c_sZamok + "] PRIMARY KEY ([Kluc]))");
            }
        }

        /// <summary>
        /// Without a database name the DDL runs as is; otherwise it runs through that database's
        /// sp_executesql with apostrophes doubled, so dbo resolves there.
        /// </summary>
        private void m_DdlVDatabaze(String a_sTelo)
        {
            if (_sDb.Length == 0) { m_Prikaz(a_sTelo); return; }
            m_Prikaz("EXEC " + m_Obal(_sDb) + "..sp_executesql N'" + a_sTelo.Replace("'", "''") + "'");
        }

        /// <summary>
        /// Zalozi beh instalacie a zaberie zamok. Opusteny zamok (starsi nez c_iZamokMinut) prevezme.
        /// </summary>
        private Int32 m_ZacniBeh(String a_sVerzia, IList<String> a_lstVarovania)
        {
            // The run row is inserted before the lock is tried, so even a refused attempt leaves a
            // CHYBA row in c_sBeh.
            m_ZarucBeh();

            Int32 l_iBeh = m_ZalozBeh(a_sVerzia);

            // A false result means the insert failed, usually because another lock row already
            // exists.
            if (!m_ZaberZamok(l_iBeh))
            {
                String l_sKto, l_sPc;
                // The age comes from the database clock.
                Int32 l_iMinut = m_StavZamku(out l_sKto, out l_sPc);

                // -1 means the lock row could not be read at all, so nothing is taken over.
                if (l_iMinut < 0)
                {
                    m_UkonciBeh(l_iBeh, c_sStavChyba, "Zamok drzi niekto iny a neda sa precitat.");
                    throw new Exception(
                        Texty.m_T("INSTALACIA SA NEZACALA - zamok drzi niekto iny a neda sa precitat, kto.") + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("NEZMENILO SA NIC. Ziadny zaznam sa nezmazal ani nezapisal.") + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("CO SKONTROLOVAT:") + Environment.NewLine
                        + Texty.m_T("  1. Ci sa da citat tabulka {0} - konto instalacie na nu potrebuje SELECT aj DELETE.", m_Meno(c_sZamok)) + Environment.NewLine
                        + Texty.m_T("  2. Ci nie je zamknuta inou transakciou (v SSMS sp_who2 alebo sys.dm_tran_locks).") + Environment.NewLine
                        + Texty.m_T("  3. Posledne riadky {0} - povedia, ktory beh zamok drzi a ci dobehol.", m_Meno(c_sBeh)) + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("Potom spusti Aktualizuj znova."));
                }

                // A lock younger than c_iZamokMinut is respected and the run ends without changing
                // any data.
                if (l_iMinut < c_iZamokMinut)
                {
                    m_UkonciBeh(l_iBeh, c_sStavChyba, "Instaluje uz niekto iny - " + l_sKto + " / " + l_sPc);
                    throw new Exception(
                        Texty.m_T("INSTALACIA SA NEZACALA - PRAVE INSTALUJE NIEKTO INY do tej istej spolocnej databazy {0}.", _sDb) + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("Spustil to {0} z pocitaca {1} pred {2} minutami.", l_sKto, l_sPc, l_iMinut) + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("NEZMENILO SA NIC. Ziadny zaznam sa nezmazal ani nezapisal.") + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("PRECO SA TO NEPUSTI. Instalacia maze cely strom postarov a zaklada ho s novymi ID. "
                        + "Dve naraz by si ich navzajom prepisali a vazby by ukazovali inam - "
                        + "a poznalo by sa to az tym, ze prestane chodit posta.") + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("CO SKONTROLOVAT:") + Environment.NewLine
                        + Texty.m_T("  1. Ci na {0} naozaj bezi instalacia - pytaj sa {1}.", l_sPc, l_sKto) + Environment.NewLine
                        + Texty.m_T("  2. Posledne riadky {0} - stav BEZI znamena, ze beh este nedobehol.", m_Meno(c_sBeh)) + Environment.NewLine
                        + Texty.m_T("  3. Ked ten klient B1 uz nebezi (spadol alebo ho niekto zavrel), "
                        + "zamok sa sam uvolni {0} minut od jeho zaciatku. Pockat sa oplati viac nez mazat rucne.", c_iZamokMinut)
                        + Environment.NewLine + Environment.NewLine
                        + Texty.m_T("Potom spusti Aktualizuj znova."));
                }

                // Stary zamok - povazuje sa za opusteny.
                a_lstVarovania.Add(Texty.m_T("Zamok instalacie drzal {0} / {1} uz {2} minut - povazuje sa za opusteny a preberame ho. "
                    + "Ten beh zostava v {3} ako nedokonceny.", l_sKto, l_sPc, l_iMinut, c_sBeh));

                // An older lock is deleted and one retry follows; the abandoned run's row keeps
                // its old state.
                m_Prikaz("DELETE FROM " + m_Meno(c_sZamok) + " WHERE " + m_Obal("Kluc") + " = '" + c_sZamokKluc + "'");
                // The retry fails if another session took the lock in the meantime.
                if (!m_ZaberZamok(l_iBeh))
                {
                    m_UkonciBeh(l_iBeh, c_sStavChyba, "Zamok sa nepodarilo zabrat.");
                    throw new Exception(Texty.m_T("INSTALACIA SA NEZACALA - zamok sa nepodarilo zabrat ani po prevzati. Nezmenilo sa nic; skus to znova."));
                }
            }

            return l_iBeh;
        }

        private Int32 m_ZalozBeh(String a_sVerzia)
        {
            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                // Parameters 0 to 4 carry start time, BEZI, version, user and machine name.
                l_cmd.CommandText = "INSERT INTO " + m_Meno(c_sBeh) + " (" + m_Obal("Zaciatok") + ", " + m_Obal("Stav") + ", "
                    + m_Obal("Verzia") + ", " + m_Obal("Kto") + ", " + m_Obal("Pocitac") + ") VALUES ("
                    + m_MenoPar(0) + ", " + m_MenoPar(1) + ", " + m_MenoPar(2) + ", " + m_MenoPar(3) + ", " + m_MenoPar(4) + ")";
                m_Par(l_cmd, m_MenoPar(0), DateTime.Now);
                m_Par(l_cmd, m_MenoPar(1), c_sStavBezi);
                m_Par(l_cmd, m_MenoPar(2), a_sVerzia);
                m_Par(l_cmd, m_MenoPar(3), m_Kto());
                m_Par(l_cmd, m_MenoPar(4), m_Pocitac());
                l_cmd.ExecuteNonQuery();
            }

            using (IDbCommand l_cmd = _con.CreateCommand())
            {
                // The run ID is read back as the highest ID in the table after the insert.
                l_cmd.CommandText = "SELECT MAX(" + m_Obal("ID") + ") FROM " + m_Meno(c_sBeh);
                return m_Int(l_cmd.ExecuteScalar());
            }
        }

        /// <summary>
        /// False, ak zamok uz niekto drzi.
        /// </summary>
        private Boolean m_ZaberZamok(Int32 a_iBeh)
        {
            // Returns false on any exception from the insert, not only on a duplicate key.
            try
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    l_cmd.CommandText = "INSERT INTO " + m_Meno(c_sZamok) + " (" + m_Obal("Kluc") + ", " + m_Obal("Kedy") + ", "
                        + m_Obal("Kto") + ", " + m_Obal("Pocitac") + ", " + m_Obal("Beh") + ") VALUES ("
                        + m_MenoPar(0) + ", " + m_MenoPar(1) + ", " + m_MenoPar(2) + ", " + m_MenoPar(3) + ", " + m_MenoPar(4) + ")";
                    m_Par(l_cmd, m_MenoPar(0), c_sZamokKluc);
                    m_Par(l_cmd, m_MenoPar(1), DateTime.Now);
                    m_Par(l_cmd, m_MenoPar(2), m_Kto());
                    m_Par(l_cmd, m_MenoPar(3), m_Pocitac());
                    // Stores the run ID, so c_sBeh shows which run holds the lock.
                    m_Par(l_cmd, m_MenoPar(4), a_iBeh);
                    l_cmd.ExecuteNonQuery();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Kolko minut zamok drzi, kto a z ktoreho pocitaca. 31, ak zamok nie je;
        /// -1 ak sa to nepodarilo zistit.
        /// </summary>
        private Int32 m_StavZamku(out String a_sKto, out String a_sPocitac)
        {
            a_sKto     = "(nevie sa)";
            a_sPocitac = "(nevie sa)";

            try
            {
                // Minutes are computed by the database; on HANA, seconds divided by 60 round down
                // in integer division.
                String l_sMinuty = _platforma == DbPlatform.Hana
                    ? "SECONDS_BETWEEN(\"Kedy\", CURRENT_TIMESTAMP) / 60"
                    : "DATEDIFF(MINUTE, [Kedy], GETDATE())";

                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    l_cmd.CommandText = "SELECT " + l_sMinuty + ", " + m_Obal("Kto") + ", " + m_Obal("Pocitac")
                        + " FROM " + m_Meno(c_sZamok) + " WHERE " + m_Obal("Kluc") + " = '" + c_sZamokKluc + "'";

                    using (IDataReader l_dr = l_cmd.ExecuteReader())
                    {
                        // No lock row gives 31, above c_iZamokMinut, so m_ZacniBeh treats it as
                        // abandoned and m_BeziInstalacia as not running.
                        if (!l_dr.Read()) return 31;

                        // A NULL time reads as 0 minutes, so the lock counts as fresh.
                        Int32 l_iMin = l_dr.IsDBNull(0) ? 0 : m_Int(l_dr.GetValue(0));
                        if (!l_dr.IsDBNull(1)) a_sKto     = Dodavka.m_Text(l_dr.GetValue(1));
                        if (!l_dr.IsDBNull(2)) a_sPocitac = Dodavka.m_Text(l_dr.GetValue(2));
                        return l_iMin;
                    }
                }
            }
            catch
            {
                // Any read error is reported as -1.
                return -1;
            }
        }

        private void m_UvolniZamok()
        {
            // Deletes the lock row by its fixed key; errors are ignored so that cleanup never
            // masks the install outcome.
            try { m_Prikaz("DELETE FROM " + m_Meno(c_sZamok) + " WHERE " + m_Obal("Kluc") + " = '" + c_sZamokKluc + "'"); }
            catch { }
        }

        private void m_ZapisZalohuDoBehu(Int32 a_iBeh, String a_sPecat)
        {
            // Errors are ignored, so a failed update leaves the run without a stamp and its backup
            // unprotected.
            try
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    l_cmd.CommandText = "UPDATE " + m_Meno(c_sBeh) + " SET " + m_Obal("Zaloha") + " = " + m_MenoPar(0)
                        + " WHERE " + m_Obal("ID") + " = " + m_MenoPar(1);
                    m_Par(l_cmd, m_MenoPar(0), a_sPecat);
                    m_Par(l_cmd, m_MenoPar(1), a_iBeh);
                    l_cmd.ExecuteNonQuery();
                }
            }
            catch { }
        }

        private void m_UkonciBeh(Int32 a_iBeh, String a_sStav, String a_sChyba)
        {
            // A run ID of 0 or less, as m_Int gives when the ID could not be read, skips the
            // update.
            if (a_iBeh <= 0) return;

            try
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    // Sets end time, state and message in one statement; a null message clears the
                    // Chyba column.
                    l_cmd.CommandText = "UPDATE " + m_Meno(c_sBeh) + " SET " + m_Obal("Koniec") + " = " + m_MenoPar(0) + ", "
                        + m_Obal("Stav") + " = " + m_MenoPar(1) + ", " + m_Obal("Chyba") + " = " + m_MenoPar(2)
                        + " WHERE " + m_Obal("ID") + " = " + m_MenoPar(3);
                    m_Par(l_cmd, m_MenoPar(0), DateTime.Now);
                    m_Par(l_cmd, m_MenoPar(1), a_sStav);
                    m_Par(l_cmd, m_MenoPar(2), a_sChyba);
                    m_Par(l_cmd, m_MenoPar(3), a_iBeh);
                    l_cmd.ExecuteNonQuery();
                }
            }
            catch { }
        }

        /// <summary>
        /// Zalohy behov, ktore neskoncili dobre - ich zaloha este moze byt treba.
        /// </summary>
        private Dictionary<String, Boolean> m_NedotknutelneZalohy()
        {
            // Returns the stamps of runs whose state is not OK, which covers failed runs,
            // unfinished ones and the current run.
            Dictionary<String, Boolean> l_dic = new Dictionary<String, Boolean>(StringComparer.OrdinalIgnoreCase);

            if (!m_JeTabulka(c_sBeh)) return l_dic;

            try
            {
                using (IDbCommand l_cmd = _con.CreateCommand())
                {
                    // Only rows that recorded a stamp are read; the keys are compared with stamps
                    // cut from backup names.
                    l_cmd.CommandText = "SELECT " + m_Obal("Zaloha") + " FROM " + m_Meno(c_sBeh)
                        + " WHERE " + m_Obal("Stav") + " <> '" + c_sStavOk + "'"
                        + "   AND " + m_Obal("Zaloha") + " IS NOT NULL";

                    using (IDataReader l_dr = l_cmd.ExecuteReader())
                    {
                        while (l_dr.Read())
                        {
                            if (!l_dr.IsDBNull(0)) l_dic[Dodavka.m_Text(l_dr.GetValue(0))] = true;
                        }
                    }
                }
            }
            catch { }

            return l_dic;
        }

        private static String m_Pocitac()
        {
            // An exception from Environment gives the empty string.
            try { return Environment.MachineName; }
            catch { return ""; }
        }
        #endregion

        #region --- ZISTENIE BEZIACEJ INSTALACIE ---
        /// <summary>
        /// Ci prave bezi ina instalacia. Ak sa to neda zistit alebo je zamok starsi nez c_iZamokMinut, vrati false.
        /// </summary>
        /// <param name="a_sKto">Kto instaluje.</param>
        /// <param name="a_sPocitac">Z ktoreho pocitaca.</param>
        /// <param name="a_iMinut">Kolko minut uz instalacia bezi.</param>
        public Boolean m_BeziInstalacia(out String a_sKto, out String a_sPocitac, out Int32 a_iMinut)
        {
            // The outputs start empty, so a false result never carries stale values.
            a_sKto      = "";
            a_sPocitac  = "";
            a_iMinut    = 0;

            try
            {
                // Without a lock table no install has ever taken the lock.
                if (!m_JeTabulka(c_sZamok)) return false;

                String l_sKto, l_sPc;
                // m_StavZamku returns 31 when no row exists and -1 on a read error; both lead to
                // false below.
                Int32 l_iMinut = m_StavZamku(out l_sKto, out l_sPc);

                // -1 = nepodarilo sa precitat, viac nez c_iZamokMinut = opusteny zamok.
                if (l_iMinut < 0 || l_iMinut > c_iZamokMinut) return false;

                // Reaching here means a lock row exists and is at most c_iZamokMinut minutes old.
                a_sKto      = l_sKto;
                a_sPocitac  = l_sPc;
                a_iMinut    = l_iMinut;
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion
    }
}
