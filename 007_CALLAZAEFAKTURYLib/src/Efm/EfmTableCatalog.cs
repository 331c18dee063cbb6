/*
 * Holds SQL query templates for named tables and a map from document object type to header table
 * name, built from a default set that an EfmDataSource.xml file can replace or extend. Get finds
 * that file, builds one catalog per database type and file timestamp, caches it and stores the
 * cache key as Version. Callers resolve the header table with HeaderTable, fetch query text with
 * GetTable and use FindReferencedTables to choose which tables a package needs. The placeholders
 * in the SQL are left unresolved here.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Katalóg tabuľkových definícií priameho čítania cez ADO.NET.
    ///
    /// Zdroj poradia:
    ///  1) <c>EfmDataSource.xml</c> (prepisuje alebo dopĺňa definície bez zmeny kódu),
    ///  2) interný predvolený zoznam.
    ///
    /// Placeholdery v <c>SQL</c>, ktoré nahrádza klient pri vytvorení pripojenia:
    ///   {S}        – schéma
    ///   {L}        – prefix riadkových tabuliek dokladu
    ///   {H}        – tabuľka hlavičky dokladu
    ///   {NL}       – doplnok za aliasom tabuľky
    ///   {DocEntry} – kľúč dokladu
    ///   {ObjType}  – typ objektu dokladu
    /// </summary>
    internal sealed class EfmTableCatalog
    {
        public const string OverrideFileName = "EfmDataSource.xml";

        /// <summary>
        /// One named query template; OrderBy is never null when built through Add, and Vzdy makes
        /// the table included whether or not the package text mentions it.
        /// </summary>
        internal sealed class TableDef
        {
            public string Name;
            public string Sql;
            public string[] OrderBy; // stĺpce zoradenia riadkov
            public bool Vzdy;
        }

        public string Version { get; private set; }

        /// <summary>
        /// Ordinal, case-sensitive keys, so an override named ocrd adds a new entry instead of
        /// replacing OCRD.
        /// </summary>
        private readonly Dictionary<string, TableDef> tables = new Dictionary<string, TableDef>(StringComparer.Ordinal);
        private readonly Dictionary<int, string> objTypes = new Dictionary<int, string>();

        /// <summary>
        /// Builds a scalar subquery reading one column of the current document's header, e.g.
        /// Hdr("CardCode") gives (SELECT D."CardCode" FROM {S}"{H}" D{NL} WHERE D."DocEntry" =
        /// {DocEntry}), which related tables then compare against.
        /// </summary>
        private static string Hdr(string column)
        {
            // subselect stĺpca z hlavičky dokladu
            return "(SELECT D.\"" + column + "\" FROM {S}\"{H}\" D{NL} WHERE D.\"DocEntry\" = {DocEntry})";
        }

        /// <summary>
        /// Registers or replaces the definition under name; orderBy is split on commas and trimmed,
        /// so " AbsEntry , LineSeq" becomes AbsEntry and LineSeq, and null or empty gives an empty
        /// array.
        /// </summary>
        private void Add(string name, string sql, string orderBy = null, bool vzdy = false)
        {
            tables[name] = new TableDef
            {
                Name = name,
                Sql = sql,
                Vzdy = vzdy,
                OrderBy = string.IsNullOrEmpty(orderBy) ? new string[0] :
                    orderBy.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray()
            };
        }

        /// <summary>
        /// Private so instances come only from Get; the defaults filled here are what LoadOverride
        /// later replaces or extends.
        /// </summary>
        private EfmTableCatalog()
        {
            objTypes[13] = "OINV";   // A/R Invoice
            objTypes[14] = "ORIN";   // A/R Credit Memo
            objTypes[165] = "OCSI";
            objTypes[166] = "OCSV";
            objTypes[203] = "ODPI";  // A/R Down Payment Invoice

            Add("OADM", "SELECT T0.* FROM {S}\"OADM\" T0{NL}");
            Add("ADM1", "SELECT T0.* FROM {S}\"ADM1\" T0{NL}");
            Add("ADM2", "SELECT T0.* FROM {S}\"ADM2\" T0{NL}");
            Add("ODOC", "SELECT T0.* FROM {S}\"{H}\" T0{NL} WHERE T0.\"DocEntry\" = {DocEntry}");

            // Riadky dokladu: tabuľky 5 a 16 podľa AbsEntry – ostatné podľa DocEntry
            for (int i = 1; i <= 28; i++)
            {
                string keyCol = (i == 5 || i == 16) ? "AbsEntry" : "DocEntry";
                // Yields DOC1 to DOC28 from the tables {L}1 to {L}28, all sorted by the same four
                // row columns.
                Add("DOC" + i,
                    "SELECT T0.* FROM {S}\"{L}" + i + "\" T0{NL} WHERE T0.\"" + keyCol + "\" = {DocEntry}",
                    "VisOrder,LineNum,LineSeq,ChildNum");
            }

            // Odberateľ
            Add("OCRD", "SELECT T0.* FROM {S}\"OCRD\" T0{NL} WHERE T0.\"CardCode\" = " + Hdr("CardCode"));
            // Each customer sub-table is filtered by the document's CardCode and sorted by
            // AdresType then LineNum.
            foreach (string t in new[] { "CRD1", "CRD2", "CRD3", "CRD4", "CRD5", "CRD6", "CRD7", "CRD8", "CRD9", "CRDC", "CRD11", "CRD12", "CRD13", "CRD14" })
                Add(t, "SELECT T0.* FROM {S}\"" + t + "\" T0{NL} WHERE T0.\"CardCode\" = " + Hdr("CardCode"), "AdresType,LineNum");

            Add("OCPR", "SELECT T0.* FROM {S}\"OCPR\" T0{NL} WHERE T0.\"CntctCode\" = " + Hdr("CntctCode"));
            Add("OCTG", "SELECT T0.* FROM {S}\"OCTG\" T0{NL} WHERE T0.\"GroupNum\" = " + Hdr("GroupNum"));
            Add("CTG1", "SELECT T0.* FROM {S}\"CTG1\" T0{NL} WHERE T0.\"CTGCode\" = " + Hdr("GroupNum"), "IntsNo");
            Add("OPYM", "SELECT T0.* FROM {S}\"OPYM\" T0{NL} WHERE T0.\"PayMethCod\" = " + Hdr("PeyMethod"));
            Add("PYM1", "SELECT T0.* FROM {S}\"PYM1\" T0{NL} WHERE T0.\"PymCode\" = " + Hdr("PeyMethod"));
            // Bankové účty: najprv účet z dokladu, potom predvolený účet spoločnosti (OADM), potom ostatné
            Add("DSC1", "SELECT T0.* FROM {S}\"DSC1\" T0{NL} CROSS JOIN {S}\"OADM\" A{NL} CROSS JOIN (SELECT D.\"BankCode\", D.\"BnkAccount\" FROM {S}\"{H}\" D{NL} WHERE D.\"DocEntry\" = {DocEntry}) B ORDER BY CASE WHEN T0.\"BankCode\" = B.\"BankCode\" AND T0.\"Account\" = B.\"BnkAccount\" THEN 0 WHEN T0.\"BankCode\" = A.\"DflBnkCode\" AND T0.\"Account\" = A.\"DflBnkAcct\" THEN 1 ELSE 2 END, T0.\"AbsEntry\"");
            Add("ODSC", "SELECT T0.* FROM {S}\"ODSC\" T0{NL}");

            // Dane dokladu: TAX1 → OTAX cez SrcObjAbs = DocEntry, SrcObjType = ObjType
            Add("TAX1", "SELECT T0.* FROM {S}\"TAX1\" T0{NL} INNER JOIN {S}\"OTAX\" H{NL} ON H.\"AbsEntry\" = T0.\"AbsEntry\" " +
                        "WHERE H.\"SrcObjType\" = '{ObjType}' AND H.\"SrcObjAbs\" = {DocEntry}", "AbsEntry,LineSeq");
            Add("OVTG", "SELECT T0.* FROM {S}\"OVTG\" T0{NL}");
            Add("NNM1", "SELECT T0.* FROM {S}\"NNM1\" T0{NL} WHERE T0.\"Series\" = " + Hdr("Series"));
            Add("OCRN", "SELECT T0.* FROM {S}\"OCRN\" T0{NL} WHERE T0.\"CurrCode\" = " + Hdr("DocCur"));
            Add("OSLP", "SELECT T0.* FROM {S}\"OSLP\" T0{NL} WHERE T0.\"SlpCode\" = " + Hdr("SlpCode"));
            Add("OHEM", "SELECT T0.* FROM {S}\"OHEM\" T0{NL} WHERE T0.\"empID\" = " + Hdr("OwnerCode"));

            Add("OUNCL", "SELECT T0.* FROM {S}\"OUNCL\" T0{NL} WHERE T0.\"AbsEntry\" IN " +
                        "(SELECT L.\"CommClass\" FROM {S}\"{L}1\" L{NL} WHERE L.\"DocEntry\" = {DocEntry})");

            // Marks the built-in set; Get overwrites this with the cache key.
            Version = "default";
        }

        private static readonly ConcurrentDictionary<string, EfmTableCatalog> cache = new ConcurrentDictionary<string, EfmTableCatalog>();

        /// <summary>
        /// The key is dbType plus either the found file path with its last write time in ticks or
        /// the word default, so editing the file yields a new key and a freshly loaded catalog
        /// while older entries stay until ClearCache. A null from the file search means no
        /// override. The factory may run more than once under a race, but GetOrAdd keeps only one
        /// result.
        /// </summary>
        public static EfmTableCatalog Get(string directory, EfmDbType dbType)
        {
            string file = SppAdresar.m_NajdiSubor(directory, OverrideFileName);
            bool exists = file != null;
            string key = dbType + "|" + (exists ? file + "|" + File.GetLastWriteTimeUtc(file).Ticks : "default");
            return cache.GetOrAdd(key, k =>
            {
                var c = new EfmTableCatalog();
                if (exists) c.LoadOverride(file, dbType);
                c.Version = k;
                return c;
            });
        }

        public static void ClearCache()
        {
            cache.Clear();
        }

        /// <summary>
        /// Table elements without a Db attribute are applied first and those whose Db equals dbType
        /// (ignoring case) second, so a database-specific definition wins over a generic one of the
        /// same name. The element text becomes the SQL; a missing OrderBy or Always keeps the
        /// earlier definition's value, and Always counts only when it reads Y. Empty text leaves an
        /// entry that FindReferencedTables skips. A non-numeric ObjType Id makes int.Parse throw.
        /// </summary>
        private void LoadOverride(string file, EfmDbType dbType)
        {
            var doc = new XmlDocument();
            doc.Load(file);
            var nodes = doc.SelectNodes("/EfmDataSource/Table").Cast<XmlElement>().ToList();
            foreach (var node in nodes.Where(x => x.GetAttribute("Db").Length == 0)
                                      .Concat(nodes.Where(x => string.Equals(x.GetAttribute("Db"), dbType.ToString(), StringComparison.OrdinalIgnoreCase))))
            {
                string name = node.GetAttribute("Name");
                TableDef def;
                tables.TryGetValue(name, out def);
                string orderBy = node.HasAttribute("OrderBy") ? node.GetAttribute("OrderBy") : (def == null ? null : string.Join(",", def.OrderBy));
                bool vzdy = node.HasAttribute("Always") ? node.GetAttribute("Always").Trim().ToUpperInvariant() == "Y" : (def != null && def.Vzdy);
                Add(name, node.InnerText.Trim(), orderBy, vzdy);
            }
            foreach (var node in doc.SelectNodes("/EfmDataSource/ObjType").Cast<XmlElement>())
                objTypes[int.Parse(node.GetAttribute("Id"), CultureInfo.InvariantCulture)] = node.GetAttribute("Table");
        }

        public bool Contains(string table)
        {
            return tables.ContainsKey(table);
        }

        public TableDef GetTable(string table)
        {
            TableDef def;
            return tables.TryGetValue(table, out def) ? def : null;
        }

        public string HeaderTable(int objType)
        {
            string table;
            // An unmapped type and a type mapped to an empty name both throw, so an override
            // ObjType with an empty Table attribute disables that type.
            if (!objTypes.TryGetValue(objType, out table) || string.IsNullOrEmpty(table))
                throw new NotSupportedException("Nepodporovaný ObjType " + objType + " (doplniť <ObjType> do " + OverrideFileName + ")");
            return table;
        }

        /// <summary>
        /// Tabuľky, na ktoré sa text balíka (XSL a skripty) odkazuje, plus tabuľky označené ako vždy potrebné.
        /// ODOC je vždy.
        /// </summary>
        public string[] FindReferencedTables(string text)
        {
            // ODOC is added first and skipped in the loop, so it appears exactly once and at the
            // front; the rest follow dictionary enumeration order.
            var result = new List<string> { "ODOC" };
            foreach (var def in tables.Values)
            {
                if (def.Name == "ODOC" || string.IsNullOrWhiteSpace(def.Sql)) continue;
                // The lookarounds forbid a letter or digit on either side, so CRD1 does not match
                // inside CRD12 or ACRD1; Vzdy tables are added without any match.
                if (def.Vzdy || Regex.IsMatch(text, @"(?<![A-Za-z0-9])" + Regex.Escape(def.Name) + @"(?![A-Za-z0-9])"))
                    result.Add(def.Name);
            }
            return result.ToArray();
        }
    }
}
