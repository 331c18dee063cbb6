// Replacement of the maker's add-on framework (CALLAZA.Base.Form, .Matrix): the base of a
// segment's form object, its items and matrices. The add-on creates the client's form from the
// form definition and hands it here (m_Pripoj): every item of the form becomes a CALLAZA_Item; an
// item bound to a database data source ("@TABLE".U_FIELD or .Code) stands for that field of the
// user table, which is how the form's records are read and written (see CALLAZA_FormDataSupply
// and CALLAZA_FormDataProcess). The client's events reach the form object through the add-on and
// go to the handler of their kind: CALLAZA_m_<EVENT>_BeforeAction<TRUE|FALSE>.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;

namespace CALLAZA.Base.Form
{
    public class CALLAZA_Form
    {
        protected string callaza_i_sFormName = "";
        protected string callaza_i_sErrMsg = "";
        protected string callaza_i_sUserTableName = "";
        protected string callaza_i_sItemUID = "";
        protected Hashtable callaza_i_htResize = new Hashtable();
        protected bool callaza_i_bLoad;
        protected bool callaza_i_bResize;
        protected bool callaza_i_bThread;

        private readonly CALLAZA.Base.AddOn.CALLAZA_AddOn _segment;

        public CALLAZA_Form(CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
        {
            _segment = callaza_a_clsAddOn;
            CALLAZA_p_FormName = callaza_a_sFormName;
            CALLAZA_p_ParentObject = callaza_a_ParentObject;
            CALLAZA_p_SqlSourceFileName = callaza_a_clsAddOn.CALLAZA_p_SqlSourceDirectoryPath + callaza_a_sFormName + callaza_a_clsAddOn.CALLAZA_p_SqlSourceExtension;
            CALLAZA_p_AdditiveValues = new CALLAZA.Base.Record.CALLAZA_AdditiveValues();
            CALLAZA_p_Items = new CALLAZA_Items(this);
            CALLAZA_p_Matrixes = new CALLAZA.Base.Matrix.CALLAZA_Matrixes();
            CALLAZA_p_FormDataSupply = new CALLAZA.Base.FormDataSupply.CALLAZA_FormDataSupply(this);
            CALLAZA_p_FormDataProcess = new CALLAZA.Base.FormDataProcess.CALLAZA_FormDataProcess(this);
        }

        #region properties

        public string CALLAZA_p_FormName { get; private set; }
        public string CALLAZA_p_SqlSourceFileName { get; private set; }
        public object CALLAZA_p_ParentObject { get; private set; }
        public SAPbouiCOM.Application CALLAZA_p_SboApplication { get { return _segment.CALLAZA_p_SboApplication; } }

        /// <summary>The client's form of this object (none for the hook on the client's forms).</summary>
        public SAPbouiCOM.Form CALLAZA_p_SboForm { get; private set; }

        public CALLAZA_Items CALLAZA_p_Items { get; private set; }

        /// <summary>The items whose value the user changed since the values were last read.</summary>
        public CALLAZA_Items CALLAZA_p_ItemsChanged
        {
            get
            {
                CALLAZA_Items zmenene = new CALLAZA_Items(this);
                foreach (CALLAZA_Item it in CALLAZA_p_Items) if (it.CALLAZA_p_ValueChanged) zmenene.CALLAZA_m_Add(it);
                return zmenene;
            }
        }

        /// <summary>The item bound to the Code of the form's user table.</summary>
        public CALLAZA_Item CALLAZA_p_PrimaryKeyItem
        {
            get
            {
                foreach (CALLAZA_Item it in CALLAZA_p_Items)
                {
                    if (string.Equals(it.p_Tabulka, "@" + callaza_i_sUserTableName, StringComparison.OrdinalIgnoreCase) && it.p_Pole == "Code") return it;
                }
                throw new InvalidOperationException(CALLAZA_p_FormName + ": no item is bound to @" + callaza_i_sUserTableName + ".Code");
            }
        }

        /// <summary>The form that asked the client to open one of its forms (one for the segment's forms).</summary>
        public CALLAZA_Form CALLAZA_p_CallerForm
        {
            get { return _segment.p_VolajuciFormular; }
            set { _segment.p_VolajuciFormular = value; }
        }

        public CALLAZA.Base.Record.CALLAZA_AdditiveValues CALLAZA_p_AdditiveValues { get; private set; }
        public CALLAZA.Base.FormDataSupply.CALLAZA_FormDataSupply CALLAZA_p_FormDataSupply { get; private set; }
        public CALLAZA.Base.FormDataProcess.CALLAZA_FormDataProcess CALLAZA_p_FormDataProcess { get; private set; }
        public CALLAZA.Base.Matrix.CALLAZA_Matrixes CALLAZA_p_Matrixes { get; private set; }

        internal CALLAZA.Base.AddOn.CALLAZA_AddOn p_Segment { get { return _segment; } }
        internal string p_UzivatelskaTabulka { get { return callaza_i_sUserTableName; } }

        /// <summary>The hook on the client's forms: a form object named ...SAPFORM has no form of its own.</summary>
        internal bool p_JeHak { get { return CALLAZA_p_FormName.EndsWith("SAPFORM", StringComparison.OrdinalIgnoreCase); } }

        #endregion

        #region set-up (from the add-on)

        internal void m_Pripoj(SAPbouiCOM.Form a_sboForm)
        {
            CALLAZA_p_SboForm = a_sboForm;
            CALLAZA_p_Items = new CALLAZA_Items(this);
            Dictionary<string, string> popisy = new Dictionary<string, string>();
            foreach (SAPbouiCOM.Item it in a_sboForm.Items)
            {
                SAPbouiCOM.StaticText st = it.Specific as SAPbouiCOM.StaticText;
                if (st != null && it.LinkTo != "") popisy[it.LinkTo] = st.Caption;
            }
            foreach (SAPbouiCOM.Item it in a_sboForm.Items)
            {
                CALLAZA_Item ci = new CALLAZA_Item(this, it);
                string sPopis;
                ci.CALLAZA_p_MandatoryErrMsg = popisy.TryGetValue(it.UniqueID, out sPopis) ? sPopis + ":" : it.UniqueID + ":";
                ci.CALLAZA_p_Mandatory = m_PovinnePole(ci);
                CALLAZA_p_Items.CALLAZA_m_Add(ci);
                if (it.Specific is SAPbouiCOM.Matrix) CALLAZA_p_Matrixes.m_Pridaj(it.UniqueID, (SAPbouiCOM.Matrix)it.Specific);
            }
        }

        /// <summary>A field is mandatory when the segment's company structure says so.</summary>
        private bool m_PovinnePole(CALLAZA_Item a_it)
        {
            DataSet ds = _segment.CALLAZA_p_CompanyDataset;
            if (a_it.p_Tabulka == "" || a_it.p_Pole == "" || ds == null || !ds.Tables.Contains("Table")) return false;
            DataTable dt = ds.Tables["Table"];
            if (!dt.Columns.Contains("table") || !dt.Columns.Contains("field") || !dt.Columns.Contains("mandatory")) return false;
            foreach (DataRow r in dt.Rows)
            {
                if (string.Equals("@" + r["table"], a_it.p_Tabulka, StringComparison.OrdinalIgnoreCase)
                    && string.Equals("U_" + r["field"], a_it.p_Pole, StringComparison.OrdinalIgnoreCase))
                {
                    return r["mandatory"].ToString() == "Y";
                }
            }
            return false;
        }

        internal void m_NacitajFormular()
        {
            callaza_i_bLoad = true;
            CALLAZA_m_FormLoadEvent();
        }

        #endregion

        #region event handlers (the segment's forms override them)

        /// <summary>The form is built and about to be shown: the place to read its data.</summary>
        protected virtual void CALLAZA_m_FormLoadEvent() { }

        protected virtual void CALLAZA_m_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_CLICK_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_DOUBLE_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_VALIDATE_BeforeActionTRUE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_VALIDATE_BeforeActionFALSE(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref SAPbouiCOM.ContextMenuInfo ContextMenuInfo, out bool BubbleEvent) { BubbleEvent = true; }

        /// <summary>Hands an item event to the handler of its kind and phase.</summary>
        internal void m_Udalost(ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            bool bPred = pVal.BeforeAction;
            switch (pVal.EventType)
            {
                case SAPbouiCOM.BoEventTypes.et_CLICK:
                    if (bPred) CALLAZA_m_CLICK_BeforeActionTRUE(ref pVal, out BubbleEvent); else CALLAZA_m_CLICK_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_COMBO_SELECT:
                    if (!bPred) CALLAZA_m_COMBO_SELECT_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_DOUBLE_CLICK:
                    if (bPred) CALLAZA_m_DOUBLE_CLICK_BeforeActionTRUE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_FORM_CLOSE:
                    if (bPred) CALLAZA_m_FORM_CLOSE_BeforeActionTRUE(ref pVal, out BubbleEvent); else CALLAZA_m_FORM_CLOSE_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_FORM_LOAD:
                    if (!bPred) CALLAZA_m_FORM_LOAD_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_FORM_RESIZE:
                    if (!bPred) CALLAZA_m_FORM_RESIZE_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED:
                    if (bPred) CALLAZA_m_ITEM_PRESSED_BeforeActionTRUE(ref pVal, out BubbleEvent); else CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
                case SAPbouiCOM.BoEventTypes.et_VALIDATE:
                    if (bPred) CALLAZA_m_VALIDATE_BeforeActionTRUE(ref pVal, out BubbleEvent); else CALLAZA_m_VALIDATE_BeforeActionFALSE(ref pVal, out BubbleEvent);
                    break;
            }
        }

        internal void m_PraveTlacidlo(ref SAPbouiCOM.ContextMenuInfo eventInfo, out bool BubbleEvent)
        {
            if (eventInfo.BeforeAction) CALLAZA_m_RIGHT_CLICK_BeforeActionTRUE(ref eventInfo, out BubbleEvent);
            else CALLAZA_m_RIGHT_CLICK_BeforeActionFALSE(ref eventInfo, out BubbleEvent);
        }

        #endregion

        #region methods

        /// <summary>The client's toolbar entries for the form: find, add, first, previous, next, last.</summary>
        public void CALLAZA_m_SwitchToolBarIcons(bool callaza_a_bFind, bool callaza_a_bAdd, bool callaza_a_bFirst, bool callaza_a_bPrevious, bool callaza_a_bNext, bool callaza_a_bLast)
        {
            CALLAZA_p_SboForm.EnableMenu("1281", callaza_a_bFind);
            CALLAZA_p_SboForm.EnableMenu("1282", callaza_a_bAdd);
            CALLAZA_p_SboForm.EnableMenu("1290", callaza_a_bFirst);
            CALLAZA_p_SboForm.EnableMenu("1289", callaza_a_bPrevious);
            CALLAZA_p_SboForm.EnableMenu("1288", callaza_a_bNext);
            CALLAZA_p_SboForm.EnableMenu("1291", callaza_a_bLast);
        }

        public void CALLAZA_m_ModeOk()
        {
            CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_OK_MODE;
        }

        /// <summary>A form in OK mode turns to update mode (the user changed something).</summary>
        public void CALLAZA_m_ModeUpdate()
        {
            if (CALLAZA_p_SboForm.Mode == SAPbouiCOM.BoFormMode.fm_OK_MODE) CALLAZA_p_SboForm.Mode = SAPbouiCOM.BoFormMode.fm_UPDATE_MODE;
        }

        public void CALLAZA_m_SwitchItemEnable(string callaza_a_sItemUID, bool callaza_a_bEnable)
        {
            CALLAZA_p_SboForm.Items.Item(callaza_a_sItemUID).Enabled = callaza_a_bEnable;
        }

        /// <summary>
        /// Fills the combo box's valid values from a select: first column the value, second the
        /// description (the value when there is none); callaza_a_bEmpty puts an empty value first.
        /// </summary>
        public void CALLAZA_m_SetItemValidValuesDB(SAPbouiCOM.ComboBox callaza_a_sboComboBox, string callaza_a_sSelect, bool callaza_a_bEmpty)
        {
            while (callaza_a_sboComboBox.ValidValues.Count > 0) callaza_a_sboComboBox.ValidValues.Remove(0, SAPbouiCOM.BoSearchKey.psk_Index);
            if (callaza_a_bEmpty) callaza_a_sboComboBox.ValidValues.Add("", "");
            using (DataTable dt = _segment.CALLAZA_p_Bussiness.CALLAZA_m_GetDataTable(callaza_a_sSelect))
            {
                foreach (DataRow r in dt.Rows)
                {
                    string sHodnota = CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Text(r[0]);
                    string sPopis = dt.Columns.Count > 1 ? CALLAZA.Base.Bussiness.CALLAZA_Bussiness.m_Text(r[1]) : sHodnota;
                    bool bJe = false;
                    foreach (SAPbouiCOM.ValidValue v in callaza_a_sboComboBox.ValidValues) if (v.Value == sHodnota) { bJe = true; break; }
                    if (!bJe) callaza_a_sboComboBox.ValidValues.Add(sHodnota, sPopis);
                }
            }
        }

        /// <summary>Adds an entry to the client's context menu (menu 1280) while the user right-clicks.</summary>
        public void CALLAZA_m_CreateContextMenu(string callaza_a_sMenuUID, string callaza_a_sString, bool callaza_a_bEnabled)
        {
            SAPbouiCOM.Menus menus = CALLAZA_p_SboApplication.Menus.Item("1280").SubMenus;
            if (menus.Exists(callaza_a_sMenuUID)) return;
            SAPbouiCOM.MenuCreationParams p = (SAPbouiCOM.MenuCreationParams)CALLAZA_p_SboApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams);
            p.Type = SAPbouiCOM.BoMenuType.mt_STRING;
            p.UniqueID = callaza_a_sMenuUID;
            p.String = callaza_a_sString;
            p.Enabled = callaza_a_bEnabled;
            menus.AddEx(p);
        }

