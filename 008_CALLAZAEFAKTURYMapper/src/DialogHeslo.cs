/*
 * Asks the user for a secret in a modal dialog and returns the typed text, or null when the dialog
 * is cancelled; the input is masked. The private constructor lays out the question label, the
 * password box and the two buttons. Only the static m_Opytaj creates, shows and disposes the
 * dialog, and it reads the box after ShowDialog returns. The attempt number changes only the
 * caption, and only from the second attempt on.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Otázka na heslo (zámok, servisný kľúč, heslo k databáze). Zadaný text sa nezobrazuje.
	/// </summary>
	internal class DialogHeslo : OknoMappera
	{
		/// <summary>
		/// Read by m_Opytaj after the dialog has closed. UseSystemPasswordChar keeps the typed text
		/// masked on screen.
		/// </summary>
		private readonly TextBox _txt;

		private DialogHeslo(string a_sOtazka, int a_iPokus)
		{
			// Attempt 1 gives a plain caption. Attempt 2 or higher appends the translated attempt
			// text after a separator.
			Text            = "dFeMapper — " + Texty.m_T("Heslo") + (a_iPokus > 1 ? "   ·   " + Texty.m_T("pokus {0}", a_iPokus) : "");
			Width           = 480;
			Height          = 210;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox     = false;
			MinimizeBox     = false;
			StartPosition   = FormStartPosition.CenterParent;
			BackColor       = Theme.c_Pozadie;
			ForeColor       = Theme.c_Text;
			Font            = Theme.f_Text;

			Label lblOtazka = new Label();
			lblOtazka.Text      = a_sOtazka ?? "";
			lblOtazka.ForeColor = Theme.c_TextSlaby;
			lblOtazka.SetBounds(20, 14, ClientSize.Width - 40, 48);
			Controls.Add(lblOtazka);

			_txt = Theme.m_Pole(ClientSize.Width - 40, null);
			_txt.SetBounds(20, 66, ClientSize.Width - 40, 24);
			_txt.UseSystemPasswordChar = true;
			Controls.Add(_txt);

			Button btnOk = Theme.m_Tlacidlo("OK", 100);
			btnOk.SetBounds(ClientSize.Width - 218, 108, 100, 28);
			btnOk.Click += delegate { DialogResult = DialogResult.OK; Close(); };
			Controls.Add(btnOk);

			Button btnStorno = Theme.m_Tlacidlo("Zrušiť", 90);
			btnStorno.SetBounds(ClientSize.Width - 110, 108, 90, 28);
			btnStorno.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			Controls.Add(btnStorno);

			// Enter and Esc trigger these buttons, so the dialog can be closed with OK or Cancel
			// from the keyboard.
			AcceptButton = btnOk;
			CancelButton = btnStorno;
		}

		/// <summary>
		/// Opýta sa na heslo; a_iPokus je poradie pokusu (od 1). Vráti zadaný text, pri zrušení null.
		/// </summary>
		public static string m_Opytaj(IWin32Window a_vlastnik, string a_sOtazka, int a_iPokus)
		{
			using (DialogHeslo dlg = new DialogHeslo(a_sOtazka, a_iPokus))
			{
				DialogResult v = a_vlastnik == null ? dlg.ShowDialog() : dlg.ShowDialog(a_vlastnik);
				// Any result other than OK, including closing from the title bar, yields null, so
				// callers treat null as cancel.
				return v == DialogResult.OK ? dlg._txt.Text : null;
			}
		}
	}
}
