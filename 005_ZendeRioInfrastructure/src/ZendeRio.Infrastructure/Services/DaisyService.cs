/*
 * Turns a DAISY talking book into a list of chapters, each with a title, text and heading level.
 * The book can be a folder, an ncc.html file or a .zip/.daisy archive. ExtractChaptersAsync
 * resolves the input to a root folder, extracting archives into a fresh temporary folder that it
 * deletes afterwards, and picks the 2.02 or 3.0 parser by which index files exist. The 2.02 path
 * walks the ncc.html headings and cuts each linked text file between consecutive anchors. The 3.0
 * path reads the OPF manifest and spine and the NCX navigation, and for audio-only books it also
 * reads the SMIL files that point into the DTBook. Shared helpers load XML leniently, guess file
 * encodings, keep resolved paths under the root and normalise whitespace.
 */
using System.IO.Compression;
using System.Net;
using System.Text.RegularExpressions;
using System.Text;
using System.Xml.Linq;
using System.Xml;
using HtmlAgilityPack;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services;

/// <summary>
/// Serviço de extração de todo o texto de livros no formato DAISY (v2.02 e v3.0),
/// em pasta já extraída ou em arquivo .zip, detectados e extraídos automaticamente.
/// </summary>
public class DaisyService : IDaisyService
{
    /// <summary>
    /// Receives diagnostic messages: the chosen root and version, and failures when deleting the
    /// temporary folder or reading the DTBook or NCX.
    /// </summary>
    private readonly ILoggerService _logger;

    /// <summary>
    /// Result of DetectVersion; Unknown makes ExtractChaptersAsync throw and IsDaisyPathAsync
    /// return false.
    /// </summary>
    private enum DaisyVersion { Unknown, V2_02, V3 }

    /// <summary>Entrada NCX: título, nível (h1/h2) e referência ao conteúdo (href#anchor).</summary>
    private record NcxEntry(string Title, int Level, string Src);

