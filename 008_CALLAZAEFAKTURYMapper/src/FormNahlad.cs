/*
 * Shows a UBL invoice or credit note as a browsable preview, with a list of catalogue sections on
 * the left and a grid of the chosen section's values on the right. XML comes either from the
 * constructor or from a file picked by the user, and m_Nacitaj parses it into the shared document,
 * namespace manager and UBL root node that every later lookup reads. Choosing a list entry drives
 * m_Zobraz, which fills the grid one field per row for single sections or one node per row for
 * repeated ones. All values come from catalogue XPath expressions evaluated by m_Hodnota, which
 * also swaps in credit-note paths when the root is a CreditNote. A header shows number, date, type
 * and payable amount, and a button passes the raw XML on to be opened as a page.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Xml;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Náhľad dokladu z XML — odoslaného aj prijatého.
	///
	/// Čita hodnoty <b>cez EN 16931</b> (ID poľa v zátvorke je číslo BT/BG z normy).
	/// </summary>
	public class FormNahlad : OknoMappera
	{
		public FormNahlad(string a_sXml, string a_sPopisZdroja)
		{
			Text                = Texty.m_T("Náhľad dokladu z XML");
			Width               = 1180;
			Height              = 780;
			MinimumSize         = new Size(900, 600);
			StartPosition       = FormStartPosition.CenterParent;
			BackColor           = Theme.c_Pozadie;
			ForeColor           = Theme.c_Text;
			Font                = Theme.f_Text;

			// The controls must exist before loading, because m_Nacitaj fills the list box and
			// labels; _lstSekcie is already set here since field initializers run before the
			// constructor body.
			m_PostavUI();

			// A null or empty string opens an empty preview with a prompt; a parse error from
			// LoadXml is not caught here and leaves the constructor.
			if (!string.IsNullOrEmpty(a_sXml))
				m_Nacitaj(a_sXml, a_sPopisZdroja);
			else
				m_Stav("Otvor XML faktúry — odoslanú aj prijatú.");
		}

		#region Stavba

		private void m_PostavUI()
		{
			// hlavička s výberom súboru
			_panHore             = new Panel();
			_panHore.Height      = 72;
			_panHore.Dock        = DockStyle.Top;
			_panHore.BackColor   = Theme.c_Panel;
			Controls.Add(_panHore);

			_lblHlavicka            = new Label();
			_lblHlavicka.AutoSize   = false;
			_lblHlavicka.Font       = Theme.f_Nadpis;
			_lblHlavicka.ForeColor  = Theme.c_Text;
			_lblHlavicka.TextAlign  = ContentAlignment.MiddleLeft;
			_panHore.Controls.Add(_lblHlavicka);

			_lblSuma                = new Label();
			_lblSuma.AutoSize       = false;
			_lblSuma.Font           = Theme.f_Nadpis;
			_lblSuma.ForeColor      = Theme.c_Doplnene;
			_lblSuma.TextAlign      = ContentAlignment.MiddleRight;
			_panHore.Controls.Add(_lblSuma);

			_btnOtvor                = Theme.m_Tlacidlo("Otvoriť XML…", 120);
			_btnOtvor.Click         += delegate(object a_s, EventArgs e) { m_Otvor(); };
			_panHore.Controls.Add(_btnOtvor);

			// faktúra ako stránka — otvorí sa v prehliadači
			_btnStranka              = Theme.m_Tlacidlo("Ako stránku…", 120);
			_btnStranka.Click       += delegate(object a_s, EventArgs e) { m_Stranka(); };
			_panHore.Controls.Add(_btnStranka);

			// priebežný stav dole
			_lblStav                = new Label();
			_lblStav.Dock           = DockStyle.Bottom;
			_lblStav.Height         = 24;
			_lblStav.BackColor      = Theme.c_Panel;
			_lblStav.ForeColor      = Theme.c_TextSlaby;
			_lblStav.TextAlign      = ContentAlignment.MiddleLeft;
			_lblStav.Padding        = new Padding(12, 0, 0, 0);
			Controls.Add(_lblStav);

			// zoznam sekcií
			_lstBox                  = new ListBox();
			_lstBox.Dock             = DockStyle.Left;
			_lstBox.Width            = 250;
			_lstBox.BackColor        = Theme.c_Panel;
			_lstBox.ForeColor        = Theme.c_Text;
			_lstBox.BorderStyle      = BorderStyle.None;
			_lstBox.Font             = Theme.f_Text;
			_lstBox.ItemHeight       = 30;
			_lstBox.DrawMode         = DrawMode.OwnerDrawFixed;
			_lstBox.DrawItem        += new DrawItemEventHandler(m_KresliPolozku);
			_lstBox.SelectedIndexChanged += delegate(object a_s, EventArgs e) { m_Zobraz(); };
			Controls.Add(_lstBox);

			_mriezka                 = new DataGridView();
			_mriezka.Dock            = DockStyle.Fill;
			_mriezka.BackgroundColor = Theme.c_Pozadie;
			_mriezka.BorderStyle     = BorderStyle.None;
			_mriezka.GridColor       = Theme.c_Ciara;
			_mriezka.RowHeadersVisible = false;
			_mriezka.AllowUserToAddRows = false;
			_mriezka.AllowUserToDeleteRows = false;
			_mriezka.AllowUserToResizeRows = false;
			_mriezka.ReadOnly        = true;
			_mriezka.SelectionMode   = DataGridViewSelectionMode.FullRowSelect;
			_mriezka.EnableHeadersVisualStyles = false;
			_mriezka.ColumnHeadersDefaultCellStyle.BackColor = Theme.c_Panel;
			_mriezka.ColumnHeadersDefaultCellStyle.ForeColor = Theme.c_TextSlaby;
			_mriezka.ColumnHeadersDefaultCellStyle.Font      = Theme.f_Maly;
			_mriezka.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.None;
			_mriezka.ColumnHeadersHeight = 28;
			_mriezka.DefaultCellStyle.BackColor = Theme.c_Pozadie;
			_mriezka.DefaultCellStyle.ForeColor = Theme.c_Text;
			_mriezka.DefaultCellStyle.SelectionBackColor = Color.FromArgb(52, 74, 110);
			_mriezka.DefaultCellStyle.SelectionForeColor = Theme.c_Text;
			_mriezka.DefaultCellStyle.Font = Theme.f_Text;
			_mriezka.RowTemplate.Height = 24;
			_mriezka.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			Controls.Add(_mriezka);
			// Docking is laid out from the highest child index down, so putting the Fill grid at
			// index 0 makes it take only the space left by the top panel, the status bar and the
			// section list.
			Controls.SetChildIndex(_mriezka, 0);
			Controls.SetChildIndex(_lstBox, 1);

			// Header controls are placed by hand rather than docked, so they are repositioned on
			// every resize and once more in OnShown.
			Resize += delegate(object a_s, EventArgs e) { m_Rozloz(); };
		}

		/// <summary>Rozmiestni prvky hlavičky podľa šírky panela.</summary>
		private void m_Rozloz()
		{
			// Positions are measured from the right edge; for a width of 1000 the title gets width
			// 520, the amount starts at 540, Open at 864 and the page button at 738, while
			// Math.Max keeps the title at least 100 wide and the amount at x 120 or more on narrow
			// windows.
			int nSirka = _panHore.ClientSize.Width;
			_lblHlavicka.SetBounds(16, 10, Math.Max(100, nSirka - 480), 26);
			_lblSuma.SetBounds(Math.Max(120, nSirka - 460), 10, 300, 26);
			_btnOtvor.SetBounds(nSirka - 136, 38, 120, 26);
			_btnStranka.SetBounds(nSirka - 262, 38, 120, 26);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			m_Rozloz();
		}

		#endregion

		#region Sekcie

		/// <summary>
		/// Owner-draw of one section entry: a dim code at the left, the translated name dimmed when
		/// nothing is filled, and a count at the right edge only when it is above zero.
		/// </summary>
		private void m_KresliPolozku(object a_s, DrawItemEventArgs e)
		{
			// WinForms can request drawing with index -1 for an empty list, so there is no item to
			// cast.
			if (e.Index < 0) return;
			SekciaKatalogu sekcia = (SekciaKatalogu)_lstBox.Items[e.Index];

			using (SolidBrush pozadie = new SolidBrush((e.State & DrawItemState.Selected) == DrawItemState.Selected ? Color.FromArgb(52, 74, 110) : Theme.c_Panel))
				e.Graphics.FillRectangle(pozadie, e.Bounds);

			// Recomputed on every repaint, so the badge always reflects the currently loaded
			// document.
			int vyplnene = m_PocetVyplnenych(sekcia);
			TextRenderer.DrawText(e.Graphics, sekcia.p_Kod, Theme.f_Maly, new Point(e.Bounds.X + 10, e.Bounds.Y + 8), Theme.c_TextVelmiSlaby);
			TextRenderer.DrawText(e.Graphics, Texty.m_T(sekcia.p_Nazov), Theme.f_Text, new Point(e.Bounds.X + 34, e.Bounds.Y + 6),
				vyplnene > 0 ? Theme.c_Text : Theme.c_TextVelmiSlaby);

			if (vyplnene > 0)
			{
				string sCislo   = vyplnene.ToString();
				Size   rozmer   = TextRenderer.MeasureText(sCislo, Theme.f_Maly);
				TextRenderer.DrawText(e.Graphics, sCislo, Theme.f_Maly, new Point(e.Bounds.Right - rozmer.Width - 12, e.Bounds.Y + 8), Theme.c_Doplnene);
			}
		}

		#endregion

		#region XML

		private void m_Otvor()
		{
			using (OpenFileDialog dialog = new OpenFileDialog())
			{
				dialog.Title  = Texty.m_T("XML faktúry");
				dialog.Filter = "XML (*.xml)|*.xml|" + Texty.m_T("Všetky súbory") + " (*.*)|*.*";

				if (dialog.ShowDialog(this) != DialogResult.OK) return;

				try
				{
					// The file is read as UTF-8; read or parse errors are shown as a warning and
					// the form stays open.
					m_Nacitaj(File.ReadAllText(dialog.FileName, Encoding.UTF8), dialog.FileName);
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message, Texty.m_T("Náhľad dokladu"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
				}
			}
		}

		/// <summary>Stlačením tlačidla sa faktúra otvorí ako stránka v prehliadači.</summary>
		private void m_Stranka()
		{
			if (_doc == null || string.IsNullOrEmpty(_sXml))
			{
				m_Stav("Najprv otvor XML faktúry.");
				return;
			}

			try
			{
				// Needs both a parsed document and the raw XML; the returned path is opened
				// through the shell, so the program associated with that file type shows it.
				string sCesta = NahladHtml.m_DoSuboru(_sXml, _sSubor, null);
				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(sCesta){UseShellExecute = true});
				m_Stav(Texty.m_T("Stránka") + ": " + sCesta);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.Message, Texty.m_T("Náhľad dokladu"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void m_Nacitaj(string a_sXml, string a_sPopis)
		{
			_sSubor = a_sPopis ?? "";
			_sXml   = a_sXml ?? "";
			_doc    = new XmlDocument();
			// A null resolver stops LoadXml from fetching external DTDs or entities referenced by
			// the document.
			_doc.XmlResolver = null;
			_doc.PreserveWhitespace = false;
			_doc.LoadXml(a_sXml);

			// Only the cbc and cac prefixes are registered, so catalogue paths may use just those
			// or no prefix; any other prefix makes the XPath throw, which the lookups turn into an
			// empty value.
			_nsm    = new XmlNamespaceManager(_doc.NameTable);
			_nsm.AddNamespace("cbc", i_sCbc);
			_nsm.AddNamespace("cac", i_sCac);

			_uzlUbl = m_NajdiUbl();
			string sKoren = _uzlUbl == null ? "" : _uzlUbl.LocalName;
			// The credit-note flag depends on the located UBL node, not on the outer wrapper, so
			// it also works for an invoice embedded in an envelope.
			_bDobropis    = string.Equals(sKoren, "CreditNote", StringComparison.OrdinalIgnoreCase);

			_lstBox.Items.Clear();
			foreach (SekciaKatalogu sekcia in _lstSekcie) _lstBox.Items.Add(sekcia);

			m_Hlavicka(sKoren);
			// Selecting the first section triggers SelectedIndexChanged, which fills the grid
			// immediately.
			if (_lstBox.Items.Count > 0) _lstBox.SelectedIndex = 0;
		}

		/// <summary>Hlavička výpisu — číslo, dátum, typ a suma.</summary>
		private void m_Hlavicka(string a_sKoren)
		{
			// A null root makes m_Hodnota evaluate these paths from the UBL node found during
			// loading.
			string sId       = m_Hodnota(null, "cbc:ID");
			string sDatum    = m_Hodnota(null, "cbc:IssueDate");
			string sTyp      = m_Hodnota(null, _bDobropis ? "cbc:CreditNoteTypeCode" : "cbc:InvoiceTypeCode");
			string sMena     = m_Hodnota(null, "cbc:DocumentCurrencyCode");
			string sSuma     = m_Hodnota(null, "cac:LegalMonetaryTotal/cbc:PayableAmount");

			string sDoklad;
			// An unrecognised root is still shown, labelled unknown with its local name in
			// brackets, so the user can see what was loaded.
			if (string.Equals(a_sKoren, "CreditNote", StringComparison.OrdinalIgnoreCase)) sDoklad = Texty.m_T("DOBROPIS");
			else if (string.Equals(a_sKoren, "Invoice", StringComparison.OrdinalIgnoreCase)) sDoklad = Texty.m_T("FAKTÚRA");
			else sDoklad = Texty.m_T("NEZNÁMY DOKLAD") + (string.IsNullOrEmpty(a_sKoren) ? "" : "  (" + a_sKoren + ")");

			_lblHlavicka.Text = sDoklad + "   " + sId + (string.IsNullOrEmpty(sDatum) ? "" : "   ·   " + sDatum) +
				(string.IsNullOrEmpty(sTyp) ? "" : "   ·   " + Texty.m_T("typ") + " " + sTyp + m_PopisTypu(sTyp));
			_lblSuma.Text = string.IsNullOrEmpty(sSuma) ? "" : sSuma + " " + sMena;
			m_Stav(_sSubor);
		}

		/// <summary>Slovné pomenovanie bežných typov dokladu (UN/CEFACT 1001).</summary>
		private static string m_PopisTypu(string a_sKod)
		{
			return Texty.m_T(m_PopisTypuSk(a_sKod));
		}

		/// <summary>Pomenovanie po slovensky.</summary>
		private static string m_PopisTypuSk(string a_sKod)
		{
			// The code is trimmed before matching, so " 380 " gives " — faktúra" and the header
			// reads "typ 380 — faktúra"; unknown codes add nothing.
			switch ((a_sKod ?? "").Trim())
			{
				case "380": return " — faktúra";
				case "381": return " — dobropis";
				case "383": return " — ťarchopis";
				case "384": return " — opravná faktúra";
				case "386": return " — zálohová faktúra";
				case "389": return " — samofakturácia";
				default:    return "";
			}
		}

		private void m_Zobraz()
		{
			SekciaKatalogu sekcia = _lstBox.SelectedItem as SekciaKatalogu;
			if (sekcia == null || _doc == null) return;

			// Both rows and columns are dropped because single and repeated sections use different
			// column sets.
			_mriezka.Rows.Clear();
			_mriezka.Columns.Clear();

			if (sekcia.p_Opakovana) m_ZobrazOpakovanu(sekcia);
			else                    m_ZobrazJednu(sekcia);
		}

		/// <summary>Jednotlivé polia — aj ich kód v EN 16931 (BT/BG).</summary>
		private void m_ZobrazJednu(SekciaKatalogu a_sek)
		{
			_mriezka.Columns.Add("pole",    Texty.m_T("pole"));
			_mriezka.Columns.Add("hodnota", Texty.m_T("hodnota"));
			_mriezka.Columns.Add("bt",      "EN 16931");
			// Fill weights are relative, so 32/56/12 gives the value column a little more than
			// half the grid width.
			_mriezka.Columns["pole"].FillWeight    = 32;
			_mriezka.Columns["hodnota"].FillWeight = 56;
			_mriezka.Columns["bt"].FillWeight      = 12;

			XmlNode koren = m_Koren(a_sek);
			foreach (PoleKatalogu pole in a_sek.p_Polia)
			{
				string sHodnota = m_Hodnota(koren, m_Cesta(pole));
				int    nRiadok  = _mriezka.Rows.Add(Texty.m_T(pole.p_Nazov), sHodnota, pole.p_Bt);

				// prázdne polia sú sivé
				if (string.IsNullOrEmpty(sHodnota)) _mriezka.Rows[nRiadok].DefaultCellStyle.ForeColor = Theme.c_TextVelmiSlaby;
				// The EN 16931 column is always dim and small, whether or not the value is filled.
				_mriezka.Rows[nRiadok].Cells[2].Style.ForeColor = Theme.c_TextVelmiSlaby;
				_mriezka.Rows[nRiadok].Cells[2].Style.Font      = Theme.f_Maly;
			}
		}

		private void m_ZobrazOpakovanu(SekciaKatalogu a_sek)
		{
			// Column names are generated as c0, c1, … from the current count, and each row array
			// below follows the same field order.
			foreach (PoleKatalogu pole in a_sek.p_Polia)
				_mriezka.Columns.Add("c" + _mriezka.Columns.Count.ToString(), Texty.m_T(pole.p_Nazov));

			XmlNodeList uzly = m_Uzly(a_sek);
			if (uzly == null) return;

			foreach (XmlNode uzol in uzly)
			{
				object[] riadok = new object[a_sek.p_Polia.Count];
				// Each field path is evaluated relative to its own line node, so the same
				// expression yields a different value per row.
				for (int i = 0; i < a_sek.p_Polia.Count; i++) riadok[i] = m_Hodnota(uzol, m_Cesta(a_sek.p_Polia[i]));
				_mriezka.Rows.Add(riadok);
			}

			m_Stav(_sSubor + "   ·   " + Texty.m_T(a_sek.p_Nazov) + ": " + uzly.Count.ToString());
		}

		private string m_Cesta(PoleKatalogu a_p)
		{
			// The alternative path is used only for credit notes and only when the catalogue
			// supplies one; otherwise invoices and credit notes share the same path.
			return _bDobropis && !string.IsNullOrEmpty(a_p.p_Cesta2) ? a_p.p_Cesta2 : a_p.p_Cesta;
		}

		private XmlNode m_NajdiUbl()
		{
			if (_doc == null || _doc.DocumentElement == null) return null;

			string sKoren = _doc.DocumentElement.LocalName;
			// The root is matched by local name only, so an Invoice or CreditNote root in any
			// namespace is taken as is.
			if (sKoren == "Invoice" || sKoren == "CreditNote") return _doc.DocumentElement;

			// For wrapped documents the first descendant in the UBL Invoice namespace wins, then
			// the first CreditNote; if neither exists the document root is used and the header
			// reports an unknown type.
			XmlNodeList invoices = _doc.GetElementsByTagName("Invoice", i_sInvoice);
			if (invoices != null && invoices.Count > 0) return invoices[0];

			XmlNodeList credits = _doc.GetElementsByTagName("CreditNote", i_sCreditNote);
			if (credits != null && credits.Count > 0) return credits[0];

			// inak koreň dokumentu
			return _doc.DocumentElement;
		}

		private XmlNode m_Koren(SekciaKatalogu a_sek)
		{
			if (_uzlUbl == null) return null;
			if (string.IsNullOrEmpty(a_sek.p_Koren)) return _uzlUbl;

			// An invalid XPath or a missing node both give null, which the callers treat as an
			// empty section.
			try   { return _uzlUbl.SelectSingleNode(a_sek.p_Koren, _nsm); }
			catch { return null; }
		}

		private XmlNodeList m_Uzly(SekciaKatalogu a_sek)
		{
			if (_uzlUbl == null) return null;

			// položky dobropisu sú v <CreditNoteLine>, nie v <InvoiceLine>
			string sKoren = a_sek.p_Koren;
			// Only the exact string "cac:InvoiceLine" is rewritten; any other root for a repeated
			// section is used unchanged for credit notes too.
			if (_bDobropis && sKoren == "cac:InvoiceLine") sKoren = "cac:CreditNoteLine";

			try   { return _uzlUbl.SelectNodes(sKoren, _nsm); }
			catch { return null; }
		}

		/// <summary>Koľko z polí sekcie je vo faktúre naozaj vyplnených — zobrazí sa v zozname sekcií.</summary>
		private int m_PocetVyplnenych(SekciaKatalogu a_sek)
		{
			if (_doc == null) return 0;

			try
			{
				// For repeated sections the badge counts nodes, e.g. three invoice lines show 3,
				// rather than filled fields.
				if (a_sek.p_Opakovana)
				{
					XmlNodeList uzly = m_Uzly(a_sek);
					return uzly == null ? 0 : uzly.Count;
				}

				XmlNode koren = m_Koren(a_sek);
				if (koren == null) return 0;

				int nPocet = 0;
				foreach (PoleKatalogu pole in a_sek.p_Polia)
					if (!string.IsNullOrEmpty(m_Hodnota(koren, m_Cesta(pole)))) nPocet++;
				return nPocet;
			}
			catch { return 0; }
		}

		private string m_Hodnota(XmlNode a_koren, string a_sCesta)
		{
			if (_doc == null || string.IsNullOrEmpty(a_sCesta)) return "";
			// A null root means the UBL root node found during loading.
			XmlNode koren = a_koren ?? _uzlUbl;
			if (koren == null) return "";

			try
			{
				XmlNode uzol = koren.SelectSingleNode(a_sCesta, _nsm);
				if (uzol == null) return "";

				// Attributes and text nodes carry Value, elements do not, so element content falls
				// back to InnerText.
				string sHodnota = uzol.Value ?? uzol.InnerText;
				if (sHodnota == null) return "";
				sHodnota = sHodnota.Trim();
				// Long values are cut for the grid: a 200-character note shows its first 120
				// characters followed by "…  (200 znakov)".
				if (sHodnota.Length > 120) sHodnota = sHodnota.Substring(0, 120) + "…  (" + sHodnota.Length.ToString() + " znakov)";
				return sHodnota;
			}
			catch { return ""; }
		}

		private void m_Stav(string a_s)
		{
			// Every status text, file paths included, goes through the translation lookup.
			_lblStav.Text = Texty.m_T(a_s ?? "");
		}

		#endregion

		#region Polia

		private const string i_sCbc        = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
		private const string i_sCac        = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
		private const string i_sInvoice    = "urn:oasis:names:specification:ubl:schema:xsd:Invoice-2";
		private const string i_sCreditNote = "urn:oasis:names:specification:ubl:schema:xsd:CreditNote-2";

		private ListBox      _lstBox;
		private DataGridView _mriezka;
		private Label        _lblHlavicka;
		private Label        _lblSuma;
		private Label        _lblStav;
		private Panel        _panHore;
		private Button       _btnOtvor;
		private Button       _btnStranka;

		private XmlDocument         _doc;
		private XmlNode             _uzlUbl;
		private XmlNamespaceManager _nsm;

		/// <summary>
		/// The section catalogue is read once per form and reused for every document loaded into
		/// it.
		/// </summary>
		private readonly List<SekciaKatalogu> _lstSekcie = KatalogPoli.m_Zoznam();

		/// <summary>Ide o dobropis — z neho sa rovnaké polia čítajú v <c>CreditNote</c> namiesto <c>Invoice</c>.</summary>
		private bool _bDobropis;

		/// <summary>
		/// The raw XML is kept alongside the parsed document because the page preview is built from
		/// the text, and _sSubor is the source description shown in the status bar.
		/// </summary>
		private string _sXml  = "";
		private string _sSubor = "";

		#endregion
	}
}
