// Stand-in for the base of the cipher parameters (PLAN.md §5.2); FlaggedEquatableBase and SizePair derive from it.
internal abstract class CipherState
{
}
