/*
 * Builds small DAISY 2.02, DAISY 3, EPUB and DOCX books in new temporary folders and checks that
 * the reading services turn them into chapters or plain text. Files of other kinds must be refused
 * or give nothing back. Each fixture writer makes its own folder under the system temp path, so
 * tests share no files, and Zip packs a finished folder beside it. DaisyService is asked
 * IsDaisyPathAsync before ExtractChaptersAsync. Its chapters are flattened to Title:Level:Text
 * joined by '|', so one string comparison checks order, levels and the decoded text together.
 */
using System.IO.Compression;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using PdfSharp.Pdf.IO;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

public class DocumentTests
{
    /// <summary>
    /// One logger for every test in the class; none of the tests check the lines it collects.
    /// </summary>
    private static readonly MemoryLogger Log = new();

    private static string NewFolder()
    {
        // The GUID in N form (32 hex digits, no dashes) makes each folder name unique, so parallel
        // tests and repeated runs never meet each other's files.
        var dir = Path.Combine(Path.GetTempPath(), $"zenderio_doc_{Guid.NewGuid():N}");
        Directory.CreateDirectory(dir);
        return dir;
    }

    /// <summary>
    /// Writes each (relative name, text) pair under dir and returns dir, so a call can wrap
    /// NewFolder directly, as Daisy202 does. A repeated name overwrites the earlier file.
    /// </summary>
    private static string Write(string dir, params (string Name, string Text)[] files)
    {
        foreach (var (name, text) in files)
        {
            var path = Path.Combine(dir, name);
            // Creates subfolders such as META-INF or OEBPS before the file is written into them.
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            File.WriteAllText(path, text);
        }
        return dir;
    }

    /// <summary>
    /// Format template whose {0} receives the body markup; the meta tag declares UTF-8, which
    /// matches the bytes File.WriteAllText produces by default.
    /// </summary>
    private const string Html = "<html><head><meta charset=\"utf-8\"/></head><body>{0}</body></html>";

    /// <summary>DAISY 2.02 como a Dorinateca o entrega: ncc.html com os títulos, texto num .html.</summary>
    private static string Daisy202() => Write(NewFolder(),
        ("ncc.html", string.Format(Html, "<h1><a href=\"texto.html#c1\">Capítulo 1</a></h1><h2><a href=\"texto.html#c2\">Secção 1.1</a></h2>")),
        ("texto.html", string.Format(Html, "<h1 id=\"c1\">Capítulo 1</h1><p>Era uma vez.</p><h2 id=\"c2\">Secção 1.1</h2><p>Fim &amp; início.</p>")));

    /// <summary>
    /// DAISY 3 fixture: the OPF manifest points to an NCX navigation file and a DTBook text. The
    /// single navPoint is class h1 and targets the level1 id c1, and both paragraphs sit inside
    /// that level, so one level-1 chapter is expected.
    /// </summary>
    private static string Daisy3() => Write(NewFolder(),
        ("livro.opf", """
            <package xmlns="http://openebook.org/namespaces/oeb-package/1.0/"><manifest>
            <item id="ncx" href="navegacao.ncx" media-type="application/x-dtbncx+xml"/>
            <item id="txt" href="livro.xml" media-type="application/x-dtbook+xml"/>
            </manifest><spine><itemref idref="txt"/></spine></package>
            """),
        ("navegacao.ncx", """<ncx xmlns="http://www.daisy.org/z3986/2005/ncx/"><navMap><navPoint class="h1"><navLabel><text>Capítulo 1</text></navLabel><content src="livro.xml#c1"/></navPoint></navMap></ncx>"""),
        ("livro.xml", "<dtbook><book><level1 id=\"c1\"><h1>Capítulo 1</h1><p>Era uma vez.</p><p>Fim &amp; início.</p></level1></book></dtbook>"));

    /// <summary>
    /// The archive is written as a sibling of the folder (folder path plus .zip), so it is not
    /// inside what is being zipped; the folder's files sit at the archive root.
    /// </summary>
    private static string Zip(string folder)
    {
        var zip = folder + ".zip";
        ZipFile.CreateFromDirectory(folder, zip);
        return zip;
    }

