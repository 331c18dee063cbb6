/*
 * Records one rule instruction applied to a document field and the value it produced; ToString
 * gives a one-line summary of it.
 */
namespace CALLAZA.EFAKTURY.Lib.Xml
{
    public class IdentifikatorNalez
    {
        public override string ToString()
        {
            // An empty value prints as "(nič)", or as "(nič: reason)" when p_Preco is set; a
            // present value is quoted, followed by the kind in brackets.
            return p_Pole + " = '" + p_Pokyn + "'  ->  "
                + (string.IsNullOrEmpty(p_Hodnota) ? "(nič" + (string.IsNullOrEmpty(p_Preco) ? "" : ": " + p_Preco) + ")" : "'" + p_Hodnota + "'")
                + "   [" + p_Druh.ToString() + "]";
        }

        /// <summary>Pole dokladu.</summary>
        public string p_Pole { get; set; }
        /// <summary>Pokyn z pravidla.</summary>
        public string p_Pokyn { get; set; }
        public DruhPokynu p_Druh { get; set; }
        /// <summary>Vysledna hodnota.</summary>
        public string p_Hodnota { get; set; }
        public string p_Preco { get; set; }
    }
}
