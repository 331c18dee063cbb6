/*
 * Lets the user pick the Windows account a service will run under and returns it as text. The
 * static m_Vyber shows the modal dialog and, on OK, hands back the trimmed contents of the account
 * box. The list starts with the built-in accounts plus this machine's local users (m_Naplnit). A
 * prefix search in a domain (m_HladajVDomene) can replace that list, and the Tu button restores
 * it. Picking a row copies it into the account box, and m_Over checks the box by resolving it to a
 * SID; all three report through one shared status label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.DirectoryServices;
using System.DirectoryServices.AccountManagement;
using System.Security.Principal;
using CALLAZA.EFAKTURY.Lib;

namespace CALLAZA.EFAKTURY.Ui
{
  internal class FormKontoSluzby : Form
  {
    /// <summary>
    /// Upper bound on domain search hits. The search loop stops once this many names are collected,
    /// and the status then says the list was cut, so a result of exactly 200 is also reported as
    /// cut.
    /// </summary>
    private const int c_iMaxNajdenych = 200;

    /// <summary>
    /// First list row. The selection handler turns any row starting with "(prázdne)" into an empty
    /// account, so this prefix and that test must match; an empty account is how LocalSystem
    /// reaches the caller.
    /// </summary>
    private const string c_sLocalSystem = "(prázdne)  =  LocalSystem  - bez hesla, na sieťové cesty nedovidí";

    /// <summary>
    /// Returns the trimmed account text when the dialog ends with OK, an empty string standing for
    /// LocalSystem, and null for any other result. The text is not checked here; only the Overiť
    /// button resolves it.
    /// </summary>
    public static string m_Vyber( string a_sTeraz )
    {
      string sVysledok = null;
      using( FormKontoSluzby f = new FormKontoSluzby( a_sTeraz ) ) {
        if( OknoVlastnik.m_Ukaz( f ) == DialogResult.OK )
          sVysledok = f._txt.Text.Trim();
      }
      return sVysledok;
    }

    private readonly ListBox _lst = new ListBox();
    private readonly TextBox _txt = new TextBox();
    private readonly TextBox _txtDomena = new TextBox();
    private readonly TextBox _txtHladat = new TextBox();
    private readonly Label _lblStav = new Label();

    private FormKontoSluzby( string a_sTeraz )
    {
      Text = "eFAKTURA - konto, pod ktorým služba pobeží";
      FormBorderStyle = FormBorderStyle.Sizable;
      StartPosition = FormStartPosition.CenterScreen;
      MinimizeBox = false;
      ShowInTaskbar = true;
      ClientSize = new Size( 560, 470 );
      MinimumSize = new Size( 460, 390 );
      Font = new Font( "Segoe UI", 9F );

      Label lblDom = new Label();
      lblDom.SetBounds( 12, 10, 536, 18 );
      lblDom.Text = "Účty tohto stroja. V doméne sa hľadá podľa začiatku mena.";
      this.Controls.Add( lblDom );

      Label lblDomL = new Label();
      lblDomL.SetBounds( 12, 36, 56, 20 );
      lblDomL.Text = "Doména";
      this.Controls.Add( lblDomL );

      _txtDomena.SetBounds( 70, 33, 130, 22 );
      // Prefills the domain with the current user's domain; if reading it throws, the box stays
      // empty and the search asks for a domain.
      try { _txtDomena.Text = Environment.UserDomainName; } catch { }
      this.Controls.Add( _txtDomena );

      Label lblHl = new Label();
      lblHl.SetBounds( 210, 36, 46, 20 );
      lblHl.Text = "meno";
      this.Controls.Add( lblHl );

      _txtHladat.SetBounds( 258, 33, 180, 22 );
      _txtHladat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      this.Controls.Add( _txtHladat );

      Button bnHladaj = new Button();
      bnHladaj.SetBounds( 446, 32, 50, 24 );
      bnHladaj.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      bnHladaj.Text = "Hľadaj";
      bnHladaj.Click += delegate { m_HladajVDomene(); };
      this.Controls.Add( bnHladaj );

      Button bnVratSa = new Button();
      bnVratSa.SetBounds( 500, 32, 48, 24 );
      bnVratSa.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      bnVratSa.Text = "Tu";
      bnHladaj.TabIndex = 10;
      // Tu rebuilds the local list, replacing the rows of a domain search.
      bnVratSa.Click += delegate { m_Naplnit(); };
      this.Controls.Add( bnVratSa );

      _lst.SetBounds( 12, 66, 536, 232 );
      _lst.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // Copies the selected row into the account box; the LocalSystem row and a null selection
      // both give empty text.
      _lst.SelectedIndexChanged += delegate {
        string sVol = ( _lst.SelectedItem ?? "" ).ToString();
        _txt.Text = sVol.StartsWith( "(prázdne)", StringComparison.Ordinal ) ? "" : sVol;
      };
      this.Controls.Add( _lst );

      Label lblK = new Label();
      lblK.SetBounds( 12, 358, 60, 20 );
      lblK.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      lblK.Text = "Konto";
      this.Controls.Add( lblK );

      _txt.SetBounds( 74, 355, 370, 22 );
      _txt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // Starts from the caller's current account, so OK without changes returns it again, only
      // trimmed.
      _txt.Text = a_sTeraz ?? "";
      this.Controls.Add( _txt );

      Button bnOver = new Button();
      bnOver.SetBounds( 452, 354, 96, 24 );
      bnOver.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      bnOver.Text = "Overiť";
      bnOver.Click += delegate { m_Over(); };
      this.Controls.Add( bnOver );

      _lblStav.SetBounds( 12, 384, 536, 38 );
      _lblStav.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      this.Controls.Add( _lblStav );

      Button bnVyber = new Button();
      bnVyber.SetBounds( 12, ClientSize.Height - 34, 90, 24 );
      bnVyber.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      bnVyber.Text = "Vybrať";
      // Vybrať closes with OK without running m_Over, so the account box is returned as typed.
      bnVyber.DialogResult = DialogResult.OK;
      this.Controls.Add( bnVyber );

      Button bnZru = new Button();
      bnZru.SetBounds( 110, ClientSize.Height - 34, 90, 24 );
      bnZru.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
      bnZru.Text = "Zruš";
      bnZru.DialogResult = DialogResult.Cancel;
      this.Controls.Add( bnZru );

      AcceptButton = bnVyber;
      CancelButton = bnZru;

      // The list is filled before the dialog is shown, so it always opens on the local accounts.
      m_Naplnit();
    }

    /// <summary>
    /// Rebuilds the list: the three fixed rows, then local user accounts as MACHINE\name sorted
    /// case-insensitively. Example: on machine SRV1 with users b and A, the rows after the fixed
    /// three are SRV1\A, then SRV1\b.
    /// </summary>
    private void m_Naplnit()
    {
      _lst.Items.Clear();
      _lst.Items.Add( c_sLocalSystem );
      _lst.Items.Add( "NT AUTHORITY\\NetworkService" );
      _lst.Items.Add( "NT AUTHORITY\\LocalService" );

      string sStroj = "";
      try { sStroj = Environment.MachineName; } catch { }
      // Without a machine name the WinNT path cannot be built, so only the fixed rows remain.
      if( sStroj.Length == 0 )
        return;

      try {
        // Enumerates the local account database through the WinNT directory provider; the children
        // also include non-user objects such as groups, which the schema class test skips.
        using( DirectoryEntry dir = new DirectoryEntry( "WinNT://" + sStroj + ",computer" ) ) {
          List<string> zUcty = new List<string>();
          foreach( DirectoryEntry ch in dir.Children ) {
            // Each child entry is disposed as soon as its name has been read.
            using( ch ) {
              if( !string.Equals( ch.SchemaClassName, "User", StringComparison.OrdinalIgnoreCase ) )
                continue;
              zUcty.Add( sStroj + "\\" + ch.Name );
            }
          }
          // Rows are added only after the full enumeration and sort, so they follow the fixed
          // rows.
          zUcty.Sort( StringComparer.OrdinalIgnoreCase );
          foreach( string s in zUcty )
            _lst.Items.Add( s );
        }
      } catch( Exception e ) {
        _lblStav.ForeColor = Color.Firebrick;
        _lblStav.Text = "Lokálne účty sa nepodarilo načítať: " + e.Message + "   Konto napíš ručne.";
      }
    }

    /// <summary>
    /// Replaces the list with domain users whose account name begins with the typed text, each as
    /// DOMAIN\name, sorted. Example: domain CORP and text svc query svc* and may list
    /// CORP\svcBackup; the fixed rows are not part of the result.
    /// </summary>
    private void m_HladajVDomene()
    {
      string sDom = _txtDomena.Text.Trim();
      string sHl = _txtHladat.Text.Trim();
      if( sDom.Length == 0 ) {
        m_Stav( "Zadaj doménu.", true );
        return;
      }
      // An empty prefix is refused so the whole domain is never listed.
      if( sHl.Length == 0 ) {
        m_Stav( "Zadaj aspoň začiatok mena - celá doména sa nevypisuje.", true );
        return;
      }

      // The query runs on the UI thread; the previous cursor is restored in finally even when it
      // throws.
      Cursor cPred = this.Cursor;
      this.Cursor = Cursors.WaitCursor;
      try {
        List<string> zNajdene = new List<string>();
        using( PrincipalContext ctx = new PrincipalContext( ContextType.Domain, sDom ) ) {
          // Query by example: only SamAccountName is set, with a trailing wildcard, so the
          // searcher matches by prefix.
          UserPrincipal ups = new UserPrincipal( ctx );
          ups.SamAccountName = sHl + "*";
          using( PrincipalSearcher hl = new PrincipalSearcher( ups ) ) {
            foreach( Principal p in hl.FindAll() ) {
              using( p ) {
                if( string.IsNullOrEmpty( p.SamAccountName ) )
                  continue;
                zNajdene.Add( sDom + "\\" + p.SamAccountName );
              }
              // Checked after each added name, so the list never holds more than c_iMaxNajdenych
              // entries.
              if( zNajdene.Count >= c_iMaxNajdenych )
                break;
            }
          }
        }
        zNajdene.Sort( StringComparer.OrdinalIgnoreCase );
        // The list is cleared only after a successful search; an exception leaves the earlier rows
        // in place.
        _lst.Items.Clear();
        foreach( string s in zNajdene )
          _lst.Items.Add( s );
        if( zNajdene.Count == 0 )
          m_Stav( "V doméne " + sDom + " nič nezačína na \"" + sHl + "\".", true );
        else
          m_Stav( "Nájdených: " + zNajdene.Count + ( zNajdene.Count >= c_iMaxNajdenych ? " (orezané - hľadaj presnejšie)" : "" ) + ".   Tlačidlom \"Tu\" sa vrátiš na účty tohto stroja.", false );
      } catch( Exception e ) {
        // Failures such as an unreachable domain end up in the status label, not as an exception.
        m_Stav( "V doméne sa hľadať nedá: " + e.Message, true );
      } finally {
        this.Cursor = cPred;
      }
    }

    /// <summary>
    /// Shows a status line, red for errors and green otherwise.
    /// </summary>
    private void m_Stav( string a_sText, bool a_bChyba )
    {
      _lblStav.ForeColor = a_bChyba ? Color.Firebrick : Color.DarkGreen;
      _lblStav.Text = a_sText;
    }

    /// <summary>
    /// Checks the account box by translating the name to a SecurityIdentifier through NTAccount.
    /// Success shows the SID; any exception is reported as "not found" together with its message.
    /// </summary>
    private void m_Over()
    {
      string sMeno = _txt.Text.Trim();
      // An empty box means LocalSystem, so no lookup is made.
      if( sMeno.Length == 0 ) {
        _lblStav.ForeColor = Color.DarkGreen;
        _lblStav.Text = "Prázdne - služba pobeží ako LocalSystem. Na sieťové cesty nedovidí.";
        return;
      }
      try {
        SecurityIdentifier sid = (SecurityIdentifier)new NTAccount( sMeno ).Translate( typeof( SecurityIdentifier ) );
        _lblStav.ForeColor = Color.DarkGreen;
        _lblStav.Text = "Účet existuje.  SID " + sid.Value;
      } catch( Exception e ) {
        _lblStav.ForeColor = Color.Firebrick;
        _lblStav.Text = "Taký účet sa nenašiel: " + e.Message;
      }
    }
  }
}
