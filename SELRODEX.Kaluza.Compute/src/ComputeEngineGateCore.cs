using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using PointF = System.Drawing.PointF;

namespace SELRODEX.Kaluza.Compute
{
    /// <summary>
    /// The engine side of a gate: the tasks its setters queue, and the membership test of each
    /// event against the gate's geometry in the logical units of its axes, its base gate and its
    /// minterms.
    /// </summary>
    internal unsafe partial class ComputeEngineGate
    {
        private bool _HasGeometry;
        private float _MinX, _MaxX, _MinY, _MaxY;
        private float _CenterX, _CenterY, _Horizontal, _Vertical, _Rotation;
        private PointF[] _Polygon;
        private float _ClampMinX = float.MinValue, _ClampMaxX = float.MaxValue, _ClampMinY = float.MinValue, _ClampMaxY = float.MaxValue;
        private int[] _TermGates, _TermMasks, _TermPatterns;

        internal int CoreBaseGate
        {
            get { return _BaseGate; }
        }

        internal int CoreColor
        {
            get { return _Color; }
        }

        /// <summary>
        /// The colour that events of this gate take on plots while colour precedence is on.
        /// </summary>
        internal int? PrecedenceColor
        {
            get { return _IsColorPrecedenceEnabled ? _Color : (int?)null; }
        }

        /// <summary>
        /// The pixels by which events of this gate are drawn enlarged on plots while rare events
        /// are shown, else 0.
        /// </summary>
        internal int RareEventExtendSize
        {
            get { return _IsShowRareEventEnabled ? (int)_ExtendEventSize : 0; }
        }

        /// <summary>
        /// One flag per event of the gating: in the base gate, inside the geometry after clamping
        /// and matching one of the minterms. A boolean gate is its minterms alone.
        /// </summary>
        internal bool[] Evaluate(ComputeEngineGating gating)
        {
            var events = gating.Events;
            var members = new bool[events.Count];
            for (int i = 0; i < members.Length; i++)
            {
                members[i] = InTerms(gating, i)
                    && (_GateType == ComputeEngineGateType.BooleanGate
                        || (gating.Contains(_BaseGate, i) && InGeometry(events[i])));
            }

            return members;
        }

        private bool InTerms(ComputeEngineGating gating, int eventIndex)
        {
            if (_TermGates == null || _TermGates.Length == 0)
            {
                return true;
            }

            int arity = _TermGates.Length;
            for (int term = 0; term + arity <= _TermMasks.Length; term += arity)
            {
                bool match = true;
                for (int j = 0; match && j < arity; j++)
                {
                    match = _TermMasks[term + j] == 0
                        || gating.Contains(_TermGates[j], eventIndex) == (_TermPatterns[term + j] != 0);
                }

                if (match)
                {
                    return true;
                }
            }

            return false;
        }

        private bool InGeometry(float[] values)
        {
            if (!_HasGeometry)
            {
                return false;
            }

            double x, y = 0;
            if (IsRadarGate)
            {
                var point = Project(values);
                x = point.X;
                y = point.Y;
            }
            else
            {
                x = _AxisStates[0].ToLogical(values);
                if (_AxisStates.Count > 1)
                {
                    y = _AxisStates[1].ToLogical(values);
                }
            }

            if (double.IsNaN(x) || double.IsNaN(y))
            {
                return false;
            }

            x = Math.Min(Math.Max(x, _ClampMinX), _ClampMaxX);
            y = Math.Min(Math.Max(y, _ClampMinY), _ClampMaxY);
            switch (_GateType)
            {
                case ComputeEngineGateType.LinearGate:
                    return Within(x, _MinX, _MaxX, _ClampMaxX);
                case ComputeEngineGateType.RectangleGate:
                case ComputeEngineGateType.RadarRectangleGate:
                    return Within(x, _MinX, _MaxX, _ClampMaxX) && Within(y, _MinY, _MaxY, _ClampMaxY);
                case ComputeEngineGateType.EllipticalGate:
                case ComputeEngineGateType.RadarEllipticalGate:
                    {
                        // turned clockwise by its angle, as the plots draw it (RotateTransform by
                        // minus the angle, y up)
                        double dx = x - _CenterX, dy = y - _CenterY;
                        double u = (dx * Math.Cos(_Rotation) - dy * Math.Sin(_Rotation)) / _Horizontal;
                        double v = (dy * Math.Cos(_Rotation) + dx * Math.Sin(_Rotation)) / _Vertical;
                        return u * u + v * v <= 1;
                    }
                default:
                    return InPolygon(x, y);
            }
        }

