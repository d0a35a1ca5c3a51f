/*
 * Builds a window by loading its markup, centering it at 900 by 700, and giving it its own new
 * view model. While open, it relays each pause or resume hotkey message as the matching clipboard
 * hotkey message, and stops relaying once closed.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using VelveVik.AvaloniaUI.Platform;
using System;
using VelveVik.Tools.Messages;

namespace VelveVik.Tools
{
    public partial class AnalyzeImageWindow : Window
    {
        public AnalyzeImageWindow()
        {
            InitializeComponent();
            WindowPlacementHelper.SetupCenterScreen(this, 900, 700);
            DataContext = new AnalyzeImageViewModel();
            // The handler ignores its message argument and sends with this window as the argument
            // to Send.
            WeakReferenceMessenger.Default.Register<PauseHotkeysMessage>(this, (recipient, message) => PauseClipboardHotkeysMessage.Send(this));
            WeakReferenceMessenger.Default.Register<ResumeHotkeysMessage>(this, (recipient, message) => ResumeClipboardHotkeysMessage.Send(this));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Unregistering stops the relay after closing, even while the window object lives on.
            WeakReferenceMessenger.Default.Unregister<PauseHotkeysMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ResumeHotkeysMessage>(this);
            base.OnClosed(e);
        }
    }
}
