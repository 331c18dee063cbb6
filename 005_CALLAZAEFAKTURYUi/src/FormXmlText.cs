/*
 * Shows an XML string in its own window, either as a tree of element rows or as indented text,
 * with search, expand and collapse, copying to the clipboard and saving to a file. The static
 * m_Zobraz starts the form on a separate STA background thread. The constructor indents the XML
 * once with m_Odsad; the parse error it returns decides whether m_NaplnStrom builds the tree or
 * shows a single message row. Both views live in the form at once, m_Prepni swaps which one is
 * visible, and search, expand and level actions act on the visible one. The search state in
 * _sHladaneNaposledy, _iHladajOd and _uzolNajdeny is reset whenever the search text or the view
 * changes.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;


namespace CALLAZA.EFAKTURY.Ui {
	/// <summary>
	/// Zobrazenie XML - ako strom alebo ako odsadeny text, s hladanim.
	/// </summary>
	public class FormXmlText : Form {
		/// <summary>
		/// Level the tree is opened to after filling; with 2, only the root element is expanded and
		/// its children stay collapsed (see the level rule in m_PoUroven).
		/// </summary>
		private const int c_iUrovenNaStart = 2;
		private readonly string _sXml;
		private readonly string _sPopis;
		private TreeView _strom;
		private TextBox _txt;
		private Label _lblStav;
		private Button _btnPrepni;
		/// <summary>
		/// Hladacie pole. Enter alebo tlacidlo - hlada v tom pohlade, ktory je prave
		/// zobrazeny. F3 hlada dalej.
		/// </summary>
		private TextBox _txtHladaj;
		/// <summary>
		/// Character index in _txt.Text where the next text search starts; after a match it points
		/// just past that match.
		/// </summary>
		private int _iHladajOd;
		/// <summary>
		/// Last tree match; the next tree search continues after it in depth-first order, or from
		/// the top when null.
		/// </summary>
		private TreeNode _uzolNajdeny;
		/// <summary>
		/// Chosen once at construction: it sets the first visible view and the title, and
		/// suppresses the parse error in the status line.
		/// </summary>
		private readonly bool _bText;

		/// <summary>
		/// Opens the tree view first.
		/// </summary>
		public static void m_Zobraz(string a_sXml, string a_sPopis) {
			m_Zobraz(a_sXml, a_sPopis, false);
		}

		/// <param name="a_bText">
		/// Hlavny pohlad: true = text, false = strom.
		/// </param>
		public static void m_Zobraz(string a_sXml, string a_sPopis, bool a_bText) {
			// The form gets its own thread and message loop, so the caller is not blocked while
			// the window is open; any exception from building or running the form is shown in a
			// message box instead of escaping the thread.
			System.Threading.Thread iVlakno = new System.Threading.Thread(
				() => {
					try {
						Application.EnableVisualStyles();
						Application.Run(new FormXmlText(a_sXml, a_sPopis, a_bText));
					}
					catch (Exception iChyba) {
						MessageBox.Show(iChyba.ToString(), "eFAKTURA - XML sa nepodarilo zobraziť",
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
				} );
			// WinForms dialogs and the clipboard used by this form need a single-threaded
			// apartment.
			iVlakno.SetApartmentState(System.Threading.ApartmentState.STA);
			// A background thread does not keep the process alive, so an open window ends with the
			// program.
			iVlakno.IsBackground = true;
			iVlakno.Name = "dFeFaktura XML";
			iVlakno.Start();
		}

		public FormXmlText(string a_sXml, string a_sPopis)
			: this(a_sXml, a_sPopis, false) { }

		/// <summary>
		/// Last searched text; a different text resets both search positions in m_Hladaj.
		/// </summary>
		private string _sHladaneNaposledy = "";
		
		public FormXmlText(string a_sXml, string a_sPopis, bool a_bText) {
			// Null becomes empty; empty XML then gives empty text and "0 kB", and the tree shows
			// the build-failure row because LoadXml cannot parse an empty string.
			_sXml = a_sXml ?? "";
			_sPopis = a_sPopis ?? "";
			_bText = a_bText;
			m_Postav();
		}

		private void m_Postav() {
			Text = (_bText ? "eFAKTURA - Log   " : "eFAKTURA - XML   ") + _sPopis;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(1000, 700);
			MinimumSize = new Size(500, 300);

			Panel iLista = new Panel();
			iLista.Dock = DockStyle.Top;
			iLista.Height = 32;
			Label iLblHlada = new Label();
			iLblHlada.Text = Texty.m_T("Hľadaj");
			iLblHlada.SetBounds(8, 9, 45, 18);
			iLista.Controls.Add(iLblHlada);
			_txtHladaj = new TextBox();
			_txtHladaj.Name = "txtHladaj";
			_txtHladaj.SetBounds(56, 5, 300, 22);
			iLista.Controls.Add(_txtHladaj);
			Button iHladaj = new Button();
			iHladaj.Name = "btnHladaj";
			iHladaj.Text = Texty.m_T("Hľadaj");
			iHladaj.SetBounds(364, 4, 90, 24);
			iHladaj.Click += (iOdZdroja, iArgs) => m_Hladaj();
			iLista.Controls.Add(iHladaj);
			Label iPoznamka = new Label();
			iPoznamka.Text = Texty.m_T("Enter alebo F3 hľadá ďalej");
			iPoznamka.AutoSize = true;
			iPoznamka.ForeColor = Color.Gray;
			iPoznamka.SetBounds(464, 9, 200, 18);
			iLista.Controls.Add(iPoznamka);

			// Enter - hladat.
			_txtHladaj.KeyDown += (iOdZdroja, iArgs) => {
				// Only Enter starts a search; SuppressKeyPress keeps the key from reaching the
				// single-line box.
				if (iArgs.KeyCode != Keys.Return) {
					return;
				}
				iArgs.Handled = true;
				iArgs.SuppressKeyPress = true;
				m_Hladaj();
			};

			// Prepinac pohladu + ulozenie.
			Panel iLista2 = new Panel();
			iLista2.Dock = DockStyle.Bottom;
			iLista2.Height = 34;
			// Buttons are 112 pixels wide at 120-pixel steps, so the last one ends at 488 + 112 =
			// 600.
			_btnPrepni = m_Tlacidlo(iLista2, "Zobraziť ako text", 8, m_Prepni);
			m_Tlacidlo(iLista2, "Rozbaliť všetko", 128, (iOdZdroja, iArgs) => m_Vsetko(true));
			m_Tlacidlo(iLista2, "Zbaliť všetko", 248, (iOdZdroja, iArgs) => m_Vsetko(false));
			m_Tlacidlo(iLista2, "Ulož ako…", 368, m_UlozAko);
			m_Tlacidlo(iLista2, "Zavri", 488, (iOdZdroja, iArgs) => Close());
			_lblStav = new Label();
			_lblStav.Dock = DockStyle.Fill;
			_lblStav.TextAlign = ContentAlignment.MiddleLeft;
			// Stav nech sa pod tlacidlami netisne.
			_lblStav.Padding = new Padding(610, 0, 8, 0);
			iLista2.Controls.Add(_lblStav);

			// Obsah - aj text, aj strom stoja v okne; vidno je jeden, druhy je skryty.
			string iChyba;
			// Parsed once here; the text view always shows this result, which is the original text
			// when parsing failed, and the error is handed to the tree fill.
			string iTextOdsadeny = m_Odsad(_sXml, out iChyba);

			_txt = new TextBox();
			_txt.Dock = DockStyle.Fill;
			_txt.Multiline = true;
			_txt.ReadOnly = true;
			_txt.WordWrap = false;
			_txt.ScrollBars = ScrollBars.Both;
			_txt.Font = new Font("Consolas", 9.75f);
			// Zero removes the length limit, so large documents are not truncated.
			_txt.MaxLength = 0;
			_txt.BackColor = Color.White;
			// Keeps a search match highlighted even when focus moves elsewhere.
			_txt.HideSelection = false;
			_txt.Text = iTextOdsadeny;
			_txt.Visible = false;

			_strom = new TreeView();
			_strom.Dock = DockStyle.Fill;
			_strom.Font = new Font("Consolas", 9.75f);
			_strom.HideSelection = false;
			_strom.ShowLines = true;
			_strom.ShowPlusMinus = true;
			_strom.ShowRootLines = true;
			_strom.ContextMenuStrip = m_Menu();
			// Pred menu sa uzol pod kurzorom oznaci.
			_strom.MouseDown += (iOdZdroja, iArgs) => {
				if (iArgs.Button != MouseButtons.Right) {
					return;
				}
				TreeNode iPod = _strom.GetNodeAt(iArgs.X, iArgs.Y);
				if (iPod != null) {
					_strom.SelectedNode = iPod;
				}
			};
			m_NaplnStrom(iChyba);

			// The fill views are added before the panels; WinForms docks the last added controls
			// first, so the top and bottom bars take their edges and the views fill what remains.
			Controls.Add(_strom);
			Controls.Add(_txt);
			Controls.Add(iLista);
			Controls.Add(iLista2);

			// The text view is shown by setting visibility directly; the search state is still
			// empty at this point.
			if (_bText) {
				_strom.Visible = false;
				_txt.Visible = true;
				_btnPrepni.Text = Texty.m_T("Zobraziť ako strom");
			}
			// Size is the string length in characters divided by 1024 with integer division, so
			// 1500 characters show as "1 kB".
			_lblStav.Text = (_sXml.Length / 1024) + " kB"
				+ (!_bText && iChyba.Length > 0 ? "   ·   neplatné XML: " + iChyba : "");

			// KeyPreview lets Escape and F3 reach the form while a child control has focus.
			KeyPreview = true;
			KeyDown += (iOdZdroja, iArgs) => {
				if (iArgs.KeyCode == Keys.Escape) {
					Close();
				} else if (iArgs.KeyCode == Keys.F3) {
					// Dalej od posledne najdenej zhody.
					iArgs.Handled = true;
					m_Hladaj();
				}
			};
		}

		/// <summary>
		/// Creates a 112-pixel button at the given left edge; BringToFront puts it above the fill
		/// status label that spans the whole panel.
		/// </summary>
		private Button m_Tlacidlo(Control a_rodic, string a_sText, int a_iLeft, EventHandler a_klik) {
			Button i = new Button();
			i.Text = Texty.m_T(a_sText);
			i.SetBounds(a_iLeft, 5, 112, 24);
			i.Click += a_klik;
			a_rodic.Controls.Add(i);
			i.BringToFront();
			return i;
		}

		/// <summary>
		/// Context menu for the tree; iUkaz copies the loop variable so each level item captures
		/// its own value, 1 to 6, instead of the final one.
		/// </summary>
		private ContextMenuStrip m_Menu() {
			ContextMenuStrip iMenu = new ContextMenuStrip();
			iMenu.Items.Add("Rozbaliť túto skupinu", null, (iO, iA) => m_Vetva(true));
			iMenu.Items.Add("Zbaliť túto skupinu", null, (iO, iA) => m_Vetva(false));
			iMenu.Items.Add(new ToolStripSeparator());
			iMenu.Items.Add("Rozbaliť všetko", null, (iO, iA) => m_Vsetko(true));
			iMenu.Items.Add("Zbaliť všetko", null, (iO, iA) => m_Vsetko(false));
			iMenu.Items.Add(new ToolStripSeparator());
			ToolStripMenuItem iUroven = new ToolStripMenuItem("Rozbaliť po úroveň");
			for (int iU = 1; iU <= 6; iU++) {
				int iUkaz = iU;
				iUroven.DropDownItems.Add(iUkaz.ToString(), null, (iO, iA) => m_PoUroven(iUkaz));
			}
			iMenu.Items.Add(iUroven);
			iMenu.Items.Add(new ToolStripSeparator());
			iMenu.Items.Add("Kopíruj túto skupinu ako XML", null, (iO, iA) => m_KopirujVetvu());
			iMenu.Items.Add("Kopíruj celé XML", null, (iO, iA) => m_KopirujVsetko());
			return iMenu;
		}


		/// <summary>
		/// Fills the tree from _sXml. A parse error reported by m_Odsad gives a single message row;
		/// any exception while building replaces the tree with a message row. EndUpdate runs in
		/// finally, so redrawing is always resumed.
		/// </summary>
		private void m_NaplnStrom(string a_sChyba) {
			_strom.BeginUpdate();
			try {
				_strom.Nodes.Clear();
				if (a_sChyba.Length > 0) {
					_strom.Nodes.Add("XML sa nedá rozobrať - pozri text");
					return;
				}

				XmlDocument iDoc = new XmlDocument();
				iDoc.PreserveWhitespace = false;
				iDoc.LoadXml(_sXml);
				foreach (XmlNode iUzol in iDoc.ChildNodes) {
					TreeNode iT = m_Uzol(iUzol);
					if (iT != null) {
						_strom.Nodes.Add(iT);
					}
				}
				m_PoUroven(c_iUrovenNaStart);
			} catch (Exception iChyba) {
				_strom.Nodes.Clear();
				_strom.Nodes.Add("strom sa nepodarilo zostaviť: " + iChyba.Message);
			} finally {
				_strom.EndUpdate();
			}
		}


		/// <summary>
		/// Uzol stromu pre elementovy uzol XML. Na riadku skupiny (napr. <c>InvoiceLine</c>)
		/// je len nazov s atributmi, na riadku elementu bez deti (napr. <c>ID</c>) aj hodnota.
		/// </summary>
		private static TreeNode m_Uzol(XmlNode a_n) {
			// Whitespace and the declaration are dropped, comments become grey rows cut to 120
			// characters, and text and CDATA return null because their content appears on the
			// parent element's row. Every other non-element type is also dropped.
			if (a_n.NodeType == XmlNodeType.Whitespace || a_n.NodeType == XmlNodeType.SignificantWhitespace
					|| a_n.NodeType == XmlNodeType.XmlDeclaration) {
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


			StringBuilder iText = new StringBuilder();
			iText.Append(a_n.Name);
			if (a_n.Attributes != null && a_n.Attributes.Count > 0) {
				foreach (XmlAttribute iA in a_n.Attributes) {
					// Namespace declarations are left out of the row; other attribute values are
					// cut to 40 characters.
					if (iA.Name == "xmlns" || iA.Name.StartsWith("xmlns:", StringComparison.Ordinal)) {
						continue;
					}
					iText.Append("  ").Append(iA.Name).Append("=\"").Append(m_Skrat(iA.Value, 40)).Append('"');
				}
			}

			// A leaf such as <ID>12</ID> gives the row "ID   12", and only elements that have
			// child elements get child rows. Text mixed in beside child elements is therefore not
			// shown.
			string sList = m_LenText(a_n);
			if (sList != null) {
				iText.Append("   ").Append(m_Skrat(sList, 160));
			}

			TreeNode iUzol = new TreeNode(iText.ToString());
			// The XML node kept in Tag lets copying rebuild the element's XML.
			iUzol.Tag = a_n;
			if (sList == null) {
				foreach (XmlNode ina in a_n.ChildNodes) {
					TreeNode iT = m_Uzol(ina);
					if (iT != null) {
						iUzol.Nodes.Add(iT);
					}
				}
			}
			return iUzol;
		}

		/// <summary>
		/// Text elementu bez detskych elementov; null, ak element ma detske elementy.
		/// </summary>
		private static string m_LenText(XmlNode a_n) {
			foreach (XmlNode ina in a_n.ChildNodes) {
				if (ina.NodeType == XmlNodeType.Element) {
					return null;
				}
			}
			// An empty element yields an empty string, not null, so it is treated as a leaf with
			// no value shown.
			return (a_n.InnerText ?? "").Trim();
		}

		/// <summary>Text na jeden riadok, skrateny na a_iMax znakov.</summary>
		private static string m_Skrat(string a_s, int a_iMax) {
			// Line breaks become spaces before cutting; a 200-character value with a_iMax 160
			// keeps 160 characters plus an ellipsis.
			string iNovy = (a_s ?? "").Replace("\r", " ").Replace("\n", " ").Trim();
			return iNovy.Length <= a_iMax ? iNovy : iNovy.Substring(0, a_iMax) + "…";
		}

		// ------------------------------------------------------------------ rozbalovanie

		/// <summary>
		/// Rozbali vsetko / zbali vsetko.
		/// </summary>
		private void m_Vsetko(bool a_bRozbalit) {
			// From the text view, it switches to the tree first so the result is visible.
			if (!_strom.Visible) {
				// Pri textovom zobrazeni sa prepne na strom.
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

		/// <summary>Rozbali / zbali oznacenu skupinu.</summary>
		private void m_Vetva(bool a_bRozbalit) {
			TreeNode iUzol = _strom.SelectedNode;
			if (iUzol == null) {
				_lblStav.Text = "najprv klikni na skupinu";
				return;
			}
			_strom.BeginUpdate();
			try {
				if (a_bRozbalit) {
					iUzol.ExpandAll();
				} else {
					// Collapse(false) also collapses every descendant, so reopening the group
					// shows only its direct children.
					iUzol.Collapse(false);
				}
			} finally {
				_strom.EndUpdate();
			}
		}

		/// <summary>Rozbali strom po a_iUroven, hlbsie uzly zbali.</summary>
		private void m_PoUroven(int a_iUroven) {
			if (!_strom.Visible) {
				m_Prepni(null, null);
			}
			_strom.BeginUpdate();
			try {
				foreach (TreeNode iUzol in _strom.Nodes) {
					m_PoUroven(iUzol, a_iUroven);
				}
			} finally {
				_strom.EndUpdate();
			}
			_lblStav.Text = "rozbalené po úroveň " + a_iUroven;
		}
		
		private static void m_PoUroven(TreeNode a_u, int a_iUroven) {
			// Level is zero-based; with a_iUroven 3, nodes at levels 0 and 1 are expanded and
			// deeper ones are collapsed, so rows down to level 2 are visible.
			if (a_u.Level + 1 < a_iUroven) {
				a_u.Expand();
			} else {
				a_u.Collapse(false);
			}
			foreach (TreeNode iDieta in a_u.Nodes) {
				m_PoUroven(iDieta, a_iUroven);
			}
		}

		// ------------------------------------------------------------------ hladanie

		private void m_Hladaj() {
			// Trims the text, resets positions when it differs from the last search, and searches
			// the view that is currently visible.
			string iText = _txtHladaj.Text.Trim();
			if (iText.Length == 0) {
				_lblStav.Text = "napíš, čo hľadať";
				return;
			}
			if (!string.Equals(iText, _sHladaneNaposledy, StringComparison.Ordinal)) {
				_sHladaneNaposledy = iText;
				_iHladajOd = 0;
				_uzolNajdeny = null;
			}
			
			if (_strom.Visible) {
				m_HladajVStrome(iText);
			}
			else {
				m_HladajVTexte(iText);
			}
		}

		/// <summary>
		/// Zhoda v strome - najde dalsi uzol, rozbali rodicov a oznaci ho. F3
		/// skoci na dalsi; na konci sa hlada znova od zaciatku.
		/// </summary>
		private void m_HladajVStrome(string a_sText) {
			bool bZnovaVseTody = false;
			// With no match after the last one, the search wraps once to the start; if the only
			// match is the previous one, it is found again and marked as a restart.
			TreeNode iNajden = m_DalsiUzol(_uzolNajdeny, a_sText);
			if (iNajden == null && _uzolNajdeny != null) {
				iNajden = m_DalsiUzol(null, a_sText);
				bZnovaVseTody = true;
			}
			
			if (iNajden == null) {
				_uzolNajdeny = null;
				_lblStav.Text = "„" + a_sText + "“ sa v XML nenašlo";
				return;
			}
			
			_uzolNajdeny = iNajden;
			iNajden.EnsureVisible();
			// Najdeny uzol sa oznaci.
			_strom.SelectedNode = iNajden;
			_strom.Focus();
			_lblStav.Text = "„" + a_sText + "“" + (bZnovaVseTody ? "   ·   hľadané znova od začiatku" : "");
		}
			

		private TreeNode m_DalsiUzol(TreeNode a_poUzle, string a_sText) {
			// When a_poUzle is given, matching is switched off until that node is passed, so the
			// search starts at its first child or the next row after it.
			bool bHladamUz = a_poUzle == null;
			return m_DalsiUzol(_strom.Nodes, a_poUzle, a_sText, ref bHladamUz);
		}

		private static TreeNode m_DalsiUzol(TreeNodeCollection a_uzly, TreeNode a_poUzle,
				string a_sText, ref bool a_bHladamUz) {
			foreach (TreeNode iUkoncu in a_uzly) {
				// Case-insensitive in the current culture and run on the row text, so it also
				// matches names and attributes but only the shortened values.
				if (a_bHladamUz && iUkoncu.Text.IndexOf(a_sText, StringComparison.CurrentCultureIgnoreCase) >= 0) {
					return iUkoncu;
				}
				if (!a_bHladamUz && iUkoncu == a_poUzle) {
					// Od tohto dalej hladaj.
					a_bHladamUz = true;
				}
				TreeNode iNajden = m_DalsiUzol(iUkoncu.Nodes, a_poUzle, a_sText, ref a_bHladamUz);
				if (iNajden != null) {
					return iNajden;
				}
			}
			return null;
		}

		/// <summary>
		/// Zhoda v texte - hlada od poslednej zhody, F3 skace dalej. Na konci sa
		/// hlada znova od zaciatku.
		/// </summary>
		private void m_HladajVTexte(string a_sText) {
			bool bZnovaVseTody = false;
			// Math.Min keeps the start index within the text. For example, with "abcabc" and "bc"
			// the matches are 1, then 4, then a wrap back to 1.
			int iNaj = _txt.Text.IndexOf(a_sText, Math.Min(_iHladajOd, _txt.TextLength), StringComparison.CurrentCultureIgnoreCase);
			if (iNaj < 0 && _iHladajOd > 0) {
				iNaj = _txt.Text.IndexOf(a_sText, 0, StringComparison.CurrentCultureIgnoreCase);
				bZnovaVseTody = true;
			}
			
			if (iNaj < 0) {
				_iHladajOd = 0;
				_lblStav.Text = "„" + a_sText + "“ sa v XML nenašlo";
				return;
			}
			
			_iHladajOd = iNaj + a_sText.Length;
			_txt.Select(iNaj, a_sText.Length);
			_txt.ScrollToCaret();
			_txt.Focus();
			_lblStav.Text = "„" + a_sText + "“ na znaku " + iNaj + (bZnovaVseTody ? "   ·   hľadané znova od začiatku" : "");
		}

		/// <summary>
		/// Has the EventHandler signature so it can serve as the button handler and be called with
		/// nulls internally; each view keeps its own kind of position, so both are cleared.
		/// </summary>
		private void m_Prepni(object a_s, EventArgs a_e) {
			bool bNaStrome = _strom.Visible;
			_strom.Visible = !bNaStrome;
			_txt.Visible = bNaStrome;
			_btnPrepni.Text = bNaStrome ? "Zobraziť ako strom" : "Zobraziť ako text";
			// V novom pohlade sa hlada od zaciatku.
			_iHladajOd = 0;
			_uzolNajdeny = null;
		}

		// ------------------------------------------------------------------ kopirovanie

		/// <summary>
		/// XML oznacenej skupiny do schranky.
		/// </summary>
		private void m_KopirujVetvu() {
			TreeNode iUzol = _strom.SelectedNode;
			// Message rows have no Tag and fall to the hint; comment rows carry their node and can
			// be copied.
			XmlNode iNode = iUzol == null ? null : iUzol.Tag as XmlNode;
			if (iNode == null) {
				_lblStav.Text = "najprv klikni na skupinu";
				return;
			}
			m_DoSchranky(iNode.OuterXml, "skupina " + iNode.Name);
		}

		/// <summary>Celé XML (odsadený text).</summary>
		private void m_KopirujVsetko() {
			// Copies the text view content, which is the original text when the XML could not be
			// parsed.
			m_DoSchranky(_txt.Text, "celé XML");
		}

		private void m_DoSchranky(string a_sText, string a_sCo) {
			try {
				if (string.IsNullOrEmpty(a_sText)) {
					_lblStav.Text = "niet čo kopírovať";
					return;
				}
				// Any exception thrown by the clipboard is shown in the status line instead of
				// escaping.
				Clipboard.SetText(a_sText);
				_lblStav.Text = a_sCo + " - skopírované do schránky";
			} catch (Exception iChyba) {
				_lblStav.Text = "kopírovanie zlyhalo: " + iChyba.Message;
			}
		}

		private void m_UlozAko(object a_s, EventArgs a_e) {
			using (SaveFileDialog iDlg = new SaveFileDialog()) {
				iDlg.Filter = "XML (*.xml)|*.xml|Všetky súbory (*.*)|*.*";
				iDlg.FileName = m_BezpecneMeno(_sPopis) + ".xml";
				if (iDlg.ShowDialog(this) != DialogResult.OK) {
					return;
				}
				try {
					// Saves the text view content as UTF-8 without a byte order mark.
					File.WriteAllText(iDlg.FileName, _txt.Text, new UTF8Encoding(false));
					_lblStav.Text = "uložené: " + iDlg.FileName;
				} catch (Exception iChyba) {
					_lblStav.Text = "uloženie zlyhalo: " + iChyba.Message;
				}
			}
		}

		/// <summary>
		/// Odsadi XML; ak sa neda rozobrat, vrati povodny text a chybu v a_sChyba.
		/// </summary>
		private static string m_Odsad(string a_sXml, out string a_sChyba) {
			// Parses the XML, rewrites it with two-space indentation into memory and decodes the
			// bytes. The encoding has no byte order mark, so the returned text does not start with
			// an invisible U+FEFF character. On a parse failure it returns the input unchanged and
			// puts the message in a_sChyba.
			a_sChyba = "";
			if (string.IsNullOrEmpty(a_sXml)) {
				return "";
			}
			try {
				XmlDocument iDoc = new XmlDocument();
				iDoc.PreserveWhitespace = false;
				iDoc.LoadXml(a_sXml);
				XmlWriterSettings iNast = new XmlWriterSettings();
				iNast.Indent = true;
				iNast.IndentChars = "  ";
				iNast.Encoding = new UTF8Encoding(false);
				using (MemoryStream iPamat = new MemoryStream()) {
					using (XmlWriter iZapis = XmlWriter.Create(iPamat, iNast)) {
						iDoc.Save(iZapis);
					}
					return Encoding.UTF8.GetString(iPamat.ToArray());
				}
			} catch (Exception iChyba) {
				a_sChyba = iChyba.Message;
				return a_sXml;
			}
		}

		/// <summary>
		/// Builds a suggested file name: empty input becomes "xml", each invalid file-name
		/// character becomes '_', so "A/B" turns into "A_B", and the result is cut to 60
		/// characters.
		/// </summary>
		private static string m_BezpecneMeno(string a_s) {
			string iVysl = (a_s ?? "").Trim();
			if (iVysl.Length == 0) {
				iVysl = "xml";
			}
			foreach (char iZakaz in Path.GetInvalidFileNameChars()) {
				iVysl = iVysl.Replace(iZakaz, '_');
			}
			return iVysl.Length <= 60 ? iVysl : iVysl.Substring(0, 60);
		}
	}
}
