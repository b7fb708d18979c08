/*
 * Builds the list of digital libraries shown on the hub and turns the user's choice into
 * navigation. The constructor copies the Info of each library that the registry exposes as
 * available into Libraries once, so later registry changes are not reflected. Selecting a library
 * looks it up again by id. It then starts a spoken announcement on a background task and navigates
 * to the browser with that id without waiting for the speech.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System.Collections.ObjectModel;
using System.Text;
using System.Threading.Tasks;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>Hub de bibliotecas digitais — lista todos os serviços gratuitos disponíveis.</summary>
    public partial class DigitalLibraryHubViewModel : ObservableObject
    {
        private readonly ILibraryRegistry _registry;
        private readonly INavigationService _navigationService;
        private readonly ITtsService _ttsService;
        private readonly ITranslationService _translationService;

        public ObservableCollection<LibraryInfo> Libraries { get; }

        public DigitalLibraryHubViewModel(ILibraryRegistry registry, INavigationService navigationService, ITtsService ttsService, ITranslationService translationService)
        {
            _registry = registry;
            _navigationService = navigationService;
            _ttsService = ttsService;
            _translationService = translationService;

            Libraries = new ObservableCollection<LibraryInfo>();
            foreach (var lib in _registry.Available)
                Libraries.Add(lib.Info);
        }

        [RelayCommand]
        private void SelectLibrary(string libraryId)
        {
            // A null or empty id, or an id the registry cannot resolve, ends the command silently,
            // with no speech and no navigation.
            if (string.IsNullOrEmpty(libraryId)) return;

            var lib = _registry.GetById(libraryId);
            if (lib is null) return;

            // TTS
            var bgTask = Task.Run(() => _ttsService.SpeakAsync(string.Format(_translationService.GetString("DigLib_TTS_OpeningLib"), lib.Info.DisplayName)));
            
            _navigationService.NavigateTo("library_browser", libraryId);
        }

        [RelayCommand]
        private void GoBack() => _navigationService.NavigateTo("dashboard");

        [RelayCommand]
        private void OpenSettings() => _navigationService.NavigateTo("library_settings");
    }
}
