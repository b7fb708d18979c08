using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using ZendeRio.Core.Text;
using ZendeRio.Infrastructure.Services.Silabada;
using Microsoft.UI.Xaml.Controls;
using Windows.Media.Core;
using Windows.Media.MediaProperties;
using Windows.Media.Playback;
using Windows.Media.SpeechSynthesis;
using Windows.Media.Transcoding;
using Windows.Storage;
using Windows.Storage.Streams;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text.RegularExpressions;
using System.Linq;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Globalization;

namespace ZendeRio.Infrastructure.Services
{
    public class WindowsTtsService : ITtsService, IDisposable
    {
        private MediaPlayerElement? _mediaElement;
        private readonly SpeechSynthesizer? _synthesizer;

        // MediaPlayer para a LEITURA do ficheiro (motor → MarkerReached)
        private readonly MediaPlayer _mediaPlayer;
        // MediaPlayer dedicado para os ANÚNCIOS curtos de UI ("A mostrar…", "Nome: …").
        // Tem a sua própria Source, portanto reproduzir o anúncio nunca toca no mediaPlayer
        // do ficheiro de leitura.
        // É o que permite o anúncio interromper a leitura sem que esta morra em silêncio.
        private readonly MediaPlayer _uiPlayer;

        private readonly ILoggerService _logger;
        private readonly IProfileService? _profileService;
        private readonly SyllableAudioCache _syllableCache = new SyllableAudioCache(maxCacheBytes: 32L * 1024 * 1024);

        /// <summary>
        /// Diagnóstico da leitura silabada: a PRIMEIRA vez que é preciso, grava no log da
        /// silabada a lista COMPLETA das vozes desta máquina. Uma vez por processo.
        /// </summary>
        private static bool _voicesDumpedToSilabadoLog;

        private readonly object _gate = new();           // toda a mutação de estado abaixo
        private readonly object _cleanupLock = new(); // Para proteger a lógica de Dispose
        private bool _isDisposed;
        private volatile bool _isAudioEnabled = true;
        public bool IsAudioEnabled
        {
            get => _isAudioEnabled;
            set
            {
                if (_isAudioEnabled == value) return;
                _isAudioEnabled = value;
                try
                {
                    // Os dois players partilham o mesmo alto-falante: ambos mudos em conjunto.
                    _mediaPlayer.IsMuted = !value;
                    _uiPlayer.IsMuted = !value;
                }
                catch (Exception ex)
                {
                    _logger.LogError("[TTS] Falha a aplicar IsMuted aos MediaPlayers.", ex);
                }
            }
        }

        private CancellationTokenSource _cts = new();
        private volatile string? _readingVoiceId;    // voz para o ficheiro de leitura
        private volatile string? _menuVoiceId;       // voz dos anúncios; o parâmetro explícito tem prioridade
        private readonly SemaphoreSlim _synthSemaphore = new(1, 1);
        private readonly Dictionary<string, VoiceInformation> _voiceCache = new();
        private CancellationTokenSource? _teleprompterCts;
        private List<WordBoundaryEventArgs> _wordMarkers = new();

        // Geração monotónica dos pedidos de leitura: uma síntese assíncrona que termine depois
        // de ter chegado um pedido mais novo (ou de ter havido Stop) é descartada em vez de
        // recomeçar a leitura por cima do pedido atual.
        private long _readingGeneration;

        // Estado da leitura em curso (a reprodução faz-se sempre pelo MediaPlayer de leitura).
        private bool _readingActive;             // há uma leitura carregada/a tocar
        private bool _readingPausedForAnnouncement; // foi pausada por um anúncio de UI prioritário
        private bool _readingManuallyPaused;     // pausa pedida pelo utilizador (TogglePause)

        // Anúncio de UI em curso (tocado no _uiPlayer)
        private bool _announcementActive;
        private long _announcementGeneration;

        public event EventHandler<WordBoundaryEventArgs>? WordReached;
        public event EventHandler? SpeechCompleted;
        public event EventHandler<TtsSpeechStartedEventArgs>? SpeechStarted;
        public event EventHandler<TtsAnnouncementEventArgs>? AnnouncementStarted;

        public bool IsReadingLoaded { get { lock (_gate) return _readingActive; } }

        public WindowsTtsService(ILoggerService logger, IProfileService? profileService = null)
        {
            _logger = logger;
            _profileService = profileService;
            try
            {
                _synthesizer = new SpeechSynthesizer();
                _synthesizer.Options.IncludeWordBoundaryMetadata = true;
                _synthesizer.Options.IncludeSentenceBoundaryMetadata = true;

                // --- MediaPlayer de LEITURA ---
                _mediaPlayer = new MediaPlayer
                {
                    AudioCategory = MediaPlayerAudioCategory.Speech,
                    AutoPlay = true
                };

                // --- MediaPlayer dos ANÚNCIOS ---
                // Sem AutoPlay; sem MediaElement ligado: só toca o que lhe for passado por Play().
                _uiPlayer = new MediaPlayer
                {
                    AudioCategory = MediaPlayerAudioCategory.Speech,
                    Volume = 1.0
                };

                _mediaPlayer.MediaFailed += OnMediaFailed;
                _mediaPlayer.MediaEnded += OnMediaEnded;
                _uiPlayer.MediaEnded += OnUiMediaEnded;
                _uiPlayer.MediaFailed += OnUiMediaFailed;
            }
            catch (Exception ex)
            {
                _logger.LogError("[TTS] Init Error.", ex);
                // Garante que os players existem mesmo que o init tenha lançado excepção a meio
                _mediaPlayer ??= new MediaPlayer();
                _uiPlayer ??= new MediaPlayer();
            }
        }

        private void OnMediaEnded(MediaPlayer sender, object args)
        {
            // Limpa o estado para que MediaPlaybackItem / Source não sejam usados stale
            lock (_gate)
            {
                _readingActive = false;
                _readingPausedForAnnouncement = false;
                _readingManuallyPaused = false;
            }
            try { SpeechCompleted?.Invoke(this, EventArgs.Empty); }
            catch (Exception ex) { _logger.LogError("[TTS] Erro no handler de SpeechCompleted.", ex); }
        }

