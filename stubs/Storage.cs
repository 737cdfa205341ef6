// Stand-in for Microsoft.Xna.Framework.Storage (XNA 3.1), which MonoGame removed.
// Only the members the game calls. The device is the local disk: a container is a real
// folder, <RootPath>/<titleName>, under the user's data folder (a test may point RootPath elsewhere).
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public static string RootPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "TheEndlessAbyss");

        public bool IsConnected
        {
            get { return true; }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(RootPath, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }

        public StorageContainer(string path)
        {
            Path = path;
        }

        public void Dispose()
        {
        }
    }
}
