/*
 * Checks an XML tree against validation rules. For each constraints group it builds a fresh XPath
 * context with the sap: functions and the group's declared namespaces, then selects the group's
 * context nodes. Every constraint expression is evaluated on each of those nodes. Each false
 * result adds one message with the node path and severity, and all messages are returned instead
 * of thrown.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    internal static class EfmValidator
    {
        private const string ValidationNs = "urn:SAPBusinessOne:schemas:validation";

        public static List<string> Validate(XmlElement validation, XmlDocument tree, SapEfmFunctions sap)
        {
            var errors = new List<string>();
            XPathNavigator root = tree.CreateNavigator();
            var nsmgr = new XmlNamespaceManager(validation.OwnerDocument.NameTable);
            // The v: prefix serves only to read the rule elements; the rule expressions themselves
            // resolve through EfmXsltContext.
            nsmgr.AddNamespace("v", ValidationNs);

            foreach (XmlElement group in validation.SelectNodes("v:group/v:constraints", nsmgr))
            {
                var context = new EfmXsltContext(sap);
                foreach (XmlElement ns in group.SelectNodes("v:namespace", nsmgr))
                {
                    string prefix = ns.GetAttribute("prefix");
                    if (prefix.Length > 0) context.AddNamespace(prefix, ns.GetAttribute("value"));
                }

                XPathNodeIterator targets = root.Select(group.GetAttribute("context"), context);
                // Groups that select no nodes are skipped.
                if (targets.Count == 0) continue;
                // The nodes are cloned into a list first because an iterator is used up after one
                // pass, and every constraint must visit all of them.
                var cloned = new List<XPathNavigator>();
                while (targets.MoveNext()) cloned.Add(targets.Current.Clone());

                foreach (XmlElement constraint in group.SelectNodes("v:constraint", nsmgr))
                {
                    // Compiled once per constraint and evaluated per target. ToBool decides the
                    // outcome, so an empty node set counts as a failure.
                    var expr = XPathExpression.Compile(constraint.GetAttribute("expression"));
                    expr.SetContext(context);
                    foreach (XPathNavigator target in cloned)
                    {
                        if (!SapEfmFunctions.ToBool(target.Evaluate(expr)))
                            errors.Add(Message(constraint, context, target));
                    }
                }
            }
            return errors;
        }

        private static string Message(XmlElement constraint, EfmXsltContext context, XPathNavigator target)
        {
            // The message may itself be XPath evaluated on the failing node; text that does not
            // compile stays as written.
            string message = constraint.GetAttribute("message");
            try
            {
                var expr = XPathExpression.Compile(message);
                expr.SetContext(context);
                message = SapEfmFunctions.ToStr(target.Evaluate(expr));
            }
            catch (XPathException) { /* kein XPath-Ausdruck: Meldungstext unveraendert */ }
            // Example: message Missing on /Document/Header with severity error gives "Missing
            // [/Document/Header, severity error]".
            return string.Format("{0} [{1}, severity {2}]", message, Path(target), constraint.GetAttribute("severity"));
        }

        private static string Path(XPathNavigator node)
        {
            var parts = new List<string>();
            XPathNavigator n = node.Clone();
            // Walks from the node up to the root. An element's alias attribute replaces its local
            // name, and non-element nodes add nothing.
            do
            {
                if (n.NodeType == XPathNodeType.Element)
                {
                    string alias = n.GetAttribute("alias", "");
                    parts.Insert(0, alias.Length > 0 ? alias : n.LocalName);
                }
            } while (n.MoveToParent());
            return "/" + string.Join("/", parts);
        }
    }
}
