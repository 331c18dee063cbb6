// Replacement of the maker's add-on framework (CALLAZA.Base.AddOn): the base of a segment add-on.
// It keeps the segment's folders, versions, test results and resources, creates its company
// structures (CALLAZA_m_TestCompany), its menu (CALLAZA_m_RefreshMenu through the segment's
// CALLAZA_m_LoaderCallazaMenu), its forms by name (CALLAZA_m_CreateForm through the segment's
// CALLAZA_m_LoaderCallazaForms, from the form definition <forms folder><name>.srf), subscribes to
// the client's events and hands them to the menu and to the form objects. A form object whose
// name ends in SAPFORM has no form of its own: it gets the events of every form that no form
// object of the segment owns (the client's own forms). The licence verification always refuses.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;

namespace CALLAZA.Base.AddOn
{
    public class CALLAZA_AddOn
    {
        private readonly Dictionary<string, CALLAZA.Base.Form.CALLAZA_Form> _formulare = new Dictionary<string, CALLAZA.Base.Form.CALLAZA_Form>();
        private CALLAZA.Base.Form.CALLAZA_Form _hak;
        private bool _bSpravujeFormulare;
        private int _iPocitadlo;
        private bool _bApp, _bMenu, _bItem, _bRightClick;
        private readonly string _sMenoMenu;

        public CALLAZA_AddOn(string callaza_a_sMainCode, CALLAZA.Base.MainAddOn.CALLAZA_MainAddOn callaza_a_clsMainAddOn,
            string callaza_a_sAddOnName, string callaza_a_sAddOnPrefix, string callaza_a_sConnectMode,
            string callaza_a_sApplicationStartUpPath, string callaza_a_sFormsDirectory, string callaza_a_sMenuDirectory,
            string callaza_a_sCodeListDirectory, string callaza_a_sHelpDirectory, string callaza_a_sMessagesDirectory,
            string callaza_a_sReportsDirectory, string callaza_a_sRptDirectory, string callaza_a_sSchemaDirectory,
            string callaza_a_sSqlSourceDirectory, string callaza_a_sImagesDirectory, string callaza_a_sTemplatesDirectory,
            string callaza_a_sPrefixNamespace2, string callaza_a_sAddOnCode, int callaza_a_iTablePrefix)
        {
            CALLAZA_p_MainAddOn = callaza_a_clsMainAddOn;
            CALLAZA_p_AddOnName = callaza_a_sAddOnName ?? "";
            CALLAZA_p_AddOnStartUpPath = CALLAZA.Base.MainAddOn.CALLAZA_MainAddOn.m_Adresar(callaza_a_sApplicationStartUpPath);
            CALLAZA_p_FormsDirectoryPath = m_Pod(callaza_a_sFormsDirectory);
            CALLAZA_p_MenuDirectoryPath = m_Pod(callaza_a_sMenuDirectory);
            CALLAZA_p_MessagesDirectoryPath = m_Pod(callaza_a_sMessagesDirectory);
            CALLAZA_p_SchemaDirectoryPath = m_Pod(callaza_a_sSchemaDirectory);
            CALLAZA_p_SqlSourceDirectoryPath = m_Pod(callaza_a_sSqlSourceDirectory);
            CALLAZA_p_TemplatesDirectoryPath = m_Pod(callaza_a_sTemplatesDirectory);
            CALLAZA_p_PrefixNamespace = callaza_a_sPrefixNamespace2 ?? "";
            CALLAZA_p_AddOnCode = callaza_a_sAddOnCode ?? "";
            CALLAZA_p_TablePrefix = callaza_a_iTablePrefix;
            CALLAZA_p_ProjectNamespace = "";
            CALLAZA_p_ApplicationMode = callaza_a_clsMainAddOn.CALLAZA_p_ApplicationMode;
            _sMenoMenu = CALLAZA_p_PrefixNamespace + CALLAZA_p_AddOnCode + "_Menu";

            CALLAZA_p_AddOnOwner = CALLAZA_p_AddOnOldPath = CALLAZA_p_AddOnOldName = CALLAZA_p_AddOnVersion = "";
            CALLAZA_p_CompanyFileVersion = CALLAZA_p_CompanySPFileVersion = CALLAZA_p_CompanyOBFileVersion = "";
            CALLAZA_p_CompanyUPFileVersion = CALLAZA_p_CompanyTDBFileVersion = "";
            CALLAZA_p_CompanyCLVersionEx = CALLAZA_p_CompanyCLVersionReq = CALLAZA_p_CLCEx = "";
            CALLAZA_p_CLCReq = callaza_a_clsMainAddOn.CALLAZA_p_CLCReq;

            CALLAZA.Base.CALLAZA_Lang.m_Registruj(CALLAZA_p_AddOnCode, CALLAZA_p_MessagesDirectoryPath);
        }

