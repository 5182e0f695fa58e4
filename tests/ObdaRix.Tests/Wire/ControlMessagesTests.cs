using System.Buffers.Binary;
using System.Text;
using ObdaRix.Wire;

namespace ObdaRix.Tests.Wire;

/// <summary>The control stream as the sessions use it: <see cref="ControlMessages.Serialize"/> under
/// <see cref="ControlMessages.KindOf"/> on the way out, <see cref="ControlMessages.Parse"/> on the way in.</summary>
public sealed class ControlMessagesTests
{
    private static readonly Panel Panel = new(2732, 2048, 1366, 1024, 2000, 120, true, 0, 281, 215);
    private static readonly Surface Surface = new(2732, 2048, 1366, 1024);
    private static readonly FormatOffer Hevc = new("hevc", "nv12VideoRange", 3840, 2160, 120);
    private const string Installation = "5f0c3a52-8d1e-4f0b-9a39-1f4b2c6d7e8a";

    /// <summary>One message of each family (greetings, picture, clock, statistics, cursor, speed
    /// test, presence, sound and camera, input, settings, power, desktop, files).</summary>
    private static readonly object[] Sent =
    [
        new DisplayGreeting(Installation, "iPad", "iPad Pro", "18.1", "3.2", 320, 3, 1, "thunderbolt",
            Panel, Surface, [Hevc], 4, ["sound", "touch"], "iPad", "iPad14,5"),
        new ComputerGreeting(Installation, "DESK", "10.0.26100", "3.2.0", 3200, 3, 1, "ethernet", ["sound"], OperatingSystem: "windows"),
        new Refusal("incompatibleVersion", 5, 4),
        new PanelChanged(Panel, Surface, [Hevc], "iPad"),
        new StreamAnnouncement(2, "hevc", "nv12VideoRange", 2732, 2048, new Colour("bt709", "srgb", "bt709", "left"), "high", 60, null, 1, 1,
            new TileLayout(64, 43, 32, 2732, 2048, "lz4", false, true)),
        new TimeReply(7, 100, 250, 260),
        new HealthBeat(60, 59, 1, 0, null, new SoundHealth(480, 0, 3, new Distribution(20, 35)), new InputHealth(12, 0)),
        new StatisticsReport(Window: 1_000_000, Frames: 60, Wire: new Distribution(4000, 9000, 1000), RoundTrip: 1800),
        new CursorShape("iVBORw0KGgo=", 32, 32, 12_500, 16_666, 0, 0),
        new SpeedTestReport(3, "completed", [[0, 10, 15], [1, 20, 26]]),
        new GoodbyeNotice("quit"),
        new SoundState("ready", "builtIn", false, "stereo"),
        new CameraState("ready", 1280, 720, 30, true),
        new PointerEvents([new PointerSample("press", "primary", 500_000, 250_000, 10)]),
        new KeyEvents([new KeySample("down", 4, ["shift"], null, 11)]),
        new KeyboardMouseInput([new KeyboardMouseSample("point", X: 1000, Y: 2000, Time: 12)]),
        new DesktopInput([new DesktopSample("keyDown", Usage: 40, Modifiers: ["command"])]),
        new SessionSettings("ready", true, false, false, "high", "highest", new LastTest(1_700_000_000, "wifi", "medium"),
            [new LevelRestriction("highest", "linkTooSlow")], [new LevelNote("high", "linkMeasuredSlower")]),
        new WakeAddresses(["aa:bb:cc:dd:ee:ff"], 9),
        new DesktopControlState("off", "declined"),
        new FilesAccessState("allowed", 4, [new FileRoot(0, "home", "Home", 1_000_000, 400_000)]),
        new FilesReply(9, "ok", [new FileItem(77, "notes.txt", "file", 12, 1, 1, "AQID")], Next: 100),
        new FilesAsk(),
    ];

    /// <summary>
    /// Each message becomes its own theory case, so a failure names the family that broke.
    /// </summary>
    public static TheoryData<object> Families()
    {
        var families = new TheoryData<object>();
        foreach (var message in Sent) families.Add(message);
        return families;
    }

    [Theory]
    [MemberData(nameof(Families))]
    public void AMessageOfEachFamilyComesBackAsItWent(object sent)
    {
        var message = (IControlMessage)sent;
        var body = ControlMessages.Serialize(message);

        // Asking for unknown fields means anything dropped on the way back shows up in Listed.
        var parsed = ControlMessages.Parse(ControlMessages.KindOf(message), body, recordUnknownFields: true);

        var decoded = Assert.IsType<ParsedControl.Decoded>(parsed);
        Assert.IsType(sent.GetType(), decoded.Message);
        Assert.Empty(decoded.Listed);
        // The serialized text is compared rather than the records, because record equality
        // compares array and list members by reference.
        Assert.Equal(Encoding.UTF8.GetString(body), Encoding.UTF8.GetString(ControlMessages.Serialize(decoded.Message)));
    }

