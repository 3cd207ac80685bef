/*
 * Holds a two-dimensional bar profile: an ordered outline of points, display data, optional size
 * limits kept at sentinel values until set, and a bit set of customization locks exposed through
 * Fix properties. XML output follows the XmlSerializer Specified convention. That convention
 * leaves out unset sizes, and for BarProfileStandard instances it leaves out everything except
 * names, indices and profile type. It also lets combined Fix attributes stand in for some single
 * ones. SetPath fills the outline from a WPF path geometry, GetPointListOrientation classifies the
 * winding of a point list, and the copy constructor backs Clone.
 */
using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using DentalConfig;
using DentalConfig.General;
using DentalConfig.FileSystem;
using DentalConfig.Data;
using System.Windows;
using DentalConfig.Diagnostics;
using DentalBaseDotNet;
using System.ComponentModel;
using Welnodor.ModelData;
using EvreNor;

namespace BarProfileFileXML
{
    [Serializable]
    public class BarProfileXY : ICloneable
    {
	    /// <summary>
	    /// The base implementation accepts every profile.
	    /// </summary>
	    public virtual bool Initialize()
	    {
            return true;
	    }

	    #region Static Methods

	    /**
	     * @return int {-1, 0, 1}
	     * -1 - CounterClockWise
	     * 0  - neither
	     * 1  - Clockwise
	     */
	    public static
		    int
		    GetPointListOrientation (List<P>  pointList)
	    {
		    // A null list or fewer than three points gives 0. Otherwise the points are averaged,
		    // and the closed outline is walked starting with the edge from the last point to the
		    // first. Each edge adds its length, signed by the z of the cross product of the
		    // centroid directions at its two ends. Example: the square (0,0),(1,0),(1,1),(0,1) has
		    // centroid (0.5,0.5); every edge adds +1, the sum is 4 and the result is 1.
		    if (pointList == null || pointList.Count <= 2)
                   {
			    return 0;
		    }
		    double meanX = 0, meanY = 0;

		    for (int i = 0; i < pointList.Count; i++) {
                P p = pointList [i];
                meanX += p.X;
			    meanY += p.Y;
		    }
		    meanX /= pointList.Count;
		    meanY /= pointList.Count;

		    double sum = 0;
            P lastPreviousPoint = pointList [pointList.Count - 1];
            Vec3 last = new Vec3 (lastPreviousPoint.X, lastPreviousPoint.Y, 0);
	        Vec3 prevNormalizedPos = (last - new Vec3 (meanX, meanY, 0)).GetNormalized();

		    for (int i = 0; i < pointList.Count; i++) {
                P currentPoint = pointList [i];
	            Vec3 cur = new Vec3 (currentPoint.X, currentPoint.Y, 0);
	            Vec3 normalizedPos = (cur - new Vec3 (meanX, meanY, 0)) .GetNormalized ();

	            sum += Math.Sign (prevNormalizedPos.Cross (normalizedPos).Dot (Vec3.AxisZ)) * cur.distanceTo (last);
	            prevNormalizedPos = normalizedPos;
	            last = cur;

		    }
		    // A sum within float.Epsilon of zero gives 0; otherwise the result is the sign of the
		    // sum.
		    return (Math.Abs(sum) < float.Epsilon) ? 0 : ((sum < -float.Epsilon) ? -1 : 1);
	    }

        #endregion

        public BarProfileType  ProfileType;
        /// <summary>
        /// Sentinels meaning not set: int.MaxValue for both display indices, double.MaxValue for
        /// the three fixed sizes, double.MinValue for MinWidthBelowFixedPart and 0 for the two
        /// minimum sizes. The Specified properties below test for these.
        /// </summary>
        private int  _DisplayIndex = int.MaxValue;
        private string  _DisplayName;
        private string  _DisplayGroupName;
        private int  _DisplayIndexBolt = int.MaxValue;
        private double  _FixedWidthHeightLeft = double.MaxValue;
        private double  _FixedWidthHeightRight = double.MaxValue;
        private double  _FixedHeight = double.MaxValue;
        private double  _MinWidth;
        private double  _MinHeight;
        private double  _MinWidthBelowFixedPart = double.MinValue;
        /// <summary>
        /// Bit value 1 is left, 2 is right, 4 is top and 8 is bottom. The bits are read and written
        /// only through the Fix properties.
        /// </summary>
        private int  _CustomizationDisabledFlags;

