/*
 * Lists runtime frameworks and operating systems; in both, Any is 0 and Unknown comes last.
 */
namespace NLog.Config {
    internal enum RuntimeFramework : int {
        Any = 0,
        DotNetCompactFramework = 1,
        DotNetFramework = 2,
        Mono = 3,
        Unknown = 4,
    }
    internal enum RuntimeOS : int {
        Any = 0,
        Unix = 1,
        WindowsCE = 2,
        Windows = 3,
        WindowsNT = 4,
        Unknown = 5,
    }
}
