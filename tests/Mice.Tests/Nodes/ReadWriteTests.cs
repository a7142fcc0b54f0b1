using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Numerics;
using BitMiracle.LibTiff.Classic;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.Dicom;
using Mice.Utility.Settings;
using OfficeOpenXml;
using Xunit;
using static Mice.Tests.Rig;
using Vector3 = Mice.LinearAlgebra.Vector3;

namespace Mice.Tests.Nodes
{
	// What an exporter writes, the matching reader brings back; files of other programs are read.
	public class ReadWriteTests : IDisposable
	{
		readonly string dir = Kit.TempFolder();

		public void Dispose() { Directory.Delete(dir, true); }

		string Sub(string name) => Path.Combine(dir, name);

		static Image4DFloat Volume(string name)
		{
			Image4DFloat image = Image4DFloat.CreateEmpty(name, 5, 4, 3, 2, 0.5, 0.75, 2, new Vector3(-10, 20, 5), Matrix3.Identity);
			for (int i = 0; i < image.Count; i++)
				image[i] = i * 0.5f - 7;
			image.Metadata.AddAll("PatientID", "P7");
			image.Metadata.AddAll("EchoTime", 30.0);
			return image;
		}

		static void SameGrid(Image4D expected, Image4D actual)
		{
			Assert.Equal(expected.Size, actual.Size);
			Assert.Equal(expected.SizeT, actual.SizeT);
			Assert.Equal(expected.VoxelSize, actual.VoxelSize);
			Assert.Equal(expected.Position, actual.Position);
		}

		static Image4D ReadMhd(string file)
		{
			NodeReadMHD read = new NodeReadMHD();
			read.SetOutputType(file);
			read.File = file;
			read.Evaluate();
			return (Image4D)NodeIO.GetRawValue(read.Outputs["Image"]);
		}

		static string[] Cells(DataTable table, string column) => table.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();

