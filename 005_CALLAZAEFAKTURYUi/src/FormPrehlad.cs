using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Flow;
using CALLAZA.EFAKTURY.Lib.Xml;
using Microsoft.Win32;
using SAPbouiCOM;
using BoFormBorderStyle = SAPbouiCOM.BoFormBorderStyle;
using BoFormItemTypes = SAPbouiCOM.BoFormItemTypes;
using Button = SAPbouiCOM.Button;
using ComboBox = SAPbouiCOM.ComboBox;
using EditText = SAPbouiCOM.EditText;
using Form = SAPbouiCOM.Form;
using ItemEvent = SAPbouiCOM.ItemEvent;
using MenuCreationParams = SAPbouiCOM.MenuCreationParams;
using StaticText = SAPbouiCOM.StaticText;

namespace CALLAZA.EFAKTURY.Ui
{
   /// <summary>Formulár „Prehľad správ": filtre, tri mriežky (doklady, behy, prílohy),
   /// náhľady XML, logy a zakladanie dokladov z prijatých správ.</summary>
   public partial class FormPrehlad
   {
      /// <summary>
      /// Serves as both UniqueID and FormType of the window, so only one overview can exist at a
      /// time; m_Otvor looks for an open form under this ID, and m_Udalost ignores events whose
      /// FormTypeEx differs.
      /// </summary>
      private const string c_sTyp = "CALLAZA_PREHL";
      /// <summary>
      /// Header of the document-number column; it is used to read cell values, to turn the column
      /// into a link to object type 13, and to find the column UID that m_Udalost compares with the
      /// pressed link.
      /// </summary>
      private const string c_sStlpecDoklad = "Číslo dokladu";
      private readonly SAPbouiCOM.Application _app;
      private readonly EfakturaKontext _kontext;
      private SAPbouiCOM.Form _form;
      private UiBrowse _bDoklady;   // horná mriežka – doklady
      private UiBrowse _bBehy;      // stredná mriežka – behy vybraného dokladu
      private UiBrowse _bPrilohy;   // dolná mriežka – prílohy vybraného dokladu
      /// <summary>
      /// True while the three application handlers are attached; it stops m_Otvor from subscribing
      /// twice and m_Odpoj from unsubscribing twice.
      /// </summary>
      private bool _bOdoberam;
      /// <summary>
      /// Counts events of this form type that reached m_ItemEvent.
      /// </summary>
      private int _iUdalosti;
      /// <summary>
      /// Sort direction flags paired with _sZorDok, _sZorBeh and _sZorPri: true means descending.
      /// m_Zorad resets a flag to ascending whenever a different column is clicked.
      /// </summary>
      private bool _bZorDok;
      private bool _bZorBeh;
      private bool _bZorPri;

      private const string c_sOkno = "Prehlad";
      /// <summary>
      /// Stored client width from the settings; it stays 0 when nothing was stored, and m_SirkaOkna
      /// ignores any value below c_iSirkaMin.
      /// </summary>
      private int _iSirkaOkna;
      /// <summary>
      /// Height the fixed coordinates in m_Postav assume; m_Rozlozenie measures how much the real
      /// height differs from it and shares that difference among the grids.
      /// </summary>
      private const int c_iVyskaZaklad = 720;
      /// <summary>
      /// Width the controls are first laid out for; the grids are created c_iSirkaZaklad - 14 wide,
      /// and m_Rozlozenie then stretches them to the real width.
      /// </summary>
      private const int c_iSirkaZaklad = 1240;
      private const int c_iSirkaMin = 900;
      /// <summary>
      /// Makes m_ZistiPrava query the permissions only once, even when that query fails.
      /// </summary>
      private bool _bPravaZistene;

      /// <summary>
      /// Entries of the context menu over the runs grid (previews and logs). Together with the
      /// import entries below they are listed in i_asMenuUid, and m_UdalostMenu checks the
      /// permission for the selected message for every UID starting with CALLAZA_P_.
      /// </summary>
      private const string c_sMenuNVI = "CALLAZA_P_NVI";
      private const string c_sMenuNVO = "CALLAZA_P_NVO";
      private const string c_sMenuXVI = "CALLAZA_P_XVI";
      private const string c_sMenuXVO = "CALLAZA_P_XVO";
      private const string c_sMenuLOG = "CALLAZA_P_LOG";

      private const string c_sMenuOOBJ = "CALLAZA_P_OOBJ";
      private const string c_sMenuOPRI = "CALLAZA_P_OPRI";
      private const string c_sMenuOFAK = "CALLAZA_P_OFAK";
      private const string c_sMenuOVRP = "CALLAZA_P_OVRP";
      private const string c_sMenuODOB = "CALLAZA_P_ODOB";
      private const string c_sMenuOCIA = "CALLAZA_P_OCIA";

      /// <summary>
      /// Entries of the import context menu over the upper grid; it is offered only for received
      /// messages.
      /// </summary>
      private const string c_sMenuIDOK = "CALLAZA_P_IDOK";
      private const string c_sMenuIDPR = "CALLAZA_P_IDPR";
      private const string c_sMenuIPRI = "CALLAZA_P_IPRI";
      private const string c_sMenuIDOB = "CALLAZA_P_IDOB";
      private const string c_sMenuIREZ = "CALLAZA_P_IREZ";
      private const string c_sMenuISFA = "CALLAZA_P_ISFA";
      private const string c_sMenuISDO = "CALLAZA_P_ISDO";

      private const string c_sMenuIPFA = "CALLAZA_P_IPFA";
      private const string c_sMenuIFRM = "CALLAZA_P_IFRM";
      private const string c_sMenuIROZ = "CALLAZA_P_IROZ";
      private const string c_sMenuIDOH = "CALLAZA_P_IDOH";
      private const string c_sMenuICIA = "CALLAZA_P_ICIA";
      /// <summary>
      /// m_DoMenu adds the context entries under this menu and falls back to the top level when it
      /// cannot be reached.
      /// </summary>
      private const string c_sMenuOtec = "1280"; // zákaznícke menu

      /// <summary>Nastavenie importu (@CALLAZA_FPREV).</summary>
      private Nastavenia _nasImport;
      /// <summary>
      /// Index in the upper grid where the next m_Hladaj search starts. It returns to 0 when the
      /// search text changes, when nothing is found and after the documents are re-sorted.
      /// </summary>
      private int _iHladajOd;

      /// <summary>
      /// Set before the lookup in m_ZistiAdresare, so a failed lookup is not repeated and the
      /// directory fields simply stay empty.
      /// </summary>
      private bool _bDiryZistene;
      /// <summary>
      /// Written by m_DoFiltra and extended by m_VyberPartnera when the partner dialog cannot be
      /// attached.
      /// </summary>
      private string _sFilter = "neskúmané"; // dôvod, prečo udalosti nechodia (diagnostika)

      /// <summary>
      /// UID of the document-number column, read again after every fill of the upper grid; empty
      /// until the first fill, which disables the link handling in m_Udalost.
      /// </summary>
      private string _sUidDoklad = "";
      /// <summary>
      /// Header names of the current sort columns; an empty name leaves the order to PrehladSprav's
      /// defaults.
      /// </summary>
      private string _sZorDok = "";
      private string _sZorBeh = "";
      private string _sZorPri = "";
      /// <summary>
      /// Width strings loaded from the settings; m_SirkyDoklady, m_SirkyBehy and m_SirkyPrilohy
      /// apply them over the default widths.
      /// </summary>
      private string _sSirkyDoklady = "";
      private string _sSirkyBehy = "";
      private string _sSirkyPrilohy = "";
      /// <summary>
      /// Both start as true so that, when the permissions cannot be read, nothing is restricted.
      /// </summary>
      private bool _bSmieI = true;
      private bool _bSmieE = true;
      /// <summary>
      /// First error met while adding context entries during one right-click; it is reported in the
      /// status bar after the menu is built.
      /// </summary>
      private string _sMenuChyba = "";
      /// <summary>
      /// Last searched text; a different text makes m_Hladaj start again from the first row.
      /// </summary>
      private string _sHladaneNaposledy = "";

      // adresáre podľa nastavenia v SAP – odkiaľ sa dajú správy otvoriť priamo z disku
      private string _sDirVstup = "";
      private string _sDirVystup = "";
      private string _sDirPrijate = "";
      /// <summary>
      /// The attachments directory has its own setting; only when that is empty is the PRILOHY
      /// subdirectory of the input directory used.
      /// </summary>
      private string _sDirPrilohy = "";

      /// <summary>
      /// Both arguments are required. The constructor sets default filters and then loads the
      /// stored ones, so stored values win. Dates are never stored, so the date range always starts
      /// from the default below.
      /// </summary>
      public FormPrehlad(SAPbouiCOM.Application a_app, EfakturaKontext a_kontext)
      {
         if (a_app == null) throw new ArgumentNullException("a_app");
         if (a_kontext == null) throw new ArgumentNullException("a_kontext");

         _app = a_app;
         _kontext = a_kontext;
         // By default the form subscribes to application events itself and does not dispose the
         // context; callers can change both properties before m_Otvor.
         p_VlastneUdalosti = true;
         p_VlastnikKontextu = false;
         // predvolený výber: od 10:00 dnešok, predtým od včera
         p_Od = (DateTime.Now.Hour >= 10 ? DateTime.Today : DateTime.Today.AddDays(-1));
         // For example, at 09:59 the range runs from yesterday to today; from 10:00 it covers
         // today only. Both ends are dates without a time of day.
         p_Do = DateTime.Today;
         p_PodlaDokladu = false;
         p_Smer = "*";
         p_ObjTyp = "*";
         p_Stav = "*";
         p_DocNum = 0;
         p_Partner = "";

         // Runs last so that the stored filter values replace the defaults set above.
         m_NacitajNastavenie();
      }

      /// <summary>Posledné nastavenie prehľadu. Zlyhanie nesmie stiahnuť otvorenie okna.</summary>
      private void m_NacitajNastavenie()
      {
         try
         {
            IDictionary<string, string> d = NastaveniaOkien.m_Citaj(_kontext.p_CompanyDb, c_sOkno);
            // An empty dictionary means nothing was stored yet, and all defaults stay.
            if (d.Count == 0) return;

            p_Smer = m_ZNastavenia(d, "Smer", p_Smer);
            p_ObjTyp = m_ZNastavenia(d, "ObjTyp", p_ObjTyp);
            p_Stav = m_ZNastavenia(d, "Stav", p_Stav);
            p_Partner = m_ZNastavenia(d, "Partner", p_Partner);
            int i;
            // DocNum changes only when the stored text parses; the "" default fails, so p_DocNum
            // keeps 0.
            if (int.TryParse(m_ZNastavenia(d, "DocNum", ""), NumberStyles.Integer,
                             CultureInfo.InvariantCulture, out i)) p_DocNum = i;
            // The flag is stored as "1" or "0"; any other value reads as false.
            p_PodlaDokladu = m_ZNastavenia(d, "PodlaDokladu", "0") == "1";
            // A missing or non-numeric width leaves _iSirkaOkna at 0, so m_SirkaOkna falls back to
            // the screen size.
            if (int.TryParse(m_ZNastavenia(d, "SirkaOkna", ""), NumberStyles.Integer,
                             CultureInfo.InvariantCulture, out i)) _iSirkaOkna = i;
            _sSirkyDoklady = m_ZNastavenia(d, "SirkyDoklady", "");
            _sSirkyBehy = m_ZNastavenia(d, "SirkyBehy", "");
            _sSirkyPrilohy = m_ZNastavenia(d, "SirkyPrilohy", "");
         }
         catch
         {
            // predvolené hodnoty
         }
      }

      private static string m_SirkyDoRetazca(Dictionary<string, int> a_d)
      { return NastaveniaOkien.m_SirkyDoRetazca(a_d); }

      private static void m_SirkyZRetazca(string a_sText, Dictionary<string, int> a_d)
      { NastaveniaOkien.m_SirkyZRetazca(a_sText, a_d); }

      /// <summary>
      /// Returns the default when the key is missing or its value is null; an empty string is
      /// returned as it is, not replaced by the default.
      /// </summary>
      private static string m_ZNastavenia(IDictionary<string, string> a_d, string a_sPole, string a_sPredvolene)
      {
         string s;
         if (!a_d.TryGetValue(a_sPole, out s)) return a_sPredvolene;
         return s ?? a_sPredvolene;
      }

      /// <summary>Uloží zadanie, šírku okna a šírky stĺpcov.</summary>
      private void m_UlozNastavenie()
      {
         try
         {
            // m_Zadanie reads the controls, so the saved filter is what is on screen now, not the
            // p_ properties.
            PrehladSprav p = m_Zadanie();
            Dictionary<string, string> d = new Dictionary<string, string>();
            d["Smer"] = p.p_Smer ?? "";
            d["ObjTyp"] = p.p_ObjTyp ?? "";
            d["Stav"] = p.p_Stav ?? "";
            d["Partner"] = p.p_Partner ?? "";
            d["DocNum"] = p.p_DocNum.ToString(CultureInfo.InvariantCulture);
            d["PodlaDokladu"] = p.p_PodlaDokladu ? "1" : "0";
            // ClientWidth can fail when the form is no longer usable; the width is then left out
            // of what is written.
            try { d["SirkaOkna"] = _form.ClientWidth.ToString(CultureInfo.InvariantCulture); }
            catch { }
            // m_PrevezmiSirky pulls the widths the user dragged in the grid back into p_Sirky
            // before they are turned into text.
            if (_bDoklady != null) { _bDoklady.m_PrevezmiSirky(); d["SirkyDoklady"] = m_SirkyDoRetazca(_bDoklady.p_Sirky); }
            if (_bBehy != null) { _bBehy.m_PrevezmiSirky(); d["SirkyBehy"] = m_SirkyDoRetazca(_bBehy.p_Sirky); }
            if (_bPrilohy != null) { _bPrilohy.m_PrevezmiSirky(); d["SirkyPrilohy"] = m_SirkyDoRetazca(_bPrilohy.p_Sirky); }

            // m_Zapis returns the names of values it could not write; an empty result means
            // everything was saved.
            string sNeulozene = NastaveniaOkien.m_Zapis(_kontext.p_CompanyDb, c_sOkno, d);
            if (sNeulozene.Length > 0) m_Stav("nastavenie sa neuložilo - " + sNeulozene, true);
         }
         catch (Exception e)
         {
            m_Stav("nastavenie sa neuložilo - " + e.Message, true);
         }
      }

      /// <summary>
      /// Handles the Ukonči button.
      /// </summary>
      private void m_UkonciOkno()
      {
         // Saving has to happen before Close, because the filter, width and column widths are all
         // read from the live form.
         m_UlozNastavenie();
         try { _form.Close(); }
         catch { }
      }

      //========================================================================================
      // filtre
      //========================================================================================

      public DateTime p_Od { get; set; }
      /// <summary>
      /// p_Od and the properties below are copied into the controls when the form is built or when
      /// m_NastavFiltre runs. After that, the controls are the source for every query, and the two
      /// dates here serve only as the fallback in m_DatumZ.
      /// </summary>
      public DateTime p_Do { get; set; }
      public bool p_PodlaDokladu { get; set; }
      public string p_Smer { get; set; }      // O/I/*
      public string p_ObjTyp { get; set; }
      public string p_Stav { get; set; }      // N/V/S/E/*
      public int p_DocNum { get; set; }       // 0 = všetky
      public string p_Partner { get; set; }   // "" = všetci
      /// <summary>
      /// When false, the host must pass events to m_Udalost, m_UdalostPraveTlacidlo and
      /// m_UdalostMenu itself.
      /// </summary>
      public bool p_VlastneUdalosti { get; set; }
      /// <summary>
      /// When true, the context is disposed by m_Odpoj or, if the window is already open, right
      /// away in m_Otvor.
      /// </summary>
      public bool p_VlastnikKontextu { get; set; }

      /// <summary>
      /// Runs once when the overview opens, before the first fill, so that newly paired messages
      /// already show their documents.
      /// </summary>
      private void m_PreviazPriVstupe()
      {
         try
         {
            // Skipped when Nastavenia.m_Poradie gives 0 for 'P' in the import setting
            // p_ImpPreviazanie.
            if (Nastavenia.m_Poradie(m_NastavenieImportu().p_ImpPreviazanie, 'P') == 0) return;

            m_Stav("dohľadávam väzby na doklady…", false);
            // m_DohladajDoklady pairs received messages with documents; the range is shown in the
            // log text below as U_CALLAZA_IPARR, where "D" limits it to the last 24 hours.
            EfakturaVysledok v = new Efaktura(_kontext).m_DohladajDoklady();

            // The log is written according to p_ImpLogPreviazanie (N, E or A, see m_LogImportu),
            // marked as an error when the search did not succeed.
            m_LogImportu("PREVIAZANIE",
                 "eFAKTURA - dohľadanie dokladov pri vstupe do prehľadu" + Environment.NewLine +
                 "Spustené : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine +
                 "Nastavenie: U_CALLAZA_IPAR = " + m_NastavenieImportu().p_ImpPreviazanie +
                 "   U_CALLAZA_IPARR = " + m_NastavenieImportu().p_ImpPreviazanieRozsah +
                 (m_NastavenieImportu().p_ImpPreviazanieRozsah == "D"
                    ? "   (len správy za posledných 24 hodín)" : "   (všetko nespárované)") + Environment.NewLine + Environment.NewLine +
                 "Výsledok : " + v.p_Sprava,
                 !v.p_OK, m_NastavenieImportu().p_ImpLogPreviazanie);
         }
         catch { } // vyhľadávanie je pomoc, nie povinnosť
      }

