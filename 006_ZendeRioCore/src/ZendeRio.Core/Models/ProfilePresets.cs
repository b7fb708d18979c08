/*
 * Builds the app's factory accessibility profiles: one UserProfile per ProfileType case, each
 * filled by an object initialiser with fixed fonts, colours, spacing, audio and reading-aid
 * settings. GetPresetInternal creates a new profile on every call. CreateDefaultCycle gives each
 * profile a five-entry contrast cycle that starts with its own colour scheme. GetPreset runs
 * MigrateCurtainMasksIfNeeded on the result before returning it, and GetAllFactoryPresets yields
 * the six presets through GetPreset, so both public methods hand out profiles that have passed the
 * same post-processing.
 */
using ZendeRio.Core.Enums;
using System.Collections.Generic;

namespace ZendeRio.Core.Models
{
    /// <summary>
    /// Holds no fields: every UserProfile and every cycle list is newly allocated per call, so
    /// changing a returned profile's own properties does not affect later calls.
    /// </summary>
    public static class ProfilePresets
    {
        /// <summary>
        /// Returns a list of exactly five entries: main at index 0, then
        /// ColorContrastPreset.CreateDefault(1) through CreateDefault(4). Every preset sets
        /// ContrastProfileIndex to 0, which is the position of main in this list.
        /// </summary>
        private static List<ColorContrastPreset> CreateDefaultCycle(ColorContrastPreset main)
        {
            var cycle = new List<ColorContrastPreset> { main };
            // i takes the values 1, 2, 3 and 4, so four defaults are appended and default 0 is
            // skipped because main holds that slot. For Imagem Real, main is CreateDefault(0)
            // itself, so its cycle is CreateDefault(0) through CreateDefault(4).
            for (int i = 1; i < 5; i++)
            {
                cycle.Add(ColorContrastPreset.CreateDefault(i));
            }
            return cycle;
        }

        public static UserProfile GetPreset(ProfileType type)
        {
            UserProfile preset = GetPresetInternal(type);
            // This step runs after construction, so it applies to every profile returned by the
            // public methods. Calling GetPresetInternal directly would skip it.
            preset.MigrateCurtainMasksIfNeeded();
            return preset;
        }

