/*
 * Keeps, for each display, a virtual camera on this computer and a media channel that streams it.
 * Setting changes, session events, timer firings and listener callbacks are posted onto one serial
 * mailbox, and each posted action is followed by Evaluate. Evaluate works out again, per route,
 * whether the camera should exist, whether the channel should be open and whether to ask the
 * display for permission. It then publishes the per-display facts if they changed. Once disposed,
 * newly run actions are dropped.
 */
using ObdaRix.Domain;
using ObdaRix.Wire;

namespace ObdaRix.Application;

/// <summary>
/// Offers each display's camera to this computer as a virtual camera and streams it while it is in
/// use. All state is touched only on the mailbox.
/// </summary>
public sealed class ComputerCamera : IAsyncDisposable
{
	/// <summary>
	/// After the last consumer releases the camera, the channel stays open this long, so demand
	/// that returns within it finds the channel still open.
	/// </summary>
	public static readonly TimeSpan DemandHold = TimeSpan.FromMilliseconds(500);
	/// <summary>
	/// Interval between attempts to create a virtual camera after the system refused one.
	/// </summary>
	public static readonly TimeSpan RefusalRetry = TimeSpan.FromSeconds(1);

	private enum CameraTimer
	{
		RefusalRetry,
		Probe,
		DemandHold,
	}

	private readonly ComputerPorts ports;
	private readonly IMediaChannels media;
	private readonly IVirtualCameras cameras;
	private readonly SerialMailbox mailbox;
	/// <summary>
	/// Keyed by display and purpose, so one route's timers can be cancelled without touching
	/// another display's.
	/// </summary>
	private readonly MailboxTimers<(InstallationId, CameraTimer)> timers;
	private readonly MediaStatisticsLines lines;
	private bool isDisposed;
	private readonly Dictionary<InstallationId, CameraRoute> routes = new();
	/// <summary>
	/// Display and cause pairs already sent to analytics, so each cause is recorded once per
	/// display; removing a route does not clear it.
	/// </summary>
	private readonly HashSet<(InstallationId, CameraUnavailableCause)> recorded = new();
	/// <summary>
	/// Last published list, compared in Publish so Changed fires only on a difference.
	/// </summary>
	private IReadOnlyList<DisplayCamera> reports = Array.Empty<DisplayCamera>();

	public ComputerCamera(ComputerPorts ports, IMediaChannels media, IVirtualCameras cameras)
	{
		this.ports = ports;
		this.media = media;
		this.cameras = cameras;
		mailbox = new SerialMailbox(ports.Log, ports.Clock);
		lines = new MediaStatisticsLines(ports, media, MediaChannel.Camera);
		// Timer callbacks go through Post, so each firing is followed by an evaluation.
		timers = new MailboxTimers<(InstallationId, CameraTimer)>(ports.Clock, Post);
	}

	public event Action<IReadOnlyList<DisplayCamera>>? Changed;

	public IReadOnlyList<DisplayCamera> Current => reports;

	public static SettingKey<bool> UsesCamera(InstallationId display) =>
		new($"display.{display}.usesCamera", false);

	/// <summary>
	/// The setting is written at once, on the caller's thread, so the evaluation after Follow
	/// already reads the new value.
	/// </summary>
	public void Choose(InstallationId display, bool on)
	{
		ports.Settings.Write(UsesCamera(display), on);
		Post(() => Follow(display, on));
	}

	/// <summary>
	/// Acts only while the display's permission is "notDetermined": turning on clears
	/// AskedPermission so Evaluate sends a fresh request, and turning off withdraws a request
	/// already sent.
	/// </summary>
	private void Follow(InstallationId display, bool on)
	{
		if (!routes.TryGetValue(display, out var route) || route.State?.Availability != "notDetermined")
		{
			return;
		}
		if (on)
		{
			route.AskedPermission = false;
			return;
		}
		if (route.AskedPermission)
		{
			Send(route, new CameraPermissionWithdrawal());
		}
	}

	internal void Greeted(InstallationId display, EngineSession connection, LinkKind link, bool sharesCamera, string name)
	{
		Post(() =>
		{
			var route = routes.GetOrAdd(display);
			// A repeat greeting closes the previous channel first, so the new session starts
			// detached.
			CloseConnection(display, route);
			route.Greeted(connection, link, sharesCamera, name);
		});
	}

	internal void Received(InstallationId display, CameraState state)
	{
		Post(() => routes.GetOrAdd(display).Received(state));
	}

	internal void Echoed(InstallationId display, TimeReply reply, MonotonicInstant receivedAt)
	{
		Post(() =>
		{
			// The offset is pushed only if the reply was accepted, an offset exists and a channel
			// is open; otherwise FollowConnection applies it when the channel opens.
			if (routes.TryGetValue(display, out var route) && route.Clock.Echoed(reply, receivedAt)
				&& route.Clock.Offset is long offset && route.Media is EngineMedia channel)
			{
				media.SetCameraClockOffset(channel, offset);
			}
		});
	}

