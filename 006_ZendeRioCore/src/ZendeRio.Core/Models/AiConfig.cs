namespace ZendeRio.Core.Models;

/// <summary>
/// Property initializers give every new instance these defaults until the values are set.
/// </summary>
public class AiConfig
{
    public string ApiKey { get; set; } = string.Empty;
    /// <summary>Endereço base da API (Gemini); um teste pode apontá-lo para um serviço local.</summary>
    public string Endpoint { get; set; } = "https://generativelanguage.googleapis.com/v1beta";
    public string Model { get; set; } = "gemini-2.5-flash-lite";
    public string Prompt { get; set; } = string.Empty;
}
