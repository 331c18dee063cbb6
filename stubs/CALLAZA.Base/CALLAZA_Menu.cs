// Replacement of the maker's add-on framework (CALLAZA.Base.Menu): the base of a segment's menu.
// The segment's menu object reads its menu file and builds its entries itself; the base gives it
// the file and its schema (<menu folder><menu name>.xml / .xsd), the client's modules menu, the
// freezing of the menu while it changes, and the menu events (the add-on hands every menu event
// of the client here).
using System;

namespace CALLAZA.Base.Menu
{
    public class CALLAZA_Menu
    {
        public const string c_sMenuModuly = "43520";
        public const string c_sFormularMenu = "169";

        public CALLAZA_Menu(CALLAZA.Base.AddOn.CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sMenuName)
        {
            CALLAZA_p_AddOn = callaza_a_clsAddOn;
            CALLAZA_p_MenuFileName = callaza_a_clsAddOn.CALLAZA_p_MenuDirectoryPath + callaza_a_sMenuName + ".xml";
            CALLAZA_p_MenuSchema = callaza_a_clsAddOn.CALLAZA_p_MenuDirectoryPath + callaza_a_sMenuName + ".xsd";
        }

        public CALLAZA.Base.AddOn.CALLAZA_AddOn CALLAZA_p_AddOn { get; private set; }
        public string CALLAZA_p_MenuFileName { get; private set; }
        public string CALLAZA_p_MenuSchema { get; private set; }

        /// <summary>The client's modules menu, under which the segments hang their menus.</summary>
        public SAPbouiCOM.MenuItem CALLAZA_m_GetModuleMenu()
        {
            return CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Menus.Item(c_sMenuModuly);
        }

        /// <summary>Freezes (true) or redraws (false) the client's main menu window, when it is open.</summary>
        public void CALLAZA_m_FreezeMenu(bool callaza_a_bFreeze)
        {
            foreach (SAPbouiCOM.Form f in CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Forms)
            {
                if (f.TypeEx != c_sFormularMenu) continue;
                f.Freeze(callaza_a_bFreeze);
                if (!callaza_a_bFreeze) f.Update();
            }
        }

        #region the segment's menu overrides

        public virtual void CALLAZA_m_SetMenuInfoGroups() { }
        public virtual void CALLAZA_m_LoadCallazaMenu() { }
        public virtual void CALLAZA_m_UnLoadCallazaMenu() { }
        public virtual void CALLAZA_m_LoadCallazaExtendedMenu() { }
        public virtual void CALLAZA_m_UnLoadCallazaExtendedMenu() { }

        protected virtual void CALLAZA_m_MenuEvent_BeforeActionTRUE(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }
        protected virtual void CALLAZA_m_MenuEvent_BeforeActionFALSE(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent) { BubbleEvent = true; }

        #endregion

        internal void m_Udalost(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            if (pVal.BeforeAction) CALLAZA_m_MenuEvent_BeforeActionTRUE(ref pVal, out BubbleEvent);
            else CALLAZA_m_MenuEvent_BeforeActionFALSE(ref pVal, out BubbleEvent);
        }
    }
}
