/*
 * Shows a paged manual over the sections from ManualContent and reads each one aloud through the
 * optional TTS service, with _index marking the current section. Open picks a start index from an
 * anchor, makes the control visible, refreshes the text and then speaks. Each navigation method
 * moves _index within bounds, then calls UpdateUi before ReadCurrent. Close hides the control and
 * stops speech. IsOpen guards Open and Close, so repeated calls have no effect.
 */
using ZendeRio.Core.Interfaces;
using ZendeRio.Help;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Windows.ApplicationModel.Resources;
using System.Collections.Generic;

namespace ZendeRio.Controls
{
    public sealed partial class ManualOverlay : UserControl
    {
        /// <summary>
        /// Every call on this field uses ?., so a null service leaves the overlay working but
        /// silent.
        /// </summary>
        private readonly ITtsService? _tts;
        private readonly IReadOnlyList<ManualSection> _sections = ManualContent.Sections;
        private readonly ResourceLoader _resourceLoader = new ResourceLoader();
        /// <summary>
        /// Navigation keeps this between 0 and _sections.Count - 1, and UpdateUi and ReadCurrent
        /// index _sections with it directly.
        /// </summary>
        private int _index = 0;

        public bool IsOpen { get; private set; }

        public ManualOverlay()
        {
            InitializeComponent();

            _tts = App.GetService<ITtsService>();

            // Hidden until opened.
            Visibility = Visibility.Collapsed;

            // Tooltips for the footer buttons.
            var loader = new ResourceLoader();
            ToolTipService.SetToolTip(BtnClose, loader.GetString("Manual_Btn_Close_Tooltip"));
        }

        // --- Public API -----------------------------------------------------

        // Opens the overlay at the given anchor; unknown or null anchors fall
        // back to the first section. Reads the lead-in when opening at the
        // first section.
        public void Open(string? anchor = null)
        {
            // A second Open while already open is ignored, so the current section and any speech
            // in progress are kept.
            if (IsOpen) return;
            IsOpen = true;
            _index = IndexForAnchor(anchor);
            Visibility = Visibility.Visible;
            UpdateUi();
            // Index 0 is reached both for the first section's anchor and for the fallback from a
            // null or unknown anchor. Either way, the lead-in resource string is spoken with the
            // first section's text filled into its placeholder.
            if (_index == 0)
            {
                Speak(string.Format(_resourceLoader.GetString("Manual_TTS_LeadIn"), _sections[_index].SpokenText));
            } else
            {
                ReadCurrent();
            }
        }

        private int IndexForAnchor(string? anchor)
        {
            if (string.IsNullOrEmpty(anchor)) return 0;
            for (int i = 0; i < _sections.Count; i++)
            {
                // Matching ignores case, and the first matching section wins.
                if (string.Equals(_sections[i].Anchor, anchor, System.StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return 0;
        }

        public void Close()
        {
            if (!IsOpen) return;
            IsOpen = false;
            Visibility = Visibility.Collapsed;
            // Speech is stopped here so it does not keep reading after the overlay is hidden.
            _tts?.Stop();
        }

        public void Next()
        {
            // At the last section Next returns early, without re-reading. Previous, First and Last
            // below likewise do nothing when already at their limit.
            if (_index >= _sections.Count - 1) return;
            _index++;
            UpdateUi();
            ReadCurrent();
        }

        public void Previous()
        {
            if (_index <= 0) return;
            _index--;
            UpdateUi();
            ReadCurrent();
        }

        public void First()
        {
            if (_index == 0) return;
            _index = 0;
            UpdateUi();
            ReadCurrent();
        }

        public void Last()
        {
            if (_index == _sections.Count - 1) return;
            _index = _sections.Count - 1;
            UpdateUi();
            ReadCurrent();
        }

        public void Repeat()
        {
            ReadCurrent();
        }

        public void TogglePauseReading()
        {
            _tts?.TogglePause();
        }

        // --- TTS + content --------------------------------------------------

        private void ReadCurrent()
        {
            Speak(_sections[_index].SpokenText);
        }

        // Interrupt any in-flight speech, then read the given text.
        private void Speak(string text)
        {
            // Stopping first makes the new text replace the current speech rather than follow it.
            _tts?.Stop();
            _tts?.SpeakAsync(text, false);
        }

        private void UpdateUi()
        {
            ManualSection section = _sections[_index];
            SectionTitle.Text = section.Number + ". " + section.Title;
            SectionBody.Text = section.Body;
            // The position is shown 1-based: index 2 of 10 sections displays "Secção 3 de 10".
            PositionText.Text = $"Secção {_index + 1} de {_sections.Count}";

            // Back to the top of the new section.
            BodyScroll.ChangeView(null, 0, null, true);
        }

        // --- Event handlers -------------------------------------------------

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
