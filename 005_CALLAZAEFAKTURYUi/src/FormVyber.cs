/*
 * Lets the user choose one entry from a list of key and description pairs, and returns the chosen
 * key. It returns null on cancel, on error or when the list is empty. m_Spytaj shows the dialog
 * through OknoVlastnik.m_Ukaz on an STA thread, creating one when the caller's thread is not STA.
 * The constructor sizes the window to the number of entries, fills the list box with Polozka items
 * and preselects the requested key, or else the first entry. A double click acts like OK.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Okienko so zoznamom položiek, z ktorých si používateľ vyberie jednu.
	/// </summary>
	public class FormVyber : Form
	{
		/// <summary>
		/// Holds one entry. ToString returns the description, which the list box displays, while
		/// the key is read back only after OK.
		/// </summary>
		private class Polozka
		{
			public string p_Kluc;
			public string p_Popis;
			public override string ToString () { return p_Popis; }
		}

		private ListBox _lst;

		/// <summary>
		/// Ukáže okienko a vráti kľúč vybranej položky. <c>null</c> pri zrušení.
		/// </summary>
		/// <remarks>Voľajúcim je doplnok SAP. Ak jeho vlákno nie je STA, okno sa ukáže vo vlastnom STA vlákne.</remarks>
		public static string m_Spytaj (string a_sTitulok, string a_sVyzva, IList<string[]> a_lst
										, string a_sKlucVybrany)
		{
			// Returns before any window is created, so an empty list never shows an empty dialog.
			if (a_lst == null || a_lst.Count == 0)
				return null;

			string sVysledok = null;
			System.Threading.ThreadStart run = delegate
			{
				try
				{
					using (FormVyber f = new FormVyber (a_sTitulok, a_sVyzva, a_lst, a_sKlucVybrany))
					{
						// OK with nothing selected still yields null.
						if (OknoVlastnik.m_Ukaz (f) == DialogResult.OK && f._lst.SelectedItem != null)
							sVysledok = ((Polozka)f._lst.SelectedItem).p_Kluc;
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
			System.Threading.Thread t = new System.Threading.Thread (run);
			t.SetApartmentState (System.Threading.ApartmentState.STA);
			t.IsBackground = true;
			t.Name = "dFeFaktura vyber";
			t.Start ();
			t.Join ();
			return sVysledok;
		}

		private FormVyber (string a_sTitulok, string a_sVyzva, IList<string[]> a_lst, string a_sKlucVybrany)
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
			Font = new System.Drawing.Font ("Segoe UI", 9F);

			// Visible rows are clamped to 3 through 12, at 17 pixels each. One entry gives 3 rows
			// and a client area 147 pixels high; 20 entries give 12 rows and 300 pixels, and the
			// list scrolls beyond that.
			int iPocet = Math.Max (3, Math.Min (12, a_lst.Count));
			ClientSize = new System.Drawing.Size (520, 96 + iPocet * 17);

			Label lbl = new Label ();
			lbl.Left = 12;
			lbl.Top = 12;
			lbl.Width = ClientSize.Width - 24;
			lbl.Height = 32;
			lbl.Text = a_sVyzva;
			Controls.Add (lbl);

			_lst = new ListBox ();
			_lst.Left = 12;
			_lst.Top = 46;
			_lst.Width = ClientSize.Width - 24;
			_lst.Height = iPocet * 17;
			_lst.IntegralHeight = false;
			Controls.Add (_lst);

			foreach (string[] mPolozka in a_lst)
			{
				// Arrays with fewer than two elements are skipped, and elements after the second
				// are ignored.
				if (mPolozka == null || mPolozka.Length < 2)
					continue;
				Polozka o = new Polozka ();
				o.p_Kluc = mPolozka [0];
				o.p_Popis = mPolozka [1];
				int iIdx = _lst.Items.Add (o);
				// The key match ignores case. With duplicate keys, the last matching entry stays
				// selected.
				if (!String.IsNullOrEmpty (a_sKlucVybrany) && String.Equals (mPolozka [0], a_sKlucVybrany, StringComparison.OrdinalIgnoreCase))
					_lst.SelectedIndex = iIdx;
			}
			// Without a match the first entry is preselected, so OK normally returns a key.
			if (_lst.SelectedIndex < 0 && _lst.Items.Count > 0)
				_lst.SelectedIndex = 0;
			_lst.DoubleClick += delegate
			{
				if (_lst.SelectedItem != null)
				{
					DialogResult = DialogResult.OK;
					Close ();
				}
			};

			// The buttons sit 34 pixels above the bottom edge and are right-aligned from the
			// computed client width.
			int iY = ClientSize.Height - 34;
			Button btn = new Button ();
			btn.Left = ClientSize.Width - 190;
			btn.Top = iY;
			btn.Width = 86;
			btn.Text = "OK";
			btn.DialogResult = DialogResult.OK;
			Controls.Add (btn);

			Button btnZrus = new Button ();
			btnZrus.Left = ClientSize.Width - 98;
			btnZrus.Top = iY;
			btnZrus.Width = 86;
			btnZrus.Text = "Zruš";
			btnZrus.DialogResult = DialogResult.Cancel;
			Controls.Add (btnZrus);

			AcceptButton = btn;
			CancelButton = btnZrus;
		}
	}
}
