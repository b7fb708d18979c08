namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Fachada que expõe os serviços de bibliotecas digitais disponíveis para a
/// interface, sem obrigar o caller a saber o que está de fato disponível e suportado na plataforma.
/// </summary>
public interface ILibraryRegistry
{
    /// <summary>Bibliotecas presentes no build atual.</summary>
    public IReadOnlyList<IDigitalLibraryService> Available { get; }

    /// <summary>Obtém a biblioteca pelo id canônico; <c>null</c> se não estiver registrada/suportada.</summary>
    public IDigitalLibraryService? GetById(string libraryId);
}
