using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
  /// <summary>
  /// Zobrazí XML dokladu ako text len na čítanie, s hierarchiou a popismi polí
  /// (z KONST_UI_002). Dá sa z neho nielen čítať, ale aj skopírovať a uložiť.
  /// </summary>
  public class FormXmlView : OknoMappera
  {
    private readonly string _sEds;
    private readonly string _sMapper;
    private readonly Dictionary<string, string> _dicPopis;
    private readonly TextBox _txt;
    private readonly Label _lblStav;
    private readonly ComboBox _cmbZdroj;
    private readonly CheckBox _chkPopisy;
    private readonly CheckBox _chkPrazdne;
    #region Konštruktor

    /// <summary>
    /// Vytvorí prehliadač XML súborov.
    /// </summary>
    public FormXmlView(string a_sEds, string a_sMapper, Dictionary<string, string> a_dicPopis, string a_sPopisOkna, bool a_bKostra)
    {
      // Null inputs become empty strings, so m_Zobraz only has to test for emptiness and not for
      // null.
      _sEds = a_sEds ?? "";
      _sMapper = a_sMapper ?? "";
      // The fallback uses ordinal comparison. A dictionary passed in by the caller keeps its own
      // comparer, which decides how paths are matched.
      _dicPopis = a_dicPopis ?? new Dictionary<string, string>(StringComparer.Ordinal);

      Text = Texty.m_T("XML dokladu") + " — " + a_sPopisOkna;
      Width = 1300;
      Height = 860;
      MinimumSize = new Size(700, 420);
      StartPosition = FormStartPosition.CenterParent;
      BackColor = Theme.c_Pozadie;
      ForeColor = Theme.c_Text;
      Font = Theme.f_Text;

      Panel pnl = new Panel();
      pnl.Height = 44;
      pnl.Dock = DockStyle.Top;
      pnl.BackColor = Theme.c_Panel;
      Controls.Add(pnl);

      _cmbZdroj = new ComboBox();
      _cmbZdroj.DropDownStyle = ComboBoxStyle.DropDownList;
      _cmbZdroj.FlatStyle = FlatStyle.Flat;
      _cmbZdroj.BackColor = Theme.c_PanelSvetly;
      _cmbZdroj.ForeColor = Theme.c_Text;
      _cmbZdroj.SetBounds(12, 10, 220, 24);
      _cmbZdroj.Items.Add(Texty.m_T(a_bKostra ? "XML zo schémy — bez dokladu" : "XML EDS — čo vygeneroval SAP"));
      _cmbZdroj.Items.Add(Texty.m_T("XML MAPPER — po našich pravidlách"));
      _cmbZdroj.SelectedIndex = 0;
      _cmbZdroj.SelectedIndexChanged += delegate { m_Zobraz(); };
      pnl.Controls.Add(_cmbZdroj);

      _chkPopisy = m_Zaskrtavatko("popisy pri značkách", 248, true);
      _chkPopisy.CheckedChanged += delegate { m_Zobraz(); };
      pnl.Controls.Add(_chkPopisy);

      // For a schema skeleton without an invoice, empty tags are shown by default, because
      // otherwise almost nothing would be shown.
      _chkPrazdne = m_Zaskrtavatko("aj prázdne značky", 410, a_bKostra);
      _chkPrazdne.CheckedChanged += delegate { m_Zobraz(); };
      pnl.Controls.Add(_chkPrazdne);

      Button btnUloz = Theme.m_Tlacidlo("Uložiť…", 96);
      btnUloz.SetBounds(560, 8, 96, 28);
      btnUloz.Click += delegate { m_Uloz(); };
      pnl.Controls.Add(btnUloz);

      Button btnKop = Theme.m_Tlacidlo("Kopírovať všetko", 140);
      btnKop.SetBounds(664, 8, 140, 28);
      btnKop.Click += delegate { m_Kopiruj(); };
      pnl.Controls.Add(btnKop);

      _lblStav = new Label();
      _lblStav.Dock = DockStyle.Bottom;
      _lblStav.Height = 24;
      _lblStav.BackColor = Theme.c_Panel;
      _lblStav.ForeColor = Theme.c_TextSlaby;
      _lblStav.TextAlign = ContentAlignment.MiddleLeft;
      _lblStav.Padding = new Padding(12, 0, 0, 0);
      Controls.Add(_lblStav);

      _txt = new TextBox();
      _txt.Multiline = true;
      _txt.ReadOnly = true;
      _txt.WordWrap = false;
      _txt.ScrollBars = ScrollBars.Both;
      _txt.Dock = DockStyle.Fill;
      _txt.BackColor = Theme.c_Pozadie;
      _txt.ForeColor = Theme.c_Text;
      _txt.Font = new Font("Consolas", 9.0f);
      _txt.BorderStyle = BorderStyle.None;
      // The text box is added last and brought to the front, so its Fill docking takes only the
      // space left between the top panel and the status bar.
      Controls.Add(_txt);
      _txt.BringToFront();

      // This renders once at construction. Every later render comes from the change handlers on
      // the source list and the two check boxes.
      m_Zobraz();
    }
    #endregion
    #region Zaskrtávadlo

    /// <summary>
    /// Zaskrtávadlo na paneli (štýl okna).
    /// </summary>
    private static CheckBox m_Zaskrtavatko(string a_sText, int a_x, bool a_bZapnute)
    {
      CheckBox chk = new CheckBox { Text = Texty.m_T(a_sText), ForeColor = Theme.c_Text };
      chk.SetBounds(a_x, 12, 150, 20);
      chk.FlatStyle = FlatStyle.Flat;
      chk.Checked = a_bZapnute;
      return chk;
    }
    #endregion
    #region Logika

    /// <summary>
    /// Vypíše XML ako odsádzanú textovú sústavu pre prehliadač.
    /// </summary>
    private void m_Zobraz()
    {
      // Index 1 selects the rule-mapped text and every other index selects the system-generated
      // text, so the list order built in the constructor must keep the mapper entry second.
      string s = (_cmbZdroj.SelectedIndex == 1) ? _sMapper : _sEds;
      if (string.IsNullOrEmpty(s))
      {
        _txt.Text = Texty.m_T(_cmbZdroj.SelectedIndex == 1
            ? "Upravené XML zatiaľ nie je — stlač „Náhľad“ v hlavnom okne."
            : "Doklad nie je načítaný, alebo k nemu XML neexistuje.");
        _lblStav.Text = "";
        return;
      }

      try
      {
        XmlDocument doc = new XmlDocument();
        // Whitespace-only text nodes are discarded, so the indentation comes only from m_Pis and
        // not from the source layout.
        doc.PreserveWhitespace = false;
        doc.LoadXml(s);

        StringBuilder sb = new StringBuilder();
        int n = 0;
        // The root's name starts the path, and each child adds "/name". Catalogue keys in
        // _dicPopis must match this form with ordinal case, for example
        // "Invoice/cac:AccountingSupplierParty". Repeated siblings share one path, so they get the
        // same description.
        m_Pis(sb, doc.DocumentElement, 0, doc.DocumentElement.Name, ref n);
        _txt.Text = sb.ToString();
        // This moves the caret to the start, so a freshly rendered text is shown from the top
        // rather than scrolled to the end.
        _txt.Select(0, 0);
        _lblStav.Text = Texty.m_T("Značiek") + ": " + n + "   ·   " + Texty.m_T("riadkov") + ": " + _txt.Lines.Length
            + "   ·   " + Texty.m_T("znakov") + ": " + _txt.TextLength + "   ·   " + Texty.m_T("označ myšou a Ctrl+C");
      }
      catch (Exception e)
      {
        // On a parse error the raw input is shown under the message, so invalid XML can still be
        // read, copied and saved.
        _txt.Text = Texty.m_T("XML sa nepodarilo prečítať:") + Environment.NewLine + e.Message + Environment.NewLine + Environment.NewLine + s;
        _lblStav.Text = Texty.m_T("Neplatné XML — vypísané tak, ako je.");
      }
    }

    /// <summary>
    /// Zapíše jeden XML uzol ako text s odsadením a popismi polí z katalógu.
    /// </summary>
    /// <param name="a_sb">StringBuilder na výstup.</param>
    /// <param name="a_el">XML prvok k zápisu.</param>
    /// <param name="a_iUroven">Úroveň odsadenia.</param>
    /// <param name="a_sCesta">Úplná cesta prvku v dokumente.</param>
    /// <param name="a_iZnaciek">Počítadlo zapísaných prvkov (podľa odkazu).</param>
    private void m_Pis(StringBuilder a_sb, XmlElement a_el, int a_iUroven, string a_sCesta, ref int a_iZnaciek)
    {
      if (a_el == null) return;
      // The counter is raised before the empty-leaf check below, so the status line also counts
      // tags that were skipped and not written.
      a_iZnaciek = a_iZnaciek + 1;

      // Each level indents by two spaces, so level 3 is indented by 6 spaces.
      string s = new string(' ', a_iUroven * 2);

      /* Je to list (nemá vnorené prvky)? Zobrazí ho na jeden riadok vrátane textu. */
      XmlElement dec = null;
      // Only child elements decide whether a node is a leaf. Text, comments and CDATA do not
      // count, so a node with mixed content is written as a parent and its own text is not shown.
      foreach (XmlNode child in a_el.ChildNodes)
      {
        dec = child as XmlElement;
        if (dec != null) break;
      }
      bool bList = dec == null;
      string sText = bList ? a_el.InnerText : "";

      // Only leaves are dropped when empty. A parent whose leaf children are all hidden is still
      // written as an empty open and close pair, and it is still counted in the tag total.
      if (bList && !_chkPrazdne.Checked && sText.Trim().Length == 0) return;

      string sPopis;
      if (_chkPopisy.Checked && _dicPopis.TryGetValue(a_sCesta, out sPopis) && sPopis.Length > 0)
        a_sb.Append(s).Append("<!-- ").Append(sPopis).AppendLine(" -->");

      a_sb.Append(s).Append('<').Append(a_el.Name);

      /* Atribúty; deklarácie menných priestorov len pri koreni. */
      foreach (XmlAttribute at in a_el.Attributes)
      {
        // Namespace declarations are written only on the root. Deeper nodes drop every attribute
        // whose name starts with "xmlns", including prefixed ones such as xmlns:cbc, so the shown
        // text is not the exact source.
        if (at.Name.StartsWith("xmlns", StringComparison.Ordinal) && a_iUroven > 0) continue;
        // Attribute values are appended without escaping. A value holding a quote or an ampersand
        // is therefore shown as is and can make the saved text invalid XML.
        a_sb.Append(' ').Append(at.Name).Append("=\"").Append(at.Value).Append('"');
      }

      if (bList)
      {
        /* Dlhé bloky base64 skracujeme, zvyšok sa musí ukázať celý. */
        if (sText.Length > 300 && m_VyzeraAkoBase64(sText))
          sText = Texty.m_T("(base64, {0} kB — vynechané)", sText.Length / 1024);
        a_sb.Append('>').Append(sText).Append("</").Append(a_el.Name).AppendLine(">");
        return;
      }

      a_sb.AppendLine(">");
      foreach (XmlNode child in a_el.ChildNodes)
      {
        XmlElement el = child as XmlElement;
        if (el == null) continue;
        m_Pis(a_sb, el, a_iUroven + 1, a_sCesta + "/" + el.Name, ref a_iZnaciek);
      }

      a_sb.Append(s).Append("</").Append(a_el.Name).AppendLine(">");
    }

    /// <summary>
    /// True, ak prvých najviac 200 znakov obsahuje len znaky base64.
    /// </summary>
    private static bool m_VyzeraAkoBase64(string s)
    {
      int n = Math.Min(200, s.Length);
      for (int i = 0; i < n; i++)
      {
        char c = s[i];
        if (!((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9')
            || c == '+' || c == '/' || c == '=')) return false;
      }
      return true;
    }

    /// <summary>
    /// Skopíruje celý zobrazený XML do schránky.
    /// </summary>
    private void m_Kopiruj()
    {
      try
      {
        // This copies the displayed text, not the source XML, so shortened base64 blocks and
        // description comments are copied as shown. Clipboard access can fail while another
        // process holds the clipboard, which is why it is caught here.
        Clipboard.SetText(_txt.Text);
        _lblStav.Text = Texty.m_T("Skopírované — {0} znakov.", _txt.TextLength);
      }
      catch (Exception e)
      {
        _lblStav.Text = Texty.m_T("Kopírovanie zlyhalo") + ": " + e.Message;
      }
    }

    /// <summary>
    /// Uloží zobrazený text do zvoleného súboru vo UTF-8.
    /// </summary>
    private void m_Uloz()
    {
      using (SaveFileDialog od = new SaveFileDialog())
      {
        od.Filter = "XML (*.xml)|*.xml|Text (*.txt)|*.txt|" + Texty.m_T("Všetko") + " (*.*)|*.*";
        // The default file name follows the selected source, using the same index 1 rule as
        // m_Zobraz.
        od.FileName = (_cmbZdroj.SelectedIndex == 1) ? "xml_mapper.xml" : "xml_eds.xml";
        if (od.ShowDialog(this) != DialogResult.OK) return;
        try
        {
          // The text is saved as UTF-8 without a byte order mark. Like copying, it saves the
          // displayed text, including comments and placeholders for shortened base64.
          File.WriteAllText(od.FileName, _txt.Text, new UTF8Encoding(false));
          _lblStav.Text = Texty.m_T("Uložené") + ": " + od.FileName;
        }
        catch (Exception e)
        {
          _lblStav.Text = Texty.m_T("Uloženie zlyhalo") + ": " + e.Message;
        }
      }
    }
    #endregion

  }

  /// <summary>
  /// Jeden XML prvok a kam dáta padajú (BT kód, tabuľka, pole, pravidlo).
  /// </summary>
  public class PoleKatalogu
  {
    #region Model UI poľa

    /// <summary>
    /// Vlastnosti XML poľa z katalógu (KONST_UI_002).
    /// </summary>
    /// <param name="a_sNazov">Názov pola/značky.</param>
    /// <param name="a_sCesta">Cesta v XML.</param>
    /// <param name="a_sBt">BT kód (napr. BT-31).</param>
    public PoleKatalogu(string a_sNazov, string a_sCesta, string a_sBt)
    {
      p_Nazov = a_sNazov;
      p_Cesta = a_sCesta;
      p_Bt = a_sBt;
    }

    /// <summary>
    /// Názov pola/značky (KONST_UI_002).
    /// </summary>
    public string p_Nazov { get; set; }

    /// <summary>
    /// Cesta v XML (KONST_UI_002).
    /// </summary>
    public string p_Cesta { get; set; }

    /// <summary>
    /// Alternatívna cesta (KONST_UI_002).
    /// </summary>
    public string p_Cesta2 { get; set; }

    /// <summary>
    /// BT kód (napr. BT-31) (KONST_UI_002).
    /// </summary>
    public string p_Bt { get; set; }

    /// <summary>
    /// Tabuľka v MANUAL SQL (KONST_UI_002).
    /// </summary>
    public string p_Tabulka { get; set; }

    /// <summary>
    /// Pole v tabuľke (KONST_UI_002).
    /// </summary>
    public string p_Pole { get; set; }

    /// <summary>
    /// Prevodník (KONST_UI_002).
    /// </summary>
    public string p_Prevod { get; set; }

    /// <summary>
    /// Podmienka vzniku značky (KONST_UI_002).
    /// </summary>
    public string p_Podmienka { get; set; }

    /// <summary>
    /// Nastaví alternatívnu cestu (KONST_UI_002).
    /// </summary>
    /// <param name="a_sCesta2">Alternatívna cesta.</param>
    /// <returns>Aktualizovaný UI model (KONST_UI_002).</returns>
    public PoleKatalogu m_Alt(string a_sCesta2)
    {
      // Each setter returns the same instance, so catalogue entries can be built as one fluent
      // chain after the constructor.
      p_Cesta2 = a_sCesta2;
      return this;
    }

    /// <summary>
    /// Nastaví tabuľku a pole pre MANUAL SQL (KONST_UI_002).
    /// </summary>
    /// <param name="a_sTabulka">Tabuľka.</param>
    /// <param name="a_sPole">Pole.</param>
    /// <returns>Aktualizovaný UI model (KONST_UI_002).</returns>
    public PoleKatalogu m_Zo(string a_sTabulka, string a_sPole)
    {
      p_Tabulka = a_sTabulka;
      p_Pole = a_sPole;
      return this;
    }

    /// <summary>
    /// Nastaví popis prevodníka (KONST_UI_002).
    /// </summary>
    /// <param name="a_sPopis">Popis transformácie.</param>
    /// <returns>Aktualizovaný UI model (KONST_UI_002).</returns>
    public PoleKatalogu m_Prevodom(string a_sPopis)
    {
      p_Prevod = a_sPopis;
      return this;
    }

    /// <summary>
    /// Konštanta/výraz — hodnota nevzniká z dátového zdroja, ale z výrazu mapera. KONST_UI_002.
    /// </summary>
    public string p_Konstanta { get; set; }

    /// <summary>
    /// Nastaví konštantu/výraz mapera pre toto pole.
    /// </summary>
    /// <param name="a_sHodnota">Výraz mapera, z ktorého pole vznikne.</param>
    /// <returns>Aktualizovaný UI model.</returns>
    public PoleKatalogu m_Konstantou(string a_sHodnota)
    {
      p_Konstanta = a_sHodnota;
      return this;
    }

    /// <summary>
    /// True, ak má pole konštantu.
    /// </summary>
    public bool m_MaKonstantu
    {
      // A value made only of whitespace still counts as a constant here, because only null and
      // empty are rejected.
      get { return !string.IsNullOrEmpty(p_Konstanta); }
    }

    /// <summary>
    /// Nastaví stavový popis pre toto pole.
    /// </summary>
    /// <param name="a_sPopis">Text stavu.</param>
    /// <returns>Aktualizovaný UI model.</returns>
    public PoleKatalogu m_Podmienkou(string a_sPopis)
    {
      p_Podmienka = a_sPopis;
      return this;
    }

    /// <summary>
    /// True, ak je pri poli stavový popis.
    /// </summary>
    public bool m_MaPodmienku
    {
      get { return !string.IsNullOrEmpty(p_Podmienka); }
    }

    /// <summary>
    /// True, ak je pole viazané na konkrétnu tabuľku a stĺpec.
    /// </summary>
    public bool m_MaZdroj
    {
      // Both the table and the field must be set. Setting only one of them through m_Zo still
      // counts as having no source.
      get { return !string.IsNullOrEmpty(p_Tabulka) && !string.IsNullOrEmpty(p_Pole); }
    }
    #endregion
  }

  /// <summary>
  /// Jedna sekcia XML s koreňom a zoznamom polí.
  /// </summary>
  public class SekciaKatalogu
  {
    /// <param name="a_sKod">Kód sekcie (BG kód).</param>
    /// <param name="a_sNazov">Názov sekcie.</param>
    /// <param name="a_sKoren">XML koreň sekcie.</param>
    /// <param name="a_bOpak">True ak je sekcia opakovateľná.</param>
    public SekciaKatalogu(string a_sKod, string a_sNazov, string a_sKoren, bool a_bOpak)
    {
      p_Kod = a_sKod;
      p_Nazov = a_sNazov;
      p_Koren = a_sKoren;
      p_Opakovana = a_bOpak;
      // The list is created once, and its setter is private. Callers add fields to this instance
      // and cannot replace it.
      p_Polia = new List<PoleKatalogu>();
    }

    /// <summary>
    /// Kód sekcie (BG#, napr. BG-1) (KONST_UI_002).
    /// </summary>
    public string p_Kod { get; set; }

    /// <summary>
    /// Názov sekcie (KONST_UI_002).
    /// </summary>
    public string p_Nazov { get; set; }

    /// <summary>
    /// Stavový popis sekcie (KONST_UI_002).
    /// </summary>
    public string p_Podmienka { get; set; }

    /// <summary>
    /// XML koreň sekcie (KONST_UI_002).
    /// </summary>
    public string p_Koren { get; set; }

    /// <summary>
    /// Príznak opakovateľnosti (KONST_UI_002).
    /// </summary>
    public bool p_Opakovana { get; set; }

    /// <summary>
    /// Polia sekcie (KONST_UI_002).
    /// </summary>
    public List<PoleKatalogu> p_Polia { get; private set; }

    /// <summary>
    /// Textová reprezentácia sekcie (KONST_UI_002).
    /// </summary>
    public override string ToString()
    {
      // The name is passed through Texty.m_T, but the code is not, so only the name is translated
      // in lists.
      return p_Kod + "  " + Texty.m_T(p_Nazov);
    }
  }
}
