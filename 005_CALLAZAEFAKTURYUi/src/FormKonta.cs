/*
 * Collects two database logins before the common database is installed: an installing login,
 * optionally using Windows authentication, and an operational login that is returned to the
 * caller. m_Ziadaj shows the dialog through OknoVlastnik.m_Ukaz. Pressing Continue runs
 * m_Pokracuj, which validates the fields, opens a connection with the installing login and asks
 * InstalaciaCommon whether its rights suffice. Only when every check passes does the dialog close
 * with OK; m_Ziadaj then packs the connection, server and operational credentials into a Konta.
 * Each failed check goes through m_Chyba, which shows the text in the red status bar and keeps it
 * as the reason returned on cancel.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Data;
using CALLAZA.EFAKTURY.Lib.Install;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Dialóg pre konta inštalácie DB: jedno k dispozícii (typicky SA), jedno pre prevádzku.
	/// </summary>
	internal class FormKonta : Form
	{
		/// <summary>
		/// Returns null when the user cancels, and a_sDovod then holds the last validation or login
		/// error, or the default cancel text if no check failed. On success a_sDovod is empty and
		/// the result carries the connection opened in m_Pokracuj.
		/// </summary>
		public static Konta m_Ziadaj(string a_sServer, string a_sCommon, string a_sFirma
			, string a_sPrevMeno, string a_sPrevHeslo, DbPlatform a_platforma, string a_sTypSap, out string a_sDovod)
		{
			Konta oVysledok = null;
			a_sDovod = "zrušené používateľom";

			using (FormKonta f = new FormKonta (a_sServer, a_sCommon, a_sFirma, a_sPrevMeno, a_sPrevHeslo
														, a_platforma, a_sTypSap))
			{
				if (OknoVlastnik.m_Ukaz (f) == DialogResult.OK)
				{
					oVysledok = new Konta ();
					oVysledok.p_Con = f._con;
					oVysledok.p_Server = f._txtServer.Text.Trim ();
					oVysledok.p_Meno = f._txtPrevMeno.Text.Trim ();
					// The password is taken untrimmed, unlike the server and the name, so leading
					// or trailing spaces stay part of it.
					oVysledok.p_Heslo = f._txtPrevHeslo.Text;
					a_sDovod = "";
				}
				else if (f._sPoslednaChyba.Length > 0)
				{
					a_sDovod = f._sPoslednaChyba;
				}
			}
			return oVysledok;
		}

		private readonly string _sCommon;
		private readonly string _sFirma;
		private readonly DbPlatform _platforma;
		/// <summary>
		/// Replaced on every Continue attempt. After a successful close it is handed to the caller
		/// through Konta.p_Con.
		/// </summary>
		private IDbConnection _con;

		private readonly TextBox _txtServer = new TextBox ();
		private readonly CheckBox _chkWin = new CheckBox ();
		private readonly TextBox _txtAdmMeno = new TextBox ();
		private readonly TextBox _txtAdmHeslo = new TextBox ();
		private readonly TextBox _txtPrevMeno = new TextBox ();
		private readonly TextBox _txtPrevHeslo = new TextBox ();
		private readonly Label _lblStav = new Label ();

		/// <summary>
		/// Empty until a check fails, and cleared again right before a successful close.
		/// </summary>
		private string _sPoslednaChyba = "";

		private FormKonta (string a_sServer, string a_sCommon, string a_sFirma
			, string a_sPrevMeno, string a_sPrevHeslo, DbPlatform a_platforma, string a_sTypSap)
		{
			_sCommon = a_sCommon;
			_sFirma = a_sFirma;
			_platforma = a_platforma;

			Text = "eFAKTURA - kontá pre inštaláciu spoločnej databázy";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = true;
			ClientSize = new Size (560, 440);
			Font = new Font ("Segoe UI", 9F);

			int iY = 12;

			m_Napis (12, iY, 536, "Spoločná databáza: " + a_sCommon + "      firemná: " + a_sFirma, true);
			iY += 26;

			m_Napis (12, iY + 3, 90, "SQL server", false);
			_txtServer.SetBounds (108, iY, 240, 22);
			_txtServer.Text = a_sServer ?? "";
			Controls.Add (_txtServer);
			iY += 36;

			m_Napis (12, iY, 536, "1 · Konto, ktorým sa inštaluje", true);
			iY += 20;
			m_Napis (12, iY, 536, "Zakladá databázu, tabuľky a prihlásenie. Nikam sa neukladá.", false);
			iY += 24;
			// Typ fyzický a typ, ktorý hlási SAP. Nesúlad sa zvýrazní.
			string sTyp = (a_sTypSap ?? "").Trim ();
			// A mismatch exists when the SAP type text mentions HANA but the platform is not Hana,
			// or the reverse. For example, "HANADB" with MS SQL gives true != false, so it is
			// flagged. An empty SAP type is never flagged.
			bool bNesulad = sTyp.Length > 0
							&& ((sTyp.IndexOf ("HANA", StringComparison.OrdinalIgnoreCase) >= 0)
								!= (a_platforma == DbPlatform.Hana));
			Label lblTyp = new Label ();
			lblTyp.SetBounds (108, iY, 420, 18);
			lblTyp.Text = "SQL typ:  " + (a_platforma == DbPlatform.Hana ? "HANA" : "MS SQL")
							+ "        DbServerType zo SAP:  " + (sTyp.Length == 0 ? "(nedá sa zistiť)" : sTyp)
							+ (bNesulad ? "     !!! NESÚLAD" : "");
			lblTyp.ForeColor = bNesulad ? Color.FromArgb (160, 0, 0) : Color.FromArgb (90, 90, 90);
			Controls.Add (lblTyp);
			iY += 24;
			_chkWin.SetBounds (108, iY, 240, 20);
			_chkWin.Text = "Overenie Windows";
			// On Hana the box stays unchecked and locked, so the installing name and password
			// fields always remain enabled.
			if (a_platforma == DbPlatform.Hana)
			{
				_chkWin.Checked = false;
				_chkWin.Enabled = false;
			}
			_chkWin.CheckedChanged += delegate
			{
				_txtAdmMeno.Enabled = !_chkWin.Checked;
				_txtAdmHeslo.Enabled = !_chkWin.Checked;
			};
			Controls.Add (_chkWin);
			iY += 26;

			m_Napis (12, iY + 3, 90, "Meno", false);
			_txtAdmMeno.SetBounds (108, iY, 200, 22);
			Controls.Add (_txtAdmMeno);
			iY += 28;

			m_Napis (12, iY + 3, 90, "Heslo", false);
			_txtAdmHeslo.SetBounds (108, iY, 200, 22);
			_txtAdmHeslo.UseSystemPasswordChar = true;
			Controls.Add (_txtAdmHeslo);
			iY += 40;

			m_Napis (12, iY, 536, "2 · Prevádzkové konto (AddOn aj služba)", true);
			iY += 20;
			m_Napis (12, iY, 536, "Zapíše sa do nastavení. Dostane chýbajúce oprávnenia vrátane zápisu pre službu.", false);
			iY += 24;

			m_Napis (12, iY + 3, 90, "Meno", false);
			_txtPrevMeno.SetBounds (108, iY, 200, 22);
			_txtPrevMeno.Text = a_sPrevMeno ?? "";
			Controls.Add (_txtPrevMeno);
			iY += 28;

			m_Napis (12, iY + 3, 90, "Heslo", false);
			_txtPrevHeslo.SetBounds (108, iY, 200, 22);
			_txtPrevHeslo.UseSystemPasswordChar = true;
			_txtPrevHeslo.Text = a_sPrevHeslo ?? "";
			Controls.Add (_txtPrevHeslo);
			iY += 34;

			_lblStav.SetBounds (12, iY, 536, 54);
			_lblStav.ForeColor = Color.White;
			_lblStav.BackColor = Color.Firebrick;
			_lblStav.Visible = false;
			Controls.Add (_lblStav);

			Button btn = new Button ();
			// Continue has no DialogResult, so Enter or a click only runs m_Pokracuj. The dialog
			// stays open until m_Pokracuj sets OK itself.
			btn.SetBounds (12, ClientSize.Height - 34, 110, 24);
			btn.Text = "Pokračovať";
			btn.Click += m_Pokracuj;
			Controls.Add (btn);
			AcceptButton = btn;

			Button btnZrus = new Button ();
			btnZrus.SetBounds (130, ClientSize.Height - 34, 90, 24);
			btnZrus.Text = "Zruš";
			btnZrus.DialogResult = DialogResult.Cancel;
			Controls.Add (btnZrus);
			CancelButton = btnZrus;
		}

		private void m_Pokracuj (object a_o, EventArgs a_e)
		{
			if (_txtPrevMeno.Text.Trim ().Length == 0 || _txtPrevHeslo.Text.Length == 0)
			{
				m_Chyba ("Prevádzkové konto musí mať meno aj heslo. Windows overenie sa preň nepoužíva.");
				return;
			}
			// Reusing the installing login is rejected only when that login is typed in. With
			// Windows authentication the comparison is skipped.
			if (String.Equals (_txtPrevMeno.Text.Trim (), _txtAdmMeno.Text.Trim ()
								, StringComparison.OrdinalIgnoreCase)
				&& !_chkWin.Checked)
			{
				m_Chyba ("Prevádzkové konto nemá byť to isté, ktorým sa inštaluje - to má práva zakladať databázy.");
				return;
			}
			try
			{
				// A connection left from an earlier failed attempt is disposed first, so repeated
				// clicks do not accumulate connections. Errors from disposing are swallowed.
				if (_con != null)
				{
					try { _con.Dispose (); }
					catch { }
					_con = null;
				}
				_con = FormPrihlasenie.m_Otvor (_platforma, _txtServer.Text.Trim ()
													, _chkWin.Checked, _txtAdmMeno.Text.Trim (), _txtAdmHeslo.Text);
				// Konto k dispozícii musí stačiť na inštaláciu, nie na prevádzku.
				InstalaciaPrava oPrava = new InstalaciaCommon (_con).m_Prava (_sCommon);
				if (!oPrava.p_Staci)
				{
					m_Chyba ("Inštalačné konto nestačí: " + oPrava.m_Preco ());
					return;
				}
			}
			catch (Exception e)
			{
				// Any exception from opening the connection or reading the rights ends here, and
				// its message becomes the dialog's last error.
				m_Chyba ("Prihlásiť sa nepodarilo: " + e.Message);
				return;
			}
			_sPoslednaChyba = "";
			// Setting DialogResult ends ShowDialog with OK, which m_Ziadaj reads before building
			// the result.
			DialogResult = DialogResult.OK;
			Close ();
		}

		private void m_Chyba (string a_sText)
		{
			_sPoslednaChyba = a_sText;
			_lblStav.Text = a_sText;
			_lblStav.Visible = true;
		}

		/// <summary>
		/// Adds an 18-pixel-high label at the given position and width. When a_bTucne is set it is
		/// bold, based on the form's own font.
		/// </summary>
		private void m_Napis (int a_iX, int a_iY, int a_iW, string a_sText, bool a_bTucne)
		{
			Label lbl = new Label ();
			lbl.SetBounds (a_iX, a_iY, a_iW, 18);
			lbl.Text = a_sText;
			if (a_bTucne)
				lbl.Font = new Font (Font, FontStyle.Bold);
			Controls.Add (lbl);
		}
	}
}
