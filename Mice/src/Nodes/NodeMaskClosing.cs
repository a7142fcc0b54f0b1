/*
 * Performs binary morphological closing on a 4D boolean mask with SimpleITK's
 * BinaryMorphologicalClosingImageFilter, one time frame at a time. The kernel shape, the per-axis
 * radii and the safe-border flag are properties, and each change calls Invalidate. Evaluate passes
 * the "Mask" input through ITKFilter and publishes the result on "Out". ITKFilter splits the mask
 * into 3D frames and runs the filter on each frame in a worker thread. Meanwhile the calling
 * thread reports progress and forwards abort requests, then the frames are reassembled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Mice.Types;
using Mice.Utility;

namespace Mice.Nodes
{
  class NodeMaskClosing : Node
  {
    private Mice.Utility.ITK.ITKEnumHelper.KernelType kernel;
    [DisplayName("Kernel")]
    [Category("Node")]
    [Browsable(true)]
    [Description("The shape of the structuring element.")]
    public Mice.Utility.ITK.ITKEnumHelper.KernelType Kernel
    {
      get => this.kernel;
      set
      {
        this.kernel = value;
        this.Invalidate();
      }
    }

    private int radiusX;
    [DisplayName("Radius X")]
    [Category("Node")]
    [Browsable(true)]
    [Description("The radius of the kernel in the X direction, specified in voxels.")]
    public int RadiusX
    {
      get => this.radiusX;
      set
      {
        // Negative radii are ignored, so the previous value stays and Invalidate is not called; 0
        // is accepted.
        if (value >= 0)
        {
          this.radiusX = value;
          this.Invalidate();
        }
      }
    }

    private int radiusY;
    [DisplayName("Radius Y")]
    [Category("Node")]
    [Browsable(true)]
    [Description("The radius of the kernel in the Y direction, specified in voxels.")]
    public int RadiusY
    {
      get => this.radiusY;
      set
      {
        if (value >= 0)
        {
          this.radiusY = value;
          this.Invalidate();
        }
      }
    }


    private int radiusZ;
    [DisplayName("Radius Z")]
    [Category("Node")]
    [Browsable(true)]
    [Description("The radius of the kernel in the Z direction, specified in voxels.")]
    public int RadiusZ
    {
      get => this.radiusZ;
      set
      {
        if (value >= 0)
        {
          this.radiusZ = value;
          this.Invalidate();
        }
      }
    }


    private bool sBorder;
    [DisplayName("Safe Border")]
    [Category("Node")]
    [Browsable(true)]
    [Description("A safe border is added to input image to avoid borders effects. It is removed after the closing operation is done.")]
    public bool SBorder
    {
      get => this.sBorder;
      set
      {
        this.sBorder = value;
        this.Invalidate();
      }
    }

    public NodeMaskClosing()
    {

      this.Name = "Closing";
      this.NodeVersion = "0.1";
      this.ToolTip = "This filter removes small (i.e., smaller than the structuring element) holes and tube like structures in the interior or at the boundaries of the mask." +
        "<br><br>The morphological closing of an image \"f\" is defined as: Closing(f) = Erosion(Dilation(f)).";

      this.AddOutput<Image4DBool>("Out");
      this.AddInput<Image4DBool>("Mask");

      //Default value
      this.RadiusX = 1;
      this.RadiusY = 1;
      this.RadiusZ = 1;
      this.Kernel = Mice.Utility.ITK.ITKEnumHelper.KernelType.Ball;

      //reference
      this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
    }

    public override void Evaluate()
    {
      this.Outputs["Out"].SetValue(ITKFilter(this.Inputs["Mask"].GetValue<Image4DBool>()));
      this.SetAllOutputsReady();

    }

    private Image4DBool ITKFilter(Image4DBool inputImage)
    {
      // Radii are never negative, so a zero sum means all three are 0; for example 0,0,1 passes
      // and gives a kernel that extends only along Z.
      if (this.radiusX + this.radiusY + this.radiusZ == 0)
        throw new Exception("The kernel needs to be at least one voxel in one direction.");


      //Create ITK filter
      var Filter = new itk.simple.BinaryMorphologicalClosingImageFilter();

      //User configurable
      Filter.SetKernelRadius(new itk.simple.VectorUInt32(new uint[] { (uint)this.RadiusX, (uint)this.RadiusY, (uint)this.RadiusZ }));
      Filter.SetKernelType(Mice.Utility.ITK.ITKEnumHelper.ConvertKernelEnum(this.kernel));
      //Fixed in this node
      Filter.SetForegroundValue(1);
      Filter.SetSafeBorder(this.sBorder);
      
      //Running
      var inputImageITK = new List<itk.simple.Image>();
      var resultImageITK = new List<itk.simple.Image>();
      var aborted = false;
      var numImages = inputImage.SizeT;
      // Each frame gets an equal share of the 100 progress units; with SizeT = 4 each frame is
      // worth 25.
      var percentPerImage = 100.0 / numImages;
      var curImageNo = 0;
      string exceptionMessage = null;

      // ITK do not yet support Time in image (v5.0). Flat 4D image in memory to 3D image list
      for (int t = 0; t < inputImage.SizeT; t++)
        inputImageITK.Add(inputImage.ToItkImage(t));

      // Loop on all 3D image in the list and run the ITK filter
      foreach (var itkImage in inputImageITK)
      {
        // The same Filter object serves every frame, and this thread waits for each worker to
        // finish, so frames run strictly one after another.
        Thread thread = new Thread(() =>
        {
          try
          {
            resultImageITK.Add(Filter.Execute(itkImage));
          }
          catch (Exception ex)
          {
            exceptionMessage = ex.Message;
          }
        });
        thread.Start();

        while (thread.IsAlive)
        {
          Thread.Sleep(20);
          // Progress is the finished frames plus the running frame's fraction: at frame index 2
          // with GetProgress at 0.5 and 25 per frame, this is 0.5*25 + 2*25 = 62.5.
          SetRunProgress(Filter.GetProgress() * percentPerImage + curImageNo * percentPerImage);
          // The aborted flag makes Abort be requested only once, even though polling continues
          // until the worker exits.
          if (Aborting && !aborted)
          {
            aborted = true;
            Filter.Abort();
          }
        }

        // After an abort the loop stops before exceptionMessage is checked, so an error from the
        // aborted frame is not rethrown.
        if (aborted)
        {
          break;
        }

        // Only the message of the worker's exception is carried over; its type and stack trace are
        // not.
        if (exceptionMessage != null)
          throw new Exception(exceptionMessage);

        curImageNo++;
      }

      // Convert the list of 3D image back to flat 4D image
      Image4DBool result = new Image4DBool();
      // When aborting, the empty Image4DBool created above is returned in place of any frame
      // results.
      if (!Aborting)
        result = Image4D.CopyVoxels(inputImage, resultImageITK);

      return result;
    }

  }
}
