using System;
using System.IO;
using Xunit;

namespace Audit.Tests.CalvoMex
{
    /// <summary>
    /// The library's folders hang off the shared documents folder, which Mono leaves empty; the working directory
    /// is moved to a temporary folder so that they land there.
    /// </summary>
    public class CalvoMexFolder : IDisposable
    {
        public string Path { get; private set; }

        public CalvoMexFolder()
        {
            Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "calvomex-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path);
            Environment.CurrentDirectory = Path;
        }

        public void Dispose()
        {
        }
    }

    [CollectionDefinition("CalvoMex")]
    public class CalvoMexCollection : ICollectionFixture<CalvoMexFolder>
    {
    }
}