        public void CALLAZA_m_RemoveContextMenu(string callaza_a_sMenuUID)
        {
            if (CALLAZA_p_SboApplication.Menus.Exists(callaza_a_sMenuUID)) CALLAZA_p_SboApplication.Menus.RemoveEx(callaza_a_sMenuUID);
        }

        #endregion
    }

    /// <summary>One item of a segment's form and the field it stands for.</summary>
    public class CALLAZA_Item
    {
        private readonly CALLAZA_Form _form;

        internal CALLAZA_Item(CALLAZA_Form a_form, SAPbouiCOM.Item a_sboItem)
        {
            _form = a_form;
            CALLAZA_p_SboItem = a_sboItem;
            CALLAZA_p_MandatoryErrMsg = "";
            SAPbouiCOM.DataBind vazba = null;
            object spec = a_sboItem.Specific;
            if (spec is SAPbouiCOM.EditText) vazba = ((SAPbouiCOM.EditText)spec).DataBind;
            else if (spec is SAPbouiCOM.ComboBox) vazba = ((SAPbouiCOM.ComboBox)spec).DataBind;
            else if (spec is SAPbouiCOM.CheckBox) vazba = ((SAPbouiCOM.CheckBox)spec).DataBind;
            p_Tabulka = vazba != null && vazba.DataBound ? vazba.TableName : "";
            p_Pole = p_Tabulka != "" ? vazba.Alias : "";
        }

