/*
 * CSV quoting choices; an unset field holds All, whose value is 0.
 */
namespace NLog.Layouts {
    internal enum CsvQuotingMode : int {
        All = 0,
        Nothing = 1,
        Auto = 2,
    }
}
