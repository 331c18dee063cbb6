using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Api
{
    /// <summary>
    /// navratovy objekt segmentu eFAKTURA
    /// </summary>
    public class EfakturaVysledok
    {
        /// <summary>
        /// Every string except p_LogSubor and p_StavNeznamy starts as "", and both lists start
        /// empty; p_Kandidati stays null until a search finds several documents.
        /// </summary>
        public EfakturaVysledok()
        {
            p_Sprava = string.Empty;
            p_Chyba = string.Empty;
            p_Log = string.Empty;
            p_IdDokladu = string.Empty;
            p_StavPostara = string.Empty;
            p_StavECM2 = string.Empty;
            p_Nalezy = new List<string>();
            p_VstupNalezy = new List<string>();
        }

        /// <summary>true pri uspesnosti</summary>
        public bool p_OK { get; set; }

        /// <summary>stavova sprava pre zobrazenie</summary>
        public string p_Sprava { get; set; }

        /// <summary>zoznam kandidatov pri viacerych dokladoch</summary>
        public IList<string[]> p_Kandidati { get; set; }

        /// <summary>technicke detaily</summary>
        public string p_Chyba { get; set; }

        /// <summary>Inline log volania API.</summary>
        public string p_Log { get; set; }

        /// <summary>log subor vykonaneho cyklu</summary>
        public string p_LogSubor { get; set; }

        // --- VALIDÁCIA VSTUPU ---

        /// <summary>Prebehla validacia vstupu - jej stav je nezavisly na odoslani</summary>
        public bool p_VstupValidovany { get; set; }
        /// <summary>
        /// p_VstupPlatny and the counts below only mean something when p_VstupValidovany is true.
        /// </summary>
        public bool p_VstupPlatny { get; set; }
        public int p_VstupPocetChyb { get; set; }
        public int p_VstupPocetVarovani { get; set; }
        /// <summary>Hlasenia vstupnej validacie</summary>
        public IList<string> p_VstupNalezy { get; private set; }

        // --- ODOSLANIE ---

        /// <summary>Sprava bola odoslana</summary>
        public bool p_Odoslane { get; set; }
        /// <summary>id odoslanej spravy</summary>
        public string p_IdDokladu { get; set; }
        public string p_StavPostara { get; set; }
        public bool p_Platny { get; set; }

        /// <summary>
        /// Hlásenia validácie.
        /// </summary>
        public IList<string> p_Nalezy { get; private set; }
        public int p_PocetChyb { get; set; }
        public int p_PocetVarovani { get; set; }

        public int p_PocetSprav { get; set; }
        public int p_ActionId { get; set; }
        /// <summary>
        /// Stav spravy v ECM2.
        /// </summary>
        public string p_StavECM2 { get; set; }

        public bool p_ZmenenaECM2 { get; set; }

        public string p_StavNeznamy { get; set; }
    }
}
