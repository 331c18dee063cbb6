/*
 * Asks for a directory path in a fixed-size dialog prefilled with the stored value, and returns it
 * through p_Adresar when the dialog ends with OK. The browse button walks the typed path up to its
 * nearest existing folder to seed the folder picker. Confirming accepts an existing folder, asks
 * before keeping a missing one, and treats an empty box as a cancel. p_Adresar is set only on the
 * OK path, so callers should read it only after DialogResult.OK.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

using CALLAZA.EFAKTURY.Lib.Config;


namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Dotaz na adresár PEPPOL.
	///
	/// Cesta uložená v SAP-e je pre aplikačný server a z tejto stanice na ňu nemusí byť vidno —
	/// preto sa o ňu okno pýta znovu.
	/// </summary>
	public class FormAdresar : OknoMappera
	{
		#region Nastavenie

			private readonly System.Windows.Forms.TextBox _txt;
			public string p_Adresar { get; private set; }

		#endregion


		public FormAdresar(string a_sPreco, string a_sPredvolene)
		{
			Text          = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Adresár PEPPOL");
			Width         = 640;
			Height        = 260;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox   = false;
			MinimizeBox   = false;
			StartPosition = FormStartPosition.CenterParent;
			BackColor     = Theme.c_Pozadie;
			ForeColor     = Theme.c_Text;
			Font          = Theme.f_Text;

			Label lblUvod = new Label();
			lblUvod.Text  = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Cesta uložená v SAP-e platí pre aplikačný server a z tejto stanice na ňu nevidno.")
							+ Environment.NewLine
							+ CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Zadaj adresár, do ktorého EDS generuje XML. Výstupný (_OUTPUT) sa odvodí sám.");
			lblUvod.ForeColor = Theme.c_TextSlaby;
			lblUvod.SetBounds(20, 16, 590, 40);
			Controls.Add(lblUvod);

			// The reason label appears only when the caller passes a non-empty reason; otherwise
			// that strip above the text box stays blank.
			if (string.IsNullOrEmpty(a_sPreco) == false)
			{
				Label lblPreco     = new Label();
				lblPreco.Text      = a_sPreco;
				lblPreco.ForeColor = Theme.c_TextVelmiSlaby;
				lblPreco.Font      = Theme.f_Maly;
				lblPreco.SetBounds(20, 58, 590, 32);
				Controls.Add(lblPreco);
			}

			_txt = Theme.m_Pole(500, @"\\server\zdielanie\PEPPOL_XML\...\PEPPOL");
			_txt.SetBounds(20, 100, 500, 24);
			// A null default becomes an empty box, which m_Potvrd later treats like the cancel
			// button.
			_txt.Text = a_sPredvolene ?? "";
			this.Controls.Add(_txt);

			Button btnEx = Theme.m_Tlacidlo("…", 34);
			btnEx.SetBounds(528, 99, 34, 26);
			btnEx.Click += delegate { m_Prehladaj(); };
			this.Controls.Add(btnEx);

			Button btnOk = Theme.m_Tlacidlo("Použiť", 100);
			btnOk.SetBounds(400, 150, 100, 28);
			btnOk.Click += delegate { m_Potvrd(); };
			this.Controls.Add(btnOk);

			Button btnStorno = Theme.m_Tlacidlo("Bez adresára", 110);
			btnStorno.SetBounds(508, 150, 110, 28);
			// Cancelling leaves p_Adresar null, so the caller tells "no directory" from a chosen
			// one only by DialogResult.
			btnStorno.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			this.Controls.Add(btnStorno);

			// uloženú cestu ukážeme, nech používateľ vie, čo je nastavené
			if (string.IsNullOrEmpty(a_sPredvolene) == false)
			{
				Label lblStara     = new Label();
				lblStara.Text      = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Uložený je")
									 + ": " + a_sPredvolene
									 + "   " + CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("— prepíš ho, ak nesedí.");
				lblStara.ForeColor = Theme.c_TextVelmiSlaby;
				lblStara.Font      = Theme.f_Maly;
				lblStara.SetBounds(20, 132, 590, 16);
				this.Controls.Add(lblStara);
			}

			// Enter runs the same validation as the OK button, and Esc closes with Cancel like the
			// cancel button.
			AcceptButton = btnOk;
			CancelButton = btnStorno;
		}


		private void m_Prehladaj()
		{
			using (FolderBrowserDialog dlg = new FolderBrowserDialog())
			{
				dlg.Description       = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Adresár PEPPOL");
				dlg.ShowNewFolderButton = false;

				// Odrežeme posledný segment, až kým niečo existuje.
				string s = _txt.Text.Trim();

				// Strips one trailing segment per pass until Directory.Exists succeeds; a typed
				// path whose last folder is missing is cut at its final separator and tested
				// again.
				while (s.Length > 0 && System.IO.Directory.Exists(s) == false)
				{
					int iZva = s.TrimEnd(System.IO.Path.DirectorySeparatorChar).LastIndexOf(System.IO.Path.DirectorySeparatorChar);
					// No separator (-1) or one at index 0 or 1 leaves nothing shorter to try; for
					// "\\server" LastIndexOf returns 1, so the picker opens without a preset path.
					if (iZva <= 1)
					{
						s = "";
						break;
					}

					s = s.Substring(0, iZva);
				}

				if (s.Length > 0)
				{
					dlg.SelectedPath = s;
				}

				// The text box changes only when the picker is confirmed; cancelling it keeps
				// whatever was typed.
				if (dlg.ShowDialog(this) == DialogResult.OK)
				{
					_txt.Text = dlg.SelectedPath;
				}
			}
		}


		private void m_Potvrd()
		{
			string s = _txt.Text.Trim();

			// An empty or whitespace-only entry ends the dialog exactly like the cancel button,
			// leaving p_Adresar unset.
			if (s.Length == 0)
			{
				DialogResult = DialogResult.Cancel;
				Close();
				return;
			}

			// A path this machine cannot see is still accepted if the user answers Yes; answering
			// No returns with the dialog open so the path can be corrected.
			if (System.IO.Directory.Exists(s) == false)
			{
				if (MessageBox.Show(this, CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Adresár {0} sa nedá otvoriť.", s)
						+ Environment.NewLine + CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Uložiť ho aj tak?"),
						CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Adresár PEPPOL"), MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
				{
					return;
				}
			}

			// The stored value is the trimmed text, not the raw box contents.
			p_Adresar     = s;
			DialogResult = DialogResult.OK;
			Close();
		}
	}
}
