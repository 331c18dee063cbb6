/*
 * Gives ListView rows an order by comparing the text of the p_Stlpec subitem of two rows, using
 * the first reading both cells accept: an exact dd.MM.yyyy date, then a current-culture decimal,
 * then case-insensitive text.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Triedenie riadkov ListView podľa jedného stĺpca: dátumy (dd.MM.yyyy) a čísla podľa hodnoty,
	/// ostatné ako text. p_Stlpec -1 = netriedi sa.
	/// </summary>
	public class PorovnavacStlpcov : IComparer
	{
		public PorovnavacStlpcov()
		{
			p_Stlpec = -1;
		}

		public int p_Stlpec { get; set; }

		public bool p_Zostupne { get; set; }

		public int Compare(object a_x, object a_y)
		{
			if (p_Stlpec < 0)
				return 0;

			int i = m_Porovnaj(m_Text(a_x as ListViewItem), m_Text(a_y as ListViewItem));
			return p_Zostupne ? -i : i;
		}

		private string m_Text(ListViewItem a_it)
		{
			// A null item or a column past its subitems gives empty text, which is neither a date
			// nor a number, so that pair is ordered as text.
			if (a_it == null || p_Stlpec >= a_it.SubItems.Count)
				return "";
			return a_it.SubItems[p_Stlpec].Text ?? "";
		}

		/// <summary>
		/// A typed comparison needs both cells to parse, so a date next to a plain word is ordered
		/// as text.
		/// </summary>
		private static int m_Porovnaj(string a_s1, string a_s2)
		{
			DateTime d1, d2;
			if (DateTime.TryParseExact(a_s1, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d1)
			 && DateTime.TryParseExact(a_s2, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out d2))
				return d1.CompareTo(d2);

			decimal m1, m2;
			if (decimal.TryParse(a_s1, NumberStyles.Number, CultureInfo.CurrentCulture, out m1)
			 && decimal.TryParse(a_s2, NumberStyles.Number, CultureInfo.CurrentCulture, out m2))
				return m1.CompareTo(m2);

			return string.Compare(a_s1, a_s2, StringComparison.CurrentCultureIgnoreCase);
		}
	}
}
