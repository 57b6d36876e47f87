// Stand-in for XNA 3.1's Xbox storage services, which MonoGame lacks.
// A device's containers are real folders under the user's local data folder.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        public StorageContainer OpenContainer(string titleName)
        {
            return new StorageContainer(System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), titleName));
        }
    }

    public class StorageContainer : IDisposable
    {
        public StorageContainer(string path)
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