	internal void Lost(InstallationId display)
	{
		Post(() =>
		{
			if (routes.TryGetValue(display, out var route))
			{
				// Unlike Ended, the route and its virtual camera are kept; only the channel
				// closes.
				CloseConnection(display, route);
				route.Lost();
			}
		});
	}

	internal void Ended(InstallationId display)
	{
		Post(() =>
		{
			if (routes.Remove(display, out var route))
			{
				CloseConnection(display, route);
				RemoveCamera(display, route);
			}
		});
	}

	public ValueTask DisposeAsync()
	{
		// Runs on the mailbox after the actions already queued, and sets isDisposed so actions
		// that run later are dropped.
		return new ValueTask(mailbox.Run(() =>
		{
			isDisposed = true;
			timers.CancelAll();
			foreach (var (display, route) in routes)
			{
				CloseConnection(display, route);
				RemoveCamera(display, route);
			}
			routes.Clear();
		}));
	}

	internal void WriteStatisticsLines()
	{
		// Uses the mailbox directly rather than Post, so writing statistics triggers no
		// evaluation.
		mailbox.Post(() =>
		{
			if (!isDisposed)
			{
				lines.Write(routes
					.Where(entry => entry.Value.Media.HasValue)
					.Select(entry => (entry.Key, entry.Value.Media.GetValueOrDefault())));
			}
		});
	}

	private void Post(Action action)
	{
		mailbox.Post(() =>
		{
			if (isDisposed)
			{
				return;
			}
			action();
			Evaluate();
		});
	}

	private void Evaluate()
	{
		var now = ports.Clock.Now;
		foreach (var (display, route) in routes)
		{
			bool isOn = ports.Settings.Read(UsesCamera(display));
			// The camera must exist before FollowConnection runs, because that step closes the
			// channel whenever there is no camera.
			FollowCamera(display, route, isOn && route.HasCamera);
			FollowConnection(display, route, now);
			// AskedPermission keeps this to one request per route until Follow clears it.
			if (isOn && route.Connection.HasValue
				&& route.State?.Availability == "notDetermined" && !route.AskedPermission)
			{
				route.AskedPermission = true;
				Send(route, new CameraPermissionRequest());
			}
			RecordUnavailable(display, route, isOn);
		}
		Publish();
	}

	private void Publish()
	{
		// Displays for which CameraFact.Of gives null are left out of the published list.
		var current = routes
			.Select(entry => CameraFact.Of(entry.Value, ports.Settings.Read(UsesCamera(entry.Key))) is { } fact
				? new DisplayCamera(entry.Key, fact, entry.Value.IsTurnedOffOnDisplay)
				: null)
			.OfType<DisplayCamera>()
			.ToList();
		if (!current.SequenceEqual(reports))
		{
			reports = current;
			Changed?.Invoke(current);
		}
	}

	private void FollowCamera(InstallationId display, CameraRoute route, bool wanted)
	{
		// A camera whose largest size changed since creation is removed here and recreated below
		// in the same pass; for example, a camera listed at 1280 × 720 is replaced when Largest
		// becomes 1920 × 1080.
		if (route.Camera != null && (!wanted || route.CameraLargest != route.Largest))
		{
			RemoveCamera(display, route);
		}
		if (!wanted || route.Camera != null)
		{
			return;
		}
		// A fresh listener per camera lets OnDemandChanged ignore late calls from a camera that
		// has since been removed.
		var listener = new DemandEnd(this, display);
		route.Camera = cameras.Create(display, route.Name, route.Largest, listener);
		// Null means the system refused. The warning is logged only on the first refusal in a row,
		// and the retry timer makes a later evaluation try again.
		if (route.Camera == null)
		{
			if (!route.WasRefused)
			{
				ports.Log.Write(LogLevel.Warning, "camera", $"Windows refused the camera of {display}; asking again every second");
			}
			route.WasRefused = true;
			if (!timers.IsArmed((display, CameraTimer.RefusalRetry)))
			{
				// Firing is enough: every posted action ends in an evaluation.
				timers.Arm((display, CameraTimer.RefusalRetry), RefusalRetry, () => { });
			}
			return;
		}
		route.WasRefused = false;
		route.CameraLargest = route.Largest;
		route.DemandListener = listener;
		ports.Log.Write(LogLevel.Info, "camera", $"{display}'s camera is listed at up to {route.Largest.Width} × {route.Largest.Height}");
	}

	private void FollowConnection(InstallationId display, CameraRoute route, MonotonicInstant now)
	{
		// HeldUntil is nullable: a null value makes now < HeldUntil false, so a camera not in use
		// and with no hold counts as expired and its channel closes.
		if (route.Camera == null || route.Connection is not EngineSession connection || route.HasFailed
			|| (!route.InUse && !(now < route.HeldUntil)))
		{
			CloseConnection(display, route);
			return;
		}
		// OnChannelEnded clears SentFormat, so the format is sent again on the next open.
		if (route.SentFormat != route.Format)
		{
			route.SentFormat = route.Format;
			Send(route, route.Format);
		}
		if (route.Media.HasValue)
		{
			return;
		}
		var listener = new ChannelEnd(this, display);
		if (media.Open(connection, MediaChannel.Camera, display, listener) is not EngineMedia channel)
		{
			route.DialFailed();
			ports.Log.Write(LogLevel.Warning, "camera", $"The camera connection to {display} could not be dialled");
			return;
		}
		route.Media = channel;
		route.Listener = listener;
		if (route.Clock.Offset is long offset)
		{
			media.SetCameraClockOffset(channel, offset);
		}
		// Each probe rearms itself at ProbeInterval until CloseConnection or OnChannelEnded
		// cancels the timer.
		Probe(display, route);
		if (!route.HasReopened)
		{
			ports.Analytics.Record(new AnalyticsEvent.CameraStarted(route.Link));
		}
		ports.Log.Write(LogLevel.Info, "camera", $"{display}'s camera streams over {route.Link} at {route.Format.Width} × {route.Format.Height}");
	}

