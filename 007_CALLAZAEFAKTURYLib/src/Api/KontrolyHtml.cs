using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Api {

	/// <summary>Kontroly v HTML – polniacky na papier.
	///
	/// HTML je vytlac bez instalacie: otvori sa v browseri a
	/// vytlaci sa z neho ako z akehokolvek formulara.
	///
	/// Farbi sa STLPEC ZAVAZNOSTI, nie cely riadok: cely cerveny riadok sa necita a pri
	/// dvesto riadkoch je to stena. Hlavicka sa opakuje pri kazdej strane.</summary>
	public static class KontrolyHtml {

		/// <summary>
		/// Severity highlight hangs on the row class, which is the severity cell's value, and
		/// styles only the first cell of the row. Only rows whose class is exactly CHYBA or POZOR
		/// get a colour.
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

		//─────────────────────────────────────────────────────────────────────────

		/// <summary>Cele HTML do textu.</summary>
		public static string m_Html(KontrolaVysledok a_res, string a_sFirma) {
			// A null result yields an empty string, so m_DoSuboru then writes an empty file.
			if (a_res == null) return "";

			StringBuilder sb = new StringBuilder();
			sb.Append("<!DOCTYPE html>\n<html lang='sk'>\n<head>\n<meta charset='utf-8'>\n");
			sb.Append("<meta name='viewport' content='width=device-width, initial-scale=1'>\n");
			sb.Append("<title>eFAKTURA – ").Append(m_Esc(a_res.p_Nazov)).Append("</title>\n");
			sb.Append("<style>\n").Append(c_sCss).Append("</style>\n</head>\n<body>\n");

			// Nazov, firma a nastavenia, s ktorymi sa kontrola robila
			sb.Append("<div class='hl'><h1>").Append(m_Esc(a_res.p_Nazov)).Append("</h1>");
			sb.Append("<div class='p'>");
			sb.Append(m_Esc(a_sFirma)).Append("  &middot;  ");
			// Local time in the current culture's short format, so the stamp looks different on
			// differently configured machines.
			sb.Append(DateTime.Now.ToString("g", CultureInfo.CurrentCulture));
			sb.Append("</div>");

			if (a_res.p_Hlavicka.Count > 0) {
				sb.Append("<table class='nast'>");
				foreach (string s in a_res.p_Hlavicka) {
					// Split at the first colon only, so later colons stay in the value. "Mena:
					// EUR" gives label "Mena" and value "EUR". A line with no colon, or one
					// starting with a colon, becomes a label with an empty value.
					int x = s.IndexOf(':');
					string l = x > 0 ? s.Substring(0, x) : s;
					string h = x > 0 ? s.Substring(x + 1).Trim() : "";
					sb.Append("<tr><td class='k'>").Append(m_Esc(l)).Append("</td>");
					sb.Append("<td>").Append(m_Esc(h)).Append("</td></tr>");
				}
				sb.Append("</table>");
			}
			foreach (string s in a_res.p_Varovania) {
				sb.Append("<div class='var'>").Append(m_Esc(s)).Append("</div>");
			}
			sb.Append("</div>\n");

			// Returns early, so an empty result gets no totals footer.
			if (a_res.p_Riadky.Count == 0) {
				// Ciste "v poriadku" sa nesmie tvarit ako chyba stranky.
				sb.Append("<table><tr><td class='nic'>Nič sa nenašlo – všetko je v poriadku.</td></tr></table>\n");
				sb.Append("</body>\n</html>\n");
				return sb.ToString();
			}

			int iZav = a_res.m_IndexZavaznosti();
			sb.Append("<table>\n<thead><tr>");
			foreach (KontrolaStlpec sc in a_res.p_Stlpce) {
				sb.Append("<th>").Append(m_Esc(sc.p_Meno)).Append("</th>");
			}
			sb.Append("</tr></thead>\n<tbody>\n");

			foreach (string[] r in a_res.p_Riadky) {
				// If no severity column is found, or a row is shorter than its index, the class is
				// empty and the row is not highlighted.
				string sZav = iZav >= 0 && iZav < r.Length ? r[iZav] : "";
				// The class attribute is single-quoted, so the escaping of the apostrophe in m_Esc
				// keeps a cell value from closing it.
				sb.Append("<tr class='").Append(m_Esc(sZav)).Append("'>");
				for (int k = 0; k < r.Length; k++) {
					sb.Append("<td>").Append(m_Esc(r[k])).Append("</td>");
				}
				sb.Append("</tr>\n");
			}
			sb.Append("</tbody>\n</table>\n");

			// Suhrn dole, ak sa niekto prebera az na koniec.
			sb.Append("<div class='hl' style='margin-top:10px'><div class='p'>");
			sb.Append("Partnerov s nálezom: ").Append(a_res.p_Riadky.Count);
			sb.Append("  &middot;  chýb: ").Append(a_res.m_Pocet("CHYBA"));
			sb.Append("  &middot;  upozornení: ").Append(a_res.m_Pocet("POZOR"));
			sb.Append("</div></div>\n");

			sb.Append("</body>\n</html>\n");
			return sb.ToString();
		}

		//─────────────────────────────────────────────────────────────────────────

		/// <summary>Ulozi HTML do suboru a vrati jeho cestu. Ak cesta nie je zadana,
		/// dá sa to do %TEMP% s casom v nazve, aby sa to nelepilo na predosle.</summary>
		public static string m_DoSuboru(KontrolaVysledok a_res, string a_sFirma, string a_sCesta) {
			string sCesta = a_sCesta;
			if (string.IsNullOrEmpty(sCesta)) {
				// The name is only precise to the second, and WriteAllText overwrites. Two saves
				// within the same second land in one file.
				sCesta = Path.Combine(Path.GetTempPath(),
					"CALLAZA_kontrola_" + DateTime.Now.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".html");
			}
			// UTF-8 without a BOM. The page declares its charset in the meta tag.
			File.WriteAllText(sCesta, m_Html(a_res, a_sFirma), new UTF8Encoding(false));
			return sCesta;
		}

		/// <summary>Escape pre HTML.</summary>
		private static string m_Esc(string a_s) {
			// Null and empty both give "", so callers may pass null.
			if (string.IsNullOrEmpty(a_s)) return "";
			StringBuilder sb = new StringBuilder(a_s.Length + 16);
			foreach (char c in a_s) {
				switch (c) {
					case '&': sb.Append("&amp;");  break;
					case '<': sb.Append("&lt;");   break;
					case '>': sb.Append("&gt;");   break;
					case '"': sb.Append("&quot;");  break;
					case '\'': sb.Append("&#39;");  break;
					default: sb.Append(c);        break;
				}
			}
			return sb.ToString();
		}
	}
}
