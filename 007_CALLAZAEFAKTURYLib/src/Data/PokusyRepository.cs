/*
 * Tracks failed processing attempts for each document (ObjType/DocEntry) within one operation and
 * decides when the next attempt may run. m_Nacitaj loads every row plus the database's current
 * time into an in-memory dictionary. m_Preskocit answers from memory, while m_Zlyhal, m_Podarilo
 * and m_Nahlasene update both the dictionary and the table. Waits climb a fixed ladder of minutes,
 * and once p_MaxPokusov failures are reached a document is postponed for p_OdlozenyHod hours.
 * Until m_Nacitaj succeeds, p_Dostupna is false and every operation does nothing, so documents are
 * processed without any attempt limit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    /// <summary>Evidencia poctu neuspesnych pokusov o spracovanie dokladov a odkladu dalsieho pokusu.</summary>
    /// <remarks>
    /// Odklad je v case DB - lokalny cas stroja sa nepouziva.
    /// </remarks>
    public class PokusyRepository
    {
        /// <summary>
        /// In-memory copy of one tracking row, keyed in _dic by m_Kluc.
        /// </summary>
        public class Zaznam
        {
            public string p_ObjType = "";
            public int p_DocEntry;
            public int p_Pokusov;
            public DateTime p_DalsiAz;   // v case DB
            public bool p_Odlozene;
            public bool p_Nahlasene;
            public string p_Chyba = "";

            public override string ToString()
            {
                // For a postponed document this gives, for example, "13/42  pokusov 5  ODLOZENY"
                // followed by the error text.
                return p_ObjType + "/" + p_DocEntry + "  pokusov " + p_Pokusov +
                    (p_Odlozene ? "  ODLOZENY" : "  dalsi " + p_DalsiAz.ToString("HH:mm")) +
                    (p_Chyba.Length > 0 ? "  " + p_Chyba : "");
            }
        }

        /// <summary>
        /// Wait in minutes after failure 1, 2, 3, and 4 or later: 10, 30, 120, 480, used until the
        /// document is postponed.
        /// </summary>
        private static readonly int[] c_aiRebrik = { 10, 30, 120, 480 };
        /// <summary>
        /// Error text limit for m_Skrat: longer messages become 497 characters plus "...".
        /// </summary>
        private const int c_iMaxChyba = 500;

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly string _sCompanyDb;
        /// <summary>
        /// Trimmed, upper-cased operation name sent with every statement, so each operation keeps
        /// its own counts.
        /// </summary>
        private readonly string _sOperacia;
        private bool _bDostupna;
        /// <summary>
        /// Case-insensitive key "ObjType/DocEntry" built by m_Kluc.
        /// </summary>
        private readonly Dictionary<string, Zaznam> _dic = new Dictionary<string, Zaznam>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Set from the database time on every call to m_Nacitaj, so a repository that lives long
        /// compares against the time of its latest load.
        /// </summary>
        private DateTime _dtTeraz = DateTime.MinValue;
        /// <summary>
        /// Reason reported before the first m_Nacitaj call.
        /// </summary>
        private string _sPreco = "nenacitane";

        /// <summary>
        /// Public fields, read on each m_Zlyhal call; with the defaults the fifth failure postpones
        /// a document for 24 hours.
        /// </summary>
        public int p_MaxPokusov = 5;
        public int p_OdlozenyHod = 24;

        public PokusyRepository(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb, string a_sOperacia)
        {
            _con = a_con;
            _sql = a_sql;
            _sCompanyDb = a_sCompanyDb ?? "";
            _sOperacia = (a_sOperacia ?? "").Trim().ToUpperInvariant();
        }

        /// <summary>False, ak je chod bez evidencie poctu pokusov (chyba SEL / pripojenia / tabulky).</summary>
        public bool p_Dostupna
        {
            get { return _bDostupna; }
        }

        /// <summary>Dovod, preco je evidencia nedostupna; prazdny retazec, ak je OK.</summary>
        public string p_Preco
        {
            // Shows a reason only while unavailable; write errors after a successful load are
            // stored but not reported here.
            get { return _bDostupna ? "" : _sPreco; }
        }

        /// <summary>Pocet odlozenych dokladov v evidencii.</summary>
        public int p_PocetOdlozenych
        {
            get
            {
                int n = 0;
                foreach (var z in _dic.Values)
                    if (z.p_Odlozene)
                        n++;
                return n;
            }
        }

        /// <summary>Odlozene doklady, ktore este neboli nahlasene.</summary>
        public IList<Zaznam> p_NaNahlasenie
        {
            get
            {
                List<Zaznam> vrat = new List<Zaznam>();
                foreach (var z in _dic.Values)
                    if (z.p_Odlozene && !z.p_Nahlasene)
                        vrat.Add(z);
                return vrat;
            }
        }

        /// <summary>Nacita evidenciu poctu pokusov a takisto si nacita cas DB.</summary>
        public void m_Nacitaj()
        {
            // Reset first, so a failed load leaves an empty dictionary and marks tracking
            // unavailable.
            _dic.Clear();
            _bDostupna = false;
            _dtTeraz = DateTime.MinValue;
            try
            {
                using (var cmd = _con.CreateCommand())
                {
                    cmd.CommandText = _sql.m_GetSelect("SelectSvcPokusy", m_Dic());
                    cmd.CommandTimeout = 60;
                    using (var rd = cmd.ExecuteReader())
                    {
                        while (rd.Read())
                        {
                            // Takes Teraz from the first row that has it; if the column is null it
                            // stays MinValue and the next row is tried.
                            if (_dtTeraz == DateTime.MinValue)
                                _dtTeraz = m_Dat(rd, "Teraz");
                            Zaznam z = new Zaznam();
                            z.p_ObjType = m_Str(rd, "ObjType");
                            z.p_DocEntry = m_Int(rd, "DocEntry");
                            z.p_Pokusov = m_Int(rd, "Pokusov");
                            z.p_DalsiAz = m_Dat(rd, "DalsiAz");
                            z.p_Odlozene = Prepinac.m_Ano(m_Str(rd, "Odlozene"));
                            z.p_Nahlasene = Prepinac.m_Ano(m_Str(rd, "Nahlasene"));
                            z.p_Chyba = m_Str(rd, "Chyba");
                            // Duplicate keys from the table overwrite earlier rows.
                            _dic[m_Kluc(z.p_ObjType, z.p_DocEntry)] = z;
                        }
                    }
                }

                if (_dtTeraz == DateTime.MinValue)
                    _dtTeraz = m_TerazZDb();   // evidencia je prazdna; cas DB potrebujeme na odklad
                _bDostupna = true;
                _sPreco = "";
            }
            catch (Exception ex)
            {
                // Any exception leaves p_Dostupna false, so the whole run proceeds without attempt
                // tracking.
                _sPreco = m_Riadok(ex);
            }
        }

        /// <summary>True, ak sa doklad nema v tomto chode robit (este nie je cas).</summary>
        public bool m_Preskocit(string a_sObjType, int a_iDocEntry)
        {
            if (!_bDostupna)
                return false;
            Zaznam z;
            if (!_dic.TryGetValue(m_Kluc(a_sObjType, a_iDocEntry), out z))
                return false;
            // Compared with the database time of the last load; a document with no record is never
            // skipped.
            return z.p_DalsiAz > _dtTeraz;
        }

        /// <summary>Pocita zlyhanie; vrati zaznam (vratane stavu Odlozene) alebo null, ak evidencia nie je dostupna.
        /// <paramref name="a_bPraveOdlozeny"/> hlasi prechod do odlozenych tymto pokusom.</summary>
        public Zaznam m_Zlyhal(string a_sObjType, int a_iDocEntry, string a_sChyba, out bool a_bPraveOdlozeny)
        {
            a_bPraveOdlozeny = false;
            if (!_bDostupna)
                return null;

            string kluc = m_Kluc(a_sObjType, a_iDocEntry);
            Zaznam z;
            if (!_dic.TryGetValue(kluc, out z))
            {
                // The first failure of a document creates its record in memory.
                z = new Zaznam();
                z.p_ObjType = a_sObjType ?? "";
                z.p_DocEntry = a_iDocEntry;
                _dic[kluc] = z;
            }

            bool bBollOdlozeny = z.p_Odlozene;
            z.p_Pokusov = z.p_Pokusov + 1;
            z.p_Chyba = m_Skrat(a_sChyba);
            // With p_MaxPokusov 5: failures 1 to 4 wait 10, 30, 120 and 480 minutes; failure 5
            // postpones for 1440 minutes and sets a_bPraveOdlozeny; failure 6 stays postponed with
            // the flag false.
            z.p_Odlozene = z.p_Pokusov >= p_MaxPokusov;
            a_bPraveOdlozeny = z.p_Odlozene && !bBollOdlozeny;

            int iCakanie = z.p_Odlozene ? p_OdlozenyHod * 60 : m_Cakanie(z.p_Pokusov);
            // An in-memory estimate from the load time; the table gets its time from m_OCakanie,
            // evaluated by the database at write time, so the two can differ.
            z.p_DalsiAz = _dtTeraz.AddMinutes(iCakanie);

            try
            {
                var dic = m_Dic(a_sObjType, a_iDocEntry);
                dic["Pokusov"] = z.p_Pokusov.ToString(System.Globalization.CultureInfo.InvariantCulture);
                // An SQL expression, not a quoted literal, so the database computes the time
                // itself.
                dic["DalsiAzLit"] = m_OCakanie(iCakanie);
                dic["Odlozene"] = (z.p_Odlozene ? "A" : "N");
                dic["Chyba"] = m_Hodnota(z.p_Chyba);
                m_Exec(_sql.m_GetSelect("UpsertSvcPokus", dic));
            }
            catch (Exception ex)
            {
                // A failed write doesn't undo the in-memory change, and tracking stays available.
                _sPreco = m_Riadok(ex);
            }
            return z;
        }

        /// <summary>Po uspechu odstrani zaznam z evidencie pokusov.</summary>
        public void m_Podarilo(string a_sObjType, int a_iDocEntry)
        {
            if (!_bDostupna)
                return;
            string kluc = m_Kluc(a_sObjType, a_iDocEntry);
            // A document with no record in memory sends no delete statement.
            if (!_dic.ContainsKey(kluc))
                return;
            // Removed from memory before the delete, so it stays removed here even if the delete
            // fails.
            _dic.Remove(kluc);
            try
            {
                m_Exec(_sql.m_GetSelect("DeleteSvcPokus", m_Dic(a_sObjType, a_iDocEntry)));
            }
            catch (Exception ex)
            {
                _sPreco = m_Riadok(ex);
            }
        }

        /// <summary>Oznaci odlozeny doklad ako uz nahlaseny.</summary>
        public void m_Nahlasene(string a_sObjType, int a_iDocEntry)
        {
            if (!_bDostupna)
                return;
            Zaznam z;
            if (_dic.TryGetValue(m_Kluc(a_sObjType, a_iDocEntry), out z))
                z.p_Nahlasene = true;
            try
            {
                // Sent even when the document has no record in memory.
                m_Exec(_sql.m_GetSelect("UpdateSvcPokusNahlasene", m_Dic(a_sObjType, a_iDocEntry)));
            }
            catch (Exception ex)
            {
                _sPreco = m_Riadok(ex);
            }
        }

        private static int m_Cakanie(int a_iPokusov)
        {
            // Clamps the index to the ladder: 0 or fewer failures give 10 minutes, 7 failures give
            // 480.
            int i = a_iPokusov - 1;
            if (i < 0)
                i = 0;
            if (i >= c_aiRebrik.Length)
                i = c_aiRebrik.Length - 1;
            return c_aiRebrik[i];
        }

        private string m_OCakanie(int a_iMinut)
        {
            // minuty su v case DB, nie clienta
            if (m_Hana())
                return "ADD_SECONDS(CURRENT_TIMESTAMP, " + (a_iMinut * 60).ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
            return "DATEADD(MINUTE, " + a_iMinut.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", GETDATE())";
        }

        private bool m_Hana()
        {
            return _sql != null && _sql.p_Platform == DbPlatform.Hana;
        }

        private DateTime m_TerazZDb()
        {
            using (var cmd = _con.CreateCommand())
            {
                cmd.CommandText = m_Hana() ? "SELECT CURRENT_TIMESTAMP FROM DUMMY" : "SELECT GETDATE()";
                cmd.CommandTimeout = 30;
                object o = cmd.ExecuteScalar();
                // A null or DBNull result falls back to local time.
                return (o == null || o == DBNull.Value) ? DateTime.Now : Convert.ToDateTime(o);
            }
        }

        private void m_Exec(string a_sSql)
        {
            using (var cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 60;
                cmd.ExecuteNonQuery();
            }
        }

        private IDictionary<string, string> m_Dic()
        {
            var dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            dic["Operacia"] = m_Hodnota(_sOperacia);
            return dic;
        }

        private IDictionary<string, string> m_Dic(string a_sObjType, int a_iDocEntry)
        {
            // Base values FirmaDB and Operacia, with the document's key added.
            var dic = m_Dic();
            dic["ObjType"] = m_Hodnota(a_sObjType);
            dic["DocEntry"] = a_iDocEntry.ToString(System.Globalization.CultureInfo.InvariantCulture);
            return dic;
        }

        private string m_Prefix()
        {
            // Only an explicit HANA provider selects the HANA prefix; anything else, including a
            // null _sql, uses MS SQL.
            return SqlSourceProvider.m_Prefix(m_Hana() ? DbPlatform.Hana : DbPlatform.MsSql, _sCompanyDb);
        }

        /// <summary>Hodnota ide do SQL retazca - jednoducha kvota sa zdvojuje ako '' pre MS SQL aj HANA.</summary>
        private static string m_Hodnota(string a_s)
        {
            return (a_s ?? "").Replace("'", "''");
        }

        private static string m_Skrat(string a_s)
        {
            string s = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            while (s.Contains("  "))
                s = s.Replace("  ", " ");
            return (s.Length > c_iMaxChyba) ? s.Substring(0, c_iMaxChyba - 3) + "..." : s;
        }

        private static string m_Riadok(Exception a_ex)
        {
            return (a_ex == null) ? "" : m_Skrat(a_ex.Message);
        }

        private static string m_Kluc(string a_sObjType, int a_iDocEntry)
        {
            // Trims the type, so (" 13 ", 42) and ("13", 42) both give "13/42".
            return (a_sObjType ?? "").Trim() + "/" + a_iDocEntry.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string m_Str(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int ord = a_rd.GetOrdinal(a_sMeno);
                // A missing column makes GetOrdinal throw, which is caught; both that case and
                // DBNull yield "".
                return a_rd.IsDBNull(ord) ? "" : Convert.ToString(a_rd.GetValue(ord)).Trim();
            }
            catch
            {
                return "";
            }
        }

        private static int m_Int(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int ord = a_rd.GetOrdinal(a_sMeno);
                // Missing column, DBNull or an unconvertible value all yield 0.
                return a_rd.IsDBNull(ord) ? 0 : Convert.ToInt32(a_rd.GetValue(ord), System.Globalization.CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        private static DateTime m_Dat(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int ord = a_rd.GetOrdinal(a_sMeno);
                // Missing column, DBNull or an unconvertible value yield MinValue, which m_Nacitaj
                // treats as "no time yet".
                return a_rd.IsDBNull(ord) ? DateTime.MinValue : Convert.ToDateTime(a_rd.GetValue(ord));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
