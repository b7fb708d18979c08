/*
 * Marks a span of a page by character offset and length.
 */
namespace ZendeRio.Core.Models;

public class Bookmark
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public Guid PageId { get; set; }
    public int CharOffset { get; set; }
    public int Length { get; set; }
}
