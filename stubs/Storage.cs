// Stand-in for Microsoft.Xna.Framework.Storage, the Xbox storage device that MonoGame lacks.
// A plain stand-in: each container is a folder on disk under RootPath.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        // The setting that chooses where containers live; by default the user's local application data.
        public static string RootPath { get; set; } =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);

        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(RootPath, titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(string path)
        {
            Path = path;
            Directory.CreateDirectory(path);
        }

        public string Path { get; private set; }

        public void Dispose()
        {
        }
    }
}
