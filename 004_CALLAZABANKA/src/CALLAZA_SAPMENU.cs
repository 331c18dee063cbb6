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
        private readonly List<string> callaza_i_lstMenus = new List<string>();

        public CALLAZA_SAPMENU(CALLAZA_AddOn callaza_a_clsAddOn, string callaza_a_sMenuName)
            : base(callaza_a_clsAddOn, callaza_a_sMenuName)
        {
        }

        public override void CALLAZA_m_LoadCallazaMenu()
        {
            try
            {
                CALLAZA_m_FreezeMenu(true);
                SAPbouiCOM.MenuItem callaza_l_sboModuly = CALLAZA_m_GetModuleMenu();
                XDocument callaza_l_xDoc = XDocument.Load(CALLAZA_p_MenuFileName);
                foreach (XElement x1 in m_Riadky(callaza_l_xDoc.Root, "level1"))
                {
                    SAPbouiCOM.MenuItem callaza_l_sboPopup = m_Pridaj(callaza_l_sboModuly.SubMenus, x1, SAPbouiCOM.BoMenuType.mt_POPUP);
                    foreach (XElement x2 in m_Riadky(x1, "level2"))
                    {
                        m_Pridaj(callaza_l_sboPopup.SubMenus, x2, SAPbouiCOM.BoMenuType.mt_STRING);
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
            for (int i = callaza_i_lstMenus.Count - 1; i >= 0; i--)
            {
                if (callaza_l_sboMenus.Exists(callaza_i_lstMenus[i])) callaza_l_sboMenus.RemoveEx(callaza_i_lstMenus[i]);
            }
            callaza_i_lstMenus.Clear();
        }

        protected override void CALLAZA_m_MenuEvent_BeforeActionFALSE(ref SAPbouiCOM.MenuEvent pVal, out bool BubbleEvent)
        {
            BubbleEvent = true;
            CALLAZA_AddOn callaza_l_clsAddOn = (CALLAZA_AddOn)CALLAZA_p_AddOn;
            string callaza_l_sPrefix = callaza_l_clsAddOn.CALLAZA_p_PrefixNamespace + callaza_l_clsAddOn.CALLAZA_p_AddOnCode + "_";
            if (!callaza_i_lstMenus.Contains(pVal.MenuUID) || !pVal.MenuUID.StartsWith(callaza_l_sPrefix)) return;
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
        private static IEnumerable<XElement> m_Riadky(XElement a_x, string a_sLevel)
        {
            return a_x.Elements(a_sLevel)
                .Where(x => (string)x.Element("lng") == CALLAZA_Lang.CALLAZA_p_MessagesLng)
                .OrderBy(x => (int?)x.Element("id") ?? 0);
        }

        private SAPbouiCOM.MenuItem m_Pridaj(SAPbouiCOM.Menus a_sboMenus, XElement a_x, SAPbouiCOM.BoMenuType a_eTyp)
        {
            string sItem = ((string)a_x.Element("item") ?? "").Trim();
            if (!a_sboMenus.Exists(sItem))
            {
                SAPbouiCOM.MenuCreationParams p = (SAPbouiCOM.MenuCreationParams)CALLAZA_p_AddOn.CALLAZA_p_SboApplication.CreateObject(SAPbouiCOM.BoCreatableObjectType.cot_MenuCreationParams);
                p.Type = a_eTyp;
                p.UniqueID = sItem;
                p.String = ((string)a_x.Element("txt") ?? "").Trim();
                p.Enabled = true;
                a_sboMenus.AddEx(p);
                callaza_i_lstMenus.Add(sItem);
            }
            return a_sboMenus.Item(sItem);
        }
    }
}
