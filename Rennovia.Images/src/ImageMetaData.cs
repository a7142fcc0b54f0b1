using System;
using System.Collections.Generic;

namespace Rennovia.Images
{
    /// <summary>
    /// Contains metadata of images. 
    /// One node per 2D plane of the image (one for 
    /// each time point/frame or Z sample when no time data is present)
    /// </summary>
    internal class ImageMetaData
    {
        public string PatientID { get { return GetPatientString("PatientID"); } }
        public string PatientName { get { return GetPatientString("PatientName"); } }
        public string PatientBirthDate { get { return GetPatientString("PatientBirthDate"); } }
        public string PatientSex { get { return GetPatientString("PatientSex"); } }
        public string PatientAge { get { return GetPatientString("PatientAge"); } }
        public string PatientWeight { get { return GetPatientString("PatientWeight"); } }
        public string PatientPosition { get { return GetPatientString("PatientPosition"); } }
        public string SeriesDate { get { return GetPatientString("SeriesDate"); } }
        public string SeriesTime { get { return GetPatientString("SeriesTime"); } }
        public string FrameOfReferenceUID { get { return GetPatientString("FrameOfReferenceUID"); } }
        public MetaNode[] MetaNodes { get; private set; }

        /// <summary>
        /// Allocates one empty, unnamed root node per frame, so every frame index below frames is
        /// usable at once. With zero frames the array is empty, and every member that indexes
        /// MetaNodes[0] throws.
        /// </summary>
        public ImageMetaData(long frames)
        {
            MetaNodes = new MetaNode[frames];
            for (int i = 0; i < frames; i++)
            {
                MetaNodes[i] = new MetaNode();
            }
        }

