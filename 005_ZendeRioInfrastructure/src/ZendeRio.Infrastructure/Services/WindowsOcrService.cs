/*
 * Wraps the Windows OCR engine so an image file can be turned into flowing plain text,
 * line-by-line text, or a paragraph/sentence/word structure with word boxes scaled to the image
 * size. One engine is built in the constructor for pt-PT, or from the user's profile languages,
 * and every recognition call shares it. SetLanguage rebuilds that engine only for a different tag
 * that is installed. Each recognition method runs the licensing check, decodes the file into a
 * Bgra8 bitmap and passes the OcrResult to a formatter. The structured path can try four
 * rotations, keep the one with the most words from a frequent-word list, and overwrite the image
 * file with the rotated pixels so they match the returned coordinates.
 */
using Windows.Graphics.Imaging;
using Windows.Media.Ocr;
using Windows.Storage;
using Windows.Storage.Streams;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace ZendeRio.Infrastructure.Services
{
    public class WindowsOcrService : IOcrService
    {
        /// <summary>
        /// Shared by all recognition methods; stays null when no supported language pack could be
        /// used, and each public method checks it before doing any work.
        /// </summary>
        private OcrEngine? _ocrEngine;
        /// <summary>
        /// Set only after an engine is created successfully; SetLanguage compares against it to
        /// skip rebuilding for the tag already in use.
        /// </summary>
        private string? _currentLanguageTag;
        private readonly ILoggerService _logger;
        private readonly ILicensingService _licensingService;

        public WindowsOcrService(ILoggerService logger, ILicensingService licensingService)
        {
            _logger = logger;
            _licensingService = licensingService;

            // Builds the engine eagerly so IsReadyAsync can report readiness right after
            // construction; a failure here is only logged.
            TryInitializeEngine("pt-PT");
        }

        /// <summary>
        /// Replaces _ocrEngine for the given tag, falling back to the profile languages when that
        /// tag is not supported, and logs the result; if a call throws, the previous engine is
        /// kept.
        /// </summary>
        private void TryInitializeEngine(string languageTag)
        {
            try
            {
                if (OcrEngine.IsLanguageSupported(new Windows.Globalization.Language(languageTag)))
                {
                    _ocrEngine = OcrEngine.TryCreateFromLanguage(new Windows.Globalization.Language(languageTag));
                }
                else
                {
                    // The fallback engine may use another language, yet the requested tag is still
                    // recorded below, so a later SetLanguage with that same tag returns early.
                    _ocrEngine = OcrEngine.TryCreateFromUserProfileLanguages();
                }

                if (_ocrEngine == null)
                {
                    _logger.LogError("[OCR] CRÍTICO: Nenhum motor de linguagem suportado encontrado. Verifique 'Configurações > Hora e Idioma'.", null);
                }
                else
                {
                    _currentLanguageTag = languageTag;
                    _logger.Log($"[OCR] Motor inicializado. Idioma: {_ocrEngine.RecognizerLanguage.DisplayName}");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[OCR] Erro ao inicializar motor.", ex);
            }
        }

        /// <summary>
        /// Ignores blank tags and, case-insensitively, the tag already recorded, so for example
        /// "PT-pt" after "pt-PT" does nothing.
        /// </summary>
        public void SetLanguage(string languageTag)
        {
            if (string.IsNullOrWhiteSpace(languageTag)) return;
            if (string.Equals(languageTag, _currentLanguageTag, StringComparison.OrdinalIgnoreCase)) return;

            // Só reconstruir se o pacote estiver instalado — caso contrário mantém-se o motor actual.
            try
            {
                if (!OcrEngine.IsLanguageSupported(new Windows.Globalization.Language(languageTag)))
                {
                    _logger.Log($"[OCR] Idioma '{languageTag}' não instalado — mantido o motor actual.");
                    return;
                }
            }
            catch
            {
                // A failing support check leaves the current engine untouched, with nothing
                // logged.
                return;
            }

            TryInitializeEngine(languageTag);
        }

        public Task<bool> IsReadyAsync()
        {
            return Task.FromResult(_ocrEngine != null);
        }

        /// <summary>
        /// Returns readable text with hyphenated line breaks joined; failures come back as message
        /// strings rather than exceptions from inside the try block, so callers always get a
        /// string.
        /// </summary>
        public async Task<string> RecognizeTextAsync(string imagePath)
        {
            // Runs before the engine check, so the licensing check applies even when OCR could not
            // start.
            _licensingService.EnsureActive();

            if (_ocrEngine == null)
            {
                _logger.LogWarning("[OCR] Reconhecimento abortado: motor nulo (pacote de idioma em falta?).");
                return "Erro: Motor de OCR não inicializado (Verifique pacotes de idioma).";
            }

            try
            {
                _logger.Log($"[OCR] A processar imagem: {imagePath}");
                
                // The file, stream, decode and RecognizeAsync steps are the same pipeline used by
                // the two other recognition methods.
                StorageFile file = await StorageFile.GetFileFromPathAsync(imagePath);
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                    using (SoftwareBitmap sb = await decoder.GetSoftwareBitmapAsync(
                        BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied))
                    {
                        OcrResult result = await _ocrEngine.RecognizeAsync(sb);
                        
                        string extractedText = ExtractText(result);
                        _logger.Log($"[OCR] Concluído. Texto extraído: {extractedText.Length} caracteres.");
                        
                        return extractedText;
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"[OCR] Erro ao reconhecer texto em '{imagePath}'", ex);
                return "Não foi possível ler o texto desta imagem.";
            }
        }

        /// <summary>
        /// Joins all OCR lines into one flowing string; an image with no lines yields a fixed
        /// message instead of an empty string.
        /// </summary>
        private string ExtractText(OcrResult result)
        {
            if (result.Lines.Count == 0)
            {
                // Nota: Isto é normal em imagens que são apenas ilustrações sem texto
                return "Nenhum texto detetado na imagem."; 
            }

            var sb = new StringBuilder();
            
            // Itera sobre as linhas e aplica correções básicas de formatação para leitura
            foreach (var line in result.Lines)
            {
                string lineText = line.Text.Trim();
                
                // Se a linha termina com hifen, provavelmente é uma divisão de sílaba
                // Remove o hifen e junta à próxima linha (sem espaço extra)
                if (lineText.EndsWith("-"))
                {
                    sb.Append(lineText.Substring(0, lineText.Length - 1));
                }
                else
                {
                    sb.Append(lineText);
                    sb.Append(" ");
                }
            }

            // Normalização final de espaços duplos
            string finalized = Regex.Replace(sb.ToString(), @"\s+", " ");
            
            // Correção de espaço antes de pontuação comum (virgula, ponto, etc)
            finalized = finalized.Replace(" ,", ",").Replace(" .", ".").Replace(" ;", ";");
            
            return finalized.Trim();
        }

        public async Task<string> RecognizeTextWithLayoutAsync(string imagePath)
        {
            // Same licensing and engine checks as RecognizeTextAsync, but the output keeps one OCR
            // line per text line.
            _licensingService.EnsureActive();

            if (_ocrEngine == null)
            {
                _logger.LogWarning("[OCR Layout] Reconhecimento abortado: motor nulo (pacote de idioma em falta?).");
                return "Erro: Motor de OCR não inicializado.";
            }

            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(imagePath);
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                    using (SoftwareBitmap sb = await decoder.GetSoftwareBitmapAsync(
                        BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied))
                    {
                        OcrResult result = await _ocrEngine.RecognizeAsync(sb);
                        return ExtractTextPreservingLayout(result);
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"[OCR Layout] Erro ao processar layout em '{imagePath}'", ex);
                return "Erro ao processar formatação.";
            }
        }

        /// <summary>
        /// Extrai texto de um OcrResult preservando quebras de linha
        /// (cada linha OCR ocupa uma linha no texto final).
        /// Usado pelo modo de leitura fiel ao layout.
        /// </summary>
        private string ExtractTextPreservingLayout(OcrResult result)
        {
            // Unlike ExtractText, no lines gives an empty string rather than a message.
            if (result.Lines.Count == 0) return "";

            var sb = new StringBuilder();
            foreach (var line in result.Lines)
            {
                sb.Append(line.Text.Trim());
                // AppendLine uses Environment.NewLine, so the result ends with a line break after
                // the last OCR line.
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns an empty structure when the engine is null; on an exception it returns whatever
        /// structure had been built before the failure.
        /// </summary>
        public async Task<Core.Models.PageNavigationStructure> RecognizeStructuredTextAsync(
            string imagePath,
            bool trustOrientation = false)
        {
            _licensingService.EnsureActive();
            var structure = new Core.Models.PageNavigationStructure();

            if (_ocrEngine == null)
            {
                _logger.LogWarning("[OCR Structured] Motor nulo — página devolvida sem texto (pacote de idioma em falta?).");
                return structure;
            }

            try
            {
                StorageFile file = await StorageFile.GetFileFromPathAsync(imagePath);
                using (IRandomAccessStream stream = await file.OpenAsync(FileAccessMode.Read))
                {
                    BitmapDecoder decoder = await BitmapDecoder.CreateAsync(stream);
                    using (SoftwareBitmap sb = await decoder.GetSoftwareBitmapAsync(
                        BitmapPixelFormat.Bgra8, BitmapAlphaMode.Premultiplied))
                    {
                        // Com trustOrientation confia-se na orientação do ficheiro;
                        // caso contrário escolhe-se a melhor orientação por OCR.
                        OcrResult result;
                        BitmapRotation appliedRotation;
                        SoftwareBitmap? bitmapToUse;
                        // With trustOrientation, OCR runs once on the decoded bitmap, and
                        // bitmapToUse stays null so the original dimensions are used below.
                        if (trustOrientation)
                        {
                            result = await _ocrEngine.RecognizeAsync(sb);
                            appliedRotation = BitmapRotation.None;
                            bitmapToUse = null;
                            _logger.Log($"[OCR Structured] '{imagePath}' → orientação de confiança (auto-rotação desligada).");
                        }
                        else
                        {
                            (result, appliedRotation, bitmapToUse) = await OcrWithAutoRotationAsync(sb);
                        }

                        // Dimensions come from the bitmap OCR actually read, because a 90° or 270°
                        // rotation swaps width and height, and word boxes are divided by these
                        // values.
                        double imgW = (bitmapToUse ?? sb).PixelWidth;
                        double imgH = (bitmapToUse ?? sb).PixelHeight;

                        structure = BuildStructureFromOcrResult(result, imgW, imgH);
                        structure.RotationAppliedDegrees = BitmapRotationToDegrees(appliedRotation);

                        _logger.Log($"[OCR Structured] '{imagePath}' → rotação aplicada: {structure.RotationAppliedDegrees}°, palavras: {result.Lines.Sum(l => l.Words.Count)}");

                        // Se houve rotação, grava a imagem já orientada para coincidir com as coordenadas do texto.
                        if (appliedRotation != BitmapRotation.None && bitmapToUse != null)
                        {
                            // Releases the read stream on this same file before it is reopened for
                            // writing; the pixels are already held in the decoded bitmap.
                            stream.Dispose();
                            // Overwrites the source image with the rotated pixels so the saved
                            // image and the box coordinates share one orientation.
                            await SaveSoftwareBitmapToFileAsync(bitmapToUse, imagePath);
                            _logger.Log($"[OCR Structured] Imagem rodada gravada em '{imagePath}'.");
                        }

                        // When the 0° result wins, bitmapToUse is the decoded bitmap itself, which
                        // the enclosing using block disposes, so only a separate rotated copy is
                        // disposed here.
                        if (bitmapToUse != null && bitmapToUse != sb)
                            bitmapToUse.Dispose();
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.LogError($"[OCR Structured] Erro ao processar '{imagePath}'", ex);
            }

            return structure;
        }

        /// <summary>
        /// Corre OCR em 4 orientações e escolhe a melhor pelo número de
        /// palavras portuguesas comuns e, em empate, pela pontuação.
        /// Só troca do 0° quando outra orientação é estritamente
        /// melhor — páginas já direitas não são rodadas.
        /// </summary>
        private async Task<(OcrResult result, BitmapRotation rotation, SoftwareBitmap? rotatedBitmap)>
            OcrWithAutoRotationAsync(SoftwareBitmap originalBitmap)
        {
            // The unrotated result is the starting best; each candidate below rotates the original
            // bitmap, so the angles are absolute rather than cumulative.
            OcrResult bestResult = await _ocrEngine!.RecognizeAsync(originalBitmap);
            double bestScore = ScoreOcrResult(bestResult);
            int bestCommonWords = CountCommonWords(bestResult);
            BitmapRotation bestRotation = BitmapRotation.None;
            SoftwareBitmap? bestBitmap = originalBitmap;

            _logger.LogDebug(
                $"[OCR Rotate] 0° → score={bestScore:F1}, TextAngle={bestResult.TextAngle?.ToString("F1") ?? "null"}, common={bestCommonWords}");

            var rotations = new[] { BitmapRotation.Clockwise90Degrees, BitmapRotation.Clockwise180Degrees, BitmapRotation.Clockwise270Degrees };
            foreach (var rot in rotations)
            {
                SoftwareBitmap rotated = await RotateSoftwareBitmapAsync(originalBitmap, rot);
                OcrResult result = await _ocrEngine.RecognizeAsync(rotated);
                double score = ScoreOcrResult(result);
                int common = CountCommonWords(result);

                _logger.LogDebug($"[OCR Rotate] {BitmapRotationToDegrees(rot)}° → score={score:F1}, common={common}");

                // Critério primário: mais palavras comuns portuguesas.
                // Critério de desempate: score combinado.
                bool isBetter = common > bestCommonWords ||
                                (common == bestCommonWords && common > 0 && score > bestScore);

                if (isBetter)
                {
                    // The replaced best bitmap is a rotated copy owned here, so it is disposed;
                    // the original belongs to the caller and is never disposed here.
                    if (bestBitmap != null && bestBitmap != originalBitmap)
                        bestBitmap.Dispose();

                    bestResult = result;
                    bestScore = score;
                    bestCommonWords = common;
                    bestRotation = rot;
                    bestBitmap = rotated;
                }
                else
                {
                    rotated.Dispose();
                }
            }

            _logger.LogDebug($"[OCR Rotate] Vencedora: {BitmapRotationToDegrees(bestRotation)}° com score {bestScore:F1}");
            // The caller owns the returned bitmap when it is not the original passed in.
            return (bestResult, bestRotation, bestBitmap);
        }

        /// <summary>
        /// Conta, entre as palavras reconhecidas, quantas são frequentes
        /// em português (texto bem orientado contém muitas destas).
        /// </summary>
        private static int CountCommonWords(OcrResult result)
        {
            int common = 0;
            foreach (var line in result.Lines)
            {
                foreach (var word in line.Words)
                {
                    // Surrounding punctuation and quotes are stripped so that "não," or "(de"
                    // still match; the lookup ignores case.
                    string w = (word.Text ?? string.Empty).Trim(',', '.', ';', ':', '!', '?', '"', '(', ')', '«', '»', '“', '”');
                    if (CommonPortugueseWords.Contains(w))
                        common++;
                }
            }
            return common;
        }

        /// <summary>
        /// Scores a result as 100 per listed word plus the total character count; for example, 5
        /// words of 20 characters in total with 2 listed words give 200 + 5*4 = 220.
        /// </summary>
        private static double ScoreOcrResult(OcrResult result)
        {
            if (result.Lines.Count == 0) return 0;

            int totalWords = 0;
            int totalLength = 0;
            int commonPortugueseWords = 0;

            foreach (var line in result.Lines)
            {
                foreach (var word in line.Words)
                {
                    string w = word.Text ?? string.Empty;
                    totalWords++;
                    totalLength += w.Length;

                    // Verificar se é uma palavra comum portuguesa
                    string cleanWord = w.Trim(',', '.', ';', ':', '!', '?', '"', '(', ')', '«', '»', '“', '”');
                    if (CommonPortugueseWords.Contains(cleanWord))
                    {
                        commonPortugueseWords++;
                    }
                }
            }

            // Guards the division when there are lines but none of them has words.
            if (totalWords == 0) return 0;

            double avgWordLength = (double)totalLength / totalWords;
            
            // Cada palavra portuguesa comum vale 100 pontos;
            // soma-se ainda o comprimento total das palavras.
            return (commonPortugueseWords * 100.0) + (totalWords * avgWordLength);
        }

        // Palavras curtas e muito frequentes em português,
        // usadas para escolher a orientação do OCR.
        private static readonly HashSet<string> CommonPortugueseWords = new(StringComparer.OrdinalIgnoreCase)
        {
            "de", "a", "o", "e", "que", "do", "da", "em", "um", "para", "é", "com", "não",
            "uma", "os", "no", "se", "na", "por", "mais", "as", "dos", "como", "mas", "foi",
            "ao", "ele", "das", "tem", "à", "seu", "sua", "ou", "ser", "quando", "muito", "há",
            "nos", "já", "está", "eu", "também", "só", "pelo", "pela", "até", "isso", "ela", "entre",
            "depois", "sem", "mesmo", "aos", "seus", "suas", "nem", "às", "deles", "esse", "eles", "estão",
            "você", "essa", "num", "nem", "lhe", "deles", "essas", "esses", "pelas", "este", "esta", "estas",
            "estes", "este", "ter", "tinha", "tem", "fui", "foi", "são", "do", "da", "the", "of", "and", "to", "in", "is"
        };

        /// <summary>
        /// Returns a new bitmap that the caller must dispose; None yields a plain copy.
        /// </summary>
        private static async Task<SoftwareBitmap> RotateSoftwareBitmapAsync(SoftwareBitmap source, BitmapRotation rotation)
        {
            if (rotation == BitmapRotation.None)
                return SoftwareBitmap.Copy(source);

            using var memoryStream = new InMemoryRandomAccessStream();
            {
                // The bitmap is round-tripped through an in-memory PNG because the rotation is
                // applied through a BitmapTransform, which only the decoder accepts.
                var encoder = await BitmapEncoder.CreateAsync(BitmapEncoder.PngEncoderId, memoryStream);
                encoder.SetSoftwareBitmap(source);
                await encoder.FlushAsync();

                // reler como decoder para aplicar transformação de rotação sem perda de pixel
                var decoder = await BitmapDecoder.CreateAsync(memoryStream);
                var transform = new BitmapTransform { Rotation = rotation };
                return await decoder.GetSoftwareBitmapAsync(
                    BitmapPixelFormat.Bgra8,
                    BitmapAlphaMode.Premultiplied,
                    transform,
                    ExifOrientationMode.IgnoreExifOrientation,
                    ColorManagementMode.DoNotColorManage);
            }
        }

        /// <summary>
        /// The encoder is chosen from the file extension, and anything not listed is written as
        /// PNG.
        /// </summary>
        private static async Task SaveSoftwareBitmapToFileAsync(SoftwareBitmap bitmap, string filePath)
        {
            var file = await StorageFile.GetFileFromPathAsync(filePath);
            var ext = System.IO.Path.GetExtension(filePath).ToLowerInvariant();
            var guid = ext switch
            {
                ".jpg" or ".jpeg" => BitmapEncoder.JpegEncoderId,
                ".bmp" => BitmapEncoder.BmpEncoderId,
                ".tif" or ".tiff" => BitmapEncoder.TiffEncoderId,
                _ => BitmapEncoder.PngEncoderId
            };

            using var stream = await file.OpenAsync(FileAccessMode.ReadWrite);
            // Truncates the file so that bytes from a longer original image cannot remain after
            // the new encoding.
            stream.Size = 0;
            var encoder = await BitmapEncoder.CreateAsync(guid, stream);
            encoder.SetSoftwareBitmap(bitmap);
            await encoder.FlushAsync();
        }

        /// <summary>
        /// Any value other than the three clockwise rotations maps to 0.
        /// </summary>
        private static int BitmapRotationToDegrees(BitmapRotation rotation) => rotation switch
        {
            BitmapRotation.Clockwise90Degrees => 90,
            BitmapRotation.Clockwise180Degrees => 180,
            BitmapRotation.Clockwise270Degrees => 270,
            _ => 0
        };

        /// <summary>
        /// Groups OCR lines into paragraphs by vertical gaps and builds FullText, with paragraphs
        /// separated by "\n\n" and no separator after the last one.
        /// </summary>
        private PageNavigationStructure BuildStructureFromOcrResult(OcrResult result, double imageWidth, double imageHeight)
        {
            var navStructure = new PageNavigationStructure();
            if (result.Lines.Count == 0) return navStructure;

            var fullText = new StringBuilder();
            var paragraphs = new List<ParagraphNode>();
            
            // Agrupar linhas em parágrafos baseado no espaço vertical entre linhas no layout
            double? lastLineBottom = null;
            var currentParagraph = new ParagraphNode { Id = 1 };
            var currentParagraphText = new StringBuilder();
            var currentParagraphWords = new List<OcrWord>();

            foreach (var line in result.Lines)
            {
                // A line's top is its highest word and its height is its tallest word; a line with
                // no words counts as top 0 and height 0.
                double lineTop = line.Words.Any() ? line.Words.Min(w => w.BoundingRect.Top) : 0;
                double maxLineHeight = line.Words.Any() ? line.Words.Max(w => w.BoundingRect.Height) : 0;
                
                // Se o espaço vertical for maior que 60% da altura da linha, consideramos novo parágrafo
                if (lastLineBottom != null && (lineTop - lastLineBottom.Value) > (maxLineHeight * 0.6))
                {
                    // Finaliza parágrafo atual
                    ProcessParagraph(currentParagraph, currentParagraphText.ToString(), fullText.Length, currentParagraphWords, imageWidth, imageHeight);
                    fullText.Append(currentParagraphText.ToString());
                    fullText.Append("\n\n");
                    paragraphs.Add(currentParagraph);

                    // Novo parágrafo
                    currentParagraph = new ParagraphNode { Id = paragraphs.Count + 1 };
                    currentParagraphText.Clear();
                    currentParagraphWords.Clear();
                }

                // Each line is followed by one space, so paragraph text and its range end with a
                // trailing space.
                currentParagraphText.Append(line.Text).Append(" ");
                foreach (var word in line.Words)
                {
                    currentParagraphWords.Add(word);
                }
                
                // The next line's gap is measured from this bottom edge.
                lastLineBottom = lineTop + maxLineHeight;
            }

            // Processar último parágrafo
            if (currentParagraphText.Length > 0)
            {
                ProcessParagraph(currentParagraph, currentParagraphText.ToString(), fullText.Length, currentParagraphWords, imageWidth, imageHeight);
                fullText.Append(currentParagraphText.ToString());
                paragraphs.Add(currentParagraph);
            }

            navStructure.Paragraphs = paragraphs;
            navStructure.FullText = fullText.ToString();
            return navStructure;
        }

        /// <summary>
        /// Fills the paragraph's range, its sentences and their words; every range is an absolute
        /// offset into FullText.
        /// </summary>
        private void ProcessParagraph(ParagraphNode paragraph, string text, int globalOffset, List<OcrWord> ocrWords, double imageWidth, double imageHeight)
        {
            paragraph.Range.Start = globalOffset;
            paragraph.Range.End = globalOffset + text.Length;

            // Separar em frases (simplificado: por ponto, exclamação ou interrogação)
            var sentenceMatches = Regex.Matches(text, @".+?(?:[.!?]+(?=\s|$)|$)");
            
            // Counts tokens across the whole paragraph so they can be paired in order with the
            // paragraph's OCR words.
            int wordIndex = 0;
            foreach (Match sentMatch in sentenceMatches)
            {
                string sentenceText = sentMatch.Value.Trim();
                if (string.IsNullOrWhiteSpace(sentenceText)) continue;

                var sentence = new SentenceNode
                {
                    Id = paragraph.Sentences.Count + 1,
                    Text = sentenceText,
                    Range = new TextRange(globalOffset + sentMatch.Index, globalOffset + sentMatch.Index + sentMatch.Length)
                };

                // Espaços iniciais removidos pelo Trim, para alinhar as posições das palavras
                int leadingSpaces = sentMatch.Value.Length - sentMatch.Value.TrimStart().Length;

                // Associar palavras na frase
                var wordsInSentence = sentenceText.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                int localWordIdx = 0;
                foreach (var wText in wordsInSentence)
                {
                    // Encontrar a posição da palavra dentro da frase
                    int wordPos = sentenceText.IndexOf(wText, localWordIdx);
                    WordBox box = default;

                    // Tentar casar pela posição da palavra se o OCR segue a ordem
                    if (wordIndex < ocrWords.Count && imageWidth > 0 && imageHeight > 0)
                    {
                        var r = ocrWords[wordIndex].BoundingRect;
                        // Coordinates are fractions of the image size, so X=200 on a
                        // 1000-pixel-wide image becomes 0.2.
                        box = new WordBox(
                            r.X / imageWidth,
                            r.Y / imageHeight,
                            r.Width / imageWidth,
                            r.Height / imageHeight);
                    }
                    // Advances even when no box was assigned, so the pairing stays in order.
                    wordIndex++;

                    sentence.Words.Add(new WordNode
                    {
                        Text = wText,
                        Range = new TextRange(sentence.Range.Start + leadingSpaces + wordPos, sentence.Range.Start + leadingSpaces + wordPos + wText.Length),
                        Box = box
                    });

                    localWordIdx = wordPos + wText.Length;
                }

                paragraph.Sentences.Add(sentence);
            }
        }
    }
}
