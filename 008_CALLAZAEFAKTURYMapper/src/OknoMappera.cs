/*
 * Base form that gives a window the shared theme icon.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Mapper {
	public class OknoMappera : Form {
		public OknoMappera() {
			Icon= Theme.p_Ikona;
		}
	}
}
