// The bank segment's add-on class (BANKA), written as 010's CALLAZA_AddOn starts its segment:
// reads its add-on resource (versions), creates its business object and standard texts, compares
// its version record with the versions it carries and makes sure of its company structures, and
// when it is active loads its menu, the hook on the client's forms and its events. Its forms are
// loaded by name (CALLAZA_m_LoaderCallazaForms).
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Reflection;

namespace CALLAZA.BANKA
{
    public class CALLAZA_AddOn : CALLAZA.Base.AddOn.CALLAZA_AddOn
    {
        #region premenne

        /// <summary>Prefix of the embedded resources ("CALLAZA.BANKA.Resources.CALLAZA_Addon.xml").</summary>
        private string callaza_i_sProjectNamespace = "CALLAZA.BANKA.";
        /// <summary>
        /// Each resource name is appended to callaza_i_sProjectNamespace, so
        /// CALLAZA_m_GetResourceDataset looks for CALLAZA.BANKA. + Resources.CALLAZA_SP.xml =
        /// CALLAZA.BANKA.Resources.CALLAZA_SP.xml.
        /// </summary>
        private string callaza_i_sResourceCompany = "Resources.CALLAZA_Company.xml";
        private string callaza_i_sResourceSP = "Resources.CALLAZA_SP.xml";
        private string callaza_i_sResourceAddOn = "Resources.CALLAZA_Addon.xml";
        /// <summary>
        /// This is copied once in the constructor from the main add-on, so CALLAZA_p_LocalCurrency
        /// does not follow later changes there.
        /// </summary>
        private string callaza_i_sLocalCurrency = "";
        private CALLAZA_Bussiness callaza_i_clsBussiness;

        #endregion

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
            : base(callaza_a_sMainCode, callaza_a_clsMainAddOn, callaza_a_sAddOnName, callaza_a_sAddOnPrefix, callaza_a_sConnectMode,
                   callaza_a_sApplicationStartUpPath, callaza_a_sFormsDirectory, callaza_a_sMenuDirectory, callaza_a_sCodeListDirectory,
                   callaza_a_sHelpDirectory, callaza_a_sMessagesDirectory, callaza_a_sReportsDirectory, callaza_a_sRptDirectory,
                   callaza_a_sSchemaDirectory, callaza_a_sSqlSourceDirectory, callaza_a_sImagesDirectory, callaza_a_sTemplatesDirectory,
                   callaza_a_sPrefixNamespace2, callaza_a_sAddOnCode, callaza_a_iTablePrefix)
        {
            CALLAZA_p_ProjectNamespace = callaza_i_sProjectNamespace;
            // This must run before CALLAZA_m_GetDBInfo, which compares the stored version record
            // with the addonversion and spversion values read here.
            CALLAZA_m_GetAddOnInfo();
            CALLAZA_m_HandleUserForms(true);

            // The business object must exist before the next line and before CALLAZA_m_GetDBInfo.
            // Both reach it through CALLAZA_p_Bussiness, which returns this field and is null
            // until now.
            callaza_i_clsBussiness = new CALLAZA_Bussiness(this);
            CALLAZA_p_Bussiness.CALLAZA_m_ReadStandardMessages();

            CALLAZA_m_GetDBInfo();
            callaza_i_sLocalCurrency = CALLAZA_p_MainAddOn.CALLAZA_p_LocalCurrency;

            // These flags only take effect below, where they are passed in this order to
            // CALLAZA_m_RegistryEvents. Application, menu and item events are on; form data and
            // right-click events are off.
            CALLAZA_p_RegisteredAppEvent = true;
            CALLAZA_p_RegisteredMenuEvent = true;
            CALLAZA_p_RegisteredItemEvent = true;
            CALLAZA_p_RegisteredFormDataEvent = false;
            CALLAZA_p_RegisteredRightClickEvent = false;
            // Both the main add-on's own result and this segment's CALLAZA_p_AddOnActive, set in
            // CALLAZA_m_GetDBInfo, must hold. Otherwise the segment gets no menu, no hook form and
            // no events.
            if (callaza_a_clsMainAddOn.CALLAZA_p_AddOnAllOK && CALLAZA_p_AddOnActive)
            {
                CALLAZA_m_RefreshMenu();
                // The hook form is built through CALLAZA_m_LoaderCallazaForms with this add-on as
                // its parent object, so this name must match one of that switch's cases.
                CALLAZA_m_CreateForm("CALLAZA_SAPFORM", (object)this);
                CALLAZA_m_RegistryEvents(CALLAZA_p_RegisteredAppEvent, CALLAZA_p_RegisteredMenuEvent, CALLAZA_p_RegisteredItemEvent,
                                         CALLAZA_p_RegisteredFormDataEvent, CALLAZA_p_RegisteredRightClickEvent);
            }
        }

