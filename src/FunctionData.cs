using DrawGraph.Expressions;
using System.Windows;

namespace DrawGraph;

/// <summary>
/// The mode decides how the x values are produced and, through Style, whether the result is drawn
/// as points or lines.
/// </summary>
public enum FunctionSamplingMode
{
    /// <summary>연속 모드 (지정된 간격으로 샘플링 후 선으로 연결)</summary>
    Continuous,

    /// <summary>이산 모드 (지정된 고정 간격마다 점만 표시)</summary>
    Discrete,

    /// <summary>
    /// 명시적 점 모드. <see cref="FunctionData.SetXValues"/>로 지정한 x 값들마다
    /// 수식을 평가해 점(또는 선)으로 표시합니다.
    /// </summary>
    ExplicitPoints
}

/// <summary>
/// 자동으로 데이터 갱신을 지원하는 수식 포인트 클래스입니다.
/// x 변수를 사용하는 y = f(x) 형태의 수식을 평가합니다.
/// </summary>
public sealed class FunctionData : IRefreshablePointDataSource
{
    /// <summary>
    /// Each segment is a run of consecutive valid samples. An undefined sample closes the current
    /// run and is stored in _discontinuousPoints instead.
    /// </summary>
    private readonly List<List<Point>> _segments = new();
    private readonly List<double> _discontinuousPoints = new();
    
    /// <summary>
    /// Only this name is supplied during evaluation. Any other variable left in the formula makes
    /// every sample undefined.
    /// </summary>
    private const string VariableName = "x";
    private readonly IExpressionNode _expressionTree;

    public string Expression { get; }
    public FunctionSamplingMode SamplingMode { get; }
    public double DiscreteStep { get; }

    // ExplicitPoints 모드에서 사용할 표시 스타일
    private readonly PlotStyle _explicitPointsStyle;
    /// <summary>
    /// Discrete always draws points and Continuous always draws lines. Only ExplicitPoints uses the
    /// style passed to its constructor.
    /// </summary>
    public PlotStyle Style => SamplingMode == FunctionSamplingMode.Discrete
        ? PlotStyle.Points
        : SamplingMode == FunctionSamplingMode.ExplicitPoints ? _explicitPointsStyle : PlotStyle.Line;
    public IReadOnlyList<double> ExplicitXValues => _explicitXValues;

    /// <summary>
    /// 수식이 정의되기 시작하는 시작 정의역 (x 좌표)입니다.
    /// 명시적 점 모드에서는 생성 시 지정된 x 값 중 가장 작은 값입니다.
    /// </summary>
    public double? DomainStart { get; }

    /// <summary>
    /// 수식이 정의되는 종료 정의역 (x 좌표)입니다.
    /// 명시적 점 모드에서는 생성 시 지정된 x 값 중 가장 큰 값입니다.
    /// </summary>
    public double? DomainEnd { get; }

    /// <summary>
    /// 지정된 정의역(DomainStart, DomainEnd)이 명시적으로 존재하는지 나타냅니다.
    /// </summary>
    public bool HasExplicitDomain => DomainStart != null && DomainEnd != null;

    /// <summary>
    /// 현재 그래프에 그려진 점들의 x 범위 중 시작 값입니다.<para/>
    /// 이 값은 자동 정의역 계산이 되거나, <see cref="GenerateData(double)"/>이 호출될 때 갱신됩니다.
    /// 아직 데이터가 생성되지 않았으면 기본값 0을 반환합니다.
    /// </summary>
    public double LastUsedDomainStart { get; private set; }

    /// <summary>
    /// 현재 그래프에 그려진 점들의 x 범위 중 끝 값입니다.<para/>
    /// 이 값은 자동 정의역 계산이 되거나, <see cref="GenerateData(double)"/>이 호출될 때 갱신됩니다.
    /// 아직 데이터가 생성되지 않았으면 기본값 0을 반환합니다.
    /// </summary>
    public double LastUsedDomainEnd { get; private set; }

    public IReadOnlyList<IReadOnlyList<Point>> Segments => _segments;
    public IReadOnlyList<double> DiscontinuousPoints => _discontinuousPoints;

