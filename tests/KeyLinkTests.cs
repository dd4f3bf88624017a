/*
 * Runs the KeyLink client against an in-process KeyLinkHostServer. KeyLinkHostFixture hosts the
 * sample manifest, whose application is kumo, and an inline koe manifest. xUnit builds one fixture
 * per test class, so the two classes below get separate hosts, while tests within a class share
 * one host and see each other's binding changes. KeyLinkIpcConnectionTests drive the raw
 * connection, partly against bare pipe servers from SilentHost that answer only the handshake.
 * KeyLinkManagerClientTests drive the manager client's listing, gesture, enable and change-event
 * calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Abstractions.Enums;
using KeyLink.Abstractions.Models;
using KeyLink.Client;
using KeyLink.Client.Ipc;
using KeyLink.Host;
using KeyLink.Protocol.Ipc;
using KeyLink.Protocol.Manifest;
using Xunit;

/// <summary>
/// The KeyLink host stand-in under a pipe name of its own, with two applications' manifests.
/// </summary>
public sealed class KeyLinkHostFixture : IDisposable
{
    /// <summary>
    /// A fresh GUID keeps this host's pipe apart from the other class's host and from the silent
    /// hosts.
    /// </summary>
    public string PipeName { get; } = "KeyLink.Host-" + Guid.NewGuid().ToString("N");
    private readonly KeyLinkHostServer _server;

    public KeyLinkHostFixture()
    {
        var serializer = new KeyLinkManifestSerializer();
        // The answer action has an empty gesture and starts disabled, which the listing and enable
        // tests check.
        _server = new KeyLinkHostServer(PipeName, new[]
        {
            serializer.Deserialize(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample-manifest.json"))),
            new KeyLinkManifest
            {
                ApplicationId = "koe", ApplicationName = "Koe", ApplicationVersion = "0.9",
                Actions =
                {
                    new KeyLinkManifestAction { Id = "mute", Name = "Микрофон", Category = "Звонки", Scope = "Global", DefaultGesture = new KeyLinkManifestGesture { VirtualKeyCode = 77, Modifiers = { "Control" } } },
                    new KeyLinkManifestAction { Id = "answer", Name = "Ответить", Category = "Звонки", Scope = "Global", DefaultGesture = new KeyLinkManifestGesture(), EnabledByDefault = false }
                }
            }
        });
        _server.Start();
    }

    public void Dispose() => _server.Dispose();
}

public class KeyLinkIpcConnectionTests : IClassFixture<KeyLinkHostFixture>
{
    private readonly KeyLinkHostFixture _host;

    public KeyLinkIpcConnectionTests(KeyLinkHostFixture host) => _host = host;

    /// <summary>
    /// A host that answers handshakes with the given verdict and never answers a request.
    /// </summary>
    private static string SilentHost(bool accept, int connections, TaskCompletionSource<bool> requestSeen = null)
    {
        // Each of the given number of connections gets a new server instance under the same name,
        // with at most four alive at once. After the handshake reply the pipe is only drained,
        // setting requestSeen when a frame arrives, so any request stays unanswered.
        var name = "KeyLink.Silent-" + Guid.NewGuid().ToString("N");
        Task.Run(async () =>
        {
            for (int i = 0; i < connections; i++)
            {
                var pipe = new NamedPipeServerStream(name, PipeDirection.InOut, 4, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                await pipe.WaitForConnectionAsync();
                var hello = await KeyLinkIpcMessageCodec.ReadRequestAsync(pipe, CancellationToken.None);
                // ErrorCode is sent even on acceptance; the refusal test looks for denied in the
                // exception text.
                await KeyLinkIpcMessageCodec.WriteResponseAsync(pipe, new KeyLinkIpcResponse { RequestId = hello.RequestId, Succeeded = accept, ErrorCode = "denied" }, CancellationToken.None);
                // Draining runs on its own task so the loop can accept the next connection; it
                // stops on a clean end or on any read error.
                _ = Task.Run(async () => { try { while (await KeyLinkIpcMessageCodec.ReadMessageAsync(pipe, CancellationToken.None) != null) requestSeen?.TrySetResult(true); } catch { } });
            }
        });
        return name;
    }

    [Fact]
    public async Task ConnectsAnswersRequestsAndRaisesEvents()
    {
        using (var connection = new KeyLinkIpcConnection(_host.PipeName))
        using (var other = new KeyLinkManagerClient(_host.PipeName))
        {
            // Continuations run asynchronously, so the test does not resume on the connection's
            // event-raising thread.
            var received = new TaskCompletionSource<KeyLinkIpcEvent>(TaskCreationOptions.RunContinuationsAsynchronously);
            connection.EventReceived += e => received.TrySetResult(e);
            await connection.ConnectAsync("tests", CancellationToken.None);
            Assert.True(connection.IsConnected);
            await Assert.ThrowsAsync<InvalidOperationException>(() => connection.ConnectAsync("tests", CancellationToken.None));

            var response = await connection.SendRequestAsync(new KeyLinkIpcRequest { Command = KeyLinkIpcCommands.Ping }, CancellationToken.None);
            Assert.True(response.Succeeded);

            await other.InitializeAsync();
            // A separate manager client makes the change, and this raw connection still receives
            // BindingsChanged from the host.
            await other.SetActionEnabledAsync("kumo", "new-tab", true);
            var ipcEvent = await received.Task.TimeoutAfter();
            Assert.Equal(KeyLinkIpcEventTypes.BindingsChanged, ipcEvent.EventType);
            Assert.Equal(4, ipcEvent.Bindings.Count);
        }
    }

    [Fact]
    public async Task DisconnectFailsPendingRequestsAndAllowsANewConnect()
    {
        var requestSeen = new TaskCompletionSource<bool>();
        // Two connections are served because the test connects again after disconnecting.
        using (var connection = new KeyLinkIpcConnection(SilentHost(true, 2, requestSeen)))
        {
            await connection.ConnectAsync("tests", CancellationToken.None);
            var pending = connection.SendRequestAsync(new KeyLinkIpcRequest { Command = KeyLinkIpcCommands.Ping }, CancellationToken.None);
            await requestSeen.Task.TimeoutAfter();
            await Task.Delay(200); // the frame has arrived; let the sender's flush finish too
            await connection.DisconnectAsync();

            // The request the host never answered fails with IOException once the connection is
            // dropped.
            await Assert.ThrowsAsync<IOException>(() => pending);
            Assert.False(connection.IsConnected);
            await Assert.ThrowsAsync<InvalidOperationException>(() => connection.SendRequestAsync(new KeyLinkIpcRequest(), CancellationToken.None));
            await connection.ConnectAsync("tests", CancellationToken.None);
            Assert.True(connection.IsConnected);
        }
    }

    [Fact]
    public async Task MissingOrRefusingHostsFailTheConnect()
    {
        using (var nobody = new KeyLinkIpcConnection("KeyLink.None-" + Guid.NewGuid().ToString("N"), 300))
        {
            var error = await Record.ExceptionAsync(() => nobody.ConnectAsync("tests", CancellationToken.None));
            // With no server under a fresh name, the connect ends in a timeout or a cancellation;
            // if it ends in anything else, the assertion message shows that exception.
            Assert.True(error is TimeoutException || error is OperationCanceledException, error?.ToString());
            Assert.False(nobody.IsConnected);
        }
        using (var refused = new KeyLinkIpcConnection(SilentHost(false, 1)))
        {
            // A handshake answered with Succeeded false fails the connect with an IOException
            // carrying the host's error code.
            var error = await Assert.ThrowsAsync<IOException>(() => refused.ConnectAsync("tests", CancellationToken.None));
            Assert.Contains("denied", error.Message);
        }
        // Assert.Throws wants the exact type, so the zero second argument is reported before
        // anything is said about the null name.
        Assert.Throws<ArgumentOutOfRangeException>(() => new KeyLinkIpcConnection(null, 0));
    }
}

public class KeyLinkManagerClientTests : IClassFixture<KeyLinkHostFixture>, IDisposable
{
    private readonly KeyLinkHostFixture _host;
    private readonly KeyLinkManagerClient _client;

    public KeyLinkManagerClientTests(KeyLinkHostFixture host)
    {
        _host = host;
        _client = new KeyLinkManagerClient(host.PipeName);
        // xUnit builds this class once per test, so each test gets its own initialized client over
        // the shared host; it is waited on synchronously because a constructor cannot await.
        _client.InitializeAsync().Wait();
    }

    public void Dispose() => _client.Dispose();

    private async Task<HotkeyBindingInfo> Binding(string actionId) => (await _client.GetAllBindingsAsync()).Single(b => b.ActionId == actionId);

    [Fact]
    public async Task ListsEveryApplicationsBindings()
    {
        var bindings = await _client.GetAllBindingsAsync();
        var screenshot = bindings.Single(b => b.ActionId == "screenshot");

        // Applications come back in the order the host was given them.
        Assert.Equal(new[] { "kumo", "koe" }, bindings.Select(b => b.ApplicationId).Distinct());
        Assert.Equal(HotkeyScope.Global, screenshot.Scope);
        Assert.Equal(HotkeyModifiers.Control | HotkeyModifiers.Shift, screenshot.DefaultGesture.Modifiers);
        Assert.Equal(83, screenshot.CurrentGesture.VirtualKeyCode);
        Assert.False(bindings.Single(b => b.ActionId == "answer").IsEnabled);
    }

    [Fact]
    public async Task SetsFreeGesturesAndRefusesTakenOnes()
    {
        // Control with key 77 is mute's default and both actions are global, so the set is
        // refused: the single conflict names mute, and screenshot keeps its key 83.
        var taken = await _client.SetHotkeyAsync("kumo", "screenshot", new HotkeyGesture(HotkeyModifiers.Control, 77));
        Assert.False(taken.Succeeded);
        Assert.Equal("mute", Assert.Single(taken.Conflicts).ActionId);
        Assert.Equal(83, (await Binding("screenshot")).CurrentGesture.VirtualKeyCode);

        // A local action does not collide with a global one, and a disabled action holds nothing.
        Assert.True((await _client.SetHotkeyAsync("kumo", "new-tab", new HotkeyGesture(HotkeyModifiers.Control, 77))).Succeeded);
        var free = await _client.SetHotkeyAsync("koe", "mute", new HotkeyGesture(HotkeyModifiers.Alt | HotkeyModifiers.Shift, 77));
        // Keeping key 77 but changing the modifiers to Alt and Shift is accepted and stored.
        Assert.True(free.Succeeded);
        Assert.Equal(HotkeyModifiers.Alt | HotkeyModifiers.Shift, (await Binding("mute")).CurrentGesture.Modifiers);
        Assert.False((await _client.SetHotkeyAsync("koe", "nothing", new HotkeyGesture(HotkeyModifiers.None, 1))).Succeeded);
    }

    [Fact]
    public async Task EnablesAndDisablesActions()
    {
        Assert.True((await _client.SetActionEnabledAsync("koe", "answer", true)).Succeeded);
        Assert.True((await Binding("answer")).IsEnabled);
        Assert.True((await _client.SetActionEnabledAsync("koe", "answer", false)).Succeeded);
        // The test ends with answer disabled, as it starts, so this action is left as found on the
        // shared host.
        Assert.False((await Binding("answer")).IsEnabled);
    }

    [Fact]
    public async Task RaisesBindingsChangedWhenAnotherClientChangesABinding()
    {
        var changed = new TaskCompletionSource<HotkeyBindingsChangedEventArgs>(TaskCreationOptions.RunContinuationsAsynchronously);
        _client.BindingsChanged += (s, e) => changed.TrySetResult(e);
        using (var other = new KeyLinkManagerClient(_host.PipeName))
        {
            await other.InitializeAsync();
            // The change comes from another client, which is disposed before this client's event
            // is awaited.
            await other.SetActionEnabledAsync("kumo", "screenshot", false);
        }
        var args = await changed.Task.TimeoutAfter();
        Assert.False(args.Bindings.Single(b => b.ActionId == "screenshot").IsEnabled);
        // Re-enables screenshot because the host is shared with the other tests in this class.
        await _client.SetActionEnabledAsync("kumo", "screenshot", true);
    }
}