        private void OnMediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            _logger.LogWarning($"[TTS] MediaPlayer (leitura) falhou: {args.Error} — {args.ErrorMessage} (HRESULT=0x{args.ExtendedErrorCode?.HResult:X8})");
            lock (_gate)
            {
                _readingActive = false;
                _readingPausedForAnnouncement = false;
            }
        }

        /// <summary>
        /// Anúncio de UI acabou (ou falhou). Retoma a leitura se o anúncio a tinha interrompido.
        /// Corre na thread do próprio player → só mexe no estado dentro do gate.
        /// </summary>
        private void OnUiMediaEnded(MediaPlayer sender, object? args)
        {
            lock (_gate)
            {
                if (_isDisposed) return;
                ResumeReadingAfterAnnouncement_Locked();
            }
        }

        private void OnUiMediaFailed(MediaPlayer sender, MediaPlayerFailedEventArgs args)
        {
            _logger.LogWarning($"[TTS] MediaPlayer (anúncio) falhou: {args.Error} — {args.ErrorMessage}");
            lock (_gate)
            {
                if (_isDisposed) return;
                ResumeReadingAfterAnnouncement_Locked();
            }
        }

        /// <summary>Termina o anúncio e recoloca a leitura em play se a tinha interrompido. Tem de
        /// ser chamado com <see cref="_gate"/> tomado. Não retoma uma leitura que o utilizador
        /// pausou manualmente.</summary>
        private void ResumeReadingAfterAnnouncement_Locked()
        {
            if (!_announcementActive) return;
            _announcementActive = false;
            if (_readingActive && _readingPausedForAnnouncement && !_readingManuallyPaused)
            {
                _readingPausedForAnnouncement = false;
                try { _mediaPlayer.Play(); }
                catch (Exception ex) { _logger.LogWarning($"[TTS] Falha a retomar leitura após anúncio: {ex.Message}"); }
            }
        }

        public void Initialize(object mediaElement)
        {
            if (mediaElement is MediaPlayerElement mpe)
            {
                _mediaElement = mpe;
                _mediaElement.SetMediaPlayer(_mediaPlayer);
            }
        }
        public async Task SpeakAsync(string text, bool isPriority = false, string? voiceId = null, int indexOffset = 0)
        {
            if (_isDisposed || _synthesizer == null || string.IsNullOrEmpty(text)) return;

            if (isPriority)
                await SpeakAnnouncementAsync(text, voiceId);
            else
                await SpeakReadingAsync(text, voiceId, indexOffset);
        }

