/*
 * Tree node with text, kind and flags; children added through m_Pridaj get p_Rodic set to this
 * node. New nodes start expanded with an empty child list.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Mapper
{
	public class Uzol
	{
		public Uzol(string a_sText, DruhUzla a_druh)
		{
			p_Text = a_sText;
			p_Druh = a_druh;
			p_Deti = new List<Uzol>();
			p_Rozbalene = true;
		}

		public string p_Text { get; set; }
		public string p_Popis { get; set; }
		public DruhUzla p_Druh { get; set; }
		public bool p_Rozbalene { get; set; }
		public bool p_Povinny { get; set; }
		public List<Uzol> p_Deti { get; private set; }
		public Uzol p_Rodic { get; set; }
		public string p_Kluc { get; set; }
		public Color p_Znacka { get; set; }
		public bool p_Namapovany { get; set; }
		public PovodPola p_Povod { get; set; }
		public string p_Farby { get; set; }
		/// <summary>
		/// p_Farby holds one '0' or '1' per color group, indexed by the enum value: with "0100",
		/// the group with value 1 is present; a null string or an index past its end gives false.
		/// </summary>
		public bool m_Ma(SkupinaFarby a_s)
		{
			int i = (int)a_s;
			return p_Farby != null && i < p_Farby.Length && p_Farby[i] == '1';
		}
		public string p_Hodnota { get; set; }
		public string p_HodnotaPo { get; set; }
		public string p_SchemaTyp { get; set; }
		public bool p_Doplneny { get; set; }
		public string p_ZdrojPola { get; set; }
		public string p_Pravidlo { get; set; }
		public string p_PravidloText { get; set; }
		public bool p_Mazany { get; set; }
		public bool p_Opakovany { get; set; }
		public bool p_Listovy { get; set; }

		public Uzol m_Pridaj(Uzol a_dieta)
		{
			a_dieta.p_Rodic = this;
			p_Deti.Add(a_dieta);
			return a_dieta;
		}

		public bool m_MaDeti { get { return p_Deti.Count > 0; } }
		/// <summary>
		/// True with existing children, or when p_Doplneny is false and p_SchemaTyp is non-empty.
		/// </summary>
		public bool m_MozeMatDeti { get { return p_Deti.Count > 0 || (!p_Doplneny && !string.IsNullOrEmpty(p_SchemaTyp)); } }
	}
}
