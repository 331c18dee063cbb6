/*
 * Paints links between two trees, with y positions from the source tree at the left edge and the
 * target tree at the right. Links with a source become full-width Bezier curves; sourceless links
 * become a labelled stub at the right edge. The link referenced by p_Zvyrazneny is drawn thicker.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
	public class Spoje: Control
	{
		private readonly List<Spoj> _lst = new List<Spoj>();

		public Spoje()
		{
			// Double buffering avoids flicker, and ResizeRedraw repaints everything on resize,
			// since every curve depends on Width.
			SetStyle(ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Theme.c_Pozadie;
		}

		public Strom p_StromZdroj { get; set; }
		public Strom p_StromCiel { get; set; }
		public List<Spoj> p_Spoje { get { return _lst; } }
		public Spoj p_Zvyrazneny { get; set; }
		public bool p_Nacitane { get; set; }

		protected override void OnPaint(PaintEventArgs e)
		{
			Graphics g = e.Graphics;
			g.Clear(Theme.c_Pozadie);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			// Both trees are needed to map nodes to y positions, so nothing but the background is
			// drawn until they are set.
			if (p_StromZdroj == null || p_StromCiel == null) return;

			if (_lst.Count == 0)
			{
				m_Napoveda(g);
				return;
			}

			foreach (Spoj x in _lst)
			{
				int yPrava = p_StromCiel.m_YUzla(x.p_Ciel);
				// A negative y from either tree skips the link.
				if (yPrava < 0) continue;
				if (x.p_Zdroj == null)
					m_KresliZnacku(g, yPrava, x);
				else
				{
					int yLava = p_StromZdroj.m_YUzla(x.p_Zdroj);
					if (yLava >= 0) m_KresliKrivku(g, yLava, yPrava, x);
				}
			}
		}

		private void m_Napoveda(Graphics g)
		{
			// The hint appears only after p_Nacitane is set, so an empty list before that shows a
			// blank surface.
			if (!p_Nacitane) return;
			string s1 = Texty.m_T("potiahni pole zľava");
			string s2 = Texty.m_T("na element vpravo");
			Size sz1 = TextRenderer.MeasureText(s1, Theme.f_Text);
			Size sz2 = TextRenderer.MeasureText(s2, Theme.f_Text);
			int y = Height / 3;
			TextRenderer.DrawText(g, s1, Theme.f_Text, new Point((Width - sz1.Width) / 2, y), Theme.c_TextVelmiSlaby);
			TextRenderer.DrawText(g, s2, Theme.f_Text, new Point((Width - sz2.Width) / 2, y + 20), Theme.c_TextVelmiSlaby);
			int x0 = Width / 2 - 30;
			using (Pen p = new Pen(Theme.c_TextVelmiSlaby, 1.2f))
			{
				p.EndCap = LineCap.ArrowAnchor;
				g.DrawLine(p, x0, y + 52, x0 + 60, y + 52);
			}
		}

		private void m_KresliKrivku(Graphics g, int a_yL, int a_yP, Spoj a_s)
		{
			bool prave = ReferenceEquals(a_s, p_Zvyrazneny);
			int xL = 0;
			int xP = Width;
			// Control points sit a third of the width inward, at least 20 px: a width of 300 gives
			// handles at x=100 and x=200, so curves leave and enter horizontally.
			int od = Math.Max(20, Width / 3);
			float sirka = a_s.p_Standard ? (prave ? 1.6f : 0.9f) : (prave ? 2.2f : 1.3f);
			using (Pen pen = new Pen(a_s.p_Farba, sirka))
			{
				if (a_s.p_Prerusovana) pen.DashPattern = new float[] { 4f, 3f };
				pen.StartCap = LineCap.Round;
				pen.EndCap = LineCap.Round;
				g.DrawBezier(pen, new Point(xL, a_yL), new Point(xL + od, a_yL), new Point(xP - od, a_yP), new Point(xP, a_yP));
			}
			using (SolidBrush b = new SolidBrush(a_s.p_Farba))
			{
				int r = a_s.p_Standard ? (prave ? 3 : 2) : (prave ? 4 : 3);
				g.FillEllipse(b, xL - r, a_yL - r, r * 2, r * 2);
				g.FillEllipse(b, xP - r, a_yP - r, r * 2, r * 2);
			}
		}

		private void m_KresliZnacku(Graphics g, int a_y, Spoj a_s)
		{
			bool prave = ReferenceEquals(a_s, p_Zvyrazneny);
			using (Pen pen = new Pen(a_s.p_Farba, prave ? 2.2f : 1.3f))
			{
				if (a_s.p_Prerusovana) pen.DashPattern = new float[] { 4f, 3f };
				g.DrawLine(pen, Width - 26, a_y, Width, a_y);
			}
			using (SolidBrush b = new SolidBrush(a_s.p_Farba))
				g.FillEllipse(b, Width - 3, a_y - 3, 6, 6);
			if (!string.IsNullOrEmpty(a_s.p_Popis))
			{
				Size sz = TextRenderer.MeasureText(a_s.p_Popis, Theme.f_Maly);
				// The box ends 36 px from the right, clear of the 26 px stub: width 400 and text
				// 50 px give X = 400-36-50-10 = 304; if X is not positive the label is skipped.
				Rectangle r = new Rectangle(Width - 36 - sz.Width - 10, a_y - sz.Height / 2 - 2, sz.Width + 10, sz.Height + 4);
				if (r.X > 0)
				{
					Theme.m_VyplnZaobleny(g, r, 4, Color.FromArgb(50, a_s.p_Farba));
					TextRenderer.DrawText(g, a_s.p_Popis, Theme.f_Maly, new Point(r.X + 5, r.Y + 2), a_s.p_Farba);
				}
			}
		}
	}
}
