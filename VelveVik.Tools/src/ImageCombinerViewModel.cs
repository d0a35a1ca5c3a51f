/*
 * Keeps an ordered list of image paths and the layout options for combining them, writes every
 * option edit back into the shared options object and schedules a fresh preview. The option
 * properties start from the passed options. A change to any of them runs SaveOptions and then
 * UpdatePreview, and list edits reach UpdatePreview through OnImagesChanged. Both the preview and
 * the final combine give the services a request built by CreateRequest, which snapshots the paths
 * and a copy of the options. The preview bitmap is owned here and is disposed whenever it is
 * replaced or the view model is disposed.
 */
using Avalonia.Layout;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using VelveVik.HelpersLib;
using VelveVik.Tools.Localization;

namespace VelveVik.Tools;

/// <summary>Orders images and the layout options; the services make the preview and the result.</summary>
public partial class ImageCombinerViewModel : ImageFileListViewModel
{
    private readonly ImageCombinerOptions _options;
    private readonly ImageCombinerServices _services;
    private CancellationTokenSource? _previewCancellation;

    public ImageCombinerViewModel(ImageCombinerOptions options, ImageCombinerServices services, IEnumerable<string>? imageFiles)
    {
        _options = options;
        _services = services;
        // The options are copied into the properties before the PropertyChanged handler is
        // attached, so these assignments neither save the options nor start a preview.
        IsLayoutHorizontal = options.Orientation == Orientation.Horizontal;
        Alignment = (int)options.Alignment;
        Spacing = options.Space;
        WrapCount = options.WrapAfter;
        AutoFillBackground = options.AutoFillBackground;
        AddCommand = new AsyncRelayCommand(AddFromPickerAsync);
        RemoveCommand = new RelayCommand(RemoveSelected);
        MoveUpCommand = new RelayCommand(() => Move(-1));
        MoveDownCommand = new RelayCommand(() => Move(1));
        CombineCommand = new AsyncRelayCommand(CombineAsync);
        PropertyChanged += (_, e) =>
        {
            if (e.PropertyName is nameof(IsLayoutHorizontal))
            {
                // The alignment box loses its selection (-1) when its list of names is replaced; the alignment stays.
                int alignment = Alignment;
                OnPropertyChanged(nameof(Alignments));
                Alignment = alignment;
            }

            // Spacing and WrapCount are decimal?, so an emptied numeric box reaches SaveOptions as
            // null and is saved as 0.
            if (e.PropertyName is nameof(IsLayoutHorizontal) or nameof(Alignment) or nameof(Spacing) or nameof(WrapCount) or nameof(AutoFillBackground))
            {
                SaveOptions();
                UpdatePreview();
            }
        };
        AddFiles(imageFiles);
    }

    public IRelayCommand AddCommand { get; }
    public IRelayCommand RemoveCommand { get; }
    public IRelayCommand MoveUpCommand { get; }
    public IRelayCommand MoveDownCommand { get; }
    public IAsyncRelayCommand CombineCommand { get; }

