// Stand-in do servidor Dorinateca, só para testes e corridas locais: o pequeno catálogo que serve
// e os pacotes que gera na hora (DAISY 2.02 em .zip — ncc.html, SMIL e texto — e EPUB 3).
using System.IO.Compression;
using System.Security;
using System.Text;

namespace ZendeRio.Stubs.Dorinateca;

internal sealed record Livro(
    int Id, string Titulo, string Autor, int Ano, string Editora, string Isbn, string Categorias,
    string Descricao, string Capitulo, string Texto, string[] Formatos)
{
    /// <summary>Filtro da pesquisa pelo campo que o cliente envia (sem campo: todo o catálogo).</summary>
    public bool Corresponde(string? campo, string q) => campo switch
    {
        "title" => Titulo.Contains(q, StringComparison.OrdinalIgnoreCase),
        "author" => Autor.Contains(q, StringComparison.OrdinalIgnoreCase),
        "isbn" => Isbn.Replace("-", "").Contains(q.Replace("-", "").Trim(), StringComparison.OrdinalIgnoreCase),
        "keyword" => $"{Titulo} {Autor} {Categorias} {Descricao}".Contains(q, StringComparison.OrdinalIgnoreCase),
        _ => true,
    };

    /// <summary>O livro como a API o lista; cada formato traz a url da sua Download API.</summary>
    public object ParaDoc(string baseUrl) => new
    {
        id = Id,
        bookTitle = Titulo,
        description = Descricao,
        author = Autor,
        publishedDate = Ano,
        publisher = Editora,
        ISBN = Isbn,
        categories = Categorias,
        daisy = Ficheiro(baseUrl, "daisy"),
        epub = Ficheiro(baseUrl, "epub"),
    };

    private object? Ficheiro(string baseUrl, string formato) => Formatos.Contains(formato)
        ? new { url = $"{baseUrl}/download/{Id}/{formato}", ext = Catalogo.Extensao(formato), size = Math.Round(Pacote(formato).Length / 1024.0, 1) }
        : null;

    public byte[] Pacote(string formato) => formato == "epub"
        ? Catalogo.Zip(
            ("mimetype", "application/epub+zip"),
            ("META-INF/container.xml", """
                <?xml version="1.0" encoding="UTF-8"?>
                <container version="1.0" xmlns="urn:oasis:names:tc:opendocument:xmlns:container">
                  <rootfiles><rootfile full-path="OEBPS/content.opf" media-type="application/oebps-package+xml"/></rootfiles>
                </container>
                """),
            ("OEBPS/content.opf", $"""
                <?xml version="1.0" encoding="utf-8"?>
                <package xmlns="http://www.idpf.org/2007/opf" version="3.0" unique-identifier="uid">
                  <metadata xmlns:dc="http://purl.org/dc/elements/1.1/">
                    <dc:identifier id="uid">urn:isbn:{Isbn}</dc:identifier>
                    <dc:title>{X(Titulo)}</dc:title>
                    <dc:creator>{X(Autor)}</dc:creator>
                    <dc:language>pt</dc:language>
                    <meta property="dcterms:modified">2024-01-01T00:00:00Z</meta>
                  </metadata>
                  <manifest>
                    <item id="nav" href="nav.xhtml" media-type="application/xhtml+xml" properties="nav"/>
                    <item id="cap1" href="cap1.xhtml" media-type="application/xhtml+xml"/>
                  </manifest>
                  <spine><itemref idref="cap1"/></spine>
                </package>
                """),
            ("OEBPS/nav.xhtml", Xhtml($"""<nav xmlns:epub="http://www.idpf.org/2007/ops" epub:type="toc"><ol><li><a href="cap1.xhtml">{X(Capitulo)}</a></li></ol></nav>""")),
            ("OEBPS/cap1.xhtml", Conteudo()))
        : Catalogo.Zip(
            ("ncc.html", Xhtml($"""<h1 class="title" id="n1"><a href="cap1.smil#p1">{X(Capitulo)}</a></h1>""",
                $"""
                <meta name="dc:title" content="{X(Titulo)}"/>
                <meta name="dc:creator" content="{X(Autor)}"/>
                <meta name="dc:identifier" content="{Isbn}"/>
                <meta name="dc:format" content="Daisy 2.02"/>
                <meta name="ncc:charset" content="utf-8"/>
                <meta name="ncc:tocItems" content="1"/>
                """)),
            ("cap1.smil", """
                <?xml version="1.0" encoding="utf-8"?>
                <!DOCTYPE smil PUBLIC "-//W3C//DTD SMIL 1.0//EN" "http://www.w3.org/TR/REC-smil/SMIL10.dtd">
                <smil>
                  <head><meta name="dc:format" content="Daisy 2.02"/><layout><region id="txtView"/></layout></head>
                  <body><seq><par endsync="last" id="p1"><text src="texto.html#c1" id="t1"/></par></seq></body>
                </smil>
                """),
            ("texto.html", Conteudo()));

    private string Conteudo() => Xhtml($"""
        <h1 id="c1">{X(Capitulo)}</h1>
        <p>{X(Texto)}</p>
        """);

    private string Xhtml(string corpo, string meta = "") => $"""
        <?xml version="1.0" encoding="utf-8"?>
        <html xmlns="http://www.w3.org/1999/xhtml" xml:lang="pt">
        <head><meta http-equiv="Content-Type" content="text/html; charset=utf-8"/><title>{X(Titulo)}</title>
        {meta}</head>
        <body>{corpo}</body>
        </html>
        """;

    private static string X(string s) => SecurityElement.Escape(s);
}

