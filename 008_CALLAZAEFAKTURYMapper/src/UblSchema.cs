using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
  /// <summary>
  /// Prvok UBL 2.1 dokladu: čo do neho môže vstúpiť.
  /// </summary>
  /// <remarks>
  /// p_Typ je meno zloženého typu prvku (prázdne = jednoduchý, do hĺbky nejde);
  /// p_Min/p_Max nesie minOccurs/maxOccurs (p_Max = -1 je unbounded).
  /// </remarks>
  public class UblPrvok
  {
    public string p_Meno { get; set; }

    public string p_Typ { get; set; }

    public int p_Min { get; set; }

    public int p_Max { get; set; }

    /// <summary>
    /// Môže sa v doklade zopakovať.
    /// </summary>
    public bool p_Opakovany
    {
      // Max −1 means unbounded, so it also counts as repeatable, like any Max above 1.
      get { return p_Max < 0 || p_Max > 1; }
    }

    /// <summary>
    /// Schéma ho vyžaduje (minOccurs > 0).
    /// </summary>
    public bool p_Povinny
    {
      get { return p_Min > 0; }
    }

    public bool p_Zlozeny
    {
      get { return !string.IsNullOrEmpty(p_Typ); }
    }

    /// <summary>
    /// Zobraziteľná kardinalita: 0..1, 1..n.
    /// </summary>
    public string p_Kardinalita
    {
      // Example: Min 0, Max −1 gives "0..n"; Min 1, Max 1 gives "1..1".
      get { return p_Min.ToString() + ".." + (p_Max < 0 ? "n" : p_Max.ToString()); }
    }
  }

  /// <summary>
  /// Obsahový model UBL 2.1 v tvare, ktorý sa vie vypísať.
  /// </summary>
  /// <remarks>
  /// Schémy sa čítajú z vložených prostriedkov, inak zo súborov vedľa EXE:
  /// UBL-CommonBasicComponents-2.1, UBL-CommonAggregateComponents-2.1,
  /// UBL-Invoice-2.1 a UBL-CreditNote-2.1. Z nich sa berú prvky, ich typy a
  /// kardinalita (minOccurs/maxOccurs) detí zložených typov.
  /// </remarks>
  public class UblSchema
  {
    private const string i_sXs = "http://www.w3.org/2001/XMLSchema";

    private static UblSchema _jedina;

    public static UblSchema p_Jedina
    {
      get
      {
        // Lazy single instance with no locking. It is meant to be used from the UI thread. Schemas
        // load on first access, and a failed load is never retried.
        if (_jedina == null)
          _jedina = new UblSchema();
        return _jedina;
      }
    }

    public string p_Chyba
    {
      get { return _sChyba; }
    }

    public bool p_Nacitana
    {
      // The model counts as loaded once any complex type has children. Load errors leave it empty
      // and are reported through p_Chyba.
      get { return _dicDeti.Count > 0; }
    }

    public int p_PocetTypov
    {
      get { return _dicDeti.Count; }
    }

    /// <summary>
    /// Riadok nad zoznamom ciest: čo sa načítalo, odkiaľ a koľko toho je (chyba
    /// sa hlási, nie mlčaním).
    /// </summary>
    public string p_Popis
    {
      get
      {
        if (_lstZdroje.Count == 0)
          return "UBL 2.1   " + Texty.m_T("NENAČÍTANÁ") + (_sChyba.Length > 0 ? "   ·   " + _sChyba : "");

        StringBuilder sb = new StringBuilder();
        sb.Append("UBL 2.1   ").Append(Texty.m_T("typov")).Append(' ').Append(_dicDeti.Count)
          .Append(", ").Append(Texty.m_T("elementov")).Append(' ').Append(_dicTypPrvku.Count);
        foreach (string sZdroj in _lstZdroje)
          sb.Append(Environment.NewLine).Append("             ").Append(sZdroj);
        return sb.ToString();
      }
    }

    // prvok -> názov jeho zloženého typu ('' = jednoduchý prvok)
    private readonly Dictionary<string, string> _dicTypPrvku =
      new Dictionary<string, string>(StringComparer.Ordinal);

    // meno zloženého typu -> jeho deti (v poradí schémy)
    private readonly Dictionary<string, List<UblPrvok>> _dicDeti =
      new Dictionary<string, List<UblPrvok>>(StringComparer.Ordinal);

    private string _sChyba = "";

    private readonly List<string> _lstZdroje = new List<string>();

    private UblSchema()
    {
      try
      {
        // Load order matters. A later schema overwrites earlier entries with the same element or
        // type name.
        m_Nacitaj("UBL-CommonBasicComponents-2.1.xsd");
        m_Nacitaj("UBL-CommonAggregateComponents-2.1.xsd");
        m_Nacitaj("UBL-Invoice-2.1.xsd");
        m_Nacitaj("UBL-CreditNote-2.1.xsd");
        if (_dicDeti.Count == 0)
          m_ZPoradia();
        // Typy detí sa dopĺňajú až po načítaní všetkých schém.
        m_DoplnTypy();
      }
      catch (Exception e)
      {
        // Only the message is kept. Anything loaded before the failure stays in the dictionaries.
        _sChyba = e.Message;
      }
    }

    /// <summary>
    /// Deti prvku podľa plného mena UBL (napr. cac:Delivery).
    /// </summary>
    public IList<UblPrvok> m_DetiPrvku(string a_sMeno)
    {
      string sTyp = m_TypPrvku(a_sMeno);
      // The shared internal list is returned, so callers must not change it. The fallback is a
      // fresh empty list.
      return !string.IsNullOrEmpty(sTyp) ? m_DetiTypu(sTyp) : new List<UblPrvok>();
    }

    /// <summary>
    /// Deti daného zloženého typu v poradí schémy (prázdny zoznam, ak je typ
    /// jednoduchý alebo neznámy).
    /// </summary>
    public IList<UblPrvok> m_DetiTypu(string a_sTyp)
    {
      List<UblPrvok> lstDeti;
      if (a_sTyp == null || !_dicDeti.TryGetValue(a_sTyp, out lstDeti))
        return new List<UblPrvok>();
      return lstDeti;
    }

    /// <summary>
    /// Názov zloženého typu daného prvku ('' = prvok je jednoduchý alebo ho
    /// schéma nepozná).
    /// </summary>
    public string m_TypPrvku(string a_sMeno)
    {
      if (string.IsNullOrEmpty(a_sMeno))
        return "";
      string sTyp;
      if (!_dicTypPrvku.TryGetValue(a_sMeno, out sTyp))
        return "";
      return sTyp;
    }

    /// <summary>
    /// Deti koreňa ("Invoice" -> InvoiceType); prázdne, ak schéma nie je k
    /// dispozícii.
    /// </summary>
    public IList<UblPrvok> m_DetiKorena(string a_sKoren)
    {
      // A null root falls back to Invoice. Example: "CreditNote" looks up CreditNoteType.
      return m_DetiTypu((a_sKoren ?? "Invoice") + "Type");
    }

    /// <summary>
    /// Cesty (názvy prvkov) od koreňového typu k prvkom, ktorých názov obsahuje
    /// hľadaný text. Hľadá do šírky, najviac do hĺbky a_iMaxHlbka a najviac
    /// a_iMaxNalezov nálezov.
    /// </summary>
    public List<List<string>> m_NajdiCesty(string a_sKorenTyp, string a_sHladane, int a_iMaxHlbka, int a_iMaxNalezov)
    {
      List<List<string>> lstNalezy = new List<List<string>>();
      string sHladane = (a_sHladane ?? "").Trim();
      // An empty search text or a missing root gives no results, rather than matching everything.
      if (sHladane.Length == 0 || string.IsNullOrEmpty(a_sKorenTyp))
        return lstNalezy;

      Queue<KeyValuePair<string, List<string>>> oFront = new Queue<KeyValuePair<string, List<string>>>();
      oFront.Enqueue(new KeyValuePair<string, List<string>>(a_sKorenTyp, new List<string>()));
      Dictionary<string, bool> dicHotove = new Dictionary<string, bool>(StringComparer.Ordinal);
      dicHotove[a_sKorenTyp] = true;

      while (oFront.Count > 0 && lstNalezy.Count < a_iMaxNalezov)
      {
        KeyValuePair<string, List<string>> oVrchol = oFront.Dequeue();
        // The path length is the depth. Nodes already at a_iMaxHlbka are not expanded. A limit of
        // 0 finds nothing.
        if (oVrchol.Value.Count >= a_iMaxHlbka)
          continue;
        foreach (UblPrvok oDieta in m_DetiTypu(oVrchol.Key))
        {
          // Every child gets its own copy of the path, because the same prefix is shared by its
          // siblings and by queued nodes.
          List<string> lstCesta = new List<string>(oVrchol.Value);
          lstCesta.Add(oDieta.p_Meno);

          if (m_Sedi(oDieta.p_Meno, sHladane))
          {
            // Nález je celá cesta vrátane toho prvku.
            lstNalezy.Add(lstCesta);
            // Breaking only leaves this inner loop. The while condition then ends the search at
            // exactly a_iMaxNalezov.
            if (lstNalezy.Count >= a_iMaxNalezov)
              break;
          }

          // Každý typ sa prehľadá len raz: inak by spoločný typ (Amount) zahltil zoznam.
          if (oDieta.p_Zlozeny && !dicHotove.ContainsKey(oDieta.p_Typ))
          {
            // Marking the type at enqueue time keeps it from being queued twice, and stops cycles
            // between recursive types.
            dicHotove[oDieta.p_Typ] = true;
            oFront.Enqueue(new KeyValuePair<string, List<string>>(oDieta.p_Typ, lstCesta));
          }
        }
      }
      return lstNalezy;
    }

    private static bool m_Sedi(string a_sMeno, string a_sHladane)
    {
      if (string.IsNullOrEmpty(a_sMeno))
        return false;
      // Trafí celé meno aj holý názov za predponou (cbc:ID -> ID).
      if (a_sMeno.IndexOf(a_sHladane, StringComparison.OrdinalIgnoreCase) >= 0)
        return true;
      // Checks the name after the first colon, which is a substring of the full name.
      int iDvojbodka = a_sMeno.IndexOf(':');
      string sHolý = iDvojbodka >= 0 ? a_sMeno.Substring(iDvojbodka + 1) : a_sMeno;
      return sHolý.IndexOf(a_sHladane, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    /// <summary>
    /// Načíta jednu schému: prvky s typmi a deti zložených typov. Pri rovnakom
    /// názve zloženého typu prepíše neskôr načítaná schéma skoršiu.
    /// </summary>
    private void m_Nacitaj(string a_sSubor)
    {
      XmlDocument oDok = m_Otvor(a_sSubor);
      if (oDok == null)
        return;

      XmlNamespaceManager oMgr = new XmlNamespaceManager(oDok.NameTable);
      oMgr.AddNamespace("xs", i_sXs);
      // A prefix based on the target namespace makes element keys match the cac:/cbc: form found
      // in ref attributes.
      string sPrefix = m_Prefix(oDok.DocumentElement);

      // Top-level prvky: meno + názov ich typu.
      foreach (XmlNode oUzol in oDok.SelectNodes("/xs:schema/xs:element", oMgr))
      {
        XmlElement oEl = oUzol as XmlElement;
        if (oEl == null)
          continue;
        string sMeno = oEl.GetAttribute("name");
        if (sMeno.Length == 0)
          continue;
        string sTyp = m_BezPrefixu(oEl.GetAttribute("type"));
        // Only types ending in "Type" are stored. Any other type is kept as "", meaning simple.
        _dicTypPrvku[sPrefix + sMeno] = m_JeZlozeny(sTyp) ? sTyp : "";
      }

      // Zložené typy: deti = prvky s ref + ich kardinalita.
      foreach (XmlNode oUzol in oDok.SelectNodes("//xs:complexType[@name]", oMgr))
      {
        XmlElement oTyp = oUzol as XmlElement;
        if (oTyp == null)
          continue;
        string sMeno = oTyp.GetAttribute("name");
        if (sMeno.Length == 0)
          continue;
        List<UblPrvok> lstDeti = new List<UblPrvok>();
        // The descendant search also picks up refs nested in sequence or choice, flattened in
        // document order.
        foreach (XmlNode oDiet in oTyp.SelectNodes(".//xs:element[@ref]", oMgr))
        {
          XmlElement oEl = oDiet as XmlElement;
          if (oEl == null)
            continue;
          string sRef = oEl.GetAttribute("ref");
          if (sRef.Length == 0)
            continue;
          UblPrvok oPrvok = new UblPrvok();
          oPrvok.p_Meno = sRef;
          // A missing or unreadable minOccurs gives 1, which is the XSD default.
          oPrvok.p_Min = m_Cislo(oEl.GetAttribute("minOccurs"), 1);
          oPrvok.p_Max = m_Max(oEl.GetAttribute("maxOccurs"));
          lstDeti.Add(oPrvok);
        }
        // Types with no ref children are left out, so they count as simple.
        if (lstDeti.Count > 0)
          _dicDeti[sMeno] = lstDeti;
      }
    }

    /// <summary>
    /// Bez XSD: prvky a ich poradie z tabuľky Lib.Xml.UblSequence (vygenerovanej z tých istých
    /// schém). Kardinalitu tabuľka nemá: každé dieťa je 0..n, povinné označí len PeppolPovinne.
    /// </summary>
    private void m_ZPoradia()
    {
      foreach (string sRodic in CALLAZA.EFAKTURY.Lib.Xml.UblSequence.m_Rodicia())
      {
        List<UblPrvok> lstDeti = new List<UblPrvok>();
        foreach (string sDieta in CALLAZA.EFAKTURY.Lib.Xml.UblSequence.m_Deti(sRodic))
          lstDeti.Add(new UblPrvok { p_Meno = sDieta, p_Min = 0, p_Max = -1 });
        _dicTypPrvku[sRodic] = sRodic + "Type";
        _dicDeti[sRodic + "Type"] = lstDeti;
      }
      _lstZdroje.Add("Lib.Xml.UblSequence   " + Texty.m_T("(bez XSD: poradie prvkov, bez kardinality)"));
    }

    /// <summary>
    /// Doplní deťom názov ich zloženého typu - len ak ten typ má v modeli deti.
    /// </summary>
    private void m_DoplnTypy()
    {
      // This runs after all schemas are loaded, because a cac element's type can come from a
      // different file than the type using it.
      foreach (KeyValuePair<string, List<UblPrvok>> oPar in _dicDeti)
      {
        foreach (UblPrvok oDiet in oPar.Value)
        {
          string sTyp = m_TypPrvku(oDiet.p_Meno);
          // A type with no children in the model is cleared, so search and display do not descend
          // into it.
          oDiet.p_Typ = sTyp.Length > 0 && _dicDeti.ContainsKey(sTyp) ? sTyp : "";
        }
      }
    }

    /// <summary>
    /// Najprv vložená schéma, inak súbor v priečinku UblXsd vedľa EXE, nakoniec
    /// súbor priamo vedľa EXE.
    /// </summary>
    private XmlDocument m_Otvor(string a_sSubor)
    {
      Assembly oAssembly = Assembly.GetExecutingAssembly();
      foreach (string sName in oAssembly.GetManifestResourceNames())
      {
        // The first resource whose name ends with the file name wins, regardless of its folder.
        if (!sName.EndsWith(a_sSubor, StringComparison.OrdinalIgnoreCase))
          continue;
        using (Stream oIn = oAssembly.GetManifestResourceStream(sName))
        {
          if (oIn == null)
            break;
          XmlDocument oVlozena = new XmlDocument();
          oVlozena.XmlResolver = null;   // odkazy v schéme sa nenačítavajú
          oVlozena.Load(oIn);
          _lstZdroje.Add(a_sSubor + "   " + Texty.m_T("(vložená)"));
          return oVlozena;
        }
      }

      // BaseDirectory is the EXE folder. The UblXsd subfolder is tried before the folder itself.
      string sCielovy = AppDomain.CurrentDomain.BaseDirectory;
      string sPath = Path.Combine(Path.Combine(sCielovy, "UblXsd"), a_sSubor);
      if (!File.Exists(sPath))
      {
        sPath = Path.Combine(sCielovy, a_sSubor);
        // A missing file is skipped without error, and only sources that were actually loaded are
        // listed in p_Popis.
        if (!File.Exists(sPath))
          return null;
      }
      XmlDocument oDok = new XmlDocument();
      // The resolver is turned off here too, so xs:import and include references are not followed.
      oDok.XmlResolver = null;
      oDok.Load(sPath);
      _lstZdroje.Add(a_sSubor + "   " + Texty.m_T("zo súboru") + " " + sPath + "   " +
        File.GetLastWriteTime(sPath).ToString("dd.MM.yyyy HH:mm"));
      return oDok;
    }

    private static string m_Prefix(XmlElement a_schema)
    {
      if (a_schema == null)
        return "";
      string sNs = a_schema.GetAttribute("targetNamespace");
      // Substring checks on the namespace URI. Any other namespace gets no prefix, which is how
      // the Invoice and CreditNote roots are named.
      if (sNs.IndexOf("CommonBasicComponents", StringComparison.Ordinal) >= 0)
        return "cbc:";
      if (sNs.IndexOf("CommonAggregateComponents", StringComparison.Ordinal) >= 0)
        return "cac:";
      if (sNs.IndexOf("CommonExtensionComponents", StringComparison.Ordinal) >= 0)
        return "ext:";
      return "";  // Invoice/CreditNote: koreňové prvky bez predpony
    }

    // Názov typu bez predpony menného priestoru (cac:PartyType -> PartyType).
    private static string m_BezPrefixu(string a_s)
    {
      if (string.IsNullOrEmpty(a_s))
        return "";
      int iDiet = a_s.IndexOf(':');
      // Only the part after the first colon is kept. A name without a colon is returned unchanged.
      return iDiet >= 0 ? a_s.Substring(iDiet + 1) : a_s;
    }

    private static bool m_JeZlozeny(string a_sTyp)
    {
      // Matching the name suffix is case-sensitive, so a suffix of "type" does not count.
      return !string.IsNullOrEmpty(a_sTyp) && a_sTyp.EndsWith("Type", StringComparison.Ordinal);
    }

    private static int m_Cislo(string a_s, int a_iAk)
    {
      int iCislo;
      // Any value that does not parse falls back to the given default.
      return int.TryParse(a_s, out iCislo) ? iCislo : a_iAk;
    }

    private static int m_Max(string a_s)
    {
      // unbounded = -1; chýbajúci maxOccurs = 1
      return string.Equals(a_s, "unbounded", StringComparison.OrdinalIgnoreCase) ? -1 : m_Cislo(a_s, 1);
    }
  }
}
