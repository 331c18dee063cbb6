using System;
using System.Windows.Forms;

namespace CALLAZA.EFAKTURY.Mapper
{
    /// <summary>
    /// Entry point only; all startup and UI work is delegated to MapperHost.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Hlavní vstupní bod aplikace.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Runs standalone rather than inside a host; relies on STAThread for Windows Forms.
            MapperHost.m_SpustiSamostatne();
        }                
    }
}