      /// <summary>
      /// Lets a caller push new p_ values into a form that is already open and refresh it. It does
      /// nothing before m_Otvor has built the form.
      /// </summary>
      public void m_NastavFiltre()
      {
         if (_form == null) return;
         try
         {
            _form.Freeze(true);
            m_DajDatum("UOD", p_Od); m_DajDatum("UDO", p_Do);
            // The combo uses "D" for the document date and "K" for the communication date.
            m_DajCombo("CPODLA", p_PodlaDokladu ? "D" : "K");
            m_DajCombo("CSMER", p_Smer);
            m_DajCombo("CTYP", p_ObjTyp);
            m_DajCombo("CSTAV", p_Stav);
            // 0 means all documents, so the field is left empty.
            m_DajText("ECIS", p_DocNum > 0 ? p_DocNum.ToString(CultureInfo.InvariantCulture) : "");
            // EOP is bound to the user data source UOP, so the partner is written to the source
            // and not to the edit control.
            try { _form.DataSources.UserDataSources.Item("UOP").ValueEx = (p_Partner ?? ""); } catch { }
         }
         catch { }
         finally { try { _form.Freeze(false); } catch { } }
         // The refresh runs after the form is unfrozen, even when setting a control failed.
         m_Aktualizuj();
      }

      //========================================================================================
      // postavenie formulára
      //========================================================================================

      private void m_Postav()
      {
         // All coordinates below assume c_iSirkaZaklad by c_iVyskaZaklad; m_Rozlozenie at the end
         // adapts them to the real size.
         FormCreationParams p = (FormCreationParams)_app.CreateObject(BoCreatableObjectType.cot_FormCreationParams);
         p.UniqueID = c_sTyp;
         p.FormType = c_sTyp;
         p.BorderStyle = BoFormBorderStyle.fbs_Sizable; // zmenšovanie a roztiahnutie okna
         // The UniqueID equals the form type, so m_Otvor checks first whether such a form is
         // already open.
         _form = _app.Forms.AddEx(p);
         _form.Title = "eFAKTURA - prehľad správ";
         _form.Left = 40; _form.Top = 30;
         // For example, with no stored width and a 1920-pixel working area, the window is 1536
         // wide.
         _form.ClientWidth = m_SirkaOkna(); // posledná použitá šírka alebo 4/5 obrazovky
         _form.ClientHeight = c_iVyskaZaklad;
         // The form stays hidden while it is built and filled; m_Otvor shows it after the first
         // refresh.
         _form.Visible = false;
         m_Filtre();
         m_TlacidlaNahladov();

         // The default widths are set between creating each UiBrowse and creating its grid.
         _bDoklady = new UiBrowse(_form, "GDOK");
         m_SirkyDoklady();
         _bDoklady.m_Vytvor(6, 86, c_iSirkaZaklad - 14, 210);
         m_Text("LBL2", 10, 302, 290, "Behy vybraného dokladu — bez dátumového filtra");
         m_Text("LSTAV", 306, 302, 30, "Stav");
         // The status filter sits above the runs grid: changing it refreshes only the detail grids
         // (see COMBO_SELECT in m_Udalost), while the other combos refresh everything.
         m_Combo("CSTAV", 338, 300, 150, new string[,] { { "*", "všetky stavy" }, { "N", "nové" }, { "V", "validované" }, { "S", "odoslané" }, { "E", "chyba" } }, p_Stav);
         _bBehy = new UiBrowse(_form, "GBEH");
         m_SirkyBehy();
         _bBehy.m_Vytvor(6, 318, c_iSirkaZaklad - 14, 190);
         m_Text("LBL3", 10, 546, 270, "Prílohy vybraného dokladu — dvojklik otvorí");
         _bPrilohy = new UiBrowse(_form, "GPRI");
         m_SirkyPrilohy();
         _bPrilohy.m_Vytvor(6, 562, c_iSirkaZaklad - 14, 100);
         m_Tlacidlo("BUKON", 10, 668, 90, "Ukonči");
         m_Tlacidlo("BPOS", 110, 668, 110, "Príjem pošty");
         m_Tlacidlo("BFIL", 230, 668, 130, "Prevziať z disku");
         // Moves everything from the base coordinates to the actual client size.
         m_Rozlozenie();
      }

      /// <summary>Šírka okna: zapamätaná, inak 4/5 obrazovky, najmenej c_iSirkaMin.</summary>
      private int m_SirkaOkna()
      {
         // For example, a stored width of 1100 is used as it is. With nothing stored, a 1920-pixel
         // working area gives 1536, a 1000-pixel area gives 800, raised to 900, and an unreadable
         // screen gives 1240.
         if (_iSirkaOkna >= c_iSirkaMin) return _iSirkaOkna;
         try
         {
            int i = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Width;
            if (i > 0) return Math.Max(c_iSirkaMin, i * 4 / 5);
         }
         catch { }
         return c_iSirkaZaklad;
      }

      /// <summary>Rozloží položky podľa aktuálnej veľkosti okna: mriežky do šírky, pribudnutá
      /// výška sa delí medzi mriežky a tlačidlá sa držia pod dolnou mriežkou.</summary>
      private void m_Rozlozenie()
      {
         if (_form == null) return;

         try
         {
            _form.Freeze(true);

            int iSirka = _form.ClientWidth;
            int iVyska = _form.ClientHeight;
            // The grids fill the width minus 14 pixels, but never drop below 400 pixels.
            int iSirkaMriezok = Math.Max(400, iSirka - 14);

            m_Polozka("GDOK", 6, -1, iSirkaMriezok, -1);
            m_Polozka("GBEH", 6, -1, iSirkaMriezok, -1);
            m_Polozka("GPRI", 6, -1, iSirkaMriezok, -1);
            // The refresh button and the count label stay pinned to the right edge; at the base
            // width 1240 this gives 990 and 1088, the positions used in m_Filtre.
            m_Polozka("BAKT", iSirka - 250, -1, -1, -1);
            m_Polozka("LVYS", iSirka - 152, -1, -1, -1);

            // Extra height goes 50% to documents, 30% to runs and the rest to attachments. For
            // example, a height of 820 gives an extra 100: the grids become 260, 220 and 120 high,
            // and the buttons land at 562 + 80 + 120 + 6 = 768.
            int iNavyse = iVyska - c_iVyskaZaklad;
            int iGdok = iNavyse / 2;
            int iGbeh = iNavyse * 3 / 10;
            // Giving the remainder to the attachments grid keeps the sum exact despite integer
            // division: an extra 7 splits into 3, 2 and 2.
            int iGpri = iNavyse - iGdok - iGbeh;
            // The minimums stop a shrunken window from collapsing a grid; an extra of -300 would
            // otherwise leave the attachments grid 40 pixels high and the others 60 and 100.
            int iGdokNovy = Math.Max(60, 210 + iGdok);
            int iGbehNovy = Math.Max(60, 190 + iGbeh);
            int iGpriNovy = Math.Max(40, 100 + iGpri);
            // The offsets come from the clamped heights, so labels and grids below a clamped grid
            // never overlap it.
            int iOffGbeh = iGdokNovy - 210;
            int iOffGpri = iOffGbeh + (iGbehNovy - 190);

            m_Polozka("GDOK", -1, 86, -1, iGdokNovy);
            m_Polozka("LBL2", -1, 302 + iOffGbeh, -1, -1);
            m_Polozka("LSTAV", -1, 302 + iOffGbeh, -1, -1);
            m_Polozka("CSTAV", -1, 300 + iOffGbeh, -1, -1);
            m_Polozka("GBEH", -1, 318 + iOffGbeh, -1, iGbehNovy);
            m_Polozka("LNAH", -1, 519 + iOffGpri, -1, -1);
            m_Polozka("LBL3", -1, 546 + iOffGpri, -1, -1);
            m_Polozka("GPRI", -1, 562 + iOffGpri, -1, iGpriNovy);
            // The buttons stay 6 pixels below the attachments grid; at the base size this is 668,
            // as in m_Postav.
            int iTlacidla = 562 + iOffGpri + iGpriNovy + 6;
            m_Polozka("BUKON", -1, iTlacidla, -1, -1);
            m_Polozka("BPOS", -1, iTlacidla, -1, -1);
            m_Polozka("BFIL", -1, iTlacidla, -1, -1);
         }
         catch { }
         finally { try { _form.Freeze(false); } catch { } }
      }

      /// <summary>
      /// A negative coordinate or size leaves that property unchanged. A missing item is ignored,
      /// so one call can move an item along one axis only.
      /// </summary>
      private void m_Polozka(string a_sUid, int a_iL, int a_iT, int a_iW, int a_iH)
      {
         try
         {
            Item i = _form.Items.Item(a_sUid);
            if (a_iL >= 0) i.Left = a_iL;
            if (a_iT >= 0) i.Top = a_iT;
            if (a_iW >= 0) i.Width = a_iW;
            if (a_iH >= 0) i.Height = a_iH;
         }
         catch { }
      }

      /// <summary>
      /// Builds the first two rows of controls; only the dates and the partner are bound to user
      /// data sources, the others are read straight from the items.
      /// </summary>
      private void m_Filtre()
      {
         // The dates are bound to UOD and UDO, which m_DatumZ and m_DajDatum read and write as
         // yyyyMMdd.
         m_Text("LOD", 10, 10, 30, "Od"); m_Datum("EOD", "UOD", 38, 8, 80, p_Od);
         m_Text("LDO", 128, 10, 30, "Do"); m_Datum("EDO", "UDO", 152, 8, 80, p_Do);

         m_Combo("CPODLA", 242, 8, 170, new string[,] { { "K", "podľa dátumu komunikácie" }, { "D", "podľa dátumu dokladu" } }, p_PodlaDokladu ? "D" : "K");
         m_Combo("CSMER", 422, 8, 120, new string[,] { { "*", "všetky" }, { "O", "odoslanie" }, { "I", "príjem" } }, p_Smer);
         // "-" selects received messages, and m_PravaDoZadania treats it like the direction "I"
         // when checking permissions.
         m_Combo("CTYP", 552, 8, 160, new string[,] {
            { "*", "všetky typy" }, { "13", "Faktúra" }, { "14", "Dobropis" }, { "165", "Opravná faktúra" },
            { "166", "Storno opravnej faktúry" }, { "203", "Zálohová faktúra" }, { "18", "Došlá faktúra" }, { "19", "Došlý dobropis" },
            { "20", "Príjemka" }, { "21", "Vrátená príjemka" }, { "-", "(prijaté správy)" } }, p_ObjTyp);
         // ECIS is unbound; m_Zadanie parses its text, and anything that is not a number means all
         // documents.
         m_Text("LCIS", 730, 10, 50, "Doklad"); m_Edit("ECIS", 778, 8, 80, p_DocNum > 0 ? p_DocNum.ToString(CultureInfo.InvariantCulture) : "");
         m_Text("LOP", 868, 10, 20, "OP"); m_EditViazany("EOP", "UOP", 890, 8, 90, p_Partner ?? "");
         // Must follow the creation of EOP, because m_VyberPartnera attaches the dialog to that
         // item.
         m_VyberPartnera();
         Item bAkt = _form.Items.Add("BAKT", BoFormItemTypes.it_BUTTON);
         bAkt.Left = 990; bAkt.Top = 6; bAkt.Width = 90; bAkt.Height = 19;
         ((Button)bAkt.Specific).Caption = "Aktualizuj";
         m_Text("LVYS", c_iSirkaZaklad - 152, 10, 150, "");
         m_Text("VER1", 10, 36, 220, "jalmeDex    " + m_Verzia(typeof(PrehladSprav)));
         m_Text("VER2", 240, 36, 220, "mineRel  " + m_Verzia(typeof(FormPrehlad)));
         // Empty when the permission system is off or cannot be read.
         m_Text("LOPR", c_iSirkaZaklad - 770, 36, 320, m_NapisPrav());

         // Search box for m_Hladaj, which searches only the rows already loaded in the upper grid.
         m_Text("LHLA", 480, 38, 50, "Hľadaj"); m_Edit("EHLA", 528, 36, 200, "");
         m_Tlacidlo("BHLA", 736, 34, 90, "Hľadaj");
         m_Text("LTRI", 836, 38, 240, "Triedenie: klik na hlavičku stĺpca");
      }

      /// <summary>Priradí poľu „Obchodný partner" výber z dialógu SAP.</summary>
      private void m_VyberPartnera()
      {
         try
         {
            ChooseFromListCreationParams cp = (ChooseFromListCreationParams)
                 _app.CreateObject(BoCreatableObjectType.cot_ChooseFromListCreationParams);
            cp.UniqueID = "CFLOP";
            // The dialog's CardCode is later copied by m_UdalostCfl into the UOP data source.
            cp.ObjectType = "2"; // BusinessPartners
            cp.MultiSelection = false;
            _form.ChooseFromLists.Add(cp).SetConditions(null);

            EditText ed = (EditText)_form.Items.Item("EOP").Specific;
            ed.ChooseFromListUID = "CFLOP";
            ed.ChooseFromListAlias = "CardCode";
         }
         catch (Exception e) { _sFilter += "   CFL: " + e.Message; } // bez dialógu pole funguje aj ručne
      }

      /// <summary>
      /// Places only the hint label LNAH between the runs and attachments grids; m_Rozlozenie moves
      /// it with them.
      /// </summary>
      private void m_TlacidlaNahladov()
      {
         m_Text("LNAH", 10, 519, c_iSirkaMin,
              "Dvojklik na riadok behu: náhľad XML, surové XML, adresár na disku alebo logy k správe.");
      }

      //========================================================================================
      // prístup
      //========================================================================================

      /// <summary>Oprávnenia sa zisťujú raz za život formulára.</summary>
      private void m_ZistiPrava()
      {
         if (_bPravaZistene) return;
         // Set before the query, so a failed query is not retried and the permissive defaults
         // stay.
         _bPravaZistene = true;
         try
         {
            Opravnenia d = _kontext.m_Opravnenia();
            // Separate permissions for received (I) and sent (E) messages.
            _bSmieI = d.m_Smie("CALLAZA_EF_PrehlKomunikI");
            _bSmieE = d.m_Smie("CALLAZA_EF_PrehlKomunikE");
         }
         catch { } // nezistiteľné -> bez obmedzenia
      }

      /// <summary>
      /// Reading either property triggers the one-time lookup, so callers never need to call
      /// m_ZistiPrava first.
      /// </summary>
      private bool p_SmieI
      {
         get { m_ZistiPrava(); return _bSmieI; }
      }

      private bool p_SmieE
      {
         get { m_ZistiPrava(); return _bSmieE; }
      }

      /// <summary>Zúži zadanie na smer, na ktorý má užívateľ oprávnenie.</summary>
      private bool m_PravaDoZadania(PrehladSprav a_p, out string a_sHlaska)
      {
         a_sHlaska = "";
         // With both permissions the request stays as the user set it, and the message stays
         // empty.
         if (p_SmieI && p_SmieE) return true;

         string sSmer = (a_p.p_Smer ?? "*").Trim().ToUpperInvariant();
         string sObjTyp = (a_p.p_ObjTyp ?? "").Trim();
         // Received is wanted when the direction is "I" or the type filter is "-" (received
         // messages).
         bool bChcePrijate = sSmer == "I" || sObjTyp == "-";
         bool bChceOdoslane = sSmer == "O";

         if (!p_SmieI && !p_SmieE)
         {
            a_sHlaska = "nemáte oprávnenie na prijaté ani na odoslané správy";
            return false;
         }
         // Only sent messages are allowed: the direction is forced to "O". A message explains this
         // only when received ones were explicitly asked for; with "*" the narrowing is silent.
         if (!p_SmieI)
         {
            a_p.p_Smer = "O";
            if (bChcePrijate) a_sHlaska = "nemáte oprávnenie na prijaté správy – zobrazujú sa len odoslané";
            return true;
         }
         // Only received messages are allowed: for example, a request for "O" becomes "I" with a
         // message. Only the query object changes; the combo still shows the user's choice.
         a_p.p_Smer = "I";
         if (bChceOdoslane) a_sHlaska = "nemáte oprávnenie na odoslané správy – zobrazujú sa len prijaté";
         return true;
      }