    public DaisyService(ILoggerService logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Checks the path without extracting anything. For an archive, a root of "peek" means an entry
    /// named ncc.html or ending in .opf was listed; for a folder or an ncc.html file, the folder is
    /// searched recursively. Any exception, such as a corrupt archive, yields false instead of
    /// propagating.
    /// </summary>
    public async Task<bool> IsDaisyPathAsync(string path)
    {
        try
        {
            var (root, _) = await ResolveRootAsync(path, peekOnly: true);
            if (string.IsNullOrEmpty(root)) return false;
            return root == "peek" || DetectVersion(root) != DaisyVersion.Unknown;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Throws InvalidOperationException when neither ncc.html nor any .opf file is found. This also
    /// covers a blank, missing or non-archive path, because the root is then empty and its version
    /// is Unknown.
    /// </summary>
    public async Task<List<DaisyChapter>> ExtractChaptersAsync(string path)
    {
        string root = string.Empty;
        // Set only when an archive was extracted, so a folder passed in by the caller is never
        // deleted.
        string? tempToCleanup = null;

        try
        {
            (root, tempToCleanup) = await ResolveRootAsync(path, peekOnly: false);
            var version = DetectVersion(root);
            _logger.Log($"[DAISY] root='{root}', versão={version}");

            List<DaisyChapter> raw = version switch
            {
                DaisyVersion.V2_02 => ParseDaisy2(root),
                DaisyVersion.V3    => ParseDaisy3(root),
                _ => throw new InvalidOperationException("Não foi possível detetar a versão DAISY (faltam ncc.html ou *.opf).")
            };

            // Chapters whose text is empty or whitespace are dropped here, after parsing, so the
            // parsers may emit them freely.
            return raw.Where(c => !string.IsNullOrWhiteSpace(c.Text)).ToList();
        }
        finally
        {
            // Runs even when parsing throws; a deletion failure is logged rather than thrown, so
            // it cannot replace the parser's exception or result.
            if (!string.IsNullOrEmpty(tempToCleanup))
            {
                try { Directory.Delete(tempToCleanup, true); }
                catch (Exception ex) { _logger.Log($"[DAISY] Falha ao apagar temp '{tempToCleanup}': {ex.Message}"); }
            }
        }
    }

    /// <summary>
    /// Resolve o caminho recebido para a pasta raiz do DAISY:
    ///  - Já é pasta → usa diretamente.
    ///  - É .zip → extrai para temp; se peekOnly, devolve "peek" sem extrair.
    ///  - É mp3 / outro ficheiro qualquer → devolve string.Empty para sinalizar inválido.
    /// </summary>
    private async Task<(string root, string? temp)> ResolveRootAsync(string path, bool peekOnly)
    {
        if (string.IsNullOrWhiteSpace(path)) return (string.Empty, null);

        // The folder check comes first, so a folder whose name ends in .zip is still read as a
        // folder.
        if (Directory.Exists(path)) return (path, null);

        if (File.Exists(path))
        {
            // ncc.html (DAISY 2.02) → a pasta onde está.
            if (Path.GetFileName(path).Equals("ncc.html", StringComparison.OrdinalIgnoreCase)) return (Path.GetDirectoryName(path)!, null);
            var ext = Path.GetExtension(path).ToLowerInvariant();
            // Only .zip and .daisy files are opened as archives; any other file, audio included,
            // returns an empty root.
            if (ext != ".zip" && ext != ".daisy") return (string.Empty, null);

            if (peekOnly)
            {
                // Only the archive's entry list is read. The "peek" marker is not a real path, and
                // DetectVersion maps it to Unknown.
                using var zip = ZipFile.OpenRead(path);
                bool hasNcc = zip.Entries.Any(e => Path.GetFileName(e.FullName).Equals("ncc.html", StringComparison.OrdinalIgnoreCase));
                bool hasOpf = zip.Entries.Any(e => Path.GetExtension(e.FullName).Equals(".opf", StringComparison.OrdinalIgnoreCase));
                return (hasNcc || hasOpf ? "peek" : string.Empty, null);
            }

            // A new GUID-named folder per call keeps concurrent extractions apart. The same path
            // is returned twice, as both the root and the folder the caller must delete.
            var temp = Path.Combine(Path.GetTempPath(), $"zenderio-daisy-{Guid.NewGuid():N}");
            Directory.CreateDirectory(temp);
            // Extraction is pushed to the thread pool so the awaiting caller is not blocked while
            // files are written.
            await Task.Run(() => ZipFile.ExtractToDirectory(path, temp));
            return (temp, temp);
        }

        return (string.Empty, null);
    }

    private DaisyVersion DetectVersion(string root)
    {
        if (root == "peek" || string.IsNullOrEmpty(root)) return DaisyVersion.Unknown;

        // Both searches are recursive, so the index files may sit in any subfolder, as when an
        // archive wraps the book in one folder. When both kinds exist, ncc.html wins and the book
        // is parsed as 2.02.
        bool hasNcc = Directory.EnumerateFiles(root, "ncc.html", SearchOption.AllDirectories).Any();
        bool hasOpf = Directory.EnumerateFiles(root, "*.opf", SearchOption.AllDirectories).Any();

        if (hasNcc) return DaisyVersion.V2_02;
        if (hasOpf) return DaisyVersion.V3;
        return DaisyVersion.Unknown;
    }

    // ------------------------------------------------------------------
    //  DAISY 2.02
    // ------------------------------------------------------------------

    private List<DaisyChapter> ParseDaisy2(string root)
    {
        // Uses the first ncc.html the recursive search yields; DetectVersion already found at
        // least one, so First does not throw here.
        var nccPath = Directory.EnumerateFiles(root, "ncc.html", SearchOption.AllDirectories).First();
        var nccDir  = Path.GetDirectoryName(nccPath)!;

        // The parser's own encoding sniffing is off; DetectEncoding decides from the file's
        // declaration and defaults to UTF-8.
        var nccDoc = new HtmlDocument { OptionAutoCloseOnEnd = true, OptionReadEncoding = false };
        nccDoc.Load(nccPath, DetectEncoding(nccPath));

        // Each heading in the navigation file becomes at most one chapter; a null result from
        // SelectNodes becomes an empty collection.
        var headings = nccDoc.DocumentNode.SelectNodes("//h1|//h2|//h3|//h4|//h5|//h6") ?? new HtmlNodeCollection(null);

        // Caches parsed SMIL files by path, so several headings pointing into one SMIL file parse
        // it once.
        var readDocs = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        var entries  = new List<(int order, string title, string textFilePath, string anchor)>();

        foreach (var heading in headings)
        {
            var link = heading.SelectSingleNode(".//a[@href]");
            if (link == null) continue;

            var href = link.GetAttributeValue("href", "");
            if (string.IsNullOrEmpty(href)) continue;

            var title     = CleanText(link.InnerText);
            // The heading level comes from the tag name (h3 gives 3) and is passed as the
            // chapter's third value.
            var order     = int.Parse(heading.Name[1..]);
            var (file, a) = SplitHrefAnchor(href);
            var filePath  = Path.GetFullPath(Path.Combine(nccDir, file));
            // Targets that resolve outside the book root, for example through ../ segments, are
            // skipped. The check is repeated after SMIL redirection because the SMIL text src can
            // point elsewhere again.
            if (!IsInsideRoot(root, filePath)) continue;

            // SMIL puro (narração sem XML texto): resolve o texto via <text src="DTBOOK.xml#id"/>
            if (file.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))
            {
                // The SMIL par anchor is swapped for the text file and fragment it references; if
                // none resolves, the entry keeps pointing at the SMIL file.
                var (textFile, textAnchor) = ResolveSmilTextRef(filePath, a, readDocs);
                if (!string.IsNullOrEmpty(textFile))
                {
                    // The text src is relative to the SMIL file's folder, not to ncc.html.
                    filePath = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(filePath)!, textFile));
                    a = textAnchor;
                }
            }

            if (!IsInsideRoot(root, filePath)) continue;
            entries.Add((order, title, filePath, a));
        }

        var loadedDocs = new Dictionary<string, HtmlDocument>(StringComparer.OrdinalIgnoreCase);
        // Each distinct target file is parsed once; files that do not exist are left out, and
        // their entries are skipped below.
        foreach (var filePath in entries.Select(e => e.textFilePath).Distinct())
        {
            if (!File.Exists(filePath)) continue;
            var doc = new HtmlDocument { OptionAutoCloseOnEnd = true, OptionReadEncoding = false };
            doc.Load(filePath, DetectEncoding(filePath));
            loadedDocs[filePath] = doc;
        }

        var chapters = new List<DaisyChapter>();
        for (int i = 0; i < entries.Count; i++)
        {
            var (order, title, file, anchor) = entries[i];
            if (!loadedDocs.TryGetValue(file, out var doc)) continue;

            // A chapter ends at the anchor of the next entry in the same file, or at the end of
            // the body if none follows. For entries a.html#s1, b.html#x and a.html#s2, the first
            // runs from s1 up to s2 and the second covers b.html from x to its end.
            string? endAnchor = null;
            for (int j = i + 1; j < entries.Count; j++)
                if (entries[j].textFilePath.Equals(file, StringComparison.OrdinalIgnoreCase))
                {
                    endAnchor = entries[j].anchor;
                    break;
                }

            var text = ExtractTextBetweenAnchors(doc, anchor, endAnchor);
            chapters.Add(new DaisyChapter(title, text, order));
        }

        return chapters;
    }

