using Xunit;

// Stand-ins listen on fixed pipe names and ports (the validator's pipe, the app data folders),
// so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
