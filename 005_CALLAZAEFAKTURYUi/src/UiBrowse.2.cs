/*
 * Wraps an SAP Business One UI grid and its DataTable as a read-only browse list. m_Vytvor must
 * run first: it adds the grid item and a DataTable named "DT_" plus the item id, and until then
 * the fill methods return a message while the lookups return "", -1 or false. m_Napln (SQL) and
 * m_NaplnRiadky (in-memory rows) load data, then m_Uprav rebuilds the caption/UniqueID maps and
 * applies the checkbox, hidden and width settings from the three public collections, and m_Cisla
 * numbers the row headers. Lookups try the maps first and then scan the live columns. Methods that
 * take a grid row convert visual rows to DataTable rows with GetDataTableRowIndex, and most
 * failures are swallowed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using SAPbouiCOM;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Read-only grid wrapper with DataTables, stable aliases, titles and rows.
    /// Keeps DoubleClick usage robust by exposing row indexes separately.
    /// </summary>
    public class UiBrowse
    {
        private readonly Form _form;
        private readonly string _sUid;
        private Grid _grid;
        private string _sDt;
        private const int c_iCierna = 0;
        private const int c_iPrvyRiadok = 1;
        /// <summary>
        /// Maps the caption a column had when the data was loaded to its UniqueID; the ordinal
        /// comparer makes lookups case-sensitive. Both maps are rebuilt on every fill and emptied
        /// by m_Vycisti.
        /// </summary>
        private readonly Dictionary<string, string> _dicUid = new Dictionary<string, string>(StringComparer.Ordinal);
        /// <summary>
        /// Reverse of _dicUid (UniqueID to load-time caption), used to get the DataTable column
        /// name back from a grid column.
        /// </summary>
        private readonly Dictionary<string, string> _dicAlias = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// Only the form is checked for null. The three settings collections start empty so callers
        /// can fill them before loading data, because m_Uprav reads them during each fill.
        /// </summary>
        public UiBrowse(Form a_form, string a_sUid)
        {
            if (a_form == null)
                throw new ArgumentNullException("a_form");
            _form = a_form;
            _sUid = a_sUid;
            _sDt = "DT_" + a_sUid;
            this.p_Sirky = new Dictionary<string, int>();
            this.p_SkryteStlpce = new List<string>();
            this.p_ZaskrtavacieStlpce = new List<string>();
        }

        public Dictionary<string, int> p_Sirky { get; private set; }

        public List<string> p_SkryteStlpce { get; private set; }

        public List<string> p_ZaskrtavacieStlpce { get; private set; }

        public Grid p_Grid
        {
            get
            {
                return _grid;
            }
        }

        public void m_Vytvor(int a_iLeft, int a_iTop, int a_iWidth, int a_iHeight)
        {
            Item oItem = _form.Items.Add(_sUid, BoFormItemTypes.it_GRID);
            oItem.Left = a_iLeft;
            oItem.Top = a_iTop;
            oItem.Width = a_iWidth;
            oItem.Height = a_iHeight;
            _grid = (Grid)oItem.Specific;
            // Binding the DataTable here is what later lets ExecuteQuery, Clear and SetValue reach
            // the grid through _grid.DataTable.
            _grid.DataTable = _form.DataSources.DataTables.Add(_sDt);
            _grid.SelectionMode = BoMatrixSelect.ms_Single;
        }

        /// <summary>
        /// Returns "" on success and otherwise a message, either a fixed one for a missing grid or
        /// empty SQL, or the exception text from the query.
        /// </summary>
        public string m_Napln(string a_sSql)
        {
            if (_grid == null)
                return "Grid nie je vytvoreny.";
            if (string.IsNullOrEmpty(a_sSql))
                return "Prazdny prikaz.";
            try
            {
                _grid.DataTable.ExecuteQuery(a_sSql);
                this.m_Uprav();
                this.m_Cisla();
                return "";
            }
            catch (Exception oEx)
            {
                return oEx.Message;
            }
        }

        /// <summary>
        /// Plní grid pamäťovými riadkami namiesto SQL dotazu. Všetky stĺpce sú
        /// textové, chýbajúce hodnoty sa doplnia prázdnym reťazcom a stĺpce
        /// sa potom upravia cez m_Uprav() (aliasy, nadpisy, šírky).
        /// </summary>
        public string m_NaplnRiadky(IList<string> a_lstStlpce, IList<string[]> a_lstRiadky)
        {
            if (_grid == null)
                return "Grid nie je vytvoreny.";
            if (a_lstStlpce == null || a_lstStlpce.Count == 0)
                return "Ziadne stlpce.";
            try
            {
                DataTable oDt = _grid.DataTable;
                // Clears the table before defining the new column list so earlier content does not
                // mix with these rows.
                oDt.Clear();
                for (int i = 0; i < a_lstStlpce.Count; i++)
                    oDt.Columns.Add(a_lstStlpce[i], BoFieldsType.ft_AlphaNumeric, 254);
                // A null row list is treated as zero rows, so only the columns are created.
                int iPocet = a_lstRiadky == null ? 0 : a_lstRiadky.Count;
                if (iPocet > 0)
                {
                    // All rows are added in one call and then filled cell by cell by index.
                    oDt.Rows.Add(iPocet);
                    for (int r = 0; r < iPocet; r++)
                    {
                        string[] aRiadok = a_lstRiadky[r];
                        for (int col = 0; col < a_lstStlpce.Count; col++)
                        {
                            // Short rows are padded and extra values are ignored: with columns A,
                            // B, C and the row ["x"], the cells become "x", "", "". A null row or
                            // null cell also becomes "".
                            oDt.SetValue(col, r, (aRiadok != null && col < aRiadok.Length) ? (aRiadok[col] ?? "") : "");
                        }
                    }
                }
                this.m_Uprav();
                this.m_Cisla();
                return "";
            }
            catch (Exception oEx)
            {
                return oEx.Message;
            }
        }

        /// <summary>
        /// Vyprázdni grid a zabudne uložené aliasy stĺpcov.
        /// </summary>
        public void m_Vycisti()
        {
            if (_grid == null)
                return;
            // The maps are emptied before the table, so they are cleared even if clearing the
            // table fails.
            _dicUid.Clear();
            _dicAlias.Clear();
            try
            {
                _grid.DataTable.Clear();
            }
            catch
            {
            }
        }

        public void m_Odkaz(string a_sStlpec, string a_sTyp)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sStlpec))
                return;
            try
            {
                string sUid;
                // Takes an alias first and otherwise treats the argument as a UniqueID. The cast
                // fails for columns that are not edit-text columns, and that failure is silently
                // ignored.
                if (!_dicUid.TryGetValue(a_sStlpec, out sUid))
                    sUid = a_sStlpec;
                EditTextColumn oCol = (EditTextColumn)_grid.Columns.Item(sUid);
                oCol.LinkedObjectType = a_sTyp;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the UniqueID of the grid column with the given caption
        /// (from the cached aliases, otherwise by scanning the grid), or "".
        /// </summary>
        public string m_UidStlpca(string a_sMeno)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sMeno))
                return "";
            string sUid;
            if (_dicUid.TryGetValue(a_sMeno, out sUid))
                return sUid;
            // Fall back to live grid scan by Title in case the dict was stale.
            try
            {
                // The scan compares against the current caption, which may be the title m_Nadpis
                // set rather than the load-time alias held in the map.
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).TitleObject.Caption, a_sMeno, StringComparison.Ordinal))
                        return _grid.Columns.Item(i).UniqueID;
                }
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// Returns the real DataTable row index for the given visual grid row, or -1.
        /// Use this for DoubleClick handlers: pVal.Row is a visual (sorted) row number,
        /// not a DataTable index.
        /// </summary>
        public int m_RiadokDat(int a_iRiadokMriezky)
        {
            if (_grid == null || a_iRiadokMriezky < 0)
                return -1;
            try
            {
                int i = _grid.GetDataTableRowIndex(a_iRiadokMriezky);
                // Indexes outside 0 to p_PocetRiadkov - 1 are reported as -1, so callers can test
                // for -1 alone.
                return (i >= 0 && i < this.p_PocetRiadkov) ? i : -1;
            }
            catch
            {
                return -1;
            }
        }

        public bool m_MaStlpec(string a_sMeno)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sMeno))
                return false;
            if (_dicUid.ContainsKey(a_sMeno))
                return true;
            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).TitleObject.Caption, a_sMeno, StringComparison.Ordinal))
                        return true;
                }
            }
            catch
            {
            }
            return false;
        }

        public int p_PocetRiadkov
        {
            get
            {
                try
                {
                    return _grid == null ? 0 : _grid.DataTable.Rows.Count;
                }
                catch
                {
                    return 0;
                }
            }
        }

        public string m_Hodnota(int a_iRiadok, string a_sStlpec)
        {
            try
            {
                // Reads by column name, which is the load-time alias and not a translated title.
                // Any failure, including a grid that was never created, returns "".
                object oValue = _grid.DataTable.GetValue(a_sStlpec, a_iRiadok);
                return oValue == null ? "" : Convert.ToString(oValue).Trim();
            }
            catch
            {
                return "";
            }
        }

        public int m_VybranyRiadok()
        {
            try
            {
                // The grid uses single selection, so the first selected row in row order is the
                // selected one. The result is a DataTable index, not a visual row.
                if (_grid.Rows.SelectedRows.Count == 0)
                    return -1;
                int iRiadokMriezky = _grid.Rows.SelectedRows.Item(0, BoOrderType.ot_RowOrder);
                return _grid.GetDataTableRowIndex(iRiadokMriezky);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Returns a visual grid row, not a DataTable index. To find the next match, pass the
        /// previous result plus one; a negative start is treated as 0.
        /// </summary>
        public int m_Najdi(string a_sText, int a_iOdRiadku)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sText))
                return -1;
            string sText = a_sText.Trim();
            if (sText.Length == 0)
                return -1;
            try
            {
                List<string> lstStlpce = new List<string>();
                for (int c = 0; c < _grid.Columns.Count; c++)
                {
                    GridColumn oColumn = _grid.Columns.Item(c);
                    // Only visible columns are searched. Each is read through its load-time alias,
                    // or through its caption when the alias map has no entry.
                    if (!oColumn.Visible)
                        continue;
                    string sAlias;
                    if (!_dicAlias.TryGetValue(oColumn.UniqueID, out sAlias))
                        sAlias = oColumn.TitleObject.Caption;
                    lstStlpce.Add(sAlias);
                }
                for (int i = a_iOdRiadku < 0 ? 0 : a_iOdRiadku; i < _grid.Rows.Count; i++)
                {
                    int iDat = _grid.GetDataTableRowIndex(i);
                    if (iDat < 0)
                        continue;
                    foreach (string sAlias in lstStlpce)
                    {
                        // Case-insensitive substring match in the current culture on trimmed text:
                        // searching " abc " finds a cell holding "XABCY".
                        if (this.m_Hodnota(iDat, sAlias).IndexOf(sText, StringComparison.CurrentCultureIgnoreCase) >= 0)
                            return i;
                    }
                }
            }
            catch
            {
            }
            return -1;
        }

        public void m_NastavHodnotu(int a_iRiadok, string a_sStlpec, string a_sHodnota)
        {
            try
            {
                _grid.DataTable.SetValue(a_sStlpec, a_iRiadok, a_sHodnota);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets each visual row's font color from the value of the key column in that row's data.
        /// Rows whose value is not in the map get color 0.
        /// </summary>
        public void m_ZafarbiPismo(string a_sStlpecKluc, IDictionary<string, int> a_dicFarby)
        {
            if (_grid == null || a_dicFarby == null)
                return;
            if (string.IsNullOrEmpty(a_sStlpecKluc))
                return;
            try
            {
                for (int i = 0; i < _grid.Rows.Count; i++)
                {
                    int iDat = _grid.GetDataTableRowIndex(i);
                    if (iDat < 0)
                        continue;
                    int iColor;
                    if (!a_dicFarby.TryGetValue(this.m_Hodnota(iDat, a_sStlpecKluc), out iColor))
                        iColor = 0;
                    try
                    {
                        // The color call is given i + 1, so visual row 0 is addressed as 1. A
                        // failure on one row does not stop the others.
                        _grid.CommonSetting.SetRowFontColor(i + 1, iColor);
                    }
                    catch
                    {
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Reverse of m_UidStlpca. It returns the load-time alias when cached, and otherwise the
        /// column's current caption.
        /// </summary>
        public string m_MenoStlpca(string a_sUid)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sUid))
                return "";
            string sMeno;
            if (_dicAlias.TryGetValue(a_sUid, out sMeno))
                return sMeno;
            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).UniqueID, a_sUid, StringComparison.Ordinal))
                        return _grid.Columns.Item(i).TitleObject.Caption;
                }
            }
            catch
            {
            }
            return "";
        }

        public bool m_VyberRiadok(int a_iRiadokMriezky)
        {
            if (_grid == null || a_iRiadokMriezky < 0)
                return false;
            try
            {
                if (_grid.Rows.Count <= a_iRiadokMriezky)
                    return false;
                try
                {
                    // Clearing may fail on its own. It is guarded separately so the new row is
                    // still selected.
                    _grid.Rows.SelectedRows.Clear();
                }
                catch
                {
                }
                _grid.Rows.SelectedRows.Add(a_iRiadokMriezky);
                return true;
            }
            catch
            {
                return false;
            }
        }

        private void m_Cisla()
        {
            try
            {
                int iPocet = _grid.Rows.Count;
                // Header width grows once numbers reach four digits: 1000 rows give 42, 999 rows
                // give 30.
                _grid.RowHeaders.Width = iPocet > 999 ? 42 : 30;
                for (int i = 0; i < iPocet; i++)
                    _grid.RowHeaders.SetText(i, (i + 1).ToString(CultureInfo.InvariantCulture));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Runs after each fill, when the table may have a new column set. Captions here are still
        /// the raw column names, which is why they become the aliases before m_Nadpis can replace
        /// them.
        /// </summary>
        private void m_Uprav()
        {
            _dicUid.Clear();
            _dicAlias.Clear();
            for (int c = 0; c < _grid.Columns.Count; c++)
            {
                GridColumn oColumn = _grid.Columns.Item(c);
                string sAlias = oColumn.TitleObject.Caption;
                // With duplicate captions, the later column overwrites the earlier one in _dicUid,
                // so alias lookups return the last such column.
                _dicUid[sAlias] = oColumn.UniqueID;
                _dicAlias[oColumn.UniqueID] = sAlias;
                if (this.p_ZaskrtavacieStlpce.Contains(sAlias))
                {
                    try
                    {
                        oColumn.Type = BoGridColumnType.gct_CheckBox;
                        // After the type change the column is fetched from the grid again, so the
                        // settings below go to the column object as it now is. This happens in the
                        // catch branch too.
                        oColumn = _grid.Columns.Item(c);
                    }
                    catch
                    {
                        oColumn = _grid.Columns.Item(c);
                    }
                }
                // Every column is made read-only, including checkbox columns.
                oColumn.Editable = false;
                m_Nadpis(oColumn, sAlias);
                if (this.p_SkryteStlpce.Contains(sAlias))
                {
                    oColumn.Visible = false;
                }
                else
                {
                    int iSirka;
                    // Columns missing from p_Sirky get width 90. Hidden columns are not given a
                    // width.
                    oColumn.Width = this.p_Sirky.TryGetValue(sAlias, out iSirka) ? iSirka : 90;
                }
            }
        }

        private static void m_Nadpis(GridColumn a_col, string a_sAlias)
        {
            try
            {
                // The caption changes only when m_T returns text that differs from the alias, and
                // any exception leaves the caption as the alias.
                string sTitle = Lib.Config.Texty.m_T(a_sAlias);
                if (!string.Equals(sTitle, a_sAlias, StringComparison.Ordinal))
                    a_col.TitleObject.Caption = sTitle;
            }
            catch
            {
            }
        }
    }
}
