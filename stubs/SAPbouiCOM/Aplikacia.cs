// Stand-in of the ERP client's UI API (SAPbouiCOM): the application object, its connection entry
// (SboGuiApi), status bar, message boxes, event filters and the events the code subscribes to.
// Everything lives in memory. A host drives the user's side through the public m_* methods of
// ApplicationClass (menu click, item press, typing, combo choice, right-click, opening a system
// form) and sets p_Dotaz so that DataTable.ExecuteQuery can reach a database.
using System;
using System.Collections.Generic;
using System.IO;

namespace SAPbouiCOM
{
    public delegate void _IApplicationEvents_ItemEventEventHandler(string FormUID, ref ItemEvent pVal, out bool BubbleEvent);
    public delegate void _IApplicationEvents_MenuEventEventHandler(ref MenuEvent pVal, out bool BubbleEvent);
    public delegate void _IApplicationEvents_RightClickEventEventHandler(ref ContextMenuInfo eventInfo, out bool BubbleEvent);
    public delegate void _IApplicationEvents_AppEventEventHandler(BoAppEventTypes EventType);

    public interface IApplication
    {
        Forms Forms { get; }
        Menus Menus { get; }
        StatusBar StatusBar { get; }
        Desktop Desktop { get; }
        object CreateObject(BoCreatableObjectType Type);
        int MessageBox(string Text, int DefaultBtn = 1, string Btn1Caption = "Ok", string Btn2Caption = "", string Btn3Caption = "");
        void ActivateMenuItem(string MenuUID);
        Form OpenForm(BoFormObjectEnum FormType, string ObjectType, string ObjectKey);
        EventFilters GetFilter();
        void SetFilter(EventFilters oFilters);
        void SendKeys(string Keys);
        void SendFileToBrowser(string FilePath);
    }

    /// <summary>The application as its callers get it: the methods of IApplication and the events.</summary>
    public interface Application : IApplication
    {
        event _IApplicationEvents_ItemEventEventHandler ItemEvent;
        event _IApplicationEvents_MenuEventEventHandler MenuEvent;
        event _IApplicationEvents_RightClickEventEventHandler RightClickEvent;
        event _IApplicationEvents_AppEventEventHandler AppEvent;
    }

    /// <summary>Entry the host (the client) gives an add-on: connect, then take the application.</summary>
    public class SboGuiApi
    {
        private ApplicationClass _app;

        public void Connect(string sConnectionString)
        {
            _app = new ApplicationClass();
        }

        public Application GetApplication(int ApplicationId = -1)
        {
            if (_app == null) throw new InvalidOperationException("SboGuiApi: Connect was not called.");
            return _app;
        }
    }

    public class ApplicationClass : Application
    {
        private const string c_sMenuModuly = "43520";
        private const string c_sMenuUdaje = "1280";

        private readonly Forms _forms;
        private readonly Menus _menus;
        private readonly StatusBar _statusBar;
        private readonly Desktop _desktop = new Desktop();
        private EventFilters _filtre = new EventFilters();
        private int _iPocitadloFormularov;

        public event _IApplicationEvents_ItemEventEventHandler ItemEvent;
        public event _IApplicationEvents_MenuEventEventHandler MenuEvent;
        public event _IApplicationEvents_RightClickEventEventHandler RightClickEvent;
        /// <summary>No host raises the client's application events (language change, shut-down): the subscription is kept nowhere.</summary>
        public event _IApplicationEvents_AppEventEventHandler AppEvent { add { } remove { } }

        public ApplicationClass()
        {
            _forms = new Forms(this);
            _menus = new Menus(this, null);
            _statusBar = new StatusBar(this);
            // The client's own top menus that add-ons hang their entries on: the modules menu and
            // the data menu whose submenus form the context menu.
            _menus.Add(c_sMenuModuly, "Moduly", BoMenuType.mt_POPUP, 0);
            _menus.Add(c_sMenuUdaje, "Údaje", BoMenuType.mt_POPUP, 1);
            foreach (KeyValuePair<string, string> kv in c_dicMenuFormulare) _menus.Add(kv.Key, "", BoMenuType.mt_STRING, -1);
        }

        /// <summary>
        /// The client's own menu entries that add-ons activate, and the type of the client's form
        /// each one opens (its screen is not rebuilt: the form opens empty). Only the entries the
        /// segments call; where a caller does not tell the form type, the form is of the menu's id.
        /// </summary>
        private static readonly Dictionary<string, string> c_dicMenuFormulare = new Dictionary<string, string>
        {
            { "8196", "228" },          // the settings form's hook on form 228 waits for it after this menu
            { "53246", "53246" }, { "39702", "39702" }, { "8195", "8195" }, { "39725", "39725" }, { "8458", "8458" }, { "15999", "15999" },
        };

