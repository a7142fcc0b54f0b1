using System;
using Extreme.Collections;

namespace Extreme
{
  /// <summary>
  /// This class defines implementations for the vector-vector operations
  /// for K for integral or floating point numbers K, as well as complex numbers.
  /// All the methods in this class are static and must be called directly on the class.
  /// </summary>
  internal static class VectorOperationsImplementationFromClass<A>
  {
    private static Mathematics.Generic.IComplexRingOperations<Mathematics.Complex<A>, A> _rco;
    private static Mathematics.Generic.IRingOperations<A> _ro;

    static VectorOperationsImplementationFromClass()
    {
      // The complex arithmetic comes from the registry when one is registered for Complex<A>.
      // Otherwise the default ComplexOperations<A> value is used, so _rco is never left null by
      // this constructor.
      var complexOperations = (Mathematics.Generic.IComplexRingOperations<Mathematics.Complex<A>, A>)
        Mathematics.Generic.TypeAssociationRegistry.GetInstance(typeof(Mathematics.Complex<A>), "Arithmetic");
      if (complexOperations == null)
      {
        complexOperations = default(Mathematics.Generic.ComplexOperations<A>);
      }
      _rco = complexOperations;
      // No fallback is given for A itself. If nothing is registered, _ro is null and the methods
      // that use it fail on first call.
      _ro = (Mathematics.Generic.IRingOperations<A>)
        Mathematics.Generic.TypeAssociationRegistry.GetInstance(typeof(A), "Arithmetic");
    }

