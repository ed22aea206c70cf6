// The game and the engine stand-in keep static state (the frame loop, the current player,
// singletons): the tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
