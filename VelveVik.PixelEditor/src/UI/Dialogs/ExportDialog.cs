/*
 * Shows a form for exporting the current sprite and then writes the chosen files on a background
 * task. The form offers format, frame range, scale, smoothing, looping and split mode, and its
 * starting values come from the editor settings. Each form change recomputes an info line from the
 * same Jobs planner the real export uses. If the user confirms, the dialog stops when another
 * sprite has become active in the meantime. Otherwise it asks for a save path, writes the choices
 * back to settings and runs one export call per planned job.
 */
using AvaloniaControls = Avalonia.Controls;
using AvaloniaMedia = Avalonia.Media;
using System.Threading.Tasks;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>Exports the sprite as one image, an animation or a frame sequence, optionally split into a file per layer or per tag.
/// A single-image format writes one frame even when the sprite has more.</summary>
public static class ExportDialog
{
    /// <summary>
    /// Png, WebP and Jpeg are treated as single-image kinds throughout; Gif and Apng go to their
    /// animation exporters and Sequence to its own.
    /// </summary>
    private enum Kind { Png, Gif, Apng, Sequence, WebP, Jpeg }

    public static async Task ShowAsync(PixelEditorWindow w)
    {
        Sprite sprite = w.Sprite;
        EditorSettings settings = w.Settings;
        bool animated = sprite.Frames.Count > 1;
        // An unknown or empty stored format falls back to Png; the keys here are the same strings
        // written back after a confirmed export.
        Kind initial = settings.ExportFormat switch { ".gif" => Kind.Gif, ".apng" => Kind.Apng, ".seq" => Kind.Sequence, ".webp" => Kind.WebP, ".jpg" => Kind.Jpeg, _ => Kind.Png };
        // A one-frame sprite never starts on an animated or sequence kind, though the user can
        // still pick one.
        if (!animated && initial is Kind.Gif or Kind.Apng or Kind.Sequence) initial = Kind.Png;

        Form form = new(w);
        var kind = form.Combo(Strings.Export_Format, [(Strings.Export_Png, Kind.Png), (Strings.Export_Gif, Kind.Gif), (Strings.Export_Apng, Kind.Apng), (Strings.Export_Sequence, Kind.Sequence), ("WebP", Kind.WebP), ("JPEG", Kind.Jpeg)], initial);
        var frames = form.Combo(Strings.Export_Frames, FrameChoices.For(sprite), FrameChoices.Default(sprite));
        var scale = form.Number(Strings.Export_Scale, 1, 64, settings.ExportScale);
        Func<bool> smooth = form.Check(Strings.Export_SmoothScale, settings.ExportSmoothScale);
        Func<bool> loop = form.Check(Strings.Command_Loop, true);
        // The clamp keeps an out-of-range stored split usable, e.g. a stored 5 starts the combo on
        // 2 (split by tag).
        var split = form.Combo(Strings.Export_Split, [(Strings.Export_SplitNone, 0), (Strings.Export_SplitLayers, 1), (Strings.Export_SplitTags, 2)], Math.Clamp(settings.ExportSplit, 0, 2));
        AvaloniaControls.TextBlock info = new() { Classes = { "dim" }, TextWrapping = AvaloniaMedia.TextWrapping.Wrap };
        form.Add(info);
        // The pixel size is sprite size times scale, e.g. a 32×16 sprite at scale 4 shows 128×64.
        void ShowInfo()
        {
            Kind k = kind();
            bool single = k is Kind.Png or Kind.WebP or Kind.Jpeg;
            // A single-image kind always counts one frame, whatever range is chosen.
            int frameCount = single ? 1 : FrameChoices.Frames(sprite, frames()).Count;
            info.Text = string.Format(Strings.Export_Info, sprite.Width * scale(), sprite.Height * scale(), frameCount) + (single && animated ? "  " + Strings.Export_SingleNote : string.Empty);
            // Jobs is given a placeholder path because only the number of planned files matters
            // here; nothing is written.
            int files = Jobs(sprite, "x.png", split(), new ExportOptions { Frames = FrameChoices.Frames(sprite, frames()) }, sprite.ActiveFrame).Count;
            if (split() != 0) info.Text += "  " + string.Format(Strings.Export_FileCount, files);
        }
        form.Changed += ShowInfo;
        // Called once so the info line is filled before the form first appears.
        ShowInfo();

        string title = Strings.Command_Export.Replace("...", string.Empty);
        // Comparing the window's sprite by reference cancels the export if a different sprite was
        // opened while the form was up.
        if (!await form.ShowAsync(title, 420, Strings.Export_Button) || w.Sprite != sprite) return;
        Kind chosen = kind();

        (string Filter, string[] Extensions) filter = chosen switch
        {
            Kind.Gif => ("GIF", [".gif"]),
            Kind.Apng => ("Animated PNG", [".png", ".apng"]),
            Kind.WebP => ("WebP", [".webp"]),
            Kind.Jpeg => ("JPEG", [".jpg", ".jpeg"]),
            _ => ("PNG", [".png"]),
        };
        // The suggested name is the sprite's name plus the first extension of the chosen kind;
        // Sequence shares the PNG filter.
        string? path = await w.PickSaveFileAsync(title, Path.GetFileNameWithoutExtension(sprite.DisplayName) + filter.Extensions[0], [filter]);
        if (path == null) return;

        // This is the reverse of the mapping used to pick the initial kind.
        settings.ExportFormat = chosen switch { Kind.Gif => ".gif", Kind.Apng => ".apng", Kind.Sequence => ".seq", Kind.WebP => ".webp", Kind.Jpeg => ".jpg", _ => ".png" };
        settings.ExportScale   = scale();
        settings.ExportSmoothScale = smooth();
        var options = new ExportOptions { Scale = scale(), Loop = loop(), Frames = FrameChoices.Frames(sprite, frames()), SmoothScale = smooth() };
        settings.ExportSplit = split();
        // Progress is reported only when there is a single file.
        var jobs = Jobs(sprite, path, split(), options, sprite.ActiveFrame);
        // The file work runs on a background task, and the status is set only after it has
        // finished.
        await w.RunBusyAsync(Strings.Status_Exporting, async progress =>
        {
            await Task.Run(() =>
            {
                // f is the job's start frame; only the single-image exporter uses it.
                foreach ((string p, ExportOptions o, int f) in jobs)
                    switch (chosen)
                    {
                        case Kind.Gif: SpriteFile.ExportGif(sprite, p, o, jobs.Count == 1 ? progress : null); break;
                        case Kind.Apng: SpriteFile.ExportApng(sprite, p, o, jobs.Count == 1 ? progress : null); break;
                        // Sequence exports never receive a progress reporter, even for a single
                        // job.
                        case Kind.Sequence: SpriteFile.ExportSequence(sprite, p, o); break;
                        // Png, WebP and Jpeg land here; f is the active frame, or a tag's first
                        // frame when splitting by tag.
                        default: SpriteFile.ExportImage(sprite, p, f, o); break;
                    }
            });
            // With one job the status names that file, otherwise it gives the count of files.
            w.SetStatus(jobs.Count == 1 ? string.Format(Strings.Status_Exported, Path.GetFileName(jobs[0].Path)) : string.Format(Strings.Status_ExportedFiles, jobs.Count));
        });
    }

