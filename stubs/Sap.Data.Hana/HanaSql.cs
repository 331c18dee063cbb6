// Stand-in part of the HANA ADO.NET provider (Sap.Data.Hana.v4.5.dll), not the vendor's provider:
// rewrites only the HANA forms PostgreSQL cannot run. Text in '...' literals, "..." identifiers
// and comments is left alone. HANA built-ins that PostgreSQL lacks (DUMMY, IFNULL, ADD_SECONDS ...)
// are database objects made by stubs/sql/01_hana_builtins.sql, not rewrites.
//   SELECT [DISTINCT] TOP n ...        -> SELECT [DISTINCT] ... LIMIT n (at the end of that SELECT)
//   NVARCHAR(n)                        -> VARCHAR(n)   (a domain cannot take a length)
//   x LIKE_REGEXPR 'p'                 -> x ~ 'p'
//   :name (named parameter)            -> @name        (not '::' casts)
//   CREATE COLUMN|ROW TABLE            -> CREATE TABLE
// Whole statements, in the forms InstalaciaKonta, Struktura and DodavkaInstalator send them:
//   CREATE USER u PASSWORD "p" NO FORCE_FIRST_PASSWORD_CHANGE -> CREATE USER u PASSWORD 'p' (a login role)
//   GRANT x ON SCHEMA s TO u           -> GRANT USAGE ON SCHEMA s TO u; GRANT x ON ALL TABLES IN SCHEMA s TO u
//   ALTER TABLE t ADD (column def)     -> ALTER TABLE t ADD column def
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace Sap.Data.Hana
{
    public static class HanaSql
    {
        private static readonly Regex i_rxUser = new Regex(@"^\s*CREATE\s+USER\s+(\w+)\s+PASSWORD\s+""((?:[^""]|"""")*)""\s+NO\s+FORCE_FIRST_PASSWORD_CHANGE\s*$", RegexOptions.IgnoreCase);
        private static readonly Regex i_rxSchema = new Regex(@"^\s*GRANT\s+(.+?)\s+ON\s+SCHEMA\s+(""(?:[^""]|"""")*""|\w+)\s+TO\s+(.+)$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex i_rxAdd = new Regex(@"^(\s*ALTER\s+TABLE\s+.+?\s+ADD\s*)\((.*)\)\s*$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public static string m_Prepis(string a_sSql)
        {
            string s = i_rxUser.Replace(a_sSql ?? "", m => "CREATE USER " + m.Groups[1].Value + " PASSWORD '"
                + m.Groups[2].Value.Replace("\"\"", "\"").Replace("'", "''") + "'");
            s = i_rxSchema.Replace(s, "GRANT USAGE ON SCHEMA $2 TO $3; GRANT $1 ON ALL TABLES IN SCHEMA $2 TO $3");
            s = i_rxAdd.Replace(s, "$1$2");
            StringBuilder sb = new StringBuilder(s.Length + 16);
            // LIMIT cakajuci na koniec SELECTu: hlbka zatvoriek, v ktorej SELECT stoji, a pocet riadkov.
            Stack<KeyValuePair<int, string>> stkLimit = new Stack<KeyValuePair<int, string>>();
            int iHlbka = 0;
            int i = 0;
            while (i < s.Length)
            {
                char c = s[i];
                // retazce, identifikatory v uvodzovkach a komentare sa kopiruju bez zmeny
                if (c == '\'' || c == '"')
                {
                    int j = m_KoniecUvodzoviek(s, i, c);
                    sb.Append(s, i, j - i);
                    i = j;
                    continue;
                }
                if (c == '-' && i + 1 < s.Length && s[i + 1] == '-')
                {
                    int j = s.IndexOf('\n', i);
                    j = j < 0 ? s.Length : j;
                    sb.Append(s, i, j - i);
                    i = j;
                    continue;
                }
                if (c == '/' && i + 1 < s.Length && s[i + 1] == '*')
                {
                    int j = s.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    j = j < 0 ? s.Length : j + 2;
                    sb.Append(s, i, j - i);
                    i = j;
                    continue;
                }
                if (c == '(')
                {
                    iHlbka++;
                    sb.Append(c);
                    i++;
                    continue;
                }
                if (c == ')' || c == ';')
                {
                    while (stkLimit.Count > 0 && stkLimit.Peek().Key >= iHlbka)
                        m_PridajLimit(sb, stkLimit.Pop().Value);
                    if (c == ')')
                        iHlbka--;
                    sb.Append(c);
                    i++;
                    continue;
                }
                if (c == ':' && i + 1 < s.Length && m_ZaciatokMena(s[i + 1])
                    && (i == 0 || (s[i - 1] != ':' && !m_ZnakMena(s[i - 1]))))
                {
                    sb.Append('@');
                    i++;
                    continue;
                }
                if (m_ZaciatokMena(c) && (i == 0 || !m_ZnakMena(s[i - 1])))
                {
                    int j = i;
                    while (j < s.Length && m_ZnakMena(s[j]))
                        j++;
                    string sSlovo = s.Substring(i, j - i);
                    string sVelke = sSlovo.ToUpperInvariant();
                    if (sVelke == "SELECT")
                    {
                        sb.Append(sSlovo);
                        i = j;
                        int k = m_Medzery(s, i);
                        string sDalsie = m_Slovo(s, k).ToUpperInvariant();
                        if (sDalsie == "DISTINCT" || sDalsie == "ALL")
                        {
                            sb.Append(s, i, k + sDalsie.Length - i);
                            i = k + sDalsie.Length;
                            k = m_Medzery(s, i);
                            sDalsie = m_Slovo(s, k).ToUpperInvariant();
                        }
                        if (sDalsie == "TOP")
                        {
                            int m = m_Medzery(s, k + 3);
                            bool bZatvorka = m < s.Length && s[m] == '(';
                            int iCislo = bZatvorka ? m_Medzery(s, m + 1) : m;
                            int e = iCislo;
                            while (e < s.Length && char.IsDigit(s[e]))
                                e++;
                            if (e > iCislo)
                            {
                                string sPocet = s.Substring(iCislo, e - iCislo);
                                if (bZatvorka)
                                {
                                    e = m_Medzery(s, e);
                                    if (e < s.Length && s[e] == ')')
                                        e++;
                                }
                                stkLimit.Push(new KeyValuePair<int, string>(iHlbka, sPocet));
                                i = e;
                            }
                        }
                        continue;
                    }
                    if (sVelke == "NVARCHAR" && m_Medzery(s, j) < s.Length && s[m_Medzery(s, j)] == '(')
                    {
                        sb.Append("VARCHAR");
                        i = j;
                        continue;
                    }
                    if (sVelke == "LIKE_REGEXPR")
                    {
                        sb.Append('~');
                        i = j;
                        continue;
                    }
                    if (sVelke == "CREATE")
                    {
                        int k = m_Medzery(s, j);
                        string sDruh = m_Slovo(s, k).ToUpperInvariant();
                        if (sDruh == "COLUMN" || sDruh == "ROW")
                        {
                            int t = m_Medzery(s, k + sDruh.Length);
                            if (m_Slovo(s, t).ToUpperInvariant() == "TABLE")
                            {
                                sb.Append(sSlovo).Append(' ');
                                i = t;
                                continue;
                            }
                        }
                    }
                    sb.Append(sSlovo);
                    i = j;
                    continue;
                }
                sb.Append(c);
                i++;
            }
            while (stkLimit.Count > 0)
                m_PridajLimit(sb, stkLimit.Pop().Value);
            return sb.ToString();
        }

        private static void m_PridajLimit(StringBuilder a_sb, string a_sPocet)
        {
            // pred koncove medzery, aby LIMIT stal hned za poslednym slovom SELECTu
            int iKoniec = a_sb.Length;
            while (iKoniec > 0 && char.IsWhiteSpace(a_sb[iKoniec - 1]))
                iKoniec--;
            a_sb.Insert(iKoniec, " LIMIT " + a_sPocet);
        }

        private static int m_KoniecUvodzoviek(string a_s, int a_i, char a_c)
        {
            int j = a_i + 1;
            while (j < a_s.Length)
            {
                if (a_s[j] == a_c)
                {
                    if (j + 1 < a_s.Length && a_s[j + 1] == a_c)
                    {
                        j += 2;
                        continue;
                    }
                    return j + 1;
                }
                j++;
            }
            return a_s.Length;
        }

        private static int m_Medzery(string a_s, int a_i)
        {
            while (a_i < a_s.Length && char.IsWhiteSpace(a_s[a_i]))
                a_i++;
            return a_i;
        }

        private static string m_Slovo(string a_s, int a_i)
        {
            int j = a_i;
            while (j < a_s.Length && m_ZnakMena(a_s[j]))
                j++;
            return a_s.Substring(a_i, j - a_i);
        }

        private static bool m_ZaciatokMena(char a_c)
        {
            return char.IsLetter(a_c) || a_c == '_';
        }

        private static bool m_ZnakMena(char a_c)
        {
            return char.IsLetterOrDigit(a_c) || a_c == '_' || a_c == '$' || a_c == '#';
        }
    }
}
