/*
 * Finds the organization ID for the current company among those returned by a KurierApi scenario,
 * or explains why it cannot. m_Zisti runs the scenario named by m_MenoScenara. It turns the
 * parallel result lists into records with m_ZVysledku and reads the company's own tax IDs with
 * m_NaseIdentifikatory. Both sides are normalized by m_Norm and compared by m_Sedi. Exactly one
 * matching organization is accepted. Every other outcome returns "" and puts the reason in the out
 * parameter, which stays "" on success, while the optional StringBuilder collects a trace.
 */
using System;
using System.Data;
using System.Text;

using CALLAZA.EFAKTURY.Lib.Config;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Kurier;

namespace CALLAZA.EFAKTURY.Lib.Api
{
  /// <summary>
  /// One organization built from a single index of the scenario's result lists. ToString feeds both
  /// the log and error texts, and shows blank identifiers as "-".
  /// </summary>
  internal class OrganizaciaPostara
  {
    public string p_Id { get; set; }
    public string p_Nazov { get; set; }
    public string p_Ico { get; set; }
    public string p_Dic { get; set; }
    public string p_IcDph { get; set; }
    public string p_PeppolId { get; set; }

    public override string ToString()
    {
      return "id " + p_Id + "  " + p_Nazov + "   ICO " + m_Alebo(p_Ico) + ", DIC " + m_Alebo(p_Dic) + ", IC DPH " + m_Alebo(p_IcDph) + ", PEPPOL " + m_Alebo(p_PeppolId);
    }

    private static string m_Alebo(string a_s)
    {
      return string.IsNullOrEmpty(a_s) ? "-" : a_s;
    }
  }

  public static class OrganizationLoggedUser
  {
    /// <summary>
    /// Null parts count as empty and both parts are trimmed, so a_sKurier " A " with a_sMod "P"
    /// gives "ORGID_A_P".
    /// </summary>
    public static string m_MenoScenara(string a_sKurier, string a_sMod)
    {
      return "ORGID_" + (a_sKurier ?? "").Trim() + "_" + (a_sMod ?? "").Trim();
    }

    /// <summary>
    /// False for a null or blank value, and also when a non-blank a_sTajne equals the trimmed value
    /// ignoring case, so "abc" against "ABC" is false.
    /// </summary>
    public static bool m_JePlatne(string a_sHodnota, string a_sTajne)
    {
      var s = (a_sHodnota ?? "").Trim();
      if (s.Length == 0) return false;
      var sTajne = (a_sTajne ?? "").Trim();
      if (sTajne.Length > 0 && string.Equals(s, sTajne, StringComparison.OrdinalIgnoreCase)) return false;
      return true;
    }

