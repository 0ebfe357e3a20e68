/*
 * Stand-in for XNA 4.0's Microsoft.Xna.Framework.Storage, which MonoGame does not have: one storage
 * device whose containers are folders under SaveFolder, with files really written and read. The
 * selector asks nothing and completes at once. SaveFolder is the environment variable
 * XNA_SAVE_FOLDER where it is set, else SavedGames in the user's documents folder.
 */
using System;
using System.IO;
using System.Threading;

namespace Microsoft.Xna.Framework.Storage
{
    public sealed class StorageDevice
    {
        public static string SaveFolder = Environment.GetEnvironmentVariable("XNA_SAVE_FOLDER") ??
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SavedGames");

        public static IAsyncResult BeginShowSelector(AsyncCallback callback, object state)
        {
            return new StorageResult(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowSelector(IAsyncResult result)
        {
            return (StorageDevice)((StorageResult)result).Value;
        }

        public IAsyncResult BeginOpenContainer(string displayName, AsyncCallback callback, object state)
        {
            return new StorageResult(new StorageContainer(Path.Combine(SaveFolder, displayName)), callback, state);
        }

        public StorageContainer EndOpenContainer(IAsyncResult result)
        {
            return (StorageContainer)((StorageResult)result).Value;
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

        public bool FileExists(string file)
        {
            return File.Exists(Path.Combine(folder, file));
        }

        public Stream OpenFile(string file, FileMode mode)
        {
            return File.Open(Path.Combine(folder, file), mode);
        }

        public Stream CreateFile(string file)
        {
            return File.Create(Path.Combine(folder, file));
        }

        public void Dispose()
        {
        }
    }

    // An operation that completes as it is begun, then calls its callback.
    sealed class StorageResult : IAsyncResult
    {
        internal readonly object Value;
        readonly object state;

        internal StorageResult(object value, AsyncCallback callback, object state)
        {
            Value = value;
            this.state = state;
            if (callback != null)
                callback(this);
        }

        public object AsyncState { get { return state; } }
        public WaitHandle AsyncWaitHandle { get { return new ManualResetEvent(true); } }
        public bool CompletedSynchronously { get { return true; } }
        public bool IsCompleted { get { return true; } }
    }
}
