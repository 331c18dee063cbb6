/*
 * Builds one standalone HTML page from a check result and can save it to disk. m_Html writes the
 * head with embedded CSS, then a header block with the title, company, generation time, key/value
 * lines and warnings. After that it writes either a "nothing found" table or the result table with
 * totals. Each row gets its severity text as a CSS class, so the stylesheet colours that row's
 * first cell. m_DoSuboru saves the page, and every inserted text passes through m_Esc.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Api
{
	/// <summary>
  /// Export vysledku kontroly do jedneho samostatneho HTML.
  /// Ladenie je v CSS; tu sa skladaju len hlavicka, tabulka a stlpec zavaznosti.
  /// </summary>
	public static class KontrolyHtml
	{
		/// <summary>
		/// The rules for tr.CHYBA and tr.POZOR take effect only when a row's severity cell holds
		/// exactly CHYBA or POZOR, because that text becomes the row's class. They colour only the
		/// first cell of the row.
		/// </summary>
		private const string c_sCss =
"\nbody { margin: 0; padding: 20px; background: #e9ebef; color: #111827;\n" +
"       font: 13px/1.45 'Segoe UI', Arial, sans-serif; }\n" +
".hl { max-width: 1600px; margin: 0 auto 10px; }\n" +
"h1 { font-size: 18px; margin: 0 0 4px; }\n" +
".p { color: #6b7280; font-size: 11px; }\n" +

".nast { width: auto; margin: 8px 0 0; background: none; border: 0; }\n" +
".nast td { border: 0; padding: 1px 0; font-size: 12px; }\n" +
".nast td.k { color: #6b7280; padding-right: 14px; white-space: nowrap; }\n" +
".var { margin-top: 6px; color: #b45309; font-size: 12px; }\n" +

"table { border-collapse: collapse; width: 100%; max-width: 1600px; margin: 0 auto;\n" +
"        background: #fff; border: 1px solid #c9cdd4; }\n" +
"th, td { border-bottom: 1px solid #e5e7eb; padding: 5px 8px;\n" +
"         vertical-align: top; text-align: left; }\n" +
"th { background: #f3f4f6; font-size: 11px; text-transform: uppercase;\n" +
"     letter-spacing: .4px; color: #6b7280; border-bottom: 1px solid #111827;\n" +
"     white-space: nowrap; }\n" +
"/* Farbi sa STLPEC ZAVAZNOSTI, nie cely riadok - cely cerveny riadok sa\n" +
"   necita a pri dvesto riadkoch je to stena. */\n" +
"tr.CHYBA td:first-child { color: #b91c1c; font-weight: 700; }\n" +
"tr.POZOR td:first-child { color: #b45309; font-weight: 700; }\n" +
"tr:hover td { background: #f9fafb; }\n" +
".nic { padding: 20px; text-align: center; color: #6b7280; }\n" +
"@media print { body { background: #fff; padding: 0; } tr { break-inside: avoid; } }\n";

		/// <summary>
    /// Cely HTML dokument s vysledkom kontroly.
    /// </summary>
		/// <param name="a_res">Vysledok kontroly.</param>
		/// <param name="a_sFirma">Nazov firmy do hlavicky.</param>
		/// <returns>Retazec</returns>
		public static string m_Html(KontrolaVysledok a_res, string a_sFirma)
    {
      // A null result gives an empty string, so m_DoSuboru would then write an empty file.
      if (a_res == null) return "";
      StringBuilder sb = new StringBuilder();

      sb.Append("<!DOCTYPE html>\n<html lang='sk'>\n<head>\n<meta charset='utf-8'>\n");
      sb.Append("<meta name='viewport' content='width=device-width, initial-scale=1'>\n");
      sb.Append("<title>eFAKTURA – ").Append(m_Esc(a_res.p_Nazov)).Append("</title>\n");
      sb.Append("<style>\n").Append(c_sCss).Append("</style>\n</head>\n<body>\n");

      sb.Append("<div class='hl'><h1>").Append(m_Esc(a_res.p_Nazov)).Append("</h1>");
      sb.Append("<div class='p'>");
      sb.Append(m_Esc(a_sFirma)).Append("  &middot;  ");
      // The timestamp is when the page is generated, in the current culture's short date and time
      // ("g") pattern.
      sb.Append(DateTime.Now.ToString("g", CultureInfo.CurrentCulture));
      sb.Append("</div>");
      if (a_res.p_Hlavicka.Count > 0)
      {
        sb.Append("<table class='nast'>");
        foreach (string s in a_res.p_Hlavicka)
        {
          // Each header line splits at its first colon: "Firma: ABC" gives key "Firma" and trimmed
          // value "ABC". With no colon, or a colon at index 0, the whole line becomes the key and
          // the value is empty.
          int i = s.IndexOf(':');
          string k = i > 0 ? s.Substring(0, i) : s;
          string v = i > 0 ? s.Substring(i + 1).Trim() : "";
          sb.Append("<tr><td class='k'>").Append(m_Esc(k)).Append("</td><td>").Append(m_Esc(v)).Append("</td></tr>");
        }
        sb.Append("</table>");
      }
      foreach (string sV in a_res.p_Varovania)
        sb.Append("<div class='var'>").Append(m_Esc(sV)).Append("</div>");
      sb.Append("</div>\n");

      if (a_res.p_Riadky.Count == 0)
      {
        sb.Append("<table><tr><td class='nic'>Nič sa nenašlo – všetko je v poriadku.</td></tr></table>\n");
      }
      else
      {
        int iZv = a_res.m_IndexZavaznosti();
        sb.Append("<table>\n<thead><tr>");
        foreach (KontrolaStlpec st in a_res.p_Stlpce)
          sb.Append("<th>").Append(m_Esc(st.p_Meno)).Append("</th>");
        sb.Append("</tr></thead>\n<tbody>\n");

        foreach (string[] r in a_res.p_Riadky)
        {
          string sZv = iZv >= 0 && iZv < r.Length ? r[iZv] : "";
          // The class is escaped so a quote in the data cannot end the attribute. A value
          // containing spaces yields several classes.
          sb.Append("<tr class='").Append(m_Esc(sZv)).Append("'>");
          // The number of cells follows each row's own length, not the number of header columns.
          for (int i = 0; i < r.Length; i++)
            sb.Append("<td>").Append(m_Esc(r[i])).Append("</td>");
          sb.Append("</tr>\n");
        }
        sb.Append("</tbody>\n</table>\n");

        sb.Append("<div class='hl' style='margin-top:10px'><div class='p'>");
        // The partner count equals the number of rows, so it assumes one row per partner.
        sb.Append("Partnerov s nálezom: ").Append(a_res.p_Riadky.Count);
        sb.Append("  &middot;  chýb: ").Append(a_res.m_Pocet("CHYBA"));
        sb.Append("  &middot;  upozornení: ").Append(a_res.m_Pocet("POZOR"));
        sb.Append("</div></div>\n");
      }

      sb.Append("</body>\n</html>\n");
      return sb.ToString();
    }

		/// <summary>
    /// Ulozi HTML do suboru; bez zadanej cesty do %TEMP%. Kodovanie UTF-8 bez BOM.
    /// </summary>
		/// <param name="a_res">Vysledok kontroly.</param>
		/// <param name="a_sFirma">Nazov firmy do hlavicky.</param>
		/// <param name="a_sCesta">Cesta k suboru.</param>
		/// <returns>Retazec</returns>
		public static string m_DoSuboru(KontrolaVysledok a_res, string a_sFirma, string a_sCesta)
    {
      string sCesta = a_sCesta;
      // A null or empty path becomes a temp file stamped to the second. Two calls within the same
      // second get the same name, and the second write replaces the first.
      if (string.IsNullOrEmpty(sCesta))
        sCesta = Path.Combine(Path.GetTempPath(),
          "CALLAZA_kontrola_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".html");
      // The UTF-8 encoding without a BOM matches the meta charset declared in the page.
      File.WriteAllText(sCesta, m_Html(a_res, a_sFirma), new UTF8Encoding(false));
      return sCesta;
    }

		/// <summary>Escapovanie textu pre HTML.</summary>
		/// <param name="a_s">Text.</param>
		/// <returns>Retazec</returns>
		private static string m_Esc(string a_s)
    {
      if (string.IsNullOrEmpty(a_s)) return "";
      // The extra 16 characters leave room for entity expansion without an early buffer regrow.
      StringBuilder sb = new StringBuilder(a_s.Length + 16);
      foreach (char c in a_s)
      {
        switch (c)
        {
          case '&':  sb.Append("&amp;");  break;
          case '<':  sb.Append("&lt;");   break;
          case '>':  sb.Append("&gt;");   break;
          // Both quote kinds are escaped because the same output also goes inside the
          // single-quoted class attribute.
          case '"':  sb.Append("&quot;"); break;
          case '\'': sb.Append("&#39;");  break;
          default:   sb.Append(c);        break;
        }
      }
      return sb.ToString();
    }
  }
}
