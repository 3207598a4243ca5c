/*
 * xUnit tests pin down how FunctionData samples a formula: continuously over a domain or visible
 * range, discretely on a step grid, or at an explicit list of x values, and which arguments and
 * modes it refuses. Each test builds a fresh instance, calls GenerateData, Refresh or SetXValues,
 * then reads Segments, DiscontinuousPoints or TryGetPoint. A second call replaces the earlier
 * samples rather than adding to them. Xs flattens every segment into one x list.
 */
using System.Windows;
using Xunit;

namespace DrawGraph.Tests;

public class FunctionDataTests
{
    /// <summary>
    /// Because segments are flattened, tests using Xs check sample positions only, and segment
    /// counts are asserted separately.
    /// </summary>
    private static double[] Xs(FunctionData data) => data.Segments.SelectMany(s => s).Select(p => p.X).ToArray();

    [Fact]
    public void GenerateData_SplitsSegmentsAtUndefinedSamples_AndAlwaysSamplesTheEnd()
    {
        var data = new FunctionData("1/x", -2.0, 2.0);

        // From -2 at step 0.5 the sample at 0 hits 1/0, which is undefined, so it is dropped,
        // splits the curve into two segments, and is recorded as discontinuous.
        data.GenerateData(0.5);

        Assert.Equal(2, data.Segments.Count);
        Assert.Equal(new[] { -2.0, -1.5, -1.0, -0.5 }, data.Segments[0].Select(p => p.X));
        Assert.Equal(new[] { 0.5, 1.0, 1.5, 2.0 }, data.Segments[1].Select(p => p.X));
        Assert.Equal(new[] { 0.0 }, data.DiscontinuousPoints);
        Assert.Equal(new Point(-2, -0.5), data.Segments[0][0]);

        // Step 0.75 yields -2, -1.25, -0.5, 0.25, 1.0, 1.75; the next step, 2.5, overshoots, so
        // the end 2.0 is appended, and zero is never sampled.
        data.GenerateData(0.75);

        Assert.Empty(data.DiscontinuousPoints);
        Assert.Equal(new[] { -2.0, -1.25, -0.5, 0.25, 1.0, 1.75, 2.0 }, Xs(data));
    }

    [Fact]
    public void InvalidArgumentsAndModes_AreRefused()
    {
        var continuous = new FunctionData("x", -1.0, 1.0);
        var explicitPoints = new FunctionData("x", new[] { 1.0 });

        Assert.Throws<ArgumentException>(() => new FunctionData(" ", -1.0, 1.0));
        Assert.Throws<ArgumentException>(() => new FunctionData("x", 1.0, 1.0));
        Assert.Throws<ArgumentOutOfRangeException>(() => new FunctionData("x", FunctionSamplingMode.Discrete, 0));
        Assert.Throws<ArgumentOutOfRangeException>(() => continuous.GenerateData(0));
        Assert.Throws<InvalidOperationException>(() => new FunctionData("x").GenerateData(0.1));
        Assert.Throws<InvalidOperationException>(() => explicitPoints.GenerateData(0.1, -1, 1));
        Assert.Throws<InvalidOperationException>(() => continuous.SetXValues(new[] { 0.0 }));
    }

    [Fact]
    public void Refresh_SamplesTheVisibleRangeOnlyWithoutADomain()
    {
        var domainless = new FunctionData("x");
        var bounded = new FunctionData("x", 0.0, 1.0);

        // Without a domain the visible -4..4 at step 0.5 gives 16 steps plus the start, 17 points;
        // the bounded function is clipped to 0..1.
        domainless.Refresh(-4, 4, 0.5);
        bounded.Refresh(-4, 4, 0.5);

        Assert.Equal(17, Xs(domainless).Length);
        Assert.Equal((-4.0, 4.0), (domainless.LastUsedDomainStart, domainless.LastUsedDomainEnd));
        Assert.Equal(new[] { 0.0, 0.5, 1.0 }, Xs(bounded));
    }

