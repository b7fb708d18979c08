/*
 * Declares a single lookup that takes a string key and returns a string.
 */
namespace ZendeRio.Core.Interfaces;

public interface ITranslationService
{
    string GetString(string key);
}