        // ------------------------------------------------------------------
        //  ANÚNCIOS curtos de UI ("A mostrar…", "Nome: …", "Voz: …").
        //  Sintetiza um stream e toca-o no player dedicado. A leitura em curso
        //  (se estiver a tocar e não em pausa manual) é pausada durante o
        //  anúncio e retomada no fim.
        // ------------------------------------------------------------------
        private async Task SpeakAnnouncementAsync(string text, string? voiceId)
        {
            long agen;
            lock (_gate) agen = ++_announcementGeneration;

            SpeechSynthesisStream stream;
            try
            {
                await _synthSemaphore.WaitAsync(_cts.Token);
                try
                {
                    // Um pedido mais novo (ou Stop) que chegasse enquanto esta síntese corria
                    // invalidaria o anúncio mesmo assim: sem este teste, o anúncio morto
                    // interromperia a leitura que o novo anúncio pausou — e deixaria a leitura
                    // parada sem ninguém a retomar.
                    if (agen != Volatile.Read(ref _announcementGeneration)) return;
                    ApplyVoiceForSynthesis(isMenu: true, explicitVoiceId: voiceId);
                    stream = await _synthesizer!.SynthesizeTextToStreamAsync(text).AsTask(_cts.Token);
                }
                finally
                {
                    _synthSemaphore.Release();
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception ex)
            {
                _logger.LogError("[TTS] Falha a sintetizar anúncio.", ex);
                return;
            }

            lock (_gate)
            {
                if (_isDisposed) { try { stream.Dispose(); } catch { } return; }
                if (agen != _announcementGeneration) { try { stream.Dispose(); } catch { } return; }

                // Interrompe a leitura em curso (só se estava a tocar e sem ser pausa manual)
                if (_readingActive && !_readingPausedForAnnouncement && !_readingManuallyPaused)
                {
                    try
                    {
                        if (_mediaPlayer.PlaybackSession.PlaybackState == MediaPlaybackState.Playing)
                        {
                            _mediaPlayer.Pause();
                            _readingPausedForAnnouncement = true;
                        }
                    }
                    catch { }
                }

                _announcementActive = true;
                try
                {
                    _uiPlayer.Source = MediaSource.CreateFromStream(stream, stream.ContentType);
                    _uiPlayer.Play();
                }
                catch (Exception ex)
                {
                    _logger.LogWarning($"[TTS] Falha a tocar anúncio: {ex.Message}");
                    ResumeReadingAfterAnnouncement_Locked();
                }
            }

            // Handler externo FORA do gate — mesma regra dos SpeechStarted/SpeechCompleted
            // da leitura: nunca chamar handler com o lock.
            try { AnnouncementStarted?.Invoke(this, new TtsAnnouncementEventArgs(text)); }
            catch (Exception ex) { _logger.LogWarning($"[TTS] Handler de AnnouncementStarted (linha braille?) falhou: {ex.Message}"); }
        }

        private async Task SpeakReadingAsync(string text, string? voiceId, int indexOffset)
        {
            // Geração nova: qualquer pedido de leitura anterior ainda em síntese é descartado.
            long gen;
            lock (_gate)
            {
                gen = ++_readingGeneration;
                _teleprompterCts?.Cancel();
                _readingManuallyPaused = false; // leitura nova começa em play
                _readingActive = true;
                _readingPausedForAnnouncement = false;
            }

            try
            {
                // --- SÍNTESE em cascata ---
                // 1) Leitura silabada (se activa no perfil): o SyllabicReadingBuilder sintetiza
                //    cada sílaba e cada intervalo como WAV curto (em cache) e cola-os num só WAV.
                // 2) Se falhar (ou não estiver activa): leitura SSML normal com marcas de palavra.
                // 3) Se o SSML lançar excepção ou vier vazio: texto simples.
                // A reprodução faz-se sempre pelo MediaPlayer de leitura.
                string? usedVoiceName = null;
                string? usedVoiceId = null;
                Windows.Storage.Streams.IRandomAccessStream? readDataStream = null;
                SpeechSynthesisStream? engineStream = null;

                bool ssmlSynthOk = false;
                List<WordBoundaryEventArgs>? syllabicMarkers = null;
                int ssmlLen = 0;

                // Um pedido de leitura novo (ou Stop) que chegue enquanto esperamos pelo semáforo
                // incrementa _readingGeneration e este pedido é descartado.
                await _synthSemaphore.WaitAsync(_cts.Token);
                try
                {
                    if (gen != Volatile.Read(ref _readingGeneration)) return;

                    // Voz de leitura (ou a voz explícita do pedido).
                    ApplyVoiceForSynthesis(isMenu: false, explicitVoiceId: voiceId);
                    usedVoiceName = _synthesizer!.Voice?.DisplayName;
                    usedVoiceId = _synthesizer.Voice?.Id;

                    // Leitura silabada (se activa no perfil). A leitura normal em seguida é o plano B.
                    var opts = ReadSyllabicOptions();
                    if (opts != null)
                    {
                        DumpVoicesToSilabadoLog();
                        SilabadoLog.LogBlock($"TEXTO ENTRADA (voz={usedVoiceName}, lang={opts.Language}, rate={opts.Rate}, minSil={opts.MinSyllables}, gapSil={opts.SyllableGapSec}s)", text);
                        try
                        {
                            var builder = new SyllabicReadingBuilder(SynthesizeToBytesAsync, _syllableCache, _logger);
                            var built = await builder.BuildAsync(text, indexOffset, opts, _cts.Token);
                            // O resultado é um WAV: copiado para um stream em memória para o MediaPlayer.
                            var mem = new InMemoryRandomAccessStream();
                            await mem.WriteAsync(built.Wav.AsBuffer()).AsTask(_cts.Token);
                            await mem.FlushAsync().AsTask(_cts.Token);
                            mem.Seek(0);
                            readDataStream = mem;
                            syllabicMarkers = built.Markers;
                            _logger.Log($"[TTS] Leitura silabada: voz='{usedVoiceName}' palavras={built.Words} silabadas={built.WordsSplit} sílabas={built.Syllables} cache={built.CacheHits}/{built.CacheMisses} síntese={built.SynthMs}ms duração={built.Duration.TotalSeconds:0.0}s");
                        }
                        catch (OperationCanceledException)
                        {
                            throw; // cancelamento/timeout: respeita, não cai para leitura normal
                        }
                        catch (Exception ex)
                        {
                            _logger.LogWarning($"[TTS] Leitura silabada falhou ({ex.GetType().Name}: {ex.Message}). Fallback para leitura SSML normal.");
                            SilabadoLog.Log($"FALHA GERAL da colagem: {ex.GetType().Name}: {ex.Message} → leitura normal sem silabada");
                            // cai para o SSML normal abaixo
                        }
                    }

                    if (readDataStream == null)
                    {
                        string ssmlText = BuildSsmlWithWordMarkers(text, indexOffset);
                        ssmlLen = ssmlText.Length;
                        bool silabadoDiag = _lastSsmlSyllabic;
                        // Diagnóstico da silabada: vozes disponíveis + voz escolhida, e o resultado real
                        // da síntese (o motor pode silenciar silenciosamente uma voz que não suporta SSML).
                        if (silabadoDiag)
                        {
                            DumpVoicesToSilabadoLog();
                            SilabadoLog.Log($"SÍNTESE SSML: voz='{usedVoiceName}' id='{usedVoiceId}' lang='{_synthesizer.Voice?.Language}' rate={_synthesizer.Options.SpeakingRate} ssmlLen={ssmlLen}");
                        }
                        var swSynth = Stopwatch.StartNew();
                        bool ssmlThrew = false;
                        try
                        {
                            engineStream = await _synthesizer.SynthesizeSsmlToStreamAsync(ssmlText).AsTask(_cts.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            throw;
                        }
                        catch (Exception ex)
                        {
                            // SSML rejeitado pela voz/motor: cai para texto simples.
                            _logger.LogWarning($"[TTS] SSML lançou excepção na voz '{usedVoiceName}' ({usedVoiceId}): {ex.GetType().Name}: {ex.Message}. Fallback para texto simples.");
                            if (silabadoDiag) SilabadoLog.Log($"RESULTADO SSML: EXCEPÇÃO {ex.GetType().Name}: {ex.Message} (HResult=0x{ex.HResult:X8}) após {swSynth.ElapsedMilliseconds}ms -> FALLBACK TEXTO SIMPLES (silabada PERDIDA)");
                            engineStream = await _synthesizer.SynthesizeTextToStreamAsync(text).AsTask(_cts.Token);
                            ulong simpleBytes = 0; try { simpleBytes = engineStream.Size; } catch { }
                            if (silabadoDiag) SilabadoLog.Log($"RESULTADO TEXTO SIMPLES: bytes={simpleBytes}");
                            ssmlThrew = true;
                        }

                        if (!ssmlThrew)
                        {
                            ulong engineSize = 0;
                            try { engineSize = engineStream.Size; } catch { }

                            if (engineSize == 0)
                            {
                                _logger.LogWarning($"[TTS] SSML devolveu stream vazio na voz '{usedVoiceName}' ({usedVoiceId}). Fallback para texto simples.");
                                if (silabadoDiag) SilabadoLog.Log($"RESULTADO SSML: STREAM VAZIO (0 bytes) após {swSynth.ElapsedMilliseconds}ms -> FALLBACK TEXTO SIMPLES (silabada PERDIDA)");
                                try { engineStream.Dispose(); } catch { }
                                engineStream = await _synthesizer.SynthesizeTextToStreamAsync(text).AsTask(_cts.Token);
                                ulong simpleBytes = 0; try { simpleBytes = engineStream.Size; } catch { }
                                if (silabadoDiag) SilabadoLog.Log($"RESULTADO TEXTO SIMPLES: bytes={simpleBytes}");
                            }
                            else
                            {
                                ssmlSynthOk = true;
                                if (silabadoDiag)
                                {
                                    int ssmlMarkers = 0; try { ssmlMarkers = engineStream.Markers?.Count ?? 0; } catch { }
                                    SilabadoLog.Log($"RESULTADO SSML: OK bytes={engineSize} contentType={engineStream.ContentType} markers={ssmlMarkers} após {swSynth.ElapsedMilliseconds}ms (silabada APLICADA pelo motor — se não se ouve, o motor ignora <break>/<w>)");
                                }
                            }
                        }

                        readDataStream = engineStream;
                    }
                }
                finally
                {
                    _synthSemaphore.Release();
                }

                if (gen != Volatile.Read(ref _readingGeneration))
                {
                    readDataStream.Dispose();
                    return;
                }

                ulong totalBytes = 0;
                try { totalBytes = readDataStream.Size; } catch { }
                string CType = engineStream != null ? engineStream.ContentType : "audio/wav";
                _logger.Log($"[TTS] Leitura: voz='{usedVoiceName}' id='{usedVoiceId}' silabada={syllabicMarkers != null} ssmlLen={ssmlLen} ssmlOk={ssmlSynthOk} bytes={totalBytes} chars={text.Length}");

                // Marcadores da silabada saem da própria construção;
                // no modo normal vêm do stream sintetizado.
                List<WordBoundaryEventArgs> detectedMarkers;
                if (syllabicMarkers != null)
                {
                    detectedMarkers = syllabicMarkers;
                }
                else
                {
                    detectedMarkers = ExtractMarkersFromStream(engineStream!, text, indexOffset);
                    if (detectedMarkers.Count == 0)
                        detectedMarkers = GenerateManualMarkers(text, indexOffset);
                }

                // Monta a leitura no player e arranca-a sob o gate, cortando o anúncio em curso.
                // O mesmo caminho serve a leitura silabada e a normal.
                var ready = new ReadyReading
                {
                    Stream = readDataStream,
                    ContentType = CType,
                    Text = text,
                    BaseOffset = indexOffset,
                    Markers = detectedMarkers
                };

                Action? startNotify = null;
                {
                    lock (_gate)
                    {
                        if (gen != _readingGeneration)
                        {
                            // Chegou entretanto outro pedido de leitura: descarta este stream
                            // sem interferir com o que já estiver em curso.
                            try { readDataStream.Dispose(); } catch { }
                            return;
                        }

                        CutAnnouncement_Locked();
                        startNotify = PlayReading_Locked(ready);
                    }
                }

                // Notificação SpeechStarted FORA do gate.
                if (startNotify != null)
                    startNotify();
            }
            catch (OperationCanceledException)
            {
                // Tarefa cancelada — normal quando o utilizador faz Stop/Leitura nova/sair da vista
            }
            catch (Exception ex)
            {
                _logger.LogError("[TTS] Falha em SpeakReadingAsync.", ex);
            }
        }

        /// <summary>Corta um anúncio de UI em curso (ou pendente). Chamado com
        /// <see cref="_gate"/> tomado. Invalida o _announcementGeneration: o anúncio cortado
        /// NÃO pode reactivar-se passado um instante (ver ResumeReadingAfterAnnouncement_Locked).</summary>
        private void CutAnnouncement_Locked()
        {
            _announcementGeneration++;
            if (_announcementActive)
            {
                _announcementActive = false;
                try { _uiPlayer.Pause(); _uiPlayer.Source = null; } catch { }
            }
        }

        /// <summary>
        /// Instala e arranca uma leitura pronta (stream + marcadores) no mediaPlayer
        /// de leitura. Chamado com <see cref="_gate"/> tomado. Devolve a notificação de
        /// SpeechStarted para disparar FORA do gate, ou null se o Play falhou.
        /// </summary>
        private Action? PlayReading_Locked(ReadyReading r)
        {
            _readingActive = true;
            _readingPausedForAnnouncement = false;
            _readingManuallyPaused = false;
            _wordMarkers = r.Markers;
            try
            {
                _mediaPlayer.Source = MediaSource.CreateFromStream(r.Stream, r.ContentType);
                _mediaPlayer.Play();
            }
            catch (Exception ex)
            {
                _logger.LogError("[TTS] Falha a arrancar reprodução de leitura.", ex);
                _readingActive = false;
                return null;
            }
            StartHighPrecisionSync();
            var text = r.Text;
            int offset = r.BaseOffset;
            return () =>
            {
                try { SpeechStarted?.Invoke(this, new TtsSpeechStartedEventArgs(text, offset)); }
                catch (Exception ex) { _logger.LogWarning($"[TTS] Handler de SpeechStarted (linha braille?) falhou: {ex.Message}"); }
            };
        }

        private List<WordBoundaryEventArgs> ExtractMarkersFromStream(SpeechSynthesisStream stream, string originalText, int offset)
        {
            var list = new List<WordBoundaryEventArgs>();
            int cursor = 0;

            foreach (var marker in stream.Markers)
            {
                if (marker.Text.StartsWith("M_") && int.TryParse(marker.Text.Substring(2), out int relativeIdx))
                {
                    // O índice da marca é absoluto no documento: subtrai o offset para obter a posição no texto local
                    int sliceStart = relativeIdx - offset;
                    if (sliceStart >= 0 && sliceStart < originalText.Length)
                    {
                        // Tenta determinar o fim da palavra
                        string remaining = originalText.Substring(sliceStart);
                        string word = remaining.Split(new[] { ' ', ',', '.', '!', '?', ':', ';', '\n', '\r', '"', '(', ')' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
                        
                        list.Add(new WordBoundaryEventArgs
                        {
                            Text = word,
                            StartIndex = relativeIdx,
                            Length = word.Length,
                            ElapsedTime = marker.Time
                        });
                        cursor = sliceStart + word.Length;
                    }
                }
                else
                {
                    // Fallback: tenta localizar a palavra reportada pelo motor no texto
                    int found = originalText.IndexOf(marker.Text, cursor, StringComparison.OrdinalIgnoreCase);
                    if (found == -1) found = cursor; // Força restauração de cursor se falhar busca
                    
                    list.Add(new WordBoundaryEventArgs
                    {
                        Text = marker.Text,
                        StartIndex = found + offset,
                        Length = marker.Text.Length,
                        ElapsedTime = marker.Time
                    });
                    cursor = found + marker.Text.Length;
                }
            }
            return list;
        }
        private bool _lastSsmlSyllabic;

        private string BuildSsmlWithWordMarkers(string text, int indexOffset)
        {
            // Cada palavra é precedida de <mark name='M_índice'/> para o destaque de palavra (WordReached).
            // Modo "silabado" do SSML (aqui desligado): cada palavra com sílabas suficientes vai envolta
            // em <w> com <break/> entre as sílabas.
            // As pausas entre palavras e de fim de frase vêm do perfil activo.
            bool isSyllableSplitEnabled = false;
            int minSyllablesForSplit = 3;
            string syllableBreakTag = "<break time='0.2s'/>";
            bool isWordDelayEnabled = false;
            string wordBreakTag = "<break time='1s'/>";
            bool isSentenceDelayEnabled = false;
            string sentenceBreakTag = "<break time='1s'/>";

            try
            {
                var profile = _profileService?.GetActiveProfileAsync().GetAwaiter().GetResult();
                if (profile != null)
                {
                    if (profile.IsWordDelayEnabled && profile.WordDelay > 0.0)
                    {
                        isWordDelayEnabled = true;
                        wordBreakTag = $"<break time='{profile.WordDelay.ToString("0.0", CultureInfo.InvariantCulture)}s'/>";
                    }
                    if (profile.IsSentenceDelayEnabled && profile.SentenceDelay > 0.0)
                    {
                        isSentenceDelayEnabled = true;
                        sentenceBreakTag = $"<break time='{profile.SentenceDelay.ToString("0.0", CultureInfo.InvariantCulture)}s'/>";
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning("[TTS] Falha a ler settings de leitura do perfil (silabada/pausas ignoradas): " + ex.Message);
            }

            _lastSsmlSyllabic = isSyllableSplitEnabled;

            if (isSyllableSplitEnabled)
                SilabadoLog.Log($"SETTINGS: minSil={minSyllablesForSplit} breakTag={syllableBreakTag} pausaPalavras={isWordDelayEnabled} pausaFrases={isSentenceDelayEnabled}");

            string lang = _synthesizer?.Voice?.Language ?? "pt-PT";
            var sb = new StringBuilder();
            sb.Append($"<speak version='1.0' xmlns='http://www.w3.org/2001/10/synthesis' xml:lang='{lang}'>");

            if (isSyllableSplitEnabled)
                SilabadoLog.LogBlock($"TEXTO ENTRADA (lang={lang}, indexOffset={indexOffset}, minSil={minSyllablesForSplit})", text);
            var matches = Regex.Matches(text, @"(\w+)|(\W+)");
            int cursor = 0;

            foreach (Match m in matches)
            {
                string segment = m.Value;
                if (Regex.IsMatch(segment, @"\w+"))
                {
                    sb.Append($"<mark name='M_{cursor + indexOffset}'/>");
                    if (isSyllableSplitEnabled)
                    {
                        var syls = PortugueseSyllabifier.Syllabify(segment);
                        if (syls.Count >= minSyllablesForSplit)
                        {
                            SilabadoLog.Log($"{segment} -> {string.Join("|", syls)}  (n={syls.Count}, min={minSyllablesForSplit})");
                            sb.Append("<w>");
                            for (int i = 0; i < syls.Count; i++)
                            {
                                sb.Append(SecurityElement.Escape(syls[i]));
                                if (i < syls.Count - 1)
                                    sb.Append(syllableBreakTag);
                            }
                            sb.Append("</w>");
                        }
                        else
                        {
                            SilabadoLog.Log($"{segment} -> [não silabado] ({string.Join("|", syls)}, n={syls.Count}, min={minSyllablesForSplit})");
                            sb.Append(SecurityElement.Escape(segment));
                        }
                    }
                    else
                    {
                        sb.Append(SecurityElement.Escape(segment));
                    }

                    if (isWordDelayEnabled)
                        sb.Append(wordBreakTag);
                }
                else
                {
                    sb.Append(SecurityElement.Escape(segment));
                    if (isSentenceDelayEnabled)
                    {
                        if (segment.Contains('.') || segment.Contains('!') || segment.Contains('?'))
                            sb.Append(sentenceBreakTag);
                    }
                }
                cursor += segment.Length;
            }

            sb.Append("</speak>");
            string finalSsml = sb.ToString();
            if (isSyllableSplitEnabled)
                SilabadoLog.LogBlock("SSML FINAL", finalSsml);
            return finalSsml;
        }

        private void StartHighPrecisionSync()
        {
            _teleprompterCts?.Cancel();
            _teleprompterCts = new CancellationTokenSource();
            var ct = _teleprompterCts.Token;

            if (_wordMarkers.Count == 0) return;

            var markersCopy = _wordMarkers.ToList();
            if (markersCopy.Count == 0) return;

            double rate = 1.0;
            try { rate = _synthesizer!.Options.SpeakingRate; } catch { }
            var latencyOffset = TimeSpan.FromMilliseconds(70 * rate);

            _ = Task.Run(async () =>
            {
                try
                {
                    int lastIndex = -1;
                    TimeSpan lastPosSeen = TimeSpan.Zero;
                    while (!ct.IsCancellationRequested)
                    {
                        var session = _mediaPlayer.PlaybackSession;
                        var state = session.PlaybackState;

                        if (state == MediaPlaybackState.Playing)
                        {
                            var currentPos = session.Position;
                            // Se detectar um "salto" de tempo (ex: retrocedeu 5s), rebobina o cursor de marcadores
                            if (Math.Abs((currentPos - lastPosSeen).TotalMilliseconds) > 500)
                            {
                                lastIndex = -1; // Reset do cursor
                                for (int i = 0; i < markersCopy.Count; i++)
                                {
                                    if (currentPos >= (markersCopy[i].ElapsedTime - latencyOffset))
                                    {
                                        lastIndex = i;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                                if (lastIndex >= 0) WordReached?.Invoke(this, markersCopy[lastIndex]);
                            }

                            // Avança palavras detectando o tempo de fala do adiantamento (latencyOffset)
                            for (int i = 0; i < markersCopy.Count; i++)
                            {
                                if (currentPos >= (markersCopy[i].ElapsedTime - latencyOffset) && i > lastIndex)
                                {
                                    WordReached?.Invoke(this, markersCopy[i]);
                                    lastIndex = i;
                                }
                            }
                            lastPosSeen = currentPos;
                        }
                        else if (state == MediaPlaybackState.Paused || state == MediaPlaybackState.None)
                        {
                            // No estado parado/pausado, NÃO avançamos o cursor de destaque!
                            // Termina se a fala chegou ao fim de verdade (e não é só pausa/não inicializado)
                            if (state == MediaPlaybackState.None && lastIndex >= 0)
                            {
                                break;
                            }
                        }

                        if (lastIndex >= markersCopy.Count - 1) break;
                        await Task.Delay(15);
                    }
                }
                catch (OperationCanceledException) { }
                catch (Exception ex)
                {
                    _logger.LogWarning("[TTS] Falha no sync de destaque de palavra (karaokê/braille): " + ex.Message);
                }
            }, ct);
        }

        private List<WordBoundaryEventArgs> GenerateManualMarkers(string text, int indexOffset)
        {
            var list = new List<WordBoundaryEventArgs>();
            var chunks = Regex.Split(text, @"(?<=[,.!?:;\n])");
            
            // Estimativa cadenciada (Tempo Médio de Fala por caractere + pausas)
            double cpm = 1.0;
            try { cpm = _synthesizer!.Options.SpeakingRate; } catch { }
            
            double baseCharDelayMs = 75.0 / cpm; // Média de 75ms por caractere na velocidade 1.0
            TimeSpan cursorTime = TimeSpan.FromMilliseconds(150); 

            int cursor = 0;

            foreach (var chunk in chunks)
            {
                if (string.IsNullOrWhiteSpace(chunk)) continue;

                var parts = chunk.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int localCount = 0;
                
                foreach (var part in parts)
                {
                    int idx = text.IndexOf(part, cursor, StringComparison.OrdinalIgnoreCase);
                    if (idx == -1) idx = cursor;

                    list.Add(new WordBoundaryEventArgs
                    {
                        Text = part,
                        StartIndex = idx + indexOffset,
                        Length = part.Length,
                        ElapsedTime = cursorTime
                    });

                    // Calcula duração contextual da palavra (mais longa se tiver mais letras)
                    double wordDurationMs = part.Length * baseCharDelayMs;
                    wordDurationMs = Math.Clamp(wordDurationMs, 120.0 / cpm, 900.0 / cpm);

                    cursorTime += TimeSpan.FromMilliseconds(wordDurationMs + (30.0 / cpm));
                    cursor = idx + part.Length;

                    // Pausa curta a cada 5 palavras da frase
                    localCount++;
                    if (localCount >= 5)
                    {
                        cursorTime += TimeSpan.FromMilliseconds(80.0 / cpm);
                        localCount = 0;
                    }
                }

                // Pausas maiores de fim da frase/pontuação
                if (chunk.EndsWith(".") || chunk.EndsWith("!") || chunk.EndsWith("?"))
                    cursorTime += TimeSpan.FromMilliseconds(950.0 / cpm);
                else if (chunk.EndsWith(",") || chunk.EndsWith(":") || chunk.EndsWith(";"))
                    cursorTime += TimeSpan.FromMilliseconds(450.0 / cpm);
                else if (chunk.EndsWith("\n"))
                    cursorTime += TimeSpan.FromMilliseconds(550.0 / cpm);
            }

            return list;
        }
        public void TogglePause() 
        { 
            lock (_gate)
            {
                var state = _mediaPlayer.PlaybackSession.PlaybackState;
                if (state == MediaPlaybackState.Playing)
                {
                    _mediaPlayer.Pause();
                    _readingManuallyPaused = true;
                }
                else if (state == MediaPlaybackState.Paused || state == MediaPlaybackState.None)
                {
                    _readingManuallyPaused = false;
                    _readingPausedForAnnouncement = false;
                    _mediaPlayer.Play();
                }
            }
        }

        public void SyncTeleprompter(string text) { }

        public void Stop()
        {
            lock (_gate)
            {
                _teleprompterCts?.Cancel();
                _readingGeneration++;
                _readingActive = false;
                _readingPausedForAnnouncement = false;
                _readingManuallyPaused = false;
                // Pausa e volta ao início — NUNCA mexe no SpeechSynthesizer (a síntese pode
                // estar a decorrer noutra thread; ver SpeakReadingAsync).
                try
                {
                    _mediaPlayer.Pause();
                    if (_mediaPlayer.PlaybackSession.CanSeek)
                        _mediaPlayer.PlaybackSession.Position = TimeSpan.Zero;
                }
                catch { }
            }
        }

        public void Restart()
        {
            if (_mediaPlayer.PlaybackSession.CanSeek)
            {
                _mediaPlayer.PlaybackSession.Position = TimeSpan.Zero;
                _mediaPlayer.Play();
            }
        }

        /// <summary>Repete a leitura carregada desde o início (comando "repetir página" da linha braille).</summary>
        public Task RepeatPageAsync()
        {
            Restart();
            return Task.CompletedTask;
        }

        public void Forward(TimeSpan amount)
        {
            if (_mediaPlayer.PlaybackSession.CanSeek)
                _mediaPlayer.PlaybackSession.Position += amount;
        }

        public void Rewind(TimeSpan amount)
        {
            if (_mediaPlayer.PlaybackSession.CanSeek)
            {
                var currentPos = _mediaPlayer.PlaybackSession.Position;
                var newPos = currentPos - amount;
                _mediaPlayer.PlaybackSession.Position = newPos < TimeSpan.Zero ? TimeSpan.Zero : newPos;
            }
        }

        public void SetRate(double rate) { if (_synthesizer != null) _synthesizer.Options.SpeakingRate = rate; }
        public void SetVolume(double volume) { _mediaPlayer.Volume = _uiPlayer.Volume = Math.Clamp(volume, 0, 1); }

        // Armazenadas apenas — a voz só se aplica na próxima síntese (ApplyVoiceForSynthesis).
        public void SetVoice(string? voiceId) => _readingVoiceId = voiceId;
        public void SetMenuVoice(string? voiceId) => _menuVoiceId = voiceId;
        public string GetCurrentVoiceId() => _readingVoiceId ?? _synthesizer?.Voice?.Id ?? "";

        private VoiceInformation? ResolveVoice(string? voiceId)
        {
            if (string.IsNullOrEmpty(voiceId)) return null;
            if (_voiceCache.TryGetValue(voiceId, out var cached)) return cached;
            var info = SpeechSynthesizer.AllVoices.FirstOrDefault(x => x.Id == voiceId);
            if (info != null) _voiceCache[voiceId] = info;
            return info;
        }

        /// <summary>
        /// Opções da leitura silabada se ela estiver activa no perfil; null noutro caso
        /// (leitura normal).
        /// </summary>
        private SyllabicReadingBuilder.Options? ReadSyllabicOptions()
        {
            try
            {
                var profile = _profileService?.GetActiveProfileAsync().GetAwaiter().GetResult();
                if (profile == null || !profile.IsSyllabicReadingEnabled) return null;
                var o = new SyllabicReadingBuilder.Options
                {
                    MinSyllables = Math.Max(2, profile.MinSyllablesForSplit),
                    SyllableGapSec = profile.SyllableDelay > 0 ? profile.SyllableDelay : 0.3,
                    Language = _synthesizer!.Voice?.Language ?? "pt-PT",
                    VoiceId = _synthesizer.Voice?.Id ?? "",
                    Rate = _synthesizer.Options.SpeakingRate
                };
                // As pausas entre palavras e de fim de frase definidas no perfil aplicam-se
                // também à leitura silabada.
                if (profile.IsWordDelayEnabled && profile.WordDelay > 0)
                    o.WordGapSec = profile.WordDelay;
                if (profile.IsSentenceDelayEnabled && profile.SentenceDelay > 0)
                    o.SentenceGapSec = profile.SentenceDelay;
                return o;
            }
            catch (Exception ex)
            {
                _logger.LogWarning("[TTS] Falha a ler settings da leitura silabada: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Função de síntese para o <see cref="SyllabicReadingBuilder"/> (que pensa em bytes —
        /// pode ser testado sem motor), traduzida para a API do SpeechSynthesizer.
        /// Devolve o áudio completo na voz actual do sintetizador.
        /// </summary>
        private async Task<byte[]> SynthesizeToBytesAsync(string payload, bool isSsml, CancellationToken ct)
        {
            using var stream = isSsml
                ? await _synthesizer!.SynthesizeSsmlToStreamAsync(payload).AsTask(ct)
                : await _synthesizer!.SynthesizeTextToStreamAsync(payload).AsTask(ct);
            if (stream.Size == 0) throw new InvalidOperationException("stream vazio");
            var buf = new byte[stream.Size];
            using var rd = stream.GetInputStreamAt(0).AsStreamForRead();
            int read = 0;
            while (read < buf.Length)
            {
                int n = await rd.ReadAsync(buf, read, buf.Length - read, ct);
                if (n <= 0) break;
                read += n;
            }
            if (read < buf.Length) Array.Resize(ref buf, read);
            return buf;
        }

        // ====== Diagnóstico da leitura silabada ======
        /// <summary>Despeja no log da silabada a lista de vozes instaladas (uma linha por voz),
        /// uma única vez por processo. Tolerante a falha de motor.</summary>
        private void DumpVoicesToSilabadoLog()
        {
            if (_voicesDumpedToSilabadoLog) return;
            _voicesDumpedToSilabadoLog = true;
            _logger.Log($"[TTS] Diagnóstico da leitura silabada em: {SilabadoLog.Path}");
            try
            {
                var sb = new StringBuilder();
                foreach (var v in SpeechSynthesizer.AllVoices)
                    sb.AppendLine($"  {v.DisplayName} | {v.Language} | {v.Gender} | {v.Id}");
                SilabadoLog.LogBlock("VOZES INSTALADAS", sb.ToString().TrimEnd());
            }
            catch (Exception ex)
            {
                SilabadoLog.Log("VOZES INSTALADAS: erro " + ex.Message);
            }
        }

        /// <summary>Aplica a voz da próxima síntese: explícita > voz de menus (só anúncios,
        /// se definida) > voz de leitura. Voz ausente ou não instalada → voz por defeito da
        /// máquina.</summary>
        private void ApplyVoiceForSynthesis(bool isMenu, string? explicitVoiceId)
        {
            if (_synthesizer == null) return;
            string? voiceId = !string.IsNullOrEmpty(explicitVoiceId)
                ? explicitVoiceId
                : (isMenu ? (_menuVoiceId ?? _readingVoiceId) : _readingVoiceId);
            try
            {
                // Voz escolhida mas não instalada/ausente → cai na voz por
                // defeito da máquina (nunca fica mudo por o voiceId estar velho).
                _synthesizer.Voice = ResolveVoice(voiceId) ?? SpeechSynthesizer.DefaultVoice;
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[TTS] Falha a aplicar a voz '{voiceId}' (a usar a voz atual): {ex.Message}");
            }
        }

        public async Task<IEnumerable<VoiceDetail>> GetAvailableVoicesAsync()
        {
            var sw = Core.Diagnostics.PerfLog.BeginSection("WindowsTtsService.GetAvailableVoicesAsync");
            var src = SpeechSynthesizer.AllVoices;
            Core.Diagnostics.PerfLog.Mark($"AllVoices enumerated ({src.Count})", sw);
            var result = src.Select(v => new VoiceDetail
                { Id = v.Id, DisplayName = v.DisplayName, Language = v.Language, Gender = v.Gender.ToString() })
                .OrderBy(x => x.DisplayName).ToList();
            Core.Diagnostics.PerfLog.EndSection("WindowsTtsService.GetAvailableVoicesAsync", sw);
            return result;
        }

        public async Task SaveAudioToFileAsync(string text, string filePath)
        {
            bool isMp3 = string.Equals(Path.GetExtension(filePath), ".mp3", StringComparison.OrdinalIgnoreCase);

            await _synthSemaphore.WaitAsync(_cts.Token);
            SpeechSynthesisStream? audioStream;
            try
            {
                // Usa a voz de leitura. A voz é seleccionada dentro do mutex para não misturar
                // esta exportação com uma leitura que entretanto tenha mudado a voz.
                ApplyVoiceForSynthesis(isMenu: false, explicitVoiceId: null);
                audioStream = await _synthesizer!.SynthesizeTextToStreamAsync(text).AsTask(_cts.Token);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.LogError($"[TTS] Falha ao sintetizar texto para guardar na janela '{filePath}'.", ex);
                throw;
            }
            finally
            {
                _synthSemaphore.Release();
            }

            try
            {
                if (!isMp3)
                {
                    // Caminho standard: grava diretamente para .WAV (suportado nativamente em todas as edições do Windows)
                    using var fileStream = new FileStream(filePath, FileMode.Create);
                    await audioStream.AsStreamForRead().CopyToAsync(fileStream);
                    return;
                }

                // Caminho MP3: Grava para temporário em .WAV e transcodifica via Windows.Media.Transcoding.
                // Se o codec MP3 não estiver disponível, a exceção propaga-se para quem chamou.
                var tempDir = Path.GetTempPath();
                string tempWav = Path.Combine(tempDir, $"tts_{Guid.NewGuid()}.wav");

                try
                {
                    using (var fileStream = new FileStream(tempWav, FileMode.Create))
                    {
                        await audioStream.AsStreamForRead().CopyToAsync(fileStream);
                    }

                    var sourceFile = await StorageFile.GetFileFromPathAsync(tempWav);

                    var parentDir = Path.GetDirectoryName(filePath);
                    if (string.IsNullOrEmpty(parentDir))
                        throw new InvalidOperationException("Caminho de destino MP3 inválido.");

                    var destDir = await StorageFolder.GetFolderFromPathAsync(parentDir);
                    var destFile = await destDir.CreateFileAsync(Path.GetFileName(filePath), CreationCollisionOption.ReplaceExisting);

                    var profile = MediaEncodingProfile.CreateMp3(Windows.Media.MediaProperties.AudioEncodingQuality.Medium);
                    var transcoder = new MediaTranscoder();

                    var prepareResult = await transcoder.PrepareFileTranscodeAsync(sourceFile, destFile, profile);
                    if (!prepareResult.CanTranscode)
                        throw new InvalidOperationException($"Não foi possível transcodificar para MP3 ({prepareResult.FailureReason}). " +
                                                            $"O codec MP3 pode não estar disponível nesta edição do Windows.");

                    await prepareResult.TranscodeAsync();
                }
                finally
                {
                    try { if (File.Exists(tempWav)) File.Delete(tempWav); } catch { }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"[TTS] Falha ao transcodificar/guardar áudio TTS na janela '{filePath}'.", ex);
                throw;
            }
            finally
            {
                audioStream?.Dispose();
            }
        }

        public async Task PlayAudioFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath)) return;
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(filePath);
                lock (_gate)
                {
                    if (_isDisposed) return;
                    _teleprompterCts?.Cancel();
                    _readingGeneration++;
                    CutAnnouncement_Locked();
                    _readingActive = true;
                    _readingPausedForAnnouncement = false;
                    _readingManuallyPaused = false;
                    _mediaPlayer.Source = MediaSource.CreateFromStorageFile(file);
                    _mediaPlayer.Play();
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning($"[TTS] Falha a reproduzir o ficheiro de áudio '{filePath}': {ex.Message}");
            }
        }
        public void Detach()
        {
            if (_mediaElement != null)
            {
                _mediaElement.SetMediaPlayer(null);
                _mediaElement = null;
            }
        }

        public void Cleanup()
        {
            lock (_cleanupLock)
            {
                if (_isDisposed) return;
                _isDisposed = true;
                _cts.Cancel();
            }

            Detach();
            _mediaPlayer?.Dispose();
            _uiPlayer?.Dispose();
            _synthesizer?.Dispose();
        }

        public void Dispose()
        {
            Cleanup();
            GC.SuppressFinalize(this);
        }

        private sealed class ReadyReading
        {
            public Windows.Storage.Streams.IRandomAccessStream Stream = null!;
            public int BaseOffset;
            public string ContentType = "";
            public string Text = "";
            public List<WordBoundaryEventArgs> Markers = new List<WordBoundaryEventArgs>();
        }
    }
}
