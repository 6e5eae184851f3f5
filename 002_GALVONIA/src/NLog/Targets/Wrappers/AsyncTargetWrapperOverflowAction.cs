/*
 * Overflow choices for the async wrapper; Grow is 0, the unset default.
 */
namespace NLog.Targets.Wrappers {
    internal enum AsyncTargetWrapperOverflowAction : int {
        Grow = 0,
        Discard = 1,
        Block = 2,
    }
}
