namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Riadok prijatej spravy ulozeny v @CALLAZA_FXMLIO2 - udaje zo spravy a to, co k nemu
    /// doplnil pouzivatel alebo navrh (polozka, sklad, DPH, ucet, stredisko, zaloha).
    /// </summary>
    public class RiadokIo2
    {
        /// <summary>
        /// Texty zacinaju prazdne, nie null, aby sa dali porovnavat a merat bez kontroly.
        /// </summary>
        public RiadokIo2()
        {
            p_XmlId = "";
            p_KodDodavatela = "";
            p_KodNas = "";
            p_Ean = "";
            p_Item = "";
            p_Mj = "";
            p_Dph = "";
            p_Ucet = "";
            p_Stredisko = "";
            p_Sklad = "";
            p_ItemZdroj = "";
            p_DphZdroj = "";
            p_Stav = "";
            p_Poznamka = "";
            p_Zaloha = "";
            p_ZalCislo = "";
            p_ZalSuma = "";
        }

        /// <summary>Code riadku v tabulke.</summary>
        public int p_Code { get; set; }

        /// <summary>Poradie riadku v sprave.</summary>
        public int p_Poradie { get; set; }

        /// <summary>cbc:ID riadku v sprave.</summary>
        public string p_XmlId { get; set; }

        public string p_KodDodavatela { get; set; }

        public string p_KodNas { get; set; }

        public string p_Ean { get; set; }

        /// <summary>Nasa polozka (ItemCode).</summary>
        public string p_Item { get; set; }

        public string p_Mj { get; set; }

        /// <summary>Kod DPH (VatGroup).</summary>
        public string p_Dph { get; set; }

        public string p_Ucet { get; set; }

        public string p_Stredisko { get; set; }

        public string p_Sklad { get; set; }

        /// <summary>Odkial je polozka (napr. RUCNE).</summary>
        public string p_ItemZdroj { get; set; }

        /// <summary>Odkial je kod DPH (napr. RUCNE).</summary>
        public string p_DphZdroj { get; set; }

        /// <summary>Stav riadku (N, R, ...).</summary>
        public string p_Stav { get; set; }

        public string p_Poznamka { get; set; }

        /// <summary>"Z" = odpocet zalohy.</summary>
        public string p_Zaloha { get; set; }

        /// <summary>Cislo odpocitanej zalohovej faktury.</summary>
        public string p_ZalCislo { get; set; }

        /// <summary>Odpocitana suma zalohy, textom.</summary>
        public string p_ZalSuma { get; set; }

        /// <summary>DocEntry nasej zalohovej faktury.</summary>
        public int p_ZalDocEntry { get; set; }
    }
}
