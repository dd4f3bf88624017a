/*
 * Keeps one named-pipe session to the host and lets many callers share it for request/response
 * calls. ConnectAsync opens the pipe within a timeout and does the Connect handshake directly on
 * the stream. Only after that does it start ReadLoopAsync. SendRequestAsync stores a completion
 * source under the request ID, writes the frame under _writeLock and waits; the read loop
 * completes that source when the matching response arrives. When the loop ends for any reason, its
 * finally clears _connected, fails the waiters, cancels _shutdown and raises Disconnected, and
 * that cancelled state lets a later ConnectAsync reset and reconnect.
 */
using System;
using System.Collections.Concurrent;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using KeyLink.Protocol.Ipc;

namespace KeyLink.Client.Ipc
{
    // Client side of a single connection to KeyLink.Host. Handles the
    // handshake, sends request/response pairs, and routes frames arriving
    // on the read loop: responses go to the
    // matching pending request; event frames are raised through EventReceived.
    public sealed class KeyLinkIpcConnection : IDisposable
    {
        /// <summary>
        /// Keyed by request ID with ordinal string comparison. An entry is removed by whichever
        /// comes first: its response, cancellation or a write failure in SendRequestAsync, or
        /// FailPendingRequests.
        /// </summary>
        private readonly ConcurrentDictionary<string, TaskCompletionSource<KeyLinkIpcResponse>> _pendingRequests = new ConcurrentDictionary<string, TaskCompletionSource<KeyLinkIpcResponse>>();
        /// <summary>
        /// Not readonly because ConnectAsync replaces it after a session ends. Its cancelled state
        /// marks that a previous session is over.
        /// </summary>
        private System.Threading.CancellationTokenSource _shutdown = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Allows one message write at a time, so concurrent SendRequestAsync calls cannot
        /// interleave bytes on the pipe. The handshake writes in ConnectAsync do not take it.
        /// </summary>
        private readonly SemaphoreSlim _writeLock = new SemaphoreSlim(1, 1);
        private readonly string _pipeName;
        private readonly int _connectionTimeout;
        private NamedPipeClientStream _pipe;
        private Task _readTask;
        /// <summary>
        /// These are 0/1 flags changed with Interlocked. _connected becomes 1 before the pipe
        /// opens, so it also marks a connect attempt that is still in progress.
        /// </summary>
        private int _connected;
        private int _disposed;
        public event Action<KeyLinkIpcEvent> EventReceived;
        public event Action<Exception> ErrorOccurred;
        public event Action Disconnected;
        /// <summary>
        /// During the handshake the flag is already 1, but the pipe may not be connected yet; both
        /// checks must pass.
        /// </summary>
        public bool IsConnected => Volatile.Read(ref _connected) == 1 && _pipe != null && _pipe.IsConnected;
        public KeyLinkIpcConnection(string pipeName = null, int connectionTimeout = 5000) // default timeout in milliseconds for connecting to the host pipe
        {
            if (connectionTimeout <= 0) throw new ArgumentOutOfRangeException(nameof(connectionTimeout));
            _pipeName = string.IsNullOrWhiteSpace(pipeName) ? KeyLinkPipeDefaults.PipeName : pipeName;
            _connectionTimeout = connectionTimeout;
        }
        public async Task ConnectAsync(string applicationId, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            // After a disconnect, wait for the old read loop, release the old
            // pipe and start with a fresh shutdown source so that the same
            // instance can connect again.
            if (_shutdown.IsCancellationRequested)
            {
                // This runs after the host closed the pipe, since the read loop cancelled
                // _shutdown. It also runs after DisconnectAsync, which has already cleared _pipe
                // and _readTask, so then only the token source is renewed.
                if (_readTask != null)
                {
                    try { await _readTask.ConfigureAwait(false); }
                    catch { /* Prior read loop shutdown is expected */ }
                }

                if (_pipe != null)
                {
                    _pipe.Dispose();
                    _pipe = null;
                }

                _readTask = null;
                _shutdown.Dispose();
                _shutdown = new CancellationTokenSource();
            }

            // Validation comes after the reset, so a call with an empty ID still leaves the old
            // session cleaned up.
            if (string.IsNullOrWhiteSpace(applicationId)) throw new ArgumentException("Application ID is required.", nameof(applicationId));
            // Compare-and-swap from 0 to 1, so a second or concurrent connect fails instead of
            // opening another pipe.
            if (Interlocked.CompareExchange(ref _connected, 1, 0) != 0) throw new InvalidOperationException("The IPC connection has already been initialized.");
            try
            {
                _pipe = new NamedPipeClientStream(".", _pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
                // Linking _shutdown lets DisconnectAsync abort a connect in progress. Whichever
                // fires first ends the wait: the pipe's own timeout or this cancellation, which
                // fires after the same number of milliseconds.
                using (var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _shutdown.Token))
                {
                    timeoutSource.CancelAfter(_connectionTimeout);
                    await _pipe.ConnectAsync(_connectionTimeout, timeoutSource.Token).ConfigureAwait(false);
                }
                var request = new KeyLinkIpcRequest
                {
                    RequestId = Guid.NewGuid().ToString("N"),
                    Command = KeyLinkIpcCommands.Connect,
                    ApplicationId = applicationId,
                };
                // The handshake is read directly because the read loop is not running yet. If it
                // were, ProcessResponse would find no pending entry for this ID and drop the
                // response.
                await KeyLinkIpcMessageCodec.WriteRequestAsync(_pipe, request, cancellationToken).ConfigureAwait(false);
                var response = await KeyLinkIpcMessageCodec.ReadResponseAsync(_pipe, cancellationToken).ConfigureAwait(false);
                if (response == null) throw new System.IO.IOException("Host closed the connection during handshake.");
                // The ID is the 32-hex-digit "N" form of a new Guid and must match exactly.
                if (!string.Equals(response.RequestId, request.RequestId, StringComparison.Ordinal)) throw new System.IO.InvalidDataException("Host returned an unexpected handshake response.");
                if (!response.Succeeded) throw new System.IO.IOException("Host rejected the connection: " + response.ErrorCode + " " + response.ErrorMessage);
                // The loop captures the current _shutdown token, so a later replacement of the
                // source does not affect it.
                _readTask = Task.Run(() => ReadLoopAsync(_shutdown.Token));
            }
            catch
            {
                // Resetting the flag and the pipe lets a failed attempt be retried. _shutdown is
                // not cancelled here, so the next ConnectAsync skips the reset step.
                Interlocked.Exchange(ref _connected, 0);
                if (_pipe != null) { _pipe.Dispose(); _pipe = null; }
                throw;
            }
        }
        public async Task<KeyLinkIpcResponse> SendRequestAsync(KeyLinkIpcRequest request, CancellationToken cancellationToken)
        {
            ThrowIfDisposed();
            if (request == null) throw new ArgumentNullException(nameof(request));
            if (!IsConnected) throw new InvalidOperationException("IPC connection is not connected.");
            // A blank ID is replaced on the caller's own request object.
            if (string.IsNullOrWhiteSpace(request.RequestId)) request.RequestId = Guid.NewGuid().ToString("N");
            // Asynchronous continuations keep TrySetResult in the read loop from running the
            // caller's code inline, which would delay reading later frames.
            var completion = new TaskCompletionSource<KeyLinkIpcResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The entry is registered before the write, so a response that arrives right after the
            // write still finds it.
            if (!_pendingRequests.TryAdd(request.RequestId, completion)) throw new InvalidOperationException("A request with the same ID is already pending.");
            try
            {
                var message = new KeyLinkIpcMessage { MessageType = KeyLinkIpcMessageTypes.Request, Request = request };
                await _writeLock.WaitAsync(cancellationToken).ConfigureAwait(false);
                try { await KeyLinkIpcMessageCodec.WriteMessageAsync(_pipe, message, cancellationToken).ConfigureAwait(false); }
                finally { _writeLock.Release(); }
                return await WaitForResponseAsync(request.RequestId, completion, cancellationToken).ConfigureAwait(false);
            }
            catch
            {
                TaskCompletionSource<KeyLinkIpcResponse> ignored;
                // Removing twice is harmless; WaitForResponseAsync also removes the entry.
                _pendingRequests.TryRemove(request.RequestId, out ignored);
                throw;
            }
        }
        private async Task<KeyLinkIpcResponse> WaitForResponseAsync(string requestId, TaskCompletionSource<KeyLinkIpcResponse> completion, CancellationToken cancellationToken)
        {
            // When the token is cancelled, the await throws a cancellation exception. The
            // registration is released when the using block ends.
            using (cancellationToken.Register(() => completion.TrySetCanceled()))
            {
                try { return await completion.Task.ConfigureAwait(false); }
                finally // removing the request on cancellation prevents memory leaks
                {
                    TaskCompletionSource<KeyLinkIpcResponse> ignored;
                    _pendingRequests.TryRemove(requestId, out ignored);
                }
            }
        }
        private async Task ReadLoopAsync(CancellationToken cancellationToken)
        {
            try
            {
                // A null message from the codec means end of stream.
                while (!cancellationToken.IsCancellationRequested && _pipe != null && _pipe.IsConnected)
                {
                    var message = await KeyLinkIpcMessageCodec.ReadMessageAsync(_pipe, cancellationToken).ConfigureAwait(false);
                    if (message == null) break; // server closed the pipe
                    ProcessIncomingMessage(message);
                }
            }
            catch (OperationCanceledException) when (cancellationToken.IsCancellationRequested) { /* expected on DisconnectAsync */ }
            catch (ObjectDisposedException) when (cancellationToken.IsCancellationRequested) { /* pipe torn down during shutdown */ }
            catch (Exception ex) { ReportError(ex); }
            finally
            {
                // The flag is cleared first so that IsConnected turns false before waiters are
                // failed. Disconnected fires last, on the read loop's thread-pool thread, also
                // when DisconnectAsync ended the loop.
                Interlocked.Exchange(ref _connected, 0);
                FailPendingRequests("IPC connection was closed.");
                if (!_shutdown.IsCancellationRequested) _shutdown.Cancel();
                Disconnected?.Invoke();
            }
        }
        private void ProcessIncomingMessage(KeyLinkIpcMessage message)
        {
            if (message == null) return;
            // Unknown message types are reported, but the loop keeps reading.
            if (string.Equals(message.MessageType, KeyLinkIpcMessageTypes.Response, StringComparison.Ordinal)) ProcessResponse(message.Response);
            else if (string.Equals(message.MessageType, KeyLinkIpcMessageTypes.Event, StringComparison.Ordinal)) ProcessEvent(message.Event);
            else ReportError(new System.IO.InvalidDataException("Host sent an unsupported IPC message type: " + message.MessageType));
        }
        private void ProcessResponse(KeyLinkIpcResponse response)
        {
            if (response == null || string.IsNullOrWhiteSpace(response.RequestId)) { ReportError(new System.IO.InvalidDataException("Host sent an invalid IPC response.")); return; }
            TaskCompletionSource<KeyLinkIpcResponse> completion;
            // A response with no pending entry, for example one whose request was already
            // cancelled, is dropped without an error.
            if (_pendingRequests.TryRemove(response.RequestId, out completion)) completion.TrySetResult(response);
        }
        private void ProcessEvent(KeyLinkIpcEvent ipcEvent)
        {
            if (ipcEvent == null) { ReportError(new System.IO.InvalidDataException("Host sent an empty IPC event.")); return; }
            // Copying the handler guards against unsubscription between the check and the call.
            // Handler exceptions are reported so that the loop survives them.
            var handler = EventReceived;
            if (handler == null) return;
            try { handler(ipcEvent); }
            catch (Exception ex) { ReportError(ex); }
        }
        private void FailPendingRequests(string message)
        {
            // Enumerating a ConcurrentDictionary while it changes is permitted. TryRemove ensures
            // each waiter is failed at most once, with an IOException.
            foreach (var entry in _pendingRequests)
            {
                TaskCompletionSource<KeyLinkIpcResponse> completion;
                if (_pendingRequests.TryRemove(entry.Key, out completion))
                    completion.TrySetException(new System.IO.IOException(message));
            }
        }

