using System.Runtime.InteropServices;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Braille.Liblouis;

/// <summary>
/// Each instance validates its files, checks the widechar size, and then sets the process-wide
/// liblouis log callback, log level and data path. The most recently built instance decides these
/// settings.
/// </summary>
public class LiblouisBrailleTranslator : IBrailleTranslator
{
    private const string LiblouisDll = "liblouis"; // Resolves to liblouis.dll on Windows, liblouis.so on Linux

    // ── P/Invoke declarations ──────────────────────────────────────────────

    /// <summary>Returns version string e.g. "4.2.2"</summary>
    [DllImport(LiblouisDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
    private static extern IntPtr lou_version();

    /// <summary>
    /// Tells liblouis where to find its data directory (tables + dictionary).
    /// Accepts Liblouis-style path (forward slashes).
    /// </summary>
    [DllImport(LiblouisDll, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, BestFitMapping = false)]
    private static extern IntPtr lou_setDataPath([MarshalAs(UnmanagedType.LPStr)] string path);

    /// <summary>Returns sizeof(widechar) in bytes as actually compiled. Used to detect ABI mismatch.</summary>
    [DllImport(LiblouisDll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int lou_charSize();

    // liblouis 4.x log-callback API: (int level, const char *message). On Windows, manage the
    // delegate lifetime manually (static class field keeps it alive).
    private delegate void LogCallback(int level, [MarshalAs(UnmanagedType.LPStr)] string message);

    [DllImport(LiblouisDll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void lou_registerLogCallback(LogCallback callback);

    [DllImport(LiblouisDll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void lou_setLogLevel(int level);

    // Note: this DLL's lou_translateString operates in widechar (UTF-32), so inbuf is int[]
    // and inlen counts code points. .NET strings (UTF-16) are converted just before the call.
    [DllImport(LiblouisDll, CallingConvention = CallingConvention.Cdecl)]
    private static extern int lou_translateString(
        [MarshalAs(UnmanagedType.LPStr)] string tableName,
        int[] inbuf,
        ref int inlen,
        int[] outbuf,
        ref int outlen,
        [Out] ushort[]? typeform,
        [Out] byte[]? spacing,
        int mode
    );

    /// <summary>Frees liblouis internal resources. Call at app shutdown.</summary>
    [DllImport(LiblouisDll, CallingConvention = CallingConvention.Cdecl)]
    private static extern void lou_free();

    // ── Instance ─────────────────────────────────────────────────────────

    private readonly string _tableName;
    public string TableName => _tableName;
    /// <summary>
    /// This is static and overwritten by every constructor. Only the delegate registered last stays
    /// referenced while liblouis holds its native pointer.
    /// </summary>
    private static LogCallback? _logCallback; // Pin the delegate to prevent GC collection

    /// <summary>
    /// Creates a translator for a specific liblouis table. The unicode.dis display table is
    /// prepended automatically to the table list.
    /// </summary>
    /// <param name="tableName">File name (e.g., "braille-pt-g1.utb")</param>
    /// <param name="tablesPath">Path to the directory containing the .utb files (and unicode.dis)</param>
    /// <exception cref="DirectoryNotFoundException">if the tables path is missing</exception>
    /// <exception cref="FileNotFoundException">if the .utb or required display table is missing</exception>
    public LiblouisBrailleTranslator(string tableName, string tablesPath)
    {
        // All argument and file checks throw before any call into the native library.
        if (string.IsNullOrWhiteSpace(tableName))
            throw new ArgumentException("Nome da tabela vazio.", nameof(tableName));

        if (string.IsNullOrWhiteSpace(tablesPath) || !Directory.Exists(tablesPath))
            throw new DirectoryNotFoundException($"Pasta de tabelas não encontrada: {tablesPath}");

        var utbPath = Path.Combine(tablesPath, tableName);
        if (!File.Exists(utbPath))
            throw new FileNotFoundException($"Tabela liblouis não encontrada: {utbPath}");

        // A tabela efetiva é a chain unicode.dis,<tabela>.
        var displayTable = Path.Combine(tablesPath, "unicode.dis");
        if (!File.Exists(displayTable))
            throw new FileNotFoundException(
                $"Display table unicode.dis em falta: {displayTable}"
            );

        // liblouis takes a comma-separated table list. Here that is the display table followed by
        // the translation table, both as full paths.
        _tableName = $"{displayTable},{utbPath}";

        // Verify ABI
        var versionPtr = lou_version();
        // The version string belongs to liblouis. It is copied into a managed string and not freed
        // here.
        var versionString = Marshal.PtrToStringAnsi(versionPtr) ?? "?";
        var charSize = lou_charSize();
        BrailleLog.Log($"[Liblouis] DLL carregada. Versão {versionString}. widechar={charSize}B. DataPath={tablesPath}");

        // Our P/Invoke signatures (int[] inbuf, ref int inlen in code points) assume 32-bit widechar.
        // If the DLL is compiled with a 16-bit widechar, calls would silently corrupt the heap.
        if (charSize != 4)
            throw new InvalidOperationException(
                $"liblouis.dll reporta widechar={charSize}B; o nosso P/Invoke assume 4B (uint32). " +
                $"É preciso uma build compatível ou ajustar a marshalling."
            );

        // Register log callback to a .NET logger; keep instance alive
        _logCallback = (level, message) => BrailleLog.Log($"[Liblouis:lvl{level}] {message}");

        // Registration happens only after the widechar check passes, so an incompatible build
        // never receives the callback.
        lou_registerLogCallback(_logCallback);
        lou_setLogLevel(0); // most verbose

        // Tell liblouis where to find its data directory.
        // The path is in Liblouis-style notation (forward slashes, no URI prefix).
        lou_setDataPath(tablesPath);
    }

    /// <summary>
    /// Translates UTF-16 text to braille cells. Returns one byte per cell (low byte of each output
    /// widechar). Empty input returns empty bytes.
    /// </summary>
    public byte[] Translate(string text)
    {
        // Both null and "" return an empty array without calling liblouis.
        if (string.IsNullOrEmpty(text))
            return Array.Empty<byte>();

        // lou_translateString in this DLL operates in widechar (4 bytes = UTF-32 code point).
        // C# strings are UTF-16 internally; surrogate pairs (code points > U+FFFF, e.g. 𝕚 mathematical
        // italic small i at U+1D55A) need to be combined into one int before we send them.
        var inCodePoints = new int[text.Length]; // worst case: one int per UTF-16 code unit
        // inLen counts code points, so it never exceeds text.Length. For example, "ab" followed by
        // one surrogate pair is 4 UTF-16 units but 3 code points.
        int inLen = 0;
        for (int i = 0; i < text.Length; i++)
        {
            // An unpaired surrogate is passed through as its raw value instead of reaching
            // ConvertToUtf32, which would throw.
            if (char.IsHighSurrogate(text[i]) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                inCodePoints[inLen++] = char.ConvertToUtf32(text[i], text[i + 1]);
                i++; // skip the low surrogate we just consumed
            }
            else
            {
                inCodePoints[inLen++] = text[i];
            }
        }

        // Output buffer: allow up to ~4 cells per input code unit, with a floor
        int max = Math.Max(64, inLen * 4);
        var outBuf = new int[max];

        // inLen and max are both in/out parameters. On return, max holds the number of cells
        // liblouis wrote.
        var ok = lou_translateString(_tableName, inCodePoints, ref inLen, outBuf, ref max, null, null, 0);
        // liblouis signals failure with 0. A failure is logged and becomes an empty result rather
        // than an exception.
        if (ok == 0)
        {
            BrailleLog.Log($"[Liblouis] lou_translateString falhou para tabela '{_tableName}'.");
            return Array.Empty<byte>();
        }

        var result = new byte[max];
        // With unicode.dis the cells lie in the U+2800 braille block, where the low byte is the
        // dot pattern.
        for (int oi = 0; oi < max; oi++)
            result[oi] = (byte)(outBuf[oi] & 0xFF);

        BrailleLog.Log($"[Liblouis] in='{text}' → cells({result.Length}): {BitConverter.ToString(result)}");
        return result;
    }
}