internal static class Catalogo
{
    public static readonly Livro[] Livros = new Livro[]
    {
        new(101, "Dom Casmurro", "Machado de Assis", 1899, "Garnier", "978-85-00000-01-1", "Romance; Literatura brasileira",
            "Bentinho recorda a juventude e o ciúme de Capitu.", "Capítulo I — Do título",
            "Uma noite destas, vindo da cidade para o Engenho Novo, encontrei no trem da Central um rapaz aqui do bairro, que eu conheço de vista e de chapéu.",
            new[] { "daisy", "epub" }),
        new(102, "Memórias Póstumas de Brás Cubas", "Machado de Assis", 1881, "Tipografia Nacional", "978-85-00000-02-8", "Romance; Literatura brasileira",
            "Um defunto autor conta a própria vida.", "Capítulo I — Óbito do autor",
            "Algum tempo hesitei se devia abrir estas memórias pelo princípio ou pelo fim, isto é, se poria em primeiro lugar o meu nascimento ou a minha morte.",
            new[] { "daisy" }),
        new(103, "Iracema", "José de Alencar", 1865, "Tipografia Viana & Filhos", "978-85-00000-03-5", "Romance; Indianismo",
            "A lenda do Ceará.", "Capítulo I",
            "Verdes mares bravios de minha terra natal, onde canta a jandaia nas frondes da carnaúba.",
            new[] { "epub" }),
        new(104, "O Cortiço", "Aluísio Azevedo", 1890, "Garnier", "978-85-00000-04-2", "Romance; Naturalismo",
            "A vida num cortiço do Rio de Janeiro.", "Capítulo I",
            "João Romão foi, dos treze aos vinte e cinco anos, empregado de um vendeiro que enriqueceu entre as quatro paredes de uma suja e obscura taverna nos refolhos do bairro do Botafogo.",
            new[] { "daisy", "epub" }),
        new(105, "Os Lusíadas", "Luís de Camões", 1572, "António Gonçalves", "978-85-00000-05-9", "Poesia épica; Literatura portuguesa",
            "A viagem de Vasco da Gama à Índia, em dez cantos.", "Canto I",
            "As armas e os barões assinalados, que da ocidental praia Lusitana, por mares nunca de antes navegados, passaram ainda além da Taprobana.",
            new[] { "daisy" }),
    }
    // Os Sermões de Vieira, um por livro: mais de uma página de resultados (a API pagina de 100 em 100).
    .Concat(Enumerable.Range(1, 120).Select(n => new Livro(
        200 + n, $"Sermão {n}", "Padre António Vieira", 1679, "Miguel Deslandes", $"978-85-00002-{n:000}-0", "Sermões; Literatura portuguesa",
        $"O {n}.º dos Sermões do Padre António Vieira.", $"Sermão {n}",
        $"Este é o {n}.º sermão, pregado e depois impresso na coleção dos Sermões.", new[] { "daisy" })))
    .ToArray();

    public static string Extensao(string formato) => formato == "epub" ? "epub" : "zip";

    public static byte[] Zip(params (string Nome, string Texto)[] entradas)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var (nome, texto) in entradas)
            {
                // O mimetype do EPUB vai primeiro e sem compressão.
                var entry = zip.CreateEntry(nome, nome == "mimetype" ? CompressionLevel.NoCompression : CompressionLevel.Optimal);
                using var w = new StreamWriter(entry.Open(), new UTF8Encoding(false));
                w.Write(texto);
            }
        }
        return ms.ToArray();
    }
}
