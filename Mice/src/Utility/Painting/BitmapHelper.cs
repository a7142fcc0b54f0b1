/*
 * Turns one XY plane of a 4D image into a 32-bit ARGB System.Drawing bitmap, and converts bitmaps
 * to and from vtkImageData. The GetBitmap overloads that touch pixels directly share one pattern:
 * lock the bitmap, copy its bytes into a managed array, write four bytes per pixel in blue, green,
 * red, alpha memory order, copy the array back and unlock. Windowing overloads map a value range
 * onto 0–255 or onto a color map. Convenience overloads scan the slice for its minimum and
 * maximum, or pin frame 0, and then delegate to them. Preview and text helpers draw onto new
 * bitmaps with the static fonts and brushes, which are created once and shared by all calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Kitware.VTK;
using Mice.Types;
using Mice.Visualization;
using ColorMap = Mice.Visualization.ColorMap;

namespace Mice.Utility.Painting
{
    /// <summary>
    /// Helper class for Bitmap in Cpp/CLI => C#
    /// </summary>
    internal static class BitmapHelper
    {
        // Reusable fonts for optimization
        private static Font nodeFontTitle = new Font("Arial", 11, FontStyle.Bold, GraphicsUnit.Pixel);
        private static Font nodeFontMicroTitle = new Font("Arial Unicode MS", 11, FontStyle.Bold,
            GraphicsUnit.Pixel);
        private static Font nodeFontError = new Font("Arial", 10, FontStyle.Bold, GraphicsUnit.Pixel);
        private static Font nodeFontDescription = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Pixel);
        private static Font nodeIoFontTitle = new Font("Arial", 10, FontStyle.Regular, GraphicsUnit.Pixel);
        private static Font statusBarFont = new Font("Arial", 9, FontStyle.Regular, GraphicsUnit.Pixel);

        // Reusable brushes for optimization
        private static SolidBrush nodeTextBrush = new SolidBrush(Color.FromArgb(245, 245, 245));
        private static SolidBrush nodeTextBrushShadow = new SolidBrush(Color.FromArgb(250, 0, 0, 0));
        private static SolidBrush nodeIoTextBrush = new SolidBrush(Color.Black);

        /// <summary>
        /// Semi-transparent black (alpha 80) that the preview images are cleared to before the
        /// slice and text are drawn.
        /// </summary>
        private static Color backColor = Color.FromArgb(80, 0, 0, 0);

        #region GetBitmap, GetColoredBitmap

        /// <summary>
        /// Get a bitmap from a Image4D slice
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="slice">slice</param>
        /// <param name="winMin">winMin</param>
        /// <param name="winMax">winMax</param>
        /// <returns>A System.Drawing.Bitmap that represents the image selected slice</returns>
        public static Bitmap GetBitmap(Image4DFloat image, int slice, int frame, double winMin, double winMax)
        {
            // Create Bitmap
            var retVal = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, retVal.Width, retVal.Height);
            // The whole bitmap is locked for reading and writing, and its bytes are copied out
            // first, so any byte the loop does not write keeps the value the bitmap already held.
            var bmpData = retVal.LockBits(rect, ImageLockMode.ReadWrite, retVal.PixelFormat);
            var scan0 = bmpData.Scan0;
            // Stride can be negative for bottom-up bitmaps, hence the absolute value. For 32bpp,
            // rows equal 4 × width with no padding, so the loop can write pixels back to back with
            // a single running index.
            var totalBytes = Math.Abs(bmpData.Stride) * retVal.Height;
            var rgbValues = new byte[totalBytes];
            Marshal.Copy(scan0, rgbValues, 0, totalBytes);
            var index = 0;

            // Optimized operations
            var doubleConstant = 1.0 / (winMax - winMin) * 255;
            // When winMax equals winMin the scale is 255/0 = Infinity. It is replaced by
            // double.MaxValue so that the only pixels reaching the scaling branch (those equal to
            // winMin) give 0 × MaxValue = 0 rather than 0 × Infinity = NaN.
            if (double.IsInfinity(doubleConstant)) doubleConstant = double.MaxValue;
            // Start of the chosen slice and frame in the flat image array; the plane is then read
            // as CountXY consecutive elements, one per bitmap pixel.
            var imageIndexFirst = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            byte tmpByte;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                // Clamping first keeps the scaled value within 0–255, because Convert.ToByte
                // throws OverflowException outside roughly -0.5 to 255.5 and rounds halves to
                // even. Example: winMin 100 and winMax 300 give a scale of 1.275; a value of 200
                // scales to 127.5 and becomes 128, and 300 itself scales to exactly 255.
                if (image[i] > winMax)
                    tmpByte = 255;
                else if (image[i] < winMin)
                    tmpByte = 0;
                else
                    tmpByte = Convert.ToByte((image[i] - winMin) * doubleConstant);

                // Save Bitmap info
                rgbValues[index++] = tmpByte;
                rgbValues[index++] = tmpByte;
                rgbValues[index++] = tmpByte;
                // Blue, green and red all receive the same byte, giving gray; the fourth byte is
                // alpha, fixed at 255 so every pixel is opaque.
                rgbValues[index++] = 255;
            }

            // Save bitmap info to pointer and Unlock it
            Marshal.Copy(rgbValues, 0, scan0, totalBytes);
            // The managed array is written back over the whole locked region before unlocking,
            // which is what makes the new pixel values appear in the bitmap.
            retVal.UnlockBits(bmpData);

            // return Bitmap
            return retVal;
        }

        /// <summary>
        /// Get a colored bitmap from a Image4D slice
        /// </summary>
        /// <param name="image">Image</param>
        /// <param name="slice">Slice</param>
        /// <param name="winMin">Min window</param>
        /// <param name="winMax">Max window</param>
        /// <param name="map">Colormap</param>
        /// <returns>A colored System.Drawing.Bitmap that represents the image selected slice</returns>
        public static Bitmap GetBitmap(Image4DFloat image, int slice, int frame, double winMin, double winMax,
            ColorMap map)
        {
            // Create Bitmap
            var retVal = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, retVal.Width, retVal.Height);
            var bmpData = retVal.LockBits(rect, ImageLockMode.ReadWrite, retVal.PixelFormat);
            var scan0 = bmpData.Scan0;
            var totalBytes = Math.Abs(bmpData.Stride) * retVal.Height;
            var rgbValues = new byte[totalBytes];
            Marshal.Copy(scan0, rgbValues, 0, totalBytes);
            var index = 0;

            // Optimized operations
            var doubleConstant = 1.0 / (winMax - winMin);
            // Here the scale maps the window onto 0–1, the input range of the color map, not onto
            // 0–255; equal window bounds are handled as in the gray overload.
            if (double.IsInfinity(doubleConstant)) doubleConstant = double.MaxValue;
            var imageIndexFirst = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            double[] tmpColor;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                // Values outside the window take the color map's end colors at 0 and 1. Example:
                // with a window of 0–50, a value of 20 asks the map for 0.4.
                if (image[i] > winMax)
                    tmpColor = map.Function.GetColor(1.0);
                else if (image[i] < winMin)
                    tmpColor = map.Function.GetColor(0.0);
                else
                    tmpColor = map.Function.GetColor((image[i] - winMin) * doubleConstant);

                // Save Bitmap info
                rgbValues[index++] = (byte)(tmpColor[2] * 255);
                // The map's color array is taken as red, green, blue in 0–1: index 2 goes to the
                // first byte (blue in memory), index 0 to the third (red). The cast to byte
                // truncates, so 0.999 gives 254.
                rgbValues[index++] = (byte)(tmpColor[1] * 255);
                rgbValues[index++] = (byte)(tmpColor[0] * 255);
                rgbValues[index++] = 255;
            }

            // Save bitmap info to pointer and Unlock it
            Marshal.Copy(rgbValues, 0, scan0, totalBytes);
            retVal.UnlockBits(bmpData);

            // return Bitmap
            return retVal;
        }

        /// <summary>
        /// Shows a complex plane with the real part in the blue byte and the imaginary part in the
        /// red byte, each stretched over its own minimum and maximum within the slice.
        /// </summary>
        public static Bitmap GetBitmap(Image4DComplex image, int slice, int frame)
        {
            // Create Bitmap
            var retVal = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, retVal.Width, retVal.Height);
            var bmpData = retVal.LockBits(rect, ImageLockMode.ReadWrite, retVal.PixelFormat);
            var scan0 = bmpData.Scan0;
            var totalBytes = Math.Abs(bmpData.Stride) * retVal.Height;
            var rgbValues = new byte[totalBytes];
            Marshal.Copy(scan0, rgbValues, 0, totalBytes);
            var index = 0;

            // Optimized operations
            var imageIndexFirst = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);

            // Starting from the opposite extremes lets the first element replace both bounds.
            var minRValue = double.MaxValue;
            var maxRValue = double.MinValue;

            var minIValue = double.MaxValue;
            var maxIValue = double.MinValue;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                if (image[i].Real < minRValue) minRValue = image[i].Real;
                if (image[i].Real > maxRValue) maxRValue = image[i].Real;

                if (image[i].Imaginary < minIValue) minIValue = image[i].Imaginary;
                if (image[i].Imaginary > maxIValue) maxIValue = image[i].Imaginary;
            }

            // Example: real parts from -2 to 2 give a scale of 255/4 = 63.75, so a real part of 0
            // maps to 127.5, rounded to 128. When a component is constant, the Infinity scale
            // becomes MaxValue and every pixel of that component gets 0.
            var doubleConstantR = 1.0 / (maxRValue - minRValue) * 255;
            var doubleConstantI = 1.0 / (maxIValue - minIValue) * 255;

            if (double.IsInfinity(doubleConstantR)) doubleConstantR = double.MaxValue;
            if (double.IsInfinity(doubleConstantI)) doubleConstantI = double.MaxValue;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                // Save Bitmap info
                rgbValues[index++] = Convert.ToByte((image[i].Real - minRValue) * doubleConstantR);
                // Skipping leaves green at the value read from the locked bitmap.
                index++;
                rgbValues[index++] = Convert.ToByte((image[i].Imaginary - minIValue) * doubleConstantI);
                rgbValues[index++] = 255;
            }

            // Save bitmap info to pointer and Unlock it
            Marshal.Copy(rgbValues, 0, scan0, totalBytes);
            retVal.UnlockBits(bmpData);

            // return Bitmap
            return retVal;
        }

        /// <summary>
        /// Each of the three vector components is stretched independently over its own slice
        /// minimum and maximum into one color byte.
        /// </summary>
        public static Bitmap GetBitmap(Image4DVector3 image, int slice, int frame)
        {
            // Create Bitmap
            var retVal = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, retVal.Width, retVal.Height);
            var bmpData = retVal.LockBits(rect, ImageLockMode.ReadWrite, retVal.PixelFormat);
            var scan0 = bmpData.Scan0;
            var totalBytes = Math.Abs(bmpData.Stride) * retVal.Height;
            var rgbValues = new byte[totalBytes];
            Marshal.Copy(scan0, rgbValues, 0, totalBytes);
            var index = 0;

            // Optimized operations
            var imageIndexFirst = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);

            var minRValue = double.MaxValue;
            var maxRValue = double.MinValue;

            var minGValue = double.MaxValue;
            var maxGValue = double.MinValue;

            var minBValue = double.MaxValue;
            var maxBValue = double.MinValue;

            // One pass collects the minimum and maximum of each component over the plane before
            // any byte is written, since the three scale factors depend on them.
            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                if (image[i][0] < minRValue) minRValue = image[i][0];
                if (image[i][0] > maxRValue) maxRValue = image[i][0];

                if (image[i][1] < minGValue) minGValue = image[i][1];
                if (image[i][1] > maxGValue) maxGValue = image[i][1];

                if (image[i][2] < minBValue) minBValue = image[i][2];
                if (image[i][2] > maxBValue) maxBValue = image[i][2];
            }

            var doubleConstantR = 1.0 / (maxRValue - minRValue) * 255;
            var doubleConstantG = 1.0 / (maxGValue - minGValue) * 255;
            var doubleConstantB = 1.0 / (maxBValue - minBValue) * 255;

            if (double.IsInfinity(doubleConstantR)) doubleConstantR = double.MaxValue;
            if (double.IsInfinity(doubleConstantG)) doubleConstantG = double.MaxValue;
            if (double.IsInfinity(doubleConstantB)) doubleConstantB = double.MaxValue;

            byte tmpByte0 = 0, tmpByte1 = 0, tmpByte2 = 0;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                // Component 0 lands in the first byte (blue in Format32bppArgb memory order),
                // component 1 in green and component 2 in red. Because each component's minimum
                // maps to 0 and its maximum to 255, the colors show relative magnitudes within the
                // slice.
                tmpByte0 = Convert.ToByte((image[i][0] - minRValue) * doubleConstantR);
                tmpByte1 = Convert.ToByte((image[i][1] - minGValue) * doubleConstantG);
                tmpByte2 = Convert.ToByte((image[i][2] - minBValue) * doubleConstantB);

                // Save Bitmap info
                rgbValues[index++] = tmpByte0;
                rgbValues[index++] = tmpByte1;
                rgbValues[index++] = tmpByte2;
                rgbValues[index++] = 255;
            }

            // Save bitmap info to pointer and Unlock it
            Marshal.Copy(rgbValues, 0, scan0, totalBytes);
            retVal.UnlockBits(bmpData);

            // return Bitmap
            return retVal;
        }

        /// <summary>
        /// Renders the text in the title font and text brush on a new bitmap of the image's X by Y
        /// size. The text is centred horizontally, with its top 15 pixels above the vertical
        /// middle.
        /// </summary>
        public static Bitmap GenerateText(string text, Image4D image)
        {
            // Create Bitmat with same characteristics of the image
            var retBitmap = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Create Graphics object
            using (var graphics = Graphics.FromImage(retBitmap))
            {
                // Get the size of the text to center it
                var size = graphics.MeasureString(text, nodeFontTitle);

                // Draw the text
                graphics.DrawString(text, nodeFontTitle, nodeTextBrush,
                    retBitmap.Width / 2 - size.Width / 2, retBitmap.Height / 2 - 15);
            }

            // Return the bitmap
            return retBitmap;
        }

        /// <summary>
        /// Same drawing on a fixed 300 by 300 bitmap; for a text 100 pixels wide the left edge is
        /// 150 - 50 = 100, and the top is at 135.
        /// </summary>
        public static Bitmap GenerateText(string text)
        {
            // Create Bitmat with same characteristics of the image
            var retBitmap = new Bitmap(300, 300, PixelFormat.Format32bppArgb);

            // Create Graphics object
            using (var graphics = Graphics.FromImage(retBitmap))
            {
                // Get the size of the text to center it
                var size = graphics.MeasureString(text, nodeFontTitle);

                // Draw the text
                graphics.DrawString(text, nodeFontTitle, nodeTextBrush, 300 / 2f - size.Width / 2, 300 / 2f - 15);
            }

            // Return the bitmap
            return retBitmap;
        }

        #endregion

        #region Obsolete functions

        // overload for class compatibility

        public static Bitmap GetBitmap(Image4DFloat image, int slice, double winMin, double winMax)
        {
            // Pins frame 0, so this overload and the next reach only the first frame.
            return GetBitmap(image, slice, 0, winMin, winMax);
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice, double winMin, double winMax, ColorMap map)
        {
            return GetBitmap(image, slice, 0, winMin, winMax, map);
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice, int frame)
        {
            // create Bitmap and calculate new max and min values for maximum and minimum display levels
            var index = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            // The window is the slice's own minimum and maximum, so the darkest pixel maps to 0
            // and the brightest to 255. A constant slice comes out all black.
            var maxValue = double.MinValue;
            var minValue = double.MaxValue;

            for (var i = index; i < index + image.CountXY; i++)
            {
                if (image[i] < minValue)
                {
                    minValue = image[i];
                }
                if (image[i] > maxValue)
                {
                    maxValue = image[i];
                }
            }

            return GetBitmap(image, slice, frame, minValue, maxValue);
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice, int frame, ColorMap map)
        {
            // create Bitmap and calculate new max and min values for maximum and minimum display levels
            var index = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            var maxValue = double.MinValue;
            var minValue = double.MaxValue;

            for (var i = index; i < index + image.CountXY; i++)
            {
                if (image[i] < minValue)
                {
                    minValue = image[i];
                }
                if (image[i] > maxValue)
                {
                    maxValue = image[i];
                }
            }

            // Same automatic window, handed to the color-map overload, so the lowest value gets
            // the map's color at 0 and the highest its color at 1.
            return GetBitmap(image, slice, frame, minValue, maxValue, map);
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice, int frame, double minLevelPercent,
            double maxLevelPercent, out double minWindow, out double maxWindow, ColorMap map)
        {
            // create Bitmap and calculate new max and min values for maximum and minimum display levels
            var index = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            var maxValue = double.MinValue;
            var minValue = double.MaxValue;

            for (var i = index; i < index + image.CountXY; i++)
            {
                if (image[i] < minValue)
                {
                    minValue = image[i];
                }
                if (image[i] > maxValue)
                {
                    maxValue = image[i];
                }
            }

            // The level arguments are fractions of the slice's value range, not 0–100 percentages.
            // Example: min 0, max 1000 and levels 0.1 and 0.9 give a window of 100–900, which is
            // returned through the out parameters as well as applied.
            var difference = maxValue - minValue;

            minWindow = minValue + difference * minLevelPercent;
            maxWindow = minValue + difference * maxLevelPercent;

            return GetBitmap(image, slice, frame, minWindow, maxWindow, map);
        }

        /// <summary>
        /// Draws the auto-windowed gray slice and marks the single pixel at (x, y) in red with
        /// SetPixel; x and y must lie within the image's X and Y size.
        /// </summary>
        public static Bitmap GetBitmapXYColor(Image4DFloat image, int x, int y, int slice, int frame)
        {
            // Create Bitmap
            var retBitmap = GetBitmap(image, slice, frame);

            // Paint selected x y pixel
            retBitmap.SetPixel(x, y, Color.Red);

            // return Bitmap
            return retBitmap;
        }

        /// <summary>
        /// Same red marker, drawn on the black-and-white rendering of a boolean image.
        /// </summary>
        public static Bitmap GetBitmapXYColor(Image4DBool image, int x, int y, int slice, int frame)
        {
            // Create Bitmap based on Channelplayer
            var retBitmap = GetBitmap(image, slice, frame);

            // Paint selected x y pixel
            retBitmap.SetPixel(x, y, Color.Red);

            // return Bitmap
            return retBitmap;
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice)
        {
            // Slice of frame 0 with the automatic min–max window.
            return GetBitmap(image, slice, 0);
        }

        public static Bitmap GetBitmap(Image4DFloat image, int slice, ColorMap map)
        {
            return GetBitmap(image, slice, 0, map);
        }

        /// <summary>
        /// Boolean rendering: true pixels become opaque white, false pixels opaque black.
        /// </summary>
        public static Bitmap GetBitmap(Image4DBool image, int slice, int frame)
        {
            // Create Bitmap
            var retVal = new Bitmap(image.SizeX, image.SizeY, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, retVal.Width, retVal.Height);
            var bmpData = retVal.LockBits(rect, ImageLockMode.ReadWrite, retVal.PixelFormat);
            var scan0 = bmpData.Scan0;
            var totalBytes = Math.Abs(bmpData.Stride) * retVal.Height;
            var rgbValues = new byte[totalBytes];
            Marshal.Copy(scan0, rgbValues, 0, totalBytes);
            var index = 0;

            // Optimized operations
            var imageIndexFirst = image.GetFirstIndexSlice(slice) + image.GetFirstIndexFrame(frame);
            byte tmpByte;

            for (var i = imageIndexFirst; i < imageIndexFirst + image.CountXY; i++)
            {
                // Depending on the value in the image pixel calculate display color
                if (image[i])
                    tmpByte = 255;
                else
                    tmpByte = 0;

                // Save Bitmap info
                rgbValues[index++] = tmpByte;
                rgbValues[index++] = tmpByte;
                rgbValues[index++] = tmpByte;
                rgbValues[index++] = 255;
            }

            // Save bitmap info to pointer and Unlock it
            Marshal.Copy(rgbValues, 0, scan0, totalBytes);
            retVal.UnlockBits(bmpData);

            // return Bitmap
            return retVal;
        }

        public static Bitmap GetBitmap(Image4DBool image, int slice)
        {
            // Frame 0 of the boolean image.
            return GetBitmap(image, slice, 0);
        }

        /// <summary>
        /// Builds a strip whose left part is the middle slice scaled to width by height, and whose
        /// extra 450 pixels on the right carry the title and the image name.
        /// </summary>
        public static Bitmap GetPreviewImage(string title, Image4DBool image, int width, int height)
        {
            //Create bitmap from inputed image
            var tmpResized = new Bitmap(GetBitmap(image, image.SizeZ / 2), new Size(width, height));

            //Create defined with bitmap and draw the input bitmap
            var returnValue = new Bitmap(width + 450, height);
            using (var g = Graphics.FromImage(returnValue))
            {
                // The canvas is cleared to the translucent backColor first, so the text area gets
                // a tinted background; the slice is then drawn at the origin without further
                // scaling.
                g.Clear(backColor);
                g.DrawImageUnscaled(tmpResized, 0, 0);

                //Draw the rest of information
                g.DrawString(title, nodeFontTitle, nodeTextBrush, width + 15, 2);
                g.DrawString(image.Name, nodeIoFontTitle, nodeTextBrush, width + 15 + 3, 15);
                // The border uses Width - 1 and Height - 1 because DrawRectangle covers one pixel
                // more than its width and height, which keeps the right and bottom edges inside
                // the bitmap.
                g.DrawRectangle(new Pen(Color.FromArgb(20, 0, 0, 0)), 0, 0, returnValue.Width - 1, returnValue.Height - 1);
            }

            //return the defined bitmap
            return returnValue;
        }

        /// <summary>
        /// No plane is rendered for vector fields: the left square holds only the text VF, and the
        /// layout otherwise matches the boolean preview.
        /// </summary>
        public static Bitmap GetPreviewImage(string title, Image4DVector3 image, int width, int height)
        {
            // Create bitmap from inputed image
            var tmpResized = new Bitmap(width, height);

            // Show "VF"
            using (var g = Graphics.FromImage(tmpResized))
            {
                g.DrawString("VF", nodeFontTitle, nodeTextBrush, 0, 0);
            }

            // Create defined bitmap and draw the initial one
            var returnValue = new Bitmap(width + 450, height);
            using (var g = Graphics.FromImage(returnValue))
            {
                g.Clear(backColor);
                g.DrawImageUnscaled(tmpResized, 0, 0);

                // Draw the rest of information
                g.DrawString(title, nodeFontTitle, nodeTextBrush, width + 15, 2);
                g.DrawString(image.Name, nodeIoFontTitle, nodeTextBrush, width + 15 + 3, 15);

                g.DrawRectangle(new Pen(Color.FromArgb(20, 0, 0, 0)), 0, 0, returnValue.Width - 1, returnValue.Height - 1);
            }

            // return the defined bitmap
            return returnValue;
        }

        public static Bitmap GetPreviewImage(string title, Image4DFloat image, int width, int height)
        {
            // Create bitmap from inputed image
            var tmpResized = new Bitmap(GetBitmap(image, image.SizeZ / 2), new Size(width, height));

            // Create defined with bitmap and draw the input bitmap
            var returnValue = new Bitmap(width + 450, height);
            using (var g = Graphics.FromImage(returnValue))
            {
                g.Clear(backColor);
                g.DrawImageUnscaled(tmpResized, 0, 0);

                // Draw the rest of information
                g.DrawString(image.Name, nodeFontTitle, nodeTextBrush, width + 15, 2);
                // Unlike the boolean and vector previews, this one draws the image name on top in
                // the title font and the title underneath in the smaller font.
                g.DrawString(title, nodeIoFontTitle, nodeTextBrush, width + 15 + 3, 15);

                g.DrawRectangle(new Pen(Color.FromArgb(20, 0, 0, 0)), 0, 0, returnValue.Width - 1, returnValue.Height - 1);
            }

            // return the defined bitmap
            return returnValue;
        }

        /// <summary>
        /// Returns a copy of the image with a 9-pixel colored dot, outlined in half-transparent
        /// black, whose bounding box starts at x 33 and y 3.5. The input image is unchanged because
        /// the drawing happens on the clone.
        /// </summary>
        public static Bitmap TagColor(Image image, Color c)
        {
            // The cast requires the passed Image to be a Bitmap; any other Image type makes it
            // throw InvalidCastException.
            var bitmap = (Bitmap)image.Clone();

            using (var g = Graphics.FromImage(bitmap))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.FillEllipse(new SolidBrush(c), 24.0f + 9.0f, 3.5f, 9.0f, 9.0f);
                g.DrawEllipse(new Pen(Color.FromArgb(128, 0, 0, 0)), 24.0f + 9.0f, 3.5f, 9.0f, 9.0f);
            }

            return bitmap;
        }

        #endregion

        #region Convertions to vtkImageData

        /// <summary>
        /// Copies a bitmap pixel by pixel into a single-slice vtkImageData whose four components
        /// per point hold red, green, blue and alpha.
        /// </summary>
        public static vtkImageData ToVtkImageData(Bitmap bitmap)
        {
            int width = bitmap.Width;
            int height = bitmap.Height;
            vtkImageData img = new vtkImageData();

            img.SetDimensions(width, height, 1);
            // Scalars are allocated after the dimensions are set, since their count follows from
            // width × height × 1.
            img.AllocateScalars(3, 4);

            for (int x = 0; x < width; x++)
            {

                for (int y = 0; y < height; y++)
                {

                    // Rows are flipped: VTK row y reads bitmap row height - y - 1. With a height
                    // of 100, y = 0 takes the bitmap's bottom row 99, so the bitmap's top ends up
                    // at VTK's highest y.
                    Color pixel = bitmap.GetPixel(x, height - y - 1);

                    img.SetScalarComponentFromFloat(x, y, 0, 0, (float)pixel.R);
                    img.SetScalarComponentFromFloat(x, y, 0, 1, (float)pixel.G);
                    img.SetScalarComponentFromFloat(x, y, 0, 2, (float)pixel.B);
                    img.SetScalarComponentFromFloat(x, y, 0, 3, (float)pixel.A);
                }
            }

            return img;
        }

        /// <summary>
        /// Builds a bitmap from the first three scalar components of slice 0, reading them as red,
        /// green and blue; any fourth component is ignored and alpha is forced to 255.
        /// </summary>
        public static Bitmap FromVtkImageData(vtkImageData image)
        {
            // get dimension of the image 
            var extent = image.GetExtent();
            // Width and height are the upper extent bounds plus one, which equals the pixel count
            // when the extent starts at 0.
            var w = extent[1] + 1;
            var h = extent[3] + 1;

            byte[] dataBuffer = new byte[w * h * 4];

            int iHelper = 0;
            // Walking y from the top VTK row down to 0 fills the buffer top row first, undoing the
            // row flip done by ToVtkImageData.
            for (var y = h - 1; y >= 0; y--)
                for (var x = 0; x < w; x++)
                {
                    // Component 2 goes to the first byte because Format32bppArgb stores each pixel
                    // as blue, green, red, alpha in memory. The byte casts expect the components
                    // to already lie in 0–255.
                    dataBuffer[iHelper] = (byte)image.GetScalarComponentAsFloat(x, y, 0, 2);
                    dataBuffer[iHelper + 1] = (byte)image.GetScalarComponentAsFloat(x, y, 0, 1);
                    dataBuffer[iHelper + 2] = (byte)image.GetScalarComponentAsFloat(x, y, 0, 0);
                    dataBuffer[iHelper + 3] = 255;
                    iHelper += 4;
                }

            // create new bitmap and add the data.
            var bitmap = new Bitmap(w, h, PixelFormat.Format32bppArgb);

            // Poiniter to Bitmap
            var rect = new Rectangle(0, 0, bitmap.Width, bitmap.Height);
            // WriteOnly is enough here because every byte of the locked region is overwritten from
            // the buffer.
            var bmpData = bitmap.LockBits(rect, ImageLockMode.WriteOnly, bitmap.PixelFormat);
            var scan0 = bmpData.Scan0;

            // The buffer is copied in one block, which works because 32bpp rows have a stride of
            // exactly 4 × w bytes, matching the buffer's row length.
            Marshal.Copy(dataBuffer, 0, scan0, dataBuffer.Length);

            //unlock bits
            bitmap.UnlockBits(bmpData);

            return bitmap;
        }

        #endregion
    }
}
