/*
 * Builds SQL text for an overview of documents and of the runs and attachments that belong to
 * selected keys. Filters and sort choices are set through properties. The constructor defaults to
 * yesterday through today, with every direction and every state. Each m_Sql method fills a
 * placeholder dictionary (FirmaDB, Kde, Zoradenie or Code) and hands it to
 * SqlSourceProvider.m_GetSelect with a template name. Filter values are embedded as literals
 * through m_Lit and m_Datum, whose syntax depends on the platform, rather than passed as
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Api
{
  public class PrehladSprav
  {
    private readonly SqlSourceProvider _sql;
    private readonly string _sCompanyDb;
    private readonly DbPlatform _platform;

    public PrehladSprav(SqlSourceProvider a_sql, string a_sCompanyDb, DbPlatform a_platform)
    {
      if (a_sql == null) throw new ArgumentNullException("a_sql");
      _sql = a_sql;
      _sCompanyDb = a_sCompanyDb ?? "";
      _platform = a_platform;
      p_Do = DateTime.Today;
      // Together with the exclusive next-day bound in m_DatumDo, this default covers all of
      // yesterday and today.
      p_Od = DateTime.Today.AddDays(-1);
      p_PodlaDokladu = false;
      // "*" means no direction filter; p_Stav uses "*" the same way.
      p_Smer = "*";
      p_ObjTyp = "";
      p_DocNum = 0;
      p_Partner = "";
      p_Stav = "*";
    }

    public DateTime p_Od { get; set; }
    public DateTime p_Do { get; set; }
    public bool p_PodlaDokladu { get; set; }
    public string p_Smer { get; set; }
    public string p_ObjTyp { get; set; }
    public int p_DocNum { get; set; }
    public string p_Partner { get; set; }
    public string p_Stav { get; set; }

    /// <summary>
    /// Sort column display names. A blank name, or one that fails m_JeMenoStlpca, falls back to the
    /// method's default ordering.
    /// </summary>
    public string p_ZoradenieDoklady { get; set; }
    public bool p_ZoradenieDokladyZostupne { get; set; }
    public string p_ZoradenieBehy { get; set; }
    public bool p_ZoradenieBehyZostupne { get; set; }
    public string p_ZoradeniePrilohy { get; set; }
    public bool p_ZoradeniePrilohyZostupne { get; set; }

    public string m_SqlDoklady()
    {
      var dic = new Dictionary<string, string>();
      dic["FirmaDB"] = m_Prefix();
      dic["Kde"] = m_KdeDoklady();
      dic["Zoradenie"] = m_Zoradenie(p_ZoradenieDoklady, p_ZoradenieDokladyZostupne, "T.\"Datum\" DESC", "T.\"Datum\"", "T.\"Datum\" DESC");
      return _sql.m_GetSelect("SelectPrehladDoklady", dic);
    }

    public string m_SqlBehy(IList<PrehladKluc> a_lstKluce)
    {
      var dic = new Dictionary<string, string>();
      dic["FirmaDB"] = m_Prefix();
      // Only runs get the state filter; attachments pass false.
      dic["Kde"] = m_KdeDetail("X", a_lstKluce, true);
      dic["Zoradenie"] = m_Zoradenie(p_ZoradenieBehy, p_ZoradenieBehyZostupne, "X.\"U_CALLAZA_DATUM\" DESC, CAST(X.\"Code\" AS INT) DESC", "X.\"U_CALLAZA_DATUM\"", "CAST(X.\"Code\" AS INT) DESC");
      return _sql.m_GetSelect("SelectPrehladBehy", dic);
    }

    public string m_SqlPrilohy(IList<PrehladKluc> a_lstKluce)
    {
      var dic = new Dictionary<string, string>();
      dic["FirmaDB"] = m_Prefix();
      dic["Kde"] = m_KdeDetail("X", a_lstKluce, false);
      dic["Zoradenie"] = m_Zoradenie(p_ZoradeniePrilohy, p_ZoradeniePrilohyZostupne, "X.\"U_CALLAZA_DATUM\" DESC, CAST(P.\"Code\" AS INT)", "X.\"U_CALLAZA_DATUM\"", "CAST(P.\"Code\" AS INT)");
      return _sql.m_GetSelect("SelectPrehladPrilohy", dic);
    }

    public string m_SqlPriloha(int a_iCode)
    {
      var dic = new Dictionary<string, string>();
      dic["FirmaDB"] = m_Prefix();
      dic["Code"] = a_iCode.ToString(CultureInfo.InvariantCulture);
      return _sql.m_GetSelect("SelectPrehladPriloha", dic);
    }

    private string m_KdeDoklady()
    {
      var lst = new List<string>();
      lst.Add(m_DatumOd());
      lst.Add(m_DatumDo());

      // Only "O" or "I" filter; any other value, including "*", leaves direction open.
      var sSmer = (p_Smer ?? "*").Trim().ToUpperInvariant();
      if (sSmer == "O" || sSmer == "I")
        lst.Add("X.\"U_CALLAZA_SMER\" = " + m_Lit(sSmer));

      var sObjTyp = (p_ObjTyp ?? "").Trim();
      // "-" is not an object type: it restricts to direction "I" instead.
      if (sObjTyp == "-")
        lst.Add("X.\"U_CALLAZA_SMER\" = " + m_Lit("I"));
      else if (sObjTyp.Length > 0 && sObjTyp != "*")
        lst.Add("X.\"U_CALLAZA_OBJTYP\" = " + m_Lit(sObjTyp));

      // Zero or a negative number disables the document number filter.
      if (p_DocNum > 0)
        lst.Add("X.\"U_CALLAZA_DOCNUM\" = " + p_DocNum.ToString(CultureInfo.InvariantCulture));

      var sPartner = (p_Partner ?? "").Trim();
      if (sPartner.Length > 0)
        lst.Add("X.\"U_CALLAZA_CARD\" = " + m_Lit(sPartner));

      if (lst.Count == 0) return "";
      return "WHERE " + string.Join(" AND ", lst.ToArray());
    }

    private string m_DatumOd()
    {
      // By default the row's own date is filtered; p_PodlaDokladu switches to the linked
      // document's date.
      if (!p_PodlaDokladu)
        return "X.\"U_CALLAZA_DATUM\" >= " + m_Datum(p_Od);
      return m_DatumDokladu() + " >= " + m_Datum(p_Od);
    }

    private string m_DatumDo()
    {
      // The time of day is dropped and one day added, giving an exclusive bound: p_Do on day D
      // becomes "< D+1", so all of day D is included.
      var dt = p_Do.Date.AddDays(1);
      if (!p_PodlaDokladu)
        return "X.\"U_CALLAZA_DATUM\" < " + m_Datum(dt);
      return m_DatumDokladu() + " < " + m_Datum(dt);
    }

    /// <summary>
    /// Picks DocDate from the table that belongs to the row's object type. Unlisted types give
    /// NULL, so those rows fail both date comparisons and vanish when filtering by document date.
    /// </summary>
    private string m_DatumDokladu()
    {
      var sPrefix = m_Prefix();
      return
        "(CASE X.\"U_CALLAZA_OBJTYP\" " +
        "WHEN '13'  THEN (SELECT D.\"DocDate\" FROM " + sPrefix + "\"OINV\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") " +
        "WHEN '14'  THEN (SELECT D.\"DocDate\" FROM " + sPrefix + "\"ORIN\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") " +
        "WHEN '203' THEN (SELECT D.\"DocDate\" FROM " + sPrefix + "\"ODPI\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") " +
        "WHEN '165' THEN (SELECT D.\"DocDate\" FROM " + sPrefix + "\"OCSI\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") " +
        "WHEN '166' THEN (SELECT D.\"DocDate\" FROM " + sPrefix + "\"OCSV\" D" + m_Nolock() + " WHERE D.\"DocEntry\" = X.\"U_CALLAZA_DOCENT\") " +
        "ELSE NULL END)";
    }

    /// <summary>
    /// An empty or null key list yields "1 = 0", so no rows come back rather than all of them. A
    /// key with no positive DocEntry but a Code matches by Code; any other key matches by object
    /// type and DocEntry. Keys are ORed, and the state filter is ANDed.
    /// </summary>
    private string m_KdeDetail(string a_sAlias, IList<PrehladKluc> a_lstKluce, bool a_bStav)
    {
      var lst = new List<string>();
      if (a_lstKluce == null || a_lstKluce.Count == 0)
      {
        lst.Add("1 = 0");
      }
      else
      {
        var lstKluce = new List<string>();
        foreach (PrehladKluc kl in a_lstKluce)
        {
          if (kl.p_DocEntry <= 0 && kl.p_Code.Length > 0)
            lstKluce.Add("(" + a_sAlias + ".\"Code\" = " + m_Lit(kl.p_Code) + ")");
          else
            lstKluce.Add("(" + a_sAlias + ".\"U_CALLAZA_OBJTYP\" = " + m_Lit(kl.p_ObjTyp) + " AND " + a_sAlias + ".\"U_CALLAZA_DOCENT\" = " + kl.p_DocEntry.ToString(CultureInfo.InvariantCulture) + ")");
        }
        lst.Add("(" + string.Join(" OR ", lstKluce.ToArray()) + ")");
      }

      if (a_bStav)
      {
        var sStav = (p_Stav ?? "*").Trim().ToUpperInvariant();
        // Only N, V, S or E filter; anything else means every state.
        if (sStav == "N" || sStav == "V" || sStav == "S" || sStav == "E")
          lst.Add(a_sAlias + ".\"U_CALLAZA_STAV\" = " + m_Lit(sStav));
      }

      return "WHERE " + string.Join(" AND ", lst.ToArray());
    }

    /// <summary>
    /// The chosen column is inserted into SQL text, so it must pass m_JeMenoStlpca first. "Dátum"
    /// maps to the date expression. "Spolu s DPH" is cast to a decimal with empty treated as 0, so
    /// it sorts numerically. Other names are quoted as identifiers. a_sDovetok becomes a
    /// tie-breaker unless it already starts with the chosen expression: for documents sorted by
    /// "Dátum", T."Datum" DESC is not appended twice.
    /// </summary>
    private string m_Zoradenie(string a_sStlpec, bool a_bZostupne, string a_sPredvolba, string a_sDatum, string a_sDovetok)
    {
      var sStlpec = (a_sStlpec ?? "").Trim();
      if (sStlpec.Length == 0 || !m_JeMenoStlpca(sStlpec))
        return "ORDER BY " + a_sPredvolba;

      string sVyraz;
      if (string.Equals(sStlpec, "Dátum", StringComparison.Ordinal))
        sVyraz = a_sDatum;
      else if (string.Equals(sStlpec, "Spolu s DPH", StringComparison.Ordinal))
        sVyraz = m_Hana()
          ? "TO_DECIMAL(IFNULL(NULLIF(\"Spolu s DPH\", ''), '0'), 19, 4)"
          : "CAST(ISNULL(NULLIF(\"Spolu s DPH\", ''), '0') AS DECIMAL(19,4))";
      else
        sVyraz = "\"" + sStlpec + "\"";

      var sWhere = "ORDER BY " + sVyraz + (a_bZostupne ? " DESC" : " ASC");
      if (!a_sDovetok.StartsWith(sVyraz, StringComparison.Ordinal))
        sWhere = sWhere + ", " + a_sDovetok;
      return sWhere;
    }

    /// <summary>
    /// Allows letters, digits, space, dot, underscore and hyphen, so a double quote can never close
    /// the quoted identifier early.
    /// </summary>
    private static bool m_JeMenoStlpca(string a_s)
    {
      for (var i = 0; i < a_s.Length; i++)
      {
        var c = a_s[i];
        if (!char.IsLetterOrDigit(c) && c != ' ' && c != '.' && c != '_' && c != '-') return false;
      }
      return true;
    }

    private bool m_Hana()
    {
      return _platform == DbPlatform.Hana;
    }

    private string m_Nolock()
    {
      // The NOLOCK hint is SQL Server syntax, so HANA gets nothing.
      return m_Hana() ? "" : " WITH (NOLOCK)";
    }

    private string m_Prefix()
    {
      if (string.IsNullOrEmpty(_sCompanyDb)) return "";
      return m_Hana() ? "\"" + _sCompanyDb + "\"." : "[" + _sCompanyDb + "].dbo.";
    }

    /// <summary>
    /// Doubles single quotes; SQL Server gets an N prefix for Unicode, so "a'b" becomes N'a''b'.
    /// </summary>
    private string m_Lit(string a_s)
    {
      var s = (a_s ?? "").Replace("'", "''");
      return m_Hana() ? "'" + s + "'" : "N'" + s + "'";
    }

    /// <summary>
    /// HANA uses TO_DATE with yyyy-MM-dd; SQL Server uses the yyyyMMdd string, which it reads the
    /// same whatever the language setting. The time part is dropped.
    /// </summary>
    private string m_Datum(DateTime a_dt)
    {
      if (m_Hana()) return "TO_DATE('" + a_dt.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) + "')";
      return "'" + a_dt.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "'";
    }
  }
}
