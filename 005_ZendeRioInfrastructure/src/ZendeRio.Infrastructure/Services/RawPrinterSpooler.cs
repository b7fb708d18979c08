using System.ComponentModel;
using System.Runtime.InteropServices;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Envio RAW ao spooler do Windows (winspool): os bytes seguem para a impressora tal como estão,
    /// sem driver de renderização (ex.: BRF para uma impressora braille). Só Windows.
    /// </summary>
    internal static class RawPrinterSpooler
    {
        /// <summary>Submete <paramref name="data"/> como um trabalho RAW e devolve o id do trabalho.
        /// Lança <see cref="Win32Exception"/> em qualquer falha do spooler.</summary>
        public static int Send(string printerName, string docName, byte[] data)
        {
            // Each step opened here (printer, document, page) is closed in reverse order by its
            // own finally. A failed write still ends the page and the document before the handle
            // is closed.
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
                throw new Win32Exception(Marshal.GetLastWin32Error(), $"OpenPrinter('{printerName}') falhou");
            try
            {
                // "RAW" makes the spooler pass the bytes through untouched. Level 1 in the next
                // call must match this DOC_INFO_1 layout.
                var doc = new DOC_INFO_1 { pDocName = docName, pDatatype = "RAW" };
                int jobId = StartDocPrinter(hPrinter, 1, ref doc);
                if (jobId == 0) throw new Win32Exception(Marshal.GetLastWin32Error(), "StartDocPrinter falhou");
                try
                {
                    if (!StartPagePrinter(hPrinter)) throw new Win32Exception(Marshal.GetLastWin32Error(), "StartPagePrinter falhou");
                    try
                    {
                        if (!WritePrinter(hPrinter, data, data.Length, out int written))
                            throw new Win32Exception(Marshal.GetLastWin32Error(), "WritePrinter falhou");
                        // A short write counts as a failure even though WritePrinter reported
                        // success.
                        if (written != data.Length)
                            throw new Win32Exception($"WritePrinter escreveu {written} de {data.Length} bytes");
                    }
                    finally { EndPagePrinter(hPrinter); }
                }
                finally { EndDocPrinter(hPrinter); }
                return jobId;
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }

        /// <summary>
        /// Field order and Unicode marshalling must match the native DOC_INFO_1 read by
        /// StartDocPrinterW.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct DOC_INFO_1
        {
            public string pDocName;
            /// <summary>
            /// Left null, so the job goes to the printer rather than to a file.
            /// </summary>
            public string? pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, ref DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBytes, int dwCount, out int dwWritten);
    }
}
