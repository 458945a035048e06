/*
 * Represents a signed number as one int, m_value, equal to the value times 65536, giving 16
 * fractional bits, a step of 1/65536 and a range of about -32768 to 32767.99998. Arithmetic
 * operators work on raw values, widening to long for multiply and divide, and return new objects
 * built by DirectIntToFixed or DirectLongToFixed. FastAdd, FastSubtract and FastMultiply instead
 * overwrite m_value in place, and since instances are shared by reference, those changes reach
 * every holder. Sin, Cos and Atan2 are curve approximations, and conversions cover rounding to
 * int, float, double, text and game loops.
 */
using System;
using UnityEngine;
using System.Globalization;

[Serializable]
public class FixedPoint {

    //Unity exposure
    [SerializeField]
    private int m_value;

    //CONSTANTS
    private static readonly int SHIFT_AMOUNT = 16;

    private static readonly int GAME_LOOP_CONVERT_SHIFT_AMOUNT = 12;

    private static readonly int one = (1 << SHIFT_AMOUNT);
    private static readonly int half = one / 2;
    /// <summary>
    /// int.MaxValue &gt;&gt; 16 is 32767, which the implicit int conversion shifts back up, so this
    /// is 32767.0.
    /// </summary>
    public static readonly FixedPoint maxValue = ((int.MaxValue) >> SHIFT_AMOUNT);
    public static readonly FixedPoint pi = new FixedPoint(355, 113);
    public static readonly FixedPoint pi2 = pi * 2;
    public static readonly FixedPoint Rad2Deg = 360 / pi2;
    public static readonly FixedPoint Deg2Rad = pi2 / 360;
    private static readonly int STRING_DECIMAL_PLACES = 6;

    private static readonly FixedPoint piSq = pi ^ 2;

    /// <summary>
    /// These are the constants of the two-pass curve in Sin: sinConstB * t + sinConstC * t * |t| is
    /// 0 at 0 and pi and 1 at pi/2, and sinConstP weights the correction pass.
    /// </summary>
    private static readonly FixedPoint sinConstB = 4 / pi;
    private static readonly FixedPoint sinConstC = -4 / piSq;
    private static readonly FixedPoint sinConstP = (FixedPoint)0.218f;

    ////Constructors
    public FixedPoint() {

    }

    public FixedPoint(int value) {
        m_value = (value << SHIFT_AMOUNT);
    }

    public FixedPoint(float value) {
        // Truncates toward zero to a multiple of 1/65536; the double overload narrows to float
        // first, so both share float precision.
        m_value = (int)(value * one);
    }

    public FixedPoint(double value) {
        m_value = (int)((float)value * one);
    }

    public FixedPoint(int numerator, int denominator) {
        // Shifting before dividing keeps the fraction, e.g. (1, 3) gives 65536 / 3 = 21845 raw,
        // about 0.33333.
        m_value = ((numerator << SHIFT_AMOUNT) / denominator);
    }

    public FixedPoint(FixedPoint value) {
        this.m_value = value.m_value;
    }

    public static int ConversionConstant() {
        return one;
    }

    //Copy Constructor
    public FixedPoint Copy() {
        return new FixedPoint(this);
    }

    //boolean operatorrs
    public static bool operator ==(FixedPoint fp1, FixedPoint fp2) {
        // This check handles nulls, but the ordering operators below have none and need both
        // operands non-null.
        if (ReferenceEquals(fp1, fp2)) {
            return true;
        }

        if (((object)fp1 == null) || ((object)fp2 == null)) {
            return false;
        }

        return fp1.m_value == fp2.m_value;
    }

    public static bool operator !=(FixedPoint fp1, FixedPoint fp2) {
        if (ReferenceEquals(fp1, fp2)) {
            return false;
        }

        if (((object)fp1 == null) || ((object)fp2 == null)) {
            return true;
        }
        return !(fp1.m_value == fp2.m_value);
    }

    public static bool operator >(FixedPoint fp1, FixedPoint fp2) {
        return fp1.m_value > fp2.m_value;
    }

