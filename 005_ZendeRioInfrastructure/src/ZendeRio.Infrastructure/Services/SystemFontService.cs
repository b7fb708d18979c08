/*
 * Lists installed font family names and answers case-insensitive membership checks, with both
 * public methods served from one lazily built snapshot. The first call to either method enumerates
 * fonts once under ExecutionAndPublication, so concurrent first callers share a single load, and
 * fonts installed afterwards are not seen by this instance. If enumeration fails, a warning is
 * logged and an empty list and set are cached, so every lookup then returns false.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;
using System.Linq;
using System.Threading;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Famílias de fontes instaladas, obtidas pela enumeração GDI (InstalledFontCollection),
    /// ordenadas por nome e guardadas em cache na primeira consulta.
    /// </summary>
    public sealed class SystemFontService : IFontService
    {
        private readonly ILoggerService _logger;
        private readonly Lazy<(IReadOnlyList<string> Families, HashSet<string> NameSet)> _cache;

        public SystemFontService(ILoggerService logger)
        {
            _logger = logger;
            _cache = new Lazy<(IReadOnlyList<string>, HashSet<string>)>(LoadFonts, LazyThreadSafetyMode.ExecutionAndPublication);
        }

        private (IReadOnlyList<string> Families, HashSet<string> NameSet) LoadFonts()
        {
            try
            {
                using var collection = new InstalledFontCollection();
                var names = collection.Families
                    .Select(f => f.Name)
                    .Where(n => !string.IsNullOrWhiteSpace(n))
                    .OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase)
                    .ToList();
                // The set compares ordinally ignoring case while the list is sorted by current
                // culture, so for example "arial" still matches a stored "Arial".
                var set = new HashSet<string>(names, StringComparer.OrdinalIgnoreCase);
                return (names, set);
            }
            catch (Exception ex)
            {
                _logger?.LogWarning("Enumeração de fontes (InstalledFontCollection) falhou: " + ex.Message);
                return (Array.Empty<string>(), new HashSet<string>(StringComparer.OrdinalIgnoreCase));
            }
        }

        public IReadOnlyList<string> GetInstalledFontFamilies() => _cache.Value.Families;

        public bool IsFontInstalled(string fontFamily)
        {
            // Null or blank names return false here without forcing the font enumeration.
            if (string.IsNullOrWhiteSpace(fontFamily)) return false;
            return _cache.Value.NameSet.Contains(fontFamily);
        }
    }
}
