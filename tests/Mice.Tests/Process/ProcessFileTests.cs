using System.Linq;
using System.Xml;
using Mice.Nodes;
using Xunit;

namespace Mice.Tests.Processes
{
	public class ProcessFileTests
	{
		static XmlDocument Xml(string text)
		{
			var doc = new XmlDocument();
			doc.LoadXml(text.Replace('\'', '"'));
			return doc;
		}

		[Fact]
		public void FilesFromOlderVersionsAreConvertedWhenOpened()
		{
			// Settings as attributes, full IO type names, long IO ids and a renamed node type.
			var process = MiceProcess.Load(Xml(@"<MICE Version='0.9.1.0' Name='Old One'><Nodes>
				<Node ID='n1' T='NodeGenerateDouble' V='0.1' X='10' Y='20' VariableName='Dose' SC='True'><Inputs />
					<Outputs><IO ID='0123456789abcdef0123456789abcdef' Type='System.Double' Name='Value' MI='1' MA='1' /></Outputs></Node>
				<Node ID='n2' T='NodeDoubleDisplay' V='0.1' X='200' Y='20'>
					<Inputs><IO ID='fedcba9876543210fedcba9876543210' Type='System.Double' Name='In' MI='1' MA='1' /></Inputs>
					<Outputs><IO ID='aaaabbbbccccddddeeeeffff00001111' Type='System.Double' Name='Value' MI='1' MA='1' /></Outputs></Node>
				<Node ID='n3' T='NodeConsolidateData' V='0.1' X='10' Y='90' Tag='Run'>
					<Inputs><IO ID='1111222233334444' Type='Mice.Types.DataCollection' Name='In' MI='1' MA='2147483647' /></Inputs>
					<Outputs><IO ID='5555666677778888' Type='Mice.Types.DataCollection' Name='Out' MI='1' MA='1' /></Outputs></Node>
				</Nodes><Connections><C ID1='fedcba9876543210fedcba9876543210' ID2='0123456789abcdef0123456789abcdef' /></Connections><Notes /></MICE>"));

			Assert.True(process.OlderVersion);
			Assert.False(process.LoadError);
			Assert.Equal("Old One", process.Name);
			var number = Assert.IsType<NodeGenerateDouble>(process.Nodes[0]);
			Assert.Equal("Dose", number.VariableName);
			Assert.True(number.SC);
			Assert.Same(number, process.Nodes[1].Inputs["In"].ConnectedNodes.Single().Parent);
			Assert.Equal("Run", Assert.IsType<NodeMergeData>(process.Nodes[2]).Tag);
		}

		[Fact]
		public void UnknownNodesOpenAsPlaceholdersThatKeepTheProcessFromRunning()
		{
			var process = MiceProcess.Load(Xml(@"<MICE Version='0.9.1.0'><Settings><Name>Gone</Name></Settings><Nodes>
				<Node ID='n1' T='NodeGenerateDouble' V='0.1' X='10' Y='20' FI=''><Inputs />
					<Outputs><IO ID='aaaaaaaaaaaaaaaa' N='Value' T='Double' MI='1' MA='1' /></Outputs><Settings /></Node>
				<Node ID='n2' T='NodeRetired' V='2.0' X='200' Y='20' FI=''>
					<Inputs><IO ID='bbbbbbbbbbbbbbbb' N='In' T='Double' MI='1' MA='1' /></Inputs><Outputs />
					<Settings><SN N='Factor' V='3' /></Settings></Node>
				</Nodes><Connections><C ID1='bbbbbbbbbbbbbbbb' ID2='aaaaaaaaaaaaaaaa' /></Connections><Notes /></MICE>"));

			Assert.True(process.LoadError);
			var dummy = Assert.IsType<NodeDummy>(process.Nodes[1]);
			Assert.Equal("NodeRetired", dummy.Name);
			Assert.Contains("Factor: 3", (string)dummy.Setting);
			Assert.Same(process.Nodes[0], dummy.Inputs["In"].ConnectedNodes.Single().Parent);

			using (var c = new Canvas())
			{
				var shown = Modals.While(() => c.Control.SetProcess(process, true), "OK");
				Assert.Contains(shown, s => s.Contains("nodes that was changed since you saved"));
				shown = Modals.While(() => c.Control.Evaluate(), "OK");
				Assert.Contains(shown, s => s.Contains("Before you can evaluate the process"));
				Assert.False(process.Evaluating);
				Assert.All(process.Nodes, n => Assert.NotEqual(Node.NodeStatus.Ready, n.Status));
			}
		}
	}
}
