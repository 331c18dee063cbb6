/*
 * Checks whether an account can reach a set of directories, and can add directory rights. m_Over
 * makes one NalezAdresara per path. It tests existence and optional creation under the launching
 * identity, then logs on through Vstup and impersonates the account while m_Skus runs real read
 * and write probes. m_Acl turns a directory ACL into a NalezAcl estimate, and m_AclPolozky turns
 * it into PolozkaAcl rows; both resolve names through m_Sid and m_Meno. m_DoplnZapis grants
 * Modify, then reports the state m_Acl reads back. Every failure is caught and becomes text in
 * p_Preco.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Microsoft.Win32;

namespace CALLAZA.EFAKTURY.Lib.Install
{
    /// <summary>
    /// Pristup konta k adresarom: skutocna skuska citania a zapisu (pod kontom, ked sa da
    /// prihlasit), odhad z ACL, vypis ACL a doplnenie prava Modify.
    /// Ziadna metoda nevyhadzuje - chyba sa vrati v p_Preco.
    /// </summary>
    public static class PravaAdresarov
    {
        /// <summary>
        /// Prefix shared by probe files and probe subdirectories; a fresh GUID in "N" form is
        /// appended each time, so every probe gets its own name.
        /// </summary>
        private const string c_sSkuska = "~callaza_skuska_";

        // Genericke prava v ACE (hlavne pri dedenych polozkach len pre podadresare).
        private const int c_iGenericAll = 0x10000000;
        private const int c_iGenericWrite = 0x40000000;
        /// <summary>
        /// unchecked is required because 0x80000000 exceeds int.MaxValue and would otherwise be a
        /// compile-time overflow.
        /// </summary>
        private const int c_iGenericRead = unchecked((int)0x80000000);

        /// <summary>
        /// Overi adresare - jeden nalez na kazdu cestu, v poradi ciest.
        /// Existenciu a zalozenie skusa pod tym, kto program spustil; citanie a zapis pod kontom
        /// <paramref name="a_sKonto"/>, ked sa pod nim s heslom da prihlasit, inak tiez pod spustajucim.
        /// </summary>
        /// <param name="a_bZalozit">Chybajuci adresar sa rovno zalozi.</param>
        public static IEnumerable<NalezAdresara> m_Over(IList<string> a_lstCesty, string a_sKonto, string a_sHeslo, bool a_bZalozit)
        {
            // A null path list gives an empty result instead of an error.
            List<NalezAdresara> lst = new List<NalezAdresara>();
            if (a_lstCesty == null)
            {
                return lst;
            }

            foreach (string sCestaSur in a_lstCesty)
            {
                NalezAdresara n = new NalezAdresara();
                // A null path becomes empty and is trimmed. The entry is added before validation,
                // so the output keeps one entry per input, in input order, even for blank paths.
                n.p_Cesta = (sCestaSur ?? "").Trim();
                lst.Add(n);
                if (n.p_Cesta.Length == 0)
                {
                    n.p_Preco = "cesta je prázdna";
                    continue;
                }
                try
                {
                    // Existence and creation run before any impersonation below, so a created
                    // directory is made with the launcher's rights.
                    n.p_Je = Directory.Exists(n.p_Cesta);
                    if (!n.p_Je && a_bZalozit)
                    {
                        Directory.CreateDirectory(n.p_Cesta);
                        n.p_Je = true;
                        n.p_Zalozeny = true;
                    }
                }
                catch (Exception e)
                {
                    // The creation prefix is added only when creation was requested.
                    n.p_Preco = (a_bZalozit ? "založiť sa nedá: " : "") + e.Message;
                }
                // Reached only for a missing directory with no error recorded, which means
                // creation was not requested. It then only tests whether creation would work; p_Je
                // stays false.
                if (!n.p_Je && n.p_Preco.Length == 0)
                {
                    string sPreco;
                    n.p_DaSaZalozit = m_DaSaZalozit(n.p_Cesta, out sPreco);
                    n.p_Preco = sPreco;
                }
            }

            // Citanie a zapis pod kontom.
            string sKonto = (a_sKonto ?? "").Trim();
            // Collects why the probes could not run under the account. It is appended to p_PodKym,
            // so the result shows whose rights were really tested.
            string sNiePod = "";
            Vstup vstup = null;
            WindowsImpersonationContext ctx = null;
            try
            {
                // A blank account means the probes run under the launcher, with no note.
                if (sKonto.Length > 0)
                {
                    if (string.IsNullOrEmpty(a_sHeslo))
                    {
                        sNiePod = "nie pod " + sKonto + " - chýba heslo";
                    }
                    else
                    {
                        try
                        {
                            // m_Otvor returns an object even on a wrong name or password, with
                            // p_Vosiel false. It throws only when the logon call itself is
                            // unavailable, which the catch below records.
                            vstup = Vstup.m_Otvor(sKonto, a_sHeslo);
                            if (vstup.p_Vosiel)
                            {
                                ctx = vstup.m_Vojdi();
                            }
                            else
                            {
                                sNiePod = "nie pod " + sKonto + " - " + vstup.p_Preco;
                            }
                        }
                        catch (Exception e)
                        {
                            sNiePod = "nie pod " + sKonto + " - prihlásenie zlyhalo: " + e.Message;
                        }
                    }
                }

                // Computed after impersonation starts, so m_KtoSom reports the impersonated
                // account. When the password is missing it gives e.g. "launcher  (nie pod X -
                // chýba heslo)".
                string sPodKym = m_KtoSom() + (sNiePod.Length > 0 ? "  (" + sNiePod + ")" : "");
                foreach (NalezAdresara n in lst)
                {
                    // Missing directories get no probe and no p_PodKym.
                    if (!n.p_Je)
                    {
                        continue;
                    }
                    n.p_PodKym = sPodKym;
                    m_Skus(n);
                }
            }
            finally
            {
                // Undo runs before Dispose, so impersonation ends before its token is closed.
                // Because this is in finally, the thread returns to the launcher identity even if
                // a probe throws.
                if (ctx != null) { ctx.Undo(); }
                if (vstup != null) { vstup.Dispose(); }
            }
            return lst;
        }

        /// <summary>Skutocne citanie (zoznam suborov) a zapis (docasny subor) v adresari.</summary>
        private static void m_Skus(NalezAdresara a_n)
        {
            try
            {
                // Listing the entries is the read test; the list itself is discarded.
                Directory.GetFileSystemEntries(a_n.p_Cesta);
                a_n.p_Citanie = true;
            }
            catch (Exception e)
            {
                m_Preco(a_n, "čítanie: " + e.Message);
            }
            // The probe file sits directly in the tested directory.
            string sSubor = Path.Combine(a_n.p_Cesta, c_sSkuska + Guid.NewGuid().ToString("N") + ".tmp");
            try
            {
                // Success here is the write test; the file is removed in finally whatever happens.
                File.WriteAllText(sSubor, "skuska zapisu");
                a_n.p_Zapis = true;
            }
            catch (Exception e)
            {
                m_Preco(a_n, "zápis: " + e.Message);
            }
            finally
            {
                try
                {
                    // A probe file that cannot be deleted adds a reason but leaves p_Zapis true.
                    if (File.Exists(sSubor)) { File.Delete(sSubor); }
                }
                catch (Exception e)
                {
                    m_Preco(a_n, "skúšobný súbor " + Path.GetFileName(sSubor) + " sa nedal zmazať: " + e.Message);
                }
            }
        }

        private static void m_Preco(NalezAdresara a_n, string a_s)
        {
            // Appends reasons with "; ", e.g. "čítanie: A" then "zápis: B" gives "čítanie: A;
            // zápis: B".
            a_n.p_Preco = a_n.p_Preco.Length == 0 ? a_s : a_n.p_Preco + "; " + a_s;
        }

        /// <summary>
        /// Da sa chybajuci adresar zalozit? Skusi to v najblizsom existujucom nadradenom adresari
        /// docasnym podadresarom.
        /// </summary>
        private static bool m_DaSaZalozit(string a_sCesta, out string a_sPreco)
        {
            a_sPreco = "";
            try
            {
                // GetFullPath resolves a relative path against the current directory, then the
                // loop walks up. Example: for C:\a\b\c where only C:\a exists, it stops at C:\a.
                // Past the root GetDirectoryName gives null, which ends the loop.
                string sRodic = Path.GetDirectoryName(Path.GetFullPath(a_sCesta));
                while (!string.IsNullOrEmpty(sRodic) && !Directory.Exists(sRodic))
                {
                    sRodic = Path.GetDirectoryName(sRodic);
                }
                if (string.IsNullOrEmpty(sRodic))
                {
                    a_sPreco = "nadradený adresár ani disk či zdieľanie nie sú dostupné";
                    return false;
                }
                string sSkuska = Path.Combine(sRodic, c_sSkuska + Guid.NewGuid().ToString("N"));
                // Creating and deleting an empty subdirectory proves creation rights in the
                // nearest existing ancestor only.
                Directory.CreateDirectory(sSkuska);
                Directory.Delete(sSkuska);
                return true;
            }
            catch (Exception e)
            {
                a_sPreco = "v nadradenom adresári sa nedá zakladať: " + e.Message;
                return false;
            }
        }

        private static string m_KtoSom()
        {
            try
            {
                // GetCurrent returns the impersonated identity while impersonation is active, so
                // the name matches the account the probes run under.
                using (WindowsIdentity id = WindowsIdentity.GetCurrent())
                {
                    if (!string.IsNullOrEmpty(id.Name)) { return id.Name; }
                }
            }
            catch
            {
            }
            // Fallback when the identity cannot be read or has no name.
            return Environment.UserDomainName + "\\" + Environment.UserName;
        }

        /// <summary>Konto, pod ktorym bezi sluzba (ObjectName v registri); "" ked sa nezisti.</summary>
        public static string m_KontoSluzby(string a_sSluzba)
        {
            if (string.IsNullOrEmpty(a_sSluzba))
            {
                return "";
            }
            try
            {
                // The service name is appended to the Services key path. A missing key, a missing
                // or non-string ObjectName, or any exception all give "".
                using (RegistryKey reg = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + a_sSluzba))
                {
                    if (reg == null) { return ""; }
                    return ((reg.GetValue("ObjectName") as string) ?? "").Trim();
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Odhad pristupu konta z ACL adresara - len z poloziek samotneho konta, skupiny nevidi.
        /// </summary>
        public static NalezAcl m_Acl(string a_sCesta, string a_sKonto)
        {
            NalezAcl a = new NalezAcl();
            try
            {
                // The account is resolved before the directory is checked, so an unknown account
                // is reported even for a missing directory.
                SecurityIdentifier sid = m_Sid(a_sKonto);
                if (sid == null)
                {
                    a.p_Preco = "konto \"" + (a_sKonto ?? "") + "\" sa nedá preložiť na SID";
                    return a;
                }
                if (!Directory.Exists(a_sCesta ?? ""))
                {
                    a.p_Preco = "adresár neexistuje";
                    return a;
                }
                // Both explicit and inherited entries are read, with identities as SIDs, so each
                // entry compares exactly with the resolved SID.
                AuthorizationRuleCollection rules = Directory.GetAccessControl(a_sCesta, AccessControlSections.Access)
                    .GetAccessRules(true, true, typeof(SecurityIdentifier));
                a.p_AclPrecitane = true;
                foreach (AuthorizationRule r0 in rules)
                {
                    FileSystemAccessRule r = r0 as FileSystemAccessRule;
                    // Only the account's own entries count; group memberships are not expanded.
                    if (r == null || !sid.Equals(r.IdentityReference))
                    {
                        continue;
                    }
                    // Polozka len pre podadresare a subory sa na adresar samotny nevztahuje.
                    if ((r.PropagationFlags & PropagationFlags.InheritOnly) != 0)
                    {
                        continue;
                    }
                    // Allow and Deny are OR-ed separately across all entries; NalezAcl.m_Slovo and
                    // m_DoplnZapis let Deny win.
                    bool bCit = m_JeCitanie(r.FileSystemRights);
                    bool bZap = m_JeZapis(r.FileSystemRights);
                    if (r.AccessControlType == AccessControlType.Deny)
                    {
                        a.p_CitanieZakazane |= bCit;
                        a.p_ZapisZakazany |= bZap;
                    }
                    else
                    {
                        a.p_CitaniePovolene |= bCit;
                        a.p_ZapisPovoleny |= bZap;
                    }
                }
                // No own entry at all is reported as a reason, not as denial.
                if (!a.p_CitaniePovolene && !a.p_ZapisPovoleny && !a.p_CitanieZakazane && !a.p_ZapisZakazany)
                {
                    a.p_Preco = "konto nemá v ACL vlastnú položku - prístup môže mať cez skupinu";
                }
            }
            catch (Exception e)
            {
                // Reset, so an ACL that failed part way is never reported as read.
                a.p_AclPrecitane = false;
                a.p_Preco = "ACL sa nedá prečítať: " + e.Message;
            }
            return a;
        }

        /// <summary>Vsetky polozky ACL adresara vratane dedenych; chyba je jedna polozka s p_Preco.</summary>
        public static IEnumerable<PolozkaAcl> m_AclPolozky(string a_sCesta)
        {
            List<PolozkaAcl> lst = new List<PolozkaAcl>();
            try
            {
                if (!Directory.Exists(a_sCesta ?? ""))
                {
                    lst.Add(m_Chyba("adresár neexistuje"));
                    return lst;
                }
                // Same rule set as m_Acl, but every identity is kept.
                AuthorizationRuleCollection rules = Directory.GetAccessControl(a_sCesta, AccessControlSections.Access)
                    .GetAccessRules(true, true, typeof(SecurityIdentifier));
                foreach (AuthorizationRule r0 in rules)
                {
                    FileSystemAccessRule r = r0 as FileSystemAccessRule;
                    if (r == null)
                    {
                        continue;
                    }
                    PolozkaAcl p = new PolozkaAcl();
                    p.p_Konto = m_Meno(r.IdentityReference);
                    // InheritOnly entries are kept but marked, because they do not apply to the
                    // directory itself.
                    p.p_Prava = m_Prava(r.FileSystemRights)
                        + ((r.PropagationFlags & PropagationFlags.InheritOnly) != 0 ? "  (len podadresáre a súbory)" : "");
                    p.p_Zakaz = r.AccessControlType == AccessControlType.Deny;
                    p.p_Dedene = r.IsInherited;
                    lst.Add(p);
                }
                // An empty ACL becomes a single error row, so the list is never empty.
                if (lst.Count == 0)
                {
                    lst.Add(m_Chyba("ACL nemá žiadnu položku"));
                }
            }
            catch (Exception e)
            {
                // Cleared, so rows read before the failure are not mixed with the error row.
                lst.Clear();
                lst.Add(m_Chyba("ACL sa nedá prečítať: " + e.Message));
            }
            return lst;
        }

        /// <summary>
        /// Error rows have empty account and rights and a non-empty p_Preco.
        /// </summary>
        private static PolozkaAcl m_Chyba(string a_sPreco)
        {
            PolozkaAcl p = new PolozkaAcl();
            p.p_Preco = a_sPreco;
            return p;
        }

        /// <summary>
        /// Da kontu pravo Modify na adresar (dedi sa do podadresarov a suborov); chybajuci adresar
        /// najprv zalozi. Vysledok je stav adresara podla ACL po zmene.
        /// </summary>
        public static NalezAdresara m_DoplnZapis(string a_sCesta, string a_sKonto)
        {
            NalezAdresara n = new NalezAdresara();
            n.p_Cesta = (a_sCesta ?? "").Trim();
            string sKonto = (a_sKonto ?? "").Trim();
            // Rovnako ako pri instalacii: pri LocalSystem (prazdne konto) sa prava nemenia, len sa ukaze stav.
            bool bSystem = sKonto.Length == 0;
            n.p_PodKym = bSystem ? "LocalSystem" : sKonto;
            try
            {
                n.p_Je = Directory.Exists(n.p_Cesta);
                string sPreco;
                if (bSystem)
                {
                    sPreco = "LocalSystem - práva sa nemenia";
                }
                else
                {
                    // The SID is resolved before anything is created, so an unknown account leaves
                    // the file system untouched.
                    SecurityIdentifier sid = m_Sid(sKonto);
                    if (sid == null)
                    {
                        n.p_Preco = "konto sa nedá preložiť na SID";
                        return n;
                    }
                    if (!n.p_Je)
                    {
                        Directory.CreateDirectory(n.p_Cesta);
                        n.p_Je = true;
                        n.p_Zalozeny = true;
                    }
                    // Read, add, write back: AddAccessRule merges into the existing ACL.
                    // ContainerInherit|ObjectInherit with PropagationFlags.None covers the
                    // directory itself and is inherited by subdirectories and files.
                    DirectorySecurity ds = Directory.GetAccessControl(n.p_Cesta);
                    ds.AddAccessRule(new FileSystemAccessRule(sid, FileSystemRights.Modify,
                        InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                        PropagationFlags.None, AccessControlType.Allow));
                    Directory.SetAccessControl(n.p_Cesta, ds);
                    sPreco = "pridané právo Modify";
                }

                // The result is re-read from the ACL rather than probed; m_Sid maps "LocalSystem"
                // to its well-known SID.
                NalezAcl a = m_Acl(n.p_Cesta, bSystem ? "LocalSystem" : sKonto);
                // Effective access is allowed and not denied. Example: Modify is added but an
                // inherited deny on write exists, so p_Zapis is false and the reason gains ", ale
                // konto má v ACL ZÁKAZ".
                n.p_Citanie = a.p_CitaniePovolene && !a.p_CitanieZakazane;
                n.p_Zapis = a.p_ZapisPovoleny && !a.p_ZapisZakazany;
                if (a.p_CitanieZakazane || a.p_ZapisZakazany) { sPreco += ", ale konto má v ACL ZÁKAZ"; }
                else if (a.p_Preco.Length > 0) { sPreco += "; " + a.p_Preco; }
                n.p_Preco = sPreco;
            }
            catch (Exception e)
            {
                // If this fails after creating the directory, p_Je and p_Zalozeny keep their true
                // values.
                n.p_Preco = "právo sa nepodarilo pridať: " + e.Message;
            }
            return n;
        }

        /// <summary>SID konta; LocalSystem, LocalService a NetworkService aj pod menom zo sluzby. null = nezname.</summary>
        private static SecurityIdentifier m_Sid(string a_sKonto)
        {
            string s = (a_sKonto ?? "").Trim();
            if (s.Length == 0)
            {
                return null;
            }
            // Comparison is case-insensitive and accepts the service names with or without a
            // space.
            string u = s.ToUpperInvariant();
            if (u == "LOCALSYSTEM" || u == "NT AUTHORITY\\SYSTEM" || u == ".\\LOCALSYSTEM")
            {
                return new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null);
            }
            if (u == "NT AUTHORITY\\LOCALSERVICE" || u == "NT AUTHORITY\\LOCAL SERVICE")
            {
                return new SecurityIdentifier(WellKnownSidType.LocalServiceSid, null);
            }
            if (u == "NT AUTHORITY\\NETWORKSERVICE" || u == "NT AUTHORITY\\NETWORK SERVICE")
            {
                return new SecurityIdentifier(WellKnownSidType.NetworkServiceSid, null);
            }
            // ".\konto" je lokalne konto tohto stroja.
            if (s.StartsWith(".\\", StringComparison.Ordinal))
            {
                // ".\meno" becomes "STROJ\meno"; Substring(1) keeps the backslash.
                s = Environment.MachineName + s.Substring(1);
            }
            try
            {
                // Translate throws for names it cannot resolve, which becomes null.
                return (SecurityIdentifier)new NTAccount(s).Translate(typeof(SecurityIdentifier));
            }
            catch
            {
                return null;
            }
        }

        private static string m_Meno(IdentityReference a_id)
        {
            try
            {
                // Falls back to the SID string when the SID has no resolvable name.
                return a_id.Translate(typeof(NTAccount)).Value;
            }
            catch
            {
                return a_id.Value;
            }
        }

        private static bool m_JeCitanie(FileSystemRights a_prava)
        {
            int i = (int)a_prava;
            // ReadData covers a directory listing; GenericRead and GenericAll are checked on the
            // raw int.
            return (a_prava & FileSystemRights.ReadData) != 0 || (i & (c_iGenericRead | c_iGenericAll)) != 0;
        }

        private static bool m_JeZapis(FileSystemRights a_prava)
        {
            int i = (int)a_prava;
            // Write means WriteData or AppendData, which on a directory are creating files and
            // subdirectories, or a generic write or all bit.
            return (a_prava & (FileSystemRights.WriteData | FileSystemRights.AppendData)) != 0
                || (i & (c_iGenericWrite | c_iGenericAll)) != 0;
        }

        /// <summary>Prava textom, bez Synchronize; genericke prava menom.</summary>
        private static string m_Prava(FileSystemRights a_prava)
        {
            int i = (int)a_prava;
            List<string> lst = new List<string>();
            if ((i & c_iGenericAll) != 0) { lst.Add("GenericAll"); }
            if ((i & c_iGenericRead) != 0) { lst.Add("GenericRead"); }
            if ((i & c_iGenericWrite) != 0) { lst.Add("GenericWrite"); }
            if ((i & 0x20000000) != 0) { lst.Add("GenericExecute"); }
            // The 0x0FFFFFFF mask clears the four generic bits already named above, and
            // Synchronize is removed as noise.
            int iZvysok = i & 0x0FFFFFFF & ~(int)FileSystemRights.Synchronize;
            if (iZvysok != 0) { lst.Add(((FileSystemRights)iZvysok).ToString()); }
            // Example: GenericRead|GenericExecute gives "GenericRead, GenericExecute"; a mask
            // holding only Synchronize gives "Synchronize".
            return lst.Count == 0 ? "Synchronize" : string.Join(", ", lst.ToArray());
        }

        /// <summary>
        /// Prihlasenie pod kontom s heslom (sietove prihlasenie s heslom, aby konto dovidelo aj na
        /// sietove cesty a SQL Server). Dispose zatvori prihlasenie.
        /// </summary>
        public class Vstup : IDisposable
        {
            private const int LOGON32_LOGON_NETWORK_CLEARTEXT = 8;
            private const int LOGON32_PROVIDER_DEFAULT = 0;

            /// <summary>
            /// Token owned by this instance and closed in Dispose; _id is built from it lazily.
            /// </summary>
            private IntPtr _hToken = IntPtr.Zero;
            private WindowsIdentity _id;

            [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword,
                int dwLogonType, int dwLogonProvider, out IntPtr phToken);

            [DllImport("kernel32.dll", SetLastError = true)]
            private static extern bool CloseHandle(IntPtr hObject);

            /// <summary>
            /// Instances come only from m_Otvor.
            /// </summary>
            private Vstup()
            {
                p_Preco = "";
            }

            /// <summary>Prihlasenie sa podarilo.</summary>
            public bool p_Vosiel { get; private set; }

            /// <summary>Preco sa prihlasit nepodarilo.</summary>
            public string p_Preco { get; private set; }

            /// <summary>
            /// Prihlasi sa pod kontom "DOMENA\meno", ".\meno" alebo "meno@domena".
            /// Nespravne meno ci heslo da p_Vosiel = false; kde prihlasenie Windows nie je, vyhodi vynimku.
            /// </summary>
            public static Vstup m_Otvor(string a_sKonto, string a_sHeslo)
            {
                Vstup v = new Vstup();
                string s = (a_sKonto ?? "").Trim();
                string sMeno = s;
                string sDomena = null;
                // Example: ".\svc" gives domain = machine name and user "svc"; "svc" gives domain
                // "."; "svc@dom" keeps the whole UPN as the user with a null domain.
                int iLom = s.IndexOf('\\');
                if (iLom >= 0)
                {
                    sDomena = s.Substring(0, iLom);
                    sMeno = s.Substring(iLom + 1);
                    if (sDomena == ".") { sDomena = Environment.MachineName; }
                }
                else if (s.IndexOf('@') < 0)
                {
                    sDomena = ".";
                }

                IntPtr h;
                // Because SetLastError is set, GetLastWin32Error reads the failure of this very
                // call.
                if (LogonUser(sMeno, sDomena, a_sHeslo ?? "", LOGON32_LOGON_NETWORK_CLEARTEXT, LOGON32_PROVIDER_DEFAULT, out h))
                {
                    v._hToken = h;
                    v.p_Vosiel = true;
                }
                else
                {
                    v.p_Preco = new Win32Exception(Marshal.GetLastWin32Error()).Message;
                }
                return v;
            }

            /// <summary>Zacne vystupovat pod prihlasenym kontom; koniec cez Undo.</summary>
            public WindowsImpersonationContext m_Vojdi()
            {
                if (!p_Vosiel)
                {
                    throw new InvalidOperationException("Pod kontom sa neprihlásilo.");
                }
                if (_id == null)
                {
                    // The identity is created once and reused; each Impersonate returns its own
                    // context, which the caller must Undo.
                    _id = new WindowsIdentity(_hToken);
                }
                return _id.Impersonate();
            }

            public void Dispose()
            {
                // The identity is disposed before the handle is closed, and the reset values make
                // a repeated Dispose do nothing.
                if (_id != null)
                {
                    _id.Dispose();
                    _id = null;
                }
                if (_hToken != IntPtr.Zero)
                {
                    CloseHandle(_hToken);
                    _hToken = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>Odhad pristupu jedneho konta z ACL adresara.</summary>
    public class NalezAcl
    {
        public NalezAcl()
        {
            // Starts empty so callers can test p_Preco.Length.
            p_Preco = "";
        }

        /// <summary>ACL sa podarilo precitat.</summary>
        public bool p_AclPrecitane { get; set; }
        public bool p_CitanieZakazane { get; set; }
        public bool p_ZapisZakazany { get; set; }
        public bool p_CitaniePovolene { get; set; }
        public bool p_ZapisPovoleny { get; set; }
        public string p_Preco { get; set; }

        /// <summary>Slovo do mriezky pre citanie alebo zapis: ?, ZÁKAZ, áno alebo nevidno.</summary>
        public string m_Slovo(bool a_bZapis)
        {
            // "?" means the ACL was not read. Deny wins over allow, e.g. both write flags set
            // gives "ZÁKAZ". "nevidno" means no own allow entry, not denial.
            if (!p_AclPrecitane)
            {
                return "?";
            }
            bool bZakaz = a_bZapis ? p_ZapisZakazany : p_CitanieZakazane;
            bool bPovol = a_bZapis ? p_ZapisPovoleny : p_CitaniePovolene;
            if (bZakaz) { return "ZÁKAZ"; }
            return bPovol ? "áno" : "nevidno";
        }
    }

    /// <summary>Jedna polozka ACL adresara.</summary>
    public class PolozkaAcl
    {
        public PolozkaAcl()
        {
            // All strings start empty so grid binding never meets null.
            p_Konto = "";
            p_Prava = "";
            p_Preco = "";
        }

        public string p_Konto { get; set; }
        public string p_Prava { get; set; }
        /// <summary>
        /// p_Zakaz marks a Deny entry and p_Dedene an inherited one.
        /// </summary>
        public bool p_Zakaz { get; set; }
        public bool p_Dedene { get; set; }
        /// <summary>Neprazdne = polozka nesie chybu namiesto prava.</summary>
        public string p_Preco { get; set; }
    }
}
