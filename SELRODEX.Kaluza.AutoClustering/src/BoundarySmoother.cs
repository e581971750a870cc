/*
 * Thins a boundary polyline in place by ranking every point in a Douglas–Peucker-style split. Each
 * interior point gets a code equal to its truncated distance from the segment joining its
 * enclosing ranked points, capped by those points' codes. Filter stores the caller's list,
 * Generalize ranks a copy of the points, and Update refills that same list with only the points
 * whose code reaches the tolerance. The two end points carry MAX_GENCODE, so they stay unless the
 * tolerance exceeds it.
 */
using System;
using System.Windows;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.AutoClustering
{
	class BoundarySmoother
	{
		const int MAX_GENCODE = 999999;
		const int NULL_GENCODE = -1;

		double m_distTolerance;

		List<Point> m_boundaryPoints;
		int[] m_lineCode;
		Point[] m_points;

		public BoundarySmoother(double distTol)
		{
			m_distTolerance = distTol;
		}

		public void Filter(List<Point> boundary)
		{
			m_boundaryPoints = boundary;
			Generalize();
			Update();
		}

		void Generalize()
		{
			int pointCount = m_boundaryPoints.Count;
			m_lineCode = new int[pointCount];

			int lastIndex = pointCount - 1;
			m_lineCode[0] = MAX_GENCODE;

			int k;
			for (k = 1; k < lastIndex; k++)
			{
				m_lineCode[k] = NULL_GENCODE;
			}
			m_lineCode[lastIndex] = MAX_GENCODE;

			m_points = m_boundaryPoints.ToArray();

			double dist;

			Line line = new Line();

			int i = 0;
			int j;
			int farthestIndex;

			for (int x = 0; x < pointCount - 2; x++)
			{
				// Each pass takes i as the last ranked point before the first unranked one and j
				// as the next ranked point after it, so each pass ranks exactly one point and
				// pointCount - 2 passes cover every interior point.
				for (; m_lineCode[i + 1] != NULL_GENCODE; i++) ;

				j = i + 2;
				while (m_lineCode[j] == NULL_GENCODE)
				{
					j++;
				}

				dist = -1.0;
				line.SetPoints(m_points[i], m_points[j]);

				farthestIndex = 0;

				for (k = i + 1; k < j; k++)
				{
		            Point point = m_points[k];

					double distToLine = line.DistanceSquaredToPoint(point);
		            if (distToLine > dist)
		            {
		               dist = distToLine;
		               farthestIndex = k;
		            }
				}

				// Example: on segment (0,0)-(4,0) with (1,2) farthest, dist is 4 and its root 2,
				// so the code is min(999999, 999999, 2) = 2, which a tolerance of 3 drops.
				m_lineCode[farthestIndex] = Math.Min(Math.Min(m_lineCode[i], m_lineCode[j]), (int)Math.Sqrt(dist));
			}
		}

		void Update()
		{
			int pointCount;

			m_boundaryPoints.Clear();

			pointCount = m_points.GetLength(0);

			for (int i = 0; i < pointCount; i++)
			{
				if (m_lineCode[i] >= m_distTolerance)
				{
					m_boundaryPoints.Add(m_points[i]);
				}
			}
		}

		class Line
		{
			// Private members
			double m_x1;
			double m_y1;
			double m_x2;
			double m_y2;
			double m_dx;
			double m_dy;
			double m_distanceSquared;

			bool m_pointsIsEqual;

			public Line()
			{
			}

			public void SetPoints(Point paramPoint1, Point paramPoint2)
			{
				m_x1 = paramPoint1.X;
				m_y1 = paramPoint1.Y;
				m_x2 = paramPoint2.X;
				m_y2 = paramPoint2.Y;
				m_dx = m_x2 - m_x1;
				m_dy = m_y2 - m_y1;

				m_pointsIsEqual = paramPoint1.Equals(paramPoint2);
				m_distanceSquared = m_dx * m_dx + m_dy * m_dy;
			}

			/// <summary>
			/// Projects the point onto the segment and clamps u to [0, 1]; for (0,0)-(4,0) and
			/// point (6,1), u = 1.5, so the nearest point is (4,0) and the result is 5.
			/// </summary>
			public double DistanceSquaredToPoint(Point paramPoint)
			{
				double u = 0.0;
				double pX = 0.0;
				double pY = 0.0;

				if (m_pointsIsEqual)
				{
					u = 0.0;
					pX = m_x1;
					pY = m_y1;
				}
				else
				{
					double tempX = paramPoint.X - m_x1;
					double tempY = paramPoint.Y - m_y1;

					u = (tempX * m_dx + tempY * m_dy) / m_distanceSquared;

					if (u < 0)
					{
						pX = m_x1;
						pY = m_y1;
					}
					else if (u > 1.0)
					{
						pX = m_x2;
						pY = m_y2;
					}
					else
					{
						pX = m_x1 + u * m_dx;
						pY = m_y1 + u * m_dy;
					}
				}

				double dx = paramPoint.X - pX;
				double dy = paramPoint.Y - pY;

				return dx * dx + dy * dy;
			}
		}
	}//class BoundarySmoother
}
