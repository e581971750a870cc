/*
 * Compares by object identity and hashes with RuntimeHelpers.GetHashCode, so overridden Equals and
 * GetHashCode on T are ignored and two distinct objects with equal contents count as different
 * keys.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace SELRODEX.Kaluza.Model {
  class ReferenceComparer<T> : IEqualityComparer<T> {

    public bool Equals(T x, T y) {
      return Object.ReferenceEquals(x, y);
    }

    public int GetHashCode(T obj) {
      return RuntimeHelpers.GetHashCode(obj);
    }
  }
}