    public static bool operator >=(FixedPoint fp1, FixedPoint fp2) {
        return fp1.m_value >= fp2.m_value;
    }

    public static bool operator <(FixedPoint fp1, FixedPoint fp2) {
        return fp1.m_value < fp2.m_value;
    }

    public static bool operator <=(FixedPoint fp1, FixedPoint fp2) {
        return fp1.m_value <= fp2.m_value;
    }

    //Numeric Operators

    public static FixedPoint operator +(FixedPoint fp1, FixedPoint fp2) {
        return DirectIntToFixed(fp1.m_value + fp2.m_value);
    }

    public static FixedPoint operator -(FixedPoint fp1, FixedPoint fp2) {
        return DirectIntToFixed(fp1.m_value - fp2.m_value);
    }

    public static FixedPoint operator *(FixedPoint fp1, FixedPoint fp2) {
        // The 64-bit product keeps every bit until the shift: 1.5 * 2 is 98304 * 131072 >> 16 =
        // 196608, i.e. 3.0. The cast back keeps only the low 32 bits if the result leaves the
        // range.
        return DirectLongToFixed(((long)fp1.m_value * (long)fp2.m_value) >> SHIFT_AMOUNT);
    }

    public static FixedPoint operator /(FixedPoint fp1, FixedPoint fp2) {
        // The dividend is pre-shifted so the quotient keeps 16 fractional bits; a zero divisor
        // throws DivideByZeroException.
        return DirectLongToFixed((((long)fp1.m_value) << SHIFT_AMOUNT) / ((long)fp2.m_value));
    }

    public static FixedPoint operator %(FixedPoint fp1, FixedPoint fp2) {
        // The remainder takes the dividend's sign, e.g. -1 % 0.75 is -0.25, which Sin then shifts
        // back into range.
        return DirectIntToFixed(fp1.m_value % fp2.m_value);
    }

    public static FixedPoint operator ^(FixedPoint fp1, int exp) {
        // Zero is returned as the same object for any exponent. Otherwise the loop multiplies
        // |exp| times, so exp 0 gives 1 and a negative exp gives the reciprocal, e.g. 2 ^ -2 =
        // 0.25.
        if (fp1 == 0) {
            return fp1;
        }
        FixedPoint val = 1;
        for (int i = 1; i <= System.Math.Abs(exp); i++) {
            val *= fp1;
        }
        if (exp < 0 && val != 0) {
            return 1 / val;
        }
        return val;
    }

    public static FixedPoint operator -(FixedPoint fp1) {
        return DirectIntToFixed(fp1.m_value * -1);
    }

    public static FixedPoint operator ++(FixedPoint fp1) {
        return DirectIntToFixed(fp1.m_value + one);
    }

    public static FixedPoint operator --(FixedPoint fp1) {
        return DirectIntToFixed(fp1.m_value - one);
    }

    //Base Object Functions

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

        FixedPoint fp2 = obj as FixedPoint;
        if (ReferenceEquals(fp2, null)) {
            return false;
        }

