/*
 * Statuses with explicit values 1 to 15, so an unset value of zero matches no member.
 */
namespace CALLAZA.EFAKTURY.Lib.Sap
{
  public enum EDocStatus
  {
    New = 1,
    Pending = 2,
    Error = 3,
    Ok = 4,
    Sent = 5,
    DocError = 6,
    Waiting = 7,
    Authorized = 8,
    InProcess = 9,
    Rejected = 10,
    Denied = 11,
    Canceled = 12,
    Aborted = 13,
    Queued = 14,
    Imported = 15
  }
}
