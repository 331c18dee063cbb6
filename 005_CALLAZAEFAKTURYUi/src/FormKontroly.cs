/*
 * Builds and drives one SAP UI API window that runs a selected consistency check and shows its
 * result in a grid. m_Otvor subscribes to item events, adds the window to the event filter, builds
 * the controls, runs the first check and shows the window. m_Udalost then routes button presses,
 * combo selections, header clicks, double clicks and link clicks back into m_Aktualizuj, m_Hladaj,
 * m_UkazAdresy or m_OtvorDoklad. The chosen check, window width and per-check column widths are
 * loaded in the constructor and written back before the window closes. Sorting, the selected
 * partner, search position and the check shown in the grid are kept in fields between refreshes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Okno so všetkými kontrolami naraz - prepínač vyberie, ktorá sa spraví a zobrazí.
    /// </summary>
    public partial class FormKontroly
    {
        /// <summary>
        /// Used as both UniqueID and FormType, so only one instance of the window can exist;
        /// m_Otvor finds an already open window by this value and m_Udalost ignores every event
        /// whose FormTypeEx differs.
        /// </summary>
        private const string c_sTyp = "CALLAZA_KONTR";

        /// <summary>Riadok priepínača a niektorých jeho polí.</summary>
        private const int c_iPasTop = 76;

        /// <summary>Riadok vyhľadávania.</summary>
        private const int c_iHladanieTop = 100;

        /// <summary>Horný okraj mriežky.</summary>
        private const int c_iGridTop = 124;

        /// <summary>
        /// The grid is created with this height and never resized vertically; only its width
        /// follows the window in m_Rozlozenie.
        /// </summary>
        private const int c_iGridVyska = 450;

        /// <summary>Riadok hlásenia a tlačidlo Ukonči pod mriežkou.</summary>
        private const int c_iStavTop = 580;

        /// <summary>
        /// Top of the Ukonči button, below the status line at c_iStavTop.
        /// </summary>
        private const int c_iTlacTop = 602;

        /// <summary>Pôvodná výška, v ktorej okno vzniklo.</summary>
        private const int c_iVyskaOkna = 650;

        /// <summary>
        /// Pôvodná širka okna — poistka pre stavy, v ktorých šírka pracovnej plochy nie je známa;
        /// bežne sa okno robí najmenej <see cref="c_iSirkaMin"/>.
        /// </summary>
        private const int c_iSirkaZaklad = 1180;
        /// <summary>
        /// Smallest width the window starts with; m_Rozlozenie does nothing below it, and a saved
        /// width smaller than this is ignored by m_SirkaOkna.
        /// </summary>
        private const int c_iSirkaMin = 900;

        /// <summary>Okrajček, aby okno nikde nekončilo doslova na dotyk.</summary>
        private const int c_iOkraj = 6;

        /// <summary>Šírka textov s verziami v pravom hornom rohu okna.</summary>
        private const int c_iSirkaVerzii = 250;

        /// <summary>
        /// SAP UI application that creates the form, raises item events and owns the status bar.
        /// </summary>
        private readonly SAPbouiCOM.Application _app;
        /// <summary>
        /// Shared context that supplies the company database for settings, the permission check and
        /// the data for Kontroly; disposed here only when p_VlastnikKontextu is true.
        /// </summary>
        private readonly EfakturaKontext _kontext;

        /// <summary>
        /// Null until m_Postav runs; m_Aktualizuj and m_Rozlozenie return early while it is null.
        /// </summary>
        private SAPbouiCOM.Form _form;
        /// <summary>
        /// Grid wrapper created in m_Postav; holds the column widths, hidden and checkbox columns
        /// that m_Sirky sets before each fill.
        /// </summary>
        private UiBrowse _browse;
        /// <summary>
        /// True while m_ItemEvent is subscribed to the application; keeps m_Otvor from subscribing
        /// twice and m_Odpoj from unsubscribing twice.
        /// </summary>
        private bool _bOdoberam;
        /// <summary>
        /// Sort direction for _sZoradenie; a second click on the same header flips it, a click on
        /// another column resets it to ascending.
        /// </summary>
        private bool _bZostupne;
        /// <summary>
        /// Counts events for this form type as they pass through m_ItemEvent.
        /// </summary>
        private int _iUdalosti;
        /// <summary>
        /// Key under which NastaveniaOkien reads and writes this window's settings for the company
        /// database.
        /// </summary>
        private const string c_sOkno = "Kontroly";
        /// <summary>
        /// Width read from the saved settings; zero when none was saved, which makes m_SirkaOkna
        /// fall back to the screen or the default.
        /// </summary>
        private int _iSirkaOkna;

        /// <summary>true, kým okno samo prepína combo — jeho výber by inak spustil výpočet.</summary>
        private bool _bPrepinamSam;

        /// <summary>IBAN nášho partnera — podklad pre kontrolu OP.</summary>
        private string _sNasIban = "";

        /// <summary>Triedenie klikom na hlavičku stĺpca — meno stĺpca; prázdne = bez triedenia.</summary>
        private string _sZoradenie = "";
        /// <summary>
        /// UID of the grid column whose link opens a document; empty means no column opens
        /// documents, and m_Aktualizuj clears it before every fill.
        /// </summary>
        private string _sUidCislo = "";
        /// <summary>
        /// Text of the last search, compared with the new text to decide whether to continue after
        /// _iNajdeny or start again from the top.
        /// </summary>
        private string _sHladane = "";
        /// <summary>
        /// Row index of the last search hit, -1 when there is none; reset by every refresh because
        /// the rows change.
        /// </summary>
        private int _iNajdeny = -1;
        private string _sChybaUdalosti = "";   // pád zachytený v odberateľovi - ukáže sa v stavovom riadku

        /// <summary>Stav nastavenia filtra udalostí SAPu.</summary>
        private string _sFilter = "neskúmané";

        /// <summary>Kontrola z uloženia okna — prázdna pri prvom otvorení.</summary>
        private string _sKontrolaZProfilu = "";

        /// <summary>Rozhýbané šírky stĺpcov jednotlivých kontrol (retazec z UiBrowse.m_SirkyGridu) — každá kontrola ich má svoje.</summary>
        private readonly Dictionary<string, string> _dicSirkyKontrol = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Check code whose rows the grid currently holds; its width string is saved under this
        /// key, and empty means the grid belongs to no check so nothing is saved.
        /// </summary>
        private string _sKontrolaVGride = "";

        /// <summary>Partner, ktorého adresy výpis práve ukazuje (m_UkazAdresy).</summary>
        private string _sKodPartnera = "";

        /// <param name="a_kontext">Naplnený spoločný kontext. Okno sa číta cez neho.</param>
        public FormKontroly(SAPbouiCOM.Application a_app, EfakturaKontext a_kontext)
        {
            // Both arguments are required; the window talks to the application and reads all data
            // through the context.
            if (a_app == null) { throw new ArgumentNullException("a_app"); }
            if (a_kontext == null) { throw new ArgumentNullException("a_kontext"); }

            _app = a_app;
            _kontext = a_kontext;
            // By default the window subscribes to item events itself and does not own the context;
            // a caller can change both before m_Otvor.
            p_VlastneUdalosti = true;
            p_VlastnikKontextu = false;

            // With "OP" here, m_KontrolaNaOtvorenie prefers the saved check, so a caller must set
            // another code to override the profile.
            p_Kontrola = "OP";
            // Settings are loaded now, before m_Otvor, so the saved check, width and column widths
            // are ready when the window is built.
            m_NacitajNastavenie();
        }

        /// <summary>
        /// Načítaj uloženie okna — chyba sa zahltí, okno sa otvorí v štandarde.
        /// </summary>
        private void m_NacitajNastavenie()
        {
            try
            {
                // Returns a key/value set for this company and window; an empty set means nothing
                // was saved and all defaults stay.
                IDictionary<string, string> dicNastavenie = NastaveniaOkien.m_Citaj(_kontext.p_CompanyDb, c_sOkno);
                if (dicNastavenie.Count == 0) { return; }

                string sHodnota;
                if (dicNastavenie.TryGetValue("Kontrola", out sHodnota))
                {
                    // Stored trimmed and upper-case to match the combo values; m_Prepinace still
                    // validates it against the known codes.
                    _sKontrolaZProfilu = (sHodnota ?? "").Trim().ToUpperInvariant();
                }

                int iSirka;
                if (dicNastavenie.TryGetValue("SirkaOkna", out sHodnota)
                    && Int32.TryParse(sHodnota, NumberStyles.Integer, CultureInfo.InvariantCulture, out iSirka))
                {
                    // Accepted as parsed here; m_SirkaOkna later ignores it when below
                    // c_iSirkaMin.
                    _iSirkaOkna = iSirka;
                }

                foreach (KeyValuePair<string, string> par in dicNastavenie)
                {
                    // Width entries are stored as "Sirky" followed by the check code, the same
                    // format m_UlozNastavenie writes.
                    if (par.Key.StartsWith("Sirky", StringComparison.Ordinal))
                    {
                        // Substring(5) drops the five-letter prefix, so "SirkyOPA" yields the key
                        // "OPA"; a bare "Sirky" key gives an empty code and is skipped.
                        string sKontrola = par.Key.Substring(5).Trim().ToUpperInvariant();
                        if (sKontrola.Length > 0) { _dicSirkyKontrol[sKontrola] = par.Value ?? ""; }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Kontrola, s ktorou sa okno otvorí: odovzdaný kód, inak posledná uložená, inak štandardná OP.
        /// </summary>
        private string m_KontrolaNaOtvorenie()
        {
            // Null or blank p_Kontrola becomes empty, which falls through to the saved check or
            // OP.
            string sKod = (p_Kontrola ?? "").Trim().ToUpperInvariant();

            // Example: p_Kontrola "dph" gives "DPH"; p_Kontrola "OP" with "ACL" saved gives "ACL";
            // "OP" with nothing saved gives "OP".
            return sKod.Length > 0 && sKod != "OP" ? sKod : (_sKontrolaZProfilu.Length > 0 ? _sKontrolaZProfilu : "OP");
        }

        /// <summary>Zapamätanie rozhýbaných šírok aktuálnej kontroly — volá sa pred každým prepnutím (inak sa stratia).</summary>
        private void m_ZapamatajSirkyGridu()
        {
            // Nothing to capture before the grid exists or while it is cleared for a check the
            // user may not run.
            if (_browse == null || _sKontrolaVGride.Length == 0) { return; }

            try
            {
                // The grid's current widths are serialized into the same string format that
                // m_Sirky later reads back with m_SirkyZRetazca.
                string sSirky = NastaveniaOkien.m_SirkyDoRetazca(_browse.m_SirkyGridu());
                // An empty string keeps the previously stored widths for this check instead of
                // erasing them.
                if (sSirky.Length > 0) { _dicSirkyKontrol[_sKontrolaVGride] = sSirky; }
            }
            catch { }
        }

        /// <summary>Zapíš uloženie okna — chyba sa ukáže v hlásení, okno kvôli nej nepadne.</summary>
        private void m_UlozNastavenie()
        {
            try
            {
                // Captures widths of the check on screen; without this, widths changed since the
                // last switch would be lost.
                m_ZapamatajSirkyGridu();

                Dictionary<string, string> dicNastavenie = new Dictionary<string, string>();
                // The check currently selected in the combo is saved, and m_KontrolaNaOtvorenie
                // opens with it next time.
                dicNastavenie["Kontrola"] = m_Combo("CBKONT");

                // Reading the width can fail on a form that is closing; the other settings are
                // still written.
                try { dicNastavenie["SirkaOkna"] = _form.ClientWidth.ToString(CultureInfo.InvariantCulture); }
                catch { }

                // len kontroly s uloženými šírkami
                foreach (KeyValuePair<string, string> kv in _dicSirkyKontrol)
                {
                    // Entries are written as "Sirky" plus the code, matching the prefix parsed in
                    // m_NacitajNastavenie; empty codes or values are left out.
                    if (kv.Key.Length > 0 && (kv.Value ?? "").Length > 0) { dicNastavenie["Sirky" + kv.Key] = kv.Value; }
                }

                // m_Zapis reports failure through its returned text; an empty string means it was
                // written.
                string sChyba = NastaveniaOkien.m_Zapis(_kontext.p_CompanyDb, c_sOkno, dicNastavenie);
                if (sChyba.Length > 0) { m_Neulozilo(sChyba); }
            }
            catch (Exception err)
            {
                // Any unexpected failure in gathering or writing is shown the same way as a
                // reported write error.
                m_Neulozilo(err.Message);
            }
        }

        /// <summary>Nastavenie, ktoré sa nepodarilo uložiť, sa ohlási v okne aj v stavovom riadku SAPu.</summary>
        private void m_Neulozilo(string a_sPreco)
        {
            // The text goes to the window's status label and to the SAP status bar as a long
            // warning; either output may fail silently.
            string sStatus = "nastavenie okna sa neuložilo - " + a_sPreco;

            m_Caption("LBLVYS", sStatus);
            try { _app.StatusBar.SetText("eFAKTURA: " + sStatus, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Warning); }
            catch { }
        }

        /// <summary>
        /// Ukončenie okna: najprv uloženie nastavení (šírky sa z gridu zozbierajú PRED zatvorením),
        /// až potom Close.
        /// </summary>
        private void m_UkonciOkno()
        {
            // Saving runs first because it reads widths from the grid and the window width, which
            // are gone after Close.
            m_UlozNastavenie();
            try { _form.Close(); }
            catch { }
        }

        /// <summary>Kontrola, ktorá sa má vybrať pri otvorení okna.</summary>
        public string p_Kontrola { get; set; }

        /// <summary>
        /// When true, m_Otvor attaches m_ItemEvent to the application; when false, the caller must
        /// pass events to the public m_Udalost.
        /// </summary>
        public bool p_VlastneUdalosti { get; set; }

        /// <summary>
        /// When true, this object disposes the context in m_Odpoj, or in m_Otvor if the window was
        /// already open.
        /// </summary>
        public bool p_VlastnikKontextu { get; set; }

        /// <summary>IBAN nášho partnera pre kontrolu OP.</summary>
        public string p_NasIban
        {
            get { return _sNasIban; }
            // Null is stored as empty text, so Kontroly always receives a string.
            set { _sNasIban = (value ?? ""); }
        }

        /// <summary>
        /// Otvorí okno kontrol: prihlási udalosti (ak ich okno spracúva samo), pridá sa do filtra,
        /// postaví okno s kontrolou z <see cref="p_Kontrola"/>, spraví ju a ukáže okno.
        /// Keď je okno už otvorené (UniqueID = typ), len ho vyberie.
        /// </summary>
        public void m_Otvor()
        {
            SAPbouiCOM.Form fOtvorene = null;
            // Item throws when no form with this UID exists, which is how a missing window is
            // detected.
            try { fOtvorene = _app.Forms.Item(c_sTyp); }
            catch { }
            if (fOtvorene != null)
            {
                try { fOtvorene.Select(); }
                catch { }
                // tento objekt okno nedostane - kontext, ktorý mu patrí, sa hneď uvoľní
                if (p_VlastnikKontextu) { _kontext.Dispose(); }
                return;
            }

            try
            {
                // Subscribe only once; a second m_Otvor on the same object does not attach the
                // handler again.
                if (p_VlastneUdalosti && !_bOdoberam)
                {
                    _app.ItemEvent += m_ItemEvent;
                    _bOdoberam = true;
                }
                // The filter must include this form type before events of the new window are
                // raised.
                m_DoFiltra();
                m_Postav();
                // The first refresh runs while the window is still hidden, so the user sees it
                // already filled.
                m_Aktualizuj();
                _form.Visible = true;
            }
            catch
            {
                // On any failure the handler is detached and a half-built window closed before the
                // exception goes to the caller.
                m_Odpoj();
                try { if (_form != null) { _form.Close(); } }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Odhlási udalosti a uvoľní kontext, ak patrí oknu. Chodí pri FORM_CLOSE aj FORM_UNLOAD,
        /// druhé volanie už nič nepokazí.
        /// </summary>
        public void m_Odpoj()
        {
            // The flag is cleared before unsubscribing, so FORM_CLOSE followed by FORM_UNLOAD
            // detaches the handler only once.
            if (_bOdoberam)
            {
                _bOdoberam = false;
                try { _app.ItemEvent -= m_ItemEvent; }
                catch { }
            }
            // Runs on every call while the flag is true; the flag itself is not cleared here.
            if (p_VlastnikKontextu)
            {
                try { _kontext.Dispose(); }
                catch { }
            }
        }

        /// <summary>
        /// Odberateľ udalostí — chyba pri obsluhe sa zachytí a ukáže v stavovom riadku.
        /// </summary>
        private void m_ItemEvent(string a_sFormUid, ref SAPbouiCOM.ItemEvent a_ev, out bool a_bPokracovat)
        {
            // Set first so that an exception thrown by m_Udalost leaves SAP free to continue its
            // default handling.
            a_bPokracovat = true;
            try
            {
                // Counts only this window's events; m_Udalost itself filters out other forms.
                if (a_ev.FormTypeEx == c_sTyp) { _iUdalosti++; }
                a_bPokracovat = m_Udalost(ref a_ev);
            }
            catch (Exception err)
            {
                // Only the last message is kept; m_Aktualizuj appends it to the status bar text
                // after a successful refresh.
                _sChybaUdalosti = err.Message;
            }
        }

        /// <summary>
        /// Pridá do filtra SAPu udalosti tohto okna; bez filtra chodí všetko a netreba nič pridávať.
        /// </summary>
        private void m_DoFiltra()
        {
            try
            {
                // The outcome of each branch is recorded in _sFilter as readable text.
                SAPbouiCOM.EventFilters efil = _app.GetFilter();
                if (efil == null) { _sFilter = "GetFilter vrátil nič"; return; }

                // An empty filter means SAP sends every event, so no entries are needed.
                if (efil.Count == 0) { _sFilter = "žiadny filter – chodí všetko"; return; }

                _sFilter = "filter má " + efil.Count + " položiek, pridávam sa";

                // Every event type that m_Udalost handles must be listed, or SAP would not deliver
                // it under an active filter.
                foreach (SAPbouiCOM.BoEventTypes et in new SAPbouiCOM.BoEventTypes[]{
                    SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED,
                    SAPbouiCOM.BoEventTypes.et_COMBO_SELECT,
                    SAPbouiCOM.BoEventTypes.et_FORM_CLOSE,
                    SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD,
                    SAPbouiCOM.BoEventTypes.et_FORM_RESIZE,
                    SAPbouiCOM.BoEventTypes.et_DOUBLE_CLICK,
                    SAPbouiCOM.BoEventTypes.et_MATRIX_LINK_PRESSED })
                {
                    SAPbouiCOM.EventFilter evf;
                    // Item throws when the event type is not in the filter yet, so it is added
                    // instead; a null result is added too.
                    try { evf = efil.Item(et); }
                    catch { evf = efil.Add(et); }
                    if (evf == null) { evf = efil.Add(et); }

                    // Adds this form type to the event type; a failure for one event type does not
                    // stop the others.
                    try { evf.AddEx(c_sTyp); }
                    catch { }
                }

                // The changed filter takes effect only after it is set back on the application.
                _app.SetFilter(efil);

                _sFilter += " – hotovo";
            }
            catch (Exception err)
            {
                _sFilter = "filter zlyhal: " + err.Message;
            }
        }

        /// <summary>
        /// Builds the window hidden: creation parameters, size, controls, the grid, then the
        /// width-dependent layout.
        /// </summary>
        private void m_Postav()
        {
            SAPbouiCOM.FormCreationParams par =
                (SAPbouiCOM.FormCreationParams)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_FormCreationParams);
            // UniqueID equal to the type is what m_Otvor looks up to find an open window.
            par.UniqueID = c_sTyp;
            par.FormType = c_sTyp;
            par.BorderStyle = SAPbouiCOM.BoFormBorderStyle.fbs_Sizable;

            _form = _app.Forms.AddEx(par);

            _form.Title = "eFAKTURA - kontrola obchodných partnerov";
            _form.Left = 60;
            _form.Top = 40;
            // Width comes from saved settings, the screen, or the default; height is always
            // c_iVyskaOkna.
            _form.ClientWidth = m_SirkaOkna();
            _form.ClientHeight = c_iVyskaOkna;
            _form.Visible = false;   // ukáže sa až po zostavení

            m_Popisky();
            m_Prepinace();
            m_Tlacidla();
            m_Hladanie();
            _browse = new UiBrowse(_form, "GRID");
            // The grid starts at the left margin and is narrower than the client area by both
            // margins and eight more points, the same formula m_Rozlozenie uses.
            _browse.m_Vytvor(c_iOkraj, c_iGridTop, _form.ClientWidth - 2 * c_iOkraj - 8, c_iGridVyska);

            // Runs once here so controls fit the start width, and again on each resize.
            m_Rozlozenie();
        }

        /// <summary>
        /// Štartovacia šírka okna: uložená, inak tri štvrtiny pracovnej plochy (najmenej
        /// <see cref="c_iSirkaMin"/>), inak <see cref="c_iSirkaZaklad"/>.
        /// </summary>
        private int m_SirkaOkna()
        {
            // A saved width is used only if it is at least c_iSirkaMin; anything smaller or zero
            // falls back.
            if (_iSirkaOkna >= c_iSirkaMin) { return _iSirkaOkna; }

            try
            {
                int iPracovna = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
                // Example: a 1920-wide work area gives 1440; a 1024-wide one gives 768, raised to
                // the minimum 900.
                if (iPracovna > 0) { return Math.Max(c_iSirkaMin, iPracovna * 3 / 4); }
            }
            catch { }

            // Reached when the screen width cannot be read or is not positive.
            return c_iSirkaZaklad;
        }

        /// <summary>
        /// Mriežka, popisky a texty verzií sa prispôsobia aktuálnej šírke okna.
        /// </summary>
        private void m_Rozlozenie()
        {
            if (_form == null) { return; }

            try
            {
                int iSirka = _form.ClientWidth;
                // Narrower windows keep the previous layout instead of shrinking controls.
                if (iSirka < c_iSirkaMin) { return; }

                // Example: width 1180 gives a right edge of 1168, grid width 1160, header labels
                // 898, status label 1168 and version labels left at 924.
                int iPravyOkraj = iSirka - 2 * c_iOkraj;

                m_Polozka("GRID", iPravyOkraj - 8);

                int iVer1Left = iPravyOkraj - c_iSirkaVerzii - 20;
                // The four header lines are narrowed so they end before the version texts in the
                // top right.
                for (int i = 1; i <= 4; i++) { m_Polozka("LBL" + i, iVer1Left); }
                m_Polozka("LBLVYS", iPravyOkraj);

                // Version texts stay pinned to the right edge at their fixed width.
                m_PolozkaLeft("VER1", iSirka - c_iSirkaVerzii - c_iOkraj);
                m_PolozkaLeft("VER2", iSirka - c_iSirkaVerzii - c_iOkraj);
            }
            catch { }
        }

        private void m_Polozka(string a_sUid, int a_iWidth)
        {
            // Non-positive widths are skipped, and a missing item is ignored.
            try { if (a_iWidth > 0) { _form.Items.Item(a_sUid).Width = a_iWidth; } }
            catch { }
        }

        private void m_PolozkaLeft(string a_sUid, int a_iLeft)
        {
            // Non-positive positions are skipped, and a missing item is ignored.
            try { if (a_iLeft > 0) { _form.Items.Item(a_sUid).Left = a_iLeft; } }
            catch { }
        }

        /// <summary>Pevné texty okna: riadky hlavičky výpisu a verzie.</summary>
        private void m_Popisky()
        {
            // The four header lines start empty; m_Aktualizuj fills them from the check's header.
            m_Text("LBL1", 10, 6, c_iSirkaMin, "");
            m_Text("LBL2", 10, 22, c_iSirkaMin, "");
            m_Text("LBL3", 10, 38, c_iSirkaMin, "");
            m_Text("LBL4", 10, 54, c_iSirkaMin, "");

            // Starts at a fixed left position; m_Rozlozenie moves both version texts to the right
            // edge.
            m_Text("VER1", 920, 6, c_iSirkaVerzii,
                "jalmeDex    " + m_Verzia(typeof(Kontroly)));

            m_Text("VER2", 920, 22, c_iSirkaVerzii,
                "mineRel  " + m_Verzia(typeof(FormKontroly)));
        }

        /// <summary>
        /// Verzia zostavy, v ktorej je daný typ; pri chybe „?".
        /// </summary>
        private static string m_Verzia(Type a_typ)
        {
            // Reads the version of the assembly that holds the type; any failure, including a null
            // version, gives "?".
            try { return a_typ.Assembly.GetName().Version.ToString(); }
            catch { return "?"; }
        }

        /// <summary>Prepínače výpisu – voľba kontroly a jej cieľa.</summary>
        private void m_Prepinace()
        {
            SAPbouiCOM.Item item;

            // Check selector; its value drives which Kontroly method m_Aktualizuj calls and which
            // other selectors are visible.
            item = _form.Items.Add("CBKONT", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
            item.Left = 10;
            item.Top = c_iPasTop;
            item.Width = 170;
            item.Height = 16;
            item.DisplayDesc = true;
            SAPbouiCOM.ComboBox cbKontrola = (SAPbouiCOM.ComboBox)item.Specific;
            cbKontrola.ValidValues.Add("OP", "Obchodní partneri");
            cbKontrola.ValidValues.Add("OPA", "Adresy partnerov");
            cbKontrola.ValidValues.Add("NAS", "Naše údaje");
            cbKontrola.ValidValues.Add("DPH", "Daňové skupiny");
            cbKontrola.ValidValues.Add("SVC", "Stav služieb");
            cbKontrola.ValidValues.Add("OBJ", "Objemy dokladov");
            cbKontrola.ValidValues.Add("POK", "Register pokusov");
            cbKontrola.ValidValues.Add("ADR", "Adresáre a prístupy");
            cbKontrola.ValidValues.Add("ACL", "Oprávnenia adresárov");
            cbKontrola.ValidValues.Add("GEN", "Doklady na generovanie XML");
            cbKontrola.ValidValues.Add("ODS", "Doklady na odoslanie");
            cbKontrola.ValidValues.Add("STA", "Doklady na zistenie stavu");
            string sOtvor = m_KontrolaNaOtvorenie();
            // A code not in the combo, from a caller or stale settings, falls back to OP so Select
            // never gets an unknown value.
            if (sOtvor != "NAS" && sOtvor != "DPH" && sOtvor != "SVC" && sOtvor != "OBJ" && sOtvor != "POK"
                && sOtvor != "GEN" && sOtvor != "ODS" && sOtvor != "STA" && sOtvor != "ADR" && sOtvor != "ACL" && sOtvor != "OPA")
            {
                sOtvor = "OP";
            }
            cbKontrola.Select(sOtvor, SAPbouiCOM.BoSearchKey.psk_ByValue);

            // Range of partners; shown for the partner check and the partner address check.
            item = _form.Items.Add("CBROZ", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
            item.Left = 190;
            item.Top = c_iPasTop;
            item.Width = 230;
            item.Height = 16;
            item.DisplayDesc = true;
            SAPbouiCOM.ComboBox cbRozsah = (SAPbouiCOM.ComboBox)item.Specific;
            cbRozsah.ValidValues.Add("A", "aktívni odberatelia");
            cbRozsah.ValidValues.Add("N", "neaktívni odberatelia");
            cbRozsah.ValidValues.Add("V", "všetci — aktívni aj neaktívni");
            cbRozsah.ValidValues.Add("T", "len so záznamom v @CALLAZA_FXMLIO");
            cbRozsah.Select("A", SAPbouiCOM.BoSearchKey.psk_ByValue);

            // Filter between rows with a finding and all rows; shown for partners, addresses and
            // tax groups.
            item = _form.Items.Add("CBVYP", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
            item.Left = 430;
            item.Top = c_iPasTop;
            item.Width = 145;
            item.Height = 16;
            item.DisplayDesc = true;
            SAPbouiCOM.ComboBox cbVypis = (SAPbouiCOM.ComboBox)item.Specific;
            cbVypis.ValidValues.Add("C", "len s nálezom");
            cbVypis.ValidValues.Add("V", "všetci");
            cbVypis.Select("C", SAPbouiCOM.BoSearchKey.psk_ByValue);

            // Period mode for the document volume check; visible only together with the start
            // date.
            item = _form.Items.Add("CBOBD", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
            item.Left = 700;
            item.Top = c_iPasTop;
            item.Width = 240;
            item.Height = 16;
            item.DisplayDesc = true;
            SAPbouiCOM.ComboBox cbObdobie = (SAPbouiCOM.ComboBox)item.Specific;
            cbObdobie.ValidValues.Add("R", "po rokoch");
            cbObdobie.ValidValues.Add("M", "po mesiacoch, so súčtom za rok");
            cbObdobie.ValidValues.Add("Y", "rovnaké obdobia — 1.1. až dnes, po rokoch");
            cbObdobie.Select("R", SAPbouiCOM.BoSearchKey.psk_ByValue);

            m_Text("LBLOD", 950, 79, 95, "Od (RRRRMMDD)");

            item = _form.Items.Add("EDOD", SAPbouiCOM.BoFormItemTypes.it_EDIT);
            item.Left = 1050;
            item.Top = c_iPasTop;
            item.Width = 90;
            item.Height = 16;
            ((SAPbouiCOM.EditText)item.Specific).Value = new DateTime(DateTime.Now.Year - 3, 1, 1).ToString("yyyyMMdd");
        }

        /// <summary>Ovládacie tlačidlá a stavový riadok.</summary>
        private void m_Tlacidla()
        {
            // Refresh button; m_Udalost runs m_Aktualizuj when it is pressed.
            SAPbouiCOM.Item item = _form.Items.Add("BTNAKT", SAPbouiCOM.BoFormItemTypes.it_BUTTON);
            item.Left = 590;
            item.Top = c_iPasTop - 1;
            item.Width = c_iHladanieTop;
            item.Height = 19;
            ((SAPbouiCOM.Button)item.Specific).Caption = "Aktualizuj";

            // Status label that shows row counts, errors, warnings and search results below the
            // grid.
            m_Text("LBLVYS", 10, c_iStavTop, 1160, "");

            item = _form.Items.Add("BUKON", SAPbouiCOM.BoFormItemTypes.it_BUTTON);
            item.Left = 10;
            item.Top = c_iTlacTop;
            item.Width = 90;
            item.Height = 19;
            ((SAPbouiCOM.Button)item.Specific).Caption = "Ukonči";
        }

        /// <summary>Riadok hľadania nad mriežkou.</summary>
        private void m_Hladanie()
        {
            // Search row: text box, find-next button and a hint; m_Hladaj reads the text box.
            m_Text("LBLHL", 10, 103, 50, "Hľadaj");

            SAPbouiCOM.Item item = _form.Items.Add("EDHL", SAPbouiCOM.BoFormItemTypes.it_EDIT);
            item.Left = 65;
            item.Top = c_iHladanieTop;
            item.Width = 240;
            item.Height = 16;

            item = _form.Items.Add("BTNHL", SAPbouiCOM.BoFormItemTypes.it_BUTTON);
            item.Left = 315;
            item.Top = c_iHladanieTop - 1;
            item.Width = 90;
            item.Height = 19;
            ((SAPbouiCOM.Button)item.Specific).Caption = "Hľadaj ďalší";

            m_Text("LBLHLN", 415, 103, 740, "— označí prvý riadok, kde sa text nájde; ďalší klik hľadá ďalej, na konci začne odznova");
        }

        /// <summary>
        /// Adds a static text item with a fixed height of 14; the UID must be unique in the form.
        /// </summary>
        private void m_Text(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAPbouiCOM.Item item = _form.Items.Add(a_sUid, SAPbouiCOM.BoFormItemTypes.it_STATIC);
            item.Left = a_iLeft;
            item.Top = a_iTop;
            item.Width = a_iWidth;
            item.Height = 14;
            ((SAPbouiCOM.StaticText)item.Specific).Caption = a_sText;
        }

        /// <summary>COLORREF pre farbu textu riadka — zelená OK, červená chyba, oranžová varovanie.</summary>
        private static IDictionary<string, int> m_FarbyZavaznosti()
        {
            // Keys are severity values in the Závažnosť column; VAROVANIE and POZOR share the same
            // color. A new dictionary is built on each call.
            return new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "OK", 0x008000 },
                { "CHYBA", 0x0000C0 },
                { "VAROVANIE", 0x0078DC },
                { "POZOR", 0x0078DC }
            };
        }

        /// <summary>COLORREF pre farbu textu riadka vo výpise oprávnení adresárov.</summary>
        private static IDictionary<string, int> m_FarbyAcl()
        {
            // Keys are values of the hidden Farba column in the directory permissions listing.
            return new Dictionary<string, int>(StringComparer.Ordinal)
            {
                { "NASA", 0x008000 },
                { "ZAKAZ", 0x0000C0 }
            };
        }

        /// <summary>
        /// Šírky stĺpcov mriežky podľa kontroly — uložené šírky prepíšu štandardné.
        /// Vráti true, ak pre kontrolu uložené šírky nie sú.
        /// </summary>
        private bool m_Sirky(string a_sKontrola)
        {
            // Hidden and checkbox lists are cleared first because m_SirkyZaklad only adds to them;
            // otherwise entries from the previous check would stay.
            _browse.p_SkryteStlpce.Clear();
            _browse.p_ZaskrtavacieStlpce.Clear();

            Dictionary<string, int> dicSirky = new Dictionary<string, int>(StringComparer.Ordinal);
            // Default widths for every known column of the check; saved widths are then merged
            // over them.
            m_SirkyZaklad(a_sKontrola, dicSirky);

            string sUlozene;
            // A missing or empty width string counts as new; the caller then stretches the grid to
            // the window width.
            bool bNove = !_dicSirkyKontrol.TryGetValue(a_sKontrola ?? "", out sUlozene) || (sUlozene ?? "").Length == 0;
            // Parsed saved widths overwrite the matching defaults, and columns without a default
            // keep their saved width too.
            if (!bNove) { NastaveniaOkien.m_SirkyZRetazca(sUlozene, dicSirky); }

            // The grid gets a fresh width set, so widths of the previous check do not carry over.
            _browse.p_Sirky.Clear();
            foreach (KeyValuePair<string, int> par in dicSirky)
            {
                _browse.p_Sirky[par.Key] = par.Value;
            }
            return bNove;
        }

        /// <summary>
        /// Every check gets a Závažnosť width; the final branch covers OP and every other code not
        /// named above.
        /// </summary>
        private void m_SirkyZaklad(string a_sKontrola, Dictionary<string, int> a_dic)
        {
            a_dic["Závažnosť"] = 60;

            if (a_sKontrola == "NAS")
            {
                a_dic["Význam"] = 180;
                a_dic["Default pole"] = 170;
                a_dic["Hodnota"] = 260;
                a_dic["Premapovaná"] = 200;
                a_dic["Berie sa z"] = 280;
            }
            else if (a_sKontrola == "OPA")
            {
                a_dic["KódOP"] = 80;
                a_dic["Názov"] = 180;
                a_dic["Typ adresy"] = 80;
                a_dic["Predvolená"] = 70;
                a_dic["Názov adresy"] = 260;
                a_dic["Ulica"] = 200;
                a_dic["PSČ"] = 60;
                a_dic["Mesto"] = 140;
                a_dic["Krajina"] = 55;
                a_dic["GLN"] = 110;
                a_dic["Chýb"] = 50;
                a_dic["Čo chýba"] = 280;
                // ObjTyp is given zero width and hidden for the address listing.
                a_dic["ObjTyp"] = 0;
                _browse.p_SkryteStlpce.Add("ObjTyp");
                _browse.p_ZaskrtavacieStlpce.Add("Predvolená");
            }
            else if (a_sKontrola == "OBJ")
            {
                a_dic["Obdobie"] = 95;
                a_dic["SPOLU O"] = 75;
                a_dic["SPOLU D"] = 75;
                a_dic["SPOLU"] = 75;
            }
            else if (a_sKontrola == "SVC")
            {
                a_dic["Rola"] = 80;
                a_dic["Stav"] = 200;
                a_dic["Ticho (min)"] = 70;
                a_dic["Do ďalšieho"] = 110;
                a_dic["Väzby"] = 55;
                a_dic["Odoslanie"] = 70;
                a_dic["Generovanie"] = 80;
                a_dic["Stav sprá."] = 70;
                a_dic["Príjem"] = 55;
                a_dic["Čo robí"] = 240;
                a_dic["Stroj"] = 110;
                a_dic["Verzia"] = 80;
                a_dic["Posledný beh"] = 130;
                _browse.p_ZaskrtavacieStlpce.Add("Väzby");
                _browse.p_ZaskrtavacieStlpce.Add("Odoslanie");
                _browse.p_ZaskrtavacieStlpce.Add("Generovanie");
                _browse.p_ZaskrtavacieStlpce.Add("Stav sprá.");
                _browse.p_ZaskrtavacieStlpce.Add("Príjem");
            }
            else if (a_sKontrola == "ADR")
            {
                a_dic["Konto"] = 170;
                a_dic["Overenie"] = 110;
                a_dic["Čítanie"] = 110;
                a_dic["Zápis"] = 110;
                a_dic["Adresár"] = 440;
                a_dic["Odkiaľ"] = 300;
            }
            else if (a_sKontrola == "ACL")
            {
                a_dic["Adresár"] = 400;
                a_dic["Konto alebo skupina"] = 220;
                a_dic["Práva"] = 180;
                a_dic["Typ"] = 80;
                a_dic["Dedené"] = 60;
                a_dic["Naša služba"] = 80;
                a_dic["Odkiaľ"] = 260;
                // The Farba column drives text colors in m_Aktualizuj but is not shown.
                _browse.p_SkryteStlpce.Add("Farba");
            }
            else if (a_sKontrola == "DPH")
            {
                a_dic["Kód"] = 70;
                a_dic["Názov"] = 220;
                a_dic["Sadzba"] = 60;
                a_dic["Platnosť od"] = 90;
                a_dic["Kategória PEPPOL"] = 90;
                a_dic["Dôvod oslobodenia"] = 260;
                a_dic["Čo chýba"] = 360;
            }
            else
            {
                a_dic["KódOP"] = 80;
                a_dic["Názov"] = 180;
                a_dic["IČO"] = 70;
                a_dic["DIČ"] = 80;
                a_dic["IČ DPH"] = 90;
                a_dic["Fakturačná adresa"] = 190;
                a_dic["GLN fakt."] = 95;
                a_dic["Dodacia adresa"] = 190;
                a_dic["GLN dod."] = 95;
                a_dic["Plat. podm."] = 60;
                a_dic["Plat. metóda"] = 70;
                a_dic["IBAN na karte"] = 160;
                a_dic["Chýb"] = 40;
                a_dic["Čo chýba"] = 400;
                a_dic["Návrh"] = 150;
                // The partner listing also hides ObjTyp but gives it no width.
                _browse.p_SkryteStlpce.Add("ObjTyp");
            }
        }

        /// <summary>Načítanie výpisu podľa aktuálnych prepínačov.</summary>
        public void m_Aktualizuj()
        {
            // Nothing to refresh before m_Postav has created the form.
            if (_form == null) { return; }

            // Šírky práve otvoreného gridu sa zapamätajú pred jeho vyčistením
            m_ZapamatajSirkyGridu();

            _iNajdeny = -1;   // nový výpis sa prehľadáva odznova
            _sUidCislo = "";

            // Freezing stops redraw during the rebuild; the finally block unfreezes even after the
            // early returns below.
            _form.Freeze(true);
            try
            {
                // An unreadable combo gives an empty code, which reaches the partner check below.
                string sKontrola = m_Combo("CBKONT");

                // oprávnenie sa overuje pred každým spustením, nie len pri otvorení okna
                if (!_kontext.m_Opravnenia().m_Smie(Opravnenia.m_KlucKontroly(sKontrola)))
                {
                    string sNeopravnene = Texty.m_T("Nemáte oprávnenie na túto kontrolu.");

                    _sKontrolaVGride = "";   // vyčistený grid nepatrí žiadnej kontrole
                    // The grid and header lines are cleared so no data from the previous check
                    // stays visible.
                    _browse.m_Vycisti();
                    for (int iRiadok = 0; iRiadok < 4; iRiadok++) { m_Caption("LBL" + (iRiadok + 1), ""); }
                    m_Caption("LBLVYS", sNeopravnene);
                    _app.StatusBar.SetText("eFAKTURA: " + sNeopravnene, SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                    return;
                }

                bool bSluzby = sKontrola == "SVC";
                bool bObjemy = sKontrola == "OBJ";
                bool bDph = sKontrola == "DPH";
                bool bPokusy = sKontrola == "POK";
                bool bGeneruj = sKontrola == "GEN";
                bool bOdosli = sKontrola == "ODS";
                bool bStav = sKontrola == "STA";
                bool bAdresare = sKontrola == "ADR";
                bool bOpravnenia = sKontrola == "ACL";

                bool bAdresyPartnera = sKontrola == "OPA";

                // viditeľnosť prepínačov podľa kontroly
                bool bFilter = sKontrola != "NAS" && !bDph && !bSluzby && !bObjemy && !bPokusy && !bGeneruj && !bOdosli && !bStav && !bAdresare && !bOpravnenia && !bAdresyPartnera;
                // Visibility is reset on every refresh, so selectors of the previous check
                // disappear when switching.
                m_Viditelny("CBROZ", bFilter || bAdresyPartnera);
                m_Viditelny("CBVYP", bFilter || bDph || bAdresyPartnera);
                m_Viditelny("CBOBD", bObjemy);
                m_Viditelny("LBLOD", bObjemy);
                m_Viditelny("EDOD", bObjemy);

                // A new Kontroly is built each time and given the current selector values, sorting
                // and the selected partner.
                Kontroly kon = new Kontroly(_kontext);
                kon.p_NasIban = _sNasIban;
                kon.p_Rozsah = m_Combo("CBROZ");
                kon.p_Vypis = m_Combo("CBVYP");
                // The partner code is passed only to the address check; every other check gets
                // empty text.
                kon.p_KodPartnera = bAdresyPartnera ? _sKodPartnera : "";
                kon.p_Zoradenie = _sZoradenie;
                kon.p_ZoradenieZostupne = _bZostupne;

                // Widths are set before the fill so the grid gets them for the new columns; the
                // result decides whether to stretch later.
                bool bSirkyNove = m_Sirky(sKontrola);
                kon.p_ObjemyRezim = m_Combo("CBOBD");
                kon.p_ObjemyOd = m_Edit("EDOD");

                // One method per check; NAS and any code not matched earlier end in m_NaseUdaje.
                KontrolaVysledok res = bFilter ? kon.m_Partneri()
                    : bAdresyPartnera ? kon.m_AdresyPartnera()
                    : bDph ? kon.m_DanoveSkupiny()
                    : bSluzby ? kon.m_Sluzby()
                    : bObjemy ? kon.m_Objemy()
                    : bPokusy ? kon.m_Pokusy()
                    : bGeneruj ? kon.m_NaGenerovanie()
                    : bOdosli ? kon.m_NaOdoslanie()
                    : bStav ? kon.m_NaZistenieStavu()
                    : bAdresare ? kon.m_Adresare()
                    : bOpravnenia ? kon.m_Opravnenia()
                    : kon.m_NaseUdaje();

                _form.Title = "eFAKTURA - " + res.p_Nazov;

                for (int i = 0; i < 4; i++)
                {
                    // Header lines beyond the result's count are cleared; lines beyond four are
                    // not shown.
                    m_Caption("LBL" + (i + 1), i < res.p_Hlavicka.Count ? res.p_Hlavicka[i] : "");
                }

                _browse.m_Vycisti();   // výpis starej kontroly nesmie ostať pri nových stĺpcoch

                // hotové riadky sa plnia priamo, inak sa výpis načíta cez SQL
                List<string> alMeny = m_MenaStlpcov(res);
                // Results with ready rows fill the grid directly by column name; others give an
                // SQL query that the grid runs itself. An empty return means success.
                string sChyba = res.p_RiadkyHotove
                    ? _browse.m_NaplnRiadky(alMeny, res.p_Riadky)
                    : _browse.m_Napln(res.p_Sql);
                // Recorded even when the fill reports an error, so the widths then on screen are
                // saved under this check.
                _sKontrolaVGride = sKontrola ?? "";

                if (sChyba.Length > 0)
                {
                    m_Caption("LBLVYS", sChyba);
                    _app.StatusBar.SetText("eFAKTURA: " + sChyba, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                    return;
                }

                // With no rows, the first warning replaces the usual counts, since it explains the
                // empty result.
                if (res.p_Riadky.Count == 0 && res.p_Varovania.Count > 0)
                {
                    // varovanie vysvetľuje prázdny výpis
                    m_Caption("LBLVYS", res.p_Varovania[0]);
                    _app.StatusBar.SetText("eFAKTURA: " + res.p_Varovania[0], SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                    return;
                }

                // bez uložených šírok sa mriežka roztiahne na šírku okna
                if (bSirkyNove)
                {
                    _browse.m_RoztiahniNaSirku();
                }

                if (bFilter || bAdresyPartnera)
                {
                    // Partner listings get a link on KódOP; it is not among the columns m_Udalost
                    // opens documents from.
                    _browse.m_Odkaz("KódOP", "2");
                }

                if (bGeneruj || bOdosli || bStav)
                {
                    _browse.m_Odkaz("Číslo", "13");
                    // For document listings the UID of the Číslo column is stored; a link click
                    // there opens the document in m_Udalost.
                    _sUidCislo = _browse.m_UidStlpca("Číslo");
                }

                if (bPokusy)
                {
                    _browse.m_Odkaz("DocEntry", "13");
                    _sUidCislo = _browse.m_UidStlpca("DocEntry");
                }

                // A Farba column takes priority; otherwise rows are colored by severity if that
                // column exists.
                if (_browse.m_MaStlpec("Farba"))
                {
                    _browse.m_ZafarbiPismo("Farba", m_FarbyAcl());
                }
                else if (_browse.m_MaStlpec("Závažnosť"))
                {
                    _browse.m_ZafarbiPismo("Závažnosť", m_FarbyZavaznosti());
                }

                // The first warning, if any, is appended after the counts.
                string sVar = (res.p_Varovania.Count > 0 ? "   " + res.p_Varovania[0] : "");

                // Example: 12 rows, 3 CHYBA and 1 POZOR sorted descending by Názov gives "riadkov
                // 12,  chýb 3,  upozornení 1   |  zoradené podľa "Názov" zostupne".
                string sStav = "riadkov " + _browse.p_PocetRiadkov
                    + ",  chýb " + res.m_Pocet("CHYBA")
                    + ",  upozornení " + res.m_Pocet("POZOR")
                    + (_sZoradenie.Length > 0
                        ? "   |  zoradené podľa \"" + _sZoradenie + "\"" + (_bZostupne ? " zostupne" : " vzostupne")
                        : (bFilter || bAdresyPartnera || bDph || sKontrola == "NAS"
                            ? "   |  triedenie: klik na hlavičku stĺpca"
                            : ""))
                    + sVar;

                m_Caption("LBLVYS", sStav);
                // A failure caught earlier in the event handler is appended here, so it is
                // reported on the next successful refresh.
                _app.StatusBar.SetText("eFAKTURA: " + sStav
                    + (_sChybaUdalosti.Length > 0 ? ", CHYBA: " + _sChybaUdalosti : ""), SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
            }
            catch (Exception err)
            {
                // Any exception in the refresh is shown in the status bar; the grid keeps whatever
                // state it reached.
                _app.StatusBar.SetText("eFAKTURA: kontrola spadla - " + err.Message,
                    SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
            finally
            {
                _form.Freeze(false);
            }
        }

        /// <summary>
        /// Obsluha udalostí okna — false znamená, že SAP udalosť ďalej nespracuje.
        /// </summary>
        public bool m_Udalost(ref SAPbouiCOM.ItemEvent a_ev)
        {
            // Events of other windows pass through untouched; SAP continues with them.
            if (a_ev.FormTypeEx != c_sTyp) { return true; } // udalosť iného okna

            // pred SAPom: odkaz v stĺpci s číslom otvorí doklad
            if (a_ev.BeforeAction && a_ev.EventType == SAPbouiCOM.BoEventTypes.et_MATRIX_LINK_PRESSED
                && a_ev.ItemUID == "GRID" && _sUidCislo.Length > 0 && a_ev.ColUID == _sUidCislo)
            {
                // Handled before SAP acts, and false cancels SAP's own handling of the link click;
                // m_RiadokDat maps the grid row to a data row.
                m_OtvorDoklad(_browse.m_RiadokDat(a_ev.Row));
                return false;
            }

            // ďalej len udalosti po akcii
            if (a_ev.BeforeAction) { return true; }

            // On resize the controls are laid out again and the grid stretched, whether or not
            // widths were saved.
            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_RESIZE)
            {
                m_Rozlozenie();
                _browse.m_RoztiahniNaSirku();
                return true;
            }

            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD
                || a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_CLOSE)
            {
                // Both close events detach the handler; the window's settings are saved only
                // through the Ukonči button.
                m_Odpoj();
                return true;
            }

            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "BTNAKT")
            {
                m_Aktualizuj();
                return false;
            }

            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "BTNHL")
            {
                m_Hladaj();
                return false;
            }

            // Only data rows (Row >= 0) in the OP listing switch to that partner's addresses.
            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_DOUBLE_CLICK && a_ev.ItemUID == "GRID"
                && a_ev.Row >= 0 && m_Combo("CBKONT") == "OP")
            {
                // m_RiadokDat maps the clicked grid row to a data row; m_UkazAdresy ignores
                // negative rows.
                m_UkazAdresy(_browse.m_RiadokDat(a_ev.Row));
                return false;
            }

            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "BUKON")
            {
                // Settings are saved and the window closed; the close event then detaches the
                // handler.
                m_UkonciOkno();
                return false;
            }

            // klik na hlavičku stĺpca — triedenie
            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "GRID" && a_ev.Row < 0)
            {
                // A header click carries Row below zero and the column's UID, which is checked
                // against the grid's columns.
                string sStlpec = (a_ev.ColUID ?? "").Trim();
                string sTriedka = m_Combo("CBKONT");

                // Only these checks accept sorting; the rest keep their fixed row order and get a
                // message instead.
                if (sTriedka != "OP" && sTriedka != "DPH" && sTriedka != "NAS" && sTriedka != "OPA")
                {
                    m_Caption("LBLVYS", "Triedenie klikom na hlavičku v tomto výpise nie je — riadky sa neskladajú dotazom. Poradie je dané napevno.");
                    return false;
                }

                if (sStlpec.Length > 0 && _browse.m_MaStlpec(sStlpec))
                {
                    // Example: clicking Názov twice flips ascending to descending; then clicking
                    // IČO sorts IČO ascending.
                    _bZostupne = sStlpec == _sZoradenie ? !_bZostupne : false;
                    _sZoradenie = sStlpec;
                    m_Aktualizuj();
                }
                return false;
            }

            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_COMBO_SELECT) // ostatné prvky formulára si výpis nemenia
            {
                if ((a_ev.ItemUID == "CBROZ" || a_ev.ItemUID == "CBVYP"
                    || a_ev.ItemUID == "CBKONT" || a_ev.ItemUID == "CBOBD"))
                {
                    // Set by m_UkazAdresy while it selects a value in code, so this handler
                    // neither refreshes nor clears the partner code it just set.
                    if (_bPrepinamSam) { return false; }

                    if (a_ev.ItemUID == "CBKONT")
                    {
                        // nová kontrola začína bez triedenia a bez vybraného partnera
                        _sZoradenie = "";
                        _bZostupne = false;
                        _sKodPartnera = "";
                    }

                    // Any selector change reruns the check; returning false ends SAP's handling of
                    // the selection.
                    m_Aktualizuj();
                    return false;
                }
            }

            // Every other event is left to SAP.
            return true;
        }

        /// <summary>
        /// Hľadanie vo výpise — ďalší klik s rovnakým textom hľadá ďalej, na konci začne od začiatku.
        /// </summary>
        private void m_Hladaj()
        {
            string sText = m_Edit("EDHL");
            // Empty search text only shows a hint; the previous search position stays.
            if (sText == "") { m_Caption("LBLVYS", "Hľadaj: napíš, čo sa má nájsť."); return; }

            // Example: the same text after a hit at row 4 searches from row 5; new text searches
            // from row 0.
            int iOd = (string.Equals(sText, _sHladane, StringComparison.Ordinal) ? _iNajdeny + 1 : 0);
            _sHladane = sText;

            int iRyk = _browse.m_Najdi(sText, iOd);
            // When nothing turns up after the last hit, the search wraps to the top once.
            if (iRyk < 0 && iOd > 0) { iRyk = _browse.m_Najdi(sText, 0); }   // koniec výpisu → od začiatku
            // Stored even when not found, so -1 makes the next search start from row 0.
            _iNajdeny = iRyk;

            if (iRyk < 0)
            {
                m_Caption("LBLVYS", "Hľadaj \"" + sText + "\": nenašlo sa nič.");
                _app.StatusBar.SetText("eFAKTURA: \"" + sText + "\" sa vo výpise nenašlo.", SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                return;
            }

            _browse.m_VyberRiadok(iRyk);
            // The shown row number is one-based: index 0 is reported as "riadok 1".
            m_Caption("LBLVYS", "Hľadaj \"" + sText + "\": riadok " + (iRyk + 1) + " z " + _browse.p_PocetRiadkov + ".");
        }

        /// <summary>Prepne výpis na adresy partnera z daného riadku.</summary>
        private void m_UkazAdresy(int a_iRiadokDat)
        {
            // Negative rows come from clicks outside the data and are ignored.
            if (a_iRiadokDat < 0) { return; }

            // The partner code must be in the KódOP column of the clicked row; empty means nothing
            // to show.
            string sKodOP = (_browse.m_Hodnota(a_iRiadokDat, "KódOP") ?? "").Trim();
            if (sKodOP.Length == 0) { m_Caption("LBLVYS", "Adresy: v riadku nie je kód partnera."); return; }

            // Sorting is reset because address columns differ from partner columns.
            _sKodPartnera = sKodOP;
            _sZoradenie = "";
            _bZostupne = false;
            _bPrepinamSam = true;  // výber v prepínači nespustí výpočet, spraví sa až nižšie
            // Switching the combo to OPA makes m_Aktualizuj run the address check for
            // _sKodPartnera.
            try { ((SAPbouiCOM.ComboBox)_form.Items.Item("CBKONT").Specific).Select("OPA", SAPbouiCOM.BoSearchKey.psk_ByValue); }
            catch (Exception err)
            {
                // On failure the partner code is dropped so a later refresh does not filter by it.
                _sKodPartnera = "";
                m_Caption("LBLVYS", "Adresy sa nedajú otvoriť - " + err.Message);
                return;
            }
            finally { _bPrepinamSam = false; }

            // Refresh runs once, after the combo shows OPA and the partner code is set.
            m_Aktualizuj();
        }

        /// <summary>Otvorí v SAPe doklad z riadku výpisu (DocEntry + Typ).</summary>
        private void m_OtvorDoklad(int a_iRiadokDat)
        {
            if (a_iRiadokDat < 0) { return; }

            // The document type comes from ObjType, or from Typ dokladu when that column is empty
            // or absent.
            string sTyp = (_browse.m_Hodnota(a_iRiadokDat, "ObjType") ?? "").Trim();
            if (sTyp.Length == 0) { sTyp = (_browse.m_Hodnota(a_iRiadokDat, "Typ dokladu") ?? "").Trim(); }

            int iTyp;
            // Unparsable type or entry becomes zero and is rejected below.
            if (!Int32.TryParse(sTyp, out iTyp)) { iTyp = 0; }
            int iDocEntry;
            if (!Int32.TryParse((_browse.m_Hodnota(a_iRiadokDat, "DocEntry") ?? "").Trim(), out iDocEntry)) { iDocEntry = 0; }

            // Both a positive document type and a positive DocEntry are required to open a form.
            if (iTyp <= 0 || iDocEntry <= 0)
            {
                _app.StatusBar.SetText("eFAKTURA: riadok nemá typ dokladu ani DocEntry, nie je kam skočiť.",
                    SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
                return;
            }

            // The type number is cast to the SAP form object enum and the entry passed as the key
            // text.
            try { _app.OpenForm((SAPbouiCOM.BoFormObjectEnum)iTyp, "", iDocEntry.ToString(CultureInfo.InvariantCulture)); }
            catch (Exception err)
            {
                _app.StatusBar.SetText("eFAKTURA: doklad sa nepodarilo otvoriť - " + err.Message,
                    SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
        }

        private string m_Combo(string a_sUid)
        {
            try
            {
                SAPbouiCOM.ComboBox cb = (SAPbouiCOM.ComboBox)_form.Items.Item(a_sUid).Specific;
                // Returns the value, not the description, of the selected entry; empty when
                // nothing is selected or the item is missing.
                return cb.Selected == null ? "" : cb.Selected.Value;
            }
            catch { return ""; }
        }

        /// <summary>Mená stĺpcov výsledku v ich poradí.</summary>
        private static List<string> m_MenaStlpcov(KontrolaVysledok a_res)
        {
            // Column names in result order, used to match ready rows to grid columns.
            List<string> al = new List<string>();
            foreach (KontrolaStlpec st in a_res.p_Stlpce) { al.Add(st.p_Meno); }
            return al;
        }

        private string m_Edit(string a_sUid)
        {
            try
            {
                // Value is trimmed; a missing item or wrong type gives empty text.
                return ((SAPbouiCOM.EditText)_form.Items.Item(a_sUid).Specific).Value.Trim();
            }
            catch { return ""; }
        }

        private void m_Viditelny(string a_sUid, bool a_b)
        {
            try
            {
                // A missing item is ignored, so visibility changes never break a refresh.
                _form.Items.Item(a_sUid).Visible = a_b;
            }
            catch { }
        }

        private void m_Caption(string a_sUid, string a_sText)
        {
            // A missing label or wrong item type is ignored, which also makes calls before
            // m_Postav harmless.
            try
            {
                ((SAPbouiCOM.StaticText)_form.Items.Item(a_sUid).Specific).Caption = a_sText;
            }
            catch { }
        }
    }
}
