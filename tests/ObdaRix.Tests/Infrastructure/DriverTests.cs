using ObdaRix.Domain;
using ObdaRix.Infrastructure.Driver;
using ObdaRix.Tests.Application;

namespace ObdaRix.Tests.Infrastructure;

/// <summary>
/// Keep and Choose share one map, so a connector taken by one display is refused to the other.
/// </summary>
public class DriverTests
{
    [Fact]
    public void A_display_keeps_its_connector_and_no_two_displays_share_one()
    {
        var map = new ConnectorIndexMap(new Fakes.Settings());
        InstallationId first = new(Guid.NewGuid()), second = new(Guid.NewGuid());

        map.Keep(first, 0);
        Assert.Equal(0u, map.Choose(first, new HashSet<uint>()));
        Assert.Equal(1u, map.Choose(second, new HashSet<uint>()));
        // Even a display's own kept connector is skipped once it is in use, so the next free one,
        // 2, is chosen.
        Assert.Equal(2u, map.Choose(first, new HashSet<uint> { 0, 1 }));

        // Keeping a connector that another display holds takes it from that display, which is then
        // left with none.
        map.Keep(second, 0);
        Assert.Null(map.Known(first));
        Assert.Equal(0u, map.Known(second));
        // With every connector up to MaxDisplays in use there is nothing to choose, so the answer
        // is null.
        Assert.Null(map.Choose(first, Enumerable.Range(0, ConsoleRecord.MaxDisplays).Select(index => (uint)index).ToHashSet()));
    }
}
