/*
 * Plays a looping preview of the editor's current sprite on a checkered backdrop, at a fixed zoom
 * or one fitted to the panel. Refresh rebuilds the frame-index sequence and then either shows the
 * active frame (when paused or with fewer than two frames) or shows the current sequence entry and
 * starts the timer. Each Tick advances through the sequence and sets the next interval from the
 * shown frame's duration. Show renders through Compositor.Flatten and skips the work when the
 * sprite, frame and version all match what is on screen, while Layout sizes the image from the
 * zoom setting and the panel bounds.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using VelveVik.Icons;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Panels;

/// <summary>The animation preview panel.</summary>
public sealed class PreviewPanel : EditorPanel
{
    private readonly Image _image;
    private readonly Border _frame;
    private readonly DispatcherTimer _timer = new();
    private readonly Button _play;
    private readonly TextBlock _info;
    private List<int> _sequence = new();
    private int _index;
    /// <summary>
    /// Both start at -1, which no real frame or version is expected to match, so the first Show
    /// always renders.
    /// </summary>
    private int _frameShown = -1;
    private int _versionShown = -1;
    private bool _paused;
    /// <summary>
    /// Passed back into Ui.ToBitmap on every render so it can be used as the target for the next
    /// frame.
    /// </summary>
    private WriteableBitmap? _bitmap;
    private Sprite? _spriteShown;

    public PreviewPanel(PixelEditorWindow editor) : base(editor)
    {
        _image = new Image { Stretch = Stretch.None, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top };
        _frame = new Border { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, ClipToBounds = true };
        RenderOptions.SetBitmapInterpolationMode(_image, BitmapInterpolationMode.None);
        _frame.Child = _image;
        _frame.Background = Ui.Checker(0xFF8C8C8Cu, 0xFFA6A6A6u, 4);
        _timer.Tick += (_, _) => Tick();

        _play = Ui.IconButton("pixel-editor/pause", Strings.Preview_PlayPause, () => { _paused = !_paused; Refresh(); }, 16);
        var zoom = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 1 };
        zoom.Children.Add(_play);
        zoom.Children.Add(Ui.IconButton("pixel-editor/zoom-out", Strings.Command_ZoomOut, () => Zoom(-1), 16));
        zoom.Children.Add(Ui.IconButton("pixel-editor/zoom-in", Strings.Command_ZoomIn, () => Zoom(1), 16));
        _info = new TextBlock { Classes = { "dim" }, FontSize = 11 };
        _info.VerticalAlignment = VerticalAlignment.Center;
        _info.Margin = new Thickness(6, 0);
        var footer = new DockPanel { Height = 26, Background = Ui.Deep };
        DockPanel.SetDock(zoom, Dock.Right);
        footer.Children.Add(zoom);
        footer.Children.Add(_info);

        var stack = new DockPanel();
        DockPanel.SetDock(footer, Dock.Bottom);
        stack.Children.Add(footer);
        stack.Children.Add(new Border { Background = new SolidColorBrush(Color.FromRgb(40, 40, 40)), Child = _frame, ClipToBounds = true });
        Content = stack;

        SizeChanged += (_, _) => Layout();
    }

    public override string Id => "preview";
    public override string Title => Strings.Panel_Preview;
    public void Stop() => _timer.Stop();

    private void Zoom(int direction)
    {
        // A zoom of 0 selects fit mode in Layout, and 1 to 16 are fixed integer scales.
        Editor.Settings.PreviewZoom = Math.Clamp(Editor.Settings.PreviewZoom + direction, 0, 16);
        Layout();
    }

    private void Layout()
    {
        var sprite = Sprite;
        if (sprite == null) return;
        // Example: a 32x32 sprite in a 140x200 panel gives min(128/32, 162/32) = min(4, 5.06) = 4.
        var fit = Math.Min((Bounds.Width - 12) / sprite.Width, (Bounds.Height - 38) / sprite.Height);
        // A fit of 1 or more is floored to a whole scale so pixels stay square, and a fit below 1
        // is used as is but never drops under 0.05.
        var zoom = Editor.Settings.PreviewZoom > 0 ? Editor.Settings.PreviewZoom
            : fit >= 1 ? Math.Floor(fit) : Math.Max(0.05, fit);
        _image.Width = sprite.Width * zoom;
        _image.Height = sprite.Height * zoom;
        // Fill makes the image scale to the Width and Height set above, and nearest-neighbour
        // interpolation keeps the pixels sharp.
        _image.Stretch = Stretch.Fill;
        _frame.Width = _image.Width;
        _frame.Height = _image.Height;
        _info.Text = Editor.Settings.PreviewZoom > 0 ? $"{zoom * 100:0}%"
            : string.Format(Strings.Preview_Fit, $"{zoom * 100:0}%");
    }

    public override void Refresh()
    {
        var sprite = Sprite;
        _frame.IsVisible = sprite != null;
        ((IconView)_play.Content!).Icon = _paused ? "pixel-editor/play" : "pixel-editor/pause";
        if (sprite == null)
        {
            _timer.Stop();
            _info.Text = string.Empty;
            return;
        }

        _sequence = SpriteOps.PlaybackSequence(sprite, Editor.Settings.PlayTagOnly);
        if (_paused || sprite.Frames.Count < 2)
        {
            _timer.Stop();
            Show(sprite, sprite.ActiveFrame);
        }
        else
        {
            // Resets the position when the rebuilt sequence is shorter than the old one.
            if (_index >= _sequence.Count) _index = 0;
            Show(sprite, _sequence[_index]);
            // Leaves a running timer alone so that repeated Refresh calls do not restart the
            // current frame's interval.
            if (!_timer.IsEnabled)
            {
                // Durations are in milliseconds, and the 10 ms floor keeps zero or tiny durations
                // from flooding the dispatcher.
                _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(10, sprite.Frames[_sequence[_index]].Duration));
                _timer.Start();
            }
        }

        Layout();
    }

    private void Tick()
    {
        var sprite = Sprite;
        // Stopping here is final, so playback resumes only through a later Refresh.
        if (sprite == null || _sequence.Count == 0 || !Editor.Panels.IsPanelShown(Id) || !Editor.Panels.IsVisible)
        {
            _timer.Stop();
            return;
        }

        // Wraps around, so with three entries index 2 advances to 0.
        _index = (_index + 1) % _sequence.Count;
        // Guards against sequence entries that point past the end of the frame list.
        var frame = Math.Clamp(_sequence[_index], 0, sprite.Frames.Count - 1);
        Show(sprite, frame);
        _timer.Interval = TimeSpan.FromMilliseconds(Math.Max(10, sprite.Frames[frame].Duration));
    }

    private void Show(Sprite sprite, int frame)
    {
        frame = Math.Clamp(frame, 0, sprite.Frames.Count - 1);
        if (ReferenceEquals(sprite, _spriteShown) && frame == _frameShown && sprite.Version == _versionShown) return;
        _spriteShown = sprite;
        _frameShown = frame;
        _versionShown = sprite.Version;
        var bitmap = Ui.ToBitmap(Compositor.Flatten(sprite, frame), _bitmap);
        _bitmap = bitmap;
        // Clearing Source first ensures the Image picks up the new pixels even when ToBitmap
        // returns the same bitmap object.
        _image.Source = null;
        _image.Source = bitmap;
    }
}
