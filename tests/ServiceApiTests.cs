/*
 * Starts an in-process LinkServiceServer for each test on a pipe name that contains a fresh GUID.
 * The server knows one login/password pair and one bundle/build pair. The static
 * Config.PipeNameServer is pointed at that pipe so that Auth and ValidateApp, which take no pipe
 * argument, talk to this server; Dispose stops the server and puts the default name back. The
 * tests also cover how PipeClient reports an unknown route, a pipe nobody listens on, and a server
 * that closes without replying.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Swift.Service.API;
using Swift.Service.API.Api.All;
using Swift.Service.API.Api.SwiftHub;
using Swift.Service.API.Configurate;
using SwiftlyLinkService;
using SwiftlyLinkService.Enums;
using SwiftlyLinkService.Models;
using Xunit;

public class ServiceApiTests : IDisposable
{
    private readonly string _pipe = "SwiftlyLinkPipe-" + Guid.NewGuid().ToString("N");
    private readonly LinkServiceServer _server;

    public ServiceApiTests()
    {
        _server = new LinkServiceServer(_pipe,
            new Dictionary<string, string> { { "alice", "s3cret" } },
            new Dictionary<string, string> { { "com.swiftly.kumo", "build-42" } });
        _server.Start();
        // Config is process-wide state, so every client created during the test follows this name
        // until Dispose resets it.
        Config.PipeNameServer = _pipe;
    }

    public void Dispose()
    {
        _server.Dispose();
        Config.PipeNameServer = "SwiftlyLinkPipe";
    }

    [Fact]
    public async Task PipeClientReadsTheReplyOrReportsNotFound()
    {
        var reply = await new PipeClient(_pipe).SendAsync(new ApiPipeRequest { Category = "chat", Route = "send" });
        // The route "chat/send" is not registered, so the server itself answers NOT_FOUND with its
        // route message.
        Assert.Equal(StatusCode.NOT_FOUND, JsonConvert.DeserializeObject<ApiPipeResponse>(reply).ResponceCode);
        Assert.Equal("Маршрут не найден", JsonConvert.DeserializeObject<ApiPipeResponse>(reply).ResponceMessage);

        // Nothing listens on this name, yet SendAsync still returns a JSON response with NOT_FOUND
        // and a non-empty message instead of throwing.
        var failed = JsonConvert.DeserializeObject<ApiPipeResponse>(await new PipeClient("no-such-pipe-" + Guid.NewGuid(), 200).SendAsync(new ApiPipeRequest()));
        Assert.Equal(StatusCode.NOT_FOUND, failed.ResponceCode);
        Assert.False(string.IsNullOrEmpty(failed.ResponceMessage));

        var silentPipe = "silent-" + Guid.NewGuid().ToString("N");
        using (var server = new NamedPipeServerStream(silentPipe, PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
        {
            // This server reads the one request line and disconnects without writing; awaiting
            // serve afterwards brings any server-side exception into the test.
            var serve = Task.Run(async () => { await server.WaitForConnectionAsync(); await new StreamReader(server).ReadLineAsync(); server.Disconnect(); });
            var silent = JsonConvert.DeserializeObject<ApiPipeResponse>(await new PipeClient(silentPipe).SendAsync(new ApiPipeRequest()));
            await serve;
            Assert.Equal(StatusCode.NOT_FOUND, silent.ResponceCode);
        }
    }

    [Fact]
    public async Task LoginChecksTheEncryptedCredentials()
    {
        // The credentials travel over the pipe and are compared with the server's dictionary; a
        // wrong password gives UNAUTHORIZED.
        Assert.Equal(StatusCode.OK, (await new Auth().Login("alice", "s3cret")).ResponceCode);
        Assert.Equal(StatusCode.UNAUTHORIZED, (await new Auth().Login("alice", "wrong")).ResponceCode);
    }

    [Fact]
    public async Task ValidateAppChecksTheBuildTokenPair()
    {
        Assert.Equal(StatusCode.OK, (await new ValidateApp().Check("com.swiftly.kumo", "build-42")).ResponceCode);
        // A build token that differs from the registered one by a single character is refused.
        Assert.Equal(StatusCode.UNAUTHORIZED, (await new ValidateApp().Check("com.swiftly.kumo", "build-41")).ResponceCode);
    }
}
