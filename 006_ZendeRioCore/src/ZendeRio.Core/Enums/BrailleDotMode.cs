namespace ZendeRio.Core.Enums;

/// <summary>
/// Número padrão de pontos da célula de braille exibida durante a exibição.
/// Escolhido nas Configurações; 8 pontos usa as células do HIID de 8 pontos de verdade.
/// A tradução e a entrada do usuário não usam esta configuração — sempre são 8 pontos.
/// Mudar ao vivo não rebatiza nada salvo; Save em Documento oferece re-traduzir ao trocar de modo.
/// </summary>
public enum BrailleDotMode
{
    SixDot = 6,
    EightDot = 8,
}
