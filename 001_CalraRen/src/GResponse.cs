/*
 * Plain property classes nest into one tree: a root lists requests, and each request pairs an
 * image with its feature list.
 */
using System.Collections.Generic;

namespace CalraRen
{
    public class GImage
    {
        public string GContent { get; set; }
    }

    public class Feature
    {
        public string GType { get; set; }
        /// <summary>
        /// No range is checked here, so any int value is accepted.
        /// </summary>
        public int GMaxResults { get; set; }
    }

    public class GRequest
    {
        public GImage GImage { get; set; }
        public IList<Feature> GFeatures { get; set; }
    }

    public class GRoot
    {
        public IList<GRequest> GRequests { get; set; }
    }
}
