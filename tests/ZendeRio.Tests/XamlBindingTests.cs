using System.Text.RegularExpressions;

namespace ZendeRio.Tests;

/// <summary>
/// Verificação em texto simples (o compilador de XAML não corre aqui): cada
/// <c>{x:Bind ViewModel.X}</c> / <c>{Binding X}</c> de uma página tem de nomear um membro
/// que existe no view model dessa página (fontes em 003).
/// </summary>
public class XamlBindingTests
{
    private static readonly string Root = FindRoot();
    internal static readonly string Src004 = Path.Combine(Root, "004_ZendeRio", "src");
    private static readonly string Src003 = Path.Combine(Root, "003_ZendeRioApplication");

    private static string FindRoot()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "ZendeRio.sln"))) dir = dir.Parent!;
        return dir.FullName;
    }

    // Páginas cujo code-behind expõe "public XxxViewModel ViewModel { get; }".
    public static TheoryData<string> Pages()
    {
        // Only pages with both a code-behind and a public XxxViewModel ViewModel property are
        // tested; the rest are skipped.
        var data = new TheoryData<string>();
        foreach (var xaml in Directory.EnumerateFiles(Src004, "*.xaml", SearchOption.AllDirectories))
            if (File.Exists(xaml + ".cs") && ViewModelType(xaml) != null)
                data.Add(Path.GetRelativePath(Src004, xaml));
        return data;
    }

    private static string? ViewModelType(string xaml) =>
        Regex.Match(File.ReadAllText(xaml + ".cs"), @"public\s+(\w+ViewModel)\s+ViewModel\s*\{") is { Success: true } m
            ? m.Groups[1].Value : null;

    // Ficheiros de 003 que entram na compilação (os <Compile Remove> dos .csproj ficam de fora).
    private static IEnumerable<string> CompiledSources()
    {
        // Compile Remove paths are resolved against their .csproj folder. Patterns with "*" are
        // not matched, so wildcard removals stay in.
        var removed = Directory.EnumerateFiles(Src003, "*.csproj", SearchOption.AllDirectories)
            .SelectMany(p => Regex.Matches(File.ReadAllText(p), @"Compile\s+Remove=""([^""*]+)""")
                .Select(m => Path.GetFullPath(Path.Combine(Path.GetDirectoryName(p)!, m.Groups[1].Value.Replace('\\', '/')))))
            .ToHashSet();
        return Directory.EnumerateFiles(Src003, "*.cs", SearchOption.AllDirectories)
            .Where(f => !removed.Contains(Path.GetFullPath(f)) && !f.Contains($"{Path.DirectorySeparatorChar}obj{Path.DirectorySeparatorChar}"));
    }

    /// <summary>Membros do view model, com as partes partial de todos os ficheiros e o que o MVVM Toolkit gera.</summary>
    private static HashSet<string> Members(string type)
    {
        var names = new HashSet<string>();
        foreach (var file in CompiledSources())
        {
            var code = File.ReadAllText(file);
            // Every file declaring the class contributes, which gathers all partial parts.
            if (!Regex.IsMatch(code, $@"\bclass\s+{type}\b")) continue;
            // Generated property name: the m_ or _ prefix is dropped and the first letter raised,
            // e.g. "_ttsSpeed" gives "TtsSpeed".
            foreach (Match m in Regex.Matches(code, @"\[ObservableProperty\](?:\s*\[[^\]]*\])*\s*(?:private|protected)\s+[^;=(]+?\s(?:m_|_)?(\w+)\s*[;=]"))
                names.Add(char.ToUpperInvariant(m.Groups[1].Value[0]) + m.Groups[1].Value[1..]);
            // Generated command name: "Async" is cut and "Command" added, e.g.
            // "FinishProfileAsync" gives "FinishProfileCommand".
            foreach (Match m in Regex.Matches(code, @"\[RelayCommand[^\]]*\](?:\s*\[[^\]]*\])*\s*[\w\s<>?,.]*?\s(\w+)\s*\("))
                names.Add(Regex.Replace(m.Groups[1].Value, "Async$", "") + "Command");
            foreach (Match m in Regex.Matches(code, @"\bpublic\s+[^=;{(]*?\s(\w+)\s*(?:\{|=>|\()"))
                names.Add(m.Groups[1].Value);
        }
        return names;
    }

    [Theory]
    [MemberData(nameof(Pages))]
    public void Bindings_name_members_of_the_page_view_model(string page)
    {
        var xaml = File.ReadAllText(Path.Combine(Src004, page));
        var type = ViewModelType(Path.Combine(Src004, page))!;
        var members = Members(type);
        // No members at all means the view model class was not found in the 003 sources.
        Assert.True(members.Count > 0, $"{type} não existe em 003");

        // Nos DataTemplates o contexto é o item: só contam os ElementName=RootPage, Path=ViewModel.X.
        var used = Regex.Matches(xaml, @"ElementName=RootPage,\s*Path=ViewModel\.(\w+)").Select(m => m.Groups[1].Value).ToList();
        // After the DataTemplates are cut, the remaining bindings refer to the page's view model.
        var outside = Regex.Replace(xaml, @"<DataTemplate[\s\S]*?</DataTemplate>", "");
        used.AddRange(Regex.Matches(outside, @"\{x:Bind\s+ViewModel\.(\w+)").Select(m => m.Groups[1].Value));
        // Keywords such as ElementName or Converter right after "{Binding" are not member names
        // and are skipped.
        used.AddRange(Regex.Matches(outside, @"\{Binding\s+(?:Path=)?(?!ElementName|RelativeSource|Converter|Mode|Source)(\w+)").Select(m => m.Groups[1].Value));

        var missing = used.Where(n => !members.Contains(n)).Distinct().OrderBy(n => n).ToList();
        Assert.True(missing.Count == 0, $"{page} → {type} não tem: {string.Join(", ", missing)}");
    }
}
