namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Plays short, non-blocking audio cues when bookmarks are added/removed or when
/// navigation wraps around the bookmark list.
/// </summary>
public interface IBookmarkSoundService
{
    /// <summary>Plays the "marker added" sound.</summary>
    void PlayAdded();

    /// <summary>Plays the "marker removed" sound.</summary>
    void PlayRemoved();

    /// <summary>Plays the "wrap" sound (jumping from last to first marker, or first to last).</summary>
    void PlayWrap();
}
