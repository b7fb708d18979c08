/*
 * Handles the session document's output (share, save, print) and drives spoken reading: where it
 * pauses, where it resumes, unit and bookmark navigation, the sentence-repetition playlist, and
 * chunked continuous reading. Reading is started by ResumeReadingFromStateAsync, ShowPageAsync,
 * StartSentencePlaylistAsync or NavigateToAdjacentBookmarkAsync, and each of these speaks only one
 * piece. OnTtsSpeechCompleted then chains the next piece: another playlist entry, the next chunk,
 * or the next page. The shared fields are _isContinuousReadingActive, _continuousReadingPageIndex,
 * _currentSynthesisOffset, _isPageTransitionPending, _isChunkChaining, the playlist fields,
 * _isUnitSpeechActive and _navCursor. The interrupting paths clear these together so that the
 * completion handler stops chaining.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using ZendeRio.Core.Models;
using ZendeRio.Core.Enums;
using ZendeRio.Core.Interfaces;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace ZendeRio.Application.ViewModels
{
    public partial class MainDashboardViewModel : ObservableObject
    {
        // Bloqueia operações na janela principal enquanto algum modal está aberto
        public bool IsMainContentEnabled => !IsPrintModalVisible && !IsSaveModalVisible && !IsAddPageModalVisible && !IsNewScanConfirmModalVisible && !IsShareModalVisible && !IsChangeProfileConfirmModalVisible && !IsNewImportConfirmModalVisible && !IsPrinterSelectModalVisible;

        // Commands para o modal de Partilha
        [RelayCommand] private void OpenShareModal() => IsShareModalVisible = true;
        [RelayCommand] private void CloseShareModal() => IsShareModalVisible = false;
        
        [RelayCommand]
        private async Task ShareAsTxt()
        {
            // Text sharing needs recognized text, and the modal closes before any file work so the
            // spoken feedback is heard over the main window.
            if (!HasText) return;
            IsShareModalVisible = false;

            try
            {
                // A fixed name in the temp folder, so each TXT share overwrites the file from the
                // previous share.
                var tempPath = Path.Combine(Path.GetTempPath(), "Documento_ZendeRio.txt");
                // Pages are joined with a blank line between them; pages "A" and "B" give
                // "A\r\n\r\nB". A null PageText is joined as an empty string.
                var fullText = string.Join("\r\n\r\n", SessionPages.Select(p => p.PageText));
                await File.WriteAllTextAsync(tempPath, fullText);
                // The window handle is passed so the share UI can attach to the main window. The
                // spoken confirmation only follows once ShareFile has returned.
                _shareService.ShareFile("Documento Leia Fácil", tempPath, WindowHandle);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ShareTxtOpening"), true);
            }
            catch (Exception ex)
            {
                // Failures are logged and announced by voice, not rethrown, so the command always
                // finishes normally.
                _logger.LogError("[Share TXT] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ShareTxtError"), true);
            }
        }

        [RelayCommand]
        private async Task ShareAsPdf()
        {
            // PDF sharing is gated on HasContent, while TXT and audio sharing require HasText.
            if (!HasContent) return;
            IsShareModalVisible = false;

            try
            {
                var tempPath = Path.Combine(Path.GetTempPath(), "Documento_ZendeRio.pdf");
                StatusMessage = _translationService.GetString("Dashboard_Status_ShareGenPdf");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SharePdfPreparing"), true);
                // With no active profile the OCR language is passed as null.
                await _pdfService.CreateSearchablePdfAsync(SessionPages, tempPath, ActiveProfile?.OcrLanguage);
                _shareService.ShareFile("Documento Leia Fácil", tempPath, WindowHandle);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SharePdfOpening"), true);
            }
            catch (Exception ex)
            {
                _logger.LogError("[Share PDF] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SharePdfError"), true);
            }
            finally
            {
                // The status text drives the loader, so it is cleared on success and on failure
                // alike.
                StatusMessage = "";
            }
        }

        [RelayCommand]
        private async Task ShareAsAudio()
        {
            if (!HasText) return;
            IsShareModalVisible = false;

            try
            {
                // Same fixed-temp-name rule as the TXT share; each audio share replaces the last
                // MP3.
                var tempPath = Path.Combine(Path.GetTempPath(), "Audio_ZendeRio.mp3");
                StatusMessage = _translationService.GetString("Dashboard_Status_ShareGenAudio");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ShareAudioPreparing"), true);
                var fullText = string.Join("\r\n\r\n", SessionPages.Select(p => p.PageText));
                // The whole document is synthesized into one file in a single call, using the same
                // page join as the TXT share.
                await _ttsService.SaveAudioToFileAsync(fullText, tempPath);
                _shareService.ShareFile("Áudio Leia Fácil", tempPath, WindowHandle);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ShareAudioOpening"), true);
            }
            catch (Exception ex)
            {
                _logger.LogError("[Share Audio] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ShareAudioError"), true);
            }
            finally
            {
                StatusMessage = "";
            }
        }

        // Guarda o ponto de leitura atual (se estiver a ler) e para a fala.
        public void CaptureReadingResumePoint()
        {
            // A resume point is kept only when something was actually being read; otherwise any
            // older point is discarded. A negative last-word start becomes 0.
            if (IsLineReadingActive || _isContinuousReadingActive)
                _navResumeState = new AddPageResumeState(IsLineReadingActive, CurrentPageIndex, Math.Max(0, _lastSpokenWordStart));
            else
                _navResumeState = null;

            // Stop failures are swallowed so the resets below still run.
            try { _ttsService.Stop(); } catch { }

            // These resets keep OnTtsSpeechCompleted from chaining a new chunk or playlist entry
            // after the stop. Resetting _isChunkChaining to 0 lets the next completion event
            // through.
            _isContinuousReadingActive = false;
            Interlocked.Exchange(ref _isChunkChaining, 0);
            _isPageTransitionPending = false;
            ClearPlaylist();
        }

        [RelayCommand]
        private async Task TogglePlayPause()
        {
            // Depois de falar uma unidade de navegação, retoma a leitura do ponto guardado.
            if (_isUnitSpeechActive)
            {
                // After a unit was spoken, _navResumeState is dropped. The resume below then
                // rebuilds its state from _lastSpokenWordStart, which the word events left at the
                // unit just heard.
                _isUnitSpeechActive = false;
                _navResumeState = null;
                await ResumeReadingFromSavedPointAsync();
                return;
            }

            // Mid-reading, play/pause only pauses or unpauses the loaded speech; nothing is
            // restarted.
            if (_ttsService.IsReadingLoaded)
            {
                _ttsService.TogglePause();
                return;
            }

            // Nothing loaded: start reading again from the saved point, or from the last spoken
            // word.
            await ResumeReadingFromSavedPointAsync();
        }

        [RelayCommand]
        private void PauseForBrailleNavigation(int offsetInPage)
        {
            if (!HasText || SessionPages.Count == 0) return;

            // Unlike CaptureReadingResumePoint, this always stores a point, at the offset given by
            // the braille display and not at the last spoken word.
            _navResumeState = new AddPageResumeState(IsLineReadingActive, CurrentPageIndex, Math.Max(0, offsetInPage));
            _isUnitSpeechActive = false;

            try { _ttsService.Stop(); } catch { }

            _isContinuousReadingActive = false;
            Interlocked.Exchange(ref _isChunkChaining, 0);
            _isPageTransitionPending = false;
            ClearPlaylist();
        }

        // Tecla de encaminhamento da linha braille: lê a partir desse carácter da página.
        [RelayCommand]
        private async Task StartReadingAtOffset(int offsetInPage)
        {
            // Reading starts on the current page at the given character offset. ShowPageAsync
            // first resets the reading state, then resumes from the offset.
            if (!HasText || SessionPages.Count == 0) return;

            _navResumeState = null;
            _isUnitSpeechActive = false;
            await ShowPageAsync(CurrentPageIndex, Math.Max(0, offsetInPage));
        }

        private async Task ResumeReadingFromSavedPointAsync()
        {
            if (!HasText || SessionPages.Count == 0) return;

            // With no saved point, the fallback is the current page and mode at the last spoken
            // word, clamped to 0.
            var state = _navResumeState ?? new AddPageResumeState(IsLineReadingActive, CurrentPageIndex, Math.Max(0, _lastSpokenWordStart));
            // Cleared before resuming so a saved point is used at most once.
            _navResumeState = null;
            await ResumeReadingFromStateAsync(state);
        }

        // Modal "Adicionar página" (Braille invertida): permite escolher entre novo scan e
        // importar um PDF/imagem — sem ir a outra janela e perder o lugar. Ao fechar (ou ao
        // concluir), a leitura continua exatamente de onde foi suspensa.
        [RelayCommand]
        private void OpenAddPageModal()
        {
            // Stored in _addPageResumeState, separate from _navResumeState, so a braille or
            // navigation pause while the modal flow runs cannot overwrite it.
            if (IsLineReadingActive || _isContinuousReadingActive)
                _addPageResumeState = new AddPageResumeState(IsLineReadingActive, CurrentPageIndex, Math.Max(0, _lastSpokenWordStart));
            else
                _addPageResumeState = null;

            // Same teardown as CaptureReadingResumePoint, so no chunk chains on while the modal is
            // open.
            _ttsService.Stop();
            _isContinuousReadingActive = false;
            Interlocked.Exchange(ref _isChunkChaining, 0);
            _isPageTransitionPending = false;
            ClearPlaylist();
            IsAddPageModalVisible = true;
        }

        [RelayCommand]
        private async Task CloseAddPageModal()
        {
            // Closing without adding anything still resumes reading from the stored point.
            IsAddPageModalVisible = false;
            await ResumeFromAddPageStateAsync();
        }

        [RelayCommand]
        private async Task AddPageScan()
        {
            // The modal is hidden before scanning. The finally block resumes reading even when the
            // scan throws, and the exception still propagates afterwards.
            IsAddPageModalVisible = false;
            try
            {
                // The scan only runs if a scanner is reported available; either way reading
                // resumes.
                if (await EnsureScannerAvailableAsync())
                    await PerformActualScan();
            }
            finally
            {
                await ResumeFromAddPageStateAsync();
            }
        }

        [RelayCommand]
        private async Task AddPageImport()
        {
            IsAddPageModalVisible = false;
            try
            {
                // After the import, with or without an error, the finally block resumes reading.
                await OpenImport();
            }
            finally
            {
                await ResumeFromAddPageStateAsync();
            }
        }

        private async Task ResumeFromAddPageStateAsync()
        {
            // The state is read and cleared before use, so it is resumed only once even if two
            // closing paths run.
            var state = _addPageResumeState;
            _addPageResumeState = null;
            if (state is null) return;

            await ResumeReadingFromStateAsync(state);
        }

        private async Task ResumeReadingFromStateAsync(AddPageResumeState state)
        {
            try
            {
                // The page may no longer exist (the page count changed since capture); the resume
                // is then dropped silently.
                if (state.PageIndex < 0 || state.PageIndex >= SessionPages.Count) return;

                CurrentPageIndex = state.PageIndex;
                string pageText = SessionPages[state.PageIndex].PageText ?? string.Empty;
                // The offset is clamped to the page; an offset of 500 on a 300-character page
                // becomes 300 and is treated as the end of the page.
                int offset = Math.Clamp(state.OffsetWithinPage, 0, pageText.Length);

                try { _ttsService.Stop(); } catch { }

                // At the end of the page, or with only whitespace left, reading moves to the start
                // of the next page. It stops on the last page or when the next page has no text.
                if (offset >= pageText.Length || string.IsNullOrWhiteSpace(pageText.Substring(offset)))
                {
                    // Fim da página: continua no início da seguinte, se tiver texto.
                    if (state.PageIndex >= SessionPages.Count - 1) return;

                    // This changes CurrentPageIndex, so the line-mode branch below sees a
                    // different page and rebuilds the word segments.
                    CurrentPageIndex = state.PageIndex + 1;
                    offset = 0;
                    pageText = SessionPages[CurrentPageIndex].PageText ?? string.Empty;
                    if (string.IsNullOrWhiteSpace(pageText)) return;
                }

                // The mode that was active at capture is restored; line reading switches the
                // active mode back to Line if it has changed.
                if (state.WasLineReading)
                {
                    if (!IsLineReadingActive)
                        ActiveReadingMode = ReadingMode.Line;

                    // Segments are rebuilt only if the page moved or none exist, so a resume on
                    // the same page keeps its segments.
                    if (CurrentPageIndex != state.PageIndex || WordSegments.Count == 0)
                        PrepareWordSegments(pageText, CurrentPageIndex);

                    // The old highlight is cleared on the UI thread before speech starts, so no
                    // stale word stays marked.
                    _dispatcherService.RunOnUIThread(() =>
                    {
                        foreach (var segment in WordSegments)
                            segment.IsActive = false;
                        ActiveWordIndex = -1;
                    });

                    // The chaining guard is reset so completion events from the new chunks are
                    // handled.
                    Interlocked.Exchange(ref _isChunkChaining, 0);
                    _isPageTransitionPending = false;
                    await StartLineReadingFromOffsetAsync(offset);
                    return;
                }

                // With text repetition on, reading continues as a sentence playlist from the
                // sentence that contains the offset.
                if (IsTextRepetitionEffective())
                {
                    ClearPlaylist();
                    await StartSentencePlaylistAsync(offset);
                    return;
                }

                // Nothing left to say from this offset.
                if (string.IsNullOrWhiteSpace(pageText.Substring(offset))) return;

                // Continuous reading is armed, then only the first chunk is spoken;
                // OnTtsSpeechCompleted speaks the following chunks.
                _continuousReadingPageIndex = CurrentPageIndex;
                _isContinuousReadingActive = true;
                _lastSpokenWordStart = offset;
                _currentSynthesisOffset = offset;
                await SpeakNextNormalChunkAsync();
            }
            catch (Exception ex)
            {
                // Resume failures are only logged; the UI stays where it is.
                _logger.LogError("[ResumeAddPage] Falha ao retomar leitura.", ex);
            }
        }

        [RelayCommand] private void OpenPrintModal() => IsPrintModalVisible = true;
        [RelayCommand] private void ClosePrintModal() => IsPrintModalVisible = false;

        // Modal de Salvar
        [RelayCommand] private void OpenSaveModal() => IsSaveModalVisible = true;
        [RelayCommand] private void CloseSaveModal() 
        {
            // Closing the save modal this way also abandons a pending save-and-exit.
            IsSaveModalVisible = false;
            _isExitPendingAfterSave = false; // Sair cancela o salvamento + fechamento do app prometido ao utilizador
        }

        // Salvar e fechar: grava o documento e só então fecha a aplicação.
        [RelayCommand]
        private void SaveBeforeExit()
        {
            // The flag is set before the modal opens. Each export command then reports its outcome
            // to FinishPendingExitAsync, which is what closes the app.
            _isExitPendingAfterSave = true;
            IsSaveModalVisible = true;
        }

        private async Task FinishPendingExitAsync(bool saved)
        {
            // No effect unless a save-and-exit is pending; plain exports leave the app running.
            if (!_isExitPendingAfterSave) return;
            // Cleared before anything else so only one exit can follow from a single request.
            _isExitPendingAfterSave = false;
            if (!saved) return; // salvamento cancelado: a aplicação não fecha

            await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ExitAfterSave"), true);
            // A fixed 2.5 s pause comes before ExitApp.
            await Task.Delay(2500);
            _dispatcherService.ExitApp();
        }

        // Ações de Off-line de arquivo em PDF / TXT / Áudio MP3
        [RelayCommand]
        private async Task ExportAsTxt()
        {
            // The TXT export writes RecognizedText, not the page-joined text that the TXT share
            // uses.
            if (!HasText) return;
            IsSaveModalVisible = false;
            try
            {
                // A null or empty path means the picker was cancelled. That counts as "not saved",
                // so a pending exit is cancelled.
                string? path = await _filePickerService.PickSaveFileAsync("Documento_Exportado", ".txt", "Documento de Texto", ActiveProfile?.DefaultSavePath);
                if (!string.IsNullOrEmpty(path))
                {
                    await File.WriteAllTextAsync(path, RecognizedText);
                    // The document title follows the chosen file name; "C:\Docs\Report.txt" gives
                    // "Report".
                    DocumentTitle = Path.GetFileNameWithoutExtension(path);
                    await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SavedTxt"), true);
                    await FinishPendingExitAsync(true);
                }
                else
                {
                    await FinishPendingExitAsync(false);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[Export TXT] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SaveTxtError"), true);
                // A failed write also cancels a pending exit, so the app never closes after an
                // error.
                await FinishPendingExitAsync(false);
            }
        }

        [RelayCommand]
        private async Task ExportAsPdf()
        {
            // The picker opens before any status text is set, so cancelling shows no loader.
            if (!HasContent) return;
            IsSaveModalVisible = false;

            try
            {
                string? path = await _filePickerService.PickSaveFileAsync("Documento_Exportado", ".pdf", "Documento PDF", ActiveProfile?.DefaultSavePath);
                if (string.IsNullOrEmpty(path))
                {
                    await FinishPendingExitAsync(false);
                    return;
                }

                // Ativa a barra de carregamento e o loader de progresso!
                StatusMessage = _translationService.GetString("Dashboard_Status_GenPdf");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_GeneratingPdf"), true);

                // Uses the full page list, with the profile's OCR language or null when there is
                // no profile.
                await _pdfService.CreateSearchablePdfAsync(SessionPages, path, ActiveProfile?.OcrLanguage);
                DocumentTitle = Path.GetFileNameWithoutExtension(path);

                // This "saved" status is visible only while the confirmation is spoken; the
                // finally block clears it.
                StatusMessage = _translationService.GetString("Dashboard_Status_PdfSaved");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SavedPdf"), true);
                await FinishPendingExitAsync(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("[Export PDF] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SavePdfError"), true);
                await FinishPendingExitAsync(false);
            }
            finally
            {
                StatusMessage = ""; // Limpa o loader
            }
        }

        [RelayCommand]
        private async Task ExportAsAudio()
        {
            if (!HasText) return;
            IsSaveModalVisible = false;

            try
            {
                // Same cancel rule as the other exports: no path cancels a pending exit.
                string? path = await _filePickerService.PickSaveFileAsync("Audio_Exportado", ".mp3", "Áudio MP3", ActiveProfile?.DefaultSavePath);
                if (string.IsNullOrEmpty(path))
                {
                    await FinishPendingExitAsync(false);
                    return;
                }

                StatusMessage = _translationService.GetString("Dashboard_Status_GenAudio");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_ConvertingAudio"), true);

                // Salva o áudio em ficheiro
                await _ttsService.SaveAudioToFileAsync(RecognizedText, path);

                StatusMessage = _translationService.GetString("Dashboard_Status_AudioSaved");
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SavedAudio"), true);
                await FinishPendingExitAsync(true);
            }
            catch (Exception ex)
            {
                _logger.LogError("[Export Audio] Erro", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_SaveAudioError"), true);
                await FinishPendingExitAsync(false);
            }
            finally
            {
                StatusMessage = "";
            }
        }

        [RelayCommand]
        private async Task PrintInk()
        {
            // Ink printing is gated on HasContent and uses the profile's InkPrinterName.
            if (!HasContent) return;
            IsPrintModalVisible = false;

            // Impressora preferida do perfil; sem ela abre-se o modal de seleção
            string? preferredInk = ActiveProfile?.InkPrinterName;
            // With no configured printer, the user picks one in the selection modal, and the print
            // runs later from ConfirmPrinterSelect.
            if (string.IsNullOrWhiteSpace(preferredInk))
            {
                await OpenPrinterSelectAsync(forInk: true);
                return;
            }

            await DoPrintInkToAsync(preferredInk);
        }

        [RelayCommand]
        private async Task PrintBraille()
        {
            // Braille printing needs text and uses DefaultPrinterName, not InkPrinterName.
            if (!HasText) return;
            IsPrintModalVisible = false;

            string? preferredBraille = ActiveProfile?.DefaultPrinterName;
            if (string.IsNullOrWhiteSpace(preferredBraille))
            {
                await OpenPrinterSelectAsync(forInk: false);
                return;
            }

            await DoPrintBrailleToAsync(preferredBraille);
        }

        // Modal de seleção de impressora
        private async Task OpenPrinterSelectAsync(bool forInk)
        {
            try
            {
                List<string> available;
                if (forInk)
                {
                    // For ink, every installed printer is listed; a null result becomes an empty
                    // list.
                    available = (await _printerService.GetInstalledPrintersAsync())?.ToList() ?? new List<string>();
                }
                else
                {
                    // For braille, only printers whose name contains "Everest" (case-insensitive)
                    // are listed.
                    available = (await _printerService.GetBraillePrintersAsync()).Select(p => p.Name).Where(p => p.Contains("Everest", StringComparison.OrdinalIgnoreCase)).ToList();
                }

                // The bound list is refilled each time, so it never mixes ink and braille
                // printers.
                AvailablePrinters.Clear();
                foreach (var p in available) AvailablePrinters.Add(p);
                
                // With nothing to choose from, the user hears why and the modal stays closed.
                // _pendingPrintIsInk is left unchanged.
                if (AvailablePrinters.Count == 0)
                {
                    await _ttsService.SpeakAsync(forInk ? "Nenhuma impressora instalada no sistema. Adicione uma nas definições do Windows." : "Não foi encontrada nenhuma impressora Braille Everest instalada no sistema.", true);
                    return;
                }

                // The first printer is preselected so confirming at once prints to it.
                SelectedPrinter = AvailablePrinters.FirstOrDefault();
                // Remembered here because ConfirmPrinterSelect has no other way to know which
                // print was requested.
                _pendingPrintIsInk = forInk;
                PrinterSelectModalTitle = forInk ? "SELECIONAR IMPRESSORA A TINTA" : "SELECIONAR IMPRESSORA BRAILLE";
                IsPrinterSelectModalVisible = true;
                await _ttsService.SpeakAsync(forInk ? "Nenhuma impressora a tinta configurada. Escolha uma da lista." : "Nenhuma impressora Braille configurada. Escolha uma da lista.", true);
            }
            catch (Exception ex)
            {
                _logger.LogError("[PrinterSelect] Falha a listar impressoras.", ex);
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_PrinterListError"), true);
            }
        }

        [RelayCommand]
        private void CancelPrinterSelect()
        {
            IsPrinterSelectModalVisible = false;
            // Clearing the selection keeps a cancelled choice from carrying over into the next
            // modal.
            SelectedPrinter = null;
        }

        [RelayCommand]
        private async Task ConfirmPrinterSelect()
        {
            // The selection is copied before the modal closes, in case hiding the modal changes
            // the bound value.
            var printer = SelectedPrinter;
            IsPrinterSelectModalVisible = false;
            // Confirming with no selection only speaks a message; nothing is printed.
            if (string.IsNullOrWhiteSpace(printer))
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_NoPrinterSelected"), true);
                return;
            }

            if (_pendingPrintIsInk)
                await DoPrintInkToAsync(printer);
            else
                await DoPrintBrailleToAsync(printer);

            // Cleared after printing, as on cancel.
            SelectedPrinter = null;
        }

        // Playlist de repetição de frases: começa na frase que contém o offset indicado.
        private async Task StartSentencePlaylistAsync(int startOffset)
        {
            // Guards against an empty session or an index outside the pages.
            if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return;

            string pageText = SessionPages[CurrentPageIndex].PageText ?? string.Empty;
            // The playlist is always rebuilt from the current page's text with the profile's
            // repeat count, and all playlist cursors are reset.
            _sentencePlaylist = BuildSentencePlaylistForPage(pageText);
            _playlistIndex = -1;
            _currentSentenceRepeatsRemaining = 0;
            _guideWordPending = false;

            // There are no sentences when the page is empty, whitespace, or only ".!?" characters.
            // Reading then falls back to plain continuous reading from the offset.
            if (_sentencePlaylist.Count == 0)
            {
                // Sem frases: segue com a leitura contínua a partir do offset.
                _sentencePlaylist = null;
                _continuousReadingPageIndex = CurrentPageIndex;
                _isContinuousReadingActive = true;
                _lastSpokenWordStart = startOffset;
                _currentSynthesisOffset = Math.Clamp(startOffset, 0, pageText.Length);
                if (IsLineReadingActive)
                    await SpeakNextChunkAsync();
                else
                    await SpeakNextNormalChunkAsync();
                return;
            }

            // Finds the first sentence that ends after the offset. With "Hi. " at 0 and "Bye." at
            // 4, offset 2 picks index 0 and offset 4 picks index 1.
            int firstIndex = _sentencePlaylist.FindIndex(s => s.OffsetInPage + s.Text.Length > startOffset);
            // When no sentence ends after the offset, the index is set past the last entry, so the
            // first call below ends the playlist at once.
            if (firstIndex < 0) firstIndex = _sentencePlaylist.Count;

            // One before the target, because SpeakNextSentenceInPlaylistAsync increments the index
            // before speaking.
            _playlistIndex = firstIndex - 1;
            _continuousReadingPageIndex = CurrentPageIndex;
            _isContinuousReadingActive = true;
            await SpeakNextSentenceInPlaylistAsync();
        }

        // Fala a próxima entrada da playlist (palavra-guia, repetição ou frase seguinte).
        // Devolve false quando a playlist terminou.
        private async Task<bool> SpeakNextSentenceInPlaylistAsync()
        {
            // Playlist speech is not unit speech, so the completion handler keeps chaining.
            _isUnitSpeechActive = false;
            if (_sentencePlaylist == null) return false;

            // A guide word was just spoken, so the same sentence comes next without using up a
            // repeat.
            if (_guideWordPending)
            {
                _guideWordPending = false;
                var current = _sentencePlaylist[_playlistIndex];
                _lastSpokenWordStart = current.OffsetInPage;
                await _ttsService.SpeakAsync(current.Text, false, null, current.OffsetInPage);
                return true;
            }

            // Repeats of the current sentence come before moving on. Unless TextRepetitionByWord
            // is set, each repeat is preceded by the guide word. With TimesToSpeak 3 the order is:
            // sentence, guide, sentence, guide, sentence.
            if (_currentSentenceRepeatsRemaining > 0)
            {
                _currentSentenceRepeatsRemaining--;
                var repeated = _sentencePlaylist[_playlistIndex];
                _lastSpokenWordStart = repeated.OffsetInPage;
                if (!(ActiveProfile?.TextRepetitionByWord ?? false))
                {
                    _guideWordPending = true;
                    await _ttsService.SpeakAsync(GetRepetitionGuideWord() + ".", false, null, repeated.OffsetInPage);
                }
                else
                {
                    await _ttsService.SpeakAsync(repeated.Text, false, null, repeated.OffsetInPage);
                }
                return true;
            }

            // Past the last sentence the playlist is dropped and false is returned; the completion
            // handler then moves to the next page.
            _playlistIndex++;
            if (_playlistIndex >= _sentencePlaylist.Count)
            {
                _playlistIndex = -1;
                _sentencePlaylist = null;
                return false;
            }

            var next = _sentencePlaylist[_playlistIndex];
            // The first speaking counts as one, so TimesToSpeak 3 leaves 2 repeats; 0 or 1 leaves
            // none.
            _currentSentenceRepeatsRemaining = Math.Max(0, next.TimesToSpeak - 1);
            _lastSpokenWordStart = next.OffsetInPage;
            await _ttsService.SpeakAsync(next.Text, false, null, next.OffsetInPage);
            return true;
        }

        private void ClearPlaylist()
        {
            // Also stops the completion handler from treating the next event as a playlist step.
            _sentencePlaylist = null;
            _playlistIndex = -1;
            _currentSentenceRepeatsRemaining = 0;
            _guideWordPending = false;
        }

        // Page Up/Page Down e ◀/▶: muda de página; se estava a ler, continua no início da nova.
        [RelayCommand(CanExecute = nameof(CanGoNextPage))]
        private Task NextPage() => CanGoNextPage ? ShowPageAsync(CurrentPageIndex + 1, _isContinuousReadingActive ? 0 : -1) : Task.CompletedTask;

        /// <summary>
        /// Offset 0 continues reading at the top of the new page when reading was active; -1 only
        /// shows the page. The CanGoPreviousPage check is repeated for direct calls.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoPreviousPage))]
        private Task PreviousPage() => CanGoPreviousPage ? ShowPageAsync(CurrentPageIndex - 1, _isContinuousReadingActive ? 0 : -1) : Task.CompletedTask;

        // Pára a leitura e mostra a página no modo ativo; com resumeOffset >= 0 retoma a leitura nesse ponto.
        private async Task ShowPageAsync(int pageIndex, int resumeOffset)
        {
            // Any current reading is stopped before the page changes.
            ResetReadingState();
            CurrentPageIndex = pageIndex;
            // In line mode, the word segments must match the page that is now shown.
            if (IsLineReadingActive) PrepareWordSegments(CurrentPageText, pageIndex);
            // Resumes in the mode now active, on this page, at the given offset.
            if (resumeOffset >= 0) await ResumeReadingFromStateAsync(new AddPageResumeState(IsLineReadingActive, pageIndex, resumeOffset));
        }

        // Setas ←/→: fala a unidade anterior/seguinte (NavigationUnit do perfil) a partir do cursor,
        // passando à página vizinha nos extremos; Marcador percorre os marcadores.
        [RelayCommand]
        private Task NavigateNextUnit() => NavigateUnitAsync(forward: true);

        [RelayCommand]
        private Task NavigatePreviousUnit() => NavigateUnitAsync(forward: false);

        private async Task NavigateUnitAsync(bool forward)
        {
            // Requires text and a valid current page.
            if (!HasText || CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return;

            // Without a profile, navigation is by word.
            var unit = ActiveProfile?.NavigationUnit ?? NavigationUnit.Palavra;
            if (unit == NavigationUnit.Marcador)
            {
                await NavigateToAdjacentBookmarkAsync(forward);
                return;
            }

            // _navCursor is moved by word events and by earlier navigation, so stepping continues
            // from what was last heard.
            int cursor = _navCursor;
            var bounds = BuildUnitBoundaries(CurrentPageText, unit);
            // Takes the last unit starting at or before the cursor, then steps. With words at 0, 4
            // and 9 and the cursor at 5, forward gives index 2 (start 9) and backward gives index
            // 0. A cursor before every unit gives -1, so forward goes to index 0 and backward to
            // -2.
            int target = bounds.FindLastIndex(b => b.Start <= cursor) + (forward ? 1 : -1);
            // Past either end of the page, the neighbouring page is shown without reading.
            // Navigation then lands on its first unit (forward) or its last unit (backward).
            if (target < 0 || target >= bounds.Count)
            {
                int page = CurrentPageIndex + (forward ? 1 : -1);
                if (page < 0 || page >= SessionPages.Count) return;
                await ShowPageAsync(page, -1);
                bounds = BuildUnitBoundaries(CurrentPageText, unit);
                if (bounds.Count == 0) return;
                target = forward ? 0 : bounds.Count - 1;
            }

            var (start, end) = bounds[target];
            // The cursor jumps to the unit's start so the next step is counted from here.
            _navCursor = start;
            await SpeakUnitAsync(CurrentPageText, start, end);
        }

        // Salta para o marcador seguinte/anterior; no fim do documento dá a volta com um som.
        private async Task NavigateToAdjacentBookmarkAsync(bool forward)
        {
            // The bookmark service works on page ids in session order.
            var pageIds = SessionPages.Select(p => p.Id).ToList();
            if (pageIds.Count == 0) return;

            // Callers have already checked that CurrentPageIndex is in range.
            Guid currentPageId = SessionPages[CurrentPageIndex].Id;
            int cursor = _navCursor;
            var target = forward
                ? _bookmarkService.Next(pageIds, currentPageId, cursor)
                : _bookmarkService.Previous(pageIds, currentPageId, cursor);

            bool wrapped = false;
            if (target is null)
            {
                // No bookmark in that direction: the search restarts from the document start
                // (offset -1) or the document end (int.MaxValue).
                target = forward
                    ? _bookmarkService.Next(pageIds, pageIds[0], -1)
                    : _bookmarkService.Previous(pageIds, pageIds[pageIds.Count - 1], int.MaxValue);
                if (target is not null) wrapped = true;
            }

            // Still nothing means the session has no bookmarks at all.
            if (target is null)
            {
                await _ttsService.SpeakAsync(_translationService.GetString("Dashboard_TTS_NoBookmarks"), true);
                return;
            }

            if (wrapped) _bookmarkSounds.PlayWrap();

            // The target page is looked up by id; if it is no longer in the list, nothing happens.
            if (target.PageId != currentPageId)
            {
                int pageIndex = pageIds.IndexOf(target.PageId);
                if (pageIndex < 0) return;
                CurrentPageIndex = pageIndex;
            }

            string pageText = SessionPages[CurrentPageIndex].PageText ?? string.Empty;
            // The bookmark offset is clamped in case the page text has become shorter.
            int offset = Math.Clamp(target.CharOffset, 0, pageText.Length);
            _navCursor = offset;

            try { _ttsService.Stop(); } catch { }

            // Reading restarts from the bookmark in the active mode. Line mode also clears the
            // text highlight fields first.
            if (IsLineReadingActive)
            {
                _dispatcherService.RunOnUIThread(() =>
                {
                    foreach (var segment in WordSegments)
                        segment.IsActive = false;
                    ActiveWordIndex = -1;
                    HighlightWordStart = -1;
                    HighlightWordLength = 0;
                });
                Interlocked.Exchange(ref _isChunkChaining, 0);
                _isPageTransitionPending = false;
                await StartLineReadingFromOffsetAsync(offset);
            }
            else if (IsTextRepetitionEffective())
            {
                ClearPlaylist();
                await StartSentencePlaylistAsync(offset);
            }
            else
            {
                // The other modes start the same way as in ResumeReadingFromStateAsync.
                if (string.IsNullOrWhiteSpace(pageText.Substring(offset))) return;

                _continuousReadingPageIndex = CurrentPageIndex;
                _isContinuousReadingActive = true;
                _lastSpokenWordStart = offset;
                _currentSynthesisOffset = offset;
                await SpeakNextNormalChunkAsync();
            }
        }

        private async Task SpeakUnitAsync(string pageText, int start, int end)
        {
            try { _ttsService.Stop(); } catch { }

            // Bounds are clamped to the page, and empty or reversed ranges are not spoken.
            if (start < 0) start = 0;
            if (end > pageText.Length) end = pageText.Length;
            if (end <= start) return;

            string textToSpeak = pageText.Substring(start, end - start);
            if (string.IsNullOrWhiteSpace(textToSpeak)) return;

            // Prende a fala à unidade: a cadeia de chunks, a leitura contínua e a playlist
            // de repetição de frases são desligadas, senão continuariam a ler por cima.
            _isContinuousReadingActive = false;
            _continuousReadingPageIndex = -1;
            Interlocked.Exchange(ref _isChunkChaining, 0);
            _isPageTransitionPending = false;
            ClearPlaylist();

            // This flag makes OnTtsSpeechCompleted stop after the unit, and lets TogglePlayPause
            // resume normal reading afterwards.
            _isUnitSpeechActive = true;

            // Passa o offset da unidade na página para o TTS.
            await _ttsService.SpeakAsync(textToSpeak, false, null, start);
        }

        /// <summary>
        /// Returns (Start, End) ranges with an exclusive End, in page order. Empty text gives an
        /// empty list, and so does any unit without a case below.
        /// </summary>
        private static List<(int Start, int End)> BuildUnitBoundaries(string pageText, NavigationUnit unit)
        {
            var bounds = new List<(int Start, int End)>();
            if (string.IsNullOrEmpty(pageText)) return bounds;

            switch (unit)
            {
                case NavigationUnit.Palavra:
                    // A word is any run of non-whitespace, so punctuation stays attached: "Olá,"
                    // is one word.
                    foreach (Match wm in Regex.Matches(pageText, @"\S+"))
                        bounds.Add((wm.Index, wm.Index + wm.Length));
                    break;

                case NavigationUnit.Frase:
                    // A sentence is a run of non-terminators plus its trailing ".!?". "Olá. Tudo
                    // bem?" gives (0,4) and (4,14); the leading space belongs to the second
                    // sentence.
                    foreach (Match sm in Regex.Matches(pageText, @"[^.!?]+[.!?]*"))
                    {
                        // Skips whitespace-only matches, such as a trailing line break after the
                        // last sentence.
                        if (!string.IsNullOrWhiteSpace(sm.Value))
                            bounds.Add((sm.Index, sm.Index + sm.Length));
                    }
                    break;

                case NavigationUnit.Paragrafo:
                {
                    int paraStart = 0;
                    // Paragraphs are separated by two or more line breaks. "A\n\nB" gives (0,1)
                    // and (3,4).
                    var nlMatches = Regex.Matches(pageText, @"(\r?\n){2,}");
                    foreach (Match m in nlMatches)
                    {
                        // A separator at the very start, or a whitespace-only stretch between
                        // separators, produces no paragraph.
                        if (m.Index > paraStart)
                        {
                            var candidate = pageText.Substring(paraStart, m.Index - paraStart);
                            if (!string.IsNullOrWhiteSpace(candidate))
                                bounds.Add((paraStart, m.Index));
                        }
                        paraStart = m.Index + m.Length;
                    }
                    // Text after the last separator, or the whole page when there is none, is the
                    // final paragraph.
                    if (paraStart < pageText.Length)
                    {
                        var candidate = pageText.Substring(paraStart);
                        if (!string.IsNullOrWhiteSpace(candidate))
                            bounds.Add((paraStart, pageText.Length));
                    }
                    break;
                }

                case NavigationUnit.Pagina:
                    // A page is one unit covering the whole text.
                    bounds.Add((0, pageText.Length));
                    break;
            }

            return bounds;
        }

        // Palavra falada → destaque no texto (word segments) e na imagem (caixas do OCR).
        // Os índices do TTS já vêm na posição da página (indexOffset do SpeakAsync).
        private void OnTtsWordReached(object? sender, WordBoundaryEventArgs e)
        {
            // Feeds the resume point and the navigation cursor, so both follow the word actually
            // being spoken.
            _lastSpokenWordStart = e.StartIndex;
            _lastSpokenWordLength = e.Length;
            _navCursor = e.StartIndex;

            // Highlight properties are bound to the UI, so they change on its thread.
            _dispatcherService.RunOnUIThread(() =>
            {
                HighlightWordStart = e.StartIndex;
                HighlightWordLength = e.Length;

                int index = -1;
                // Finds the segment containing the word start. Math.Max(1, ...) lets a zero-length
                // segment still match its own start.
                for (int i = 0; i < WordSegments.Count && index < 0; i++)
                {
                    var seg = WordSegments[i];
                    if (e.StartIndex >= seg.StartIndex && e.StartIndex < seg.StartIndex + Math.Max(1, seg.Length)) index = i;
                }
                // IsActive changes only when the word moves to another segment.
                if (index != ActiveWordIndex)
                {
                    if (ActiveWordIndex >= 0 && ActiveWordIndex < WordSegments.Count) WordSegments[ActiveWordIndex].IsActive = false;
                    if (index >= 0) WordSegments[index].IsActive = true;
                    ActiveWordIndex = index;
                }

                // An image box matches only on the current page at exactly this start index. With
                // no match, the default tuple's wordBox decides HasImageHighlight through IsEmpty.
                var box = _imageWordBoxes.FirstOrDefault(b => b.pageIndex == CurrentPageIndex && b.globalStartIndex == e.StartIndex);
                HasImageHighlight = !box.wordBox.IsEmpty;
                if (HasImageHighlight) CurrentImageHighlightBox = box.wordBox;
            });
        }

        // Fim de uma fala: segue a playlist de repetição, o bloco seguinte ou a página seguinte.
        // Depois de uma unidade de navegação a fala fica presa (retoma com TogglePlayPause).
        private async void OnTtsSpeechCompleted(object? sender, EventArgs e)
        {
            // Re-entrancy guard: if a chaining pass is already running, this completion event is
            // dropped. The finally block releases the guard.
            if (Interlocked.Exchange(ref _isChunkChaining, 1) == 1) return;
            try
            {
                // A finished playlist marks the page done, so the code below moves on to the next
                // page.
                if (_sentencePlaylist != null)
                {
                    if (await SpeakNextSentenceInPlaylistAsync()) return;
                    _isPageTransitionPending = true;
                }

                // After unit speech, or when reading was stopped, nothing is chained.
                if (_isUnitSpeechActive || !_isContinuousReadingActive) return;

                if (_isPageTransitionPending)
                {
                    _isPageTransitionPending = false;
                    // Reading ends after the last page.
                    if (_continuousReadingPageIndex >= SessionPages.Count - 1)
                    {
                        _isContinuousReadingActive = false;
                        return;
                    }

                    // Moves to the next page, starting at 0, and shows it. With repetition on,
                    // that page gets its own playlist.
                    _continuousReadingPageIndex++;
                    _currentSynthesisOffset = 0;
                    CurrentPageIndex = _continuousReadingPageIndex;
                    if (IsTextRepetitionEffective())
                    {
                        await StartSentencePlaylistAsync(0);
                        return;
                    }
                }

                // Otherwise the next chunk is spoken, in line mode with the word segments kept in
                // step.
                if (IsLineReadingActive)
                    await SpeakNextChunkAsync();
                else
                    await SpeakNextNormalChunkAsync();
            }
            catch (Exception ex)
            {
                // The handler is async void, so errors are caught and logged here and never
                // escape.
                _logger.LogError("[TTS] Falha a encadear a leitura.", ex);
            }
            finally
            {
                Interlocked.Exchange(ref _isChunkChaining, 0);
            }
        }

        // Caixas das palavras (OCR) da página, para o destaque no modo imagem.
        private void PrepareImageWordBoxes(int pageIndex)
        {
            // The box list is emptied first, so an invalid page leaves no boxes from an earlier
            // page.
            _imageWordBoxes.Clear();
            if (pageIndex < 0 || pageIndex >= SessionPages.Count) return;

            foreach (var b in WordBoxPersistence.Extract(SessionPages[pageIndex].NavigationStructure))
                _imageWordBoxes.Add((pageIndex, b.S, new WordBox(b.X, b.Y, b.W, b.H)));
        }

        // Uma WordSegment por palavra da página, com as cores do perfil.
        private void PrepareWordSegments(string pageText, int pageIndex)
        {
            // One segment per non-whitespace run, matching the word units used for navigation.
            // Bookmark marks are applied after all segments exist.
            WordSegments.Clear();
            foreach (Match m in Regex.Matches(pageText, @"\S+"))
            {
                var segment = new WordSegment(m.Value, m.Index, m.Length, pageIndex);
                segment.SetStyle(CurrentTextColor, HighlightBackgroundColor, HighlightForegroundColor, IsWordHighlightEnabled);
                WordSegments.Add(segment);
            }
            ApplyBookmarksToWordSegments();
        }

        // Leitura por linha (teleprompter) a partir de um offset da página atual.
        private async Task StartLineReadingFromOffsetAsync(int offset)
        {
            if (CurrentPageIndex < 0 || CurrentPageIndex >= SessionPages.Count) return;

            // Continuous reading starts at the offset; line mode is driven by SpeakNextChunkAsync.
            _continuousReadingPageIndex = CurrentPageIndex;
            _isContinuousReadingActive = true;
            _lastSpokenWordStart = offset;
            _currentSynthesisOffset = offset;
            await SpeakNextChunkAsync();
        }

        /// <summary>
        /// Repetition counts only when it is enabled and the count is above 1; a count of 1 reads
        /// normally.
        /// </summary>
        private bool IsTextRepetitionEffective() => ActiveProfile is { IsTextRepetitionEnabled: true, TextRepetitionCount: > 1 };

        // Fala o bloco seguinte (até MaxCharsPerSynthesis, sem partir palavras) da página em
        // leitura contínua; o último bloco da página deixa a transição de página pendente.
        private async Task SpeakNextNormalChunkAsync()
        {
            // Reading stops if continuous reading was turned off or the page index is no longer
            // valid.
            if (!_isContinuousReadingActive) return;
            if (_continuousReadingPageIndex < 0 || _continuousReadingPageIndex >= SessionPages.Count) return;

            string pageText = SessionPages[_continuousReadingPageIndex].PageText ?? string.Empty;
            // A chunk runs from the synthesis offset up to MaxCharsPerSynthesis characters later.
            int start = Math.Clamp(_currentSynthesisOffset, 0, pageText.Length);
            int end = Math.Min(pageText.Length, start + MaxCharsPerSynthesis);
            // When the limit falls inside the text, the cut moves back to just after the last
            // space or newline. For "one two three" with the limit landing at index 10, the search
            // finds the space at 7 and the chunk becomes "one two ".
            if (end < pageText.Length)
            {
                int space = pageText.LastIndexOfAny(new[] { ' ', '\n' }, end - 1, end - start);
                // If there is no break after start, the cut stays at the limit, even in the middle
                // of a word.
                if (space > start) end = space + 1;
                // If only whitespace would remain, the chunk takes the rest of the page, so no
                // empty chunk follows.
                if (string.IsNullOrWhiteSpace(pageText.Substring(end))) end = pageText.Length;
            }

            _currentSynthesisOffset = end;
            // The last chunk of the page sets the page transition pending, and the completion
            // handler then moves to the next page.
            _isPageTransitionPending = end >= pageText.Length;
            // The start offset is passed so word boundary indices arrive as positions in the page.
            await _ttsService.SpeakAsync(pageText.Substring(start, end - start), false, null, start);
        }

        // Modo linha: o mesmo encadeamento, com os word segments da página a acompanhar.
        private async Task SpeakNextChunkAsync()
        {
            if (_continuousReadingPageIndex < 0 || _continuousReadingPageIndex >= SessionPages.Count) return;

            // Segments are rebuilt when missing or built for another page, such as after the chain
            // has moved to the next page.
            if (WordSegments.Count == 0 || WordSegments[0].PageIndex != _continuousReadingPageIndex)
                PrepareWordSegments(SessionPages[_continuousReadingPageIndex].PageText ?? string.Empty, _continuousReadingPageIndex);
            await SpeakNextNormalChunkAsync();
        }

        private List<SentenceEntry> BuildSentencePlaylistForPage(string pageText)
        {
            // Each sentence is given the profile's repeat count, at least 1.
            int times = Math.Max(1, ActiveProfile?.TextRepetitionCount ?? 1);
            return BuildUnitBoundaries(pageText, NavigationUnit.Frase)
                .Select(b => new SentenceEntry(pageText.Substring(b.Start, b.End - b.Start), b.Start, times))
                .ToList();
        }

        private string GetRepetitionGuideWord()
        {
            string? word = ActiveProfile?.TextRepetitionGuideWord;
            // A blank guide word in the profile falls back to the default from UserSettings.
            return string.IsNullOrWhiteSpace(word) ? UserSettings.DefaultTextRepetitionGuideWord : word;
        }
    }
}
