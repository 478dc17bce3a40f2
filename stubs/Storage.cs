// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame does not have: one
// storage device, chosen at once, whose containers are real folders under the user's local
// application data, one folder per container display name.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    /// <summary>
    /// Hands out the device and folder-backed containers through results already completed, so each
    /// callback runs before its Begin call returns.
    /// </summary>
    public sealed class StorageDevice
    {
        private StorageDevice()
        {
        }

        public bool IsConnected
        {
            // Fixed at true, unlike XNA, where a removed device gives false.
            get { return true; }
        }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return CompletedAsyncResult.Complete(callback, state, new StorageDevice());
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((CompletedAsyncResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), displayName.Replace('\\', '/'));
            Directory.CreateDirectory(folder);
            return CompletedAsyncResult.Complete(callback, state, new StorageContainer(this, folder));
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((CompletedAsyncResult)result).Value;
        }
    }

    public sealed class StorageContainer
    {
        private readonly string folder;

        internal StorageContainer(StorageDevice device, string folder)
        {
            StorageDevice = device;
            this.folder = folder;
        }

        public StorageDevice StorageDevice { get; private set; }

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }
    }
}
