// The export form of payment orders: its button CALLAZA_BZPP opens the batch pick CALLAZA_FZPP,
// which hands the picked series, their grouping and instant-payment flag back here
// (CALLAZA_p_SeriesPP, CALLAZA_p_GroupedPP, CALLAZA_p_InstPPP, shown in CALLAZA_ESer, CALLAZA_EGrp,
// CALLAZA_EInst); its button CALLAZA_BExp writes their bank file (CALLAZA_Bussiness.CALLAZA_m_CreateFile).
using System;
using SAPbouiCOM;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
    public class CALLAZA_FVPLN : CALLAZA.Base.Form.CALLAZA_Form
    {
        private CALLAZA_AddOn callaza_i_clsAddOn;
        private string callaza_i_sSeriesPP = "";
        private string callaza_i_sGroupedPP = "";
        private string callaza_i_sInstPPP = "";
        private bool callaza_i_bActiveFZPP;

        public CALLAZA_FVPLN(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_sFormName = "CALLAZA_FVPLN";
            callaza_i_clsAddOn = callaza_a_clsAddOn;
        }

        public CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }
        public CALLAZA_Bussiness CALLAZA_p_Bussiness { get { return callaza_i_clsAddOn.CALLAZA_p_Bussiness; } }

        /// <summary>The picked series ("s1,s2,..."); "" when the pick was cancelled. The pick form is done with it.</summary>
        public string CALLAZA_p_SeriesPP
        {
            get { return callaza_i_sSeriesPP; }
            set
            {
                callaza_i_sSeriesPP = value ?? "";
                callaza_i_bActiveFZPP = false;
                CALLAZA_m_Zobraz("CALLAZA_ESer", callaza_i_sSeriesPP);
            }
        }

        /// <summary>The grouping of the picked series (Y grouped payments, N single).</summary>
        public string CALLAZA_p_GroupedPP
        {
            get { return callaza_i_sGroupedPP; }
            set { callaza_i_sGroupedPP = value ?? ""; CALLAZA_m_Zobraz("CALLAZA_EGrp", callaza_i_sGroupedPP); }
        }

        /// <summary>The instant-payment flag of the picked series.</summary>
        public string CALLAZA_p_InstPPP
        {
            get { return callaza_i_sInstPPP; }
            set { callaza_i_sInstPPP = value ?? ""; CALLAZA_m_Zobraz("CALLAZA_EInst", callaza_i_sInstPPP); }
        }

        /// <summary>The batch pick is open for this form.</summary>
        public bool CALLAZA_p_ActiveFZPP
        {
            get { return callaza_i_bActiveFZPP; }
            set { callaza_i_bActiveFZPP = value; }
        }

        protected override void CALLAZA_m_FormLoadEvent()
        {
            CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
            base.CALLAZA_m_FormLoadEvent();
        }

        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            switch (pVal.ItemUID)
            {
                case "CALLAZA_BZPP":
                    CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FZPP", this);
                    break;
                case "CALLAZA_BExp":
                    if (callaza_i_sSeriesPP == "")
                    {
                        callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE_01");
                        CALLAZA_p_SboApplication.MessageBox(callaza_i_sErrMsg);
                        break;
                    }
                    string callaza_l_sOutputFile;
                    if (CALLAZA_p_Bussiness.CALLAZA_m_CreateFile(callaza_i_sSeriesPP, callaza_i_sGroupedPP == "Y", out callaza_l_sOutputFile))
                    {
                        callaza_i_sErrMsg = CALLAZA_Lang.CALLAZA_m_GetErrMsgForm(callaza_i_clsAddOn.CALLAZA_p_AddOnCode, callaza_i_sFormName, "CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE_02");
                        CALLAZA_p_SboApplication.StatusBar.SetText(callaza_i_sErrMsg.Replace("%par1%", callaza_l_sOutputFile), BoMessageTime.bmt_Medium, BoStatusBarMessageType.smt_Success);
                        CALLAZA_m_Zobraz("CALLAZA_EFile", callaza_l_sOutputFile);
                    }
                    break;
            }
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }

        /// <summary>Shows a value in an item of the form (once the form is there).</summary>
        private void CALLAZA_m_Zobraz(string callaza_a_sItemUID, string callaza_a_sValue)
        {
            if (CALLAZA_p_SboForm == null) return;
            CALLAZA_p_Items[callaza_a_sItemUID].CALLAZA_p_Value = callaza_a_sValue;
        }
    }
}
