/*
 * Data classes for image info requests and results. Both derive from ImagesIO, so each also
 * carries Scope, ObjectID and ObjectID2.
 */
using System;
using System.Collections.Generic;

namespace lordetra.protocols.images
{
    public class ImagesGetInfo : ImagesIO
    {
        /// <summary>
        /// Hides the inherited ImagesIO.Scope, so which value is read depends on the static type
        /// used.
        /// </summary>
        public int Scope { get; set; }

        public long Code { get; set; }


        public ImagesGetInfo()
        {
        }
    }

    public class ImagesGetInfoResult : ImagesIO
    {
        public string Error { get; set; }

        /// <summary>
        /// Null until assigned, because the constructor leaves it unset.
        /// </summary>
        public List<ImagesInfo> Images { get; set; }

        public ImagesGetInfoResult()
        {
        }
    }

    public class ImagesIO
    {
        public int Scope { get; set; }

        public long ObjectID { get; set; }

        //GUID of the object
        public Guid ObjectID2 { get; set; }

        public ImagesIO()
        {
        }
    }
}
