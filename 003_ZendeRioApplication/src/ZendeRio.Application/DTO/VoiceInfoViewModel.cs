/*
 * Holds a voice identifier alongside the name shown for that voice.
 */
namespace ZendeRio.Application.DTO;

public class VoiceInfoViewModel
{
    public string Id { get; set; } = default!;
    public string DisplayName { get; set; } = default!;
}
