/*
 * Reads text from a DOCX path and converts it to PDF, returning a success flag.
 */
namespace ZendeRio.Core.Interfaces;

public interface IDocxService
{
    public Task<string> ExtractTextAsync(string docxPath);
    public Task<bool> ConvertToPdfAsync(string docxPath, string outputPdfPath);
}
