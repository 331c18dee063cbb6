/*
 * Opens the mapping editor through MapperHost.m_Otvor on a connection the test owns, then waits
 * for the window to appear. It checks that the connection is still open, closes the window and
 * waits for the close callback. The callback is the only place the connection is disposed, so a
 * signalled event shows the host handed the connection back on close.
 */
using System;
using System.Data;
using System.Threading;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Data;
using System.IO;
using CALLAZA.EFAKTURY.Mapper;
using Xunit;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>The editor hosted by the add-on (menu CALLAZA_EF_Mapper): it opens on the host's own
    /// connection on a thread of its own, and hands the connection back when the window closes.</summary>
    public class MapperHostTests
    {
        [Fact]
        public void m_Otvor_NaSpojeniHostitela_OknoAPoZavretiSpatnaAkcia()
        {
            string sKoren = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(sKoren, "CALLAZAEFAKTURY.slnx"))) sKoren = Path.GetDirectoryName(sKoren.TrimEnd('/', '\\'));
            DbTovaren.m_NastavCestuProvidera(Path.Combine(sKoren, "bin", "Sap.Data.Hana.v4.5.dll"));
            IDbConnection con = DbTovaren.m_Spojenie(DbPlatform.Hana, DbTovaren.m_RetazecHana("127.0.0.1", "SBODEMO_SK", "callaza", "callaza"));
            con.Open();
            using (ManualResetEvent zavrete = new ManualResetEvent(false))
            {
                // The host gets the open connection, the platform, and the company and common
                // database names; the last argument runs once the window has closed.
                MapperHost.m_Otvor(con, DbPlatform.Hana, "SBODEMO_SK", "DF_Common", null, () => { con.Dispose(); zavrete.Set(); });

                Form okno = null;
                // The editor starts on its own thread and appears asynchronously, so
                // Application.OpenForms is polled every 100 ms, at most 200 times (about 20
                // seconds), for a form whose type name is MainForm.
                for (int i = 0; i < 200 && okno == null; i++)
                {
                    Thread.Sleep(100);
                    foreach (Form f in Application.OpenForms) if (f.GetType().Name == "MainForm") okno = f;
                }
                Assert.NotNull(okno);
                // Opening the editor must neither close nor replace the host's connection.
                Assert.Equal(ConnectionState.Open, con.State);
                // The window belongs to the editor's thread, so Close is marshalled there with
                // Invoke.
                okno.Invoke((MethodInvoker)delegate { okno.Close(); });
                // Waits up to 20 seconds for the callback; a timeout means the connection was
                // never handed back.
                Assert.True(zavrete.WaitOne(20000));
            }
        }
    }
}
