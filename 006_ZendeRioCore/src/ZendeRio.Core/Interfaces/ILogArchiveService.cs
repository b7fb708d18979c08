namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Compacta os arquivos de log num único .zip.
/// </summary>
public interface ILogArchiveService
{
    /// <summary>
    /// Gera o .zip dos logs na pasta informada e devolve o caminho.
    /// </summary>
    public Task<string> CreateZipAsync(string destinationFolder);
}