        /// <summary>
        /// From the minimum up to the maximum, which is left out unless it is the clamp maximum,
        /// so that gates sharing an edge (a quadrant's, for one) do not both count an event on it.
        /// </summary>
        private static bool Within(double value, float min, float max, float clampMax)
        {
            return min <= value && (value < max || (value == max && value >= clampMax));
        }

        /// <summary>
        /// Even-odd rule: a point is inside when a ray from it crosses the edges an odd number of
        /// times.
        /// </summary>
        private bool InPolygon(double x, double y)
        {
            bool inside = false;
            for (int i = 0, j = _Polygon.Length - 1; i < _Polygon.Length; j = i++)
            {
                PointF a = _Polygon[i], b = _Polygon[j];
                if ((a.Y > y) != (b.Y > y) && x < (b.X - a.X) * (y - a.Y) / (b.Y - a.Y) + a.X)
                {
                    inside = !inside;
                }
            }

            return inside;
        }

        private void CreateGateCore(object[] arguments)
        {
            _Core = (ComputeEngine.ICEGate*)Marshal.AllocHGlobal(sizeof(ComputeEngine.ICEGate));
            AddAxisStates();

            _Protocol.CoreGates[Id] = this;
        }

        private void DeleteGateCore(object[] arguments)
        {
            if (_Core != null)
            {
                _Protocol.CoreGates.Remove(Id);
                Marshal.FreeHGlobal((IntPtr)_Core);
                _Core = null;
                _Protocol.SetUpdateRequired();
            }
        }

        /// <summary>
        /// Applies a change on the engine thread and marks the gate, and so its protocol, for an
        /// update. Nothing happens once the gate is deleted.
        /// </summary>
        internal override void Change(Action change)
        {
            if (_Core != null)
            {
                change();
                SetUpdateRequired();
            }
        }

        private void SetColorCore(object[] arguments)
        {
            Change(() => { });
        }

        private void SetColorPrecedenceEnabledCore(object[] arguments)
        {
            Change(() => { });
        }

        private void SetClampCore(object[] arguments)
        {
            Change(() =>
            {
                _ClampMinX = (float)arguments[0];
                _ClampMaxX = (float)arguments[1];
                _ClampMinY = (float)arguments[2];
                _ClampMaxY = (float)arguments[3];
            });
        }

        private void SetLinearGeometryCore(object[] arguments)
        {
            Change(() =>
            {
                _MinX = (float)arguments[0];
                _MaxX = (float)arguments[1];
                _HasGeometry = true;
            });
        }

        private void SetRectangularGeometryCore(object[] arguments)
        {
            Change(() =>
            {
                _MinX = (float)arguments[0];
                _MaxX = (float)arguments[1];
                _MinY = (float)arguments[2];
                _MaxY = (float)arguments[3];
                _HasGeometry = true;
            });
        }

        private void SetEllipticalGeometryCore(object[] arguments)
        {
            Change(() =>
            {
                _CenterX = (float)arguments[0];
                _CenterY = (float)arguments[1];
                _Horizontal = (float)arguments[2];
                _Vertical = (float)arguments[3];
                _Rotation = (float)arguments[4];
                _HasGeometry = true;
            });
        }

        private void SetPolygonalGeometryCore(object[] arguments)
        {
            Change(() =>
            {
                _Polygon = (PointF[])arguments[0];
                _HasGeometry = true;
            });
        }

        private void SetMinTermsCore(object[] arguments)
        {
            Change(() =>
            {
                _TermGates = (int[])arguments[0];
                _TermMasks = (int[])arguments[1];
                _TermPatterns = (int[])arguments[2];
            });
        }

        private void SetShowRareEventCore(object[] arguments)
        {
            Change(() => { });
        }

        private void SetExtendEventSizeCore(object[] arguments)
        {
            Change(() => { });
        }
    }
}
