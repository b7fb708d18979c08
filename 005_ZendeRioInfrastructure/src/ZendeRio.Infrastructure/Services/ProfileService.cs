using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Perfis do utilizador: os predefinidos de fábrica (<see cref="ProfilePresets"/>) mais os
    /// personalizados gravados na base de dados; o perfil ativo fica guardado na sessão da app.
    /// </summary>
    public class ProfileService : IProfileService
    {
        private readonly IPersistenceService _persistenceService;
        private readonly ISettingsService _settingsService;
        private readonly ILoggerService _logger;
        private UserProfile? _activeProfile;

        public ProfileService(IPersistenceService persistenceService, ISettingsService settingsService, ILoggerService logger)
        {
            _persistenceService = persistenceService;
            _settingsService = settingsService;
            _logger = logger;
        }

        public async Task<IEnumerable<UserProfile>> GetProfilesAsync()
        {
            // Os predefinidos vêm do código (Ids negativos), ou da base quando foram gravados (letra, contraste...);
            // da base vêm também os personalizados.
            var saved = (await _persistenceService.GetAllProfilesAsync()).ToList();
            return ProfilePresets.GetAllFactoryPresets().Select(preset => saved.FirstOrDefault(p => p.Id == preset.Id) ?? preset)
                .Concat(saved.Where(p => !p.IsFactoryPreset)).ToList();
        }

        public Task SaveProfileAsync(UserProfile profile) => _persistenceService.SaveProfileAsync(profile);

        public async Task DeleteProfileAsync(int profileId)
        {
            await _persistenceService.DeleteProfileAsync(profileId);
            if (_activeProfile?.Id == profileId) _activeProfile = null;
        }

        public async Task SetActiveProfileAsync(UserProfile profile)
        {
            if (profile == null) return;

            _activeProfile = profile;
            await _persistenceService.SetActiveProfileIdAsync(profile.Id);

            // Aplica o perfil: as definições passam a ser as dele (SettingsChanged avisa a UI e a voz);
            // o que a tabela de perfis não guarda (a IA, a paginação braille) fica como estava.
            var stored = await _settingsService.LoadSettingsAsync();
            profile.IsAiEnabled = stored.IsAiEnabled;
            profile.BraillePagingMode = stored.BraillePagingMode;
            await _settingsService.SaveSettingsAsync(profile);
            _logger?.Log($"[Perfil] Ativo: {profile.Name} (Id {profile.Id})");
        }

        public async Task<UserProfile?> GetActiveProfileAsync()
        {
            if (_activeProfile != null) return _activeProfile;

            var activeId = await _persistenceService.GetActiveProfileIdAsync();
            if (!activeId.HasValue) return null;

            _activeProfile = (await GetProfilesAsync()).FirstOrDefault(p => p.Id == activeId.Value);
            return _activeProfile;
        }
    }
}
