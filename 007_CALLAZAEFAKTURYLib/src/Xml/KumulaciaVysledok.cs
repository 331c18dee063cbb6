using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using SharpCompress.Archives;
using SharpCompress.Archives.Rar;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using Newtonsoft.Json;


namespace CALLAZA.EFAKTURY.Lib.Xml
{
	/// <summary>
	///     Vysledok kumulacie priloh.
	/// </summary>
	public class KumulaciaVysledok
	{
		public KumulaciaVysledok()
		{
			// The list is created here and the setter is private, so the list is never null and
			// callers add warnings to it instead of replacing it.
			p_Varovania = new List<string>();
		}

		/// <summary>Vysledne XML.</summary>
		public string p_Xml { get; set; }

		/// <summary>
		///     Zoznam varovani.
		/// </summary>
		public IList<string> p_Varovania { get; private set; }

		/// <summary>Pocet priloh pred kumulaciou.</summary>
		public int p_Pred { get; set; }

		/// <summary>Pocet priloh po kumulacii.</summary>
		public int p_Po { get; set; }

		/// <summary>Pocet spracovanych skupin priloh.</summary>
		public int p_Skupin { get; set; }

		/// <summary>
		///     True, ak sa nespracovala ziadna skupina.
		/// </summary>
		public bool p_BezZmeny { get { return p_Skupin == 0; } }
	}
}
