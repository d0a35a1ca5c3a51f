/*
 * Gathers in one interface the editor state and services a tool reaches. This covers the document
 * and its view, settings, the colour, gradient and pattern choices, and the preset lists. It also
 * holds calls to redraw, refresh, report status, edit text, run busy work and prompt for input.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Avalonia.Controls;
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.UI;
using SkiaSharp;

namespace VelveVik.PhotoEditor.Tools
{
    /// <summary>
    /// What tools can reach of the editor hosting them.
    /// </summary>
    public interface IEditorHost
    {
        PhotoDocument Document { get; }
        DocumentView View { get; }
        EditorSettings Settings { get; }
        SKColor Foreground { get; set; }
        SKColor Background { get; set; }
        GradientDefinition Gradient { get; set; }
        PatternDefinition Pattern { get; set; }
        List<PatternDefinition> Patterns { get; }
        List<BrushPreset> BrushPresets { get; }
        ToolManager Tools { get; }
        Window Window { get; }

        /// <summary>
        /// The area defaults to null, so a call with no argument passes no region.
        /// </summary>
        void InvalidateCanvas(SKRectI? area = null);
        void InvalidateOverlay();
        void RefreshPanels();
        void RefreshOptions();
        void SetStatus(string text);
        SKBitmap GetSampleImage(bool allLayers = true);
        /// <summary>
        /// Start a session here, end it with EndTextEditing, and use IsTextEditing to read whether
        /// one is open.
        /// </summary>
        void BeginTextEditing(TextLayer layer, bool isNew);
        void EndTextEditing(bool commit);
        bool IsTextEditing { get; }
        /// <summary>
        /// The work delegate gets an IProgress&lt;float&gt; for its progress reports and returns a
        /// Task, so the returned Task spans the whole run.
        /// </summary>
        Task RunBusyAsync(string message, Func<IProgress<float>, Task> work);
        void ShowMessage(string text);
        Task<string> PromptTextAsync(string title, string label, string initial, bool multiline = false);
    }
}