      /// <summary>
      /// Builds the access line shown under the filters. Its texts go through Texty.m_T, and it is
      /// empty when permissions are off or unreadable.
      /// </summary>
      private string m_NapisPrav()
      {
         try
         {
            if (!_kontext.m_Opravnenia().p_Zapnute) return "";
         }
         catch { return ""; }

         string sAno = Texty.m_T("áno");
         string sNie = Texty.m_T("nie");
         return Texty.m_T("prístup:") + "  " + Texty.m_T("prijaté") + " " + (p_SmieI ? sAno : sNie)
              + "   ·   " + Texty.m_T("odoslané") + " " + (p_SmieE ? sAno : sNie);
      }

      /// <summary>
      /// With no selected row nothing is restricted. A row with no document, or only a draft,
      /// counts as received and needs I; a row with a posted document is checked against E.
      /// </summary>
      private bool m_SmieVybranyDoklad()
      {
         int i = _bDoklady.m_VybranyRiadok();
         if (i < 0) return true;
         if (!m_JePrijataDat(i)) return p_SmieE;
         return p_SmieI;
      }

      //========================================================================================
      // naplnenie mriežok
      //========================================================================================

      public void m_Aktualizuj()
      {
         // Freezing before the try means the finally always unfreezes, including after the early
         // returns.
         if (_form == null) return;
         _form.Freeze(true);
         try
         {
            PrehladSprav p = m_Zadanie();
            string sHlaska;
            // With no permission at all, every grid is cleared and nothing is queried.
            if (!m_PravaDoZadania(p, out sHlaska))
            {
               _bDoklady.m_Vycisti();
               m_Detail(new List<PrehladKluc>());
               m_Caption("LVYS", "");
               m_Stav(sHlaska, false);
               return;
            }

            // m_Napln returns an error text; an empty text means the fill succeeded.
            string sChyba = _bDoklady.m_Napln(p.m_SqlDoklady());
            if (sChyba.Length > 0) { m_Stav("prehľad zlyhal - " + sChyba, true); return; }

            m_Caption("LVYS", "dokladov: " + _bDoklady.p_PocetRiadkov.ToString());
            // Colors the font by the status codes in m_FarbyStavov; it must be repeated after
            // every fill and sort.
            _bDoklady.m_ZafarbiPismo("Posledný stav", m_FarbyStavov());
            _bDoklady.m_Odkaz("Partner", "2");
            _bDoklady.m_Odkaz(c_sStlpecDoklad, "13");
            // Read after each fill, so the link handling in m_Udalost matches the current grid.
            _sUidDoklad = _bDoklady.m_UidStlpca(c_sStlpecDoklad);

            // Selecting the first row loads its runs and attachments; if that is impossible, the
            // detail grids are emptied.
            if (_bDoklady.p_PocetRiadkov > 0 && _bDoklady.m_VyberRiadok(0)) m_VyberDokladu(-1);
            else m_Detail(new List<PrehladKluc>());

            // A permission notice takes precedence over the document count in the status bar.
            if (sHlaska.Length > 0) m_Stav(sHlaska, false);
            else m_Stav("dokladov " + _bDoklady.p_PocetRiadkov.ToString(), false);
         }
         catch (Exception e)
         {
            m_Stav("prehľad spadol - " + e.Message, true);
         }
         finally
         {
            _form.Freeze(false);
         }
      }

      /// <summary>
      /// Fills both detail grids from one snapshot of the filters, including their sort settings
      /// and the CSTAV status. Callers pass an empty list to show no details.
      /// </summary>
      private void m_Detail(IList<PrehladKluc> a_lstKluce)
      {
         PrehladSprav p = m_Zadanie();
         // The runs and attachments queries both take the key list, which holds one key per
         // document.
         _bBehy.m_Napln(p.m_SqlBehy(a_lstKluce));
         _bPrilohy.m_Napln(p.m_SqlPrilohy(a_lstKluce));
         // Must follow the fills, because it ticks the disk columns in rows that now exist.
         m_OznacNaDisku();
         _bBehy.m_ZafarbiPismo("StavKod", m_FarbyStavov());
         // The first run is selected so that previews and logs always have a target.
         if (_bBehy.p_PocetRiadkov > 0) _bBehy.m_VyberRiadok(0);
      }

      /// <summary>Klik na hlavičku stĺpca: prvý klik vzostupne, opakovaný prepne smer.</summary>
      private void m_Zorad(string a_sGrid, string a_sColUid)
      {
         UiBrowse b = a_sGrid == "GDOK" ? _bDoklady : a_sGrid == "GBEH" ? _bBehy : _bPrilohy;
         // The header UID is turned into a column name. Unknown columns are ignored, so a click
         // outside a real column does nothing.
         string sStlpec = b.m_MenoStlpca((a_sColUid ?? "").Trim());
         if (sStlpec.Length == 0 || !b.m_MaStlpec(sStlpec)) return;

         if (a_sGrid == "GDOK")
         {
            // For example, a first click on "Dátum" sorts ascending, a second click descending,
            // and a click on another column starts ascending again.
            _bZorDok = sStlpec == _sZorDok ? !_bZorDok : false;
            _sZorDok = sStlpec;
            m_ZoradDoklady();
            return;
         }
         if (a_sGrid == "GBEH")
         {
            _bZorBeh = sStlpec == _sZorBeh ? !_bZorBeh : false;
            _sZorBeh = sStlpec;
         }
         else
         {
            _bZorPri = sStlpec == _sZorPri ? !_bZorPri : false;
            _sZorPri = sStlpec;
         }
         // The runs and attachments are sorted by reloading them for the selected document with
         // the new sort settings.
         m_VyberDokladu(-1);
      }

      /// <summary>
      /// Re-sorts the upper grid by querying it again and keeps the selected message selected,
      /// matched by its Code.
      /// </summary>
      private void m_ZoradDoklady()
      {
         _form.Freeze(true);
         try
         {
            int iVybrany = _bDoklady.m_VybranyRiadok();
            // The selection is remembered by Code, because row numbers change with the new order.
            string sCode = iVybrany < 0 ? "" : _bDoklady.m_Hodnota(iVybrany, "Code");

            string sChyba = _bDoklady.m_Napln(m_Zadanie().m_SqlDoklady());
            // If sorting by the chosen column fails, the sort is cleared and the default order is
            // queried once more; a second failure ends the method.
            if (sChyba.Length > 0)
            {
               m_Stav("zoradiť podľa „" + _sZorDok + "“ sa nedalo - " + sChyba + "; použilo sa predvolené poradie", true);
               _sZorDok = "";
               _bZorDok = false;
               sChyba = _bDoklady.m_Napln(m_Zadanie().m_SqlDoklady());
               if (sChyba.Length > 0) { m_Stav("prehľad zlyhal - " + sChyba, true); return; }
            }

            // The search restarts from the top, because the row order has changed.
            _iHladajOd = 0;
            m_Caption("LVYS", "dokladov: " + _bDoklady.p_PocetRiadkov.ToString());
            _bDoklady.m_ZafarbiPismo("Posledný stav", m_FarbyStavov());
            _bDoklady.m_Odkaz("Partner", "2");
            _bDoklady.m_Odkaz(c_sStlpecDoklad, "13");
            _sUidDoklad = _bDoklady.m_UidStlpca(c_sStlpecDoklad);

            // If the former message is no longer in the list, the first row is selected; an empty
            // list clears the details.
            int iRiadok = m_RiadokPodlaCode(sCode);
            if (iRiadok < 0 || !_bDoklady.m_VyberRiadok(iRiadok))
            {
               if (_bDoklady.p_PocetRiadkov > 0 && _bDoklady.m_VyberRiadok(0)) m_VyberDokladu(-1);
               else m_Detail(new List<PrehladKluc>());
            }
            m_Stav("dokladov " + _bDoklady.p_PocetRiadkov.ToString() + "   |   zoradené podľa „" + _sZorDok + "“ "
                 + (_bZorDok ? "zostupne" : "vzostupne"), false);
         }
         catch (Exception e)
         {
            m_Stav("zoradenie spadlo - " + e.Message, true);
         }
         finally
         {
            _form.Freeze(false);
         }
      }

      /// <summary>
      /// Linear search with an exact ordinal match against the trimmed argument; it returns -1 for
      /// an empty Code or when no row matches.
      /// </summary>
      private int m_RiadokPodlaCode(string a_sCode)
      {
         string sCode = (a_sCode ?? "").Trim();
         if (sCode.Length == 0) return -1;
         for (int i = 0; i < _bDoklady.p_PocetRiadkov; i++)
         {
            if (string.Equals(_bDoklady.m_Hodnota(i, "Code"), sCode, StringComparison.Ordinal)) return i;
         }
         return -1;
      }

      /// <summary>
      /// Maps each status code to a color value passed as it is to m_ZafarbiPismo. It returns a new
      /// dictionary on each call.
      /// </summary>
      private static IDictionary<string, int> m_FarbyStavov()
      {
         return new Dictionary<string, int>(StringComparer.Ordinal)
         {
            { "S", 32768 }, { "E", 192 }, { "V", 12582912 }, { "N", 24752 }, { "H", 7237230 },
            { "C", 30940 }, { "M", 10485890 }, { "D", 23040 }, { "P", 15894768 }
         };
      }

      private PrehladSprav m_Zadanie()
      {
         int i;
         // Snapshot of the controls, built fresh for every query so the SQL always reflects the
         // screen. The dates fall back to p_Od and p_Do when the data source cannot be read, and a
         // non-numeric ECIS becomes 0 (all documents).
         return new PrehladSprav(_kontext.m_SqlSource(), _kontext.p_CompanyDb, _kontext.p_Platform)
         {
            p_Od = m_DatumZ("UOD", p_Od),
            p_Do = m_DatumZ("UDO", p_Do),
            p_PodlaDokladu = m_HodnotaCombo("CPODLA") == "D",
            p_Smer = m_HodnotaCombo("CSMER"),
            p_ObjTyp = m_HodnotaCombo("CTYP"),
            p_Stav = m_HodnotaCombo("CSTAV"),
            p_Partner = m_Hodnota("EOP"),
            p_DocNum = int.TryParse(m_Hodnota("ECIS"), out i) ? i : 0,
            p_ZoradenieDoklady = _sZorDok,
            p_ZoradenieDokladyZostupne = _bZorDok,
            p_ZoradenieBehy = _sZorBeh,
            p_ZoradenieBehyZostupne = _bZorBeh,
            p_ZoradeniePrilohy = _sZorPri,
            p_ZoradeniePrilohyZostupne = _bZorPri
         };
      }

      //========================================================================================
      // udalosti
      //========================================================================================

      public bool m_Udalost(ref ItemEvent a_ev)
      {
         // The return value is the BubbleEvent for SAP: true lets default processing continue,
         // false stops it. Events from other forms pass untouched.
         if (a_ev.FormTypeEx != c_sTyp) return true;

         // A link in the document-number column is handled before the action and cancelled, so the
         // document opens through m_OtvorDoklad, which takes the object type from the hidden
         // ObjTyp column.
         if (a_ev.BeforeAction && a_ev.EventType == BoEventTypes.et_MATRIX_LINK_PRESSED && a_ev.ItemUID == "GDOK"
             && _sUidDoklad.Length > 0 && a_ev.ColUID == _sUidDoklad)
         {
            m_OtvorDoklad(_bDoklady.m_RiadokDat(a_ev.Row));
            return false;
         }
         // Everything below reacts only after SAP has processed the event.
         if (a_ev.BeforeAction) return true;

         // Both close and unload call m_Odpoj, which tolerates being called twice.
         if (a_ev.EventType == BoEventTypes.et_FORM_UNLOAD || a_ev.EventType == BoEventTypes.et_FORM_CLOSE)
         {
            m_Odpoj();
            return true;
         }
         if (a_ev.EventType == BoEventTypes.et_FORM_RESIZE)
         {
            m_Rozlozenie();
            return true;
         }

         if (a_ev.EventType == BoEventTypes.et_ITEM_PRESSED)
         {
            switch (a_ev.ItemUID)
            {
               case "BAKT": m_Aktualizuj(); return false;
               case "BHLA": m_Hladaj(); return false;
               case "BUKON": m_UkonciOkno(); return false;
               case "BPOS": m_PrijemPosty(); return false;
               case "BFIL": m_PrevezmiZDisku(); return false;
            }
            // A negative row on a grid means the header was clicked, which sorts by that column.
            if (a_ev.Row < 0 && (a_ev.ItemUID == "GDOK" || a_ev.ItemUID == "GBEH" || a_ev.ItemUID == "GPRI"))
            {
               m_Zorad(a_ev.ItemUID, a_ev.ColUID);
               return false;
            }
            // Returns true so SAP still handles the row click itself, after the detail grids are
            // loaded for the clicked row.
            if (a_ev.ItemUID == "GDOK" && a_ev.Row >= 0)
            {
               _bDoklady.m_VyberRiadok(a_ev.Row);
               m_VyberDokladu(_bDoklady.m_RiadokDat(a_ev.Row));
               return true;
            }
         }

         // On a received message, the Partner column looks up the supplier and the document-type
         // column chooses the target document; every other cell shows the newest XML.
         if (a_ev.EventType == BoEventTypes.et_DOUBLE_CLICK && a_ev.ItemUID == "GDOK")
         {
            if (m_JePrijata(a_ev.Row))
            {
               if (m_JeStlpec(a_ev.ColUID, "Partner")) { m_DohladajDodavatela(a_ev.Row); return false; }
               if (m_JeStlpec(a_ev.ColUID, "Typ dokladu")) { m_ZmenTypDokladu(a_ev.Row); return false; }
            }
            m_NahladPoslednej(a_ev.Row);
            return false;
         }

         // CSTAV filters only the runs grid, so only the details are reloaded; every other combo
         // refreshes the whole overview.
         if (a_ev.EventType == BoEventTypes.et_COMBO_SELECT)
         {
            if (a_ev.ItemUID == "CSTAV") { m_VyberDokladu(-1); return false; }
            m_Aktualizuj();
            return false;
         }

         // Columns starting with "Vygen." mean generated XML and "Uprav." mean edited XML; the
         // suffix "disk" means the copy on disk, otherwise the database.
         if (a_ev.EventType == BoEventTypes.et_DOUBLE_CLICK && a_ev.ItemUID == "GBEH")
         {
            string sStlpec = _bBehy.m_MenoStlpca(a_ev.ColUID);
            int iRiadok = _bBehy.m_RiadokDat(a_ev.Row);
            // Falls back to the selected run when the clicked row is not a data row.
            if (iRiadok < 0) iRiadok = _bBehy.m_VybranyRiadok();
            _bBehy.m_VyberRiadok(a_ev.Row);

            if (sStlpec.StartsWith("Vygen.", StringComparison.Ordinal) || sStlpec.StartsWith("Uprav.", StringComparison.Ordinal))
            {
               bool bVstup = sStlpec.StartsWith("Vygen.", StringComparison.Ordinal);
               bool bZDisku = sStlpec.EndsWith("disk", StringComparison.OrdinalIgnoreCase);
               // Only a ticked cell offers anything to open.
               if (!m_JeCheckDat(iRiadok, sStlpec))
               {
                  m_Stav("v poli „" + sStlpec + "“ nie je check - nie je čo otvárať", true);
                  return false;
               }

               List<string[]> lstVolby = new List<string[]>();
               lstVolby.Add(new string[] { "N", "Náhľad (HTML) – náhľad dokladu" });
               lstVolby.Add(new string[] { "X", "XML tak, ako je – surové XML" });
               lstVolby.Add(new string[] { "L", "Logy k tejto správe" });
               // The folder option appears only when the message file exists in one of the
               // directories m_NaDisku searches.
               string sSubor = m_NaDisku(m_MenoSpravy(), bVstup);
               if (sSubor.Length > 0)
               {
                  string sAdresar = "";
                  try { sAdresar = Path.GetFileName(Path.GetDirectoryName(sSubor)); }
                  catch { }
                  lstVolby.Add(new string[] { "A", "Otvoriť adresár na disku" + (string.IsNullOrEmpty(sAdresar) ? "" : " – " + sAdresar) });
               }

               // "N" is preselected; an empty answer from a cancelled dialog matches no option and
               // does nothing.
               string sVolba = FormVyber.m_Spytaj("eFAKTURA – " + (m_JePrijem(iRiadok) ? "prijaté" : bVstup ? "vygenerované" : "upravené")
                    + " XML " + (bZDisku ? "z disku" : "z databázy"), "Zobraziť ako", lstVolby, "N");
               if (sVolba == "N") m_Nahlad(bVstup, false, bZDisku, iRiadok);
               else if (sVolba == "X") m_Nahlad(bVstup, true, bZDisku, iRiadok);
               else if (sVolba == "A") m_OtvorAdresar(sSubor);
               else if (sVolba == "L") m_Logy(iRiadok);
            }
            else
            {
               // Any other column opens the logs for the clicked run.
               m_Logy(iRiadok);
            }
            return false;
         }

         // After SAP sorts a grid itself, the status colors are applied again to the new row
         // order.
         if (a_ev.EventType == BoEventTypes.et_GRID_SORT)
         {
            if (a_ev.ItemUID == "GDOK") _bDoklady.m_ZafarbiPismo("Posledný stav", m_FarbyStavov());
            else if (a_ev.ItemUID == "GBEH") _bBehy.m_ZafarbiPismo("StavKod", m_FarbyStavov());
            return true;
         }

         if (a_ev.EventType == BoEventTypes.et_DOUBLE_CLICK && a_ev.ItemUID == "GPRI")
         {
            m_OtvorPrilohu(_bPrilohy.m_RiadokDat(a_ev.Row));
            return false;
         }

         // Choose-from-list events go to m_UdalostCfl; everything else continues normally.
         return a_ev.EventType != BoEventTypes.et_CHOOSE_FROM_LIST || m_UdalostCfl(ref a_ev);
      }

