/*
 * Checks that StaticPointDataSource sorts its points by X into a single segment, returns the point
 * nearest a given X from TryGetPoint, gives no point when empty, and refuses null in both the
 * constructor and SetPoints.
 */
using System.Windows;
using Xunit;

namespace DrawGraph.Tests;

public class StaticPointDataSourceTests
{
    [Fact]
    public void Points_FormOneSegmentSortedByX_AndTryGetPointTakesTheNearest()
    {
        var source = new StaticPointDataSource(new[] { new Point(3, 1), new Point(-2, 2), new Point(1, -1) });

        var segment = Assert.Single(source.Segments);
        Assert.Equal(new[] { -2.0, 1.0, 3.0 }, segment.Select(p => p.X));
        // 1.8 is 0.8 from X = 1 and 1.2 from X = 3, so (1, -1) is nearest.
        Assert.True(source.TryGetPoint(1.8, out var point));
        Assert.Equal(new Point(1, -1), point);
        // Far beyond the largest X, the last point is still returned rather than none.
        Assert.True(source.TryGetPoint(100, out point));
        Assert.Equal(new Point(3, 1), point);
    }

    [Fact]
    public void EmptyList_GivesNoPoint_AndNullIsRefused()
    {
        var source = new StaticPointDataSource(Array.Empty<Point>());

        Assert.False(source.TryGetPoint(0, out _));
        Assert.Throws<ArgumentNullException>(() => new StaticPointDataSource(null!));
        Assert.Throws<ArgumentNullException>(() => source.SetPoints(null!));
    }
}
