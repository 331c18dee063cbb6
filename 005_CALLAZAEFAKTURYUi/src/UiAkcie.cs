using System;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Spolocne generovacie akcie pre UI triedy.
    /// </summary>
    public static class UiAkcie
    {
        /// <summary>
        /// Maju sa ponukat generovacie akcie? Iba ked je v nastaveniach generovanie XML
        /// zapnute ("Y" alebo "T").
        /// </summary>
        public static bool m_VieGenerovat(CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext a_kontext)
        {
            if (a_kontext == null) return false;
            try
            {
                // A null setting counts as empty. The value is trimmed and upper-cased, so " y"
                // also enables generation.
                string sGen = (a_kontext.m_Nastavenia().p_GenXml ?? "").Trim().ToUpperInvariant();
                return sGen == "Y" || sGen == "T";
            }
            catch { return false; }
        }

        /// <summary>
        /// Vygeneruje spravu k dokladu a zobrazi jej log. Hlasky idu do StatusBar-u
        /// (ak je aplikacia zadana). False pri chybe.
        /// </summary>
        public static bool m_Generuj(
            SAPbouiCOM.Application a_app,
            CALLAZA.EFAKTURY.Lib.Api.EfakturaKontext a_kontext,
            string a_sObjType,
            int a_iDocEntry,
            int[] a_aiVidiaLog)
        {
            // Thrown outside the try, so a missing context is not turned into a false result.
            if (a_kontext == null) throw new ArgumentNullException("a_kontext");
            try
            {
                CALLAZA.EFAKTURY.Lib.Api.Efaktura oEfa = new CALLAZA.EFAKTURY.Lib.Api.Efaktura(a_kontext);
                // Null keeps whatever log viewers Efaktura holds by default.
                if (a_aiVidiaLog != null) oEfa.p_UzivateliaLogu = a_aiVidiaLog;
                if (a_app != null)
                {
                    oEfa.p_Hlasenie = (sText, bChyba) =>
                    {
                        try
                        {
                            // Errors stay on the status bar longer than success messages.
                            a_app.StatusBar.SetText(sText,
                                bChyba ? SAPbouiCOM.BoMessageTime.bmt_Long : SAPbouiCOM.BoMessageTime.bmt_Short,
                                bChyba ? SAPbouiCOM.BoStatusBarMessageType.smt_Error : SAPbouiCOM.BoStatusBarMessageType.smt_Success);
                        }
                        catch { /* hlaska je doplnok - nikdy nech nespadne vygenerovanie */ }
                    };
                }

                CALLAZA.EFAKTURY.Lib.Api.EfakturaVysledok oVys = oEfa.m_Generuj(a_sObjType, a_iDocEntry);
                // A failure while showing the log does not change the result of the generation.
                try { oEfa.m_ZobrazLog(oVys); } catch { /* log nech nezhodi operaciu */ }
                return oVys.p_OK;
            }
            catch (Exception e)
            {
                try
                {
                    if (a_app != null)
                    {
                        a_app.StatusBar.SetText("eFAKTURA: vygenerovanie spravy spadlo - " + e.Message,
                            SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                    }
                }
                catch { }
                // Any exception during generation is reported, when possible, and ends as false.
                return false;
            }
        }
    }
}
