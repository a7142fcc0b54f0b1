/*
 * Wraps one displayed image in a VTK pipeline that shows it both as a resliced 2D slice and as a
 * GPU ray-cast volume, fed from three RenderItemChannel objects. SetItems assigns visualization
 * items to channels and appends their color-mapped outputs into ChannelAppend for the slice, while
 * the volume uses channel 0's raw data and transfer functions. Property setters push
 * interpolation, blending, shading and clipping settings straight into the VTK objects, and most
 * changes end by raising RenderRequest so a listener redraws. SetFrame moves every channel to the
 * same frame before UpdateData rebinds their inputs. PickCords maps a screen position to voxel
 * indices that PickValue then reads.
 */
using Mice.Visualization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Kitware.VTK;
namespace Mice.Controls.Visualization
{
    internal class RenderItem
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// Raised by Render, UpdateData and the transfer-function setters; the item draws nothing
        /// itself, so nothing appears until a subscriber renders.
        /// </summary>
        public event ChangedEventHandler RenderRequest;

        public List<RenderItemChannel> Channels { get; set; }
        public int Layer { get; set; }
        public bool IsRoi { get; set; }
        public int CurrentFrame { get; set; }
        public TimeSpan CurrentTime { get; set; }
        public TreeListNode Node { get; set; }
        public double MaxValue { get; set; }
        public double MinValue { get; set; }
        public double WindowLow { get; set; }
        public double WindowHigh { get; set; }
        public bool WindowLocked { get; set; }
        /// <summary>
        /// Scratch arrays for PickCords: pickedCordsTemp receives the structured cell index and
        /// pCords the parametric coordinates within that cell.
        /// </summary>
        int[] pickedCordsTemp;
        double[] pCords;
        /// <summary>
        /// Voxel indices of the last successful pick; after a pick it refers to the same array as
        /// pickedCordsTemp.
        /// </summary>
        public int[] PickedCords;
        public enum SliceInterpolationType
        {
            Cubic, Linear, Nearest
        }
        SliceInterpolationType sliceInterpolation;
        public SliceInterpolationType SliceInterpolation
        {
            get
            {
                return sliceInterpolation;
            }
            set
            {
                // Only a real change touches VTK and requests a render, so assigning the current
                // value again does nothing.
                if (value != sliceInterpolation)
                {
                    sliceInterpolation = value;
                    switch (sliceInterpolation)
                    {
                        case SliceInterpolationType.Linear:
                            Slice.GetProperty().SetInterpolationTypeToLinear();
                            VolumeProperty.SetInterpolationTypeToLinear();
                            break;
                        case SliceInterpolationType.Cubic:
                            Slice.GetProperty().SetInterpolationTypeToCubic();
                            // Cubic applies to the slice only; the volume property is set to
                            // linear here.
                            VolumeProperty.SetInterpolationTypeToLinear();
                            break;
                        case SliceInterpolationType.Nearest:
                            Slice.GetProperty().SetInterpolationTypeToNearest();
                            VolumeProperty.SetInterpolationTypeToNearest();
                            break;
                        default:
                            break;
                    }
                    Render();
                }
            }
        }

        public vtkImageSlice Slice;
        public vtkImageResliceMapper SliceMapper;

        public vtkVolume Volume;
        public vtkOpenGLGPUVolumeRayCastMapper RayCastMapper;
        public vtkVolumeProperty VolumeProperty;
        public vtkImageAppendComponents ChannelAppend;

        public vtkBoxRepresentation ClipBoxRep;
        public vtkPlanes ClippingPlanes;
        public vtkBoxWidget2 ClipBoxWidget;

        public vtkCellPicker Picker;
        public double[] PickedWorldPosition;

