using CommunityToolkit.Mvvm.ComponentModel;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Application.ViewModels;

/// <summary>
/// ViewModel for the main dashboard. Acts as an orchestrator for scanning, OCR, TTS, and view navigation.
/// Handles page states and navigation between image view and text view.
/// </summary>
public partial class MainDashboardViewModel : ObservableObject
{
	/// <summary>
	/// A new page clears the word highlight (start -1, length 0) and reloads the OCR boxes for that
	/// page.
	/// </summary>
	partial void OnCurrentPageIndexChanged(int value)
	{
		HighlightWordStart = -1;
		HighlightWordLength = 0;
		HasImageHighlight = false;
		PrepareImageWordBoxes(value);
	}

	partial void OnIsBrailleConnectedChanged(bool value)
	{
		// When mute can no longer be toggled, audio is switched back on so the user is not left
		// silent.
		if (!CanToggleMute && IsMuted)
		{
			_ttsService.IsAudioEnabled = true;
			OnPropertyChanged(nameof(IsMuted));
			OnPropertyChanged(nameof(VolumeIconOpacity));
		}
	}

	partial void OnIsAiEnabledChanged(bool value)
	{
		// Changes made while the toggle is being loaded are not persisted.
		if (_isLoadingAiToggle) return;
		PersistAiToggleAsync(value);
	}
}