    // Resolve <text src="...#fragment"/> dentro do par SMIL referenciado:
    // preferimos o elemento cujo id == parId e caímos no 1º par como fallback.
    private (string file, string anchor) ResolveSmilTextRef(string smilPath, string parId, Dictionary<string, XDocument> cache)
    {
        // Any failure, such as malformed XML, yields an empty pair, which both callers treat as no
        // text reference.
        try
        {
            if (!cache.TryGetValue(smilPath, out var doc))
            {
                if (!File.Exists(smilPath)) return ("", "");
                doc = LoadXmlTolerant(smilPath);
                cache[smilPath] = doc;
            }

            var ns = doc.Root?.Name.Namespace ?? XNamespace.None;
            XElement? par = null;
            if (!string.IsNullOrEmpty(parId))
            {
                // Any element with that id is accepted, not only par. When the id is empty or not
                // found, the first par in the file is used.
                par = doc.Descendants()
                    .FirstOrDefault(e => (string?)e.Attribute("id") == parId);
            }
            par ??= doc.Descendants(ns + "par").FirstOrDefault();
            if (par == null) return ("", "");

            // Looks for a text element inside the chosen element first. Otherwise it takes the
            // first text element under any of its ancestors; because the ancestors reach the root,
            // this can be the first text element of the whole SMIL file.
            var textEl = par.DescendantsAndSelf(ns + "text").FirstOrDefault()
                      ?? par.AncestorsAndSelf().Descendants(ns + "text").FirstOrDefault();
            var src = textEl?.Attribute("src")?.Value ?? "";
            if (string.IsNullOrEmpty(src)) return ("", "");

            // The src is split at its first '#', so "book.xml#p12" yields file "book.xml" and
            // anchor "p12".
            return SplitHrefAnchor(src);
        }
        catch
        {
            return ("", "");
        }
    }

