/*
 * Shows an editable form for the active layer of the current document, or for its layer mask while
 * mask editing is on, or the document's size and resolution when no layer case applies. Refresh
 * clears the stack and rebuilds it from scratch, picking one Build method by the active layer's
 * type. The controls each Build method creates write straight into the layer objects they were
 * built from. Colour picks and most combo choices record history at once through Editor.Commit.
 * Sliders, the text box and some check boxes go through Changed, which redraws the canvas but
 * delays the history entry until 600 ms pass with no further change. Some handlers call Refresh
 * after committing so the form shows the new state.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using SkiaSharp;
using VelveVik.Icons;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.UI.Commands;
using VelveVik.PhotoEditor.UI.Dialogs;

namespace VelveVik.PhotoEditor.UI.Panels
{
    public sealed class PropertiesPanel : EditorPanel
    {
        /// <summary>
        /// Holds every control of the form; Refresh empties it before each rebuild, so no control
        /// outlives one build.
        /// </summary>
        private readonly StackPanel _root;
        /// <summary>
        /// Debounce timer for Changed: each call restarts it, so its Tick only fires once 600 ms
        /// pass without another call.
        /// </summary>
        private readonly Avalonia.Threading.DispatcherTimer _commitTimer;
        /// <summary>
        /// History label of the latest delayed edit; Changed sets it, the Tick clears it once
        /// pushed, and it is null while nothing waits.
        /// </summary>
        private string _pendingHistory;

        public PropertiesPanel(PhotoEditorWindow editor)
            : base(editor)
        {
            _root = new StackPanel { Spacing = 8, Margin = new Avalonia.Thickness(8) };
            // The ScrollViewer lets long forms, such as the text layer's, scroll inside the panel.
            Content = new ScrollViewer { Content = _root };
            _commitTimer = new Avalonia.Threading.DispatcherTimer { Interval = System.TimeSpan.FromMilliseconds(600) };
            // Stopping first makes each Tick fire once; the timer only runs again after the next
            // Changed. When a label waits and a document is open, the label becomes one history
            // entry and the other panels refresh. This panel is excluded so the controls being
            // edited are not cleared and rebuilt. With no document open, nothing is pushed and the
            // label stays set.
            _commitTimer.Tick += (_, _) =>
            {
                _commitTimer.Stop();
                if (_pendingHistory is not null && Doc is not null)
                {
                    Doc.History.Push(_pendingHistory);
                    _pendingHistory = null;
                    Editor.RefreshPanelsExcept(this);
                }
            };
        }

        /// <summary>
        /// Fixed key for the panel, kept apart from the localized Title shown to the user.
        /// </summary>
        public override string Id => "properties";
        public override string Title => VelveVik.PhotoEditor.Localization.Strings.EditorCommands_Properties;

        /// <summary>
        /// Merges a run of quick edits into one history step. The canvas redraws at once, but the
        /// label only replaces the pending one and the timer restarts. Example: a slider drag calls
        /// Changed at 0 ms, 100 ms and 250 ms, so the Tick fires at 850 ms and pushes one entry
        /// with the last label. Edits from different controls within 600 ms also share one entry,
        /// named after the last.
        /// </summary>
        private void Changed(string history)
        {
            Editor.InvalidateCanvas();
            _pendingHistory = history;
            _commitTimer.Stop();
            _commitTimer.Start();
        }

        /// <summary>
        /// Rebuilds the whole form; handlers call it after any change that alters which controls
        /// should exist or what they show.
        /// </summary>
        public override void Refresh()
        {
            // Old controls and their handlers are dropped, so each build starts from the current
            // layer state.
            _root.Children.Clear();
            PhotoDocument doc = Doc;
            if (doc is null)
            {
                _root.Children.Add(Text(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_NoDocument, 12, false));
                return;
            }

            // Mask editing comes before the layer type and returns before the layer style button
            // is added. If the flag is set but the active layer has no mask, the layer's own form
            // is shown instead.
            if (doc.EditingMask && doc.ActiveLayer?.Mask is not null)
            {
                BuildMask(doc, doc.ActiveLayer);
                return;
            }

            // Cases are tested top to bottom, so a layer that matches more than one pattern gets
            // the earliest. A group that is not an artboard skips its case and, unless a later
            // case matches, gets the document form, as does a null active layer.
            switch (doc.ActiveLayer)
            {
                case TextLayer text:
                    BuildText(text);
                    break;
                case ShapeLayer shape:
                    BuildShape(shape);
                    break;
                case AdjustmentLayer adjustment:
                    BuildAdjustment(doc, adjustment);
                    break;
                case FillLayer fill:
                    BuildFill(fill);
                    break;
                case SmartObjectLayer smart:
                    BuildSmart(smart);
                    break;
                case FrameLayer frame:
                    BuildFrame(frame);
                    break;
                case GroupLayer { IsArtboard: true } artboard:
                    BuildArtboard(artboard);
                    break;
                case RasterLayer raster:
                    BuildRaster(raster);
                    break;
                default:
                    BuildDocument(doc);
                    break;
            }

            // Layer style is offered for every active layer except adjustment layers, including
            // layers that fell through to the document form; with no active layer it is left out.
            if (doc.ActiveLayer is not null && doc.ActiveLayer is not AdjustmentLayer)
            {
                _root.Children.Add(new Separator());
                Button styleButton = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_LayerStyleEllipsis };
                styleButton.Click += (_, _) => EditorCommands.LayerStyle(Editor);
                _root.Children.Add(styleButton);
            }
        }

        /// <summary>
        /// Section titles use size 13 bold text, where body lines use size 12 plain text.
        /// </summary>
        private void Header(string text)
        {
            _root.Children.Add(Text(text, 13, true));
        }

        /// <summary>
        /// Read-only size and resolution, plus buttons that run the image size and canvas size
        /// commands by their command ids.
        /// </summary>
        private void BuildDocument(PhotoDocument doc)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Document);
            _root.Children.Add(Text(string.Format(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_DocumentSize, doc.Width, doc.Height), 12, false));
            _root.Children.Add(Text(string.Format(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Resolution, doc.Resolution), 12, false));
            Button size = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_ImageSizeEllipsis };
            size.Click += (_, _) => Editor.Execute("image.imageSize");
            Button canvas = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_CanvasSizeEllipsis };
            canvas.Click += (_, _) => Editor.Execute("image.canvasSize");
            _root.Children.Add(Row(size, canvas));
        }

        /// <summary>
        /// Form for pixel layers; the size and position shown come from the layer's opaque bounds,
        /// not from the document size.
        /// </summary>
        private void BuildRaster(RasterLayer raster)
        {
            Header(raster.IsBackground ? VelveVik.PhotoEditor.Localization.Strings.LayerNames_Background : VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_PixelLayer);
            SKRectI bounds = raster.GetOpaqueBounds();
            // Example: opaque bounds with Left 10, Top 20, Right 110 and Bottom 70 show W: 100 px
            // H: 50 px and X: 10 px Y: 20 px. Empty bounds show the empty-layer text instead.
            _root.Children.Add(Text(bounds.IsEmpty ? VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_EmptyLayer : $"W: {bounds.Width} px   H: {bounds.Height} px\nX: {bounds.Left} px   Y: {bounds.Top} px", 12, false));
            // Only a background layer gets the button that converts it to a normal layer.
            if (raster.IsBackground)
            {
                Button promote = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ConvertToLayer };
                promote.Click += (_, _) => Editor.Execute("layer.fromBackground");
                _root.Children.Add(promote);
            }
            Button smart = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_ConvertToSmartObject };
            smart.Click += (_, _) => Editor.Execute("layer.smart.convert");
            _root.Children.Add(smart);
            // The add mask button appears only while the layer has no mask, and the new mask
            // reveals all.
            if (raster.Mask is null)
            {
                Button addMask = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_AddMask };
                addMask.Click += (_, _) => EditorCommands.AddMask(Editor, MaskMode.RevealAll);
                _root.Children.Add(addMask);
            }
        }

        /// <summary>
        /// Character and paragraph form for a text layer. Each control writes into the layer and
        /// calls Invalidate on it before the canvas redraws. Most controls route history through
        /// Changed, while the colour picker and the alignment combo commit at once.
        /// </summary>
        private void BuildText(TextLayer text)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Character);
            var grid = DialogBuilder.Form();
            TextBox textBox = new TextBox { Text = text.Text, AcceptsReturn = true, MinHeight = 60, TextWrapping = Avalonia.Media.TextWrapping.Wrap };
            // Fires on each keystroke, so typing a word quickly gives one history entry once
            // typing pauses for 600 ms. A null Text from the box is stored as an empty string.
            textBox.TextChanged += (_, _) =>
            {
                text.Text = textBox.Text ?? string.Empty;
                text.Invalidate();
                Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_EditTypeLayer);
            };
            DialogBuilder.AddFull(grid, textBox);
            // Installed font family names, sorted alphabetically; each name is both the shown
            // label and the stored value.
            var fonts = System.Linq.Enumerable.Select(System.Linq.Enumerable.OrderBy(SKFontManager.Default.FontFamilies, f => f), f => (f, f));
            ComboBox family = DialogBuilder.Combo(fonts, text.FontFamily, (v) => { text.FontFamily = v; text.Invalidate(); Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetFont); });
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FontColon, family);
            // Size runs from 1 to 1296 in steps of 0.5, shown with one optional decimal. Leading
            // runs from 0.5 to 5 in steps of 0.05, and tracking from -1000 to 10000 in steps of
            // 10. Slider values arrive as doubles and are narrowed to float.
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SizeColon, DialogBuilder.SliderNumber(1, 1296, text.FontSize, v => { text.FontSize = (float)v; text.Invalidate(); Changed(VelveVik.PhotoEditor.Localization.Strings.EditorCommands_SetFontSize); }, 0.5, "0.#"));
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_LeadingColon, DialogBuilder.SliderNumber(0.5, 5, text.Leading, v => { text.Leading = (float)v; text.Invalidate(); Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetLeading); }, 0.05, "0.00"));
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_TrackingColon, DialogBuilder.SliderNumber(-1000, 10000, text.Tracking, v => { text.Tracking = (float)v; text.Invalidate(); Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetTracking); }, 10, "0"));

            // The swatch shows the colour as it was when the form was built.
            Button textColor = new Button { Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(text.Color) } };
            textColor.Click += async (_, _) =>
            {
                // A null result means the picker was dismissed, and nothing changes.
                SKColor? color = await ColorPickerDialog.ShowAsync(Editor, text.Color, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_TextColor, Editor);
                if (color is { } value)
                {
                    text.Color = value;
                    text.Invalidate();
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetTextColor);
                }
            };
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.EditorCommands_ColorColon, textColor);
            CheckBox bold = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Bold, IsChecked = text.Bold };
            bold.IsCheckedChanged += (_, _) =>
            {
                // IsChecked is nullable, so comparing with true stores false for both unchecked
                // and null; the italic and underline boxes below do the same.
                text.Bold = bold.IsChecked == true;
                text.Invalidate();
                Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Bold);
            };
            CheckBox italic = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Italic, IsChecked = text.Italic };
            italic.IsCheckedChanged += (_, _) =>
            {
                text.Italic = italic.IsChecked == true;
                text.Invalidate();
                Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Italic);
            };
            CheckBox underline = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Underline, IsChecked = text.Underline };
            underline.IsCheckedChanged += (_, _) =>
            {
                text.Underline = underline.IsChecked == true;
                text.Invalidate();
                Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Underline);
            };
            DialogBuilder.AddFull(grid, Row(bold, italic, underline));
            _root.Children.Add(grid);

            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Paragraph);
            // The choices are every TextAlignment value, named through EnumNames; a choice commits
            // at once instead of waiting for the timer.
            var alignCombo = DialogBuilder.Combo(
                System.Linq.Enumerable.Select(System.Enum.GetValues<TextAlignment>(), a => (EnumNames.Get(a), a)),
                text.Alignment, v =>
                {
                    text.Alignment = v;
                    text.Invalidate();
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_AlignText);
                });
            _root.Children.Add(alignCombo);
            // Rasterize and convert to shape run as editor commands looked up by id.
            Button rasterize = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_RasterizeType };
            rasterize.Click += (_, _) => Editor.Execute("layer.rasterize");
            Button toShape = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_ConvertToShape };
            toShape.Click += (_, _) => Editor.Execute("type.convertToShape");
            _root.Children.Add(Row(rasterize, toShape));
        }

        /// <summary>
        /// Shape form: size and position from the path bounds, fill and stroke colour each with a
        /// None option, stroke width, stroke alignment and dashing.
        /// </summary>
        private void BuildShape(ShapeLayer shape)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ShapeProperties);
            SKRect bounds = shape.Path.GetBounds();
            // Bounds are floats, so values show one optional decimal: a width of 12.34 shows as
            // 12.3 and 40.0 as 40.
            _root.Children.Add(Text($"W: {bounds.Width:0.#} px   H: {bounds.Height:0.#} px\nX: {bounds.Left:0.#} px   Y: {bounds.Top:0.#} px", 12, false));
            var grid = DialogBuilder.Form();

            // A shape with no fill shows a transparent swatch; the stroke swatch below does the
            // same.
            Button fillPick = new Button { Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = shape.FillColor is { } c ? DialogBuilder.ToBrush(c) : Avalonia.Media.Brushes.Transparent } };
            fillPick.Click += async (_, _) =>
            {
                // With no current fill the picker opens on gray; the stroke picker below opens on
                // black.
                SKColor? color = await ColorPickerDialog.ShowAsync(Editor, shape.FillColor ?? SKColors.Gray, VelveVik.PhotoEditor.Localization.Strings.EditorCommands_Fill, Editor);
                if (color is { } value)
                {
                    shape.FillColor = value;
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetFill);
                }
            };
            CheckBox noFill = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_None, IsChecked = shape.FillColor is null };
            noFill.IsCheckedChanged += (_, _) =>
            {
                // Checking None clears the fill. Unchecking sets gray, not the colour held before
                // None was checked.
                shape.FillColor = noFill.IsChecked == true ? null : SKColors.Gray;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetFill);
            };
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FillColon, Row(fillPick, noFill));

            Button strokePick = new Button { Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = shape.StrokeColor is { } s ? DialogBuilder.ToBrush(s) : Avalonia.Media.Brushes.Transparent } };
            strokePick.Click += async (_, _) =>
            {
                SKColor? color = await ColorPickerDialog.ShowAsync(Editor, shape.StrokeColor ?? SKColors.Black, VelveVik.PhotoEditor.Localization.Strings.EditorCommands_Stroke, Editor);
                if (color is { } value)
                {
                    shape.StrokeColor = value;
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetStroke);
                }
            };
            CheckBox noStroke = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_None, IsChecked = shape.StrokeColor is null };
            noStroke.IsCheckedChanged += (_, _) =>
            {
                // Unchecking None sets black, whatever stroke colour was held before.
                shape.StrokeColor = noStroke.IsChecked == true ? null : SKColors.Black;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetStroke);
            };
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_StrokeColon, Row(strokePick, noStroke));
            // Stroke width runs from 0 to 200 in steps of 0.5 and goes through Changed, while the
            // other shape controls commit at once.
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.EditorCommands_WidthColon, DialogBuilder.SliderNumber(0, 200, shape.StrokeWidth, v => { shape.StrokeWidth = (float)v; Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetStrokeWidth); }, 0.5, "0.#"));
            var alignCombo = DialogBuilder.Combo(
                System.Linq.Enumerable.Select(System.Enum.GetValues<StrokePosition>(), p => (EnumNames.Get(p), p)),
                shape.StrokeAlignment, v =>
                {
                    shape.StrokeAlignment = v;
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetStrokeAlignment);
                });
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_AlignColon, alignCombo);
            CheckBox dashed = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Dashed, IsChecked = shape.Dashed };
            dashed.IsCheckedChanged += (_, _) =>
            {
                shape.Dashed = dashed.IsChecked == true;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SetStrokeType);
            };
            DialogBuilder.AddFull(grid, dashed);
            _root.Children.Add(grid);
        }

        /// <summary>
        /// Adjustment form: AdjustmentEditor.Build creates the settings editor, which reports every
        /// edit through the callback, and the callback delays the history entry through Changed.
        /// </summary>
        private void BuildAdjustment(PhotoDocument doc, AdjustmentLayer adjustment)
        {
            Header(AdjustmentSettings.GetName(adjustment.Settings.Kind));
            // The editor view's composite bitmap is handed to the settings editor; it is null when
            // there is no view.
            SKBitmap under = Editor.View?.Composite;
            // The history label is formatted each time the callback runs, using the adjustment's
            // kind at that moment.
            _root.Children.Add(AdjustmentEditor.Build(adjustment.Settings, () => Changed(string.Format(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ModifyAdjustment, AdjustmentSettings.GetName(adjustment.Settings.Kind))), under, Editor));
            // Toggling the clip box commits at once.
            CheckBox clip = new CheckBox { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ClipToLayerBelow, IsChecked = adjustment.IsClipped };
            clip.IsCheckedChanged += (_, _) =>
            {
                adjustment.IsClipped = clip.IsChecked == true;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ClippingMask);
            };
            _root.Children.Add(clip);
        }

        /// <summary>
        /// Fill layer form: a kind selector, then controls for the current kind only.
        /// </summary>
        private void BuildFill(FillLayer fill)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FillLayer);
            // Changing the kind commits and then rebuilds, because the controls below depend on
            // the kind.
            var kind = DialogBuilder.Combo(System.Linq.Enumerable.Select(System.Enum.GetValues<FillKind>(), k => (EnumNames.Get(k), k)), fill.FillKind, v =>
            {
                fill.FillKind = v;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill);
                Refresh();
            });
            _root.Children.Add(kind);
            switch (fill.FillKind)
            {
                case FillKind.SolidColor:
                    Button pick = new Button { Content = new Avalonia.Controls.Border { Width = 60, Height = 20, Background = DialogBuilder.ToBrush(fill.Color) } };
                    pick.Click += async (_, _) =>
                    {
                        SKColor? color = await ColorPickerDialog.ShowAsync(Editor, fill.Color, VelveVik.PhotoEditor.Localization.Strings.EditorCommands_SolidColor, Editor);
                        if (color is { } value)
                        {
                            fill.Color = value;
                            Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill);
                            // Rebuilding after the commit updates the swatch to the new colour.
                            Refresh();
                        }
                    };
                    _root.Children.Add(pick);
                    break;
                case FillKind.Gradient:
                    Button grad = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.AdjustmentEditor_EditGradientEllipsis };
                    grad.Click += async (_, _) =>
                    {
                        // A null definition means the dialog was cancelled.
                        GradientDefinition definition = await GradientEditorDialog.ShowAsync(Editor, fill.Gradient, Editor);
                        if (definition is not null)
                        {
                            // The dialog's definition replaces the old one, but the old angle is
                            // copied onto it first, so editing the gradient keeps the angle set
                            // with the slider below.
                            definition.Angle = fill.Gradient.Angle;
                            fill.Gradient = definition;
                            Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill);
                        }
                    };
                    _root.Children.Add(grad);
                    // The angle slider runs from -180 to 180 in whole steps. It writes into the
                    // current definition and goes through Changed.
                    _root.Children.Add(DialogBuilder.SliderNumber(-180, 180, fill.Gradient.Angle, v => { fill.Gradient.Angle = (float)v; Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill); }, 1, "0"));
                    break;
                case FillKind.Pattern:
                    // Pattern choices come from Editor.Patterns, each named by its Name; when the
                    // layer has no pattern yet, the first one is shown. Indexing with 0 needs at
                    // least one pattern in the list.
                    _root.Children.Add(DialogBuilder.Combo(System.Linq.Enumerable.Select(Editor.Patterns, p => (p.Name, p)), fill.Pattern ?? Editor.Patterns[0], v =>
                    {
                        fill.Pattern = v;
                        Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill);
                    }));
                    // Scale is stored as a factor but edited as a percentage: a scale of 0.5 shows
                    // as 50, and a slider value of 250 stores 2.5. The range 1 to 1000 maps to
                    // 0.01 to 10.
                    _root.Children.Add(DialogBuilder.SliderNumber(1, 1000, fill.PatternScale * 100f, v => { fill.PatternScale = (float)v / 100f; Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ChangeFill); }, 1, "0"));
                    // Stores the first pattern when none was set, so the layer matches what the
                    // combo shows; this write goes through neither Commit nor Changed.
                    fill.Pattern ??= Editor.Patterns[0];
                    break;
            }
        }

        /// <summary>
        /// Smart object form: source size, one row per smart filter with an enable box and a delete
        /// button, then reset transform and rasterize.
        /// </summary>
        private void BuildSmart(SmartObjectLayer smart)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SmartObject);
            _root.Children.Add(Text($"Source: {smart.Source.Width} × {smart.Source.Height} px\nTransforms are non-destructive.", 12, false));
            // The filter header and rows are left out when the list is empty.
            if (smart.Filters.Count > 0)
            {
                Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_SmartFilters);
                // Each pass declares new controls, and the foreach variable is new in each pass,
                // so every handler acts on its own filter.
                foreach (SmartFilter filter in smart.Filters)
                {
                    CheckBox enabled = new CheckBox { Content = filter.Name, IsChecked = filter.Enabled };
                    enabled.IsCheckedChanged += (_, _) =>
                    {
                        filter.Enabled = enabled.IsChecked == true;
                        Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ToggleSmartFilter);
                    };
                    // X deletes the filter.
                    Button remove = new Button { Classes = { "icon" }, Content = new IconView("photo-editor/close", 10), Padding = new Avalonia.Thickness(5), VerticalAlignment = VerticalAlignment.Center };
                    ToolTip.SetTip(remove, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_DeleteSmartFilterTip);
                    remove.Click += (_, _) =>
                    {
                        // The removal runs in a later click, after the loop has finished, so the
                        // list is not changed while it is being enumerated. The rebuild then drops
                        // the deleted row.
                        smart.Filters.Remove(filter);
                        Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_DeleteSmartFilter);
                        Refresh();
                    };
                    _root.Children.Add(Row(enabled, remove));
                }
            }
            Button reset = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ResetTransform };
            reset.Click += (_, _) =>
            {
                // The identity matrix clears any scale, rotation or translation held in the
                // transform.
                smart.Transform = SKMatrix.Identity;
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ResetTransform);
            };
            Button raster = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_Rasterize };
            raster.Click += (_, _) => Editor.Execute("layer.rasterize");
            _root.Children.Add(Row(reset, raster));
        }

        /// <summary>
        /// Frame form: size, whether an image is placed, a place image button and a stroke width
        /// slider.
        /// </summary>
        private void BuildFrame(FrameLayer frame)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Frame);
            // The "0" format rounds the frame size to whole pixels.
            _root.Children.Add(Text($"W: {frame.Frame.Width:0} px   H: {frame.Frame.Height:0} px\n{(frame.Content is not null ? VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ContainsImage : VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_EmptyFrame)}", 12, false));
            Button place = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_PlaceImageEllipsis };
            place.Click += (_, _) => EditorCommands.PlaceIntoFrame(Editor);
            _root.Children.Add(place);
            var grid = DialogBuilder.Form();
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_StrokeColon, DialogBuilder.SliderNumber(0, 100, frame.StrokeWidth, v =>
            {
                frame.StrokeWidth = (float)v;
                // A fully transparent stroke colour is replaced by black so a width change shows;
                // any other colour is kept. This also happens when the width is set to 0.
                if (frame.StrokeColor.Alpha == 0)
                {
                    frame.StrokeColor = SKColors.Black;
                }
                Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FrameStroke);
            }, 1, "0"));
            _root.Children.Add(grid);
        }

        /// <summary>
        /// Artboard form: four number boxes for the bounds and a background colour swatch. Refresh
        /// only routes groups flagged as artboards here, and reading Value needs their bounds to be
        /// set.
        /// </summary>
        private void BuildArtboard(GroupLayer artboard)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Artboard);
            SKRectI bounds = artboard.ArtboardBounds.Value;
            var grid = DialogBuilder.Form();
            // X and Y may go as low as -30000; width and height stay between 1 and 30000.
            NumericUpDown x = DialogBuilder.Number(-30000, 30000, bounds.Left, 1, "0");
            NumericUpDown y = DialogBuilder.Number(-30000, 30000, bounds.Top, 1, "0");
            NumericUpDown w = DialogBuilder.Number(1, 30000, bounds.Width, 1, "0");
            NumericUpDown h = DialogBuilder.Number(1, 30000, bounds.Height, 1, "0");
            // All four boxes get the same handler, which rebuilds the rectangle from the current
            // values of all four.
            foreach (var nud in new[] { x, y, w, h })
            {
                nud.ValueChanged += (_, _) =>
                {
                    // A cleared box gives null, which is read as 0 for X and Y and as 1 for W and
                    // H. Example: X 10, Y 20, W 300 and H 200 give Left 10, Top 20, Right 310 and
                    // Bottom 220.
                    artboard.ArtboardBounds = SKRectI.Create((int)(x.Value ?? 0), (int)(y.Value ?? 0),
                        (int)(w.Value ?? 1), (int)(h.Value ?? 1));
                    Changed(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ResizeArtboard);
                };
            }
            // Rows are laid out W, H, X, Y; the handler reads the boxes by variable, so row order
            // has no effect on the result.
            DialogBuilder.AddRow(grid, "W:", w);
            DialogBuilder.AddRow(grid, "H:", h);
            DialogBuilder.AddRow(grid, "X:", x);
            DialogBuilder.AddRow(grid, "Y:", y);
            Button back = new Button { Content = new Avalonia.Controls.Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(artboard.ArtboardBackground) } };
            back.Click += async (_, _) =>
            {
                SKColor? color = await ColorPickerDialog.ShowAsync(Editor, artboard.ArtboardBackground,
                    VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ArtboardBackground, Editor);
                if (color is { } value)
                {
                    artboard.ArtboardBackground = value;
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ArtboardBackground);
                    // Rebuilding updates the swatch to the chosen background.
                    Refresh();
                }
            };
            DialogBuilder.AddRow(grid, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_BackgroundColon, back);
            _root.Children.Add(grid);
        }

        /// <summary>
        /// Mask form, shown while mask editing is on: feather, invert, load as selection, apply,
        /// enable toggle and delete. Pixel edits go through the writable mask, requested at the
        /// document's width and height.
        /// </summary>
        private void BuildMask(PhotoDocument doc, Layer layer)
        {
            Header(VelveVik.PhotoEditor.Localization.Strings.EditorCommands_LayerMask);
            _root.Children.Add(Text(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_MaskEditHint, 12, false));
            Button feather = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.EditorCommands_FeatherEllipsis };
            feather.Click += async (_, _) =>
            {
                // The prompt's default is 5. Input that does not parse, a radius of 0 or less, or
                // a mask that is gone by the time the dialog closes leaves everything unchanged.
                // Parsing follows the current culture's number format.
                if (float.TryParse(await DialogBuilder.PromptAsync(Editor, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FeatherMask, VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_RadiusPxColon, "5"), out float radius) && radius > 0 && layer.Mask is not null)
                {
                    MaskOps.Blur(layer.GetWritableMask(doc.Width, doc.Height), radius);
                    Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_FeatherMask);
                }
            };
            Button invert = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Invert };
            invert.Click += (_, _) =>
            {
                MaskOps.Invert(layer.GetWritableMask(doc.Width, doc.Height));
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_InvertMask);
            };
            Button select = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_LoadAsSelection };
            select.Click += (_, _) =>
            {
                doc.SetSelection(layer.Mask.Clone());
                Editor.Commit(VelveVik.PhotoEditor.Localization.Strings.EditorCommands_LoadSelection);
            };
            Button apply = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_ApplyMask };
            apply.Click += (_, _) => Editor.Execute("layer.mask.apply");
            // The button text shows the mask state at build time. A click flips the flag, and the
            // history entry is named by the new state.
            Button enable = new Button { Content = layer.MaskEnabled ? VelveVik.PhotoEditor.Localization.Strings.EditorCommands_Disable : VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_Enable };
            enable.Click += (_, _) =>
            {
                layer.MaskEnabled = !layer.MaskEnabled;
                Editor.Commit(layer.MaskEnabled ? VelveVik.PhotoEditor.Localization.Strings.EditorCommands_EnableLayerMask : VelveVik.PhotoEditor.Localization.Strings.EditorCommands_DisableLayerMask);
            };
            Button delete = new Button { Content = VelveVik.PhotoEditor.Localization.Strings.PropertiesPanel_DeleteMask };
            delete.Click += (_, _) => Editor.Execute("layer.mask.delete");
            _root.Children.Add(Row(feather, invert));
            _root.Children.Add(Row(select, apply));
            _root.Children.Add(Row(enable, delete));
        }
    }
}
