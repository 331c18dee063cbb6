/*
 * Plain holder for one service run's process id, role, machine, timing and status texts; string
 * fields start empty so m_Rola can test Length unless a caller assigns null.
 */
using System;

namespace CALLAZA.EFAKTURY.Lib.Data
{
	/// <summary>Udaje o behu sluzby</summary>
	public class SvcBeh
	{
		public int p_Pid;
		public string p_Rola = "";
		public string p_Stroj = "";
		public string p_Verzia = "";
		public DateTime p_Start;
		public DateTime p_BehOd;
		public DateTime p_BehDo;
		public int p_IntervalMin;
		public DateTime p_Zapis;
		public int p_TichoMinut;
		public string p_CoRobi = "";
		public string p_Stav = "";
		public string p_Poznamka = "";

		/// <summary>Rola, alebo "(vsetko)", ak nie je zadana</summary>
		public string m_Rola()
		{
			if(p_Rola.Length > 0)
			{
				return p_Rola;
			}
			return "(vsetko)";
		}
	}
}
