/*
 * Shows the image comparer view. The constructor creates the view model, makes it the data
 * context, and gives it a file-picker callback so it can ask the window for an image path. The
 * view model is disposed when the window closes.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using VelveVik.AvaloniaUI.Theming;
using VelveVik.Tools.Localization;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VelveVik.Tools
{
    public partial class ImageComparerWindow : Window
    {
        private readonly ImageComparerViewModel _viewModel;

        public ImageComparerWindow()
        {
            _viewModel = new ImageComparerViewModel();
            // Set before the XAML loads, so bindings find the view model as soon as they are
            // created.
            DataContext = _viewModel;

            InitializeComponent();
            RequestedThemeVariant = ThemeManager.GetCurrentTheme();

            _viewModel.SelectImageFileRequested = SelectImageFileAsync;

            Closed += (_, _) => _viewModel.Dispose();
        }

        private void InitializeComponent()
        {
            AvaloniaXamlLoader.Load(this);
        }

        private async Task<string?> SelectImageFileAsync(string title)
        {
            IReadOnlyList<IStorageFile> files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
            {
                Title = title,
                AllowMultiple = false,
                FileTypeFilter = [FilePickerFileTypes.ImageAll]
            });

            // Returns the local path of the single chosen file, or null when no file is picked.
            return files.Count > 0 ? files[0].Path.LocalPath : null;
        }
    }
}
