/*
 * Holds the outcome of checking one directory: whether it exists, whether it was created or could
 * be created, whether it can be read and written, plus a reason text and an account text. p_Dobre
 * turns these flags into one pass or fail. ToString renders a single report line, prefixed by two
 * spaces for a pass and "! " for a fail.
 */
using System.Security.AccessControl;
using System.Security.Principal;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    // --- jeden adresár a jeho stav -----------------------------------
    public class NalezAdresara
    {
        public NalezAdresara()
        {
            // Strings start empty so that ToString's Length checks work on a freshly built
            // instance.
            p_Cesta = "";
            p_Preco = "";
            p_PodKym = "";
        }

        public string p_Cesta { get; set; }
        public string p_PodKym { get; set; }
        public bool p_Je { get; set; }
        public bool p_Zalozeny { get; set; }
        public bool p_DaSaZalozit { get; set; }
        public bool p_Citanie { get; set; }  // dá sa z neho čítať
        public bool p_Zapis { get; set; }    // dá sa doň zapisovať
        public string p_Preco { get; set; }
        public bool p_Dobre
        {
            // A directory passes if it exists with both read and write access, or if it is missing
            // but can be created during installation.
            get { return (p_Je && p_Citanie && p_Zapis) || p_DaSaZalozit; }
        }

        public override string ToString()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            sb.Append(p_Dobre ? "  " : "! ").Append(p_Cesta).Append("   ");

            // The creatable case is checked first. Example: p_Je true, p_Citanie true, p_Zapis
            // false gives the text "čítanie ÁNO, zápis NIE" after a "! " prefix.
            if (p_DaSaZalozit) { sb.Append("nie je, založí sa pri inštalácii"); }
            else if (!p_Je)
            {
                sb.Append("NEEXISTUJE a nedá sa založiť");
            }
            else if (p_Zalozeny) { sb.Append("založený"); }
            else if (p_Je && p_Citanie && p_Zapis) { sb.Append("čítanie aj zápis"); }
            else { sb.Append(p_Citanie ? "čítanie ÁNO, zápis NIE" : "ani čítanie"); }

            if (p_Preco.Length > 0) { sb.Append("   (").Append(p_Preco).Append(")"); }
            if (p_PodKym.Length > 0) { sb.Append("   [").Append(p_PodKym).Append("]"); }

            return sb.ToString();
        }

    }
}