        /// <summary>
        /// Reads only the first frame. It returns an empty string instead of throwing when there
        /// are no frames or the path is absent, so the patient properties and ToString never fail
        /// on missing tags.
        /// </summary>
        private string GetPatientString(string path)
        {
            if (MetaNodes.Length > 0 && MetaNodes[0].Contains(path))
            {
                return MetaNodes[0].GetStringValue(path);
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Gets the string value of the first meta node found at path (ex. MetaData.GetString("SERIES.DATE")).
        /// </summary>
        /// <param name="path">Path to the node.</param>
        /// <returns></returns>
        public string GetString(string path)
        {
            // Frames are searched in order and the first frame holding the path wins. An empty
            // string is returned when no frame has it.
            foreach (var node in MetaNodes)
            {
                if (node.Contains(path))
                {
                    return node.GetStringValue(path);
                }
            }
            return "";
        }

        public bool Contains(string path)
        {
            foreach (var node in MetaNodes)
            {
                if (node.Contains(path))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The members without a frame argument act on frame 0 only. They throw if there are no
        /// frames or if the path is missing in frame 0, even when a later frame has it.
        /// </summary>
        public MetaNode GetNode(string path)
        {
            return MetaNodes[0].GetNode(path);
        }

        public void SetValue(string path, object value)
        {
            // The whole path must already exist in frame 0, because the dictionary indexer throws
            // on a missing name. The Value setter also resets ValueType to the new value's type.
            MetaNodes[0][path].Value = value;
        }

        /// <summary>
        /// Overwrites the value where a frame already has a child called name, and adds it where it
        /// does not. It can be called repeatedly without the duplicate-name exception that Add
        /// throws.
        /// </summary>
        public void SetAll(string name, object value)
        {
            foreach (var node in MetaNodes)
            {
                if (node.Contains(name))
                {
                    // The indexer looks up a direct child only, so a dotted name matched by
                    // Contains here is not found. It then throws instead of updating.
                    node[name].Value = value;
                }
                else
                {
                    node.Add(name, value);
                }
            }
        }

        public T GetValue<T>(string path)
        {
            return MetaNodes[0].GetValue<T>(path);
        }

        public T GetValue<T>()
        {
            return MetaNodes[0].GetValue<T>();
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// from the given <paramref name="path"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<T> GetValues<T>(string path)
        {
            return MetaNodes[0].GetValues<T>(path);
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetValues<T>()
        {
            return MetaNodes[0].GetValues<T>();
        }

        public MetaNode GetNode(string path, int frame)
        {
            return MetaNodes[frame].GetNode(path);
        }

        public T GetValue<T>(string path, int frame)
        {
            return MetaNodes[frame].GetValue<T>(path);
        }

        public T GetValue<T>(int frame)
        {
            return MetaNodes[frame].GetValue<T>();
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// from the given <paramref name="path"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<T> GetValues<T>(string path, int frame)
        {
            return MetaNodes[frame].GetValues<T>(path);
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetValues<T>(int frame)
        {
            return MetaNodes[frame].GetValues<T>();
        }

        /// <summary>
        /// Constructor that initializes class with value set to input node
        /// </summary>
        /// <param name="node">Metadata node to clone and add</param>
        public ImageMetaData(MetaNode node)
        {
            MetaNodes = new MetaNode[1];
            // The node is cloned, so later changes to the caller's node do not reach this
            // metadata. Clone throws for value types other than string, double, bool and DateTime.
            MetaNodes[0] = node.Clone();
        }

        public MetaNode this[int frame]
        {
            get { return MetaNodes[frame]; }
            // Stores the node itself, not a copy, so later edits through either reference are
            // shared.
            set { MetaNodes[frame] = value; }
        }
        public void Add(string path, object value, int frame)
        {
            MetaNodes[frame].Add(path, value);
        }

        public void Add(string path, object value)
        {
            MetaNodes[0].Add(path, value);
        }

        /// <summary>
        /// Unlike SetAll, this throws on the first frame that already has a child with this name.
        /// Frames before that one keep the added value.
        /// </summary>
        public void AddAll(string path, object value)
        {
            foreach (MetaNode node in MetaNodes)
            {
                node.Add(path, value);
            }
        }

        public ImageMetaData Clone()
        {
            // Each frame is cloned deeply, so the copy shares no nodes with this instance. The
            // root nodes made by the constructor are replaced.
            ImageMetaData m = new ImageMetaData(MetaNodes.Length);
            for (int i = 0; i < MetaNodes.Length; i++)
            {
                m.MetaNodes[i] = MetaNodes[i].Clone();
            }
            return m;
        }

        /// <summary>
        /// Creates a new ImageMetaData with only one Meta node with the same value as the first slice
        /// </summary>
        /// <returns></returns>
        public ImageMetaData CloneSingle()
        {
            // Always holds exactly one frame. If this instance has none, that frame stays an empty
            // root node.
            ImageMetaData m = new ImageMetaData(1);
            if (MetaNodes.Length > 0)
            {
                m.MetaNodes[0] = MetaNodes[0].Clone();
            }
            return m;
        }

        /// <summary>
        /// Returns a formatted string with the patient and series information
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // The markup uses b and color tags for rich-text display. Missing fields appear as
            // empty text between the tags.
            return "<b>ID:</b> <color=#90EE90>" + PatientID + "</color>\r\n" +
            "<b>Name:</b> <color=#90EE90>" + PatientName + "</color>\r\n" +
            "<b>Birth Date:</b> <color=#90EE90>" + PatientBirthDate + "</color>\r\n" +
            "<b>Sex:</b> <color=#90EE90>" + PatientSex + "</color>\r\n" +
            "<b>Age:</b> <color=#90EE90>" + PatientAge + "</color>\r\n" +
            "<b>Weight:</b> <color=#90EE90>" + PatientWeight + "</color>\r\n" +
            "<b>Pos:</b> <color=#90EE90>" + PatientPosition + "</color>\r\n" +
            "<b>Date:</b> <color=#90EE90>" + SeriesDate + "</color>\r\n" +
            "<b>Frame Of Reference:</b> <color=#90EE90>" + FrameOfReferenceUID + "</color>";
        }
    }
}
