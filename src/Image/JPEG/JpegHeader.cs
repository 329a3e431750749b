/*
 * Exposes a System.Drawing Bitmap through the ImageHeader properties. Each getter computes its
 * value from the bitmap stored at construction, so the header follows that bitmap's pixel size and
 * physical dimensions.
 */
using System.Drawing;

namespace ValleVik.Image.JPEG
{
	class JpegHeader : ImageHeader
	{
		private System.Drawing.Bitmap bm;

	    public JpegHeader(Bitmap b)
		{
	        bm = b;
		}

        public override Dimensions Dimensions
        {
            get
            {
                return new Dimensions(bm.Width, bm.Height);
            }
            set
            {
                
            }
        }

        public override DataType Datatype
        {
            get {   
                return (DataType) DataEncoding.Default;
            }
            set { }
        }

        public override Voxel VoxelSize
        {
            get { 
                // Voxel width and height are physical size divided by pixel count. For example, a
                // physical width of 512 over 256 pixels gives 2.
                return new Voxel(bm.PhysicalDimension.Width / bm.Size.Width, 
                                 bm.PhysicalDimension.Height / bm.Size.Height,
                                 bm.PhysicalDimension.Width / bm.Size.Width + bm.PhysicalDimension.Height / bm.Size.Height / 2); 
        }
            set {}
        }
	}
}
