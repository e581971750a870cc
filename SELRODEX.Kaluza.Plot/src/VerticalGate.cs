/*
 * An abstract statistics-bearing gate that carries segment data (Segment, SegmentId, SegmentTag),
 * raising OnChanged when any of them changes. Gates with the same non-zero SegmentId on one layer
 * form a group that Gates enumerates; SegmentId 0 means the gate stands alone.
 */
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
	public abstract class VerticalGate : ComputeEnginePlotGate
	{
		private VerticalSegment _Segment;
		private int _SegmentId;
		private object _SegmentTag;

		internal VerticalGate( GateLayer layer )
			: base( layer )
		{
			_Segment = VerticalSegment.None;
			IsAutoGate = false;
		}

		public VerticalSegment Segment
		{
			get
			{
				return _Segment;
			}
			set
			{
				if( _Segment == value )
				{
					return;
				}

				_Segment = value;

				OnChanged( );
			}
		}

		public int SegmentId
		{
			get
			{
				return _SegmentId;
			}
			set
			{
				if( _SegmentId == value )
				{
					return;
				}

				_SegmentId = value;

				OnChanged( );
			}
		}

		public object SegmentTag
		{
			get
			{
				return _SegmentTag;
			}
			set
			{
				// This is a reference comparison on object, so two separately boxed equal values
				// still count as a change.
				if( _SegmentTag == value )
				{
					return;
				}

				_SegmentTag = value;

				OnChanged( );
			}
		}

		public IEnumerable< VerticalGate > Gates
		{
			get
			{
				// For SegmentId 0 the sequence holds only this gate. For any other id it holds the
				// other VerticalGates on the layer sharing that id, and this gate itself is left
				// out. For example, with SegmentId 3 and two other id-3 gates, it yields those
				// two.
				if( SegmentId == 0 )
				{
					yield return this;

					yield break;
				}

				foreach( var plotGate in Layer.Gates )
				{
					if( ReferenceEquals( this, plotGate ) )
					{
						continue;
					}

					var verticalGate = plotGate as VerticalGate;

					if( ( verticalGate == null ) ||
						( SegmentId != verticalGate.SegmentId ) )
					{
						continue;
					}

					yield return verticalGate;
				}
			}
		}

		public bool IsAutoGate
		{
			get;
			set;
		}
	}
}
