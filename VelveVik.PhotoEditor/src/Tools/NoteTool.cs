/*
 * Places, drags, edits and deletes note annotations on the document. A left press hit-tests the
 * note markers. With Alt held it deletes the hit note; otherwise it grabs the note for dragging. A
 * press on empty space prompts for text and adds a new note there. The three drag fields link
 * PointerDown, PointerMove and PointerUp. On release the tool records a move, or, if the pointer
 * did not move, reopens the note's text for editing. Each change pushes an undo step.
 */
using VelveVik.PhotoEditor.Core;
using VelveVik.PhotoEditor.Localization;

namespace VelveVik.PhotoEditor.Tools;

public sealed class NoteTool : ToolBase
{
    public string Author { get; set; } = Environment.UserName;
    public SkiaSharp.SKColor Color { get; set; } = new(255, 215, 64);

    public NoteTool(IEditorHost host) : base(host) { }
    public override ToolId Id => ToolId.Note;
    public override string Name => Strings.AnnotationTools_NoteTool;
    public override string Hint => Strings.AnnotationTools_NoteHint;
    public override ToolCursor Cursor => ToolCursor.Arrow;

	private NoteItem? _dragging;
	private SkiaSharp.SKPoint _dragOffset;
	private bool _moved;

	/// <summary>
	/// LastOrDefault makes the note latest in the list win where markers overlap.
	/// </summary>
	private NoteItem? Hit(SkiaSharp.SKPoint p) => Doc?.Notes.LastOrDefault(n =>
	{
		SkiaSharp.SKPoint d = p - n.Position;
		// Dividing by zoom keeps the hit square at 18 screen pixels: at zoom 2 it spans 9 document
		// units.
		float box = 18f / (float)Host.View.Zoom; // comment marker hit box
		// The square reaches right and down from Position, so Position is the marker's top-left
		// corner.
		return d.X >= 0 && d.Y >= 0 && d.X <= box && d.Y <= box;
	});

	public override void PointerDown(ToolInput input)
	{
		if (Doc is null || !input.LeftButton) return;
		NoteItem? note = Hit(input.Doc);
		if (note is not null && input.Alt) { Doc.Notes.Remove(note); PushHistory(Strings.AnnotationTools_DeleteNote); Host.InvalidateOverlay(); return; }
		// The stored offset keeps the grab point under the pointer, so the note does not jump to
		// the cursor.
		if (note is not null) { _dragging = note; _dragOffset = input.Doc - note.Position; _moved = false; return; }
		// The prompt is awaited inside AddNoteAsync, not here.
		_ = AddNoteAsync(input.Doc);
	}

	private async Task AddNoteAsync(SkiaSharp.SKPoint position)
	{
		string? text = await Host.PromptTextAsync(Strings.AnnotationTools_Note, string.Format(Strings.AnnotationTools_AuthorLabel, Author), string.Empty, true);
		// Null means the prompt was dismissed, and Doc is checked again after the await.
		if (text is null || Doc is null) return;
		Doc.Notes.Add(new NoteItem { Position = position, Text = text, Author = Author, Color = Color });
		PushHistory(Strings.AnnotationTools_Note);
		Host.InvalidateOverlay();
	}

	public override void PointerMove(ToolInput input)
	{
		if (_dragging is null) return;
		_dragging.Position = input.Doc - _dragOffset;
		_moved = true;
		Host.InvalidateOverlay();
	}

	public override async void PointerUp(ToolInput input)
	{
		NoteItem? note = _dragging;
		// Drag state is cleared before the await, so moves during the edit prompt drag nothing.
		_dragging = null;
		if (note is null) return;
		// A whole drag becomes one undo step on release, not one per move.
		if (_moved) { PushHistory(Strings.AnnotationTools_MoveNote); return; }
		string? text = await Host.PromptTextAsync(Strings.AnnotationTools_Note, string.Format(Strings.AnnotationTools_AuthorLabel, note.Author), note.Text, true);
		if (text is null) return;
		note.Text = text;
		PushHistory(Strings.AnnotationTools_EditNote);
		Host.InvalidateOverlay();
	}

	public override void BuildOptions(VelveVik.PhotoEditor.UI.OptionsBuilder options)
	{
		options.Text(Strings.AnnotationTools_AuthorColon, () => Author, v => Author = v, 140);
		options.ColorButton(Strings.AnnotationTools_NoteColorTip, () => Color, c => Color = c);
		options.Button(Strings.AnnotationTools_ClearAll, () =>
		{
			if (Doc is null || Doc.Notes.Count == 0) return;
			Doc.Notes.Clear();
			PushHistory(Strings.AnnotationTools_ClearNotes);
			Host.InvalidateOverlay();
		});
	}
}
