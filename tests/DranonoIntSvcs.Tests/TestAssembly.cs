using Xunit;

// The test classes start WCF hosts, clients and the stand-ins in this process. Mono's
// System.Configuration is not safe for parallel first reads ("Collection was modified" seen when
// two classes started at once), so the classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
