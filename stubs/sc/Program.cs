// Stand-in of Windows' sc.exe for Mono: only "sc failure <name> reset= <s> actions= <type/ms/...>" is
// done. It records the recovery policy as the service's binary FailureActions value in
// HKLM\SYSTEM\CurrentControlSet\Services\<name> (reset period, action count, then type and delay of each
// action; restart = 1), as Windows keeps it; actions= "" leaves no action. Nothing here restarts a
// service that ended.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;

namespace Sc
{
    public static class Program
    {
        public static int Main(string[] a_args)
        {
            if (a_args.Length < 2 || !string.Equals(a_args[0], "failure", StringComparison.OrdinalIgnoreCase))
            {
                Console.WriteLine("sc (náhrada): pozná len   sc failure <meno> reset= <s> actions= <restart/ms/...>");
                return 1;
            }
            string l_sMeno = a_args[1];
            string l_sReset = "0", l_sAkcie = "";
            for (int l_i = 2; l_i + 1 < a_args.Length; l_i += 2)
            {
                if (string.Equals(a_args[l_i], "reset=", StringComparison.OrdinalIgnoreCase)) l_sReset = a_args[l_i + 1];
                else if (string.Equals(a_args[l_i], "actions=", StringComparison.OrdinalIgnoreCase)) l_sAkcie = a_args[l_i + 1];
            }

            using (RegistryKey l_k = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + l_sMeno, true))
            {
                if (l_k == null)
                {
                    Console.WriteLine("[SC] OpenService FAILED 1060:");
                    Console.WriteLine("The specified service does not exist as an installed service.");
                    return 1060;
                }
                uint l_iReset;
                if (!uint.TryParse(l_sReset, out l_iReset))
                {
                    Console.WriteLine("[SC] ChangeServiceConfig2 FAILED 87: reset= " + l_sReset);
                    return 87;
                }

                List<uint> l_lst = new List<uint>();
                string[] l_as = l_sAkcie.Trim('"').Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                for (int l_i = 0; l_i + 1 < l_as.Length; l_i += 2)
                {
                    uint l_iMs;
                    if (!uint.TryParse(l_as[l_i + 1], out l_iMs))
                    {
                        Console.WriteLine("[SC] ChangeServiceConfig2 FAILED 87: actions= " + l_sAkcie);
                        return 87;
                    }
                    l_lst.Add(m_Typ(l_as[l_i]));
                    l_lst.Add(l_iMs);
                }

                MemoryStream l_ms = new MemoryStream();
                BinaryWriter l_w = new BinaryWriter(l_ms);
                l_w.Write(l_iReset);
                l_w.Write(0u);   // sprava pri restarte pocitaca
                l_w.Write(0u);   // prikaz
                l_w.Write((uint)(l_lst.Count / 2));
                l_w.Write(l_lst.Count > 0 ? 20u : 0u);   // posun akcii za hlavickou
                foreach (uint l_u in l_lst) l_w.Write(l_u);
                l_w.Flush();
                l_k.SetValue("FailureActions", l_ms.ToArray(), RegistryValueKind.Binary);
            }
            Console.WriteLine("[SC] ChangeServiceConfig2 SUCCESS");
            return 0;
        }

        /// <summary>SC_ACTION_TYPE: none 0, restart 1, reboot 2, run 3.</summary>
        private static uint m_Typ(string a_s)
        {
            switch (a_s.ToLowerInvariant())
            {
                case "restart": return 1;
                case "reboot": return 2;
                case "run": return 3;
                default: return 0;
            }
        }
    }
}
