/*
 * Starts the service executable in console mode under mono, in a fresh temporary directory with
 * its own config, and gives tests a handle to the running process. The constructor copies the
 * binaries, picks a free loopback port, rewrites appSettings from the bin config plus caller
 * pairs, and launches the process with redirected input and output. Tests then poll with m_Cakaj,
 * call the REST endpoint with m_Rest and read m_Log. m_Zastav and Dispose send a newline to stop
 * the process, wait for it, and then remove the directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;

namespace CALLAZA.EFAKTURY.Tests.Svc
{
    /// <summary>
    /// Sluzba dFeFakturaSvc.exe spustena tak, ako ju spusta README: "mono dFeFakturaSvc.exe /konzola"
    /// v adresari s programom a jeho .config (vzor z bin s nastaveniami testu), kniznice a stand-iny
    /// z bin cez MONO_PATH. Enter na vstupe ju zastavi.
    /// </summary>
    public sealed class SvcProces : IDisposable
    {
        public readonly string p_Adresar;
        public readonly int p_Port;
        private readonly Process _proc;

        /// <param name="a_asNastavenia">dvojice kluc, hodnota do appSettings</param>
        public SvcProces(string a_sRola, params string[] a_asNastavenia)
        {
            string sBin = Path.Combine(m_Koren(), "bin");
            // A GUID in the directory name keeps separate instances from sharing config files or
            // logs.
            p_Adresar = Path.Combine(Path.GetTempPath(), "svc_test_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(p_Adresar);
            // Only these two files are copied next to the config; every other assembly is loaded
            // from bin through MONO_PATH.
            foreach (string s in new[] { "dFeFakturaSvc.exe", "KurierApiDllvDotNet4H.dll" })
                File.Copy(Path.Combine(sBin, s), Path.Combine(p_Adresar, s));
            // The OS assigns this loopback port, and it is then written into the RestPort setting.
            p_Port = m_VolnyPort();

            XmlDocument cfg = new XmlDocument();
            cfg.Load(Path.Combine(sBin, "dFeFakturaSvc.exe.config"));
            // The company database comes from CALLAZA_FIRMA_DB, with a fixed default name used
            // when the variable is unset.
            m_Nastav(cfg, "CompanyDb", Environment.GetEnvironmentVariable("CALLAZA_FIRMA_DB") ?? "SBODEMO_SK");
            m_Nastav(cfg, "Rola", a_sRola);
            m_Nastav(cfg, "RestPort", p_Port.ToString());
            // Logs go under the temporary directory, which is where m_Log reads them and Dispose
            // deletes them.
            m_Nastav(cfg, "LogDirectory", Path.Combine(p_Adresar, "LOG"));
            m_Nastav(cfg, "BeforeStartServiceDelayInSec", "0");
            // Extra settings are read as key, value pairs; a trailing odd key is skipped because
            // the loop needs i + 1 in range. Example: four arguments give the pairs (0,1) and
            // (2,3), while five give the same two pairs.
            for (int i = 0; i + 1 < a_asNastavenia.Length; i += 2) m_Nastav(cfg, a_asNastavenia[i], a_asNastavenia[i + 1]);
            cfg.Save(Path.Combine(p_Adresar, "dFeFakturaSvc.exe.config"));

            ProcessStartInfo psi = new ProcessStartInfo("mono", "dFeFakturaSvc.exe /konzola");
            psi.WorkingDirectory = p_Adresar;
            psi.UseShellExecute = false;
            psi.RedirectStandardInput = true;
            psi.RedirectStandardOutput = true;
            // MONO_PATH lets the copied executable resolve its remaining assemblies from bin, and
            // MONO_IOMAP=all makes Mono tolerate differences in path case and separators.
            psi.EnvironmentVariables["MONO_PATH"] = sBin;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            _proc = Process.Start(psi);
            // Output is redirected and read asynchronously into an empty handler, so the pipe is
            // drained and a full buffer cannot block the process.
            _proc.OutputDataReceived += delegate { };
            _proc.BeginOutputReadLine();
        }

        public int p_Pid { get { return _proc.Id; } }

        public static string m_Koren()
        {
            string s = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(s, "CALLAZAEFAKTURY.slnx"))) s = Path.GetDirectoryName(s.TrimEnd('/', '\\'));
            return s;
        }

        private static int m_VolnyPort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int i = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return i;
        }

        private static void m_Nastav(XmlDocument a_cfg, string a_sKluc, string a_sHodnota)
        {
            // Updates the matching add element, or appends a new one under appSettings, so keys
            // missing from the template are added rather than ignored.
            XmlElement e = (XmlElement)a_cfg.SelectSingleNode("/configuration/appSettings/add[@key='" + a_sKluc + "']");
            if (e == null)
            {
                e = a_cfg.CreateElement("add");
                e.SetAttribute("key", a_sKluc);
                a_cfg.SelectSingleNode("/configuration/appSettings").AppendChild(e);
            }
            e.SetAttribute("value", a_sHodnota);
        }

        /// <summary>Cely log sluzby (vsetky subory v LOG).</summary>
        public string m_Log()
        {
            StringBuilder sb = new StringBuilder();
            string sLog = Path.Combine(p_Adresar, "LOG");
            if (Directory.Exists(sLog))
                foreach (string s in Directory.GetFiles(sLog))
                    using (StreamReader r = new StreamReader(new FileStream(s, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                        sb.Append(r.ReadToEnd());
            return sb.ToString();
        }

        /// <summary>Caka, kym plati a_fn (najviac a_iSekund); vrati, ci nakoniec plati.</summary>
        public bool m_Cakaj(Func<bool> a_fn, int a_iSekund)
        {
            DateTime dtDo = DateTime.Now.AddSeconds(a_iSekund);
            while (!a_fn())
            {
                // Stops early when time runs out or the process has exited, but evaluates the
                // condition once more so that success at the last moment still counts.
                if (DateTime.Now > dtDo || _proc.HasExited) return a_fn();
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Poziadavka na REST sluzby; vrati HTTP kod a telo JSON.</summary>
        public int m_Rest(string a_sMetoda, string a_sCesta, string a_sToken, out JObject a_telo)
        {
            HttpWebRequest req = (HttpWebRequest)WebRequest.Create("http://localhost:" + p_Port + "/dfe/" + a_sCesta);
            req.Method = a_sMetoda;
            // With no proxy, localhost calls go straight to the service.
            req.Proxy = null;
            req.Timeout = 120000;
            if (a_sToken != null) req.Headers["X-DFE-Token"] = a_sToken;
            // POST requests here carry no body, so the length is set to zero explicitly.
            if (a_sMetoda == "POST") req.ContentLength = 0;
            HttpWebResponse res;
            try { res = (HttpWebResponse)req.GetResponse(); }
            catch (WebException e)
            {
                // Error statuses raise WebException; its response is used so that 4xx and 5xx
                // bodies are still parsed, and only failures with no response at all are rethrown.
                res = e.Response as HttpWebResponse;
                if (res == null) throw;
            }
            using (res)
            using (StreamReader r = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
            {
                // Every reply, errors included, must be a JSON object, because JObject.Parse
                // throws on anything else.
                a_telo = JObject.Parse(r.ReadToEnd());
                return (int)res.StatusCode;
            }
        }

        /// <summary>Zastavi sluzbu Enterom (m_DebugStop) a vrati kod konca procesu.</summary>
        public int m_Zastav()
        {
            if (!_proc.HasExited)
            {
                // A newline on standard input asks the service to stop, and a write to a pipe that
                // is already closed is ignored; after 60 seconds without exiting, the process is
                // killed.
                try { _proc.StandardInput.WriteLine(); } catch (IOException) { }
                if (!_proc.WaitForExit(60000)) _proc.Kill();
            }
            // The unbounded wait ensures the exit has completed, after Kill as well, before
            // ExitCode is read.
            _proc.WaitForExit();
            return _proc.ExitCode;
        }

        public void Dispose()
        {
            m_Zastav();
            _proc.Dispose();
            // Errors from files that are still in use are ignored, so cleanup never fails the
            // test.
            try { Directory.Delete(p_Adresar, true); } catch (IOException) { }
        }
    }
}
