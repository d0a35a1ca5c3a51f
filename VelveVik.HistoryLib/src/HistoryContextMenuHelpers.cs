/*
 * Decides which history context-menu entries to show for the current selection and hides
 * separators and submenus that filtering leaves with no purpose. UpdateVisibility first reduces
 * the selection to two kinds of flag: per-file flags, which need exactly one selected item whose
 * file exists on disk, and "any" flags, which hold if at least one selected item has the value. It
 * then passes a predicate keyed on each menu item's Name to UpdateItems, which walks the menu
 * tree. Actions that call into the host also need the matching HistoryWindowServices callback to
 * be non-null.
 */
using Avalonia.Controls;
using VelveVik.HelpersLib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace VelveVik.HistoryLib
{
    internal static class HistoryContextMenuHelpers
    {
        public static void UpdateVisibility(ContextMenu menu, HistoryItem[] selected,
            HistoryWindowServices services)
        {
            // The per-file flags below hold only for a single selection, so item is null whenever
            // more or fewer than one item is selected.
            bool single = selected.Length == 1;
            HistoryItem item = single ? selected[0] : null;
            bool file = single && File.Exists(item.FilePath);
            bool imageFile = file && FileHelpers.IsImageFile(item.FilePath);
            bool textFile = file && FileHelpers.IsTextFile(item.FilePath);

            // These flags look across the whole selection, so copy and delete actions stay
            // available for multi-selections as long as at least one item qualifies.
            bool hasFile = selected.Any(x => File.Exists(x.FilePath));
            bool hasPath = selected.Any(x => !string.IsNullOrWhiteSpace(x.FilePath));
            bool hasFolder = selected.Any(x => !string.IsNullOrWhiteSpace(Path.GetDirectoryName(x.FilePath)));
            bool hasUrl = selected.Any(x => !string.IsNullOrWhiteSpace(x.URL));
            bool hasShortUrl = selected.Any(x => !string.IsNullOrWhiteSpace(x.ShortenedURL));
            bool hasThumbnailUrl = selected.Any(x => !string.IsNullOrWhiteSpace(x.ThumbnailURL));
            bool hasDeletionUrl = selected.Any(x => !string.IsNullOrWhiteSpace(x.DeletionURL));
            // This applies the same image-file check to the URL string rather than to a local
            // file.
            bool hasImageUrl = selected.Any(x => !string.IsNullOrWhiteSpace(x.URL) && FileHelpers.IsImageFile(x.URL));
            // A linked image needs both an image URL and a thumbnail URL on the same item.
            bool hasLinkedImage = selected.Any(x => !string.IsNullOrWhiteSpace(x.URL) && FileHelpers.IsImageFile(x.URL)
                && !string.IsNullOrWhiteSpace(x.ThumbnailURL));

            UpdateItems(menu.Items, menuItem =>
            {
                switch (menuItem.Name)
                {
                    // The open actions act on one item, so they need a single selection as well as
                    // the value.
                    case "OpenUrlMenu": return single && hasUrl;
                    case "OpenShortUrlMenu": return single && hasShortUrl;
                    case "OpenThumbnailUrlMenu": return single && hasThumbnailUrl;
                    case "OpenDeletionUrlMenu": return single && hasDeletionUrl;
                    case "OpenFileMenu":
                    case "OpenFolderMenu":
                    case "RenameMenu": return file;
                    case "CopyUrlMenu":
                    case "CopyHtmlLinkMenu":
                    case "CopyMarkdownLinkMenu":
                    case "CopyForumLinkMenu": return hasUrl;
                    case "CopyShortUrlMenu": return hasShortUrl;
                    case "CopyThumbnailUrlMenu": return hasThumbnailUrl;
                    case "CopyDeletionUrlMenu": return hasDeletionUrl;
                    case "CopyFileMenu":
                    case "DeleteFileMenu": return hasFile;
                    case "CopyImageMenu": return imageFile;
                    case "CopyTextMenu": return textFile;
                    case "CopyFilePathMenu":
                    case "CopyFileNameMenu":
                    case "CopyFileNameExtensionMenu": return hasPath;
                    case "CopyFolderMenu": return hasFolder;
                    case "CopyHtmlImageMenu":
                    case "CopyForumImageMenu":
                    case "CopyMarkdownImageMenu": return hasImageUrl;
                    case "CopyHtmlLinkedImageMenu":
                    case "CopyForumLinkedImageMenu":
                    case "CopyMarkdownLinkedImageMenu": return hasLinkedImage;
                    case "TagMenu":
                    case "EditMenu": return single;
                    // Preview is shown if the host supplies either the single-image or the
                    // multi-image callback.
                    case "PreviewMenu": return imageFile && (services.ShowImage is not null || services.ShowImages is not null);
                    case "UploadMenu": return file && services.UploadFile is not null;
                    case "EditImageMenu": return imageFile && services.EditImage is not null;
                    case "EditImageInPhotoEditorMenu": return imageFile && services.EditImageInPhotoEditor is not null;
                    // The null-forgiving item is sound here because file is true only when the
                    // selection has exactly one item.
                    case "TrimVideoMenu": return file && FileHelpers.IsVideoFile(item!.FilePath) && services.TrimVideo is not null;
                    case "TrimAnimatedGifMenu": return file && string.Equals(Path.GetExtension(item!.FilePath), ".gif", StringComparison.OrdinalIgnoreCase) && services.TrimAnimatedGif is not null;
                    case "PinMenu": return imageFile && services.PinToScreen is not null;
                    case "AnalyzeMenu": return imageFile && services.AnalyzeImage is not null;
                    // Any menu item whose name is not listed is visible whenever something is
                    // selected, and hidden for an empty selection.
                    default: return selected.Length > 0;
                }
            });
        }

        /// <summary>
        /// Recursively walks an items collection, hiding separators that would otherwise
        /// appear adjacent after their neighbours are filtered out, then showing nested
        /// submenus only when at least one child remains. Returns whether any item in the
        /// walked collection is visible after filtering.
        /// </summary>
        private static bool UpdateItems(System.Collections.Generic.IEnumerable<object> items,
            System.Func<MenuItem, bool> isAvailable)
        {
            bool anyVisible = false;
            Separator? pending = null;
            foreach (object obj in items)
            {
                if (obj is Separator sep)
                {
                    // Every separator starts hidden and is shown only once a visible item follows
                    // it. Example: [Sep, A hidden, B visible, Sep, Sep, C hidden] leaves all three
                    // separators hidden.
                    sep.IsVisible = false;
                    // Only the first separator after a visible item is remembered, so a run of
                    // separators collapses to one, and leading separators are never shown.
                    if (anyVisible && pending is null)
                    {
                        pending = sep;
                    }
                    continue;
                }

                if (obj is not MenuItem menuItem)
                {
                    continue;
                }

                // A parent's visibility comes only from its children, and the predicate is never
                // called for it.
                menuItem.IsVisible = menuItem.Items.Count > 0
                    ? UpdateItems(menuItem.Items, isAvailable)
                    : isAvailable(menuItem);

                if (menuItem.IsVisible)
                {
                    // A separator is revealed only when a visible item follows it, so a trailing
                    // separator stays hidden.
                    if (pending is not null)
                    {
                        pending.IsVisible = true;
                        pending = null;
                    }
                    anyVisible = true;
                }
            }

            return anyVisible;
        }
    }
}