		[Fact]
		public void EveryWriterIsReadBackByItsReader()
		{
			Image4DFloat volume = Volume("Vol");

			// MHD: float with its metadata, and the mask, complex and vector kinds.
			NodeExportMHDFloat mhd = new NodeExportMHDFloat() { OutPath = Sub("mhd"), Metadata = true };
			Feed(mhd, "In", volume);
			mhd.Evaluate();
			Image4DFloat back = (Image4DFloat)ReadMhd(Directory.GetFiles(Sub("mhd"), "*.mhd").Single());
			SameGrid(volume, back);
			Assert.Equal(volume.GetArray(), back.GetArray());
			Assert.Equal("P7", back.Metadata.PatientID);
			// A yes/no value of the metadata comes back too.
			Image4DFloat flagged = Volume("Flag");
			flagged.Metadata.AddAll("Contrast", true);
			NodeExportMHDFloat flag = new NodeExportMHDFloat() { OutPath = Sub("flag"), Metadata = true };
			Feed(flag, "In", flagged);
			flag.Evaluate();
			Assert.True(ReadMhd(Directory.GetFiles(Sub("flag"), "*.mhd").Single()).Metadata.GetValue<bool>("Contrast"));
			Image4DBool mask = Mask(volume, (x, y, z) => x > y);
			Image4DComplex complex = Image4DComplex.CloneEmpty(volume, "C");
			complex[7] = new Complex(1.5, -2);
			Image4DVector3 field = Image4DVector3.CloneEmpty(volume, "V");
			field[9] = new Vector3(1, -2, 3);
			foreach (var pair in new (AbstractNodeExport node, object image)[] { (new NodeExportMHDBool(), mask), (new NodeExportMHDComplex(), complex), (new NodeExportMHDVector3(), field) })
			{
				pair.node.OutPath = Sub(pair.node.GetType().Name);
				Feed(pair.node, "In", pair.image);
				pair.node.Evaluate();
				Image4D read = ReadMhd(Directory.GetFiles(pair.node.OutPath, "*.mhd").Single());
				Assert.IsType(pair.image.GetType(), read);
				SameGrid((Image4D)pair.image, read);
			}
			Assert.True(((Image4DBool)ReadMhd(Directory.GetFiles(Sub("NodeExportMHDBool"), "*.mhd").Single()))[3, 1, 2]);
			Assert.Equal(new Complex(1.5, -2), ((Image4DComplex)ReadMhd(Directory.GetFiles(Sub("NodeExportMHDComplex"), "*.mhd").Single()))[7]);
			Assert.Equal(new Vector3(1, -2, 3), ((Image4DVector3)ReadMhd(Directory.GetFiles(Sub("NodeExportMHDVector3"), "*.mhd").Single()))[9]);

			// NIfTI (gzip) with its JSON side file, a 4-D and a 3-D image.
			NodeExportNIfTI nifti = new NodeExportNIfTI() { OutPath = Sub("nii"), Metadata = true, Compress = true };
			Feed(nifti, "In", volume);
			Feed(nifti, "In", volume.Clone3D("Vol3"));
			nifti.Evaluate();
			NodeReadNifti readNifti = new NodeReadNifti() { File = Path.Combine(Sub("nii"), "Image Vol.nii.gz") };
			readNifti.Evaluate();
			Image4DFloat nii = Out<Image4DFloat>(readNifti, "Image");
			SameGrid(volume, nii);
			Assert.Equal(volume.GetArray(), nii.GetArray());
			Assert.Equal("P7", nii.Metadata.PatientID);
			Assert.Equal(30.0, nii.Metadata.GetValue<double>("EchoTime", 1));
			readNifti.File = Path.Combine(Sub("nii"), "Image Vol3.nii.gz");
			readNifti.Evaluate();
			Assert.Equal(1, Out<Image4DFloat>(readNifti, "Image").SizeT);
			// A whole number past the 32-bit range is written to the JSON side file and read back.
			NodeExportNIfTI counted = new NodeExportNIfTI() { OutPath = Sub("nii"), Metadata = true };
			Feed(counted, "In", volume.Clone3D("Big").Also(i => i.Metadata.AddAll("Voxels", 3e9)));
			counted.Evaluate();
			readNifti.File = Path.Combine(Sub("nii"), "Image Big.nii");
			readNifti.Evaluate();
			Assert.Equal(3e9, Out<Image4DFloat>(readNifti, "Image").Metadata.GetValue<double>("Voxels", 0));
			// A group whose name has a space keeps that name.
			Feed(counted, "In", volume.Clone3D("Group").Also(i => i.Metadata[0].Add("Scanner info").Add("Field", 3.0)));
			counted.Evaluate();
			readNifti.File = Path.Combine(Sub("nii"), "Image Group.nii");
			readNifti.Evaluate();
			Assert.Equal(3.0, Out<Image4DFloat>(readNifti, "Image").Metadata.GetValue<double>("Scanner info.Field", 0));

			// PNG, windowed to the full range of the image, read back through GDI+.
			NodeExportBitmap png = new NodeExportBitmap() { OutPath = Sub("png"), Format = NodeExportBitmap.ExportImageFormat.Png };
			Feed(png, "In", Image(4, 3, 1, 1, (x, y, z, t) => 20 * x + 60 * y));
			png.Evaluate();
			NodeReadImage readPng = new NodeReadImage() { File = Path.Combine(Sub("png"), "Image img S1 T1.png") };
			readPng.Evaluate();
			Assert.Equal(new float[] { 0, 28, 56, 85, 85, 113, 141, 170, 170, 198, 226, 255 }, Out<Image4DFloat>(readPng, "G").GetArray());

			// CSV and Excel of a table.
			DataCollection table = new DataCollection() { Name = "Stats" };
			table.NewDataTable("Stats", new List<string> { "Name", "Mean" });
			table.AddRow(new[] { "a", "1.5" });
			table.AddRow(new[] { "b", "-2" });
			NodeExportCSV csv = new NodeExportCSV() { OutPath = Sub("csv") };
			Feed(csv, "In", table);
			csv.Evaluate();
			NodeReadCSV readCsv = new NodeReadCSV() { File = Path.Combine(Sub("csv"), "Stats.csv"), FLCN = true };
			readCsv.Evaluate();
			Assert.Equal(new[] { "1.5", "-2" }, Cells(Out<DataCollection>(readCsv, "Data").Data, "Mean"));
			// The table's checksum is the same under a comma decimal culture.
			string checksum = table.GetChecksum();
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				Assert.Equal(checksum, table.GetChecksum());
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
			// Voxels as CSV rows: two images side by side in one file, only inside the mask.
			NodeExportImageCSV voxels = new NodeExportImageCSV() { OutPath = Sub("vcsv"), SF = true };
			Image4DFloat second = Image(4, 3, 1, 1, (x, y, z, t) => -x);
			Feed(voxels, "In", Image(4, 3, 1, 1, (x, y, z, t) => 20 * x + 60 * y).Also(i => i.Name = "first"));
			Feed(voxels, "In", second.Also(i => i.Name = "second"));
			Feed(voxels, "Mask", Mask(second, (x, y, z) => y == 1));
			voxels.Evaluate();
			NodeReadCSV readVoxels = new NodeReadCSV() { File = Directory.GetFiles(Sub("vcsv")).Single(), FLCN = true };
			readVoxels.Evaluate();
			DataTable voxelTable = Out<DataCollection>(readVoxels, "Data").Data;
			Assert.Equal(new[] { "60", "80", "100", "120" }, Cells(voxelTable, "first Value"));
			Assert.Equal(new[] { "0", "-1", "-2", "-3" }, Cells(voxelTable, "second Value"));
			NodeExportExcel excel = new NodeExportExcel() { OutPath = Sub("xlsx") };
			Feed(excel, "In", table);
			excel.Evaluate();
			using (ExcelPackage package = new ExcelPackage(new FileInfo(Path.Combine(Sub("xlsx"), "Stats.xlsx"))))
			{
				ExcelWorksheet sheet = package.Workbook.Worksheets["Stats"];
				Assert.Equal("Mean", sheet.Cells[1, 2].Value);
				Assert.Equal("b", sheet.Cells[3, 1].Value);
				Assert.Equal("-2", sheet.Cells[3, 2].Value);
			}

			// MAT (level 5) read by the MAT (XPS) reader: the matrix has rows y, columns x.
			NodeExportMATFloat mat = new NodeExportMATFloat() { OutPath = Sub("mat") };
			Feed(mat, "In", Image(3, 2, 1, 1, (x, y, z, t) => x + 10 * y).Also(i => i.SetPosition(1, 2, 3)));
			mat.Evaluate();
			NodeReadXPS readMat = new NodeReadXPS() { File = Path.Combine(Sub("mat"), "Image img.mat") };
			readMat.Evaluate();
			DataTable matTable = Out<DataCollection>(readMat, "Data").Data;
			Assert.Equal(new[] { "1", "2", "3" }, new[] { "Position_x", "Position_y", "Position_z" }.Select(c => matTable.Rows[0][c].ToString()));
			Assert.Equal(new[] { "1", "11" }, Cells(matTable, "Voxels_y").Take(2));
			Image4DFloat slice = Image(3, 2, 1, 1, (x, y, z, t) => 0).Also(i => i.SetVoxelSize(0.5, 1, 1));
			Image4DBool maskSlice = Mask(slice, (x, y, z) => x == 2);
			Image4DComplex complexSlice = Image4DComplex.CloneEmpty(slice, "C").Also(c => c[1] = new Complex(4, -1));
			Image4DVector3 fieldSlice = Image4DVector3.CloneEmpty(slice, "V").Also(v => v[1] = new Vector3(5, 6, 7));
			foreach (var pair in new (AbstractNodeExport node, object image, string column, string value)[] { (new NodeExportMATBool(), maskSlice, "Voxels_z", "1"), (new NodeExportMATComplex(), complexSlice, "VoxelsIm_y", "-1"), (new NodeExportMATVector3(), fieldSlice, "VoxelsZ_y", "7") })
			{
				pair.node.OutPath = Sub(pair.node.GetType().Name);
				Feed(pair.node, "In", pair.image);
				pair.node.Evaluate();
				NodeReadXPS read = new NodeReadXPS() { File = Directory.GetFiles(pair.node.OutPath).Single() };
				read.Evaluate();
				DataTable readTable = Out<DataCollection>(read, "Data").Data;
				Assert.Equal("0.5", readTable.Rows[0]["VoxelSize_x"].ToString());
				Assert.Equal(pair.value, readTable.Rows[0][pair.column].ToString());
			}

			// RTDOSE through DICOM and the folder reader (16-bit scaled).
			Image4DFloat dose = Image4DFloat.CreateEmpty("Dose", 5, 4, 3, 1, 2, 2, 3, new Vector3(-4, -4, 0), Matrix3.Identity);
			for (int i = 0; i < dose.Count; i++)
				dose[i] = i * 0.25f;
			NodeExportDICOM rtdose = new NodeExportDICOM() { OutPath = Sub("rd"), Modality = DicomProcessor.DicomExportModality.RTDOSE, OR = true };
			Feed(rtdose, "In", dose);
			rtdose.Evaluate();
			NodeReadDicomFolder readDose = new NodeReadDicomFolder() { Folder = Path.Combine(Sub("rd"), "Dose") };
			readDose.Evaluate();
			Image4DFloat doseBack = Out<Image4DFloat>(readDose, "File");
			SameGrid(dose, doseBack);
			Assert.Equal(dose[1, 2, 1], doseBack[1, 2, 1], 3);
			Assert.Equal(dose[4, 3, 2], doseBack[4, 3, 2], 3);

			// A PDF report with text, an image and a table, written into a folder it makes.
			NodeExportPDF pdf = new NodeExportPDF() { OutPath = Path.Combine(Sub("reports"), "pdf"), Text = "Report text" };
			Feed(pdf, "Images", volume);
			Feed(pdf, "Tables", table);
			pdf.Evaluate();
			byte[] report = File.ReadAllBytes(Path.Combine(Sub("reports"), "pdf", "report.pdf"));
			Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(report, 0, 4));
			Assert.Contains("/Image", System.Text.Encoding.ASCII.GetString(report));
		}

