/*
 * Drives the first screen, where the user picks an accessibility profile: either a built-in preset
 * chosen by a string key or a saved custom profile. The constructor sets the translated welcome
 * text and starts loading custom profiles without awaiting, so CustomProfiles fills in after
 * construction. Both selection commands end in ApplyProfileAndNavigate. It activates the profile,
 * copies the profile's audio setting to the TTS service, announces the choice in the background
 * and moves to the dashboard.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>
    /// Lightweight row for the custom-profile list; it carries only the id used to find the full
    /// profile again and the name to display.
    /// </summary>
    public class UserProfileViewModel
    {
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
    }

    /// <summary>Seleção inicial de perfil.</summary>
    public partial class InitialProfileViewModel : ObservableObject
    {
        private readonly ISettingsService _settingsService;
        private readonly INavigationService _navigationService;
        private readonly ITtsService _ttsService;
        private readonly IProfileService _profileService;
        private readonly ITranslationService _translationService;
        private readonly ILoggerService? _logger;

        [ObservableProperty] private string _welcomeMessage = string.Empty;
        [ObservableProperty] private bool _isUserListVisible;

        public ObservableCollection<UserProfileViewModel> CustomProfiles { get; } = new();

        public InitialProfileViewModel(
            ISettingsService settingsService,
            INavigationService navigationService,
            ITtsService ttsService,
            IProfileService profileService,
            ITranslationService translationService,
            ILoggerService? logger)
        {
            _settingsService = settingsService;
            _navigationService = navigationService;
            _ttsService = ttsService;
            _profileService = profileService;
            _translationService = translationService;
            _logger = logger;

            WelcomeMessage = _translationService.GetString("InitialProfile_Msg_Welcome");
            // The returned task is discarded, so the constructor returns before the profiles
            // arrive and the list starts out empty.
            _ = LoadCustomProfilesAsync();
        }

        private async Task LoadCustomProfilesAsync()
        {
            var profiles = await _profileService.GetProfilesAsync();
            CustomProfiles.Clear();
            // Factory presets are left out; only profiles with IsFactoryPreset set to false become
            // rows, and each row keeps just Id and Name.
            foreach (var custom in profiles.Where(x => !x.IsFactoryPreset))
            {
                CustomProfiles.Add(new UserProfileViewModel { Id = custom.Id, Name = custom.Name });
            }
        }

        [RelayCommand]
        private async Task SelectProfile(string profileType)
        {
            ProfileType targetPresetType;
            // Keys are compared in lower case, so "TDAH" and "tdah" both map to ProfileType.Tdah;
            // "imagem_real" and any unrecognised key fall through to ProfileType.ImagemReal.
            switch (profileType.ToLower())
            {
                case "tdah":
                    targetPresetType = ProfileType.Tdah;
                    break;
                case "tea":
                    targetPresetType = ProfileType.Tea;
                    break;
                case "dislexia":
                    targetPresetType = ProfileType.Dislexia;
                    break;
                case "baixa_visao":
                    targetPresetType = ProfileType.BaixaVisao;
                    break;
                case "cegueira":
                    targetPresetType = ProfileType.Cegueira;
                    break;
                case "imagem_real":
                default:
                    targetPresetType = ProfileType.ImagemReal;
                    break;
            }

            var preset = ProfilePresets.GetPreset(targetPresetType);
            
            // Aplica perfil e navega
            await ApplyProfileAndNavigate(preset);
        }

        [RelayCommand]
        private async Task SelectCustomProfile(UserProfileViewModel vm)
        {
            // A null row ends the command with no speech and no lookup.
            if (vm == null) return;

            _ = _ttsService.SpeakAsync(_translationService.GetString("InitialProfile_TTS_LoadingCustom"));

            // The profile list is fetched again instead of reusing the row, so a profile that is
            // no longer returned by the service is reported by speech instead of being applied.
            var profiles = await _profileService.GetProfilesAsync();
            var targetProfile = profiles.FirstOrDefault(p => p.Id == vm.Id);

            if (targetProfile != null)
            {
                await ApplyProfileAndNavigate(targetProfile);
            }
            else
            {
                await _ttsService.SpeakAsync(_translationService.GetString("InitialProfile_TTS_ProfileNotFound"));
            }
        }

        private async Task ApplyProfileAndNavigate(UserProfile profile)
        {
            // Define o perfil ativo
            await _profileService.SetActiveProfileAsync(profile);
            // The TTS service's audio switch is set from the profile right after activation and
            // before the announcement task is started.
            _ttsService.IsAudioEnabled = profile.IsAudioEnabled;

            // Anuncia ativação do perfil via TTS — fire-and-forget via Task.Run para UI ficar livre.
            // Falhas do TTS não podem propagar — o try/catch envolve a cadeia inteira.
            _ = System.Threading.Tasks.Task.Run(async () =>
            {
                try
                {
                    // Any speech still playing, such as the unawaited loading message from
                    // SelectCustomProfile, is stopped first so the confirmation replaces it.
                    _ttsService.Stop();
                    await _ttsService.SpeakAsync(string.Format(_translationService.GetString("InitialProfile_TTS_ProfileSelected"), profile.Name));
                }
                catch (System.Exception ex)
                {
                    _logger?.LogDebug($"Anúncio TTS do perfil selecionado falhou: {ex.Message}");
                }
            });

            // Navigation runs as soon as the background task is queued, without waiting for the
            // announcement to finish.
            _navigationService.NavigateTo("dashboard");
        }

        [RelayCommand]
        private void ToggleUserList()
        {
            IsUserListVisible = !IsUserListVisible;
        }

        [RelayCommand]
        private void CreateProfile()
        {
            // Navega para a tela de criação de perfil
            _navigationService.NavigateTo("settings", "create");
        }
    }
}
