using System.Text.Encodings.Web;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Models;
using System.Text.Json.Serialization.Metadata;

namespace ZendeRio.Infrastructure.Services
{
    internal partial class SettingsJsonContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
    {
        private static readonly global::System.Text.Json.JsonSerializerOptions s_defaultOptions = new global::System.Text.Json.JsonSerializerOptions();

        public static SettingsJsonContext Default { get; } = new SettingsJsonContext(new global::System.Text.Json.JsonSerializerOptions(s_defaultOptions));


        private static readonly global::System.Text.Json.JsonEncodedText PropName_BackgroundColor = global::System.Text.Json.JsonEncodedText.Encode("BackgroundColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TextColor = global::System.Text.Json.JsonEncodedText.Encode("TextColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsHighlightEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsHighlightEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HighlightOutlineColor = global::System.Text.Json.JsonEncodedText.Encode("HighlightOutlineColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_HighlightTextColor = global::System.Text.Json.JsonEncodedText.Encode("HighlightTextColor");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsEnabledInCycle = global::System.Text.Json.JsonEncodedText.Encode("IsEnabledInCycle");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_S = global::System.Text.Json.JsonEncodedText.Encode("S");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_L = global::System.Text.Json.JsonEncodedText.Encode("L");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_X = global::System.Text.Json.JsonEncodedText.Encode("X");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_Y = global::System.Text.Json.JsonEncodedText.Encode("Y");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_W = global::System.Text.Json.JsonEncodedText.Encode("W");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_H = global::System.Text.Json.JsonEncodedText.Encode("H");

        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsAudioEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsAudioEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsAiEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsAiEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TtsSpeed = global::System.Text.Json.JsonEncodedText.Encode("TtsSpeed");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TtsVoiceId = global::System.Text.Json.JsonEncodedText.Encode("TtsVoiceId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MenuVoiceId = global::System.Text.Json.JsonEncodedText.Encode("MenuVoiceId");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsTextRepetitionEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsTextRepetitionEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TextRepetitionCount = global::System.Text.Json.JsonEncodedText.Encode("TextRepetitionCount");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TextRepetitionGuideWord = global::System.Text.Json.JsonEncodedText.Encode("TextRepetitionGuideWord");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_TextRepetitionByWord = global::System.Text.Json.JsonEncodedText.Encode("TextRepetitionByWord");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsSyllabicReadingEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsSyllabicReadingEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SyllableDelay = global::System.Text.Json.JsonEncodedText.Encode("SyllableDelay");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_MinSyllablesForSplit = global::System.Text.Json.JsonEncodedText.Encode("MinSyllablesForSplit");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsWordDelayEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsWordDelayEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_WordDelay = global::System.Text.Json.JsonEncodedText.Encode("WordDelay");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsSentenceDelayEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsSentenceDelayEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_SentenceDelay = global::System.Text.Json.JsonEncodedText.Encode("SentenceDelay");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AppTheme = global::System.Text.Json.JsonEncodedText.Encode("AppTheme");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_DefaultSavePath = global::System.Text.Json.JsonEncodedText.Encode("DefaultSavePath");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_InkPrinterName = global::System.Text.Json.JsonEncodedText.Encode("InkPrinterName");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_OcrLanguage = global::System.Text.Json.JsonEncodedText.Encode("OcrLanguage");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AutoStartTtsAfterScan = global::System.Text.Json.JsonEncodedText.Encode("AutoStartTtsAfterScan");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_AutoSendToBrailleAfterScan = global::System.Text.Json.JsonEncodedText.Encode("AutoSendToBrailleAfterScan");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_DefaultPrinterName = global::System.Text.Json.JsonEncodedText.Encode("DefaultPrinterName");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsReferenceLineEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsReferenceLineEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ReferenceLineThickness = global::System.Text.Json.JsonEncodedText.Encode("ReferenceLineThickness");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainMode = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainMode");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsFocusCurtainEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsFocusCurtainEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainY = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainY");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainGapHeight = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainGapHeight");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainX = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainX");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainGapWidth = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainGapWidth");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainOpacity = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainOpacity");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainMaskStart = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainMaskStart");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FocusCurtainMaskEnd = global::System.Text.Json.JsonEncodedText.Encode("FocusCurtainMaskEnd");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ContrastProfileIndex = global::System.Text.Json.JsonEncodedText.Encode("ContrastProfileIndex");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ImageModeFilterIndex = global::System.Text.Json.JsonEncodedText.Encode("ImageModeFilterIndex");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ImageContrastProfileIndex = global::System.Text.Json.JsonEncodedText.Encode("ImageContrastProfileIndex");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ContrastCycle = global::System.Text.Json.JsonEncodedText.Encode("ContrastCycle");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_UiFontSizeScale = global::System.Text.Json.JsonEncodedText.Encode("UiFontSizeScale");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ReadingFontSize = global::System.Text.Json.JsonEncodedText.Encode("ReadingFontSize");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_FontFamily = global::System.Text.Json.JsonEncodedText.Encode("FontFamily");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsLineReadingEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsLineReadingEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LineSpacing = global::System.Text.Json.JsonEncodedText.Encode("LineSpacing");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_WordSpacing = global::System.Text.Json.JsonEncodedText.Encode("WordSpacing");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsBlockModeEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsBlockModeEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_WordsPerLine = global::System.Text.Json.JsonEncodedText.Encode("WordsPerLine");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_LinesPerBlock = global::System.Text.Json.JsonEncodedText.Encode("LinesPerBlock");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_NavigationUnit = global::System.Text.Json.JsonEncodedText.Encode("NavigationUnit");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsWordHighlightEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsWordHighlightEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BraillePagingMode = global::System.Text.Json.JsonEncodedText.Encode("BraillePagingMode");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BrailleLanguage = global::System.Text.Json.JsonEncodedText.Encode("BrailleLanguage");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_BrailleDotMode = global::System.Text.Json.JsonEncodedText.Encode("BrailleDotMode");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsVisualSpeedSyncedWithVoice = global::System.Text.Json.JsonEncodedText.Encode("IsVisualSpeedSyncedWithVoice");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_ManualVisualSpeed = global::System.Text.Json.JsonEncodedText.Encode("ManualVisualSpeed");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_IsGuideLineEnabled = global::System.Text.Json.JsonEncodedText.Encode("IsGuideLineEnabled");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_GuideLineMode = global::System.Text.Json.JsonEncodedText.Encode("GuideLineMode");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_GuideLineThickness = global::System.Text.Json.JsonEncodedText.Encode("GuideLineThickness");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_GuideLineVerticalPosition = global::System.Text.Json.JsonEncodedText.Encode("GuideLineVerticalPosition");
        private static readonly global::System.Text.Json.JsonEncodedText PropName_GuideLineColor = global::System.Text.Json.JsonEncodedText.Encode("GuideLineColor");
    }
}
