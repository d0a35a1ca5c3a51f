using VelveVik.Icons;
using VelveVik.PhotoEditor.UI.Theme;
using VelveVik.PixelEditor.Core;
using VelveVik.PixelEditor.Localization;
using VelveVik.PixelEditor.Tools;

namespace VelveVik.PixelEditor.UI.Dialogs;

/// <summary>
/// The ways an export or render can pick its frames, shared by every dialog that takes a
/// sprite's animation - export, open, place, drop. The values the options hand back:
/// 0..N-1 a tag, <see cref="All"/> every
/// frame, <see cref="Selected"/> the Frames selection, <see cref="Current"/> the open frame,
/// <see cref="AsPlayed"/> the animation as it plays.
/// </summary>
internal static class FrameChoices
{
    /// <remarks>
    /// The listed choices, every one of them: All, As played (when there are tags), Selected,
    /// Current, then one per tag.
    /// </remarks>
    public static List<(string Label, int Value)> For(Sprite sprite, bool asPlayed = true) =>
        [
            (Strings.Export_AllFrames, All),
            // The animation the file will actually play - forward-loop, ping-pong and once
            // covered, a placed GIF's clock and all.
            .. asPlayed && sprite.Tags.Count > 0 ? new[] { (Strings.Export_AsPlayed, AsPlayed) } : [],
            (Strings.Export_SelectedFrames, Selected),
            (Strings.Export_CurrentFrame, Current),
            .. sprite.Tags.Select((t, i) => (string.Format(Strings.Export_Tag, t.Name), i)),
        ];

    /// <summary>The choices below zero; tags take 0 and up - see <see cref="For"/>.</summary>
    public const int All = -1;
    /// <summary>
    /// These negative values must stay below zero and distinct, because every value from 0 up is
    /// read as a tag index.
    /// </summary>
    public const int Selected = -2;
    public const int Current = -3;
    public const int AsPlayed = -4;

    /// <summary>Resolves a choice to the frames it stands for, in order.</summary>
    public static List<int> Frames(Sprite sprite, int choice) => choice switch
    {
        All => SpriteOps.FrameSequence(0, sprite.Frames.Count - 1, TagDirection.Forward),
        Selected => SpriteOps.FrameSequence(sprite.RangeFrom, sprite.RangeTo, TagDirection.Forward),
        Current => [sprite.ActiveFrame],
        // The animation the file will play - tag loop/ping-pong/once and a placed GIF's clock
        // and all - not a linear sweep of the frame strip.
        AsPlayed => SpriteOps.AnimationSequence(sprite),
        _ => choice < sprite.Tags.Count
            ? SpriteOps.FrameSequence(sprite.Tags[choice].From, sprite.Tags[choice].To, sprite.Tags[choice].Direction)
            : [sprite.ActiveFrame],
    };

    /// <summary>The animating answer most of the time: the selection when there is one, else every frame.</summary>
    public static int Default(Sprite sprite) => sprite.RangeTo > sprite.RangeFrom ? Selected : All;

}
