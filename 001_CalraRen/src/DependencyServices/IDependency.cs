using FFImageLoading.Forms;

namespace CalraRen
{
    public interface IDependency
    {
        void RetriveImageFromLocation(string location, CachedImage image);
    }
}
