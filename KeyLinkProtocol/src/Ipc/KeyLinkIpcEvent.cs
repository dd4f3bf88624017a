/*
 * Carries one event: its id, type, related application and action, a tick count, and a list of
 * bindings.
 */
using System;
using System.Collections.Generic;

namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcEvent
    {
        public string EventId { get; set; }
        public string EventType { get; set; }
        public string ApplicationId { get; set; }
        public string ActionId { get; set; }
        public long TriggeredAtUtcTicks { get; set; }

        public List<KeyLinkIpcBinding> Bindings { get; set; }

        /// <summary>
        /// Bindings starts as an empty list, so a JSON payload that omits it still deserializes
        /// with a non-null list.
        /// </summary>
        public KeyLinkIpcEvent()
        {
            Bindings = new List<KeyLinkIpcBinding>();
        }
    }
}
