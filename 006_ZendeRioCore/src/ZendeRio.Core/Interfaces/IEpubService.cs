/*
 * Pulls an EPUB's full text, or the same content split into a chapter list.
 */
namespace ZendeRio.Core.Interfaces;

public interface IEpubService
{
    public Task<string> ExtractTextAsync(string epubPath);
    public Task<List<string>> ExtractChaptersAsync(string epubPath);
}
