/*
 * Keeps bookmarks in a dictionary keyed by page id, where a bookmark is identified by its
 * character offset within that page. Toggle adds or removes one under a lock and raises the
 * matching event after releasing the lock. Next and Previous walk a page order given by the
 * caller, starting at the current page. They read offset-sorted copies from ListForPage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Marcadores só em memória: duram a sessão da app (reiniciar apaga-os).
    /// Next/Previous devolvem null no fim/início do documento; quem chama dá a volta
    /// (recomeça do início/fim) e toca o som de volta.
    /// </summary>
    public class InMemoryBookmarkService : IBookmarkService
    {
        /// <summary>
        /// The per-page lists keep insertion order; ListForPage sorts a copy by offset on every
        /// read.
        /// </summary>
        private readonly Dictionary<Guid, List<Bookmark>> _byPage = new();
        private readonly object _lock = new();

        public event EventHandler<Bookmark>? BookmarkAdded;
        public event EventHandler<Bookmark>? BookmarkRemoved;

        public void Toggle(Guid pageId, int charOffset, int length)
        {
            Bookmark? removed = null, added = null;
            lock (_lock)
            {
                if (!_byPage.TryGetValue(pageId, out var list))
                {
                    list = new List<Bookmark>();
                    _byPage[pageId] = list;
                }

                // Matching uses the offset only, so toggling a known offset with a different
                // length removes the bookmark rather than updating it.
                removed = list.FirstOrDefault(b => b.CharOffset == charOffset);
                if (removed != null)
                {
                    list.Remove(removed);
                }
                else
                {
                    added = new Bookmark { PageId = pageId, CharOffset = charOffset, Length = length };
                    list.Add(added);
                }
            }

            // Os eventos saem fora do lock: os ouvintes voltam a ler a lista.
            if (removed != null) BookmarkRemoved?.Invoke(this, removed);
            // A call either removes or adds, so one Toggle raises at most one event.
            if (added != null) BookmarkAdded?.Invoke(this, added);
        }

        public Bookmark? Next(IReadOnlyList<Guid> pageOrder, Guid currentPageId, int currentOffset)
        {
            // For a page missing from the order, start is -1; the scan then begins at the first
            // page, and since no index equals -1, no offset filter applies.
            int start = IndexOf(pageOrder, currentPageId);
            for (int i = Math.Max(start, 0); i < pageOrder.Count; i++)
            {
                // On the start page only offsets strictly after currentOffset qualify; later pages
                // yield their first bookmark. Example: with offsets 10 and 40 and currentOffset
                // 10, the result is 40.
                var hit = ListForPage(pageOrder[i]).FirstOrDefault(b => i != start || b.CharOffset > currentOffset);
                if (hit != null) return hit;
            }
            return null;
        }

        public Bookmark? Previous(IReadOnlyList<Guid> pageOrder, Guid currentPageId, int currentOffset)
        {
            // For a page missing from the order, start is -1, the loop never runs and the result
            // is null.
            int start = IndexOf(pageOrder, currentPageId);
            for (int i = start; i >= 0; i--)
            {
                // On the start page only offsets strictly before currentOffset qualify; earlier
                // pages yield their last bookmark.
                var hit = ListForPage(pageOrder[i]).LastOrDefault(b => i != start || b.CharOffset < currentOffset);
                if (hit != null) return hit;
            }
            return null;
        }

        /// <summary>
        /// Returns a sorted copy taken under the lock, so callers can iterate it while Toggle
        /// changes the stored lists.
        /// </summary>
        public IReadOnlyList<Bookmark> ListForPage(Guid pageId)
        {
            lock (_lock)
            {
                return _byPage.TryGetValue(pageId, out var list)
                    ? list.OrderBy(b => b.CharOffset).ToList()
                    : new List<Bookmark>();
            }
        }

        /// <summary>
        /// Clears every page without raising BookmarkRemoved.
        /// </summary>
        public void ClearAll()
        {
            lock (_lock) _byPage.Clear();
        }

        private static int IndexOf(IReadOnlyList<Guid> pageOrder, Guid pageId)
        {
            for (int i = 0; i < pageOrder.Count; i++)
                if (pageOrder[i] == pageId) return i;
            return -1;
        }
    }
}
