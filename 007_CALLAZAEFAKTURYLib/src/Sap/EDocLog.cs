using System;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
	/// <summary>
	/// Zaznam logu akcie elektronickej komunikacie
	/// </summary>
	public class EDocLog
	{
		/// <summary>
		/// Identifikacne cislo akcie v B1
		/// </summary>
		public int p_ActionId
		{
			get;
			set;
		}

		/// <summary>
		/// Identifikacne cislo logu
		/// </summary>
		public int p_LogId
		{
			get;
			set;
		}

		/// <summary>
		/// Typ zaznamu logu
		/// </summary>
		public EDocLogType p_Type
		{
			get;
			set;
		}

		/// <summary>
		/// Textova informacna hlaska
		/// </summary>
		public string p_Message
		{
			get;
			set;
		}

		/// <summary>
		/// Technicke informacie
		/// </summary>
		public string p_Data
		{
			get;
			set;
		}

		/// <summary>
		/// Datum cas zaznamu spravy v logu
		/// </summary>
		public DateTime p_LogDate
		{
			get;
			set;
		}
	}
}
