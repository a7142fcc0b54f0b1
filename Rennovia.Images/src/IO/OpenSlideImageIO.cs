/*
 * Loads one pyramid level of a slide through OpenSlide, either the whole level or a physical
 * sub-rectangle, into three single-plane float images holding red, green and blue. Pixel spacing
 * comes from the microns-per-pixel properties scaled to the chosen level, and the image is centred
 * on the origin before any slide-centre offsets are added.
 */
using System;
using Mice.LinearAlgebra;
using OpenSlideNET;
using System.Globalization;

namespace Rennovia.Images.IO
{
    /// <summary>
    /// Class to read OpenSlide data
    /// </summary>
    internal static class OpenSlideImageIO
    {
        public static Image4DFloat[] Read(string filename, int level)
        {
            // A zero width or height skips the region branch, so the whole level is read.
            return Read(filename, level, 0, 0, 0, 0);
        }

        public static Image4DFloat[] Read(string filename, int level, double x, double y, double width, double height)
        {
            using (var slideImage = OpenSlideImage.Open(filename))
            {
                var dim = slideImage.GetLevelDimensions(level);
                var dim0 = slideImage.GetLevelDimensions(0);
                double dx = 1;
                double dy = 1;
                double dz = 1;
                // This ratio of level-0 size to level size scales the spacing, and it converts the
                // region start into level-0 coordinates for ReadRegion.
                double scaleX = dim0.Width / dim.Width;
                double scaleY = dim0.Height / dim.Height;
                if (slideImage.TryGetProperty("openslide.mpp-x", out string propX)
                    && double.TryParse(propX, NumberStyles.Any, CultureInfo.InvariantCulture, out double vX))
                {
                    // Micrometres times 0.001 gives millimetres per level-0 pixel. For example,
                    // 0.25 µm at scale 4 gives 0.001 mm per pixel at this level.
                    dx = vX * 0.001 * scaleX;
                }
                if (slideImage.TryGetProperty("openslide.mpp-y", out string propY)
                    && double.TryParse(propY, NumberStyles.Any, CultureInfo.InvariantCulture, out double vY))
                {
                    dy = vY * 0.001 * scaleY;
                }
                // Without the offset properties, the image centre sits at (0, 0).
                Vector3 position = new Vector3(-dx * dim.Width / 2, -dy * dim.Height / 2, 0);
                if (slideImage.TryGetProperty("hamamatsu.XOffsetFromSlideCentre", out string offsetX)
                    && double.TryParse(offsetX, NumberStyles.Any, CultureInfo.InvariantCulture, out double vOffX))
                {
                    position[0] += vOffX * 0.000001;
                }
                if (slideImage.TryGetProperty("hamamatsu.YOffsetFromSlideCentre", out string offsetY)
                    && double.TryParse(offsetY, NumberStyles.Any, CultureInfo.InvariantCulture, out double vOffY))
                {
                    position[1] += vOffY * 0.000001;
                }

                long countX = dim.Width;
                long countY = dim.Height;
                long visibleX = 0;
                long visibleY = 0;

                if (width > 0 && height > 0)
                {
                    // Counts round up so that the requested width is covered, while the start
                    // index rounds down. For example, x − position = 2.5 with dx = 0.001 gives a
                    // start pixel of 2500.
                    countX = (long)Math.Ceiling(width / dx);
                    countY = (long)Math.Ceiling(height / dy);
                    visibleX = (long)Math.Floor((x - position[0]) / dx);
                    visibleY = (long)Math.Floor((y - position[1]) / dy);
                    // This snaps the origin onto the pixel grid of the first pixel read.
                    position[0] += visibleX * dx;
                    position[1] += visibleY * dy;
                }

                var arr = slideImage.ReadRegion(level, (long)(visibleX * scaleX), (long)(visibleY * scaleY), countX, countY);

                // The name is the text before the first dot in the filename.
                string name = filename.Split('.')[0];
                var imageR = Image4DFloat.CreateEmpty(name + " R", countX, countY, 1, 1, dx, dy, dz, position, Matrix3.Identity);
                var imageG = imageR.CloneEmpty(name + " G");
                var imageB = imageR.CloneEmpty(name + " B");

                long arrIndex = 0;
                // Each pixel is four bytes, and only the first three are copied into B, G and R,
                // in that order. The fourth byte is skipped.
                for (long i0 = 0; i0 < imageR.Count; i0++)
                {
                    imageR[i0] = arr[arrIndex + 2];
                    imageG[i0] = arr[arrIndex + 1];
                    imageB[i0] = arr[arrIndex];
                    arrIndex += 4;
                }
                return new Image4DFloat[] { imageR, imageG, imageB };
            }
        }
    }
}
