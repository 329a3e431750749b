using System;

namespace ValleVik.ROI
{
	/// <summary>A Volume-of-interest, which is abstract.</summary>
	public abstract class VOI : Maskable
	{
		/// <summary>
		/// An empty name by default, so ToString never prints null.
		/// </summary>
		public string Name = "";
		/// <summary>An RGB color from 0 to 255</summary>
		public byte[] Color
		{
			get
			{
				return color;
			}
			set 
			{ 
				// Only three-element arrays are accepted; the array itself is stored, so later
				// changes made by the caller show in this VOI.
				if(value.Length != 3)
					throw new System.InvalidOperationException("RGB color must have exactly 3 values");
				color = value;
			}
		}

		byte[] color = new byte[3];

		/// <summary>Creates new VOI</summary>
		protected VOI() {}

		/// <summary>Gets VOI details as string</summary>
		/// <returns>VOI as string</returns>
		public override String ToString()
		{
			return "VOI[name=" + this.Name + " color=" + this.color[0] + "," + this.color[1] + "," + this.color[2] + "]";
		}
	}
}