      /// <summary>Výber partnera z dialógu SAP zapíše jeho kód do filtra.</summary>
      public bool m_UdalostCfl(ref ItemEvent a_ev)
      {
         if (a_ev.FormTypeEx != c_sTyp) return true;
         // Public, so a host that routes events itself can call it directly.
         if (a_ev.BeforeAction) return true;
         if (a_ev.EventType != BoEventTypes.et_CHOOSE_FROM_LIST) return true;
         try
         {
            IChooseFromListEvent cfl = (IChooseFromListEvent)a_ev;
            if (cfl.BeforeAction) return true;
            if (cfl.SelectedObjects == null) return true;
            // Takes the CardCode of the first selected partner; a cancelled dialog has no
            // SelectedObjects and changes nothing.
            string sKod = Convert.ToString(cfl.SelectedObjects.GetValue("CardCode", 0)).Trim();
            // Nothing is refreshed here; the partner takes effect on the next m_Aktualizuj.
            _form.DataSources.UserDataSources.Item("UOP").ValueEx = sKod;
         }
         catch { }
         return true;
      }

      /// <summary>Pravé tlačidlo: nad hornou mriežkou ponuka importu prijatej správy, nad
      /// mriežkou behov náhľady a logy.</summary>
      public void m_UdalostPraveTlacidlo(ref ContextMenuInfo a_info, out bool a_bPokracovat)
      {
         a_bPokracovat = true;
         try
         {
            if (_form == null) return;
            if (a_info.FormUID != _form.UniqueID) return;
            // Entries are added in the before-action pass and removed in the after-action pass, so
            // they never stay around after a right-click.
            if (!a_info.BeforeAction)
            {
               m_UpracMenu();
               return;
            }

            if (a_info.ItemUID == "GDOK")
            {
               // The clicked row is made the selected one when it is a data row; otherwise the
               // existing selection is used.
               int iRiadok = -1;
               if (a_info.Row >= 0) iRiadok = _bDoklady.m_RiadokDat(a_info.Row);
               if (iRiadok >= 0) _bDoklady.m_VyberRiadok(a_info.Row);
               if (iRiadok < 0) iRiadok = _bDoklady.m_VybranyRiadok();
               if (iRiadok < 0)
               {
                  m_Stav("import: nevybraný riadok (Row " + a_info.Row.ToString() + ")", true);
                  return;
               }
               // Rows with a posted document get no import menu; only messages without a document
               // or with a draft get one.
               if (!m_JePrijataDat(iRiadok)) return;
               if (!p_SmieI)
               {
                  m_Stav("nemáte oprávnenie na prijaté správy", false);
                  return;
               }

               m_UpracMenu();
               _sMenuChyba = "";
               // The document-creation entries need both import enabled (p_ImpDoklad not "N") and
               // the license check; positions 1 to 12 keep the order stable.
               bool bImport = m_NastavenieImportu().p_ImpDoklad != "N";
               string sPreco;
               bool bSmieDoSap = _kontext.m_Licencie().m_SmieDoSap(out sPreco);
               if (bImport && bSmieDoSap)
               {
                  m_PridajMenu(c_sMenuIDOK, "Vytvoriť predbežne zadaný doklad", 1);
                  m_PridajMenu(c_sMenuIPRI, "Vytvoriť predbežne zadanú príjemku", 2);
                  m_PridajMenu(c_sMenuIDOB, "Vytvoriť predbežne zadaný dobropis", 3);
                  m_PridajMenu(c_sMenuIREZ, "Vytvoriť rezervujúcu faktúru", 4);
                  m_PridajMenu(c_sMenuISFA, "Vytvoriť odberateľskú faktúru (samofakturácia)", 5);
                  m_PridajMenu(c_sMenuISDO, "Vytvoriť odberateľský dobropis (samodobropis)", 6);
                  m_PridajMenu(c_sMenuIDPR, "Vytvoriť doklad s väzbou na príjemku", 7);
                  m_PridajMenu(c_sMenuIPFA, "Vytvoriť príjemku a faktúru", 8);
               }
               // Prefilling a document form needs the license, while looking up documents is
               // always offered.
               if (bSmieDoSap) m_PridajMenu(c_sMenuIFRM, "Otvoriť formulár a predvyplniť", 9);
               if (bSmieDoSap && m_NastavenieImportu().p_ImpRiadky != "N") m_PridajMenu(c_sMenuIROZ, "Riadky správy…", 10);
               m_PridajMenu(c_sMenuIDOH, "Dohľadať doklady k prijatým", 11);
               m_PridajCiaru(c_sMenuICIA, 12);
               // On success, an empty text is passed, which m_Stav ignores, so the status bar
               // keeps its last message.
               m_Stav(_sMenuChyba.Length > 0 ? "import: menu sa nepodarilo pridať - " + _sMenuChyba : "", _sMenuChyba.Length > 0);
               return;
            }

            // The runs menu needs either a selected run or a clicked row.
            if (a_info.ItemUID != "GBEH") return;
            if (_bBehy.m_VybranyRiadok() < 0 && a_info.Row < 0) return;
            if (a_info.Row >= 0 && _bBehy.m_RiadokDat(a_info.Row) >= 0) _bBehy.m_VyberRiadok(a_info.Row);
            // A message the user may not see gets no menu at all.
            if (!m_SmieVybranyDoklad())
            {
               m_Stav("nemáte oprávnenie na túto správu", false);
               return;
            }

            m_UpracMenu();
            m_PridajMenu(c_sMenuNVI, "Náhľad vygenerovaného dokladu");
            m_PridajMenu(c_sMenuNVO, "Náhľad upraveného dokladu");
            m_PridajMenu(c_sMenuXVI, "XML vygenerované");
            m_PridajMenu(c_sMenuXVO, "XML upravené");
            m_PridajMenu(c_sMenuLOG, "Logy k tejto správe");
         }
         catch { }
      }

      /// <summary>
      /// Runs after the action only. Any CALLAZA_P_ entry first checks the permission for the
      /// selected message, so entries left over from another row cannot get round that check.
      /// </summary>
      public void m_UdalostMenu(ref MenuEvent a_ev, out bool a_bPokracovat)
      {
         a_bPokracovat = true;
         try
         {
            if (a_ev.BeforeAction) return;
            if (a_ev.MenuUID != null && a_ev.MenuUID.StartsWith("CALLAZA_P_", StringComparison.Ordinal) && !m_SmieVybranyDoklad())
            {
               m_Stav("nemáte oprávnenie na túto správu", false);
               a_bPokracovat = false;
               return;
            }

            // Each import entry passes the object type from the combo in m_Filtre: 20 príjemka, 19
            // dobropis, 13 faktúra and 14 dobropis for self-billing; an empty type is passed on as
            // it is.
            switch (a_ev.MenuUID)
            {
               case c_sMenuNVI: m_Nahlad(true, false); break;
               case c_sMenuNVO: m_Nahlad(false, false); break;
               case c_sMenuXVI: m_Nahlad(true, true); break;
               case c_sMenuXVO: m_Nahlad(false, true); break;
               case c_sMenuLOG: m_Logy(); break;
               case c_sMenuIDOK: m_ZalozNavrh(""); break;
               case c_sMenuIPRI: m_ZalozNavrh("20"); break;
               case c_sMenuIDOB: m_ZalozNavrh("19"); break;
               case c_sMenuISFA: m_ZalozNavrh("13"); break;
               case c_sMenuISDO: m_ZalozNavrh("14"); break;
               case c_sMenuIREZ: m_ZalozRezervujucu(); break;
               case c_sMenuIFRM: m_VytvorDoklad(""); break;
               case c_sMenuIDPR: m_ZalozFakturuNaPrijemku(); break;
               case c_sMenuIPFA: m_DalsiKrokPrijemky(); break;
               case c_sMenuIROZ: m_RozoberRiadky(); break;
               case c_sMenuIDOH: m_DohladajDoklady(); break;
               default: return;
            }
            // Handled entries stop SAP's default processing; unknown menus return earlier and keep
            // a_bPokracovat true.
            a_bPokracovat = false;
         }
         catch { }
      }

      /// <summary>
      /// -1 means no position, so the entry is appended.
      /// </summary>
      private void m_PridajMenu(string a_sUid, string a_sText) { m_PridajMenu(a_sUid, a_sText, -1); }

      /// <summary>Pod zákaznícke menu, ak ho niet, na najvyššiu úroveň.</summary>
      private void m_DoMenu(MenuCreationParams a_p)
      {
         // If the parent menu is missing or refuses the entry, the entry is added at the top level
         // instead.
         try { _app.Menus.Item(c_sMenuOtec).SubMenus.AddEx(a_p); }
         catch { _app.Menus.AddEx(a_p); }
      }

      /// <summary>Položka na zadanú pozíciu; ak to nejde, skúsi sa ešte raz bez pozície
      /// a chyba sa zapamätá.</summary>
      private void m_PridajMenu(string a_sUid, string a_sText, int a_iPozicia)
      {
         if (m_PridajMenuRaz(a_sUid, a_sText, a_iPozicia, false)) return;
         // The first attempt is silent; only the retry without a position records its error.
         m_PridajMenuRaz(a_sUid, a_sText, -1, true);
      }

      /// <summary>
      /// Returns whether the entry was added; with a_bHlasit, only the first error of a menu build
      /// is kept in _sMenuChyba.
      /// </summary>
      private bool m_PridajMenuRaz(string a_sUid, string a_sText, int a_iPozicia, bool a_bHlasit)
      {
         try
         {
            MenuCreationParams p = (MenuCreationParams)_app.CreateObject(BoCreatableObjectType.cot_MenuCreationParams);
            p.Type = SAPbouiCOM.BoMenuType.mt_STRING;
            p.UniqueID = a_sUid;
            p.String = a_sText;
            p.Enabled = true;
            p.Position = a_iPozicia;
            m_DoMenu(p);
            return true;
         }
         catch (Exception e)
         {
            // Keeping only the first error stops later failures from hiding the cause.
            if (a_bHlasit && _sMenuChyba.Length == 0) _sMenuChyba = a_sUid + ": " + e.Message;
            return false;
         }
      }

      /// <summary>Oddeľovač položiek v zákazníckom menu.</summary>
      private void m_PridajCiaru(string a_sUid, int a_iPozicia)
      {
         try
         {
            MenuCreationParams p = (MenuCreationParams)_app.CreateObject(BoCreatableObjectType.cot_MenuCreationParams);
            // A separator is not retried; only its first error is recorded, unless another error
            // was recorded first.
            p.Type = SAPbouiCOM.BoMenuType.mt_SEPERATOR;
            p.UniqueID = a_sUid;
            p.Enabled = true;
            p.Position = a_iPozicia;
            m_DoMenu(p);
         }
         catch (Exception e)
         {
            if (_sMenuChyba.Length == 0) _sMenuChyba = "čiara: " + e.Message;
         }
      }

      //========================================================================================
      // import prijatej správy
      //========================================================================================

      /// <summary>Otvorí formulár dokladu a predvyplní ho zo správy.</summary>
      private void m_VytvorDoklad(string a_sTypKluc)
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            // Reading Code requires that column to exist; without it the message cannot be
            // imported.
            string sCode = _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            if (sCode.Length == 0) { m_Stav("správa nemá Code - doklad sa z nej otvoriť nedá", true); return; }

            string sTyp = (a_sTypKluc ?? "").Trim();
            // With no explicit type, it is derived from ObjTyp: for example, "18" gives "FAK",
            // while "13" gives "" and the user is asked to choose a type.
            if (sTyp.Length == 0)
            {
               string sObjType = m_Text(_bDoklady.m_Hodnota(i, "ObjTyp"));
               sTyp = m_TypDokladu(sObjType);
               if (sTyp.Length == 0)
               {
                  m_Stav("typ dokladu '" + sObjType + "' sa na formulár nedá priradiť - vyber ho dvojklikom na stĺpec Typ dokladu", true);
                  return;
               }
            }

