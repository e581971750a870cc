/*
 * Abstract base shared by plot axes. It declares the setter and deletion contract that every
 * concrete axis must implement, and it stores an integer index that code inside the assembly reads
 * and reassigns without any check on its value.
 */
using System;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Compute
{
    internal abstract class ComputeEngineAxis : ComputeEngineItem, IComputeEngineAxis
    {
        private int _Index;

        public abstract void SetParameter(Int32 value);
        public abstract void SetTransformation(ComputeEngineTransformationType type, IList<Double> coefficients);
        public abstract void SetAngle(Double value);
        public abstract void SetRadius(Double value);
        public abstract void Delete();
        public abstract Boolean CanDelete { get; }
        public abstract void SetUnitScale(Double value);

        internal Int32 Index { get => _Index;
            set => _Index = value;
        }

    }
}