        /// <summary>
        /// Outline points in order. SetPath gives every point T 0.
        /// </summary>
        public List<P> Points = new List<P>();

	    #region Constructors

        protected BarProfileXY()
        {
        }

	    public BarProfileXY (string DisplayName)
	    {
		    this.DisplayName = DisplayName;
	    }

	    /// <summary>
	    /// P is a struct, so the new list holds independent copies. A later edit or SetPath on
	    /// either profile leaves the other unchanged. All lock bits come across in
	    /// CustomizationDisabledFlags.
	    /// </summary>
	    public BarProfileXY (BarProfileXY copyFrom)
	    {
		    if (copyFrom != null) {
			    this.DisplayName = copyFrom.DisplayName;
                this.DisplayGroupName = copyFrom.DisplayGroupName;
                this.DisplayIndex = copyFrom.DisplayIndex;
			    this.DisplayIndexBolt = copyFrom.DisplayIndexBolt;
                this.FixedHeight = copyFrom.FixedHeight;
			    this.FixedWidthHeightLeft = copyFrom.FixedWidthHeightLeft;
			    this.FixedWidthHeightRight = copyFrom.FixedWidthHeightRight;
			    this.CustomizationDisabledFlags = copyFrom.CustomizationDisabledFlags;
                this.MinHeight = copyFrom.MinHeight;
                this.MinWidth = copyFrom.MinWidth;
                this.MinWidthBelowFixedPart = copyFrom.MinWidthBelowFixedPart;
                this.ProfileType = copyFrom.ProfileType;
                if (copyFrom.Points != null) {
				    this.Points = new List<P> (copyFrom.Points );
			    }
		    }
	    }

	    #endregion

        #region Properties

        #region Standard Properties

        /// <summary>
        /// Leaves out the default Standard type.
        /// </summary>
        [XmlIgnore]
        public bool ProfileTypeSpecified
        {
            get
            {
                return ProfileType != BarProfileType.Standard;
            }
        }

        /// <summary>
        /// Points are written only for outlines with at least three points, and never for
        /// BarProfileStandard instances.
        /// </summary>
        [XmlIgnore]
        public bool PointsSpecified
        {
            get
            {
                return Points != null && Points.Count > 2  &&  !(this is BarProfileStandard);
            }
        }

        [XmlIgnore]
        public bool DisplayNameSpecified
        {
            get
            {
                return DisplayName != null;
            }
        }

        public string  DisplayName
        {
            get
            {
                return _DisplayName;
            }
            set
            {
                _DisplayName = value;
            }
        }

        [XmlIgnore]
        public bool DisplayGroupNameSpecified
        {
            get
            {
                return _DisplayGroupName != null;
            }
        }

        public string  DisplayGroupName
        {
            get
            {
                return _DisplayGroupName;
            }
            set
            {
                _DisplayGroupName = value;
            }
        }

        [XmlIgnore]
        public bool DisplayIndexSpecified
        {
            get
            {
                return DisplayIndex < int.MaxValue;
            }
        }

        public int  DisplayIndex
        {
            get
            {
                return _DisplayIndex;
            }
            set
            {
                _DisplayIndex = value;
            }
        }

        [XmlIgnore]
        public bool DisplayIndexBoltSpecified
        {
            get
            {
                return DisplayIndexBolt < int.MaxValue;
            }
        }

        public int  DisplayIndexBolt
        {
            get
            {
                return _DisplayIndexBolt;
            }
            set
            {
                _DisplayIndexBolt = value;
            }
        }

