/*
 * Paging choices for braille output, FillLine or WordBoundary, with no logic here.
 */
namespace ZendeRio.Core.Enums;

public enum BraillePagingMode
{
    FillLine,
    WordBoundary,
}
