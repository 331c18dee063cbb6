/*
 * Applies ordered sets of edit rules to a UBL document held as an XML string and returns the
 * edited XML together with change records, warnings and set stamps. The public m_Apply loads the
 * text into an XmlDocument, sorts the sets and their rules, and hands each active rule to
 * m_ApplyRule, which resolves a value through the injected IValueResolver and then finds or
 * creates the target elements with a slash path matched by local name. Elements created along the
 * way are placed in schema order when an ISequenceProvider is given, and new elements that end up
 * empty are removed again. After all rules, file attachments can be embedded as base64 reference
 * blocks under the root. Every failure inside a single rule or attachment is turned into a
 * warning, so one bad rule does not stop the rest.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Xml
{
    /// <summary>
    /// Aplikacia zmien z XML sad na UBL dokument dokladu.
    ///
    /// Zoradenie sad sa robi stale rovnako (priority ASC, potom ID ASC),
    /// aby vysledok bol pri rovnakych datach stale rovnaky.
    ///
    /// Element sa v dokumente hlada podla cesty bez pevneho prefixu -
    /// podla lokalneho mena (local name).
    /// </summary>
    public class OverrideApplier
    {
        /// <summary>
        /// Fallback namespace URIs for the cbc, cac and ext prefixes, used when the document does
        /// not declare these prefixes itself and also pre-registered for XPath lookups.
        /// </summary>
        private const string i_sNsCbc = @"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2";
        private const string i_sNsCac = @"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2";
        private const string i_sNsExt = @"urn:oasis:names:specification:ubl:schema:xsd:CommonExtensionComponents-2";

        /// <summary>
        /// Required source of external values, conditions, converters and formatting; every
        /// value-based action goes through it.
        /// </summary>
        private readonly IValueResolver _resolver;
        /// <summary>
        /// May be null; then new elements and attachments are appended at the end of their parent
        /// instead of being placed by schema position.
        /// </summary>
        private readonly ISequenceProvider _sequence;

        /// <summary>
        /// Only the resolver is checked for null, because m_ApplyRule and m_ResolveValue call it
        /// without further checks, while every use of the sequence provider is guarded.
        /// </summary>
        public OverrideApplier(IValueResolver a_resolver, ISequenceProvider a_sequence)
        {
            if (a_resolver == null)
            {
                throw new ArgumentNullException("a_resolver");
            }

            /* sekvenser je volitelny - bez neho sa zapisuje na koniec rodica */
            _resolver = a_resolver;
            _sequence = a_sequence;
        }

        /// <summary>
        /// Aplikuje vsetky platne sady v poradi (priority ASC, potom ID ASC).
        /// </summary>
        public OverrideResult m_Apply(string a_sXml, IList<OverrideRuleSet> a_lstSets)
        {
            // Same as the three-argument overload with no attachment source, so the attachment
            // step is skipped entirely.
            return m_Apply(a_sXml, a_lstSets, null);
        }

        public OverrideResult m_Apply(string a_sXml, IList<OverrideRuleSet> a_lstSets, IAttachmentSource a_attachments)
        {
            OverrideResult l_result;
            XmlDocument l_doc;
            XmlNamespaceManager l_nsm;
            List<OverrideRuleSet> l_lstSorted;

            // The result starts with the unchanged input XML, so every early return below hands
            // the caller back the original text rather than null.
            l_result = new OverrideResult();
            l_result.p_Xml = a_sXml;

            // Empty input is reported as a warning, while a null or empty set list returns
            // silently with no warning.
            if (string.IsNullOrEmpty(a_sXml))
            {
                l_result.p_Warnings.Add("Vstupne XML je prazdne - neaplikovalo sa nic.");
                return l_result;
            }

            if (a_lstSets == null || a_lstSets.Count == 0)
            {
                return l_result;
            }

            // Whitespace is preserved so the output keeps the original formatting and so
            // m_ZistiOdsadenie can later detect the indentation of the root's children.
            l_doc = new XmlDocument();
            l_doc.PreserveWhitespace = true;
            try
            {
                // A document that does not parse ends the run with a warning and the original
                // text; no rule is attempted.
                l_doc.LoadXml(a_sXml);
            }
            catch (XmlException l_err)
            {
                l_result.p_Warnings.Add("XML sa nepodarilo nacitat: " + l_err.Message);
                return l_result;
            }

            // Built once per document and shared by every rule whose value comes from an XPath
            // expression.
            l_nsm = m_BuildNamespaces(l_doc);

            // The caller's list is copied before sorting so its order is left untouched. Example:
            // sets with (priority 2, ID 5), (1, 9), (1, 3) are applied as (1, 3), (1, 9), (2, 5),
            // so equal priorities still give a repeatable order.
            l_lstSorted = new List<OverrideRuleSet>(a_lstSets);
            l_lstSorted.Sort(delegate(OverrideRuleSet a, OverrideRuleSet b)
            {
                int l_cmp = a.p_Priority.CompareTo(b.p_Priority);
                if (l_cmp == 0)
                {
                    return a.p_Id.CompareTo(b.p_Id);
                }
                return l_cmp;
            });

            // Later sets run on the output of earlier ones, so a set with a higher priority number
            // sees, and can overwrite, what lower ones wrote.
            foreach (OverrideRuleSet l_set in l_lstSorted)
            {
                if (!l_set.p_Active)
                {
                    continue;
                }

                // A stamp is recorded only for active sets, even if none of their rules ends up
                // changing anything.
                l_result.p_Stamps.Add(l_set.m_Stamp());

                // Rules inside a set are sorted the same way, by p_Order and then by ID, on a copy
                // of the set's list.
                List<OverrideRule> l_lstRules = new List<OverrideRule>(l_set.p_Rules);
                l_lstRules.Sort(delegate(OverrideRule a, OverrideRule b)
                {
                    int l_cmp = a.p_Order.CompareTo(b.p_Order);
                    if (l_cmp == 0)
                    {
                        return a.p_Id.CompareTo(b.p_Id);
                    }
                    return l_cmp;
                });

                foreach (OverrideRule l_rule in l_lstRules)
                {
                    if (!l_rule.p_Active)
                    {
                        continue;
                    }

                    // Any exception from one rule, for example an invalid XPath or a malformed
                    // fragment, becomes a warning prefixed with the set code and rule order, and
                    // the loop continues with the next rule.
                    try
                    {
                        m_ApplyRule(l_doc, l_nsm, l_set, l_rule, l_result);
                    }
                    catch (Exception l_err)
                    {
                        l_result.p_Warnings.Add(m_RuleName(l_set, l_rule) + ": " + l_err.Message);
                    }
                }
            }

            // Attachments run after all rules and use the sorted list, so "last" in
            // m_ApplyAttachments means the active set with the highest priority and ID.
            if (a_attachments != null)
            {
                m_ApplyAttachments(l_doc, l_lstSorted, a_attachments, l_result);
            }

            // OuterXml is written back only after every rule and attachment step, so the result
            // always reflects the whole run.
            l_result.p_Xml = l_doc.OuterXml;
            return l_result;
        }

        /// <summary>
        /// Prilohy k dokladu (Peppol BIS / UBL ustalena prax).
        ///
        /// Priloha je cac:AdditionalDocumentReference s base64 (EmbeddedDocumentBinaryObject).
        /// Pouzije sa posledna aktivna sada, ktora prilohy vyzaduje:
        ///  - cbc:ID = nazov suboru
        ///  - cbc:DocumentDescription = popis             (volitelne)
        ///  - cac:Attachment / cbc:EmbeddedDocumentBinaryObject
        ///      mimeCode a filename podla prilohy, text = base64
        ///
        /// Miesto vlozenia sa berie zo schemy cez ISequenceProvider (m_IndexOf); bez neho
        /// sa priloha vlozi na koniec korena.
        /// </summary>
        private void m_ApplyAttachments(
              XmlDocument a_doc
            , List<OverrideRuleSet> a_lstSets
            , IAttachmentSource a_src
            , OverrideResult a_res)
        {
            // Walks the sorted sets from the end and takes the first active one that asks for
            // attachments, either by its PDF flag or by p_Attachments being "F" or "A" in any
            // letter case; all other sets are ignored for attachments.
            OverrideRuleSet l_set = null;
            for (int i = a_lstSets.Count - 1; i >= 0; i--)
            {
                OverrideRuleSet l_c = a_lstSets[i];
                if (!l_c.p_Active)
                {
                    continue;
                }
                if (l_c.p_AttachPdf
                    || "F".Equals(l_c.p_Attachments, StringComparison.OrdinalIgnoreCase)
                    || "A".Equals(l_c.p_Attachments, StringComparison.OrdinalIgnoreCase))
                {
                    l_set = l_c;
                    break;
                }
            }
            if (l_set == null)
            {
                return;
            }

            IList<AttachmentItem> l_items;
            try
            {
                // The attachment source decides which files belong to the chosen set; if it
                // throws, the whole attachment step ends with one warning.
                l_items = a_src.m_Collect(l_set);
            }
            catch (Exception l_err)
            {
                a_res.p_Warnings.Add("Prilohy: " + l_err.Message);
                return;
            }
            // Warnings collected by the source are copied even when it returns no items.
            foreach (string l_sWarn in a_src.p_Warnings)
            {
                a_res.p_Warnings.Add(l_sWarn);
            }

            if (l_items == null || l_items.Count == 0)
            {
                return;
            }

            // The root's local name is the context under which the sequence provider is asked for
            // the attachment's position.
            XmlElement l_root = a_doc.DocumentElement;
            string l_rootLocal = l_root.LocalName;
            foreach (AttachmentItem l_it in l_items)
            {
                try
                {
                    m_InsertAttachment(a_doc, l_root, l_rootLocal, l_it);
                    OverrideChange l_ch = new OverrideChange();
                    l_ch.p_Target = "cac:AdditionalDocumentReference";
                    l_ch.p_Before = null;
                    // The change record shows size in whole kilobytes by integer division, so a
                    // 1500-byte file is reported as 1 kB and anything under 1024 bytes as 0 kB.
                    l_ch.p_After = l_it.p_FileName + " (" + l_it.p_MimeType + ", " + (l_it.p_Size / 1024) + " kB)";
                    l_ch.p_Rule = "sada " + l_set.p_Code + (l_it.p_IsInvoicePdf ? ", PDF faktury" : ", priloha dokladu");
                    l_ch.p_Action = OverrideAction.Attachment;
                    l_ch.p_Created = true;
                    a_res.p_Changes.Add(l_ch);
                }
                catch (Exception l_err)
                {
                    a_res.p_Warnings.Add("Prilohu '" + l_it.p_FileName + "' sa nepodarilo vlozit: " + l_err.Message);
                }
            }
        }

        /// <summary>
        /// Reads the whole file into memory, builds one AdditionalDocumentReference block with
        /// optional indentation whitespace and inserts it under the root; a read error propagates
        /// to m_ApplyAttachments, which turns it into a warning for that file only.
        /// </summary>
        private void m_InsertAttachment(
              XmlDocument a_doc
            , XmlElement a_root
            , string a_sRootName
            , AttachmentItem a_it)
        {
            string l_sB64 = Convert.ToBase64String(System.IO.File.ReadAllBytes(a_it.p_FullPath));
            // The prefixes declared on the root win over the fixed UBL URIs, so the new elements
            // share the document's own namespaces.
            string l_nsCac = m_NsByPrefix(a_doc, "cac", i_sNsCac);
            string l_nsCbc = m_NsByPrefix(a_doc, "cbc", i_sNsCbc);

            // Formatting is copied only when the root already has indented children; for a
            // document on one line no whitespace nodes are added at all.
            string l_sOdsadenie = m_ZistiOdsadenie(a_root);
            bool l_bFormat = l_sOdsadenie != null;
            // Example: root children indented with "\n  " give l_sOdsadenie "  ", so the block's
            // own line gets "\n  ", its children "\n    " and the binary object "\n      ". If the
            // detected indentation is empty, a two-space step is used for the nested levels.
            string l_sStep = string.IsNullOrEmpty(l_sOdsadenie) ? "  " : l_sOdsadenie;
            string l_sInd = l_bFormat ? ("\n" + l_sOdsadenie) : null;
            string l_sIn2 = l_bFormat ? (l_sInd + l_sStep) : null;
            string l_sIn3 = l_bFormat ? (l_sIn2 + l_sStep) : null;

            // Child order inside the block is ID, optional DocumentDescription, then Attachment,
            // each preceded by its indentation node when formatting is on.
            XmlElement l_adr = a_doc.CreateElement("cac", "AdditionalDocumentReference", l_nsCac);

            XmlElement l_id = a_doc.CreateElement("cbc", "ID", l_nsCbc);
            l_id.InnerText = a_it.p_FileName;
            if (l_bFormat) { l_adr.AppendChild(a_doc.CreateWhitespace(l_sIn2)); }
            l_adr.AppendChild(l_id);

            if (!string.IsNullOrEmpty(a_it.p_Description))
            {
                XmlElement l_dd = a_doc.CreateElement("cbc", "DocumentDescription", l_nsCbc);
                l_dd.InnerText = a_it.p_Description;
                if (l_bFormat) { l_adr.AppendChild(a_doc.CreateWhitespace(l_sIn2)); }
                l_adr.AppendChild(l_dd);
            }

            XmlElement l_att = a_doc.CreateElement("cac", "Attachment", l_nsCac);
            XmlElement l_bin = a_doc.CreateElement("cbc", "EmbeddedDocumentBinaryObject", l_nsCbc);
            l_bin.SetAttribute("mimeCode", a_it.p_MimeType);
            l_bin.SetAttribute("filename", a_it.p_FileName);
            l_bin.InnerText = l_sB64;
            if (l_bFormat) { l_att.AppendChild(a_doc.CreateWhitespace(l_sIn3)); }
            l_att.AppendChild(l_bin);
            if (l_bFormat) { l_att.AppendChild(a_doc.CreateWhitespace(l_sIn2)); }

            if (l_bFormat) { l_adr.AppendChild(a_doc.CreateWhitespace(l_sIn2)); }
            l_adr.AppendChild(l_att);
            if (l_bFormat) { l_adr.AppendChild(a_doc.CreateWhitespace(l_sInd)); }

            /* Poradie v UBL: miesto vlozenia zo schemy - priloha ide pred prvy
             * element, ktory ma v sekvencii vyssie poradie. */
            XmlNode l_ins = null;
            // The block goes before the first element child of the root whose sequence index is
            // greater than that of AdditionalDocumentReference; children the provider does not
            // know return a negative index and are never chosen as the insertion point.
            if (_sequence != null)
            {
                int l_iIdx = _sequence.m_IndexOf(a_sRootName, "cac:AdditionalDocumentReference");
                if (l_iIdx >= 0)
                {
                    foreach (XmlNode l_c in a_root.ChildNodes)
                    {
                        XmlElement l_el = l_c as XmlElement;
                        if (l_el == null)
                        {
                            continue;
                        }
                        string l_sName = string.IsNullOrEmpty(l_el.Prefix) ? l_el.LocalName : (l_el.Prefix + ":" + l_el.LocalName);
                        // Element names are rebuilt as prefix plus local name so they can be
                        // compared with the qualified names the sequence provider is queried with.
                        if (_sequence.m_IndexOf(a_sRootName, l_sName) > l_iIdx)
                        {
                            l_ins = l_c;
                            break;
                        }
                    }
                }
            }

            if (l_ins != null)
            {
                a_root.InsertBefore(l_adr, l_ins);
                // The indentation that already stood before l_ins now stands before the new block,
                // so one more indentation node is put between the block and l_ins to keep each
                // element on its own line.
                if (l_bFormat) { a_root.InsertBefore(a_doc.CreateWhitespace(l_sInd), l_ins); }
                return;
            }

            /* bez miesta zo schemy: na koniec korena, pred zaverecne odsadenie */
            XmlNode l_last = a_root.LastChild;
            // With no schema position, a trailing whitespace node holds the closing indentation of
            // the root; inserting before it keeps the closing tag on its own line.
            if (l_bFormat && l_last != null && m_JeBiele(l_last))
            {
                a_root.InsertBefore(l_adr, l_last);
                // The new indentation is inserted before the block, after the previous last
                // child's content, so the block starts on a fresh indented line.
                a_root.InsertBefore(a_doc.CreateWhitespace(l_sInd), l_adr);
                return;
            }

            // Without a trailing whitespace node, or with formatting off, the block is simply
            // appended at the end of the root.
            if (l_bFormat) { a_root.AppendChild(a_doc.CreateWhitespace(l_sInd)); }
            a_root.AppendChild(l_adr);
        }

        /// <summary>
        /// Both plain and significant whitespace count, since with PreserveWhitespace the document
        /// can contain either type of node.
        /// </summary>
        private static bool m_JeBiele(XmlNode a_nd)
        {
            return a_nd.NodeType == XmlNodeType.Whitespace
                || a_nd.NodeType == XmlNodeType.SignificantWhitespace;
        }

        /// <summary>
        /// Odsadenie deti korena = prvy biely text node s '\n'.
        /// Vrati text za poslednym '\n' (napr "  ") alebo null ak dokument nie je formatovany.
        /// </summary>
        private static string m_ZistiOdsadenie(XmlElement a_root)
        {
            // Only the first whitespace node containing a newline decides the result; whitespace
            // nodes without a newline are skipped.
            foreach (XmlNode l_nd in a_root.ChildNodes)
            {
                if (m_JeBiele(l_nd))
                {
                    string l_s = l_nd.Value;
                    if (!string.IsNullOrEmpty(l_s))
                    {
                        // Text after the last newline is the indentation, so "\n\n    " gives four
                        // spaces and a lone "\n" gives an empty string, which still counts as
                        // formatted.
                        int l_i = l_s.LastIndexOf('\n');
                        if (l_i >= 0)
                        {
                            return l_s.Substring(l_i + 1);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the URI bound to the prefix on the root element, or the given default when the
        /// prefix is not declared there or the document has no root.
        /// </summary>
        private string m_NsByPrefix(XmlDocument a_doc, string a_sPrefix, string a_sDefault)
        {
            string l_s = a_doc.DocumentElement == null ? null : a_doc.DocumentElement.GetNamespaceOfPrefix(a_sPrefix);
            if (!string.IsNullOrEmpty(l_s))
            {
                return l_s;
            }
            return a_sDefault;
        }

        #region XML mapovanie

        /// <summary>
        /// Runs one rule: checks target and condition, resolves the value once for header rules or
        /// per line for row rules, finds or creates the target elements, applies the action to
        /// each, and finally removes new elements that stayed empty. Warnings are added to the
        /// result instead of throwing whenever a precondition fails.
        /// </summary>
        private void m_ApplyRule(
              XmlDocument a_doc
            , XmlNamespaceManager a_nsm
            , OverrideRuleSet a_set
            , OverrideRule a_rule
            , OverrideResult a_res)
        {
            string l_sRuleName = m_RuleName(a_set, a_rule);

            // A rule without a target path is reported and skipped before its condition or value
            // is looked at.
            if (string.IsNullOrEmpty(a_rule.p_Target))
            {
                a_res.p_Warnings.Add(l_sRuleName + ": prazdny ciel.");
                return;
            }

            // Attachment rules are not applied here; attachments are handled only by
            // m_ApplyAttachments after all rules.
            if (a_rule.p_Action == OverrideAction.Attachment)
            {
                /* priloha sa ako pravidlo neaplikuje */
                a_res.p_Warnings.Add(l_sRuleName + ": akcia ATT sa v aplikatore zatial nerobi.");
                return;
            }

            /* podmienka sa overuje PRED zdrojom, inak by pri nesplnenej
             * podmienke vracalo vyhodnotenie zdroja zbytocnu chybu */
            if (!string.IsNullOrEmpty(a_rule.p_Condition))
            {
                if (!_resolver.m_EvaluateCondition(a_rule.p_Condition))
                {
                    return;
                }
            }

            // The path must have at least a root step and one child step, because every lookup and
            // creation below starts from the root and begins at index 1.
            List<PathStep> l_lstPath = m_ParsePath(a_rule.p_Target);
            if (l_lstPath.Count < 2)
            {
                a_res.p_Warnings.Add(l_sRuleName + ": cesta '" + a_rule.p_Target + "' je prilis kratka.");
                return;
            }

            // The first step is checked against the root's local name only, so "Invoice" and
            // "x:Invoice" both match a root named Invoice in any namespace.
            XmlElement l_root = a_doc.DocumentElement;
            if (l_root == null || !m_NameMatches(l_root, l_lstPath[0]))
            {
                a_res.p_Warnings.Add(l_sRuleName + ": koren dokumentu nie je '" + l_lstPath[0].p_Raw + "'.");
                return;
            }

            // "*" selects every occurrence; ADD or "NEW" forces a new element and ignores any
            // number in p_Occurrence.
            bool l_bAll = string.Equals(a_rule.p_Occurrence, "*", StringComparison.Ordinal);
            bool l_bNew = a_rule.p_Action == OverrideAction.Add
                || string.Equals(a_rule.p_Occurrence, "NEW", StringComparison.OrdinalIgnoreCase);

            // The occurrence defaults to 1. A text that does not parse makes TryParse set the
            // value to 0, and that and any negative number are lifted to 1, so "abc" or "-3" both
            // mean the first occurrence.
            int l_iOccurrence = 1;
            if (!l_bAll && !l_bNew && !string.IsNullOrEmpty(a_rule.p_Occurrence))
            {
                int.TryParse(a_rule.p_Occurrence, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_iOccurrence);
            }
            if (l_iOccurrence < 1)
            {
                l_iOccurrence = 1;
            }

            // DELETE never creates anything; with "*" it removes every match, otherwise only the
            // nth match counted over the whole document.
            if (a_rule.p_Action == OverrideAction.Delete)
            {
                // Each removal is recorded with the element's old inner text before the element is
                // detached from its parent.
                List<XmlElement> l_lstDel = m_Find(l_root, l_lstPath, l_bAll ? 0 : l_iOccurrence);
                foreach (XmlElement l_elDel in l_lstDel)
                {
                    OverrideChange l_chDel = new OverrideChange();
                    l_chDel.p_Target = a_rule.p_Target;
                    l_chDel.p_Before = l_elDel.InnerText;
                    l_chDel.p_After = null;
                    l_chDel.p_Rule = l_sRuleName;
                    l_chDel.p_Action = OverrideAction.Delete;
                    a_res.p_Changes.Add(l_chDel);

                    l_elDel.ParentNode.RemoveChild(l_elDel);
                }
                return;
            }

            // Row mode means the value depends on the line each target element belongs to: a SAP
            // field from a table the resolver reports as row-based, or row SQL for any action but
            // PROPS.
            bool l_bRows = (a_rule.p_Source == ValueSource.SapField && _resolver.m_JeRiadkova(a_rule.p_SapTable))
                || (a_rule.p_Source == ValueSource.SqlRiadky && a_rule.p_Action != OverrideAction.Props);
            bool l_bProps = a_rule.p_Action == OverrideAction.Props;

            /* rozsirene SQL (PROPS) vracia viac hodnot naraz: cislo riadka ->
             * [meno; hodnota]. Jednotlive riadky si cislo berie zo svojho riadku
             * v doklade (cbc:ID). */
            IDictionary<string, IList<string[]>> l_lstProps = null;
            if (l_bProps)
            {
                // PROPS fetches all per-line name and value pairs at once, keyed by line number; a
                // null answer ends the rule with a warning.
                l_lstProps = _resolver.m_GetSqlRiadkyViac(a_rule.p_Value);
                if (l_lstProps == null)
                {
                    a_res.p_Warnings.Add(l_sRuleName + ": riadkove hodnoty sa nepodarilo zistit.");
                    return;
                }
            }

            /* hodnota pre hlavicku - riadkova sa riesi pre kazdy riadok zvlast */
            string l_sValue = null;
            // Header rules resolve their value once here, before any element is found or created,
            // so a missing value never leaves a new empty element behind.
            if (!l_bRows && !l_bProps)
            {
                l_sValue = m_ResolveValue(a_doc, a_nsm, a_rule);
                if (l_sValue == null)
                {
                    a_res.p_Warnings.Add(l_sRuleName + ": hodnotu sa nepodarilo zistit - " + m_PopisZdroja(a_rule) + ".");
                    return;
                }
                if (!m_JeHodnota(l_sValue))
                {
                    /* prazdna hodnota nie je chyba - pravidlo sa len neuplatni.
                     * Bez toho by sa element aj tak vytvoril. */
                    return;
                }
            }

            List<XmlElement> l_lstTargets = new List<XmlElement>();
            List<XmlElement> l_lstNovy = new List<XmlElement>();
            bool l_bCreatedByForce = false;

            // NEW and ADD always build a fresh last element, reusing existing intermediate
            // elements along the first matching path.
            if (l_bNew)
            {
                XmlElement l_el = m_CreateAlong(a_doc, l_root, l_lstPath, true);
                if (l_el != null)
                {
                    l_lstTargets.Add(l_el);
                    l_lstNovy.Add(l_el);
                    l_bCreatedByForce = true;
                }
            }
            else
            {
                // For "*" with REPLACE or APPEND, the path is walked under every matching parent
                // and the missing element is created under each parent that lacks it, so every
                // line gets the value.
                if (l_bAll && (a_rule.p_Action == OverrideAction.Replace || a_rule.p_Action == OverrideAction.Append))
                {
                    l_lstTargets = m_CreateAlongAll(a_doc, l_root, l_lstPath, l_lstNovy);
                    if (l_lstTargets.Count == 0)
                    {
                        a_res.p_Warnings.Add(l_sRuleName + ": ciel sa nenasiel a nepodarilo sa ho vytvorit.");
                        return;
                    }
                }
                else
                {
                    // Other cases look up existing targets; only REPLACE and APPEND may create the
                    // element when nothing matches, and then only along the first matching path.
                    l_lstTargets = m_Find(l_root, l_lstPath, l_bAll ? 0 : l_iOccurrence);
                    if (l_lstTargets.Count == 0)
                    {
                        /* chybajuci ciel sa vytvara len pri nahradeni a pripojeni */
                        if (a_rule.p_Action != OverrideAction.Replace && a_rule.p_Action != OverrideAction.Append)
                        {
                            a_res.p_Warnings.Add(l_sRuleName + ": ciel sa nenasiel.");
                            return;
                        }
                        // l_bCreatedByForce marks the targets as new, which lets REPLACE write
                        // over them even without the overwrite flag and marks the change as a
                        // creation.
                        XmlElement l_elNew = m_CreateAlong(a_doc, l_root, l_lstPath, false);
                        if (l_elNew == null)
                        {
                            a_res.p_Warnings.Add(l_sRuleName + ": ciel sa nenasiel a nepodarilo sa ho vytvorit.");
                            return;
                        }
                        l_lstTargets.Add(l_elNew);
                        l_lstNovy.Add(l_elNew);
                        l_bCreatedByForce = true;
                    }
                }
            }

            // Row values are fetched after the targets exist so m_CisloRiadku can read the line
            // number from each target's ancestors; SQL rows come from the rule's value, SAP rows
            // from table and field.
            IDictionary<string, string> l_dictRows = null;
            if (l_bRows)
            {
                l_dictRows = a_rule.p_Source == ValueSource.SqlRiadky
                    ? _resolver.m_GetSqlRiadky(a_rule.p_Value)
                    : _resolver.m_GetSapFieldRiadky(a_rule.p_SapTable, a_rule.p_SapField);
                if (l_dictRows == null)
                {
                    a_res.p_Warnings.Add(l_sRuleName + ": riadkove hodnoty sa nepodarilo zistit.");
                    return;
                }
            }

            /* riadkove hodnoty: element, ktory nema protajsok v riadkoch dokladu,
             * sa preskoci a zapocita do hlasenia */
            int l_iNenajdenych = 0;
            // Every target shares the same action; the row and PROPS branches may skip single
            // targets while the ATTR and PROP branches stop the whole rule when their name is
            // missing.
            for (int l_ie = 0; l_ie < l_lstTargets.Count; l_ie++)
            {
                XmlElement l_el = l_lstTargets[l_ie];
                string l_sVal = l_sValue;

                if (l_dictRows != null)
                {
                    // A target outside any line element, or whose line number has no row value, is
                    // counted as unmatched and left untouched.
                    string l_sRow = m_CisloRiadku(l_el);
                    string l_sRowVal;
                    if (l_sRow == null || !l_dictRows.TryGetValue(l_sRow, out l_sRowVal))
                    {
                        l_iNenajdenych++;
                        continue;
                    }
                    if (!string.IsNullOrEmpty(a_rule.p_Prevodnik))
                    {
                        l_sRowVal = _resolver.m_Preved(a_rule.p_Prevodnik, l_sRowVal);
                    }
                    // Row values go through the converter and then formatting in the same order as
                    // header values in m_ResolveValue; a blank formatted result skips only this
                    // target.
                    l_sVal = _resolver.m_Format(l_sRowVal, a_rule.p_Format);
                    if (!m_JeHodnota(l_sVal))
                    {
                        continue;
                    }
                }

                // ATTR writes the value into a named attribute of each target; GetAttribute gives
                // an empty string when the attribute is absent, so a missing attribute always
                // counts as empty.
                if (a_rule.p_Action == OverrideAction.Attribute)
                {
                    if (string.IsNullOrEmpty(a_rule.p_AttributeName))
                    {
                        a_res.p_Warnings.Add(l_sRuleName + ": akcia ATTR bez nazvu atributu.");
                        return;
                    }
                    string l_sOld = l_el.GetAttribute(a_rule.p_AttributeName);
                    // The attribute is written only if overwriting is allowed or it is empty, and
                    // only if the text really differs, so repeating the run records no second
                    // change.
                    if ((a_rule.p_Overwrite || string.IsNullOrEmpty(l_sOld)) && !string.Equals(l_sOld, l_sVal, StringComparison.Ordinal))
                    {
                        l_el.SetAttribute(a_rule.p_AttributeName, l_sVal);
                        m_AddChange(a_res, a_rule, l_sRuleName, "@" + a_rule.p_AttributeName, l_sOld, l_sVal, false);
                    }
                }
                else if (l_bProps)
                {
                    /* PROPS: doplni cac:AdditionalItemProperty podla mien, ktore
                     * prinesie rozsirene SQL pre tento riadok. Property s rovnakym
                     * menom aj hodnotou sa nepridava znova, takze opakovany prebeh
                     * nevytvori druhu kopiu. */
                    string l_sRow = m_CisloRiadku(l_el);
                    IList<string[]> l_lstPred;
                    // Targets whose line has no entry, or an empty list of pairs, are counted as
                    // unmatched like row values.
                    if (l_sRow == null || !l_lstProps.TryGetValue(l_sRow, out l_lstPred) || l_lstPred.Count == 0)
                    {
                        l_iNenajdenych++;
                        continue;
                    }

                    foreach (string[] l_prop in l_lstPred)
                    {
                        // Each pair is name at index 0 and value at index 1; blank values are
                        // dropped, and an existing property with the same name and value blocks a
                        // duplicate.
                        if (!m_JeHodnota(l_prop[1]))
                        {
                            continue;
                        }
                        if (m_MaProp(l_el, l_prop[0], l_prop[1]))
                        {
                            continue;
                        }

                        m_PridajProp(a_doc, l_el, l_prop[0], l_prop[1]);
                        m_AddChange(a_res, a_rule, l_sRuleName,
                            a_rule.p_Target + "/" + l_prop[0], null, l_prop[1], true);
                    }
                }
                else if (a_rule.p_Action == OverrideAction.Prop)
                {
                    if (string.IsNullOrEmpty(a_rule.p_AttributeName))
                    {
                        a_res.p_Warnings.Add(l_sRuleName + ": akcia PROP bez nazvu vlastnosti.");
                        return;
                    }

                    // PROP updates or adds a single named property per target; the change counts
                    // as a creation only when m_NastavProp had to build a new property, which it
                    // signals by leaving the old value null.
                    string l_sOld;
                    bool l_bZmena = m_NastavProp(a_doc, l_el, a_rule.p_AttributeName, l_sVal, a_rule.p_Overwrite, out l_sOld);
                    if (l_bZmena)
                    {
                        m_AddChange(a_res, a_rule, l_sRuleName,
                            a_rule.p_Target + "/" + a_rule.p_AttributeName, l_sOld, l_sVal, l_sOld == null);
                    }
                }
                else if (a_rule.p_Action == OverrideAction.Fragment)
                {
                    // FRAGMENT replaces the whole inner markup of the target; setting InnerXml
                    // parses the value, so text that is not well-formed throws and the caller
                    // turns it into a warning.
                    string l_sOld = l_el.InnerXml;
                    if ((a_rule.p_Overwrite || string.IsNullOrEmpty(l_sOld.Trim())) && !string.Equals(l_sOld, l_sVal, StringComparison.Ordinal))
                    {
                        l_el.InnerXml = l_sVal;
                        m_AddChange(a_res, a_rule, l_sRuleName, a_rule.p_Target, l_sOld, l_sVal, l_bCreatedByForce || l_lstNovy.Contains(l_el));
                    }
                }
                else if (a_rule.p_Action == OverrideAction.Append)
                {
                    // APPEND works only on text-only elements; an element with child elements gets
                    // a warning and keeps its content.
                    if (m_MaDeti(l_el))
                    {
                        /* ciel nie je element s textom (ma vnorene elementy) - APPEND sa
                         * da iba na textove pole */
                        a_res.p_Warnings.Add(l_sRuleName + ": APP sa da len na textove pole, '" + a_rule.p_Target + "' ma vnorene elementy - preskocene.");
                    }
                    else if (!string.IsNullOrEmpty(l_sVal))
                    {
                        string l_sOld = l_el.InnerText ?? "";
                        /* riadok s rovnakou hodnotou uz v texte je - nepridava sa znova */
                        if (!m_MaRiadok(l_sOld, l_sVal))
                        {
                            // Example: old text "A" and value "B" give "A\nB"; running the same
                            // rule again finds the line "B" through m_MaRiadok and changes
                            // nothing.
                            string l_sNew = l_sOld.Length == 0 ? l_sVal : (l_sOld + "\n" + l_sVal);
                            l_el.InnerText = l_sNew;
                            m_AddChange(a_res, a_rule, l_sRuleName, a_rule.p_Target, l_sOld, l_sNew, l_bCreatedByForce || l_lstNovy.Contains(l_el));
                        }
                    }
                }
                else
                {
                    string l_sOld = l_el.InnerText;
                    // REPLACE and the remaining actions write the text when the target was created
                    // by this rule, when overwriting is allowed or when the old text is empty, and
                    // then only if it differs.
                    if (l_bCreatedByForce || l_lstNovy.Contains(l_el) || a_rule.p_Overwrite || string.IsNullOrEmpty(l_sOld))
                    {
                        if (!string.Equals(l_sOld, l_sVal, StringComparison.Ordinal))
                        {
                            l_el.InnerText = l_sVal;
                            m_AddChange(a_res, a_rule, l_sRuleName, a_rule.p_Target, l_sOld, l_sVal, l_bCreatedByForce || l_lstNovy.Contains(l_el));
                        }
                    }
                }
            }

            /* novo vytvoreny element, ktory ostal prazdny (riadok nemal hodnotu),
             * nech nevisi v dokumente */
            for (int il = l_lstNovy.Count - 1; il >= 0; il--)
            {
                // Walks the new elements from the end so deeper ones are removed first; an empty
                // new leaf goes away and its new parent, now without element children, can then be
                // removed in the same pass.
                XmlElement l_elNew = l_lstNovy[il];
                if (l_elNew.ParentNode != null
                    && !m_MaDeti(l_elNew)
                    && (l_elNew.Attributes == null || l_elNew.Attributes.Count == 0)
                    && string.IsNullOrEmpty(l_elNew.InnerText))
                {
                    l_elNew.ParentNode.RemoveChild(l_elNew);
                }
            }

            // Unmatched targets are reported once per rule with their count, not once per element.
            if (l_iNenajdenych > 0)
            {
                a_res.p_Warnings.Add(l_sRuleName + ": " + l_iNenajdenych.ToString() + " vyskytov nema protajsok v riadkoch dokladu - preskocene (bezne pri fakture s pouzitou zalohou).");
            }
        }

        /// <summary>
        /// Nastavi vlastnost (cac:AdditionalItemProperty = cbc:Name/cbc:Value)
        /// na zadanom elemente. Existujuca vlastnost sa meni LEN ak je prazdna
        /// alebo je povolene prepisanie. Ak neexistuje, prida sa na koniec elementu.
        /// Vrati true ak doslo k zmene, a_sPred obsahuje predchadzajucu hodnotu.
        /// </summary>
        private bool m_NastavProp(XmlDocument a_doc, XmlElement a_el, string a_sMeno, string a_sHodnota, bool a_bPrepisat, out string a_sPred)
        {
            // Blank values never change anything and leave the old value as null.
            a_sPred = null;

            if (!m_JeHodnota(a_sHodnota))
            {
                return false;
            }

            // Only direct AdditionalItemProperty children are searched, and the first one whose
            // trimmed Name equals the requested name is used; later ones with the same name are
            // ignored.
            foreach (XmlNode l_nd in a_el.ChildNodes)
            {
                XmlElement l_prop = l_nd as XmlElement;
                if (l_prop == null || l_prop.LocalName != "AdditionalItemProperty")
                {
                    continue;
                }

                XmlElement l_name = null;
                XmlElement l_value = null;
                foreach (XmlNode l_ndc in l_prop.ChildNodes)
                {
                    XmlElement l_c = l_ndc as XmlElement;
                    if (l_c == null)
                    {
                        continue;
                    }
                    if (l_c.LocalName == "Name") { l_name = l_c; }
                    else if (l_c.LocalName == "Value") { l_value = l_c; }
                }

                // The property's name is trimmed before the ordinal comparison, while the
                // requested name is compared as given.
                if (l_name == null || l_name.InnerText.Trim() != a_sMeno)
                {
                    continue;
                }

                // A property without a Value element reports its old value as an empty string
                // rather than null, so the caller records the change as an update and not as a
                // creation.
                a_sPred = l_value == null ? "" : l_value.InnerText;

                if (!a_bPrepisat && !string.IsNullOrEmpty(a_sPred))
                {
                    return false;
                }
                if (string.Equals(a_sPred, a_sHodnota, StringComparison.Ordinal))
                {
                    return false;
                }

                // A missing Value element is created with the fixed cbc URI and appended after the
                // existing children.
                if (l_value == null)
                {
                    /* cbc:Value je povinne - element aspon vznikne ako validny */
                    l_value = a_doc.CreateElement("cbc", "Value", i_sNsCbc);
                    l_prop.AppendChild(l_value);
                }
                l_value.InnerText = a_sHodnota;
                return true;
            }

            /* vlastnost neexistuje - vytvori sa */
            XmlElement l_new = a_doc.CreateElement("cac", "AdditionalItemProperty", i_sNsCac);
            XmlElement l_nm = a_doc.CreateElement("cbc", "Name", i_sNsCbc);
            l_nm.InnerText = a_sMeno;
            l_new.AppendChild(l_nm);
            XmlElement l_val = a_doc.CreateElement("cbc", "Value", i_sNsCbc);
            l_val.InnerText = a_sHodnota;
            l_new.AppendChild(l_val);
            a_el.AppendChild(l_new);
            return true;
        }

        /// <summary>True ak element uz ma vlastnost s rovnakym menom AJ hodnotou -
        /// taky par PROPS nebude pridavat znova.</summary>
        private static bool m_MaProp(XmlElement a_el, string a_sMeno, string a_sHodnota)
        {
            // Checks direct AdditionalItemProperty children; within one property the last Name and
            // last Value child win if there are several.
            foreach (XmlNode l_nd in a_el.ChildNodes)
            {
                XmlElement l_prop = l_nd as XmlElement;
                if (l_prop == null || l_prop.LocalName != "AdditionalItemProperty")
                {
                    continue;
                }

                string l_sMeno = null;
                string l_sHod = null;
                foreach (XmlNode l_ndc in l_prop.ChildNodes)
                {
                    XmlElement l_c = l_ndc as XmlElement;
                    if (l_c == null)
                    {
                        continue;
                    }
                    if (l_c.LocalName == "Name") { l_sMeno = l_c.InnerText; }
                    else if (l_c.LocalName == "Value") { l_sHod = l_c.InnerText; }
                }

                // A property without a Value element counts as having an empty value in this
                // comparison.
                if (l_sMeno != null && l_sMeno.Trim() == a_sMeno && string.Equals(l_sHod ?? "", a_sHodnota, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds a property without looking for an existing one with the same name, so the caller
        /// must call m_MaProp first to avoid exact duplicates.
        /// </summary>
        private static void m_PridajProp(XmlDocument a_doc, XmlElement a_el, string a_sMeno, string a_sHodnota)
        {
            if (!m_JeHodnota(a_sHodnota))
            {
                return;
            }
            XmlElement l_new = a_doc.CreateElement("cac", "AdditionalItemProperty", i_sNsCac);
            XmlElement l_nm = a_doc.CreateElement("cbc", "Name", i_sNsCbc);
            l_nm.InnerText = a_sMeno;
            l_new.AppendChild(l_nm);
            XmlElement l_val = a_doc.CreateElement("cbc", "Value", i_sNsCbc);
            l_val.InnerText = a_sHodnota;
            l_new.AppendChild(l_val);
            a_el.AppendChild(l_new);
        }

        /// <summary>
        /// True ak hodnota nie je null, prazdna ani iba biele znaky.
        /// </summary>
        private static bool m_JeHodnota(string a_sHodnota)
        {
            // Whitespace-only text counts as no value, so "  " makes rules skip silently just like
            // null or empty.
            return a_sHodnota != null && a_sHodnota.Trim().Length > 0;
        }

        /// <summary>
        /// Only element children count; text, comment and whitespace nodes do not, so an element
        /// holding only text returns false.
        /// </summary>
        private static bool m_MaDeti(XmlElement a_el)
        {
            foreach (XmlNode l_nd in a_el.ChildNodes)
            {
                if (l_nd is XmlElement)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True ak text uz obsahuje riadok s hladanou hodnotou (porovnava sa po Trim).
        /// Riadky su ohranicene '\n'. Prazdna hladana hodnota sa berie ako obsiahnuta.
        /// </summary>
        private static bool m_MaRiadok(string a_sText, string a_sHladany)
        {
            // Empty text never contains anything, even an empty search value.
            if (string.IsNullOrEmpty(a_sText))
            {
                return false;
            }

            // The search value is trimmed once, and each line is trimmed before the ordinal
            // comparison.
            string l_sH = a_sHladany.Trim();
            if (l_sH.Length == 0)
            {
                return true;
            }

            // CRLF and lone CR are turned into LF first, so "A\r\nB" splits into the lines "A" and
            // "B".
            foreach (string l_sL in a_sText.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
            {
                if (string.Equals(l_sL.Trim(), l_sH, StringComparison.Ordinal))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Builds one change record; the action always comes from the rule, while target, old and
        /// new values come from the caller so attribute and property changes can show their own
        /// sub-path.
        /// </summary>
        private void m_AddChange(
              OverrideResult a_res
            , OverrideRule a_rule
            , string a_sRule
            , string a_sTarget
            , string a_sBefore
            , string a_sAfter
            , bool a_bCreated)
        {
            OverrideChange l_ch = new OverrideChange();
            l_ch.p_Target = a_sTarget;
            l_ch.p_Before = a_sBefore;
            l_ch.p_After = a_sAfter;
            l_ch.p_Rule = a_sRule;
            l_ch.p_Action = a_rule.p_Action;
            l_ch.p_Created = a_bCreated;
            a_res.p_Changes.Add(l_ch);
        }

        private string m_RuleName(OverrideRuleSet a_set, OverrideRule a_rule)
        {
            // The name combines the set code, or "?" when it is null, with the rule's order number
            // formatted invariantly, and prefixes every warning for that rule.
            return "sada " + ((a_set.p_Code == null) ? "?" : a_set.p_Code) + ", riadok " + a_rule.p_Order.ToString(CultureInfo.InvariantCulture);
        }

        private static string m_PopisZdroja(OverrideRule a_rule)
        {
            // Explains why a header value could not be resolved, for the warning in m_ApplyRule;
            // row sources fall to the default text.
            switch (a_rule.p_Source)
            {
                case ValueSource.SapField:
                    return "pole " + (a_rule.p_SapTable == null ? "?" : a_rule.p_SapTable)
                        + "." + (a_rule.p_SapField == null ? "?" : a_rule.p_SapField)
                        + " je prazdne alebo sa nenaslo";
                case ValueSource.Sql:
                    return "SQL vyraz nevratil nic: " + m_Skrat(a_rule.p_Value);
                case ValueSource.XmlValue:
                    return "XPath v doklade nic nenasla: " + m_Skrat(a_rule.p_Value);
                case ValueSource.Constant:
                    return "konstanta je prazdna";
                default:
                    return "zdroj " + a_rule.p_Source.ToString() + " sa pre tuto akciu nepouziva";
            }
        }

        private static string m_Skrat(string a_s)
        {
            if (string.IsNullOrEmpty(a_s))
            {
                return "(prazdne)";
            }
            string l_s = a_s.Replace("\r", " ").Replace("\n", " ").Trim();
            // Newlines are flattened to spaces and long text is cut to its first 80 characters
            // plus an ellipsis so a warning stays on one line.
            if (l_s.Length > 80)
            {
                return l_s.Substring(0, 80) + "…";
            }
            return l_s;
        }

        /// <summary>
        /// Returns the formatted header value for one rule, or null when the source gave nothing or
        /// is a row source handled elsewhere.
        /// </summary>
        private string m_ResolveValue(XmlDocument a_doc, XmlNamespaceManager a_nsm, OverrideRule a_rule)
        {
            string l_sVal;

            switch (a_rule.p_Source)
            {
                case ValueSource.Constant:
                    // A constant that is null becomes an empty string, which the caller treats as
                    // no value and skips without a warning.
                    l_sVal = a_rule.p_Value == null ? "" : a_rule.p_Value;
                    break;

                case ValueSource.SapField:
                    l_sVal = _resolver.m_GetSapField(a_rule.p_SapTable, a_rule.p_SapField);
                    break;

                case ValueSource.Sql:
                    l_sVal = _resolver.m_GetSqlValue(a_rule.p_Value);
                    break;

                case ValueSource.XmlValue:
                    // The XPath runs against the whole document with the namespace manager from
                    // m_BuildNamespaces, so expressions may use cbc, cac, ext, the document's own
                    // prefixes and d for the default namespace; only the first match is used.
                    XmlNode l_nd = a_doc.SelectSingleNode(a_rule.p_Value, a_nsm);
                    l_sVal = l_nd == null ? null : l_nd.InnerText;
                    break;

                default:
                    /* riadkove zdroje sa riesia v m_ApplyRule */
                    return null;
            }

            if (l_sVal == null)
            {
                return null;
            }

            // The converter runs only when the rule names one, and always before formatting.
            if (!string.IsNullOrEmpty(a_rule.p_Prevodnik))
            {
                l_sVal = _resolver.m_Preved(a_rule.p_Prevodnik, l_sVal);
            }

            return _resolver.m_Format(l_sVal, a_rule.p_Format);
        }

        /// <summary>
        /// Cislo riadku dokladu (cbc:ID) najblizsieho predka elementu, ktoreho
        /// meno konci na "Line".
        /// </summary>
        private static string m_CisloRiadku(XmlElement a_el)
        {
            // Starts at the element itself and climbs the ancestors; the first element whose local
            // name ends in "Line", in any letter case, decides the result.
            for (XmlNode l_nd = a_el; l_nd != null; l_nd = l_nd.ParentNode)
            {
                XmlElement l_e = l_nd as XmlElement;
                if (l_e == null)
                {
                    continue;
                }
                // Any element name ending in "Line" qualifies, such as InvoiceLine or
                // CreditNoteLine.
                if (!l_e.LocalName.EndsWith("Line", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                foreach (XmlNode l_c in l_e.ChildNodes)
                {
                    if (l_c.NodeType == XmlNodeType.Element && string.Equals(l_c.LocalName, "ID", StringComparison.OrdinalIgnoreCase))
                    {
                        return (l_c.InnerText ?? "").Trim();
                    }
                }
                // If that line element has no direct ID child the search stops with null, and
                // higher ancestors are not checked.
                return null;
            }
            return null;
        }

        #endregion

        #region XPath nad DOM

        /// <summary>
        /// Turns a slash path into steps with prefix, local name and the raw text kept for sequence
        /// lookups.
        /// </summary>
        private List<PathStep> m_ParsePath(string a_sPath)
        {
            List<PathStep> l_lst = new List<PathStep>();

            // Empty segments are dropped, so a leading slash or a double slash does not add a
            // step.
            foreach (string l_sRaw in a_sPath.Split('/'))
            {
                string l_s = l_sRaw.Trim();
                if (l_s.Length == 0)
                {
                    continue;
                }

                PathStep l_step = new PathStep();
                l_step.p_Raw = l_s;

                // Only a colon after at least one character splits off a prefix; "cac:InvoiceLine"
                // becomes prefix "cac" and local "InvoiceLine", while ":X" keeps local name ":X"
                // without a prefix.
                int l_iColon = l_s.IndexOf(':');
                if (l_iColon > 0)
                {
                    l_step.p_Prefix = l_s.Substring(0, l_iColon);
                    l_step.p_Local = l_s.Substring(l_iColon + 1);
                }
                else
                {
                    l_step.p_Prefix = "";
                    l_step.p_Local = l_s;
                }

                l_lst.Add(l_step);
            }

            return l_lst;
        }

        /// <summary>
        /// Nazov elementu nasej cesty voci menu XML elementu (bez prefixu).
        /// </summary>
        private bool m_NameMatches(XmlElement a_el, PathStep a_step)
        {
            // Prefix and namespace are ignored; only the local name is compared, with case
            // sensitivity.
            return string.Equals(a_el.LocalName, a_step.p_Local, StringComparison.Ordinal);
        }

        /// <summary>
        /// Najde vsetky ciele cesty. a_iOccurrence = 0 znamena vsetky vyskyty.
        /// </summary>
        private List<XmlElement> m_Find(XmlElement a_root, List<PathStep> a_lstPath, int a_iOccurrence)
        {
            // Walks the path level by level, collecting matching children of all current elements
            // in document order, so occurrences are counted across the whole document and not per
            // parent.
            List<XmlElement> l_cur = new List<XmlElement>();
            l_cur.Add(a_root);

            for (int i = 1; i < a_lstPath.Count; i++)
            {
                List<XmlElement> l_nxt = new List<XmlElement>();

                foreach (XmlElement l_p in l_cur)
                {
                    foreach (XmlNode l_nd in l_p.ChildNodes)
                    {
                        XmlElement l_ch = l_nd as XmlElement;
                        if (l_ch != null && m_NameMatches(l_ch, a_lstPath[i]))
                        {
                            l_nxt.Add(l_ch);
                        }
                    }
                }

                l_cur = l_nxt;
                if (l_cur.Count == 0)
                {
                    return l_cur;
                }
            }

            // Example: three InvoiceLine elements with one Note each and occurrence 2 give the
            // Note of the second line; occurrence 5 gives an empty list.
            if (a_iOccurrence <= 0)
            {
                return l_cur;
            }

            List<XmlElement> l_res = new List<XmlElement>();
            // An occurrence beyond the number of matches gives an empty list rather than an error.
            if (l_cur.Count >= a_iOccurrence)
            {
                l_res.Add(l_cur[a_iOccurrence - 1]);
            }
            return l_res;
        }

        /// <summary>
        /// Prejde cestu a kazdemu rodicovi, ktory dalsi krok este nema, ho vytvori,
        /// takze pravidlo s "*" vznikne aj tam, kde prvok chyba.
        /// Poradie deti sa riadi sekvencerom.
        /// </summary>
        private List<XmlElement> m_CreateAlongAll(XmlDocument a_doc, XmlElement a_root, List<PathStep> a_lstPath, List<XmlElement> a_lstNove)
        {
            // Like m_Find, but every parent without a matching child gets a new one, and that new
            // element is followed at the next level.
            List<XmlElement> l_cur = new List<XmlElement>();
            l_cur.Add(a_root);

            for (int i = 1; i < a_lstPath.Count; i++)
            {
                PathStep l_step = a_lstPath[i];
                List<XmlElement> l_nxt = new List<XmlElement>();

                foreach (XmlElement l_p in l_cur)
                {
                    // Remembers how many matches existed before this parent so it can tell whether
                    // this particular parent had any.
                    int l_iVlastnych = l_nxt.Count;

                    foreach (XmlNode l_nd in l_p.ChildNodes)
                    {
                        XmlElement l_ch = l_nd as XmlElement;
                        if (l_ch != null && m_NameMatches(l_ch, l_step))
                        {
                            l_nxt.Add(l_ch);
                        }
                    }

                    // New elements at every level, not only the last one, are added to a_lstNove,
                    // so the cleanup in m_ApplyRule can also remove new empty intermediates.
                    if (l_nxt.Count == l_iVlastnych)
                    {
                        XmlElement l_new = m_Insert(a_doc, l_p, l_step, a_lstPath, i);
                        if (l_new != null)
                        {
                            l_nxt.Add(l_new);
                            if (a_lstNove != null)
                            {
                                a_lstNove.Add(l_new);
                            }
                        }
                    }
                }

                l_cur = l_nxt;
                if (l_cur.Count == 0)
                {
                    break;
                }
            }

            return l_cur;
        }

        /// <summary>
        /// Prejde/vytvori elementy cesty pod danym korenovym elementom.
        /// Pri NEW (a_bForceLast) posledny krok vzdy vyrobi novy element.
        /// </summary>
        private XmlElement m_CreateAlong(XmlDocument a_doc, XmlElement a_root, List<PathStep> a_lstPath, bool a_bForceLast)
        {
            // Follows the first matching child at each level and creates a step only where it is
            // missing, returning the element for the last step.
            XmlElement l_cur = a_root;

            for (int i = 1; i < a_lstPath.Count; i++)
            {
                PathStep l_step = a_lstPath[i];
                bool l_bLast = (i == a_lstPath.Count - 1);

                XmlElement l_found = null;
                // With a_bForceLast the last step is never looked up, so each call under NEW adds
                // one more element.
                if (!(l_bLast && a_bForceLast))
                {
                    foreach (XmlNode l_nd in l_cur.ChildNodes)
                    {
                        XmlElement l_ch = l_nd as XmlElement;
                        if (l_ch != null && m_NameMatches(l_ch, l_step))
                        {
                            l_found = l_ch;
                            break;
                        }
                    }
                }

                if (l_found == null)
                {
                    l_found = m_Insert(a_doc, l_cur, l_step, a_lstPath, i);
                }

                l_cur = l_found;
            }

            return l_cur;
        }

        /// <summary>
        /// Vytvori element kroku, vlozi ho podla poradia zo sekvencera a vrati ho.
        /// </summary>
        private XmlElement m_Insert(XmlDocument a_doc, XmlElement a_parent, PathStep a_step, List<PathStep> a_lstPath, int a_iLevel)
        {
            // The namespace comes from m_NamespaceOf, and the element is created with the step's
            // own prefix, so "cbc:Note" keeps the prefix "cbc".
            string l_sNs = m_NamespaceOf(a_doc, a_step);
            XmlElement l_el;

            if (string.IsNullOrEmpty(a_step.p_Prefix))
            {
                l_el = a_doc.CreateElement(a_step.p_Local, l_sNs);
            }
            else
            {
                l_el = a_doc.CreateElement(a_step.p_Prefix, a_step.p_Local, l_sNs);
            }

            /* poradie pridavania - sekvencer (schema) */
            int l_iOrder = -1;
            if (_sequence != null)
            {
                // The sequence context is the raw path text of the parent. Example: for the third
                // step of Invoice/cac:InvoiceLine/cbc:Note the provider is asked about "cbc:Note"
                // under "Invoice/cac:InvoiceLine".
                string l_sPath = m_PathText(a_lstPath, a_iLevel - 1);
                l_iOrder = _sequence.m_IndexOf(l_sPath, a_step.p_Raw);
            }

            XmlNode l_refNode = null;
            // The new element goes before the first existing child with a higher sequence index;
            // unknown children return a negative index and are passed over.
            if (l_iOrder >= 0 && _sequence != null)
            {
                string l_sPath = m_PathText(a_lstPath, a_iLevel - 1);
                foreach (XmlNode l_nd in a_parent.ChildNodes)
                {
                    XmlElement l_ch = l_nd as XmlElement;
                    if (l_ch == null)
                    {
                        continue;
                    }
                    string l_sName = string.IsNullOrEmpty(l_ch.Prefix) ? l_ch.LocalName : (l_ch.Prefix + ":" + l_ch.LocalName);
                    // Children are named as prefix plus local name, the same form as the raw step
                    // names used for the provider.
                    if (_sequence.m_IndexOf(l_sPath, l_sName) > l_iOrder)
                    {
                        l_refNode = l_ch;
                        break;
                    }
                }
            }

            if (l_refNode != null)
            {
                a_parent.InsertBefore(l_el, l_refNode);
            }
            else
            {
                a_parent.AppendChild(l_el);
            }

            return l_el;
        }

        /// <summary>
        /// Cesta az po (vratane) krok a_iUpTo zlozena spat na retazec.
        /// </summary>
        private string m_PathText(List<PathStep> a_lstPath, int a_iUpTo)
        {
            // a_iUpTo is an index into the steps and the loop also stops at the end of the list,
            // so a too-large value simply returns the whole path.
            StringBuilder l_sb = new StringBuilder();
            for (int i = 0; i <= a_iUpTo && i < a_lstPath.Count; i++)
            {
                if (l_sb.Length > 0) { l_sb.Append('/'); }
                l_sb.Append(a_lstPath[i].p_Raw);
            }
            return l_sb.ToString();
        }

        /// <summary>
        /// Namespace pre novy element. Prednost ma namespace deklarovany
        /// v dokumente pod danym prefixom, inak standardny UBL namespace
        /// podla prefixu (cbc, cac, ext).
        /// </summary>
        private string m_NamespaceOf(XmlDocument a_doc, PathStep a_step)
        {
            /* bez prefixu = default namespace dokumentu - inak by element
             * spadol do "" aj ked dokument namespace ma */
            if (string.IsNullOrEmpty(a_step.p_Prefix))
            {
                // An unprefixed step takes the root's namespace, which is an empty string when the
                // root has none.
                return a_doc.DocumentElement == null ? "" : a_doc.DocumentElement.NamespaceURI;
            }

            string l_s = a_doc.DocumentElement == null ? null : a_doc.DocumentElement.GetNamespaceOfPrefix(a_step.p_Prefix);
            if (!string.IsNullOrEmpty(l_s))
            {
                return l_s;
            }

            // When the root does not declare the prefix, cbc, cac and ext in any letter case fall
            // back to the fixed UBL URIs; any other unknown prefix gets an empty namespace.
            if (string.Equals(a_step.p_Prefix, "cbc", StringComparison.OrdinalIgnoreCase))
            {
                return i_sNsCbc;
            }
            if (string.Equals(a_step.p_Prefix, "cac", StringComparison.OrdinalIgnoreCase))
            {
                return i_sNsCac;
            }
            if (string.Equals(a_step.p_Prefix, "ext", StringComparison.OrdinalIgnoreCase))
            {
                return i_sNsExt;
            }

            return "";
        }

        private XmlNamespaceManager m_BuildNamespaces(XmlDocument a_doc)
        {
            // The fixed UBL prefixes are registered first, so XPath values can use cbc, cac and
            // ext even if the document does not declare them.
            XmlNamespaceManager l_nsm = new XmlNamespaceManager(a_doc.NameTable);
            l_nsm.AddNamespace("cbc", i_sNsCbc);
            l_nsm.AddNamespace("cac", i_sNsCac);
            l_nsm.AddNamespace("ext", i_sNsExt);

            /* aj namespace deklarovane priamo v dokumente a default namespace */
            if (a_doc.DocumentElement != null)
            {
                // Only prefixed declarations on the root element are read, so namespaces declared
                // deeper in the document are not available to XPath.
                foreach (XmlAttribute l_attr in a_doc.DocumentElement.Attributes)
                {
                    if (l_attr.Prefix == "xmlns" && !string.IsNullOrEmpty(l_attr.LocalName))
                    {
                        l_nsm.AddNamespace(l_attr.LocalName, l_attr.Value);
                    }
                }
                // XPath has no default namespace, so the root's namespace is bound to the prefix d
                // to let expressions reach unprefixed elements.
                if (!string.IsNullOrEmpty(a_doc.DocumentElement.NamespaceURI))
                {
                    l_nsm.AddNamespace("d", a_doc.DocumentElement.NamespaceURI);
                }
            }

            return l_nsm;
        }

        /// <summary>
        /// One step of a rule path: prefix, local name, and the raw text as written, which is used
        /// for root warnings, sequence lookups and rebuilding path text.
        /// </summary>
        private class PathStep
        {
            public string p_Prefix;
            public string p_Local;
            public string p_Raw;
        }

        #endregion
    }
}