    public ObservableCollection<string> ImagesList => Images;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanMoveUp), nameof(CanMoveDown))]
    public partial string? SelectedImage { get; set; }

    public bool CanRemove => HasSelectedImages;

    public bool CanMoveUp => SelectedImage is { } path && Images.IndexOf(path) > 0;

    /// <summary>
    /// True only when the selection is in the list and is not its last entry. With three images,
    /// for example, index 1 can move down and index 2 cannot.
    /// </summary>
    public bool CanMoveDown => SelectedImage is { } path && Images.IndexOf(path) is >= 0 and var index && index < Images.Count - 1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsLayoutVertical))]
    public partial bool IsLayoutHorizontal { get; set; }

    public bool IsLayoutVertical
    {
        get => !IsLayoutHorizontal;
        set => IsLayoutHorizontal = !value;
    }

    /// <summary>Across a row the images align top to bottom; across a column, left to right.</summary>
    public IReadOnlyList<string> Alignments => IsLayoutHorizontal
        ? [Strings.ImageCombinerViewModel_Top, Strings.ImageCombinerViewModel_Center, Strings.ImageCombinerViewModel_Bottom]
        : [Strings.ImageCombinerViewModel_Left, Strings.ImageCombinerViewModel_Center, Strings.ImageCombinerViewModel_Right];

    [ObservableProperty]
    public partial int Alignment { get; set; }

    [ObservableProperty]
    public partial decimal? Spacing { get; set; }

    [ObservableProperty]
    public partial decimal? WrapCount { get; set; }

    [ObservableProperty]
    public partial bool AutoFillBackground { get; set; }

    [ObservableProperty]
    public partial Bitmap? Image { get; set; }

    // Not CombineCommand.IsRunning: the command still counts as running while its finally block notifies.
    private bool _combining;

    public bool CanCombine => Images.Count >= 2 && !_combining;

    /// <summary>
    /// Hides the base text so that a single image gets its own wording. Any other count, zero
    /// included, uses the formatted count.
    /// </summary>
    public new string ImageCountText => Images.Count == 1
        ? Strings.ImageCombinerViewModel_One_image
        : string.Format(Strings.ImageCombinerViewModel_Image_count, Images.Count);

    protected override void OnImagesChanged()
    {
        OnPropertyChanged(nameof(CanCombine));
        OnPropertyChanged(nameof(CanMoveUp));
        OnPropertyChanged(nameof(CanMoveDown));
        UpdatePreview();
    }

    protected override void OnSelectionChanged() => OnPropertyChanged(nameof(CanRemove));

    private void Move(int step)
    {
        // Returns without moving when nothing is selected, when the selection is not in the list,
        // or when the target slot would fall outside the list. With four images, for example,
        // index 3 with step 1 gives 4, which is rejected.
        if (SelectedImage is not { } path || Images.IndexOf(path) is var index && (index + step < 0 || index + step >= Images.Count || index < 0))
        {
            return;
        }

        Images.Move(index, index + step);
        // Restores the selection to the moved path. The value is unchanged, so this raises no
        // notification, and CanMoveUp and CanMoveDown are therefore raised by hand below.
        SelectedImage = path;
        OnPropertyChanged(nameof(CanMoveUp));
        OnPropertyChanged(nameof(CanMoveDown));
    }

    private void SaveOptions()
    {
        _options.Orientation = IsLayoutHorizontal ? Orientation.Horizontal : Orientation.Vertical;
        // Clamped into 0..2, the three entries of Alignments, so a cleared selection (-1) is saved
        // as the first entry.
        _options.Alignment = (ImageCombinerAlignment)Math.Clamp(Alignment, 0, 2);
        // Decimal values are truncated toward zero, so a spacing of 7.9 is saved as 7. Null
        // becomes 0.
        _options.Space = (int)(Spacing ?? 0);
        _options.WrapAfter = (int)(WrapCount ?? 0);
        _options.AutoFillBackground = AutoFillBackground;
    }

    private ImageCombinerRequest CreateRequest()
    {
        SaveOptions();
        // Both the list and the fresh options object are copies, so later edits in the UI cannot
        // change a request the services already hold.
        return new ImageCombinerRequest(Images.ToList(), new ImageCombinerOptions
        {
            Orientation = _options.Orientation,
            Alignment = _options.Alignment,
            Space = _options.Space,
            WrapAfter = _options.WrapAfter,
            AutoFillBackground = _options.AutoFillBackground
        });
    }

    /// <summary>Rebuilds the preview a moment after the last change; needs two images.</summary>
    private async void UpdatePreview()
    {
        // Each call cancels the pending one. Only a run whose token is still uncancelled after the
        // delay and the service call sets the image.
        _previewCancellation?.Cancel();
        CancellationTokenSource cancellation = _previewCancellation = new CancellationTokenSource();
        if (Images.Count < 2)
        {
            SetImage(null);
            return;
        }

        try
        {
            await Task.Delay(150, cancellation.Token);
            // The token is not passed to the service, so a run that is overtaken during rendering
            // still finishes, and the check below discards its result.
            byte[]? png = await _services.CreatePreviewAsync(CreateRequest());
            if (!cancellation.IsCancellationRequested)
            {
                // A null result from the service clears the preview.
                SetImage(png is null ? null : new Bitmap(new MemoryStream(png)));
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            DebugHelper.WriteException(e, Strings.ImageCombinerViewModel_Preview_failed);
            SetImage(null);
        }
    }

    /// <summary>
    /// The new bitmap is published before the old one is disposed, so the bound property never
    /// holds a bitmap that has already been freed.
    /// </summary>
    private void SetImage(Bitmap? image)
    {
        Bitmap? old = Image;
        Image = image;
        old?.Dispose();
    }

    private async Task CombineAsync()
    {
        // _combining disables CanCombine for the whole run and is cleared in finally, so a failed
        // combine still re-enables the command.
        _combining = true;
        OnPropertyChanged(nameof(CanCombine));
        try
        {
            await _services.ProcessAsync(CreateRequest());
        }
        catch (Exception e)
        {
            DebugHelper.WriteException(e, Strings.ImageCombinerViewModel_Combine_failed);
        }
        finally
        {
            _combining = false;
            OnPropertyChanged(nameof(CanCombine));
        }
    }

    public override void Dispose()
    {
        // Cancels any pending preview so it cannot set a bitmap after this point, then frees the
        // current bitmap.
        _previewCancellation?.Cancel();
        SetImage(null);
        base.Dispose();
    }
}
