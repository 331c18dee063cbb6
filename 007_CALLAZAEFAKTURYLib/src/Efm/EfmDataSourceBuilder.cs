/*
 * Turns one database document into the DataSource XML. Build takes the header table from the
 * catalog and derives the line-table prefix by dropping its first character. It then looks up up
 * to two levels of source documents through the lines' BaseType. For each requested catalog table
 * it substitutes the tokens into the table's SQL, runs the query on the same connection, sorts the
 * rows in code and writes them out. A table whose SQL needs a source level that was not found is
 * skipped. Build throws if the result holds no ODOC record.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace CALLAZA.EFAKTURY.Lib.Efm
{
    /// <summary>
    /// Daten-Adapter: baut aus der Datenbank das DataSource-XML:
    ///  <code>
    ///  Document / Table[@Name] / Records / Record / Field[@Name] (Text)
    ///  </code>
    /// </summary>
    internal sealed class EfmDataSourceBuilder
    {
        // BaseType der Belegzeilen -> Kopftabelle des Quellbelegs für die dynamischen {SRC*}-Tokens.
        internal static readonly Dictionary<int, string> c_dicZdroj = new Dictionary<int, string>() {
            { 13, "OINV" },
            { 14, "ORIN" },
            { 15, "ODLN" },
            { 17, "ORDR" },
            { 23, "OQUT" },
            { 203, "ODPI" }
        };

        /// <summary>
        /// Selects the SQL dialect in Dialect: MsSql gets the NOLOCK hint, Hana gets the quoted
        /// schema prefix.
        /// </summary>
        private readonly EfmDbType dbType;
        /// <summary>
        /// Called once per Build(objType, docEntry, tableNames) call; that call disposes the
        /// connection it returns.
        /// </summary>
        private readonly Func<DbConnection> connectionFactory;
        /// <summary>
        /// Used only as a quoted prefix for Hana, with any double quotes removed from it.
        /// </summary>
        private readonly string schema;
        /// <summary>
        /// Applied to every command issued by this class, including the source lookups.
        /// </summary>
        private readonly int commandTimeout;
        private readonly EfmTableCatalog catalog;
        /// <summary>
        /// Optional extra replacements for the SQL. When this is null, Resolve skips them.
        /// </summary>
        private readonly IDictionary<string, string> tokens;

        /// <summary>
        /// Builds without extra SQL tokens.
        /// </summary>
        public EfmDataSourceBuilder(EfmDbType dbType, Func<DbConnection> connectionFactory, string schema, int commandTimeout, EfmTableCatalog catalog)
            : this(dbType, connectionFactory, schema, commandTimeout, catalog, null) { }

        public EfmDataSourceBuilder(EfmDbType dbType, Func<DbConnection> connectionFactory, string schema, int commandTimeout, EfmTableCatalog catalog, IDictionary<string, string> tokens)
        {
            this.dbType = dbType;
            this.connectionFactory = connectionFactory;
            this.schema = schema;
            this.commandTimeout = commandTimeout;
            this.catalog = catalog;
            this.tokens = tokens; // zusätzliche {Tokens} der SQL-Definitionen
        }

        /// <summary>
        /// Opens a fresh connection from the factory and builds with it. The using block disposes
        /// the connection even when Build throws.
        /// </summary>
        public XmlDocument Build(int objType, int docEntry, IEnumerable<string> tableNames)
        {
            using (var connection = connectionFactory())
            {
                connection.Open();
                return Build(connection, objType, docEntry, tableNames);
            }
        }

        /// <summary>
        /// The connection must already be open. All lookups and table queries of one call run on it
        /// one after another.
        /// </summary>
        public XmlDocument Build(DbConnection connection, int objType, int docEntry, IEnumerable<string> tableNames)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            string header = catalog.HeaderTable(objType);
            // For header OINV, lines is INV, and queries reach the line table INV1 through "{L}1".
            string lines = header.Substring(1);

            var doc = new XmlDocument();
            // The writer appends straight into the empty document. The ODOC check runs after this
            // block, once the writer is closed.
            using (XmlWriter w = doc.CreateNavigator().AppendChild())
            {
                // Quelltabelle aus dem Beleg (BaseType der Zeilen -> Kopftabelle des Quellbelegs)
                string src = ZistiZdroj(connection, lines, docEntry);
                // Both source lookups run once, before any table, so every table sees the same
                // source levels. An empty src skips the second lookup.
                string srcLines = src.Length > 0 ? src.Substring(1) : ""; // OINV -> INV1
                // zweite Stufe: MIN(BaseType) ueber die Zeilen des Quellbelegs
                string src2 = srcLines.Length == 0 ? "" : ZistiZdroj2(connection, lines, srcLines, docEntry);
                // Follows the same rule as srcLines, e.g. ORDR gives RDR.
                string src2Lines = src2.Length > 0 ? src2.Substring(1) : "";

                // One Table element is written per catalog table that passes the filters, in the
                // order of tableNames.
                w.WriteStartElement("Document");
                foreach (string tableName in tableNames)
                {
                    EfmTableCatalog.TableDef def = catalog.GetTable(tableName);
                    // Unknown names and entries without SQL are skipped without any report.
                    if (def == null || string.IsNullOrWhiteSpace(def.Sql)) continue;
                    // ohne Quellbeleg werden Tabellen mit den entsprechenden {SRC*}-Tokens ausgelassen
                    if (src.Length == 0 && (def.Sql.IndexOf("{SRC1H}", StringComparison.Ordinal) >= 0 || def.Sql.IndexOf("{SRC1L}", StringComparison.Ordinal) >= 0)) continue;
                    // Same rule for the second source level. A table that uses both levels needs
                    // both to be found.
                    if (src2.Length == 0 && (def.Sql.IndexOf("{SRC2H}", StringComparison.Ordinal) >= 0 || def.Sql.IndexOf("{SRC2L}", StringComparison.Ordinal) >= 0)) continue;
                    WriteTable(w, connection, def, Resolve(def.Sql, header, lines, objType, docEntry, src, srcLines, src2, src2Lines));
                }
                w.WriteEndElement();
            }
            // ODOC must be among the requested tables and must return at least one row. A missing
            // document and a request without ODOC both end in this exception.
            if (doc.SelectSingleNode("/Document/Table[@Name='ODOC']/Records/Record") == null)
                throw new InvalidOperationException(string.Format("Doklad {0} DocEntry={1} neexistuje", header, docEntry));
            return doc;
        }

        /// <summary>{S} -> Schema-Qualifier, {NL} -> NOLOCK-Suffix (MSSQL).</summary>
        internal static string Dialect(string sql, EfmDbType dbType, string schema)
        {
            string schemaPrefix = "";
            // Example: Hana with schema MYDB turns {S}"INV1" into "MYDB"."INV1". MsSql leaves {S}
            // empty, so the name stays unqualified, and {NL} becomes WITH (NOLOCK).
            if (dbType == EfmDbType.Hana && !string.IsNullOrEmpty(schema))
                schemaPrefix = "\"" + schema.Replace("\"", "") + "\".";
            // MS SQL gets the NOLOCK hint and no schema prefix; HANA gets no lock hint.
            return sql.Replace("{S}", schemaPrefix).Replace("{NL}", dbType == EfmDbType.MsSql ? " WITH (NOLOCK)" : "");
        }

        /// <summary>Erste Zeile eines statischen SQLs (ohne Parameter), oder null.</summary>
        internal static object[] ReadFirstRow(DbConnection connection, int commandTimeout, string sql)
        {
            // Only the first row is read and any further rows are ignored. Database errors come
            // back as InvalidOperationException with the SQL text appended.
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.CommandTimeout = commandTimeout;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        // Returns null, not an empty array, when there are no rows; callers check
                        // for null.
                        if (!reader.Read()) return null;
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        return values;
                    }
                }
            }
            catch (DbException e) { throw new InvalidOperationException(e.Message + "\r\n" + sql, e); }
        }

        /// <summary>Kopftabelle des Quellbelegs (z. B. OINV) aus MIN(BaseType) der Belegzeilen. Ohne Quellbeleg "".</summary>
        private string ZistiZdroj(DbConnection connection, string lines, int docEntry)
        {
            // Any failure, including the wrapped database error or a BaseType that cannot be
            // converted, yields "". The document is then treated as having no source.
            try
            {
                // Example: lines INV and docEntry 42 query "INV1" T0 WHERE T0."DocEntry" = 42 AND
                // T0."BaseType" > 0. MIN picks a single base type when the lines were copied from
                // several kinds of document.
                string sql = Dialect("SELECT MIN(T0.\"BaseType\") FROM {S}\"{L}1\" T0{NL} WHERE T0.\"DocEntry\" = {DocEntry} AND T0.\"BaseType\" > 0", dbType, schema)
                    .Replace("{L}", lines)
                    .Replace("{DocEntry}", docEntry.ToString(CultureInfo.InvariantCulture));
                object[] row = ReadFirstRow(connection, commandTimeout, sql);
                // MIN over no matching rows still returns one row holding NULL, so the DBNull
                // check is the usual no-source path.
                if (row == null || row.Length == 0 || row[0] == null || row[0] == DBNull.Value) return "";

                string value;
                int bt = Convert.ToInt32(row[0], CultureInfo.InvariantCulture);
                // Base types missing from c_dicZdroj count as no source.
                return c_dicZdroj.TryGetValue(bt, out value) ? value : "";
            }
            catch { return ""; }
        }

        /// <summary>Zweite Stufe: MIN(BaseType) ueber die Zeilen des Quellbelegs, auf die sich die Belegzeilen beziehen. Ohne Quellbeleg "".</summary>
        private string ZistiZdroj2(DbConnection connection, string lines, string srcLines, int docEntry)
        {
            try
            {
                // Joins each line to the source line it came from (BaseEntry and BaseLine into the
                // {SRC1L}1 table) and takes the smallest BaseType found there. For example, lines
                // INV with srcLines RDR reads the RDR1 rows that INV1 refers to.
                string sql = Dialect("SELECT MIN(S.\"BaseType\") FROM {S}\"{L}1\" L{NL} INNER JOIN {S}\"{SRC1L}1\" S{NL} ON S.\"DocEntry\" = L.\"BaseEntry\" AND S.\"LineNum\" = L.\"BaseLine\" WHERE L.\"DocEntry\" = {DocEntry} AND L.\"BaseType\" > 0 AND S.\"BaseType\" > 0", dbType, schema)
                    .Replace("{SRC1L}", srcLines)
                    .Replace("{L}", lines)
                    .Replace("{DocEntry}", docEntry.ToString(CultureInfo.InvariantCulture));
                object[] row = ReadFirstRow(connection, commandTimeout, sql);
                // NULL means none of the source lines has a base of its own.
                if (row == null || row.Length == 0 || row[0] == null || row[0] == DBNull.Value) return "";

                string value;
                int bt = Convert.ToInt32(row[0], CultureInfo.InvariantCulture);
                return c_dicZdroj.TryGetValue(bt, out value) ? value : "";
            }
            catch { return ""; }
        }

        private string Resolve(string sql, string header, string lines, int objType, int docEntry)
        {
            return Resolve(sql, header, lines, objType, docEntry, "", "", "", "");
        }

        private string Resolve(string sql, string header, string lines, int objType, int docEntry, string srcHeader, string srcLines, string src2Header, string src2Lines)
        {
            // Example on MsSql: header OINV and docEntry 42 turn {S}"{H}" T0{NL} WHERE
            // T0."DocEntry" = {DocEntry} into "OINV" T0 WITH (NOLOCK) WHERE T0."DocEntry" = 42.
            string s = Dialect(sql, dbType, schema)
                .Replace("{SRC2H}", src2Header)
                .Replace("{SRC2L}", src2Lines)
                .Replace("{SRC1H}", srcHeader)
                .Replace("{SRC1L}", srcLines)
                .Replace("{H}", header)
                .Replace("{L}", lines)
                .Replace("{DocEntry}", docEntry.ToString(CultureInfo.InvariantCulture))
                .Replace("{ObjType}", objType.ToString(CultureInfo.InvariantCulture));
            // zusaetzliche SQL-Tokens
            if (tokens != null)
            {
                // The extra tokens are applied last, so a key equal to a built-in token finds
                // nothing left to replace. Each value passes through EfmXmlGenerator.BezpecnyToken
                // before it goes in.
                foreach (KeyValuePair<string, string> token in tokens)
                    s = s.Replace("{" + token.Key + "}", EfmXmlGenerator.BezpecnyToken(token.Value));
            }
            return s;
        }

        /// <summary>
        /// Reads all rows into memory first, because sorting happens in code after the reader is
        /// closed. Only then does it write the Table element.
        /// </summary>
        private void WriteTable(XmlWriter w, DbConnection connection, EfmTableCatalog.TableDef def, string sql)
        {
            var rows = new List<object[]>();
            string[] columns;
            try
            {
                using (DbCommand command = connection.CreateCommand())
                {
                    command.CommandText = sql;
                    command.CommandTimeout = commandTimeout;
                    using (DbDataReader reader = command.ExecuteReader())
                    {
                        // Column names come from the reader, so they are known even for zero rows.
                        // They become the Field Name attributes.
                        columns = new string[reader.FieldCount];
                        for (int i = 0; i < columns.Length; i++) columns[i] = reader.GetName(i);
                        while (reader.Read())
                        {
                            var values = new object[columns.Length];
                            reader.GetValues(values);
                            rows.Add(values);
                        }
                    }
                }
            }
            catch (DbException e)
            {
                // The message names the catalog table and carries the failing SQL.
                throw new InvalidOperationException(string.Format("SQL pre tabuľku {0}: {1}\r\n{2}", def.Name, e.Message, sql), e);
            }

            rows = Sort(rows, columns, def.OrderBy);

            // The Table element is written even with zero rows, which leaves an empty Records
            // element.
            w.WriteStartElement("Table");
            w.WriteAttributeString("Name", def.Name);
            w.WriteStartElement("Records");
            foreach (object[] row in rows)
            {
                w.WriteStartElement("Record");
                for (int i = 0; i < columns.Length; i++)
                {
                    // NULL and binary values give null here, so a record may end up with no Field
                    // element at all.
                    string value = FormatValue(row[i]);
                    if (value == null) continue; // NULL-Feld auslassen
                    w.WriteStartElement("Field");
                    w.WriteAttributeString("Name", columns[i]);
                    w.WriteString(value);
                    w.WriteEndElement();
                }
                w.WriteEndElement();
            }
            w.WriteEndElement();
            w.WriteEndElement();
        }

        /// <summary>
        /// Stabile Sortierung nach den OrderBy-Spalten des Katalogs: Vergleich der
        /// Werte (Zahlen als Zahlen, sonst ordinal als String).
        /// </summary>
        private static List<object[]> Sort(List<object[]> rows, string[] columns, string[] orderBy)
        {
            // OrderBy names are matched to result columns ignoring case, and names absent from the
            // result are dropped. For example, orderBy {LineNum, X} with columns {DocEntry,
            // LINENUM} sorts by column 1 only.
            var keys = orderBy.Select(c => Array.FindIndex(columns, x => string.Equals(x, c, StringComparison.OrdinalIgnoreCase)))
                              .Where(i => i >= 0).ToList();
            // With no usable key or fewer than two rows, the same list is returned unchanged.
            if (keys.Count == 0 || rows.Count < 2) return rows;

            IOrderedEnumerable<object[]> ordered = null;
            foreach (int key in keys)
            {
                int k = key;
                // The first key starts the ordering and later keys only break ties. OrderBy and
                // ThenBy are stable, so rows equal on every key keep the database order.
                ordered = ordered == null
                    ? rows.OrderBy(r => r[k], ValueComparer.Instance)
                    : ordered.ThenBy(r => r[k], ValueComparer.Instance);
            }
            // The ordering is deferred until ToList builds the new list.
            return ordered.ToList();
        }

        /// <summary>Hodnota pro textový uzel DataSource (invariantní formát).</summary>
        private static string FormatValue(object value)
        {
            // Returning null tells WriteTable to omit the field.
            if (value == null || value is DBNull) return null;
            // The time of day is dropped; only year, month and day are written.
            if (value is DateTime) return ((DateTime)value).ToString("yyyyMMdd", CultureInfo.InvariantCulture);
            if (value is decimal) return ((decimal)value).ToString(CultureInfo.InvariantCulture);
            // Doubles and floats use round-trip format, so the text parses back to the same value.
            if (value is double) return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float) return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is byte[]) return null; // binárne dáta do textového XML nepatria
            if (value is bool) return (bool)value ? "1" : "0";

            // Other formattable values use the invariant culture, and anything else falls back to
            // ToString. Only this path strips characters not allowed in XML.
            string s = value is IFormattable ? ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture) : value.ToString();
            return RemoveInvalidXmlChars(s);
        }

        private static string RemoveInvalidXmlChars(string s)
        {
            // The first pass only checks the text, so the common valid case returns it without
            // copying.
            bool valid = true;
            foreach (char c in s)
            {
                // Surrogates are kept because IsXmlChar tests single UTF-16 units and rejects both
                // halves of a valid pair. Unpaired halves are kept as well.
                if (!XmlConvert.IsXmlChar(c) && !char.IsSurrogate(c)) { valid = false; break; }
            }
            if (valid) return s;

            var sb = new System.Text.StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (XmlConvert.IsXmlChar(c) || char.IsSurrogate(c)) sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Orders NULL and DBNull before any value, and numbers of mixed types by their decimal
        /// value. Comparables of the same type use their own CompareTo, and everything else is
        /// compared as ordinal invariant text.
        /// </summary>
        private sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();
            public int Compare(object a, object b)
            {
                bool na = a == null || a is DBNull;
                bool nb = b == null || b is DBNull;
                if (na || nb) return na == nb ? 0 : (na ? -1 : 1);
                // Example: int 10 and decimal 9.5 compare as 10 greater than 9.5 even though their
                // types differ.
                if (IsNumber(a) && IsNumber(b)) return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
                IComparable ca = a as IComparable;
                if (ca != null && a.GetType() == b.GetType()) return ca.CompareTo(b);
                // Example: a string and a DateTime fall back to comparing their text.
                return string.CompareOrdinal(Convert.ToString(a, CultureInfo.InvariantCulture), Convert.ToString(b, CultureInfo.InvariantCulture));
            }
            private static bool IsNumber(object v)
            {
                // Only these seven types count as numbers for the comparison.
                return v is int || v is short || v is long || v is decimal || v is double || v is float || v is byte;
            }
        }
    }
}
