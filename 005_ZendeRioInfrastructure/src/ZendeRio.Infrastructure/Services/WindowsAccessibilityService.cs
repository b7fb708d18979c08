using System.Runtime.InteropServices;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>Diz se há um leitor de ecrã ativo (JAWS, NVDA, Narrador), pela flag do sistema SPI_GETSCREENREADER.</summary>
    public class WindowsAccessibilityService : IAccessibilityService
    {
        private const uint SPI_GETSCREENREADER = 0x0046;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        public bool IsScreenReaderActive
        {
            get
            {
                bool active = false;
                try { SystemParametersInfo(SPI_GETSCREENREADER, 0, ref active, 0); }
                catch { return false; }
                return active;
            }
        }
    }
}