    /// <summary>
    /// Scalar multiplication of a vector (given as an array) by a number.
    /// </summary>
    public static void Scale(
      int n,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x)
    {
      var x_data = x.Values;
      var p_x = x.Offset;

      // A zero factor clears the range outright rather than multiplying, so any existing values,
      // including non-finite ones, become zero. For n = 0, Array.Clear does nothing.
      if (Mathematics.Operations<Mathematics.Complex<A>>.IsZero(alpha))
      {
        Array.Clear(x_data, p_x, n);
        return;
      }
      // A factor of one leaves the data untouched and skips the loop.
      if (!Mathematics.Operations<Mathematics.Complex<A>>.IsOne(alpha))
      {
        for (var i = 0; i < n; i++)
        {
          x_data[p_x + i] = _rco.Multiply(x_data[p_x + i], alpha);
        }
      }
    }
    /// <summary>
    /// Multiplication of a vector slice by a number
    /// </summary>
    public static void Scale(
      int n,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x)
    {
      // The one test comes first so that a unit factor returns before any storage is read.
      if (Mathematics.Operations<Mathematics.Complex<A>>.IsOne(alpha))
      {
        return;
      }
      var x_data = x.Values;
      var x_offset = x.Offset;
      // A unit stride is just contiguous storage, so the contiguous overload handles it, including
      // its zero and one checks.
      if (x.Stride == 1)
      {
        Scale(n, alpha, new Extreme.Collections.Array1D<Mathematics.Complex<A>>(x.Values, x.Offset));
        return;
      }

      var x_stride = x.Stride;
      // A zero factor writes zero to every strided element instead of multiplying.
      if (Mathematics.Operations<Mathematics.Complex<A>>.IsZero(alpha))
      {
        for (var i = 0; i < n; i++)
        {
          x_data[x_offset + i * x_stride] = _rco.Zero;
        }
        return;
      }
      for (var i = 0; i < n; i++)
      {
        x_data[x_offset + i * x_stride] *= alpha;
      }
    }
    /// <summary>
    /// The dot product of a slice and a vector.
    /// </summary>
    public static Mathematics.Complex<A> Dot(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      int p_x = x.Offset;
      int stride_x = x.Stride;

      var y_data = y.Values;
      int p_y = y.Offset;

      // Only y's index ends the loop. x advances by its stride in step, so x must reach n elements
      // at that stride.
      int p_yn = p_y + n;

      var result = _rco.Zero;

      for (int k = p_y; k < p_yn; k++)
      {
        result = _rco.Add(result, _rco.Multiply(x_data[p_x], y_data[k]));
        p_x += stride_x;
      }
      return result;
    }
    /// <summary>
    /// The dot product of a vector and a slice.
    /// </summary>
    public static Mathematics.Complex<A> Dot(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y)
    {
      // The product here is not conjugated, so x·y equals y·x and the operands can be swapped to
      // reuse the slice-vector overload.
      return Dot(n, y, x);
    }
    /// <summary>
    /// The dot product of two vectors.
    /// </summary>
    public static Mathematics.Complex<A> Dot(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      int p_x = x.Offset;

      var y_data = y.Values;
      int p_y = y.Offset;

      int p_yn = p_y + n;

      // The real and imaginary parts are summed in separate accumulators of type A, and the
      // Complex<A> is built once at the end.
      A real_result = _ro.Zero;
      A imaginary_result = _ro.Zero;

      for (int k = p_y; k < p_yn; k++)
      {
        var product = _rco.Multiply(x_data[p_x++], y_data[k]);
        real_result = _ro.Add(real_result, product.Re);
        imaginary_result = _ro.Add(imaginary_result, product.Im);
      }
      return new Mathematics.Complex<A>(real_result, imaginary_result);
    }
    /// <summary>
    /// The dot product of a slice and a slice.
    /// </summary>
    public static Mathematics.Complex<A> Dot(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      // The stop offset is exactly n strides past the start and the loop compares with !=. So each
      // stride must be such that the index actually reaches y_stop. For n = 0 the stop equals the
      // start and the result is zero.
      var y_stop = y_offset + n * y_stride;

      var result = _rco.Zero;
      int index_y = y_offset;
      while (index_y != y_stop)
      {
        result = _rco.Add(result, _rco.Multiply(x_data[x_offset], y_data[index_y]));
        x_offset += x_stride;
        index_y += y_stride;
      }
      return result;
    }
    /// <summary>
    /// The conjugate dot product (Hermitian inner product) of a slice and a vector.
    /// </summary>
    public static Mathematics.Complex<A> ConjugateDot(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      int p_x = x.Offset;
      int stride_x = x.Stride;
      var y_data = y.Values;
      int p_y = y.Offset;

      int p_yn = p_y + n;

      A real_result = _ro.Zero;
      A imaginary_result = _ro.Zero;

      for (int k = p_y; k < p_yn; k++)
      {
        // ConjugateMultiply's first argument is x, so x's side of the product takes the conjugate
        // as that operation defines it.
        var product = _rco.ConjugateMultiply(x_data[p_x], y_data[k]);
        real_result = _ro.Add(real_result, product.Re);
        imaginary_result = _ro.Add(imaginary_result, product.Im);
        p_x += stride_x;
      }
      return new Mathematics.Complex<A>(real_result, imaginary_result);
    }
    /// <summary>
    /// The conjugate dot product (Hermitian inner product) of a vector and a
    /// slice.
    /// </summary>
    public static Mathematics.Complex<A> ConjugateDot(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      int p_x = x.Offset;

      int p_xn = p_x + n;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      A real_result = _ro.Zero;
      A imaginary_result = _ro.Zero;

      for (int k = p_x; k < p_xn; k++)
      {
        // Here x is the contiguous vector and y the slice, and x still stays the first argument to
        // ConjugateMultiply. Because of that conjugation, the operands cannot be swapped as in
        // Dot.
        var product = _rco.ConjugateMultiply(x_data[k], y_data[y_offset]);
        real_result = _ro.Add(real_result, product.Re);
        imaginary_result = _ro.Add(imaginary_result, product.Im);
        y_offset += y_stride;
      }

      return new Mathematics.Complex<A>(real_result, imaginary_result);
    }
    /// <summary>
    /// The conjugate dot product (Hermitian inner product) of two vectors.
    /// </summary>
    public static Mathematics.Complex<A> ConjugateDot(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      var p_x = x.Offset;

      var y_data = y.Values;
      int p_y = y.Offset;
      int p_yn = p_y + n;

      A real_result = _ro.Zero;
      A imaginary_result = _ro.Zero;

      for (int k = p_y; k < p_yn; k++)
      {
        var product = _rco.ConjugateMultiply(x_data[p_x++], y_data[k]);
        real_result = _ro.Add(real_result, product.Re);
        imaginary_result = _ro.Add(imaginary_result, product.Im);
      }
      return new Mathematics.Complex<A>(real_result, imaginary_result);
    }
    /// <summary>
    /// The conjugate dot product (Hermitian inner product) of a slice and a slice.
    /// </summary>
    public static Mathematics.Complex<A> ConjugateDot(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      var y_stop = y_offset + n * y_stride;

      var result = _rco.Zero;
      var index_y = y_offset;
      while (index_y != y_stop)
      {
        result = _rco.Add(result, _rco.ConjugateMultiply(x_data[x_offset], y_data[index_y]));
        x_offset += x_stride;
        index_y += y_stride;
      }
      return result;
    }
    /// <summary>
    /// Adds a vector to a vector.
    /// </summary>
    public static void Add(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var y_data = y.Values;
      int p_y = y.Offset;

      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_end = x_offset + n;

      // x is updated in place: x[k] = x[k] + y[k] for n consecutive elements.
      for (int k = x_offset; k < x_end; k++)
      {
        x_data[k] += y_data[p_y++];
      }
    }
    /// <summary>
    /// Adds a vector to a slice.
    /// </summary>
    public static void Add(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y)
    {
      var y_data = y.Values;
      int p_y = y.Offset;

      var x_data = x.Values;
      int p_x = x.Offset;
      int x_stride = x.Stride;

      int p_yn = p_y + n;

      for (int k = p_y; k < p_yn; k++)
      {
        x_data[p_x] += y_data[k];
        p_x += x_stride;
      }
    }
    /// <summary>
    /// Adds a slice to a vector.
    /// </summary>
    public static void Add(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x)
    {
      // In this overload the first parameter, y, is the contiguous target and receives the slice
      // x.
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var y_data = y.Values;
      var p_y = y.Offset;

      var y_end = p_y + n;

      for (var k = p_y; k < y_end; k++)
      {
        y_data[k] += x_data[x_offset];
        x_offset += x_stride;
      }
    }
    /// <summary>
    /// Adds a slice to a slice.
    /// </summary>
    public static void Add(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      var y_stop = y_offset + n * y_stride;
      // The parameter order is (target, source): y is updated and x is only read. The loop steps
      // by y_stride until it reaches exactly n strides past the start.
      for (var k = y_offset; k != y_stop; k += y_stride)
      {
        y_data[k] += x_data[x_offset];
        x_offset += x_stride;
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_end = y_offset + n;
      // The complex product alpha * x is expanded by hand into parts: re = ar*xr - ai*xi and im =
      // ar*xi + ai*xr. For alpha = 2+i and x = 3+4i this adds 2 to the real part and 11 to the
      // imaginary part.
      var ar = alpha.Re;
      var ai = alpha.Im;
      for (var i = y_offset; i < y_end; i++)
      {
        var xr = x_data[x_offset].Re;
        var xi = x_data[x_offset].Im;
        x_offset++;

        var yr = y_data[i].Re;
        var yi = y_data[i].Im;
        // Both parts of y are read before y[i] is replaced, so the new imaginary part uses the old
        // y value.
        y_data[i] = new Mathematics.Complex<A>(
          _ro.Subtract(
          _ro.Add(yr, _ro.Multiply(ar, xr)), _ro.Multiply(ai, xi)),
          _ro.Add(_ro.Add(yi, _ro.Multiply(ar, xi)), _ro.Multiply(ai, xr)));
      }
    }

    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> x)
    {

      var x_data = x.Values;
      var x_offset = x.Offset;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      // The loop variable i only counts n iterations. The actual y position is y_offset, which
      // advances by y_stride.
      var y_end = y_offset + n;
      for (var i = y_offset; i < y_end; i++)
      {
        // This relies on the Complex<A> operators rather than _ro and _rco.
        y_data[y_offset] += (alpha * x_data[x_offset++]);
        y_offset += y_stride;
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.Array1D<Mathematics.Complex<A>> y,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_end = y_offset + n;
      var ar = alpha.Re;
      var ai = alpha.Im;
      for (var i = y_offset; i < y_end; i++)
      {
        var xr = x_data[x_offset].Re;
        var xi = x_data[x_offset].Im;
        x_offset += x_stride;

        y_data[i] = new Mathematics.Complex<A>(
          _ro.Subtract(
            _ro.Add(y_data[i].Re, _ro.Multiply(ar, xr)), _ro.Multiply(ai, xi)),
          _ro.Add(_ro.Add(y_data[i].Im, _ro.Multiply(ar, xi)), _ro.Multiply(ai, xr)));
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> y,
      Mathematics.Complex<A> alpha,
      Extreme.Collections.ArraySlice<Mathematics.Complex<A>> x)
    {

      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      // The stop offset is n strides of y past its start, and x advances in step by its own
      // stride.
      var y_end = y_offset + n * y_stride;
      while (y_offset != y_end)
      {
        y_data[y_offset] += alpha * x_data[x_offset];
        x_offset += x_stride;
        y_offset += y_stride;
      }
    }
    /// <summary>
    /// Multiplication of a vector by a number
    /// </summary>
    public static void Scale(
      int n,
      A alpha,
      Extreme.Collections.Array1D<A> x)
    {
      // A zero factor sets all n elements to zero through SetValue instead of multiplying.
      if (Mathematics.Operations<A>.IsZero(alpha))
      {
        Mathematics.LinearAlgebra.Implementation.VectorDataOperations<A>.SetValue(n, Mathematics.Operations<A>.Zero, x);
        return;
      }
      // A unit factor leaves x unchanged.
      if (!Mathematics.Operations<A>.IsOne(alpha))
      {
        var x_data = x.Values;
        var x_offset = x.Offset;
        for (var i = 0; i < n; i++)
        {
          x_data[x_offset + i] = Mathematics.Operations<A>.Multiply(x_data[x_offset + i], alpha);
        }
      }
    }
    /// <summary>
    /// Multiplication of a vector slice by a number
    /// </summary>
    public static void Scale(
      int n,
      A alpha,
      Extreme.Collections.ArraySlice<A> x)
    {
      // The one test comes before the stride check so that a unit factor returns at once for any
      // layout.
      if (Mathematics.Operations<A>.IsOne(alpha))
      {
        return;
      }
      var x_data = x.Values;
      var x_offset = x.Offset;
      // Contiguous slices use the Array1D overload, which also handles the zero case.
      if (x.Stride == 1)
      {
        Scale(n, alpha, new Extreme.Collections.Array1D<A>(x_data, x_offset));
        return;
      }

      if (Mathematics.Operations<A>.IsZero(alpha))
      {
        Mathematics.LinearAlgebra.Implementation.VectorDataOperations<A>.SetValue(n, Mathematics.Operations<A>.Zero, x);
      }
      else
      {
        var x_stride = x.Stride;
        // The end offset is n strides past the start and is compared with !=. For n = 5 and stride
        // 2 from offset 1, the loop visits 1, 3, 5, 7 and 9, then stops at 11.
        var p_xn = x_offset + n * x_stride;
        while (x_offset != p_xn)
        {
          x_data[x_offset] = Mathematics.Operations<A>.Multiply(x_data[x_offset], alpha);
          x_offset += x_stride;
        }
      }
    }
    /// <summary>
    /// The dot product of a slice and a slice.
    /// </summary>
    public static A Dot(
      int n,
      Extreme.Collections.ArraySlice<A> x,
      Extreme.Collections.ArraySlice<A> y)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var stride_x = x.Stride;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      // y's offsets alone end the loop. x advances by its own stride, which may differ from y's.
      var y_end = y_offset + n * y_stride;

      var result = Mathematics.Operations<A>.Zero;

      while (y_offset != y_end)
      {
        result = Mathematics.Operations<A>.Add(
          result, Mathematics.Operations<A>.Multiply(x_data[x_offset], y_data[y_offset]));
        x_offset += stride_x;
        y_offset += y_stride;
      }
      return result;
    }
    /// <summary>
    /// Adds a slice to a slice.
    /// </summary>
    public static void Add(
      int n,
      Extreme.Collections.ArraySlice<A> y,
      Extreme.Collections.ArraySlice<A> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      // The first parameter, y, is the target and x is added into it element by element.
      var y_stop = y_offset + n * y_stride;
      while (y_offset != y_stop)
      {
        y_data[y_offset] = Mathematics.Operations<A>.Add(y_data[y_offset], x_data[x_offset]);
        x_offset += x_stride;
        y_offset += y_stride;
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.Array1D<A> y,
      A alpha,
      Extreme.Collections.Array1D<A> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_end = y_offset + n;
      for (var i = y_offset; i < y_end; i++)
      {
        y_data[i] = Mathematics.Operations<A>.Add(
          y_data[i], Mathematics.Operations<A>.Multiply(alpha, x_data[x_offset++]));
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.ArraySlice<A> y,
      A alpha,
      Extreme.Collections.ArraySlice<A> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      var y_end = y_offset + n * y_stride;
      while (y_offset != y_end)
      {
        y_data[y_offset] = Mathematics.Operations<A>.Add(
          y_data[y_offset], Mathematics.Operations<A>.Multiply(alpha, x_data[x_offset]));
        x_offset += x_stride;
        y_offset += y_stride;
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.ArraySlice<A> y,
      A alpha,
      Extreme.Collections.Array1D<A> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      // The loop counts over x's contiguous range. y advances by its own stride alongside it.
      var x_end = x_offset + n;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      for (var i = x_offset; i < x_end; i++)
      {
        y_data[y_offset] = Mathematics.Operations<A>.Add(
          y_data[y_offset], Mathematics.Operations<A>.Multiply(alpha, x_data[i]));
        y_offset += y_stride;
      }
    }
    /// <summary>
    /// Scals a vector and adds the result to a second vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>y = alpha * x + y</code>
    /// where alpha is a real or complex number and <b>x</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void AddScaled(
      int n,
      Extreme.Collections.Array1D<A> y,
      A alpha,
      Extreme.Collections.ArraySlice<A> x)
    {
      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_end = y_offset + n;
      for (var i = y_offset; i < y_end; i++)
      {
        y_data[i] = Mathematics.Operations<A>.Add(
          y_data[i], Mathematics.Operations<A>.Multiply(alpha, x_data[x_offset]));
        x_offset += x_stride;
      }
    }
    /// <summary>
    /// Scales a vector and adds a scaled second vector to it.
    /// </summary>
    /// <remarks>
    /// This method performs the following operation on <b>vectors</b> only:
    /// <code>w = beta * w + alpha * y</code>
    /// where alpha and beta are numbers and <b>w</b> and <b>y</b>
    /// are vectors.
    /// </remarks>
    public static void ScaleAndAddScaled(
      int n,
      A beta,
      Extreme.Collections.ArraySlice<A> w,
      A alpha,
      Extreme.Collections.ArraySlice<A> y)
    {
      // With beta = 1, w = w + alpha * y, so the plain AddScaled overload does the work.
      if (Mathematics.Operations<A>.IsOne(beta))
      {
        AddScaled(n, w, alpha, y);
        return;
      }

      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;
      var w_data = w.Values;
      var w_offset = w.Offset;
      var w_stride = w.Stride;

      // Juggling with the loop termination values and the increment to avoid one call
      // to RecursiveLength ..
      var n_incr = (n - 1) * w_stride;
      // The loop runs while w_offset has not passed the offset of the last element, (n - 1) *
      // w_stride past the start. For n = 3 and stride 2 from offset 0, the last offset is 4 and
      // the loop visits 0, 2 and 4. For n = 0 the last offset lies one stride before the start, so
      // the loop does not run.
      var l_w_end = w_offset + n_incr;
      while (w_offset <= l_w_end)
      {
        // The old w is scaled by beta before alpha * y is added. Each element is read once and
        // written once, so the order in which elements are visited does not matter.
        w_data[w_offset] = Mathematics.Operations<A>.Add(
          Mathematics.Operations<A>.Multiply(beta, w_data[w_offset]),
          Mathematics.Operations<A>.Multiply(alpha, y_data[y_offset]));
        y_offset += y_stride;
        w_offset += w_stride;
      }
    }
    /// <summary>
    /// Adds a scaled vector to a second vector, and computes the dot
    /// product of the first vector with a third vector.
    /// </summary>
    /// <remarks>
    /// This method performs the following operations on <b>vectors</b> only:
    /// <code>w = w + alpha * x; return x'y</code>
    /// where alpha is a number and <b>x</b>, <b>y</b> and <b>w</b>
    /// are vectors.
    /// </remarks>
    public static A AddScaledAndDot(
      int n,
      Extreme.Collections.ArraySlice<A> w,
      A alpha,
      Extreme.Collections.ArraySlice<A> x,
      Extreme.Collections.ArraySlice<A> y)
    {
      var y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      var x_data = x.Values;
      var x_offset = x.Offset;
      var x_stride = x.Stride;

      var w_data = w.Values;
      var w_offset = w.Offset;
      var w_stride = w.Stride;
      // The loop ends on w's offset, n strides of w past its start. x and y move in step with it.
      var y_end = w_offset + n * w_stride;

      var result = Mathematics.Operations<A>.Zero;

      while (w_offset != y_end)
      {
        // x is read once and used twice: alpha * x is added into w, and x * y is added to the
        // result. The dot product uses x and y, not the updated w, so updating w first does not
        // change the result.
        var xval = x_data[x_offset];
        w_data[w_offset] = Mathematics.Operations<A>.Add(
          w_data[w_offset], Mathematics.Operations<A>.Multiply(alpha, xval));
        result = Mathematics.Operations<A>.Add(result,
          Mathematics.Operations<A>.Multiply(xval, y_data[y_offset]));
        x_offset += x_stride;
        y_offset += y_stride;
        w_offset += w_stride;
      }
      return result;
    }
    /// <summary>
    /// Performs an unscaled plane rotation.
    /// </summary>
    /// <remarks>
    /// Performs a plane rotation of the form:
    /// <code>
    /// C = cos(x, y), S = sin(x, y)
    /// [ x ] = [  C  S ] [ x ]
    /// [ y ]   [ -S  C ] [ y ]
    /// </code>
    /// </remarks>
    public static void Rotate(
      int n,
      Extreme.Collections.ArraySlice<A> x,
      Extreme.Collections.ArraySlice<A> y,
      A c,
      A s)
    {
      // The rotation is applied in place: x becomes c*x + s*y and y becomes c*y - s*x. For c = 0
      // and s = 1, x = 2 and y = 5, the results are x = 5 and y = -2.
      A[] w_data = x.Values;
      var w_offset = x.Offset;
      var w_stride = x.Stride;

      A[] y_data = y.Values;
      var y_offset = y.Offset;
      var y_stride = y.Stride;

      // Juggling with the loop termination values and the increment to avoid one call
      // to RecursiveLength ..
      var n_incr = (n - 1) * y_stride;
      // The last y offset is (n - 1) * y_stride past the start. For n = 4 and stride 3 from offset
      // 1, it is 10 and the loop visits 1, 4, 7 and 10. Only y's offsets end the loop, so x must
      // hold at least n elements at its own stride.
      var l_y_end = y_offset + n_incr;
      while (y_offset <= l_y_end)
      {
        // Both old values are read before either is written, so y's update uses x before rotation.
        // Writing x first would make y use the rotated x.
        var yval = y_data[y_offset];
        var wval = w_data[w_offset];
        w_data[w_offset] = Mathematics.Operations<A>.Add(
          Mathematics.Operations<A>.Multiply(c, wval),
          Mathematics.Operations<A>.Multiply(s, yval));
        y_data[y_offset] = Mathematics.Operations<A>.Subtract(
          Mathematics.Operations<A>.Multiply(c, yval),
          Mathematics.Operations<A>.Multiply(s, wval));
        w_offset += w_stride;
        y_offset += y_stride;
      }
    }
  }
}