        #region host side

        /// <summary>Where the status bar, message boxes and opened forms are written (null = nowhere).</summary>
        public TextWriter p_Vystup { get; set; }

        /// <summary>
        /// Runs a query for DataTable.ExecuteQuery and returns its rows. The client reaches its
        /// company database itself; here the host (or the framework) supplies the way.
        /// </summary>
        public Func<string, System.Data.DataTable> p_Dotaz { get; set; }

        /// <summary>
        /// Answers a message box: text, default button, button captions → chosen button (1-based).
        /// Without it the default button is taken, as when the user presses Enter.
        /// </summary>
        public Func<string, int, string[], int> p_OdpovedSpravy { get; set; }

        /// <summary>Answers a folder dialog the code opens (title → path; null = cancel).</summary>
        public Func<string, string> p_OdpovedPriecinka { get; set; }

        /// <summary>Every status bar text, in order.</summary>
        public List<string> p_StavovyRiadok { get; } = new List<string>();

        /// <summary>Every message box text, in order.</summary>
        public List<string> p_Spravy { get; } = new List<string>();

        /// <summary>The user picks a menu entry (the same as ActivateMenuItem).</summary>
        public void m_KlikniMenu(string a_sMenuUid)
        {
            ActivateMenuItem(a_sMenuUid);
        }

        /// <summary>The user presses an item (button, folder, check box) on a form.</summary>
        public void m_StlacPolozku(string a_sFormUid, string a_sItemUid)
        {
            Forms.Item(a_sFormUid).Items.Item(a_sItemUid).Click(BoCellClickType.ct_Regular);
        }

        /// <summary>
        /// The user types a value into an edit item and leaves it: the value goes in, VALIDATE is
        /// raised with ItemChanged, and a form in OK mode turns to update mode.
        /// </summary>
        public bool m_ZadajHodnotu(string a_sFormUid, string a_sItemUid, string a_sHodnota)
        {
            Form oForm = Forms.Item(a_sFormUid);
            Item oItem = oForm.Items.Item(a_sItemUid);
            string sPred = oItem.m_Hodnota();
            oItem.m_NastavHodnotu(a_sHodnota);
            bool bZmena = sPred != a_sHodnota;
            if (bZmena && oItem.AffectsFormMode && oForm.Mode == BoFormMode.fm_OK_MODE) oForm.Mode = BoFormMode.fm_UPDATE_MODE;
            return m_UdalostPolozky(oForm, a_sItemUid, BoEventTypes.et_VALIDATE, bZmena, -1, "", null);
        }

        /// <summary>The user chooses a value in a combo box: COMBO_SELECT with ItemChanged.</summary>
        public bool m_VyberVCombe(string a_sFormUid, string a_sItemUid, string a_sHodnota)
        {
            Form oForm = Forms.Item(a_sFormUid);
            Item oItem = oForm.Items.Item(a_sItemUid);
            ComboBox oCombo = (ComboBox)oItem.Specific;
            string sPred = oItem.m_Hodnota();
            oCombo.Select(a_sHodnota, BoSearchKey.psk_ByValue);
            bool bZmena = sPred != a_sHodnota;
            if (bZmena && oItem.AffectsFormMode && oForm.Mode == BoFormMode.fm_OK_MODE) oForm.Mode = BoFormMode.fm_UPDATE_MODE;
            return m_UdalostPolozky(oForm, a_sItemUid, BoEventTypes.et_COMBO_SELECT, bZmena, -1, "", null);
        }

        /// <summary>The user double-clicks an item (or a grid/matrix row).</summary>
        public void m_DvojklikPolozky(string a_sFormUid, string a_sItemUid, int a_iRiadok = -1, string a_sStlpec = "")
        {
            Form oForm = Forms.Item(a_sFormUid);
            m_UdalostPolozky(oForm, a_sItemUid, BoEventTypes.et_DOUBLE_CLICK, false, a_iRiadok, a_sStlpec, null);
        }

