using Avalonia.Controls;

namespace VelveVik.PixelEditor.UI.Panels
{
    /// <summary>
    /// A dockable tool panel. <see cref="Refresh"/> lets a panel mirror the current document.
    /// </summary>
    public abstract class EditorPanel : UserControl
    {
        /// <summary>
        /// Every panel is bound to a single editor window for its lifetime; the current document is
        /// read through it on demand.
        /// </summary>
        protected EditorPanel(PixelEditorWindow editor)
        {
            Editor = editor;
        }

        /// <summary>Stable id of the panel.</summary>
        public abstract string Id { get; }

        public abstract string Title { get; }

        protected PixelEditorWindow Editor { get; }

        /// <summary>
        /// May be null when no document is open; every panel's Refresh must handle that case.
        /// </summary>
        protected Core.Sprite Sprite => Editor.Sprite;

        public abstract void Refresh();
    }
}
