/*
 * Code-behind for a WinUI page where the user picks a preset or custom profile, creates a profile
 * or closes the app. The constructor resolves the services, fills each fixed button's Tag with a
 * spoken phrase and sets its tooltip from localized resources, and only then calls LabelFromTags
 * and binds the view model. Pointer and focus events on the seven preset profile buttons swap
 * their icon brush. Focus events also speak a phrase through TTS. The title font follows the
 * window width, and click handlers forward to view-model commands.
 */
using System.Linq;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Infrastructure.Services;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using Microsoft.Windows.ApplicationModel.Resources;
using Path = Microsoft.UI.Xaml.Shapes.Path;

namespace ZendeRio.Views;

public sealed partial class InitialProfileView : Page
{
    private readonly WindowsTtsService _ttsService;
    private readonly IAccessibilityService _accessibility;
    private readonly ResourceLoader _resourceLoader;

    public InitialProfileViewModel ViewModel { get; }

    public InitialProfileView()
    {
        InitializeComponent();
        _ttsService = App.GetService<WindowsTtsService>();
        _accessibility = App.GetService<IAccessibilityService>();
        // One loader serves the TTS phrases, the tooltips and the custom-profile format string.
        _resourceLoader = new ResourceLoader();
        LocalizeButtonTts();
        LocalizeButtonTooltips();
        Accessibility.AutomationLabeler.LabelFromTags(this);
        ViewModel = App.GetService<InitialProfileViewModel>();
        DataContext = ViewModel;

        // Loaded sizes the title once ActualWidth is known, and SizeChanged follows every later
        // resize.
        SizeChanged += (s, e) => UpdateTitleSize(e.NewSize.Width);
        Loaded += (s, e) => UpdateTitleSize(ActualWidth);

        WireProfileIconGlow();
    }

    private void WireProfileIconGlow()
    {
        // Only these seven buttons glow; BtnCreateProfile and BtnClose keep their normal icon
        // brush.
        Button[] buttons =
        {
            BtnProfileTea, BtnProfileTdah, BtnProfileDislexia,
            BtnProfileBaixaVisao, BtnProfileCegueira, BtnProfileImagemReal, BtnProfileUsers
        };
        foreach (Button b in buttons)
        {
            // Pointer and focus events share one on/off switch, so PointerExited turns the glow
            // off even if the button still has focus.
            b.PointerEntered += (s, e) => SetIconGlow(b, true);
            b.PointerExited  += (s, e) => SetIconGlow(b, false);
            b.GotFocus       += (s, e) => SetIconGlow(b, true);
            b.LostFocus      += (s, e) => SetIconGlow(b, false);
        }
    }

    /// <summary>
    /// Swaps the icon Path's Fill between the normal and the hover brush,
    /// so the icon also lights up on hover/focus.
    /// </summary>
    private void SetIconGlow(DependencyObject buttonRoot, bool on)
    {
        // The first Path found in the button's visual tree is taken as the icon; a button without
        // one is left alone.
        Path? iconPath = FindDescendant<Path>(buttonRoot);
        if (iconPath == null)
        {
            return;
        }

        string resourceKey = on ? "V3IconBrushHover" : "V3IconBrush";
        // If the looked-up resource is not a Brush, the current Fill stays.
        if (Microsoft.UI.Xaml.Application.Current.Resources[resourceKey] is Brush brush)
        {
            iconPath.Fill = brush;
        }
    }

