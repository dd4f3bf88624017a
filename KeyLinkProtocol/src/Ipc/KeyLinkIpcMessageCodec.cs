/*
 * Frames IPC payloads on a byte stream as a 4-byte big-endian length followed by that many bytes
 * of UTF-8 JSON, capped at 1 MiB. Each public Write and Read method only picks the payload type
 * and null-checks it, then hands off to WritePayloadAsync or ReadPayloadAsync; the read path
 * relies on ReadExactlyAsync to assemble full buffers from partial reads. The frame carries no
 * type tag, so the reader must ask for the same type the writer sent. A clean end of stream before
 * a frame starts yields null; truncation, a bad length or a null payload throws.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace KeyLink.Protocol.Ipc
{
    public static class KeyLinkIpcMessageCodec
    {
        /// <summary>
        /// The length prefix is exactly four bytes on both the write and read paths.
        /// </summary>
        private const int HeaderSize = 4;
        /// <summary>
        /// Both directions use this bound: 1,048,576 bytes of UTF-8 body, not characters.
        /// </summary>
        private const int MaxMessageSize = 1024 * 1024;

        /// <summary>
        /// With DateParseHandling.None, date-like strings stay strings instead of being turned into
        /// DateTime and reformatted.
        /// </summary>
        private static readonly JsonSerializerSettings JsonSettings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };

        public static Task WriteRequestAsync(
            Stream stream,
            KeyLinkIpcRequest request,
            CancellationToken cancellationToken)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            return WritePayloadAsync(stream, request, cancellationToken);
        }

        public static Task WriteResponseAsync(
            Stream stream,
            KeyLinkIpcResponse response,
            CancellationToken cancellationToken)
        {
            if (response == null) throw new ArgumentNullException(nameof(response));
            return WritePayloadAsync(stream, response, cancellationToken);
        }

        public static Task<KeyLinkIpcRequest> ReadRequestAsync(
            Stream stream,
            CancellationToken cancellationToken)
        {
            return ReadPayloadAsync<KeyLinkIpcRequest>(stream, cancellationToken);
        }

        public static Task<KeyLinkIpcResponse> ReadResponseAsync(
            Stream stream,
            CancellationToken cancellationToken)
        {
            return ReadPayloadAsync<KeyLinkIpcResponse>(stream, cancellationToken);
        }

        public static Task WriteMessageAsync(
            Stream stream,
            KeyLinkIpcMessage message,
            CancellationToken cancellationToken)
        {
            if (message == null) throw new ArgumentNullException(nameof(message));
            return WritePayloadAsync(stream, message, cancellationToken);
        }

        public static Task<KeyLinkIpcMessage> ReadMessageAsync(
            Stream stream,
            CancellationToken cancellationToken)
        {
            return ReadPayloadAsync<KeyLinkIpcMessage>(stream, cancellationToken);
        }

        /// <summary>
        /// Serializes before writing anything, so a payload that is too large throws with nothing
        /// written to the stream.
        /// </summary>
        private static async Task WritePayloadAsync<T>(
            Stream stream,
            T payload,
            CancellationToken cancellationToken)
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // Cancellation is checked once before serialization; after that, the token is only
            // passed to the stream calls.
            cancellationToken.ThrowIfCancellationRequested();

            string json = JsonConvert.SerializeObject(payload, JsonSettings);
            byte[] body = Encoding.UTF8.GetBytes(json);

            // The limit applies to the encoded byte count. For example, 500,000 non-ASCII
            // characters at two bytes each give 1,000,000 bytes, which is still allowed.
            if (body.Length == 0 || body.Length > MaxMessageSize)
                throw new InvalidDataException("IPC message size is invalid.");

            // The length is written most significant byte first. A 300-byte body gives the header
            // 00 00 01 2C.
            byte[] header = new byte[HeaderSize];
            header[0] = (byte)((body.Length >> 24) & 0xFF);
            header[1] = (byte)((body.Length >> 16) & 0xFF);
            header[2] = (byte)((body.Length >> 8) & 0xFF);
            header[3] = (byte)(body.Length & 0xFF);

            // Header and body go out as two writes followed by a flush. Concurrent writers on the
            // same stream could interleave these writes, so writes must be serialized by the
            // caller.
            await stream.WriteAsync(header, 0, header.Length, cancellationToken).ConfigureAwait(false);
            await stream.WriteAsync(body, 0, body.Length, cancellationToken).ConfigureAwait(false);
            await stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns null only when the stream ends before any header byte arrives; every other
        /// failure throws.
        /// </summary>
        private static async Task<T> ReadPayloadAsync<T>(
            Stream stream,
            CancellationToken cancellationToken) where T : class
        {
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            byte[] header = new byte[HeaderSize];
            bool headerRead = await ReadExactlyAsync(
                stream,
                header,
                allowEndOfStream: true,
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            if (!headerRead)
                return null;

            // The header is rebuilt big-endian to match the writer. If the first byte is 0x80 or
            // higher, the shift makes the value negative, and the check below rejects it.
            int messageLength =
                (header[0] << 24) |
                (header[1] << 16) |
                (header[2] << 8) |
                header[3];

            // The length is checked before the buffer is allocated, so a corrupt header cannot
            // force a huge allocation.
            if (messageLength <= 0 || messageLength > MaxMessageSize)
                throw new InvalidDataException("IPC message length is invalid.");

            byte[] body = new byte[messageLength];

            // End of stream is not allowed here: a header followed by a short body throws
            // EndOfStreamException.
            await ReadExactlyAsync(
                stream,
                body,
                allowEndOfStream: false,
                cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            string json = Encoding.UTF8.GetString(body);
            var result = JsonConvert.DeserializeObject<T>(json, JsonSettings);

            // The JSON literal null deserializes to null and is rejected here, so a successful
            // read never returns null.
            if (result == null)
                throw new InvalidDataException("IPC message payload is empty.");

            return result;
        }

        /// <summary>
        /// Stream.ReadAsync may return fewer bytes than requested, so this loops until the buffer
        /// is full. It returns false only for end of stream before any byte when allowEndOfStream
        /// is set.
        /// </summary>
        private static async Task<bool> ReadExactlyAsync(
            Stream stream,
            byte[] buffer,
            bool allowEndOfStream,
            CancellationToken cancellationToken)
        {
            int offset = 0;

            while (offset < buffer.Length)
            {
                int bytesRead = await stream.ReadAsync(
                    buffer,
                    offset,
                    buffer.Length - offset,
                    cancellationToken).ConfigureAwait(false);

                if (bytesRead == 0)
                {
                    // A stream that ends partway through the buffer, even when allowEndOfStream is
                    // set, is truncation and throws below.
                    if (allowEndOfStream && offset == 0)
                        return false;

                    throw new EndOfStreamException("Unexpected end of IPC stream.");
                }

                offset += bytesRead;
            }

            return true;
        }
    }
}