    /// <summary>
    /// Collects text in document order from the element whose id or name equals startAnchor up to,
    /// but not including, the element matching endAnchor. A null endAnchor runs to the end of the
    /// body. If the start anchor is never found the result is empty, and the chapter is later
    /// dropped.
    /// </summary>
    private string ExtractTextBetweenAnchors(HtmlDocument doc, string startAnchor, string? endAnchor)
    {
        var body = doc.DocumentNode.SelectSingleNode("//body");
        // Without a body element the whole document text is used, with no block line breaks.
        if (body == null) return CleanText(doc.DocumentNode.InnerText);

        // A link without a fragment takes the entire body.
        if (string.IsNullOrEmpty(startAnchor))
            return CleanText(BlockText(body));

        var sb = new StringBuilder();
        bool started = false;

        foreach (var node in body.DescendantsAndSelf())
        {
            if (!started)
            {
                // Nodes before the start element are skipped; the start element itself and
                // everything after it are included.
                if (!HasAnchor(node, startAnchor)) continue;
                started = true;
            }
            else if (endAnchor != null && HasAnchor(node, endAnchor))
            {
                // The end element is excluded, along with everything after it in document order.
                break;
            }

            if (node.NodeType == HtmlNodeType.Text)
            {
                sb.Append(node.InnerText);
            }
            else if (node.NodeType == HtmlNodeType.Element && IsBlock(node.Name))
            {
                // A newline is emitted where a block element opens, so its text starts on a new
                // line.
                sb.Append('\n');
            }
        }

        return CleanText(sb.ToString());
    }

    private static bool IsBlock(string name)
    {
        var n = name.ToLowerInvariant();
        // Headings match only 'h' followed by one digit from 1 to 6, so h7 or header are not
        // blocks.
        return n == "p" || n == "br" || n == "div" || n == "hr" || (n.Length == 2 && n[0] == 'h' && n[1] >= '1' && n[1] <= '6');
    }

    // O texto do elemento com uma quebra de linha antes de cada bloco, para os blocos não se colarem.
    internal static string BlockText(HtmlNode node) => string.Concat(node.DescendantsAndSelf()
        .Select(n => n.NodeType == HtmlNodeType.Text ? n.InnerText : n.NodeType == HtmlNodeType.Element && IsBlock(n.Name) ? "\n" : ""));

    /// <summary>
    /// XML counterpart of the HTML version: each text or CDATA node contributes its value, and each
    /// block element, matched by local name, contributes a newline. Namespaced DTBook elements such
    /// as p or h1 therefore still break lines.
    /// </summary>
    private static string BlockText(XElement element) => string.Concat(element.DescendantNodesAndSelf()
        .Select(n => n is XText t ? t.Value : n is XElement e && IsBlock(e.Name.LocalName) ? "\n" : ""));

    private static bool HasAnchor(HtmlNode n, string anchor)
    {
        if (n.NodeType != HtmlNodeType.Element) return false;
        // Matching is exact and case-sensitive on either id or name, so anchors written as <a
        // name> are found too.
        return n.GetAttributeValue("id", null) == anchor
        || n.GetAttributeValue("name", null) == anchor;
    }

    // ------------------------------------------------------------------
    //  DAISY 3.0
    // ------------------------------------------------------------------

