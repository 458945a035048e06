/*
 * Represents a 2D point or direction with FixedPoint components for integer-based movement and
 * distance math, and converts to and from Unity's Vector2, Vector3 and GridCoords. Operators and
 * most methods return new vectors, while FastAdd, FastSubtract and SqrDistanceFast overwrite
 * FixedPoint objects in place. Because FixedPoint is a class, components are shared references.
 * The FixedPoint constructor stores the objects it is given, and Normalize, Lerp and
 * MoveTowardsClamped can return an input vector itself, so an in-place call reaches every holder
 * of those objects unless Copy is used first.
 */
using System;
using UnityEngine;

[Serializable]
public class FVector2 {
    public FixedPoint x;
    public FixedPoint y;

    /// <summary>
    /// readonly only stops these fields from being reassigned; their x and y are still mutable
    /// objects, so FastAdd or SqrDistanceFast on one of these shared vectors changes it for every
    /// user.
    /// </summary>
    readonly public static FVector2 right = new FVector2(1, 0);
    readonly public static FVector2 left = new FVector2(-1, 0);
    readonly public static FVector2 up = new FVector2(0, 1);
    readonly public static FVector2 down = new FVector2(0, -1);
    readonly public static FVector2 one = new FVector2(1, 1);
    readonly public static FVector2 negative = new FVector2(-1, -1);
    readonly public static FVector2 zero = new FVector2(0, 0);

    public FVector2() {
        x = 0;
        y = 0;
    }

    public FVector2(FixedPoint x, FixedPoint y) {
        this.x = x;
        this.y = y;
    }

    /// <summary>
    /// Each float is truncated toward zero to a multiple of 1/65536, e.g. 0.3f becomes 19660 raw.
    /// </summary>
    public FVector2(Vector2 vector) {
        this.x = vector.x;
        this.y = vector.y;
    }

    public FVector2(Vector3 vector) {
        this.x = vector.x;
        this.y = vector.y;
    }

    public FVector2(GridCoords coords) {
        this.x = coords.x;
        this.y = coords.y;
    }

    /// <summary>
    /// Builds new FixedPoint objects for both components, so in-place operations on the copy leave
    /// the original untouched.
    /// </summary>
    public FVector2 Copy() {
        return new FVector2(this.x.Copy(), this.y.Copy());
    }

    /// <summary>
    /// Two nulls compare equal and a single null compares unequal; otherwise each component is
    /// compared with FixedPoint ==, that is, by raw value.
    /// </summary>
    public static bool operator ==(FVector2 fv1, FVector2 fv2) {
        if (ReferenceEquals(fv1, fv2)) {
            return true;
        }

        if (((object)fv1 == null) || ((object)fv2 == null)) {
            return false;
        }

        return (fv1.x == fv2.x) && (fv1.y == fv2.y);
    }

    public static bool operator !=(FVector2 fv1, FVector2 fv2) {
        if (ReferenceEquals(fv1, fv2)) {
            return false;
        }

        if (((object)fv1 == null) || ((object)fv2 == null)) {
            return true;
        }

        return (fv1.x != fv2.x) || (fv1.y != fv2.y);
    }

    public static FVector2 operator +(FVector2 fv1, FVector2 fv2) {
        return new FVector2(fv1.x + fv2.x, fv1.y + fv2.y);
    }

    public static FVector2 operator -(FVector2 fv1, FVector2 fv2) {
        return new FVector2(fv1.x - fv2.x, fv1.y - fv2.y);
    }

    public static FVector2 operator *(FVector2 fv1, FixedPoint scalar) {
        return new FVector2(fv1.x * scalar, fv1.y * scalar);
    }
    public static FVector2 operator *(FixedPoint scalar, FVector2 fv1) {
        return new FVector2(fv1.x * scalar, fv1.y * scalar);
    }

    public static FVector2 operator /(FVector2 fv1, FixedPoint scalar) {
        return new FVector2(fv1.x / scalar, fv1.y / scalar);
    }

    public override bool Equals(object obj) {
        if (ReferenceEquals(this, obj)) {
            return true;
        }

        if (ReferenceEquals(this, null)) {
            return false;
        }

        if (obj == null) {
            return false;
        }

        FVector2 fv2 = obj as FVector2;
        if (ReferenceEquals(fv2, null)) {
            return false;
        }

        return (fv2.x == this.x) && (fv2.y == this.y);
    }

    /// <summary>
    /// Built from the component hashes, which are their raw values, so vectors equal under == hash
    /// alike: (1, 0) gives (91 + 65536) * 7 = 459389.
    /// </summary>
    public override int GetHashCode() {
        return (13 * 7 + this.x.GetHashCode()) * 7 + this.y.GetHashCode();
    }

    //IMPLICIT CONVERSIONS

    public static implicit operator FVector2(Vector2 vector) {
        return new FVector2(vector);
    }
    public static implicit operator FVector2(Vector3 vector) {
        return new FVector2(vector);
    }
    public static implicit operator FVector2(GridCoords coords) {
        return new FVector2(coords);
    }

    //CONVERSIONS TO UNITY VECTORS AND GRID COORDS

    public static implicit operator Vector2(FVector2 vector) {
        return new Vector2((float)vector.x, (float)vector.y);
    }