        /// <summary>
        /// Squaring turns the sentinels double.MaxValue and double.MinValue into infinity, and NaN
        /// stays NaN, so all three fail the test and are left out. Example: 5 squares to 25 and is
        /// written. Any value larger in size than about 1.3e154 also counts as unset.
        /// </summary>
        [XmlIgnore]
        public bool FixedWidthHeightLeftSpecified
        {
            get
            {
			    double val = FixedWidthHeightLeft;
                return val * val < double.MaxValue  &&  !(this is BarProfileStandard);
            }
        }

        public double  FixedWidthHeightLeft
        {
            get
            {
                return _FixedWidthHeightLeft;
            }
            set
            {
                _FixedWidthHeightLeft = value;
            }
        }

        [XmlIgnore]
        public bool FixedWidthHeightRightSpecified
        {
            get
            {
			    double val = FixedWidthHeightRight;
                return val * val < double.MaxValue  &&  !(this is BarProfileStandard);
            }
        }

        public double  FixedWidthHeightRight
        {
            get
            {
                return _FixedWidthHeightRight;
            }
            set
            {
                _FixedWidthHeightRight = value;
            }
        }

        [XmlIgnore]
        public bool FixedHeightSpecified
        {
            get
            {
			    double val = this.FixedHeight;
                return val * val < double.MaxValue && !(this is BarProfileStandard);
            }
        }

        public double  FixedHeight
        {
            get
            {
                return _FixedHeight;
            }
            set
            {
                _FixedHeight = value;
            }
        }

        /// <summary>
        /// The minimum sizes also need a positive value, so the default 0 is left out.
        /// </summary>
        [XmlIgnore]
        public bool MinWidthSpecified
        {
            get
            {
			    double val = this.MinWidth;
                return val * val < double.MaxValue  && val > 0 &&  !(this is BarProfileStandard);
            }
        }

        public double  MinWidth
        {
            get
            {
                return _MinWidth;
            }
            set
            {
                _MinWidth = value;
            }
        }

        [XmlIgnore]
        public bool MinHeightSpecified
        {
            get
            {
			    double val = this.MinHeight;
                return val * val < double.MaxValue  && val > 0 &&  !(this is BarProfileStandard);
            }
        }

        public double  MinHeight
        {
            get
            {
                return _MinHeight;
            }
            set
            {
                _MinHeight = value;
            }
        }

        [XmlIgnore]
        public bool MinWidthBelowFixedPartSpecified
        {
            get
            {
			    double val = MinWidthBelowFixedPart;
                return val * val < double.MaxValue && !(this is BarProfileStandard);
            }
        }

        public double  MinWidthBelowFixedPart
        {
            get
            {
                return _MinWidthBelowFixedPart;
            }
            set
            {
                _MinWidthBelowFixedPart = value;
            }
        }

    	#endregion

        #region Fix- Customization Values

        [XmlIgnore]
        public int CustomizationDisabledFlags
        {
            get
            {
                return _CustomizationDisabledFlags;
            }
            set
            {
                _CustomizationDisabledFlags = value;
            }
        }

        /// <summary>
        /// FixLeft is left out only while FixSides is written. For example, flags 3 write FixSides
        /// alone, while flags 1 write FixLeft.
        /// </summary>
        [XmlIgnore]
        public bool  FixLeftSpecified
        {
            get
            {
                return  this.FixLeft  &&  !FixSidesSpecified  &&  ! (this is BarProfileStandard);
            }
        }

        /// <summary>
        /// Bit value 1; clearing it leaves the other bits as they are.
        /// </summary>
        [XmlAttribute]
        public bool  FixLeft
        {
            get
            {
                int bit0 = 1;
                return (CustomizationDisabledFlags & bit0) != 0;
            }
            set
            {
                int bit0 = 1;
                if (value)
                {
                    CustomizationDisabledFlags |= bit0;
                }
                else
                {
                    CustomizationDisabledFlags &= ~bit0;
                }
            }
        }

        [XmlIgnore]
        public bool  FixRightSpecified
        {
            get
            {
                return  this.FixRight  &&  !this.FixSidesSpecified  &&  ! (this is BarProfileStandard);
            }
        }