        private string m_Pod(string a_sAdresar)
        {
            if (string.IsNullOrEmpty(a_sAdresar)) return CALLAZA_p_AddOnStartUpPath;
            return CALLAZA.Base.MainAddOn.CALLAZA_MainAddOn.m_Adresar(Path.IsPathRooted(a_sAdresar) ? a_sAdresar : Path.Combine(CALLAZA_p_AddOnStartUpPath, a_sAdresar));
        }

        #region properties

        public CALLAZA.Base.MainAddOn.CALLAZA_MainAddOn CALLAZA_p_MainAddOn { get; private set; }
        public SAPbouiCOM.Application CALLAZA_p_SboApplication { get { return CALLAZA_p_MainAddOn.CALLAZA_p_SboApplication; } }
        public SAPbobsCOM.Company CALLAZA_p_SboCompany { get { return CALLAZA_p_MainAddOn.CALLAZA_p_SboCompany; } }

        /// <summary>The business object of the segment (its constructor registers it here).</summary>
        public CALLAZA.Base.Bussiness.CALLAZA_Bussiness CALLAZA_p_Bussiness { get; private set; }

        public CALLAZA.Base.Menu.CALLAZA_Menu CALLAZA_p_Menu { get; set; }
        public CALLAZA.Base.Form.CALLAZA_Form CALLAZA_p_Form { get; set; }

        public string CALLAZA_p_AddOnName { get; private set; }
        public string CALLAZA_p_AddOnCode { get; private set; }
        public string CALLAZA_p_PrefixNamespace { get; private set; }
        public int CALLAZA_p_TablePrefix { get; private set; }
        public string CALLAZA_p_ProjectNamespace { get; set; }
        public string CALLAZA_p_ApplicationMode { get; set; }
        public TextWriter CALLAZA_p_LogDEBUGDF { get; set; }
        public bool CALLAZA_p_Sec { get; set; }

        public string CALLAZA_p_AddOnStartUpPath { get; private set; }
        public string CALLAZA_p_FormsDirectoryPath { get; private set; }
        public string CALLAZA_p_MenuDirectoryPath { get; private set; }
        public string CALLAZA_p_MessagesDirectoryPath { get; private set; }
        public string CALLAZA_p_SchemaDirectoryPath { get; private set; }
        public string CALLAZA_p_SqlSourceDirectoryPath { get; private set; }
        public string CALLAZA_p_TemplatesDirectoryPath { get; private set; }

        /// <summary>SQL-source files of the company's database platform: name_H.xml on HANA, name_S.xml on MS SQL.</summary>
        public string CALLAZA_p_SqlSourceExtension
        {
            get { return CALLAZA_p_SboCompany.DbServerType == SAPbobsCOM.BoDataServerTypes.dst_HANADB ? "_H.xml" : "_S.xml"; }
        }

