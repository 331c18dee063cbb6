// Host example (not part of the product): it stands in for the ERP client and the maker's main
// add-on, no more than the host's part. It connects the DI API stand-in (stubs/SAPbobsCOM) to the
// stand-in database, takes the UI API stand-in's application (stubs/SAPbouiCOM), creates the main
// add-on (stubs/CALLAZA.Base) and one segment as the main add-on does it (a segment that is not
// active yet is brought up by the main add-on's upgrade and created again), raises the client's
// events named on the command line and prints what the stand-in client shows (status bar, message
// boxes, opened forms, context menus).
//
//   mono bin/Host.exe [--segment efaktury|banka] <command>...
//     menu <menu uid>                               the user picks a menu entry
//     open <form type> [<DocEntry>]                 the user opens one of the client's forms (e.g. 133), showing that document
//     item <form> <item uid>                        the user presses an item
//     value <form> <item uid> <value>               the user types a value into an item and leaves it
//     combo <form> <item uid> <value>               the user picks a value in a combo box
//     rightclick <form> <item uid|-> [<menu uid>]   right-click on a form, and pick one of the context entries
//     show <form>                                   print the form: mode, items and their values
//     cell <form> <matrix> <row> <column>           the user clicks a matrix cell (selects the row, ticks a check box)
//     cellvalue <form> <matrix> <row> <column> <value>   the user types a value into a matrix cell and leaves it
//     record <form> <table> <field> <value>         the client's form shows a record with this value (e.g. 146 OPYM PayMethCod X)
//   <form>: a form's unique id, or a form type (the last open form of that type; a client's form type
//   that is not open is opened first).
// The connection follows stubs/sql/setup.sh: CALLAZA_PG_HOST, CALLAZA_PG_USER, CALLAZA_PG_PASSWORD,
// CALLAZA_PG_DB (database), CALLAZA_FIRMA_DB (company schema).
using System;
using System.Collections.Generic;
using System.IO;
using CALLAZA.Base.MainAddOn;

namespace CALLAZA.Host
{
    public static class Program
    {
        private const string c_sMenuModuly = "43520";

