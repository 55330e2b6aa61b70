// The game keeps its state in statics, as Unity games do: one game runs at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
