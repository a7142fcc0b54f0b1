using System;
using System.Collections.Generic;
using System.Drawing;
using Kitware.VTK;

namespace Mice.Visualization
{
    /// <summary>
    /// Class to store visualization information related to an image.
    /// </summary>
    internal class VisualizationItem: IDisposable
    {
        #region Public properties 

        /// <summary>
        /// Name of the item.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Metadata information of the original image4D object.
        /// </summary>
        public Types.MetaData Image4DInfo { get; set; }

        /// <summary>
        /// Name of the original image4D.
        /// </summary>
        public string Image4DName { get; set; }

        /// <summary>
        /// Image information.
        /// </summary>
        public Types.Image4D OriginalImage { get; set; }

        #region Fields used for visualization.

        public vtkImageData[] FrameData;
        public IntPtr[] FramePointers;
        public vtkImageData[] Histograms;
        public bool ClippingInitialized;
        public bool IsRoi;

        #endregion

        /// <summary>
        /// True if the metadata has patient information.
        /// </summary>
        public bool HasPatientInformation;

        /// <summary>
        /// True if the metadata has anatomical orientation information.
        /// </summary>
        public bool HasAnatomicalInformation;

        /// <summary>
        /// Flag to check if the data has a single value.
        /// </summary>
        public bool SingleValue { get; set; }

        /// <summary>
        /// Max data value.
        /// </summary>        
        public double MaxValue = 1.0;

        /// <summary>
        /// Min data value.
        /// </summary>
        public double MinValue = 1.0;

        /// <summary>
        /// The number of frames.
        /// </summary>
        public int NumberOfFrames {get; set;}

        /// <summary>
        /// The voxel value type the data.
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        ///  The array temporal coordinates.
        /// </summary>
        public TimeSpan[] Time { get; set; }

        /// <summary>
        /// The default visualization settings of the ROI.
        /// </summary>
        public VisualizationSettings DefaultVisualizationSettings { get; set; }

        /// <summary>
        /// The image geometry.
        /// </summary>
        public VisualizationGeometry Geometry { get; set; }
        
        #endregion

        #region Public methods