        /// <summary>The segment's version table in the company: prefix + "SEGM" + the table prefix in two digits.</summary>
        public string CALLAZA_p_TableSEGMXX
        {
            get { return CALLAZA_p_PrefixNamespace + "SEGM" + CALLAZA_p_TablePrefix.ToString("00"); }
        }

        public string CALLAZA_p_MessagesLng { get { return CALLAZA.Base.CALLAZA_Lang.CALLAZA_p_MessagesLng; } }

        public DataSet CALLAZA_p_AddOnDataset { get; set; }
        public DataSet CALLAZA_p_CompanyDataset { get; set; }
        public DataSet CALLAZA_p_SPDataset { get; set; }
        public DataSet CALLAZA_p_OBDataset { get; set; }
        public DataSet CALLAZA_p_UPDataset { get; set; }

        public string CALLAZA_p_AddOnOwner { get; set; }
        public string CALLAZA_p_AddOnOldPath { get; set; }
        public string CALLAZA_p_AddOnOldName { get; set; }
        public string CALLAZA_p_AddOnVersion { get; set; }
        public string CALLAZA_p_CompanyFileVersion { get; set; }
        public string CALLAZA_p_CompanySPFileVersion { get; set; }
        public string CALLAZA_p_CompanyOBFileVersion { get; set; }
        public string CALLAZA_p_CompanyUPFileVersion { get; set; }
        public string CALLAZA_p_CompanyTDBFileVersion { get; set; }
        public string CALLAZA_p_CompanyCLVersionEx { get; set; }
        public string CALLAZA_p_CompanyCLVersionReq { get; set; }
        public string CALLAZA_p_CLCEx { get; set; }
        public string CALLAZA_p_CLCReq { get; set; }

        public bool CALLAZA_p_AddonVersionChanged { get; set; }
        public bool CALLAZA_p_CompanyTestOK { get; set; }
        public bool CALLAZA_p_CompanySPTestOK { get; set; }
        public bool CALLAZA_p_CompanyOBTestOK { get; set; }
        public bool CALLAZA_p_CompanyCLTestOK { get; set; }
        public bool CALLAZA_p_CLCTestOK { get; set; }
        public bool CALLAZA_p_CompanyUPTestOK { get; set; }
        public bool CALLAZA_p_CompanyTDBTestOK { get; set; }
        public bool CALLAZA_p_AddOnWasAllOK { get; set; }
        public bool CALLAZA_p_AddOnWasActive { get; set; }
        public bool CALLAZA_p_AddOnAllOK { get; set; }
        public bool CALLAZA_p_AddOnActive { get; set; }
        public bool CALLAZA_p_VerifyLicence { get; set; }

        public bool CALLAZA_p_RegisteredAppEvent { get; set; }
        public bool CALLAZA_p_RegisteredMenuEvent { get; set; }
        public bool CALLAZA_p_RegisteredItemEvent { get; set; }
        public bool CALLAZA_p_RegisteredFormDataEvent { get; set; }
        public bool CALLAZA_p_RegisteredRightClickEvent { get; set; }
        public bool CALLAZA_p_RegisteredToolBarEventForSAPFORM { get; set; }

        /// <summary>Modules "code" → "free;demo;description", of the current language.</summary>
        public Hashtable CALLAZA_p_Moduls { get; set; }
        /// <summary>Submodules "code;subcode" → "free;demo;description".</summary>
        public Hashtable CALLAZA_p_SubModuls { get; set; }
        public Hashtable CALLAZA_p_Rpts { get; set; }

        /// <summary>The form that asked the client to open one of its forms (shared by the segment's forms).</summary>
        internal CALLAZA.Base.Form.CALLAZA_Form p_VolajuciFormular { get; set; }

        /// <summary>The open forms of the segment by their unique id.</summary>
        public ICollection<CALLAZA.Base.Form.CALLAZA_Form> CALLAZA_p_Forms { get { return _formulare.Values; } }

        internal void m_NastavBussiness(CALLAZA.Base.Bussiness.CALLAZA_Bussiness a_bus)
        {
            CALLAZA_p_Bussiness = a_bus;
        }

