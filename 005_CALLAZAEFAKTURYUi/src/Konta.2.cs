/*
 * Holds an open connection together with the server, name and password used to log in.
 */
using System.Data;

namespace CALLAZA.EFAKTURY.Ui
{
    // Pripojenie a prihlasovacie udaje
    internal class Konta
    {
        public IDbConnection p_Con { get; set; }
        public string p_Server { get; set; }
        public string p_Meno { get; set; }
        public string p_Heslo { get; set; }
    }

}
