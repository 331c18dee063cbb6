// The parent form of the sort definitions (CALLAZA_FDSRTT keeps them per the type of this form):
// its button CALLAZA_BSRTT opens them, and CALLAZA_FDSRTT reports back through the three flags
// (opened; closed after a change; closed without one).
using System;
using SAPbouiCOM;

namespace CALLAZA.BANKA
{
    public class CALLAZA_FDPLN : CALLAZA.Base.Form.CALLAZA_Form
    {
        private CALLAZA_AddOn callaza_i_clsAddOn;
        private bool callaza_i_bActivatedSRTT;
        private bool callaza_i_bSelectedSRTT;
        private bool callaza_i_bCanceledSRTT;

        public CALLAZA_FDPLN(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sFormName, object callaza_a_ParentObject)
            : base(callaza_a_clsAddOn, callaza_a_sFormName, callaza_a_ParentObject)
        {
            callaza_i_sFormName = "CALLAZA_FDPLN";
            callaza_i_clsAddOn = callaza_a_clsAddOn;
        }

        public CALLAZA_AddOn CALLAZA_p_AddOn { get { return callaza_i_clsAddOn; } }

        /// <summary>The sort definitions are open for this form.</summary>
        public bool CALLAZA_p_ActivatedSRTT { get { return callaza_i_bActivatedSRTT; } set { callaza_i_bActivatedSRTT = value; } }
        /// <summary>The sort definitions closed after a change.</summary>
        public bool CALLAZA_p_SelectedSRTT { get { return callaza_i_bSelectedSRTT; } set { callaza_i_bSelectedSRTT = value; } }
        /// <summary>The sort definitions closed without a change.</summary>
        public bool CALLAZA_p_CanceledSRTT { get { return callaza_i_bCanceledSRTT; } set { callaza_i_bCanceledSRTT = value; } }

        protected override void CALLAZA_m_FormLoadEvent()
        {
            CALLAZA_m_SwitchToolBarIcons(false, false, false, false, false, false);
            base.CALLAZA_m_FormLoadEvent();
        }

        protected override void CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref ItemEvent pVal, out bool BubbleEvent)
        {
            if (pVal.ItemUID == "CALLAZA_BSRTT")
            {
                callaza_i_bActivatedSRTT = true;
                callaza_i_bSelectedSRTT = false;
                callaza_i_bCanceledSRTT = false;
                CALLAZA_p_AddOn.CALLAZA_m_CreateForm("CALLAZA_FDSRTT", this);
            }
            base.CALLAZA_m_ITEM_PRESSED_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
    }
}
