namespace ObdaRix.Application;

/// <summary>
/// The graphics card the display driver renders on. At launch a card is picked
/// automatically; a chosen card is asked of the driver, and the card that shows
/// the monitors is stored as the working one.
/// </summary>
public sealed class GraphicsCards
{
	const string DriverCategory = "driver";

	readonly IEncoderCapabilities encoders;

	readonly IVirtualMonitors monitors;

	readonly ISettingsStore settings;

	readonly ILog log;

	readonly Lock gate = new();

	/// <summary>The card picked automatically at launch.</summary>
	GpuAdapter? launched;

	/// <summary>The card asked for when no card is being moved to or chosen.</summary>
	GpuAdapter? automatic;

	/// <summary>The card the driver is being asked to move to and has not shown on yet.</summary>
	GpuAdapter? moving;

	public event Action Stored;

	public GraphicsCards(
		IEncoderCapabilities encoders,
		IVirtualMonitors monitors,
		ISettingsStore settings,
		ILog log)
	{
		this.encoders = encoders;
		this.monitors = monitors;
		this.settings = settings;
		this.log = log;
	}

	/// <summary>Every graphics card the encoders list. A listing failure is empty and logged.</summary>
	public IReadOnlyList<Gpu> Listing()
	{
		try
		{
			return List();
		}
		catch (Exception error)
		{
			log.Write(LogLevel.Error, DriverCategory, $"Listing the graphics cards failed: {error}");

			return [];
		}
	}

	/// <summary>Stores the chosen card; the driver is asked for it when it next follows.</summary>
	public void Choose(string identity) =>
		settings.Write(ComputerSettings.GraphicsCard, identity);

	/// <summary>
	/// Picks the card automatically at launch and asks the driver to render on it.
	/// </summary>
	public void Launch()
	{
		GpuAdapter? adapter = AutomaticAtLaunch();

		using (gate.EnterScope())
		{
			// Both start at the same card; launched stays fixed and is what Follow compares
			// against to tell a driver that has moved away from one that never left.
			launched = automatic = adapter;
		}

		Follow();
	}

	/// <summary>
	/// Asks the driver for the card being moved to, else the chosen card, else the
	/// automatic one. Returns the card the driver renders on with its encoders when
	/// it is the one asked for or differs from the card launched on, else
	/// <see langword="null"/>.
	/// </summary>
	public PinnedEncoders Follow()
	{
		GpuAdapter? rendering;
		bool kept;

		using (gate.EnterScope())
		{
			// A move in progress overrides the stored choice, so a card tried after a failure is
			// asked for again until Showed or MoveAbandoned settles it.
			GpuAdapter? requested = moving ?? ChosenGpu()?.Adapter;
			GpuAdapter? following = requested ?? automatic;

			if (following is GpuAdapter adapter && adapter != monitors.RenderAdapter
				&& !monitors.RenderOn(adapter))
			{
				log.Write(
					LogLevel.Info,
					DriverCategory,
					$"The display driver kept its render adapter instead of {adapter.Luid:X}");
			}

			rendering = monitors.RenderAdapter;
			// A card differing from the one requested counts as kept only while it is still the
			// launch card; once the driver renders elsewhere, that new card is pinned even though
			// nobody asked for it.
			kept = rendering != requested && (launched is null || rendering == launched);
		}

		// A zero LUID means the driver named no real renderer, so nothing is pinned for it.
		return rendering is GpuAdapter driven && driven.Luid != 0 && !kept ? Pin(driven) : null;
	}

	/// <summary>
	/// The next listed card outside <paramref name="tried"/>, the stored working
	/// card first. <see langword="null"/> when no card remains or the driver
	/// refused to render on it; <paramref name="refused"/> tells the caller the
	/// driver refused.
	/// </summary>
	public PinnedEncoders MoveFrom(IReadOnlyCollection<GpuAdapter> tried, out bool refused)
	{
		GpuAdapter? following;

		using (gate.EnterScope())
		{
			string working = settings.Read(ComputerSettings.WorkingGraphicsCard);

			GpuAdapter? candidate = List()
				.Where(gpu => !tried.Contains(gpu.Adapter))
				.OrderBy(gpu => gpu.Identity != working)
				.FirstOrDefault()?.Adapter;

			refused = candidate is GpuAdapter asked
				&& asked != monitors.RenderAdapter
				&& !monitors.RenderOn(asked);

			// A refused candidate clears any earlier move, so Follow falls back to the chosen or
			// automatic card rather than asking again for one the driver turned down.
			following = moving = refused ? null : candidate;
		}

		return following is GpuAdapter pinned ? Pin(pinned) : null;
	}

