/*
 * Drives the main reading page. It keeps a word highlight, the scroll position, focus curtains and
 * a guide line in step with the view model's reading state. It renders a pannable, zoomable,
 * filtered image with an OCR word frame on a Win2D canvas, and it handles keyboard shortcuts,
 * modal focus and spoken announcements. Most control flows through ViewModel_PropertyChanged,
 * which reacts to property names and mostly queues work on the page's DispatcherQueue, so that
 * element bounds are read after layout has caught up. The image pan offset is shared by arrow
 * keys, pointer dragging, the per-frame auto-pan and the draw handler, which clamps it on every
 * draw before using it. Modals pair OpenModalWithAnnouncement with RestoreFocusIfAllModalsClosed:
 * they remember the control that had focus and hold an announcement that is spoken once.
 */
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Automation.Peers;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Xaml.Shapes;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Effects;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.System;
// Windows.System também tem DispatcherQueue: a da UI é a do WinAppSDK.
using DispatcherQueue = Microsoft.UI.Dispatching.DispatcherQueue;
using DispatcherQueuePriority = Microsoft.UI.Dispatching.DispatcherQueuePriority;
using Windows.Graphics;
using Windows.ApplicationModel.DataTransfer;
using Microsoft.Windows.ApplicationModel.Resources;
using WinRT.Interop;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Input;
using Windows.Storage;
using Windows.Storage.Pickers;
using ZendeRio.Core.Interfaces;
using ZendeRio.Infrastructure.Services;
using ZendeRio.Application.ViewModels;
using ZendeRio.Core.Models;
using ZendeRio.Converters;
using Windows.Foundation;
using ZendeRio.Accessibility;

namespace ZendeRio.Views;

public sealed partial class MainDashboardView : Page
{
    // TTS centralizado em _ttsService.
    private readonly WindowsTtsService _ttsService;
    /// <summary>
    /// Read before every self-spoken announcement. When a screen reader is active, the page stays
    /// silent and raises automation notifications instead, so the user does not hear two voices.
    /// </summary>
    private readonly IAccessibilityService _accessibility;
    /// <summary>
    /// Source of every localized string used here: button Tag texts, tooltips, modal-open
    /// announcements and the format strings for profile and printer items.
    /// </summary>
    private readonly ResourceLoader _resourceLoader;

    // Evita agendar mais do que uma nova tentativa de posicionar o realce enquanto
    // os limites da palavra activa ainda não estão disponíveis.
    private bool _overlayRetryPending;

    // Acompanha o último botão focado (caller) para que, ao fechar o último modal,
    // devolvamos foco na UI para o botão exatamente anterior.
    private Control? _modalInvoker;

    // Padding base do texto normal. Em teleprompter o padding superior ocupa metade
    // do viewport para que a linha activa possa ser centrada.
    private const double NormalTextBasePadding = 40.0;

    // Cache do scroller do ListView (teleprompter), resolvido na primeira utilização.
    private ScrollViewer? _teleprompterScrollViewer;

    // Espaço mínimo entre a área do nome e os botões de acção da barra inferior.
    private const double ProfileNameGap = 24.0;
    // Número mínimo de caracteres mostrados do nome do perfil.
    private const int ProfileNameMinChars = 2;

    // ============================================================================
    // MODO IMAGEM — estado in-page, sem navegação.
    //
    // _imageModeLeftBarCollapsed / _imageModeRightBarCollapsed → flags de toggle
    // dos painéis laterais. Coluna fica em 28px (botão de toggle visível) e o
    // conteúdo do painel é colapsado.
    //
    // _imageModeBitmap/_imageModeBitmapPath → cache do CanvasBitmap actual. Só
    // recarregamos quando o path muda.
    // ============================================================================
    private bool _imageModeLeftBarCollapsed;
    private bool _imageModeRightBarCollapsed;
    private CanvasBitmap? _imageModeBitmap;
    private string? _imageModeBitmapPath;
    /// <summary>
    /// Pan offset in canvas pixels, added to the centred draw position of the image. ClampPan
    /// limits it on each draw to half of the amount by which the scaled image overflows the canvas.
    /// It is reset to 0 when the image changes, when zoom drops to the minimum, when the view mode
    /// toggles, and when the image area is resized while zoomed.
    /// </summary>
    private double _imageModePanX;
    private double _imageModePanY;

    // Estado de drag do pan: guarda a última posição do ponteiro para calcular o
    // delta entre movimentos consecutivos.
    private bool _imageModeIsDragging;
    private Point _imageModeDragLastPos;

    // Auto-pan alvo do highlight OCR: definido por EnsureImageHighlightVisible
    // apenas quando o highlight cai fora da zona de conforto; o StartAutoPan aproxima o pan
    // por interpolação suave a cada rendering até convergir.
    private double _autoPanTargetX;
    private double _autoPanTargetY;
    /// <summary>
    /// True while AutoPanTick is subscribed to CompositionTarget.Rendering. Start and stop check
    /// this flag so the handler is never added twice and never removed when it is absent.
    /// </summary>
    private bool _autoPanRunning;

    /// <summary>
    /// Resolved from the app's service container and also set as DataContext for XAML bindings. It
    /// is assigned once in the constructor, so with the cached page every navigation reuses the
    /// same view model.
    /// </summary>
    public MainDashboardViewModel ViewModel { get; }

    /// <summary>
    /// Localized modal-open text waiting to be spoken. OpenModalWithAnnouncement sets it. It is
    /// consumed exactly once: either by OnButtonGotFocus, which prefixes it to the focused button's
    /// text, or by AnnounceModalToScreenReader. An empty string means nothing is pending.
    /// </summary>
    private string _pendingAnnouncementPrefix = string.Empty;
    /// <summary>
    /// Top of the last line that the teleprompter centred, in text coordinates. NaN means none yet,
    /// which forces the next active word to be centred. It is reset when teleprompter mode toggles
    /// and when the page text changes.
    /// </summary>
    private double _lastTeleprompterLineTop = double.NaN;

