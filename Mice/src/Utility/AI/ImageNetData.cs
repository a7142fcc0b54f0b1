/*
 * Turns every file directly inside a folder into one ImagePath row each, the input row type for
 * image scoring.
 */
using Microsoft.ML.Data;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mice.Utility.AI
{
    internal class ImageNetData
    {
        [LoadColumn(0)] public string ImagePath;

        public static IEnumerable<ImageNetData> ReadFolder(string folder)
        {
            return Directory.GetFiles(folder).Select(x => new ImageNetData { ImagePath = x });
        }
    }
}