        public static int Main(string[] a_asArgs)
        {
            List<string> prikazy = new List<string>(a_asArgs);
            string sSegment = "efaktury";
            int iSeg = prikazy.IndexOf("--segment");
            if (iSeg >= 0 && iSeg + 1 < prikazy.Count)
            {
                sSegment = prikazy[iSeg + 1].ToLowerInvariant();
                prikazy.RemoveRange(iSeg, 2);
            }

            string sKoren = AppDomain.CurrentDomain.BaseDirectory;
            SAPbobsCOM.Company company = new SAPbobsCOM.Company();
            company.Server = m_Env("CALLAZA_PG_HOST", "127.0.0.1");
            company.CompanyDB = m_Env("CALLAZA_FIRMA_DB", "SBODEMO_SK");
            company.DbServerType = SAPbobsCOM.BoDataServerTypes.dst_HANADB;
            company.DbUserName = m_Env("CALLAZA_PG_USER", "callaza");
            company.DbPassword = m_Env("CALLAZA_PG_PASSWORD", "callaza");
            company.UserName = "manager";
            company.Password = "manager";
            if (company.Connect() != 0)
            {
                Console.Error.WriteLine("DI API: " + company.GetLastErrorDescription());
                return 2;
            }

            SAPbouiCOM.SboGuiApi api = new SAPbouiCOM.SboGuiApi();
            api.Connect("");
            SAPbouiCOM.ApplicationClass app = (SAPbouiCOM.ApplicationClass)api.GetApplication();
            app.p_Vystup = Console.Out;

            string sLog = Path.Combine(Path.GetTempPath(), "callaza_host_" + sSegment + ".log");
            File.Delete(sLog);
            CALLAZA_MainAddOn main = new CALLAZA_MainAddOn(app, company, "CALLAZA", "DEBUGDF", "SK", Path.Combine(sKoren, "Img"), "SK", sLog);

            CALLAZA.Base.AddOn.CALLAZA_AddOn seg = m_Segment(sSegment, main, sKoren);
            if (!seg.CALLAZA_p_AddOnActive)
            {
                // the segment has no version record (or an old one): the main add-on upgrades it, the host creates it again
                string sChyba;
                Console.WriteLine("[hostiteľ] segment " + seg.CALLAZA_p_AddOnCode + " nie je aktívny - aktualizácia");
                if (!main.CALLAZA_m_UpgradeSegment(seg, out sChyba))
                {
                    Console.Error.WriteLine("[hostiteľ] aktualizácia zlyhala: " + sChyba);
                    return 3;
                }
                seg = m_Segment(sSegment, main, sKoren);
            }
            m_Spustenie(seg, app, sLog);

            int iChyby = 0;
            for (int i = 0; i < prikazy.Count;)
            {
                string sPrikaz = prikazy[i++];
                try
                {
                    switch (sPrikaz)
                    {
                        case "menu":
                            app.m_KlikniMenu(m_Arg(prikazy, ref i));
                            break;
                        case "open":
                            {
                                SAPbouiCOM.Form f = app.m_OtvorFormular(m_Arg(prikazy, ref i));
                                int iDoc;
                                if (i < prikazy.Count && int.TryParse(prikazy[i], out iDoc)) m_Doklad(f, prikazy[i++]);
                            }
                            break;
                        case "item":
                            {
                                string sForm = m_Formular(app, m_Arg(prikazy, ref i));
                                app.m_StlacPolozku(sForm, m_Arg(prikazy, ref i));
                            }
                            break;
                        case "value":
                            {
                                string sForm = m_Formular(app, m_Arg(prikazy, ref i));
                                string sItem = m_Arg(prikazy, ref i);
                                app.m_ZadajHodnotu(sForm, sItem, m_Arg(prikazy, ref i));
                            }
                            break;
                        case "combo":
                            {
                                string sForm = m_Formular(app, m_Arg(prikazy, ref i));
                                string sItem = m_Arg(prikazy, ref i);
                                app.m_VyberVCombe(sForm, sItem, m_Arg(prikazy, ref i));
                            }
                            break;
                        case "rightclick":
                            {
                                string sForm = m_Formular(app, m_Arg(prikazy, ref i));
                                string sItem = m_Arg(prikazy, ref i);
                                string sVolba = i < prikazy.Count && !m_JePrikaz(prikazy[i]) ? prikazy[i++] : null;
                                app.m_PraveTlacidlo(sForm, sItem == "-" ? "" : sItem, sVolba);
                            }
                            break;
                        case "cell":
                        case "cellvalue":
                            {
                                string sForm = m_Formular(app, m_Arg(prikazy, ref i));
                                string sMatrix = m_Arg(prikazy, ref i);
                                int iRiadok = int.Parse(m_Arg(prikazy, ref i));
                                SAPbouiCOM.Column stlpec = ((SAPbouiCOM.Matrix)app.Forms.Item(sForm).Items.Item(sMatrix).Specific).Columns.Item(m_Arg(prikazy, ref i));
                                if (sPrikaz == "cell") stlpec.Cells.Item(iRiadok).Click();
                                else
                                {
                                    ((SAPbouiCOM.EditText)stlpec.Cells.Item(iRiadok).Specific).Value = m_Arg(prikazy, ref i);
                                    app.m_VyvolajUdalost(sForm, sMatrix, SAPbouiCOM.BoEventTypes.et_VALIDATE, iRiadok, stlpec.UniqueID);
                                }
                            }
                            break;
                        case "record":
                            {
                                SAPbouiCOM.DBDataSource db = app.Forms.Item(m_Formular(app, m_Arg(prikazy, ref i))).DataSources.DBDataSources.Add(m_Arg(prikazy, ref i));
                                string sPole = m_Arg(prikazy, ref i);
                                db.SetValue(sPole, db.Offset, m_Arg(prikazy, ref i));
                            }
                            break;
                        case "show":
                            Console.Write(app.Forms.Item(m_Formular(app, m_Arg(prikazy, ref i))).m_Opis());
                            break;
                        default:
                            throw new ArgumentException("neznámy príkaz " + sPrikaz);
                    }
                }
                catch (Exception ex)
                {
                    // what the client answers when it cannot do what was asked (e.g. a menu entry that is not there)
                    Console.WriteLine("[klient] " + sPrikaz + ": " + ex.Message);
                    iChyby++;
                }
            }
            company.Disconnect();
            return iChyby == 0 ? 0 : 1;
        }

        /// <summary>The segment as the main add-on creates it, with its folders under the host's folder.</summary>
        private static CALLAZA.Base.AddOn.CALLAZA_AddOn m_Segment(string a_sSegment, CALLAZA_MainAddOn a_main, string a_sKoren)
        {
            switch (a_sSegment)
            {
                case "efaktury":
                    return new CALLAZA.EFAKTURY.CALLAZA_AddOn("CALLAZA", a_main, "EFAKTURY", "CALLAZA_", "", Path.Combine(a_sKoren, "EFAKTURY"),
                        "Forms", "Menu", "CodeList", "Help", "Msg", "Reports", "Rpt", "Schema", "Sql", "Img", "Templates",
                        "CALLAZA_", "EF", 1);
                case "banka":
                    return new CALLAZA.BANKA.CALLAZA_AddOn("CALLAZA", a_main, "BANKA", "CALLAZA_", "", Path.Combine(a_sKoren, "BANKA"),
                        "Forms", "Menu", "CodeList", "Help", "Msg", "Reports", "Rpt", "Schema", "Sql", "Img", "Templates",
                        "CALLAZA_", "BA", 1);
            }
            throw new ArgumentException("segment " + a_sSegment + " hostiteľ nepozná");
        }