        #endregion

        #region segment overrides

        protected virtual CALLAZA.Base.Menu.CALLAZA_Menu CALLAZA_m_LoaderCallazaMenu(string callaza_a_sMenuName)
        {
            CALLAZA_p_Menu = new CALLAZA.Base.Menu.CALLAZA_Menu(this, callaza_a_sMenuName);
            return CALLAZA_p_Menu;
        }

        protected virtual CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_LoaderCallazaForms(string callaza_a_sFormName, object callaza_a_ParentObject)
        {
            return CALLAZA_p_Form;
        }

        /// <summary>Lets the segment change a form definition before the client loads it.</summary>
        protected virtual string CALLAZA_m_AssignSboFormEvent(string callaza_a_sFormSRF)
        {
            return callaza_a_sFormSRF;
        }

        public virtual void CALLAZA_m_LanguageChangedSegment()
        {
            CALLAZA_m_LanguageChanged();
        }

        public virtual void CALLAZA_m_UseDemoSetting() { }
        public virtual void CALLAZA_m_UseDemoSettingT() { }
        public virtual void CALLAZA_m_UseDemoSettingF() { }

        #endregion

        #region start-up

        /// <summary>The segment keeps (true) or lets go (false, closing them) the forms it opens.</summary>
        public void CALLAZA_m_HandleUserForms(bool callaza_a_bHandle)
        {
            _bSpravujeFormulare = callaza_a_bHandle;
            if (!callaza_a_bHandle)
            {
                foreach (CALLAZA.Base.Form.CALLAZA_Form f in new List<CALLAZA.Base.Form.CALLAZA_Form>(_formulare.Values))
                {
                    try { f.CALLAZA_p_SboForm.Close(); } catch { }
                }
                _formulare.Clear();
            }
        }