        /// <summary>
        /// The user right-clicks a form (or an item on it). Before-action handlers may add context
        /// entries under menu 1280; a_sVolba picks one of them (its menu event is raised), then the
        /// after-action event follows. Returns the context entries that were offered.
        /// </summary>
        public List<string> m_PraveTlacidlo(string a_sFormUid, string a_sItemUid = "", string a_sVolba = null, int a_iRiadok = -1)
        {
            Form oForm = Forms.Item(a_sFormUid);
            List<string> lstPonuka = new List<string>();
            ContextMenuInfo oInfo = new ContextMenuInfo(a_sFormUid, a_sItemUid, a_iRiadok, true);
            bool bDalej = m_VyvolajPraveTlacidlo(oForm, oInfo);
            if (!bDalej) return lstPonuka;
            foreach (MenuItem oMenu in _menus.Item(c_sMenuUdaje).SubMenus) lstPonuka.Add(oMenu.UID);
            m_Pis("[kontextová ponuka " + a_sFormUid + "] " + string.Join(", ", lstPonuka.ToArray()));
            if (!string.IsNullOrEmpty(a_sVolba))
            {
                if (!lstPonuka.Contains(a_sVolba)) throw new InvalidOperationException("Kontextová ponuka nemá položku " + a_sVolba);
                m_VyvolajMenu(a_sVolba);
            }
            oInfo = new ContextMenuInfo(a_sFormUid, a_sItemUid, a_iRiadok, false);
            m_VyvolajPraveTlacidlo(oForm, oInfo);
            return lstPonuka;
        }

        /// <summary>
        /// Any other user action on an item (a grid's link arrow, a header click that sorts, ...):
        /// the before/after pair of that event with the row and column. False when stopped.
        /// </summary>
        public bool m_VyvolajUdalost(string a_sFormUid, string a_sItemUid, BoEventTypes a_eTyp, int a_iRiadok = -1, string a_sStlpec = "")
        {
            Form oForm = Forms.Item(a_sFormUid);
            return m_UdalostPolozky(oForm, a_sItemUid, a_eTyp, false, a_iRiadok, a_sStlpec, null);
        }

        /// <summary>Opens one of the client's own forms (a system form) by its type, e.g. "133".</summary>
        public Form m_OtvorFormular(string a_sTyp)
        {
            Form oForm = _forms.m_Pridaj("F_" + (++_iPocitadloFormularov).ToString(), a_sTyp, "", false);
            oForm.Mode = BoFormMode.fm_OK_MODE;
            oForm.p_Klienta = true;
            _forms.m_Nacitany(oForm);
            oForm.Visible = true;
            return oForm;
        }

        #endregion

        #region IApplication

        public Forms Forms { get { return _forms; } }
        public Menus Menus { get { return _menus; } }
        public StatusBar StatusBar { get { return _statusBar; } }
        public Desktop Desktop { get { return _desktop; } }

        public object CreateObject(BoCreatableObjectType Type)
        {
            switch (Type)
            {
                case BoCreatableObjectType.cot_FormCreationParams: return new FormCreationParams();
                case BoCreatableObjectType.cot_MenuCreationParams: return new MenuCreationParams();
                case BoCreatableObjectType.cot_ChooseFromListCreationParams: return new ChooseFromListCreationParams();
                case BoCreatableObjectType.cot_Conditions: return new Conditions();
            }
            throw new ArgumentException("CreateObject: " + Type);
        }

        public int MessageBox(string Text, int DefaultBtn = 1, string Btn1Caption = "Ok", string Btn2Caption = "", string Btn3Caption = "")
        {
            string[] asTlacidla = new string[] { Btn1Caption ?? "", Btn2Caption ?? "", Btn3Caption ?? "" };
            p_Spravy.Add(Text);
            List<string> lstTl = new List<string>();
            foreach (string s in asTlacidla) if (s != "") lstTl.Add("[" + s + "]");
            m_Pis("[správa] " + Text + (lstTl.Count > 0 ? "  " + string.Join(" ", lstTl.ToArray()) : ""));
            int iVolba = p_OdpovedSpravy != null ? p_OdpovedSpravy(Text, DefaultBtn, asTlacidla) : DefaultBtn;
            return iVolba;
        }

        public void ActivateMenuItem(string MenuUID)
        {
            MenuItem oMenu = _menus.m_Najdi(MenuUID);
            if (oMenu == null) throw new InvalidOperationException("Menu - Not found [" + MenuUID + "]");
            if (!oMenu.Enabled) throw new InvalidOperationException("Menu - Disabled [" + MenuUID + "]");
            m_VyvolajMenu(MenuUID);
        }

        public Form OpenForm(BoFormObjectEnum FormType, string ObjectType, string ObjectKey)
        {
            // The client's own screens are not rebuilt: the form opens empty, of the object's type.
            Form oForm = m_OtvorFormular(((int)FormType).ToString());
            m_Pis("[otvorený formulár klienta " + oForm.UniqueID + "] objekt " + (int)FormType + (string.IsNullOrEmpty(ObjectKey) ? "" : " kľúč " + ObjectKey));
            return oForm;
        }

        public EventFilters GetFilter()
        {
            return _filtre;
        }

