/*
 * Holds one frame's settings from an Interfile header: data file, quantification factor, timing,
 * correction factors, data offset and frame number. The constructor reads them from one header and
 * keeps a second header as the base. ToString writes the current values into that base header and
 * prints it, so each call changes the base header. Frames sort by frame number, and the tree-node
 * members expose them for display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ValleVik.Image.Interfile
{
    class InterfileFrameHeader : Common.ITreeNode, IComparable<InterfileFrameHeader>
    {
        InterfileFullHeader baseHeader;

        System.IO.FileInfo dataFile; // name of data file
        double qFactor; // quantification factor; if factor != 1 --> data must multiplied by this factor to get the readout data					
        Common.TimeQuantity startTime; // image relative start time, in seconds				
        Common.TimeQuantity duration; // image duration, in seconds
        ImageCorrection deadTime; // dead time correction factor
        ImageCorrection decay1; // decay correction factor
        ImageCorrection decay2; // second decay correction factor
        int dataStart; // in bytes

        int frame;

        /// <summary>
        /// The values come from h, and b is only kept for ToString. Missing keys fall back to
        /// neutral defaults: factors of 1, times of 0 and an offset of 0.
        /// </summary>
        public InterfileFrameHeader(InterfileFullHeader h, InterfileFullHeader b)
        {
            this.baseHeader = b;

            string name = h.GetString("!name of data file", string.Empty);
            // With no data file name, DataFile stays unset.
            if (name != string.Empty)
                this.DataFile = new System.IO.FileInfo(name);
            this.QuantificationFactor = h.GetFloat("quantification factor", 1.0f);
            this.StartTime = new Common.TimeQuantity(h.GetFloat("image relative start time", 0.0f), Common.TimeUnit.Second);
            this.Duration = new Common.TimeQuantity(h.GetFloat("image duration", 0.0f), Common.TimeUnit.Second);
            this.DeadTimeCorrection = new ImageCorrection(ImageCorrection.CorrectionType.DeadTime, h.GetFloat("dead time correction factor", 1.0f), false);
            this.DecayCorrection = new ImageCorrection(ImageCorrection.CorrectionType.Decay, h.GetFloat("decay correction factor", 1.0f), false);
            this.DecayCorrection2 = new ImageCorrection(ImageCorrection.CorrectionType.Decay, h.GetFloat("decay correction factor2", 1.0f), false);
            // The block form wins, so block 3 gives 3 * 2048 = 6144 bytes. The byte offset key is
            // read only when that product is 0, because the key is missing or the block is 0.
            this.StartByte = h.GetInt("!data starting block", 0) * 2048;
            if (this.StartByte == 0)
                this.StartByte = h.GetInt("!data offset in bytes", 0);
            this.Frame = h.GetInt("frame", 0);
        }

        #region Public Properties

        public System.IO.FileInfo DataFile
        {
            get { return dataFile; }
            set { dataFile = value; }
        }

        public double QuantificationFactor
        {
            get { return qFactor; }
            set { qFactor = value; }
        }

        public Common.TimeQuantity StartTime
        {
            get { return startTime; }
            set { startTime = value; }
        }

        public Common.TimeQuantity Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public ImageCorrection DeadTimeCorrection
        {
            get { return deadTime; }
            set { deadTime = value; }
        }

        public ImageCorrection DecayCorrection
        {
            get { return decay1; }
            set { decay1 = value; }
        }

        public ImageCorrection DecayCorrection2
        {
            get { return decay2; }
            set { decay2 = value; }
        }

        public int StartByte // in readout bytes
        {
            get { return dataStart; }
            set { dataStart = value; }
        }

        public int Frame
        {
            get { return frame; }
            set { frame = value; }
        }
        #endregion

        public int CompareTo(InterfileFrameHeader other)
        {
            // A null other gives -1, which sorts this header first. Otherwise the frame numbers
            // decide, so two headers with the same frame compare as 0.
            if ((object)other == null)
                return -1;
            return this.Frame.CompareTo(other.Frame);
        }

        # region TreeNode members

        public IList<Common.ITreeNode> Childs
        {
            get
            {
                // Each get builds a new list, so changes made to it never reach this header.
                IList<Common.ITreeNode> temp = new List<Common.ITreeNode>();
                temp.Add(new HeaderNode("Frame", this.Frame));
                temp.Add(new HeaderNode("Frame start", this.StartTime));
                temp.Add(new HeaderNode("Frame duration", this.Duration));
                temp.Add(new HeaderNode("File", this.DataFile));
                return temp;
            }
        }

        public string Name
        {
            get { return this.Frame.ToString(); }
        }

        /// <summary>
        /// Value always reads as null, and setting it has no effect.
        /// </summary>
        public object Value
        {
            get
            {
                return null;
            }
            set
            {
            }
        }
        #endregion

        public override string ToString()
        {
            // These calls write through to the kept base header, overwriting any keys it already
            // has, so the printed text carries this frame's values. The offset is always written
            // under the byte key, using the value the constructor computed.
            baseHeader.GetOrAdd("frame").SetValue(Frame);
            baseHeader.GetOrAdd("!name of data file").SetValue(DataFile.Name);
            baseHeader.GetOrAdd("quantification factor").SetValue(QuantificationFactor);
            baseHeader.GetOrAdd("image relative start time").SetValue(StartTime.Value);
            baseHeader.GetOrAdd("image duration").SetValue(Duration.Value);
            baseHeader.GetOrAdd("dead time correction factor").SetValue(DeadTimeCorrection.Coefficient);
            baseHeader.GetOrAdd("decay correction factor").SetValue(DecayCorrection.Coefficient);
            baseHeader.GetOrAdd("decay correction factor2").SetValue(DecayCorrection2.Coefficient);
            baseHeader.GetOrAdd("!data offset in bytes").SetValue(StartByte);

            return baseHeader.ToString();
        }
    }
}
