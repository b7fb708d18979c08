/*
 * Backs the screen where stored library credentials are reviewed and forgotten. ReloadAsync must
 * be called to fill Items; it builds one LibraryAccountItem per available library, asking the
 * credential store about each library in turn whether a session exists. Forgetting takes two
 * steps. ForgetCredentials records the pending id and shows a confirmation overlay; then
 * ConfirmForgetAsync deletes the credentials and updates the row, or CancelForget discards the id.
 * While the overlay is visible, IsPageContentEnabled is false.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ZendeRio.Core.Interfaces;
using System;
using System.Collections.ObjectModel;
using ZendeRio.Core.Models;
using System.Linq;
using System.Threading.Tasks;

namespace ZendeRio.Application.ViewModels
{
    /// <summary>Item por biblioteca na tela de configurações de acesso.</summary>
    public partial class LibraryAccountItem : ObservableObject
    {
        private readonly ITranslationService _t;

        /// <summary>
        /// Changing this also raises change notifications for StatusText and AccessibleName, since
        /// both are computed from it; ConfirmForgetAsync relies on this to refresh a row in place.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(StatusText))]
        [NotifyPropertyChangedFor(nameof(AccessibleName))]
        private bool _hasCredentials;

        public LibraryInfo Info { get; }

        public LibraryAccountItem(LibraryInfo info, bool hasCredentials, ITranslationService t)
        {
            Info = info;
            HasCredentials = hasCredentials;
            _t = t;
        }

        /// <summary>Texto de status: "Com sessão" ou "Sem sessão" (traduzido).</summary>
        public string StatusText => HasCredentials
            ? _t.GetString("LibSettings_Status_HasSession")
            : _t.GetString("LibSettings_Status_NoSession");

        /// <summary>AutomationProperties.Name: "Nome da biblioteca, Status" (traduzido).</summary>
        public string AccessibleName => string.Format(_t.GetString("LibSettings_AccessibleRow"), Info.DisplayName, StatusText);
    }

    public partial class LibrariesSettingsViewModel : ObservableObject
    {
        private readonly ILibraryRegistry _registry;
        private readonly ILibraryCredentialStore _credentials;
        private readonly INavigationService _navigationService;
        private readonly ITtsService _ttsService;
        private readonly ITranslationService _translationService;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsPageContentEnabled))]
        private bool _isForgetConfirmVisible;
        [ObservableProperty] private string _forgetConfirmMessage = string.Empty;

        /// <summary>True quando não há overlay — bloqueia interação com a página de fundo via XAML binding.</summary>
        public bool IsPageContentEnabled => !IsForgetConfirmVisible;

        /// <summary>
        /// Id awaiting confirmation; it is set only by ForgetCredentials and cleared by both
        /// ConfirmForgetAsync and CancelForget, so a second confirm with no new request does
        /// nothing.
        /// </summary>
        private string? _pendingForgetId;

        public ObservableCollection<LibraryAccountItem> Items { get; }

        public LibrariesSettingsViewModel(
            ILibraryRegistry registry,
            ILibraryCredentialStore credentials,
            INavigationService navigationService,
            ITtsService ttsService,
            ITranslationService translationService)
        {
            _registry = registry;
            _credentials = credentials;
            _navigationService = navigationService;
            _ttsService = ttsService;
            _translationService = translationService;
            Items = new ObservableCollection<LibraryAccountItem>();
        }

        public async Task ReloadAsync()
        {
            // Items is cleared first and rows are appended as each store query completes, so the
            // list is briefly partial during a reload.
            Items.Clear();
            foreach (var lib in _registry.Available)
            {
                var hasCreds = await _credentials.HasCredentialsAsync(lib.Info.Id, CancellationToken.None);
                Items.Add(new LibraryAccountItem(lib.Info, hasCreds, _translationService));
            }
        }

        [RelayCommand]
        private void ForgetCredentials(string libraryId)
        {
            if (string.IsNullOrEmpty(libraryId)) return;
            // The display name comes from the loaded rows when one matches; if Items has no
            // matching id, for example before ReloadAsync has run, the raw id is shown instead.
            var nome = Items.FirstOrDefault(i => i.Info.Id == libraryId)?.Info.DisplayName ?? libraryId;

            _pendingForgetId = libraryId;
            ForgetConfirmMessage = string.Format(_translationService.GetString("LibSettings_Msg_ForgetConfirm"), nome);
            IsForgetConfirmVisible = true;
        }

        [RelayCommand]
        private async Task ConfirmForgetAsync()
        {
            // The overlay is hidden and the pending id is taken and cleared before any await, so a
            // repeated confirm sees null and returns.
            IsForgetConfirmVisible = false;
            var id = _pendingForgetId;
            _pendingForgetId = null;

            if (string.IsNullOrEmpty(id)) return;

            await _credentials.DeleteAsync(id, CancellationToken.None);
            var item = Items.FirstOrDefault(i => i.Info.Id == id);
            // Only the matching row's flag is set to false; the list is not rebuilt.
            if (item is not null) item.HasCredentials = false;

            var nome = item?.Info.DisplayName ?? id;
            // TTS
            var bgTask = Task.Run(() => _ttsService.SpeakAsync(string.Format(_translationService.GetString("LibSettings_TTS_CredsForgotten"), nome)));
        }

        [RelayCommand]
        private void CancelForget()
        {
            IsForgetConfirmVisible = false;
            _pendingForgetId = null;
        }

        [RelayCommand]
        private void GoBack() => _navigationService.NavigateTo("library_hub");
    }
}
