/*
 * Lists installed font families and checks whether one given family is installed.
 */
namespace ZendeRio.Core.Interfaces;

public interface IFontService
{
    public IReadOnlyList<string> GetInstalledFontFamilies();
    public bool IsFontInstalled(string fontFamily);
}