    /// <summary>
    /// Both range checks run before parsing, so an invalid range is reported even when the formula
    /// is also invalid.
    /// </summary>
    public FunctionData(string expression, double domainStart, double domainEnd, FunctionSamplingMode samplingMode = FunctionSamplingMode.Continuous, double discreteStep = 1.0)
    {
        if (domainStart >= domainEnd)
            throw new ArgumentException("정의역 시작 값은 끝 값보다 작아야 합니다.", nameof(domainStart));

        if (discreteStep <= 0)
            throw new ArgumentOutOfRangeException(nameof(discreteStep), "이산 간격은 0보다 커야 합니다.");

        Expression = ValidateExpression(expression);
        DomainStart = domainStart;
        DomainEnd = domainEnd;
        SamplingMode = samplingMode;
        DiscreteStep = discreteStep;

        // 수식 파싱 (실패 시 호출자에게 예외 전달)
        _expressionTree = ExpressionParser.Parse(Expression);
    }

    /// <summary>
    /// 정의역을 지정하지 않는 생성자입니다. 데이터를 만들 때 전달된 보이는 x 범위를 정의역으로 사용합니다.
    /// </summary>
    public FunctionData(string expression, FunctionSamplingMode samplingMode = FunctionSamplingMode.Continuous, double discreteStep = 1.0)
    {
        if (discreteStep <= 0)
            throw new ArgumentOutOfRangeException(nameof(discreteStep), "이산 간격은 0보다 커야 합니다.");

        Expression = ValidateExpression(expression);
        // With both bounds null, HasExplicitDomain is false, so sampling takes its range from
        // Refresh or the three-argument GenerateData.
        DomainStart = null;
        DomainEnd = null;
        SamplingMode = samplingMode;
        DiscreteStep = discreteStep;

        _expressionTree = ExpressionParser.Parse(Expression);
    }

    private static string ValidateExpression(string expression)
    {
        if (string.IsNullOrWhiteSpace(expression))
            throw new ArgumentException("함수식이 비어 있습니다.", nameof(expression));

        return expression;
    }

    /// <summary>
    /// 명시적으로 지정한 x 값들에 대해 수식을 평가해 그리는 생성자입니다.<para/>
    /// 이 생성자로 만든 인스턴스는 <see cref="SetXValues"/>로 x 값을 나중에 갱신할 수 있습니다.<para/>
    /// 정의역은 처음 지정한 x 값들의 최솟값과 최댓값으로 설정됩니다.
    /// </summary>
    /// <param name="expression">x를 변수로 사용하는 수식</param>
    /// <param name="xValues">평가할 명시적 x 값들</param>
    /// <param name="style">점 모드로 그릴지 선 모드로 그릴지</param>
    /// <exception cref="ArgumentException">함수식 또는 x 값 목록이 비어 있을 때</exception>
    /// <exception cref="ArgumentNullException"><paramref name="xValues"/>가 null일 때</exception>
    public FunctionData(string expression, IEnumerable<double> xValues, PlotStyle style = PlotStyle.Points)
    {
        // Checked here so a null list is reported before the formula is parsed.
        if (xValues == null)
            throw new ArgumentNullException(nameof(xValues));

        Expression = ValidateExpression(expression);
        // This must be set before SetXValues below, which rejects every other mode.
        SamplingMode = FunctionSamplingMode.ExplicitPoints;
        _explicitPointsStyle = style;
        DiscreteStep = 1.0;

        // Parsing must come before SetXValues, because SetXValues evaluates the tree immediately.
        _expressionTree = ExpressionParser.Parse(Expression);

        SetXValues(xValues);

        // The domain is taken from the first list only. Later SetXValues calls replace the points
        // but leave DomainStart and DomainEnd, which TryEvaluate checks, unchanged.
        DomainStart = _explicitXValues[0];
        DomainEnd = _explicitXValues[_explicitXValues.Count - 1];
    }

    /// <summary>
    /// 명시적 점 모드에서 평가할 x 값 목록을 지정/갱신합니다. 지정된 값으로 점을 다시 계산합니다.
    /// </summary>
    /// <param name="xValues">평가할 x 값들</param>
    /// <exception cref="InvalidOperationException">Mode가 ExplicitPoints가 아닐 때</exception>
    /// <exception cref="ArgumentNullException">xValues가 null일 때</exception>
    /// <exception cref="ArgumentException">x값 리스트가 비어 있을 때</exception>
    public void SetXValues(IEnumerable<double> xValues)
    {
        if (SamplingMode != FunctionSamplingMode.ExplicitPoints)
            throw new InvalidOperationException("SetXValues는 ExplicitPoints 모드에서만 사용할 수 있습니다.");
        if (xValues == null)
            throw new ArgumentNullException(nameof(xValues));

        // x 값들을 오름차순으로 정렬하여 저장
        var sorted = xValues.OrderBy(x => x).ToList();
        // After sorting, index 0 holds the minimum and the last index the maximum. Duplicate x
        // values are kept and evaluated again.
        if (sorted.Count == 0)
            throw new ArgumentException("x 값 목록이 비어 있습니다.", nameof(xValues));

        // The old values are cleared only after validation, so a rejected call leaves the previous
        // list and points intact.
        _explicitXValues.Clear();
        _explicitXValues.AddRange(sorted);

        GenerateExplicitPoints();
    }

