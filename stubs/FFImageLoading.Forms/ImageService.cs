// Stand-in for FFImageLoading's image service: loads the bytes of a file or URL; with no image codec here, transformations are accepted and not drawn.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using FFImageLoading.Cache;
using FFImageLoading.Work;

namespace FFImageLoading
{
    public class ImageService
    {
        static readonly HttpClient client = new HttpClient();

        public static ImageService Instance { get; } = new ImageService();

        /// <summary>
        /// No cache is kept here, so this completes at once and removes nothing. The real service
        /// evicts the keyed entry from its memory or disk cache.
        /// </summary>
        public Task InvalidateCacheEntryAsync(string key, CacheType cacheType, bool removeSimilar = false) => Task.CompletedTask;

        public TaskParameter LoadUrl(string url) => new TaskParameter(() => client.GetByteArrayAsync(url));

        public TaskParameter LoadFile(string filepath) => new TaskParameter(() => Task.Run(() => File.ReadAllBytes(filepath)));
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Memory,
        Disk,
        All
    }
}

namespace FFImageLoading.Work
{
    public interface ITransformation
    {
    }

    public class TaskParameter
    {
        readonly Func<Task<byte[]>> load;

        internal TaskParameter(Func<Task<byte[]>> load)
        {
            this.load = load;
        }

        public TaskParameter Transform(ITransformation transformation) => this;

        public TaskParameter Transform(IEnumerable<ITransformation> transformations) => this;

        public async Task<Stream> AsPNGStreamAsync() => new MemoryStream(await load().ConfigureAwait(false));
    }
}

namespace FFImageLoading.Transformations
{
    public class CircleTransformation : ITransformation
    {
        public CircleTransformation(double borderSize, string borderHexColor)
        {
        }
    }

    public class BlurredTransformation : ITransformation
    {
        public BlurredTransformation(double radius)
        {
        }
    }
}
