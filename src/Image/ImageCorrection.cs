/*
 * Describes image corrections as bit flags with a multiplicative coefficient and an applied flag,
 * and folds a set of them into one coefficient so each is applied to an image at most once.
 * HeaderNode is a named value with an ordered list of child tree nodes; it deep-copies ITreeNode
 * trees into HeaderNodes and finds, replaces or adds children by name.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using ValleVik.Common;

namespace ValleVik.Image
{
    public class ImageCorrection : IFormattable
    {
        /// <summary>
        /// Each value is a single bit, so types combine with OR. "Unknown" is bit 1, not 0; None
        /// is no bit.
        /// </summary>
        public enum CorrectionType : ushort
        {
            None = 0,
            Unknown = 1,
            Normalization = 2,
            Decay = 4,
            DeadTime = 8,
            Scatter = 16,
            Attenuation = 32,
            Calibration = 64,
            Branching = 128,
            InjectionDecay = 256
        }

        /// <summary>
        /// Cleared or set by callers through Applied; ApplyCorrections sets it after multiplying
        /// the image.
        /// </summary>
        private bool applied;
        private CorrectionType type;
        private double coefficient;

        public ImageCorrection(CorrectionType t, double c, bool a)
        {
            type = t;
            coefficient = c;
            applied = a;
        }

        /// <summary>
        /// Neutral start for combining: no type bits and coefficient 1.0, so Add multiplies from
        /// one.
        /// </summary>
        private ImageCorrection()
        {
            type = (CorrectionType)0;
            coefficient = 1.0;
            applied = true;
        }

        /// <summary>
        /// True only when every bit of t is set; e.g. type Decay|Scatter (20) with t = Decay (4)
        /// gives 20 &amp; 4 = 4, true, but with t = Decay|Attenuation (36) gives 4, false. t = None
        /// is always true.
        /// </summary>
        public bool IsCorrectedWith(CorrectionType t)
        {
            return ((ushort)type & (ushort)t) == (ushort)t;
        }

        public int NumberOfCorrections
        {
            get
            {
                int c = 0;
                ushort us = (ushort)type;
                // Counts set bits by shifting right; e.g. Decay|Scatter = 10100 in binary gives 2.
                for (; us > 0; us >>= 1)
                {
                    c += us & 1;
                }
                return c;
            }
        }

        /// <summary>
        /// Coefficients multiply and types are ORed; a type added twice still shows once in Type
        /// but its coefficient counts twice. The applied flag of this instance does not change.
        /// </summary>
        public void Add(ImageCorrection i)
        {
            coefficient *= i.Coefficient;
            type |= i.Type;
        }

        public bool Applied
        {
            get { return applied; }
            set { applied = value; }
        }

        public CorrectionType Type
        {
            get { return type; }
        }

        public double Coefficient
        {
            get { return coefficient; }
        }

        public static void ApplyCorrections(IEnumerable<ImageCorrection> corrections, Image img)
        {
            // Multiplies only by the corrections not yet applied, then marks them as applied.
            img.Multiply(CombinedCorrection(corrections, false).Coefficient);
            // The sequence is enumerated twice, so it must yield the same items both times; with
            // all already applied the image is multiplied by 1.0.
            foreach (ImageCorrection ic in corrections)
            {
                ic.Applied = true;
            }
        }

        /// <summary>
        /// E.g. a non-applied 1.2 and an applied 0.9 give 1.2 with applyAll false and 1.08 with it
        /// true; the result reads as applied because of the private constructor.
        /// </summary>
        public static ImageCorrection CombinedCorrection(IEnumerable<ImageCorrection> corrections, bool applyAll)
        {
            ImageCorrection add = new ImageCorrection();
            // only apply non-applied corrections, unless applyAll is true
            foreach (ImageCorrection ic in corrections)
            {
                if (applyAll || !ic.Applied)
                {
                    add.Add(ic);
                }
            }
            return add;
        }

        public override string ToString()
        {
            return ToString(null, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The same format string goes to the enum and the coefficient; e.g. a non-applied Decay
        /// with 1.5 and no format gives "Decay (not applied) 1.5".
        /// </summary>
        public string ToString(string format, IFormatProvider formatProvider)
        {
            return type.ToString(format) + " (" +
                (applied ? string.Empty : "not") + " applied) " + coefficient.ToString(format,
                formatProvider);
        }
    }

    /// <summary>
    /// Children are kept as ITreeNode; the members typed HeaderNode (int indexer, enumerator,
    /// CopyTo) cast with as, so a child that is not a HeaderNode shows as null.
    /// </summary>
    public class HeaderNode : ITreeNode, IList<HeaderNode>, IComparable<HeaderNode>
    {
        string nodeName;
        object val;
        List<ITreeNode> childList = new List<ITreeNode>();

        public HeaderNode()
            : this(string.Empty, null)
        { }

        public HeaderNode(string name, object v)
        {
            nodeName = name;
            val = v;
        }

        /// <summary>
        /// Copies the whole subtree recursively into new HeaderNodes; the Value object reference is
        /// shared with the source.
        /// </summary>
        public HeaderNode(ITreeNode t)
        {
            nodeName = t.Name;
            val = t.Value;
            foreach (ITreeNode it in t.Childs)
            {
                childList.Add(new HeaderNode(it));
            }
        }

        public IList<ITreeNode> Childs
        {
            get { return childList; }
        }

        public void Add(string fieldname, object o)
        {
            Add(new HeaderNode(fieldname, o));
        }

        public void Add(HeaderNode h)
        {
            childList.Add(h);
        }

        public void Add(ITreeNode t)
        {
            // Wraps t in a copy, whereas Add(IEnumerable<ITreeNode>) below stores the given nodes
            // themselves and AddRange copies each.
            childList.Add(new HeaderNode(t));
        }

        public void Add(IEnumerable<ITreeNode> t)
        {
            childList.AddRange(t);
        }

        public string Name
        {
            get { return nodeName; }
        }

        public object Value
        {
            get { return val; }
            set { val = value; }
        }

        public int IndexOf(HeaderNode item)
        {
            return childList.IndexOf(item);
        }

        /// <summary>
        /// Returns the first child whose name matches exactly (ordinal, case-sensitive), or -1.
        /// </summary>
        public int IndexOf(string name)
        {
            for (int i = 0; i < childList.Count; ++i)
            {
                if (childList[i].Name.Equals(name))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, HeaderNode item)
        {
            childList.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            childList.RemoveAt(index);
        }

        public HeaderNode this[string name]
        {
            get
            {
                // Gives null when no child matches or the match is not a HeaderNode.
                return childList.Find(delegate(ITreeNode t)
                { return t.Name.Equals(name); }) as HeaderNode;
            }
            set
            {
                // Replaces the first child with that name in place, or appends; the stored node
                // keeps its own Name even if it differs from name.
                int i = IndexOf(name);
                if (i < 0)
                {
                    Add(value);
                }
                else
                {
                    childList[i] = value;
                }
            }
        }

        #region IList<HeaderNode> Members

        public HeaderNode this[int index]
        {
            get
            {
                return childList[index] as HeaderNode;
            }
            set
            {
                childList[index] = value;
            }
        }

        #endregion

        #region ICollection<HeaderNode> Members

        public void Clear()
        {
            childList.Clear();
        }

        public bool Contains(HeaderNode item)
        {
            return childList.Contains(item);
        }

        public bool Contains(string name)
        {
            foreach (ITreeNode s in childList)
            {
                if (s.Name.Equals(name))
                {
                    return true;
                }
            }
            return false;
        }

        public void CopyTo(HeaderNode[] array, int arrayIndex)
        {
            for (int i = 0; i < childList.Count; ++i)
            {
                array[arrayIndex + i] = childList[i] as HeaderNode;
            }
        }

        public int Count
        {
            get { return childList.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(HeaderNode item)
        {
            return childList.Remove(item);
        }

        #endregion

        #region IEnumerable<HeaderNode> Members

        public IEnumerator<HeaderNode> GetEnumerator()
        {
            foreach (ITreeNode n in childList)
            {
                yield return n as HeaderNode;
            }
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return childList.GetEnumerator();
        }

        #endregion

        #region IComparable<HeaderNode> Members

        public int CompareTo(HeaderNode other)
        {
            // Orders by node name with the culture-sensitive string comparison.
            return nodeName.CompareTo(other.nodeName);
        }

        #endregion

        public void AddRange(IEnumerable<ITreeNode> t)
        {
            foreach (ITreeNode n in t)
            {
                Add(new HeaderNode(n));
            }
        }

        public void SetValue(string fieldName, object value)
        {
            // Updates the first child named fieldName, or appends a new one, so repeated calls
            // never add duplicates for a name.
            int i = IndexOf(fieldName);
            if (i < 0)
            {
                Add(fieldName, value);
            }
            else
            {
                this[i].Value = value;
            }
        }

        public object GetValue(string fieldName)
        {
            // The child must exist: with no match the indexer gives null and reading Value throws.
            return this[fieldName].Value;
        }

        public override string ToString()
        {
            return this.Name + " : " + this.Value;
        }
    }
}
