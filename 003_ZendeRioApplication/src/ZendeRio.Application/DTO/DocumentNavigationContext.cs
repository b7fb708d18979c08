/*
 * Pairs a scanned document with the page index that navigation into it begins at.
 */
using ZendeRio.Core.Models;

namespace ZendeRio.Application.DTO;

public class DocumentNavigationContext
{
    public ScannedDocument Document { get; set; }
    public int StartPageIndex { get; set; }

    /// <summary>
    /// The start index defaults to zero when the caller omits it.
    /// </summary>
    public DocumentNavigationContext(
        ScannedDocument document,
        int startPageIndex = 0)
    {
        Document = document;
        StartPageIndex = startPageIndex;
    }
}
