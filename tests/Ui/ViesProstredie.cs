/*
 * Runs bin/Vies.exe as a separate process on a free loopback port and hands it a temporary
 * tab-separated data file that tests extend through m_Pridaj. The library is pointed at it through
 * an environment variable. The constructor returns only after the port accepts connections or the
 * process has exited. Dispose clears the variable, kills the process and deletes the file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>
    /// Stand-in VIES (bin/Vies.exe) na volnom porte 127.0.0.1 s datovym suborom IC DPH, ktory
    /// test dopisuje; kniznica naň ukazuje cez CALLAZA_VIES_URL.
    /// </summary>
    public sealed class ViesProstredie : IDisposable
    {
        public readonly string p_Data;
        private readonly Process _proc;

        public ViesProstredie()
        {
            string sKoren = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sKoren, "CALLAZAEFAKTURY.slnx"))) sKoren = Path.GetDirectoryName(sKoren.TrimEnd('/', '\\'));
            p_Data = Path.Combine(Path.GetTempPath(), "vies_" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(p_Data, "# IC DPH <TAB> nazov <TAB> adresa (riadky oddelene |)\n", Encoding.UTF8);

            int iPort;
            // Binding to port 0 makes the OS pick a free port, which is read back and then
            // released so the child process can use it.
            TcpListener tl = new TcpListener(IPAddress.Loopback, 0);
            tl.Start();
            iPort = ((IPEndPoint)tl.LocalEndpoint).Port;
            tl.Stop();

            string sExe = Path.Combine(sKoren, "bin", "Vies.exe");
            // Under Mono the executable is launched through the mono host, with its quoted path as
            // the first argument.
            bool bMono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo psi = new ProcessStartInfo(bMono ? "mono" : sExe,
                (bMono ? "\"" + sExe + "\" " : "") + "--port " + iPort + " --data \"" + p_Data + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            _proc = Process.Start(psi);
            // Standard output is redirected and drained asynchronously by an empty handler, so the
            // child cannot block on a full pipe.
            _proc.OutputDataReceived += delegate { };
            _proc.BeginOutputReadLine();
            // Polls up to 100 times, 100 ms apart (about 10 s), until a TCP connect succeeds.
            for (int i = 0; i < 100 && !m_Pocuva(iPort); i++) Thread.Sleep(100);
            if (_proc.HasExited) throw new InvalidOperationException("Stand-in VIES sa nespustil na porte " + iPort);
            Environment.SetEnvironmentVariable("CALLAZA_VIES_URL", "http://127.0.0.1:" + iPort + "/taxation_customs/vies/rest-api/ms/{0}/vat/{1}");
        }

        /// <summary>Do registra VIES pribudne platne IC DPH s nazvom a adresou.</summary>
        public void m_Pridaj(string a_sIcDph, string a_sNazov, string a_sAdresa)
        {
            File.AppendAllText(p_Data, a_sIcDph + "\t" + a_sNazov + "\t" + a_sAdresa + "\n", Encoding.UTF8);
        }

        private static bool m_Pocuva(int a_iPort)
        {
            // A successful connect means the port is listening, and the client is disposed at
            // once.
            try { using (new TcpClient("127.0.0.1", a_iPort)) return true; }
            catch (SocketException) { return false; }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("CALLAZA_VIES_URL", null);
            // Kill throws InvalidOperationException if the process has already ended, and that
            // case is ignored.
            try { _proc.Kill(); _proc.WaitForExit(5000); } catch (InvalidOperationException) { }
            try { File.Delete(p_Data); } catch (IOException) { }
        }
    }
}
