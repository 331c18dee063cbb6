/*
 * Plain data carriers for proposing a received invoice. PodkladDokladu collects the header values,
 * its lines, attachments, advance invoices and notes, and VysledokNavrhu reports what the proposal
 * produced. Constructors set every string to "" and create every list, so readers can test Length
 * or Count without null checks. Lists have private setters, so callers fill the supplied instances
 * rather than replacing them. Each p_OK property derives validity from the error text combined
 * with counts or the created entry number.
 */
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Api {

	/// <summary>Jeden riadok navrhu prijatej faktury.</summary>
	public class RiadokDokladu {
		/// <summary>
		/// Quantities, prices, VAT and totals are kept as text, and each starts as "" rather than
		/// null.
		/// </summary>
		public RiadokDokladu() {
			p_Item = "";
			p_Popis = "";
			p_Mnozstvo = "";
			p_Cena = "";
			p_Dph = "";
			p_Sklad = "";
			p_Mj = "";
			p_Ucet = "";
			p_Stredisko = "";
			p_Poznamka = "";
			p_Suma = "";
			p_Rabat = "";
		}

		public string p_Suma { get; set; }

		public string p_Poznamka { get; set; }

		/// <summary>Polozka skladu.</summary>
		public string p_Item { get; set; }
		public string p_Popis { get; set; }
		public string p_Mnozstvo { get; set; }
		public string p_Cena { get; set; }

		public string p_Rabat { get; set; }
		public string p_Dph { get; set; }
		public string p_Sklad { get; set; }
		public string p_Mj { get; set; }
		public string p_Ucet { get; set; }
		public string p_Stredisko { get; set; }
	}

	/// <summary>Jedna priloha dokladu.</summary>
	public class PrilohaDokladu {
		public PrilohaDokladu() {
			p_Meno = "";
			p_Pripona = "";
			p_Cesta = "";
			p_Base64 = "";
		}

	 	public string p_Meno { get; set; }

		public string p_Pripona { get; set; }

		public string p_Cesta { get; set; }

		public string p_Base64 { get; set; }
	}

	/// <summary>Jedna zaloha k dokladu.</summary>
	public class ZalohaDokladu {
		public ZalohaDokladu() {
			p_Cislo = "";
			p_Suma = "";
			// Zero is the default and means no entry number has been assigned yet.
			p_DocEntry = 0;
		}

		public int p_DocEntry { get; set; }

		public string p_Cislo { get; set; }

		public string p_Suma { get; set; }
	}

	/// <summary>Podklad na navrh prijatej faktury.</summary>
	public class PodkladDokladu {
		public PodkladDokladu() {
			p_Koren = "";
			p_CardCode = "";
			p_CisloDodavatela = "";
			p_DatumDokladu = "";
			p_DatumDph = "";
			p_Splatnost = "";
			p_Mena = "";
			p_Chyba = "";
			p_Spolu = "";
			p_VarSymbol = "";
			p_Poznamka = "";
			p_Druh = "";
			p_ObjTyp = "";
			// These four lists are created only here, so they stay non-null for the object's whole
			// life.
			p_Riadky = new List<RiadokDokladu>();
			p_Prilohy = new List<PrilohaDokladu>();
			p_Zalohy = new List<ZalohaDokladu>();
			p_Poznamky = new List<string>();
			p_ZalPoziadavka = 0;
			p_Neplatca = false;
			p_PrijemkaEntry = 0;
		}

		public int p_PrijemkaEntry { get; set; }

		public IList<string> p_Poznamky { get; private set; }

		public bool p_Neplatca { get; set; }

		/// <summary>Zalohove faktury k odpoctu od tejto faktury.</summary>
		public IList<ZalohaDokladu> p_Zalohy { get; private set; }

		public int p_ZalPoziadavka { get; set; }

		public string p_VarSymbol { get; set; }

		public string p_Poznamka { get; set; }

		public string p_Druh { get; set; }

		public string p_ObjTyp { get; set; }

		public bool p_Rezervujuca { get; set; }

		public IList<PrilohaDokladu> p_Prilohy { get; private set; }

		/// <summary>
		/// The trimmed, upper-cased p_Druh wins when it is "I" (true) or "S" (false). Any other
		/// value, including empty, falls back to p_Tovarovy. For example, " i " yields true
		/// whatever p_Tovarovy holds.
		/// </summary>
		public bool p_JeTovarovy {
			get {
				string drMal = (p_Druh ?? "").Trim().ToUpperInvariant();
				if (drMal == "I") return true;
				if (drMal == "S") return false;
				return p_Tovarovy;
			}
		}

		public string p_Koren { get; set; }

		public string p_CardCode { get; set; }

		public string p_CisloDodavatela { get; set; }

		public string p_DatumDokladu { get; set; }

		public string p_DatumDph { get; set; }

		public string p_Splatnost { get; set; }

		public string p_Mena { get; set; }

		public string p_Spolu { get; set; }

		public bool p_Tovarovy { get; set; }

		public IList<RiadokDokladu> p_Riadky { get; private set; }

		/// <summary>Dovod, pre ktory podklad nie je platny.</summary>
		public string p_Chyba { get; set; }

		/// <summary>
		/// Any error text makes the source invalid. Otherwise a positive p_ZalPoziadavka is enough
		/// even with no lines, and without it at least one line is needed. This reads
		/// p_Chyba.Length directly, so p_Chyba must stay non-null as the constructor leaves it.
		/// </summary>
		public bool p_OK {
			get {
				if (p_Chyba.Length > 0) return false;
				if (p_ZalPoziadavka > 0) return true;
				return p_Riadky.Count > 0;
			}
		}
		//─────────────────────────────────────────────────────────────────────────
	}

	/// <summary>Vysledok zalozenia navrhu.</summary>
	public class VysledokNavrhu {
		public VysledokNavrhu() {
			p_Chyba = "";
			p_Log = "";
			p_LogSubor = "";
			p_Poznamky = new List<string>();
		}

		public int p_DocEntry { get; set; }

		public int p_Priloh { get; set; }

		public string p_Chyba { get; set; }

		public IList<string> p_Poznamky { get; private set; }

		public string p_Log { get; set; }

		public string p_LogSubor { get; set; }

		/// <summary>
		/// Both conditions are required. Because p_DocEntry defaults to 0, a result with no error
		/// but no assigned entry still reports false.
		/// </summary>
		public bool p_OK {
			get { return p_Chyba.Length == 0 && p_DocEntry > 0; }
		}
		//─────────────────────────────────────────────────────────────────────────
	}
}
