/*
 * Builds a window by loading its markup, centering it at 900 by 600, and giving it a new view
 * model of its own. It relays each pause or resume hotkey message as the matching clipboard hotkey
 * message until closing unregisters both handlers.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.Messaging;
using VelveVik.Avalonia.Platform;
using System;
using VelveVik.Tools.Messages;

namespace VelveVik.Tools
{
    public partial class AnimatedGifMakerWindow : Window
    {
        public AnimatedGifMakerWindow()
        {
            InitializeComponent();
            WindowPlacementHelper.SetupCenterScreen(this, 900, 600);
            DataContext = new AnimatedGifMakerViewModel();
            // The recipient and message parameters go unused; the captured window is passed to
            // Send.
            WeakReferenceMessenger.Default.Register<PauseHotkeysMessage>(this, (recipient, message) => PauseClipboardHotkeysMessage.Send(this));
            WeakReferenceMessenger.Default.Register<ResumeHotkeysMessage>(this, (recipient, message) => ResumeClipboardHotkeysMessage.Send(this));
        }

        protected override void OnClosed(EventArgs e)
        {
            // Without these calls, a closed window still reachable by reference would keep
            // relaying messages.
            WeakReferenceMessenger.Default.Unregister<PauseHotkeysMessage>(this);
            WeakReferenceMessenger.Default.Unregister<ResumeHotkeysMessage>(this);
            base.OnClosed(e);
        }
    }
}