    [Fact]
    public void EveryMessageHasItsOwnKind()
    {
        var kinds = Sent.Select(message => ControlMessages.KindOf((IControlMessage)message)).ToList();

        // A kind shared by two families would make Parse decode one as the other.
        Assert.Equal(kinds.Count, kinds.Distinct().Count());
        // FilesAsk has no members, yet its kind still comes from its type.
        Assert.Equal(FilesAsk.Kind, ControlMessages.KindOf(new FilesAsk()));
    }

    /// <summary>Keys are camelCase, absent members are left out, and a key given by name stays as
    /// written.</summary>
    [Theory]
    [InlineData(typeof(StatisticsReport), """{"roundTrip":1800}""")]
    [InlineData(typeof(TimeReply), """{"probe":7,"probeSent":100,"received":250,"sent":260}""")]
    [InlineData(typeof(KeyEvents), """{"keyboardEvents":[{"event":"text","text":"a","time":5}]}""")]
    [InlineData(typeof(SleepNotice), """{}""")]
    [InlineData(typeof(Refusal), """{"refusal.reason":"incompatibleVersion","protocolVersion":5,"oldestProtocolVersion":4}""")]
    public void KeysGoOutAsTheDisplayReadsThem(Type type, string json)
    {
        // Attribute arguments must be constants, so each message is built here from its type's
        // name. Any name not matched builds a SleepNotice.
        IControlMessage message = type.Name switch
        {
            nameof(StatisticsReport) => new StatisticsReport(RoundTrip: 1800),
            nameof(TimeReply) => new TimeReply(7, 100, 250, 260),
            nameof(KeyEvents) => new KeyEvents([new KeySample("text", null, null, "a", 5)]),
            nameof(Refusal) => new Refusal("incompatibleVersion", 5, 4),
            _ => new SleepNotice(),
        };

        // An exact string match pins key order as well as key names.
        Assert.Equal(json, Encoding.UTF8.GetString(ControlMessages.Serialize(message)));
    }

    /// <summary>
    /// The computer's name goes out under the dotted key "host.name", not under a camelCase member
    /// name.
    /// </summary>
    [Fact]
    public void TheGreetingNamesTheComputerUnderHostName() =>
        Assert.Contains("\"host.name\":\"DESK\"", Encoding.UTF8.GetString(ControlMessages.Serialize(
            new ComputerGreeting("i", "DESK", "10.0", "3.2.0", 3200, 3, 1, "ethernet"))));

    /// <summary>What the sessions skip (an unknown kind) and what ends the connection (anything
    /// else refused).</summary>
    [Theory]
    [InlineData(999, """{}""", ControlFault.UnknownKind)]
    [InlineData(9, """{"probe":1,""", ControlFault.InvalidField)]
    [InlineData(9, """{"probe":"1","sent":2}""", ControlFault.InvalidField)]
    [InlineData(9, """{"probe":1,"probe":2,"sent":3}""", ControlFault.InvalidField)]
    [InlineData(9, """null""", ControlFault.InvalidField)]
    [InlineData(10, """{"probe":1,"probeSent":2,"received":30,"sent":20}""", ControlFault.OutOfRange)]
    [InlineData(24, """{"levelMillionths":1000001}""", ControlFault.OutOfRange)]
    [InlineData(42, """{"action":"quality"}""", ControlFault.InvalidField)]
    [InlineData(47, """{"addresses":["AA:BB:CC:DD:EE:FF"]}""", ControlFault.OutOfRange)]
    [InlineData(48, """{}""", ControlFault.InvalidField)]
    [InlineData(44, """{"keyboardEvents":[{"event":"tap","time":1}]}""", ControlFault.UnsupportedValue)]
    [InlineData(44, """{"keyboardEvents":[{"event":"down","time":1}]}""", ControlFault.InvalidField)]
    [InlineData(260, """{"access":"allowed"}""", ControlFault.InvalidField)]
    public void AMessageThatCannotBeReadIsRefused(int kind, string body, ControlFault fault)
    {
        // Only kind 999 is an unknown kind, which the sessions skip. Every other case here is
        // refused. These include a duplicate key, a bare null, a received time of 30 after a sent
        // time of 20, a level above 1,000,000, and an upper-case address.
        var parsed = ControlMessages.Parse((ushort)kind, Encoding.UTF8.GetBytes(body), recordUnknownFields: false);

        Assert.Equal(fault, Assert.IsType<ParsedControl.Refused>(parsed).Fault);
    }

