/*
 * Generates the electronic-invoice XML for one document, identified by object type and entry, from
 * an SPP format package that is loaded by name (a file path, an OFRM row, or a *.spp file in
 * sppDirectory) or from bytes in memory. GenerateCore runs a fixed pipeline: it builds the
 * DataSource XML for the tables the package and the file-name pattern need, then applies the
 * optional preprocess, the mapping rule, the interim transforms, the optional validation and the
 * optional postprocess. It then serializes the result with namespace declarations moved to the
 * root, and writes it through a temporary file. Loaded packages and format names live in static
 * caches shared by all instances, keyed so that a changed file time, OFRM hash or content hash
 * produces a new entry. Failures inside the pipeline are not thrown; they are recorded in the
 * result, prefixed with the step name, and every run's result is passed to the optional Log
 * callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Generator elektronickej faktúry podľa SAP Generic EF Module.
    ///
    /// Šablóny SPP sa čítajú z tabuľky OFRM alebo z adresára sppDirectory (*.spp).
    /// </summary>
    public sealed class EfmXmlGenerator
    {
        /// <summary>
        /// Keys are built by the callers as "path|ticks", "db|AbsEntry|hash" or "mem|hash". Each
        /// value is a Lazy, so concurrent requests for one key run the load only once. Entries are
        /// dropped only when a load fails or ClearCache runs, so superseded keys stay in memory
        /// until then.
        /// </summary>
        private static readonly ConcurrentDictionary<string, Lazy<SppPackage>> packages =
            new ConcurrentDictionary<string, Lazy<SppPackage>>(StringComparer.OrdinalIgnoreCase);

        // formátový názov SPP (formatdefinition/@formatName) bez načítania celého balíka; kľúč je cesta + čas zmeny
        private static readonly ConcurrentDictionary<string, string> sppNames =
            new ConcurrentDictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The SapEfmFunctions instance created per generation is registered under this namespace
        /// for the mapping, interim and postprocess transforms and is also passed to validation.
        /// </summary>
        public const string SapExtensionNs = "urn:SAPBusinessOne:formatdefinition:extension";
        /// <summary>
        /// The package's own script object is registered under this namespace only when the package
        /// defines ScriptType.
        /// </summary>
        public const string ScriptNs = "urn:sap-b1-efm-scripts";

        private readonly EfmDbType dbType;
        private readonly Func<DbConnection> connectionFactory;
        private readonly string sppDirectory;

        /// <summary>
        /// Example: with OADM/TaxIdNum "123", objType 13 and ODOC/DocNum "5", BuildFileName
        /// produces "123_IN 5.xml".
        /// </summary>
        public const string DefaultFileNamePattern = "{OADM/TaxIdNum}_{ObjAbbrev} {ODOC/DocNum}.xml";

        /// <summary>Schéma pre Data Source tabuľky; null = aktuálna schéma.</summary>
        public string DbSchema { get; set; }

        /// <summary>
        /// Used as the timeout, in seconds, for every DbCommand issued here and is handed to the
        /// data-source builder; the constructor sets it to 60.
        /// </summary>
        public int CommandTimeout { get; set; }

        /// <summary>
        /// Off skips validation, Error turns every issue into an error and stops before
        /// postprocess, and any other mode (Warn by default) records the issues as warnings.
        /// </summary>
        public EfmValidationMode ValidationMode { get; set; }

        /// <summary>Šablóna mena súboru z <c>&lt;FileName&gt;</c>. Premenné {OADM/Tag}, {ObjType}, {DocEntry}, {ObjAbbrev}.</summary>
        public string FileNamePattern { get; set; }

        /// <summary>Adresár pre debug XML (medzikroky každého generovania); null = nič sa neukladá.</summary>
        public string DebugDirectory { get; set; }

        /// <summary>
        /// Optional callback for result summaries, load times and debug-save failures; exceptions
        /// it throws are swallowed by WriteLog.
        /// </summary>
        public Action<string> Log { get; set; }

        /// <summary>Premenné prostredia pre tokeny v Data Source SQL.</summary>
        public IDictionary<string, string> Tokens { get; private set; }

        /// <summary>
        /// Returns the trimmed value only if it has at most 20 characters, all of them letters,
        /// digits, '_' or '-'; otherwise it returns "". Example: " ab-1 " gives "ab-1", while "a b"
        /// and null give "". char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        static internal string BezpecnyToken(string value)
        {
            if (string.IsNullOrEmpty(value)) return "";
            string v = value.Trim();
            if (v.Length > 20) return "";
            foreach (char ch in v)
                if (!char.IsLetterOrDigit(ch) && ch != '_' && ch != '-') return "";
            return v;
        }

        /// <summary>
        /// The lambda only captures the string, so no connection exists yet when this check runs
        /// after the chained constructor.
        /// </summary>
        public EfmXmlGenerator(string sqlServerConnectionString, string sppDirectory)
            : this(EfmDbType.MsSql, () => new SqlConnection(sqlServerConnectionString), sppDirectory)
        {
            if (string.IsNullOrEmpty(sqlServerConnectionString)) throw new ArgumentNullException("sqlServerConnectionString");
        }

        /// <summary>
        /// sppDirectory may be null or empty; names then resolve only as direct file paths or
        /// through OFRM.
        /// </summary>
        public EfmXmlGenerator(EfmDbType dbType, Func<DbConnection> connectionFactory, string sppDirectory)
        {
            if (connectionFactory == null) throw new ArgumentNullException("connectionFactory");
            this.dbType = dbType;
            this.connectionFactory = connectionFactory;
            this.sppDirectory = sppDirectory;
            CommandTimeout = 60;
            ValidationMode = EfmValidationMode.Warn;
            FileNamePattern = DefaultFileNamePattern;
            Tokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            // Four preset tokens, each set to "Y"; callers can overwrite them or add entries
            // because the dictionary stays mutable and is case-insensitive.
            Tokens["EF100R"] = "Y"; Tokens["EF0JC"] = "Y"; Tokens["EFZAK"] = "Y"; Tokens["EFSNS"] = "Y";
        }

        /// <summary>
        /// Vygeneruje elektronickú faktúru.
        /// </summary>
        public EfmResult Generate(int objType, int docEntry, string sppName, string targetDirectory, string fileName = null)
        {
            // The package is resolved inside GenerateCore, so an unknown name or a broken package
            // becomes an "SPP" error in the result instead of an exception.
            return GenerateCore(objType, docEntry, sppName,
                () => GetPackage(sppName), targetDirectory, fileName);
        }

        /// <summary>Vygeneruje elektronickú faktúru zo SPP balíka v pamäti.
        /// Kľúčom vyrovnávacej pamäte je hash obsahu balíka.</summary>
        public EfmResult Generate(int objType, int docEntry, byte[] sppContent, string targetDirectory, string fileName = null)
        {
            // Identical bytes give the same SHA-1 key and so share one cached package. The label
            // uses the first 12 hex digits and is shown only until the loaded package's Name
            // replaces it.
            if (sppContent == null || sppContent.Length == 0) throw new ArgumentNullException("sppContent");
            string hash;
            using (var sha = System.Security.Cryptography.SHA1.Create())
                hash = BitConverter.ToString(sha.ComputeHash(sppContent)).Replace("-", "");
            return GenerateCore(objType, docEntry, "SPP#" + hash.Substring(0, 12),
                () => GetPackage("mem|" + hash, () => SppPackage.Load(new MemoryStream(sppContent, false))),
                targetDirectory, fileName);
        }

        private EfmResult GenerateCore(int objType, int docEntry, string sppLabel, Func<SppPackage> getPackage,
            string targetDirectory, string fileName)
        {
            var result = new EfmResult { ObjType = objType, DocEntry = docEntry, SppName = sppLabel };
            var watch = Stopwatch.StartNew();
            // Holds the name of the current stage so the catch block can prefix the error message
            // with it.
            string step = "SPP";
            try
            {
                SppPackage package = getPackage();
                result.SppName = package.Name;

                step = "DataSource";
                EfmTableCatalog catalog = EfmTableCatalog.Get(sppDirectory, dbType);
                // Union removes duplicates, so a table needed by both the package and the pattern
                // is queried once. Example: the default pattern adds OADM and ODOC, but only if
                // the catalog knows them.
                string[] wanted = package.GetTables(catalog).Union(PatternTables(FileNamePattern).Where(catalog.Contains)).ToArray();
                foreach (string name in package.UnknownTables(catalog))
                    result.Warnings.Add("SPP používa tabuľku DataSource/" + name + ", ktorá nie je v katalógu – nenačíta sa (doplniť do EfmDataSource.xml)");
                var builder = new EfmDataSourceBuilder(dbType, connectionFactory, DbSchema, CommandTimeout, catalog, Tokens);
                XmlDocument dataSource = builder.Build(objType, docEntry, wanted);
                // The preprocess receives no argument list, so the extension objects are not
                // available to it. Its output is also what BuildFileName reads later.
                XmlDocument prepared = package.Preprocess != null ? Transform(package.Preprocess, dataSource, null) : dataSource;
                SaveDebug(objType, docEntry, "1_DataSource", prepared);

                var functions = new SapEfmFunctions();
                var args = new XsltArgumentList();
                args.AddExtensionObject(SapExtensionNs, functions);
                if (package.ScriptType != null)
                    args.AddExtensionObject(ScriptNs, Activator.CreateInstance(package.ScriptType));

                step = "mapping";
                // The mapping reads a read-only XPathDocument built from the prepared document
                // rather than the XmlDocument itself.
                XmlDocument working = Transform(package.Rule, new XPathDocument(new XmlNodeReader(prepared)), args);
                SaveDebug(objType, docEntry, "2_Mapping", working);

                // Interim transforms run in package order, each taking the previous output as its
                // input.
                foreach (XslCompiledTransform interim in package.InterimSteps)
                {
                    step = "interim";
                    working = Transform(interim, working, args);
                }
                // Saved once after all interim steps; with no interim steps it matches the mapping
                // output.
                SaveDebug(objType, docEntry, "3_Interim", working);

                if (ValidationMode != EfmValidationMode.Off && package.Validation != null)
                {
                    step = "validácia";
                    List<string> issues = EfmValidator.Validate(package.Validation, working, functions);
                    if (ValidationMode == EfmValidationMode.Error) result.Errors.AddRange(issues);
                    else result.Warnings.AddRange(issues);
                    // In Error mode any issue ends the run here with no file written; the finally
                    // block still records the duration and logs the result.
                    if (result.Errors.Count > 0) return result;
                }

                step = "postprocess";
                XmlDocument final = package.Postprocess != null ? Transform(package.Postprocess, working, args) : working;

                step = "zápis";
                byte[] bytes = Serialize(final, package.Namespaces, package.Indent);
                // Decoded from the same bytes that are written to disk, so the string matches the
                // file without a byte-order mark.
                result.Xml = new UTF8Encoding(false).GetString(bytes);

                // An explicit fileName bypasses the pattern entirely.
                if (string.IsNullOrEmpty(fileName))
                    fileName = BuildFileName(FileNamePattern, prepared, objType, docEntry);
                Directory.CreateDirectory(targetDirectory);
                string target = Path.Combine(targetDirectory, fileName);
                WriteAtomic(target, bytes);

                result.FilePath = target;
                // Success becomes true only here, after the file has been written.
                result.Success = true;
            }
            catch (Exception e)
            {
                // Describe flattens the inner-exception chain into a single message line.
                result.Errors.Add(step + ": " + Describe(e));
            }
            finally
            {
                // Runs for every outcome, including the early return after failed validation.
                result.Duration = watch.Elapsed;
                WriteLog(result.ToString());
            }
            return result;
        }

        /// <summary>Zabudne načítané šablóny SPP a katalóg tabuliek (napr. po zmene súborov v adresári
        /// sppDirectory) — pri ďalšom generovaní sa načítajú nanovo.</summary>
        public static void ClearCache()
        {
            // The caches are static, so clearing them affects every generator instance in the
            // process.
            packages.Clear();
            sppNames.Clear();
            EfmTableCatalog.ClearCache();
        }

        // --- šablóny SPP ---------------------------------------------------

        private SppPackage GetPackage(string sppName)
        {
            // Resolution order: an existing file path is used directly; otherwise OFRM is searched
            // by Name, and only then the *.spp files in sppDirectory. With no directory, a name
            // missing from OFRM fails with the list of available formats.
            if (string.IsNullOrEmpty(sppName)) throw new ArgumentNullException("sppName");

            // 1) priamo cesta k súboru
            if (!File.Exists(sppName))
            {
                // 2) formát z DB tabuľky OFRM podľa Name
                SppPackage fromDb = GetPackageFromDatabase(sppName);
                if (fromDb != null) return fromDb;
                if (string.IsNullOrEmpty(sppDirectory))
                    throw new InvalidOperationException(
                        "Format '" + sppName + "' nie je v OFRM." + Environment.NewLine + PonukniFormaty());
            }

            string file = FindSppFile(sppName);
            // The last-write time is part of the key, so an edited file is loaded again, while the
            // old entry stays cached until ClearCache.
            DateTime time = File.GetLastWriteTimeUtc(file);
            return GetPackage(file + "|" + time.Ticks, () =>
            {
                using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.Read))
                    return SppPackage.Load(fs);
            });
        }

        private SppPackage GetPackageFromDatabase(string sppName)
        {
            // When several rows share the Name, the one with the highest AbsEntry is used; single
            // quotes are doubled to fit inside the N'...' literal.
            string where = " WHERE T0." + "\"Name\"" + " = N'" + sppName.Replace("'", "''") + "' "
                + "ORDER BY T0." + "\"AbsEntry\"" + " DESC";
            object abs;
            string hash;
            using (DbConnection conn = connectionFactory())
            {
                conn.Open();
                object[] row = EfmDataSourceBuilder.ReadFirstRow(conn, CommandTimeout,
                    EfmDataSourceBuilder.Dialect(
                        "SELECT T0." + "\"AbsEntry\"" + ", T0.\"Hash\" FROM {S}" + "\"OFRM\"" + " T0{NL}" + where, dbType, DbSchema));
                // No matching row returns null so the caller can fall back to the SPP directory.
                if (row == null) return null;
                abs = row[0];
                // A non-string Hash such as DBNull is treated as empty, which triggers hashing of
                // the content below.
                hash = row[1] is string ? (string)row[1] : "";
            }
            int absEntry = Convert.ToInt32(abs, CultureInfo.InvariantCulture);

            // kľúč vyrovnávacej pamäte je AbsEntry + Hash; keď je Hash prázdny, počíta sa z obsahu
            Func<byte[]> download = () =>
            {
                using (DbConnection conn = connectionFactory())
                {
                    conn.Open();
                    object[] row = EfmDataSourceBuilder.ReadFirstRow(conn, CommandTimeout,
                        EfmDataSourceBuilder.Dialect(
                            "SELECT T0." + "\"FileContnt\"" + " FROM {S}" + "\"OFRM\"" + " T0{NL}"
                            + " WHERE T0." + "\"AbsEntry\"" + " = " + absEntry.ToString(CultureInfo.InvariantCulture), dbType, DbSchema));
                    // A missing row or empty FileContnt throws, and GetPackage's failure handling
                    // then removes the cache entry so a later call retries.
                    byte[] content = row != null ? row[0] as byte[] : null;
                    if (content == null || content.Length == 0)
                        throw new InvalidDataException("OFRM AbsEntry=" + absEntry + " nemá obsah (FileContnt)");
                    return content;
                }
            };
            // With no stored Hash the content must be downloaded now to build the key, and the
            // loader reuses those bytes. With a Hash, a cache hit costs only the small query
            // above, and the content is downloaded only on a miss.
            if (hash.Length == 0)
            {
                byte[] content = download();
                using (var sha = System.Security.Cryptography.SHA1.Create())
                    hash = BitConverter.ToString(sha.ComputeHash(content)).Replace("-", "");
                return GetPackage("db|" + absEntry + "|" + hash, () => SppPackage.Load(new MemoryStream(content, false)));
            }
            return GetPackage("db|" + absEntry + "|" + hash, () => SppPackage.Load(new MemoryStream(download(), false)));
        }

        // vyrovnávacia pamäť zdieľaná cez inštancie
        private SppPackage GetPackage(string key, Func<SppPackage> load)
        {
            // GetOrAdd may call the factory more than once under contention, but that only creates
            // Lazy wrappers; the stored Lazy runs load at most once.
            Lazy<SppPackage> lazy = packages.GetOrAdd(key, k => new Lazy<SppPackage>(() =>
            {
                var sw = Stopwatch.StartNew();
                SppPackage loaded = load();
                WriteLog("EFM: načítaný formát '" + loaded.Name + "' (" + key + ") za "
                    + sw.ElapsedMilliseconds + " ms, tabuľky z DB podľa SPP");
                return loaded;
            }));
            try
            {
                // Lazy in its default mode caches an exception thrown by its factory, so without
                // the removal below every later call with this key would rethrow the same error.
                return lazy.Value;
            }
            catch
            {
                Lazy<SppPackage> failed;
                packages.TryRemove(key, out failed); // chybný balíček sa nemá ukladať do vyrovnávacej pamäte
                throw;
            }
        }

        /// <summary>
        /// Builds the text appended to the "not in OFRM" error, with one indented Name per OFRM row
        /// whose FrmatType is 'P'. Any failure returns a short message instead, so the original
        /// error is still raised.
        /// </summary>
        private string PonukniFormaty()
        {
            try
            {
                var result = new StringBuilder("V OFRM su tieto formaty:");
                using (DbConnection conn = connectionFactory())
                {
                    conn.Open();
                    using (DbCommand command = conn.CreateCommand())
                    {
                        command.CommandText = EfmDataSourceBuilder.Dialect(
                            "SELECT T0." + "\"Name\"" + " FROM {S}" + "\"OFRM\"" + " T0{NL} WHERE T0." + "\"FrmatType\"" + " = 'P' ORDER BY T0." + "\"Name\"", dbType, DbSchema);
                        command.CommandTimeout = CommandTimeout;
                        using (DbDataReader reader = command.ExecuteReader())
                            while (reader.Read())
                                result.Append(Environment.NewLine).Append("    ").Append(Convert.ToString(reader.GetValue(0)));
                    }
                }
                return result.ToString();
            }
            catch (Exception e)
            {
                return "Zoznam formatov z OFRM sa nepodarilo nacitat: " + e.Message;
            }
        }

        /// <summary>
        /// Tries an existing path first, then a *.spp file whose name without extension equals
        /// sppName, then the formatName stored inside each file. It throws if sppDirectory is
        /// missing or nothing matches.
        /// </summary>
        private string FindSppFile(string sppName)
        {
            if (File.Exists(sppName)) return Path.GetFullPath(sppName);
            if (string.IsNullOrEmpty(sppDirectory) || !Directory.Exists(sppDirectory))
                throw new DirectoryNotFoundException("Adresár so SPP neexistuje: " + sppDirectory);

            string[] all = Directory.GetFiles(sppDirectory, "*.spp");
            // názov súboru by mal zodpovedať formátovému názvu, ale nemusí – rozhoduje formatName v súbore
            foreach (string file in all)
                if (string.Equals(Path.GetFileNameWithoutExtension(file), sppName, StringComparison.OrdinalIgnoreCase))
                    return file;
            // formátový názov každého súboru sa číta len z @formatName (vyrovnávacia pamäť podľa cesty a času zmeny)
            foreach (string file in all)
            {
                string key = file + "|" + File.GetLastWriteTimeUtc(file).Ticks;
                // The formatName is cached per path and timestamp, so unchanged files are not
                // reread on later lookups; under contention ReadFormatName may still run more than
                // once for one key.
                string fileName = sppNames.GetOrAdd(key, k => SppPackage.ReadFormatName(file));
                if (string.Equals(fileName, sppName, StringComparison.OrdinalIgnoreCase))
                    return file;
            }
            throw new FileNotFoundException("SPP '" + sppName + "' sa nenašiel v " + sppDirectory);
        }

        // --- pomocné -------------------------------------------------------

        private static XmlDocument Transform(XslCompiledTransform xslt, IXPathNavigable input, XsltArgumentList args)
        {
            var result = new XmlDocument();
            // The writer must be disposed before the document is returned so that all output is
            // flushed into it.
            using (XmlWriter writer = result.CreateNavigator().AppendChild())
                xslt.Transform(input, args, writer);
            return result;
        }

        /// <summary>
        /// Example: with namespaces [("cac","urn:a"),("x","urn:a")] and a root in "urn:r", the root
        /// gets xmlns="urn:r" and, if any element or attribute uses urn:a, xmlns:cac="urn:a". Each
        /// declaration is added once, in order of first use.
        /// </summary>
        internal static byte[] Serialize(XmlDocument output, IList<KeyValuePair<string, string>> namespaces, bool indent)
        {
            XDocument document;
            using (var reader = new XmlNodeReader(output))
                document = XDocument.Load(reader);
            XElement root = document.Root;
            // Fails when the final document has no root element, for example when the postprocess
            // produced nothing.
            if (root == null) throw new InvalidOperationException("postprocess nevytvoril žiadny výstup");

            // deklarácie menných priestorov sa odstránia a zapíšu nanovo na koreňový prvok
            foreach (XAttribute declaration in root.DescendantsAndSelf().Attributes().Where(a => a.IsNamespaceDeclaration).ToList())
                declaration.Remove();

            string rootUri = root.Name.NamespaceName;
            var declarations = new List<XAttribute>();
            if (rootUri.Length > 0) declarations.Add(new XAttribute("xmlns", rootUri));

            var prefixes = new Dictionary<string, string>();
            // The first prefix listed for a URI wins, and the root URI is skipped because it is
            // already the default namespace.
            foreach (var pair in namespaces)
                if (pair.Value != rootUri && !prefixes.ContainsKey(pair.Value))
                    prefixes.Add(pair.Value, pair.Key);

            var declared = new HashSet<string>();
            foreach (XElement element in root.DescendantsAndSelf())
            {
                AddDeclaration(element.Name.Namespace, prefixes, declared, declarations);
                foreach (XAttribute attribute in element.Attributes())
                    AddDeclaration(attribute.Name.Namespace, prefixes, declared, declarations);
            }

            // The remaining root attributes are copied and re-added after the declarations, so the
            // xmlns attributes come first in the output.
            var existing = root.Attributes().Select(a => new XAttribute(a)).ToList();
            root.RemoveAttributes();
            root.Add(declarations);
            root.Add(existing);

            // The writer settings below give UTF-8 without a byte-order mark, two-space
            // indentation and CRLF line breaks; NewLineHandling.Replace also converts line breaks
            // inside text to CRLF.
            document.Declaration = new XDeclaration("1.0", "utf-8", null);
            var settings = new XmlWriterSettings
            {
                Encoding = new UTF8Encoding(false),
                Indent = indent,
                IndentChars = "  ",
                NewLineChars = "\r\n",
                NewLineHandling = NewLineHandling.Replace
            };
            using (var stream = new MemoryStream())
            {
                using (XmlWriter writer = XmlWriter.Create(stream, settings))
                    document.Save(writer);
                // ToArray is read only after the writer has been disposed and flushed.
                return stream.ToArray();
            }
        }

        private static void AddDeclaration(XNamespace ns, Dictionary<string, string> prefixes,
            HashSet<string> declared, List<XAttribute> declarations)
        {
            string prefix;
            // declared.Add returns false for a URI already seen, which keeps each declaration from
            // being added twice.
            if (ns != XNamespace.None && prefixes.TryGetValue(ns.NamespaceName, out prefix) && declared.Add(ns.NamespaceName))
                declarations.Add(new XAttribute(XNamespace.Xmlns + prefix, ns.NamespaceName));
        }

        /// <summary>
        /// ObjType, DocEntry and ObjAbbrev are substituted directly; any other token is evaluated
        /// as an XPath below /DataSource, and a missing node gives "". Example: "{OADM/TaxIdNum}"
        /// with value " SK1/2 " becomes "SK1_2" after trimming and replacement of invalid file-name
        /// characters.
        /// </summary>
        private static string BuildFileName(string pattern, XmlDocument dataSource, int objType, int docEntry)
        {
            XPathNavigator navi = dataSource.CreateNavigator();
            string result = Regex.Replace(pattern, @"\{([^}]+)\}", m =>
            {
                string token = m.Groups[1].Value;
                if (token == "ObjType") return objType.ToString(CultureInfo.InvariantCulture);
                if (token == "DocEntry") return docEntry.ToString(CultureInfo.InvariantCulture);
                if (token == "ObjAbbrev") return ObjAbbrev(objType);
                XPathNavigator found = navi.SelectSingleNode("/DataSource/" + token);
                return found == null ? "" : found.Value.Trim();
            });
            foreach (char invalid in Path.GetInvalidFileNameChars())
                result = result.Replace(invalid, '_');
            return result;
        }

        private static string ObjAbbrev(int objType)
        {
            // The five listed object types get fixed two-letter codes; any other type yields its
            // number, so 17 gives "17".
            switch (objType)
            {
                case 13: return "IN";
                case 14: return "CN";
                case 165: return "CS";
                case 166: return "CV";
                case 203: return "DT";
                default: return objType.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>Názvy tabuliek použitých v šablóne mena výstupného súboru ({TABUĽKA/Tag}).</summary>
        private static IEnumerable<string> PatternTables(string pattern)
        {
            if (string.IsNullOrEmpty(pattern)) return Enumerable.Empty<string>();
            // Takes the text before the first slash of each brace. The default pattern yields OADM
            // and ODOC, while "{ObjType}" has no slash and yields nothing.
            return Regex.Matches(pattern, @"\{([A-Za-z0-9_]+)/").Cast<Match>().Select(m => m.Groups[1].Value);
        }

        private static void WriteAtomic(string path, byte[] bytes)
        {
            // Writing to a .tmp file first leaves an existing target untouched if writing fails; a
            // leftover .tmp file from an earlier run is overwritten.
            string temp = path + ".tmp";
            File.WriteAllBytes(temp, bytes);
            // File.Move throws when the destination exists, so the old file is deleted first.
            if (File.Exists(path)) File.Delete(path);
            File.Move(temp, path);
        }

        private void SaveDebug(int objType, int docEntry, string step, XmlDocument doc)
        {
            if (string.IsNullOrEmpty(DebugDirectory)) return;
            try
            {
                Directory.CreateDirectory(DebugDirectory);
                // The name is objType_docEntry_step.xml, so each run overwrites the previous debug
                // files for the same document.
                doc.Save(Path.Combine(DebugDirectory, string.Format("{0}_{1}_{2}.xml", objType, docEntry, step)));
            }
            catch (Exception e)
            {
                // Failures are only logged, so debug output can never fail a generation.
                WriteLog("EFM debug: " + e.Message);
            }
        }

        private void WriteLog(string text)
        {
            // Log is read once into a local, and exceptions from the callback are swallowed so
            // logging cannot change the result.
            Action<string> log = Log;
            if (log == null) return;
            try { log(text); } catch { }
        }

        internal static string Describe(Exception ex)
        {
            var parts = new List<string>();
            Exception current = ex;
            while (current != null)
            {
                // TargetInvocationException wrappers and repeated messages are skipped. Example:
                // "A" wrapping a TargetInvocationException that wraps "B" gives "A -> B".
                if (!(current is TargetInvocationException) && !parts.Contains(current.Message))
                    parts.Add(current.Message);
                current = current.InnerException;
            }
            return string.Join(" -> ", parts);
        }
    }
}
