/*
 * Captures the schema of the courier tables and of all user modules, stores it as XML and turns it
 * back into DDL. m_ZoZdroja drives the live read. For each name in c_arrTabulky, m_Tabulka queries
 * the columns first and then the key, indexes, defaults, checks and triggers. m_Moduly then adds
 * database-wide modules. Every query goes through m_Dotaz, which buffers all rows as
 * case-insensitive dictionaries. m_DoWritera and m_ZElementu mirror each other, and the DDL
 * builders prepend the caller's prefix verbatim and return an empty string when there is nothing
 * to run on the chosen platform.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Data;
using CALLAZA.EFAKTURY.Lib.Data;

namespace CALLAZA.EFAKTURY.Lib.Install
{
   /// <summary>
   /// Štruktúra DB schémy kuriérskej aplikácie — čítanie zo živej MS SQL databázy
   /// (systémové pohľady sys.*), serializácia do XML a späť a tvorba DDL skriptov
   /// pre MS SQL a HANA.
   /// </summary>
   public static class Struktura
   {
      /// <summary>Verzia XML formátu štruktúry.</summary>
      public const int c_iVerzia = 2;

      /// <summary>Koreňový element XML formátu štruktúry.</summary>
      public const string c_sKoren = "KurierApiStruktura";

      /// <summary>Všetky tabuľky kuriérskej aplikácie, ktorých štruktúra sa číta.</summary>
      public static readonly string[] c_arrTabulky =
      {
         "KurierAPI", "KurierAPIWebServis", "KurierAPIParameter", "KurierAPIScenar",
         "KurierAPISekvencia", "KurierAPIChybnik", "SqlResources",
      };

      // === živé čítanie ==========================================================

      /// <summary>Štruktúra živej databázy cez MS SQL systémové pohľady.
      /// Chýbajúca tabuľka sa ticho vynechá.</summary>
      public static StrukturaPodklad m_ZoZdroja(IDbConnection a_con, string a_sDb)
      {
         // The database name may be null or blank, but the connection may not.
         if (a_con == null) throw new ArgumentNullException("a_con");
         // An empty or null database name gives an empty prefix, so the sys.* queries run against
         // the connection's current database. Otherwise the name is bracket-quoted with ] doubled,
         // so a]b becomes [a]]b]. in front of each view.
         string l_sDb = (a_sDb ?? "").Trim();
         // predpona databázy pre dotazy do systémových pohľadov
         string l_sPre = l_sDb.Length == 0 ? "" : "[" + l_sDb.Replace("]", "]]") + "].";

         StrukturaPodklad l_p = new StrukturaPodklad();
         // p_Zdroj keeps the trimmed name, so it is empty when the current database was read.
         l_p.p_Zdroj = l_sDb;

         // The connection is opened only if needed and is never closed here, so the caller keeps
         // ownership of it.
         if (a_con.State != ConnectionState.Open) a_con.Open();

         // Tables are read one after another in the order of c_arrTabulky, which is also their
         // order in the result and in the XML.
         foreach (string l_sTab in c_arrTabulky)
         {
            StrukturaTabulka l_t = m_Tabulka(a_con, l_sPre, l_sTab);
            if (l_t != null) l_p.p_Tabulky.Add(l_t);
         }

         // moduly — databázové objekty (procedúry, view, funkcie)
         m_Moduly(a_con, l_sPre, l_p);
         return l_p;
      }

      /// <summary>
      /// Reads one table's columns, primary key, indexes, defaults, checks and triggers in that
      /// order. The columns come first because their absence decides whether the table exists at
      /// all.
      /// </summary>
      private static StrukturaTabulka m_Tabulka(IDbConnection a_con, string a_sPre, string a_sTab)
      {
         StrukturaTabulka l_t = new StrukturaTabulka();
         l_t.p_Meno = a_sTab;

         // stĺpce v poradí pozície
         string l_sSql = "SELECT c.name AS Meno, y.name AS Typ, c.max_length AS Dlzka,"
            + " c.precision AS Presnost, c.scale AS Desatin,"
            + " c.is_nullable AS JeNull, c.is_identity AS JeIdentity "
            + " FROM " + a_sPre + "sys.columns c "
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = c.object_id "
            + " JOIN " + a_sPre + "sys.types y ON y.user_type_id = c.user_type_id"
            + " WHERE t.name = '" + a_sTabEsc(a_sTab) + "' AND c.is_computed = 0"
            + "   AND c.name <> 'CommandText_H' ORDER BY c.column_id";
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            StrukturaStlpec l_s = new StrukturaStlpec();
            // The name and type pass through Dodavka.m_Text. Numeric fields go through m_Int,
            // which turns null or unconvertible values into 0.
            l_s.p_Meno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            l_s.p_Typ = Dodavka.m_Text(m_Val(l_dr, "Typ"));
            l_s.p_Presnost = m_Int(m_Val(l_dr, "Presnost"));
            l_s.p_Desatin = m_Int(m_Val(l_dr, "Desatin"));
            // is_nullable and is_identity arrive as bit values, and m_Int turns them into 0 or 1
            // before the comparison.
            l_s.p_Null = m_Int(m_Val(l_dr, "JeNull")) != 0;
            l_s.p_Identity = m_Int(m_Val(l_dr, "JeIdentity")) != 0;
            int l_iDlzka = m_Int(m_Val(l_dr, "Dlzka"));
            // SQL vráti dlžku v bajtoch — pre znakové typy nvarchar/nchar vydelime dvomi
            string l_sTyp = l_s.p_Typ.ToLowerInvariant();
            // sys.columns.max_length is in bytes, and nvarchar/nchar use two bytes per character.
            // For example, nvarchar(50) reports 100, which is stored as 50. For (MAX) the value is
            // -1, the > 0 test skips it, and -1 is kept as is.
            if (l_iDlzka > 0 && (l_sTyp == "nvarchar" || l_sTyp == "nchar")) l_iDlzka = l_iDlzka / 2;
            l_s.p_Dlzka = l_iDlzka;
            l_t.p_Stlpce.Add(l_s);
         }
         // A table with no readable columns counts as absent. Returning null makes m_ZoZdroja
         // leave it out, and the key, index, default, check and trigger queries are never run for
         // it.
         if (l_t.p_Stlpce.Count == 0) return null;

         // primárny kľúč
         l_sSql = "SELECT c.name AS Meno "
            + " FROM " + a_sPre + "sys.indexes i"
            + " JOIN " + a_sPre + "sys.index_columns ic"
            + "   ON ic.object_id = i.object_id AND ic.index_id = i.index_id"
            + " JOIN " + a_sPre + "sys.columns c"
            + "   ON c.object_id = ic.object_id AND c.column_id = ic.column_id"
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = i.object_id"
            + " WHERE t.name = '" + a_sTabEsc(a_sTab) + "' AND i.is_primary_key = 1 ORDER BY ic.key_ordinal";
         // ORDER BY key_ordinal keeps the order of a composite key, and m_CreateTable reproduces
         // that order.
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
            l_t.p_Kluc.Add(Dodavka.m_Text(m_Val(l_dr, "Meno")));

         // Each helper appends to its own list on l_t, so this order sets only the order of the
         // queries, not the layout of the output.
         m_Indexy(a_con, a_sPre, l_t);
         m_Defaulty(a_con, a_sPre, l_t);
         m_Checky(a_con, a_sPre, l_t);
         m_Triggre(a_con, a_sPre, l_t);
         return l_t;
      }

      /// <summary>
      /// Reads every non-key index on the table into one StrukturaIndex each, with its key columns
      /// in key order.
      /// </summary>
      private static void m_Indexy(IDbConnection a_con, string a_sPre, StrukturaTabulka a_t)
      {
         // The filter excludes the primary key, which is read separately into p_Kluc. i.type > 0
         // drops the heap entry and is_hypothetical = 0 drops hypothetical indexes, so only real
         // secondary indexes are scripted.
         string l_sSql = "SELECT i.name AS Meno, i.is_unique AS Unikatny, c.name AS Stlpec"
            + " FROM " + a_sPre + "sys.indexes i"
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = i.object_id"
            + " JOIN " + a_sPre + "sys.index_columns ic"
            + "   ON ic.object_id = i.object_id AND ic.index_id = i.index_id"
            + " JOIN " + a_sPre + "sys.columns c"
            + "   ON c.object_id = ic.object_id AND c.column_id = ic.column_id"
            + " WHERE t.name = '" + a_sTabEsc(a_t.p_Meno) + "'"
            + "   AND i.is_primary_key = 0 AND i.type > 0 AND i.is_hypothetical = 0"
            + "   AND ic.is_included_column = 0"
            + " ORDER BY i.name, ic.key_ordinal";
         // Holds the index currently being filled, and stays null until the first row.
         StrukturaIndex l_ix = null;
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            string l_sMeno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            // This grouping depends on the query's ORDER BY i.name, ic.key_ordinal. Each row is
            // one index column, and a new StrukturaIndex starts only when the name changes.
            // Without that ordering, the columns of one index would split across several entries.
            // Unique-ness is read from the first row of each group.
            if (l_ix == null || !string.Equals(l_ix.p_Meno, l_sMeno, StringComparison.Ordinal))
            {
               l_ix = new StrukturaIndex();
               l_ix.p_Meno = l_sMeno;
               l_ix.p_Unikatny = m_Int(m_Val(l_dr, "Unikatny")) != 0;
               a_t.p_Indexy.Add(l_ix);
            }
            // The query filters out included columns, so only key columns reach p_Stlpce.
            l_ix.p_Stlpce.Add(Dodavka.m_Text(m_Val(l_dr, "Stlpec")));
         }
      }

      /// <summary>
      /// Reads default constraints with their column and expression, one entry per constraint,
      /// ordered by column position.
      /// </summary>
      private static void m_Defaulty(IDbConnection a_con, string a_sPre, StrukturaTabulka a_t)
      {
         // definition obaľuje výraz zátvorkami, napr. ((0))
         string l_sSql = "SELECT d.name AS Meno, c.name AS Stlpec, d.definition AS Vyraz"
            + " FROM " + a_sPre + "sys.default_constraints d"
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = d.parent_object_id"
            + " JOIN " + a_sPre + "sys.columns c"
            + "   ON c.object_id = d.parent_object_id AND c.column_id = d.parent_column_id"
            + " WHERE t.name = '" + a_sTabEsc(a_t.p_Meno) + "' ORDER BY c.column_id";
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            StrukturaDefault l_d = new StrukturaDefault();
            l_d.p_Meno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            l_d.p_Stlpec = Dodavka.m_Text(m_Val(l_dr, "Stlpec"));
            l_d.p_Vyraz = Dodavka.m_Text(m_Val(l_dr, "Vyraz"));
            a_t.p_Defaulty.Add(l_d);
         }
      }

      private static void m_Checky(IDbConnection a_con, string a_sPre, StrukturaTabulka a_t)
      {
         // Column-level and table-level checks both live in sys.check_constraints, so both are
         // captured. The definition is kept verbatim for m_CreateCheck.
         string l_sSql = "SELECT k.name AS Meno, k.definition AS Vyraz"
            + " FROM " + a_sPre + "sys.check_constraints k"
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = k.parent_object_id"
            + " WHERE t.name = '" + a_sTabEsc(a_t.p_Meno) + "' ORDER BY k.name";
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            StrukturaCheck l_c = new StrukturaCheck();
            l_c.p_Meno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            l_c.p_Vyraz = Dodavka.m_Text(m_Val(l_dr, "Vyraz"));
            a_t.p_Checky.Add(l_c);
         }
      }

      /// <summary>
      /// Reads the table's triggers as StrukturaModul entries attached to the table, not to the
      /// database-level module list.
      /// </summary>
      private static void m_Triggre(IDbConnection a_con, string a_sPre, StrukturaTabulka a_t)
      {
         // The LEFT JOIN keeps a trigger even when its module text is not visible. Its definition
         // is then empty, and m_ModulPrikaz produces no command for it.
         string l_sSql = "SELECT tr.name AS Meno, m.definition AS Def"
            + " FROM " + a_sPre + "sys.triggers tr"
            + " JOIN " + a_sPre + "sys.tables t ON t.object_id = tr.parent_id"
            + " LEFT JOIN " + a_sPre + "sys.sql_modules m ON m.object_id = tr.object_id"
            + " WHERE t.name = '" + a_sTabEsc(a_t.p_Meno) + "' AND tr.is_ms_shipped = 0 ORDER BY tr.name";
         // The query excludes triggers marked is_ms_shipped, and the rows come sorted by trigger
         // name.
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            StrukturaModul l_m = new StrukturaModul();
            // Triggers get the fixed kind TRIGGER and carry their table name, which m_ModulDoXml
            // writes as the tabulka attribute.
            l_m.p_Druh = "TRIGGER";
            l_m.p_Meno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            l_m.p_Tabulka = a_t.p_Meno;
            l_m.p_Definicia = Dodavka.m_Text(m_Val(l_dr, "Def"));
            a_t.p_Triggre.Add(l_m);
         }
      }

      /// <summary>
      /// Unlike the per-table readers, this method adds directly to a_p.p_Moduly.
      /// </summary>
      private static void m_Moduly(IDbConnection a_con, string a_sPre, StrukturaPodklad a_p)
      {
         // This reads non-shipped views, procedures and functions from the whole database, not
         // just ones tied to c_arrTabulky.
         string l_sSql = "SELECT o.name AS Meno, o.type AS Typ, m.definition AS Def"
            + " FROM " + a_sPre + "sys.objects o"
            + " JOIN " + a_sPre + "sys.sql_modules m ON m.object_id = o.object_id"
            + " WHERE o.is_ms_shipped = 0 AND o.type IN ('V','P','FN','IF','TF')"
            + " ORDER BY o.type, o.name";
         // Triggers are not in the type list because m_Triggre reads them per table. Modules
         // arrive sorted by type code (FN, IF, P, TF, V) and then by name.
         foreach (Dictionary<string, object> l_dr in m_Dotaz(a_con, l_sSql))
         {
            StrukturaModul l_m = new StrukturaModul();
            // Trim is needed because sys.objects.type is a fixed two-character code, so V and P
            // come back padded with a space.
            string l_sTyp = Dodavka.m_Text(m_Val(l_dr, "Typ")).Trim();
            // All three function kinds (FN, IF, TF) collapse to FUNCTION. The original object type
            // survives only inside the definition text.
            l_m.p_Druh = l_sTyp == "V" ? "VIEW" : (l_sTyp == "P" ? "PROCEDURE" : "FUNCTION");
            l_m.p_Meno = Dodavka.m_Text(m_Val(l_dr, "Meno"));
            l_m.p_Definicia = Dodavka.m_Text(m_Val(l_dr, "Def"));
            a_p.p_Moduly.Add(l_m);
         }
      }

      /// <summary>Escape apostrofu pre string literál v SQL dotaze.</summary>
      private static string a_sTabEsc(string a_s)
      {
         // Only apostrophes are doubled, which keeps the table name inside the quoted literal. For
         // example, O'x becomes O''x.
         return (a_s ?? "").Replace("'", "''");
      }

      // === serializácia ==========================================================

      private static void m_ModulDoXml(XmlWriter a_w, StrukturaModul a_m)
      {
         // Writes one Modul element. tabulka and dialekt are written only when non-empty, and
         // m_PlatiPre later reads a missing dialekt as SQL Server.
         a_w.WriteStartElement("Modul");
         a_w.WriteAttributeString("druh", a_m.p_Druh);
         a_w.WriteAttributeString("meno", a_m.p_Meno);
         if (!string.IsNullOrEmpty(a_m.p_Tabulka)) a_w.WriteAttributeString("tabulka", a_m.p_Tabulka);
         if (!string.IsNullOrEmpty(a_m.p_Dialekt)) a_w.WriteAttributeString("dialekt", a_m.p_Dialekt);
         // The definition goes into CDATA, so its SQL text needs no entity escaping. On load,
         // InnerText returns it unchanged.
         a_w.WriteCData(a_m.p_Definicia ?? "");
         a_w.WriteEndElement();
      }

      private static StrukturaModul m_ModulZoXml(XmlElement a_e)
      {
         StrukturaModul l_m = new StrukturaModul();
         // GetAttribute returns an empty string for a missing attribute, so an absent tabulka or
         // dialekt comes back empty, not null.
         l_m.p_Druh = a_e.GetAttribute("druh");
         l_m.p_Meno = a_e.GetAttribute("meno");
         l_m.p_Tabulka = a_e.GetAttribute("tabulka");
         l_m.p_Dialekt = a_e.GetAttribute("dialekt");
         // InnerText joins all text inside the element, and for a written Modul that is exactly
         // the CDATA definition.
         l_m.p_Definicia = a_e.InnerText;
         return l_m;
      }

      /// <summary>Serializácia do XML formátu štruktúry.</summary>
      public static string m_DoXml(StrukturaPodklad a_p, string a_sZdroj)
      {
         StringBuilder l_sb = new StringBuilder();
         XmlWriterSettings l_ser = new XmlWriterSettings();
         l_ser.Indent = true;
         l_ser.IndentChars = "  ";
         l_ser.OmitXmlDeclaration = true;
         // The writer is disposed before the builder is read, which flushes everything into l_sb.
         using (XmlWriter l_w = XmlWriter.Create(l_sb, l_ser))
         {
            // WriteStartDocument adds nothing visible here, because the settings omit the
            // declaration.
            l_w.WriteStartDocument();
            m_DoWritera(l_w, a_p, a_sZdroj);
            l_w.WriteEndDocument();
         }
         // The declaration is written by hand because an XmlWriter over a StringBuilder would
         // declare utf-16. OmitXmlDeclaration suppresses that, and utf-8 is stated instead.
         return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" + Environment.NewLine + l_sb;
      }

      /// <summary>Serializácia do XML formátu štruktúry priamo do prebiehajúceho
      /// <see cref="XmlWriter"/> (<see cref="m_DoXml"/> len obalí vlastný dokument
      /// okolo tohto miesta).</summary>
      public static void m_DoWritera(XmlWriter w, StrukturaPodklad a_p, string a_sZdroj)
      {
         // The writer and the structure are both required. a_sZdroj may be null and is then
         // written as empty.
         if (w == null) throw new ArgumentNullException("w");
         if (a_p == null) throw new ArgumentNullException("a_p");
         // Version and creation time are written on every save. Nothing on the loading side checks
         // the version.
         w.WriteStartElement(c_sKoren);
         // verzia is written from c_iVerzia with invariant formatting, so its text does not depend
         // on the current culture.
         w.WriteAttributeString("verzia", c_iVerzia.ToString(NumberFormatInfo.InvariantInfo));
         // The timestamp is local time without an offset.
         w.WriteAttributeString("vytvorene", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
         w.WriteAttributeString("zdroj", a_sZdroj ?? "");

         // Inside each Tabulka the child order is fixed: columns, key, indexes, defaults, checks,
         // triggers.
         foreach (StrukturaTabulka l_t in a_p.p_Tabulky)
         {
            w.WriteStartElement("Tabulka");
            w.WriteAttributeString("meno", l_t.p_Meno);
            foreach (StrukturaStlpec l_s in l_t.p_Stlpce)
            {
               w.WriteStartElement("Stlpec");
               w.WriteAttributeString("meno", l_s.p_Meno);
               w.WriteAttributeString("typ", l_s.p_Typ);
               // Zero length, precision and scale are not written. m_Cislo reads a missing
               // attribute back as 0, so the round trip is unchanged.
               if (l_s.p_Dlzka != 0) w.WriteAttributeString("dlzka", l_s.p_Dlzka.ToString(NumberFormatInfo.InvariantInfo));
               if (l_s.p_Presnost != 0) w.WriteAttributeString("presnost", l_s.p_Presnost.ToString(NumberFormatInfo.InvariantInfo));
               if (l_s.p_Desatin != 0) w.WriteAttributeString("desatin", l_s.p_Desatin.ToString(NumberFormatInfo.InvariantInfo));
               // null is always written, as 1 or 0. On load only an explicit "0" means NOT NULL,
               // so a missing attribute yields a nullable column.
               w.WriteAttributeString("null", l_s.p_Null ? "1" : "0");
               // identity is written only when set, and on load only the value 1 turns it on.
               if (l_s.p_Identity) w.WriteAttributeString("identity", "1");
               w.WriteEndElement();
            }
            // A table without a primary key gets no Kluc element, and m_ZElementu then leaves
            // p_Kluc empty.
            if (l_t.p_Kluc.Count > 0)
            {
               w.WriteStartElement("Kluc");
               List<string> l_plist = new List<string>(l_t.p_Kluc);
               // The key columns are written comma-joined in key order, for example Id,Kurier.
               w.WriteAttributeString("stlpce", string.Join(",", l_plist.ToArray()));
               w.WriteEndElement();
            }
            foreach (StrukturaIndex l_ix in l_t.p_Indexy)
            {
               w.WriteStartElement("Index");
               w.WriteAttributeString("meno", l_ix.p_Meno);
               // unikatny is written only for unique indexes, and on load any value other than 1
               // means non-unique.
               if (l_ix.p_Unikatny) w.WriteAttributeString("unikatny", "1");
               List<string> l_clist = new List<string>(l_ix.p_Stlpce);
               // An index with no columns is still written. Its empty stlpce attribute loads back
               // as an empty list.
               w.WriteAttributeString("stlpce", string.Join(",", l_clist.ToArray()));
               w.WriteEndElement();
            }
            foreach (StrukturaDefault l_d in l_t.p_Defaulty)
            {
               w.WriteStartElement("Default");
               w.WriteAttributeString("meno", l_d.p_Meno);
               w.WriteAttributeString("stlpec", l_d.p_Stlpec);
               // Expressions go into attributes, where the writer escapes special characters.
               w.WriteAttributeString("vyraz", l_d.p_Vyraz);
               w.WriteEndElement();
            }
            foreach (StrukturaCheck l_c in l_t.p_Checky)
            {
               w.WriteStartElement("Check");
               w.WriteAttributeString("meno", l_c.p_Meno);
               w.WriteAttributeString("vyraz", l_c.p_Vyraz);
               w.WriteEndElement();
            }
            foreach (StrukturaModul l_mt in l_t.p_Triggre) m_ModulDoXml(w, l_mt);
            w.WriteEndElement();
         }
         // Database-level modules follow all tables, directly under the root.
         foreach (StrukturaModul l_m in a_p.p_Moduly) m_ModulDoXml(w, l_m);
         w.WriteEndElement();
      }

      /// <summary>Načítanie štruktúry z XML formátu.</summary>
      public static StrukturaPodklad m_ZoXml(string a_sXml)
      {
         StrukturaPodklad l_p = new StrukturaPodklad();
         // Null or empty input gives an empty structure, with no tables and no modules.
         if (string.IsNullOrEmpty(a_sXml)) return l_p;
         XmlDocument l_doc = new XmlDocument();
         // Unlike DodavkaXml.m_Nacitaj, failures here are not collected. An exception from
         // Dodavka.m_Rozbal, or an XmlException from LoadXml, reaches the caller.
         l_doc.LoadXml(Dodavka.m_Rozbal(a_sXml));
         XmlElement l_root = l_doc.DocumentElement;
         // Any other root element is rejected, so a foreign XML file is not silently read as an
         // empty structure.
         if (l_root == null || l_root.Name != c_sKoren) throw new Exception(
            "Toto nie je subor so strukturou KurierApi - korenovy element je '" + (l_root == null ? "(ziadny)" : l_root.Name) + "'.");
         // The root itself goes to m_ZElementu, which reads only its Tabulka and Modul children
         // and the zdroj attribute. verzia and vytvorene are ignored.
         return m_ZElementu(l_root);
      }

      /// <summary>Načítanie štruktúry z elementu <c>&lt;KurierApiStruktura&gt;</c>.</summary>
      public static StrukturaPodklad m_ZElementu(XmlElement root)
      {
         StrukturaPodklad l_p = new StrukturaPodklad();
         // A null element gives an empty structure rather than an exception.
         if (root == null) return l_p;
         // Only direct Tabulka children of the root are read, in document order, and that becomes
         // the table order.
         foreach (XmlNode l_nt in root.SelectNodes("Tabulka"))
         {
            XmlElement l_e = l_nt as XmlElement;
            if (l_e == null) continue;
            StrukturaTabulka l_t = new StrukturaTabulka();
            // Attributes are read by name without validation, so a missing name or type comes back
            // as an empty string.
            l_t.p_Meno = l_e.GetAttribute("meno");
            foreach (XmlNode l_ns in l_e.SelectNodes("Stlpec"))
            {
               XmlElement l_el = l_ns as XmlElement;
               if (l_el == null) continue;
               StrukturaStlpec l_s = new StrukturaStlpec();
               l_s.p_Meno = l_el.GetAttribute("meno");
               l_s.p_Typ = l_el.GetAttribute("typ");
               l_s.p_Dlzka = m_Cislo(l_el.GetAttribute("dlzka"));
               l_s.p_Presnost = m_Cislo(l_el.GetAttribute("presnost"));
               l_s.p_Desatin = m_Cislo(l_el.GetAttribute("desatin"));
               l_s.p_Null = l_el.GetAttribute("null") != "0";
               l_s.p_Identity = l_el.GetAttribute("identity") == "1";
               l_t.p_Stlpce.Add(l_s);
            }
            // Only the first Kluc element is used.
            XmlElement l_ek = l_e.SelectSingleNode("Kluc") as XmlElement;
            // Key and index column lists are comma-joined on save, so a column name containing a
            // comma would be split into two names here. Blank pieces are skipped, so an empty
            // attribute gives an empty list.
            if (l_ek != null) foreach (string l_s in l_ek.GetAttribute("stlpce").Split(','))
               if (l_s.Trim().Length > 0) l_t.p_Kluc.Add(l_s.Trim());
            foreach (XmlNode l_ni in l_e.SelectNodes("Index"))
            {
               XmlElement l_el = l_ni as XmlElement;
               if (l_el == null) continue;
               StrukturaIndex l_i = new StrukturaIndex();
               l_i.p_Meno = l_el.GetAttribute("meno");
               l_i.p_Unikatny = l_el.GetAttribute("unikatny") == "1";
               foreach (string l_s in l_el.GetAttribute("stlpce").Split(','))
                  if (l_s.Trim().Length > 0) l_i.p_Stlpce.Add(l_s.Trim());
               l_t.p_Indexy.Add(l_i);
            }
            foreach (XmlNode l_nd in l_e.SelectNodes("Default"))
            {
               XmlElement l_el = l_nd as XmlElement;
               if (l_el == null) continue;
               StrukturaDefault l_d = new StrukturaDefault();
               l_d.p_Meno = l_el.GetAttribute("meno");
               l_d.p_Stlpec = l_el.GetAttribute("stlpec");
               l_d.p_Vyraz = l_el.GetAttribute("vyraz");
               l_t.p_Defaulty.Add(l_d);
            }
            foreach (XmlNode l_nk in l_e.SelectNodes("Check"))
            {
               XmlElement l_el = l_nk as XmlElement;
               if (l_el == null) continue;
               StrukturaCheck l_c = new StrukturaCheck();
               l_c.p_Meno = l_el.GetAttribute("meno");
               l_c.p_Vyraz = l_el.GetAttribute("vyraz");
               l_t.p_Checky.Add(l_c);
            }
            // A Modul inside a Tabulka is always loaded as one of that table's triggers. A Modul
            // directly under the root (see below) is a database-level module. This mirrors where
            // m_DoWritera writes them.
            foreach (XmlNode l_nm in l_e.SelectNodes("Modul"))
            {
               XmlElement l_el = l_nm as XmlElement;
               if (l_el != null) l_t.p_Triggre.Add(m_ModulZoXml(l_el));
            }
            // Each table is added even when it has no columns.
            l_p.p_Tabulky.Add(l_t);
         }
         // SelectNodes("Modul") on the root finds only direct children, so triggers nested inside
         // a Tabulka are not read twice.
         foreach (XmlNode l_nm in root.SelectNodes("Modul"))
         {
            XmlElement l_el = l_nm as XmlElement;
            if (l_el != null) l_p.p_Moduly.Add(m_ModulZoXml(l_el));
         }
         // zdroj is taken from the file, not from a live database, and is empty when the attribute
         // is missing.
         l_p.p_Zdroj = root.GetAttribute("zdroj");
         return l_p;
      }

      // === DDL skripty ===========================================================

      private static string m_Meno(DbPlatform a_platforma, string a_s)
      {
         string l_s = a_s ?? "";
         // On HANA names are double-quoted with embedded quotes doubled, so a"b becomes "a""b". On
         // MS SQL they are bracketed with ] doubled.
         return a_platforma == DbPlatform.Hana ? "\"" + l_s.Replace("\"", "\"\"") + "\"" : "[" + l_s.Replace("]", "]]") + "]";
      }

      /// <summary>CREATE TABLE pre chýbajúcu tabuľku (MS SQL).</summary>
      public static string m_CreateTable(StrukturaTabulka a_t, string a_sPre)
      {
         // The short overloads all target MS SQL.
         return m_CreateTable(a_t, a_sPre, DbPlatform.MsSql);
      }
      /// <summary>
      /// Builds a single CREATE TABLE with the columns and primary key only, so indexes, defaults,
      /// checks and triggers need their own commands. Take an empty prefix and one identity key
      /// column Id of type int on MS SQL. The result is CREATE TABLE [T] ( [Id] INT IDENTITY(1,1)
      /// NOT NULL, CONSTRAINT [PK_T] PRIMARY KEY ([Id])).
      /// </summary>
      public static string m_CreateTable(StrukturaTabulka a_t, string a_sPre, DbPlatform a_platforma)
      {
         bool l_hana = a_platforma == DbPlatform.Hana;
         StringBuilder l_sb = new StringBuilder();
         l_sb.Append(l_hana ? "CREATE COLUMN TABLE " : "CREATE TABLE ")
            .Append(a_sPre + m_Meno(a_platforma, a_t.p_Meno)).Append(" (");
         bool l_prvy = true;
         foreach (StrukturaStlpec l_s in a_t.p_Stlpce)
         {
            // A comma goes before every column except the first, so no trailing comma is left
            // before the constraint or the closing parenthesis.
            if (!l_prvy) l_sb.Append(",");
            l_prvy = false;
            l_sb.Append(" ").Append(m_Meno(a_platforma, l_s.p_Meno)).Append(" ").Append(l_s.m_Typ(a_platforma));
            if (l_s.p_Identity) l_sb.Append(l_hana ? " GENERATED BY DEFAULT AS IDENTITY" : " IDENTITY(1,1)");
            // Unlike m_AddColumn, this method keeps the captured nullability.
            l_sb.Append(l_s.p_Null ? " NULL" : " NOT NULL");
         }
         if (a_t.p_Kluc.Count > 0)
         {
            // The constraint is always named PK_ plus the table name. The primary key's name in
            // the source database is not captured, so it is not reproduced.
            l_sb.Append(", CONSTRAINT ").Append(m_Meno(a_platforma, "PK_" + a_t.p_Meno)).Append(" PRIMARY KEY (");
            for (int d = 0; d < a_t.p_Kluc.Count; d++)
            {
               if (d > 0) l_sb.Append(", ");
               // Key columns are listed in p_Kluc order, each quoted separately.
               l_sb.Append(m_Meno(a_platforma, a_t.p_Kluc[d]));
            }
            l_sb.Append(")");
         }
         l_sb.Append(")");
         return l_sb.ToString();
      }

      /// <summary>ADD column pre existujúcu tabuľku, ktorej chýba pole (MS SQL).</summary>
      public static string m_AddColumn(StrukturaTabulka a_t, StrukturaStlpec a_s, string a_sPre)
      {
         return m_AddColumn(a_t, a_s, a_sPre, DbPlatform.MsSql);
      }
      public static string m_AddColumn(StrukturaTabulka a_t, StrukturaStlpec a_s, string a_sPre, DbPlatform a_platforma)
      {
         // An added column is always declared NULL, whatever p_Null says. A NOT NULL column
         // without a default cannot be added to a table that already holds rows.
         string l_sDef = m_Meno(a_platforma, a_s.p_Meno) + " " + a_s.m_Typ(a_platforma) + " NULL";
         // HANA wraps the column definition in parentheses, while MS SQL takes it bare, for
         // example ALTER TABLE [T] ADD [C] NVARCHAR(50) NULL.
         return "ALTER TABLE " + a_sPre + m_Meno(a_platforma, a_t.p_Meno)
            + (a_platforma == DbPlatform.Hana ? " ADD (" + l_sDef + ")" : " ADD " + l_sDef);
      }

      /// <summary>CREATE INDEX pre chýbajúci index.</summary>
      public static string m_CreateIndex(StrukturaTabulka a_t, StrukturaIndex a_ix, string a_sPre)
      {
         return m_CreateIndex(a_t, a_ix, a_sPre, DbPlatform.MsSql);
      }
      /// <summary>
      /// Index columns are quoted one by one in stored order. The index name gets no prefix; only
      /// the table name does.
      /// </summary>
      public static string m_CreateIndex(StrukturaTabulka a_t, StrukturaIndex a_ix, string a_sPre, DbPlatform a_platforma)
      {
         StringBuilder l_sb = new StringBuilder();
         l_sb.Append("CREATE ");
         if (a_ix.p_Unikatny) l_sb.Append("UNIQUE ");
         l_sb.Append("INDEX ").Append(m_Meno(a_platforma, a_ix.p_Meno)).Append(" ON ")
            .Append(a_sPre + m_Meno(a_platforma, a_t.p_Meno)).Append(" (");
         for (int d = 0; d < a_ix.p_Stlpce.Count; d++)
         {
            if (d > 0) l_sb.Append(", ");
            l_sb.Append(m_Meno(a_platforma, a_ix.p_Stlpce[d]));
         }
         l_sb.Append(")");
         return l_sb.ToString();
      }

      public static string m_CreateDefault(StrukturaTabulka a_t, StrukturaDefault a_d, string a_sPre)
      {
         return m_CreateDefault(a_t, a_d, a_sPre, DbPlatform.MsSql);
      }
      public static string m_CreateDefault(StrukturaTabulka a_t, StrukturaDefault a_d, string a_sPre, DbPlatform a_platforma)
      {
         // HANA gets no default constraint. The empty string means there is nothing to run, and
         // callers have to skip it.
         if (a_platforma == DbPlatform.Hana) return "";
         // The stored expression is inserted verbatim. For example, a default named DF_T_C with
         // ((0)) on column C gives ALTER TABLE [T] ADD CONSTRAINT [DF_T_C] DEFAULT ((0)) FOR [C].
         return "ALTER TABLE " + a_sPre + m_Meno(a_platforma, a_t.p_Meno) + " ADD CONSTRAINT " + m_Meno(a_platforma, a_d.p_Meno)
            + " DEFAULT " + a_d.p_Vyraz + " FOR " + m_Meno(a_platforma, a_d.p_Stlpec);
      }
      public static string m_CreateCheck(StrukturaTabulka a_t, StrukturaCheck a_c, string a_sPre)
      {
         return m_CreateCheck(a_t, a_c, a_sPre, DbPlatform.MsSql);
      }
      public static string m_CreateCheck(StrukturaTabulka a_t, StrukturaCheck a_c, string a_sPre, DbPlatform a_platforma)
      {
         // As with defaults, HANA yields an empty command.
         if (a_platforma == DbPlatform.Hana) return "";
         // WITH NOCHECK adds the check without validating rows already in the table, so existing
         // data cannot block the script.
         return "ALTER TABLE " + a_sPre + m_Meno(a_platforma, a_t.p_Meno) + " WITH NOCHECK ADD CONSTRAINT " + m_Meno(a_platforma, a_c.p_Meno)
            + " CHECK " + a_c.p_Vyraz;
      }

      /// <summary>Príkaz (procedúra/view/funkcia/trigger) zo zachytenej definície.
      /// Ak je <paramref name="a_bPrepisat"/>, na MS SQL sa úvodné CREATE nahradí
      /// ALTER; v HANA sa definícia vráti bez zmeny.</summary>
      public static string m_ModulPrikaz(StrukturaModul a_m, bool a_bPrepisat)
      {
         return m_ModulPrikaz(a_m, a_bPrepisat, DbPlatform.MsSql);
      }
      public static string m_ModulPrikaz(StrukturaModul a_m, bool a_bPrepisat, DbPlatform a_platforma)
      {
         // Null, empty or whitespace definitions give an empty string, which callers must treat as
         // nothing to run.
         string l_sDef = (a_m.p_Definicia ?? "").Trim();
         if (l_sDef.Length == 0) return "";
         // HANA and non-overwrite mode return the stored definition verbatim. On HANA an existing
         // object is replaced through m_ModulDrop first.
         if (!a_bPrepisat || a_platforma == DbPlatform.Hana) return l_sDef;
         // prepísanie existujúceho objektu — ALTER namiesto CREATE
         if (l_sDef.StartsWith("CREATE", StringComparison.OrdinalIgnoreCase)) return "ALTER" + l_sDef.Substring(6);
         return l_sDef;
      }

      /// <summary>DROP príkaz pre modul (len HANA, inak prázdny reťazec).</summary>
      public static string m_ModulDrop(StrukturaModul a_m, string a_sPre, DbPlatform a_platforma)
      {
         // On MS SQL, overwriting goes through ALTER in m_ModulPrikaz, so no DROP is produced.
         if (a_platforma != DbPlatform.Hana) return "";
         // The kind is upper-cased and used as the object keyword. For example, procedure P with
         // an empty prefix gives DROP PROCEDURE "P".
         string l_sDruh = (a_m.p_Druh ?? "").Trim().ToUpperInvariant();
         // Without a kind there is no valid DROP statement, so the result is empty.
         if (l_sDruh.Length == 0) return "";
         // The prefix sits between the kind and the quoted name, so it must end with its own
         // separator, such as a schema followed by a dot.
         return "DROP " + l_sDruh + " " + a_sPre + m_Meno(a_platforma, a_m.p_Meno);
      }

      // === pomocné ===============================================================

      private static List<Dictionary<string, object>> m_Dotaz(IDbConnection a_con, string a_sSql)
      {
         List<Dictionary<string, object>> l_l = new List<Dictionary<string, object>>();
         // All rows are copied into memory, and the reader and command are disposed before
         // returning, so no reader stays open while the next query runs on the same connection.
         using (IDbCommand l_cmd = a_con.CreateCommand())
         {
            l_cmd.CommandText = a_sSql;
            using (IDataReader l_rd = l_cmd.ExecuteReader())
               while (l_rd.Read())
               {
                  // Keys compare case-insensitively, so m_Val finds a column alias regardless of
                  // the casing the server returns.
                  Dictionary<string, object> l_dr = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                  for (int i = 0; i < l_rd.FieldCount; i++)
                     l_dr[l_rd.GetName(i)] = l_rd.IsDBNull(i) ? null : l_rd.GetValue(i);
                  l_l.Add(l_dr);
               }
         }
         return l_l;
      }

      private static object m_Val(Dictionary<string, object> a_dr, string a_sMeno)
      {
         object l_o;
         // A missing column gives null rather than an exception.
         return (a_dr.TryGetValue(a_sMeno, out l_o)) ? l_o : null;
      }

      private static int m_Int(object a_o)
      {
         if (a_o == null || a_o == DBNull.Value) return 0;
         // A value that does not convert to int, or overflows it, yields 0 instead of failing the
         // whole read.
         try { return Convert.ToInt32(a_o, CultureInfo.InvariantCulture); } catch { return 0; }
      }

      /// <summary>
      /// Unlike the m_Cislo in DodavkaXml, NumberStyles.Integer allows surrounding whitespace and a
      /// leading sign, which is what keeps a -1 (MAX) length intact on load.
      /// </summary>
      private static int m_Cislo(string a_s)
      {
         int l_i;
         // Empty, missing or non-numeric text gives 0, matching the zero values that serialization
         // omits.
         return int.TryParse(a_s, NumberStyles.Integer, CultureInfo.InvariantCulture, out l_i) ? l_i : 0;
      }
   }
}
