using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Ui
{
	/// <summary>
	/// Ukáže okno cez <c>ShowDialog</c> s vlastníkom, ktorým je okno v popredí,
	/// a po zobrazení ho presunie do popredia.
	/// </summary>
	internal static class OknoVlastnik
	{
		private sealed class Vlastnik : IWin32Window
		{
			private readonly IntPtr _h;
			public Vlastnik (IntPtr a_h) { _h = a_h; }
			public IntPtr Handle { get { return _h; } }
		}

		[DllImport ("user32.dll")]
		private static extern IntPtr GetForegroundWindow ();
		[DllImport ("user32.dll")]
		private static extern uint GetWindowThreadProcessId (IntPtr a_hWnd, IntPtr a_pid);
		[DllImport ("user32.dll")]
		private static extern bool AttachThreadInput (uint a_idKto, uint a_idKam, bool a_bPripojit);
		[DllImport ("user32.dll")]
		private static extern bool SetForegroundWindow (IntPtr a_hWnd);
		[DllImport ("kernel32.dll")]
		private static extern uint GetCurrentThreadId ();

		/// <summary>
		/// The window in the foreground when this is called becomes the owner, so the dialog stays
		/// in front of it; without one the dialog is shown unowned.
		/// </summary>
		public static DialogResult m_Ukaz (Form a_f)
		{
			IntPtr hVlastnik = IntPtr.Zero;
			try { hVlastnik = GetForegroundWindow (); }
			catch { }

			a_f.Shown += delegate
			{
				m_DoPopredia (a_f, hVlastnik);
			};
			if (hVlastnik == IntPtr.Zero)
				return a_f.ShowDialog ();
			return a_f.ShowDialog (new Vlastnik (hVlastnik));
		}

		private static void m_DoPopredia (Form a_f, IntPtr a_hVlastnik)
		{
			uint iPid = 0;
			try
			{
				if (a_hVlastnik != IntPtr.Zero)
					iPid = GetWindowThreadProcessId (a_hVlastnik, IntPtr.Zero);
				uint idSam = GetCurrentThreadId ();
				// Windows nemusí pustiť do popredia okno iného vlákna. Vstup oboch vlákien
				// sa preto na chvíľu spojí, kým sa okno presunie do popredia.
				bool bSpojeny = iPid != 0 && iPid != idSam && AttachThreadInput (idSam, iPid, true);
				try
				{
					SetForegroundWindow (a_f.Handle);
					a_f.Activate ();
					a_f.BringToFront ();
				}
				finally
				{
					// Input must be detached again, otherwise both threads keep sharing input
					// state.
					if (bSpojeny)
						AttachThreadInput (idSam, iPid, false);
				}
			}
			catch
			{ }
		}
	}
}
