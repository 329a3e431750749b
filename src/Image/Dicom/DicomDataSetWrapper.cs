/*
 * Presents a DICOM dataset as a tree for header display. Each read of Childs walks the dataset's
 * elements afresh and returns a new list. Plain elements become leaf nodes carrying their value
 * text. Each sequence becomes a node whose children are new wrappers around its item datasets, so
 * nested items are walked only when their own Childs is read.
 */
using System.Collections.Generic;
using mDcm.Data;
using ValleVik.Common;

namespace ValleVik.Image.Dicom
{
    /// <summary>
    /// A dataset as a header tree: one node "(gggg,eeee) Name" per element with its value as text,
    /// and per sequence one node with a child tree per item.
    /// </summary>
    internal class DicomDataSetWrapper : ITreeNode
    {
        private DcmDataset dataSet;

        public DicomDataSetWrapper(DcmDataset ds)
        {
            dataSet = ds;
        }

        public DcmDataset DataSet
        {
            get { return dataSet; }
        }

        public IList<ITreeNode> Childs
        {
            get
            {
                List<ITreeNode> l = new List<ITreeNode>();
                foreach (DcmItem item in dataSet.Elements)
                {
                    string name = item.Tag + " " + item.Tag.Entry.Name;
                    DcmItemSequence sq = item as DcmItemSequence;
                    if (sq == null)
                    {
                        l.Add(new HeaderNode(name, ((DcmElement)item).GetValueString()));
                        continue;
                    }
                    HeaderNode n = new HeaderNode(name, null);
                    foreach (DcmItemSequenceItem si in sq.SequenceItems)
                    {
                        n.Add(new DicomDataSetWrapper(si.Dataset));
                    }
                    l.Add(n);
                }
                return l;
            }
        }

        public string Name
        {
            get { return "Dicom header"; }
        }

        public object Value
        {
            get { return null; }
            // Assignments are discarded and the getter always gives null; the tree's content lies
            // only in its children.
            set { }
        }
    }
}