        public void SetFilter(EventFilters oFilters)
        {
            _filtre = oFilters ?? new EventFilters();
        }

        public void SendKeys(string Keys)
        {
            // Keys go to the active item of the active form; a tab only leaves the item.
        }

        public void SendFileToBrowser(string FilePath)
        {
            if (!File.Exists(FilePath)) throw new FileNotFoundException("SendFileToBrowser", FilePath);
            m_Pis("[prehliadač] " + FilePath);
        }

        #endregion

        #region raising events (used by forms and items too)

        internal void m_Pis(string a_sText)
        {
            if (p_Vystup != null) p_Vystup.WriteLine(a_sText);
        }

        internal string m_NoveUid()
        {
            return "F_" + (++_iPocitadloFormularov).ToString();
        }

        private bool m_Prepusti(BoEventTypes a_eTyp, string a_sTypFormulara)
        {
            if (_filtre == null || _filtre.Count == 0) return true;
            EventFilter oFilter = _filtre.m_Najdi(a_eTyp);
            if (oFilter == null) oFilter = _filtre.m_Najdi(BoEventTypes.et_ALL_EVENTS);
            if (oFilter == null) return false;
            return oFilter.m_Obsahuje(a_sTypFormulara);
        }

        /// <summary>Raises one item event to every subscriber; false when one stopped it.</summary>
        internal bool m_VyvolajPolozku(ItemEvent a_ev)
        {
            if (ItemEvent == null || !m_Prepusti(a_ev.EventType, a_ev.FormTypeEx)) return true;
            bool bDalej = true;
            foreach (_IApplicationEvents_ItemEventEventHandler d in ItemEvent.GetInvocationList())
            {
                ItemEvent ev = a_ev;
                bool b;
                d(a_ev.FormUID, ref ev, out b);
                if (a_ev.BeforeAction && !b) bDalej = false;
            }
            return bDalej;
        }

        /// <summary>The before/after pair of an item event; the after one only when the before one passed.</summary>
        internal bool m_UdalostPolozky(Form a_oForm, string a_sItemUid, BoEventTypes a_eTyp, bool a_bZmena, int a_iRiadok, string a_sStlpec, Action a_akcia)
        {
            ItemEvent ev = new ItemEvent(a_oForm, a_sItemUid, a_eTyp, true, a_bZmena, a_iRiadok, a_sStlpec);
            if (!m_VyvolajPolozku(ev)) return false;
            if (a_akcia != null) a_akcia();
            if (_forms.m_Najdi(a_oForm.UniqueID) == null && a_eTyp != BoEventTypes.et_FORM_UNLOAD && a_eTyp != BoEventTypes.et_FORM_CLOSE) return true;
            ev = new ItemEvent(a_oForm, a_sItemUid, a_eTyp, false, a_bZmena, a_iRiadok, a_sStlpec);
            m_VyvolajPolozku(ev);
            return true;
        }

        internal bool m_VyvolajMenu(string a_sMenuUid)
        {
            m_Pis("[menu] " + a_sMenuUid);
            MenuEvent ev = new MenuEvent(a_sMenuUid, true);
            bool bDalej = true;
            bool bUdalost = MenuEvent != null && m_Prepusti(BoEventTypes.et_MENU_CLICK, "");
            if (bUdalost)
            {
                foreach (_IApplicationEvents_MenuEventEventHandler d in MenuEvent.GetInvocationList())
                {
                    MenuEvent e = ev;
                    bool b;
                    d(ref e, out b);
                    if (!b) bDalej = false;
                }
            }
            // the client's own entry does its own job between the two events: it opens its form
            string sTyp;
            if (bDalej && c_dicMenuFormulare.TryGetValue(a_sMenuUid, out sTyp)) m_OtvorFormular(sTyp);
            if (bUdalost)
            {
                if (bDalej)
                {
                    ev = new MenuEvent(a_sMenuUid, false);
                    foreach (_IApplicationEvents_MenuEventEventHandler d in MenuEvent.GetInvocationList())
                    {
                        MenuEvent e = ev;
                        bool b;
                        d(ref e, out b);
                    }
                }
            }
            return bDalej;
        }

        private bool m_VyvolajPraveTlacidlo(Form a_oForm, ContextMenuInfo a_info)
        {
            if (RightClickEvent == null || !m_Prepusti(BoEventTypes.et_RIGHT_CLICK, a_oForm.TypeEx)) return true;
            bool bDalej = true;
            foreach (_IApplicationEvents_RightClickEventEventHandler d in RightClickEvent.GetInvocationList())
            {
                ContextMenuInfo e = a_info;
                bool b;
                d(ref e, out b);
                if (a_info.BeforeAction && !b) bDalej = false;
            }
            return bDalej;
        }