        /// <summary>
        /// Makes sure the company has the user tables and fields of the structure dataset (table
        /// "Table", one row a table or a field, see CALLAZA_Struktura); creates the missing ones
        /// through the DI API. True when all are in place.
        /// </summary>
        public bool CALLAZA_m_TestCompany(DataSet callaza_a_dsData)
        {
            string sErr;
            bool bOk = CALLAZA.Base.Bussiness.CALLAZA_Struktura.m_Zaisti(CALLAZA_p_SboCompany, callaza_a_dsData, out sErr);
            if (!bOk)
            {
                CALLAZA_p_SboApplication.StatusBar.SetText(CALLAZA_p_AddOnCode + ": " + sErr, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
            if (CALLAZA_p_LogDEBUGDF != null)
            {
                CALLAZA_p_LogDEBUGDF.WriteLine(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "\t" + CALLAZA_p_AddOnCode + "\t" + "TestCompany".PadRight(16) + "\t" + (bOk ? "OK" : sErr));
                CALLAZA_p_LogDEBUGDF.Flush();
            }
            return bOk;
        }

        /// <summary>
        /// The licence of the segment. No licence can be had for this replacement: it always
        /// refuses, and the segment runs as its own code decides for an unlicensed company.
        /// </summary>
        public bool CALLAZA_m_VerifyLicences()
        {
            return false;
        }

        /// <summary>Builds the segment's menu anew from its menu file (the segment's menu object reads it).</summary>
        public void CALLAZA_m_RefreshMenu()
        {
            if (CALLAZA_p_Menu == null)
            {
                CALLAZA_p_Menu = CALLAZA_m_LoaderCallazaMenu(_sMenoMenu);
                CALLAZA_p_Menu.CALLAZA_m_SetMenuInfoGroups();
            }
            CALLAZA_p_Menu.CALLAZA_m_UnLoadCallazaMenu();
            CALLAZA_p_Menu.CALLAZA_m_LoadCallazaMenu();
        }

        /// <summary>The language changed: the segment's messages are read again in the new language.</summary>
        public void CALLAZA_m_LanguageChanged()
        {
            CALLAZA.Base.CALLAZA_Lang.m_Zabudni(CALLAZA_p_AddOnCode);
        }

        #endregion

        #region forms

        public CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_CreateForm(string callaza_a_sFormName, object callaza_a_ParentObject)
        {
            return CALLAZA_m_CreateForm(callaza_a_sFormName, callaza_a_ParentObject, false);
        }

        /// <summary>
        /// Creates the form object by name (the segment's loader) and, unless it is the hook on the
        /// client's forms, its form from the definition file; loads it (CALLAZA_m_FormLoadEvent) and
        /// shows it. Without callaza_a_bNewInstance an open form of that name is brought forward instead.
        /// </summary>
        public CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_CreateForm(string callaza_a_sFormName, object callaza_a_ParentObject, bool callaza_a_bNewInstance)
        {
            if (!callaza_a_bNewInstance)
            {
                foreach (CALLAZA.Base.Form.CALLAZA_Form fOtvoreny in _formulare.Values)
                {
                    if (string.Equals(fOtvoreny.CALLAZA_p_FormName, callaza_a_sFormName, StringComparison.OrdinalIgnoreCase))
                    {
                        fOtvoreny.CALLAZA_p_SboForm.Select();
                        return fOtvoreny;
                    }
                }
            }

            CALLAZA.Base.Form.CALLAZA_Form f;
            SAPbouiCOM.Form sbo = null;
            try
            {
                f = CALLAZA_m_LoaderCallazaForms(callaza_a_sFormName, callaza_a_ParentObject);
                if (f == null || !string.Equals(f.CALLAZA_p_FormName, callaza_a_sFormName, StringComparison.OrdinalIgnoreCase))
                {
                    throw new InvalidOperationException(CALLAZA_p_AddOnCode + ": the segment has no form " + callaza_a_sFormName);
                }
                if (f.p_JeHak)
                {
                    _hak = f;
                    return f;
                }

                string sSubor = CALLAZA_p_FormsDirectoryPath + callaza_a_sFormName + ".srf";
                string sXml = CALLAZA_m_AssignSboFormEvent(File.ReadAllText(sSubor));
                SAPbouiCOM.FormCreationParams p = (SAPbouiCOM.FormCreationParams)CALLAZA_p_SboApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_FormCreationParams);
                p.XmlData = sXml;
                p.FormType = callaza_a_sFormName;
                p.UniqueID = callaza_a_sFormName + "_" + Interlocked.Increment(ref _iPocitadlo).ToString();
                sbo = CALLAZA_p_SboApplication.Forms.AddEx(p);
                f.m_Pripoj(sbo);
                if (_bSpravujeFormulare) _formulare[sbo.UniqueID] = f;
                f.m_NacitajFormular();
            }
            catch (Exception ex)
            {
                if (sbo != null)
                {
                    _formulare.Remove(sbo.UniqueID);
                    try { sbo.Close(); } catch { }
                }
                CALLAZA_p_SboApplication.StatusBar.SetText(CALLAZA_p_AddOnCode + ": " + callaza_a_sFormName + ": " + ex.Message, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
                throw;
            }
            sbo.Visible = true;
            return f;
        }

        /// <summary>A folder picked by the user (the client's folder dialog, or the host's answer in the stand-in client).</summary>
        public string CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder callaza_a_RootFolder, string callaza_a_sDescription)
        {
            SAPbouiCOM.ApplicationClass app = CALLAZA_p_SboApplication as SAPbouiCOM.ApplicationClass;
            if (app != null && app.p_OdpovedPriecinka != null)
            {
                return app.p_OdpovedPriecinka(callaza_a_sDescription) ?? "";
            }
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.RootFolder = callaza_a_RootFolder;
                dlg.Description = callaza_a_sDescription ?? "";
                return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : "";
            }
        }

