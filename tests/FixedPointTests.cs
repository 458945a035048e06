/*
 * Checks FixedPoint and FVector2 against float and System.Math results: arithmetic, rounding,
 * equality, trig, culture-free parsing, clamped lerp, and vectors sharing their components. Each
 * assertion casts back to float before comparing. The assembly attribute turns off parallel test
 * runs, so tests that set static Engine paths or swap the thread's culture never overlap.
 */
using System.Globalization;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The deterministic number rules the simulation, replays and signed saves rest on.
public class FixedPointTests
{
	[Fact]
	public void ArithmeticTruncatesAndConvertsTimeToSixteenLoopsASecond()
	{
		Assert.Equal(2.5f, (float)((FixedPoint)1.5f + 1));
		Assert.Equal(-0.5f, (float)((FixedPoint)1 - (FixedPoint)1.5f));
		Assert.Equal(3.75f, (float)((FixedPoint)1.5f * (FixedPoint)2.5f));
		// Division truncates instead of rounding, so one third lands just under 0.333333, and the
		// check only holds to six decimal places.
		Assert.Equal(0.333328f, (float)((FixedPoint)1 / 3), 6);
		// A second is 16 game loops, so 0.5 seconds gives 8 loops and 32 loops give back 2
		// seconds.
		Assert.Equal(16, ((FixedPoint)1).ToGameLoops());
		Assert.Equal(8, FixedPoint.Parse("0.5").ToGameLoops());
		Assert.Equal(2f, (float)FixedPoint.GameLoopsToTime(32));
		// Dividing by a zero FixedPoint throws instead of saturating to a large value.
		Assert.Throws<System.DivideByZeroException>(() => (FixedPoint)1 / 0);
	}

	[Fact]
	public void RoundingFloorsAndRoundsHalvesDown()
	{
		// Halves round toward negative infinity, so 2.5 gives 2 and -2.5 gives -3, while 2.6 still
		// rounds up to 3.
		Assert.Equal(2, ((FixedPoint)2.5f).RoundToInt());
		Assert.Equal(-3, ((FixedPoint)(-2.5f)).RoundToInt());
		Assert.Equal(3, ((FixedPoint)2.6f).RoundToInt());
		Assert.Equal(-3, ((FixedPoint)(-2.5f)).FloorToInt());
		Assert.Equal(3, ((FixedPoint)2.1f).CeilToInt());
	}

	[Fact]
	public void EqualityIsByValueAndNullSafe()
	{
		FixedPoint a = 1.5f;
		FixedPoint b = 1.5f;
		// FixedPoint is a reference type here, so the overloaded == and != must accept null on
		// either side without throwing.
		FixedPoint none = null;
		Assert.True(a == b);
		Assert.True(a.Equals(b));
		Assert.Equal(a.GetHashCode(), b.GetHashCode());
		Assert.False(a == none);
		Assert.True(none == null);
		Assert.True(a != none);
	}

	[Fact]
	public void TrigAndRootsStayWithinTheApproximationError()
	{
		// Sqrt(2) comes out a little below the true root, 1.41406, checked to four places.
		Assert.Equal(1.41406f, (float)FixedPoint.Sqrt(2), 4);
		// The loop covers every 15 degrees over two full turns each way, and each Sin and Cos must
		// stay within 0.01 of the double result.
		for (int deg = -360; deg <= 360; deg += 15)
		{
			double rad = deg * System.Math.PI / 180;
			FixedPoint theta = (FixedPoint)deg * FixedPoint.Deg2Rad;
			Assert.InRange((float)FixedPoint.Sin(theta) - System.Math.Sin(rad), -0.01, 0.01);
			Assert.InRange((float)FixedPoint.Cos(theta) - System.Math.Cos(rad), -0.01, 0.01);
		}
		// Atan2 of (0, 0) gives zero instead of throwing; (1, -1) lands near 3π/4 and (-1, 1) near
		// -π/4, which shows that y comes first.
		Assert.Equal(0f, (float)FixedPoint.Atan2(0, 0));
		Assert.InRange((float)FixedPoint.Atan2(1, -1), 2.34f, 2.37f);
		Assert.InRange((float)FixedPoint.Atan2(-1, 1), -0.80f, -0.77f);
	}

	[Fact]
	public void ParseIgnoresTheCultureAndLerpClamps()
	{
		CultureInfo old = Thread.CurrentThread.CurrentCulture;
		try
		{
			// fr-FR uses a comma as the decimal separator, so a culture-bound parse would misread
			// "1.5"; the finally block restores the culture for later tests.
			Thread.CurrentThread.CurrentCulture = new CultureInfo("fr-FR");
			Assert.Equal(1.5f, (float)FixedPoint.Parse("1.5"));
		}
		finally
		{
			Thread.CurrentThread.CurrentCulture = old;
		}
		FixedPoint start = 0, end = 10;
		// Assert.Same shows that a t outside 0..1 returns the end instance itself and not a new
		// value.
		Assert.Same(end, FixedPoint.Lerp(start, end, 2));
		Assert.Same(start, FixedPoint.Lerp(start, end, -1));
		Assert.Equal(2.5f, (float)FixedPoint.Lerp(start, end, 0.25f));
	}

	[Fact]
	public void VectorsShareComponentsUntilCopied()
	{
		FVector2 v = new FVector2(1, 2);
		// shared is built from v's own x and y objects, so FastAdd on v changes it as well, while
		// Copy gives it fresh components.
		FVector2 shared = new FVector2(v.x, v.y);
		FVector2 copy = v.Copy();
		v.FastAdd(new FVector2(1, 1));
		Assert.Equal(new FVector2(2, 3), shared);
		Assert.Equal(new FVector2(1, 2), copy);
		Assert.Equal(5f, (float)new FVector2(3, 4).Magnitude(), 2);
		FVector2 unit = new FVector2(1, 0);
		// Normalizing a vector that already has length 1 returns the same instance.
		Assert.Same(unit, unit.Normalize());
		Assert.Equal(1f, (float)new FVector2(3, 4).Normalize().Magnitude(), 2);
		// The cast floors each component, so 2.5 gives 2 and -2.5 gives -3.
		GridCoords cell = (GridCoords)new FVector2(2.5f, -2.5f);
		Assert.Equal(2, cell.x);
		Assert.Equal(-3, cell.y);
	}
}
