/*
 * Collects a new business partner card from data read out of a received message. m_Ziadaj shows
 * the dialog on an STA thread and returns the edited copy. The Registre button opens Finstat and
 * ORSR in the browser, and the VIES button fills only empty fields from the VIES reply. p_Udaje is
 * built from the trimmed field values only when OK passes its name check.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Ui;
using System.Diagnostics;
using System.Text;
using System.Threading;

namespace CALLAZA.EFAKTURY.Ui
{
	// Okno na založenie novej karty obchodného partnera z údajov prijatej
	// správy. Chýbajúce údaje sa dajú dohľadať vo Finstate a ORSR a prázdne
	// polia doplniť z VIES podľa IČ DPH.
	public class FormNovyPartner: Form
	{
		/// <summary>
		/// The IČO, reduced to digits only, is appended to this base to open the subject's detail
		/// page.
		/// </summary>
		const string c_sFinstatIco  = "https://www.finstat.sk/";
		/// <summary>
		/// The {0} slot receives the URI-escaped name, which keeps its diacritics here.
		/// </summary>
		const string c_sFinstatHladaj = "https://www.finstat.sk/vyhladavanie?query={0}";

		/// <summary>Detail subjektu v ORSR podľa IČO.</summary>
		const string c_sOrsrIco = "https://www.orsr.sk/hladaj_ico.asp?ICO={0}&SID=0";

		/// <summary>Hľadanie v ORSR podľa názvu (názov sa posiela bez diakritiky).</summary>
		const string c_sOrsrMeno = "https://www.orsr.sk/hladaj_subjekt.asp?OBMENO={0}&PF=0&SID=0&S=on&R=on";

		/// <summary>
		/// Editable inputs that m_Ok reads back; the two read-only rows built by m_PoleRo are not
		/// kept and are not returned.
		/// </summary>
		private ComboBox _cmbTyp;
		private TextBox _txtNazov;
		private TextBox _txtIco;
		private TextBox _txtDic;
		private TextBox _txtIcDph;
		private TextBox _txtUlica;
		private TextBox _txtMesto;
		private TextBox _txtPsc;
		private TextBox _txtKrajina;
		private TextBox _txtGln;
		private TextBox _txtIban;
		private TextBox _txtKontakt;
		private TextBox _txtTelefon;
		private TextBox _txtEmail;
		private Label	_lblStav;

		/// <summary>Údaje zadané v okne; null, kým sa okno nepotvrdí.</summary>
		public DodavatelZoSpravy p_Udaje { get; private set; }

		/// <summary>
		/// Returns null when the dialog is cancelled, when m_Ok refused it, or when an exception
		/// was shown in a message box.
		/// </summary>
		public static DodavatelZoSpravy m_Ziadaj(DodavatelZoSpravy a_d)
		{
			// Captured by the delegate so the result can leave the thread that may run it.
			DodavatelZoSpravy t_ret = null;
			ThreadStart t_vMain_ = delegate()
			{
				try
				{
				using (FormNovyPartner it = new FormNovyPartner(a_d))
				{
					if (OknoVlastnik.m_Ukaz(it) == DialogResult.OK)
						t_ret = it.p_Udaje;
				}
				}
				catch (Exception tEx)
				{
					MessageBox.Show(tEx.ToString(), "eFAKTURA - nový partner", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
			};

			// WinForms dialogs need an STA thread, so an STA caller runs the dialog directly.
			if (System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA)
			{
				t_vMain_();
			}
			else
			{
				// Other callers get a dedicated STA thread, and Join blocks them until the dialog
				// closes, so t_ret is set before the return.
				System.Threading.Thread t = new System.Threading.Thread(t_vMain_);
				t.SetApartmentState(System.Threading.ApartmentState.STA);
				t.IsBackground = true;
				t.Name = "jalmeDex nový partner";
				t.Start();
				t.Join();
			}
			return t_ret;
		}

		/// <summary>Otvorí Finstat a ORSR v prehliadači. S IČO sa otvorí
		/// priamo detail subjektu, bez IČO hľadanie podľa názvu; bez oboch
		/// sa neotvorí nič.</summary>
		public static void m_OtvorRegistre(string a_sIco, string a_sNazov)
		{
			// m_LenCislice strips spaces and other separators, so "12 345 678" becomes "12345678".
			// If only separators were given, the result is empty and the name search runs instead.
			string sIco  = m_LenCislice((a_sIco ?? "").Trim());
			string sNazov = (a_sNazov ?? "").Trim();

			if (sIco.Length > 0)
			{
				m_Otvor(c_sFinstatIco + sIco);
				m_Otvor(string.Format(CultureInfo.InvariantCulture, c_sOrsrIco, sIco));
			}
			else if (sNazov.Length == 0)
			{
				return;
			}
			else
			{
				m_Otvor(string.Format(CultureInfo.InvariantCulture, c_sFinstatHladaj, Uri.EscapeDataString(sNazov)));
				// ORSR is searched without diacritics, for example "Žilina" becomes "Zilina"
				// before escaping.
				m_Otvor(string.Format(CultureInfo.InvariantCulture, c_sOrsrMeno, Uri.EscapeDataString(m_BezDiakritiky(sNazov))));
			}
		}

		/// <summary>
		/// Keeps only characters that char.IsDigit accepts, in their order; null gives an empty
		/// string.
		/// </summary>
		static string m_LenCislice(string a_s)
		{
			StringBuilder t_sb = new StringBuilder();
			string t_sIco = a_s ?? "";

			for (int i = 0; i < t_sIco.Length; i++)
			{
				char c = t_sIco[i];
				if (char.IsDigit(c))
					t_sb.Append(c);
			}
			return t_sb.ToString();
		}

		/// <summary>Názov bez diakritiky.</summary>
		static string m_BezDiakritiky(string a_s)
		{
			if (string.IsNullOrEmpty(a_s))
				return "";

			// FormD splits a letter such as Ž into Z plus a combining caron. Dropping the
			// NonSpacingMark characters removes the mark, and FormC recombines whatever remains.
			string sd = a_s.Normalize(NormalizationForm.FormD);
			StringBuilder t_sb = new StringBuilder(sd.Length);

			for (int i = 0; i < sd.Length; i++)
			{
				char c = sd[i];
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
					t_sb.Append(c);
			}
			return t_sb.ToString().Normalize(NormalizationForm.FormC);
		}

		/// <summary>
		/// Any exception from Process.Start is swallowed, so a failure to open one page neither
		/// stops the second page from opening nor closes the dialog.
		/// </summary>
		static void m_Otvor(string a_sUrl)
		{
			try
			{
				Process.Start(a_sUrl);
			}
			catch
			{
			}
		}

		FormNovyPartner(DodavatelZoSpravy a_d)
		{
			// A null argument gives a dialog with empty fields instead of failing on every
			// property read.
			DodavatelZoSpravy t_d = a_d ?? new DodavatelZoSpravy();

			Text = "eFAKTURA - nová karta OP zo správy";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterScreen;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			Font = new Font("Segoe UI", 9f);

			// iY is the running top of the next row; each helper that adds a row advances it by
			// 28.
			int iY = 12;
			m_Popis(12, iY, 560, "Hodnoty sú z prijatej správy. Čo chýba, doplň - vedľa sa otvoril Finstat a ORSR.");
			iY += 34;

			// Index 1 (odberateľa) is chosen unless p_Samo is false; m_Ok maps index 1 back to
			// p_Samo = true.
			_cmbTyp = m_Vyber("Zakladám", t_d.p_Samo != false ? 1 : 0, ref iY);
			_txtNazov = m_Pole("Názov", t_d.p_Nazov, ref iY, 420);
			_txtIco = m_Pole("IČO", t_d.p_Ico, ref iY, 160);
			_txtDic = m_Pole("DIČ", t_d.p_Dic, ref iY, 160);
			_txtIcDph = m_Pole("IČ DPH", t_d.p_IcDph, ref iY, 160);
			_txtUlica = m_Pole("Ulica a číslo", t_d.p_Ulica, ref iY, 420);
			_txtMesto = m_Pole("Mesto", t_d.p_Mesto, ref iY, 260);
			_txtPsc = m_Pole("PSČ", t_d.p_Psc, ref iY, 110);
			_txtKrajina = m_Pole("Krajina", m_Krajina(t_d), ref iY, 60);
			_txtGln = m_Pole("GLN", t_d.p_Gln, ref iY, 220);
			// These rows appear only when the message carried a value; otherwise m_PoleRo adds
			// nothing and leaves iY unchanged.
			m_PoleRo("El. adresa", m_SoSchemou(t_d.p_Endpoint, t_d.p_EndpointSchema), ref iY, 300);
			m_PoleRo("Iné ID", m_SoSchemou(t_d.p_PartyId, t_d.p_PartyIdSchema), ref iY, 300);
			_txtIban = m_Pole("IBAN", t_d.p_Iban, ref iY, 320);
			_txtKontakt = m_Pole("Kontakt", t_d.p_Kontakt, ref iY, 320);
			_txtTelefon = m_Pole("Telefón", t_d.p_Telefon, ref iY, 220);
			_txtEmail = m_Pole("E-mail", t_d.p_Email, ref iY, 320);
			iY += 6;

			_lblStav = new Label();
			_lblStav.Text = "";
			_lblStav.SetBounds(12, iY, 560, 18);
			_lblStav.ForeColor = SystemColors.GrayText;
			Controls.Add(_lblStav);
			iY += 24;

			Button t_btnRegistre = new Button();
			t_btnRegistre.Text = "Registre";
			t_btnRegistre.SetBounds(12, iY, 90, 26);
			t_btnRegistre.Click += m_Registre;
			Controls.Add(t_btnRegistre);

			Button t_btnVies = new Button();
			t_btnVies.Text = "VIES";
			t_btnVies.SetBounds(108, iY, 70, 26);
			t_btnVies.Click += m_Vies;
			Controls.Add(t_btnVies);

			Button t_btnOk = new Button();
			t_btnOk.Text = "Otvor kartu OP";
			t_btnOk.SetBounds(360, iY, 110, 26);
			t_btnOk.DialogResult = DialogResult.OK;
			t_btnOk.Click += m_Ok;
			Controls.Add(t_btnOk);

			Button t_btnZrus = new Button();
			t_btnZrus.Text = "Zruš";
			t_btnZrus.SetBounds(478, iY, 94, 26);
			t_btnZrus.DialogResult = DialogResult.Cancel;
			Controls.Add(t_btnZrus);

			AcceptButton = t_btnOk;
			CancelButton = t_btnZrus;
			// The window height follows the last row, so hidden read-only rows shrink the dialog.
			ClientSize = new Size(590, iY + 44);
		}

		static string m_Krajina(DodavatelZoSpravy a_d)
		{
			// Only null or empty falls back to "SK"; a value of spaces is kept and trimmed later
			// in m_Ok.
			if (a_d.p_Krajina == null || a_d.p_Krajina.Length <= 0)
				return "SK";
			return a_d.p_Krajina;
		}

		/// <summary>
		/// Joins a value with its scheme for display, e.g. "abc" and "X" give "abc   (schemeID X)".
		/// An empty value gives "" so m_PoleRo skips the row.
		/// </summary>
		static string m_SoSchemou(string a_sHodnota, string a_sSchema)
		{
			string sHodnota = (a_sHodnota ?? "").Trim();
			if (sHodnota.Length == 0)
				return "";

			string sSchema = (a_sSchema ?? "").Trim();
			if (sSchema.Length != 0)
				return sHodnota + "   (schemeID " + sSchema + ")";
			return sHodnota;
		}

		void m_Popis(int a_iX, int a_iY, int a_iW, string a_sText)
		{
			Label t_lbl = new Label();
			t_lbl.Text = a_sText;
			t_lbl.SetBounds(a_iX, a_iY, a_iW, 30);
			t_lbl.ForeColor = SystemColors.GrayText;
			Controls.Add(t_lbl);
		}

		TextBox m_Pole(string a_sPopis, string a_sHodnota, ref int a_iY, int a_iSirka)
		{
			m_Navestie(a_sPopis, a_iY);
			TextBox t_txt = new TextBox();
			t_txt.Text = a_sHodnota ?? "";
			// Every box starts at x 128, right of the 110-wide label at x 12, so all rows line up.
			t_txt.SetBounds(128, a_iY, a_iSirka, 22);
			Controls.Add(t_txt);
			a_iY += 28;
			return t_txt;
		}

		void m_PoleRo(string a_sPopis, string a_sHodnota, ref int a_iY, int a_iSirka)
		{
			if (string.IsNullOrEmpty(a_sHodnota))
				return;

			m_Navestie(a_sPopis, a_iY);
			TextBox t_txt = new TextBox();
			t_txt.Text = a_sHodnota;
			t_txt.SetBounds(128, a_iY, a_iSirka, 22);
			t_txt.ReadOnly = true;
			t_txt.BackColor = SystemColors.Control;
			t_txt.ForeColor = SystemColors.GrayText;
			t_txt.TabStop = false;
			Controls.Add(t_txt);
			a_iY += 28;
		}

		ComboBox m_Vyber(string a_sPopis, int a_iIndex, ref int a_iY)
		{
			m_Navestie(a_sPopis, a_iY);
			ComboBox t_cmb = new ComboBox();
			t_cmb.DropDownStyle = ComboBoxStyle.DropDownList;
			t_cmb.Items.Add("dodávateľa");
			t_cmb.Items.Add("odberateľa");
			t_cmb.SelectedIndex = a_iIndex;
			t_cmb.SetBounds(128, a_iY, 160, 22);
			Controls.Add(t_cmb);
			a_iY += 28;
			return t_cmb;
		}

		void m_Navestie(string a_sPopis, int a_iY)
		{
			Label t_lbl = new Label();
			t_lbl.Text = a_sPopis;
			t_lbl.SetBounds(12, a_iY + 3, 110, 20);
			Controls.Add(t_lbl);
		}

		/// <summary>
		/// Reads the current box contents, so values the user has corrected are what get searched.
		/// </summary>
		void m_Registre(object a_sender, EventArgs a_e)
		{
			string sIco = _txtIco.Text.Trim();
			string sNazov = _txtNazov.Text.Trim();
			if (sIco.Length == 0 && sNazov.Length == 0)
			{
				m_Stav("Bez IČO aj bez názvu nie je čo hľadať.");
				return;
			}

			m_OtvorRegistre(sIco, sNazov);
			m_Stav(sIco.Length > 0
				? "Finstat a ORSR otvorené podľa IČO " + sIco + "."
				: "Finstat a ORSR otvorené podľa názvu - vyber si správnu firmu a doplň IČO.");
		}

		void m_Vies(object a_sender, EventArgs a_e)
		{
			string sIcDph = _txtIcDph.Text.Trim();
			if (sIcDph.Length == 0)
			{
				m_Stav("Bez IČ DPH sa vo VIESe hľadať nedá.");
				return;
			}

			// The cursor is restored in finally even when the VIES call throws.
			Cursor t_cursor = Cursor;
			try
			{
				Cursor = Cursors.WaitCursor;
				m_Stav("Pýtam sa VIESu...");
				// Lets the wait cursor and the status text paint before the blocking VIES call.
				Application.DoEvents();

				FirmaZViesu t_firma = Vies.m_Zisti(sIcDph);
				// An invalid number or an empty name leaves every field as it is and shows the
				// reply's own description.
				if (!t_firma.p_Platne || t_firma.p_Nazov.Length == 0)
				{
					m_Stav(t_firma.p_Popis);
					return;
				}

				// Counts how many fields were really filled so the status can report that nothing
				// changed.
				int iDoplnene = 0;
				if (m_DoplnPrazdne(_txtNazov, t_firma.p_Nazov))
					iDoplnene++;
				if (m_DoplnPrazdne(_txtUlica, t_firma.p_Ulica))
					iDoplnene++;
				if (m_DoplnPrazdne(_txtMesto, t_firma.p_Mesto))
					iDoplnene++;
				if (m_DoplnPrazdne(_txtPsc, t_firma.p_Psc))
					iDoplnene++;

				m_Stav("VIES: " + t_firma.p_Nazov + (iDoplnene > 0
					? "   —  doplnené prázdne polia (" + iDoplnene.ToString() + ")"
					: "   —  všetko už bolo vyplnené, nič sa nemenilo"));
			}
			finally
			{
				Cursor = t_cursor;
			}
		}

		/// <summary>
		/// A box holding only spaces counts as empty. A null or empty source value never overwrites
		/// anything and returns false.
		/// </summary>
		static bool m_DoplnPrazdne(TextBox a_t, string a_sHodnota)
		{
			if (a_t.Text.Trim().Length > 0)
				return false;
			if (string.IsNullOrEmpty(a_sHodnota))
				return false;

			a_t.Text = a_sHodnota;
			return true;
		}

		void m_Stav(string a_sText)
		{
			_lblStav.Text = a_sText ?? "";
			// Refresh paints the label at once, because the handlers run synchronously on the UI
			// thread.
			_lblStav.Refresh();
		}

		void m_Ok(object a_sender, EventArgs a_e)
		{
			if (_txtNazov.Text.Trim().Length == 0)
			{
				MessageBox.Show("Bez názvu sa karta OP založiť nedá.", "eFAKTURA", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				// The OK button has already set DialogResult to OK before this Click handler runs.
				// Resetting it to None keeps the dialog open so the name can be entered.
				DialogResult = DialogResult.None;
				return;
			}

			DodavatelZoSpravy t_d = new DodavatelZoSpravy();
			t_d.p_Samo = _cmbTyp.SelectedIndex == 1;
			t_d.p_Nazov = _txtNazov.Text.Trim();
			t_d.p_Ico = _txtIco.Text.Trim();
			t_d.p_Dic = _txtDic.Text.Trim();
			t_d.p_IcDph = _txtIcDph.Text.Trim();
			t_d.p_Ulica = _txtUlica.Text.Trim();
			t_d.p_Mesto = _txtMesto.Text.Trim();
			t_d.p_Psc = _txtPsc.Text.Trim();
			t_d.p_Krajina = _txtKrajina.Text.Trim();
			t_d.p_Gln = _txtGln.Text.Trim();
			t_d.p_Iban = _txtIban.Text.Trim();
			t_d.p_Kontakt = _txtKontakt.Text.Trim();
			t_d.p_Telefon = _txtTelefon.Text.Trim();
			t_d.p_Email = _txtEmail.Text.Trim();
			// The message-only identifiers and card fields are reset to empty strings. The
			// returned object therefore carries only what the user could edit, and none of its
			// string properties stays null.
			t_d.p_Endpoint = "";
			t_d.p_EndpointSchema = "";
			t_d.p_PartyId = "";
			t_d.p_PartyIdSchema = "";
			t_d.p_CardCode = "";
			t_d.p_CardName = "";
			t_d.p_CardTyp = "";
			t_d.p_Popis = "";
			t_d.p_CisloDokladu = "";
			t_d.p_Kandidati = new List<string[]>();
			p_Udaje = t_d;
		}
	}
}
