using System.Windows;

namespace DrawGraph;

/// <summary>
/// 점 표시 스타일
/// </summary>
public enum PlotStyle
{
    /// <summary>선으로 연결 (Continuous)</summary>
    Line,

    /// <summary>점들을 표시 (Discrete)</summary>
    Points
}

/// <summary>
/// 그래프 위에 표시될 수 있는 포인트 데이터 제공자 인터페이스입니다.
/// </summary>
public interface IPointDataSource
{
    /// <summary>표시 스타일</summary>
    PlotStyle Style { get; }

    /// <summary>
    /// 연속된 선 구간별 좌표 리스트입니다.
    /// (불연속점이 있을 경우 구간이 나뉩니다)
    /// </summary>
    IReadOnlyList<IReadOnlyList<Point>> Segments { get; }

    /// <summary>
    /// x 좌표가 주어졌을 때 해당하는 포인트를 반환합니다.
    /// 보간이나 근사가 필요한 경우 내부적으로 처리됩니다.
    /// </summary>
    bool TryGetPoint(double x, out Point point);
}

/// <summary>
/// 보이는 x 범위가 바뀌었을 때 자동으로 다시 계산될 수 있는 포인트 데이터 제공자 인터페이스입니다.
/// </summary>
public interface IRefreshablePointDataSource : IPointDataSource
{
    /// <summary>
    /// 보이는 x 범위([<paramref name="visibleXStart"/>, <paramref name="visibleXEnd"/>], 수학 좌표계 기준)가
    /// 바뀌었을 때, 권장 간격으로 데이터를 다시 만드는 메서드입니다.
    /// </summary>
    /// <param name="visibleXStart">현재 보이는 영역의 x 시작(수학 좌표계 기준)</param>
    /// <param name="visibleXEnd">현재 보이는 영역의 x 끝(수학 좌표계 기준)</param>
    /// <param name="suggestedStep">픽셀당 수학 좌표값 기준의 권장 간격</param>
    void Refresh(double visibleXStart, double visibleXEnd, double suggestedStep);
}

/// <summary>
/// 고정된 점 목록을 x 순서로 정렬해 하나의 구간으로 제공하는 포인트 데이터 제공자입니다.
/// </summary>
public sealed class StaticPointDataSource : IPointDataSource
{
    public PlotStyle Style { get; }

    /// <summary>
    /// There is always exactly one segment, even when the point list is empty.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<Point>> Segments => _segments;

    private List<Point> _points = new();
    private List<IReadOnlyList<Point>> _segments = new();

    public StaticPointDataSource(IEnumerable<Point> points, PlotStyle style = PlotStyle.Points)
    {
        Style = style;
        // Style is assigned before SetPoints, and a null points argument makes the constructor
        // throw.
        SetPoints(points);
    }

    /// <summary>
    /// 포인트 데이터 목록을 설정합니다
    /// </summary>
    public void SetPoints(IEnumerable<Point> points)
    {
        if (points == null)
            throw new ArgumentNullException(nameof(points));

        // OrderBy is a stable sort, so points with equal X keep their input order. ToList takes a
        // copy, so later changes to the caller's collection are not seen here.
        _points = points.OrderBy(p => p.X).ToList();
        // The segment is the same list instance as _points. Both are replaced, never modified in
        // place, on every call.
        _segments = new List<IReadOnlyList<Point>> { _points };
    }

    /// <summary>
    /// x 좌표에 가장 가까운 포인트를 반환합니다.
    /// </summary>
    public bool TryGetPoint(double x, out Point point)
    {
        point = default;

        // An empty list returns false with the default point.
        if (_points.Count == 0)
            return false;

        // x에 가장 가까운 포인트 찾기
        Point nearestPoint = _points[0];
        double nearestDistance = Math.Abs(nearestPoint.X - x);

        // Unlike FunctionData, there is no domain check here. Any x returns the nearest point,
        // with the earlier point winning on a tie.
        foreach (var p in _points)
        {
            double distance = Math.Abs(p.X - x);
            if (distance < nearestDistance)
            {
                nearestPoint = p;
                nearestDistance = distance;
            }
        }

        point = nearestPoint;
        return true;
    }
}
