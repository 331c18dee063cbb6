using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CALLAZA.EFAKTURY.Lib.Api;
using CALLAZA.EFAKTURY.Tests.Lib;
using SAPbouiCOM;
using WinForm = System.Windows.Forms.Form;
using WinControl = System.Windows.Forms.Control;

namespace CALLAZA.EFAKTURY.Tests.Ui
{
    /// <summary>
    /// Klient SAP (stand-in UI API) nad databazou firmy z EfakturaDbProstredie: DataTable.ExecuteQuery
    /// ide na spojenie kontextu, spravy klienta sa odpovedaju z fronty (inak predvolene tlacidlo),
    /// vystup klienta sa zbiera. Formulare dostavaju vlastny kontext ako z ponuky doplnku.
    /// </summary>
    public sealed class UiKlient
    {
        public readonly ApplicationClass p_App = new ApplicationClass();
        public readonly StringWriter p_Vystup = new StringWriter();
        public readonly Queue<int> p_Odpovede = new Queue<int>();
        private readonly EfakturaDbProstredie _p;

        public UiKlient(EfakturaDbProstredie a_p)
        {
            _p = a_p;
            p_App.p_Vystup = p_Vystup;
            p_App.p_Dotaz = m_Dotaz;
            p_App.p_OdpovedSpravy = (a_sText, a_iPredvolene, a_asTlacidla) => p_Odpovede.Count > 0 ? p_Odpovede.Dequeue() : a_iPredvolene;
        }

        /// <summary>Kontext tak, ako ho doplnok odovzdava formularu (EfakturaKontext.m_ZConfigu).</summary>
        public EfakturaKontext m_Kontext()
        {
            return EfakturaKontext.m_ZConfigu(_p.p_Company);
        }

        private System.Data.DataTable m_Dotaz(string a_sSql)
        {
            System.Data.DataTable dt = new System.Data.DataTable();
            using (IDbCommand cmd = _p.p_Kontext.p_Connection.CreateCommand())
            {
                cmd.CommandText = a_sSql;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    for (int i = 0; i < rd.FieldCount; i++) dt.Columns.Add(rd.GetName(i), rd.GetFieldType(i));
                    object[] ao = new object[rd.FieldCount];
                    while (rd.Read())
                    {
                        rd.GetValues(ao);
                        dt.Rows.Add(ao);
                    }
                }
            }
            return dt;
        }

        public Grid m_Grid(string a_sForm, string a_sGrid)
        {
            return (Grid)p_App.Forms.Item(a_sForm).Items.Item(a_sGrid).Specific;
        }

        /// <summary>Hodnoty stlpca mriezky po riadkoch.</summary>
        public List<string> m_Stlpec(string a_sForm, string a_sGrid, string a_sStlpec)
        {
            SAPbouiCOM.DataTable dt = m_Grid(a_sForm, a_sGrid).DataTable;
            List<string> lst = new List<string>();
            for (int i = 0; i < dt.Rows.Count; i++) lst.Add(Convert.ToString(dt.GetValue(a_sStlpec, i)).Trim());
            return lst;
        }

        /// <summary>Riadok mriezky, v ktorom ma stlpec danu hodnotu; -1, ked nie je.</summary>
        public int m_Riadok(string a_sForm, string a_sGrid, string a_sStlpec, string a_sHodnota)
        {
            return m_Stlpec(a_sForm, a_sGrid, a_sStlpec).IndexOf(a_sHodnota);
        }

        public string m_Text(string a_sForm, string a_sItem)
        {
            object o = p_App.Forms.Item(a_sForm).Items.Item(a_sItem).Specific;
            if (o is EditText) return ((EditText)o).Value;
            if (o is StaticText) return ((StaticText)o).Caption;
            return ((Button)o).Caption;
        }

        public string p_Stav
        {
            get { return string.Join(Environment.NewLine, p_App.p_StavovyRiadok); }
        }
    }

    /// <summary>
    /// Pouzivatel pri okne WinForms: pocka, kym sa okno daneho typu ukaze (aj na inom vlakne),
    /// a na jeho vlakne s nim urobi, co treba (vyplni, stlaci). Okna potrebuju displej (Xvfb).
    /// </summary>
    public static class Dialog
    {
        public static Task m_Odpovedz<T>(Action<T> a_akcia, int a_iSekund = 60, string a_sMenoTypu = null) where T : WinForm
        {
            // typy WinForms sa inicializuju na vlakne testu, nie naraz s nim na vlakne cakania
            if (System.Windows.Forms.Application.OpenForms.Count < 0) throw new InvalidOperationException();
            return Task.Run(() =>
            {
                DateTime dtKoniec = DateTime.Now.AddSeconds(a_iSekund);
                while (DateTime.Now < dtKoniec)
                {
                    T f = m_Najdi<T>(a_sMenoTypu);
                    if (f != null)
                    {
                        Exception chyba = null;
                        f.Invoke((System.Windows.Forms.MethodInvoker)delegate
                        {
                            try { a_akcia(f); }
                            catch (Exception e) { chyba = e; f.Close(); }
                        });
                        if (chyba != null) throw new InvalidOperationException(typeof(T).Name + ": " + chyba.Message, chyba);
                        return;
                    }
                    Thread.Sleep(100);
                }
                throw new TimeoutException("Okno " + typeof(T).Name + " sa neukazalo.");
            });
        }

        /// <summary>Pocka, kym pouzivatel pri okne skonci (chyba pri okne ide dalej).</summary>
        public static void m_Pockaj(Task a_t)
        {
            a_t.Wait();
        }

        private static T m_Najdi<T>(string a_sMenoTypu) where T : WinForm
        {
            try
            {
                foreach (WinForm f in System.Windows.Forms.Application.OpenForms.Cast<WinForm>().ToArray())
                {
                    if (f is T && f.IsHandleCreated && f.Visible && (a_sMenoTypu == null || f.GetType().Name == a_sMenoTypu)) return (T)f;
                }
            }
            catch (InvalidOperationException) { }
            return null;
        }

        /// <summary>Ovladace daneho typu v poradi, v akom su v okne.</summary>
        public static List<TC> m_Ovladace<TC>(WinControl a_c) where TC : WinControl
        {
            List<TC> lst = new List<TC>();
            foreach (WinControl c in a_c.Controls)
            {
                if (c is TC) lst.Add((TC)c);
                lst.AddRange(m_Ovladace<TC>(c));
            }
            return lst;
        }

        public static void m_Stlac(WinControl a_c, string a_sText)
        {
            m_Ovladace<System.Windows.Forms.Button>(a_c).Single(b => b.Text == a_sText).PerformClick();
        }

        /// <summary>V zozname okna FormVyber oznaci polozku, ktorej popis obsahuje text, a potvrdi OK.</summary>
        public static void m_Vyber(WinForm a_f, string a_sPopis)
        {
            System.Windows.Forms.ListBox lst = m_Ovladace<System.Windows.Forms.ListBox>(a_f).Single();
            int i = lst.Items.Cast<object>().ToList().FindIndex(o => o.ToString().Contains(a_sPopis));
            if (i < 0) throw new InvalidOperationException("V zozname nie je „" + a_sPopis + "“: " + string.Join(" | ", lst.Items.Cast<object>()));
            lst.SelectedIndex = i;
            m_Stlac(a_f, "OK");
        }
    }
}
