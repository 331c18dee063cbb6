/*
 * Runs against the fixture's already running application and checks which before-action clicks
 * reach form 228 in two cases. A handler subscribed to ItemEvent records every such click as "form
 * UID:item UID". The handler is subscribed before the first menu click and removed in finally, so
 * later tests sharing the fixture get no stray handler even when an assertion fails.
 */
using System.Collections.Generic;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.AddOn
{
    /// <summary>
    /// Hacik segmentu na formulari klienta 228: tlacidlo CALLAZA_BND nastaveni otvori menu klienta
    /// 8196, jeho formular 228 sa nacita a hacik CALLAZA_SAPFORM v nom klikne polozku 540002022 -
    /// iba raz, potom volajuci formular zabudne.
    /// </summary>
    public class Formular228Tests : IClassFixture<NovaFirma>
    {
        private readonly SAPbouiCOM.ApplicationClass _app;

        public Formular228Tests(NovaFirma a_f)
        {
            _app = a_f.p_Spusteny.p_App;
            a_f.p_Spusteny.m_ZaKontrolou();
        }

        [Fact]
        public void Hacik_Formular228ZNastaveniKlikneRazPolozku()
        {
            List<string> lstKliky = new List<string>();
            SAPbouiCOM._IApplicationEvents_ItemEventEventHandler sledovanie = delegate (string a_sForm, ref SAPbouiCOM.ItemEvent pVal, out bool a_bDalej)
            {
                // Setting the out flag to true lets SAP continue handling the event; false would
                // cancel the click the test is only watching.
                a_bDalej = true;
                if (pVal.FormTypeEx == "228" && pVal.EventType == SAPbouiCOM.BoEventTypes.et_CLICK && pVal.BeforeAction) lstKliky.Add(a_sForm + ":" + pVal.ItemUID);
            };
            _app.ItemEvent += sledovanie;
            try
            {
                _app.m_KlikniMenu("CALLAZA_EF_NastaveniaS");
                string f = null;
                foreach (SAPbouiCOM.Form x in _app.Forms) if (x.TypeEx == "CALLAZA_FDEFNAS") f = x.UniqueID;
                _app.m_StlacPolozku(f, "CALLAZA_BND");

                SAPbouiCOM.Form f228 = _app.Forms.ActiveForm;
                Assert.Equal("228", f228.TypeEx);
                // The list must hold exactly this one entry, which proves that the click happened
                // once and happened on the form that is now active.
                Assert.Equal(new[] { f228.UniqueID + ":540002022" }, lstKliky);
                Assert.Equal("540002022", f228.ActiveItem);

                // otvoreny inak ako z nastaveni: bez kliku
                lstKliky.Clear();
                _app.m_OtvorFormular("228");
                Assert.Empty(lstKliky);
                // Item 2 is the form's Cancel button; it closes the settings form that was opened
                // at the start.
                _app.m_StlacPolozku(f, "2");
            }
            finally
            {
                _app.ItemEvent -= sledovanie;
            }
        }
    }
}
