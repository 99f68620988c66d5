/*
 * Partitions a point array into a fixed number of axis-aligned cells so that points can be handled
 * cell by cell. The constructor first calls InitClip, which measures the padded bounding box of
 * the usable points, sets the per-axis cell sizes and allocates an all-null jagged array. Each
 * point is then placed through GetBlockForPoint, which creates a cell the first time a point lands
 * in it and records it in AllBlocks. Clean later drops cells that have no points and rebuilds
 * AllBlocks from the rest.
 */
using System;
using System.Collections.Generic;
using FENVOTRO.Util.Primitives;

namespace BrivaNix
{
    public class VoxelGrid
    {
        /// <summary>
        /// Lists only the cells that exist; Blocks holds null wherever no point has landed.
        /// </summary>
        public List<VoxelBlock> AllBlocks = new List<VoxelBlock>();

        /// <summary>
        /// Indexed as [horizontal][vertical][depth], with the sizes passed to the constructor.
        /// </summary>
        public VoxelBlock[][][] Blocks;

        double verticalResolution;
        double horizontalResolution;
        double depthResolution;

        readonly int verticalBlocks;
        readonly int horizontalBlocks;
        readonly int depthBlocks;

        double m_left;
        double m_right;
        double m_bottom;
        double m_top;
        double m_near;
        double m_far;

        public VoxelGrid(Point3D[] pointsList, int horizontalBlocks, int verticalBlocks, int depthBlocks)
        {
            // A zero count would leave an axis with no cells to place points in.
            if (horizontalBlocks == 0 || verticalBlocks == 0 || depthBlocks == 0)
            {
                throw new Exception("Cannot construct a voxel grid with 0 horizontal, vertical or depth blocks.");
            }

            if (!pointsList.HasAny()) {
                throw new Exception("Voxel grid requires list of points");
            }


            // This is the number of divisions, e.g 4x4x4
            this.horizontalBlocks = horizontalBlocks;
            this.verticalBlocks = verticalBlocks;
            this.depthBlocks = depthBlocks;


            InitClip(pointsList);

            for (int i = 0; i < pointsList.Length; i++)
            {
                if (pointsList[i] != null)
                {
                    // Null entries and points exactly at the origin are skipped, as in InitClip;
                    // the stored index is the position in pointsList, so skipped entries leave
                    // gaps.
                    if (pointsList[i].Position != OpenTK.Vector3.Zero)
                        GetBlockForPoint(pointsList[i].Position, Blocks).PointIndicies.Add(i);
                }
            }
        }

        void InitClip(Point3D[] points)
        {
            // Starting from the extreme float values lets the first usable point set all six
            // bounds; if every point is null or at the origin, the bounds stay near these values.
            m_left = float.MaxValue;
            m_bottom = float.MaxValue;
            m_near = float.MaxValue;

            m_right = float.MinValue;
            m_top = float.MinValue;
            m_far = float.MinValue;

            // Null entries are skipped, as in the constructor.
            foreach (var p in points)
            {
                if (p == null) continue;
                var pos = p.Position;
                if(pos == OpenTK.Vector3.Zero) continue;

                if (pos.X < m_left)
                    m_left = pos.X;

                if (pos.Y < m_bottom)
                    m_bottom = pos.Y;

                if (pos.Z < m_near)
                    m_near = pos.Z;


                if (pos.X > m_right)
                    m_right = pos.X;

                if (pos.Y > m_top)
                    m_top = pos.Y;

                if (pos.Z > m_far)
                    m_far = pos.Z;
            }


            // add some padding

            m_left -= 1;
            // The one-unit padding on each side keeps every point strictly inside the box, so no
            // cell index computed later is negative.
            m_right += 1;
            m_bottom -= 1;
            m_top += 1;
            m_near -= 1;
            m_far += 1;


            // resolution
            // Multiply the resolution with a small factor to make sure the last element
            // on an axis (x-axis as an example) isn't put in a different voxel than others.
            // The problem is the resulting resolution being a float and therefore not
            // completely accurate.


            var x = m_right - m_left;
            var y = m_top - m_bottom;
            var z = m_far - m_near;

            // Handle 1 by 1 by 1 cubes
            if (horizontalBlocks == 1)
            {
                // A single cell is made 1.1 times the extent, so every point maps to index 0.
                horizontalResolution = x * 1.1f;
            }
            else
            {
                // Otherwise the padded extent is split evenly; for example, x from 0 to 8 pads to
                // -1 to 9, an extent of 10, giving four cells of 2.5.
                horizontalResolution = x / horizontalBlocks;
            }
            if (verticalBlocks == 1)
            {
                verticalResolution = y * 1.1f;
            }
            else
            {
                verticalResolution = y / verticalBlocks;
            }
            if (depthBlocks == 1)
            {
                depthResolution = z * 1.1f;
            }
            else
            {
                depthResolution = z / depthBlocks;
            }

            // Cells start as null and are created on demand by GetBlockForPoint.
            Blocks = new VoxelBlock[horizontalBlocks][][];
            for (int i = 0; i < Blocks.Length; i++)
            {
                Blocks[i] = new VoxelBlock[verticalBlocks][];
                for (int j = 0; j < Blocks[i].Length; j++)
                {
                    Blocks[i][j] = new VoxelBlock[depthBlocks];
                }
            }
        }

