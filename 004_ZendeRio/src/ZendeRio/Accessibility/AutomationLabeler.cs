using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;

namespace ZendeRio.Accessibility
{
    // Fills in automation names of controls from their Tag text, so icon-only
    // controls are announced by screen readers with a meaningful name instead
    // of a bare "botão". Recurses the whole visual tree of a container.
    // Explicit AutomationProperties.Name wins (those are never overwritten).
    public static class AutomationLabeler
    {
        /// <summary>
        /// Passing null is ignored, so callers need not check whether the container exists yet.
        /// </summary>
        public static void LabelFromTags(DependencyObject root)
        {
            if (root == null) return;
            Walk(root);
        }

        private static void Walk(DependencyObject node)
        {
            if (node is Control ctrl)
            {
                var tag = (ctrl as FrameworkElement)?.Tag as string;
                // Blank or whitespace-only tags are skipped, and a name that is already set is
                // kept, so running this again on the same tree changes nothing.
                if (tag != null && !string.IsNullOrWhiteSpace(tag) &&
                    string.IsNullOrEmpty(AutomationProperties.GetName(ctrl)))
                {
                    AutomationProperties.SetName(ctrl, tag);
                }
            }

            // Children are walked below Controls too, so nested controls also get labelled.
            int count = VisualTreeHelper.GetChildrenCount(node);
            for (int i = 0; i < count; i++)
            {
                Walk(VisualTreeHelper.GetChild(node, i));
            }
        }
    }
}