	/// <summary>
	/// The monitors show on <paramref name="adapter"/>: it is stored as the working
	/// card, and a move to it is stored as the chosen card.
	/// </summary>
	public void Showed(GpuAdapter? adapter)
	{
		using (gate.EnterScope())
		{
			if (adapter is not GpuAdapter shown
				|| List().FirstOrDefault(gpu => gpu.Adapter == shown)?.Identity is not string identity)
			{
				return;
			}

			// Compared before writing so that repeated shows on the same card do not rewrite the
			// setting or log again.
			if (settings.Read(ComputerSettings.WorkingGraphicsCard) != identity)
			{
				settings.Write(ComputerSettings.WorkingGraphicsCard, identity);

				log.Write(LogLevel.Info, DriverCategory, $"{identity} shows monitors; it is stored as the working graphics card");
			}

			if (moving is not GpuAdapter asked || asked != shown)
			{
				return;
			}

			moving = null;
			settings.Write(ComputerSettings.GraphicsCard, identity);
		}

		// Raised outside the lock so handlers may call back into this class without waiting on the
		// gate. It fires only when a move was completed and stored as the chosen card.
		Stored?.Invoke();
	}

	/// <summary>
	/// The driver did not show on the asked card: the move is dropped.
	/// </summary>
	public void MoveAbandoned(GpuAdapter adapter)
	{
		using (gate.EnterScope())
		{
			if (moving == adapter)
			{
				moving = null;
			}
		}
	}

	/// <summary>
	/// The encoders on <paramref name="adapter"/>, logging whether it encodes in
	/// hardware, in software H.264 or not at all.
	/// </summary>
	PinnedEncoders Pin(GpuAdapter adapter)
	{
		EncoderCapabilities capabilities = encoders.QueryOnly(adapter, onDesktop: false);

		string route = capabilities.Adapter is not null
			? "its hardware encoders"
			: capabilities.H264Maximum is not null
				? "software H.264"
				: "no encoder";

		log.Write(LogLevel.Info, DriverCategory, $"Rendering on {adapter.Luid:X}, encoding with {route}");

		return new PinnedEncoders(adapter, capabilities);
	}

	/// <summary>The graphics cards the encoders list.</summary>
	IReadOnlyList<Gpu> List() =>
		encoders.Gpus();

	/// <summary>
	/// The card picked at launch: none while the driver names no render adapter;
	/// the encoders' card when listed, else the driver's card when listed; and
	/// otherwise the first card with an encoder.
	/// </summary>
	GpuAdapter? AutomaticAtLaunch()
	{
		List<GpuAdapter> gpus = List().Select(gpu => gpu.Adapter).ToList();

		if (monitors.RenderAdapter is not GpuAdapter primary)
		{
			return null;
		}

		if (primary.Luid == 0)
		{
			// The driver could name no renderer: the encoders' card, else
			// the first card that has any encoder.
			return Listed(encoders.Query().Adapter, gpus) ?? FirstWithEncoder(gpus);
		}

		// The driver's card is trusted only when the encoders also list it; if they list a
		// different card as theirs, that card wins. A driver card the encoders do not list falls
		// back to the first card with its own encoder.
		return gpus.Contains(primary) ?
			Listed(encoders.Query().Adapter, gpus) ?? primary :
			FirstWithEncoder(gpus);
	}

	/// <summary>The adapter when it is in the listing.</summary>
	static GpuAdapter? Listed(GpuAdapter? adapter, List<GpuAdapter> gpus) =>
		adapter is GpuAdapter available && gpus.Contains(available) ? available : null;

	/// <summary>The first card with its own hardware encoder, else the first.</summary>
	GpuAdapter? FirstWithEncoder(List<GpuAdapter> gpus)
	{
		foreach (GpuAdapter gpu in gpus)
		{
			// A query can return a different card's adapter, so the card only counts when the
			// encoder reported belongs to the card itself.
			if (encoders.QueryOnly(gpu, false).Adapter is GpuAdapter available && available == gpu)
			{
				return gpu;
			}
		}

		return gpus.Count > 0 ? gpus[0] : null;
	}

	/// <summary>The chosen card in the listing, else <see langword="null"/>.</summary>
	Gpu ChosenGpu()
	{
		if (settings.Read(ComputerSettings.GraphicsCard) is not string identity)
		{
			return null;
		}

		// When the chosen card is absent a warning is logged on every call, and null lets Follow
		// fall back to the automatic card.
		Gpu gpu = List().FirstOrDefault(gpu => gpu.Identity == identity);

		if (gpu is null)
		{
			log.Write(LogLevel.Warning, DriverCategory, $"The chosen graphics card {identity} is absent; Automatic");
		}

		return gpu;
	}
}
