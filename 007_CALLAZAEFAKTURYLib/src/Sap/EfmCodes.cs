/*
 * Translates EFM status and log type codes, given as plain strings, into the EDocStatus and
 * EDocLogType enums, and reports whether a code is recognised. Input is trimmed and then matched
 * case-sensitively. Empty or unknown codes yield the caller's default instead of throwing.
 */
using Newtonsoft.Json;
using QRCoder;
using System;
using System.IO.Compression;

namespace CALLAZA.EFAKTURY.Lib.Sap
{
    public static class EfmCodes
    {
        public static EDocStatus m_StatusFromEfm(string a_sEfmStatus, EDocStatus a_defaultStatus)
        {
            if (string.IsNullOrEmpty(a_sEfmStatus))
            {
                return a_defaultStatus;
            }

            // Because of the trimming, " edesOK " still maps to Ok, while "edesok" falls to the
            // default.
            switch (a_sEfmStatus.Trim())
            {
                case "edesSent": return EDocStatus.Sent;
                case "edesDocError": return EDocStatus.DocError;
                case "edesTempError": return EDocStatus.Error;
                case "edesNew": return EDocStatus.New;
                case "edesPending": return EDocStatus.Pending;
                case "edesOK": return EDocStatus.Ok;
                case "edesWaiting": return EDocStatus.Waiting;
                case "edesAuthorized": return EDocStatus.Authorized;
                case "edesInProcess": return EDocStatus.InProcess;
                case "edesRejected": return EDocStatus.Rejected;
                case "edesDenied": return EDocStatus.Denied;
                case "edesCanceled": return EDocStatus.Canceled;
                case "edesAborted": return EDocStatus.Aborted;
                case "edesQueued": return EDocStatus.Queued;
                case "edesImported": return EDocStatus.Imported;           
                default: return a_defaultStatus;
            }
        }

        public static EDocLogType m_LogTypeFromEfm(string a_sEfmLogType, EDocLogType a_defaultType)
        {
            if (string.IsNullOrEmpty(a_sEfmLogType))
            {
                return a_defaultType;
            }

            switch (a_sEfmLogType.Trim())
            {
                case "edeltSend": return EDocLogType.Send;
                case "edeltError": return EDocLogType.Error;
                case "edeltReceive": return EDocLogType.Receive;
                case "edeltImport": return EDocLogType.Import;
                case "edeltNote": return EDocLogType.Note;
                case "edeltWarning": return EDocLogType.Warning;
                default: return a_defaultType;
            }
        }

        public static bool m_IsKnownStatus(string a_sEfmStatus)
        {
            // New serves as the not-found marker, so the second test is needed for the one code
            // that really maps to New. For example, "edesOK" gives Ok and true; "edesNew" gives
            // New but matches the literal, so true; "xyz" gives New and fails both, so false.
            return m_StatusFromEfm(a_sEfmStatus, EDocStatus.New) != EDocStatus.New
                 || string.Equals(a_sEfmStatus, "edesNew", StringComparison.Ordinal);
        }

        public static bool m_IsKnownLogType(string a_sEfmLogType)
        {
            // Uses the same scheme with Note as the marker; "edeltNote" is the one code checked by
            // name.
            return m_LogTypeFromEfm(a_sEfmLogType, EDocLogType.Note) != EDocLogType.Note
                 || string.Equals(a_sEfmLogType, "edeltNote", StringComparison.Ordinal);
        }
    }
}
