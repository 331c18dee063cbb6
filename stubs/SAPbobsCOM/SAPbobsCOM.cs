// Stand-in of the ERP's DI API (SAPbobsCOM): only the members the project calls.
namespace SAPbobsCOM { }
