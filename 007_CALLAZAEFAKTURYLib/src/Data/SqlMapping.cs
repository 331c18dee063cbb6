/*
 * Provides two interchangeable IFirmaPristup implementations for querying and changing a company
 * database: one over an ADO.NET IDbConnection and one over a DI-API Company. SqlLiteral adds
 * helpers for embedding values into SQL text. Both implementations return results in the same
 * shape: 0 or empty when nothing comes back, trimmed strings, null for database NULL, and row keys
 * that ignore case. Transactions are bracketed by m_Zacni and m_Skonci, and each class ends only a
 * transaction it started itself. Repeated m_Zacni calls and an unmatched m_Skonci do nothing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SAPbobsCOM;

namespace CALLAZA.EFAKTURY.Lib.Data
{

    // literaly pre vkladane hodnoty v SQL
    public static class SqlLiteral
    {
        public static string m_Text(object a_o)
        {
            // DBNull is treated like null, so values read from the database can be passed straight
            // through.
            if (a_o == null || a_o == DBNull.Value)
            {
                return "NULL";
            }
            // text ide ako N'...' (nvarchar literal)
            return "N'" + a_o.ToString().Replace("'", "''") + "'";
        }

        public static string m_Cislo(int a_i)
        {
            return a_i.ToString(CultureInfo.InvariantCulture);
        }

        public static string m_Datum(DateTime a_dt)
        {
            // Date only, in the unseparated yyyyMMdd form; the time of day is dropped.
            return "'" + a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
        }
    }

    // SQL pristup k firme cez ADO.NET
    public class SqlFirmaPristup : IFirmaPristup
    {
        private readonly IDbConnection _con;
        /// <summary>
        /// Current transaction or null. Every command is attached to it, so statements run between
        /// m_Zacni and m_Skonci share one transaction.
        /// </summary>
        private IDbTransaction _tr;

        public SqlFirmaPristup(IDbConnection a_con)
        {
            if (a_con == null)
            {
                throw new ArgumentNullException("a_con");
            }
            _con = a_con;
        }

        public string p_Popis { get { return "SQL"; } }

        public int m_Cislo(string a_sSql)
        {
            // Opens the connection on first use if it is not already open; it stays open
            // afterwards.
            m_Otvor();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.Transaction = _tr;
                object o = cmd.ExecuteScalar();
                // NULL or no row gives 0, while a non-numeric scalar makes Convert throw.
                return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
        }

        public string m_Text(string a_sSql)
        {
            m_Otvor();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.Transaction = _tr;
                object o = cmd.ExecuteScalar();
                return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim();
            }
        }

        public IList<IDictionary<string, string>> m_Riadky(string a_sSql)
        {
            m_Otvor();
            List<IDictionary<string, string>> vysl = new List<IDictionary<string, string>>();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.Transaction = _tr;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    while (rd.Read())
                    {
                        // Keys ignore case; if two columns share a name, the later one wins.
                        Dictionary<string, string> riadok = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < rd.FieldCount; i++)
                        {
                            riadok[rd.GetName(i)] = rd.IsDBNull(i) ? null : Convert.ToString(rd.GetValue(i)).Trim();
                        }
                        vysl.Add(riadok);
                    }
                }
            }
            return vysl;
        }

        public int m_Prikaz(string a_sSql)
        {
            m_Otvor();
            using (IDbCommand cmd = _con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                cmd.Transaction = _tr;
                return cmd.ExecuteNonQuery();
            }
        }

        public void m_Zacni()
        {
            m_Otvor();
            if (_tr == null)
            {
                // Only one transaction exists at a time: a second m_Zacni keeps the existing one.
                _tr = _con.BeginTransaction();
            }
        }

        public void m_Skonci(bool a_bPotvrdit)
        {
            if (_tr == null)
            {
                return;
            }
            // The finally block disposes and clears the transaction even when Commit or Rollback
            // throws, so the next m_Zacni can start afresh.
            try
            {
                if (a_bPotvrdit)
                {
                    _tr.Commit();
                }
                else
                {
                    _tr.Rollback();
                }
            }
            finally
            {
                _tr.Dispose();
                _tr = null;
            }
        }

        private void m_Otvor()
        {
            if (_con.State != ConnectionState.Open)
            {
                _con.Open();
            }
        }
    }

    // DI-API pristup k firemnym dokladom
    public class DiApiFirmaPristup : IFirmaPristup
    {
        private readonly Company _company;
        /// <summary>
        /// True only while a transaction started by this instance is open.
        /// </summary>
        private bool _bNasa;

        public DiApiFirmaPristup(Company a_company)
        {
            if (a_company == null)
            {
                throw new ArgumentNullException("a_company");
            }
            _company = a_company;
        }

        public string p_Popis { get { return "DI-API"; } }

        public int m_Cislo(string a_sSql)
        {
            Recordset rs = m_Dotaz(a_sSql);
            try
            {
                // No rows or no columns gives 0, matching the ADO.NET variant.
                if (rs.EoF || rs.Fields.Count == 0)
                {
                    return 0;
                }
                object o = rs.Fields.Item(0).Value;
                return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o, CultureInfo.InvariantCulture);
            }
            finally
            {
                m_Pusti(rs);
            }
        }

        public string m_Text(string a_sSql)
        {
            Recordset rs = m_Dotaz(a_sSql);
            try
            {
                if (rs.EoF || rs.Fields.Count == 0)
                {
                    return "";
                }
                object o = rs.Fields.Item(0).Value;
                return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim();
            }
            finally
            {
                m_Pusti(rs);
            }
        }

        public IList<IDictionary<string, string>> m_Riadky(string a_sSql)
        {
            Recordset rs = m_Dotaz(a_sSql);
            List<IDictionary<string, string>> vysl = new List<IDictionary<string, string>>();
            try
            {
                // Column names are read once up front; each row is then read by index, and
                // MoveNext advances until EoF.
                int iPocet = rs.Fields.Count;
                string[] mena = new string[iPocet];
                for (int i = 0; i < iPocet; i++)
                {
                    mena[i] = rs.Fields.Item(i).Name;
                }
                while (!rs.EoF)
                {
                    Dictionary<string, string> riadok = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    for (int i = 0; i < iPocet; i++)
                    {
                        object o = rs.Fields.Item(i).Value;
                        riadok[mena[i]] = o == null || o == DBNull.Value ? null : Convert.ToString(o).Trim();
                    }
                    vysl.Add(riadok);
                    rs.MoveNext();
                }
            }
            finally
            {
                m_Pusti(rs);
            }
            return vysl;
        }

        public int m_Prikaz(string a_sSql)
        {
            m_Pusti(m_Dotaz(a_sSql));
            // No affected-row count is taken from the recordset here, so -1 is returned for every
            // command.
            return -1;
        }

        public void m_Zacni()
        {
            // A transaction already running on the shared Company is left alone and not marked as
            // this instance's own, so m_Skonci will not end it.
            if (_company.InTransaction)
            {
                return;
            }
            _company.StartTransaction();
            _bNasa = true;
        }

        public void m_Skonci(bool a_bPotvrdit)
        {
            if (!_bNasa)
            {
                return;
            }
            // The flag is cleared before ending, so a second m_Skonci call does nothing even if
            // EndTransaction throws.
            _bNasa = false;
            if (!_company.InTransaction)
            {
                return;
            }
            _company.EndTransaction(a_bPotvrdit ? BoWfTransOpt.wf_Commit : BoWfTransOpt.wf_RollBack);
        }

        private Recordset m_Dotaz(string a_sSql)
        {
            // Each query gets a fresh Recordset COM object, which must be handed to m_Pusti once
            // its data has been read.
            Recordset rs = (Recordset)_company.GetBusinessObject(BoObjectTypes.BoRecordset);
            try
            {
                rs.DoQuery(a_sSql);
                return rs;
            }
            catch
            {
                // If DoQuery fails, the recordset is released before rethrowing, so callers only
                // release it after success.
                m_Pusti(rs);
                throw;
            }
        }

        private static void m_Pusti(Recordset a_rs)
        {
            if (a_rs == null)
            {
                return;
            }
            try
            {
                // Releases the COM reference at once instead of waiting for finalisation.
                Marshal.ReleaseComObject(a_rs);
            }
            catch
            {
                // ak sa COM objekt neda pustit, uvolni ho GC
            }
        }
    }

}
