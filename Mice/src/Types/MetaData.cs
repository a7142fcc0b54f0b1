namespace Mice.Types
{
	using Dicom;
	using Mice.Types;
	using Mice.Utility.Dicom;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>Meta data.</summary>
	internal class MetaData
	{
		#region Fields
		/// <summary>Gets the identifier of the patient.</summary>
		/// <value>The identifier of the patient.</value>
		public string PatientID {
			// Patient and series getters read only the first frame's node and return an empty
			// string when the key is absent.
			get { return GetPatientString("PatientID"); }
		}
		/// <summary>Gets the name of the patient.</summary>
		/// <value>The name of the patient.</value>
		public string PatientName {
			get { return GetPatientString("PatientName"); }
		}
		/// <summary>Gets the patient birth date.</summary>
		/// <value>The patient birth date.</value>
		public string PatientBirthDate {
			get { return GetPatientString("PatientBirthDate"); }
		}
		public string PatientSex {
			get { return GetPatientString("PatientSex"); }
		}
		public string PatientAge {
			get { return GetPatientString("PatientAge"); }
		}
		public string PatientWeight {
			get { return GetPatientString("PatientWeight"); }
		}
		public string PatientPosition {
			get { return GetPatientString("PatientPosition"); }
		}
		public string SeriesDate {
			get { return GetPatientString("SeriesDate"); }
		}
		public string SeriesTime {
			get { return GetPatientString("SeriesTime"); }
		}
		public DateTime SeriesDateTime {
			// Unlike the getters above, this reads the values without checking that they exist
			// first. The date and time are joined with a single space before parsing.
			get { return DicomHelper.GetDateTime(MetaNodes[0].GetValue<string>("SeriesDate") + " " + MetaNodes[0].GetValue<string>("SeriesTime")); }
		}
		public string AcquisitionDate {
			get { return GetPatientString("AcquisitionDate"); }
		}
		public string AcquisitionTime {
			get { return GetPatientString("AcquisitionTime"); }
		}
		public DateTime AcquisitionDateTime {
			get { return DicomHelper.GetDateTime(MetaNodes[0].GetValue<string>("AcquisitionDate") + " " + MetaNodes[0].GetValue<string>("AcquisitionTime")); }
		}
		public string FrameOfReferenceUID {
			get { return GetPatientString("FrameOfReferenceUID"); }
		}
		public DicomDataset DicomData { get; set; }
		/// <summary>Property containing the meta nodes, each MetaNode will associate with a frame in the 4D dataset.</summary>
		public MetaNode[] MetaNodes { get; set; }
		#endregion

		#region Constructor
		/// <summary>Constructor.</summary>
		/// <param name="frames">Number of frames.</param>
		public MetaData(int frames)
		{
			// Frame nodes are named "1", "2" and so on, which is the one-based frame number.
			MetaNodes = new MetaNode[frames];
			for (int i = 0; i < frames; i++)
			{
				MetaNodes[i] = new MetaNode();
				MetaNodes[i].Name = (i + 1).ToString();
			}
			DicomData = new DicomDataset();
		}
		#endregion

		#region Private Methods
		/// <summary>Gets patient string.</summary>
		/// <param name="path">The node path.</param>
		/// <returns>The patient string.</returns>
		private string GetPatientString(string path)
		{
			// An empty MetaNodes array is handled here, so the string getters never index past its
			// end.
			if (MetaNodes.Length == 0 || !MetaNodes[0].Contains(path))
				return string.Empty;

			return MetaNodes[0].GetStringValue(path);
		}
		/// <summary>Process the dataset.</summary>
		/// <param name="dataset">  The dataset.</param>
		/// <param name="tags">     The tags.</param>
		/// <param name="dicomNode">The dicom node.</param>
		private void ProcessDataset(DicomDataset dataset, DicomTagsSet tags, MetaNode dicomNode)
		{
			// Only items whose tag is in the given set are kept. Others are skipped, including any
			// sequence and all of its contents.
			foreach (DicomItem item in dataset)
			{
				if (tags.Contains(item.Tag))
				{
					if (item.ValueRepresentation != DicomVR.SQ)
					{
						// A failure on one tag is swallowed so the rest of the dataset is still
						// read.
						try
						{
							if (dataset.GetValueCount(item.Tag) == 1)
								AddDicomTagValue(dicomNode, dataset, item.Tag);
							else
								AddDicomTagValues(dicomNode, dataset, item.Tag);
						}
						catch { }
					}
					else
					{
						DicomSequence itemSequence = dataset.GetSequence(item.Tag);
						string keyword = item.Tag.DictionaryEntry.Keyword;
						// Sequences whose tag has no dictionary keyword are named by the tag's
						// text form instead.
						if (keyword == "Unknown")
							keyword = item.Tag.ToString();
						MetaNode seqNode = new MetaNode(keyword);
						seqNode.ValueType = typeof(DicomSequence);
						// Sequence items are numbered from 1 by their position. An item left empty
						// by filtering is dropped, so the numbering can skip values.
						int cpt = 1;
						foreach (DicomDataset data in itemSequence.Items)
						{
							MetaNode inNode = new MetaNode(cpt.ToString());
							cpt++;
							ProcessDataset(data, tags, inNode);
							if (inNode.Nodes.Count > 0)
								seqNode.Add(inNode);
						}
						// A sequence that ends up with no kept items is not added at all.
						if(seqNode.Nodes.Count > 0)
							dicomNode.Add(seqNode);
					}
				}
			}
		}
		/// <summary>Adds a dicom tag value.</summary>
		/// <param name="node">   The node.</param>
		/// <param name="dataset">The dataset.</param>
		/// <param name="tag">    The tag.</param>
		private void AddDicomTagValue(MetaNode node, DicomDataset dataset, DicomTag tag)
		{
			try
			{
				// The type is chosen from the dictionary's first value representation for the tag,
				// not from the item actually read.
				DicomVR dicomVR = tag.DictionaryEntry.ValueRepresentations[0];
				if (dicomVR.ValueType == typeof(string))
				{
					AddTagToNode(node, tag, dataset.GetString(tag));
				}
				else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.DA)
				{
					AddTagToNode(node, tag, dataset.GetString(tag));
				}
				else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.TM)
				{
					AddTagToNode(node, tag, dataset.GetString(tag));
				}
				else if (tag.DictionaryEntry.ValueRepresentations[0] == DicomVR.DT)
				{
					AddTagToNode(node, tag, dataset.GetString(tag));
				}
				else if (dicomVR.ValueType == typeof(decimal) || dicomVR.ValueType == typeof(int) || dicomVR.ValueType == typeof(short) ||
						 dicomVR.ValueType == typeof(uint) || dicomVR.ValueType == typeof(double) || dicomVR.ValueType == typeof(float) || dicomVR.ValueType == typeof(ushort))
				{
					// Every numeric representation is stored as a double.
					AddTagToNode(node, tag, dataset.GetSingleValue<double>(tag));
				}
				else if (dicomVR.ValueType == typeof(byte))
				{
					AddTagToNode(node, tag, "BYTES NOT SUPPORTED");
				}
				else if (dicomVR.ValueType == typeof(DicomTag))
				{
					DicomTag val = dataset.GetSingleValueOrDefault<DicomTag>(tag, null);
					if (val != null)
						AddTagToNode(node, tag, val.ToString());
					else
						AddTagToNode(node, tag, "");
				}
				else if (dicomVR.ValueType == typeof(byte[]))
				{
					AddTagToNode(node, tag, "BYTE ARRAYS NOT SUPPORTED");
				}
				else
				{
					AddTagToNode(node, tag, "Unsupported column type: " + dicomVR.ValueType.ToString());
				}
			}
			catch
			{
				// A failed read still leaves an entry under the tag, holding a marker text.
				AddTagToNode(node, tag, "FAILED TO ADD VALUE");
			}
		}
		/// <summary>Adds a tag to node.</summary>
		/// <param name="node"> The node.</param>
		/// <param name="tag">  The tag.</param>
		/// <param name="value">The value.</param>
		private void AddTagToNode(MetaNode node, DicomTag tag, object value)
		{
			// Public tags are keyed by keyword. Private tags are keyed by their tag text, and only
			// when a private creator is set; otherwise the value is dropped.
			if (!tag.IsPrivate)
			{
				node.Add(tag.DictionaryEntry.Keyword, value);
			}
			else
			{
				if (tag.PrivateCreator != null)
					node.Add(tag.ToString(), value);
			}
		}
		/// <summary>Adds a dicom tag values.</summary>
		/// <exception cref="Exception">
		/// Thrown when the requested operation is invalid.
		/// </exception>
		/// <param name="node">   The node.</param>
		/// <param name="dataset">The dataset.</param>
		/// <param name="tag">    The tag.</param>
		private void AddDicomTagValues(MetaNode node, DicomDataset dataset, DicomTag tag)
		{
			// A multi-valued tag becomes a child node, with one child per value named "1", "2" and
			// so on.
			MetaNode newtag = new MetaNode(tag.DictionaryEntry.Keyword);
			try
			{
				if (tag.IsPrivate)
				{
					// Private tags are named by their tag text, matching AddTagToNode.
					newtag.Name = tag.ToString();
				}
				DicomVR dicomVR = tag.DictionaryEntry.ValueRepresentations[0];
				if (dicomVR.ValueType == typeof(string))
				{
					newtag.ValueType = typeof(string);
					string[] arr = dataset.GetValues<string>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), arr[i]);
				}
				else if (dicomVR.ValueType == typeof(DateTime))
				{
					newtag.ValueType = typeof(string);
					string[] arr = dataset.GetValues<string>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), arr[i]);
				}
				else if (dicomVR.ValueType == typeof(short))
				{
					newtag.ValueType = typeof(double);
					short[] arr = dataset.GetValues<short>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), (double)arr[i]);
				}
				else if (dicomVR.ValueType == typeof(ushort))
				{
					newtag.ValueType = typeof(double);
					ushort[] arr = dataset.GetValues<ushort>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), (double)arr[i]);
				}
				else if (dicomVR.ValueType == typeof(int))
				{
					newtag.ValueType = typeof(double);
					int[] arr = dataset.GetValues<int>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), (double)arr[i]);
				}
				else if (dicomVR.ValueType == typeof(uint))
				{
					newtag.ValueType = typeof(double);
					uint[] arr = dataset.GetValues<uint>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), (double)arr[i]);
				}
				else if (dicomVR.ValueType == typeof(float))
				{
					newtag.ValueType = typeof(double);
					float[] arr = dataset.GetValues<float>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), (double)arr[i]);
				}
				else if (dicomVR.ValueType == typeof(double))
				{
					newtag.ValueType = typeof(double);
					double[] arr = dataset.GetValues<double>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), arr[i]);
				}
				else if (dicomVR.ValueType == typeof(decimal))
				{
					newtag.ValueType = typeof(double);
					double[] arr = dataset.GetValues<double>(tag);
					for (int i = 0; i < arr.Length; i++)
						newtag.Add((i + 1).ToString(), arr[i]);
				}
				else if (dicomVR.ValueType == typeof(byte))
				{
					newtag.ValueType = typeof(string);
					newtag.Value = "BYTES NOT SUPPORTED";
				}
				else if (dicomVR.ValueType == typeof(byte[]))
				{
					newtag.ValueType = typeof(string);
					newtag.Value = "BYTE ARRAYS NOT SUPPORTED";
				}
				else if (dicomVR.ValueType == typeof(float[]))
				{
					newtag.ValueType = typeof(string);
					newtag.Value = "FLOAT ARRAYS NOT SUPPORTED";
				}
				else
				{
					newtag.ValueType = typeof(string);
					newtag.Value = "Unsupported column type: " + dicomVR.ValueType.ToString();
				}
			}
			catch
			{
				newtag.ValueType = typeof(string);
				newtag.Value = "FAILED TO ADD VALUE";
			}
			// The node is added even after a failure, so the tag still appears with its marker
			// value.
			node.Add(newtag);
		}

		internal void AddAll(MetaNode dbInfoNode)
		{
			foreach (var node in MetaNodes)
			{
				// Each frame gets its own clone, so changing one frame's copy does not touch the
				// others.
				node.Add(dbInfoNode.Clone());
			}
		}
		internal void AddReplaceAll(MetaNode dbInfoNode)
		{
			foreach (var node in MetaNodes)
			{
				// Any existing child with the same name is removed first, so each frame ends up
				// with one copy.
				if (node.Contains(dbInfoNode.Name))
					node.Remove(dbInfoNode.Name);
				node.Add(dbInfoNode.Clone());
			}
		}
		#endregion

		#region Public Methods
		/// <summary>Adds a dicom info to 'frame'.</summary>
		/// <param name="dataset">    The dataset.</param>
		/// <param name="tags">       The tags.</param>
		/// <param name="frame">      The frame.</param>
		/// <param name="addBValue">  True to add b value.</param>
		public void AddDicomInfo(DicomDataset dataset, DicomTagsSet tags, int frame = 0, bool addBValue = false)
		{
			// frame must be a valid index into MetaNodes.
			MetaNode metaNode = MetaNodes[frame];
			ProcessDataset(dataset, tags, metaNode);
			if (addBValue && DicomHelper.IsBValueSeries(dataset))
				metaNode.Add("BValue", DicomHelper.GetBValue(dataset));
			// DicomData holds only the dataset from the latest call, whichever frame that was.
			// Pixel data is removed from the stored copy, not from the dataset passed in.
			DicomData = dataset.Clone();
			DicomData.Remove(DicomTag.PixelData);
		}



		/// <summary>Gets a string.</summary>
		/// <param name="path">The node path.</param>
		/// <returns>The string.</returns>
		public string GetString(string path)
		{
			// Frames are searched in order, and the first frame containing the path wins.
			foreach (MetaNode node in MetaNodes)
			{
				if (node.Contains(path))
					return node.GetStringValue(path);
			}
			return "";
		}
		/// <summary>Query if this object contains the given path.</summary>
		/// <param name="path">The node path.</param>
		/// <returns>True if the object is in this collection, false if not.</returns>
		public bool Contains(string path)
		{
			foreach (MetaNode node in MetaNodes)
			{
				if (node.Contains(path))
					return true;
			}
			return false;
		}
		/// <summary>Gets a node.</summary>
		/// <param name="path">The node path.</param>
		/// <returns>The node.</returns>
		public MetaNode GetNode(string path)
		{
			return MetaNodes[0].GetNode(path);
		}
		/// <summary>Sets a value.</summary>
		/// <param name="path"> The node path.</param>
		/// <param name="value">The value.</param>
		public void SetValue(string path, object value)
		{
			MetaNodes[0][path].Value = value;
		}
		/// <summary>Adds or update value.</summary>
		/// <param name="path"> The node path.</param>
		/// <param name="value">The value.</param>
		public void AddOrUpdateValue(string path, object value)
		{
			// The check, Add and the update below all act on the first frame.
			if (!MetaNodes[0].Contains(path))
			{
				Add(path, value);
				return;
			}
			MetaNodes[0][path].Value = value;
		}
		/// <summary>Adds or updates the node in all the frames.</summary>
		/// <param name="path">The node path.</param>
		/// <param name="value">The value.</param>
		public void AddOrUpdateAll(string path, object value)
		{
			// Each frame is updated or extended separately, so frames that lack the path gain it.
			foreach (var node in MetaNodes)
			{
				if (!node.Contains(path))
				{
					node.Add(path, value);
				}
				else
				{
					node[path].Value = value;
				}
			}
		}
		/// <summary>Sets all.</summary>
		/// <param name="name"> The name.</param>
		/// <param name="value">The value.</param>
		public void SetAll(string name, object value)
		{
			foreach (var node in MetaNodes)
			{
				if (node.Contains(name))
					node[name].Value = value;
				else
					node.Add(name, value);
			}
		}

		/// <summary>Gets the value of the node in the first frame.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="path">The node path.</param>
		/// <returns>The value.</returns>
		public T GetValue<T>(string path)
		{
			return MetaNodes[0].GetValue<T>(path);
		}
		/// <summary>Gets the value of the node itself.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <returns>The value.</returns>
		public T GetValue<T>()
		{
			return MetaNodes[0].GetValue<T>();
		}
		/// <summary>Gets the values.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="path">The node path.</param>
		/// <returns>The values.</returns>
		public List<T> GetValues<T>(string path)
		{
			return MetaNodes[0].GetValues<T>(path);
		}
		/// <summary>Gets the values.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <returns>The values.</returns>
		public List<T> GetValues<T>()
		{
			return MetaNodes[0].GetValues<T>();
		}

		/// <summary>Gets a node.</summary>
		/// <param name="path"> The node path.</param>
		/// <param name="frame">The frame.</param>
		/// <returns>The node.</returns>
		public MetaNode GetNode(string path, int frame)
		{
			return MetaNodes[frame].GetNode(path);
		}
		/// <summary>Gets the value of a node in a specific frame.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="path"> The node path.</param>
		/// <param name="frame">The frame.</param>
		/// <returns>The value.</returns>
		public T GetValue<T>(string path, int frame)
		{
			return MetaNodes[frame].GetValue<T>(path);
		}
		/// <summary>Gets the value of node in a specific frame.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="frame">The frame.</param>
		/// <returns>The value.</returns>
		public T GetValue<T>(int frame)
		{
			return MetaNodes[frame].GetValue<T>();
		}
		/// <summary>Gets the values of a node in a specific frame.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="path"> The node path.</param>
		/// <param name="frame">The frame.</param>
		/// <returns>The values.</returns>
		public List<T> GetValues<T>(string path, int frame)
		{
			return MetaNodes[frame].GetValues<T>(path);
		}
		/// <summary>Gets the values of frame.</summary>
		/// <typeparam name="T">Generic type parameter.</typeparam>
		/// <param name="frame">The frame.</param>
		/// <returns>The values.</returns>
		public List<T> GetValues<T>(int frame)
		{
			return MetaNodes[frame].GetValues<T>();
		}

		/// <summary>Constructor.</summary>
		/// <param name="node">The MetaNode.</param>
		public MetaData(MetaNode node)
		{
			// Only one frame is created, and DicomData is left unset.
			MetaNodes = new MetaNode[] { node.Clone() };
		}
		/// <summary>Gets the MetaNode at the given frame.</summary>
		/// <param name="frame">Index of the MetaNode.</param>
		/// <returns>MetaNode at given frame.</returns>
		public MetaNode this[int frame]
		{
			get { return MetaNodes[frame]; }
			set { MetaNodes[frame] = value; }
		}
		/// <summary>Adds a meta node at the given frame.</summary>
		/// <param name="path"> The path.</param>
		/// <param name="value">The value.</param>
		/// <param name="frame">The frame.</param>
		public void Add(string path, object value, int frame)
		{
			MetaNodes[frame].Add(path, value);
		}
		/// <summary>Adds a meta node to the first frame.</summary>
		/// <param name="path"> The path.</param>
		/// <param name="value">The value.</param>
		public void Add(string path, object value)
		{
			MetaNodes[0].Add(path, value);
		}

		/// <summary>Adds a meta node to all the frames.</summary>
		/// <param name="path"> The path.</param>
		/// <param name="value">The value.</param>
		public void AddAll(string path, object value)
		{
			foreach (var node in MetaNodes)
				node.Add(path, value);
		}

		/// <summary>Clone this MetaData.</summary>
		/// <returns>Cloned MetaData.</returns>
		public MetaData Clone()
		{
			// The constructor's placeholder nodes are replaced by clones of this object's nodes.
			MetaData clone = new MetaData(MetaNodes.Length);
			for (int i = 0; i < MetaNodes.Length; i++)
			{
				clone.MetaNodes[i] = MetaNodes[i].Clone();
			}
			if (DicomData != null)
				clone.DicomData = DicomData.Clone();
			else
				clone.DicomData = null;
			return clone;
		}
		/// <summary>Returns a clone containing the first MetaNode of this MetaData only.</summary>
		/// <returns>Cloned MetaData.</returns>
		public MetaData CloneSingle()
		{
			MetaData clone = new MetaData(1);
			// When there are no nodes, the clone keeps the new node "1" made by the constructor.
			if (MetaNodes.Length > 0)
				clone.MetaNodes[0] = MetaNodes[0].Clone();
			if (DicomData != null)
				clone.DicomData = DicomData.Clone();
			else
				clone.DicomData = null;
			return clone;
		}
		/// <summary>Returns a string that represents this MetaData.</summary>
		/// <returns>A string that represents this MetaData.</returns>
		public override string ToString()
		{
			// The output uses bold and color markup tags, and each field is taken from the first
			// frame.
			return "<b>ID:</b> <color=#90EE90>" + PatientID +
				"</color>\r\n<b>Name:</b> <color=#90EE90>" + PatientName +
				"</color>\r\n<b>Birth Date:</b> <color=#90EE90>" + PatientBirthDate +
				"</color>\r\n<b>Sex:</b> <color=#90EE90>" + PatientSex +
				"</color>\r\n<b>Age:</b> <color=#90EE90>" + PatientAge +
				"</color>\r\n<b>Weight:</b> <color=#90EE90>" + PatientWeight +
				"</color>\r\n<b>Pos:</b> <color=#90EE90>" + PatientPosition +
				"</color>\r\n<b>Date:</b> <color=#90EE90>" + SeriesDate +
				"</color>\r\n<b>Frame Of Reference:</b> <color=#90EE90>" + FrameOfReferenceUID +
				"</color>";
		}
		#endregion
	}
}