        VoxelBlock GetBlockForPoint(OpenTK.Vector3 point, VoxelBlock[][][] blocks)
        {
            // Continuing the example, x = 5 gives floor((5 + 1) / 2.5) = floor(2.4) = 2, and the
            // largest x, 8, gives floor(3.6) = 3.
            var horizontalBlock = (int)Math.Floor((float)(point.X - m_left) / horizontalResolution);
            var verticalBlock = (int)Math.Floor((float)(point.Y - m_bottom) / verticalResolution);
            var depthBlock = (int)Math.Floor((float)(point.Z - m_near) / depthResolution);

            // Clamp Max to Length - 1
            horizontalBlock = Math.Min(blocks.Length - 1, horizontalBlock);
            // These clamps touch only the upper end, catching rounding that would put the far edge
            // one cell past the end; the padding already keeps indices at zero or above.
            verticalBlock = Math.Min(blocks[horizontalBlock].Length - 1, verticalBlock);
            depthBlock = Math.Min(blocks[horizontalBlock][verticalBlock].Length - 1, depthBlock);

            // The odd case where the block we want for a point hasn't been initialised
            if (blocks[horizontalBlock][verticalBlock][depthBlock] == null)
            {
                // The corners follow from the index; in the example, cell 2 spans x from 4 to 6.5.
                blocks[horizontalBlock][verticalBlock][depthBlock] = new VoxelBlock();

                // The start corner is the offset

                var startCorner = new OpenTK.Vector3(
                    (float)(horizontalResolution * horizontalBlock + m_left),
                    (float)(verticalResolution * verticalBlock + m_bottom),
                    (float)(depthResolution * depthBlock + m_near));

                var endCorner = new OpenTK.Vector3(
                    (float)(startCorner.X + horizontalResolution),
                    (float)(startCorner.Y + verticalResolution),
                    (float)(startCorner.Z + depthResolution));

                // Only the X range is checked, and a point outside its computed cell throws.
                if (point.X < startCorner.X || point.X > endCorner.X)
                {
                    throw new Exception("Wrong voxel");
                }

                blocks[horizontalBlock][verticalBlock][depthBlock].startCorner = startCorner;
                blocks[horizontalBlock][verticalBlock][depthBlock].endCorner = endCorner;

                // A cell is added to AllBlocks only when it is created, so the list has no
                // duplicates.
                AllBlocks.Add(blocks[horizontalBlock][verticalBlock][depthBlock]);
            }

            return blocks[horizontalBlock][verticalBlock][depthBlock];
        }

        public double VerticalResolution => verticalResolution;

        public double HorizontalResolution => horizontalResolution;

        public double DepthResolution => depthResolution;

        public int VerticalBlocks => verticalBlocks;

        public int HorizontalBlocks => horizontalBlocks;

        public int DepthBlocks => depthBlocks;

        public double Left => m_left;

        public double Right => m_right;

        public double Bottom => m_bottom;

        public double Top => m_top;

        public double Near => m_near;

        public double Far => m_far;

        /// <summary>
        /// Resets selection only on the cells listed in AllBlocks.
        /// </summary>
        public void ClearSelections()
        {
            foreach (var block in AllBlocks)
            {
                block.UseForSelection = false;
            }
        }

        /// <summary>
        /// Nulls every cell whose point list is empty and rebuilds AllBlocks from the remaining
        /// cells in i, j, k order.
        /// </summary>
        public void Clean()
        {

            AllBlocks.Clear();

            for (int i = 0; i < Blocks.Length; i++)
            {
                if (Blocks[i] != null)
                {
                    for (int j = 0; j < Blocks[i].Length; j++)
                    {
                        if (Blocks[i][j] != null)
                        {
                            for (int k = 0; k < Blocks[i][j].Length; k++)
                            {
                                if (Blocks[i][j][k] != null)
                                {
                                    if (Blocks[i][j][k].PointIndicies.Count == 0)
                                    {
                                        // early release
                                        Blocks[i][j][k] = null;
                                    }
                                    else
                                    {
                                        AllBlocks.Add(Blocks[i][j][k]);
                                    }
                                }

                            }
                        }

                    }
                }


            }
        }
    }
}
