/*
 * Strips a fixed string from the start, the end or both ends of one DICOM tag's value. It removes
 * repeated copies until none is left and writes the result back, but only when the tag is present.
 */
using System;
namespace mDcm.Data
{
    [Serializable]
    public class TrimStringDicomTransformRule : IDicomTransformRule
    {
        DicomTag _tag;
        string _trim;
        DicomTrimPosition _position;

        public TrimStringDicomTransformRule(DicomTag tag, DicomTrimPosition position, string trim)
        {
            _tag = tag;
            _trim = trim;
            _position = position;
        }

        public void Transform(DcmDataset dataset)
        {
            if (dataset.Contains(_tag))
            {
                string str = dataset.GetValueString(_tag);

                if (_position == DicomTrimPosition.Start || _position == DicomTrimPosition.Both)
                {
                    // Whole copies of _trim are removed, not single characters, so with _trim ab
                    // the value ababx becomes x.
                    while (str.StartsWith(_trim))
                        str = str.Substring(_trim.Length);
                }
                if (_position == DicomTrimPosition.End || _position == DicomTrimPosition.Both)
                {
                    // For Both, the end is trimmed after the start, so with _trim ^ the value
                    // ^^abc^ becomes abc.
                    while (str.EndsWith(_trim))
                        str = str.Substring(0, str.Length - _trim.Length);
                }

                dataset.AddElementWithValueString(_tag, str);
            }
        }

        public override string ToString()
        {
            string tag = string.Format("{0} {1}", _tag, _tag.Entry.Name);
            // The position name is lower-cased to read as part of the sentence, for example "trim
            // '0' from start".
            return string.Format("'{0}' trim '{1}' from {2}", tag, _trim, _position.ToString().ToLower());
        }
    }
}
