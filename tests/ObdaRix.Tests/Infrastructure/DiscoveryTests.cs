using ObdaRix.Domain;
using ObdaRix.Infrastructure.Discovery;

namespace ObdaRix.Tests.Infrastructure;

public class DiscoveryTests
{
    private static AdapterFacts Adapter(uint ifType, string? instance, params string[] hardware) =>
        new(7, ifType, true, true, true, instance, hardware, 1_000_000_000, "adapter");

    /// <summary>
    /// The instance prefix and hardware IDs decide the kind under an interface type. A ROOT
    /// instance, a missing instance or another interface type names no link.
    /// </summary>
    [Theory]
    [InlineData(6u, @"PCI\VEN_8086&DEV_15F3\3&11583659&0&E0", null, LinkKind.Ethernet)]
    [InlineData(71u, @"PCI\VEN_8086&DEV_2723\4&1", null, LinkKind.Wifi)]
    [InlineData(6u, @"USB\VID_05AC&PID_12A8\00008030", null, LinkKind.UsbNetwork)]
    [InlineData(6u, @"SWD\THUNDERBOLTNET\1", @"THUNDERBOLT\NET", LinkKind.Thunderbolt)]
    [InlineData(6u, @"ROOT\NET\0000", null, null)]
    [InlineData(6u, null, null, null)]
    [InlineData(24u, @"PCI\VEN_1\1", null, null)]
    public void Classify_names_the_link_an_adapter_gives(uint ifType, string? instance, string? hardware, LinkKind? expected)
    {
        var facts = hardware is null ? Adapter(ifType, instance) : Adapter(ifType, instance, hardware);

        Assert.Equal(expected, AdapterClassifier.Classify(facts));
    }

    [Fact]
    public void A_link_is_live_only_when_up_with_a_link_local_address()
    {
        var down = Adapter(6, @"PCI\VEN_1\1") with { IsUp = false };

        // The adapter index becomes the interface id. An adapter that is down is not live,
        // whatever it is.
        Assert.Equal(new LinkInterface(new LinkInterfaceId("7"), LinkKind.Ethernet, false, false), AdapterClassifier.ToLink(down));
    }

    /// <summary>
    /// Decimal escapes are bytes read as UTF-8, and the service type is stripped regardless of
    /// case. A lone trailing backslash is kept as it stands.
    /// </summary>
    [Theory]
    [InlineData(@"Kitchen\032iPad._obdarix._tcp.local", "Kitchen iPad")]
    [InlineData(@"Caf\195\169._OBDARIX._tcp.local", "Café")]
    [InlineData(@"Mark\.s\\Mac._obdarix._tcp.local", @"Mark.s\Mac")]
    [InlineData(@"Trailing\", @"Trailing\")]
    public void DisplayName_undoes_the_instance_name_escapes(string fullName, string expected) =>
        Assert.Equal(expected, InstanceNames.DisplayName(fullName));

    [Fact]
    public void Parse_reads_the_advertised_record_and_drops_bad_values()
    {
        var id = Guid.NewGuid();
        var record = AdvertisedRecord.Parse([
            new("Installation", id.ToString()), new("protocolVersion", "-3"), new("deviceKind", "iPad"),
            new("ipv6", "OFF"), new("features", "sound, keyboardMouse")]);

        // Keys are matched regardless of case, and a negative protocol version reads as none.
        Assert.Equal(new AdvertisedRecord(new InstallationId(id), null, "iPad", true, true), record);
        // An all-zero installation id reads as no installation.
        Assert.Null(AdvertisedRecord.Parse([new("installation", Guid.Empty.ToString())]).Installation);
    }
}
