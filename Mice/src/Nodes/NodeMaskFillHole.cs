using System;
using System.Collections.Generic;
using System.Threading;
using Mice.Types;
using Mice.Utility;
using System.ComponentModel;

namespace Mice.Nodes
{
  /// <summary>
  /// Fills holes that are not connected to the mask boundary; slicewise by default, otherwise per
  /// 3D frame.
  /// </summary>
  class NodeMaskFillHole : Node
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

    /// <summary>
    /// Slicewise starts on here, unlike the contour node, where it starts off.
    /// </summary>
    private bool sw = true;
    [DisplayName("Slicewise")]
    [Category("Node")]
    [Browsable(true)]
    [Description("Perform the fill hole operation slice by slice.")]
    public bool Sw
    {
      get => this.sw;
      set
      {
        this.sw = value;
        this.Invalidate();
      }
    }

    public NodeMaskFillHole()
    {

      this.Name = "Fill Hole";
      this.NodeVersion = "0.1";
      this.ToolTip = "Remove holes not connected to the boundary of the mask." +
       "<br><br><b>Note:</b> <i>Geodesic morphology and the Fillhole algorithm is described in Chapter 6 of Pierre Soille's book 'Morphological Image Analysis: Principles and Applications', Second Edition, Springer, 2003.</i>";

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
    private Image4DBool ITKFilter(Image4DBool input)
    {


      // In the 3D branch an aborted run returns this empty image.
      Image4DBool result = new Image4DBool();
      // If not slicewise, then full 3D.
      if (!sw)
      {
        //Create ITK filter
        var Filter = new itk.simple.BinaryFillholeImageFilter();

        //Fixed in this node

        Filter.SetForegroundValue(1);

        //User configurable
        Filter.SetFullyConnected(this.fConnect);

        //Running
        var inputImageITK = new List<itk.simple.Image>();
        var resultImageITK = new List<itk.simple.Image>();
        var aborted = false;
        var numImages = input.SizeT;
        // With SizeT = 10 each frame covers 10 percent of the progress bar.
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

          // Only the message is kept; the type and stack of the worker exception are lost.
          if (exceptionMessage != null)
            throw new Exception(exceptionMessage);

          curImageNo++;
        }

        // Convert the list of 3D image back to flat 4D image

        if (!Aborting)
          result = Image4D.CopyVoxels(input, resultImageITK);

        return result;
      }
      else
      {
        // Slicewise

        result = input.CloneEmpty();

        //Create ITK filter
        var Filter = new itk.simple.BinaryFillholeImageFilter();

        //Fixed in this node
        Filter.SetForegroundValue(1);

        //User configurable
        Filter.SetFullyConnected(this.fConnect);

        // The buffer is one frame of three slices and is set all true; each input slice is written
        // into the middle slice, so neighbouring voxels come from the true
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
              // Example: with CountXY = 64 the slice is written to buffer indices 64 to 127.
              inputImageITKBuffer[i - startIndexBuffer + inputImageITKBuffer.CountXY] = input[i];
            }

            //ITK once
            var inputImageITK = inputImageITKBuffer.ToItkImage();

            var aborted = false;
            Thread thread = new Thread(() =>
            {
              try
              {
                // If Execute throws, the buffer image is left unfiltered and is copied out as it
                // is.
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
              // Reads back with the same offset used when writing the slice into the
              // buffer.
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