        /// <summary>
        /// With no subscriber, the error is discarded.
        /// </summary>
        private void ReportError(Exception exception) { var handler = ErrorOccurred; if (handler != null) handler(exception); }
        private void ThrowIfDisposed() { if (Volatile.Read(ref _disposed) != 0) throw new ObjectDisposedException(nameof(KeyLinkIpcConnection)); }

        public async Task DisconnectAsync()
        {
            // After the host closes the pipe, the flag is 0 but _pipe is still set, so cleanup
            // still runs.
            if (Interlocked.Exchange(ref _connected, 0) == 0 && _pipe == null) return;
            // Order matters: cancel, dispose the pipe to unblock a pending read, then await the
            // loop, whose finally runs before this method continues.
            _shutdown.Cancel();
            if (_pipe != null) { try { _pipe.Dispose(); } catch { /* Closing the active pipe is best effort during shutdown. */ } }
            if (_readTask != null) { try { await _readTask.ConfigureAwait(false); } catch { /* Expected during shutdown. */ } }
            // This clears any entries the loop's finally did not catch.
            FailPendingRequests("IPC connection was disconnected.");
            _pipe = null;
            _readTask = null;
        }

        public void Dispose()
        {
            // Only the first call proceeds. It blocks on DisconnectAsync before disposing the lock
            // and the token source.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            DisconnectAsync().GetAwaiter().GetResult();
            _writeLock.Dispose();
            _shutdown.Dispose();
        }
    }
}
