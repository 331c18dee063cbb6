/*
 * Entry types with explicit values 1 to 12, so reordering members keeps stored numbers.
 */
namespace CALLAZA.EFAKTURY.Lib.Sap
{
  public enum EDocEntryType
  {
    Setup = 1,
    Report = 2,
    DocumentAR = 3,
    DocumentAP = 4,
    Draft = 5,
    Other = 6,
    Skip = 7,
    Contingency = 8,
    BpCheck = 9,
    PaymentIncoming = 10,
    PaymentOutgoing = 11,
    Reconciliation = 12
  }
}
