/*
 * Makes the user confirm a write by retyping a random four-digit code shown in large boxes.
 * m_Potvrd shows the dialog modally on an STA thread, reusing the caller's thread when it is
 * already STA, and returns true only when the dialog closes with OK. The constructor builds the
 * labels, the digit-only text box and the buttons, then m_NovyKod draws the first code. m_Pokracuj
 * compares the typed text with that code and either closes with OK or warns and draws a new code.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Potvrdenie zápisu prepísaním náhodného štvorciferného kódu.
	/// </summary>
	public class FormPotvrdenie : Form
	{
		/// <summary>
		/// Sets the code length, the number of digit boxes and the text box's MaxLength together.
		/// </summary>
		private const int c_iPocetCislic = 4;

		/// <summary>
		/// Shared by all instances; m_NovyKod locks it because dialogs can run on different
		/// threads.
		/// </summary>
		private static readonly Random i_rnd = new Random ();

		/// <summary>
		/// Ukáže, čo sa má zapísať, s varovaním a žiada prepísať vypísaný kód.
		/// <c>true</c> ak sa potvrdenie udelí.
		/// </summary>
		/// <remarks>Voľajúcim je doplnok SAP. Ak jeho vlákno nie je STA, okno sa ukáže vo vlastnom STA vlákne.</remarks>
		public static bool m_Potvrd (string a_sCo, string a_sVarovanie)
		{
			// Stays false on cancel, on closing the window, or when showing the form throws.
			bool bOk = false;
			System.Threading.ThreadStart run = delegate
			{
				try
				{
					using (FormPotvrdenie f = new FormPotvrdenie (a_sCo, a_sVarovanie))
					{
						// Unlike the other dialogs, this one is shown without an explicit owner
						// and relies on TopMost and the Shown handler to come to the front.
						bOk = f.ShowDialog () == DialogResult.OK;
					}
				}
				catch (Exception e)
				{ MessageBox.Show (e.ToString (), "eFAKTURA", MessageBoxButtons.OK, MessageBoxIcon.Error); }
			};
			if (System.Threading.Thread.CurrentThread.GetApartmentState () == System.Threading.ApartmentState.STA)
			{
				run ();
				return bOk;
			}
			// A non-STA caller waits here on Join until the dialog closes, so bOk is final when it
			// is returned.
			System.Threading.Thread t = new System.Threading.Thread (run);
			t.SetApartmentState (System.Threading.ApartmentState.STA);
			t.IsBackground = true;
			t.Name = "dFeFaktura potvrdenie";
			t.Start ();
			t.Join ();
			return bOk;
		}

		private readonly Label[] _lblKod = new Label[c_iPocetCislic];
		private readonly TextBox _txt;
		private string _sKod;

		private FormPotvrdenie (string a_sCo, string a_sVarovanie)
		{
			Text = "eFAKTURA – potvrdenie zápisu";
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
			ClientSize = new Size (470, 232);
			Font = new Font ("Segoe UI", 9F);

			Label lblCo = new Label ();
			lblCo.Left = 16;
			lblCo.Top = 14;
			lblCo.Width = ClientSize.Width - 32;
			lblCo.Height = 20;
			lblCo.Font = new Font (Font, FontStyle.Bold);
			lblCo.Text = a_sCo;
			Controls.Add (lblCo);

			Label lblVar = new Label ();
			lblVar.Left = 16;
			lblVar.Top = 36;
			lblVar.Width = ClientSize.Width - 32;
			lblVar.Height = 34;
			lblVar.Text = a_sVarovanie;
			Controls.Add (lblVar);

			int iLeft = 16;
			// The digit boxes are 60 pixels apart, with lefts at 16, 76, 136 and 196, leaving room
			// for the hint label at 272.
			for (int i = 0; i < c_iPocetCislic; i++)
			{
				Label lbl = new Label ();
				lbl.Left = iLeft;
				lbl.Top = 80;
				lbl.Width = 52;
				lbl.Height = 46;
				lbl.BorderStyle = BorderStyle.FixedSingle;
				lbl.TextAlign = ContentAlignment.MiddleCenter;
				lbl.Font = new Font ("Segoe UI", 20F, FontStyle.Bold);
				lbl.BackColor = SystemColors.Info;
				Controls.Add (lbl);
				_lblKod[i] = lbl;
				iLeft += 60;
			}

			Label lblVedla = new Label ();
			lblVedla.Left = 272;
			lblVedla.Top = 82;
			lblVedla.Width = 182;
			lblVedla.Height = 34;
			lblVedla.Text = "Prepíš tie štyri číslice\r\ndo poľa pod nimi.";
			Controls.Add (lblVedla);

			_txt = new TextBox ();
			_txt.Left = 16;
			_txt.Top = 138;
			_txt.Width = 232;
			_txt.MaxLength = c_iPocetCislic;
			_txt.Font = new Font ("Segoe UI", 14F);
			// Disables clipboard shortcuts and the context menu, so the code has to be typed by
			// hand.
			_txt.ShortcutsEnabled = false;
			_txt.KeyPress += delegate (object s, KeyPressEventArgs e)
			{
				// Control characters such as Backspace pass through; every other non-digit key is
				// dropped.
				if (!Char.IsControl (e.KeyChar) && !Char.IsDigit (e.KeyChar))
					e.Handled = true;
			};
			Controls.Add (_txt);

			Button btnPote = new Button ();
			btnPote.Left = 274;
			btnPote.Top = 138;
			btnPote.Width = 90;
			btnPote.Height = 30;
			btnPote.Text = "Pokračuj";
			btnPote.Click += m_Pokracuj;
			Controls.Add (btnPote);

			Button btnZrus = new Button ();
			btnZrus.Left = 370;
			btnZrus.Top = 138;
			btnZrus.Width = 84;
			btnZrus.Height = 30;
			btnZrus.Text = "Zruš";
			btnZrus.DialogResult = DialogResult.Cancel;
			Controls.Add (btnZrus);

			Label lblInfo = new Label ();
			lblInfo.Left = 16;
			lblInfo.Top = 184;
			lblInfo.Width = ClientSize.Width - 32;
			lblInfo.Height = 34;
			lblInfo.ForeColor = SystemColors.GrayText;
			lblInfo.Text = "Kód sa nedá skopírovať ani vložiť - musí sa prepísať. Pri nezhode sa vygeneruje nový.";
			Controls.Add (lblInfo);

			AcceptButton = btnPote;
			CancelButton = btnZrus;

			m_NovyKod ();
		}

		private void m_Pokracuj (object a_sender, EventArgs a_e)
		{
			// Compares the whole text ordinally, so "0427" must be typed exactly and a shorter
			// entry such as "427" fails.
			if (String.Equals (_txt.Text, _sKod, StringComparison.Ordinal))
			{
				DialogResult = DialogResult.OK;
				Close ();
				return;
			}
			MessageBox.Show (this, "Zadaný kód sa NEZHODUJE s vypísaným." + Environment.NewLine
							+ Environment.NewLine + "Nič sa nezapísalo. Skús to znova - kód je nový."
							, "eFAKTURA – potvrdenie", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			// A mismatch never allows a retry on the same code: a fresh code is drawn and the
			// field is cleared.
			m_NovyKod ();
		}

		private void m_NovyKod ()
		{
			// Each digit is drawn separately from 0 to 9, so leading zeros are possible, as in
			// "0083".
			System.Text.StringBuilder sb = new System.Text.StringBuilder (c_iPocetCislic);
			lock (i_rnd)
			{
				for (int i = 0; i < c_iPocetCislic; i++)
					sb.Append (i_rnd.Next (0, 10).ToString (System.Globalization.CultureInfo.InvariantCulture));
			}
			_sKod = sb.ToString ();
			for (int i = 0; i < c_iPocetCislic; i++)
				_lblKod[i].Text = _sKod.Substring (i, 1);
			// Clears the previous attempt and puts the focus in the field for the next one.
			_txt.Text = "";
			_txt.Focus ();
		}
	}
}
