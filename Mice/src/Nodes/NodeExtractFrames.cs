using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
	/// <summary>
	/// This node extracts frames from a time series producing a shorter time series or a single frame output image.
	/// </summary>
	internal class NodeExtractFrames : Node
	{
		/// <summary>
		/// The type of image to visualize
		/// </summary>
		[DisplayName("Image Type")]
		[Category("Data")]
		[Browsable(true)]
		[Description("The type of image to visualize.")]
		public ImageType IType
		{
			get
			{
				return this.iType;
			}
			set
			{
				this.iType = value;
				this.Invalidate();
				// Changing the type rebuilds all ports, so existing links of the old type are
				// dropped with them.
				this.UpdateIO();
			}
		}

		/// <summary>
		/// Selects the first time frame to be included in the output. Must be larger than zero and smaller than or equal to the end frame
		/// </summary>
		[DisplayName("Start Frame")]
		[Category("Extract Frames")]
		[Browsable(true)]
		[Description("Selects the first time frame to be included in the output. Must be larger than zero and smaller than or equal to the end frame")]
		public int Start
		{
			get
			{
				return this.startFrame;
			}
			set
			{
				// Frames are 1-based, so values below 1 become 1.
				if (value < 1)
				{
					this.startFrame = 1;
				}
				else
				{
                    this.startFrame = value;
				}
				this.Invalidate();
			}
		}

		/// <summary>
		/// Selects the final time frame to be included in the output. Must be larger or equal to the start frame. If its larger than the size of the time series, end frame will be set to the final frame of the input time series.
		/// </summary>
		[DisplayName("End Frame")]
		[Category("Extract Frames")]
		[Browsable(true)]
		[Description("Selects the final time frame to be included in the output. Must be larger or equal to the start frame. If its larger than the size of the time series, end frame will be set to the final frame of the input time series.")]
		public int End
		{
			get
			{
				return this.endFrame;
			}
			set
			{
				if (value < 1)
				{
					this.endFrame = 1;
				}
				else
				{
                    this.endFrame = value;
				}
				this.Invalidate();
			}
		}


		protected internal enum ImageType
		{
			Mask,
			Image,
			Complex
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeExtractFrames" /> class.
		/// </summary>
		public NodeExtractFrames()
		{
			this.Name = "Extract Frames";
			this.NodeVersion = "0.1";
			this.ToolTip = "Extracts frames from a time series to create a shorter time series or a single time frame (3D image).";

			this.UpdateIO();
		}


		private ImageType iType = ImageType.Image;

		private int startFrame = 1;
		private int endFrame = 1;

		private void UpdateIO()
		{
			this.RemoveAllIO();

			switch (this.iType)
			{
				case NodeExtractFrames.ImageType.Mask:
					{
						this.AddOutput<Image4DBool>("Out");
						this.AddInput<Image4DBool>("Time Series");
						break;
					}
				case NodeExtractFrames.ImageType.Image:
					{
						this.AddOutput<Image4DFloat>("Out");
						this.AddInput<Image4DFloat>("Time Series");
						break;
					}
				case NodeExtractFrames.ImageType.Complex:
					{
						this.AddOutput<Image4DComplex>("Out");
						this.AddInput<Image4DComplex>("Time Series");
						break;
					}
			}
			this.AddFieldInputs();
		}

		/// <summary>
		/// Evaluate the node.
		/// </summary>
		public override void Evaluate()
		{
			// Start and end are swapped rather than rejected, and the swap is kept in the stored
			// properties.
			if (this.startFrame > this.endFrame)
			{
				int swap = this.endFrame;
				this.endFrame = this.startFrame;
				this.startFrame = swap;
			}

			Image4D image = this.Inputs["Time Series"].GetValue<Image4D>();
            this.Outputs["Out"].SetValue(NodeExtractFrames.ExtractFrames(image, this.startFrame, this.endFrame));

			this.SetAllOutputsReady();
		}

		/// <summary>
		/// Extracts frames from a time series to create a shorter time series or a single time frame (3D image).
		/// </summary>
		/// <param name="image">The time series image</param>
		/// <param name="firstFrame">The first 1-based index to be included</param>
		/// <param name="lastFrame">The last 1-based index to be included</param>
		/// <returns>The extracted frames.</returns>
		public static T ExtractFrames<T>(T image, int firstFrame, int lastFrame) where T : Image4D
		{
			// check that we can create the output
			if (firstFrame > lastFrame)
			{
				throw new Exception("Start frame is larger than end frame.");
			}
			// Frames past the series are clamped to its last frame: with SizeT 10, Start 12 and
			// End 15 both become 10, giving one frame.
			if (image.SizeT < lastFrame)
			{
				lastFrame = image.SizeT;
			}
			if (image.SizeT < firstFrame)
			{
				firstFrame = image.SizeT;
			}

			// Inclusive range: frames 3..5 give outputLength 3 and zero-based start index 2.
			int outputLength = lastFrame - firstFrame + 1;
			int i0 = firstFrame - 1;

			// go through meta data to get the output values
			TimeSpan[] time = new TimeSpan[outputLength];
			MetaData meta = new MetaData(outputLength);
			for (int i = 0; i < outputLength; i++)
			{
				// Time offsets are rebased so the first extracted frame has offset zero.
				time[i] = image.TimeOffset[i0 + i] - image.TimeOffset[i0];
				meta[i] = image.Metadata[i0 + i].Clone();
			}

			// create the output image
			int ifirst = image.GetFirstIndexFrame(i0);
			Type type = image.GetType();
			// Exact type match is used, so a subclass of these image types falls through to the
			// exception.
			if (type == typeof(Image4DFloat)) // float image
			{
				Image4DFloat img = image as Image4DFloat;
				Image4DFloat outputImage = Image4DFloat.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, outputLength, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, meta, time);
				// copy the voxel data
				for (int i = 0; i < outputImage.Count; i++)
				{
					outputImage[i] = img[ifirst + i];
				}
				return outputImage as T;
			}
			else if (type == typeof(Image4DBool)) // bool image
			{
				Image4DBool img = image as Image4DBool;
				Image4DBool outputImage = Image4DBool.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, outputLength, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, meta, time);
				// copy the voxel data
				for (int i = 0; i < outputImage.Count; i++)
				{
					outputImage[i] = img[ifirst + i];
				}
				return outputImage as T;
			}
			else if (type == typeof(Image4DComplex)) // complex image
			{
				Image4DComplex img = image as Image4DComplex;
				Image4DComplex outputImage = Image4DComplex.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, outputLength, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, meta, time);
				// copy the voxel data
				for (int i = 0; i < outputImage.Count; i++)
				{
					outputImage[i] = img[ifirst + i];
				}
				return outputImage as T;
			}
			else if (type == typeof(Image4DVector3)) // vector3 image
			{
				Image4DVector3 img = image as Image4DVector3;
				Image4DVector3 outputImage = Image4DVector3.CreateEmpty(image.Name, image.SizeX, image.SizeY, image.SizeZ, outputLength, image.VoxelSizeX, image.VoxelSizeY, image.VoxelSizeZ, image.Position, image.Orientation, meta, time);
				// copy the voxel data
				for (int i = 0; i < outputImage.Count; i++)
				{
					outputImage[i] = img[ifirst + i];
				}
				return outputImage as T;
			}
			// no suitable output image was created so throw an exception
			throw new Exception("unknown image type: " + type.Name);
		}
	}
}