    private readonly List<double> _explicitXValues = new();

    /// <summary>
    /// 명시적 x 값에 대해 수식을 평가하여 각 점을 생성합니다.<para/>
    /// 평가할 수 없는 x 값은 불연속점으로 기록하고 그 지점에서 구간을 나눕니다.
    /// </summary>
    private void GenerateExplicitPoints()
    {
        // Both lists are rebuilt from scratch on every call, so no points from an earlier list
        // remain.
        _segments.Clear();
        _discontinuousPoints.Clear();

        // One dictionary is reused for every x, with its single entry overwritten each time.
        var variables = new Dictionary<string, double>();
        var currentSegment = new List<Point>();

        foreach (double x in _explicitXValues)
        {
            variables[VariableName] = x;

            double y;
            bool isValid;
            try
            {
                y = _expressionTree.Evaluate(variables);
                // NaN and ±Infinity count as undefined, for example 1/x at x = 0 or sqrt(x) at x =
                // -1.
                isValid = !double.IsNaN(y) && !double.IsInfinity(y);
            }
            catch (InvalidOperationException)
            {
                // Only InvalidOperationException is caught. That is what unknown variables,
                // functions and operators throw during evaluation.
                y = 0;
                isValid = false;
            }

            if (!isValid)
            {
                _discontinuousPoints.Add(x);
                // A segment is only closed when it has points, so consecutive undefined x values
                // never produce empty segments.
                if (currentSegment.Count > 0)
                {
                    _segments.Add(currentSegment);
                    currentSegment = new List<Point>();
                }
                continue;
            }

            currentSegment.Add(new Point(x, y));
        }

        if (currentSegment.Count > 0)
            _segments.Add(currentSegment);

        // This always holds here, because SetXValues rejects an empty list before calling this
        // method.
        if (_explicitXValues.Count > 0)
        {
            LastUsedDomainStart = _explicitXValues[0];
            LastUsedDomainEnd = _explicitXValues[_explicitXValues.Count - 1];
        }
    }

    /// <summary>
    /// 주어진 x 좌표에 해당하는 점을 찾아 돌려줍니다.<para/>
    /// 명시적 점 모드에서는 <paramref name="x"/>에 가장 가까운 x 값의 점을,
    /// 이산 모드에서는 가장 가까운 간격 위치의 점을 돌려줍니다.
    /// 점을 구할 수 없으면 false를 반환합니다.
    /// </summary>
    public bool TryGetPoint(double x, out Point point)
    {
        if (SamplingMode == FunctionSamplingMode.ExplicitPoints)
        {
            if (_explicitXValues.Count == 0)
            {
                point = default;
                return false;
            }

            // This is a linear scan. Only a strictly smaller difference replaces the current best,
            // so on a tie the smaller x wins.
            double nearestX = _explicitXValues[0];
            double nearestDiff = Math.Abs(nearestX - x);
            foreach (var v in _explicitXValues)
            {
                double diff = Math.Abs(v - x);
                if (diff < nearestDiff)
                {
                    nearestX = v;
                    nearestDiff = diff;
                }
            }


            // The point is evaluated again rather than read from _segments, so it passes through
            // the domain check in TryEvaluate.
            if (!TryEvaluate(nearestX, out double nearestY))
            {
                point = default;
                return false;
            }

            point = new Point(nearestX, nearestY);
            return true;
        }

        if (SamplingMode == FunctionSamplingMode.Discrete)
        {
            // Steps are counted from DomainStart, or from 0 when there is no domain. For example,
            // with start 0, step 0.5 and x = 1.3: 1.3 / 0.5 = 2.6, which rounds to 3, giving
            // steppedX = 1.5.
            double start = DomainStart ?? 0;
            double steppedX = start + Math.Round((x - start) / DiscreteStep, MidpointRounding.AwayFromZero) * DiscreteStep;
            if (Math.Abs(x - steppedX) > DiscreteStep / 2.0)
            {
                point = default;
                return false;
            }

            if (!TryEvaluate(steppedX, out double steppedY))
            {
                point = default;
                return false;
            }

            point = new Point(steppedX, steppedY);
            return true;
        }

        // Continuous mode evaluates exactly at x without snapping to a sample position.
        if (TryEvaluate(x, out double y))
        {
            point = new Point(x, y);
            return true;
        }

        point = default;
        return false;
    }

