/*
 * Holds a database connection together with the server, name and password used for it, as plain
 * settable properties.
 */
using System.Data;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
  internal class Konta
  {
    public IDbConnection p_Con { get; set; }
    
    public string p_Server { get; set; }
    
    public string p_Meno { get; set; }
    
    public string p_Heslo { get; set; }

  }
}