	private void Probe(InstallationId display, CameraRoute route)
	{
		Send(route, route.Clock.Probe(ports.Clock.Now));
		timers.Arm((display, CameraTimer.Probe), CameraClock.ProbeInterval, () => Probe(display, route));
	}

	private void CloseConnection(InstallationId display, CameraRoute route)
	{
		if (route.Media is EngineMedia channel)
		{
			media.Close(channel);
		}
		route.Detach();
		// Only the probe timer belongs to the channel; the refusal and hold timers stay with the
		// virtual camera.
		timers.Cancel([(display, CameraTimer.Probe)]);
	}

	private void RemoveCamera(InstallationId display, CameraRoute route)
	{
		timers.Cancel([(display, CameraTimer.RefusalRetry), (display, CameraTimer.DemandHold)]);
		route.Camera?.Dispose();
		route.Camera = null;
		route.DemandListener = null;
		// Clearing demand state means a recreated camera starts out not in use.
		route.Demand = null;
		route.InUse = false;
		route.HeldUntil = null;
	}

	private void Send(CameraRoute route, IControlMessage message)
	{
		// Messages for a route with no session are dropped.
		if (route.Connection is EngineSession connection)
		{
			ports.Connections.Send(connection, message);
		}
	}

	private void OnDemandChanged(InstallationId display, ICameraDemandListener from, CameraDemand? demand)
	{
		// Calls from a listener that is no longer the route's current one are ignored.
		if (!routes.TryGetValue(display, out var route) || !ReferenceEquals(route.DemandListener, from))
		{
			return;
		}
		if (demand is not null)
		{
			route.Demand = demand;
		}
		else if (route.InUse)
		{
			route.HeldUntil = ports.Clock.Now + DemandHold;
			timers.Arm((display, CameraTimer.DemandHold), DemandHold, () => { });
		}
		route.InUse = demand is not null;
	}

	private void OnChannelEnded(InstallationId display, ICameraChannelListener end, ConnectionClose close)
	{
		// ChannelEnded rejects listeners of an older channel, so a stale close does not clear the
		// current one's state.
		if (!routes.TryGetValue(display, out var route) || !route.ChannelEnded(end))
		{
			return;
		}
		route.SentFormat = null;
		timers.Cancel([(display, CameraTimer.Probe)]);
		ports.Log.Write(LogLevel.Warning, "camera", $"The camera connection to {display} ended: {close.Reason}");
	}

	private void OnPictureNeeded(InstallationId display, ICameraChannelListener end)
	{
		// Only the current channel's listener can ask the display for a picture.
		if (routes.TryGetValue(display, out var route) && ReferenceEquals(route.Listener, end))
		{
			Send(route, new CameraPictureRequest());
		}
	}

	private void RecordUnavailable(InstallationId display, CameraRoute route, bool isOn)
	{
		if (isOn && route.Connection.HasValue && route.UnavailableCause is CameraUnavailableCause cause
			&& recorded.Add((display, cause)))
		{
			ports.Analytics.Record(new AnalyticsEvent.CameraUnavailable(cause));
		}
	}

	/// <summary>
	/// Forwards demand changes onto the mailbox and passes itself along, so stale listeners can be
	/// recognised.
	/// </summary>
	private sealed class DemandEnd : ICameraDemandListener
	{
		private readonly ComputerCamera camera;
		private readonly InstallationId display;

		public DemandEnd(ComputerCamera camera, InstallationId display)
		{
			this.camera = camera;
			this.display = display;
		}

		public void DemandChanged(CameraDemand? demand)
		{
			camera.Post(() => camera.OnDemandChanged(display, this, demand));
		}
	}

	/// <summary>
	/// Forwards channel closes and picture requests onto the mailbox, passing itself so only the
	/// current channel's calls take effect.
	/// </summary>
	private sealed class ChannelEnd : ICameraChannelListener, IMediaChannelListener
	{
		private readonly ComputerCamera camera;
		private readonly InstallationId display;

		public ChannelEnd(ComputerCamera camera, InstallationId display)
		{
			this.camera = camera;
			this.display = display;
		}

		public void Closed(ConnectionClose close)
		{
			camera.Post(() => camera.OnChannelEnded(display, this, close));
		}

		public void PictureNeeded()
		{
			camera.Post(() => camera.OnPictureNeeded(display, this));
		}
	}
}
