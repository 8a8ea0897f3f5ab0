namespace lordetra.protocols.images
{
    /// <summary>
    /// One entry of ImagesGetInfoResult.Images: names its object the way every images message does.
    /// </summary>
    public class ImagesInfo : ImagesIO
    {
        public ImagesInfo()
        {
        }
    }
}
