/*
 * Stores user settings as one JSON string under a fixed key in the persistence service, using the
 * source-generated SettingsJsonContext for both reading and writing. Loading never throws: an
 * empty stored value, a null deserialization result or any exception each yield a fresh
 * UserSettings, while a successfully read object is normalized and then migrated before being
 * returned. Saving serializes, writes, then raises SettingsChanged, and any failure along the way
 * is logged and swallowed.
 */
using System;
using System.Text.Json;
using System.Threading.Tasks;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly IPersistenceService _persistenceService;
        private readonly ILoggerService _logger;
        /// <summary>
        /// Both load and save go through this key, so changing it leaves previously saved settings
        /// unread.
        /// </summary>
        private const string SettingsKey = "UserSettings";

        /// <summary>Disparado depois de gravar as definições.</summary>
        public event EventHandler<UserSettings> SettingsChanged;

        public SettingsService(IPersistenceService persistenceService, ILoggerService logger)
        {
            _persistenceService = persistenceService;
            _logger = logger;
        }

        public async Task<UserSettings> LoadSettingsAsync()
        {
            var sw = PerfLog.BeginSection("SettingsService.LoadSettingsAsync");
            try
            {
                var json = await _persistenceService.GetSettingAsync(SettingsKey);
                // The emptiness test runs before the Length access, so a null stored value is
                // reported as EMPTY instead of being dereferenced.
                PerfLog.Mark("GetSettingAsync done (json " + (string.IsNullOrEmpty(json) ? "EMPTY" : json.Length + " bytes") + ")", sw);
                if (string.IsNullOrEmpty(json))
                {
                    PerfLog.EndSection("SettingsService.LoadSettingsAsync (defaults)", sw);
                    return new UserSettings();
                }

                var settings = JsonSerializer.Deserialize(json, SettingsJsonContext.Default.UserSettings);
                PerfLog.Mark("Json deserialized", sw);
                if (settings != null)
                {
                    // Normalization runs before migration on each non-null load.
                    settings.NormalizeFocusCurtainFractions();
                    settings.MigrateCurtainMasksIfNeeded();
                    PerfLog.EndSection("SettingsService.LoadSettingsAsync", sw);
                    return settings;
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("Falha ao carregar as definições; a usar valores por omissão.", ex);
            }
            // Reached when deserialization returns null or when any step above throws; the section
            // label keeps this apart from the empty-value path.
            PerfLog.EndSection("SettingsService.LoadSettingsAsync (fallback defaults)", sw);
            return new UserSettings();
        }

        public async Task SaveSettingsAsync(UserSettings settings)
        {
            try
            {
                var json = JsonSerializer.Serialize(settings, SettingsJsonContext.Default.UserSettings);
                await _persistenceService.SaveSettingAsync(SettingsKey, json);
                // Raised only after the write completes; because it sits inside the try, an
                // exception from a subscriber is also caught and logged as a save failure.
                SettingsChanged?.Invoke(this, settings);
            }
            catch (Exception ex)
            {
                _logger?.LogError("Falha ao gravar as definições do utilizador.", ex);
            }
        }
    }
}
