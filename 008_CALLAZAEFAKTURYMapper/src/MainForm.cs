/*
 * Hosts the mapping editor: SAP document fields in the left tree, UBL elements in the right tree,
 * and a Spoje panel drawing lines between them. The form either opens its own connection on first
 * show or works on a Data object handed in by a host. Choosing a type, rule set or document
 * rebuilds everything through m_Obnov. It feeds ModelMapovania with the catalogue, rules, document
 * values and EDS XML, then redraws both trees and the lines. Rule edits change only _lstPravidla
 * and _lstNaZmazanie in memory until m_Uloz writes them. Actions run through m_Skus, so a failure
 * shows a message instead of ending the form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Efm;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Hlavné okno editora: vľavo polia SAP dokladu, vpravo elementy UBL, medzi nimi spoje.
	/// Pole sa mapuje potiahnutím na element; pravidlá sa ukladajú do zvolenej sady.
	/// Samostatne si otvorí vlastné spojenie z CALLAZA_KurierApi.config, hostované dostane Data od hosťa.
	/// </summary>
	public class MainForm : OknoMappera
	{
		private const string c_sConfig = "CALLAZA_KurierApi.config";

		/// <summary>
		/// True only for the parameterless constructor. It decides whether OnShown connects from
		/// the config file.
		/// </summary>
		private readonly bool _bSamostatne;
		/// <summary>
		/// Stays null or unconnected until a connection succeeds. m_Pripojene checks both this
		/// field and its open connection before any database call.
		/// </summary>
		private Data _data;
		private readonly ModelMapovania _model = new ModelMapovania();
		private readonly List<SekciaKatalogu> _lstSekcie = KatalogPoli.m_Zoznam();

		private Sada _sada;
		/// <summary>
		/// Working copy of the selected set's rules. Entries with an empty p_Code exist only here
		/// until m_Uloz writes them.
		/// </summary>
		private List<Pravidlo> _lstPravidla = new List<Pravidlo>();
		/// <summary>Uložené pravidlá, ktoré sa pri uložení zmažú (nahradené alebo zrušené).</summary>
		private readonly List<Pravidlo> _lstNaZmazanie = new List<Pravidlo>();

		/// <summary>
		/// Zero means no document is chosen, and m_Retaz and m_Prilohy refuse to run then.
		/// </summary>
		private int _iDocEntry;
		private string _sCardCode = "";
		/// <summary>
		/// _sXmlEds holds the document XML produced by EDS and _sXmlMapper the XML after the rule
		/// sets. An empty string means none was found.
		/// </summary>
		private string _sXmlEds = "";
		private string _sXmlMapper = "";
		private string _sSuborXml = "";
		/// <summary>
		/// Column values keyed by table-qualified field name, with several values for line tables.
		/// Null while no document is selected.
		/// </summary>
		private Dictionary<string, List<string>> _dicHodnoty;

		private ComboBox _cmbTyp;
		private ComboBox _cmbSada;
		private Label _lblDoklad;
		private Label _lblStav;
		private Strom _stromSap;
		private Strom _stromXml;
		private Spoje _spoje;

		/// <summary>Samostatné okno — spojenie si otvorí samo.</summary>
		public MainForm() : this(null, true) { }

		/// <summary>Okno nad spojením hosťa.</summary>
		public MainForm(Data a_data) : this(a_data, false) { }

		private MainForm(Data a_data, bool a_bSamostatne)
		{
			_data = a_data;
			_bSamostatne = a_bSamostatne;

			Text          = "dFeMapper";
			Width         = 1500;
			Height        = 900;
			MinimumSize   = new Size(1000, 600);
			StartPosition = FormStartPosition.CenterScreen;
			BackColor     = Theme.c_Pozadie;
			ForeColor     = Theme.c_Text;
			Font          = Theme.f_Text;

			m_PostavUI();
		}

		#region Stavba

		private void m_PostavUI()
		{
			FlowLayoutPanel lista = new FlowLayoutPanel();
			lista.Dock         = DockStyle.Top;
			lista.AutoSize     = true;
			lista.Padding      = new Padding(8, 6, 8, 2);
			lista.BackColor    = Theme.c_Panel;
			lista.WrapContents = true;

			// Choosing a type raises m_ZmenaTypu, which drops the current document and rebuilds
			// the model.
			_cmbTyp = m_Zoznam(280);
			foreach (TypDokladu t in TypDokladu.m_Zoznam())
				_cmbTyp.Items.Add(t);
			_cmbTyp.SelectedIndexChanged += delegate { m_ZmenaTypu(); };
			lista.Controls.Add(_cmbTyp);
			lista.Controls.Add(m_Tlacidlo("Doklad…", 90, m_VyberDokladu));
			_lblDoklad = new Label { AutoSize = true, ForeColor = Theme.c_TextSlaby, Margin = new Padding(6, 8, 16, 0) };
			lista.Controls.Add(_lblDoklad);

			_cmbSada = m_Zoznam(360);
			_cmbSada.SelectedIndexChanged += delegate { m_ZmenaSady(); };
			lista.Controls.Add(_cmbSada);
			lista.Controls.Add(m_Tlacidlo("Nová sada…", 100, m_NovaSada));
			lista.Controls.Add(m_Tlacidlo("Sada…", 70, m_UpravSadu));
			lista.Controls.Add(m_Tlacidlo("Uložiť", 80, m_Uloz));

			// Breaks the toolbar after the save button, so the element actions start on a second
			// row.
			lista.SetFlowBreak(lista.Controls[lista.Controls.Count - 1], true);
			lista.Controls.Add(m_Tlacidlo("Hodnota…", 90, delegate { m_Hodnota(false); }));
			lista.Controls.Add(m_Tlacidlo("SQL…", 70, delegate { m_Hodnota(true); }));
			lista.Controls.Add(m_Tlacidlo("Zmazať element", 120, m_ZmazElement));
			lista.Controls.Add(m_Tlacidlo("Zrušiť pravidlo", 120, m_ZrusPravidlo));
			lista.Controls.Add(m_Tlacidlo("XML…", 70, m_XmlView));
			lista.Controls.Add(m_Tlacidlo("Prehľad…", 90, delegate { using (FormPrehlad f = new FormPrehlad(_model, m_PopisDokladu())) f.ShowDialog(this); }));
			lista.Controls.Add(m_Tlacidlo("Náhľad", 80, m_Nahlad));
			lista.Controls.Add(m_Tlacidlo("Reťaz…", 80, m_Retaz));
			lista.Controls.Add(m_Tlacidlo("Prílohy…", 80, m_Prilohy));
			lista.Controls.Add(m_Tlacidlo("Zamknúť", 90, delegate { Zamok.m_Zamkni(); m_Titulok(); }));
			lista.Controls.Add(m_Tlacidlo("Servis…", 80, m_Servis));

			_lblStav = new Label();
			_lblStav.Dock      = DockStyle.Bottom;
			_lblStav.Height    = 24;
			_lblStav.BackColor = Theme.c_Panel;
			_lblStav.ForeColor = Theme.c_TextSlaby;
			_lblStav.TextAlign = ContentAlignment.MiddleLeft;
			_lblStav.Padding   = new Padding(12, 0, 0, 0);

			_stromSap = new Strom { Dock = DockStyle.Fill, p_Zdroj = true, p_DvaStlpce = true };
			_stromXml = new Strom { Dock = DockStyle.Fill, p_Ciel = true, p_DvaStlpce = true };
			_spoje    = new Spoje { Dock = DockStyle.Fill, p_StromZdroj = _stromSap, p_StromCiel = _stromXml, Margin = new Padding(0) };
			// On each resize the name column is kept at 45 % of the left tree and 40 % of the
			// right tree. The rest of the width shows values.
			_stromSap.Resize += delegate { _stromSap.p_SirkaStromu = _stromSap.Width * 45 / 100; };
			_stromXml.Resize += delegate { _stromXml.p_SirkaStromu = _stromXml.Width * 40 / 100; };
			foreach (Strom s in new Strom[] { _stromSap, _stromXml })
			{
				// Scrolling or repainting either tree moves node positions, so the line panel has
				// to repaint as well.
				s.e_Posunute   += delegate { _spoje.Invalidate(); };
				s.e_Prekreslene += delegate { _spoje.Invalidate(); };
			}
			_stromSap.e_Vybrany   += delegate(Uzol u) { m_Zvyrazni(u, true); };
			_stromXml.e_Vybrany   += delegate(Uzol u) { m_Zvyrazni(u, false); };
			// Dropping a node on the UBL tree creates a mapping rule. Expanding a lazy branch
			// fills it from the schema.
			_stromXml.e_Pustene   += m_Namapuj;
			_stromXml.e_Rozbaluje += m_DoplnZoSchemy;

			TableLayoutPanel mriezka = new TableLayoutPanel();
			mriezka.Dock        = DockStyle.Fill;
			mriezka.ColumnCount = 3;
			mriezka.RowCount    = 2;
			// The two percentage columns share the width left over after the fixed 150-pixel line
			// column in the middle.
			mriezka.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 42));
			mriezka.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 150));
			mriezka.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58));
			mriezka.RowStyles.Add(new RowStyle(SizeType.Absolute, 34));
			mriezka.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
			mriezka.Controls.Add(m_Filtre(_stromSap, "hľadať pole SAP"), 0, 0);
			mriezka.Controls.Add(m_Filtre(_stromXml, "hľadať element UBL"), 2, 0);
			mriezka.Controls.Add(_stromSap, 0, 1);
			mriezka.Controls.Add(_spoje, 1, 1);
			mriezka.Controls.Add(_stromXml, 2, 1);

			// The Fill grid is added before the docked bars, so it takes only the space the
			// toolbar and status bar leave.
			Controls.Add(mriezka);
			Controls.Add(_lblStav);
			Controls.Add(lista);
		}

		private static ComboBox m_Zoznam(int a_iSirka)
		{
			ComboBox c = new ComboBox();
			c.DropDownStyle = ComboBoxStyle.DropDownList;
			c.FlatStyle     = FlatStyle.Flat;
			c.BackColor     = Theme.c_PanelSvetly;
			c.ForeColor     = Theme.c_Text;
			c.Width         = a_iSirka;
			c.Margin        = new Padding(0, 4, 6, 0);
			return c;
		}

		private Button m_Tlacidlo(string a_sText, int a_iSirka, Action a_akcia)
		{
			Button b = Theme.m_Tlacidlo(a_sText, a_iSirka);
			b.Margin = new Padding(0, 2, 6, 2);
			// Every toolbar action runs through m_Skus, so an exception becomes a message and the
			// title is refreshed afterwards.
			b.Click += delegate { m_Skus(a_akcia); };
			return b;
		}

		/// <summary>Hľadanie a výber skupiny nad stromom.</summary>
		private Control m_Filtre(Strom a_strom, string a_sNapoveda)
		{
			FlowLayoutPanel p = new FlowLayoutPanel { Dock = DockStyle.Fill, Margin = new Padding(0), Padding = new Padding(4, 4, 0, 0) };
			TextBox txt = Theme.m_Pole(220, a_sNapoveda);
			txt.TextChanged += delegate { a_strom.p_Filter = txt.Text; };
			p.Controls.Add(txt);

			ComboBox cmb = m_Zoznam(190);
			cmb.Items.Add(Texty.m_T("— všetko —"));
			cmb.Items.Add(Texty.m_T("mapované"));
			cmb.Items.Add(Texty.m_T("nemapované"));
			cmb.Items.Add(Texty.m_T("s hodnotou"));
			foreach (SkupinaFarby s in Enum.GetValues(typeof(SkupinaFarby)))
				cmb.Items.Add(Theme.m_NazovSkupiny(s));
			cmb.SelectedIndex = 0;
			cmb.SelectedIndexChanged += delegate
			{
				// Index 0 clears every filter and 1 to 3 set one flag each. From 4 on, the index
				// minus four is cast to SkupinaFarby, so index 4 selects enum value 0 with all
				// three flags false.
				int i = cmb.SelectedIndex;
				a_strom.p_FilterMapovane   = i == 1;
				a_strom.p_FilterNemapovane = i == 2;
				a_strom.p_FilterSHodnotou  = i == 3;
				a_strom.p_FilterSkupina    = i >= 4 ? (SkupinaFarby?)(SkupinaFarby)(i - 4) : null;
			};
			p.Controls.Add(cmb);
			return p;
		}

		#endregion

		#region Spojenie a sady

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The order matters: connect first, then read the sets, then select the first type.
			// That type's change event builds the model with the connection in place.
			if (_bSamostatne)
				m_Skus(m_PripojSamostatne);
			m_Skus(m_NacitajSady);
			_cmbTyp.SelectedIndex = 0;
		}

		/// <summary>
		/// Spojenie z CALLAZA_KurierApi.config vedľa programu (inak z vybraného súboru);
		/// zašifrované heslo config nevydá, preto sa naň opýta.
		/// </summary>
		private void m_PripojSamostatne()
		{
			Data data = new Data();
			_data = data;
			// The config is looked up beside the executable. If it cannot be read, the user may
			// pick another file, and cancelling leaves _data unconnected.
			string sCesta = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, c_sConfig);
			if (!data.m_NacitajKonfiguraciu(sCesta))
			{
				using (OpenFileDialog dlg = new OpenFileDialog())
				{
					dlg.Title  = Texty.m_T("Konfigurácia spojenia") + " (" + c_sConfig + ")";
					dlg.Filter = "config (*.config;*.xml)|*.config;*.xml|" + Texty.m_T("Všetko") + " (*.*)|*.*";
					if (dlg.ShowDialog(this) != DialogResult.OK || !data.m_NacitajKonfiguraciu(dlg.FileName))
						return;
				}
			}

			// The password is asked for only when the config gives none and Windows authentication
			// is off. Otherwise the first failed connect is rethrown at once.
			bool bPytat = data.p_Heslo == null && !data.p_Windows;
			// Allows up to three prompts. A failed connect after the third one is rethrown to
			// m_Skus, and a cancelled prompt ends without connecting.
			for (int iPokus = 1; ; iPokus++)
			{
				if (bPytat)
				{
					string sHeslo = DialogHeslo.m_Opytaj(this, Texty.m_T("Heslo používateľa {0} k databáze {1} na {2}:", data.p_Pouzivatel, data.p_FiremnaDb, data.p_Server), iPokus);
					if (sHeslo == null)
						return;
					data.p_Heslo = sHeslo;
				}
				try
				{
					data.m_Pripoj();
					break;
				}
				catch (Exception ex)
				{
					if (!bPytat || iPokus >= 3)
						throw;
					// The error stays in the status bar while the next prompt, with the raised
					// attempt number, is shown.
					m_Stav(ex.Message);
				}
			}
			// Reached only after a successful connect.
			Licencia.m_Zisti(data);
		}

		private bool m_Pripojene
		{
			get { return _data != null && _data.p_Spojenie != null; }
		}

		private void m_Titulok()
		{
			// Shows the company database name, or a not-connected note, followed by the licence
			// suffix from Licencia.m_DoTitulku.
			Text = "dFeMapper" + (m_Pripojene ? "   ·   " + _data.p_FiremnaDb : "   ·   " + Texty.m_T("nepripojený")) + Licencia.m_DoTitulku();
		}

		private void m_NacitajSady()
		{
			// The list is cleared even when not connected, so no set can be selected without a
			// database.
			_cmbSada.Items.Clear();
			if (!m_Pripojene)
				return;
			foreach (Sada s in _data.m_Sady())
				_cmbSada.Items.Add(s);
			// Selecting index 0 raises m_ZmenaSady, which loads that set's rules.
			if (_cmbSada.Items.Count > 0)
				_cmbSada.SelectedIndex = 0;
		}

		private void m_ZmenaSady()
		{
			Sada s = _cmbSada.SelectedItem as Sada;
			// This guard also stops the re-entry caused by resetting SelectedItem below, because
			// the item then equals _sada.
			if (s == _sada)
				return;
			if (!m_ZahoditZmeny())
			{
				// The user chose to keep unsaved edits, so the combo is put back to the current
				// set.
				_cmbSada.SelectedItem = _sada;
				return;
			}
			_sada = s;
			m_Skus(delegate { m_NacitajPravidla(); m_Obnov(); });
		}

		private void m_NacitajPravidla()
		{
			_lstNaZmazanie.Clear();
			// Without a set or a connection the rule list is empty. Pending deletions from the
			// previous set are always dropped.
			_lstPravidla = _sada != null && m_Pripojene ? _data.m_Pravidla(_sada.p_Id) : new List<Pravidlo>();
		}

		private int m_PocetZmien
		{
			get
			{
				// Counts pending deletions plus rules never saved (empty p_Code). For example,
				// replacing one saved rule counts 2: its deletion and the new rule.
				int n = _lstNaZmazanie.Count;
				foreach (Pravidlo p in _lstPravidla)
					if (String.IsNullOrEmpty(p.p_Code)) n++;
				return n;
			}
		}

		private bool m_ZahoditZmeny()
		{
			// Prompts only when something is pending. True means the pending edits may be
			// discarded.
			return m_PocetZmien == 0
				|| MessageBox.Show(this, Texty.m_T("Neuložené zmeny pravidiel ({0}) sa zahodia. Pokračovať?", m_PocetZmien), "dFeMapper",
					MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		private void m_NovaSada()
		{
			// Needs a connection and permission from Zamok for DruhZamku.Mapovanie.
			if (!m_Pripojene || !Zamok.m_Dovoluje(_data, DruhZamku.Mapovanie, this))
				return;
			string sKod;
			using (FormHodnota f = new FormHodnota(Texty.m_T("kód novej sady")))
			{
				if (f.ShowDialog(this) != DialogResult.OK)
					return;
				sKod = f.p_Hodnota.Trim();
			}
			// Asked only after the code dialog, so cancelling the code does not prompt about
			// changes.
			if (!m_ZahoditZmeny())
				return;

			// By default the key type is "*" with an empty key. If a loaded document has a
			// customer and the user agrees, the set gets key type "C" and that CardCode.
			Sada s = new Sada { p_Kod = sKod, p_Nazov = sKod, p_TypKluca = "*", p_Kluc = "", p_Aktivna = true };
			if (_sCardCode.Length > 0
				&& MessageBox.Show(this, Texty.m_T("Sada len pre odberateľa {0}?", _sCardCode), "dFeMapper", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				s.p_TypKluca = "C";
				s.p_Kluc     = _sCardCode;
			}
			_data.m_UlozSadu(s);
			// The lists are emptied before reloading, so the selection change below finds no
			// pending changes to ask about.
			_lstPravidla.Clear();
			_lstNaZmazanie.Clear();
			m_NacitajSady();
			// Reselects the new set by matching its p_Id among the reloaded items, which triggers
			// loading its rules.
			foreach (Sada x in _cmbSada.Items)
				if (x.p_Id == s.p_Id)
					_cmbSada.SelectedItem = x;
		}

		/// <summary>Premenovanie a zapnutie / vypnutie zvolenej sady.</summary>
		private void m_UpravSadu()
		{
			if (_sada == null || !Zamok.m_Dovoluje(_data, DruhZamku.Mapovanie, this))
				return;
			using (FormHodnota f = new FormHodnota(Texty.m_T("názov sady") + " " + _sada.p_Kod, _sada.p_Nazov, false))
			{
				if (f.ShowDialog(this) != DialogResult.OK)
					return;
				_sada.p_Nazov = f.p_Hodnota.Trim();
			}
			// Yes marks the set active and No inactive. This step has no cancel, and the name
			// change is kept either way.
			_sada.p_Aktivna = MessageBox.Show(this, Texty.m_T("Sada {0} je zapnutá?", _sada.p_Kod), "dFeMapper",
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
			_data.m_UpravSadu(_sada);
			int iId = _sada.p_Id;
			// Clearing _sada makes the reselected item differ from it, so m_ZmenaSady reloads the
			// set and its rules.
			_sada = null;
			m_NacitajSady();
			foreach (Sada x in _cmbSada.Items)
				if (x.p_Id == iId)
					_cmbSada.SelectedItem = x;
		}

		/// <summary>Zmazané a nové pravidlá zapíše do sady (každý zápis zvýši verziu sady).</summary>
		private void m_Uloz()
		{
			// With no set or nothing pending this ends with a status message, before any lock
			// check.
			if (_sada == null || m_PocetZmien == 0)
			{
				m_Stav(Texty.m_T("Nie je čo uložiť."));
				return;
			}
			if (!Zamok.m_Dovoluje(_data, DruhZamku.Mapovanie, this))
				return;
			try
			{
				// Deletions run first, over a copy, because each rule leaves the list as soon as
				// its delete succeeds. If one fails, it and the rest stay pending.
				foreach (Pravidlo p in new List<Pravidlo>(_lstNaZmazanie))
				{
					_data.m_Zmaz(p);
					_lstNaZmazanie.Remove(p);
				}
				// Only rules with an empty p_Code are written; rules already saved are left
				// untouched.
				foreach (Pravidlo p in _lstPravidla)
					if (String.IsNullOrEmpty(p.p_Code))
						_data.m_Uloz(p);
			}
			catch (InvalidOperationException ex)
			{
				// Only InvalidOperationException is shown here, and other exceptions reach m_Skus.
				// In both cases the finally block rebuilds the model.
				MessageBox.Show(this, ex.Message, "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
			}
			finally
			{
				m_Obnov();
			}
		}

		private void m_Servis()
		{
			// Works as a toggle: an active master session is ended, otherwise the master unlock is
			// offered.
			if (Zamok.m_JeMaster)
				Zamok.m_ZrusMastra();
			else
				Zamok.m_OdomkniMastrom(this);
			m_Titulok();
		}

		#endregion

		#region Doklad

		private TypDokladu m_Typ
		{
			get { return _cmbTyp.SelectedItem as TypDokladu; }
		}

		private void m_ZmenaTypu()
		{
			// A new type invalidates the chosen document, its values and its XML files.
			_iDocEntry = 0;
			_sCardCode = "";
			_sXmlEds = _sXmlMapper = _sSuborXml = "";
			_dicHodnoty = null;
			_lblDoklad.Text = Texty.m_T("bez dokladu");
			m_Skus(m_Obnov);
		}

		private string m_PopisDokladu()
		{
			// Returns the type name alone, or with the document label once a DocEntry is chosen.
			// Empty when no type is selected.
			return m_Typ == null ? "" : Texty.m_T(m_Typ.p_Nazov) + (_iDocEntry > 0 ? "  " + _lblDoklad.Text : "");
		}

		private void m_VyberDokladu()
		{
			if (!m_Pripojene || m_Typ == null)
				return;
			int iDocEntry;
			using (FormVyberDokladu f = new FormVyberDokladu(_data, m_Typ.p_ObjType, Texty.m_T(m_Typ.p_Nazov)))
			{
				if (f.ShowDialog(this) != DialogResult.OK)
					return;
				iDocEntry = f.p_DocEntry;
			}

			string sObjType = m_Typ.p_ObjType;
			// The header table name is "O" plus the prefix from Data.m_Prefix. CardCode and DocNum
			// are read from that table.
			string sHlavicka = "O" + Data.m_Prefix(sObjType);
			_iDocEntry  = iDocEntry;
			// Values are read once without a customer to learn CardCode, then read again with it
			// when one was found.
			_dicHodnoty = _data.m_HodnotyTabuliek(sObjType, iDocEntry, "");
			_sCardCode  = m_Prva(sHlavicka + ".CardCode");
			if (_sCardCode.Length > 0)
				_dicHodnoty = _data.m_HodnotyTabuliek(sObjType, iDocEntry, _sCardCode);
			_lblDoklad.Text = Texty.m_T("doklad {0}", m_Prva(sHlavicka + ".DocNum")) + "  ·  " + _sCardCode + "  ·  DocEntry " + iDocEntry;

			string sVystup;
			// Returns the EDS XML path, and through sVystup the mapper output path. Both are
			// resolved locally and read as UTF-8, and each stays empty when not found.
			string sCesta = _data.m_CestyKXml(sObjType, iDocEntry, out sVystup);
			_sSuborXml  = m_Lokalne(sCesta, false);
			_sXmlEds    = _sSuborXml.Length > 0 ? File.ReadAllText(_sSuborXml, Encoding.UTF8) : "";
			string sMapper = m_Lokalne(sVystup, true);
			_sXmlMapper = sMapper.Length > 0 ? File.ReadAllText(sMapper, Encoding.UTF8) : "";
			m_Obnov();
			// Replaces the status line set by m_Obnov with the not-found note plus the model
			// summary.
			if (_sXmlEds.Length == 0)
				m_Stav(Texty.m_T("XML dokladu z EDS sa nenašlo") + (sCesta.Length > 0 ? ": " + sCesta : "") + "   ·   " + _model.p_Popis);
		}

		private string m_Prva(string a_sKluc)
		{
			List<string> l;
			// Gives the first value for a key, or "" when there is no document, no such key or no
			// values.
			return _dicHodnoty != null && _dicHodnoty.TryGetValue(a_sKluc, out l) && l.Count > 0 ? l[0] : "";
		}

		/// <summary>
		/// Cesta k XML uložená v SAP-e platí pre aplikačný server; ak z tejto stanice nevidno,
		/// súbor sa hľadá v miestnom adresári PEPPOL (výstupný v jeho _OUTPUT), na ktorý sa okno opýta.
		/// </summary>
		private string m_Lokalne(string a_sCesta, bool a_bVystup)
		{
			if (String.IsNullOrEmpty(a_sCesta))
				return "";
			if (File.Exists(a_sCesta))
				return a_sCesta;

			// Takes the file name after the last \ or /, so "\\srv\peppol\a.xml" gives "a.xml".
			// With no separator, LastIndexOfAny gives -1 and the whole string is used.
			string sSubor = a_sCesta.Substring(a_sCesta.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
			string sAdresar = NastaveniaMappera.p_PeppolAdresar;
			string s = m_VAdresari(sAdresar, sSubor, a_bVystup);
			// Output files are looked up only in the stored folder and never prompt. Missing input
			// files prompt for a folder.
			if (s.Length > 0 || a_bVystup)
				return s;

			// Folder part of the stored path, e.g. "\\srv\peppol", or empty when there is no
			// separator. Used only to prefill the dialog when no folder is stored.
			string sServer = a_sCesta.Substring(0, Math.Max(0, a_sCesta.LastIndexOfAny(new char[] { '\\', '/' })));
			using (FormAdresar f = new FormAdresar(Texty.m_T("Nenašlo sa") + ": " + a_sCesta, sAdresar.Length > 0 ? sAdresar : NastaveniaMappera.m_OdhadUnc(sServer)))
			{
				if (f.ShowDialog(this) != DialogResult.OK)
					return "";
				// The chosen folder is stored for next time, even if the file is not found there.
				NastaveniaMappera.p_PeppolAdresar = f.p_Adresar;
				return m_VAdresari(f.p_Adresar, sSubor, false);
			}
		}

		private static string m_VAdresari(string a_sAdresar, string a_sSubor, bool a_bVystup)
		{
			if (String.IsNullOrEmpty(a_sAdresar))
				return "";
			// Output files sit in the folder that PeppolPaths.m_VystupnyAdresar derives from the
			// base folder.
			string s = Path.Combine(a_bVystup ? Lib.Flow.PeppolPaths.m_VystupnyAdresar(a_sAdresar) : a_sAdresar, a_sSubor);
			return File.Exists(s) ? s : "";
		}

		#endregion

		#region Model a stromy

		private bool m_Dobropis
		{
			// ObjType 14 or 19 selects CreditNote as the default root when no EDS XML is loaded.
			get { return m_Typ != null && (m_Typ.p_ObjType == "14" || m_Typ.p_ObjType == "19"); }
		}

		/// <summary>Postaví model z katalógu, schémy, dokladu a pravidiel a prekreslí oba stromy.</summary>
		private void m_Obnov()
		{
			XmlDocument doc = null;
			if (_sXmlEds.Length > 0)
			{
				doc = new XmlDocument();
				// With no resolver, loading does not fetch external DTDs or entities.
				doc.XmlResolver = null;
				doc.LoadXml(_sXmlEds);
			}
			// When EDS XML is present the root name comes from it, so the tree matches the actual
			// document kind.
			string sKoren = doc != null && doc.DocumentElement != null ? doc.DocumentElement.LocalName : (m_Dobropis ? "CreditNote" : "Invoice");
			string sObjType = m_Typ == null ? null : m_Typ.p_ObjType;

			// Values from several lines are joined with " | " for display, e.g. three lines give
			// "1 | 2 | 3". Keys ignore case.
			Dictionary<string, string> hodnoty = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			if (_dicHodnoty != null)
				foreach (KeyValuePair<string, List<string>> kv in _dicHodnoty)
					hodnoty[kv.Key] = String.Join(" | ", kv.Value.ToArray());

			// The catalogue is passed only when connected and a type is chosen.
			_model.m_Postav(sKoren, _lstSekcie, _lstPravidla, sObjType,
				m_Pripojene && sObjType != null ? _data.m_Katalog(sObjType) : null,
				hodnoty, doc, sKoren == "CreditNote");

			// The trees must be rebuilt before m_Spoje, which looks nodes up in them.
			m_StromSap();
			m_StromXml(sKoren);
			m_Spoje();
			m_Stav(_model.p_Popis + (m_PocetZmien > 0 ? "   ·   " + Texty.m_T("neuložené zmeny: {0}", m_PocetZmien) : ""));
		}

		private void m_StromSap()
		{
			_stromSap.p_Korene.Clear();
			// Creates one group per table, in order of first appearance; only the first table
			// starts expanded.
			Dictionary<string, Uzol> dicTab = new Dictionary<string, Uzol>(StringComparer.OrdinalIgnoreCase);
			foreach (RiadokSap r in _model.p_Sap)
			{
				Uzol tab;
				if (!dicTab.TryGetValue(r.p_Tabulka, out tab))
				{
					tab = new Uzol(r.p_Tabulka, DruhUzla.Skupina) { p_Doplneny = true, p_Rozbalene = dicTab.Count == 0 };
					dicTab[r.p_Tabulka] = tab;
					_stromSap.p_Korene.Add(tab);
				}
				Uzol u = tab.m_Pridaj(new Uzol(r.p_Pole, DruhUzla.SapPole));
				u.p_Popis       = r.p_Typ;
				u.p_Hodnota     = r.p_Hodnota;
				u.p_Kluc        = r.p_Kluc;
				u.p_Namapovany  = r.p_Namapovany;
				u.p_HodnotaPo   = r.p_CieleText;
				u.p_Doplneny    = true;
				// A table shows as mapped if any of its fields is mapped.
				tab.p_Namapovany |= r.p_Namapovany;
			}
			_stromSap.m_Prepocitaj();
		}

		private void m_StromXml(string a_sKoren)
		{
			_stromXml.p_Korene.Clear();
			Uzol koren = new Uzol(a_sKoren, DruhUzla.Skupina) { p_Doplneny = true, p_Kluc = a_sKoren };
			_stromXml.p_Korene.Add(koren);

			// Stack of open ancestors. p_Uroven is the depth below the root, starting at 1.
			List<Uzol> cesta = new List<Uzol> { koren };
			foreach (RiadokXml r in _model.p_Xml)
			{
				Uzol u = new Uzol(r.p_Tag.Trim(), r.p_VDoklade.Length > 0 ? DruhUzla.XmlElement : DruhUzla.XmlChybajuci);
				u.p_Popis      = ((r.p_Bt ?? "") + " " + (r.p_NazovSk ?? "")).Trim();
				u.p_Kluc       = r.p_Cesta;
				u.p_Hodnota    = r.p_Hodnota;
				u.p_ZdrojPola  = String.IsNullOrEmpty(r.p_ZdrojSap) ? r.p_Konstanta : r.p_ZdrojSap;
				u.p_Farby      = r.p_Farby;
				// Required when the model marks it or when PeppolPovinne lists the path.
				u.p_Povinny    = r.p_Povinne.Length > 0 || PeppolPovinne.m_Je(r.p_Cesta);
				u.p_Opakovany  = r.p_Opakovany;
				u.p_Doplneny   = true;
				u.p_Povod      = m_Povod(r);
				// Free nodes and nodes found in the XML outside the catalogue count as unmapped. A
				// rule found by m_OznacPravidlo overrides this.
				u.p_Namapovany = u.p_Povod != PovodPola.Volne && u.p_Povod != PovodPola.VXmlMimoKatalog;
				m_OznacPravidlo(u);

				// Chýbajúca vetva na hranici hĺbky modelu sa dopĺňa zo schémy až pri rozbalení.
				if (r.p_VDoklade.Length == 0 && r.p_Uroven >= _model.p_MaxHlbka)
				{
					// Setting p_Doplneny to false lets m_DoplnZoSchemy run when the node is
					// expanded.
					u.p_SchemaTyp = UblSchema.p_Jedina.m_TypPrvku(r.p_Element);
					u.p_Doplneny  = false;
				}

				// Pops until the stack depth equals the level, so the top is the parent. After a
				// level-2 node the stack is root, L1, L2; a following level-1 row pops back to
				// root and attaches there.
				while (cesta.Count > r.p_Uroven)
					cesta.RemoveAt(cesta.Count - 1);
				cesta[cesta.Count - 1].m_Pridaj(u);
				cesta.Add(u);
			}
			// Only the first two levels start expanded.
			_stromXml.m_RozbalDoUrovne(2);
		}

		/// <summary>Pôvod poľa z kódu farieb riadku (ModelMapovania.m_Kod, znaky 0..7).</summary>
		private static PovodPola m_Povod(RiadokXml a_r)
		{
			PovodPola[] povody = { PovodPola.StandardZDb, PovodPola.StandardPodmienene, PovodPola.StandardKonstanta, PovodPola.VXmlMimoKatalog,
				PovodPola.NasePravidlo, PovodPola.NaseMazanie, PovodPola.NaseNeulozene, PovodPola.Volne };
			// The first '1' in the code picks the origin by position, e.g. "00001000" gives
			// NasePravidlo. No '1', or a null code, gives Neznamy.
			for (int i = 0; i < povody.Length; i++)
				if (a_r.p_Farby != null && i < a_r.p_Farby.Length && a_r.p_Farby[i] == '1')
					return povody[i];
			return PovodPola.Neznamy;
		}

		private Pravidlo m_PravidloPre(string a_sCiel)
		{
			Pravidlo najdene = null;
			// Scans every rule, so when several active rules share a target, the last one in the
			// list wins.
			foreach (Pravidlo p in _lstPravidla)
				if (p.p_Aktivne && String.Equals(p.p_Ciel, a_sCiel, StringComparison.Ordinal))
					najdene = p;
			return najdene;
		}

		private void m_OznacPravidlo(Uzol a_u)
		{
			Pravidlo p = m_PravidloPre(a_u.p_Kluc);
			if (p == null)
				return;
			// A DEL rule shows no after-value and marks the node deleted. Any other action sets
			// the origin to unsaved or saved depending on whether p_Code is set.
			bool bMaza = String.Equals(p.p_Akcia, "DEL", StringComparison.OrdinalIgnoreCase);
			// Builds a label such as "#3 SET" from the order and the action.
			a_u.p_Pravidlo     = "#" + p.p_Poradie + " " + p.p_Akcia;
			a_u.p_PravidloText = p.m_Popis();
			a_u.p_HodnotaPo    = bMaza ? "" : p.m_ZdrojText();
			a_u.p_Mazany       = bMaza;
			a_u.p_Namapovany   = true;
			a_u.p_Povod        = bMaza ? PovodPola.NaseMazanie : (String.IsNullOrEmpty(p.p_Code) ? PovodPola.NaseNeulozene : PovodPola.NasePravidlo);
		}

		/// <summary>Deti uzla za hranicou hĺbky modelu, zo schémy UBL.</summary>
		private void m_DoplnZoSchemy(Uzol a_u)
		{
			// Set first so the node is filled only once.
			a_u.p_Doplneny = true;
			foreach (UblPrvok pr in UblSchema.p_Jedina.m_DetiTypu(a_u.p_SchemaTyp))
			{
				Uzol d = a_u.m_Pridaj(new Uzol(pr.p_Meno, DruhUzla.XmlChybajuci));
				d.p_Kluc       = a_u.p_Kluc + "/" + pr.p_Meno;
				d.p_Popis      = pr.p_Kardinalita;
				d.p_Povinny    = pr.p_Povinny || PeppolPovinne.m_Je(d.p_Kluc);
				d.p_Opakovany  = pr.p_Opakovany;
				d.p_SchemaTyp  = pr.p_Typ;
				// Only complex children stay lazy; simple ones count as already filled.
				d.p_Doplneny   = !pr.p_Zlozeny;
				d.p_Rozbalene  = false;
				d.p_Povod      = PovodPola.Volne;
				// Children start as free, with a colour code built the same way as the model's.
				d.p_Farby      = ModelMapovania.m_Kod(PovodPola.Volne, pr.p_Povinny, false);
				// Existing rules still show on nodes that appear only after expansion.
				m_OznacPravidlo(d);
			}
		}

		private void m_Spoje()
		{
			_spoje.p_Spoje.Clear();
			_spoje.p_Zvyrazneny = null;
			// XML keys are case-sensitive and the first node per key wins. SAP keys ignore case.
			Dictionary<string, Uzol> dicXml = new Dictionary<string, Uzol>(StringComparer.Ordinal);
			foreach (Uzol x in _stromXml.m_VsetkyUzly())
				if (x.p_Kluc != null && !dicXml.ContainsKey(x.p_Kluc))
					dicXml[x.p_Kluc] = x;

			Dictionary<string, Uzol> dicSap = new Dictionary<string, Uzol>(StringComparer.OrdinalIgnoreCase);
			foreach (Uzol s in _stromSap.m_VsetkyUzly())
				if (s.p_Druh == DruhUzla.SapPole)
					dicSap[s.p_Kluc] = s;

			// čiary od polí SAP ku všetkým ich cieľom
			HashSet<Uzol> lstSoZdrojom = new HashSet<Uzol>();
			foreach (RiadokSap r in _model.p_Sap)
				foreach (string sCiel in r.p_Ciele)
				{
					Uzol x;
					if (!dicXml.TryGetValue(sCiel, out x))
						continue;
					// Targets missing from the tree are skipped. Each node that gets a line is
					// remembered so it gets no extra marker below.
					_spoje.p_Spoje.Add(m_Spoj(dicSap[r.p_Kluc], x));
					lstSoZdrojom.Add(x);
				}

			// pravidlá a konštanty bez poľa SAP len so značkou pri elemente
			foreach (Uzol x in dicXml.Values)
			{
				// Skips nodes already linked and group nodes.
				if (lstSoZdrojom.Contains(x) || x.p_Druh == DruhUzla.Skupina)
					continue;
				if (x.p_Pravidlo != null || x.p_Povod == PovodPola.StandardKonstanta || x.p_Povod == PovodPola.StandardPodmienene)
				{
					Spoj sp = m_Spoj(null, x);
					// The marker label is DEL for a deleting rule, the rule's source text for
					// other rules, and the field source for catalogue constants.
					sp.p_Popis = x.p_Pravidlo != null ? (x.p_Mazany ? "DEL" : x.p_HodnotaPo) : x.p_ZdrojPola;
					_spoje.p_Spoje.Add(sp);
				}
			}
			_spoje.p_Nacitane = true;
			_spoje.Invalidate();
		}

		private static Spoj m_Spoj(Uzol a_zdroj, Uzol a_ciel)
		{
			Spoj sp = new Spoj();
			sp.p_Zdroj       = a_zdroj;
			sp.p_Ciel        = a_ciel;
			sp.p_Farba       = Theme.m_FarbaPovodu(a_ciel.p_Povod);
			// Standard covers the three catalogue origins; dashed marks a rule that is not yet
			// saved.
			sp.p_Standard    = a_ciel.p_Povod == PovodPola.StandardZDb || a_ciel.p_Povod == PovodPola.StandardKonstanta || a_ciel.p_Povod == PovodPola.StandardPodmienene;
			sp.p_Prerusovana = a_ciel.p_Povod == PovodPola.NaseNeulozene;
			return sp;
		}

		/// <summary>Výber v jednom strome zvýrazní spoj a ukáže jeho druhý koniec.</summary>
		private void m_Zvyrazni(Uzol a_u, bool a_bZoSap)
		{
			// Only the first line ending at the node is highlighted. A marker without a source
			// selects nothing in the other tree.
			foreach (Spoj sp in _spoje.p_Spoje)
				if ((a_bZoSap ? sp.p_Zdroj : sp.p_Ciel) == a_u)
				{
					_spoje.p_Zvyrazneny = sp;
					Uzol druhy = a_bZoSap ? sp.p_Ciel : sp.p_Zdroj;
					if (druhy != null)
						(a_bZoSap ? _stromXml : _stromSap).m_Vyber(druhy, true);
					break;
				}
			_spoje.Invalidate();
		}

		#endregion

		#region Pravidlá

		private Uzol m_VybranyElement()
		{
			Uzol u = _stromXml.p_Vybrany;
			// Only element nodes, present or missing, accept the value, delete and cancel actions.
			if (u == null || (u.p_Druh != DruhUzla.XmlElement && u.p_Druh != DruhUzla.XmlChybajuci))
			{
				m_Stav(Texty.m_T("Vyber element vpravo."));
				return null;
			}
			return u;
		}

		/// <summary>
		/// Nové pravidlo pre element: potrebuje sadu, zámok mapovania a pri hodnote, ktorú vygeneroval
		/// EDS, aj zámok prepísania. Bez povolenia vráti null.
		/// </summary>
		private Pravidlo m_NovePravidlo(Uzol a_ciel, string a_sAkcia)
		{
			if (_sada == null)
			{
				m_Stav(Texty.m_T("Najprv vyber alebo založ sadu pravidiel."));
				return null;
			}
			if (!Zamok.m_Dovoluje(_data, DruhZamku.Mapovanie, this))
				return null;
			// A rule overwrites EDS output when it deletes, or sets a value on, a present element
			// that already has one. That needs the second lock too.
			bool bEds = a_ciel.p_Druh == DruhUzla.XmlElement && (a_sAkcia == "DEL" || !String.IsNullOrEmpty(a_ciel.p_Hodnota));
			if (bEds && !Zamok.m_Dovoluje(_data, DruhZamku.PrepisEds, this))
				return null;

			bool bViac = false;
			// If the node or any ancestor is repeated, the rule applies to every occurrence ("*");
			// otherwise only to the first ("1").
			for (Uzol u = a_ciel; u != null; u = u.p_Rodic)
				bViac |= u.p_Opakovany;
			// The new order is one more than the highest in the list, or 1 when the list is empty.
			int iPoradie = 0;
			foreach (Pravidlo x in _lstPravidla)
				iPoradie = Math.Max(iPoradie, x.p_Poradie);

			Pravidlo p = new Pravidlo();
			p.p_Sada    = _sada.p_Id;
			p.p_Poradie = iPoradie + 1;
			p.p_Akcia   = a_sAkcia;
			p.p_Ciel    = a_ciel.p_Kluc;
			p.p_Vyskyt  = bViac ? "*" : "1";
			p.p_Prepis  = bEds;
			p.p_Aktivne = true;
			return p;
		}

		/// <summary>Pravidlo nahradí doterajšie pre ten istý element (uložené sa pri uložení zmaže).</summary>
		private void m_Pridaj(Pravidlo a_p)
		{
			// Removing first keeps one rule per target; a saved predecessor goes to the delete
			// list.
			m_Odober(a_p.p_Ciel);
			_lstPravidla.Add(a_p);
			m_Obnov();
		}

		private bool m_Odober(string a_sCiel)
		{
			bool bNieco = false;
			// Iterates over a copy because the loop removes items from the list.
			foreach (Pravidlo p in new List<Pravidlo>(_lstPravidla))
				if (String.Equals(p.p_Ciel, a_sCiel, StringComparison.Ordinal))
				{
					_lstPravidla.Remove(p);
					if (!String.IsNullOrEmpty(p.p_Code))
						_lstNaZmazanie.Add(p);
					bNieco = true;
				}
			return bNieco;
		}

		/// <summary>Pole SAP pustené na element: hodnota elementu z tohto poľa.</summary>
		private void m_Namapuj(Uzol a_zdroj, Uzol a_ciel)
		{
			// Only SAP field nodes with a parent table can be dropped; the parent's text is the
			// table name.
			if (a_zdroj.p_Druh != DruhUzla.SapPole || a_zdroj.p_Rodic == null)
				return;
			Pravidlo p = m_NovePravidlo(a_ciel, "SET");
			if (p == null)
				return;
			p.p_Zdroj   = "F";
			// Source "F" reads a field. The table name is converted by Data.m_GenerickaTabulka for
			// the document type.
			p.p_Tabulka = Data.m_GenerickaTabulka(a_zdroj.p_Rodic.p_Text, m_Typ.p_ObjType);
			p.p_Pole    = a_zdroj.p_Text;
			m_Pridaj(p);
		}

		/// <summary>Pevná hodnota alebo SQL (pod riadkom dokladu riadkové SQL).</summary>
		private void m_Hodnota(bool a_bSql)
		{
			Uzol u = m_VybranyElement();
			if (u == null)
				return;
			Pravidlo stare = m_PravidloPre(u.p_Kluc);
			string sHodnota;
			// The dialog is prefilled with the current rule's value, if there is one.
			using (FormHodnota f = new FormHodnota(u.p_Text, stare == null ? null : stare.p_Hodnota, a_bSql))
			{
				if (f.ShowDialog(this) != DialogResult.OK)
					return;
				sHodnota = f.p_Hodnota;
			}
			// Lock checks run after the dialog, so a denied lock discards the typed value.
			Pravidlo p = m_NovePravidlo(u, "SET");
			if (p == null)
				return;
			// Riadkové SQL sa páruje podľa cbc:ID riadku dokladu (cac:InvoiceLine / cac:CreditNoteLine);
			// inde, aj na opakovanom elemente hlavičky, je to výsledok SQL.
			p.p_Zdroj   = a_bSql ? (p.p_Ciel.Contains("/cac:" + p.p_Ciel.Split('/')[0] + "Line/") ? "R" : "S") : "C";
			p.p_Hodnota = sHodnota;
			m_Pridaj(p);
		}

		private void m_ZmazElement()
		{
			Uzol u = m_VybranyElement();
			if (u == null)
				return;
			Pravidlo p = m_NovePravidlo(u, "DEL");
			if (p != null)
				m_Pridaj(p);
		}

		private void m_ZrusPravidlo()
		{
			Uzol u = m_VybranyElement();
			// Does nothing when the element has no active rule.
			if (u == null || m_PravidloPre(u.p_Kluc) == null)
				return;
			if (!Zamok.m_Dovoluje(_data, DruhZamku.Mapovanie, this))
				return;
			// Removes every rule for the target, active or not; saved ones are deleted on the next
			// save.
			m_Odober(u.p_Kluc);
			m_Obnov();
		}

		#endregion

		#region Náhľady, reťaz, prílohy

		private Dictionary<string, string> m_Popisy()
		{
			Dictionary<string, string> dic = new Dictionary<string, string>(StringComparer.Ordinal);
			// Keeps the first description per path, for FormXmlView.
			foreach (RiadokXml r in _model.p_Xml)
				if (!String.IsNullOrEmpty(r.p_NazovSk) && !dic.ContainsKey(r.p_Cesta))
					dic[r.p_Cesta] = (r.p_Bt + " " + r.p_NazovSk).Trim();
			return dic;
		}

		private void m_XmlView()
		{
			// Without a document, the view shows a skeleton built from the current tree.
			bool bKostra = _sXmlEds.Length == 0;
			using (FormXmlView f = new FormXmlView(bKostra ? m_Kostra() : _sXmlEds, _sXmlMapper, m_Popisy(), m_PopisDokladu(), bKostra))
				f.ShowDialog(this);
		}

		/// <summary>XML zo schémy bez dokladu — všetky elementy modelu, prázdne.</summary>
		private string m_Kostra()
		{
			const string c_sCac = "urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
			const string c_sCbc = "urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
			const string c_sExt = "urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";
			Uzol koren = _stromXml.p_Korene.Count > 0 ? _stromXml.p_Korene[0] : null;
			if (koren == null)
				return "";
			XmlDocument doc = new XmlDocument();
			// The root namespace is built from the root name, so Invoice gives the UBL Invoice-2
			// namespace.
			XmlElement el = doc.CreateElement(koren.p_Text, "urn:oasis:names:specification:ubl:schema:xsd:" + koren.p_Text + "-2");
			el.SetAttribute("xmlns:cac", c_sCac);
			el.SetAttribute("xmlns:cbc", c_sCbc);
			el.SetAttribute("xmlns:ext", c_sExt);
			doc.AppendChild(el);
			m_Kostra(doc, el, koren);
			return doc.OuterXml;
		}

		private static void m_Kostra(XmlDocument a_doc, XmlElement a_el, Uzol a_u)
		{
			foreach (Uzol d in a_u.p_Deti)
			{
				// Node text may carry extra words after a space; only the first word is the
				// element name.
				string sMeno = d.p_Text.Split(' ')[0];
				string sPrefix = sMeno.IndexOf(':') > 0 ? sMeno.Substring(0, sMeno.IndexOf(':')) : "";
				// The prefix's namespace is read from the root's xmlns attributes. An unknown or
				// missing prefix gives the empty namespace.
				XmlElement el = a_doc.CreateElement(sMeno, a_doc.DocumentElement.GetAttribute("xmlns:" + sPrefix));
				a_el.AppendChild(el);
				m_Kostra(a_doc, el, d);
			}
		}

		/// <summary>XML po pravidlách sady (ako ich uplatní služba) a náhľad dokladu z neho.</summary>
		private void m_Nahlad()
		{
			// With EDS XML present, the mapper result is recomputed from the database rules.
			// Otherwise the stored mapper output is shown.
			if (_sXmlEds.Length > 0)
				_sXmlMapper = m_XmlPoPravidlach();
			string sXml = _sXmlMapper.Length > 0 ? _sXmlMapper : _sXmlEds;
			using (FormNahlad f = new FormNahlad(sXml, _sXmlMapper.Length > 0 ? "XML MAPPER — " + m_PopisDokladu() : _sSuborXml))
				f.ShowDialog(this);
		}

		/// <summary>
		/// Uložené sady, ktoré na doklad padnú, uplatní na XML z EDS rovnaký kód ako služba
		/// (FextsppRepository + OverrideApplier).
		/// </summary>
		private string m_XmlPoPravidlach()
		{
			System.Data.IDbConnection con = _data.p_Spojenie;
			SqlSourceProvider sql = new SqlSourceProvider(_data.p_Platforma);
			sql.m_NastavSchemy(con, _data.p_FiremnaDb, _data.p_CommonDb);
			Lib.Xml.DocumentContext doklad = new Lib.Xml.DocumentContext();
			doklad.p_ObjType  = m_Typ.p_ObjType;
			doklad.p_DocEntry = _iDocEntry;
			FextsppRepository repo = new FextsppRepository(con, sql, _data.p_FiremnaDb);
			repo.m_FillKeys(doklad);
			// Rule sets are loaded from the database for this document's keys; unsaved edits in
			// _lstPravidla are not applied.
			IList<Lib.Xml.OverrideRuleSet> sady = repo.m_Load(doklad);
			Lib.Xml.OverrideApplier applier = new Lib.Xml.OverrideApplier(new Lib.Xml.SqlValueResolver(con, sql, doklad, _data.p_FiremnaDb), new Lib.Xml.UblSequence());
			// A null result becomes empty, and m_Nahlad then falls back to the EDS XML.
			return applier.m_Apply(_sXmlEds, sady).p_Xml ?? "";
		}

		private void m_Retaz()
		{
			if (_iDocEntry <= 0)
			{
				m_Stav(Texty.m_T("Najprv vyber doklad."));
				return;
			}
			List<EfmTabulka> lst = _data.m_Retaz(m_Typ.p_ObjType, _iDocEntry);
			// An empty chain with a recorded error shows the error; the window opens either way.
			if (lst.Count == 0 && !String.IsNullOrEmpty(_data.p_PoslednaChybaRetaze))
				m_Stav(Texty.m_T("Reťaz dokladu") + ": " + _data.p_PoslednaChybaRetaze);
			m_UkazTabulky(Texty.m_T("Reťaz dokladu"), lst);
		}

		private void m_Prilohy()
		{
			if (_iDocEntry <= 0)
			{
				m_Stav(Texty.m_T("Najprv vyber doklad."));
				return;
			}
			EfmTabulka t = new EfmTabulka(Texty.m_T("Prílohy"));
			t.p_Stlpce.AddRange(new string[] { Texty.m_T("Súbor"), Texty.m_T("Cesta"), Texty.m_T("Riadok") });
			// Each row holds the file, the path and the line.
			foreach (string[] r in _data.m_Prilohy(m_Typ.p_ObjType, _iDocEntry))
				t.p_Riadky.Add(new List<string>(r));
			m_UkazTabulky(Texty.m_T("Prílohy"), new List<EfmTabulka> { t });
		}

		/// <summary>Tabuľky v záložkách; dvojklik na riadok s existujúcou cestou súbor otvorí.</summary>
		private void m_UkazTabulky(string a_sNazov, List<EfmTabulka> a_lst)
		{
			using (OknoMappera f = new OknoMappera())
			{
				f.Text          = a_sNazov + " — " + m_PopisDokladu();
				f.Width         = 1100;
				f.Height        = 600;
				f.StartPosition = FormStartPosition.CenterParent;
				f.BackColor     = Theme.c_Pozadie;
				TabControl tab = new TabControl { Dock = DockStyle.Fill };
				foreach (EfmTabulka t in a_lst)
				{
					DataGridView g = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, BackgroundColor = Theme.c_Pozadie };
					foreach (string s in t.p_Stlpce)
						g.Columns.Add(s, s);
					foreach (List<string> r in t.p_Riadky)
						g.Rows.Add(r.ToArray());
					g.CellDoubleClick += delegate(object o, DataGridViewCellEventArgs e)
					{
						if (e.RowIndex < 0)
							return;
						// Opens the first cell in the row whose text is an existing file. A
						// failure to open is shown, not thrown.
						foreach (DataGridViewCell c in g.Rows[e.RowIndex].Cells)
							if (c.Value != null && File.Exists(c.Value.ToString()))
							{
								try
								{
									System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(c.Value.ToString()) { UseShellExecute = true });
								}
								catch (Exception ex)
								{
									MessageBox.Show(f, ex.Message, a_sNazov, MessageBoxButtons.OK, MessageBoxIcon.Warning);
								}
								return;
							}
					};
					TabPage p = new TabPage(t.p_Meno + " (" + t.p_Riadky.Count + ")");
					p.Controls.Add(g);
					tab.TabPages.Add(p);
				}
				// Adds a placeholder tab when there are no tables.
				if (a_lst.Count == 0)
					tab.TabPages.Add(new TabPage(Texty.m_T("nič sa nenašlo")));
				f.Controls.Add(tab);
				f.ShowDialog(this);
			}
		}

		#endregion

		private void m_Stav(string a_sText)
		{
			_lblStav.Text = a_sText ?? "";
		}

		/// <summary>Chyba akcie sa ukáže a okno ide ďalej.</summary>
		private void m_Skus(Action a_akcia)
		{
			try
			{
				a_akcia();
			}
			catch (Exception ex)
			{
				// Uses the inner exception's message when there is one, and shows it in both the
				// status bar and a dialog.
				Exception e = ex.InnerException ?? ex;
				m_Stav(e.Message);
				MessageBox.Show(this, e.Message, "dFeMapper", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
			// The title is refreshed whether or not the action failed, since an action may change
			// the connection or the lock.
			m_Titulok();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			// Pending rule edits can cancel closing.
			if (!m_ZahoditZmeny())
				e.Cancel = true;
			base.OnFormClosing(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			base.OnFormClosed(e);
			// Locks again and closes the connection, including one provided by a host.
			Zamok.m_Zamkni();
			if (_data != null)
				_data.m_Zavri();
		}
	}
}
