// Stand-in of the ERP client's UI API (SAPbouiCOM): forms, their item collection, items, data
// sources (user, database, data tables), choose-from-lists and their conditions, in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SAPbouiCOM
{
    public class FormCreationParams
    {
        internal FormCreationParams() { }
        public string UniqueID { get; set; } = "";
        public string FormType { get; set; } = "";
        public BoFormBorderStyle BorderStyle { get; set; } = BoFormBorderStyle.fbs_Fixed;
        public string XmlData { get; set; } = "";
    }

    public class Forms : IEnumerable
    {
        private readonly ApplicationClass _app;
        private readonly List<Form> _zoznam = new List<Form>();
        internal Form _aktivny;

        internal Forms(ApplicationClass a_app) { _app = a_app; }

        public int Count { get { return _zoznam.Count; } }

        public Form ActiveForm
        {
            get
            {
                if (_aktivny == null) throw new InvalidOperationException("Forms - No active form");
                return _aktivny;
            }
        }

        public Form Item(object Index)
        {
            if (Index is string)
            {
                Form f = m_Najdi((string)Index);
                if (f == null) throw new InvalidOperationException("Form - Invalid Form [" + Index + "]");
                return f;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        public Form AddEx(FormCreationParams creationPackage)
        {
            if (!string.IsNullOrEmpty(creationPackage.XmlData))
            {
                return FormXml.m_NacitajFormular(_app, creationPackage.XmlData, creationPackage.UniqueID, creationPackage.FormType);
            }
            string sUid = string.IsNullOrEmpty(creationPackage.UniqueID) ? _app.m_NoveUid() : creationPackage.UniqueID;
            return m_Pridaj(sUid, creationPackage.FormType, "");
        }

        public IEnumerator GetEnumerator() { return _zoznam.ToArray().GetEnumerator(); }

        internal Form m_Najdi(string a_sUid)
        {
            return _zoznam.Find(f => f.UniqueID == a_sUid);
        }

        internal Form m_Pridaj(string a_sUid, string a_sTyp, string a_sTitulok, bool a_bNacitany = true)
        {
            if (m_Najdi(a_sUid) != null) throw new InvalidOperationException("Form - Already exists [" + a_sUid + "]");
            Form f = new Form(_app, a_sUid, a_sTyp ?? "", a_sTitulok ?? "");
            _zoznam.Add(f);
            _aktivny = f;
            if (a_bNacitany) m_Nacitany(f);
            return f;
        }

        /// <summary>The form is built: FORM_LOAD goes out.</summary>
        internal void m_Nacitany(Form a_f)
        {
            _app.m_UdalostPolozky(a_f, "", BoEventTypes.et_FORM_LOAD, false, -1, "", null);
        }

        internal void m_Odober(Form a_f)
        {
            _zoznam.Remove(a_f);
            if (_aktivny == a_f) _aktivny = _zoznam.Count > 0 ? _zoznam[_zoznam.Count - 1] : null;
        }
    }

    public class Form
    {
        private readonly ApplicationClass _app;
        private bool _bVisible;
        private int _iFreeze;
        private string _sActiveItem = "";
        private BoFormMode _eMode = BoFormMode.fm_OK_MODE;

        internal Form(ApplicationClass a_app, string a_sUid, string a_sTyp, string a_sTitulok)
        {
            _app = a_app;
            UniqueID = a_sUid;
            TypeEx = a_sTyp;
            Title = a_sTitulok;
            Items = new Items(this);
            DataSources = new DataSources(this);
            ChooseFromLists = new ChooseFromListCollection(this);
        }

        internal ApplicationClass p_App { get { return _app; } }

        /// <summary>One of the client's own forms: its screen is not rebuilt, so it holds whatever item a caller asks for.</summary>
        internal bool p_Klienta { get; set; }

        public string UniqueID { get; private set; }
        public string TypeEx { get; private set; }
        public string Title { get; set; }
        public int Left { get; set; }
        public int Top { get; set; }
        /// <summary>
        /// Width and Height are internal in this stub, while the client's Form exposes both
        /// publicly, so callers can resize only through ClientWidth and ClientHeight.
        /// </summary>
        internal int Width { get; set; } = 400;
        internal int Height { get; set; } = 300;
        public int ClientWidth { get { return Width - 16; } set { Width = value + 16; } }
        public int ClientHeight { get { return Height - 38; } set { Height = value + 38; } }
        public int PaneLevel { get; set; }
        public Items Items { get; private set; }
        public DataSources DataSources { get; private set; }
        public ChooseFromListCollection ChooseFromLists { get; private set; }

        public BoFormMode Mode
        {
            get { return _eMode; }
            set { _eMode = value; }
        }

        public bool Visible
        {
            get { return _bVisible; }
            set
            {
                if (value && !_bVisible) _app.m_Pis("[formulár " + UniqueID + " typ " + TypeEx + "] " + Title);
                _bVisible = value;
            }
        }

        public bool Selected { get { return _app.Forms._aktivny == this; } }

        public string ActiveItem
        {
            get { return _sActiveItem; }
            set
            {
                Items.Item(value);
                _sActiveItem = value;
            }
        }

        public void Select()
        {
            _app.Forms._aktivny = this;
        }

        public void Freeze(bool newVal)
        {
            // The counter changes nothing else in this stub, unlike the client, which stops
            // redrawing the form while it is frozen.
            _iFreeze += newVal ? 1 : (_iFreeze > 0 ? -1 : 0);
        }

        private readonly Dictionary<string, bool> _menuFormulara = new Dictionary<string, bool>();

        /// <summary>Enables or disables one of the client's menu entries (toolbar) while the form is active.</summary>
        public void EnableMenu(string MenuUID, bool EnableFlag)
        {
            // The flag is only stored in this stub, which changes no menu entry, while the client
            // enables or disables the entry.
            _menuFormulara[MenuUID] = EnableFlag;
        }

        /// <summary>
        /// Does nothing in this stub, while the client redraws the form.
        /// </summary>
        public void Update() { }

        /// <summary>Closes the form: FORM_CLOSE (which may be stopped), then FORM_UNLOAD; the form is gone.</summary>
        public void Close()
        {
            if (_app.Forms.m_Najdi(UniqueID) == null) throw new InvalidOperationException("Form - Invalid Form [" + UniqueID + "]");
            ItemEvent ev = new ItemEvent(this, "", BoEventTypes.et_FORM_CLOSE, true, false, -1, "");
            if (!_app.m_VyvolajPolozku(ev)) return;
            _app.m_VyvolajPolozku(new ItemEvent(this, "", BoEventTypes.et_FORM_CLOSE, false, false, -1, ""));
            _app.m_VyvolajPolozku(new ItemEvent(this, "", BoEventTypes.et_FORM_UNLOAD, true, false, -1, ""));
            _app.Forms.m_Odober(this);
            _bVisible = false;
            _app.m_Pis("[zatvorený formulár " + UniqueID + "]");
            _app.m_VyvolajPolozku(new ItemEvent(this, "", BoEventTypes.et_FORM_UNLOAD, false, false, -1, ""));
        }

        public string GetAsXML()
        {
            return FormXml.m_Zapis(this);
        }

        /// <summary>A plain text picture of the form for a console host: title, mode and items with values.</summary>
        public string m_Opis()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("Formulár " + UniqueID + " (typ " + TypeEx + ", režim " + Mode + (_sActiveItem != "" ? ", aktívna položka " + _sActiveItem : "") + "): " + Title);
            foreach (Item it in Items)
            {
                string sHodnota = it.m_Popis();
                sb.AppendLine("  " + it.UniqueID + " [" + it.Type + (it.Visible ? "" : ", skrytá") + (it.Enabled ? "" : ", nedostupná") + "]" + (sHodnota != "" ? " " + sHodnota : ""));
            }
            return sb.ToString();
        }
    }

    public class Items : IEnumerable
    {
        private readonly Form _form;
        private readonly List<Item> _zoznam = new List<Item>();

        internal Items(Form a_form) { _form = a_form; }

        public int Count { get { return _zoznam.Count; } }

        public Item Item(object Index)
        {
            if (Index is string)
            {
                Item it = _zoznam.Find(i => i.UniqueID == (string)Index);
                if (it == null && _form.p_Klienta) it = Add((string)Index, BoFormItemTypes.it_EDIT);
                if (it == null) throw new InvalidOperationException("Item - Invalid item [" + Index + "] on form " + _form.UniqueID);
                return it;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        public Item Add(string UniqueID, BoFormItemTypes Type)
        {
            if (_zoznam.Exists(i => i.UniqueID == UniqueID)) throw new InvalidOperationException("Item - Already exists [" + UniqueID + "]");
            Item it = new Item(_form, UniqueID, Type);
            _zoznam.Add(it);
            return it;
        }

        internal bool m_Existuje(string a_sUid)
        {
            return _zoznam.Exists(i => i.UniqueID == a_sUid);
        }

        public IEnumerator GetEnumerator() { return _zoznam.ToArray().GetEnumerator(); }
    }

    /// <summary>What a caller casts an item to, to click it.</summary>
    public interface IItem
    {
        void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular);
    }

    public class Item : IItem
    {
        private readonly Form _form;
        private readonly object _specific;

        internal Item(Form a_form, string a_sUid, BoFormItemTypes a_eTyp)
        {
            _form = a_form;
            UniqueID = a_sUid;
            Type = a_eTyp;
            switch (a_eTyp)
            {
                case BoFormItemTypes.it_EDIT:
                case BoFormItemTypes.it_EXTEDIT: _specific = new EditText(this); break;
                case BoFormItemTypes.it_COMBO_BOX: _specific = new ComboBox(this); break;
                case BoFormItemTypes.it_BUTTON: _specific = new Button(); break;
                case BoFormItemTypes.it_STATIC: _specific = new StaticText(this); break;
                case BoFormItemTypes.it_CHECK_BOX: _specific = new CheckBox(this); break;
                case BoFormItemTypes.it_FOLDER: _specific = new Folder(); break;
                case BoFormItemTypes.it_MATRIX: _specific = new Matrix(this); break;
                case BoFormItemTypes.it_GRID: _specific = new Grid(); break;
                default: _specific = new Rectangle(); break;
            }
            Width = 80;
            Height = 14;
        }

        internal Form p_Form { get { return _form; } }

        public string UniqueID { get; private set; }
        public BoFormItemTypes Type { get; private set; }
        public object Specific { get { return _specific; } }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;
        public int FromPane { get; set; }
        public int ToPane { get; set; }
        public bool DisplayDesc { get; set; }
        public string LinkTo { get; set; } = "";
        public bool AffectsFormMode { get; set; } = true;

        /// <summary>
        /// The user's click: CLICK, then for a button, folder or check box ITEM_PRESSED with what
        /// the client does on its own (check box toggles, folder opens, "1" confirms or closes,
        /// "2" closes).
        /// </summary>
        public void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular)
        {
            if (!Enabled || !Visible) throw new InvalidOperationException("Item - Can't set focus [" + UniqueID + "]");
            ApplicationClass app = _form.p_App;
            if (!app.m_UdalostPolozky(_form, UniqueID, BoEventTypes.et_CLICK, false, -1, "", null)) return;
            if (_form.Items.m_Existuje(UniqueID) && (Type == BoFormItemTypes.it_EDIT || Type == BoFormItemTypes.it_EXTEDIT || Type == BoFormItemTypes.it_COMBO_BOX))
            {
                _form.ActiveItem = UniqueID;
            }
            switch (Type)
            {
                case BoFormItemTypes.it_BUTTON:
                case BoFormItemTypes.it_FOLDER:
                case BoFormItemTypes.it_CHECK_BOX:
                case BoFormItemTypes.it_OPTION_BUTTON:
                case BoFormItemTypes.it_LINKED_BUTTON:
                    m_Stlac();
                    break;
            }
        }

        private void m_Stlac()
        {
            ApplicationClass app = _form.p_App;
            BoFormMode eRezim = _form.Mode;
            bool bZmena = Type == BoFormItemTypes.it_CHECK_BOX;
            ItemEvent ev = new ItemEvent(_form, UniqueID, BoEventTypes.et_ITEM_PRESSED, true, bZmena, -1, "");
            if (!app.m_VyvolajPolozku(ev)) return;
            switch (Type)
            {
                case BoFormItemTypes.it_CHECK_BOX:
                    CheckBox cb = (CheckBox)_specific;
                    cb.Checked = !cb.Checked;
                    if (AffectsFormMode && _form.Mode == BoFormMode.fm_OK_MODE) _form.Mode = BoFormMode.fm_UPDATE_MODE;
                    break;
                case BoFormItemTypes.it_FOLDER:
                    ((Folder)_specific).Select();
                    break;
            }
            app.m_VyvolajPolozku(new ItemEvent(_form, UniqueID, BoEventTypes.et_ITEM_PRESSED, false, bZmena, -1, ""));
            if (Type == BoFormItemTypes.it_BUTTON && app.Forms.m_Najdi(_form.UniqueID) != null)
            {
                if (UniqueID == "2" || (UniqueID == "1" && eRezim == BoFormMode.fm_OK_MODE))
                {
                    _form.Close();
                }
                else if (UniqueID == "1" && (eRezim == BoFormMode.fm_UPDATE_MODE || eRezim == BoFormMode.fm_ADD_MODE))
                {
                    _form.Mode = BoFormMode.fm_OK_MODE;
                }
            }
        }

        internal string m_Hodnota()
        {
            if (_specific is EditText) return ((EditText)_specific).Value;
            if (_specific is ComboBox)
            {
                ValidValue v = ((ComboBox)_specific).Selected;
                return v == null ? "" : v.Value;
            }
            if (_specific is CheckBox) return ((CheckBox)_specific).m_Hodnota();
            return "";
        }

        internal void m_NastavHodnotu(string a_sHodnota)
        {
            if (_specific is EditText) ((EditText)_specific).Value = a_sHodnota;
            else if (_specific is ComboBox) ((ComboBox)_specific).Select(a_sHodnota, BoSearchKey.psk_ByValue);
            else if (_specific is CheckBox) ((CheckBox)_specific).m_NastavHodnotu(a_sHodnota);
            else throw new InvalidOperationException("Item - no value [" + UniqueID + "]");
        }

        internal string m_Popis()
        {
            if (_specific is EditText) return "= \"" + ((EditText)_specific).Value + "\"";
            if (_specific is ComboBox)
            {
                ValidValue v = ((ComboBox)_specific).Selected;
                return "= \"" + (v == null ? "" : v.Value) + "\" (" + ((ComboBox)_specific).ValidValues.Count + " hodnôt)";
            }
            if (_specific is CheckBox) return ((CheckBox)_specific).Caption + " = " + ((CheckBox)_specific).m_Hodnota();
            if (_specific is Button) return "\"" + ((Button)_specific).Caption + "\"";
            if (_specific is StaticText) return "\"" + ((StaticText)_specific).Caption + "\"";
            if (_specific is Folder) return "\"" + ((Folder)_specific).Caption + "\"";
            if (_specific is Grid) return ((Grid)_specific).Rows.Count + " riadkov";
            if (_specific is Matrix) return ((Matrix)_specific).RowCount + " riadkov";
            return "";
        }
    }

    public class DataSources
    {
        internal DataSources(Form a_form)
        {
            UserDataSources = new UserDataSources(a_form);
            DBDataSources = new DBDataSources(a_form);
            DataTables = new DataTables(a_form);
        }

        public UserDataSources UserDataSources { get; private set; }
        public DBDataSources DBDataSources { get; private set; }
        public DataTables DataTables { get; private set; }
    }

    public class UserDataSources
    {
        private readonly Form _form;
        private readonly List<UserDataSource> _zoznam = new List<UserDataSource>();

        internal UserDataSources(Form a_form) { _form = a_form; }

        public UserDataSource Add(string UID, BoDataType DataType, int Length = 0)
        {
            if (m_Najdi(UID) != null) throw new InvalidOperationException("UserDataSource - Already exists [" + UID + "]");
            UserDataSource u = new UserDataSource(UID, DataType, Length);
            _zoznam.Add(u);
            return u;
        }

        public UserDataSource Item(object Index)
        {
            if (Index is string)
            {
                UserDataSource u = m_Najdi((string)Index);
                if (u == null) throw new InvalidOperationException("UserDataSource - not found [" + Index + "] on form " + _form.UniqueID);
                return u;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        internal UserDataSource m_Najdi(string a_sUid)
        {
            return _zoznam.Find(u => u.UID == a_sUid);
        }
    }

    public class UserDataSource
    {
        private string _sHodnota = "";

        internal UserDataSource(string a_sUid, BoDataType a_eTyp, int a_iDlzka)
        {
            UID = a_sUid;
            DataType = a_eTyp;
            Length = a_iDlzka;
        }

        /// <summary>
        /// UID and DataType are internal in this stub, while the client's UserDataSource exposes
        /// them publicly.
        /// </summary>
        internal string UID { get; private set; }
        internal BoDataType DataType { get; private set; }
        public int Length { get; private set; }

        /// <summary>The value; longer text than the source holds is cut, as the client does.</summary>
        public string ValueEx
        {
            get { return _sHodnota; }
            set
            {
                string s = value ?? "";
                if (Length > 0 && s.Length > Length && (DataType == BoDataType.dt_SHORT_TEXT || DataType == BoDataType.dt_LONG_TEXT)) s = s.Substring(0, Length);
                _sHodnota = s;
            }
        }
    }

    public class DBDataSources
    {
        private readonly Form _form;
        private readonly List<DBDataSource> _zoznam = new List<DBDataSource>();

        internal DBDataSources(Form a_form) { _form = a_form; }

        public DBDataSource Add(string TableName)
        {
            DBDataSource d = m_Najdi(TableName);
            if (d != null) return d;
            d = new DBDataSource(TableName);
            _zoznam.Add(d);
            return d;
        }

        public DBDataSource Item(object Index)
        {
            if (Index is string)
            {
                DBDataSource d = m_Najdi((string)Index);
                if (d == null) throw new InvalidOperationException("DBDataSource - not found [" + Index + "] on form " + _form.UniqueID);
                return d;
            }
            int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
            if (i < 0 || i >= _zoznam.Count) throw new InvalidOperationException("DBDataSource - Index out of range [" + i + "] on form " + _form.UniqueID);
            return _zoznam[i];
        }

        internal DBDataSource m_Najdi(string a_sTabulka)
        {
            return _zoznam.Find(d => string.Equals(d.TableName, a_sTabulka, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>Rows of one table as the form holds them; values kept as the text the client shows.</summary>
    public class DBDataSource
    {
        private readonly List<Dictionary<string, string>> _riadky = new List<Dictionary<string, string>>();

        internal DBDataSource(string a_sTabulka) { TableName = a_sTabulka; }

        /// <summary>
        /// TableName and Size are internal in this stub, while the client's DBDataSource exposes
        /// both publicly, so callers outside cannot count rows through Size.
        /// </summary>
        internal string TableName { get; private set; }
        internal int Size { get { return _riadky.Count; } }
        public int Offset { get; set; }

        public string GetValue(object Index, int RecordNumber)
        {
            if (RecordNumber < 0 || RecordNumber >= _riadky.Count) throw new InvalidOperationException("DBDataSource " + TableName + " - Row out of range [" + RecordNumber + "]");
            string s;
            return _riadky[RecordNumber].TryGetValue(Convert.ToString(Index, CultureInfo.InvariantCulture), out s) ? s : "";
        }

        public void SetValue(object Index, int RecordNumber, string NewVal)
        {
            while (_riadky.Count <= RecordNumber) _riadky.Add(new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase));
            _riadky[RecordNumber][Convert.ToString(Index, CultureInfo.InvariantCulture)] = NewVal ?? "";
        }

    }

    public class DataTables
    {
        private readonly Form _form;
        private readonly List<DataTable> _zoznam = new List<DataTable>();

        internal DataTables(Form a_form) { _form = a_form; }

        public DataTable Add(string UID)
        {
            if (_zoznam.Exists(d => d.UniqueID == UID)) throw new InvalidOperationException("DataTable - Already exists [" + UID + "]");
            DataTable d = new DataTable(_form.p_App, UID);
            _zoznam.Add(d);
            return d;
        }

        /// <summary>
        /// Internal in this stub, while the client's DataTables.Item is public, so callers outside
        /// cannot look a table up by uid or index.
        /// </summary>
        internal DataTable Item(object Index)
        {
            if (Index is string)
            {
                DataTable d = _zoznam.Find(x => x.UniqueID == (string)Index);
                if (d == null) throw new InvalidOperationException("DataTable - not found [" + Index + "]");
                return d;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }
    }

    public class ChooseFromListCreationParams
    {
        internal ChooseFromListCreationParams() { }
        public string UniqueID { get; set; } = "";
        public string ObjectType { get; set; } = "";
        public bool MultiSelection { get; set; }
    }

    public class ChooseFromListCollection : IEnumerable
    {
        private readonly Form _form;
        private readonly List<ChooseFromList> _zoznam = new List<ChooseFromList>();

        internal ChooseFromListCollection(Form a_form) { _form = a_form; }

        public int Count { get { return _zoznam.Count; } }

        public ChooseFromList Add(ChooseFromListCreationParams creationPackage)
        {
            if (_zoznam.Exists(c => c.UniqueID == creationPackage.UniqueID)) throw new InvalidOperationException("ChooseFromList - Already exists [" + creationPackage.UniqueID + "]");
            // ObjectType and MultiSelection from the creation params are not kept in this stub,
            // while the client opens the list for that object type and selection mode.
            ChooseFromList c2 = new ChooseFromList(creationPackage.UniqueID);
            _zoznam.Add(c2);
            return c2;
        }

        public IEnumerator GetEnumerator() { return _zoznam.GetEnumerator(); }
    }

    public class ChooseFromList
    {
        private Conditions _podmienky = new Conditions();

        internal ChooseFromList(string a_sUid)
        {
            UniqueID = a_sUid;
        }

        public string UniqueID { get; private set; }

        public Conditions GetConditions()
        {
            return _podmienky.m_Kopia();
        }

        public void SetConditions(Conditions oConditions)
        {
            _podmienky = oConditions == null ? new Conditions() : oConditions.m_Kopia();
        }
    }

    public class Conditions
    {
        private readonly List<Condition> _zoznam = new List<Condition>();

        internal Conditions() { }

        public Condition Add()
        {
            Condition c = new Condition();
            _zoznam.Add(c);
            return c;
        }

        public Condition Item(object Index)
        {
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        internal Conditions m_Kopia()
        {
            Conditions k = new Conditions();
            foreach (Condition c in _zoznam)
            {
                Condition n = k.Add();
                n.Alias = c.Alias;
                n.Operation = c.Operation;
                n.CondVal = c.CondVal;
            }
            return k;
        }
    }

    public class Condition
    {
        internal Condition() { }
        public string Alias { get; set; } = "";
        public BoConditionOperation Operation { get; set; } = BoConditionOperation.co_EQUAL;
        public string CondVal { get; set; } = "";
    }
}
