/*
 * Shows an XML string in its own window, on an STA thread started by the static entry points,
 * either as a collapsible element tree or as indented read-only text. Construction formats the XML
 * once with XmlDocument and XmlWriter, then parses it again to build tree nodes whose Tag holds
 * the source XmlNode, which is later used to copy one branch. Search, expand/collapse, copy and
 * save act on whichever of the two views is visible, and switching views resets the shared search
 * position. Failures from parsing, the clipboard or file writing are reported in the bottom status
 * label rather than thrown.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Ui {

    // Vlastne okno s vytvorenym XML. Hore je hladanie, v strede skladba
    // ako strom (alebo odsadeny text), dole tlacidla a stav.
    //
    // Spusta sa v samostatnom vlakne, aby neblokovalo volajuceho.
    public class FormXmlText : Form {

        /// <summary>
        /// Depth the tree is opened to after loading: with 2 the root element is expanded and its
        /// children are listed but collapsed.
        /// </summary>
        private const int c_iUrovenNaStart = 2;

        private readonly string _sXml;
        private readonly string _sPopis;
        private TreeView _strom;
        private TextBox _txt;
        private Label _lblStav;
        private Button _btnPrepni;
        private TextBox _txtHladaj;
        // pozicia posledneho najdenia (znak v texte) ...
        private int _iHladajOd;
        // ... a strom: na akom uzle sme skoncili, aby dalsi Enter isiel dalej
        private TreeNode _uzolNajdeny;
        /// <summary>
        /// True opens the window in text view; it also drops the invalid-XML note from the status
        /// line.
        /// </summary>
        private readonly bool _bText;

        // Okno bezi vo vlastnom STA vlakne.
        public static void m_Zobraz(string a_sXml, string a_sPopis) {
            // Defaults to tree view.
            m_Zobraz(a_sXml, a_sPopis, false);
        }

        // a_bText = true: hned text, bez stromu (pre Log)
        public static void m_Zobraz(string a_sXml, string a_sPopis, bool a_bText) {
            // Application.Run keeps a message loop going on this thread until the form closes, so
            // the caller returns immediately after Start.
            Thread vlakno = new Thread(() => {
                try {
                    Application.EnableVisualStyles();
                    Application.Run(new FormXmlText(a_sXml, a_sPopis, a_bText));
                } catch (Exception chyba) {
                    // Any exception while building or running the form ends up here, on the same
                    // thread, instead of being lost with the thread.
                    MessageBox.Show(chyba.ToString(), "eFAKTURA - XML sa nepodarilo zobraziť", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            });
            // WinForms windows, the clipboard and SaveFileDialog need a single-threaded apartment,
            // which must be set before Start.
            vlakno.SetApartmentState(ApartmentState.STA);
            // As a background thread it does not keep the process alive; an open window disappears
            // when the application's foreground threads end.
            vlakno.IsBackground = true;
            vlakno.Name = "jalmeDex XML";
            vlakno.Start();
        }

        public FormXmlText(string a_sXml, string a_sPopis)
            : this(a_sXml, a_sPopis, false) {
        }

        public FormXmlText(string a_sXml, string a_sPopis, bool a_bText) {
            // Null inputs become empty strings so later Length and concatenation calls need no
            // null checks.
            _sXml = a_sXml ?? "";
            _sPopis = a_sPopis ?? "";
            _bText = a_bText;
            m_Postav();
        }

        // naposledy hladany text
        private string _sHladaneNaposledy = "";

        private void m_Postav() {
            Text = (_bText ? "eFAKTURA - Log   " : "eFAKTURA - XML   ") + _sPopis;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(1000, 700);
            MinimumSize = new Size(500, 300);

            // Search bar: the text box, the button, Enter and F3 all lead to m_Hladaj.
            Panel panelHladaj = new Panel { Dock = DockStyle.Top, Height = 32 };
            Label lbl = new Label();
            lbl.Text = Texty.m_T("Hľadaj");
            lbl.SetBounds(8, 9, 45, 18);
            panelHladaj.Controls.Add(lbl);
            _txtHladaj = new TextBox();
            _txtHladaj.Name = "txtHladaj";
            _txtHladaj.SetBounds(56, 5, 300, 22);
            panelHladaj.Controls.Add(_txtHladaj);
            Button btnHladaj = new Button();
            btnHladaj.Name = "btnHladaj";
            btnHladaj.Text = Texty.m_T("Hľadaj");
            btnHladaj.SetBounds(364, 4, 90, 24);
            btnHladaj.Click += (s, e) => m_Hladaj();
            panelHladaj.Controls.Add(btnHladaj);
            Label nap = new Label {
                Text = Texty.m_T("Enter alebo F3 hľadá ďalej"),
                AutoSize = true,
                ForeColor = Color.Gray
            };
            nap.SetBounds(464, 9, 200, 18);
            panelHladaj.Controls.Add(nap);
            _txtHladaj.KeyDown += (s, e) => {
                if (e.KeyCode != Keys.Return) {
                    return;
                }
                // SuppressKeyPress stops the Enter key from also reaching the single-line box, so
                // it is not passed on as a keystroke after the search runs.
                e.Handled = true;
                e.SuppressKeyPress = true;
                m_Hladaj();
            };

            Panel panelDole = new Panel { Dock = DockStyle.Bottom, Height = 34 };
            _btnPrepni = m_Tlacidlo(panelDole, "Zobraziť ako text", 8, m_Prepni);
            m_Tlacidlo(panelDole, "Rozbaliť všetko", 128, (s, e) => m_Vsetko(true));
            m_Tlacidlo(panelDole, "Zbaliť všetko", 248, (s, e) => m_Vsetko(false));
            m_Tlacidlo(panelDole, "Ulož ako…", 368, m_UlozAko);
            m_Tlacidlo(panelDole, "Zavri", 488, (s, e) => Close());
            // The left padding of 610 pushes the status text past the five buttons, which end at
            // 488 + 112 = 600 pixels.
            _lblStav = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(610, 0, 8, 0) };
            panelDole.Controls.Add(_lblStav);

            string sChyba;
            // Formatting runs before either view exists; sChyba stays empty on success and carries
            // the parser message otherwise, which m_NaplnStrom and the status line both use.
            string sText = m_Odsad(_sXml, out sChyba);

            _txt = new TextBox();
            _txt.Dock = DockStyle.Fill;
            _txt.Multiline = true;
            _txt.ReadOnly = true;
            _txt.WordWrap = false;
            _txt.ScrollBars = ScrollBars.Both;
            _txt.Font = new Font("Consolas", 9.75f);
            // MaxLength 0 lifts the default character limit so large documents are not cut off.
            _txt.MaxLength = 0;
            _txt.BackColor = Color.White;
            // Keeps the search hit highlighted after focus leaves the text box.
            _txt.HideSelection = false;
            _txt.Text = sText;
            _txt.Visible = false;

            _strom = new TreeView();
            _strom.Dock = DockStyle.Fill;
            _strom.Font = new Font("Consolas", 9.75f);
            // Keeps the found or right-clicked node highlighted when the tree loses focus.
            _strom.HideSelection = false;
            _strom.ShowLines = true;
            _strom.ShowPlusMinus = true;
            _strom.ShowRootLines = true;
            _strom.ContextMenuStrip = m_Menu();
            _strom.MouseDown += (s, e) => {
                if (e.Button != MouseButtons.Right) {
                    return;
                }
                // pravym klikom sa uzol aj vyberie, aby menu pracovalo s nim
                TreeNode tuVoUzle = _strom.GetNodeAt(e.X, e.Y);
                if (tuVoUzle != null) {
                    _strom.SelectedNode = tuVoUzle;
                }
            };
            m_NaplnStrom(sChyba);

            // The Fill controls are added before the top and bottom panels; WinForms docks
            // later-added controls first, so the panels claim their edges and the tree and text
            // fill only what remains.
            Controls.Add(_strom);
            Controls.Add(_txt);
            Controls.Add(panelHladaj);
            Controls.Add(panelDole);

            // Log sa otvara rovno ako text
            if (_bText) {
                _strom.Visible = false;
                _txt.Visible = true;
                _btnPrepni.Text = Texty.m_T("Zobraziť ako strom");
            }

            // Size is characters divided by 1024 with integer division, so 2047 characters show as
            // 1 kB and anything under 1024 as 0 kB.
            _lblStav.Text = (_sXml.Length / 1024).ToString() + " kB" + (!_bText && sChyba.Length > 0 ? "   ·   neplatné XML: " + sChyba : "");

            // KeyPreview lets the form see Escape and F3 before the focused control, so they work
            // from the tree, the text or the search box.
            KeyPreview = true;
            KeyDown += (s, e) => {
                if (e.KeyCode == Keys.Escape) {
                    Close();
                } else if (e.KeyCode == Keys.F3) {
                    e.Handled = true;
                    m_Hladaj();
                }
            };
        }

        /// <summary>
        /// Every bottom button has the same size and row; only the left edge differs, in steps of
        /// 120 pixels.
        /// </summary>
        private Button m_Tlacidlo(Control a_rodic, string a_sText, int a_iLeft, EventHandler a_klik) {
            Button b = new Button();
            b.Text = Texty.m_T(a_sText);
            b.SetBounds(a_iLeft, 5, 112, 24);
            b.Click += a_klik;
            a_rodic.Controls.Add(b);
            // Brings the button in front of the Fill status label, which spans the whole panel and
            // is added after the buttons.
            b.BringToFront();
            return b;
        }

        private ContextMenuStrip m_Menu() {
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Rozbaliť túto skupinu", null, (s, e) => m_Vetva(true));
            menu.Items.Add("Zbaliť túto skupinu", null, (s, e) => m_Vetva(false));
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Rozbaliť všetko", null, (s, e) => m_Vsetko(true));
            menu.Items.Add("Zbaliť všetko", null, (s, e) => m_Vsetko(false));
            menu.Items.Add(new ToolStripSeparator());
            ToolStripMenuItem rozbalUroven = new ToolStripMenuItem("Rozbaliť po úroveň");
            for (int i = 1; i <= 6; i++) {
                // The for variable is one variable shared by all iterations; without this copy
                // every handler would see its final value 7 instead of 1 to 6.
                int iU = i;
                rozbalUroven.DropDownItems.Add(iU.ToString(), null, (s, e) => m_PoUroven(iU));
            }
            menu.Items.Add(rozbalUroven);
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Kopíruj túto skupinu ako XML", null, (s, e) => m_KopirujVetvu());
            menu.Items.Add("Kopíruj celé XML", null, (s, e) => m_KopirujVsetko());
            return menu;
        }

        // === strom ===

        private void m_NaplnStrom(string a_sChyba) {
            // BeginUpdate is balanced by EndUpdate in finally, including on the early return for
            // invalid XML.
            _strom.BeginUpdate();
            try {
                _strom.Nodes.Clear();
                // Invalid XML was already reported by m_Odsad, so a single hint node replaces the
                // tree and the text view holds the raw input.
                if (a_sChyba.Length > 0) {
                    _strom.Nodes.Add("XML sa nedá rozobrať - pozri text");
                    return;
                }
                XmlDocument xml = new XmlDocument { PreserveWhitespace = false };
                // Parses the raw XML again rather than the formatted text. An empty input produces
                // no error in m_Odsad, so LoadXml throws here and the catch shows its message as
                // the only node.
                xml.LoadXml(_sXml);
                // Top-level children can include the declaration, comments and the root element;
                // m_Uzol returns null for those that get no node.
                foreach (XmlNode korene in xml.ChildNodes) {
                    TreeNode u = m_Uzol(korene);
                    if (u != null) {
                        _strom.Nodes.Add(u);
                    }
                }
                m_PoUroven(c_iUrovenNaStart);
            } catch (Exception chyba) {
                _strom.Nodes.Clear();
                _strom.Nodes.Add("strom sa nepodarilo zostaviť: " + chyba.Message);
            } finally {
                _strom.EndUpdate();
            }
        }

        // Uzol nesie XmlNode v Tag.
        private static TreeNode m_Uzol(XmlNode a_n) {
            // Returns null for node types that get no tree node: whitespace, the declaration, text
            // and CDATA (which appear in their parent's label instead), and anything other than
            // comments and elements.
            if (a_n.NodeType == XmlNodeType.Whitespace || a_n.NodeType == XmlNodeType.SignificantWhitespace || a_n.NodeType == XmlNodeType.XmlDeclaration) {
                return null;
            }
            if (a_n.NodeType == XmlNodeType.Comment) {
                return new TreeNode("<!-- " + m_Skrat(a_n.Value, 120) + " -->") { ForeColor = Color.Gray, Tag = a_n };
            }
            if (a_n.NodeType == XmlNodeType.Text || a_n.NodeType == XmlNodeType.CDATA) {
                return null;
            }
            if (a_n.NodeType != XmlNodeType.Element) {
                return null;
            }

            // Builds a one-line label: name, then attributes cut to 40 characters, then text cut
            // to 160. For example, an element Suma with attribute mena="EUR" and text 12.50 shows
            // as Suma  mena="EUR"   12.50.
            StringBuilder sB = new StringBuilder();
            sB.Append(a_n.Name);
            if (a_n.Attributes != null && a_n.Attributes.Count > 0) {
                foreach (XmlAttribute a in a_n.Attributes) {
                    // deklaracie menných priestorov sa v hlavicke nezobrazuju
                    if (a.Name == "xmlns" || a.Name.StartsWith("xmlns:", StringComparison.Ordinal)) {
                        continue;
                    }
                    sB.Append("  ").Append(a.Name).Append("=\"").Append(m_Skrat(a.Value, 40)).Append('"');
                }
            }

            // An empty element yields "" rather than null, so it still counts as a leaf; the label
            // gets a trailing gap and the element gets no children.
            string sText = m_LenText(a_n);
            if (sText != null) {
                sB.Append("   ").Append(m_Skrat(sText, 160));
            }

            TreeNode u = new TreeNode(sB.ToString());
            u.Tag = a_n;
            // Only elements with nested elements get child nodes; a leaf's text is already in its
            // label, so comments inside a leaf never become nodes.
            if (sText == null) {
                foreach (XmlNode d in a_n.ChildNodes) {
                    TreeNode dieta = m_Uzol(d);
                    if (dieta != null) {
                        u.Nodes.Add(dieta);
                    }
                }
            }
            return u;
        }

        // Text elementu, len ked nema vnorene elementy - inak null.
        private static string m_LenText(XmlNode a_n) {
            // A single child element makes the whole element non-leaf, even when text sits beside
            // it.
            foreach (XmlNode d in a_n.ChildNodes) {
                if (d.NodeType == XmlNodeType.Element) {
                    return null;
                }
            }
            // InnerText joins all descendant text, here only the element's own text and CDATA,
            // with outer whitespace trimmed.
            return (a_n.InnerText ?? "").Trim();
        }

        // Text na jeden riadok, najviac a_iMax znakov.
        private static string m_Skrat(string a_s, int a_iMax) {
            // CR and LF each become a space, so a CRLF pair inside the text turns into two spaces.
            string s = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
            if (s.Length <= a_iMax) {
                return s;
            }
            // Result is at most a_iMax + 1 characters: 200 characters with a_iMax 160 return the
            // first 160 plus the ellipsis.
            return s.Substring(0, a_iMax) + "…";
        }

        private void m_Vsetko(bool a_bRozbalit) {
            // Expanding only makes sense in the tree, so the text view is switched away first;
            // this also resets the search position.
            if (!_strom.Visible) {
                m_Prepni(null, null);
            }
            _strom.BeginUpdate();
            try {
                if (a_bRozbalit) {
                    _strom.ExpandAll();
                } else {
                    _strom.CollapseAll();
                }
            } finally {
                _strom.EndUpdate();
            }
        }

        private void m_Vetva(bool a_bRozbalit) {
            TreeNode u = _strom.SelectedNode;
            if (u == null) {
                _lblStav.Text = "najprv klikni na skupinu";
                return;
            }
            _strom.BeginUpdate();
            try {
                if (a_bRozbalit) {
                    // ExpandAll opens the whole branch below the selected node, while
                    // Collapse(false) closes the node together with all its descendants.
                    u.ExpandAll();
                } else {
                    u.Collapse(false);
                }
            } finally {
                _strom.EndUpdate();
            }
        }

        // Po uroven a_iUroven sa uzly rozbalia, hlbsie sa zbalia.
        private void m_PoUroven(int a_iUroven) {
            // Switches to the tree first when the text view is showing.
            if (!_strom.Visible) {
                m_Prepni(null, null);
            }
            _strom.BeginUpdate();
            try {
                foreach (TreeNode u in _strom.Nodes) {
                    m_PoUroven(u, a_iUroven);
                }
            } finally {
                _strom.EndUpdate();
            }
            _lblStav.Text = "rozbalené po úroveň " + a_iUroven.ToString();
        }

        private static void m_PoUroven(TreeNode a_u, int a_iUroven) {
            // Level is 0 for top-level nodes. With a_iUroven 2, a root (0 + 1 < 2) is expanded and
            // its children (1 + 1 = 2) are collapsed, so exactly two levels are visible.
            if (a_u.Level + 1 < a_iUroven) {
                a_u.Expand();
            } else {
                a_u.Collapse(false);
            }
            // Recurses into collapsed nodes too, so deeper expansion state is reset and does not
            // reappear when the user opens a node.
            foreach (TreeNode d in a_u.Nodes) {
                m_PoUroven(d, a_iUroven);
            }
        }

        // === hladanie ===

        private void m_Hladaj() {
            // The text is trimmed, so surrounding spaces in the search box are ignored.
            string sText = _txtHladaj.Text.Trim();
            if (sText.Length == 0) {
                _lblStav.Text = "napíš, čo hľadať";
                return;
            }
            // novy text sa hlada od zaciatku
            if (!string.Equals(sText, _sHladaneNaposledy, StringComparison.Ordinal)) {
                _sHladaneNaposledy = sText;
                _iHladajOd = 0;
                _uzolNajdeny = null;
            }
            // The search runs only in the visible view; each view keeps its own position, and
            // m_Prepni clears both.
            if (_strom.Visible) {
                m_HladajVStrome(sText);
            } else {
                m_HladajVTexte(sText);
            }
        }

        private void m_HladajVStrome(string a_sText) {
            bool bOd_zac = false;
            // First search from after the last hit; if that fails and there was a last hit, search
            // once more from the top and say so in the status line.
            TreeNode najdeny = m_DalsiUzol(_uzolNajdeny, a_sText);
            if (najdeny == null && _uzolNajdeny != null) {
                najdeny = m_DalsiUzol(null, a_sText);
                bOd_zac = true;
            }
            // Reached only when the text is in no node at all; clearing the last hit makes the
            // next try start from the top.
            if (najdeny == null) {
                _uzolNajdeny = null;
                _lblStav.Text = "„" + a_sText + "“ sa v XML nenašlo";
                return;
            }
            _uzolNajdeny = najdeny;
            // EnsureVisible expands collapsed ancestors so a hit deep in a closed branch can be
            // shown and selected.
            najdeny.EnsureVisible();
            _strom.SelectedNode = najdeny;
            _strom.Focus();
            _lblStav.Text = "„" + a_sText + "“" + (bOd_zac ? "   ·   hľadané znova od začiatku" : "");
        }

        // dalsi uzol za a_poUzle (ak je null, od prveho), do hlbky
        private TreeNode m_DalsiUzol(TreeNode a_poUzle, string a_sText) {
            // With no previous hit, matching is on from the first node; otherwise it turns on only
            // after the previous hit is passed.
            bool bHladamUz = a_poUzle == null;
            return m_DalsiUzol(_strom.Nodes, a_poUzle, a_sText, ref bHladamUz);
        }

        /// <summary>
        /// Pre-order, depth-first walk. The flag is passed by ref so the point where a_poUzle is
        /// passed carries across recursion levels. For roots A(children B, C) and D with last hit
        /// B: A is skipped, B turns matching on without being tested itself, and C is tested next.
        /// </summary>
        private static TreeNode m_DalsiUzol(TreeNodeCollection a_uzly, TreeNode a_poUzle, string a_sText, ref bool a_bHladamUz) {
            foreach (TreeNode u in a_uzly) {
                if (a_bHladamUz && u.Text.IndexOf(a_sText, StringComparison.CurrentCultureIgnoreCase) >= 0) {
                    return u;
                }
                if (!a_bHladamUz && ReferenceEquals(u, a_poUzle)) {
                    a_bHladamUz = true;
                }
                // The previous hit's own children are searched right after it, before its
                // siblings.
                TreeNode t = m_DalsiUzol(u.Nodes, a_poUzle, a_sText, ref a_bHladamUz);
                if (t != null) {
                    return t;
                }
            }
            return null;
        }

        private void m_HladajVTexte(string a_sText) {
            bool bOd_zac = false;
            // Math.Min keeps the start index within the range IndexOf accepts. Matching ignores
            // case under the current culture, as in the tree search.
            int mieste = _txt.Text.IndexOf(a_sText, Math.Min(_iHladajOd, _txt.TextLength), StringComparison.CurrentCultureIgnoreCase);
            // Wraps to the start only if the search did not already begin there. For text abcabc
            // and bc: hits at 1 and 4, then nothing from 6, so it wraps back to 1 with the
            // again-from-start note.
            if (mieste < 0 && _iHladajOd > 0) {
                mieste = _txt.Text.IndexOf(a_sText, 0, StringComparison.CurrentCultureIgnoreCase);
                bOd_zac = true;
            }
            if (mieste < 0) {
                _iHladajOd = 0;
                _lblStav.Text = "„" + a_sText + "“ sa v XML nenašlo";
                return;
            }
            // The next search starts right after this hit, so hits never overlap.
            _iHladajOd = mieste + a_sText.Length;
            _txt.Select(mieste, a_sText.Length);
            _txt.ScrollToCaret();
            _txt.Focus();
            _lblStav.Text = "„" + a_sText + "“ na znaku " + mieste.ToString() + (bOd_zac ? "   ·   hľadané znova od začiatku" : "");
        }

        private void m_Prepni(object s, EventArgs e) {
            bool bBol_strom = _strom.Visible;
            _strom.Visible = !bBol_strom;
            _txt.Visible = bBol_strom;
            _btnPrepni.Text = bBol_strom ? "Zobraziť ako strom" : "Zobraziť ako text";
            // Positions in one view mean nothing in the other, so both are cleared and the next
            // search starts at the top.
            _iHladajOd = 0;
            _uzolNajdeny = null;
        }

        private void m_KopirujVetvu() {
            TreeNode u = _strom.SelectedNode;
            // Nodes built from error messages have no Tag, so they fall into the same hint as
            // having no selection.
            XmlNode xu = u == null ? null : u.Tag as XmlNode;
            if (xu == null) {
                _lblStav.Text = "najprv klikni na skupinu";
                return;
            }
            m_DoSchranky(xu.OuterXml, "skupina " + xu.Name);
        }

        // text, ktory sa aj zobrazuje
        private void m_KopirujVsetko() {
            // Copies the indented form, or the raw input when it could not be parsed, not
            // necessarily the exact string passed in.
            m_DoSchranky(_txt.Text, "celé XML");
        }

        private void m_DoSchranky(string a_sText, string a_sCo) {
            try {
                if (string.IsNullOrEmpty(a_sText)) {
                    _lblStav.Text = "niet čo kopírovať";
                    return;
                }
                // Clipboard access can fail, for example while another program holds the
                // clipboard, so errors are caught and shown in the status line.
                Clipboard.SetText(a_sText);
                _lblStav.Text = a_sCo + " - skopírované do schránky";
            } catch (Exception e) {
                _lblStav.Text = "kopírovanie zlyhalo: " + e.Message;
            }
        }

        private void m_UlozAko(object s, EventArgs e) {
            // meno suboru sa navrhne z popisu
            using (SaveFileDialog d = new SaveFileDialog()) {
                d.Filter = "XML (*.xml)|*.xml|Všetky súbory (*.*)|*.*";
                // The suggested name comes from the description after m_BezpecneMeno, for example
                // A/B: x becomes A_B_ x.xml.
                d.FileName = m_BezpecneMeno(_sPopis) + ".xml";
                if (d.ShowDialog(this) != DialogResult.OK) {
                    return;
                }
                try {
                    // UTF-8 bez BOM
                    File.WriteAllText(d.FileName, _txt.Text, new UTF8Encoding(false));
                    _lblStav.Text = "uložené: " + d.FileName;
                } catch (Exception chyba) {
                    _lblStav.Text = "uloženie zlyhalo: " + chyba.Message;
                }
            }
        }

        // Odsadene XML na zobrazenie; ked sa neda rozobrat, vrati povodny
        // text a chybu v a_sChyba.
        private static string m_Odsad(string a_sXml, out string a_sChyba) {
            a_sChyba = "";
            // Empty input returns "" with no error.
            if (string.IsNullOrEmpty(a_sXml)) {
                return "";
            }
            try {
                XmlDocument xml = new XmlDocument();
                xml.PreserveWhitespace = false;
                xml.LoadXml(a_sXml);
                StringBuilder sB = new StringBuilder();
                XmlWriterSettings o = new XmlWriterSettings();
                o.Indent = true;
                o.IndentChars = "  ";
                o.Encoding = new UTF8Encoding(false);
                // Disposing the writer flushes it, so the StringBuilder is read only after the
                // using block ends.
                using (XmlWriter v = XmlWriter.Create(sB, o)) {
                    xml.Save(v);
                }
                return sB.ToString();
            } catch (Exception e) {
                a_sChyba = e.Message;
                // On a parse error the raw text is shown unchanged and the parser message is
                // returned for the status line.
                return a_sXml;
            }
        }

        private static string m_BezpecneMeno(string a_s) {
            string s = (a_s ?? "").Trim();
            if (s.Length == 0) {
                // A blank description still gives a usable file name.
                s = "xml";
            }
            // Replaces each character the file system rejects in file names with an underscore.
            foreach (char z in Path.GetInvalidFileNameChars()) {
                s = s.Replace(z, '_');
            }
            if (s.Length > 60) {
                // Names longer than 60 characters are cut to 60 before .xml is added.
                s = s.Substring(0, 60);
            }
            return s;
        }
    }
}
