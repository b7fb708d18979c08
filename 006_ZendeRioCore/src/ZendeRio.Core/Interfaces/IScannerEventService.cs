using ZendeRio.Core.Enums;

namespace ZendeRio.Core.Interfaces;

/// <summary>
/// Serviço responsável por monitorar e gerenciar eventos de botões dos scanners HP Scanjet.
/// </summary>
public interface IScannerEventService
{
    /// <summary>
    /// Evento disparado quando um botão do scanner físico é pressionado.
    /// </summary>
    public event EventHandler<ScannerButton>? ButtonPressed;

    /// <summary>
    /// Inicia o monitoramento de eventos HID dos scanners HP conectados.
    /// </summary>
    public void StartListening();

    /// <summary>
    /// Para o monitoramento de eventos HID.
    /// </summary>
    public void StopListening();

    /// <summary>
    /// Tenta corrigir automaticamente a configuração dos botões via registro do Windows.
    /// Pode abrir o diálogo de permissão UAC.
    /// </summary>
    /// <returns>Uma tarefa assíncrona.</returns>
    public Task RequestConfigFixAsync();
}
