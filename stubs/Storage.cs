// Stand-in for the Xbox 360 storage device (Microsoft.Xna.Framework.Storage): one device, a folder
// on disk (SELMETRO_STORAGE, or "Storage" beside the game). The selector shows nothing, picks that
// device and calls back; a container is a sub-folder and its files are real files.
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        readonly string root;

        StorageDevice(string root) { this.root = root; }

        static string RootFolder
        {
            get
            {
                return Environment.GetEnvironmentVariable("SELMETRO_STORAGE")
                    ?? Path.Combine(AppContext.BaseDirectory, "Storage");
            }
        }

        public bool IsConnected { get { return true; } }

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return Complete(new StorageDevice(RootFolder), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((Result)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return Complete(new StorageContainer(Path.Combine(root, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((Result)result).Value;
        }

        static IAsyncResult Complete(object value, AsyncCallback callback, object state)
        {
            var result = new Result { Value = value, AsyncState = state };
            // The callback runs before the Begin call returns. XNA completes these calls later,
            // asynchronously.
            if (callback != null) callback(result);
            return result;
        }

        sealed class Result : IAsyncResult
        {
            public object Value;
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
        }
    }

    public sealed class StorageContainer : IDisposable
    {
        readonly string folder;

        internal StorageContainer(string folder)
        {
            this.folder = folder;
            Directory.CreateDirectory(folder);
        }

        public bool FileExists(string file) { return File.Exists(Path.Combine(folder, file)); }
        public void DeleteFile(string file) { File.Delete(Path.Combine(folder, file)); }
        public Stream CreateFile(string file) { return File.Create(Path.Combine(folder, file)); }
        public Stream OpenFile(string file, FileMode mode) { return File.Open(Path.Combine(folder, file), mode); }
        /// <summary>
        /// Does nothing, because files are written straight to disk. In XNA, disposing the
        /// container is what commits its writes.
        /// </summary>
        public void Dispose() { }
    }
}