        private bool shade;
        public bool Shade
        {
            get { return shade; }
            set
            {
                // The setting is pushed to VolumeProperty and cached; the getter returns the
                // cache, not a value read back from VTK.
                if (value)
                {
                    VolumeProperty.ShadeOn();
                }
                else
                {
                    VolumeProperty.ShadeOff();
                }
                shade = value;
            }
        }

        private bool visible;
        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                // VTK takes visibility as 1 or 0; the slice and the volume are toggled together.
                Slice.SetVisibility(value ? 1 : 0);
                Volume.SetVisibility(value ? 1 : 0);
            }
        }

        public VisualizationItem Item
        {
            get
            {
                // Channel 0 receives the first item given to SetItems; with no item set this
                // returns null.
                return Channels[0].Item;
            }
        }

        public int NumberOfFrames
        {
            get
            {
                return Channels[0].NumberOfFrames;
            }
        }

        bool editClip;
        public bool EditClip
        {
            get
            {
                return editClip;
            }
            set
            {
                // Turning editing on shows the box widget and applies its planes at once; turning
                // it off only hides the widget and leaves whatever planes the mapper already has.
                editClip = value;

                if (value)
                {
                    ClipBoxWidget.On();

                    SetClip();
                } 
                else
                {
                    ClipBoxWidget.Off();
                }
            }
        }

        

        double specular;
        public double Specular
        {
            get
            {
                return specular;
            }
            set
            {
                VolumeProperty.SetSpecular(value);
                specular = value;
            }
        }

        double specularPower;
        public double SpecularPower
        {
            get
            {
                return specularPower;
            }
            set
            {
                VolumeProperty.SetSpecularPower(value);
                specularPower = value;
            }
        }

        public vtkImageData[] Histogram
        {
            get
            {
                // Returns one histogram per color component for the current frame. When all three
                // channels hold items, each channel supplies its own. When only channel 0 holds
                // one, its histogram is repeated three times, and a two-item setup also takes this
                // branch. With channel 0 empty the result is null.
                if (Channels[0].Item != null & Channels[1].Item != null & Channels[2].Item != null)
                    return new vtkImageData[] { Channels[0].Item.Histograms[CurrentFrame], Channels[1].Item.Histograms[CurrentFrame], Channels[2].Item.Histograms[CurrentFrame] };
                else if (Channels[0].Item != null)
                    return new vtkImageData[] { Channels[0].Item.Histograms[CurrentFrame], Channels[0].Item.Histograms[CurrentFrame], Channels[0].Item.Histograms[CurrentFrame] };
                else
                    return null;
            }
        }

        MiceRenderer.BlendMode blendingMode;
        public MiceRenderer.BlendMode BlendingMode
        {
            get
            {
                return blendingMode;
            }
            set
            {
                // Each volume blend mode is paired with the slab type that combines samples the
                // same way in the slice: composite with mean, additive with sum, maximum with max,
                // minimum with min. An unlisted value changes neither mapper but is still stored.
                switch (value)
                {
                    case MiceRenderer.BlendMode.Composite:
                        RayCastMapper.SetBlendModeToComposite();
                        SliceMapper.SetSlabTypeToMean();
                        break;
                    case MiceRenderer.BlendMode.Additive:
                        RayCastMapper.SetBlendModeToAdditive();
                        SliceMapper.SetSlabTypeToSum();
                        break;
                    case MiceRenderer.BlendMode.MaximumIntensity:
                        RayCastMapper.SetBlendModeToMaximumIntensity();
                        SliceMapper.SetSlabTypeToMax();
                        break;
                    case MiceRenderer.BlendMode.MinimumIntensity:
                        RayCastMapper.SetBlendModeToMinimumIntensity();
                        SliceMapper.SetSlabTypeToMin();
                        break;
                    default:
                        break;
                }
                blendingMode = value;
            }
        }

        public int NumberOfChannels
        {
            get
            {
                // Counts channels that hold an item; SetItems fills channels from index 0, so this
                // count also bounds the indices PickValue reads.
                int count = 0;
                foreach (var c in Channels)
                {
                    if (c.Item != null)
                        count++;
                }
                return count;
            }
        }

        /// <summary>
        /// Carries channel 0's color plus alpha output; FusionOn feeds this to the slice mapper in
        /// place of ChannelAppend.
        /// </summary>
        public vtkImageAppendComponents AlphaAppend;

        public RenderItem()
        {
            AlphaAppend = vtkImageAppendComponents.New();

            // Unmanaged buffers reused by every PickCords call: three doubles for the world
            // position, three ints for the cell index and three doubles for the parametric
            // coordinates.
            data = Marshal.AllocHGlobal(24);
            index = Marshal.AllocHGlobal(12);
            pccord = Marshal.AllocHGlobal(24);
            pickedCordsTemp = new int[3];
            PickedCords = new int[3];
            pCords = new double[3];
            PickedWorldPosition = new double[3];

            Slice = vtkImageSlice.New();
            Slice.GetProperty().SetLayerNumber(0);

            SliceMapper = vtkImageResliceMapper.New();

            Volume = vtkVolume.New();
            VolumeProperty = vtkVolumeProperty.New();

            AlphaAppend = vtkImageAppendComponents.New();

            ChannelAppend = vtkImageAppendComponents.New();
            RayCastMapper = vtkOpenGLGPUVolumeRayCastMapper.New();
            
            ClippingPlanes = vtkPlanes.New();
            ClipBoxRep = vtkBoxRepresentation.New();
            ClipBoxWidget = vtkBoxWidget2.New();

            Picker = vtkCellPicker.New();

            // Channels
            Channels = new List<RenderItemChannel>();
            // Three channels always exist; an unused channel simply has a null Item.
            Channels.Add(new RenderItemChannel());
            Channels.Add(new RenderItemChannel());
            Channels.Add(new RenderItemChannel());

            // Only props in the pick list can be hit, and only the slice is added below, so picks
            // land on the displayed slice plane rather than the volume.
            Picker.PickFromListOn();
            Picker.SetTolerance(0.0000001);
            ClipBoxRep.GetOutlineProperty().SetLineWidth(0.3f);
            ClipBoxWidget.SetRepresentation(ClipBoxRep);
            // Dragging the clip box reapplies its planes to the volume mapper on every interaction
            // event.
            ClipBoxWidget.InteractionEvt += SetClip;

            SliceMapper.SetSeparateWindowLevelOperation(1);
            SliceMapper.SetSlabSampleFactor(1);
            SliceMapper.StreamingOn();
            // The slice is cut at the camera focal point and faces the camera, so the displayed
            // plane moves with the view.
            SliceMapper.SliceAtFocalPointOn();
            SliceMapper.SliceFacesCameraOn();
            SliceMapper.SetBorder(1);

            // By default the slice shows the appended color-mapped channels; FusionOn and
            // FusionOff switch this input.
            SliceMapper.SetInputConnection(ChannelAppend.GetOutputPort());
            
            Slice.GetProperty().SetInterpolationTypeToLinear();
            sliceInterpolation = SliceInterpolationType.Linear;
            Slice.SetMapper(SliceMapper);

            Picker.AddPickList(Slice);

            // The volume reuses channel 0's transfer-function objects. Channel setters copy new
            // functions into these same objects, so later color and opacity changes reach the
            // volume without rewiring.
            VolumeProperty.SetColor(Channels[0].ColorTFunction);

            VolumeProperty.SetScalarOpacity(Channels[0].OpacityPFunction);

            VolumeProperty.SetDisableGradientOpacity(1);
            VolumeProperty.SetInterpolationTypeToLinear();
            VolumeProperty.ShadeOff();

            // Seeds the cached values from the VTK defaults so the getters match the property
            // before any setter runs.
            specularPower = VolumeProperty.GetSpecularPower();
            specular = VolumeProperty.GetSpecular();

            AlphaAppend.AddInputConnection(Channels[0].AlphaAppend.GetOutputPort());
            ChannelAppend.AddInputConnection(0, Channels[0].ImageMapColors.GetOutputPort());
            // The ray caster reads channel 0's unmapped scalars, so the volume shows channel 0
            // only, colored through VolumeProperty.
            RayCastMapper.SetInputConnection(Channels[0].ImageData.GetOutputPort());
            // Automatic sample-distance adjustment is off so the distance set from the item
            // geometry in SetItems stays in force.
            RayCastMapper.AutoAdjustSampleDistancesOff();
            Volume.SetMapper(RayCastMapper);
            Volume.SetProperty(VolumeProperty);
        }

        IntPtr data;
        IntPtr index;
        IntPtr pccord;
        public void ResetClipping(double[] bounds)
        {
            // Copies the six bounds into 48 bytes of unmanaged memory for PlaceWidget; a place
            // factor of 1.0 fits the box exactly to those bounds.
            IntPtr boundspt = Marshal.AllocHGlobal(48);
            Marshal.Copy(bounds, 0, boundspt, 6);
            ClipBoxRep.SetPlaceFactor(1.0);
            ClipBoxRep.PlaceWidget(boundspt);
            ClipBoxRep.GetPlanes(ClippingPlanes);
            ClipBoxRep.InsideOutOn();
            // The mapper clips only while EditClip is on; otherwise all clipping is removed even
            // though the box was placed.
            if (EditClip)
                RayCastMapper.SetClippingPlanes(ClippingPlanes);
            else
                RayCastMapper.RemoveAllClippingPlanes();
        }

        public bool PickCords(int[] pos, vtkRenderer renderer)
        {
            Picker.Pick(pos[0], pos[1], 0, renderer);
            // A pick counts only when a cell was hit and channel 0 has an item to map the position
            // into.
            bool pickingStatus = Picker.GetCellId() >= 0 && Channels[0].Item != null;
            if (pickingStatus)
            {
                Picker.GetPickPosition(data);
                // Gives the index of the cell holding the point in the current frame's geometry,
                // plus parametric coordinates from 0 to 1 within that cell.
                Channels[0].Item.FrameData[CurrentFrame].ComputeStructuredCoordinates(data, index, pccord);
                Marshal.Copy(index, pickedCordsTemp, 0, 3);
                Marshal.Copy(pccord, pCords, 0, 3);
                Marshal.Copy(data, PickedWorldPosition, 0, 3);
                // Rounds each index to the nearest voxel: index 4 with parametric 0.7 becomes 5,
                // while index 4 with 0.3 stays 4.
                if (pCords[0] > 0.5)
                    pickedCordsTemp[0]++;
                if (pCords[1] > 0.5)
                    pickedCordsTemp[1]++;
                if (pCords[2] > 0.5)
                    pickedCordsTemp[2]++;
                // On a miss this line is skipped and PickedCords keeps its previous value.
                PickedCords = pickedCordsTemp;
            }
            return pickingStatus;
        }

        public double[] PickValue()
        {
            // Reads component 0 of each filled channel at the last picked voxel of the current
            // frame, giving one value per channel that holds an item.
            double[] pickedValues = new double[NumberOfChannels];
            for (int i = 0; i < pickedValues.Length; i++)
            {
                pickedValues[i] = Channels[i].Item.FrameData[CurrentFrame].GetScalarComponentAsFloat(pickedCordsTemp[0], pickedCordsTemp[1], pickedCordsTemp[2], 0);
            }
            return pickedValues;
        }

        public void ResetClippingWidget()
        {
            // Shows the clip widget and applies its current planes without changing EditClip.
            ClipBoxWidget.On();
            SetClip();
        }

        public void ResetClipping()
        {
            // Refits the clip box to the volume's current bounds.
            if (Volume != null)
                ResetClipping(Volume.GetBounds());
            else
                RayCastMapper.RemoveAllClippingPlanes();
        }

        /// <summary>
        /// Event-handler form of SetClip, attached to the clip widget's interaction event in the
        /// constructor.
        /// </summary>
        public void SetClip(object sender, vtkObjectEventArgs e)
        {
            ClipBoxRep.GetPlanes(ClippingPlanes);
            RayCastMapper.SetClippingPlanes(ClippingPlanes);
        }

        public void SetClip()
        {
            ClipBoxRep.GetPlanes(ClippingPlanes);
            RayCastMapper.SetClippingPlanes(ClippingPlanes);
        }

        public void Render()
        {
            // Only notifies; nothing is drawn when no handler is attached.
            RenderRequest?.Invoke(this, new EventArgs());
        }
        public void SetLayer(int layer)
        {
            Slice.GetProperty().SetLayerNumber(layer);
            this.Layer = layer;
        }

        public void FusionOn()
        {
            // Feeds the slice channel 0's color with its opacity-derived alpha appended, instead
            // of the plain appended channel colors.
            SliceMapper.SetInputConnection(AlphaAppend.GetOutputPort());
        }

        public void FusionOff()
        {
            SliceMapper.SetInputConnection(ChannelAppend.GetOutputPort());
        }

        public void UpdateData(bool render= true)
        {
            // Each channel rebinds its input to its current frame, clamping that frame to its
            // item's frame count.
            foreach (var c in Channels)
            {
                c.UpdateData();
            }
            if (Channels[0].Item!=null)
            {
                // CurrentTime follows channel 0's time list at the current frame.
                CurrentTime = Channels[0].Item.Time[CurrentFrame];
            }
            if (render&&RenderRequest!=null)
                RenderRequest(this, new EventArgs());
        }

        public void SetVoxelAsByte(int x, int y, int z, byte b)
        {
            // Writes outside channel 0's volume are ignored. The offset is row-major: with SizeX
            // 10 and CountXY 100, voxel (2, 3, 4) lands at 2 + 30 + 400 = 432 bytes into the
            // current frame.
            if (x > -1 && y > -1 && z > -1 && x < Channels[0].Item.Geometry.SizeX && y < Channels[0].Item.Geometry.SizeY && z < Channels[0].Item.Geometry.SizeZ)
            {
                var dataPointer = Channels[0].Item.FramePointers[CurrentFrame];
                Marshal.WriteByte(dataPointer, x + y * Channels[0].Item.Geometry.SizeX + z * Channels[0].Item.Geometry.CountXY, b);
            }
        }

        public bool GetVoxelBool(int x, int y, int z)
        {
            // Uses the same offset as SetVoxelAsByte without a bounds check; any nonzero byte
            // reads as true.
            var dataPointer = Channels[0].Item.FramePointers[CurrentFrame];
            return (Marshal.ReadByte(dataPointer, x + y * Channels[0].Item.Geometry.SizeX + z * Channels[0].Item.Geometry.CountXY) > 0);
        }

        public float GetVoxelFloat(int x, int y, int z)
        {
            var dataPointer = Channels[0].Item.FramePointers[CurrentFrame];
            byte[] bytes = new byte[4];
            // Same voxel offset scaled by 4 bytes per float, so offset 432 starts at byte 1728;
            // BitConverter assembles the bytes in machine byte order.
            int index = (x + y * Channels[0].Item.Geometry.SizeX + z * Channels[0].Item.Geometry.CountXY)*4;

            bytes[0] = Marshal.ReadByte(dataPointer, index);
            bytes[1] = Marshal.ReadByte(dataPointer, index+1);
            bytes[2] = Marshal.ReadByte(dataPointer, index+2);
            bytes[3] = Marshal.ReadByte(dataPointer, index+3);

            return BitConverter.ToSingle(bytes, 0);
        }

        public List<VisualizationItem> GetItems()
        {
            List<VisualizationItem> items = new List<VisualizationItem>();
            foreach (var c in Channels)
            {
                if (c.Item != null)
                    items.Add(c.Item);
            }
            return items;
        }

        public void SetItem(VisualizationItem item)
        {
            SetItems(new List<VisualizationItem>() { item });   
        }

        public void SetItems(List<VisualizationItem> items)
        {
            // Visibility is switched on first, even for an empty list.
            Visible = true;
            if (items.Count > 0)
            {
                // A single item is mapped to RGB color; with several items each channel outputs
                // one luminance component, so ChannelAppend stacks them as separate components.
                if (items.Count == 1)
                {
                    foreach (var c in Channels)
                    {
                        c.ImageMapColors.SetOutputFormatToRGB();
                    }
                }
                else
                {
                    foreach (var c in Channels)
                    {
                        c.ImageMapColors.SetOutputFormatToLuminance();
                    }
                }
                // Clears every channel before assigning, so channels beyond the new item count end
                // up empty.
                ClearItem();
                ChannelAppend.RemoveAllInputConnections(0);
                // Items go to channels in order, and the three channels hold at most three items.
                for (int i = 0; i < items.Count; i++)
                {
                    Channels[i].SetItem(items[i]);
                    ChannelAppend.AddInputConnection(0, Channels[i].ImageMapColors.GetOutputPort());
                }
                IsRoi = Channels[0].Item.IsRoi;
                // The data range spans all items only when there are exactly three; with one or
                // two items the first item's range is used.
                if (items.Count == 3)
                {
                    this.MinValue = Math.Min(Math.Min(items[0].MinValue, items[1].MinValue), items[2].MinValue);
                    this.MaxValue = Math.Max(Math.Max(items[0].MaxValue, items[1].MaxValue), items[2].MaxValue);
                }
                else
                {
                    this.MinValue = items[0].MinValue;
                    this.MaxValue = items[0].MaxValue;
                }
                CurrentFrame = 0;
                CurrentTime = TimeSpan.Zero;
                // SetSampleDistance takes a float, so the geometry's double is narrowed.
                RayCastMapper.SetSampleDistance((float)items[0].Geometry.SampleDistance);
                foreach (var c in Channels)
                {
                    // Each filled channel loads its item's default color and opacity maps; empty
                    // channels skip this.
                    c.SetDefaultVisualization();
                }
                if (items.Count == 3)
                {
                    WindowHigh = Math.Max(Math.Max(Channels[0].Item.DefaultVisualizationSettings.WindowMax, Channels[1].Item.DefaultVisualizationSettings.WindowMax), Channels[2].Item.DefaultVisualizationSettings.WindowMax);
                    WindowLow = Math.Min(Math.Min(Channels[0].Item.DefaultVisualizationSettings.WindowMin, Channels[1].Item.DefaultVisualizationSettings.WindowMin), Channels[2].Item.DefaultVisualizationSettings.WindowMin);
                    // SetOpacity applies to all channels, so when several items have opacity below
                    // 1 the last one checked wins. Opacities of 0.5, 1 and 0.8 leave every channel
                    // at 0.8.
                    if (Channels[0].Item.DefaultVisualizationSettings.Opacity < 1)
                    {
                        SetOpacity((float)Channels[0].Item.DefaultVisualizationSettings.Opacity);
                    }
                    if (Channels[1].Item.DefaultVisualizationSettings.Opacity < 1)
                    {
                        SetOpacity((float)Channels[1].Item.DefaultVisualizationSettings.Opacity);
                    }
                    if (Channels[2].Item.DefaultVisualizationSettings.Opacity < 1)
                    {
                        SetOpacity((float)Channels[2].Item.DefaultVisualizationSettings.Opacity);
                    }
                } 
                else
                {
                    WindowHigh = Channels[0].Item.DefaultVisualizationSettings.WindowMax;
                    WindowLow = Channels[0].Item.DefaultVisualizationSettings.WindowMin;
                    if (Channels[0].Item.DefaultVisualizationSettings.Opacity < 1)
                    {
                        SetOpacity((float)Channels[0].Item.DefaultVisualizationSettings.Opacity);
                    }
                }
                // Goes through the property setter, which updates VTK and requests a render only
                // when the interpolation differs from the current one.
                SliceInterpolation = Channels[0].Item.DefaultVisualizationSettings.Interpolation;
                // Refits clipping to the new volume bounds.
                ResetClipping();
            }
            else
            {
                ClearItem();
                IsRoi = false;
            }
        }

        public void SetFrame(int frame)
        {
            // Frames outside 0 to one less than channel 0's frame count are ignored without
            // notice.
            if (frame < Channels[0].NumberOfFrames && frame >= 0)
            {
                CurrentFrame = frame;
                foreach (var c in Channels)
                {
                    c.CurrentFrame = frame;
                }
                UpdateData();
            }            
        }

        public void SetFrameNoRender(int frame)
        {
            if (frame < Channels[0].NumberOfFrames && frame >= 0)
            {
                CurrentFrame = frame;
                foreach (var c in Channels)
                {
                    c.CurrentFrame = frame;
                }
                // Same as SetFrame, but UpdateData is told not to raise RenderRequest.
                UpdateData(false);
            }
        }

        public void ClearItem()
        {
            foreach (var c in Channels)
            {
                // Runs a non-rendering UpdateData before each channel is cleared.
                UpdateData(false);
                c.ClearItem();
            }
            IsRoi = false;
        }

        internal Color GetROIColor()
        {
            // Takes the color at the top of the data range and scales each component from 0–1 to
            // 0–255, truncating, so 0.5 becomes 127.
            double[] ROIcol = Channels[0].ColorTFunction.GetColor(MaxValue);
            return Color.FromArgb((int)(ROIcol[0] * 255), (int)(ROIcol[1] * 255), (int)(ROIcol[2] * 255));
        }

        internal void SetColorAndOpacityTransferFunction(int channel, vtkColorTransferFunction vtkColorTransferFunction, OpacityFunction opacityFunction)
        {
            // Changes one channel's maps and requests a render; the channel index must be 0 to 2.
            Channels[channel].SetColorAndOpacityTransferFunction(vtkColorTransferFunction, opacityFunction);
            RenderRequest?.Invoke(this, new EventArgs());
        }

        internal void SetColorAndOpacityTransferFunction(vtkColorTransferFunction vtkColorTransferFunction, OpacityFunction opacityFunction)
        {
            // Applies the same maps to all three channels, including empty ones.
            Channels[0].SetColorAndOpacityTransferFunction(vtkColorTransferFunction, opacityFunction);
            Channels[1].SetColorAndOpacityTransferFunction(vtkColorTransferFunction, opacityFunction);
            Channels[2].SetColorAndOpacityTransferFunction(vtkColorTransferFunction, opacityFunction);
            RenderRequest?.Invoke(this, new EventArgs());
        }

        internal void SetColorTransferFunction(int channel, vtkColorTransferFunction vtkColorTransferFunction)
        {
            Channels[channel].SetColorTransferFunction(vtkColorTransferFunction);
            RenderRequest?.Invoke(this, new EventArgs());
        }

        internal void SetOpacityTransferFunction(int channel, OpacityFunction opacityFunction)
        {
            Channels[channel].SetOpacityTransferFunction(opacityFunction);
            RenderRequest?.Invoke(this, new EventArgs());
        }

        private void SetOpacity(float o)
        {
            // Sets the overall opacity on every channel, which rebuilds each alpha table, then
            // requests one render.
            foreach (var c in Channels)
            {
                c.SetOpacity(o);
            }
            RenderRequest?.Invoke(this, new EventArgs());
        }


    }
}