		static void WriteTiff(string file, int width, int height, int samples, int bits, IEnumerable<byte[]> pages, string description = null, int tile = 0)
		{
			using (Tiff tif = Tiff.Open(file, "w"))
				foreach (byte[] page in pages)
				{
					tif.SetField(TiffTag.IMAGEWIDTH, width);
					tif.SetField(TiffTag.IMAGELENGTH, height);
					tif.SetField(TiffTag.BITSPERSAMPLE, bits);
					tif.SetField(TiffTag.SAMPLESPERPIXEL, samples);
					tif.SetField(TiffTag.PHOTOMETRIC, samples == 3 ? Photometric.RGB : Photometric.MINISBLACK);
					tif.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
					tif.SetField(TiffTag.COMPRESSION, Compression.LZW);
					if (description != null)
						tif.SetField(TiffTag.IMAGEDESCRIPTION, description);
					description = null;
					if (tile == 0)
					{
						tif.SetField(TiffTag.ROWSPERSTRIP, height);
						tif.WriteEncodedStrip(0, page, page.Length);
					}
					else
					{
						tif.SetField(TiffTag.TILEWIDTH, tile);
						tif.SetField(TiffTag.TILELENGTH, tile);
						int size = tile * tile * samples;
						for (int t = 0; t * size < page.Length; t++)
							tif.WriteEncodedTile(t, page.Skip(t * size).Take(size).ToArray(), size);
					}
					tif.WriteDirectory();
				}
		}

