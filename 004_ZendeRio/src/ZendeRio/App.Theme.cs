namespace ZendeRio
{
    // Estado do tema sem XAML (vem de App.xaml.cs): os controlos só de código
    // (ThemedImage, ThemedForeground) leem-no também na compilação fora do Windows.
    public partial class App
    {
        /// <summary>
        /// Disparado quando UpdateThemeResources() termina de aplicar as cores.
        /// </summary>
        public static event Action? ThemeChanged;

        /// <summary>
        /// Null or empty names are stored as "Padrão"; unrecognised names are stored unchanged.
        /// </summary>
        public static string CurrentAppTheme { get; private set; } = "Padrão";
    }
}
