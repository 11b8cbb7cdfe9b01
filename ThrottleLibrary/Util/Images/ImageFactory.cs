/*
 * Caches one ThrottleImage per path in a static dictionary for the whole process, so each file is
 * read and decoded once and later calls share that object.
 */
using System;
using System.Collections.Generic;

namespace ThrottleLibrary.Util.Images
{
    /// <summary>
    /// One ThrottleImage per path, loaded on first use.
    /// </summary>
    public class ImageFactory
    {
        private static Dictionary<string, ThrottleImage> images = new Dictionary<string, ThrottleImage>();

        public static ThrottleImage GetInstance(string path)
        {
            ThrottleImage image;
            // Keys are case-sensitive, so two spellings of one path load the file twice; a load
            // that throws caches nothing.
            if (!images.TryGetValue(path, out image))
            {
                image = new ThrottleImage(path);
                images[path] = image;
            }
            return image;
        }
    }
}
