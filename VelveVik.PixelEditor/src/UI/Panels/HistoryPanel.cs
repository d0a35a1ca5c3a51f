/*
 * Shows the sprite's undo history as a list of rows, one per entry name, and rebuilds that list on
 * every Refresh. The row at the history index gets the selected background. Rows at or before it
 * use the normal text colour, and rows after it are grey italic. Pressing a row commits the
 * editor's floating content, then jumps the history to that row's position.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using VelveVik.PixelEditor.Localization;

namespace VelveVik.PixelEditor.UI.Panels
{
    /// <summary>
    /// The document's undo stack; clicking an entry jumps to it.
    /// </summary>
    public sealed class HistoryPanel : EditorPanel
    {
        private readonly ScrollViewer _scroll;
        private readonly StackPanel _list = new StackPanel();

        public HistoryPanel(PixelEditorWindow editor) : base(editor)
        {
            _scroll = new ScrollViewer { Content = _list, HorizontalScrollBarVisibility = ScrollBarVisibility.Disabled };
            Content = _scroll;
        }

        public override string Id => "history";

        public override string Title => Strings.Panel_History;

        public override void Refresh()
        {
            // The list is cleared before the null check, so with no sprite the panel ends up empty
            // instead of showing stale rows.
            _list.Children.Clear();
            var sprite = Sprite;
            if (sprite is null)
                return;

            int position = 0;
            int index = sprite.History.Index;
            Border active = null;
            foreach (string name in sprite.History.Names)
            {
                // Each handler needs its own copy of the row position, because position keeps
                // advancing after the handler is attached.
                int captured = position;
                bool isCurrent = position == index;
                var row = new Border
                {
                    Height = 22,
                    Padding = new Thickness(10, 0),
                    Background = isCurrent ? Ui.RowSelected : Brushes.Transparent,
                    Child = new TextBlock
                    {
                        Text = name,
                        VerticalAlignment = Avalonia.Layout.VerticalAlignment.Center,
                        Foreground = position <= index ? Ui.TextBrush : new SolidColorBrush(Color.FromRgb(112, 112, 112)),
                        FontStyle = position > index ? FontStyle.Italic : FontStyle.Normal,
                    },
                };
                // The current row keeps its selected background, so hover colouring applies only
                // to the other rows.
                row.PointerEntered += (_, _) => { if (!isCurrent) row.Background = Ui.Hover; };
                row.PointerExited += (_, _) => { if (!isCurrent) row.Background = Brushes.Transparent; };
                row.PointerPressed += (_, _) =>
                {
                    Editor.CommitFloating();
                    // With no sprite, the null-conditional comparison is false, and
                    // AfterHistoryChange runs only when JumpTo reports a change.
                    if (Editor.Sprite?.History.JumpTo(captured) == true)
                        Editor.AfterHistoryChange();
                };
                if (isCurrent)
                    active = row;
                _list.Children.Add(row);
                position++;
            }

            // Scrolling is posted at Background priority instead of done inline, so it runs after
            // higher-priority work such as layout has given the new row its bounds.
            if (active is not null)
                Dispatcher.UIThread.Post(active.BringIntoView, DispatcherPriority.Background);
        }
    }
}
