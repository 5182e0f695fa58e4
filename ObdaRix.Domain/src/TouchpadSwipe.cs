/*
 * Turns touchpad frames into at most one gesture action per touch. While three or more fingers
 * stay down, the centre's movement between frames is summed in dx and dy, and the first total that
 * Swipe classifies is returned. An empty frame resets all state for the next touch.
 */
namespace ObdaRix.Domain;

/// <summary>One finger's position on the touchpad.</summary>
public readonly record struct TouchpadContact(double X, double Y);

/// <summary>Recognises a swipe of three or more fingers and reports it once until the fingers lift.</summary>
public sealed class TouchpadSwipe
{
    private const int MinimumContacts = 3;

    private const double MinimumTravel = 0.1;

    private const double MinimumDominance = 2;

    private TouchpadContact? centre;

    private int contacts;

    private double dx;

    private double dy;

    private bool isRecognised;

    public DesktopGestureAction? Read(IReadOnlyList<TouchpadContact> frame)
    {
        if (frame.Count is 0)
        {
            centre = null;
            contacts = 0;
            dx = dy = 0;
            isRecognised = false;
            return null;
        }

        // With fewer than three fingers there is no centre, so the following frame cannot add
        // movement against it.
        TouchpadContact? next = frame.Count < MinimumContacts ? null : Centre(frame);
        // Movement is summed only when the finger count is unchanged, so the centre's jump when a
        // finger lands or lifts is not counted as travel.
        if (next is { } here && centre is { } there && frame.Count == contacts)
        {
            dx += here.X - there.X;
            dy += here.Y - there.Y;
        }

        centre = next;
        contacts = frame.Count;

        // Once recognised, every later frame returns null until an empty frame resets the flag.
        if (isRecognised || Swipe(dx, dy) is not { } action)
            return null;

        isRecognised = true;
        return action;
    }

    private static DesktopGestureAction? Swipe(double dx, double dy)
    {
        double horizontal = Math.Abs(dx), vertical = Math.Abs(dy);

        // One axis must travel at least 0.1 and twice the other; for example dy of -0.3 with dx of
        // 0.1 gives 0.3 ≥ 0.2, so MissionControl.
        if (vertical >= MinimumTravel && vertical >= MinimumDominance * horizontal)
            return dy < 0 ? DesktopGestureAction.MissionControl : DesktopGestureAction.AppWindows;

        if (horizontal >= MinimumTravel && horizontal >= MinimumDominance * vertical)
            return dx < 0 ? DesktopGestureAction.SpaceLeft : DesktopGestureAction.SpaceRight;

        return null;
    }

    private static TouchpadContact Centre(IReadOnlyList<TouchpadContact> frame) =>
        new(frame.Average(contact => contact.X), frame.Average(contact => contact.Y));
}