    /// <summary>
    /// Checks run in order, and each failure returns "" at once: missing client, exception,
    /// scenario error, unreadable result, empty list, no own IDs, then zero or several matches.
    /// </summary>
    public static string m_Zisti(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb,
      IKurierApiClient a_kurier, string a_sKurier, string a_sMod, StringBuilder a_sbLog, out string a_sChyba)
    {
      a_sChyba = "";
      var sScenar = m_MenoScenara(a_sKurier, a_sMod);
      if (a_kurier == null)
      {
        a_sChyba = "Klient KurierApi nie je k dispozicii.";
        return "";
      }

      KurierApiResult kur;
      try
      {
        // Only the scenario name and company database are passed; every other argument is zero,
        // empty or false.
        kur = a_kurier.m_Run(sScenar, a_sCompanyDb, 0, "", "", 0, 0, false, false, "", "");
      }
      catch (Exception ex)
      {
        a_sChyba = "Volanie scenara " + sScenar + " zlyhalo: " + ex.Message;
        return "";
      }

      // Either an error code or an error message alone counts as failure, even if data came back.
      if (!string.IsNullOrEmpty(kur.p_ErrorCode) || !string.IsNullOrEmpty(kur.p_ErrorMsg))
      {
        a_sChyba = sScenar + " vratil chybu " + kur.p_ErrorCode + " " + kur.p_ErrorMsg;
        return "";
      }

      // m_ZVysledku reports a missing OrgId list, and the first 300 characters of the raw reply
      // are appended to help diagnose the webservice mapping.
      var lst = m_ZVysledku(kur, out a_sChyba);
      if (!string.IsNullOrEmpty(a_sChyba))
      {
        a_sChyba = a_sChyba + "   Surova odpoved: " + m_Skrat(kur.p_Raw, 300);
        return "";
      }

      if (a_sbLog != null)
      {
        a_sbLog.AppendLine("  " + sScenar + " vratil organizacii: " + lst.Count);
        foreach (var o in lst) a_sbLog.AppendLine("    " + o);
      }
      if (lst.Count == 0)
      {
        a_sChyba = "Epostar " + a_sKurier + " nevratil ziadnu organizaciu. Skontroluj API kluc v @CALLAZA_FPOSTAR - patri tejto firme?";
        return "";
      }

      var lstNase = m_NaseIdentifikatory(a_con, a_sql, a_sCompanyDb);
      if (a_sbLog != null)
        a_sbLog.AppendLine("  identifikatory firmy z OADM: " + (lstNase.Count == 0 ? "(ziadne)" : string.Join(", ", m_Pole(lstNase))));

      var lstSedi = new System.Collections.Generic.List<OrganizaciaPostara>();
      foreach (var o in lst) if (m_Sedi(o, lstNase)) lstSedi.Add(o);

      // Only a single match is trusted; zero or multiple matches fall through to the error
      // branches below.
      if (lstSedi.Count == 1 ) return (lstSedi[0].p_Id ?? "").Trim();

      var sVratil = new StringBuilder();
      foreach (var o in lst) sVratil.Append(sVratil.Length > 0 ? "; " : "").Append(o.ToString());

      // Checked before the no-match case because without own IDs m_Sedi always returns false, so
      // "no match" would be misleading.
      if (lstNase.Count == 0)
      {
        a_sChyba = "Vo firme " + a_sCompanyDb + " nie su v OADM vyplnene ICO/DIC/IC DPH, takze sa niet s cim porovnat. Doplnit ich do OADM, alebo zapisat identifikator rucne do @CALLAZA_FPOSTAR.U_CALLAZA_LOGIN." +
          "   Epostar vratil: " + sVratil;
        return "";
      }

      if (lstSedi.Count == 0)
      {
        a_sChyba = "Ziadna z " + lst.Count + " organizacii nesedi s udajmi firmy " + a_sCompanyDb + "." +
          "   My mame: " + string.Join(", ", m_Pole(lstNase)) + "   Epostar vratil: " + sVratil +
          "   Prijem sa nespusti - mohli by prist cudzie faktury. Skontroluj, ci API kluc patri tejto firme, alebo zapis identifikator rucne do @CALLAZA_FPOSTAR.U_CALLAZA_LOGIN.";
        return "";
      }

      a_sChyba = "S udajmi firmy " + a_sCompanyDb + " sedi " + lstSedi.Count + " organizacii - neda sa rozhodnut. Zapisat identifikator rucne do @CALLAZA_FPOSTAR.U_CALLAZA_LOGIN." +
        "   Epostar vratil: " + sVratil;
      return "";
    }

    /// <summary>
    /// The lists are aligned by index, and OrgId decides how many records exist; shorter companion
    /// lists just yield "" through m_Prvok.
    /// </summary>
    private static System.Collections.Generic.IList<OrganizaciaPostara> m_ZVysledku(KurierApiResult a_kur, out string a_sChyba)
    {
      a_sChyba = "";
      var lst = new System.Collections.Generic.List<OrganizaciaPostara>();

      var lstId = a_kur.m_GetList("OrgId");
      var lstIco = a_kur.m_GetList("OrgIco");
      var lstDic = a_kur.m_GetList("OrgDic");
      var lstIcDph = a_kur.m_GetList("OrgIcDph");
      var lstPeppol = a_kur.m_GetList("OrgPeppolId");
      var lstNazov = a_kur.m_GetList("OrgName");

      if (lstId.Count == 0)
      {
        a_sChyba = "Scenar nevratil OrgId. Skontroluj vystupne parametre webservisu - OrgId musi mat Opak = 'Y', lebo odpoved je pole (napr. $.organizations[*].id).";
        return lst;
      }

      // Trailing empty IDs are dropped and interior empty ones are skipped, so with IDs
      // ["1","","2",""] two records result, built from indexes 0 and 2.
      var n = lstId.Count;
      while (n > 0 && string.IsNullOrEmpty(lstId[n - 1])) n--;
      for (var i = 0; i < n; i++)
      {
        if (string.IsNullOrEmpty(lstId[i])) continue;
        lst.Add(new OrganizaciaPostara
        {
          p_Id = (lstId[i] ?? "").Trim(),
          p_Ico = m_Prvok(lstIco, i),
          p_Dic = m_Prvok(lstDic, i),
          p_IcDph = m_Prvok(lstIcDph, i),
          p_PeppolId = m_Prvok(lstPeppol, i),
          p_Nazov = m_Prvok(lstNazov, i)
        });
      }
      return lst;
    }

