/*
 * Stack trace rendering styles; Raw is 0, the default of an unset field.
 */
namespace NLog.LayoutRenderers {
    internal enum StackTraceFormat : int {
        Raw = 0,
        Flat = 1,
        DetailedFlat = 2,
    }
}
