/*
 * Sets up one add-on segment for the SAP Business One UI API. It loads its XML resources into
 * DataSets, compares the versions they expect with the versions recorded in the company database,
 * and decides whether the segment is fully upgraded and active. The constructor runs a fixed
 * chain, and each step uses state left by the one before: add-on info, security mode, business
 * object and messages, database version checks, demo mode, module and report tables, and stored
 * settings. Only when both the main add-on and this segment pass does it refresh the menu, create
 * the main form and register events. Each resource comes from an external file under the startup
 * path when that is allowed and the file is usable, and otherwise from the assembly's embedded
 * resources. The overridden loaders map menu and form names to concrete classes.
 */
using System;
using System.IO;
using System.Reflection;
using System.Data;
using System.Collections;
using System.Globalization;

using CALLAZA.Base;
using SAPbouiCOM;

namespace CALLAZA.EFAKTURY
{
    /// <summary>
    /// Builds on the base add-on class. The CALLAZA_p_ version strings, test flags and datasets
    /// assigned here are not declared in this class, so they come from the base.
    /// </summary>
    public class CALLAZA_AddOn : CALLAZA.Base.AddOn.CALLAZA_AddOn
    {
        #region Create Class
        #region private variables
        /// <summary>
        /// Prefixed to embedded resource names, so it must match the assembly's manifest resource
        /// prefix and keep the trailing dot. For example, "Resources.CALLAZA_Addon.xml" becomes
        /// "CALLAZA.EFAKTURY.Resources.CALLAZA_Addon.xml".
        /// </summary>
        private string callaza_i_sProjectNamespace = "CALLAZA.EFAKTURY.";
        #region Resource
        private string callaza_i_sErrMsg = string.Empty;
        /// <summary>
        /// The resource names are relative. CALLAZA_m_GetResourceDataset adds the namespace prefix
        /// for the embedded lookup, and CALLAZA_m_ExternalResource turns the dots before the
        /// extension into folders. Company, Addon and Permission are requested unencrypted, while
        /// SP, OB, Modul and Rpt are requested as encrypted.
        /// </summary>
        private string callaza_i_sResourceCompany = "Resources.CALLAZA_Company.xml"; //General
        private string callaza_i_sResourceSP = "Resources.CALLAZA_SP.xml";        //General
        private string callaza_i_sResourceOB = "Resources.CALLAZA_OB.xml"; //General
        private string callaza_i_sResourceAddOn = "Resources.CALLAZA_Addon.xml"; //General
        private string callaza_i_sResourceModul = "Resources.CALLAZA_Modul.xml";  //General
        private string callaza_i_sResourceRpt = "Resources.CALLAZA_Rpt.xml";      //General
        private string callaza_i_sResourcePermission = "Resources.CALLAZA_Permission.xml"; //General
        private string callaza_i_sCurrentFormName = string.Empty;
        /// <summary>
        /// CALLAZA_m_GetDBInfo first sets this to CALLAZA_p_TableSEGMXX. It becomes the prefix
        /// namespace plus "VER" only when no version row is found there.
        /// </summary>
        private string callaza_i_sAddOnVersionTable = string.Empty;
        #endregion
        /// <summary>
        /// Set in CALLAZA_m_GetDBInfo. When an external company file exists, the company structures
        /// are always retested, even if the add-on version is unchanged.
        /// </summary>
        private bool callaza_i_bCompanyExtern = true;
        /// <summary>
        /// Stays empty until CALLAZA_m_GeneralCompanyInfo copies it from the main add-on.
        /// </summary>
        private string callaza_i_sLocalCurrency = "";
        private string callaza_i_sHomeCountry = "";
        /// <summary>
        /// Filled from the stored add-on settings in CALLAZA_m_AddOnSpecific, and only when the
        /// company test passed. Otherwise it stays empty, and so does the field below.
        /// </summary>
        private string callaza_i_sRezimSpracovania = "";
        private string callaza_i_sPostarPreOdoslanie = "";
        /// <summary>
        /// Nothing in this class assigns it. It is only set and read through CALLAZA_p_SAPFormUID.
        /// </summary>
        private string callaza_i_sSAPFormUID = "";
        /// <summary>
        /// Stays "N" unless CALLAZA_m_AddOnSpecific reads the stored setting, which happens only
        /// when the company test passed.
        /// </summary>
        private string callaza_i_sKontrolaOpravneni = "N";
        private bool callaza_i_bDirectRate;
        private bool callaza_i_bFunctionality88;
        /// <summary>
        /// True when CALLAZA_m_CheckVersionTable88 found this add-on's row. Only that path supplies
        /// the stored "up" and "tdb" values.
        /// </summary>
        private bool callaza_i_bExist88MainAddOn;
        /// <summary>
        /// Checked only when the first lookup fails. Its row gives no "up" or "tdb" value.
        /// </summary>
        private bool callaza_i_bExist2007;
        private bool callaza_i_bCompanyForceGen;
        private CALLAZA_Bussiness callaza_i_clsBussiness;
        #endregion

