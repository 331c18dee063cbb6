/*
 * Asks for database server credentials until it gets a connection with enough rights to the target
 * database or schema, or until the user gives up. m_Ziadaj makes sure the dialog runs on an STA
 * thread, and m_Slucka repeats the dialog. Each round opens a connection through m_Otvor, checks
 * rights through InstalaciaCommon and feeds any failure reason into the next dialog. The form only
 * collects server, authentication mode, name and password, and warns when the platform disagrees
 * with a_sTypSap. The returned open connection belongs to the caller; null means cancelled or
 * failed.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;

namespace CALLAZA.EFAKTURY.Ui
{
  public class FormPrihlasenie : Form
  {
    private TextBox _txtServer;
    private RadioButton _rbWin;
    private RadioButton _rbSql;
    private TextBox _txtMeno;
    private TextBox _txtHeslo;
    private Label _lblPreco;

    /// <summary>
    /// Windows Forms dialogs need a single-threaded apartment. On an STA thread the loop runs
    /// inline; otherwise a background STA thread runs it and Join blocks until it ends, so con is
    /// set before the return. An exception inside the loop is shown in a message box and yields
    /// null.
    /// </summary>
    public static IDbConnection m_Ziadaj( string a_sServer, string a_sDb, string a_sPreco,
                                          DbPlatform a_platforma, string a_sTypSap )
    {
      IDbConnection con = null;
      System.Threading.ThreadStart zac = delegate {
        try {
          con = m_Slucka( a_sServer, a_sDb, a_sPreco, a_platforma, a_sTypSap );
        } catch( Exception e ) {
          MessageBox.Show( e.ToString(), "eFAKTURA - prihlásenie", MessageBoxButtons.OK, MessageBoxIcon.Error );
        }
      };
      bool bStaVlakno = System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA;
      if( bStaVlakno ) {
        zac();
        return con;
      }
      System.Threading.Thread vlakno = new System.Threading.Thread( zac );
      vlakno.SetApartmentState( System.Threading.ApartmentState.STA );
      // A background thread does not keep the process alive on its own.
      vlakno.IsBackground = true;
      vlakno.Name = "dFeFaktura prihlásenie";
      vlakno.Start();
      vlakno.Join();
      return con;
    }

    /// <summary>
    /// Repeats the login dialog until the rights check passes, and Cancel returns null. The last
    /// server and the latest reason carry into the next round. Name and password must be typed
    /// again because each round builds a new form.
    /// </summary>
    private static IDbConnection m_Slucka( string a_sServer, string a_sDb, string a_sPreco,
                                           DbPlatform a_platforma, string a_sTypSap )
    {
      string sServer = a_sServer ?? "";
      string sPreco = a_sPreco ?? "";
      while( true ) {
        IDbConnection con = null;
        using( FormPrihlasenie f = new FormPrihlasenie( sServer, a_sDb, sPreco, a_platforma, a_sTypSap ) ) {
          if( OknoVlastnik.m_Ukaz( f ) != DialogResult.OK )
            return null;
          sServer = f.p_Server;
          try {
            con = m_Otvor( a_platforma, f.p_Server, f.p_Windows, f.p_Meno, f.p_Heslo );
            // Rights are checked on the fresh connection; when p_Staci holds, the open connection
            // is returned and the caller must dispose it.
            InstalaciaPrava prava = new InstalaciaCommon( con ).m_Prava( a_sDb );
            if( prava.p_Staci )
              return con;
            // Rights are not enough, so the reason from m_Preco is shown in the next round.
            sPreco = prava.m_Preco();
          } catch( Exception e ) {
            sPreco = "Prihlásiť sa nepodarilo: " + e.Message;
          }
        }
        // Reached only when the round did not return, so a connection that opened but failed or
        // threw during the check is disposed before the dialog reappears.
        if( con != null )
          try { con.Dispose(); } catch { }
      }
    }

    /// <summary>
    /// Opens a connection, trying each database name in order and returning the first that opens:
    /// master, then an empty name for MS SQL, and a single empty name for DbPlatform.Hana. Every
    /// failed connection is disposed, and when all fail the first exception is rethrown.
    /// </summary>
    internal static IDbConnection m_Otvor( DbPlatform a_platforma, string a_sServer,
                                           bool a_bWindows, string a_sMeno, string a_sHeslo )
    {
      bool bHana = a_platforma == DbPlatform.Hana;
      // HANA always uses name and password, whatever the radio buttons say; for Windows login on
      // MS SQL the name is passed empty.
      bool bWin = a_bWindows && !bHana;
      Exception eNajnovsia = null;
      string[] zDatabazy = bHana ? new string[] { "" } : new string[] { "master", "" };
      foreach( string sDb in zDatabazy ) {
        string sSpoj = bHana
          ? DbTovaren.m_RetazecHana( a_sServer, sDb, a_sMeno, a_sHeslo )
          : DbTovaren.m_RetazecMsSql( a_sServer, sDb, bWin ? "" : a_sMeno, a_sHeslo );
        IDbConnection con = DbTovaren.m_Spojenie( a_platforma, sSpoj );
        try {
          con.Open();
          return con;
        } catch( Exception e ) {
          try { con.Dispose(); } catch { }
          // Only the first error is kept, so for MS SQL the failure against master is what the
          // caller sees.
          if( eNajnovsia == null )
            eNajnovsia = e;
        }
      }
      throw eNajnovsia;
    }

    public string p_Server { get { return _txtServer.Text.Trim(); } }
    public bool p_Windows { get { return _rbWin.Checked; } }
    public string p_Meno { get { return _txtMeno.Text.Trim(); } }
    /// <summary>
    /// The password is not trimmed, so surrounding spaces are passed as typed.
    /// </summary>
    public string p_Heslo { get { return _txtHeslo.Text; } }

    /// <summary>
    /// Builds the dialog top-down, with iY tracking the vertical position. For HANA the Windows
    /// option is disabled and name and password are enabled from the start.
    /// </summary>
    private FormPrihlasenie( string a_sServer, string a_sDb, string a_sPreco,
                             DbPlatform a_platforma, string a_sTypSap )
    {
      bool bH = a_platforma == DbPlatform.Hana;
      Text = "eFAKTURA - prihlásenie na inštaláciu" + ( bH ? " (HANA)" : "" );
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterScreen;
      MaximizeBox = false;
      MinimizeBox = false;
      TopMost = true;
      ShowInTaskbar = true;
      // TopMost and Activate on Shown bring the dialog to the front; a failed activation is
      // ignored.
      Shown += delegate { try { this.Activate(); this.BringToFront(); } catch { } };
      ClientSize = new Size( 470, 299 );
      Font = new Font( "Segoe UI", 9F );

      int iY = 12;
      m_Popis( ref iY, "Do " + ( bH ? "schémy " : "databázy " ) + a_sDb + " treba zapísať štruktúru a na to toto prihlásenie nestačí."
        + ( bH ? "  Server: host:port (tenant@host:port sa rozloží sám)." : "" ) );

      _lblPreco = new Label();
      _lblPreco.Left = 12;
      _lblPreco.Top = iY;
      _lblPreco.Width = this.ClientSize.Width - 24;
      _lblPreco.Height = 34;
      _lblPreco.ForeColor = Color.FromArgb( 160, 0, 0 );
      _lblPreco.Text = a_sPreco ?? "";
      this.Controls.Add( _lblPreco );
      iY += 42;

      string sSap = a_sTypSap == null ? "" : a_sTypSap.Trim();
      // The type from a_sTypSap agrees when it is empty or when containing HANA matches the chosen
      // platform. Example: platform MS SQL and type HANADB disagree, so the line turns red with
      // !!! NESÚLAD.
      bool bOk = sSap.Length == 0
        || ( sSap.IndexOf( "HANA", StringComparison.OrdinalIgnoreCase ) >= 0 ) == bH;
      Label lblOdhad = new Label();
      lblOdhad.Left = 12;
      lblOdhad.Top = iY;
      lblOdhad.Width = this.ClientSize.Width - 24;
      lblOdhad.Height = 18;
      lblOdhad.Text = "SQL typ:  " + ( bH ? "HANA" : "MS SQL" ) + "        DbServerType zo SAP:  "
        + ( sSap.Length == 0 ? "(nedá sa zistiť)" : sSap ) + ( bOk ? "" : "     !!! NESÚLAD" );
      if( !bOk )
        lblOdhad.ForeColor = Color.FromArgb( 160, 0, 0 );
      this.Controls.Add( lblOdhad );
      iY += 24;

      m_Nadpis( iY + 3, "Server" );
      _txtServer = new TextBox();
      _txtServer.Left = 110;
      _txtServer.Top = iY;
      _txtServer.Width = 340;
      _txtServer.Text = a_sServer ?? "";
      this.Controls.Add( _txtServer );
      iY += 32;

      _rbWin = new RadioButton();
      _rbWin.Left = 110;
      _rbWin.Top = iY;
      _rbWin.Width = 340;
      _rbWin.Text = "Windows (prihlásený používateľ)";
      _rbWin.Checked = !bH;
      // Only _rbWin is wired; checking _rbSql unchecks _rbWin in the same container, so this one
      // handler sees both switches.
      _rbWin.CheckedChanged += new EventHandler( m_Prepni );
      _rbWin.Enabled = !bH;
      this.Controls.Add( _rbWin );
      iY += 24;

      _rbSql = new RadioButton();
      _rbSql.Left = 110;
      _rbSql.Top = iY;
      _rbSql.Width = 340;
      _rbSql.Text = bH ? "HANA prihlásenie" : "SQL prihlásenie";
      _rbSql.Checked = bH;
      this.Controls.Add( _rbSql );
      iY += 28;

      m_Nadpis( iY + 3, "Meno" );
      _txtMeno = new TextBox();
      _txtMeno.Left = 110;
      _txtMeno.Top = iY;
      _txtMeno.Width = 200;
      _txtMeno.Enabled = bH;
      this.Controls.Add( _txtMeno );
      iY += 28;

      m_Nadpis( iY + 3, "Heslo" );
      _txtHeslo = new TextBox();
      _txtHeslo.Left = 110;
      _txtHeslo.Top = iY;
      _txtHeslo.Width = 200;
      _txtHeslo.UseSystemPasswordChar = true;
      _txtHeslo.Enabled = bH;
      this.Controls.Add( _txtHeslo );
      iY += 36;

      Button btnOk = new Button();
      btnOk.Left = 274;
      btnOk.Top = iY;
      btnOk.Width = 86;
      btnOk.Text = "Prihlás";
      btnOk.DialogResult = DialogResult.OK;
      this.Controls.Add( btnOk );

      Button btnZru = new Button();
      btnZru.Left = 366;
      btnZru.Top = iY;
      btnZru.Width = 86;
      btnZru.Text = "Zruš";
      btnZru.DialogResult = DialogResult.Cancel;
      this.Controls.Add( btnZru );

      AcceptButton = btnOk;
      CancelButton = btnZru;
    }

    /// <summary>
    /// Enables name and password only for SQL login and moves focus to the name when switching to
    /// it.
    /// </summary>
    private void m_Prepni( object a_sender, EventArgs a_e )
    {
      bool bSql = !_rbWin.Checked;
      _txtMeno.Enabled = bSql;
      _txtHeslo.Enabled = bSql;
      if( bSql )
        _txtMeno.Focus();
    }

    /// <summary>
    /// Adds a description label at a_iY and advances a_iY by 38, past its 34-pixel height.
    /// </summary>
    private void m_Popis( ref int a_iY, string a_sText )
    {
      Label lbl = new Label();
      lbl.Left = 12;
      lbl.Top = a_iY;
      lbl.Width = this.ClientSize.Width - 24;
      lbl.Height = 34;
      lbl.Text = a_sText;
      this.Controls.Add( lbl );
      a_iY += 38;
    }

    /// <summary>
    /// Adds a caption left of an input; unlike m_Popis it leaves the position unchanged, so callers
    /// add their own spacing.
    /// </summary>
    private void m_Nadpis( int a_iY, string a_sText )
    {
      Label lbl = new Label();
      lbl.Left = 12;
      lbl.Top = a_iY;
      lbl.Width = 92;
      lbl.Height = 16;
      lbl.Text = a_sText;
      this.Controls.Add( lbl );
    }
  }
}