    public static implicit operator Vector3(FVector2 vector) {
        return new Vector3((float)vector.x, (float)vector.y, 0f);
    }

    public static explicit operator GridCoords(FVector2 vector) {
        // RoundToInt sends exact halves down: (2.5, -0.5) becomes (2, -1), while 2.50002 becomes
        // 3.
        return new GridCoords(vector.x.RoundToInt(), vector.y.RoundToInt());
    }

    //IMPLICIT TO STRING

    public static implicit operator string(FVector2 vector) {
        return vector.ToString();
    }

    public override string ToString() {
        return "(" + x.ToString() + ", " + y.ToString() + ")";
    }

    public void FastAdd(FVector2 v) {
        x.FastAdd(v.x);
        y.FastAdd(v.y);
    }

    public void FastSubtract(FVector2 v) {
        x.FastSubtract(v.x);
        y.FastSubtract(v.y);
    }

    public FVector2 Abs() {
        return new FVector2(x.Abs(), y.Abs());
    }

    public static FVector2 Abs(FVector2 v) {
        return v.Abs();
    }

    public FixedPoint SqrMagnitude() {
        // Each square and their sum must stay within FixedPoint's range of about ±32768; a
        // component of 182 already goes past it, since 182 * 182 = 33124.
        return (x * x) + (y * y);
    }

    public static FixedPoint SqrMagnitude(FVector2 v) {
        return v.SqrMagnitude();
    }

    public FixedPoint Magnitude() {
        // FixedPoint.Sqrt keeps about 8 fractional bits, so the result is exact only to roughly
        // 1/256; (3, 4) gives 25 and then 5.
        return SqrMagnitude().Sqrt();
    }

    public static FixedPoint Magnitude(FVector2 v) {
        return v.Magnitude();
    }

    public FVector2 Normalize() {
        FixedPoint mag = Magnitude();
        if (mag == 0 || mag == 1) {
            return this;
        }
        return new FVector2(x / mag, y / mag);
    }

    public static FVector2 Normalize(FVector2 v) {
        return v.Normalize();
    }

    public static FVector2 Lerp(FVector2 start, FVector2 end, FixedPoint percent) {
        if (percent >= 1f) {
            return end;
        }
        if (percent <= 0f) {
            return start;
        }

        return start + ((end - start) * percent);
    }

    public static FixedPoint DotProduct(FVector2 fv1, FVector2 fv2) {
        return fv1.x * fv2.x + fv1.y * fv2.y;
    }

    public static FixedPoint SqrDistance(FVector2 fv1, FVector2 fv2) {
        return ((fv2.x - fv1.x) * (fv2.x - fv1.x)) + ((fv2.y - fv1.y) * (fv2.y - fv1.y));
    }

    public static FixedPoint SqrDistanceFast(FVector2 fv1, FVector2 fv2) {
        // Works in place on fv2. Afterwards fv2.x holds the squared distance and fv2.y the squared
        // y difference, and the returned object is fv2.x itself. For fv1 (1, 1) and fv2 (4, 5),
        // fv2 ends as (25, 16) and 25 is returned. Pass a Copy() when fv2 must keep its
        // coordinates.
        fv2.x.FastSubtract(fv1.x);
        fv2.x.FastMultiply(fv2.x);

        fv2.y.FastSubtract(fv1.y);
        fv2.y.FastMultiply(fv2.y);

        fv2.x.FastAdd(fv2.y);
        return fv2.x;
    }

    public static FixedPoint Distance(FVector2 fv1, FVector2 fv2) {
        return SqrDistance(fv1, fv2).Sqrt();
    }

    public static FixedPoint FastManhattanDistance(FVector2 fv1, FVector2 fv2) {
        FixedPoint xDiff = FixedPoint.FastAbs(fv1.x - fv2.x);
        xDiff.FastAdd(FixedPoint.FastAbs(fv1.y - fv2.y));
        return xDiff;
    }

    public static FVector2 MoveTowards(FVector2 start, FVector2 end, FixedPoint distance) {
        // Moves a fixed distance along the direction to end without stopping there, so (0, 0)
        // toward (3, 4) by 10 gives (6, 8). When start equals end, Normalize returns the zero
        // delta and the result equals start.
        FVector2 delta = (end - start).Normalize();

        return start + (delta * distance);
    }

    public static FVector2 MoveTowardsClamped(FVector2 start, FVector2 end, FixedPoint distance) {
        // sqrDelta holds the plain distance from Distance. A positive step at least that long
        // returns the end object itself. A negative step at least that long is limited to minus
        // the distance: from (0, 0) toward (3, 4), a step of -10 lands at (-3, -4), and a step of
        // 2 lands at (1.2, 1.6).
        FixedPoint sqrDelta = Distance(start, end);
        if (distance.Abs() >= sqrDelta) {
            if (distance < 0) {
                distance = -sqrDelta;
            }
            else {
                return end;
            }
        }
        FVector2 deltaNormalized = (end - start).Normalize();

        return start + (deltaNormalized * distance);
    }

    public FVector2 Clamp(FVector2 min, FVector2 max) {
        return new FVector2(FixedPoint.Clamp(x, min.x, max.x), FixedPoint.Clamp(y, min.y, max.y));
    }

    public static FVector2 Clamp(FVector2 v, FVector2 min, FVector2 max) {
        return v.Clamp(min, max);
    }
}
