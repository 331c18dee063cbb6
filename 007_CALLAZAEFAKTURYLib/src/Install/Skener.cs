using System;
using System.Collections.Generic;
using System.Text;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Lib.Install
{
	/// <summary>
	/// Jeden zistený rozdiel medzi tým, čo je v databáze, a tým, čo obsahuje dodávka.
	/// </summary>
	public class RozdielStlpca
	{
		/// <summary>
		/// Názov stĺpca.
		/// </summary>
		public string p_Stlpec { get; set; }
		/// <summary>
		/// Hodnota v dodávke.
		/// </summary>
		public string p_Jeho { get; set; }
		/// <summary>
		/// Hodnota v databáze.
		/// </summary>
		public string p_Nas { get; set; }
		/// <summary>
		/// Prehľadný text pre zobrazenie používateľovi.
		/// </summary>
		public override string ToString()
		{
			return Texty.m_T("{0}   jeho: {1}   náš: {2}", this.p_Stlpec, m_Skrat(this.p_Jeho), m_Skrat(this.p_Nas));
		}
		/// <summary>
		/// Skráti nadlhú hodnotu na prehľadnú dĺžku.
		/// </summary>
		private static string m_Skrat(string a_s)
		{
			// NULL and an empty string get different markers so the operator can tell them apart.
			if (a_s == null) return "(NULL)";
			if (a_s.Length == 0) return "(prazdne)";
			// Line breaks become spaces so each difference stays on one line of the summary. The
			// length limit below is checked on this trimmed text, not on the raw value.
			string s = a_s.Replace("\r", " ").Replace("\n", " ").Trim();
			// Values longer than 60 characters become the first 57 plus "...", so the result is
			// never longer than 60. For example, a 100-character value shows as 57 characters and
			// "...".
			if (s.Length > 60) return s.Substring(0, 57) + "...";
			return s;
		}
	}
	/// <summary>
	/// Plán zmazania celých riadkov jednej tabuľky v režime "Nahradiť".
	/// Riadky sa pred zmazaním zálohujú.
	/// </summary>
	public class PlanVymazu
	{
		/// <summary>
		/// Názov tabuľky.
		/// </summary>
		public string p_Tabulka { get; set; }
		/// <summary>
		/// WHERE podmienka výberu riadkov.
		/// </summary>
		public string p_Podmienka { get; set; }
		/// <summary>
		/// Počet riadkov, ktoré sa zmažú.
		/// </summary>
		public int p_Pocet { get; set; }
		/// <summary>
		/// Záloha zmazaných riadkov.
		/// </summary>
		public string p_Zaloha { get; set; }
		/// <summary>
		/// Prehľadný text pre zobrazenie používateľovi.
		/// </summary>
		public override string ToString()
		{
			// The arrow and backup name appear only when a backup is set.
			return this.p_Tabulka + "  " + this.p_Pocet.ToString() + " riadkov" + (string.IsNullOrEmpty(this.p_Zaloha) ? "" : "  -> " + this.p_Zaloha);
		}
	}
	/// <summary>
	/// Nález pri inštalácii jedného záznamu z balíčka.
	/// </summary>
	public class NalezInstalacie
	{
		/// <summary>
		/// Konštruktor.
		/// </summary>
		public NalezInstalacie()
		{
			this.p_Rozdiely = new List<RozdielStlpca>();
		}
		/// <summary>
		/// Záznam z dodávky.
		/// </summary>
		public DodavkaZaznam p_Zaznam { get; set; }
		/// <summary>
		/// Rozhodnutie pre záznam.
		/// </summary>
		public Rozhodnutie p_Rozhodnutie { get; set; }
		/// <summary>
		/// Dôvod rozhodnutia, napr. prečo ide o konflikt.
		/// </summary>
		public string p_Preco { get; set; }
		/// <summary>
		/// Rozdiely stĺpcov, len ak existuje v databáze.
		/// </summary>
		public IList<RozdielStlpca> p_Rozdiely { get; private set; }
		/// <summary>
		/// Id cieľa z konfigurácie.
		/// </summary>
		public int p_IdCiela { get; set; }
		/// <summary>
		/// Textový kód cieľa, ak bol uvedený.
		/// </summary>
		public string p_KodCiela { get; set; }
		/// <summary>
		/// Prehľadný text pre zobrazenie používateľovi.
		/// </summary>
		public override string ToString()
		{
			// Throws if p_Zaznam is null, because its table and key are read without a check.
			return this.p_Zaznam.p_Tabulka + " [" + this.p_Zaznam.p_Kluc + "]  " + this.p_Rozhodnutie.ToString() + (string.IsNullOrEmpty(this.p_Preco) ? "" : "  - " + this.p_Preco);
		}
	}
	/// <summary>
	/// Výsledok porovnania balíčka s databázou a plán inštalácie.
	/// </summary>
	public class VysledokInstalacie
	{
		/// <summary>
		/// Konštruktor.
		/// </summary>
		public VysledokInstalacie()
		{
			this.p_Nalezy = new List<NalezInstalacie>();
			this.p_Varovania = new List<string>();
			this.p_Struktura = new List<string>();
			this.p_Vymaz = new List<PlanVymazu>();
		}
		/// <summary>
		/// Nálezy pri jednotlivých záznamoch.
		/// </summary>
		public IList<NalezInstalacie> p_Nalezy { get; private set; }
		/// <summary>
		/// Varovania pre používateľa.
		/// </summary>
		public IList<string> p_Varovania { get; private set; }
		/// <summary>
		/// Čo sa zmaže a predtým zálohuje v režime "Nahradiť".
		/// </summary>
		public IList<PlanVymazu> p_Vymaz { get; private set; }
		/// <summary>
		/// True, ak sa nahráva v režime "Nahradiť" - predtým sa zmaže konfigurácia poštárov tejto dodávky.
		/// </summary>
		public bool p_JeNahradit { get; set; }
		/// <summary>
		/// Počet riadkov, ktoré sa budú mazať.
		/// </summary>
		public int p_VymazeSa
		{
			get
			{
				int s = 0;
				// Sums the row counts of every planned table. For example, plans of 3 and 5 rows
				// give 8.
				foreach (PlanVymazu v in this.p_Vymaz) s += v.p_Pocet;
				return s;
			}
		}
		/// <summary>
		/// Nálezy štruktúrnej kontroly.
		/// </summary>
		public IList<string> p_Struktura { get; private set; }
		/// <summary>
		/// Počet nálezov daného rozhodnutia.
		/// </summary>
		public int m_Pocet(Rozhodnutie a_r)
		{
			int n = 0;
			// This scans the whole list on each call. The summary calls it five times.
			foreach (NalezInstalacie e in this.p_Nalezy) if (e.p_Rozhodnutie == a_r) n++;
			return n;
		}
		/// <summary>
		/// True, ak sú konflikty.
		/// </summary>
		public bool p_SuKonflikty { get { return this.m_Pocet(Rozhodnutie.Konflikt) > 0; } }
		/// <summary>
		/// Prehľadný text pre zobrazenie používateľovi.
		/// </summary>
		public string m_Prehlad()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in this.p_Struktura) sb.AppendLine("  [struktura] " + s);
			// The blank separator line is added only when there were structure findings.
			if (this.p_Struktura.Count > 0) sb.AppendLine();
			// The deletion plan is printed only in replace mode, even if p_Vymaz has entries.
			if (this.p_JeNahradit)
			{
				sb.AppendLine("  " + Texty.m_T("REŽIM NAHRADIŤ - pred nahratím sa zmaže konfigurácia poštárov tejto dodávky:"));
				foreach (PlanVymazu v in this.p_Vymaz) sb.AppendLine("     " + Texty.m_T("zmazať {0}", v.ToString()));
				sb.AppendLine("     " + Texty.m_T("spolu {0} riadkov (každá tabuľka sa predtým zálohuje)", this.p_VymazeSa));
				sb.AppendLine();
			}
			sb.AppendLine("  " + Texty.m_T("nové        : {0}", this.m_Pocet(Rozhodnutie.Novy)));
			sb.AppendLine("  " + Texty.m_T("prepísať    : {0}", this.m_Pocet(Rozhodnutie.Prepisat)));
			sb.AppendLine("  " + Texty.m_T("rovnaká oprava: {0}", this.m_Pocet(Rozhodnutie.RovnakaOprava)));
			sb.AppendLine("  " + Texty.m_T("konflikty   : {0}", this.m_Pocet(Rozhodnutie.Konflikt)));
			sb.AppendLine("  " + Texty.m_T("cudzie      : {0}", this.m_Pocet(Rozhodnutie.Cudzi)));
			// Conflicts are listed in the order of p_Nalezy, each followed by its column
			// differences.
			foreach (NalezInstalacie n in this.p_Nalezy)
			{
				if (n.p_Rozhodnutie == Rozhodnutie.Konflikt)
				{
					sb.AppendLine();
					sb.AppendLine("  " + Texty.m_T("KONFLIKT  {0} / {1}", n.p_Zaznam.p_Tabulka, n.p_Zaznam.p_Kluc));
					foreach (RozdielStlpca r in n.p_Rozdiely) sb.AppendLine("     " + r.ToString());
				}
			}
			// Warnings always come last, after the counts and conflicts.
			foreach (string v in this.p_Varovania) sb.AppendLine("  [!] " + v);
			return sb.ToString();
		}
	}
}
