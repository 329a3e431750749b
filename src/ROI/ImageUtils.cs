/*
 * Static helpers for voxel masks and single-value image operations. InverseOperation and
 * NormalizationOperation match the ImageOperation delegate: each maps one float using a parameter
 * array. The two Bresenham routines rasterise a straight segment between two points into a
 * MaskImage, setting each hit voxel to 1 in place and returning the in-bounds voxels in order from
 * the start point to the end point. The 2D routine needs the endpoints to share one coordinate and
 * draws in that plane. The class also holds a table of the 26 neighbour offsets and a shared
 * window length value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValleVik.Common;
using ValleVik.Image;

namespace ValleVik.ROI
{
    public sealed class ImageUtils
    {

        /// <summary>
        /// A delegate that represents an operation that can be performed on an ImageData object.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public delegate float ImageOperation(float value, float[] parameters);

        /// <summary>
        /// An inverse image operation that can be given to voxelwiseOperation(). Usually this operation
        /// is used after an inverse image operation to de-normalize an image.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="minmax"></param>
        /// <returns></returns>
        public static float InverseOperation(float value, float[] minmax)
        {
            // The result equals minmax[0] + minmax[1] - value, so the range is mirrored: the
            // minimum maps to the maximum and back. With minmax {2, 10}, a value of 3 gives (3 -
            // 2) * -1 + 10 = 9, and 10 gives 2.
            return (value-minmax[0]) * -1 + minmax[1];
        }

        /// <summary>
        /// A normalization operation that can be given to VoxelwiseOperation(). Usually this operation
        /// is used before any image operation to normalize the values between 0 and 1.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="p"></param>
        /// <returns></returns>
        public static float NormalizationOperation(float value, float[] p)
        {
            // With p = {-min, 1 / (max - min)} this maps [min, max] onto [0, 1]. For min 2 and max
            // 10, p is {-2, 0.125}, and a value of 6 gives (6 - 2) * 0.125 = 0.5.
            return (float)((value + p[0]) * p[1]);
        }

        /// <summary>
        /// Holds 26 offsets, each non-zero combination of -1, 0 and 1 over the three axes exactly
        /// once: 8 in the plane z = 0 and 9 each in z = -1 and z = 1, with the origin left out.
        /// readonly fixes only the array reference, so its elements can still be replaced.
        /// </summary>
        public static readonly Point[] surroundings = new Point[] {
                new Point(-1  , 1 , 0), new Point( 1 , 0 , 0), new Point(-1  ,-1 , 0),
                new Point( 0  , 1 , 0), new Point( 1 ,-1 , 0), new Point(-1  , 0 , 0),
                new Point( 1  , 1 , 0), new Point( 0 ,-1 , 0), new Point( 0  ,-1 ,-1),
                new Point( 0  , 0 ,-1), new Point( 0 , 1 ,-1), new Point(-1  ,-1 ,-1),
                new Point(-1  , 0 ,-1), new Point(-1 , 1 ,-1), new Point( 1  ,-1 ,-1),
                new Point( 1  , 0 ,-1), new Point( 1 , 1 ,-1), new Point( 0  ,-1 , 1),
                new Point( 0  , 0 , 1), new Point( 0 , 1 , 1), new Point(-1  ,-1 , 1),
                new Point(-1  , 0 , 1), new Point(-1 , 1 , 1), new Point( 1  ,-1 , 1),
                new Point( 1  , 0 , 1), new Point( 1 , 1 , 1)
            };


        /// <summary>
        /// Both endpoints are truncated to voxels, a 3D Bresenham walk is run along the axis with
        /// the largest span, and the points outside the mask are dropped. Every kept point is set
        /// to 1 in the caller's mask and added to the returned list.
        /// </summary>
        public static List<ValleVik.Common.Point> maskBresenhamLine3D(ref MaskImage mask, ValleVik.Common.Point a, ValleVik.Common.Point b)
        {
            // The (int) casts truncate toward zero, so 2.7 becomes 2 and -0.5 becomes 0.
            ValleVik.Common.Point ai = new Point((int)a.X, (int)a.Y, (int)a.Z);
            ValleVik.Common.Point bi = new Point((int)b.X, (int)b.Y, (int)b.Z);

            ValleVik.Common.Point n = bi - ai;

            // N is the largest per-axis span plus one, which is the number of points the walk
            // records. From (0,0,0) to (4,2,1), n is (4,2,1) and N = 5, so each loop fills the
            // arrays exactly.
            double N = Math.Max(Math.Max(Math.Abs(n.X) + 1, Math.Abs(n.Y) + 1), Math.Abs(n.Z) + 1);
            double [] X = new double[(int)N];
            double [] Y = new double[(int)N];
            double [] Z = new double[(int)N];

            double x0 = ai[0];
            double y0 = ai[1];
            double z0 = ai[2];
            double x1 = bi[0];
            double y1 = bi[1];
            double z1 = bi[2];

            double dx = x1 - x0;
            double dy = y1 - y0;
            double dz = z1 - z0;

            // The deltas are doubled so that half of the dominant value, used for the starting
            // error, is a whole number (ax / 2 = |dx|).
            double ax = Math.Abs(dx) * 2;
            double ay = Math.Abs(dy) * 2;
            double az = Math.Abs(dz) * 2;

            double sx = Math.Sign(dx);
            double sy = Math.Sign(dy);
            double sz = Math.Sign(dz);

            double x = x0;
            double y = y0;
            double z = z0;

            int idx = 1;
                

            // On ties x wins over y and z, and y wins over z. If a equals b, all three deltas are
            // 0, the x branch runs, and one point is recorded.
            if (ax >= Math.Max(ay, az))
            {            // x dominant
                // Each error term starts at its own doubled delta minus |dx|. For (0,0,0) to
                // (4,2,1): ax = 8, ay = 4, az = 2, so yd = 0 and zd = -2.
                double yd = ay - ax / 2;
                double zd = az - ax / 2;

                while (true)
                {
                    X[idx - 1] = x;
                    Y[idx - 1] = y;
                    Z[idx - 1] = z;
                    idx++;

                    // The point is stored before the end test, so the end voxel is included and
                    // the loop runs exactly |dx| steps.
                    if (x == x1)
                    { // end
                        break;
                    }

                    // A minor axis moves one step when its error is non-negative, and the dominant
                    // doubled delta is then subtracted to pull the error back below zero.
                    if (yd >= 0)
                    {
                        y += sy;
                        yd -= ax;
                    }

                    if (zd >= 0)
                    {
                        z += sz;
                        zd -= ax;
                    }

                    // Tracing the example gives (0,0,0), (1,1,0), (2,1,1), (3,2,1), (4,2,1).
                    x += sx;
                    yd += ay;
                    zd += az;
                }
            }
            else if (ay >= Math.Max(ax, az))
            {            // y dominant
                // Uses the same scheme as the x branch, with y as the driving axis and ay as the
                // amount subtracted after a minor step.
                double xd = ax - ay / 2;
                double zd = az - ay / 2;

                while (true)
                {

                    X[idx - 1] = x;
                    Y[idx - 1] = y;
                    Z[idx - 1] = z;
                    idx++;

                    if (y == y1)
                    { // end
                        break;
                    }

                    if (xd >= 0)
                    {
                        x += sx;
                        xd -= ay;
                    }

                    if (zd >= 0)
                    {
                        z += sz;
                        zd -= ay;
                    }

                    y += sy;
                    xd += ax;
                    zd += az;
                }
            }
            else if (az >= Math.Max(ax, ay))
            {            // z dominant
                // Uses the same scheme with z driving. The end test on z is reached after exactly
                // |dz| steps.
                double xd = ax - az / 2;
                double yd = ay - az / 2;

                while (true)
                {
                    X[idx - 1] = x;
                    Y[idx - 1] = y;
                    Z[idx - 1] = z;
                    idx++;

                    if (z == z1)
                    {
                        break;
                    }


                    if (xd >= 0)
                    {
                        x += sx;
                        xd -= az;
                    }


                    if (yd >= 0)
                    {
                        y += sy;
                        yd -= az;
                    }


                    z += sz;
                    xd += ax;
                    yd += ay;
                }
            }

            List<ValleVik.Common.Point> maskedPoints = new List<ValleVik.Common.Point>();

            for (int i = 0; i < X.Length; i++ )
            {
                // Points outside the mask are skipped and left out of the returned list. X is
                // checked against columns, Y against rows and Z against planes.
                if (X[i] < 0 || Y[i] < 0 || Z[i] < 0 || X[i] >= mask.Dimensions.Columns || Y[i] >= mask.Dimensions.Rows || Z[i] >= mask.Dimensions.Planes) continue;
                mask[(int)X[i], (int)Y[i], (int)Z[i]] = 1;
                maskedPoints.Add(new ValleVik.Common.Point(X[i], Y[i], Z[i]));
            }
            
            return maskedPoints;
        }

        /// <summary>
        /// The segment is drawn in the plane where a and b share a coordinate, using a 2D midpoint
        /// walk. The walk's coordinates are mapped back to 3D, and the in-bounds voxels are set to
        /// 1 in the mask and returned.
        /// </summary>
        public static List<ValleVik.Common.Point> maskBresenhamLine2D(ref MaskImage mask, Point a, Point b)
        {
            double x0 = 0, y0 = 0, x1 = 0, y1 = 0;
            int dimCase = 0;

            // X is tested first, then Y, then Z. For a = (3,0,0) and b = (3,5,0), dimCase is 0 and
            // the line is drawn in the (Y, Z) plane even though Z also matches.
            if (a.X == b.X)
            {
                x0 = (int)a.Y;
                y0 = (int)a.Z;
                x1 = (int)b.Y;
                y1 = (int)b.Z;
                dimCase = 0;
            }
            else if (a.Y == b.Y) 
            {
                x0 = (int)a.X;
                y0 = (int)a.Z;
                x1 = (int)b.X;
                y1 = (int)b.Z;
                dimCase = 1;
            }
            else if (a.Z == b.Z) 
            {
                x0 = (int)a.X;
                y0 = (int)a.Y;
                x1 = (int)b.X;
                y1 = (int)b.Y;
                dimCase = 2;
            }
            else
            {
                // When no coordinate matches, the error is logged and x0, y0, x1, y1 and dimCase
                // keep their initial zeros.
                Common.Logger.Log.Error("Starting and ending points must be at the same plane for 2D masking");
            }


            double dx = x1 - x0;
            double dy = y1 - y0;

            // The capacity 2 * ceil(|dx| + |dy|) + 1 is at least the |major span| + 1 points a
            // walk can store. Only the first idx + 1 entries are read later.
            double[] X = new double[(int)(2 * Math.Ceiling(Math.Abs(dx) + Math.Abs(dy))) + 1];
            double[] Y = new double[X.Length];

            int idx = 0;
            double D, dE, dNE, x, y, temp;

            // When |dy| <= |dx|, x drives the walk. The four branches below cover the sign
            // combinations of dx and dy.
            if (Math.Abs(dy) <= Math.Abs(dx))
            {
                if (y1 >= y0)
                {
                    if (x1 >= x0)
                    {
                        // This is the midpoint decision. Since the coordinates are whole numbers,
                        // every D is an integer, so testing against 0.5 acts like testing against
                        // 0. For (0,0) to (4,2): D = 0, dE = 4 and dNE = -4, giving (0,0), (1,0),
                        // (2,1), (3,1), (4,2).
                        D = 2 * dy - dx;
                        dE = 2 * dy;
                        dNE = 2 * (dy - dx);

                        x = x0;
                        y = y0;
                        X[idx] = x0;
                        Y[idx] = y0;
                        while (x < x1)
                        {
                            if (D <= 0.5)
                            {
                                D = D + dE;
                                x = x + 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x + 1;
                                y = y + 1;
                            }
                            idx++;
                            X[idx] = x;
                            Y[idx] = y;
                        }
                    }
                    else
                    {
                        // Here x falls while y rises, so the signs of D and of the test are
                        // flipped. For (0,0) to (-4,2) this gives (0,0), (-1,1), (-2,1), (-3,2),
                        // (-4,2).
                        D = -2 * dy - dx;
                        dE = -2 * dy;
                        dNE = 2 * (-dy - dx);

                        x = x0;
                        y = y0;
                        X[idx] = x0;
                        Y[idx] = y0;
                        while (x > x1)
                        {
                            if (D >= 0.5)
                            {
                                D = D + dE;
                                x = x - 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x - 1;
                                y = y + 1;
                            }
                            idx++;
                            X[idx] = x;
                            Y[idx] = y;
                        }
                    }
                }
                else
                {
                    if (x1 >= x0)
                    {
                        // Here x rises while y falls. A step in x alone is taken while D >= 0.5;
                        // otherwise y also drops by one.
                        D = 2 * dy + dx;
                        dE = 2 * dy;
                        dNE = 2 * (dy + dx);

                        x = x0;
                        y = y0;
                        X[idx] = x0;
                        Y[idx] = y0;
                        while (x < x1)
                        {
                            if (D >= 0.5)
                            {
                                D = D + dE;
                                x = x + 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x + 1;
                                y = y - 1;
                            }
                            idx++;
                            X[idx] = x;
                            Y[idx] = y;
                        }
                    }
                    else
                    {
                        // Here both x and y fall. A step in x alone is taken while D <= 0.5.
                        D = -2 * dy + dx;
                        dE = -2 * dy;
                        dNE = 2 * (-dy + dx);

                        x = x0;
                        y = y0;
                        X[idx] = x0;
                        Y[idx] = y0;
                        while (x > x1)
                        {
                            if (D <= 0.5)
                            {
                                D = D + dE;
                                x = x - 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x - 1;
                                y = y - 1;
                            }
                            idx++;
                            X[idx] = x;
                            Y[idx] = y;
                        }
                    }
                }
            }
            else
            {
                // For steep lines the axes are swapped so that the original y becomes the driving
                // x, and the same four cases are reused.
                temp = x1; x1 = y1; y1 = temp;
                temp = x0; x0 = y0; y0 = temp;
                dx = x1 - x0;
                dy = y1 - y0;

                if (y1 >= y0)
                {
                    if (x1 >= x0)
                    {
                        D = 2 * dy - dx;
                        dE = 2 * dy;
                        dNE = 2 * (dy - dx);

                        x = x0;
                        y = y0;
                        // Points are stored swapped back, so X[] and Y[] stay in the original
                        // axes.
                        X[idx] = y0;
                        Y[idx] = x0;
                        while (x < x1)
                        {
                            if (D <= 0.5)
                            {
                                D = D + dE;
                                x = x + 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x + 1;
                                y = y + 1;
                            }
                            idx++;
                            X[idx] = y;
                            Y[idx] = x;
                        }
                    }
                    else
                    {
                        D = -2 * dy - dx;
                        dE = -2 * dy;
                        dNE = 2 * (-dy - dx);

                        x = x0;
                        y = y0;
                        X[idx] = y0;
                        Y[idx] = x0;
                        while (x > x1)
                        {
                            if (D >= 0.5)
                            {
                                D = D + dE;
                                x = x - 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x - 1;
                                y = y + 1;
                            }
                            idx++;
                            X[idx] = y;
                            Y[idx] = x;
                        }
                    }
                }
                else
                {
                    if (x1 >= x0)
                    {
                        D = 2 * dy + dx;
                        dE = 2 * dy;
                        dNE = 2 * (dy + dx);

                        x = x0;
                        y = y0;
                        X[idx] = y0;
                        Y[idx] = x0;
                        while (x < x1)
                        {
                            if (D >= 0.5)
                            {
                                D = D + dE;
                                x = x + 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x + 1;
                                y = y - 1;
                            }
                            idx++;
                            X[idx] = y;
                            Y[idx] = x;
                        }
                    }
                    else
                    {
                        D = -2 * dy + dx;
                        dE = -2 * dy;
                        dNE = 2 * (-dy + dx);

                        x = x0;
                        y = y0;
                        X[idx] = y0;
                        Y[idx] = x0;
                        while (x > x1)
                        {
                            if (D <= 0.5)
                            {
                                D = D + dE;
                                x = x - 1;
                            }
                            else
                            {
                                D = D + dNE;
                                x = x - 1;
                                y = y - 1;
                            }
                            idx++;
                            X[idx] = y;
                            Y[idx] = x;
                        }
                    }
                }
            }
            List<ValleVik.Common.Point> maskedPoints = new List<ValleVik.Common.Point>();


            // Each dimCase puts the fixed coordinate of a back into its own axis and maps X[] and
            // Y[] onto the other two.
            if (dimCase == 0)
            {
                for (int i = 0; i < idx+1; i++)
                {
                    // In dimCase 0, X[] holds rows and Y[] holds planes. The whole line is skipped
                    // if a.X is outside the columns.
                    if (X[i] < 0 || Y[i] < 0 || X[i] >= mask.Dimensions.Rows || Y[i] >= mask.Dimensions.Planes || a.X < 0 || a.X >= mask.Dimensions.Columns) continue;
                    mask[(int)a.X, (int)X[i], (int)Y[i]] = 1;
                    maskedPoints.Add(new ValleVik.Common.Point((int)a.X, (int)X[i], (int)Y[i]));
                   
                }
            }
            else if (dimCase == 1)
            {
           
                for (int i = 0; i < idx+1; i++)
                {
                    // In dimCase 1, X[] holds columns and Y[] holds planes, at the fixed row a.Y.
                    if (X[i] < 0 || Y[i] < 0 || X[i] >= mask.Dimensions.Columns || Y[i] >= mask.Dimensions.Planes || a.Y < 0 || a.Y >= mask.Dimensions.Rows) continue;
                    mask[(int)X[i], (int)a.Y, (int)Y[i]] = 1;
                    maskedPoints.Add(new ValleVik.Common.Point((int)X[i], (int)a.Y, (int)Y[i]));
                }
            }
            else if (dimCase == 2)
            {
 
                for (int i = 0; i < idx+1; i++)
                {
                    // In dimCase 2, X[] holds columns and Y[] holds rows, at the fixed plane a.Z.
                    if (X[i] < 0 || Y[i] < 0 || X[i] >= mask.Dimensions.Columns || Y[i] >= mask.Dimensions.Rows || a.Z < 0 || a.Z >= mask.Dimensions.Planes) continue;
                    mask[(int)X[i], (int)Y[i], (int)a.Z] = 1;
                    maskedPoints.Add(new ValleVik.Common.Point((int)X[i], (int)Y[i], (int)a.Z));
                }
            }
            return maskedPoints;
        }

        /// <summary>
        /// This field is static and not readonly, so an assignment from anywhere changes the value
        /// seen by every user.
        /// </summary>
        public static int gaussianwindowLength = 65;

    }
}
