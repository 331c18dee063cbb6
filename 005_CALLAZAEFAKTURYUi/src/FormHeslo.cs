/*
 * Asks the user for one line of masked text in a small modal dialog and returns it, or null when
 * the dialog is cancelled or fails. The static m_Spytaj builds the form and shows it through
 * OknoVlastnik.m_Ukaz. It runs on the calling thread when that thread is STA, and otherwise on a
 * new STA thread that the caller waits for. The private constructor lays out the prompt, the
 * masked text box and the OK and cancel buttons.
 */
using System;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Okienko s otázkou a s jedným poľom na krátky text alebo na heslo.
	/// </summary>
	public class FormHeslo : Form
	{
		/// <summary>
		/// Spýtaj sa na heslo alebo na krátky text. Vráti <c>null</c> pri zrušení.
		/// </summary>
		/// <remarks>Voľajúcim je doplnok SAP. Ak jeho vlákno nie je STA, okno sa ukáže vo vlastnom STA vlákne.</remarks>
		public static string m_Spytaj (string a_sTitulok, string a_sVyzva)
		{
			// Written inside the delegate and read after it returns or after Join. It stays null
			// on cancel or on an exception, while OK with an empty box gives an empty string
			// rather than null.
			string sVysledok = null;
			System.Threading.ThreadStart run = delegate
			{
				try
				{
					using (FormHeslo f = new FormHeslo (a_sTitulok, a_sVyzva))
					{
						if (OknoVlastnik.m_Ukaz (f) == DialogResult.OK)
							sVysledok = f._txt.Text;
					}
				}
				catch (Exception e)
				{ MessageBox.Show (e.ToString (), "eFAKTURA", MessageBoxButtons.OK, MessageBoxIcon.Error); }
			};
			if (System.Threading.Thread.CurrentThread.GetApartmentState () == System.Threading.ApartmentState.STA)
			{
				run ();
				return sVysledok;
			}
			// Windows Forms dialogs need an STA thread. Join blocks the caller until the dialog
			// closes, so sVysledok is final when it is returned.
			System.Threading.Thread t = new System.Threading.Thread (run);
			t.SetApartmentState (System.Threading.ApartmentState.STA);
			t.IsBackground = true;
			t.Name = "dFeFaktura heslo";
			t.Start ();
			t.Join ();
			return sVysledok;
		}

		private TextBox _txt;

		private FormHeslo (string a_sTitulok, string a_sVyzva)
		{
			Text = a_sTitulok;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			TopMost = true;
			ShowInTaskbar = true;
			Shown += delegate
			{
				try { Activate (); BringToFront (); }
				catch { }
			};
			ClientSize = new System.Drawing.Size (420, 116);
			Font = new System.Drawing.Font ("Segoe UI", 9F);

			Label lbl = new Label ();
			lbl.Left = 12;
			lbl.Top = 14;
			lbl.Width = ClientSize.Width - 24;
			lbl.Height = 32;
			lbl.Text = a_sVyzva;
			Controls.Add (lbl);

			_txt = new TextBox ();
			_txt.Left = 12;
			_txt.Top = 50;
			_txt.Width = ClientSize.Width - 24;
			// Input is always masked, even when the prompt asks for ordinary text.
			_txt.UseSystemPasswordChar = true;
			Controls.Add (_txt);

			Button btnOk = new Button ();
			btnOk.Left = 224;
			btnOk.Top = 82;
			btnOk.Width = 86;
			btnOk.Text = "OK";
			btnOk.DialogResult = DialogResult.OK;
			Controls.Add (btnOk);

			Button btnZrus = new Button ();
			btnZrus.Left = 316;
			btnZrus.Top = 82;
			btnZrus.Width = 86;
			btnZrus.Text = "Zruš";
			btnZrus.DialogResult = DialogResult.Cancel;
			Controls.Add (btnZrus);

			// Enter confirms and Esc cancels, both through the buttons' DialogResult values.
			AcceptButton = btnOk;
			CancelButton = btnZrus;
		}
	}
}
