/*
 * One chapter of a DAISY book: its title, its full text and its heading level.
 */
namespace ZendeRio.Core.Models;

public record DaisyChapter(string Title, string Text, int Level);
