using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ZendeRio.Controls
{
    // Resolution-independent theme-aware icon for WinUI Image controls.
    // Usage in XAML:
    //   <Image local:ThemedImage.IconName="fi-sr-palette" />
    // The attached property sets the Image's Source to the theme-specific
    // SVG (Light / Dark / High Contrast) and reapplies on every theme switch.
    public static class ThemedImage
    {
        /// <summary>
        /// Compared with App.CurrentAppTheme in Apply and UpdateHilite, so these must match that
        /// theme name exactly.
        /// </summary>
        private const string HighContrast = "Alto Contraste";
        private const string Dark = "Escuro";

        // WeakReferences to all registered Images. Used to refresh
        // theme-specific sources when the theme changes.
        private static readonly List<WeakReference<Image>> _registered = new();

        /// <summary>
        /// Every change runs OnIconNameChanged, even a change to null or empty. In that case Apply
        /// returns without touching Source.
        /// </summary>
        public static readonly DependencyProperty IconNameProperty =
            DependencyProperty.RegisterAttached(
                "IconName",
                typeof(string),
                typeof(ThemedImage),
                new PropertyMetadata(null, OnIconNameChanged));

        /// <summary>
        /// Runs once, before the class is first used; the static handler is never unsubscribed.
        /// </summary>
        static ThemedImage()
        {
            App.ThemeChanged += OnThemeChanged;
        }

        public static string? GetIconName(DependencyObject obj) => (string?)obj.GetValue(IconNameProperty);

        public static void SetIconName(DependencyObject obj, string? value) => obj.SetValue(IconNameProperty, value);

        private static void OnIconNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not Image img) return;

            // Registering before Apply makes the image receive later theme changes as well.
            Register(img);
            Apply(img);

            // Hilite-swap: on pointer-enter / focus over the enclosing button, in
            // the Dark theme, swap the icon source to the default (black) glyph.
            // On pointer-exit / blur, restore the themed icon.
            if (!_hostHooked.TryGetValue(img, out var st))
            {
                // The table entry makes this block run once per image, so changing IconName again
                // adds no further Loaded handlers.
                st = new HiliteState();
                _hostHooked.Add(img, st);
                img.Loaded += (_, _) => HookHost(img, st);
                if (img.IsLoaded) HookHost(img, st);
            }
        }

        // ---- Hilite-swap (WeakReference-safe) ------------------------------

        private sealed class HiliteState
        {
            /// <summary>
            /// Both flags are set by the button handlers and combined with OR in UpdateHilite.
            /// </summary>
            public bool Pointer;
            public bool Focus;
        }

        private static readonly ConditionalWeakTable<Image, HiliteState> _hostHooked = new();

        private static void HookHost(Image img, HiliteState st)
        {
            var btn = FindAncestor<ButtonBase>(img);
            if (btn is null) return;
            btn.PointerEntered += (_, _) => { st.Pointer = true; UpdateHilite(img, st); };
            btn.PointerExited += (_, _) => { st.Pointer = false; UpdateHilite(img, st); };
            btn.PointerCanceled += (_, _) => { st.Pointer = false; UpdateHilite(img, st); };
            btn.PointerCaptureLost += (_, _) => { st.Pointer = false; UpdateHilite(img, st); };
            btn.GotFocus += (_, _) => { st.Focus = true; UpdateHilite(img, st); };
            btn.LostFocus += (_, _) => { st.Focus = false; UpdateHilite(img, st); };
        }

        private static void UpdateHilite(Image img, HiliteState st)
        {
            // The opt-out is read on every event, so changing it at runtime takes effect at the
            // next pointer or focus change.
            if (GetNoHiliteSwap(img)) return;

            string? name = GetIconName(img);
            if (string.IsNullOrEmpty(name)) return;

            // For example, with name "fi-sr-palette" in Dark, hovering shows
            // .../v3_icons/fi-sr-palette.svg, and leaving restores
            // .../v3_icons/dark/fi-sr-palette.svg through Apply.
            if ((st.Pointer || st.Focus) && App.CurrentAppTheme == Dark)
            {
                img.Source = new SvgImageSource(new Uri($"ms-appx:///Assets/v3_icons/{name}.svg"));
            }
            else
            {
                Apply(img);
            }
        }

        /// <summary>
        /// Per-image opt-out: when true, the hilite-swap never changes this
        /// image's source on pointer/focus.
        /// Usage: local:ThemedImage.NoHiliteSwap="True"
        /// </summary>
        public static readonly DependencyProperty NoHiliteSwapProperty =
            DependencyProperty.RegisterAttached(
                "NoHiliteSwap", typeof(bool), typeof(ThemedImage),
                new PropertyMetadata(false));

        public static bool GetNoHiliteSwap(DependencyObject o) =>
            (bool)o.GetValue(NoHiliteSwapProperty);

        public static void SetNoHiliteSwap(DependencyObject o, bool v) =>
            o.SetValue(NoHiliteSwapProperty, v);

        /// <summary>
        /// Forces the default (black) icon variant regardless of theme/hover.
        /// Restores the themed variant when false.
        /// </summary>
        public static void SetManualBlack(Image img, bool black)
        {
            // With no icon name there is no path to build, so the call does nothing.
            string? name = GetIconName(img);
            if (string.IsNullOrEmpty(name)) return;
            if (black)
                img.Source = new SvgImageSource(new Uri($"ms-appx:///Assets/v3_icons/{name}.svg"));
            else
                Apply(img);
        }

        /// <summary>
        /// Begins with the parent, so the image itself is never returned; returns null at the root.
        /// </summary>
        private static T? FindAncestor<T>(DependencyObject start) where T : class
        {
            DependencyObject? p = start;
            while (p != null)
            {
                p = VisualTreeHelper.GetParent(p);
                if (p is T t) return t;
            }
            return null;
        }

        // ---- Registry maintenance ----

        private static void Register(Image img)
        {
            lock (_registered)
            {
                // Removes dead entries and any existing entry for this image, so setting IconName
                // again does not list it twice.
                _registered.RemoveAll(w => !w.TryGetTarget(out var t) || t == img);
                _registered.Add(new WeakReference<Image>(img));
            }
        }

        private static void OnThemeChanged()
        {
            lock (_registered)
            {
                // Dead references are pruned first; the TryGetTarget below still guards against a
                // collection between the two steps.
                _registered.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var weak in _registered)
                {
                    if (weak.TryGetTarget(out var img))
                    {
                        Apply(img);
                    }
                }
            }
        }

        private static void Apply(Image img)
        {
            string? iconName = GetIconName(img);
            if (string.IsNullOrEmpty(iconName)) return;

            // "Alto Contraste" maps to hc/ and "Escuro" to dark/. Any other theme name gives an
            // empty prefix, which is the base folder.
            string variant = App.CurrentAppTheme switch
            {
                HighContrast => "hc/",
                Dark => "dark/",
                _ => ""
            };

            string uri = $"ms-appx:///Assets/v3_icons/{variant}{iconName}.svg";
            img.Source = new SvgImageSource(new Uri(uri));
        }
    }
}
