/*
 * Records and reads per-service run status in the @CALLAZA_FSBEH table. Each operation fills a
 * dictionary of named values, passes it with a statement name to SqlSourceProvider.m_GetSelect,
 * and executes the returned SQL text on the shared connection. The write methods m_Zapis and
 * m_Nastartovala escape and shorten values themselves and catch their failures into p_Preco.
 * m_Nacitaj lets reader errors propagate and maps each result row into a SvcBeh. The platform,
 * HANA or MS SQL, is read from the provider on every call and decides the company prefix, the date
 * literal format and whether m_Zapis must first fetch a new row code.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Collections.Generic;
using Newtonsoft.Json;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    // Evidencia behov sluzieb (@CALLAZA_FSBEH).
    // Na HANA sa kod noveho riadku dopyta dopredu (MAX+1).
    // Chyba zapisu sa nehadze, pamata sa v p_Preco.
    public class BehRepository
    {
        /// <summary>
        /// Maximum length for CoRobi, Poznamka and stored error messages; m_Skrat cuts anything
        /// longer to 197 characters plus "...".
        /// </summary>
        private const int c_iMaxCoRobi = 200;
        private const string c_sTabulka = "@CALLAZA_FSBEH";

        private readonly IDbConnection _con;
        private readonly SqlSourceProvider _sql;
        private readonly string _sCompanyDb;
        /// <summary>
        /// Holds the last write error, shortened by m_Skrat; m_Zapis resets it to empty on success,
        /// while m_Nastartovala only overwrites it on failure.
        /// </summary>
        private string _sPreco = "";

        public BehRepository(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
        {
            _con = a_con;
            _sql = a_sql;
            // A null company database name is kept as empty, so m_Prefix always receives a string.
            _sCompanyDb = a_sCompanyDb ?? "";
        }

        public string p_Preco { get { return _sPreco; } }

        public bool m_Zapis(string a_sRola, string a_sVerzia, int a_iIntervalMin,
                            DateTime a_dtBehOd, DateTime a_dtBehDo, string a_sCoRobi,
                            string a_sStav, string a_sPoznamka)
        {
            try
            {
                // Starts from FirmaDB and the normalised Rola, then adds the machine name and
                // process id of the current process, so each row shows which process wrote it.
                Dictionary<string, string> pol = m_Dic(a_sRola);
                pol["Stroj"] = m_Hodnota(Environment.MachineName);
                pol["Pid"] = m_Cislo(System.Diagnostics.Process.GetCurrentProcess().Id);
                pol["Verzia"] = m_Hodnota(a_sVerzia);
                pol["BehOdLit"] = m_Datum(a_dtBehOd);
                pol["BehDoLit"] = m_Datum(a_dtBehDo);
                pol["CoRobi"] = m_Hodnota(m_Skrat(a_sCoRobi));
                // m_Pismeno reduces the status to one of B, C, Z or X; anything else, for example
                // "ok" or an empty value, is stored as C.
                pol["Stav"] = m_Hodnota(m_Pismeno(a_sStav));
                pol["IntervalMin"] = m_Cislo(a_iIntervalMin);
                pol["Poznamka"] = m_Hodnota(m_Skrat(a_sPoznamka));
                // Only HANA needs the row code supplied here; on MS SQL the statement runs without
                // CodeLit.
                if (m_Platforma() == DbPlatform.Hana)
                {
                    pol["CodeLit"] = m_DalsiKod(c_sTabulka);
                }
                m_Exec(_sql.m_GetSelect("UpsertSvcBeh", pol));
                _sPreco = "";
                return true;
            }
            catch (Exception e)
            {
                // Any exception from building or running the statement ends here, so callers learn
                // of a failure only from the false result and p_Preco.
                _sPreco = m_Skrat(e.Message);
                return false;
            }
        }

        // sluzba sa prave spustila
        public void m_Nastartovala(string a_sRola)
        {
            try
            {
                m_Exec(_sql.m_GetSelect("UpdateSvcBehStart", m_Dic(a_sRola)));
            }
            catch (Exception e)
            {
                _sPreco = m_Skrat(e.Message);
            }
        }

        // vsetky evidovane sluzby
        public IList<SvcBeh> m_Nacitaj(out DateTime a_dtTeraz)
        {
            List<SvcBeh> vysl = new List<SvcBeh>();
            // Falls back to the local clock. When rows come back it is replaced by the Teraz
            // column of the first row, so an empty table leaves the local time.
            a_dtTeraz = DateTime.Now;
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectSvcBeh", m_Dic(null));
                cmd.CommandTimeout = 60;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    bool bPrva = true;
                    while (rd.Read())
                    {
                        if (bPrva)
                        {
                            a_dtTeraz = m_Dat(rd, "Teraz");
                            bPrva = false;
                        }
                        SvcBeh b = new SvcBeh();
                        b.p_Rola = m_Str(rd, "Rola");
                        b.p_Stroj = m_Str(rd, "Stroj");
                        b.p_Pid = m_Int(rd, "Pid");
                        b.p_Verzia = m_Str(rd, "Verzia");
                        b.p_Start = m_Dat(rd, "Start");
                        b.p_BehOd = m_Dat(rd, "BehOd");
                        b.p_BehDo = m_Dat(rd, "BehDo");
                        b.p_CoRobi = m_Str(rd, "CoRobi");
                        b.p_Stav = m_Str(rd, "Stav");
                        b.p_IntervalMin = m_Int(rd, "IntervalMin");
                        b.p_Zapis = m_Dat(rd, "Zapis");
                        b.p_TichoMinut = m_Int(rd, "TichoMinut");
                        b.p_Poznamka = m_Str(rd, "Poznamka");
                        vysl.Add(b);
                    }
                }
            }
            return vysl;
        }

        /// <summary>
        /// Every statement gets the FirmaDB prefix. Rola is added only when given, trimmed,
        /// upper-cased and quote-doubled, so " web " becomes WEB, and a null role leaves the key
        /// out entirely.
        /// </summary>
        private Dictionary<string, string> m_Dic(string a_sRola)
        {
            Dictionary<string, string> pol = new Dictionary<string, string>();
            pol["FirmaDB"] = m_Prefix();
            if (a_sRola != null)
            {
                pol["Rola"] = m_Hodnota(a_sRola.Trim().ToUpperInvariant());
            }
            return pol;
        }

        private string m_Prefix()
        {
            return SqlSourceProvider.m_Prefix(m_Platforma(), _sCompanyDb);
        }

        private DbPlatform m_Platforma()
        {
            // A missing provider counts as MS SQL.
            return (_sql == null || _sql.p_Platform != DbPlatform.Hana) ? DbPlatform.MsSql : DbPlatform.Hana;
        }

        private string m_Datum(DateTime a_dt)
        {
            // nevyplneny cas ide ako NULL
            if (a_dt == DateTime.MinValue)
            {
                return "NULL";
            }
            // HANA gets a literal with dashes and MS SQL the unseparated yyyyMMdd form, both with
            // 24-hour time and invariant culture, so the digits never depend on the machine
            // locale.
            return "'" + a_dt.ToString(m_Platforma() == DbPlatform.Hana ? "yyyy-MM-dd HH:mm:ss" : "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
        }

        private static string m_Cislo(int a_i)
        {
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        private static string m_Hodnota(string a_s)
        {
            // Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. O'Neil
            // becomes O''Neil; null becomes empty.
            return (a_s ?? "").Replace("'", "''");
        }

        private static string m_Pismeno(string a_s)
        {
            string s = (a_s ?? "").Trim().ToUpperInvariant();
            return (s.Length == 1 && "BCZX".IndexOf(s) >= 0) ? s : "C";
        }

        private static string m_Skrat(string a_s)
        {
            // Line breaks turn into spaces and runs of spaces are collapsed one pair at a time, so
            // a multi-line exception text becomes one line. A 250-character result is then cut to
            // 197 characters plus "...", exactly 200.
            string s = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            while (s.Contains("  "))
            {
                s = s.Replace("  ", " ");
            }
            return s.Length <= c_iMaxCoRobi ? s : s.Substring(0, c_iMaxCoRobi - 3) + "...";
        }

        private void m_Exec(string a_sSql)
        {
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.CommandTimeout = 30;
                cmd.ExecuteNonQuery();
            }
        }

        // dalsi kod tabulky, prvy = "1"
        private string m_DalsiKod(string a_sTab)
        {
            Dictionary<string, string> pol = new Dictionary<string, string>();
            // Builds the Tab value from the company prefix followed by the double-quoted table
            // name.
            pol["Tab"] = m_Prefix() + "\"" + a_sTab + "\"";
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = _sql.m_GetSelect("SelectSvcDalsiCode", pol);
                cmd.CommandTimeout = 30;
                object o = cmd.ExecuteScalar();
                string s = (o == null || o == DBNull.Value) ? "" : Convert.ToString(o, CultureInfo.InvariantCulture).Trim();
                // A null, DBNull or whitespace-only scalar falls back to "1".
                return s.Length > 0 ? s : "1";
            }
        }

        /// <summary>
        /// Missing columns, NULLs and conversion failures all give an empty string instead of
        /// throwing, so one bad column never stops the row loop in m_Nacitaj.
        /// </summary>
        private static string m_Str(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? "" : Convert.ToString(a_rd.GetValue(i)).Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Follows the same fallback rule as m_Str, returning 0 for NULL, absent or non-numeric
        /// values.
        /// </summary>
        private static int m_Int(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? 0 : Convert.ToInt32(a_rd.GetValue(i), CultureInfo.InvariantCulture);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Follows the same fallback rule, returning DateTime.MinValue, which m_Datum writes back
        /// as NULL.
        /// </summary>
        private static DateTime m_Dat(IDataReader a_rd, string a_sMeno)
        {
            try
            {
                int i = a_rd.GetOrdinal(a_sMeno);
                return a_rd.IsDBNull(i) ? DateTime.MinValue : Convert.ToDateTime(a_rd.GetValue(i));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }

}
