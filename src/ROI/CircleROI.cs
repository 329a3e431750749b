/*
 * Defines a circular region of interest in one z slice, given by a centre and a radius. Fill
 * rasterises a filled disc into a mask with an integer midpoint circle walk. The walk is mirrored
 * into all eight octants, with horizontal spans filled between mirrored points. The bounding box
 * and the size come straight from the unrounded radius.
 */
using ValleVik.Common;

namespace ValleVik.ROI
{
    public class CircleROI : ROI, IGeometricalROI
    {

        public double Radius;        

        public CircleROI(double x, double y, double z, double radius) : base(ROI_Type.Circle)
        {
            this.Location = new Point(x, y, z);
            this.Radius = radius;
        }

        public CircleROI() : base(ROI_Type.Circle) { }

        public override object Clone()
        {
            return new CircleROI() { ROIName  =  this .ROIName ,Unit = this.Unit ,
                    Radius =   this.Radius, Location = new Point(this.Location)};
        }


        #region IROI Members
        public override void Fill(ref MaskImage mask, Maskable.Fill_Method method)
        {
            // Radius and centre are truncated to int, so a radius of 2.9 fills like 2. d is the
            // midpoint decision value, and incUpd and incInw are its increments for an upward step
            // and an inward step.
            int d = 1 - (int)(Radius);
            int incUpd = 1;
            int incInw = -2 * (int)(Radius);
            int Dy = 0;
            int Dx = (int)(Radius);
            int i;
            int x0 = (int)(Location.X);
            int y0 = (int)(Location.Y);
            int z = (int)(Location.Z);

            //startingPoint
            mask[(0 + x0), (int)(Radius + y0), z] = 1;
            mask[(0 + x0), (int)(-Radius + y0), z] = 1;
            mask[(int)(Radius + x0), (0 + y0), z] = 1;
            mask[(int)(-Radius + x0), (0 + y0), z] = 1;

            //D1
            for (i = (0 - (int)(Radius)); i < ((int)(Radius) - 0); i++) mask[(i + x0), (0 + y0), z] = 1;
            //D10
            while (Dy < Dx)
            {

                // A non-negative decision value makes x step inward. For radius 2, d starts at −1,
                // so the first step keeps Dx = 2 and reaches (1, 2).
                if (d >= 0)
                {
                    Dx -= 1;
                    incInw += 2;
                    d += incInw;
                }
                Dy += 1;
                incUpd += 2;
                d += incUpd;

                mask[(Dy + x0), (Dx + y0), z] = 1;
                mask[(-Dy + x0), (Dx + y0), z] = 1;
                mask[(Dy + x0), (-Dx + y0), z] = 1;
                mask[(-Dy + x0), (-Dx + y0), z] = 1;
                mask[(Dx + x0), (Dy + y0), z] = 1;
                mask[(-Dx + x0), (Dy + y0), z] = 1;
                mask[(Dx + x0), (-Dy + y0), z] = 1;
                mask[(-Dx + x0), (-Dy + y0), z] = 1;
                // Each span stops one short of its right end, and the octant points just set cover
                // that pixel.
                for (i = (0 - Dy); i < (Dy - 0); i++) mask[(i + x0), (Dx + y0), z] = 1;
                for (i = (0 - Dy); i < (Dy - 0); i++) mask[(i + x0), (-Dx + y0), z] = 1;
                for (i = (0 - Dx); i < (Dx - 0); i++) mask[(i + x0), (Dy + y0), z] = 1;
                for (i = (0 - Dx); i < (Dx - 0); i++) mask[(i + x0), (-Dy + y0), z] = 1;
            }
        }

        public override void GetBoundingBox(out double[] low, out double[] high)
        {
            // Low and high share the same z, so the box is flat in depth.
            low = new double[] { Location.X - Radius, Location.Y - Radius, Location.Z };
            high = new double[] { Location.X + Radius, Location.Y + Radius, Location.Z };
        }
        #endregion

        #region IGeometricalROI Members

        public double Width
        {
            get { return 2 * Radius; }
        }

        public double Height
        {
            get { return 2 * Radius; }
        }

        #endregion
    }
}