            bool bOtvoreny;
            // The status is shown with bOtvoreny as its flag.
            string sOdpoved = new ImportDoDokladu(_app, _kontext).m_Spusti(sCode, sTyp, out bOtvoreny);
            m_Stav(sOdpoved, bOtvoreny);
         }
         catch (Exception e) { m_Stav("otvorenie dokladu zlyhalo - " + e.Message, true); }
      }

      /// <summary>Založí predbežne zadaný doklad zo správy; ak už správa doklad má, nový sa
      /// nezakladá.</summary>
      private void m_ZalozNavrh(string a_sObjTyp)
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            string sCode = _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            if (sCode.Length == 0) { m_Stav("správa nemá Code - doklad sa z nej založiť nedá", true); return; }

            // A DocEntry above 0 means the message already has a document: a draft (ObjTyp 112) is
            // opened instead, and anything else is refused.
            int iDoc = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"));
            if (iDoc > 0)
            {
               if (m_JeNavrhDat(i)) { m_OtvorDoklad(i); m_Stav("správa už má predbežne zadaný doklad " + iDoc + " - otváram ho", false); return; }
               m_Stav("správa už má doklad (DocEntry " + iDoc + ") - nový sa nezakladá", true);
               return;
            }

            m_Stav("zakladám predbežne zadaný doklad…", false);
            // ZakladacNavrhu creates the draft; its log is written according to p_ImpLogNavrhy
            // before the result is checked.
            VysledokNavrhu v = new ZakladacNavrhu(_kontext).m_Zaloz(sCode, a_sObjTyp);
            m_LogImportu("NAVRH", v.p_Log, !v.p_OK, m_NastavenieImportu().p_ImpLogNavrhy);
            if (!v.p_OK) { m_Stav(v.p_Chyba, true); return; }

            string sPoznamky = "";
            // Notes are joined with "; ", so ["a", "b"] becomes "a; b"; any note makes the final
            // status an error-style message.
            foreach (string s in v.p_Poznamky) sPoznamky += (sPoznamky.Length > 0 ? "; " : "") + s;

            // The refresh selects the first row, so the new message is found again by Code,
            // selected and its document opened.
            m_Aktualizuj();
            int iM = m_RiadokPodlaCode(sCode);
            if (iM >= 0) { _bDoklady.m_VyberRiadok(iM); m_VyberDokladu(-1); m_OtvorDoklad(iM); }
            m_Stav("predbežne zadaný doklad " + v.p_DocEntry
                 + (v.p_Priloh > 0 ? " (prílohy " + v.p_Priloh + ")" : "")
                 + (sPoznamky.Length > 0 ? "   —  " + sPoznamky : ""), sPoznamky.Length > 0);
         }
         catch (Exception e) { m_Stav("založenie dokladu zlyhalo - " + e.Message, true); }
      }

      /// <summary>Faktúra s väzbou na ostrú príjemku, ktorú správa už má.</summary>
      private void m_ZalozFakturuNaPrijemku()
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            string sCode = _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            if (sCode.Length == 0) { m_Stav("správa nemá Code - doklad sa z nej založiť nedá", true); return; }

            string sObjTyp = m_Text(_bDoklady.m_Hodnota(i, "ObjTyp"));
            int iDoc = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"));
            // Requires a posted príjemka: ObjTyp "20" with a DocEntry. A draft (112) or a missing
            // document is refused.
            if (sObjTyp != "20" || iDoc <= 0)
            {
               m_Stav("správa nestojí na ostrej príjemke - najprv vytvor predbežne zadanú príjemku a pridaj ju", true);
               return;
            }

            m_Stav("zakladám faktúru s väzbou na príjemku…", false);
            // Creates type 18 with the príjemka's DocEntry as the base document.
            VysledokNavrhu v = new ZakladacNavrhu(_kontext).m_Zaloz(sCode, "18", iDoc);
            m_LogImportu("NAVRH", v.p_Log, !v.p_OK, m_NastavenieImportu().p_ImpLogNavrhy);
            if (!v.p_OK) { m_Stav(v.p_Chyba, true); return; }

            string sPoznamky = "";
            foreach (string s in v.p_Poznamky) sPoznamky += (sPoznamky.Length > 0 ? "; " : "") + s;

            m_Aktualizuj();
            int iM = m_RiadokPodlaCode(sCode);
            if (iM >= 0) { _bDoklady.m_VyberRiadok(iM); m_VyberDokladu(-1); m_OtvorDoklad(iM); }
            m_Stav("faktúra " + v.p_DocEntry + " s väzbou na príjemku " + iDoc
                 + (sPoznamky.Length > 0 ? "   —  " + sPoznamky : ""), sPoznamky.Length > 0);
         }
         catch (Exception e) { m_Stav("založenie faktúry zlyhalo - " + e.Message, true); }
      }

      /// <summary>Jeden krok k faktúre podľa toho, kde je doklad: bez dokladu sa založí
      /// príjemka, na ostrej príjemke faktúra, predbežne zadaný doklad treba najprv pridať.</summary>
      private void m_DalsiKrokPrijemky()
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            string sObjTyp = m_Text(_bDoklady.m_Hodnota(i, "ObjTyp"));
            int iDoc = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"));

            // Decides by the current state: no document creates a príjemka draft, a posted
            // príjemka gets an invoice, a draft (112) must be added in SAP first, and any other
            // document ends the flow.
            if (iDoc <= 0) { m_ZalozNavrh("20"); m_Stav("príjemka je založená - doplň ju, pridaj a potom znovu pravým tlačidlom „Vytvoriť príjemku a faktúru“", false); return; }
            if (sObjTyp == "20") { m_ZalozFakturuNaPrijemku(); return; }
            if (sObjTyp == "112") { m_Stav("správa má predbežne zadaný doklad " + iDoc + " - najprv ho pridaj v SAP, potom sa dá naviazať faktúra", true); return; }
            m_Stav("správa už má doklad typu " + sObjTyp + " (DocEntry " + iDoc + ") - nič sa nezakladá", true);
         }
         catch (Exception e) { m_Stav("krok zlyhal - " + e.Message, true); }
      }

      /// <summary>Označí správu ako rezervujúcu faktúru a založí z nej predbežne zadanú faktúru.</summary>
      private void m_ZalozRezervujucu()
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            string sCode = _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            if (sCode.Length == 0) { m_Stav("správa nemá Code - doklad sa z nej založiť nedá", true); return; }

            // The message is flagged first, so when the flag cannot be written no document is
            // created.
            string sChyba = new XmlIoRepository(_kontext.p_Connection, _kontext.m_SqlSource(),
                 _kontext.p_Platform, _kontext.p_CompanyDb).m_SetRezervujuca(sCode, true);
            if (!string.IsNullOrEmpty(sChyba)) { m_Stav("rezervujúcu faktúru sa nepodarilo označiť - " + sChyba + "   (chýba pole @CALLAZA_FXMLIO.U_CALLAZA_IREZ?)", true); return; }

            // The reserving invoice is then created as an ordinary type 18 draft.
            m_ZalozNavrh("18");
         }
         catch (Exception e) { m_Stav("rezervujúca faktúra zlyhala - " + e.Message, true); }
      }

      /// <summary>Nastavenie importu (@CALLAZA_FPREV); keď sa nedá načítať, predvolené.</summary>
      private Nastavenia m_NastavenieImportu()
      {
         // Loaded once per form; a failure is not retried, and the same object is returned on
         // every later call.
         if (_nasImport != null) return _nasImport;
         try { _nasImport = _kontext.m_Nastavenia(); }
         catch { _nasImport = null; }
         // A null result or an exception falls back to a default Nastavenia.
         if (_nasImport == null) _nasImport = new Nastavenia();
         return _nasImport;
      }

      /// <summary>Log importu: N = nie, E = len chyby (predvolené), A = vždy.</summary>
      private void m_LogImportu(string a_sNazov, string a_sText, bool a_bChyba, string a_sRezim)
      {
         try
         {
            // The mode defaults to "E" and is case-insensitive, so "a" means always.
            string sRezim = (a_sRezim ?? "E").Trim().ToUpperInvariant();
            if (sRezim == "N") return;
            if (sRezim != "A" && !a_bChyba) return; // E: len chyby
            // An empty text writes nothing, even in mode "A".
            if (string.IsNullOrEmpty(a_sText)) return;

            Efaktura v = new Efaktura(_kontext);
            // The same user list is used for both logs and mail import in this form.
            v.p_UzivateliaLogu = i_aiVidiaLog;
            string sChyba = v.m_ZapisLogImportu(a_sNazov, a_sText);
            // A non-empty result is an error text, which is passed to m_ZobrazLogSubor.
            if (sChyba.Length > 0) v.m_ZobrazLogSubor(sChyba);
         }
         catch { } // log je doplnok - nesmie zabrániť importu
      }

      /// <summary>
      /// Maps an SAP object type to the key that ImportDoDokladu expects; unmapped types give "",
      /// which callers treat as impossible to assign.
      /// </summary>
      private static string m_TypDokladu(string a_sObjType)
      {
         switch ((a_sObjType ?? "").Trim())
         {
            case "18": return "FAK";
            case "19": return "DOB";
            case "20": return "PRI";
            case "21": return "VRP";
            case "22": return "OBJ";
            default: return "";
         }
      }

      /// <summary>
      /// Opens the message lines in FormRiadky; the context stays owned by its creator, and the
      /// DocEntry is 0 when the message has no document.
      /// </summary>
      private void m_RozoberRiadky()
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber správu v hornej mriežke", true); return; }
            string sCode = _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            if (sCode.Length == 0) { m_Stav("riadok nemá Code správy - otvoriť sa nedá", true); return; }

            string sPartner = m_Text(_bDoklady.m_Hodnota(i, "Názov partnera"));
            // FormRiadky gets the message Code and the partner name from the upper grid.
            new FormRiadky(_app, _kontext, sCode, sPartner)
            {
               p_VlastnikKontextu = false,
               p_DocEntry = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"))
            }.m_Otvor();
            m_Stav("", false);
         }
         catch (Exception e) { m_Stav("okno riadkov sa otvoriť nepodarilo - " + e.Message, true); }
      }

      private void m_DohladajDoklady()
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            // With no selected row or no Code column, only the "all messages" option is offered.
            string sCode = i >= 0 && _bDoklady.m_MaStlpec("Code") ? m_Text(_bDoklady.m_Hodnota(i, "Code")) : "";
            string sDoklad = i >= 0 ? m_Text(_bDoklady.m_Hodnota(i, c_sStlpecDoklad)) : "";

            List<string[]> lstVolby = new List<string[]>();
            if (sCode.Length > 0)
               lstVolby.Add(new string[] { "JEDNA", "Len táto správa" + (sDoklad.Length > 0 ? " - " + sDoklad : "") + "   (" + sCode + ")" });
            lstVolby.Add(new string[] { "VSETKY", "Všetky prijaté správy bez dokladu" });

            // The single message is preselected when one exists; a cancelled dialog does nothing.
            string sVolba = FormVyber.m_Spytaj("Dohľadať doklady", "Čo sa má dohľadať?", lstVolby, sCode.Length > 0 ? "JEDNA" : "VSETKY");
            if (string.IsNullOrEmpty(sVolba)) { m_Stav("", false); return; }
            if (sVolba == "JEDNA") { m_DohladajJednu(sCode); return; }

            m_Stav("dohľadávam doklady k prijatým správam…", false);
            // Searches all received messages without a document; the full search log is appended
            // to the import log.
            EfakturaVysledok v = new Efaktura(_kontext).m_DohladajDoklady();
            m_Stav(v.p_Sprava, !v.p_OK);
            m_LogImportu("PREVIAZANIE",
                 "eFAKTURA - dohľadanie dokladov k prijatým správam" + Environment.NewLine +
                 "Spustené : " + DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss", CultureInfo.InvariantCulture) + Environment.NewLine +
                 "Rozsah   : všetky prijaté správy bez dokladu" + Environment.NewLine + Environment.NewLine +
                 "Výsledok : " + v.p_Sprava +
                 (string.IsNullOrEmpty(v.p_Log) ? "" : Environment.NewLine + Environment.NewLine + v.p_Log),
                 !v.p_OK, m_NastavenieImportu().p_ImpLogPreviazanie);
            // The grid is refreshed only on success.
            if (v.p_OK) m_Aktualizuj();
         }
         catch (Exception e) { m_Stav("dohľadanie zlyhalo - " + e.Message, true); }
      }

      /// <summary>
      /// Pairs one message. With no candidates, the result of the search is shown as it is;
      /// otherwise the user chooses one candidate.
      /// </summary>
      private void m_DohladajJednu(string a_sCode)
      {
         m_Stav("dohľadávam doklad k správe " + a_sCode + "…", false);
         Efaktura ef = new Efaktura(_kontext);
         IList<string[]> lstKandidati;
         EfakturaVysledok v = ef.m_DohladajDokladJeden(a_sCode, out lstKandidati);
         // A null or empty candidate list means the search finished on its own, with a match or a
         // reason why not.
         if (lstKandidati == null || lstKandidati.Count == 0)
         {
            m_Stav(v.p_Sprava, !v.p_OK);
            if (v.p_OK) m_Aktualizuj();
            return;
         }

         // Each candidate's first element is its key, and the first candidate is preselected.
         string sVolba = FormVyber.m_Spytaj("Ktorý doklad?", v.p_Sprava, lstKandidati, lstKandidati[0][0]);
         if (string.IsNullOrEmpty(sVolba))
         {
            m_Stav("výber zrušený - správa " + a_sCode + " zostáva nespárovaná", false);
            return;
         }
         // The key has the form ObjTyp|DocEntry: for example, "18|345" attaches object type 18
         // with DocEntry 345. A missing or leading '|' is rejected.
         int iOddelovac = sVolba.IndexOf('|');
         if (iOddelovac <= 0)
         {
            m_Stav("vybraná položka nemá tvar ObjTyp|DocEntry", true);
            return;
         }

         // A DocEntry that is not numeric becomes 0 through m_Cislo.
         EfakturaVysledok vPripoj = ef.m_PripojDoklad(a_sCode, sVolba.Substring(0, iOddelovac), m_Cislo(sVolba.Substring(iOddelovac + 1)));
         m_Stav(vPripoj.p_Sprava, !vPripoj.p_OK);
         if (vPripoj.p_OK) m_Aktualizuj();
      }

      /// <summary>
      /// Removes every known context entry that currently exists, each in its own try, so one
      /// failure does not keep the rest.
      /// </summary>
      private void m_UpracMenu()
      {
         foreach (string sUid in i_asMenuUid)
         {
            try
            {
               if (_app.Menus.Exists(sUid)) _app.Menus.RemoveEx(sUid);
            }
            catch { }
         }
      }

      //========================================================================================
      // hľadanie a výber
      //========================================================================================

      private void m_Hladaj()
      {
         string sText = m_Hodnota("EHLA").Trim();
         if (sText.Length == 0) { m_Stav("napíš, čo hľadať", true); return; }

         // A new text restarts the search at the first row.
         if (!string.Equals(sText, _sHladaneNaposledy, StringComparison.Ordinal))
         {
            _sHladaneNaposledy = sText;
            _iHladajOd = 0;
         }

         int iRiadok = _bDoklady.m_Najdi(sText, _iHladajOd);
         bool bOdZaciatku = false;
         // Wraps around: when nothing is found from _iHladajOd onward, the search runs once more
         // from the top.
         if (iRiadok < 0 && _iHladajOd > 0)
         {
            iRiadok = _bDoklady.m_Najdi(sText, 0);
            bOdZaciatku = true;
         }
         if (iRiadok < 0)
         {
            _iHladajOd = 0;
            m_Stav("„" + sText + "“ sa v zozname dokladov nenašlo", true);
            return;
         }

         // For example, a hit on row 5 makes the next search start at row 6.
         _iHladajOd = iRiadok + 1;
         _form.Freeze(true);
         try
         {
            _bDoklady.m_VyberRiadok(iRiadok);
            m_VyberDokladu(-1);
         }
         finally
         {
            _form.Freeze(false);
         }
         // The row number in the message is 1-based.
         m_Stav("„" + sText + "“ - riadok " + (iRiadok + 1).ToString() + (bOdZaciatku ? " (hľadané znova od začiatku)" : ""), false);
      }

      /// <summary>
      /// -1 means the currently selected row. The details are loaded for a single key built from
      /// the row's ObjTyp, DocEntry and Code.
      /// </summary>
      private void m_VyberDokladu(int a_iRiadok)
      {
         int i = a_iRiadok >= 0 ? a_iRiadok : _bDoklady.m_VybranyRiadok();
         if (i < 0) return;

         List<PrehladKluc> lstKluce = new List<PrehladKluc>();
         // A received message without a document gives DocEntry 0 through m_Cislo, so the Code
         // must identify it.
         lstKluce.Add(new PrehladKluc(_bDoklady.m_Hodnota(i, "ObjTyp"), m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry")), _bDoklady.m_Hodnota(i, "Code")));
         _form.Freeze(true);
         try
         {
            m_Detail(lstKluce);
         }
         finally
         {
            _form.Freeze(false);
         }
      }

      /// <summary>
      /// Compares the column header case-insensitively.
      /// </summary>
      private bool m_JeStlpec(string a_sColUid, string a_sNadpis)
      {
         return string.Equals(_bDoklady.m_MenoStlpca(a_sColUid), a_sNadpis, StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Takes a grid row and converts it to a data row first.
      /// </summary>
      private bool m_JePrijata(int a_iRiadokMriezky)
      {
         return m_JePrijataDat(_bDoklady.m_RiadokDat(a_iRiadokMriezky));
      }

      /// <summary>Prijatá správa: bez dokladu alebo len s predbežne zadaným dokladom.</summary>
      private bool m_JePrijataDat(int a_iRiadokDat)
      {
         if (a_iRiadokDat < 0) return false;
         // No document (DocEntry 0 or not a number) means received.
         if (m_Cislo(_bDoklady.m_Hodnota(a_iRiadokDat, "DocEntry")) <= 0) return true;
         return m_JeNavrhDat(a_iRiadokDat);
      }

      /// <summary>
      /// ObjTyp "112" marks a draft document; without the ObjTyp column, no row counts as a draft.
      /// </summary>
      private bool m_JeNavrhDat(int a_iRiadokDat)
      {
         if (a_iRiadokDat < 0) return false;
         if (!_bDoklady.m_MaStlpec("ObjTyp")) return false;
         return m_Text(_bDoklady.m_Hodnota(a_iRiadokDat, "ObjTyp")) == "112";
      }

      //========================================================================================
      // logy
      //========================================================================================

      private void m_Logy() { m_Logy(-1); }

      /// <summary>
      /// -1 takes the selected run; logs are searched by the document's type, DocEntry, number and
      /// the Poštár value.
      /// </summary>
      private void m_Logy(int a_iRiadokBehu)
      {
         try
         {
            int i = _bDoklady.m_VybranyRiadok();
            if (i < 0) { m_Stav("najprv vyber doklad v hornej mriežke", true); return; }

            string sObjTyp = m_Text(_bDoklady.m_Hodnota(i, "ObjTyp"));
            string sDoklad = m_Text(_bDoklady.m_Hodnota(i, c_sStlpecDoklad));
            int iDoc = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"));
            string sPostar = "";
            // A run index passed in from a double-click wins over the current selection.
            int iBeh = a_iRiadokBehu >= 0 ? a_iRiadokBehu : _bBehy.m_VybranyRiadok();
            if (iBeh >= 0) sPostar = m_Text(_bBehy.m_Hodnota(iBeh, "Poštár"));
            // Falls back to the document's Poštár when the run has none.
            if (sPostar.Length == 0) sPostar = m_Text(_bDoklady.m_Hodnota(i, "Poštár"));

            m_Stav("hľadám logy…", false);
            string sTitulok = "Logy k správe " + sObjTyp + "/" + iDoc.ToString() + (sDoklad.Length > 0 ? "  doklad " + sDoklad : "");
            IList<LogyKSprave.SuborLogu> lstSubory = LogyKSprave.m_Subory(_kontext.p_Connection, _kontext.m_SqlSource(),
                 _kontext.p_Platform, _kontext.p_CompanyDb, _kontext.p_CommonDbZakaznika, sObjTyp, iDoc, sDoklad, sPostar);

            List<string[]> lstVolby = new List<string[]>();
            lstVolby.Add(new string[] { "*", "všetko dokopy (súhrn zo všetkých zdrojov)" });
            foreach (LogyKSprave.SuborLogu s in lstSubory) lstVolby.Add(new string[] { s.p_Cesta, s.m_Popis() });

            // With no files found, the combined view "*" is shown without asking.
            string sVolba = lstSubory.Count == 0 ? "*"
                 : FormVyber.m_Spytaj(sTitulok, "Nájdených súborov: " + lstSubory.Count.ToString() + ".  Ktorý otvoriť?", lstVolby, "*");
            if (string.IsNullOrEmpty(sVolba)) { m_Stav("", false); return; }

            m_Stav("čítam…", false);
            string sObsah;
            // "*" merges all sources; any other choice is the path of one log file.
            if (sVolba == "*")
               sObsah = LogyKSprave.m_Zober(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_Platform,
                    _kontext.p_CompanyDb, _kontext.p_CommonDbZakaznika, sObjTyp, iDoc, sDoklad, sPostar);
            else
               sObsah = LogyKSprave.m_Obsah(sVolba);
            FormXmlText.m_Zobraz(sObsah, sTitulok, true);
            m_Stav("", false);
         }
         catch (Exception e) { m_Stav("logy sa nepodarilo zobraziť: " + e.Message, true); }
      }

      /// <summary>
      /// Null gives ""; other values are converted to text and trimmed.
      /// </summary>
      private static string m_Text(object a_o)
      {
         return a_o != null ? a_o.ToString().Trim() : "";
      }

      //========================================================================================
      // pošta a disk
      //========================================================================================

      private void m_PrevezmiZDisku()
      {
         try
         {
            // Only the first button, Prevziať, goes on.
            if (_app.MessageBox("Prevziať všetky správy z adresára PEPPOL_INPUT_FILE?" + Environment.NewLine + Environment.NewLine
                 + "Presunú sa do PEPPOL_INPUT a zapíšu do evidencie tak, ako keby prišli od epoštára." + Environment.NewLine
                 + "Čo už v evidencii máme, sa neprevezme a odloží sa do PEPPOL_INPUT_DUPL.", 2, "Prevziať", "Zrušiť", "") != 1) return;
         }
         catch { }

         m_Stav("Preberám správy z disku...", false);
         EfakturaVysledok v;
         try
         {
            v = new Efaktura(_kontext).m_PrevezmiZDisku();
         }
         catch (Exception e)
         {
            m_Stav("Prevzatie z disku zlyhalo - " + e.Message, true);
            return;
         }
         // The refresh comes before the final status, because m_Aktualizuj writes its own document
         // count to the status bar.
         m_Aktualizuj();
         m_Stav(v.p_Sprava + (v.p_OK ? "" : "   " + v.p_Chyba), !v.p_OK);
      }

      private void m_PrijemPosty()
      {
         bool bSmie = true;
         // A permission that cannot be read allows mail reception.
         try { bSmie = _kontext.m_Opravnenia().m_Smie("CALLAZA_EF_PrijemPosty"); }
         catch { }
         if (!bSmie) { m_Stav("Nemáte oprávnenie na príjem pošty.", true); return; }

         m_Stav("Načítavam poštu...", false);
         EfakturaVysledok v;
         try
         {
            // Reception writes its logs for the same users as the import log.
            v = new Efaktura(_kontext) { p_UzivateliaLogu = i_aiVidiaLog }.m_NacitajPostu();
         }
         catch (Exception e)
         {
            m_Stav("Príjem pošty zlyhal - " + e.Message, true);
            return;
         }
         m_Aktualizuj();
         m_Stav(v.p_Sprava + (v.p_OK ? "" : "   " + v.p_Chyba), !v.p_OK);
      }

      //========================================================================================
      // dodávateľ a typ dokladu prijatej správy
      //========================================================================================

      private void m_DohladajDodavatela(int a_iRiadokMriezky)
      {
         // Takes a grid row. A message without Code is ignored.
         int i = _bDoklady.m_RiadokDat(a_iRiadokMriezky);
         if (i < 0) return;
         string sCode = _bDoklady.m_Hodnota(i, "Code");
         if (sCode.Length == 0) return;

         Efaktura ef = new Efaktura(_kontext);
         // The first call with false only searches; the second call below with true writes the
         // chosen partner.
         EfakturaVysledok v = ef.m_DohladajDodavatela(sCode, false);
         if (!v.p_OK) { m_Stav(v.p_Sprava, true); return; }

         int iPocet = v.p_Kandidati == null ? 0 : v.p_Kandidati.Count;
         if (iPocet == 0)
         {
            m_PonukniZalozenieOp(sCode, v.p_Sprava);
            return;
         }

         string sKod;
         // A single candidate is confirmed with a yes/no box; several are offered in a list with
         // the current Partner preselected.
         if (iPocet == 1)
         {
            if (_app.MessageBox(v.p_Sprava + Environment.NewLine + Environment.NewLine + "Zapísať?", 1, "Áno", "Nie", "") != 1) return;
            sKod = v.p_Kandidati[0][0];
         }
         else
         {
            sKod = FormVyber.m_Spytaj("Dodávateľ", "Správu poslal „" + _bDoklady.m_Hodnota(i, "Názov partnera") + "“. Ktorý partner to je?",
                 v.p_Kandidati, _bDoklady.m_Hodnota(i, "Partner"));
            if (string.IsNullOrEmpty(sKod)) return;
         }

         // Writes the chosen code and refreshes, whatever the result.
         EfakturaVysledok vZapis = ef.m_DohladajDodavatela(sCode, true, sKod);
         m_Stav(vZapis.p_Sprava, !vZapis.p_OK);
         m_Aktualizuj();
      }

      /// <summary>Dodávateľ sa nenašiel: ponúkne založenie karty OP z údajov správy, chýbajúci
      /// názov a adresu doplní podľa IČ DPH.</summary>
      private void m_PonukniZalozenieOp(string a_sCode, string a_sPreco)
      {
         try
         {
            string sLicencia;
            // Creating a partner needs the same license check as creating documents.
            if (!_kontext.m_Licencie().m_SmieDoSap(out sLicencia)) { m_Stav(a_sPreco + " – " + sLicencia, true); return; }

            // Null means the message holds no usable supplier data.
            DodavatelZoSpravy d = new Efaktura(_kontext).m_DodavatelZoSpravy(a_sCode);
            if (d == null) { m_Stav(a_sPreco, true); return; }

            string sOtazka = a_sPreco + Environment.NewLine + Environment.NewLine + "Založiť kartu OP z údajov v správe?";
            if (_app.MessageBox(sOtazka, 1, "Áno", "Nie", "") != 1) { m_Stav(a_sPreco, true); return; }

            // The registry is queried only when both the IČO and the name are missing but an IČ
            // DPH exists. Only empty address parts are filled, and only when the result is valid
            // and has a name.
            if (d.p_Ico.Length == 0 && d.p_Nazov.Length == 0 && d.p_IcDph.Length > 0)
            {
               FirmaZViesu f = Vies.m_Zisti(d.p_IcDph);
               if (f.p_Platne && f.p_Nazov.Length > 0)
               {
                  d.p_Nazov = f.p_Nazov;
                  if (d.p_Ulica.Length == 0) d.p_Ulica = f.p_Ulica;
                  if (d.p_Mesto.Length == 0) d.p_Mesto = f.p_Mesto;
                  if (d.p_Psc.Length == 0) d.p_Psc = f.p_Psc;
               }
            }

            // Opens the registers for the IČO and name before the new-partner dialog asks for the
            // data.
            FormNovyPartner.m_OtvorRegistre(d.p_Ico, d.p_Nazov);
            // Null means the user cancelled the dialog.
            DodavatelZoSpravy dNovy = FormNovyPartner.m_Ziadaj(d);
            if (dNovy == null) { m_Stav("zrušené", false); return; }

            bool bChyba;
            string sOdpoved = new ImportDoDokladu(_app, _kontext).m_SpustiKartuOp(dNovy, out bChyba);
            m_Stav(sOdpoved + "   —  po pridaní karty daj dvojklik na partnera znova, dodávateľ sa dohľadá a zapíše", bChyba);
         }
         catch (Exception e) { m_Stav("založenie karty OP zlyhalo - " + e.Message, true); }
      }

      /// <summary>
      /// Takes a grid row and lets the user pick the target object for a received message.
      /// </summary>
      private void m_ZmenTypDokladu(int a_iRiadokMriezky)
      {
         int i = _bDoklady.m_RiadokDat(a_iRiadokMriezky);
         if (i < 0) return;
         string sCode = _bDoklady.m_Hodnota(i, "Code");
         if (sCode.Length == 0) return;

         Efaktura ef = new Efaktura(_kontext);
         // The list comes from settings; an empty list means they were not filled.
         IList<string[]> lstObjekty = ef.m_CieloveObjekty();
         if (lstObjekty.Count == 0)
         {
            m_Stav("ponuka cieľových objektov je prázdna - naplňte @CALLAZA_FPREV, skupina PEPPOL_OBJ (skript FPREV_peppol_typy_v1.sql)", true);
            return;
         }

         // The current ObjTyp is preselected; cancelling changes nothing.
         string sTyp = FormVyber.m_Spytaj("Cieľový doklad", "Do ktorého dokladu sa správa naimportuje?", lstObjekty, _bDoklady.m_Hodnota(i, "ObjTyp"));
         if (string.IsNullOrEmpty(sTyp)) return;

         EfakturaVysledok v = ef.m_NastavTypDokladu(sCode, sTyp);
         m_Stav(v.p_Sprava, !v.p_OK);
         m_Aktualizuj();
      }

      /// <summary>
      /// -1 means the selected row. The object type is taken from the ObjTyp text: for example,
      /// "18" with DocEntry 512 opens form type 18 with the key "512".
      /// </summary>
      private void m_OtvorDoklad(int a_iRiadok)
      {
         int i = a_iRiadok >= 0 ? a_iRiadok : _bDoklady.m_VybranyRiadok();
         if (i < 0) return;

         string sObjTyp = _bDoklady.m_Hodnota(i, "ObjTyp");
         int iDoc = m_Cislo(_bDoklady.m_Hodnota(i, "DocEntry"));
         // Without an object type and a positive DocEntry there is nothing to open.
         if (sObjTyp.Length == 0 || iDoc <= 0)
         {
            m_Stav("prijatá správa nemá náš doklad, nie je kam skočiť", true);
            return;
         }
         try
         {
            // The numeric ObjTyp is cast straight to BoFormObjectEnum.
            _app.OpenForm((BoFormObjectEnum)m_Cislo(sObjTyp), "", iDoc.ToString(CultureInfo.InvariantCulture));
         }
         catch (Exception e) { m_Stav("doklad sa nepodarilo otvoriť - " + e.Message, true); }
      }

      //========================================================================================
      // súbory na disku
      //========================================================================================

      private void m_ZistiAdresare()
      {
         if (_bDiryZistene) return;
         // Marked done before the lookup, so failures are not retried and the paths stay empty.
         _bDiryZistene = true;
         try
         {
            string sServer = _kontext.p_AppServer;
            // Without an application server name no directory is looked up, and every disk check
            // returns nothing.
            if (sServer.Length == 0) return;

            _sDirVstup = PeppolPaths.m_VstupnyAdresar(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb, sServer);
            if (_sDirVstup.Length > 0)
            {
               // The output and received directories are both derived from the input directory.
               _sDirVystup = PeppolPaths.m_VystupnyAdresar(_sDirVstup);
               _sDirPrijate = PeppolPaths.m_PrijatyAdresar(_sDirVstup);
            }
            _sDirPrilohy = PeppolPaths.m_PrilohyAdresar(_kontext.p_Connection, _kontext.m_SqlSource(), _kontext.p_CompanyDb);
            // For example, an input directory D gives D\PRILOHY when no attachment directory is
            // set.
            if (_sDirPrilohy.Length == 0 && _sDirVstup.Length > 0) _sDirPrilohy = Path.Combine(_sDirVstup, "PRILOHY");
         }
         catch { }
      }

      /// <summary>
      /// Returns the full path of the first existing file, or "" when the name is empty or the file
      /// is in none of the directories.
      /// </summary>
      private string m_NaDisku(string a_sMeno, bool a_bVstup)
      {
         if (string.IsNullOrEmpty(a_sMeno)) return "";
         m_ZistiAdresare();
         // Generated XML is looked for only in the input directory; edited XML first in the output
         // directory, then in the received one.
         foreach (string sDir in a_bVstup ? new string[] { _sDirVstup } : new string[] { _sDirVystup, _sDirPrijate })
         {
            if (string.IsNullOrEmpty(sDir)) continue;
            try
            {
               string sCesta = Path.Combine(sDir, a_sMeno);
               if (File.Exists(sCesta)) return sCesta;
            }
            catch { }
         }
         return "";
      }

      /// <summary>Zaškrtne v mriežkach, čo je aj na disku.</summary>
      private void m_OznacNaDisku()
      {
         try
         {
            m_ZistiAdresare();
            string sMeno = m_MenoSpravy();
            if (sMeno.Length > 0)
            {
               // All runs of a message share one file name, so every run row gets the same disk
               // ticks. Existing ticks are never cleared.
               bool bVygen = m_NaDisku(sMeno, true).Length > 0;
               bool bUprav = m_NaDisku(sMeno, false).Length > 0;
               for (int i = 0; i < _bBehy.p_PocetRiadkov; i++)
               {
                  if (bVygen) _bBehy.m_NastavHodnotu(i, "Vygen. disk", "Y");
                  if (bUprav) _bBehy.m_NastavHodnotu(i, "Uprav. disk", "Y");
               }
            }
            // Attachments are checked by their name in the attachments directory.
            if (_sDirPrilohy.Length > 0)
            {
               for (int i = 0; i < _bPrilohy.p_PocetRiadkov; i++)
               {
                  string sPriloha = _bPrilohy.m_Hodnota(i, "Príloha");
                  if (sPriloha.Length == 0) continue;
                  try
                  {
                     if (File.Exists(Path.Combine(_sDirPrilohy, sPriloha))) _bPrilohy.m_NastavHodnotu(i, "Na disku", "Y");
                  }
                  catch { }
               }
            }
         }
         catch { }
      }

      /// <summary>
      /// The file name is taken from the selected message's "Správa XML" column; it is empty when
      /// no row is selected.
      /// </summary>
      private string m_MenoSpravy()
      {
         int i = _bDoklady.m_VybranyRiadok();
         return i >= 0 ? _bDoklady.m_Hodnota(i, "Správa XML") : "";
      }

      /// <summary>
      /// Same test as m_JeCheckDat, but for the selected run.
      /// </summary>
      private bool m_JeCheck(string a_sStlpec)
      {
         int i = _bBehy.m_VybranyRiadok();
         if (i < 0) return false;
         return string.Equals(m_Text(_bBehy.m_Hodnota(i, a_sStlpec)), "Y", StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// A cell counts as ticked when its trimmed text is "Y", in any case.
      /// </summary>
      private bool m_JeCheckDat(int a_iRiadokDat, string a_sStlpec)
      {
         if (a_iRiadokDat < 0) return false;
         return string.Equals(m_Text(_bBehy.m_Hodnota(a_iRiadokDat, a_sStlpec)), "Y", StringComparison.OrdinalIgnoreCase);
      }

      /// <summary>
      /// Direction of the selected run.
      /// </summary>
      private bool m_JePrijem() { return m_JePrijem(_bBehy.m_VybranyRiadok()); }

      /// <summary>
      /// A run is received when its Smer column reads "príjem", in any case.
      /// </summary>
      private bool m_JePrijem(int a_iRiadokDat)
      {
         if (a_iRiadokDat < 0) return false;
         return string.Equals(m_Text(_bBehy.m_Hodnota(a_iRiadokDat, "Smer")), "príjem", StringComparison.OrdinalIgnoreCase);
      }

      //========================================================================================
      // náhľady
      //========================================================================================

      /// <summary>Dvojklik na doklad: náhľad XML najnovšieho behu, ktorý nejaké XML má
      /// (upravené pred vygenerovaným, databáza pred diskom).</summary>
      private void m_NahladPoslednej(int a_iRiadokMriezky)
      {
         // The clicked row is selected and its runs loaded before they are scanned.
         _bDoklady.m_VyberRiadok(a_iRiadokMriezky);
         m_VyberDokladu(_bDoklady.m_RiadokDat(a_iRiadokMriezky));

         List<int[]> lstBehy = new List<int[]>();
         for (int i = 0; i < _bBehy.p_PocetRiadkov; i++)
         {
            int iDat = _bBehy.m_RiadokDat(i);
            // Each entry holds {run Code, grid row, data row}: the grid row is needed to select,
            // the data row to read cells.
            if (iDat >= 0) lstBehy.Add(new int[] { m_Cislo(_bBehy.m_Hodnota(iDat, "Code")), i, iDat });
         }
         if (lstBehy.Count == 0)
         {
            m_Stav("k tomuto dokladu nie je žiadny beh - nie je čo zobraziť", true);
            return;
         }

         // Sorted by Code from highest to lowest, so the newest run is tried first.
         lstBehy.Sort((a_x, a_y) => a_y[0].CompareTo(a_x[0]));
         foreach (int[] b in lstBehy)
         {
            bool bUpravDb = m_JeCheckDat(b[2], "Uprav. DB");
            bool bUpravDisk = m_JeCheckDat(b[2], "Uprav. disk");
            bool bVygenDb = m_JeCheckDat(b[2], "Vygen. DB");
            bool bVygenDisk = m_JeCheckDat(b[2], "Vygen. disk");
            // Runs without any XML are skipped. For example, run 42 with only "Vygen. disk" wins
            // over run 41 with "Uprav. DB", because it is newer, and it is shown from disk.
            if (!(bUpravDb || bUpravDisk || bVygenDb || bVygenDisk)) continue;

            if (!_bBehy.m_VyberRiadok(b[1]))
            {
               m_Stav("beh " + b[0].ToString() + " sa nepodarilo vybrať", true);
               return;
            }
            // Within one run, edited beats generated and database beats disk.
            if (bUpravDb) { m_Nahlad(false, false, false); return; }
            if (bUpravDisk) { m_Nahlad(false, false, true); return; }
            if (bVygenDb) { m_Nahlad(true, false, false); return; }
            m_Nahlad(true, false, true);
            return;
         }
         m_Stav("žiadny beh tohto dokladu nemá XML - ani v databáze, ani na disku; dvojklik v mriežke behov ponúkne logy", true);
      }

      /// <summary>
      /// The shorter overloads default to the database and the selected run.
      /// </summary>
      private void m_Nahlad(bool a_bVstup, bool a_bSurove) { m_Nahlad(a_bVstup, a_bSurove, false); }

      private void m_Nahlad(bool a_bVstup, bool a_bSurove, bool a_bZDisku) { m_Nahlad(a_bVstup, a_bSurove, a_bZDisku, -1); }

      /// <summary>
      /// a_bVstup picks generated (p_XmlIn) or edited (p_XmlOut) XML, and a_bSurove raw text
      /// instead of HTML.
      /// </summary>
      private void m_Nahlad(bool a_bVstup, bool a_bSurove, bool a_bZDisku, int a_iRiadokDat)
      {
         int iRiadok = a_iRiadokDat >= 0 ? a_iRiadokDat : _bBehy.m_VybranyRiadok();
         if (iRiadok < 0) { m_Stav("najprv vyber beh v druhej mriežke", true); return; }

         // The run Code is the key of the stored XML.
         int iBeh = m_Cislo(_bBehy.m_Hodnota(iRiadok, "Code"));
         try
         {
            string sXml = "";
            string sOdkial;
            // An explicit disk request never falls back to the database.
            if (a_bZDisku)
            {
               string sSubor = m_NaDisku(m_MenoSpravy(), a_bVstup);
               if (sSubor.Length == 0) { m_Stav("súbor tejto správy na disku nie je", true); return; }
               try { sXml = File.ReadAllText(sSubor); }
               catch (Exception e) { m_Stav("súbor " + sSubor + " sa nedá prečítať - " + e.Message, true); return; }
               sOdkial = "zo súboru " + sSubor;
               if (string.IsNullOrEmpty(sXml)) { m_Stav("súbor " + sSubor + " je prázdny", true); return; }
            }
            else
            {
               XmlIoObsah o = new XmlIoRepository(_kontext.p_Connection, _kontext.m_SqlSource(),
                    _kontext.p_Platform, _kontext.p_CompanyDb).m_Obsah(iBeh.ToString(CultureInfo.InvariantCulture));
               // A missing database record counts the same as empty XML.
               sXml = o == null ? "" : (a_bVstup ? o.p_XmlIn : o.p_XmlOut);
               sOdkial = "z databázy";
               // Empty XML in the database falls back to the message file on disk, and the source
               // text changes to match.
               if (string.IsNullOrEmpty(sXml))
               {
                  string sSubor = m_NaDisku(m_MenoSpravy(), a_bVstup);
                  if (sSubor.Length > 0)
                  {
                     try
                     {
                        sXml = File.ReadAllText(sSubor);
                        sOdkial = "zo súboru " + sSubor;
                     }
                     catch (Exception e) { m_Stav("súbor " + sSubor + " sa nedá prečítať - " + e.Message, true); return; }
                  }
               }
               if (string.IsNullOrEmpty(sXml))
               {
                  m_Stav((a_bVstup ? "vygenerované" : "upravené") + " XML behu " + iBeh.ToString() + " nie je ani v databáze, ani na disku", true);
                  return;
               }
            }

            // A received run is labelled as received whichever XML column was used.
            string sTitulok = (m_JePrijem(iRiadok) ? "prijatá " : a_bVstup ? "vygenerovaná " : "upravená ") + "správa, beh " + iBeh.ToString();
            if (a_bSurove)
            {
               FormXmlText.m_Zobraz(sXml, sTitulok);
               m_Stav(sTitulok + " - zobrazené v okne eFAKTURA " + sOdkial, false);
               return;
            }

            // The HTML file name depends only on direction and run: for example, generated XML of
            // run 42 goes to CALLAZA_IN_42.html in the temp directory.
            string sHtml = NahladHtml.m_DoSuboru(sXml, sTitulok,
                 Path.Combine(Path.GetTempPath(), "CALLAZA_" + (a_bVstup ? "IN_" : "OUT_") + iBeh.ToString() + ".html"));
            string sAko;
            if (m_Spusti(sHtml, out sAko)) m_Stav(sTitulok + " " + sAko + " " + sOdkial + " - súbor [" + sHtml + "]", false);
            else m_Stav(sTitulok + " sa nepodarilo otvoriť (" + sAko + ") - súbor [" + sHtml + "]", true);
         }
         catch (Exception e) { m_Stav("náhľad zlyhal - " + e.Message, true); }
      }

      /// <summary>Príloha z databázy do dočasného súboru, inak z adresára príloh na disku.</summary>
      private void m_OtvorPrilohu(int a_iRiadok)
      {
         int i = a_iRiadok >= 0 ? a_iRiadok : _bPrilohy.m_VybranyRiadok();
         if (i < 0) { m_Stav("najprv vyber prílohu v tretej mriežke", true); return; }

         int iCode = m_Cislo(_bPrilohy.m_Hodnota(i, "Code"));
         string sMeno = _bPrilohy.m_Hodnota(i, "Príloha");
         try
         {
            PrehladSprav p = m_Zadanie();
            string sObsah = "";
            // The attachment query returns the name in column 0 and Base64 content in column 1;
            // only the first row is read.
            using (IDbCommand cmd = _kontext.p_Connection.CreateCommand())
            {
               cmd.CommandText = p.m_SqlPriloha(iCode);
               cmd.CommandTimeout = 60;
               using (IDataReader r = cmd.ExecuteReader())
               {
                  if (r.Read())
                  {
                     if (sMeno.Length == 0 && !r.IsDBNull(0)) sMeno = Convert.ToString(r.GetValue(0)).Trim();
                     // The name from the database is used only when the grid cell is empty.
                     sObsah = XmlIoRepository.m_Lob(r, 1);
                  }
               }
            }

            // No content in the database means the attachment is looked for in the attachments
            // directory by its name.
            if (sObsah.Length == 0)
            {
               m_ZistiAdresare();
               string sCesta = "";
               try
               {
                  if (sMeno.Length > 0 && _sDirPrilohy.Length > 0) sCesta = Path.Combine(_sDirPrilohy, sMeno);
               }
               catch (Exception e)
               {
                  m_Stav("cesta k prílohe sa nedá zložiť: adresár [" + _sDirPrilohy + "] + meno [" + sMeno + "] - " + e.Message, true);
                  return;
               }
               string sPopis = "adresár [" + _sDirPrilohy + "]  meno [" + sMeno + "]  cesta [" + sCesta + "]";
               if (sCesta.Length > 0 && File.Exists(sCesta))
               {
                  string sAkoDisk;
                  if (m_Spusti(sCesta, out sAkoDisk)) m_Stav("príloha " + sAkoDisk + " - " + sPopis, false);
                  else m_Stav("prílohu sa nepodarilo otvoriť (" + sAkoDisk + ") - " + sPopis, true);
                  return;
               }
               m_Stav("príloha nie je v databáze (@CALLAZA_FSERV.U_CALLAZA_SAVEATCH = N) a na disku "
                    + (sCesta.Length == 0 ? "sa cesta nedala zložiť" : "nie je") + " - " + sPopis, true);
               return;
            }

            // A nameless attachment gets a name such as priloha_7.bin.
            if (sMeno.Length == 0) sMeno = "priloha_" + iCode.ToString() + ".bin";
            // For example, Code 7 with the name fa/1.pdf gives CALLAZA_7_fa_1.pdf, or a numbered
            // variant when that file is locked.
            string sSubor = m_VolnyDocasny("CALLAZA_" + iCode.ToString() + "_" + m_BezpecneMeno(sMeno));
            // Content that is not valid Base64 throws, and the outer catch reports it.
            File.WriteAllBytes(sSubor, Convert.FromBase64String(sObsah));
            string sAko;
            if (m_Spusti(sSubor, out sAko)) m_Stav("príloha " + sMeno + " z databázy " + sAko + " - súbor [" + sSubor + "]", false);
            else m_Stav("prílohu " + sMeno + " z databázy sa nepodarilo otvoriť (" + sAko + ") - súbor [" + sSubor + "]", true);
         }
         catch (Exception e) { m_Stav("prílohu sa nepodarilo otvoriť - " + e.Message, true); }
      }

      /// <summary>
      /// Replaces every character that is not allowed in a file name with '_'.
      /// </summary>
      private static string m_BezpecneMeno(string a_s)
      {
         foreach (char c in Path.GetInvalidFileNameChars()) a_s = a_s.Replace(c, '_');
         return a_s;
      }

      /// <summary>Dočasný súbor, ktorý práve nikto nedrží otvorený (inak s poradovým číslom).</summary>
      private static string m_VolnyDocasny(string a_sMeno)
      {
         string sZaklad = Path.Combine(Path.GetTempPath(), a_sMeno);
         // Tries the plain name, then _1 up to _19 before the extension: for example, a locked
         // CALLAZA_7_a.pdf gives CALLAZA_7_a_1.pdf.
         for (int i = 0; i < 20; i++)
         {
            string sCesta = i == 0 ? sZaklad
                 : Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(a_sMeno) + "_"
                      + i.ToString(CultureInfo.InvariantCulture) + Path.GetExtension(a_sMeno));
            try
            {
               // Opening with FileShare.None fails while another program holds the file; a free
               // file is created or emptied and closed at once.
               using (new FileStream(sCesta, FileMode.Create, FileAccess.Write, FileShare.None)) { }
               return sCesta;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
         }
         // After 20 failures the plain name is returned anyway.
         return sZaklad;
      }

      /// <summary>Otvorí súbor systémom, inak ho odovzdá klientovi SAP.</summary>
      private bool m_Spusti(string a_sCesta, out string a_sAko)
      {
         // A null result means success: the operating system is tried first, then
         // SendFileToBrowser.
         string sChybaSystem = m_CezSystem(a_sCesta);
         if (sChybaSystem == null) { a_sAko = "otvorené systémom"; return true; }

         string sChybaSap = m_CezSap(a_sCesta);
         // The text saying how the file was opened keeps the system error for diagnosis.
         if (sChybaSap == null) { a_sAko = "odovzdané klientovi SAP (Process.Start zlyhal: " + sChybaSystem + ")"; return true; }

         a_sAko = sChybaSystem + "; " + sChybaSap;
         return false;
      }

      /// <summary>
      /// Returns null on success, otherwise the error text.
      /// </summary>
      private string m_CezSap(string a_sCesta)
      {
         try
         {
            _app.SendFileToBrowser(a_sCesta);
            return null;
         }
         catch (Exception e) { return "SendFileToBrowser: " + e.Message; }
      }

      /// <summary>HTML v predvolenom prehliadači, ostatné podľa asociácie súboru.</summary>
      private string m_CezSystem(string a_sCesta)
      {
         if (m_JeStranka(a_sCesta))
         {
            string sPrehliadac = m_PredvolenyPrehliadac();
            if (!string.IsNullOrEmpty(sPrehliadac))
            {
               try
               {
                  // The path is quoted so that spaces in temp paths survive as one argument.
                  Process.Start(new ProcessStartInfo(sPrehliadac, "\"" + a_sCesta + "\"") { UseShellExecute = true });
                  return null;
               }
               catch { }
            }
         }
         try
         {
            // Fallback for other files, or when the browser could not be found or started: open by
            // file association.
            Process.Start(new ProcessStartInfo(a_sCesta) { UseShellExecute = true });
            return null;
         }
         catch (Exception e) { return "Process.Start: " + e.Message; }
      }

      /// <summary>
      /// explorer's /select opens the folder with the file highlighted.
      /// </summary>
      private void m_OtvorAdresar(string a_sCesta)
      {
         try
         {
            // The path is quoted so that a path with spaces stays one argument.
            Process.Start("explorer.exe", "/select,\"" + a_sCesta + "\"");
            m_Stav("adresár otvorený - " + a_sCesta, false);
         }
         catch (Exception e) { m_Stav("adresár sa nepodarilo otvoriť (" + e.Message + ") - " + a_sCesta, true); }
      }

      /// <summary>
      /// Only .html and .htm count as web pages, in any case.
      /// </summary>
      private static bool m_JeStranka(string a_sCesta)
      {
         try
         {
            string sPripona = Path.GetExtension(a_sCesta);
            return string.Equals(sPripona, ".html", StringComparison.OrdinalIgnoreCase)
                || string.Equals(sPripona, ".htm", StringComparison.OrdinalIgnoreCase);
         }
         catch { return false; }
      }

      /// <summary>
      /// Reads the user's http handler ProgId and falls back to the "http" class; it returns ""
      /// when no existing executable is found.
      /// </summary>
      private static string m_PredvolenyPrehliadac()
      {
         try
         {
            string sProgId = null;
            // A missing key leaves the ProgId null, which then selects the fallback.
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\Shell\\Associations\\UrlAssociations\\http\\UserChoice"))
            {
               if (k != null) sProgId = k.GetValue("ProgId") as string;
            }
            // The open command is read from the ProgId's shell\open\command default value.
            string sPrikaz = m_PrikazProgId(string.IsNullOrEmpty(sProgId) ? "http" : sProgId);
            if (string.IsNullOrEmpty(sPrikaz)) return "";
            return m_ExeZPrikazu(sPrikaz);
         }
         catch { return ""; }
      }

      /// <summary>
      /// Returns the default value of the open command, or "" when the key is missing or cannot be
      /// read.
      /// </summary>
      private static string m_PrikazProgId(string a_sProgId)
      {
         try
         {
            using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(a_sProgId + "\\shell\\open\\command"))
            {
               return k == null ? "" : k.GetValue("") as string;
            }
         }
         catch { return ""; }
      }

      /// <summary>
      /// Cuts the executable out of a command line: a quoted command gives the text between the
      /// first pair of quotes, and an unquoted one the text up to ".exe".
      /// </summary>
      private static string m_ExeZPrikazu(string a_sPrikaz)
      {
         string s = a_sPrikaz.Trim();
         if (s.Length == 0) return "";
         // For "\"C:\\P\\b.exe\" -- \"%1\"" the result is C:\P\b.exe; an opening quote with no
         // closing one keeps everything after it.
         if (s[0] == '"')
         {
            int iKoniec = s.IndexOf('"', 1);
            s = iKoniec > 1 ? s.Substring(1, iKoniec - 1) : s.Substring(1);
         }
         else
         {
            // For C:\P\b.exe %1 the text is cut right after ".exe".
            int iExe = s.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
            if (iExe > 0) s = s.Substring(0, iExe + 4);
         }
         // A path that does not exist gives "", so m_CezSystem uses the file association instead.
         if (!File.Exists(s)) return "";
         return s;
      }

      //========================================================================================
      // šírky stĺpcov
      //========================================================================================

      private void m_SirkyDoklady()
      {
         // Width 0 hides the technical columns, which m_Hodnota still reads. The stored widths are
         // applied last, so the user's widths override these defaults.
         Dictionary<string, int> d = _bDoklady.p_Sirky;
         d["Typ dokladu"] = 120;
         d[c_sStlpecDoklad] = 90;
         d["Partner"] = 110;
         d["Dátum"] = 140;
         d["Správa XML"] = 260;
         d["Poštár"] = 55;
         d["Posledný stav"] = 90;
         d["Behov"] = 50;
         d["Chýb"] = 50;
         d["Príloh"] = 50;
         d["ObjTyp"] = 0;
         d["DocEntry"] = 0;
         d["Code"] = 0;
         _bDoklady.p_SkryteStlpce.Add("ObjTyp");
         _bDoklady.p_SkryteStlpce.Add("DocEntry");
         _bDoklady.p_SkryteStlpce.Add("Code");
         // Applies the stored widths last, so they win over the defaults above.
         m_SirkyZRetazca(_sSirkyDoklady, d);
      }

      private void m_SirkyBehy()
      {
         // Default widths for the runs grid, where the four XML columns are tick boxes.
         Dictionary<string, int> d = _bBehy.p_Sirky;
         d["Code"] = 55;
         d["Dátum"] = 140;
         d["Smer"] = 70;
         d["Stav"] = 80;
         d["Poštár"] = 55;
         d["Zmien"] = 50;
         d["Sady"] = 110;
         d["Príloh"] = 50;
         d["kB"] = 45;
         d["Vygen. DB"] = 62;
         d["Vygen. disk"] = 68;
         d["Uprav. DB"] = 62;
         d["Uprav. disk"] = 68;
         d["Chyba"] = 240;
         d["ID u poštára"] = 150;
         // These columns become tick boxes, which m_OznacNaDisku and m_JeCheckDat read as "Y".
         _bBehy.p_ZaskrtavacieStlpce.Add("Vygen. DB");
         _bBehy.p_ZaskrtavacieStlpce.Add("Vygen. disk");
         _bBehy.p_ZaskrtavacieStlpce.Add("Uprav. DB");
         _bBehy.p_ZaskrtavacieStlpce.Add("Uprav. disk");
         _bBehy.p_SkryteStlpce.Add("ObjTyp");
         _bBehy.p_SkryteStlpce.Add("DocEntry");
         // StavKod stays hidden but still drives the font colors in m_Detail.
         _bBehy.p_SkryteStlpce.Add("StavKod");
         m_SirkyZRetazca(_sSirkyBehy, d);
      }

      private void m_SirkyPrilohy()
      {
         // Default widths for the attachments grid; "V DB" and "Na disku" are tick boxes, and
         // ObjTyp and DocEntry stay hidden.
         Dictionary<string, int> d = _bPrilohy.p_Sirky;
         d["Code"] = 55;
         d["Dátum"] = 140;
         d["Príloha"] = 300;
         d["V DB"] = 50;
         d["Na disku"] = 65;
         d["Odoslaná / Prijatá"] = 110;
         d["Beh"] = 55;
         _bPrilohy.p_ZaskrtavacieStlpce.Add("V DB");
         _bPrilohy.p_ZaskrtavacieStlpce.Add("Na disku");
         _bPrilohy.p_SkryteStlpce.Add("ObjTyp");
         _bPrilohy.p_SkryteStlpce.Add("DocEntry");
         m_SirkyZRetazca(_sSirkyPrilohy, d);
      }

      //========================================================================================
      // vlastné udalosti
      //========================================================================================

      /// <summary>Otvorí prehľad: prihlási udalosti aplikácie (ak ich okno spracúva samo),
      /// pridá sa do filtra, postaví okno, dohľadá väzby, naplní mriežky a ukáže ho.
      /// Keď je okno už otvorené (UniqueID = typ), len ho vyberie.</summary>
      public void m_Otvor()
      {
         Form fOtvorene = null;
         // Forms.Item throws when no form has this ID, which leaves fOtvorene null.
         try { fOtvorene = _app.Forms.Item(c_sTyp); }
         catch { }
         if (fOtvorene != null)
         {
            try { fOtvorene.Select(); }
            catch { }
            // tento objekt okno nedostane - kontext, ktorý mu patrí, sa hneď uvoľní
            if (p_VlastnikKontextu) _kontext.Dispose();
            return;
         }

         try
         {
            // Subscribes only once, even when m_Otvor is called again on the same object.
            if (p_VlastneUdalosti && !_bOdoberam)
            {
               _app.ItemEvent += m_ItemEvent;
               _app.RightClickEvent += m_UdalostPraveTlacidlo;
               _app.MenuEvent += m_UdalostMenu;
               _bOdoberam = true;
            }
            // The event filter is set up before the form exists, so its events pass from the first
            // moment. After that: build, pair documents, fill, show.
            m_DoFiltra();
            m_Postav();
            m_PreviazPriVstupe();
            m_Aktualizuj();
            _form.Visible = true;
         }
         catch
         {
            // On failure the subscriptions are removed and the half-built form is closed, then the
            // exception goes on to the caller.
            m_Odpoj();
            try { if (_form != null) _form.Close(); }
            catch { }
            throw;
         }
      }

      /// <summary>Odhlási udalosti, uprace kontextovú ponuku a uvoľní kontext, ak patrí oknu.
      /// Chodí pri FORM_CLOSE aj FORM_UNLOAD, druhé volanie už nič nepokazí.</summary>
      public void m_Odpoj()
      {
         if (_bOdoberam)
         {
            // Cleared first, so a second call skips removing the handlers.
            _bOdoberam = false;
            try { _app.ItemEvent -= m_ItemEvent; } catch { }
            try { _app.RightClickEvent -= m_UdalostPraveTlacidlo; } catch { }
            try { _app.MenuEvent -= m_UdalostMenu; } catch { }
         }
         // Runs on every call, so leftover context entries are removed even when this form did not
         // subscribe itself.
         m_UpracMenu();
         if (p_VlastnikKontextu)
         {
            try { _kontext.Dispose(); }
            catch { }
         }
      }

      /// <summary>
      /// Exceptions are swallowed so they never reach SAP; in that case default processing
      /// continues.
      /// </summary>
      private void m_ItemEvent(string a_sFormUid, ref ItemEvent a_ev, out bool a_bPokracovat)
      {
         a_bPokracovat = true;
         try
         {
            // Counted before dispatch, for this form type only.
            if (a_ev.FormTypeEx == c_sTyp) _iUdalosti++;
            a_bPokracovat = m_Udalost(ref a_ev);
         }
         catch { }
      }

      /// <summary>Pridá typ formulára do filtra udalostí aplikácie; priebeh zapíše do _sFilter.</summary>
      private void m_DoFiltra()
      {
         EventFilters f;
         try
         {
            // Failing to read the filter leaves everything as it was, and the reason goes to
            // _sFilter.
            f = _app.GetFilter();
         }
         catch (Exception e)
         {
            _sFilter = "GetFilter zlyhal: " + e.Message;
            return;
         }

         try
         {
            if (f == null) { _sFilter = "GetFilter vrátil nič"; return; }
            // An empty filter list means no filtering is active, so every event already arrives
            // and nothing is added.
            if (f.Count == 0) { _sFilter = "žiadny filter – chodí všetko"; return; }

            _sFilter = "filter má " + f.Count.ToString() + " položiek, pridávam sa";
            BoEventTypes[] aTypy = new BoEventTypes[]
            {
               BoEventTypes.et_ITEM_PRESSED, BoEventTypes.et_COMBO_SELECT, BoEventTypes.et_DOUBLE_CLICK,
               BoEventTypes.et_MATRIX_LINK_PRESSED, BoEventTypes.et_GRID_SORT, BoEventTypes.et_FORM_CLOSE,
               BoEventTypes.et_FORM_UNLOAD, BoEventTypes.et_FORM_RESIZE, BoEventTypes.et_CHOOSE_FROM_LIST
            };
            int iPridanych = 0;
            string sNeprešlo = "";
            foreach (BoEventTypes t in aTypy)
            {
               EventFilter ef;
               // Takes the existing entry for the event type or adds one, then lets the entry also
               // pass this form type.
               try { ef = f.Item(t); }
               catch { ef = f.Add(t); }
               if (ef == null) ef = f.Add(t);
               try
               {
                  ef.AddEx(c_sTyp);
                  iPridanych++;
               }
               catch
               {
                  // Failed types are listed until the text reaches 60 characters; later ones are
                  // left out.
                  if (sNeprešlo.Length < 60) sNeprešlo += (sNeprešlo.Length > 0 ? ", " : "") + t.ToString();
               }
            }
            _sFilter += ", pridaných " + iPridanych.ToString() + (sNeprešlo.Length > 0 ? ", neprešlo: " + sNeprešlo : "");
         }
         catch (Exception e)
         {
            _sFilter = "zostavenie filtra zlyhalo: " + e.Message;
            return;
         }

         try
         {
            // Nothing changes in the application until SetFilter is called; if it fails, events
            // stay unfiltered.
            _app.SetFilter(f);
            _sFilter += " – hotovo";
         }
         catch (Exception e)
         {
            _sFilter += " – SetFilter neprešiel (" + e.Message + "), udalosti chodia neprefiltrované";
         }
      }

      //========================================================================================
      // pomocné – položky formulára
      //========================================================================================

      private void m_Stav(string a_sText, bool a_bChyba)
      {
         // An empty text is ignored, so callers can pass "" to leave the current message.
         if (string.IsNullOrEmpty(a_sText)) return;
         // Errors and successes differ in message type and in the display-time value passed to
         // SetText; the text goes through Texty.m_T behind a fixed prefix.
         _app.StatusBar.SetText("eFAKTURA: " + Texty.m_T(a_sText), (BoMessageTime)(a_bChyba ? 50 : 5),
              a_bChyba ? BoStatusBarMessageType.smt_Error : BoStatusBarMessageType.smt_Success);
      }

      /// <summary>
      /// Adds a static label 14 pixels high.
      /// </summary>
      private void m_Text(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
      {
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_STATIC);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 14;
         ((StaticText)i.Specific).Caption = a_sText;
      }

      /// <summary>
      /// Adds a date field bound to a new 8-character date user data source.
      /// </summary>
      private void m_Datum(string a_sUid, string a_sZdroj, int a_iL, int a_iT, int a_iW, DateTime a_dt)
      {
         _form.DataSources.UserDataSources.Add(a_sZdroj, BoDataType.dt_DATE, 8);
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_EDIT);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 16;
         ((EditText)i.Specific).DataBind.SetBound(true, "", a_sZdroj);
         // Date user data sources take their value as yyyyMMdd.
         _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
      }

      /// <summary>
      /// Adds an edit bound to a short-text user data source of 50 characters, used for the partner
      /// so the choose-from-list dialog and m_UdalostCfl can fill it.
      /// </summary>
      private void m_EditViazany(string a_sUid, string a_sZdroj, int a_iL, int a_iT, int a_iW, string a_sText)
      {
         _form.DataSources.UserDataSources.Add(a_sZdroj, BoDataType.dt_SHORT_TEXT, 50);
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_EDIT);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 16;
         ((EditText)i.Specific).DataBind.SetBound(true, "", a_sZdroj);
         _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_sText ?? "";
      }

      /// <summary>
      /// Unbound edit; its value is read back through m_Hodnota.
      /// </summary>
      private void m_Edit(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
      {
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_EDIT);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 16;
         ((EditText)i.Specific).Value = a_sText;
      }

      /// <summary>
      /// Rows of a_arr are {value, description}, and only the descriptions are shown.
      /// </summary>
      private void m_Combo(string a_sUid, int a_iL, int a_iT, int a_iW, string[,] a_arr, string a_sPredvolba)
      {
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_COMBO_BOX);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 16;
         i.DisplayDesc = true;
         ComboBox c = (ComboBox)i.Specific;
         // The first row is the fallback: for example, a stored status "X" that is not in the list
         // selects "*".
         string sVyber = a_arr[0, 0];
         for (int r = 0; r < a_arr.GetLength(0); r++)
         {
            c.ValidValues.Add(a_arr[r, 0], a_arr[r, 1]);
            if (a_arr[r, 0] == a_sPredvolba) sVyber = a_arr[r, 0];
         }
         // Selects by value, not by description.
         c.Select(sVyber, BoSearchKey.psk_ByValue);
      }

      /// <summary>
      /// The caption is translated through Texty.m_T.
      /// </summary>
      private void m_Tlacidlo(string a_sUid, int a_iL, int a_iT, int a_iW, string a_sText)
      {
         Item i = _form.Items.Add(a_sUid, BoFormItemTypes.it_BUTTON);
         i.Left = a_iL; i.Top = a_iT; i.Width = a_iW; i.Height = 19;
         ((Button)i.Specific).Caption = Texty.m_T(a_sText);
      }

      /// <summary>
      /// Missing items are ignored.
      /// </summary>
      private void m_Caption(string a_sUid, string a_sText)
      {
         try { ((StaticText)_form.Items.Item(a_sUid).Specific).Caption = a_sText; }
         catch { }
      }

      /// <summary>
      /// Returns the trimmed text of an edit, or "" when the item is missing or is not an edit.
      /// </summary>
      private string m_Hodnota(string a_sUid)
      {
         try { return ((EditText)_form.Items.Item(a_sUid).Specific).Value.Trim(); }
         catch { return ""; }
      }

      /// <summary>
      /// Returns "" when nothing is selected or the item is missing.
      /// </summary>
      private string m_HodnotaCombo(string a_sUid)
      {
         try
         {
            ComboBox c = (ComboBox)_form.Items.Item(a_sUid).Specific;
            return c.Selected == null ? "" : c.Selected.Value;
         }
         catch { return ""; }
      }

      /// <summary>
      /// Tries yyyyMMdd first, then the current culture, and otherwise keeps the given fallback
      /// date.
      /// </summary>
      private DateTime m_DatumZ(string a_sZdroj, DateTime a_dtPred)
      {
         string s = "";
         try { s = _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx.Trim(); }
         catch { }
         DateTime dt;
         // The exact format parse covers values the date data source stores.
         if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)) return dt;
         if (DateTime.TryParse(s, CultureInfo.CurrentCulture, DateTimeStyles.None, out dt)) return dt;
         return a_dtPred;
      }

      /// <summary>
      /// Writes a date to a date user data source as yyyyMMdd; failures are ignored.
      /// </summary>
      private void m_DajDatum(string a_sZdroj, DateTime a_dt)
      {
         try { _form.DataSources.UserDataSources.Item(a_sZdroj).ValueEx = a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture); }
         catch { }
      }

      /// <summary>
      /// Selects only a value that exists in the list; otherwise the current choice stays.
      /// </summary>
      private void m_DajCombo(string a_sUid, string a_sHodnota)
      {
         try
         {
            ComboBox c = (ComboBox)_form.Items.Item(a_sUid).Specific;
            // Checking the values first avoids the exception Select would raise for an unknown
            // value.
            for (int i = 0; i < c.ValidValues.Count; i++)
            {
               if (c.ValidValues.Item(i).Value == a_sHodnota)
               {
                  c.Select(a_sHodnota, BoSearchKey.psk_ByValue);
                  return;
               }
            }
         }
         catch { }
      }

      /// <summary>
      /// Errors are ignored, as for the other setters.
      /// </summary>
      private void m_DajText(string a_sUid, string a_sText)
      {
         try { ((EditText)_form.Items.Item(a_sUid).Specific).Value = a_sText; }
         catch { }
      }

      /// <summary>
      /// Null, empty or non-numeric text gives 0; for example, " 42 " gives 42.
      /// </summary>
      private static int m_Cislo(string a_s)
      {
         int i;
         return int.TryParse((a_s ?? "").Trim(), out i) ? i : 0;
      }

      /// <summary>
      /// Returns the version of the assembly that holds the type, or "?" when it cannot be read.
      /// </summary>
      private static string m_Verzia(Type a_typ)
      {
         try { return a_typ.Assembly.GetName().Version.ToString(); }
         catch { return "?"; }
      }

      /// <summary>
      /// User list assigned to p_UzivateliaLogu for both import logs and mail reception.
      /// </summary>
      private static readonly int[] i_aiVidiaLog = new int[] { 1 };

      /// <summary>
      /// Lists every context entry this form can create, so m_UpracMenu can remove whatever an
      /// earlier right-click left behind, even entries not added this time.
      /// </summary>
      private static readonly string[] i_asMenuUid = new string[]
      {
         c_sMenuNVI, c_sMenuNVO, c_sMenuXVI, c_sMenuXVO, c_sMenuLOG,
         c_sMenuOOBJ, c_sMenuOPRI, c_sMenuOFAK, c_sMenuOVRP, c_sMenuODOB, c_sMenuOCIA,
         c_sMenuIDOK, c_sMenuIDPR, c_sMenuIPRI, c_sMenuIPFA, c_sMenuIDOB, c_sMenuIREZ,
         c_sMenuISFA, c_sMenuISDO, c_sMenuIFRM, c_sMenuIROZ, c_sMenuIDOH, c_sMenuICIA
      };
   }
}
