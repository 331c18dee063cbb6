// Stand-in of the ERP client's UI API (SAPbouiCOM): matrix, grid and data table, in memory.
// DataTable.ExecuteQuery hands its SQL to ApplicationClass.p_Dotaz (the client runs it against its
// company database; here the host or the framework supplies the way) and keeps the rows it gets.
// Matrix rows and cells count from 1, grid rows from 0, as in the client.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SAPbouiCOM
{
    #region Matrix

    public class Matrix
    {
        private readonly List<Dictionary<string, string>> _riadky = new List<Dictionary<string, string>>();
        private readonly List<int> _vybrane = new List<int>();

        internal Matrix(Item a_item)
        {
            Item = a_item;
            Columns = new Columns(this);
            CommonSetting = new CommonSetting();
        }

        internal Item Item { get; private set; }
        public Columns Columns { get; private set; }
        public CommonSetting CommonSetting { get; private set; }
        internal BoMatrixSelect SelectionMode { get; set; } = BoMatrixSelect.ms_Auto;
        public int RowCount { get { return _riadky.Count; } }

        public void AddRow(int RowCount = 1, int Position = -1)
        {
            for (int i = 0; i < RowCount; i++)
            {
                Dictionary<string, string> r = new Dictionary<string, string>(StringComparer.Ordinal);
                if (Position < 0 || Position >= _riadky.Count) _riadky.Add(r);
                else _riadky.Insert(Position, r);
            }
        }

        public void Clear()
        {
            _riadky.Clear();
            _vybrane.Clear();
        }

        /// <summary>The next selected row after FromRow (by row order or by the order of selection); -1 when none.</summary>
        public int GetNextSelectedRow(int FromRow = 0, BoOrderType OrderType = BoOrderType.ot_SelectionOrder)
        {
            List<int> lst = new List<int>(_vybrane);
            if (OrderType == BoOrderType.ot_RowOrder)
            {
                lst.Sort();
                foreach (int i in lst) if (i > FromRow) return i;
                return -1;
            }
            int iOd = FromRow <= 0 ? 0 : lst.IndexOf(FromRow) + 1;
            if (FromRow > 0 && iOd == 0) return -1;
            return iOd < lst.Count ? lst[iOd] : -1;
        }

        /// <summary>Copies the row's cells into the data sources their columns are bound to.</summary>
        public void GetLineData(int Row)
        {
            m_Kontrola(Row);
            foreach (Column c in Columns)
            {
                if (!c.DataBind.DataBound) continue;
                string s = m_Bunka(Row, c.UniqueID);
                if (c.DataBind.TableName == "")
                {
                    UserDataSource u = Item.p_Form.DataSources.UserDataSources.m_Najdi(c.DataBind.Alias);
                    if (u != null) u.ValueEx = s;
                }
                else
                {
                    DBDataSource d = Item.p_Form.DataSources.DBDataSources.m_Najdi(c.DataBind.TableName);
                    if (d != null) d.SetValue(c.DataBind.Alias, d.Offset, s);
                }
            }
        }

        internal void m_Kontrola(int a_iRiadok)
        {
            if (a_iRiadok < 1 || a_iRiadok > _riadky.Count) throw new InvalidOperationException("Matrix " + Item.UniqueID + " - Row out of range [" + a_iRiadok + "]");
        }

        internal string m_Bunka(int a_iRiadok, string a_sStlpec)
        {
            m_Kontrola(a_iRiadok);
            string s;
            return _riadky[a_iRiadok - 1].TryGetValue(a_sStlpec, out s) ? s : "";
        }

        internal void m_NastavBunku(int a_iRiadok, string a_sStlpec, string a_sHodnota)
        {
            m_Kontrola(a_iRiadok);
            _riadky[a_iRiadok - 1][a_sStlpec] = a_sHodnota ?? "";
        }

        /// <summary>The user's click into a cell: CLICK and ITEM_PRESSED with its row and column; the row gets selected (a check box cell toggles).</summary>
        internal void m_KlikniBunku(int a_iRiadok, string a_sStlpec, BoCellClickType a_eTyp)
        {
            m_Kontrola(a_iRiadok);
            Form f = Item.p_Form;
            ApplicationClass app = f.p_App;
            if (!app.m_UdalostPolozky(f, Item.UniqueID, a_eTyp == BoCellClickType.ct_Double ? BoEventTypes.et_DOUBLE_CLICK : BoEventTypes.et_CLICK, false, a_iRiadok, a_sStlpec, null)) return;
            if (SelectionMode != BoMatrixSelect.ms_None)
            {
                _vybrane.Clear();
                _vybrane.Add(a_iRiadok);
            }
            Column oStlpec = Columns.Item(a_sStlpec);
            if (a_eTyp == BoCellClickType.ct_Regular && oStlpec.Type == BoFormItemTypes.it_CHECK_BOX && oStlpec.Editable)
            {
                // a check box cell toggles, and a form in OK mode turns to update mode, as in the client
                m_NastavBunku(a_iRiadok, a_sStlpec, m_Bunka(a_iRiadok, a_sStlpec) == oStlpec.ValOn ? oStlpec.ValOff : oStlpec.ValOn);
                if (f.Mode == BoFormMode.fm_OK_MODE) f.Mode = BoFormMode.fm_UPDATE_MODE;
            }
            if (a_eTyp == BoCellClickType.ct_Regular) app.m_UdalostPolozky(f, Item.UniqueID, BoEventTypes.et_ITEM_PRESSED, false, a_iRiadok, a_sStlpec, null);
            if (a_eTyp == BoCellClickType.ct_Linked) app.m_UdalostPolozky(f, Item.UniqueID, BoEventTypes.et_MATRIX_LINK_PRESSED, false, a_iRiadok, a_sStlpec, null);
        }
    }

    public class Columns : IEnumerable
    {
        private readonly Matrix _matrix;
        private readonly List<Column> _zoznam = new List<Column>();

        internal Columns(Matrix a_matrix) { _matrix = a_matrix; }

        public int Count { get { return _zoznam.Count; } }

        internal Column Add(string UniqueID, BoFormItemTypes Type)
        {
            if (_zoznam.Exists(c => c.UniqueID == UniqueID)) throw new InvalidOperationException("Column - Already exists [" + UniqueID + "]");
            Column c2 = new Column(_matrix, UniqueID, Type);
            _zoznam.Add(c2);
            return c2;
        }

        public Column Item(object Index)
        {
            if (Index is string)
            {
                Column c = _zoznam.Find(x => x.UniqueID == (string)Index);
                if (c == null) throw new InvalidOperationException("Column - not found [" + Index + "] in matrix " + _matrix.Item.UniqueID);
                return c;
            }
            return _zoznam[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }

        public IEnumerator GetEnumerator() { return _zoznam.GetEnumerator(); }
    }

    public class TitleObject
    {
        internal TitleObject() { }
        public string Caption { get; set; } = "";
    }

    public class Column
    {
        internal Column(Matrix a_matrix, string a_sUid, BoFormItemTypes a_eTyp)
        {
            p_Matrix = a_matrix;
            UniqueID = a_sUid;
            Type = a_eTyp;
            DataBind = new DataBind();
            Cells = new Cells(this);
        }

        internal Matrix p_Matrix { get; private set; }

        public string UniqueID { get; private set; }
        internal BoFormItemTypes Type { get; private set; }
        public DataBind DataBind { get; private set; }
        public Cells Cells { get; private set; }
        public bool Visible { get; set; } = true;
        public bool Editable { get; set; } = true;
        internal string ValOn { get; set; } = "Y";
        internal string ValOff { get; set; } = "N";
    }

    public class Cells
    {
        private readonly Column _stlpec;

        internal Cells(Column a_stlpec) { _stlpec = a_stlpec; }

        public Cell Item(object Index)
        {
            int r = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
            _stlpec.p_Matrix.m_Kontrola(r);
            return new Cell(_stlpec, r);
        }
    }

    public class Cell
    {
        private readonly Column _stlpec;
        private readonly int _iRiadok;

        internal Cell(Column a_stlpec, int a_iRiadok)
        {
            _stlpec = a_stlpec;
            _iRiadok = a_iRiadok;
        }

        /// <summary>The cell's control, holding the cell's value (an EditText for every kind of column).</summary>
        public object Specific
        {
            // The client gives the control that matches the column's type here, such as a CheckBox
            // for a check box column or a ComboBox for a combo box column. This stub always gives
            // an EditText, so a cast to any other control type fails.
            get { return new EditText(new UloziskoBunky(_stlpec.p_Matrix, _stlpec.UniqueID, _iRiadok)); }
        }

        public void Click(BoCellClickType ClickType = BoCellClickType.ct_Regular, int Modifiers = 0)
        {
            _stlpec.p_Matrix.m_KlikniBunku(_iRiadok, _stlpec.UniqueID, ClickType);
        }
    }

    /// <summary>A cell's editability and a row's colour: nothing in the project reads them back.</summary>
    public class CommonSetting
    {
        internal CommonSetting() { }

        /// <summary>
        /// The body is empty, so no cell's editability changes. In the client, this call makes the
        /// given cell editable or read-only.
        /// </summary>
        public void SetCellEditable(int Row, int Column, bool Editable) { }

        /// <summary>
        /// The body is empty, so nothing changes. The client paints the row's text in the given
        /// colour.
        /// </summary>
        public void SetRowFontColor(int Row, int Color) { }
    }

    #endregion

    #region Grid

    public class Grid
    {
        private DataTable _dt;
        private int _iVerzia = -1;
        private readonly List<GridColumn> _stlpce = new List<GridColumn>();

        internal Grid()
        {
            Columns = new GridColumns(this);
            Rows = new GridRows(this);
            RowHeaders = new RowHeaders();
            CommonSetting = new CommonSetting();
        }

        public GridColumns Columns { get; private set; }
        public GridRows Rows { get; private set; }
        public RowHeaders RowHeaders { get; private set; }
        public CommonSetting CommonSetting { get; private set; }
        public BoMatrixSelect SelectionMode { get; set; } = BoMatrixSelect.ms_Single;

        public DataTable DataTable
        {
            get { return _dt; }
            set
            {
                _dt = value;
                _iVerzia = -1;
            }
        }

        /// <summary>Without sorting or collapsing, the grid row is the data table row.</summary>
        public int GetDataTableRowIndex(int RowIndex)
        {
            return (RowIndex >= 0 && RowIndex < Rows.Count) ? RowIndex : -1;
        }

        /// <summary>The columns follow the data table: rebuilt when its columns changed.</summary>
        internal List<GridColumn> m_Stlpce()
        {
            if (_dt == null) { _stlpce.Clear(); return _stlpce; }
            if (_iVerzia != _dt.p_Verzia)
            {
                _stlpce.Clear();
                for (int i = 0; i < _dt.Columns.Count; i++)
                {
                    DataColumn c = _dt.Columns.Item(i);
                    _stlpce.Add(new EditTextColumn(this, c.Name));
                }
                Rows.SelectedRows.Clear();
                _iVerzia = _dt.p_Verzia;
            }
            return _stlpce;
        }

        internal void m_ZmenTyp(GridColumn a_stary, BoGridColumnType a_eTyp)
        {
            int i = _stlpce.IndexOf(a_stary);
            if (i < 0) return;
            GridColumn novy;
            switch (a_eTyp)
            {
                case BoGridColumnType.gct_CheckBox: novy = new CheckBoxColumn(this, a_stary.UniqueID); break;
                case BoGridColumnType.gct_ComboBox: novy = new ComboBoxColumn(this, a_stary.UniqueID); break;
                default: novy = new EditTextColumn(this, a_stary.UniqueID); break;
            }
            novy.m_Prevezmi(a_stary);
            _stlpce[i] = novy;
        }
    }

    public class GridColumns
    {
        private readonly Grid _grid;

        internal GridColumns(Grid a_grid) { _grid = a_grid; }

        public int Count { get { return _grid.m_Stlpce().Count; } }

        public GridColumn Item(object Index)
        {
            List<GridColumn> lst = _grid.m_Stlpce();
            if (Index is string)
            {
                GridColumn c = lst.Find(x => x.UniqueID == (string)Index);
                if (c == null) throw new InvalidOperationException("Grid column - not found [" + Index + "]");
                return c;
            }
            return lst[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }
    }

    public class GridColumn
    {
        internal GridColumn(Grid a_grid, string a_sUid, BoGridColumnType a_eTyp)
        {
            p_Grid = a_grid;
            UniqueID = a_sUid;
            p_Typ = a_eTyp;
            TitleObject = new TitleObject { Caption = a_sUid };
        }

        internal Grid p_Grid { get; private set; }
        private BoGridColumnType p_Typ;

        public string UniqueID { get; private set; }
        public TitleObject TitleObject { get; private set; }
        public bool Visible { get; set; } = true;
        public bool Editable { get; set; } = true;
        public int Width { get; set; } = 80;

        /// <summary>Setting another type turns the column into another column object (fetch it again).</summary>
        public BoGridColumnType Type
        {
            get { return p_Typ; }
            set { if (value != p_Typ) p_Grid.m_ZmenTyp(this, value); }
        }

        internal void m_Prevezmi(GridColumn a_stary)
        {
            TitleObject.Caption = a_stary.TitleObject.Caption;
            Visible = a_stary.Visible;
            Editable = a_stary.Editable;
            Width = a_stary.Width;
        }
    }

    public class EditTextColumn : GridColumn
    {
        internal EditTextColumn(Grid a_grid, string a_sUid) : base(a_grid, a_sUid, BoGridColumnType.gct_EditText) { }
        public string LinkedObjectType { get; set; } = "";
        public string ChooseFromListUID { get; set; } = "";
        public string ChooseFromListAlias { get; set; } = "";
    }

    internal class CheckBoxColumn : GridColumn
    {
        internal CheckBoxColumn(Grid a_grid, string a_sUid) : base(a_grid, a_sUid, BoGridColumnType.gct_CheckBox) { }
    }

    /// <summary>
    /// Unlike the client's combo box column, this one has no valid values or other members of its
    /// own. It differs from an edit text column only in the type it reports.
    /// </summary>
    internal class ComboBoxColumn : GridColumn
    {
        internal ComboBoxColumn(Grid a_grid, string a_sUid) : base(a_grid, a_sUid, BoGridColumnType.gct_ComboBox) { }
    }

    public class GridRows
    {
        private readonly Grid _grid;

        internal GridRows(Grid a_grid)
        {
            _grid = a_grid;
            SelectedRows = new SelectedRows(a_grid);
        }

        public int Count { get { return _grid.DataTable == null ? 0 : _grid.DataTable.Rows.Count; } }
        public SelectedRows SelectedRows { get; private set; }
    }

    public class SelectedRows
    {
        private readonly Grid _grid;
        private readonly List<int> _zoznam = new List<int>();

        internal SelectedRows(Grid a_grid) { _grid = a_grid; }

        public int Count { get { return _zoznam.Count; } }

        public void Add(int RowIndex)
        {
            if (RowIndex < 0 || RowIndex >= _grid.Rows.Count) throw new InvalidOperationException("Grid - Row out of range [" + RowIndex + "]");
            if (_grid.SelectionMode != BoMatrixSelect.ms_Auto) _zoznam.Clear();
            if (!_zoznam.Contains(RowIndex)) _zoznam.Add(RowIndex);
        }

        public void Clear() { _zoznam.Clear(); }

        /// <summary>The i-th selected row, by row order or by the order of selection.</summary>
        public int Item(object Index, BoOrderType OrderType = BoOrderType.ot_SelectionOrder)
        {
            List<int> lst = new List<int>(_zoznam);
            if (OrderType == BoOrderType.ot_RowOrder) lst.Sort();
            return lst[Convert.ToInt32(Index, CultureInfo.InvariantCulture)];
        }
    }

    /// <summary>The row headers' width and texts: nothing in the project reads them back.</summary>
    public class RowHeaders
    {
        internal RowHeaders() { }

        public int Width { get; set; } = 20;

        /// <summary>
        /// The body is empty, so no text is kept. The client shows the given text in that row's
        /// header.
        /// </summary>
        public void SetText(int RowIndex, string Text) { }
    }

    #endregion

    #region DataTable

    public class DataTable
    {
        private readonly ApplicationClass _app;
        private readonly List<object[]> _riadky = new List<object[]>();
        internal int p_Verzia;

        internal DataTable(ApplicationClass a_app, string a_sUid)
        {
            _app = a_app;
            UniqueID = a_sUid;
            Columns = new DataColumns(this);
            Rows = new DataRows(this);
        }

        internal string UniqueID { get; private set; }
        public DataColumns Columns { get; private set; }
        public DataRows Rows { get; private set; }

        internal List<object[]> p_Riadky { get { return _riadky; } }

        public void Clear()
        {
            _riadky.Clear();
            Columns.m_Vycisti();
            p_Verzia++;
        }

        /// <summary>Runs the query in the company database and takes its columns and rows.</summary>
        public void ExecuteQuery(string Query)
        {
            if (_app.p_Dotaz == null) throw new InvalidOperationException("DataTable.ExecuteQuery: no database connection");
            System.Data.DataTable dt = _app.p_Dotaz(Query);
            Clear();
            foreach (System.Data.DataColumn c in dt.Columns)
            {
                Columns.Add(c.ColumnName, m_Typ(c.DataType), c.MaxLength > 0 ? c.MaxLength : 254);
            }
            foreach (System.Data.DataRow r in dt.Rows)
            {
                object[] a = new object[dt.Columns.Count];
                for (int i = 0; i < a.Length; i++) a[i] = Columns.Item(i).m_Preved(r[i]);
                _riadky.Add(a);
            }
        }

        public object GetValue(object Column, int rowIndex)
        {
            int i = Columns.m_Index(Column);
            if (rowIndex < 0 || rowIndex >= _riadky.Count) throw new InvalidOperationException("DataTable " + UniqueID + " - Row out of range [" + rowIndex + "]");
            return _riadky[rowIndex][i];
        }

        public void SetValue(object Column, int rowIndex, object Value)
        {
            int i = Columns.m_Index(Column);
            if (rowIndex < 0 || rowIndex >= _riadky.Count) throw new InvalidOperationException("DataTable " + UniqueID + " - Row out of range [" + rowIndex + "]");
            _riadky[rowIndex][i] = Columns.Item(i).m_Preved(Value);
        }

        private static BoFieldsType m_Typ(Type a_t)
        {
            if (a_t == typeof(int) || a_t == typeof(short) || a_t == typeof(long) || a_t == typeof(byte)) return BoFieldsType.ft_Integer;
            if (a_t == typeof(decimal) || a_t == typeof(double) || a_t == typeof(float)) return BoFieldsType.ft_Float;
            if (a_t == typeof(DateTime)) return BoFieldsType.ft_Date;
            return BoFieldsType.ft_AlphaNumeric;
        }
    }

    public class DataColumns
    {
        private readonly DataTable _dt;
        private readonly List<DataColumn> _zoznam = new List<DataColumn>();

        internal DataColumns(DataTable a_dt) { _dt = a_dt; }

        internal int Count { get { return _zoznam.Count; } }

        public DataColumn Add(string UID, BoFieldsType ColFieldType, int MaxLength = 0)
        {
            if (_zoznam.Exists(c => c.Name == UID)) throw new InvalidOperationException("DataTable " + _dt.UniqueID + " - Column already exists [" + UID + "]");
            DataColumn c2 = new DataColumn(UID, ColFieldType, MaxLength);
            _zoznam.Add(c2);
            for (int i = 0; i < _dt.p_Riadky.Count; i++)
            {
                object[] a = _dt.p_Riadky[i];
                Array.Resize(ref a, _zoznam.Count);
                a[_zoznam.Count - 1] = c2.m_Preved(null);
                _dt.p_Riadky[i] = a;
            }
            _dt.p_Verzia++;
            return c2;
        }

        internal DataColumn Item(object Index)
        {
            return _zoznam[m_Index(Index)];
        }

        internal int m_Index(object a_oStlpec)
        {
            if (a_oStlpec is string)
            {
                int i = _zoznam.FindIndex(c => c.Name == (string)a_oStlpec);
                if (i < 0) throw new InvalidOperationException("DataTable " + _dt.UniqueID + " - Column not found [" + a_oStlpec + "]");
                return i;
            }
            int j = Convert.ToInt32(a_oStlpec, CultureInfo.InvariantCulture);
            if (j < 0 || j >= _zoznam.Count) throw new InvalidOperationException("DataTable " + _dt.UniqueID + " - Column out of range [" + j + "]");
            return j;
        }

        internal void m_Vycisti() { _zoznam.Clear(); }
    }

    public class DataColumn
    {
        internal DataColumn(string a_sMeno, BoFieldsType a_eTyp, int a_iDlzka)
        {
            Name = a_sMeno;
            Type = a_eTyp;
            MaxLength = a_iDlzka;
        }

        internal string Name { get; private set; }
        internal BoFieldsType Type { get; private set; }
        internal int MaxLength { get; private set; }

        /// <summary>A value as the column's type holds it: text, whole number, number or date.</summary>
        internal object m_Preved(object a_o)
        {
            if (a_o == null || a_o is DBNull)
            {
                switch (Type)
                {
                    case BoFieldsType.ft_Integer:
                    case BoFieldsType.ft_ShortNumber: return 0;
                    case BoFieldsType.ft_Date: return new DateTime(1899, 12, 30);
                    case BoFieldsType.ft_AlphaNumeric:
                    case BoFieldsType.ft_Text:
                    case BoFieldsType.ft_NotDefined: return "";
                    default: return 0.0;
                }
            }
            switch (Type)
            {
                case BoFieldsType.ft_Integer:
                case BoFieldsType.ft_ShortNumber: return Convert.ToInt32(a_o, CultureInfo.InvariantCulture);
                case BoFieldsType.ft_Date: return a_o is DateTime ? a_o : DateTime.ParseExact(Convert.ToString(a_o, CultureInfo.InvariantCulture), "yyyyMMdd", CultureInfo.InvariantCulture);
                case BoFieldsType.ft_AlphaNumeric:
                case BoFieldsType.ft_Text:
                case BoFieldsType.ft_NotDefined:
                    string s = Convert.ToString(a_o, CultureInfo.InvariantCulture);
                    return (Type == BoFieldsType.ft_AlphaNumeric && MaxLength > 0 && s.Length > MaxLength) ? s.Substring(0, MaxLength) : s;
                default: return Convert.ToDouble(a_o, CultureInfo.InvariantCulture);
            }
        }
    }

    public class DataRows
    {
        private readonly DataTable _dt;

        internal DataRows(DataTable a_dt) { _dt = a_dt; }

        public int Count { get { return _dt.p_Riadky.Count; } }

        public void Add(int Count = 1)
        {
            for (int i = 0; i < Count; i++)
            {
                object[] a = new object[_dt.Columns.Count];
                for (int j = 0; j < a.Length; j++) a[j] = _dt.Columns.Item(j).m_Preved(null);
                _dt.p_Riadky.Add(a);
            }
        }
    }

    #endregion
}
