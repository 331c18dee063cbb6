using System.Globalization;
using System.IO;
using CALLAZA.EFAKTURY.Tests.Kurier;
using CALLAZA.EFAKTURY.Tests.Lib;

namespace CALLAZA.EFAKTURY.Tests.Svc
{
    /// <summary>Udaje, ktore sluzba cita navyse k nastaveniam z EfakturaDbProstredie.</summary>
    public static class SvcData
    {
        public const string c_sDodavatel = "VTESTSVC";
        public const string c_sIcoDodavatela = "33445566";

        /// <summary>
        /// @CALLAZA_FSERV sluzby: pouzivatel DI API, rezim (A = automaticky, inak rucny) a zapnute
        /// odosielanie, stavy aj prijem.
        /// </summary>
        public static void m_NastavSluzbu(EfakturaDbProstredie a_p, string a_sRezim)
        {
            a_p.m_Vykonaj("UPDATE \"@CALLAZA_FSERV\" SET \"U_CALLAZA_USR\" = 'manager', \"U_CALLAZA_PUSR\" = 'manager', \"U_CALLAZA_RS\" = :p0,"
                + " \"U_CALLAZA_SEND\" = 'Y', \"U_CALLAZA_STATUS\" = 'Y', \"U_CALLAZA_REC\" = 'Y'", a_sRezim);
        }

        /// <summary>
        /// Do schranky pristupoveho bodu (SFT) da fakturu dodavatela s ICO c_sIcoDodavatela; vrati jej cislo.
        /// </summary>
        public static string m_DoSchranky(KurierProstredie a_ap, string a_sPredpona)
        {
            string sCislo = a_sPredpona + EfakturaDbProstredie.m_NovyDocEntry().ToString(CultureInfo.InvariantCulture);
            string sXml = "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Invoice xmlns=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\""
                + " xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\" xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">"
                + "<cbc:ID>" + sCislo + "</cbc:ID><cbc:IssueDate>2026-12-01</cbc:IssueDate><cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode><cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>"
                + "<cac:AccountingSupplierParty><cac:Party><cac:PartyName><cbc:Name>Svc dodavatel s.r.o.</cbc:Name></cac:PartyName>"
                + "<cac:PartyLegalEntity><cbc:RegistrationName>Svc dodavatel s.r.o.</cbc:RegistrationName><cbc:CompanyID>" + c_sIcoDodavatela + "</cbc:CompanyID></cac:PartyLegalEntity></cac:Party></cac:AccountingSupplierParty>"
                + "<cac:AccountingCustomerParty><cac:Party><cac:PartyName><cbc:Name>Dodavatel s.r.o.</cbc:Name></cac:PartyName></cac:Party></cac:AccountingCustomerParty>"
                + "<cac:LegalMonetaryTotal><cbc:PayableAmount currencyID=\"EUR\">12.00</cbc:PayableAmount></cac:LegalMonetaryTotal>"
                + "<cac:InvoiceLine><cbc:ID>1</cbc:ID><cbc:LineExtensionAmount currencyID=\"EUR\">10.00</cbc:LineExtensionAmount></cac:InvoiceLine></Invoice>";
            // id stand-inu idu v kazdom novom adresari dat od 1001; posunu sa za id predoslych behov na tej istej databaze
            File.WriteAllText(Path.Combine(a_ap.p_Data, "sft", "counter.txt"), (EfakturaDbProstredie.m_NovyDocEntry() * 10L).ToString(CultureInfo.InvariantCulture));
            File.WriteAllText(Path.Combine(a_ap.p_Data, "sft", "inbox", sCislo + ".xml"), sXml);
            return sCislo;
        }

        public static string m_Prijata(EfakturaDbProstredie a_p, string a_sCislo)
        {
            object o = a_p.m_Skalar("SELECT \"Code\" FROM \"@CALLAZA_FXMLIO\" WHERE \"U_CALLAZA_SMER\" = 'I' AND \"U_CALLAZA_XMLOUT\" LIKE :p0", "%" + a_sCislo + "%");
            return o == null ? null : o.ToString();
        }
    }
}