        /// <summary>The same, over the given form of the client.</summary>
        public string CALLAZA_m_FolderBrowserDialog(Environment.SpecialFolder callaza_a_RootFolder, string callaza_a_sDescription, SAPbouiCOM.Form callaza_a_sboForm)
        {
            if (callaza_a_sboForm != null) callaza_a_sboForm.Select();
            return CALLAZA_m_FolderBrowserDialog(callaza_a_RootFolder, callaza_a_sDescription);
        }

        #endregion

        #region events

        /// <summary>Subscribes the segment to the client's events it handles (each kind once).</summary>
        public void CALLAZA_m_RegistryEvents(bool callaza_a_bAppEvent, bool callaza_a_bMenuEvent, bool callaza_a_bItemEvent, bool callaza_a_bFormDataEvent, bool callaza_a_bRightClickEvent)
        {
            SAPbouiCOM.Application app = CALLAZA_p_SboApplication;
            if (callaza_a_bAppEvent && !_bApp) { app.AppEvent += m_AppEvent; _bApp = true; }
            if (callaza_a_bMenuEvent && !_bMenu) { app.MenuEvent += m_MenuEvent; _bMenu = true; }
            if (callaza_a_bItemEvent && !_bItem) { app.ItemEvent += m_ItemEvent; _bItem = true; }
            if (callaza_a_bRightClickEvent && !_bRightClick) { app.RightClickEvent += m_RightClickEvent; _bRightClick = true; }
            // No form object of the segments handles form-data events, so none is subscribed.
        }

        private void m_AppEvent(SAPbouiCOM.BoAppEventTypes EventType)
        {
            try
            {
                if (EventType == SAPbouiCOM.BoAppEventTypes.aet_LanguageChanged) CALLAZA_m_LanguageChangedSegment();
            }
            catch (Exception ex)
            {
                m_Chyba(ex);
            }
        }

        private void m_MenuEvent(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            if (CALLAZA_p_Menu == null) return;
            try
            {
                CALLAZA_p_Menu.m_Udalost(ref pVal, out BubbleEvent);
            }
            catch (Exception ex)
            {
                BubbleEvent = true;
                m_Chyba(ex);
            }
        }

        private void m_ItemEvent(string FormUID, ref SAPbouiCOM.ItemEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            CALLAZA.Base.Form.CALLAZA_Form f;
            if (!_formulare.TryGetValue(FormUID, out f)) f = _hak;
            if (f == null) return;
            try
            {
                f.m_Udalost(ref pVal, out BubbleEvent);
            }
            catch (Exception ex)
            {
                BubbleEvent = true;
                m_Chyba(ex);
            }
            finally
            {
                if (pVal.EventType == SAPbouiCOM.BoEventTypes.et_FORM_UNLOAD && !pVal.BeforeAction) _formulare.Remove(FormUID);
            }
        }

        private void m_RightClickEvent(ref SAPbouiCOM.ContextMenuInfo eventInfo, out bool BubbleEvent)
        {
            BubbleEvent = true;
            CALLAZA.Base.Form.CALLAZA_Form f;
            if (!_formulare.TryGetValue(eventInfo.FormUID, out f)) f = _hak;
            if (f == null) return;
            try
            {
                f.m_PraveTlacidlo(ref eventInfo, out BubbleEvent);
            }
            catch (Exception ex)
            {
                BubbleEvent = true;
                m_Chyba(ex);
            }
        }

        /// <summary>An error in a handler goes to the status bar, as the client shows add-on errors.</summary>
        private void m_Chyba(Exception a_ex)
        {
            try
            {
                CALLAZA_p_SboApplication.StatusBar.SetText(CALLAZA_p_AddOnCode + ": " + a_ex.Message, SAPbouiCOM.BoMessageTime.bmt_Long, SAPbouiCOM.BoStatusBarMessageType.smt_Error);
            }
            catch { }
        }

        #endregion
    }
}
