/*
 * Lower-cases the value string of one DICOM tag and writes it back as that element's value.
 * Datasets without the tag are left alone.
 */
using System;
namespace mDcm.Data
{
    [Serializable]
    public class ToLowerDicomTransformRule : IDicomTransformRule
    {
        DicomTag _tag;

        public ToLowerDicomTransformRule(DicomTag tag)
        {
            _tag = tag;
        }

        public void Transform(DcmDataset dataset)
        {
            if (dataset.Contains(_tag))
            {
                string str = dataset.GetValueString(_tag);
                dataset.AddElementWithValueString(_tag, str.ToLower());
            }
        }

        /// <summary>
        /// Describes the rule as the quoted tag and its dictionary name, followed by "to lower
        /// case".
        /// </summary>
        public override string ToString()
        {
            string tag = string.Format("{0} {1}", _tag, _tag.Entry.Name);
            return string.Format("'{0}' to lower case", tag);
        }
    }

}
