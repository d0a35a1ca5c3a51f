/*
 * Avalonia user control whose constructor only loads its paired XAML layout.
 */
using Avalonia.Controls;

namespace VelveVik.ImageEditor.Presentation.Controls;

public partial class EditorOptionsPanel : UserControl
{
    public EditorOptionsPanel()
    {
        InitializeComponent();
    }
}