    private List<DaisyChapter> ParseDaisy3(string root)
    {
        // The first .opf found is used, and its folder is the base for every manifest href.
        var opfPath = Directory.EnumerateFiles(root, "*.opf", SearchOption.AllDirectories).First();
        var opfDir  = Path.GetDirectoryName(opfPath)!;
        var opf     = LoadXmlTolerant(opfPath).Root ?? throw new InvalidOperationException("OPF sem root.");
        var ns      = opf.Name.Namespace;

        // Manifest: id → (href, media-type)
        var manifest = new Dictionary<string, (string href, string mediaType)>(StringComparer.OrdinalIgnoreCase);
        foreach (var item in opf.Descendants(ns + "item"))
        {
            var id   = item.Attribute("id")?.Value ?? "";
            var href = item.Attribute("href")?.Value ?? "";
            var mt   = item.Attribute("media-type")?.Value ?? "";
            // Items without an id, or whose href resolves outside the root, are left out; a
            // repeated id keeps the last item.
            if (!string.IsNullOrEmpty(id) && IsInsideRoot(root, Path.Combine(opfDir, href))) manifest[id] = (href, mt);
        }

        // Spine: paralelo ao NCX (mesma ordem)
        var spine = opf.Descendants(ns + "itemref")
            .Select(x => x.Attribute("idref")?.Value ?? "")
            .Where(x => !string.IsNullOrEmpty(x))
            .ToList();

        // Ordem do NCX = fonte canónica de nav e de título (mesma ordem do spine em DAISY 3).
        var ncxItem = manifest.FirstOrDefault(kv => kv.Value.mediaType.Equals("application/x-dtbncx+xml", StringComparison.OrdinalIgnoreCase)).Key;
        // ncxItem is null when no item has the NCX media type; the NCX path is then null and
        // navigation titles come out empty.
        string? ncxPath = ncxItem != null ? Path.Combine(opfDir, manifest[ncxItem].href) : null;

        // 2) Alternativa para audiobooks: os ficheiros de conteúdo no
        //    spine são só SMIL, com o texto referenciado DENTRO do SMIL (<text src="#id">).
        //    Quando todo o spine é áudio (SMIL), tentamos extrair do DTBook/XML surdo.
        if (spine.Count > 0 && spine.All(idref =>
                manifest.TryGetValue(idref, out var m) &&
                (m.mediaType.Contains("smil", StringComparison.OrdinalIgnoreCase) ||
                 m.href.EndsWith(".smil", StringComparison.OrdinalIgnoreCase))))
        {
            // Audio-only books try narration-based chapters first; an empty result falls through
            // to the per-file extraction below.
            var byNarration = ParseDaisy3AudioText(opfDir, manifest, spine, ncxPath);
            if (byNarration.Count > 0) return byNarration;
        }

        // Entradas do NCX (nav): título, nível e destino href#anchor.
        var navEntries = ParseNcxNavPoints(ncxPath);

        // 3) DAISY 3.0 clássico: 1 capítulo por item do spine, na ordem do spine.
        var chapters = new List<DaisyChapter>();
        for (int i = 0; i < spine.Count; i++)
        {
            if (!manifest.TryGetValue(spine[i], out var m)) continue;
            var filePath = Path.GetFullPath(Path.Combine(opfDir, m.href));
            if (!File.Exists(filePath)) continue;

            var text = ExtractTextFromContentFile(filePath, m.mediaType);
            if (!string.IsNullOrWhiteSpace(text))
            {
                // Titles and levels are paired with spine items by position only: the i-th
                // navPoint names the i-th spine item, even if earlier items were skipped. A
                // missing navPoint gives an empty title and level 1.
                var navTitle = navEntries.ElementAtOrDefault(i)?.Title ?? "";
                var level    = navEntries.ElementAtOrDefault(i)?.Level ?? 1;
                chapters.Add(new DaisyChapter(navTitle, text, level));
            }
        }

        // 4) Livros só com DTBook único.
        if (chapters.Count == 0)
        {
            // Fallback when no spine item produced text: the first DTBook item becomes one
            // untitled level-1 chapter. No match gives a default tuple with a null href, which the
            // check below rejects.
            var dtbook = manifest.Values.FirstOrDefault(v => v.mediaType.Contains("dtbook", StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrEmpty(dtbook.href))
            {
                var filePath = Path.GetFullPath(Path.Combine(opfDir, dtbook.href));
                if (File.Exists(filePath))
                {
                    var text = ExtractTextFromContentFile(filePath, dtbook.mediaType);
                    if (!string.IsNullOrWhiteSpace(text)) chapters.Add(new DaisyChapter("", text, 1));
                }
            }
        }

        return chapters;
    }

    // Audiobooks: o NCX/SMIL apontam para o DTBook por id de elemento
    // (#chNN ou #idNN). Extraímos o texto de cada secção do DTBook pelo intervalo de
    // elementos entre o id de início e o id do próximo capítulo do nav.
    private List<DaisyChapter> ParseDaisy3AudioText(string opfDir, Dictionary<string, (string href, string mediaType)> manifest, List<string> spine, string? ncxPath)
    {
        // DTBook (conteúdo textual surdo do audiobook).
        var dtbook = manifest.Values.FirstOrDefault(v => v.mediaType.Contains("dtbook", StringComparison.OrdinalIgnoreCase));
        if (string.IsNullOrEmpty(dtbook.href)) return new List<DaisyChapter>();
        var dtbookPath = Path.GetFullPath(Path.Combine(opfDir, dtbook.href));
        if (!File.Exists(dtbookPath)) return new List<DaisyChapter>();

        XDocument dtbookDoc;
        try { dtbookDoc = LoadXmlTolerant(dtbookPath); }
        catch (Exception ex) { _logger.Log($"[DAISY3] DTBook falhou: {ex.Message}"); return new List<DaisyChapter>(); }

        // Nav canónico = NCX.
        var ncxEntries = ParseNcxNavPoints(ncxPath);

        // Resolve cada entrada do NCX ao id/fragmento do texto narrado (#id ou #chNN dentro do DTBook).
        var smilCache = new Dictionary<string, XDocument>(StringComparer.OrdinalIgnoreCase);
        // Holds the full path of every manifest item; a SMIL file referenced by the NCX is only
        // followed when it is listed here.
        var manifestPaths = new HashSet<string>(
            manifest.Values.Select(v => Path.GetFullPath(Path.Combine(opfDir, v.href))),
            StringComparer.OrdinalIgnoreCase);
        var narrationEntries = new List<(string title, int level, string fragment)>();
        // NCX src values are relative to the NCX file's folder. Without an NCX, no entry can be
        // resolved and the method returns an empty list.
        var ncxDir = string.IsNullOrEmpty(ncxPath) ? null : Path.GetDirectoryName(ncxPath);
        foreach (var ne in ncxEntries)
        {
            var (f, a) = SplitHrefAnchor(ne.Src);
            if (string.IsNullOrEmpty(f) || ncxDir == null) continue;
            var smil = Path.GetFullPath(Path.Combine(ncxDir, f));
            if (!manifestPaths.Contains(smil)) continue;
            // Only the fragment of the SMIL text src is kept; the file part is ignored, and the
            // fragment is looked up as an element id in the DTBook.
            var textRef = ResolveSmilTextRef(smil, a, smilCache).anchor;
            if (!string.IsNullOrEmpty(textRef)) narrationEntries.Add((ne.Title, ne.Level, textRef));
        }
        if (narrationEntries.Count == 0) return new List<DaisyChapter>();

        // Documento-ordem de todos os elementos do DTBook + índice de início de cada entrada.
        var allElems = dtbookDoc.Descendants().ToList();
        // Linear scan over all elements that checks the plain id attribute first and xml:id
        // otherwise. It returns -1 when the id is absent, and that entry is skipped below.
        int IndexOfId(string id)
        {
            for (int i = 0; i < allElems.Count; i++)
            {
                var eid = allElems[i].Attribute("id")?.Value ?? allElems[i].Attribute(XNamespace.Xml + "id")?.Value;
                if (eid == id) return i;
            }
            return -1;
        }
        var starts = narrationEntries.Select(e => (e.title, e.level, idx: IndexOfId(e.fragment))).ToList();

        var chapters = new List<DaisyChapter>();
        for (int i = 0; i < starts.Count; i++)
        {
            int s = starts[i].idx;
            if (s < 0) continue;
            // A chapter spans from its own start element up to the next entry's start; when the
            // next start is missing or not later, it runs to the end of the document. With starts
            // 10 and 40, the first chapter covers elements 10 to 39.
            int end = i + 1 < starts.Count && starts[i + 1].idx > s ? starts[i + 1].idx : allElems.Count;

            // Recolhe elementos na ordem do documento em [s, end), SEM subárvores aninhadas
            // (os descendentes já estão incluídos no Value do elemento).
            var sb = new StringBuilder();
            var startEl = allElems[s];
            // The start element's full text, descendants included, opens the chapter; its
            // descendants follow it in the list and are skipped below.
            sb.Append(BlockText(startEl));
            sb.Append('\n');
            for (int i2 = s + 1; i2 < end; i2++)
            {
                var e = allElems[i2];
                // só os "raiz" do intervalo: nenhum ancestral é este startEl
                if (IsDescendantOf(e, startEl)) continue;
                // An element's descendants occupy the indices right after it, so its subtree ends
                // at i2 + skip.
                int skip = e.Descendants().Count();
                // contém o início do próximo capítulo: desce para os filhos
                if (i2 + skip >= end) continue;
                sb.Append(BlockText(e));
                sb.Append('\n');
                // salta as subárvores do elemento atual (já incluídas via Value dele)
                i2 += skip;
            }

            var text = CleanText(sb.ToString());
            if (!string.IsNullOrWhiteSpace(text))
                chapters.Add(new DaisyChapter(starts[i].title, text, starts[i].level));
        }

        return chapters;
    }

    private static bool IsDescendantOf(XElement candidate, XElement ancestor)
    {
        // Walks parent links up to the root and compares by reference, not by content.
        for (var e = candidate.Parent; e != null; e = e.Parent)
            if (ReferenceEquals(e, ancestor)) return true;
        return false;
    }

    // Lê o NCX canónico (navPoints <text> + <content src="href#id">).
    private List<NcxEntry> ParseNcxNavPoints(string? ncxPath)
    {
        // Returns an empty list when the path is null, empty or points to no file.
        var entries = new List<NcxEntry>();
        if (string.IsNullOrEmpty(ncxPath) || !File.Exists(ncxPath)) return entries;

        try
        {
            var ndoc = LoadXmlTolerant(ncxPath);
            var ns = ndoc.Root?.Name.Namespace ?? XNamespace.None;
            // Descendants runs in document order, so nested navPoints follow their parent in the
            // list.
            foreach (var np in ndoc.Descendants(ns + "navPoint"))
            {
                var title = np.Descendants(ns + "text").FirstOrDefault()?.Value ?? "";
                var src   = np.Descendants(ns + "content").FirstOrDefault()?.Attribute("src")?.Value ?? "";
                // The level comes from the class attribute with every 'h' removed, so class "h2"
                // gives 2. A missing or non-numeric class leaves 0, which becomes 1.
                int.TryParse(np.Attribute("class")?.Value?.Replace("h", ""), out int level);
                if (level == 0) level = 1;
                entries.Add(new NcxEntry(CleanText(title), level, src));
            }
        }
        catch (Exception ex)
        {
            // A failure is logged, and the entries read before it are returned.
            _logger.Log($"[DAISY3] NCX falhou: {ex.Message}");
        }

        return entries;
    }

    private string ExtractTextFromContentFile(string path, string mediaType)
    {
        // DTBook media types and .xml files are read as XML; if that throws, the same file is
        // reparsed as HTML below.
        if (mediaType.Contains("dtbook", StringComparison.OrdinalIgnoreCase) || path.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
        {
            try
            {
                var xdoc = LoadXmlTolerant(path);
                return CleanText(xdoc.Root == null ? "" : BlockText(xdoc.Root));
            }
            catch { /* fallback HTML */ }
        }

        var doc = new HtmlDocument { OptionAutoCloseOnEnd = true, OptionReadEncoding = false };
        doc.Load(path, DetectEncoding(path));
        // Falls back to the whole document when there is no body.
        var body = doc.DocumentNode.SelectSingleNode("//body") ?? doc.DocumentNode;
        return CleanText(BlockText(body));
    }

    // ------------------------------------------------------------------
    //  Utilitários
    // ------------------------------------------------------------------

    /// <summary>
    /// Carrega XML tolerante: remove o DOCTYPE e lê com um XmlReader em modo
    /// Fragment, sem resolver DTD.
    /// </summary>
    private static XDocument LoadXmlTolerant(string path)
    {
        var raw = File.ReadAllText(path, DetectEncoding(path));
        // Stripping the DOCTYPE and setting a null resolver mean no DTD is read, so entities
        // declared there are not expanded.
        raw = Regex.Replace(raw, @"<!DOCTYPE[^>]*>", string.Empty, RegexOptions.IgnoreCase);

        var settings = new XmlReaderSettings
        {
            ConformanceLevel = ConformanceLevel.Fragment,
            DtdProcessing = DtdProcessing.Ignore,
            XmlResolver = null
        };

        // Only the first top-level element is read, and it becomes the new document's root.
        using var reader = XmlReader.Create(new StringReader(raw), settings);
        reader.MoveToContent();
        var root = (XElement)XNode.ReadFrom(reader);

        return new XDocument(root);
    }

    private static bool IsInsideRoot(string root, string path)
    {
        // A trailing separator is added before the prefix test so a sibling folder sharing a
        // prefix does not match: with root C:\book, C:\book2\a.html is outside while
        // C:\book\a.html is inside. The comparison ignores case, and the root itself counts as
        // inside.
        var baseDir = Path.GetFullPath(root);
        if (!Path.EndsInDirectorySeparator(baseDir)) baseDir += Path.DirectorySeparatorChar;
        var full = Path.GetFullPath(path);
        return full.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)
            || Path.TrimEndingDirectorySeparator(full).Equals(Path.TrimEndingDirectorySeparator(baseDir), StringComparison.OrdinalIgnoreCase);
    }

    private static (string file, string anchor) SplitHrefAnchor(string href)
    {
        // Splits at the first '#': "a.html#p1" gives ("a.html", "p1"), "#p1" gives ("", "p1") and
        // "a.html" gives ("a.html", "").
        int idx = href.IndexOf('#');
        if (idx >= 0)
            return (href[..idx], href[(idx + 1)..]);
        return (href, "");
    }

    private static Encoding DetectEncoding(string path)
    {
        try
        {
            using var fs = File.OpenRead(path);
            // Only the first 2048 bytes, or the whole file if smaller, are read as ASCII; that is
            // enough to find an XML declaration or a meta charset near the top.
            var buffer = new byte[Math.Min(2048, fs.Length)];
            fs.ReadExactly(buffer);
            var preview = Encoding.ASCII.GetString(buffer);

            // The XML encoding attribute is tried before an HTML charset. If neither yields a
            // known encoding, or reading fails, UTF-8 is returned.
            var encodingMatch = Regex.Match(
                preview,
                @"encoding=[""']([^""']+)[""']",
                RegexOptions.IgnoreCase);
            if (encodingMatch.Success && TryGetEncoding(encodingMatch.Groups[1].Value, out var xmlEncoding))
                return xmlEncoding;

            var charsetMatch = Regex.Match(
                preview,
                @"charset=[""']?([^""'>;\s/]+)",
                RegexOptions.IgnoreCase);
            if (charsetMatch.Success && TryGetEncoding(charsetMatch.Groups[1].Value, out var htmlEncoding))
                return htmlEncoding;
        }
        catch { }
        return Encoding.UTF8;
    }

    private static bool TryGetEncoding(string raw, out Encoding encoding)
    {
        encoding = null!;
        if (string.IsNullOrWhiteSpace(raw)) return false;

        // Entity-decodes the name and strips quotes and spaces. It then accepts only names made of
        // letters, digits, '_' and '-' that start with a letter or digit; any name
        // Encoding.GetEncoding rejects makes this return false.
        var normalized = WebUtility.HtmlDecode(raw)
            .Trim()
            .Trim('"', '\'', ' ');

        if (normalized.Equals("iso-8559-1", StringComparison.OrdinalIgnoreCase))
            normalized = "iso-8859-1";

        if (normalized.Length == 0 || !Regex.IsMatch(normalized, @"^[A-Za-z0-9][A-Za-z0-9_\-]*$"))
            return false;

        try
        {
            encoding = Encoding.GetEncoding(normalized);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private static string CleanText(string text)
    {
        if (string.IsNullOrEmpty(text)) return string.Empty;
        // Entities are decoded first, so &amp;nbsp; and similar become characters before
        // whitespace is normalised.
        text = WebUtility.HtmlDecode(text);
        // Runs of spaces and tabs become one space. Then any whitespace run that contains a
        // newline, blank lines included, collapses to a single newline. For "a  b \n\n c" the
        // result is "a b\nc".
        text = Regex.Replace(text, @"[ \t]+", " ");
        text = Regex.Replace(text, @"\s*\n\s*", "\n");
        text = Regex.Replace(text, @"\n{3,}", "\n\n");
        return text.Trim();
    }
}
