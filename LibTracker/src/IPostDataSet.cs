/*
 * Exposes a track number together with a sequence of postal service records.
 */
using System.Collections.Generic;

namespace LibTracker
{
    public interface IPostDataSet
    {
        string TrackNumber { get;}
        IEnumerable<PostServiceInfo> GetPostServices();
    }
}
