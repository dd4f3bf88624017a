/*
 * Tests the KeyLink wire format and manifest handling. The codec frames each message as a
 * four-byte length, high byte first, followed by a JSON body. Reads fail with InvalidDataException
 * for bad lengths or bodies and with EndOfStreamException for frames cut short. The manifest
 * serializer validates on Serialize and rejects malformed text on Deserialize.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Protocol.Ipc;
using KeyLink.Protocol.Manifest;
using Newtonsoft.Json;
using Xunit;

public class KeyLinkProtocolTests
{
    [Fact]
    public async Task CodecRoundTripsFramesInOrder()
    {
        var stream = new MemoryStream();
        await KeyLinkIpcMessageCodec.WriteRequestAsync(stream, new KeyLinkIpcRequest { RequestId = "r1", Command = KeyLinkIpcCommands.Connect, ApplicationId = "app" }, CancellationToken.None);
        await KeyLinkIpcMessageCodec.WriteMessageAsync(stream, new KeyLinkIpcMessage
        {
            MessageType = KeyLinkIpcMessageTypes.Event,
            Event = new KeyLinkIpcEvent { EventType = KeyLinkIpcEventTypes.BindingsChanged, Bindings = { new KeyLinkIpcBinding { ActionId = "save", Modifiers = 2, VirtualKeyCode = 83 } } }
        }, CancellationToken.None);

        // Its first byte is the top byte of the first frame's length, which is 0 for any frame
        // under 16 MiB.
        var length = stream.ToArray();
        Assert.Equal(0, length[0]);
        stream.Position = 0;
        var request = await KeyLinkIpcMessageCodec.ReadRequestAsync(stream, CancellationToken.None);
        var message = await KeyLinkIpcMessageCodec.ReadMessageAsync(stream, CancellationToken.None);

        Assert.Equal("connect", request.Command);
        Assert.Equal("app", request.ApplicationId);
        Assert.Equal("bindings.changed", message.Event.EventType);
        Assert.Equal(83, message.Event.Bindings[0].VirtualKeyCode);
        // A clean end between frames reads as null.
        Assert.Null(await KeyLinkIpcMessageCodec.ReadMessageAsync(stream, CancellationToken.None));
    }

    /// <summary>
    /// The headers give a length of 0, a length with the top bit set (negative as a signed value)
    /// and 0x00100001, which is 1,048,577 and too large. Each is refused from the header alone,
    /// since none has a body to read.
    /// </summary>
    [Theory]
    [InlineData(new byte[] { 0, 0, 0, 0 })]
    [InlineData(new byte[] { 0x80, 0, 0, 1 })]
    [InlineData(new byte[] { 0, 0x10, 0, 1 })]
    public async Task CodecRejectsInvalidLengths(byte[] header)
    {
        await Assert.ThrowsAsync<InvalidDataException>(() => KeyLinkIpcMessageCodec.ReadMessageAsync(new MemoryStream(header), CancellationToken.None));
    }

    [Fact]
    public async Task CodecRejectsCutFramesAndNullBodies()
    {
        // Both streams are cut short: one is a two-byte header, the other a header announcing nine
        // body bytes followed by only one. Neither is a clean end between frames.
        await Assert.ThrowsAsync<EndOfStreamException>(() => KeyLinkIpcMessageCodec.ReadMessageAsync(new MemoryStream(new byte[] { 0, 0 }), CancellationToken.None));
        await Assert.ThrowsAsync<EndOfStreamException>(() => KeyLinkIpcMessageCodec.ReadMessageAsync(new MemoryStream(new byte[] { 0, 0, 0, 9, (byte)'{' }), CancellationToken.None));
        // A complete frame whose body is JSON null carries no message, so it is invalid.
        await Assert.ThrowsAsync<InvalidDataException>(() => KeyLinkIpcMessageCodec.ReadMessageAsync(new MemoryStream(new byte[] { 0, 0, 0, 4, (byte)'n', (byte)'u', (byte)'l', (byte)'l' }), CancellationToken.None));
        var big = new KeyLinkIpcRequest { Command = new string('x', 1024 * 1024) };
        // The size limit also applies on writing, so a request with a one-MiB command is refused.
        await Assert.ThrowsAsync<InvalidDataException>(() => KeyLinkIpcMessageCodec.WriteRequestAsync(new MemoryStream(), big, CancellationToken.None));
    }

    /// <summary>
    /// Returns a manifest that passes validation; change breaks one field of its single action
    /// before the test serializes it.
    /// </summary>
    private static KeyLinkManifest Manifest(Action<KeyLinkManifestAction> change = null)
    {
        var action = new KeyLinkManifestAction
        {
            Id = "save",
            Name = "Сохранить",
            Scope = "Global",
            DefaultGesture = new KeyLinkManifestGesture { VirtualKeyCode = 83, Modifiers = new List<string> { "Control" } }
        };
        change?.Invoke(action);
        return new KeyLinkManifest { ApplicationId = "my-app.v2", ApplicationName = "App", ApplicationVersion = "1.0", Actions = { action } };
    }

    [Fact]
    public void ManifestRoundTrips()
    {
        var serializer = new KeyLinkManifestSerializer();
        var manifest = serializer.Deserialize(serializer.Serialize(Manifest()));

        Assert.Equal("my-app.v2", manifest.ApplicationId);
        Assert.Equal(new[] { "Control" }, manifest.Actions[0].DefaultGesture.Modifiers);
        // EnabledByDefault is never set, so this checks that its default is true.
        Assert.True(manifest.Actions[0].EnabledByDefault);
    }

    [Fact]
    public void ManifestValidatorRules()
    {
        var serializer = new KeyLinkManifestSerializer();
        // Each case breaks one rule: a space in the id, a lowercase scope, a lowercase control
        // added beside Control, Control listed twice, and key codes 0 and 70000.
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.Id = "my app")));
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.Scope = "global")));
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.DefaultGesture.Modifiers.Add("control"))));
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.DefaultGesture.Modifiers.Add("Control"))));
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.DefaultGesture.VirtualKeyCode = 0)));
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(Manifest(a => a.DefaultGesture.VirtualKeyCode = 70000)));
        var duplicate = Manifest();
        // Ids clash ignoring case, so SAVE duplicates save even with a different scope.
        duplicate.Actions.Add(new KeyLinkManifestAction { Id = "SAVE", Name = "x", Scope = "Local", DefaultGesture = new KeyLinkManifestGesture() });
        Assert.Throws<InvalidDataException>(() => serializer.Serialize(duplicate));
        var version = Manifest();
        version.SchemaVersion = 2;
        // Schema version 2 gives NotSupportedException, which is distinct from the validation
        // errors.
        Assert.Throws<NotSupportedException>(() => serializer.Serialize(version));
        Assert.Throws<ArgumentException>(() => serializer.Deserialize(" "));
        Assert.Throws<JsonSerializationException>(() => serializer.Deserialize("{\"schemaVersion\":1}"));
        // Blank text is an argument error. A document holding only a schema version fails in
        // Json.NET's deserializer. Trailing content after the object is a reader error.
        Assert.Throws<JsonReaderException>(() => serializer.Deserialize(serializer.Serialize(Manifest()) + "{}"));
    }
}