		[Fact]
		public void FilesOfOtherProgramsAreRead()
		{
			// NRRD: header, blank line, raw little-endian floats.
			string nrrd = Sub("v.nrrd");
			using (BinaryWriter w = new BinaryWriter(File.Create(nrrd)))
			{
				w.Write(System.Text.Encoding.ASCII.GetBytes("NRRD0004\ntype: float\ndimension: 3\nsizes: 3 2 2\nspace directions: (0.5,0,0) (0,0.75,0) (0,0,2)\nspace origin: (-10,20,5)\nendian: little\nencoding: raw\n\n"));
				for (int i = 0; i < 12; i++)
					w.Write(i * 1.5f);
			}
			NodeReadNrrd readNrrd = new NodeReadNrrd() { HeaderOut = true };
			readNrrd.SetOutputType(Mice.Utility.Nrrd.NrrdFile.Open(nrrd, false));
			readNrrd.File = nrrd;
			readNrrd.Evaluate();
			Image4DFloat n = Out<Image4DFloat>(readNrrd, "C1");
			Assert.Equal(new[] { 3, 2, 2 }, n.Size);
			Assert.Equal(new Vector3(0.5, 0.75, 2), n.VoxelSize);
			Assert.Equal(new Vector3(-10, 20, 5), n.Position);
			Assert.Equal(16.5f, n[2, 1, 1]);
			Assert.Equal("float", Out<DataCollection>(readNrrd, "Header").Data.Rows[0]["type"]);

			// OME-TIFF: two uint16 channels as two pages of one file.
			WriteTiff(Sub("cells.ome.tif"), 4, 3, 1, 16, Enumerable.Range(0, 2).Select(c => Enumerable.Range(0, 12).SelectMany(i => BitConverter.GetBytes((ushort)(i + 100 * c))).ToArray()),
				"<OME xmlns=\"http://www.openmicroscopy.org/Schemas/OME/2016-06\"><Image ID=\"Image:0\" Name=\"cells\"><Pixels ID=\"Pixels:0\" DimensionOrder=\"XYZCT\" Type=\"uint16\" SizeX=\"4\" SizeY=\"3\" SizeZ=\"1\" SizeC=\"2\" SizeT=\"1\">" +
				"<Channel ID=\"Channel:0:0\" SamplesPerPixel=\"1\"/><Channel ID=\"Channel:0:1\" SamplesPerPixel=\"1\"/>" +
				"<TiffData FirstC=\"0\" IFD=\"0\"><UUID FileName=\"cells.ome.tif\">urn:uuid:1</UUID></TiffData><TiffData FirstC=\"1\" IFD=\"1\"><UUID FileName=\"cells.ome.tif\">urn:uuid:1</UUID></TiffData></Pixels></Image></OME>");
			NodeReadOmeTiff ome = new NodeReadOmeTiff() { File = Sub("cells.ome.tif") };
			Assert.Equal(new[] { "Channel:0:0 cells", "Channel:0:1 cells" }, ome.Outputs.Keys);
			ome.Evaluate();
			Assert.Equal(6, Out<Image4DFloat>(ome, "Channel:0:0 cells")[2, 1]);
			Assert.Equal(106, Out<Image4DFloat>(ome, "Channel:0:1 cells")[2, 1]);

			// ORA: an XML description with a rescale around an MHD image.
			NodeExportMHDFloat mhd = new NodeExportMHDFloat() { OutPath = Sub("ora"), ImagePrefix = "" };
			Feed(mhd, "In", Image(3, 2, 1, 1, (x, y, z, t) => x + 10 * y));
			mhd.Evaluate();
			File.WriteAllText(Sub("ora/ct.xml"), "<ora><volume_meta_info><image_intensity><rescale_intercept>-1000</rescale_intercept><rescale_slope>2</rescale_slope><rescale_descriptor>CT</rescale_descriptor></image_intensity>" +
				"<basic><direction>1,0,0,0,1,0,0,0,1</direction><origin>1,2,3</origin><spacing>0.5,0.5,1</spacing><size>3,2,1</size><mhd_file>img.mhd</mhd_file></basic></volume_meta_info></ora>");
			NodeReadORA ora = new NodeReadORA();
			ora.SetOutputType(Sub("ora/ct.xml"));
			ora.File = Sub("ora/ct.xml");
			ora.Evaluate();
			Image4DFloat ct = Out<Image4DFloat>(ora, "CT");
			Assert.Equal(new Vector3(1, 2, 3), ct.Position);
			Assert.Equal(-1000 + 2 * 12, ct[2, 1]);

			// MHD of another program: four frames kept as channels of 16-bit voxels, interleaved per voxel.
			File.WriteAllText(Sub("frames.mhd"), "ObjectType = Image\nNDims = 3\nDimSize = 2 1 1\nElementNumberOfChannels = 4\nElementType = MET_SHORT\nElementDataFile = frames.raw\n");
			File.WriteAllBytes(Sub("frames.raw"), new short[] { 0, 1, 2, 3, 10, 11, 12, 13 }.SelectMany(BitConverter.GetBytes).ToArray());
			Image4DFloat frames = (Image4DFloat)ReadMhd(Sub("frames.mhd"));
			Assert.Equal(4, frames.SizeT);
			Assert.Equal(new float[] { 0, 10, 1, 11, 2, 12, 3, 13 }, frames.GetArray());

			// An NDP.view annotation in micrometres becomes a structure in millimetres.
			File.WriteAllText(Sub("a.ndpa"), "<annotations><ndpviewstate id=\"1\"><title>Tumour</title><coordformat>micrometers</coordformat><annotation type=\"freehand\"><pointlist>" +
				"<point><x>0</x><y>0</y></point><point><x>2000</x><y>0</y></point><point><x>2000</x><y>1000</y></point><point><x>0</x><y>1000</y></point></pointlist></annotation></ndpviewstate></annotations>");
			NodeReadROI roi = new NodeReadROI() { File = Sub("a.ndpa") };
			roi.Evaluate();
			RTStruct tumour = Out<RTStructCollection>(roi, "Struct").RTStructs.Single();
			Assert.Equal("Tumour", tumour.ROIName);
			Assert.Equal(new Vector3(2, 1, 0), tumour.GetAllPoints()[2]);
			Assert.Equal(2, tumour.ContourSeqs[0].Polygons[0].Area, 9);

			// A tiled RGB TIFF through OpenSlide: four 16-pixel tiles of different colour.
			WriteTiff(Sub("slide.tif"), 32, 32, 3, 8, new[] { Enumerable.Range(0, 4).SelectMany(t => Enumerable.Range(0, 256).SelectMany(p => new[] { (byte)(t % 2 * 100 + 10), (byte)(t / 2 * 100 + 20), (byte)30 })).ToArray() }, tile: 16);
			NodeReadOpenSlide slide = new NodeReadOpenSlide() { File = Sub("slide.tif"), Level = 0 };
			slide.Evaluate();
			Image4DFloat red = Out<Image4DFloat>(slide, "R");
			Assert.Equal(new[] { 32, 32, 1 }, red.Size);
			Assert.Equal(110, red[20, 3]);
			Assert.Equal(120, Out<Image4DFloat>(slide, "G")[3, 20]);
			Assert.Equal(30, Out<Image4DFloat>(slide, "B")[31, 31]);
		}

