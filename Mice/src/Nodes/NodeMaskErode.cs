/*
 * Erodes a 4D boolean mask with SimpleITK's BinaryErodeImageFilter, one time frame after another,
 * with the kernel shape and X, Y and Z radii taken from node properties. Evaluate feeds the "Mask"
 * input to ITKFilter and places the result on "Out". Each frame becomes a 3D ITK image processed
 * on a worker thread. The caller sleeps in 20 ms steps, updating progress and relaying aborts,
 * then rebuilds a 4D mask from the filtered frames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Mice.Types;
using Mice.Utility;

namespace Mice.Nodes
{
  class NodeMaskErode : Node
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
        // A negative value leaves the radius unchanged and does not invalidate the node; 0 is
        // stored normally.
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

    /// <summary>
    /// The defaults are set through the properties, so the same range rule applies to them.
    /// </summary>
    public NodeMaskErode()
    {
      this.Name = "Erode";
      this.NodeVersion = "0.1";
      this.ToolTip = "Erode a mask using binary morphology. Erosion takes the minimum of all the pixels identified by the structuring element (kernel) defined in the options.";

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
      // Since no radius can be negative, the sum is 0 only when all three are 0; radii 0,2,0 pass.
      if (this.radiusX + this.radiusY + this.radiusZ == 0)
        throw new Exception("The kernel needs to be at least one voxel in one direction.");


      //Create ITK filter
      var Filter = new itk.simple.BinaryErodeImageFilter();

      //User configurable
      Filter.SetKernelRadius(new itk.simple.VectorUInt32(new uint[] { (uint)this.RadiusX, (uint)this.RadiusY, (uint)this.RadiusZ }));
      Filter.SetKernelType(Mice.Utility.ITK.ITKEnumHelper.ConvertKernelEnum(this.kernel));
      //Fixed in this node
      Filter.SetBackgroundValue(0);
      Filter.SetForegroundValue(1);
      

      //Running
      var inputImageITK = new List<itk.simple.Image>();
      var resultImageITK = new List<itk.simple.Image>();
      var aborted = false;
      var numImages = inputImage.SizeT;
      // With SizeT = 2, each frame accounts for 50 progress units.
      var percentPerImage = 100.0 / numImages;
      var curImageNo = 0;
      string exceptionMessage = null;

      // ITK do not yet support Time in image (v5.0). Flat 4D image in memory to 3D image list
      for (int t = 0; t < inputImage.SizeT; t++)
        inputImageITK.Add(inputImage.ToItkImage(t));

      // Loop on all 3D image in the list and run the ITK filter
      foreach (var itkImage in inputImageITK)
      {
        // The caller waits for this thread before starting the next frame, so the single Filter
        // instance handles one frame at a time and results keep frame order.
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
          // Example: at frame index 1 with GetProgress at 0.8 and 50 per frame, the reported
          // progress is 0.8*50 + 1*50 = 90.
          SetRunProgress(Filter.GetProgress() * percentPerImage + curImageNo * percentPerImage);
          // Setting aborted ensures Abort is called only once while the worker winds down.
          if (Aborting && !aborted)
          {
            aborted = true;
            Filter.Abort();
          }
        }

        // Leaving here skips the exception check, so an error from the aborted frame is dropped.
        if (aborted)
        {
          break;
        }

        // Only the message survives; the worker's exception type and stack trace are lost.
        if (exceptionMessage != null)
          throw new Exception(exceptionMessage);

        curImageNo++;
      }

      // Convert the list of 3D image back to flat 4D image
      Image4DBool result = new Image4DBool();
      // On abort the empty Image4DBool is returned rather than the frames filtered so far.
      if (!Aborting)
        result = Image4D.CopyVoxels(inputImage, resultImageITK);

      return result;
    }

  }
}
