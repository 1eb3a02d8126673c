// Working replacement for Microsoft.Xna.Framework.Storage, which MonoGame does not have.
// The one storage device is a real folder: $LABYRINTH_SAVE_DIR when set, else "Labyrinth Saves"
// under the user's local application data. A container is a subfolder named by its display
// name. As in XNA, a device holds one open container at a time: it must be disposed before the
// next one opens. Only the members the game calls are here.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;
        internal StorageContainer open;

        StorageDevice(string root) { this.root = root; }

        static string DefaultRoot()
        {
            string dir = Environment.GetEnvironmentVariable("LABYRINTH_SAVE_DIR");
            if (string.IsNullOrEmpty(dir))
                dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Labyrinth Saves");
            return dir;
        }

        /// <summary>The selector has one choice, so it completes at once with that device.</summary>
        public static IAsyncResult BeginShowSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            StandInResult result = new StandInResult(state, null);
            result.Complete(new StorageDevice(DefaultRoot()));
            if (callback != null)
                callback(result);
            return result;
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            StorageDevice device = (StorageDevice)((StandInResult)result).Value;
            Directory.CreateDirectory(device.root);
            return device;
        }

        public bool IsConnected { get { return Directory.Exists(root); } }

        public long FreeSpace { get { return new DriveInfo(Path.GetFullPath(root)).AvailableFreeSpace; } }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            if (open != null)
                throw new InvalidOperationException("A StorageContainer is already open on this device; dispose it first.");
            StandInResult result = new StandInResult(state, null);
            string path = Path.Combine(root, displayName);
            StorageContainer container = open = new StorageContainer(this, path);
            ThreadPool.QueueUserWorkItem(_ =>
            {
                Directory.CreateDirectory(path);
                result.Complete(container);
                if (callback != null)
                    callback(result);
            });
            return result;
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            result.AsyncWaitHandle.WaitOne();
            return (StorageContainer)((StandInResult)result).Value;
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly StorageDevice device;
        readonly string path;

        internal StorageContainer(StorageDevice device, string path) { this.device = device; this.path = path; }

        /// <summary>Files are written straight to the folder, so disposing only frees the device.</summary>
        public void Dispose()
        {
            if (device.open == this)
                device.open = null;
        }

        public string[] GetFileNames(string searchPattern)
        {
            string[] files = Directory.GetFiles(path, searchPattern);
            for (int i = 0; i < files.Length; i++)
                files[i] = Path.GetFileName(files[i]);
            return files;
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(path, file)); }

        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(path, file), mode); }
    }
}
