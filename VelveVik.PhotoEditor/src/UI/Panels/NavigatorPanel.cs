/*
 * Shows a downscaled copy of the current composite with a red rectangle marking the part visible
 * in the editor view. Pressing or dragging with the left button recentres the view on the clicked
 * document point. A slider sets the zoom on a log2 scale. UpdateRect keeps the slider, the zoom
 * label and the rectangle in step with the view, and PanTo and the slider call it after changing
 * the view.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.PhotoEditor.Imaging;
using SkiaSharp;
using VelveVik.PhotoEditor.Localization;
namespace VelveVik.PhotoEditor.UI.Panels;
public sealed class NavigatorPanel : EditorPanel
{
    readonly Image _image = new() { Stretch = Stretch.Uniform };
    readonly Canvas _overlay = new();
    readonly Border _viewRect = new() { BorderBrush = Brushes.Red, BorderThickness = new Thickness(2), IsHitTestVisible = false };
    /// <summary>
    /// Slider values are log2 of the zoom, so this range spans about 2^-6.6 ≈ 1% up to 2^5 = 32×,
    /// which is 3200%.
    /// </summary>
    readonly Slider _zoom = new() { Minimum = -6.6, Maximum = 5, Width = 160 };
    readonly TextBlock _zoomText = new() { Width = 56, VerticalAlignment = VerticalAlignment.Center };
    readonly Grid _host = new() { Height = 170 };
    /// <summary>
    /// Set while UpdateRect writes the slider, so the ValueChanged handler does not feed that value
    /// back into the view as a new zoom.
    /// </summary>
    bool _updating;
    public NavigatorPanel(PhotoEditorWindow editor) : base(editor)
    {
        _overlay.Children.Add(_viewRect);
        _host.Children.Add(_image);
        _host.Children.Add(_overlay);
        _host.PointerPressed += (_, e) => PanTo(e.GetPosition(_image));
        _host.PointerMoved += (_, e) => { if (e.GetCurrentPoint(_host).Properties.IsLeftButtonPressed) PanTo(e.GetPosition(_image)); };
        _image.SizeChanged += (_, _) => UpdateRect();
        _zoom.ValueChanged += (_, e) =>
        {
            if (_updating || Editor.View == null) return;
            var view = Editor.View;
            var anchor = new Avalonia.Point(view.Viewport.Width / 2, view.Viewport.Height / 2);
            // The viewport centre is passed as the anchor point for the new zoom.
            view.ZoomAt(Math.Pow(2, e.NewValue), anchor);
            Editor.InvalidateOverlay();
            UpdateRect();
        };
        Content = new StackPanel { Margin = new Thickness(6), Spacing = 6, Children = {
            _host, Row(_zoomText, _zoom) } };
    }
    public override string Id => "navigator";
    public override string Title => Strings.EditorCommands_Navigator;
    void PanTo(Avalonia.Point p)
    {
        var view = Editor.View;
        if (view == null || _image.Bounds.Width <= 0) return;
        // The point is relative to the image control, and the picture is letterboxed inside it.
        // For example, a 240×170 image showing a 1200×600 document gives s=0.2, ox=0 and oy=25, so
        // the point (120,85) maps to document point (600,300).
        double s = Math.Min(_image.Bounds.Width / view.Document.Width, _image.Bounds.Height / view.Document.Height);
        double ox = (_image.Bounds.Width - view.Document.Width * s) / 2, oy = (_image.Bounds.Height - view.Document.Height * s) / 2;
        var docPt = new SKPoint((float)((p.X - ox) / s), (float)((p.Y - oy) / s));
        var current = view.DocToScreen(docPt);
        // Shifting Pan by the gap between the viewport centre and the point's current screen
        // position places that document point at the centre.
        view.Pan += (Vector)(new Avalonia.Point(view.Viewport.Width / 2, view.Viewport.Height / 2) - current);
        Editor.InvalidateOverlay();
        UpdateRect();
    }
    public override void Refresh()
    {
        var view = Editor.View;
        if (view?.Composite == null) { _image.Source = null; return; }
        // The thumbnail is fitted inside a 240×170 box, which keeps the aspect ratio and keeps
        // each side at least 1 pixel.
        float scale = Math.Min(240f / view.Document.Width, 170f / view.Document.Height);
        using var small = ImageOps.Resize(view.Composite, Math.Max(1, (int)(view.Document.Width * scale)), Math.Max(1, (int)(view.Document.Height * scale)), ResampleMethod.Bilinear);
        _image.Source = BitmapHelper.ToAvalonia(small);
        UpdateRect();
    }
    public void UpdateRect()
    {
        var view = Editor.View;
        if (view == null || _image.Bounds.Width <= 0) return;
        _updating = true; _zoom.Value = Math.Log2(view.Zoom); _zoomText.Text = $"{view.Zoom * 100:0.##}%"; _updating = false;
        double s = Math.Min(_image.Bounds.Width / view.Document.Width, _image.Bounds.Height / view.Document.Height);
        // The overlay canvas is positioned relative to the host, so the image's own Bounds.X and
        // Bounds.Y are added to the letterbox offset here, unlike in PanTo.
        double ox = _image.Bounds.X + (_image.Bounds.Width - view.Document.Width * s) / 2, oy = _image.Bounds.Y + (_image.Bounds.Height - view.Document.Height * s) / 2;
        var a = view.ScreenToDoc(new Avalonia.Point(0, 0)); var b = view.ScreenToDoc(new Avalonia.Point(view.Viewport.Width, view.Viewport.Height));
        // The viewport's top-left and bottom-right corners are mapped to document space and then
        // to thumbnail pixels. Min and Abs keep the rectangle's origin and size non-negative
        // whichever corner comes out smaller.
        Canvas.SetLeft(_viewRect, ox + Math.Min(a.X, b.X) * s); Canvas.SetTop(_viewRect, oy + Math.Min(a.Y, b.Y) * s);
        _viewRect.Width = Math.Abs(b.X - a.X) * s; _viewRect.Height = Math.Abs(b.Y - a.Y) * s;
    }
}
