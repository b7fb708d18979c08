/*
 * Shows modal WinUI dialogs over the app window and returns the user's answer: a bool for confirm,
 * a UserProfile for the profile pick, a string for text input, or nothing for a plain message.
 * Each public method first resolves a XamlRoot through GetXamlRoot. If none is found it returns
 * false or null without showing anything. The three richer dialogs build the same title row, an
 * icon beside the uppercased title in the V3BluePrimary brush. Every dialog passes through
 * ApplyV3ButtonStyle before ShowAsync, so all buttons share one look. No state is kept between
 * calls except the injected provider.
 */
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ZendeRio.Infrastructure.Services
{
    public class WindowsDialogService : IDialogService
    {
        /// <summary>
        /// Queried on every dialog call rather than cached, so each dialog attaches to whatever
        /// Window the provider returns at that moment.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;

        public WindowsDialogService(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        /// <summary>
        /// The argument is discarded and nothing is stored, so calling this has no effect on later
        /// dialogs.
        /// </summary>
        public void Initialize(object xamlRoot) { } // Deprecated, we use GetXamlRoot

        /// <summary>
        /// Returns null when no Window is registered or the window has no Content yet, because the
        /// null-conditional chain stops there instead of throwing.
        /// </summary>
        private XamlRoot GetXamlRoot()
        {
            var window = (Window)_serviceProvider.GetService(typeof(Window));
            return window?.Content?.XamlRoot;
        }

        /// <summary>
        /// The answer is true only when the primary (yes) button is pressed. No root gives false,
        /// the same value as answering no, so callers cannot tell the two apart.
        /// </summary>
        public async Task<bool> ShowConfirmAsync(string title, string message, string yesText, string noText)
        {
            var xamlRoot = GetXamlRoot();
            if (xamlRoot == null) return false;

            // V3 Theme Colors
            var blueBrush = (Microsoft.UI.Xaml.Media.SolidColorBrush)Application.Current.Resources["V3BluePrimary"];

            // Title row of a 40x40 icon plus the title text. ToUpper throws on a null title and
            // uses the current culture.
            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 15 };
            titlePanel.Children.Add(new Image { Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/v3_icons/icone_perfil_mais.png")), Width = 40, Height = 40 });
            titlePanel.Children.Add(new TextBlock { Text = title.ToUpper(), FontSize = 28, FontWeight = Microsoft.UI.Text.FontWeights.Black, Foreground = blueBrush, VerticalAlignment = VerticalAlignment.Center });

            var messageBlock = new TextBlock 
            { 
                Text = message, 
                FontSize = 20,
                FontWeight = Microsoft.UI.Text.FontWeights.Medium,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 10, 0, 0)
            };

            // DefaultButton is Close here, so pressing Enter picks the no option and the method
            // returns false.
            var dialog = new ContentDialog
            {
                Title = titlePanel,
                Content = new StackPanel 
                { 
                    Width = 500, 
                    Padding = new Thickness(0, 10, 0, 20),
                    Children = { messageBlock }
                },
                PrimaryButtonText = yesText.ToUpper(),
                CloseButtonText = noText.ToUpper(),
                DefaultButton = ContentDialogButton.Close,
                XamlRoot = xamlRoot,
                CornerRadius = new CornerRadius(20)
            };

            ApplyV3ButtonStyle(dialog);
            var result = await dialog.ShowAsync();
            // The close button, Escape, or any non-primary result all map to false.
            return result == ContentDialogResult.Primary;
        }

        public async Task<UserProfile> ShowProfileSelectionAsync(string title, System.Collections.Generic.IEnumerable<UserProfile> profiles)
        {
            var xamlRoot = GetXamlRoot();
            if (xamlRoot == null) return null;

            var blueBrush = (Microsoft.UI.Xaml.Media.SolidColorBrush)Application.Current.Resources["V3BluePrimary"];

            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 15 };
            titlePanel.Children.Add(new Image { Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/v3_icons/icone_perfil_mais.png")), Width = 40, Height = 40 });
            titlePanel.Children.Add(new TextBlock { Text = title.ToUpper(), FontSize = 28, FontWeight = Microsoft.UI.Text.FontWeights.Black, Foreground = blueBrush, VerticalAlignment = VerticalAlignment.Center });

            // Binds straight to the passed sequence. Single selection mode means SelectedItem
            // holds at most one profile.
            var listView = new ListView
            {
                ItemsSource = profiles,
                Margin = new Thickness(0, 20, 0, 0),
                MaxHeight = 400,
                SelectionMode = Microsoft.UI.Xaml.Controls.ListViewSelectionMode.Single
            };

            // The item template is parsed from a XAML string at run time. It binds to Name on each
            // item, so items need a Name property for their label to show. The icon color is fixed
            // here and not read from the app resources.
            listView.ItemTemplate = (DataTemplate)Microsoft.UI.Xaml.Markup.XamlReader.Load(
                "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'>" +
                "    <StackPanel Orientation='Horizontal' Spacing='15' Padding='10'>" +
                "        <SymbolIcon Symbol='Contact' Foreground='#0056B3' />" +
                "        <TextBlock Text='{Binding Name}' FontSize='20' FontWeight='Bold' VerticalAlignment='Center' />" +
                "    </StackPanel>" +
                "</DataTemplate>");

            // DefaultButton is Primary here, so Enter confirms. Confirming with no row selected
            // still yields null, the same as cancelling.
            var dialog = new ContentDialog
            {
                Title = titlePanel,
                Content = new StackPanel { Width = 500, Children = { listView } },
                PrimaryButtonText = "SELECIONAR",
                CloseButtonText = "CANCELAR",
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = xamlRoot,
                CornerRadius = new CornerRadius(20)
            };

            ApplyV3ButtonStyle(dialog);
            var result = await dialog.ShowAsync();
            // The as-cast gives null when nothing is selected, so a null result covers cancel, no
            // root and an empty selection alike.
            return result == ContentDialogResult.Primary ? listView.SelectedItem as UserProfile : null;
        }

        public async Task<string> ShowInputAsync(string title, string message, string placeholder, string confirmText, string cancelText)
        {
            var xamlRoot = GetXamlRoot();
            if (xamlRoot == null) return null;

            var blueBrush = (Microsoft.UI.Xaml.Media.SolidColorBrush)Application.Current.Resources["V3BluePrimary"];

            var titlePanel = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 15 };
            titlePanel.Children.Add(new Image { Source = new Microsoft.UI.Xaml.Media.Imaging.BitmapImage(new Uri("ms-appx:///Assets/v3_icons/icone_perfil_mais.png")), Width = 40, Height = 40 });
            titlePanel.Children.Add(new TextBlock { Text = title.ToUpper(), FontSize = 28, FontWeight = Microsoft.UI.Text.FontWeights.Black, Foreground = blueBrush, VerticalAlignment = VerticalAlignment.Center });

            // The border uses the same blue brush as the title, and the text is not validated.
            var textBox = new TextBox 
            { 
                PlaceholderText = placeholder, 
                FontSize = 24, 
                FontWeight = Microsoft.UI.Text.FontWeights.Bold,
                Margin = new Thickness(0, 20, 0, 0),
                Padding = new Thickness(15),
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(2),
                BorderBrush = blueBrush
            };

            var dialog = new ContentDialog
            {
                Title = titlePanel,
                Content = new StackPanel { Width = 500, Padding = new Thickness(0, 10, 0, 20), Children = { new TextBlock { Text = message, FontSize = 20, FontWeight = Microsoft.UI.Text.FontWeights.Medium, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 10, 0, 0) }, textBox } },
                PrimaryButtonText = confirmText.ToUpper(),
                CloseButtonText = cancelText.ToUpper(),
                DefaultButton = ContentDialogButton.Primary,
                XamlRoot = xamlRoot,
                CornerRadius = new CornerRadius(20)
            };

            ApplyV3ButtonStyle(dialog);
            var result = await dialog.ShowAsync();
            // Returns the text exactly as typed, which may be an empty string on confirm. Cancel
            // returns null, so callers can tell an empty entry from a cancel.
            return result == ContentDialogResult.Primary ? textBox.Text : null;
        }

        public async Task ShowMessageAsync(string title, string message)
        {
            var xamlRoot = GetXamlRoot();
            if (xamlRoot == null) return;

            // Title and Content are plain strings, so there is no icon row and the dialog's
            // default text presentation is used. Only a close button exists, and the task
            // completes when it is dismissed.
            var dialog = new ContentDialog
            {
                Title = title,
                Content = message,
                CloseButtonText = "OK",
                XamlRoot = xamlRoot,
                CornerRadius = new CornerRadius(20)
            };
            ApplyV3ButtonStyle(dialog);
            await dialog.ShowAsync();
        }

        /// <summary>
        /// Builds a fresh Style on each call, setting fixed height, font, corner radius and border
        /// thickness for the dialog buttons.
        /// </summary>
        private void ApplyV3ButtonStyle(ContentDialog dialog)
        {
            var resources = Application.Current.Resources;
            var style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Button.HeightProperty, 70.0));
            style.Setters.Add(new Setter(Button.FontSizeProperty, 18.0));
            style.Setters.Add(new Setter(Button.FontWeightProperty, Microsoft.UI.Text.FontWeights.Black));
            style.Setters.Add(new Setter(Button.CornerRadiusProperty, new Microsoft.UI.Xaml.CornerRadius(12)));
            style.Setters.Add(new Setter(Button.BorderThicknessProperty, new Thickness(2)));

            // The as-cast and null check skip the background setter when the resource is not a
            // Brush, leaving the template's own background.
            var panelBrush = resources["AppPanelBrush"] as Microsoft.UI.Xaml.Media.Brush;
            if (panelBrush != null)
                style.Setters.Add(new Setter(Button.BackgroundProperty, panelBrush));

            // One brush drives both text color and border, so the outline always matches the
            // label.
            var foregroundBrush = resources["AppForegroundBrush"] as Microsoft.UI.Xaml.Media.Brush;
            if (foregroundBrush != null)
            {
                style.Setters.Add(new Setter(Button.ForegroundProperty, foregroundBrush));
                style.Setters.Add(new Setter(Button.BorderBrushProperty, foregroundBrush));
            }

            // The same Style instance goes under both keys, so primary and close buttons look
            // identical. It lives in this dialog's own resource dictionary, which keeps the change
            // scoped to this dialog instance.
            dialog.Resources["ContentDialogPrimaryButtonStyle"] = style;
            dialog.Resources["ContentDialogCloseButtonStyle"] = style;
        }
    }
}
