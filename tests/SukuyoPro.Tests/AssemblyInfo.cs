// The tests share process-wide state (environment variables, Ioc.Default, the premium switch),
// so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
