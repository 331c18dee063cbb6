// Stand-in of the report engine's assemblies (CrystalDecisions.*): only the namespaces the bank
// segment (004_CALLAZABANKA, CALLAZA_Bussiness.Sepa04SepaCb.cs and .CitiBankZx.cs) imports; it uses no type from them.
namespace CrystalDecisions.CrystalReports.Engine { internal static class MennyPriestor { } }
namespace CrystalDecisions.Shared { internal static class MennyPriestor { } }
namespace CrystalDecisions.Windows.Forms { internal static class MennyPriestor { } }