    [Fact]
    public void Refresh_InDiscreteMode_SamplesAtDiscreteStepOnTheSnapGrid()
    {
        var domainless = new FunctionData("x^2", FunctionSamplingMode.Discrete, 1);
        var bounded = new FunctionData("x/2", 0.0, 2.0, FunctionSamplingMode.Discrete, 0.5);

        // The discrete step of 1 overrides the 0.01 passed in, and the visible -3.7..4.2 widens
        // outward to grid points -4 through 5.
        domainless.Refresh(-3.7, 4.2, 0.01);
        bounded.Refresh(-4, 4, 0.01);

        Assert.Equal(new[] { -4.0, -3.0, -2.0, -1.0, 0.0, 1.0, 2.0, 3.0, 4.0, 5.0 }, Xs(domainless));
        Assert.Equal(new Point(5, 25), domainless.Segments[0].Last());
        Assert.Equal(new[] { 0.0, 0.5, 1.0, 1.5, 2.0 }, Xs(bounded));
        Assert.All(bounded.Segments[0], p => Assert.True(bounded.TryGetPoint(p.X, out var read) && read == p));

        // Even a range narrower than one step still widens to the surrounding grid points -1, 0
        // and 1.
        domainless.Refresh(-0.4, 0.4, 0.001);

        Assert.Equal(new[] { new Point(-1, 1), new Point(0, 0), new Point(1, 1) }, domainless.Segments.SelectMany(s => s));
    }

    [Fact]
    public void TryGetPoint_InDiscreteMode_SnapsToDomainStartPlusSteps()
    {
        var bounded = new FunctionData("x", 0.25, 5.0, FunctionSamplingMode.Discrete, 0.5);
        var domainless = new FunctionData("x", FunctionSamplingMode.Discrete, 0.5);

        // The bounded grid is anchored at 0.25: 1.3 is 2.1 steps from it, rounding to 2, giving
        // 1.25; the domainless grid is anchored at zero, so 2.6 steps round to 3, giving 1.5.
        Assert.True(bounded.TryGetPoint(1.3, out var point));
        Assert.Equal(new Point(1.25, 1.25), point);
        Assert.True(domainless.TryGetPoint(1.3, out point));
        Assert.Equal(new Point(1.5, 1.5), point);
        // 0.0 lies below the domain start, so the lookup fails.
        Assert.False(bounded.TryGetPoint(0.0, out _));
    }

    [Fact]
    public void ExplicitPoints_AreSortedEvaluatedAndSplitAtUndefinedValues()
    {
        // The x values are stored sorted, and the undefined sample at 0 splits the points into two
        // segments.
        var data = new FunctionData("1/x", new[] { 2.0, -1.0, 0.0, 1.0 }, PlotStyle.Line);

        Assert.Equal(new[] { -1.0, 0.0, 1.0, 2.0 }, data.ExplicitXValues);
        Assert.Equal(2, data.Segments.Count);
        Assert.Equal(new[] { new Point(-1, -1) }, data.Segments[0]);
        Assert.Equal(new[] { new Point(1, 1), new Point(2, 0.5) }, data.Segments[1]);
        Assert.Equal(new[] { 0.0 }, data.DiscontinuousPoints);
        Assert.Equal(PlotStyle.Line, data.Style);
        // Lookup takes the nearest listed x: 1.4 reads x=1, while 0.1 is nearest 0, which has no
        // value.
        Assert.True(data.TryGetPoint(1.4, out var point));
        Assert.Equal(new Point(1, 1), point);
        Assert.False(data.TryGetPoint(0.1, out _));
    }

    [Fact]
    public void SetXValues_ReplacesThePoints_AndAnEmptyListKeepsTheOldOnes()
    {
        var data = new FunctionData("x*x", new[] { 1.0, 2.0 });

        data.SetXValues(new[] { 1.5, -1.0 });

        Assert.Equal(new[] { new Point(-1, 1), new Point(1.5, 2.25) }, data.Segments.Single());
        // An empty list throws and leaves the previous x values and segment intact.
        Assert.Throws<ArgumentException>(() => data.SetXValues(Array.Empty<double>()));
        Assert.Equal(new[] { -1.0, 1.5 }, data.ExplicitXValues);
        Assert.Equal(2, data.Segments.Single().Count);
    }

    /// <summary>
    /// The domain -1..1 is inclusive; outside it y is 0, while undefined results inside it still
    /// return false but hand back the raw infinity or NaN.
    /// </summary>
    [Theory]
    [InlineData("1/x", -1.0, true, -1.0)]
    [InlineData("1/x", 1.0, true, 1.0)]
    [InlineData("1/x", 1.01, false, 0.0)]
    [InlineData("1/x", -2.0, false, 0.0)]
    [InlineData("1/x", 0.0, false, double.PositiveInfinity)]
    [InlineData("sqrt(x)", -0.5, false, double.NaN)]
    [InlineData("x+y", 0.5, false, 0.0)]
    public void TryEvaluate_KeepsToTheInclusiveDomainAndRefusesUndefinedValues(string formula, double x, bool defined, double expected)
    {
        var data = new FunctionData(formula, -1.0, 1.0);

        Assert.Equal(defined, data.TryEvaluate(x, out double y));
        Assert.Equal(expected, y);
    }
}
