namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Riadok zo spravy. Hodnoty tu ostavaju retazcom; typovanie patri
    /// az k writeru.
    /// </summary>
    public class RiadokZoSpravy
    {
        /// <summary>
        /// All text fields start as "" rather than null, though setters may still store null.
        /// p_Poradie is the only number and stays 0 until set.
        /// </summary>
        public RiadokZoSpravy()
        {
            p_XmlId = "";
            p_Poradie = 0;
            p_KodDodavatela = "";
            p_KodNas = "";
            p_Ean = "";
            p_Popis = "";
            p_PopisDlhy = "";
            // Quantity and amounts are kept exactly as read, with no number parsing or culture
            // applied here.
            p_Mnozstvo = "";
            p_MjDodavatela = "";
            p_Cena = "";
            p_Suma = "";
            p_DphPercento = "";
            p_DphKategoria = "";
            p_Zaloha = "";
            p_ZalCislo = "";
        }

        /// <summary>
        /// Identifikator riadku.
        /// </summary>
        public string p_XmlId { get; set; }

        /// <summary>
        /// Poradove cislo polozky (LineNum).
        /// </summary>
        public int p_Poradie { get; set; }

        /// <summary>
        /// Kod vyrobky u dodavatela - SellerAssignedID.
        /// </summary>
        public string p_KodDodavatela { get; set; }

        /// <summary>
        /// Kod vyrobky u kupujuceho - BuyerAssignedID.
        /// </summary>
        public string p_KodNas { get; set; }

        /// <summary>
        /// GTIN / EAN vyrobky.
        /// </summary>
        public string p_Ean { get; set; }

        /// <summary>
        /// Popis polozky.
        /// </summary>
        public string p_Popis { get; set; }

        /// <summary>
        /// Dlhy popis polozky.
        /// </summary>
        public string p_PopisDlhy { get; set; }

        /// <summary>
        /// Mnozstvo - textom.
        /// </summary>
        public string p_Mnozstvo { get; set; }

        /// <summary>
        /// Merna jednotka dodavatela - Unit/@unitCode.
        /// </summary>
        public string p_MjDodavatela { get; set; }

        /// <summary>
        /// Jednotkova cena bez DPH - PriceAmount.
        /// </summary>
        public string p_Cena { get; set; }

        /// <summary>
        /// Sucet polozky bez DPH - LineExtensionAmount.
        /// </summary>
        public string p_Suma { get; set; }

        /// <summary>
        /// DPH v percentach - Percent.
        /// </summary>
        public string p_DphPercento { get; set; }

        /// <summary>
        /// Kategoria DPH.
        /// </summary>
        public string p_DphKategoria { get; set; }

        /// <summary>
        /// Priznak riadku odpoctu zalohy.
        /// </summary>
        public string p_Zaloha { get; set; }

        /// <summary>
        /// Cislo dokladu odpocitanej zalohy.
        /// </summary>
        public string p_ZalCislo { get; set; }
    }
}
