namespace ObdaRix.Application;

using ObdaRix.Domain;

public abstract partial record AnalyticsEvent
{
	/// <summary>
	/// The paywall sheet was shown. Carries no choice.
	/// </summary>
	public sealed record PaywallShown : AnalyticsEvent;

	/// <summary>The person made a <see cref="PaywallChoice" /> on the offer screen.</summary>
	public sealed record PaywallChosen(PaywallChoice Choice) : AnalyticsEvent;

	/// <summary>The checkout was shown from <paramref name="EntryPoint" />.</summary>
	public sealed record CheckoutOpened(PurchaseEntryPoint EntryPoint) : AnalyticsEvent;

	/// <summary>The Pro upgrade offer was opened from <paramref name="EntryPoint" />.</summary>
	public sealed record ProUpgradeOpened(ProUpgradeEntryPoint EntryPoint) : AnalyticsEvent;

	/// <summary>The Pro introduction appeared for the person in <paramref name="State" />.</summary>
	public sealed record ProIntroductionShown(ProIntroductionState State) : AnalyticsEvent;

	/// <summary>The person used a Pro menu action.</summary>
	public sealed record ProMenuUsed(ProMenuItem Item, ProMenuSource Source = ProMenuSource.Menu) : AnalyticsEvent;

	/// <summary>A window shortcut was pressed and reached its recorded outcome.</summary>
	public sealed record WindowMovedByShortcut(MoveDirection Direction, WindowShortcutOutcome Outcome) : AnalyticsEvent;

	/// <summary>A snap to a position reached its recorded outcome.</summary>
	public sealed record WindowSnapped(SnapPosition Position, WindowSnapOutcome Outcome) : AnalyticsEvent;

	/// <summary>A window shortcut row was turned on or off.</summary>
	public sealed record WindowShortcutSwitched(WindowShortcutRow Row, bool IsOn) : AnalyticsEvent;
}
