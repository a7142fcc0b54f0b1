using System;
using System.Collections.Generic;
using System.Linq;
using Dicom;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Nodes
{
	// Numbers, logic/text/metadata, tables and curves.
	public class ValueNodeTests
	{
		[Fact]
		public void NumbersFlowThroughArithmeticIntoAFormula()
		{
			var three = new NodeGenerateDouble { V = 3 };
			var four = new NodeGenerateDouble { V = 4 };
			var pi = new NodeGenerateDoublePi();
			var add = new NodeDoubleAdd();
			Rig.Link(three, "Value", add, "In");
			Rig.Link(four, "Value", add, "In");
			var divide = new NodeDoubleDivide();
			Rig.Link(add, "Value", divide, "In");
			Rig.Link(four, "Value", divide, "Div");
			var formula = new NodeDoubleExpression { NumNum = 3, Expression = "a * b + sqrt(c + 2.25) + Max(a, 10)" };
			Rig.Link(add, "Value", formula, "a");
			Rig.Link(pi, "Value", formula, "b");
			Rig.Link(divide, "Value", formula, "c");

			double result = Rig.Run<double>("Result", three, four, pi, add, divide, formula);

			Assert.Equal(7 * Math.PI + 2 + 10, result, 10);
		}

		[Fact]
		public void FormulaPortsSkipEAndReplaceInfiniteAndUndefinedResults()
		{
			var formula = new NodeDoubleExpression { NumNum = 5, NumBits = 1, InfNum = -1, UnNum = -2 };
			// e stays Euler's number, so the sixth input is g.
			Assert.Equal(new[] { "a", "b", "c", "d", "f", "g" }, formula.Inputs.Keys.ToArray());
			foreach (string letter in new[] { "a", "b", "c", "d", "f" })
				Rig.Feed(formula, letter, 2.0);
			Rig.Feed(formula, "g", true);

			formula.Expression = "e + g + f";
			Assert.Equal(Math.E + 3, Rig.Run<double>("Result", formula), 10);
			formula.Expression = "a / 0";
			Assert.Equal(-1, Rig.Run<double>("Result", formula));
			formula.Expression = "sqrt(-a)";
			Assert.Equal(-2, Rig.Run<double>("Result", formula));
			formula.Expression = "a +";
			Assert.ThrowsAny<Exception>(() => formula.Evaluate());

			var divide = new NodeDoubleDivide();
			Rig.Feed(divide, "In", 1.0);
			Rig.Feed(divide, "Div", 0.0);
			Assert.Equal("Division by zero.", Assert.ThrowsAny<Exception>(() => divide.Evaluate()).Message);
		}

		[Fact]
		public void ImageMetadataBecomesNumbersBitsAndText()
		{
			var image = Rig.Image(2, 2, 1, 1, (x, y, z, t) => 0);
			image.Name = "T1 map";
			image.Metadata.DicomData = new DicomDataset();
			image.Metadata.DicomData.Add(DicomTag.RepetitionTime, "2500");
			image.Metadata.DicomData.Add(DicomTag.PatientName, "Doe^Jane");

			var tr = new NodeDicomTagToDouble { Tag = new DicomTagString { Tag = DicomTag.RepetitionTime } };
			Rig.Feed(tr, "Image", image);
			var longTr = new NodeDoubleToBool { CVal = 2000, Cond = NodeDoubleToBool.BoolCondition.HigherOrEqual };
			Rig.Link(tr, "Value", longTr, "Double");
			var shortTr = new NodeBoolNot();
			Rig.Link(longTr, "Value", shortTr, "In");
			var name = new NodeImageNameToString();
			Rig.Feed(name, "Image", image);
			var patient = new NodeDicomTagToString { Tag = new DicomTagString { Tag = DicomTag.PatientName } };
			Rig.Feed(patient, "Image", image);
			var label = new NodeStringConcatenate { Sep = " / " };
			Rig.Link(name, "Value", label, "S1");
			Rig.Link(patient, "Value", label, "S2");
			var prefix = new NodeExtractSubstring { Start = 1, Length = 2 };
			Rig.Link(label, "Value", prefix, "In");
			var isJane = new NodeStringToBool { CVal = "JANE", Cond = NodeStringToBool.StringCondition.Contains };
			Rig.Link(label, "Value", isJane, "String");

			Assert.Equal(2500, Rig.Run<double>("Value", tr));
			Assert.False(Rig.Run<bool>("Value", longTr, shortTr));
			Assert.Equal("T1 map / Doe^Jane", Rig.Run<string>("Value", name, patient, label));
			Assert.Equal("T1", Rig.Run<string>("Value", prefix));
			Assert.True(Rig.Run<bool>("Value", isJane));
		}

		[Fact]
		public void GatesCountTheirInputsAndRenamingLeavesTheSourceAlone()
		{
			var xor = new NodeBoolXor();
			var and = new NodeBoolAnd();
			foreach (bool b in new[] { true, true, true, false })
			{
				Rig.Feed(xor, "In", b);
				Rig.Feed(and, "In", b);
			}
			Assert.True(Rig.Run<bool>("Value", xor));
			Assert.False(Rig.Run<bool>("Value", and));

			// The ports follow the chosen image type: a mask port refuses a float image.
			var rename = new NodeSetImageName { IType = Image4D.ImageType.Mask, NewName = "liver" };
			Assert.ThrowsAny<Exception>(() => Rig.Feed(rename, "Image", Rig.Image(2, 2, 1, 1, (x, y, z, t) => 1)));
			var mask = Rig.Mask(2, 2, 1, 1, (x, y, z, t) => x == y, "roi");
			Rig.Feed(rename, "Image", mask);
			var renamed = Rig.Run<Image4DBool>("Image", rename);
			Assert.Equal("liver", renamed.Name);
			Assert.Equal("roi", mask.Name);
			Assert.Equal("#./.#", Rig.Rows(renamed));
		}

		[Fact]
		public void FullWidthHalfMaximumOfSampledPeaks()
		{
			// y = 1,3,5,3,1 is at half maximum on the samples x = 1 and x = 3; y = 1,9,5 crosses it at x = 0.5 and on its last sample.
			var curves = new CurveCollection("Profile", "x", "y");
			curves.Curves.Add(new Curve("Profile", new double[] { 0, 1, 2, 3, 4 }, new double[] { 1, 3, 5, 3, 1 }));
			var numbers = new NodeCurveToDouble { FWHM = true };
			Rig.Feed(numbers, "Curve", curves);
			Assert.Equal(2, Rig.Run<double>("Full Width Half Maximum", numbers));
			curves.Curves[0] = new Curve("Profile", new double[] { 0, 1, 2 }, new double[] { 1, 9, 5 });
			Assert.Equal(1.5, Rig.Run<double>("Full Width Half Maximum", numbers));
		}

		[Fact]
		public void RowsFromNumbersAreMergedComputedSortedAndPlotted()
		{
			var dose = new NodeGenerateDouble { V = 2 };
			var signal = new NodeGenerateDouble { V = 5 };
			var doseCell = new NodeDoubleToDataElement { CName = "Dose" };
			Rig.Link(dose, "Value", doseCell, "Double");
			var signalCell = new NodeDoubleToDataElement { CName = "Signal" };
			Rig.Link(signal, "Value", signalCell, "Double");
			var row = new NodeDataGenerateDataElements { NumColumns = 2, Tag = "Scan A" };
			Rig.Link(doseCell, "Value", row, "Column 1");
			Rig.Link(signalCell, "Value", row, "Column 2");

			var earlier = new DataCollection { Name = "Scan B" };
			earlier.NewDataTable("Scan B", new List<string> { "Dose", "Signal" });
			earlier.AddRow(new[] { "4", "9" });
			earlier.AddRow(new[] { "1", "3" });

			var merge = new NodeMergeData();
			Rig.Link(row, "Out", merge, "In");
			Rig.Feed(merge, "In", earlier);
			var ratio = new NodeDataExpression { Expression = "c3 / c2", OutType = NodeDataExpression.OutputType.Append, ColumnName = "Ratio" };
			Rig.Link(merge, "Out", ratio, "In");
			var sort = new NodeSortData { SCP = 2 };
			Rig.Link(ratio, "Result", sort, "In");
			var curve = new NodeDataToCurve { XColumn = 2, YColumn = 4 };
			Rig.Link(sort, "Out", curve, "In");
			var numbers = new NodeCurveToDouble { MAVV = true, VVSUM = true };
			Rig.Link(curve, "Out", numbers, "Curve");

			var table = Rig.Run<DataCollection>("Out", dose, signal, doseCell, signalCell, row, merge, ratio, sort);
			Assert.Equal(new[] { "Collection Name", "Dose", "Signal", "Ratio" }, table.Data.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
			Assert.Equal(new[] { "Scan B", "Scan A", "Scan B" }, Enumerable.Range(0, 3).Select(i => Rig.Cell(table, i, "Collection Name")));
			Assert.Equal(new[] { "3", "2.5", "2.25" }, Enumerable.Range(0, 3).Select(i => Rig.Cell(table, i, "Ratio")));
			Rig.Run<CurveCollection>("Out", curve);
			Assert.Equal(3, Rig.Run<double>("Max", numbers));
			Assert.Equal(7.75, Rig.Run<double>("Sum", numbers));

			// A table with the same columns in another order is merged by column name.
			var swapped = new DataCollection { Name = "Scan C" };
			swapped.NewDataTable("Scan C", new List<string> { "Signal", "Dose" });
			swapped.AddRow(new[] { "7", "2" });
			var byName = new NodeMergeData();
			Rig.Feed(byName, "In", earlier);
			Rig.Feed(byName, "In", swapped);
			var merged = Rig.Run<DataCollection>("Out", byName);
			Assert.Equal("2", Rig.Cell(merged, 2, "Dose"));
			Assert.Equal("7", Rig.Cell(merged, 2, "Signal"));
		}
	}
}
