/*
 * Opens the mapping editor window either as a standalone application or for a host that already
 * holds an open database connection. The hosted entry points first build a Data object over that
 * connection and run the license check on the calling thread. A closed connection or a failing
 * check therefore throws straight to the caller before any window exists. The window then runs
 * either modally on the caller's thread or on its own STA thread, with an optional callback once
 * it closes.
 */
using System;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Data;
using Config = CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Vstupny bod editora mapovania - samostatne okno alebo okno otvorene hostom nad jeho spojenim.
    /// </summary>
    public static class MapperHost
    {
        /// <summary>Samostatne okno.</summary>
        public static void m_SpustiSamostatne()
        {
            // The UI language follows the name of the current UI culture; any failure is ignored,
            // and the text setting keeps whatever value it already had.
            try { Config.Texty.p_Jazyk = System.Globalization.CultureInfo.CurrentUICulture.Name; }
            catch { }

            // Both calls must come before the first window is created, which is why they run ahead
            // of Application.Run.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Unhandled exceptions on the UI thread are shown in a message box instead of ending
            // the process.
            Application.ThreadException += (s, e) =>
                MessageBox.Show(e.Exception.ToString(), "dFeMapper - neocakavana chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            Application.Run(new MainForm());
        }

        /// <summary>
        /// Otvori editor nad otvorenym spojenim hostujucej aplikacie.
        /// </summary>
        public static void m_Otvor(System.Data.IDbConnection a_con, DbPlatform a_platform
            , string a_sFiremnaDb, string a_sCommonDb)
        {
            // A null license is passed on unchanged, and the next overload adds a null close
            // callback in the same way.
            m_Otvor(a_con, a_platform, a_sFiremnaDb, a_sCommonDb, null);
        }
        /// <summary>To iste, s licenciou predanou hostom.</summary>
        public static void m_Otvor(System.Data.IDbConnection a_con, DbPlatform a_platform
            , string a_sFiremnaDb, string a_sCommonDb, string a_sLicencia)
        {
            m_Otvor(a_con, a_platform, a_sFiremnaDb, a_sCommonDb, a_sLicencia, null);
        }

        /// <summary>
        /// To isté, okno sa otvorí na vlastnom vlákne a po zatvorení zavolá zadanú akciu.
        /// </summary>
        public static void m_Otvor(System.Data.IDbConnection a_con, DbPlatform a_platform
            , string a_sFiremnaDb, string a_sCommonDb, string a_sLicencia, Action a_poZavreti)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }

            // Priprava prebehne na volajúcom vlákne.
            Data data = m_Priprav(a_con, a_platform, a_sFiremnaDb, a_sCommonDb);
            Licencia.m_Zisti(data, a_sLicencia, true);

            // The window gets its own message loop on a new thread, so this method returns as soon
            // as the thread starts and does not wait for the window to close.
            System.Threading.Thread th = new System.Threading.Thread(new System.Threading.ThreadStart(delegate()
            {
                try
                {
                    Application.EnableVisualStyles();
                    Application.Run(new MainForm(data));
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.ToString(), "dFeMapper - neocakavana chyba", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
                finally
                {
                    // The callback runs on the window thread after the message loop ends, whether
                    // the window closed normally or with an exception; any exception the callback
                    // throws is swallowed.
                    if (a_poZavreti != null)
                    {
                        try { a_poZavreti(); }
                        catch { }
                    }
                }
            }));
            // Windows Forms needs a single-threaded apartment for the thread that runs the window.
            th.SetApartmentState(System.Threading.ApartmentState.STA);
            // As a background thread it does not keep the host process alive; when the host exits,
            // the window ends with it.
            th.IsBackground = true;
            th.Name = "dFeMapper";
            th.Start();
        }

        /// <summary>
        /// Otvori editor modalne nad oknom vlastnika.
        /// </summary>
        public static void m_OtvorModalne(System.Windows.Forms.IWin32Window a_vlastnik
            , System.Data.IDbConnection a_con, DbPlatform a_platform, string a_sFiremnaDb, string a_sCommonDb)
        {
            m_OtvorModalne(a_vlastnik, a_con, a_platform, a_sFiremnaDb, a_sCommonDb, null);
        }

        public static void m_OtvorModalne(System.Windows.Forms.IWin32Window a_vlastnik
            , System.Data.IDbConnection a_con, DbPlatform a_platform, string a_sFiremnaDb, string a_sCommonDb
            , string a_sLicencia)
        {
            if (a_con == null) { throw new ArgumentNullException("a_con"); }

            Data data = m_Priprav(a_con, a_platform, a_sFiremnaDb, a_sCommonDb);
            Licencia.m_Zisti(data, a_sLicencia, true);
            // ShowDialog blocks the caller until the window closes, and closing a modally shown
            // form does not dispose it, so the using block disposes it here.
            using (MainForm okno = new MainForm(data))
            {
                // Without an owner the dialog is shown with no parent window.
                if (a_vlastnik == null) { okno.ShowDialog(); }
                else { okno.ShowDialog(a_vlastnik); }
            }
        }

        private static Data m_Priprav(System.Data.IDbConnection a_con, DbPlatform a_platform
            , string a_sFiremnaDb, string a_sCommonDb)
        {
            // The connection must already be open; this code never opens or closes it.
            if (a_con.State != System.Data.ConnectionState.Open)
            {
                throw new System.InvalidOperationException(
                    "Spojenie pre editor nie je otvorene. Editor ho sam neotvara.");
            }

            Data data = new Data();
            data.m_Pouzi(a_con, a_platform, a_sFiremnaDb, a_sCommonDb);
            return data;
        }
    }
}
