using System;

namespace CALLAZA.EFAKTURY.Lib.Data
{
    // jeden riadok prehladu "Behy sluzieb"
    public class SvcBeh
    {
        /// <summary>
        /// These are public fields. Dates stay DateTime.MinValue when the column was missing or
        /// NULL.
        /// </summary>
        public int p_Pid;
        public string p_Rola = "";
        public string p_Stroj = "";
        /// <summary>
        /// An empty role is shown as "(vsetko)".
        /// </summary>
        public string m_Rola() { return p_Rola.Length > 0 ? p_Rola : "(vsetko)"; }
        public string p_Verzia = "";
        public DateTime p_Start;        // zaciatok procesu
        public DateTime p_BehOd;        // zaciatok behu
        public DateTime p_BehDo;        // ukoncenie posledneho behu
        public string p_CoRobi = "";    // priebeh behu
        /// <summary>
        /// BehRepository.m_Pismeno stores any other input as C.
        /// </summary>
        public string p_Stav = "";      // B=beh, C=cakanie, Z=zastavena, X=chyba
        public int p_IntervalMin;       // interval v minutach; 0 = jednorazova
        public DateTime p_Zapis;        // posledny zapis
        public int p_TichoMinut;        // min. od posledneho zapisu
        public string p_Poznamka = "";  // doplnkove hlasenie
    }

}