        [XmlAttribute]
        public bool  FixRight
        {
            get
            {
                int bit1 = 2;
                return (CustomizationDisabledFlags & bit1) != 0;
            }
            set
            {
                int bit1 = 2;
                if (value)
                {
                    CustomizationDisabledFlags |= bit1;
                }
                else
                {
                    CustomizationDisabledFlags &= ~bit1;
                }
            }
        }

        /// <summary>
        /// Once top is fixed as well, FixSurface replaces FixSides. Flags 7 write FixLeft, FixRight
        /// and FixSurface, but neither FixSides nor FixTop.
        /// </summary>
        [XmlIgnore]
        public bool FixSidesSpecified
        {
            get
            {
                return FixSides  &&  !FixSurfaceSpecified  &&  ! (this is BarProfileStandard);
            }
        }

        /// <summary>
        /// Reads true only when both side bits are set; assigning sets or clears both.
        /// </summary>
        [XmlAttribute]
        public bool  FixSides
        {
            get
            {
                return FixLeft  &&  FixRight;
            }
            set
            {
                FixLeft = value;
                FixRight = value;
            }
        }

        /// <summary>
        /// Top alone is left out whenever FixSurface is written.
        /// </summary>
        [XmlIgnore]
        public bool FixTopSpecified
        {
            get
            {
                return FixTop  &&  !FixSurfaceSpecified  &&  ! (this is BarProfileStandard);
            }
        }

        [XmlAttribute]
        public bool  FixTop
        {
            get
            {
                int bit2 = 4;
                return (CustomizationDisabledFlags & bit2) != 0;
            }
            set
            {
                int bit2 = 4;
                if (value)
                {
                    CustomizationDisabledFlags |= bit2;
                }
                else
                {
                    CustomizationDisabledFlags &= ~bit2;
                }
            }
        }

        /// <summary>
        /// Bottom alone is left out only when all four bits are set, because FixAll then covers it.
        /// </summary>
        [XmlIgnore]
        public bool  FixBottomSpecified
        {
            get
            {
                return  this.FixBottom && !FixAllSpecified &&  !(this is BarProfileStandard);
            }
        }

        /// <summary>
        /// Bit value 8.
        /// </summary>
        [XmlAttribute]
        public bool  FixBottom
        {
            get
            {
                int bit4 = 8;
                return (CustomizationDisabledFlags & bit4) != 0;
            }
            set
            {
                int bit4 = 8;
                if (value)
                {
                    CustomizationDisabledFlags |= bit4;
                }
                else 
                {
                    CustomizationDisabledFlags &= ~bit4;
                }
            }
        }

        [XmlIgnore]
        public bool FixAllSpecified
        {
            get
            {
                return FixBottom && FixTop && FixLeft && FixRight  &&  !(this is BarProfileStandard);
            }
        }

        /// <summary>
        /// The getter returns FixAllSpecified, so it reads false for BarProfileStandard instances
        /// even when all four bits are set. The setter sets or clears all four bits.
        /// </summary>
        [XmlAttribute]
        public bool  FixAll
        {
            get
            {
                return FixAllSpecified;
            }
            set
            {
                FixBottom = value;
                FixTop = value;
                FixLeft = value;
                FixRight = value;
            }
        }

        [XmlIgnore]
        public bool FixSurfaceSpecified
        {
            get
            {
                return FixTop  &&  FixLeft  &&  FixRight  &&  !(this is BarProfileStandard);
            }
        }

        /// <summary>
        /// Like FixAll, it reads false for BarProfileStandard instances. Reading true needs top,
        /// left and right.
        /// </summary>
        [XmlAttribute]
        public bool FixSurface
        {
            get
            {
                return FixSurfaceSpecified;
            }
            set
            {
                // Bottom is cleared, so assigning true gives flags 7 and false gives 0. Flags 15
                // are written as FixAll followed by FixSurface, so true assigned while all four
                // bits are set keeps the bottom bit.
                if (!value || !FixAll)
                {
                    FixBottom = false;
                }
                FixTop = value;
                FixLeft = value;
                FixRight = value;
            }
        }

