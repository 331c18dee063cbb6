/*
 * Maps textual status and log-type codes to EDocStatus and EDocLogType values, falling back to a
 * caller-supplied default for null, empty or unrecognised codes. The m_IsKnown methods reuse these
 * mappers, with New and Note as the sentinel defaults.
 */
namespace CALLAZA.EFAKTURY.Lib.Sap
{
	/// <summary>
	/// Preklad textovych kodov stavov a typov logu na EDocStatus / EDocLogType
	/// </summary>
	public static class EfmCodes
	{
		/// <summary>
		/// Stav podla textoveho kodu
		/// </summary>
		/// <param name="a_sEfmStatus"></param>
		/// <param name="a_defaultStatus"></param>
		/// <returns></returns>
		public static EDocStatus m_StatusFromEfm(string a_sEfmStatus, EDocStatus a_defaultStatus)
		{
			if(string.IsNullOrEmpty(a_sEfmStatus))
				return a_defaultStatus;

			// Surrounding whitespace is removed, but matching is case-sensitive: "edesok" falls to
			// the default.
			switch(a_sEfmStatus.Trim())
			{
				case "edesSent":
					return EDocStatus.Sent;
				case "edesDocError":
					return EDocStatus.DocError;
				// The temporary-error code maps to the general Error status.
				case "edesTempError":
					return EDocStatus.Error;
				case "edesNew":
					return EDocStatus.New;
				case "edesPending":
					return EDocStatus.Pending;
				case "edesOK":
					return EDocStatus.Ok;
				case "edesWaiting":
					return EDocStatus.Waiting;
				case "edesAuthorized":
					return EDocStatus.Authorized;
				case "edesInProcess":
					return EDocStatus.InProcess;
				case "edesRejected":
					return EDocStatus.Rejected;
				case "edesDenied":
					return EDocStatus.Denied;
				case "edesCanceled":
					return EDocStatus.Canceled;
				case "edesAborted":
					return EDocStatus.Aborted;
				case "edesQueued":
					return EDocStatus.Queued;
				case "edesImported":
					return EDocStatus.Imported;
				default:
					return a_defaultStatus;
			}
		}

		/// <summary>
		/// Typ logu podla textoveho kodu
		/// </summary>
		/// <param name="a_sEfmLogType"></param>
		/// <param name="a_defaultType"></param>
		/// <returns></returns>
		public static EDocLogType m_LogTypeFromEfm(string a_sEfmLogType, EDocLogType a_defaultType)
		{
			if(string.IsNullOrEmpty(a_sEfmLogType))
				return a_defaultType;

			// Trimmed and matched case-sensitively, the same way as status codes.
			switch(a_sEfmLogType.Trim())
			{
				case "edeltSend":
					return EDocLogType.Send;
				case "edeltError":
					return EDocLogType.Error;
				case "edeltReceive":
					return EDocLogType.Receive;
				case "edeltImport":
					return EDocLogType.Import;
				case "edeltNote":
					return EDocLogType.Note;
				case "edeltWarning":
					return EDocLogType.Warning;
				default:
					return a_defaultType;
			}
		}

		/// <summary>
		/// True, ak je kod stavu znamy
		/// </summary>
		/// <param name="a_sEfmStatus"></param>
		/// <returns></returns>
		public static bool m_IsKnownStatus(string a_sEfmStatus)
		{
			// New is the sentinel default, so a code that maps to New would otherwise look
			// unknown; the exact code "edesNew" is therefore accepted on its own. For example,
			// "edesSent" gives Sent and true, and "xyz" gives New and false.
			return m_StatusFromEfm(a_sEfmStatus, EDocStatus.New) != EDocStatus.New
				|| string.Equals(a_sEfmStatus, "edesNew", System.StringComparison.Ordinal);
		}

		public static bool m_IsKnownLogType(string a_sEfmLogType)
		{
			// Same sentinel approach with Note: "edeltNote" is matched explicitly, while
			// "edeltSend" maps to Send and so counts as known.
			return m_LogTypeFromEfm(a_sEfmLogType, EDocLogType.Note) != EDocLogType.Note
				|| string.Equals(a_sEfmLogType, "edeltNote", System.StringComparison.Ordinal);
		}
	}
}
