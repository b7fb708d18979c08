namespace ZendeRio.Core.Interfaces;

public interface IFilePickerService
{
    public void Initialize(IntPtr windowHandle);
    public Task<string?> PickSaveFileAsync(string suggestedFileName, string fileTypeFilter, string fileTypeDisplayName, string? initialFolder = null);

    /// <summary>
    /// Diálogo "Salvar como" com múltiplos filtros de tipo (FileSavePicker). <paramref name="fileTypeChoices"/>
    /// mapeia, em ordem, o nome de exibição → extensões aceitas (ex.: "Documentos Word" → .docx).
    /// </summary>
    public Task<string?> PickSaveFileAsync(string suggestedFileName, Dictionary<string, List<string>> fileTypeChoices, string? initialFolder = null);
    public Task<string?> PickOpenFileAsync(string[] allowedExtensions);

    /// <summary>
    /// Abre um diálogo para o usuário escolher uma pasta.
    /// Retorna <c>null</c> quando o usuário cancela.
    /// </summary>
    public Task<string?> PickFolderAsync(string? initialFolder = null);
}