    /// <summary>
    /// Depth-first, pre-order search: child 0's whole subtree is searched before child 1 is tested.
    /// The root itself is never matched, and null comes back when no descendant is a T.
    /// </summary>
    private static T? FindDescendant<T>(DependencyObject root) where T : DependencyObject
    {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
            if (child is T match)
            {
                return match;
            }
            T? deeper = FindDescendant<T>(child);
            if (deeper != null)
            {
                return deeper;
            }
        }
        return null;
    }

    private void UpdateTitleSize(double windowWidth)
    {
        // A width of zero or less leaves the current font size untouched.
        if (TitleText == null || windowWidth <= 0) return;
        // Scales at 6% of the width minus 20, clamped to 50–100. At 1000 px that is 40, raised to
        // 50. At 1500 px it is 70, and from 2000 px up it stays at 100.
        double target = windowWidth * 0.06 - 20;
        if (target < 50) target = 50;
        if (target > 100) target = 100;
        TitleText.FontSize = target;
    }

    private async void SelectProfile_Click(object sender, RoutedEventArgs e)
    {
        // Only buttons whose DataContext is a UserProfileViewModel, the custom profile buttons,
        // select a profile; other senders are ignored.
        if (sender is Button button && button.DataContext is UserProfileViewModel profileVM)
        {
            await ViewModel.SelectCustomProfileCommand.ExecuteAsync(profileVM);
        }
    }

    private void CreateProfile_Click(object sender, RoutedEventArgs e)
    {
        ViewModel.CreateProfileCommand.Execute(null);
    }

    private void CloseApp_Click(object sender, RoutedEventArgs e)
    {
        (App.MainWindow as MainWindow)?.RequestExitAsync();
    }

    /// <summary>
    /// Populates each fixed button's Tag with its TTS phrase from Resources;
    /// OnButtonGotFocus speaks whatever is in that Tag. Custom profile buttons
    /// are spoken from their bound profile instead.
    /// </summary>
    private void LocalizeButtonTts()
    {
        // A string Tag takes priority in OnButtonGotFocus, so these buttons never fall through to
        // the custom-profile phrase.
        BtnProfileTea.Tag = _resourceLoader.GetString("InitialProfile_Btn_Tea_TTS");
        BtnProfileTdah.Tag = _resourceLoader.GetString("InitialProfile_Btn_Tdah_TTS");
        BtnProfileDislexia.Tag = _resourceLoader.GetString("InitialProfile_Btn_Dislexia_TTS");
        BtnProfileBaixaVisao.Tag = _resourceLoader.GetString("InitialProfile_Btn_BaixaVisao_TTS");
        BtnProfileCegueira.Tag = _resourceLoader.GetString("InitialProfile_Btn_Cegueira_TTS");
        BtnProfileImagemReal.Tag = _resourceLoader.GetString("InitialProfile_Btn_ImagemReal_TTS");
        BtnProfileUsers.Tag = _resourceLoader.GetString("InitialProfile_Btn_Users_TTS");
        BtnCreateProfile.Tag = _resourceLoader.GetString("InitialProfile_Btn_CreateProfile_TTS");
        BtnClose.Tag = _resourceLoader.GetString("InitialProfile_Btn_Close_TTS");
    }

    /// <summary>
    /// Sets each button's hover tooltip from its localized label in Resources.
    /// </summary>
    private void LocalizeButtonTooltips()
    {
        SetTooltip(BtnProfileTea,       "InitialProfile_Btn_Tea_Tooltip");
        SetTooltip(BtnProfileTdah,      "InitialProfile_Btn_Tdah_Tooltip");
        SetTooltip(BtnProfileDislexia,  "InitialProfile_Btn_Dislexia_Tooltip");
        SetTooltip(BtnProfileBaixaVisao,"InitialProfile_Btn_BaixaVisao_Tooltip");
        SetTooltip(BtnProfileCegueira,  "InitialProfile_Btn_Cegueira_Tooltip");
        SetTooltip(BtnProfileImagemReal,"InitialProfile_Btn_ImagemReal_Tooltip");
        SetTooltip(BtnProfileUsers,     "InitialProfile_Btn_Users_Tooltip");
        SetTooltip(BtnCreateProfile,    "InitialProfile_Btn_CreateProfile_Tooltip");
        SetTooltip(BtnClose,            "Common_Btn_CloseApp_Tooltip");
    }

    private async void OnButtonGotFocus(object sender, RoutedEventArgs e)
    {
        // Speaks only when focus came from the keyboard or a pointer;
        // programmatic focus stays silent, as does everything while a screen reader is active.
        if (!(sender is Control ctrl))
        {
            return;
        }
        // While a screen reader is active the TTS stays silent, whatever the focus source.
        if (_accessibility.IsScreenReaderActive)
        {
            return;
        }
        // Programmatic and Unfocused states fall out here.
        if (ctrl.FocusState != FocusState.Keyboard && ctrl.FocusState != FocusState.Pointer)
        {
            return;
        }

        string? phrase;
        if (ctrl.Tag is string presetPhrase)
        {
            // Fixed buttons store their phrase directly in Tag.
            phrase = presetPhrase;
        }
        else if (ctrl.DataContext is UserProfileViewModel userProfile)
        {
            // Custom profile buttons (DataBound template) don't know their name at XAML compile
            // time, so a generic format string is filled with the profile name at runtime.
            phrase = string.Format(_resourceLoader.GetString("InitialProfile_Btn_CustomProfile_TTS"), userProfile.Name);
        }
        else
        {
            return;
        }

        // An empty Tag string or an empty formatted result stays silent.
        if (string.IsNullOrEmpty(phrase))
        {
            return;
        }
        // A control-type abbreviation is appended before speaking, and the TTS call is awaited
        // inside this async void handler.
        phrase = Accessibility.ControlTypeAbbreviation.Append(phrase, ctrl);
        await _ttsService.SpeakAsync(phrase);
    }

    private void SetTooltip(DependencyObject btn, string key)
    {
        ToolTipService.SetToolTip(btn, _resourceLoader.GetString(key));
    }
}
