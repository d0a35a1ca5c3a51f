/*
 * Describes the photo editor's main menu bar as a tree of MenuNode values. Most leaves are command
 * ids such as "file.save" turned into nodes by Cmd, grouped into submenus with MenuNode.Sub and
 * split by MenuNode.Separator dividers. Several parts of the tree are generated from static
 * tables: the adjustment-layer submenu comes from AdjustmentLayerGroups, the anti-alias submenu
 * from the TextAntiAlias enum, and the panel toggles from PanelIds. Entries that depend on the
 * current window, such as recent files, the effects library and the open views, are left to
 * Dynamic delegates that receive the PhotoEditorWindow when they run. The class also holds window
 * predicates, a lazily built list of effect instances found by reflection, and a walk up a layer's
 * parent chain.
 */
using Avalonia.Input;
using Avalonia.Media;
using VelveVik.ImageEditor.Core.ImageEffects;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Imaging;
using VelveVik.PhotoEditor.Localization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VelveVik.PhotoEditor.UI.Commands
{
    public static partial class EditorCommands
    {
        /// <summary>
        /// Each call builds a new tree of nodes, with the top-level items in menu-bar order: File,
        /// Edit, Image, Layer, Type, Select, Filter, View, Window. Anything that depends on the
        /// open document or window is not computed here. It is stored as a delegate that takes the
        /// window, so the returned structure stays the same between calls.
        /// </summary>
        private static IReadOnlyList<MenuNode> BuildMenu()
        {
            // Builds the command id from the enum member's name, so AdjustmentKind.Levels becomes
            // "image.adjust.Levels". The two entries written as literals further down,
            // shadowsHighlights and equalize, use their own spelling instead.
            MenuNode A(AdjustmentKind kind) => Cmd($"image.adjust.{kind}");
            // The separator is read once and then placed wherever a divider is needed, which keeps
            // the item lists below short.
            MenuNode S = MenuNode.Separator;

            return
            [
                MenuNode.Sub(Strings.EditorCommands_MenuFile,
                [
                    Cmd("file.new"), Cmd("file.open"),
                    new MenuNode { Header = Strings.EditorCommands_OpenRecent, Dynamic = RecentFiles },
                    S, Cmd("file.newFromClipboard"), Cmd("file.newFromRegion"), Cmd("file.newFromScreen"),
                    S, Cmd("file.close"), Cmd("file.closeAll"),
                    Cmd("file.save"), Cmd("file.saveAs"), Cmd("file.saveCopy"), Cmd("file.revert"),
                    S, MenuNode.Sub(Strings.EditorCommands_Export,
                    [
                        Cmd("file.quickExport"), Cmd("file.exportAs"), S,
                        Cmd("file.exportSlices"), Cmd("file.exportLayers"),
                    ]),
                    Cmd("file.place"),
                    S, MenuNode.Sub(Strings.EditorCommands_ShareWithVelveVik,
                    [
                        Cmd("file.runTasks"), Cmd("file.upload"), Cmd("file.pin"),
                    ]),
                    Cmd("file.print"),
                    S, Cmd("file.exit"),
                ]),
                MenuNode.Sub(Strings.EditorCommands_MenuEdit,
                [
                    Cmd("edit.undo"), Cmd("edit.redo"), Cmd("edit.stepBackward"), Cmd("edit.stepForward"),
                    S, Cmd("edit.fade"),
                    S, Cmd("edit.cut"), Cmd("edit.copy"), Cmd("edit.copyMerged"), Cmd("edit.paste"),
                    MenuNode.Sub(Strings.EditorCommands_PasteSpecial,
                    [
                        Cmd("edit.pasteInPlace"), Cmd("edit.pasteInto"), Cmd("edit.pasteNew"),
                    ]),
                    Cmd("edit.clear"),
                    S, Cmd("edit.fill"), Cmd("edit.stroke"), Cmd("edit.contentAwareFill"),
                    S, Cmd("edit.freeTransform"),
                    MenuNode.Sub(Strings.EditorCommands_Transform,
                    [
                        Cmd("edit.transform.again"), S, Cmd("edit.transform.scale"),
                        Cmd("edit.transform.rotate"), Cmd("edit.transform.skew"), Cmd("edit.transform.distort"),
                        Cmd("edit.transform.perspective"), S, Cmd("edit.transform.rotate180"),
                        Cmd("edit.transform.rotate90cw"), Cmd("edit.transform.rotate90ccw"),
                        S, Cmd("edit.transform.flipH"), Cmd("edit.transform.flipV"),
                    ]),
                    S, Cmd("edit.defineBrush"), Cmd("edit.definePattern"), Cmd("edit.defineShape"),
                    S, MenuNode.Sub(Strings.EditorCommands_Purge,
                    [
                        Cmd("edit.purge.history"), Cmd("edit.purge.clipboard"),
                    ]),
                    S, Cmd("edit.toolbar"), Cmd("edit.shortcuts"), Cmd("edit.preferences"),
                ]),
                MenuNode.Sub(Strings.EditorCommands_MenuImage,
                [
                    MenuNode.Sub(Strings.EditorCommands_Mode,
                    [
                        Cmd("image.mode.grayscale"),
                    ]),
                    S,
                    MenuNode.Sub(Strings.EditorCommands_Adjustments,
                    [
                        A(AdjustmentKind.BrightnessContrast), A(AdjustmentKind.Levels),
                        A(AdjustmentKind.Curves), A(AdjustmentKind.Exposure),
                        S,
                        A(AdjustmentKind.Vibrance), A(AdjustmentKind.HueSaturation),
                        A(AdjustmentKind.ColorBalance), A(AdjustmentKind.BlackAndWhite),
                        A(AdjustmentKind.PhotoFilter), A(AdjustmentKind.ChannelMixer), A(AdjustmentKind.ColorLookup),
                        S,
                        A(AdjustmentKind.Invert), A(AdjustmentKind.Posterize), A(AdjustmentKind.Threshold),
                        A(AdjustmentKind.GradientMap), A(AdjustmentKind.SelectiveColor),
                        S, Cmd("image.adjust.shadowsHighlights"), A(AdjustmentKind.HdrToning),
                        S, A(AdjustmentKind.Desaturate), A(AdjustmentKind.MatchColor),
                        A(AdjustmentKind.ReplaceColor), Cmd("image.adjust.equalize"),
                    ]),
                    S, Cmd("image.autoTone"), Cmd("image.autoContrast"), Cmd("image.autoColor"),
                    S, Cmd("image.imageSize"), Cmd("image.canvasSize"),
                    MenuNode.Sub(Strings.EditorCommands_ImageRotation,
                    [
                        Cmd("image.rotate180"), Cmd("image.rotate90cw"), Cmd("image.rotate90ccw"),
                        Cmd("image.rotateArbitrary"), S, Cmd("image.flipH"), Cmd("image.flipV"),
                    ]),
                    Cmd("image.crop"), Cmd("image.trim"), Cmd("image.revealAll"),
                    S, Cmd("image.duplicate"),
                ]),
                MenuNode.Sub(Strings.EditorCommands_MenuLayer,
                [
                    MenuNode.Sub(Strings.EditorCommands_New,
                    [
                        Cmd("layer.new"), Cmd("layer.newGroup"),
                        S, Cmd("layer.fromBackground"), Cmd("layer.toBackground"),
                        S, Cmd("layer.newViaCopy"), Cmd("layer.newViaCut"),
                    ]),
                    Cmd("layer.duplicate"), Cmd("layer.delete"), Cmd("layer.rename"),
                    S, MenuNode.Sub(Strings.EditorCommands_LayerStyle,
                    [
                        Cmd("layer.style"),
                        S, Cmd("layer.style.copy"), Cmd("layer.style.paste"), Cmd("layer.style.clear"),
                        Cmd("layer.rasterizeStyle"),
                    ]),
                    MenuNode.Sub(Strings.EditorCommands_NewFillLayer,
                    [
                        Cmd("layer.fill.solid"), Cmd("layer.fill.gradient"), Cmd("layer.fill.pattern"),
                    ]),
                    MenuNode.Sub(Strings.EditorCommands_NewAdjustmentLayer, AdjustmentLayerGroups
                        .SelectMany((group, i) => (i == 0 ? Array.Empty<MenuNode>() : [S])
                            .Concat(group.Select(k => Cmd($"layer.adjust.{k}"))))
                        .ToArray()),
                    S, MenuNode.Sub(Strings.EditorCommands_LayerMask,
                    [
                        Cmd("layer.mask.revealAll"), Cmd("layer.mask.hideAll"),
                        Cmd("layer.mask.revealSelection"), Cmd("layer.mask.hideSelection"),
                        Cmd("layer.mask.fromTransparency"),
                        S, Cmd("layer.mask.delete"), Cmd("layer.mask.apply"),
                        S, Cmd("layer.mask.toggle"), Cmd("layer.mask.edit"),
                    ]),
                    Cmd("layer.clip"),
                    S, MenuNode.Sub(Strings.EditorCommands_SmartObjects,
                    [
                        Cmd("layer.smart.convert"), Cmd("layer.rasterize"),
                    ]),
                    Cmd("layer.rasterize"),
                    S, Cmd("layer.group"), Cmd("layer.ungroup"), Cmd("layer.hide"),
                    S, MenuNode.Sub(Strings.EditorCommands_Arrange,
                    [
                        Cmd("layer.arrange.front"), Cmd("layer.arrange.forward"),
                        Cmd("layer.arrange.backward"), Cmd("layer.arrange.back"),
                    ]),
                    MenuNode.Sub(Strings.EditorCommands_Align,
                    [
                        Cmd("layer.align.left"), Cmd("layer.align.hcenter"), Cmd("layer.align.right"),
                        S, Cmd("layer.align.top"), Cmd("layer.align.vcenter"), Cmd("layer.align.bottom"),
                    ]),
                    Cmd("layer.lock"), Cmd("layer.link"),
                    S, Cmd("layer.mergeDown"), Cmd("layer.mergeVisible"), Cmd("layer.stampVisible"),
                    Cmd("layer.flatten"),
                ]),
                MenuNode.Sub(Strings.EditorCommands_MenuType,
                [
                    MenuNode.Sub(Strings.EditorCommands_Orientation, [Cmd("type.horizontal"), Cmd("type.vertical")]),
                    MenuNode.Sub(Strings.EditorCommands_AntiAlias, Enum.GetValues<TextAntiAlias>()
                        .Select(a => Cmd($"type.aa.{a}")).ToArray()),
                    Cmd("type.sizeUp"), Cmd("type.sizeDown"),
                    S, Cmd("type.createWorkPath"), Cmd("type.convertToShape"), Cmd("type.rasterize"),
                ]),
                MenuNode.Sub(Strings.EditorCommands_MenuSelect,
                [
                    Cmd("select.all"), Cmd("select.deselect"), Cmd("select.reselect"), Cmd("select.inverse"),
                    S, Cmd("select.allLayers"),
                    S, Cmd("select.colorRange"), Cmd("select.subject"),
                    S, Cmd("select.selectAndMask"),
                    MenuNode.Sub(Strings.EditorCommands_Modify,
                    [
                        Cmd("select.modify.border"), Cmd("select.modify.smooth"), Cmd("select.modify.expand"),
                        Cmd("select.modify.contract"), Cmd("select.modify.feather"),
                    ]),
                    S, Cmd("select.grow"), Cmd("select.similar"),
                    S, Cmd("select.transform"),
                    S, Cmd("select.quickMask"),
                    S, Cmd("select.load"), Cmd("select.save"),
                    Cmd("paths.fromSelection"),
                ]),
                new MenuNode
                {
                    Header = Strings.EditorCommands_MenuFilter,
                    Dynamic = w => new[]
                    {
                        new MenuNode { Header = Strings.EditorCommands_EffectsLibrary,
                            Children = LibraryNodes(w).ToList() },
                    },
                    Children =
                    [
                        Cmd("filter.last"),
                        S, Cmd("filter.convertSmart"),
                        S, .. FilterCategoryNodes(),
                        S,
                    ],
                },
                MenuNode.Sub(Strings.EditorCommands_MenuView,
                [
                    Cmd("view.zoomIn"), Cmd("view.zoomOut"),
                    Cmd("view.fit"), Cmd("view.fill"), Cmd("view.100"), Cmd("view.200"),
                    Cmd("view.resetRotation"),
                    S, MenuNode.Sub(Strings.EditorCommands_Channel,
                    [
                        Cmd("view.channel.rgb"), Cmd("view.channel.red"), Cmd("view.channel.green"), Cmd("view.channel.blue"),
                    ]),
                    Cmd("view.screenMode"),
                    S, Cmd("view.extras"),
                    MenuNode.Sub(Strings.EditorCommands_Show,
                    [
                        Cmd("view.show.selection"), Cmd("view.show.grid"), Cmd("view.show.guides"),
                        Cmd("view.show.slices"), Cmd("view.show.notes"), Cmd("view.show.count"), Cmd("view.show.pixelGrid"),
                    ]),
                    S, Cmd("view.rulers"),
                    S, Cmd("view.snap"),
                    MenuNode.Sub(Strings.EditorCommands_SnapTo,
                    [
                        Cmd("view.snap.guides"), Cmd("view.snap.grid"), Cmd("view.snap.document"),
                    ]),
                    S, Cmd("view.lockGuides"), Cmd("view.clearGuides"),
                    Cmd("view.newGuide"), Cmd("view.newGuideLayout"), Cmd("view.guidesFromShape"),
                ]),
                new MenuNode
                {
                    Header = Strings.EditorCommands_MenuWindow,
                    Dynamic = w => w.Views.Select(v => new MenuNode
                    {
                        Header = v.Document.DisplayName,
                        Action = win => win.ActivateView(v),
                    }),
                    Children =
                    [
                        .. new[]
                        {
                            MenuNode.Sub(Strings.EditorCommands_Workspace,
                            [
                                Cmd("window.workspace.reset"), Cmd("window.workspace.save"),
                            ]),
                            S,
                        }.Concat(PanelIds.Select(p => Cmd($"window.panel.{p.id}"))),
                        S, Cmd("window.options"), Cmd("window.tools"), Cmd("window.toolsTwoColumns"),
                        Cmd("window.dock"),
                        S, Cmd("window.nextDocument"), Cmd("window.previousDocument"),
                        S,
                    ],
                },
            ];
        }

        /// <summary>
        /// True whenever the window currently has a document open.
        /// </summary>
        private static readonly Func<PhotoEditorWindow, bool> HasDoc = w => w.Document != null;
        /// <summary>
        /// The null-conditional means a window with no document gives false instead of throwing.
        /// The result is true only when a document exists and its Selection is non-null.
        /// </summary>
        private static readonly Func<PhotoEditorWindow, bool> HasSelection = w => w.Document?.Selection != null;
        /// <summary>
        /// As with HasSelection, a missing document gives false. The result is true only when the
        /// document reports a non-null ActiveLayer.
        /// </summary>
        private static readonly Func<PhotoEditorWindow, bool> HasLayer = w => w.Document?.ActiveLayer != null;

        /// <summary>
        /// The reflection scan runs on the first access to Value and its result is cached after
        /// that. Lazy's default mode also lets only one thread run the scan. The scan searches the
        /// assembly that defines ImageEffectBase for concrete classes derived from it that have a
        /// public parameterless constructor. It creates one instance of each; a type whose
        /// constructor throws is caught, turned into null and dropped by the following Where.
        /// Results are ordered by Category, then by Name using case-insensitive ordinal comparison,
        /// so within one category "blur" comes before "Sharpen".
        /// </summary>
        private static readonly Lazy<IReadOnlyList<ImageEffectBase>> LibraryEffects = new(() =>
            typeof(ImageEffectBase).Assembly.GetTypes()
                .Where(t => t is { IsAbstract: false, IsClass: true }
                    && typeof(ImageEffectBase).IsAssignableFrom(t)
                    && t.GetConstructor(Type.EmptyTypes) != null)
                .Select(t => { try { return Activator.CreateInstance(t) as ImageEffectBase; } catch { return null; } })
                .Where(e => e != null)
                .Select(e => e!)
                .OrderBy(e => e.Category)
                .ThenBy(e => e.Name, StringComparer.OrdinalIgnoreCase)
                .ToArray());
        /// <summary>
        /// Pairs each adjustment kind with the shortcut text shown for it, where null means no
        /// shortcut. Its order matches the Adjustments submenu built in BuildMenu, leaving out the
        /// two entries there that are given as literal ids (shadowsHighlights and equalize).
        /// </summary>
        public static readonly (AdjustmentKind kind, string? shortcut)[] AdjustmentMenu =
        [
            (AdjustmentKind.BrightnessContrast, null),
            (AdjustmentKind.Levels, "Ctrl+L"),
            (AdjustmentKind.Curves, "Ctrl+M"),
            (AdjustmentKind.Exposure, null),
            (AdjustmentKind.Vibrance, null),
            (AdjustmentKind.HueSaturation, "Ctrl+U"),
            (AdjustmentKind.ColorBalance, "Ctrl+B"),
            (AdjustmentKind.BlackAndWhite, "Ctrl+Shift+Alt+B"),
            (AdjustmentKind.PhotoFilter, null),
            (AdjustmentKind.ChannelMixer, null),
            (AdjustmentKind.ColorLookup, null),
            (AdjustmentKind.Invert, "Ctrl+I"),
            (AdjustmentKind.Posterize, null),
            (AdjustmentKind.Threshold, null),
            (AdjustmentKind.GradientMap, null),
            (AdjustmentKind.SelectiveColor, null),
            (AdjustmentKind.HdrToning, null),
            (AdjustmentKind.Desaturate, "Ctrl+Shift+U"),
            (AdjustmentKind.MatchColor, null),
            (AdjustmentKind.ReplaceColor, null),
        ];

        /// <summary>
        /// Each inner array becomes one separator-delimited block of the Layer &gt; New Adjustment
        /// Layer submenu, with ids of the form "layer.adjust.{kind}". Adding a kind to a group adds
        /// a menu item. Adding a new inner array adds a new block, with a separator placed in front
        /// of it automatically.
        /// </summary>
        public static readonly AdjustmentKind[][] AdjustmentLayerGroups =
        [
            [AdjustmentKind.BrightnessContrast, AdjustmentKind.Levels, AdjustmentKind.Curves, AdjustmentKind.Exposure],
            [AdjustmentKind.Vibrance, AdjustmentKind.HueSaturation, AdjustmentKind.ColorBalance,
                AdjustmentKind.BlackAndWhite, AdjustmentKind.PhotoFilter, AdjustmentKind.ChannelMixer, AdjustmentKind.ColorLookup],
            [AdjustmentKind.Invert, AdjustmentKind.Posterize, AdjustmentKind.Threshold,
                AdjustmentKind.GradientMap, AdjustmentKind.SelectiveColor, AdjustmentKind.Desaturate],
        ];

        /// <summary>Panel toggle identifiers and their localized labels.</summary>
        private static readonly (string id, string label)[] PanelIds =
        [
            ("adjustments", Strings.EditorCommands_Adjustments),
            ("brushes", Strings.EditorCommands_Brushes),
            ("channels", Strings.EditorCommands_Channels),
            ("color", Strings.EditorCommands_Color),
            ("history", Strings.EditorCommands_History),
            ("info", Strings.EditorCommands_Info),
            ("layers", Strings.EditorCommands_Layers),
            ("navigator", Strings.EditorCommands_Navigator),
            ("paths", Strings.EditorCommands_Paths),
            ("properties", Strings.EditorCommands_Properties),
            ("swatches", Strings.EditorCommands_Swatches),
        ];

        /// <summary>The ancestors of a layer, innermost first.</summary>
        internal static IEnumerable<Layer> Ancestors(this Layer layer)
        {
            // The walk starts at Parent, so the layer itself is never yielded. It stops at the
            // first null parent. For a layer inside group G, which is itself inside group R, the
            // sequence is G then R. Because it uses yield, parents are read only as the caller
            // enumerates.
            for (var p = layer.Parent; p != null; p = p.Parent)
                yield return p;
        }

        /// <summary>
        /// Forwards to MenuNode.Cmd so the menu table can use the short name Cmd.
        /// </summary>
        internal static MenuNode Cmd(string id) => MenuNode.Cmd(id);
    }
}
