/*
 * Shows e-invoice messages in one SAP Business One form with three grids: message documents at the
 * top, the processing runs of the selected document in the middle, and its attachments at the
 * bottom. The filter controls are read again on each refresh by m_Zadanie into a PrehladSprav
 * query object, and that object's SQL fills the grids through UiBrowse. Choosing a document row
 * leads through m_VyberDokladu into m_Detail, which fills the two lower grids and marks which
 * files exist on disk. Item, context-menu and menu events are routed to m_Udalost,
 * m_UdalostPraveTlacidlo and m_UdalostMenu, which open previews, raw XML, folders, logs,
 * attachments or SAP documents. m_Postav must create the form first, because the public refresh
 * methods return early while _form is null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

using Sap = SAPbouiCOM;

using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Prehľad odoslaných a prijatých správ. Tri mriežky v jednom okne: doklady, behy vybraného
    /// dokladu, prílohy vybraného dokladu. Z behu ide otvoriť náhľad (HTML), surové XML, adresár na disku
    /// alebo logy; z prílohy samotná príloha.
    /// </summary>
    public partial class FormPrehlad
    {
        /// <summary>
        /// Serves as both the UniqueID and the FormType of the form. m_Udalost and m_UdalostCfl
        /// compare FormTypeEx against it to ignore events from other windows, and m_DoFiltra adds
        /// it to the application's event filter.
        /// </summary>
        private const string c_sTyp            = "CALLAZA_PREHL";
        /// <summary>
        /// This caption is the key for three things: the link arrow in the document grid, the
        /// column UID that m_Udalost matches on a link press, and the document number read in
        /// m_Logy. It must equal the column name produced by the document SQL.
        /// </summary>
        private const string c_sStlpecDoklad   = "Číslo dokladu";   // nadpis, podľa ktorého sa pri klikaní overuje odkaz
        private readonly Sap.Application _app;
        private readonly EfakturaKontext _kontext;

        private Sap.Form   _form;
        private UiBrowse   _bDoklady;
        private UiBrowse   _bBehy;
        private UiBrowse   _bPrilohy;
        private bool       _bOdoberam;
        /// <summary>
        /// Incremented in m_ItemEvent for each event whose FormTypeEx is this form's type, and
        /// shown in the status bar after a refresh. It lets a user see whether events reach the
        /// form at all.
        /// </summary>
        private int        _iUdalosti;             // koľko udalostí prišlo do nášho okna
        /// <summary>
        /// m_Rozlozenie treats this height as the baseline. Any extra or missing height is split
        /// among the three grids, and the controls below them are shifted to match.
        /// </summary>
        private const int  c_iVyskaZaklad = 720;   // výška okna, pre ktorú je navrhnutý povodný rozmer mriežok

        /// <summary>
        /// These five menu UIDs are added for the run grid in m_UdalostPraveTlacidlo, removed again
        /// by m_UpracMenu and dispatched in m_UdalostMenu. They must stay unique inside the SAP
        /// client's menu collection.
        /// </summary>
        private const string c_sMenuNVI = "CALLAZA_P_NVI";   // náhľad vygenerovaného dokladu
        private const string c_sMenuNVO = "CALLAZA_P_NVO";   // náhľad upraveného dokladu
        private const string c_sMenuXVI = "CALLAZA_P_XVI";   // XML tak, ako je - vygenerované
        private const string c_sMenuXVO = "CALLAZA_P_XVO";   // XML tak, ako je - upravené
        private const string c_sMenuLOG = "CALLAZA_P_LOG";   // logy k tejto správe
        /// <summary>
        /// Works together with _sHladaneNaposledy. Searching the same text again resumes at this
        /// row, and a new text resets it to 0.
        /// </summary>
        private int    _iHladajOd;             // od ktorého riadka nabudúce hľadať
        /// <summary>
        /// Set to true before the directories are looked up. A failed lookup is therefore not
        /// retried while this form object lives.
        /// </summary>
        private bool   _bDiryZistene;          // adresáre sme zisťovali
        /// <summary>
        /// Status text of the event filter setup, shown in the status bar by m_Aktualizuj.
        /// m_DoFiltra replaces it, and m_VyberPartnera appends CFL errors to it.
        /// </summary>
        private string _sFilter     = "neskúmané";
        /// <summary>
        /// Filled after each document grid fill by m_Aktualizuj. While it is empty, m_Udalost does
        /// not intercept link presses in the document grid.
        /// </summary>
        private string _sUidDoklad  = "";      // UID stĺpca s číslom dokladu - podľa neho sa klika
        private string _sHladaneNaposledy = "";// naposledy hľadaný text

        /// <summary>
        /// These four directories are filled lazily by m_ZistiAdresare. An empty string means the
        /// directory is unknown, and the disk lookups skip empty entries.
        /// </summary>
        private string _sDirVstup   = "";   // kadiaľ reálne chodia vstupné správy
        private string _sDirVystup  = "";   // kam sa zapisuje odoslané
        private string _sDirPrijate = "";   // adresár pre prijaté spracované správy (ak je)
        private string _sDirPrilohy = "";   // adresár príloh z Peppol dokumentu (ak je)

        public FormPrehlad(Sap.Application a_app, EfakturaKontext a_kontext)
        {
            // Both arguments are required. The application object creates every SAP object used
            // here, and the context supplies the connection, SQL source, company database and
            // paths.
            if (a_app == null)      { throw new ArgumentNullException("a_app"); }
            if (a_kontext == null)  { throw new ArgumentNullException("a_kontext"); }

            _app      = a_app;
            _kontext  = a_kontext;

            p_VlastneUdalosti  = true;
            p_VlastnikKontextu = false;

            // The default range runs from the first day of the current month to today. For
            // example, on the 17th of a month, the 1st through the 17th are shown.
            p_Do        = DateTime.Today;
            p_Od        = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            p_PodlaDokladu = false;
            // "*" is the value of the "all" entry in the direction, type and status combos.
            // Keeping it as the default makes the initial selection match a real combo item.
            p_Smer      = "*";
            p_ObjTyp    = "*";
            p_Stav      = "*";
            // Zero means no document number filter. The number box is then left empty, and
            // m_Zadanie parses empty text back to 0.
            p_DocNum    = 0;
            p_Partner   = "";
        }

        public DateTime p_Od       { get; set; }
        public DateTime p_Do       { get; set; }
        public bool     p_PodlaDokladu { get; set; }
        public string   p_Smer     { get; set; }
        public string   p_ObjTyp   { get; set; }
        public string   p_Stav     { get; set; }
        public int      p_DocNum   { get; set; }
        public string   p_Partner  { get; set; }
        public bool     p_VlastneUdalosti  { get; set; }
        public bool     p_VlastnikKontextu { get; set; }

        // ------------------------------------------------------------------ hodnoty filtra z formulára

        public void m_NastavFiltre()
        {
            // Pushes the public filter properties into the existing controls and then reloads the
            // grids. Before m_Postav has built the form, this method does nothing, so the
            // properties act only as starting values for the controls.
            if (_form == null) { return; }

            try
            {
                _form.Freeze(true);

                // Dates are written into the user data sources UOD and UDO as yyyyMMdd. m_DatumZ
                // tries that same format first when reading them back.
                m_DajDatum("UOD", p_Od);
                m_DajDatum("UDO", p_Do);
                // The boolean maps to the combo values "D" (document date) and "K" (communication
                // date). m_DajCombo ignores values that are not in a combo, so an unknown value
                // leaves the previous selection in place.
                m_DajCombo("CPODLA", p_PodlaDokladu ? "D" : "K");
                m_DajCombo("CSMER", p_Smer);
                m_DajCombo("CTYP", p_ObjTyp);
                m_DajCombo("CSTAV", p_Stav);
                // A number of zero or less clears the box. The invariant culture keeps digit
                // grouping and culture symbols out of the text.
                m_DajText("ECIS", p_DocNum > 0 ? p_DocNum.ToString(CultureInfo.InvariantCulture) : "");

                try
                {
                    // The partner goes into the UOP data source rather than into the edit box. EOP
                    // is bound to UOP, so the box displays it; null becomes an empty string.
                    _form.DataSources.UserDataSources.Item("UOP").ValueEx = p_Partner ?? "";
                }
                catch { }
            }
            catch { }
            finally
            {
                // Unfreezing sits in finally and in its own try. A failure while setting controls
                // cannot leave the form frozen.
                try { _form.Freeze(false); } catch { }
            }

            // The refresh runs after the finally block. Even when some control could not be set,
            // the grids are reloaded from whatever the controls now hold.
            m_Aktualizuj();
        }

        // ------------------------------------------------------------------ okno

        private void m_Postav()
        {
            // Creates a sizable form and adds its controls. The coordinates below assume a
            // 1240-wide client area and the c_iVyskaZaklad height, which are the same values
            // m_Rozlozenie uses as its baseline.
            Sap.FormCreationParams l_tpd = (Sap.FormCreationParams) _app.CreateObject(Sap.BoCreatableObjectType.cot_FormCreationParams);
            l_tpd.UniqueID   = c_sTyp;
            l_tpd.FormType   = c_sTyp;
            l_tpd.BorderStyle = Sap.BoFormBorderStyle.fbs_Sizable;

            _form = _app.Forms.AddEx(l_tpd);
            _form.Title  = "eFAKTURA - prehľad správ";
            _form.Left   = 40;
            _form.Top    = 30;
            _form.ClientWidth  = 1240;
            _form.ClientHeight = c_iVyskaZaklad;
            // The form is left with Visible set to false; this method does not show it.
            _form.Visible      = false;

            // The filter row is built first. It creates the UOD, UDO and UOP data sources and the
            // EOP box that m_VyberPartnera attaches its choose-from-list to.
            m_Filtre();
            m_TlacidlaNahladov();

            _bDoklady = new UiBrowse(_form, "GDOK");
            // Column widths and hidden columns are put into the UiBrowse object before m_Vytvor is
            // called. The rectangle 6, 86, 1226, 210 is the baseline that m_Rozlozenie scales
            // from.
            m_SirkyDoklady();
            _bDoklady.m_Vytvor(6, 86, 1226, 210);

            m_Text("LBL2", 10, 302, 290, "Behy vybraného dokladu — bez dátumového filtra");
            m_Text("LSTAV", 306, 302, 30, "Stav");
            // The status combo sits next to the run grid label, not in the filter row. When it
            // changes, m_Udalost reloads only the runs of the selected document, and its codes
            // match the keys of m_FarbyStavov.
            m_Combo("CSTAV", 338, 300, 150, new string[,]
            {
                { "*", "všetky stavy" },
                { "N", "nové" },
                { "V", "validované" },
                { "S", "odoslané" },
                { "E", "chyba" },
            }, p_Stav);

            _bBehy = new UiBrowse(_form, "GBEH");
            m_SirkyBehy();
            // The baseline run grid starts at 318 with a height of 190. m_Rozlozenie moves it down
            // by however much the document grid grows.
            _bBehy.m_Vytvor(6, 318, 1226, 190);

            m_Text("LBL3", 10, 546, 270, "Prílohy vybraného dokladu — dvojklik otvorí");

            _bPrilohy = new UiBrowse(_form, "GPRI");
            m_SirkyPrilohy();
            // The baseline attachment grid starts at 562 with a height of 100.
            _bPrilohy.m_Vytvor(6, 562, 1226, 100);
        }

        // Mriežky a súvisiace veci sa dopočítajú podľa veľkosti okna.
        private void m_Rozlozenie()
        {
            // Resizes the grids to the current client area. Extra height above the baseline goes
            // half to the documents, three tenths to the runs and the rest to the attachments.
            // Example: a height of 820 gives an extra 100, split as 50, 30 and 20. The grid
            // heights become 260, 220 and 120, the run block moves down by 50, and the attachment
            // block moves down by 80.
            if (_form == null) { return; }
            try
            {
                _form.Freeze(true);

                int l_iSirkaOkna  = _form.ClientWidth;
                int l_iVyskaOkna  = _form.ClientHeight;
                // Grid width follows the window but never drops below 400. A 1240-wide window
                // gives 1226, the same width the grids were built with.
                int l_iSirkaMriezky = Math.Max(400, l_iSirkaOkna - 14);

                m_Polozka("GDOK", 6, -1, l_iSirkaMriezky, -1);
                m_Polozka("GBEH", 6, -1, l_iSirkaMriezky, -1);
                m_Polozka("GPRI", 6, -1, l_iSirkaMriezky, -1);

                // The refresh button and the count label are anchored to the right edge. At a
                // width of 1240 they land at 990 and 1088, the positions used when the form was
                // built.
                m_Polozka("BAKT", l_iSirkaOkna - 250, -1, -1, -1);
                m_Polozka("LVYS", l_iSirkaOkna - 152, -1, -1, -1);

                int l_iNadVyska = l_iVyskaOkna - c_iVyskaZaklad;   // výška mriežok nad povodnou
                int l_iDok = l_iNadVyska / 2;
                // Integer division truncates toward zero. Shrinking by 100 gives -50 for the
                // documents and -30 for the runs, and the attachments take the remaining -20, so
                // the three parts still add up to the full change.
                int l_iBeh = (l_iNadVyska * 3) / 10;
                int l_iPri = l_iNadVyska - l_iDok - l_iBeh;

                // The minimum heights keep each grid usable. Example: a height of 400 gives an
                // extra of -320, so the raw heights would be 50, 94 and 36. After clamping they
                // become 60, 94 and 40.
                int l_iHlavna = Math.Max(60, 210 + l_iDok);
                int l_iStred  = Math.Max(60, 190 + l_iBeh);
                int l_iDolna  = Math.Max(40, 100 + l_iPri);

                // The offsets come from the clamped heights, not the raw shares, so controls
                // follow the grid edges where they actually are. In the 400 example the run block
                // moves by -150 and the attachment block by -246.
                int l_iPosunStred = (l_iHlavna - 210);
                int l_iPosunDolna = (l_iPosunStred + (l_iStred - 190));

                // Only the top and height change in this pass; the left edge and width were set
                // above. Each call passes -1 for the values it keeps.
                m_Polozka("GDOK", -1, 86, -1, l_iHlavna);

                m_Polozka("LBL2", -1, 302 + l_iPosunStred, -1, -1);
                m_Polozka("LSTAV", -1, 302 + l_iPosunStred, -1, -1);
                m_Polozka("CSTAV", -1, 300 + l_iPosunStred, -1, -1);
                m_Polozka("GBEH", -1, 318 + l_iPosunStred, -1, l_iStred);

                // The hint label and the attachments caption move with the attachment grid, using
                // the sum of both growth offsets.
                m_Polozka("LNAH", -1, 519 + l_iPosunDolna, -1, -1);
                m_Polozka("LBL3", -1, 546 + l_iPosunDolna, -1, -1);
                m_Polozka("GPRI", -1, 562 + l_iPosunDolna, -1, l_iDolna);
            }
            catch { }
            finally
            {
                try { _form.Freeze(false); } catch { }
            }
        }

        private void m_Polozka(string a_sUid, int a_iL, int a_iT, int a_iW, int a_iH)
        {
            // Any negative argument leaves that coordinate unchanged, which is why callers pass -1
            // for values they keep. A missing item UID is swallowed, so layout continues with the
            // other items.
            try
            {
                Sap.Item l_it = _form.Items.Item(a_sUid);
                if (a_iL >= 0) { l_it.Left   = a_iL; }
                if (a_iT >= 0) { l_it.Top    = a_iT; }
                if (a_iW >= 0) { l_it.Width  = a_iW; }
                if (a_iH >= 0) { l_it.Height = a_iH; }
            }
            catch { }
        }

        private void m_Filtre()
        {
            // The first row of controls is placed at y 8 to 10 and holds the date range, the date
            // basis, the direction, the type, the document number, the partner and the refresh
            // button. The second row at y 36 holds the version labels and the search box.
            m_Text("LOD", 10, 10, 30, "Od");
            m_Datum("EOD", "UOD", 38, 8, 80, p_Od);

            m_Text("LDO", 128, 10, 30, "Do");
            m_Datum("EDO", "UDO", 152, 8, 80, p_Do);

            // "K" filters by communication date and "D" by document date. m_Zadanie turns "D" into
            // PodlaDokladu = true.
            m_Combo("CPODLA", 242, 8, 170, new string[,]
            {
                { "K", "podľa dátumu komunikácie" },
                { "D", "podľa dátumu dokladu" },
            }, p_PodlaDokladu ? "D" : "K");

            m_Combo("CSMER", 422, 8, 120, new string[,]
            {
                { "*", "všetky" },
                { "O", "odoslanie" },
                { "I", "príjem" },
            }, p_Smer);

            // The selected value is passed unchanged as p_ObjTyp. "*" means all types, and "-" is
            // the entry for received messages.
            m_Combo("CTYP", 552, 8, 160, new string[,]
            {
                { "*",   "všetky typy" },
                { "13",  "Faktúra" },
                { "14",  "Dobropis" },
                { "165", "Opravná faktúra" },
                { "166", "Storno opravnej faktúry" },
                { "203", "Zálohová faktúra" },
                { "18",  "Došlá faktúra" },
                { "19",  "Došlý dobropis" },
                { "20",  "Príjemka" },
                { "21",  "Vrátená príjemka" },
                { "-",   "(prijaté správy)" },
            }, p_ObjTyp);

            m_Text("LCIS", 730, 10, 50, "Doklad");
            // ECIS is a plain edit without a data source. It is read through EditText.Value by
            // m_Hodnota and written by m_DajText.
            m_Edit("ECIS", 778, 8, 80, p_DocNum > 0 ? p_DocNum.ToString(CultureInfo.InvariantCulture) : "");

            m_Text("LOP", 868, 10, 20, "OP");
            // EOP is bound to UOP. The choose-from-list handler and m_NastavFiltre can then set
            // the partner through the data source. m_VyberPartnera must follow, because it looks
            // up EOP by UID.
            m_EditViazany("EOP", "UOP", 890, 8, 90, p_Partner ?? "");
            m_VyberPartnera();

            // The refresh button is created inline rather than through m_Tlacidlo, so its caption
            // does not go through Texty.m_T. Presses on BAKT are handled in m_Udalost.
            Sap.Item l_itAkt = _form.Items.Add("BAKT", Sap.BoFormItemTypes.it_BUTTON);
            l_itAkt.Left   = 990;
            l_itAkt.Top    = 6;
            l_itAkt.Width  = 90;
            l_itAkt.Height = 19;
            ((Sap.Button) l_itAkt.Specific).Caption = "Aktualizuj";

            // LVYS starts empty and receives the document count after each refresh.
            m_Text("LVYS", 1088, 10, 150, "");

            // The two labels show the assembly versions of the query library and of this UI, or
            // "?" when the version cannot be read.
            m_Text("VER1", 10, 36, 220, "jalmeDex    " + m_Verzia(typeof(PrehladSprav)));
            m_Text("VER2", 240, 36, 220, "mineRel  " + m_Verzia(typeof(FormPrehlad)));

            m_Text("LHLA", 480, 38, 50, "Hľadaj");
            m_Edit("EHLA", 528, 36, 200, "");
            // The search text in EHLA is read by m_Hladaj when BHLA is pressed.
            m_Tlacidlo("BHLA", 736, 34, 90, "Hľadaj");
        }

        // Výber obchodného partnera do filtra cez CFL.
        private void m_VyberPartnera()
        {
            // Attaches a business partner choose-from-list to the partner box. Object type "2" is
            // the same type the partner column link opens, and the chosen row's CardCode is the
            // field copied into the filter.
            try
            {
                Sap.ChooseFromListCreationParams l_cfl = (Sap.ChooseFromListCreationParams)
                    _app.CreateObject(Sap.BoCreatableObjectType.cot_ChooseFromListCreationParams);
                l_cfl.UniqueID      = "CFLOP";
                l_cfl.ObjectType    = "2";
                l_cfl.MultiSelection = false;
                _form.ChooseFromLists.Add(l_cfl).SetConditions(null);

                Sap.EditText l_et = (Sap.EditText) _form.Items.Item("EOP").Specific;
                l_et.ChooseFromListUID   = "CFLOP";
                l_et.ChooseFromListAlias = "CardCode";
            }
            catch (Exception l_ex)   // nevypadni - bez tohto je prehľad aj tak použiteľný
            {
                // The form stays usable without the choose-from-list. The error is appended to
                // _sFilter, so it shows in the status bar after the next refresh.
                _sFilter += "   CFL: " + l_ex.Message;
            }
        }

        // Nápoveda nad mriežkou príloh.
        private void m_TlacidlaNahladov()
        {
            // The hint is placed just above the attachments caption, and m_Rozlozenie moves it
            // down together with the attachment grid.
            m_Text("LNAH", 10, 519, 900, "Dvojklik na riadok behu: náhľad XML, surové XML, adresár na disku alebo logy k správe.");
        }

        // ------------------------------------------------------------------ dáta

        public void m_Aktualizuj()
        {
            // Reloads the document grid from the current filter controls, styles it and opens the
            // first document. The whole method runs frozen. An early return or an exception still
            // reaches the finally block that unfreezes the form.
            if (_form == null) { return; }

            _form.Freeze(true);
            try
            {
                PrehladSprav l_dp = m_Zadanie();

                // m_Napln returns an empty string on success and an error text otherwise. On
                // error, the count label and the details are left as they were.
                string l_sChyba = _bDoklady.m_Napln(l_dp.m_SqlDoklady());
                if (l_sChyba.Length > 0)
                {
                    m_Stav("prehľad zlyhal - " + l_sChyba, true);
                    return;
                }

                m_Caption("LVYS", "dokladov: " + _bDoklady.p_PocetRiadkov.ToString());

                // Status colours are applied after the fill, because the fill rebuilds the rows.
                // They are applied again after sorting in m_Udalost.
                _bDoklady.m_ZafarbiPismo("Posledný stav", m_FarbyStavov());
                // "2" opens a business partner from the Partner column. The document column link
                // is registered as type "13", but m_Udalost intercepts that press and opens each
                // row by its own ObjTyp instead.
                _bDoklady.m_Odkaz("Partner", "2");   // otvorí obchodného partnera
                _bDoklady.m_Odkaz(c_sStlpecDoklad, "13");
                // The column UID is read back after linking. m_Udalost compares link presses
                // against a UID, not against a caption.
                _sUidDoklad = _bDoklady.m_UidStlpca(c_sStlpecDoklad);   // naspäť kvôli klikaniu

                // Details are loaded only when the first row could actually be selected. Otherwise
                // an empty key list clears the runs and attachments, so they do not show a
                // previous document.
                if (_bDoklady.p_PocetRiadkov > 0 && _bDoklady.m_VyberRiadok(0))
                {
                    m_VyberDokladu(-1);
                }
                else
                {
                    m_Detail(new List<PrehladKluc>());   // nič nevybraté - detail sa vyprázdni
                }

                // The status line shows the number of documents, the number of events received and
                // the state of the event filter. This makes a missing event subscription visible.
                m_Stav("dokladov " + _bDoklady.p_PocetRiadkov.ToString()
                    + "   |   udalosti " + _iUdalosti.ToString() + ", " + _sFilter, false);
            }
            catch (Exception l_ex)
            {
                m_Stav("prehľad spadol - " + l_ex.Message, true);
            }
            finally
            {
                _form.Freeze(false);
            }
        }

        // Behy a prílohy vybraného dokladu.
        private void m_Detail(IList<PrehladKluc> a_lstKluce)
        {
            // Fills the runs and attachments for the given document keys. Both grids get SQL from
            // one query object, so they share the current filter values, including the status
            // combo. An empty key list produces empty grids.
            PrehladSprav l_dp = m_Zadanie();
            _bBehy.m_Napln(l_dp.m_SqlBehy(a_lstKluce));
            _bPrilohy.m_Napln(l_dp.m_SqlPrilohy(a_lstKluce));

            // The disk check uses the message file name of the selected document row, so a
            // document row must be selected before this runs. m_VyberDokladu selects it first.
            m_OznacNaDisku();

            // Colouring comes after the disk marks and after the fill. The fill would discard
            // colours applied earlier.
            _bBehy.m_ZafarbiPismo("StavKod", m_FarbyStavov());

            if (_bBehy.p_PocetRiadkov > 0)
            {
                // The first run is selected so that context menu actions and previews have a run
                // to work on without an extra click.
                _bBehy.m_VyberRiadok(0);
            }
        }

        // Farby písma podľa kódu stavu.
        private static IDictionary<string, int> m_FarbyStavov()
        {
            // A new dictionary is built on each call. The keys are the run status codes from the
            // status combo: N, V, S and E. The values are the integer colours handed to UiBrowse
            // for the font.
            return new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "S", 32768 },      // odoslané - zelená
                { "E", 192 },        // chyba - červená
                { "V", 12582912 },
                { "N", 24752 },
            };
        }

        private PrehladSprav m_Zadanie()
        {
            // A document number that cannot be parsed leaves l_i at 0, which means no number
            // filter.
            int l_i;
            int.TryParse(m_Hodnota("ECIS"), out l_i);

            // Reads the live controls each time rather than the public properties. The properties
            // serve only as fallback dates when a date data source cannot be read or parsed.
            return new PrehladSprav(_kontext.m_SqlSource(), _kontext.p_CompanyDb, _kontext.p_Platform)
            {
                p_Od         = m_DatumZ("UOD", p_Od),
                p_Do         = m_DatumZ("UDO", p_Do),
                p_PodlaDokladu = (m_HodnotaCombo("CPODLA") == "D"),
                p_Smer       = m_HodnotaCombo("CSMER"),
                p_ObjTyp     = m_HodnotaCombo("CTYP"),
                p_Stav       = m_HodnotaCombo("CSTAV"),
                p_Partner    = m_Hodnota("EOP"),
                p_DocNum     = l_i,
            };
        }

        // ------------------------------------------------------------------ udalosti

        // Udalosti okna prehľadu; false znamená, že sa udalosť ďalej nespracuje.
        public bool m_Udalost(ref Sap.ItemEvent a_ev)
        {
            // Events of other forms pass through untouched with true. Returning false for this
            // form stops the client from handling the event further.
            if (a_ev.FormTypeEx != c_sTyp)   // nie je to naše okno - nech si to rieši niekto iný
            {
                return true;
            }

            // Klik na odkaz čísla dokladu sa zachytí ešte pred akciou a doklad sa otvorí podľa ObjTyp/DocEntry.
            if (a_ev.BeforeAction
                && a_ev.EventType == Sap.BoEventTypes.et_MATRIX_LINK_PRESSED
                && a_ev.ItemUID == "GDOK"
                && _sUidDoklad.Length > 0 && a_ev.ColUID == _sUidDoklad)
            {
                // The grid row is turned into a data row with m_RiadokDat before the document is
                // opened. Returning false cancels the grid's own link handling, which would use
                // the registered type "13".
                m_OtvorDoklad(_bDoklady.m_RiadokDat(a_ev.Row));
                return false;
            }

            // Apart from the link press above, before-action events are allowed, and all work
            // below happens after the action.
            if (a_ev.BeforeAction)
            {
                return true;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_FORM_UNLOAD
                || a_ev.EventType == Sap.BoEventTypes.et_FORM_CLOSE)
            {
                // On close or unload, m_Odpoj is called and the event is allowed to continue.
                m_Odpoj();
                return true;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_FORM_RESIZE)
            {
                m_Rozlozenie();
                return true;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_ITEM_PRESSED)
            {
                switch (a_ev.ItemUID)
                {
                    // The refresh and search buttons are fully handled here, so they return false.
                    case "BAKT":
                        m_Aktualizuj();
                        return false;

                    case "BHLA":
                        m_Hladaj();
                        return false;

                    default:
                        // A click on a document row with a non-negative row index selects it and
                        // loads its runs and attachments. True lets the grid go on with its own
                        // click handling.
                        if (a_ev.ItemUID == "GDOK" && a_ev.Row >= 0)
                        {
                            _bDoklady.m_VyberRiadok(a_ev.Row);
                            m_VyberDokladu(_bDoklady.m_RiadokDat(a_ev.Row));
                            return true;
                        }
                        break;
                }
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_DOUBLE_CLICK
                && a_ev.ItemUID == "GDOK")
            {
                // Pri prijatej správe ide v stĺpci "Partner" dohľadať dodávateľa a v stĺpci "Typ dokladu" zmeniť cieľový doklad.
                if (m_JePrijata(a_ev.Row))
                {
                    // m_JeStlpec compares the clicked column's caption case-insensitively with the
                    // given text. Received messages get two editing actions, and any other column
                    // opens the document.
                    if (m_JeStlpec(a_ev.ColUID, "Partner"))
                    {
                        m_DohladajDodavatela(a_ev.Row);
                        return false;
                    }

                    if (m_JeStlpec(a_ev.ColUID, "Typ dokladu"))
                    {
                        m_ZmenTypDokladu(a_ev.Row);
                        return false;
                    }
                }

                // Passing -1 makes m_OtvorDoklad use the selected row. For a received message with
                // no document it only shows a status message.
                m_OtvorDoklad(-1);   // dvojklikom na doklad ide do dokladu
                return false;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_COMBO_SELECT)
            {
                // The status combo filters runs only, so it reloads the runs of the selected
                // document. A change in any other combo reloads the whole document list.
                if (a_ev.ItemUID == "CSTAV")
                {
                    m_VyberDokladu(-1);   // filter stavu sa týka len behov vybraného dokladu
                    return false;
                }

                m_Aktualizuj();
                return false;
            }

            // Na mriežke behov sa dvojklikom otvára náhľad, XML, adresár na disku alebo logy
            if (a_ev.EventType == Sap.BoEventTypes.et_DOUBLE_CLICK
                && a_ev.ItemUID == "GBEH")
            {
                // The column caption decides the action. "Vygen." means the generated (input) XML,
                // "Uprav." means the edited (output) XML, and a caption ending in "disk" means the
                // file on disk. Example: "Uprav. disk" gives l_bVstup false and l_bDisk true.
                // Double-clicks on other columns open the logs.
                string l_sStlpec = _bBehy.m_MenoStlpca(a_ev.ColUID);
                if (l_sStlpec.StartsWith("Vygen.", StringComparison.Ordinal)
                    || l_sStlpec.StartsWith("Uprav.", StringComparison.Ordinal))
                {
                    bool     l_bVstup = l_sStlpec.StartsWith("Vygen.", StringComparison.Ordinal);
                    bool     l_bDisk  = l_sStlpec.EndsWith("disk", StringComparison.OrdinalIgnoreCase);

                    // m_JeCheck reads the column in the currently selected run row. If that
                    // checkbox is not "Y", nothing is stored there to open.
                    if (!m_JeCheck(l_sStlpec))
                    {
                        m_Stav("v poli „" + l_sStlpec + "“ nie je check - nie je čo otvárať", true);
                        return false;
                    }

                    List<string[]> l_lstVyber = new List<string[]>();
                    l_lstVyber.Add(new string[] { "N", "Náhľad (HTML) – náhľad dokladu" });
                    l_lstVyber.Add(new string[] { "X", "XML tak, ako je – surové XML" });
                    l_lstVyber.Add(new string[] { "L", "Logy k tejto správe" });

                    // The folder option is offered only when the message file was found. The
                    // lookup goes through the input or output directory, depending on the column,
                    // and then the received directory.
                    string l_sDir = m_NaDisku(m_MenoSpravy(), l_bVstup);
                    if (l_sDir.Length > 0)
                    {
                        string l_sAdr = "";
                        // The option label shows the name of the folder holding the file. For a
                        // file at …\OUT\x.xml, the label ends with "OUT". Path errors just leave
                        // the suffix out.
                        try { l_sAdr = System.IO.Path.GetFileName(System.IO.Path.GetDirectoryName(l_sDir)); }
                        catch { }
                        l_lstVyber.Add(new string[] { "A", "Otvoriť adresár na disku"
                            + (string.IsNullOrEmpty(l_sAdr) ? "" : " – " + l_sAdr) });
                    }

                    // "N" is the preselected choice. An empty result or any value other than N, X,
                    // A or L does nothing.
                    string l_sVyber = FormVyber.m_Spytaj(
                        "eFAKTURA – " + (l_bVstup ? "vygenerované" : "upravené") + " XML " + (l_bDisk ? "z disku" : "z databázy"),
                        "Zobraziť ako", l_lstVyber, "N");

                    if (l_sVyber == "N")
                    {
                        m_Nahlad(l_bVstup, false, l_bDisk);
                    }
                    else if (l_sVyber == "X")
                    {
                        m_Nahlad(l_bVstup, true, l_bDisk);
                    }
                    else if (l_sVyber == "A")
                    {
                        m_OtvorAdresar(l_sDir);
                    }
                    else if (l_sVyber == "L")
                    {
                        m_Logy();
                    }
                }
                else
                {
                    m_Logy();
                }
                return false;
            }

            // Po triedení sa farby stavov nanesú znova.
            if (a_ev.EventType == Sap.BoEventTypes.et_GRID_SORT)
            {
                // Sorting rebuilds the row display, so the status colours are applied again to the
                // grid that was sorted. True lets the sort itself happen.
                if (a_ev.ItemUID == "GDOK")
                {
                    _bDoklady.m_ZafarbiPismo("Posledný stav", m_FarbyStavov());
                }
                else if (a_ev.ItemUID == "GBEH")
                {
                    _bBehy.m_ZafarbiPismo("StavKod", m_FarbyStavov());
                }
                return true;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_DOUBLE_CLICK
                && a_ev.ItemUID == "GPRI")
            {
                // The grid row is turned into a data row first. m_OtvorPrilohu falls back to the
                // selected row when the result is negative.
                m_OtvorPrilohu(_bPrilohy.m_RiadokDat(a_ev.Row));
                return false;
            }

            if (a_ev.EventType == Sap.BoEventTypes.et_CHOOSE_FROM_LIST)
            {
                return m_UdalostCfl(ref a_ev);
            }

            return true;
        }

        // Výber partnera z CFL - vybraný CardCode ide do filtra OP.
        public bool m_UdalostCfl(ref Sap.ItemEvent a_ev)
        {
            // The guards are repeated here because this method is public and can be called
            // directly with any event. Every path returns true, so choose-from-list events are
            // never cancelled.
            if (a_ev.FormTypeEx != c_sTyp)
            {
                return true;
            }

            if (a_ev.BeforeAction)
            {
                return true;
            }

            if (a_ev.EventType != Sap.BoEventTypes.et_CHOOSE_FROM_LIST)
            {
                return true;
            }

            try
            {
                // Item events of the choose-from-list type are cast to the choose-from-list event
                // interface to reach SelectedObjects. When nothing was selected, the filter stays
                // as it is.
                Sap.IChooseFromListEvent l_cfl = (Sap.IChooseFromListEvent) a_ev;
                if (l_cfl.BeforeAction || l_cfl.SelectedObjects == null)
                {
                    return true;
                }

                // Only the first selected row is used, which matches MultiSelection = false. The
                // CardCode value is trimmed before use.
                string l_sCard = Convert.ToString(l_cfl.SelectedObjects.GetValue("CardCode", 0)).Trim();

                // The value goes into the UOP data source, so EOP shows it at once. The grids are
                // not reloaded until a refresh or a combo change.
                _form.DataSources.UserDataSources.Item("UOP").ValueEx = l_sCard;
            }
            catch { }

            return true;
        }

        // Kontextové menu na mriežke behov.
        public void m_UdalostPraveTlacidlo(ref Sap.ContextMenuInfo a_info, out bool a_bPokracovat)
        {
            // Adds the five run actions to the right-click menu of the run grid. Events from other
            // forms, or with no form yet, are left alone, and a_bPokracovat stays true on every
            // path.
            a_bPokracovat = true;

            try
            {
                if (_form == null)
                {
                    return;
                }

                if (a_info.FormUID != _form.UniqueID)
                {
                    return;
                }

                // After the menu has been handled, the entries are removed again, so they do not
                // stay in the client's menus after this grid's context menu closes.
                if (!a_info.BeforeAction)
                {
                    m_UpracMenu();
                    return;
                }

                if (a_info.ItemUID != "GBEH")
                {
                    return;
                }

                // The menu is skipped when no run is selected and the clicked row is zero or
                // below.
                if (_bBehy.m_VybranyRiadok() < 0 && a_info.Row <= 0)
                {
                    return;
                }

                // Old entries are removed before new ones are added. Adding a UID that already
                // exists would fail inside m_PridajMenu and be swallowed.
                m_UpracMenu();
                m_PridajMenu(c_sMenuNVI, "Náhľad vygenerovaného dokladu");
                m_PridajMenu(c_sMenuNVO, "Náhľad upraveného dokladu");
                m_PridajMenu(c_sMenuXVI, "XML vygenerované");
                m_PridajMenu(c_sMenuXVO, "XML upravené");
                m_PridajMenu(c_sMenuLOG, "Logy k tejto správe");
            }
            catch { }
        }

        public void m_UdalostMenu(ref Sap.MenuEvent a_ev, out bool a_bPokracovat)
        {
            // Handles only this form's five menu UIDs, after the action. Any other UID returns
            // with a_bPokracovat true, so the client handles it normally.
            a_bPokracovat = true;

            try
            {
                if (a_ev.BeforeAction)
                {
                    return;
                }

                switch (a_ev.MenuUID)
                {
                    case c_sMenuNVI:
                        // The first flag chooses generated (true) or edited (false) XML, and the
                        // second chooses raw XML (true) or the HTML preview (false).
                        m_Nahlad(true, false);
                        break;

                    case c_sMenuNVO:
                        m_Nahlad(false, false);
                        break;

                    case c_sMenuXVI:
                        m_Nahlad(true, true);
                        break;

                    case c_sMenuXVO:
                        m_Nahlad(false, true);
                        break;

                    case c_sMenuLOG:
                        m_Logy();
                        break;

                    default:
                        return;
                }

                // a_bPokracovat is set to false only after one of the five actions ran without
                // throwing.
                a_bPokracovat = false;
            }
            catch { }
        }

        private void m_PridajMenu(string a_sUid, string a_sText)
        {
            // Creates a string menu entry with the given UID and text at position -1. Failures,
            // such as a UID that is already present, are swallowed.
            try
            {
                Sap.MenuCreationParams l_mcp = (Sap.MenuCreationParams)
                    _app.CreateObject(Sap.BoCreatableObjectType.cot_MenuCreationParams);
                l_mcp.Type     = Sap.BoMenuType.mt_STRING;
                l_mcp.UniqueID = a_sUid;
                l_mcp.String   = a_sText;
                l_mcp.Enabled  = true;
                l_mcp.Position = -1;

                _app.Menus.AddEx(l_mcp);
            }
            catch { }
        }

        private void m_UpracMenu()
        {
            // Each UID is removed only if it exists, and each removal has its own try. One failure
            // cannot keep the other entries in place.
            foreach (string l_sUid in new string[] { c_sMenuNVI, c_sMenuNVO, c_sMenuXVI, c_sMenuXVO, c_sMenuLOG })
            {
                try
                {
                    if (_app.Menus.Exists(l_sUid))
                    {
                        _app.Menus.RemoveEx(l_sUid);
                    }
                }
                catch { }
            }
        }

        // Hľadanie v zozname dokladov; opakované hľadanie toho istého textu pokračuje od ďalšieho riadka.
        private void m_Hladaj()
        {
            // Example: searching "abc" first finds row 3, so the next search for "abc" starts at
            // row 4. When nothing is found from there, the search wraps to row 0 and reports that
            // it started over. A different text starts again from row 0.
            string l_sHladaj = m_Hodnota("EHLA").Trim();
            if (l_sHladaj.Length == 0)
            {
                m_Stav("napíš, čo hľadať", true);
                return;
            }

            if (!string.Equals(l_sHladaj, _sHladaneNaposledy, StringComparison.Ordinal))
            {
                _sHladaneNaposledy = l_sHladaj;
                _iHladajOd = 0;
            }

            int  l_iNajdeny = _bDoklady.m_Najdi(l_sHladaj, _iHladajOd);
            bool l_bOdznova = false;
            // The wrap-around happens only when the search did not already start at row 0, so a
            // text that is absent is searched once, not twice.
            if (l_iNajdeny < 0 && _iHladajOd > 0)
            {
                l_iNajdeny = _bDoklady.m_Najdi(l_sHladaj, 0);
                l_bOdznova = true;
            }

            if (l_iNajdeny < 0)
            {
                // After a miss the position is reset, so the next search starts from the top.
                _iHladajOd = 0;
                m_Stav("„" + l_sHladaj + "“ sa v zozname dokladov nenašlo", true);
                return;
            }

            // The position is stored before selecting. The next search for the same text then
            // skips the row just shown.
            _iHladajOd = l_iNajdeny + 1;

            // Selecting the row and loading its details run frozen, so the three grids repaint
            // once.
            _form.Freeze(true);
            try
            {
                _bDoklady.m_VyberRiadok(l_iNajdeny);
                m_VyberDokladu(-1);
            }
            finally
            {
                _form.Freeze(false);
            }

            m_Stav("„" + l_sHladaj + "“ - riadok " + (l_iNajdeny + 1).ToString()
                + (l_bOdznova ? " (hľadané znova od začiatku)" : ""), false);
        }

        private void m_VyberDokladu(int a_iRiadok)
        {
            // A negative argument means the currently selected document row. With no selection
            // nothing is reloaded.
            int l_iRiadok = (a_iRiadok >= 0 ? a_iRiadok : _bDoklady.m_VybranyRiadok());
            if (l_iRiadok < 0)
            {
                return;
            }

            List<PrehladKluc> l_lstKluce = new List<PrehladKluc>();
            // The key is built from the hidden columns ObjTyp, DocEntry and Code. An empty
            // DocEntry becomes 0 through m_Cislo, which is the case for received messages.
            l_lstKluce.Add(new PrehladKluc(_bDoklady.m_Hodnota(l_iRiadok, "ObjTyp"),
                m_Cislo(_bDoklady.m_Hodnota(l_iRiadok, "DocEntry")),
                _bDoklady.m_Hodnota(l_iRiadok, "Code")));

            _form.Freeze(true);
            try
            {
                m_Detail(l_lstKluce);
            }
            finally
            {
                _form.Freeze(false);
            }
        }

        private bool m_JeStlpec(string a_sColUid, string a_sNadpis)
        {
            // Compares the caption of a grid column with the given text case-insensitively.
            // UiBrowse supplies the caption for the column UID.
            return string.Equals(_bDoklady.m_MenoStlpca(a_sColUid), a_sNadpis, StringComparison.OrdinalIgnoreCase);
        }

        // Prijatá správa ešte nemá náš doklad (DocEntry je prázdny).
        private bool m_JePrijata(int a_iRiadokMriezky)
        {
            // A row counts as received when its DocEntry is empty, non-numeric or zero. An unknown
            // grid row is not treated as received.
            int l_iRiadok = _bDoklady.m_RiadokDat(a_iRiadokMriezky);
            if (l_iRiadok < 0)
            {
                return false;
            }
            return m_Cislo(_bDoklady.m_Hodnota(l_iRiadok, "DocEntry")) <= 0;
        }

        // Logy k vybranému dokladu - buď jeden nájdený súbor, alebo súhrn zo všetkých zdrojov.
        private void m_Logy()
        {
            try
            {
                // Collects log files for the selected document and shows either one chosen file or
                // a combined summary in the text window. Any exception ends up in the status bar.
                int l_iRiadok = _bDoklady.m_VybranyRiadok();
                if (l_iRiadok < 0)
                {
                    m_Stav("najprv vyber doklad v hornej mriežke", true);
                    return;
                }

                string l_sObjTyp = m_Text(_bDoklady.m_Hodnota(l_iRiadok, "ObjTyp"));
                string l_sDoklad = m_Text(_bDoklady.m_Hodnota(l_iRiadok, c_sStlpecDoklad));
                int    l_iDoc    = m_Cislo(_bDoklady.m_Hodnota(l_iRiadok, "DocEntry"));

                string l_sPostar = "";
                int l_iBeh = _bBehy.m_VybranyRiadok();
                // The courier value of the selected run is preferred. When no run is selected, or
                // its value is empty, the document row's value is used instead.
                if (l_iBeh >= 0)
                {
                    l_sPostar = m_Text(_bBehy.m_Hodnota(l_iBeh, "Poštár"));
                }
                if (l_sPostar.Length == 0)
                {
                    l_sPostar = m_Text(_bDoklady.m_Hodnota(l_iRiadok, "Poštár"));
                }

                m_Stav("hľadám logy…", false);

                // Example title: ObjTyp "13", DocEntry 512 and document number 1001 give "Logy k
                // správe 13/512  doklad 1001". Without a document number the suffix is left out.
                string l_sNazov = "Logy k správe " + l_sObjTyp + "/" + l_iDoc.ToString()
                    + (l_sDoklad.Length > 0 ? "  doklad " + l_sDoklad : "");

                IList<LogyKSprave.SuborLogu> l_lstSubory = LogyKSprave.m_Subory(_kontext.p_Connection, _kontext.m_SqlSource(),
                    _kontext.p_Platform, _kontext.p_CompanyDb, _kontext.p_CommonDbZakaznika, l_sObjTyp, l_iDoc, l_sDoklad, l_sPostar);

                List<string[]> l_lstVyber = new List<string[]>();
                l_lstVyber.Add(new string[] { "*", "všetko dokopy (súhrn zo všetkých zdrojov)" });
                foreach (LogyKSprave.SuborLogu l_sub in l_lstSubory)
                {
                    l_lstVyber.Add(new string[] { l_sub.p_Cesta, l_sub.m_Popis() });
                }

                // When no individual files were found, the combined summary is loaded at once
                // without asking. Otherwise "*" (the summary) is preselected and each other key is
                // a file path.
                string l_sVyber = (l_lstSubory.Count == 0 ? "*" : FormVyber.m_Spytaj(l_sNazov,
                    "Nájdených súborov: " + l_lstSubory.Count.ToString() + ".  Ktorý otvoriť?", l_lstVyber, "*"));
                // An empty choice, such as a cancelled dialog, clears the status bar and opens
                // nothing.
                if (string.IsNullOrEmpty(l_sVyber))
                {
                    m_Stav("", false);
                    return;
                }

                m_Stav("čítam…", false);

                string l_sObsah;
                // "*" builds the summary from all sources with the same arguments used for the
                // file list, while any other value is treated as the path of one file.
                if (l_sVyber == "*")
                {
                    l_sObsah = LogyKSprave.m_Zober(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_Platform,
                        _kontext.p_CompanyDb, _kontext.p_CommonDbZakaznika, l_sObjTyp, l_iDoc, l_sDoklad, l_sPostar);
                }
                else
                {
                    l_sObsah = LogyKSprave.m_Obsah(l_sVyber);
                }

                FormXmlText.m_Zobraz(l_sObsah, l_sNazov, true);
                m_Stav("", false);
            }
            catch (Exception l_ex)
            {
                m_Stav("logy sa nepodarilo zobraziť: " + l_ex.Message, true);
            }
        }

        private static string m_Text(object a_o)
        {
            // Turns a grid value into trimmed text, with null becoming an empty string, so callers
            // can check Length without a null check.
            return (a_o == null ? "" : a_o.ToString().Trim());
        }

        // Dvojklik na stĺpec "Partner" prijatej správy: dohľadá dodávateľa, pri viacerých kandidátoch sa spýta na výber
        // a zvoleného zapíše do správy.
        private void m_DohladajDodavatela(int a_iRiadokMriezky)
        {
            // Assigns a supplier to a received message in two steps. The first Efaktura call with
            // false yields a result and its candidates, and after the user picks one, a second
            // call with true and the chosen CardCode performs the change.
            int l_iRiadok = _bDoklady.m_RiadokDat(a_iRiadokMriezky);
            if (l_iRiadok < 0)
            {
                return;
            }

            string l_sCode = _bDoklady.m_Hodnota(l_iRiadok, "Code");
            // Without the hidden message Code there is nothing to identify the message, so nothing
            // is done.
            if (l_sCode.Length == 0)
            {
                return;
            }

            Efaktura          l_fk = new Efaktura(_kontext);
            EfakturaVysledok  l_vs = l_fk.m_DohladajDodavatela(l_sCode, false);
            if (!l_vs.p_OK)
            {
                m_Stav(l_vs.p_Sprava, true);
                return;
            }

            // A missing candidate list counts as zero candidates. The result message is then shown
            // as an error.
            int l_iKandidatov = (l_vs.p_Kandidati == null ? 0 : l_vs.p_Kandidati.Count);
            if (l_iKandidatov == 0)
            {
                m_Stav(l_vs.p_Sprava, true);
                return;
            }

            string l_sCardCode;
            if (l_iKandidatov == 1)
            {
                // jeden jediný - rovno sa spýtame na zápis
                if (_app.MessageBox(l_vs.p_Sprava + System.Environment.NewLine + System.Environment.NewLine + "Zapísať?",
                    1, "Áno", "Nie") != 1)
                {
                    return;
                }
                // With a single candidate, the client message box returns 1 for the first button
                // ("Áno"), and only then is the write done. The first field of a candidate row is
                // the CardCode.
                l_sCardCode = l_vs.p_Kandidati[0][0];
            }
            else
            {
                // With several candidates, the user picks from the list, and the row's current
                // Partner value is preselected. A cancelled choice writes nothing.
                l_sCardCode = FormVyber.m_Spytaj("Dodávateľ",
                    "Správu poslal „" + _bDoklady.m_Hodnota(l_iRiadok, "Názov partnera") + "“. Ktorý partner to je?",
                    l_vs.p_Kandidati, _bDoklady.m_Hodnota(l_iRiadok, "Partner"));
                if (string.IsNullOrEmpty(l_sCardCode))
                {
                    return;
                }
            }

            EfakturaVysledok l_vy = l_fk.m_DohladajDodavatela(l_sCode, true, l_sCardCode);
            m_Stav(l_vy.p_Sprava, !l_vy.p_OK);
            // The list is reloaded whatever the outcome, so the grid shows the message's current
            // state.
            m_Aktualizuj();   // aj pri neúspechu
        }

        // Dvojklik na stĺpec "Typ dokladu" prijatej správy: výber cieľového dokladu, do ktorého sa správa naimportuje.
        private void m_ZmenTypDokladu(int a_iRiadokMriezky)
        {
            // Sets the target document type that a received message will be imported into. The
            // choices come from Efaktura, and the row's current ObjTyp is preselected.
            int l_iRiadok = _bDoklady.m_RiadokDat(a_iRiadokMriezky);
            if (l_iRiadok < 0)
            {
                return;
            }

            string l_sCode = _bDoklady.m_Hodnota(l_iRiadok, "Code");
            if (l_sCode.Length == 0)
            {
                return;
            }

            Efaktura l_fk = new Efaktura(_kontext);
            var l_lstCiel = l_fk.m_CieloveObjekty();
            if (l_lstCiel.Count == 0)
            {
                // An empty choice list is reported instead of opening an empty dialog.
                m_Stav("ponuka cieľových objektov je prázdna - naplňte @CALLAZA_FPREV, skupina PEPPOL_OBJ (skript FPREV_peppol_typy_v1.sql)", true);
                return;
            }

            string l_sObj = FormVyber.m_Spytaj("Cieľový doklad", "Do ktorého dokladu sa správa naimportuje?",
                l_lstCiel, _bDoklady.m_Hodnota(l_iRiadok, "ObjTyp"));
            if (string.IsNullOrEmpty(l_sObj))
            {
                return;
            }

            EfakturaVysledok l_vs = l_fk.m_NastavTypDokladu(l_sCode, l_sObj);
            m_Stav(l_vs.p_Sprava, !l_vs.p_OK);
            // The list is reloaded after the change so the Typ dokladu column shows the new
            // target.
            m_Aktualizuj();
        }

        // Otvorí doklad SAP podľa ObjTyp a DocEntry; prijatá správa bez dokladu nemá kam skočiť.
        private void m_OtvorDoklad(int a_iRiadok)
        {
            // A negative argument uses the selected row. Both the object type and a positive
            // DocEntry are required.
            int l_iRiadok = (a_iRiadok >= 0 ? a_iRiadok : _bDoklady.m_VybranyRiadok());
            if (l_iRiadok < 0)
            {
                return;
            }

            string l_sTyp = _bDoklady.m_Hodnota(l_iRiadok, "ObjTyp");
            int l_iDoc = m_Cislo(_bDoklady.m_Hodnota(l_iRiadok, "DocEntry"));
            if (l_sTyp.Length == 0 || l_iDoc <= 0)
            {
                m_Stav("prijatá správa nemá náš doklad, nie je kam skočiť", true);
                return;
            }

            try
            {
                // The numeric ObjTyp is cast to the SAP form object enum and DocEntry is passed as
                // the key text. Example: ObjTyp "13" and DocEntry 512 open that object type with
                // key "512".
                _app.OpenForm((Sap.BoFormObjectEnum) m_Cislo(l_sTyp), "", l_iDoc.ToString(CultureInfo.InvariantCulture));
            }
            catch (Exception l_ex)
            {
                m_Stav("doklad sa nepodarilo otvoriť - " + l_ex.Message, true);
            }
        }

        // ------------------------------------------------------------------ adresáre a súbor správy na disku

        private void m_ZistiAdresare()
        {
            // Resolves the directories once per form object. The flag is set before the lookup, so
            // exceptions, which are swallowed, also stop later attempts.
            if (_bDiryZistene)
            {
                return;
            }
            _bDiryZistene = true;

            try
            {
                string l_sApp = _kontext.p_AppServer;
                if (l_sApp.Length == 0)
                {
                    // Without an application server name, all four directories stay empty, and
                    // every disk lookup then finds nothing.
                    return;   // bez servera adresáre nezistíme
                }

                _sDirVstup = Lib.Flow.PeppolPaths.m_VstupnyAdresar(
                    _kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb, l_sApp);

                // The output and received directories are derived from the input directory, so
                // they are filled only when the input directory is known.
                if (_sDirVstup.Length > 0)
                {
                    _sDirVystup = Lib.Flow.PeppolPaths.m_VystupnyAdresar(_sDirVstup);
                    _sDirPrijate = Lib.Flow.PeppolPaths.m_PrijatyAdresar(_sDirVstup);
                }

                _sDirPrilohy = Lib.Flow.PeppolPaths.m_PrilohyAdresar(
                    _kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb);
                // When no attachment directory is configured, it falls back to the PRILOHY
                // subfolder of the input directory.
                if (_sDirPrilohy.Length == 0 && _sDirVstup.Length > 0)
                {
                    _sDirPrilohy = System.IO.Path.Combine(_sDirVstup, "PRILOHY");
                }
            }
            catch { }
        }

        // Hľadá súbor vo vstupnom alebo výstupnom adresári a v adresári prijatých.
        // Vráti cestu k súboru, alebo "" - keď nie je.
        private string m_NaDisku(string a_sMeno, bool a_bVstup)
        {
            // An empty name finds nothing. The directories are resolved on first use.
            if (string.IsNullOrEmpty(a_sMeno)) { return ""; }

            m_ZistiAdresare();

            // The input or output directory, chosen by a_bVstup, is checked before the received
            // directory, and the first existing file wins. Empty directories are skipped, and path
            // errors skip only that directory.
            List<string> l_lst = new List<string>(new string[] {
                (a_bVstup ? _sDirVstup : _sDirVystup), _sDirPrijate });

            foreach (string l_sDir in l_lst)
            {
                if (string.IsNullOrEmpty(l_sDir)) { continue; }
                try
                {
                    string l_sCesta = System.IO.Path.Combine(l_sDir, a_sMeno);
                    if (System.IO.File.Exists(l_sCesta))
                    {
                        return l_sCesta;
                    }
                }
                catch { }
            }
            return "";
        }

        // Označí v behoch a prílohách, čo sa našlo na disku.
        private void m_OznacNaDisku()
        {
            // Sets the disk checkboxes to "Y" in the run and attachment grids. The grids have just
            // been filled, so the marks start from what the SQL returned, and this code never
            // clears a mark.
            try
            {
                m_ZistiAdresare();

                string l_sMeno = m_MenoSpravy();
                if (l_sMeno.Length > 0)
                {
                    bool l_bVstup  = (m_NaDisku(l_sMeno, true).Length > 0);
                    bool l_bVystup = (m_NaDisku(l_sMeno, false).Length > 0);

                    // The message file belongs to the document, not to a single run, so every run
                    // row gets the same marks.
                    for (int i = 0; i < _bBehy.p_PocetRiadkov; i++)
                    {
                        if (l_bVstup)  { _bBehy.m_NastavHodnotu(i, "Vygen. disk", "Y"); }
                        if (l_bVystup) { _bBehy.m_NastavHodnotu(i, "Uprav. disk", "Y"); }
                    }
                }

                // Attachments are checked by their file name inside the attachment directory. Rows
                // without a name are skipped, and errors skip only that row.
                if (_sDirPrilohy.Length > 0)
                {
                    for (int i = 0; i < _bPrilohy.p_PocetRiadkov; i++)
                    {
                        string l_sPrilohaV = _bPrilohy.m_Hodnota(i, "Príloha");
                        if (l_sPrilohaV.Length == 0) { continue; }

                        try
                        {
                            if (System.IO.File.Exists(System.IO.Path.Combine(_sDirPrilohy, l_sPrilohaV)))
                            {
                                _bPrilohy.m_NastavHodnotu(i, "Na disku", "Y");
                            }
                        }
                        catch { }
                    }
                }
            }
            catch { }
        }

        // Meno súboru správy vybraného dokladu
        private string m_MenoSpravy()
        {
            // Returns the message file name of the selected document row, or an empty string when
            // no row is selected.
            int l_iRiadok = _bDoklady.m_VybranyRiadok();
            if (l_iRiadok >= 0)
            {
                return _bDoklady.m_Hodnota(l_iRiadok, "Správa XML");
            }
            return "";
        }

        // Zaškrtávacie stĺpce behov majú hodnotu Y/N
        private bool m_JeCheck(string a_sStlpec)
        {
            // Returns true only when the selected run row holds "Y" (case-insensitive) in the
            // given column. With no run selected, the answer is false.
            int l_iRiadok = _bBehy.m_VybranyRiadok();
            if (l_iRiadok < 0)
            {
                return false;
            }
            return string.Equals(m_Text(_bBehy.m_Hodnota(l_iRiadok, a_sStlpec)), "Y", StringComparison.OrdinalIgnoreCase);
        }

        // ------------------------------------------------------------------ náhľady a prílohy

        private void m_Nahlad(bool a_bVstup, bool a_bSurove)
        {
            // Callers without a source choice, such as the context menu, read from the database,
            // with the disk as fallback.
            m_Nahlad(a_bVstup, a_bSurove, false);
        }

        // Náhľad vygenerovanej alebo upravenej správy vybraného behu - z databázy alebo zo súboru na disku,
        // ako HTML v prehliadači alebo surové XML v textovom okne.
        private void m_Nahlad(bool a_bVstup, bool a_bSurove, bool a_bZDisku)
        {
            // Loads the generated or edited XML of the selected run. The disk option reads only
            // the file, while the database option falls back to the file when the database has no
            // XML. The result is shown either raw in a text window or as an HTML file opened
            // outside the client.
            int l_iRiadok = _bBehy.m_VybranyRiadok();
            if (l_iRiadok < 0)
            {
                m_Stav("najprv vyber beh v druhej mriežke", true);
                return;
            }
            // The run's Code column is the key of the XML record. A non-numeric value becomes 0.
            int l_iBeh = m_Cislo(_bBehy.m_Hodnota(l_iRiadok, "Code"));

            try
            {
                string l_sXml;
                string l_sZdroj;

                if (a_bZDisku)
                {
                    // The file name comes from the selected document row, and the directory from
                    // the chosen side.
                    string l_sCesta = m_NaDisku(m_MenoSpravy(), a_bVstup);
                    if (l_sCesta.Length == 0)
                    {
                        m_Stav("súbor tejto správy na disku nie je", true);
                        return;
                    }

                    try { l_sXml = System.IO.File.ReadAllText(l_sCesta); }
                    catch (Exception l_ex)
                    {
                        m_Stav("súbor " + l_sCesta + " sa nedá prečítať - " + l_ex.Message, true);
                        return;
                    }
                    l_sZdroj = "zo súboru " + l_sCesta;

                    if (string.IsNullOrEmpty(l_sXml))
                    {
                        m_Stav("súbor " + l_sCesta + " je prázdny", true);
                        return;
                    }
                }
                else
                {
                    XmlIoRepository l_repo = new XmlIoRepository(_kontext.p_Connection, _kontext.m_SqlSource(),
                        _kontext.p_Platform, _kontext.p_CompanyDb);

                    XmlIoObsah l_xml = l_repo.m_Obsah(l_iBeh.ToString(CultureInfo.InvariantCulture));
                    // A missing record gives empty XML. Otherwise a_bVstup picks the input XML
                    // (generated) or the output XML (edited).
                    l_sXml = (l_xml == null ? "" : (a_bVstup ? l_xml.p_XmlIn : l_xml.p_XmlOut));
                    l_sZdroj = "z databázy";

                    if (string.IsNullOrEmpty(l_sXml))
                    {
                        // v databáze nie je - skúsi sa súbor na disku
                        string l_sCesta = m_NaDisku(m_MenoSpravy(), a_bVstup);
                        // The database had no XML, so the disk file is tried. When it cannot be
                        // read, the method stops with that error instead of reporting the XML as
                        // missing.
                        if (l_sCesta.Length > 0)
                        {
                            try { l_sXml = System.IO.File.ReadAllText(l_sCesta); l_sZdroj = "zo súboru " + l_sCesta; }
                            catch (Exception l_ex)
                            {
                                m_Stav("súbor " + l_sCesta + " sa nedá prečítať - " + l_ex.Message, true); return;
                            }
                        }
                    }

                    // After both sources, empty XML is reported with the run number and nothing is
                    // opened.
                    if (string.IsNullOrEmpty(l_sXml))
                    {
                        m_Stav((a_bVstup ? "vygenerované" : "upravené") + " XML behu " + l_iBeh.ToString()
                            + " nie je ani v databáze, ani na disku", true);
                        return;
                    }
                }

                string l_sNazov = (a_bVstup ? "vygenerovaná " : "upravená ") + "správa, beh " + l_iBeh.ToString();

                if (a_bSurove)
                {
                    // Tak, ako je - do textového okna
                    FormXmlText.m_Zobraz(l_sXml, l_sNazov);
                    m_Stav(l_sNazov + " - zobrazené v okne eFAKTURA " + l_sZdroj, false);
                    return;
                }

                // The HTML goes to a fixed name in the temp folder. Run 57 on the generated side
                // gives CALLAZA_IN_57.html, so previewing the same run again reuses that path.
                string l_sSubor = System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                    "CALLAZA_" + (a_bVstup ? "IN_" : "OUT_") + l_iBeh.ToString() + ".html");

                // The returned path is the one that gets opened and reported.
                string l_sHtml = NahladHtml.m_DoSuboru(l_sXml, l_sNazov, l_sSubor);

                string l_sOtvoreny;
                if (m_Spusti(l_sHtml, out l_sOtvoreny))
                {
                    m_Stav(l_sNazov + " " + l_sOtvoreny + " " + l_sZdroj + " - súbor [" + l_sHtml + "]", false);
                }
                else
                {
                    m_Stav(l_sNazov + " sa nepodarilo otvoriť (" + l_sOtvoreny + ") - súbor [" + l_sHtml + "]", true);
                }
            }
            catch (Exception l_ex)
            {
                m_Stav("náhľad zlyhal - " + l_ex.Message, true);
            }
        }

        // Dvojklik na riadok prílohy: príloha uložená v databáze sa zapíše do dočasného súboru a otvorí,
        // inak sa otvorí podľa mena z adresára príloh.
        private void m_OtvorPrilohu(int a_iRiadok)
        {
            // A negative argument uses the selected attachment row. The row's Code selects the
            // attachment record and its name column gives the file name.
            int l_iRiadok = (a_iRiadok >= 0 ? a_iRiadok : _bPrilohy.m_VybranyRiadok());
            if (l_iRiadok < 0)
            {
                m_Stav("najprv vyber prílohu v tretej mriežke", true);
                return;
            }

            int l_iDoc = m_Cislo(_bPrilohy.m_Hodnota(l_iRiadok, "Code"));
            string l_sMeno = _bPrilohy.m_Hodnota(l_iRiadok, "Príloha");

            try
            {
                // The query object is created only for its attachment SQL, and the filter values
                // play no part here.
                PrehladSprav l_dp = m_Zadanie();
                string l_sBinar = "";
                IDbCommand l_cmd = null;
                IDataReader l_rs;

                // The command and reader are disposed by using. Only the first row is read, with
                // column 0 as the file name and column 1 as the Base64 content.
                using (l_cmd = _kontext.p_Connection.CreateCommand())
                {
                    l_cmd.CommandText = l_dp.m_SqlPriloha(l_iDoc);
                    l_cmd.CommandTimeout = 60;

                    using (l_rs = l_cmd.ExecuteReader())
                    {
                        if (l_rs.Read())
                        {
                            // The database name is used only when the grid row has no name.
                            if (l_sMeno.Length == 0 && !l_rs.IsDBNull(0))
                            {
                                l_sMeno = Convert.ToString(l_rs.GetValue(0)).Trim();
                            }
                            l_sBinar = (l_rs.IsDBNull(1) ? "" : Convert.ToString(l_rs.GetValue(1)).Trim());
                        }
                    }
                }

                // Without stored content, the attachment is looked up by name in the attachment
                // directory. The status bar then shows the directory, name and path, to help find
                // a missing file.
                if (l_sBinar.Length == 0)
                {
                    m_ZistiAdresare();

                    string l_sCesta = "";
                    string l_sDiagnostika;
                    try
                    {
                        // A path is built only when both the name and the directory are known.
                        // Otherwise it stays empty and the message says the path could not be
                        // built.
                        if (l_sMeno.Length > 0 && _sDirPrilohy.Length > 0)
                        {
                            l_sCesta = System.IO.Path.Combine(_sDirPrilohy, l_sMeno);
                        }
                    }
                    catch (Exception l_ex)
                    {
                        m_Stav("cesta k prílohe sa nedá zložiť: adresár [" + _sDirPrilohy + "] + meno [" + l_sMeno + "]"
                            + " - " + l_ex.Message, true);
                        return;
                    }

                    l_sDiagnostika = "adresár [" + _sDirPrilohy + "]  meno [" + l_sMeno + "]  cesta [" + l_sCesta + "]";

                    if (l_sCesta.Length > 0 && System.IO.File.Exists(l_sCesta))
                    {
                        string l_sOtvoreny;
                        if (m_Spusti(l_sCesta, out l_sOtvoreny))
                        {
                            m_Stav("príloha " + l_sOtvoreny + " - " + l_sDiagnostika, false);
                        }
                        else
                        {
                            m_Stav("prílohu sa nepodarilo otvoriť (" + l_sOtvoreny + ") - " + l_sDiagnostika, true);
                        }
                    }
                    else
                    {
                        m_Stav("príloha nie je v databáze (@CALLAZA_FSERV.U_CALLAZA_SAVEATCH = N) a na disku "
                            + (l_sCesta.Length == 0 ? "sa cesta nedala zložiť" : "nie je")
                            + " - " + l_sDiagnostika, true);
                    }
                    return;
                }

                // Nameless content gets a generic name, for example priloha_5.bin for Code 5.
                if (l_sMeno.Length == 0)
                {
                    l_sMeno = "priloha_" + l_iDoc.ToString() + ".bin";
                }

                // The name is sanitised and prefixed with the Code, then reserved in the temp
                // folder. Code 5 with the name a.pdf gives CALLAZA_5_a.pdf, or CALLAZA_5_a_1.pdf
                // when the first name is in use.
                string l_sSubor = m_VolnyDocasny("CALLAZA_" + l_iDoc.ToString() + "_" + m_BezpecneMeno(l_sMeno));
                // The stored text is decoded as Base64. Content that is not valid Base64 throws
                // and is reported by the outer catch.
                System.IO.File.WriteAllBytes(l_sSubor, Convert.FromBase64String(l_sBinar));

                string l_sOtvoreny2;
                if (m_Spusti(l_sSubor, out l_sOtvoreny2))
                {
                    m_Stav("príloha " + l_sMeno + " z databázy " + l_sOtvoreny2 + " - súbor [" + l_sSubor + "]", false);
                }
                else
                {
                    m_Stav("prílohu " + l_sMeno + " z databázy sa nepodarilo otvoriť (" + l_sOtvoreny2
                        + ") - súbor [" + l_sSubor + "]", true);
                }
            }
            catch (Exception l_ex)
            {
                m_Stav("prílohu sa nepodarilo otvoriť - " + l_ex.Message, true);
            }
        }

        // Znaky zakázané v mene súboru nahradí podčiarkovníkom
        private static string m_BezpecneMeno(string a_s)
        {
            // Example: on Windows, "x/y:z.pdf" becomes "x_y_z.pdf", because both characters are
            // invalid in file names there.
            foreach (char l_ch in System.IO.Path.GetInvalidFileNameChars())
            {
                a_s = a_s.Replace(l_ch, '_');
            }
            return a_s;
        }

        // Voľné meno v dočasnom adresári - súbor s rovnakým menom môže byť ešte otvorený.
        private static string m_VolnyDocasny(string a_sMeno)
        {
            string l_sZaklad = System.IO.Path.Combine(System.IO.Path.GetTempPath(), a_sMeno);
            // Up to 20 names are tried: the base name, then name_1 to name_19 before the
            // extension. Example: CALLAZA_5_a.pdf becomes CALLAZA_5_a_1.pdf. Creating an empty
            // file reserves the name. When all 20 fail, the base name is returned anyway and the
            // later write reports the error.
            for (int l_i = 0; l_i < 20; l_i++)
            {
                string l_sSkusit = (l_i == 0 ? l_sZaklad : System.IO.Path.Combine(System.IO.Path.GetTempPath(),
                    System.IO.Path.GetFileNameWithoutExtension(a_sMeno) + "_" + l_i.ToString(CultureInfo.InvariantCulture)
                    + System.IO.Path.GetExtension(a_sMeno)));
                try
                {
                    using (System.IO.FileStream l_fs = new System.IO.FileStream(l_sSkusit,
                        System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None))
                    {
                    }
                    return l_sSkusit;
                }
                catch (System.IO.IOException) { continue; }
                catch (UnauthorizedAccessException) { continue; }
            }
            return l_sZaklad;
        }

        // Otvorí súbor najprv systémom, a keď to zlyhá, cez klienta SAP.
        private bool m_Spusti(string a_sCesta, out string a_sAko)
        {
            // A null from a helper means success. The system handler is tried first, then the SAP
            // client, and the out text says which one worked or holds both error texts.
            string l_sProces = m_CezSystem(a_sCesta);
            if (l_sProces == null)
            {
                a_sAko = "otvorené systémom";
                return true;
            }

            string l_sOtvoreny = m_CezSap(a_sCesta);
            if (l_sOtvoreny == null)
            {
                // The SAP client took the file, and the text keeps the Process.Start error for the
                // status bar.
                a_sAko = "odovzdané klientovi SAP (Process.Start zlyhal: " + l_sProces + ")";
                return true;
            }

            // Both attempts failed, so the joined error texts are returned with false.
            a_sAko = l_sProces + "; " + l_sOtvoreny;
            return false;
        }

        // Vráti null, keď sa podarilo, inak text chyby.
        private string m_CezSap(string a_sCesta)
        {
            try
            {
                // Hands the file to the SAP client. Any exception becomes an error text rather
                // than being thrown.
                _app.SendFileToBrowser(a_sCesta);
                return null;
            }
            catch (Exception l_ex)
            {
                return "SendFileToBrowser: " + l_ex.Message;
            }
        }

        // Vráti null, keď sa podarilo, inak text chyby.
        private string m_CezSystem(string a_sCesta)
        {
            // Stránka ide do predvoleného prehliadača explicitne, ostatné súbory sa otvoria podľa asociácie.
            if (m_JeStranka(a_sCesta))
            {
                // For .html and .htm files, the default browser's executable is started directly
                // with the quoted path. When no browser is found or the start fails, the code
                // falls through to the normal file association.
                string l_sPrehliadac = m_PredvolenyPrehliadac();
                if (!string.IsNullOrEmpty(l_sPrehliadac))
                {
                    try
                    {
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(l_sPrehliadac, "\"" + a_sCesta + "\"")
                            { UseShellExecute = true });
                        return null;
                    }
                    catch { }
                }
            }

            try
            {
                // With UseShellExecute, the path is opened by whatever program is associated with
                // its extension.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(a_sCesta) { UseShellExecute = true });
                return null;
            }
            catch (Exception l_ex)
            {
                return "Process.Start: " + l_ex.Message;
            }
        }

        private void m_OtvorAdresar(string a_sCesta)
        {
            try
            {
                // The /select switch opens the folder with the file highlighted. The path is
                // quoted so that spaces survive.
                System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + a_sCesta + "\"");
                m_Stav("adresár otvorený - " + a_sCesta, false);
            }
            catch (Exception l_ex)
            {
                m_Stav("adresár sa nepodarilo otvoriť (" + l_ex.Message + ") - " + a_sCesta, true);
            }
        }

        private static bool m_JeStranka(string a_sCesta)
        {
            try
            {
                // Only the extension matters, and it is compared case-insensitively. A path that
                // cannot be parsed counts as not a page.
                string l_sKoncovka = System.IO.Path.GetExtension(a_sCesta);
                return string.Equals(l_sKoncovka, ".html", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(l_sKoncovka, ".htm", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        // Predvolený prehliadač - voľba užívateľa z HKCU, príkaz z HKCR.
        private static string m_PredvolenyPrehliadac()
        {
            try
            {
                // The user's http choice in HKCU gives a ProgId. When it is missing, the "http"
                // class itself is used. Its open command is then reduced to an existing executable
                // path, and "" means none.
                string l_sProgId = null;
                using (Microsoft.Win32.RegistryKey l_rk = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(
                    @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice"))
                {
                    if (l_rk != null) { l_sProgId = l_rk.GetValue("ProgId") as string; }
                }

                string l_sPrikaz = m_PrikazProgId(string.IsNullOrEmpty(l_sProgId) ? "http" : l_sProgId);
                if (string.IsNullOrEmpty(l_sPrikaz))
                {
                    return "";
                }
                return m_ExeZPrikazu(l_sPrikaz);
            }
            catch
            {
                return "";
            }
        }

        private static string m_PrikazProgId(string a_sProgId)
        {
            try
            {
                // Reads the default value of the ProgId's shell\open\command key. A missing key
                // gives "", and a non-string value gives null; the caller treats both as empty.
                using (Microsoft.Win32.RegistryKey l_rk = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey(
                    a_sProgId + @"\shell\open\command"))
                {
                    return (l_rk == null ? "" : l_rk.GetValue("") as string);
                }
            }
            catch
            {
                return "";
            }
        }

        // "C:\Prog.exe" "%1" -> C:\Prog.exe; bez úvodzoviek sa berie po prvé .exe
        private static string m_ExeZPrikazu(string a_sPrikaz)
        {
            // Blank input returns an empty string.
            string l_s = a_sPrikaz.Trim();
            if (l_s.Length == 0)
            {
                return "";
            }

            if (l_s[0] == '"')
            {
                // A quoted command keeps the text between the first pair of quotes. When there is
                // no closing quote, or the quotes are empty, it keeps everything after the opening
                // quote.
                int l_i = l_s.IndexOf('"', 1);
                l_s = (l_i > 1 ? l_s.Substring(1, l_i - 1) : l_s.Substring(1));
            }
            else
            {
                // Unquoted, everything up to and including the first ".exe" is kept. Example:
                // C:\App\b.exe -url %1 gives C:\App\b.exe. Without ".exe" the text stays as it is.
                int l_i = l_s.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
                if (l_i > 0)
                {
                    l_s = l_s.Substring(0, l_i + 4);
                }
            }

            // Only an existing file is returned. Otherwise the caller falls back to the file
            // association.
            if (!System.IO.File.Exists(l_s))
            {
                return "";
            }
            return l_s;
        }

        // ------------------------------------------------------------------ mriežky - šírky a skryté stĺpce

        private void m_SirkyDoklady()
        {
            // Widths are keyed by column caption, so the captions here must match the column names
            // the SQL produces. ObjTyp, DocEntry and Code get width 0 and are hidden, yet the code
            // still reads them to open documents and load details.
            IDictionary<string, int> l_d = _bDoklady.p_Sirky;
            l_d["Typ dokladu"] = 120;
            l_d[c_sStlpecDoklad] = 90;
            l_d["Partner"] = 110;
            l_d["Dátum"] = 140;
            l_d["Správa XML"] = 260;
            l_d["Poštár"] = 55;
            l_d["Posledný stav"] = 90;
            l_d["Behov"] = 50;
            l_d["Chýb"] = 50;
            l_d["Príloh"] = 50;
            l_d["ObjTyp"] = 0;
            l_d["DocEntry"] = 0;
            l_d["Code"] = 0;
            _bDoklady.p_SkryteStlpce.Add("ObjTyp");
            _bDoklady.p_SkryteStlpce.Add("DocEntry");
            _bDoklady.p_SkryteStlpce.Add("Code");
        }

        private void m_SirkyBehy()
        {
            // The four XML columns are checkboxes whose captions m_Udalost takes apart by prefix
            // and suffix. The disk columns are set to "Y" by m_OznacNaDisku.
            IDictionary<string, int> l_d = _bBehy.p_Sirky;
            l_d["Code"] = 55;
            l_d["Dátum"] = 140;
            l_d["Smer"] = 70;
            l_d["Stav"] = 80;
            l_d["Poštár"] = 55;
            l_d["Zmien"] = 50;
            l_d["Sady"] = 110;
            l_d["Príloh"] = 50;
            l_d["kB"] = 45;
            l_d["Vygen. DB"] = 62;
            l_d["Vygen. disk"] = 68;
            l_d["Uprav. DB"] = 62;
            l_d["Uprav. disk"] = 68;
            l_d["Chyba"] = 240;
            l_d["ID u poštára"] = 150;

            _bBehy.p_ZaskrtavacieStlpce.Add("Vygen. DB");
            _bBehy.p_ZaskrtavacieStlpce.Add("Vygen. disk");
            _bBehy.p_ZaskrtavacieStlpce.Add("Uprav. DB");
            _bBehy.p_ZaskrtavacieStlpce.Add("Uprav. disk");

            _bBehy.p_SkryteStlpce.Add("ObjTyp");
            _bBehy.p_SkryteStlpce.Add("DocEntry");
            // StavKod is hidden but carries the status code that m_ZafarbiPismo colours the run
            // rows by.
            _bBehy.p_SkryteStlpce.Add("StavKod");
        }

        private void m_SirkyPrilohy()
        {
            // "Príloha" holds the file name used to find the file on disk. "Na disku" is the
            // checkbox set by m_OznacNaDisku.
            IDictionary<string, int> l_d = _bPrilohy.p_Sirky;
            l_d["Code"] = 55;
            l_d["Dátum"] = 140;
            l_d["Príloha"] = 300;
            l_d["V DB"] = 50;
            l_d["Na disku"] = 65;
            l_d["Odoslaná"] = 70;
            l_d["Beh"] = 55;

            _bPrilohy.p_ZaskrtavacieStlpce.Add("V DB");
            _bPrilohy.p_ZaskrtavacieStlpce.Add("Na disku");

            _bPrilohy.p_SkryteStlpce.Add("ObjTyp");
            _bPrilohy.p_SkryteStlpce.Add("DocEntry");
        }

        // ----------------------------------------------------------------- udalosti a filter udalostí

        private void m_ItemEvent(string a_sFormUid, ref Sap.ItemEvent a_ev, out bool a_bPokracovat)
        {
            // Counts this form's events and passes them to m_Udalost. If handling throws,
            // a_bPokracovat stays true, so the client continues normally.
            a_bPokracovat = true;

            try
            {
                if (a_ev.FormTypeEx == c_sTyp)   // spočítame si to, čo ide do nášho okna
                {
                    _iUdalosti++;
                }
                a_bPokracovat = m_Udalost(ref a_ev);
            }
            catch { }
        }

        // Pridá typ okna prehľadu k existujúcemu filtru udalostí; keď filter nie je, chodí všetko.
        private void m_DoFiltra()
        {
            try
            {
                // An empty filter means the client sends every event, so nothing needs adding.
                // Only an existing filter is extended, to keep this form's events arriving.
                Sap.EventFilters l_flt = _app.GetFilter();
                if (l_flt == null)
                {
                    _sFilter = "GetFilter vrátil nič";
                    return;
                }

                if (l_flt.Count == 0)
                {
                    _sFilter = "žiadny filter – chodí všetko";
                    return;
                }
                _sFilter = "filter má " + l_flt.Count.ToString() + " položiek, pridávam sa";

                // CHOOSE_FROM_LIST and FORM_RESIZE are in this list too, so with an active filter
                // they still reach m_Udalost.
                Sap.BoEventTypes[] l_arr = new Sap.BoEventTypes[] {
                    Sap.BoEventTypes.et_ITEM_PRESSED,
                    Sap.BoEventTypes.et_CHOOSE_FROM_LIST,
                    Sap.BoEventTypes.et_FORM_RESIZE,
                    Sap.BoEventTypes.et_COMBO_SELECT,
                    Sap.BoEventTypes.et_DOUBLE_CLICK,
                    Sap.BoEventTypes.et_MATRIX_LINK_PRESSED,
                    Sap.BoEventTypes.et_GRID_SORT,
                    Sap.BoEventTypes.et_FORM_CLOSE,
                    Sap.BoEventTypes.et_FORM_UNLOAD,
                };

                foreach (Sap.BoEventTypes eType in l_arr)
                {
                    Sap.EventFilter flt;
                    // Looking up an event type not yet in the filter throws, and then the type is
                    // added. A null lookup result is handled the same way.
                    try
                    {
                        flt = l_flt.Item(eType);
                    }
                    catch
                    {
                        flt = l_flt.Add(eType);
                    }

                    if (flt == null)
                    {
                        flt = l_flt.Add(eType);
                    }

                    try { flt.AddEx(c_sTyp); }
                    catch { }   // typ je už v ňom
                }

                // The changed collection takes effect only once it is set back on the application.
                _app.SetFilter(l_flt);
                _sFilter += " – hotovo";
            }
            catch (Exception l_ex)
            {
                _sFilter = "filter zlyhal: " + l_ex.Message;
            }
        }

        private void m_Stav(string a_sText, bool a_bChyba)
        {
            // Errors are shown red for a medium time and successes green for a short time. Every
            // message gets the "eFAKTURA: " prefix and goes through Texty.m_T.
            _app.StatusBar.SetText("eFAKTURA: " + Texty.m_T(a_sText)
                , (a_bChyba ? Sap.BoMessageTime.bmt_Medium : Sap.BoMessageTime.bmt_Short)
                , (a_bChyba ? Sap.BoStatusBarMessageType.smt_Error : Sap.BoStatusBarMessageType.smt_Success));
        }

        // ------------------------------------------------------------------ prvky

        private void m_Text(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
        {
            // Static labels are 14 high and have no data source. Their text can be changed later
            // through m_Caption.
            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_STATIC);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 14;
            ((Sap.StaticText) l_it.Specific).Caption = a_sText;
        }

        private void m_Datum(string a_sUid, string a_sZdroj, int a_iL, int a_iT, int a_iW, DateTime a_dt)
        {
            // A date data source of length 8 backs the edit box. The value is written as yyyyMMdd,
            // the format m_DatumZ tries first.
            _form.DataSources.UserDataSources.Add(a_sZdroj, Sap.BoDataType.dt_DATE, 8);

            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_EDIT);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 16;
            ((Sap.EditText) l_it.Specific).DataBind.SetBound(true, "", a_sZdroj);

            _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        private void m_EditViazany(string a_sUid, string a_sZdroj, int a_iL, int a_iT, int a_iW, string a_sText)
        {
            // A short-text data source of length 50 backs the box. Writing the data source updates
            // the bound box, which the choose-from-list handler relies on.
            _form.DataSources.UserDataSources.Add(a_sZdroj, Sap.BoDataType.dt_SHORT_TEXT, 50);

            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_EDIT);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 16;
            ((Sap.EditText) l_it.Specific).DataBind.SetBound(true, "", a_sZdroj);

            _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_sText ?? "";
        }

        private void m_Edit(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
        {
            // Unbound edit box. Its value is set and read through EditText.Value.
            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_EDIT);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 16;
            ((Sap.EditText) l_it.Specific).Value = a_sText;
        }

        private void m_Combo(string a_sUid, int a_iL, int a_iT, int a_iW, string[,] a_arr, string a_sPredvolba)
        {
            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_COMBO_BOX);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 16;
            l_it.DisplayDesc = true;

            Sap.ComboBox l_cb = (Sap.ComboBox) l_it.Specific;

            // If the preselected value is not among the entries, the first entry is selected. For
            // example, a status of "Q" selects "*".
            string l_sStart = a_arr[0, 0];
            for (int i = 0; i < a_arr.GetLength(0); i++)
            {
                l_cb.ValidValues.Add(a_arr[i, 0], a_arr[i, 1]);
                if (a_arr[i, 0] == a_sPredvolba)
                {
                    l_sStart = a_arr[i, 0];
                }
            }

            l_cb.Select(l_sStart, Sap.BoSearchKey.psk_ByValue);
        }

        private void m_Tlacidlo(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
        {
            Sap.Item l_it = _form.Items.Add(a_sUid, Sap.BoFormItemTypes.it_BUTTON);
            l_it.Left   = a_iL;
            l_it.Top    = a_iT;
            l_it.Width  = a_iW;
            l_it.Height = 19;
            ((Sap.Button) l_it.Specific).Caption = Texty.m_T(a_sText);
        }

        private void m_Caption(string a_sUid, string a_sText)
        {
            try
            {
                ((Sap.StaticText) _form.Items.Item(a_sUid).Specific).Caption = a_sText;
            }
            catch { }
        }

        private string m_Hodnota(string a_sUid)
        {
            try
            {
                // Returns the trimmed text of an edit box, or "" when the item is missing or is
                // not an edit box.
                return ((Sap.EditText) _form.Items.Item(a_sUid).Specific).Value.Trim();
            }
            catch { return ""; }
        }

        private string m_HodnotaCombo(string a_sUid)
        {
            try
            {
                Sap.ComboBox l_cb = (Sap.ComboBox) _form.Items.Item(a_sUid).Specific;
                // Returns the value (not the description) of the selected entry, or "" when
                // nothing is selected or the item is missing.
                return (l_cb.Selected == null ? "" : l_cb.Selected.Value);
            }
            catch { return ""; }
        }

        private DateTime m_DatumZ(string a_sZdroj, DateTime a_dtPred)
        {
            // The data source value is tried first as yyyyMMdd, then in the current culture. When
            // both fail, the given fallback date is returned.
            string l_s = "";
            try { l_s = _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx.Trim(); } catch { }

            DateTime l_dt;
            if (DateTime.TryParseExact(l_s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out l_dt))
            {
                return l_dt;
            }
            if (DateTime.TryParse(l_s, CultureInfo.CurrentCulture, DateTimeStyles.None, out l_dt))
            {
                return l_dt;
            }
            return a_dtPred;
        }

        private void m_DajDatum(string a_sZdroj, DateTime a_dt)
        {
            // The write is silently skipped when the data source does not exist.
            try { _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }
            catch { }
        }

        private void m_DajCombo(string a_sUid, string a_sHodnota)
        {
            try
            {
                Sap.ComboBox l_cb = (Sap.ComboBox) _form.Items.Item(a_sUid).Specific;
                // Selects the value only if the combo contains it. Unlike m_Combo, an unknown
                // value leaves the current selection as it is.
                for (int i = 0; i < l_cb.ValidValues.Count; i++)
                {
                    if (l_cb.ValidValues.Item(i).Value == a_sHodnota)
                    {
                        l_cb.Select(a_sHodnota, Sap.BoSearchKey.psk_ByValue);
                        return;
                    }
                }
            }
            catch { }
        }

        private void m_DajText(string a_sUid, string a_sText)
        {
            try
            {
                ((Sap.EditText) _form.Items.Item(a_sUid).Specific).Value = a_sText;
            }
            catch { }
        }

        // Číselný vstup je obvykle prázdny, preto TryParse a nie Convert.ToInt32
        private static int m_Cislo(string a_s)
        {
            int l_i;
            // Null and blank text give 0, and so do text that is not an integer and numbers out of
            // range. " 12 " gives 12.
            return (int.TryParse((a_s ?? "").Trim(), out l_i) ? l_i : 0);
        }

        private static string m_Verzia(Type a_typ)
        {
            try
            {
                // Returns the assembly version of the given type, or "?" when it cannot be read.
                return a_typ.Assembly.GetName().Version.ToString();
            }
            catch
            {
                return "?";
            }
        }
    }
}
