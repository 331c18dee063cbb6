// Stand-in of InstallUtil's ManagedInstallerClass.InstallHelper for Mono (whose own one is not
// implemented): runs the [RunInstaller(true)] installers of the given program with the /key=value
// parameters in their Context, as InstallUtil does, and records what their ServiceInstaller and
// ServiceProcessInstaller say in HKLM\SYSTEM\CurrentControlSet\Services\<name> (ImagePath,
// DisplayName, ObjectName, Start); /u runs Uninstall and removes the registration.
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

namespace System.Configuration.Install
{
    public static class ManagedInstallerClass
    {
        public static void InstallHelper(string[] a_args)
        {
            bool l_bOdinstaluj = false;
            string l_sExe = null;
            // Parametre sa skladaju rucne - InstallContext(string, string[]) v Mono necha v kluci "/" a hodnotu zmeni na male pismena.
            InstallContext l_ctx = new InstallContext();
            foreach (string l_sArg in a_args ?? new string[0])
            {
                // Cesta na Linuxe tiez zacina "/" - existujuci subor je program, nie prepinac.
                if (l_sArg.Length > 1 && (l_sArg[0] == '/' || l_sArg[0] == '-') && !File.Exists(l_sArg))
                {
                    string l_s = l_sArg.Substring(1);
                    int l_i = l_s.IndexOf('=');
                    string l_sKluc = l_i < 0 ? l_s : l_s.Substring(0, l_i);
                    if (string.Equals(l_sKluc, "u", StringComparison.OrdinalIgnoreCase) || string.Equals(l_sKluc, "uninstall", StringComparison.OrdinalIgnoreCase))
                        l_bOdinstaluj = true;
                    else
                        l_ctx.Parameters[l_sKluc] = l_i < 0 ? "true" : l_s.Substring(l_i + 1);
                }
                else
                    l_sExe = l_sArg;
            }
            if (string.IsNullOrEmpty(l_sExe))
                throw new InvalidOperationException("Chýba cesta k programu, ktorý sa má inštalovať.");
            l_sExe = Path.GetFullPath(l_sExe);
            l_ctx.Parameters["assemblypath"] = l_sExe;

            int l_iNajdene = 0;
            foreach (Type l_t in Assembly.LoadFrom(l_sExe).GetTypes())
            {
                if (l_t.IsAbstract || !typeof(Installer).IsAssignableFrom(l_t)) continue;
                RunInstallerAttribute l_atr = (RunInstallerAttribute)Attribute.GetCustomAttribute(l_t, typeof(RunInstallerAttribute));
                if (l_atr == null || !l_atr.RunInstaller) continue;
                l_iNajdene++;

                Installer l_ins = (Installer)Activator.CreateInstance(l_t);
                l_ins.Context = l_ctx;
                // The saved state starts empty and is never written to disk, unlike InstallUtil,
                // which keeps it in an .InstallState file beside the program and hands it back to
                // Uninstall.
                Hashtable l_stav = new Hashtable();
                if (l_bOdinstaluj)
                {
                    l_ins.Uninstall(l_stav);
                    foreach (ServiceInstaller l_si in m_Vsetky<ServiceInstaller>(l_ins))
                        m_Odregistruj(l_si.ServiceName);
                }
                else
                {
                    // Nothing is rolled back: if Install, registration or Commit throws, keys
                    // already created stay, whereas InstallUtil runs the installers in a
                    // TransactedInstaller that calls Rollback on failure.
                    l_ins.Install(l_stav);
                    ServiceProcessInstaller l_proces = null;
                    foreach (ServiceProcessInstaller l_p in m_Vsetky<ServiceProcessInstaller>(l_ins)) l_proces = l_p;
                    foreach (ServiceInstaller l_si in m_Vsetky<ServiceInstaller>(l_ins))
                        m_Zaregistruj(l_si, l_proces, l_sExe);
                    l_ins.Commit(l_stav);
                }
            }
            if (l_iNajdene == 0)
                throw new InvalidOperationException("V " + l_sExe + " nie je žiadny inštalátor s [RunInstaller(true)].");
        }

        private static void m_Zaregistruj(ServiceInstaller a_si, ServiceProcessInstaller a_proces, string a_sExe)
        {
            string l_sKluc = Registracia.m_Kluc(a_si.ServiceName);
            using (RegistryKey l_k = Registry.LocalMachine.OpenSubKey(l_sKluc))
            {
                if (l_k != null)
                    throw new InvalidOperationException("Služba " + a_si.ServiceName + " už existuje.");
            }
            using (RegistryKey l_k = Registry.LocalMachine.CreateSubKey(l_sKluc))
            {
                l_k.SetValue("ImagePath", "\"" + a_sExe + "\"");
                l_k.SetValue("DisplayName", a_si.DisplayName ?? a_si.ServiceName);
                // Every account other than User is recorded as LocalSystem, so LocalService and
                // NetworkService are not kept as the .NET installer keeps them.
                l_k.SetValue("ObjectName", a_proces == null || a_proces.Account != ServiceAccount.User ? "LocalSystem" : (a_proces.Username ?? ""));
                l_k.SetValue("Start", (int)a_si.StartType);
                l_k.SetValue("Type", 16);
            }
        }

        private static void m_Odregistruj(string a_sMeno)
        {
            string l_sKluc = Registracia.m_Kluc(a_sMeno);
            using (RegistryKey l_k = Registry.LocalMachine.OpenSubKey(l_sKluc))
            {
                if (l_k == null)
                    throw new InvalidOperationException("Služba " + a_sMeno + " na tomto počítači nie je.");
            }
            ServiceController l_sc = new ServiceController(a_sMeno);
            if (l_sc.Status == ServiceControllerStatus.Running)
            {
                l_sc.Stop();
                l_sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromMinutes(1));
            }
            Registry.LocalMachine.DeleteSubKeyTree(l_sKluc);
        }

        private static System.Collections.Generic.IEnumerable<T> m_Vsetky<T>(Installer a_ins) where T : Installer
        {
            foreach (Installer l_i in a_ins.Installers)
            {
                if (l_i is T) yield return (T)l_i;
                foreach (T l_t in m_Vsetky<T>(l_i)) yield return l_t;
            }
        }
    }
}
