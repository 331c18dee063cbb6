// The bank segment's menu: reads its menu file (<menu folder>CALLAZA_BA_Menu.xml, rows level1
// with their level2 rows: id, lng, item, txt) and hangs the entries of the current language under
// the client's modules menu; picking an entry opens the segment's form of that entry.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CALLAZA.Base;

namespace CALLAZA.BANKA
{
    public class CALLAZA_SAPMENU : CALLAZA.Base.Menu.CALLAZA_Menu
    {
        /// <summary>
        /// Unique IDs of the menu entries this class itself added, kept in the order they were
        /// created; unloading removes only these.
        /// </summary>
        private readonly List<string> callaza_i_lstMenus = new List<string>();

        public CALLAZA_SAPMENU(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sMenuName)
            : base(callaza_a_clsAddOn, callaza_a_sMenuName)
        {
        }

        public override void CALLAZA_m_LoadCallazaMenu()
        {
            try
            {
                // The menu is frozen before building and unfrozen in the finally block, so it is
                // not left frozen when the file cannot be read or an entry fails to add.
                CALLAZA_m_FreezeMenu(true);
                SAPbouiCOM.MenuItem callaza_l_sboModuly = CALLAZA_m_GetModuleMenu();
                // A missing or malformed menu file throws here; the exception leaves the method
                // after the menu has been unfrozen.
                XDocument callaza_l_xDoc = XDocument.Load(CALLAZA_p_MenuFileName);
                foreach (XElement callaza_l_xLevel1 in CALLAZA_m_Riadky(callaza_l_xDoc.Root, "level1"))
                {
                    // Each level1 row becomes a popup under the modules menu, and its level2 rows
                    // become string entries inside that popup, so a level2 entry can only exist
                    // under its own level1.
                    SAPbouiCOM.MenuItem callaza_l_sboPopup = CALLAZA_m_Pridaj(callaza_l_sboModuly.SubMenus, callaza_l_xLevel1, SAPbouiCOM.BoMenuType.mt_POPUP);
                    foreach (XElement callaza_l_xLevel2 in CALLAZA_m_Riadky(callaza_l_xLevel1, "level2"))
                    {
                        CALLAZA_m_Pridaj(callaza_l_sboPopup.SubMenus, callaza_l_xLevel2, SAPbouiCOM.BoMenuType.mt_STRING);
                    }
                }
            }
            finally
            {
                CALLAZA_m_FreezeMenu(false);
            }
        }

        public override void CALLAZA_m_UnLoadCallazaMenu()
        {
            SAPbouiCOM.Menus callaza_l_sboMenus = CALLAZA_p_AddOn.CALLAZA_p_SboApplication.Menus;
            // Entries are removed newest first, so the strings inside a popup are removed before
            // the popup they hang under.
            for (int callaza_l_i = callaza_i_lstMenus.Count - 1; callaza_l_i >= 0; callaza_l_i--)
            {
                // The Exists check skips IDs that are already gone, so calling unload twice does
                // not fail.
                if (callaza_l_sboMenus.Exists(callaza_i_lstMenus[callaza_l_i])) callaza_l_sboMenus.RemoveEx(callaza_i_lstMenus[callaza_l_i]);
            }
            // Clearing the list lets a later load register the entries again.
            callaza_i_lstMenus.Clear();
        }

        protected override void CALLAZA_m_MenuEvent_BeforeActionFALSE(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            // The event always bubbles on; this handler only opens a form and never cancels the
            // menu action.
            BubbleEvent = true;
            CALLAZA_AddOn callaza_l_clsAddOn = (CALLAZA_AddOn)CALLAZA_p_AddOn;
            // The handled IDs are the prefix namespace, the add-on code and "_" followed by a form
            // key. For example, prefix "X" and code "BA" give "XBA_", and the ID "XBA_FVPLN" opens
            // CALLAZA_FVPLN.
            string callaza_l_sPrefix = callaza_l_clsAddOn.CALLAZA_p_PrefixNamespace + callaza_l_clsAddOn.CALLAZA_p_AddOnCode + "_";
            // The list check ignores menu IDs that other code owns, and the prefix check keeps
            // Substring from cutting an ID shorter than the prefix.
            if (!callaza_i_lstMenus.Contains(pVal.MenuUID) || !pVal.MenuUID.StartsWith(callaza_l_sPrefix)) return;
            // A suffix other than the two listed falls through the switch, and nothing opens.
            switch (pVal.MenuUID.Substring(callaza_l_sPrefix.Length))
            {
                case "FVPLN":
                    callaza_l_clsAddOn.CALLAZA_m_CreateForm("CALLAZA_FVPLN", callaza_l_clsAddOn);
                    break;
                case "FDPLN":
                    callaza_l_clsAddOn.CALLAZA_m_CreateForm("CALLAZA_FDPLN", callaza_l_clsAddOn);
                    break;
            }
        }

        /// <summary>The rows of a level in the current language, by their id.</summary>
        private static IEnumerable<XElement> CALLAZA_m_Riadky(XElement callaza_a_xRow, string callaza_a_sLevel)
        {
            // Rows whose lng is not the current message language are dropped. A row with no id
            // sorts as 0, and a non-integer id throws FormatException when the sequence is
            // enumerated.
            return callaza_a_xRow.Elements(callaza_a_sLevel)
                .Where(callaza_l_x => (string)callaza_l_x.Element("lng") == CALLAZA_Lang.CALLAZA_p_MessagesLng)
                .OrderBy(callaza_l_x => (int?)callaza_l_x.Element("id") ?? 0);
        }

        /// <summary>
        /// Adds one menu entry from a row, or reuses the entry if the ID already exists, and
        /// returns it so level2 rows can be hung under a level1 popup.
        /// </summary>
        private SAPbouiCOM.MenuItem CALLAZA_m_Pridaj(SAPbouiCOM.Menus callaza_a_sboMenus, XElement callaza_a_xRow, SAPbouiCOM.BoMenuType callaza_a_eType)
        {
            // A row without an item element gets an empty ID.
            string callaza_l_sItem = ((string)callaza_a_xRow.Element("item") ?? "").Trim();
            // An ID that already exists is neither added again nor recorded in callaza_i_lstMenus,
            // so unload leaves menus this class did not create.
            if (!callaza_a_sboMenus.Exists(callaza_l_sItem))
            {
                SAPbouiCOM.MenuCreationParams callaza_l_sboParams = (SAPbouiCOM.MenuCreationParams)CALLAZA_p_AddOn.CALLAZA_p_SboApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams);
                callaza_l_sboParams.Type = callaza_a_eType;
                callaza_l_sboParams.UniqueID = callaza_l_sItem;
                callaza_l_sboParams.String = ((string)callaza_a_xRow.Element("txt") ?? "").Trim();
                callaza_l_sboParams.Enabled = true;
                callaza_a_sboMenus.AddEx(callaza_l_sboParams);
                callaza_i_lstMenus.Add(callaza_l_sItem);
            }
            // The item is fetched by ID whether it was just created or already there.
            return callaza_a_sboMenus.Item(callaza_l_sItem);
        }
    }
}
