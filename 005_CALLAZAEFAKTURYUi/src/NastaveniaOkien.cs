using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Ui
{
	// Súbor s nastaveniami obrazoviek eFAKTURY (AB1A_EFAKTURY.xml).
	// Nastavenia sú rozdelené pre každú firmu (databázu) zvlášť a v nej
	// pre každé okno zvlášť; zápis prepíše len časť daného okna.
	public static class NastaveniaOkien
	{
		const string c_sKoren = "AB1A_EFAKTURY";
		const string c_sSubor = "AB1A_EFAKTURY.xml";

		static string _sCesta;
		static XmlDocument _doc;

		/// <summary>Najmenšia šírka stĺpca, ktorá sa z uložených nastavení prevezme.</summary>
		public const int c_iStlpecMin = 16;

		static string m_Cesta()
		{
			if (_sCesta != null)
				return _sCesta;

			_sCesta = System.IO.Path.Combine(
				System.IO.Path.Combine(
					Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
					"CALLAZA"),
				c_sSubor);
			return _sCesta;
		}

		/// <summary>
		/// Loaded once and kept in memory; later reads and writes use this copy, not the file on
		/// disk.
		/// </summary>
		static XmlDocument m_Doc()
		{
			if (_doc != null)
				return _doc;

			_doc = new XmlDocument();
			try
			{
				if (File.Exists(m_Cesta()))
				{
				_doc.Load(m_Cesta());
				if (_doc.DocumentElement != null)
					return _doc;
				}
			}
			catch
			{
				// A file that fails to load is replaced by an empty document, so the next save
				// overwrites it.
				_doc = new XmlDocument();
			}

			// Reached when the file is missing or could not be read. Every later lookup relies on
			// this root.
			_doc.AppendChild(_doc.CreateElement(c_sKoren));
			return _doc;
		}

		static XmlElement m_Firma(XmlDocument a_doc, string a_sFirma, bool a_bZaloz)
		{
			string sFirma = (a_sFirma ?? "").Trim();

			foreach (XmlNode t_vNode in a_doc.DocumentElement.ChildNodes)
			{
				XmlElement t_el = t_vNode as XmlElement;
				if (t_el == null || t_el.LocalName != "Firma")
					continue;
				// The db attribute is matched ignoring case after trimming. Null and blank firm
				// names both map to "".
				if (string.Equals(t_el.GetAttribute("db"), sFirma,
						StringComparison.OrdinalIgnoreCase))
					return t_el;
			}

			if (!a_bZaloz)
				return null;

			XmlElement t_novy = a_doc.CreateElement("Firma");
			t_novy.SetAttribute("db", sFirma);
			a_doc.DocumentElement.AppendChild(t_novy);
			return t_novy;
		}

		static XmlElement m_Okno(XmlElement a_firma, string a_sOkno, bool a_bZaloz)
		{
			if (a_firma == null)
				return null;

			foreach (XmlNode t_vNode in a_firma.ChildNodes)
			{
				XmlElement t_el = t_vNode as XmlElement;
				// Window names are matched case-sensitively and also become element names, so they
				// must be valid XML names.
				if (t_el != null && t_el.LocalName == a_sOkno)
					return t_el;
			}

			if (!a_bZaloz)
				return null;

			XmlElement t_novy = a_firma.OwnerDocument.CreateElement(a_sOkno);
			a_firma.AppendChild(t_novy);
			return t_novy;
		}

		/// <summary>Všetko uložené pre dané okno a firmu. Ak nič uložené nie je
		/// alebo sa súbor nedá prečítať, vráti prázdny slovník.</summary>
		public static IDictionary<string, string> m_Citaj(string a_sFirma, string a_sOkno)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>(
				StringComparer.OrdinalIgnoreCase);
			try
			{
				XmlElement t_el = m_Okno(m_Firma(m_Doc(), a_sFirma, false), a_sOkno, false);
				if (t_el == null)
					return dic;

				foreach (XmlNode t_node in t_el.ChildNodes)
				{
					XmlElement t_polozka = t_node as XmlElement;
					if (t_polozka != null)
						dic[t_polozka.LocalName] = t_polozka.InnerText;
				}
			}
			catch
			{
				// Okno sa otvorí bez uložených nastavení.
			}
			return dic;
		}

		/// <summary>Uloží nastavenia pre dané okno a firmu (prepíše celé
		/// staré okno). Vráti prázdny retazec, ak sa to podarilo; inak
		/// text chyby.</summary>
		public static string m_Zapis(string a_sFirma, string a_sOkno,
			IDictionary<string, string> a_dic)
		{
			// Null leaves the stored window untouched and still reports success.
			if (a_dic == null)
				return "";

			try
			{
				XmlDocument doc = m_Doc();
				XmlElement t_el = m_Okno(m_Firma(doc, a_sFirma, true), a_sOkno, true);
				// Drops every earlier item of this window, so keys missing from a_dic are not
				// kept.
				t_el.RemoveAll();

				foreach (KeyValuePair<string, string> t_par in a_dic)
				{
					XmlElement t_polozka = doc.CreateElement(t_par.Key);
					t_polozka.InnerText = t_par.Value ?? "";
					t_el.AppendChild(t_polozka);
				}

				string sAdresar = Path.GetDirectoryName(m_Cesta());
				if (!Directory.Exists(sAdresar))
					Directory.CreateDirectory(sAdresar);

				doc.Save(m_Cesta());
				return "";
			}
			catch (Exception t_ex)
			{
				return t_ex.Message;
			}
		}

		/// <summary>Šírky stĺpcov na jeden retazec v tvare
		/// MENO=PIXELY|MENO=PIXELY; nekladné šírky sa vynechajú.</summary>
		public static string m_SirkyDoRetazca(IDictionary<string, int> a_dic)
		{
			if (a_dic == null || a_dic.Count == 0)
				return "";

			StringBuilder t_sb = new StringBuilder();
			foreach (KeyValuePair<string, int> t_par in a_dic)
			{
				if (t_par.Value <= 0)
					continue;

				if (t_sb.Length > 0)
					t_sb.Append('|');

				// Invariant digits make the text parse the same in every culture. Example: {A=120,
				// B=0} gives "A=120".
				t_sb.Append(t_par.Key).Append('=').Append(
					t_par.Value.ToString(CultureInfo.InvariantCulture));
			}
			return t_sb.ToString();
		}

		/// <summary>Opačne k m_SirkyDoRetazca, ale len pre mená, ktoré v
		/// <paramref name="a_dic"/> už sú. Šírky menšie ako c_iStlpecMin
		/// a nečitateľné hodnoty sa preskočia.</summary>
		public static void m_SirkyZRetazca(string a_sText,
			IDictionary<string, int> a_dic)
		{
			if (string.IsNullOrEmpty(a_sText) || a_dic == null)
				return;

			// Example: "A=80|B=10|C=x" with keys A, B and C sets only A to 80. B is below
			// c_iStlpecMin and C does not parse.
			foreach (string t_seg in a_sText.Split('|'))
			{
				// LastIndexOf lets the name itself contain '='. A segment with an empty name or an
				// empty value is skipped.
				int i = t_seg.LastIndexOf('=');
				if (i <= 0 || i == t_seg.Length - 1)
					continue;

				string sMeno = t_seg.Substring(0, i);
				int t_i;
				if (!a_dic.ContainsKey(sMeno))
					continue;

				if (!int.TryParse(t_seg.Substring(i + 1), NumberStyles.Integer,
						CultureInfo.InvariantCulture, out t_i))
					continue;

				if (t_i < c_iStlpecMin)
					continue;

				a_dic[sMeno] = t_i;
			}
		}
	}
}
