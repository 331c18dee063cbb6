using System;
using System.Text;

namespace CRUFL_CS_PayBySquare
{
    /// <summary>
    /// Base32 pre PAY by square: abeceda base32hex (0-9, A-V), 5 bitov na znak,
    /// posledna skupina sa doplni nulovymi bitmi, bez znakov '='.
    /// </summary>
    internal static class Base32
    {
        private const string c_sAbeceda = "0123456789ABCDEFGHIJKLMNOPQRSTUV";

        public static string ToBase32String(byte[] a_abData)
        {
            if (a_abData == null)
            {
                throw new ArgumentNullException("a_abData");
            }

            StringBuilder sb = new StringBuilder((a_abData.Length * 8 + 4) / 5);
            int iBuffer = 0;
            int iBitov = 0;
            foreach (byte b in a_abData)
            {
                iBuffer = (iBuffer << 8) | b;
                iBitov += 8;
                while (iBitov >= 5)
                {
                    iBitov -= 5;
                    sb.Append(c_sAbeceda[(iBuffer >> iBitov) & 0x1F]);
                }
                // Ponechaju sa len nespracovane bity.
                iBuffer &= (1 << iBitov) - 1;
            }
            if (iBitov > 0)
            {
                sb.Append(c_sAbeceda[(iBuffer << (5 - iBitov)) & 0x1F]);
            }
            return sb.ToString();
        }
    }
}
