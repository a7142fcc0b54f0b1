/*
 * Rewrites a DICOM dataset in place according to a DicomAnonymizerScheme. Tags marked for removal
 * and private tags the scheme does not cover are deleted, sequences are processed recursively, and
 * UID and string values are swapped for generated ones. Replacements are cached on the instance,
 * so each non-blank original value maps to the same replacement in every dataset passed to the
 * same anonymizer. SetPatientData separately writes a cached anonymized patient ID and name, keyed
 * by the caller's id.
 */
using Dicom;
using Dicom.IO;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Mice.Utility.IO.Dicom
{
    class DicomAnonymizer
    {
        /// <summary>
        /// Original UID to generated UID, shared by all Anonymize calls on this instance so that
        /// references between datasets stay consistent.
        /// </summary>
        private Dictionary<string, string> keysUID = new Dictionary<string, string>();
        /// <summary>
        /// Original string value to its 10-character hex replacement, kept across calls in the same
        /// way as keysUID.
        /// </summary>
        private Dictionary<string, string> keysStringTags = new Dictionary<string, string>();
        /// <summary>
        /// Every patient ID handed out so far; GetAnonPatID retries until it produces one that is
        /// not in this set.
        /// </summary>
        private Dictionary<string, bool> generatedIDs = new Dictionary<string, bool>();

        public Dictionary<String, String[]> KeysPatientID = new Dictionary<String, String[]>();

        private DicomUIDGenerator uidGenerator = new DicomUIDGenerator();
        private Random rand = new Random();

      

        public void Anonymize(DicomDataset dataset, DicomAnonymizerScheme scheme)
        {
            var purge = new List<DicomTag>();
        
            // Iterates over a copy of the items so the AddOrUpdate calls below can change the
            // dataset without disturbing the loop.
            foreach (var item in dataset.ToList())
            {
                var action = scheme.GetAction(item.Tag);

                // Private tags are removed unless the scheme gives them, or a tag whose private
                // creator they are, an explicit action. Removal waits until after the loop.
                if (action == DicomAnonymizerScheme.TagAction.Remove || (item.Tag.IsPrivate && !scheme.TagDictionary.ContainsKey(item.Tag) && !scheme.TagDictionary.Keys.Any(t => t.Group == item.Tag.Group && t.Element >> 8 == item.Tag.Element)))
                {
                    purge.Add(item.Tag);
                    continue;
                }
                else
                {
                    if (item.ValueRepresentation == DicomVR.SQ)
                    {
                        // Sequence items are anonymized recursively with the same scheme and
                        // caches, while the sequence element itself is kept.
                        var sq = (DicomSequence)item;
                        foreach (var tmpItem in sq.Items)
                        {
                            Anonymize(tmpItem, scheme);
                        }
                    }
                    else
                    {
                        if (action == DicomAnonymizerScheme.TagAction.ReplaceUID)
                        {
                            // Get falls back to a single empty string when the tag has no value,
                            // and GetAnonUID passes that through as empty.
                            dataset.AddOrUpdate(item.Tag, GetAnonUID(dataset.Get(item.Tag, new string[] { "" })));
                            continue;
                        }
                        if (action == DicomAnonymizerScheme.TagAction.ReplaceString)
                        {
                            dataset.AddOrUpdate(item.Tag, GetAnonString(dataset.Get(item.Tag, new string[] { "" })));
                            continue;
                        }
                        
                    }
                }
            }
            dataset.Remove(purge.ToArray());
        }
        public void SetPatientData(string id, DicomDataset dataset, int idLength)
        {
            if (!KeysPatientID.ContainsKey(id))
            {
                // The first call for an id creates the pair, and later calls with the same id
                // reuse it, so all datasets of one patient receive the same ID and name.
                String[] patData = new String[2] { GetAnonPatID(idLength), NameGenerator.GetRandomName() };
                KeysPatientID.Add(id, patData);
            }

            dataset.AddOrUpdate(DicomTag.PatientID, KeysPatientID[id][0]);
            dataset.AddOrUpdate(DicomTag.PatientName, KeysPatientID[id][1]);
        }
        private string GetAnonPatID(int length)
        {
            // A GUID without dashes is 32 hex characters, so length must be between 0 and 32 or
            // Substring throws.
            string id = Guid.NewGuid().ToString().Replace("-", "").Substring(0, length);
            while (generatedIDs.ContainsKey(id) == true)
            {
                id = Guid.NewGuid().ToString().Replace("-", "").Substring(0, length);
            }
            generatedIDs.Add(id, true);
            return id;
        }

        private string[] GetAnonString(string[] val)
        {
            String[] uNew = new String[val.Length];
            for (int i = 0; i < val.Length; i++)
            {
                // Blank values become an empty string instead of being mapped; for example {"ABC",
                // "  "} becomes {ten hex characters, ""}.
                if (val[i].Trim().Length == 0)
                {
                    uNew[i] = val[i].Trim();
                    continue;
                }

                if (!keysStringTags.ContainsKey(val[i]))
                {
                    keysStringTags.Add(val[i], Guid.NewGuid().ToString().Replace("-", "").Substring(0, 10));
                }
                uNew[i] = keysStringTags[val[i]];
            }
            return (uNew);
        }
        private string[] GetAnonUID(string[] uid)
        {
            String[] uNew = new String[uid.Length];
            for (int i = 0; i < uid.Length; i++)
            {
                if (uid[i].Trim().Length == 0)
                {
                    uNew[i] = uid[i].Trim();
                    continue;
                }

                if (!keysUID.ContainsKey(uid[i]))
                {
                    keysUID.Add(uid[i], GetUID());
                }
                uNew[i] = keysUID[uid[i]];
            }
            return (uNew);
        }
        private string GetUID()
        {
            string uid = uidGenerator.Generate().UID;

            // DICOM limits a UID to 64 characters. Random decimal digits are appended until the
            // generated UID reaches that length, and a UID already that long is left unchanged.
            while (uid.Length < 64)
            {
                uid = uid + rand.Next(0, 9);
            }

            return (uid);
        }
    }
}
