namespace ZendeRio.Core.Models;

public class AiConfig
{
    public string ApiKey { get; set; } = string.Empty;
    public string Model { get; set; } = "gemini-2.5-flash-lite";
    public string Prompt { get; set; } = string.Empty;
}
