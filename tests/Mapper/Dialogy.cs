using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Mapper;

namespace CALLAZA.EFAKTURY.Tests.Mapper
{
    /// <summary>
    /// Odpoveda na modalne okna editora z casovaca na vlakne testu (potrebuje displej, napr. xvfb-run):
    /// otazke na heslo (DialogHeslo) alebo na hodnotu (FormHodnota) da dalsiu odpoved v poradi
    /// (null = Zrusit), spravu (MessageBox) zapise a zavrie.
    /// </summary>
    internal sealed class Dialogy : IDisposable
    {
        private readonly Queue<string> _odpovede;
        private readonly Timer _casovac = new Timer { Interval = 50 };
        private readonly HashSet<Form> _hotove = new HashSet<Form>();

        /// <summary>Texty otazok na heslo v poradi.</summary>
        public readonly List<string> p_Otazky = new List<string>();

        /// <summary>Texty sprav v poradi.</summary>
        public readonly List<string> p_Spravy = new List<string>();

        public Dialogy(params string[] a_odpovede)
        {
            _odpovede = new Queue<string>(a_odpovede);
            _casovac.Tick += m_Tik;
            _casovac.Start();
        }

        private void m_Tik(object a_o, EventArgs a_e)
        {
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
            {
                if (!f.Visible || !_hotove.Add(f))
                    continue;
                if (f is DialogHeslo || f is FormHodnota)
                {
                    p_Otazky.Add(f.Controls.OfType<Label>().First().Text);
                    string s = _odpovede.Count > 0 ? _odpovede.Dequeue() : null;
                    if (s != null)
                        f.Controls.OfType<TextBox>().First().Text = s;
                    if (s != null)
                        f.Controls.OfType<Button>().First().PerformClick();
                    else
                        f.DialogResult = DialogResult.Cancel;
                }
                else if (f.GetType().Name == "MessageBoxForm")
                {
                    FieldInfo fi = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    p_Spravy.Add(fi != null ? (string)fi.GetValue(f) : f.Text);
                    f.Close();
                }
            }
        }

        /// <summary>Sukromne pole hlavneho okna editora; s a_oHodnota ho nastavi.</summary>
        public static object m_Pole(MainForm a_f, string a_sMeno, object a_oHodnota = null)
        {
            FieldInfo fi = typeof(MainForm).GetField(a_sMeno, BindingFlags.NonPublic | BindingFlags.Instance);
            if (a_oHodnota != null)
                fi.SetValue(a_f, a_oHodnota);
            return fi.GetValue(a_f);
        }

        /// <summary>Akcia hlavneho okna editora (to, co spusti jeho tlacidlo), bez zobrazenia okna.</summary>
        public static object m_Akcia(MainForm a_f, string a_sMeno, params object[] a_ao)
        {
            return typeof(MainForm).GetMethod(a_sMeno, BindingFlags.NonPublic | BindingFlags.Instance, null,
                a_ao.Select(o => o.GetType()).ToArray(), null).Invoke(a_f, a_ao);
        }

        public void Dispose()
        {
            _casovac.Stop();
            _casovac.Dispose();
        }
    }
}
