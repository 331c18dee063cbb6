using System;
using System.Collections.Generic;
using System.Globalization;

namespace CALLAZA.EFAKTURY.Ui
{
    /// <summary>
    /// Prehliadac v gride SAP formulara (mriezka + nacitanie): naplnenie z SQL alebo zo
    /// zoznamu riadkov, skryte a zaskrtavacie stlpce. Sirky stlpcov sa drzia ako
    /// LOKALNA hodnota a pri kazdom dalsom NACITANI sa reaplikuju.
    /// </summary>
    public class UiBrowse
    {
        private readonly SAPbouiCOM.Form _form;
        private readonly string _sUid;
        private SAPbouiCOM.Grid _grid;
        private string _sDt;

        /// <summary>Farba pisma bez zafarbenia.</summary>
        private const int c_iCierna = 0;
        /// <summary>Cislo prveho riadku pri farbeni pisma.</summary>
        private const int c_iPrvyRiadok = 1;
        /// <summary>Rezerva mriezky na zvislom posuvniku, px.</summary>
        private const int c_iRezervaMriezky = 24;
        /// <summary>Minimalna sirka stlpca, px.</summary>
        private const int c_iStlpecMin = 16;

        private readonly Dictionary<string, string> _dicUid = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> _dicAlias = new Dictionary<string, string>(StringComparer.Ordinal);

        /// <summary>
        /// The DataTable id is "DT_" plus the grid UID, so each grid UID may be used only once per
        /// form.
        /// </summary>
        public UiBrowse(SAPbouiCOM.Form a_form, string a_sUid)
        {
            if (a_form == null) throw new ArgumentNullException("a_form");
            _form = a_form;
            _sUid = a_sUid;
            _sDt = "DT_" + a_sUid;
            p_Sirky = new Dictionary<string, int>();
            p_SkryteStlpce = new List<string>();
            p_ZaskrtavacieStlpce = new List<string>();
        }

        /// <summary>Lokalne pamatane sirky stlpcov (alias -> sirka, px).</summary>
        public Dictionary<string, int> p_Sirky { get; private set; }
        /// <summary>Stlpce, ktore sa v gride nezobrazuju (alias).</summary>
        public List<string> p_SkryteStlpce { get; private set; }
        /// <summary>Stlpce prevedene na zaskrtavaci priznak (alias).</summary>
        public List<string> p_ZaskrtavacieStlpce { get; private set; }

        public SAPbouiCOM.Grid p_Grid
        {
            get { return _grid; }
        }

        /// <summary>Vytvori grid a vlastnu DataTable.</summary>
        public void m_Vytvor(int a_iLeft, int a_iTop, int a_iWidth, int a_iHeight)
        {
            SAPbouiCOM.Item oItem = _form.Items.Add(_sUid, SAPbouiCOM.BoFormItemTypes.it_GRID);
            oItem.Left = a_iLeft;
            oItem.Top = a_iTop;
            oItem.Width = a_iWidth;
            oItem.Height = a_iHeight;

            _grid = (SAPbouiCOM.Grid)oItem.Specific;
            // The grid gets its own DataTable in the form's DataSources, registered under _sDt.
            _grid.DataTable = _form.DataSources.DataTables.Add(_sDt);
            _grid.SelectionMode = SAPbouiCOM.BoMatrixSelect.ms_Single;
        }

