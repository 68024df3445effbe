/*
 * Provides scalar rounding, wrap-around distance on a modular range, and Sum, Mean and Median over
 * sequences of any built-in numeric type. Each public statistics overload wraps its sequence in a
 * DoubleAdapterEnumerator, which converts elements to double one at a time as they are enumerated.
 * It then hands the enumerator to one private double-only Sum, Mean or Median, so the arithmetic
 * exists once. Each private routine makes a single forward pass and never calls Reset.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace GameCommon {
  /// <summary>
  /// Contains useful math and vector functions.
  /// </summary>
  public static class MathUtils {
    /// <summary>
    /// Rounds the given value up or down depending on the unitThreshold. If the fractional part of the value is
    /// greater than or equal to the unitThreshold then it is rounded up, otherwise down.
    /// </summary>
    /// <returns>The unit rounded value.</returns>
    /// <param name="value">Value.</param>
    /// <param name="unitThreshold">Unit threshold, between 0 (0% up) and 1.0 (100% up).</param>
    public static double RoundUpAt(double value, double unitThreshold) {
      // The range is inclusive at both ends. A threshold of 0 rounds any fractional value up,
      // while 1.0 always floors because a fractional part is always below 1.
      if (unitThreshold < 0.0 || unitThreshold > 1.0) {
        throw new ArgumentOutOfRangeException("unitThreshold", unitThreshold, "Expected 0 <= threshold <= 1");
      }

      // The fractional part is measured from the floor, so negatives work too. For -2.3 with
      // threshold 0.5, the floor is -3 and the fraction is 0.7, so the result is the ceiling, -2.
      // For 2.3, the fraction 0.3 gives 2.
      return value - Math.Floor(value) >= unitThreshold ? Math.Ceiling(value) : Math.Floor(value);
    }

    /// <summary>
    /// Modular offset in range <c>[-m/2, m/2]</c> between two values.
    /// </summary>
    /// <returns>The offset.</returns>
    /// <param name="a">First value.</param>
    /// <param name="b">Second value.</param>
    /// <param name="m">Modulus.</param>
    public static float ModularOffset(float a, float b, float m) {
      // A modulus of 0 passes this check but is then rejected by the range check below, since no
      // value satisfies 0 <= n < 0.
      if (m < 0) {
        throw new ArgumentException(string.Format("Positive modulus required: {0}", m));
      }

      // Both inputs must already be reduced into [0, m). The caller wraps them first; this method
      // does not.
      if (a < 0 || a >= m || b < 0 || b >= m) {
        throw new ArgumentException(string.Format("Values must be 0 <= n < m: {0}, {1}", a, b));
      }

      // The raw difference lies in (-m, m), so at most one shift by m brings it into [-m/2, m/2].
      var diff = b - a;
      // With m = 360, a = 10 and b = 350, the difference 340 exceeds 180 and becomes -20. A
      // difference of exactly m/2 is returned unchanged, so both +m/2 and -m/2 can be produced.
      if (diff > m / 2) {
        return diff - m;
      } else if (diff < -m / 2) {
        return diff + m;
      } else {
        return diff;
      }
    }

    /// <summary>
    /// Shortest wrap-around distance, in [0, m/2]. It inherits the argument checks of
    /// ModularOffset.
    /// </summary>
    public static float ModularDistance(float a, float b, float m) {
      return Mathf.Abs(ModularOffset(a, b, m));
    }

    /// <summary>
    /// All public Sum, Mean and Median overloads follow this pattern. Each adapts the sequence to
    /// doubles through the matching Make overload, then delegates to the private enumerator-based
    /// routine.
    /// </summary>
    public static double Sum(IEnumerable<byte> values) {
      return Sum(DoubleAdapterEnumerator<byte>.Make(values));
    }

    public static double Sum(IEnumerable<sbyte> values) {
      return Sum(DoubleAdapterEnumerator<sbyte>.Make(values));
    }

    public static double Sum(IEnumerable<short> values) {
      return Sum(DoubleAdapterEnumerator<short>.Make(values));
    }

    public static double Sum(IEnumerable<ushort> values) {
      return Sum(DoubleAdapterEnumerator<ushort>.Make(values));
    }

    public static double Sum(IEnumerable<int> values) {
      return Sum(DoubleAdapterEnumerator<int>.Make(values));
    }

    public static double Sum(IEnumerable<uint> values) {
      return Sum(DoubleAdapterEnumerator<uint>.Make(values));
    }

    public static double Sum(IEnumerable<long> values) {
      return Sum(DoubleAdapterEnumerator<long>.Make(values));
    }

    public static double Sum(IEnumerable<ulong> values) {
      return Sum(DoubleAdapterEnumerator<ulong>.Make(values));
    }

    public static double Sum(IEnumerable<float> values) {
      return Sum(DoubleAdapterEnumerator<float>.Make(values));
    }

    public static double Sum(IEnumerable<double> values) {
      return Sum(DoubleAdapterEnumerator<double>.Make(values));
    }

    public static double Sum(IEnumerable<decimal> values) {
      return Sum(DoubleAdapterEnumerator<decimal>.Make(values));
    }

    public static double Mean(IEnumerable<byte> values) {
      return Mean(DoubleAdapterEnumerator<byte>.Make(values));
    }

    public static double Mean(IEnumerable<sbyte> values) {
      return Mean(DoubleAdapterEnumerator<sbyte>.Make(values));
    }

    public static double Mean(IEnumerable<short> values) {
      return Mean(DoubleAdapterEnumerator<short>.Make(values));
    }

    public static double Mean(IEnumerable<ushort> values) {
      return Mean(DoubleAdapterEnumerator<ushort>.Make(values));
    }

    public static double Mean(IEnumerable<int> values) {
      return Mean(DoubleAdapterEnumerator<int>.Make(values));
    }

    public static double Mean(IEnumerable<uint> values) {
      return Mean(DoubleAdapterEnumerator<uint>.Make(values));
    }

    public static double Mean(IEnumerable<long> values) {
      return Mean(DoubleAdapterEnumerator<long>.Make(values));
    }

    public static double Mean(IEnumerable<ulong> values) {
      return Mean(DoubleAdapterEnumerator<ulong>.Make(values));
    }

    public static double Mean(IEnumerable<float> values) {
      return Mean(DoubleAdapterEnumerator<float>.Make(values));
    }

    public static double Mean(IEnumerable<double> values) {
      return Mean(DoubleAdapterEnumerator<double>.Make(values));
    }

    public static double Mean(IEnumerable<decimal> values) {
      return Mean(DoubleAdapterEnumerator<decimal>.Make(values));
    }

    public static double Median(IEnumerable<byte> values) {
      return Median(DoubleAdapterEnumerator<byte>.Make(values));
    }

    public static double Median(IEnumerable<sbyte> values) {
      return Median(DoubleAdapterEnumerator<sbyte>.Make(values));
    }

    public static double Median(IEnumerable<short> values) {
      return Median(DoubleAdapterEnumerator<short>.Make(values));
    }

    public static double Median(IEnumerable<ushort> values) {
      return Median(DoubleAdapterEnumerator<ushort>.Make(values));
    }

    public static double Median(IEnumerable<int> values) {
      return Median(DoubleAdapterEnumerator<int>.Make(values));
    }

    public static double Median(IEnumerable<uint> values) {
      return Median(DoubleAdapterEnumerator<uint>.Make(values));
    }

    public static double Median(IEnumerable<long> values) {
      return Median(DoubleAdapterEnumerator<long>.Make(values));
    }

    public static double Median(IEnumerable<ulong> values) {
      return Median(DoubleAdapterEnumerator<ulong>.Make(values));
    }

    public static double Median(IEnumerable<float> values) {
      return Median(DoubleAdapterEnumerator<float>.Make(values));
    }

    public static double Median(IEnumerable<double> values) {
      return Median(DoubleAdapterEnumerator<double>.Make(values));
    }

    public static double Median(IEnumerable<decimal> values) {
      return Median(DoubleAdapterEnumerator<decimal>.Make(values));
    }

    /// <summary>Non-Enumerabe sum.</summary>
    private static double Sum(IEnumerator<double> values) {
      // An empty sequence sums to 0.0. Mean and Median throw instead.
      var s = 0.0;
      while (values.MoveNext()) {
        s += values.Current;
      }

      return s;
    }

    /// <summary>Non-Enumerabe mean.</summary>
    private static double Mean(IEnumerator<double> values) {
      // Sum and count are gathered in one pass, so the sequence is enumerated only once.
      int count = 0;
      double sum = 0;
      while (values.MoveNext()) {
        sum += values.Current;
        count++;
      }

      // Without this check an empty sequence would divide 0 by 0 and produce NaN instead of
      // failing.
      if (count == 0) {
        throw new ArgumentException("Empty collection");
      }

      return sum / count;
    }

    /// <summary>Non-enumerable median.</summary>
    private static double Median(IEnumerator<double> values) {
      // All values are copied into a list, because the median needs them sorted, which a
      // forward-only enumerator cannot provide.
      List<double> sorted = new List<double>();
      while (values.MoveNext()) {
        sorted.Add(values.Current);
      }

      if (sorted.Count == 0) {
        throw new ArgumentException("Empty collection");
      }

      sorted.Sort();
      if (sorted.Count % 2 == 0) {
        int mid = sorted.Count / 2;
        // For [1, 4, 7, 10], mid is 2, so the result is 4 + (7 - 4) / 2.0 = 5.5. It is written as
        // the lower value plus half the gap rather than (a + b) / 2.
        return sorted[mid - 1] + (sorted[mid] - sorted[mid - 1]) / 2.0;
      } else {
        // For an odd count, integer division picks the single middle index. For example, [1, 2, 3]
        // gives index 1, which holds 2.
        return sorted[sorted.Count / 2];
      }
    }

    /// <summary>
    /// Presents any IEnumerator&lt;T&gt; as an IEnumerator&lt;double&gt;, converting each element
    /// lazily in MoveNext through the stored converter.
    /// </summary>
    private class DoubleAdapterEnumerator<T> : IEnumerator<double> {
      /// <summary>
      /// Element-to-double conversion supplied by the Make overload that matches the element type.
      /// </summary>
      private Func<T, double> converter;
      private IEnumerator<T> enumerator;
      /// <summary>
      /// The last converted element. It reads 0 before the first successful MoveNext and keeps its
      /// old value after enumeration ends.
      /// </summary>
      private double current;

      private DoubleAdapterEnumerator(IEnumerator<T> enumerator, Func<T, double> converter) {
        this.enumerator = enumerator;
        this.converter = converter;
      }

      /// <summary>
      /// Each Make overload is chosen by the argument's element type, not by the class's T. The n
      /// =&gt; n lambdas rely on C#'s implicit numeric conversions to double, so long and ulong
      /// values above 2^53 lose precision.
      /// </summary>
      public static DoubleAdapterEnumerator<byte> Make(IEnumerable<byte> e) {
        return new DoubleAdapterEnumerator<byte>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<sbyte> Make(IEnumerable<sbyte> e) {
        return new DoubleAdapterEnumerator<sbyte>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<short> Make(IEnumerable<short> e) {
        return new DoubleAdapterEnumerator<short>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<ushort> Make(IEnumerable<ushort> e) {
        return new DoubleAdapterEnumerator<ushort>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<int> Make(IEnumerable<int> e) {
        return new DoubleAdapterEnumerator<int>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<uint> Make(IEnumerable<uint> e) {
        return new DoubleAdapterEnumerator<uint>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<long> Make(IEnumerable<long> e) {
        return new DoubleAdapterEnumerator<long>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<ulong> Make(IEnumerable<ulong> e) {
        return new DoubleAdapterEnumerator<ulong>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<float> Make(IEnumerable<float> e) {
        return new DoubleAdapterEnumerator<float>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<double> Make(IEnumerable<double> e) {
        return new DoubleAdapterEnumerator<double>(e.GetEnumerator(), n => n);
      }

      public static DoubleAdapterEnumerator<decimal> Make(IEnumerable<decimal> e) {
        // Decimal has no implicit conversion to double, so this overload needs an explicit cast.
        return new DoubleAdapterEnumerator<decimal>(e.GetEnumerator(), n => (double)n);
      }

      /// <summary>
      /// Returns the cached converted value, so reading Current repeatedly does not re-run the
      /// converter.
      /// </summary>
      public double Current {
        get {
          return current;
        }
      }

      object IEnumerator.Current {
        get {
          return current;
        }
      }

      /// <summary>
      /// The converter runs only when the inner enumerator actually advanced, so Current is never
      /// taken from an exhausted enumerator.
      /// </summary>
      public bool MoveNext() {
        var result = enumerator.MoveNext();
        if (result) {
          current = converter(enumerator.Current);
        }

        return result;
      }

      /// <summary>
      /// The adapter is strictly single-pass. The private statistics routines enumerate once and
      /// never rewind.
      /// </summary>
      public void Reset() {
        throw new NotSupportedException();
      }

      // No cleanup needed
      public void Dispose() {}

      // No common base interface for IEnumerable, so rolling our own clumsy factory.
    }
  }
}