    /// <summary>
    /// Each expected string holds one chapter per '|' as Title:Level:Text, where the text starts
    /// with its heading and lines are joined by \n, and '&amp;amp;' comes back as '&amp;'. The 2.02
    /// book gives two chapters because ncc.html lists both the h1 and the h2 targets.
    /// </summary>
    [Theory]
    [InlineData("2.02", "Capítulo 1:1:Capítulo 1\nEra uma vez.|Secção 1.1:2:Secção 1.1\nFim & início.")]
    [InlineData("2.02.zip", "Capítulo 1:1:Capítulo 1\nEra uma vez.|Secção 1.1:2:Secção 1.1\nFim & início.")]
    [InlineData("3", "Capítulo 1:1:Capítulo 1\nEra uma vez.\nFim & início.")]
    [InlineData("3 latin-1", "Capítulo 1:1:Capítulo 1\nEra uma vez.\nFim & início.")]
    public async Task A_DAISY_book_in_a_folder_or_zip_is_read_chapter_by_chapter(string kind, string expected)
    {
        var daisy = new DaisyService(Log);
        // '3 latin-1' falls to the default arm, reusing the DAISY 3 folder before its text file is
        // rewritten below.
        var path = kind switch { "2.02" => Daisy202(), "2.02.zip" => Zip(Daisy202()), _ => Daisy3() };
        if (kind == "3 latin-1")
        {
            var xml = Path.Combine(path, "livro.xml");
            // Rereads the UTF-8 text and writes it back in ISO-8859-1 behind a matching XML
            // declaration, so 'í' becomes one byte. The expected chapter text stays the same, so
            // the reader has to follow the declared encoding.
            File.WriteAllText(xml, "<?xml version=\"1.0\" encoding=\"iso-8859-1\"?>" + File.ReadAllText(xml), System.Text.Encoding.Latin1);
        }

        Assert.True(await daisy.IsDaisyPathAsync(path));
        var chapters = await daisy.ExtractChaptersAsync(path);
        Assert.Equal(expected, string.Join("|", chapters.Select(c => $"{c.Title}:{c.Level}:{c.Text}")));
    }

    [Theory]
    [InlineData("sem ncc nem opf")]
    [InlineData("zip sem ncc nem opf")]
    [InlineData("zip estragado")]
    [InlineData("mp3")]
    public async Task What_is_not_a_DAISY_book_is_refused(string kind)
    {
        var daisy = new DaisyService(Log);
        // Every case starts from a folder that holds only an HTML file, with neither ncc.html nor
        // an .opf package.
        var dir = Write(NewFolder(), ("texto.html", string.Format(Html, "<p>Só texto.</p>")));
        // 'zip estragado' is a text file named livro.zip that starts with the letters PK but is no
        // archive. The last arm is an .mp3 holding only the text ID3.
        var path = kind switch
        {
            "sem ncc nem opf" => dir,
            "zip sem ncc nem opf" => Zip(dir),
            "zip estragado" => Write(dir, ("livro.zip", "PK isto não é um zip")) + "/livro.zip",
            _ => Write(dir, ("faixa.mp3", "ID3")) + "/faixa.mp3",
        };

        Assert.False(await daisy.IsDaisyPathAsync(path));
        // Only the plain folder is also given to extraction, which must throw
        // InvalidOperationException; the other cases check detection alone.
        if (kind == "sem ncc nem opf")
            await Assert.ThrowsAsync<InvalidOperationException>(() => daisy.ExtractChaptersAsync(path));
    }

