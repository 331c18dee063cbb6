/*
 * Collects one text for an element, either a short fixed value or a longer SQL query, in a dialog
 * whose size and text-box height depend on the mode flag. OK refuses a blank entry and otherwise
 * returns the text in p_Hodnota; cancel leaves p_Hodnota null.
 */
using System;
using System.Windows.Forms;

using CALLAZA.EFAKTURY.Lib.Config;


namespace CALLAZA.EFAKTURY.Mapper
{
	/// <summary>
	/// Pevná hodnota alebo SQL dotaz pre element. Prázdne pole sa neprijme.
	/// </summary>
	public class FormHodnota : OknoMappera
	{
		#region Nastavenie
			private TextBox _txt;

			public string p_Hodnota { get; private set; }
		#endregion


		/// <summary>
		/// The one-argument form opens value mode with an empty box.
		/// </summary>
		public FormHodnota(string a_sElement) : this(a_sElement, null, false) { }


		public FormHodnota(string a_sElement, string a_sHodnota, bool a_bSql)
		{
			Text            = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(a_bSql ? "Dotaz pre" : "Hodnota pre") + " " + a_sElement;
			Width           = a_bSql ? 760 : 560;
			Height          = a_bSql ? 420 : 210;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox     = false;
			MinimizeBox     = false;
			StartPosition   = FormStartPosition.CenterParent;
			BackColor       = Theme.c_Pozadie;
			ForeColor       = Theme.c_Text;
			Font            = Theme.f_Text;

			// ClientSize is read after Width is set, so iSirka leaves a 20-pixel margin on each
			// side; iHlava is the text-box height, 260 for a query and 56 for a value.
			int iSirka = ClientSize.Width - 40;
			int iHlava = a_bSql ? 260: 56;

			Label lblPopisek = new Label();
			lblPopisek.Text      = CALLAZA.EFAKTURY.Lib.Config.Texty.m_T(a_bSql ? "Dotaz - kľúč riadku a hodnota. Tokeny {L}1, {SRC1L}1, {DocEntry} sa dosadia podľa dokladu." : "Text, ktorý sa do elementu zapíše:");
			lblPopisek.ForeColor = Theme.c_TextSlaby;
			lblPopisek.SetBounds(20, 18, iSirka, 20);
			Controls.Add(lblPopisek);

			_txt            = Theme.m_Pole(iSirka, null);
			_txt.SetBounds(20, 44, iSirka, 24);
			_txt.Multiline  = true;
			_txt.Height     = iHlava;
			if (a_bSql)
			{
				_txt.ScrollBars = ScrollBars.Vertical;
			}
			_txt.Text       = a_sHodnota ?? "";
			Controls.Add(_txt);

			// Buttons sit 16 pixels below the text box: y = 44 + 56 + 16 = 116 in value mode, 44 +
			// 260 + 16 = 320 in query mode.
			int iTlacY = 44 + iHlava + 16;

			Button btnOk = Theme.m_Tlacidlo("Použiť", 100);
			btnOk.SetBounds(ClientSize.Width - 218, iTlacY, 100, 28);
			btnOk.Click += delegate
			{
				// Only whitespace counts as empty here, but the accepted value is the untrimmed
				// text, so leading and trailing spaces or line breaks are kept.
				if (_txt.Text.Trim().Length == 0)
				{
					MessageBox.Show(this, CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Zadaj hodnotu."), CALLAZA.EFAKTURY.Lib.Config.Texty.m_T("Hodnota"), MessageBoxButtons.OK, MessageBoxIcon.Information);
					return;
				}

				p_Hodnota    = _txt.Text;
				DialogResult = DialogResult.OK;
				Close();
			};
			Controls.Add(btnOk);

			Button btnStorno = Theme.m_Tlacidlo("Zrušiť", 90);
			btnStorno.SetBounds(ClientSize.Width - 110, iTlacY, 90, 28);
			btnStorno.Click += delegate { DialogResult = DialogResult.Cancel; Close(); };
			Controls.Add(btnStorno);

			AcceptButton = a_bSql ? null : btnOk; // Enter v čistom hodnotovom režime klikne OK
			CancelButton = btnStorno;
		}
	}
}
