/*
 * Defines the settings a file appender is opened with, and a factory that opens an appender for a
 * file name using them.
 */
namespace NLog.Internal.FileAppenders {
    internal interface ICreateFileParameters {
        int ConcurrentWriteAttemptDelay {
            get;
        }
        int ConcurrentWriteAttempts {
            get;
        }
        bool ConcurrentWrites {
            get;
        }
        bool CreateDirs {
            get;
        }
        bool EnableFileDelete {
            get;
        }
        int BufferSize {
            get;
        }
        /// <summary>
        /// File attributes come from the Win32 flags enum, so several can be combined.
        /// </summary>
        NLog.Internal.Win32.Win32FileAttributes FileAttributes {
            get;
        }
    }
    internal interface IFileAppenderFactory {
        BaseFileAppender Open(string fileName, ICreateFileParameters parameters);
    }
}
