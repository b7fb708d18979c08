using Windows.Storage.Pickers;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Diálogos de ficheiro/pasta do Windows (FileOpenPicker, FileSavePicker, FolderPicker),
    /// associados à janela principal pelo handle dado em <see cref="Initialize"/>.
    /// Os pickers do Windows começam em Documentos; o de gravar é o do Windows App SDK, que abre na pasta
    /// indicada (a pasta de gravação das Definições).
    /// </summary>
    public class FilePickerService : IFilePickerService
    {
        // Quarto fragmento da chave pública da licença (ver LicensingService.VerifySignature).
        public static string _k4 = "YOUR_KEY_PART_4_HERE";

        private IntPtr _windowHandle;

        public void Initialize(IntPtr windowHandle) => _windowHandle = windowHandle;

        public Task<string?> PickSaveFileAsync(string suggestedFileName, string fileTypeFilter, string fileTypeDisplayName, string? initialFolder = null)
        {
            var choices = new Dictionary<string, List<string>> { [fileTypeDisplayName] = new List<string> { fileTypeFilter } };
            return PickSaveFileAsync(suggestedFileName, choices, initialFolder);
        }

        public async Task<string?> PickSaveFileAsync(string suggestedFileName, Dictionary<string, List<string>> fileTypeChoices, string? initialFolder = null)
        {
            var picker = new Microsoft.Windows.Storage.Pickers.FileSavePicker(Microsoft.UI.Win32Interop.GetWindowIdFromWindow(_windowHandle))
            {
                SuggestedStartLocation = Microsoft.Windows.Storage.Pickers.PickerLocationId.DocumentsLibrary,
                SuggestedFileName = suggestedFileName,
                SuggestedFolder = initialFolder ?? string.Empty
            };
            foreach (var choice in fileTypeChoices)
                picker.FileTypeChoices.Add(choice.Key, choice.Value);

            var file = await picker.PickSaveFileAsync();
            return file?.Path;
        }

        public async Task<string?> PickOpenFileAsync(string[] allowedExtensions)
        {
            var picker = new FileOpenPicker
            {
                SuggestedStartLocation = PickerLocationId.DocumentsLibrary,
                ViewMode = PickerViewMode.List
            };
            foreach (var ext in allowedExtensions)
                picker.FileTypeFilter.Add(ext);
            if (picker.FileTypeFilter.Count == 0) picker.FileTypeFilter.Add("*");
            WinRT.Interop.InitializeWithWindow.Initialize(picker, _windowHandle);

            var file = await picker.PickSingleFileAsync();
            return file?.Path;
        }

        public async Task<string?> PickFolderAsync(string? initialFolder = null)
        {
            var picker = new FolderPicker { SuggestedStartLocation = PickerLocationId.DocumentsLibrary };
            picker.FileTypeFilter.Add("*");
            WinRT.Interop.InitializeWithWindow.Initialize(picker, _windowHandle);

            var folder = await picker.PickSingleFolderAsync();
            return folder?.Path;
        }
    }
}