        #endregion
    }

    public class StatusBar
    {
        private readonly ApplicationClass _app;

        internal StatusBar(ApplicationClass a_app) { _app = a_app; }

        public string p_Text { get; private set; } = "";
        public BoStatusBarMessageType p_Typ { get; private set; }

        public void SetText(string Text, BoMessageTime Seconds = BoMessageTime.bmt_Medium, BoStatusBarMessageType Type = BoStatusBarMessageType.smt_Error)
        {
            p_Text = Text ?? "";
            p_Typ = Type;
            _app.p_StavovyRiadok.Add(p_Text);
            string sTyp = Type == BoStatusBarMessageType.smt_Error ? "chyba" : Type == BoStatusBarMessageType.smt_Warning ? "varovanie" : Type == BoStatusBarMessageType.smt_Success ? "ok" : "";
            _app.m_Pis("[stavový riadok" + (sTyp != "" ? " " + sTyp : "") + "] " + p_Text);
        }
    }

    public class Desktop
    {
        internal Desktop() { }
        public int Width { get; set; } = 1280;
    }

    public class EventFilters
    {
        private readonly List<EventFilter> _zoznam = new List<EventFilter>();

        internal EventFilters() { }

        public int Count { get { return _zoznam.Count; } }

        public EventFilter Add(BoEventTypes EventType)
        {
            EventFilter f = m_Najdi(EventType);
            if (f != null) return f;
            f = new EventFilter(EventType);
            _zoznam.Add(f);
            return f;
        }

        public EventFilter Item(object Index)
        {
            if (Index is BoEventTypes)
            {
                EventFilter f = m_Najdi((BoEventTypes)Index);
                if (f == null) throw new InvalidOperationException("EventFilters - Item not found [" + Index + "]");
                return f;
            }
            return _zoznam[Convert.ToInt32(Index)];
        }

        internal EventFilter m_Najdi(BoEventTypes a_eTyp)
        {
            return _zoznam.Find(f => f.EventType == a_eTyp);
        }
    }

    public class EventFilter
    {
        private readonly List<string> _typy = new List<string>();

        internal EventFilter(BoEventTypes a_eTyp) { EventType = a_eTyp; }

        internal BoEventTypes EventType { get; private set; }

        public void AddEx(string FormType)
        {
            if (!_typy.Contains(FormType)) _typy.Add(FormType);
        }

        internal bool m_Obsahuje(string a_sTyp)
        {
            return _typy.Count == 0 || _typy.Contains(a_sTyp ?? "");
        }
    }

    public interface IChooseFromListEvent
    {
        string ChooseFromListUID { get; }
        DataTable SelectedObjects { get; }
        bool BeforeAction { get; }
    }

    public class ItemEvent
    {
        internal ItemEvent(Form a_oForm, string a_sItemUid, BoEventTypes a_eTyp, bool a_bPred, bool a_bZmena, int a_iRiadok, string a_sStlpec)
        {
            FormUID = a_oForm.UniqueID;
            FormTypeEx = a_oForm.TypeEx;
            FormMode = (int)a_oForm.Mode;
            ItemUID = a_sItemUid ?? "";
            ColUID = a_sStlpec ?? "";
            Row = a_iRiadok;
            EventType = a_eTyp;
            BeforeAction = a_bPred;
            ItemChanged = a_bZmena;
        }

        public string FormUID { get; private set; }
        public string FormTypeEx { get; private set; }
        public int FormMode { get; private set; }
        public string ItemUID { get; private set; }
        public string ColUID { get; private set; }
        public int Row { get; private set; }
        public BoEventTypes EventType { get; private set; }
        public bool BeforeAction { get; private set; }
        public bool ItemChanged { get; private set; }
    }

    public class MenuEvent
    {
        internal MenuEvent(string a_sUid, bool a_bPred)
        {
            MenuUID = a_sUid;
            BeforeAction = a_bPred;
        }

        public string MenuUID { get; private set; }
        public bool BeforeAction { get; private set; }
    }

    public class ContextMenuInfo
    {
        internal ContextMenuInfo(string a_sFormUid, string a_sItemUid, int a_iRiadok, bool a_bPred)
        {
            FormUID = a_sFormUid;
            ItemUID = a_sItemUid ?? "";
            Row = a_iRiadok;
            BeforeAction = a_bPred;
        }

        public string FormUID { get; private set; }
        public string ItemUID { get; private set; }
        public int Row { get; private set; }
        public bool BeforeAction { get; private set; }
    }
}