    /// <summary>
    /// 지정한 x값에 대해 y값을 계산합니다. 정의역(DomainStart, DomainEnd) 내에 없거나 값이 유효하지 않으면 false.
    /// </summary>
    public bool TryEvaluate(double x, out double y)
    {
        // Both ends are inclusive. With no explicit domain, every x passes this check.
        if (HasExplicitDomain && (x < DomainStart.Value || x > DomainEnd.Value))
        {
            y = 0;
            return false;
        }

        // A new dictionary is created for each call, so this never shares state with the sampling
        // loops.
        var variables = new Dictionary<string, double>
        {
            [VariableName] = x
        };

        try
        {
            y = _expressionTree.Evaluate(variables);

            // On NaN or Infinity, y keeps that value while the result is false, so callers must
            // check the return value before using y.
            if (double.IsNaN(y) || double.IsInfinity(y))
                return false;
        }
        catch (InvalidOperationException)
        {
            y = 0;
            return false;
        }

        return true;
    }

    /// <summary>
    /// 보이는 x 범위가 바뀌었을 때 렌더러가 호출하는 자동 정의역 갱신 메서드입니다.<para/>
    /// 필요한 값(보이는 범위, 권장 간격)은 <paramref name="visibleXStart"/>, <paramref name="visibleXEnd"/>,
    /// <paramref name="suggestedStep"/>로 전달받습니다.
    /// </summary>
    public void Refresh(double visibleXStart, double visibleXEnd, double suggestedStep)
    {
        // 명시적 점 모드에서는 지정된 x 값을 그대로 사용
        if (SamplingMode == FunctionSamplingMode.ExplicitPoints)
            return;

        // Discrete samples at DiscreteStep on the grid TryGetPoint snaps to: from DomainStart, or
        // the visible range rounded outwards to multiples of DiscreteStep, so a dot may lie just past
        // each edge, as curves run past the plane's edges.
        if (SamplingMode == FunctionSamplingMode.Discrete)
        {
            GenerateData(DiscreteStep, Math.Floor(visibleXStart / DiscreteStep) * DiscreteStep, Math.Ceiling(visibleXEnd / DiscreteStep) * DiscreteStep);
            return;
        }

        // An explicit domain still takes precedence over the visible range passed here.
        GenerateData(suggestedStep, visibleXStart, visibleXEnd);
    }

    /// <summary>
    /// 지정된 간격과 수식을 사용하여 샘플링한 포인트 데이터를 생성합니다.<para/>
    /// 정의역이 명시적으로 지정되지 않은 경우에는 fallback 값이 없으므로
    /// 이 오버로드를 그대로 호출하면 예외가 발생합니다.<para/>
    /// 이때 <see cref="GenerateData(double, double, double)"/> 오버로드를 사용하면
    /// 자동 정의역으로 사용할 보이는 x 범위를 직접 넘겨줄 수 있습니다.
    /// </summary>
    /// <param name="step">샘플링 간격 (x축 단위)</param>
    /// <exception cref="InvalidOperationException">명시적 점 모드(<see cref="FunctionSamplingMode.ExplicitPoints"/>)에서 호출한 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">step이 0 이하일 때</exception>
    /// <exception cref="InvalidOperationException">정의역이 명시적으로 지정되지 않아 자동 정의역을 사용할 수 없을 때</exception>
    public void GenerateData(double step)
    {
        if (SamplingMode == FunctionSamplingMode.ExplicitPoints)
        {
            throw new InvalidOperationException("ExplicitPoints 모드는 GenerateData가 아니라 SetXValues로 x 목록을 지정/갱신하세요.");
        }

        // A domain-less instance has no range of its own, so this overload cannot sample it.
        if (!HasExplicitDomain)
        {
            throw new InvalidOperationException("정의역이 지정되지 않았습니다. CoordinatePlane.Functions에 등록해 자동 범위를 사용하거나, GenerateData(step, domainStart, domainEnd)를 직접 호출하세요.");
        }

        GenerateDataCore(step, DomainStart.Value, DomainEnd.Value);
    }

