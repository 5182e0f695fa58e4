namespace ObdaRix.Domain;

/// <summary>
/// A fact about the call with the computer, sent straight past the session gate: the practice's state can hold
/// "the user left the page" because of these (<see cref="Snapshot"/>) — and they are exactly the facts that must not
/// reach the session through that gate, where <see cref="SessionGate"/> turns a "not now" into silence. That is how
/// an incoming call used to leave the page believing a session was taking its crops and how "can't be answered"
/// never appeared at all.
/// </summary>
public sealed record ConnectedDetails(
    LinkKind Link,
    QualityLevel Quality,
    bool IsEncrypted = false,
    bool AwaitsCameraAnswer = false,
    // The computer hid its page and said so on the channel (a ComputerToPhoneMessage.GoingToBackground): its surface
    // is already gone, so a preview parked for it is released at once rather than held until its staleness window
    // runs out — a switch to another app is not a picture anyone will watch refresh.
    bool IsInBackground = false);

/// <summary>A call to the computer went unanswered: the computer is there but is not running this app.</summary>
public sealed record NotAnsweringDetails(LinkKind Link, NeighborReply Reply);
