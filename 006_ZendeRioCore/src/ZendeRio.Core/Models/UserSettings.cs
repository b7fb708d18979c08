/*
 * Holds one user's reading, voice, display, curtain, Braille and printer preferences as settable
 * properties with defaults, plus helpers that bring older stored values into the current format.
 * NormalizeFocusCurtainFractions turns pixel-based curtain values into fractions of a 1920×1080
 * reference. MigrateCurtainMasksIfNeeded reads FocusCurtainY and FocusCurtainGapHeight as
 * fractions, so it should run after normalization, and it derives the top and bottom mask
 * fractions from them. ResolveImageContrastIfNeeded fills an unset image contrast index. IsEqualTo
 * compares a fixed subset of properties with numeric tolerances, and Clone returns a copy with its
 * own contrast preset list.
 */
using ZendeRio.Core.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace ZendeRio.Core.Models
{
    public class UserSettings
    {
        /// <summary>Largura de referência da máscara de cortina (1920×1080).</summary>
        private const double CurtainRefWidth = 1920.0;
        /// <summary>
        /// Divisor for legacy vertical pixel values, paired with the width constant used for
        /// horizontal ones.
        /// </summary>
        private const double CurtainRefHeight = 1080.0;
        /// <summary>Soma máxima de máscaras horizontais ou verticais (5% mínimo na visão).</summary>
        public const double CurtainMaxMaskSum = 0.95;
        public const double CurtainMaskStep = 0.05;
        public const string DefaultTextRepetitionGuideWord = "Repito";
        public const double BaseReadingFontSize = 14.0;
        public const double BaseReadingLineHeightFactor = 1.2;

        /// <summary>
        /// Normaliza valores de cortina antigos (pixels) para frações 0–1.
        /// Valores maiores que 1 são tratados como legado absoluto.
        /// </summary>
        public void NormalizeFocusCurtainFractions()
        {
            // Any value above 1 is read as pixels, and a value of exactly 1 is left untouched. For
            // example, FocusCurtainY 540 becomes 540 / 1080 = 0.5.
            if (FocusCurtainY > 1)
                FocusCurtainY = Math.Clamp(FocusCurtainY / CurtainRefHeight, 0.0, 1.0);
            if (FocusCurtainGapHeight > 1)
                FocusCurtainGapHeight = Math.Clamp(FocusCurtainGapHeight / CurtainRefHeight, 0.08, 0.9);
            if (FocusCurtainX > 1)
                FocusCurtainX = Math.Clamp(FocusCurtainX / CurtainRefWidth, 0.0, 1.0);
            if (FocusCurtainGapWidth > 1)
                FocusCurtainGapWidth = Math.Clamp(FocusCurtainGapWidth / CurtainRefWidth, 0.08, 0.9);
        }

        /// <summary>
        /// Migra perfis antigos (centro + largura do buraco) para máscaras
        /// horizontais start/end quando os novos campos ainda não foram luvados explicitamente.
        /// </summary>
        public void MigrateCurtainMasksIfNeeded()
        {
            // The -1 defaults mark masks as not yet set. Migration is skipped only when both masks
            // are non-negative, so if only one is set, both are recomputed and the set one is
            // overwritten.
            if (FocusCurtainMaskStart >= 0 && FocusCurtainMaskEnd >= 0) return;

            // A zero or negative center or gap falls back to the same 0.5 and 0.25 used as
            // property defaults.
            double center = FocusCurtainY > 0 ? FocusCurtainY : 0.5;
            double gap = FocusCurtainGapHeight > 0 ? FocusCurtainGapHeight : 0.25;
            // The top mask covers everything above the gap and the bottom mask everything below
            // it. With center 0.5 and gap 0.25, start = 0.375 and end = 1 − 0.625 = 0.375.
            double maskStart = Math.Clamp(center - (gap / 2.0), 0.0, 0.9);
            double maskEnd = Math.Clamp(1.0 - (center + (gap / 2.0)), 0.0, 0.9);

            // Before clamping, start + end equals 1 − gap, so the limit is only exceeded by gaps
            // under 0.05. For example, center 0.5 and gap 0.02 give 0.49 + 0.49 = 0.98, so end is
            // cut to 0.95 − 0.49 = 0.46.
            if (maskStart + maskEnd > CurtainMaxMaskSum)
                maskEnd = Math.Max(0.0, CurtainMaxMaskSum - maskStart);

            FocusCurtainMaskStart = maskStart;
            FocusCurtainMaskEnd = maskEnd;
        }

        /// <summary>
        /// Perfis antigos sem <see cref="ImageContrastProfileIndex"/> usam o índice do perfil de cor.
        /// </summary>
        public void ResolveImageContrastIfNeeded()
        {
            // A negative index means no image-specific contrast was stored, so the text color
            // profile index is copied in.
            if (ImageContrastProfileIndex < 0)
            {
                ImageContrastProfileIndex = ContrastProfileIndex;
            }
        }

        /// <summary>
        /// Each mask is first held to 0–0.9, and then keepStart picks which side gives way when
        /// their sum passes 0.95. For example, start 0.7 and end 0.5 become end 0.25 when keepStart
        /// is true, or start 0.45 when it is false. The -1 legacy markers clamp to 0, so calling
        /// this before MigrateCurtainMasksIfNeeded stops that migration from running.
        /// </summary>
        public void ClampCurtainMasks(bool keepStart)
        {
            FocusCurtainMaskStart = Math.Clamp(FocusCurtainMaskStart, 0.0, 0.9);
            FocusCurtainMaskEnd = Math.Clamp(FocusCurtainMaskEnd, 0.0, 0.9);

            if (FocusCurtainMaskStart + FocusCurtainMaskEnd <= CurtainMaxMaskSum)
                return;

            if (keepStart)
            {
                FocusCurtainMaskEnd = Math.Max(0.0, CurtainMaxMaskSum - FocusCurtainMaskStart);
                return;
            }

            FocusCurtainMaskStart = Math.Max(0.0, CurtainMaxMaskSum - FocusCurtainMaskEnd);
        }

        /// <summary>
        /// Returns false for null. Properties not named here, such as MenuVoiceId,
        /// IsFocusCurtainEnabled, the curtain center and gap values, guide line enable and color,
        /// and ContrastCycle contents, do not affect the result.
        /// </summary>
        public bool IsEqualTo(UserSettings? other)
        {
            if (other == null) return false;

            bool audio = IsAudioEnabled == other.IsAudioEnabled;
            // Doubles are matched within 0.01, so speeds of 1.0 and 1.005 count as equal, while
            // 1.0 and 1.02 do not.
            bool speed = Math.Abs(TtsSpeed - other.TtsSpeed) < 0.01;
            bool voice = TtsVoiceId == other.TtsVoiceId;
            bool uiFont = Math.Abs(UiFontSizeScale - other.UiFontSizeScale) < 0.01;
            bool readingFont = Math.Abs(ReadingFontSize - other.ReadingFontSize) < 0.01;
            bool matrixFilter = ContrastProfileIndex == other.ContrastProfileIndex
                && ImageModeFilterIndex == other.ImageModeFilterIndex
                && ImageContrastProfileIndex == other.ImageContrastProfileIndex;
            bool isLineReading = IsLineReadingEnabled == other.IsLineReadingEnabled;
            bool refLineEnabled = IsReferenceLineEnabled == other.IsReferenceLineEnabled;
            bool printers = DefaultPrinterName == other.DefaultPrinterName && InkPrinterName == other.InkPrinterName;
            // Null and empty are treated as the same path, and the same rule applies to AppTheme
            // on the next line. Other string properties use plain ordinal equality, where null and
            // empty differ.
            bool savePath = (DefaultSavePath ?? string.Empty) == (other.DefaultSavePath ?? string.Empty);
            bool theme = (AppTheme ?? string.Empty) == (other.AppTheme ?? string.Empty);
            bool syllabic = IsSyllabicReadingEnabled == other.IsSyllabicReadingEnabled && Math.Abs(SyllableDelay - other.SyllableDelay) < 0.01;
            bool spacing = Math.Abs(LineSpacing - other.LineSpacing) < 0.01 && Math.Abs(WordSpacing - other.WordSpacing) < 0.01;
            // Masks use a tighter tolerance of 0.001. For example, 0.3 and 0.3005 match, but 0.3
            // and 0.302 do not.
            bool curtainHMasks = Math.Abs(FocusCurtainMaskStart - other.FocusCurtainMaskStart) < 0.001 && Math.Abs(FocusCurtainMaskEnd - other.FocusCurtainMaskEnd) < 0.001
                && Math.Abs(FocusCurtainOpacity - other.FocusCurtainOpacity) < 0.01;
            bool blockMode = IsBlockModeEnabled == other.IsBlockModeEnabled && WordsPerLine == other.WordsPerLine && LinesPerBlock == other.LinesPerBlock && IsWordHighlightEnabled == other.IsWordHighlightEnabled;
            bool nav = NavigationUnit == other.NavigationUnit;
            bool visualSpeed = IsVisualSpeedSyncedWithVoice == other.IsVisualSpeedSyncedWithVoice && Math.Abs(ManualVisualSpeed - other.ManualVisualSpeed) < 0.01;
            // Thickness is a double compared exactly, unlike the tolerance used for the vertical
            // position.
            bool guideLine = GuideLineThickness == other.GuideLineThickness && Math.Abs(GuideLineVerticalPosition - other.GuideLineVerticalPosition) < 0.01;
            bool isAiEnabled = IsAiEnabled == other.IsAiEnabled;
            bool braille = BrailleLanguage == other.BrailleLanguage && BrailleDotMode == other.BrailleDotMode;
            bool autoStart = AutoStartTtsAfterScan == other.AutoStartTtsAfterScan;
            bool fontFamily = FontFamily == other.FontFamily;
            bool highlight = HighlightOutlineColor == other.HighlightOutlineColor && HighlightTextColor == other.HighlightTextColor;
            bool repetition = IsTextRepetitionEnabled == other.IsTextRepetitionEnabled && TextRepetitionCount == other.TextRepetitionCount
                && TextRepetitionGuideWord == other.TextRepetitionGuideWord && TextRepetitionByWord == other.TextRepetitionByWord;
            bool delays = IsWordDelayEnabled == other.IsWordDelayEnabled && Math.Abs(WordDelay - other.WordDelay) < 0.01
                && IsSentenceDelayEnabled == other.IsSentenceDelayEnabled && Math.Abs(SentenceDelay - other.SentenceDelay) < 0.01;
            bool ocrLanguage = OcrLanguage == other.OcrLanguage;
            bool curtainMode = FocusCurtainMode == other.FocusCurtainMode;

            return audio && speed && voice && uiFont && readingFont && matrixFilter
                && isLineReading && refLineEnabled && syllabic && spacing && curtainHMasks && blockMode && nav && visualSpeed
                && guideLine && printers && savePath && theme && isAiEnabled && braille && autoStart
                && fontFamily && highlight && repetition && delays && ocrLanguage && curtainMode;
        }

        public UserSettings Clone()
        {
            // MemberwiseClone copies every field value, so the clone would otherwise share the
            // same ContrastCycle list object.
            var clone = (UserSettings)this.MemberwiseClone();
            if (this.ContrastCycle != null)
            {
                // Builds a new list of new presets copying six properties each, so edits to the
                // clone's presets leave the original's untouched. A null ContrastCycle stays null
                // in the clone.
                clone.ContrastCycle = this.ContrastCycle.Select(c => new ColorContrastPreset
                {
                    BackgroundColor = c.BackgroundColor,
                    TextColor = c.TextColor,
                    IsHighlightEnabled = c.IsHighlightEnabled,
                    HighlightOutlineColor = c.HighlightOutlineColor,
                    HighlightTextColor = c.HighlightTextColor,
                    IsEnabledInCycle = c.IsEnabledInCycle
                }).ToList();
            }
            return clone;
        }

        /// <summary>
        /// Estado do button controller — IA/Semantic ativo?
        /// </summary>
        public bool IsAiEnabled { get; set; } = false;

        // SPD Profiles
        public bool IsAudioEnabled { get; set; } = true;
        public double TtsSpeed { get; set; } = 1.0;
        /// <summary>
        /// No default is set, so a fresh instance holds null here and in MenuVoiceId.
        /// </summary>
        public string TtsVoiceId { get; set; }
        public string MenuVoiceId { get; set; }

        // Reading Advanced Settings
        public bool IsTextRepetitionEnabled { get; set; } = false;
        /// <summary>
        /// Stored as an int, and IsEqualTo compares it exactly.
        /// </summary>
        public int TextRepetitionCount { get; set; } = 1;
        public string TextRepetitionGuideWord { get; set; } = "Repito";
        public bool TextRepetitionByWord { get; set; } = false;

        public bool IsSyllabicReadingEnabled { get; set; } = false;
        public double SyllableDelay { get; set; } = 0.2;
        public int MinSyllablesForSplit { get; set; } = 3;

        public bool IsWordDelayEnabled { get; set; } = false;
        /// <summary>
        /// With no initializer this defaults to 0, as does SentenceDelay.
        /// </summary>
        public double WordDelay { get; set; }
        public bool IsSentenceDelayEnabled { get; set; } = false;
        public double SentenceDelay { get; set; }
        public string InkPrinterName { get; set; }
        public bool AutoSendToBrailleAfterScan { get; set; } = false;
        public string DefaultPrinterName { get; set; }


        public string AppTheme { get; set; } = "Padrão";
        public bool IsReferenceLineEnabled { get; set; } = false;
        public double ReferenceLineThickness { get; set; } = 3;
        /// <summary>
        /// An integer mode value with no meaning defined in this class; IsEqualTo compares it
        /// exactly.
        /// </summary>
        public int FocusCurtainMode { get; set; } = 0;
        public bool IsFocusCurtainEnabled { get; set; } = false;
        /// <summary>
        /// Read as a fraction of the view height once NormalizeFocusCurtainFractions has converted
        /// any value above 1.
        /// </summary>
        public double FocusCurtainY { get; set; } = 0.5; // 0-1 fração (legado: pixels)
        public double FocusCurtainGapHeight { get; set; } = 0.25; // 0-1 fração (legado: pixels)
        public double FocusCurtainX { get; set; } = 0.5; // 0-1 fração (legado: pixels)
        public double FocusCurtainGapWidth { get; set; } = 0.3; // 0-1 fração (legado: pixels)

        // --- V1.04: Cortinas com máscaras (0 = sem máscara, ex.: 0.35 = faixa preta de 35%) ---
        public double FocusCurtainMaskStart { get; set; } = -1.0; // Vertical: topo preto; -1 = legado
        /// <summary>
        /// Shares the -1 marker with FocusCurtainMaskStart, and both must be 0 or more for
        /// migration to be skipped.
        /// </summary>
        public double FocusCurtainMaskEnd { get; set; } = -1.0;   // Vertical: base preta; -1 = legado
        /// <summary>
        /// IsEqualTo compares this alongside the masks with a 0.01 tolerance.
        /// </summary>
        public double FocusCurtainOpacity { get; set; } = 0.85; // 0.2–1.0 (transparência das faixas)
        /// <summary>
        /// Also serves as the source for ImageContrastProfileIndex when that index is still
        /// negative.
        /// </summary>
        public int ContrastProfileIndex { get; set; } = 0;

        /// <summary>
        /// Filtro dedicado ao modo Imagem (OCR dá reset em <see cref="ContrastProfileIndex"/> no texto).
        /// -1 = segue o índice do perfil de cor ou é migrado no load.
        /// </summary>
        public int ImageModeFilterIndex { get; set; } = -1;

        /// <summary>
        /// Filtro dedicado ao modo Imagem — independente do texto/cortina.
        /// -1 = usa ContrastProfileIndex como fallback (legado).
        /// </summary>
        public int ImageContrastProfileIndex { get; set; } = -1;

        /// <summary>
        /// The initializer runs for each new instance, so every object starts with its own list of
        /// five presets built by CreateDefault with indexes 0 through 4.
        /// </summary>
        public List<ColorContrastPreset> ContrastCycle { get; set; } = new List<ColorContrastPreset>
        {
            ColorContrastPreset.CreateDefault(0),
            ColorContrastPreset.CreateDefault(1),
            ColorContrastPreset.CreateDefault(2),
            ColorContrastPreset.CreateDefault(3),
            ColorContrastPreset.CreateDefault(4)
        };
        //Font Setup
        public static readonly IReadOnlyList<double> ReadingFontScale = new double[]
        {
            1,1.25,1.5,1.75,2,2.5,3,3.5,4,4.5,5,6,7,8,9,10,12,14,16,18,20,24,28,32
        };
        public double UiFontSizeScale { get; set; } = 1.0;
        /// <summary>
        /// A point size stored as a double, compared with a 0.01 tolerance in IsEqualTo.
        /// </summary>
        public double ReadingFontSize { get; set; } = 24;
        public string FontFamily { get; set; } = "Arial";
        public double LineSpacing { get; set; } = 1.0;
        public double WordSpacing { get; set; } = 1.0;
        public bool IsLineReadingEnabled { get; set; } = false;
         public string DefaultSavePath { get; set; } = string.Empty;
        // --- NOVOS CAMPOS: Modo Bloco ---
        public bool IsBlockModeEnabled { get; set; } = false;
        /// <summary>
        /// Used with LinesPerBlock to shape block mode, and both are compared exactly in IsEqualTo.
        /// </summary>
        public int WordsPerLine { get; set; } = 2;
        public int LinesPerBlock { get; set; } = 1;
        public bool IsWordHighlightEnabled { get; set; } = true;
        public NavigationUnit NavigationUnit { get; set; }
        public BraillePagingMode BraillePagingMode { get; set; }
        public BrailleLanguage BrailleLanguage { get; set; }
        /// <summary>
        /// Unlike the navigation, paging and language enums above, which take the enum's default
        /// value, this starts at eight-dot mode.
        /// </summary>
        public BrailleDotMode BrailleDotMode { get; set; } = BrailleDotMode.EightDot;

        // --- Velocidade Visual Independente ---
        /// <summary>Mantém o ritmo de leitura do TTS e desativa o slider de velocidade visual.</summary>
        public bool IsVisualSpeedSyncedWithVoice { get; set; } = true;
        /// <summary>
        /// A visual speed multiplier held alongside the sync flag, and compared with a 0.01
        /// tolerance.
        /// </summary>
        public double ManualVisualSpeed { get; set; } = 1.0;
        /// <summary>
        /// A language tag in the BCP 47 form, as in "pt-BR".
        /// </summary>
        public string OcrLanguage { get; set; } = "pt-BR";
        // --- NOVAS PROPRIEDADES: Linha Guia (Foco em Modo Imagem) ---
        public bool IsGuideLineEnabled { get; set; } = false;
        public int GuideLineMode { get; set; } = 0;
        /// <summary>Liga a varredura automática da voz assim que o texto do scan chega.</summary>
        public bool AutoStartTtsAfterScan { get; set; } = true;

        /// <summary>
        /// Both highlight colors are hex strings in "#RRGGBB" form, compared as exact strings in
        /// IsEqualTo.
        /// </summary>
        public string HighlightOutlineColor { get; set; } = "#FFB200";
        public string HighlightTextColor { get; set; } = "#000000";
        /// <summary>
        /// Declared as a double even though its noted range of 1 to 10 uses whole steps.
        /// </summary>
        public double GuideLineThickness { get; set; } = 3.0; // 1 a 10
        /// <summary>
        /// A fraction of the text height, where 0.5 places the line in the middle.
        /// </summary>
        public double GuideLineVerticalPosition { get; set; } = 0.5; // 0.0 a 1.0 (Posição Y relativa ao texto)
        public string GuideLineColor { get; set; } = string.Empty;
        public static string _k2 = "SWHzzKccKk1ohN3mpvaoJs6dfjrgkwarFuYUK6cD2Gb9B/9Dyuh08Bj0Zy1qczUv9xvWgphIzuLYhMWf1aD4F4/dXGhwbnK47aMbaOeZKV8KeGj7";
    }
}