		[Fact]
		public void ImagesTablesAndTagsGoToADatabaseAndComeBack()
		{
			DataConnectionManager stored = ConnectionSettings.ConnectionManager;
			try
			{
				DataConnection connection = new DataConnection("k2", "", Sub("k2.sqlite"));
				new DataManagerMice(connection).CreateDB();
				ConnectionSettings.ConnectionManager = new DataConnectionManager();
				ConnectionSettings.ConnectionManager.AddConnection(connection);

				// Derived from a DICOM series, so it carries the patient and study the database files it under.
				Image4DFloat volume = Volume("Vol").Clone3D("Derived");
				volume.Metadata.Add("StudyDate", "20200102");
				NodeExportDB export = new NodeExportDB() { Connection = "k2" };
				Feed(export, "Images", volume);
				export.Evaluate();
				DataManager db = connection.GetManager();
				DataRow series = db.GetSeries().Rows.Cast<DataRow>().Single();
				Assert.Equal("Derived", series["SeriesName"].ToString());

				NodeReadDicomDB read = new NodeReadDicomDB() { Connection = "k2", SeriesID = int.Parse(series["SeriesID"].ToString()), MiceType = "Image4DFloat" };
				read.Evaluate();
				Image4DFloat back = Out<Image4DFloat>(read, "Image");
				SameGrid(volume, back);
				Assert.Equal(volume.GetArray(), back.GetArray());
				Assert.Equal("k2", back.Metadata.GetValue<string>("MICEDatabaseInfo.DatabaseName"));

				// A table linked to the image, and a number stored as a tag of its series.
				DataCollection table = new DataCollection() { Name = "Volumes" };
				table.NewDataTable("Volumes", new List<string> { "Region", "cc" });
				table.AddRow(new[] { "Liver", "1.25" });
				table.AddRow(new[] { "Spleen", "none" });
				NodeExportDBData data = new NodeExportDBData();
				Feed(data, "Data", table);
				Link(read, "Image", data, "Images");
				data.Evaluate();
				DataRow dataSeries = db.GetSeries().Rows.Cast<DataRow>().Single(r => r["MiceType"].ToString() == "DataCollection");
				NodeReadDicomDB readData = new NodeReadDicomDB() { Connection = "k2", SeriesID = int.Parse(dataSeries["SeriesID"].ToString()), MiceType = "DataCollection" };
				readData.Evaluate();
				Assert.Equal("1.25", Out<DataCollection>(readData, "Data").Data.Rows[0]["cc"].ToString());
				// A last cell ending in letters of the stored separator comes back whole, with the cell before it.
				Assert.Equal(new object[] { "Spleen", "none" }, Out<DataCollection>(readData, "Data").Data.Rows[1].ItemArray);

				MiceProcess process = new MiceProcess() { Name = "Measure" };
				NodeExportTagDB tag = new NodeExportTagDB() { TagName = "Liver cc", Parent = process };
				Feed(tag, "Value", 1.25);
				Link(read, "Image", tag, "Reference");
				tag.Evaluate();
				Assert.Contains(db.GetSeriesTags(read.SeriesID).Rows.Cast<DataRow>(), r => r.ItemArray.Any(v => v.ToString() == "Liver cc") && r.ItemArray.Any(v => v.ToString() == "1.25"));
				Assert.Contains("already exist", Assert.Throws<Exception>(() => tag.Evaluate()).Message);
				// A tag or link the database refuses to store is an error, not a success.
				db.OpenConnection();
				((DataManagerMice)db).NonQuery("DROP TABLE TagValues");
				((DataManagerMice)db).NonQuery("DROP TABLE SeriesLinks");
				tag.TagName = "Spleen cc";
				Assert.Contains("Could not store tag value", Assert.Throws<Exception>(() => tag.Evaluate()).Message);
				Assert.Contains("Could not link", Assert.Throws<Exception>(() => db.AddLink("1", "2")).Message);
			}
			finally
			{
				ConnectionSettings.ConnectionManager = stored;
			}
		}

