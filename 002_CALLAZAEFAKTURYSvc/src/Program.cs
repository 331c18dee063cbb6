using System;
using System.Runtime.CompilerServices;
using System.ServiceProcess;
using System.Threading;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>
    /// Start sluzby: ako Windows sluzba cez ServiceBase.Run, s /konzola (alebo z konzoly Windows)
    /// cez m_DebugStart/m_DebugStop.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] a_args)
        {
            // Novsie kniznice z AddOnu sa preberaju skor, nez sa prva z nich nacita.
            AppLog.m_Nastav(Nastavenia.p_CompanyDb, Nastavenia.p_Rola, Nastavenia.m_Text("LogDirectory", ""));
            SvcKniznice.m_Aktualizuj();
            m_Spusti(a_args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void m_Spusti(string[] a_args)
        {
            EFakturaService l_svc = new EFakturaService();
            if (!Environment.UserInteractive && Array.IndexOf(a_args, "/konzola") < 0)
            {
                ServiceBase.Run(l_svc);
                return;
            }

            l_svc.m_DebugStart(a_args);
            Console.WriteLine(l_svc.ServiceName + " bezi v konzole - Enter alebo Ctrl+C ju zastavi.");
            ManualResetEvent l_koniec = new ManualResetEvent(false);
            Console.CancelKeyPress += delegate(object s, ConsoleCancelEventArgs e) { e.Cancel = true; l_koniec.Set(); };
            new Thread(delegate() { if (Console.ReadLine() != null) l_koniec.Set(); }) { IsBackground = true }.Start();
            l_koniec.WaitOne();
            l_svc.m_DebugStop();
        }
    }
}
