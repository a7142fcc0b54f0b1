// Stand-in for fo-dicom 4's DicomDataset, DicomFileMetaInformation and DicomDatasetWalker: the items of a dataset in tag order, their getters (fo-dicom 3 and 4 styles) and the walk over them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Dicom.IO.Buffer;

namespace Dicom
{
    public class DicomDataset : IEnumerable<DicomItem>
    {
        private readonly SortedDictionary<DicomTag, DicomItem> items = new SortedDictionary<DicomTag, DicomItem>();

        /// <summary>The transfer syntax the dataset was read in, or was transcoded to.</summary>
        internal DicomTransferSyntax Syntax = DicomTransferSyntax.ExplicitVRLittleEndian;

        public DicomDataset() { }

        /// <summary>Adds the items; an item whose tag is already present throws ArgumentException.</summary>
        public DicomDataset Add(params DicomItem[] items)
        {
            foreach (var item in items)
                this.items.Add(item.Tag, item);
            return this;
        }

        public DicomDataset AddOrUpdate(params DicomItem[] items)
        {
            foreach (var item in items)
                this.items[item.Tag] = item;
            return this;
        }

        public DicomDataset Add<T>(DicomTag tag, params T[] values) => Add(CreateItem(tag, values));

        public DicomDataset AddOrUpdate<T>(DicomTag tag, params T[] values) => AddOrUpdate(CreateItem(tag, values));

        // The VR is the tag's first dictionary VR whose value type is T, else its first VR.
        private static DicomItem CreateItem<T>(DicomTag tag, T[] values)
        {
            values = values ?? new T[0];
            if (typeof(DicomDataset).IsAssignableFrom(typeof(T)))
                return new DicomSequence(tag, values.Cast<DicomDataset>().ToArray());
            DicomVR[] vrs = tag.DictionaryEntry.ValueRepresentations;
            DicomVR vr = vrs.FirstOrDefault(v => v.ValueType == typeof(T)) ?? vrs[0];
            if (vr == DicomVR.SQ)
                return new DicomSequence(tag);
            return DicomElement.Create(tag, vr, values.Cast<object>().ToArray());
        }

        public bool Contains(DicomTag tag) => items.ContainsKey(tag);

        public DicomDataset Remove(params DicomTag[] tags)
        {
            foreach (var tag in tags)
                items.Remove(tag);
            return this;
        }

        /// <summary>A copy whose sequences are copied too, so changes to the copy leave this dataset as it is.</summary>
        public DicomDataset Clone()
        {
            var clone = new DicomDataset { Syntax = Syntax };
            CopyTo(clone);
            return clone;
        }

        internal void CopyTo(DicomDataset target)
        {
            foreach (var item in items.Values)
                target.items[item.Tag] = item is DicomSequence sq ? new DicomSequence(sq.Tag, sq.Items.Select(i => i.Clone()).ToArray()) : item;
        }

        internal DicomItem GetItem(DicomTag tag) => items.TryGetValue(tag, out var item) ? item : null;

        private DicomItem Need(DicomTag tag) => GetItem(tag) ?? throw new DicomDataException("Tag: " + tag + " not found in dataset");

        private static T Value<T>(DicomItem item, int n)
        {
            if (item is T same)
                return same;
            if (item is DicomElement el)
                return el.Get<T>(n);
            throw new DicomDataException("Item " + item.Tag + " is a " + item.GetType().Name + ", not an element");
        }

        private static void NoArray<T>()
        {
            if (typeof(T).IsArray)
                throw new DicomDataException("T can't be an Array type. Use GetValues instead");
        }

        // fo-dicom 3 getters, still in 4.

        /// <summary>Value n (all values for array T, the item itself for a sequence T); throws when the tag is missing.</summary>
        public T Get<T>(DicomTag tag, int n) => Value<T>(Need(tag), n);

        public T Get<T>(DicomTag tag) => Get<T>(tag, -1);

        /// <summary>The value, or <paramref name="defaultValue"/> when the tag is missing or (for non-string T) empty.</summary>
        public T Get<T>(DicomTag tag, T defaultValue)
        {
            DicomItem item = GetItem(tag);
            if (item == null || (item is DicomElement el && el.Count == 0 && typeof(T) != typeof(string)))
                return defaultValue;
            return Value<T>(item, -1);
        }

        // fo-dicom 4 getters.

        public T GetSingleValue<T>(DicomTag tag)
        {
            NoArray<T>();
            DicomItem item = Need(tag);
            if (item is DicomElement el && el.Count != 1)
                throw new DicomDataException("Tag: " + tag + " has " + el.Count + " values, not one");
            return Value<T>(item, 0);
        }