    private static string m_Prvok(System.Collections.Generic.IList<string> a_lst, int a_i)
    {
      if (a_lst == null || a_i >= a_lst.Count || a_lst[a_i] == null) return "";
      return a_lst[a_i].Trim();
    }

    /// <summary>
    /// Reads the three tax ID columns with one scalar query each. An exception on one column is
    /// swallowed so the others are still tried. Values are normalized and deduplicated, so equal
    /// IDs in two columns appear once.
    /// </summary>
    private static System.Collections.Generic.IList<string> m_NaseIdentifikatory(IDbConnection a_con, SqlSourceProvider a_sql, string a_sCompanyDb)
    {
      var lst = new System.Collections.Generic.List<string>();
      // HANA uses "DB". and SQL Server uses [DB].dbo.; an empty database name means no prefix.
      var sPrefix = string.IsNullOrEmpty(a_sCompanyDb) ? "" :
        a_sql.p_Platform == DbPlatform.Hana ? "\"" + a_sCompanyDb + "\"." : "[" + a_sCompanyDb + "].dbo.";
      foreach (var sStlpec in new[] { "TaxIdNum", "TaxIdNum2", "TaxIdNum3" })
      {
        try
        {
          using (var cmd = a_con.CreateCommand())
          {
            var dic = new System.Collections.Generic.Dictionary<string, string>();
            dic["FirmaDB"] = sPrefix;
            dic["Stlpec"] = sStlpec;
            cmd.CommandText = a_sql.m_GetSelect("SelectOadmIdentifikator", dic);
            cmd.CommandTimeout = 30;
            var obj = cmd.ExecuteScalar();
            if (obj == null || obj == DBNull.Value) continue;
            var s = m_Norm(Convert.ToString(obj));
            if (s.Length > 0 && !lst.Contains(s)) lst.Add(s);
          }
        }
        catch { }
      }
      return lst;
    }

    /// <summary>
    /// Only ICO, DIC and IC DPH are compared, not the PEPPOL ID. Blank values never match.
    /// </summary>
    private static bool m_Sedi(OrganizaciaPostara a_o, System.Collections.Generic.IList<string> a_lstNase)
    {
      if (a_lstNase.Count == 0) return false;
      foreach (var sText in new[] { a_o.p_Ico, a_o.p_Dic, a_o.p_IcDph })
      {
        var s = m_Norm(sText);
        if (s.Length == 0) continue;
        foreach (var sNase in a_lstNase)
          if (string.Equals(s, sNase, StringComparison.OrdinalIgnoreCase)) return true;
      }
      return false;
    }

    /// <summary>
    /// Keeps letters and digits in upper case, then drops a two-letter prefix when everything after
    /// it is digits. For example "sk 12-34" becomes "SK1234" and then "1234", so a VAT number with
    /// a country prefix matches the bare number.
    /// </summary>
    private static string m_Norm(string a_s)
    {
      if (string.IsNullOrEmpty(a_s)) return "";
      var sb = new StringBuilder();
      foreach (var c in a_s)
        if (char.IsLetterOrDigit(c)) sb.Append(char.ToUpperInvariant(c));
      var s = sb.ToString();
      if (s.Length > 2 && char.IsLetter(s[0]) && char.IsLetter(s[1]))
      {
        var bCislo = true;
        for (var i = 2; i < s.Length; i++) if (!char.IsDigit(s[i])) { bCislo = false; break; }
        if (bCislo) s = s.Substring(2);
      }
      return s;
    }

    /// <summary>
    /// Newlines become spaces, and text over the limit is cut and marked, so 305 characters become
    /// the first 300 plus "...".
    /// </summary>
    private static string m_Skrat(string a_s, int a_iMax)
    {
      var s = (a_s ?? "").Replace(Environment.NewLine, " ").Trim();
      return s.Length <= a_iMax ? s : s.Substring(0, a_iMax) + "...";
    }

    /// <summary>
    /// Copies the list into an array so string.Join can take it.
    /// </summary>
    private static string[] m_Pole(System.Collections.Generic.IList<string> a_lst)
    {
      var lst = new string[a_lst.Count];
      a_lst.CopyTo(lst, 0);
      return lst;
    }
  }
}