    [Fact]
    public void ABodyThatIsNotUtf8IsMalformedText()
    {
        // The byte 0xFF never occurs in UTF-8, so the body fails before any JSON is read.
        var parsed = ControlMessages.Parse(TimeProbe.Kind, [0x7B, 0xFF, 0x7D], recordUnknownFields: false);

        Assert.Equal(ControlFault.MalformedText, Assert.IsType<ParsedControl.Refused>(parsed).Fault);
    }

    /// <summary>Fields the build does not take are dropped and listed, and the message still goes
    /// on.</summary>
    [Theory]
    [InlineData(25, """{"playback":"loud","output":"usb","muted":false}""",
        """{"playback":"failed","output":"usb","muted":false}""", "playback")]
    [InlineData(42, """{"action":"testConnection","level":"high"}""", """{"action":"testConnection"}""", "level")]
    [InlineData(47, """{"addresses":["aa:bb:cc:dd:ee:ff","AA:BB"]}""", """{"addresses":["aa:bb:cc:dd:ee:ff"]}""", "addresses[1]")]
    [InlineData(260, """{"access":"denied","epoch":3}""", """{"access":"denied"}""", "epoch")]
    [InlineData(56, """{"samples":[{"event":"wave","time":1},{"event":"move","dx":20000000,"dy":0,"x":5,"time":2}]}""",
        """{"samples":[{"event":"move","dx":10000000,"dy":0,"time":2}]}""",
        "samples[0].event", "samples[0]", "samples[1].dx", "samples[1].x")]
    [InlineData(9, """{"probe":1,"sent":2,"extra":true}""", """{"probe":1,"sent":2}""", "extra")]
    public void UnknownFieldsAreDroppedAndListed(int kind, string body, string delivered, params string[] listed)
    {
        // In the kind 56 case, the sample with the unknown "wave" event is dropped whole and
        // listed twice, once for its event and once for the sample. On the move, a dx of
        // 20,000,000 goes out as 10,000,000 and x is dropped. Paths are listed in the order they
        // were met.
        var parsed = ControlMessages.Parse((ushort)kind, Encoding.UTF8.GetBytes(body), recordUnknownFields: true);

        var decoded = Assert.IsType<ParsedControl.Decoded>(parsed);
        Assert.Equal(listed, decoded.Listed);
        Assert.Equal(delivered, Encoding.UTF8.GetString(ControlMessages.Serialize(decoded.Message)));
    }

    [Fact]
    public void UnknownKeysAreListedOnlyWhenAsked()
    {
        var body = """{"probe":1,"sent":2,"extra":true}"""u8.ToArray();

        // The extra key is still dropped, only not listed.
        var decoded = Assert.IsType<ParsedControl.Decoded>(ControlMessages.Parse(TimeProbe.Kind, body, recordUnknownFields: false));

        Assert.Empty(decoded.Listed);
    }

    [Fact]
    public void AGreetingKeepsOnlyTheFormatsThisBuildCanUse()
    {
        var greeting = new DisplayGreeting(Installation, "iPad", "iPad Pro", "18.1", "3.2", 320, 3, 1, "carrierPigeon", Panel, Surface,
            [new FormatOffer("av1", "bgra"), Hevc with { MaximumWidth = 99_999 }, new FormatOffer("bc7", "bc7Blocks", Compression: "zstd")]);

        var decoded = Assert.IsType<ParsedControl.Decoded>(
            ControlMessages.Parse(DisplayGreeting.Kind, ControlMessages.Serialize(greeting), recordUnknownFields: false));

        var read = Assert.IsType<DisplayGreeting>(decoded.Message);
        // "carrierPigeon" is read as "unknown". The av1/bgra offer is dropped whole, a width of
        // 99,999 is capped at 16,384, and "zstd" becomes "unrecognised".
        Assert.Equal(["linkClass", "formats[0]", "formats[1].maximumWidth", "formats[2].compression"], decoded.Listed);
        Assert.Equal("unknown", read.LinkClass);
        Assert.Equal([("hevc", 16_384L, null), ("bc7", null, "unrecognised")],
            read.Formats!.Select(offer => (offer.Codec, offer.MaximumWidth, offer.Compression)));
    }

    [Fact]
    public void AWakeCallIsOneDatagramWithItsLengthAndKind()
    {
        var call = new WakeCall(Installation);

        // The layout is a 4-byte little-endian body length, a 2-byte little-endian kind, then the
        // body. A 100-byte body gives a 106-byte datagram.
        var datagram = call.Datagram();

        var body = ControlMessages.Serialize(call);
        Assert.Equal((uint)body.Length, BinaryPrimitives.ReadUInt32LittleEndian(datagram));
        Assert.Equal(WakeCall.Kind, BinaryPrimitives.ReadUInt16LittleEndian(datagram.AsSpan(4)));
        Assert.Equal(body, datagram[6..]);
    }
}