    /// <summary>The files a split export produces — one per visible layer, or one per tag — each a path, its own options and the frame it starts from.
    /// Without a split, or with nothing to split by, it's the one file at `path`.</summary>
    private static List<(string Path, ExportOptions Options, int Current)> Jobs(Sprite sprite, string path, int split, ExportOptions options, int current)
    {
        // The directory is null for a root or bare path, so the file name is combined with an
        // empty string instead.
        string? directory = Path.GetDirectoryName(path);
        string name = Path.GetFileNameWithoutExtension(path), extension = Path.GetExtension(path);
        string File(string part)
        {
            // Any character invalid in a file name becomes '_', e.g. a layer named "a/b" gives
            // "a_b".
            string safe = new(part.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            // For example, "/out/hero.png" with part "Body" gives "/out/hero-Body.png".
            return Path.Combine(directory ?? string.Empty, $"{name}-{safe}{extension}");
        }

        List<(string, ExportOptions, int)> jobs = [];
        // Hidden and reference layers are skipped, and the remaining pixel layers are taken in
        // reverse order.
        if (split == 1)
            foreach (PixelLayer layer in sprite.PixelLayers.Where(l => l.IsEffectivelyVisible && !l.IsReference).Reverse())
            {
                // The lambda captures this local copy of the layer.
                PixelLayer captured = layer;
                var layerOptions = new ExportOptions
                {
                    Scale = options.Scale, SmoothScale = options.SmoothScale, Loop = options.Loop, Frames = options.Frames,
                    LayerFilter = l => ReferenceEquals(l, captured) || (l is GroupLayer group && captured.IsDescendantOf(group)),
                };
                jobs.Add((File(layer.Name), layerOptions, current));
            }
        else if (split == 2)
            foreach (Tag tag in sprite.Tags)
            {
                // The tag's end is clamped to the last frame, e.g. a 2..9 tag on a 6-frame sprite
                // gives 2..5, ordered by the tag's direction.
                List<int> frames = SpriteOps.FrameSequence(tag.From, Math.Min(tag.To, sprite.Frames.Count - 1), tag.Direction);
                var tagOptions = new ExportOptions { Scale = options.Scale, SmoothScale = options.SmoothScale, Loop = options.Loop, Frames = frames, LayerFilter = options.LayerFilter };
                jobs.Add((File(tag.Name), tagOptions, tag.From));
            }
        // No split, no qualifying layers or no tags all leave the single job at the original path
        // with the original options.
        if (jobs.Count == 0) jobs.Add((path, options, current));
        return jobs;
    }
}
