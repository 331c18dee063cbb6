/*
 * Records the service's running state in a database table and reads it back, on a connection it
 * receives but never opens or closes. m_Zapis and m_Nastartovala build a dictionary of values
 * already in SQL literal form, pass it to SqlSourceProvider under a statement key, and execute the
 * returned text. Any exception they raise is caught into p_Preco, so neither one throws. m_Nacitaj
 * reads every row into SvcBeh objects and returns the database's current time from the first row.
 */
using System;
using System.Collections.Generic;
using System.Data;

using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    /// <summary>Evidencia chodu sluzby.</summary>
    /// <remarks>
    /// <see cref="m_Zapis"/> a <see cref="m_Nastartovala"/> pri chybe nevyhadzuju vynimku - dovod je
    /// v <see cref="p_Preco"/>; evidencia chodu nesmie zhodit samotnu sluzbu.
    /// </remarks>
    public class BehRepository
    {
        /// <summary>
        /// Length limit used by m_Skrat for CoRobi, Poznamka and exception messages alike; longer
        /// text becomes its first 197 characters plus "...".
        /// </summary>
        private const int c_iMaxCoRobi = 200;

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly string _sCompanyDb;
        /// <summary>
        /// Last error text; m_Zapis clears it after a successful write, while m_Nastartovala only
        /// ever sets it.
        /// </summary>
        private string _sPreco = "";

        public BehRepository(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
        {
            _con = a_con;
            _sql = a_sql;
            // A null company database becomes "", so m_Prefix always receives a string.
            _sCompanyDb = a_sCompanyDb ?? "";
        }

        /// <summary>Dovod poslednej chyby evidencie (prazdne, ak sa posledny zapis podaril).</summary>
        public string p_Preco
        {
            get { return _sPreco; }
        }

        /// <summary>Zapise stav chodu; brat ako stale postupne aktualizovany, nie ako log.</summary>
        public bool m_Zapis(string a_sRola, string a_sVerzia, int a_iIntervalMin, DateTime a_dtBehOd,
            DateTime a_dtBehDo, string a_sCoRobi, string a_sStav, string a_sPoznamka)
        {
            try
            {
                // Starts with FirmaDB and the normalized Rola; each value added below is already
                // SQL-ready: quotes doubled, numbers in invariant form, dates quoted or NULL.
                var dic = m_Dic(a_sRola);
                dic["Stroj"] = m_Hodnota(Environment.MachineName);
                // Machine name and process id identify which running instance wrote the state.
                dic["Pid"] = m_Cislo(System.Diagnostics.Process.GetCurrentProcess().Id);
                dic["Verzia"] = m_Hodnota(a_sVerzia);
                dic["BehOdLit"] = m_Datum(a_dtBehOd);
                dic["BehDoLit"] = m_Datum(a_dtBehDo);
                dic["CoRobi"] = m_Hodnota(m_Skrat(a_sCoRobi));
                dic["Stav"] = m_Hodnota(m_Pismeno(a_sStav));
                dic["IntervalMin"] = m_Cislo(a_iIntervalMin);
                dic["Poznamka"] = m_Hodnota(m_Skrat(a_sPoznamka));
                m_Exec(_sql.m_GetSelect("UpsertSvcBeh", dic));
                // Cleared only after the statement succeeds, so p_Preco always describes the
                // latest m_Zapis call.
                _sPreco = "";
                return true;
            }
            catch (Exception ex)
            {
                // Every exception, including one raised while building values, ends here as false
                // plus a shortened message; nothing reaches the caller.
                _sPreco = m_Skrat(ex.Message);
                return false;
            }
        }

        /// <summary>Zaeviduje start sluzby.</summary>
        public void m_Nastartovala(string a_sRola)
        {
            try
            {
                m_Exec(_sql.m_GetSelect("UpdateSvcBehStart", m_Dic(a_sRola)));
            }
            catch (Exception ex)
            {
                _sPreco = m_Skrat(ex.Message);
            }
        }

        /// <summary>Precita evidenciu. <paramref name="a_dtTeraz"/> je cas DB z prveho riadku; pri prazdnej
        /// evidencii lokalny cas.</summary>
        public IList<SvcBeh> m_Nacitaj(out DateTime a_dtTeraz)
        {
            var vrat = new List<SvcBeh>();
            // Kept only when no rows come back; otherwise it is replaced by the Teraz column of
            // the first row.
            a_dtTeraz = DateTime.Now;
            using (var cmd = _con.CreateCommand())
            {
                // m_Dic(null) supplies only FirmaDB, with no Rola key; unlike the write methods,
                // exceptions here propagate to the caller.
                cmd.CommandText = _sql.m_GetSelect("SelectSvcBeh", m_Dic(null));
                cmd.CommandTimeout = 60;
                using (var rd = cmd.ExecuteReader())
                {
                    bool bTerazULZ = true;
                    while (rd.Read())
                    {
                        if (bTerazULZ)
                        {
                            // A missing or null Teraz column yields DateTime.MinValue, so
                            // a_dtTeraz can be MinValue even when rows exist.
                            a_dtTeraz = m_Dat(rd, "Teraz");
                            bTerazULZ = false;
                        }
                        var zaznam = new SvcBeh();
                        zaznam.p_Rola = m_Str(rd, "Rola");
                        zaznam.p_Stroj = m_Str(rd, "Stroj");
                        zaznam.p_Pid = m_Int(rd, "Pid");
                        zaznam.p_Verzia = m_Str(rd, "Verzia");
                        zaznam.p_Start = m_Dat(rd, "Start");
                        zaznam.p_BehOd = m_Dat(rd, "BehOd");
                        zaznam.p_BehDo = m_Dat(rd, "BehDo");
                        zaznam.p_CoRobi = m_Str(rd, "CoRobi");
                        zaznam.p_Stav = m_Str(rd, "Stav");
                        zaznam.p_IntervalMin = m_Int(rd, "IntervalMin");
                        zaznam.p_Zapis = m_Dat(rd, "Zapis");
                        zaznam.p_TichoMinut = m_Int(rd, "TichoMinut");
                        zaznam.p_Poznamka = m_Str(rd, "Poznamka");
                        vrat.Add(zaznam);
                    }
                }
            }
            return vrat;
        }

        /// <summary>
        /// The role is trimmed and upper-cased, so " web " and "WEB" both become "WEB"; a null role
        /// leaves the Rola key out entirely.
        /// </summary>
        private Dictionary<string, string> m_Dic(string a_sRola)
        {
            var dic = new Dictionary<string, string>();
            dic["FirmaDB"] = m_Prefix();
            if (a_sRola != null)
                dic["Rola"] = m_Hodnota(a_sRola.Trim().ToUpperInvariant());
            return dic;
        }

        private string m_Prefix()
        {
            return SqlSourceProvider.m_Prefix(m_Platforma(), _sCompanyDb);
        }

        private DbPlatform m_Platforma()
        {
            // Only an explicit HANA provider counts as HANA; a null _sql and every other platform
            // fall back to MS SQL.
            return _sql != null && _sql.p_Platform == DbPlatform.Hana ? DbPlatform.Hana : DbPlatform.MsSql;
        }

        private string m_Datum(DateTime a_dt)
        {
            // MinValue means "no time" and is written as an unquoted NULL.
            if (a_dt == DateTime.MinValue)
                return "NULL";
            // HANA gets a dashed date with time, MS SQL the compact yyyyMMdd form; both use
            // invariant culture and single quotes.
            return "'" + a_dt.ToString(m_Platforma() == DbPlatform.Hana ? "yyyy-MM-dd HH:mm:ss" : "yyyyMMdd HH:mm:ss",
                System.Globalization.CultureInfo.InvariantCulture) + "'";
        }

        private static string m_Cislo(int a_i)
        {
            return a_i.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        private static string m_Hodnota(string a_s)
        {
            // Doubles single quotes for an SQL string literal, so "it's" becomes "it''s"; null
            // becomes "".
            return (a_s ?? "").Replace("'", "''");
        }

        private static string m_Pismeno(string a_s)
        {
            string s = (a_s ?? "").Trim().ToUpperInvariant();
            // Keeps a single letter from B, C, Z or X after trimming and upper-casing, so " b "
            // becomes "B"; anything else, including "" or "BC", becomes "C".
            return s.Length == 1 && "BCZX".IndexOf(s) >= 0 ? s : "C";
        }

        private static string m_Skrat(string a_s)
        {
            // Line breaks turn into spaces and runs of spaces collapse, so "a\r\n  b" becomes "a
            // b".
            string s = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            while (s.Contains("  "))
                s = s.Replace("  ", " ");
            return s.Length <= c_iMaxCoRobi ? s : s.Substring(0, c_iMaxCoRobi - 3) + "...";
        }

        private void m_Exec(string a_sSql)
        {
            using (var cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 30;
                cmd.ExecuteNonQuery();
            }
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
                // Missing column, DBNull or an unconvertible value all yield DateTime.MinValue,
                // the same "no time" marker that m_Datum writes as NULL.
                return a_rd.IsDBNull(ord) ? DateTime.MinValue : Convert.ToDateTime(a_rd.GetValue(ord));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }
}
