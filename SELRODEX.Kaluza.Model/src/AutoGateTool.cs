/*
 * Finds a gate outline for either one-dimensional histogram counts or two-dimensional pixel height
 * data. It does this by clustering the data and returning the points of the cluster around a
 * target point. Each call builds a fresh cluster from AutoGateClusterFactory, hands it the data
 * and a size, copies the extent and tracking coefficients onto it, and runs DoCluster before
 * asking for the cluster at the point. The methods that take data keep it, so the coordinate-only
 * methods can later rebuild a cluster from the stored data with the current coefficients. Any
 * exception is written to Trace and turns into a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Diagnostics;
using SELRODEX.Kaluza.AutoClustering;

namespace SELRODEX.Kaluza.Model
{
    [Serializable]
    public class AutoGateTool
    {
        /// <summary>
        /// Size handed to every one-dimensional cluster along with the histogram, whatever the
        /// array's length.
        /// </summary>
        private const int ONEDIMENSIONDATASIZE = 1024;
        /// <summary>
        /// Size used for two-dimensional clusters rebuilt from stored data; the constructor sets it
        /// to 256.
        /// </summary>
        private int _Size;
        /// <summary>
        /// Copied to the cluster's ExtentPercent each time a cluster is built, so a change affects
        /// only clusters built afterwards. TrackingCoefficient goes to RoamingPercent the same way.
        /// </summary>
        private int _ExtentCoefficient = 20;
        private int _TrackingCoefficient =0;

        private ICluster _CurrentCluster ;
        private int[] _HistoData;
        private int[] _PixelHeightData; 

        public int ExtentCoefficient
        {
            get { return _ExtentCoefficient; }
            set { _ExtentCoefficient = value; }
        }

        public int TrackingCoefficient
        {
            get { return _TrackingCoefficient; }
            set { _TrackingCoefficient = value; }
        }

        public ICluster CurrentCluster
        {
            get { return _CurrentCluster; }
        }

        public int Resolution
         {
            get { return _Size; }
            set { _Size = value; }
        }

        public int[] HeightData
        {
          get { return _PixelHeightData; }
            set
            { _PixelHeightData = value; }
        }

        public int[] HistogramData
         {
             get { return _HistoData; }
            set
            { _HistoData = value; }
        }

        /// <summary>
        /// Data and coefficients must be set on the cluster before DoCluster runs, and callers
        /// query the cluster only after it returns.
        /// </summary>
        private ICluster GenerateOneDimensionCluster(int[] histData)
        {
            ICluster cluster = AutoGateClusterFactory.CreateCluster(EnumClusterType.OneDimension);
            cluster.SetData(histData, ONEDIMENSIONDATASIZE);
            cluster.ExtentPercent = _ExtentCoefficient;
            cluster.RoamingPercent = _TrackingCoefficient;
            cluster.DoCluster();
            return cluster;

        }
        private ICluster GenerateTwoDimensionCluster(int size,int[] pixelHeightData)
        {
            ICluster cluster = AutoGateClusterFactory.CreateCluster(EnumClusterType.TwoDimension);
            cluster.SetData(pixelHeightData, size);
            cluster.ExtentPercent = _ExtentCoefficient;
            cluster.RoamingPercent = _TrackingCoefficient;
            cluster.DoCluster();
            return cluster;    
        
        }

        public AutoGateTool()
        {
            _Size = 256;
        }


        public Point[] GetGatePointsForHitogram(int[] histData, Point  ptTarget)
        {
            try
            {
                if (histData == null)
                {
                    return null;
                }
                
                ICluster cluster = GenerateOneDimensionCluster( histData ); 
                // The cluster and the histogram are stored before the lookup, so they stay set
                // even if GetClusterAt then throws.
                _CurrentCluster = cluster; 
                _HistoData = histData;
                Point[] ptRect = cluster.GetClusterAt(ptTarget);
                return ptRect;
            }
            catch (Exception e)
            {
                Trace.WriteLine( string.Format("GetGatePoints function throw exception - {0}", e.Message ) );
                return null; 
            }
        }
        /// <summary>
        /// Only the data is kept here; the size argument is not stored, so
        /// GetGatePointsForDotCluster rebuilds with Resolution instead.
        /// </summary>
        public Point[] GetGatePointsForDot(int[] pixelHeightData, int size, Point ptTarget)
        {
            try
            {
                if (pixelHeightData == null)
                {
                    return null;
                }

                ICluster cluster = GenerateTwoDimensionCluster(size, pixelHeightData); 

                _CurrentCluster = cluster;
                _PixelHeightData = pixelHeightData;
                Point[] ptRect = cluster.GetClusterAt(ptTarget);
                return ptRect;
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("GetGatePoints function throw exception - {0}", e.Message));
                return null;
            }
        }








        /// <summary>
        /// Rebuilds the cluster from the histogram last stored by GetGatePointsForHitogram or
        /// HistogramData, then converts each point at (xPos, yPos) to PointM. An empty cluster
        /// gives an empty array and any exception gives null.
        /// </summary>
        public PointM[] GetGatePointsForHistCluster(double xPos, double yPos)
        {
            List<PointM> list = new List<PointM>();

            try
            {
                _CurrentCluster = GenerateOneDimensionCluster(_HistoData); 
                 
                 // If GetClusterAt returns null, this foreach throws and the catch below turns it
                 // into a null result.
                 foreach (Point pt in _CurrentCluster.GetClusterAt(new Point(xPos, yPos)))
                { 
                    list.Add(new PointM(pt));
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetGatePointsForCluster function throw exception - {0}", e.Message));
                return null;
            }

            return list.ToArray() ;

        }


        /// <summary>
        /// Same as GetGatePointsForHistCluster, but for the stored pixel height data clustered at
        /// the Resolution size.
        /// </summary>
        public PointM[] GetGatePointsForDotCluster(double xPos, double yPos)
        {
            List<PointM> list = new List<PointM>();

            try
            {
                _CurrentCluster = GenerateTwoDimensionCluster(_Size, _PixelHeightData); 
                foreach (Point pt in _CurrentCluster.GetClusterAt(new Point(xPos, yPos)))
                {
                    list.Add(new PointM(pt));
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("GetGatePointsForCluster function throw exception - {0}", e.Message));
                return null; 
            }
            

            return list.ToArray();

        }




    }
}