        /// <summary>What the start-up did, in its order: the segment's log, its versions, demo mode, settings, menus, events, hook.</summary>
        private static void m_Spustenie(CALLAZA.Base.AddOn.CALLAZA_AddOn a_seg, SAPbouiCOM.ApplicationClass a_app, string a_sLog)
        {
            a_seg.CALLAZA_p_LogDEBUGDF?.Flush();
            Console.WriteLine("[hostiteľ] segment " + a_seg.CALLAZA_p_AddOnCode + " verzia " + a_seg.CALLAZA_p_AddOnVersion
                + ", aktívny " + a_seg.CALLAZA_p_AddOnActive + ", štruktúry firmy " + (a_seg.CALLAZA_p_CompanyTestOK ? "v poriadku" : "chýbajú"));
            if (File.Exists(a_sLog))
            {
                using (FileStream fs = new FileStream(a_sLog, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sr = new StreamReader(fs))
                {
                    string s;
                    while ((s = sr.ReadLine()) != null) Console.WriteLine("[log] " + s);
                }
            }
            CALLAZA.EFAKTURY.CALLAZA_AddOn ef = a_seg as CALLAZA.EFAKTURY.CALLAZA_AddOn;
            if (ef != null)
            {
                Console.WriteLine("[hostiteľ] demo režim " + CALLAZA.EFAKTURY.CALLAZA_DEMO.CALLAZA_p_UseDemo + ", ePoštár pre odoslanie '" + ef.CALLAZA_p_PostarPreOdoslanie
                    + "', režim spracovania '" + ef.CALLAZA_p_RezimSpracovania + "'");
            }
            Console.WriteLine("[hostiteľ] udalosti: menu " + a_seg.CALLAZA_p_RegisteredMenuEvent + ", položky " + a_seg.CALLAZA_p_RegisteredItemEvent
                + ", pravé tlačidlo " + a_seg.CALLAZA_p_RegisteredRightClickEvent + "; háčik na formulároch klienta: "
                + (a_seg.CALLAZA_p_Form != null ? a_seg.CALLAZA_p_Form.CALLAZA_p_FormName : "žiadny"));
            Console.WriteLine("[menu klienta]");
            m_Menu(a_app.Menus.Item(c_sMenuModuly).SubMenus, "  ");
        }

        private static void m_Menu(SAPbouiCOM.Menus a_menus, string a_sOdsad)
        {
            foreach (SAPbouiCOM.MenuItem m in a_menus)
            {
                Console.WriteLine(a_sOdsad + m.UID + "  \"" + m.String + "\"");
                if (m.Type == SAPbouiCOM.BoMenuType.mt_POPUP) m_Menu(m.SubMenus, a_sOdsad + "  ");
            }
        }

        /// <summary>A form by its unique id, else the last open form of that type; a client's form type not open is opened.</summary>
        private static string m_Formular(SAPbouiCOM.ApplicationClass a_app, string a_sForm)
        {
            string sNajdeny = null;
            foreach (SAPbouiCOM.Form f in a_app.Forms)
            {
                if (f.UniqueID == a_sForm) return a_sForm;
                if (f.TypeEx == a_sForm) sNajdeny = f.UniqueID;
            }
            return sNajdeny ?? a_app.m_OtvorFormular(a_sForm).UniqueID;
        }

        /// <summary>The client's document form shows the document: its header data source (table of the form type) holds its key.</summary>
        private static void m_Doklad(SAPbouiCOM.Form a_form, string a_sDocEntry)
        {
            string sTab = "ODOC", sObj = "";
            switch (a_form.TypeEx)
            {
                case "133": sTab = "OINV"; sObj = "13"; break;
                case "179": sTab = "ORIN"; sObj = "14"; break;
                case "65300": sTab = "ODPI"; sObj = "203"; break;
            }
            SAPbouiCOM.DBDataSource ds = a_form.DataSources.DBDataSources.Add(sTab);
            ds.SetValue("DocEntry", 0, a_sDocEntry);
            ds.SetValue("ObjType", 0, sObj);
            Console.WriteLine("[hostiteľ] formulár " + a_form.UniqueID + " ukazuje doklad " + sTab + " " + a_sDocEntry);
        }

        private static bool m_JePrikaz(string a_s)
        {
            return a_s == "menu" || a_s == "open" || a_s == "item" || a_s == "value" || a_s == "combo" || a_s == "rightclick" || a_s == "show"
                || a_s == "cell" || a_s == "cellvalue" || a_s == "record";
        }

        private static string m_Arg(List<string> a_prikazy, ref int a_i)
        {
            if (a_i >= a_prikazy.Count) throw new ArgumentException("chýba argument");
            return a_prikazy[a_i++];
        }

        private static string m_Env(string a_sMeno, string a_sInak)
        {
            string s = Environment.GetEnvironmentVariable(a_sMeno);
            return string.IsNullOrEmpty(s) ? a_sInak : s;
        }
    }
}