        /// <summary>
        /// Every argument goes to the base constructor unchanged. The body only fixes the order of
        /// the segment's own set-up steps.
        /// </summary>
        public CALLAZA_AddOn(
                          string callaza_a_sMainCode
                        , CALLAZA.Base.MainAddOn.CALLAZA_MainAddOn callaza_a_clsMainAddOn
                        , string callaza_a_sAddOnName
                        , string callaza_a_sAddOnPrefix
                        , string callaza_a_sConnectMode
                        , string callaza_a_sApplicationStartUpPath
                        , string callaza_a_sFormsDirectory
                        , string callaza_a_sMenuDirectory
                        , string callaza_a_sCodeListDirectory
                        , string callaza_a_sHelpDirectory
                        , string callaza_a_sMessagesDirectory
                        , string callaza_a_sReportsDirectory
                        , string callaza_a_sRptDirectory
                        , string callaza_a_sSchemaDirectory
                        , string callaza_a_sSqlSourceDirectory
                        , string callaza_a_sImagesDirectory
                        , string callaza_a_sTemplatesDirectory
                        , string callaza_a_sPrefixNamespace2
                        , string callaza_a_sAddOnCode
                        , int callaza_a_iTablePrefix
                        )
            : base(
                          callaza_a_sMainCode
                        , callaza_a_clsMainAddOn
                        , callaza_a_sAddOnName
                        , callaza_a_sAddOnPrefix
                        , callaza_a_sConnectMode
                        , callaza_a_sApplicationStartUpPath
                        , callaza_a_sFormsDirectory
                        , callaza_a_sMenuDirectory
                        , callaza_a_sCodeListDirectory
                        , callaza_a_sHelpDirectory
                        , callaza_a_sMessagesDirectory
                        , callaza_a_sReportsDirectory
                        , callaza_a_sRptDirectory
                        , callaza_a_sSchemaDirectory
                        , callaza_a_sSqlSourceDirectory
                        , callaza_a_sImagesDirectory
                        , callaza_a_sTemplatesDirectory
                        , callaza_a_sPrefixNamespace2
                        , callaza_a_sAddOnCode
                        , callaza_a_iTablePrefix
                        )
        {
            #region Daj hodnoty prednastavene ...
            CALLAZA_p_ProjectNamespace = callaza_i_sProjectNamespace;
            #endregion

            #region zisti Addon Info a security (ak nie je DEBUG), ak nie je ok nerob nic
            // Runs before CALLAZA_p_Bussiness exists. That works only because the add-on resource
            // is loaded unencrypted and without an external override, so no decryption object is
            // touched.
            CALLAZA_m_GetAddOnInfo();
            // Must precede every encrypted load, because CALLAZA_p_Sec decides whether resources
            // are decrypted.
            CALLAZA_m_SetSecurity(false);
            CALLAZA_m_HandleUserForms(true);
            #endregion

            #region vytvor base classu a messages
            // Must exist before CALLAZA_m_GetDBInfo, which uses it for the version-table checks
            // and for decryption.
            callaza_i_clsBussiness = new CALLAZA_Bussiness(this);
            // Runs again in CALLAZA_m_LanguageChangedSegment, so the messages follow a language
            // switch.
            CALLAZA_p_Bussiness.CALLAZA_m_ReadStandardMessages();
            #endregion

            // Resets and recomputes every version flag. This sets CALLAZA_p_AddOnAllOK and
            // CALLAZA_p_AddOnActive, which decide below whether menu, form and events are set up
            // at all.
            CALLAZA_m_GetDBInfo();

            #region DEMO
            // With licence verification on, demo mode depends only on the result of
            // CALLAZA_m_VerifyLicences.
            CALLAZA_p_VerifyLicence = true;
            CALLAZA_m_UseDemoSetting();
            #endregion

            #region nastav potrebne veci a registruj
            // Must run after CALLAZA_m_GetDBInfo. The add-on settings are read only when
            // CALLAZA_p_CompanyTestOK is already true, and the local currency must be set before
            // any form has its currency placeholder replaced.
            CALLAZA_m_GeneralCompanyInfo();
            
            // These flags are passed to CALLAZA_m_RegistryEvents below. That call happens only
            // when the segment is OK and active.
            CALLAZA_p_RegisteredAppEvent = true;
            CALLAZA_p_RegisteredMenuEvent = true;
            CALLAZA_p_RegisteredItemEvent = true;
            CALLAZA_p_RegisteredFormDataEvent = true;
            CALLAZA_p_RegisteredRightClickEvent = true;
            
            // Toolbar events for the main form stay off. This flag is not passed in the
            // registration call below.
            CALLAZA_p_RegisteredToolBarEventForSAPFORM = false;

            // If either the main add-on or this segment fails its checks, no menu, form or event
            // registration is set up. The datasets, tables and settings loaded above remain in
            // place.
            if (callaza_a_clsMainAddOn.CALLAZA_p_AddOnAllOK && CALLAZA_p_AddOnActive)
            {
                CALLAZA_m_RefreshMenu();
                CALLAZA_m_CreateForm("CALLAZA_SAPFORM", (object)this);
                //... by tu mali uzj byt vytvorene ynamicky pri otvoreni formu
                
                CALLAZA_m_RegistryEvents(CALLAZA_p_RegisteredAppEvent
                            , CALLAZA_p_RegisteredMenuEvent
                            , CALLAZA_p_RegisteredItemEvent
                            , CALLAZA_p_RegisteredFormDataEvent
                            , CALLAZA_p_RegisteredRightClickEvent
                            );
            }
            #endregion
        }
        #endregion

