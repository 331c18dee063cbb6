/*
 * Looks up a VAT number in the EU VIES REST service and returns a FirmaZViesu. m_Zisti does not
 * throw: bad input, network failure or an unreadable reply each leave p_Platne false and explain
 * the cause in p_Popis. The input is split into a two-letter country and the rest, which fill the
 * URL template's {0} and {1}. The environment variable CALLAZA_VIES_URL can replace that template.
 * m_Rozober reads isValid, name and address, and m_RozoberAdresu splits the address into street,
 * postal code and city.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;

using Newtonsoft.Json.Linq;

namespace CALLAZA.EFAKTURY.Lib.Api
{
  /// <summary>
  /// Lookup result; every string starts as "" and p_Popis always holds a readable outcome.
  /// </summary>
  public class FirmaZViesu
  {
    public bool p_Platne { get; set; }
    public string p_Nazov { get; set; }
    public string p_Adresa { get; set; }
    public string p_Ulica { get; set; }
    public string p_Mesto { get; set; }
    public string p_Psc { get; set; }
    public string p_Popis { get; set; }
  }

  public static class Vies
  {
    private const string c_sUrl = "https://ec.europa.eu/taxation_customs/vies/rest-api/ms/{0}/vat/{1}";

    /// <summary>
    /// Milliseconds, applied to both the connection timeout and the read/write timeout.
    /// </summary>
    private const int c_iCas = 5000;

    public static FirmaZViesu m_Zisti(string a_sIcDph)
    {
      var f = new FirmaZViesu();
      f.p_Platne = false;
      f.p_Nazov = "";
      f.p_Adresa = "";
      f.p_Popis = "";
      f.p_Ulica = "";
      f.p_Mesto = "";
      f.p_Psc = "";

      // Spaces are removed, and the first two characters must be letters, so "sk 12 34" gives
      // country "SK" and number "1234".
      var s = (a_sIcDph ?? "").Trim().Replace(" ", "");
      if (s.Length < 3 || !char.IsLetter(s[0]) || !char.IsLetter(s[1]))
      {
        f.p_Popis = "IC DPH nema tvar krajina+cislo, napr. SK2121163154.";
        return f;
      }
      var sStat = s.Substring(0, 2).ToUpperInvariant();
      var sCislo = s.Substring(2);

      try
      {
        // Sets TLS 1.2 on the process-wide ServicePointManager, which affects other requests in
        // the same process too.
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        var req = (HttpWebRequest)WebRequest.Create(string.Format(CultureInfo.InvariantCulture, Environment.GetEnvironmentVariable("CALLAZA_VIES_URL") ?? c_sUrl, sStat, sCislo));
        req.Method = "GET";
        req.Accept = "application/json";
        // A null proxy bypasses any system proxy.
        req.Proxy = null;
        req.KeepAlive = false;
        req.Timeout = c_iCas;
        req.ReadWriteTimeout = c_iCas;

        string sOdpoved;
        using (var resp = (HttpWebResponse)req.GetResponse())
        using (var sr = new StreamReader(resp.GetResponseStream(), Encoding.UTF8))
          sOdpoved = sr.ReadToEnd();

        m_Rozober(sOdpoved, f);
      }
      catch (WebException ex)
      {
        f.p_Popis = "VIES je nedostupny - " + ex.Message;
      }
      catch (Exception ex)
      {
        f.p_Popis = "VIES zlyhal - " + ex.Message;
      }
      return f;
    }

    private static void m_Rozober(string a_sJson, FirmaZViesu a_f)
    {
      try
      {
        var o = JObject.Parse(a_sJson);
        a_f.p_Platne = m_Bool(o, "isValid");
        if (!a_f.p_Platne)
        {
          a_f.p_Popis = "VIES hovori, ze take IC DPH platne nie je.";
          return;
        }
        a_f.p_Nazov = m_Str(o, "name");
        a_f.p_Adresa = m_Str(o, "address");
        m_RozoberAdresu(a_f);

        a_f.p_Popis = a_f.p_Nazov.Length > 0
          ? "VIES: " + a_f.p_Nazov
          : "IC DPH je platne, ale VIES nazov firmy nedava - niektore staty ho nezverejnuju.";
      }
      catch (Exception ex)
      {
        a_f.p_Popis = "Odpoved VIESu sa neda precitat - " + ex.Message;
      }
    }

    /// <summary>
    /// The first line becomes the street. The second line is split only when it begins with exactly
    /// five digits and a space, so "12345 Town" gives "123 45" and "Town"; otherwise the whole line
    /// is the city. Lines after the second are ignored.
    /// </summary>
    private static void m_RozoberAdresu(FirmaZViesu a_f)
    {
      var s = a_f.p_Adresa;
      if (s.Length == 0) return;
      var lst = s.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
      if (lst.Length > 0) a_f.p_Ulica = lst[0].Trim();
      if (lst.Length < 2) return;

      var sMestoPsc = lst[1].Trim();
      var iCislo = 0;
      while (iCislo < sMestoPsc.Length && char.IsDigit(sMestoPsc[iCislo])) iCislo++;
      if (iCislo == 5 && iCislo < sMestoPsc.Length && sMestoPsc[iCislo] == ' ')
      {
        a_f.p_Psc = sMestoPsc.Substring(0, 3) + " " + sMestoPsc.Substring(3, 2);
        a_f.p_Mesto = sMestoPsc.Substring(iCislo).Trim();
      }
      else
      {
        a_f.p_Mesto = sMestoPsc;
      }
    }

    /// <summary>
    /// A missing or null token and the literal "---" all become "".
    /// </summary>
    private static string m_Str(JObject a_o, string a_sMeno)
    {
      try
      {
        var t = a_o[a_sMeno];
        if (t == null || t.Type == JTokenType.Null) return "";
        var s = Convert.ToString(t).Trim();
        return s == "---" ? "" : s;
      }
      catch
      {
        return "";
      }
    }

    /// <summary>
    /// A missing flag, or one that cannot convert, counts as false.
    /// </summary>
    private static bool m_Bool(JObject a_o, string a_sMeno)
    {
      try
      {
        var t = a_o[a_sMeno];
        return t != null && Convert.ToBoolean(t);
      }
      catch
      {
        return false;
      }
    }
  }
}
