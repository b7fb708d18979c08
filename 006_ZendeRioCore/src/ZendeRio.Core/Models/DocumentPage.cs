/*
 * One page of a document, tied to its parent by DocumentId, with its text, optional audio file,
 * navigation structure and image path.
 */
namespace ZendeRio.Core.Models;

public class DocumentPage
{
    public Guid Id { get; set; }
    public Guid DocumentId { get; set; }
    public int PageNumber { get; set; }
    /// <summary>
    /// The null! initializer only silences the compiler warning; the value is still null until a
    /// caller assigns it, and NavigationStructure below works the same way.
    /// </summary>
    public string PageText { get; set; } = null!;
    public string? AudioFilePath { get; set; }
    public PageNavigationStructure NavigationStructure { get; set; } = null!;
    public string ImagePath { get; set; } = string.Empty;
}
