namespace ZendeRio.Core.Enums;

/// <summary>
/// Unidade atual de navegação do modo de leitura: setas laterais do leitor percorrem
/// esta unidade. <see cref="Marcador"/> navega pela própria lista de marcadores.
/// </summary>
public enum NavigationUnit
{
    Palavra,
    Frase,
    Paragrafo,
    Pagina,
    Marcador,
}