        public string CALLAZA_p_UID { get { return CALLAZA_p_SboItem.UniqueID; } }
        public SAPbouiCOM.Item CALLAZA_p_SboItem { get; private set; }
        public SAPbouiCOM.StaticText CALLAZA_p_SboStaticText { get { return (SAPbouiCOM.StaticText)CALLAZA_p_SboItem.Specific; } }
        public SAPbouiCOM.CheckBox CALLAZA_p_SboCheckBox { get { return (SAPbouiCOM.CheckBox)CALLAZA_p_SboItem.Specific; } }
        public bool CALLAZA_p_ValueChanged { get; set; }
        public bool CALLAZA_p_Mandatory { get; set; }
        public string CALLAZA_p_MandatoryErrMsg { get; set; }

        /// <summary>The user table ("@NAME") of the field the item stands for; "" when none.</summary>
        internal string p_Tabulka { get; private set; }
        /// <summary>The field ("U_NAME" or "Code") the item stands for; "" when none.</summary>
        internal string p_Pole { get; private set; }

        /// <summary>The value as the item holds it (a check box: its on or off value).</summary>
        public string CALLAZA_p_Value
        {
            get
            {
                object spec = CALLAZA_p_SboItem.Specific;
                if (spec is SAPbouiCOM.EditText) return ((SAPbouiCOM.EditText)spec).Value;
                if (spec is SAPbouiCOM.ComboBox) return ((SAPbouiCOM.ComboBox)spec).Value;
                if (spec is SAPbouiCOM.CheckBox) { SAPbouiCOM.CheckBox cb = (SAPbouiCOM.CheckBox)spec; return cb.Checked ? cb.ValOn : cb.ValOff; }
                return "";
            }
            set
            {
                // A bound item gets its value through its data source (a combo box then takes a
                // value that is not among its valid values yet); an unbound one directly.
                object spec = CALLAZA_p_SboItem.Specific;
                SAPbouiCOM.DataBind vazba = spec is SAPbouiCOM.EditText ? ((SAPbouiCOM.EditText)spec).DataBind
                    : spec is SAPbouiCOM.ComboBox ? ((SAPbouiCOM.ComboBox)spec).DataBind
                    : spec is SAPbouiCOM.CheckBox ? ((SAPbouiCOM.CheckBox)spec).DataBind : null;
                if (vazba != null && vazba.DataBound && spec is SAPbouiCOM.ComboBox)
                {
                    SAPbouiCOM.DataSources ds = _form.CALLAZA_p_SboForm.DataSources;
                    if (vazba.TableName == "") { ds.UserDataSources.Item(vazba.Alias).ValueEx = value ?? ""; return; }
                    SAPbouiCOM.DBDataSource db = ds.DBDataSources.Item(vazba.TableName);
                    db.SetValue(vazba.Alias, db.Offset, value ?? "");
                    return;
                }
                if (spec is SAPbouiCOM.EditText) ((SAPbouiCOM.EditText)spec).Value = value ?? "";
                else if (spec is SAPbouiCOM.ComboBox) ((SAPbouiCOM.ComboBox)spec).Select(value ?? "", SAPbouiCOM.BoSearchKey.psk_ByValue);
                else if (spec is SAPbouiCOM.CheckBox) { SAPbouiCOM.CheckBox cb = (SAPbouiCOM.CheckBox)spec; cb.Checked = value == cb.ValOn; }
                else throw new InvalidOperationException(_form.CALLAZA_p_FormName + ": item " + CALLAZA_p_UID + " holds no value");
            }
        }

