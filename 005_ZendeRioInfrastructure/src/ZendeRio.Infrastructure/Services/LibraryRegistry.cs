/*
 * Holds the injected library services as a fixed list and looks one up by its Info.Id, ignoring
 * case.
 */
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services;

public sealed class LibraryRegistry : ILibraryRegistry
{
    private readonly IReadOnlyList<IDigitalLibraryService> _libraries;

    /// <summary>
    /// Construtor requer receber todas as bibliotecas possiveis como IEnumerable.
    /// </summary>
    public LibraryRegistry(IEnumerable<IDigitalLibraryService> libraries)
    {
        // ToList copies the sequence once, keeping injection order, so Available always returns
        // the same snapshot.
        _libraries = libraries.ToList();
    }

    public IReadOnlyList<IDigitalLibraryService> Available => _libraries;

    public IDigitalLibraryService GetById(string libraryId)
    {
        for (int i = 0; i < _libraries.Count; i++)
        {
            // The scan returns the first match, so the earliest registered service wins on
            // duplicate ids; with no match the method returns null.
            if (string.Equals(_libraries[i].Info.Id, libraryId, StringComparison.OrdinalIgnoreCase))
            {
                return _libraries[i];
            }
        }
        return null!;
    }
}
