/*
 * Shows a modal dialog where the user picks or types the account a service will run under, and
 * returns the trimmed text, or null on cancel. The constructor builds the controls and fills the
 * list through m_Naplnit. The "Tu" button refills the list with the built-in and local machine
 * accounts, while "Hľadaj" replaces it with domain accounts whose name starts with the typed
 * prefix, through m_HladajVDomene. Selecting a list item copies it into the account box, except
 * the LocalSystem entry, which clears the box, so empty text stands for LocalSystem. "Overiť"
 * checks the typed name by an SID lookup, and every action reports its result in the one shared
 * status label.
 */
using System;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
    // Okno na vyber konta, pod ktorym ma sluzba bezat.
    // Z lokalnych uctov (System.DirectoryServices), zo zadanej domeny sa hlada podla zaciatku mena (System.DirectoryServices.AccountManagement),
    // prazdne pole = LocalSystem.


    internal class FormKontoSluzby : Form
    {
        // Kolko najviac uctov z domeny vypiseme. Ak ich je viac, treba hladat presnejsie.

        const int c_iMaxNajdenych = 200;

        /// <summary>
        /// This is the list entry for LocalSystem. The selection handler recognises it only by its
        /// "(prázdne)" prefix, so that prefix and the StartsWith check must stay in step.
        /// </summary>
        private const string c_sLocalSystem = "(prázdne)  =  LocalSystem  - bez hesla, na sieťové cesty nedovidí";
  
        /// <summary>
        /// On OK only, the account box is read inside the using block, before the form and its
        /// controls are disposed. Cancel or closing the window gives null, while OK with an empty
        /// box gives an empty string, which means LocalSystem. a_sTeraz only pre-fills the box.
        /// </summary>
        public static string m_Vyber(string a_sTeraz)
        {
            string l_sVrat = null;

            using (FormKontoSluzby l_frm = new FormKontoSluzby(a_sTeraz))
            {
                if (OknoVlastnik.m_Ukaz(l_frm) == DialogResult.OK)
                    l_sVrat = l_frm._txt.Text.Trim();
            }
            return l_sVrat;
        }


        /// <summary>
        /// _txt holds the value that is actually returned, whether it was typed freely or copied
        /// from a selection in _lst.
        /// </summary>
        private readonly ListBox _lst = new ListBox();
        private readonly TextBox _txt = new TextBox();

        /// <summary>
        /// These are the domain and name-prefix inputs for m_HladajVDomene, plus the status label
        /// that every action writes to, red for errors and green otherwise.
        /// </summary>
        private readonly TextBox _txtDomena = new TextBox();
        private readonly TextBox _txtHladat = new TextBox();
        private readonly Label _lblStav = new Label();

        /// <summary>
        /// Controls are placed at fixed coordinates on a 560x470 client area. The top row is
        /// anchored to the top, and the account box, status label and buttons are anchored to the
        /// bottom, so resizing stretches only the list between them.
        /// </summary>
        private FormKontoSluzby(string a_sTeraz)
        {    
            Text = "eFAKTURA - konto, pod ktorým služba pobeží";
            FormBorderStyle = FormBorderStyle.Sizable;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            ShowInTaskbar = true;
            ClientSize = new System.Drawing.Size(560, 470);
            MinimumSize = new System.Drawing.Size(460, 390);
            Font = new System.Drawing.Font("Segoe UI", 9f);

            Label l_lblPopis = new Label();
            l_lblPopis.SetBounds(12, 10, ClientSize.Width - 24, 18);
            l_lblPopis.Text = "Účty tohto stroja. V doméne sa hľadá podľa začiatku mena.";
            Controls.Add(l_lblPopis);

            Label l_lblDom = new Label();
            l_lblDom.SetBounds(12, 36, 56, 20);
            l_lblDom.Text = "Doména";
            Controls.Add(l_lblDom);

            _txtDomena.SetBounds(70, 33, 130, 22);
            // The current domain is only a default. If reading it throws, the box stays empty and
            // the search asks for a domain.
            try { _txtDomena.Text = Environment.UserDomainName; } catch { }
            Controls.Add(_txtDomena);

            Label l_lblNa = new Label();
            l_lblNa.SetBounds(210, 36, 46, 20);
            l_lblNa.Text = "meno";
            Controls.Add(l_lblNa);

            _txtHladat.SetBounds(258, 33, 180, 22);
            _txtHladat.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_txtHladat);

            Button l_btnHladat = new Button();
            l_btnHladat.SetBounds(446, 32, 50, 24);
            l_btnHladat.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            l_btnHladat.Text = "Hľadaj";
            l_btnHladat.Click += delegate(object a, EventArgs e) { m_HladajVDomene(); };
            Controls.Add(l_btnHladat);

            Button l_btnTu = new Button();
            l_btnTu.SetBounds(500, 32, 48, 24);
            l_btnTu.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            l_btnTu.Text = "Tu";
            l_btnHladat.TabIndex = 10;
            // Reloads the local accounts, which discards any domain results that are in the list.
            l_btnTu.Click += delegate(object a, EventArgs e) { m_Naplnit(); };
            Controls.Add(l_btnTu);

            _lst.SetBounds(12, 66, 536, 232);
            _lst.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _lst.SelectedIndexChanged += delegate(object a, EventArgs e)
            {
                // When nothing is selected, SelectedItem is null, the ?? gives "", and the account
                // box is cleared.
                string l_sVyber = (_lst.SelectedItem ?? "").ToString();
                // For example, choosing "NT AUTHORITY\NetworkService" copies that text as it is,
                // while choosing the LocalSystem line puts "" into the box.
                _txt.Text = l_sVyber.StartsWith("(prázdne)", StringComparison.Ordinal) ? "" : l_sVyber;
            };
            Controls.Add(_lst);

            Label l_lblKonto = new Label();
            l_lblKonto.SetBounds(12, 358, 60, 20);
            l_lblKonto.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            l_lblKonto.Text = "Konto";
            Controls.Add(l_lblKonto);

            _txt.SetBounds(74, 355, 370, 22);
            _txt.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // A null current account is shown as an empty box, that is, LocalSystem.
            _txt.Text = a_sTeraz ?? "";
            Controls.Add(_txt);

            Button l_btnOver = new Button();
            // These positions are computed from the ClientSize assigned above, so that assignment
            // must come first.
            l_btnOver.SetBounds(ClientSize.Width - 108, 354, 96, 24);
            l_btnOver.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            l_btnOver.Text = "Overiť";
            l_btnOver.Click += delegate(object a, EventArgs e) { m_Over(); };
            Controls.Add(l_btnOver);

            _lblStav.SetBounds(12, 384, ClientSize.Width - 24, 38);
            _lblStav.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_lblStav);

            Button l_btnOk = new Button();
            l_btnOk.SetBounds(12, ClientSize.Height - 34, 90, 24);
            l_btnOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            l_btnOk.Text = "Vybrať";
            // Both buttons close the dialog through DialogResult alone, and no check runs on OK,
            // so an account that was never verified can be returned.
            l_btnOk.DialogResult = DialogResult.OK;
            Controls.Add(l_btnOk);

            Button l_btnZrus = new Button();
            l_btnZrus.SetBounds(110, ClientSize.Height - 34, 90, 24);
            l_btnZrus.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            l_btnZrus.Text = "Zruš";
            l_btnZrus.DialogResult = DialogResult.Cancel;
            Controls.Add(l_btnZrus);

            AcceptButton = l_btnOk;
            CancelButton = l_btnZrus;

            // Called last, so the list and the status label already exist when they are filled or
            // when an error is reported.
            m_Naplnit();
        }   //FormKontoSluzby

        // LocalSystem, sluzobne kontá a lokálne účty tohto stroja (System.DirectoryServices)
        private void m_Naplnit()
        {
            // The list always starts with LocalSystem and the two built-in service accounts, so
            // these entries remain even when local enumeration fails.
            _lst.Items.Clear();
            _lst.Items.Add(c_sLocalSystem);
            _lst.Items.Add("NT AUTHORITY\\NetworkService");
            _lst.Items.Add("NT AUTHORITY\\LocalService");

            string l_sStroj = "";
            try { l_sStroj = Environment.MachineName; } catch { }
            // Without a machine name no WinNT path can be built, so the list keeps only the three
            // fixed entries.
            if (l_sStroj.Length == 0)
                return;

            try
            {
                // Binds the WinNT provider to this machine's computer object. Its children include
                // entries of several schema classes, not only users.
                using (System.DirectoryServices.DirectoryEntry l_div = new System.DirectoryServices.DirectoryEntry("WinNT://" + l_sStroj + ",computer"))
                {
                    System.Collections.Generic.List<string> l_lMena = new System.Collections.Generic.List<string>();

                    // Each child is disposed after it is inspected. Only children of class User
                    // are kept, prefixed with the machine name; for example, machine PC1 and user
                    // admin give "PC1\admin".
                    foreach (System.DirectoryServices.DirectoryEntry l_deUser in l_div.Children)
                    {
                        using (l_deUser)
                        {
                            if (string.Equals(l_deUser.SchemaClassName, "User", StringComparison.OrdinalIgnoreCase))
                                l_lMena.Add(l_sStroj + "\\" + l_deUser.Name);
                        }
                    }
                    // Sorted case-insensitively, so the local users appear alphabetically below
                    // the three fixed entries.
                    l_lMena.Sort(StringComparer.OrdinalIgnoreCase);

                    // Names are added only after the whole enumeration succeeds. If it throws
                    // partway through, no local user appears in the list.
                    foreach (string l_sMeno in l_lMena)
                        _lst.Items.Add(l_sMeno);
                }
            }
            catch (Exception ex)
            {
                // The failure goes straight to the status label. The fixed entries are already
                // listed, and the user can still type an account by hand.
                _lblStav.ForeColor = System.Drawing.Color.Firebrick;
                _lblStav.Text = "Lokálne účty sa nepodarilo načítať: " + ex.Message + "   Konto napíš ručne.";
            }
        }   //m_Naplnit

        // Hľadá v zadanej doméne podľa začiatku mena.
        private void m_HladajVDomene()
        {
            string l_sDomena = _txtDomena.Text.Trim();
            string l_sMeno = _txtHladat.Text.Trim();

            // Both inputs are required. An empty prefix is refused because it would list the whole
            // domain.
            if (l_sDomena.Length == 0)
            {
                m_Stav("Zadaj doménu.", true);
                return;
            }

            if (l_sMeno.Length == 0)
            {
                m_Stav("Zadaj aspoň začiatok mena - celá doména sa nevypisuje.", true);
                return;
            }

            Cursor l_curOld = Cursor;
            // The original cursor is restored in the finally block, even when the directory query
            // throws.
            Cursor = Cursors.WaitCursor;

            try
            {
                System.Collections.Generic.List<string> l_lNajdene = new System.Collections.Generic.List<string>();

                // Opens a domain context with the typed name. A failure to connect or to query
                // goes to the catch block as a status message, and the list stays unchanged,
                // because it is cleared only after the search succeeds.
                using (System.DirectoryServices.AccountManagement.PrincipalContext l_ctx =
                    new System.DirectoryServices.AccountManagement.PrincipalContext(
                        System.DirectoryServices.AccountManagement.ContextType.Domain, l_sDomena))
                {
                    // Vzor na hladanie: zaciatok mena a hviezdicka
                    System.DirectoryServices.AccountManagement.UserPrincipal l_up =
                        new System.DirectoryServices.AccountManagement.UserPrincipal(l_ctx);
                    // The prefix followed by * makes a wildcard query-by-example on the account
                    // name; for example, "jan" matches both "jan" and "janko".
                    l_up.SamAccountName = l_sMeno + "*";

                    using (System.DirectoryServices.AccountManagement.PrincipalSearcher l_ps =
                        new System.DirectoryServices.AccountManagement.PrincipalSearcher(l_up))
                    {
                        foreach (System.DirectoryServices.AccountManagement.Principal l_pr in l_ps.FindAll())
                        {
                            using (l_pr)
                            {
                                // Each returned principal is disposed after it is read, and
                                // principals without a SamAccountName are skipped.
                                if (!string.IsNullOrEmpty(l_pr.SamAccountName))
                                    l_lNajdene.Add(l_sDomena + "\\" + l_pr.SamAccountName);
                            }
                            // The count is checked after each match, so the list stops at
                            // c_iMaxNajdenych (200) names.
                            if (l_lNajdene.Count >= c_iMaxNajdenych)
                                break;
                        }
                    }
                }

                l_lNajdene.Sort(StringComparer.OrdinalIgnoreCase);

                // Domain results replace the whole list, including LocalSystem and the service
                // accounts, until "Tu" restores them.
                _lst.Items.Clear();
                foreach (string l_sUser in l_lNajdene)
                    _lst.Items.Add(l_sUser);

                if (l_lNajdene.Count == 0)
                    m_Stav("V doméne " + l_sDomena + " nič nezačína na \"" + l_sMeno + "\".", true);
                else
                    m_Stav("Nájdených: " + l_lNajdene.Count.ToString() +
                        (l_lNajdene.Count >= c_iMaxNajdenych ? " (orezané - hľadaj presnejšie)" : "") +
                        ".   Tlačidlom \"Tu\" sa vrátiš na účty tohto stroja.", false);
            }
            catch (Exception ex)
            {
                m_Stav("V doméne sa hľadať nedá: " + ex.Message, true);
            }
            finally
            {
                Cursor = l_curOld;
            }
        }   //m_HladajVDomene

        /// <summary>
        /// Replaces the previous status text. a_bChyba set to true shows the text in red, and false
        /// shows it in green.
        /// </summary>
        private void m_Stav(string a_sText, bool a_bChyba)
        {
            _lblStav.ForeColor = a_bChyba ? System.Drawing.Color.Firebrick : System.Drawing.Color.DarkGreen;
            _lblStav.Text = a_sText;
        }

        // Overi, či zadané konto existuje.  Prázdne konto je LocalSystem
        private void m_Over()
        {
            // Trimmed the same way as the value m_Vyber returns, so the check applies to exactly
            // what will be handed back.
            string l_sKonto = _txt.Text.Trim();
            if (l_sKonto.Length == 0)
            {
                _lblStav.ForeColor = System.Drawing.Color.DarkGreen;
                _lblStav.Text = "Prázdne - služba pobeží ako LocalSystem. Na sieťové cesty nedovidí.";
                return;
            }

            try
            {
                // NTAccount.Translate resolves the name to a SecurityIdentifier through the system
                // account lookup. If it succeeds, the SID string is shown. If the name is unknown
                // or cannot be resolved, it throws and the catch block reports the message.
                System.Security.Principal.SecurityIdentifier l_sid =
                    (System.Security.Principal.SecurityIdentifier)
                    new System.Security.Principal.NTAccount(l_sKonto).Translate(typeof(System.Security.Principal.SecurityIdentifier));
                _lblStav.ForeColor = System.Drawing.Color.DarkGreen;
                _lblStav.Text = "Účet existuje.  SID " + l_sid.Value;
            }
            catch (Exception ex)
            {
                _lblStav.ForeColor = System.Drawing.Color.Firebrick;
                _lblStav.Text = "Taký účet sa nenašiel: " + ex.Message;
            }
        }
    }   //FormKontoSluzby
}
