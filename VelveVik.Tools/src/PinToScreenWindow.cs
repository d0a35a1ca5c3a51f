/*
 * Shows one pinned image in an undecorated window whose content is nested as _shadow, then
 * _border, then _image, and whose size follows the image through SizeToContent. ApplyOptions maps
 * the shared options onto those three controls, SetScale and SetOpacity keep the current
 * percentages within their ranges, and Place positions the window once it has opened. The drag,
 * wheel, double-click and Escape handlers call into the same setters. The context menu reopens the
 * options dialog and, when it returns true, reapplies the options and resets scale and opacity.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using System;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>
/// A pinned image: a borderless window showing only the image, dragged to move; the wheel scales it,
/// Ctrl+wheel changes its opacity, a double-click minimizes it to a preview; the context menu copies it,
/// edits the options, resets or closes.
/// </summary>
public class PinToScreenWindow : Window
{
    private readonly PinToScreenSource _source;
    private readonly PinToScreenOptions _options;
    private readonly PinToScreenServices _services;
    private readonly Image _image = new();
    private readonly Border _border = new();
    // Draws the shadow around the border, whose clip to its rounded corners would cut the shadow off.
    private readonly Border _shadow = new();
    /// <summary>
    /// Current zoom as a percent of the image's pixel size, kept within 10 to 1000 by SetScale.
    /// </summary>
    private int _scale;
    /// <summary>
    /// Window opacity in percent, kept within 10 to 100 by SetOpacity.
    /// </summary>
    private int _opacity;
    /// <summary>
    /// While true the image is drawn at MinimizeSize instead of at _scale; _scale is kept so the
    /// switch back restores it.
    /// </summary>
    private bool _minimized;

    public PinToScreenWindow(PinToScreenSource source, PinToScreenOptions options, PinToScreenServices services)
    {
        _source = source;
        _options = options;
        _services = services;
        Title = Strings.PinToScreenWindow_Pinned_image;
        WindowDecorations = WindowDecorations.None;
        CanResize = false;
        ShowInTaskbar = true;
        SizeToContent = SizeToContent.WidthAndHeight;
        // The shadow is drawn in a margin around the image, where the window lets the screen show through.
        TransparencyLevelHint = [WindowTransparencyLevel.Transparent];
        _image.Source = source.Image;
        _image.Stretch = Stretch.Fill;
        _border.Child = _image;
        _shadow.Child = _border;
        Content = _shadow;
        ContextMenu = CreateContextMenu();
        // Both run before the window opens, so the first layout already has the margin, the border
        // and the scaled image size.
        ApplyOptions();
        ResetScaleAndOpacity();
        // Placement waits for Opened, when the window is on a screen that can be looked up.
        Opened += (_, _) => Place();
    }

    public int ScalePercent => _scale;

    public int OpacityPercent => _opacity;

    private ContextMenu CreateContextMenu()
    {
        MenuItem Item(string header, Action action)
        {
            MenuItem item = new() { Header = header };
            item.Click += (_, _) => action();
            return item;
        }

        return new ContextMenu
        {
            ItemsSource = new[]
            {
                Item(Strings.PinToScreenWindow_Copy_image, () => _services.CopyImage(_source)),
                Item(Strings.PinToScreenWindow_Options, async () =>
                {
                    // The dialog edits the same options object; on true the window reapplies it,
                    // which also discards any scale and opacity changed with the wheel.
                    if (await new PinToScreenOptionsWindow(_options).ShowDialog<bool>(this))
                    {
                        ApplyOptions();
                        ResetScaleAndOpacity();
                    }
                }),
                Item(Strings.PinToScreenWindow_Reset_scale_and_opacity, ResetScaleAndOpacity),
                Item(Strings.PinToScreenWindow_Close, Close)
            }
        };
    }

    private void ApplyOptions()
    {
        Topmost = _options.TopMost;
        // With a shadow the window itself is transparent so its 10-pixel margin shows the screen;
        // without one the window and the border share the background colour.
        Background = _options.Shadow ? Brushes.Transparent : new SolidColorBrush(_options.BackgroundColor);
        _border.Background = new SolidColorBrush(_options.BackgroundColor);
        _shadow.Margin = new Thickness(_options.Shadow ? 10 : 0);
        _shadow.BoxShadow = _options.Shadow ? new BoxShadows(new BoxShadow { Blur = 10, Color = Color.FromArgb(120, 0, 0, 0) }) : default;
        _border.BorderThickness = new Thickness(_options.Border ? _options.BorderSize : 0);
        _border.BorderBrush = new SolidColorBrush(_options.BorderColor);
        // Both get the same radius so the shadow follows the rounded corners.
        _border.CornerRadius = _shadow.CornerRadius = new CornerRadius(_options.Border ? 6 : 0);
        // Clipping keeps the image inside the border's rounded corners.
        _border.ClipToBounds = true;
        RenderOptions.SetBitmapInterpolationMode(_image, _options.HighQualityScaling ? BitmapInterpolationMode.HighQuality : BitmapInterpolationMode.None);
    }

    private void ResetScaleAndOpacity()
    {
        SetScale(_options.InitialScale);
        SetOpacity(_options.InitialOpacity);
    }

    public void SetScale(int percent)
    {
        // Image Width and Height are NaN before the first SetScale, and the check below uses that
        // to skip moving the window on the constructor's call.
        Size before = new(_image.Width, _image.Height);
        _scale = Math.Clamp(percent, 10, 1000);
        PixelSize size = _source.Image.PixelSize;
        // E.g. a 400-pixel-wide image at 150 percent gets width 600; Math.Max lifts a 5-pixel
        // image at 10 percent from 0.5 to 1.
        _image.Width = _minimized ? _options.MinimizeSize.Width : Math.Max(1, size.Width * _scale / 100.0);
        _image.Height = _minimized ? _options.MinimizeSize.Height : Math.Max(1, size.Height * _scale / 100.0);
        if (_options.KeepCenterLocation && IsVisible && !double.IsNaN(before.Width))
        {
            // Moves by half the size change so the centre stays put: growing from 600 to 660 wide
            // moves the window 30 to the left.
            Position += new PixelPoint((int)((before.Width - _image.Width) / 2), (int)((before.Height - _image.Height) / 2));
        }
    }

    public void SetOpacity(int percent)
    {
        _opacity = Math.Clamp(percent, 10, 100);
        // Opacity applies to the whole window, shadow included.
        Opacity = _opacity / 100.0;
    }

    /// <summary>At the captured position, else at the configured corner of the screen's working area.</summary>
    private void Place()
    {
        // A captured source goes back exactly where it was taken, ignoring placement and offset.
        if (_source.Location is { } location)
        {
            Position = location;
            return;
        }

        if (Screens.ScreenFromWindow(this) is not { } screen)
        {
            // With no screen found the window stays where the platform put it.
            return;
        }

        PixelRect area = screen.WorkingArea;
        // Opened comes before size-to-content has run, so the size is the one the content asks for.
        _shadow.Measure(Size.Infinity);
        PixelSize size = PixelSize.FromSize(_shadow.DesiredSize, screen.Scaling);
        // The placement value splits into a 3x3 grid: e.g. 8 gives column 2 and row 2, the bottom
        // right.
        int column = (int)_options.Placement % 3, row = (int)_options.Placement / 3, offset = _options.PlacementOffset;
        // E.g. a working area at X 0 and 1920 wide, a window 420 wide and offset 10 in column 2
        // give x = 1920 - 420 - 10 = 1490; the centre column ignores the offset.
        int x = column switch { 0 => area.X + offset, 1 => area.X + (area.Width - size.Width) / 2, _ => area.Right - size.Width - offset };
        int y = row switch { 0 => area.Y + offset, 1 => area.Y + (area.Height - size.Height) / 2, _ => area.Bottom - size.Height - offset };
        Position = new PixelPoint(x, y);
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        // Only the left button drags, which leaves the right button free for the context menu.
        if (e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
        {
            BeginMoveDrag(e);
        }
    }

    protected override void OnDoubleTapped(TappedEventArgs e)
    {
        base.OnDoubleTapped(e);
        // Switches between the image at its scale and a preview of the minimized size.
        _minimized = !_minimized;
        // Uniform keeps the aspect ratio inside the fixed preview box, while Fill matches the
        // scaled size exactly.
        _image.Stretch = _minimized ? Stretch.Uniform : Stretch.Fill;
        // Reapplying the current scale recomputes the size for the new state; with
        // KeepCenterLocation the window also stays centred across the switch.
        SetScale(_scale);
    }

    protected override void OnPointerWheelChanged(PointerWheelEventArgs e)
    {
        base.OnPointerWheelChanged(e);
        // Only the sign counts, so each wheel event moves one step whatever its delta: e.g. scale
        // 100 with step 10 becomes 110, then is clamped.
        int direction = Math.Sign(e.Delta.Y);
        if (e.KeyModifiers.HasFlag(KeyModifiers.Control))
        {
            SetOpacity(_opacity + direction * _options.OpacityStep);
        }
        else
        {
            SetScale(_scale + direction * _options.ScaleStep);
        }

        // Marks the wheel event as used so it goes no further.
        e.Handled = true;
    }

    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);
        if (e.Key == Key.Escape)
        {
            Close();
        }
    }
}
