// Stand-in of the ERP client's UI API (SAPbouiCOM): reading forms from the client's form XML
// (FormCreationParams.XmlData) and writing a form back (GetAsXML).
// It reads the parts of the format a form definition uses: the form's attributes, user and
// database data sources, items with their specific part (caption, valid values, data binding,
// check box values, matrix columns) and choose-from-lists.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace SAPbouiCOM
{
    internal static class FormXml
    {
        /// <summary>Loads the one form of a form XML, with the id and type given by the caller when set.</summary>
        internal static Form m_NacitajFormular(ApplicationClass a_app, string a_sXml, string a_sUid, string a_sTyp)
        {
            XDocument doc = XDocument.Parse(a_sXml);
            XElement xForm = doc.Descendants().FirstOrDefault(e => m_Je(e, "form"));
            if (xForm == null) throw new InvalidOperationException("Form XML without a form element");
            return m_Formular(a_app, xForm, a_sUid, a_sTyp);
        }

        private static Form m_Formular(ApplicationClass a_app, XElement a_x, string a_sUid, string a_sTyp)
        {
            string sUid = !string.IsNullOrEmpty(a_sUid) ? a_sUid : m_Atr(a_x, "uid");
            if (sUid == "") sUid = a_app.m_NoveUid();
            string sTyp = !string.IsNullOrEmpty(a_sTyp) ? a_sTyp : m_Atr(a_x, "FormType");
            if (sTyp == "") sTyp = m_Atr(a_x, "appformnumber");
            Form f = a_app.Forms.m_Pridaj(sUid, sTyp, m_Atr(a_x, "title"), false);
            f.Left = m_Cislo(a_x, "left", 0);
            f.Top = m_Cislo(a_x, "top", 0);
            f.Width = m_Cislo(a_x, "width", f.Width);
            f.Height = m_Cislo(a_x, "height", f.Height);
            if (m_Atr(a_x, "client_width") != "") f.ClientWidth = m_Cislo(a_x, "client_width", f.ClientWidth);
            if (m_Atr(a_x, "client_height") != "") f.ClientHeight = m_Cislo(a_x, "client_height", f.ClientHeight);
            f.PaneLevel = m_Cislo(a_x, "pane", 0);
            if (m_Atr(a_x, "mode") != "") f.Mode = (BoFormMode)m_Cislo(a_x, "mode", 1);

            XElement xDs = a_x.Elements().FirstOrDefault(e => m_Je(e, "datasources"));
            if (xDs != null)
            {
                foreach (XElement x in m_Pridane(xDs, "dbdatasources")) f.DataSources.DBDataSources.Add(m_Atr(x, "tablename"));
                foreach (XElement x in m_Pridane(xDs, "userdatasources")) f.DataSources.UserDataSources.Add(m_Atr(x, "uid"), (BoDataType)m_Cislo(x, "type", (int)BoDataType.dt_SHORT_TEXT), m_Cislo(x, "size", 0));
                foreach (XElement x in m_Pridane(xDs, "DataTables"))
                {
                    DataTable dt = f.DataSources.DataTables.Add(m_Atr(x, "Uid"));
                    foreach (XElement c in x.Descendants().Where(e => m_Je(e, "Column")))
                    {
                        dt.Columns.Add(m_Atr(c, "Uid"), (BoFieldsType)m_Cislo(c, "Type", (int)BoFieldsType.ft_AlphaNumeric), m_Cislo(c, "MaxLength", 0));
                    }
                }
            }

            XElement xCfl = a_x.Elements().FirstOrDefault(e => m_Je(e, "ChooseFromListCollection"));
            if (xCfl != null)
            {
                foreach (XElement x in xCfl.Descendants().Where(e => m_Je(e, "ChooseFromList")))
                {
                    // Only UniqueID is read from the XML, so ObjectType, MultiSelection and the
                    // list's conditions in the element are dropped here, unlike the client, which
                    // builds the list from them.
                    ChooseFromListCreationParams p = new ChooseFromListCreationParams();
                    p.UniqueID = m_Atr(x, "UniqueID");
                    f.ChooseFromLists.Add(p);
                }
            }

            XElement xItems = a_x.Elements().FirstOrDefault(e => m_Je(e, "items"));
            if (xItems != null)
            {
                foreach (XElement x in m_Pridane(xItems, null)) m_Polozka(f, x);
            }
            if (m_Atr(a_x, "visible") == "1") f.Visible = true;
            a_app.Forms.m_Nacitany(f);
            return f;
        }

        private static void m_Polozka(Form a_f, XElement a_x)
        {
            Item it = a_f.Items.Add(m_Atr(a_x, "uid"), (BoFormItemTypes)m_Cislo(a_x, "type", (int)BoFormItemTypes.it_STATIC));
            it.Left = m_Cislo(a_x, "left", 0);
            it.Top = m_Cislo(a_x, "top", 0);
            it.Width = m_Cislo(a_x, "width", it.Width);
            it.Height = m_Cislo(a_x, "height", it.Height);
            it.Visible = m_Atr(a_x, "visible") != "0";
            it.Enabled = m_Atr(a_x, "enabled") != "0";
            it.FromPane = m_Cislo(a_x, "from_pane", 0);
            it.ToPane = m_Cislo(a_x, "to_pane", 0);
            it.LinkTo = m_Atr(a_x, "linkto");
            it.AffectsFormMode = m_Atr(a_x, "AffectsFormMode") != "0";

            XElement xSpec = a_x.Elements().FirstOrDefault(e => m_Je(e, "specific")) ?? new XElement("specific");
            XElement xBind = xSpec.Elements().FirstOrDefault(e => m_Je(e, "databind")) ?? a_x.Elements().FirstOrDefault(e => m_Je(e, "databind"));
            string sCaption = m_Atr(xSpec, "caption");
            object spec = it.Specific;
            if (spec is EditText) m_Vazba(((EditText)spec).DataBind, xBind);
            else if (spec is ComboBox)
            {
                ComboBox cb = (ComboBox)spec;
                m_Vazba(cb.DataBind, xBind);
                XElement xVv = xSpec.Elements().FirstOrDefault(e => m_Je(e, "ValidValues"));
                if (xVv != null) foreach (XElement v in m_Pridane(xVv, null)) cb.ValidValues.Add(m_Atr(v, "value"), m_Atr(v, "description"));
            }
            else if (spec is CheckBox)
            {
                CheckBox ch = (CheckBox)spec;
                ch.Caption = sCaption;
                if (m_Atr(xSpec, "ValOn") != "") ch.ValOn = m_Atr(xSpec, "ValOn");
                if (m_Atr(xSpec, "ValOff") != "") ch.ValOff = m_Atr(xSpec, "ValOff");
                m_Vazba(ch.DataBind, xBind);
            }
            else if (spec is Button) ((Button)spec).Caption = sCaption;
            else if (spec is StaticText) ((StaticText)spec).Caption = sCaption;
            else if (spec is Folder) ((Folder)spec).Caption = sCaption;
            else if (spec is Matrix)
            {
                Matrix mx = (Matrix)spec;
                if (m_Atr(xSpec, "SelectionMode") != "") mx.SelectionMode = (BoMatrixSelect)m_Cislo(xSpec, "SelectionMode", (int)BoMatrixSelect.ms_Auto);
                XElement xCols = xSpec.Elements().FirstOrDefault(e => m_Je(e, "columns"));
                if (xCols != null)
                {
                    foreach (XElement c in m_Pridane(xCols, null))
                    {
                        Column col = mx.Columns.Add(m_Atr(c, "uid"), (BoFormItemTypes)m_Cislo(c, "type", (int)BoFormItemTypes.it_EDIT));
                        col.Visible = m_Atr(c, "visible") != "0";
                        col.Editable = m_Atr(c, "editable") != "0";
                        if (m_Atr(c, "val_on") != "") col.ValOn = m_Atr(c, "val_on");
                        if (m_Atr(c, "val_off") != "") col.ValOff = m_Atr(c, "val_off");
                        m_Vazba(col.DataBind, c.Elements().FirstOrDefault(e => m_Je(e, "databind")));
                    }
                }
            }
            else if (spec is Grid)
            {
                string sDt = m_Atr(xSpec, "DataTable");
                if (sDt == "") sDt = m_Atr(xSpec.Elements().FirstOrDefault(e => m_Je(e, "GridSetting")) ?? xSpec, "DataTable");
                if (sDt != "") ((Grid)spec).DataTable = a_f.DataSources.DataTables.Item(sDt);
            }
        }

        private static void m_Vazba(DataBind a_vazba, XElement a_x)
        {
            if (a_x == null) return;
            a_vazba.SetBound(m_Atr(a_x, "databound") == "1", m_Atr(a_x, "table"), m_Atr(a_x, "alias"));
        }

        /// <summary>The children of the add actions under a section (or under the element itself).</summary>
        private static IEnumerable<XElement> m_Pridane(XElement a_x, string a_sSekcia)
        {
            XElement xSekcia = a_sSekcia == null ? a_x : a_x.Elements().FirstOrDefault(e => m_Je(e, a_sSekcia));
            if (xSekcia == null) yield break;
            foreach (XElement xAkcia in xSekcia.Elements().Where(e => m_Je(e, "action")))
            {
                // Actions whose type is set to anything other than add are skipped with all their
                // children in this stub, while the client also applies update actions from form
                // XML.
                if (m_Atr(xAkcia, "type") != "" && m_Atr(xAkcia, "type") != "add") continue;
                foreach (XElement x in xAkcia.Elements()) yield return x;
            }
        }

        private static bool m_Je(XElement a_x, string a_sMeno)
        {
            return string.Equals(a_x.Name.LocalName, a_sMeno, StringComparison.OrdinalIgnoreCase);
        }

        private static string m_Atr(XElement a_x, string a_sMeno)
        {
            if (a_x == null) return "";
            XAttribute a = a_x.Attributes().FirstOrDefault(x => string.Equals(x.Name.LocalName, a_sMeno, StringComparison.OrdinalIgnoreCase));
            return a == null ? "" : a.Value;
        }

        private static int m_Cislo(XElement a_x, string a_sMeno, int a_iPredvolene)
        {
            int i;
            return int.TryParse(m_Atr(a_x, a_sMeno), NumberStyles.Integer, CultureInfo.InvariantCulture, out i) ? i : a_iPredvolene;
        }

        /// <summary>The form in the same format, with the current values of its items.</summary>
        internal static string m_Zapis(Form a_f)
        {
            XElement xItems = new XElement("items");
            XElement xAkcia = new XElement("action", new XAttribute("type", "add"));
            xItems.Add(xAkcia);
            foreach (Item it in a_f.Items)
            {
                XElement xSpec = new XElement("specific");
                object spec = it.Specific;
                if (spec is EditText) xSpec.Add(new XAttribute("value", ((EditText)spec).Value));
                else if (spec is ComboBox) xSpec.Add(new XAttribute("value", it.m_Hodnota()));
                else if (spec is CheckBox) xSpec.Add(new XAttribute("caption", ((CheckBox)spec).Caption), new XAttribute("value", it.m_Hodnota()));
                else if (spec is Button) xSpec.Add(new XAttribute("caption", ((Button)spec).Caption));
                else if (spec is StaticText) xSpec.Add(new XAttribute("caption", ((StaticText)spec).Caption));
                else if (spec is Folder) xSpec.Add(new XAttribute("caption", ((Folder)spec).Caption));
                xAkcia.Add(new XElement("item",
                    new XAttribute("uid", it.UniqueID), new XAttribute("type", (int)it.Type),
                    new XAttribute("left", it.Left), new XAttribute("top", it.Top), new XAttribute("width", it.Width), new XAttribute("height", it.Height),
                    new XAttribute("visible", it.Visible ? "1" : "0"), new XAttribute("enabled", it.Enabled ? "1" : "0"),
                    new XAttribute("from_pane", it.FromPane), new XAttribute("to_pane", it.ToPane), xSpec));
            }
            // The written form holds only its attributes and items, with no data sources,
            // choose-from-lists, matrix columns or data bindings, unlike the client's GetAsXML,
            // which writes the whole form definition.
            XElement xForm = new XElement("form",
                new XAttribute("uid", a_f.UniqueID), new XAttribute("FormType", a_f.TypeEx), new XAttribute("title", a_f.Title ?? ""),
                new XAttribute("mode", (int)a_f.Mode), new XAttribute("pane", a_f.PaneLevel),
                new XAttribute("left", a_f.Left), new XAttribute("top", a_f.Top), new XAttribute("width", a_f.Width), new XAttribute("height", a_f.Height),
                xItems);
            return new XDocument(new XElement("Application", new XElement("forms", new XElement("action", new XAttribute("type", "add"), xForm)))).ToString();
        }
    }
}