        /// <summary>
        /// Constructor
        /// </summary>
        public VisualizationItem()
        {

        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="image">The image.</param>
        public VisualizationItem(Types.Image4D image)
        {
            SetupVi(image.Name, image);
            SetFramePointers();
            SetHistogram();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="image">The image.</param>
        /// <param name="windowMin">The lower boundary of the display window.</param>
        /// <param name="windowMax">The upper boundary of the display window.</param>
        public VisualizationItem(Types.Image4D image, double windowMin, double windowMax)
        {
            SetupVi(image.Name, image);
            SetFramePointers();
            // Order matters: SetupVi sets MinValue/MaxValue from the image, so the explicit window
            // is assigned after it and before SetHistogram, which bins from MinValue to MaxValue.
            MinValue = windowMin;
            MaxValue = windowMax;
            SetHistogram();
        }

        /// <summary>
        /// Returns a list of visualization items from an Image4D.
        /// A vector image is casted onto three float images.
        /// </summary>
        /// <param name="image">The input image.</param>
        /// <returns>List of visualization items.</returns>
        public static List<VisualizationItem> GetItems(Types.Image4D image)
        {
            List<VisualizationItem> visualizationItems = new List<VisualizationItem>(); 
            // This is an exact type match, so a subclass of Image4DVector3 takes the else branch
            // and reaches the throw in SetupVi.
            if (image.GetType() == typeof(Types.Image4DVector3))
            {
                Types.Image4DVector3 originalImage = image as Types.Image4DVector3;
                Mice.Types.Image4DFloat tempImageX = Mice.Types.Image4DFloat.CloneEmpty(originalImage);
                Mice.Types.Image4DFloat tempImageY = Mice.Types.Image4DFloat.CloneEmpty(originalImage);
                Mice.Types.Image4DFloat tempImageZ = Mice.Types.Image4DFloat.CloneEmpty(originalImage);
                // The window starts inverted, so the first component read sets both bounds. All
                // three components share one window, which is why each item's display range below
                // is the same.
                double windowMax = double.MinValue;
                double windowMin = double.MaxValue;
                for (int i = 0; i < originalImage.Count;i++)
                {
                    tempImageX[i] = (float) originalImage[i][0];
                    tempImageY[i] = (float) originalImage[i][1];
                    tempImageZ[i] = (float) originalImage[i][2];
                    if (tempImageX[i] < windowMin)  windowMin = tempImageX[i];
                    if (tempImageY[i] < windowMin)  windowMin = tempImageY[i];
                    if (tempImageZ[i] < windowMin)  windowMin = tempImageZ[i];
                    if (tempImageX[i] > windowMax) windowMax = tempImageX[i];
                    if (tempImageY[i] > windowMax) windowMax = tempImageY[i];
                    if (tempImageZ[i] > windowMax) windowMax = tempImageZ[i];
                }
                // Each component item gets the shared window. That makes equal voxel values look
                // the same across the three images instead of each being stretched to its own
                // range.
                VisualizationItem vi1 = new VisualizationItem(tempImageX , windowMin, windowMax);
                VisualizationItem vi2 = new VisualizationItem(tempImageY, windowMin, windowMax);
                VisualizationItem vi3 = new VisualizationItem(tempImageZ, windowMin, windowMax);
                // Some defaults come from the image in SetupVi, so the window is set again here to
                // replace the per-image window with the shared one.
                vi1.DefaultVisualizationSettings.WindowMax = windowMax;
                vi1.DefaultVisualizationSettings.WindowMin = windowMin;
                vi2.DefaultVisualizationSettings.WindowMax = windowMax;
                vi2.DefaultVisualizationSettings.WindowMin = windowMin;
                vi3.DefaultVisualizationSettings.WindowMax = windowMax;
                vi3.DefaultVisualizationSettings.WindowMin = windowMin;
                visualizationItems.Add(vi1);
                visualizationItems.Add(vi2);
                visualizationItems.Add(vi3);               
            }
            else
            {
                VisualizationItem vi = new VisualizationItem(image);
                // IsRoi is set only for Image4DBool images in SetupVi, so only boolean images get
                // a palette colour here.
                if (vi.IsRoi)
                {
                    Kitware.VTK.vtkColorTransferFunction roiTF = new Kitware.VTK.vtkColorTransferFunction();
                    roiTF.ClampingOn();
                    // Value 0 maps to black and value 1 to the ROI colour. With clamping on,
                    // values outside 0..1 take the colour of the nearest end point.
                    roiTF.AddRGBPoint(0, 0, 0, 0);
                    Color roiColor = VisualizationItem.GetROIColor();
                    roiTF.AddRGBPoint(1, roiColor.R / 255.0, roiColor.G / 255.0 , roiColor.B / 255.0);
                    vi.DefaultVisualizationSettings.ColorMap = new ColorMap("map", roiTF);
                }
                visualizationItems.Add(vi);
            }
            return visualizationItems;
        }

        /// <summary>
        /// Creates a ROI visualization item.
        /// </summary>
        /// <param name="image">The input image.</param>
        /// <param name="item">Original visualization item.</param>
        /// <param name="name">Name of ROI image.</param>
        /// <returns>ROI visualization item.</returns>
        public static VisualizationItem CreateMask(vtkImageData[] image, VisualizationItem item, string name)
        {
            VisualizationItem vi = new VisualizationItem();
            vi.IsRoi = true;
            // The caller's array is stored as it is, so this item and the caller share the same
            // vtkImageData objects, and Dispose on this item releases them.
            vi.FrameData = image;
            vi.FramePointers = new IntPtr[vi.FrameData.Length];
            for (int i = 0; i < vi.FramePointers.Length; i++)
                 vi.FramePointers[i] = vi.FrameData[i].GetScalarPointer();
            vi.Geometry = item.Geometry.Clone();
            vi.MinValue = 0;
            vi.MaxValue = 1;
            vi.ValueType = typeof(byte);
            vi.Image4DInfo  = item.Image4DInfo.Clone();
            vi.NumberOfFrames = vi.FrameData.Length;
            vi.HasAnatomicalInformation = item.HasAnatomicalInformation;
            vi.HasPatientInformation = item.HasPatientInformation;
            // A mask always gets a single time point, whatever the number of frames in the array.
            vi.Time = new TimeSpan[1] { TimeSpan.Zero };
            vi.Histograms = new vtkImageData[vi.NumberOfFrames];
            for (int i = 0; i < vi.NumberOfFrames; i++)
            {
                vtkImageAccumulate hist = vtkImageAccumulate.New();
                hist.SetInputData(vi.FrameData[i]);
                hist.SetComponentExtent(0, 255, 0, 0, 0, 0);
                hist.SetComponentOrigin(vi.MinValue, 0, 0);
                // For a mask the range is 0 to 1, so the spacing is 1/255 and only the first and
                // last of the 256 bins can hold voxels.
                hist.SetComponentSpacing((vi.MaxValue - vi.MinValue) / 255.0, 0, 0);
                hist.UpdateInformation();
                hist.Update();
                vi.Histograms[i] = hist.GetOutput();
            }
            Kitware.VTK.vtkColorTransferFunction roiTF = new Kitware.VTK.vtkColorTransferFunction();
            roiTF.ClampingOn();
            roiTF.AddRGBPoint(0, 0, 0, 0);
            Color roiColor = VisualizationItem.GetROIColor();
            roiTF.AddRGBPoint(1, roiColor.R / 255.0, roiColor.G / 255.0, roiColor.B / 255.0);
            VisualizationSettings set = new VisualizationSettings();
            set.WindowMin = 0;
            set.WindowMax = 1;
            set.ColorMap = new ColorMap("Map" , roiTF);
            vi.DefaultVisualizationSettings = set;
            vi.Image4DName = name;
            return vi;
        }

        /// <summary>
        /// Creates a ROI visualization item from the frames of another item.
        /// </summary>
        /// <param name="item">Original visualization item.</param>
        /// <param name="name">Name of ROI image.</param>
        /// <returns>ROI visualization item.</returns>
        public static VisualizationItem CreateMask(VisualizationItem item, string name)
        {
            return CreateMask(Types.Image4D.ToMaskVTKImageData(item.FrameData), item, name);
        }

        /// <summary>
        /// Constructor for an idle Visualization Item to set I/O data.
        /// Used for connecting TF.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="io"></param>
        public VisualizationItem(string name, Nodes.NodeIO io)
        {
            // The frame array holds a single null slot. Clear skips null entries, so SetupVi(name)
            // can run on it without error.
            FrameData = new vtkImageData[1];
            SetupVi(name);
        }

        /// <summary>
        /// Dispose method.
        /// </summary>
        public void Dispose()
        {
            Clear();
        }

        /// <summary>
        /// Releases and disposes the frame data.
        /// </summary>
        private void Clear()
        {
            // If FrameData was never assigned, as with the parameterless constructor, this loop
            // throws on null.
            foreach(vtkImageData image in FrameData )
            {
                if(image != null)
                {
                    // The data is released before Dispose, so the voxel memory is freed even if
                    // other objects still hold a reference to the image.
                    image.ReleaseData();
                    image.Dispose();
                }   
            }
        }

        /// <summary>
        /// Setups visualization geometry based on the volume header.
        /// </summary>
        /// <param name="name">Display name of the image volume.</param>
        /// <param name="image">The volume.</param>
        public void SetupVi(string name , Types.Image4D image)
        {
            this.Name = name;
            this.Geometry = new VisualizationGeometry(image);
            this.OriginalImage = image;
            // Metadata counts as present when GetString returns a non-empty string for the key.
            HasAnatomicalInformation = image.Metadata.GetString("PatientPosition") != string.Empty ;
            HasPatientInformation = image.Metadata.GetString("PatientID") != string.Empty || image.Metadata.GetString("PatientName") != string.Empty;
            Image4DInfo = image.Metadata.Clone();
            Image4DName = image.Name;
            Time = image.TimeOffset;
            System.Type type = image.GetType(); 
            // Only Image4DFloat and Image4DBool fill FrameData. Any other type that does not throw
            // leaves FrameData unset, and SetFramePointers then fails on FrameData.Length.
            if (type == typeof(Mice.Types.Image4DFloat))
            {
                Mice.Types.Image4DFloat frameData = image as Mice.Types.Image4DFloat;
                this.DefaultVisualizationSettings = VisualizationSettings.FromImage4D(frameData);
                this.FrameData = Types.Image4D.ToVTKImageData(frameData);
                this.MinValue = this.DefaultVisualizationSettings.WindowMin;
                this.MaxValue = this.DefaultVisualizationSettings.WindowMax;
                // SingleValue is set only for float images. It stays false for boolean images.
                this.SingleValue = this.MinValue == this.MaxValue;
                this.ValueType = typeof(float);
            }
            else if (type == typeof(Mice.Types.Image4DBool))
            {
                Mice.Types.Image4DBool frameData = image as Mice.Types.Image4DBool;
                this.DefaultVisualizationSettings = VisualizationSettings.Default(0,1);
                this.FrameData = Types.Image4D.ToVTKImageData(frameData);
                this.MinValue = 0;
                this.MaxValue = 1;
                this.ValueType = typeof(byte);
                this.IsRoi = true;
                // The boolean mask is drawn partly transparent, so the image underneath stays
                // visible.
                this.DefaultVisualizationSettings.Opacity = 0.4;
                
            }
            else if (type == typeof(Mice.Types.Image4DVector3))
            {
                throw new Exception("Vector image visualization not supported yet.");
            }
            else if (type == typeof(Mice.Types.Image4DComplex))
            {
                throw new Exception("Complex image visualization not supported yet.");

            }
        }

        /// <summary>
        /// Releases the current frame data.
        /// </summary>
        /// <param name="name">Display name of the image volume.</param>
        public void SetupVi(string name)
        {
            Clear();
           
        }

        /// <summary>
        /// Sets the frame pointers.
        /// </summary>
        private void SetFramePointers()
        {
            // NumberOfFrames is set here, so this must run before SetHistogram, which sizes its
            // array by it.
            NumberOfFrames = FrameData.Length;
            FramePointers = new IntPtr[FrameData.Length];
            for (int i = 0; i < FramePointers.Length; i++)
                FramePointers[i] = FrameData[i].GetScalarPointer();
        }

        /// <summary>
        /// Calculates the histogram of the images.
        /// </summary>
        private void SetHistogram()
        {
            Histograms = new vtkImageData[NumberOfFrames];
            for (int i = 0; i < NumberOfFrames; i++)
            {
                vtkImageAccumulate hist = vtkImageAccumulate.New();
                hist.SetInputData(FrameData[i]);
                hist.SetComponentExtent(0, 255, 0, 0, 0, 0);
                // The histogram has 256 bins starting at MinValue with width (MaxValue - MinValue)
                // / 255. For example, a window of 0 to 510 gives a spacing of 2, so bin 10 starts
                // at value 20. If MinValue equals MaxValue (SingleValue), the spacing is zero.
                hist.SetComponentOrigin(MinValue, 0, 0);
                hist.SetComponentSpacing((MaxValue - MinValue) / 255.0, 0, 0);
                hist.UpdateInformation();
                hist.Update();
                Histograms[i] = hist.GetOutput();
            }
        }

        /// <summary>
        /// Gets the histogram of a frame.
        /// </summary>
        /// <param name="frame">Index of the frame.</param>
        /// <returns>Histogram of the image.</returns>
        public vtkImageData GetFrameHistogram(int frame)
        {
            // The frame index must be in 0 to NumberOfFrames - 1. Any other value throws
            // IndexOutOfRangeException.
            return Histograms[frame];
        }

        /// <summary>
        /// Gets the next ROI color from the default list.
        /// </summary>
        /// <returns>ROI Color.</returns>
        public static Color GetROIColor ()
        {
            // The counter is advanced before it is read, so the first colour returned is the one
            // after the random starting index. It wraps to 0 after the last entry. The counter is
            // static and shared by every item, so each new ROI takes the next palette colour.
            ROIColorDefaultCounter++;
            if (ROIColorDefaultCounter > (ROIColorDefaultList.Count - 1))
            {
                ROIColorDefaultCounter = 0;
            }
            return ROIColorDefaultList[ROIColorDefaultCounter];
        }

        #endregion

        #region Private methods and variables.

        /// <summary>
        /// Set of default ROI colors.
        /// </summary>
        public static List<Color> ROIColorDefaultList;

        /// <summary>
        /// The default ROI color index.
        /// </summary>
        static int ROIColorDefaultCounter;

        /// <summary>
        /// VisualizationItem static constructor.
        /// </summary>
        static VisualizationItem()
        {
            ROIColorDefaultList = new List<Color>();
            ROIColorDefaultList.Add(Color.FromArgb(220, 050, 150));
            ROIColorDefaultList.Add(Color.FromArgb(050, 220, 100));
            ROIColorDefaultList.Add(Color.FromArgb(050, 100, 220));
            ROIColorDefaultList.Add(Color.FromArgb(220, 050, 050));
            ROIColorDefaultList.Add(Color.FromArgb(220, 220, 050));
            ROIColorDefaultList.Add(Color.FromArgb(050, 220, 220));
            ROIColorDefaultList.Add(Color.FromArgb(220,  135, 050));
            // Random.Next(n) returns 0 to n - 1, so with n = Count - 1 the start index is 0 to 5
            // of the 7 entries. Because GetROIColor increments first, the first colour handed out
            // can be any of indices 1 to 6.
            ROIColorDefaultCounter = new Random().Next(ROIColorDefaultList.Count-1); //Random starting index.
        }
        #endregion 

    }
}