        #region Properties

        /// <summary>
        /// Null until the constructor creates it right after CALLAZA_m_SetSecurity. Resource
        /// decryption and the version-table checks go through it.
        /// </summary>
        public CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return callaza_i_clsBussiness; }
        }

        /// <summary>
        /// CALLAZA_m_SetFormFocus also writes it, before it clicks the item.
        /// </summary>
        public string CALLAZA_p_CurrentFormName
        {
            set { callaza_i_sCurrentFormName = value; }
            get { return callaza_i_sCurrentFormName; }
        }

        /// <summary>
        /// CALLAZA_m_AssignSboFormEvent puts this value into form XML in place of the currency
        /// placeholder.
        /// </summary>
        public string CALLAZA_p_LocalCurrency
        {
            get { return callaza_i_sLocalCurrency; }
        }

        public string CALLAZA_p_HomeCountry
        {
            get { return callaza_i_sHomeCountry; }
        }

        public bool CALLAZA_p_DirectRate
        {
            get { return callaza_i_bDirectRate; }
        }

        public bool CALLAZA_p_Functionality88
        {
            get { return callaza_i_bFunctionality88; }
        }

        /// <summary>
        /// Holds "N" unless CALLAZA_m_AddOnSpecific read a stored value; the setter can also
        /// replace it at any time.
        /// </summary>
        public string CALLAZA_p_KontrolaOpravneni
        {
            set { callaza_i_sKontrolaOpravneni = value; }
            get { return callaza_i_sKontrolaOpravneni; }
        }

        public string CALLAZA_p_RezimSpracovania
        {
            set { callaza_i_sRezimSpracovania = value; }
            get { return callaza_i_sRezimSpracovania; }
        }

        public string CALLAZA_p_PostarPreOdoslanie
        {
            set { callaza_i_sPostarPreOdoslanie = value; }
            get { return callaza_i_sPostarPreOdoslanie; }
        }

        public string CALLAZA_p_SAPFormUID
        {
            set { callaza_i_sSAPFormUID = value; }
            get { return callaza_i_sSAPFormUID; }
        }
        #endregion

        #region Protected Overrides

        /// <summary>
        /// Each call builds a new CALLAZA_SAPMENU for the given menu name and stores it in
        /// CALLAZA_p_Menu, replacing any earlier menu object.
        /// </summary>
        protected override CALLAZA.Base.Menu.CALLAZA_Menu CALLAZA_m_LoaderCallazaMenu(string callaza_a_sMenuName)
        {
            CALLAZA_p_Menu = new CALLAZA_SAPMENU(this, callaza_a_sMenuName);
            return CALLAZA_p_Menu;
        }

        /// <summary>
        /// The base language change runs first, then the menu is reloaded and the standard messages
        /// are read again. The null check covers a segment whose menu was never loaded.
        /// </summary>
        public override void CALLAZA_m_LanguageChangedSegment() 
        {
            CALLAZA_m_LanguageChanged();
            if (CALLAZA_p_Menu != null)
            {
                CALLAZA_p_Menu.CALLAZA_m_LoadCallazaMenu();
            }
            CALLAZA_p_Bussiness.CALLAZA_m_ReadStandardMessages();
        }

        #endregion            

        #region Private Methods
        /// <summary>
        /// Takes the application mode from the main add-on. In "DEBUGDF" mode it also shares the
        /// main add-on's log writer and writes a start marker. This method only ever sets
        /// CALLAZA_p_Sec to true; it never clears it.
        /// </summary>
        private void CALLAZA_m_SetSecurity(bool callaza_a_bSecurity)
        {
            //kontrola na Security a dalsie veci
            CALLAZA_p_ApplicationMode = CALLAZA_p_MainAddOn.CALLAZA_p_ApplicationMode;
            if (CALLAZA_p_ApplicationMode == "DEBUGDF")
            {
                CALLAZA_p_LogDEBUGDF = CALLAZA_p_MainAddOn.CALLAZA_p_LogDEBUGDF;
                // The log line holds a timestamp, a tab, the add-on code, a tab, a label padded to
                // 16 characters, a tab and 20 '=' signs, so entries line up by column.
                CALLAZA_p_LogDEBUGDF.WriteLine(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "\t" +
                                           CALLAZA_p_AddOnCode + "\t" +
                                           "Start segment".PadRight(16) + "\t" +
                                           "".PadRight(20, '='));
                // Flushed at once, so the entry reaches the log even if the add-on stops right
                // afterwards.
                CALLAZA_p_LogDEBUGDF.Flush();
            }

            // The constructor passes false, so only "RELEASE" mode turns decryption on here. In
            // every other mode resources are read as plain XML, unless CALLAZA_p_Sec is already
            // true.
            if (callaza_a_bSecurity || CALLAZA_p_ApplicationMode == "RELEASE")
            {
                CALLAZA_p_Sec = true;
            }
        }

        /// <summary>
        /// Returns a DataSet or null, and exceptions reach the caller. An external file is tried
        /// only when allowed and present, and it is kept only if it has a non-empty "Table" table.
        /// Otherwise the embedded resource is read without that check. An optional schema file from
        /// the schema directory is loaded first when it exists.
        /// </summary>
        private DataSet CALLAZA_m_GetResourceDataset(string callaza_a_sResourceName, string callaza_a_sSchemaName, bool callaza_a_bCrypted, bool callaza_a_bExternPovoleny)
        {
            string sResourceName = string.Empty;
            DataSet dsRetVal = null;
            Stream stm = null;
            try
            {
                // nacitam si extern dataset, ak je
                string sExternalResource = string.Empty;
                if (callaza_a_bExternPovoleny)
                {
                    sExternalResource = CALLAZA_m_ExternalResource(callaza_a_sResourceName);
                    if (sExternalResource != string.Empty)
                    {
                        // External files are decrypted whenever CALLAZA_p_Sec is true, regardless
                        // of callaza_a_bCrypted.
                        if (CALLAZA_p_Sec)
                        {
                            FileStream fs = new FileStream(sExternalResource, FileMode.Open, FileAccess.Read);
                            string sValue = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("A", fs);
                            fs.Close();
                            StringReader stringReader = new StringReader(sValue);
                            dsRetVal = new DataSet();
                            // Loading the XSD before the data makes XmlReadMode.Auto read against
                            // that schema instead of inferring column types from the XML.
                            if ((!string.IsNullOrEmpty(callaza_a_sSchemaName)) && (File.Exists(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName)))
                            {
                                dsRetVal.ReadXmlSchema(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName);
                            }
                            dsRetVal.ReadXml(stringReader, XmlReadMode.Auto);
                            stringReader.Close();
                        }
                        else
                        {
                            dsRetVal = new DataSet();
                            if ((!string.IsNullOrEmpty(callaza_a_sSchemaName)) && (File.Exists(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName)))
                            {
                                dsRetVal.ReadXmlSchema(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName);
                            }
                            // Unencrypted external files are read straight from the path, with no
                            // stream to close.
                            dsRetVal.ReadXml(sExternalResource, XmlReadMode.Auto);
                        }
                        // test ci je OK dataset a potom pokracujem
                        if (!dsRetVal.Tables.Contains("Table"))
                        {
                            // Dropping an external file that has no usable "Table" data makes the
                            // condition below fall back to the embedded resource.
                            dsRetVal = null;
                        }
                        else
                        {
                            if (dsRetVal.Tables["Table"].Rows.Count == 0)
                            {
                                dsRetVal = null;
                            }
                        }

                        // CALLAZA_m_SetSecurity assigns this writer in "DEBUGDF" mode. When it is
                        // null, the external source path is not logged.
                        if (CALLAZA_p_LogDEBUGDF != null)
                        {
                            CALLAZA_p_LogDEBUGDF.WriteLine(DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss", DateTimeFormatInfo.InvariantInfo) + "\t" +
                                                       CALLAZA_p_AddOnCode + "\t" +
                                                       "Externy zdroj".PadRight(16) + "\t" +
                                                       sExternalResource);
                            CALLAZA_p_LogDEBUGDF.Flush();
                        }
                    }
                }
                // Reached when the external override is not allowed, no external file exists, or
                // the external file was rejected above.
                if ((!callaza_a_bExternPovoleny) || (sExternalResource == string.Empty) || (dsRetVal == null))
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    sResourceName = callaza_i_sProjectNamespace + callaza_a_sResourceName;
                    // Returns null when the assembly has no resource with exactly this name. The
                    // method then returns null and callers skip that dataset.
                    stm = assembly.GetManifestResourceStream(sResourceName);
                    if (stm != null)
                    {
                        // Embedded resources are decrypted only when the caller asks for it and
                        // security is on.
                        if (callaza_a_bCrypted && CALLAZA_p_Sec)
                        {
                            string sValue = CALLAZA_p_Bussiness.CALLAZA_p_GlobalCrypting.CALLAZA_m_DecryptDataG("A", stm);
                            stm.Close();
                            StringReader stringReader = new StringReader(sValue);
                            dsRetVal = new DataSet();
                            if ((!string.IsNullOrEmpty(callaza_a_sSchemaName)) && (File.Exists(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName)))
                            {
                                dsRetVal.ReadXmlSchema(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName);
                            }
                            dsRetVal.ReadXml(stringReader, XmlReadMode.Auto);
                            stringReader.Close();
                        }
                        else
                        {
                            dsRetVal = new DataSet();
                            if ((!string.IsNullOrEmpty(callaza_a_sSchemaName)) && (File.Exists(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName)))
                            {
                                dsRetVal.ReadXmlSchema(CALLAZA_p_SchemaDirectoryPath + callaza_a_sSchemaName);
                            }
                            dsRetVal.ReadXml(stm, XmlReadMode.Auto);
                            stm.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
            }
            return dsRetVal;
        }

        /// <summary>
        /// This overload never allows an external override. Only the company resource in
        /// CALLAZA_m_GetDBInfo uses the four-argument form with true.
        /// </summary>
        private DataSet CALLAZA_m_GetResourceDataset(string callaza_a_sResourceName, string callaza_a_sSchemaName, bool callaza_a_bCrypted)
        {
            return CALLAZA_m_GetResourceDataset(callaza_a_sResourceName, callaza_a_sSchemaName, callaza_a_bCrypted, false);
        }

        /// <summary>
        /// Maps a resource name to a file under the add-on startup path. Only the dots before the
        /// extension become folders, so "Resources.CALLAZA_Company.xml" becomes
        /// "Resources\CALLAZA_Company.xml".
        /// </summary>
        private string CALLAZA_m_ExternalResource(string callaza_a_sResourceName)
        {
            // Returns an empty string when there is no usable dot, when the file is missing, or
            // when building the path throws; the catch swallows any error.
            string sExternalResource = string.Empty;
            try
            {
                // skompiluji si cestu na konci PathName a potom extension sa nahrdradzuje
                int iPosDot = callaza_a_sResourceName.LastIndexOf('.');
                // A dot at position 0 or no dot at all gives no file, because there is no folder
                // part to build.
                if (iPosDot > 0)
                {
                    string sPathFileName = callaza_a_sResourceName.Substring(0, iPosDot).Replace('.', '\\') +
                                           callaza_a_sResourceName.Substring(iPosDot);
                    // The start-up path is joined as a plain string, so it must already end with a
                    // directory separator.
                    sExternalResource = CALLAZA_p_AddOnStartUpPath + sPathFileName;
                    if (File.Exists(sExternalResource) == false)
                    {
                        sExternalResource = string.Empty;
                    }
                }
            }
            catch
            { }
            return sExternalResource;
        }

        /// <summary>
        /// Reads the first row of the "Addon" table from the embedded add-on resource, never an
        /// external file and never decrypted. Its version fields become the expected values that
        /// CALLAZA_m_GetDBInfo compares with the database. A missing resource leaves them unset; a
        /// resource with no rows in that table throws.
        /// </summary>
        private void CALLAZA_m_GetAddOnInfo()
        {
            try
            {
                DataSet dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceAddOn, "", false);
                if (dsData != null)
                {
                    CALLAZA_p_AddOnDataset = dsData;
                    DataRow rowData;
                    rowData = dsData.Tables["Addon"].Rows[0];

                    CALLAZA_p_AddOnOwner = rowData["owner"].ToString();
                    CALLAZA_p_AddOnOldPath = rowData["oldpath"].ToString();
                    CALLAZA_p_AddOnOldName = rowData["oldname"].ToString();
                    // Compared with the stored "ad" value. Any difference, including a stored
                    // value that is absent, marks the add-on version as changed.
                    CALLAZA_p_AddOnVersion = rowData["addonversion"].ToString();
                    CALLAZA_p_CompanyFileVersion = rowData["cmpversion"].ToString();
                    CALLAZA_p_CompanySPFileVersion = rowData["spversion"].ToString();
                    CALLAZA_p_CompanyOBFileVersion = rowData["obversion"].ToString();
                    CALLAZA_p_CompanyUPFileVersion = rowData["upversion"].ToString();
                    // Fixed to "S", which makes the TDB test in CALLAZA_m_GetDBInfo pass
                    // unconditionally.
                    CALLAZA_p_CompanyTDBFileVersion = "S";

                    dsData.Dispose();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// All flags are cleared first, so an exception part-way through leaves the segment not OK
        /// and not active. The stored versions come from the first version table that has this
        /// add-on's row. If neither table has it, every stored version stays empty.
        /// </summary>
        private void CALLAZA_m_GetDBInfo()
        {
            callaza_i_bExist88MainAddOn = false;
            callaza_i_bExist2007 = false;

            CALLAZA_p_AddonVersionChanged = false;

            CALLAZA_p_CompanyTestOK = false;
            CALLAZA_p_CompanySPTestOK = false;
            CALLAZA_p_CompanyOBTestOK = false;
            CALLAZA_p_CompanyCLTestOK = false;
            CALLAZA_p_CompanyCLVersionEx = "";
            CALLAZA_p_CompanyCLVersionReq = "";

            CALLAZA_p_CLCTestOK = false;
            CALLAZA_p_CLCEx = "";
            // The required CLC value always comes from the main add-on. It is later compared with
            // the stored "clc" value and used to filter reports.
            CALLAZA_p_CLCReq = CALLAZA_p_MainAddOn.CALLAZA_p_CLCReq;

            CALLAZA_p_CompanyUPTestOK = false;
            CALLAZA_p_CompanyTDBTestOK = false;

            CALLAZA_p_AddOnWasAllOK = false;
            CALLAZA_p_AddOnWasActive = false;
            CALLAZA_p_AddOnAllOK = false;
            CALLAZA_p_AddOnActive = false;

            try
            {
                string sAddOnVer = "";
                string sSPVer = "";
                string sOBVer = "";
                string sUPVer = "";
                string sTDBVer = "";

                DataSet dsData = null;

                Hashtable colRightGroup = new Hashtable();

                //find Table / Param RET for BOTH DATABASES !!!
                callaza_i_sAddOnVersionTable = CALLAZA_p_TableSEGMXX;

                // When this returns true, every key read below must be present in the hashtable,
                // because calling ToString on a missing key's null value throws.
                callaza_i_bExist88MainAddOn = CALLAZA_p_Bussiness.CALLAZA_m_CheckVersionTable88(callaza_i_sAddOnVersionTable, CALLAZA_p_AddOnCode, false, ref colRightGroup, true);

                if (callaza_i_bExist88MainAddOn)
                {
                    sAddOnVer = colRightGroup["ad"].ToString();
                    sSPVer = colRightGroup["sp"].ToString();
                    sOBVer = colRightGroup["ob"].ToString();
                    sUPVer = colRightGroup["up"].ToString();
                    sTDBVer = colRightGroup["tdb"].ToString();
                    CALLAZA_p_CompanyCLVersionEx = colRightGroup["cl"].ToString();
                    CALLAZA_p_CLCEx = colRightGroup["clc"].ToString();
                    CALLAZA_p_AddOnWasActive = colRightGroup["akt"].ToString() == "Y";
                }
                else
                {
                    // Fallback lookup in the prefix namespace plus "VER". sUPVer and sTDBVer stay
                    // empty on this path.
                    callaza_i_sAddOnVersionTable = CALLAZA_p_PrefixNamespace + "VER";

                    callaza_i_bExist2007 = CALLAZA_p_Bussiness.CALLAZA_m_CheckVersionTable2007(callaza_i_sAddOnVersionTable, CALLAZA_p_AddOnCode, ref colRightGroup);

                    if (callaza_i_bExist2007)
                    {
                        sAddOnVer = colRightGroup["ad"].ToString();
                        sSPVer = colRightGroup["sp"].ToString();
                        sOBVer = colRightGroup["ob"].ToString();
                        CALLAZA_p_CompanyCLVersionEx = colRightGroup["cl"].ToString();
                        CALLAZA_p_CLCEx = colRightGroup["clc"].ToString();
                        CALLAZA_p_AddOnWasActive = colRightGroup["akt"].ToString() == "Y";
                    }
                }

                // Plain string comparison. For example, a resource version "2.1" against a stored
                // "2.0" counts as changed, and so does any non-empty resource version when no
                // version row was found.
                CALLAZA_p_AddonVersionChanged = (sAddOnVer != CALLAZA_p_AddOnVersion);

                callaza_i_bCompanyExtern =  CALLAZA_m_ExternalResource(callaza_i_sResourceCompany) != String.Empty;
                // The only resource read that allows an external override. A null result leaves
                // CALLAZA_p_CompanyTestOK false.
                dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceCompany, "", false, true);
                if (dsData != null)
                {
                    CALLAZA_p_CompanyDataset = dsData;
                    if ((!CALLAZA_p_AddonVersionChanged) && (!callaza_i_bCompanyExtern))
                    {
                        CALLAZA_p_CompanyTestOK = true;
                    }
                    else
                    {
                        CALLAZA_p_CompanyTestOK = CALLAZA_m_TestCompany(dsData);
                    }
                }

                // An empty expected version passes. Otherwise the strings must match exactly, so
                // an expected "3" against a stored "3.0" fails.
                CALLAZA_p_CompanySPTestOK = (CALLAZA_p_CompanySPFileVersion == "") || (sSPVer == CALLAZA_p_CompanySPFileVersion);
                dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceSP, "", true);
                if (dsData != null)
                {
                    CALLAZA_p_SPDataset = dsData;
                }

                CALLAZA_p_CompanyOBTestOK = (CALLAZA_p_CompanyOBFileVersion == "") || (sOBVer == CALLAZA_p_CompanyOBFileVersion);
                // The only resource read with a schema file. CALLAZA_OB.xsd is applied only when
                // it exists in the schema directory.
                dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceOB, "CALLAZA_OB.xsd", true);
                if (dsData != null)
                {
                    CALLAZA_p_OBDataset = dsData;
                }

                // The add-on resource is read again to find the code-list version required for the
                // main add-on's CLC value. The first matching "clversion" row wins.
                dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceAddOn, "", false);
                if ((dsData != null) && dsData.Tables.Contains("clversion"))
                {
                    foreach (DataRow row in dsData.Tables["clversion"].Rows)
                    {
                        if (row["clspec"].ToString() == CALLAZA_p_MainAddOn.CALLAZA_p_CLCReq)
                        {
                            CALLAZA_p_CompanyCLVersionReq = row["version"].ToString();
                            break; //jeden riadok je OK
                        }
                    }
                }

                // When no row matches, the requirement stays empty and the test passes.
                CALLAZA_p_CompanyCLTestOK = (CALLAZA_p_CompanyCLVersionReq == "") || (CALLAZA_p_CompanyCLVersionEx == CALLAZA_p_CompanyCLVersionReq);

                // Here the stored value decides: an empty stored CLC passes, and any other value
                // must equal the required one.
                CALLAZA_p_CLCTestOK = (CALLAZA_p_CLCEx == "") || (CALLAZA_p_CLCEx == CALLAZA_p_CLCReq);

                CALLAZA_p_CompanyUPTestOK = (CALLAZA_p_CompanyUPFileVersion == "") || (sUPVer == CALLAZA_p_CompanyUPFileVersion);
                dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourcePermission, "", false);
                if (dsData != null)
                {
                    CALLAZA_p_UPDataset = dsData;
                }

                if (dsData != null)
                {
                    dsData.Dispose();
                }

                // A changed add-on version makes the segment not OK on its own, even when every
                // structure test passed.
                CALLAZA_p_AddOnAllOK = CALLAZA_p_CompanyTestOK &&
                                                 CALLAZA_p_CompanySPTestOK &&
                                                 CALLAZA_p_CompanyOBTestOK &&
                                                 CALLAZA_p_CompanyCLTestOK &&
                                                 CALLAZA_p_CLCTestOK &&
                                                 (!CALLAZA_p_AddonVersionChanged) &&
                                                 CALLAZA_p_CompanyUPTestOK;

                // Accepts an empty expected TDB mode, "S", or "H" when the database also records
                // "H". Any other combination fails.
                CALLAZA_p_CompanyTDBTestOK = (CALLAZA_p_CompanyTDBFileVersion == "") || 
                                                            (CALLAZA_p_CompanyTDBFileVersion == "S") ||
                                                            ((CALLAZA_p_CompanyTDBFileVersion == "H")&&(sTDBVer == "H"));
                    
                CALLAZA_p_AddOnAllOK = CALLAZA_p_AddOnAllOK && CALLAZA_p_CompanyTDBTestOK;

                if ((!CALLAZA_p_AddOnAllOK) && CALLAZA_p_CompanyTestOK && callaza_i_bCompanyForceGen)
                {
                    CALLAZA_p_CompanyTestOK = false;
                }

                CALLAZA_p_AddOnWasAllOK = CALLAZA_p_AddOnAllOK;

                // Active needs the stored active flag "Y" together with every test passing.
                CALLAZA_p_AddOnActive = CALLAZA_p_AddOnWasActive && CALLAZA_p_AddOnAllOK;

                // Combined into the main add-on across segments. One failing segment clears
                // AllSegmentsUpgraded, and one that was active but now fails sets
                // UpgradeNotCompleted. Neither flag is ever reset here.
                CALLAZA_p_MainAddOn.CALLAZA_p_AllSegmentsUpgraded &= CALLAZA_p_AddOnAllOK;
                CALLAZA_p_MainAddOn.CALLAZA_p_UpgradeNotCompleted |= (CALLAZA_p_AddOnWasActive && !CALLAZA_p_AddOnAllOK);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Builds module, submodule and report lookup tables from encrypted resources. It then
        /// copies rate, currency, country and functionality settings from the main add-on and reads
        /// the stored add-on settings. A missing resource leaves its table empty rather than null.
        /// </summary>
        private void CALLAZA_m_GeneralCompanyInfo()
        {
            Hashtable colModuls = new Hashtable(); 
            Hashtable colSubModuls = new Hashtable();

            #region Modules
            DataSet dsData;
            dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceModul, "", true);
            if (dsData != null)
            {
                if (dsData.Tables.Contains("modul"))
                {
                    // Only rows for the current message language are taken, in order of their "id"
                    // column.
                    foreach (DataRow row in dsData.Tables["modul"].Select("lng='" + CALLAZA.Base.CALLAZA_Lang.CALLAZA_p_MessagesLng + "'", "id"))
                    {
                        // The value is "free;demo;description", keyed by module code.
                        // Hashtable.Add throws if the same code appears twice for one language.
                        colModuls.Add(row["code"].ToString(), row["free"].ToString() + ";" + row["demo"].ToString() + ";" + row["description"].ToString());
                        if (dsData.Tables.Contains("submodul"))
                        {
                            DataRow[] submodul = dsData.Tables["submodul"].Select("code='" + row["code"].ToString() + "' AND lng='" + CALLAZA.Base.CALLAZA_Lang.CALLAZA_p_MessagesLng + "'", "id");
                            if (submodul.Length > 0)
                            {
                                foreach (DataRow sub in submodul)
                                {
                                    // Keyed as "code;subcode". For example, module "M1" with
                                    // submodule "A" gives the key "M1;A".
                                    colSubModuls.Add(sub["code"].ToString() + ";" + sub["subcode"].ToString(), sub["free"].ToString() + ";" + sub["demo"].ToString() + ";" + sub["description"].ToString());
                                }
                            }
                            else
                            {
                                // A module with no submodules still gets one entry, keyed "code;"
                                // (for example "M1;"). Its value ends in an empty description,
                                // "free;demo;".
                                colSubModuls.Add(row["code"].ToString() + ";", row["free"].ToString() + ";" + row["demo"].ToString() + ";");
                            }
                        }
                        else
                        {
                            // The same "code;" entry is used when the resource has no "submodul"
                            // table at all.
                            colSubModuls.Add(row["code"].ToString() + ";", row["free"].ToString() + ";" + row["demo"].ToString() + ";");
                        }
                    }
                }
                dsData.Dispose();
            }
            CALLAZA_p_Moduls = colModuls;
            CALLAZA_p_SubModuls = colSubModuls;
            #endregion

            #region Reports - specialne pre kazdy segment
            Hashtable colRpts = new Hashtable();
            dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceRpt, "", true);
            if (dsData != null)
            {
                if (dsData.Tables.Contains("rpt"))
                {
                    // Only reports whose "clc" column equals the CLC value required by the main
                    // add-on are kept. Each value is
                    // "typecode;descriptionSK;descriptionCZ;descriptionEN;version".
                    foreach (DataRow row in dsData.Tables["rpt"].Select("clc='" + CALLAZA_p_CLCReq + "'"))
                    {
                        colRpts.Add(row["code"].ToString(), row["typecode"].ToString() + ";" +
                                                                    row["descriptionSK"].ToString() + ";" +
                                                                    row["descriptionCZ"].ToString() + ";" +
                                                                    row["descriptionEN"].ToString() + ";" +
                                                                    row["version"].ToString());
                    }
                }
                dsData.Dispose();
            }
            CALLAZA_p_Rpts = colRpts;
            #endregion

            callaza_i_bDirectRate = CALLAZA_p_MainAddOn.CALLAZA_p_DirectRate;
            callaza_i_sLocalCurrency = CALLAZA_p_MainAddOn.CALLAZA_p_LocalCurrency;
            callaza_i_sHomeCountry = CALLAZA_p_MainAddOn.CALLAZA_p_HomeCountry;
            callaza_i_bFunctionality88 = CALLAZA_p_MainAddOn.CALLAZA_p_Functionality88;
            // Runs last, after CALLAZA_m_GetDBInfo has set CALLAZA_p_CompanyTestOK, which it
            // needs.
            CALLAZA_m_AddOnSpecific();
            
        }

        /// <summary>
        /// Demo mode is off when licence verification is disabled or CALLAZA_m_VerifyLicences
        /// succeeds, and on otherwise.
        /// </summary>
        public override void CALLAZA_m_UseDemoSetting()
        {
            if ((!CALLAZA_p_VerifyLicence) || CALLAZA_m_VerifyLicences())
            {
                CALLAZA_DEMO.CALLAZA_p_UseDemo = false;
            }
            else
            {
                CALLAZA_DEMO.CALLAZA_p_UseDemo = true;
            }
        }

        /// <summary>
        /// Turns demo mode on exactly when licence verification is enabled, without checking any
        /// licence.
        /// </summary>
        public override void CALLAZA_m_UseDemoSettingT()
        {
            CALLAZA_DEMO.CALLAZA_p_UseDemo = CALLAZA_p_VerifyLicence;
        }

        public override void CALLAZA_m_UseDemoSettingF()
        {
            CALLAZA_DEMO.CALLAZA_p_UseDemo = false;
        }            

        /// <summary>
        /// The form name is recorded before the click, so it stays set even if the click throws.
        /// The item's SBO object is cast to IItem and given a regular click.
        /// </summary>
        public void CALLAZA_m_SetFormFocus(string callaza_a_sFormName, CALLAZA.Base.Form.CALLAZA_Item callaza_a_clsItem)
        {
            CALLAZA_p_CurrentFormName = callaza_a_sFormName;
            //for tab item
            try
            {
                ((SAPbouiCOM.IItem)callaza_a_clsItem.CALLAZA_p_SboItem).Click(BoCellClickType.ct_Regular);
                
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region Form Create
        /// <summary>
        /// Each recognised name builds a new form object, with this add-on as owner and the given
        /// parent object, and stores it in CALLAZA_p_Form.
        /// </summary>
        protected override CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_LoaderCallazaForms(string callaza_a_sFormName, object callaza_a_ParentObject)
        {
            try
            {
                // Form names match case-insensitively. An unknown name leaves CALLAZA_p_Form
                // unchanged and returns it.
                switch (callaza_a_sFormName.ToUpper())
                {
                    case "CALLAZA_SAPFORM":
                        CALLAZA_p_Form = new CALLAZA_SAPFORM(this, callaza_a_sFormName, callaza_a_ParentObject);
                        break;
                    case "CALLAZA_FDEFNAS":
                        CALLAZA_p_Form = new CALLAZA_FDEFNAS(this, callaza_a_sFormName, callaza_a_ParentObject);
                        break;
                    case "CALLAZA_FDPOSTAR":
                         CALLAZA_p_Form = new CALLAZA_FDPOSTAR(this, callaza_a_sFormName, callaza_a_ParentObject);
                         break;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return CALLAZA_p_Form;
        }

        /// <summary>
        /// Replaces every "€€€" in the form XML with the local currency code. An empty currency
        /// simply removes the placeholder.
        /// </summary>
        protected override string CALLAZA_m_AssignSboFormEvent(string callaza_a_sFormSRF)
        {
            return callaza_a_sFormSRF.Replace("€€€", callaza_i_sLocalCurrency);
        }
        #endregion

        #region privates
        /// <summary>
        /// Reads three stored settings through the business object, and only when the company test
        /// passed. Otherwise the processing mode and the one read after it stay empty.
        /// </summary>
        private void CALLAZA_m_AddOnSpecific()
        {
            if (CALLAZA_p_CompanyTestOK)
            {
                callaza_i_sKontrolaOpravneni = CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("KontrolaOpravneni");
                callaza_i_sRezimSpracovania = CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("RezimSpracovania");
                callaza_i_sPostarPreOdoslanie = CALLAZA_p_Bussiness.CALLAZA_m_GetNastaveniaAddonu("PostarPreOdoslanie");
            }
        }
        #endregion        
    }
}
