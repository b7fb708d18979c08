using System.Text.RegularExpressions;

namespace ZendeRio.Tests;

// Verificações de texto da UI (004): o compilador de XAML e o gerador de resources.pri não correm fora do Windows,
// por isso confirma-se aqui, só com texto, que as chaves pedidas pelo código estão no .resw e que os nomes usados
// pelo code-behind estão no XAML respetivo.
public class UiTextTests
{
    private static readonly string Root = FindRoot();

    /// <summary>
    /// Walks up from the test output until ZendeRio.sln is found. With no such parent, dir becomes
    /// null and the loop fails with an exception.
    /// </summary>
    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir!.FullName, "ZendeRio.sln"))) dir = dir.Parent;
        return dir.FullName;
    }

    /// <summary>
    /// Generated files under obj are left out.
    /// </summary>
    private static IEnumerable<string> Sources(string folder, string pattern) =>
        Directory.EnumerateFiles(Path.Combine(Root, folder), pattern, SearchOption.AllDirectories)
                 .Where(f => !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"));

    // Literais com forma de chave (Prefixo_Parte...) que não são chaves: nomes de ficheiro/documento e códigos de erro.
    private static readonly HashSet<string> NotKeys = ["Audio_Exportado", "Documento_Exportado", "ZendeRio_V3_Doc"];

    [Fact]
    public void EveryResourceKeyTheCodeAsksForIsInResw()
    {
        var resw = File.ReadAllText(Path.Combine(Root, "004_ZendeRio", "Strings", "pt-PT", "Resources.resw"));
        var defined = Regex.Matches(resw, "<data name=\"([^\"]+)\"").Select(m => m.Groups[1].Value).ToHashSet();

        // AppTitle counts as asked whatever the scan below finds.
        var asked = new HashSet<string> { "AppTitle" };
        foreach (var file in Sources("004_ZendeRio", "*.cs").Concat(Sources("003_ZendeRioApplication", "*.cs")))
            foreach (Match m in Regex.Matches(File.ReadAllText(file), "\"([A-Z][A-Za-z0-9]*(?:_[A-Za-z0-9]+)+)\""))
                if (m.Groups[1].Value.Any(char.IsLower) && !NotKeys.Contains(m.Groups[1].Value)) asked.Add(m.Groups[1].Value);
        // $"SearchField_{field}": um valor por membro do enum SearchField do Core.
        var searchField = File.ReadAllText(Path.Combine(Root, "006_ZendeRioCore", "src", "ZendeRio.Core", "Models", "SearchField.cs"));
        // Takes each line of the form "Name," from the enum file.
        foreach (Match m in Regex.Matches(searchField, @"^\s*(\w+),", RegexOptions.Multiline)) asked.Add("SearchField_" + m.Groups[1].Value);

        // The lower bound catches a scan that finds nothing, which would make the next check pass
        // trivially.
        Assert.True(asked.Count > 400);
        Assert.Empty(asked.Except(defined).Order());
    }

    [Fact]
    public void EveryNameTheCodeBehindUsesIsInItsXaml()
    {
        var names = Sources("004_ZendeRio", "*.xaml").ToDictionary(f => f,
            f => Regex.Matches(File.ReadAllText(f), "x:Name=\"(\\w+)\"").Select(m => m.Groups[1].Value).ToHashSet());
        var allNames = names.Values.SelectMany(n => n).ToHashSet();

        var missing = new List<string>();
        foreach (var codeBehind in Sources("004_ZendeRio", "*.xaml.cs"))
        {
            // Drops ".cs" to get the page's XAML path.
            var xaml = codeBehind[..^3];
            Assert.True(names.ContainsKey(xaml), $"falta o XAML de {codeBehind}");
            // Comments and string literals are removed first, so names inside them are not
            // counted.
            var code = Regex.Replace(File.ReadAllText(codeBehind), "//.*|\"(?:\\\\.|[^\"\\\\])*\"", "");
            // Nomes de elementos: os que algum XAML declara e os que seguem a convenção Btn*/ImgBtn*.
            var used = Regex.Matches(code, @"(?<![\w.])([A-Z]\w*)\b").Select(m => m.Groups[1].Value)
                .Where(n => allNames.Contains(n) || Regex.IsMatch(n, "^(Btn|ImgBtn)[A-Z]"))
                .Where(n => !Regex.IsMatch(code, @"\b(void|Task|class)\s+" + n + @"\b"));
            // A name must be declared in this page's own XAML; a match in another XAML is not
            // enough.
            missing.AddRange(used.Distinct().Where(n => !names[xaml].Contains(n)).Select(n => $"{Path.GetFileName(xaml)}: {n}"));
        }
        Assert.Empty(missing);
    }
}
