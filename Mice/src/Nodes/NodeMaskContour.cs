using System;
using System.Collections.Generic;
using System.Threading;
using Mice.Types;
using Mice.Utility;
using System.ComponentModel;

namespace Mice.Nodes
{
  /// <summary>
  /// Keeps only the border voxels of each mask object, either on whole 3D frames or slice by slice.
  /// </summary>
  class NodeMaskContour : Node
  {
    private bool fConnect;
    [DisplayName("Fully Connected")]
    [Category("Node")]
    [Browsable(true)]
    [Description("Sets whether the connected components are defined strictly by face connectivity or by face+edge+vertex connectivity. For objects that are 1 pixel wide, use FullyConnectedOn.")]
    public bool FConnect
    {
      get => this.fConnect;
      set
      {
        this.fConnect = value;
        this.Invalidate();
      }
    }

    private bool sw;
    [DisplayName("Slicewise")]
    [Category("Node")]
    [Browsable(true)]
    [Description("Perform the morphological operation on a slice-by-slice basis.")]
    public bool Sw
    {
      get => this.sw;
      set
      {
        this.sw = value;
        this.Invalidate();
      }
    }

    public NodeMaskContour()
    {

      this.Name = "Contour";
      this.NodeVersion = "0.1";
      this.ToolTip = "Labels the pixels on the border of the objects in a mask. Pixels on the contour is kept, pixels not on the border are set to FALSE.";

      this.AddOutput<Image4DBool>("Out");
      this.AddInput<Image4DBool>("Mask");


      //Default Value
      this.fConnect = false;

      //reference
      this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
    }

    public override void Evaluate()
    {
      this.Outputs["Out"].SetValue(ITKFilter(this.Inputs["Mask"].GetValue<Image4DBool>()));
      this.SetAllOutputsReady();

    }
    /// <summary>
    /// The slicewise branch writes into this empty clone slice by slice; voxels of slices never
    /// reached stay unset.
    /// </summary>
    private Image4DBool ITKFilter(Image4DBool input)
    {
      Image4DBool result = input.CloneEmpty();

      //Create ITK filter
      var Filter = new itk.simple.BinaryContourImageFilter();

      //Fixed in this node
      Filter.SetForegroundValue(1);
      Filter.SetBackgroundValue(0);

      //User configurable
      Filter.SetFullyConnected(this.fConnect);

      // Ful 3D
      if (!this.sw)
      {

        //Running
        var inputImageITK = new List<itk.simple.Image>();
        var resultImageITK = new List<itk.simple.Image>();
        var aborted = false;
        var numImages = input.SizeT;
        // With SizeT = 5 each frame covers 20 percent of the progress bar.
        var percentPerImage = 100.0 / numImages;
        var curImageNo = 0;
        string exceptionMessage = null;

        // ITK do not yet support Time in image (v5.0). Flat 4D image in memory to 3D image list
        for (int t = 0; t < input.SizeT; t++)
          inputImageITK.Add(input.ToItkImage(t));

        // Loop on all 3D image in the list and run the ITK filter
        foreach (var itkImage in inputImageITK)
        {
          // Same worker-thread pattern as the other nodes: the calling thread polls so it can
          // report progress and forward aborts.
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
            SetRunProgress(Filter.GetProgress() * percentPerImage + curImageNo * percentPerImage);
            if (Aborting && !aborted)
            {
              aborted = true;
              Filter.Abort();
            }
          }

          if (aborted)
          {
            break;
          }

          if (exceptionMessage != null)
            throw new Exception(exceptionMessage);

          curImageNo++;
        }

        // Convert the list of 3D image back to flat 4D image
        if (!Aborting)
          result = Image4D.CopyVoxels(input, resultImageITK);

        return result;
      }

      // Slicewise
      else
      {
        // The buffer is one frame of three slices and is set all true; each input slice is written
        // into the middle slice, so neighbouring slices come from the true
        // padding.
        var inputImageITKBuffer = Mice.Types.Image4DBool.CreateEmpty("Temp", input.SizeX, input.SizeY, 3, 1, input.VoxelSizeX, input.VoxelSizeY, input.VoxelSizeZ, input.Position, input.Orientation, input.Metadata, input.TimeOffset);
        
        //Init buffer to true
        for (int i = 0; i < inputImageITKBuffer.Count; i++)
          inputImageITKBuffer[i] = true;

        //Setup Progress
        SetMaxProgressSteps(input.SizeZ * input.SizeT);
        //Running

        //Loop over time

        for (int t = 0; t < input.SizeT; t++)
        {
          //Loop over Z
          for (int z = 0; z < input.SizeZ; z++)
          {
            var startIndexBuffer = input.GetFirstIndexFrame(t) + input.GetFirstIndexSlice(z);
            var stopIndexBuffer = startIndexBuffer + input.CountXY;


            //Copy input After 1 row of only true.
            for (int i = startIndexBuffer; i < stopIndexBuffer; i++)
            {
              // Example: with CountXY = 100 the slice is written to buffer indices 100 to 199.
              inputImageITKBuffer[i - startIndexBuffer + inputImageITKBuffer.CountXY] = input[i];
            }

            //ITK once
            var inputImageITK = inputImageITKBuffer.ToItkImage();

            // A new flag for each slice means Abort may be called again for the next slice.
            var aborted = false;
            Thread thread = new Thread(() =>
            {
              try
              {
                // The converted buffer variable is replaced by the filter output; if Execute
                // throws, it keeps the unfiltered input.
                inputImageITK = Filter.Execute(inputImageITK);
              }
              catch
              { }

            });
            thread.Start();

            while (thread.IsAlive)
            {
              Thread.Sleep(20);
              if (Aborting && !aborted)
              {
                aborted = true;
                Filter.Abort();
              }
            }
            // This break leaves only the z loop; the outer t loop continues, and the check inside
            // the loop breaks on every remaining frame.
            if (Aborting) { break; } //Never do this in a multithread (parallel) loop!

            // Convert the list of 3D image back to flat 4D image
            var resultBuffer = Image4D.CopyVoxels(input, inputImageITK);

            //Copy images 2..N-1
            for (int i = startIndexBuffer; i < stopIndexBuffer; i++)
            {
              // The middle slice is read back so the filtered slice lands at its original
              // position in the result.
              result[i] = resultBuffer[i - startIndexBuffer + inputImageITKBuffer.CountXY];
            }

            if (Aborting) { break; } //Never do this in a multithread (parallel) loop!


            //Progress step
            ProgressStep();

          }
        }

        return result;
      }
    }
  }
}