		[Fact]
		public void WritersAndReadersKeepTheirRules()
		{
			// CSV: appending adds rows without a header; two tables of one name in one run are refused.
			DataCollection table = new DataCollection() { Name = "T" };
			table.NewDataTable("T", new List<string> { "A" });
			table.AddRow(new[] { "1" });
			NodeExportCSV csv = new NodeExportCSV() { OutPath = Sub("csv") };
			Feed(csv, "In", table);
			csv.Evaluate();
			csv.App = true;
			csv.Evaluate();
			Assert.Equal(new[] { "A", "1", "1" }, File.ReadAllLines(Path.Combine(Sub("csv"), "T.csv")));
			Feed(csv, "In", table);
			Assert.Contains("Duplicate file names", Assert.Throws<Exception>(() => csv.Evaluate()).Message);

			// Bitmaps: one file per slice and frame in the chosen format; a prefix is required.
			NodeExportBitmap bitmap = new NodeExportBitmap() { OutPath = Sub("gif"), Format = NodeExportBitmap.ExportImageFormat.Gif };
			Feed(bitmap, "In", Image(4, 4, 2, 2, (x, y, z, t) => x));
			bitmap.Evaluate();
			Assert.Equal(4, Directory.GetFiles(Sub("gif"), "*.gif").Length);
			NodeReadImage gif = new NodeReadImage() { File = Path.Combine(Sub("gif"), "Image img S2 T2.gif"), VR = true };
			gif.Evaluate();
			Assert.Equal(1, Out<Image4DFloat>(gif, "R")[3, 1], 1);
			Assert.Equal(0, Out<Image4DFloat>(gif, "R")[0, 1], 1);
			bitmap.ImagePrefix = " ";
			Assert.Contains("image prefix", Assert.Throws<Exception>(() => bitmap.Evaluate()).Message);

			// MAT file names must be MATLAB names.
			NodeExportMATFloat mat = new NodeExportMATFloat() { OutPath = Sub("mat"), ImagePrefix = "1st" };
			Feed(mat, "In", Image(2, 2, 1, 1, (x, y, z, t) => 0));
			Assert.Contains("not allowed to start with digit", Assert.Throws<Exception>(() => mat.Evaluate()).Message);
			mat.ImagePrefix = "a.b";
			Assert.Contains("character not allowed", Assert.Throws<Exception>(() => mat.Evaluate()).Message);

			// Readers refuse what they cannot read.
			File.WriteAllText(Sub("i.nrrd"), "NRRD0004\ntype: int\ndimension: 3\nsizes: 1 1 1\nspace directions: (1,0,0) (0,1,0) (0,0,1)\nspace origin: (0,0,0)\nencoding: raw\n\n");
			Assert.Contains("Only float and double", Assert.Throws<Exception>(() => Mice.Utility.Nrrd.NrrdFile.Open(Sub("i.nrrd"), false)).Message);
			File.WriteAllText(Sub("s.nrrd"), "NRRD0004\ntype: float\ndimension: 3\nsizes: 2 2 2\nspace directions: (1,0,0) (0,1,0) (0,0,1)\nspace origin: (0,0,0)\nencoding: raw\n\nabcd");
			NodeReadNrrd nrrd = new NodeReadNrrd();
			nrrd.SetOutputType(Mice.Utility.Nrrd.NrrdFile.Open(Sub("s.nrrd"), false));
			nrrd.File = Sub("s.nrrd");
			Assert.Contains("smaller than the sizes", Assert.Throws<Exception>(() => nrrd.Evaluate()).Message);
			File.WriteAllText(Sub("a.xml"), "<annotations/>");
			Assert.Contains("not supported", Assert.Throws<Exception>(() => new NodeReadROI() { File = Sub("a.xml") }.Evaluate()).Message);
			File.WriteAllText(Sub("b.ndpa"), "<annotations><ndpviewstate><title>X</title><coordformat>inches</coordformat></ndpviewstate></annotations>");
			Assert.Contains("unknown coordformat: inches", Assert.Throws<Exception>(() => new NodeReadROI() { File = Sub("b.ndpa") }.Evaluate()).Message);
			Directory.CreateDirectory(Sub("empty"));
			Assert.Contains("No files to read", Assert.Throws<Exception>(() => new NodeReadDicomFolder() { Folder = Sub("empty") }.Evaluate()).Message);
			NodeReadNifti nifti = new NodeReadNifti() { File = Sub("x.nii"), SetNewName = true, NewName = "" };
			Assert.Contains("New name not set", Assert.Throws<Exception>(() => nifti.Evaluate()).Message);

			// Two series exported into one folder are refused by the folder reader.
			NodeExportDICOM dicom = new NodeExportDICOM() { OutPath = Sub("ct"), SIN = true, NewName = "Same" };
			Feed(dicom, "In", Image(4, 4, 2, 1, (x, y, z, t) => x));
			dicom.Evaluate();
			NodeExportDICOM again = new NodeExportDICOM() { OutPath = Sub("ct"), SIN = true, NewName = "Same" };
			Feed(again, "In", Image(4, 4, 2, 1, (x, y, z, t) => y));
			again.Evaluate();
			Assert.Contains("Only one series per directory", Assert.Throws<Exception>(() => new NodeReadDicomFolder() { Folder = Path.Combine(Sub("ct"), "Same") }.Evaluate()).Message);
		}

