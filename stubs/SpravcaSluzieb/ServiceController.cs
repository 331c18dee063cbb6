// Stand-in of the Windows service manager's ServiceController for Mono (whose own one is not
// implemented): only the members the installer calls. A service exists when its registration is in
// HKLM\SYSTEM\CurrentControlSet\Services\<name> (written by ManagedInstallerClass here); Start runs the
// program from its ImagePath under mono-service with a lock file, Stop sends it SIGTERM (mono-service
// then calls OnStop), and the status is Running while the process in the lock file lives.
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }

    public class ServiceController : IDisposable
    {
        private readonly string _sMeno;

        public ServiceController(string a_sMeno)
        {
            _sMeno = a_sMeno ?? "";
        }

        public ServiceControllerStatus Status
        {
            get
            {
                m_ImagePath();
                return m_Pid() > 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public void Refresh()
        {
        }

        public void Start()
        {
            string l_sExe = m_ImagePath();
            if (m_Pid() > 0)
                throw new InvalidOperationException("Služba " + _sMeno + " už beží.");
            // zamok po procese, ktory uz nezije (spadol, bol zhodeny): mono-service by s nim nenastartoval
            File.Delete(m_Zamok());
            ProcessStartInfo l_psi = new ProcessStartInfo("mono-service",
                "-l:\"" + m_Zamok() + "\" -d:\"" + Path.GetDirectoryName(l_sExe) + "\" \"" + l_sExe + "\"");
            l_psi.UseShellExecute = false;
            using (Process l_p = Process.Start(l_psi))
            {
                // mono-service sa odpoji do pozadia a skonci; nenulovy kod = program sa nespustil.
                l_p.WaitForExit();
                if (l_p.ExitCode != 0)
                    throw new InvalidOperationException("Služba " + _sMeno + " sa nespustila (mono-service " + l_p.ExitCode + ").");
            }
        }

        public void Stop()
        {
            m_ImagePath();
            int l_iPid = m_Pid();
            if (l_iPid <= 0)
                throw new InvalidOperationException("Služba " + _sMeno + " nebeží.");
            using (Process l_p = Process.Start(new ProcessStartInfo("kill", "-TERM " + l_iPid) { UseShellExecute = false }))
                l_p.WaitForExit();
        }

        public void WaitForStatus(ServiceControllerStatus a_stav, TimeSpan a_cas)
        {
            DateTime l_dtDo = DateTime.Now + a_cas;
            while (Status != a_stav)
            {
                if (DateTime.Now >= l_dtDo)
                    throw new TimeoutException("Služba " + _sMeno + " sa do " + a_cas + " nedostala do stavu " + a_stav + ".");
                Thread.Sleep(250);
            }
        }

        public void Dispose()
        {
        }

        /// <summary>Program sluzby z registracie; bez registracie sluzba neexistuje.</summary>
        private string m_ImagePath()
        {
            using (RegistryKey l_k = Registry.LocalMachine.OpenSubKey(Registracia.m_Kluc(_sMeno)))
            {
                if (l_k == null)
                    throw new InvalidOperationException("Služba " + _sMeno + " na tomto počítači nie je.");
                return ((l_k.GetValue("ImagePath") as string) ?? "").Trim().Trim('"');
            }
        }

        private string m_Zamok()
        {
            return Path.Combine(Path.GetTempPath(), _sMeno + ".lock");
        }

        /// <summary>Proces sluzby podla zamku mono-service; 0 ked nebezi.</summary>
        private int m_Pid()
        {
            try
            {
                int l_iPid;
                if (!int.TryParse(File.ReadAllText(m_Zamok()).Trim(), out l_iPid)) return 0;
                using (Process l_p = Process.GetProcessById(l_iPid))
                    return l_p.HasExited ? 0 : l_iPid;
            }
            catch
            {
                return 0;
            }
        }
    }

    /// <summary>Kde je registracia sluzby.</summary>
    internal static class Registracia
    {
        public static string m_Kluc(string a_sMeno)
        {
            return "SYSTEM\\CurrentControlSet\\Services\\" + a_sMeno;
        }
    }
}
