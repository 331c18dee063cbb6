// Stand-in of the ERP client's UI API (SAPbouiCOM): the item controls (edit text, combo box,
// button, check box, static text, folder) and their data binding, in memory.
// A bound control keeps its value in the user data source or database data source it is bound to,
// as the client does; an unbound one keeps it itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SAPbouiCOM
{
    /// <summary>
    /// EditText, ComboBox and CheckBox read and write their value through an Ulozisko, which checks
    /// the control's DataBind on every access. When the control is bound and TableName is empty, it
    /// uses the form's user data source named by Alias. When TableName is set, it uses that
    /// database data source's Alias field at its current Offset, and reads give "" past the last
    /// row. When the control is unbound, or that source is not found, it uses its own string. A
    /// matrix cell uses UloziskoBunky instead, which passes each read and write to its Matrix by
    /// row and column. ComboBox maps the stored string to ValidValues, and CheckBox maps it to
    /// ValOn or ValOff.
    /// </summary>
    public class DataBind
    {
        internal DataBind() { }

        public bool DataBound { get; private set; }
        public string TableName { get; private set; } = "";
        public string Alias { get; private set; } = "";

        public void SetBound(bool Bound, string TableName = "", string Alias = "")
        {
            DataBound = Bound;
            this.TableName = TableName ?? "";
            this.Alias = Alias ?? "";
        }
    }

    /// <summary>Where a control's value lives: its own field or the data source it is bound to.</summary>
    internal class Ulozisko
    {
        private readonly Item _item;
        private readonly DataBind _vazba;
        private string _sHodnota = "";

        internal Ulozisko(Item a_item, DataBind a_vazba)
        {
            _item = a_item;
            _vazba = a_vazba;
        }

        internal virtual string m_Citaj()
        {
            if (_vazba != null && _vazba.DataBound && _item != null)
            {
                if (_vazba.TableName == "")
                {
                    UserDataSource u = _item.p_Form.DataSources.UserDataSources.m_Najdi(_vazba.Alias);
                    if (u != null) return u.ValueEx;
                }
                else
                {
                    DBDataSource d = _item.p_Form.DataSources.DBDataSources.m_Najdi(_vazba.TableName);
                    if (d != null) return d.Size > d.Offset ? d.GetValue(_vazba.Alias, d.Offset) : "";
                }
            }
            return _sHodnota;
        }

        internal virtual void m_Zapis(string a_sHodnota)
        {
            string s = a_sHodnota ?? "";
            if (_vazba != null && _vazba.DataBound && _item != null)
            {
                if (_vazba.TableName == "")
                {
                    UserDataSource u = _item.p_Form.DataSources.UserDataSources.m_Najdi(_vazba.Alias);
                    if (u != null) { u.ValueEx = s; return; }
                }
                else
                {
                    DBDataSource d = _item.p_Form.DataSources.DBDataSources.m_Najdi(_vazba.TableName);
                    if (d != null) { d.SetValue(_vazba.Alias, d.Offset, s); return; }
                }
            }
            _sHodnota = s;
        }
    }

    /// <summary>A matrix cell's place: the matrix keeps its values by row and column.</summary>
    internal class UloziskoBunky : Ulozisko
    {
        private readonly Matrix _matrix;
        private readonly string _sStlpec;
        private readonly int _iRiadok;

        internal UloziskoBunky(Matrix a_matrix, string a_sStlpec, int a_iRiadok) : base(null, null)
        {
            _matrix = a_matrix;
            _sStlpec = a_sStlpec;
            _iRiadok = a_iRiadok;
        }

        internal override string m_Citaj() { return _matrix.m_Bunka(_iRiadok, _sStlpec); }
        internal override void m_Zapis(string a_sHodnota) { _matrix.m_NastavBunku(_iRiadok, _sStlpec, a_sHodnota); }
    }

    public class EditText
    {
        private readonly Ulozisko _ulozisko;

        internal EditText(Item a_item)
        {
            DataBind = new DataBind();
            _ulozisko = new Ulozisko(a_item, DataBind);
        }

        internal EditText(Ulozisko a_ulozisko)
        {
            DataBind = new DataBind();
            _ulozisko = a_ulozisko;
        }

        public DataBind DataBind { get; private set; }
        public string Value { get { return _ulozisko.m_Citaj(); } set { _ulozisko.m_Zapis(value); } }
        public string ChooseFromListUID { get; set; } = "";
        public string ChooseFromListAlias { get; set; } = "";
    }

    public class ValidValue
    {
        internal ValidValue(string a_sHodnota, string a_sPopis)
        {
            Value = a_sHodnota;
            Description = a_sPopis;
        }

        public string Value { get; private set; }
        public string Description { get; private set; }
    }

    public class ValidValues : IEnumerable
    {
        private readonly List<ValidValue> _zoznam = new List<ValidValue>();

        internal ValidValues() { }

        public int Count { get { return _zoznam.Count; } }

        public ValidValue Add(string Value, string Description)
        {
            if (_zoznam.Exists(v => v.Value == Value)) throw new InvalidOperationException("ValidValues - Value already exists [" + Value + "]");
            ValidValue v2 = new ValidValue(Value ?? "", Description ?? "");
            _zoznam.Add(v2);
            return v2;
        }

        public ValidValue Item(object Index)
        {
            if (Index is string)
            {
                ValidValue v = _zoznam.Find(x => x.Value == (string)Index);
                if (v == null) throw new InvalidOperationException("ValidValues - not found [" + Index + "]");
                return v;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        public void Remove(object Index, BoSearchKey SearchKey = BoSearchKey.psk_Index)
        {
            _zoznam.Remove(m_Najdi(Index, SearchKey));
        }

        internal ValidValue m_Najdi(object a_oKluc, BoSearchKey a_eKluc)
        {
            switch (a_eKluc)
            {
                case BoSearchKey.psk_ByValue:
                    return _zoznam.Find(v => v.Value == Convert.ToString(a_oKluc, CultureInfo.InvariantCulture));
                case BoSearchKey.psk_ByDescription:
                    return _zoznam.Find(v => v.Description == Convert.ToString(a_oKluc, CultureInfo.InvariantCulture));
                default:
                    int i = Convert.ToInt32(a_oKluc, CultureInfo.InvariantCulture);
                    return (i >= 0 && i < _zoznam.Count) ? _zoznam[i] : null;
            }
        }

        internal void m_Vycisti() { _zoznam.Clear(); }

        public IEnumerator GetEnumerator() { return _zoznam.GetEnumerator(); }
    }

    public class ComboBox
    {
        private readonly Ulozisko _ulozisko;

        internal ComboBox(Item a_item)
        {
            Item = a_item;
            DataBind = new DataBind();
            ValidValues = new ValidValues();
            _ulozisko = new Ulozisko(a_item, DataBind);
        }

        internal Item Item { get; private set; }
        public DataBind DataBind { get; private set; }
        public ValidValues ValidValues { get; private set; }
        public BoExpandType ExpandType { get; set; } = BoExpandType.et_ValueOnly;

        /// <summary>The chosen value; null when none is chosen or the value is not among the valid ones.</summary>
        public ValidValue Selected
        {
            get
            {
                string s = _ulozisko.m_Citaj();
                return ValidValues.m_Najdi(s, BoSearchKey.psk_ByValue) ?? (s == "" ? null : new ValidValue(s, ""));
            }
        }

        public string Value { get { return _ulozisko.m_Citaj(); } }

        public void Select(object Index, BoSearchKey SearchKey = BoSearchKey.psk_Index)
        {
            ValidValue v = ValidValues.m_Najdi(Index, SearchKey);
            if (v == null)
            {
                // The client accepts an empty value only when it is among the valid values; any
                // other missing value is an error.
                throw new InvalidOperationException("ComboBox - Value not found [" + Index + "] in " + (Item != null ? Item.UniqueID : ""));
            }
            _ulozisko.m_Zapis(v.Value);
        }
    }

    public class Button
    {
        internal Button() { }
        public string Caption { get; set; } = "";
    }

    public class StaticText
    {
        internal StaticText(Item a_item) { Item = a_item; }
        public Item Item { get; private set; }
        public string Caption { get; set; } = "";
    }

    public class CheckBox
    {
        private readonly Ulozisko _ulozisko;

        internal CheckBox(Item a_item)
        {
            Item = a_item;
            DataBind = new DataBind();
            _ulozisko = new Ulozisko(a_item, DataBind);
        }

        public Item Item { get; private set; }
        public DataBind DataBind { get; private set; }
        public string Caption { get; set; } = "";
        public string ValOn { get; set; } = "Y";
        public string ValOff { get; set; } = "N";

        public bool Checked
        {
            get { return _ulozisko.m_Citaj() == ValOn; }
            set { _ulozisko.m_Zapis(value ? ValOn : ValOff); }
        }

        internal string m_Hodnota()
        {
            string s = _ulozisko.m_Citaj();
            return s == ValOn ? ValOn : ValOff;
        }

        internal void m_NastavHodnotu(string a_sHodnota)
        {
            _ulozisko.m_Zapis(a_sHodnota == ValOn ? ValOn : ValOff);
        }
    }

    /// <summary>
    /// Caption is internal and Select has an empty body here, unlike the client's Folder, where
    /// Caption is public and Select makes this folder the selected one.
    /// </summary>
    public class Folder
    {
        internal Folder() { }

        internal string Caption { get; set; } = "";

        /// <summary>Opens this folder (nothing in the project asks which folder is open).</summary>
        public void Select() { }
    }

    /// <summary>Frames, pictures, linked buttons and the like: no content of their own.</summary>
    public class Rectangle
    {
        internal Rectangle() { }
    }
}