    /// <summary>
    /// Minimal EPUB 2: container.xml points to OEBPS/content.opf, whose spine orders c1 before c2.
    /// c1 also carries a title, a style, a nav and a script, none of which may reach the extracted
    /// text.
    /// </summary>
    private static string Epub()
    {
        var dir = Write(NewFolder(),
            ("META-INF/container.xml", """<container version="1.0" xmlns="urn:oasis:names:tc:opendocument:xmlns:container"><rootfiles><rootfile full-path="OEBPS/content.opf" media-type="application/oebps-package+xml"/></rootfiles></container>"""),
            ("OEBPS/content.opf", """
                <package xmlns="http://www.idpf.org/2007/opf" version="2.0" unique-identifier="id"><metadata xmlns:dc="http://purl.org/dc/elements/1.1/">
                <dc:title>Livro</dc:title><dc:identifier id="id">zenderio-teste</dc:identifier><dc:language>pt</dc:language></metadata>
                <manifest><item id="ncx" href="toc.ncx" media-type="application/x-dtbncx+xml"/>
                <item id="c1" href="c1.xhtml" media-type="application/xhtml+xml"/><item id="c2" href="c2.xhtml" media-type="application/xhtml+xml"/></manifest>
                <spine toc="ncx"><itemref idref="c1"/><itemref idref="c2"/></spine></package>
                """),
            ("OEBPS/toc.ncx", """<ncx xmlns="http://www.daisy.org/z3986/2005/ncx/" version="2005-1"><head/><docTitle><text>Livro</text></docTitle><navMap><navPoint id="n1" playOrder="1"><navLabel><text>Um</text></navLabel><content src="c1.xhtml"/></navPoint></navMap></ncx>"""),
            ("OEBPS/c1.xhtml", """<html xmlns="http://www.w3.org/1999/xhtml"><head><title>Cap 1</title><style>p{}</style></head><body><nav>índice</nav><p>Capítulo um &amp; mais.</p><p>Outro.</p><script>x()</script></body></html>"""),
            ("OEBPS/c2.xhtml", """<html xmlns="http://www.w3.org/1999/xhtml"><body><p>Capítulo dois.</p></body></html>"""));
        // The .epub is written beside the folder, so enumerating the folder below does not pick it
        // up.
        var epub = dir + ".epub";
        using (var zip = ZipFile.Open(epub, ZipArchiveMode.Create))
        {
            // The mimetype entry goes in first and uncompressed, as the EPUB container format
            // requires.
            using (var mimetype = zip.CreateEntry("mimetype", CompressionLevel.NoCompression).Open())
                mimetype.Write("application/epub+zip"u8);
            // GetRelativePath uses '\' on Windows, so names are switched to '/' and
            // OEBPS/content.opf matches the full-path in container.xml.
            foreach (var file in Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories))
                zip.CreateEntryFromFile(file, Path.GetRelativePath(dir, file).Replace('\\', '/'));
        }
        return epub;
    }

    [Fact]
    public async Task An_EPUB_is_read_in_reading_order_without_markup_styles_scripts_or_navigation()
    {
        var epub = new WindowsEpubService(Log);
        var path = Epub();

        // ExtractChaptersAsync gives one string per spine item, with paragraphs joined by \n.
        // ExtractTextAsync joins the same chapters with a blank line, and ReplaceLineEndings keeps
        // the check independent of the platform newline.
        Assert.Equal(new[] { "Capítulo um & mais.\nOutro.", "Capítulo dois." }, await epub.ExtractChaptersAsync(path));
        Assert.Equal("Capítulo um & mais.\nOutro.\n\nCapítulo dois.", (await epub.ExtractTextAsync(path)).ReplaceLineEndings("\n"));
    }

    /// <summary>
    /// Writes one paragraph, with one run and one text element, per string. The using declaration
    /// disposes and saves the package when the method returns, so the file is complete before the
    /// caller reads it.
    /// </summary>
    private static string Docx(params string[] paragraphs)
    {
        var path = Path.Combine(NewFolder(), "documento.docx");
        using var doc = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        doc.AddMainDocumentPart().Document = new Document(new Body(paragraphs.Select(p => new Paragraph(new Run(new Text(p)))).ToArray<OpenXmlElement>()));
        return path;
    }

    [Fact]
    public async Task A_DOCX_gives_its_paragraphs_as_text_and_converts_to_an_A4_PDF()
    {
        var docx = new WindowsDocxService(Log);
        var path = Docx("Primeiro parágrafo.", "Segundo parágrafo.");
        var pdf = Path.ChangeExtension(path, ".pdf");

        Assert.Equal("Primeiro parágrafo.\nSegundo parágrafo.\n", (await docx.ExtractTextAsync(path)).ReplaceLineEndings("\n"));
        Assert.True(await docx.ConvertToPdfAsync(path, pdf));
        using var read = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
        // A4 is 595.28 points wide (210 mm at 72 points per inch), and the int cast truncates that
        // to 595. The two short paragraphs fit on one page.
        Assert.Equal((1, 595), (read.PageCount, (int)read.Pages[0].Width.Point));
    }

    [Fact]
    public async Task A_file_that_is_not_an_EPUB_or_DOCX_gives_no_text_and_no_PDF()
    {
        // A text file with a .docx extension that is not a zip archive. Without throwing, the EPUB
        // reader returns no chapters, the DOCX reader an empty string, and the converter false.
        var path = Write(NewFolder(), ("estragado.docx", "não é um zip")) + "/estragado.docx";

        Assert.Empty(await new WindowsEpubService(Log).ExtractChaptersAsync(path));
        Assert.Equal("", await new WindowsDocxService(Log).ExtractTextAsync(path));
        Assert.False(await new WindowsDocxService(Log).ConvertToPdfAsync(path, path + ".pdf"));
    }
}
