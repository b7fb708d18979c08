/*
 * Exercises InMemoryBookmarkService. Toggling the same page and offset twice removes the bookmark,
 * and the events count each add and remove. Listings come back ordered by offset, and
 * Next/Previous walk the pages in the given order, returning null past either end.
 */
using ZendeRio.Core.Models;
using ZendeRio.Infrastructure.Services;

namespace ZendeRio.Tests;

public class BookmarkServiceTests
{
    private static (Guid, int)? At(Bookmark? b) => b is null ? null : (b.PageId, b.CharOffset);

    [Fact]
    public void Bookmarks_toggle_per_page_and_walk_next_previous_with_wrap()
    {
        var bookmarks = new InMemoryBookmarkService();
        int added = 0, removed = 0;
        bookmarks.BookmarkAdded += (_, _) => added++;
        bookmarks.BookmarkRemoved += (_, _) => removed++;
        Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), p3 = Guid.NewGuid();
        var pages = new[] { p1, p2, p3 };

        bookmarks.Toggle(p1, 20, 4);
        bookmarks.Toggle(p1, 5, 3);
        bookmarks.Toggle(p3, 7, 2);
        bookmarks.Toggle(p2, 9, 1);
        bookmarks.Toggle(p2, 9, 1); // a mesma palavra outra vez: remove
        // Four adds (p1 at 20 and 5, p3 at 7, p2 at 9) and one remove, the second toggle of p2 at
        // 9.
        Assert.Equal((4, 1), (added, removed));
        Assert.Equal(new[] { 5, 20 }, bookmarks.ListForPage(p1).Select(b => b.CharOffset));
        Assert.Empty(bookmarks.ListForPage(p2));

        Assert.Equal((p1, 20), At(bookmarks.Next(pages, p1, 5)));
        Assert.Equal((p3, 7), At(bookmarks.Next(pages, p1, 20)));
        Assert.Null(bookmarks.Next(pages, p3, 7));
        // Starting before the first offset of the first page finds the very first bookmark; this
        // is how the caller wraps around after Next returns null.
        Assert.Equal((p1, 5), At(bookmarks.Next(pages, pages[0], -1))); // a volta, como o dashboard a faz

        Assert.Equal((p1, 20), At(bookmarks.Previous(pages, p3, 7)));
        Assert.Null(bookmarks.Previous(pages, p1, 5));
        // Likewise, int.MaxValue on the last page wraps Previous round to the last bookmark.
        Assert.Equal((p3, 7), At(bookmarks.Previous(pages, pages[^1], int.MaxValue)));

        bookmarks.ClearAll();
        Assert.Null(bookmarks.Next(pages, pages[0], -1));
    }
}
