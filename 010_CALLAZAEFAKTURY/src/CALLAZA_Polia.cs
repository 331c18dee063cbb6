// The field halves of 010's partial classes CALLAZA_FDEFNAS, CALLAZA_SAPMENU and CALLAZA_Bussiness,
// which 010 does not ship. CALLAZA_FDEFNAS and CALLAZA_SAPMENU take 009's declaration blocks
// (009 CALLAZA_FDEFNAS.cs 13-36, 009 CALLAZA_SAPMENU.cs 17-64) without the fields the framework's
// base classes already hold (callaza_i_sUserTableName, callaza_i_sFormName, callaza_i_sErrMsg,
// callaza_i_htResize, callaza_i_bLoad, callaza_i_bResize, callaza_i_bThread, callaza_i_sItemUID):
// the base reads those. 009 has no CALLAZA_Bussiness; its fields are the ones its 010 half uses.
using System;
using System.Collections;
using SAPbouiCOM;

namespace CALLAZA.EFAKTURY
{
    public partial class CALLAZA_FDEFNAS
    {
        #region definície

        private CALLAZA_AddOn callaza_i_clsAddOn;
        private bool callaza_i_bRecordOnlyEstablished = false;
        private bool callaza_i_bRecordOnlyEstablishedFSERV = false;
        private string callaza_i_sUserTableNameFSERV = "CALLAZA_FSERV";
        private string callaza_i_sUserTablePrimaryKeyFSERV = "";
        private System.Data.DataTable callaza_i_dtDefault;
        private string callaza_i_sItemIP = string.Empty;
        private Hashtable callaza_i_htItemComboLoad = new Hashtable();

        private string callaza_i_sSelectDefault = "";
        private string callaza_i_sSelectNastaveniaVseobecne = "";
        private string callaza_i_sSelectNastaveniaSERV = "";
        private string callaza_i_sSelectHodnotyCIP = "";
        private string callaza_i_sSelectHodnotyItem = "";
        private string callaza_i_sUpdateFPOSTAR = "";
        private string callaza_i_sSelectOCRDchar = "";
        #endregion
    }

    public partial class CALLAZA_SAPMENU
    {
        #region Declarations
		/// <summary>
		/// AddOn class.
		/// </summary>
        CALLAZA_AddOn callaza_i_clsAddOn;
		/// <summary>
		/// The user module menu.
		/// </summary>
        MenuItem callaza_i_sboModuleMenuItem;
		/// <summary>
		/// The CallazaMenu extended status.
		/// </summary>
        bool callaza_i_bMenuUserExtended;
		/// <summary>
		/// The form name.
		/// </summary>
        string callaza_i_sFormName = "CALLAZA_SAPMENU";
		/// <summary>
		/// The error message.
		/// </summary>
        string callaza_i_sErrMsg = string.Empty;

		/// <summary>
		/// The user menu hashtable.
		/// </summary>
        Hashtable callaza_i_htMenus = new Hashtable();
		/// <summary>
		/// The arraylist includes menus of Licence and Normal informations.
		/// </summary>
        ArrayList callaza_i_alInfoNormal = new ArrayList();
		/// <summary>
		/// The arraylist includes menus of Licence and Extended informations.
		/// </summary>
        ArrayList callaza_i_alInfoExtended = new ArrayList();
        /// <summary>
		/// The arraylist includes menus of Licence and Upgrade informations.
		/// </summary>
        ArrayList callaza_i_alInfoUpgrade = new ArrayList();
        
        #endregion
        #region Declarations
        string callaza_i_sKodCiselnika = "";
        #endregion

        #region Declarations
        string callaza_i_sRptName = "";
		string callaza_i_sRptLocation = "";
		Hashtable callaza_i_htRptParams = new Hashtable();
		#endregion
    }

    public partial class CALLAZA_Bussiness
    {
        private CALLAZA.EFAKTURY.CALLAZA_AddOn callaza_i_clsAddOn;

        private string callaza_i_sMessageBOF = "";
        private string callaza_i_sMessageEOF = "";
        private string callaza_i_sMessageYes = "";
        private string callaza_i_sMessageNo = "";
        private string callaza_i_sMessageOK = "";
        private string callaza_i_sMessageCancel = "";
        private string callaza_i_sMessageContinue = "";

        private string callaza_i_sSelectKodyDokladovDoED = "";
        private string callaza_i_sSelectNastaveniaFSERV = "";
        private string callaza_i_sSelectNastaveniaFNAS = "";
    }
}
