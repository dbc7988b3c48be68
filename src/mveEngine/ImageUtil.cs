/*
 * Deletes an image's cached copy. The copy is named after the MD5 Guid of the image string and
 * lives in the image cache folder.
 */
using System.IO;

namespace mveEngine
{
    public static class ImageUtil
    {
        public static void DeleteLocalCacheImage(string image)
        {
            File.Delete(Path.Combine(ApplicationPaths.AppImageCachePath, FileUtil.GetMD5(image).ToString()));
        }
    }
}
