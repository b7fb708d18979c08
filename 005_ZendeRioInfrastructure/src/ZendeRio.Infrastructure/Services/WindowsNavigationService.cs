/*
 * Routes page navigation through one WinUI Frame, looking up page types by string key. The logger,
 * TTS service and frame are each set by their own setter. Initialize must run before NavigateTo or
 * GoBack do anything, and Configure must register a key before NavigateTo can use it. Going
 * forward or back stops TTS first, and failures are logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Controls;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Core.Interfaces;

namespace ZendeRio.Infrastructure.Services;

public class WindowsNavigationService : INavigationService
{
    private Frame? _frame;
    private ILoggerService? _logger;
    private ITtsService? _ttsService;

    public void SetLogger(ILoggerService logger)
    {
        _logger = logger;
    }

    public void SetTtsService(ITtsService ttsService)
    {
        _ttsService = ttsService;
    }

    public void Initialize(Frame frame)
    {
        _frame = frame;
        _logger?.Log("[Navigation] Frame inicializada.");
    }
    
    // Registro de páginas por chave
    private readonly Dictionary<string, Type> _pages = new();

    /// <summary>
    /// Keeps the first type registered for a key and ignores later registrations of the same key. A
    /// null or empty key is dropped without logging.
    /// </summary>
    public void Configure(string key, Type pageType)
    {
         if (string.IsNullOrEmpty(key)) return;
        
        if (!_pages.ContainsKey(key))
        {
            _pages.Add(key, pageType);
        }
    }

    public void NavigateTo(string key, object? parameter = null)
    {
        if (string.IsNullOrEmpty(key)) return;

        if (_frame == null)
        {
            _logger?.LogError($"[Navigation] ERRO: Tentativa de navegar para '{key}' com Frame nula.", null);
            return;
        }

        if (_pages.TryGetValue(key, out Type? pageType))
        {
            _logger?.Log($"[Navigation] A navegar para: {key} (Type: {pageType?.Name})");
            
            // The timing section opened here is closed in the finally block, so it ends even when
            // Frame.Navigate throws.
            var swTotal = PerfLog.BeginSection($"NavigateTo('{key}')");
            try
            {
                // Parar TTS antes de navegar
                _ttsService?.Stop();
                PerfLog.Mark($"ttsService.Stop done", swTotal);

                // A key registered with a null type passes the lookup, but no navigation happens
                // here.
                if (pageType != null)
                {
                    // Navegar
                    // Usamos a instância de Frame diretamente
                    PerfLog.Mark($"Frame.Navigate({pageType.Name}) call", swTotal);
                    _frame.Navigate(pageType, parameter);
                    PerfLog.Mark($"Frame.Navigate returned", swTotal);
                }
            }
            catch (Exception ex)
            {
                // Exceptions from stopping TTS or from Frame.Navigate are logged and swallowed, so
                // the caller gets no signal.
                _logger?.LogError($"[Navigation] Exceção ao navegar para {key}", ex);
            }
            finally
            {
                PerfLog.EndSection($"NavigateTo('{key}')", swTotal);
            }
        }
        else
        {
             _logger?.LogError($"[Navigation] Chave desconhecida: {key}", null);
        }
    }

    public void GoBack()
    {
        if (_frame != null && _frame.CanGoBack)
        {
            _logger?.Log("[Navigation] Voltar atrás.");
            // TTS is stopped before the frame pops, matching what NavigateTo does.
            _ttsService?.Stop();
            _frame.GoBack();
        }
        else
        {
             _logger?.Log("[Navigation] GoBack ignorado (Frame nula ou pilha vazia).");
        }
    }

    /// <summary>
    /// Uses the same guard as GoBack, so this is false until Initialize has set a frame.
    /// </summary>
    public bool CanGoBack => _frame != null && _frame.CanGoBack;
}
