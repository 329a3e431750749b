/*
 * Serves as a base for named regions of interest with a type, a data unit and a location, plus a
 * mask operation shared by all of them. BoundaryFillRegionGrow works on one plane of a mask. It
 * sets to 1 every pixel that cannot be reached from the image edge without passing next to a pixel
 * valued 1, so closed outlines become solid regions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ValleVik.Common;

namespace ValleVik.ROI
{
    public abstract class ROI : Maskable, ICloneable
    {
        public string ROIName;
        public readonly ROI_Type RoiType;
        public DataUnit Unit = DataUnit.Unknown;
        public Point Location = new Point();


        /// <summary>
        /// The name defaults to '.' here. The type-only constructor leaves the name null, and
        /// RoiType cannot change after construction.
        /// </summary>
        public ROI()
        {
            ROIName = ".";
        }
        public ROI(ROI_Type roiType)
        {
            RoiType = roiType;
        }
        public ROI(string name, ROI_Type roiType, double x, double y, double z)
        {
            ROIName = name;
            RoiType = roiType;
            Location = new Point(x, y, z);
        }
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("ROI[");
            sb.Append("name=");
            sb.Append(ROIName);
            sb.Append(" type=");
            sb.Append(RoiType);
            sb.Append(" loc=");
            sb.Append(Location);
            sb.Append(" unit=");
            sb.Append(Unit);
            sb.Append("]");
            return sb.ToString();
        }

        //8cube
        static readonly int[,] surroundings = new int[,] { { -1, 1, 0 }, { 1, 0, 0 }, { -1, -1, 0 }, { 0, 1, 0 }, { 1, -1, 0 }, { -1, 0, 0 }, { 1, 1, 0 }, { 0, -1, 0 },
                                                      {0, -1, -1},       {0, 0, -1},   {0, 1, -1}, { -1, -1, -1}, { -1, 0, -1}, { -1, 1, -1}, { 1, -1, -1}, { 1, 0, -1}, { 1, 1, -1},
                                                      {0, -1, 1},        {0, 0, 1},    {0, 1, 1},  { -1, -1, 1}, { -1, 0, 1}, { -1, 1, 1}, { 1, -1, 1}, { 1, 0, 1}, { 1, 1, 1}};

        /// <summary>
        /// Flood-fills outward from every edge pixel whose mask value is 0, using a BitArray over
        /// the whole mask offset by planeStart. The first 8 rows of surroundings are the in-plane
        /// neighbours. The 26-row pass reads only x and y, so out-of-plane rows repeat in-plane
        /// offsets or the point itself, and the filled check skips those.
        /// </summary>
        public void BoundaryFillRegionGrow(ref MaskImage mask, int plane_i)
        {
            Queue<int[]> q = new Queue<int[]>(1024);
            int[] curPoint = new int[2];
            int[] newPoint = new int[2];
            int planeStart = mask.Dimensions.PlaneSize * plane_i;
            int i = 0;
            System.Collections.BitArray filled = new System.Collections.BitArray(mask.Length);
            filled.SetAll(false);

            for (int yi = 0; yi < mask.Dimensions.Rows; yi++)
            {
                for (int xi = 0; xi < mask.Dimensions.Columns; xi++)
                {
                    // only points on the edge of the image are used as seeds.
                    if ((xi > 0) && (xi < mask.Dimensions.Columns - 1) && (yi > 0) && (yi < mask.Dimensions.Rows - 1))
                        continue;

                    // An edge pixel already reached by an earlier seed's fill is not seeded again.
                    if (filled[planeStart + yi * mask.Dimensions.Columns + xi] == false && mask[planeStart + yi * mask.Dimensions.Columns + xi] == 0)
                    {
                        filled[planeStart + yi * mask.Dimensions.Columns + xi] = true;
                        q.Enqueue(new int[] { xi, yi });
                        while (q.Count != 0)
                        {
                            curPoint = q.Dequeue();
                            // A point with a 1 among its 8 neighbours is marked but not expanded.
                            // So the fill never steps onto an outline pixel, and an outline joined
                            // only diagonally still blocks it.
                            for (i = 0; i < 8; i++)
                            {
                                newPoint[0] = curPoint[0] + surroundings[i, 0];
                                newPoint[1] = curPoint[1] + surroundings[i, 1];
                                if ((newPoint[0] >= 0) && (newPoint[1] >= 0) && (newPoint[0] < mask.Dimensions.Columns) && (newPoint[1] < mask.Dimensions.Rows) && (mask[(planeStart) + (newPoint[1] * mask.Dimensions.Columns) + newPoint[0]]) == 1)
                                    break;
                            }
                            // Only points with no 1 nearby enqueue their unmarked neighbours,
                            // whatever those neighbours' mask values are.
                            if (i >= 8)
                                for (i = 0; i < 26; i++)
                                {
                                    newPoint[0] = curPoint[0] + surroundings[i, 0];
                                    newPoint[1] = curPoint[1] + surroundings[i, 1];
                                    if ((newPoint[0] >= 0) && (newPoint[1] >= 0) && (newPoint[0] < mask.Dimensions.Columns) && (newPoint[1] < mask.Dimensions.Rows) && (filled[(planeStart) + (newPoint[1] * mask.Dimensions.Columns) + newPoint[0]] == false))
                                    {
                                        filled[(planeStart) + (newPoint[1] * mask.Dimensions.Columns) + newPoint[0]] = true;
                                        q.Enqueue(new int[] { newPoint[0], newPoint[1] });
                                    }
                                }
                        }
                    }
                }

            }

            // Every pixel of the plane that the fill never reached becomes 1. For a square outline
            // of 1s around a single 0, the outline stays 1, the enclosed pixel becomes 1, and
            // pixels outside keep their values.
            int planeEnd = Math.Min(planeStart + mask.Dimensions.PlaneSize, mask.Length);
            for (int c = planeStart; c < planeEnd; c++)
                if (!filled[c])
                    mask[c] = 1;
        }
        public abstract object Clone();

    }
}
