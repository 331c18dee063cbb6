/*
 * Holds the application's shared look: an embedded icon loaded lazily and cached, fixed colours
 * and fonts, and helpers that draw rounded shapes and arrows and build styled buttons and text
 * boxes. Two enums get mappings here. Field origin (PovodPola) and colour group (SkupinaFarby)
 * each map to a colour, and SkupinaFarby also maps to a short label, while both map to a long
 * label. Every label is a Slovak source string passed through Texty.m_T, so the translation lookup
 * is keyed by that Slovak text. Everything is static and holds no per-window state, except the
 * icon cache.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
  /// <summary>
  /// Vizuálna identita migračnej aplikácie: ikona, farby, písma a pomocné kreslenie ovládačov.
  /// </summary>
  /// <remarks>
  /// Ikonu máme ako vložený prostriedok, nie ako súbor vedľa EXE: spustiteľný súbor si ju
  /// so sebou vezme sám.
  /// </remarks>
  public static class Theme
  {
    /// <summary>
    /// Matched as a case-insensitive suffix of each manifest resource name, so any prefix in front
    /// of the file name does not matter.
    /// </summary>
    private const string c_sIkona = "dFMapper.ico";
    private static Icon _ikona;
    /// <summary>
    /// Records that loading was attempted, so a missing or unreadable icon is looked up only once
    /// and _ikona then stays null.
    /// </summary>
    private static bool _bIkonaSkusena;

    public static Icon p_Ikona
    {
      get
      {
        // After the first call the cached result is returned as is, even when it is null.
        if (_bIkonaSkusena)
          return _ikona;
        // Set before the try, so an exception during loading also counts as an attempt and is not
        // retried.
        _bIkonaSkusena = true;

        try
        {
          Assembly oAssembly = Assembly.GetExecutingAssembly();
          foreach (string sName in oAssembly.GetManifestResourceNames())
          {
            // Only the first matching resource is used; the loop breaks after it even if its
            // stream came back null.
            if (!sName.EndsWith(c_sIkona, StringComparison.OrdinalIgnoreCase))
              continue;
            using (System.IO.Stream oIn = oAssembly.GetManifestResourceStream(sName))
              if (oIn != null)
                _ikona = new Icon(oIn);
            break;
          }
        }
        catch
        {
        }

        // May be null, so callers must cope with having no icon.
        return _ikona;
      }
    }

    public static readonly Color c_Pozadie = Color.FromArgb(24, 26, 31);

    public static readonly Color c_Panel = Color.FromArgb(31, 34, 41);

    public static readonly Color c_PanelSvetly = Color.FromArgb(38, 42, 51);

    public static readonly Color c_Ciara = Color.FromArgb(52, 57, 69);

    public static readonly Color c_Text = Color.FromArgb(228, 231, 237);

    public static readonly Color c_TextSlaby = Color.FromArgb(141, 148, 163);

    public static readonly Color c_TextVelmiSlaby = Color.FromArgb(98, 104, 118);

    public static readonly Color c_Doplnene = Color.FromArgb(45, 190, 142);

    public static readonly Color c_Mazane = Color.FromArgb(232, 151, 58);

    public static readonly Color c_Povinne = Color.FromArgb(226, 95, 95);

    public static readonly Color c_Vybrane = Color.FromArgb(86, 143, 232);

    public static readonly Color c_Priloha = Color.FromArgb(152, 120, 226);


    /// <summary>
    /// Farby podľa pôvodu poľa.
    /// </summary>
    public static readonly Color c_Standard = Color.FromArgb(90, 170, 255);

    public static readonly Color c_StdKonst = Color.FromArgb(175, 130, 255);

    public static readonly Color c_StdPodm = Color.FromArgb(60, 220, 220);

    public static readonly Color c_Volne = Color.FromArgb(255, 205, 60);

    public static readonly Color c_Neulozene = Color.FromArgb(228, 108, 176);

    /// <summary>
    /// These fonts are shared single instances used by every control built here, so callers must
    /// not dispose them.
    /// </summary>
    public static readonly Font f_Text = new Font("Segoe UI", 9f);

    public static readonly Font f_Tucny = new Font("Segoe UI Semibold", 9f);

    public static readonly Font f_Maly = new Font("Segoe UI", 8f);

    public static readonly Font f_Nadpis = new Font("Segoe UI", 10.5f);

    public static readonly Font f_Mono = new Font("Consolas", 9f);


    /// <summary>
    /// Farba podľa pôvodu poľa (Color.Empty pre neznámy pôvod).
    /// </summary>
    public static Color m_FarbaPovodu(PovodPola a_p)
    {
      // Several origins share a colour with a group from m_FarbaSkupiny, for example StandardZDb
      // and ZDatabazy both give c_Standard, so both views colour the same kind of field the same
      // way.
      switch (a_p)
      {
        case PovodPola.StandardZDb: return c_Standard;
        case PovodPola.StandardPodmienene: return c_StdPodm;
        case PovodPola.StandardKonstanta: return c_StdKonst;
        case PovodPola.NasePravidlo: return c_Doplnene;
        case PovodPola.NaseNeulozene: return c_Neulozene;
        case PovodPola.NaseMazanie: return c_Mazane;
        case PovodPola.Volne: return c_Volne;
        case PovodPola.VXmlMimoKatalog: return c_TextVelmiSlaby;
      }
      // Any value without a case falls through to Color.Empty, which callers can detect with
      // IsEmpty.
      return Color.Empty;
    }


    public static string m_NazovPovodu(PovodPola a_p)
    {
      // The Slovak description acts as the key for Texty.m_T, so editing a Slovak string here also
      // changes which translation is found.
      return Texty.m_T(m_NazovPovoduSk(a_p));
    }


    private static string m_NazovPovoduSk(PovodPola a_p)
    {
      switch (a_p)
      {
        case PovodPola.StandardZDb: return "štandard z databázy";
        case PovodPola.StandardPodmienene: return "štandard – podľa podmienky";
        case PovodPola.StandardKonstanta: return "vždy rovnaká hodnota, nezávisí od dokladu";
        case PovodPola.NasePravidlo: return "naše pravidlo";
        case PovodPola.NaseNeulozene: return "naše – ešte NEULOŽENÉ";
        case PovodPola.NaseMazanie: return "naše – MAŽEME to z XML";
        case PovodPola.Volne: return "voľné – dá sa doplniť";
        case PovodPola.VXmlMimoKatalog: return "v XML je, ale zdroj nepoznáme";
      }
      // An origin without a case yields an empty source string.
      return "";
    }


    /// <summary>
    /// Farba skupiny (Color.Empty pre neznámu skupinu).
    /// </summary>
    public static Color m_FarbaSkupiny(SkupinaFarby a_s)
    {
      switch (a_s)
      {
        case SkupinaFarby.ZDatabazy: return c_Standard;
        case SkupinaFarby.Podmienka: return c_StdPodm;
        case SkupinaFarby.VzdyRovnake: return c_StdKonst;
        case SkupinaFarby.NeviemeOdkial: return c_TextVelmiSlaby;
        case SkupinaFarby.NasePravidlo: return c_Doplnene;
        case SkupinaFarby.Mazeme: return c_Mazane;
        case SkupinaFarby.Neulozene: return c_Neulozene;
        case SkupinaFarby.Volne: return c_Volne;
        // Povinne and VDoklade exist only as groups and have no counterpart among the field
        // origins.
        case SkupinaFarby.Povinne: return c_Povinne;
        case SkupinaFarby.VDoklade: return c_Vybrane;
      }
      return Color.Empty;
    }


    public static string m_NazovSkupiny(SkupinaFarby a_s)
    {
      return Texty.m_T(m_NazovSkupinySk(a_s));
    }


    private static string m_NazovSkupinySk(SkupinaFarby a_s)
    {
      switch (a_s)
      {
        case SkupinaFarby.ZDatabazy: return "štandard z databázy";
        case SkupinaFarby.Podmienka: return "štandard – podľa podmienky";
        case SkupinaFarby.VzdyRovnake: return "vždy rovnaká hodnota, nezávisí od dokladu";
        case SkupinaFarby.NeviemeOdkial: return "v XML je, ale zdroj nepoznáme";
        case SkupinaFarby.NasePravidlo: return "naše pravidlo";
        case SkupinaFarby.Mazeme: return "naše – MAŽEME to z XML";
        case SkupinaFarby.Neulozene: return "naše – ešte NEULOŽENÉ";
        case SkupinaFarby.Volne: return "voľné – dá sa doplniť";
        case SkupinaFarby.Povinne: return "povinné podľa schémy";
        case SkupinaFarby.VDoklade: return "je v načítanom doklade";
      }
      return "";
    }


    /// <summary>Krátky štítok skupiny - text sa tu nevysvetľuje, len pomenúva.</summary>
    public static string m_KratkySkupiny(SkupinaFarby a_s)
    {
      // Short labels go through the same translation as the long ones, so each Slovak short text
      // needs its own translation entry.
      return Texty.m_T(m_KratkySkupinySk(a_s));
    }


    private static string m_KratkySkupinySk(SkupinaFarby a_s)
    {
      switch (a_s)
      {
        case SkupinaFarby.ZDatabazy: return "z databázy";
        case SkupinaFarby.Podmienka: return "podmienka";
        case SkupinaFarby.VzdyRovnake: return "vždy rovnaké";
        case SkupinaFarby.NeviemeOdkial: return "nevieme odkiaľ";
        case SkupinaFarby.NasePravidlo: return "naše";
        case SkupinaFarby.Mazeme: return "mažeme";
        case SkupinaFarby.Neulozene: return "neuložené";
        case SkupinaFarby.Volne: return "voľné";
        case SkupinaFarby.Povinne: return "povinné";
        case SkupinaFarby.VDoklade: return "v doklade";
      }
      return "";
    }


    /// <summary>
    /// Obdĺžnik so zaoblenými rohmi; pri nekladnom polomere obyčajný obdĺžnik.
    /// </summary>
    public static GraphicsPath m_Zaobleny(Rectangle a_r, int a_iPolomer)
    {
      GraphicsPath oPath = new GraphicsPath();

      // A radius of zero or less gives a plain rectangle, so callers can pass 0 to turn rounding
      // off.
      if (a_iPolomer <= 0)
      {
        oPath.AddRectangle(a_r);
        return oPath;
      }

      // Each corner is a quarter of a circle whose bounding square has sides of twice the radius.
      // For a rectangle at (0,0) sized 100×40 with radius 6, the squares are 12×12 at (0,0),
      // (88,0), (88,28) and (0,28).
      int iPriemer = a_iPolomer * 2;
      // The arcs go clockwise from the top-left corner (180°, 270°, 0°, 90°), and GraphicsPath
      // joins consecutive arcs with straight edges.
      oPath.AddArc(a_r.X, a_r.Y, iPriemer, iPriemer, 180f, 90f);
      oPath.AddArc(a_r.Right - iPriemer, a_r.Y, iPriemer, iPriemer, 270f, 90f);
      oPath.AddArc(a_r.Right - iPriemer, a_r.Bottom - iPriemer, iPriemer, iPriemer, 0f, 90f);
      oPath.AddArc(a_r.X, a_r.Bottom - iPriemer, iPriemer, iPriemer, 90f, 90f);
      // Closing the figure adds the left edge from the last arc back to the first.
      oPath.CloseFigure();
      return oPath;
    }


    public static void m_VyplnZaobleny(Graphics a_g, Rectangle a_r, int a_iPolomer, Color a_c)
    {
      // The path and brush are disposed right after the fill, while the Graphics stays owned by
      // the caller.
      using (GraphicsPath oPath = m_Zaobleny(a_r, a_iPolomer))
      using (SolidBrush oStetec = new SolidBrush(a_c))
        a_g.FillPath(oStetec, oPath);
    }


    public static void m_RamZaobleny(Graphics a_g, Rectangle a_r, int a_iPolomer, Color a_c)
    {
      using (GraphicsPath oPath = m_Zaobleny(a_r, a_iPolomer))
      using (Pen oPero = new Pen(a_c))
        a_g.DrawPath(oPero, oPath);
    }


    /// <summary>
    /// Šípka strom/zoznam - trojuholník, žiadny bitmapový obrázok.
    /// </summary>
    public static void m_Sipka(Graphics a_g, Point a_stred, bool a_bRozbalene, Color a_c)
    {
      // Antialiasing is set on the caller's Graphics and not reset, so it stays on for whatever
      // the caller draws afterwards.
      a_g.SmoothingMode = SmoothingMode.AntiAlias;

      Point[] aBody;
      // Expanded draws a downward triangle 8 px wide and 5 px tall around the centre. Collapsed
      // draws a right-pointing triangle 5 px wide and 8 px tall.
      if (a_bRozbalene)
        aBody = new Point[]
          {
            new Point(a_stred.X - 4, a_stred.Y - 2),
            new Point(a_stred.X + 4, a_stred.Y - 2),
            new Point(a_stred.X, a_stred.Y + 3),
          };
      else
        aBody = new Point[]
          {
            new Point(a_stred.X - 2, a_stred.Y - 4),
            new Point(a_stred.X + 3, a_stred.Y),
            new Point(a_stred.X - 2, a_stred.Y + 4),
          };

      using (SolidBrush oStetec = new SolidBrush(a_c))
        a_g.FillPolygon(oStetec, aBody);
    }


    public static Button m_Tlacidlo(string a_sText, int a_iSirka)
    {
      // The text is translated here, so callers pass the Slovak source text. The height is fixed
      // at 28 px, and TabStop is false, so these buttons are skipped in keyboard tab order.
      Button oButton = new Button
                         {
                           Text = Texty.m_T(a_sText),
                           Width = a_iSirka,
                           Height = 28,
                           FlatStyle = FlatStyle.Flat,
                           FlatAppearance =
                             {
                               BorderSize = 1,
                               BorderColor = c_Ciara,
                               MouseOverBackColor = c_PanelSvetly,
                               MouseDownBackColor = c_Ciara,
                             },
                           BackColor = c_Panel,
                           ForeColor = c_Text,
                           Font = f_Text,
                           Cursor = Cursors.Hand,
                           TabStop = false,
                         };
      return oButton;
    }


    public static TextBox m_Pole(int a_iSirka, string a_sNapoveda)
    {
      TextBox oBox = new TextBox();
      oBox.Width = a_iSirka;
      oBox.BorderStyle = BorderStyle.FixedSingle;
      oBox.BackColor = c_PanelSvetly;
      oBox.ForeColor = c_Text;
      oBox.Font = f_Text;

      // The cue banner is only set for a non-empty hint, so passing null or "" leaves the box
      // without one.
      if (!string.IsNullOrEmpty(a_sNapoveda))
        m_Napoveda(oBox, a_sNapoveda);

      return oBox;
    }

    /// <summary>
    /// Nápoveda v prázdnom poli (EM_SETCUEBANNER).
    /// </summary>
    public static void m_Napoveda(TextBox a_t, string a_sText)
    {
      try
      {
        // Reading Handle creates the native window if it does not exist yet. Any failure is
        // swallowed, so the only sign of it is a missing hint.
        NativeMethods.SendMessage(a_t.Handle, 0x1501, IntPtr.Zero, Texty.m_T(a_sText));
      }
      catch
      {
      }
    }


    /// <summary>
    /// Zapne dvojitý buffer na ovládači: zakreslenie nebliká.
    /// </summary>
    public static void m_DvojityBuffer(Control a_c)
    {
      try
      {
        // DoubleBuffered is a protected property of Control, so it is set through reflection with
        // NonPublic to reach it on controls this class does not derive from.
        typeof(Control)
          .GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic)
          .SetValue(a_c, true, null);
      }
      catch
      {
        // Bez dvojitého buffera okno funguje, len bliká.
      }
    }
  }
}
