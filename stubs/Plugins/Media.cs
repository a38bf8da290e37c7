// Stand-in for Plugin.Media: a taken or picked photo is the next file the phone stand-in queued with QueuePhoto (none queued: the user cancelled).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class MediaFile : IDisposable
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);

        public void Dispose()
        {
        }
    }

    public class PickMediaOptions
    {
    }

    public class StoreCameraMediaOptions
    {
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();

        public static void QueuePhoto(string path)
        {
            Current.Queue.Enqueue(path);
        }
    }

    public class MediaImplementation
    {
        internal readonly ConcurrentQueue<string> Queue = new ConcurrentQueue<string>();

        public Task<bool> Initialize() => Task.FromResult(true);

        /// <summary>
        /// Options are ignored and the queued path is handed back as it is, with none of the
        /// plugin's copying, resizing or compressing.
        /// </summary>
        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null) => Task.FromResult(Next());

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next());

        MediaFile Next() => Queue.TryDequeue(out var path) ? new MediaFile(path) : null;
    }
}
