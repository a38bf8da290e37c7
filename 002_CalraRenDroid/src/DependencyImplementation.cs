/*
 * Loads an image file fully into memory and points a CachedImage at it, serving the IDependency
 * service used by the Forms code.
 */
using System;
using System.IO;
using FFImageLoading.Forms;
using Xamarin.Forms;

[assembly: Dependency(typeof(CalraRen.Droid.DependencyImplementation))]
namespace CalraRen.Droid
{
    public class DependencyImplementation : IDependency
    {
        #region IDependency implementation
        public async void RetrieveImageFromLocation(string location,CachedImage image)
        {
            var memoryStream = new MemoryStream();
            using (var fileStream = File.OpenRead(location))
            {
                await fileStream.CopyToAsync(memoryStream);
            }
            // Rewinding is needed because the copy leaves the stream at its end.
            memoryStream.Position = 0;
            image.Source = ImageSource.FromStream(() => memoryStream);
        }
        #endregion
    }
}