        /// <summary>
        /// The value in the form the database keeps. The stand-in client shows values as the
        /// database keeps them (dates yyyyMMdd, numbers with a dot), so it is the item's value.
        /// </summary>
        public string CALLAZA_p_ValueConverted
        {
            get { return CALLAZA_p_Value; }
            set { CALLAZA_p_Value = value; }
        }

        /// <summary>The description of the chosen value of a combo box.</summary>
        public string CALLAZA_p_ComboDescription
        {
            get
            {
                SAPbouiCOM.ComboBox cb = CALLAZA_p_SboItem.Specific as SAPbouiCOM.ComboBox;
                if (cb == null || cb.Selected == null) return "";
                return cb.Selected.Description;
            }
        }
    }

    public class CALLAZA_Items : IEnumerable
    {
        private readonly List<CALLAZA_Item> _zoznam = new List<CALLAZA_Item>();

        public CALLAZA_Items(CALLAZA_Form callaza_a_clsForm) { }

        public CALLAZA_Item Item(string callaza_a_sItemUID)
        {
            CALLAZA_Item it = _zoznam.Find(x => x.CALLAZA_p_UID == callaza_a_sItemUID);
            if (it == null) throw new KeyNotFoundException("Item " + callaza_a_sItemUID + " not found");
            return it;
        }