        #region properties

        /// <summary>
        /// This property is declared with new. Only code holding this derived type gets the
        /// CALLAZA_Bussiness built in the constructor; a reference typed as the base class reads
        /// the base property instead.
        /// </summary>
        public new CALLAZA_Bussiness CALLAZA_p_Bussiness
        {
            get { return callaza_i_clsBussiness; }
        }

        public string CALLAZA_p_LocalCurrency
        {
            get { return callaza_i_sLocalCurrency; }
        }

        #endregion

        #region overrides

        /// <summary>
        /// The menu is stored in CALLAZA_p_Menu, which CALLAZA_m_LanguageChangedSegment later
        /// unloads and loads again.
        /// </summary>
        protected override CALLAZA.Base.Menu.CALLAZA_Menu CALLAZA_m_LoaderCallazaMenu(string callaza_a_sMenuName)
        {
            CALLAZA_p_Menu = new CALLAZA_SAPMENU(this, callaza_a_sMenuName);
            return CALLAZA_p_Menu;
        }

        /// <summary>The segment's forms by their names; an unknown name leaves the last form object.</summary>
        protected override CALLAZA.Base.Form.CALLAZA_Form CALLAZA_m_LoaderCallazaForms(string callaza_a_sFormName, object callaza_a_ParentObject)
        {
            // The name is upper-cased only for matching, and the form gets the caller's spelling.
            // For example, "callaza_fdpln" creates a CALLAZA_FDPLN that carries the lower-case
            // name.
            switch (callaza_a_sFormName.ToUpper())
            {
                case "CALLAZA_SAPFORM":
                    CALLAZA_p_Form = new CALLAZA_SAPFORM(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FDSPPL":
                    CALLAZA_p_Form = new CALLAZA_FDSPPL(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FDPLN":
                    CALLAZA_p_Form = new CALLAZA_FDPLN(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FDSRTT":
                    CALLAZA_p_Form = new CALLAZA_FDSRTT(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FVPLN":
                    CALLAZA_p_Form = new CALLAZA_FVPLN(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FZPP":
                    CALLAZA_p_Form = new CALLAZA_FZPP(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
                case "CALLAZA_FDPPLN":
                    CALLAZA_p_Form = new CALLAZA_FDPPLN(this, callaza_a_sFormName, callaza_a_ParentObject);
                    break;
            }
            return CALLAZA_p_Form;
        }

        /// <summary>After a language change the menu and the standard texts are read again.</summary>
        public override void CALLAZA_m_LanguageChangedSegment()
        {
            // The base language change runs first, then the menu is unloaded and loaded, and the
            // standard texts are read last. A segment whose menu was never created skips the menu
            // step.
            CALLAZA_m_LanguageChanged();
            if (CALLAZA_p_Menu != null)
            {
                CALLAZA_p_Menu.CALLAZA_m_UnLoadCallazaMenu();
                CALLAZA_p_Menu.CALLAZA_m_LoadCallazaMenu();
            }
            CALLAZA_p_Bussiness.CALLAZA_m_ReadStandardMessages();
        }

        #endregion

        #region start

        /// <summary>An embedded resource of the segment as a dataset; null when it is not there.</summary>
        private DataSet CALLAZA_m_GetResourceDataset(string callaza_a_sResourceName)
        {
            // A missing resource gives a null stream and therefore a null result. The using block
            // disposes the stream on every path, including when ReadXml throws.
            using (Stream stm = Assembly.GetExecutingAssembly().GetManifestResourceStream(callaza_i_sProjectNamespace + callaza_a_sResourceName))
            {
                if (stm == null) return null;
                DataSet ds = new DataSet();
                // With XmlReadMode.Auto, an inline schema is used when present; otherwise tables
                // and columns are inferred from the XML.
                ds.ReadXml(stm, XmlReadMode.Auto);
                return ds;
            }
        }

        /// <summary>The add-on resource, table Addon: owner, old path and name, the versions it carries.</summary>
        private void CALLAZA_m_GetAddOnInfo()
        {
            DataSet dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceAddOn);
            if (dsData == null) return;
            // Only the first row of table Addon is read. A resource without that table or without
            // rows throws here instead of returning.
            DataRow rowData = dsData.Tables["Addon"].Rows[0];
            CALLAZA_p_AddOnDataset = dsData;
            CALLAZA_p_AddOnOwner = rowData["owner"].ToString();
            CALLAZA_p_AddOnOldPath = rowData["oldpath"].ToString();
            CALLAZA_p_AddOnOldName = rowData["oldname"].ToString();
            CALLAZA_p_AddOnVersion = rowData["addonversion"].ToString();
            CALLAZA_p_CompanyFileVersion = rowData["cmpversion"].ToString();
            CALLAZA_p_CompanySPFileVersion = rowData["spversion"].ToString();
            CALLAZA_p_CompanyTDBFileVersion = "S";
        }

        /// <summary>
        /// The segment's record in the version table against the versions it carries; the company
        /// structures are tested (and made) when the add-on version changed. The segment is active
        /// when its record says so and every test passes.
        /// </summary>
        private void CALLAZA_m_GetDBInfo()
        {
            // This is reset first, so a segment without a version record counts as not previously
            // active.
            CALLAZA_p_AddOnWasActive = false;
            Hashtable colRightGroup = new Hashtable();
            string sAddOnVer = "";
            string sSPVer = "";
            // On a false result the version strings stay empty. After a true result the hash must
            // hold the keys ad, sp, clc and akt, or the ToString calls throw.
            if (CALLAZA_p_Bussiness.CALLAZA_m_CheckVersionTable88(CALLAZA_p_TableSEGMXX, CALLAZA_p_AddOnCode, false, ref colRightGroup, true))
            {
                sAddOnVer = colRightGroup["ad"].ToString();
                sSPVer = colRightGroup["sp"].ToString();
                CALLAZA_p_CLCEx = colRightGroup["clc"].ToString();
                CALLAZA_p_AddOnWasActive = colRightGroup["akt"].ToString() == "Y";
            }
            // With no record, sAddOnVer is empty, so any non-empty carried addonversion counts as
            // a change. That sends a first start through the company test.
            CALLAZA_p_AddonVersionChanged = sAddOnVer != CALLAZA_p_AddOnVersion;

            DataSet dsData = CALLAZA_m_GetResourceDataset(callaza_i_sResourceCompany);
            CALLAZA_p_CompanyTestOK = false;
            if (dsData != null)
            {
                CALLAZA_p_CompanyDataset = dsData;
                // The || short-circuits, so CALLAZA_m_TestCompany runs only when the version
                // changed. Without the company resource the test counts as failed.
                CALLAZA_p_CompanyTestOK = !CALLAZA_p_AddonVersionChanged || CALLAZA_m_TestCompany(dsData);
            }
            // An empty spversion in the add-on resource turns this check off. Otherwise the stored
            // sp value must equal it exactly.
            CALLAZA_p_CompanySPTestOK = CALLAZA_p_CompanySPFileVersion == "" || sSPVer == CALLAZA_p_CompanySPFileVersion;
            CALLAZA_p_SPDataset = CALLAZA_m_GetResourceDataset(callaza_i_sResourceSP);
            // An empty stored clc value passes; any other value must equal CALLAZA_p_CLCReq.
            CALLAZA_p_CLCTestOK = CALLAZA_p_CLCEx == "" || CALLAZA_p_CLCEx == CALLAZA_p_CLCReq;

            // A changed add-on version fails the segment on this start even when every test
            // passes. It stays inactive until the stored ad value equals the carried version.
            CALLAZA_p_AddOnAllOK = CALLAZA_p_CompanyTestOK && CALLAZA_p_CompanySPTestOK && CALLAZA_p_CLCTestOK && !CALLAZA_p_AddonVersionChanged;
            CALLAZA_p_AddOnWasAllOK = CALLAZA_p_AddOnAllOK;
            CALLAZA_p_AddOnActive = CALLAZA_p_AddOnWasActive && CALLAZA_p_AddOnAllOK;
            // This aggregates over segments. One failing segment clears the main flag. A segment
            // that was active but fails now sets the not-completed flag, which no later segment
            // can clear.
            CALLAZA_p_MainAddOn.CALLAZA_p_AllSegmentsUpgraded &= CALLAZA_p_AddOnAllOK;
            CALLAZA_p_MainAddOn.CALLAZA_p_UpgradeNotCompleted |= (CALLAZA_p_AddOnWasActive && !CALLAZA_p_AddOnAllOK);
        }

        #endregion
    }
}