        public T GetSingleValueOrDefault<T>(DicomTag tag, T defaultValue)
        {
            NoArray<T>();
            return GetItem(tag) is DicomElement el && el.Count == 1 ? el.Get<T>(0) : defaultValue;
        }

        public T GetValue<T>(DicomTag tag, int index)
        {
            NoArray<T>();
            if (index < 0)
                throw new ArgumentOutOfRangeException(nameof(index));
            return Value<T>(Need(tag), index);
        }

        public T[] GetValues<T>(DicomTag tag) => Value<T[]>(Need(tag), -1);

        public T GetValueOrDefault<T>(DicomTag tag, int index, T defaultValue)
        {
            NoArray<T>();
            return GetItem(tag) is DicomElement el && index >= 0 && index < el.Count ? el.Get<T>(index) : defaultValue;
        }

        public bool TryGetValue<T>(DicomTag tag, int index, out T value)
        {
            NoArray<T>();
            value = default(T);
            if (!(GetItem(tag) is DicomElement el) || index < 0 || index >= el.Count)
                return false;
            try
            {
                value = el.Get<T>(index);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public DicomSequence GetSequence(DicomTag tag) => Need(tag) as DicomSequence ?? throw new DicomDataException("Tag: " + tag + " is not a sequence");

        public string GetString(DicomTag tag) => Value<string>(Need(tag), -1);

        public int GetValueCount(DicomTag tag)
        {
            DicomItem item = Need(tag);
            return item is DicomSequence sq ? sq.Items.Count : item is DicomFragmentSequence fs ? fs.Fragments.Count : ((DicomElement)item).Count;
        }

        public IEnumerator<DicomItem> GetEnumerator() => items.Values.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The file meta information (group 0002) of a DICOM file.</summary>
    public class DicomFileMetaInformation : DicomDataset
    {
        public DicomUID MediaStorageSOPClassUID
        {
            get => GetSingleValueOrDefault<DicomUID>(DicomTag.MediaStorageSOPClassUID, null);
            set => AddOrUpdate(DicomTag.MediaStorageSOPClassUID, value);
        }

        public DicomUID MediaStorageSOPInstanceUID
        {
            get => GetSingleValueOrDefault<DicomUID>(DicomTag.MediaStorageSOPInstanceUID, null);
            set => AddOrUpdate(DicomTag.MediaStorageSOPInstanceUID, value);
        }

        public DicomTransferSyntax TransferSyntax
        {
            get => Contains(DicomTag.TransferSyntaxUID) ? DicomTransferSyntax.Parse(GetString(DicomTag.TransferSyntaxUID)) : null;
            set => AddOrUpdate(DicomTag.TransferSyntaxUID, value.UID);
        }
    }

    public interface IDicomDatasetWalker
    {
        void OnBeginWalk();
        bool OnElement(DicomElement element);
        bool OnBeginSequence(DicomSequence sequence);
        bool OnBeginSequenceItem(DicomDataset dataset);
        bool OnEndSequenceItem();
        bool OnEndSequence();
        bool OnBeginFragment(DicomFragmentSequence fragment);
        bool OnFragmentItem(IByteBuffer item);
        bool OnEndFragmentItem();
        bool OnEndFragment();
        void OnEndWalk();
    }

    /// <summary>Calls a walker for every item, depth first; a callback returning false ends the walk.</summary>
    public class DicomDatasetWalker
    {
        private readonly IEnumerable<DicomItem> items;

        public DicomDatasetWalker(IEnumerable<DicomItem> items) { this.items = items; }

        public void Walk(IDicomDatasetWalker walker)
        {
            walker.OnBeginWalk();
            Walk(walker, items);
            walker.OnEndWalk();
        }

        private static bool Walk(IDicomDatasetWalker walker, IEnumerable<DicomItem> items)
        {
            foreach (DicomItem item in items)
            {
                if (item is DicomElement el)
                {
                    if (!walker.OnElement(el))
                        return false;
                }
                else if (item is DicomSequence sq)
                {
                    if (!walker.OnBeginSequence(sq))
                        return false;
                    foreach (DicomDataset ds in sq.Items)
                        if (!walker.OnBeginSequenceItem(ds) || !Walk(walker, ds) || !walker.OnEndSequenceItem())
                            return false;
                    if (!walker.OnEndSequence())
                        return false;
                }
                else if (item is DicomFragmentSequence fs)
                {
                    if (!walker.OnBeginFragment(fs))
                        return false;
                    foreach (IByteBuffer fragment in fs.Fragments)
                        if (!walker.OnFragmentItem(fragment) || !walker.OnEndFragmentItem())
                            return false;
                    if (!walker.OnEndFragment())
                        return false;
                }
            }
            return true;
        }
    }
}
