/*
 * Checks whether an entered key matches the current time, accepting the current ten-minute window
 * and one window on each side. The entered key is first reduced to its digits. Those digits are
 * parsed as a year-to-minute timestamp and floored to the start of its window. That result is then
 * compared, as an ordinal string, with the keys m_Kluc builds for the shifted reference times.
 */
using System;
using System.Globalization;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Okenný kľúč odvodený zo systémového času – kľúč je platný
	/// v desaťminútovom okne okolo aktuálneho času.
	/// </summary>
	internal static class MasterKluc
	{
		private const int c_iOknoMinut = 10; // veľkosť okna
		private const int c_iOkienDozadu = 1; // akceptované minulé okno
		private const int c_iOkienDopredu = 1; // a budúce okno

		/// <summary>
		/// Zadaný kľúč sedí na zadaný čas? Akceptuje ho aj v susednom
		/// (minulom/budúcom) desaťminútovom okne.
		/// </summary>
		/// <param name="a_sZadane">zadaný kľúč</param>
		/// <param name="a_dtTeraz">čas, voči ktorému sa kľúč overuje</param>
		/// <returns>true, ak kľúč je platný</returns>
		public static bool m_Sedi(string a_sZadane, DateTime a_dtTeraz)
		{
			DateTime dtOklad;

			// A key that cannot be parsed fails before any window comparison.
			if (!m_Rozober(a_sZadane, out dtOklad)) { return false; }

			// Re-flooring the parsed time makes any minute inside a window equivalent, so a key
			// ending 1437 counts as 1430.
			string sKluc = m_Kluc(dtOklad);
			for (int i = -c_iOkienDozadu; i <= c_iOkienDopredu; i++)
			{
				// With i from -1 to 1 this tries now+10, now and now-10 minutes; at 14:37 keys
				// flooring to 14:40, 14:30 or 14:20 pass.
				if (string.Equals(sKluc, m_Kluc(a_dtTeraz.AddMinutes(-i * c_iOknoMinut)), StringComparison.Ordinal))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Načítanie časovej hodnoty z kľúča do DateTime
		/// </summary>
		/// <param name="a_sZadane">zadaný kľúč</param>
		/// <param name="a_dt">oklad z kľúča</param>
		/// <returns>true, ak načítanie prebehlo v poriadku</returns>
		private static bool m_Rozober(string a_sZadane, out DateTime a_dt)
		{
			a_dt = DateTime.MinValue;

			string sKluc = m_Ocisti(a_sZadane);
			// Exactly twelve digits must remain after cleaning; shorter or longer input fails.
			if (sKluc.Length != 12) { return false; }

			return DateTime.TryParseExact(sKluc, "yyyyMMddHHmm", CultureInfo.InvariantCulture, DateTimeStyles.None, out a_dt);
		}

		/// <summary>
		/// Kľúč sedí s aktuálnym systémovým časom?
		/// </summary>
		/// <param name="a_sZadane">zadaný kľúč</param>
		/// <returns>true, ak kľúč je platný</returns>
		public static bool m_Sedi(string a_sZadane) { return m_Sedi(a_sZadane, DateTime.Now); }

		/// <summary>
		/// Kľúč odvodený zo zadaného času zaokrúhleného nadol na začiatok okna
		/// </summary>
		public static string m_Kluc(DateTime a_dt)
		{
			// Integer division floors the minute, so 37/10*10 = 30, and seconds are dropped.
			DateTime dtOklad = new DateTime(a_dt.Year, a_dt.Month, a_dt.Day, a_dt.Hour, a_dt.Minute / c_iOknoMinut * c_iOknoMinut, 0);
			return dtOklad.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);
		}

		private static string m_Ocisti(string a_s)
		{
			if (string.IsNullOrEmpty(a_s)) { return ""; }

			char[] achOut = new char[a_s.Length];
			int iKde = 0;
			foreach (char ch in a_s)
			{
				// Only ASCII digits are kept, so separators such as "-" or ":" in an entered key
				// are ignored.
				if (ch >= '0' && ch <= '9') { achOut[iKde++] = ch; }
			}
			return new string(achOut, 0, iKde);
		}

	}
}
