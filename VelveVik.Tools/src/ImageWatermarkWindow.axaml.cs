/*
 * Builds the image watermark window's whole visual tree in code and binds it to a new
 * ImageWatermarkViewModel set as DataContext. InitializeComponent lays out three columns (file
 * list, option cards and the before/after preview) above a right-aligned Apply button, and the
 * static Create helpers produce each labelled row. Controls reach the view model through bindings
 * by property name. Two event handlers push the list selection, and a file picked by clicking the
 * preview, into SelectedImagePath. Colours and brushes come from theme resources through
 * BindResource.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Controls;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.Tools.Controls;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

public partial class ImageWatermarkWindow : Window
{
    /// <summary>
    /// Resource key for muted text and icons: the image count, the empty-list hint, the status
    /// text, the preview info and the placeholder icon.
    /// </summary>
    private const string SecondaryTextBrushKey = "VelveVik.Brush.Text.Secondary";

    /// <summary>
    /// Assigned inside CreateImagesPanel; the null! start value means it must not be used before
    /// InitializeComponent has run.
    /// </summary>
    private ListBox ImagesList = null!;

    /// <summary>
    /// Bindings created in InitializeComponent stay without a source until the DataContext
    /// assignment below gives them the view model.
    /// </summary>
    public ImageWatermarkWindow()
    {
        InitializeComponent();
        DataContext = new ImageWatermarkViewModel();
    }

    /// <summary>
    /// Copies the primary selected item into the view model alongside the two-way SelectedItem
    /// binding; with SelectionMode.Multiple only that one item reaches SelectedImagePath, and a
    /// non-string item gives null.
    /// </summary>
    private void OnSelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        if (DataContext is ImageWatermarkViewModel viewModel)
        {
            viewModel.SelectedImagePath = ImagesList.SelectedItem as string;
        }
    }

    /// <summary>
    /// The picker starts at the current image, and the chosen file becomes SelectedImagePath
    /// directly without being added to Images.
    /// </summary>
    private async void OnPreviewPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (DataContext is not ImageWatermarkViewModel viewModel)
        {
            return;
        }

        if ((await BrowseFiles.SelectFilesAsync(FileDialogUtils.CreateBrowseOptions(viewModel.SelectedImagePath)))?.FirstOrDefault() is { } item)
        {
            viewModel.SelectedImagePath = item.TryGetLocalPath();
        }
    }

    /// <summary>
    /// The minimum width of 1000 leaves the preview column 244: the 340 and 360 fixed columns plus
    /// two 12 gaps and two 16 margins take 756. Order matters at the end: CreateImagesPanel must
    /// already have assigned ImagesList before the name scope registers it.
    /// </summary>
    private void InitializeComponent()
    {
        Title = Strings.ImageWatermarkWindow_Image_watermark;
        Width = 1220;
        Height = 700;
        MinWidth = 1000;
        MinHeight = 600;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        Grid panelsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("340,360,*"),
            ColumnSpacing = 12
        };
        Grid.SetRow(panelsGrid, 0);
        panelsGrid.Children.Add(CreateImagesPanel());
        panelsGrid.Children.Add(CreateOptionsPanel());
        panelsGrid.Children.Add(CreatePreviewPanel());

        Grid mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("*,Auto"),
            Margin = new Thickness(16),
            RowSpacing = 12
        };
        mainGrid.Children.Add(panelsGrid);
        mainGrid.Children.Add(CreateApplyButton());

        Grid rootGrid = new Grid();
        BindResource(rootGrid, Panel.BackgroundProperty, "VelveVik.Brush.Background.Main");
        rootGrid.Children.Add(mainGrid);
        Content = rootGrid;

        NameScope nameScope = new NameScope();
        nameScope.Register("ImagesList", ImagesList);
        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    /// <summary>
    /// Two rows: a toolbar with Add, Remove and the count, and below it the list with an
    /// empty-state hint stacked in the same cell.
    /// </summary>
    private Control CreateImagesPanel()
    {
        Grid toolbarGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*"),
            ColumnSpacing = 8
        };
        Grid.SetRow(toolbarGrid, 0);

        Button addButton = AddToColumn(toolbarGrid, new Button
        {
            Content = CreateIconText("app/plus", Strings.ImageThumbnailerWindow_Add)
        }, 0);
        // Bound by nameof, so a renamed command property breaks the build instead of leaving the
        // button silently inert.
        addButton.Bind(Button.CommandProperty, new Binding(nameof(ImageWatermarkViewModel.AddCommand)));

        Button removeButton = AddToColumn(toolbarGrid, new Button
        {
            Content = new IconPresenter { Icon = "app/trash" }
        }, 1);
        removeButton.Bind(Button.CommandProperty, new Binding(nameof(ImageWatermarkViewModel.RemoveCommand)));
        // Besides the command's own CanExecute, IsEnabled follows HasSelectedImage; both depend on
        // SelectedImagePath.
        removeButton.Bind(InputElement.IsEnabledProperty, new Binding(nameof(ImageWatermarkViewModel.HasSelectedImage)));

        TextBlock countText = AddToColumn(toolbarGrid, new TextBlock
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        }, 2);
        // Shows the count from ImageCountText, which the view model raises on every collection
        // change.
        countText.Bind(TextBlock.TextProperty, new Binding(nameof(ImageWatermarkViewModel.ImageCountText)));
        BindResource(countText, TextBlock.ForegroundProperty, SecondaryTextBrushKey);

        // Multiple selection is allowed, but only SelectedItem is bound, so the view model sees
        // one path at a time; each entry is shown as its full path.
        ImagesList = new ListBox
        {
            Name = "ImagesList",
            SelectionMode = SelectionMode.Multiple,
            ItemTemplate = new FuncDataTemplate<string>((path, _) => new TextBlock { Text = path })
        };
        ImagesList.Bind(ItemsControl.ItemsSourceProperty, new Binding(nameof(ImageWatermarkViewModel.Images)));
        // TwoWay lets the view model move the selection, e.g. Remove selecting the last entry or
        // Apply clearing it to null.
        ImagesList.Bind(SelectingItemsControl.SelectedItemProperty, new Binding(nameof(ImageWatermarkViewModel.SelectedImagePath)) { Mode = BindingMode.TwoWay });
        // Registering for both Direct and Bubble routes catches the event however it is raised for
        // this list.
        ImagesList.AddHandler(SelectingItemsControl.SelectionChangedEvent, OnSelectionChanged, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // IsHitTestVisible false lets pointer input pass through the hint to the list underneath.
        StackPanel emptyState = new StackPanel
        {
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
            Spacing = 8,
            IsHitTestVisible = false
        };
        // The leading ! negates the bound value, so the hint shows only while HasImages is false.
        emptyState.Bind(Visual.IsVisibleProperty, new Binding("!" + nameof(ImageWatermarkViewModel.HasImages)));

        IconPresenter dropIcon = new IconPresenter
        {
            Icon = "app/drag-drop-upload",
            FontSize = 42,
            HorizontalAlignment = HorizontalAlignment.Center
        };
        BindResource(dropIcon, IconPresenter.ForegroundProperty, SecondaryTextBrushKey);
        emptyState.Children.Add(dropIcon);

        TextBlock dropText = new TextBlock { Text = Strings.ImageThumbnailerWindow_Drop_images_here_or_use_the_Add_button };
        BindResource(dropText, TextBlock.ForegroundProperty, SecondaryTextBrushKey);
        emptyState.Children.Add(dropText);

        // List and hint share one cell; the hint is added later and draws on top.
        Grid listGrid = new Grid();
        Grid.SetRow(listGrid, 1);
        listGrid.Children.Add(ImagesList);
        listGrid.Children.Add(emptyState);

        Grid panelGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,*"),
            RowSpacing = 10
        };
        panelGrid.Children.Add(toolbarGrid);
        panelGrid.Children.Add(listGrid);

        // Column 0 of the three-column layout.
        Border panel = CreateToolPanel(panelGrid);
        Grid.SetColumn(panel, 0);
        return panel;
    }

    /// <summary>
    /// Three stacked cards inside a vertically scrolling viewer: watermark settings, output
    /// settings and a status card. Text-only and image-only rows sit in sub-panels whose visibility
    /// follows IsTextWatermark and IsImageWatermark, so one set shows at a time; position, margin,
    /// opacity and rotation stay visible for both.
    /// </summary>
    private Control CreateOptionsPanel()
    {
        StackPanel watermarkPanel = new StackPanel { Spacing = 10 };
        watermarkPanel.Children.Add(CreateTextBlock(Strings.ImageWatermarkWindow_Watermark, "section-heading"));
        watermarkPanel.Children.Add(CreateComboRow(Strings.ImageWatermarkWindow_Watermark_type,
            nameof(ImageWatermarkViewModel.WatermarkTypes), nameof(ImageWatermarkViewModel.WatermarkTypeIndex)));

        StackPanel textWatermarkPanel = new StackPanel { Spacing = 10 };
        textWatermarkPanel.Bind(Visual.IsVisibleProperty, new Binding(nameof(ImageWatermarkViewModel.IsTextWatermark)));

        // CreateLabeledGrid already placed the label in column 0, so the editor goes into column
        // 1.
        Grid textRow = CreateLabeledGrid("110,*", 10, Strings.DirectoryIndexerViewModel_Text);
        TextBox textBox = AddToColumn(textRow, new TextBox(), 1);
        textBox.Bind(TextBox.TextProperty, new Binding(nameof(ImageWatermarkViewModel.WatermarkText)));
        textWatermarkPanel.Children.Add(textRow);

        // Font size editor limited to 1 through 500.
        textWatermarkPanel.Children.Add(CreateNumericRow(Strings.ImageWatermarkWindow_Font_size, 1, 500, nameof(ImageWatermarkViewModel.TextFontSize)));
        textWatermarkPanel.Children.Add(CreateColorRow(Strings.MonitorTestWindow_Color, nameof(ImageWatermarkViewModel.TextColor)));
        watermarkPanel.Children.Add(textWatermarkPanel);

        StackPanel imageWatermarkPanel = new StackPanel { Spacing = 10 };
        imageWatermarkPanel.Bind(Visual.IsVisibleProperty, new Binding(nameof(ImageWatermarkViewModel.IsImageWatermark)));

        // Label, the current path as read-only text, and a Browse button in an Auto column.
        Grid imageRow = CreateLabeledGrid("110,*,Auto", 8, Strings.AnalyzeImageWindow_Image);
        AddToColumn(imageRow, CreateBoundTextBlock(nameof(ImageWatermarkViewModel.WatermarkImagePath), "path-text"), 1);
        Button browseImageButton = AddToColumn(imageRow, new Button { Content = Strings.ImageThumbnailerWindow_Browse }, 2);
        browseImageButton.Bind(Button.CommandProperty, new Binding(nameof(ImageWatermarkViewModel.BrowseWatermarkImageCommand)));
        imageWatermarkPanel.Children.Add(imageRow);

        // Range 1 to 100 percent; the read-out formats 20 as "20%".
        imageWatermarkPanel.Children.Add(CreateSliderRow(Strings.ImageWatermarkWindow_Scale, 1, 100,
            nameof(ImageWatermarkViewModel.WatermarkScalePercentage), "{0:0}%"));
        watermarkPanel.Children.Add(imageWatermarkPanel);

        watermarkPanel.Children.Add(CreateComboRow(Strings.ImageWatermarkWindow_Position,
            nameof(ImageWatermarkViewModel.WatermarkPositions), nameof(ImageWatermarkViewModel.WatermarkPositionIndex)));
        // Margin editor from 0 to 10000.
        watermarkPanel.Children.Add(CreateNumericRow(Strings.ImageWatermarkWindow_Margin, 0, 10000, nameof(ImageWatermarkViewModel.WatermarkMargin)));
        watermarkPanel.Children.Add(CreateSliderRow(Strings.InspectWindowWindow_Opacity, 0, 100,
            nameof(ImageWatermarkViewModel.WatermarkOpacityPercentage), "{0:0}%"));
        // Range -180 to 180 degrees; -45 reads "-45°".
        watermarkPanel.Children.Add(CreateSliderRow(Strings.ImageWatermarkWindow_Rotation, -180, 180,
            nameof(ImageWatermarkViewModel.WatermarkRotation), "{0:0}°"));

        Border watermarkBorder = CreateToolPanel(watermarkPanel);
        // A local Padding outranks any value coming from the tool-panel style class.
        watermarkBorder.Padding = new Thickness(16);

        StackPanel outputPanel = new StackPanel { Spacing = 10 };
        outputPanel.Children.Add(CreateTextBlock(Strings.ImageThumbnailerWindow_Output, "section-heading"));
        outputPanel.Children.Add(CreateComboRow(Strings.DirectoryIndexerWindow_Output_format,
            nameof(ImageWatermarkViewModel.OutputFormats), nameof(ImageWatermarkViewModel.OutputFormatIndex)));

        // Quality and background colour rows show only for JPEG, the one format where Apply uses
        // them.
        Grid jpegQualityRow = CreateSliderRow(Strings.ImageThumbnailerWindow_JPEG_quality, 0, 100,
            nameof(ImageWatermarkViewModel.JpegQuality), "{0:0}%");
        jpegQualityRow.Bind(Visual.IsVisibleProperty, new Binding(nameof(ImageWatermarkViewModel.IsJpegOutput)));
        outputPanel.Children.Add(jpegQualityRow);

        Grid backgroundColorRow = CreateColorRow(Strings.PinToScreenOptionsWindow_Background_color, nameof(ImageWatermarkViewModel.BackgroundColor));
        backgroundColorRow.Bind(Visual.IsVisibleProperty, new Binding(nameof(ImageWatermarkViewModel.IsJpegOutput)));
        outputPanel.Children.Add(backgroundColorRow);

        // Label and editor are separate children here because the template box spans the full card
        // width.
        outputPanel.Children.Add(CreateTextBlock(Strings.ImageThumbnailerWindow_File_name_template, "row-label"));

        TextBox filenameTemplateBox = new TextBox();
        filenameTemplateBox.Bind(TextBox.TextProperty, new Binding(nameof(ImageWatermarkViewModel.FilenameTemplate)));
        outputPanel.Children.Add(filenameTemplateBox);

        // Path text fills the row and the Browse button takes only the width it needs.
        Grid outputDirectoryRow = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 8
        };
        AddToColumn(outputDirectoryRow, CreateBoundTextBlock(nameof(ImageWatermarkViewModel.OutputDirectory), "path-text"), 0);
        Button browseOutputButton = AddToColumn(outputDirectoryRow, new Button { Content = Strings.ImageThumbnailerWindow_Browse }, 1);
        browseOutputButton.Bind(Button.CommandProperty, new Binding(nameof(ImageWatermarkViewModel.BrowseOutputDirectoryCommand)));
        outputPanel.Children.Add(outputDirectoryRow);

        Border outputBorder = CreateToolPanel(outputPanel);
        outputBorder.Padding = new Thickness(16);

        TextBlock statusText = new TextBlock { TextWrapping = TextWrapping.Wrap };
        // StatusMessage and HasStatusMessage are plain string paths; unlike nameof, a renamed
        // source property isn't caught by the compiler and the binding just stays empty.
        statusText.Bind(TextBlock.TextProperty, new Binding("StatusMessage"));
        BindResource(statusText, TextBlock.ForegroundProperty, SecondaryTextBrushKey);

        Border statusBorder = CreateToolPanel(statusText);
        statusBorder.Bind(Visual.IsVisibleProperty, new Binding("HasStatusMessage"));

        StackPanel optionsPanel = new StackPanel { Spacing = 12 };
        optionsPanel.Children.Add(watermarkBorder);
        optionsPanel.Children.Add(outputBorder);
        optionsPanel.Children.Add(statusBorder);

        // With horizontal scrolling disabled the cards are measured against the column's 360 width
        // instead of unlimited width.
        ScrollViewer scrollViewer = new ScrollViewer
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled,
            Content = optionsPanel
        };
        // Middle column of the three-column layout.
        Grid.SetColumn(scrollViewer, 1);
        return scrollViewer;
    }

    /// <summary>
    /// Header with file name and info, then a body row where a loading bar sits over the comparison
    /// preview and a placeholder icon.
    /// </summary>
    private Control CreatePreviewPanel()
    {
        Grid headerGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,Auto"),
            ColumnSpacing = 10
        };
        // PreviewFileName and PreviewInfo are string paths, so renames on the source side are not
        // checked at compile time.
        AddToColumn(headerGrid, CreateBoundTextBlock("PreviewFileName", "path-text"), 0);
        TextBlock infoText = AddToColumn(headerGrid, CreateBoundTextBlock("PreviewInfo", null), 1);
        BindResource(infoText, TextBlock.ForegroundProperty, SecondaryTextBrushKey);

        Border headerBorder = new Border
        {
            BorderThickness = new Thickness(0, 0, 0, 1),
            Padding = new Thickness(12, 10, 12, 10),
            Child = headerGrid
        };
        Grid.SetRow(headerBorder, 0);
        BindResource(headerBorder, Border.BackgroundProperty, "VelveVik.Brush.Background.Toolbar");
        BindResource(headerBorder, Border.BorderBrushProperty, "VelveVik.Brush.Border");

        // Indeterminate 4-pixel bar pinned to the top of row 1; ZIndex 1 keeps it above the
        // preview grid that shares that row.
        ProgressBar progressBar = new ProgressBar
        {
            IsIndeterminate = true,
            Height = 4,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            VerticalAlignment = VerticalAlignment.Top,
            ZIndex = 1
        };
        Grid.SetRow(progressBar, 1);
        progressBar.Bind(Visual.IsVisibleProperty, new Binding("IsLoading"));

        // The left side shows the original and the right side the watermarked result. Hit
        // testing is off so clicks reach the border's file-picker handler.
        ImageComparisonSlider comparisonSlider = new ImageComparisonSlider
        {
            StretchDirection = StretchDirection.DownOnly,
            IsHitTestVisible = false
        };
        // Left and right images come from LeftBitmap and RightBitmap, bound by string path.
        comparisonSlider.Bind(ImageComparisonSlider.LeftImageProperty, new Binding("LeftBitmap"));
        comparisonSlider.Bind(ImageComparisonSlider.RightImageProperty, new Binding("RightBitmap"));

        // A fully transparent brush, unlike a null background, makes the whole border area
        // hit-testable, so OnPreviewPointerPressed fires on clicks over empty space as well.
        Border previewBorder = new Border
        {
            Margin = new Thickness(12),
            Cursor = new Cursor(StandardCursorType.Hand),
            Background = new ImmutableSolidColorBrush(0x00FFFFFFu),
            Child = comparisonSlider
        };
        // The preview shows only while HasPreview is true; otherwise the placeholder can show in
        // the same cell.
        previewBorder.Bind(Visual.IsVisibleProperty, new Binding("HasPreview"));
        previewBorder.AddHandler(InputElement.PointerPressedEvent, OnPreviewPointerPressed, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        IconPresenter placeholderIcon = new IconPresenter
        {
            Icon = "app/image",
            FontSize = 54,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center
        };
        // Same ! negation as the list hint: the icon shows only when there are no images.
        placeholderIcon.Bind(Visual.IsVisibleProperty, new Binding("!" + nameof(ImageWatermarkViewModel.HasImages)));
        BindResource(placeholderIcon, IconPresenter.ForegroundProperty, SecondaryTextBrushKey);

        Grid previewGrid = new Grid();
        Grid.SetRow(previewGrid, 1);
        previewGrid.Children.Add(previewBorder);
        previewGrid.Children.Add(placeholderIcon);

        Grid panelGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*") };
        panelGrid.Children.Add(headerBorder);
        panelGrid.Children.Add(progressBar);
        panelGrid.Children.Add(previewGrid);

        Border panel = CreateToolPanel(panelGrid);
        // Zero padding lets the header border reach the card edges, and ClipToBounds keeps the
        // preview's drawing inside the panel.
        panel.Padding = new Thickness(0);
        panel.ClipToBounds = true;
        Grid.SetColumn(panel, 2);
        return panel;
    }

    /// <summary>
    /// Enabled only while CanAddWatermark is true, so it stays disabled on an empty list, including
    /// right after Apply clears it.
    /// </summary>
    private Control CreateApplyButton()
    {
        Button applyButton = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Right,
            Content = CreateIconText("app/stamp", Strings.ImageWatermarkWindow_Apply_watermark)
        };
        Grid.SetRow(applyButton, 1);
        applyButton.Bind(Button.CommandProperty, new Binding(nameof(ImageWatermarkViewModel.ApplyCommand)));
        applyButton.Bind(InputElement.IsEnabledProperty, new Binding(nameof(ImageWatermarkViewModel.CanAddWatermark)));
        return applyButton;
    }

    /// <summary>
    /// Cards take their look from styles matching the tool-panel class.
    /// </summary>
    private static Border CreateToolPanel(Control child)
    {
        Border border = new Border { Child = child };
        border.Classes.Add("tool-panel");
        return border;
    }

    /// <summary>
    /// Icon followed by its label in one horizontal row, 8 apart.
    /// </summary>
    private static StackPanel CreateIconText(string icon, string text)
    {
        StackPanel panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Spacing = 8
        };
        panel.Children.Add(new IconPresenter { Icon = icon });
        panel.Children.Add(new TextBlock { Text = text });
        return panel;
    }

    /// <summary>
    /// The class name selects a style such as section-heading or row-label.
    /// </summary>
    private static TextBlock CreateTextBlock(string text, string className)
    {
        TextBlock textBlock = new TextBlock { Text = text };
        textBlock.Classes.Add(className);
        return textBlock;
    }

    /// <summary>
    /// Text comes from a binding rather than a fixed value; a null className adds no style class.
    /// </summary>
    private static TextBlock CreateBoundTextBlock(string path, string? className)
    {
        TextBlock textBlock = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        if (className != null)
        {
            textBlock.Classes.Add(className);
        }
        textBlock.Bind(TextBlock.TextProperty, new Binding(path));
        return textBlock;
    }

    /// <summary>
    /// The label has no Grid.Column set, so it lands in column 0; callers add editors to the later
    /// columns.
    /// </summary>
    private static Grid CreateLabeledGrid(string columns, double spacing, string label)
    {
        Grid grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions(columns),
            ColumnSpacing = spacing
        };
        grid.Children.Add(CreateTextBlock(label, "row-label"));
        return grid;
    }

    /// <summary>
    /// Returns the control with its own type so callers can go on to bind it.
    /// </summary>
    private static T AddToColumn<T>(Grid grid, T control, int column) where T : Control
    {
        Grid.SetColumn(control, column);
        grid.Children.Add(control);
        return control;
    }

    /// <summary>
    /// SelectedIndex binds to the view model's int index properties, which its Get helpers map back
    /// to values with fallbacks for -1.
    /// </summary>
    private static Grid CreateComboRow(string label, string itemsPath, string indexPath)
    {
        Grid grid = CreateLabeledGrid("110,*", 10, label);
        ComboBox comboBox = AddToColumn(grid, new ComboBox(), 1);
        comboBox.Bind(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
        comboBox.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding(indexPath));
        return grid;
    }

    /// <summary>
    /// FormatString "0" shows whole numbers, and Minimum and Maximum set the editable range.
    /// </summary>
    private static Grid CreateNumericRow(string label, decimal minimum, decimal maximum, string path)
    {
        Grid grid = CreateLabeledGrid("110,*", 10, label);
        NumericUpDown numericUpDown = AddToColumn(grid, new NumericUpDown
        {
            Minimum = minimum,
            Maximum = maximum,
            FormatString = "0"
        }, 1);
        numericUpDown.Bind(NumericUpDown.ValueProperty, new Binding(path));
        return grid;
    }

    /// <summary>
    /// Alpha is both hidden and disabled, so only RGB is picked; TwoWay makes each pick write back
    /// to the view model.
    /// </summary>
    private static Grid CreateColorRow(string label, string path)
    {
        Grid grid = CreateLabeledGrid("110,*", 10, label);
        ColorPicker colorPicker = AddToColumn(grid, new ColorPicker
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            IsAlphaEnabled = false,
            IsAlphaVisible = false
        }, 1);
        colorPicker.Bind(ColorView.ColorProperty, new Binding(path) { Mode = BindingMode.TwoWay });
        return grid;
    }

    /// <summary>
    /// Slider and read-out bind to the same path, so the number beside the slider changes as it
    /// moves.
    /// </summary>
    private static Grid CreateSliderRow(string label, double minimum, double maximum, string path, string format)
    {
        Grid grid = CreateLabeledGrid("110,*,Auto", 10, label);
        Slider slider = AddToColumn(grid, new Slider
        {
            Minimum = minimum,
            Maximum = maximum
        }, 1);
        slider.Bind(RangeBase.ValueProperty, new Binding(path));

        TextBlock valueText = AddToColumn(grid, new TextBlock
        {
            MinWidth = 40,
            HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Center
        }, 2);
        valueText.Bind(TextBlock.TextProperty, new Binding(path) { StringFormat = format });
        return grid;
    }

    /// <summary>
    /// GetResourceObservable keeps the property following the resource, so a theme change reaches
    /// the control without rebinding.
    /// </summary>
    private static void BindResource(Control control, AvaloniaProperty property, string key)
    {
        control.Bind(property, control.GetResourceObservable(key));
    }
}
