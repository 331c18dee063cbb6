/*
 * Builds and runs an SAP UI form that installs or updates the shared ePoštári database, writes the
 * rules and converters into the company database, and stores an operating account in the settings.
 * Item events reach m_ItemEvent and m_Udalost, which send each button to an action: m_Zisti,
 * m_Struktura, m_Dodavka, m_LenPravidla, m_VratZoZalohy, or the full run m_Aktualizuj. Each action
 * collects a report in a StringBuilder and passes it to m_Log, which writes it to the on-screen
 * log and to a log file. Connections come from m_Spojenie and m_SpojenieNaZapis, which reuse or
 * replace the extra login held in _conNavyse. Failure is tracked in _bZlyhalo, set by every m_Log
 * call that carries a verdict, and m_Aktualizuj reads it between steps. m_Otvor must run first,
 * and m_Odpoj undoes its work when the form unloads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using SAP = SAPbouiCOM;

namespace CALLAZA.EFAKTURY.Ui
{

    /// <summary>
    /// Okno inštalácie a aktualizácie spoločnej databázy ePoštárov:
    /// štruktúra, dodávka údajov, pravidlá a prevodníky vo firemnej databáze,
    /// prevádzkové konto a návrat zo zálohy.
    /// </summary>
    public partial class FormInstalacia
    {
        /// <summary>
        /// Used as the form's UniqueID and FormType, as the entry added to the event filter, and as
        /// the test in m_Udalost that ignores events of other forms. Because the UniqueID is fixed,
        /// m_Otvor can find an already open instance by it and only selects that one.
        /// </summary>
        private const string c_sTyp = "CALLAZA_INST";

        private readonly SAP.Application _app;
        /// <summary>
        /// Shared with the caller unless p_VlastnikKontextu is set; only in that case do m_Otvor
        /// and m_Odpoj dispose it.
        /// </summary>
        private readonly EfakturaKontext _kontext;
        private SAP.Form _form;
        /// <summary>
        /// True while m_ItemEvent is attached to _app.ItemEvent. It prevents a second subscription
        /// in m_Otvor and lets m_Odpoj detach the handler only once.
        /// </summary>
        private bool _bOdoberam = false;

        /// <summary>Pripojenie získané prihlásením navyše; okno ho samo zatvára.</summary>
        private IDbConnection _conNavyse = null;

        /// <summary>Keď áno, okno ukáže aj cesty k podkladom a tlačidlá jednotlivých krokov.</summary>
        private bool _bLadenie = false;

        /// <summary>true (predvolene) - okno spracúva svoje udalosti samo.</summary>
        public bool p_VlastneUdalosti { get; set; }

        /// <summary>true = okno kontext vlastní; false (predvolene) = kontext dostalo od volajúceho.</summary>
        public bool p_VlastnikKontextu { get; set; }

        /// <summary>Ladiaci režim - polia s cestami a tlačidlá jednotlivých krokov.</summary>
        public bool p_Ladenie
        {
            get { return _bLadenie; }
            set { _bLadenie = value; }
        }

        /// <summary>
        /// Otvorí okno: prihlási udalosti (ak ich okno spracúva samo), pridá sa do filtra,
        /// postaví okno s prvým výpisom a ukáže ho. Keď je už otvorené, len ho vyberie.
        /// </summary>
        public void m_Otvor()
        {
            // Forms.Item throws when no form has this UniqueID, so the swallowed exception leaves
            // oOtvorene null, which here means the form is not open yet.
            SAP.Form oOtvorene = null;
            try { oOtvorene = _app.Forms.Item(c_sTyp); }
            catch { }
            if (oOtvorene != null)
            {
                try { oOtvorene.Select(); }
                catch { }
                // Tento objekt okno nedostane - kontext, ktorý mu patrí, sa hneď uvoľní.
                if (p_VlastnikKontextu) _kontext.Dispose();
                return;
            }

            // If subscribing, filtering or building fails, the catch detaches the handler, closes
            // any half-built form and rethrows. The caller then sees the error and no handler
            // stays attached to the application.
            try
            {
                if (p_VlastneUdalosti && !_bOdoberam)
                {
                    _app.ItemEvent += m_ItemEvent;
                    _bOdoberam = true;
                }
                m_DoFiltra();
                m_Postav();
                _form.Visible = true;
            }
            catch
            {
                m_Odpoj();
                try { if (_form != null) _form.Close(); }
                catch { }
                throw;
            }
        }

        /// <summary>
        /// Odhlási udalosti, zatvorí pripojenie navyše a uvoľní kontext, ak patrí oknu.
        /// Druhé volanie už nič nepokazí.
        /// </summary>
        public void m_Odpoj()
        {
            // The flag is cleared before the handler is removed, so a second call, or a failed
            // removal, never tries to unsubscribe again.
            if (_bOdoberam)
            {
                _bOdoberam = false;
                try { _app.ItemEvent -= m_ItemEvent; }
                catch { }
            }
            m_ZavriNavyse();
            if (p_VlastnikKontextu)
            {
                try { _kontext.Dispose(); }
                catch { }
            }
        }

        /// <summary>
        /// Handler for the application-wide ItemEvent. a_bPokracovat is set to true before the
        /// call, so when m_Udalost throws, the event still continues to other handlers and the
        /// error only shows in the status bar.
        /// </summary>
        private void m_ItemEvent(string a_sFormUid, ref SAP.ItemEvent a_ev, out bool a_bPokracovat)
        {
            a_bPokracovat = true;

            try
            {
                a_bPokracovat = m_Udalost(ref a_ev);
            }
            catch (Exception oEx)
            {
                m_Hlaska("Chyba: " + oEx.Message);
            }
        }

        /// <summary>Udalosti vlastných tlačidiel tohto okna.</summary>
        public bool m_Udalost(ref SAP.ItemEvent a_ev)
        {
            // Events of other forms pass through untouched. Before-action events also pass, so
            // every action below runs after SAP has finished its own handling of the press or
            // validation.
            if (a_ev.FormTypeEx != c_sTyp) return true;
            if (a_ev.BeforeAction) return true;

            // Every way of closing the form ends here. This is where subscriptions, the extra
            // connection and an owned context are released.
            if (a_ev.EventType == SAP.BoEventTypes.et_FORM_UNLOAD)
            {
                m_Odpoj();
                return true;
            }

            // Zmena názvu databázy: prekreslí stav.
            if (a_ev.EventType == SAP.BoEventTypes.et_VALIDATE && a_ev.ItemUID == "EDDB")
            {
                m_ZmenaDb();
                return true;
            }

            if (a_ev.EventType != SAP.BoEventTypes.et_ITEM_PRESSED) return true;

            // Each handled button returns false, which goes back to SAP as the bubble flag and
            // stops further handling of that press; unknown items return true. The writing actions
            // (Vykonaj, Nainštaluj, Zapíš, Vráť zo zálohy) run only after m_Potvrdene gets a yes.
            switch (a_ev.ItemUID)
            {
                case "BTNAKT":
                    // BTNAKT has two roles. After a clean m_Aktualizuj, m_Hotovo sets _bHotovo and
                    // the same button closes the form. A changed database name in m_ZmenaDb turns
                    // it back into Aktualizuj.
                    if (_bHotovo)
                        m_Zavri();
                    else
                        m_Aktualizuj();
                    return false;

                case "BTNZRUS":
                    m_Zavri();
                    return false;

                case "BTNVSTR":
                    m_Vyber("EDSTR", "Podklad na štruktúru");
                    return false;

                case "BTNVDOD":
                    m_Vyber("EDDOD", "Dodávka údajov");
                    return false;

                case "BTNVPRA":
                    m_Vyber("EDPRA", "Pravidlá a prevodníky");
                    return false;

                case "BTNZIS":
                    m_Zisti();
                    return false;

                case "BTNOVER":
                    m_Struktura(false);     // nič nezmení
                    return false;

                case "BTNPOS":
                    m_Dodavka(false);       // nič nezmení
                    return false;

                case "BTNPPOS":
                    m_LenPravidla(false);
                    return false;

                case "BTNVYK":
                    if (m_Potvrdene("Štruktúra – Vykonaj",
                        "Založí databázu, tabuľky, indexy a triggre podľa podkladu."))
                        m_Struktura(true);
                    return false;

                case "BTNINS":
                    if (m_Potvrdene("Dodávka údajov – Nainštaluj",
                        "Prepíše konfiguráciu ePoštárov v spoločnej databáze a zapíše pravidlá."))
                        m_Dodavka(true);
                    return false;

                case "BTNPZAP":
                    if (m_Potvrdene("Pravidlá a prevodníky – Zapíš",
                        "Zmaže a nanovo zapíše naše pravidlá vo firemnej databáze. "
                        + "Zákazníkove zostanú."))
                        m_LenPravidla(true);
                    return false;

                case "BTNZAL":
                    if (m_Potvrdene(m_T("Vráť zo zálohy"),
                        m_T("Sedem tabuliek ePoštárov sa ZMAŽE a nahradí obsahom poslednej zálohy, aj s pôvodnými ID.")
                        + Environment.NewLine
                        + m_T("To, čo doniesla posledná dodávka, tým zmizne.")))
                        m_VratZoZalohy();
                    return false;

                default:
                    return true;
            }
        }

        /// <summary>
        /// Do zdieľaného filtra udalostí pridá typ tohto okna.
        /// </summary>
        private void m_DoFiltra()
        {
            try
            {
                SAP.EventFilters oFiltre = _app.GetFilter();

                // Only an existing, non-empty filter set gets this form type added. When the
                // application has no filters, the method leaves its filtering as it is.
                if (oFiltre == null || oFiltre.Count == 0) return;

                foreach (SAP.BoEventTypes oTyp in new SAP.BoEventTypes[]
                {
                    SAP.BoEventTypes.et_ITEM_PRESSED,
                    SAP.BoEventTypes.et_VALIDATE,
                    SAP.BoEventTypes.et_FORM_CLOSE,
                    SAP.BoEventTypes.et_FORM_UNLOAD
                })
                {
                    SAP.EventFilter oFilter;

                    // A missing filter for an event type can show up either as an exception or as
                    // null, so both paths create it. AddEx can throw, for example when the form
                    // type is already listed, and that error is ignored.
                    try { oFilter = oFiltre.Item(oTyp); }
                    catch { oFilter = oFiltre.Add(oTyp); }

                    if (oFilter == null) oFilter = oFiltre.Add(oTyp);

                    try { oFilter.AddEx(c_sTyp); }
                    catch { }
                }

                // The changed set takes effect only after it is handed back through SetFilter. Any
                // failure in the whole method is swallowed, so opening the form never fails
                // because of filtering.
                _app.SetFilter(oFiltre);
            }
            catch
            {
            }
        }

        #region Okno

        /// <summary>Šírka klienta v pixloch.</summary>
        private const int c_iSirka = 940;

        /// <summary>Priečinok s podkladmi vedľa AddOnu.</summary>
        private const string c_sPriecinok = "Install";
        /// <summary>
        /// Fixed file name of the structure source that m_SuboryZDodavky looks for in the Install
        /// folder.
        /// </summary>
        private const string c_sPodklad = "struktura.callaza";

        /// <summary>Či posledný zapísaný verdikt bola chyba.</summary>
        private bool _bZlyhalo = false;
        /// <summary>
        /// Upper limit, in characters, on the text kept in the EDLOG field; m_Log drops older
        /// blocks beyond it. The log file is not trimmed.
        /// </summary>
        private const int c_iLogMax = 60000;
        /// <summary>
        /// Null until m_LogSubor first runs. Afterwards it holds the chosen file path, or "" when
        /// no location could be written, and an empty value is not retried.
        /// </summary>
        private string _sLogSubor = null;

        /// <summary>Prednastavené hodnoty polí, načítané z priečinka Install. Prázdne, keď sa nenašli.</summary>
        private string _sPodklad = "";
        private string _sDodavka = "";
        private string _sPravidla = "";

        /// <summary>
        /// Set by m_Hotovo after a clean full update, so that BTNAKT closes the form instead of
        /// starting another update.
        /// </summary>
        private bool _bHotovo = false;
        /// <summary>
        /// Last database name handled by m_PrvyVypis or m_ZmenaDb. It is compared without regard to
        /// case, so a validate event with an unchanged name does not query the database again.
        /// </summary>
        private string _sPoslednaDb = "";

        /// <summary>
        /// Kontext predá volajúci - zisťuje sa z neho, kde je spoločná databáza.
        /// </summary>
        public FormInstalacia(SAP.Application a_app, EfakturaKontext a_kontext)
        {
            // Both arguments are required and are kept for the life of the form. The defaults are
            // that the form handles its own events and does not own the context.
            if (a_app == null) throw new ArgumentNullException("a_app");
            if (a_kontext == null) throw new ArgumentNullException("a_kontext");

            _app = a_app;
            _kontext = a_kontext;

            p_VlastneUdalosti = true;
            p_VlastnikKontextu = false;
        }

        private void m_ZavriNavyse()
        {
            // Disposal errors are ignored and the field is cleared anyway, so m_Spojenie never
            // returns a disposed connection.
            if (_conNavyse == null) return;

            try { _conNavyse.Dispose(); }
            catch { }

            _conNavyse = null;
        }

        /// <summary>
        /// Builds the form hidden and lays out items from top to bottom, with iY as the running
        /// vertical position. It ends with m_PrvyVypis, so the form is filled before m_Otvor shows
        /// it. EDSTR, EDDOD, EDPRA and the step buttons exist only in debug mode. Without them
        /// m_Hodnota returns "" and m_Dajme does nothing, so every path falls back to the files
        /// found in the Install folder.
        /// </summary>
        private void m_Postav()
        {
            SAP.FormCreationParams oNastav =
                (SAP.FormCreationParams)_app.CreateObject(
                    SAP.BoCreatableObjectType.cot_FormCreationParams);

            oNastav.UniqueID = c_sTyp;
            oNastav.FormType = c_sTyp;
            oNastav.BorderStyle = SAP.BoFormBorderStyle.fbs_Sizable;

            _form = _app.Forms.AddEx(oNastav);
            _form.Title = "eFAKTURA - inicializácia / aktualizácia ePoštárov";
            _form.Left = 80;
            _form.Top = 50;
            _form.ClientWidth = c_iSirka;
            // The debug layout needs the extra height for three path rows and their step buttons.
            _form.ClientHeight = _bLadenie ? 640 : 470;
            _form.Visible = false;

            // Verzie vpravo hore.
            m_TextVpravo("LBLV", 8, "dFeFaktura    " + m_Verzia(typeof(CALLAZA.EFAKTURY.Lib.Install.Dodavka)));
            m_TextVpravo("LBLV2", 24, "dFeFakturaUi  " + m_Verzia(typeof(FormInstalacia)));

            // SQL platforma a typ servera zo SAP.
            m_TextVpravo("LBLV3", 40, "SQL typ       "
                + (_kontext.p_Platform == DbPlatform.Hana ? "HANA" : "MS SQL"));
            m_TextVpravo("LBLV4", 56, "DbServerType  "
                + (_kontext.p_DbServerType.Length == 0 ? "(nedá sa zistiť)" : _kontext.p_DbServerType));

            // Databáza
            int iY = 12;
            m_Text("L12", 10, iY + 2, 110, "Databáza");
            m_Edit("EDDB", 124, iY, 200);
            iY += 34;

            // Hlavička: vľavo, čo je NAINŠTALOVANÉ, vpravo, čo PRICHÁDZA.
            m_Text("LH1", 124, iY, 240, "Nainštalované");
            m_Text("LH2", 374, iY, 300, "Prichádza");
            iY += 20;

            // Štruktúra
            m_Text("L_STR", 10, iY, 110, "Štruktúra");
            m_Text("V_STRI", 124, iY, 240, "");        // stav databázy
            m_Text("V_STRN", 374, iY, 300, "");
            // Debug-only block: a path field with a browse button, then a row of step buttons. The
            // extra iY += 6 adds space under the button row before the next section.
            if (_bLadenie)
            {
                iY += 20;
                m_Edit("EDSTR", 124, iY, 540);
                m_Tlacidlo("BTNVSTR", 668, iY - 1, 24, "…");
                iY += 26;
                m_Tlacidlo("BTNZIS", 124, iY, 70, "Zisti");
                m_Tlacidlo("BTNOVER", 200, iY, 70, "Over");
                m_Tlacidlo("BTNVYK", 276, iY, 80, "Vykonaj");
                m_Text("L13", 366, iY + 4, 420,
                    "Zisti ani Over nič nemenia - len povedia, čo je a čo by sa urobilo.");
                iY += 6;
            }

            // Dodávka
            iY += 26;
            m_Text("L_DOD", 10, iY, 110, "Dodávka údajov");
            m_Text("V_DODI", 124, iY, 240, "");
            m_Text("V_DODN", 374, iY, 300, "");
            if (_bLadenie)
            {
                iY += 20;
                m_Edit("EDDOD", 124, iY, 540);
                m_Tlacidlo("BTNVDOD", 668, iY - 1, 24, "…");
                iY += 26;
                m_Tlacidlo("BTNPOS", 124, iY, 90, "Posúď");
                m_Tlacidlo("BTNINS", 220, iY, 100, "Nainštaluj");
                m_Tlacidlo("BTNZAL", 326, iY, 110, "Vráť zo zálohy");
                m_Text("L22", 446, iY + 4, 340,
                    "Posúď nič nemení. Vráť zo zálohy obnoví stav spred dodávky.");
                iY += 6;
            }

            // Pravidlá a prevodníky - firemná databáza, nie spoločná.
            iY += 26;
            m_Text("L_PRA", 10, iY, 110, "Pravidlá a prevodníky");
            m_Text("V_PRAI", 124, iY, 240, "");          // verzia firemnej databázy
            m_Text("V_PRAN", 374, iY, 300, "");          // verzia podkladu
            if (_bLadenie)
            {
                iY += 20;
                m_Edit("EDPRA", 124, iY, 540);
                m_Tlacidlo("BTNVPRA", 668, iY - 1, 24, "…");
                iY += 26;
                m_Tlacidlo("BTNPPOS", 124, iY, 90, "Posúď");
                m_Tlacidlo("BTNPZAP", 220, iY, 100, "Zapíš");
                m_Text("L31", 330, iY + 4, 456,
                    "Do FIREMNEJ databázy. Prepíše naše (záporný Code), jeho nechá.");
                iY += 6;
            }

            // Výpis
            iY += 30;
            m_Text("L40", 10, iY, 400, "Výpis");

            iY += 18;
            SAP.Item oOut = _form.Items.Add("EDLOG", SAP.BoFormItemTypes.it_EXTEDIT);
            oOut.Left = 10;
            oOut.Top = iY;
            oOut.Width = 920;
            // Without debug, iY runs 12, 46, 66, 92, 118, 148 and 166. The log field therefore
            // starts at 166 and gets 470 - 166 - 54 = 250 pixels. It ends at 416, 14 pixels above
            // the buttons placed at 470 - 40 = 430.
            oOut.Height = _form.ClientHeight - iY - 54;

            // The buttons are anchored to the bottom of the client area, so their position follows
            // the height chosen for the mode.
            int iTlcY = _form.ClientHeight - 40;
            m_Tlacidlo("BTNAKT", 10, iTlcY, 100, "Aktualizuj");
            m_Tlacidlo("BTNZRUS", 116, iTlcY, 80, "Zruš");

            m_PrvyVypis();
        }

        /// <summary>
        /// Prvé vyplnenie okna - meno databázy, platforma, podklady a stavy.
        /// </summary>
        private void m_PrvyVypis()
        {
            try
            {
                // sZdroj describes where the context took the database name from. m_VarovanieKuDb
                // turns it into a warning for the log.
                string sZdroj = _kontext.p_CommonDbZdroj;
                m_Dajme("EDDB", _kontext.p_CommonDbZakaznika);
                // Seeds _sPoslednaDb, so the first validate of the same name in m_ZmenaDb does not
                // repeat the checks made here.
                _sPoslednaDb = (_kontext.p_CommonDbZakaznika ?? "").Trim();

                bool bHana = _kontext.p_Platform == DbPlatform.Hana;
                string sTyp = _kontext.p_DbServerType;
                // This is a substring test: any DbServerType that contains HANA, in any letter
                // case, counts as HANA.
                bool bSazHana = sTyp.IndexOf("HANA", StringComparison.OrdinalIgnoreCase) >= 0;

                string sKuControle = DbTovaren.p_Popis;

                // Platforma kontextu sa porovná s typom servera, ktorý hlási SAP.
                if (sTyp.Length > 0 && bSazHana != bHana)
                    sKuControle = "!!! NESÚLAD - SAP hlási " + sTyp + ", ale segment pracuje ako "
                        + (bHana ? "HANA" : "MS SQL") + "." + Environment.NewLine
                        + "Platformu nezistil EfakturaKontext.m_Platforma - podal ju volajúci. "
                        + "Spojenie aj dialekt SQL budú zlé." + Environment.NewLine
                        + Environment.NewLine + sKuControle;

                // Example: SAP reports a server type containing HANA while the context platform is
                // MS SQL. bSazHana is then true and bHana false, so the mismatch warning is placed
                // before the DbTovaren description. An empty DbServerType skips the comparison.
                m_Log("Platforma", "SQL typ: " + (bHana ? "HANA" : "MS SQL")
                    + "     DbServerType zo SAP: " + (sTyp.Length == 0 ? "(nedá sa zistiť)" : sTyp),
                    sKuControle);

                m_Log("Predvyplnenie", "Databáza " + _kontext.p_CommonDbZakaznika
                    + " (zdroj: " + sZdroj + ")", m_VarovanieKuDb(sZdroj));

                // The Install folder must be searched before m_Zisti and m_Stavy, because m_Stavy
                // reads the delivery and rules paths that this step fills in.
                m_SuboryZDodavky();

                m_Zisti();
                m_Stavy();
            }
            catch (Exception ex)
            {
                // The failure is logged without a verdict, so _bZlyhalo is not changed and the
                // form still opens.
                m_Log("Stav spoločnej databázy sa nepodarilo zistiť: " + ex.Message);
            }
        }

        /// <summary>
        /// Prednastaví podklady nájdené v priečinku <c>Install</c>.
        /// </summary>
        private void m_SuboryZDodavky()
        {
            // Null means neither candidate folder exists. The fields keep their empty defaults,
            // and m_Cesta will return "" unless a path is typed in.
            string sDir = m_PriecinokInstalacie();

            if (sDir == null)
            {
                m_Log("Priečinok Install s podkladmi inštalácie sa nenašiel - "
                    + "inštalačka je neúplná.");
                return;
            }

            // The structure source is taken only under its fixed name. Delivery and rules files
            // are chosen by mask, and the newest one wins.
            string sStruktura = System.IO.Path.Combine(sDir, c_sPodklad);
            if (System.IO.File.Exists(sStruktura))
            {
                _sPodklad = sStruktura;
                m_Dajme("EDSTR", sStruktura);
            }

            string sDodavka = m_NajnovsiaDodavka(sDir);
            if (sDodavka != null)
            {
                _sDodavka = sDodavka;
                m_Dajme("EDDOD", sDodavka);
            }

            string sPravidla = m_NajnovsiPodla(sDir, PravidlaNatvrdo.i_asMasky);
            if (sPravidla != null)
            {
                _sPravidla = sPravidla;
                m_Dajme("EDPRA", sPravidla);
            }
        }

        /// <summary>
        /// Cesta z editu, a keď je prázdny, nájdené prednastavenie.
        /// </summary>
        private string m_Cesta(string a_sUid, string a_sNajdena)
        {
            // A path typed into the field wins over the one found in the Install folder; m_Hodnota
            // already trims it.
            string sRucne = m_Hodnota(a_sUid);
            return sRucne.Length > 0 ? sRucne : a_sNajdena;
        }

        /// <summary>
        /// Two spellings of the delivery file name. m_NajnovsiPodla tries the second only when the
        /// first finds nothing.
        /// </summary>
        private static readonly string[] i_asMaskyPostarov =
            new string[] { "dFeFaktura_ePostari_*.callaza", "dFeFaktura_ePostary_*.callaza" };

        private static string m_NajnovsiaDodavka(string a_sDir)
        {
            return m_NajnovsiPodla(a_sDir, i_asMaskyPostarov);
        }

        /// <summary>
        /// Works through the masks in order and picks the file with the latest last-write time.
        /// Example: a_v1.callaza written earlier and a_v2.callaza written later both match the
        /// first mask, so a_v2 is returned and the second mask is never tried. A missing or
        /// unreadable folder is swallowed and counts as no match; null comes back when every mask
        /// finds nothing.
        /// </summary>
        private static string m_NajnovsiPodla(string a_sDir, string[] a_asMasky)
        {
            foreach (string sMaska in a_asMasky)
            {
                string sNajdeny = null;
                DateTime oCas = DateTime.MinValue;

                try
                {
                    foreach (string sSubor in Directory.GetFiles(a_sDir, sMaska))
                    {
                        DateTime oZac = File.GetLastWriteTime(sSubor);
                        if (sNajdeny == null || oZac > oCas)
                        {
                            sNajdeny = sSubor;
                            oCas = oZac;
                        }
                    }
                }
                catch
                {
                }

                // Ďalšia maska sa skúša, až keď predchádzajúca nenájde nič.
                if (sNajdeny != null)
                    return sNajdeny;
            }

            return null;
        }

        /// <summary>
        /// Tries BaseDirectory\EFAKTURY\Install first, then BaseDirectory\Install, and returns the
        /// first that exists. Returns null when neither exists or an error occurs.
        /// </summary>
        private static string m_PriecinokInstalacie()
        {
            try
            {
                string sBase = AppDomain.CurrentDomain.BaseDirectory;

                foreach (string sKandidat in new string[] {
                    Path.Combine(Path.Combine(sBase, "EFAKTURY"), c_sPriecinok),
                    Path.Combine(sBase, c_sPriecinok) })
                {
                    if (Directory.Exists(sKandidat))
                        return sKandidat;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Windowsový výber súboru.
        /// </summary>
        private void m_Vyber(string a_sUid, string a_sTitulok)
        {
            // The dialog opens in the folder of the current path when that folder exists,
            // otherwise in the Install folder. When both are unavailable, no initial folder is
            // set.
            string sAktualny = m_Hodnota(a_sUid);
            string sDir = null;

            try
            {
                if (sAktualny.Length > 0) sDir = System.IO.Path.GetDirectoryName(sAktualny);
            }
            catch { }

            if (string.IsNullOrEmpty(sDir) || !System.IO.Directory.Exists(sDir))
                sDir = m_PriecinokInstalacie();

            // Výsledok sa vracia z iného vlákna, preto premenná tu.
            string sVybrate = null;

            // The dialog is wrapped in a delegate so it can run either on this thread or on a new
            // one. sVybrate is captured by the delegate and read after the run. Errors inside the
            // dialog are swallowed, which leaves the field unchanged.
            System.Threading.ThreadStart oUloha = () =>
            {
                try
                {
                    using (System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog())
                    {
                        dlg.Title = a_sTitulok;
                        dlg.Filter = "Podklady inštalácie (*.callaza;*.xml)|*.callaza;*.xml"
                            + "|Zabalené (*.callaza)|*.callaza"
                            + "|XML (*.xml)|*.xml|Všetky súbory (*.*)|*.*";
                        if (sDir != null) dlg.InitialDirectory = sDir;

                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                            sVybrate = dlg.FileName;
                    }
                }
                catch { }
            };

            // OpenFileDialog needs a single-threaded apartment. On any other thread a background
            // STA thread shows it, and Join blocks the caller until the dialog closes, so sVybrate
            // is final before it is read below.
            if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
            {
                oUloha();
            }
            else
            {
                System.Threading.Thread oVlakno = new System.Threading.Thread(oUloha);
                oVlakno.SetApartmentState(System.Threading.ApartmentState.STA);
                oVlakno.IsBackground = true;
                oVlakno.Name = "dFeFaktura výber súboru";
                oVlakno.Start();
                oVlakno.Join();
            }

            // A cancelled dialog leaves sVybrate null and the field keeps its value.
            if (sVybrate != null)
                m_Dajme(a_sUid, sVybrate);
        }

        #endregion

        #region Štruktúra

        /// <summary>
        /// Zistí stav spoločnej databázy a vypíše ho.
        /// </summary>
        private void m_Zisti()
        {
            string sDb = m_Hodnota("EDDB").Trim();
            if (sDb.Length == 0)
            {
                m_Log("Zisti", "NEDÁ SA - nie je zadané meno databázy.", "");
                return;
            }

            // m_Bezi only posts a "running" message. The result is reported through m_Log and
            // m_Hlaska below.
            m_Bezi("Zisti");

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            try
            {
                // The connection may come from a login dialog. Notes about how it was obtained go
                // into sb ahead of the state description.
                InstalaciaCommon oInst = new InstalaciaCommon(m_SpojenieAleboChyba(sDb, sb));
                InstalaciaStav oStav = oInst.m_Stav(sDb);

                // Example: an existing database with 5 of 7 expected tables gives a summary ending
                // "tabuliek 5 z 7." A missing database gives the NEEXISTUJE line.
                string sPreco = oStav.p_Je
                    ? "Databáza " + sDb + " existuje, tabuliek " + oStav.p_Tabuliek
                      + " z " + oStav.p_TabuliekCakanych + "."
                    : "Databáza " + sDb + " NEEXISTUJE.";

                sb.Append(oStav.m_Popis());

                m_Log("Zisti", sPreco, sb.ToString());
                m_Hlaska(sPreco);
            }
            catch (Exception ex)
            {
                sb.Append(ex.Message);
                // The verdict starts with CHYBA, so m_Log sets _bZlyhalo.
                m_Log("Zisti", "CHYBA - do databázy " + sDb + " sa nedá pozrieť.", sb.ToString());
            }
        }

        /// <summary>
        /// Celá aktualizácia: prihlásenie prevádzkovým kontom, štruktúra, dodávka,
        /// pravidlá a zápis konta do nastavení.
        /// </summary>
        private void m_Aktualizuj()
        {
            string sDb = m_Hodnota("EDDB").Trim();

            if (sDb.Length == 0)
            {
                m_Hlaska("CHYBA - nie je zadané meno databázy.");
                return;
            }

            string sPreco;
            // The name is checked against the width of U_CALLAZA_DBN before any login or change,
            // so a name that could never be stored stops the run at once.
            if (!m_SediDlzkaDbn(sDb, out sPreco))
            {
                m_Log("Aktualizuj", "CHYBA - " + sPreco, "Nezačalo sa nič. " + sPreco);
                m_Hlaska("CHYBA - " + sPreco);
                return;
            }

            string sKuControle;
            // Asks for the operating account, prefilled with the name and password read from the
            // settings. The returned object also carries a connection under that account. Null
            // means the user cancelled, and sKuControle holds the detail.
            Konta oKonto = FormKonta.m_Ziadaj(_kontext.p_SqlServer, sDb, _kontext.p_CompanyDb,
                m_PrevadzkoveZNastaveni(), m_PrevadzkoveHesloZNastaveni(),
                _kontext.p_Platform, _kontext.p_DbServerType, out sKuControle);

            if (oKonto == null)
            {
                m_Log("Aktualizuj", "ZRUŠENÉ - nič sa nezapísalo.", sKuControle);
                return;
            }

            // The account name and the password, in the form in which it will be stored, must fit
            // their settings fields before anything is written.
            if (!m_SediKonto(oKonto, out sPreco))
            {
                m_Log("Aktualizuj", "CHYBA - " + sPreco, "Nezačalo sa nič. " + sPreco);
                m_Hlaska("CHYBA - " + sPreco);
                return;
            }

            // The operating account's connection replaces any earlier extra login. From here on
            // m_Spojenie and m_SpojenieNaZapis use it, even if the user declines the confirmation
            // below.
            m_ZavriNavyse();
            _conNavyse = oKonto.p_Con;

            if (!m_Potvrdene("Aktualizácia ePoštárov",
                "Zapíše sa do spoločnej databázy " + sDb + " a do firemnej databázy (pravidlá a prevodníky)."
                + Environment.NewLine
                + "Prevádzkové konto " + oKonto.p_Meno
                + " sa zapíše do nastavení a dostane chýbajúce oprávnenia."))
            {
                m_Log("Aktualizuj", "ZRUŠENÉ - nič sa nezapísalo.", "");
                return;
            }

            // The field is cleared for the new run. The log file named by m_LogSubor still holds
            // the earlier entries.
            m_VycistiVypis();
            m_Log("Aktualizuj", "ZAČÍNA - databáza " + sDb + ".",
                "Predchádzajúci výpis je v súbore " + m_LogSubor() + ".");

            // Keď je spoločná databáza už na verzii dodávky, zapíšu sa len pravidlá.
            if (m_UzJeTaVerzia(sDb))
            {
                // When the shared database already has the delivery's version, only the database
                // name is stored and the rules are rewritten. The name result is applied to
                // _bZlyhalo after m_LenPravidla, because the m_Log calls inside it reset the flag
                // from their own verdicts.
                System.Text.StringBuilder oJeho = new System.Text.StringBuilder();
                string sNas = m_ZapisDbn(sDb, oJeho);
                m_Log("Aktualizuj", "Spoločná databáza je už na tejto verzii - štruktúra ani poštári sa nerobili."
                    + "  @CALLAZA_FNAS: " + sNas + ".",
                    oJeho.ToString() + "Pravidlá sú vo firemnej databáze a tie sa prepíšu vždy.");
                m_LenPravidla(true);
                if (!sNas.StartsWith("U_CALLAZA_DBN = ", StringComparison.Ordinal)) _bZlyhalo = true;
            }
            else
            {
                // The structure step runs only when a structure source path exists. Without one,
                // m_Dodavka builds the structure from the delivery itself.
                if (m_Cesta("EDSTR", _sPodklad).Length > 0)
                {
                    m_Struktura(true);

                    // Ak sa štruktúra nedá urobiť, z dodávky sa nič neberie.
                    if (m_Zlyhalo())
                    {
                        m_Log("Aktualizuj", "ZASTAVENÉ na štruktúre - údaje sa nenahrávali.", "");
                        m_Stavy();
                        return;
                    }
                }

                m_Dodavka(true);
            }

            // The operating account gets rights and is stored only when nothing above failed, so a
            // failed install leaves the account settings untouched.
            if (!_bZlyhalo)
                m_Prevadzkove(oKonto, sDb);

            m_Stavy();
            m_Log("Aktualizuj", _bZlyhalo ? "SKONČILO S CHYBOU - pozri riadky vyššie." : "HOTOVO.", "");
            if (!_bZlyhalo)
                m_Hotovo(true);
        }

        /// <summary>
        /// Prevádzkové konto dostane práva, overí sa skutočným prihlásením
        /// a až potom sa zapíše do nastavení.
        /// </summary>
        private void m_Prevadzkove(Konta a_konta, string a_sDb)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            try
            {
                sb.AppendLine("=== PREVÁDZKOVÉ KONTO " + a_konta.p_Meno + " ===");

                // Či prihlásenie na serveri už bolo, sa zisťuje PRED zárukou.
                bool bMaPrihlasenie = InstalaciaKonta.m_JePrihlasenie(a_konta.p_Con, a_konta.p_Meno);

                // Every step returned by m_Zaruc is appended as its own line of the report.
                foreach (InstalaciaKrok oKrok in InstalaciaKonta.m_Zaruc(a_konta.p_Con, a_sDb,
                    _kontext.p_CompanyDb, a_konta.p_Meno, a_konta.p_Heslo, _kontext.p_Platform))
                {
                    sb.Append(oKrok).AppendLine();
                }

                // Overenie PRIHLÁSENÍM, nie čítaním práv. Ak nesedí, nastavenia ostanú staré.
                string sPreco = InstalaciaKonta.m_OverPrihlasenim(a_konta.p_Server, a_konta.p_Meno,
                    a_konta.p_Heslo, a_sDb, _kontext.p_CompanyDb, _kontext.p_Platform);

                sb.AppendLine();

                // A non-empty reason means the test login failed. The method returns before
                // m_ZapisKonto, so the settings keep the previous account.
                if (sPreco.Length > 0)
                {
                    sb.Append("! OVERENIE PRIHLÁSENÍM ZLYHALO: ").AppendLine(sPreco);

                    if (bMaPrihlasenie)
                        sb.AppendLine("  Toto prihlásenie na serveri UŽ BOLO a jeho heslo sa nemení "
                            + "- zadané heslo preto musí byť to, ktoré konto už má.")
                          .AppendLine("  Zmeniť ho sa dá len v SQL serveri; inštalácia to zámerne nerobí, "
                            + "lebo to isté konto môže používať aj niečo iné.");

                    sb.AppendLine("  Do nastavení sa nič nezapísalo.");

                    m_Log("Prevádzkové konto",
                        bMaPrihlasenie ? "CHYBA - heslo nesedí s existujúcim kontom, nastavenia zostali staré."
                                       : "CHYBA - konto nefunguje, nastavenia zostali staré.",
                        sb.ToString());
                    return;
                }

                sb.AppendLine("  overené skutočným prihlásením - číta spoločnú aj firemnú databázu");
                // Runs only after the account has logged in successfully to both the shared and
                // the company database.
                sb.Append(m_ZapisKonto(a_konta));

                m_Log("Prevádzkové konto", "HOTOVO - " + a_konta.p_Meno + " má práva a je v nastaveniach.", sb.ToString());
            }
            catch (Exception ex)
            {
                // The verdict starts with CHYBA, so m_Log sets _bZlyhalo even though the delivery
                // itself is already installed.
                sb.AppendLine().Append(ex.Message);
                m_Log("Prevádzkové konto",
                    "CHYBA - poštári sú nainštalovaní, konto treba dorobiť ručne.", sb.ToString());
            }
        }

        private string m_ZapisKonto(Konta a_konta)
        {
            IFirmaPristup pr = _kontext.m_FirmaPristup();
            // bCrip is used only for the report line. The value written comes from m_HesloDoPola,
            // which reads the same setting again.
            bool bCrip = pr.m_Text("SELECT TOP 1 COALESCE(\"U_CALLAZA_CRIP\", '') FROM \"@CALLAZA_FNAS\"")
                .Equals("Y", StringComparison.OrdinalIgnoreCase);

            string sHeslo = m_HesloDoPola(a_konta.p_Heslo);

            string sPreco;
            // This is checked again right before the write because U_CALLAZA_CRIP is read anew
            // here. The stored form of the password may differ from what was checked before the
            // confirmation.
            if (!m_SediKonto(a_konta, out sPreco))
                throw new Exception(sPreco);

            // The UPDATE has no WHERE clause, so every row of @CALLAZA_FSERV gets the same name
            // and stored password. Both values go through SqlLiteral.m_Text.
            pr.m_Prikaz("UPDATE \"@CALLAZA_FSERV\" SET \"U_CALLAZA_USRS\" = "
                + SqlLiteral.m_Text(a_konta.p_Meno) + ", \"U_CALLAZA_PUSRS\" = "
                + SqlLiteral.m_Text(sHeslo));

            return "  @CALLAZA_FSERV.U_CALLAZA_USRS = " + a_konta.p_Meno + ", heslo "
                + (bCrip ? "šifrované (U_CALLAZA_CRIP = Y)" : "holý text (U_CALLAZA_CRIP nie je Y)")
                + " (" + pr.p_Popis + ")" + Environment.NewLine;
        }

        /// <summary>
        /// Varovanie podľa toho, odkiaľ sa meno databázy vzalo.
        /// </summary>
        private static string m_VarovanieKuDb(string a_sZdroj)
        {
            // A null source counts as empty. NEDOSTUPNA is tested before PREDVOLBA, so a source
            // containing both gets the first warning. Any other source returns "", and m_Log then
            // writes no detail text.
            string sZdroj = a_sZdroj ?? "";

            if (sZdroj.IndexOf("NEDOSTUPNA", StringComparison.OrdinalIgnoreCase) >= 0)
                return "!!! To meno je HÁDANIE - do databázy sa nedalo pozrieť." + Environment.NewLine
                    + "V @CALLAZA_FNAS.U_CALLAZA_DBN môže byť niečo úplne iné. Skontroluj ho, kým začneš inštalovať.";

            if (sZdroj.IndexOf("PREDVOLBA", StringComparison.OrdinalIgnoreCase) >= 0)
                return "!!! To meno NIKTO NENASTAVIL - @CALLAZA_FNAS.U_CALLAZA_DBN je prázdne a toto je "
                    + "predvoľba natvrdo v kóde." + Environment.NewLine
                    + "Napíš sem meno, ktoré naozaj chceš, kým dáš Aktualizuj.";

            return "";
        }

        /// <summary>Meno prevádzkového konta z nastavení; prázdne, keď sa nedá zistiť.</summary>
        private string m_PrevadzkoveZNastaveni()
        {
            // Any error, such as a missing table, gives "", and that is what FormKonta.m_Ziadaj
            // receives as the prefilled name.
            try
            {
                return _kontext.m_FirmaPristup().m_Text(
                    "SELECT TOP 1 COALESCE(\"U_CALLAZA_USRS\", '') FROM \"@CALLAZA_FSERV\"");
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Heslo prevádzkového konta z @CALLAZA_FSERV.U_CALLAZA_PUSRS - holý text, keď
        /// U_CALLAZA_CRIP nie je Y, inak rozšifrované.
        /// </summary>
        private string m_PrevadzkoveHesloZNastaveni()
        {
            try
            {
                // Steps: read the stored value; an empty one returns at once without reading
                // U_CALLAZA_CRIP. When the flag is not Y the value is returned as is; otherwise it
                // is decrypted. A null result or any exception gives "".
                IFirmaPristup pr = _kontext.m_FirmaPristup();

                string sHeslo = pr.m_Text(
                    "SELECT TOP 1 COALESCE(\"U_CALLAZA_PUSRS\", '') FROM \"@CALLAZA_FSERV\"");

                if (sHeslo.Length == 0)
                    return "";

                bool bCrip = pr.m_Text("SELECT TOP 1 COALESCE(\"U_CALLAZA_CRIP\", '') FROM \"@CALLAZA_FNAS\"")
                    .Equals("Y", StringComparison.OrdinalIgnoreCase);

                if (!bCrip)
                    return sHeslo;

                return new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting("", "")
                    .CALLAZA_m_DecryptDataG("G", sHeslo) ?? "";
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Hotovo = tlačidlo zatvára okno, inak Aktualizuj.</summary>
        private void m_Hotovo(bool a_bHotovo)
        {
            // The flag is set even when the button cannot be found, so the BTNAKT branch in
            // m_Udalost follows it regardless of the caption.
            _bHotovo = a_bHotovo;

            try
            {
                SAP.Button oBtn = (SAP.Button)_form.Items.Item("BTNAKT").Specific;
                oBtn.Caption = a_bHotovo ? "OK" : "Aktualizuj";
            }
            catch { }
        }

        /// <summary>
        /// Nové meno databázy znamená nové posúdenie stavu.
        /// </summary>
        private void m_ZmenaDb()
        {
            // A change only in letter case is not a change. A real change resets the button to
            // Aktualizuj. An empty name stops there without querying the database.
            string sDbNova = m_Hodnota("EDDB").Trim();

            if (string.Equals(sDbNova, _sPoslednaDb, StringComparison.OrdinalIgnoreCase))
                return;

            _sPoslednaDb = sDbNova;

            m_Hotovo(false);

            if (sDbNova.Length == 0)
                return;

            m_Zisti();
            m_Stavy();
        }

        /// <summary>
        /// Pravidlá a prevodníky samostatne.
        /// </summary>
        private void m_LenPravidla(bool a_bNaozaj)
        {
            string sCo = a_bNaozaj ? "Pravidlá a prevodníky - Zapíš" : "Pravidlá a prevodníky - Posúď";

            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            m_Bezi(sCo);
            string sPreco = m_Pravidla(a_bNaozaj, sb);

            // Example: in write mode, a result of "zapísaných 12" gives the verdict "HOTOVO -
            // zapísaných 12." A result that starts with CHYBA is passed through as is, so m_Log
            // sets _bZlyhalo.
            string sVerdikt = sPreco.StartsWith("CHYBA", StringComparison.Ordinal)
                ? sPreco + "."
                : (a_bNaozaj ? "HOTOVO - " : "NIČ SA NEZMENILO - ") + sPreco + ".";

            m_Log(sCo, sVerdikt, sb.ToString());
            m_Hlaska(sVerdikt);
        }

        /// <summary>
        /// Posúdi alebo zapíše pravidlá a prevodníky do firemnej databázy.
        /// </summary>
        /// <returns>Čitateľný výsledok pre výpis.</returns>
        private string m_Pravidla(bool a_bNaozaj, System.Text.StringBuilder a_sb)
        {
            a_sb.AppendLine(a_bNaozaj
                ? "=== PRAVIDLÁ A PREVODNÍKY - zapisuje sa ==="
                : "=== PRAVIDLÁ A PREVODNÍKY - posúdenie, nič sa nemení ===");

            int iTlc = 0;
            bool bPrazdny = false;

            try
            {
                // Rules go to the company database through m_FirmaPristup, not through the
                // shared-database connection.
                PravidlaNatvrdo oPrav = new PravidlaNatvrdo(_kontext.m_FirmaPristup());

                // An empty path is passed on unchanged; m_Stavy labels that case as the built-in
                // source.
                oPrav.p_Subor = m_Cesta("EDPRA", _sPravidla);
                oPrav.p_Priecinok = m_PriecinokInstalacie();

                // Each reported step counts once, so iTlc is the number of steps, not of rows. Any
                // step whose text contains "prazdny", in any case, marks the source as empty.
                foreach (InstalaciaKrok oKrok in a_bNaozaj ? oPrav.m_Vykonaj() : oPrav.m_Over())
                {
                    a_sb.Append(oKrok).AppendLine();
                    iTlc++;
                    if (oKrok.ToString().IndexOf("prazdny", StringComparison.OrdinalIgnoreCase) >= 0)
                        bPrazdny = true;
                }
            }
            catch (Exception ex)
            {
                a_sb.Append("! pravidlá sa nepodarilo ").Append(a_bNaozaj ? "zapísať: " : "posúdiť: ")
                    .Append(ex.Message).AppendLine();
                return "CHYBA (" + ex.Message + ")";
            }

            // The results are checked in this order: an exception gives CHYBA, then an empty
            // source, then "nič" for zero steps, then the count.
            if (bPrazdny)
                return "NIČ SA NEZAPÍSALO - podklad Lib\\Install\\Pravidla.xml je prázdny. "
                    + "Napĺňa ho Tools\\SQL\\PRAVIDLA_export_v1.sql a treba preložiť knižnicu";

            if (iTlc == 0)
                return "nič";

            return (a_bNaozaj ? "zapísaných " : "na zápis ") + iTlc;
        }

        /// <summary>Či tabuľky spoločnej databázy stoja všetky.</summary>
        private bool m_StojaTabulky(string a_sDb)
        {
            try
            {
                // m_Spojenie can open the login dialog here. True only when the database exists,
                // at least one table is expected and the existing count reaches it. Any exception
                // gives false.
                InstalaciaStav oStav = new InstalaciaCommon(m_Spojenie(a_sDb, null)).m_Stav(a_sDb);

                return oStav != null && oStav.p_Je
                    && oStav.p_TabuliekCakanych > 0
                    && oStav.p_Tabuliek >= oStav.p_TabuliekCakanych;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Je spoločná databáza už na verzii dodávky?</summary>
        private bool m_UzJeTaVerzia(string a_sDb)
        {
            try
            {
                InstalaciaStav oStav = new InstalaciaCommon(m_SpojenieAleboChyba(a_sDb, null)).m_Stav(a_sDb);
                // At least one record and exactly one non-empty recorded version are needed.
                // Example: a single recorded version that equals the delivery's version, ignoring
                // case, gives true. Two versions, an empty one, no delivery file or any error give
                // false, and m_Aktualizuj then takes the full path.
                if (oStav == null || !oStav.p_Je || oStav.p_Zaznamov == 0) return false;

                // Iba jedna známa verzia sa dá porovnať s dodávkou.
                var oVerzie = new System.Collections.Generic.List<string>(oStav.p_Verzie);
                if (oVerzie.Count != 1 || oVerzie[0].Length == 0) return false;

                string sSubor = m_CestaDodavka();
                if (sSubor.Length == 0) return false;

                // SifraDodavky.m_Naves is called before every read of a .callaza file in this
                // class (structure or delivery), right before the file is parsed.
                SifraDodavky.m_Naves();
                Balik oB = DodavkaXml.m_Nacitaj(System.IO.File.ReadAllText(sSubor, System.Text.Encoding.UTF8));

                return string.Equals(oVerzie[0], oB.p_Verzia, StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Cesta k dodávke, ak súbor existuje; inak prázdna.
        /// </summary>
        private string m_CestaDodavka()
        {
            string sCesta = m_Cesta("EDDOD", _sDodavka);
            // Returns "" both when no path is set and when the file does not exist, so callers
            // test only for an empty string.
            if (sCesta.Length <= 0 || !File.Exists(sCesta)) return "";

            return sCesta;
        }

        private bool m_Zlyhalo()
        {
            return _bZlyhalo;
        }

        #endregion

        #region Pokus vo vnútri

        private void m_Zavri()
        {
            try
            {
                // Events and connections are not released here; that is left to the et_FORM_UNLOAD
                // branch of m_Udalost.
                _form.Close();
            }
            catch { }
        }

        private void m_VycistiVypis()
        {
            try
            {
                SAP.EditText oPole = (SAP.EditText)_form.Items.Item("EDLOG").Specific;
                oPole.Value = "";
            }
            catch { }
        }

        /// <summary>
        /// Prekreslí stavy: nainštalované vľavo, prichádzajúce vpravo.
        /// </summary>
        private void m_Stavy()
        {
            // Fills three independent sections, each with its own error handling, so a failure in
            // one does not blank the others. Errors are logged without a verdict, so _bZlyhalo is
            // not changed.
            string sDb = m_Hodnota("EDDB").Trim();

            // Spoločná
            try
            {
                InstalaciaStav oStav = new InstalaciaCommon(m_SpojenieAleboChyba(sDb, null)).m_Stav(sDb);

                m_DajText("V_STRI", oStav.p_Je
                    ? "tabuliek " + oStav.p_Tabuliek + " z " + oStav.p_TabuliekCakanych
                    : "databáza neexistuje");

                // A missing database shows a dash; an existing database without records shows
                // "žiadna".
                if (!oStav.p_Je || oStav.p_Zaznamov == 0)
                {
                    m_DajText("V_DODI", oStav.p_Je ? "žiadna" : "—");
                }
                else
                {
                    string sVerzia;
                    // The version from the journal is preferred. Without it, the versions found in
                    // the records are listed; example: two versions give "verzia 1.0, 1.1 (zo
                    // záznamov)".
                    if (!string.IsNullOrEmpty(oStav.p_VerziaDennik))
                        sVerzia = "verzia " + oStav.p_VerziaDennik;
                    else
                    {
                        var oVerzie = new System.Collections.Generic.List<string>(oStav.p_Verzie);
                        sVerzia = oVerzie.Count == 0
                            ? "verzia neuvedená"
                            : "verzia " + string.Join(", ", oVerzie.ToArray()) + " (zo záznamov)";
                    }

                    m_DajText("V_DODI", sVerzia + ", záznamov " + oStav.p_Zaznamov);
                }
            }
            catch (Exception ex)
            {
                m_DajText("V_STRI", "nedá sa zistiť");
                m_DajText("V_DODI", ex.Message);
                m_Log("Stav spoločnej databázy", "", "Nedá sa zistiť: " + ex.Message);
            }

            // Dodávka na prijatie
            string sCesta = m_Cesta("EDDOD", _sDodavka);

            // The right-hand column is read from the delivery file: the table count of its
            // structure and its version with the record count.
            if (sCesta.Length == 0 || !System.IO.File.Exists(sCesta))
            {
                m_DajText("V_STRN", "—");
                m_DajText("V_DODN", "dodávka sa nenašla");
            }
            else
            {
                try
                {
                    SifraDodavky.m_Naves();
                    Balik oB = DodavkaXml.m_Nacitaj(System.IO.File.ReadAllText(sCesta, System.Text.Encoding.UTF8));

                    m_DajText("V_STRN", oB.p_Struktura == null
                        ? "dodávka štruktúru nenesie"
                        : "tabuliek " + oB.p_Struktura.p_Tabulky.Count);
                    m_DajText("V_DODN", "verzia " + oB.p_Verzia + ", záznamov " + oB.m_PocetZaznamov());
                }
                catch (Exception ex)
                {
                    m_DajText("V_STRN", "—");
                    m_DajText("V_DODN", "dodávka sa nedá prečítať: " + ex.Message);
                    m_Log("Dodávka údajov", "", "Nedá sa prečítať (" + sCesta + "): " + ex.Message);
                }
            }

            // Pravidlá a prevodníky
            string sPravidla = m_Cesta("EDPRA", _sPravidla);

            // The company database version is not read, so V_PRAI always shows this fixed text.
            m_DajText("V_PRAI", "verzia sa zatiaľ neeviduje");
            try
            {
                PravidlaNatvrdo oPrav = new PravidlaNatvrdo(_kontext.m_FirmaPristup());
                oPrav.p_Subor = sPravidla;
                oPrav.p_Priecinok = m_PriecinokInstalacie();
                // m_Over runs only so that p_Verzia gets filled; its steps are discarded.
                oPrav.m_Over();

                string sVerziaPr = (oPrav.p_Verzia ?? "").Length == 0
                    ? "verzia neuvedená" : "verzia " + oPrav.p_Verzia;

                m_DajText("V_PRAN", sVerziaPr + (sPravidla.Length > 0
                    ? "  (" + System.IO.Path.GetFileName(sPravidla) + ")"
                    : "  (zabudovaný podklad)"));
            }
            catch (Exception ex)
            {
                m_DajText("V_PRAN", "nedá sa zistiť: " + ex.Message);
                m_Log("Pravidlá a prevodníky", "",
                    "Nedá sa zistiť: " + ex.Message + Environment.NewLine
                    + "Podklad: " + (sPravidla.Length > 0 ? sPravidla : "(zabudovaný)")
                    + "   Priečinok: " + m_PriecinokInstalacie()
                    + Environment.NewLine + "Čítalo sa cez DI-API (Company), nie cez naše spojenie.");
            }
        }

        #endregion

        #region Pomôcky pre okno

        /// <summary>
        /// Adds a static label 14 pixels high. The caption goes through Texty.m_T, so layout texts
        /// are given in Slovak and translated here.
        /// </summary>
        private void m_Text(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAP.Item oItem = _form.Items.Add(a_sUid, SAP.BoFormItemTypes.it_STATIC);
            oItem.Left = a_iLeft;
            oItem.Top = a_iTop;
            oItem.Width = a_iWidth;
            oItem.Height = 14;
            SAP.StaticText oStat = (SAP.StaticText)oItem.Specific;
            oStat.Caption = Texty.m_T(a_sText);
        }

        /// <summary>Text do pravého horného rohu - verzie.</summary>
        private void m_TextVpravo(string a_sUid, int a_iTop, string a_sText)
        {
            // Left edge 940 - 240 = 700 with width 230 puts the right edge at 930, 10 pixels from
            // the client border.
            m_Text(a_sUid, c_iSirka - 240, a_iTop, 230, a_sText);
        }

        /// <summary>Nastaví text existujúceho štítku.</summary>
        private void m_DajText(string a_sUid, string a_sText)
        {
            try
            {
                SAP.Item oItem = _form.Items.Item(a_sUid);
                SAP.StaticText oStat = (SAP.StaticText)oItem.Specific;
                oStat.Caption = Texty.m_T(a_sText ?? "");
            }
            catch
            {
            }
        }

        private void m_Edit(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth)
        {
            SAP.Item oItem = _form.Items.Add(a_sUid, SAP.BoFormItemTypes.it_EDIT);
            oItem.Left = a_iLeft;
            oItem.Top = a_iTop;
            oItem.Width = a_iWidth;
            oItem.Height = 16;
        }

        private void m_Tlacidlo(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAP.Item oItem = _form.Items.Add(a_sUid, SAP.BoFormItemTypes.it_BUTTON);
            oItem.Left = a_iLeft;
            oItem.Top = a_iTop;
            oItem.Width = a_iWidth;
            oItem.Height = 19;
            SAP.Button oBtn = (SAP.Button)oItem.Specific;
            oBtn.Caption = Texty.m_T(a_sText);
        }

        /// <summary>Verzia zostavy, v ktorej je typ.</summary>
        private static string m_Verzia(System.Type a_typ)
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

        #endregion

        #region Štýl

        /// <summary>
        /// Over aj Vykonaj pre štruktúru podľa podkladu.
        ///
        /// a_bNaozaj = false → len sa vypíše, čo by sa urobilo.
        /// a_bNaozaj = true  → vykoná sa.
        /// </summary>
        private void m_Struktura(bool a_bNaozaj)
        {
            string sKde = a_bNaozaj ? "Štruktúra - Vykonaj" : "Štruktúra - Over";
            string sVerdikt = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            m_Bezi(sKde);

            try
            {
                // The database name comes trimmed from m_Hodnota. The source path is the typed
                // value or the one found in the Install folder.
                string sPodklad = m_Cesta("EDSTR", _sPodklad);
                string sDb = m_Hodnota("EDDB");

                if (sDb.Length == 0)
                    throw new Exception("Nie je zadané meno databázy.");

                // This skip branch is reached only from the buttons, because m_Aktualizuj calls
                // m_Struktura only with a path. Its PRESKOČENÉ verdict does not start with CHYBA,
                // so it clears _bZlyhalo.
                if (sPodklad.Length == 0)
                {
                    // Bez podkladu: ak štruktúra už stojí, krok 10 netreba.
                    InstalaciaStav oStav = null;
                    try { oStav = new InstalaciaCommon(m_SpojenieAleboChyba(sDb, sb)).m_Stav(sDb); }
                    catch { }

                    if (oStav != null && oStav.p_Je
                        && oStav.p_Tabuliek >= oStav.p_TabuliekCakanych && oStav.p_TabuliekCakanych > 0)
                    {
                        sb.Append("Krok 10 netreba - databáza ").Append(sDb).Append(" už stojí a má ")
                            .Append(oStav.p_Tabuliek).Append(" z ").Append(oStav.p_TabuliekCakanych)
                            .AppendLine(" tabuliek.").AppendLine();
                        sb.AppendLine("Podklad (.callaza) je len na ZALOŽENIE štruktúry. Keď tabuľky existujú, nie je čo zakladať.");
                        sb.AppendLine();
                        sb.AppendLine("Pokračuj krokom 20 Dodávka údajov - Posúď, potom Nainštaluj.");

                        m_Log(sKde, "PRESKOČENÉ - štruktúra už stojí, krok 10 netreba. Choď na krok 20.",
                            sb.ToString());
                        return;
                    }

                    throw new Exception("Nie je zadaná cesta k podkladu."
                        + Environment.NewLine + "Podklad je súbor so štruktúrou (struktura.callaza) v priečinku Install vedľa AddOnu."
                        + Environment.NewLine + "Keď tam nie je, štruktúru nesie samotná dodávka poštárov - krok 20 ju založí sám.");
                }

                if (!File.Exists(sPodklad))
                    throw new Exception("Súbor " + sPodklad + " neexistuje.");

                SifraDodavky.m_Naves();
                StrukturaPodklad oStruktura = Struktura.m_ZoXml(File.ReadAllText(sPodklad, System.Text.Encoding.UTF8));

                // Triggers are added up over all tables only for the header line of the report.
                int iTriggre = 0;
                foreach (StrukturaTabulka oT in oStruktura.p_Tabulky)
                    iTriggre += oT.p_Triggre.Count;

                sb.Append("Podklad ").Append(Path.GetFileName(sPodklad))
                  .Append(" - ").Append(oStruktura.p_Tabulky.Count).Append(" tabuliek, ")
                  .Append(iTriggre).Append(" triggrov, ")
                  .Append(oStruktura.p_Moduly.Count).Append(" modulov").AppendLine()
                  .AppendLine();

                // Over uses a read connection. Vykonaj needs write rights, and m_SpojenieNaZapis
                // may ask for another login to get them.
                InstalaciaCommon oInst = new InstalaciaCommon(
                    a_bNaozaj ? m_SpojenieNaZapis(sDb, sb) : m_SpojenieAleboChyba(sDb, sb));

                IList<InstalaciaKrok> oKroky = a_bNaozaj
                    ? oInst.m_Vykonaj(sDb, oStruktura)
                    : oInst.m_Over(sDb, oStruktura);

                sb.Append(a_bNaozaj ? "=== VYKONANÉ ===" : "=== OVERENIE - nič sa nezmenilo ===").AppendLine();

                int iNaZmenu = 0;
                foreach (InstalaciaKrok oKrok in oKroky)
                {
                    sb.Append(oKrok).AppendLine();
                    // A step with a blank p_Znak counts as already in order; any other mark counts
                    // as a change. Example: three steps, one blank, give 2.
                    if (oKrok.p_Znak != ' ') iNaZmenu++;
                }

                sb.AppendLine();
                sb.Append(iNaZmenu == 0
                    ? "Všetko je v poriadku, nie je čo robiť."
                    : (a_bNaozaj ? "Zmenených vecí: " : "Vecí na zmenu: ") + iNaZmenu);

                // No changes give HOTOVO in both modes. Over with changes says to run Vykonaj;
                // Vykonaj reports how many were changed.
                sVerdikt = iNaZmenu == 0
                    ? "HOTOVO - štruktúra sedí, nebolo čo robiť."
                    : a_bNaozaj
                        ? "HOTOVO - zmenených " + iNaZmenu + " vecí."
                        : "NIČ SA NEZMENILO - na zmenu je " + iNaZmenu + " vecí. Spusti Vykonaj.";
            }
            catch (Exception ex)
            {
                sb.AppendLine().Append(ex.Message);
                sVerdikt = "CHYBA - nič sa nezmenilo.";
            }

            m_Log(sKde, sVerdikt, sb.ToString());
            m_Hlaska(sVerdikt);
        }

        /// <summary>
        /// Meno spoločnej databázy do @CALLAZA_FNAS.U_CALLAZA_DBN.
        /// </summary>
        private string m_ZapisDbn(string a_sDb, System.Text.StringBuilder a_sb)
        {
            try
            {
                IFirmaPristup pr = _kontext.m_FirmaPristup();

                // Dĺžka poľa sa overí vopred, aby sa meno nezapísalo skrátené.
                int iMax = m_DlzkaPola(pr, _kontext.p_Platform == DbPlatform.Hana, "@CALLAZA_FNAS", "U_CALLAZA_DBN");

                // Zero also comes back when the width cannot be found, and that case is treated
                // like a missing field.
                if (iMax == 0)
                {
                    a_sb.AppendLine("! @CALLAZA_FNAS.U_CALLAZA_DBN neexistuje - meno databázy treba nastaviť ručne.");
                    return "pole U_CALLAZA_DBN neexistuje";
                }

                if (a_sDb.Length > iMax)
                {
                    a_sb.Append("! Meno databázy sa nezapísalo - môže byť max ").Append(iMax)
                        .AppendLine(" znakov.");
                    return "NEZAPÍSANÉ - meno databázy môže byť max " + iMax + " znakov";
                }

                // The UPDATE has no WHERE clause, so every row of @CALLAZA_FNAS gets the name.
                pr.m_Prikaz("UPDATE \"@CALLAZA_FNAS\" SET \"U_CALLAZA_DBN\" = " + SqlLiteral.m_Text(a_sDb));

                a_sb.Append("@CALLAZA_FNAS.U_CALLAZA_DBN nastavené na ").Append(a_sDb)
                    .Append(" (").Append(pr.p_Popis).AppendLine(").");
                // Callers recognise success only by this exact "U_CALLAZA_DBN = " prefix. Every
                // other return text counts as not written.
                return "U_CALLAZA_DBN = " + a_sDb;
            }
            catch (Exception ex)
            {
                a_sb.Append("! @CALLAZA_FNAS.U_CALLAZA_DBN sa nepodarilo nastaviť: ").Append(ex.Message).AppendLine()
                    .Append("  Nastav ho ručne na ").Append(a_sDb)
                    .AppendLine(", inak sa bude pracovať s inou databázou.");
                return "CHYBA (" + ex.Message + ")";
            }
        }

        /// <summary>
        /// Dĺžka poľa v znakoch; 0, keď pole neexistuje alebo sa nedá zistiť.
        /// </summary>
        private static int m_DlzkaPola(IFirmaPristup a_pr, bool a_bHana, string a_sTabulka, string a_sPole)
        {
            try
            {
                // On HANA the length is looked up in SYS.TABLE_COLUMNS for the current schema. MAX
                // with COALESCE gives 0 when no such column exists.
                if (a_bHana)
                    return a_pr.m_Cislo("SELECT COALESCE(MAX(\"LENGTH\"), 0) FROM \"SYS\".\"TABLE_COLUMNS\" "
                        + "WHERE \"SCHEMA_NAME\" = CURRENT_SCHEMA AND \"TABLE_NAME\" = "
                        + SqlLiteral.m_Text(a_sTabulka) + " AND \"COLUMN_NAME\" = " + SqlLiteral.m_Text(a_sPole));

                // On MS SQL, COL_LENGTH gives the size in bytes, and halving it gives characters
                // for two-byte character columns; example: 100 bytes gives 50. A missing column
                // returns NULL, which ISNULL turns into 0.
                return a_pr.m_Cislo("SELECT ISNULL(COL_LENGTH(" + SqlLiteral.m_Text(a_sTabulka) + ", "
                    + SqlLiteral.m_Text(a_sPole) + "), 0) / 2");
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Kontrola dĺžky hodnoty voči poľu. Keď sa dĺžka nedá zistiť, hodnota prejde.
        /// </summary>
        private bool m_SediDlzka(string a_sTabulka, string a_sPole, string a_sHodnota,
            string a_sCo, out string a_sPreco)
        {
            a_sPreco = "";

            int iMax;
            try
            {
                bool bHana = _kontext.p_Platform == DbPlatform.Hana;
                iMax = m_DlzkaPola(_kontext.m_FirmaPristup(), bHana, a_sTabulka, a_sPole);
            }
            catch
            {
                return true;
            }

            // An unknown width, 0, lets any value pass. Example: with width 50, a 50-character
            // name passes and a 51-character one fails with "meno databázy môže byť max 50
            // znakov."
            if (iMax <= 0 || (a_sHodnota ?? "").Length <= iMax)
                return true;

            a_sPreco = a_sCo + " môže byť max " + iMax + " znakov.";
            return false;
        }

        /// <summary>
        /// Meno databázy sa overí na začiatku, ešte pred akoukoľvek zmenou.
        /// </summary>
        private bool m_SediDlzkaDbn(string a_sDb, out string a_sPreco)
        {
            return m_SediDlzka("@CALLAZA_FNAS", "U_CALLAZA_DBN", a_sDb, "meno databázy", out a_sPreco);
        }

        /// <summary>
        /// Zmestí sa meno do @CALLAZA_FSERV.U_CALLAZA_USRS a heslo (v podobe, v akej sa uloží)
        /// do U_CALLAZA_PUSRS?
        /// </summary>
        private bool m_SediKonto(Konta a_konta, out string a_sPreco)
        {
            if (!m_SediDlzka("@CALLAZA_FSERV", "U_CALLAZA_USRS", a_konta.p_Meno,
                    "meno používateľa", out a_sPreco))
                return false;

            bool bSifrovat = m_JeSifrovanie();
            string sHeslo = m_HesloDoPola(bSifrovat, a_konta.p_Heslo);

            // The length that matters is that of the password as it will be stored, so it is
            // encrypted first when U_CALLAZA_CRIP is Y. The reason text then gives the longest
            // plain password that still fits, not the field width.
            if (!m_SediDlzka("@CALLAZA_FSERV", "U_CALLAZA_PUSRS", sHeslo, "heslo", out a_sPreco))
            {
                // The width is read again only to build the message; m_MaxDlzkaHesla turns it into
                // the longest password that fits.
                int iPole = m_DlzkaPola(_kontext.m_FirmaPristup(),
                    _kontext.p_Platform == DbPlatform.Hana, "@CALLAZA_FSERV", "U_CALLAZA_PUSRS");

                a_sPreco = "heslo môže byť max "
                    + m_MaxDlzkaHesla(bSifrovat, iPole) + " znakov.";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Či sa heslo ukladá šifrované (@CALLAZA_FNAS.U_CALLAZA_CRIP = Y).
        /// </summary>
        private bool m_JeSifrovanie()
        {
            try
            {
                return _kontext.m_FirmaPristup().m_Text(
                        "SELECT TOP 1 COALESCE(\"U_CALLAZA_CRIP\", '') FROM \"@CALLAZA_FNAS\"")
                    .Equals("Y", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                // Any error counts as plain-text storage.
                return false;
            }
        }

        /// <summary>Heslo v podobe, v akej sa zapíše do poľa.</summary>
        private static string m_HesloDoPola(bool a_bSifrovat, string a_sHeslo)
        {
            if (!a_bSifrovat)
                return a_sHeslo;

            try
            {
                return new CALLAZA.Uni.GlobalCrypting.CALLAZA_GlobalCrypting("", "")
                    .CALLAZA_m_EncryptDataG("G", a_sHeslo);
            }
            catch
            {
                // If encryption fails, the plain password is returned, so length checks then
                // measure the plain text.
                return a_sHeslo;
            }
        }

        private string m_HesloDoPola(string a_sHeslo)
        {
            // Reads U_CALLAZA_CRIP on every call, so each check uses the setting as it is at that
            // moment.
            return m_HesloDoPola(m_JeSifrovanie(), a_sHeslo);
        }

        /// <summary>
        /// Najdlhšie heslo, ktoré sa zmestí do poľa. 0 = dĺžka poľa nie je známa.
        /// </summary>
        private static int m_MaxDlzkaHesla(bool a_bSifrovat, int a_iPole)
        {
            if (a_iPole <= 0)
                return 0;

            if (!a_bSifrovat)
                return a_iPole;

            // Pri šifrovaní sa hranica hľadá skúšaním dĺžok.
            int iMax = 0;

            // Encrypts strings of 1 to 128 characters until the result no longer fits. Example: if
            // 40 characters fit and 41 do not, the answer is 40. Lengths above 128 are not tried,
            // and 0 comes back when even one character does not fit.
            for (int iN = 1; iN <= 128; iN++)
            {
                if (m_HesloDoPola(true, new string('x', iN)).Length > a_iPole)
                    break;

                iMax = iN;
            }

            return iMax;
        }

        /// <summary>
        /// Spojenie na čítanie: prihlásenie navyše, inak spojenie z kontextu,
        /// a keď ani to nejde, prihlasovacie okno.
        /// </summary>
        private IDbConnection m_Spojenie(string a_sDb, System.Text.StringBuilder a_sb)
        {
            if (_conNavyse != null)
                return _conNavyse;

            try
            {
                IDbConnection oVlastne = _kontext.p_Connection;

                // The context connection is opened on first use and then kept open for later
                // reads.
                if (oVlastne.State != ConnectionState.Open)
                    oVlastne.Open();

                return oVlastne;
            }
            catch (Exception ex)
            {
                // sb may be null for callers that want no report; the note is then dropped.
                if (a_sb != null)
                    a_sb.Append("Z konfigurácie sa pripojiť nedá: ").Append(ex.Message).AppendLine()
                        .AppendLine("Pýtam si prihlásenie.").AppendLine();
            }

            // The result, null when the user cancels, is stored in _conNavyse and returned by
            // later calls. m_SpojenieAleboChyba turns null into an exception.
            _conNavyse = FormPrihlasenie.m_Ziadaj(_kontext.p_SqlServer, a_sDb, "Konfigurácia je prázdna - prihlásenie treba zadať.",
                _kontext.p_Platform, _kontext.p_DbServerType);
            return _conNavyse;
        }

        private IDbConnection m_SpojenieAleboChyba(string a_sDb, System.Text.StringBuilder a_sb)
        {
            IDbConnection oCon = m_Spojenie(a_sDb, a_sb);
            if (oCon == null)
                throw new Exception("Bez prihlásenia sa nedá urobiť nič.");

            return oCon;
        }

        /// <summary>
        /// Spojenie s právami na zápis štruktúry. Keď súčasné prihlásenie nestačí,
        /// pýta sa iné.
        /// </summary>
        private IDbConnection m_SpojenieNaZapis(string a_sDb, System.Text.StringBuilder a_sb)
        {
            if (_conNavyse != null)
            {
                try
                {
                    // An existing extra login is kept when it has enough rights. Otherwise it is
                    // closed, and a rights check that throws also counts as not enough.
                    if (new InstalaciaCommon(_conNavyse).m_Prava(a_sDb).p_Staci)
                        return _conNavyse;
                }
                catch { }

                m_ZavriNavyse();
            }

            IDbConnection oCon = m_SpojenieAleboChyba(a_sDb, a_sb);

            // A connection just created by the login dialog inside m_Spojenie is returned as is,
            // without the rights check below.
            if (object.ReferenceEquals(oCon, _conNavyse))
                return _conNavyse;

            InstalaciaPrava oPrava = new InstalaciaCommon(oCon).m_Prava(a_sDb);

            if (oPrava.p_Staci)
                return oCon;

            a_sb.Append("Prihlásenie zo SAP-u na zápis nestačí: ").Append(oPrava.m_Preco()).AppendLine();
            a_sb.AppendLine("Pýtam si iné prihlásenie.").AppendLine();

            // Server z doterajšieho spojenia, inak z kontextu.
            string sServer = m_Server(oCon);
            if (sServer.Length == 0)
                sServer = _kontext.p_SqlServer;

            _conNavyse = FormPrihlasenie.m_Ziadaj(sServer, a_sDb, oPrava.m_Preco(), _kontext.p_Platform,
                _kontext.p_DbServerType);

            if (_conNavyse == null)
                throw new Exception("Bez prihlásenia s právami sa inštalácia urobiť nedá.");

            // Reports under which login the run continues, as given by the rights check of the new
            // connection.
            a_sb.Append("Pokračujem pod prihlásením ")
                .Append(new InstalaciaCommon(_conNavyse).m_Prava(a_sDb).p_Kto).AppendLine(".").AppendLine();

            return _conNavyse;
        }

        private static string m_Server(IDbConnection a_con)
        {
            try
            {
                return DbTovaren.m_ServerZRetazca(a_con.ConnectionString);
            }
            catch
            {
                return "";
            }
        }
        #endregion

        #region Roll back

        /// <summary>
        /// Vráti tabuľky ePoštárov do stavu poslednej zálohy.
        /// </summary>
        private void m_VratZoZalohy()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            m_Bezi("Vráť zo zálohy");

            try
            {
                string sDb = m_Hodnota("EDDB").Trim();
                // An empty field falls back to the context's shared database name.
                if (sDb.Length == 0) sDb = _kontext.p_CommonDb;

                // Restoring replaces table contents, so a write connection is required and may
                // prompt for another login.
                DodavkaInstalator oIns = new DodavkaInstalator(m_SpojenieNaZapis(sDb, sb), sDb,
                    _kontext.p_Platform);

                sb.Append(oIns.m_ObnovZoZalohy());

                string sVerdikt = m_T("HOTOVO - tabuľky sú v stave spred dodávky.");
                m_Log("Vráť zo zálohy", sVerdikt, sb.ToString());
                m_Hlaska(sVerdikt);

                // The state columns are refreshed only after a successful restore.
                m_Stavy();
            }
            catch (Exception ex)
            {
                sb.AppendLine().AppendLine().Append(ex.Message);
                // The status bar shows only the first line of the error; the full text stays in
                // the report.
                string sVerdikt = m_T("CHYBA - nič sa nezmenilo. {0}", new object[] { m_PrvyRiadok(ex.Message) });
                m_Log("Vráť zo zálohy", sVerdikt, sb.ToString());
                m_Hlaska(sVerdikt);
            }
        }

        #endregion

        #region Dodávka

        /// <summary>
        /// Posúď aj Nainštaluj pre dodávku údajov.
        /// </summary>
        /// <param name="a_bNaozaj">false → posúď, true → naozaj inštaluj.</param>
        private void m_Dodavka(bool a_bNaozaj)
        {
            string sKde = a_bNaozaj ? "Dodávka údajov - Nainštaluj" : "Dodávka údajov - Posúď";
            string sVerdikt = null;
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            m_Bezi(sKde);

            try
            {
                string sCesta = m_Cesta("EDDOD", _sDodavka);
                // The delivery path is the typed one or the newest matching file in the Install
                // folder.
                if (sCesta.Length == 0)
                    throw new Exception("Dodávka poštárov sa nenašla."
                        + Environment.NewLine + "Má to byť dFeFaktura_ePostari_<verzia>.callaza v priečinku Install vedľa AddOnu.");

                if (!File.Exists(sCesta))
                    throw new Exception("Súbor " + sCesta + " neexistuje.");

                SifraDodavky.m_Naves();
                Balik oBalik = DodavkaXml.m_Nacitaj(File.ReadAllText(sCesta, System.Text.Encoding.UTF8));

                sb.Append("Dodávka ").Append(Path.GetFileName(sCesta)).AppendLine();
                sb.Append("  verzia ").Append(oBalik.p_Verzia)
                  .Append(", vydal ").Append(oBalik.p_Vydal)
                  .Append(", záznamov ").Append(oBalik.m_PocetZaznamov()).AppendLine();

                // Chybná dodávka sa nepoužije vôbec.
                if (oBalik.p_Chyby.Count > 0)
                {
                    sb.AppendLine().AppendLine("DODÁVKA SA POUŽIŤ NEDÁ:");
                    // At most 20 errors are listed, followed by "..." when more exist.
                    int iTlc = 0;
                    foreach (string sChyba in oBalik.p_Chyby)
                    {
                        sb.Append("  ").Append(sChyba).AppendLine();
                        if (++iTlc == 20) { sb.AppendLine("  ..."); break; }
                    }

                    m_Log(sKde, "NEPOUŽITEĽNÁ DODÁVKA - nič sa nezmenilo.", sb.ToString());
                    // m_Log has just set _bZlyhalo to false, because this verdict does not start
                    // with CHYBA. Setting it here afterwards is what lets m_Aktualizuj see the
                    // failure.
                    _bZlyhalo = true;
                    return;
                }

                string sDb = m_Hodnota("EDDB");
                if (sDb.Length == 0) sDb = _kontext.p_CommonDb;

                // Dĺžka mena sa overí PRED zapisovaním.
                string sPreco;
                // The name length is checked only when writing, before any connection or change. A
                // name that is too long for U_CALLAZA_DBN stops the run here.
                if (a_bNaozaj && !m_SediDlzkaDbn(sDb, out sPreco))
                {
                    sb.AppendLine().AppendLine("ZASTAVENÉ - " + sPreco);
                    m_Log(sKde, "CHYBA - " + sPreco, sb.ToString());
                    m_Hlaska("CHYBA - " + sPreco);
                    return;
                }

                // Install needs write rights; assessment reads only, but either call may open a
                // login dialog.
                IDbConnection con = a_bNaozaj ? m_SpojenieNaZapis(sDb, sb)
                                              : m_SpojenieAleboChyba(sDb, sb);

                // The delivery's structure is checked or created before any data. A delivery
                // without structure throws here and ends in the catch below.
                m_StrukturaZDodavky(oBalik, sDb, con, a_bNaozaj, sb);

                // Posúď nič nezakladá, takže bez tabuliek sa údaje posúdiť nedajú.
                if (!a_bNaozaj && !m_StojaTabulky(sDb))
                {
                    sb.AppendLine("Databáza ešte nestojí, takže údaje sa posúdiť nedajú - nie je voči čomu.")
                      .AppendLine()
                      .Append("Dodávka nesie ").Append(oBalik.m_PocetZaznamov())
                      .AppendLine(" záznamov a všetky by boli nové.");

                    sb.AppendLine().AppendLine("Daj Nainštaluj - založí štruktúru a hneď do nej nahrá údaje.");

                    sVerdikt = "NIČ SA NEZMENILO - databáza ešte nestojí.  Štruktúra aj "
                        + oBalik.m_PocetZaznamov() + " záznamov vznikne až cez Nainštaluj.";

                    m_Log(sKde, sVerdikt, sb.ToString());
                    m_Hlaska(sVerdikt);
                    return;
                }

                DodavkaInstalator oIns = new DodavkaInstalator(con, sDb, _kontext.p_Platform);

                // Posúdenie aj inštalácia vychádzajú z tej istej analýzy.
                VysledokInstalacie oPlan = oIns.m_Analyzuj(oBalik);

                // The summary and every warning of the plan are written for both modes.
                sb.AppendLine().Append(oPlan.m_Prehlad()).AppendLine();

                foreach (string sVar in oPlan.p_Varovania)
                    sb.Append("  ! ").Append(sVar).AppendLine();

                if (!a_bNaozaj)
                {
                    sb.AppendLine("=== POSÚDENIE - nič sa nezmenilo ===").AppendLine();

                    // Assessment also assesses the rules, so one run reports both the shared and
                    // the company database.
                    string sPravidla = m_Pravidla(false, sb);

                    int iKonflikty = oPlan.m_Pocet(Rozhodnutie.Konflikt);
                    // Example: replace mode with 40 rows to delete and 25 new records reports
                    // "NAJPRV SA ZMAŽE 40 riadkov... zapíše 25 záznamov". Otherwise 5 new, 3 to
                    // overwrite and 2 conflicts give "5 nových a 3 na prepis, KONFLIKTOV 2".
                    sVerdikt = oPlan.p_JeNahradit
                        ? m_T("NIČ SA NEZMENILO - NAJPRV SA ZMAŽE {0} riadkov (režim nahradiť), potom sa zapíše {1} záznamov. Pravidlá: {2}.   Keď to sedí, daj Nainštaluj.",
                            new object[] { oPlan.p_VymazeSa, oPlan.m_Pocet(Rozhodnutie.Novy), sPravidla })
                        : m_T("NIČ SA NEZMENILO - na zápis je {0} nových a {1} na prepis{2}. Pravidlá: {3}.   Keď to sedí, daj Nainštaluj.",
                            new object[] { oPlan.m_Pocet(Rozhodnutie.Novy),
                                           oPlan.m_Pocet(Rozhodnutie.Prepisat),
                                           iKonflikty > 0 ? m_T(", KONFLIKTOV {0}", new object[] { iKonflikty }) : "",
                                           sPravidla });

                    m_Log(sKde, sVerdikt, sb.ToString());
                    m_Hlaska(sVerdikt);
                    return;
                }

                // Režim nahradiť: najprv sa vypíše, čo sa zmaže.
                if (oPlan.p_JeNahradit)
                {
                    sb.AppendLine().AppendLine(m_T("=== REŽIM NAHRADIŤ - najprv sa zmaže {0} riadkov ===", new object[] { oPlan.p_VymazeSa }));
                    foreach (PlanVymazu oP in oPlan.p_Vymaz)
                        sb.Append("   ").Append(oP.p_Tabulka).Append("  ").Append(oP.p_Pocet).AppendLine();
                }

                // Writes according to the same plan that was just reported, and returns the number
                // of records written.
                int iZapisane = oIns.m_Vykonaj(oPlan, oBalik);

                // Each deleted table is listed after the run together with its backup.
                foreach (PlanVymazu oV in oPlan.p_Vymaz)
                    sb.AppendLine(m_T("  zmazané {0} z {1}, záloha {2}",
                        new object[] { oV.p_Pocet, oV.p_Tabulka, oV.p_Zaloha }));

                sb.AppendLine().Append("=== NAINŠTALOVANÉ: ").Append(iZapisane).Append(" záznamov ===").AppendLine();

                // The database name is stored in the company database only after the data is in
                // place.
                string sNas = m_ZapisDbn(sDb, sb);

                // Pravidlá idú do firemnej databázy ako samostatný krok.
                string sPravidlaZapis = m_Pravidla(true, sb);

                // Only the U_CALLAZA_DBN result decides between HOTOVO and CHYBA. The rules result
                // is appended as text but does not change the verdict.
                bool bDbn = sNas.StartsWith("U_CALLAZA_DBN = ", StringComparison.Ordinal);
                sVerdikt = (bDbn ? "HOTOVO. " : "CHYBA - ") + "Poštári: " + iZapisane + " záznamov do spoločnej databázy " + sDb
                         + ".  @CALLAZA_FNAS: " + sNas + ".";
                sVerdikt += "  Pravidlá do firemnej DB (samostatný krok): " + sPravidlaZapis + ".";
            }
            catch (Exception ex)
            {
                sb.AppendLine().AppendLine().Append(ex.Message);
                sVerdikt = m_T("CHYBA - zastavené, nič ďalšie nebeží. {0}", new object[] { m_PrvyRiadok(ex.Message) });
            }

            m_Log(sKde, sVerdikt, sb.ToString());
            m_Hlaska(sVerdikt);
        }

        /// <summary>Preklad textu.</summary>
        private static string m_T(string a_sSk)
        {
            return Texty.m_T(a_sSk);
        }

        /// <summary>Preklad so vsunutými hodnotami ({0}).</summary>
        private static string m_T(string a_sSk, params object[] a_args)
        {
            return Texty.m_T(a_sSk, a_args);
        }

        /// <summary>Prvý riadok viacriadkového hlásenia pre status bar.</summary>
        private static string m_PrvyRiadok(string a_s)
        {
            if (string.IsNullOrEmpty(a_s)) return "";
            string[] riadky = a_s.Replace("\r", "").Split('\n');
            // Example: "A\r\nB" loses the carriage returns, splits into "A" and "B", and gives
            // "A".
            return riadky.Length > 0 ? riadky[0].Trim() : "";
        }

        /// <summary>
        /// Potvrdenie cez MessageBox SAP-u; pri chybe sa berie ako nie.
        /// </summary>
        private bool m_Potvrdene(string a_sCo, string a_sVarovanie)
        {
            try
            {
                // Button 2, "Nie", is the default. Only a return of 1, the "Áno" button, counts as
                // confirmed.
                int iOdpoved = _app.MessageBox(a_sCo + Environment.NewLine + Environment.NewLine
                    + a_sVarovanie + Environment.NewLine + Environment.NewLine
                    + m_T("Pokračovať?"), 2, m_T("Áno"), m_T("Nie"), "");

                return iOdpoved == 1;
            }
            catch (Exception ex)
            {
                m_Log("Potvrdenie", "NEPODARILO SA SPÝTAŤ - nič sa nezapísalo.", ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Štruktúra, ktorú nesie dodávka - overí sa alebo vykoná.
        /// </summary>
        private static void m_StrukturaZDodavky(Balik a_b, string a_sDb, IDbConnection a_con,
            bool a_bNaozaj, System.Text.StringBuilder a_sb)
        {
            if (a_b.p_Struktura == null || a_b.p_Struktura.p_Tabulky.Count == 0)
                throw new Exception(m_T("Dodávka {0} NENESIE ŠTRUKTÚRU a bez nej sa inštalovať nesmie.", new object[] { a_b.p_Verzia ?? "" })
                    + Environment.NewLine
                    + m_T("Je to dodávka vydaná pred 18.10.2026 alebo poškodený súbor - zaobstaraj novú."));

            InstalaciaCommon oInst = new InstalaciaCommon(a_con);
            // The delivery's version is handed to the installer before it checks or creates the
            // structure.
            oInst.p_Verzia = a_b.p_Verzia;

            IList<InstalaciaKrok> oKroky = a_bNaozaj
                ? oInst.m_Vykonaj(a_sDb, a_b.p_Struktura)
                : oInst.m_Over(a_sDb, a_b.p_Struktura);

            a_sb.AppendLine(a_bNaozaj ? "=== ŠTRUKTÚRA - vykonané ===" : "=== ŠTRUKTÚRA - overenie, nič sa nezmenilo ===");

            int iZmeny = 0;
            foreach (InstalaciaKrok oKrok in oKroky)
            {
                a_sb.Append(oKrok).AppendLine();
                // Steps are counted as in m_Struktura: a blank p_Znak means nothing to do.
                if (oKrok.p_Znak != ' ') iZmeny++;
            }

            a_sb.Append(iZmeny == 0
                ? "Štruktúra sedí, nebolo čo robiť."
                : (a_bNaozaj ? "Zmenených vecí: " : "Vecí na zmenu: ") + iZmeny)
                .AppendLine().AppendLine();
        }

        #endregion

        #region Výstup text

        private string m_Hodnota(string a_sUid)
        {
            try
            {
                // Returns the trimmed value, or "" when the item is missing, for example a
                // debug-only field. Callers therefore cannot tell a missing field from an empty
                // one.
                SAP.EditText oPole = (SAP.EditText)_form.Items.Item(a_sUid).Specific;
                return (oPole.Value ?? "").Trim();
            }
            catch
            {
                return "";
            }
        }

        private void m_Dajme(string a_sUid, string a_sHodnota)
        {
            try
            {
                // Writing to a missing item is silently skipped.
                SAP.EditText oPole = (SAP.EditText)_form.Items.Item(a_sUid).Specific;
                oPole.Value = a_sHodnota ?? "";
            }
            catch { }
        }

        /// <summary>
        /// Súbor s výpisom okna, vedľa AddOnu alebo v dočasnom priečinku.
        /// Ak sa nedá písať nikam, výpis ide len do poľa.
        /// </summary>
        private string m_LogSubor()
        {
            if (_sLogSubor != null)
                return _sLogSubor;

            // Set to "" before trying, so when every location fails the empty result is cached and
            // later calls do not try again.
            _sLogSubor = "";

            string[] asKam = new string[] {
                AppDomain.CurrentDomain.BaseDirectory,
                Path.GetTempPath() };

            foreach (string sPriecinok in asKam)
            {
                try
                {
                    string sPokus = Path.Combine(sPriecinok, "dFeFaktura_instalacia.log");

                    // The header line also serves as a write test. BaseDirectory is tried first,
                    // then the temp folder, and the first that accepts the write is kept.
                    File.AppendAllText(sPokus,
                        "=== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        + "  inštalácia spoločnej databázy - okno otvorené"
                        + Environment.NewLine,
                        System.Text.Encoding.UTF8);

                    _sLogSubor = sPokus;
                    break;
                }
                catch
                {
                    continue;
                }
            }

            return _sLogSubor;
        }

        /// <summary>
        /// Zapíše blok do súboru s výpisom aj do poľa výpisu v okne.
        /// Verdikt začínajúci na CHYBA nastaví príznak zlyhania.
        /// </summary>
        private void m_Log(string a_sAkcia, string a_sVerdikt, string a_sText)
        {
            // Only a non-empty verdict changes _bZlyhalo, and it sets it to whether the verdict
            // starts with CHYBA, ignoring case; a success verdict therefore clears an earlier
            // failure.
            if (!string.IsNullOrEmpty(a_sVerdikt))
                _bZlyhalo = a_sVerdikt.StartsWith("CHYBA", StringComparison.OrdinalIgnoreCase);

            System.Text.StringBuilder sZapis = new System.Text.StringBuilder();
            sZapis.Append("=== ").Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"))
                  .Append("  ").Append(Texty.m_T(a_sAkcia)).AppendLine();

            if (!string.IsNullOrEmpty(a_sVerdikt))
                sZapis.Append(">>> ").AppendLine(Texty.m_TRiadky(a_sVerdikt));

            if (!string.IsNullOrEmpty(a_sText))
                sZapis.AppendLine().AppendLine(Texty.m_TRiadky(a_sText.TrimEnd()));

            string sBlok = sZapis.ToString();

            try
            {
                string sSubor = m_LogSubor();
                if (sSubor.Length > 0)
                    File.AppendAllText(sSubor, sBlok, System.Text.Encoding.UTF8);
            }
            catch { }

            try
            {
                SAP.EditText oVyp = (SAP.EditText)_form.Items.Item("EDLOG").Specific;
                string sStary = oVyp.Value ?? "";

                string sNovy = sStary.Length > 0
                    ? sStary.TrimEnd() + Environment.NewLine + Environment.NewLine + sBlok
                    : sBlok;

                // Example: a new text of 70 000 characters is searched for the first "=== " from
                // index 10 000. When one is found, the text starts there; otherwise the last 60
                // 000 characters are kept.
                if (sNovy.Length > c_iLogMax)
                {
                    // Odreže sa začiatok, po najbližší začiatok bloku.
                    int iA = sNovy.IndexOf("=== ", sNovy.Length - c_iLogMax, StringComparison.Ordinal);
                    sNovy = iA > 0 ? sNovy.Substring(iA) : sNovy.Substring(sNovy.Length - c_iLogMax);
                }

                oVyp.Value = sNovy;

                // Moving focus to the log field keeps the newest entry in view; a failure is
                // ignored.
                try { _form.ActiveItem = "EDLOG"; }
                catch { }
            }
            catch
            {
            }
        }

        /// <summary>Výpis bez akcie a verdiktu.</summary>
        private void m_Log(string a_sText)
        {
            // Logs with no action and no verdict, so _bZlyhalo stays unchanged.
            m_Log("", "", a_sText);
        }

        /// <summary>Hlásenie do status baru, že akcia beží.</summary>
        private void m_Bezi(string a_sAkcia)
        {
            m_Hlaska("eFAKTURA - beží: " + a_sAkcia + " ...");
        }

        /// <summary>
        /// Hlásenie do status baru; typ sa určí podľa textu.
        /// </summary>
        private void m_Hlaska(string a_sText)
        {
            // The type is chosen from the untranslated text, before m_Hlaska translates it for
            // display.
            m_Hlaska(a_sText, m_TypHlasky(a_sText));
        }

        /// <summary>
        /// Hlásenie do status baru SAP-u.
        /// </summary>
        private void m_Hlaska(string a_sText, SAP.BoStatusBarMessageType a_typ)
        {
            try
            {
                _app.StatusBar.SetText(Texty.m_T(a_sText), SAP.BoMessageTime.bmt_Short, a_typ);
            }
            catch { }
        }

        /// <summary>Typ hlásenia podľa textu.</summary>
        private static SAP.BoStatusBarMessageType m_TypHlasky(string a_sText)
        {
            // Example: "eFAKTURA - beží: Zisti ..." in upper case contains "BEŽÍ:" and gives a
            // warning. Texts with CHYBA, NEDÁ SA, NEPOUŽITEĽNÁ or !!! give an error. Everything
            // else counts as success.
            string s = (a_sText ?? "").ToUpperInvariant();

            if (s.IndexOf("CHYBA") >= 0 || s.IndexOf("NEDÁ SA") >= 0
                || s.IndexOf("NEPOUŽITEĽNÁ") >= 0 || s.IndexOf("!!!") >= 0)
                return SAP.BoStatusBarMessageType.smt_Error;

            if (s.IndexOf("BEŽÍ:") >= 0)
                return SAP.BoStatusBarMessageType.smt_Warning;

            return SAP.BoStatusBarMessageType.smt_Success;
        }

        #endregion
    }
}
