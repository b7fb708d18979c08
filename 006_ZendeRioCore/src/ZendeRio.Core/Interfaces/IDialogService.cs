using ZendeRio.Core.Models;

namespace ZendeRio.Core.Interfaces;

public interface IDialogService
{
    public void Initialize(object xamlRoot);
    public Task<bool> ShowConfirmAsync(string title, string message, string yesText, string noText);

    /// <summary>
    /// Abre um diálogo com uma caixa de texto (etapa do tutorial de marcadores por voz). Retorna o
    /// texto digitado ou null se cancelado. Reusa o <c>ContentDialog</c> compartilhado do app.
    /// </summary>
    public Task<string?> ShowInputAsync(string title, string message, string placeholder, string confirmText, string cancelText);

    public Task<UserProfile?> ShowProfileSelectionAsync(string title, IEnumerable<UserProfile> profiles);

    /// <summary>
    /// Exibe uma mensagem informativa simples com um botão de OK.
    /// </summary>
    /// <param name="title">Título da mensagem.</param>
    /// <param name="message">Corpo da mensagem.</param>
    /// <returns>Uma tarefa que completa quando o usuário clica em OK.</returns>
    public Task ShowMessageAsync(string title, string message);
}
