using System;
using System.Management;
using System.Text.RegularExpressions;

namespace ZendeRio.Infrastructure.Braille
{
    public partial class Focus14BluetoothDriver
    {
        /// <summary>Porta COM 'Outgoing' (SPP) da Focus emparelhada com o MAC indicado (12 dígitos hex), ou null.
        /// Só a porta de saída leva o MAC remoto no PNPDeviceID (BTHENUM\{00001101-…}…&amp;MAC_…); a de entrada
        /// leva zeros. O nome do dispositivo termina em "(COMn)".</summary>
        private string? FindComPortForBluetoothMac(string macHex)
        {
            try
            {
                using var searcher = new ManagementObjectSearcher(
                    "SELECT Name, PNPDeviceID FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'BTHENUM%' AND Name LIKE '%(COM%'");
                foreach (ManagementObject entity in searcher.Get())
                {
                    using (entity)
                    {
                        string pnpId = entity["PNPDeviceID"]?.ToString() ?? "";
                        string name = entity["Name"]?.ToString() ?? "";
                        if (!pnpId.Contains(macHex, StringComparison.OrdinalIgnoreCase)) continue;
                        var m = Regex.Match(name, @"\((COM\d+)\)");
                        if (m.Success)
                        {
                            BrailleLog.Log($"[Focus14BT] COM para MAC {macHex}: '{name}' ({pnpId}).");
                            return m.Groups[1].Value;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                BrailleLog.Log($"[Focus14BT] Falha na pesquisa WMI da porta COM: {ex.Message}");
            }
            return null;
        }
    }
}
