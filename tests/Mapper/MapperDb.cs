/*
 * Class fixture that opens the mapper's own data layer through the HANA provider, using
 * environment variables with local defaults. It then seeds a customer, an invoice header and two
 * invoice lines for the mapping tests. All SQL goes through m_Prikaz, which binds positional
 * values as parameters p0, p1 and so on, on the editor's connection; m_Vykonaj and m_Skalar wrap
 * it. Dispose deletes the sets registered with m_Zaloz and their rules, then the invoice and the
 * partner. It then either removes the @CALLAZA_FNAS row it inserted or writes back the two columns
 * it read at the start.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using CALLAZA.EFAKTURY.Lib.Data;
using MData = CALLAZA.EFAKTURY.Mapper.Data;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>
    /// Editor mapovania na databaze zo stubs/sql/setup.sh: Data mappera pripojene ako v samostatnom
    /// editore (m_Pripoj cez providera HANA), odberatel a faktura s dvoma riadkami, ktore test vlozi.
    /// Na konci zmaze svoj doklad, partnera, sady a pravidla a vrati hesla zamkov v @CALLAZA_FNAS.
    /// </summary>
    public sealed class MapperDb : IDisposable
    {
        public const string c_sPartner = "CMAPPER";
        public const string c_sPoznamka = "Poznamka z OINV";

        /// <summary>
        /// Shared start for document numbers: the low 16 bits of TickCount times 100, plus 7000000,
        /// which keeps it between 7000000 and 13553500. For example, low bits 5 give 7000500, and
        /// the first fixture takes 7000501.
        /// </summary>
        private static int _iDocEntry = (Environment.TickCount & 0xFFFF) * 100 + 7000000;

        public readonly MData p_Data;
        public readonly int p_DocEntry;
        private readonly List<int> _lstSady = new List<int>();
        private readonly object _oHesMap;
        private readonly object _oHesEds;
        private readonly bool _bFnasPridany;

        public MapperDb()
        {
            p_Data = new MData
            {
                p_Hana = true,
                p_Server = m_Env("CALLAZA_PG_HOST", "127.0.0.1"),
                p_FiremnaDb = m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK"),
                p_CommonDb = m_Env("CALLAZA_COMMON_DB", "DF_Common"),
                p_Pouzivatel = m_Env("CALLAZA_PG_USER", "callaza"),
                p_Heslo = m_Env("CALLAZA_PG_PASSWORD", "callaza"),
            };
            // m_Pripoj must run before any SQL here, because m_Prikaz creates its commands on
            // p_Data.p_Spojenie.
            p_Data.m_Pripoj();

            // The table may be empty, so a row is added to give the two reads below and the
            // restore in Dispose a row to work on.
            if (Convert.ToInt32(m_Skalar("SELECT COUNT(*) FROM \"@CALLAZA_FNAS\""), CultureInfo.InvariantCulture) == 0)
            {
                m_Vykonaj("INSERT INTO \"@CALLAZA_FNAS\" (\"Code\", \"Name\") VALUES ('1', '1')");
                _bFnasPridany = true;
            }
            // Both values are kept, as null when the column is NULL, so Dispose can write them
            // back after the tests.
            _oHesMap = m_Skalar("SELECT \"U_CALLAZA_HESMAP\" FROM \"@CALLAZA_FNAS\"");
            _oHesEds = m_Skalar("SELECT \"U_CALLAZA_HESEDS\" FROM \"@CALLAZA_FNAS\"");

            // Interlocked keeps fixtures created at the same time from taking the same DocEntry.
            p_DocEntry = Interlocked.Increment(ref _iDocEntry);
            // The CardCode is fixed, so a partner left over from an earlier run is removed first
            // to keep the insert from colliding.
            m_Vykonaj("DELETE FROM \"OCRD\" WHERE \"CardCode\" = :p0", c_sPartner);
            m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"Country\") VALUES (:p0, 'Odberatel mappera', 'C', 'SK3030303030', 'SK')", c_sPartner);
            // The DocEntry is bound once as :p0 and used for both DocEntry and DocNum, and :p2
            // fills both dates; DocTotal 240 is the 200 of the two line totals plus 40 VAT.
            m_Vykonaj("INSERT INTO \"OINV\" (\"DocEntry\", \"DocNum\", \"ObjType\", \"DocType\", \"CardCode\", \"CardName\", \"DocDate\", \"DocDueDate\","
                + " \"DocTotal\", \"VatSum\", \"DocCur\", \"Comments\") VALUES (:p0, :p0, '13', 'I', :p1, 'Odberatel mappera', :p2, :p2, 240, 40, 'EUR', :p3)",
                p_DocEntry, c_sPartner, DateTime.Today, c_sPoznamka);
            // Two lines: i = 0 and 1 give item codes MAP0 and MAP1, descriptions Polozka 0 and
            // Polozka 1, and quantities 1 and 2, each with price 50 and line total 100.
            for (int i = 0; i < 2; i++)
                m_Vykonaj("INSERT INTO \"INV1\" (\"DocEntry\", \"LineNum\", \"VisOrder\", \"ObjType\", \"ItemCode\", \"Dscription\", \"Quantity\", \"Price\", \"LineTotal\")"
                    + " VALUES (:p0, :p1, :p1, '13', :p2, :p3, :p4, 50, 100)", p_DocEntry, i, "MAP" + i, "Polozka " + i, i + 1m);
        }

        /// <summary>Sada, ktoru test zalozil: na konci sa zmaze aj s pravidlami.</summary>
        public void m_Zaloz(int a_iSada)
        {
            _lstSady.Add(a_iSada);
        }

        /// <summary>Prikaz na databaze firmy cez spojenie editora; hodnoty ako :p0, :p1 ...</summary>
        public int m_Vykonaj(string a_sSql, params object[] a_aoHodnoty)
        {
            using (IDbCommand cmd = m_Prikaz(a_sSql, a_aoHodnoty))
                return cmd.ExecuteNonQuery();
        }

        public object m_Skalar(string a_sSql, params object[] a_aoHodnoty)
        {
            using (IDbCommand cmd = m_Prikaz(a_sSql, a_aoHodnoty))
            {
                object o = cmd.ExecuteScalar();
                // DBNull becomes null, so callers and the ?? in Dispose can test for a missing
                // value.
                return o == DBNull.Value ? null : o;
            }
        }

        /// <summary>Verzia sady (U_CALLAZA_VERZ).</summary>
        public int m_Verzia(int a_iSada)
        {
            // The set's Code is compared in its text form, while its rules in @CALLAZA_FEXTSPP1
            // reference the set by number, as Dispose shows.
            return Convert.ToInt32(m_Skalar("SELECT \"U_CALLAZA_VERZ\" FROM \"@CALLAZA_FEXTSPP\" WHERE \"Code\" = :p0",
                a_iSada.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
        }

        private IDbCommand m_Prikaz(string a_sSql, object[] a_aoHodnoty)
        {
            IDbCommand cmd = p_Data.p_Spojenie.CreateCommand();
            cmd.CommandText = a_sSql;
            // Parameter i gets the platform-specific name for p plus i, so the order of the values
            // must match :p0, :p1 in the SQL, and one value can be referenced several times.
            for (int i = 0; i < a_aoHodnoty.Length; i++)
                DbTovaren.m_Parameter(cmd, DbTovaren.m_NazovParametra(DbPlatform.Hana, "p" + i.ToString(CultureInfo.InvariantCulture)), a_aoHodnoty[i]);
            return cmd;
        }

        private static string m_Env(string a_sMeno, string a_sInak)
        {
            string s = Environment.GetEnvironmentVariable(a_sMeno);
            return string.IsNullOrEmpty(s) ? a_sInak : s;
        }

        public void Dispose()
        {
            // Rule rows go before their set row; U_CALLAZA_SPP takes the int, while Code takes its
            // invariant text form.
            foreach (int iSada in _lstSady)
            {
                m_Vykonaj("DELETE FROM \"@CALLAZA_FEXTSPP1\" WHERE \"U_CALLAZA_SPP\" = :p0", iSada);
                m_Vykonaj("DELETE FROM \"@CALLAZA_FEXTSPP\" WHERE \"Code\" = :p0", iSada.ToString(CultureInfo.InvariantCulture));
            }
            // Lines are removed before the header they belong to, and the partner after both.
            m_Vykonaj("DELETE FROM \"INV1\" WHERE \"DocEntry\" = :p0", p_DocEntry);
            m_Vykonaj("DELETE FROM \"OINV\" WHERE \"DocEntry\" = :p0", p_DocEntry);
            m_Vykonaj("DELETE FROM \"OCRD\" WHERE \"CardCode\" = :p0", c_sPartner);
            // Restores the two columns captured in the constructor, writing NULL back where they
            // were NULL.
            if (_bFnasPridany)
                m_Vykonaj("DELETE FROM \"@CALLAZA_FNAS\"");
            else
                m_Vykonaj("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_HESMAP\" = :p0, \"U_CALLAZA_HESEDS\" = :p1", _oHesMap ?? DBNull.Value, _oHesEds ?? DBNull.Value);
            // The editor's connection is closed last, after every cleanup command has run on it.
            p_Data.m_Zavri();
        }
    }
}
