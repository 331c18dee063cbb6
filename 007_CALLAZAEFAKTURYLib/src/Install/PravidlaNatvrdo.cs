using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Install
{
  /// <summary>
  /// Zapise do databazy <b>zabudovane pravidla</b> z podkladu do troch tabuliek
  /// <c>@CALLAZA_FEXTSPP</c>, <c>@CALLAZA_FEXTSPP1</c> a <c>@CALLAZA_FPREV</c>.
  ///
  /// <b>Odkial berie podklad - v tomto poradi:</b>
  /// <list type="number">
  /// <item><see cref="p_Subor"/>, ak je zadany;</item>
  /// <item>subor <c>dFeFaktura_eMapper_*.callaza</c> alebo <c>dFeFaktura_eMapper_*.xml</c> v <see cref="p_Priecinok"/>
  /// alebo vedla kniznice - ak je suborov viac, berie sa <b>najnovsi podla casu zmeny</b>;</item>
  /// <item>inak zabudovany podklad v tejto kniznici.</item>
  /// </list>
  ///
  /// Z tabuliek sa mazu <b>len</b> nase riadky (<c>Code</c> zacina na <c>-</c>), ktore podklad nesie,
  /// a z podkladu sa znova vlozia. Zakaznikove riadky zostavaju nedotknute.
  /// </summary>
  public class PravidlaNatvrdo
  {
    /// <summary>Meno zabudovaneho podkladu v kniznici.</summary>
    public const string c_sZdroj = "CALLAZA.EFAKTURY.Lib.Install.Pravidla.xml";

    /// <summary>
    /// This order is the processing order in comparison, preview and write.
    /// </summary>
    public static readonly string[] i_asTabulky =
    {
      "@CALLAZA_FEXTSPP",
      "@CALLAZA_FEXTSPP1",
      "@CALLAZA_FPREV",
    };

    /// <summary>Masky suborov s podkladom.</summary>
    public static readonly string[] i_asMasky =
    {
      "dFeFaktura_eMapper_*.callaza",
      "dFeFaktura_eMapper_*.xml",
    };

    /// <summary>Predpona stlpcov s priznakom <c>NULL</c> v porovnavacom dotaze.</summary>
    private const string c_sNull = "N_";
    /// <summary>Najviac toľko dôvodov sa uvedie v <see cref="PorovnaniePravidiel.p_Preco"/>.</summary>
    private const int c_iPrecoNajviac = 8;

    /// <summary>
    /// All database access goes through this, including the transaction in m_Vykonaj.
    /// </summary>
    private readonly IFirmaPristup _pr;

    /// <summary>Nase riadky maju <c>Code</c> zaporny, teda zacinajuci na <c>-</c>.</summary>
    private const string c_sKdeNase = " WHERE \"Code\" LIKE '-%'";

    public PravidlaNatvrdo(IFirmaPristup a_pristup)
    {
      // Every method depends on the accessor, so null is rejected at construction.
      if (a_pristup == null)
        throw new ArgumentNullException("a_pristup");
      _pr = a_pristup;
    }

    public PravidlaNatvrdo(System.Data.IDbConnection a_con)
      : this(new SqlFirmaPristup(a_con))
    {
    }

    /// <summary>
    /// Verzia podkladu, naplna ju <see cref="m_Porovnaj"/>, <see cref="m_Over"/> alebo <see cref="m_Vykonaj"/>.
    /// </summary>
    public string p_Verzia { get; private set; }

    /// <summary>Prednostny priecinok hladania <c>dFeFaktura_eMapper_*</c>; potom priecinok kniznice.</summary>
    public string p_Subor { get; set; }

    /// <summary>
    /// Vrati podklad pravidiel - zo suboru, ak sa najde, inak zabudovany.
    /// </summary>
    private XmlDocument m_Podklad(out string a_sOdkial)
    {
      string sSubor = m_NajdiSubor();
      var xml = new XmlDocument();
      if (sSubor != null)
      {
        xml.LoadXml(m_OdsifrujAkTreba(File.ReadAllText(sSubor, Encoding.UTF8)));
        a_sOdkial = sSubor;
        return xml;
      }

      string sText;
      using (Stream str = Assembly.GetExecutingAssembly().GetManifestResourceStream(c_sZdroj))
      {
        if (str == null)
          throw new InvalidOperationException(
            m_T("Podklad pravidiel {0} nie je v knižnici ani vedľa nej.", c_sZdroj));   // nema nastat
        using (var reader = new StreamReader(str, Encoding.UTF8))
          sText = reader.ReadToEnd();
      }
      xml.LoadXml(m_OdsifrujAkTreba(sText));
      a_sOdkial = "zabudovaný";
      return xml;
    }

    /// <summary>Presna cesta na podklad - prazdne = autodetekcia; neexistujuci subor je chyba.</summary>
    public string p_Priecinok { get; set; }

    /// <summary>
    /// Vráti cestu na podklad - zadaný <see cref="p_Subor"/>, inak hľadá v <see cref="p_Priecinok"/>
    /// a v priečinku tejto knižnice. Ak je tam viacero, berie sa <b>najnovší
    /// podľa času zmeny</b>. Nie je tam nič, vráti <c>null</c>.
    /// </summary>
    private string m_NajdiSubor()
    {
      // When p_Subor is set it must exist; a missing file throws instead of falling back to the
      // search or the embedded package.
      if (!string.IsNullOrEmpty(p_Subor))
      {
        if (!File.Exists(p_Subor))
          throw new InvalidOperationException("Zadaný súbor s pravidlami neexistuje: " + p_Subor);
        return p_Subor;
      }

      var lstDir = new List<string>();
      // p_Priecinok is searched before the library's own folder.
      if (!string.IsNullOrEmpty(p_Priecinok))
        lstDir.Add(p_Priecinok);
      try
      {
        // Assembly.Location can be empty, and then only p_Priecinok is searched.
        string sVedla = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (!string.IsNullOrEmpty(sVedla))
          lstDir.Add(sVedla);
      }
      catch
      {
        // nema nastat: assembly vzdy je v subore; ponechame len zadany priecinok.
      }

      foreach (string sDir in lstDir)
        foreach (string sMaska in i_asMasky)
        {
          string sNajsi = null;
          DateTime tNajsi = DateTime.MinValue;
          try
          {
            foreach (string sKandidat in Directory.GetFiles(sDir, sMaska))
            {
              DateTime t = File.GetLastWriteTime(sKandidat);
              // With equal timestamps the file enumerated first is kept; Directory.GetFiles does
              // not promise an order.
              if (sNajsi != null && t <= tNajsi)
                continue;
              sNajsi = sKandidat;
              tNajsi = t;
            }
          }
          catch
          {
            // priecinok neexistuje / nie je k nemu pristup: skusi dalsi.
          }
          // The first directory and mask that yields any file wins. A .callaza file in p_Priecinok
          // is taken even if a newer .xml file exists there or next to the library.
          if (sNajsi != null)
            return sNajsi;
        }

      return null;
    }

    /// <summary>
    /// Odstráni úvodný <c>BOM</c> a medzery; text, ktorý nezačína na <c>&lt;</c>, odšifruje.
    /// </summary>
    private static string m_OdsifrujAkTreba(string a_sText)
    {
      // A leading BOM and whitespace are stripped so that a plain XML file saved with a BOM is
      // still taken as XML. Anything not starting with '<' goes to the decoder.
      string s = (a_sText ?? "").TrimStart('\uFEFF', ' ', '\t', '\r', '\n');
      if (s.StartsWith("<", StringComparison.Ordinal))
        return s;

      SifraDodavky.m_Naves();
      return Dodavka.p_Odsifruj(s);
    }

    // ----------------------------------------------------------- porovnanie

    /// <summary>
    /// Porovnanie podkladu s databazou. Ak sa podklad nepodari nacitat, nastavi <c>p_Nepodarilo</c>
    /// a z databazy necita nic.
    /// </summary>
    public PorovnaniePravidiel m_Porovnaj()
    {
      var vys = new PorovnaniePravidiel();

      XmlDocument doc;
      string sOdkial;
      try
      {
        // A load failure is reported in the result rather than thrown, and the database is not
        // read.
        doc = m_Podklad(out sOdkial);
      }
      catch (Exception ex)
      {
        vys.p_Nepodarilo = true;
        vys.p_Preco.Add("podklad: " + ex.Message);
        return vys;
      }

      p_Verzia = m_Atribut(doc.DocumentElement, "verzia");
      vys.p_Odkial = sOdkial;

      foreach (string sTab in i_asTabulky)
      {
        IList<XmlElement> lstNa = m_Riadky(doc, sTab);
        // A table with no package rows is not compared, matching m_Vykonaj leaving it untouched.
        if (lstNa.Count == 0)
          continue;
        // For a missing table, every package row counts as new.
        if (!m_Existuje(sTab))
        {
          vys.p_Nove += lstNa.Count;
          m_PrecoPridaj(vys, m_T("{0}: tabuľka ešte nie je", sTab));
          continue;
        }

        // The comparison reads only the rows the DELETE condition would match, so the "would be
        // deleted" count covers only those. A null condition means m_Vykonaj leaves the table
        // unchanged, so it is skipped here too.
        string sKde = m_KdeNaZmazanie(doc, sTab);
        if (sKde == null)
          continue;

        IList<string> stlpce = m_StlpcePodkladu(lstNa);

        IList<IDictionary<string, string>> lstIs;
        try
        {
          lstIs = _pr.m_Riadky(m_SqlPorovnania(sTab, stlpce, sKde));
        }
        catch (Exception ex)
        {
          vys.p_Nepodarilo = true;
          m_PrecoPridaj(vys, sTab + ": " + ex.Message);
          continue;
        }

        // Codes are matched case-insensitively. Database rows without Code, or repeating a Code
        // already seen, go to lstDuplicitne and count as deletions.
        var doIs = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var lstDuplicitne = new List<IDictionary<string, string>>();
        foreach (IDictionary<string, string> is1 in lstIs)
        {
          string sCode;
          if (!is1.TryGetValue("Code", out sCode) || sCode == null)
            lstDuplicitne.Add(is1);
          else if (doIs.ContainsKey(sCode))
            lstDuplicitne.Add(is1);
          else
            doIs[sCode] = is1;
        }

        foreach (XmlElement riadok in lstNa)
        {
          string sCode = (m_PoleRiadku(riadok, "Code") ?? "").Trim();
          IDictionary<string, string> is1;
          // A package row with an empty Code, or one not found in the database, counts as new.
          if (sCode.Length == 0 || !doIs.TryGetValue(sCode, out is1))
          {
            vys.p_Nove++;
            m_PrecoPridaj(vys, sTab + " " + sCode + ": nový");
            continue;
          }
          // Removed so that whatever remains in doIs at the end is database rows the package does
          // not carry.
          doIs.Remove(sCode);

          string sRozdiel;
          if (m_Lisi(riadok, is1, stlpce, out sRozdiel))
          {
            vys.p_Zmenene++;
            m_PrecoPridaj(vys, sTab + " " + sCode + ": iné " + sRozdiel);
          }
          else
            vys.p_Rovnake++;
        }

        // Co zostalo v databaze a podklad to nenesie (aj duplicity), by sa zmazalo.
        vys.p_Zmazane += doIs.Count + lstDuplicitne.Count;
        // Duplicates are counted in p_Zmazane above but get no reason line, since they may have no
        // Code.
        foreach (string sCode in doIs.Keys)
          m_PrecoPridaj(vys, sTab + " " + sCode + ": zmazalo by sa");
      }

      return vys;
    }

    private static void m_PrecoPridaj(PorovnaniePravidiel a_v, string a_s)
    {
      // After 8 reasons, further ones only raise p_Dalsich, so the list stays short while the
      // count stays complete.
      if (a_v.p_Preco.Count >= c_iPrecoNajviac)
      {
        a_v.p_Dalsich++;
        return;
      }
      a_v.p_Preco.Add(a_s);
    }

    /// <summary>
    /// Mena vsetkych stlpcov (atribut <c>m</c>) z riadkov podkladu v poradi prveho vyskytu.
    /// </summary>
    private static IList<string> m_StlpcePodkladu(IList<XmlElement> a_riadky)
    {
      var lst = new List<string>();
      var spp = new Dictionary<string, bool>(StringComparer.Ordinal);
      foreach (XmlElement r in a_riadky)
        foreach (var uzol in r.ChildNodes)
        {
          var pole = uzol as XmlElement;
          if (pole == null || pole.LocalName != "S")
            continue;
          string m = m_Atribut(pole, "m");
          if (m.Length == 0 || spp.ContainsKey(m))
            continue;
          spp[m] = true;
          lst.Add(m);
        }
      return lst;
    }

    /// <summary>
    /// <c>SELECT "A", CASE WHEN "A" IS NULL THEN 1 ELSE 0 END AS "N_0", ...</c> - ku kazdemu stlpcu
    /// aj priznak <c>NULL</c>.
    /// </summary>
    private string m_SqlPorovnania(string a_sTab, IList<string> a_stlpce, string a_sKde)
    {
      var lst = new List<string>();
      for (int i = 0; i < a_stlpce.Count; i++)
      {
        // Double quotes are removed so the name stays inside one quoted identifier.
        string sTlac = a_stlpce[i].Replace("\"", "");
        lst.Add("\"" + sTlac + "\"");
        // The NULL flag is aliased by position, not name; m_Lisi looks it up by the same index i,
        // so both must use the same column list in the same order. Example: a column at index 2
        // gets flag "N_2".
        lst.Add("CASE WHEN \"" + sTlac + "\" IS NULL THEN 1 ELSE 0 END AS \"" + c_sNull + i.ToString(CultureInfo.InvariantCulture) + "\"");
      }
      return "SELECT " + string.Join(", ", lst.ToArray()) + " FROM \"" + a_sTab + "\"" + a_sKde;
    }

    /// <summary>
    /// <paramref name="a_sPrvy"/> je prvý stĺpec s rozdielom (alebo prázdny). Chýbajúce pole
    /// v podklade znamená <c>NULL</c>.
    /// </summary>
    private bool m_Lisi(XmlElement a_r, IDictionary<string, string> a_db, IList<string> a_stlpce, out string a_sPrvy)
    {
      a_sPrvy = "";
      for (int i = 0; i < a_stlpce.Count; i++)
      {
        string sStlpec = a_stlpce[i];
        XmlElement pole = m_PoleElement(a_r, sStlpec);
        // A missing field or a field with a null attribute means NULL. NULL-ness is compared
        // first, so NULL against an empty string is a difference.
        bool bNaNull = pole == null || pole.HasAttribute("null");

        string sZNull;
        bool bVDbNull = a_db.TryGetValue(c_sNull + i.ToString(CultureInfo.InvariantCulture), out sZNull) && sZNull == "1";

        if (bNaNull != bVDbNull)
        {
          a_sPrvy = sStlpec;
          return true;
        }
        if (bNaNull)
          continue;

        string sDb;
        // A column absent from the database result reads as empty text.
        if (!a_db.TryGetValue(sStlpec, out sDb))
          sDb = "";
        // Values are compared as trimmed text with ordinal comparison, so a case difference counts
        // as a change.
        if (!string.Equals((pole.InnerText ?? "").Trim(), (sDb ?? "").Trim(), StringComparison.Ordinal))
        {
          a_sPrvy = sStlpec;
          return true;
        }
      }
      return false;
    }

    // ----------------------------------------------------- read only kontrola

    /// <summary>
    /// Co by sa urobilo, v poradi v akom sa naozaj vykonávajú. Do databázy nezapisuje.
    /// </summary>
    public IList<InstalaciaKrok> m_Over()
    {
      var lst = new List<InstalaciaKrok>();

      string sOdkial;
      XmlDocument doc;
      try
      {
        doc = m_Podklad(out sOdkial);
      }
      catch (Exception ex)
      {
        lst.Add(m_Krok('!', "podklad", ex.Message));
        return lst;
      }

      p_Verzia = m_Atribut(doc.DocumentElement, "verzia");
      lst.Add(m_Krok(' ',
        "podklad",
        sOdkial + ", verzia " + (p_Verzia.Length == 0 ? "(nezadaná)" : p_Verzia)));

      foreach (string sTab in i_asTabulky)
      {
        if (!m_Existuje(sTab))
        {
          lst.Add(m_Krok('!', sTab, Texty.m_T("tabuľka neexistuje - zakladá ju AddOn")));
          continue;
        }

        int iNach;
        int iZmaz;
        string sKde = m_KdeNaZmazanie(doc, sTab);
        try
        {
          iNach = m_PocetNasich(sTab);
          iZmaz = sKde == null ? 0 : m_Scalar("SELECT COUNT(*) FROM \"" + sTab + "\"" + sKde);
        }
        catch (Exception ex)
        {
          lst.Add(m_Krok('!', sTab, ex.Message));
          continue;
        }

        int iNov = sKde == null ? 0 : m_Riadky(doc, sTab).Count;
        int iCudzich = m_PocetCudzich(sTab);

        // Emptiness is judged over the whole package, matching m_Vykonaj, which then does nothing
        // in any table.
        if (m_JePrazdny(doc))
          lst.Add(m_Krok(' ', sTab, "podklad je prazdny - nerobi sa nic; nasich " + iNach.ToString()
            + " zostava, zakaznikovych " + iCudzich.ToString()));
        else
          lst.Add(m_Krok(iNov == 0 && iZmaz == 0 ? ' ' : '+', sTab,
            Texty.m_T("zmaže sa {0} našich (Code < 0), vloží sa {1}; zákazníkových {2} zostáva", iZmaz, iNov, iCudzich)));
      }
      return lst;
    }

    // ----------------------------------------------------------- zapis

    /// <summary>
    /// Zapise podklad v jednej transakcii. Naplni aj <see cref="p_Verzia"/> verziou podkladu.
    /// </summary>
    public IList<InstalaciaKrok> m_Vykonaj()
    {
      var lst = new List<InstalaciaKrok>();

      string sOdkial;
      // Unlike m_Porovnaj and m_Over, a load or decode error here propagates to the caller.
      XmlDocument doc = m_Podklad(out sOdkial);
      p_Verzia = m_Atribut(doc.DocumentElement, "verzia");

      int iSpolu = 0;
      foreach (string sTab in i_asTabulky)
        iSpolu += m_Riadky(doc, sTab).Count;

      // A package with no rows in any table writes nothing and reports it as a warning step.
      if (iSpolu == 0)
      {
        lst.Add(m_Krok('!', "podklad",
          "je prazdny (" + sOdkial + ") - NEROBI SA NIC. Naplna ho Tools\\SQL\\PRAVIDLA_export_v1.sql."));
        return lst;
      }

      // The transaction opens only after the empty check, so an empty package never starts one.
      // Deletes and inserts in all three tables commit together at the end or roll back together.
      _pr.m_Zacni();
      try
      {
        foreach (string sTab in i_asTabulky)
        {
          if (!m_Existuje(sTab))
          {
            lst.Add(m_Krok('!', sTab, Texty.m_T("tabuľka neexistuje - preskočené")));
            continue;
          }

          string sKde = m_KdeNaZmazanie(doc, sTab);
          if (sKde == null)
          {
            lst.Add(m_Krok('·', sTab, "balík pre túto tabuľku nenesie nič - ponechané bez zmeny"));
            continue;
          }

          int iVzdy = m_Scalar("SELECT COUNT(*) FROM \"" + sTab + "\"" + sKde);
          // Both counts are taken before the DELETE, because afterwards the matched rows are gone.
          // For example, with 12 of our rows of which 9 match the condition, iVzdy is 9 and iPoh
          // is 3 (our rows left in place).
          int iPoh = m_PocetNasich(sTab) - iVzdy;   // nase riadky, ktore podklad nenesie

          // Removes only our rows (Code starting with '-') whose Code, or in @CALLAZA_FEXTSPP1
          // also U_CALLAZA_SPP, appears in the package. Customer rows and our rows the package
          // does not carry stay.
          _pr.m_Prikaz("DELETE FROM \"" + sTab + "\"" + sKde);

          int iNap = 0;
          foreach (XmlElement riadok in m_Riadky(doc, sTab))
          {
            m_Vloz(sTab, riadok);
            iNap++;
          }

          lst.Add(m_Krok('+', sTab, Texty.m_T("zmazaných {0}, vložených {1}, ponechaných našich {2} ({3})", iVzdy, iNap, iPoh, _pr.p_Popis)));
        }

        _pr.m_Skonci(true);
      }
      catch
      {
        // A failing rollback is swallowed so that throw rethrows the original exception with its
        // stack.
        try { _pr.m_Skonci(false); } catch { /* aby nezakryl povodnu vynimku */ }
        throw;
      }
      return lst;
    }

    // ----------------------------------------------------------- pomocne

    private bool m_Existuje(string a_sTab)
    {
      try
      {
        // WHERE 1 = 0 checks the table without reading rows. Any error, such as a missing table or
        // no access, is taken as "does not exist".
        _pr.m_Cislo("SELECT COUNT(*) FROM \"" + a_sTab + "\" WHERE 1 = 0");
        return true;
      }
      catch
      {
        return false;
      }
    }

    private int m_PocetNasich(string a_sTab)
    {
      return m_Scalar("SELECT COUNT(*) FROM \"" + a_sTab + "\"" + c_sKdeNase);
    }

    private int m_PocetCudzich(string a_sTab)
    {
      return m_Scalar("SELECT COUNT(*) FROM \"" + a_sTab + "\" WHERE NOT (\"Code\" LIKE '-%')");
    }

    /// <summary>Číselná hodnota jediného riadku a stĺpca (napr. <c>COUNT</c>).</summary>
    private int m_Scalar(string a_sSql)
    {
      return _pr.m_Cislo(a_sSql);
    }

    /// <summary>
    /// Zmaže všetky naše riadky z tabuľky.
    /// </summary>
    private void m_Zmaz(string a_sTab)
    {
      _pr.m_Prikaz("DELETE FROM \"" + a_sTab + "\"" + c_sKdeNase);
    }

    /// <summary>
    /// Podmienka na zmazanie našich riadkov, ktoré podklad pre tabuľku nesie (podľa <c>Code</c>,
    /// v <c>@CALLAZA_FEXTSPP1</c> aj podľa <c>U_CALLAZA_SPP</c>). <c>null</c>, ak podklad nenesie nič.
    /// </summary>
    private string m_KdeNaZmazanie(XmlDocument a_doc, string a_sTab)
    {
      var lstC = new List<int>();
      var lstS = new List<int>();
      foreach (XmlElement r in m_Riadky(a_doc, a_sTab))
      {
        int iC;
        // Codes that do not parse as integers are left out of the condition. Each value appears
        // once.
        if (int.TryParse(m_PoleRiadku(r, "Code"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iC) && !lstC.Contains(iC))
          lstC.Add(iC);

        if (a_sTab == "@CALLAZA_FEXTSPP1" &&
            int.TryParse(m_PoleRiadku(r, "U_CALLAZA_SPP"), NumberStyles.Integer, CultureInfo.InvariantCulture, out iC) && !lstS.Contains(iC))
          lstS.Add(iC);
      }
      if (lstC.Count == 0 && lstS.Count == 0)
        return null;

      var lst = new List<string>();
      if (lstC.Count > 0)
        // Code je ulozeny ako text.
        lst.Add("\"Code\" IN (" + m_SpojText(lstC) + ")");
      if (lstS.Count > 0)
        lst.Add("COALESCE(CAST(\"U_CALLAZA_SPP\" AS INT), 0) IN (" + m_Spoj(lstS) + ")");

      // The own-rows filter is always ANDed in front, so the ORed parts never reach customer rows.
      // Example: WHERE "Code" LIKE '-%' AND ("Code" IN ('-3') OR COALESCE(...) IN (5)).
      return c_sKdeNase + " AND (" + string.Join(" OR ", lst.ToArray()) + ")";
    }

    private static string m_SpojText(IList<int> a_lst)
    {
      var lst = new List<string>();
      foreach (int iNap in a_lst)
        lst.Add("'" + iNap.ToString(CultureInfo.InvariantCulture) + "'");
      return string.Join(", ", lst.ToArray());
    }

    private static string m_Spoj(IList<int> a_lst)
    {
      var lst = new List<string>();
      foreach (int iNap in a_lst)
        lst.Add(iNap.ToString(CultureInfo.InvariantCulture));
      return string.Join(", ", lst.ToArray());
    }

    /// <summary>Nájde pole riadka podľa mena stĺpca (atribút <c>m</c>), inak <c>null</c>.</summary>
    private XmlElement m_PoleElement(XmlElement a_r, string a_sMeno)
    {
      foreach (var uzol in a_r.ChildNodes)
      {
        var pole = uzol as XmlElement;
        if (pole == null || pole.LocalName != "S")
          continue;
        if (string.Equals(m_Atribut(pole, "m"), a_sMeno, StringComparison.Ordinal))
          return pole;
      }
      return null;
    }

    /// <summary>Text poľa riadka podľa mena stĺpca, inak prázdny.</summary>
    private string m_PoleRiadku(XmlElement a_r, string a_sMeno)
    {
      XmlElement pole = m_PoleElement(a_r, a_sMeno);
      return pole != null ? pole.InnerText : "";
    }

    private static string m_T(string a_sSk)
    {
      return Texty.m_T(a_sSk);
    }

    private static string m_T(string a_sSk, params object[] a_args)
    {
      return Texty.m_T(a_sSk, a_args);
    }

    // ---------------------------------------------------- SQL&XML vysky

    /// <summary>Vloží riadok podkladu do tabuľky; pole s atribútom <c>null</c> sa vloží ako <c>NULL</c>.</summary>
    private void m_Vloz(string a_sTab, XmlElement a_r)
    {
      var lstCols = new List<string>();
      var lstVals = new List<string>();

      foreach (var uzol in a_r.ChildNodes)
      {
        var pole = uzol as XmlElement;
        if (pole == null || pole.LocalName != "S")
          continue;

        string sMeno = m_Atribut(pole, "m");
        if (sMeno.Length == 0)
          continue;

        lstCols.Add("\"" + sMeno.Replace("\"", "") + "\"");
        // The null attribute takes precedence over any text in the field.
        lstVals.Add(pole.HasAttribute("null") ? "NULL" : SqlLiteral.m_Text(pole.InnerText));
      }

      // A row with no named fields issues no command.
      if (lstCols.Count == 0)
        return;

      _pr.m_Prikaz("INSERT INTO \"" + a_sTab + "\" (" + string.Join(", ", lstCols.ToArray()) + ") VALUES (" + string.Join(", ", lstVals.ToArray()) + ")");
    }

    private static bool m_JePrazdny(XmlDocument a_doc)
    {
      foreach (string sTab in i_asTabulky)
        if (m_Riadky(a_doc, sTab).Count > 0)
          return false;
      return true;
    }

    /// <summary>Riadky <c>R</c> z elementov <c>Tabulka</c> s daným menom (atribút <c>meno</c>).</summary>
    private static IList<XmlElement> m_Riadky(XmlDocument a_doc, string a_sTab)
    {
      var lst = new List<XmlElement>();
      if (a_doc.DocumentElement == null)
        return lst;

      foreach (var uzol in a_doc.DocumentElement.ChildNodes)
      {
        var tab = uzol as XmlElement;
        if (tab == null || tab.LocalName != "Tabulka")
          continue;
        // The table name matches case-insensitively. Rows from several Tabulka elements with the
        // same name are joined in document order.
        if (!string.Equals(m_Atribut(tab, "meno"), a_sTab, StringComparison.OrdinalIgnoreCase))
          continue;

        foreach (var r in tab.ChildNodes)
        {
          var riadok = r as XmlElement;
          if (riadok != null && riadok.LocalName == "R")
            lst.Add(riadok);
        }
      }
      return lst;
    }

    private static string m_Atribut(XmlElement a_e, string a_sMeno)
    {
      // A missing attribute or element yields empty text, so callers check Length instead of null.
      return a_e == null ? "" : (a_e.GetAttribute(a_sMeno) ?? "").Trim();
    }

    private static InstalaciaKrok m_Krok(char a_cZnak, string a_sCo, string a_sText)
    {
      return new InstalaciaKrok { p_Znak = a_cZnak, p_Co = a_sCo, p_Text = a_sText };
    }
  }
}
