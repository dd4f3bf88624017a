namespace KeyLink.Protocol.Ipc
{
    public static class KeyLinkPipeDefaults
    {
        /// <summary>
        /// The host and its clients must use the same pipe name to connect.
        /// </summary>
        public const string PipeName = "KeyLink.Host";
    }
}
