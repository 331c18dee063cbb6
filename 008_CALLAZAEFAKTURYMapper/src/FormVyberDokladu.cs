/*
 * Lets the user pick one document of a given object type and returns its DocEntry in p_DocEntry on
 * OK. At construction the whole partner list is fetched from Data once; selecting a partner
 * fetches that partner's documents. Both filter boxes only narrow the rows already held in
 * _lstPartneri and _lstDoklady, without querying again. If partners fail to load or none come
 * back, documents are fetched with an empty partner code and the status line says they cover all
 * partners. The first load error is kept in _sChyba and then shown in place of every later status
 * message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using CALLAZA.EFAKTURY.Lib.Config;


namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Výber dokladu pre plnenie z dokladu: vľavo partner (sort+search), vpravo jeho doklady, dvojklik/Enter načíta
	/// DocEntry. Partnerov berieme celý zoznam naraz, doklady až po výbere partnera.
	/// </summary>
	public class FormVyberDokladu : OknoMappera
	{
		private readonly System.Windows.Forms.ListView _lvPartneri;
		private readonly System.Windows.Forms.ListView _lvDoklady;
		private readonly System.Windows.Forms.Label    _lblStav;

		private readonly Data          _data;
		private readonly string        _sObjType;

		/// <summary>
		/// Rows as returned by Data: partner rows use index 0 for the code, 1 for the name and 2
		/// for the third column; document rows use 0 to 5 in the column order of _lvDoklady, with 0
		/// the DocEntry and 5 the foreign number.
		/// </summary>
		private System.Collections.Generic.List<string[]> _lstPartneri = new System.Collections.Generic.List<string[]>();
		private System.Collections.Generic.List<string[]> _lstDoklady  = new System.Collections.Generic.List<string[]>();
		private readonly System.Windows.Forms.TextBox _txtFilter;
		private readonly System.Windows.Forms.TextBox _txtFilterD;
		/// <summary>
		/// Code whose documents are held in _lstDoklady; empty means the all-partners fetch, and it
		/// opens the status line.
		/// </summary>
		private string _sKodPartnera = "";

		// zobrazená chyba sa nesmie prepísať ďalším stavom
		private string _sChyba = "";

		/// <summary>
		/// Set only in m_Potvrd just before closing with OK; otherwise it stays 0.
		/// </summary>
		public int p_DocEntry
		{
			get;
			private set;
		}

		public FormVyberDokladu(Data a_data, string a_sObjType, string a_sNazovTypu)
		{
			_data     = a_data;
			_sObjType = a_sObjType;

			Text            = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Vybrať doklad") + " — " + a_sNazovTypu;
			Width           = 1000;
			Height          = 620;
			MinimumSize     = new Size(820, 480);
			StartPosition   = FormStartPosition.CenterParent;
			BackColor       = Theme.c_Pozadie;
			ForeColor       = Theme.c_Text;
			Font            = Theme.f_Text;

			Panel panFiltre = new Panel();
			panFiltre.Height    = 44;
			panFiltre.Dock      = DockStyle.Top;
			panFiltre.BackColor = Theme.c_Panel;
			Controls.Add(panFiltre);

			Label lblP = new System.Windows.Forms.Label();
			lblP.Text      = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Partner:");
			lblP.ForeColor = Theme.c_TextSlaby;
			lblP.SetBounds(12, 14, 56, 18);
			panFiltre.Controls.Add(lblP);

			_txtFilter = Theme.m_Pole(240, "časť názvu alebo kódu");
			_txtFilter.SetBounds(70, 10, 240, 24);
			// Every keystroke rebuilds the partner list from the held rows, with no database call.
			_txtFilter.TextChanged += delegate { m_Prefiltruj(); };
			panFiltre.Controls.Add(_txtFilter);

			Label lblD = new System.Windows.Forms.Label();
			lblD.Text      = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Doklad:");
			lblD.ForeColor = Theme.c_TextSlaby;
			lblD.SetBounds(400, 14, 56, 18);
			panFiltre.Controls.Add(lblD);

			_txtFilterD = Theme.m_Pole(260, "číslo dokladu alebo cudzie číslo");
			_txtFilterD.SetBounds(458, 10, 260, 24);
			// Likewise each keystroke here refilters the held document rows in memory.
			_txtFilterD.TextChanged += delegate { m_PrefiltrujDoklady(); };
			panFiltre.Controls.Add(_txtFilterD);

			// stavový riadok dole cez celú šírku
			_lblStav           = new System.Windows.Forms.Label();
			_lblStav.Dock      = DockStyle.Bottom;
			_lblStav.Height    = 24;
			_lblStav.BackColor = Theme.c_Panel;
			_lblStav.ForeColor = Theme.c_TextSlaby;
			_lblStav.TextAlign = ContentAlignment.MiddleLeft;
			_lblStav.Padding   = new Padding(12, 0, 0, 0);
			Controls.Add(_lblStav);

			_lvDoklady = m_Zoznam();
			_lvDoklady.Dock = DockStyle.Fill;
			_lvDoklady.Columns.Add("DocEntry", 90);
			_lvDoklady.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Číslo dokladu"), 130);
			_lvDoklady.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Dátum"), 90);
			_lvDoklady.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Suma"), 110, HorizontalAlignment.Right);
			_lvDoklady.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Mena"), 55);
			_lvDoklady.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Cudzie číslo"), 160);
			// Double-click goes through the same checks as the OK button.
			_lvDoklady.DoubleClick += delegate { m_Potvrd(); };
			this.Controls.Add(_lvDoklady);

			_lvPartneri = m_Zoznam();
			_lvPartneri.Dock  = DockStyle.Left;
			_lvPartneri.Width = 380;
			_lvPartneri.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Kód"), 100);
			_lvPartneri.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Názov"), 190);
			_lvPartneri.Columns.Add(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Dokl."), 50, HorizontalAlignment.Right);
			// Any selection change, including the automatic one made when a filter leaves exactly
			// one partner, fetches that partner's documents from the database.
			_lvPartneri.SelectedIndexChanged += delegate { m_NacitajDoklady(); };
			this.Controls.Add(_lvPartneri);

			_lvDoklady.BringToFront(); // Fill vyplní to, čo zostalo po partneroch

			Panel panTl = new Panel();
			panTl.Height    = 44;
			panTl.Dock      = DockStyle.Bottom;
			panTl.BackColor = Theme.c_Panel;
			this.Controls.Add(panTl);

			Button btnOk = Theme.m_Tlacidlo("Načítať", 100);
			// Positions come from the initial form width; the right anchor keeps the buttons at
			// the same distance from the right edge on resize.
			btnOk.SetBounds(this.Width - 230, 8, 100, 28);
			btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnOk.Click += delegate { m_Potvrd(); };
			panTl.Controls.Add(btnOk);

			Button btnStorno = Theme.m_Tlacidlo("Zrušiť", 100);
			btnStorno.SetBounds(this.Width - 120, 8, 100, 28);
			btnStorno.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			btnStorno.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			panTl.Controls.Add(btnStorno);

			this.AcceptButton = btnOk;
			this.CancelButton = btnStorno;

			// Runs last, after every control exists, because it fills both lists and the status
			// line.
			m_NacitajPartnerov();
		}


		/// <summary>
		/// ListView s triedením stĺpcov — klik na hlavičku triedi, klik znova prepína smer.
		/// </summary>
		private static System.Windows.Forms.ListView m_Zoznam()
		{
			System.Windows.Forms.ListView lv = new System.Windows.Forms.ListView();
			lv.View           = System.Windows.Forms.View.Details;
			lv.FullRowSelect  = true;
			lv.MultiSelect    = false;
			lv.HideSelection  = false;
			lv.BorderStyle    = System.Windows.Forms.BorderStyle.None;
			lv.BackColor      = Theme.c_Panel;
			lv.ForeColor      = Theme.c_Text;
			lv.Font           = Theme.f_Text;

			// Each list gets its own comparer instance, so sort column and direction are kept per
			// list; the click handler reads it back from the sender.
			PorovnavacStlpcov porovnavac = new PorovnavacStlpcov();
			lv.ListViewItemSorter = porovnavac;
			lv.Sorting            = System.Windows.Forms.SortOrder.None;

			lv.ColumnClick += delegate(object s, System.Windows.Forms.ColumnClickEventArgs e)
			{
				System.Windows.Forms.ListView slv = (System.Windows.Forms.ListView)s;
				PorovnavacStlpcov               p = (PorovnavacStlpcov)slv.ListViewItemSorter;
				// Clicking the current sort column flips the direction; a different column starts
				// ascending.
				if (p.p_Stlpec == e.Column)
				{
					p.p_Zostupne = ! p.p_Zostupne;
				}
				else
				{
					p.p_Stlpec     = e.Column;
					p.p_Zostupne   = false;
				}
				slv.Sort();
			};

			return lv;
		}


		/// <summary>
		/// Zruší triedenie, aby nové naplnenie zostalo v poradí, v akom riadky prišli.
		/// </summary>
		private static void m_BezTriedenia(System.Windows.Forms.ListView a_lv)
		{
			// Uses as, so a list without a PorovnavacStlpcov sorter is left untouched.
			PorovnavacStlpcov p = a_lv.ListViewItemSorter as PorovnavacStlpcov;
			if (p != null)
			{
				// Column -1 marks no sort column; both refill methods call this before clearing
				// and adding items.
				p.p_Stlpec   = -1;
				p.p_Zostupne = false;
			}
		}


		private void m_Stav(string a_sText)
		{
			// Once _sChyba is non-empty every call shows it instead of a_sText, which is why
			// callers may pass an empty string after recording an error.
			_lblStav.Text = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(_sChyba.Length > 0 ? _sChyba : a_sText);
		}


		private void m_NacitajPartnerov()
		{
			try
			{
				_lstPartneri = _data.m_Partneri(_sObjType);
			}
			catch (System.Exception e)
			{
				// An inner exception, when present, supplies the message instead of the outer one.
				System.Exception chyba = e.InnerException ?? e;
				_sChyba = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Zoznam partnerov zlyhal") + ": " + chyba.Message
						+ "   ·   "
						+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("vpravo sú doklady všetkých partnerov");

				// An empty list after a failure sends control into the all-partners branch below.
				_lstPartneri = new System.Collections.Generic.List<string[]>();
			}

			m_Prefiltruj();

			// This branch also runs when the fetch succeeds but returns no partners; a recorded
			// error still replaces the message passed to m_Stav.
			if (_lstPartneri.Count == 0)
			{
				// bez partnerov sa načítajú doklady všetkých partnerov
				_sKodPartnera = "";
				m_NacitajDokladyPre("");
				m_Stav(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Partneri sa nenačítali — vpravo sú posledné doklady všetkých partnerov."));
			}
			else
			{
				m_Stav(CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Partnerov") + ": " + _lstPartneri.Count.ToString()
						+ "   ·   "
						+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("vyber partnera, potom doklad (dvojklik načíta)")
						+ "   ·   "
						+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("klik na hlavičku stĺpca triedi"));
			}
		}


		private static bool m_Obsahuje(string a_sText, string a_sHladane)
		{
			// A null field counts as empty text; matching is case-insensitive in the current
			// culture, so searching "abc" finds "ABC".
			return (a_sText ?? "").IndexOf(a_sHladane, System.StringComparison.CurrentCultureIgnoreCase) >= 0;
		}


		private void m_Prefiltruj()
		{
			if (_lvPartneri == null || _txtFilter == null)
			{
				return;
			}

			string sHladane = (_txtFilter.Text ?? "").Trim();

			_lvPartneri.BeginUpdate();
			m_BezTriedenia(_lvPartneri);
			_lvPartneri.Items.Clear();

			foreach (string[] p in _lstPartneri)
			{
				// An empty search keeps every row; otherwise a row stays when its code or its name
				// contains the text.
				if (sHladane.Length <= 0 || m_Obsahuje(p[0], sHladane) || m_Obsahuje(p[1], sHladane))
				{
					System.Windows.Forms.ListViewItem it = new System.Windows.Forms.ListViewItem(p[0]);
					it.SubItems.Add(p[1]);
					it.SubItems.Add(p[2]);
					// m_NacitajDoklady takes the partner code from Tag.
					it.Tag = p[0];
					_lvPartneri.Items.Add(it);
				}
			}

			_lvPartneri.EndUpdate();

			// Exactly one match is selected automatically, which through SelectedIndexChanged
			// loads that partner's documents, so narrowing to one partner while typing queries the
			// database.
			if (_lvPartneri.Items.Count == 1)
			{
				_lvPartneri.Items[0].Selected = true;
			}
		}

		private void m_NacitajDoklady()
		{
			if (_lvPartneri == null || _lvDoklady == null)
			{
				return;
			}

			// With no selection, for example while the partner list is being cleared, the document
			// list keeps its current rows.
			if (_lvPartneri.SelectedItems.Count == 0)
			{
				return;
			}

			m_NacitajDokladyPre(System.Convert.ToString(_lvPartneri.SelectedItems[0].Tag));
		}

		private void m_NacitajDokladyPre(string a_sKod)
		{
			// načíta a ponechá, prefilter zvlášť — písanie vo filtri nejde do DB
			_lvDoklady.Items.Clear();
			// The view and the held rows are both emptied first, so a failed fetch leaves an empty
			// list rather than the previous partner's documents.
			_lstDoklady.Clear();
			_sKodPartnera = a_sKod ?? "";

			try
			{
				_lstDoklady = _data.m_DokladyPartnera(_sObjType, _sKodPartnera);
				// Refiltering applies the current document filter text to the newly fetched rows.
				m_PrefiltrujDoklady();
			}
			catch (System.Exception e)
			{
				System.Exception chyba = e.InnerException ?? e;
				// The error is kept in _sChyba, so it stays on the status line even after later
				// successful loads.
				_sChyba = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Doklady sa nepodarilo načítať") + ": " + chyba.Message;
				m_Stav("");
			}
		}

		private void m_PrefiltrujDoklady()
		{
			if (_lvDoklady == null || _txtFilterD == null)
			{
				return;
			}

			string sHladane = (_txtFilterD.Text ?? "").Trim();

			_lvDoklady.BeginUpdate();
			m_BezTriedenia(_lvDoklady);
			_lvDoklady.Items.Clear();

			foreach (string[] r in _lstDoklady)
			{
				// Matches on DocEntry, document number or foreign number; date, amount and
				// currency are not searched.
				if (sHladane.Length <= 0 || m_Obsahuje(r[0], sHladane) || m_Obsahuje(r[1], sHladane) || m_Obsahuje(r[5], sHladane))
				{
					System.Windows.Forms.ListViewItem it = new System.Windows.Forms.ListViewItem(r[0]);
					it.SubItems.Add(r[1]);
					it.SubItems.Add(r[2]);
					it.SubItems.Add(r[3]);
					it.SubItems.Add(r[4]);
					it.SubItems.Add(r[5]);
					it.Tag = r[0];
					_lvDoklady.Items.Add(it);
				}
			}

			_lvDoklady.EndUpdate();

			// Selecting the first row lets Enter or the OK button load a document without a click.
			if (_lvDoklady.Items.Count > 0)
			{
				_lvDoklady.Items[0].Selected = true;
			}

			// Example: 150 held rows of which 12 match shows 12 of 150; a held count of exactly
			// 200 adds the note that only the latest 200 were loaded.
			m_Stav((_sKodPartnera.Length > 0 ? _sKodPartnera : CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("všetci partneri"))
					+ "   ·   "
					+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("dokladov") + ": " + _lvDoklady.Items.Count.ToString()
					+ (_lvDoklady.Items.Count != _lstDoklady.Count ? " " + CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("z") + " " + _lstDoklady.Count.ToString() : "")
					+ (_lstDoklady.Count == 200 ? "   " + CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("(načítaných posledných 200)") : "")
					+ "   ·   "
					+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("klik na hlavičku stĺpca triedi"));
		}

		private void m_Potvrd()
		{
			if (_lvDoklady.SelectedItems.Count == 0)
			{
				// These messages write the label directly and so appear even while an error is
				// held in _sChyba.
				_lblStav.Text = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Vyber doklad zo zoznamu vpravo.");
				return;
			}

			int iDE;

			// The DocEntry comes from the row Tag; text that is not an integer, or a value of zero
			// or below, is rejected and the dialog stays open.
			if (!int.TryParse(System.Convert.ToString(_lvDoklady.SelectedItems[0].Tag), out iDE) || iDE <= 0)
			{
				_lblStav.Text = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Vybraný riadok nemá platné DocEntry.");
				return;
			}

			p_DocEntry = iDE;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
