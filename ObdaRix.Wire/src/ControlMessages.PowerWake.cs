using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text.Json;

namespace ObdaRix.Wire;

/// <summary>Asks the far end for a picture. Fields: reason: one of the known
/// request reasons, or none.</summary>
public sealed record PictureRequest(string? Reason = null) : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 8;

    /// <summary>
    /// Reason may be null, meaning no reason given.
    /// </summary>
    IControlMessage IControlMessage.Checked(FieldCheck check) =>
        this with { Reason = check.Known(Reason, PictureRequestReason.All, "reason", "") };
}

/// <summary>Asks other ends to hide or show their overlay. Fields: visible: true to show.</summary>
public sealed record OverlayState(bool Visible) : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 15;
}

/// <summary>Acknowledges receipt of tiles. Fields: generation and sequence of what was received.</summary>
public sealed record TilesReceived(long Generation, long Sequence) : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 36;
}

/// <summary>Asks the far end to power up. Fields: cause: one of the known power causes.</summary>
public sealed record PowerRequest(string Cause) : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 48;

    IControlMessage IControlMessage.Checked(FieldCheck check) {
        // A missing cause is rejected outright before the known-value check runs.
        FieldCheck.Require(Cause is not null, "cause", "");
        return this with { Cause = check.Known(Cause, PowerCause.All, "cause", "") };
    }
}

/// <summary>Asks the far end to reply with its own addresses, so this end can wake it.</summary>
public sealed record WakeRequest : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 70;
}

/// <summary>The far end's hardware addresses, for Wake-on-LAN, and optionally the
/// port to send the wake packet to.</summary>
public sealed record WakeAddresses
    (string[] Addresses, long? WakePort = null) : IControlMessage {
    /// <summary>The most addresses a single reply carries.</summary>
    public const int MaximumCount = 16;

    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 47;

    IControlMessage IControlMessage.Checked(FieldCheck check) {
        // The count is checked twice: here on what arrived, so an oversized list is rejected
        // before any address is inspected, and again below on what survives filtering.
        FieldCheck.Within(Addresses.Length, 1, MaximumCount, "addresses", "");
        // A null port passes through as absent; a present one must fit an unsigned 16-bit port, 1
        // to 65535.
        FieldCheck.Within(WakePort, 1, 0xFFFF, "wakePort", "");
        var wellFormed = new List<string>(Addresses.Length);
        for (var index = 0; index < Addresses.Length; index++) {
            if (IsWellFormed(Addresses[index])) wellFormed.Add(Addresses[index]);
            else check.Listed.Add($"addresses[{index}]");
        }
        // Malformed addresses are dropped and their positions recorded in check.Listed rather than
        // failing the message; only when none remain is the message rejected.
        FieldCheck.Within(wellFormed.Count, 1, MaximumCount, "addresses", "");
        return this with { Addresses = [.. wellFormed] };
    }

    /// <summary>True if the address is six lower-case hexadecimal pairs separated
    /// by colons.</summary>
    public static bool IsWellFormed(string address) =>
        address.Length == 17 && address
            .Select((character, index) => index % 3 == 2
                ? character == ':'
                : char.IsAsciiHexDigitLower(character))
            .All(holds => holds);
}

/// <summary>Asks for the named computer to be woken. Fields: computer: its
/// identifier, a GUID in the "D" format.</summary>
public sealed record WakeCall(string Computer) : IControlMessage {
    /// <summary>Number identifying this message over the wire.</summary>
    public static ushort Kind => 49;

    /// <summary>
    /// Four bytes of body length plus two bytes of kind.
    /// </summary>
    const int PrefixLength = 6;

    IControlMessage IControlMessage.Checked(FieldCheck check) {
        // Only the hyphenated 36-character form is accepted; braces, parentheses or bare hex
        // digits fail the exact parse.
        FieldCheck.Require(Guid.TryParseExact(Computer, "D", out _), "computer", "");
        return this;
    }

    /// <summary>The message as one datagram: the body length (4 bytes) and the
    /// kind (2 bytes), little-endian, followed by the body.</summary>
    public byte[] Datagram() {
        var body = ControlMessages.Serialize(this);
        var datagram = new byte[PrefixLength + body.Length];
        // The length counts the body only, not the six prefix bytes; a 40-byte body gives a
        // 46-byte datagram starting 28 00 00 00 31 00.
        BinaryPrimitives.WriteUInt32LittleEndian(datagram, (uint)body.Length);
        BinaryPrimitives.WriteUInt16LittleEndian(datagram.AsSpan(4), Kind);
        body.CopyTo(datagram, PrefixLength);
        return datagram;
    }
}

/// <summary>A recorded test result: its date, link class and quality level.</summary>
public sealed record LastTest(long Date, string Link, string Level) {
    /// <summary>
    /// The "lastTest." prefix names fields inside the enclosing message when reporting problems.
    /// </summary>
    internal LastTest Checked(FieldCheck check) {
        // An unknown level is rejected, while an unknown link is replaced with "unknown" instead
        // of failing.
        FieldCheck.Token(Level, QualityLevel.All, "level", "lastTest.");
        return this with { Link = check.Recognised(Link, LinkClass.All, "unknown", "link", "lastTest.") };
    }
}

/// <summary>A level and the reason it is restricted.</summary>
public sealed record LevelRestriction(string Level, string Reason);

/// <summary>A level with a note of its own.</summary>
public sealed record LevelNote(string Level, string Note);
