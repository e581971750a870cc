/*
 * Finds density clusters on a square grid of counts and returns each one as a polygon. SetData
 * sums a flat dataSize by dataSize map into m_binCount by m_binCount bins. DoCluster rescales and
 * smooths the counts, drops weak bins, and links each remaining bin uphill so that every local
 * peak seeds a cluster; it then drops small clusters and stores centroids. GetClusterAt maps a
 * data point to a bin and has that bin's Cluster2DInfo trace, thin and rescale its outline.
 * Labels, m_clusters and the counts are shared between these steps, so SetData and DoCluster must
 * run before any lookup.
 */
using System;
	using System.Windows;
using System.Collections.Generic;
using System.Windows.Shapes;

	namespace SELRODEX.Kaluza.AutoClustering
	{//class Cluster2D
		/// <remarks>
		/// Responsible for cluster calculation and handling.
		/// </remarks>
		[Serializable()]
		public class Cluster2D : ClusterBase
		{
			const int REGION_UNASSIGNED = -1;
			const int ROOT_FLAG = -2;
			const int REGION_NOT_FOUND = -3;
			const int PEAK_FOUND = -4;
			const int REGION_FIND_RADIUS = 2;
			float m_distanceTolerance = 3.0f;
			int[,] m_bins = null;
			short[,] m_labels = null;
			int[] m_SearchRArray = new int[] { 1, 2, 7, 16, 25 };

			/// <summary>
			/// Index 0 holds a placeholder with ID 0, and every other entry sits at the index equal
			/// to its original ID. That ID stays the same or becomes 0 once removed, so label
			/// values index this list directly.
			/// </summary>
			List<Cluster2DInfo> m_clusters = null;
			int m_step = 1;
			
			/// <summary>
			/// Data cells per bin along each axis; GetPoints multiplies traced bin coordinates by
			/// it.
			/// </summary>
			public int Step
			{
				get { return m_step; }
                set { m_step = value; }
			}

			public long EventsCount
			{
				get { return m_totalBinCount; }
			}

			public int MaxBinValue
			{
				get { return m_maxBinCount; }
			}

			public int BinSize
			{
				get { return m_binCount; }
			}

        	public short[,] Labels
			{
				get { return m_labels; }
			}

			public float DistanceTolerance
			{
				get { return m_distanceTolerance; }
			}

			#region [ ICluster Member ]
			public override void SetData(int[] binsMap, int dataSize)
			{
				m_bins = new int[m_binCount, m_binCount];
				Array.Clear(m_bins, 0, m_bins.Length);
				// Example: dataSize 1024 and m_binCount 256 give m_step 4, so data rows 4 to 7
				// fall into bin row 1.
				m_step = dataSize / m_binCount;
				int maxVal = 0;
				long totalVal = 0;

				for (int i = 0; i < dataSize; i++)
				{
					// The first and last data row and column are left out of the sums.
					if (i == 0 || i == dataSize - 1)continue;
					for (int j = 0; j < dataSize; j++)
					{
						if (j == 0 || j == dataSize - 1) continue;

						m_bins[i / m_step, j / m_step] += binsMap[i*dataSize + j];
					}
				}

				for (int i = 0; i < m_binCount; i++)
				{
					for (int j = 0; j < m_binCount; j++)
					{
						int val = m_bins[i, j];
						totalVal += val;
						if (val > maxVal)
							maxVal = val;
					}
				}

				m_maxBinCount = maxVal;
				m_totalBinCount = totalVal;
				m_lastBinIndex = m_binCount - 1;
				// Each new data set restores these values, so roaming lookup is off until
				// RoamingPercent is set again.
				ExtentPercent = 20;
				RoamingPercent = 0;
			}

			public override void DoCluster()
			{
                if (m_totalBinCount == 0)
					return;

				double ratio;

				UpdateSigma();

				// Uses the largest power of ten that keeps the total within Int32 range: a total
				// of 5000 gives about 429497, floored to 100000. Totals above Int32.MaxValue give
				// a power below 1, which shrinks the counts.
				ratio = (double)Int32.MaxValue / m_totalBinCount;
				ratio = Math.Pow(10, Math.Floor(Math.Log10(ratio)));

				for (int i = 0; i < m_binCount; i++)
				{
					for (int j = 0; j < m_binCount; j++)
					{
						m_bins[i, j] = (int)(m_bins[i, j] * ratio);
					}
				}

				m_maxBinCount = (int)(m_maxBinCount * ratio);
        	    m_totalBinCount = (int) (m_totalBinCount * ratio);

				FindAllClusters();
			}

			/// <summary>
			/// Copies the counts and grid settings but not the labels or clusters, so the copy
			/// throws ClusterNotFoundException from GetClusterAt until its own DoCluster runs.
			/// </summary>
			public override ICluster Clone()
			{
				Cluster2D clu = new Cluster2D();
				clu.m_lastBinIndex = m_lastBinIndex;
				clu.m_bins = (int[,])m_bins.Clone();
				clu.m_maxBinCount = m_maxBinCount;
				clu.m_totalBinCount = m_totalBinCount;

				return clu;
			}

			public override Point[] GetClusterAt(Point logicalPoint)
			{
				if (m_clusters == null || m_clusters.Count == 0)
					throw new ClusterNotFoundException();

				Cluster2DInfo clusterInfo;

				if (RoamingPercent == 0)
				{
				   clusterInfo = FindClusterAt(logicalPoint);
				}
				else
				{
					clusterInfo = FindClusterByRoaming(logicalPoint);
				}

				return clusterInfo.GetPoints();
			}

			public override Point[] GetClusterAt(Rectangle rect)
			{
				throw new NotSupportedException();
			}
			#endregion

			/// <summary>
			/// Returns the fraction of bins whose count reaches m_minBinCountRatio of the maximum;
			/// for example, 6554 of 65536 bins gives 0.1.
			/// </summary>
			protected override float GetSparseness()
			{
				//the threshold value is used to count the bin that can be seen as a candidate core
				double threshold = m_minBinCountRatio;
				double thresholdVal = threshold * m_maxBinCount;

				int candidateBinCount = 0;
				for (int i = 0; i < m_binCount; i++)
				{
					for (int j = 0; j < m_binCount; j++)
					{
						if (m_bins[j, i] >= thresholdVal)
						{
							candidateBinCount++;
						}
					}
				}

				return (float)candidateBinCount / (m_binCount * m_binCount);
			}

			Cluster2DInfo FindClusterAt(Point worldPoint)
			{
				int id = 0;
				// A point past the last bin on either axis keeps id 0; that case and any
				// unlabelled bin both select the placeholder entry, which throws.
				if ((int)(worldPoint.X / m_step) < m_binCount &&
					(int)(worldPoint.Y / m_step) < m_binCount)
				{
					int x, y;
					x = (int)(worldPoint.X / m_step);
					y = (int)(worldPoint.Y / m_step);
					id = m_labels[x, y];
				}

				Cluster2DInfo fc = m_clusters[id];
				if (fc.ID == 0)
					throw new ClusterNotFoundException();
				return fc;
			}

			Cluster2DInfo FindClusterByRoaming(Point worldPoint)
			{
				try
				{
					return FindClusterAt(worldPoint);
				}
				catch (ClusterNotFoundException)
				{
					return FindClosestCluster(worldPoint);
				}
			}

			/// <summary>
			/// Works in bin units. It compares the point's bin with each surviving centroid and
			/// accepts the nearest only within RoamingPercent of the grid diagonal; with 256 bins
			/// and 10 percent that is about 36.2 bins.
			/// </summary>
			Cluster2DInfo FindClosestCluster(Point worldPoint)
			{
				int x;
				int y;
				x = (int)(worldPoint.X / m_step);
				y = (int)(worldPoint.Y / m_step);

				double minDist = Double.MaxValue;
				Cluster2DInfo closestCluster = null;

				for (int i = 1; i < m_clusters.Count; i++)
				{
					Cluster2DInfo ci = m_clusters[i];
					if (ci.ID != 0)
					{
						Point cent = ci.Centroid;
						double dx = x - cent.X;
						double dy = y - cent.Y;
						double squaredDistance = dx * dx + dy * dy;
						if (squaredDistance < minDist)
						{
							minDist = squaredDistance;
							closestCluster = ci;
						}
					}
				}

				if (closestCluster == null)
					throw new ClusterNotFoundException();

				float sideLength = (float)Math.Sqrt(Math.Pow(m_binCount, 2) + Math.Pow(m_binCount, 2));
				double searchRadius = RoamingPercent / 100.0 * sideLength;
				minDist = Math.Sqrt(minDist);

				if (minDist >= searchRadius)
					throw new ClusterNotFoundException();

				return closestCluster;
			}

			void FindAllClusters()
			{
				// Smooths m_bins in place before thresholding, so RemoveMinorBins compares
				// smoothed counts against the m_maxBinCount from before smoothing.
				Cluster2DSmoother cfilter = new Cluster2DSmoother(m_sigma);
				cfilter.Execute(m_bins);

				RemoveMinorBins();

				m_clusterCount = 0;
				m_clusters = new List<Cluster2DInfo>();
				// Added before LabelNodes so that the IDs 1, 2, ... from AddNewCluster match their
				// list indexes.
				m_clusters.Add(new Cluster2DInfo(0, this));

				LabelNodes();
				RemoveMinorClusters();
				CalculateClusterCenters();
			}

			/// <summary>
			/// Calculate the centroid of each cluster
			/// </summary>
			void CalculateClusterCenters()
			{
				for (int i = 1; i < m_clusters.Count; i++)
				{
					Cluster2DInfo clusterInfo = m_clusters[i];

					// These totals are fields shared with CalculateClusterCenter, which only adds
					// to them, so they must be cleared before each cluster.
					m_sumX = 0;
					m_sumY = 0;
					m_clusterSize = 0;

					CalculateClusterCenter(clusterInfo);
				}
			}

			void CalculateClusterCenter(Cluster2DInfo clusterInfo)
			{
				int clusterID = clusterInfo.ID;
				if (clusterID == 0)
					return;

				
				for (int j = 0; j < m_binCount; j++)
				{
					for (int i = 0; i < m_binCount; i++)
					{
						if (m_labels[i, j] == clusterID)
						{
							m_sumX += i;
							m_sumY += j;
							m_clusterSize++;
						}
					}
				}

				// Integer division truncates: bins (2,3), (3,3) and (3,4) sum to (8,10) over 3,
				// which gives centroid (2,3) in bin units.
				int x = m_sumX / m_clusterSize;
				int y = m_sumY / m_clusterSize;
				Point centroid = new Point(x, y);
				
				clusterInfo.Centroid = centroid;
			}

			void RemoveMinorClusters()
			{
				// Islands are cleared first so their counts add to no cluster's density.
				RemoveBinIsland();
				CalculateClusterDensities();

				double minDensity = m_minClusterDensityThreshold * m_totalBinCount;

				short[] aliasArray = new short[m_clusters.Count];
				bool smaller = false;

				int ID;

				// The bound i is fixed at the start, so every original cluster is visited even
				// while m_clusterCount drops to the number of survivors.
				for (int i = m_clusterCount, j = 1; j <= i; j++)
				{
					Cluster2DInfo clusterInfo = m_clusters[j];

					ID = clusterInfo.ID;

					if (clusterInfo.Density < minDensity)
					{
						clusterInfo.ID = 0;
						m_clusterCount--;
						smaller = true;
					}

					// Maps each old ID to itself or 0. For example, densities 500, 20 and 900 with
					// minDensity 100 give [0, 1, 0, 3], and the grid is relabelled only when
					// something was removed.
					aliasArray[ID] = clusterInfo.ID;
				}

				if (smaller)
				{
					for (int j = 0; j < m_binCount; j++)
					{
						for (int i = 0; i < m_binCount; i++)
						{
							ID = m_labels[i, j];
							m_labels[i, j] = aliasArray[ID];
						}
					}
				}
			}

			/// <summary>
			/// Clears labelled bins that have no labelled 8-neighbour. Clearing one cannot change
			/// another bin's result, because a cleared bin had no labelled neighbours, so scan
			/// order does not matter.
			/// </summary>
			void RemoveBinIsland()
			{
				for (int j = 0; j < m_binCount; j++)
				{
					for (int i = 0; i < m_binCount; i++)
					{
						if (m_labels[i, j] == 0)
							continue;

						if (IsIsland(i, j))
							m_labels[i, j] = 0;
					}
				}
			}

			//x , y: the axis of bin
			bool IsIsland(int binIndex_X, int binIndex_Y)
			{
				int preIndex_X, postIndex_X, preIndex_Y, postIndex_Y;
				preIndex_X = binIndex_X > 0 ? binIndex_X - 1 : 0;
				postIndex_X = binIndex_X < m_lastBinIndex ? binIndex_X + 1 : m_lastBinIndex;
				preIndex_Y = binIndex_Y > 0 ? binIndex_Y - 1 : 0;
				postIndex_Y = binIndex_Y < m_lastBinIndex ? binIndex_Y + 1 : m_lastBinIndex;

				for (int y = preIndex_Y; y <= postIndex_Y; y++)
				{
					for (int x = preIndex_X; x <= postIndex_X; x++)
					{
						if (y == binIndex_Y && x == binIndex_X)
							continue;
						if (m_labels[x, y] != 0)
							return false;
					}
				}

				return true;
			}

			void CalculateClusterDensities()
			{

				// Sized by m_clusterCount + 1, which still equals the highest ID here because
				// removal runs afterwards.
				long[] densityArray = new long[m_clusterCount + 1];
				int id;

				for (int j = 0; j < m_binCount; j++)
					for (int i = 0; i < m_binCount; i++)
					{
						id = m_labels[i, j];

						if (id != 0)
							densityArray[id] += m_bins[i, j];

					}

				for (int i = 1; i <= m_clusterCount; i++)
				{
					Cluster2DInfo clusterInfo = m_clusters[i];
					clusterInfo.Density = densityArray[i];
				}
			}

			void RemoveMinorBins()
			{
				// Example: a ratio of 0.05 and a maximum of 200000 clear every bin below 10000.
				double minVal = m_minBinCountRatio * m_maxBinCount;
				for (int j = 0; j < m_binCount; j++)
					for (int i = 0; i < m_binCount; i++)
					{
						if (m_bins[i, j] < minVal)
							m_bins[i, j] = 0;
					}
			}

			/// <summary>
			/// Builds a parent forest over bins addressed by linear index y * m_binCount + x. Each
			/// entry holds a parent index, ROOT_FLAG for a cluster seed, or REGION_UNASSIGNED for
			/// an empty bin, and CompressLabels then copies each seed's ID down its tree.
			/// </summary>
			void LabelNodes()
			{
				m_labels = new short[m_binCount, m_binCount];
				int totalNumBins = m_binCount * m_binCount;
				int[] labelIDArray = new int[totalNumBins];

				FindAllParents(labelIDArray);
				CompressLabels(labelIDArray);
			}

			void CompressLabels(int[] labelIDArray)
			{
				int labelIndex = 0;
				const int ROOT_FLAG_VALUE = -2;
				for (int j = 0; j < m_binCount; j++)
					for (int i = 0; i < m_binCount; i++)
					{
						//find the parent
						int parentLabelIndex;
						int cLabelIndex = labelIndex;

						// A root bin stops at once on its own entry and keeps its ID; a chain that
						// ends on an unassigned entry leaves the bin unlabelled.
						while (((parentLabelIndex = labelIDArray[cLabelIndex]) != REGION_UNASSIGNED) &&
							(parentLabelIndex != ROOT_FLAG_VALUE))
							cLabelIndex = parentLabelIndex;

						if (parentLabelIndex == ROOT_FLAG_VALUE)
						{
							// Example: with 256 bins, index 515 decodes to x 3 and y 2.
							int x = cLabelIndex % m_binCount;
							int y = cLabelIndex / m_binCount;

							//set the same id for the bins under the same parent
							m_labels[i, j] = m_labels[x, y];
						}

						labelIndex++;
					}
			}

			void FindAllParents(int[] labelIDArray)
			{
				int newL_Radius = REGION_FIND_RADIUS;
				int newX;
				for (newX = 0; newX < labelIDArray.GetLength(0); newX++)
				{
					labelIDArray[newX] = REGION_UNASSIGNED;
				}

				// For grids of 4096 bins or more the pass is skipped, and every label stays 0.
				// Below 128 bins the integer division gives Log(0), which is negative infinity.
				int compactFactor = (int)Math.Log(m_binCount / 128, 2);
				if (compactFactor > 4)
					return;

				// labelIndex advances for every bin, empty or not, so it always equals y *
				// m_binCount + x.
				int labelIndex = 0;
				Cluster2DPeerList peerList = new Cluster2DPeerList();

				for (int y = 0; y < m_binCount; y++)
				{
					//define pre & post for y
					int preY = y - newL_Radius;
					// Near an edge, that side of the window collapses to the bin's own row rather
					// than clamping at 0, so for y = 1 row 0 is not examined; x is handled the
					// same way.
					if (preY < 0)
						preY = y;

					int postY = y + newL_Radius;
					if (postY > m_lastBinIndex)
						postY = y;

					for (int x = 0; x < m_binCount; x++)
					{

						int binValue = m_bins[x, y];
						if (binValue != 0)
						{
							//define pre & post for x
							int preX = x - newL_Radius;
							if (preX < 0)
								preX = x;

							int postX = x + newL_Radius;
							if (postX > m_lastBinIndex)
								postX = x;

							//find the parent of this bin
							int parentIndex = FindParent(preX, postX, preY, postY, x, y, labelIndex, binValue, peerList);
							//-1:no parent; -2:flag; -3: not found; -4: find the peak

							// no parent
							if (parentIndex < 0)
							{
								// A local maximum becomes a root, while a bin whose highest
								// neighbours only tie it is resolved through its peers.
								if (parentIndex == REGION_NOT_FOUND)
								{
									parentIndex = ROOT_FLAG;
								}
								else if (parentIndex == PEAK_FOUND)//so called "peak found"
								{
									parentIndex = GetPeakRegion(labelIndex, peerList, labelIDArray);
								}

								if (parentIndex == ROOT_FLAG)
								{
									AddNewCluster(x, y);
								}
							}

							labelIDArray[labelIndex] = parentIndex;
						}
						labelIndex++;
					}
				}
			}

			/// <summary>
			/// IDs run 1, 2, ... in scan order. Only the seed bin is labelled here, and
			/// CompressLabels spreads the label to the rest.
			/// </summary>
			void AddNewCluster(int x,int y)
			{
				m_clusterCount++;
				Cluster2DInfo clusterInfo = new Cluster2DInfo(m_clusterCount, this);
				m_clusters.Add(clusterInfo);
				m_labels[x, y] = clusterInfo.ID;
			}

			//count is current value for peak
			int FindParent(int pre_X, int post_X, int pre_Y, int post_Y, int x, int y, int labelIndex, int count, Cluster2DPeerList peerList)
			{
				// Picks the neighbour with the steepest rise, (neighbourCount - count) / squared
				// distance. For count 10, a side neighbour of 14 scores 4 and a neighbour at (2,2)
				// of 40 scores 30 / 8 = 3.75, so the side neighbour wins. Equal neighbours are
				// collected as peers only while no higher one has been found, and finding a higher
				// one clears them; with GetPeakRegion's Reset, this leaves the list empty for the
				// next bin.
				int parentLabelIndex = REGION_NOT_FOUND;
				//temporary variables
				double dist = 0.0;

				for (int j = pre_Y; j <= post_Y; j++)
				{
					double dy = j - y;
					double dy2 = dy * dy;
					int jBins = m_binCount * j;

					for (int i = pre_X; i <= post_X; i++)
					{
						int tBinLabelIndex = jBins + i;
						if (tBinLabelIndex == labelIndex)
						{
							continue;
						}

						//find the max in radius
						int neighbourCount = m_bins[i, j];
						if (parentLabelIndex < 0 && neighbourCount == count)
						{
							parentLabelIndex = PEAK_FOUND;
							peerList.AddPeer(tBinLabelIndex);
						}
						else if (neighbourCount > count)
						{
							double dx = i - x;
							double dx2 = dx * dx;
							double squaredDistance = dx2 + dy2;
							double newDist = (neighbourCount - count) / squaredDistance;

							if (newDist > dist)
							{
								dist = newDist;
								parentLabelIndex = tBinLabelIndex;
								peerList.Reset();
							}
						}
					}
				}

				return parentLabelIndex;
			}

			int GetPeakRegion(int labelIndex, Cluster2DPeerList peerList, int[] labelIDArray)
			{
				// Peers arrive in ascending linear index because FindParent scans rows, then
				// columns, upward. The first peer whose chain reaches a root makes this bin point
				// at that root.
				int region = REGION_UNASSIGNED;
				int count = peerList.NumPeers;

				int peer;
				int aliasLabelIDArray;

				//check if there's parent for peers
				for (int i = 0; i < count; i++)
				{
					peer = peerList.Peer[i];

					while (((aliasLabelIDArray = labelIDArray[peer]) != REGION_UNASSIGNED) &&
						(aliasLabelIDArray != ROOT_FLAG))
						peer = aliasLabelIDArray;

					if (aliasLabelIDArray == ROOT_FLAG)
					{
						region = peer;
						break;
					}
				}

				if (region == REGION_UNASSIGNED)
				{
					int peer1 = -1;
					int found = 0;
					// find the smallest index greater than labelIndex
					for (int i = 0; i < count; i++)
					{
						peer1 = peerList.Peer[i];
						if (peer1 > labelIndex)
						{
							found = 1;
							break;
						}
					}

					// Otherwise the bin points at an equal peer not yet scanned, which is resolved
					// later; with no such peer it becomes a new seed.
					if (found != 0)
						region = peer1; // smallest index greater than labelIndex
					else
						region = ROOT_FLAG;
				}

				peerList.Reset();

				return region;
			}
		}//class Cluster2D

		#region [ Cluster Info ]

		/// <summary>
		/// Holds one cluster's ID, density and centroid, and traces its outline on the owning
		/// Cluster2D's label grid. FindBoundary walks the bins labelled with this ID,
		/// BoundarySmoother thins the path, and GetPoints closes it and scales it by Step.
		/// </summary>
		[Serializable()]
		class Cluster2DInfo
		{
			/// <summary>
			/// Directions run counter-clockwise from east, with north as y + 1, so adding 1 modulo
			/// 8 turns counter-clockwise.
			/// </summary>
			const int DIRECTION_E = 0;
			const int DIRECTION_NE = 1;
			const int DIRECTION_N = 2;
			const int DIRECTION_NW = 3;
			const int DIRECTION_W = 4;
			const int DIRECTION_SW = 5;
			const int DIRECTION_S = 6;
			const int DIRECTION_SE = 7;
			const int NUM_DIRECTIONS = 8;
			Cluster2D m_cluster;
			long m_density;
			short m_iD;
			List<Point> m_boundary;//a simple version of polygon
			Point m_centroid;

			public long Density
			{
				get { return m_density; }
				set { m_density = value; }
			}

			public short ID
			{
				get { return m_iD; }
                set { m_iD = value; }
			}

			public Point Centroid
			{
				get { return m_centroid; }
				set { m_centroid = value; }
			}

			public Cluster2DInfo(short id, Cluster2D cluster)
			{
				m_iD = id;
				m_cluster = cluster;
			}

			#region [ Polygon Definition ]

			///Defines the polygon of this cluster
			public Point[] GetPoints()
			{
				List<Point> clusterPoints = GetBoundary();
				Point[] pointsArray = new Point[clusterPoints.Count];

				//throw the very small point clusters
				if (pointsArray.GetLength(0) < 3)
					throw new ClusterNotFoundException();

				// The last point is replaced by the first rather than appended, so the polygon
				// closes without growing.
				if (clusterPoints[0] != clusterPoints[clusterPoints.Count - 1])
					clusterPoints[clusterPoints.Count - 1] = clusterPoints[0];

				for (int i = 0; i < clusterPoints.Count; i++)
				{
					pointsArray[i] = new Point((clusterPoints[i].X * m_cluster.Step), (clusterPoints[i].Y * m_cluster.Step));
				}

				return pointsArray;
			}

			Point GetLastChannelX()
			{
				Point boundaryPoint = new Point();
				int lastBinIndex = m_cluster.BinSize - 1;

				short[,] labels = m_cluster.Labels;

				// break leaves only the inner loop, so the result is the lowest column holding
				// this ID, at its highest row; a cluster with no bins yields (0,0).
				for (int i = lastBinIndex; i >= 0; i--)
				{
					for (int j = lastBinIndex; j >= 0; j--)
					{
						if (labels[i, j] == m_iD)
						{
							boundaryPoint = new Point(i, j);
							break;
						}
					}
				}

				return boundaryPoint;
			}

			public List<Point> GetBoundary()
			{
				FindBoundary();
				BoundarySmoother cbFilter = new BoundarySmoother(m_cluster.DistanceTolerance);
				cbFilter.Filter(m_boundary);

				return m_boundary;
			}

			void FindBoundary()
			{
				m_boundary = new List<Point>();
				Point boundaryAtPreviousX = GetLastChannelX();
				int direction = DIRECTION_W;
				Point boundaryPoint = new Point(boundaryAtPreviousX.X, boundaryAtPreviousX.Y);
				// Caps the walk at twice the bin count, for example 131072 points for 256 bins, so
				// a path that never returns ends in ClusterNotFoundException.
				int maxB = m_cluster.BinSize * m_cluster.BinSize * 2;

				do
				{
					m_boundary.Add(boundaryPoint);

					// find the next point
					direction = FindNextBoundaryPoint(direction, ref boundaryPoint);
					if (m_boundary.Count > maxB)
					{ // throw the very small point clusters
						throw new ClusterNotFoundException();
					}
				}
				while (!boundaryPoint.Equals(boundaryAtPreviousX));// Loop until we return to the same x
			}

			int FindNextBoundaryPoint(int startDirection, ref Point currentPoint)
			{
				int newX, newY;
				int dir;
				bool foundPoint;

				double currentX = currentPoint.X;
				newX = int.Parse(currentX.ToString());
				newY = int.Parse(currentPoint.Y.ToString());

				dir = 0;
				int neighbourX = -1;
				int neighbourY = -1;

				// Rotate clockwise two steps
				int availableDirection = ClockWiseTwoStep(startDirection);

				for (foundPoint = false; (foundPoint == false) && (dir < NUM_DIRECTIONS); dir++)
				{
					switch (availableDirection)
					{
						case DIRECTION_E: neighbourX = newX + 1; neighbourY = newY; break;
						case DIRECTION_NE: neighbourX = newX + 1; neighbourY = newY + 1; break;
						case DIRECTION_N: neighbourX = newX; neighbourY = newY + 1; break;
						case DIRECTION_NW: neighbourX = newX - 1; neighbourY = newY + 1; break;
						case DIRECTION_W: neighbourX = newX - 1; neighbourY = newY; break;
						case DIRECTION_SW: neighbourX = newX - 1; neighbourY = newY - 1; break;
						case DIRECTION_S: neighbourX = newX; neighbourY = newY - 1; break;
						case DIRECTION_SE: neighbourX = newX + 1; neighbourY = newY - 1; break;
					}

					//check if the new point has been found:
					//outside the bin or no adjacent
					if (neighbourX < 0 || neighbourY < 0 || neighbourX >= m_cluster.BinSize || neighbourY >= m_cluster.BinSize)
					{
						//not found
						availableDirection = CounterClockWiseOneStep(availableDirection);
					}
					else
					{
						if (m_cluster.Labels[neighbourX, neighbourY] == m_iD)
						{
							foundPoint = true;
						}
						else
						{
							availableDirection = CounterClockWiseOneStep(availableDirection);
						}
					}
				}

				currentPoint.X = neighbourX;
				currentPoint.Y = neighbourY;

				//Return the new direction
				return availableDirection;
			}

			int ClockWiseTwoStep(int direction)
			{
				// (d + 6) & 7 equals d - 2 modulo 8.
				return (direction + (NUM_DIRECTIONS - 2)) & (NUM_DIRECTIONS - 1);
			}

			int CounterClockWiseOneStep(int direction)
			{
				direction++;
				return (direction & (NUM_DIRECTIONS - 1));
			}

			#endregion
		}//class Cluster2DInfo

		#endregion
	}//namespace
