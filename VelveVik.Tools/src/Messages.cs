using CommunityToolkit.Mvvm.Messaging;

namespace VelveVik.Tools.Messages;

/// <summary>The host's hotkey manager asks windows with text input to pause global hotkeys while they are typed in.</summary>
public sealed class PauseHotkeysMessage;

/// <summary>The host's hotkey manager says global hotkeys may run again.</summary>
public sealed class ResumeHotkeysMessage;

/// <summary>Asks the host to pause its clipboard hotkeys; sent on the default messenger.</summary>
public sealed class PauseClipboardHotkeysMessage(object sender)
{
    public object Sender { get; } = sender;

    public static void Send(object sender) => WeakReferenceMessenger.Default.Send(new PauseClipboardHotkeysMessage(sender));
}

/// <summary>Asks the host to resume its clipboard hotkeys; sent on the default messenger.</summary>
public sealed class ResumeClipboardHotkeysMessage(object sender)
{
    public object Sender { get; } = sender;

    public static void Send(object sender) => WeakReferenceMessenger.Default.Send(new ResumeClipboardHotkeysMessage(sender));
}