    /// <summary>
    /// 지정된 간격과 자동 정의역(수학 좌표계 기준 x 범위)을 사용하여 샘플링한 포인트 데이터를 생성합니다.<para/>
    /// 명시적으로 정의역을 지정한 경우에는 그 값을 그대로 사용하고 <paramref name="fallbackDomainStart"/>/<paramref name="fallbackDomainEnd"/>는 무시됩니다.
    /// </summary>
    /// <param name="step">샘플링 간격 (x축 단위)</param>
    /// <param name="fallbackDomainStart">정의역이 지정되지 않았을 때 대신 사용할 시작 x 값 (보통 현재 보이는 영역의 x 시작)</param>
    /// <param name="fallbackDomainEnd">정의역이 지정되지 않았을 때 대신 사용할 끝 x 값 (보통 현재 보이는 영역의 x 끝)</param>
    /// <exception cref="InvalidOperationException">명시적 점 모드(<see cref="FunctionSamplingMode.ExplicitPoints"/>)에서 호출한 경우</exception>
    /// <exception cref="ArgumentOutOfRangeException">step이 0 이하일 때</exception>
    public void GenerateData(double step, double fallbackDomainStart, double fallbackDomainEnd)
    {
        if (SamplingMode == FunctionSamplingMode.ExplicitPoints)
        {
            throw new InvalidOperationException("ExplicitPoints 모드는 GenerateData가 아니라 SetXValues로 x 목록을 지정/갱신하세요.");
        }

        // Each bound falls back independently, although the constructors always set either both or
        // neither.
        double start = DomainStart ?? fallbackDomainStart;
        double end = DomainEnd ?? fallbackDomainEnd;

        GenerateDataCore(step, start, end);
    }

    /// <summary>
    /// 정의역(<paramref name="start"/>~<paramref name="end"/>)을 <paramref name="step"/> 간격으로 샘플링해 포인트 데이터를 만듭니다.
    /// </summary>
    private void GenerateDataCore(double step, double start, double end)
    {
        // Checked before clearing, so an invalid step leaves the previous data intact.
        if (step <= 0)
            throw new ArgumentOutOfRangeException(nameof(step), "간격은 0보다 커야 합니다.");

        _segments.Clear();
        _discontinuousPoints.Clear();

        // An empty or reversed range leaves no segments, and the LastUsedDomain values from the
        // previous run are kept.
        if (start >= end)
            return;

        LastUsedDomainStart = start;
        LastUsedDomainEnd = end;

        var variables = new Dictionary<string, double>();
        var currentSegment = new List<Point>();

        // x advances by repeated addition, and the final sample is clamped to end, so end is
        // always sampled. For example, start 0, end 1 and step 0.3 sample about 0, 0.3, 0.6, 0.9
        // and then exactly 1.
        double x = start;
        bool done = false;
        while (!done)
        {
            if (x >= end)
            {
                x = end;
                done = true;
            }

            // 수식 트리에 "x" 값만 주입하여 재파싱 없이 트리를 평가합니다.
            variables[VariableName] = x;

            double y;
            bool isValid;
            try
            {
                y = _expressionTree.Evaluate(variables);
                isValid = !double.IsNaN(y) && !double.IsInfinity(y);
            }
            catch (InvalidOperationException)
            {
                // 정의되지 않은 변수 등 평가 오류가 나면 해당 지점을 불연속점으로 취급합니다.
                y = 0;
                isValid = false;
            }

            if (!isValid)
            {
                // The x of an undefined sample is recorded even when no segment is open, such as
                // at the very first sample.
                _discontinuousPoints.Add(x);

                if (currentSegment.Count > 0)
                {
                    _segments.Add(currentSegment);
                    currentSegment = new List<Point>();
                }
            }
            else
            {
                // 유효한 점은 현재 구간에 추가
                currentSegment.Add(new Point(x, y));
            }

            // Skipping the increment after the clamped sample ends the loop with exactly one
            // evaluation at end.
            if (!done)
                x += step;
        }

        if (currentSegment.Count > 0)
            _segments.Add(currentSegment);
    }
}
