/*
 * Drives the segment's forms as a user would: it opens them by menu, fills items, presses item 1
 * to save and item 2 to close. It then checks the form mode, the messages newly added to p_Spravy
 * and the stored rows, read back by SQL. Stored passwords are decrypted with
 * CALLAZA_GlobalCrypting, so a value encrypted twice would fail the comparison. All tests of the
 * class share one fixture company, so each test closes its forms and reads only the messages added
 * after its own step.
 */
using System;
using CALLAZA.Uni.GlobalCrypting;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.AddOn
{
    /// <summary>
    /// Formulare segmentu v novej firme (NovaFirma): nastavenia CALLAZA_FDEFNAS, ucet epostara
    /// CALLAZA_FDPOSTAR, import formatov a hacik na formulari identifikacnych kodov klienta.
    /// </summary>
    public class NastaveniaTests : IClassFixture<NovaFirma>
    {
        private readonly SpustenySegment _s;
        private readonly SAPbouiCOM.ApplicationClass _app;

        public NastaveniaTests(NovaFirma a_f)
        {
            _s = a_f.p_Spusteny;
            _app = _s.p_App;
            _s.m_ZaKontrolou();
        }

        /// <summary>
        /// Only visible forms count, and the last match wins; the assertion fails the test when no
        /// visible form of that type is open.
        /// </summary>
        private string m_Formular(string a_sTyp)
        {
            string sUid = null;
            foreach (SAPbouiCOM.Form f in _app.Forms) if (f.TypeEx == a_sTyp && f.Visible) sUid = f.UniqueID;
            Assert.NotNull(sUid);
            return sUid;
        }

        private string m_Hodnota(string a_sForm, string a_sItem)
        {
            // The cast throws if the item is not an edit text, so this helper fits only text
            // fields.
            return ((SAPbouiCOM.EditText)_app.Forms.Item(a_sForm).Items.Item(a_sItem).Specific).Value;
        }

        private string m_Db(string a_sSql)
        {
            return SpustenySegment.m_Hodnota(_s.p_Company, a_sSql);
        }

        /// <summary>Otvori nastavenia v rucnom rezime a ulozi ich, aby bol formular v rezime OK.</summary>
        private string m_OtvorUlozene()
        {
            // Saving in manual mode "M" passes the validation that automatic mode "A" imposes (see
            // the empty-field test), and the mode check confirms the save went through before
            // callers open child forms.
            _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
            string f = m_Formular("CALLAZA_FDEFNAS");
            _app.m_VyberVCombe(f, "CALLAZA_CRS", "M");
            _app.m_StlacPolozku(f, "1");
            Assert.Equal(SAPbouiCOM.BoFormMode.fm_OK_MODE, _app.Forms.Item(f).Mode);
            return f;
        }

        [Fact]
        public void Nastavenia_UlozenieHodnotyAHeslaAZnovuOtvorenie()
        {
            _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
            string f = m_Formular("CALLAZA_FDEFNAS");
            _app.m_VyberVCombe(f, "CALLAZA_CRS", "M");
            _app.m_ZadajHodnotu(f, "CALLAZA_EORSR", "OR SR Bratislava I, vl. 1/B");
            _app.m_StlacPolozku(f, "CALLAZA_HCRIP");
            _app.m_ZadajHodnotu(f, "CALLAZA_EPUSRS", "heslo-1");
            _app.m_StlacPolozku(f, "1");

            Assert.Equal(SAPbouiCOM.BoFormMode.fm_OK_MODE, _app.Forms.Item(f).Mode);
            // Concatenating the two columns with '|' lets one assertion check both; the database
            // check expects U_CALLAZA_CRIP to be Y after the CALLAZA_HCRIP press above.
            Assert.Equal("OR SR Bratislava I, vl. 1/B|Y", m_Db("SELECT \"U_CALLAZA_ORSR\" || '|' || \"U_CALLAZA_CRIP\" FROM \"@CALLAZA_FNAS\""));
            string sHeslo = m_Db("SELECT \"U_CALLAZA_PUSRS\" FROM \"@CALLAZA_FSERV\"");
            // The stored value must differ from the typed text, yet decrypt back to it exactly,
            // which means it was encrypted once.
            Assert.NotEqual("heslo-1", sHeslo);
            Assert.Equal("heslo-1", new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G", sHeslo));

            // dalsie ulozenie bez znovuotvorenia nesifruje heslo druhy raz
            _app.m_ZadajHodnotu(f, "CALLAZA_EHMAP", "mapa-1");
            _app.m_StlacPolozku(f, "1");
            // Clearing and re-entering ORSR changes the form without changing the stored value, so
            // the next press of 1 saves once more; HESMAP must still decrypt to mapa-1 after that
            // save.
            _app.m_ZadajHodnotu(f, "CALLAZA_EORSR", "");
            _app.m_ZadajHodnotu(f, "CALLAZA_EORSR", "OR SR Bratislava I, vl. 1/B");
            _app.m_StlacPolozku(f, "1");
            Assert.Equal("mapa-1", new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G", m_Db("SELECT \"U_CALLAZA_HESMAP\" FROM \"@CALLAZA_FNAS\"")));

            _app.m_StlacPolozku(f, "2");
            _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
            string f2 = m_Formular("CALLAZA_FDEFNAS");
            // A new UID shows the first form was closed, so the values below are loaded from the
            // database, not left over on the old form.
            Assert.NotEqual(f, f2);
            Assert.Equal("OR SR Bratislava I, vl. 1/B", m_Hodnota(f2, "CALLAZA_EORSR"));
            // The password field shows the decrypted text on reopen, not the stored encrypted
            // value.
            Assert.Equal("heslo-1", m_Hodnota(f2, "CALLAZA_EPUSRS"));
            _app.m_StlacPolozku(f2, "2");
        }

        [Fact]
        public void Nastavenia_PrazdnePovinnePoleOdmietnuteSoSpravou()
        {
            _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
            string f = m_Formular("CALLAZA_FDEFNAS");
            // automaticky rezim vyzaduje pouzivatela sluzby
            _app.m_VyberVCombe(f, "CALLAZA_CRS", "A");
            _app.m_ZadajHodnotu(f, "CALLAZA_EUSR", "");
            _app.m_ZadajHodnotu(f, "CALLAZA_EORSR", "neulozene");
            // The message count is taken before the save so the assertions read the first message
            // this save produces, not older ones from the shared fixture.
            int iSpravy = _app.p_Spravy.Count;
            _app.m_StlacPolozku(f, "1");

            Assert.StartsWith("Vyplňte povinné polia:", _app.p_Spravy[iSpravy]);
            Assert.Contains("Používateľ SAP služby:", _app.p_Spravy[iSpravy]);
            // The rejected save must leave the table as it was, so the text typed into ORSR is not
            // found there.
            Assert.NotEqual("neulozene", m_Db("SELECT \"U_CALLAZA_ORSR\" FROM \"@CALLAZA_FNAS\""));
            _app.m_StlacPolozku(f, "2");
        }

        [Fact]
        public void Postar_UcetSaUloziSoSifrovanymHeslom()
        {
            string f = m_OtvorUlozene();
            _app.m_StlacPolozku(f, "CALLAZA_BIPO");
            string p = m_Formular("CALLAZA_FDPOSTAR");
            // The postar form opens with code SFT filled in; the queries below select the row by
            // that code.
            Assert.Equal("SFT", m_Hodnota(p, "CALLAZA_EKODP"));
            _app.m_ZadajHodnotu(p, "CALLAZA_ELOGIN", "ORG-9");
            _app.m_ZadajHodnotu(p, "CALLAZA_EPWD", "kluc-9");
            _app.m_StlacPolozku(p, "1");

            Assert.Equal("ORG-9|Y", m_Db("SELECT \"U_CALLAZA_LOGIN\" || '|' || \"U_CALLAZA_SIFR\" FROM \"@CALLAZA_FPOSTAR\" WHERE \"U_CALLAZA_KODP\" = 'SFT'"));
            Assert.Equal("kluc-9", new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G",
                m_Db("SELECT \"U_CALLAZA_PWD\" FROM \"@CALLAZA_FPOSTAR\" WHERE \"U_CALLAZA_KODP\" = 'SFT'")));

            // druhe ulozenie bez znovuotvorenia nesifruje heslo druhy raz
            _app.m_ZadajHodnotu(p, "CALLAZA_ELOGIN", "ORG-10");
            _app.m_StlacPolozku(p, "1");
            Assert.Equal("kluc-9", new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG("G",
                m_Db("SELECT \"U_CALLAZA_PWD\" FROM \"@CALLAZA_FPOSTAR\" WHERE \"U_CALLAZA_KODP\" = 'SFT'")));
            _app.m_StlacPolozku(p, "2");
            // The child postar form is closed before the settings form that opened it.
            _app.m_StlacPolozku(f, "2");
        }

        [Fact]
        public void Import_FormatMapovaniaDoFirmy()
        {
            _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
            string f = m_Formular("CALLAZA_FDEFNAS");
            _app.m_ZadajHodnotu(f, "CALLAZA_ESPPM", "UBL21_Invoice");
            _app.m_ZadajHodnotu(f, "CALLAZA_ESPPD", "UBL21_CreditNote");
            int iSpravy = _app.p_Spravy.Count;
            _app.m_StlacPolozku(f, "CALLAZA_BMS");

            Assert.StartsWith("Pridané formáty elektronických súborov: \"UBL21_Invoice\" \"UBL21_CreditNote\"", _app.p_Spravy[iSpravy]);
            // STRING_AGG ordered by Name gives one fixed string, so the check does not depend on
            // row order; both formats must be stored with type P.
            Assert.Equal("UBL21_CreditNote|P,UBL21_Invoice|P", m_Db("SELECT STRING_AGG(\"Name\" || '|' || \"FrmatType\", ',' ORDER BY \"Name\") FROM \"OFRM\""));
            _app.m_StlacPolozku(f, "2");
        }

        [Fact]
        public void Hacik_FormularKodovDokladovDoplniIdentifikacneKody()
        {
            _app.m_OtvorFormular("234000093");
            // The first open of form 234000093 must leave exactly these three codes in OIDC.
            Assert.Equal("380,381,386", m_Db("SELECT STRING_AGG(\"Code\", ',' ORDER BY \"Code\") FROM \"OIDC\""));
            // druhy raz uz su vsetky, nic sa neprida
            _app.m_OtvorFormular("234000093");
            // A second open must add nothing, so the count stays at 3 and no code is duplicated.
            Assert.Equal("3", m_Db("SELECT COUNT(*) FROM \"OIDC\""));
        }
    }
}
