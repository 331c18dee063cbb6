/*
 * Asks the user for a database login that has enough rights to write the structure into a given
 * database or schema, and keeps asking until the rights suffice or the user cancels. m_Ziadaj
 * makes sure the dialog runs on an STA thread, either the calling thread or a new background
 * thread that it joins, and returns the open connection or null. m_Slucka shows the form, opens a
 * connection through m_Otvor and checks the rights through InstalaciaCommon.m_Prava. When the
 * rights fall short, it shows the form again with the reason and the last server entered. The
 * constructor adapts the form to the platform: HANA offers only name and password login, while MS
 * SQL preselects Windows login.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Drawing;

namespace CALLAZA.EFAKTURY.Ui
{
    // Formula na prihlasenie, kedy login pouzivatela nepostacuje, a pouzije sa login SYSTEM (databazovy)
    public class FormPrihlasenie : Form
    {
        /// <summary>
        /// These controls are read through the p_ properties after the dialog closes. _lblPreco
        /// shows why the previous attempt failed.
        /// </summary>
        private TextBox _txtServer;
        private RadioButton _rbWin;
        private RadioButton _rbSql;
        private TextBox _txtMeno;
        private TextBox _txtHeslo;
        private Label _lblPreco; 

        /// <summary>
        /// Returns an open connection that the caller then owns, or null on cancel. If an exception
        /// escapes the loop, it is shown in a message box rather than thrown, and null is returned.
        /// </summary>
        public static System.Data.IDbConnection m_Ziadaj(string a_sServer, string a_sDb, string a_sPreco, Lib.Data.DbPlatform a_platforma, string a_sTypSap)
        {
            System.Data.IDbConnection l_con = null;

            // The delegate captures l_con, so a value assigned on the worker thread is visible
            // here after Join.
            ThreadStart l_tpHlavnaSlucka = delegate()
            {
                try
                {
                    l_con = m_Slucka(a_sServer, a_sDb, a_sPreco, a_platforma, a_sTypSap);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.ToString(), "eFAKTURA - prihlásenie",
                        MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            };

            // Ak sme v STA (pri formularoch je co sa tyka z hlavoneho vlakna, co je STA), vypytame pripojenie priamo tu
            if (Thread.CurrentThread.GetApartmentState() == ApartmentState.STA)
            {
                // Already on an STA thread, which Windows Forms dialogs require, so the loop runs
                // synchronously here.
                l_tpHlavnaSlucka();
                return l_con;
            }

            // Ak nie, pouzijeme STA vlakno
            Thread l_thread = new Thread(l_tpHlavnaSlucka);
            // The apartment state must be set before Start. IsBackground keeps this thread from
            // holding the process open, and Join blocks the caller until the loop ends.
            l_thread.SetApartmentState(ApartmentState.STA);
            l_thread.IsBackground = true;
            l_thread.Name = "jalmeDex prihlásenie";
            l_thread.Start();
            l_thread.Join();

            return l_con;
        }

        // Stale opakuje formular, kym sa neprihlasi s dostacujucim pravom, alebo kym to pouzivatel neukonci (vola sa na STA vlakne)
        private static System.Data.IDbConnection m_Slucka(string a_sServer, string a_sDb, string a_sPreco, Lib.Data.DbPlatform a_platforma, string a_sTypSap)
        {
            // Both values carry over between passes: the server keeps what the user last typed,
            // and the reason holds the text of the last failure.
            string l_sServer = a_sServer ?? "";
            string l_sPreco = a_sPreco ?? "";

            while (true)
            {
                // Reset on each pass, so the cleanup after the using block disposes only a
                // connection opened in this pass.
                System.Data.IDbConnection l_con = null;

                using (FormPrihlasenie l_frm = new FormPrihlasenie(l_sServer, a_sDb, l_sPreco, a_platforma, a_sTypSap))
                {
                    if (OknoVlastnik.m_Ukaz(l_frm) != DialogResult.OK)
                        return null;

                    // The server is stored before the attempt, so a failed attempt shows the form
                    // again with the same server.
                    l_sServer = l_frm.p_Server;

                    try
                    {
                        // The connection is opened before the rights check. When the rights
                        // suffice, it is returned still open, and the return skips the disposal
                        // below.
                        l_con = FormPrihlasenie.m_Otvor(a_platforma, l_frm.p_Server, l_frm.p_Windows, l_frm.p_Meno, l_frm.p_Heslo);

                        Lib.Install.InstalaciaPrava l_prava = new Lib.Install.InstalaciaCommon(l_con).m_Prava(a_sDb);

                        // Ak ma dostatocne prava, vraciame pripojenie. Ak nie, ukazeme preco (formular sa opakuje s popisom)

                        if (l_prava.p_Staci)
                            return l_con;

                        // When the rights are not enough, this reason becomes the red text on the
                        // next form, and the connection falls through to disposal.
                        l_sPreco = l_prava.m_Preco();
                    }
                    catch (Exception ex)
                    {
                        // If m_Otvor threw, l_con is still null. If the rights check threw, l_con
                        // is open and is disposed below.
                        l_sPreco = "Prihlásiť sa nepodarilo: " + ex.Message;
                    }
                }

                // Errors from Dispose are ignored, so the loop can always show the form again.
                if (l_con != null)
                    try
                    {
                        l_con.Dispose();
                    }
                    catch
                    {
                    }
            }       //while (true) slucky
        }

        // Otvori pripojenie za danych okolnosti -- samotne, alebo pomocou login databazy
        internal static System.Data.IDbConnection m_Otvor(Lib.Data.DbPlatform a_platforma, string a_sServer,
             bool a_bWindows, string a_sMeno, string a_sHeslo)
        {
            // HANA:     schema prihlasenie, pripojovaci retazec z helpera. Server: host:port (tenant@host:port sa rozlozi SAM).
            // MS SQL:   ako doteraz
            bool l_bHana = a_platforma == Lib.Data.DbPlatform.HANA;
            // Windows login applies only to MS SQL, so a_bWindows is ignored for HANA. With
            // Windows login, the name is replaced by an empty string, and the password is still
            // passed through.
            bool l_bWinAuth = a_bWindows && !l_bHana;

            // MS SQL: najskor server/master, potom server/''
            // HANA: iba server/'' (= default schema pre dane userName)

            string[] l_baDb = l_bHana ? new string[] { "" } : new string[] { "master", "" };
        
            // Candidates are tried in order: "master" and then an empty name for MS SQL, and only
            // the empty name for HANA. Only the first exception is kept, so when both MS SQL
            // attempts fail, the error thrown is the one from "master".
            Exception l_exEx = null;

            foreach (string l_sDb in l_baDb)
            {
                string l_sCon = l_bHana
                    ? Lib.Data.DbTovaren.m_RetazecHana(a_sServer, l_sDb, a_sMeno, a_sHeslo)
                    : Lib.Data.DbTovaren.m_RetazecMsSql(a_sServer, l_sDb, l_bWinAuth ? "" : a_sMeno, a_sHeslo);

                // The platform factory creates the connection. If Open fails, the connection is
                // disposed before the next candidate is tried.
                System.Data.IDbConnection l_con = Lib.Data.DbTovaren.m_Spojenie(a_platforma, l_sCon);

                try
                {
                    l_con.Open();
                    return l_con;
                }
                catch (Exception ex)
                {
                    try { l_con.Dispose(); } catch { }
                    if (l_exEx == null)
                        l_exEx = ex;
                }
            }
            // Reached only when every candidate failed. The array is never empty, so l_exEx is
            // always set at this point.
            throw l_exEx;

        }   //m_Otvor

        /// <summary>
        /// Read by m_Slucka after OK. The server and name are trimmed, and the password is passed
        /// exactly as typed.
        /// </summary>
        public string p_Server { get { return _txtServer.Text.Trim(); } }

        public bool p_Windows { get { return _rbWin.Checked; } }
        public string p_Meno { get { return _txtMeno.Text.Trim(); } }
        public string p_Heslo { get { return _txtHeslo.Text; } }

        private FormPrihlasenie(string a_sServer, string a_sDb, string a_sPreco, Lib.Data.DbPlatform a_platforma, string a_sTypSap)
        {
            bool l_bHana = a_platforma == Lib.Data.DbPlatform.HANA;

            Text = "eFAKTURA - prihlásenie na inštaláciu" + (l_bHana ? " (HANA)" : "");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = false;
            MinimizeBox = false;
            TopMost = true;      // nad menu SAP
            ShowInTaskbar = true;
            // Brings the window forward once it appears. Errors here are ignored because they
            // affect only focus.
            Shown += delegate(object a, EventArgs e)
            {
                try
                {
                    Activate();
                    BringToFront();
                }
                catch
                {
                }
            };
            ClientSize = new Size(470, 299);
            Font = new Font("Segoe UI", 9f);

            // iY is the running vertical position, and each block adds its height plus spacing.
            // For example, it starts at 12, the description adds 38 (to 50), and the reason label
            // adds 42 (to 92).
            int iY = 12;

            m_Popis(ref iY, "Do " + (l_bHana ? "schémy " : "databázy ") + a_sDb +
                " treba zapísať štruktúru a na to toto prihlásenie nestačí." +
                (l_bHana ? "  Server: host:port (tenant@host:port sa rozloží sám)." : ""));

            _lblPreco = new Label();
            _lblPreco.Left = 12;
            _lblPreco.Top = iY;
            _lblPreco.Width = ClientSize.Width - 24;
            _lblPreco.Height = 34;
            _lblPreco.ForeColor = Color.FromArgb(160, 0, 0);
            _lblPreco.Text = a_sPreco ?? "";
            Controls.Add(_lblPreco);
            iY = iY + 42;

            // Ukaze sa typ SQL a DbServerType zo SAP; ak si neodpovedaju, zvyrazni sa nesulad.

            string l_sZSAP = (a_sTypSap ?? "").Trim();
            // A mismatch means a non-empty type string that contains "HANA" while the platform is
            // not HANA, or the reverse. For example, "HANADB" with MS SQL is flagged, and an empty
            // type string is never flagged.
            bool l_bNesulad = l_sZSAP.Length > 0 &&
                (l_sZSAP.IndexOf("HANA", StringComparison.OrdinalIgnoreCase) >= 0) != l_bHana;

            Label l_lblTyp = new Label();
            l_lblTyp.Left = 12;
            l_lblTyp.Top = iY;
            l_lblTyp.Width = ClientSize.Width - 24;
            l_lblTyp.Height = 18;
            l_lblTyp.Text = "SQL typ:  " + (l_bHana ? "HANA" : "MS SQL") +
                "        DbServerType zo SAP:  " + (l_sZSAP.Length == 0 ? "(nedá sa zistiť)" : l_sZSAP) +
                (l_bNesulad ? "     !!! NESÚLAD" : "");
            if (l_bNesulad)
                l_lblTyp.ForeColor = Color.FromArgb(160, 0, 0);
            Controls.Add(l_lblTyp);
            iY = iY + 24;

            m_Nadpis(iY + 3, "Server");
            _txtServer = new TextBox();
            _txtServer.Left = 110;
            _txtServer.Top = iY;
            _txtServer.Width = 340;
            _txtServer.Text = a_sServer ?? "";
            Controls.Add(_txtServer);
            iY = iY + 32;

           _rbWin = new RadioButton();
           _rbWin.Left = 110;
           _rbWin.Top = iY;
           _rbWin.Width = 340;
           _rbWin.Text = "Windows (prihlásený používateľ)";
           // For HANA, Windows login is unchecked and disabled, so only database login remains.
           // For MS SQL, Windows login is preselected and the name and password boxes start
           // disabled.
           _rbWin.Checked = !l_bHana;
           // Only _rbWin has a handler. The two radio buttons share one container, so checking
           // either of them changes _rbWin.Checked and fires m_Prepni.
           _rbWin.CheckedChanged += m_Prepni;
           _rbWin.Enabled = !l_bHana;
           Controls.Add(_rbWin);
           iY = iY + 24;

            _rbSql = new RadioButton();
            _rbSql.Left = 110;
            _rbSql.Top = iY;
            _rbSql.Width = 340;
            _rbSql.Text = l_bHana ? "HANA prihlásenie" : "SQL prihlásenie";
            _rbSql.Checked = l_bHana;
            Controls.Add(_rbSql);
            iY += 28;

            m_Nadpis(iY + 3, "Meno");
            _txtMeno = new TextBox();
            _txtMeno.Left = 110;
            _txtMeno.Top = iY;
            _txtMeno.Width = 200;
            _txtMeno.Enabled = l_bHana;
            Controls.Add(_txtMeno);
            iY = iY + 28;

            m_Nadpis(iY + 3, "Heslo");
            _txtHeslo = new TextBox();
            _txtHeslo.Left = 110;
            _txtHeslo.Top = iY;
            _txtHeslo.Width = 200;
            _txtHeslo.UseSystemPasswordChar = true;
            _txtHeslo.Enabled = l_bHana;
            Controls.Add(_txtHeslo);
            iY = iY + 36;

            Button l_btnOk = new Button();
            l_btnOk.Left = 274;
            l_btnOk.Top = iY;
            l_btnOk.Width = 86;
            l_btnOk.Text = "Prihlás";
            l_btnOk.DialogResult = DialogResult.OK;
            Controls.Add(l_btnOk);

            Button l_btnZrus = new Button();
            l_btnZrus.Left = 366;
            l_btnZrus.Top = iY;
            l_btnZrus.Width = 86;
            l_btnZrus.Text = "Zruš";
            l_btnZrus.DialogResult = DialogResult.Cancel;
            Controls.Add(l_btnZrus);

            AcceptButton = l_btnOk;
            CancelButton = l_btnZrus;
        }

        private void m_Prepni(object a_sender, EventArgs a_e)
        {
            // Enables name and password only for database login, and moves focus to the name box.
            bool l_bSql = !_rbWin.Checked;

            _txtMeno.Enabled = l_bSql;
            _txtHeslo.Enabled = l_bSql;

            if (l_bSql)
                _txtMeno.Focus();
        }

        /// <summary>
        /// Adds a two-line description label at a_iY and advances a_iY by 38 for the next control.
        /// </summary>
        private void m_Popis(ref int a_iY, string a_sText)
        {
            Label l = new Label();
            l.Left = 12;
            l.Top = a_iY;
            l.Width = ClientSize.Width - 24;
            l.Height = 34;
            l.Text = a_sText;
            Controls.Add(l);
            a_iY += 38;
        }

        /// <summary>
        /// Adds a caption to the left of an input. The caller passes iY+3 so the text lines up with
        /// the box, and the layout position does not move.
        /// </summary>
        private void m_Nadpis(int a_iY, string a_sText)
        {
            Label l = new Label();
            l.Left = 12;
            l.Top = a_iY;
            l.Width = 92;
            l.Height = 16;
            l.Text = a_sText;
            Controls.Add(l);
        }
    }   //FormPrihlasenie
}       //namespace CALLAZA.EFAKTURY.Ui