        /// <summary>
        /// Properties not named in an initialiser keep the defaults declared on UserProfile and
        /// UserSettings. For example, Tea, Dislexia and Baixa Visão leave FocusCurtainMaskStart,
        /// FocusCurtainMaskEnd and WordsPerLine at those defaults. The Ids are negative and
        /// distinct, from -1 to -6.
        /// </summary>
        private static UserProfile GetPresetInternal(ProfileType type)
        {
            switch (type)
            {
                // Tdah is the only case that sets the focus curtain and block mode to true, with
                // masks of 0.35 at both ends, 4 words per line and 2 lines per block. Its
                // profile-level highlight colours repeat those of the cycle's first entry; the two
                // are set separately, so an edit must change both.
                case ProfileType.Tdah:
                    return new UserProfile
                    {
                        Id = -1,
                        Name = "TDAH",
                        Type = ProfileType.Tdah,
                        IsFactoryPreset = true,
                        IsAudioEnabled = false,
                        AutoStartTtsAfterScan = false,
                        FontFamily = "Arial",
                        UiFontSizeScale = 1.0,
                        ReadingFontSize = 35,
                        AppTheme = "Padrão",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(new ColorContrastPreset
                        {
                            BackgroundColor = "#000000",
                            TextColor = "#FFFFFF",
                            IsHighlightEnabled = true,
                            HighlightOutlineColor = "#FFFF00",
                            HighlightTextColor = "#0000FF"
                        }),
                        HighlightOutlineColor = "#FFFF00",
                        HighlightTextColor = "#0000FF",
                        IsLineReadingEnabled = false,
                        LineSpacing = 2.0,
                        WordSpacing = 2.0,
                        IsFocusCurtainEnabled = true,
                        FocusCurtainMaskStart = 0.35,
                        FocusCurtainMaskEnd = 0.35,
                        IsGuideLineEnabled = false,
                        IsBlockModeEnabled = true,
                        WordsPerLine = 4,
                        LinesPerBlock = 2,
                        NavigationUnit = NavigationUnit.Palavra,
                        IsVisualSpeedSyncedWithVoice = true,
                        ManualVisualSpeed = 1.0,
                    };

                // Tea is the only case that sets IsVisualSpeedSyncedWithVoice to false. As in the
                // other cases, its HighlightOutlineColor and HighlightTextColor duplicate the
                // first cycle entry's values.
                case ProfileType.Tea:
                    return new UserProfile
                    {
                        Id = -2,
                        Name = "TEA",
                        Type = ProfileType.Tea,
                        IsFactoryPreset = true,
                        IsAudioEnabled = false,
                        AutoStartTtsAfterScan = false,
                        FontFamily = "Arial Black",
                        UiFontSizeScale = 1.0,
                        ReadingFontSize = 42,
                        AppTheme = "Padrão",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(new ColorContrastPreset
                        {
                            BackgroundColor = "#0000FF",
                            TextColor = "#FFFF00",
                            IsHighlightEnabled = true,
                            HighlightOutlineColor = "#000000",
                            HighlightTextColor = "#FFFF00"
                        }),
                        HighlightOutlineColor = "#000000",
                        HighlightTextColor = "#FFFF00",
                        IsLineReadingEnabled = true,
                        LineSpacing = 3.0,
                        WordSpacing = 3.0,
                        IsFocusCurtainEnabled = false,
                        IsGuideLineEnabled = false,
                        IsBlockModeEnabled = false,
                        NavigationUnit = NavigationUnit.Palavra,
                        IsVisualSpeedSyncedWithVoice = false,
                        ManualVisualSpeed = 1.0,
                    };

                // Dislexia is the only case that configures repetition, syllable splitting and
                // word delay: one repetition with guide word "Repito", a syllable delay of 0.2,
                // splitting from 3 syllables and a word delay of 1.0. It explicitly turns sentence
                // delay off.
                case ProfileType.Dislexia:
                    return new UserProfile
                    {
                        Id = -3,
                        Name = "Dislexia",
                        Type = ProfileType.Dislexia,
                        IsFactoryPreset = true,
                        IsAudioEnabled = true,
                        TtsSpeed = 1.0,
                        AutoStartTtsAfterScan = true,
                        IsTextRepetitionEnabled = true,
                        TextRepetitionCount = 1,
                        TextRepetitionGuideWord = "Repito",
                        TextRepetitionByWord = false,
                        IsSyllabicReadingEnabled = true,
                        SyllableDelay = 0.2,
                        MinSyllablesForSplit = 3,
                        IsWordDelayEnabled = true,
                        WordDelay = 1.0,
                        IsSentenceDelayEnabled = false,
                        FontFamily = "Comic Sans MS",
                        UiFontSizeScale = 1.0,
                        ReadingFontSize = 35,
                        AppTheme = "Padrão",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(new ColorContrastPreset
                        {
                            BackgroundColor = "#F5F5DC",
                            TextColor = "#000000",
                            IsHighlightEnabled = true,
                            HighlightOutlineColor = "#FFFF00",
                            HighlightTextColor = "#00008B"
                        }),
                        HighlightOutlineColor = "#FFFF00",
                        HighlightTextColor = "#00008B",
                        IsLineReadingEnabled = true,
                        LineSpacing = 2.0,
                        WordSpacing = 2.0,
                        IsFocusCurtainEnabled = false,
                        IsGuideLineEnabled = false,
                        IsBlockModeEnabled = false,
                        NavigationUnit = NavigationUnit.Palavra,
                        IsVisualSpeedSyncedWithVoice = true,
                        ManualVisualSpeed = 1.0,
                    };

                // Baixa Visão is the only case that changes UiFontSizeScale (1.5) and AppTheme
                // ("Alto Contraste"). It is also the only one that enables the guide and reference
                // lines, with GuideLineMode 1 and a thickness of 6 for both.
                case ProfileType.BaixaVisao:
                    return new UserProfile
                    {
                        Id = -4,
                        Name = "Baixa Visão",
                        Type = ProfileType.BaixaVisao,
                        IsFactoryPreset = true,
                        IsAudioEnabled = true,
                        TtsSpeed = 1.5,
                        AutoStartTtsAfterScan = true,
                        FontFamily = "Verdana",
                        UiFontSizeScale = 1.5,
                        ReadingFontSize = 56,
                        AppTheme = "Alto Contraste",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(new ColorContrastPreset
                        {
                            BackgroundColor = "#000000",
                            TextColor = "#FFFF00",
                            IsHighlightEnabled = true,
                            HighlightOutlineColor = "#FFFF00",
                            HighlightTextColor = "#0000FF"
                        }),
                        HighlightOutlineColor = "#FFFF00",
                        HighlightTextColor = "#0000FF",
                        IsLineReadingEnabled = false,
                        LineSpacing = 1.0,
                        WordSpacing = 1.0,
                        IsFocusCurtainEnabled = false,
                        IsGuideLineEnabled = true,
                        IsReferenceLineEnabled = true,
                        GuideLineMode = 1,
                        ReferenceLineThickness = 6,
                        GuideLineThickness = 6,
                        IsBlockModeEnabled = false,
                        NavigationUnit = NavigationUnit.Palavra,
                        IsVisualSpeedSyncedWithVoice = true,
                        ManualVisualSpeed = 1.0,
                    };

                // Cegueira turns highlighting off both in its cycle entry and through
                // IsWordHighlightEnabled. It sets no profile-level highlight colours, so those
                // keep their defaults, and it has the highest TtsSpeed of the presets (2.0).
                case ProfileType.Cegueira:
                    return new UserProfile
                    {
                        Id = -5,
                        Name = "Cegueira",
                        Type = ProfileType.Cegueira,
                        IsFactoryPreset = true,
                        IsAudioEnabled = true,
                        TtsSpeed = 2.0,
                        AutoStartTtsAfterScan = true,
                        FontFamily = "Arial",
                        UiFontSizeScale = 1.0,
                        ReadingFontSize = 14,
                        AppTheme = "Padrão",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(new ColorContrastPreset
                        {
                            BackgroundColor = "#FFFFFF",
                            TextColor = "#000000",
                            IsHighlightEnabled = false,
                        }),
                        IsLineReadingEnabled = false,
                        LineSpacing = 1.0,
                        WordSpacing = 1.0,
                        IsFocusCurtainEnabled = false,
                        IsGuideLineEnabled = false,
                        IsBlockModeEnabled = false,
                        IsWordHighlightEnabled = false,
                        NavigationUnit = NavigationUnit.Palavra,
                        IsVisualSpeedSyncedWithVoice = true,
                        ManualVisualSpeed = 1.0,
                    };

                // ImagemReal shares the default branch, so any ProfileType without its own case,
                // such as Customizado, also gets this profile. Its Type then reads ImagemReal
                // rather than the value that was requested.
                case ProfileType.ImagemReal:

                default:
                    // This case sets far fewer properties than the others: spacing, curtain, block
                    // mode, highlight colours and navigation all keep their defaults. Its reading
                    // font size of 31.5 is the only non-integer one.
                    return new UserProfile
                    {
                        Id = -6,
                        Name = "Imagem Real",
                        Type = ProfileType.ImagemReal,
                        IsFactoryPreset = true,
                        IsAudioEnabled = false,
                        FontFamily = "Arial",
                        UiFontSizeScale = 1.0,
                        ReadingFontSize = 31.5,
                        TtsSpeed = 1.0,
                        AutoStartTtsAfterScan = false,
                        AppTheme = "Padrão",
                        ContrastProfileIndex = 0,
                        ContrastCycle = CreateDefaultCycle(ColorContrastPreset.CreateDefault(0)),
                        IsReferenceLineEnabled = false,
                        IsGuideLineEnabled = false
                    };
            }
        }

        /// <summary>
        /// This is a lazy iterator: nothing is built until enumeration, and each pass calls
        /// GetPreset again. Enumerating twice therefore yields twelve distinct objects, and
        /// Customizado is never yielded.
        /// </summary>
        public static IEnumerable<UserProfile> GetAllFactoryPresets()
        {
            yield return GetPreset(ProfileType.Tdah);
            yield return GetPreset(ProfileType.Tea);
            yield return GetPreset(ProfileType.Dislexia);
            yield return GetPreset(ProfileType.BaixaVisao);
            yield return GetPreset(ProfileType.Cegueira);
            yield return GetPreset(ProfileType.ImagemReal);
        }
    }
}
