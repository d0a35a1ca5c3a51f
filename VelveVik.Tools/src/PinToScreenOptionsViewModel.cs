/*
 * Backs the pin options dialog: the constructor copies each field of a PinToScreenOptions into
 * bindable properties, the user edits those, and only SaveCommand writes them back into that same
 * object before raising CloseRequested with true. CancelCommand raises it with false and leaves
 * the object as it was. Numeric fields are nullable decimals, so an emptied input box is allowed;
 * Save turns null into a fixed fallback and truncates fractions. Placement travels as an index
 * into PlacementOptions, whose order follows the enum's numeric values.
 */
using Avalonia;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using VelveVik.AvaloniaUI.Helpers;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Edits a copy of the pin options; Save writes them back.</summary>
public partial class PinToScreenOptionsViewModel : ObservableObject
{
    /// <summary>
    /// The object Save writes into; it is shared with whoever opened the dialog, and nothing in it
    /// changes until Save runs.
    /// </summary>
    private readonly PinToScreenOptions _options;

    public PinToScreenOptionsViewModel(PinToScreenOptions options)
    {
        _options = options;
        InitialScale = options.InitialScale;
        ScaleStep = options.ScaleStep;
        InitialOpacityPercent = options.InitialOpacity;
        OpacityStepPercent = options.OpacityStep;
        HighQualityScaling = options.HighQualityScaling;
        // The enum value is used as a list index; clamping keeps an out-of-range saved value from
        // throwing, e.g. 12 selects index 8, the last entry.
        SelectedPlacement = PlacementOptions[Math.Clamp((int)options.Placement, 0, 8)];
        DefaultPositionOffset = options.PlacementOffset;
        KeepCenterPositionWhenResize = options.KeepCenterLocation;
        AlwaysOnTop = options.TopMost;
        ShowWindowShadow = options.Shadow;
        RoundedCornersAndBorder = options.Border;
        RoundedCornersAndBorderSize = options.BorderSize;
        RoundedCornersAndBorderColor = options.BorderColor;
        BackgroundColor = options.BackgroundColor;
        // Sizes go through decimal so the numeric inputs can bind to them; Save casts them back to
        // int.
        MinimizedImagePreviewWidth = (decimal)options.MinimizeSize.Width;
        MinimizedImagePreviewHeight = (decimal)options.MinimizeSize.Height;
        SaveCommand = new RelayCommand(Save);
        CancelCommand = new RelayCommand(() => CloseRequested?.Invoke(false));
    }

    /// <summary>
    /// Set by whatever hosts this view model to close the dialog; true means the options were
    /// saved, false that they were cancelled.
    /// </summary>
    public Action<bool>? CloseRequested { get; set; }

    public IRelayCommand SaveCommand { get; }
    public IRelayCommand CancelCommand { get; }

    /// <summary>In the order of <see cref="ContentAlignment"/>.</summary>
    public IReadOnlyList<string> PlacementOptions { get; } =
    [
        Strings.PinToScreenOptionsViewModel_Top_left, Strings.PinToScreenOptionsViewModel_Top_center, Strings.PinToScreenOptionsViewModel_Top_right,
        Strings.PinToScreenOptionsViewModel_Middle_left, Strings.PinToScreenOptionsViewModel_Center, Strings.PinToScreenOptionsViewModel_Middle_right,
        Strings.PinToScreenOptionsViewModel_Bottom_left, Strings.PinToScreenOptionsViewModel_Bottom_center, Strings.PinToScreenOptionsViewModel_Bottom_right
    ];

    [ObservableProperty] public partial decimal? InitialScale { get; set; }
    [ObservableProperty] public partial decimal? ScaleStep { get; set; }
    [ObservableProperty] public partial decimal? InitialOpacityPercent { get; set; }
    [ObservableProperty] public partial decimal? OpacityStepPercent { get; set; }
    [ObservableProperty] public partial bool HighQualityScaling { get; set; }
    [ObservableProperty] public partial string SelectedPlacement { get; set; }
    [ObservableProperty] public partial decimal? DefaultPositionOffset { get; set; }
    [ObservableProperty] public partial bool KeepCenterPositionWhenResize { get; set; }
    [ObservableProperty] public partial bool AlwaysOnTop { get; set; }
    [ObservableProperty] public partial bool ShowWindowShadow { get; set; }
    [ObservableProperty] public partial bool RoundedCornersAndBorder { get; set; }
    [ObservableProperty] public partial decimal? RoundedCornersAndBorderSize { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewRoundedCornersAndBorderColor))]
    public partial Color RoundedCornersAndBorderColor { get; set; }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(PreviewBackgroundColor))]
    public partial Color BackgroundColor { get; set; }

    [ObservableProperty] public partial decimal? MinimizedImagePreviewWidth { get; set; }
    [ObservableProperty] public partial decimal? MinimizedImagePreviewHeight { get; set; }

    /// <summary>
    /// A new brush is built on each read; the NotifyPropertyChangedFor on the colour makes the view
    /// read it again whenever the colour changes.
    /// </summary>
    public IBrush PreviewRoundedCornersAndBorderColor => new SolidColorBrush(RoundedCornersAndBorderColor);

    public IBrush PreviewBackgroundColor => new SolidColorBrush(BackgroundColor);

    private void Save()
    {
        // Null falls back to 100, 10, 100 and 10 for these four, the class defaults, but to 0 for
        // the offset and border size below rather than their defaults of 10 and 2; casts truncate,
        // so 12.9 stores 12.
        _options.InitialScale = (int)(InitialScale ?? 100);
        _options.ScaleStep = (int)(ScaleStep ?? 10);
        _options.InitialOpacity = (int)(InitialOpacityPercent ?? 100);
        _options.OpacityStep = (int)(OpacityStepPercent ?? 10);
        _options.HighQualityScaling = HighQualityScaling;
        // IndexOf gives -1 for a string not in the list, and Math.Max turns that into 0, the first
        // placement.
        _options.Placement = (ContentAlignment)Math.Max(0, ((IList<string>)PlacementOptions).IndexOf(SelectedPlacement));
        _options.PlacementOffset = (int)(DefaultPositionOffset ?? 0);
        _options.KeepCenterLocation = KeepCenterPositionWhenResize;
        _options.TopMost = AlwaysOnTop;
        _options.Shadow = ShowWindowShadow;
        _options.Border = RoundedCornersAndBorder;
        _options.BorderSize = (int)(RoundedCornersAndBorderSize ?? 0);
        _options.BorderColor = RoundedCornersAndBorderColor;
        _options.BackgroundColor = BackgroundColor;
        // An emptied width or height becomes 100.
        _options.MinimizeSize = new System.Drawing.Size((int)(MinimizedImagePreviewWidth ?? 100), (int)(MinimizedImagePreviewHeight ?? 100));
        // Raised only after every field is written, so a listener reading the options sees the
        // saved values.
        CloseRequested?.Invoke(true);
    }
}
