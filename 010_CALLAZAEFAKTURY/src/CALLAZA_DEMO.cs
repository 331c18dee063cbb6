// The segment's demo mode (the project's own class, absent from the first commit, written from its
// callers). CALLAZA_AddOn.CALLAZA_m_UseDemoSetting switches it on when the licence does not verify.
// In demo mode CALLAZA_SAPMENU creates only the menu entries without a module (no module of the
// segment's module resource and no menu entry has the demo flag Y), and every action of the menu
// and of the hook on the client's forms asks CALLAZA_m_CheckDemo first: without a licence the
// e-post module (EPOST: receiving, sending, validating, status), on which they all work, may not be
// tried, so each action is refused with its message and does nothing.
using System;
using CALLAZA.Base;

namespace CALLAZA.EFAKTURY
{
    public static class CALLAZA_DEMO
    {
        /// <summary>The module the segment's actions work on (Lib Api.Licencie.c_sEpost).</summary>
        private const string c_sModulEpost = "EPOST";

        private static bool callaza_i_bUseDemo;

        /// <summary>The segment runs in demo mode (no licence verified).</summary>
        public static bool CALLAZA_p_UseDemo
        {
            get { return callaza_i_bUseDemo; }
            set { callaza_i_bUseDemo = value; }
        }

        /// <summary>
        /// Whether the caller (a menu or a form of the segment) may run its action now: always
        /// outside demo mode; in demo mode while the EPOST module may be tried. False with the
        /// message to show in callaza_a_sMessage.
        /// </summary>
        public static bool CALLAZA_m_CheckDemo(object callaza_a_Caller, CALLAZA_Bussiness callaza_a_clsBussiness, out string callaza_a_sMessage)
        {
            callaza_a_sMessage = "";
            if (!callaza_i_bUseDemo)
            {
                return true;
            }
            if (callaza_a_clsBussiness.CALLAZA_m_IsPermittedModul(c_sModulEpost, false, false))
            {
                return true;
            }
            callaza_a_sMessage = CALLAZA_Lang.CALLAZA_m_GetErrMsgBusiness(callaza_a_clsBussiness.CALLAZA_p_AddOn.CALLAZA_p_AddOnCode, "CALLAZA_DEMO", "CALLAZA_m_CheckDemo_01").Replace("%par1%", c_sModulEpost);
            return false;
        }
    }
}
