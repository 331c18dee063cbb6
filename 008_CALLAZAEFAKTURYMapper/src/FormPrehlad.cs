/*
 * Shows the rows of a mapping model in a read-only grid that can be filtered, sorted, copied as
 * tab-separated text or saved to a file. The constructor copies the model's rows into _lst once
 * and builds the toolbar, status label and grid. Every change of the filter text, the value
 * checkbox, the group choice or a header click calls m_Napln. m_Napln filters that snapshot, sorts
 * it by reflection on the clicked column's bound property, rebinds the grid and refreshes the sort
 * arrow and status line. Copying and saving read the grid's current rows, so they output exactly
 * what is shown after filtering and sorting.
 */
namespace CALLAZA.EFAKTURY.Mapper
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Reflection;
    using System.Text;
    using System.Windows.Forms;

    using CALLAZA.EFAKTURY.Lib.Config;

    /// <summary>
    /// Prehľad celej schémy v mriežke s filtrom, triedením a kopírovaním do schránky.
    /// </summary>
    public class FormPrehlad : OknoMappera
    {
        // --- atribúty -----------------------------------------------------------------------

        private readonly DataGridView _mriezka;
        /// <summary>
        /// Status strip at the bottom; each refill rewrites it with row counts, and copy or save
        /// replace that text with their own result or error message.
        /// </summary>
        private readonly Label        _lblStav;
        private readonly TextBox      _txtFilter;
        private readonly CheckBox     _chkLenHodnoty;
        private readonly ComboBox     _cmbSkupina;
        /// <summary>
        /// Snapshot of the model rows taken in the constructor and only read afterwards; each
        /// refill filters this list from scratch, and its count is the total shown in the status
        /// line.
        /// </summary>
        private readonly List<RiadokXml> _lst;
        /// <summary>
        /// May be null, in which case the grid starts empty and the status line leaves out the
        /// model description.
        /// </summary>
        private readonly ModelMapovania  _model;
        /// <summary>
        /// Index of the column used for sorting; -1 keeps the model's own order. It survives
        /// refills, so changing the filter keeps the chosen order.
        /// </summary>
        private int  _iTriedStlpec = -1;
        /// <summary>
        /// True means ascending; a second click on the same header flips it.
        /// </summary>
        private bool _bTriedHore   = true;

        /// <summary>
        /// Skupina pre každú položku výberu skupín: -1 všetky, -2 mapované hocijako,
        /// ostatné sú hodnoty <see cref="SkupinaFarby"/>.
        /// </summary>
        private static readonly int[] i_arrSkupiny = new int[]
        {
            -1, -2,
            0,
            1,
            2,
            3,
            4,
            5,
            6,
            7,
            8,
            9,
        };

        // --- konštruktor --------------------------------------------------------------------

        public FormPrehlad(ModelMapovania a_model, String a_sPopis)
        {
            _model = a_model;
            // The List constructor copies the rows, so later sorting of filtered lists never
            // touches the model's own collection; a null model gives an empty snapshot.
            _lst   = new List<RiadokXml>(a_model == null ? new RiadokXml[0] : a_model.p_Xml);

            this.Text           = Texty.m_T("Prehľad schémy") + " — " + a_sPopis;
            this.Width          = 1500;
            this.Height         = 820;
            this.MinimumSize    = new Size(900, 500);
            this.StartPosition  = FormStartPosition.CenterParent;
            this.BackColor      = Theme.c_Pozadie;
            this.ForeColor      = Theme.c_Text;
            this.Font           = Theme.f_Text;

            // lišta s filtrom a tlačidlami
            Panel oLista = new Panel();
            oLista.Height = 44;
            oLista.Dock   = DockStyle.Top;
            oLista.BackColor = Theme.c_Panel;
            this.Controls.Add(oLista);

            _txtFilter = Theme.m_Pole(260, "hľadať v čomkoľvek");
            _txtFilter.SetBounds(12, 10, 260, 24);
            // Every keystroke triggers a full filter, sort and rebind over the whole snapshot.
            _txtFilter.TextChanged += delegate(object e, EventArgs g) { this.m_Napln(); };
            oLista.Controls.Add(_txtFilter);

            _chkLenHodnoty = m_Zaskrtavatko("len s hodnotou", 286);
            _chkLenHodnoty.CheckedChanged += delegate(object e, EventArgs g) { this.m_Napln(); };
            oLista.Controls.Add(_chkLenHodnoty);

            _cmbSkupina = new ComboBox();
            _cmbSkupina.DropDownStyle = ComboBoxStyle.DropDownList;
            _cmbSkupina.FlatStyle     = FlatStyle.Flat;
            _cmbSkupina.BackColor     = Theme.c_PanelSvetly;
            _cmbSkupina.ForeColor     = Theme.c_Text;
            _cmbSkupina.SetBounds(420, 10, 190, 24);
            // The item order must match i_arrSkupiny position by position, because m_Napln maps
            // the selected index straight into that array; both hold twelve entries.
            _cmbSkupina.Items.AddRange(new Object[]
            {
                Texty.m_T("— všetky skupiny —"),
                Texty.m_T("mapované (hocijako)"),
                Texty.m_T("z databázy"),
                Texty.m_T("podmienka"),
                Texty.m_T("vždy rovnaké"),
                Texty.m_T("nevieme odkiaľ"),
                Texty.m_T("naše pravidlo"),
                Texty.m_T("mažeme"),
                Texty.m_T("neuložené"),
                Texty.m_T("voľné"),
                Texty.m_T("povinné"),
                Texty.m_T("v doklade"),
            });
            // The initial index is set before the handler is attached, so no refill runs here
            // while _mriezka and _lblStav do not exist yet.
            _cmbSkupina.SelectedIndex = 0;
            _cmbSkupina.SelectedIndexChanged += delegate(object e, EventArgs g) { this.m_Napln(); };
            oLista.Controls.Add(_cmbSkupina);

            Button oUloz = Theme.m_Tlacidlo("Uložiť do súboru…", 150);
            oUloz.SetBounds(624, 8, 150, 28);
            oUloz.Click += delegate(object e, EventArgs g) { this.m_Uloz(); };
            oLista.Controls.Add(oUloz);

            Button oKopiruj = Theme.m_Tlacidlo("Kopírovať všetko", 140);
            oKopiruj.SetBounds(782, 8, 140, 28);
            oKopiruj.Click += delegate(object e, EventArgs g) { this.m_KopirujVsetko(); };
            oLista.Controls.Add(oKopiruj);

            _lblStav = new Label();
            _lblStav.Dock      = DockStyle.Bottom;
            _lblStav.Height    = 24;
            _lblStav.BackColor = Theme.c_Panel;
            _lblStav.ForeColor = Theme.c_TextSlaby;
            _lblStav.TextAlign = ContentAlignment.MiddleLeft;
            _lblStav.Padding   = new Padding(12, 0, 0, 0);
            this.Controls.Add(_lblStav);

            _mriezka = new DataGridView();
            _mriezka.Dock                 = DockStyle.Fill;
            _mriezka.BackgroundColor      = Theme.c_Pozadie;
            _mriezka.BorderStyle          = BorderStyle.None;
            _mriezka.AllowUserToAddRows     = false;
            _mriezka.AllowUserToDeleteRows  = false;
            _mriezka.ReadOnly             = true;
            _mriezka.RowHeadersVisible    = true;
            _mriezka.RowHeadersWidth      = 24;
            _mriezka.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            _mriezka.RowHeadersDefaultCellStyle.BackColor          = Theme.c_Panel;
            _mriezka.RowHeadersDefaultCellStyle.SelectionBackColor = Theme.c_PanelSvetly;
            _mriezka.SelectionMode        = DataGridViewSelectionMode.CellSelect;
            _mriezka.MultiSelect          = true;
            // Header text is included when the grid's own copy is used, although Ctrl+C is
            // intercepted in ProcessCmdKey for the whole window.
            _mriezka.ClipboardCopyMode    = DataGridViewClipboardCopyMode.EnableAlwaysIncludeHeaderText;
            _mriezka.EnableHeadersVisualStyles = false;
            _mriezka.ColumnHeadersDefaultCellStyle.BackColor          = Theme.c_Panel;
            _mriezka.ColumnHeadersDefaultCellStyle.ForeColor          = Theme.c_Text;
            _mriezka.ColumnHeadersDefaultCellStyle.SelectionBackColor = Theme.c_Panel;
            _mriezka.DefaultCellStyle.BackColor                       = Theme.c_Pozadie;
            _mriezka.DefaultCellStyle.ForeColor                       = Theme.c_Text;
            _mriezka.DefaultCellStyle.SelectionBackColor              = Theme.c_PanelSvetly;
            _mriezka.DefaultCellStyle.SelectionForeColor              = Theme.c_Text;
            _mriezka.GridColor     = Color.FromArgb(48, 52, 62);
            _mriezka.Font          = new Font("Consolas", 8.5F);
            this.Controls.Add(_mriezka);
            // The fill-docked grid is added after the top bar and bottom label and brought to
            // front, so it is laid out last and takes only the space they leave.
            _mriezka.BringToFront();

            _mriezka.ColumnHeaderMouseClick += this.m_HlavickaKlik;
            // The menu offers the same actions as the keyboard shortcuts and buttons.
            _mriezka.ContextMenuStrip        = this.m_Ponuka();

            // Columns must exist before the first fill, because sorting reads their
            // DataPropertyName and AutoGenerateColumns is switched off during binding.
            this.m_Stlpce();
            this.m_Napln();

            // Focus moves to the grid once the window is visible, so arrow keys and selection work
            // without a click first.
            this.Shown += delegate(object e, EventArgs g) { _mriezka.Select(); };
        }

        /// <summary>
        /// Ctrl+C a Ctrl+A sa spracúvajú pre celé okno, nech je fokus kdekoľvek.
        /// </summary>
        protected override Boolean ProcessCmdKey(ref Message a_msg, Keys a_kl)
        {
            // This runs before the focused control sees the key, so Ctrl+C in the filter box
            // copies the grid selection rather than the box text; returning true stops further
            // handling.
            if (a_kl == (Keys.Control | Keys.C))
            {
                this.m_KopirujVyber();
                return true;
            }

            // Ctrl+A likewise selects the whole grid even while typing in the filter box.
            if (a_kl == (Keys.Control | Keys.A))
            {
                _mriezka.SelectAll();
                _mriezka.Select();
                return true;
            }

            // All other keys go through normal processing.
            return base.ProcessCmdKey(ref a_msg, a_kl);
        }

        private ContextMenuStrip m_Ponuka()
        {
            // Each brace entry uses the collection's Add(text, image, click handler) overload; the
            // tab in the text right-aligns the shortcut hint in the menu.
            return new ContextMenuStrip
            {
                Items =
                {
                    { Texty.m_T("Vybrať všetko") + "\tCtrl+A", null, delegate(object e, EventArgs g) { _mriezka.SelectAll(); _mriezka.Select(); } },
                    { Texty.m_T("Kopírovať výber") + "\tCtrl+C", null, delegate(object e, EventArgs g) { this.m_KopirujVyber(); } },
                    { Texty.m_T("Kopírovať všetko"),              null, delegate(object e, EventArgs g) { this.m_KopirujVsetko(); } },
                    new ToolStripSeparator(),
                    { Texty.m_T("Uložiť do súboru…"),             null, delegate(object e, EventArgs g) { this.m_Uloz(); } },
                }
            };
        }

        /// <summary>
        /// Builds a flat checkbox at a fixed width of 126 on the toolbar row; only the x position
        /// varies.
        /// </summary>
        private static CheckBox m_Zaskrtavatko(String a_sText, Int32 a_x)
        {
            CheckBox o = new CheckBox { Text = Texty.m_T(a_sText), ForeColor = Theme.c_Text };
            o.SetBounds(a_x, 12, 126, 20);
            o.FlatStyle = FlatStyle.Flat;
            return o;
        }

        private void m_Stlpce()
        {
            // The first argument must name a public property of RiadokXml, because binding and
            // m_Triedenie both look it up by that name; if no property has the name, sorting on
            // that column does nothing.
            this.m_Stlpec("p_Poradie",    "#",          44);
            this.m_Stlpec("p_Sekcia",     "Sekcia",     150);
            this.m_Stlpec("p_Tag",        "Element",    220);
            this.m_Stlpec("p_NazovSk",    "Názov",      170);
            this.m_Stlpec("p_Bt",         "BT",         54);
            this.m_Stlpec("p_Kardinalita","Kard.",      50);
            this.m_Stlpec("p_Povinne",    "Pov.",       40);
            this.m_Stlpec("p_VDoklade",   "V dokl.",    52);
            this.m_Stlpec("p_Povod",      "Pôvod",      130);
            this.m_Stlpec("p_ZdrojSap",   "Zdroj SAP",  150);
            this.m_Stlpec("p_Prevod",     "Prevod",     110);
            this.m_Stlpec("p_Podmienka",  "Podmienka",  130);
            this.m_Stlpec("p_Konstanta",  "Konštanta",  110);
            this.m_Stlpec("p_Hodnota",    "Hodnota EDS", 180);
            this.m_Stlpec("p_HodnotaPo",  "Po úprave",  180);
            this.m_Stlpec("p_Pravidlo",   "Pravidlo",   90);
            this.m_Stlpec("p_Farby",      "Skupiny",    92);
            this.m_Stlpec("p_Cesta",      "Celá cesta", 420);
        }

        private void m_Stlpec(String a_sVlastnost, String a_sNadpis, Int32 a_iSirka)
        {
            DataGridViewTextBoxColumn o = new DataGridViewTextBoxColumn();
            o.DataPropertyName = a_sVlastnost;
            o.HeaderText       = Texty.m_T(a_sNadpis);
            o.Width            = a_iSirka;
            // Programmatic mode stops the grid from sorting itself; clicks go to m_HlavickaKlik,
            // which re-sorts through a full refill.
            o.SortMode         = DataGridViewColumnSortMode.Programmatic;
            _mriezka.Columns.Add(o);
        }

        private void m_HlavickaKlik(object a_o, DataGridViewCellMouseEventArgs a_e)
        {
            // A negative index does not belong to any data column, so such a click is ignored.
            if (a_e.ColumnIndex < 0)
            {
                return;
            }

            // Example: clicking column 3 sorts it ascending, clicking it again sorts descending,
            // and then clicking column 5 sorts column 5 ascending.
            if (_iTriedStlpec == a_e.ColumnIndex)
            {
                _bTriedHore = !_bTriedHore;
            }
            else
            {
                _iTriedStlpec = a_e.ColumnIndex;
                _bTriedHore   = true;
            }

            this.m_Napln();
        }

        /// <summary>
        /// Sorts the already filtered list in place, using the property bound to the sort column;
        /// invalid state or an unknown property leaves the order unchanged.
        /// </summary>
        private void m_Triedenie(List<RiadokXml> a_lst)
        {
            if (_iTriedStlpec < 0 || _iTriedStlpec >= _mriezka.Columns.Count)
            {
                return;
            }

            String sVlastnost = _mriezka.Columns[_iTriedStlpec].DataPropertyName;
            if (String.IsNullOrEmpty(sVlastnost))
            {
                return;
            }

            // Reflection makes any column sortable without a separate comparer for each one.
            PropertyInfo oProp = typeof(RiadokXml).GetProperty(sVlastnost);
            if (oProp == null)
            {
                return;
            }

            // The direction is copied to a local, so the comparer uses one fixed value for the
            // whole sort.
            Boolean bHore = _bTriedHore;

            a_lst.Sort(delegate(RiadokXml x, RiadokXml y)
            {
                Object oX = oProp.GetValue(x, null);
                Object oY = oProp.GetValue(y, null);
                // Null values compare as empty strings and therefore sort before any text in
                // ascending order.
                String sX = oX == null ? "" : Convert.ToString(oX);
                String sY = oY == null ? "" : Convert.ToString(oY);

                Int32 iCmp;
                Int32 iX, iY;
                // Values compare as integers only when both parse, so "9" comes before "10";
                // otherwise they compare as culture-aware, case-insensitive text, where "10" would
                // come before "9".
                if (Int32.TryParse(sX, out iX) && Int32.TryParse(sY, out iY))
                {
                    iCmp = iX.CompareTo(iY);
                }
                else
                {
                    iCmp = String.Compare(sX, sY, StringComparison.CurrentCultureIgnoreCase);
                }

                // Descending order just negates the comparison result.
                return bHore ? iCmp : -iCmp;
            });
        }

        private void m_Sipka()
        {
            foreach (DataGridViewColumn oS in _mriezka.Columns)
            {
                // All arrows are cleared first, so at most one column shows a sort glyph.
                oS.HeaderCell.SortGlyphDirection = SortOrder.None;
            }

            // With _iTriedStlpec at -1 no arrow is set, matching the unsorted order.
            if (_iTriedStlpec >= 0 && _iTriedStlpec < _mriezka.Columns.Count)
            {
                _mriezka.Columns[_iTriedStlpec].HeaderCell.SortGlyphDirection = _bTriedHore ? SortOrder.Ascending : SortOrder.Descending;
            }
        }

        private void m_Napln()
        {
            // Surrounding spaces are trimmed, so a filter of only spaces counts as no filter.
            String sHladane = (_txtFilter.Text ?? "").Trim();
            // Maps the combo position to a group code, e.g. position 1 gives -2 (any mapping) and
            // position 2 gives 0.
            Int32 iSkupina   = i_arrSkupiny[_cmbSkupina.SelectedIndex];

            List<RiadokXml> lst = new List<RiadokXml>();

            foreach (RiadokXml oR in _lst)
            {
                // With the checkbox on, a row stays only if at least one of the two values, before
                // or after adjustment, is non-empty.
                if (_chkLenHodnoty.Checked && String.IsNullOrEmpty(oR.p_Hodnota) && String.IsNullOrEmpty(oR.p_HodnotaPo))
                {
                    continue;
                }

                if (!m_VSkupine(oR, iSkupina))
                {
                    continue;
                }

                // A row is kept only if it passes all three tests: the value check, the group and
                // the text search.
                if (sHladane.Length > 0 && !m_Sedi(oR, sHladane))
                {
                    continue;
                }

                lst.Add(oR);
            }

            // Only the filtered copy is sorted, never the snapshot.
            this.m_Triedenie(lst);

            // Clearing the source drops the old binding before the new list is attached;
            // AutoGenerateColumns is off so only the defined columns appear, not extra ones for
            // other public properties.
            _mriezka.DataSource = null;
            _mriezka.AutoGenerateColumns = false;
            _mriezka.DataSource = lst;

            // The arrow is set after binding, once the new rows are in place.
            this.m_Sipka();

            // Example: 12 matching rows out of 340 give "Riadkov: 12 z 340", followed by the model
            // description and usage hints.
            _lblStav.Text = Texty.m_T("Riadkov: {0} z {1}", lst.Count, _lst.Count) +
                (_model == null ? "" : "   ·   " + _model.p_Popis) + "   ·   " +
                Texty.m_T("Ctrl+A všetko, Ctrl+C kopíruj, pravé tlačidlo = ponuka") + "   ·   " +
                Texty.m_T("klik na hlavičku triedi");
        }

        /// <summary>
        /// -1 lets every row through, -2 accepts a row holding any of five groups, and any other
        /// code is cast to SkupinaFarby and tested alone.
        /// </summary>
        private static Boolean m_VSkupine(RiadokXml a_r, Int32 a_iSkupina)
        {
            if (a_iSkupina == -1)
            {
                return true;
            }

            if (a_iSkupina == -2)
            {
                return a_r.m_Ma(SkupinaFarby.ZDatabazy) || a_r.m_Ma(SkupinaFarby.Podmienka) ||
                       a_r.m_Ma(SkupinaFarby.VzdyRovnake) || a_r.m_Ma(SkupinaFarby.NasePravidlo) ||
                       a_r.m_Ma(SkupinaFarby.Neulozene);
            }

            return a_r.m_Ma((SkupinaFarby)a_iSkupina);
        }

        /// <summary>
        /// Case-insensitive substring search over ten text properties; columns such as Podmienka,
        /// Konštanta and Prevod are not among them.
        /// </summary>
        private static Boolean m_Sedi(RiadokXml a_r, String a_s)
        {
            return m_Ma(a_r.p_Tag, a_s) || m_Ma(a_r.p_NazovSk, a_s) || m_Ma(a_r.p_Bt, a_s) ||
                   m_Ma(a_r.p_ZdrojSap, a_s) || m_Ma(a_r.p_Hodnota, a_s) || m_Ma(a_r.p_HodnotaPo, a_s) ||
                   m_Ma(a_r.p_Cesta, a_s) || m_Ma(a_r.p_Sekcia, a_s) || m_Ma(a_r.p_Povod, a_s) ||
                   m_Ma(a_r.p_Pravidlo, a_s);
        }

        private static Boolean m_Ma(String a_sText, String a_sHladane)
        {
            // Null or empty text never matches.
            return !String.IsNullOrEmpty(a_sText) && a_sText.IndexOf(a_sHladane, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        /// <summary>Všetky riadky mriežky s hlavičkou, oddelené tabulátormi.</summary>
        private String m_Text()
        {
            // Uses every row currently in the grid, so filter and sort apply, and columns in
            // collection order rather than on-screen display order.
            StringBuilder o = new StringBuilder();

            for (Int32 i = 0; i < _mriezka.Columns.Count; i++)
            {
                if (i > 0)
                {
                    o.Append('\t');
                }
                o.Append(_mriezka.Columns[i].HeaderText);
            }
            o.AppendLine();

            foreach (DataGridViewRow oR in _mriezka.Rows)
            {
                for (Int32 i = 0; i < _mriezka.Columns.Count; i++)
                {
                    if (i > 0)
                    {
                        o.Append('\t');
                    }

                    Object oV = oR.Cells[i].Value;
                    String s  = oV == null ? "" : Convert.ToString(oV);
                    // Tabs and line breaks become spaces and carriage returns are dropped, so each
                    // value stays one field and each row stays one line; "a\r\nb" becomes "a b".
                    o.Append(s.Replace('\t', ' ').Replace("\r", "").Replace('\n', ' '));
                }
                o.AppendLine();
            }

            return o.ToString();
        }

        private void m_KopirujVsetko()
        {
            // The count reported is the number of filtered rows, not the model's total.
            this.m_DoSchranky(this.m_Text(), Texty.m_T("{0} riadkov (všetko)", _mriezka.Rows.Count));
        }

        /// <summary>
        /// Kopíruje označené bunky: riadky a stĺpce, v ktorých je niečo označené, s hlavičkou.
        /// Bez výberu kopíruje všetko.
        /// </summary>
        private void m_KopirujVyber()
        {
            // With no selected cells, the whole visible grid is copied.
            if (_mriezka.SelectedCells.Count == 0)
            {
                this.m_KopirujVsetko();
                return;
            }

            this.m_DoSchranky(this.m_TextVyberu(), Texty.m_T("{0} buniek", _mriezka.SelectedCells.Count));
        }

        private String m_TextVyberu()
        {
            List<Int32> lstRiadky = new List<Int32>();
            List<Int32> lstStlpce = new List<Int32>();

            // Collects the distinct rows and columns that hold any selected cell. The output
            // covers every row × column pair among them: selecting (row 2, col 1) and (row 5, col
            // 4) copies a 2×2 block that also includes (2,4) and (5,1).
            foreach (DataGridViewCell oB in _mriezka.SelectedCells)
            {
                if (!lstRiadky.Contains(oB.RowIndex))
                {
                    lstRiadky.Add(oB.RowIndex);
                }
                if (!lstStlpce.Contains(oB.ColumnIndex))
                {
                    lstStlpce.Add(oB.ColumnIndex);
                }
            }

            // Both lists are filled from the same cells, so this only returns empty text when
            // nothing was collected.
            if (lstRiadky.Count == 0 || lstStlpce.Count == 0)
            {
                return "";
            }

            // Rows follow their grid order, and columns follow DisplayIndex, so the copy matches
            // the on-screen column order even if columns were moved.
            lstRiadky.Sort();
            lstStlpce.Sort(delegate(Int32 x, Int32 y) { return _mriezka.Columns[x].DisplayIndex.CompareTo(_mriezka.Columns[y].DisplayIndex); });

            StringBuilder o = new StringBuilder();

            for (Int32 i = 0; i < lstStlpce.Count; i++)
            {
                if (i > 0)
                {
                    o.Append('\t');
                }
                o.Append(_mriezka.Columns[lstStlpce[i]].HeaderText);
            }
            o.AppendLine();

            foreach (Int32 iRiadok in lstRiadky)
            {
                for (Int32 i = 0; i < lstStlpce.Count; i++)
                {
                    if (i > 0)
                    {
                        o.Append('\t');
                    }
                    o.Append(m_Bunka(_mriezka.Rows[iRiadok].Cells[lstStlpce[i]].Value));
                }
                o.AppendLine();
            }

            return o.ToString();
        }

        /// <summary>
        /// Applies the same cleaning as m_Text, so copied values are never split across extra
        /// fields or lines.
        /// </summary>
        private static String m_Bunka(Object a_o)
        {
            String s = a_o == null ? "" : Convert.ToString(a_o);
            return s.Replace('\t', ' ').Replace("\r", "").Replace('\n', ' ');
        }

        private void m_DoSchranky(String a_sText, String a_sPopis)
        {
            try
            {
                // Empty text is reported here and not passed to the clipboard, which rejects an
                // empty string.
                if (String.IsNullOrEmpty(a_sText))
                {
                    _lblStav.Text = Texty.m_T("Nie je čo kopírovať.");
                    return;
                }

                // The clipboard can also fail while another process holds it; the catch turns that
                // into a status message instead of an unhandled error.
                Clipboard.SetText(a_sText);
                _lblStav.Text = Texty.m_T("Skopírované — {0}. Vlož do Excelu cez Ctrl+V.", a_sPopis);
            }
            catch (Exception oEx)
            {
                _lblStav.Text = Texty.m_T("Kopírovanie zlyhalo") + ": " + oEx.Message;
            }
        }

        private void m_Uloz()
        {
            // The dialog is disposed after use; cancelling it writes nothing.
            using (SaveFileDialog oDlg = new SaveFileDialog())
            {
                oDlg.Filter   = Texty.m_T("Text oddelený tabulátormi") + " (*.txt)|*.txt|" + Texty.m_T("Všetko") + " (*.*)|*.*";
                oDlg.FileName = "prehlad_schemy.txt";

                if (oDlg.ShowDialog(this) != DialogResult.OK)
                {
                    return;
                }

                try
                {
                    // Writes the same text as "Kopírovať všetko"; UTF8Encoding(true) adds a
                    // byte-order mark so readers detect UTF-8 and keep the diacritics.
                    File.WriteAllText(oDlg.FileName, this.m_Text(), new UTF8Encoding(true));
                    _lblStav.Text = Texty.m_T("Uložené") + ": " + oDlg.FileName;
                }
                catch (Exception oEx)
                {
                    // A write failure such as a locked file or missing permission is shown in the
                    // status line; nothing is retried.
                    _lblStav.Text = Texty.m_T("Uloženie zlyhalo") + ": " + oEx.Message;
                }
            }
        }
    }
}
