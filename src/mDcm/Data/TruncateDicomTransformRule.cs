/*
 * Shortens each value of one DICOM tag to at most a set number of characters, treating backslash
 * as the separator between multiple values. It writes the result back only when the tag is
 * present.
 */
using System;
using System.Linq;

namespace mDcm.Data
{
    [Serializable]
    public class TruncateDicomTransformRule : IDicomTransformRule
    {
        DicomTag _tag;
        int _length;

        public TruncateDicomTransformRule(DicomTag tag, int length)
        {
            _tag = tag;
            _length = length;
        }

        public void Transform(DcmDataset dataset)
        {
            if (dataset.Contains(_tag))
            {
                string[] parts;

                string str = dataset.GetValueString(_tag);

                // Splitting keeps each value limited on its own, so ABCDEF\GH with length 3
                // becomes ABC\GH rather than having the joined string cut.
                parts = str.Split('\\');

                // Values already within the length stay unchanged.
                for (int n=0;n<parts.Length;n++)
                    if (parts[n].Length > _length)
                        parts[n] = parts[n].Substring(0, _length);

                str = string.Join("\\", parts);
                dataset.AddElementWithValueString(_tag, str);
            }
        }

        public override string ToString()
        {
            string tag = string.Format("{0} {1}", _tag, _tag.Entry.Name);
            return string.Format("'{0}' truncate to {1} characters", tag, _length);
        }
    }
}