		[Fact]
		public void DicomExportSendsTheSeriesToAStorageServer()
		{
			// dcmtk's storescp on this machine plays the remote DICOM storage.
			System.Net.Sockets.TcpListener probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			probe.Start();
			int port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			Directory.CreateDirectory(Sub("received"));
			using (System.Diagnostics.Process scp = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("storescp", "-od \"" + Sub("received") + "\" " + port) { UseShellExecute = false }))
			{
				try
				{
					for (int tries = 0; tries < 100; tries++)
					{
						try { using (new System.Net.Sockets.TcpClient("127.0.0.1", port)) break; }
						catch (System.Net.Sockets.SocketException) { System.Threading.Thread.Sleep(50); }
					}
					NodeExportDICOM send = new NodeExportDICOM() { OutPath = Sub("out"), SDP = true, Host = "127.0.0.1", Port = port, Modality = DicomProcessor.DicomExportModality.MR, OR = true };
					Image4DFloat image = Image(4, 3, 2, 1, (x, y, z, t) => 10 * z + x);
					Feed(send, "In", image);
					send.Evaluate();
					Assert.Empty(Directory.GetFiles(Sub("out"), "*", SearchOption.AllDirectories));
					NodeReadDicomFolder read = new NodeReadDicomFolder() { Folder = Sub("received") };
					read.Evaluate();
					Image4DFloat back = Out<Image4DFloat>(read, "File");
					Assert.Equal(image.Size, back.Size);
					Assert.Equal(13, back[3, 1, 1], 2);
				}
				finally
				{
					scp.Kill();
				}
			}
		}
	}
}