        return (fp2.m_value == this.m_value);
    }

    public override int GetHashCode() {
        return this.m_value.GetHashCode();
    }

    //Helpers

    private static FixedPoint DirectIntToFixed(int value) {
        FixedPoint tempFP = new FixedPoint();
        tempFP.m_value = value;
        return tempFP;
    }

    private static FixedPoint DirectLongToFixed(long value) {
        FixedPoint tempFP = new FixedPoint();
        tempFP.m_value = (int)value;
        return tempFP;
    }

    //IMPLICIT CONVERSIONS

    public static implicit operator FixedPoint(int value) {
        FixedPoint tempFP = new FixedPoint(value);
        return tempFP;
    }

    public static implicit operator FixedPoint(float value) {
        FixedPoint tempFP = new FixedPoint(value);
        return tempFP;
    }

    public static implicit operator FixedPoint(double value) {
        FixedPoint tempFP = new FixedPoint(value);
        return tempFP;
    }

    public static FixedPoint Parse(string floatString) {
        // Uses the invariant culture, so '.' is the decimal separator, and goes through float,
        // keeping about 7 significant digits.
        return (FixedPoint)float.Parse(floatString, CultureInfo.InvariantCulture.NumberFormat);
    }

    //EXPLICIT CONVERSIONS

    public static explicit operator float(FixedPoint value) {
        return value.ToFloat();
    }

    public static explicit operator double(FixedPoint value) {
        return value.ToDouble();
    }

    //IMPLICIT TO STRING

    public static implicit operator string(FixedPoint value) {
        return value.ToString();
    }

    //Conversions

    public int FloorToInt() {
        // The arithmetic shift floors toward negative infinity: -1.5 gives -2.
        return m_value >> SHIFT_AMOUNT;
    }

    public static int FloorToInt(FixedPoint n) {
        return n.FloorToInt();
    }

    public int RoundToInt() {
        // Adding just under one half makes exact halves round down: 2.5 gives 2, -0.5 gives -1 and
        // 2.50002 gives 3.
        return (m_value + half - 1) >> SHIFT_AMOUNT; // == Floor(n + half - 1)
    }

    public static int RoundToInt(FixedPoint n) {
        return n.RoundToInt();
    }

    public int CeilToInt() {
        return (m_value + one - 1) >> SHIFT_AMOUNT; // == Floor(n + one - 1)
    }

    public static int CeilToInt(FixedPoint n) {
        return n.CeilToInt();
    }

    public float ToFloat() {
        return ((float)m_value / (float)one);
    }

    public double ToDouble() {
        return ((double)m_value / (double)one);
    }

    public int ToGameLoops() {
        // Each game loop is 1/16 of a unit, so 1.0 (65536 raw) gives 16 loops and
        // GameLoopsToTime(16) gives 1.0 back; fractions of a loop are floored.
        return (m_value >> GAME_LOOP_CONVERT_SHIFT_AMOUNT);
    }

    public static int ToGameLoops(FixedPoint n) {
        return n.ToGameLoops();
    }

    public static FixedPoint GameLoopsToTime(int loops) {
        return DirectIntToFixed(loops << GAME_LOOP_CONVERT_SHIFT_AMOUNT);
    }

    //ToString

    public override string ToString() {
        return System.Math.Round((double)((float)m_value / (float)one), STRING_DECIMAL_PLACES, MidpointRounding.AwayFromZero).ToString();
    }

    public string ToString(IFormatProvider provider) {
        return System.Math.Round((double)((float)m_value / (float)one), STRING_DECIMAL_PLACES, MidpointRounding.AwayFromZero).ToString(provider);
    }

    public string ToString(String format, IFormatProvider provider) {
        return System.Math.Round((double)((float)m_value / (float)one), STRING_DECIMAL_PLACES, MidpointRounding.AwayFromZero).ToString(format, provider);
    }

    //FAST OPS
    public void FastAdd(FixedPoint fp) {
        m_value = m_value + fp.m_value; //Guaranteed to have no overflow exceptions. Use only if you are sure about the math
    }

    public void FastSubtract(FixedPoint fp) {
        m_value = m_value - fp.m_value; //Guaranteed to have no overflow exceptions. Use only if you are sure about the math
    }

    public void FastMultiply(FixedPoint fp) {
        long result = m_value;
        long other = fp.m_value;
        m_value = (int)((result * other) >> SHIFT_AMOUNT);
    }

    public FixedPoint Sqrt() {
        if (m_value == 0) return 0;
        if (m_value < 0) {
            Debug.Log("ERROR Sqrt of negative number will produce undesired results");
        }
        // Runs Newton's method for the integer square root of the raw value; + binds tighter than
        // >>, so each step averages z and raw / z, stopping once the estimate no longer drops.
        // With raw = v * 65536, that root is sqrt(v) * 256, and the shift by 8 restores the scale
        // with 8 meaningful fractional bits: 4.0 (raw 262144) settles at 512, and 512 << 8 =
        // 131072 is 2.0.
        int z = (m_value >> 1) + 1;
        int newZ = z + m_value / z >> 1;
        while (newZ < z) {
            z = newZ;
            newZ = z + m_value / z >> 1;
        }
        return DirectIntToFixed(z << (SHIFT_AMOUNT / 2));
    }

    public static FixedPoint Sqrt(FixedPoint n) {
        return n.Sqrt();
    }

    public FixedPoint Abs() {
        if (m_value >= 0) {
            return DirectIntToFixed(m_value);
        }
        else {
            return DirectIntToFixed(-1 * m_value);
        }
    }

    public static FixedPoint Abs(FixedPoint n) {
        return n.Abs();
    }

    public static FixedPoint FastAbs(FixedPoint n) {
        if (n.m_value >= 0) {
            // Returns n itself when it is non-negative, whereas Abs always allocates, so mutating
            // this result can change n.
            return n;
        }
        else {
            return DirectIntToFixed(-1 * n.m_value);
        }
    }


    public static FixedPoint Lerp(FixedPoint start, FixedPoint end, FixedPoint percent) {
        if (percent.m_value >= one) {
            return end;
        }
        if (percent.m_value <= 0) {
            return start;
        }
        //We don't need a special case here because we can't handle an Infinity case
        return start + (percent * (end - start));
    }

    public static FixedPoint Min(FixedPoint fp1, FixedPoint fp2) {
        // Min and Max return one of the input objects, fp1 on ties, and Clamp follows: with min
        // above max the result is max, e.g. Clamp(5, 8, 3) is 3.
        return (fp1 <= fp2 ? fp1 : fp2);
    }

    public static FixedPoint Max(FixedPoint fp1, FixedPoint fp2) {
        return (fp1 >= fp2 ? fp1 : fp2);
    }

    public static FixedPoint Clamp(FixedPoint value, FixedPoint min, FixedPoint max) {
        return Min(Max(value, min), max);
    }

    //Calculates Sine of an angle in radians.
    public static FixedPoint Sin(FixedPoint theta) {
        // C# % keeps the sign of theta, so negatives are shifted up into [0, 2pi). The half above
        // pi is folded down and negated, e.g. -pi/2 becomes 3pi/2, then pi/2, giving -1.
        theta = theta % pi2;
        if (theta < 0) {
            theta += pi2;
        }
        bool flipNegative = false;
        if (theta > (pi)) {
            flipNegative = true;
            theta -= (pi);
        }
        // At pi/2 the first pass gives 2 - 1 = 1 and the correction adds 0.218 * (1 - 1) = 0, so
        // the peak stays at 1.
        FixedPoint answer = (sinConstB * theta) + (sinConstC * theta * theta.Abs());
        answer = sinConstP * ((answer * answer.Abs()) - answer) + answer;
        if (flipNegative) {
            return -answer;
        }
        return answer;
    }

    public static FixedPoint Cos(FixedPoint theta) {
        return Sin(theta + (pi / 2));
    }

    public static FixedPoint Atan2(FixedPoint y, FixedPoint x) {
        FixedPoint quarterPi = pi / 4;
        FixedPoint threeQuarterPi = quarterPi * 3;
        FixedPoint sixteenthpi = new FixedPoint(0.1963f);
        FixedPoint fiveSixteenthpi = new FixedPoint(0.9817f);
        FixedPoint abs = y.Abs();
        FixedPoint result = new FixedPoint();
        // Evaluates a cubic in the ratio r2 around a base of pi/4 or 3pi/4 and mirrors it for
        // negative y: (y, x) = (1, 0) gives about pi/2, and (0, -1) gives about pi. Both inputs
        // zero return 0; for negative x, abs - x is positive, so the second division never divides
        // by zero.
        FixedPoint r = x + abs;
        if (x >= 0) {
            if (r == 0) return 0;
            FixedPoint r2 = (x - abs) / r;
            result = (sixteenthpi * r2 * r2 * r2) - (fiveSixteenthpi * r2) + quarterPi;
        }
        else {
            FixedPoint r2 = r / (abs - x);
            result = (sixteenthpi * r2 * r2 * r2) - (fiveSixteenthpi * r2) + threeQuarterPi;
        }
        if (y < 0) {
            return -result;
        }
        return result;
    }

    public static FixedPoint Atan2(FVector2 v) {
        return Atan2(v.y, v.x);
    }
}
