/*
 * Holds the state of one database for the installer and turns it into readable Slovak text.
 * InstalaciaStav describes what exists and what was delivered, InstalaciaPrava judges whether the
 * login has enough rights and says what is missing, and InstalaciaKrok is one result line. When
 * rights are attached, m_Popis calls m_Preco, so one description covers both the database and the
 * login.
 */
using System.Collections.Generic;
using System.Text;


namespace CALLAZA.EFAKTURY.Lib.Install
{
	/// <summary>
	/// Stav jednej databázy.
	/// </summary>
	public class InstalaciaStav
	{
		/// <summary>
		/// The list is created here so m_Popis can copy p_Verzie without a null check; because the
		/// setter is private, callers fill this same list.
		/// </summary>
		public InstalaciaStav() { p_Verzie = new List<string>(); }

		public string p_Db { get; set; }
		public bool p_Je { get; set; }
		public int p_Tabuliek { get; set; }
		public int p_TabuliekCakanych { get; set; }
		public IList<string> p_Verzie { get; private set; }
		public string p_VerziaDennik { get; set; }
		public string p_PoslednaDodavka { get; set; }
		public int p_Zaznamov { get; set; }
		public string p_PoslednaInstalacia { get; set; }
		public InstalaciaPrava p_Prava { get; set; }

		/// <summary>
		/// The text is built in a fixed order: existence, table count, delivery records and
		/// version, last delivery and last change, then the login verdict. A missing database skips
		/// everything except the verdict.
		/// </summary>
		public string m_Popis()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("Databáza ").Append(p_Db).Append(": ");
			if (!p_Je)
				sb.AppendLine("NEEXISTUJE - treba ju založiť (Vykonaj).");
			else
			{
				sb.Append("existuje, naše tabuľky ").Append(p_Tabuliek)
				  .Append(" z ").Append(p_TabuliekCakanych).AppendLine(".");
				if (p_Zaznamov == 0)
					sb.AppendLine("Dodávka: zatiaľ žiadna - niet záznamu s naším CALLAZA_UID.");
				else
				{
					sb.Append("Dodávka: záznamov ").Append(p_Zaznamov).Append(", verzia ");
					// The journal version is preferred. Only without it are versions taken from
					// the records, e.g. "1.2, 1.3", or "neuvedená" when none are known.
					if (!string.IsNullOrEmpty(p_VerziaDennik))
						sb.AppendLine(p_VerziaDennik);
					else
					{
						List<string> asV = new List<string>(p_Verzie);
						sb.Append(asV.Count == 0 ? "neuvedená" : string.Join(", ", asV.ToArray()))
						  .AppendLine("  (zo záznamov - denník ešte nie je)");
					}
				}
				if (!string.IsNullOrEmpty(p_PoslednaDodavka))
					sb.Append("Posledná dodávka: ").AppendLine(p_PoslednaDodavka);
				if (!string.IsNullOrEmpty(p_PoslednaInstalacia))
					sb.Append("Posledný zásah: ").AppendLine(p_PoslednaInstalacia);
			}
			if (p_Prava != null)
				sb.AppendLine("Prihlásenie: " + p_Prava.m_Preco());
			return sb.ToString();
		}
	}

	/// <summary>
	/// Práva prihlásenia na založenie a úpravu databáz.
	/// </summary>
	public class InstalaciaPrava
	{
		public string p_Kto { get; set; }
		public bool p_JeDb { get; set; }
		public bool p_MozeZalozitDb { get; set; }
		public bool p_MozeZalozitTabulky { get; set; }
		public bool p_MozeMenit { get; set; }

		public bool p_Staci
		{
			// On an existing database the login must be able both to create tables and to alter
			// objects; otherwise creating the database is all it needs.
			get { return p_JeDb ? (p_MozeZalozitTabulky && p_MozeMenit) : p_MozeZalozitDb; }
		}

		public string m_Preco()
		{
			if (p_Staci) return "prihlásenie " + p_Kto + " na inštaláciu stačí";
			StringBuilder sb = new StringBuilder();
			sb.Append("prihlásenie ").Append(p_Kto).Append(" nestačí - chýba ");
			// For example, on an existing database with neither right the text ends "právo
			// zakladať tabuľky a právo meniť existujúce objekty"; the " a " joiner is added only
			// when both rights are missing.
			if (!p_JeDb && !p_MozeZalozitDb) sb.Append("právo založiť databázu");
			else
			{
				if (!p_MozeZalozitTabulky) sb.Append("právo zakladať tabuľky");
				if (!p_MozeMenit)
				{
					if (!p_MozeZalozitTabulky) sb.Append(" a ");
					sb.Append("právo meniť existujúce objekty");
				}
			}
			return sb.ToString();
		}
	}

	/// <summary>Jeden riadok o tom, čo sa urobilo alebo čo sa nepodarilo.</summary>
	public class InstalaciaKrok
	{
		public char p_Znak { get; set; }      // + urobené, ' ' nič sa nezmenilo, ! chyba
		public string p_Co { get; set; }
		public string p_Text { get; set; }
		/// <summary>
		/// For example '+', "prihlásenie X", "ZALOŽENÉ" gives "+ prihlásenie X   ZALOŽENÉ".
		/// </summary>
		public override string ToString() { return p_Znak + " " + p_Co + "   " + p_Text; }
	}
}
