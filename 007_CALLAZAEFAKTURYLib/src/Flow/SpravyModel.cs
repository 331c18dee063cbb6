/*
 * Holds the results of mail operations: a summary of processed mail with counters and text lines,
 * one received message with its sender details, and a receive result listing messages and
 * warnings. Each list is created in the constructor and has a private setter, so callers add to
 * the same instance rather than replacing it.
 */
using System.Collections.Generic;

namespace CALLAZA.EFAKTURY.Lib.Flow
{
	public class SpracovanaPosta
	{
		public SpracovanaPosta()
		{
			p_Riadky = new List<string>();
		}

		public string p_Postar { get; set; }
		public string p_Scenar { get; set; }
		public bool p_Odpovedal { get; set; }

		public int p_Sprav { get; set; }
		public int p_Stiahnutych { get; set; }
		public int p_Chyb { get; set; }
		public int p_UzStiahnutych { get; set; }
		public int p_Potvrdeni { get; set; }
		public int p_PotvrdeniZapisanych { get; set; }
		public int p_PotvrdeniNesparovanych { get; set; }

		public string p_ErrorCode { get; set; }
		public string p_ErrorMsg { get; set; }

		public string p_Raw { get; set; }

		public IList<string> p_Riadky { get; private set; }
	}

	public class PrijataSprava
	{
		public string p_Id { get; set; }
		public string p_Postar { get; set; }

		public string p_Stav { get; set; }

		public string p_Cas { get; set; }

		public string p_Odosielatel { get; set; }
		public string p_OdosielatelId { get; set; }
		public string p_OdosielatelIc { get; set; }

		public string p_Subor { get; set; }

		/// <summary>
		/// Prefers p_OdosielatelId over p_OdosielatelIc. For example, name "Firma" with an empty ID
		/// and IC "123" gives "Firma (123)". With no name, it gives the ID, else the IC, else "".
		/// </summary>
		public string p_OdosielatelPopis
		{
			get
			{
				if (!string.IsNullOrEmpty(p_Odosielatel))
				{
					string l_sId = string.IsNullOrEmpty(p_OdosielatelId) ? p_OdosielatelIc : p_OdosielatelId;
					return string.IsNullOrEmpty(l_sId) ? p_Odosielatel : p_Odosielatel + " (" + l_sId + ")";
				}

				return string.IsNullOrEmpty(p_OdosielatelId) ? (p_OdosielatelIc ?? "") : p_OdosielatelId;
			}
		}

		/// <summary>
		/// Example: "P1  MSG7  od Firma (123)". The "od" part is left out when the sender
		/// description is empty.
		/// </summary>
		public override string ToString()
		{
			string l_s = p_OdosielatelPopis;
			return p_Postar + "  " + p_Id + (string.IsNullOrEmpty(l_s) ? "" : "  od " + l_s);
		}
	}

	public class ReceiveResult
	{
		public ReceiveResult()
		{
			p_Spravy = new List<PrijataSprava>();
			p_Varovania = new List<string>();
		}

		public string p_Postar { get; set; }
		public string p_Scenar { get; set; }
		public bool p_Odpovedal { get; set; }

		public IList<PrijataSprava> p_Spravy { get; private set; }

		public IList<string> p_Varovania { get; private set; }

		public string p_ErrorCode { get; set; }
		public string p_ErrorMsg { get; set; }

		public string p_Raw { get; set; }
	}
}
