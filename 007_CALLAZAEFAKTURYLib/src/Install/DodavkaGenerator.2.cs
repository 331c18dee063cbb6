/*
 * Builds a delivery package of courier API configuration straight from a live database, and can
 * record that package as a released version. m_Priprav first calls m_ZarucStrukturu, then reads
 * the source tables from parent to child: couriers, web services, parameters, scenarios,
 * sequences, the error table and finally SqlResources. Each later step filters its rows by IDs
 * collected in an earlier one. Rows are grouped per courier name into postman objects, and each
 * row is marked new or changed by comparing checksums with the tracking values that m_Citaj merges
 * in from KurierAPIEvidencia. m_Vydaj writes a prepared result to the tracking table and
 * KurierAPIVerzie in one transaction, and m_Verzie, m_Skript and m_Rozdiel read released versions
 * back. Every statement uses the one connection given to the constructor, which is opened on
 * demand and never closed here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Install
{
  /// <summary>Vyrobi modulovu dodavku priamo zo zivej databazy.
  ///
  ///   strukturu  zaistuje m_ZarucStrukturu - evidencne tabulky zaklada a doplna idempotentne,
  ///   data       zapisuje m_Vydaj.</summary>
  public class DodavkaGenerator
  {
    /// <summary>
    /// Shared by every query and command; each method opens it when it is not open and leaves it
    /// open afterwards.
    /// </summary>
    private readonly IDbConnection _con;
    /// <summary>
    /// Trimmed name of the configuration database. Empty means table names stay unqualified, so
    /// they resolve in whatever database the connection currently points at.
    /// </summary>
    private readonly string _sDb;

    // nazvy tabuliek v DF_Common
    public const string c_sKurier = "KurierAPI";
    public const string c_sWebServis = "KurierAPIWebServis";
    public const string c_sParameter = "KurierAPIParameter";
    public const string c_sScenar = "KurierAPIScenar";
    public const string c_sSekvencia = "KurierAPISekvencia";
    public const string c_sChybnik = "KurierAPIChybnik";
    public const string c_sResources = "SqlResources";
    /// <summary>
    /// KurierAPIVerzie and KurierAPIProd are created by m_ZarucStrukturu when missing, while the
    /// tables named above must already exist.
    /// </summary>
    public const string c_sVerzie = "KurierAPIVerzie";
    public const string c_sProd = "KurierAPIProd";

    /// <param name="a_con">spojenie na DF_Common.</param>
    /// <param name="a_sCommonDb">nazov DF_Common. Prazdny = ta databaza, na ktoru je spojenie priamo nastavene.</param>
    public DodavkaGenerator(IDbConnection a_con, string a_sCommonDb)
    {
      // A null connection is rejected at once, so later methods never need to check it.
      if (a_con == null) throw new ArgumentNullException("a_con");
      _con = a_con;
      // A null database name is treated like an empty one, which means the connection's current
      // database.
      _sDb = (a_sCommonDb ?? "").Trim();
      // These defaults can be replaced by callers. A null exclusion list still excludes empty
      // courier names, and a null sensitive list marks no parameter as sensitive.
      p_Vynechat = new string[] { "TTT" };
      p_Citlive = new string[] { "AccountId", "ApiToken", "User", "Password", "OrgId", "ClientId", "ClientSecret" };
    }

    /// <summary>Kurieri, ktori sa nepreniesu.</summary>
    public string[] p_Vynechat { get; set; }

    /// <summary>Rezim, ktory sa prenasa.</summary>
    public string p_Mod { get; set; }

    /// <summary>Nazvy parametrov s citlivymi udajmi. Kde je hodnota skutocna (nezacina '%%'),
    /// do dodavky nejde.</summary>
    public string[] p_Citlive { get; set; }

    /// <summary>Ci ma prenos pokracovat aj pri chybach.</summary>
    public bool p_IgnorujChyby { get; set; }

    /// <summary>Ak je evidencia skutocne v inej DB nez DB dodavky/prod, tu je jej nazov.</summary>
    public string p_DbEvidencia { get; set; }

    // ------------------------------------------------------------------ generovanie

    /// <summary>Vyrobi dodavku.</summary>
    public DodavkaVysledok m_Priprav()
    {
      DodavkaVysledok l_res = new DodavkaVysledok();
      // The structure check throws when any of the seven source tables is missing, so nothing is
      // read from a database of the wrong shape. Its messages go into p_Struktura.
      m_ZarucStrukturu(l_res.p_Struktura);

      // This is null when no version has been released yet or the version table is missing. Null
      // marks a first delivery and makes every row count in p_ZmenenychPodlaUpd.
      DateTime? l_dtPosledna = m_DatumPoslednejVerzie();
      l_res.p_PrvaDodavka = (l_dtPosledna == null);

      // Column lists are read once and reused for every row that m_Pridaj adds.
      Dictionary<string, List<string>> l_dicStlpce = m_Stlpce();
      // l_dicKurier maps a courier ID to its name-and-mode key, used as the parent key of
      // children. l_dicNazov maps the ID to the bare name, which selects the postman.
      Dictionary<int, string> l_dicKurier = new Dictionary<int, string>();
      Dictionary<int, string> l_dicNazov = new Dictionary<int, string>();
      // Postmen are found by courier name without regard to case, so "ABC" and "abc" share one
      // postman.
      Dictionary<string, DodavkaPostar> l_dicPostar = new Dictionary<string, DodavkaPostar>(StringComparer.OrdinalIgnoreCase);

      // 1) kurieri
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sKurier, null))
      {
        // Null names become empty, and m_JeVynechany treats an empty name as excluded, so it is
        // listed as an empty entry.
        string l_sKurier = Dodavka.m_Text(m_Val(l_dr, "Kurier")) ?? "";
        l_sKurier = l_sKurier.Trim();
        if (m_JeVynechany(l_sKurier))
        {
          if (!l_res.p_Vynechani.Contains(l_sKurier)) l_res.p_Vynechani.Add(l_sKurier);
          continue;
        }

        string l_sMod = Dodavka.m_Text(m_Val(l_dr, "Mod"));
        // A courier outside the requested mode is listed with its mode in parentheses, for example
        // "X (TEST)", or "X (bez rezimu)" when the mode is empty.
        if (!m_JeVRezime(l_sMod))
        {
          string l_sVynechan = l_sKurier + " (" + (string.IsNullOrEmpty(l_sMod) ? "bez rezimu" : l_sMod) + ")";
          if (!l_res.p_Vynechani.Contains(l_sVynechan)) l_res.p_Vynechani.Add(l_sVynechan);
          continue;
        }

        // If two couriers share an ID, the later one overwrites both maps, but both rows are still
        // added to the package.
        int l_nId = m_Int(m_Val(l_dr, "ID"));
        string l_sKluc = Dodavka.m_Kluc(l_sKurier, l_sMod);
        l_dicKurier[l_nId] = l_sKluc;
        l_dicNazov[l_nId] = l_sKurier;
        // Courier rows have no parent and no reference key.
        m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sKurier, l_dr, l_sKluc, null, null, l_sKurier, l_dtPosledna);
      }

      // The early return leaves a result with no postmen. It holds only the structure messages,
      // the excluded list and this warning.
      if (l_dicKurier.Count == 0)
      {
        l_res.p_Varovania.Add("V KurierAPI nie je ziadny kurier, ktory by sa mal preniest.");
        return l_res;
      }

      // 3) webservisy patriace kurierom
      Dictionary<int, string> l_dicWs = new Dictionary<int, string>();
      Dictionary<int, string> l_dicWsKurier = new Dictionary<int, string>();
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sWebServis, null))
      {
        // m_Int turns a null or unconvertible ID into 0, so such a web service is kept only if
        // some kept courier's ID also reads as 0.
        int l_nKurier = m_Int(m_Val(l_dr, "ID_KurierAPI"));
        if (!l_dicKurier.ContainsKey(l_nKurier)) continue;        // webservis kuriera mimo modulu - neriesime

        int l_nId = m_Int(m_Val(l_dr, "ID"));
        string l_sKurierKluc = l_dicNazov[l_nKurier];
        // A web service is identified by its Druh and Path, not by its database ID.
        string l_sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(l_dr, "Druh")), Dodavka.m_Text(m_Val(l_dr, "Path")));
        l_dicWs[l_nId] = l_sKluc;
        l_dicWsKurier[l_nId] = l_sKurierKluc;
        // The parent key is the courier's name-and-mode key, but the postman is picked by the bare
        // name, so all of a courier's rows share one postman.
        DodavkaZaznam l_zWs = m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sWebServis, l_dr, l_sKluc, l_dicKurier[l_nKurier], null, l_sKurierKluc, l_dtPosledna);
        l_zWs.p_IdRodica = l_nKurier;
      }

      // l_dicKody collects the SqlResources codes that kept rows refer to. A value stays false
      // until m_PridajResources finds the code. l_lstSqlPar holds courier-wide parameters whose
      // addition is postponed to that step.
      Dictionary<string, bool> l_dicKody = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
      List<Dictionary<string, object>> l_lstSqlPar = new List<Dictionary<string, object>>();

      // 4) parametre webservisov
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sParameter, null))
      {
        int l_nWs = m_Int(m_Val(l_dr, "ID_KurierAPIWebServis"));
        if (!l_dicWs.ContainsKey(l_nWs))
        {
          // parameter celeho kuriera (ID_KurierAPIWebServis = 0) s dotazom v SqlResources sa prenasa
          // az v m_PridajResources
          if (l_nWs <= 0 && m_MaKod(m_Val(l_dr, "SqlResources_Code"))) l_lstSqlPar.Add(l_dr);
          continue;
        }

        string l_sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(l_dr, "Nazov")));
        // The raw column value is recorded here. m_PridajResources later reads the filtered
        // p_Hodnoty instead, so the two can differ for columns Dodavka keeps out of the delivery.
        m_ZbierKod(l_dicKody, m_Val(l_dr, "SqlResources_Code"));
        m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sParameter, l_dr, l_sKluc, l_dicWs[l_nWs], null, l_dicWsKurier[l_nWs], l_dtPosledna).p_IdRodica = l_nWs;
      }

      // 5) scenare patriace kurierom
      Dictionary<int, string> l_dicScenar = new Dictionary<int, string>();
      Dictionary<int, string> l_dicScenarKurier = new Dictionary<int, string>();
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sScenar, null))
      {
        // As with web services, a scenario belongs to the package only when its courier ID was
        // kept.
        int l_nKurier = m_Int(m_Val(l_dr, "ID_KurierAPI"));
        if (!l_dicKurier.ContainsKey(l_nKurier)) continue;
        int l_nId = m_Int(m_Val(l_dr, "ID"));
        string l_sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(l_dr, "Nazov")));
        l_dicScenar[l_nId] = l_sKluc;
        l_dicScenarKurier[l_nId] = l_dicNazov[l_nKurier];
        m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sScenar, l_dr, l_sKluc, l_dicKurier[l_nKurier], null, l_dicNazov[l_nKurier], l_dtPosledna).p_IdRodica = l_nKurier;
      }

      // 6) sekvencie scenarov
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sSekvencia, null))
      {
        int l_nScenar = m_Int(m_Val(l_dr, "ID_KurierAPIScenar"));
        // Sequences of scenarios that were dropped are dropped as well, with no warning.
        if (!l_dicScenar.ContainsKey(l_nScenar)) continue;

        string l_sKluc = Dodavka.m_Kluc(Dodavka.m_Text(m_Val(l_dr, "KrokVolania")));
        int l_nWs = m_Int(m_Val(l_dr, "ID_KurierAPIWebServis"));
        string l_sOdkaz = null;
        // A web service ID of 0 means the step refers to no web service. A positive ID outside the
        // kept services raises a warning, but the row is still added, without a reference key.
        if (l_nWs > 0)
        {
          if (l_dicWs.ContainsKey(l_nWs))
            l_sOdkaz = l_dicWs[l_nWs];
          else
            l_res.p_Varovania.Add("KurierAPISekvencia " + l_sKluc + " odkazuje na webservis ID " + l_nWs + ", ktory k ziadnemu prenasanemu kurierovi nepatri.");
        }
        // Sequences store the code in Code_SqlResources, while parameters use SqlResources_Code.
        // m_PridajResources checks both column names.
        m_ZbierKod(l_dicKody, m_Val(l_dr, "Code_SqlResources"));
        DodavkaZaznam l_z = m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sSekvencia, l_dr, l_sKluc, l_dicScenar[l_nScenar], l_sOdkaz, l_dicScenarKurier[l_nScenar], l_dtPosledna);
        l_z.p_IdRodica = l_nScenar;
        // p_IdOdkazu is set only when the reference resolved, so the XML never carries an
        // unresolved reference ID.
        if (l_sOdkaz != null) l_z.p_IdOdkazu = l_nWs;
      }

      // 7) chybnik: spolocny (* alebo 999) alebo patriaci prenasanemu kurierovi
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sChybnik, null))
      {
        string l_sKurier = (Dodavka.m_Text(m_Val(l_dr, "Kurier")) ?? "").Trim();
        // Shared rows ("*" or "999") are kept whatever the exclusions, and they go to a postman
        // with that literal name.
        bool l_bSpolocny = (l_sKurier == "*" || l_sKurier == "999");
        if (!l_bSpolocny && m_JeVynechany(l_sKurier)) continue;
        // Any other row must name a kept courier. The match ignores case, so row "abc" is kept
        // when courier "ABC" is.
        if (!l_bSpolocny && !m_JeZnamy(l_dicNazov, l_sKurier)) continue;

        // The key has three parts: courier, operation and order.
        string l_sKluc = Dodavka.m_Kluc(l_sKurier, Dodavka.m_Text(m_Val(l_dr, "Operacia")), Dodavka.m_Text(m_Val(l_dr, "Poradie")));
        m_Pridaj(l_res, l_dicPostar, l_dicStlpce, c_sChybnik, l_dr, l_sKluc, null, null, l_sKurier, l_dtPosledna);
      }

      // 7.5) SqlResources podla pouzitych kodov
      if (l_dicKody.Count > 0 || l_lstSqlPar.Count > 0)
        m_PridajResources(l_res, l_dicPostar, l_dicStlpce, l_dicKody, l_lstSqlPar, l_dtPosledna);

      // 8) postar ide, ked ma zmenene alebo nove riadky
      foreach (DodavkaPostar l_pPostar in l_res.p_Postari)
        l_pPostar.p_Ide = (l_pPostar.p_Zmenenych > 0 || l_pPostar.p_Novych > 0);

      // 8.5) kontrola kolizii klucov
      m_OverKluce(l_res);

      return l_res;
    }

    /// <summary>Varuje pred klucom, ktory sa v jednom postarovi opakuje.</summary>
    private static void m_OverKluce(DodavkaVysledok a_res)
    {
      // Counts each composite key across all postmen, ignoring case.
      Dictionary<string, int> l_dic = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
      foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
      {
        foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
        {
          // The separator joins courier, table, parent key and key, and Split later returns them
          // in that order as indexes 0 to 3. A null part becomes an empty string, so a missing
          // parent has length 0.
          string l_sKluc = l_pPostar.p_Kurier + "\x1" + l_zZaz.p_Tabulka + "\x1" +
                           l_zZaz.p_KlucRodica + "\x1" + l_zZaz.p_Kluc;
          int l_nPocet;
          l_dic[l_sKluc] = l_dic.TryGetValue(l_sKluc, out l_nPocet) ? l_nPocet + 1 : 1;
        }
      }
      foreach (KeyValuePair<string, int> l_par in l_dic)
      {
        // Only keys seen two or more times raise a warning. The result is not turned into an
        // error.
        if (l_par.Value < 2) continue;
        string[] l_arr = l_par.Key.Split('\x1');
        a_res.p_Varovania.Add("Kluc sa opakuje " + l_par.Value + "x: " + l_arr[1] + "  kluc '" + l_arr[3] + "'" +
          (l_arr[2].Length == 0 ? "" : "  rodic '" + l_arr[2] + "'") + "  (kurier " + l_arr[0] + "). " +
          "Dodavku to nerozbije - deti sa vesaju podla ID. Chyba by to bolo len u zakaznika, ktory uz taky riadok ma bez CALLAZA_UID.");
      }
    }

    /// <summary>Prida riadok do dodavky a rovno rozpozna, co z neho je.</summary>
    private DodavkaZaznam m_Pridaj(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dicPostar, Dictionary<string, List<string>> a_dicStlpce, string a_sTab, Dictionary<string, object> a_dr, string a_sKluc, string a_sKlucRodica, string a_sKlucOdkazu, string a_sKurier, DateTime? a_dtPosledna)
    {
      DodavkaZaznam l_z = new DodavkaZaznam();
      l_z.p_Tabulka = a_sTab;
      l_z.p_Kluc = a_sKluc;
      l_z.p_KlucRodica = a_sKlucRodica;
      l_z.p_KlucOdkazu = a_sKlucOdkazu;
      l_z.p_Kurier = a_sKurier;

      object l_oUid = m_Val(a_dr, "CALLAZA_UID");
      // The UID is taken only when the merged value really is a Guid. Anything else leaves
      // Guid.Empty, which makes the row count as new.
      if (l_oUid != null && l_oUid != DBNull.Value && l_oUid is Guid) l_z.p_Uid = (Guid)l_oUid;
      // ID and Code are kept so m_Zapis can find the tracking row: by Code for SqlResources and by
      // ID for every other table.
      l_z.p_IdZdroja = m_Int(m_Val(a_dr, "ID"));
      l_z.p_KodZdroja = Dodavka.m_Text(m_Val(a_dr, "Code"));

      List<string> l_lstStlpce;
      // A table with no known columns produces a record with no values, but the record is still
      // counted.
      if (!a_dicStlpce.TryGetValue(a_sTab, out l_lstStlpce)) l_lstStlpce = new List<string>();

      foreach (string l_sStlpec in l_lstStlpce)
      {
        // Columns that Dodavka keeps out of the delivery are neither stored nor included in the
        // checksum.
        if (Dodavka.m_JeMimoDodavky(l_sStlpec)) continue;

        // citliva skutocna hodnota do dodavky nejde
        if (m_JeCitlivy(a_sTab, l_sStlpec, a_dr)) continue;

        // Values are kept as text under their column names, and that text is what goes into the
        // XML.
        l_z.p_Hodnoty[l_sStlpec] = Dodavka.m_Text(m_Val(a_dr, l_sStlpec));
      }
      // The checksum covers only the values collected above, so withheld sensitive values and
      // excluded columns never change it.
      l_z.p_Suma = Dodavka.m_Sucet(l_z);

      string l_sSumaStara = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Suma"));
      l_z.p_SumaStara = l_sSumaStara;
      l_z.p_VerziaStara = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Verzia"));
      // A row is new when it has no UID or no stored sum. It is changed only when the stored sum
      // matches neither checksum form. Example: UID present, stored "A", current form "B", second
      // form "A" gives neither new nor changed.
      bool l_bNovy = (l_z.p_Uid == Guid.Empty || string.IsNullOrEmpty(l_sSumaStara));
      bool l_bZmenene = !l_bNovy &&
        !string.Equals(l_sSumaStara, l_z.p_Suma, StringComparison.Ordinal) &&
        !string.Equals(l_sSumaStara, Dodavka.m_Sucet(l_z, 2), StringComparison.Ordinal);

      // The postman is chosen by courier name, and an empty name becomes "?".
      DodavkaPostar l_pPostar = m_Postar(a_res, a_dicPostar, a_sKurier);
      l_pPostar.p_Zaznamy.Add(l_z);
      // Each row increments at most one of the two counters.
      if (l_bNovy) l_pPostar.p_Novych++;
      else if (l_bZmenene) l_pPostar.p_Zmenenych++;

      // novsi Upd riadku ako posledna verzia znamena, ze riadok nie je v produkcnom stave
      if (a_dtPosledna != null)
      {
        // Rows updated after the last release are counted. A value that is not a DateTime never
        // counts, while with no release every row counts.
        object l_oUpd = m_Val(a_dr, "Upd");
        if (l_oUpd is DateTime && (DateTime)l_oUpd > a_dtPosledna.Value) l_pPostar.p_ZmenenychPodlaUpd++;
      }
      else l_pPostar.p_ZmenenychPodlaUpd++;

      // The first non-empty version seen in this postman is kept. Rows arrive in read order, so
      // this is the first version found, not the highest.
      string l_sVerzia = Dodavka.m_Text(m_Val(a_dr, "CALLAZA_Verzia"));
      if (!string.IsNullOrEmpty(l_sVerzia) && string.IsNullOrEmpty(l_pPostar.p_PoslednaVerzia))
        l_pPostar.p_PoslednaVerzia = l_sVerzia;

      return l_z;
    }

    /// <summary>
    /// These query codes are always wanted, even though no row refers to them. Each goes to the "*"
    /// postman unless some courier already uses it.
    /// </summary>
    private static readonly string[] c_arrDotazyBezOdkazu = new string[] { "SelectScenar", "InsertApiItem", "UpdateApiItem", "SelectPocetZazApi", "SelectOrganizationSFT", "SelectOrgIdSFT", "SelectXmlFLW" };

    /// <summary>Prida pouzite riadky SqlResources do postarov, ktori ich pouzivaju.</summary>
    private void m_PridajResources(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dicPostar, Dictionary<string, List<string>> a_dicStlpce, Dictionary<string, bool> a_dicKody, List<Dictionary<string, object>> a_lstSqlPar, DateTime? a_dtPosledna)
    {
      // Maps each SqlResources code to the courier names whose kept rows use it.
      Dictionary<string, List<string>> l_dicKurieri = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);

      // pouzitie kodov podla uz zaradenych zaznamov
      foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
      {
        foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
        {
          // Both column spellings are scanned, because parameters and sequences name the code
          // column differently.
          m_Pouziva(l_dicKurieri, l_zZaz, "SqlResources_Code", l_pPostar.p_Kurier);
          m_Pouziva(l_dicKurieri, l_zZaz, "Code_SqlResources", l_pPostar.p_Kurier);
        }
      }

      // Fixed codes are added as not yet found and, when unused, are assigned to the "*" postman
      // only.
      foreach (string l_sKod in c_arrDotazyBezOdkazu)
      {
        if (!a_dicKody.ContainsKey(l_sKod)) a_dicKody[l_sKod] = false;
        if (!l_dicKurieri.ContainsKey(l_sKod)) l_dicKurieri[l_sKod] = new List<string>(new string[] { "*" });
      }

      List<string> l_lstChybaju = new List<string>();
      foreach (Dictionary<string, object> l_dr in m_Citaj(c_sResources, null))
      {
        string l_sKod = (Dodavka.m_Text(m_Val(l_dr, "Code")) ?? "").Trim();
        // Rows whose code nobody asked for are skipped. Found codes are marked true, so they drop
        // out of the final warning.
        if (l_sKod.Length == 0 || !a_dicKody.ContainsKey(l_sKod)) continue;
        a_dicKody[l_sKod] = true;

        List<string> l_lstKurieri;
        // A wanted code that no postman uses is marked found but not added anywhere.
        if (!l_dicKurieri.TryGetValue(l_sKod, out l_lstKurieri)) continue;
        foreach (string l_sKurier in l_lstKurieri)
        {
          // A resource row is added once for each courier that uses it. m_OverKluce keys include
          // the courier, so these copies are not reported as duplicates.
          m_Pridaj(a_res, a_dicPostar, a_dicStlpce, c_sResources, l_dr, Dodavka.m_Kluc(l_sKod), null, null, l_sKurier, a_dtPosledna);
        }
      }

      if (a_lstSqlPar != null)
      {
        foreach (Dictionary<string, object> l_dr in a_lstSqlPar)
        {
          string l_sKod = (Dodavka.m_Text(m_Val(l_dr, "SqlResources_Code")) ?? "").Trim();
          List<string> l_lstKurieri;
          // A courier-wide parameter is added only when its code is already used by a kept row or
          // is a fixed code. It is then copied into every postman that uses that code.
          if (!l_dicKurieri.TryGetValue(l_sKod, out l_lstKurieri)) continue;
          // These rows have no parent. Their key joins the code and the parameter name, and they
          // stay in the KurierAPIParameter table.
          string l_sKlucRodica = Dodavka.m_Kluc(l_sKod, Dodavka.m_Text(m_Val(l_dr, "Nazov")));
          foreach (string l_sKurier in l_lstKurieri)
            m_Pridaj(a_res, a_dicPostar, a_dicStlpce, c_sParameter, l_dr, l_sKlucRodica, null, null, l_sKurier, a_dtPosledna);
        }
      }

      // Every wanted code without a SqlResources row, fixed codes included, is listed in a single
      // warning.
      foreach (KeyValuePair<string, bool> l_par in a_dicKody)
        if (!l_par.Value) l_lstChybaju.Add(l_par.Key);
      if (l_lstChybaju.Count > 0)
        a_res.p_Varovania.Add("V SqlResources chybaju dotazy, na ktore sa konfiguracia odkazuje: " + string.Join(", ", l_lstChybaju.ToArray()));
    }

    /// <summary>
    /// Records the courier as a user of the code held in the given column. Missing, empty or blank
    /// values are ignored, and each courier is listed once per code.
    /// </summary>
    private static void m_Pouziva(Dictionary<string, List<string>> a_dic, DodavkaZaznam a_z, string a_sStlpec, string a_sKurier)
    {
      string l_s;
      if (!a_z.p_Hodnoty.TryGetValue(a_sStlpec, out l_s)) return;
      if (string.IsNullOrEmpty(l_s)) return;
      l_s = l_s.Trim();
      if (l_s.Length == 0) return;

      List<string> l_lst;
      if (!a_dic.TryGetValue(l_s, out l_lst)) { l_lst = new List<string>(); a_dic[l_s] = l_lst; }
      if (!l_lst.Contains(a_sKurier)) l_lst.Add(a_sKurier);
    }

    /// <summary>
    /// Returns the postman for a courier, creating it on first use. New postmen are appended in
    /// first-use order, and that order becomes the order in the XML.
    /// </summary>
    private static DodavkaPostar m_Postar(DodavkaVysledok a_res, Dictionary<string, DodavkaPostar> a_dic, string a_sKurier)
    {
      string l_sKluc = string.IsNullOrEmpty(a_sKurier) ? "?" : a_sKurier;
      DodavkaPostar l_p;
      if (a_dic.TryGetValue(l_sKluc, out l_p)) return l_p;

      l_p = new DodavkaPostar();
      l_p.p_Kurier = l_sKluc;
      a_dic[l_sKluc] = l_p;
      a_res.p_Postari.Add(l_p);
      return l_p;
    }

    // ------------------------------------------------------------------ struktura

    private static readonly string[] c_arrEvidencia = new string[]
    {
      "CALLAZA_UID", "CALLAZA_Verzia", "CALLAZA_Zmena", "CALLAZA_Suma"
    };

    /// <summary>
    /// Columns that KurierAPIVerzie needs besides ID. Missing ones are added with the types from
    /// m_TypVerzie.
    /// </summary>
    private static readonly string[] c_arrVerzie = new string[]
    {
      "Verzia", "Vydane", "Vydal", "Popis", "Kurieri", "Skript", "SkriptSuma"
    };

    /// <summary>
    /// Source tables that must exist. m_PrenesEvidenciu also iterates over them.
    /// </summary>
    private static readonly string[] c_arrTabulky = new string[]
    {
      "KurierAPI", "KurierAPIWebServis", "KurierAPIParameter", "KurierAPIScenar", "KurierAPISekvencia", "KurierAPIChybnik", "SqlResources"
    };

    /// <summary>Doplni stlpce, ktore v databaze chybaju, a zalozi KurierAPIVerzie, KurierAPIProd
    /// a KurierAPIEvidencia, ak tam nie su.</summary>
    public bool m_ZarucStrukturu(IList<string> a_lstHlasenia)
    {
      // Callers may pass null to ignore the messages, which then go into a local list.
      if (a_lstHlasenia == null) a_lstHlasenia = new List<string>();
      bool l_bZalozene = false;
      // Only the seven source tables in the configuration database are listed. A table that is
      // absent simply has no entry.
      Dictionary<string, List<string>> l_dicStlpce = m_Stlpce();

      foreach (string l_sTab in c_arrTabulky)
      {
        if (!l_dicStlpce.ContainsKey(l_sTab))
          throw new Exception("V databaze " + (_sDb.Length == 0 ? "(aktualnej)" : _sDb) + " nie je tabulka " + l_sTab + ". Toto nie je DF_Common.");
      }

      // Looks in the tracking database, which is p_DbEvidencia when set and the configuration
      // database otherwise.
      if (!m_JeTabulka(c_sVerzie, true))
      {
        // Verzia is unique, so releasing an existing version number fails in m_ZapisVerziu and
        // rolls back the whole release.
        m_Vykonaj(
          "CREATE TABLE " + m_DbEvid() + "[KurierAPIVerzie] (" +
          " [ID] INT IDENTITY(1,1) NOT NULL," +
          " [Verzia] " + m_TypVerzie("Verzia") + " NOT NULL," +
          " [Vydane] " + m_TypVerzie("Vydane") + " NOT NULL," +
          " [Vydal] " + m_TypVerzie("Vydal") + " NULL," +
          " [Popis] " + m_TypVerzie("Popis") + " NULL," +
          " [Kurieri] " + m_TypVerzie("Kurieri") + " NULL," +
          " [Skript] " + m_TypVerzie("Skript") + " NULL," +
          " [SkriptSuma] " + m_TypVerzie("SkriptSuma") + " NULL," +
          " CONSTRAINT PK_KurierAPIVerzie PRIMARY KEY ([ID])," +
          " CONSTRAINT UQ_KurierAPIVerzie_Ver UNIQUE ([Verzia]))");
        a_lstHlasenia.Add("zalozena tabulka KurierAPIVerzie");
        l_bZalozene = true;
      }
      else
      {
        List<string> l_lstStlpceVerzie = m_StlpceTabulky(c_sVerzie, true);
        // A missing ID column is only reported and not added. m_Verzie then selects 0 as the ID.
        if (!m_Obsahuje(l_lstStlpceVerzie, "ID"))
          a_lstHlasenia.Add("KurierAPIVerzie nemá stĺpec ID (identity). Doplní ho Tools\\SQL\\KURIERAPIVERZIE_ID_v1.sql - tabuľka sa musí prestavať, ALTER na to nestačí.");
        foreach (string l_sStlpec in c_arrVerzie)
        {
          if (m_Obsahuje(l_lstStlpceVerzie, l_sStlpec)) continue;
          // Added columns are always nullable, even those that CREATE TABLE declares NOT NULL.
          m_Vykonaj("ALTER TABLE " + m_DbEvid() + "[KurierAPIVerzie] ADD [" + l_sStlpec + "] " + m_TypVerzie(l_sStlpec) + " NULL");
          a_lstHlasenia.Add("doplneny stlpec KurierAPIVerzie." + l_sStlpec);
          l_bZalozene = true;
        }
      }

      // KurierAPIProd - co sa pri vydani meni TEST -> PROD
      if (!m_JeTabulka(c_sProd, true))
      {
        // Overene defaults to 'N' for each new row.
        m_Vykonaj(
          "CREATE TABLE " + m_DbEvid() + "[KurierAPIProd] (" +
          " [ID] INT IDENTITY(1,1) NOT NULL," +
          " [Tabulka] NVARCHAR(50) NOT NULL," +
          " [IDRiadku] INT NOT NULL," +
          " [Stlpec] NVARCHAR(50) NOT NULL," +
          " [Stara] NVARCHAR(MAX) NULL," +
          " [Nova] NVARCHAR(MAX) NULL," +
          " [Overene] NCHAR(1) NOT NULL CONSTRAINT DF_KurierAPIProd_Overene DEFAULT N'N'," +
          " [Popis] NVARCHAR(254) NULL," +
          " [Upd] DATETIME NULL," +
          " CONSTRAINT PK_KurierAPIProd PRIMARY KEY ([ID]))");
        a_lstHlasenia.Add("zalozena tabulka KurierAPIProd (co sa meni TEST -> PROD)");
        l_bZalozene = true;
      }

      // Evidencia dodavky: UK je na (Tabulka, IDRiadku) a (Tabulka, Kod)
      if (!m_JeTabulka("KurierAPIEvidencia", true))
      {
        // Holds the tracking values of every source row outside the source tables themselves.
        m_Vykonaj(
          "CREATE TABLE " + m_DbEvid() + "[KurierAPIEvidencia] (" +
          " [ID] INT IDENTITY(1,1) NOT NULL," +
          " [Tabulka] NVARCHAR(50) NOT NULL," +
          " [IDRiadku] INT NULL," +
          " [Kod] NVARCHAR(100) NULL," +
          " [CALLAZA_UID] " + m_TypStlpca("CALLAZA_UID") + " NULL," +
          " [CALLAZA_Verzia] " + m_TypStlpca("CALLAZA_Verzia") + " NULL," +
          " [CALLAZA_Zmena] " + m_TypStlpca("CALLAZA_Zmena") + " NULL," +
          " [CALLAZA_Suma] " + m_TypStlpca("CALLAZA_Suma") + " NULL," +
          " CONSTRAINT PK_KurierAPIEvidencia PRIMARY KEY ([ID]))");
        // Filtered unique indexes allow one tracking row per (Tabulka, IDRiadku) for tables keyed
        // by ID and one per (Tabulka, Kod) for SqlResources. Rows with a null key column are left
        // out of the matching index.
        m_Vykonaj(
          "CREATE UNIQUE INDEX UQ_KurierAPIEvidencia_Id" +
          "    ON " + m_DbEvid() + "[KurierAPIEvidencia]" +
          "       ([Tabulka], [IDRiadku]) WHERE [IDRiadku] IS NOT NULL");
        m_Vykonaj(
          "CREATE UNIQUE INDEX UQ_KurierAPIEvidencia_Kod" +
          "    ON " + m_DbEvid() + "[KurierAPIEvidencia]" +
          "       ([Tabulka], [Kod]) WHERE [Kod] IS NOT NULL");
        a_lstHlasenia.Add("zalozena tabulka KurierAPIEvidencia");
        // The move runs only in the call that created the table, so it happens once. It uses the
        // column lists read before the table existed.
        m_PrenesEvidenciu(a_lstHlasenia, l_dicStlpce);
        l_bZalozene = true;
      }

      // True when a table or column was created. The missing-ID message alone does not set it.
      return l_bZalozene;
    }

    /// <summary>Jednorazovo prenesie starsie evidencne stlpce (CALLAZA_UID/CALLAZA_Verzia/CALLAZA_Zmena/CALLAZA_Suma)
    /// z riadkov tabuliek do KurierAPIEvidencia.</summary>
    private void m_PrenesEvidenciu(IList<string> a_lstHlasenia, Dictionary<string, List<string>> a_dicStlpce)
    {
      // Tables are handled one at a time, each with its own INSERT.
      foreach (string l_sTab in c_arrTabulky)
      {
        List<string> l_lstStlpce;
        if (!a_dicStlpce.TryGetValue(l_sTab, out l_lstStlpce)) continue;

        bool l_bPlne = true;
        foreach (string l_sStlpec in Dodavka.c_arrCallaza)
          if (!m_Obsahuje(l_lstStlpce, l_sStlpec)) { l_bPlne = false; break; }
        // Only tables that still carry all the tracking columns named in Dodavka.c_arrCallaza are
        // copied.
        if (!l_bPlne) continue;

        // SqlResources rows are keyed by Code and the rest by ID, which matches m_Zapis and
        // m_PriraEvidenciu.
        bool l_bSystem = string.Equals(l_sTab, c_sResources, StringComparison.OrdinalIgnoreCase);
        // Reads from the configuration database and writes to the tracking database. Rows with
        // neither a UID nor a sum are not copied.
        m_Vykonaj(
          "INSERT INTO " + m_DbEvid() + "[KurierAPIEvidencia]" +
          "   (Tabulka, IDRiadku, Kod, CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma)" +
          " SELECT '" + l_sTab + "'," + (l_bSystem ? " NULL, X.[Code]," : " X.[ID], NULL,") +
          "        X.CALLAZA_UID, X.CALLAZA_Verzia, X.CALLAZA_Zmena, X.CALLAZA_Suma" +
          "   FROM " + m_Db() + "[" + l_sTab + "] X WITH (NOLOCK)" +
          "  WHERE X.CALLAZA_UID IS NOT NULL OR X.CALLAZA_Suma IS NOT NULL");
        a_lstHlasenia.Add("evidencia prenesena z " + l_sTab);
      }
    }

    /// <summary>
    /// SQL types of the tracking columns. Any other name throws.
    /// </summary>
    private static string m_TypStlpca(string a_sStlpec)
    {
      switch (a_sStlpec)
      {
        case "CALLAZA_UID": return "UNIQUEIDENTIFIER";
        case "CALLAZA_Verzia": return "NVARCHAR(20)";
        case "CALLAZA_Zmena": return "DATETIME";
        case "CALLAZA_Suma": return "NVARCHAR(100)";
        default: throw new ArgumentException("Neznamy stlpec evidencie: " + a_sStlpec);
      }
    }

    /// <summary>
    /// SQL types of the KurierAPIVerzie columns. Any other name throws.
    /// </summary>
    private static string m_TypVerzie(string a_sStlpec)
    {
      switch (a_sStlpec)
      {
        case "Verzia": return "NVARCHAR(20)";
        case "Vydane": return "DATETIME";
        case "Vydal": return "NVARCHAR(100)";
        case "Popis": return "NVARCHAR(500)";
        case "Kurieri": return "NVARCHAR(254)";
        case "Skript": return "NVARCHAR(MAX)";
        case "SkriptSuma": return "NVARCHAR(100)";
        default: throw new ArgumentException("Neznamy stlpec KurierAPIVerzie: " + a_sStlpec);
      }
    }

    /// <summary>Stlpce tabulky podla skutocnej databazy.</summary>
    private List<string> m_StlpceTabulky(string a_sTab) { return m_StlpceTabulky(a_sTab, false); }

    /// <summary>
    /// The flag chooses between the tracking and configuration databases. Unlike m_Stlpce, computed
    /// columns are included, in column order.
    /// </summary>
    private List<string> m_StlpceTabulky(string a_sTab, bool a_bEvidencia)
    {
      List<string> l_lst = new List<string>();
      string l_sDb = a_bEvidencia ? m_DbEvidSys() : m_DbSys();
      foreach (Dictionary<string, object> l_dr in m_Dotaz(
          "SELECT c.name AS Stlpec"
        + " FROM " + l_sDb + "sys.columns c"
        + " JOIN " + l_sDb + "sys.tables t ON t.object_id = c.object_id"
        + " WHERE t.name = '" + a_sTab + "'"
        + " ORDER BY c.column_id"))
      {
        l_lst.Add(Convert.ToString(l_dr["Stlpec"]));
      }
      return l_lst;
    }

    /// <summary>
    /// Case-insensitive membership test on a list of names.
    /// </summary>
    private static bool m_Obsahuje(IList<string> a_lst, string a_s)
    {
      foreach (string l_s in a_lst) if (string.Equals(l_s, a_s, StringComparison.OrdinalIgnoreCase)) return true;
      return false;
    }

    /// <summary>
    /// This overload looks in the configuration database.
    /// </summary>
    private bool m_JeTabulka(string a_sMeno) { return m_JeTabulka(a_sMeno, false); }

    /// <summary>
    /// Matches the table name in any schema of the chosen database.
    /// </summary>
    private bool m_JeTabulka(string a_sMeno, bool a_bEvidencia)
    {
      string l_sDb = a_bEvidencia ? m_DbEvidSys() : m_DbSys();
      foreach (Dictionary<string, object> l_dr in m_Dotaz(
          "SELECT COUNT(*) AS Je FROM " + l_sDb + "sys.tables WHERE name = '" + a_sMeno + "'"))
      {
        // COUNT always returns exactly one row, so the loop returns at its first pass.
        return Convert.ToInt32(l_dr["Je"]) > 0;
      }
      return false;
    }

    /// <summary>
    /// No transaction is used, so each statement commits on its own. If m_ZarucStrukturu fails
    /// partway, the earlier changes remain.
    /// </summary>
    private void m_Vykonaj(string a_sSql)
    {
      if (_con.State != ConnectionState.Open) _con.Open();
      using (IDbCommand l_cmd = _con.CreateCommand())
      {
        l_cmd.CommandText = a_sSql;
        l_cmd.ExecuteNonQuery();
      }
    }

    // ------------------------------------------------------------------ citanie

    private Dictionary<string, List<string>> m_Stlpce()
    {
      // The case-insensitive dictionary lets callers look up a table in any letter case.
      Dictionary<string, List<string>> l_dic = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
      string l_sSql =
        "SELECT t.name AS Tabulka, c.name AS Stlpec"
        + " FROM " + m_DbSys() + "sys.columns c"
        + " JOIN " + m_DbSys() + "sys.tables t ON t.object_id = c.object_id"
        + " WHERE t.name IN ('KurierAPI','KurierAPIWebServis','KurierAPIParameter','KurierAPIScenar','KurierAPISekvencia','KurierAPIChybnik','SqlResources')"
        + "   AND c.is_computed = 0"
        + " ORDER BY t.name, c.column_id";

      // Rows arrive sorted by table and column_id, so each list keeps the table's column order.
      foreach (Dictionary<string, object> l_dr in m_Dotaz(l_sSql))
      {
        string l_sTab = Convert.ToString(l_dr["Tabulka"]);
        string l_sStlpec = Convert.ToString(l_dr["Stlpec"]);
        if (!l_dic.ContainsKey(l_sTab)) l_dic[l_sTab] = new List<string>();
        l_dic[l_sTab].Add(l_sStlpec);
      }
      return l_dic;
    }

    /// <summary>
    /// A table with no rows gives MAX = NULL, which is not a DateTime, so the method returns null.
    /// </summary>
    private DateTime? m_DatumPoslednejVerzie()
    {
      try
      {
        // Any failure of this query, not only a missing table, is read as a first delivery.
        foreach (Dictionary<string, object> l_dr in m_Dotaz("SELECT MAX(Vydane) AS Vydane FROM " + m_DbEvid() + c_sVerzie))
        {
          object l_o = l_dr["Vydane"];
          if (l_o is DateTime) return (DateTime)l_o;
        }
      }
      catch (Exception)
      {
        // Databaza, v ktorej este tabulka KurierAPIVerzie chyba, je skutocne prva dodavka
      }
      return null;
    }

    /// <summary>Cita tabulku. SqlResources sa radi podla Code, ostatne podla ID.</summary>
    private IEnumerable<Dictionary<string, object>> m_Citaj(string a_sTab, string a_sWhere)
    {
      // The sort column is also the key used to match tracking rows, and it fixes the order of
      // records inside each postman.
      string l_sPoradie = string.Equals(a_sTab, c_sResources, StringComparison.OrdinalIgnoreCase) ? "Code" : "ID";
      string l_sSql = "SELECT * FROM " + m_Db() + "[" + a_sTab + "] WITH (NOLOCK)";
      if (!string.IsNullOrEmpty(a_sWhere)) l_sSql += " WHERE " + a_sWhere;
      l_sSql += " ORDER BY [" + l_sPoradie + "]";
      List<Dictionary<string, object>> l_lst = m_Dotaz(l_sSql);
      // Tracking values replace any CALLAZA_* columns the source rows still carry, before callers
      // see the rows.
      m_PriraEvidenciu(a_sTab, l_sPoradie, l_lst);
      return l_lst;
    }

    /// <summary>Dotiahne ku kazdemu riadku jeho evidenciu (CALLAZA_*), ak evidencna tabulka existuje.
    /// Riadok bez evidencie dostane prazdne hodnoty.</summary>
    private void m_PriraEvidenciu(string a_sTab, string a_sKluc, List<Dictionary<string, object>> a_lst)
    {
      // Without the tracking table, rows keep whatever CALLAZA_* columns they themselves hold.
      if (a_lst == null || a_lst.Count == 0) return;
      // This check runs again on every m_Citaj call.
      if (!m_JeTabulka("KurierAPIEvidencia", true)) return;
      bool l_bKod = string.Equals(a_sKluc, "Code", StringComparison.OrdinalIgnoreCase);
      Dictionary<string, Dictionary<string, object>> l_dic = new Dictionary<string, Dictionary<string, object>>(StringComparer.OrdinalIgnoreCase);
      foreach (Dictionary<string, object> l_dr in m_Dotaz(
          "SELECT IDRiadku, Kod, CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma"
        + " FROM " + m_DbEvid() + "[KurierAPIEvidencia] WITH (NOLOCK)"
        + " WHERE Tabulka = '" + a_sTab + "'"))
      {
        // Tracking keys go through the same text conversion as the source ID or Code, so a row
        // matches when both give the same text. When keys repeat, the last tracking row wins.
        string l_sKluc = l_bKod ? Dodavka.m_Text(m_Val(l_dr, "Kod")) : Dodavka.m_Text(m_Val(l_dr, "IDRiadku"));
        // Tracking rows with an empty key are never matched.
        if (l_sKluc.Length > 0) l_dic[l_sKluc] = l_dr;
      }
      foreach (Dictionary<string, object> l_dr in a_lst)
      {
        string l_sKluc = Dodavka.m_Text(m_Val(l_dr, l_bKod ? "Code" : "ID"));
        Dictionary<string, object> l_dre;
        if (l_dic.TryGetValue(l_sKluc, out l_dre))
        {
          // Each tracking column is copied, and columns absent from the tracking row arrive as
          // null.
          foreach (string l_s in Dodavka.c_arrCallaza) l_dr[l_s] = m_Val(l_dre, l_s);
        }
        else
        {
          // Rows with no tracking entry get explicit nulls, which overrides any old CALLAZA_*
          // column still on the source table.
          foreach (string l_s in Dodavka.c_arrCallaza) l_dr[l_s] = null;
        }
      }
    }

    private List<Dictionary<string, object>> m_Dotaz(string a_sSql)
    {
      return m_Dotaz(a_sSql, null, null);
    }

    /// <summary>
    /// Every row becomes a case-insensitive dictionary. Database nulls become null, so m_Val gives
    /// the same answer for a null value and a missing column.
    /// </summary>
    private List<Dictionary<string, object>> m_Dotaz(string a_sSql, string a_sPar, object a_oHodnota)
    {
      List<Dictionary<string, object>> l_lst = new List<Dictionary<string, object>>();
      if (_con.State != ConnectionState.Open) _con.Open();

      using (IDbCommand l_cmd = _con.CreateCommand())
      {
        l_cmd.CommandText = a_sSql;
        // At most one named parameter is supported.
        if (a_sPar != null) m_Par(l_cmd, a_sPar, a_oHodnota);
        using (IDataReader l_rdr = l_cmd.ExecuteReader())
        {
          while (l_rdr.Read())
          {
            Dictionary<string, object> l_dr = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            for (int l_i = 0; l_i < l_rdr.FieldCount; l_i++)
              l_dr[l_rdr.GetName(l_i)] = l_rdr.IsDBNull(l_i) ? null : l_rdr.GetValue(l_i);
            l_lst.Add(l_dr);
          }
        }
      }
      return l_lst;
    }

    /// <summary>
    /// Qualifies names with database and dbo, doubling ']' inside the name: "A]B" becomes
    /// "[A]]B].dbo.". An empty name gives an empty prefix.
    /// </summary>
    private string m_Db()
    {
      return (_sDb.Length == 0 ? "" : "[" + _sDb.Replace("]", "]]") + "].dbo.");
    }

    /// <summary>
    /// The tracking database is p_DbEvidencia when it is not blank and the configuration database
    /// otherwise.
    /// </summary>
    private string m_DbEvid()
    {
      string l_sDb = p_DbEvidencia == null ? "" : p_DbEvidencia.Trim();
      if (l_sDb.Length == 0) l_sDb = _sDb;
      return (l_sDb.Length == 0 ? "" : "[" + l_sDb.Replace("]", "]]") + "].dbo.");
    }

    /// <summary>
    /// Same prefix without dbo, for catalog views such as "[DB].sys.tables".
    /// </summary>
    private string m_DbSys()
    {
      return (_sDb.Length == 0 ? "" : "[" + _sDb.Replace("]", "]]") + "].");
    }

    /// <summary>
    /// Catalog prefix for the tracking database, chosen the same way as in m_DbEvid.
    /// </summary>
    private string m_DbEvidSys()
    {
      string l_sDb = p_DbEvidencia == null ? "" : p_DbEvidencia.Trim();
      if (l_sDb.Length == 0) l_sDb = _sDb;
      return (l_sDb.Length == 0 ? "" : "[" + l_sDb.Replace("]", "]]") + "].");
    }

    /// <summary>
    /// Returns null for a missing column instead of throwing.
    /// </summary>
    private static object m_Val(Dictionary<string, object> a_dr, string a_sCol)
    {
      object l_o;
      if (!a_dr.TryGetValue(a_sCol, out l_o)) return null;
      return l_o;
    }

    /// <summary>
    /// Null, DBNull and unconvertible values all give 0. For example "abc" gives 0, and the double
    /// 12.6 gives 13.
    /// </summary>
    private static int m_Int(object a_o)
    {
      if (a_o == null || a_o == DBNull.Value) return 0;
      try { return Convert.ToInt32(a_o, System.Globalization.CultureInfo.InvariantCulture); }
      catch (Exception) { return 0; }
    }

    private bool m_JeVynechany(string a_sKod)
    {
      // A null or empty code always counts as excluded.
      if (string.IsNullOrEmpty(a_sKod)) return true;
      if (p_Vynechat == null) return false;
      foreach (string l_s in p_Vynechat)
        if (string.Equals(l_s, a_sKod, StringComparison.OrdinalIgnoreCase)) return true;
      return false;
    }

    // ------------------------------------------------------------------ filtre

    /// <summary>Ci riadok patri do prenasaneho rezimu. Bez zadaneho rezimu patri kazdy.</summary>
    private bool m_JeVRezime(string a_sMod)
    {
      // With no mode set, every row is in mode. Otherwise both sides are trimmed and compared
      // without case, so "prod" matches "PROD ".
      string l_sMod = (p_Mod ?? "").Trim();
      if (l_sMod.Length == 0) return true;
      return string.Equals(l_sMod, (a_sMod ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Ci je kurier v prenasanej sade.</summary>
    private static bool m_JeZnamy(Dictionary<int, string> a_dic, string a_sKod)
    {
      // Linear search over the kept courier names, ignoring case.
      foreach (KeyValuePair<int, string> l_par in a_dic)
        if (string.Equals(l_par.Value, a_sKod, StringComparison.OrdinalIgnoreCase)) return true;
      return false;
    }

    /// <summary>Ci je parameter citlivy. Zdrojova hodnota je tu skutocna, inak by nebolo co chranit.</summary>
    private bool m_JeCitlivy(string a_sTab, string a_sCol, Dictionary<string, object> a_dr)
    {
      // Only the HodnParam column of KurierAPIParameter rows can be sensitive.
      if (!string.Equals(a_sTab, c_sParameter, StringComparison.OrdinalIgnoreCase)) return false;
      if (!string.Equals(a_sCol, "HodnParam", StringComparison.OrdinalIgnoreCase)) return false;

      string l_sNazov = (Dodavka.m_Text(m_Val(a_dr, "Nazov")) ?? "").Trim();
      bool l_bZnamy = false;
      if (p_Citlive != null)
        foreach (string l_s in p_Citlive)
          if (string.Equals(l_s, l_sNazov, StringComparison.OrdinalIgnoreCase)) l_bZnamy = true;
      // The parameter name must appear in p_Citlive, compared without case.
      if (!l_bZnamy) return false;

      // After leading whitespace is skipped, a value starting with "%%" is kept. Anything else is
      // withheld, including an empty or null value.
      return !(Dodavka.m_Text(m_Val(a_dr, "HodnParam")) ?? "").TrimStart().StartsWith("%%", StringComparison.Ordinal);
    }

    /// <summary>Zaznamena pouzity kod SqlResources; dostupnost riesi m_PridajResources.</summary>
    private static void m_ZbierKod(Dictionary<string, bool> a_dic, object a_o)
    {
      // Adds a trimmed code as not yet found and never resets a code already marked found.
      string l_s = Dodavka.m_Text(a_o);
      if (string.IsNullOrEmpty(l_s)) return;
      l_s = l_s.Trim();
      if (l_s.Length > 0 && !a_dic.ContainsKey(l_s)) a_dic[l_s] = false;
    }

    /// <summary>
    /// True when the value has text other than whitespace.
    /// </summary>
    private static bool m_MaKod(object a_o)
    {
      string l_s = Dodavka.m_Text(a_o);
      return !string.IsNullOrEmpty(l_s) && l_s.Trim().Length > 0;
    }

    // ------------------------------------------------------------------ zapis

    /// <summary>Zapise vydanie: manifest do KurierAPIVerzie, aktualny stav do evidencie
    /// jednotlivych riadkov. Vsetko v jednej transakcii.</summary>
    public string m_Vydaj(DodavkaVysledok a_res, string a_sVerzia, string a_sVydal, string a_sPopis)
    {
      if (a_res == null) throw new ArgumentNullException("a_res");
      if (string.IsNullOrEmpty(a_sVerzia))
        throw new ArgumentException("Verzia dodavky musi byt zadana.", "a_sVerzia");

      // Recorded errors block the release unless p_IgnorujChyby is set, and all of them are listed
      // in the exception.
      if (a_res.p_Chyby.Count > 0 && !p_IgnorujChyby)
      {
        throw new Exception("Dodavka ma " + a_res.p_Chyby.Count + " chýb a vydať sa nedá:" + Environment.NewLine + string.Join(Environment.NewLine, new List<string>(a_res.p_Chyby).ToArray()));
      }
      // When there is nothing to release, nothing is written and an empty string is returned.
      if (!a_res.p_JeCoVydat) return "";

      // UIDs are assigned before the XML is built, so the XML and the tracking table carry the
      // same values. This changes the result object passed in.
      foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
        foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
          if (l_zZaz.p_Uid == Guid.Empty) l_zZaz.p_Uid = Guid.NewGuid();

      // The XML is built outside the transaction, and the same string is stored and returned.
      string l_sXml = m_DoXml(a_res, a_sVerzia, a_sVydal, a_sPopis);

      if (_con.State != ConnectionState.Open) _con.Open();
      int l_nPocetZaznamov = 0;
      // One timestamp is shared by all tracking rows. m_ZapisVerziu and m_DoXml each read the
      // clock again.
      DateTime l_dt = DateTime.Now;
      List<string> l_lstKuriery = new List<string>();

      using (IDbTransaction l_tr = _con.BeginTransaction())
      {
        try
        {
          foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
          {
            // Every postman and every record is written, including postmen whose p_Ide is false.
            if (!l_lstKuriery.Contains(l_pPostar.p_Kurier)) l_lstKuriery.Add(l_pPostar.p_Kurier);
            foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
            {
              m_Zapis(l_tr, l_zZaz, a_sVerzia, l_dt);
              l_nPocetZaznamov++;
            }
          }
          // Couriers A and B become ";A;B;".
          string l_sKurieri = ";" + string.Join(";", l_lstKuriery.ToArray()) + ";";
          m_ZapisVerziu(l_tr, a_sVerzia, a_sVydal, a_sPopis, l_sKurieri, l_sXml);
          l_tr.Commit();
        }
        catch
        {
          // A failing rollback is ignored so that the original exception is rethrown.
          try { l_tr.Rollback(); }
          catch { }
          throw;
        }
      }
      return l_sXml;
    }

    /// <summary>Jeden riadok evidencie: UPDATE, ked sa suma zmenila, inak INSERT, ak riadok v evidencii nie je.</summary>
    private void m_Zapis(IDbTransaction a_tr, DodavkaZaznam a_z, string a_sVerzia, DateTime a_dt)
    {
      // SqlResources rows are tracked by Code and all others by ID, matching the filtered unique
      // indexes.
      bool l_bSystem = string.Equals(a_z.p_Tabulka, c_sResources, StringComparison.OrdinalIgnoreCase);
      string l_sTab = m_DbEvid() + "[KurierAPIEvidencia]";
      string l_sPoradie = " WHERE Tabulka = @tab AND " +
        (l_bSystem ? "Kod = @kod" : "IDRiadku = @id");

      // Updates only when the stored sum is null or differs from both checksum forms. If nothing
      // was updated and no row with that key exists, a new row is inserted. An unchanged row
      // therefore keeps its older version and time.
      string l_sSql =
        "UPDATE " + l_sTab +
        "   SET CALLAZA_UID = @uid, CALLAZA_Verzia = @ver," +
        "       CALLAZA_Zmena = @dt, CALLAZA_Suma = @suma" + l_sPoradie +
        "   AND (CALLAZA_Suma IS NULL OR" +
        "        (CALLAZA_Suma <> @suma AND CALLAZA_Suma <> @suma2)); " +
        "IF @@ROWCOUNT = 0 AND NOT EXISTS (SELECT 1 FROM " + l_sTab + l_sPoradie + ") " +
        "  INSERT INTO " + l_sTab +
        "    (Tabulka, IDRiadku, Kod, CALLAZA_UID, CALLAZA_Verzia, CALLAZA_Zmena, CALLAZA_Suma)" +
        "  VALUES (@tab, @id, @kod, @uid, @ver, @dt, @suma);";

      using (IDbCommand l_cmd = _con.CreateCommand())
      {
        l_cmd.Transaction = a_tr;
        l_cmd.CommandText = l_sSql;
        m_Par(l_cmd, "@tab", a_z.p_Tabulka);
        // Exactly one of @id and @kod is null, so the inserted row falls into only one filtered
        // index.
        m_Par(l_cmd, "@id", l_bSystem ? null : (object)a_z.p_IdZdroja);
        m_Par(l_cmd, "@kod", l_bSystem ? (object)a_z.p_KodZdroja : null);
        m_Par(l_cmd, "@uid", a_z.p_Uid);
        m_Par(l_cmd, "@ver", a_sVerzia);
        m_Par(l_cmd, "@dt", a_dt);
        m_Par(l_cmd, "@suma", a_z.p_Suma);
        // The second checksum form is passed so that a sum stored in either form counts as
        // unchanged.
        m_Par(l_cmd, "@suma2", Dodavka.m_Sucet(a_z, 2));
        l_cmd.ExecuteNonQuery();
      }
    }

    /// <summary>Vsetky vydane verzie (posledna prva), bez samotneho skriptu.</summary>
    public List<VydanaVerzia> m_Verzie()
    {
      List<VydanaVerzia> l_lstVerzie = new List<VydanaVerzia>();
      // Returns an empty list when the version table does not exist.
      if (!m_JeTabulka(c_sVerzie, true)) return l_lstVerzie;

      bool l_bId = m_Obsahuje(m_StlpceTabulky(c_sVerzie, true), "ID");
      // The script text is not fetched. MaSkript only tells whether one is stored, and rows are
      // sorted newest release first.
      string l_sSql =
        "SELECT " + (l_bId ? "ID" : "0 AS ID") +
        "     , Verzia, Vydane, Vydal, Popis, Kurieri, SkriptSuma," +
        "       CASE WHEN Skript IS NULL THEN 0 ELSE 1 END AS MaSkript" +
        "  FROM " + m_DbEvid() + "[KurierAPIVerzie] ORDER BY Vydane DESC";

      foreach (Dictionary<string, object> l_dr in m_Dotaz(l_sSql))
      {
        VydanaVerzia l_v = new VydanaVerzia();
        l_v.p_Id = m_Int(m_Val(l_dr, "ID"));
        l_v.p_Verzia = Dodavka.m_Text(m_Val(l_dr, "Verzia"));
        l_v.p_Vydal = Dodavka.m_Text(m_Val(l_dr, "Vydal"));
        l_v.p_Popis = Dodavka.m_Text(m_Val(l_dr, "Popis"));
        l_v.p_Kurieri = Dodavka.m_Text(m_Val(l_dr, "Kurieri"));
        l_v.p_Suma = Dodavka.m_Text(m_Val(l_dr, "SkriptSuma"));
        l_v.p_MaSkript = m_Int(m_Val(l_dr, "MaSkript")) > 0;
        object l_o = m_Val(l_dr, "Vydane");
        if (l_o is DateTime) l_v.p_Vydane = (DateTime)l_o;
        l_lstVerzie.Add(l_v);
      }
      return l_lstVerzie;
    }

    /// <summary>Skript vydanej verzie, overeny ulozenym suctom.</summary>
    public string m_Skript(string a_sVerzia)
    {
      if (string.IsNullOrEmpty(a_sVerzia))
        throw new ArgumentException("Verzia musi byt zadana.", "a_sVerzia");

      // The version is passed as a parameter. Because Verzia is unique, at most one row can
      // return.
      foreach (Dictionary<string, object> l_dr in m_Dotaz(
          "SELECT Skript, SkriptSuma FROM " + m_DbEvid() + "[KurierAPIVerzie] WHERE Verzia = @ver", "@ver", a_sVerzia))
      {
        string l_sXml = Dodavka.m_Text(m_Val(l_dr, "Skript"));
        string l_sSuma = Dodavka.m_Text(m_Val(l_dr, "SkriptSuma"));

        // A version row without a script throws instead of returning empty text.
        if (string.IsNullOrEmpty(l_sXml))
          throw new Exception("Verzia " + a_sVerzia + " skript ulozeny nema.");
        // The sum is checked only when one is stored, and either checksum form is accepted. It
        // uses the same one-entry dictionary that m_ZapisVerziu builds.
        if (!string.IsNullOrEmpty(l_sSuma))
        {
          Dictionary<string, string> l_dic = new Dictionary<string, string>();
          l_dic["Skript"] = l_sXml;
          if (!string.Equals(Dodavka.m_Sucet(l_dic), l_sSuma, StringComparison.Ordinal) &&
              !string.Equals(Dodavka.m_Sucet(l_dic, 2), l_sSuma, StringComparison.Ordinal))
            throw new Exception("Skript verzie " + a_sVerzia + " nesedi s ulozenym suctom - niekto ho upravil.");
        }
        return l_sXml;
      }
      // Reached only when no row matched the version.
      throw new Exception("Verzia " + a_sVerzia + " v KurierAPIVerzie nie je.");
    }

    /// <summary>Porovna navrh s vydanou verziou.</summary>
    public VysledokRozdielu m_Rozdiel(DodavkaVysledok a_res, string a_sVerzia)
    {
      if (a_res == null) throw new ArgumentNullException("a_res");

      VysledokRozdielu l_res = new VysledokRozdielu();
      l_res.p_Verzia = a_sVerzia;

      // Loading goes through m_Skript, so a script that fails its checksum stops the comparison
      // before any parsing.
      Balik l_ba = DodavkaXml.m_Nacitaj(m_Skript(a_sVerzia));
      if (!l_ba.p_JeDobra)
        throw new Exception("Vydanú verziu " + a_sVerzia + " sa nepodarilo prečítať: " + string.Join("; ", new List<string>(l_ba.p_Chyby).ToArray()));

      // Released records are indexed by UID and by composite key. Two more maps remember each
      // key's courier and each UID's key, which the removal step below needs.
      Dictionary<string, DodavkaZaznam> l_dicUid = new Dictionary<string, DodavkaZaznam>(StringComparer.OrdinalIgnoreCase);
      Dictionary<string, DodavkaZaznam> l_dicKluc = new Dictionary<string, DodavkaZaznam>(StringComparer.OrdinalIgnoreCase);
      Dictionary<string, string> l_dicPostarVydane = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      Dictionary<string, string> l_dicKlucUid = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      foreach (BalikPostar l_pPostar in l_ba.p_Postari)
      {
        foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
        {
          string l_sKluc = m_KlucRozdielu(l_pPostar.p_Kurier, l_zZaz);
          if (l_zZaz.p_Uid != Guid.Empty)
          {
            l_dicUid[l_zZaz.p_Uid.ToString()] = l_zZaz;
            l_dicKlucUid[l_zZaz.p_Uid.ToString()] = l_sKluc;
          }
          // When composite keys repeat, the last released record wins.
          l_dicKluc[l_sKluc] = l_zZaz;
          l_dicPostarVydane[l_sKluc] = l_pPostar.p_Kurier;
        }
      }

      foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
      {
        foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
        {
          string l_sKluc = m_KlucRozdielu(l_pPostar.p_Kurier, l_zZaz);
          DodavkaZaznam l_zVydany = null;
          // A record is matched by UID first and by composite key only when the UID finds nothing.
          if (l_zZaz.p_Uid != Guid.Empty) l_dicUid.TryGetValue(l_zZaz.p_Uid.ToString(), out l_zVydany);
          if (l_zVydany == null) l_dicKluc.TryGetValue(l_sKluc, out l_zVydany);

          RozdielZaznam l_r = new RozdielZaznam();
          l_r.p_Kurier = l_pPostar.p_Kurier;
          l_r.p_Tabulka = l_zZaz.p_Tabulka;
          l_r.p_Kluc = l_zZaz.p_Kluc;
          l_r.p_KlucRodica = l_zZaz.p_KlucRodica;
          // The state depends only on p_Suma; the second checksum form is not consulted here.
          if (l_zVydany == null)
            l_r.p_Stav = StavRozdielu.Novy;
          else
            l_r.p_Stav = string.Equals(l_zVydany.p_Suma, l_zZaz.p_Suma, StringComparison.Ordinal)
              ? StavRozdielu.Nezmeneny : StavRozdielu.Zmeneny;
          l_res.p_Zaznamy.Add(l_r);

          // Both the key of the released record sharing this UID and the current key are removed.
          // A row renamed from K1 to K2 with the same UID is matched by UID, and K1 is not
          // reported as removed.
          if (l_zZaz.p_Uid != Guid.Empty)
          {
            string l_sUidKluc;
            if (l_dicKlucUid.TryGetValue(l_zZaz.p_Uid.ToString(), out l_sUidKluc))
              l_dicKluc.Remove(l_sUidKluc);
            l_dicUid.Remove(l_zZaz.p_Uid.ToString());
          }
          l_dicKluc.Remove(l_sKluc);
        }
      }

      // co je vo vydanej verzii, ale v novej dodavke uz nie je
      foreach (KeyValuePair<string, DodavkaZaznam> l_par in l_dicKluc)
      {
        // Whatever is left in l_dicKluc was never matched and is reported as removed, with an
        // empty courier when none is known.
        string l_sKurier;
        if (!l_dicPostarVydane.TryGetValue(l_par.Key, out l_sKurier)) l_sKurier = "";

        RozdielZaznam l_z = new RozdielZaznam();
        l_z.p_Stav = StavRozdielu.Odstraneny;
        l_z.p_Kurier = l_sKurier;
        l_z.p_Tabulka = l_par.Value.p_Tabulka;
        l_z.p_Kluc = l_par.Value.p_Kluc;
        l_z.p_KlucRodica = l_par.Value.p_KlucRodica;
        l_res.p_Zaznamy.Add(l_z);
      }

      return l_res;
    }

    /// <summary>
    /// Key order here is courier, table, key, parent. It differs from m_OverKluce, but each method
    /// uses its own order consistently.
    /// </summary>
    private static string m_KlucRozdielu(string a_sKurier, DodavkaZaznam a_z)
    {
      return a_sKurier + "\x1" + a_z.p_Tabulka + "\x1" + a_z.p_Kluc + "\x1" + a_z.p_KlucRodica;
    }

    // ------------------------------------------------------------------ priamo do databazy

    private void m_ZapisVerziu(IDbTransaction a_tr, string a_sVerzia, string a_sVydal, string a_sPopis, string a_sKurieri, string a_sXml)
    {
      // An empty XML string stores an empty sum, which m_Skript then treats as having no sum to
      // check.
      string l_sSuma = "";
      if (!string.IsNullOrEmpty(a_sXml))
      {
        Dictionary<string, string> l_dic = new Dictionary<string, string>();
        l_dic["Skript"] = a_sXml;
        // The sum is taken over a one-entry dictionary named "Skript", exactly what m_Skript
        // rebuilds when it verifies.
        l_sSuma = Dodavka.m_Sucet(l_dic);
      }

      using (IDbCommand l_cmd = _con.CreateCommand())
      {
        l_cmd.Transaction = a_tr;
        l_cmd.CommandText =
          "INSERT INTO " + m_DbEvid() + "KurierAPIVerzie (Verzia, Vydane, Vydal, Popis, Kurieri, Skript, SkriptSuma) " +
          "VALUES (@ver, @dt, @kto, @popis, @kur, @skript, @suma)";
        m_Par(l_cmd, "@ver", a_sVerzia);
        // This release time comes from its own clock read, separate from the tracking rows and the
        // XML attribute.
        m_Par(l_cmd, "@dt", DateTime.Now);
        m_Par(l_cmd, "@kto", a_sVydal);
        m_Par(l_cmd, "@popis", a_sPopis);
        m_Par(l_cmd, "@kur", a_sKurieri);
        m_Par(l_cmd, "@skript", a_sXml);
        m_Par(l_cmd, "@suma", l_sSuma);
        l_cmd.ExecuteNonQuery();
      }
    }

    private static void m_Par(IDbCommand a_cmd, string a_sMeno, object a_oHodnota)
    {
      IDbDataParameter l_par = a_cmd.CreateParameter();
      l_par.ParameterName = a_sMeno;
      // Null becomes DBNull so the provider sends SQL NULL.
      l_par.Value = (a_oHodnota == null ? (object)DBNull.Value : a_oHodnota);
      a_cmd.Parameters.Add(l_par);
    }

    // ------------------------------------------------------------------ xml

    /// <summary>Zapise dodavku do XML.</summary>
    public string m_DoXml(DodavkaVysledok a_res, string a_sVerzia, string a_sVydal, string a_sPopis)
    {
      if (a_res == null) throw new ArgumentNullException("a_res");

      StringBuilder l_sb = new StringBuilder();
      // The declaration is written by hand. The writer omits its own, which over a StringBuilder
      // would name UTF-16.
      l_sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
      l_sb.Append(Environment.NewLine);

      XmlWriterSettings l_xws = new XmlWriterSettings();
      l_xws.Indent = true;
      l_xws.IndentChars = "  ";
      l_xws.OmitXmlDeclaration = true;

      using (XmlWriter l_xwr = XmlWriter.Create(l_sb, l_xws))
      {
        l_xwr.WriteStartElement("KurierApiDodavka");
        l_xwr.WriteAttributeString("verzia", a_sVerzia ?? "");
        // Local time in invariant format, with no time zone.
        l_xwr.WriteAttributeString("vydane", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
        l_xwr.WriteAttributeString("vydal", a_sVydal ?? "");
        l_xwr.WriteAttributeString("sucet", 3.ToString(System.Globalization.CultureInfo.InvariantCulture));
        if (!string.IsNullOrEmpty(a_sPopis)) l_xwr.WriteElementString("Popis", a_sPopis);

        foreach (DodavkaPostar l_pPostar in a_res.p_Postari)
        {
          l_xwr.WriteStartElement("Postar");
          l_xwr.WriteAttributeString("kurier", l_pPostar.p_Kurier);

          foreach (DodavkaZaznam l_zZaz in l_pPostar.p_Zaznamy)
          {
            l_xwr.WriteStartElement("Zaznam");
            l_xwr.WriteAttributeString("tabulka", l_zZaz.p_Tabulka);
            l_xwr.WriteAttributeString("kluc", l_zZaz.p_Kluc ?? "");
            // Parent, reference and the three IDs are written only when set. IDs of 0 or less are
            // omitted.
            if (!string.IsNullOrEmpty(l_zZaz.p_KlucRodica)) l_xwr.WriteAttributeString("rodic", l_zZaz.p_KlucRodica);
            if (!string.IsNullOrEmpty(l_zZaz.p_KlucOdkazu)) l_xwr.WriteAttributeString("odkaz", l_zZaz.p_KlucOdkazu);
            if (l_zZaz.p_IdZdroja > 0) l_xwr.WriteAttributeString("id", l_zZaz.p_IdZdroja.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (l_zZaz.p_IdRodica > 0) l_xwr.WriteAttributeString("rodicId", l_zZaz.p_IdRodica.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (l_zZaz.p_IdOdkazu > 0) l_xwr.WriteAttributeString("odkazId", l_zZaz.p_IdOdkazu.ToString(System.Globalization.CultureInfo.InvariantCulture));
            if (l_zZaz.p_Uid != Guid.Empty) l_xwr.WriteAttributeString("uid", l_zZaz.p_Uid.ToString("D"));
            l_xwr.WriteAttributeString("suma", l_zZaz.p_Suma ?? "");
            l_xwr.WriteAttributeString("verzia", l_zZaz.m_Verzia(a_sVerzia));

            foreach (KeyValuePair<string, string> l_par in l_zZaz.p_Hodnoty)
            {
              l_xwr.WriteStartElement("H");
              l_xwr.WriteAttributeString("s", l_par.Key);
              // A null value gets null="1" and no content, while an empty string gets an empty
              // CDATA section, so the two stay distinct in the XML.
              if (l_par.Value == null) l_xwr.WriteAttributeString("null", "1");
              else l_xwr.WriteCData(l_par.Value);
              l_xwr.WriteEndElement();
            }
            l_xwr.WriteEndElement();
          }

          l_xwr.WriteEndElement();
        }

        l_xwr.WriteEndElement();
      }
      // Returns the declaration followed by the indented document.
      return l_sb.ToString();
    }
  }
}
