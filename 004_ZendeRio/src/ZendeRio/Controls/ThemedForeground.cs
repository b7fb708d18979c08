/*
 * Setting the attached flag to true marks the element in a weak table and hooks it on Loaded, or
 * at once if it is already loaded. Hooking finds the nearest ButtonBase ancestor and subscribes to
 * its pointer and focus events. Those handlers share two captured flags and pass their OR to
 * Apply. Apply records the element's resting brush the first time it runs. It then sets black, or
 * restores that recorded brush.
 */
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Controls.Primitives;
using Microsoft.UI.Xaml.Media;
using System.Runtime.CompilerServices;

namespace ZendeRio.Controls
{
    // Attached property for buttons (or any control) whose icon/text should
    // invert on hover/focus in the DARK theme only:
    //   local:ThemedForeground.InvertOnHilite="True"
    // Normal state is unchanged (keeps its theme resource). On pointer-enter /
    // focus, in Dark the icon is forced black; on pointer-exit/blur the
    // original brush is restored. HighContrast and Light are left untouched.
    public static class ThemedForeground
    {
        /// <summary>
        /// Only a change to true does any work; setting it back to false leaves existing hooks in
        /// place.
        /// </summary>
        public static readonly DependencyProperty InvertOnHiliteProperty =
            DependencyProperty.RegisterAttached(
                "InvertOnHilite", typeof(bool), typeof(ThemedForeground),
                new PropertyMetadata(false, OnChanged));

        public static bool GetInvertOnHilite(DependencyObject o) => (bool)o.GetValue(InvertOnHiliteProperty);
        public static void SetInvertOnHilite(DependencyObject o, bool v) => o.SetValue(InvertOnHiliteProperty, v);

        /// <summary>
        /// Compared with App.CurrentAppTheme, so it must match that theme name exactly.
        /// </summary>
        private const string Dark = "Escuro";
        private static readonly Brush Black = new SolidColorBrush(Colors.Black);
        /// <summary>
        /// Keyed weakly, so an element that is collected drops out without explicit removal.
        /// </summary>
        private static readonly ConditionalWeakTable<FrameworkElement, Brush> _original = new();
        /// <summary>
        /// Marks elements that already have a Loaded handler; the stored object is only a
        /// placeholder value.
        /// </summary>
        private static readonly ConditionalWeakTable<FrameworkElement, object> _hooked = new();

        private static void OnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement fe) return;
            // A false value or a non-bool value is ignored.
            if (e.NewValue is not bool on || !on) return;
            if (_hooked.TryGetValue(fe, out _)) return; // already hooked

            _hooked.Add(fe, new object());
            fe.Loaded += (_, _) => HookHost(fe);
            // Loaded has already fired for such an element, so the host is hooked right away.
            if (fe.IsLoaded) HookHost(fe); // already loaded before attach
        }

        private static void HookHost(FrameworkElement fe)
        {
            var btn = FindAncestor<ButtonBase>(fe);
            // Without a button ancestor, the property has no visible effect.
            if (btn is null) return;

            // These flags are shared by the six handlers below. Hilite is pointer OR focus, so
            // moving the pointer off a still-focused button keeps the black brush.
            bool pointer = false, focus = false;
            btn.PointerEntered += (_, _) => { pointer = true; Apply(fe, pointer || focus); };
            btn.PointerExited += (_, _) => { pointer = false; Apply(fe, pointer || focus); };
            btn.PointerCanceled += (_, _) => { pointer = false; Apply(fe, pointer || focus); };
            btn.PointerCaptureLost += (_, _) => { pointer = false; Apply(fe, pointer || focus); };
            btn.GotFocus += (_, _) => { focus = true; Apply(fe, pointer || focus); };
            btn.LostFocus += (_, _) => { focus = false; Apply(fe, pointer || focus); };
        }

        private static void Apply(FrameworkElement fe, bool hilite)
        {
            // Remember the resting brush the first time we see it.
            if (!_original.TryGetValue(fe, out _))
            {
                Brush? current = GetBrush(fe);
                // The brush is read before any swap, so it is the resting one. If it is null,
                // nothing is stored and un-hiliting has nothing to restore.
                if (current != null) _original.Add(fe, current);
            }

            // In any theme other than Dark, a hilite of true takes the restore branch, so the
            // brush does not change.
            if (hilite && App.CurrentAppTheme == Dark)
            {
                SetBrush(fe, Black);
            }
            else if (_original.TryGetValue(fe, out var orig))
            {
                SetBrush(fe, orig);
            }
        }

        /// <summary>
        /// Types outside these cases yield null, and SetBrush then ignores them. Shapes use Fill
        /// instead of Foreground.
        /// </summary>
        private static Brush? GetBrush(FrameworkElement fe) => fe switch
        {
            TextBlock tb => tb.Foreground,
            IconElement ie => ie.Foreground,
            Control c => c.Foreground,
            Microsoft.UI.Xaml.Shapes.Shape s => s.Fill,
            _ => null,
        };

        private static void SetBrush(FrameworkElement fe, Brush b)
        {
            switch (fe)
            {
                case TextBlock tb: tb.Foreground = b; break;
                case IconElement ie: ie.Foreground = b; break;
                case Control c: c.Foreground = b; break;
                case Microsoft.UI.Xaml.Shapes.Shape s: s.Fill = b; break;
            }
        }

        /// <summary>
        /// Begins with the parent, so start itself never matches; returns null at the tree root.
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
    }
}
