/*
 * Draws a custom-painted tree of Uzol nodes with its own vertical scrolling, filtering, selection,
 * expand/collapse and drag-and-drop linking. Roots live in p_Korene. m_Prepocitaj flattens the
 * nodes that are shown and match the filters into a row list with indentation levels. Painting,
 * hit-testing and scrolling all index that list by row position, with each row 22 px high. Nodes
 * added to p_Korene from outside appear only after m_Prepocitaj runs. Callers react through events
 * for selection, expansion of nodes not yet filled, dropping a source node onto a target, and
 * scroll or redraw; with p_DvaStlpce set, each row also shows the document value and the mapped
 * value in two right-hand columns.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using CALLAZA.EFAKTURY.Lib;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper {
	/// <summary>
	/// Strom poloziek, kresleny vlastne.
	/// 
	/// Kazdy riadok je uzol: text vlavo, v mapovani hodnota z dokladu,
	/// priradene pravidlo a upravena hodnota vpravo, len tam kde su.
	/// </summary>
	public class Strom : UserControl {
		/// <summary>
		/// Raised on a plain left click on a row, after _vybrany has been set.
		/// </summary>
		public event Action<Uzol> e_Vybrany;
		/// <summary>
		/// Raised just before a node that is not yet p_Doplneny is expanded, so a handler can fill
		/// its children before the row list is rebuilt.
		/// </summary>
		public event Action<Uzol> e_Rozbaluje;
		/// <summary>
		/// Raised on drop with the dragged source node first and the target row second.
		/// </summary>
		public event Action<Uzol, Uzol> e_Pustene;
		/// <summary>
		/// Raised after the row list is rebuilt and after scrolls made by the control itself.
		/// </summary>
		public event Action e_Prekreslene;
		public event Action e_Posunute;

		private const int i_VyskaRiadku= 22;
		private const int i_Odsadenie  = 16;

		/// <summary>
		/// Flattened rows in display order, with each node's indentation level; both are rebuilt
		/// together by m_Prepocitaj, and every row in _lstVidno has an entry in _dicUroven.
		/// </summary>
		private readonly List<Uzol>					 _lstKorene= new List<Uzol>();
		private readonly List<Uzol>					 _lstVidno = new List<Uzol>();
		private readonly Dictionary<Uzol, int>	   _dicUroven= new Dictionary<Uzol, int>();
		private readonly ToolTip					_bublina = new ToolTip();

		private VScrollBar _pas;
		/// <summary>
		/// _podMysou is the hovered row; it drives the hover highlight and the tooltip.
		/// </summary>
		private Uzol	   _vybrany, _podMysou;
		private Point	  _bodStlacenia;
		/// <summary>
		/// _cielPustenia is the row currently highlighted as a drop target; OnDragDrop uses it
		/// instead of hit-testing again.
		/// </summary>
		private Uzol	   _tahany, _cielPustenia;

		private string				_sFilter= "";
		private SkupinaFarby?		 _filterSkupina;
		private bool				 _bLenMapovane, _bLenNemapovane, _bLenSHodnotou;

		public Strom() {
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor= Theme.c_Panel;
			Font= Theme.f_Text;

			_pas= new VScrollBar();
			_pas.Dock= DockStyle.Right;
			_pas.Width= 12;
			_pas.SmallChange= i_VyskaRiadku;
			_pas.LargeChange= 110;
			_pas.ValueChanged+= (s, e) => {
				Invalidate();
				if (e_Posunute != null)
					e_Posunute();
			};
			Controls.Add(_pas);

			_bublina.InitialDelay= 450;
			_bublina.ReshowDelay= 120;
			_bublina.AutoPopDelay= 20000;
			_bublina.ShowAlways= true;

			AllowDrop= true;
		}

		public List<Uzol> p_Korene {
			get { return _lstKorene; }
		}

		public Uzol p_Vybrany {
			get { return _vybrany; }
		}

		/// <summary>moze sa z tohto stromu tahat</summary>
		public bool p_Zdroj { get; set; }

		/// <summary>
		/// Ked je true, vedla nazvu sa kresli co je v nej teraz a co z nej bude.
		/// </summary>
		public bool p_DvaStlpce { get; set; }

		/// <summary>
		/// Sirka vyhradena pre nazvy -- zvysok riadku sa deli na dva stlpce.
		/// </summary>
		public int p_SirkaStromu { get; set; }

		/// <summary>moze sem niekto niecoho pustit</summary>
		public bool p_Ciel { get; set; }

		/// <summary>
		/// Clamps to 0..Maximum-LargeChange+1, the highest value the scrollbar can reach through
		/// the user interface.
		/// </summary>
		public int p_Posun {
			get { return _pas.Value; }
			set {
				int iMax= Math.Max(0, _pas.Maximum - _pas.LargeChange + 1);
				int iPos= Math.Max(0, Math.Min(iMax, value));
				if (_pas.Value == iPos)
					return;

				_pas.Value= iPos;
				Invalidate();
			}
		}

		public string p_Filter {
			get { return _sFilter; }
			// Null becomes an empty string, and the value is trimmed, so whitespace alone disables
			// text filtering.
			set { _sFilter= (value ?? "").Trim(); m_Prepocitaj(); }
		}

		public SkupinaFarby? p_FilterSkupina {
			get { return _filterSkupina; }
			set { _filterSkupina= value; m_Prepocitaj(); }
		}

		/// <summary>
		/// Rebuilds the visible rows and resizes the scrollbar; expansion, filter and size changes
		/// all call this.
		/// </summary>
		public void m_Prepocitaj() {
			_lstVidno.Clear();
			_dicUroven.Clear();

			foreach (Uzol u in _lstKorene)
				m_PridajVidno(u, 0);

			// Example: 50 rows give 1100 px; with Height 440 the bar shows and Maximum =
			// 1100-440+110 = 770, so the top reachable value is 661.
			int iZapisy= _lstVidno.Count * i_VyskaRiadku;
			int iViditeln= Math.Max(1, Height);

			_pas.Visible= iZapisy > iViditeln;
			_pas.Maximum= Math.Max(0, iZapisy - iViditeln + _pas.LargeChange);

			// Shrinking the list can leave Value past the new reachable maximum; p_Posun pulls it
			// back, so no top row stays shifted out of view.
			p_Posun= _pas.Value;

			Invalidate();

			if (e_Prekreslene != null)
				e_Prekreslene();
		}

		/// <summary>
		/// A node is shown if it matches itself or if any descendant matches, so ancestors of a hit
		/// stay visible as context.
		/// </summary>
		private bool m_PridajVidno(Uzol a_u, int a_iUroven) {
			bool bVyhovuje= m_Vyhovuje(a_u);

			bool bMaVyhovujuce= false;
			List<Uzol> lstVidno= new List<Uzol>();
			// Only children whose subtree contains a match are kept for recursion; non-matching
			// branches are dropped entirely.
			foreach (Uzol d in a_u.p_Deti)
				if (m_VyhovujeStrom(d)) {
					lstVidno.Add(d);
					bMaVyhovujuce= true;
				}

			if (!bVyhovuje && !bMaVyhovujuce)
				return false;

			_lstVidno.Add(a_u);
			_dicUroven[a_u]= a_iUroven;

			// rozbaleny, alebo filter ide do hlbky -- vtedy ukazat aj zbalene vetvy
			if (a_u.p_Rozbalene || ((_sFilter.Length > 0 || _filterSkupina.HasValue || _bLenMapovane || _bLenNemapovane || _bLenSHodnotou) && bMaVyhovujuce))
				foreach (Uzol d in lstVidno)
					m_PridajVidno(d, a_iUroven + 1);

			return true;
		}

		public bool p_FilterMapovane {
			get { return _bLenMapovane; }
			set { _bLenMapovane= value; m_Prepocitaj(); }
		}

		public bool p_FilterNemapovane {
			get { return _bLenNemapovane; }
			set { _bLenNemapovane= value; m_Prepocitaj(); }
		}

		public bool p_FilterSHodnotou {
			get { return _bLenSHodnotou; }
			set { _bLenSHodnotou= value; m_Prepocitaj(); }
		}

		/// <summary>
		/// All active filters must pass together; the text filter is checked last and accepts a hit
		/// in the text, the description or the value.
		/// </summary>
		private bool m_Vyhovuje(Uzol a_u) {
			if (_bLenMapovane && !a_u.p_Namapovany)
				return false;

			// With the unmapped filter on, only leaf nodes that are not mapped pass.
			if (_bLenNemapovane && (a_u.m_MaDeti || a_u.p_Namapovany))
				return false;

			if (_bLenSHodnotou && string.IsNullOrEmpty(a_u.p_Hodnota))
				return false;

			if (_filterSkupina.HasValue && !a_u.m_Ma(_filterSkupina.Value))
				return false;

			if (_sFilter.Length == 0)
				return true;

			return m_Obsahuje(a_u.p_Text) || m_Obsahuje(a_u.p_Popis) || m_Obsahuje(a_u.p_Hodnota);
		}

		private bool m_Obsahuje(string a_s) {
			// Case-insensitive ordinal substring test; null or empty fields never match.
			return !string.IsNullOrEmpty(a_s) && a_s.IndexOf(_sFilter, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Vyhovuje uzol sam, alebo niektory z jeho potomkov.
		/// </summary>
		private bool m_VyhovujeStrom(Uzol a_u) {
			// Recursive check used to decide whether a branch has any match; it visits the whole
			// subtree, including collapsed parts.
			if (m_Vyhovuje(a_u))
				return true;

			foreach (Uzol u in a_u.p_Deti)
				if (m_VyhovujeStrom(u))
					return true;

			return false;
		}

		/// <returns>y uzla, ak je viditelny</returns>
		public int m_YUzla(Uzol a_u) {
			// Returns the vertical middle of the row (11 is half of the 22 px row height), or -1
			// when the node is filtered out or scrolled out of view.
			int i= _lstVidno.IndexOf(a_u);
			if (i < 0)
				return -1;

			int y= i * i_VyskaRiadku - _pas.Value + 11;
			return (y >= 0 && y <= Height) ? y : -1;
		}

		/// <returns>false ked uzol nie je medzi viditelnymi</returns>
		public bool m_Vyber(Uzol a_u, bool a_bOdhal) {
			// Selection is set even when the node is not visible; a null argument clears it.
			_vybrany= a_u;

			if (a_u == null) {
				Invalidate();
				return true;
			}

			if (!a_bOdhal) {
				Invalidate();
				return _lstVidno.Contains(a_u);
			}

			// Expands every ancestor so the node can appear, then rebuilds the rows before
			// scrolling to it.
			for (Uzol u= a_u.p_Rodic; u != null; u= u.p_Rodic)
				u.p_Rozbalene= true;

			m_Prepocitaj();

			bool bNajdeny= m_Odroluj(a_u);
			Invalidate();
			return bNajdeny;
		}

		/// <summary>
		/// Centres the row in the view where the scroll range allows it; returns false when the
		/// node is still not among the rows (for example, when a filter hides it).
		/// </summary>
		private bool m_Odroluj(Uzol a_u) {
			int i= _lstVidno.IndexOf(a_u);
			if (i < 0)
				return false;

			if (!_pas.Visible)
				return true;

			// Example: row 30 with Height 400 gives 660-200+22 = 482 px, which is then clamped to
			// the reachable range.
			int pos= i * i_VyskaRiadku - Height / 2 + i_VyskaRiadku;
			int max= Math.Max(0, _pas.Maximum - _pas.LargeChange + 1);
			_pas.Value= Math.Max(0, Math.Min(max, pos));

			if (e_Prekreslene != null)
				e_Prekreslene();

			return true;
		}

		/// <summary>
		/// Depth-first search by exact ordinal key over the whole tree, including collapsed and
		/// filtered nodes; returns the first hit.
		/// </summary>
		public Uzol m_NajdiPodlaKluca(string a_sKluc) {
			if (string.IsNullOrEmpty(a_sKluc))
				return null;

			foreach (Uzol u in _lstKorene) {
				Uzol najdeny= m_Hladaj(u, a_sKluc);
				if (najdeny != null)
					return najdeny;
			}
			return null;
		}

		/// <summary>
		/// Vsetko zo stromu -- aj to co je zatvorene, aj to co filter skryva.
		/// </summary>
		public List<Uzol> m_VsetkyUzly() {
			List<Uzol> lst= new List<Uzol>();

			foreach (Uzol u in _lstKorene)
				m_Zozbieraj(u, lst);

			return lst;
		}

		private static void m_Zozbieraj(Uzol a_u, List<Uzol> a_lst) {
			a_lst.Add(a_u);

			foreach (Uzol d in a_u.p_Deti)
				m_Zozbieraj(d, a_lst);
		}

		/// <summary>
		/// Preorder recursion: the node itself is checked before its children.
		/// </summary>
		private Uzol m_Hladaj(Uzol a_u, string a_sKluc) {
			if (string.Equals(a_u.p_Kluc, a_sKluc, StringComparison.Ordinal))
				return a_u;

			foreach (Uzol d in a_u.p_Deti) {
				Uzol n= m_Hladaj(d, a_sKluc);
				if (n != null)
					return n;
			}
			return null;
		}

		protected override void OnPaint(PaintEventArgs e) {
			Graphics g= e.Graphics;
			g.Clear(Theme.c_Panel);
			g.TextRenderingHint= System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

			// Only rows that intersect the view are drawn; the extra 2 covers a partial row at the
			// top and at the bottom.
			int iOd= Math.Max(0, _pas.Value / i_VyskaRiadku);
			int iDo= Math.Min(_lstVidno.Count, iOd + Height / i_VyskaRiadku + 2);

			for(int i= iOd; i < iDo; i++) {
				Uzol u= _lstVidno[i];
				// Example: Value 50 gives first row 2 at y = 44-50 = -6, partly clipped at the
				// top.
				int y= i * i_VyskaRiadku - _pas.Value;
				m_KresliRiadok(g, u, y, _dicUroven[u]);
			}
		}

		private void m_KresliRiadok(Graphics g, Uzol a_u, int a_y, int a_iUroven) {
			// The width leaves room for the 12 px scrollbar when it is shown.
			Rectangle rct= new Rectangle(0, a_y, Width - (_pas.Visible ? 14 : 2), i_VyskaRiadku);

			// Background priority: drop target, then selection, then hover.
			if (a_u == _cielPustenia)
				Theme.m_VyplnZaobleny(g, new Rectangle(2, a_y + 1, rct.Width - 4, i_VyskaRiadku - 2), 4, Color.FromArgb(60, Theme.c_Doplnene));
			else if (a_u == _vybrany)
				Theme.m_VyplnZaobleny(g, new Rectangle(2, a_y + 1, rct.Width - 4, i_VyskaRiadku - 2), 4, Color.FromArgb(70, Theme.c_Vybrane));
			else if (a_u == _podMysou)
				Theme.m_VyplnZaobleny(g, new Rectangle(2, a_y + 1, rct.Width - 4, i_VyskaRiadku - 2), 4, Theme.c_PanelSvetly);

			// Indentation is 8 px plus 16 px per level; the arrow slot takes one more 16 px step.
			int x= 8 + a_iUroven * i_Odsadenie;

			if (a_u.m_MozeMatDeti)
				Theme.m_Sipka(g, new Point(x + 5, a_y + i_VyskaRiadku / 2), a_u.p_Rozbalene, Theme.c_TextSlaby);
			x += i_Odsadenie;

			// farebna znacka na zaciatku rozlisi odkial hodnota pride
			bool bMapovatelne= !a_u.m_MozeMatDeti || a_u.p_Namapovany;
			Color znacka= bMapovatelne
				? (a_u.p_Povod != PovodPola.Neznamy ? Theme.m_FarbaPovodu(a_u.p_Povod) : a_u.p_Znacka)
				: Color.Empty;

			if (znacka == Color.Empty && bMapovatelne && !string.IsNullOrEmpty(a_u.p_Hodnota))
				znacka= Theme.m_FarbaSkupiny(SkupinaFarby.VDoklade);

			if (znacka != Color.Empty) {
				using (SolidBrush b= new SolidBrush(znacka))
					g.FillRectangle(b, x, a_y + 6, 3, 10);
				x+= 8;
			}

			Color farba= Theme.c_Text;
			Font   font= Theme.f_Text;

			// Text colour priority: group rows are bold and dim, non-mappable rows are dim, then
			// the origin colour, then p_Znacka; a required, missing, unmapped element overrides
			// all of these.
			if (a_u.p_Druh == DruhUzla.Skupina) {
				farba= Theme.c_TextSlaby;
				font= Theme.f_Tucny;
			} else if (!bMapovatelne)
				farba= Theme.c_TextSlaby;
			else if (a_u.p_Povod != PovodPola.Neznamy)
				farba= Theme.m_FarbaPovodu(a_u.p_Povod);
			else if (a_u.p_Znacka != Color.Empty)
				farba= a_u.p_Znacka;

			// povinny a este nenamapovany chybajuci element
			if (bMapovatelne && a_u.p_Povinny && !a_u.p_Namapovany && a_u.p_Druh == DruhUzla.XmlChybajuci)
				farba= Theme.c_Povinne;

			TextRenderer.DrawText(g, a_u.p_Text, font, new Point(x, a_y + 4), farba);
			// x advances past each drawn piece so the description follows the name directly.
			x+= TextRenderer.MeasureText(a_u.p_Text, font).Width + 10;

			// typ / tag za nazvom
			if (!string.IsNullOrEmpty(a_u.p_Popis)) {
				TextRenderer.DrawText(g, a_u.p_Popis, Theme.f_Maly, new Point(x, a_y + 5), Theme.c_TextVelmiSlaby);
				x+= TextRenderer.MeasureText(a_u.p_Popis, Theme.f_Maly).Width + 10;
			}

			if (p_DvaStlpce)
				m_KresliStlpce(g, a_u, a_y, rct.Width);
		}

		/// <summary>oba stlpce: hodnota z dokladu a hodnota po mape</summary>
		private void m_KresliStlpce(Graphics g, Uzol a_u, int a_y, int a_iSirka) {
			// stlpce pevne na konci riadku
			int iPo= Math.Max(120, (a_iSirka - p_SirkaStromu - 6) / 2);
			int iZo= a_iSirka - 2 * iPo - 6;
			int xPo= a_iSirka - iPo - 2;

			// na stlpce nie je miesto
			if (iZo < p_SirkaStromu)
				return;

			using (Pen p= new Pen(Color.FromArgb(48, 52, 62))) {
				g.DrawLine(p, iZo - 6, a_y, iZo - 6, a_y + i_VyskaRiadku);
				g.DrawLine(p, xPo - 6, a_y, xPo - 6, a_y + i_VyskaRiadku);
			}

			// The left column shows the value from the document or, when there is none, the source
			// field name in small grey text.
			string sZdroj= string.IsNullOrEmpty(a_u.p_Hodnota) ? (a_u.p_ZdrojPola ?? "") : a_u.p_Hodnota;
			if (sZdroj.Length > 0) {
				// bez hodnoty sa ukaze aspon nazov zdrojoveho pola
				bool bZoSablony= string.IsNullOrEmpty(a_u.p_Hodnota);
				TextRenderer.DrawText(g, sZdroj, bZoSablony ? Theme.f_Maly : Theme.f_Text, new Rectangle(iZo, a_y + 4, iPo - 8, i_VyskaRiadku - 6),
					bZoSablony ? Theme.c_Standard : Color.White, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);

				// zmazane sa preciarkne
				if (a_u.p_Mazany) {
					// The strike-through line is limited to the column's text width.
					int iSirka= Math.Min(iPo - 8, TextRenderer.MeasureText(sZdroj, Theme.f_Text).Width);
					using (Pen p= new Pen(Theme.c_Mazane))
						g.DrawLine(p, iZo, a_y + i_VyskaRiadku / 2, iZo + iSirka, a_y + i_VyskaRiadku / 2);
				}
			}

			// z lava nazov pravidla, potom hodnota po mape
			string sPo= a_u.p_Mazany ? Texty.m_T("(zmazané)") : (a_u.p_HodnotaPo ?? "");
			string sPravidlo= a_u.p_Pravidlo ?? "";
			if (sPo.Length == 0 && sPravidlo.Length == 0)
				return;

			Color farbaPo= a_u.p_Mazany ? Theme.c_Mazane : Theme.c_Doplnene;
			int xAkt= xPo;

			if (sPravidlo.Length > 0) {
				TextRenderer.DrawText(g, sPravidlo, Theme.f_Maly, new Point(xAkt, a_y + 5), Theme.c_TextVelmiSlaby);
				xAkt+= TextRenderer.MeasureText(sPravidlo, Theme.f_Maly).Width + 6;
			}

			// The mapped value is skipped when a long rule name leaves less than 20 px.
			if (sPo.Length > 0 && xAkt < a_iSirka - 20)
				TextRenderer.DrawText(g, sPo, Theme.f_Text, new Rectangle(xAkt, a_y + 4, a_iSirka - xAkt - 4, i_VyskaRiadku - 6),
					farbaPo, TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
		}

		/// <summary>
		/// Row = (Y + scroll)/22; the arrow hit zone is 14 px wide, starting at the row's
		/// indentation.
		/// </summary>
		private Uzol m_UzolNaBode(Point a_p, out bool a_bNaSipke) {
			a_bNaSipke= false;

			int i= (a_p.Y + _pas.Value) / i_VyskaRiadku;
			if (i < 0 || i >= _lstVidno.Count)
				return null;

			Uzol u= _lstVidno[i];
			int x= 8 + _dicUroven[u] * i_Odsadenie;

			if (u.m_MozeMatDeti && a_p.X >= x && a_p.X <= x + 14)
				a_bNaSipke= true;

			return u;
		}

		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);

			bool bNaSipke;
			Uzol u= m_UzolNaBode(e.Location, out bNaSipke);

			// The tooltip is rebuilt only when the hovered row changes.
			if (u != _podMysou) {
				_podMysou= u;
				Invalidate();
				m_Bublina(u);
			}

			// A drag starts after the pointer moves more than 4 px from the press point with the
			// left button down, and only for SapPole nodes on a source tree.
			if (p_Zdroj && e.Button == MouseButtons.Left && _tahany == null && _vybrany != null) {
				if (Math.Abs(e.X - _bodStlacenia.X) > 4 || Math.Abs(e.Y - _bodStlacenia.Y) > 4)
					if (_vybrany.p_Druh == DruhUzla.SapPole) {
						_tahany= _vybrany;
						// DoDragDrop blocks until the drop finishes, so _tahany is set only for
						// the duration of the drag.
						DoDragDrop(_tahany, DragDropEffects.Link);
						_tahany= null;
					}
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			if (_podMysou != null) {
				_podMysou= null;
				Invalidate();
				m_Bublina(null);
			}
		}

		private void m_Bublina(Uzol a_u) {
			// An empty text clears the tooltip for group rows and for empty space.
			if (a_u == null || a_u.p_Druh == DruhUzla.Skupina) {
				_bublina.SetToolTip(this, "");
				return;
			}

			StringBuilder sb= new StringBuilder();
			sb.Append(a_u.p_Text);
			if (!string.IsNullOrEmpty(a_u.p_Popis))
				sb.Append("   ").Append(a_u.p_Popis);
			if (!string.IsNullOrEmpty(a_u.p_Kluc))
				sb.AppendLine().Append(a_u.p_Kluc);
			if (!string.IsNullOrEmpty(a_u.p_ZdrojPola))
				sb.AppendLine().Append("zo SAP: ").Append(a_u.p_ZdrojPola);

			if (!string.IsNullOrEmpty(a_u.p_PravidloText))
				sb.AppendLine().Append(a_u.p_Pravidlo).Append("  ").Append(a_u.p_PravidloText);

			if (!string.IsNullOrEmpty(a_u.p_Hodnota))
				sb.AppendLine().Append("= ").Append(a_u.p_Hodnota);
			// The adjusted value is shown only when it differs from the original.
			if (!string.IsNullOrEmpty(a_u.p_HodnotaPo) && a_u.p_HodnotaPo != a_u.p_Hodnota)
				sb.AppendLine().Append(Texty.m_T("po úprave")).Append(": ").Append(a_u.p_HodnotaPo);

			_bublina.SetToolTip(this, sb.ToString());
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Focus();
			// The press point is kept for the drag threshold check in OnMouseMove.
			_bodStlacenia= e.Location;

			bool bNaSipke;
			Uzol u= m_UzolNaBode(e.Location, out bNaSipke);
			if (u == null)
				return;

			if (e.Button == MouseButtons.Right) {
				// A right click toggles the whole branch, not just one level.
				if (u.m_MozeMatDeti)
					m_RozbalVetvu(u, !u.p_Rozbalene);
				return;
			}

			if (bNaSipke) {
				m_Rozbal(u, !u.p_Rozbalene);	// sipka rozbali aj bez vyberu
				return;
			}

			_vybrany= u;
			Invalidate();

			if (e_Vybrany != null)
				e_Vybrany(u);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);

			bool bNaSipke;
			Uzol u= m_UzolNaBode(e.Location, out bNaSipke);
			if (u != null && u.m_MozeMatDeti)
				m_Rozbal(u, !u.p_Rozbalene);
		}

		/// <summary>
		/// Raises e_Rozbaluje before changing state, so lazy children exist when the rows are
		/// rebuilt.
		/// </summary>
		public void m_Rozbal(Uzol a_u, bool a_bRozbalit) {
			if (a_u == null)
				return;

			if (a_bRozbalit && !a_u.p_Doplneny && e_Rozbaluje != null)
				e_Rozbaluje(a_u);

			a_u.p_Rozbalene= a_bRozbalit;
			m_Prepocitaj();
		}

		/// <summary>cely podstrom naraz</summary>
		public void m_RozbalVetvu(Uzol a_u, bool a_bRozbalit) {
			if (a_u == null)
				return;

			// Expanding opens six levels below the node; collapsing with 0 closes only this node
			// and leaves the descendants' flags as they are.
			m_RozbalRek(a_u, a_bRozbalit ? 6 : 0, 0);
			m_Prepocitaj();
		}

		/// <summary>do danej urovne, rovnako vsade</summary>
		public void m_RozbalDoUrovne(int a_iUroven) {
			foreach (Uzol u in _lstKorene)
				m_RozbalRek(u, a_iUroven, 0);

			m_Prepocitaj();
		}

		/// <summary>
		/// Nodes at a depth below a_iMax are expanded and the rest are collapsed, and the recursion
		/// stops at the first collapsed level.
		/// </summary>
		private void m_RozbalRek(Uzol a_u, int a_iMax, int a_iUroven) {
			if (a_u == null)
				return;

			bool bRozbalit= a_iUroven < a_iMax;
			if (bRozbalit && !a_u.p_Doplneny && e_Rozbaluje != null)
				e_Rozbaluje(a_u);

			a_u.p_Rozbalene= bRozbalit;

			if (!bRozbalit)
				return;

			// Iterates a snapshot of the children, so changes that e_Rozbaluje handlers make to
			// this list during the recursion do not disturb the loop.
			foreach (Uzol d in new List<Uzol>(a_u.p_Deti))
				m_RozbalRek(d, a_iMax, a_iUroven + 1);
		}

		protected override void OnMouseWheel(MouseEventArgs e) {
			base.OnMouseWheel(e);

			if (!_pas.Visible)
				return;

			// Each wheel notch moves three rows, using only the sign of Delta; example: Delta 120
			// scrolls up by 66 px.
			int pos= _pas.Value - Math.Sign(e.Delta) * i_VyskaRiadku * 3;
			_pas.Value= Math.Max(0, Math.Min(_pas.Maximum - _pas.LargeChange + 1, pos));

			if (e_Prekreslene != null)
				e_Prekreslene();
		}

		protected override void OnResize(EventArgs e) {
			base.OnResize(e);
			m_Prepocitaj();
		}

		protected override void OnDragOver(DragEventArgs e) {
			base.OnDragOver(e);

			if (!p_Ciel || !e.Data.GetDataPresent(typeof(Uzol))) {
				e.Effect= DragDropEffects.None;
				return;
			}

			bool bNaSipke;
			Point p= PointToClient(new Point(e.X, e.Y));
			Uzol u= m_UzolNaBode(p, out bNaSipke);

			// Only XmlElement and XmlChybajuci rows accept a drop.
			bool bMa= u != null && (u.p_Druh == DruhUzla.XmlElement || u.p_Druh == DruhUzla.XmlChybajuci);
			e.Effect= bMa ? DragDropEffects.Link : DragDropEffects.None;

			if (u != _cielPustenia) {
				_cielPustenia= bMa ? u : null;
				Invalidate();
			}

			// Auto-scrolls by one row per DragOver event when the pointer is within 20 px of the
			// top or bottom edge.
			if (_pas.Visible) {
				if (p.Y < 20)
					_pas.Value= Math.Max(0, _pas.Value - i_VyskaRiadku);
				else if (p.Y > Height - 20)
					_pas.Value= Math.Min(Math.Max(0, _pas.Maximum - _pas.LargeChange + 1), _pas.Value + i_VyskaRiadku);
			}
		}

		protected override void OnDragLeave(EventArgs e) {
			base.OnDragLeave(e);
			_cielPustenia= null;
			Invalidate();
		}

		protected override void OnDragDrop(DragEventArgs e) {
			base.OnDragDrop(e);

			// The target is cleared before the event is raised, so the highlight disappears even
			// when the drop is ignored.
			Uzol u= _cielPustenia;
			_cielPustenia= null;
			Invalidate();

			if (u == null || !e.Data.GetDataPresent(typeof(Uzol)))
				return;

			Uzol zdroj= (Uzol)e.Data.GetData(typeof(Uzol));
			if (zdroj == null)
				return;

			if (e_Pustene != null)
				e_Pustene(zdroj, u);
		}
	}
}
