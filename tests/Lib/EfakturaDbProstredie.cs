/*
 * Prepares a company database for the library tests and hands out a connected DI API Company and
 * an EfakturaKontext built on it. The constructor reads host, user, password and company schema
 * from environment variables with fallbacks, connects the Company, and rewrites the segment
 * settings, postman, supplier, customer, billing address and tax group rows. It calls
 * EfakturaKontext.m_ZConfigu only after that, so the context sees the seeded settings. m_Faktura
 * inserts invoices or credit notes under entries from one process-wide counter, m_Vykonaj and
 * m_Skalar run positional-parameter SQL on short-lived connections, and Dispose releases
 * everything in reverse order.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Threading;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Data;
using SAPbobsCOM;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Lib
{
    /// <summary>
    /// Firma na databaze zo stubs/sql/setup.sh tak, ako ju otvara program: DI API (stand-in) pripojene
    /// na schemu firmy, nastavenia segmentu v @CALLAZA_FNAS/@CALLAZA_FSERV (SQL pouzivatel, server,
    /// spolocna databaza, epostar SFT v rezime TEST, generovanie XML formatmi UBL21_Invoice a UBL21_CreditNote) a kontext
    /// EfakturaKontext.m_ZConfigu, ktory si z nich postavi spojenie cez provider HANA.
    /// </summary>
    public sealed class EfakturaDbProstredie : IDisposable
    {
        private const string c_sPostar = "SFT";
        /// <summary>
        /// Invoice format code stored as SPPM; tests pass it to the generator, and a code the
        /// format directory doesn't know makes generation fail with an SPP error.
        /// </summary>
        public const string c_sSpp = "UBL21_Invoice";
        public const string c_sSppDobropis = "UBL21_CreditNote";
        /// <summary>
        /// Customer CardCode whose OCRD and CRD1 rows are deleted and reinserted on every
        /// construction, so repeated runs on one database start from the same partner data.
        /// </summary>
        public const string c_sPartner = "CTESTEF";
        /// <summary>
        /// Tax group code, replaced the same way in OVTG and referenced by every line that
        /// m_Faktura writes.
        /// </summary>
        public const string c_sDph = "TEST20";

        /// <summary>
        /// Start of the document entry counter: the low 20 bits of the tick count times 100, plus
        /// 50, so runs on the same database usually start in different ranges. Example: masked
        /// ticks 3 give 350, and the first m_NovyDocEntry returns 351. The mask keeps the value
        /// inside int: at most 1048575 * 100 + 50 = 104857550.
        /// </summary>
        private static int _iDocEntry = (Environment.TickCount & 0xFFFFF) * 100 + 50;

        public readonly string p_Firma;
        public readonly string p_Temp;
        public readonly Company p_Company;
        public readonly EfakturaKontext p_Kontext;

        public EfakturaDbProstredie()
        {
            // m_Spojenie reads the same variables again on every call, so they must not change
            // while the fixture lives.
            p_Firma = m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK");
            string sHost = m_Env("CALLAZA_PG_HOST", "127.0.0.1");
            string sUser = m_Env("CALLAZA_PG_USER", "callaza");
            string sHeslo = m_Env("CALLAZA_PG_PASSWORD", "callaza");
            // Unique folder per fixture instance; it becomes the XML output path in the settings
            // and the parent of the log path, and Dispose deletes it.
            p_Temp = Path.Combine(Path.GetTempPath(), "efaktura_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(p_Temp);

            p_Company = new Company { Server = sHost, CompanyDB = p_Firma, DbServerType = BoDataServerTypes.dst_HANADB,
                DbUserName = sUser, DbPassword = sHeslo, UserName = "manager", Password = "manager" };
            // Connect returns 0 on success; any other value fails the fixture with the DI API
            // error text before any rows are seeded.
            Assert.True(p_Company.Connect() == 0, p_Company.GetLastErrorDescription());

            // nastavenia segmentu: jeden riadok v kazdej tabulke
            m_Vykonaj("DELETE FROM \"@CALLAZA_FNAS\"");
            // Single row with Code '1': :p0 fills both postman columns, :p1 and :p4 the invoice
            // and credit note formats, :p2 the output folder, :p3 the SQL server host; attachments
            // and CRIP are 'N', XML generation 'Y', common database DF_Common.
            m_Vykonaj("INSERT INTO \"@CALLAZA_FNAS\" (\"Code\", \"Name\", \"U_CALLAZA_IPO\", \"U_CALLAZA_IPP\", \"U_CALLAZA_PRIL\", \"U_CALLAZA_CRIP\","
                + " \"U_CALLAZA_GENXML\", \"U_CALLAZA_SPPM\", \"U_CALLAZA_SPPD\", \"U_CALLAZA_PATHO\", \"U_CALLAZA_SQLS\", \"U_CALLAZA_DBN\")"
                + " VALUES ('1', '1', :p0, :p0, 'N', 'N', 'Y', :p1, :p4, :p2, :p3, 'DF_Common')", c_sPostar, c_sSpp, p_Temp, sHost, c_sSppDobropis);
            m_Vykonaj("DELETE FROM \"@CALLAZA_FSERV\"");
            // Service settings in TEST mode with the same SQL user and password the connection
            // uses, SAVEO 'Y', and a log path under the temp folder.
            m_Vykonaj("INSERT INTO \"@CALLAZA_FSERV\" (\"Code\", \"Name\", \"U_CALLAZA_MOD\", \"U_CALLAZA_USRS\", \"U_CALLAZA_PUSRS\","
                + " \"U_CALLAZA_SAVEO\", \"U_CALLAZA_LOGP2\") VALUES ('1', '1', 'TEST', :p0, :p1, 'Y', :p2)", sUser, sHeslo, Path.Combine(p_Temp, "log"));
            // Only the row for c_sPostar is replaced; other postman rows stay.
            m_Vykonaj("DELETE FROM \"@CALLAZA_FPOSTAR\" WHERE \"Code\" = :p0", c_sPostar);
            m_Vykonaj("INSERT INTO \"@CALLAZA_FPOSTAR\" (\"Code\", \"Name\", \"U_CALLAZA_KODP\", \"U_CALLAZA_NAZP\", \"U_CALLAZA_TOK\", \"U_CALLAZA_VLD\","
                + " \"U_CALLAZA_SIFR\", \"U_CALLAZA_PWD\") VALUES (:p0, :p0, :p0, 'Pristupovy bod (stand-in)', 'A', 'Y', 'N', 'kluc-testu')", c_sPostar);

            // firma, jej adresa, odberatel s fakturacnou adresou a danova skupina dokladov
            if (m_Vykonaj("UPDATE \"OADM\" SET \"CompnyName\" = 'Dodavatel s.r.o.', \"TaxIdNum\" = 'SK2020202020', \"TaxIdNum2\" = '2020202020',"
                + " \"FreeZoneNo\" = '12345678', \"Country\" = 'SK', \"MainCurncy\" = 'EUR'") == 0)
                m_Vykonaj("INSERT INTO \"OADM\" (\"CompnyName\", \"TaxIdNum\", \"TaxIdNum2\", \"FreeZoneNo\", \"Country\", \"MainCurncy\")"
                    + " VALUES ('Dodavatel s.r.o.', 'SK2020202020', '2020202020', '12345678', 'SK', 'EUR')");
            // Update or insert: an UPDATE that touches zero rows means the table is empty, and one
            // row is inserted, as for OADM above. These supplier values reappear in generated XML
            // and in file names such as SK2020202020_IN.
            if (m_Vykonaj("UPDATE \"ADM1\" SET \"Street\" = 'Hlavna 1', \"City\" = 'Bratislava', \"ZipCode\" = '81101', \"Country\" = 'SK'") == 0)
                m_Vykonaj("INSERT INTO \"ADM1\" (\"Code\", \"Street\", \"City\", \"ZipCode\", \"Country\") VALUES (1, 'Hlavna 1', 'Bratislava', '81101', 'SK')");
            // BillToDef 'FAKT' matches the Address of the CRD1 row inserted below, which is where
            // the generator takes the customer city Kosice from.
            m_Vykonaj("DELETE FROM \"OCRD\" WHERE \"CardCode\" = :p0", c_sPartner);
            m_Vykonaj("INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"LicTradNum\", \"VatIdUnCmp\", \"AddID\", \"Country\", \"GroupNum\","
                + " \"PymCode\", \"BillToDef\") VALUES (:p0, 'Odberatel a.s.', 'C', 'SK1010101010', '1010101010', '87654321', 'SK', 1, 'PREVOD', 'FAKT')", c_sPartner);
            m_Vykonaj("DELETE FROM \"CRD1\" WHERE \"CardCode\" = :p0", c_sPartner);
            m_Vykonaj("INSERT INTO \"CRD1\" (\"CardCode\", \"Address\", \"AdresType\", \"LineNum\", \"Street\", \"City\", \"ZipCode\", \"Country\")"
                + " VALUES (:p0, 'FAKT', 'B', 0, 'Dlha 5', 'Kosice', '04001', 'SK')", c_sPartner);
            // Group with Rate 20 and U_CALLAZA_KAT 'S'; the generated invoice shows category S in
            // its TaxSubtotal.
            m_Vykonaj("DELETE FROM \"OVTG\" WHERE \"Code\" = :p0", c_sDph);
            m_Vykonaj("INSERT INTO \"OVTG\" (\"Code\", \"Name\", \"Rate\", \"Category\", \"IsEC\", \"Inactive\", \"U_CALLAZA_KAT\")"
                + " VALUES (:p0, 'DPH 20 %', 20, 'O', 'N', 'N', 'S')", c_sDph);

            // Built last so it reads the settings rows written above; tests that change settings
            // later need a new context to see them.
            p_Kontext = EfakturaKontext.m_ZConfigu(p_Company);
        }

        /// <summary>Nove cislo dokladu, v kazdom behu ine.</summary>
        public static int m_NovyDocEntry()
        {
            // Interlocked.Increment gives distinct values even when test classes run in parallel;
            // it returns the incremented value, so the first call yields start + 1.
            return Interlocked.Increment(ref _iDocEntry);
        }

        /// <summary>
        /// Vystavena faktura (OINV/INV1), s a_bDobropis dobropis (ORIN/RIN1), odberatela c_sPartner; riadky 2 x 50
        /// a 1 x 100 so sadzbou 20 %. a_iRiadkov 0 = doklad bez riadkov.
        /// </summary>
        public int m_Faktura(int a_iRiadkov, bool a_bDobropis = false)
        {
            // The prefix picks OINV/INV1 or ORIN/RIN1, and the ObjType string '13' or '14' goes
            // into the header and every line.
            string sTab = a_bDobropis ? "RIN" : "INV", sObj = a_bDobropis ? "14" : "13";
            int iEntry = m_NovyDocEntry();
            // Net base for a_iRiadkov 0, 1 or 2: 0, 100 or 200. The header gets DocTotal = base *
            // 1.2 and VatSum = base * 0.2, so two lines give 240 and 40, which the generator test
            // expects as PayableAmount and TaxAmount.
            decimal dZaklad = a_iRiadkov == 0 ? 0m : a_iRiadkov == 1 ? 100m : 200m;
            m_Vykonaj("INSERT INTO \"O" + sTab + "\" (\"DocEntry\", \"DocNum\", \"ObjType\", \"DocType\", \"CardCode\", \"CardName\", \"DocDate\", \"DocDueDate\","
                + " \"TaxDate\", \"VatDate\", \"DocTotal\", \"VatSum\", \"DocCur\", \"NumAtCard\")"
                + " VALUES (:p0, :p0, :p6, 'I', :p1, 'Odberatel a.s.', :p2, :p3, :p2, :p2, :p4, :p5, 'EUR', 'OBJ-7')",
                iEntry, c_sPartner, DateTime.Today, DateTime.Today.AddDays(14), dZaklad * 1.2m, dZaklad * 0.2m, sObj);
            for (int i = 0; i < a_iRiadkov; i++)
            {
                m_Vykonaj("INSERT INTO \"" + sTab + "1\" (\"DocEntry\", \"LineNum\", \"VisOrder\", \"ObjType\", \"ItemCode\", \"Dscription\", \"Quantity\", \"Price\","
                    + " \"LineTotal\", \"VatGroup\", \"VatPrcnt\", \"VatSum\", \"UomCode\") VALUES (:p0, :p1, :p1, :p7, :p2, :p3, :p4, :p5, 100, :p6, 20, 20, 'H87')",
                    iEntry, i, "ITEM" + i, i == 0 ? "Tovar A" : "Sluzba B", i == 0 ? 2m : 1m, i == 0 ? 50m : 100m, c_sDph, sObj);
            }
            // Callers use the returned entry as the DocEntry for the facade and the generator.
            return iEntry;
        }

        /// <summary>Prikaz na databaze firmy (provider HANA); hodnoty ako :p0, :p1 ... Vrati pocet riadkov.</summary>
        public int m_Vykonaj(string a_sSql, params object[] a_aoHodnoty)
        {
            // Each call opens and disposes its own connection from m_Spojenie, so no connection is
            // shared between calls.
            using (IDbConnection con = m_Spojenie())
            using (IDbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                // Values bind by position: value i becomes parameter p{i} in the HANA naming form
                // from m_NazovParametra. The SQL must therefore use :p0, :p1 ..., and one value
                // may appear several times, as :p0 does in the FNAS insert.
                for (int i = 0; i < a_aoHodnoty.Length; i++)
                    DbTovaren.m_Parameter(cmd, DbTovaren.m_NazovParametra(DbPlatform.Hana, "p" + i.ToString(CultureInfo.InvariantCulture)), a_aoHodnoty[i]);
                // The affected row count drives the update-or-insert steps in the constructor.
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Same binding as m_Vykonaj, but returns the first column of the first row. When no row
        /// matches, ExecuteScalar gives null, and a database NULL is also turned into null, so
        /// tests can use Assert.Null for both.
        /// </summary>
        public object m_Skalar(string a_sSql, params object[] a_aoHodnoty)
        {
            using (IDbConnection con = m_Spojenie())
            using (IDbCommand cmd = con.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                for (int i = 0; i < a_aoHodnoty.Length; i++)
                    DbTovaren.m_Parameter(cmd, DbTovaren.m_NazovParametra(DbPlatform.Hana, "p" + i.ToString(CultureInfo.InvariantCulture)), a_aoHodnoty[i]);
                object o = cmd.ExecuteScalar();
                return o == DBNull.Value ? null : o;
            }
        }

        private IDbConnection m_Spojenie()
        {
            // Connection string on the company schema p_Firma, built from the same variables and
            // defaults the constructor used.
            IDbConnection con = DbTovaren.m_Spojenie(DbPlatform.Hana, DbTovaren.m_RetazecHana(m_Env("CALLAZA_PG_HOST", "127.0.0.1"), p_Firma,
                m_Env("CALLAZA_PG_USER", "callaza"), m_Env("CALLAZA_PG_PASSWORD", "callaza")));
            // Returned already open; the caller owns and disposes it.
            con.Open();
            return con;
        }

        private static string m_Env(string a_sMeno, string a_sInak)
        {
            string s = Environment.GetEnvironmentVariable(a_sMeno);
            // An empty variable counts as unset, so the fallback is used.
            return string.IsNullOrEmpty(s) ? a_sInak : s;
        }

        public void Dispose()
        {
            // The context is disposed before the Company disconnects. A temp folder whose deletion
            // throws IOException is left in place, and the test run does not fail.
            p_Kontext.Dispose();
            p_Company.Disconnect();
            try { Directory.Delete(p_Temp, true); } catch (IOException) { }
        }
    }
}