        /// <summary>Spusti SQL a vyplni grid. Vrati "" (OK) alebo textovu chybu.</summary>
        public string m_Napln(string a_sSql)
        {
            if (_grid == null) return "Grid nie je vytvoreny.";
            if (string.IsNullOrEmpty(a_sSql)) return "Prazdny prikaz.";

            // Widths must be captured before the query, while _dicAlias still maps the old column
            // UIDs to aliases. m_Uprav rebuilds that map and then reapplies the widths from
            // p_Sirky.
            m_PrevezmiSirky();
            try
            {
                _grid.DataTable.ExecuteQuery(a_sSql);
                m_Uprav();
                m_Cisla();
                // An empty string means success. Any exception from the query or setup is returned
                // as its message.
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Naplni grid zo zoznamu stlpcov a riadkov (bez SQL).
        /// </summary>
        public string m_NaplnRiadky(IList<string> a_lstStlpce, IList<string[]> a_lstRiadky)
        {
            if (_grid == null) return "Grid nie je vytvoreny.";
            if (a_lstStlpce == null || a_lstStlpce.Count == 0) return "Ziadne stlpce.";

            // Same order as in m_Napln: widths are captured before the table is rebuilt.
            m_PrevezmiSirky();
            try
            {
                SAPbouiCOM.DataTable dt = _grid.DataTable;
                dt.Clear();
                for (int i = 0; i < a_lstStlpce.Count; i++)
                {
                    // Every column is alphanumeric with length 254, whatever the data.
                    dt.Columns.Add(a_lstStlpce[i], SAPbouiCOM.BoFieldsType.ft_AlphaNumeric, 254);
                }

                // A null row list still creates the columns, with zero rows.
                int iPocetRiadkov = (a_lstRiadky == null) ? 0 : a_lstRiadky.Count;
                if (iPocetRiadkov > 0)
                {
                    // Adds all rows in one call, then fills them by index.
                    dt.Rows.Add(iPocetRiadkov);
                    for (int iRiadok = 0; iRiadok < iPocetRiadkov; iRiadok++)
                    {
                        string[] aHodnoty = a_lstRiadky[iRiadok];
                        for (int iStlpec = 0; iStlpec < a_lstStlpce.Count; iStlpec++)
                        {
                            // A null row, a short row or a null cell becomes "". Cells beyond the
                            // column count are ignored.
                            dt.SetValue(iStlpec, iRiadok, (aHodnoty != null && iStlpec < aHodnoty.Length) ? (aHodnoty[iStlpec] ?? "") : "");
                        }
                    }
                }

                m_Uprav();
                m_Cisla();
                return "";
            }
            catch (Exception e)
            {
                return e.Message;
            }
        }

        /// <summary>
        /// Vrati grid na prazdny stav - jeho DataTable nesmie ostat v poslednom stave.
        /// </summary>
        public void m_Vycisti()
        {
            if (_grid == null) return;
            // With the maps empty, lookups fall back to caption search. m_PrevezmiSirky records
            // nothing, so the remembered widths survive.
            _dicUid.Clear();
            _dicAlias.Clear();
            try
            {
                _grid.DataTable.Clear();
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>
        /// Odkaz na SAP objekt v stlpci. Musi sa volat az po (re)naplneni gridu.
        /// Stlpec nemusi v gride existovat - potom nic.
        /// </summary>
        public void m_Odkaz(string a_sStlpec, string a_sTyp)
        {
            if (_grid == null) return;
            if (string.IsNullOrEmpty(a_sStlpec)) return;
            try
            {
                string sUid;
                // An unknown alias is tried as a UID. A missing column, or one that is not an
                // edit-text column, fails the cast and is ignored.
                if (!_dicUid.TryGetValue(a_sStlpec, out sUid)) sUid = a_sStlpec;
                ((SAPbouiCOM.EditTextColumn)_grid.Columns.Item(sUid)).LinkedObjectType = a_sTyp;
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>Fyzicky UID stlpca podla aliasu (fallback: podla captionu).</summary>
        public string m_UidStlpca(string a_sMeno)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sMeno)) return "";
            string sUid;
            // Falls back to the visible caption, which may be the translated title rather than the
            // alias.
            if (_dicUid.TryGetValue(a_sMeno, out sUid)) return sUid;

            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).TitleObject.Caption, a_sMeno, StringComparison.Ordinal))
                    {
                        return _grid.Columns.Item(i).UniqueID;
                    }
                }
            }
            catch
            {
                // nic sa neda robit
            }
            return "";
        }

        /// <summary>
        /// Prepocita riadok mriezky na riadok DataTable-u (po triedeni sa lisia);
        /// -1 ak taky riadok nie je.
        /// </summary>
        public int m_RiadokDat(int a_iRiadokMriezky)
        {
            if (_grid == null || a_iRiadokMriezky < 0) return -1;
            try
            {
                // Grid rows follow the current sort order. The result is checked against the data
                // row count.
                int i = _grid.GetDataTableRowIndex(a_iRiadokMriezky);
                return (i >= 0 && i < p_PocetRiadkov) ? i : -1;
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// Je stlpec (alias alebo nadpis) v gride?
        /// </summary>
        public bool m_MaStlpec(string a_sMeno)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sMeno)) return false;
            // A name passes either as a known alias or as a caption currently shown.
            if (_dicUid.ContainsKey(a_sMeno)) return true;

            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).TitleObject.Caption, a_sMeno, StringComparison.Ordinal)) return true;
                }
            }
            catch
            {
                // nic sa neda robit
            }
            return false;
        }

        public int p_PocetRiadkov
        {
            get
            {
                // Counts DataTable rows. It returns 0 before m_Vytvor or on any COM failure.
                try { return (_grid == null) ? 0 : _grid.DataTable.Rows.Count; }
                catch { return 0; }
            }
        }

        /// <summary>Hodnota zo zdrojovej DataTable (nie z Gridu).</summary>
        public string m_Hodnota(int a_iRiadok, string a_sStlpec)
        {
            try
            {
                // Values are trimmed. A missing column, a bad row or a missing grid all yield "".
                object o = _grid.DataTable.GetValue(a_sStlpec, a_iRiadok);
                return (o == null) ? "" : Convert.ToString(o).Trim();
            }
            catch
            {
                return "";
            }
        }

        /// <summary>Index riadku zo zdrojovej DataTable; -1 ked nie je nic vybrane.</summary>
        public int m_VybranyRiadok()
        {
            try
            {
                if (_grid.Rows.SelectedRows.Count == 0) return -1;
                // Only the first selected row counts. It is converted from grid order to data
                // order.
                int iMriezka = _grid.Rows.SelectedRows.Item(0, SAPbouiCOM.BoOrderType.ot_RowOrder);
                return _grid.GetDataTableRowIndex(iMriezka);
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>Hlada prvy riadok mriezky, kde hodnota niektoreho viditelneho stlpca obsahuje text; -1 ak niet.</summary>
        public int m_Najdi(string a_sText, int a_iOdRiadku)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sText)) return -1;
            // The search text is trimmed, so whitespace-only input finds nothing.
            string sNajdi = a_sText.Trim();
            if (sNajdi.Length == 0) return -1;

            try
            {
                // viditelne stlpce -> aliasy
                List<string> lstStlpce = new List<string>();
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    SAPbouiCOM.GridColumn oCol = _grid.Columns.Item(i);
                    if (!oCol.Visible) continue;
                    string sAlias;
                    // A column with no alias is looked up by caption.
                    if (!_dicAlias.TryGetValue(oCol.UniqueID, out sAlias)) sAlias = oCol.TitleObject.Caption;
                    lstStlpce.Add(sAlias);
                }

                // The start and the result are grid row positions, not data rows. A negative start
                // means 0.
                int iOd = (a_iOdRiadku < 0) ? 0 : a_iOdRiadku;
                for (int iRiadok = iOd; iRiadok < _grid.Rows.Count; iRiadok++)
                {
                    int iRiadokDat = _grid.GetDataTableRowIndex(iRiadok);
                    if (iRiadokDat < 0) continue;
                    foreach (string sStlpec in lstStlpce)
                    {
                        // The match is a case-insensitive substring in the current culture. Hidden
                        // columns are not searched.
                        if (m_Hodnota(iRiadokDat, sStlpec).IndexOf(sNajdi, StringComparison.CurrentCultureIgnoreCase) >= 0) return iRiadok;
                    }
                }
            }
            catch
            {
                // nic sa neda robit
            }
            return -1;
        }

        /// <summary>
        /// Nastavi hodnotu v zdrojovej DataTable.
        /// Neexistujuci stlpec ticho preskoc.
        /// </summary>
        public void m_NastavHodnotu(int a_iRiadok, string a_sStlpec, string a_sHodnota)
        {
            try
            {
                // The row is a DataTable index, not a grid position.
                _grid.DataTable.SetValue(a_sStlpec, a_iRiadok, a_sHodnota);
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>
        /// Zafarbi pismo riadkov (farba=RGB) podla hodnoty v aliasu stlpca.
        /// </summary>
        public void m_ZafarbiPismo(string a_sStlpecKluc, IDictionary<string, int> a_dicFarby)
        {
            if (_grid == null || a_dicFarby == null) return;
            if (string.IsNullOrEmpty(a_sStlpecKluc)) return;

            try
            {
                for (int iRiadok = 0; iRiadok < _grid.Rows.Count; iRiadok++)
                {
                    int iRiadokDat = _grid.GetDataTableRowIndex(iRiadok);
                    if (iRiadokDat < 0) continue;

                    int iFarba;
                    // The key is the trimmed cell value, so dictionary keys must be trimmed too.
                    // An unmatched value gives colour 0.
                    if (!a_dicFarby.TryGetValue(m_Hodnota(iRiadokDat, a_sStlpecKluc), out iFarba))
                    {
                        iFarba = 0;
                    }

                    try
                    {
                        // SetRowFontColor numbers rows from 1, so grid row 0 is passed as 1.
                        _grid.CommonSetting.SetRowFontColor(iRiadok + 1, iFarba);
                    }
                    catch
                    {
                        // farbenie je dekoracia - nech nezhodi nacitanie
                    }
                }
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>Alias stlpca z jeho fyzickeho UID (inverzny preklad).</summary>
        public string m_MenoStlpca(string a_sUid)
        {
            if (_grid == null || string.IsNullOrEmpty(a_sUid)) return "";
            string sAlias;
            if (_dicAlias.TryGetValue(a_sUid, out sAlias)) return sAlias;

            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    if (string.Equals(_grid.Columns.Item(i).UniqueID, a_sUid, StringComparison.Ordinal)) return _grid.Columns.Item(i).TitleObject.Caption;
                }
            }
            catch
            {
                // nic sa neda robit
            }
            return "";
        }

        /// <summary>Vyberie riadok mriezky; false ak taky riadok nie je.</summary>
        public bool m_VyberRiadok(int a_iRiadokMriezky)
        {
            if (_grid == null || a_iRiadokMriezky < 0) return false;
            try
            {
                if (_grid.Rows.Count <= a_iRiadokMriezky) return false;
                try
                {
                    // Clearing first keeps a single selection. If clearing fails, the add is still
                    // attempted.
                    _grid.Rows.SelectedRows.Clear();
                }
                catch
                {
                    // nic sa neda robit
                }
                _grid.Rows.SelectedRows.Add(a_iRiadokMriezky);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sucasne sirky vsetkych VIDITELNYCH stlpcov gridu (alias -> sirka, px).
        /// Skryte stlpce sa vynechavaju.
        /// </summary>
        public Dictionary<string, int> m_SirkyGridu()
        {
            Dictionary<string, int> dicViditelne = new Dictionary<string, int>(StringComparer.Ordinal);
            if (_grid == null) return dicViditelne;

            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    SAPbouiCOM.GridColumn oCol = _grid.Columns.Item(i);
                    string sAlias;
                    // Columns without an alias (before any fill, or after m_Vycisti) are left out.
                    if (!_dicAlias.TryGetValue(oCol.UniqueID, out sAlias)) continue;
                    if (p_SkryteStlpce.Contains(sAlias)) continue;
                    int iSirka = oCol.Width;
                    if (iSirka > 0) dicViditelne[sAlias] = iSirka;
                }
            }
            catch
            {
                // nic sa neda robit
            }
            return dicViditelne;
        }

        /// <summary>
        /// Roztiahne viditelne stlpce tak, aby zaplnili sirku gridu (bez rezervy na
        /// posuvnik). Sirky sa rozdelia v pomere sucasnych sirok stlpcov; posledny stlpec
        /// dostane zvysok. Ked sa stlpce do gridu nezmestia, nemeni sa nic.
        /// </summary>
        public void m_RoztiahniNaSirku()
        {
            if (_grid == null) return;
            try
            {
                List<SAPbouiCOM.GridColumn> lstCols = new List<SAPbouiCOM.GridColumn>();
                int iSucet = 0;
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    SAPbouiCOM.GridColumn oCol = _grid.Columns.Item(i);
                    string sAlias;
                    if (!_dicAlias.TryGetValue(oCol.UniqueID, out sAlias)) continue;
                    if (p_SkryteStlpce.Contains(sAlias) || oCol.Width <= 0) continue;
                    lstCols.Add(oCol);
                    iSucet += oCol.Width;
                }
                // Columns with zero width and hidden columns do not take part. Without any columns
                // there is nothing to scale.
                if (lstCols.Count == 0 || iSucet <= 0) return;

                // Example: grid 524 px gives target 500. Columns of 100 and 150 sum to 250. The
                // first gets 100*500/250 = 200, and the last gets 500-200 = 300, absorbing
                // rounding.
                int iCielova = _form.Items.Item(_sUid).Width - c_iRezervaMriezky;
                // Only widens. If the columns already fill the target, the widths stay.
                if (iCielova <= iSucet) return;

                int iNastavena = 0;
                for (int i = 0; i < lstCols.Count; i++)
                {
                    int iNova;
                    if (i == lstCols.Count - 1) iNova = iCielova - iNastavena;
                    else iNova = (int)((long)lstCols[i].Width * iCielova / iSucet);
                    // Clamping to 16 px can push the total past the target.
                    if (iNova < c_iStlpecMin) iNova = c_iStlpecMin;

                    lstCols[i].Width = iNova;
                    iNastavena += iNova;
                }

                // Stores the new widths so the next reload keeps them.
                m_PrevezmiSirky();
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>Zamkne stlpce, nastavi zaskrtavacie stlpce, nadpisy s prekladom, skrytie a sirky.</summary>
        private void m_Uprav()
        {
            _dicUid.Clear();
            _dicAlias.Clear();

            for (int i = 0; i < _grid.Columns.Count; i++)
            {
                SAPbouiCOM.GridColumn oCol = _grid.Columns.Item(i);
                string sMeno = oCol.TitleObject.Caption;
                // The caption is read before m_Nadpis translates it, so it is the data column
                // name. With duplicate names the later column wins.
                _dicUid[sMeno] = oCol.UniqueID;
                _dicAlias[oCol.UniqueID] = sMeno;

                // po zmene typu treba stlpec nacitat z gridu nanovo
                if (p_ZaskrtavacieStlpce.Contains(sMeno))
                {
                    try
                    {
                        oCol.Type = SAPbouiCOM.BoGridColumnType.gct_CheckBox;
                        oCol = _grid.Columns.Item(i);
                    }
                    catch
                    {
                        // Re-fetched even when the type change fails, so oCol is never a stale
                        // object.
                        oCol = _grid.Columns.Item(i);
                    }
                }

                oCol.Editable = false;
                m_Nadpis(oCol, sMeno);

                if (p_SkryteStlpce.Contains(sMeno))
                {
                    oCol.Visible = false;
                }
                else
                {
                    // lokalna sirka z predosleho nacitania (m_PrevezmiSirky)
                    int iSirka;
                    // Columns with no remembered width get 90 px.
                    oCol.Width = p_Sirky.TryGetValue(sMeno, out iSirka) ? iSirka : 90;
                }
            }
        }

        /// <summary>Dosadi preklad nadpisu stlpca (alias -> T()); nema-li preklad, nechaj alias.</summary>
        private static void m_Nadpis(SAPbouiCOM.GridColumn a_col, string a_sAlias)
        {
            try
            {
                string sNadpis = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(a_sAlias);
                // An unchanged text means no translation, so the alias caption stays.
                if (!string.Equals(sNadpis, a_sAlias, StringComparison.Ordinal))
                {
                    a_col.TitleObject.Caption = sNadpis;
                }
            }
            catch
            {
                // popis je kozmetika - nenech gridu padnut
            }
        }

        /// <summary>Zapamata si sirky viditelnych stlpcov (podla aliasu, nie uid).</summary>
        public void m_PrevezmiSirky()
        {
            if (_grid == null) return;
            try
            {
                for (int i = 0; i < _grid.Columns.Count; i++)
                {
                    SAPbouiCOM.GridColumn oCol = _grid.Columns.Item(i);
                    string sAlias;
                    if (!_dicAlias.TryGetValue(oCol.UniqueID, out sAlias)) continue;
                    if (p_SkryteStlpce.Contains(sAlias)) continue;
                    int iSirka = oCol.Width;
                    // Keyed by alias, because UIDs can change between loads. Zero widths are not
                    // stored.
                    if (iSirka > 0) p_Sirky[sAlias] = iSirka;
                }
            }
            catch
            {
                // nic sa neda robit
            }
        }

        /// <summary>Cisla riadkov v hlavickach riadkov.</summary>
        private void m_Cisla()
        {
            try
            {
                int iPocet = _grid.Rows.Count;
                // 42 px fits four-digit numbers (over 999 rows), and 30 px fits smaller counts.
                _grid.RowHeaders.Width = (iPocet > 999) ? 42 : 30;
                for (int i = 0; i < iPocet; i++)
                {
                    // Numbers follow grid positions from 1, not DataTable rows, so they stay in
                    // order after sorting.
                    _grid.RowHeaders.SetText(i, (i + 1).ToString(CultureInfo.InvariantCulture));
                }
            }
            catch
            {
                // nic sa neda robit
            }
        }
    }
}
