/*
 * Builds the Windows service name for a company database and role, and decides whether the current
 * machine may install that service. m_KdeSme collects facts about this machine, the logged-on
 * user, the given application server and the SQL server's machine name into a MiestoSpustenia.
 * Each server name is matched against the local names and addresses by m_JeToTentoStroj, after
 * m_LenStroj strips prefixes, instance names and ports. MiestoSpustenia turns those facts into a
 * yes/no in p_Moze and a readable report in m_Popis. Most environment probes return an empty
 * string or false on failure instead of throwing.
 */
using System;
using System.Data;
using System.Net;
using System.Security.Principal;
using System.Text;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    public static class InstalaciaSluzby
    {
        public const string c_sPredpona = "dFeFaktura";
        public const string c_sExe = "dFeFakturaSvc.exe";
        /// <summary>
        /// The role that covers everything; m_Rola maps ALL and VSETKO to it, and m_MenoSluzby adds
        /// no suffix for it.
        /// </summary>
        public const string c_sRolaVsetko = "";
        public const string c_sRolaSend = "SEND";
        public const string c_sRolaStav = "STAT";
        public const string c_sRolaPrijem = "RECV";
        public const string c_sRolaGener = "GEN";

        /// <summary>
        /// Returns only the separate roles, never the all-roles value; GEN is included only when
        /// the flag is set.
        /// </summary>
        public static string[] m_Roly(bool a_bAjGenerovanie)
        {
            if (a_bAjGenerovanie) return new[] { c_sRolaSend, c_sRolaStav, c_sRolaPrijem, c_sRolaGener };
            return new[] { c_sRolaSend, c_sRolaStav, c_sRolaPrijem };
        }

        public static string[] m_Roly()
        {
            return m_Roly(false);
        }

        public static string m_PopisRoly(string a_sRola)
        {
            // The role is normalized first, so " send" matches SEND; the all-roles value and any
            // unknown text fall to the default description.
            switch (m_Rola(a_sRola))
            {
                case c_sRolaSend: return "odosielanie";
                case c_sRolaStav: return "zisťovanie stavov";
                case c_sRolaPrijem: return "príjem pošty";
                case c_sRolaGener: return "generovanie XML";
                default: return "všetko";
            }
        }

        public static string m_Rola(string a_sRola)
        {
            // Null becomes empty, then the text is trimmed and upper-cased invariantly, so " all "
            // becomes ALL and then the all-roles value.
            var s = (a_sRola ?? "").Trim().ToUpperInvariant();
            if (s == "ALL" || s == "VSETKO") return "";
            return s;
        }

        public static string m_MenoSluzby(string a_sCompanyDb)
        {
            return m_MenoSluzby(a_sCompanyDb, "");
        }

        /// <remarks>
        /// Rola je v nazve. Rola "vsetko" zostáva bez pripony - jej nazov je DOTERAZsi tvar.
        /// </remarks>
        public static string m_MenoSluzby(string a_sCompanyDb, string a_sRola)
        {
            var s = (a_sCompanyDb ?? "").Trim();
            // A null or blank database name gives the bare prefix whatever the role.
            if (s.Length == 0) return c_sPredpona;
            // Example: ("MY DB", "send") gives "MY_DB", then "MY_DB_SEND", and returns
            // "dFeFaktura_MY_DB_SEND".
            foreach (var c in new[] { '/', '\\', ' ', '\t' }) s = s.Replace(c, '_');
            var r = m_Rola(a_sRola);
            if (r.Length > 0) s = s + "_" + r;
            return c_sPredpona + "_" + s;
        }

        /// <remarks>
        /// Ak sa meno servera nezistí, radšej nevylúčime.
        /// </remarks>
        public static MiestoSpustenia m_KdeSme(IDbConnection a_con, string a_sAppServer)
        {
            var mie = new MiestoSpustenia();
            mie.p_Stroj = m_Bezpecne(() => Environment.MachineName);
            mie.p_Kto = m_Bezpecne(() => Environment.UserDomainName + @"\" + Environment.UserName);
            mie.p_PlneMeno = m_Bezpecne(() =>
            {
                var v = Dns.GetHostEntry("");
                return v == null ? "" : v.HostName;
            });
            mie.p_Spravca = m_SmeSpravca();
            mie.p_AppServer = (a_sAppServer ?? "").Trim();
            mie.p_SqlStroj = m_SqlStroj(a_con);
            // A server name is compared only when it is known; an unknown name leaves its flag
            // false, and p_Moze then allows installation when both names are unknown.
            mie.p_SmeNaAppServeri = mie.p_AppServer.Length > 0 && m_JeToTentoStroj(mie.p_AppServer);
            mie.p_SmeNaSqlStroji = mie.p_SqlStroj.Length > 0 && m_JeToTentoStroj(mie.p_SqlStroj);
            // Unlike the probes above, this platform check has no error handling of its own.
            mie.p_Hana = CALLAZA.EFAKTURY.Lib.Data.DbTovaren.m_Platforma(a_con) == CALLAZA.EFAKTURY.Lib.Data.DbPlatform.Hana;
            return mie;
        }

        public static bool m_JeToTentoStroj(string a_sMeno)
        {
            var s = m_LenStroj(a_sMeno);
            // Blank input, including text that m_LenStroj cuts down to nothing, is never this
            // machine.
            if (s.Length == 0) return false;
            if (string.Equals(s, "localhost", StringComparison.OrdinalIgnoreCase)
                || s == "." || s == "127.0.0.1" || s == "::1") return true;

            // Collects every local name and address without duplicates; DNS failures leave only
            // what was already gathered.
            var lst = new System.Collections.Generic.List<string>();
            m_Pridaj(lst, m_Bezpecne(() => Environment.MachineName));
            try
            {
                var v = Dns.GetHostEntry("");
                if (v != null)
                {
                    m_Pridaj(lst, v.HostName);
                    if (v.AddressList != null) foreach (var a in v.AddressList) m_Pridaj(lst, a.ToString());
                    if (v.Aliases != null) foreach (var a in v.Aliases) m_Pridaj(lst, a);
                }
            }
            catch { }
            // domena aj holé meno - "srv01.firma.example" a "srv01" su tu ten isty stroj
            var holé = new System.Collections.Generic.List<string>();
            // Adds the part before the first dot of each entry; i > 0 skips entries that start
            // with a dot.
            foreach (var c in lst)
            {
                var i = c.IndexOf('.');
                if (i > 0) holé.Add(c.Substring(0, i));
            }
            lst.AddRange(holé);

            // Comparison ignores case, so "SRV01" matches "srv01".
            foreach (var c in lst) if (string.Equals(c, s, StringComparison.OrdinalIgnoreCase)) return true;
            try
            {
                // Fallback: resolves the given name and matches any of its addresses against the
                // local list; resolution errors end in false.
                var v = Dns.GetHostEntry(s);
                if (v != null && v.AddressList != null)
                    foreach (var a in v.AddressList)
                        foreach (var c in lst) if (string.Equals(c, a.ToString(), StringComparison.OrdinalIgnoreCase)) return true;
            }
            catch { }
            return false;
        }

        /// <summary>Z "server@port", "host\sys", "tcp:host" aj holého mena vytiahne stroj.</summary>
        public static string m_LenStroj(string a_s)
        {
            var s = (a_s ?? "").Trim();
            if (s.Length == 0) return "";
            // Checked before the colon cut below, which would otherwise leave "tcp".
            if (s.StartsWith("tcp:", StringComparison.OrdinalIgnoreCase)) s = s.Substring(4);
            // Cuts at the first backslash, then colon, then comma: "tcp:srv01\INST,1433" becomes
            // "srv01\INST,1433" and then "srv01".
            foreach (var c in new[] { '\\', ':', ',' })
            {
                var i = s.IndexOf(c);
                if (i >= 0) s = s.Substring(0, i);
            }
            return s.Trim();
        }

        public static bool m_SmeSpravca()
        {
            try
            {
                // The identity is disposed after the role check; any exception gives false.
                using (var id = WindowsIdentity.GetCurrent())
                {
                    // True only when the current process token carries the Administrators role.
                    return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator);
                }
            }
            catch { return false; }
        }

        private static string m_SqlStroj(IDbConnection a_con)
        {
            if (a_con == null) return "";
            try
            {
                // A closed connection is opened here and stays open for the caller.
                if (a_con.State != ConnectionState.Open) a_con.Open();
                using (var cmd = a_con.CreateCommand())
                {
                    // SERVERPROPERTY is a SQL Server function; any error or null result yields an
                    // empty name.
                    cmd.CommandText = "SELECT CONVERT(NVARCHAR(200), SERVERPROPERTY('MachineName'))";
                    var o = cmd.ExecuteScalar();
                    return o == null || o == DBNull.Value ? "" : Convert.ToString(o).Trim();
                }
            }
            catch { return ""; }
        }

        private static void m_Pridaj(System.Collections.Generic.IList<string> a_lst, string a_s)
        {
            var s = (a_s ?? "").Trim();
            // Blank values are skipped, and duplicates are detected by exact, case-sensitive
            // comparison.
            if (s.Length > 0 && !a_lst.Contains(s)) a_lst.Add(s);
        }

        private static string m_Bezpecne(Func<string> a_f)
        {
            // Both a null result and an exception become an empty string, so callers can test
            // Length without null checks.
            try { return (a_f() ?? "").Trim(); } catch { return ""; }
        }
    }

    /// <summary>
    /// Filled by m_KdeSme; the string properties are null on a new instance, and p_Moze and m_Popis
    /// read their Length.
    /// </summary>
    public class MiestoSpustenia
    {
        public string p_Stroj { get; set; }
        public string p_PlneMeno { get; set; }
        public string p_Kto { get; set; }
        public bool p_Spravca { get; set; }
        public string p_AppServer { get; set; }
        public string p_SqlStroj { get; set; }
        public bool p_Hana { get; set; }
        public bool p_SmeNaAppServeri { get; set; }
        public bool p_SmeNaSqlStroji { get; set; }

        /// <summary>
        /// Allowed on HANA, allowed when neither server name is known, and otherwise only when this
        /// machine matched one of the two servers.
        /// </summary>
        public bool p_Moze
        {
            get
            {
                if (p_Hana) return true;
                if (p_AppServer.Length == 0 && p_SqlStroj.Length == 0) return true;
                return p_SmeNaAppServeri || p_SmeNaSqlStroji;
            }
        }

        /// <summary>
        /// Returns an empty string when installation is allowed.
        /// </summary>
        public string m_PrecoNie()
        {
            if (p_Moze) return "";
            if (!p_SmeNaAppServeri && !p_SmeNaSqlStroji) return "nie si na serveri";
            return "chýbajú práva správcu";
        }

        public string m_Popis()
        {
            var sb = new StringBuilder();
            sb.Append("Tento stroj: ").Append(p_Stroj);
            // The full host name is shown only when it differs from the machine name, ignoring
            // case.
            if (p_PlneMeno.Length > 0 && !string.Equals(p_PlneMeno, p_Stroj, StringComparison.OrdinalIgnoreCase))
                sb.Append("  (").Append(p_PlneMeno).Append(")");
            sb.AppendLine();
            sb.Append("Prihlásený: ").Append(p_Kto).AppendLine(p_Spravca ? "  - správca" : "  - NIE JE SPRÁVCA");
            sb.Append("Aplikačný server SAP: ").AppendLine(p_AppServer.Length == 0 ? "nevie sa" : p_AppServer + (p_SmeNaAppServeri ? "  - sme na ňom" : "  - NIE SME na ňom"));
            sb.Append("Server s SQL: ").AppendLine(p_SqlStroj.Length == 0 ? "nevie sa" : p_SqlStroj + (p_SmeNaSqlStroji ? "  - sme na ňom" : "  - NIE SME na ňom"));
            sb.AppendLine();
            // When allowed, warnings follow for HANA, for no known server name and for missing
            // administrator rights.
            if (p_Moze)
            {
                sb.AppendLine("Inštalovať sa odtiaľto dá.");
                if (p_Hana) sb.AppendLine("HANA: aplikačný server SAP aj databáza sú na Linuxe, takže sa s nimi tento stroj neporovnáva. Služba je Windows služba a patrí na Windows server, ktorý na HANA dovidí - že je to práve tento, posúď sám.");
                if (p_AppServer.Length == 0 && p_SqlStroj.Length == 0) sb.AppendLine("POZOR: žiadne meno servera sa nezistilo, takže to nemám podľa čoho overiť - posúď to sám.");
                if (!p_Spravca) sb.AppendLine("SAP nebeží ako správca - to nevadí, práva si cez UAC vypýta inštalačka. Keď výzvu odmietneš, nestane sa nič.");
            }
            else
            {
                sb.AppendLine("ODTIAĽTO TO NEPÔJDE: toto nie je server.");
                sb.AppendLine("Službu NEMOŽNO nainštalovať na diaľku - súbory musia byť na cieľovom stroji a zápis ide do správcu služieb toho stroja, na ktorom beží inštalácia.");
                sb.AppendLine("Spusti na serveri samostatnú inštalačku, alebo tam spusti SAP klienta a inštaláciu z AddOnu.");
            }
            return sb.ToString();
        }
    }
}
