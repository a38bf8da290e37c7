/*
 * Contract for a platform service that loads an image from a location string into a CachedImage.
 */
using FFImageLoading.Forms;

namespace CalraRen
{
    public interface IDependency
    {
        void RetrieveImageFromLocation(string location, CachedImage image);
    }
}
