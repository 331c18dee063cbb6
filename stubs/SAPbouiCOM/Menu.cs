// Stand-in of the ERP client's UI API (SAPbouiCOM): the menu tree. Menu ids are unique in the
// whole tree, as in the client; Application.Menus reaches any entry by its id.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace SAPbouiCOM
{
    /// <summary>
    /// Keeps the menus as an in-memory tree: each MenuItem holds its children in its own Menus and
    /// a link to its parent. Exists, Add and RemoveEx search depth first from Application.Menus
    /// through m_Najdi, so Add refuses an id used anywhere in the tree. RemoveEx finds the entry
    /// and then removes it from its parent's SubMenus, or from the top list when it has no parent.
    /// Enumeration walks a copy, so entries can be removed during it.
    /// </summary>
    public class MenuCreationParams
    {
        internal MenuCreationParams() { }
        public BoMenuType Type { get; set; } = BoMenuType.mt_STRING;
        public string UniqueID { get; set; } = "";
        public string String { get; set; } = "";
        public bool Enabled { get; set; } = true;
        public int Position { get; set; } = -1;
    }

    public class MenuItem
    {
        internal MenuItem(ApplicationClass a_app, MenuItem a_rodic, string a_sUid, string a_sText, BoMenuType a_eTyp)
        {
            p_Rodic = a_rodic;
            UID = a_sUid;
            String = a_sText;
            Type = a_eTyp;
            SubMenus = new Menus(a_app, this);
        }

        internal MenuItem p_Rodic { get; private set; }

        public string UID { get; private set; }
        public string String { get; set; }
        public BoMenuType Type { get; private set; }
        /// <summary>
        /// Internal here, so an add-on can neither read nor set it, unlike the client's MenuItem,
        /// where Enabled is public.
        /// </summary>
        internal bool Enabled { get; set; } = true;
        public string Image { get; set; } = "";
        public Menus SubMenus { get; private set; }
    }

    /// <summary>The entries under one menu (or, for Application.Menus, the top of the tree).</summary>
    public class Menus : IEnumerable
    {
        private readonly MenuItem _rodic;
        private readonly List<MenuItem> _zoznam = new List<MenuItem>();

        internal Menus(ApplicationClass a_app, MenuItem a_rodic)
        {
            p_App = a_app;
            _rodic = a_rodic;
        }

        internal ApplicationClass p_App { get; private set; }

        public int Count { get { return _zoznam.Count; } }

        /// <summary>True when the id is anywhere in the client's menus.</summary>
        public bool Exists(string UniqueID)
        {
            return p_App.Menus.m_Najdi(UniqueID) != null;
        }

        /// <summary>By position under this menu, or by id (Application.Menus: anywhere in the tree).</summary>
        public MenuItem Item(object Index)
        {
            if (Index is string)
            {
                MenuItem m = _rodic == null ? m_Najdi((string)Index) : _zoznam.Find(x => x.UID == (string)Index);
                if (m == null) throw new InvalidOperationException("Menu - Not found [" + Index + "]");
                return m;
            }
            int i = Convert.ToInt32(Index, CultureInfo.InvariantCulture);
            if (i < 0 || i >= _zoznam.Count) throw new InvalidOperationException("Menu - Index out of range [" + i + "]");
            return _zoznam[i];
        }

        public MenuItem Add(string UniqueID, string String, BoMenuType Type, int Position)
        {
            if (string.IsNullOrEmpty(UniqueID)) throw new ArgumentException("Menu - empty id");
            if (p_App.Menus.m_Najdi(UniqueID) != null) throw new InvalidOperationException("Menu - Already exists [" + UniqueID + "]");
            MenuItem m = new MenuItem(p_App, _rodic, UniqueID, String ?? "", Type);
            int iPoz = (Position < 0 || Position > _zoznam.Count) ? _zoznam.Count : Position;
            _zoznam.Insert(iPoz, m);
            return m;
        }

        public MenuItem AddEx(MenuCreationParams oParams)
        {
            MenuItem m = Add(oParams.UniqueID, oParams.String, oParams.Type, oParams.Position);
            m.Enabled = oParams.Enabled;
            return m;
        }

        public void Remove(MenuItem oMenuItem)
        {
            if (!_zoznam.Remove(oMenuItem))
            {
                RemoveEx(oMenuItem.UID);
            }
        }

        /// <summary>Removes the entry with this id wherever it is.</summary>
        public void RemoveEx(string UniqueID)
        {
            MenuItem m = p_App.Menus.m_Najdi(UniqueID);
            if (m == null) throw new InvalidOperationException("Menu - Not found [" + UniqueID + "]");
            Menus rodic = m.p_Rodic == null ? p_App.Menus : m.p_Rodic.SubMenus;
            rodic._zoznam.Remove(m);
        }

        internal MenuItem m_Najdi(string a_sUid)
        {
            foreach (MenuItem m in _zoznam)
            {
                if (m.UID == a_sUid) return m;
                MenuItem n = m.SubMenus.m_Najdi(a_sUid);
                if (n != null) return n;
            }
            return null;
        }

        public IEnumerator GetEnumerator() { return _zoznam.ToArray().GetEnumerator(); }
    }
}
