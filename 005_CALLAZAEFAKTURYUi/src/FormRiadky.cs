/*
 * Shows the lines of one received message in an SAP Business One grid, lets the accountant fill
 * the editable columns from choose-from-list pickers or right-click proposals, and writes every
 * row back through Efaktura. m_Otvor subscribes to application-wide item, right-click and menu
 * events, builds the form in code (m_Postav) and loads the rows (m_Nacitaj); every handler ignores
 * events whose form UID is not this form's. User edits set _bZmenene, which turns the OK button
 * into "Aktualizuj", and pressing it runs m_Uloz, which validates and stores each row,
 * recalculates the message state and reloads the grid. _bPlnim is raised while the code itself
 * writes into the grid, so those writes are not taken for user edits. Once p_DocEntry is positive,
 * saving, filling from proposals and changing the document kind are refused, and m_Odpoj undoes
 * the subscriptions and menu entries and disposes the context only when this form owns it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Dopĺňanie riadkov prijatej správy.
    ///
    /// Účtovník z formulára doplní Položku, Sklad, MJ, kód DPH a Účet; všetko ostatné (množstvo,
    /// ceny, príjemka) prišlo v XML a nemení sa. Položka, sklad a kód DPH sa vyberajú z ponúk SAP.
    /// Pravý klik na riadku ponúka doplnenie z návrhu a voľbu druhu dokladu.
    /// </summary>
    public partial class FormRiadky
    {
        /// <summary>
        /// Used as both the UniqueID and the FormType in m_Postav, so every instance of this form
        /// gets the same form UID.
        /// </summary>
        private const string c_sTyp = "CALLAZA_RIAD";

        //  Editovateľné stĺpce; v cudzej (neznámej) správe môžu chýbať
        private static readonly string[] i_asEditovatelne = new string[]
        {
            "Kód DPH", "Položka", "Sklad", "MJ", "Účet",
            "Záloha", "Č. zálohy"
        };

        //  Skryté stĺpce: Code (párovanie), Stredisko, zdroje a stav
        private static readonly string[] i_asSkryte = new string[]
        {
            "Code", "Stredisko", "Zdroj pol.", "Zdroj DPH",
            "Stav"
        };

        /// <summary>
        /// Application handle; the constructor rejects null, and every form, menu, status bar and
        /// CFL object is created through it.
        /// </summary>
        private readonly SAPbouiCOM.Application _app;
        /// <summary>
        /// Not checked for null by the constructor; a new Efaktura is built on it for each
        /// operation, and m_Odpoj disposes it only when p_VlastnikKontextu is true.
        /// </summary>
        private readonly EfakturaKontext _kontext;
        /// <summary>
        /// Trimmed key of the message; it is passed to every Efaktura call (loading, kind, saving,
        /// state recalculation, advance payments).
        /// </summary>
        private readonly string _sCode;
        private readonly string _sPopis;
        /// <summary>
        /// Null until m_Postav runs; the event handlers check it before comparing form UIDs.
        /// </summary>
        private SAPbouiCOM.Form _form;
        /// <summary>
        /// Grid wrapper that owns column lookup by caption, hidden columns, and the translation
        /// from displayed row to data row that m_Bunka relies on.
        /// </summary>
        private UiBrowse _browse;
        /// <summary>
        /// True while the three application event handlers are attached; it stops m_Otvor from
        /// subscribing twice and m_Odpoj from unsubscribing twice.
        /// </summary>
        private bool _bOdoberam;
        /// <summary>
        /// True when the grid holds unsaved changes; it decides whether pressing BOK saves or
        /// closes, and m_Zmenene is the only method that sets it.
        /// </summary>
        private bool _bZmenene;
        /// <summary>
        /// Raised while m_Nacitaj or m_ZapisNavrh write into the grid, so VALIDATE and COMBO_SELECT
        /// events fired by those writes do not mark the form as changed.
        /// </summary>
        private bool _bPlnim;

        /// <summary>
        /// Client height; the grid gets 520 - 10 - 44 - 30 = 436 px starting at top 44, leaving
        /// room for the buttons placed at top 490.
        /// </summary>
        private const int c_iVyskaOkna = 520;

        /// <summary>
        /// Doklad, s ktorým je správa spárovaná. Po spárovaní sa riadky ani druh dokladu nemenia.
        /// </summary>
        public int p_DocEntry { get; set; }

        //  Ručne zvolený druh dokladu ("I" materiálový, "S" servisný, prázdne = podľa riadkov)
        private string _sDruh = "";

        //  Pravý klik na riadku - uid-y položiek kontextovej ponuky
        private const string c_sMenuOtec = "1280";
        /// <summary>
        /// UIDs of the entries added to the context menu; m_UpracMenu removes all four before each
        /// rebuild and on disconnect.
        /// </summary>
        private const string c_sMenuDOPL = "CALLAZA_R_DOPL";
        private const string c_sMenuDOPV = "CALLAZA_R_DOPV";
        private const string c_sMenuDRUH = "CALLAZA_R_DRUH";
        /// <summary>
        /// UID of the separator line added after the three text entries.
        /// </summary>
        private const string c_sMenuCIA = "CALLAZA_R_CIA";

        /// <summary>
        /// Only stores the arguments; the form is built and filled later by m_Otvor. Null code or
        /// description become empty strings.
        /// </summary>
        public FormRiadky(SAPbouiCOM.Application a_app, EfakturaKontext a_kontext,
            string a_sCode, string a_sPopis)
        {
            if (a_app == null)
            {
                throw new ArgumentNullException("a_app");
            }
            _app = a_app;
            _kontext = a_kontext;
            //  Trim: Code môže prísť s medzerami
            _sCode = (a_sCode ?? "").Trim();
            _sPopis = (a_sPopis ?? "").Trim();
        }

        /// <summary>Či kontext patrí tomuto formuláru</summary>
        public bool p_VlastnikKontextu { get; set; }

        /// <summary>Postaví formulár - layout sa definuje v kóde, nie v .srf XML</summary>
        private void m_Postav()
        {
            SAPbouiCOM.FormCreationParams l_ed;
            l_ed = (SAPbouiCOM.FormCreationParams)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_FormCreationParams);
            l_ed.UniqueID = c_sTyp;
            l_ed.FormType = c_sTyp;
            l_ed.BorderStyle = SAPbouiCOM.BoFormBorderStyle.fbs_Sizable;

            // Creates the form from the parameters; it is kept invisible until m_Otvor has loaded
            // the rows.
            _form = _app.Forms.AddEx(l_ed);
            _form.Title = "eFAKTURA - riadky prijatej správy";
            // Width falls back to 1200 when the desktop width cannot be read or is 400 or less;
            // with a 1920 px desktop it becomes 1920 - 32 = 1888.
            int l_iSirka = 1200;
            try
            {
                int l_iDesktop = _app.Desktop.Width;
                if (l_iDesktop > 400)
                {
                    l_iSirka = l_iDesktop - 32;
                }
            }
            catch { }
            _form.Left = 10;
            _form.Top = 60;
            _form.ClientWidth = l_iSirka;
            _form.ClientHeight = c_iVyskaOkna;
            // Kept hidden during layout and loading; m_Otvor makes it visible only after
            // m_Nacitaj.
            _form.Visible = false;

            // LBL1 starts empty and is used as the form title line by m_Nadpis; LBL2 below it
            // holds a fixed hint.
            m_Text("LBL1", 10, 6, l_iSirka - 20, "");
            m_Text("LBL2", 10, 22, l_iSirka - 20,
                "Dopĺňa sa položka, sklad, MJ, kód DPH, účet a stredisko. Ostatné je z XML a nemení sa.");

            // BOK caption is later switched between OK and "Aktualizuj" by m_Zmenene; both buttons
            // are handled by UID in m_Udalost.
            m_Tlacidlo("BOK", 10, 490, 90, "OK");
            m_Tlacidlo("BZRU", 108, 490, 90, "Zrušiť");

            //  Vyhľadávacie ponuky k editovateľným stĺpcom
            m_Cfl("CFLI", "4");                                             //  Item Master Data
            m_Cfl("CFLW", "64");                                            //  Warehouses
            // Uses the overload that attaches a single equality condition, here field Category
            // equal to "I".
            m_Cfl("CFLD", "5", "Category", "I");                            //  Tax Codes - iba nákupné

            // The grid UID "GRID" is what m_Udalost and m_UdalostPraveTlacidlo compare ItemUID
            // against.
            _browse = new UiBrowse(_form, "GRID");
            // Hidden columns are registered before m_Vytvor, so the wrapper knows them when the
            // grid is created; their values are still read and written through m_Bunka and
            // m_NastavHodnotu.
            foreach (string l_s in i_asSkryte) { _browse.p_SkryteStlpce.Add(l_s); }
            // The grid spans the form width minus 12 px and ends 30 px above the bottom margin,
            // just above the buttons.
            _browse.m_Vytvor(6, 44, l_iSirka - 12, c_iVyskaOkna - 10 - 44 - 30);
        }

        /// <summary>Statický popisok</summary>
        private void m_Text(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAPbouiCOM.Item l_it;
            SAPbouiCOM.StaticText l_st;
            // Adds a static text item with a fixed height of 14 px; a null caption is shown as
            // empty.
            l_it = _form.Items.Add(a_sUid, SAPbouiCOM.BoFormItemTypes.it_STATIC);
            l_it.Left = a_iLeft;
            l_it.Top = a_iTop;
            l_it.Width = a_iWidth;
            l_it.Height = 14;
            l_st = (SAPbouiCOM.StaticText)l_it.Specific;
            l_st.Caption = a_sText ?? "";
        }

        /// <summary>Tlačidlo</summary>
        private void m_Tlacidlo(string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
        {
            SAPbouiCOM.Item l_it;
            SAPbouiCOM.Button l_bt;
            // Adds a button with a fixed height of 19 px; the caption is set after reaching the
            // Button through Specific.
            l_it = _form.Items.Add(a_sUid, SAPbouiCOM.BoFormItemTypes.it_BUTTON);
            l_it.Left = a_iLeft;
            l_it.Top = a_iTop;
            l_it.Width = a_iWidth;
            l_it.Height = 19;
            l_bt = (SAPbouiCOM.Button)l_it.Specific;
            l_bt.Caption = a_sText;
        }

        /// <summary>Vyhľadávacia ponuka (CFL) - objekt a prípadná podmienka</summary>
        private void m_Cfl(string a_sUid, string a_sObjekt)
        {
            // Empty field name means the list is created without any condition.
            m_Cfl(a_sUid, a_sObjekt, "", "");
        }

        private void m_Cfl(string a_sUid, string a_sObjekt, string a_sPole, string a_sHodnota)
        {
            // Any failure here is swallowed; a list that was not created is later reported by
            // m_Stlpce when m_Ponuka cannot attach it to its column.
            try
            {
                SAPbouiCOM.ChooseFromListCreationParams l_ed;
                l_ed = (SAPbouiCOM.ChooseFromListCreationParams)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_ChooseFromListCreationParams);
                l_ed.UniqueID = a_sUid;
                l_ed.ObjectType = a_sObjekt;
                l_ed.MultiSelection = false;
                // The list is registered on the form first; conditions, if any, are attached to
                // the returned object.
                SAPbouiCOM.ChooseFromList l_cfl = _form.ChooseFromLists.Add(l_ed);

                // No field name: the list shows every object of the type.
                if (a_sPole.Length == 0)
                {
                    return;
                }
                // Builds one Condition with field = value and applies it with SetConditions, which
                // limits the list for every later opening.
                SAPbouiCOM.Conditions l_cby = (SAPbouiCOM.Conditions)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_Conditions);
                SAPbouiCOM.Condition l_cnd = l_cby.Add();
                l_cnd.Alias = a_sPole;
                l_cnd.Operation = SAPbouiCOM.BoConditionOperation.co_EQUAL;
                l_cnd.CondVal = a_sHodnota;
                l_cfl.SetConditions(l_cby);
            }
            catch
            {
            }
        }

        /// <summary>Načíta riadky do mriežky a nastaví editovateľné stĺpce a ponuky</summary>
        private void m_Nacitaj()
        {
            // Raised before the fill and reset in finally, so the flag is cleared even when
            // loading fails.
            _bPlnim = true;
            try
            {
                // Freezing avoids redrawing for each row; a failure to freeze does not stop
                // loading.
                _form.Freeze(true);
            }
            catch { }
            try
            {
                // l_res collects a non-fatal message from the load; it is appended to the title
                // when not OK instead of aborting.
                Efaktura l_ef = new Efaktura(_kontext);
                EfakturaVysledok l_res = new EfakturaVysledok();
                IList<string[]> l_riadky = l_ef.m_RiadkyPreMriezku(_sCode, l_res);

                // Column captions come from Efaktura.i_asStlpceRiadkov; m_Bunka and all other
                // lookups use these same caption strings.
                _browse.m_NaplnRiadky(
                    new List<string>(Efaktura.i_asStlpceRiadkov),
                    l_riadky);

                // Runs after the fill because it looks up column UIDs by caption in the filled
                // grid; its warnings go to the title.
                string l_sEdit = m_Stlpce();

                // The manual kind is reread from storage on every load, so m_AkyDoklad reflects
                // the stored choice rather than a stale one.
                _sDruh = new Efaktura(_kontext).m_Druh(_sCode);
                // Example: code 17 with description "ABC", 4 rows with items and no load message
                // gives "správa 17   ABC   |   riadkov 4   |   tovarový doklad (podľa riadkov)".
                m_Nadpis("správa " + _sCode + (_sPopis.Length > 0 ? "   " + _sPopis : "") +
                    "   |   riadkov " + l_riadky.Count +
                    "   |   " + m_AkyDoklad() +
                    (l_res.p_OK ? "" : "   |   " + l_res.p_Sprava) +
                    (l_sEdit.Length > 0 ? "   |   " + l_sEdit : ""));
                // Fresh data has no pending edits, so the OK button returns to "OK"; this is how a
                // reload after saving resets it.
                m_Zmenene(false);
            }
            catch (Exception l_e)
            {
                // Load errors go into the title instead of being thrown, so m_Otvor still shows
                // the form.
                m_Nadpis("riadky sa načítať nepodarili - " + l_e.Message);
            }
            finally
            {
                try
                {
                    // Unfreeze is attempted even after a failed load so the form does not stay
                    // frozen.
                    _form.Freeze(false);
                }
                catch { }
                _bPlnim = false;
            }
        }

        /// <summary>Nastaví editovateľné stĺpce a ponuky; vráti stručné hlásenie o tom, čo nešlo</summary>
        private string m_Stlpce()
        {
            // Collects short warnings separated by ", "; an empty result means everything was set.
            string l_sVysledok = "";
            foreach (string l_s in i_asEditovatelne)
            {
                try
                {
                    // An empty UID means the column is not in this message; it is skipped without
                    // a warning.
                    string l_uid = _browse.m_UidStlpca(l_s);
                    if (l_uid.Length == 0)
                    {
                        continue;
                    }
                    // Columns not listed in i_asEditovatelne keep their default editability.
                    _browse.p_Grid.Columns.Item(l_uid).Editable = true;
                }
                catch
                {
                    // Only the first failed column adds the text, so several failures still
                    // produce one phrase.
                    if (l_sVysledok.Length == 0)
                    {
                        l_sVysledok = "stĺpce sa nedajú editovať";
                    }
                }
            }

            // Each failed picker appends its own phrase; for example, a failed column and a failed
            // warehouse picker give "stĺpce sa nedajú editovať, ponuka skladov nejde".
            if (!m_Ponuka("Položka", "CFLI", "ItemCode"))
            {
                l_sVysledok += (l_sVysledok.Length > 0 ? ", " : "") + "ponuka položiek nejde";
            }
            if (!m_Ponuka("Sklad", "CFLW", "WhsCode"))
            {
                l_sVysledok += (l_sVysledok.Length > 0 ? ", " : "") + "ponuka skladov nejde";
            }
            if (!m_Ponuka("Kód DPH", "CFLD", "Code"))
            {
                l_sVysledok += (l_sVysledok.Length > 0 ? ", " : "") + "ponuka kódov DPH nejde";
            }
            _browse.m_Odkaz("Položka", "4");                                //  položka ako odkaz na Item Master Data
            return l_sVysledok;
        }

        /// <summary>Ponuka k editovateľnému stĺpcu (CFL uid + alias), vráti či sa podarilo</summary>
        private bool m_Ponuka(string a_sStlpec, string a_sCfl, string a_sAlias)
        {
            try
            {
                // Column looked up by caption; a missing column counts as failure.
                string l_uid = _browse.m_UidStlpca(a_sStlpec);
                if (l_uid.Length == 0)
                {
                    return false;
                }
                // The column must be an EditTextColumn; any other type throws and the method
                // returns false.
                SAPbouiCOM.EditTextColumn l_etc = (SAPbouiCOM.EditTextColumn)_browse.p_Grid.Columns.Item(l_uid);
                // The CFL UID must match one registered in m_Postav; the alias names the field
                // whose value SAP writes back.
                l_etc.ChooseFromListUID = a_sCfl;
                l_etc.ChooseFromListAlias = a_sAlias;
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Ktorý doklad sa zo správy založí - materiálový, servisný alebo zmes (zamietne sa)</summary>
        private string m_AkyDoklad()
        {
            try
            {
                // A stored manual kind takes precedence; the rows are then not counted at all.
                if (_sDruh == "I")
                {
                    return "MATERIÁLOVÝ doklad (určené)";
                }
                if (_sDruh == "S")
                {
                    return "SERVISNÝ doklad (určené) - vyplň účty";
                }

                //  Odpočty zálohy sa k druhu neradia. Stĺpec Záloha môže v cudzej správe chýbať (= bežný riadok).
                int l_iTyp = 0;
                int l_iDok = 0;
                int l_iOdp = 0;
                // Reads the grid through m_Bunka, so unsaved edits already affect the result.
                for (int t = 0; t < _browse.p_PocetRiadkov; t++)
                {
                    if (m_Bunka(t, "Záloha") == "Z")
                    {
                        // Deduction rows are counted only for the suffix text and never decide the
                        // kind.
                        l_iOdp++;
                        continue;
                    }
                    if (m_Bunka(t, "Položka").Length > 0)
                    {
                        l_iTyp++;
                    }
                    else
                    {
                        l_iDok++;
                    }
                }
                string l_sOdp = l_iOdp > 0 ? "   |   odpočet zálohy " + l_iOdp : "";
                if (l_iTyp > 0 && l_iDok > 0)
                {
                    // Example: 3 rows with item, 1 without and 1 deduction give "ZMIEŠANÉ (3 s
                    // položkou, 1 bez) - doklad takto založiť nejde   |   odpočet zálohy 1".
                    return "ZMIEŠANÉ (" + l_iTyp + " s položkou, " + l_iDok + " bez) - doklad takto založiť nejde" + l_sOdp;
                }
                if (l_iTyp == 0 && l_iDok == 0)
                {
                    // Also reached when the grid has no rows at all.
                    return "len odpočty zálohy - nie je čo zaúčtovať";
                }
                if (l_iTyp > 0)
                {
                    return "tovarový doklad (podľa riadkov)" + l_sOdp;
                }
                return "službový doklad (podľa riadkov) - vyplň účty" + l_sOdp;
            }
            catch
            {
                // Any error yields an empty text, so the title just ends with a separator.
                return "";
            }
        }

        /// <summary>Ručná voľba druhu dokladu, keď odvodenie z riadkov nesedí</summary>
        private void m_ZmenDruh()
        {
            try
            {
                // After pairing with a document, the kind is fixed.
                if (p_DocEntry > 0)
                {
                    m_Stav("správa je už spárovaná s dokladom (DocEntry " + p_DocEntry + ") - druh sa už nemení", true);
                    return;
                }

                // Each option is {value, label}; the empty value stores no manual kind and lets
                // the rows decide.
                List<string[]> l_lst = new List<string[]>();
                l_lst.Add(new string[] { "I", "Materiálový - riadky majú položku" });
                l_lst.Add(new string[] { "S", "Servisný - riadky majú účet" });
                l_lst.Add(new string[] { "", "Podľa riadkov (nechať na automat)" });

                // The current manual kind is preselected; a null result is treated as cancel.
                string l_sVybrane = FormVyber.m_Spytaj("Druh dokladu", "Aký doklad sa má zo správy založiť?",
                    l_lst, _sDruh.Length > 0 ? _sDruh : "");
                if (l_sVybrane == null)
                {
                    // m_Stav ignores empty text, so cancel returns without any message.
                    m_Stav("", false);
                    return;
                }

                Efaktura l_ef = new Efaktura(_kontext);
                // An empty string from m_SetDruh means the kind was stored; any text is shown as
                // an error and the local value stays unchanged.
                string l_sChyba = l_ef.m_SetDruh(_sCode, l_sVybrane);
                if (l_sChyba.Length > 0)
                {
                    m_Stav(l_sChyba, true);
                    return;
                }

                // Updated only after a successful store, so the title and stored value agree.
                _sDruh = l_sVybrane;
                // The title is rebuilt with m_Zahlavie, which shows code, description, row count
                // and kind only, without the load and column warnings m_Nacitaj adds.
                m_Nadpis(m_Zahlavie());
                m_Stav("druh dokladu: " + m_AkyDoklad(), false);
            }
            catch (Exception l_ex)
            {
                m_Stav("zmena druhu zlyhala - " + l_ex.Message, true);
            }
        }

        /// <summary>Titulok okna</summary>
        private string m_Zahlavie()
        {
            // Row count is taken from the grid, not reloaded from storage.
            return "správa " + _sCode + (_sPopis.Length > 0 ? "   " + _sPopis : "") +
                "   |   riadkov " + _browse.p_PocetRiadkov + "   |   " + m_AkyDoklad();
        }

        private void m_Nadpis(string a_sText)
        {
            try
            {
                // Writes the LBL1 caption; a missing item or any error is ignored.
                SAPbouiCOM.StaticText l_st = (SAPbouiCOM.StaticText)_form.Items.Item("LBL1").Specific;
                l_st.Caption = a_sText ?? "";
            }
            catch
            {
            }
        }

        private void m_Stav(string a_sText, bool a_bChyba)
        {
            // Empty or null text shows nothing, which callers use for a silent return.
            if (string.IsNullOrEmpty(a_sText))
            {
                return;
            }
            try
            {
                // Every message gets the "eFAKTURA: " prefix; a_bChyba chooses the error or
                // success bar type.
                _app.StatusBar.SetText("eFAKTURA: " + a_sText, SAPbouiCOM.BoMessageTime.bmt_Short,
                    a_bChyba ? SAPbouiCOM.BoStatusBarMessageType.smt_Error : SAPbouiCOM.BoStatusBarMessageType.smt_Success);
            }
            catch
            {
            }
        }

        /// <summary>Tlačidlo OK je po zmene "Aktualizuj" a naspäť</summary>
        private void m_Zmenene(bool a_bAno)
        {
            // The flag is set first, so it holds even when the caption update fails.
            _bZmenene = a_bAno;
            try
            {
                SAPbouiCOM.Button l_bt = (SAPbouiCOM.Button)_form.Items.Item("BOK").Specific;
                // The caption tells the user that OK will now save instead of close.
                l_bt.Caption = a_bAno ? "Aktualizuj" : "OK";
            }
            catch
            {
            }
        }

        //  ==============================================================
        //   Uloženie
        //  ==============================================================

        /// <summary>
        /// Uloží stĺpce všetkých riadkov. Nekompletný riadok sa uloží tiež a hlási sa ako nedokončený.
        /// </summary>
        private bool m_Uloz()
        {
            try
            {
                // Paired messages are read-only here; returns false without touching storage.
                if (p_DocEntry > 0)
                {
                    m_Stav("správa je už spárovaná s dokladom (DocEntry " + p_DocEntry + ") - riadky sa už nemenia", true);
                    return false;
                }

                int l_iPocet = _browse.p_PocetRiadkov;
                // No rows counts as success and nothing is stored.
                if (l_iPocet == 0)
                {
                    m_Stav("nie je čo ukladať", false);
                    return true;
                }

                // One Efaktura instance serves validation, storing, state recalculation and
                // advance payments for this save.
                Efaktura l_ef = new Efaktura(_kontext);
                int l_iChybne = 0;
                string l_sPrva = "";
                int l_iNehotove = 0;
                string l_sPvaNehotova = "";
                // Walks displayed rows; m_Bunka maps each to its data row.
                for (int l_iMrz = 0; l_iMrz < l_iPocet; l_iMrz++)
                {
                    RiadokIo2 l_r = new RiadokIo2();

                    int l_iCode;
                    // Rows whose Code is not a positive integer are skipped: not validated, not
                    // stored and not counted as failed, though they remain in the row count of the
                    // final message.
                    if (!int.TryParse(m_Bunka(l_iMrz, "Code"), out l_iCode) || l_iCode <= 0)
                    {
                        continue;
                    }
                    l_r.p_Code = l_iCode;
                    l_r.p_KodDodavatela = m_Bunka(l_iMrz, "Kód dodávateľa");
                    l_r.p_Ean = m_Bunka(l_iMrz, "EAN");
                    l_r.p_Item = m_Bunka(l_iMrz, "Položka");
                    l_r.p_Sklad = m_Bunka(l_iMrz, "Sklad");
                    l_r.p_Mj = m_Bunka(l_iMrz, "MJ");
                    l_r.p_Dph = m_Bunka(l_iMrz, "Kód DPH");
                    l_r.p_Ucet = m_Bunka(l_iMrz, "Účet");
                    l_r.p_Stredisko = m_Bunka(l_iMrz, "Stredisko");
                    //  Zdroje a stav sa ukladajú tiež
                    l_r.p_ItemZdroj = m_Bunka(l_iMrz, "Zdroj pol.");
                    l_r.p_DphZdroj = m_Bunka(l_iMrz, "Zdroj DPH");
                    l_r.p_Stav = m_Bunka(l_iMrz, "Stav");
                    l_r.p_Poznamka = m_Bunka(l_iMrz, "Poznámka");
                    l_r.p_Zaloha = m_Bunka(l_iMrz, "Záloha");
                    l_r.p_ZalCislo = m_Bunka(l_iMrz, "Č. zálohy");

                    // Validation does not block saving; incomplete rows are stored too. The first
                    // one is remembered with a 1-based row number, e.g. the third displayed row
                    // gives "riadok 3: chýba kód DPH".
                    string l_sChyba = m_OverRiadok(l_ef, l_r);
                    if (l_sChyba.Length > 0)
                    {
                        l_iNehotove++;
                        if (l_sPvaNehotova.Length == 0)
                        {
                            l_sPvaNehotova = "riadok " + (l_iMrz + 1) + ": " + l_sChyba;
                        }
                    }

                    //  Hodnota bez zdroja je od účtovníka
                    if (l_r.p_Item.Length > 0 && l_r.p_ItemZdroj.Length == 0)
                    {
                        // An item filled without a source came from the user, so it is marked as
                        // manual.
                        l_r.p_ItemZdroj = "RUCNE";
                    }
                    // Same rule for the VAT code and its source column.
                    if (l_r.p_Dph.Length > 0 && l_r.p_DphZdroj.Length == 0)
                    {
                        l_r.p_DphZdroj = "RUCNE";
                    }

                    //  Riadok s položkou je rozpísaný (ak ešte nemal stav alebo bol nový)
                    if (l_r.p_Item.Length > 0)
                    {
                        // Only an empty or "N" state moves to "R"; any other state is kept as
                        // loaded.
                        if (l_r.p_Stav.Length == 0 || l_r.p_Stav == "N")
                        {
                            l_r.p_Stav = "R";
                        }
                    }

                    // Each row is stored separately; a failure is counted with its first message
                    // and the loop continues with the next row.
                    EfakturaVysledok l_vy = l_ef.m_UlozRiadok(l_r);
                    if (!l_vy.p_OK)
                    {
                        l_iChybne++;
                        if (l_sPrva.Length == 0)
                        {
                            l_sPrva = l_vy.p_Sprava;
                        }
                    }
                }

                // Any storing failure ends here: no state recalculation, no reload, and _bZmenene
                // stays true, so the edits stay in the grid and OK still saves.
                if (l_iChybne > 0)
                {
                    m_Stav("neuložilo sa " + l_iChybne + " riadkov - " + l_sPrva, true);
                    return false;
                }

                //  Účtovníkovi sa hneď povie, či sú riadky zmiešané
                int l_iTov = 0;
                // Same counting rule as m_AkyDoklad, but it ignores a manual kind and only feeds
                // the warning suffix.
                int l_iSluz = 0;
                for (int o = 0; o < l_iPocet; o++)
                {
                    if (m_Bunka(o, "Záloha") == "Z")
                    {
                        continue; //  odpočet zálohy sa k druhu neráta
                    }
                    if (m_Bunka(o, "Položka").Length > 0)
                    {
                        l_iTov++;
                    }
                    else
                    {
                        l_iSluz++;
                    }
                }
                // Example: 2 rows with item and 1 without give the warning "... 2 s položkou a 1
                // bez nej ...".
                string l_sMix = l_iTov > 0 && l_iSluz > 0
                    ? "   |   POZOR, riadky sú zmiešané - " + l_iTov + " s položkou a " + l_iSluz + " bez nej; doklad musí byť celý tovarový alebo celý službový"
                    : "";

                // The message state is recalculated from the stored rows first, then the advance
                // payment data is filled for the message.
                m_PrepocitajStav(l_ef);
                l_ef.m_DoplnZalohy(_sCode);

                // Reports the total row count and, when some rows are incomplete, their number
                // with the first reason.
                m_Stav((l_iNehotove > 0
                    ? "uložené, riadkov " + l_iPocet + "   |   nedokončených " + l_iNehotove + " - " + l_sPvaNehotova
                    : "uložené, riadkov " + l_iPocet + "   |   všetky hotové") + l_sMix, false);

                // Reloading reads the stored values back and resets the button to OK through
                // m_Zmenene(false).
                m_Nacitaj();
                return true;
            }
            catch (Exception l_ex)
            {
                // Unexpected errors are shown on the status bar and reported as failure.
                m_Stav("uloženie zlyhalo - " + l_ex.Message, true);
                return false;
            }
        }

        /// <summary>Skontroluje jeden riadok na úplnosť; prázdne = v poriadku.</summary>
        private string m_OverRiadok(Efaktura a_ef, RiadokIo2 a_r)
        {
            //  Odpočet zálohy potrebuje len číslo zálohy
            if (a_r.p_Zaloha == "Z")
            {
                // A deduction row needs only the advance number; the other fields are not checked.
                return a_r.p_ZalCislo.Length > 0
                    ? ""
                    : "odpočtu zálohy chýba číslo dokladu";
            }

            // Every non-deduction row needs a VAT code, whether it has an item or not.
            if (a_r.p_Dph.Length == 0)
            {
                return "chýba kód DPH";
            }

            //  Bez položky je to služba: treba účet a sklad tam nepatrí
            if (a_r.p_Item.Length == 0)
            {
                // A row without an item must carry an account and must not carry a warehouse.
                if (a_r.p_Ucet.Length == 0)
                {
                    return "bez položky musí byť vyplnený účet";
                }
                if (a_r.p_Sklad.Length > 0)
                {
                    return "bez položky nesmie byť sklad";
                }
                return "";
            }

            // A row with an item needs a warehouse, which is then checked against that item's
            // warehouses.
            if (a_r.p_Sklad.Length == 0)
            {
                return "k položke chýba sklad";
            }
            //  Sklad, ktorý položka nemá, by zastavil celý doklad
            return m_OverSklad(a_ef, a_r.p_Item, a_r.p_Sklad);
        }

        /// <summary>Je sklad platný pre danú položku? Prázdne - všetko v poriadku</summary>
        private string m_OverSklad(Efaktura a_ef, string a_sItem, string a_sSklad)
        {
            // With either value empty there is nothing to compare, so it counts as valid;
            // m_UdalostCfl relies on this and checks the empty item itself.
            if (a_sSklad.Length == 0 || a_sItem.Length == 0)
            {
                return "";
            }
            // Each returned array holds the warehouse code in element 0.
            IList<string[]> l_lst = a_ef.m_SkladyKPolozke(a_sItem);
            if (l_lst.Count == 0)
            {
                return "položka " + a_sItem + " nemá v OITW žiadny sklad";
            }
            foreach (string[] it in l_lst)
            {
                //  Porovnanie bez ohľadu na veľkosť písmen
                if (string.Equals(it[0], a_sSklad, StringComparison.OrdinalIgnoreCase))
                {
                    // The first case-insensitive match makes the warehouse valid.
                    return "";
                }
            }
            //  Zoznam skladov v hlásení je skrátený
            string l_s = "";
            // Codes are appended only while the text is shorter than 60 characters, so the last
            // added code can push it past 60.
            foreach (string[] it in l_lst)
            {
                if (l_s.Length < 60)
                {
                    l_s += (l_s.Length > 0 ? ", " : "") + it[0];
                }
            }
            return "sklad " + a_sSklad + " pre položku " + a_sItem + " nie je k dispozícii; sú to: " + l_s;
        }

        /// <summary>Hodnota stĺpca na zobrazovanom riadku mriežky</summary>
        private string m_Bunka(int a_iRiadokMriezky, string a_sStlpec)
        {
            try
            {
                //  Zobrazené poradie sa prekladá na riadok dát
                int l_iData = _browse.m_RiadokDat(a_iRiadokMriezky);
                // A display row with no data row reads as empty.
                if (l_iData < 0)
                {
                    return "";
                }
                // Null becomes empty and the value is trimmed; any error also yields empty, so
                // callers never get null.
                return (_browse.m_Hodnota(l_iData, a_sStlpec) ?? "").Trim();
            }
            catch
            {
                return "";
            }
        }

        //  ==============================================================
        //   Eventy
        //  ==============================================================

        /// <summary>Otvorí okno: prihlási udalosti, postaví okno, načíta riadky a ukáže ho</summary>
        public void m_Otvor()
        {
            try
            {
                // Handlers are subscribed once per instance; they receive events for every form
                // and filter by UID themselves.
                if (!_bOdoberam)
                {
                    _app.ItemEvent += m_ItemEvent;
                    _app.RightClickEvent += m_UdalostPraveTlacidlo;
                    _app.MenuEvent += m_UdalostMenu;
                    _bOdoberam = true;
                }
                // The form must exist before loading, and it becomes visible only after the rows
                // are in.
                m_Postav();
                m_Nacitaj();
                _form.Visible = true;
            }
            catch
            {
                // On any failure the subscriptions and menus are undone and the half-built form is
                // closed before the exception is rethrown.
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

        /// <summary>Odhlási udalosti, uprace ponuku a uvoľní kontext, ak patrí oknu; druhé volanie nič nepokazí</summary>
        public void m_Odpoj()
        {
            // The flag is cleared before unsubscribing, so a second call skips this part.
            if (_bOdoberam)
            {
                _bOdoberam = false;
                try
                {
                    _app.ItemEvent -= m_ItemEvent;
                    _app.RightClickEvent -= m_UdalostPraveTlacidlo;
                    _app.MenuEvent -= m_UdalostMenu;
                }
                catch
                {
                }
            }
            // Menu cleanup runs on every call, even when nothing was subscribed.
            m_UpracMenu();
            // The context is disposed only when this form owns it; otherwise the caller keeps
            // using it.
            if (p_VlastnikKontextu && _kontext != null)
            {
                try
                {
                    _kontext.Dispose();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Defaults to letting SAP continue; only the called handler can turn it to false, and any
        /// exception leaves it true.
        /// </summary>
        private void m_ItemEvent(string a_sFormUid, ref SAPbouiCOM.ItemEvent a_ev, out bool a_bPokracovat)
        {
            a_bPokracovat = true;
            try
            {
                // Events of other forms pass through untouched.
                if (_form == null || a_ev.FormUID != _form.UniqueID)
                {
                    return;
                }

                //  Výber z vyhľadávacej ponuky
                if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_CHOOSE_FROM_LIST)
                {
                    // CFL events are routed separately because they carry the selected objects.
                    a_bPokracovat = m_UdalostCfl(ref a_ev);
                    return;
                }
                a_bPokracovat = m_Udalost(ref a_ev);
            }
            catch
            {
            }
        }

        /// <summary>Zatvorenie, editácia mriežky a tlačidlá</summary>
        public bool m_Udalost(ref SAPbouiCOM.ItemEvent a_ev)
        {
            // Close and unload are always allowed; the handlers are detached only after the
            // action.
            if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD
                || a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_CLOSE)
            {
                if (!a_ev.BeforeAction)
                {
                    m_Odpoj();
                }
                return true;
            }

            // All remaining logic reacts after the action.
            if (a_ev.BeforeAction)
            {
                return true;
            }

            //  Editácia buniek mriežky -> tlačidlo OK sa zmení na "Aktualizuj"
            if (!_bPlnim && a_ev.ItemUID == "GRID")
            {
                // Only validation and combo selection mark a change, and only when the code is not
                // filling the grid itself; picker selections mark it in m_UdalostCfl.
                if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_VALIDATE
                    || a_ev.EventType == SAPbouiCOM.BoEventTypes.et_COMBO_SELECT)
                {
                    m_Zmenene(true);
                    return true;
                }
            }

            // From here on only button presses matter.
            if (a_ev.EventType != SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED)
            {
                return true;
            }

            switch (a_ev.ItemUID)
            {
                case "BOK":
                    //  Po zmene uloží a okno ostane otvorené, inak okno zavrie
                    if (_bZmenene)
                    {
                        // The result of m_Uloz is not used; the form stays open whether saving
                        // succeeds or fails.
                        m_Uloz();
                    }
                    else
                    {
                        m_Zavri();
                    }
                    break;
                // Closes without saving, though m_Zavri still recalculates the stored state of an
                // unpaired message.
                case "BZRU":
                    //  Zrušiť zavrie okno bez uloženia
                    m_Zavri();
                    break;
                default:
                    // Presses on other items are passed on unchanged.
                    return true;
            }
            return false;
        }

        /// <summary>Výber z vyhľadávacej ponuky v mriežke - hodnota sa nastaví v riadku ihneď</summary>
        public bool m_UdalostCfl(ref SAPbouiCOM.ItemEvent a_ev)
        {
            // The selection is known only after the action.
            if (a_ev.BeforeAction)
            {
                //  Pred SAP sa výber ešte nevie
                return true;
            }

            try
            {
                // CFL events are cast to IChooseFromListEvent to reach the selected objects.
                SAPbouiCOM.IChooseFromListEvent l_cfl = (SAPbouiCOM.IChooseFromListEvent)a_ev;
                // No selected objects is treated as a cancelled dialog.
                if (l_cfl.SelectedObjects == null)
                {
                    return true; //  zrušené
                }

                //  Riadok dát k riadku mriežky; ak sa nedá určiť, použije sa vybraný riadok
                int l_iData = _browse.m_RiadokDat(a_ev.Row);
                // When the event row cannot be mapped, the currently selected row is used; if that
                // fails too, nothing is written.
                if (l_iData < 0)
                {
                    l_iData = _browse.m_VybranyRiadok();
                }
                if (l_iData < 0)
                {
                    return true;
                }

                if (l_cfl.ChooseFromListUID == "CFLI")
                {
                    // The item code comes from the ItemCode field of the first selected object; an
                    // empty code changes nothing.
                    string l_sItem = Convert.ToString(l_cfl.SelectedObjects.GetValue("ItemCode", 0)).Trim();
                    if (l_sItem.Length == 0)
                    {
                        return true;
                    }
                    // Writes item and manual source, then clears the account so a previously typed
                    // account does not stay with the new item.
                    _browse.m_NastavHodnotu(l_iData, "Položka", l_sItem);
                    _browse.m_NastavHodnotu(l_iData, "Zdroj pol.", "RUCNE");
                    //  Účet sa k položke NEvyberá - ten dopočíta SAP pri zakladaní dokladu.
                    _browse.m_NastavHodnotu(l_iData, "Účet", "");
                    // Marks the change so OK saves.
                    m_Zmenene(true);
                    m_Stav("položka " + l_sItem + " - účet doplní SAP pri zakladaní", false);
                    return false;
                }

                if (l_cfl.ChooseFromListUID == "CFLW")
                {
                    // The warehouse code comes from the WhsCode field of the first selected
                    // object.
                    string l_sSklad = Convert.ToString(l_cfl.SelectedObjects.GetValue("WhsCode", 0)).Trim();
                    if (l_sSklad.Length == 0)
                    {
                        return true;
                    }
                    Efaktura l_ef = new Efaktura(_kontext);
                    string l_sItem = (_browse.m_Hodnota(l_iData, "Položka") ?? "").Trim();
                    // Validated before the empty-item check because m_OverSklad accepts an empty
                    // item; an invalid warehouse is reported and the cell keeps its old value.
                    string l_sChyba = m_OverSklad(l_ef, l_sItem, l_sSklad);
                    if (l_sChyba.Length > 0)
                    {
                        m_Stav(l_sChyba, true);
                        return false; //  bez nastavenia, nech ostane čo bolo
                    }
                    // A warehouse is accepted only for a row that already has an item.
                    if (l_sItem.Length == 0)
                    {
                        m_Stav("sklad sa zadáva len k položke - najprv vyber položku", true);
                        return false;
                    }
                    // Writes the warehouse and marks the change.
                    _browse.m_NastavHodnotu(l_iData, "Sklad", l_sSklad);
                    m_Zmenene(true);
                    return false;
                }

                if (l_cfl.ChooseFromListUID == "CFLD")
                {
                    // The VAT code comes from the Code field of the first selected object.
                    string l_sDph = Convert.ToString(l_cfl.SelectedObjects.GetValue("Code", 0)).Trim();
                    if (l_sDph.Length == 0)
                    {
                        return true;
                    }
                    // Writes the code together with the manual source, like the item picker.
                    _browse.m_NastavHodnotu(l_iData, "Kód DPH", l_sDph);
                    _browse.m_NastavHodnotu(l_iData, "Zdroj DPH", "RUCNE");
                    m_Zmenene(true);
                    return false;
                }
            }
            catch
            {
            }
            // Unknown CFLs, unreadable selections and errors let SAP continue normally.
            return true;
        }

        //  ==============================================================
        //   Pravý klik na riadku: doplnenie + druh dokladu
        //  ==============================================================

        /// <summary>Pridá položky do kontextovej ponuky</summary>
        public void m_UdalostPraveTlacidlo(ref SAPbouiCOM.ContextMenuInfo a_info, out bool a_bPokracovat)
        {
            // Defaults to letting SAP continue with its own menu.
            a_bPokracovat = true;
            try
            {
                if (_form == null || a_info.FormUID != _form.UniqueID)
                {
                    return;
                }

                // After the menu has been handled, our entries are removed so the next right click
                // starts clean.
                if (!a_info.BeforeAction)
                {
                    //  Po: vždy uprať, inak po druhom kliku zostanú na ponuke položky dvakrát
                    m_UpracMenu();
                    return;
                }

                // Entries are added only for right clicks on the grid.
                if (a_info.ItemUID != "GRID")
                {
                    return;
                }

                //  Pravý klik riadok aj označí, aby doplnenie tohto riadku vedelo ktorý
                if (a_info.Row >= 0 && _browse.m_RiadokDat(a_info.Row) >= 0)
                {
                    // Selecting the clicked row lets m_Dopln(true) find it through
                    // m_VybranyRiadok.
                    _browse.m_VyberRiadok(a_info.Row);
                }
                // Removes leftovers before adding, so the entries are never doubled.
                m_UpracMenu();
                // Positions 1 to 4 put the entries first; m_PridajMenu falls back to no position
                // if that fails.
                m_PridajMenu(c_sMenuDOPL, "Doplniť údaje tohto riadku", 1);
                m_PridajMenu(c_sMenuDOPV, "Doplniť údaje všetkých riadkov", 2);
                m_PridajMenu(c_sMenuDRUH, "Druh dokladu…", 3);
                m_PridajCiaru(c_sMenuCIA, 4);
            }
            catch
            {
            }
        }

        /// <summary>Položka kontextovej ponuky</summary>
        public void m_UdalostMenu(ref SAPbouiCOM.MenuEvent a_ev, out bool a_bPokracovat)
        {
            // Other menus are left to SAP.
            a_bPokracovat = true;
            try
            {
                // Actions run after the menu action.
                if (a_ev.BeforeAction)
                {
                    return;
                }

                switch (a_ev.MenuUID)
                {
                    case c_sMenuDOPL:
                        // True fills only the selected row, false fills all rows.
                        m_Dopln(true);
                        break;
                    case c_sMenuDOPV:
                        m_Dopln(false);
                        break;
                    case c_sMenuDRUH:
                        m_ZmenDruh();
                        break;
                    default:
                        // Menus not added by this form keep their default handling.
                        return;
                }
                // Our own entries are marked as handled.
                a_bPokracovat = false;
            }
            catch
            {
            }
        }

        /// <summary>Doplní údaje do mriežky (nie do DB) - vybraný riadok alebo všetky. Dopĺňajú sa len prázdne bunky.</summary>
        private void m_Dopln(bool a_bLenRiadok)
        {
            try
            {
                // Paired messages cannot be filled.
                if (p_DocEntry > 0)
                {
                    m_Stav("správa je už spárovaná s dokladom (DocEntry " + p_DocEntry + ") - riadky sa už nemenia", true);
                    return;
                }

                //  Code vybraného riadka; 0 = všetky riadky
                int l_iCode = 0;
                // Receives proposals from m_NavrhniRiadky; l_iCode 0 requests proposals for all
                // rows.
                IList<RiadokIo2> l_lstNavrh;
                if (a_bLenRiadok)
                {
                    // The selected row index is used directly as a data row for m_Hodnota.
                    int l_iVybrany = _browse.m_VybranyRiadok();
                    if (l_iVybrany < 0)
                    {
                        m_Stav("najprv označ riadok", true);
                        return;
                    }
                    // m_Cislo turns a missing or non-numeric Code into 0, which is rejected below.
                    l_iCode = m_Cislo(_browse.m_Hodnota(l_iVybrany, "Code"));
                    if (l_iCode <= 0)
                    {
                        m_Stav("riadok nemá Code", true);
                        return;
                    }
                }

                Efaktura l_ef = new Efaktura(_kontext);
                // The proposals are written even when the result reports a partial failure.
                EfakturaVysledok l_res = l_ef.m_NavrhniRiadky(_sCode, l_iCode, out l_lstNavrh);

                //  Návrh sa zapíše aj pri čiastočnom výsledku
                int l_iZap = m_ZapisNavrh(l_lstNavrh);

                // The status is an error whenever the result is not OK; the save hint is added
                // only when some row changed.
                m_Stav(l_res.p_Sprava + (l_iZap > 0 ? "   |   do formulára, ulož tlačidlom OK" : ""), !l_res.p_OK);
                // Logging follows the mode in the settings and never interrupts filling.
                m_LogRiadkov(l_res, l_iZap);

                // Only written cells mark the form changed; storing still needs the OK button.
                if (l_iZap > 0)
                {
                    m_Zmenene(true);
                }
            }
            catch (Exception l_ex)
            {
                m_Stav("doplnenie zlyhalo - " + l_ex.Message, true);
            }
        }

        /// <summary>Log dohľadávania riadkov - režim z nastavení (A = všetko, E = iba chyba, N = nikdy).</summary>
        private void m_LogRiadkov(EfakturaVysledok a_res, int a_iZapisanych)
        {
            try
            {
                if (a_res == null)
                {
                    return;
                }
                // Mode defaults to "E" when the setting is missing, null or unreadable.
                string l_sRezim = "E";
                try
                {
                    l_sRezim = (_kontext.m_Nastavenia().p_ImpLogRiadky ?? "E").Trim().ToUpperInvariant();
                }
                catch
                {
                    l_sRezim = "E";
                }
                // "N" never logs; "A" always logs; "E" and any other value log only when the
                // result is not OK.
                if (l_sRezim == "N")
                {
                    return;
                }
                if (l_sRezim != "A" && a_res.p_OK)
                {
                    return; //  "E" = Iba chyba
                }

                System.Text.StringBuilder l_sb = new System.Text.StringBuilder();
                l_sb.AppendLine("eFAKTURA - dohľadanie riadkov prijatej správy");
                // The timestamp uses a fixed format with invariant culture, e.g. 05.03.2024
                // 14:07:09 style day.month.year hour:minute:second.
                l_sb.AppendLine("Spustené : " + System.DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss",
                    System.Globalization.CultureInfo.InvariantCulture));
                l_sb.AppendLine("Správa   : " + _sCode);
                l_sb.AppendLine();
                l_sb.AppendLine("Výsledok : " + a_res.p_Sprava);
                l_sb.AppendLine("Do formulára zapísaných riadkov: " + a_iZapisanych);
                // The detailed log from the result is appended only when present.
                if (!string.IsNullOrEmpty(a_res.p_Log))
                {
                    l_sb.AppendLine();
                    l_sb.AppendLine(a_res.p_Log);
                }

                Efaktura l_ef = new Efaktura(_kontext);
                // Passes the fixed list of users allowed to see the log before writing it.
                l_ef.p_UzivateliaLogu = i_aiVidiaLog;
                // Writes the log under the "RIADKY" kind; a non-empty returned path means a file
                // exists and it is shown.
                string l_sSubor = l_ef.m_ZapisLogImportu("RIADKY", l_sb.ToString());
                if (l_sSubor.Length > 0)
                {
                    l_ef.m_ZobrazLogSubor(l_sSubor);
                }
            }
            catch
            {
            }
        }

        //  Používatelia logu
        private static readonly int[] i_aiVidiaLog = new int[] { 1 };

        /// <summary>
        /// Doplní prázdne bunky z návrhu. Existujúca hodnota sa neprepisuje -
        /// ručná zmena sa nesmie zahodiť klikom. Vráti počet zmenených riadkov.
        /// </summary>
        private int m_ZapisNavrh(IList<RiadokIo2> a_lstNavrh)
        {
            // No proposals: nothing is written and the form is not frozen.
            if (a_lstNavrh == null || a_lstNavrh.Count == 0)
            {
                return 0;
            }

            int l_iZap = 0;
            // Raised so writes into the grid do not count as user edits; reset in finally.
            _bPlnim = true;
            // Remembers whether freezing worked, so unfreezing is attempted only in that case.
            bool l_bFrozen = false;
            try
            {
                _form.Freeze(true);
                l_bFrozen = true;
            }
            catch
            {
            }
            try
            {
                // Walks displayed rows and matches proposals by Code; rows without a positive Code
                // are skipped.
                for (int l_iMrz = 0; l_iMrz < _browse.p_PocetRiadkov; l_iMrz++)
                {
                    int l_iCode = m_Cislo(m_Bunka(l_iMrz, "Code"));
                    if (l_iCode <= 0)
                    {
                        continue;
                    }

                    RiadokIo2 l_r = null;
                    // Linear search; the first proposal with the same Code wins.
                    foreach (RiadokIo2 it in a_lstNavrh)
                    {
                        if (it.p_Code == l_iCode)
                        {
                            l_r = it;
                            break;
                        }
                    }
                    if (l_r == null)
                    {
                        continue;
                    }

                    int l_iData = _browse.m_RiadokDat(l_iMrz);
                    if (l_iData < 0)
                    {
                        continue;
                    }

                    // All seven calls run while the array is built, so every empty cell is filled,
                    // not just the first.
                    bool[] l_vy = new bool[]
                    {
                        m_DoplnBunku(l_iData, "Položka", l_r.p_Item),
                        m_DoplnBunku(l_iData, "Sklad", l_r.p_Sklad),
                        m_DoplnBunku(l_iData, "Kód DPH", l_r.p_Dph),
                        m_DoplnBunku(l_iData, "MJ", l_r.p_Mj),
                        m_DoplnBunku(l_iData, "Účet", l_r.p_Ucet),
                        m_DoplnBunku(l_iData, "Záloha", l_r.p_Zaloha),
                        m_DoplnBunku(l_iData, "Č. zálohy", l_r.p_ZalCislo)
                    };
                    //  Pôvod sa doplní len keď ho riadok ešte nemá
                    m_DoplnBunku(l_iData, "Zdroj pol.", l_r.p_ItemZdroj);
                    // Source columns are filled the same way but do not count toward the changed
                    // rows.
                    m_DoplnBunku(l_iData, "Zdroj DPH", l_r.p_DphZdroj);
                    //  Poznámka = diagnostika z návrhu, prepíše sa vždy
                    _browse.m_NastavHodnotu(l_iData, "Poznámka", l_r.p_Poznamka ?? "");

                    // A row counts once even when several cells changed; e.g. item and warehouse
                    // written add 1, not 2.
                    bool l_bZmena = false;
                    foreach (bool l_b in l_vy)
                    {
                        l_bZmena |= l_b;
                    }
                    if (l_bZmena)
                    {
                        l_iZap++;
                    }
                }
            }
            finally
            {
                // Reset even when a write throws, so later user edits are still tracked.
                _bPlnim = false;
                if (l_bFrozen)
                {
                    try
                    {
                        _form.Freeze(false);
                    }
                    catch
                    {
                    }
                }
            }
            // Number of rows with at least one filled cell, excluding the note and source columns.
            return l_iZap;
        }

        /// <summary>Zapíše bunku LEN keď je prázdna; vráti či sa do nej čosi vpísalo</summary>
        private bool m_DoplnBunku(int a_iRiadokDat, string a_sStlpec, string a_sHodnota)
        {
            // A null or blank proposal writes nothing.
            string l_s = (a_sHodnota ?? "").Trim();
            if (l_s.Length == 0)
            {
                return false;
            }
            // An existing value, even one typed by the user and not saved yet, is never
            // overwritten.
            string l_sVedla = (_browse.m_Hodnota(a_iRiadokDat, a_sStlpec) ?? "").Trim();
            if (l_sVedla.Length > 0)
            {
                return false;
            }
            _browse.m_NastavHodnotu(a_iRiadokDat, a_sStlpec, l_s);
            return true;
        }

        /// <summary>
        /// Null, blank or non-numeric input gives 0; " 12 " gives 12.
        /// </summary>
        private static int m_Cislo(string a_s)
        {
            int l_i;
            if (!int.TryParse((a_s ?? "").Trim(), out l_i))
            {
                return 0;
            }
            return l_i;
        }

        //  Kontextová ponuka pod 1280

        /// <summary>Pridá položku do ponuky; ak sa na pozíciu nedá, pridá ju bez pozície</summary>
        private void m_PridajMenu(string a_sUid, string a_sText, int a_iPozicia)
        {
            // Tries the requested position first and, if creation fails, adds the entry with
            // position -1.
            if (m_DoMenu(a_sUid, a_sText, a_iPozicia, false))
            {
                return;
            }
            m_DoMenu(a_sUid, a_sText, -1, false);
        }

        private void m_PridajCiaru(string a_sUid, int a_iPozicia)
        {
            // Same fallback for the separator.
            if (!m_DoMenu(a_sUid, "", a_iPozicia, true))
            {
                m_DoMenu(a_sUid, "", -1, true);
            }
        }

        /// <summary>Vytvorí položku (alebo oddeľovač) pod ponukou 1280; vráti či sa podarilo</summary>
        private bool m_DoMenu(string a_sUid, string a_sText, int a_iPozicia, bool a_bCiara)
        {
            try
            {
                SAPbouiCOM.MenuCreationParams l_ed;
                l_ed = (SAPbouiCOM.MenuCreationParams)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams);
                // A separator carries no text; text entries get their caption.
                l_ed.Type = a_bCiara ? SAPbouiCOM.BoMenuType.mt_SEPERATOR : SAPbouiCOM.BoMenuType.mt_STRING;
                l_ed.UniqueID = a_sUid;
                if (!a_bCiara)
                {
                    l_ed.String = a_sText;
                }
                l_ed.Enabled = true;
                // The fallback calls pass -1 here.
                l_ed.Position = a_iPozicia;
                // Entries are added as submenus of c_sMenuOtec; any error returns false so the
                // caller can retry.
                _app.Menus.Item(c_sMenuOtec).SubMenus.AddEx(l_ed);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>Odstráni pridané položky kontextovej ponuky</summary>
        private void m_UpracMenu()
        {
            // Each of the four UIDs is removed only if it exists, and one failure does not stop
            // removal of the rest.
            foreach (string l_sUid in new string[] { c_sMenuDOPL, c_sMenuDOPV, c_sMenuDRUH, c_sMenuCIA })
            {
                try
                {
                    if (_app.Menus.Exists(l_sUid))
                    {
                        _app.Menus.RemoveEx(l_sUid);
                    }
                }
                catch
                {
                }
            }
        }

        //  ==============================================================
        //   Údržba
        //  ==============================================================

        /// <summary>Prepočíta stav správy (ak ešte nie je spárovaná) a zavrie okno</summary>
        private void m_Zavri()
        {
            // The stored state is recalculated only for unpaired messages, and failures do not
            // prevent closing.
            if (p_DocEntry <= 0)
            {
                try
                {
                    m_PrepocitajStav(new Efaktura(_kontext));
                }
                catch
                {
                }
            }
            try
            {
                if (_form != null)
                {
                    // Closing fires FORM_CLOSE, and its after-action handling in m_Udalost calls
                    // m_Odpoj.
                    _form.Close();
                }
            }
            catch
            {
            }
        }

        /// <summary>Prepočíta stav správy podľa uložených riadkov; chybu len ohlási</summary>
        private void m_PrepocitajStav(Efaktura a_ef)
        {
            try
            {
                // Recalculates from the rows already stored, not from the grid, so unsaved edits
                // are not included.
                EfakturaVysledok l_r = a_ef.m_PrepocitajStav(_sCode);
                if (!l_r.p_OK && !string.IsNullOrEmpty(l_r.p_Sprava))
                {
                    // Only a failed result with a message is shown; exceptions are ignored.
                    m_Stav(l_r.p_Sprava, false);
                }
            }
            catch
            {
            }
        }
    }
}
