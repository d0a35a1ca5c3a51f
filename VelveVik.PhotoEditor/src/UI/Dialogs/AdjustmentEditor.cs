/*
 * Builds the options panel for one adjustment by switching on its kind, so that each kind gets
 * only the controls it uses. Every control reads its starting value from the settings' keyed float
 * store and, when edited, writes the new value back and calls the changed callback. Kinds with a
 * sub-selector (tone range, output channel, color group, levels channel) keep the current choice
 * in a captured local. When that choice changes, they rebuild a nested form, and the selector goes
 * into the storage key as "selection.field". Levels and curves have their own private builders.
 * The optional bitmap feeds their histograms and auto levels, and the optional host is handed on
 * to the color and gradient pickers.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Media;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using VelveVik.PhotoEditor.Tools;
using SkiaSharp;

namespace VelveVik.PhotoEditor.UI.Dialogs
{
    public static class AdjustmentEditor
    {
        /// <summary>
        /// Returns a stack panel in which any kind-specific child editor is added first and the
        /// shared form is added last. Kinds that delegate to another editor therefore show that
        /// editor above an empty form.
        /// </summary>
        public static Control Build(AdjustmentSettings s, System.Action changed, SKBitmap? histogramSource, IEditorHost? host)
        {
            StackPanel panel = new StackPanel { Spacing = 8 };
            var form = DialogBuilder.Form();

            // Adds a labelled slider row bound to one settings key; defaultValue is passed to Get
            // as the fallback when reading. The slider works in doubles, but values are stored as
            // floats, so every edit goes through a cast before Set and the changed callback.
            void Slider(string label, string key, double min, double max, double defaultValue = 0, double step = 1, string format = "0")
            {
                DialogBuilder.AddRow(form, label, DialogBuilder.SliderNumber(min, max, s.Get(key, (float)defaultValue), v =>
                {
                    s.Set(key, (float)v);
                    changed();
                }, step, format));
            }

            // Booleans live in the same float store: checking stores 1, unchecking stores 0, and
            // any stored value above 0 reads back as checked.
            void Check(string label, string key)
            {
                var box = new CheckBox { Content = label, IsChecked = s.Get(key, 0) > 0 };
                box.IsCheckedChanged += (_, _) =>
                {
                    s.Set(key, box.IsChecked == true ? 1 : 0);
                    changed();
                };
                DialogBuilder.AddFull(form, box);
            }

            // Edits the single s.Color field, which both Black & White (tint color) and Photo
            // Filter (filter color) use. The swatch is a fresh Border built from the current
            // color, and it is rebuilt only after a successful pick.
            void ColorRow(string label)
            {
                var button = new Button();
                button.Content = new Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(s.Color) };
                button.Click += async (_, _) =>
                {
                    // The picker needs an owner Window; if the button is not hosted in one, the
                    // click does nothing.
                    if (TopLevel.GetTopLevel(button) is not Window window) return;
                    var color = await ColorPickerDialog.ShowAsync(window, s.Color, label, host);
                    // A null result means the picker returned no color, so the settings, swatch
                    // and callback are all left untouched.
                    if (color.HasValue)
                    {
                        s.Color = color.Value;
                        button.Content = new Border { Width = 40, Height = 16, Background = DialogBuilder.ToBrush(color.Value) };
                        changed();
                    }
                };
                DialogBuilder.AddRow(form, label, button);
            }

            switch (s.Kind)
            {
                case AdjustmentKind.BrightnessContrast:
                    Slider(Strings.AdjustmentEditor_BrightnessColon, "brightness", -150, 150);
                    Slider(Strings.AdjustmentEditor_ContrastColon, "contrast", -50, 100);
                    // Stored through Check as 1 or 0 under "legacy", like every other toggle here.
                    Check(Strings.AdjustmentEditor_UseLegacy, "legacy");
                    break;
                case AdjustmentKind.Levels:
                    // The levels editor builds its own histogram from histogramSource, or from
                    // empty bins when the source is null.
                    panel.Children.Add(LevelsEditor(s, changed, histogramSource));
                    break;
                case AdjustmentKind.Curves:
                    panel.Children.Add(CurvesEditor(s, changed, histogramSource));
                    break;
                case AdjustmentKind.Exposure:
                    // Exposure steps by hundredths and offset by ten-thousandths, with matching
                    // display formats. Gamma defaults to 1 rather than 0, and its range starts at
                    // .01, so the slider cannot produce zero.
                    Slider(Strings.AdjustmentEditor_ExposureColon, "exposure", -20, 20, 0, .01, "0.00");
                    Slider(Strings.AdjustmentEditor_OffsetColon, "offset", -.5, .5, 0, .0001, "0.0000");
                    Slider(Strings.AdjustmentEditor_GammaCorrectionColon, "gamma", .01, 9.99, 1, .01, "0.00");
                    break;
                case AdjustmentKind.Vibrance:
                    Slider(Strings.AdjustmentEditor_VibranceColon, "vibrance", -100, 100);
                    Slider(Strings.AdjustmentEditor_SaturationColon, "saturation", -100, 100);
                    break;
                case AdjustmentKind.HueSaturation:
                    Slider(Strings.AdjustmentEditor_HueColon, "hue", -180, 180);
                    Slider(Strings.AdjustmentEditor_SaturationColon, "saturation", -100, 100);
                    Slider(Strings.AdjustmentEditor_LightnessColon, "lightness", -100, 100);
                    Check(Strings.AdjustmentEditor_Colorize, "colorize");
                    break;
                case AdjustmentKind.ColorBalance:
                    // The selected tone range is captured by both the combo callback and
                    // RebuildBalance, so each rebuild reads and writes that range's own keys. For
                    // example, choosing Shadows and dragging Cyan-Red to 20 stores "shadows.cr" =
                    // 20 and leaves "midtones.cr" as it was.
                    string range = "midtones";
                    var balance = DialogBuilder.Form();
                    void RebuildBalance()
                    {
                        // Clearing the row definitions together with the children keeps rows from
                        // piling up across rebuilds, because AddRow adds a row each time it is
                        // called.
                        balance.Children.Clear();
                        balance.RowDefinitions.Clear();
                        DialogBuilder.AddRow(balance, Strings.AdjustmentEditor_CyanRedColon, DialogBuilder.SliderNumber(-100, 100, s.Get(range + ".cr"), v =>
                        {
                            s.Set(range + ".cr", (float)v);
                            changed();
                        }, 1, "0"));
                        DialogBuilder.AddRow(balance, Strings.AdjustmentEditor_MagentaGreenColon, DialogBuilder.SliderNumber(-100, 100, s.Get(range + ".mg"), v =>
                        {
                            s.Set(range + ".mg", (float)v);
                            changed();
                        }, 1, "0"));
                        DialogBuilder.AddRow(balance, Strings.AdjustmentEditor_YellowBlueColon, DialogBuilder.SliderNumber(-100, 100, s.Get(range + ".yb"), v =>
                        {
                            s.Set(range + ".yb", (float)v);
                            changed();
                        }, 1, "0"));
                    }
                    DialogBuilder.AddRow(form, Strings.AdjustmentEditor_ToneColon, DialogBuilder.Combo<string>(new[] { (Strings.AdjustmentEditor_Shadows, "shadows"), (Strings.AdjustmentEditor_Midtones, "midtones"), (Strings.AdjustmentEditor_Highlights, "highlights") }, range, v => { range = v; RebuildBalance(); }));
                    // The nested form is filled once with the initial midtones values before it is
                    // placed in the outer form; later rebuilds happen only when the tone combo
                    // changes.
                    RebuildBalance(); DialogBuilder.AddFull(form, balance);
                    Check(Strings.AdjustmentEditor_PreserveLuminosity, "preserve");
                    break;
                case AdjustmentKind.BlackAndWhite:
                    // These six sliders share the range -200..300 but have separate per-hue
                    // defaults (40, 60, 40, 60, 20, 80), which Get uses when a key is missing.
                    Slider(Strings.AdjustmentEditor_RedsColon, "reds", -200, 300, 40);
                    Slider(Strings.AdjustmentEditor_YellowsColon, "yellows", -200, 300, 60);
                    Slider(Strings.AdjustmentEditor_GreensColon, "greens", -200, 300, 40);
                    Slider(Strings.AdjustmentEditor_CyansColon, "cyans", -200, 300, 60);
                    Slider(Strings.AdjustmentEditor_BluesColon, "blues", -200, 300, 20);
                    Slider(Strings.AdjustmentEditor_MagentasColon, "magentas", -200, 300, 80);
                    Check(Strings.AdjustmentEditor_Tint, "tint");
                    ColorRow(Strings.AdjustmentEditor_TintColorColon);
                    break;
                case AdjustmentKind.PhotoFilter:
                    ColorRow(Strings.AdjustmentEditor_FilterColorColon);
                    Slider(Strings.AdjustmentEditor_DensityColon, "density", 1, 100, 25);
                    Check(Strings.AdjustmentEditor_PreserveLuminosity, "preserve");
                    break;
                case AdjustmentKind.ChannelMixer:
                    // Keys take the form "output.source", for example "g.r". The source that
                    // matches the output channel defaults to 100 and the others to 0, so an
                    // untouched Green output reads "g.r"=0, "g.g"=100, "g.b"=0, "g.c"=0 and passes
                    // green through unchanged.
                    string output = "r";
                    var mixer = DialogBuilder.Form();
                    void RebuildMixer()
                    {
                        mixer.Children.Clear();
                        mixer.RowDefinitions.Clear();
                        foreach (var (label, key) in new[] { (Strings.AdjustmentEditor_RedColon, "r"), (Strings.AdjustmentEditor_GreenColon, "g"), (Strings.AdjustmentEditor_BlueColon, "b"), (Strings.AdjustmentEditor_ConstantColon, "c") })
                        {
                            // A fresh string is built on each loop pass, so every slider's
                            // callback captures its own key and not a shared variable.
                            string storage = output + "." + key;
                            DialogBuilder.AddRow(mixer, label, DialogBuilder.SliderNumber(-200, 200, s.Get(storage, output == key ? 100 : 0), v =>
                            {
                                s.Set(storage, (float)v);
                                changed();
                            }, 1, "0"));
                        }
                    }
                    DialogBuilder.AddRow(form, Strings.AdjustmentEditor_OutputChannelColon, DialogBuilder.Combo<string>(new[] { (Strings.AdjustmentEditor_Red, "r"), (Strings.AdjustmentEditor_Green, "g"), (Strings.AdjustmentEditor_Blue, "b") }, output, value =>
                    {
                        output = value;
                        RebuildMixer();
                    }));
                    RebuildMixer();
                    DialogBuilder.AddFull(form, mixer);
                    Check(Strings.AdjustmentEditor_Monochrome, "monochrome");
                    break;
                case AdjustmentKind.ColorLookup:
                    // Color Lookup, Replace Color, Match Color and HDR Toning hand the same
                    // settings and callback to their own editors and add no rows to the form.
                    panel.Children.Add(ColorLookupEditor.Build(s, changed));
                    break;
                case AdjustmentKind.ReplaceColor:
                    panel.Children.Add(new ReplaceColorEditor(s, changed, histogramSource, host));
                    break;
                case AdjustmentKind.MatchColor:
                    panel.Children.Add(new MatchColorEditor(s, changed, histogramSource, host));
                    break;
                case AdjustmentKind.HdrToning:
                    panel.Children.Add(new HdrToningEditor(s, changed, histogramSource));
                    break;
                case AdjustmentKind.Posterize:
                    // The number of levels ranges from 2 to 255 and defaults to 4.
                    Slider(Strings.AdjustmentEditor_LevelsColon, "levels", 2, 255, 4);
                    break;
                case AdjustmentKind.Threshold:
                    // The histogram appears only when a source bitmap was given, and it shows only
                    // the first array that Histogram returns.
                    if (histogramSource != null) DialogBuilder.AddFull(form, new HistogramControl(Adjustments.Histogram(histogramSource)[0]) { Height = 80 });
                    Slider(Strings.AdjustmentEditor_ThresholdLevelColon, "level", 1, 255, 128);
                    break;
                case AdjustmentKind.GradientMap:
                    // A missing gradient is created and stored in the settings as soon as the
                    // editor is built, before any edit and without calling changed. It uses the
                    // host's foreground and background colors, or black and white when there is no
                    // host.
                    s.Gradient ??= host != null ? GradientDefinition.CreateDefault(host.Foreground, host.Background, "Foreground to Background") : GradientDefinition.CreateDefault(SKColors.Black, SKColors.White, "Foreground to Background");
                    var edit = new Button { Content = Strings.AdjustmentEditor_EditGradientEllipsis };
                    edit.Click += async (_, _) =>
                    {
                        // Editing needs both an owner Window and a host; if either is missing, the
                        // button does nothing.
                        if (TopLevel.GetTopLevel(edit) is not Window window || host == null) return;
                        var edited = await GradientEditorDialog.ShowAsync(window, s.Gradient, host);
                        if (edited != null)
                        {
                            s.Gradient = edited;
                            changed();
                        }
                    };
                    // The toggle handler reads s.Gradient at click time, so Reverse is set on
                    // whichever gradient object the settings hold at that moment.
                    var reverse = new CheckBox { Content = Strings.AdjustmentEditor_Reverse, IsChecked = s.Gradient.Reverse };
                    reverse.IsCheckedChanged += (_, _) =>
                    {
                        s.Gradient.Reverse = reverse.IsChecked == true;
                        changed();
                    };
                    DialogBuilder.AddFull(form, edit);
                    DialogBuilder.AddFull(form, reverse);
                    break;
                case AdjustmentKind.SelectiveColor:
                    // Nine color groups each keep four CMYK sliders under keys such as "blues.k".
                    // Each slider ranges from -100 to 100 and uses Get's default fallback.
                    string group = "reds";
                    var selective = DialogBuilder.Form();
                    void RebuildSelective()
                    {
                        selective.Children.Clear();
                        selective.RowDefinitions.Clear();
                        foreach (var (label, key) in new[] { (Strings.AdjustmentEditor_CyanColon, "c"), (Strings.AdjustmentEditor_MagentaColon, "m"), (Strings.AdjustmentEditor_YellowColon, "y"), (Strings.AdjustmentEditor_BlackColon, "k") })
                        {
                            string storage = group + "." + key;
                            DialogBuilder.AddRow(selective, label, DialogBuilder.SliderNumber(-100, 100, s.Get(storage), v =>
                            {
                                s.Set(storage, (float)v);
                                changed();
                            }, 1, "0"));
                        }
                    }
                    DialogBuilder.AddRow(form, Strings.AdjustmentEditor_ColorsColon, DialogBuilder.Combo<string>(new[] { (Strings.AdjustmentEditor_Reds, "reds"), (Strings.AdjustmentEditor_Yellows, "yellows"), (Strings.AdjustmentEditor_Greens, "greens"), (Strings.AdjustmentEditor_Cyans, "cyans"), (Strings.AdjustmentEditor_Blues, "blues"), (Strings.AdjustmentEditor_Magentas, "magentas"), (Strings.AdjustmentEditor_Whites, "whites"), (Strings.AdjustmentEditor_Neutrals, "neutrals"), (Strings.AdjustmentEditor_Blacks, "blacks") }, group, value =>
                    {
                        group = value;
                        RebuildSelective();
                    }));
                    RebuildSelective();
                    DialogBuilder.AddFull(form, selective);
                    break;
                default:
                    // Every kind not listed above gets only an informational text line.
                    DialogBuilder.AddFull(form, new TextBlock { Text = Strings.AdjustmentEditor_NoOptions });
                    break;
            }
            panel.Children.Add(form);
            return panel;
        }

        /// <summary>
        /// Edits per-channel input and output levels under keys such as "r.inWhite". When no source
        /// bitmap is given, it substitutes four zeroed 256-bin arrays so the histogram still has
        /// data, and Auto then does nothing.
        /// </summary>
        private static Control LevelsEditor(AdjustmentSettings s, System.Action changed, SKBitmap? source)
        {
            StackPanel panel = new StackPanel { Spacing = 6 };
            int[][] histograms = source != null ? Adjustments.Histogram(source) : new[] { new int[256], new int[256], new int[256], new int[256] };
            string channel = "rgb";
            var histogram = new HistogramControl(histograms[0]) { Height = 110 };
            var inputs = DialogBuilder.Form();
            void RebuildInputs()
            {
                inputs.Children.Clear();
                inputs.RowDefinitions.Clear();
                // Based on the channel mapping here, index 0 holds the composite histogram and 1
                // to 3 hold red, green and blue; switching channels swaps the displayed bins
                // before the sliders are rebuilt.
                histogram.Values = channel switch { "r" => histograms[1], "g" => histograms[2], "b" => histograms[3], _ => histograms[0] };
                // The fallbacks (inBlack 0, gamma 1, inWhite 255, outBlack 0, outWhite 255)
                // describe an identity mapping. Input black stops at 253 and input white starts at
                // 2, so neither slider can reach the far end of the other's range.
                DialogBuilder.AddRow(inputs, Strings.AdjustmentEditor_InputBlackColon, DialogBuilder.SliderNumber(0, 253, s.Get(channel + ".inBlack"), v =>
                {
                    s.Set(channel + ".inBlack", (float)v);
                    changed();
                }, 1, "0"));
                DialogBuilder.AddRow(inputs, Strings.AdjustmentEditor_GammaColon, DialogBuilder.SliderNumber(.1, 9.99, s.Get(channel + ".gamma", 1), v =>
                {
                    s.Set(channel + ".gamma", (float)v);
                    changed();
                }, .01, "0.00"));
                DialogBuilder.AddRow(inputs, Strings.AdjustmentEditor_InputWhiteColon, DialogBuilder.SliderNumber(2, 255, s.Get(channel + ".inWhite", 255), v =>
                {
                    s.Set(channel + ".inWhite", (float)v);
                    changed();
                }, 1, "0"));
                DialogBuilder.AddRow(inputs, Strings.AdjustmentEditor_OutputBlackColon, DialogBuilder.SliderNumber(0, 255, s.Get(channel + ".outBlack"), v =>
                {
                    s.Set(channel + ".outBlack", (float)v);
                    changed();
                }, 1, "0"));
                DialogBuilder.AddRow(inputs, Strings.AdjustmentEditor_OutputWhiteColon, DialogBuilder.SliderNumber(0, 255, s.Get(channel + ".outWhite", 255), v =>
                {
                    s.Set(channel + ".outWhite", (float)v);
                    changed();
                }, 1, "0"));
            }
            var channelPicker = DialogBuilder.Combo<string>(new[] { ("RGB", "rgb"), (Strings.AdjustmentEditor_Red, "r"), (Strings.AdjustmentEditor_Green, "g"), (Strings.AdjustmentEditor_Blue, "b") }, channel, value =>
            {
                channel = value;
                RebuildInputs();
            });
            var auto = new Button { Content = Strings.AdjustmentEditor_Auto };
            auto.Click += (_, _) =>
            {
                if (source == null) return;
                // Each entry produced by AutoLevels overwrites the matching key in the settings'
                // value store. The sliders are then rebuilt so they show the new numbers, and only
                // after that is changed called.
                foreach (var pair in Adjustments.AutoLevels(source).Values) s.Values[pair.Key] = pair.Value;
                RebuildInputs();
                changed();
            };
            var controlsGrid = DialogBuilder.Form();
            DialogBuilder.AddRow(controlsGrid, Strings.AdjustmentEditor_ChannelColon, channelPicker);
            panel.Children.Add(controlsGrid);
            panel.Children.Add(histogram);
            panel.Children.Add(inputs);
            panel.Children.Add(auto);
            // The first population runs after the panel is assembled, so the histogram and sliders
            // start on the composite channel.
            RebuildInputs();
            return panel;
        }

        /// <summary>
        /// The curve control receives the settings and the changed callback and handles point edits
        /// itself. It is always shown with the composite histogram, whichever channel is selected.
        /// </summary>
        private static Control CurvesEditor(AdjustmentSettings s, System.Action changed, SKBitmap? source)
        {
            var histogram = source != null ? Adjustments.Histogram(source)[0] : new int[256];
            var curve = new CurveControl(s, 0, histogram, changed) { Width = 256, Height = 256 };
            var panel = new StackPanel { Spacing = 6 };
            var form = DialogBuilder.Form();
            // The combo passes channel indices 0 to 3 straight to the curve control's Channel
            // property.
            DialogBuilder.AddRow(form, Strings.AdjustmentEditor_ChannelColon, DialogBuilder.Combo<int>(new[] { ("RGB", 0), (Strings.AdjustmentEditor_Red, 1), (Strings.AdjustmentEditor_Green, 2), (Strings.AdjustmentEditor_Blue, 3) }, 0, v => curve.Channel = v));
            var reset = new Button { Content = Strings.AdjustmentEditor_ResetChannel };
            // Reset applies only to the channel the curve control is currently showing.
            reset.Click += (_, _) => curve.ResetChannel();
            panel.Children.Add(form);
            panel.Children.Add(new Border { BorderBrush = Brushes.Gray, BorderThickness = new Thickness(1), Child = curve, HorizontalAlignment = HorizontalAlignment.Left });
            panel.Children.Add(new TextBlock { Text = Strings.AdjustmentEditor_CurvesHint, FontSize = 11, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            panel.Children.Add(reset);
            return panel;
        }
    }
}