    public MainDashboardView()
    {
        // Must run first, because every handler wired below refers to named XAML elements that
        // only exist after InitializeComponent.
        InitializeComponent();

        // Reflowing the text block moves the active word's bounds, so the highlight box is
        // repositioned after every size change.
        NormalReadingTextBlock.SizeChanged += (s, e) => UpdateNormalHighlightOverlay();
        // The teleprompter's top padding is half the viewport height, so a resized viewport needs
        // new padding. Outside teleprompter mode the padding does not depend on viewport height,
        // so nothing is done.
        NormalTextScrollViewer.SizeChanged += (s, e) =>
        {
            if (ViewModel?.IsTeleprompterActive ?? false)
            {
                UpdateCurtainTextPadding(ReadingAreaRoot?.ActualWidth ?? 0);
            }
        };
        // The truncated profile name depends on the widths of the bottom bar, the action row, the
        // image-mode right panel and the page. Any of them changing re-runs the fit. Loaded covers
        // the first pass, when all widths are still 0 and the fit returns early.
        BottomBarGrid.SizeChanged += (s, e) => FitProfileNameToAvailableSpace();
        ActionRowPanel.SizeChanged += (s, e) => FitProfileNameToAvailableSpace();
        ImageModeRightContent.SizeChanged += (s, e) => FitProfileNameToAvailableSpace();
        SizeChanged += (s, e) => FitProfileNameToAvailableSpace();
        Loaded += (s, e) => FitProfileNameToAvailableSpace();

        // Routes the marked-text debug messages to the logger. Failures to resolve or use the
        // logger are swallowed, so a diagnostic call never throws back into the text rendering
        // code.
        ParagraphMarkedText.DebugSink = m =>
        {
            try
            {
                App.GetService<ILoggerService>()?.LogDebug(m);
            }
            catch
            {
            }
        };

        // Ctrl + tecla OEM '+' / '-' (teclado principal).
        var fontIncreaseAccelerator = new KeyboardAccelerator { Modifiers = VirtualKeyModifiers.Control, Key = (VirtualKey)187 };
        // Both handlers only act when the view model has text. Otherwise the key press is left
        // unhandled.
        fontIncreaseAccelerator.Invoked += FontIncreaseAccelerator_Invoked;
        KeyboardAccelerators.Add(fontIncreaseAccelerator);
        var fontDecreaseAccelerator = new KeyboardAccelerator { Modifiers = VirtualKeyModifiers.Control, Key = (VirtualKey)189 };
        fontDecreaseAccelerator.Invoked += FontDecreaseAccelerator_Invoked;
        KeyboardAccelerators.Add(fontDecreaseAccelerator);

        // The resource loader has to exist before LocalizeButtonTts and LocalizeButtonTooltips
        // run. LabelFromTags is called after both, once every Tag and tooltip has been assigned.
        _ttsService = App.GetService<WindowsTtsService>();
        _accessibility = App.GetService<IAccessibilityService>();
        _resourceLoader = new ResourceLoader();
        LocalizeButtonTts();
        LocalizeButtonTooltips();
        AutomationLabeler.LabelFromTags(this);

        // Required keeps this page instance alive across navigations. The constructor wiring
        // therefore happens once, and re-entry is handled in OnNavigatedTo.
        NavigationCacheMode = NavigationCacheMode.Required;
        ViewModel = App.GetService<MainDashboardViewModel>();
        DataContext = ViewModel;

        // Everything that reads view model state is wired only when the service container returned
        // a view model.
        if (ViewModel != null)
        {
            ViewModel.PropertyChanged += ViewModel_PropertyChanged;

            // Loaded can fire again each time the cached page returns. Each time, the window
            // handle is handed to the view model and the printing service is registered again. A
            // registration failure is logged and does not stop the focus tools from being laid
            // out.
            Loaded += (s, e) =>
            {
                var window = App.MainWindow;
                if (window != null)
                {
                    nint hwnd = WindowNative.GetWindowHandle(window);
                    ViewModel.WindowHandle = hwnd;
                    try
                    {
                        // The print preview canvas is registered together with the handle, so the
                        // printing service can render previews into this page.
                        App.GetService<IPrinterService>().RegisterForPrinting(hwnd, PrintPreviewCanvas);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            App.GetService<ILoggerService>()?.LogError("[Printer] Falha a registar o pipeline de impressão (RegisterForPrinting).", ex);
                        }
                        catch
                        {
                        }
                    }
                }
                // Runs after registration because by then the reading area has real sizes, which
                // UpdateFocusToolsUI needs to place the curtains and guide line.
                UpdateFocusToolsUI();
            };

            // Pairs with the Loaded registration, so each load and unload cycle registers and
            // unregisters once. Errors while unregistering are ignored.
            Unloaded += (s, e) =>
            {
                try
                {
                    App.GetService<IPrinterService>().UnregisterForPrinting();
                }
                catch
                {
                }
            };

            // Curtain and guide-line geometry is set in absolute pixels from this element's size,
            // so every resize has to recompute it.
            ReadingAreaRoot.SizeChanged += (s, e) => UpdateFocusToolsUI();

            if (ImageModeCenter != null)
            {
                // When the image area is resized while zoomed in, the pixel pan values no longer
                // match the new size, so zoom and pan go back to the fitted view. The overlay
                // geometry and the canvas are then refreshed.
                ImageModeCenter.SizeChanged += (s, e) =>
                {
                    if (ViewModel != null && ViewModel.ImageZoom > MainDashboardViewModel.ImageZoomMin)
                    {
                        _imageModePanX = 0;
                        _imageModePanY = 0;
                        ViewModel.ResetImageZoom();
                    }
                    UpdateFocusToolsUI();
                    ImageModeCanvas?.Invalidate();
                };
            }
        }
    }

    /// <summary>
    /// Reads the live key state for the UI thread. KeyRoutedEventArgs carries no modifier flags, so
    /// Page_KeyDown uses this to detect Ctrl, Shift and Alt.
    /// </summary>
    private static bool IsKeyDown(VirtualKey key)
    {
        return InputKeyboardSource.GetKeyStateForCurrentThread(key).HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down);
    }

    // Abertura visível entre as duas cortinas, em unidades do tamanho dado.
    private static (double Start, double End) CurtainOpening(double maskStart, double maskEnd, double size)
    {
        // Each mask fraction is clamped to [0, 0.9]. If the two fractions together exceed
        // CurtainMaxMaskSum, the end mask gives way. Example with size 500, start 0.2 and end 0.3,
        // assuming their sum 0.5 is within the limit: the opening runs from 100 to 350.
        double start = Math.Clamp(maskStart, 0, 0.9);
        double end = Math.Clamp(maskEnd, 0, 0.9);
        if (start + end > UserSettings.CurtainMaxMaskSum)
        {
            end = Math.Max(0, UserSettings.CurtainMaxMaskSum - start);
        }
        return (start * size, (1 - end) * size);
    }

    /// <summary>
    /// Enforces the same sum limit on the stored view model values. keepStart decides which mask is
    /// shortened: true trims the end mask, false trims the start mask. Both stay at or above 0.
    /// </summary>
    private void ApplyCurtainMaskConstraint(bool keepStart)
    {
        double start = ViewModel.FocusCurtainMaskStart;
        double end = ViewModel.FocusCurtainMaskEnd;
        if (start + end <= UserSettings.CurtainMaxMaskSum)
        {
            return;
        }
        if (keepStart)
        {
            ViewModel.FocusCurtainMaskEnd = Math.Max(0, UserSettings.CurtainMaxMaskSum - start);
            return;
        }
        ViewModel.FocusCurtainMaskStart = Math.Max(0, UserSettings.CurtainMaxMaskSum - end);
    }

    /// <summary>
    /// The save task is discarded, so key handling does not wait for persistence.
    /// </summary>
    private void PersistCurtainMasks()
    {
        _ = ViewModel.SaveFocusCurtainAsync();
    }

    private bool TryAdjustCurtainByKey(VirtualKey key, bool ctrl, bool shift, bool alt)
    {
        // Mode 0 means no curtains, so arrow keys are left for other uses. Mode 1 uses top and
        // bottom curtains driven by Up and Down. Mode 2 uses left and right curtains driven by
        // Left and Right.
        if (ViewModel == null || ViewModel.FocusCurtainMode == 0)
        {
            return false;
        }

        bool horizontalCurtains = ViewModel.FocusCurtainMode == 1;
        VirtualKey increaseKey = horizontalCurtains ? VirtualKey.Up : VirtualKey.Left;
        VirtualKey decreaseKey = horizontalCurtains ? VirtualKey.Down : VirtualKey.Right;
        bool isIncrease = key == increaseKey;
        bool isDecrease = key == decreaseKey;
        if (!isIncrease && !isDecrease)
        {
            return false;
        }

        // With Ctrl+Shift, increase makes the start curtain grow by one step. With Alt, it makes
        // the end curtain grow. Each clamped value is then reconciled with the sum limit, keeping
        // the side that just changed.
        double direction = isIncrease ? 1 : -1;
        if (ctrl && shift)
        {
            ViewModel.FocusCurtainMaskStart = Math.Clamp(ViewModel.FocusCurtainMaskStart + direction * UserSettings.CurtainMaskStep, 0, 0.9);
            ApplyCurtainMaskConstraint(true);
        }
        else if (alt)
        {
            ViewModel.FocusCurtainMaskEnd = Math.Clamp(ViewModel.FocusCurtainMaskEnd + direction * UserSettings.CurtainMaskStep, 0, 0.9);
            ApplyCurtainMaskConstraint(false);
        }
        else if (ctrl)
        {
            // Ctrl alone slides the opening without resizing it. Example in mode 1 with start 0.3
            // and end 0.2: Up moves start to 0.3 − step and end to 0.2 + step, so the opening
            // moves toward the top. Any other combination returns false and leaves the key
            // unhandled.
            double delta = isIncrease ? -UserSettings.CurtainMaskStep : UserSettings.CurtainMaskStep;
            ViewModel.FocusCurtainMaskStart = Math.Clamp(ViewModel.FocusCurtainMaskStart + delta, 0, 0.9);
            ViewModel.FocusCurtainMaskEnd = Math.Clamp(ViewModel.FocusCurtainMaskEnd - delta, 0, 0.9);
            ApplyCurtainMaskConstraint(isIncrease);
        }
        else
        {
            return false;
        }

        // Each successful adjustment is persisted right away, so curtain changes survive a restart
        // without an explicit save.
        PersistCurtainMasks();
        return true;
    }

    private void CurtainAdjustAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // The modifiers come from the accelerator's own declared combination, not from the live
        // keyboard, so each accelerator maps to one fixed adjustment. The key is marked handled
        // only if an adjustment happened.
        VirtualKeyModifiers modifiers = sender.Modifiers;
        bool ctrl = modifiers.HasFlag(VirtualKeyModifiers.Control);
        bool shift = modifiers.HasFlag(VirtualKeyModifiers.Shift);
        bool alt = modifiers.HasFlag(VirtualKeyModifiers.Menu);
        if (TryAdjustCurtainByKey(sender.Key, ctrl, shift, alt))
        {
            args.Handled = true;
        }
    }

    /// <summary>
    /// Two passes share one scheme. The first places the image-mode overlays on ImageModeCenter,
    /// the second places the text-mode overlays on ReadingAreaRoot, and the text padding is updated
    /// last. The same position fraction sets the horizontal line's Y and the vertical line's X.
    /// </summary>
    private void UpdateFocusToolsUI()
    {
        if (ViewModel == null)
        {
            return;
        }

        if (ImageModeCenter != null && ImageModeGuideLine != null)
        {
            double imgWidth = ImageModeCenter.ActualWidth;
            double imgHeight = ImageModeCenter.ActualHeight;
            if (imgWidth > 0 && imgHeight > 0)
            {
                // Example: with the image area 600 high and the position 0.4, the horizontal guide
                // line sits at 240.
                Canvas.SetTop(ImageModeGuideLine, imgHeight * ViewModel.GuideLineVerticalPosition);
                ImageModeGuideLine.Width = imgWidth;
                if (ImageModeGuideLineVertical != null)
                {
                    Canvas.SetLeft(ImageModeGuideLineVertical, imgWidth * ViewModel.GuideLineVerticalPosition);
                    ImageModeGuideLineVertical.Height = imgHeight;
                }

                // Mode 1 fills from 0 to the opening start with the top rectangle, and from the
                // opening end to the full height with the bottom one. Example with height 600,
                // start 0.2 and end 0.3: the top rectangle is 120 high, and the bottom one starts
                // at 420 and is 180 high.
                if (ViewModel.FocusCurtainMode == 1)
                {
                    ImageModeRectangleTop.Visibility = Visibility.Visible;
                    ImageModeRectangleBottom.Visibility = Visibility.Visible;
                    ImageModeRectangleLeft.Visibility = Visibility.Collapsed;
                    ImageModeRectangleRight.Visibility = Visibility.Collapsed;
                    var (openTop, openBottom) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, imgHeight);
                    ImageModeRectangleTop.Height = Math.Max(0, openTop);
                    ImageModeRectangleTop.Width = imgWidth;
                    Canvas.SetTop(ImageModeRectangleBottom, openBottom);
                    ImageModeRectangleBottom.Height = Math.Max(0, imgHeight - openBottom);
                    ImageModeRectangleBottom.Width = imgWidth;
                }
                else if (ViewModel.FocusCurtainMode == 2)
                {
                    ImageModeRectangleTop.Visibility = Visibility.Collapsed;
                    ImageModeRectangleBottom.Visibility = Visibility.Collapsed;
                    ImageModeRectangleLeft.Visibility = Visibility.Visible;
                    ImageModeRectangleRight.Visibility = Visibility.Visible;
                    var (openLeft, openRight) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, imgWidth);
                    ImageModeRectangleLeft.Width = Math.Max(0, openLeft);
                    ImageModeRectangleLeft.Height = imgHeight;
                    Canvas.SetLeft(ImageModeRectangleRight, openRight);
                    ImageModeRectangleRight.Width = Math.Max(0, imgWidth - openRight);
                    ImageModeRectangleRight.Height = imgHeight;
                }
                else
                {
                    ImageModeRectangleTop.Visibility = Visibility.Collapsed;
                    ImageModeRectangleBottom.Visibility = Visibility.Collapsed;
                    ImageModeRectangleLeft.Visibility = Visibility.Collapsed;
                    ImageModeRectangleRight.Visibility = Visibility.Collapsed;
                }
            }
        }

        // Before the first layout the sizes are 0. The text-mode overlay is then left as it was,
        // and a later SizeChanged runs this again.
        if (ReadingAreaRoot == null || FocusToolsContainer == null)
        {
            return;
        }

        double width = ReadingAreaRoot.ActualWidth;
        double height = ReadingAreaRoot.ActualHeight;
        if (width <= 0 || height <= 0)
        {
            return;
        }

        // The clip is rebuilt at every size so that the rectangles and lines cannot draw outside
        // the reading area.
        ReadingAreaRoot.Clip = new RectangleGeometry { Rect = new Rect(0, 0, width, height) };

        Canvas.SetTop(GuideLine, height * ViewModel.GuideLineVerticalPosition);
        GuideLine.Width = width;
        Canvas.SetLeft(GuideLineVertical, width * ViewModel.GuideLineVerticalPosition);
        GuideLineVertical.Height = height;

        if (ViewModel.FocusCurtainMode == 1)
        {
            RectangleTop.Visibility = Visibility.Visible;
            RectangleBottom.Visibility = Visibility.Visible;
            RectangleLeft.Visibility = Visibility.Collapsed;
            RectangleRight.Visibility = Visibility.Collapsed;
            var (openTop, openBottom) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, height);
            RectangleTop.Height = Math.Max(0, openTop);
            RectangleTop.Width = width;
            Canvas.SetTop(RectangleBottom, openBottom);
            RectangleBottom.Height = Math.Max(0, height - openBottom);
            RectangleBottom.Width = width;
        }
        else if (ViewModel.FocusCurtainMode == 2)
        {
            RectangleTop.Visibility = Visibility.Collapsed;
            RectangleBottom.Visibility = Visibility.Collapsed;
            RectangleLeft.Visibility = Visibility.Visible;
            RectangleRight.Visibility = Visibility.Visible;
            var (openLeft, openRight) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, width);
            RectangleLeft.Width = Math.Max(0, openLeft);
            RectangleLeft.Height = height;
            Canvas.SetLeft(RectangleRight, openRight);
            RectangleRight.Width = Math.Max(0, width - openRight);
            RectangleRight.Height = height;
        }
        else
        {
            RectangleTop.Visibility = Visibility.Collapsed;
            RectangleBottom.Visibility = Visibility.Collapsed;
            RectangleLeft.Visibility = Visibility.Collapsed;
            RectangleRight.Visibility = Visibility.Collapsed;
        }

        UpdateCurtainTextPadding(width);
    }

    /// <summary>
    /// In teleprompter mode the top padding is half the viewport, so even the first line can be
    /// scrolled to the centre. ActualHeight is used while ViewportHeight is still 0, and the result
    /// is never below 40. Example: a 700 px viewport gives 350.
    /// </summary>
    private double TeleprompterTopPadding()
    {
        if (ViewModel == null || !ViewModel.IsTeleprompterActive || NormalTextScrollViewer == null)
        {
            return NormalTextBasePadding;
        }
        double viewportHeight = NormalTextScrollViewer.ViewportHeight;
        if (viewportHeight <= 0)
        {
            viewportHeight = NormalTextScrollViewer.ActualHeight;
        }
        if (viewportHeight <= 0)
        {
            return NormalTextBasePadding;
        }
        return Math.Max(NormalTextBasePadding, viewportHeight / 2);
    }

    /// <summary>
    /// With vertical curtains, the text is narrowed to the opening plus a 12 px inset. The opening
    /// is converted from reading-area coordinates into scroller coordinates using the scroller's
    /// origin. Example with area 1000, opening 200..700, origin 0 and viewport 1000: left is 212
    /// and right is 312, which leaves 476 px ≥ 200, so the narrowing applies.
    /// </summary>
    private void UpdateCurtainTextPadding(double areaWidth)
    {
        if (NormalReadingTextBlock == null || NormalTextScrollViewer == null || ViewModel == null)
        {
            return;
        }

        double topPadding = TeleprompterTopPadding();
        var padding = new Thickness(NormalTextBasePadding, topPadding, NormalTextBasePadding, NormalTextBasePadding);

        if (ViewModel.FocusCurtainMode == 2 && areaWidth > 0)
        {
            var (openLeft, openRight) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, areaWidth);
            Point origin = NormalTextScrollViewer.TransformToVisual(ReadingAreaRoot).TransformPoint(new Point(0, 0));
            double viewportWidth = NormalTextScrollViewer.ViewportWidth > 0 ? NormalTextScrollViewer.ViewportWidth : NormalTextScrollViewer.ActualWidth;
            if (viewportWidth > 0)
            {
                double left = Math.Max(NormalTextBasePadding, openLeft - origin.X + 12);
                double right = Math.Max(NormalTextBasePadding, viewportWidth - (openRight - origin.X) + 12);
                // If the narrowed column would be less than a fifth of the viewport, the base
                // padding is kept instead, so the text never shrinks to a sliver.
                if (viewportWidth - left - right >= viewportWidth / 5)
                {
                    padding = new Thickness(left, topPadding, right, NormalTextBasePadding);
                }
            }
        }

        Thickness current = NormalReadingTextBlock.Padding;
        // Padding is written only when a side changes by more than half a pixel. Setting it
        // resizes the text block, which triggers its SizeChanged handler, so tiny float
        // differences would otherwise cause repeated layout passes.
        if (Math.Abs(current.Left - padding.Left) > 0.5 || Math.Abs(current.Right - padding.Right) > 0.5 ||
            Math.Abs(current.Top - padding.Top) > 0.5 || Math.Abs(current.Bottom - padding.Bottom) > 0.5)
        {
            NormalReadingTextBlock.Padding = padding;
        }
    }

    /// <summary>
    /// Scrolls the horizontal teleprompter list so that the active item sits under an anchor. If
    /// the container for the index is not realized yet, it returns. That is why the caller runs
    /// ScrollIntoView first and queues this at low priority.
    /// </summary>
    private void CenterActiveWord(int idx)
    {
        if (TeleprompterItems == null)
        {
            return;
        }
        if (TeleprompterItems.ContainerFromIndex(idx) is not ListViewItem item)
        {
            return;
        }

        // The scroller is found once by a depth-first search of the list's template and then
        // reused.
        _teleprompterScrollViewer ??= FindDescendant<ScrollViewer>(TeleprompterItems);
        ScrollViewer? scroller = _teleprompterScrollViewer;
        if (scroller == null)
        {
            return;
        }

        Point itemPos = item.TransformToVisual(scroller).TransformPoint(new Point(0, 0));
        // The anchor is normally the viewport centre. With vertical curtains it moves to the
        // centre of the opening, but only if that centre lies inside the viewport.
        double anchor = scroller.ViewportWidth / 2;

        if (ViewModel?.FocusCurtainMode == 2 && ReadingAreaRoot != null)
        {
            Point scrollerPos = scroller.TransformToVisual(ReadingAreaRoot).TransformPoint(new Point(0, 0));
            var (openLeft, openRight) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, ReadingAreaRoot.ActualWidth);
            double openingCenter = (openLeft + openRight) / 2 - scrollerPos.X;
            if (openingCenter > 0 && openingCenter < scroller.ViewportWidth)
            {
                anchor = openingCenter;
            }
        }

        // The new offset puts the item's centre on the anchor. Example with offset 300, item X
        // 500, width 80 and anchor 400: 300 + 500 + 40 − 400 = 440. The result is clamped to the
        // scrollable range, and moves under 1 px are skipped.
        double target = scroller.HorizontalOffset + itemPos.X + item.ActualWidth / 2 - anchor;
        double maxOffset = Math.Max(0, scroller.ExtentWidth - scroller.ViewportWidth);
        target = Math.Max(0, Math.Min(target, maxOffset));
        if (Math.Abs(target - scroller.HorizontalOffset) < 1)
        {
            return;
        }
        scroller.ChangeView(target, null, null, false);
    }

    /// <summary>
    /// In normal mode, scrolls only when the active word leaves a visible band plus a margin, so
    /// reading does not jitter word by word. Teleprompter mode hands off to line centring.
    /// </summary>
    private void ScrollActiveWordIntoView()
    {
        if (NormalTextScrollViewer == null || NormalReadingTextBlock == null)
        {
            return;
        }
        if (NormalTextScrollViewer.Visibility != Visibility.Visible)
        {
            return;
        }
        if (ViewModel != null && ViewModel.IsTeleprompterActive)
        {
            CenterActiveLineForTeleprompter();
            return;
        }

        // The bounds are compared with VerticalOffset and ExtentHeight, so they are treated here
        // as coordinates inside the scrolled content.
        Rect? bounds = ParagraphMarkedText.GetActiveWordBounds(NormalReadingTextBlock);
        if (!bounds.HasValue)
        {
            return;
        }

        Rect word = bounds.Value;
        double wordTop = word.Top;
        double wordBottom = word.Top + word.Height;
        double viewTop = NormalTextScrollViewer.VerticalOffset;
        double viewportHeight = NormalTextScrollViewer.ViewportHeight;
        if (viewportHeight <= 0)
        {
            return;
        }

        // Zona visível dentro do viewport (entre cortinas, quando horizontais).
        double visibleTop = 0;
        double visibleBottom = viewportHeight;
        // With horizontal curtains, the band shrinks to the opening, converted into viewport
        // coordinates. That happens only if the opening fits the word plus 4 px; otherwise the
        // whole viewport counts as visible.
        if (ViewModel.FocusCurtainMode == 1 && ReadingAreaRoot != null)
        {
            Point origin = NormalTextScrollViewer.TransformToVisual(ReadingAreaRoot).TransformPoint(new Point(0, 0));
            double areaHeight = ReadingAreaRoot.ActualHeight;
            var (openTop, openBottom) = CurtainOpening(ViewModel.FocusCurtainMaskStart, ViewModel.FocusCurtainMaskEnd, areaHeight);
            double top = Math.Clamp(openTop - origin.Y, 0, viewportHeight);
            double bottom = Math.Clamp(openBottom - origin.Y, 0, viewportHeight);
            if (bottom - top >= word.Height + 4)
            {
                visibleTop = top;
                visibleBottom = bottom;
            }
        }

        double visibleHeight = visibleBottom - visibleTop;
        // The margin is at least the word height or 8 px, capped so that the word and two margins
        // fit the band. Example with band 100 and word 30: the margin is 30 and the cap is (100 −
        // 30) / 2 − 2 = 33, so 30 is kept.
        double margin = Math.Max(word.Height, 8);
        double maxMargin = Math.Max(0, (visibleHeight - word.Height) / 2 - 2);
        margin = Math.Min(margin, maxMargin);
        // Restricted means the band is narrower than the viewport because curtains cover part of
        // it. That changes both the scroll target and the animation.
        bool restricted = visibleTop > 0 || visibleBottom < viewportHeight;

        double? target = null;
        // When the word falls below the band and the band is not restricted, the view scrolls just
        // enough to keep the margin under the word. Example with wordBottom 1000, margin 30 and
        // band bottom 600: the target is 430. When restricted, the word jumps to the top of the
        // opening instead.
        if (wordBottom > viewTop + visibleBottom - margin)
        {
            target = restricted ? wordTop - margin - visibleTop : wordBottom + margin - visibleBottom;
        }
        else if (wordTop < viewTop + visibleTop + margin)
        {
            // A word above the band is placed one margin below the band top, whether or not the
            // band is restricted.
            target = wordTop - margin - visibleTop;
        }

        if (!target.HasValue)
        {
            ScrollDebugLog.Log($"NOOP  wordT={wordTop:F0} wordB={wordBottom:F0} viewT={viewTop:F0} " + $"vpH={viewportHeight:F0} margin={margin:F0} (palavra visível, sem scroll)");
            return;
        }

        double maxOffset = Math.Max(0, NormalTextScrollViewer.ExtentHeight - viewportHeight);
        double clamped = Math.Max(0, Math.Min(target.Value, maxOffset));
        // Moves under 4 px are ignored to avoid constant small scroll adjustments.
        if (Math.Abs(clamped - viewTop) < 4)
        {
            return;
        }

        ScrollDebugLog.Log($"wordT={wordTop:F0} wordB={wordBottom:F0} wordH={word.Height:F0} " + $"viewT={viewTop:F0} vpH={viewportHeight:F0} extH={NormalTextScrollViewer.ExtentHeight:F0} " + $"margin={margin:F0} target={target.Value:F0} clamped={clamped:F0} dir={(clamped > viewTop ? "DOWN" : "UP")}");
        // When restricted, the animation is turned off, so the jump to the top of the opening is
        // instant. Otherwise the scroll animates.
        NormalTextScrollViewer.ChangeView(null, clamped, null, restricted);
    }

    /// <summary>
    /// Recentres only when the active word is on a new line. Words count as the same line if their
    /// tops differ by less than max(4, half the word height); for example, a 30 px word gives a
    /// tolerance of 15.
    /// </summary>
    private void CenterActiveLineForTeleprompter()
    {
        if (NormalTextScrollViewer == null || NormalReadingTextBlock == null)
        {
            return;
        }
        if (NormalTextScrollViewer.Visibility != Visibility.Visible)
        {
            return;
        }

        Rect? bounds = ParagraphMarkedText.GetActiveWordBounds(NormalReadingTextBlock);
        if (!bounds.HasValue)
        {
            return;
        }

        Rect word = bounds.Value;
        double sameLineTolerance = Math.Max(4, word.Height * 0.5);
        if (!double.IsNaN(_lastTeleprompterLineTop) && Math.Abs(word.Top - _lastTeleprompterLineTop) < sameLineTolerance)
        {
            return;
        }
        // The new line top is recorded before the viewport is checked, so later words on this line
        // are skipped.
        _lastTeleprompterLineTop = word.Top;

        double viewportHeight = NormalTextScrollViewer.ViewportHeight;
        if (viewportHeight <= 0)
        {
            return;
        }

        // The target puts the word's vertical centre at the viewport centre. Example with word top
        // 900, height 30 and viewport 600: 900 + 15 − 300 = 615.
        double target = word.Top + word.Height / 2 - viewportHeight / 2;
        double maxOffset = Math.Max(0, NormalTextScrollViewer.ExtentHeight - viewportHeight);
        double clamped = Math.Max(0, Math.Min(target, maxOffset));
        if (Math.Abs(clamped - NormalTextScrollViewer.VerticalOffset) < 2)
        {
            return;
        }
        NormalTextScrollViewer.ChangeView(null, clamped, null, false);
    }

    /// <summary>
    /// Moves a box over the active word. The box is hidden when highlighting is off or the text
    /// view is hidden. A negative HighlightWordStart means there is no active word.
    /// </summary>
    private void UpdateNormalHighlightOverlay()
    {
        if (NormalHighlightBox == null || NormalReadingTextBlock == null)
        {
            return;
        }

        if (ViewModel == null || !ViewModel.IsWordHighlightEnabled || NormalTextScrollViewer == null || NormalTextScrollViewer.Visibility != Visibility.Visible)
        {
            NormalHighlightBox.Visibility = Visibility.Collapsed;
            return;
        }

        Rect? bounds = ParagraphMarkedText.GetActiveWordBounds(NormalReadingTextBlock);
        if (!bounds.HasValue)
        {
            if (ViewModel.HighlightWordStart < 0)
            {
                NormalHighlightBox.Visibility = Visibility.Collapsed;
                return;
            }

            // If no bounds come back even though a word is active, layout is forced once and the
            // bounds are read again.
            NormalReadingTextBlock.UpdateLayout();
            bounds = ParagraphMarkedText.GetActiveWordBounds(NormalReadingTextBlock);
            if (!bounds.HasValue)
            {
                // If the bounds are still missing, a single low-priority retry is queued. The flag
                // stops repeated calls from stacking more retries while one is pending.
                if (!_overlayRetryPending)
                {
                    _overlayRetryPending = true;
                    DispatcherQueue? queue = DispatcherQueue;
                    if (queue == null)
                    {
                        return;
                    }
                    queue.TryEnqueue(DispatcherQueuePriority.Low, () =>
                    {
                        _overlayRetryPending = false;
                        UpdateNormalHighlightOverlay();
                    });
                }
                return;
            }
        }

        Rect word = bounds.Value;
        Canvas.SetLeft(NormalHighlightBox, word.Left);
        Canvas.SetTop(NormalHighlightBox, word.Top);
        NormalHighlightBox.Width = word.Width;
        NormalHighlightBox.Height = word.Height;
        // The colour is parsed on every update, so a profile colour change takes effect on the
        // next call. Yellow is the fallback.
        NormalHighlightBox.Background = BrushFromHex(ViewModel.HighlightBackgroundColor, Colors.Yellow);
        NormalHighlightBox.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Accepts RRGGBB or AARRGGBB, with or without '#'. Alpha defaults to 255 for six digits.
    /// Example: "#80FF0000" gives alpha 128 and pure red. Any parse failure, such as too few or
    /// non-hex characters, returns the fallback colour.
    /// </summary>
    private static SolidColorBrush BrushFromHex(string? hex, Windows.UI.Color fallback)
    {
        if (string.IsNullOrWhiteSpace(hex))
        {
            return new SolidColorBrush(fallback);
        }
        try
        {
            string clean = hex.Replace("#", "");
            byte a = 255;
            int offset = 0;
            if (clean.Length == 8)
            {
                a = Convert.ToByte(clean.Substring(0, 2), 16);
                offset = 2;
            }
            byte r = Convert.ToByte(clean.Substring(offset, 2), 16);
            byte g = Convert.ToByte(clean.Substring(offset + 2, 2), 16);
            byte b = Convert.ToByte(clean.Substring(offset + 4, 2), 16);
            return new SolidColorBrush(Windows.UI.Color.FromArgb(a, r, g, b));
        }
        catch
        {
            return new SolidColorBrush(fallback);
        }
    }

    /// <summary>
    /// Pre-order, depth-first search. It returns the first element of type T found in child order,
    /// or null if there is none.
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
            T? nested = FindDescendant<T>(child);
            if (nested != null)
            {
                return nested;
            }
        }
        return null;
    }

    private void WordBorder_Loaded(object sender, RoutedEventArgs e)
    {
    }

    private void FitProfileNameToAvailableSpace()
    {
        // In text mode, the name gets the bottom bar width minus the action row and 15 px. In
        // image mode it gets the right panel width. Both labels receive the same full name.
        string fullName = ViewModel?.ActiveProfileFullName ?? string.Empty;
        if (BottomBarGrid != null && ActionRowPanel != null)
        {
            double region = BottomBarGrid.ActualWidth - ActionRowPanel.ActualWidth - 15;
            FitOneProfileName(ProfileNameText, ProfileGroupPanel, fullName, region);
        }
        if (ImageModeRightContent != null)
        {
            FitOneProfileName(ImgProfileNameTextBottom, ImageModeBottomProfile, fullName, ImageModeRightContent.ActualWidth);
        }
    }

    /// <summary>
    /// The automation name always carries the full name, even when the visible text is cut short.
    /// The fit is skipped until the group has been measured.
    /// </summary>
    private void FitOneProfileName(TextBlock name, FrameworkElement group, string full, double region)
    {
        if (name == null || group == null)
        {
            return;
        }
        if (group.ActualWidth <= 0)
        {
            return;
        }

        AutomationProperties.SetName(name, full);
        if (full.Length == 0)
        {
            name.Text = full;
            return;
        }

        // Everything in the group other than the name, such as an icon, is subtracted along with a
        // 24 px gap. Example with region 300, group 180 and name 120: the other width is 60,
        // leaving 216 available.
        double otherWidth = Math.Max(0, group.ActualWidth - name.ActualWidth);
        double available = region - ProfileNameGap - otherWidth;
        FontFamily fontFamily = name.FontFamily;
        Windows.UI.Text.FontWeight fontWeight = name.FontWeight;
        double fontSize = name.FontSize;

        // When there is no room at all, the first two characters are still shown, so the label
        // never disappears.
        if (available <= 0)
        {
            name.Text = full.Substring(0, Math.Min(ProfileNameMinChars, full.Length));
            return;
        }
        if (MeasureTextWidth(full, fontSize, fontFamily, fontWeight) <= available)
        {
            name.Text = full;
            return;
        }

        int length = full.Length;
        // Characters are removed one at a time from the end, and each candidate is measured, until
        // it fits or only two characters remain. The cost grows with the length of the name.
        while (length > ProfileNameMinChars && MeasureTextWidth(full.Substring(0, length), fontSize, fontFamily, fontWeight) > available)
        {
            length--;
        }
        name.Text = full.Substring(0, length);
    }

    /// <summary>
    /// An off-tree TextBlock measured with unbounded space reports its natural single-line width in
    /// the same font.
    /// </summary>
    private static double MeasureTextWidth(string text, double fontSize, FontFamily ff, Windows.UI.Text.FontWeight fw)
    {
        var probe = new TextBlock { Text = text, FontSize = fontSize, FontFamily = ff, FontWeight = fw };
        probe.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        return probe.DesiredSize.Width;
    }

    // Observa propriedades do VM e actualiza a UI correspondente.
    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Most branches queue work on the page's DispatcherQueue rather than touching layout
        // directly. Without a dispatcher nothing can be scheduled, so the event is ignored.
        if (ViewModel == null || DispatcherQueue == null)
        {
            return;
        }

        if (e.PropertyName == "ActiveProfileFullName")
        {
            DispatcherQueue.TryEnqueue(FitProfileNameToAvailableSpace);
        }

        // After 50 ms, focus goes to the teleprompter list when line reading turns on, and back to
        // the normal scroller when it turns off. The wait gives the bound Visibility values time
        // to change before they are checked.
        if (e.PropertyName == "IsLineReadingActive")
        {
            DispatcherQueue.TryEnqueue(async () =>
            {
                await Task.Delay(50);
                if (ViewModel.IsLineReadingActive)
                {
                    if (TeleprompterItems != null && TeleprompterItems.Visibility == Visibility.Visible)
                    {
                        TeleprompterItems.Focus(FocusState.Programmatic);
                    }
                }
                else if (NormalTextScrollViewer != null && NormalTextScrollViewer.Visibility == Visibility.Visible)
                {
                    NormalTextScrollViewer.Focus(FocusState.Programmatic);
                }
            });
            return;
        }

        if (e.PropertyName == "IsTeleprompterActive")
        {
            // The line memory is cleared so that the first word after the toggle is centred. The
            // padding is recomputed because the top padding depends on the mode.
            _lastTeleprompterLineTop = double.NaN;
            DispatcherQueue.TryEnqueue(() => UpdateCurtainTextPadding(ReadingAreaRoot?.ActualWidth ?? 0));
            return;
        }

        // A new page in normal mode starts scrolled to the top without animation. In teleprompter
        // mode the line centring positions the view instead.
        if (e.PropertyName == "CurrentPageText")
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                _lastTeleprompterLineTop = double.NaN;
                if (ViewModel != null && ViewModel.IsTeleprompterActive)
                {
                    return;
                }
                ScrollDebugLog.Log("CurrentPageText → reset 0");
                NormalTextScrollViewer?.ChangeView(null, 0, null, true);
            });
            return;
        }

        if (e.PropertyName == "HighlightWordStart")
        {
            // Low priority lets the new word's inlines lay out before the bounds are read. The
            // overlay is moved before the scroll, and both read the same bounds.
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
            {
                UpdateNormalHighlightOverlay();
                ScrollActiveWordIntoView();
            });
            return;
        }

        if (e.PropertyName == "IsWordHighlightEnabled" || e.PropertyName == "HighlightBackgroundColor" || e.PropertyName == "ActiveProfile")
        {
            DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, UpdateNormalHighlightOverlay);
            return;
        }

        // The index is checked against WordSegments when the work runs, not when the event fires.
        // ScrollIntoView realizes the item's container, and a second low-priority pass then
        // centres it after that layout.
        if (e.PropertyName == "ActiveWordIndex")
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                if (TeleprompterItems == null)
                {
                    return;
                }
                int idx = ViewModel.ActiveWordIndex;
                if (idx < 0 || idx >= ViewModel.WordSegments.Count)
                {
                    return;
                }
                WordSegment segment = ViewModel.WordSegments[idx];
                TeleprompterItems.ScrollIntoView(segment);
                DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () => CenterActiveWord(idx));
            });
            return;
        }

        // Every modal flag follows the same pattern. Opening a modal announces it and focuses its
        // first control; closing one restores focus only once no modal remains open.
        if (e.PropertyName == "IsPrintModalVisible")
        {
            if (ViewModel.IsPrintModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_Print_Open_TTS", FirstPrintButton);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsSaveModalVisible")
        {
            if (ViewModel.IsSaveModalVisible)
            {
                // Without text, focus goes to the PDF export button instead of the first text
                // export button.
                OpenModalWithAnnouncement("Dashboard_Modal_Save_Open_TTS", ViewModel.HasText ? FirstSaveButton : BtnExportPdf);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsAddPageModalVisible")
        {
            if (ViewModel.IsAddPageModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_AddPage_Open_TTS", FirstAddButton);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsNewScanConfirmModalVisible")
        {
            if (ViewModel.IsNewScanConfirmModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_NewScan_Open_TTS", FirstNewScanButton);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsNewImportConfirmModalVisible")
        {
            if (ViewModel.IsNewImportConfirmModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_NewImport_Open_TTS", FirstNewImportButton);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsChangeProfileConfirmModalVisible")
        {
            if (ViewModel.IsChangeProfileConfirmModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_ChangeProfile_Open_TTS", FirstChangeProfileButton);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsShareModalVisible")
        {
            if (ViewModel.IsShareModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_Share_Open_TTS", ViewModel.HasText ? FirstShareButton : BtnSharePdf);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        if (e.PropertyName == "IsPrinterSelectModalVisible")
        {
            if (ViewModel.IsPrinterSelectModalVisible)
            {
                OpenModalWithAnnouncement("Dashboard_Modal_PrinterSelect_Open_TTS", BtnPrinterSelectCancel);
                return;
            }
            RestoreFocusIfAllModalsClosed();
            return;
        }

        // Any curtain or guide-line change can move the visible band, so the geometry is rebuilt
        // and the active word is checked against the new band.
        if (e.PropertyName == "FocusCurtainMode" || e.PropertyName == "IsGuideLineVisible" || e.PropertyName == "GuideLineMode" ||
            e.PropertyName == "GuideLineVerticalPosition" || e.PropertyName == "GuideLineThickness" || e.PropertyName == "FocusCurtainMaskStart" ||
            e.PropertyName == "FocusCurtainMaskEnd" || e.PropertyName == "FocusCurtainOpacity")
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                UpdateFocusToolsUI();
                ScrollActiveWordIntoView();
            });
            return;
        }

        if (e.PropertyName == "CurrentImagePath")
        {
            // Pan and zoom are reset synchronously, before the reload is queued, so the first draw
            // of the new image starts from the fitted view.
            _imageModePanX = 0;
            _imageModePanY = 0;
            ViewModel?.ResetImageZoom();
            DispatcherQueue.TryEnqueue(() => RefreshImageModeCanvas(true));
            return;
        }

        // Colour and filter changes only need a redraw. The cached bitmap is kept, and the filter
        // is applied in the draw handler.
        if (e.PropertyName == "CurrentBackgroundColor" || e.PropertyName == "CurrentTextColor" || e.PropertyName == "ImageModeFilterIndex")
        {
            DispatcherQueue.TryEnqueue(() => RefreshImageModeCanvas(false));
            return;
        }

        if (e.PropertyName == "ImageZoom")
        {
            // At minimum zoom the image fits the canvas, so auto-pan stops and the image is
            // recentred.
            if (ViewModel != null && ViewModel.ImageZoom <= MainDashboardViewModel.ImageZoomMin)
            {
                StopAutoPan();
                _imageModePanX = 0;
                _imageModePanY = 0;
            }
            DispatcherQueue.TryEnqueue(() => ImageModeCanvas?.Invalidate());
            return;
        }

        if (e.PropertyName == "IsImageViewActive")
        {
            // Switching between text and image view always discards the zoom, the pan and any
            // running auto-pan.
            StopAutoPan();
            _imageModePanX = 0;
            _imageModePanY = 0;
            ViewModel?.ResetImageZoom();
            DispatcherQueue.TryEnqueue(() => ImageModeCanvas?.Invalidate());
            return;
        }

        if (e.PropertyName == "CurrentImageHighlightBox")
        {
            // A new OCR box first computes any auto-pan target, then redraws, so the frame appears
            // right away even while the pan is still moving.
            DispatcherQueue.TryEnqueue(() =>
            {
                EnsureImageHighlightVisible();
                ImageModeCanvas?.Invalidate();
            });
            return;
        }

        if (e.PropertyName == "HasImageHighlight")
        {
            DispatcherQueue.TryEnqueue(() =>
            {
                // When the highlight disappears, any pan toward the old box is stopped.
                if (ViewModel?.HasImageHighlight != true)
                {
                    StopAutoPan();
                }
                ImageModeCanvas?.Invalidate();
            });
        }
    }

    private void SelectProfile_Click(object sender, RoutedEventArgs e)
    {
        // Profile buttons are templated items, and the profile they stand for comes from their
        // DataContext.
        if (sender is Button button && button.DataContext is UserProfile profile)
        {
            ViewModel.ChangeProfileCommand.Execute(profile);
        }
    }

    private void CloseApp_Click(object sender, RoutedEventArgs e)
    {
        // Exit goes through the main window's request. If the window is not a MainWindow, nothing
        // happens.
        _ = (App.MainWindow as MainWindow)?.RequestExitAsync();
    }

    private void ImageModeRightSidebar_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (sender is FrameworkElement element)
        {
            // The sidebar is clipped to its new size, so content laid out wider than the panel
            // does not spill over the image.
            element.Clip = new RectangleGeometry { Rect = new Rect(0, 0, e.NewSize.Width, e.NewSize.Height) };
        }
    }

    private async Task RefreshProfileAndFocusToolsAsync()
    {
        if (ViewModel == null)
        {
            return;
        }
        // The focus tools are refreshed only after the profile reload finishes, because curtain
        // and guide-line values come from the active profile.
        await ViewModel.RefreshActiveProfileAsync();
        DispatcherQueue.TryEnqueue(UpdateFocusToolsUI);
    }

    protected override void OnNavigatedFrom(NavigationEventArgs e)
    {
        base.OnNavigatedFrom(e);
        // The view model records its reading position as the page is left. The cached page keeps
        // the same view model for the return.
        ViewModel?.CaptureReadingResumePoint();
    }

    protected override void OnNavigatedTo(NavigationEventArgs e)
    {
        base.OnNavigatedTo(e);
        // This runs before anything else, so the background automation view matches the current
        // modal flags when the page returns.
        UpdateBackgroundAccessibility();

        if (ViewModel != null)
        {
            _ = RefreshProfileAndFocusToolsAsync();
        }
        // Only a return to the page (Back, Forward or Refresh) resets the reading state. A fresh
        // navigation keeps it.
        if (ViewModel != null && e.NavigationMode != NavigationMode.New)
        {
            ViewModel.ResetReadingState();
        }

        // Runs the command 500 ms after navigation, and only if it can execute then, so the page
        // has settled before a hardware-triggered action starts.
        void ExecuteAfterDelay(ICommand command)
        {
            DispatcherQueue.TryEnqueue(async () =>
            {
                await Task.Delay(500);
                if (command.CanExecute(null))
                {
                    command.Execute(null);
                }
            });
        }

        // The navigation parameter is compared as text. Any value not listed starts no command.
        string? parameter = e.Parameter?.ToString();
        if (parameter == "HardwareScan")
        {
            ExecuteAfterDelay(ViewModel.OpenScannerCommand);
        }
        else if (parameter == "HardwareSave")
        {
            ExecuteAfterDelay(ViewModel.OpenSaveModalCommand);
        }
        else if (parameter == "HardwareImport")
        {
            ExecuteAfterDelay(ViewModel.OpenImportEntryCommand);
        }
        else if (parameter == "HardwarePrintBraille")
        {
            ExecuteAfterDelay(ViewModel.PrintBrailleCommand);
        }

        // Tries up to 12 times, 120 ms apart (about 1.4 s at most), to put keyboard focus on the
        // scan button. It stops as soon as the focus manager confirms that the button holds focus.
        DispatcherQueue.TryEnqueue(async () =>
        {
            for (int i = 0; i < 12; i++)
            {
                await Task.Delay(120);
                if (BtnScan != null && BtnScan.Visibility == Visibility.Visible)
                {
                    BtnScan.Focus(FocusState.Keyboard);
                    if (XamlRoot != null && ReferenceEquals(FocusManager.GetFocusedElement(XamlRoot), BtnScan))
                    {
                        break;
                    }
                }
            }
        });
    }

    private void NavigateNextAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // In image view these accelerators do nothing, leaving the arrows to pan the image. The
        // command runs without being awaited, and the key is marked handled only if the command
        // ran.
        if (ViewModel == null || ViewModel.IsImageViewActive)
        {
            return;
        }
        if (ViewModel.NavigateNextUnitCommand.CanExecute(null))
        {
            _ = ViewModel.NavigateNextUnitCommand.ExecuteAsync(null);
            args.Handled = true;
        }
    }

    private void NavigatePreviousAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null || ViewModel.IsImageViewActive)
        {
            return;
        }
        if (ViewModel.NavigatePreviousUnitCommand.CanExecute(null))
        {
            _ = ViewModel.NavigatePreviousUnitCommand.ExecuteAsync(null);
            args.Handled = true;
        }
    }

    private void EscapeAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null)
        {
            return;
        }

        // One Escape closes one modal, in the same priority order as CurrentModalRoot, so the
        // printer picker closes before the print modal under it. With no modal open the key is
        // left unhandled.
        if (ViewModel.IsPrinterSelectModalVisible)
        {
            ViewModel.CancelPrinterSelectCommand.Execute(null);
        }
        else if (ViewModel.IsAddPageModalVisible)
        {
            ViewModel.CloseAddPageModalCommand.Execute(null);
        }
        else if (ViewModel.IsPrintModalVisible)
        {
            ViewModel.ClosePrintModalCommand.Execute(null);
        }
        else if (ViewModel.IsSaveModalVisible)
        {
            ViewModel.CloseSaveModalCommand.Execute(null);
        }
        else if (ViewModel.IsShareModalVisible)
        {
            ViewModel.CloseShareModalCommand.Execute(null);
        }
        else if (ViewModel.IsNewScanConfirmModalVisible)
        {
            ViewModel.CancelNewScanCommand.Execute(null);
        }
        else if (ViewModel.IsNewImportConfirmModalVisible)
        {
            ViewModel.CancelNewImportCommand.Execute(null);
        }
        else if (ViewModel.IsChangeProfileConfirmModalVisible)
        {
            ViewModel.CancelChangeProfileCommand.Execute(null);
        }
        else
        {
            return;
        }
        args.Handled = true;
    }

    private void BookmarkAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null)
        {
            // The key is consumed even without a view model, so it never reaches other handlers.
            args.Handled = true;
            return;
        }
        ViewModel.ToggleBookmarkAtCurrentWordCommand.Execute(null);
        args.Handled = true;
    }

    private void SaveAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        // Without text there is nothing to save, so the key stays unhandled. The print and font
        // accelerators below use the same rule.
        if (ViewModel == null || !ViewModel.HasText)
        {
            return;
        }
        ViewModel.OpenSaveModalCommand.Execute(null);
        args.Handled = true;
    }

    private void PrintAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null || !ViewModel.HasText)
        {
            return;
        }
        ViewModel.OpenPrintModalCommand.Execute(null);
        args.Handled = true;
    }

    private void ImportAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null)
        {
            return;
        }
        ViewModel.OpenImportEntryCommand.Execute(null);
        args.Handled = true;
    }

    private void FontIncreaseAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null || !ViewModel.HasText)
        {
            return;
        }
        ViewModel.IncreaseFontSizeCommand.Execute(null);
        args.Handled = true;
    }

    private void FontDecreaseAccelerator_Invoked(KeyboardAccelerator sender, KeyboardAcceleratorInvokedEventArgs args)
    {
        if (ViewModel == null || !ViewModel.HasText)
        {
            return;
        }
        ViewModel.DecreaseFontSizeCommand.Execute(null);
        args.Handled = true;
    }

    public void OpenProfileFlyout()
    {
        // Opens the flyout attached to the profile button, positioned at that button. Without a
        // flyout nothing happens.
        var flyout = BtnProfile?.Flyout;
        if (flyout != null)
        {
            flyout.ShowAt(BtnProfile);
        }
    }

    private void Page_KeyDown(object sender, KeyRoutedEventArgs e)
    {
        // Tab fica preso dentro do modal aberto.
        if (e.Key == VirtualKey.Tab)
        {
            // Tab and Shift+Tab cycle only through the open modal's controls, so focus cannot
            // reach the background.
            Grid? modalRoot = CurrentModalRoot();
            if (modalRoot != null)
            {
                bool shiftDown = IsKeyDown(VirtualKey.Shift);
                MoveFocusInsideModal(modalRoot, !shiftDown);
                e.Handled = true;
                return;
            }
        }

        // Page keys change pages before any other handling.
        if (e.Key == VirtualKey.PageUp)
        {
            ViewModel.PreviousPageCommand.Execute(null);
            e.Handled = true;
            return;
        }
        if (e.Key == VirtualKey.PageDown)
        {
            ViewModel.NextPageCommand.Execute(null);
            e.Handled = true;
            return;
        }

        // Pan da imagem com as setas quando há zoom.
        if (ViewModel.IsImageViewActive && ViewModel.ImageZoom > MainDashboardViewModel.ImageZoomMin && !IsKeyDown(VirtualKey.Control))
        {
            // Arrows pan by 40 px while zoomed, unless Ctrl is held, which leaves Ctrl+arrows for
            // curtains and the guide line. Left adds to X, so the image moves right and shows more
            // of its left side. Overshoot is clamped on the next draw.
            bool panned = false;
            if (e.Key == VirtualKey.Left)
            {
                _imageModePanX += 40.0;
                panned = true;
            }
            else if (e.Key == VirtualKey.Right)
            {
                _imageModePanX -= 40.0;
                panned = true;
            }
            else if (e.Key == VirtualKey.Up)
            {
                _imageModePanY += 40.0;
                panned = true;
            }
            else if (e.Key == VirtualKey.Down)
            {
                _imageModePanY -= 40.0;
                panned = true;
            }
            if (panned)
            {
                ImageModeCanvas?.Invalidate();
                e.Handled = true;
                return;
            }
        }

        if (ViewModel.FocusCurtainMode != 0)
        {
            // In curtain mode, modified arrows adjust the masks. O and P also need no modifier.
            bool ctrl = IsKeyDown(VirtualKey.Control);
            bool shift = IsKeyDown(VirtualKey.Shift);
            bool alt = IsKeyDown(VirtualKey.Menu);
            if (TryAdjustCurtainByKey(e.Key, ctrl, shift, alt))
            {
                e.Handled = true;
            }

            if (e.Key == VirtualKey.O)
            {
                // O lowers and P raises the curtain opacity by 0.05, within [0.1, 1]. Example: 0.3
                // becomes 0.25. The value is saved with the masks.
                ViewModel.FocusCurtainOpacity = Math.Max(0.1, ViewModel.FocusCurtainOpacity - 0.05);
                PersistCurtainMasks();
                e.Handled = true;
            }
            else if (e.Key == VirtualKey.P)
            {
                ViewModel.FocusCurtainOpacity = Math.Min(1, ViewModel.FocusCurtainOpacity + 0.05);
                PersistCurtainMasks();
                e.Handled = true;
            }
        }
        else if (ViewModel.IsGuideLineVisible && IsKeyDown(VirtualKey.Control))
        {
            // With a visible guide line, Ctrl+arrow along the line's axis moves it by 0.02 of the
            // area within [0.01, 0.99]; for example, Down turns 0.50 into 0.52 on a horizontal
            // line. The cross-axis arrows change thickness between 1 and 50.
            double step = 0.02;
            bool vertical = ViewModel.IsGuideLineVertical;
            if (!vertical && e.Key == VirtualKey.Up)
            {
                ViewModel.GuideLineVerticalPosition = Math.Max(0.01, ViewModel.GuideLineVerticalPosition - step);
                e.Handled = true;
            }
            else if (!vertical && e.Key == VirtualKey.Down)
            {
                ViewModel.GuideLineVerticalPosition = Math.Min(0.99, ViewModel.GuideLineVerticalPosition + step);
                e.Handled = true;
            }
            else if (vertical && e.Key == VirtualKey.Left)
            {
                ViewModel.GuideLineVerticalPosition = Math.Max(0.01, ViewModel.GuideLineVerticalPosition - step);
                e.Handled = true;
            }
            else if (vertical && e.Key == VirtualKey.Right)
            {
                ViewModel.GuideLineVerticalPosition = Math.Min(0.99, ViewModel.GuideLineVerticalPosition + step);
                e.Handled = true;
            }
            else if (!vertical && e.Key == VirtualKey.Right)
            {
                ViewModel.GuideLineThickness = Math.Min(50, ViewModel.GuideLineThickness + 1);
                e.Handled = true;
            }
            else if (!vertical && e.Key == VirtualKey.Left)
            {
                ViewModel.GuideLineThickness = Math.Max(1, ViewModel.GuideLineThickness - 1);
                e.Handled = true;
            }
            else if (vertical && e.Key == VirtualKey.Down)
            {
                ViewModel.GuideLineThickness = Math.Min(50, ViewModel.GuideLineThickness + 1);
                e.Handled = true;
            }
            else if (vertical && e.Key == VirtualKey.Up)
            {
                ViewModel.GuideLineThickness = Math.Max(1, ViewModel.GuideLineThickness - 1);
                e.Handled = true;
            }
        }

        // Any key already used by the Tab trap, pan, curtain or guide-line handling is not reused
        // for navigation.
        if (e.Handled)
        {
            return;
        }

        // Plain Left and Right step to the next or previous unit in text view. With Ctrl or Shift
        // held they are left for other handlers.
        if (!ViewModel.IsImageViewActive && (e.Key == VirtualKey.Right || e.Key == VirtualKey.Left))
        {
            bool ctrl = IsKeyDown(VirtualKey.Control);
            bool shift = IsKeyDown(VirtualKey.Shift);
            if (!ctrl && !shift)
            {
                if (e.Key == VirtualKey.Right && ViewModel.NavigateNextUnitCommand.CanExecute(null))
                {
                    _ = ViewModel.NavigateNextUnitCommand.ExecuteAsync(null);
                    e.Handled = true;
                    return;
                }
                if (e.Key == VirtualKey.Left && ViewModel.NavigatePreviousUnitCommand.CanExecute(null))
                {
                    _ = ViewModel.NavigatePreviousUnitCommand.ExecuteAsync(null);
                    e.Handled = true;
                }
            }
        }
    }

    private void ToggleImageModeLeftBar_Click(object sender, RoutedEventArgs e)
    {
        // Collapsed columns keep 28 px so the toggle stays clickable. The expanded width is 280
        // px. The glyph points the way the panel will move on the next click.
        _imageModeLeftBarCollapsed = !_imageModeLeftBarCollapsed;
        ImageModeLeftColumn.Width = _imageModeLeftBarCollapsed ? new GridLength(28) : new GridLength(280);
        ImageModeLeftContent.Visibility = _imageModeLeftBarCollapsed ? Visibility.Collapsed : Visibility.Visible;
        ImageModeLeftToggleGlyph.Text = _imageModeLeftBarCollapsed ? "▶" : "◀";
    }

    private void ToggleImageModeRightBar_Click(object sender, RoutedEventArgs e)
    {
        _imageModeRightBarCollapsed = !_imageModeRightBarCollapsed;
        ImageModeRightColumn.Width = _imageModeRightBarCollapsed ? new GridLength(28) : new GridLength(280);
        ImageModeRightContent.Visibility = _imageModeRightBarCollapsed ? Visibility.Collapsed : Visibility.Visible;
        ImageModeRightToggleGlyph.Text = _imageModeRightBarCollapsed ? "◀" : "▶";
    }

    private void ImageModeCanvas_CreateResources(CanvasControl sender, CanvasCreateResourcesEventArgs args)
    {
        // Win2D waits for the tracked load before raising Draw. This also runs again whenever the
        // canvas creates a new device.
        args.TrackAsyncAction(LoadImageModeBitmapAsync(ViewModel?.CurrentImagePath).AsAsyncAction());
    }

    private async Task LoadImageModeBitmapAsync(string? path)
    {
        try
        {
            // An empty or missing path drops the cached bitmap, which makes Draw return without
            // painting.
            if (string.IsNullOrEmpty(path) || !System.IO.File.Exists(path))
            {
                _imageModeBitmap?.Dispose();
                _imageModeBitmap = null;
                _imageModeBitmapPath = null;
                return;
            }
            // The same path with a loaded bitmap is not decoded again.
            if (path == _imageModeBitmapPath && _imageModeBitmap != null)
            {
                return;
            }

            // The canvas device is preferred. The shared device is used when there is no canvas.
            // The old bitmap is disposed only after the new one has loaded.
            ICanvasResourceCreator device = (ICanvasResourceCreator?)ImageModeCanvas?.Device ?? CanvasDevice.GetSharedDevice();
            CanvasBitmap bitmap = await CanvasBitmap.LoadAsync(device, path);
            _imageModeBitmap?.Dispose();
            _imageModeBitmap = bitmap;
            _imageModeBitmapPath = path;
        }
        catch (Exception)
        {
            _imageModeBitmap = null;
            _imageModeBitmapPath = null;
        }
    }

    private void ImageModeCanvas_Draw(CanvasControl sender, CanvasDrawEventArgs args)
    {
        if (_imageModeBitmap == null || ViewModel == null)
        {
            return;
        }

        ICanvasImage image = _imageModeBitmap;
        // Filter 0 draws the image unchanged, 1 inverts it, and 2 makes it grayscale. Any other
        // value, including −1 when there is no profile, applies the profile's duotone.
        int filterIndex = ViewModel.ActiveProfile?.ImageModeFilterIndex ?? -1;
        switch (filterIndex)
        {
            case 1:
                image = new InvertEffect { Source = image };
                break;
            case 2:
                image = new GrayscaleEffect { Source = image };
                break;
            case 0:
                break;
            default:
                image = BuildDuotoneEffect(image, ViewModel);
                break;
        }

        Rect sourceRect = _imageModeBitmap.Bounds;
        double imgWidth = sourceRect.Width;
        double imgHeight = sourceRect.Height;
        double canvasWidth = sender.Size.Width;
        double canvasHeight = sender.Size.Height;
        if (imgWidth <= 0 || imgHeight <= 0 || canvasWidth <= 0 || canvasHeight <= 0)
        {
            return;
        }

        // The image is fitted inside the canvas and then multiplied by the clamped zoom. Example
        // with image 2000×1000, canvas 1000×800 and zoom 2: fit is 0.5, scale is 1 and the draw
        // size is 2000×1000. The pan limits are ±500 and ±100, and with zero pan the image is
        // drawn at (−500, −100).
        double fitScale = Math.Min(canvasWidth / imgWidth, canvasHeight / imgHeight);
        double zoom = Math.Clamp(ViewModel.ImageZoom, MainDashboardViewModel.ImageZoomMin, MainDashboardViewModel.ImageZoomMax);
        double scale = fitScale * zoom;
        double drawWidth = imgWidth * scale;
        double drawHeight = imgHeight * scale;
        // Clamping here also corrects the stored pan, so the keys, dragging and auto-pan can
        // overshoot without ever moving the image past its edges.
        ClampPan(drawWidth, drawHeight, canvasWidth, canvasHeight);
        double drawX = (canvasWidth - drawWidth) / 2 + _imageModePanX;
        double drawY = (canvasHeight - drawHeight) / 2 + _imageModePanY;

        args.DrawingSession.DrawImage(image, new Rect(drawX, drawY, drawWidth, drawHeight), sourceRect);
        // The highlight is drawn after the image, using the same origin and scale, so the frame
        // lies on top of the word.
        DrawImageHighlight(args.DrawingSession, drawX, drawY, imgWidth, imgHeight, scale);
    }

    /// <summary>
    /// The box fields are fractions of the image's width and height, and are scaled to canvas
    /// pixels. Drawing needs both a highlight and the profile's word-highlight setting.
    /// </summary>
    private void DrawImageHighlight(CanvasDrawingSession ds, double dx, double dy, double iw, double ih, double scale)
    {
        if (ViewModel == null || !ViewModel.HasImageHighlight)
        {
            return;
        }
        if (ViewModel.ActiveProfile?.IsWordHighlightEnabled != true)
        {
            return;
        }

        WordBox box = ViewModel.CurrentImageHighlightBox;
        if (box.IsEmpty)
        {
            return;
        }

        float x = (float)(dx + box.X * iw * scale);
        float y = (float)(dy + box.Y * ih * scale);
        float w = (float)(box.Width * iw * scale);
        float h = (float)(box.Height * ih * scale);
        if (w <= 0 || h <= 0)
        {
            return;
        }

        // Padding is added around the word, at least 4 px. Example with a 20 px box height: padX
        // is 4.4 and padY is 6, so the height becomes 32 and the corner radius min(8, 9.6) = 8.
        float padX = (float)Math.Max(4, h * 0.22);
        float padY = (float)Math.Max(4, h * 0.3);
        x -= padX;
        y -= padY;
        w += padX * 2;
        h += padY * 2;
        float radius = Math.Min(8f, h * 0.3f);

        var outer = new Rect(x, y, w, h);
        Windows.UI.Color black = Windows.UI.Color.FromArgb(255, 0, 0, 0);
        Windows.UI.Color white = Windows.UI.Color.FromArgb(255, 255, 255, 255);
        // A 4 px black stroke with a 2 px white stroke inset inside it keeps the frame visible on
        // both light and dark images.
        ds.DrawRoundedRectangle(outer, radius, radius, black, 4f);
        var inner = new Rect(x + 2f, y + 2f, Math.Max(0f, w - 4f), Math.Max(0f, h - 4f));
        ds.DrawRoundedRectangle(inner, radius, radius, white, 2f);
    }

    private static ICanvasImage BuildDuotoneEffect(ICanvasImage source, MainDashboardViewModel vm)
    {
        // The preset comes from the profile's contrast cycle at its image index. Without a preset,
        // the image is drawn unfiltered.
        ColorContrastPreset? preset = vm.ActiveProfile?.ContrastCycle?.ElementAtOrDefault(vm.ActiveProfile?.ImageContrastProfileIndex ?? 0);
        if (preset == null)
        {
            return source;
        }

        // An unreadable background colour becomes white and an unreadable text colour becomes
        // black, which gives ordinary dark text on light paper.
        if (!TryParseHexColor(preset.BackgroundColor, out float bgR, out float bgG, out float bgB))
        {
            bgR = 1f;
            bgG = 1f;
            bgB = 1f;
        }
        if (!TryParseHexColor(preset.TextColor, out float fgR, out float fgG, out float fgB))
        {
            fgR = 0f;
            fgG = 0f;
            fgB = 0f;
        }

        var grayscale = new GrayscaleEffect { Source = source };
        // After grayscale, each channel is L·(bg − fg) + fg, so black pixels take the text colour
        // and white pixels take the background colour. Example with a white background and black
        // text: the output is just L. Alpha passes through unchanged.
        var matrix = new Matrix5x4
        {
            M11 = bgR - fgR, M12 = 0, M13 = 0, M14 = 0,
            M21 = 0, M22 = bgG - fgG, M23 = 0, M24 = 0,
            M31 = 0, M32 = 0, M33 = bgB - fgB, M34 = 0,
            M41 = 0, M42 = 0, M43 = 0, M44 = 1,
            M51 = fgR, M52 = fgG, M53 = fgB, M54 = 0
        };
        return new ColorMatrixEffect { Source = grayscale, ColorMatrix = matrix };
    }

    /// <summary>
    /// Trims the input, strips '#', and drops the first two digits of an eight-digit value as
    /// alpha. It then requires exactly six hex digits and returns channels in 0..1. Example:
    /// "#FF8000" gives 1, about 0.502, and 0.
    /// </summary>
    private static bool TryParseHexColor(string? hex, out float r, out float g, out float b)
    {
        r = g = b = 0f;
        if (string.IsNullOrWhiteSpace(hex))
        {
            return false;
        }
        string clean = hex.Trim().TrimStart('#');
        if (clean.Length == 8)
        {
            clean = clean.Substring(2);
        }
        if (clean.Length != 6)
        {
            return false;
        }
        try
        {
            r = Convert.ToInt32(clean.Substring(0, 2), 16) / 255f;
            g = Convert.ToInt32(clean.Substring(2, 2), 16) / 255f;
            b = Convert.ToInt32(clean.Substring(4, 2), 16) / 255f;
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Limits the pan on each axis to half the overflow, so an image edge never comes inside the
    /// canvas. An image narrower than the canvas gets a limit of 0 and stays centred. Example: a
    /// 2000 px image on a 1000 px canvas allows ±500.
    /// </summary>
    private void ClampPan(double dw, double dh, double cw, double ch)
    {
        double maxX = Math.Max(0, (dw - cw) / 2);
        double maxY = Math.Max(0, (dh - ch) / 2);
        _imageModePanX = Math.Clamp(_imageModePanX, -maxX, maxX);
        _imageModePanY = Math.Clamp(_imageModePanY, -maxY, maxY);
    }

    /// <summary>
    /// The bitmap reload finishes before the redraw, so Invalidate paints the new image rather than
    /// the old one.
    /// </summary>
    private async void RefreshImageModeCanvas(bool reloadBitmap)
    {
        if (ImageModeCanvas == null)
        {
            return;
        }
        if (reloadBitmap)
        {
            await LoadImageModeBitmapAsync(ViewModel?.CurrentImagePath);
        }
        ImageModeCanvas.Invalidate();
    }

    private void ImageModeCanvas_PointerPressed(object sender, PointerRoutedEventArgs e)
    {
        // Dragging starts only while zoomed and only with the left button. Auto-pan stops so the
        // user's drag wins. Capturing the pointer keeps move events arriving even outside the
        // canvas.
        if (ViewModel == null || ViewModel.ImageZoom <= MainDashboardViewModel.ImageZoomMin)
        {
            return;
        }
        PointerPoint point = e.GetCurrentPoint(ImageModeCanvas);
        if (!point.Properties.IsLeftButtonPressed)
        {
            return;
        }
        StopAutoPan();
        _imageModeIsDragging = true;
        _imageModeDragLastPos = point.Position;
        ImageModeCanvas.CapturePointer(e.Pointer);
        e.Handled = true;
    }

    private void ImageModeCanvas_PointerMoved(object sender, PointerRoutedEventArgs e)
    {
        if (!_imageModeIsDragging)
        {
            return;
        }
        Point position = e.GetCurrentPoint(ImageModeCanvas).Position;
        // The pointer delta is added one to one, so the image follows the pointer. Draw clamps the
        // result.
        _imageModePanX += position.X - _imageModeDragLastPos.X;
        _imageModePanY += position.Y - _imageModeDragLastPos.Y;
        _imageModeDragLastPos = position;
        ImageModeCanvas.Invalidate();
    }

    private void ImageModeCanvas_PointerReleased(object sender, PointerRoutedEventArgs e)
    {
        if (!_imageModeIsDragging)
        {
            return;
        }
        _imageModeIsDragging = false;
        ImageModeCanvas.ReleasePointerCapture(e.Pointer);
    }

    // Computa o alvo de pan para manter o highlight OCR dentro da zona de conforto.
    private void EnsureImageHighlightVisible()
    {
        // Uses the same fit, zoom and pan arithmetic as Draw, so its box position matches what is
        // on screen.
        if (ViewModel == null || _imageModeBitmap == null)
        {
            return;
        }
        if (!ViewModel.HasImageHighlight)
        {
            return;
        }

        WordBox box = ViewModel.CurrentImageHighlightBox;
        if (box.IsEmpty)
        {
            return;
        }

        double imgWidth = _imageModeBitmap.Bounds.Width;
        double imgHeight = _imageModeBitmap.Bounds.Height;
        double canvasWidth = ImageModeCanvas.Size.Width;
        double canvasHeight = ImageModeCanvas.Size.Height;
        if (imgWidth <= 0 || imgHeight <= 0 || canvasWidth <= 0 || canvasHeight <= 0)
        {
            return;
        }

        double fitScale = Math.Min(canvasWidth / imgWidth, canvasHeight / imgHeight);
        double zoom = Math.Clamp(ViewModel.ImageZoom, MainDashboardViewModel.ImageZoomMin, MainDashboardViewModel.ImageZoomMax);
        double scale = fitScale * zoom;
        double drawWidth = imgWidth * scale;
        double drawHeight = imgHeight * scale;
        bool overflowX = drawWidth > canvasWidth + 1;
        bool overflowY = drawHeight > canvasHeight + 1;
        // When the image fits on both axes, no pan can reveal more of it, so any running auto-pan
        // is stopped.
        if (!overflowX && !overflowY)
        {
            StopAutoPan();
            return;
        }

        double drawX = (canvasWidth - drawWidth) / 2 + _imageModePanX;
        double drawY = (canvasHeight - drawHeight) / 2 + _imageModePanY;
        double boxX = drawX + box.X * imgWidth * scale;
        double boxY = drawY + box.Y * imgHeight * scale;
        double boxWidth = box.Width * imgWidth * scale;
        double boxHeight = box.Height * imgHeight * scale;
        // The comfort zones are 18% of the width and 20% of the height from each edge, checked
        // only on axes that overflow. Example on a 1000 px canvas: the zone is 180, so a box at x
        // 100 moves the pan target by +80.
        double comfortX = canvasWidth * 0.18;
        double comfortY = canvasHeight * 0.2;

        double targetX = _imageModePanX;
        double targetY = _imageModePanY;
        if (overflowX)
        {
            if (boxX < comfortX)
            {
                targetX += comfortX - boxX;
            }
            else if (boxX + boxWidth > canvasWidth - comfortX)
            {
                targetX -= boxX + boxWidth - (canvasWidth - comfortX);
            }
        }
        if (overflowY)
        {
            if (boxY < comfortY)
            {
                targetY += comfortY - boxY;
            }
            else if (boxY + boxHeight > canvasHeight - comfortY)
            {
                targetY -= boxY + boxHeight - (canvasHeight - comfortY);
            }
        }

        // The target uses the same limits as ClampPan, so the animation never aims past the image
        // edges.
        double maxX = Math.Max(0, (drawWidth - canvasWidth) / 2);
        double maxY = Math.Max(0, (drawHeight - canvasHeight) / 2);
        targetX = Math.Clamp(targetX, -maxX, maxX);
        targetY = Math.Clamp(targetY, -maxY, maxY);
        // A target within half a pixel of the current pan needs no animation.
        if (Math.Abs(targetX - _imageModePanX) < 0.5 && Math.Abs(targetY - _imageModePanY) < 0.5)
        {
            return;
        }

        // The target is stored before StartAutoPan is called, so an animation that is already
        // running picks up the new target on its next frame.
        _autoPanTargetX = targetX;
        _autoPanTargetY = targetY;
        StartAutoPan();
    }

    private void StartAutoPan()
    {
        if (_autoPanRunning)
        {
            return;
        }
        _autoPanRunning = true;
        // Rendering fires once per frame, so AutoPanTick moves the pan a little on each frame.
        CompositionTarget.Rendering += AutoPanTick;
    }

    private void StopAutoPan()
    {
        if (!_autoPanRunning)
        {
            return;
        }
        _autoPanRunning = false;
        // Safe to call when idle: the flag check skips the unsubscribe.
        CompositionTarget.Rendering -= AutoPanTick;
    }

    private void AutoPanTick(object? sender, object e)
    {
        // Each frame closes 25% of the remaining gap. Example: a 100 px gap becomes 75, then
        // 56.25, and so on, and drops below 0.5 after 19 frames. The pan then snaps exactly onto
        // the target and the subscription ends.
        _imageModePanX += (_autoPanTargetX - _imageModePanX) * 0.25;
        _imageModePanY += (_autoPanTargetY - _imageModePanY) * 0.25;
        bool doneX = Math.Abs(_autoPanTargetX - _imageModePanX) < 0.5;
        bool doneY = Math.Abs(_autoPanTargetY - _imageModePanY) < 0.5;
        if (doneX && doneY)
        {
            _imageModePanX = _autoPanTargetX;
            _imageModePanY = _autoPanTargetY;
            StopAutoPan();
        }
        ImageModeCanvas?.Invalidate();
    }

    private void LocalizeButtonTts()
    {
        // Tag holds the text that OnButtonGotFocus speaks. The text-mode and image-mode copies of
        // a button share a resource key, so they speak the same words.
        BtnLineReading.Tag = _resourceLoader.GetString("Dashboard_Btn_LineReading_TTS");
        BtnGuideLine.Tag = _resourceLoader.GetString("Dashboard_Btn_GuideLine_TTS");
        BtnFocusCurtain.Tag = _resourceLoader.GetString("Dashboard_Btn_FocusCurtain_TTS");
        BtnContrast.Tag = _resourceLoader.GetString("Dashboard_Btn_Contrast_TTS");
        BtnMute.Tag = _resourceLoader.GetString("Dashboard_Btn_Mute_TTS");
        BtnFontDecrease.Tag = _resourceLoader.GetString("Dashboard_Btn_FontDecrease_TTS");
        BtnFontIncrease.Tag = _resourceLoader.GetString("Dashboard_Btn_FontIncrease_TTS");
        BtnAddPage.Tag = _resourceLoader.GetString("Dashboard_Btn_AddPage_TTS");
        BtnScan.Tag = _resourceLoader.GetString("Dashboard_Btn_Scan_TTS");
        BtnImport.Tag = _resourceLoader.GetString("Dashboard_Btn_Import_TTS");
        BtnDigitalLibraries.Tag = _resourceLoader.GetString("Dashboard_Btn_DigitalLibraries_TTS");
        BtnToggleView.Tag = _resourceLoader.GetString("Dashboard_Btn_ToggleView_TTS");
        BtnPrint.Tag = _resourceLoader.GetString("Dashboard_Btn_Print_TTS");
        BtnSave.Tag = _resourceLoader.GetString("Dashboard_Btn_Save_TTS");
        BtnShare.Tag = _resourceLoader.GetString("Dashboard_Btn_Share_TTS");
        BtnSettings.Tag = _resourceLoader.GetString("Dashboard_Btn_Settings_TTS");
        BtnGoBack.Tag = _resourceLoader.GetString("Dashboard_Btn_GoBack_TTS");
        BtnProfile.Tag = _resourceLoader.GetString("Dashboard_Btn_Profile_TTS");
        BtnClose.Tag = _resourceLoader.GetString("Dashboard_Btn_Close_TTS");

        ImgBtnAddPage.Tag = _resourceLoader.GetString("Dashboard_Btn_AddPage_TTS");
        ImgBtnScan.Tag = _resourceLoader.GetString("Dashboard_Btn_Scan_TTS");
        ImgBtnToggleView.Tag = _resourceLoader.GetString("Dashboard_Btn_ToggleView_TTS");
        ImgBtnPrint.Tag = _resourceLoader.GetString("Dashboard_Btn_Print_TTS");
        ImgBtnSave.Tag = _resourceLoader.GetString("Dashboard_Btn_Save_TTS");
        ImgBtnShare.Tag = _resourceLoader.GetString("Dashboard_Btn_Share_TTS");
        ImgBtnSettings.Tag = _resourceLoader.GetString("Dashboard_Btn_Settings_TTS");
        ImgBtnGoBack.Tag = _resourceLoader.GetString("Dashboard_Btn_GoBack_TTS");
        ImgBtnProfile.Tag = _resourceLoader.GetString("Dashboard_Btn_Profile_TTS");
        ImgBtnClose.Tag = _resourceLoader.GetString("Dashboard_Btn_Close_TTS");
        ImgBtnContrast.Tag = _resourceLoader.GetString("Dashboard_Btn_Contrast_TTS");
        ImgBtnMute.Tag = _resourceLoader.GetString("Dashboard_Btn_Mute_TTS");
        ImgBtnGuideLine.Tag = _resourceLoader.GetString("Dashboard_Btn_GuideLine_TTS");
        ImgBtnFontDecrease.Tag = _resourceLoader.GetString("Dashboard_Btn_FontDecrease_TTS");
        ImgBtnFocusCurtain.Tag = _resourceLoader.GetString("Dashboard_Btn_FocusCurtain_TTS");
        ImgBtnFontIncrease.Tag = _resourceLoader.GetString("Dashboard_Btn_FontIncrease_TTS");
        ImageModeLeftToggleButton.Tag = _resourceLoader.GetString("Dashboard_Btn_ImgLeftToggle_TTS");
        ImageModeRightToggleButton.Tag = _resourceLoader.GetString("Dashboard_Btn_ImgRightToggle_TTS");
        ImgBtnPrevPage.Tag = _resourceLoader.GetString("Dashboard_Btn_PrevPage_TTS");
        ImgBtnNextPage.Tag = _resourceLoader.GetString("Dashboard_Btn_NextPage_TTS");

        FirstAddButton.Tag = _resourceLoader.GetString("Dashboard_Modal_AddPageScan_TTS");
        BtnAddPageImport.Tag = _resourceLoader.GetString("Dashboard_Modal_AddPageImport_TTS");
        FirstPrintButton.Tag = _resourceLoader.GetString("Dashboard_Modal_PrintInk_TTS");
        BtnPrintBraille.Tag = _resourceLoader.GetString("Dashboard_Modal_PrintBraille_TTS");
        BtnPrinterSelectCancel.Tag = _resourceLoader.GetString("Dashboard_Modal_PrinterSelect_Cancel_TTS");
        BtnPrinterSelectConfirm.Tag = _resourceLoader.GetString("Dashboard_Modal_PrinterSelect_Confirm_TTS");
        FirstSaveButton.Tag = _resourceLoader.GetString("Dashboard_Modal_ExportTxt_TTS");
        BtnExportPdf.Tag = _resourceLoader.GetString("Dashboard_Modal_ExportPdf_TTS");
        BtnExportAudio.Tag = _resourceLoader.GetString("Dashboard_Modal_ExportAudio_TTS");
        FirstShareButton.Tag = _resourceLoader.GetString("Dashboard_Modal_ShareTxt_TTS");
        BtnSharePdf.Tag = _resourceLoader.GetString("Dashboard_Modal_SharePdf_TTS");
        BtnShareAudio.Tag = _resourceLoader.GetString("Dashboard_Modal_ShareAudio_TTS");
        FirstNewScanButton.Tag = _resourceLoader.GetString("Dashboard_Modal_NewScan_Cancel_TTS");
        BtnNewScanSave.Tag = _resourceLoader.GetString("Dashboard_Modal_NewScan_Save_TTS");
        BtnNewScanConfirm.Tag = _resourceLoader.GetString("Dashboard_Modal_NewScan_Confirm_TTS");
        FirstNewImportButton.Tag = _resourceLoader.GetString("Dashboard_Modal_NewImport_Cancel_TTS");
        BtnNewImportSave.Tag = _resourceLoader.GetString("Dashboard_Modal_NewImport_Save_TTS");
        BtnNewImportConfirm.Tag = _resourceLoader.GetString("Dashboard_Modal_NewImport_Confirm_TTS");
        FirstChangeProfileButton.Tag = _resourceLoader.GetString("Dashboard_Modal_ChangeProfile_Cancel_TTS");
        BtnChangeProfileConfirm.Tag = _resourceLoader.GetString("Dashboard_Modal_ChangeProfile_Confirm_TTS");

        // The four back buttons speak the same text as the new-scan cancel button. It is fetched
        // once and assigned to all four.
        string backTts = _resourceLoader.GetString("Dashboard_Modal_NewScan_Cancel_TTS");
        BtnAddPageBack.Tag = backTts;
        BtnPrintBack.Tag = backTts;
        BtnShareBack.Tag = backTts;
        BtnSaveBack.Tag = backTts;
    }

    private void LocalizeButtonTooltips()
    {
        // Tooltips reuse the button groups from the Tag pass. The save buttons of the new-scan and
        // new-import modals share one key.
        SetLocalizedToolTip(BtnLineReading, "Dashboard_Btn_LineReading_Tooltip");
        SetLocalizedToolTip(BtnGuideLine, "Dashboard_Btn_GuideLine_Tooltip");
        SetLocalizedToolTip(BtnFocusCurtain, "Dashboard_Btn_FocusCurtain_Tooltip");
        SetLocalizedToolTip(BtnContrast, "Dashboard_Btn_Contrast_Tooltip");
        SetLocalizedToolTip(BtnMute, "Dashboard_Btn_Mute_Tooltip");
        SetLocalizedToolTip(BtnFontDecrease, "Dashboard_Btn_FontDecrease_Tooltip");
        SetLocalizedToolTip(BtnFontIncrease, "Dashboard_Btn_FontIncrease_Tooltip");
        SetLocalizedToolTip(BtnAddPage, "Dashboard_Btn_AddPage_Tooltip");
        SetLocalizedToolTip(BtnScan, "Dashboard_Btn_Scan_Tooltip");
        SetLocalizedToolTip(BtnImport, "Dashboard_Btn_Import_Tooltip");
        SetLocalizedToolTip(BtnDigitalLibraries, "Dashboard_Btn_DigitalLibraries_Tooltip");
        SetLocalizedToolTip(BtnToggleView, "Dashboard_Btn_ToggleView_Tooltip");
        SetLocalizedToolTip(BtnPrint, "Dashboard_Btn_Print_Tooltip");
        SetLocalizedToolTip(BtnSave, "Dashboard_Btn_Save_Tooltip");
        SetLocalizedToolTip(BtnShare, "Dashboard_Btn_Share_Tooltip");
        SetLocalizedToolTip(BtnSettings, "Dashboard_Btn_Settings_Tooltip");
        SetLocalizedToolTip(BtnGoBack, "Dashboard_Btn_GoBack_Tooltip");
        SetLocalizedToolTip(BtnProfile, "Dashboard_Btn_Profile_Tooltip");
        SetLocalizedToolTip(BtnClose, "Dashboard_Btn_Close_Tooltip");
        SetLocalizedToolTip(BtnTextPrevPage, "Dashboard_Btn_PrevPage_Tooltip");
        SetLocalizedToolTip(BtnTextNextPage, "Dashboard_Btn_NextPage_Tooltip");

        SetLocalizedToolTip(ImgBtnAddPage, "Dashboard_Btn_AddPage_Tooltip");
        SetLocalizedToolTip(ImgBtnScan, "Dashboard_Btn_Scan_Tooltip");
        SetLocalizedToolTip(ImgBtnToggleView, "Dashboard_Btn_ToggleView_Tooltip");
        SetLocalizedToolTip(ImgBtnPrint, "Dashboard_Btn_Print_Tooltip");
        SetLocalizedToolTip(ImgBtnSave, "Dashboard_Btn_Save_Tooltip");
        SetLocalizedToolTip(ImgBtnShare, "Dashboard_Btn_Share_Tooltip");
        SetLocalizedToolTip(ImgBtnSettings, "Dashboard_Btn_Settings_Tooltip");
        SetLocalizedToolTip(ImgBtnGoBack, "Dashboard_Btn_GoBack_Tooltip");
        SetLocalizedToolTip(ImgBtnProfile, "Dashboard_Btn_Profile_Tooltip");
        SetLocalizedToolTip(ImgBtnClose, "Dashboard_Btn_Close_Tooltip");
        SetLocalizedToolTip(ImgBtnContrast, "Dashboard_Btn_Contrast_Tooltip");
        SetLocalizedToolTip(ImgBtnMute, "Dashboard_Btn_Mute_Tooltip");
        SetLocalizedToolTip(ImgBtnGuideLine, "Dashboard_Btn_GuideLine_Tooltip");
        SetLocalizedToolTip(ImgBtnFontDecrease, "Dashboard_Btn_FontDecrease_Tooltip");
        SetLocalizedToolTip(ImgBtnFocusCurtain, "Dashboard_Btn_FocusCurtain_Tooltip");
        SetLocalizedToolTip(ImgBtnFontIncrease, "Dashboard_Btn_FontIncrease_Tooltip");
        SetLocalizedToolTip(ImageModeLeftToggleButton, "Dashboard_Btn_ImgLeftToggle_Tooltip");
        SetLocalizedToolTip(ImageModeRightToggleButton, "Dashboard_Btn_ImgRightToggle_Tooltip");
        SetLocalizedToolTip(ImgBtnPrevPage, "Dashboard_Btn_PrevPage_Tooltip");
        SetLocalizedToolTip(ImgBtnNextPage, "Dashboard_Btn_NextPage_Tooltip");

        SetLocalizedToolTip(FirstAddButton, "Dashboard_Modal_AddPageScan_Tooltip");
        SetLocalizedToolTip(BtnAddPageImport, "Dashboard_Modal_AddPageImport_Tooltip");
        SetLocalizedToolTip(FirstPrintButton, "Dashboard_Modal_PrintInk_Tooltip");
        SetLocalizedToolTip(BtnPrintBraille, "Dashboard_Modal_PrintBraille_Tooltip");
        SetLocalizedToolTip(BtnPrinterSelectCancel, "Dashboard_Modal_PrinterSelect_Cancel_Tooltip");
        SetLocalizedToolTip(BtnPrinterSelectConfirm, "Dashboard_Modal_PrinterSelect_Confirm_Tooltip");
        SetLocalizedToolTip(FirstSaveButton, "Dashboard_Modal_ExportTxt_Tooltip");
        SetLocalizedToolTip(BtnExportPdf, "Dashboard_Modal_ExportPdf_Tooltip");
        SetLocalizedToolTip(BtnExportAudio, "Dashboard_Modal_ExportAudio_Tooltip");
        SetLocalizedToolTip(FirstShareButton, "Dashboard_Modal_ShareTxt_Tooltip");
        SetLocalizedToolTip(BtnSharePdf, "Dashboard_Modal_SharePdf_Tooltip");
        SetLocalizedToolTip(BtnShareAudio, "Dashboard_Modal_ShareAudio_Tooltip");
        SetLocalizedToolTip(BtnNewScanSave, "Dashboard_Modal_NewDoc_Save_Tooltip");
        SetLocalizedToolTip(BtnNewScanConfirm, "Dashboard_Modal_NewScan_Confirm_Tooltip");
        SetLocalizedToolTip(BtnNewImportSave, "Dashboard_Modal_NewDoc_Save_Tooltip");
        SetLocalizedToolTip(BtnNewImportConfirm, "Dashboard_Modal_NewImport_Confirm_Tooltip");
        SetLocalizedToolTip(BtnChangeProfileConfirm, "Dashboard_Modal_ChangeProfile_Confirm_Tooltip");
        SetLocalizedToolTip(FirstNewScanButton, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(FirstNewImportButton, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(FirstChangeProfileButton, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(BtnAddPageBack, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(BtnPrintBack, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(BtnShareBack, "Dashboard_Modal_Back_Tooltip");
        SetLocalizedToolTip(BtnSaveBack, "Dashboard_Modal_Back_Tooltip");
    }

    private void SetLocalizedToolTip(DependencyObject btn, string key)
    {
        // The localized string itself becomes the tooltip content.
        ToolTipService.SetToolTip(btn, _resourceLoader.GetString(key));
    }

    private async void OnButtonGotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is not Control control)
        {
            return;
        }
        // A running screen reader already speaks focus changes, so the page's own speech stays
        // quiet.
        if (_accessibility.IsScreenReaderActive)
        {
            return;
        }

        // Focus set from code is silent unless a modal announcement is waiting to be prefixed to
        // it.
        bool userFocus = control.FocusState == FocusState.Keyboard || control.FocusState == FocusState.Pointer;
        bool hasPrefix = !string.IsNullOrEmpty(_pendingAnnouncementPrefix);
        if (!userFocus && !hasPrefix)
        {
            return;
        }

        string text;
        if (control.Tag is string tag)
        {
            text = tag;
        }
        else if (control.DataContext is UserProfile profile)
        {
            // Profile items have no Tag, so their text comes from a format string filled with the
            // profile name.
            text = string.Format(_resourceLoader.GetString("Dashboard_Profile_Item_TTS"), profile.Name);
        }
        else
        {
            return;
        }

        if (string.IsNullOrEmpty(text))
        {
            return;
        }

        if (hasPrefix)
        {
            // The modal announcement is spoken together with the first focused button and then
            // cleared, so only one focus change carries it.
            text = _pendingAnnouncementPrefix + " " + text;
            _pendingAnnouncementPrefix = string.Empty;
        }

        // The control-type suffix is appended after the prefix, so it follows the button text.
        text = ControlTypeAbbreviation.Append(text, control);
        await _ttsService.SpeakAsync(text, true, null, 0);
    }

    private async void OnAiToggleGotFocus(object sender, RoutedEventArgs e)
    {
        if (sender is not ToggleSwitch toggle)
        {
            return;
        }
        if (_accessibility.IsScreenReaderActive)
        {
            return;
        }
        if (toggle.FocusState != FocusState.Keyboard && toggle.FocusState != FocusState.Pointer)
        {
            return;
        }

        // The spoken state and the suggested action are opposites: a switch that is on invites the
        // user to turn it off.
        string state = toggle.IsOn ? "ligada" : "desligada";
        string action = toggle.IsOn ? "desligar" : "ligar";
        string text = $"Funcionalidade inteligência artificial {state}. Carregue para {action}.";
        await _ttsService.SpeakAsync(text, true, null, 0);
    }

    private void OnAiToggleKeyDown(object sender, KeyRoutedEventArgs e)
    {
        if (sender is not ToggleSwitch toggle)
        {
            return;
        }
        // Enter flips the switch and is marked handled, so the key does not also reach the page
        // handlers.
        if (e.Key == VirtualKey.Enter)
        {
            toggle.IsOn = !toggle.IsOn;
            e.Handled = true;
        }
    }

    private void OpenModalWithAnnouncement(string openTtsKey, Control firstFocusable)
    {
        // The invoker is captured only when none is stored, so a modal opened from another modal
        // still returns focus to the original button.
        if (_modalInvoker == null)
        {
            _modalInvoker = FocusManager.GetFocusedElement(XamlRoot) as Control;
        }

        // The same text becomes the pending announcement and the modal root's automation name.
        _pendingAnnouncementPrefix = _resourceLoader.GetString(openTtsKey) ?? string.Empty;

        FrameworkElement? modalRoot = FindModalRoot(firstFocusable);
        if (modalRoot != null && !string.IsNullOrEmpty(_pendingAnnouncementPrefix))
        {
            AutomationProperties.SetName(modalRoot, _pendingAnnouncementPrefix);
        }

        // The background is hidden from assistive technology before focus moves into the modal.
        UpdateBackgroundAccessibility();
        TryFocusModalControl(firstFocusable, 0);
    }

    private static FrameworkElement? FindModalRoot(DependencyObject? node)
    {
        // Climbs the visual tree from the given element to the first FrameworkElement whose Name
        // starts with "Modal". It returns null if there is none.
        for (; node != null; node = VisualTreeHelper.GetParent(node))
        {
            if (node is FrameworkElement element && element.Name != null && element.Name.StartsWith("Modal", StringComparison.Ordinal))
            {
                return element;
            }
        }
        return null;
    }

    // Com um modal aberto, o conteúdo de fundo deixa de ser exposto aos leitores de ecrã.
    private void UpdateBackgroundAccessibility()
    {
        // Raw removes the background containers from the content and control views that screen
        // readers use. Errors while setting it are swallowed.
        AccessibilityView view = AnyModalOpen() ? AccessibilityView.Raw : AccessibilityView.Content;
        try
        {
            AutomationProperties.SetAccessibilityView(MainContentContainer, view);
            AutomationProperties.SetAccessibilityView(ImageModeContainer, view);
        }
        catch
        {
        }
    }

    private void AnnounceModalToScreenReader(Control focused)
    {
        if (_accessibility == null || !_accessibility.IsScreenReaderActive)
        {
            return;
        }
        if (string.IsNullOrEmpty(_pendingAnnouncementPrefix))
        {
            return;
        }

        // The prefix is cleared before the notification is raised, so it is consumed even if
        // raising fails. ImportantAll asks the screen reader to speak the whole text.
        string announcement = _pendingAnnouncementPrefix;
        _pendingAnnouncementPrefix = string.Empty;
        try
        {
            AutomationPeer? peer = FrameworkElementAutomationPeer.FromElement(focused) ?? FrameworkElementAutomationPeer.CreatePeerForElement(focused);
            peer?.RaiseNotificationEvent(AutomationNotificationKind.Other, AutomationNotificationProcessing.ImportantAll, announcement, "ZendeRioModalOpen");
        }
        catch
        {
        }
    }

    private void TryFocusModalControl(Control target, int attempt)
    {
        // Attempts 0 through 3 allow up to four tries. The first runs at Normal priority and the
        // later ones at Low, which gives layout time to make the control focusable.
        if (target == null || attempt > 3)
        {
            return;
        }

        DispatcherQueuePriority priority = attempt == 0 ? DispatcherQueuePriority.Normal : DispatcherQueuePriority.Low;
        DispatcherQueue.TryEnqueue(priority, () =>
        {
            // If every modal closed before this ran, focus is not pulled back into one.
            if (!AnyModalOpen())
            {
                return;
            }
            if (target.Focus(FocusState.Keyboard))
            {
                AnnounceModalToScreenReader(target);
                return;
            }
            TryFocusModalControl(target, attempt + 1);
        });
    }

    private void RestoreFocusIfAllModalsClosed()
    {
        // Low priority lets a close-and-open pair from the same action settle first. If another
        // modal is still open, the stored invoker is kept for later.
        DispatcherQueue.TryEnqueue(DispatcherQueuePriority.Low, () =>
        {
            if (AnyModalOpen())
            {
                return;
            }
            UpdateBackgroundAccessibility();
            if (_modalInvoker == null)
            {
                return;
            }
            Control invoker = _modalInvoker;
            _modalInvoker = null;
            invoker.Focus(FocusState.Keyboard);
        });
    }

    /// <summary>
    /// Focus wraps around. Example with three stops: forward from 2 goes to 0, and backward from 0
    /// goes to 2. Focus outside the modal moves to the first stop, or the last one when going
    /// backward.
    /// </summary>
    private void MoveFocusInsideModal(DependencyObject modalRoot, bool forward)
    {
        var stops = new List<Control>();
        CollectTabStops(modalRoot, stops);
        if (stops.Count == 0)
        {
            return;
        }

        var focused = FocusManager.GetFocusedElement(XamlRoot) as Control;
        int current = focused == null ? -1 : stops.IndexOf(focused);
        int next;
        if (current < 0)
        {
            next = forward ? 0 : stops.Count - 1;
        }
        else if (forward)
        {
            next = (current + 1) % stops.Count;
        }
        else
        {
            next = (current - 1 + stops.Count) % stops.Count;
        }
        stops[next].Focus(FocusState.Keyboard);
    }

    /// <summary>
    /// Collapsed subtrees are skipped. An enabled tab-stop control is added without searching its
    /// children. Other elements, including disabled or non-tab-stop controls, are searched further.
    /// </summary>
    private static void CollectTabStops(DependencyObject root, List<Control> stops)
    {
        int count = VisualTreeHelper.GetChildrenCount(root);
        for (int i = 0; i < count; i++)
        {
            DependencyObject child = VisualTreeHelper.GetChild(root, i);
            if (child is UIElement element && element.Visibility == Visibility.Collapsed)
            {
                continue;
            }
            if (child is Control control && control.IsTabStop && control.IsEnabled)
            {
                stops.Add(control);
            }
            else
            {
                CollectTabStops(child, stops);
            }
        }
    }

    /// <summary>
    /// Returns the modal whose controls trap Tab, checked in the same order that Escape uses.
    /// </summary>
    private Grid? CurrentModalRoot()
    {
        if (ViewModel == null)
        {
            return null;
        }
        if (ViewModel.IsPrinterSelectModalVisible)
        {
            return ModalPrinterSelect;
        }
        if (ViewModel.IsAddPageModalVisible)
        {
            return ModalAddPage;
        }
        if (ViewModel.IsPrintModalVisible)
        {
            return ModalPrint;
        }
        if (ViewModel.IsSaveModalVisible)
        {
            return ModalSave;
        }
        if (ViewModel.IsShareModalVisible)
        {
            return ModalShare;
        }
        if (ViewModel.IsNewScanConfirmModalVisible)
        {
            return ModalNewScan;
        }
        if (ViewModel.IsNewImportConfirmModalVisible)
        {
            return ModalNewImport;
        }
        if (ViewModel.IsChangeProfileConfirmModalVisible)
        {
            return ModalChangeProfile;
        }
        return null;
    }

    private bool AnyModalOpen()
    {
        // True if any of the eight modal flags is set. False when there is no view model.
        return ViewModel != null && (ViewModel.IsAddPageModalVisible || ViewModel.IsPrintModalVisible || ViewModel.IsPrinterSelectModalVisible ||
            ViewModel.IsSaveModalVisible || ViewModel.IsShareModalVisible || ViewModel.IsNewScanConfirmModalVisible ||
            ViewModel.IsNewImportConfirmModalVisible || ViewModel.IsChangeProfileConfirmModalVisible);
    }

    private async void PrinterListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count == 0)
        {
            return;
        }
        // Only the first newly selected item is spoken, and only if it is a non-empty printer
        // name.
        if (e.AddedItems[0] is not string printerName || string.IsNullOrEmpty(printerName))
        {
            return;
        }
        if (_accessibility.IsScreenReaderActive)
        {
            return;
        }

        string format = _resourceLoader.GetString("Dashboard_Modal_PrinterSelect_Item_TTS");
        if (string.IsNullOrEmpty(format))
        {
            return;
        }
        // The localized format receives the printer name as {0}.
        await _ttsService.SpeakAsync(string.Format(format, printerName), true, null, 0);
    }

    private void ImageModeCanvas_PointerWheelChanged(object sender, PointerRoutedEventArgs e)
    {
        if (ViewModel == null)
        {
            return;
        }
        if (!IsKeyDown(VirtualKey.Control))
        {
            return;
        }

        // Ctrl+wheel over the image changes the font size, one step per event whatever the size of
        // the wheel delta. Without Ctrl the wheel event is left unhandled.
        int delta = e.GetCurrentPoint(ImageModeCanvas).Properties.MouseWheelDelta;
        if (delta == 0)
        {
            return;
        }
        if (delta > 0)
        {
            ViewModel.IncreaseFontSizeCommand.Execute(null);
        }
        else
        {
            ViewModel.DecreaseFontSizeCommand.Execute(null);
        }
        e.Handled = true;
    }
}
