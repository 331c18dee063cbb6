using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Xsl;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Korektne načítanie .spp balíka (Flow.xml + XSL + skripty) pre účely mapovania XML→XML.
    /// </summary>
    internal sealed class SppPackage
    {
        private const string FormatNs = "urn:SAPBusinessOne:schemas:formatdefinition";
        private const string XslNs = "http://www.w3.org/1999/XSL/Transform";
        private const string ValidationNs = "urn:SAPBusinessOne:schemas:validation";

        public string Name;
        public XslCompiledTransform Preprocess;
        public XslCompiledTransform Rule;
        public List<XslCompiledTransform> InterimSteps = new List<XslCompiledTransform>();
        public XslCompiledTransform Postprocess;
        public List<KeyValuePair<string, string>> Namespaces = new List<KeyValuePair<string, string>>();
        public System.Xml.XmlElement Validation;
        public bool Indent = true;
        /// <summary>
        /// Set only when the package has scripts; while null, any user: function call fails the
        /// load.
        /// </summary>
        public Type ScriptType;

        // text všetkých XSL a skriptov balíka na hľadanie tabuľkových závislostí
        private string searchText = "";
        /// <summary>
        /// Results are keyed by catalog Version, so a changed override file gives a new Version and
        /// a fresh search, while an unchanged catalog reuses its earlier result.
        /// </summary>
        private readonly ConcurrentDictionary<string, string[]> tablesByCatalog = new ConcurrentDictionary<string, string[]>();

        public string[] GetTables(EfmTableCatalog catalog)
        {
            return tablesByCatalog.GetOrAdd(catalog.Version, v => catalog.FindReferencedTables(searchText));
        }

        /// <summary>
        /// Yields each name written as DataSource/NAME that the catalog does not define, once; the
        /// query runs lazily when enumerated.
        /// </summary>
        public IEnumerable<string> UnknownTables(EfmTableCatalog catalog)
        {
            return Regex.Matches(searchText, @"DataSource/([A-Za-z_][A-Za-z0-9_]*)")
                        .Cast<Match>().Select(m => m.Groups[1].Value)
                        .Distinct(StringComparer.Ordinal)
                        .Where(t => !catalog.Contains(t));
        }

        /// <summary>
        /// Reads only the root element's name attribute, returning an empty string when it is
        /// absent; disposing the archive also closes the file stream since the archive does not
        /// leave it open.
        /// </summary>
        public static string ReadFormatName(string path)
        {
            using (ZipArchive zip = OpenZip(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read)))
            using (Stream st = GetEntry(zip, "Flow.xml").Open())
            using (var r = XmlReader.Create(st))
            {
                r.MoveToContent();
                return r.GetAttribute("name") ?? "";
            }
        }

        public static SppPackage Load(Stream sppStream)
        {
            var p = new SppPackage();

            XmlDocument flow = new XmlDocument();
            List<KeyValuePair<string, string>> rawScripts = new List<KeyValuePair<string, string>>();
            // The archive is opened without leaveOpen, so disposing it closes sppStream as well.
            using (ZipArchive zip = OpenZip(sppStream))
            {
                using (Stream st = GetEntry(zip, "Flow.xml").Open()) flow.Load(st);
                foreach (ZipArchiveEntry e in zip.Entries)
                {
                    // Backslashes are normalized so entries stored as Scripts\X.cs are recognized
                    // too; only the file name is kept as the key, and it later appears in compiler
                    // error messages.
                    string n = e.FullName.Replace('\\', '/');
                    if (n.StartsWith("Scripts/", StringComparison.OrdinalIgnoreCase) && n.EndsWith(".cs", StringComparison.OrdinalIgnoreCase))
                    {
                        using (var r = new StreamReader(e.Open(), Encoding.UTF8, true))
                            rawScripts.Add(new KeyValuePair<string, string>(System.IO.Path.GetFileName(n), r.ReadToEnd()));
                    }
                }
            }

            XmlNamespaceManager ns = new XmlNamespaceManager(flow.NameTable);
            ns.AddNamespace("f", FormatNs);
            ns.AddNamespace("xsl", XslNs);
            ns.AddNamespace("v", ValidationNs);

            p.Name = flow.DocumentElement.GetAttribute("name");
            XmlNode mapping = flow.SelectSingleNode("/f:FormatDefinition/f:flow/f:mapping", ns);
            if (mapping == null) throw new InvalidDataException("Flow.xml: chýba mapping");
            if (flow.SelectNodes("/f:FormatDefinition/f:flow/f:mapping", ns).Count > 1)
                throw new NotSupportedException("SPP má viac mapovaní – podporované je len jedno");

            XmlNode source = mapping.SelectSingleNode("f:source/f:input", ns);
            // An output marked final='true' wins; otherwise the first output is used.
            XmlNode target = mapping.SelectSingleNode("f:target/f:output[@final='true']", ns) ?? mapping.SelectSingleNode("f:target/f:output", ns);
            if (target == null) throw new InvalidDataException("Flow.xml: chýba target/output");

            // A missing source makes CompileProperty return null, leaving Preprocess null.
            p.Preprocess = CompileProperty(source, "preprocess.content", ns);

            XmlElement rule = (XmlElement)target.SelectSingleNode("f:rule[@type='xslt']/f:content/xsl:stylesheet", ns);
            p.Rule = Compile(rule, "rule");
            if (p.Rule == null) throw new InvalidDataException("Flow.xml: chýba rule (XSLT mapovanie)");

            // XSL dáta (kontrola funkcií užívateľských skriptov v preklade)
            StringBuilder xslData = new StringBuilder(rule.OuterXml);

            // Steps are keyed by the number between interim_step and .content, e.g.
            // interim_step2.content gives 2; the sorted dictionary orders them numerically so step
            // 10 follows step 2, names without a number are skipped and a repeated number keeps
            // the last node.
            var steps = new SortedDictionary<int, XmlNode>();
            // The substring test compares the last eight characters of the name with .content.
            foreach (XmlNode n in target.SelectNodes("f:property[starts-with(@name,'interim_step') and substring(@name, string-length(@name) - 7) = '.content']", ns))
            {
                int k;
                if (int.TryParse(n.Attributes["name"].Value.Substring("interim_step".Length).Replace(".content", ""), out k))
                    steps[k] = n;
            }
            foreach (XmlNode n in steps.Values)
            {
                XmlElement ss = (XmlElement)n.SelectSingleNode("xsl:stylesheet", ns);
                XslCompiledTransform t = Compile(ss, n.Attributes["name"].Value);
                // A step without a stylesheet compiles to null and is left out of both the list
                // and the checked text.
                if (t != null) { p.InterimSteps.Add(t); xslData.Append(ss.OuterXml); }
            }

            p.Postprocess = CompileProperty(target, "postprocess.content", ns);
            p.Validation = target.SelectSingleNode("f:property[@name='validation.rule']/v:validation", ns) as XmlElement;

            XmlNode indent = target.SelectSingleNode("f:property[@name='indent']", ns);
            if (indent != null)
                p.Indent = !string.Equals(indent.InnerText.Trim(), "False", StringComparison.OrdinalIgnoreCase);

            foreach (XmlElement nsEl in target.SelectNodes("f:namespaces/f:namespace", ns))
                p.Namespaces.Add(new KeyValuePair<string, string>(
                    nsEl.GetAttribute("prefix"), nsEl.GetAttribute("value")));

            // Scripts compile before the function check so user: calls can be matched against the
            // generated class.
            if (rawScripts.Count > 0)
                p.ScriptType = EfmScriptCompiler.Compile(rawScripts, p.Name);

            XmlElement post = target.SelectSingleNode("f:property[@name='postprocess.content']/xsl:stylesheet", ns) as XmlElement;
            if (post != null) xslData.Append(post.OuterXml);

            // The checked text covers the rule, the interim steps and the postprocess stylesheet.
            CheckFunctions(xslData.ToString(), p.ScriptType, p.Name);

            StringBuilder fullText = new StringBuilder(xslData.ToString());
            foreach (var kv in rawScripts) fullText.Append('\n').Append(kv.Value);
            p.searchText = fullText.ToString();
            return p;
        }

        private static void CheckFunctions(string xsl, Type scriptType, string formatName)
        {
            var missing = new List<string>();
            CheckPrefix(xsl, "sap", typeof(SapEfmFunctions), missing);
            CheckPrefix(xsl, "user", scriptType, missing);
            if (missing.Count > 0)
                throw new NotSupportedException("Formát '" + formatName + "' používa funkcie, ktoré nie sú k dispozícii: " + string.Join(", ", missing));
        }

        private static void CheckPrefix(string xsl, string prefix, Type type, List<string> missing)
        {
            // Collects distinct names written as prefix:name followed by an opening parenthesis,
            // where \b keeps a longer prefix such as xsap: from matching. A name counts as present
            // when the type has a public instance method of that name ignoring case; with a null
            // type every call is reported, e.g. user:FormatDate when the package has no scripts.
            foreach (string fn in Regex.Matches(xsl, @"\b" + prefix + @":([A-Za-z_][A-Za-z0-9_]*)\s*\(")
                                       .Cast<Match>().Select(m => m.Groups[1].Value).Distinct(StringComparer.Ordinal))
            {
                if (type == null || !type.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                                         .Any(m => string.Equals(m.Name, fn, StringComparison.OrdinalIgnoreCase)))
                    missing.Add(prefix + ":" + fn);
            }
        }

        private static XslCompiledTransform CompileProperty(XmlNode parent, string property, XmlNamespaceManager ns)
        {
            if (parent == null) return null;
            return Compile(parent.SelectSingleNode("f:property[@name='" + property + "']/xsl:stylesheet", ns) as XmlElement, property);
        }

        /// <summary>
        /// Loads from the element's outer XML with XsltSettings.Default, which keeps document() and
        /// embedded script blocks disabled; any load failure is rethrown as InvalidDataException
        /// naming the stylesheet.
        /// </summary>
        private static XslCompiledTransform Compile(XmlElement stylesheet, string what)
        {
            if (stylesheet == null) return null;
            try
            {
                var t = new XslCompiledTransform();
                using (var r = XmlReader.Create(new StringReader(stylesheet.OuterXml)))
                    t.Load(r, XsltSettings.Default, null);
                return t;
            }
            catch (Exception ex)
            {
                throw new InvalidDataException("Chyba v XSL '" + what + "': " + EfmXmlGenerator.Describe(ex), ex);
            }
        }

        private static ZipArchive OpenZip(Stream stream)
        {
            return new ZipArchive(stream, ZipArchiveMode.Read, false);
        }

        private static ZipArchiveEntry GetEntry(ZipArchive zip, string name)
        {
            // Matches the full entry path ignoring case, so flow.xml at the root is found but a
            // Flow.xml inside a folder is not.
            ZipArchiveEntry e = zip.Entries.FirstOrDefault(x => string.Equals(x.FullName, name, StringComparison.OrdinalIgnoreCase));
            if (e == null) throw new InvalidDataException("SPP neobsahuje " + name);
            return e;
        }
    }
}