        [IndexerName("CALLAZA_p_ItemByUID")]
        public CALLAZA_Item this[string callaza_a_sItemUID]
        {
            get { return Item(callaza_a_sItemUID); }
        }

        public void CALLAZA_m_Add(CALLAZA_Item callaza_a_clsItem)
        {
            _zoznam.Add(callaza_a_clsItem);
        }

        public IEnumerator GetEnumerator() { return _zoznam.GetEnumerator(); }
    }
}

namespace CALLAZA.Base.Matrix
{
    /// <summary>The matrices of a form by their item id.</summary>
    public class CALLAZA_Matrixes
    {
        private readonly Dictionary<string, CALLAZA_Matrix> _dic = new Dictionary<string, CALLAZA_Matrix>();

        internal CALLAZA_Matrixes() { }

        public CALLAZA_Matrix this[string callaza_a_sItemUID]
        {
            get
            {
                CALLAZA_Matrix m;
                if (!_dic.TryGetValue(callaza_a_sItemUID, out m)) throw new KeyNotFoundException("Matrix " + callaza_a_sItemUID + " not found");
                return m;
            }
        }

        internal void m_Pridaj(string a_sUid, SAPbouiCOM.Matrix a_mx)
        {
            _dic[a_sUid] = new CALLAZA_Matrix(a_mx);
        }
    }

    public class CALLAZA_Matrix
    {
        private readonly SAPbouiCOM.Matrix _mx;

        internal CALLAZA_Matrix(SAPbouiCOM.Matrix a_mx) { _mx = a_mx; }

        /// <summary>The cell's value (rows count from 1).</summary>
        public string CALLAZA_m_GetCellValue(string callaza_a_sColumnUID, int callaza_a_iRow)
        {
            return ((SAPbouiCOM.EditText)_mx.Columns.Item(callaza_a_sColumnUID).Cells.Item(callaza_a_iRow).Specific).Value;
        }
    }
}