        #endregion

        #endregion

	    #region ICloneable implementation

	    /// <summary>
	    /// Always returns a plain BarProfileXY, even when called on a derived instance.
	    /// </summary>
	    public object Clone ()
	    {
		    return new BarProfileXY (this);
	    }

	    #endregion

        /// <summary>
        /// Rebuilds Points from the geometry flattened to line pieces with relative tolerance
        /// 0.001. A point closer than 0.001 to the previous kept point is dropped, and segment
        /// types other than polyline and line are skipped. An existing list is cleared rather than
        /// replaced, so anyone holding that list sees the new outline.
        /// </summary>
        public void SetPath(System.Windows.Media.PathGeometry pg, double openBottomHeight)
        {
            System.Windows.Media.PathGeometry flattened = pg.GetFlattenedPathGeometry(0.001, System.Windows.Media.ToleranceType.Relative);
            if (Points == null)
            {
                Points = new List<P>();
            }
            else
            {
                Points.Clear();
            }

            for (int figureIndex = 0; figureIndex < flattened.Figures.Count; figureIndex++)
            {
                // Only a closed figure's start point belongs to the outline; an open figure built
                // from segments alone keeps the default start (0,0), which is skipped.
                if (flattened.Figures[figureIndex].IsClosed)
                {
                    Point figureStart = flattened.Figures[figureIndex].StartPoint;
                    P startPoint = new P(figureStart.X, figureStart.Y, 0);
                    if (Points.Count == 0 || Points[Points.Count - 1].GetDistance(startPoint) >= 0.001)
                    {
                        Points.Add(startPoint);
                    }
                }
                foreach (System.Windows.Media.PathSegment segment in flattened.Figures[figureIndex].Segments)
                {
                    System.Windows.Media.PolyLineSegment polyLine = segment as System.Windows.Media.PolyLineSegment;
                    if (polyLine != null)
                    {
                        foreach (Point pt in polyLine.Points)
                        {
                            P newPoint = new P(pt.X, pt.Y, 0);
                            if (Points.Count > 0 && Points[Points.Count - 1].GetDistance(newPoint) < 0.001)
                            {
                                continue;
                            }
                            Points.Add(newPoint);
                        }
                        continue;
                    }

                    System.Windows.Media.LineSegment line = segment as System.Windows.Media.LineSegment;
                    if (line != null)
                    {
                        P newPoint = new P(line.Point.X, line.Point.Y, 0);
                        if (Points.Count > 0 && Points[Points.Count - 1].GetDistance(newPoint) < 0.001)
                        {
                            continue;
                        }
                        Points.Add(newPoint);
                    }
                }
            }

            // Drops a closing point that repeats the first. For example, a square read as
            // (0,0),(1,0),(1,1),(0,1),(0,0) keeps four points. With three or fewer points nothing
            // is dropped.
            if (Points.Count > 3 && Points[Points.Count - 1].GetDistance(Points[0]) < 0.001)
            {
                Points.RemoveAt(Points.Count - 1);
            }
        }

        /// <summary>
        /// One outline point. T is an integer tag that is written only when it is nonzero.
        /// </summary>
        [Serializable]
        public struct P
        {
            [XmlIgnore]
            public bool TSpecified
            {
                get
                {
                    return T != 0;
                }
            }

            [XmlAttribute]
            public double X;
            [XmlAttribute]
            public double Y;
            [XmlAttribute]
            public int T;

            public P(double X, double Y, int T)
            {
                this.X = X;
                this.Y = Y;
                this.T = T;
            }

		    /// <summary>
		    /// Planar distance from X and Y only, ignoring T. SetPath uses it for its 0.001
		    /// duplicate test.
		    /// </summary>
		    public double GetDistance (P p)
		    {
			    double sx = X - p .X;
			    double sy = Y - p .Y;
			    return Math.Sqrt (sx * sx + sy * sy);
		    }

        }
    }
}
