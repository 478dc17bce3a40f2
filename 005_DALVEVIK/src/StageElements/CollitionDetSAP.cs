/*
 * Keeps the level's collision shapes in static dictionaries and resolves a moving rectangle
 * against them through one shared SAP instance. Blocks are hashed into a static bucket grid, and
 * lines into a dynamic grid that updateIDD rebuilds from the current lines, while strips and
 * ladders are scanned in full. setEdges sizes the static grid and must run before setEdgesD, which
 * rebuilds both grids and marks the system initialized; shapes should be added afterwards so they
 * land in buckets. collide tests a halfway position first for fast movers, and clearLines empties
 * every store and both grids.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using DALVEVIK.PhysicsSAP;

namespace DALVEVIK.StageElements
{

public static class CollitionDetSAP
{
        //Lines and the ladders
        private static Dictionary<int, SAPRectangle> lines = new Dictionary<int, SAPRectangle>();
        private static Dictionary<int, SAPRectangle> ladders = new Dictionary<int, SAPRectangle>();

        private static Dictionary<int, SAPRectangle> blocks = new Dictionary<int, SAPRectangle>();

        private static Dictionary<int, SAPRectangle> strips = new Dictionary<int, SAPRectangle>();
        /// <summary>
        /// Next automatic id for lines, strips and blocks; it is never reset, not even by
        /// clearLines, so ids keep growing across levels.
        /// </summary>
        private static int indexInt = 0;
        private static int indexLadderInt = 0;

        /// <summary>
        /// One SAP instance serves every test; collition takes the tested rectangle by ref and can
        /// move its Center, which collide detects by comparing positions.
        /// </summary>
        private static DALVEVIK.PhysicsSAP.SAP sap = new DALVEVIK.PhysicsSAP.SAP();

        /// <summary>
        /// Set true only by setEdgesD; clearLines leaves it true.
        /// </summary>
        public static bool initialized = false;
        /* Methods regarding the spatial hashing */
        private static Dictionary<int, List<SAPRectangle>> Buckets;             //Object that holds the blocks and maps them to a certain number
        private static Vector2 offsetBucket;
        private static int cols;
        private static int rows;
        private static float bucketWidth;
        private static float bucketHeight;
        /// <summary>
        /// Size of the static grid's area; getID and getIDD both take their row stride,
        /// (int)(mapSize.X / bucketWidth), from it.
        /// </summary>
        private static Vector2 mapSize;

        /// <summary>
        /// Maps each corner to the cell index column + row * stride and returns the distinct ids,
        /// topLeft first. Example: offset (0,0), 64x64 cells and mapSize.X 320 give stride 5; a
        /// rectangle centred at (100,70) with half sizes 10 spans x 90..110 (column 1) and y 60..80
        /// (rows 0 and 1), so the result is [1, 6].
        /// </summary>
        public static List<int> getID(SAPRectangle rect)
        {
            List<int> bucketIds = new List<int>();
            // test all 4 points
            int topLeft = (int)System.Math.Floor((rect.Center.X - rect.HalfWidth - offsetBucket.X) / bucketWidth) + (int)System.Math.Floor((rect.Center.Y - rect.HalfHeight - offsetBucket.Y) / bucketHeight) * (int)(mapSize.X / bucketWidth);
            int topRight = (int)System.Math.Floor((rect.Center.X + rect.HalfWidth - offsetBucket.X) / bucketWidth) + (int)System.Math.Floor((rect.Center.Y - rect.HalfHeight - offsetBucket.Y) / bucketHeight) * (int)(mapSize.X / bucketWidth);
            int bottomLeft = (int)System.Math.Floor((rect.Center.X - rect.HalfWidth - offsetBucket.X) / bucketWidth) + (int)System.Math.Floor((rect.Center.Y + rect.HalfHeight - offsetBucket.Y) / bucketHeight) * (int)(mapSize.X / bucketWidth);
            int bottomRight = (int)System.Math.Floor((rect.Center.X + rect.HalfWidth - offsetBucket.X) / bucketWidth) + (int)System.Math.Floor((rect.Center.Y + rect.HalfHeight - offsetBucket.Y) / bucketHeight) * (int)(mapSize.X / bucketWidth);

            //Adding blocks to bucketIds
            bucketIds.Add(topLeft);
            if (!bucketIds.Contains(topRight))
                bucketIds.Add(topRight);
            if (!bucketIds.Contains(bottomLeft))
                bucketIds.Add(bottomLeft);
            if (!bucketIds.Contains(bottomRight))
                bucketIds.Add(bottomRight);

            return bucketIds;
        }

        /// <summary>
        /// Needs Buckets created by setEdges or setEdgesD; while it is still null, ContainsKey
        /// throws.
        /// </summary>
        public static void addID(List<int> buckets, SAPRectangle rect)
        {
            foreach (int i in buckets)
            {
                // Ids outside the grid are skipped; the rectangle still goes in its other buckets.
                if (Buckets.ContainsKey(i))
                    Buckets[i].Add(rect);
                else //due to unknown reasons there are lines outside the boundaries
                    continue;
            }
        }

        /// <summary>
        /// edges.W and edges.X form the grid origin, and edges.Y and edges.Z the far x and y
        /// bounds. The +1 adds a spare column and row: an area of 320 by 128 with 64-pixel cells
        /// gives cols 6 and rows 3, so 18 empty buckets.
        /// </summary>
        public static void setEdges(float BucketWidth, float BucketHeight, Vector4 edges)
        {
            //set the offset that the buckets need to have in the x and y directions
            offsetBucket = new Vector2(edges.W, edges.X);
            bucketWidth = BucketWidth;
            bucketHeight = BucketHeight;

            float width = edges.Y - edges.W;
            float height = edges.Z - edges.X;

            mapSize = new Vector2(width, height);

            cols = 1 + (int)(width / BucketWidth);
            rows = 1 + (int)(height / BucketHeight);

            // Clear removes the keys as well as their contents, so the loop below re-adds all cols
            // * rows lists; rectangles hashed earlier leave the grid but stay in their
            // dictionaries.
            if (Buckets != null)
            { 
                Buckets.Clear();
            }
            else
            {
                Buckets = new Dictionary<int, List<SAPRectangle>>();
            }

            for (int i = 0; i < (cols * rows); i++)
            {
                Buckets.Add(i, new List<SAPRectangle>());

            }
        }

        /* Dynamic lines aren't in the bucket list for better collition detection. 
           They're put in a special dynamic object everytime they've updated. */
        private static Dictionary<int, List<SAPRectangle>> BucketsDynamic;
        private static Vector2 offsetBucketDynamic;
        private static int colsD;
        private static int rowsD;
        private static float bucketWidthD;
        private static float bucketHeightD;


        /// <summary>
        /// Uses the same corner hashing as getID with the dynamic grid's origin and cell size, but
        /// the row stride still comes from the static mapSize and bucketWidth, so setEdges must
        /// have run first.
        /// </summary>
        public static List<int> getIDD(SAPRectangle rect)
        {
            List<int> bucketIds = new List<int>();
            // test all 4 points
            int topLeft = (int)System.Math.Floor((rect.Center.X - rect.HalfWidth - offsetBucketDynamic.X) / bucketWidthD) + (int)System.Math.Floor((rect.Center.Y - rect.HalfHeight - offsetBucketDynamic.Y) / bucketHeightD) * (int)(mapSize.X / bucketWidth);
            int topRight = (int)System.Math.Floor((rect.Center.X + rect.HalfWidth - offsetBucketDynamic.X) / bucketWidthD) + (int)System.Math.Floor((rect.Center.Y - rect.HalfHeight - offsetBucketDynamic.Y) / bucketHeightD) * (int)(mapSize.X / bucketWidth);
            int bottomLeft = (int)System.Math.Floor((rect.Center.X - rect.HalfWidth - offsetBucketDynamic.X) / bucketWidthD) + (int)System.Math.Floor((rect.Center.Y + rect.HalfHeight - offsetBucketDynamic.Y) / bucketHeightD) * (int)(mapSize.X / bucketWidth);
            int bottomRight = (int)System.Math.Floor((rect.Center.X + rect.HalfWidth - offsetBucketDynamic.X) / bucketWidthD) + (int)System.Math.Floor((rect.Center.Y + rect.HalfHeight - offsetBucketDynamic.Y) / bucketHeightD) * (int)(mapSize.X / bucketWidth);

            bucketIds.Add(topLeft);
            if (!bucketIds.Contains(topRight))
                bucketIds.Add(topRight);
            if (!bucketIds.Contains(bottomLeft))
                bucketIds.Add(bottomLeft);
            if (!bucketIds.Contains(bottomRight))
                bucketIds.Add(bottomRight);

            return bucketIds;
        }
        /// <summary>
        /// Works like addID on the dynamic grid; it throws if setEdgesD has not yet created
        /// BucketsDynamic.
        /// </summary>
        public static void addIDD(List<int> buckets, SAPRectangle rect)
        {
            foreach (int i in buckets)
            {
                if (BucketsDynamic.ContainsKey(i))
                    BucketsDynamic[i].Add(rect);
                else //due to unknown reasons there are lines outside the boundaries
                    continue;
            }
        }
        /// <summary>
        /// Empties every dynamic bucket, then hashes each line again at its present bounds, which
        /// is how moved lines reach their new cells and removed lines leave the grid. Any
        /// exception, such as a null BucketsDynamic before setEdgesD, is swallowed and can leave
        /// the grid partly refilled.
        /// </summary>
        public static void updateIDD()
        {
            try
            {
                if (BucketsDynamic.Keys == null)
                {
                    return;
                }
                foreach (KeyValuePair<int, List<SAPRectangle>> BucketKeys in BucketsDynamic)
                {
                    BucketsDynamic[BucketKeys.Key].Clear(); //clear each list at a key
                }
                if (lines.Keys == null)
                {
                    return;
                }
                foreach (KeyValuePair<int, SAPRectangle> lineKeys in lines)
                {
                    addIDD(getIDD(lines[lineKeys.Key]), lines[lineKeys.Key]);
                }
             } catch(System.Exception)
            { }
            
        }
        /// <summary>
        /// Must follow setEdges: both dictionaries are rebuilt with the cols * rows count from the
        /// last setEdges call, and the static buckets are emptied too, so blocks added earlier
        /// remain in blocks but collide no longer finds them.
        /// </summary>
        public static void setEdgesD(float BucketWidth, float BucketHeight, Vector4 edges)
        {
            initialized = true;
            offsetBucketDynamic = new Vector2(edges.W, edges.X);
            bucketWidthD = BucketWidth;
            bucketHeightD = BucketHeight;

            float width = edges.Y - edges.W;
            float height = edges.Z - edges.X;

            colsD = 1 + (int)(width / BucketWidth);
            rowsD = 1 + (int)(height / BucketHeight);

            if (BucketsDynamic != null)
            {
                foreach (KeyValuePair<int, List<SAPRectangle>> BucketKeys in BucketsDynamic)
                {
                    BucketsDynamic[BucketKeys.Key].Clear(); //clear each list at a key
                }
                BucketsDynamic.Clear();
            }
            else
            {
                BucketsDynamic = new Dictionary<int, List<SAPRectangle>>();
            }
            if (Buckets != null)
            {
                foreach (KeyValuePair<int, List<SAPRectangle>> BucketKeys in Buckets)
                {
                    Buckets[BucketKeys.Key].Clear(); //clear each list at a key
                }
                Buckets.Clear();
            }
            else
            {
                Buckets = new Dictionary<int, List<SAPRectangle>>();
            }
            for (int i = 0; i < (cols * rows); i++)
            {
                BucketsDynamic.Add(i, new List<SAPRectangle>());
                Buckets.Add(i, new List<SAPRectangle>());

            }
        }
        
        /* Methods for adding lines. */
        public static List<SAPRectangle> Lines
        {
            // Each getter builds a new list from the dictionary values, so changing the returned
            // list leaves the stored shapes untouched.
            get
            {
                return lines.Values.ToList<SAPRectangle>();
            }
        }

        public static List<SAPRectangle> Ladders
        {
            get
            {
                return ladders.Values.ToList<SAPRectangle>();
            }
        }

        public static List<SAPRectangle> Blocks
        {
            get
            {
                return blocks.Values.ToList<SAPRectangle>();
            }
        }

        public static void addLadder(SAPRectangle sr)
        {
            // Ladder ids count up separately from line, block and strip ids.
            ladders.Add(indexLadderInt++, sr);
        }

        public static void removeLadder(int ladder)
        {
            ladders.Remove(ladder);
        }
        /// <summary>
        /// Tests against every ladder in turn, with no bucket lookup.
        /// </summary>
        public static void collideLadder(SAPRectangle toCheck)
        {
            foreach (SAPRectangle ladder in ladders.Values)
            {
                sap.collition(ref toCheck, ladder);
            }
            return;
        }
        /// <summary>
        /// A duplicate index makes Dictionary.Add throw before any bucketing; the line enters the
        /// dynamic grid at its current bounds and stays in those cells until updateIDD runs.
        /// </summary>
        public static void addLine(SAPRectangle sr, int index)
        {
            lines.Add(index, sr);
            addIDD(getIDD(sr), sr);
        }
        public static int addLine(SAPRectangle sr)
        {
            // Lines, strips and blocks share one counter, so their automatic ids never
            // collide; explicit-index overloads can collide and then Add throws.
            lines.Add(indexInt, sr);
            addIDD(getIDD(sr), sr);
            return indexInt++;
        }
        public static void addStrip(SAPRectangle sr, int index)
        {
            // Strips are not put in buckets and are checked against every test.
            strips.Add(index, sr);
        }
        public static int addStrip(SAPRectangle sr)
        {
            strips.Add(indexInt, sr);
            return indexInt++;
        }
        /// <summary>
        /// Blocks go only to the static grid, hashed once at their bounds when added.
        /// </summary>
        public static void addBlock(SAPRectangle sr, int index)
        {
            blocks.Add(index, sr);

            addID(getID(sr), sr);

        }

        public static int addBlock(SAPRectangle sr)
        {
            blocks.Add(indexInt, sr);
            addID(getID(sr), sr);
            return indexInt++;
        }

        /// <summary>
        /// Removes the line only from the dictionary; its dynamic buckets keep it, so collide still
        /// meets it until the next updateIDD.
        /// </summary>
        public static void removeLine(int index)
        {
            lines.Remove(index);
        }
        /// <summary>
        /// Finds the buckets again from the block's current bounds, so a block moved since it was
        /// added stays in its old buckets; an unknown index throws KeyNotFoundException.
        /// </summary>
        public static void removeBlock(int index)
        {
            List<int> bucketIds = getID(blocks[index]);
            foreach (int i in bucketIds)
            {
                if (Buckets.ContainsKey(i))
                    Buckets[i].Remove(blocks[index]);
            }
            blocks.Remove(index);
        }
        public static void removeStrip(int index)
        {
            strips.Remove(index);
        }

        /// <summary>
        /// Checks the rectangle against the strips, static blocks and dynamic lines, pushing
        /// it out through sap.collition.
        /// </summary>
        public static void collide(ref SAPRectangle toTest)
        {
            // The full-step position, restored for the second pass when the halfway test leaves
            // the rectangle unmoved.
            Vector2 previous = toTest.Center;

			//If the previous and current pos are more then 1 position's width/height apart
			//calculate a middle position.
			if(System.Math.Abs(toTest.Center.X - toTest.Oldpos.X) > toTest.HalfWidth ||
				System.Math.Abs(toTest.Center.Y - toTest.Oldpos.Y) > toTest.HalfHeight)
			{
				//If the previous and current pos are more then 2 position's width/height apart
				//don't calculate the middle. The character will be stuck in any case.
				if(System.Math.Abs(toTest.Center.X - toTest.Oldpos.X) > toTest.HalfWidth * 2)
				{
					// Only the horizontal gap is checked here, so a large vertical jump still gets
					// the halfway test. Example: with HalfWidth 8 and Oldpos.X 100, Center.X 112
					// (gap 12) is tested halfway at 106, while Center.X 120 (gap 20) returns at
					// once with Center untouched.
					return;
				}

				toTest.Center = new Vector2(MathHelper.Lerp(toTest.Oldpos.X, toTest.Center.X, 0.50f), 
					MathHelper.Lerp(toTest.Oldpos.Y, toTest.Center.Y, 0.50f));

				// The halfway centre, compared exactly after the tests to see whether any shape
				// pushed it.
				float oldX = toTest.Center.X;
				float oldY = toTest.Center.Y;

				foreach (SAPRectangle line in strips.Values)
				{
					sap.collition(ref toTest, line);
				}



				List<int> buckets = getID(toTest);
				foreach (int i in buckets)
				{
					if (Buckets.ContainsKey(i))
						foreach (SAPRectangle line in Buckets[i])
						{
							sap.collition(ref toTest, line);
						}
				}

				List<int> bucketList = getIDD(toTest);
				foreach (int i in bucketList)
				{
					if (BucketsDynamic.ContainsKey(i))
						foreach (SAPRectangle line in BucketsDynamic[i])
						{
							sap.collition(ref toTest, line);
						}
				}

				// If any test moved the halfway centre, that corrected midpoint is kept as the
				// result and the full position is never tested.
				if (oldX != toTest.Center.X || oldY != toTest.Center.Y)
				{
					return;
				}
			}
           
            // This pass runs for small moves or when the halfway pass found nothing; it tests
            // static blocks, then dynamic lines, then strips, whereas the halfway pass tests
            // strips first.
            toTest.Center = previous;
            
            List<int> staticBuckets = getID(toTest);
            foreach (int i in staticBuckets)
            {
                if (Buckets.ContainsKey(i))
                    foreach (SAPRectangle line in Buckets[i])
                    {
                        sap.collition(ref toTest, line);
                    }
            }
            
            List<int> dynamicBuckets = getIDD(toTest);
            foreach (int i in dynamicBuckets)
            {
                if (BucketsDynamic.ContainsKey(i))
                    foreach (SAPRectangle line in BucketsDynamic[i])
                    {
                        sap.collition(ref toTest, line);
                    }
            }
            foreach (SAPRectangle line in strips.Values)
            {
                sap.collition(ref toTest, line);
            }
        }
        /// <summary>
        /// Empties all four shape stores and removes every bucket key from both grids, so addID and
        /// addIDD skip every id until setEdges and setEdgesD rebuild them; indexInt, indexLadderInt
        /// and initialized keep their values.
        /// </summary>
        public static void clearLines()
        {
            strips.Clear();
            lines.Clear();
            ladders.Clear();
            blocks.Clear();
            // Clearing the lists containing the lines in the level
			if(BucketsDynamic != null)
			{
				foreach (KeyValuePair<int, List<SAPRectangle>> BucketKeys in BucketsDynamic)
				{
					BucketsDynamic[BucketKeys.Key].Clear(); //clear each list at a key
				}
				
				BucketsDynamic.Clear();
			}
			
			if(Buckets != null)
			{
				foreach (KeyValuePair<int, List<SAPRectangle>> BucketKeys in Buckets)
				{
					Buckets[BucketKeys.Key].Clear(); //clear each list at a key
				}
				
				Buckets.Clear();
			}
        }
    }
}
