/*
 * Provides two Windows services: one opens the system share sheet for a file from a given desktop
 * window, the other looks up localized strings. Sharing gets the window's DataTransferManager
 * through a COM interop interface and adds a DataRequested handler that captures the title and
 * path. It then shows the share UI, and the system later raises the event for that handler to fill
 * the data package. Translation returns the key itself when the resource loader is absent, finds
 * nothing, or throws.
 */
using System;
using System.Runtime.InteropServices;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage;
using Windows.Foundation;
using ZendeRio.Core.Interfaces;
using Microsoft.Windows.ApplicationModel.Resources;

namespace ZendeRio.Infrastructure.Services
{
    /// <summary>
    /// Keeps at most one DataRequested subscription from this instance, so repeated shares don't
    /// pile up handlers that attach stale files.
    /// </summary>
    public class WindowsShareService : IShareService
    {
        private readonly ILoggerService _logger;
        
        // Mantemos a referência para desligar o evento anterior
        private DataTransferManager _currentManager;
        /// <summary>
        /// Paired with _currentManager so the old handler is removed from the same manager it was
        /// added to.
        /// </summary>
        private TypedEventHandler<DataTransferManager, DataRequestedEventArgs> _currentHandler;

        public WindowsShareService(ILoggerService logger)
        {
            _logger = logger;
        }

        public void ShareFile(string title, string filePath, IntPtr windowHandle)
        {
            try
            {
                _logger.Log($"[Share] A iniciar partilha para: {filePath}");
                
                // The manager is fetched per window handle through interop; iid is copied to a
                // local because GetForWindow takes it by ref.
                var interop = DataTransferManager.As<IDataTransferManagerInterop>();
                Guid iid = _dtmIid;
                var manager = WinRT.MarshalInterface<DataTransferManager>.FromAbi(interop.GetForWindow(windowHandle, ref iid));
                
                // Limpeza de estado anterior
                if (_currentManager != null && _currentHandler != null)
                {
                    // A failed detach is ignored so a stale manager cannot block the new share.
                    try { _currentManager.DataRequested -= _currentHandler; } catch { }
                }

                // The lambda captures this call's title and filePath, which the system needs later
                // when it raises the event.
                TypedEventHandler<DataTransferManager, DataRequestedEventArgs> handler = (sender, args) =>
                {
                    DataTransferManager_DataRequested(sender, args, title, filePath);
                };
                
                // Subscribing must come before ShowShareUIForWindow, because the share UI raises
                // DataRequested to ask for content.
                manager.DataRequested += handler;
                
                _currentManager = manager;
                _currentHandler = handler;

                interop.ShowShareUIForWindow(windowHandle);
                _logger.Log("[Share] UI de partilha aberta.");
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so the caller gets no failure signal.
                _logger.LogError("[Share] Erro crítico ao partilhar.", ex);
            }
        }

        // Parceiro assíncrono para não bloquear a UI thread do sistema operativo
        private async void DataTransferManager_DataRequested(DataTransferManager sender, DataRequestedEventArgs args, string title, string filePath)
        {
            // The deferral keeps the request open across the await, and the finally block
            // completes it on both success and failure.
            var deferral = args.Request.GetDeferral();
            try
            {
                // Definimos o título com um fallback seguro
                args.Request.Data.Properties.Title = title ?? "Documento Digitalizado";
                args.Request.Data.Properties.Description = "Ficheiro enviado via LeiaFácil";

                // With an empty path only the title and description are set, so no file is
                // attached.
                if (!string.IsNullOrEmpty(filePath))
                {
                    StorageFile file = await StorageFile.GetFileFromPathAsync(filePath);
                    args.Request.Data.SetStorageItems(new[] { file });
                    _logger.Log("[Share] Ficheiro anexado com sucesso.");
                }
            }
            catch (Exception ex)
            {
                _logger.LogError("[Share] Erro ao anexar ficheiro.", ex);
                // Makes the share UI show this text instead of sharing.
                args.Request.FailWithDisplayText("Erro ao preparar ficheiro.");
            }
            finally
            {
                deferral.Complete();
            }
        }
        
        /// <summary>
        /// Interface ID requested from GetForWindow, and it must match the type the result is
        /// marshalled as.
        /// </summary>
        private static readonly Guid _dtmIid = new Guid("a5caee9b-8708-49d1-8d36-67d25a8da00c");

        /// <summary>
        /// Methods map to vtable slots in declaration order after IUnknown, so their order must not
        /// change.
        /// </summary>
        [ComImport]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        [Guid("3A3DCD6C-3EAB-43DC-BCDE-45671CE800C8")]
        private interface IDataTransferManagerInterop
        {
            IntPtr GetForWindow([In] IntPtr appWindow, [In] ref Guid riid);
            void ShowShareUIForWindow([In] IntPtr appWindow);
        }
    }

    public class WindowsTranslationService : ITranslationService
    {
        private readonly ResourceLoader _resourceLoader;
        private readonly ILoggerService _logger;

        public WindowsTranslationService(ILoggerService logger)
        {
            _logger = logger;
            // A failure here leaves _resourceLoader null instead of throwing, so GetString falls
            // back to keys.
            try
            {
                _resourceLoader = new ResourceLoader();
            }
            catch (Exception ex)
            {
                _logger.LogError("[Translation] Falha crítica ao carregar motor de recursos nativo. Fallback para chaves ativado.", ex);
            }
        }

        public string GetString(string key)
        {
            try
            {
                if (_resourceLoader == null) return key; // Fallback para a chave
                var val = _resourceLoader.GetString(key);
                // An empty lookup returns the key, so GetString("Save") yields "Save".
                return string.IsNullOrEmpty(val) ? key : val;
            }
            catch
            {
                return key; // Zero crash
            }
        }
    }
}
