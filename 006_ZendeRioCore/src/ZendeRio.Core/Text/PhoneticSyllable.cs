namespace ZendeRio.Core.Text;

/// <summary>A syllable (or Libras payload) that the renderers can use.</summary>
public sealed class PhoneticSyllable
{
    /// <summary>Written form for reading ("ca", "sa", "rro").</summary>
    public string Text { get; }
    /// <summary>IPA representation of the pronunciation.</summary>
    public string Ipa { get; }
    /// <summary>True if this is the stressed (tonic) syllable of its word.</summary>
    public bool IsStressed { get; }
    /// <summary>Hint for the renderer about how to draw this syllable.</summary>
    public SyllableRender Render { get; }
    /// <summary>For non-IPA renderers, the payload.</summary>
    public string Payload { get; }
    /// <summary>True when this syllable is a standalone vowel like "a", "e", "o".</summary>
    public bool IsBareVowel { get; }

    /// <summary>
    /// Defaults make a plain spoken syllable need only text, IPA and stress.
    /// </summary>
    public PhoneticSyllable(string text, string ipa, bool isStressed,
        SyllableRender render = SyllableRender.Ipa, string payload = "", bool isBareVowel = false)
    {
        Text = text;
        Ipa = ipa;
        IsStressed = isStressed;
        Render = render;
        Payload = payload;
        IsBareVowel = isBareVowel;
    }

    /// <summary>
    /// Ipa syllables print only their IPA; other modes print the enum name, a colon and the
    /// payload, ending in a bare colon when the payload is empty.
    /// </summary>
    public override string ToString() => Render == SyllableRender.Ipa
        ? Ipa
        : $"{Render}:{Payload}";
}
