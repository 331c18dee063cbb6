/*
 * Builds and drives an SAP Business One form that shows the results of eFAKTURA data checks:
 * business partners, our own data, tax groups, service status, document volumes, attempts and
 * documents waiting for XML, sending or status lookup. m_Postav creates the hidden form with its
 * labels, combo boxes, button and a UiBrowse grid. m_Udalost reacts to the button, combo
 * selections and grid header clicks by calling m_Aktualizuj. m_Aktualizuj reads the controls, runs
 * the matching Kontroly method and fills the grid and labels. The sort column and direction are
 * kept between refreshes, and the event count and filter outcome are shown in the status bar.
 */
using System;
using System.Collections.Generic;
using CALLAZA.EFAKTURY.Lib.Api;
using SAPbouiCOM;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Formular „Kontroly" — zobrazenie toho, ci su udaje pre eFAKTURU v poriadku. Len ZOBRAZUJE.
	/// </summary>
	public partial class FormKontroly
	{
		/// <summary>
		/// Used as both the form's unique ID and its form type; m_Udalost matches events against
		/// it, and m_DoFiltra registers it in the application's event filters.
		/// </summary>
		private const string c_sTyp = "CALLAZA_KONTR";

		private readonly SAPbouiCOM.Application _app;
		private readonly EfakturaKontext _kontext;

		private SAPbouiCOM.Form _form;
		private UiBrowse _browse;

		private bool _bOdoberam;
		/// <summary>
		/// Sort direction for _sZoradenie. It is reset to ascending whenever a different column is
		/// clicked or the check type changes.
		/// </summary>
		private bool _bZostupne;

		/// <summary>Kolko udalosti prislo na form — meter na to, ci filter chodi.</summary>
		private int _iUdalosti;
		private string _sNasIban = "";

		/// <summary>Stlpec, podla ktoreho su riadky zoradene. Berie sa z hlavicky tabulky — klikne sa na nadpis.</summary>
		private string _sZoradenie = "";
		/// <summary>
		/// Message of the last exception swallowed in m_ItemEvent, appended to the success status
		/// bar text so that failures in event handling stay visible.
		/// </summary>
		private string _sChybaUdalosti = "";
		/// <summary>
		/// Describes how m_DoFiltra ended. It keeps its initial value until that method runs and is
		/// shown in the status bar after each refresh.
		/// </summary>
		private string _sFilter = "neskúmané";

		public FormKontroly (SAPbouiCOM.Application a_app, EfakturaKontext a_kontext)
		{
			if (a_app == null)
			{
				throw new ArgumentNullException("a_app");
			}

			// Casting to object makes this a reference comparison, so any == operator defined on
			// EfakturaKontext is not used.
			if ((object)a_kontext == null)
			{
				throw new ArgumentNullException("a_kontext");
			}

			_app = a_app;
			_kontext = a_kontext;
			p_VlastneUdalosti = true;
			p_VlastnikKontextu = false;
			// Default check. It has effect only if it is set before m_Postav, because m_Prepinace
			// reads it once to preselect CBKONT.
			p_Kontrola = "OP";
		}

		public string p_Kontrola { get; set; }
		public bool p_VlastneUdalosti { get; set; }
		public bool p_VlastnikKontextu { get; set; }

		public string p_NasIban
		{
			get { return _sNasIban; }
			// Null is stored as an empty string, so Kontroly never receives null for the IBAN.
			set { _sNasIban = value ?? ""; }
		}

		/// <summary>
		/// Udalost formulara.
		/// </summary>
		private void m_ItemEvent (string a_sFormUid, ref SAPbouiCOM.ItemEvent a_ev, out bool a_bPokracovat)
		{
			// Set before the try block so that an exception leaves the event running on to SBO's
			// own handling.
			a_bPokracovat = true;

			try
			{
				if (a_ev.FormTypeEx == c_sTyp)
				{
					// Counts only events for this form type, which shows whether the event filter
					// lets them through.
					_iUdalosti++;
				}

				a_bPokracovat = m_Udalost(ref a_ev);
			}
			catch (Exception e)
			{
				// Nie je dovod zhodit SBO procesovanie udalosti.
				_sChybaUdalosti = e.Message;
			}
		}

		private void m_DoFiltra()
		{
			try
			{
				// The filter is extended in place rather than replaced, so filters registered by
				// other code stay in force.
				SAPbouiCOM.EventFilters aktualny = _app.GetFilter();

				if (aktualny == null)
				{
					_sFilter = "GetFilter vrátil nič";
					return;
				}

				if (aktualny.Count == 0)
				{
					// An empty filter collection means no filtering, so every event already
					// arrives and nothing needs adding.
					_sFilter = "žiadny filter – chodí všetko";
					return;
				}

				_sFilter = "filter má " + aktualny.Count + " položiek, pridávam sa";

				foreach (SAPbouiCOM.BoEventTypes eTyp in new SAPbouiCOM.BoEventTypes[]
				{
					SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED,
					SAPbouiCOM.BoEventTypes.et_COMBO_SELECT,
					SAPbouiCOM.BoEventTypes.et_FORM_CLOSE,
					SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD
				})
				{
					SAPbouiCOM.EventFilter filter;

					// Item throws or returns null when the event type is not yet in the filter;
					// either way the event type is added.
					try {filter = aktualny.Item(eTyp);}
					catch {filter = aktualny.Add(eTyp);}

					if (filter == null)
					{
						filter = aktualny.Add(eTyp);
					}

					// The exception is ignored, for example when this form type is already
					// registered for the event type.
					try {filter.AddEx(c_sTyp);}
					catch {}
				}

				// The changes take effect only once the collection is passed back through
				// SetFilter.
				_app.SetFilter(aktualny);
				_sFilter += " – hotovo";
			}
			catch (Exception e)
			{
				_sFilter = "filter zlyhal: " + e.Message;
			}
		}

		private void m_Postav()
		{
			SAPbouiCOM.FormCreationParams p = (SAPbouiCOM.FormCreationParams)_app.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_FormCreationParams);

			p.UniqueID = c_sTyp;
			p.FormType = c_sTyp;
			p.BorderStyle = SAPbouiCOM.BoFormBorderStyle.fbs_Sizable;
			_form = _app.Forms.AddEx(p);

			_form.Title = "eFAKTURA - kontrola obchodných partnerov";
			_form.Left = 60;
			_form.Top = 40;
			_form.ClientWidth = 1180;
			_form.ClientHeight = 620;
			// The form stays hidden while its items are added. Showing it is up to the caller.
			_form.Visible = false;

			m_Popisky();
			m_Prepinace();
			m_Tlacidla();

			_browse = new UiBrowse(_form, "GRID");
			// The grid starts at top 96, below the row of combo boxes and the button at top 62.
			_browse.m_Vytvor(6, 96, 1166, 500);
		}

		private void m_Popisky()
		{
			m_Text("LBL1", 10, 6, 900, "");
			m_Text("LBL2", 10, 22, 900, "");
			m_Text("LBL3", 10, 38, 900, "");
			m_Text("VER1", 920, 6, 250, "dFeFaktura    " + m_Verzia(typeof(Kontroly)));
			m_Text("VER2", 920, 22, 250, "dFeFakturaUi  " + m_Verzia(typeof(FormKontroly)));
		}

		/// <summary>
		/// Verzia assembly, v ktorej je dany typ.
		/// </summary>
		private static string m_Verzia (Type a_typ)
		{
			// "?" is returned if the assembly name or version cannot be read.
			try {return a_typ.Assembly.GetName().Version.ToString();}
			catch {return "?";}
		}

		private void m_Prepinace()
		{
			SAPbouiCOM.Item item = _form.Items.Add("CBKONT", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);

			item.Left = 10;
			item.Top = 62;
			item.Width = 170;
			item.Height = 16;
			item.DisplayDesc = true;

			SAPbouiCOM.ComboBox cbxKontrola = (SAPbouiCOM.ComboBox)item.Specific;

			cbxKontrola.ValidValues.Add("OP", "Obchodní partneri");
			cbxKontrola.ValidValues.Add("NAS", "Naše údaje");
			cbxKontrola.ValidValues.Add("DPH", "Daňové skupiny");
			cbxKontrola.ValidValues.Add("SVC", "Stav služieb");
			cbxKontrola.ValidValues.Add("OBJ", "Objemy dokladov");
			cbxKontrola.ValidValues.Add("POK", "Register pokusov");
			cbxKontrola.ValidValues.Add("GEN", "Doklady na generovanie XML");
			cbxKontrola.ValidValues.Add("ODS", "Doklady na odoslanie");
			cbxKontrola.ValidValues.Add("STA", "Doklady na zistenie stavu");

			// Normalises the requested check, so " dph " becomes "DPH". Null, empty and unknown
			// codes fall back to "OP".
			string sKontrola = (p_Kontrola ?? "OP").Trim().ToUpperInvariant();

			if (sKontrola != "NAS" && sKontrola != "DPH" && sKontrola != "SVC" && sKontrola != "OBJ" && sKontrola != "POK"
				&& sKontrola != "GEN" && sKontrola != "ODS" && sKontrola != "STA")
			{
				sKontrola = "OP";
			}

			cbxKontrola.Select(sKontrola, SAPbouiCOM.BoSearchKey.psk_ByValue);

			item = _form.Items.Add("CBROZ", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
			item.Left = 190;
			item.Top = 62;
			item.Width = 220;
			item.Height = 16;
			item.DisplayDesc = true;

			SAPbouiCOM.ComboBox cbxRozsah = (SAPbouiCOM.ComboBox)item.Specific;

			cbxRozsah.ValidValues.Add("A", "všetci odberatelia v rozsahu");
			cbxRozsah.ValidValues.Add("T", "len tí s prevádzkou v @CALLAZA_FXMLIO");
			cbxRozsah.Select("A", SAPbouiCOM.BoSearchKey.psk_ByValue);

			item = _form.Items.Add("CBVYP", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
			item.Left = 420;
			item.Top = 62;
			item.Width = 150;
			item.Height = 16;
			item.DisplayDesc = true;

			SAPbouiCOM.ComboBox cbxVypis = (SAPbouiCOM.ComboBox)item.Specific;

			cbxVypis.ValidValues.Add("C", "len s nálezom");
			cbxVypis.ValidValues.Add("V", "všetci");
			cbxVypis.Select("C", SAPbouiCOM.BoSearchKey.psk_ByValue);

			item = _form.Items.Add("CBOBD", SAPbouiCOM.BoFormItemTypes.it_COMBO_BOX);
			// CBOBD uses the same position as CBROZ. m_Aktualizuj shows CBOBD only for OBJ and
			// CBROZ only for partner checks, so the two are never visible together after a
			// refresh.
			item.Left = 190;
			item.Top = 62;
			item.Width = 260;
			item.Height = 16;
			item.DisplayDesc = true;

			SAPbouiCOM.ComboBox cbxObdobie = (SAPbouiCOM.ComboBox)item.Specific;

			cbxObdobie.ValidValues.Add("R", "po rokoch");
			cbxObdobie.ValidValues.Add("M", "po mesiacoch, so súčtom za rok");
			cbxObdobie.ValidValues.Add("Y", "rovnaké obdobia — 1.1. až dnes, po rokoch");
			cbxObdobie.Select("R", SAPbouiCOM.BoSearchKey.psk_ByValue);

			m_Text("LBLOD", 460, 65, 30, "Od");

			item = _form.Items.Add("EDOD", SAPbouiCOM.BoFormItemTypes.it_EDIT);
			item.Left = 490;
			item.Top = 62;
			item.Width = 80;
			item.Height = 16;

			SAPbouiCOM.EditText edOd = (SAPbouiCOM.EditText)item.Specific;
			DateTime dOd = DateTime.Now;

			// The default start date is 1 January of the year three years before the current one,
			// written as yyyyMMdd.
			dOd = new DateTime(dOd.Year - 3, 1, 1);
			edOd.Value = dOd.ToString("yyyyMMdd");
		}

		private void m_Tlacidla()
		{
			SAPbouiCOM.Item item = _form.Items.Add("BTNAKT", SAPbouiCOM.BoFormItemTypes.it_BUTTON);

			item.Left = 590;
			item.Top = 62;
			item.Width = 100;
			item.Height = 19;
			((SAPbouiCOM.Button)item.Specific).Caption = "Aktualizuj";

			m_Text("LBLVYS", 702, 65, 470, "");
		}

		/// <summary>
		/// Jeden popisok.
		/// </summary>
		private void m_Text (string a_sUid, int a_iLeft, int a_iTop, int a_iWidth, string a_sText)
		{
			SAPbouiCOM.Item item = _form.Items.Add(a_sUid, SAPbouiCOM.BoFormItemTypes.it_STATIC);

			item.Left = a_iLeft;
			item.Top = a_iTop;
			item.Width = a_iWidth;
			item.Height = 14;
			((SAPbouiCOM.StaticText)item.Specific).Caption = a_sText;
		}

		private void m_Sirky (string a_sKontrola)
		{
			// Rebuilds the grid's column width table for the chosen check. Columns not listed here
			// are left to the grid's own sizing.
			Dictionary<string, int> s = _browse.p_Sirky;

			s.Clear();
			s["Závažnosť"] = 60;

			if (a_sKontrola == "NAS")
			{
				s["Význam"] = 180;
				s["Default pole"] = 170;
				s["Hodnota"] = 260;
				s["Premapovaná"] = 200;
				s["Berie sa z"] = 280;
				return;
			}

			if (a_sKontrola == "OBJ")
			{
				s["Obdobie"] = 95;
				s["SPOLU O"] = 75;
				s["SPOLU D"] = 75;
				s["SPOLU"] = 75;
				return;
			}

			if (a_sKontrola == "SVC")
			{
				s["Rola"] = 80;
				s["Stav"] = 220;
				s["Ticho (min)"] = 70;
				s["Čo robí"] = 260;
				s["Stroj"] = 110;
				s["Verzia"] = 80;
				s["Posledný beh"] = 130;
				return;
			}

			if (a_sKontrola == "DPH")
			{
				s["Kód"] = 70;
				s["Názov"] = 220;
				s["Sadzba"] = 60;
				s["Platnosť od"] = 90;
				s["Kategória PEPPOL"] = 90;
				s["Dôvod oslobodenia"] = 260;
				s["Čo chýba"] = 360;
				return;
			}

			// Any code not handled above falls through to the partner widths. That includes OP,
			// POK, GEN, ODS and STA.
			s["KódOP"] = 80;
			s["Názov"] = 180;
			s["IČO"] = 70;
			s["DIČ"] = 80;
			s["IČ DPH"] = 90;
			s["Fakturačná adresa"] = 190;
			s["GLN fakt."] = 95;
			s["Dodacia adresa"] = 190;
			s["GLN dod."] = 95;
			s["Plat. podm."] = 60;
			s["Plat. metóda"] = 70;
			s["IBAN na karte"] = 160;
			s["Chýb"] = 40;
			s["Čo chýba"] = 400;
			s["Návrh"] = 150;

			// Only the partner layout hides the ObjTyp column.
			_browse.p_SkryteStlpce.Add("ObjTyp");
		}

		/// <summary>
		/// Nacita zvolenu kontrolu cez Kontroly a vysledok vypise do gridu.
		/// </summary>
		public void m_Aktualizuj()
		{
			if (_form == null)
			{
				return;
			}

			// Freezing stops the form from redrawing while controls and the grid change. The
			// finally block always unfreezes it, even after an exception.
			_form.Freeze(true);

			try
			{
				string sKontrola = m_Combo("CBKONT");
				bool bSluzby = sKontrola == "SVC";
				bool bObjemy = sKontrola == "OBJ";
				bool bDph = sKontrola == "DPH";
				bool bPokusy = sKontrola == "POK";
				bool bGenerovanie = sKontrola == "GEN";
				bool bOdoslanie = sKontrola == "ODS";
				bool bStav = sKontrola == "STA";
				// Partner mode is the fallback. Any code not matched, including an empty string
				// when CBKONT cannot be read, runs m_Partneri.
				bool bPartneri = sKontrola != "NAS" && !bDph && !bSluzby && !bObjemy && !bPokusy && !bGenerovanie && !bOdoslanie && !bStav;

				m_Viditelny("CBROZ", bPartneri);
				m_Viditelny("CBVYP", bPartneri | bDph);
				m_Viditelny("CBOBD", bObjemy);
				m_Viditelny("LBLOD", bObjemy);
				m_Viditelny("EDOD", bObjemy);

				Kontroly k = new Kontroly(_kontext);

				// Every parameter is passed whatever the mode, and each Kontroly method uses only
				// the ones it needs.
				k.p_NasIban = _sNasIban;
				k.p_Rozsah = m_Combo("CBROZ");
				k.p_Vypis = m_Combo("CBVYP");
				k.p_Zoradenie = _sZoradenie;
				k.p_ZoradenieZostupne = _bZostupne;

				m_Sirky(sKontrola);

				k.p_ObjemyRezim = m_Combo("CBOBD");
				k.p_ObjemyOd = m_Edit("EDOD");

				KontrolaVysledok vysledok = bPartneri ? k.m_Partneri()
					: bDph ? k.m_DanoveSkupiny()
					: bSluzby ? k.m_Sluzby()
					: bObjemy ? k.m_Objemy()
					: bPokusy ? k.m_Pokusy()
					: bGenerovanie ? k.m_NaGenerovanie()
					: bOdoslanie ? k.m_NaOdoslanie()
					: bStav ? k.m_NaZistenieStavu()
					: k.m_NaseUdaje();

				_form.Title = "eFAKTURA - " + vysledok.p_Nazov;

				// There are always three label lines. For example, a two-line header fills LBL1
				// and LBL2 and clears LBL3 so that text from the previous check does not remain.
				for (int i = 0; i < 3; i++)
				{
					m_Caption("LBL" + (i + 1), i < vysledok.p_Hlavicka.Count ? vysledok.p_Hlavicka[i] : "");
				}

				_browse.m_Vycisti();
				// Services, volumes and attempts return ready-made rows, which are loaded with
				// column names from p_Stlpce. The other checks return SQL that the grid runs
				// itself.
				string sChyba = bSluzby | bObjemy | bPokusy
					? _browse.m_NaplnRiadky(m_MenaStlpcov(vysledok), vysledok.p_Riadky)
					: _browse.m_Napln(vysledok.p_Sql);

				// A non-empty grid error stops the refresh before the link column and the summary
				// are set.
				if (sChyba.Length > 0)
				{
					m_Caption("LBLVYS", sChyba);
					_app.StatusBar.SetText("eFAKTURA: " + sChyba, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
					return;
				}

				// When there are no rows, the first warning replaces the summary, because counts
				// of zero would say nothing.
				if (vysledok.p_Riadky.Count == 0 && vysledok.p_Varovania.Count > 0)
				{
					m_Caption("LBLVYS", vysledok.p_Varovania[0]);
					_app.StatusBar.SetText("eFAKTURA: " + vysledok.p_Varovania[0], SAPbouiCOM.BoMessageTime.bmt_Long,
						SAPbouiCOM.BoStatusBarMessageType.smt_Warning);
					return;
				}

				if (bPartneri)
				{
					// Makes the partner code column a link. This is done only in partner mode
					// because only that layout has a KódOP column.
					_browse.m_Odkaz("KódOP", "2");
				}

				string sUpozornenie = vysledok.p_Varovania.Count > 0 ? "   " + vysledok.p_Varovania[0] : "";
				// The text counts grid rows, and CHYBA and POZOR findings through m_Pocet, and
				// adds the sort column and direction when one is set.
				string sZaver = "partnerov " + _browse.p_PocetRiadkov
					+ ",  chýb " + vysledok.m_Pocet("CHYBA")
					+ ",  upozornení " + vysledok.m_Pocet("POZOR")
					+ (_sZoradenie.Length > 0 ? "   |  zoradené podľa \"" + _sZoradenie + "\"" + (_bZostupne ? " zostupne" : " vzostupne") : "")
					+ sUpozornenie;
				m_Caption("LBLVYS", sZaver);

				_app.StatusBar.SetText("eFAKTURA: " + sZaver
					+ "   |   udalosti " + _iUdalosti + ", " + _sFilter
					+ (_sChybaUdalosti.Length > 0 ? ", CHYBA: " + _sChybaUdalosti : ""),
					SAPbouiCOM.BoMessageTime.bmt_Short, SAPbouiCOM.BoStatusBarMessageType.smt_Success);
			}
			catch (Exception e)
			{
				_app.StatusBar.SetText("eFAKTURA: kontrola spadla - " + e.Message, SAPbouiCOM.BoMessageTime.bmt_Long,
					SAPbouiCOM.BoStatusBarMessageType.smt_Error);
			}
			finally
			{
				_form.Freeze(false);
			}
		}

		/// <summary>
		/// Obsluha udalosti formulara — klik do nadpisu stlpca (zoradenie), vyber v comboboxe aj aktualizacia tlacidlom.
		/// </summary>
		/// <returns>true = nech udalost pokracuje k SBO obsluhe, false = zhltnuta</returns>
		public bool m_Udalost (ref SAPbouiCOM.ItemEvent a_ev)
		{
			if (a_ev.FormTypeEx != c_sTyp)
			{
				return true;
			}

			// Only after-action events are handled, so SBO has already done its own processing of
			// the click or selection.
			if (a_ev.BeforeAction)
			{
				return true;
			}

			if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD || a_ev.EventType == SAPbouiCOM.BoEventTypes.et_FORM_CLOSE)
			{
				m_Odpoj();
				return true;
			}

			if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "BTNAKT")
			{
				m_Aktualizuj();
				return false;
			}

			// A row of 0 or less means the column header was clicked, not a data row.
			if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_ITEM_PRESSED && a_ev.ItemUID == "GRID" && a_ev.Row <= 0)
			{
				string sStlpec = (a_ev.ColUID ?? "").Trim();

				if (sStlpec.Length > 0 && _browse.m_MaStlpec(sStlpec))
				{
					// Clicking the current sort column flips the direction, and a new column
					// starts ascending. For example, clicking "Názov" twice sorts ascending and
					// then descending.
					_bZostupne = sStlpec == _sZoradenie ? !_bZostupne : false;
					_sZoradenie = sStlpec;
					m_Aktualizuj();
				}

				// Header clicks are consumed even when the column is unknown to the grid.
				return false;
			}

			if (a_ev.EventType == SAPbouiCOM.BoEventTypes.et_COMBO_SELECT)
			{
				// CBOBD is not listed, so changing the period takes effect only after the
				// Aktualizuj button.
				if (a_ev.ItemUID == "CBROZ" || a_ev.ItemUID == "CBVYP" || a_ev.ItemUID == "CBKONT")
				{
					if (a_ev.ItemUID == "CBKONT")
					{
						// A new check type has different columns, so the previous sort column is
						// dropped.
						_sZoradenie = "";
						_bZostupne = false;
					}

					m_Aktualizuj();
					return false;
				}
			}

			return true;
		}

		private string m_Combo (string a_sUid)
		{
			try
			{
				SAPbouiCOM.ComboBox cbx = (SAPbouiCOM.ComboBox)_form.Items.Item(a_sUid).Specific;
				// Returns "" when nothing is selected, or when the item is missing or is not a
				// combo box.
				return cbx.Selected == null ? "" : cbx.Selected.Value;
			}
			catch
			{
				return "";
			}
		}

		/// <summary>
		/// Mena stlpcov z vysledku kontroly.
		/// </summary>
		private static List<string> m_MenaStlpcov (KontrolaVysledok a_res)
		{
			List<string> v = new List<string>();

			// Names keep the order of p_Stlpce, which m_NaplnRiadky receives along with the rows.
			foreach (KontrolaStlpec s in a_res.p_Stlpce)
			{
				v.Add(s.p_Meno);
			}

			return v;
		}

		/// <summary>
		/// Hodnota textoveho pola, orezana.
		/// </summary>
		private string m_Edit (string a_sUid)
		{
			try
			{
				// A null value becomes "". Failures to find or cast the item also return "".
				return (((SAPbouiCOM.EditText)_form.Items.Item(a_sUid).Specific).Value ?? "").Trim();
			}
			catch
			{
				return "";
			}
		}

		private void m_Viditelny (string a_sUid, bool a_b)
		{
			try
			{
				// A missing item is ignored, so a refresh can still go on.
				_form.Items.Item(a_sUid).Visible = a_b;
			}
			catch
			{
			}
		}

		/// <summary>
		/// Like m_Viditelny, this ignores missing or non-static items instead of interrupting a
		/// refresh.
		/// </summary>
		private void m_Caption (string a_sUid, string a_sText)
		{
			try
			{
				((SAPbouiCOM.StaticText)_form.Items.Item(a_sUid).Specific).Caption = a_sText;
			}
			catch
			{
			}
		}
	}
}
