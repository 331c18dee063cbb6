/*
 * Writes each log message both to a daily text file and to the Windows event log, under a source
 * name built from the company database and role. m_Nastav sets that name and the log directory;
 * until it runs, the fixed prefix is the source and the directory is empty, so only the event log
 * is tried. Every write goes through m_Zapis, which holds the same lock as m_Nastav so
 * configuration and writes never interleave. Whether the event source exists is checked once after
 * each m_Nastav and cached, and failures in either destination are swallowed so logging never
 * throws to the caller.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace CALLAZA.EFAKTURY.Svc
{
    /// <summary>
    /// Logovanie za behu.
    ///
    /// Zapisuje do dvoch miest naraz - do textoveho suboru v adresari LOG
    /// a do Windows logu udalosti. Bez zaregistrovaneho zdroja sa
    /// do logu udalosti nezapise nic.
    /// </summary>
    internal static class AppLog
    {
        private const string c_sKatalog = "CALLAZA_App";
        /// <summary>
        /// Source name used until m_Nastav replaces it.
        /// </summary>
        private const string c_sPredpona = "dFeFaktura";

        /// <summary>
        /// Guards the source name, directory and cached source check, shared by m_Nastav and every
        /// write.
        /// </summary>
        private static readonly object _zamok = new object();

        private static string _sZdroj = c_sPredpona;
        private static string _sAdresar = "";

        private static bool _bZdrojJe;
        /// <summary>
        /// Tells whether _bZdrojJe already holds a result; m_Nastav clears it so a new source name
        /// is checked again.
        /// </summary>
        private static bool _bZdrojZisteny;

        // WriteTraceDebug sa zapisuje len ked je LogTraceMessage = true
        public static bool LogTraceMessage { get; set; }

        // nazov logoveho zdroja = meno konkretnej sluzby s rolou
        public static string m_MenoZdroja(string a_sCompanyDb, string a_sRola)
        {
            return Nastavenia.m_MenoSluzby(a_sCompanyDb, a_sRola);
        }

        public static string p_Katalog
        {
            get { return c_sKatalog; }
        }

        /// <summary>
        /// Must run before file logging works; a null or blank directory falls back to LOG under
        /// the application base directory.
        /// </summary>
        public static void m_Nastav(string a_sCompanyDb, string a_sRola, string a_sAdresar)
        {
            lock (_zamok)
            {
                _sZdroj = m_MenoZdroja(a_sCompanyDb, a_sRola);
                // Forces the next event-log write to recheck the new source name.
                _bZdrojZisteny = false;
                string sAdr = (a_sAdresar ?? "").Trim();
                if (sAdr.Length == 0)
                {
                    sAdr = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LOG");
                }
                try
                {
                    if (!Directory.Exists(sAdr))
                    {
                        Directory.CreateDirectory(sAdr);
                    }
                    // Assigned only after the directory exists, so m_DoSuboru never writes into a
                    // missing folder it failed to create.
                    _sAdresar = sAdr;
                }
                catch
                {
                    // bez adresara pojde iba do Windows logu
                    _sAdresar = "";
                }
            }
        }

        public static void WriteInfo(string a_sText)
        {
            m_Zapis(a_sText, "INFO", EventLogEntryType.Information);
        }

        public static void WriteTrace(string a_sText)
        {
            // DETAIL lines are written to the event log with the SuccessAudit entry type.
            m_Zapis(a_sText, "DETAIL", EventLogEntryType.SuccessAudit);
        }

        public static void WriteTraceDebug(string a_sText)
        {
            // When tracing is off the message is dropped entirely, from both the file and the
            // event log.
            if (LogTraceMessage)
            {
                WriteTrace(a_sText);
            }
        }

        public static void WriteError(string a_sText)
        {
            m_Zapis(a_sText, "CHYBA", EventLogEntryType.Error);
        }

        public static void WriteError(Exception a_ex)
        {
            if (a_ex != null)
            {
                m_Zapis(FormatException(a_ex), "CHYBA", EventLogEntryType.Error);
            }
        }

        /// <summary>
        /// Text and exception details are joined on separate lines; if both are null or empty
        /// nothing is written at all.
        /// </summary>
        public static void WriteError(string a_sText, Exception a_ex)
        {
            StringBuilder bld = new StringBuilder();
            if (!string.IsNullOrEmpty(a_sText))
            {
                bld.AppendLine(a_sText);
            }
            if (a_ex != null)
            {
                bld.Append(FormatException(a_ex));
            }
            if (bld.Length > 0)
            {
                m_Zapis(bld.ToString(), "CHYBA", EventLogEntryType.Error);
            }
        }

        private static void m_Zapis(string a_sText, string a_sDruh, EventLogEntryType a_typ)
        {
            // Null or empty text is dropped before the lock is taken.
            if (string.IsNullOrEmpty(a_sText))
            {
                return;
            }

            // One lock keeps the file line and event entry of a call together and stops concurrent
            // appends from mixing in the file.
            lock (_zamok)
            {
                m_DoSuboru(a_sText, a_sDruh);
                m_DoUdalosti(a_sText, a_typ);
            }
        }

        private static void m_DoSuboru(string a_sText, string a_sDruh)
        {
            if (_sAdresar.Length == 0)
            {
                return;
            }
            try
            {
                // One file per source and day, named like source_yyyyMMdd.log, so a new file
                // starts at local midnight.
                string sSubor = Path.Combine(
                    _sAdresar, _sZdroj + "_" + DateTime.Now.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + ".log");
                StringBuilder bld = new StringBuilder();
                // Prefix is a 19-character timestamp, two spaces, the kind padded to six, two
                // spaces: 29 characters for INFO, DETAIL and CHYBA alike.
                bld.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)).Append("  ").Append(a_sDruh.PadRight(6)).Append("  ");
                // Each following line of a multi-line message is indented with spaces so it sits
                // under the message text rather than the timestamp.
                bld.Append(a_sText.Replace(Environment.NewLine, Environment.NewLine + "                             "));
                bld.AppendLine();
                File.AppendAllText(sSubor, bld.ToString(), Encoding.UTF8);
            }
            catch
            {
                // log nesmie zhodit sluzbu
            }
        }

        private static void m_DoUdalosti(string a_sText, EventLogEntryType a_typ)
        {
            try
            {
                // The lookup runs once per configured source; if it throws, the source counts as
                // missing and no events are written until m_Nastav runs again.
                if (!_bZdrojZisteny)
                {
                    // zisti len raz, nie pri kazdom zapise
                    _bZdrojZisteny = true;
                    try
                    {
                        _bZdrojJe = EventLog.SourceExists(_sZdroj);
                    }
                    catch
                    {
                        _bZdrojJe = false;
                    }
                }
                if (!_bZdrojJe)
                {
                    return;
                }
                using (EventLog log = new EventLog())
                {
                    log.Source = _sZdroj;
                    // Long texts are cut before writing; the file copy keeps the full text.
                    log.WriteEntry(m_Skrat(a_sText), a_typ);
                }
            }
            catch
            {
                // bez prav na udalosti sa proste nezapise, do suboru to aj tak ide
            }
        }

        private static string m_Skrat(string a_s)
        {
            // Text over 30000 characters keeps its first 30000 plus a note that the whole text is
            // in the file; a 40000-character message loses its last 10000.
            if (a_s.Length > 30000)
            {
                return a_s.Substring(0, 30000) + Environment.NewLine + "... (skrátené, celé je v súbore)";
            }
            return a_s;
        }

        // do logu ide aj stack a INNER exception
        public static string FormatException(Exception a_ex)
        {
            if (a_ex == null)
            {
                return string.Empty;
            }
            try
            {
                StringBuilder bld = new StringBuilder();
                bld.AppendFormat("MachineName: {0}\n", Process.GetCurrentProcess().MachineName);
                bld.Append("====================================================\n");
                bld.AppendFormat("Message: {0}\n", a_ex.Message);
                bld.AppendFormat("Type: {0}\n", a_ex.GetType().ToString());
                if (a_ex.Source != null)
                {
                    bld.AppendFormat("\nSource: {0}\n", a_ex.Source);
                }
                if (a_ex.StackTrace != null)
                {
                    bld.AppendFormat("\nStackTrace: {0}\n", a_ex.StackTrace);
                }
                if (a_ex.InnerException != null)
                {
                    bld.AppendFormat("\nInnerException: {0}\n", a_ex.InnerException);
                }
                if (a_ex.Data != null && a_ex.Data.Count > 0)
                {
                    bld.Append("\nData:\n");
                    foreach (DictionaryEntry kv in a_ex.Data)
                    {
                        bld.AppendFormat("  {0} : {1}\n", kv.Key, kv.Value);
                    }
                }
                return bld.ToString();
            }
            catch
            {
                // pri chybe formatovania aspon Message
            }
            return a_ex.Message;
        }
    }
}
