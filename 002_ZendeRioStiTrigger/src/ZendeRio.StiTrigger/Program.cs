/*
 * Takes an event GUID from the command line and sends it over a local named pipe, logging each
 * step. Main first looks for a braced GUID inside a "/StiEvent:" argument, then falls back to the
 * argument after a bare "/StiEvent". If neither is found it exits. Connection and write failures
 * are logged, not thrown.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

namespace ZendeRio.StiTrigger
{
    class Program
    {
        /// <summary>
        /// Appends a timestamped, process-tagged line to trigger.log under the common application
        /// data folder. Any failure is swallowed so logging can never stop the trigger.
        /// </summary>
        static void Log(string message)
        {
            try
            {
                string commonPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string logDir = Path.Combine(commonPath, "ZendeRio", "Logs");
                if (!Directory.Exists(logDir)) Directory.CreateDirectory(logDir);

                string logFile = Path.Combine(logDir, "trigger.log");
                string logLine = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [INF] [Trigger:{Environment.ProcessId}] {message}{Environment.NewLine}";
                File.AppendAllText(logFile, logLine);
            }
            catch { }
        }

        static void Main(string[] args)
        {
            Log("Trigger iniciado. Args: " + string.Join(" ", args));

            if (args.Length == 0)
            {
                Log("Nenhum argumento recebido. A sair.");
                return;
            }

            string eventGuid = string.Empty;

            // Searching for {GUID}
            foreach (var arg in args)
            {
                if (arg.Contains("/StiEvent:", StringComparison.OrdinalIgnoreCase))
                {
                    // The substring keeps both braces. For example, in "/StiEvent:{ab}" the start
                    // is 10 and the end is 13, giving length 4 and "{ab}".
                    int start = arg.IndexOf("{");
                    if (start >= 0)
                    {
                        int end = arg.IndexOf("}", start);
                        if (end >= 0)
                        {
                            eventGuid = arg.Substring(start, end - start + 1);
                            break;
                        }
                    }
                }
            }

            if (string.IsNullOrEmpty(eventGuid))
            {
                for (int i = 0; i < args.Length; i++)
                {
                    // The i + 1 check stops an index error when "/StiEvent" is the last argument.
                    // The next argument is taken as-is, with or without braces.
                    if (args[i].Equals("/StiEvent", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                    {
                        eventGuid = args[i + 1];
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(eventGuid))
            {
                Log("GUID de evento não encontrado nos argumentos.");
                return;
            }

            Log($"A tentar enviar GUID: {eventGuid}");

            try
            {
                using var pipe = new NamedPipeClientStream(".", "ZendeRioScannerTrigger", PipeDirection.Out);
                // Waits at most 2000 ms for the server. A timeout throws and is logged below.
                pipe.Connect(2000);
                // No length prefix or terminator is sent. The message ends when the using block
                // disposes the pipe.
                var bytes = Encoding.UTF8.GetBytes(eventGuid);
                pipe.Write(bytes, 0, bytes.Length);
                Log("SUCESSO: GUID enviado para o serviço.");
            }
            catch (Exception ex)
            {
                Log("ERRO ao conectar ao Pipe: " + ex.Message);
            }
        }
    }
}
