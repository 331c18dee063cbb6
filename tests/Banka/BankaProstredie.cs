/*
 * Builds an isolated company for the bank segment tests. The constructor order matters. First it
 * creates a new schema holding empty copies of the client tables the segment reads. It then
 * connects to that schema, attaches the UI application and main add-on, and creates the BANKA
 * segment, upgrading and recreating it when inactive. Only after that does it insert the seed
 * rows. Tests share one instance as an xUnit class fixture and reconfigure the T_EXP method
 * through m_Format. Dispose disconnects, drops the schema through the base connection and deletes
 * the output directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CALLAZA.Base.MainAddOn;
using CALLAZA.EFAKTURY.Tests.AddOn;

namespace CALLAZA.EFAKTURY.Tests.Banka
{
    /// <summary>
    /// Firma pre bankovy segment: nova schema v databaze zo stubs/sql/setup.sh s prazdnymi kopiami
    /// tabuliek klienta, ktore segment cita (a CUFD), segment BANKA spusteny ako u hostitela
    /// (neaktivny sa aktualizuje a vytvori znova) a udaje: firma, banky, platobne metody T_*,
    /// partneri T_D001 (SK) a T_D002 (DE) s bankovymi uctami, odchadzajuce platby a ich davky
    /// S1 (T_EXP: 150.50 + 1234.00 k 10.3.2025), S2 (T_CITI), S3 (T_PP: 20000.00), S4 (T_FMT),
    /// S5 a S6 (T_EXP: obe ta ista platba 44.44).
    /// </summary>
    public sealed class BankaFirma : IDisposable
    {
        /// <summary>
        /// The schema name is unique per run through the low 20 bits of TickCount; the mask keeps
        /// the suffix below 0x100000 (at most 1048575).
        /// </summary>
        public readonly string p_Firma = "SBODEMO_BAT" + (Environment.TickCount & 0xFFFFF).ToString();
        /// <summary>
        /// Output directory for this instance, named with a dash-free GUID; the seeded payment
        /// methods write their export files here.
        /// </summary>
        public readonly string p_Adresar = Path.Combine(Path.GetTempPath(), "banka_test_" + Guid.NewGuid().ToString("N"));
        public readonly SAPbobsCOM.Company p_Company;
        public readonly SAPbouiCOM.ApplicationClass p_App;
        public readonly CALLAZA_MainAddOn p_Main;
        public readonly CALLAZA.BANKA.CALLAZA_AddOn p_Segment;
        /// <summary>
        /// Connection to the base company; it stays open until Dispose because it creates and later
        /// drops the new schema.
        /// </summary>
        private readonly SAPbobsCOM.Company _zaklad;

        public BankaFirma()
        {
            Directory.CreateDirectory(p_Adresar);
            // The base company is taken from the CALLAZA_FIRMA_DB environment variable, with a
            // default when the variable is absent.
            _zaklad = SpustenySegment.m_Firma(SpustenySegment.m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK"));
            string sZdroj = "\"" + _zaklad.CompanyDB + "\"";
            string s = "\"" + p_Firma + "\"";
            SpustenySegment.m_Sql(_zaklad, "CREATE SCHEMA " + s);
            // WHERE 1 = 0 copies only the column structure, so every table starts empty and tests
            // see only the rows inserted by m_Udaje.
            foreach (string sTab in new[] { "OADM", "ADM1", "OCRY", "ODSC", "DSC1", "OPYM", "PYM1", "OCRD", "OCRB", "OVPM", "JDT1" })
                SpustenySegment.m_Sql(_zaklad, "CREATE TABLE " + s + ".\"" + sTab + "\" AS SELECT * FROM " + sZdroj + ".\"" + sTab + "\" WHERE 1 = 0");
            // CUFD is a view over the base company's table rather than an empty copy, so its rows
            // stay visible in the new schema.
            SpustenySegment.m_Sql(_zaklad, "CREATE VIEW " + s + ".\"CUFD\" AS SELECT * FROM " + sZdroj + ".\"CUFD\"");

            // The connection is opened only now, after the schema and its tables exist.
            p_Company = SpustenySegment.m_Firma(p_Firma);
            SAPbouiCOM.SboGuiApi api = new SAPbouiCOM.SboGuiApi();
            api.Connect("");
            p_App = (SAPbouiCOM.ApplicationClass)api.GetApplication();
            p_Main = new CALLAZA_MainAddOn(p_App, p_Company, "CALLAZA", "", "SK", "", "SK", null);
            p_Segment = m_Segment();
            // An inactive segment is upgraded. On failure the returned error text becomes the
            // exception, and fixture construction fails.
            if (!p_Segment.CALLAZA_p_AddOnActive)
            {
                string sChyba;
                if (!p_Main.CALLAZA_m_UpgradeSegment(p_Segment, out sChyba)) throw new InvalidOperationException(sChyba);
                // The segment object is created again after the upgrade, so the instance reflects
                // the upgraded state.
                p_Segment = m_Segment();
            }
            // Seed rows go in last, after the segment has been made active.
            m_Udaje();
        }

        private CALLAZA.BANKA.CALLAZA_AddOn m_Segment()
        {
            // The segment's resources are loaded from a BANKA folder under the test run's base
            // directory.
            return new CALLAZA.BANKA.CALLAZA_AddOn("CALLAZA", p_Main, "BANKA", "CALLAZA_", "", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BANKA"),
                "Forms", "Menu", "CodeList", "Help", "Msg", "Reports", "Rpt", "Schema", "Sql", "Img", "Templates", "CALLAZA_", "BA", 1);
        }

        private void m_Udaje()
        {
            // Single quotes in the directory path are doubled so it can sit inside the SQL string
            // literals below.
            string sAdr = p_Adresar.Replace("'", "''");
            // Batches S5 and S6 both point at payment 206, and only the second sort order is
            // marked default; both facts are asserted by the tests.
            foreach (string sSql in new[]
            {
                "INSERT INTO \"OADM\" (\"CompnyName\", \"Country\", \"FreeZoneNo\", \"Phone1\", \"MainCurncy\") VALUES ('Platitel s.r.o.', 'SK', '12345678', '0212345678', 'EUR')",
                "INSERT INTO \"ADM1\" (\"Code\", \"Street\", \"StreetNo\", \"City\", \"ZipCode\", \"Country\") VALUES (1, 'Hlavná', '1', 'Bratislava', '81101', 'SK')",
                "INSERT INTO \"OCRY\" (\"Code\", \"Name\") VALUES ('SK', 'Slovensko'), ('DE', 'Nemecko')",
                "INSERT INTO \"ODSC\" (\"BankCode\", \"BankName\", \"SwiftNum\", \"CountryCod\") VALUES ('1100', 'Tatra banka', 'TATRSKBX', 'SK'),"
                    + " ('7500', 'CSOB', 'CEKOSKBX', 'SK'), ('8130', 'Citibank Europe', 'CITISKBA', 'SK'), ('3704', 'Commerzbank', 'COBADEFF', 'DE')",
                "INSERT INTO \"DSC1\" (\"AbsEntry\", \"BankCode\", \"Account\", \"IBAN\", \"SwiftNum\", \"Country\") VALUES"
                    + " (1, '1100', '2621000001', 'SK3111000000002621000001', 'TATRSKBX', 'SK'), (2, '8130', '19-1000200300', 'SK6281300000191000200300', 'CITISKBA', 'SK')",
                "INSERT INTO \"OPYM\" (\"PayMethCod\", \"Descript\", \"Type\", \"BnkDflt\", \"DflAccount\", \"U_WELRILIO_BOut\", \"U_WELRILIO_BExt\", \"U_WELRILIO_BPref\", \"U_WELRILIO_BStr\") VALUES"
                    + " ('T_EXP', 'Export', 'O', '1100', '2621000001', '" + sAdr + "', 'txt', 'E', ''),"
                    + " ('T_CITI', 'Citibank', 'O', '8130', '19-1000200300', '" + sAdr + "', 'xml', 'C', 'CitiBank_TX'),"
                    + " ('T_PP', 'Poukazky', 'O', '1100', '2621000001', '" + sAdr + "', 'txt', 'P', 'PP01_T'),"
                    + " ('T_FMT', 'Bez formatu', 'O', '1100', '2621000001', '" + sAdr + "', 'txt', 'F', ''),"
                    + " ('T_UI', 'Nastavenie', 'O', '1100', '2621000001', '', '', '', '')",
                "INSERT INTO \"OCRD\" (\"CardCode\", \"CardName\", \"CardType\", \"AddID\", \"Country\", \"Address\", \"ZipCode\", \"City\", \"DflIBAN\", \"DflAccount\", \"BankCode\") VALUES"
                    + " ('T_D001', 'Alfa dodávky s.r.o.', 'S', '11223344', 'SK', 'Mlynská 12', '04001', 'Košice', 'SK8975000000000012345671', '12345671', '7500'),"
                    + " ('T_D002', 'Beta Handel GmbH', 'S', 'DE999', 'DE', 'Hauptstrasse 5', '80331', 'Munchen', 'DE89370400440532013000', '532013000', '3704')",
                "INSERT INTO \"OCRB\" (\"AbsEntry\", \"CardCode\", \"BankCode\", \"Account\", \"IBAN\", \"SwiftNum\", \"AcctName\", \"Street\", \"ZipCode\", \"City\", \"Country\") VALUES"
                    + " (1, 'T_D001', '7500', '12345671', 'SK8975000000000012345671', 'CEKOSKBX', 'Alfa dodávky s.r.o.', 'Zizkova 11', '81102', 'Bratislava', 'SK'),"
                    + " (2, 'T_D002', '3704', '532013000', 'DE89370400440532013000', 'COBADEFF', 'Beta Handel GmbH', 'Kaiserstrasse 1', '60311', 'Frankfurt', 'DE')",
                "INSERT INTO \"OVPM\" (\"DocEntry\", \"DocNum\", \"CardCode\", \"CardName\", \"DocCurr\", \"DocTotal\", \"DocTotalFC\", \"DocDueDate\", \"PayMth\", \"TransId\") VALUES"
                    + " (201, 7001, 'T_D001', 'Alfa dodávky s.r.o.', 'EUR', 150.50, 0, '2025-03-10', 'T_EXP', 8001),"
                    + " (202, 7002, 'T_D002', 'Beta Handel GmbH', 'EUR', 1234.00, 0, '2025-03-10', 'T_EXP', 8002),"
                    + " (203, 7003, 'T_D001', 'Alfa dodávky s.r.o.', 'EUR', 99.90, 0, '2025-03-12', 'T_CITI', 8003),"
                    + " (204, 7004, 'T_D002', 'Beta Handel GmbH', 'EUR', 20000.00, 0, '2025-03-12', 'T_PP', 8004),"
                    + " (205, 7005, 'T_D001', 'Alfa dodávky s.r.o.', 'EUR', 10.00, 0, '2025-03-14', 'T_FMT', 8005),"
                    + " (206, 7006, 'T_D001', 'Alfa dodávky s.r.o.', 'EUR', 44.44, 0, '2025-03-10', 'T_EXP', 8006)",
                "INSERT INTO \"@CALLAZA_BABO1\" (\"Code\", \"Name\", \"U_Series\", \"U_DocEntry\", \"U_VarSym\", \"U_ConsSym\", \"U_Pozn\", \"U_Charges\", \"U_Grouped\", \"U_InstP\") VALUES"
                    + " ('1', '1', 'S1', 201, '2025001', '0308', 'Faktura 2025001', 'SLEV', 'N', '0'),"
                    + " ('2', '2', 'S1', 202, '2025002', '0308', 'Rechnung 2025002', 'SLEV', 'N', '0'),"
                    + " ('3', '3', 'S2', 203, '2025003', '0308', '', 'SHA', 'N', '0'),"
                    + " ('4', '4', 'S3', 204, '2025004', '', '', 'SHA', 'N', '0'),"
                    + " ('5', '5', 'S4', 205, '2025005', '', '', 'SLEV', 'N', '0'),"
                    + " ('6', '6', 'S5', 206, '2025006', '', '', 'SLEV', 'N', '0'), ('7', '7', 'S6', 206, '2025006', '', '', 'SLEV', 'N', '0')",
                "INSERT INTO \"@CALLAZA_BSRTT\" (\"Code\", \"Name\", \"U_FormType\", \"U_Orig\", \"U_TabSrc\", \"U_Dflt\") VALUES"
                    + " ('1', 'Podla splatnosti', 'CALLAZA_FDPLN', '\"DueDate\" ASC', '@CALLAZA_BABO1', 'N'), ('2', 'Podla partnera', 'CALLAZA_FDPLN', '\"CardName\" ASC', '@CALLAZA_BABO1', 'Y')",
            })
            {
                // Each statement runs on the new company's connection, not on the base one.
                SpustenySegment.m_Sql(p_Company, sSql);
            }
        }

        /// <summary>Format vystupu a volba formatu 1 (spec1) platobnej metody T_EXP (davka S1).</summary>
        public void m_Format(string a_sFormat, string a_sSpec1 = "N")
        {
            // Only method T_EXP is changed, which affects the export of batch S1. The format and
            // spec1 values are concatenated straight into the SQL.
            SpustenySegment.m_Sql(p_Company, "UPDATE \"OPYM\" SET \"U_WELRILIO_BStr\" = '" + a_sFormat + "', \"U_WELRILIO_BSpec1\" = '" + a_sSpec1 + "' WHERE \"PayMethCod\" = 'T_EXP'");
        }

        /// <summary>Posledny otvoreny formular daneho typu.</summary>
        public string m_Formular(string a_sTyp)
        {
            // Stays null when no form of the requested type is open.
            string sUid = null;
            // The loop does not stop at the first match, so the last matching form in the
            // collection wins.
            foreach (SAPbouiCOM.Form f in p_App.Forms) if (f.TypeEx == a_sTyp) sUid = f.UniqueID;
            return sUid;
        }

        public void Dispose()
        {
            // The company is disconnected before its schema is dropped. The drop runs over the
            // base connection, and CASCADE removes the copied tables and the CUFD view.
            p_Company.Disconnect();
            SpustenySegment.m_Sql(_zaklad, "DROP SCHEMA \"" + p_Firma + "\" CASCADE");
            _zaklad.Disconnect();
            // Attributes are reset to Normal so that read-only export files do not block the
            // recursive delete.
            foreach (string sSubor in Directory.GetFiles(p_Adresar)) File.SetAttributes(sSubor, FileAttributes.Normal);
            Directory.Delete(p_Adresar, true);
        }
    }
}
