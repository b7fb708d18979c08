/*
 * Starts the WinUI application. The constructor hooks three crash handlers, loads the XAML, and
 * builds the dependency-injection container that every other member reads through the static
 * ServiceProvider. OnLaunched resolves the main window and captures the UI dispatcher. It then
 * starts the scanner pipe listener, awaits the licence check, and wires the Activated and Closed
 * handlers before showing and maximizing the window. The first activation that has a XamlRoot
 * initializes the dialog service and may offer to suspend a running screen reader, which the
 * Closed handler restores before the app exits. Static helpers rescale font and layout resources
 * and recolor the shared brushes for the three themes, writing straight into
 * Application.Current.Resources.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.Extensions.DependencyInjection;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Interfaces;
using ZendeRio.Core.Diagnostics;
using ZendeRio.Infrastructure.Persistence;
using ZendeRio.Infrastructure.Services;
using WinRT.Interop;
using ZendeRio.Views;

namespace ZendeRio
{
    public partial class App : Microsoft.UI.Xaml.Application
    {
        /// <summary>
        /// Guards the Closed handler so its cleanup and Exit call run only once. The handler sets
        /// it before doing any cleanup, so a second Closed event during shutdown returns at once.
        /// </summary>
        private bool _isExiting = false;
        /// <summary>
        /// Win32 show command passed to ShowWindow. It restores a minimized window to its previous
        /// size and position.
        /// </summary>
        private const int SW_RESTORE = 9;

        // Y1–Y5: flag que evita perguntar duas vezes na mesma sessao.
        private bool _screenReaderPromptDone = false;

        /// <summary>
        /// Holds the same Window instance as MainWindow, resolved from the container in OnLaunched.
        /// It stays null until then, which is why BringMainWindowToFront returns early while it is
        /// unset.
        /// </summary>
        public static Window m_window;

        /// <summary>
        /// The user32 imports below are used only by BringMainWindowToFront. They operate on the
        /// native handle obtained from the WinUI window.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);

        #region Dependency Injection
        /// <summary>
        /// Assigned once, at the end of ConfigureServices. The crash handlers read it with ?.
        /// because they can fire before the container exists, for example during
        /// InitializeComponent.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; } = null!;
        /// <summary>
        /// Set inside ConfigureServices before the container is built. Navigation is therefore
        /// available even if building the provider fails, and the licence crash path reads it with
        /// ?.
        /// </summary>
        public static INavigationService NavigationService { get; private set; } = null!;
        /// <summary>
        /// Set in OnLaunched to the window resolved from the container. It is the same object as
        /// m_window.
        /// </summary>
        public static Window MainWindow { get; private set; } = null!;
        public static Window MainWindowInstance { get; private set; }

        // Capturado em OnLaunched para que serviços possam devolver trabalho
        // à thread de UI a partir de qualquer continuação.
        public static DispatcherQueue MainDispatcherQueue { get; private set; } = null!;

        /// <summary>
        /// Resolves a required service from the container. It throws InvalidOperationException when
        /// the container has not been built yet, and GetRequiredService throws in turn when T was
        /// never registered.
        /// </summary>
        public static T GetService<T>() where T : class
        {
            if (ServiceProvider == null)
                throw new InvalidOperationException("O ServiceProvider não foi inicializado.");
            return ServiceProvider.GetRequiredService<T>();
        }
        #endregion

        #region Global Font Scaling
        /// <summary>
        /// Rewrites the shared size resources in place, so XAML that references these keys
        /// dynamically picks up the new values. The scale is first clamped to the range 1.0 to 3.0.
        /// A request of 0.8 becomes 1.0 and gives AppFontSizeNormal = 18; a request of 4 becomes
        /// 3.0 and gives AppFontSizeNormal = 54.
        /// </summary>
        public static void UpdateFontSizeResources(double scale)
        {
            // Limite de segurança para evitar bugs visuais extremos
            if (scale < 1.0) scale = 1.0;
            // Any value above 3.0 is capped here, so every derived size below has a known upper
            // bound.
            if (scale > 3.0) scale = 3.0;

            var appResources = Microsoft.UI.Xaml.Application.Current.Resources;
            
            // Texto
            appResources["AppFontSizeSmall"] = 14.0 * scale;
            appResources["AppFontSizeNormal"] = 18.0 * scale;
            appResources["AppFontSizeMedium"] = 22.0 * scale;
            appResources["AppFontSizeSettingsValue"] = 28.0 * scale;
            appResources["AppFontSizeLarge"] = 24.0 * scale;
            appResources["AppFontSizeTitle"] = 36.0 * scale;
            // Grows as a fixed offset plus a multiple, not a pure multiple. At scale 1.0 the
            // header is 40 + 50 = 90; at 2.0 it is 140; at 3.0 it is 190.
            appResources["AppFontSizeHeader"] = 40.0 + (50.0 * scale); // Aumenta de forma agressiva
            appResources["AppFontSizeHuge"] = 60.0 * scale;
            // Each pure multiple scales linearly. At scale 1.5, Giant is 120 × 1.5 = 180.
            appResources["AppFontSizeGiant"] = 120.0 * scale;

            // Ícones
            appResources["AppIconSizeNormal"] = 100.0 + (40.0 * scale); // Cresce mais que o dobro no final
            // AppIconSizeNormal, set just above, also uses an offset. It is 140 at scale 1.0 and
            // 220 at 3.0, while the audio icon here goes from 300 to 900.
            appResources["AppAudioIconSize"] = 300.0 * scale;

            // Ajuste dinâmico de Layout dos Botões Iniciais
            // Popups e Botões de Ação Interno
            appResources["AppPopupMaxWidth"] = 800.0 + (250.0 * scale);
            // AppPopupMaxWidth, set just above, ranges from 1050 at scale 1.0 to 1550 at scale
            // 3.0. The popup icon scales linearly from 70 to 210.
            appResources["AppPopupIconSize"] = 70.0 * scale;

            // Picks one of three home layouts, testing from the largest threshold down so that 2.0
            // and above never fall into the 1.5 branch. For example, scale 1.6 gives the
            // horizontal layout with 550-wide buttons, while 1.2 gives the vertical layout with
            // 330 × 280 buttons.
            if (scale >= 2.0)
            {
                appResources["HomeVerticalLayoutVisibility"] = Visibility.Collapsed;
                appResources["HomeHorizontalLayoutVisibility"] = Visibility.Visible;
                appResources["HomeButtonWidth"] = 800.0;
                // NaN as a height means the button sizes itself to its content in the wide
                // layouts.
                appResources["HomeButtonHeight"] = double.NaN; // double.NaN indica 'Auto'
                // The two larger layouts set a row span of 2, while the vertical layout uses 1.
                appResources["HomeSpanRow"] = 2;
            }
            else if (scale >= 1.5)
            {
                appResources["HomeVerticalLayoutVisibility"] = Visibility.Collapsed;
                appResources["HomeHorizontalLayoutVisibility"] = Visibility.Visible;
                appResources["HomeButtonWidth"] = 550.0;
                appResources["HomeButtonHeight"] = double.NaN;
                appResources["HomeSpanRow"] = 2;
            }
            else
            {
                appResources["HomeVerticalLayoutVisibility"] = Visibility.Visible;
                appResources["HomeHorizontalLayoutVisibility"] = Visibility.Collapsed;
                appResources["HomeButtonWidth"] = 330.0;
                appResources["HomeButtonHeight"] = 280.0;
                appResources["HomeSpanRow"] = 1;
            }
        }
        #endregion

        #region Global Theme Switching

        /// <summary>
        /// Recolors the existing brushes instead of replacing them, so every element already bound
        /// to one of these keys repaints without being reloaded. Each table row holds one key and
        /// three ARGB colors, one for each theme. Entries whose resource is not a SolidColorBrush
        /// are left untouched.
        /// </summary>
        public static void UpdateThemeResources(string theme)
        {
            // Null or empty input is recorded as the default theme name. The column choice below
            // also falls to the default column for any unrecognized string, null included.
            CurrentAppTheme = string.IsNullOrEmpty(theme) ? "Padrão" : theme;

            var appResources = Microsoft.UI.Xaml.Application.Current.Resources;

            // Estrutura: (chave, padrao, escuro, alto).
            var mapping = new (string Key, uint Padrao, uint Escuro, uint Alto)[]
            {
                // ---- Fundos gerais ----
                ("AppBackgroundBrush",              0xFFFFFFFF, 0xFF1E1E1E, 0xFF000000),
                ("AppPanelBrush",                   0xFFFFFFFF, 0xFF2A2A2A, 0xFF000000),
                ("ContentDialogBackground",         0xFFFFFFFF, 0xFF2A2A2A, 0xFF000000),
                ("ModalBorderBrush",                0x00000000, 0x00000000, 0xFFFFFF00),
                ("AppCardBrush",                    0xFFF9F9F9, 0xFF2A2A2A, 0xFF000000),

                // ---- Textos / borders ----
                ("AppForegroundBrush",              0xFF000000, 0xFFE0E0E0, 0xFFFFFF00),
                ("AppForegroundMutedBrush",         0xFF333333, 0xFFB0B0B0, 0xFFFFFF00),
                ("AppForegroundSubtleBrush",        0xFF999999, 0xFF808080, 0xFFFFFF00),
                ("AppBorderBrush",                  0xFFDDDDDD, 0xFF3D3D3D, 0xFFFFFF00),
                ("AppBorderStrongBrush",            0xFFCCCCCC, 0xFFFFFFFF, 0xFFFFFF00),
                ("AppBorderSubtleBrush",            0xFFEEEEEE, 0xFF2D2D2D, 0xFFFFFF00),
                ("AppOverlayBrush",                 0x80FFFFFF, 0x80000000, 0x80000000),

                // ---- HOME_v3 — UserProfile + lista + botões compactos + close ----
                ("V3TextPrimary",                   0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("V3TextSecondary",                 0xFF333333, 0xFFB0B0B0, 0xFFFFFFFF),
                ("V3BorderDefault",                 0xFFDDDDDD, 0xFFFFFFFF, 0xFFE6E600),
                ("V3UserProfileBg",                 0xFFF0F0F0, 0xFF2A2A2A, 0xFF000000),
                ("V3UserProfileBorder",             0xFFDDDDDD, 0xFF3D3D3D, 0xFFE6E600),
                ("V3MainActionButtonBg",            0xFFFFFFFF, 0xFF2A2A2A, 0xFF000000),
                ("V3ImageCtrlBg",                   0xFFDDDDDD, 0xFF3D3D3D, 0xFF000000),
                ("V3BluePrimary",                   0xFF0056B3, 0xFFFFFFFF, 0xFFE6E600),
                ("V3BlueHover",                     0xFF007BFF, 0xFFFFFFFF, 0xFFFFFF99),
                ("V3BlueBgHover",                   0xFFEEF4FF, 0xFFEEF4FF, 0xFF1A1A00),
                ("V3IconBrush",                     0xFF1A1A1A, 0xFFE0E0E0, 0xFFE6E600),
                ("V3IconBrushHover",                0xFF1A1A1A, 0xFF000000, 0xFFFFFF99),
                ("V3ProfileCreateBg",               0xFFF0F7FF, 0xFF1E2A3A, 0xFF000000),
                ("V3CloseBg",                       0xFFFFE6E6, 0xFF2A2A2A, 0xFF000000),
                ("V3CloseBorder",                   0xFFFFCCCC, 0xFFFFFFFF, 0xFFE6E600),
                ("V3CloseHoverBg",                  0xFFFFCCCC, 0xFFEEF4FF, 0xFF1A1A00),
                ("V3CloseHoverBorder",              0xFFCC0000, 0xFFFFFFFF, 0xFFFFFF00),

                // ---- ForgetHistory ----
                ("V3ForgetBg",                      0x22CC0000, 0x22CC0000, 0x00000000),
                ("V3ForgetBgHover",                 0x40CC0000, 0x40CC0000, 0xFF1A1A00),
                ("V3ForgetBgPressed",               0x66CC0000, 0x66CC0000, 0xFF333300),
                ("V3ForgetBorder",                  0xFFCC0000, 0xFFCC0000, 0xFFE6E600),

                // ---- WinUI3 ToggleSwitch ----
                // Sem estes recursos o TextOn/TextOff fica invisível no tema ativo.
                ("ToggleSwitchFillOn",              0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("ToggleSwitchFillOnPointerOver",   0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("ToggleSwitchFillOnPressed",       0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                ("ToggleSwitchStrokeOn",            0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("ToggleSwitchStrokeOnPointerOver", 0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("ToggleSwitchStrokeOnPressed",     0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                ("ToggleSwitchKnobFillOn",          0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ToggleSwitchKnobFillOnPointerOver", 0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ToggleSwitchKnobFillOnPressed",   0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ToggleSwitchStrokeOff",           0xFF868686, 0xFF9A9A9A, 0xFFE6E600),
                ("ToggleSwitchStrokeOffPointerOver", 0xFF868686, 0xFF9A9A9A, 0xFFFFFF99),
                ("ToggleSwitchStrokeOffPressed",    0xFF868686, 0xFF9A9A9A, 0xFFCCCC00),
                ("ToggleSwitchKnobFillOff",         0xFF868686, 0xFFCECECE, 0xFFE6E600),
                ("ToggleSwitchKnobFillOffPointerOver", 0xFF5D5D5D, 0xFFE0E0E0, 0xFFFFFF99),
                ("ToggleSwitchKnobFillOffPressed",  0xFF5D5D5D, 0xFFE0E0E0, 0xFFCCCC00),

                // ---- Home buttons (RepeatButton herda do tema Fluent padrão — sem override). ----
                // Configurações hub buttons (RepeatButton com OutlineButtonStyle — só precisa Foreground)
                ("RepeatButtonForeground",          0xFF1A1A1A, 0xFFFFFFFF, 0xFFE6E600),
                ("RepeatButtonForegroundPointerOver", 0xFF1A1A1A, 0xFFFFFFFF, 0xFFFFFF99),
                ("RepeatButtonForegroundPressed",   0xFF1A1A1A, 0xFFFFFFFF, 0xFFCCCC00),

                // ---- TextBox (Controles habilitados e desabilitados) ----
                ("TextControlButtonForeground",         0xFF1A1A1A, 0xFFFFFFFF, 0xFFE6E600),
                ("TextControlButtonForegroundPointerOver", 0xFF1A1A1A, 0xFFFFFFFF, 0xFFFFFF99),
                ("TextControlButtonForegroundPressed",  0xFF1A1A1A, 0xFFFFFFFF, 0xFFCCCC00),

                // ---- Estados Disabled ----
                ("TextControlBackgroundDisabled",        0xFFFFFFFF, 0xFF1E1E1E, 0xFF000000),
                ("TextControlBorderBrushDisabled",       0xFFE0E0E0, 0xFF3A3A3A, 0xFF808000),
                ("TextControlForegroundDisabled",        0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),
                ("TextControlPlaceholderForegroundDisabled", 0xFFB0B0B0, 0xFF5A5A5A, 0xFF808000),
                ("TextControlHeaderForegroundDisabled",  0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),
                // ComboBox Disabled
                ("ComboBoxBackgroundDisabled",           0xFFFFFFFF, 0xFF1E1E1E, 0xFF000000),
                ("ComboBoxBorderBrushDisabled",          0xFFE0E0E0, 0xFF3A3A3A, 0xFF808000),
                ("ComboBoxForegroundDisabled",           0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),
                ("ComboBoxPlaceHolderForegroundDisabled",0xFFB0B0B0, 0xFF5A5A5A, 0xFF808000),
                ("ComboBoxHeaderForegroundDisabled",     0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),

                // ---- WinUI3 RadioButton (Confirm Item Name) ----
                ("RadioButtonOuterEllipseCheckedFill",        0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("RadioButtonOuterEllipseCheckedFillPointerOver", 0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("RadioButtonOuterEllipseCheckedFillPressed", 0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                ("RadioButtonOuterEllipseCheckedStroke",      0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("RadioButtonOuterEllipseCheckedStrokePointerOver", 0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("RadioButtonOuterEllipseCheckedStrokePressed", 0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                
                ("RadioButtonCheckGlyphFill",                   0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("RadioButtonCheckGlyphFillPointerOver",        0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("RadioButtonCheckGlyphFillPressed",            0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("RadioButtonCheckGlyphStrokeChecked",          0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                
                ("RadioButtonForegroundPointerOver",            0xFF000000, 0xFFFFFFFF, 0xFFFFFF00),
                ("RadioButtonForegroundPressed",                0xFF000000, 0xFFFFFFFF, 0xFFFFFF00),
                ("RadioButtonForegroundDisabled",               0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),
                
                ("RadioButtonOuterEllipseStroke",               0xFF8A8A8A, 0xFF9A9A9A, 0xFFE6E600),
                ("RadioButtonOuterEllipseStrokePointerOver",    0xFF5A5A5A, 0xFFB0B0B0, 0xFFFFFF99),
                ("RadioButtonOuterEllipseStrokePressed",        0xFF5A5A5A, 0xFFB0B0B0, 0xFFCCCC00),
                
                // ---- WinUI3 CheckBox (Check Nested items) ----
                ("CheckBoxCheckBackgroundFillChecked",          0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("CheckBoxCheckBackgroundFillCheckedPointerOver", 0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("CheckBoxCheckBackgroundFillCheckedPressed",   0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                
                ("CheckBoxCheckBackgroundStrokeChecked",        0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("CheckBoxCheckBackgroundStrokeCheckedPointerOver", 0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("CheckBoxCheckBackgroundStrokeCheckedPressed", 0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                
                ("CheckBoxCheckGlyphForegroundChecked",         0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("CheckBoxCheckGlyphForegroundCheckedPointerOver", 0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("CheckBoxCheckGlyphForegroundCheckedPressed",  0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                
                ("CheckBoxForegroundUnchecked",                 0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("CheckBoxForegroundUncheckedPointerOver",      0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("CheckBoxForegroundChecked",                   0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("CheckBoxForegroundCheckedPointerOver",        0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),

                // ---- WinUI3 Button (Botão Padrão de Dialog/ContentDialog) ----
                ("ButtonBackgroundPointerOver",                 0xFFEEF4FF, 0xFF3A3A3A, 0x40FFFF00),
                ("ButtonBackgroundPressed",                     0xFFDCE8FF, 0xFF454545, 0x66FFFF00),
                ("ButtonBorderBrushPointerOver",                0xFF007BFF, 0xFF5A5A5A, 0xFFFFFF99),
                ("ButtonBorderBrushPressed",                    0xFF0056B3, 0xFF454545, 0xFFCCCC00),

                // ---- WinUI3 RepeatButton (Play/Pause/Stop das músicas - Sobrescreve Transparente) ----
                ("RepeatButtonBackgroundDisabled",              0x00000000, 0x00000000, 0x00000000),
                ("RepeatButtonBorderBrushDisabled",             0x00000000, 0x00000000, 0x00000000),
                ("RepeatButtonForegroundDisabled",              0xFFB0B0B0, 0xFF6A6A6A, 0xFF808000),

                // ---- WinUI3 TextBox (Ex: Caixa de Diálogo Desktop) ----
                ("TextControlBackgroundPointerOver",            0xFFFFFFFF, 0xFF1E1E1E, 0xFF000000),
                ("TextControlBackgroundFocused",                0xFFFFFFFF, 0xFF1E1E1E, 0xFF000000),
                ("TextControlForegroundPointerOver",            0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("TextControlForegroundFocused",                0xFF1A1A1A, 0xFFE0E0E0, 0xFFFFFF00),
                ("TextControlBorderBrushPointerOver",           0xFF8A8A8A, 0xFF5A5A5A, 0xFFFFFF99),
                ("TextControlBorderBrushFocused",               0xFF0056B3, 0xFF0056B3, 0xFFFFFF00),
                ("TextControlPlaceholderForeground",            0xFF767676, 0xFFA0A0A0, 0xFF808000),
                ("TextControlPlaceholderForegroundPointerOver", 0xFF767676, 0xFFA0A0A0, 0xFF808000),
                ("TextControlPlaceholderForegroundFocused",     0xFF767676, 0xFFA0A0A0, 0xFF808000),

                // ---- WinUI3 ComboBox (Menus Pessoas e Conteúdos) ----
                ("ComboBoxDropDownGlyphForeground",             0xFF1A1A1A, 0xFFE0E0E0, 0xFFE6E600),
                ("ComboBoxDropDownGlyphForegroundDisabled",     0xFF9A9A9A, 0xFF6A6A6A, 0xFF808000),
                ("ComboBoxDropDownGlyphForegroundFocused",      0xFF1A1A1A, 0xFFE0E0E0, 0xFFE6E600),
                ("ComboBoxDropDownGlyphForegroundFocusedPressed",0xFF1A1A1A, 0xFFE0E0E0, 0xFFE6E600),
                ("ComboBoxBackgroundPointerOver",               0xFFF0F0F0, 0xFF2D2D2D, 0xFF1A1A00),
                ("ComboBoxBorderBrushPointerOver",              0xFFC4C4C4, 0xFF4D4D4D, 0xFFFFFF99),
                ("ComboBoxDropDownBackground",                  0xFFF9F9F9, 0xFF2A2A2A, 0xFF000000),
                ("ComboBoxDropDownBorderBrush",                 0xFFDDDDDD, 0xFF3D3D3D, 0xFFE6E600),

                // ---- WinUI3 ListViewItem & ComboBoxItem (Listas e Menu de Opções) ----
                ("ComboBoxItemBackgroundPointerOver",           0xFFEAEAEA, 0xFF3A3A3A, 0x40FFFF00),
                ("ComboBoxItemForegroundPointerOver",           0xFF1A1A1A, 0xFFFFFFFF, 0xFFFFFF99),
                ("ComboBoxItemBackgroundSelected",              0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("ComboBoxItemBackgroundSelectedPointerOver",   0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("ComboBoxItemBackgroundSelectedPressed",       0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                ("ComboBoxItemBackgroundSelectedUnfocused",     0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("ComboBoxItemForegroundSelected",              0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ComboBoxItemForegroundSelectedPointerOver",   0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ComboBoxItemForegroundSelectedPressed",       0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ComboBoxItemForegroundSelectedUnfocused",     0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),

                ("ListViewItemForeground",                      0xFF1A1A1A, 0xFFFFFFFF, 0xFFE6E600),
                ("ListViewItemBackgroundPointerOver",           0xFFEAEAEA, 0xFF3A3A3A, 0x40FFFF00),
                ("ListViewItemForegroundPointerOver",           0xFF1A1A1A, 0xFFFFFFFF, 0xFFFFFF99),
                ("ListViewItemBackgroundPressed",               0xFFDDDDDD, 0xFF454545, 0xFFFFFF99),
                ("ListViewItemForegroundPressed",               0xFF1A1A1A, 0xFFFFFFFF, 0xFF000000),
                ("ListViewItemBackgroundSelected",              0xFF0056B3, 0xFF0056B3, 0xFFE6E600),
                ("ListViewItemBackgroundSelectedPointerOver",   0xFF007BFF, 0xFF007BFF, 0xFFFFFF99),
                ("ListViewItemBackgroundSelectedPressed",       0xFF0056B3, 0xFF0056B3, 0xFFCCCC00),
                ("ListViewItemForegroundSelected",              0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ListViewItemForegroundSelectedPointerOver",   0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),
                ("ListViewItemForegroundSelectedPressed",       0xFFFFFFFF, 0xFFFFFFFF, 0xFF000000),

            };

            // Maps the theme name to a column. "Escuro" gives 1, "Alto Contraste" gives 2, and
            // anything else, including "Padrão", gives 0.
            int idx = theme switch { "Escuro" => 1, "Alto Contraste" => 2, _ => 0 };

            // Processes every row in table order. One theme change therefore touches all listed
            // brushes before any listener is told.
            foreach (var (key, padrao, escuro, alto) in mapping)
            {
                // Takes the color from the column chosen above. For example, AppBackgroundBrush in
                // column 1 yields 0xFF1E1E1E.
                uint hex = idx switch { 1 => escuro, 2 => alto, _ => padrao };
                // Changing Color on the shared brush object is what makes the update visible
                // everywhere. Assigning a new brush to the key would not reach elements that
                // already hold the old instance.
                if (appResources[key] is Microsoft.UI.Xaml.Media.SolidColorBrush brush)
                {
                    // Splits the packed value into alpha, red, green and blue bytes, from high to
                    // low. For 0x80FFFFFF this gives A = 128 and R = G = B = 255, a
                    // half-transparent white. For 0x00000000 it gives a fully transparent color.
                    brush.Color = Windows.UI.Color.FromArgb(
                        (byte)((hex >> 24) & 0xFF),
                        (byte)((hex >> 16) & 0xFF),
                        (byte)((hex >>  8) & 0xFF),
                        (byte)(hex & 0xFF));
                }
            }

            // Raised only after every brush has been updated, so subscribers always read the final
            // colors for the new theme.
            ThemeChanged?.Invoke();
        }

        #endregion

        /// <summary>
        /// Order matters here. The crash handlers are hooked first, InitializeComponent loads the
        /// application XAML, and ConfigureServices then builds the container and sets
        /// ServiceProvider, which later code relies on.
        /// </summary>
        public App()
        {
            Debug.WriteLine(" [App.xaml.cs] Construtor iniciado.");
            
            // Register legacy code page encoding provider (required for ANSI/UTF-16 TXT support in .NET Core).
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);

            // Stamp this process's log lines.
            ZendeRio.Core.Diagnostics.LogContext.ProcessTag = "App";

            // Instale os captores de crash ANTES de tudo o mais. Se qualquer InitializeComponent
            // ou ConfigureServices lançar, queremos um ficheiro de crash, não o fecho silencioso.
            this.UnhandledException += OnUnhandledException;
            // Catches faulted tasks whose exceptions were never awaited or read. See
            // OnUnobservedTaskException.
            System.Threading.Tasks.TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
            // Catches exceptions from any thread that reach the AppDomain. At that point the
            // process may be terminating.
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

            // Any exception thrown here is already covered by the handlers above. The container
            // does not exist yet, so they fall back to the emergency file.
            InitializeComponent();
            Debug.WriteLine(" [App.xaml.cs] InitializeComponent concluído.");
            // After this call, ServiceProvider and NavigationService are both set.
            ConfigureServices();
            Debug.WriteLine(" [App.xaml.cs] Construtor concluído.");
        }

        // Capta exceções não tratadas na thread UI. Uma LicenseException leva à tela de
        // ativação; as restantes vão para o logger ou, se o container ainda não existir,
        // para um ficheiro de emergência fixo.
        private void OnUnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
        {
            // The whole handler is wrapped so that a failure while reporting a crash cannot raise
            // a second exception. Any such failure is silently dropped.
            try
            {
                // Crítico: se for uma LicenseException, mostramos a tela de ativação em vez de deixar crashar
                if (e.Exception is ZendeRio.Core.Exceptions.LicenseException || 
                    e.Exception.InnerException is ZendeRio.Core.Exceptions.LicenseException)
                {
                    // Marking the exception handled keeps the app alive for licence errors. Only
                    // the exception itself and its direct inner exception are checked; a
                    // LicenseException nested deeper goes to the logging path instead.
                    e.Handled = true;
                    // Navigation is queued on the UI dispatcher. If OnLaunched has not yet
                    // captured the queue, the ?. skips the call and no navigation happens,
                    // although the exception is still marked handled.
                    App.MainDispatcherQueue?.TryEnqueue(() =>
                    {
                        NavigationService?.NavigateTo("activation");
                    });
                    return;
                }

                // Each reference here can be null: ServiceProvider before the container is built,
                // and the logger if it is unregistered. In either case the else branch appends a
                // timestamped entry to CRASH_EMERGENCY.txt in the app's local data folder, so
                // repeated crashes accumulate in that one file.
                var logger = ServiceProvider?.GetService<ILoggerService>();
                if (logger != null)
                {
                    logger.LogFatal("CRASH GLOBAL (UnhandledException)", e.Exception);
                    // Both logs are flushed immediately, because the process may end right after
                    // this handler returns.
                    logger.Flush();
                    ZendeRio.Core.Diagnostics.PerfLog.Flush();
                }
                else
                {
                    // Não há container ainda (ex.: explosão dentro de InitializeComponent).
                    // Cai num ficheiro sabido e fixo para recuperarmos o stack trace
                    // independentemente do estado de qualquer serviço da app.
                    File.AppendAllText(
                        Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "CRASH_EMERGENCY.txt"),
                        $"DATA: {DateTime.Now}\nERRO: {e.Message}\nSTACK: {e.Exception}\n\n");
                }
            }
            catch
            {
                // Último recurso — se até o captor de crashes falhar, ignoramos.
            }
        }

        // Capta exceções não tratadas em QUALQUER thread (background, pool, callbacks WinRT)
        // que escapem ao try/catch.
        private void OnAppDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs e)
        {
            // Mirrors the UI-thread handler but has no licence branch. This event cannot mark an
            // exception as handled; it can only record it.
            try
            {
                var logger = ServiceProvider?.GetService<ILoggerService>();
                // ExceptionObject is typed as object. When it is not an Exception, ex is null, and
                // the ?. calls below still write an entry with an empty message.
                var ex = e.ExceptionObject as Exception;

                if (logger != null)
                {
                    // Records whether the runtime reported that the process is terminating, so the
                    // log shows if this crash ended the app.
                    logger.LogFatal($"CRASH GLOBAL (AppDomain, terminating={e.IsTerminating})", ex);
                    logger.Flush();
                    ZendeRio.Core.Diagnostics.PerfLog.Flush();
                }
                else
                {
                    // Uses the same emergency file as the UI-thread handler. The entry is labelled
                    // "(AppDomain)" so the two sources can be told apart.
                    var emergencyLog = Path.Combine(Windows.Storage.ApplicationData.Current.LocalFolder.Path, "CRASH_EMERGENCY.txt");
                    File.AppendAllText(emergencyLog,
                        $"DATA: {DateTime.Now}\nERRO (AppDomain): {ex?.Message}\nSTACK: {ex}\n\n");
                }
            }
            catch
            {
            }
        }

        // Apanha exceções em Task em segundo plano que ninguém esperou.
        // SetObserved() marca a exceção como observada.
        private void OnUnobservedTaskException(object? sender, System.Threading.Tasks.UnobservedTaskExceptionEventArgs e)
        {
            // Unlike the other handlers, this one writes nothing when no logger is available. It
            // only marks the exception observed.
            try
            {
                var logger = ServiceProvider?.GetService<ILoggerService>();
                // Logged at error level rather than fatal, since the app continues running after
                // an unobserved task fault.
                logger?.LogError("CRASH ASYNC (UnobservedTaskException)", e.Exception);
                logger?.Flush();
                // Marks the task's exception as observed so the runtime treats it as handled. It
                // runs after the logging calls, so if logging throws, the catch below skips it.
                e.SetObserved();
            }
            catch
            {
                // Se até o captor de tasks falhar, ignoramos.
            }
        }
        
        /// <summary>
        /// Brings the main window to the foreground: restores it if minimized, activates it through
        /// WinUI, then asks Windows to make it foreground. It does nothing before OnLaunched has
        /// set m_window.
        /// </summary>
        public static void BringMainWindowToFront()
        {
            if (m_window == null) return;
            
            // Gets the native window handle that the Win32 calls below need.
            IntPtr hwnd = WindowNative.GetWindowHandle(m_window);
            
            // IsIconic is true only while the window is minimized. A window in any other state is
            // not resized.
            if (IsIconic(hwnd))
            {
                ShowWindow(hwnd, SW_RESTORE);
            }
            
            // The WinUI activation comes first, then the native foreground request on the same
            // handle.
            m_window.Activate();
            SetForegroundWindow(hwnd);
        }
        
        /// <summary>
        /// Runs on the UI thread. The window is resolved and the dispatcher captured before the
        /// first await, and the window is shown only after the licence check has been awaited. Any
        /// exception is rethrown unchanged.
        /// </summary>
        protected override async void OnLaunched(LaunchActivatedEventArgs args)
        {
            try 
            {
                // The singleton factory creates MainWindow on this first resolution, and later
                // resolutions return that same instance.
                m_window = ServiceProvider.GetRequiredService<Window>();
                MainWindow = m_window;
                // Captured here because OnLaunched runs on the UI thread. Services and the crash
                // handler use it to post work back to that thread.
                MainDispatcherQueue = DispatcherQueue.GetForCurrentThread();

                // Fires on every activation. Each time content with a XamlRoot exists, the dialog
                // service is given the current XamlRoot; the screen-reader prompt is started only
                // the first time.
                m_window.Activated += (s, e) =>
                {
                    var xamlRoot = m_window.Content?.XamlRoot;
                    if (xamlRoot != null)
                    {
                        var dialogService = ServiceProvider.GetRequiredService<IDialogService>();
                        dialogService.Initialize(xamlRoot);

                        if (!_screenReaderPromptDone)
                        {
                            _screenReaderPromptDone = true;
                            // Deliberately not awaited. Any failure is caught and logged inside
                            // the method, and the dialog service has already been initialized just
                            // above, before the prompt needs it.
                            _ = OfferToSuspendScreenReaderAsync();
                        }
                    }
                };

                // Inicia o serviço de escuta do Named Pipe (que recebe click do scanner)
                var pipeService = ServiceProvider.GetRequiredService<IScannerEventService>();
                // Starts the pipe listener before the window is shown, so scanner events can
                // arrive during startup.
                pipeService.StartListening();

                // Requisita ao launcher que garanta que o scanner está apontado para o nosso pipe
                _ = pipeService.RequestConfigFixAsync();

                // Inicia a validação de Licença
                var licensingService = ServiceProvider.GetRequiredService<ILicensingService>();
                // The result is not used here. Awaiting it means Activate, the Closed hook and the
                // maximize step all wait until the licence check completes.
                await licensingService.IsActivatedAsync();
                
                // Força o processamento do Hardware ID local durante a inicialização.
                licensingService.GetHardwareHash();

                // Runs cleanup when the main window closes, then ends the process. The _isExiting
                // flag makes repeated Closed events do nothing.
                m_window.Closed += (s, e) =>
                {
                    if (_isExiting) return;
                    _isExiting = true;

                    try
                    {
                        try
                        {
                            // GetService returns null if the manager is not registered.
                            // Restoration happens only when this app itself suspended the screen
                            // reader.
                            var srm = ServiceProvider.GetService<IScreenReaderManager>();
                            if (srm != null && srm.WasSuspendedByUs)
                            {
                                // Blocks for at most five seconds. If restoring takes longer,
                                // shutdown continues without it.
                                srm.RestoreAsync().Wait(5000);
                            }
                        }
                        catch { }

                        // Encerra o TTS mesmo se a restauração do leitor de ecrã falhar.
                        try
                        {
                            // Resolves the concrete type, which the registration makes the same
                            // instance as ITtsService. Speech is stopped even if the screen-reader
                            // restore above threw.
                            var tts = ServiceProvider.GetService<WindowsTtsService>();
                            tts?.Cleanup();
                        }
                        catch { }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // Encerramento efetivo do processo.
                        Microsoft.UI.Xaml.Application.Current.Exit();
                    }
                };

                // Shows the window, which raises the Activated event wired above.
                m_window.Activate();
                
                // Maximiza a janela para ocupar o arranjo de toda a tela
                var appWindow = m_window.AppWindow;
                // Only an OverlappedPresenter is maximized. Any other presenter leaves the window
                // at its default size.
                if (appWindow != null) 
                {
                    if (appWindow.Presenter is Microsoft.UI.Windowing.OverlappedPresenter presenter)
                    {
                        presenter.Maximize();
                    }
                }

                // Inicia a escuta do Named Pipe para o Scanner Event apenas após a janela estar exibida
                var scannerEvent = ServiceProvider.GetService<IScannerEventService>();
                scannerEvent?.StartListening();
            
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Y1–Y5: pergunta ao utilizador se quer suspender o leitor de ecrã quando a app arranca.
        /// Só aparece se o leitor estiver activo, o JAWS estiver a correr e a licença estiver activada.
        /// </summary>
        private async System.Threading.Tasks.Task OfferToSuspendScreenReaderAsync()
        {
            // Each guard below returns silently, so the prompt appears only when all of them pass.
            // The screen reader must be active, the manager must report that it is running, and
            // the licence must be activated. Any exception is logged, never rethrown.
            try
            {
                var accessibility = ServiceProvider.GetService<ZendeRio.Core.Interfaces.IAccessibilityService>();
                if (accessibility == null || !accessibility.IsScreenReaderActive) return;

                var srm = ServiceProvider.GetService<ZendeRio.Core.Interfaces.IScreenReaderManager>();
                if (srm == null || !srm.IsJawsRunning) return;

                var licensing = ServiceProvider.GetService<ZendeRio.Core.Interfaces.ILicensingService>();
                // An unregistered licensing service does not block the prompt. Only an explicit
                // "not activated" result does.
                if (licensing != null && !await licensing.IsActivatedAsync()) return;

                var translation = ServiceProvider.GetRequiredService<ZendeRio.Core.Interfaces.ITranslationService>();
                var dialog = ServiceProvider.GetRequiredService<ZendeRio.Core.Interfaces.IDialogService>();

                // Shows a localized yes/no dialog. It depends on the dialog service having been
                // initialized with the XamlRoot in the Activated handler.
                bool confirmed = await dialog.ShowConfirmAsync(
                    translation.GetString("ScreenReader_Suspend_Title"),
                    translation.GetString("ScreenReader_Suspend_Message"),
                    translation.GetString("ScreenReader_Suspend_Yes"),
                    translation.GetString("ScreenReader_Suspend_No"));

                if (!confirmed) return;

                // Whether or not suspension succeeded decides which localized message is spoken
                // below. No speech is produced if TTS is unregistered.
                bool ok = await srm.SuspendAsync();

                var tts = ServiceProvider.GetService<ZendeRio.Core.Interfaces.ITtsService>();
                if (tts != null)
                {
                    string key = ok ? "ScreenReader_Suspend_Done_TTS" : "ScreenReader_Suspend_Failed_TTS";
                    await tts.SpeakAsync(translation.GetString(key), true, null, 0);
                }
            }
            catch (Exception ex)
            {
                // Because the caller discards the returned task, this log entry is the only trace
                // of a failed prompt or suspension.
                ServiceProvider?.GetService<ILoggerService>()
                    ?.LogError("[ScreenReader] Falha no pedido de suspensão no arranque.", ex);
            }
        }

        /// <summary>
        /// Builds the container. The navigation service is created directly, and the logger and TTS
        /// are wired into it at the end, once the provider exists.
        /// </summary>
        private void ConfigureServices()
        {
            var services = new ServiceCollection();

            // Created outside the container so the static NavigationService is set before the
            // build. The same instance is registered as the singleton.
            var navService = new WindowsNavigationService();
            NavigationService = navService;
            services.AddSingleton<INavigationService>(navService);

            // The factory defers creating the window until it is first resolved in OnLaunched.
            // Being a singleton, every later resolution returns that same window.
            services.AddSingleton<Window>(sp => new MainWindow());

            services.AddSingleton<IPersistenceService, SqlitePersistenceService>();
            // The concrete service is registered as a singleton, and the ITtsService line below
            // forwards to it. Code asking for either type gets one shared instance.
            services.AddSingleton<WindowsTtsService>();
            services.AddSingleton<ITtsService>(provider => provider.GetRequiredService<WindowsTtsService>());
            services.AddSingleton<IShareService, WindowsShareService>();
            services.AddSingleton<ISettingsService, SettingsService>();
            services.AddSingleton<IProfileService, ProfileService>();
            services.AddSingleton<IOcrService, WindowsOcrService>();
            services.AddSingleton<IAiOcrService, GeminiAiOcrService>();
            services.AddSingleton<IScannerService, WiaScannerService>();
            services.AddSingleton<IPrinterService, WindowsPrinterService>();
            services.AddSingleton<ITranslationService, WindowsTranslationService>();
            services.AddSingleton<IFilePickerService, FilePickerService>();
            services.AddSingleton<IPdfService, PdfService>();
            services.AddSingleton<IDocxService, WindowsDocxService>();
            services.AddSingleton<IEpubService, WindowsEpubService>();
            services.AddSingleton<IDaisyService, DaisyService>();
            // Library plug-in surface. The credential store is registered separately from the registry.
            services.AddSingleton<ILibraryCredentialStore, LibraryCredentialStore>();
            // The library service, credential store and registry are separate singletons. How they
            // depend on each other is decided by their constructors.
            services.AddSingleton<IDigitalLibraryService, DorinatecaService>();
            services.AddSingleton<ILibraryRegistry, LibraryRegistry>();
            services.AddSingleton<ILoggerService, FileLoggerService>();
            services.AddSingleton<ILogArchiveService, ZendeRio.Infrastructure.Services.LogArchiveService>();
            services.AddSingleton<IScannerEventService, PipeScannerEventService>();
            services.AddSingleton<ILicensingService, LicensingService>();
            services.AddSingleton<IDispatcherService, WindowsDispatcherService>();
            // The dialog service receives the provider itself rather than individual services.
            services.AddSingleton<IDialogService>(sp => new WindowsDialogService(sp));

            // In-memory bookmark store. Lifetime = app session; restart clears.
            services.AddSingleton<IBookmarkService, InMemoryBookmarkService>();

            // Bookmark navigation audio cue.
            services.AddSingleton<IBookmarkSoundService, ZendeRio.Infrastructure.Audio.ToneSoundPlayer>();

            // Accessibility services — AccessibilityService detects SR state; ScreenReaderManager suspends/restores it.
            services.AddSingleton<IAccessibilityService, WindowsAccessibilityService>();
            // The manager keeps state such as WasSuspendedByUs. That state is shared app-wide
            // because the manager is a singleton, which the startup prompt and the Closed handler
            // both rely on.
            services.AddSingleton<IScreenReaderManager, ScreenReaderManager>();
            services.AddSingleton<IFontService, SystemFontService>();

            // Braille translator, created with the tables folder, language and dot mode.
            services.AddSingleton(sp => new ZendeRio.Infrastructure.Braille.Liblouis.SwitchableBrailleTranslator(
                System.IO.Path.Combine(Windows.ApplicationModel.Package.Current.InstalledLocation.Path, "Braille", "Tables"),
                ZendeRio.Core.Enums.BrailleLanguage.PT,
                ZendeRio.Core.Enums.BrailleDotMode.EightDot));
            // Forwards the interface to the same switchable translator instance. Its tables folder
            // is resolved under the installed package location.
            services.AddSingleton<IBrailleTranslator>(sp => sp.GetRequiredService<ZendeRio.Infrastructure.Braille.Liblouis.SwitchableBrailleTranslator>());

            // Transient view-models are rebuilt on each resolution, so they keep no state between
            // navigations.
            services.AddTransient<SettingsViewModel>();
            services.AddTransient<PrinterViewModel>();
            services.AddTransient<ActivationViewModel>();
            
            services.AddTransient<InitialProfileViewModel>();
            // The only view-model registered as a singleton. The dashboard therefore keeps its
            // state for the whole session.
            services.AddSingleton<MainDashboardViewModel>();
            services.AddTransient<DigitalLibraryHubViewModel>();
            services.AddTransient<DigitalLibraryBrowserViewModel>();
            services.AddTransient<LibrariesSettingsViewModel>();

            // Views are transient, so each resolution creates a fresh view instance.
            services.AddTransient<InitialProfileView>();
            services.AddTransient<MainDashboardView>();
            services.AddTransient<SettingsHubView>();
            services.AddTransient<ActivationView>();
            services.AddTransient<Views.DigitalLibraryHubView>();
            services.AddTransient<Views.DigitalLibraryBrowserView>();
            services.AddTransient<Views.LibrariesSettingsView>();
            Debug.WriteLine(" [App.xaml.cs] DI Container populado.");

            // From this point GetService and the crash handlers can resolve services.
            ServiceProvider = services.BuildServiceProvider();
            Debug.WriteLine(" [App.xaml.cs] DI Provider construído.");
            
            // Forçar a inicialização do logger e ligá-lo ao serviço de navegação
            var legacyLogger = ServiceProvider.GetRequiredService<ILoggerService>();
            // Resolving the logger here creates it at startup rather than on first use, and hands
            // it to the navigation service.
            navService.SetLogger(legacyLogger);

            var ttsService = ServiceProvider.GetRequiredService<ITtsService>();
            // The navigation service receives the shared TTS singleton, the same instance the
            // Closed handler later cleans up.
            navService.SetTtsService(ttsService);
        }
    }
}
