/*
 * Explicit values 0 to 6 keep each profile kind's number fixed even if members are reordered.
 */
namespace ZendeRio.Core.Enums;

public enum ProfileType
{
    Tdah = 0,
    Tea = 1,
    Dislexia = 2,
    BaixaVisao = 3,
    Cegueira = 4,
    ImagemReal = 5,
    Customizado = 6,
}
