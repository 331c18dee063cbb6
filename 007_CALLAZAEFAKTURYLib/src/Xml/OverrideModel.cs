using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Akcia pravidla (@CALLAZA_FEXTSPP1.U_CALLAZA_AKCIA).
    /// </summary>
    public enum OverrideAction
    {
        /// <summary>SET - zapise hodnotu, chybajuci ciel vytvori.</summary>
        Set,
        /// <summary>Ta ista akcia ako Set: aplikator pri nej vytvara chybajuci ciel a repozitar cita "SET" ako Set.</summary>
        Replace = Set,
        /// <summary>ADD - vzdy novy element.</summary>
        Add,
        /// <summary>DEL - zmaze element.</summary>
        Delete,
        /// <summary>ATTR - atribut elementu.</summary>
        Attribute,
        /// <summary>FRAG - vnutorne XML elementu.</summary>
        Fragment,
        /// <summary>PROP - jedna cac:AdditionalItemProperty.</summary>
        Prop,
        /// <summary>PROPS - viac cac:AdditionalItemProperty z riadkoveho SQL.</summary>
        Props,
        /// <summary>ATT - priloha.</summary>
        Attachment,
        /// <summary>APP - pripoji riadok k textu.</summary>
        Append
    }

    /// <summary>
    /// Zdroj hodnoty pravidla (@CALLAZA_FEXTSPP1.U_CALLAZA_ZDROJ).
    /// </summary>
    public enum ValueSource
    {
        /// <summary>C - konstanta.</summary>
        Constant,
        /// <summary>F - pole tabulky SAP.</summary>
        SapField,
        /// <summary>S - SQL s jednou hodnotou.</summary>
        Sql,
        /// <summary>R - SQL s hodnotou pre kazdy riadok dokladu.</summary>
        SqlRiadky,
        /// <summary>X - XPath v samotnom doklade.</summary>
        XmlValue,
        /// <summary>P - cesta k suboru.</summary>
        FilePath,
        /// <summary>A - priloha.</summary>
        Attachment
    }

    /// <summary>
    /// Typ kluca sady pravidiel (@CALLAZA_FEXTSPP.U_CALLAZA_KLUCTYP).
    /// </summary>
    public enum RuleKeyType
    {
        All,
        CardCode,
        VatId,
        CompanyId,
        Endpoint,
        Group,
        List
    }

    /// <summary>
    /// Poradie deti rodica podla schemy - kam sa vklada novy element.
    /// </summary>
    public interface ISequenceProvider
    {
        /// <summary>Poradie dietata u rodica (posledny krok cesty), -1 ked sa nevie.</summary>
        int m_IndexOf(string a_sParentPath, string a_sElementName);

        /// <summary>True, ked rodica pozna.</summary>
        bool m_Knows(string a_sParentName);
    }

    /// <summary>
    /// Zdroj priloh dokladu pre sadu pravidiel.
    /// </summary>
    public interface IAttachmentSource
    {
        IList<AttachmentItem> m_Collect(OverrideRuleSet a_set);

        IList<string> p_Warnings { get; }
    }

    /// <summary>
    /// Sada pravidiel (@CALLAZA_FEXTSPP).
    /// </summary>
    public class OverrideRuleSet
    {
        public OverrideRuleSet()
        {
            p_Rules = new List<OverrideRule>();
            p_Active = true;
        }

        public int p_Id { get; set; }
        public string p_Code { get; set; }
        public string p_Name { get; set; }
        public RuleKeyType p_KeyType { get; set; }
        public string p_Key { get; set; }
        public string p_ObjType { get; set; }
        public string p_Format { get; set; }
        public string p_Postman { get; set; }
        public int p_Priority { get; set; }
        public int p_Version { get; set; }
        public bool p_Active { get; set; }
        public bool p_AttachPdf { get; set; }
        public string p_PdfLayout { get; set; }
        /// <summary>Prilohy dokladu: N - ziadne, F - podla oznacenia, A - vsetky.</summary>
        public string p_Attachments { get; set; }
        public int p_MaxMb { get; set; }
        public string p_Note { get; set; }

        public IList<OverrideRule> p_Rules { get; private set; }

        /// <summary>
        /// Peciatka sady do zaznamu o odoslani: kod a verzia, napr. "FA01 v3".
        /// Sada bez kodu sa oznaci svojim ID.
        /// </summary>
        public string m_Stamp()
        {
            string sKod = string.IsNullOrEmpty(p_Code) ? "#" + p_Id.ToString(CultureInfo.InvariantCulture) : p_Code;
            return p_Version > 0 ? sKod + " v" + p_Version.ToString(CultureInfo.InvariantCulture) : sKod;
        }
    }

    /// <summary>
    /// Jedno pravidlo sady (@CALLAZA_FEXTSPP1).
    /// </summary>
    public class OverrideRule
    {
        public OverrideRule()
        {
            p_Active = true;
        }

        public int p_Id { get; set; }
        public int p_SetId { get; set; }
        public int p_Order { get; set; }
        public int p_SequenceIndex { get; set; }
        public OverrideAction p_Action { get; set; }
        /// <summary>Cesta k elementu od korena, napr. "Invoice/cac:AccountingSupplierParty/cac:Party/cbc:EndpointID".</summary>
        public string p_Target { get; set; }
        /// <summary>"1".."n", "*" vsetky, "NEW" novy.</summary>
        public string p_Occurrence { get; set; }
        public string p_AttributeName { get; set; }
        public ValueSource p_Source { get; set; }
        public string p_Value { get; set; }
        public string p_SapTable { get; set; }
        public string p_SapField { get; set; }
        public string p_Format { get; set; }
        public string p_MimeType { get; set; }
        public string p_Condition { get; set; }
        public bool p_Overwrite { get; set; }
        /// <summary>Skupina prevodu v @CALLAZA_FPREV.</summary>
        public string p_Prevodnik { get; set; }
        public bool p_Active { get; set; }
        public string p_Popis { get; set; }
    }

    /// <summary>
    /// Jedna zmena v doklade, ktoru urobilo pravidlo alebo vlozenie prilohy.
    /// </summary>
    public class OverrideChange
    {
        public string p_Target { get; set; }
        /// <summary>Hodnota pred zmenou; null = element nebol.</summary>
        public string p_Before { get; set; }
        /// <summary>Hodnota po zmene; null = element sa zmazal.</summary>
        public string p_After { get; set; }
        public string p_Rule { get; set; }
        public OverrideAction p_Action { get; set; }
        /// <summary>Element vznikol az tymto pravidlom.</summary>
        public bool p_Created { get; set; }
    }

    /// <summary>
    /// Vysledok aplikacie sad na doklad.
    /// </summary>
    public class OverrideResult
    {
        public OverrideResult()
        {
            p_Warnings = new List<string>();
            p_Stamps = new List<string>();
            p_Changes = new List<OverrideChange>();
        }

        public string p_Xml { get; set; }
        public IList<string> p_Warnings { get; private set; }
        /// <summary>Peciatky aplikovanych sad v poradi aplikacie.</summary>
        public IList<string> p_Stamps { get; private set; }
        public IList<OverrideChange> p_Changes { get; private set; }

        /// <summary>Peciatky sad oddelene ciarkou; bez sady prazdny retazec.</summary>
        public string m_StampsText()
        {
            StringBuilder sb = new StringBuilder();
            foreach (string s in p_Stamps)
            {
                if (string.IsNullOrEmpty(s)) { continue; }
                if (sb.Length > 0) { sb.Append(", "); }
                sb.Append(s);
            }
            return sb.ToString();
        }
    }
}
