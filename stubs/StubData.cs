// Stand-in support: the folder that the card reader's and the Linkage Center server's stand-ins read their data from.
using System;
using System.IO;

namespace DOALinkageCenter
{
    internal static class StubData
    {
        // STUB_DATA, read at each call, else stubs/data under the current directory.
        internal static string Folder
        {
            get { return Environment.GetEnvironmentVariable("STUB_DATA") ?? Path.Combine(Environment.CurrentDirectory, "stubs", "data"); }
        }
    }
}
