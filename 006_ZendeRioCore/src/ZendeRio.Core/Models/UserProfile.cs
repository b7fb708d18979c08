/*
 * Extends UserSettings with an identity (Id, Name, Type, IsFactoryPreset) so that a full settings
 * snapshot can be kept and selected as a named profile. Values flow in from a UserSettings source
 * in two ways: UpdateFromSettings overwrites an existing profile's settings in place and leaves
 * its identity alone, while FromSettings builds a new profile whose identity comes from the
 * caller's arguments. Both methods walk the same property list, so a setting added to UserSettings
 * must be added to both, or it will not travel into profiles. ProfilePresets builds its factory
 * profiles directly with object initialisers and uses neither method.
 */
using ZendeRio.Core.Enums;

namespace ZendeRio.Core.Models
{
    /// <summary>Perfil do usuário (acessibilidade)</summary>
    public class UserProfile : UserSettings
    {
        /// <summary>
        /// FromSettings never sets this, so a profile built there keeps 0 until the caller assigns
        /// an Id. The factory presets use -1 through -6.
        /// </summary>
        public int Id { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>
        /// This defaults to Customizado, and it is the value FromSettings compares against when
        /// deciding IsFactoryPreset.
        /// </summary>
        public ProfileType Type { get; set; } = ProfileType.Customizado;

        /// <summary>
        /// Every ProfilePresets entry sets this to true. UpdateFromSettings never touches it, so a
        /// preset keeps the flag after its settings are overwritten.
        /// </summary>
        public bool IsFactoryPreset { get; set; }

        /// <summary>
        /// Copia todas as configurações de acessibilidade e comportamento de <paramref name="settings"/>
        /// para este perfil, preservando os campos de identidade (Id, Name, Type, IsFactoryPreset).
        /// Use este método em vez de atribuir as propriedades uma a uma no ViewModel,
        /// evitando o padrão anti-DRY espalhado por múltiplos pontos do código.
        /// </summary>
        public void UpdateFromSettings(UserSettings settings)
        {
            // --- Áudio (TTS) ---
            IsAudioEnabled = settings.IsAudioEnabled;
            // Each assignment reads the same-named property of settings, so settings must not be
            // null; the first read would throw a NullReferenceException.
            TtsSpeed = settings.TtsSpeed;
            TtsVoiceId = settings.TtsVoiceId;
            OcrLanguage = settings.OcrLanguage;
            AutoStartTtsAfterScan = settings.AutoStartTtsAfterScan;
            AutoSendToBrailleAfterScan = settings.AutoSendToBrailleAfterScan;

            // --- Impressão ---
            DefaultPrinterName = settings.DefaultPrinterName;
            InkPrinterName = settings.InkPrinterName;

            // --- Interface ---
            DefaultSavePath = settings.DefaultSavePath;
            AppTheme = settings.AppTheme;
            // The reference-line and curtain-mode values are grouped under interface here, but
            // they are copied like every other setting, with no check on their range.
            IsReferenceLineEnabled = settings.IsReferenceLineEnabled;
            ReferenceLineThickness = settings.ReferenceLineThickness;
            FocusCurtainMode = settings.FocusCurtainMode;

            // --- Cortinas ---
            IsFocusCurtainEnabled = settings.IsFocusCurtainEnabled;
            FocusCurtainY = settings.FocusCurtainY;
            FocusCurtainGapHeight = settings.FocusCurtainGapHeight;
            FocusCurtainX = settings.FocusCurtainX;
            FocusCurtainGapWidth = settings.FocusCurtainGapWidth;
            FocusCurtainMaskStart = settings.FocusCurtainMaskStart;
            FocusCurtainMaskEnd = settings.FocusCurtainMaskEnd;
            FocusCurtainOpacity = settings.FocusCurtainOpacity;
            // ContrastProfileIndex is copied here and ContrastCycle only at the end. Both come
            // from the same settings object, so once the method returns, the index and the cycle
            // it is paired with share one source.
            ContrastProfileIndex = settings.ContrastProfileIndex;
            ImageModeFilterIndex = settings.ImageModeFilterIndex;
            ImageContrastProfileIndex = settings.ImageContrastProfileIndex;

            // --- Aparência ---
            UiFontSizeScale = settings.UiFontSizeScale;
            ReadingFontSize = settings.ReadingFontSize;
            FontFamily = settings.FontFamily;
            IsLineReadingEnabled = settings.IsLineReadingEnabled;
            HighlightOutlineColor = settings.HighlightOutlineColor;
            HighlightTextColor = settings.HighlightTextColor;
            MenuVoiceId = settings.MenuVoiceId;

            // --- Leitura Avançada ---
            IsTextRepetitionEnabled = settings.IsTextRepetitionEnabled;
            // The repetition, syllable and delay groups are copied whether or not their enable
            // flags are on. Values set for a disabled feature are therefore carried over too.
            TextRepetitionCount = settings.TextRepetitionCount;
            TextRepetitionGuideWord = settings.TextRepetitionGuideWord;
            TextRepetitionByWord = settings.TextRepetitionByWord;

            IsSyllabicReadingEnabled = settings.IsSyllabicReadingEnabled;
            SyllableDelay = settings.SyllableDelay;
            MinSyllablesForSplit = settings.MinSyllablesForSplit;

            IsWordDelayEnabled = settings.IsWordDelayEnabled;
            WordDelay = settings.WordDelay;
            IsSentenceDelayEnabled = settings.IsSentenceDelayEnabled;
            SentenceDelay = settings.SentenceDelay;

            LineSpacing = settings.LineSpacing;
            WordSpacing = settings.WordSpacing;

            // --- Modo Bloco ---
            IsBlockModeEnabled = settings.IsBlockModeEnabled;
            WordsPerLine = settings.WordsPerLine;
            LinesPerBlock = settings.LinesPerBlock;
            // IsWordHighlightEnabled is the flag the Cegueira preset switches off. Copying it here
            // replaces that choice with whatever settings holds.
            IsWordHighlightEnabled = settings.IsWordHighlightEnabled;
            NavigationUnit = settings.NavigationUnit;

            // --- Velocidade Visual ---
            IsVisualSpeedSyncedWithVoice = settings.IsVisualSpeedSyncedWithVoice;
            ManualVisualSpeed = settings.ManualVisualSpeed;

            // --- Linha Guia ---
            GuideLineMode = settings.GuideLineMode;
            GuideLineThickness = settings.GuideLineThickness;
            // No factory preset sets GuideLineVerticalPosition or GuideLineColor, so a preset
            // updated through this method takes them from settings instead of keeping its
            // defaults.
            GuideLineVerticalPosition = settings.GuideLineVerticalPosition;
            GuideLineColor = settings.GuideLineColor;

            // --- Braille ---
            BrailleLanguage = settings.BrailleLanguage;
            BrailleDotMode = settings.BrailleDotMode;

            // --- Contraste ---
            ContrastCycle = settings.ContrastCycle;
        }

        /// <summary>
        /// Cria um novo UserProfile a partir das configurações do usuário,
        /// com nome e tipo definidos pelo chamador.
        /// </summary>
        public static UserProfile FromSettings(UserSettings settings, string name, ProfileType type)
        {
            // Name and Type come from the arguments and Id stays 0. IsFactoryPreset is true for
            // every type except Customizado: FromSettings(s, "X", ProfileType.Tea) gives true,
            // while ProfileType.Customizado gives false. The property list below mirrors
            // UpdateFromSettings one for one, and a setting left out of it keeps the new object's
            // default.
            return new UserProfile
            {
                Name = name,
                Type = type,
                IsFactoryPreset = type != ProfileType.Customizado,

                IsAudioEnabled = settings.IsAudioEnabled,
                TtsSpeed = settings.TtsSpeed,
                TtsVoiceId = settings.TtsVoiceId,
                OcrLanguage = settings.OcrLanguage,
                AutoStartTtsAfterScan = settings.AutoStartTtsAfterScan,
                AutoSendToBrailleAfterScan = settings.AutoSendToBrailleAfterScan,
                DefaultPrinterName = settings.DefaultPrinterName,
                InkPrinterName = settings.InkPrinterName,
                DefaultSavePath = settings.DefaultSavePath,
                AppTheme = settings.AppTheme,
                IsReferenceLineEnabled = settings.IsReferenceLineEnabled,
                ReferenceLineThickness = settings.ReferenceLineThickness,
                FocusCurtainMode = settings.FocusCurtainMode,
                IsFocusCurtainEnabled = settings.IsFocusCurtainEnabled,
                FocusCurtainY = settings.FocusCurtainY,
                FocusCurtainGapHeight = settings.FocusCurtainGapHeight,
                FocusCurtainX = settings.FocusCurtainX,
                FocusCurtainGapWidth = settings.FocusCurtainGapWidth,
                FocusCurtainMaskStart = settings.FocusCurtainMaskStart,
                FocusCurtainMaskEnd = settings.FocusCurtainMaskEnd,
                FocusCurtainOpacity = settings.FocusCurtainOpacity,
                ContrastProfileIndex = settings.ContrastProfileIndex,
                ImageModeFilterIndex = settings.ImageModeFilterIndex,
                ImageContrastProfileIndex = settings.ImageContrastProfileIndex,
                UiFontSizeScale = settings.UiFontSizeScale,
                ReadingFontSize = settings.ReadingFontSize,
                FontFamily = settings.FontFamily,
                IsLineReadingEnabled = settings.IsLineReadingEnabled,
                HighlightOutlineColor = settings.HighlightOutlineColor,
                HighlightTextColor = settings.HighlightTextColor,
                MenuVoiceId = settings.MenuVoiceId,
                IsTextRepetitionEnabled = settings.IsTextRepetitionEnabled,
                TextRepetitionCount = settings.TextRepetitionCount,
                TextRepetitionGuideWord = settings.TextRepetitionGuideWord,
                TextRepetitionByWord = settings.TextRepetitionByWord,
                IsSyllabicReadingEnabled = settings.IsSyllabicReadingEnabled,
                SyllableDelay = settings.SyllableDelay,
                MinSyllablesForSplit = settings.MinSyllablesForSplit,
                IsWordDelayEnabled = settings.IsWordDelayEnabled,
                WordDelay = settings.WordDelay,
                IsSentenceDelayEnabled = settings.IsSentenceDelayEnabled,
                SentenceDelay = settings.SentenceDelay,
                LineSpacing = settings.LineSpacing,
                WordSpacing = settings.WordSpacing,
                IsBlockModeEnabled = settings.IsBlockModeEnabled,
                WordsPerLine = settings.WordsPerLine,
                LinesPerBlock = settings.LinesPerBlock,
                IsWordHighlightEnabled = settings.IsWordHighlightEnabled,
                NavigationUnit = settings.NavigationUnit,
                IsVisualSpeedSyncedWithVoice = settings.IsVisualSpeedSyncedWithVoice,
                ManualVisualSpeed = settings.ManualVisualSpeed,
                GuideLineMode = settings.GuideLineMode,
                GuideLineThickness = settings.GuideLineThickness,
                GuideLineVerticalPosition = settings.GuideLineVerticalPosition,
                GuideLineColor = settings.GuideLineColor,
                BrailleLanguage = settings.BrailleLanguage,
                BrailleDotMode = settings.BrailleDotMode,
                ContrastCycle = settings.ContrastCycle,
            };
        }
    }
}
