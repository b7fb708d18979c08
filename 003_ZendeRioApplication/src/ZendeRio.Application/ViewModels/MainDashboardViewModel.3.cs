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
	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(HasText))]
	[NotifyPropertyChangedFor(nameof(HasContent))]
	[NotifyPropertyChangedFor(nameof(CanToggleView))]
	[NotifyPropertyChangedFor(nameof(NoTextVisible))]
	[NotifyPropertyChangedFor(nameof(IsTextViewActive))]
	[NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
	[NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
	[NotifyPropertyChangedFor(nameof(IsProcessingOverEmpty))]
	[NotifyPropertyChangedFor(nameof(IsProcessingOverText))]
	private global::System.String? _recognizedText;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(BlankWarningVisible))]
	[NotifyPropertyChangedFor(nameof(BlankWarningText))]
	[NotifyPropertyChangedFor(nameof(EmptyDocPromptVisible))]
	private global::System.Boolean _isLastDocumentBlank;

	[ObservableProperty]
	private global::System.String? _importedImagePath;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsTextViewActive))]
	private global::System.Boolean _isImageViewActive;

	[ObservableProperty]
	private global::System.Boolean _isGuideLineVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsGuideLineHorizontal))]
	[NotifyPropertyChangedFor(nameof(IsGuideLineVertical))]
	private global::System.Int32 _guideLineMode;

	[ObservableProperty]
	private global::System.Double _guideLineThickness;

	[ObservableProperty]
	private global::System.Double _guideLineVerticalPosition;

	[ObservableProperty]
	private global::System.String _guideLineColor;

	[ObservableProperty]
	private global::System.Int32 _focusCurtainMode;

	[ObservableProperty]
	private global::System.Double _focusCurtainMaskStart;

	[ObservableProperty]
	private global::System.Double _focusCurtainMaskEnd;

	[ObservableProperty]
	private global::System.Double _focusCurtainOpacity;

	[ObservableProperty]
	private global::System.Double _imageZoom;

	[ObservableProperty]
	private global::System.String _bookmarkOffsetsCsv;

	[ObservableProperty]
	private global::System.Int32 _bookmarkVersion;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isPrintModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isSaveModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isAddPageModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isNewScanConfirmModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isShareModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isChangeProfileConfirmModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isNewImportConfirmModalVisible;

	[ObservableProperty]
	[NotifyPropertyChangedFor(nameof(IsMainContentEnabled))]
	private global::System.Boolean _isPrinterSelectModalVisible;

	[ObservableProperty]
	private global::System.String _printerSelectModalTitle;

	[ObservableProperty]
	private global::System.String? _selectedPrinter;

	partial void OnCurrentPageIndexChanged(int value)
	{
		HighlightWordStart = -1;
		HighlightWordLength = 0;
		HasImageHighlight = false;
		PrepareImageWordBoxes(value);
	}

	partial void OnIsBrailleConnectedChanged(bool value)
	{
		if (!CanToggleMute && IsMuted)
		{
			_ttsService.IsAudioEnabled = true;
			OnPropertyChanged(nameof(IsMuted));
			OnPropertyChanged(nameof(VolumeIconOpacity));
		}
	}

	partial void OnIsAiEnabledChanged(bool value)
	{
		if (_isLoadingAiToggle) return;
		PersistAiToggleAsync(value);
	}
}
