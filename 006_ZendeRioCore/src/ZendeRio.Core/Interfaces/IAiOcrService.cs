/*
 * Async text recognition from an image file path, cancellable through the optional token.
 */
namespace ZendeRio.Core.Interfaces;

public interface IAiOcrService
{
    public Task<string> RecognizeTextFromImageAsync(string imagePath, CancellationToken ct = default);
}
