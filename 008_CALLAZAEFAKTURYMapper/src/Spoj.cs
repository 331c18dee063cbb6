/*
 * Holds one link's endpoints and style; a null source makes Spoje draw a marker instead of a
 * curve.
 */
using System.Drawing;
using CALLAZA.EFAKTURY.Lib.Config;

namespace CALLAZA.EFAKTURY.Mapper
{
	public class Spoj
	{
		public Uzol p_Zdroj { get; set; }
		public Uzol p_Ciel { get; set; }
		public Color p_Farba { get; set; }
		public bool p_Prerusovana { get; set; }
		public string p_Popis { get; set; }
		public bool p_Standard { get; set; }

		public Spoj()
		{

		}
	}
}
