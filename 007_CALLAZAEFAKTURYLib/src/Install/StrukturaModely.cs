/*
 * Defines the in-memory schema model that Struktura reads from the database, writes to XML and
 * turns into DDL. A StrukturaPodklad holds tables and database-level modules, and each
 * StrukturaTabulka owns its columns, key, indexes, defaults, checks and triggers. Collections are
 * created in the constructors and have private setters, so they are never null. StrukturaStlpec
 * maps a captured column type to the platform's type text, and StrukturaModul decides which
 * platform a module belongs to and gives a normalized text for comparing definitions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    public class StrukturaStlpec
    {
        public string p_Meno { get; set; }
        public string p_Typ { get; set; }
        /// <summary>
        /// Holds the length in characters for nvarchar and nchar, and as read from sys.columns
        /// otherwise. -1 means MAX, and 0 means no length was recorded.
        /// </summary>
        public int p_Dlzka { get; set; }
        public int p_Presnost { get; set; }
        public int p_Desatin { get; set; }
        /// <summary>
        /// Defaults to false on a new object. Loading from XML sets it true unless null="0".
        /// </summary>
        public bool p_Null { get; set; }
        public bool p_Identity { get; set; }

        /// <summary>
        /// Typ stlpca v SQL Serveri.
        /// </summary>
        public string m_Typ()
        {
            return m_Typ(CALLAZA.EFAKTURY.Lib.Data.DbPlatform.MsSql);
        }

        /// <summary>
        /// Typ stlpca, ktory sa ma vytvorit na danej platforme (CREATE TABLE, ALTER TABLE).
        ///
        /// <para>
        /// Na HANE je neobmedzeny text NCLOB, neobmedzene binarne data BLOB a cele cislo INTEGER. Stlpce
        /// s dlzkou -1 (NVARCHAR(MAX), VARBINARY(MAX)) dostanu NCLOB, resp. BLOB. Na SQL Serveri
        /// sa vrati typ s dlzkou, pri dlzke -1 s MAX.
        /// </para>
        /// </summary>
        public string m_Typ(CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma)
        {
            // Lower-casing lets the type match however it was stored. Unmatched types are returned
            // upper-cased as they are.
            string t = (p_Typ ?? "").ToLowerInvariant();

            if (a_platforma == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana)
            {
                string dlzka = p_Dlzka.ToString(CultureInfo.InvariantCulture);
                switch (t)
                {
                case "nvarchar":
                case "varchar":
                    // On HANA every character type becomes Unicode. For example, varchar(20) gives
                    // NVARCHAR(20), and nvarchar with length -1 gives NCLOB.
                    return p_Dlzka < 0 ? "NCLOB" : "NVARCHAR(" + dlzka + ")";
                case "nchar":
                case "char":
                    // A length below 1 is raised to 1, so an nchar with no recorded length gives
                    // NVARCHAR(1).
                    return "NVARCHAR(" + (p_Dlzka < 1 ? "1" : dlzka) + ")";
                case "ntext":
                case "text":
                    return "NCLOB";
                case "varbinary":
                case "binary":
                    return p_Dlzka < 0 ? "BLOB" : "VARBINARY(" + dlzka + ")";
                case "image":
                    return "BLOB";
                case "decimal":
                case "numeric":
                    // Precision and scale are used as stored, so decimal(18,2) gives DECIMAL(18,
                    // 2).
                    return "DECIMAL(" + p_Presnost.ToString(CultureInfo.InvariantCulture) + ", " + p_Desatin.ToString(CultureInfo.InvariantCulture) + ")";
                case "money":
                case "smallmoney":
                    return "DECIMAL(19, 4)";
                case "datetime":
                case "datetime2":
                    return "TIMESTAMP";
                case "smalldatetime":
                    return "SECONDDATE";
                case "float":
                    return "DOUBLE";
                case "int":
                    return "INTEGER";
                case "bit":
                    return "TINYINT";
                case "uniqueidentifier":
                    return "NVARCHAR(36)";
                }
                // Any type not listed passes through upper-cased, so bigint becomes BIGINT on HANA
                // as well.
                return t.ToUpperInvariant();
            }

            switch (t)
            {
            case "nvarchar":
            case "nchar":
                // On MS SQL, string and binary types keep their length, with -1 printed as MAX.
                // For example, nvarchar with length 50 gives NVARCHAR(50).
                return (t + "(" + (p_Dlzka < 0 ? "MAX" : p_Dlzka.ToString(CultureInfo.InvariantCulture)) + ")").ToUpperInvariant();
            case "varchar":
            case "char":
                return (t + "(" + (p_Dlzka < 0 ? "MAX" : p_Dlzka.ToString(CultureInfo.InvariantCulture)) + ")").ToUpperInvariant();
            case "varbinary":
            case "binary":
                return (t + "(" + (p_Dlzka < 0 ? "MAX" : p_Dlzka.ToString(CultureInfo.InvariantCulture)) + ")").ToUpperInvariant();
            case "decimal":
            case "numeric":
                // Only the type name is upper-cased here, because the numbers are appended
                // afterwards.
                return t.ToUpperInvariant() + "(" + p_Presnost.ToString(CultureInfo.InvariantCulture)
                    + ", " + p_Desatin.ToString(CultureInfo.InvariantCulture) + ")";
            }
            // Other types come back with no length or scale, so int gives INT.
            return t.ToUpperInvariant();
        }
    }

    public class StrukturaIndex
    {
        public StrukturaIndex()
        {
            p_Stlpce = new List<string>();
        }

        public string p_Meno { get; set; }
        public bool p_Unikatny { get; set; }
        /// <summary>
        /// Column names in key order, as written to and read from the stlpce attribute.
        /// </summary>
        public IList<string> p_Stlpce { get; private set; }
    }

    public class StrukturaDefault
    {
        public string p_Meno { get; set; }
        public string p_Stlpec { get; set; }
        /// <summary>
        /// Raw SQL expression text, used verbatim in the generated DDL.
        /// </summary>
        public string p_Vyraz { get; set; }
    }

    public class StrukturaCheck
    {
        public string p_Meno { get; set; }
        public string p_Vyraz { get; set; }
    }

    public class StrukturaModul
    {
        /// <summary>
        /// A kind keyword such as TRIGGER, VIEW, PROCEDURE or FUNCTION, which m_ModulDrop places
        /// right after DROP.
        /// </summary>
        public string p_Druh { get; set; }
        public string p_Meno { get; set; }
        /// <summary>
        /// The live read sets this only for triggers, so it is empty for database-level modules
        /// read there.
        /// </summary>
        public string p_Tabulka { get; set; }

        /// <summary>
        /// Pre ktoru databazu je definicia urcena - "S" SQL Server, "H" HANA. Prazdne je SQL Server.
        /// <para>
        /// Chybajuci atribut znamena SQL Server, preto starsi podklad bez neho funguje ako doteraz.
        /// </para>
        /// </summary>
        public string p_Dialekt { get; set; }

        /// <summary>
        /// Ci modul patri k databaze danej platformy.
        /// </summary>
        public bool m_PlatiPre(CALLAZA.EFAKTURY.Lib.Data.DbPlatform a_platforma)
        {
            // The value is trimmed and upper-cased, so h and H both mean HANA, and an empty value
            // means S.
            string d = (p_Dialekt ?? "").Trim().ToUpperInvariant();
            if (d.Length == 0) d = "S";

            // Every platform other than HANA is checked against S, so a dialect other than S or H
            // matches no platform.
            return a_platforma == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana ? d == "H" : d == "S";
        }

        public string p_Definicia { get; set; }

        /// <summary>
        /// Definicia upravena na porovnanie s databazou: biele znaky su zlucene do jednej medzery,
        /// pismena su velke a uvodne ALTER je nahradene CREATE.
        /// </summary>
        public string m_NaPorovnanie()
        {
            // For example, "  alter   procedure p\n as x" becomes "CREATE PROCEDURE P AS X".
            // Because case is folded everywhere, definitions that differ only in letter case, even
            // inside string literals, compare as equal.
            string a = (p_Definicia ?? "").Trim();
            StringBuilder s = new StringBuilder(a.Length);
            bool bMedzera = false;

            foreach (char c in a)
            {
                if (char.IsWhiteSpace(c))
                {
                    bMedzera = true;
                    continue;
                }
                // A space is added only before the next visible character, so runs of whitespace
                // collapse to one space and none trails at the end.
                if (bMedzera && s.Length > 0) s.Append(' ');
                bMedzera = false;
                s.Append(char.ToUpperInvariant(c));
            }

            string vysledok = s.ToString();
            // The ALTER check runs after upper-casing, so a lowercase alter is caught too.
            if (vysledok.StartsWith("ALTER ", StringComparison.Ordinal)) vysledok = "CREATE " + vysledok.Substring(6);
            return vysledok;
        }
    }

    /// <summary>
    /// Struktura databazy - tabulky a moduly (procedury a podobne).
    /// </summary>
    public class StrukturaPodklad
    {
        public StrukturaPodklad()
        {
            p_Tabulky = new List<StrukturaTabulka>();
            p_Moduly = new List<StrukturaModul>();
        }

        public IList<StrukturaTabulka> p_Tabulky { get; private set; }
        public IList<StrukturaModul> p_Moduly { get; private set; }
        /// <summary>
        /// The trimmed database name from the live read, or the zdroj attribute when loaded from
        /// XML.
        /// </summary>
        public string p_Zdroj { get; set; }
    }

    public class StrukturaTabulka
    {
        public StrukturaTabulka()
        {
            p_Stlpce = new List<StrukturaStlpec>();
            p_Kluc = new List<string>();
            p_Indexy = new List<StrukturaIndex>();
            p_Defaulty = new List<StrukturaDefault>();
            p_Checky = new List<StrukturaCheck>();
            p_Triggre = new List<StrukturaModul>();
        }

        public string p_Meno { get; set; }
        public IList<StrukturaStlpec> p_Stlpce { get; private set; }
        public IList<string> p_Kluc { get; private set; }
        public IList<StrukturaIndex> p_Indexy { get; private set; }
        public IList<StrukturaDefault> p_Defaulty { get; private set; }
        public IList<StrukturaCheck> p_Checky { get; private set; }
        public IList<StrukturaModul> p_Triggre { get; private set; }

        /// <summary>
        /// Finds a column by name ignoring case and returns the first match, or null when there is
        /// none.
        /// </summary>
        public StrukturaStlpec m_Stlpec(string a_sMeno)
        {
            foreach (StrukturaStlpec s in p_Stlpce)
            {
                if (string.Equals(s.p_Meno, a_sMeno, StringComparison.OrdinalIgnoreCase)) return s;
            }
            return null;
        }
    }
}
