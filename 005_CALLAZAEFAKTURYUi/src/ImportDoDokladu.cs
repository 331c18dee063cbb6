/*
 * Fills an SAP Business One purchase document form, or a new business partner card, with data
 * taken from a received message, finding header fields and matrix columns by the table and alias
 * of their DataBind rather than by fixed UIDs. m_Spusti maps the type code to a Volba, gets a
 * PodkladDokladu from Efaktura, and asks for confirmation when CreditNote versus Invoice does not
 * match the chosen form. It then opens the form in add mode, writes header fields through m_Pole
 * and row cells through m_Bunka, and saves the form XML to the temp folder. m_SpustiKartuOp does
 * the same for the OCRD card and its CRD1 address matrix. A failed write does not abort the run:
 * its label goes into a shared list and the first exception text into _sPrvaChyba, and both become
 * the returned status string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Otvorí nákupný doklad v SAP B1 (alebo novú kartu OP) predvyplnený z prijatej správy.
    /// Polia a stĺpce sa hľadajú podľa DataBind (tabuľka + alias). Obsluha doklad skontroluje
    /// a pridá štandardným tlačidlom.
    /// </summary>
    public class ImportDoDokladu
    {
        /// <summary>Typ dokladu, o ktorý užívateľovi v okne ide.</summary>
        public const string c_sTypOBJ = "OBJ";
        /// <summary>
        /// Each code is matched in m_Volba after trimming and upper-casing, so " obj" or "Obj"
        /// selects the same form as OBJ.
        /// </summary>
        public const string c_sTypPRI = "PRI";
        public const string c_sTypFAK = "FAK";
        public const string c_sTypVRP = "VRP";
        public const string c_sTypDOB = "DOB";

        /// <summary>Jedna predvolba = jeden formulár + názvy tabuliek jeho hlavičky a riadkov.</summary>
        private class Volba
        {
            /// <summary>
            /// Pairs one form type with the header and row table names that m_Pole, m_NajdiItem and
            /// m_OdlozXml use to find fields and name the saved file.
            /// </summary>
            public Volba(string a_sPopis, SAPbouiCOM.BoFormObjectEnum a_form, string a_sHlavicka, string a_sRiadky, bool a_bVratka)
            {
                p_Popis = a_sPopis;
                p_Form = a_form;
                p_Hlavicka = a_sHlavicka;
                p_Riadky = a_sRiadky;
                p_Vratka = a_bVratka;
            }

            public string p_Popis { get; private set; }
            public SAPbouiCOM.BoFormObjectEnum p_Form { get; private set; }
            /// <summary>
            /// Besides locating header fields, this code also becomes the suffix of the temp XML
            /// file name in m_OdlozXml.
            /// </summary>
            public string p_Hlavicka { get; private set; }    // OPOR | OPDN | OPCH | ORPD | ORPC
            public string p_Riadky { get; private set; }      // POR1 | PDN1 | PCH1 | RPD1 | RPC1
            /// <summary>
            /// True only for the VRP and DOB choices; m_SediSUbl compares it with whether the
            /// message root is CreditNote.
            /// </summary>
            public bool p_Vratka { get; private set; }        // formulár s vrátkou/dobropisom?
        }

        private readonly SAPbouiCOM.Application _app;
        /// <summary>
        /// Stored without a null check; m_Spusti passes it to Efaktura and m_SpustiKartuOp reads
        /// settings from it.
        /// </summary>
        private readonly EfakturaKontext _kontext;
        /// <summary>
        /// Written into the Address column of the first address row, so every card created here
        /// gets an address named by this constant.
        /// </summary>
        private const string c_sMenoAdresy = "Fakturačná";
        /// <summary>
        /// Holds only the first exception detail of one run, written by m_Zapamataj; both public
        /// methods reset it at the start so text from an earlier run is not reported again.
        /// </summary>
        private string _sPrvaChyba = "";

        public ImportDoDokladu(SAPbouiCOM.Application a_app, EfakturaKontext a_kontext)
        {
            // Only the application object is required here; every form operation goes through it.
            if (a_app == null) throw new ArgumentNullException("a_app");
            _app = a_app;
            _kontext = a_kontext;
        }

        /// <summary>
        /// Otvorí doklad typu a_sTyp pre danú správu. Vráti správu pre okno – otvorený
        /// formulár predvyplnený, ktoré polia sa nepodarilo doplniť, alebo dôvod prečo sa doklad
        /// zostaviť nedá (neznámy typ dokladu).
        /// </summary>
        public string m_Spusti(string a_sCode, string a_sTyp, out bool a_bChyba)
        {
            // Starts as true so every early return below reports an error; it becomes false only
            // on a user cancel or when no field failed.
            a_bChyba = true;
            _sPrvaChyba = "";
            try
            {
                Volba l_volba = m_Volba(a_sTyp);
                // m_Volba returns null for any code outside the five constants, and no form is
                // opened in that case.
                if (l_volba == null) return "neznámy typ dokladu '" + a_sTyp + "'";

                PodkladDokladu l_pod = new Efaktura(_kontext).m_PodkladDokladu(a_sCode);
                // Prefers the specific reason supplied by PodkladDokladu and falls back to a
                // generic text when that reason is empty.
                if (!l_pod.p_OK) return l_pod.p_Chyba.Length > 0 ? l_pod.p_Chyba : "Z tejto správy sa doklad zostaviť nedá.";

                if (!m_SediSUbl(l_pod, l_volba))
                {
                    // A cancel by the user is not an error, so the flag is cleared before
                    // returning.
                    a_bChyba = false;
                    return "zrušené";
                }

                SAPbouiCOM.Form l_form = _app.OpenForm(l_volba.p_Form, "", "");
                if (l_form == null) return "Formulár sa nepodarilo otvoriť.";

                // Fields are written only after switching to add mode; if the switch fails, the
                // partly opened form is left as it is and the message names the document.
                try { l_form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE; }
                catch (Exception exM) { m_Zapamataj("fm_ADD_MODE", exM); return l_volba.p_Popis + " sa otvoril, ale nedá sa prepnúť do režimu pridávania - " + exM.Message; }

                List<string> l_lstChyb = new List<string>();
                // Header fields, including DocType, are written before the rows, so the matrix is
                // filled after the form already holds the partner and document type.
                m_Hlavicka(l_form, l_volba, l_pod, l_lstChyb);
                m_Riadky(l_form, l_volba, l_pod, l_lstChyb);

                // Bringing the form to the front is optional, so a failure here is ignored.
                try { l_form.Select(); } catch { }

                // Runs after all writes, so the saved XML shows the form as it was filled.
                string l_sODlozene = m_OdlozXml(l_form, l_volba);

                // For example, three item rows with a failed Price give "Došlá faktúra otvorený,
                // riadkov 3 (tovarový) — nevyplnilo sa: Price" plus the first error and the XML
                // path, with the flag set to true.
                a_bChyba = l_lstChyb.Count > 0;
                return l_volba.p_Popis + " otvorený, riadkov " + l_pod.p_Riadky.Count.ToString()
                    + (l_pod.p_Tovarovy ? " (tovarový)" : " (službový)")
                    + (l_lstChyb.Count == 0
                        ? "  —  skontroluj a stlač Pridať alebo Pridať predb. zadaný doklad"
                        : "  —  nevyplnilo sa: " + string.Join(", ", l_lstChyb.ToArray())
                            + (_sPrvaChyba.Length > 0 ? "  |  prvá chyba: " + _sPrvaChyba : ""))
                    + (l_sODlozene.Length > 0 ? "  |  XML formulára: " + l_sODlozene : "");
            }
            catch (Exception ex)
            {
                // Any exception not caught by the helpers ends here; a_bChyba is still true from
                // the first line.
                return "Otvorenie dokladu zlyhalo - " + ex.Message;
            }
        }

        private static Volba m_Volba(string a_sTyp)
        {
            // A null type becomes an empty string; for example " fak " becomes "FAK" and selects
            // the purchase invoice form with tables OPCH and PCH1.
            switch ((a_sTyp ?? "").Trim().ToUpperInvariant())
            {
                case c_sTypOBJ: return new Volba("Objednávka", SAPbouiCOM.BoFormObjectEnum.fo_PurchaseOrder, "OPOR", "POR1", false);
                case c_sTypPRI: return new Volba("Príjemka", SAPbouiCOM.BoFormObjectEnum.fo_GoodsReceiptPO, "OPDN", "PDN1", false);
                case c_sTypFAK: return new Volba("Došlá faktúra", SAPbouiCOM.BoFormObjectEnum.fo_PurchaseInvoice, "OPCH", "PCH1", false);
                case c_sTypVRP: return new Volba("Vrátená príjemka", SAPbouiCOM.BoFormObjectEnum.fo_GoodsReturns, "ORPD", "RPD1", true);
                case c_sTypDOB: return new Volba("Dobropis", SAPbouiCOM.BoFormObjectEnum.fo_PurchaseInvoiceCreditMemo, "ORPC", "RPC1", true);
            }
            return null;
        }

        /// <summary>Keď druh správy (CreditNote/Invoice) nesedí so zvoleným dokladom, opýta sa, či pokračovať.</summary>
        private bool m_SediSUbl(PodkladDokladu a_p, Volba a_v)
        {
            // Only a root equal to CreditNote, ignoring case, counts as a return; any other root
            // is treated as Invoice.
            bool l_bVrateno = string.Equals(a_p.p_Koren, "CreditNote", StringComparison.OrdinalIgnoreCase);
            // Nothing is asked when the message kind and the form kind agree, for example
            // CreditNote with DOB or Invoice with FAK.
            if (l_bVrateno == a_v.p_Vratka) return true;

            string l_sSprava = "V správe prišlo " + (l_bVrateno ? "CreditNote (dobropis)" : "Invoice (faktúra)")
                + ", ale otvoriť sa má " + a_v.p_Popis + "." + Environment.NewLine + Environment.NewLine
                + "Naozaj pokračovať?";
            // The second button, cancel, is the default; only button 1 means continue, and if the
            // dialog cannot be shown the import goes on.
            try { return _app.MessageBox(l_sSprava, 2, "Pokračovať", "Zrušiť", "") == 1; }
            catch { return true; }
        }

        /// <summary>Polia hlavičky dokladu.</summary>
        private void m_Hlavicka(SAPbouiCOM.Form a_f, Volba a_v, PodkladDokladu a_p, IList<string> a_lstChyb)
        {
            // m_Pole skips empty values, so a missing due date or supplier number is left blank on
            // the form and is not reported.
            m_Pole(a_f, a_v.p_Hlavicka, "CardCode", a_p.p_CardCode, a_lstChyb);
            m_Pole(a_f, a_v.p_Hlavicka, "NumAtCard", a_p.p_CisloDodavatela, a_lstChyb);
            m_Pole(a_f, a_v.p_Hlavicka, "DocDate", a_p.p_DatumDokladu, a_lstChyb);
            m_Pole(a_f, a_v.p_Hlavicka, "TaxDate", a_p.p_DatumDph, a_lstChyb);
            m_Pole(a_f, a_v.p_Hlavicka, "DocDueDate", a_p.p_Splatnost, a_lstChyb);
            // The document type is always written: "I" when the message has item lines and "S"
            // when it has service lines.
            m_Pole(a_f, a_v.p_Hlavicka, "DocType", a_p.p_Tovarovy ? "I" : "S", a_lstChyb);
        }

        /// <summary>Riadky hlavnej mriežky. Stĺpce sa berú podľa ALIASu v B1 DataBind, nie podľa defaultného UID.</summary>
        private void m_Riadky(SAPbouiCOM.Form a_f, Volba a_v, PodkladDokladu a_p, IList<string> a_lstChyb)
        {
            // m_Mriezka returns the first matrix on the form; without one, no rows are written and
            // a single error is recorded.
            SAPbouiCOM.Matrix l_mtx = m_Mriezka(a_f);
            if (l_mtx == null)
            {
                a_lstChyb.Add("mriežka riadkov");
                return;
            }

            // Maps each alias to the UID of the column bound to it; an empty UID means no such
            // column, which m_Bunka reports only when it has a value to write there.
            Dictionary<string, string> l_dicUid = new Dictionary<string, string>();
            string[] l_arAlias = new string[] { "ItemCode", "AcctCode", "WhsCode", "Quantity", "unitMsr", "Dscription", "FreeTxt", "Price", "VatGroup", "OcrCode" };
            foreach (string l_sAlias in l_arAlias) l_dicUid[l_sAlias] = m_StlpecUid(l_mtx, l_sAlias);

            // For item documents the row description goes into FreeTxt, so that column is made
            // visible first if it is hidden.
            if (a_p.p_Tovarovy) m_ZapniStlpec(l_mtx, l_dicUid["FreeTxt"], a_lstChyb);

            for (int liI = 0; liI < a_p.p_Riadky.Count; liI++)
            {
                RiadokDokladu l_r = a_p.p_Riadky[liI];
                // Matrix rows are 1-based, so list index 0 goes into row 1.
                int l_iRiadok = liI + 1;

                try
                {
                    // A row is added only when the matrix has fewer rows than needed; rows already
                    // present are overwritten.
                    if (l_mtx.RowCount < l_iRiadok) l_mtx.AddRow();
                }
                catch (Exception exAdd)
                {
                    m_Zapamataj("AddRow", exAdd);
                    // When a row cannot be added, that source line is skipped and the failure is
                    // listed once, even if it repeats for many lines.
                    if (!a_lstChyb.Contains("pridanie riadku")) a_lstChyb.Add("pridanie riadku");
                    continue;
                }

                // Item lines fill item, warehouse, quantity, unit and free text; service lines
                // fill account and description; price, VAT group and OcrCode are written for both.
                if (a_p.p_Tovarovy)
                {
                    m_Bunka(l_mtx, l_dicUid, "ItemCode", l_iRiadok, l_r.p_Item, a_lstChyb);
                    m_Bunka(l_mtx, l_dicUid, "WhsCode", l_iRiadok, l_r.p_Sklad, a_lstChyb);
                    m_Bunka(l_mtx, l_dicUid, "Quantity", l_iRiadok, l_r.p_Mnozstvo, a_lstChyb);
                    m_Bunka(l_mtx, l_dicUid, "unitMsr", l_iRiadok, l_r.p_Mj, a_lstChyb);
                    m_Bunka(l_mtx, l_dicUid, "FreeTxt", l_iRiadok, l_r.p_Popis, a_lstChyb);
                }
                else
                {
                    m_Bunka(l_mtx, l_dicUid, "AcctCode", l_iRiadok, l_r.p_Ucet, a_lstChyb);
                    m_Bunka(l_mtx, l_dicUid, "Dscription", l_iRiadok, l_r.p_Popis, a_lstChyb);
                }

                m_Bunka(l_mtx, l_dicUid, "Price", l_iRiadok, l_r.p_Cena, a_lstChyb);
                m_Bunka(l_mtx, l_dicUid, "VatGroup", l_iRiadok, l_r.p_Dph, a_lstChyb);
                m_Bunka(l_mtx, l_dicUid, "OcrCode", l_iRiadok, l_r.p_Stredisko, a_lstChyb);
            }
        }

        /// <summary>Hlavná mriežka dokladu = prvá mriežka na formulári.</summary>
        private static SAPbouiCOM.Matrix m_Mriezka(SAPbouiCOM.Form a_f)
        {
            // Items are scanned in form order and an item that throws is skipped; null is returned
            // when no matrix exists.
            for (int liI = 0; liI < a_f.Items.Count; liI++)
            {
                try
                {
                    SAPbouiCOM.Item l_it = a_f.Items.Item(liI);
                    if (l_it.Type == SAPbouiCOM.BoFormItemTypes.it_MATRIX) return (SAPbouiCOM.Matrix)l_it.Specific;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Schovaný stĺpec sa zobrazí; keď sa to nepodarí, zapíše sa to medzi chyby.
        /// </summary>
        private void m_ZapniStlpec(SAPbouiCOM.Matrix a_mtx, string a_sUid, IList<string> a_lstChyb)
        {
            // No UID means the column is not on the matrix; m_Bunka reports that later, so nothing
            // is recorded here.
            if (a_mtx == null || string.IsNullOrEmpty(a_sUid)) return;
            try
            {
                SAPbouiCOM.Column l_col = a_mtx.Columns.Item(a_sUid);
                // Setting Visible is attempted only when the column is hidden.
                if (l_col.Visible) return;
                l_col.Visible = true;
            }
            catch (Exception ex)
            {
                m_Zapamataj("zapnutie stĺpca", ex);
                m_Chyba(a_lstChyb, "zapnutie stĺpca (nastavenia formulára)");
            }
        }

        /// <summary>
        /// Uid stĺpca podľa toho, na aký alias je VIAZANÝ — nie podľa defaultného uid-u.
        /// Prázdny reťazec, keď taký stĺpec na mriežke nie je.
        /// </summary>
        private static string m_StlpecUid(SAPbouiCOM.Matrix a_mtx, string a_sAlias)
        {
            try
            {
                // Unbound columns are skipped; the first column whose bound alias matches,
                // ignoring case, wins. For example "Quantity" returns whatever UID the quantity
                // column has on this form.
                for (int liS = 0; liS < a_mtx.Columns.Count; liS++)
                {
                    try
                    {
                        SAPbouiCOM.Column l_col = a_mtx.Columns.Item(liS);
                        SAPbouiCOM.DataBind l_bind = l_col.DataBind;
                        if (l_bind == null || !l_bind.DataBound) continue;
                        if (string.Equals(l_bind.Alias, a_sAlias, StringComparison.OrdinalIgnoreCase)) return l_col.UniqueID;
                    }
                    catch { }
                }
            }
            catch { }
            // An empty string marks a missing column in the alias-to-UID dictionaries that m_Bunka
            // reads.
            return "";
        }

        /// <summary>
        /// Otvorí novú kartu OP v režime pridávania a predvyplní ju údajmi dodávateľa zo správy
        /// vrátane fakturačnej adresy.
        /// </summary>
        public string m_SpustiKartuOp(DodavatelZoSpravy a_d, out bool a_bChyba)
        {
            // Same flag rule as in m_Spusti: true until the end shows no failed field.
            a_bChyba = true;
            _sPrvaChyba = "";
            // Returns before any form is opened when there is no supplier data.
            if (a_d == null) return "nie je čo zapísať";
            try
            {
                SAPbouiCOM.Form l_form = _app.OpenForm(SAPbouiCOM.BoFormObjectEnum.fo_BusinessPartner, "", "");
                if (l_form == null) return "Karta OP sa nepodarilo otvoriť.";
                try { l_form.Mode = SAPbouiCOM.BoFormMode.fm_ADD_MODE; }
                catch (Exception exM) { m_Zapamataj("fm_ADD_MODE", exM); return "Karta OP sa otvorila, ale nedá sa prepnúť do režimu pridávania - " + exM.Message; }

                List<string> l_lstChyb = new List<string>();
                // The partner type is written first, before the remaining card fields.
                m_Pole(l_form, "OCRD", "CardType", a_d.p_ZiadanyTyp, l_lstChyb);
                m_Pole(l_form, "OCRD", "CardName", a_d.p_Nazov, l_lstChyb);
                m_Pole(l_form, "OCRD", "LicTradNum", a_d.p_IcDph, l_lstChyb);
                {
                    Nastavenia l_cfg = _kontext.m_Nastavenia();
                    // The ICO and DIC target aliases come from the settings through Dodavatel, so
                    // the OCRD column they are written to depends on configuration.
                    m_Pole(l_form, "OCRD", Dodavatel.m_StlpecIco(l_cfg), a_d.p_Ico, l_lstChyb);
                    m_Pole(l_form, "OCRD", Dodavatel.m_StlpecDic(l_cfg), a_d.p_Dic, l_lstChyb);
                }
                m_Pole(l_form, "OCRD", "GlblLocNum", a_d.p_Gln, l_lstChyb);
                m_Pole(l_form, "OCRD", "Phone1", a_d.p_Telefon, l_lstChyb);
                m_Pole(l_form, "OCRD", "E_Mail", a_d.p_Email, l_lstChyb);
                m_Pole(l_form, "OCRD", "CntctPrsn", a_d.p_Kontakt, l_lstChyb);
                m_Pole(l_form, "OCRD", "HsBnkIBAN", a_d.p_Iban, l_lstChyb);
                // The address is written last because it may switch tabs to reach the address
                // matrix.
                m_AdresaOp(l_form, a_d, l_lstChyb);

                // Writing fields may have left another tab selected, so the first visible tab is
                // selected again before the card is shown.
                m_PrvaZalozka(l_form);
                try { l_form.Select(); } catch { }

                a_bChyba = l_lstChyb.Count > 0;
                if (l_lstChyb.Count == 0) return "karta OP je otvorená a predvyplnená - skontroluj a stlač Pridať";
                // The first exception detail is appended in parentheses only when one was
                // recorded.
                return "karta OP je otvorená, nevyplnilo sa: " + string.Join(", ", l_lstChyb.ToArray())
                    + (_sPrvaChyba.Length > 0 ? "   (" + _sPrvaChyba + ")" : "");
            }
            catch (Exception ex)
            {
                return "Karta OP zlyhala - " + ex.Message;
            }
        }

        /// <summary>
        /// Fakturačnú adresu zapíše do prvého riadku mriežky adries (CRD1); záložku s mriežkou
        /// pritom podľa potreby zobrazí.
        /// </summary>
        private void m_AdresaOp(SAPbouiCOM.Form a_f, DodavatelZoSpravy a_d, IList<string> a_lstChyb)
        {
            // Nothing is written when street, city and postal code are all empty; a country alone
            // does not create an address row.
            if (a_d.p_Ulica.Length == 0 && a_d.p_Mesto.Length == 0 && a_d.p_Psc.Length == 0) return;
            // The address matrix is found by any column bound to CRD1, not by position, and its
            // tab is opened when it is hidden.
            SAPbouiCOM.Item l_it = m_ItemMriezky(a_f, "CRD1");
            if (l_it == null) { m_Chyba(a_lstChyb, "adresa (mriežka adries na formulári nie je)"); return; }
            if (!m_Zobraz(a_f, l_it)) { m_Chyba(a_lstChyb, "adresa (záložka s adresami sa neotvorila)"); return; }

            try
            {
                SAPbouiCOM.Matrix l_mtx = (SAPbouiCOM.Matrix)l_it.Specific;
                Dictionary<string, string> l_dic = new Dictionary<string, string>();
                string[] l_arAl = new string[] { "Address", "AdresType", "Street", "ZipCode", "City", "Country" };
                foreach (string l_sAl in l_arAl) l_dic[l_sAl] = m_StlpecUid(l_mtx, l_sAl);
                // An existing first row is reused; a row is added only when the matrix is empty,
                // and if that fails no address cell is written.
                try { if (l_mtx.RowCount < 1) l_mtx.AddRow(); } catch (Exception exA) { m_Zapamataj("AddRow (adresa)", exA); m_Chyba(a_lstChyb, "adresa (riadok sa nepridal)"); return; }

                m_Bunka(l_mtx, l_dic, "Address", 1, c_sMenoAdresy, a_lstChyb);
                // The billing type "B" is written only when a column is bound to AdresType;
                // otherwise the user is told to check the billing or shipping switch.
                if (l_dic["AdresType"].Length > 0) m_Bunka(l_mtx, l_dic, "AdresType", 1, "B", a_lstChyb);
                else m_Chyba(a_lstChyb, "typ adresy (na mriežke nie je stĺpec - skontroluj prepínač fakturačná/dodacia)");
                m_Bunka(l_mtx, l_dic, "Street", 1, a_d.p_Ulica, a_lstChyb);
                m_Bunka(l_mtx, l_dic, "ZipCode", 1, a_d.p_Psc, a_lstChyb);
                m_Bunka(l_mtx, l_dic, "City", 1, a_d.p_Mesto, a_lstChyb);
                m_Bunka(l_mtx, l_dic, "Country", 1, a_d.p_Krajina, a_lstChyb);
            }
            catch (Exception ex)
            {
                m_Zapamataj("adresa", ex);
                m_Chyba(a_lstChyb, "adresa");
            }
        }

        /// <summary>Mriežka formulára, ktorej niektorý stĺpec je viazaný na danú tabuľku.</summary>
        private static SAPbouiCOM.Item m_ItemMriezky(SAPbouiCOM.Form a_f, string a_sTab)
        {
            // Returns the first matrix that has at least one column bound to the given table;
            // columns or items that throw are skipped.
            int liPocet = a_f.Items.Count;
            for (int liI = 0; liI < liPocet; liI++)
            {
                try
                {
                    SAPbouiCOM.Item l_it = a_f.Items.Item(liI);
                    if (l_it.Type != SAPbouiCOM.BoFormItemTypes.it_MATRIX) continue;
                    SAPbouiCOM.Matrix l_mtx = (SAPbouiCOM.Matrix)l_it.Specific;
                    int liS;
                    for (liS = 0; liS < l_mtx.Columns.Count; liS++)
                    {
                        try
                        {
                            SAPbouiCOM.DataBind l_bind = l_mtx.Columns.Item(liS).DataBind;
                            if (l_bind == null || !l_bind.DataBound) continue;
                            if (string.Equals(l_bind.TableName, a_sTab, StringComparison.OrdinalIgnoreCase)) return l_it;
                        }
                        catch { }
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Pole môže byť na záložke, ktorá práve nie je zobrazená. Postupne sa klikne na
        /// viditeľné záložky, kým pole nie je vidno.
        /// </summary>
        private bool m_Zobraz(SAPbouiCOM.Form a_f, SAPbouiCOM.Item a_it)
        {
            // An item that is already visible needs no tab switch; if its visibility cannot be
            // read, the item is treated as unreachable.
            try { if (a_it.Visible) return true; } catch { return false; }
            int liPocet = a_f.Items.Count;
            // Each visible folder is clicked in form order and the target is checked after each
            // click; a failed click is recorded and the next folder is tried.
            for (int liI = 0; liI < liPocet; liI++)
            {
                try
                {
                    SAPbouiCOM.Item l_it = a_f.Items.Item(liI);
                    if (l_it.Type != SAPbouiCOM.BoFormItemTypes.it_FOLDER) continue;
                    if (!l_it.Visible) continue;
                    ((SAPbouiCOM.Folder)l_it.Specific).Select();
                    if (a_it.Visible) return true;
                }
                catch (Exception exF) { m_Zapamataj("prepnutie záložky", exF); }
            }
            // If no folder made the item visible, the last clicked folder stays selected and the
            // final visibility check decides the result.
            try { return a_it.Visible; } catch { return false; }
        }

        /// <summary>
        /// Po zápise sa vyberie prvá viditeľná záložka formulára.
        /// </summary>
        private static void m_PrvaZalozka(SAPbouiCOM.Form a_f)
        {
            // Selects only one folder: a folder that throws is skipped, and the loop stops after
            // the first successful selection.
            int liPocet = a_f.Items.Count;
            for (int liI = 0; liI < liPocet; liI++)
            {
                try
                {
                    SAPbouiCOM.Item l_it = a_f.Items.Item(liI);
                    if (l_it.Type != SAPbouiCOM.BoFormItemTypes.it_FOLDER) continue;
                    if (!l_it.Visible) continue;
                    ((SAPbouiCOM.Folder)l_it.Specific).Select();
                }
                catch { continue; }
                break;
            }
        }

        /// <summary>
        /// Editovacie pole alebo combo hlavičky podľa názvu SQL tabuľky a aliasu v B1 DataBind
        /// (TableName „OPOR“, Alias „CardCode“). Vráti prvé vyhovujúce pole v poradí.
        /// </summary>
        private static SAPbouiCOM.Item m_NajdiItem(SAPbouiCOM.Form a_f, string a_sTab, string a_sAlias)
        {
            // Only edit fields and combo boxes are considered; other item types keep a null
            // binding and are skipped.
            int liPocet = a_f.Items.Count;
            for (int liI = 0; liI < liPocet; liI++)
            {
                try
                {
                    SAPbouiCOM.Item l_it = a_f.Items.Item(liI);
                    SAPbouiCOM.DataBind l_bind = null;
                    if (l_it.Type == SAPbouiCOM.BoFormItemTypes.it_EDIT) l_bind = ((SAPbouiCOM.EditText)l_it.Specific).DataBind;
                    else if (l_it.Type == SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX) l_bind = ((SAPbouiCOM.ComboBox)l_it.Specific).DataBind;
                    if (l_bind == null || !l_bind.DataBound) continue;
                    if (!string.Equals(l_bind.Alias, a_sAlias, StringComparison.OrdinalIgnoreCase)) continue;
                    // The table is compared only when both names are non-empty, so an empty a_sTab
                    // or an item bound without a table name matches on the alias alone.
                    if (a_sTab.Length > 0 && l_bind.TableName.Length > 0 && !string.Equals(l_bind.TableName, a_sTab, StringComparison.OrdinalIgnoreCase)) continue;
                    return l_it;
                }
                catch { continue; }
            }
            return null;
        }

        private void m_Pole(SAPbouiCOM.Form a_f, string a_sTab, string a_sAlias, string a_sHodnota, IList<string> a_lstChyb)
        {
            // A null or blank value is skipped silently and is not counted as an error.
            string l_s = (a_sHodnota ?? "").Trim();
            if (l_s.Length == 0) return;
            try
            {
                SAPbouiCOM.Item l_it = m_NajdiItem(a_f, a_sTab, a_sAlias);
                // Missing fields and hidden tabs are listed with a reason suffix, so the user sees
                // why the field stayed empty.
                if (l_it == null) { m_Chyba(a_lstChyb, a_sAlias + " (pole na formulári nie je)"); return; }
                if (!m_Zobraz(a_f, l_it)) { m_Chyba(a_lstChyb, a_sAlias + " (je na záložke, ktorá sa neotvorila)"); return; }
                m_Zapis(l_it.Specific, l_s);
                // klik + Tab opustí pole rovnako ako pri ručnom zadaní
                try { ((SAPbouiCOM.IItem)l_it).Click(SAPbouiCOM.BoCellClickType.ct_Regular); _app.SendKeys("\t"); }
                catch (Exception exT) { m_Zapamataj(a_sAlias + " (Tab)", exT); }
            }
            catch (Exception ex)
            {
                m_Zapamataj(a_sAlias, ex);
                m_Chyba(a_lstChyb, a_sAlias);
            }
        }

        /// <summary>Bunka riadku mriežky. Uid sa dohľadá cez aliasy z m_StlpecUid.</summary>
        private void m_Bunka(SAPbouiCOM.Matrix a_mtx, IDictionary<string, string> a_dicUid, string a_sAlias, int a_iRiadok, string a_sHodnota, IList<string> a_lstChyb)
        {
            // Values are trimmed and blank ones skipped, as in m_Pole.
            string l_s = (a_sHodnota ?? "").Trim();
            if (l_s.Length == 0) return;
            string l_sUid;
            // A missing alias or an empty UID is listed as a missing column without touching the
            // matrix.
            if (!a_dicUid.TryGetValue(a_sAlias, out l_sUid) || l_sUid.Length == 0) { m_Chyba(a_lstChyb, a_sAlias + " (stĺpec na mriežke nie je)"); return; }
            // The cell is addressed by column UID and 1-based row number, the same row number
            // m_Riadky and m_AdresaOp pass in.
            try { m_Zapis(a_mtx.Columns.Item(l_sUid).Cells.Item(a_iRiadok).Specific, l_s); }
            catch (Exception ex)
            {
                m_Zapamataj(a_sAlias, ex);
                m_Chyba(a_lstChyb, a_sAlias);
            }
        }

        /// <summary>
        /// Zapíše hodnotu do poľa formulára: combo sa vyberá podľa hodnoty,
        /// ostatné polia sa berú ako editovacie a nastaví sa im Value.
        /// </summary>
        private static void m_Zapis(object a_spec, string a_sHodnota)
        {
            // A combo box is set by selecting the entry whose value matches; any other object is
            // cast to EditText, and a failed cast throws to the calling m_Pole or m_Bunka, which
            // records it.
            SAPbouiCOM.ComboBox l_cmb = a_spec as SAPbouiCOM.ComboBox;
            if (l_cmb != null)
            {
                l_cmb.Select(a_sHodnota, SAPbouiCOM.BoSearchKey.psk_ByValue);
                return;
            }
            ((SAPbouiCOM.EditText)a_spec).Value = a_sHodnota;
        }

        /// <summary>
        /// Uloží XML vyplneného formulára (GetAsXML) do dočasného priečinka a vráti cestu k súboru;
        /// pri chybe vráti prázdny reťazec.
        /// </summary>
        private static string m_OdlozXml(SAPbouiCOM.Form a_f, Volba a_v)
        {
            try
            {
                // The XML is read after all writes, so it shows the filled form; an empty result
                // saves no file.
                string l_sXml = a_f.GetAsXML();
                if (string.IsNullOrEmpty(l_sXml)) return "";
                // The name depends only on the header table, so each run for the same document
                // type overwrites the previous file, for example one ending in _OPCH.xml.
                string l_sCesta = Path.Combine(Path.GetTempPath(), "dFeFaktura_form_" + a_v.p_Hlavicka + ".xml");
                File.WriteAllText(l_sCesta, l_sXml, Encoding.UTF8);
                return l_sCesta;
            }
            catch { return ""; }
        }

        private void m_Zapamataj(string a_sKde, Exception a_ex)
        {
            // Only the first exception of a run is kept; later ones, and a null exception, are
            // ignored.
            if (_sPrvaChyba.Length > 0 || a_ex == null) return;
            _sPrvaChyba = a_sKde + " - " + a_ex.Message;
        }

        private static void m_Chyba(IList<string> a_lstChyb, string a_sText)
        {
            // Duplicates are dropped, so a Price failure on ten rows appears once in the status
            // message.
            if (!a_lstChyb.Contains(a_sText)) a_lstChyb.Add(a_sText);
        }
    }
}
