/*
 * Builds and drives a SAP Business One form that installs a Windows service by running an external
 * installer executable with elevated rights. m_Otvor subscribes to item events, adds the form type
 * to the event filter and builds the form. The form's fields are prefilled from the context, the
 * company database and files found next to the running program. Button presses reach m_Udalost,
 * which routes them to location detection, file pickers, a verification run or the real install.
 * m_Spusti writes field values and passwords to a temporary key=value file, runs the installer on
 * it, reads back the installer's new log lines and maps its exit code to a result text; progress
 * goes through m_Log to a persistent file and the form's output box.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;
using CALLAZA.Uni.GlobalCrypting;
using SAPbouiCOM;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// DOČASNÉ okno na inštaláciu Windows služby.
    ///
    /// Spustí nástroj dFeInstalSluzby.exe. Parametre sa mu dajú len do súboru,
    /// ktorý sa po behu zmaže.
    /// </summary>
    public partial class FormInstalaciaSluzby
    {
        /// <summary>
        /// Used as both the form's UniqueID and its FormType. m_Otvor looks the form up by this ID
        /// to allow only one open instance, and m_Udalost ignores events whose FormTypeEx differs.
        /// </summary>
        private const string c_sTyp = "CALLAZA_INSL";

        /// <summary>
        /// SAP UI application; it is the source of the form, the message boxes, the status bar and
        /// the item events.
        /// </summary>
        private readonly SAPbouiCOM.Application _app;
        /// <summary>
        /// Supplies connection, company, server and path data. It is disposed by this class only
        /// when p_VlastnikKontextu is true.
        /// </summary>
        private readonly EfakturaKontext _kontext;

        /// <summary>
        /// Null until m_Postav runs. Every helper that touches items wraps the access in try/catch,
        /// so calls made before the form exists or after it closes do nothing.
        /// </summary>
        private SAPbouiCOM.Form _form;
        /// <summary>
        /// true, kým sú prihlásené udalosti aplikácie (m_Otvor až m_Odpoj).
        /// </summary>
        private bool _bOdoberam;

        /// <summary>
        /// Client width of the form; the output box at 920 wide plus its 10 px left offset fills
        /// it.
        /// </summary>
        private const int c_iSirka = 940;

        /// Ladiace polia a tlačidlá (zdroj, inštalačka, Zisti, Over) sa zobrazia len v ladiacom režime.
        private bool _bLadenie;

        /// Kde sme - zisťuje m_Zisti.
        private MiestoSpustenia _miesto;

        /// Kód inštalačky: predpoklady nesedia.
        private const int c_iPredpoklady = 4;

        /// Najväčšia dĺžka výpisu v okne.
        private const int c_iLogMax = 60000;

        /// Cesta k trvalému logu tohto okna; null = ešte nezistená, "" = nedá sa zapísať.
        private string _sLogSubor;

        /// <summary>
        /// Set by m_Hotovo after an install run; when true, the next press of the install button
        /// closes the form instead of installing again.
        /// </summary>
        private bool _bHotovo;

        /// SQL konto prevzaté z nastavení. Heslo sa do poľa nedáva.
        private string _sSqlHesloZNastaveni = "";
        /// <summary>
        /// SQL user name read from the settings table. m_Spusti reuses the stored password only
        /// when the name in EDSQL still equals this value, ignoring case.
        /// </summary>
        private string _sSqlMenoZNastaveni = "";

        /// <summary>
        /// Detected service source directory. m_Cesta falls back to it when EDZDR is empty or
        /// absent, which it is outside debug mode because the field is then never created.
        /// </summary>
        private string _sZdroj = "";
        /// <summary>
        /// Detected installer path, the fallback for EDEXE in the same way as _sZdroj; empty when
        /// no candidate file was found.
        /// </summary>
        private string _sExe = "";

        /// <summary>
        /// Defaults: the form subscribes to events itself and does not own the context. A caller
        /// that turns off p_VlastneUdalosti must pass its item events to m_Udalost.
        /// </summary>
        public FormInstalaciaSluzby(SAPbouiCOM.Application a_app, EfakturaKontext a_kontext)
        {
            // Both arguments are required because every method dereferences them without further
            // null checks.
            if (a_app == null) 
            { 
                throw new ArgumentNullException("a_app");
            }
            if (a_kontext == null)
            {
                throw new ArgumentNullException("a_kontext");
            }
            _app = a_app; _kontext = a_kontext;
            // Must be set before m_Otvor, which reads it to decide whether to attach m_ItemEvent.
            p_VlastneUdalosti = true;
            // When true, the context is disposed in m_Odpoj or when m_Otvor finds the form already
            // open, so the caller must not use it afterwards.
            p_VlastnikKontextu = false;
        }

        public bool p_VlastneUdalosti { get; set; }
        public bool p_VlastnikKontextu { get; set; }

        /// <summary>
        /// Otvorí okno: prihlási udalosti (ak ich okno spracúva samo), pridá sa do filtra,
        /// postaví okno s predvyplnením a ukáže ho. Keď je už otvorené, len ho vyberie.
        /// </summary>
        public void m_Otvor()
        {
            // Forms.Item throws when no form has this UniqueID, so the empty catch turns "not
            // open" into a null reference.
            SAPbouiCOM.Form oOtvorene = null;
            try { oOtvorene = _app.Forms.Item(c_sTyp); }
            catch { }
            if (oOtvorene != null)
            {
                try { oOtvorene.Select(); }
                catch { }
                // Tento objekt okno nedostane - kontext, ktorý mu patrí, sa hneď uvoľní.
                if (p_VlastnikKontextu)
                {
                    // This instance never gets a form, so an owned context would otherwise stay
                    // undisposed.
                    _kontext.Dispose();
                }
                return;
            }

            try
            {
                // _bOdoberam guards against attaching the same handler twice if m_Otvor is called
                // again on this instance.
                if (p_VlastneUdalosti && !_bOdoberam)
                {
                    _app.ItemEvent += m_ItemEvent;
                    _bOdoberam = true;
                }
                // Filter registration must come before the form is shown, otherwise a filtered
                // application would not deliver the button presses.
                m_DoFiltra();
                m_Postav();
                // m_Postav builds the form hidden; it is shown only after all items exist and
                // prefilling has run.
                _form.Visible = true;
            }
            catch
            {
                // On any failure, unsubscribe (and dispose an owned context), close a partially
                // built form and rethrow, so the caller sees the original exception.
                m_Odpoj();
                try
                {
                    if (_form != null)
                    {
                        _form.Close();
                    }
                }
                catch
                {
                }
                throw;
            }
        }

        /// <summary>Odhlási udalosti a uvoľní kontext, ak patrí oknu. Druhé volanie už nič nepokazí.</summary>
        public void m_Odpoj()
        {
            // The flag is cleared before detaching, so a second call, for example from a later
            // FORM_UNLOAD, skips the removal.
            if (_bOdoberam)
            {
                _bOdoberam = false;
                try { _app.ItemEvent -= m_ItemEvent; }
                catch { }
            }
            if (p_VlastnikKontextu)
            {
                try { _kontext.Dispose(); }
                catch { }
            }
        }

        /// <summary>
        /// SAP event handler: a_bPokracovat is the bubble flag. It stays true when m_Udalost
        /// throws, and the error is shown on the status bar instead of propagating into SAP.
        /// </summary>
        private void m_ItemEvent(string a_sFormUid, ref ItemEvent a_ev, out bool a_bPokracovat)
        {
            a_bPokracovat = true;
            try { a_bPokracovat = m_Udalost(ref a_ev); }
            catch (Exception ex) { m_Hlaska("Chyba: " + ex.Message); }
        }

        /// false = udalosť sa ďalej neposiela.
        public bool m_Udalost(ref ItemEvent a_ev)
        {
            // Events of other forms pass through untouched; every branch below returns true except
            // the handled buttons.
            if (a_ev.FormTypeEx != c_sTyp)
            {
                return true;
            }
            // Only after-action events are handled, so SAP has already processed the press or
            // unload when the code runs.
            if (a_ev.BeforeAction)
            {
                return true;
            }

            // Unloading the form is the point where the handler is detached and an owned context
            // released.
            if (a_ev.EventType == BoEventTypes.et_FORM_UNLOAD)
            {
                m_Odpoj();
                return true;
            }
            if (a_ev.EventType != BoEventTypes.et_ITEM_PRESSED)
            {
                return true;
            }

            // Handled buttons return false so SAP stops passing the event on; unknown items fall
            // through to the final return true.
            switch (a_ev.ItemUID)
            {
                case "BTNKDE":
                    // Len zistenie, nič nemení.
                    m_Zisti();
                    return false;

                // The source and installer pickers exist only in debug mode; their events can only
                // come from that layout.
                case "BTNVZDR":
                    m_Vyber("EDZDR", "Odkiaľ kopírovať súbory služby");
                    return false;

                case "BTNVEXE":
                    m_VyberExe();
                    return false;

                case "BTNVKON":
                    m_VyberKonta();
                    return false;

                // Verification run: m_Spusti(false) writes over=1, does not elevate and does not
                // touch the button state.
                case "BTNOVER":
                    m_Spusti(false);
                    return false;

                case "BTNZRUS":
                    m_Zavri();
                    return false;

                case "BTNINST":
                    // After a successful install the button caption is "OK", and pressing it
                    // closes the form.
                    if (_bHotovo)
                    {
                        m_Zavri();
                        return false;
                    }
                    // Refuses when detection says this machine is the wrong one; the reason is
                    // then logged and shown on the status bar.
                    if (!m_SmieSaInstalovat())
                    {
                        return false;
                    }
                    if (m_Potvrdene("Inštalácia služby"))
                    {
                        // The output box is cleared only after confirmation, so a declined dialog
                        // keeps the previous output.
                        m_VycistiVypis();
                        m_Spusti(true);
                    }
                    return false;
            }
            return true;
        }

        private void m_DoFiltra()
        {
            try
            {
                // An empty filter means SAP delivers all events, and adding a form type would
                // restrict delivery to the listed ones, so the method leaves it alone.
                EventFilters filter = _app.GetFilter();
                if (filter == null || filter.Count == 0)
                {
                    // Bez filtra prichádzajú všetky udalosti - nič sa nepridáva.
                    return;
                }
                foreach (BoEventTypes typ in new BoEventTypes[] { BoEventTypes.et_ITEM_PRESSED, BoEventTypes.et_FORM_CLOSE, BoEventTypes.et_FORM_UNLOAD })
                {
                    EventFilter f;
                    // filter.Item throws when the event type is not yet in the filter; the catch
                    // and the null check both fall back to adding it.
                    try { f = filter.Item(typ); }
                    catch { f = filter.Add(typ); }
                    if (f == null)
                    {
                        f = filter.Add(typ);
                    }
                    // AddEx throws when the form type is already listed for this event, which is
                    // harmless here.
                    try { f.AddEx(c_sTyp); }
                    catch { /* už to tam je */ }
                }
                // Changes to the filter object take effect only after it is passed back to
                // SetFilter; any failure of the whole step is ignored and the form still opens.
                _app.SetFilter(filter);
            }
            catch { }
        }

        /// <summary>
        /// Lays out the form with absolute pixel positions and then prefills it. The debug layout
        /// is 60 px taller and adds the source/installer rows and the Zisti/Over buttons.
        /// </summary>
        private void m_Postav()
        {
            // Creation parameters use c_sTyp for both IDs, so a second AddEx with the same
            // UniqueID would fail; m_Otvor prevents that by checking Forms.Item first.
            FormCreationParams o_par = (FormCreationParams)_app.CreateObject(BoCreatableObjectType.cot_FormCreationParams);
            o_par.UniqueID = c_sTyp;
            o_par.FormType = c_sTyp;

            o_par.BorderStyle = BoFormBorderStyle.fbs_Sizable;

            _form = _app.Forms.AddEx(o_par);
            _form.Title = "eFAKTURA - inštalácia služby (dočasné)";

            _form.Left = 90;
            _form.Top  = 60;
            _form.ClientWidth  = c_iSirka;                
            // 620 in debug mode, 560 otherwise; the output box and the buttons below are
            // positioned from this value.
            _form.ClientHeight = _bLadenie ? 620 : 560;
            _form.Visible = false;

            // Verzie knižníc.
            m_TextVpravo("LBLV", 8, "dFeFaktura    " + m_Verzia(typeof(CALLAZA.EFAKTURY.Lib.Install.Dodavka)));
            m_TextVpravo("LBLV2", 24, "dFeFakturaUi  " + m_Verzia(typeof(FormInstalaciaSluzby)));

            m_Text("L10", 10, 8, 400, "Kam sa inštaluje");
            m_Text("L11", 10, 30, 110, "Firma (CompanyDb)");
            m_Edit("EDFIR", 124, 28, 200);
            m_Text("L12", 340, 30, 70, "Common");
            m_Edit("EDCOM", 414, 28, 170);
            m_Text("L13", 600, 30, 50, "Server");
            m_Edit("EDSRV", 654, 28, 180);

            m_Text("L14", 10, 54, 110, "Platforma");
            m_Edit("EDPLA", 124, 52, 200);
            m_Text("L15", 340, 54, 70, "Základ");
            m_Edit("EDZAK", 414, 52, 420);

            // EDZDR and EDEXE are created only here. Outside debug mode m_Dajme on them silently
            // does nothing and m_Hodnota returns "", so the detected _sZdroj and _sExe are used.
            if (_bLadenie)
            {
                m_Text("L20", 10, 82, 400, "Odkiaľ a čím");
                m_Text("L21", 10, 104, 110, "Súbory služby");
                m_Edit("EDZDR", 124, 102, 540);
                m_Tlacidlo("BTNVZDR", 668, 101, 24, "…");

                m_Text("L22", 10, 128, 110, "Inštalačka (.exe)");
                m_Edit("EDEXE", 124, 126, 540);
                m_Tlacidlo("BTNVEXE", 668, 125, 24, "…");
            }

            m_Text("L30", 10, 156, 400, "Pod čím služba pobeží");
            m_Text("L30A", 10, 178, 110, "Rola");
            m_Edit("EDROLA", 124, 176, 200);
            // Hint for EDROLA: m_Roly passes an empty value as "one service does everything" and
            // expands "*" to all roles.
            m_Text("L30C", 360, 178, 560, "prázdne = jedna služba robí všetko   |   * = tri: SEND, STAT, RECV");

            m_Text("L31", 10, 202, 110, "Konto služby");
            m_Edit("EDKON", 124, 200, 200);
            m_Tlacidlo("BTNVKON", 328, 199, 24, "…");

            // An empty EDKON means the installer receives an empty konto= line; the hint text
            // describes that as LocalSystem.
            m_Text("L32", 360, 202, 290, "prázdne = LocalSystem (na sieť nedovidí)");

            m_Text("L33", 10, 226, 110, "SQL meno");

            // Filled by m_SqlZNastaveni from the settings table; the matching password is kept in
            // a field and never shown in the form.
            m_Edit("EDSQL", 124, 224, 200);

            m_Text("L35", 10, 250, 110, "Adresáre XML");
            m_Edit("EDADR", 124, 248, 540);
            if (_bLadenie)
            {
                m_Text("L34", 340, 226, 240, "prázdne = prihlásenie Windows, teda konto služby");
                m_Text("L36", 668, 252, 260, "viac oddeľ bodkočiarkou");

                m_Tlacidlo("BTNKDE", 124, 274, 70, "Zisti");
                m_Tlacidlo("BTNOVER", 200, 274, 70, "Over");
                m_Text("L40", 276, 278, 658, "Zisti ani Over nič nemenia a nepýtajú si práva.");
            }

            // Top of the output box. Example: normal layout 284, so its height is 560 - 284 - 54 =
            // 222; debug layout 306 and 620 - 306 - 54 = 260.
            int iVyp = _bLadenie ? 306 : 284;
            m_Text("L41", 10, iVyp - 18, 400, "Výpis");
            SAPbouiCOM.Item iLog = _form.Items.Add("EDLOG", BoFormItemTypes.it_EXTEDIT);
            iLog.Left = 10;
            iLog.Top = iVyp;
            iLog.Width = 920;
            iLog.Height = _form.ClientHeight - iVyp - 54;

            // Buttons sit 40 px above the bottom edge: at 520 normally, at 580 in debug mode.
            int iTl = _form.ClientHeight - 40;
            m_Tlacidlo("BTNINST", 10, iTl, 100, "Nainštaluj");
            m_Tlacidlo("BTNZRUS", 116, iTl, 80, "Zruš");

            // Prefilling runs after all items exist because it writes into them and logs into
            // EDLOG.
            m_Predvyplnenie();
        }

        /// Údaje sa nepýtajú od používateľa - berú sa zo SAP, z konfigurácie,
        /// z nastavení segmentu a z toho, čo je na stroji.
        private void m_Predvyplnenie()
        {
            // Order matters: the SAP values are logged first, then the connection is made usable,
            // because m_SqlZNastaveni and m_Zisti below both need the database.
            m_ZoSapu();
            m_ZabezpecSpojenie();
            m_OdkialCommon();

            try
            {
                m_Dajme("EDFIR", _kontext.p_CompanyDb);
                m_Dajme("EDCOM", _kontext.p_CommonDbZakaznika);

                // Any platform other than Hana is shown as MsSql.
                if (_kontext.p_Platform == DbPlatform.Hana)
                {
                    m_Dajme("EDPLA", "Hana");
                }
                else
                {
                    m_Dajme("EDPLA", "MsSql"); // default
                }

                // Fixed default install base directory; the user can overwrite it before
                // installing.
                m_Dajme("EDZAK", "C:\\ProgramCALLAZA\\dFeFaktura");
                m_Dajme("EDSRV", m_Server());

                // Directory of the running program; it is both a possible service source and the
                // root of the installer search.
                string sVeliteleBin = AppDomain.CurrentDomain.BaseDirectory;

                // Only a directory that actually contains the service executable is taken as the
                // source.
                if (File.Exists(Path.Combine(sVeliteleBin, "dFeFakturaSvc.exe")))
                {
                    _sZdroj = sVeliteleBin;
                    // Predvyplnené viditeľne, aby bolo vidieť, odkiaľ sa bude kopírovať.
                    m_Dajme("EDZDR", sVeliteleBin);
                }

                // Re-read through m_Cesta so a value typed into EDZDR takes precedence over the
                // detected directory.
                string sZdroj = m_Cesta("EDZDR", _sZdroj);

                // Candidates are tried in order: the source directory, the program directory,
                // EFAKTURY\Install under it, then EFAKTURY. The first existing path wins.
                List<string> lstKandidati = new List<string>();
                if (sZdroj.Length > 0)
                {
                    lstKandidati.Add(Path.Combine(sZdroj, "dFeInstalSluzby.exe"));
                }
                lstKandidati.Add(Path.Combine(sVeliteleBin, "dFeInstalSluzby.exe"));
                lstKandidati.Add(Path.Combine(Path.Combine(Path.Combine(sVeliteleBin, "EFAKTURY"), "Install"), "dFeInstalSluzby.exe"));
                lstKandidati.Add(Path.Combine(Path.Combine(sVeliteleBin, "EFAKTURY"), "dFeInstalSluzby.exe"));
                string sNajdeny = m_PrvyExistujuci(lstKandidati);
                if (sNajdeny.Length > 0)
                {
                    _sExe = sNajdeny;
                    m_Dajme("EDEXE", sNajdeny);
                }
                else
                {
                    // On failure the whole candidate list is logged, one path per indented line,
                    // so the user sees where to put the installer.
                    m_Log("dFeInstalSluzby.exe sa nenašiel. Hľadalo sa v:" + Environment.NewLine + "   "
                        + string.Join(Environment.NewLine + "   ", lstKandidati.ToArray()));
                }

                // Adresáre z nastavení segmentu, SQL konto zo @CALLAZA_FSERV.
                m_DajmeAkJe("EDADR", m_AdresareZNastaveni());
                m_SqlZNastaveni();

                // Detection runs once here so that m_SmieSaInstalovat can usually use the cached
                // result.
                m_Zisti();
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining prefilling steps; the fields filled so far keep
                // their values.
                m_Log("Predvyplniť sa nepodarilo: " + ex.Message);
            }
        }

        /// <summary>
        /// Opens the account picker with the current value. Null means cancelled and changes
        /// nothing, while an empty string is a valid choice that clears the account.
        /// </summary>
        private void m_VyberKonta()
        {
            String sVybrate = FormKontoSluzby.m_Vyber(m_Hodnota("EDKON"));
            if (sVybrate == null)
            {
                return;
            }
            m_Dajme("EDKON", sVybrate);
            m_Log(sVybrate.Length == 0
                ? "Konto služby: prázdne - pobeží ako LocalSystem."
                : "Konto služby: " + sVybrate);
        }

        /// SQL konto zo @CALLAZA_FSERV. Heslo sa dešifruje, ak je v @CALLAZA_FNAS zapnuté šifrovanie.
        /// Meno sa vyplní do EDSQL, heslo zostane mimo poľa.
        private void m_SqlZNastaveni()
        {
            try
            {
                // All three values are single-row reads; COALESCE makes a NULL column come back as
                // an empty string.
                IFirmaPristup pristup = _kontext.m_FirmaPristup();
                string sUsrs = pristup.m_Text(
                    "SELECT TOP 1 COALESCE(\"U_CALLAZA_USRS\", '') FROM \"@CALLAZA_FSERV\"");
                // Without a user name the password is not read either, so m_Spusti will prompt for
                // it.
                if (sUsrs.Length == 0)
                {
                    m_Log("@CALLAZA_FSERV.U_CALLAZA_USRS je prázdne - SQL konto treba zadať ručne. "
                        + "Vypĺňa sa v nastaveniach segmentu.");
                    return;
                }
                _sSqlMenoZNastaveni = sUsrs;
                m_Dajme("EDSQL", sUsrs);

                string sPusrs = pristup.m_Text(
                    "SELECT TOP 1 COALESCE(\"U_CALLAZA_PUSRS\", '') FROM \"@CALLAZA_FSERV\"");
                string sCrip = pristup.m_Text(
                    "SELECT TOP 1 COALESCE(\"U_CALLAZA_CRIP\", '') FROM \"@CALLAZA_FNAS\"");
                // The password is decrypted only when @CALLAZA_FNAS.U_CALLAZA_CRIP is "Y",
                // ignoring case. Otherwise it is used as stored.
                if (sPusrs.Length > 0 && sCrip.Equals("Y", StringComparison.OrdinalIgnoreCase))
                {
                    sPusrs = new CALLAZA_GlobalCrypting("", "").CALLAZA_m_DecryptDataG(
                        "G", sPusrs);
                }
                // A null result of decryption is stored as empty, and m_Spusti then prompts for
                // the password.
                _sSqlHesloZNastaveni = sPusrs ?? "";

                // Only the user name and whether a password was obtained are logged, never the
                // password.
                m_Log("SQL konto z nastavení: " + sUsrs
                    + (_sSqlHesloZNastaveni.Length > 0
                        ? "   heslo prevzaté z @CALLAZA_FSERV, pýtať sa naň netreba"
                        : "   HESLO SA NEPODARILO PREVZIAŤ - bude sa pýtať"));
            }
            catch (Exception ex)
            {
                m_Log("SQL konto z nastavení sa nepodarilo prečítať: " + ex.Message
                    + Environment.NewLine + "Zadaj ho ručne.");
            }
        }

        /// <summary>
        /// Confirmation for the real install, with the standard warning about copying files,
        /// writing the config, registering the service and the UAC prompt.
        /// </summary>
        private bool m_Potvrdene(string a_sCo)
        {
            return m_Potvrdene(a_sCo,
                  "Skopíruje súbory na server, zapíše .config a zaregistruje službu. "
                + "Potom vyskočí UAC.");
        }

        private bool m_Potvrdene(string a_sCo, string a_sVarovanie)
        {
            try
            {
                // SAP MessageBox: default button 2 ("Nie"), and the return value is the 1-based
                // index of the pressed button, so only "Áno" gives 1.
                int iOpt = _app.MessageBox(
                    a_sCo + Environment.NewLine + Environment.NewLine
                    + a_sVarovanie
                    + Environment.NewLine + Environment.NewLine
                    + "Pokračovať?",
                    2, "Áno", "Nie", "");
                return (iOpt == 1);
            }
            catch (Exception ex)
            {
                // A failure to show the dialog counts as "No", so nothing runs unconfirmed.
                m_Log("Potvrdenie sa nepodarilo zobraziť - nič sa neinštalovalo. " + ex.Message);
                return false;
            }
        }

        /// Ručne zadaná hodnota má prednosť pred zistenou.
        private string m_Cesta(string a_sUid, string a_sZistena)
        {
            // m_Hodnota trims and returns "" for a missing item, so a whitespace-only or absent
            // field falls back to the detected value.
            string sRucne = m_Hodnota(a_sUid);
            if (sRucne.Length > 0)
            {
                return sRucne;
            }
            return a_sZistena;
        }

        private void m_TextVpravo(string a_sUid, int a_iTop, string a_sText)
        {
            // Right-aligned column at x=700, width 230, used for the version labels.
            m_Text(a_sUid, 700, a_iTop, 230, a_sText);
        }

        /// <summary>
        /// Static label 14 px high; the caption is passed through Texty.m_T before display.
        /// </summary>
        private void m_Text(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAPbouiCOM.Item oIt = _form.Items.Add(a_sUid, BoFormItemTypes.it_STATIC);
            oIt.Left = a_iLeft; oIt.Top = a_iTop; oIt.Width = a_iWidth; oIt.Height = 14;
            ((SAPbouiCOM.StaticText)oIt.Specific).Caption = Texty.m_T(a_sText);
        }

        /// <summary>
        /// Edit field 16 px high with no initial value; values are set later through m_Dajme.
        /// </summary>
        private void m_Edit(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth)
        {
            SAPbouiCOM.Item oIt = _form.Items.Add(a_sUid, BoFormItemTypes.it_EDIT);
            oIt.Left = a_iLeft; oIt.Top = a_iTop; oIt.Width = a_iWidth; oIt.Height = 16;
        }

        /// <summary>
        /// Button 19 px high; the caption goes through the same Texty.m_T call as labels.
        /// </summary>
        private void m_Tlacidlo(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAPbouiCOM.Item oIt = _form.Items.Add(a_sUid, BoFormItemTypes.it_BUTTON);
            oIt.Left = a_iLeft; oIt.Top = a_iTop; oIt.Width = a_iWidth; oIt.Height = 19;
            ((SAPbouiCOM.Button)oIt.Specific).Caption = Texty.m_T(a_sText);
        }

        /// <summary>
        /// Returns "?" instead of throwing, for example when the assembly name carries no version.
        /// </summary>
        private static string m_Verzia(Type a_typ)
        {
            try
            {
                return a_typ.Assembly.GetName().Version.ToString();
            }
            catch
            {
                return "?";
            }
        }

        // -----------------------------------------------------------------
        //  Kde sa inštaluje
        // -----------------------------------------------------------------

        /// true = pokračuj. false = odtiaľto sa to nespustí - stlačenie nerobí nič
        /// a povie sa, na ktorý stroj to má ísť. Ak sa nedá zistiť, kde sme, pokračuje sa.
        private bool m_SmieSaInstalovat()
        {
            // Detection is retried once if it has not succeeded yet.
            if (_miesto == null)
            {
                m_Zisti();
            }
            // When location cannot be determined at all, the install is allowed; only a known
            // negative result blocks it.
            if (_miesto == null || _miesto.p_Moze)
            {
                return true;
            }

            // The full explanation goes to the output box, and a short reason goes to the status
            // bar, where the "NEDÁ SA" text makes m_Hlaska use the error type.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("ODTIALTO SA INŠTALOVAŤ NEDÁ - nič sa nestalo.")
                .AppendLine()
                .Append(_miesto.m_Popis())
                .AppendLine()
                .AppendLine("Služba sa vždy zaregistruje na TOMTO stroji, nie na serveri. Spusti AddOn priamo na serveri, alebo tam")
                .AppendLine("spusti dFeInstalSluzby.exe.");
            m_Log(sb.ToString());
            m_Hlaska("NEDÁ SA - " + _miesto.m_PrecoNie() + ". Pozri výpis.");
            return false;
        }

        /// <summary>
        /// Determines where the form runs from the connection and the application server. On
        /// failure, an earlier result in _miesto is kept and the error is only logged.
        /// </summary>
        private void m_Zisti()
        {
            try
            {
                MiestoSpustenia miesto = InstalaciaSluzby.m_KdeSme(_kontext.p_Connection, _kontext.p_AppServer);
                _miesto = miesto;
                m_Log(miesto.m_Popis());
            }
            catch (Exception ex)
            {
                m_Log("Zistiť, kde sme, sa nepodarilo: " + ex.Message);
            }
        }

        /// <summary>
        /// Server name parsed from the connection string, or "" when there is no connection or
        /// parsing fails.
        /// </summary>
        private string m_Server()
        {
            try
            {
                return DbTovaren.m_ServerZRetazca(_kontext.p_Connection.ConnectionString);
            }
            catch
            {
                return "";
            }
        }

        // -----------------------------------------------------------------
        //  Predvyplnenie
        // -----------------------------------------------------------------

        /// Ak sa z konfigurácie pripojiť nedá, pýta si prihlásenie a prepne naň spojenie.
        private void m_ZabezpecSpojenie()
        {
            // Opens the configured connection if needed. Success returns at once; any failure
            // falls through to the login dialog below.
            try
            {
                IDbConnection iConn = _kontext.p_Connection;
                if (iConn.State != ConnectionState.Open)
                {
                    iConn.Open();
                }
                return;
            }
            catch (Exception ex)
            {
                m_Log("Z konfigurácie sa pripojiť nedá: " + ex.Message
                    + Environment.NewLine + "Pýtam si prihlásenie.");
            }

            // Null means the user cancelled; the form then stays usable, but database reads later
            // fail and are only logged.
            IDbConnection iPrihlas = FormPrihlasenie.m_Ziadaj(
                _kontext.p_SqlServer, _kontext.p_CompanyDb,
                "Konfigurácia je prázdna - prihlásenie treba zadať.",
                _kontext.p_Platform, _kontext.p_DbServerType);
            if (iPrihlas == null)
            {
                m_Log("Prihlásenie nezadané - databázu si okno pozrieť nevie. Zisti aj Over skončia chybou.");
                return;
            }

            // From here on the context works through the connection entered by the user.
            _kontext.m_PrepniSpojenie(iPrihlas);
            m_Log("Pokračujem pod zadaným prihlásením.");
        }

        /// Vypíše, čo sa zo SAP načítalo.
        private void m_ZoSapu()
        {
            // Values the context obtained from SAP; each empty one is logged with the consequence
            // that the code expects.
            string sLic = _kontext.p_LicencnyServer;
            string sSld = _kontext.p_SldServer;
            string sTyp = _kontext.p_SapDbTyp;
            string sSql = _kontext.p_SqlServer;

            m_Log("Zo SAP odčítané (nepýtame sa na to):"
                + Environment.NewLine + "   SQL server      : " + (sSql.Length > 0 ? sSql : "(nevrátil nič - treba @CALLAZA_FNAS.U_CALLAZA_SQLS)")
                + Environment.NewLine + "   licenčný server : " + (sLic.Length > 0 ? sLic : "(nevrátil nič - služba sa do SAP neprihlási)")
                + Environment.NewLine + "   SLD             : " + (sSld.Length > 0 ? sSld : "(nevrátil nič - prihlásenie skončí na -4009)")
                + Environment.NewLine + "   typ DB servera  : " + (sTyp.Length > 0 ? sTyp : "(nevrátil nič - zostane dst_MSSQL2019 zo vzoru)")
                + Environment.NewLine + "   firma           : " + _kontext.p_CompanyDb);
        }

        /// Vypíše spoločnú databázu a odkiaľ sa jej meno vzalo.
        private void m_OdkialCommon()
        {
            // Source description of the common database name; text containing NEDOSTUPNA, in any
            // case, marks the name as a guess and adds a warning line.
            string sOd = _kontext.p_CommonDbZdroj;

            m_Log("Spoločná databáza: " + _kontext.p_CommonDbZakaznika
                + "   (zdroj: " + sOd + ")"
                + (sOd.IndexOf("NEDOSTUPNA", StringComparison.OrdinalIgnoreCase) >= 0
                    ? Environment.NewLine + "!!! To meno je HÁDANIE - do databázy sa nedalo pozrieť. "
                      + "V @CALLAZA_FNAS.U_CALLAZA_DBN môže byť niečo iné."
                    : ""));
        }

        // -----------------------------------------------------------------
        //  Spustenie nástroja
        // -----------------------------------------------------------------

        /// Heslá sa do logu nedostanú; idú len do súboru parametrov, ktorý sa po behu zmaže.
        private void m_Spusti(bool a_bNaozaj)
        {
            // Collects the user-visible report of the run. Passwords are written only to the
            // parameter file, never into sb.
            StringBuilder sb = new StringBuilder();
            string sSubor = null;
            // Stays -1 if validation throws or elevation is declined, which m_Hotovo treats as not
            // done.
            int iKod = -1;     // -1 = neprebehlo (chyba / zrušený UAC)

            try
            {
                // Validation throws plain exceptions; the catch below turns them into a CHYBA line
                // in the report.
                string sExe = m_Cesta("EDEXE", _sExe);
                if (sExe.Length == 0 || !File.Exists(sExe))
                {
                    throw new Exception("Inštalačka sa nenašla: " + (sExe.Length == 0 ? "(cesta nie je zadaná)" : sExe));
                }

                string sFirma = m_Hodnota("EDFIR");
                string sZdroj = m_Cesta("EDZDR", _sZdroj);
                if (sFirma.Length == 0)
                {
                    throw new Exception("Nie je zadaná firma.");
                }
                if (sZdroj.Length == 0)
                {
                    throw new Exception("Nie sú zadané súbory služby.");
                }

                string sSqlHeslo = "", sKontoHeslo = "";
                string sSqlUid = m_Hodnota("EDSQL");
                string sKonto = m_Hodnota("EDKON");
                string sKoho = a_bNaozaj ? ":" : " (na overenie):";

                // The stored password is used only for the same user name as in the settings,
                // ignoring case. Example: settings user "sa" and field "SA" reuse it, while field
                // "svc" prompts.
                if (sSqlUid.Length > 0 && _sSqlHesloZNastaveni.Length > 0
                    && string.Equals(sSqlUid, _sSqlMenoZNastaveni, StringComparison.OrdinalIgnoreCase))
                {
                    sSqlHeslo = _sSqlHesloZNastaveni;
                    m_Log("Heslo pre SQL konto " + sSqlUid + " prevzaté z nastavení - nepýtam sa naň.");
                }
                else if (sSqlUid.Length > 0)
                {
                    sSqlHeslo = FormHeslo.m_Spytaj("eFAKTURA - inštalácia služby",
                        "Heslo pre SQL konto " + sSqlUid + sKoho);
                    // Null means the password dialog was cancelled. For an install the run stops;
                    // for verification it continues with an empty password.
                    if (sSqlHeslo == null)
                    {
                        if (a_bNaozaj)
                        {
                            m_Log("Zrušené - bez hesla sa inštalovať nedá.");
                            // This return skips the report logging and m_Hotovo, so the button
                            // keeps its caption; sSubor is still null, so finally has nothing to
                            // delete.
                            return;
                        }
                        sSqlHeslo = "";
                        m_Log("Heslo k SQL kontu nezadané - overí sa len to, čo sa dá bez neho.");
                    }
                }
                // Service account password is always prompted for, because only the SQL password
                // is stored in the settings.
                if (sKonto.Length > 0)
                {
                    sKontoHeslo = FormHeslo.m_Spytaj("eFAKTURA - inštalácia služby",
                        "Heslo pre konto služby " + sKonto + sKoho);
                    if (sKontoHeslo == null)
                    {
                        if (a_bNaozaj)
                        {
                            m_Log("Zrušené - bez hesla sa inštalovať nedá.");
                            return;
                        }
                        sKontoHeslo = "";
                        m_Log("Heslo ku kontu služby nezadané - adresáre aj SQL sa overia pod tebou, nie pod ním.");
                    }
                }

                // From here on sSubor holds a file with passwords, and the finally block deletes
                // it however the run ends.
                sSubor = m_ZapisParametre(sSqlHeslo, sKontoHeslo, a_bNaozaj);

                // Koniec logu pred behom - číta sa len to, čo pribudne.
                string sLog = m_CestaLogu();
                // Byte length of the installer's daily log before the run; m_PrecitajLog starts
                // reading there, so only the new lines appear.
                long lOd = 0;
                try
                {
                    if (File.Exists(sLog))
                    {
                        lOd = new FileInfo(sLog).Length;
                    }
                }
                catch
                {
                }

                sb.Append(a_bNaozaj ? "Spúšťam inštaláciu" : "Spúšťam overenie")
                   .Append(": ").AppendLine(Path.GetFileName(sExe));
                string sRoly = m_Roly();
                sb.Append("Role: ").AppendLine(sRoly.Length == 0
                    ? "jedna služba robí všetko" : sRoly);
                if (a_bNaozaj)
                {
                    sb.AppendLine("Vyskočí UAC - treba ho potvrdiť.");
                }
                sb.AppendLine();

                // Blocks until the installer exits; a declined UAC prompt returns -1 and appends
                // its own explanation to sb.
                iKod = m_Bez(sExe, sSubor, a_bNaozaj, sb);
                sb.AppendLine();

                sb.Append(m_PrecitajLog(sLog, lOd));

                sb.AppendLine();
                sb.Append(m_PodlaKodu(iKod));

                // Exit code 4 from the real install means the installer stopped before changing
                // anything; the user may force a second run.
                if (a_bNaozaj && iKod == c_iPredpoklady)
                {
                    // The first report is logged now because sb is replaced below for the forced
                    // run.
                    m_Log(sb.ToString());

                    if (!m_Potvrdene("Predpoklady nesedia", "SQL prihlásenie nefunguje alebo niektorý adresár nie je dostupný. "
                        + "NIČ SA ZATIAĽ NENAINŠTALOVALO."
                        + Environment.NewLine + Environment.NewLine
                        + "Keď budeš pokračovať, služba sa nainštaluje a nabehne, ale pracovať nebude - chyba sa objaví až v jej logu."))
                    {
                        m_Log("Zastavené - nič sa nenainštalovalo.  Oprav prihlásenie alebo práva a skús znova.");
                        return;
                    }

                    sb = new StringBuilder();
                    sb.AppendLine("POKRAČUJEM NAPRIEK TOMU, že predpoklady nesedia - potvrdil to človek.").AppendLine();
                    // The second run gets a new parameter file with vynut=1 and no over=1. The
                    // first file (with the passwords) is deleted here, because sSubor now points
                    // to the new one and finally deletes only that.
                    try { if (File.Exists(sSubor)) File.Delete(sSubor); }
                    catch { }
                    // The forced run always elevates, since a_bNaozaj is passed as true.
                    sSubor = m_ZapisParametre(sSqlHeslo, sKontoHeslo, true, true);
                    try
                    {
                        // The log offset is taken again so the second report shows only what the
                        // forced run wrote.
                        if (File.Exists(sLog))
                        {
                            lOd = new FileInfo(sLog).Length;
                        }
                    }
                    catch
                    {
                    }
                    iKod = m_Bez(sExe, sSubor, true, sb);
                    sb.AppendLine();
                    sb.Append(m_PrecitajLog(sLog, lOd));
                    sb.AppendLine();
                    sb.Append(m_PodlaKodu(iKod));
                }
            }
            catch (Exception ex)
            {
                // Failures before or during the run, including non-UAC process start errors
                // rethrown by m_Bez, end up as one line in the report.
                sb.AppendLine().Append("CHYBA: ").Append(ex.Message);
            }
            finally
            {
                // Runs on every path, including the early returns after a cancelled password
                // dialog.
                if (sSubor != null)
                {
                    try
                    {
                        if (File.Exists(sSubor))
                        {
                            File.Delete(sSubor);
                        }
                    }
                    catch
                    {
                    }
                }
            }
            m_Log(sb.ToString());

            if (a_bNaozaj)
            {
                // Exit code 0 switches the install button to "OK"; any other code resets it to
                // "Nainštaluj".
                m_Hotovo(iKod == 0);
            }
        }

        /// Spustí inštalačku a počká na jej koniec. -1 = elevácia odmietnutá.
        private static int m_Bez(string a_sExe, string a_sPar, bool a_bElevovat, StringBuilder a_sb)
        {
            // The only argument is the parameter file path in quotes, so paths with spaces still
            // arrive as one value.
            ProcessStartInfo oInfo = new ProcessStartInfo(a_sExe);
            oInfo.Arguments = "/parametre=\"" + a_sPar + "\"";
            oInfo.WorkingDirectory = Path.GetDirectoryName(a_sExe);
            // Shell execution is required for the "runas" verb, which asks Windows to start the
            // process elevated and shows the UAC prompt.
            oInfo.UseShellExecute = true;
            if (a_bElevovat)
            {
                oInfo.Verb = "runas";
            }
            try
            {
                using (Process oProc = Process.Start(oInfo))
                {
                    // Waits without a timeout; the form does not respond until the installer ends.
                    oProc.WaitForExit();
                    return oProc.ExitCode;
                }
            }
            catch (System.ComponentModel.Win32Exception ex)
            {
                // Windows error 1223 means the operation was cancelled, here by declining the UAC
                // prompt; it is mapped to -1, and any other start error is rethrown.
                if (ex.NativeErrorCode == 1223)
                {
                    a_sb.AppendLine("INŠTALÁCIA NEPREBEHLA: elevácia bola odmietnutá (UAC).");
                    a_sb.AppendLine("Nezmenilo sa nič. Zápis služby do systému bez práv správcu nejde.");
                    return -1;
                }
                throw;
            }
        }

        /// <summary>
        /// Parameter file without the force flag; used for the first run and for verification.
        /// </summary>
        private string m_ZapisParametre(string a_sSqlHeslo, string a_sKontoHeslo, bool a_bNaozaj)
        {
            return m_ZapisParametre(a_sSqlHeslo, a_sKontoHeslo, a_bNaozaj, false);
        }

        private string m_ZapisParametre(string a_sSqlHeslo, string a_sKontoHeslo, bool a_bNaozaj, bool a_bVynut)
        {
            // A unique name in the user's temp directory: a GUID in "N" format, 32 hex digits
            // without dashes, so parallel runs never share a file.
            string sCesta = Path.Combine(Path.GetTempPath(), "callaza_instsluzby_" + Guid.NewGuid().ToString("N") + ".txt");
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("# dočasné, maže sa hneď po behu");
            // Each line is key=value. Values come from the trimmed form fields, or from the
            // detected source when EDZDR is empty.
            sb.Append("firma=").AppendLine(m_Hodnota("EDFIR"));
            sb.Append("zdroj=").AppendLine(m_Cesta("EDZDR", _sZdroj));
            sb.Append("zaklad=").AppendLine(m_Hodnota("EDZAK"));
            sb.Append("common=").AppendLine(m_Hodnota("EDCOM"));
            sb.Append("server=").AppendLine(m_Hodnota("EDSRV"));
            sb.Append("platforma=").AppendLine(m_Hodnota("EDPLA"));

            // Údaje zo SAP - len tie, ktoré sa podarilo načítať.
            string sLic = _kontext.p_LicencnyServer;
            string sSld = _kontext.p_SldServer;
            string sTyp = _kontext.p_SapDbTyp;
            if (sLic.Length > 0)
            {
                sb.Append("licencny=").AppendLine(sLic);
            }
            if (sSld.Length > 0)
            {
                sb.Append("sld=").AppendLine(sSld);
            }
            if (sTyp.Length > 0)
            {
                sb.Append("sapdbtyp=").AppendLine(sTyp);
            }

            // Roles are written after "*" expansion; an empty value is still written as "rola=".
            sb.Append("rola=").AppendLine(m_Roly());
            sb.Append("sqluser=").AppendLine(m_Hodnota("EDSQL"));
            sb.Append("konto=").AppendLine(m_Hodnota("EDKON"));
            sb.Append("adresare=").AppendLine(m_Hodnota("EDADR"));
            // Heslá len ak sú zadané.
            if (a_sSqlHeslo.Length > 0)
            {
                sb.Append("sqlheslo=").AppendLine(a_sSqlHeslo);
            }
            if (a_sKontoHeslo.Length > 0)
            {
                sb.Append("kontoheslo=").AppendLine(a_sKontoHeslo);
            }
            // over=1 marks a verification run; the forced second install adds vynut=1 and never
            // over=1.
            if (!a_bNaozaj)
            {
                sb.AppendLine("over=1");
            }
            if (a_bVynut)
            {
                sb.AppendLine("vynut=1");
            }

            // The file is written in one call as UTF-8.
            File.WriteAllText(sCesta, sb.ToString(), Encoding.UTF8);
            return sCesta;
        }

        /// <summary>
        /// Passes the trimmed EDROLA text through, except "*", which becomes the comma-joined list
        /// from InstalaciaSluzby.m_Roly().
        /// </summary>
        private string m_Roly()
        {
            string s = m_Hodnota("EDROLA");
            if (s != "*")
            {
                return s;
            }
            return string.Join(",", InstalaciaSluzby.m_Roly());
        }

        /// Log inštalačky za dnešný deň.
        private static string m_CestaLogu()
        {
            try
            {
                string sAdr = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                    Path.Combine("brileMex", "dFeFaktura"));
                return Path.Combine(sAdr, "instalacia_" + DateTime.Now.ToString("yyyyMMdd") + ".log");
            }
            catch
            {
                return "";
            }
        }

        /// Čo inštalačka zapísala od chvíle, keď sme spustili.
        private static string m_PrecitajLog(string a_sLog, long a_lOd)
        {
            // Never throws: a missing or unreadable log becomes a bracketed note in the report.
            try
            {
                if (a_sLog.Length == 0 || !File.Exists(a_sLog))
                {
                    return "(log inštalačky sa nenašiel: " + a_sLog + ")";
                }
                // FileShare.ReadWrite lets the file be opened while another process still has it
                // open for writing.
                using (FileStream fs = new FileStream(a_sLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // Seeks only when 0 < offset <= length. A log that is shorter than the saved
                    // offset, for example a new file, is read from the beginning.
                    if (a_lOd > 0 && a_lOd <= fs.Length)
                    {
                        fs.Seek(a_lOd, SeekOrigin.Begin);
                    }
                    using (StreamReader sr = new StreamReader(fs, Encoding.UTF8))
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception ex)
            {
                return "(log inštalačky sa nedá prečítať: " + ex.Message + ")";
            }
        }

        private static string m_PodlaKodu(int a_iKod)
        {
            // Translates installer exit codes into report lines; -1 is the value m_Bez and
            // m_Spusti use for a declined UAC prompt or a run that never started.
            switch (a_iKod)
            {
                case 0: return "=== HOTOVO ===";

                case 1: return "=== ZLÉ PARAMETRE - nezmenilo sa nič ===";
                case 2: return "=== INŠTALAČKA NEBEŽALA AKO SPRÁVCA - nezmenilo sa nič ===";
                case 3: return "=== INŠTALÁCIA ZLYHALA - pozri výpis vyššie ===";
                case c_iPredpoklady: return "=== ZASTAVENÉ, PREDPOKLADY NESEDIA - nezmenilo sa nič ===";
                case -1: return "=== ELEVÁCIA ODMIETNUTÁ - nezmenilo sa nič ===";
                default: return "=== inštalačka skončila s kódom " + a_iKod.ToString() + " ===";
            }
        }

        // -----------------------------------------------------------------
        //  Výbery
        // -----------------------------------------------------------------

        private void m_Vyber(string a_sUid, string a_sTitulok)
        {
            // The folder picker starts at the current field value only when that directory exists;
            // null after the call means cancel or failure, and the field is left unchanged.
            string sTeraz = m_Hodnota(a_sUid);
            string sVybrate = null;
            // The delegate writes sVybrate from the dialog thread; m_SpustiDialog joins that
            // thread, so the value is complete when read below.
            m_SpustiDialog(new ThreadStart(delegate()
            {
                try
                {
                    using (FolderBrowserDialog oDlg = new FolderBrowserDialog())
                    {
                        oDlg.Description = a_sTitulok;
                        if (sTeraz.Length > 0 && Directory.Exists(sTeraz))
                        {
                            oDlg.SelectedPath = sTeraz;
                        }
                        if (oDlg.ShowDialog() == DialogResult.OK)
                        {
                            sVybrate = oDlg.SelectedPath;
                        }
                    }
                }
                catch
                {
                }
            }));
            if (sVybrate != null)
            {
                m_Dajme(a_sUid, sVybrate);
            }
        }

        private static void m_SpustiDialog(ThreadStart a_dlg)
        {
            // Windows Forms dialogs need a single-threaded apartment. On an STA thread the
            // delegate runs directly; otherwise a temporary STA thread runs it, and Join blocks
            // until the dialog closes.
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                a_dlg();
                return;
            }
            Thread oVlakno = new Thread(a_dlg);
            oVlakno.SetApartmentState(ApartmentState.STA);
            // Background thread, so an open dialog does not keep the process alive on shutdown.
            oVlakno.IsBackground = true;
            oVlakno.Name = "dFeFaktura dialóg";
            oVlakno.Start();
            oVlakno.Join();
        }

        private void m_VyberExe()
        {
            // Same pattern as m_Vyber, with a file picker; the first filter shows only the
            // installer's exact file name, the second any .exe.
            string sTeraz = m_Hodnota("EDEXE");
            string sVybrate = null;
            m_SpustiDialog(new ThreadStart(delegate()
            {
                try
                {
                    using (OpenFileDialog oDlg = new OpenFileDialog())
                    {
                        oDlg.Title = "Inštalačka služby";
                        oDlg.Filter = "dFeInstalSluzby.exe|dFeInstalSluzby.exe"
                            + "|Programy (*.exe)|*.exe";
                        // GetDirectoryName can throw on an invalid path; the dialog then opens in
                        // its default directory.
                        try
                        {
                            if (sTeraz.Length > 0)
                            {
                                oDlg.InitialDirectory = Path.GetDirectoryName(sTeraz);
                            }
                        }
                        catch
                        {
                        }
                        if (oDlg.ShowDialog() == DialogResult.OK)
                        {
                            sVybrate = oDlg.FileName;
                        }
                    }
                }
                catch
                {
                }
            }));
            if (sVybrate != null)
            {
                m_Dajme("EDEXE", sVybrate);
            }
        }

        // -----------------------------------------------------------------
        //  Odkiaľ sa predvypĺňa
        // -----------------------------------------------------------------

        /// Adresáre z nastavení segmentu bez prázdnych a opakovaných, oddelené bodkočiarkou.
        private string m_AdresareZNastaveni()
        {
            // Trims the send, receive, log and API log paths, skips empty ones and drops repeats
            // ignoring case, keeping the first spelling. Example: "C:\Out", "c:\out ", "",
            // "D:\Log" gives "C:\Out;D:\Log".
            List<string> lstCesty = new List<string>();
            foreach (string sCesta in new string[] {
                _kontext.p_CestaOdoslanie
                , _kontext.p_CestaPrijem
                , _kontext.p_CestaLog
                , _kontext.p_CestaApiLog })
            {
                string sNaozaj = (sCesta ?? "").Trim();
                if (sNaozaj.Length == 0)
                {
                    continue;
                }
                bool bUz = false;
                foreach (string sVer in lstCesty)
                {
                    if (string.Equals(sVer, sNaozaj, StringComparison.OrdinalIgnoreCase))
                    {
                        bUz = true;
                        break;
                    }
                }
                if (!bUz)
                {
                    lstCesty.Add(sNaozaj);
                }
            }
            return string.Join(";", lstCesty.ToArray());
        }

        /// Prvá existujúca z kandidátov, alebo "" (nie null) keď žiadna nejde.
        private static string m_PrvyExistujuci(IEnumerable<string> a_lst)
        {
            // Accepts a file or a directory; an exception on one candidate only skips that
            // candidate.
            foreach (string sPolozka in a_lst)
            {
                try
                {
                    if (File.Exists(sPolozka) || Directory.Exists(sPolozka))
                    {
                        return sPolozka;
                    }
                }
                catch
                {
                }
            }
            return "";
        }

        private string m_Hodnota(string a_sUid)
        {
            try
            {
                // Returns the trimmed text, or "" when the item is missing (outside debug mode) or
                // the form is gone.
                return (((SAPbouiCOM.EditText)_form.Items.Item(a_sUid).Specific).Value ?? "").Trim();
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
                ((SAPbouiCOM.EditText)_form.Items.Item(a_sUid).Specific).Value = a_sHodnota ?? "";
            }
            catch
            {
            }
        }

        private void m_DajmeAkJe(string a_sUid, string a_sCesta)
        {
            // Keeps the current value when the new one is null or empty.
            if (!string.IsNullOrEmpty(a_sCesta))
            {
                m_Dajme(a_sUid, a_sCesta);
            }
        }

        // -----------------------------------------------------------------
        //  Výpis
        // -----------------------------------------------------------------

        /// Trvalý log tohto okna - vedľa programu, inak v dočasnom adresári.
        /// "" = nedá sa nikam zapísať.
        private string m_LogSubor()
        {
            // The result is cached, including "", so a failed search is not repeated on every log
            // call.
            if (_sLogSubor != null)
            {
                return _sLogSubor;
            }

            _sLogSubor = "";
            // Tries the program directory first, then the temp directory. The first successful
            // append also writes the "form opened" header line.
            foreach (string sAdr in new string[] { AppDomain.CurrentDomain.BaseDirectory, Path.GetTempPath() })
            {
                try
                {
                    string sSubor = Path.Combine(sAdr, "dFeFaktura_instalacia_sluzby.log");

                    File.AppendAllText(sSubor, "=== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                        + "  inštalácia služby - okno otvorené" + Environment.NewLine, Encoding.UTF8);
                    _sLogSubor = sSubor;
                    break;
                }
                catch
                {
                }
            }
            return _sLogSubor;
        }

        private void m_Log(string a_sText)
        {
            // Entry format: a "=== " timestamp line, then the text with trailing whitespace
            // removed and passed through Texty.m_TRiadky. The "=== " prefix is what the trimming
            // below searches for.
            string sZaznam = "=== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")
                + Environment.NewLine + Texty.m_TRiadky((a_sText ?? "").TrimEnd()) + Environment.NewLine;

            // 1. Trvalý log - nezávisí od okna.
            try
            {
                string sSubor = m_LogSubor();
                if (sSubor.Length > 0)
                {
                    File.AppendAllText(sSubor, sZaznam, Encoding.UTF8);
                }
            }
            catch
            {
            }

            // 2. Okno. Ak nie je dostupné, stopa v logu zostane.
            try
            {
                // Earlier entries are separated from the new one by one empty line.
                EditText oEd = (EditText)_form.Items.Item("EDLOG").Specific;
                string sDoterajsi = oEd.Value ?? "";

                string sNove = sDoterajsi.Length > 0
                    ? sDoterajsi.TrimEnd() + Environment.NewLine + Environment.NewLine + sZaznam
                    : sZaznam;

                // Keeps about the last 60000 characters, cut at an entry start. Example: 70000
                // characters makes the search begin at index 10000; a "=== " found there starts
                // the kept text, otherwise the last 60000 characters are taken.
                if (sNove.Length > c_iLogMax)
                {
                    // Orezáva sa začiatok po celý záznam, aby sa nezačínalo v strede.
                    int iOd = sNove.IndexOf("=== ", sNove.Length - c_iLogMax, StringComparison.Ordinal);
                    sNove = iOd > 0 ? sNove.Substring(iOd) : sNove.Substring(sNove.Length - c_iLogMax);
                }
                oEd.Value = sNove;

                try
                {
                    // Moves focus to the output box after each entry; a failure here does not undo
                    // the text update.
                    _form.ActiveItem = "EDLOG";
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        /// Pred novým spustením sa vymaže predchádzajúci výpis.
        private void m_VycistiVypis()
        {
            // Clears only the box; the persistent log file keeps every earlier entry.
            try
            {
                ((EditText)_form.Items.Item("EDLOG").Specific).Value = "";
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closing triggers FORM_UNLOAD, which m_Udalost answers with m_Odpoj.
        /// </summary>
        private void m_Zavri()
        {
            try
            {
                _form.Close();
            }
            catch
            {
            }
        }

        private void m_Hotovo(bool a_bHotovo)
        {
            // The flag and the button caption change together, so an "OK" caption means a press
            // will close the form.
            _bHotovo = a_bHotovo;
            try
            {
                ((SAPbouiCOM.Button)_form.Items.Item("BTNINST").Specific).Caption = a_bHotovo ? "OK" : "Nainštaluj";
            }
            catch
            {
            }
        }

        /// Výsledok aj na stavový riadok SAP.
        private void m_Hlaska(string a_sText)
        {
            // Status type from keywords, ignoring case: CHYBA, NEDÁ SA or "!!!" give an error,
            // "BEŽÍ:" a warning, anything else success. Example: "Chyba: timeout" shows as an
            // error.
            string sVelka = (a_sText ?? "").ToUpperInvariant();
            BoStatusBarMessageType oTyp =
                (sVelka.IndexOf("CHYBA") >= 0 || sVelka.IndexOf("NEDÁ SA") >= 0 || sVelka.IndexOf("!!!") >= 0)
                ? BoStatusBarMessageType.smt_Error
                : (sVelka.IndexOf("BEŽÍ:") >= 0
                    ? BoStatusBarMessageType.smt_Warning
                    : BoStatusBarMessageType.smt_Success);
            try
            {
                _app.StatusBar.SetText(Texty.m_T(a_sText), BoMessageTime.bmt_Short, oTyp);
            }
            catch
            {
            }
        }
    }
}
