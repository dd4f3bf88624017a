/*
 * Uses one flat shape for every response: a correlating RequestId, success and error fields, a
 * host version, action counts, an update status, and conflict and binding lists.
 */
using System.Collections.Generic;

namespace KeyLink.Protocol.Ipc
{
    public sealed class KeyLinkIpcResponse
    {
        public string RequestId { get; set; }

        public bool Succeeded { get; set; }
        public string ErrorCode { get; set; }
        public string ErrorMessage { get; set; }

        public string HostVersion { get; set; }

        /// <summary>
        /// These counters are plain integers that start at zero and are not checked against each
        /// other here.
        /// </summary>
        public int ProcessedActionsCount { get; set; }
        public int AddedActionsCount { get; set; }
        public int UpdatedActionsCount { get; set; }
        public int MissingActionsCount { get; set; }

        public string UpdateStatus { get; set; }

        public List<KeyLinkIpcConflict> Conflicts { get; set; }
        public List<KeyLinkIpcBinding> Bindings { get; set; }

        /// <summary>
        /// Both lists start empty, so a payload that omits them still deserializes with non-null
        /// lists.
        /// </summary>
        public KeyLinkIpcResponse()
        {
            Conflicts = new List<KeyLinkIpcConflict>();
            Bindings = new List<KeyLinkIpcBinding>();
        }
    }
}
