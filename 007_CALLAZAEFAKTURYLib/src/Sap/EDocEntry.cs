namespace CALLAZA.EFAKTURY.Lib.Sap
{
	/// <summary>
	/// Akcia elektronickej komunikacie k dokladu
	/// </summary>
	public class EDocEntry
	{
		/// <summary>
		/// Identifikacne cislo akcie v B1
		/// </summary>
		public int p_ActionId
		{
			// 0 means the service returned no ID.
			get;
			set;
		}

		/// <summary>
		/// Protokol spracovania dokumentu
		/// </summary>
		public string p_Protocol
		{
			get;
			set;
		}

		/// <summary>
		/// Typ spracovania dokumentu
		/// </summary>
		public EDocEntryType p_Type
		{
			get;
			set;
		}

		/// <summary>
		/// SAP objekt spracovania dokumentu
		/// </summary>
		public string p_SourceType
		{
			get;
			set;
		}

		/// <summary>
		/// Docentry spracovavaneho objektu
		/// </summary>
		public int p_SourceObject
		{
			get;
			set;
		}

		/// <summary>
		/// Stav spracovania dokumentu
		/// </summary>
		public EDocStatus p_Status
		{
			get;
			set;
		}

		/// <summary>
		/// Textova informacne hlasenie
		/// </summary>
		public string p_Message
		{
			get;
			set;
		}

		/// <summary>
		/// Identifikator objektu
		/// </summary>
		public string p_ObjectId
		{
			get;
			set;
		}

		/// <summary>
		/// Prideleny identifikator
		/// </summary>
		public string p_AssignedId
		{
			get;
			set;
		}

		/// <summary>
		/// Typ generovania dokumentu v service
		/// </summary>
		public EDocGenerationType p_GenerationType
		{
			get;
			set;
		}

		/// <summary>
		/// True, ak je akcia odstranena
		/// </summary>
		public bool p_IsRemoved
		{
			get;
			set;
		}

		/// <summary>
		/// True, ak je akcia zrusena
		/// </summary>
		public bool p_IsCanceled
		{
			get;
			set;
		}
	}
}
