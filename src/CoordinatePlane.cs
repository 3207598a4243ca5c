/*
 * Draws an interactive 2D coordinate plane on a WPF Canvas, mapping between math coordinates and
 * screen pixels through an origin pixel, a unit per grid interval and a pixel length per interval.
 * Every change to Functions or Markers and every pan or wheel zoom ends in UpdateCoordinate, which
 * clears the canvas and redraws guide lines, axes, grid, plotted data, markers and hover visuals
 * in that order. SyncCoordinate recomputes the visible X range and raises CoordinateChanged, which
 * makes every refreshable data source resample before the next draw. Mouse handling tells clicks
 * from drags by distance, pans on drag, and on click either removes a nearby marker or adds one on
 * a function or at the pointer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DrawGraph;

public class CoordinatePlane : Canvas
{
    /// <summary>
    /// Math units covered by one grid interval on each axis; with these defaults and a 100 px
    /// interval, one math unit spans 100 px.
    /// </summary>
    private double _xUnit = 1;
    private double _yUnit = 1;
    /// <summary>
    /// Pixel distance between neighbouring grid lines on each axis; the wheel zoom keeps these
    /// between 50 and 200 before rescaling the units.
    /// </summary>
    private double _xCanvasInterval = 100;
    private double _yCanvasInterval = 100;
    private double _axisRatio = 1;
	/// <summary>
	/// Lower bound for both canvas intervals and also the step, in px, by which each wheel notch
	/// changes them.
	/// </summary>
	private const double MinCanvasInterval = 10;
    /// <summary>
    /// Screen pixel position of math (0, 0); it can lie outside the canvas after panning.
    /// </summary>
    private Point _origin;

    /// <summary>
    /// 팬 드래그 인식 임계값 (px). 누름-뗌 사이 이동이 이 값 이하이면 클릭으로 본다.
    /// </summary>
    private const double ClickDistanceThreshold = 3;

    /// <summary>
    /// 기존 마커 클릭 시 제거를 판정하는 히트 반경 (px).
    /// </summary>
    private const double MarkerHitTestRadius = 8;

    /// <summary>
    /// Advances to the pointer on each pan step, while _mouseDownPosition stays at the press point
    /// so the click test measures the whole gesture.
    /// </summary>
    private Point _lastMousePosition;
    private Point _mouseDownPosition;
    /// <summary>
    /// True from button press to release, whether or not the pointer has moved far enough to pan.
    /// </summary>
    private bool _isDragging = false;

    /// <summary>
    /// 현재 호버 위치의 수학적 X 좌표. 호버 중이 아니면 null.
    /// </summary>
    private double? _hoverMathX;
    /// <summary>
    /// Set on mouse move while the hover line is enabled and cleared on mouse leave;
    /// UpdateHoverVisuals hides everything while it is false.
    /// </summary>
    private bool _isHovering = false;

    /// <summary>
    /// 함수별 호버 시각물 쌍(점 + 라벨)을 PlottedFunction 키로 보관.
    /// </summary>
    private readonly Dictionary<PlottedFunction, HoverVisual> _hoverVisuals = new();
    /// <summary>
    /// Created once in Initialize and added back after each Children.Clear, so the same line object
    /// is reused across redraws.
    /// </summary>
    private Line _hoverLine;

    /// <summary>
    /// 주 눈금 + 이 거리보다 좁아지는 부 눈금은 그리드/가이드와 겹쳐 보이므로 생략.
    /// </summary>
    private const double MinGuideLinePixelSpacing = 3.0;

    /// <summary>
    /// 부 눈금 위치가 주 눈금 배수(예: 200=2×100)에 이 px 이내로 근접하면 그리드/가이드 중복으로 간주해 생략.
    /// 간격이 소수(예: 333.33) 등으로 계산될 때 누적 오차로 어긋나는 것을 보정한다.
    /// </summary>
    private const double GuideLineCoincidenceEpsilonPixels = 0.5;

    private const double XLabelOffset = 5.0;
    private const double AxisLabelOffset = 5.0;
    /// <summary>
    /// These are label offsets in px: beside a vertical grid line, away from the axis, and above
    /// a horizontal grid line.
    /// </summary>
    private const double YLabelOffset = 20.0;

    /// <summary>
    /// Raised at the end of each SyncCoordinate; the plane subscribes to it itself to resample
    /// refreshable function data.
    /// </summary>
    public event EventHandler? CoordinateChanged;

    /// <summary>
    /// Carries the math point of a click, already snapped, and fires before any marker is added.
    /// </summary>
    public event EventHandler<Point>? PointClicked;

    /// <summary>
    /// Any add, remove or clear resamples refreshable data and redraws the whole canvas.
    /// </summary>
    public ObservableCollection<PlottedFunction> Functions { get; } = new();

    /// <summary>
    /// Holds math coordinates, not pixels; each change triggers a full redraw, and a click near a
    /// marker removes it.
    /// </summary>
    public ObservableCollection<Point> Markers { get; } = new();

    public Point Origin
    {
        get => _origin;
        // Recomputes the visible range and resamples data but does not redraw; UpdateCoordinate
        // must be called for the change to appear.
        set 
        {
            _origin = value;
            SyncCoordinate();
        }
    }

    public double XUnit
    {
        get => _xUnit;
        set
        {
            _xUnit = value;
            SyncCoordinate();
        }
    }


    public double YUnit
    {
        get => _yUnit;
        set
        {
            _yUnit = value;
            SyncCoordinate();
        }
    }



    /// <summary>
    /// Values under 10 px throw here; the wheel zoom writes the backing fields directly and does
    /// not pass through this check.
    /// </summary>
    public double XCanvasInterval
    {
        get => _xCanvasInterval;
        set 
        {
            if (value < MinCanvasInterval)
                throw new ArgumentOutOfRangeException(nameof(value), $"간격은 {MinCanvasInterval} 이상이어야 합니다.");
            _xCanvasInterval = value;
            SyncCoordinate();
        }
    }

    public double YCanvasInterval
    {
        get => _yCanvasInterval;
        set
        {
            if (value < MinCanvasInterval)
                throw new ArgumentOutOfRangeException(nameof(value), $"간격은 {MinCanvasInterval} 이상이어야 합니다.");
            _yCanvasInterval = value;
            SyncCoordinate();
        }
    }

    /// <summary>
    /// Derives YUnit from XUnit: with XUnit 1 and ratio 2, YUnit becomes 0.5, so one Y interval
    /// covers half the math distance of an X interval.
    /// </summary>
    public double AxisRatio
    {
        get => _axisRatio;
        set
        {
            _axisRatio = value;
            YUnit = XUnit / _axisRatio;
        }
    }

    /// <summary>
    /// Math X at the left edge of the canvas: with the origin at pixel 400, XUnit 1 and a 100 px
    /// interval this is -4, and VisibleXEnd on an 800 px canvas is 4.
    /// </summary>
    public double VisibleXStart
    {
        get; private set;
    }

    public double VisibleXEnd
    {
        get; private set;
    }

    /// <summary>
    /// Math units per pixel along X, e.g. 1 / 100 = 0.01; passed as the sampling step so continuous
    /// functions get about one sample per pixel.
    /// </summary>
    public double SuggestedDataStep => XUnit / XCanvasInterval;

    public CoordinateOptions Options { get; } = new CoordinateOptions();

    public CoordinatePlane() : this(800, 800)
    {
    }

    /// <summary>
    /// Options are set before Initialize because RegisterEventHandlers reads IsResizable there to
    /// decide whether to hook the wheel.
    /// </summary>
    public CoordinatePlane(double width, double height)
    {
        Width = width;
        Height = height;
        _origin = new Point(width / 2, height / 2);

        Options.IsResizable = true;
        Options.IsMovable = true;

        Initialize();
    }

    /// <summary>
    /// AxisRatio is applied after Initialize so its YUnit assignment goes through the property and
    /// raises CoordinateChanged with handlers already attached.
    /// </summary>
    public CoordinatePlane(double width, double height, Point origin, bool isMovable = true, bool isResizable = true, double axisRatio = 1)
    {
        Width = width;
        Height = height;
        _origin = origin;

        Options.IsResizable = isResizable;
        Options.IsMovable = isMovable;

        Initialize();


        AxisRatio = axisRatio;
    }

    /// <summary>
    /// A pointer move of (dx, dy) px shifts the origin by the same pixels, so the drawing follows
    /// the pointer.
    /// </summary>
    public void TranslateOrigin(Vector translation)
    {
        Origin = new Point(Origin.X + translation.X, Origin.Y + translation.Y);
    }

    /// <summary>
    /// Event wiring order matters: the collection handlers and the CoordinateChanged subscription
    /// must exist before the first SyncCoordinate below raises the event.
    /// </summary>
    private void Initialize()
    {
        Background = Brushes.Transparent;
        _hoverLine = new Line
        {
            IsHitTestVisible = false,
            Visibility = Visibility.Hidden,
        };
        Functions.CollectionChanged += OnFunctionsChanged;
        Markers.CollectionChanged += OnMarkersChanged;
        CoordinateChanged += OnCoordinateChangedRefreshFunctions;

        // When no explicit size was given, the laid-out size is adopted; the origin is then set to
        // the centre, replacing any origin set earlier.
        Loaded += (s, e) =>
        {
            if (double.IsNaN(Width) || Width == 0) Width = ActualWidth;
            if (double.IsNaN(Height) || Height == 0) Height = ActualHeight;

            _origin = new Point(Width / 2, Height / 2);

            SyncCoordinate();
            UpdateCoordinate();
        };

        // 📏 윈도우 크기가 런타임에 변경될 때를 대비

        SizeChanged += (s, e) =>
        {
            // Zero-sized layout passes are ignored; on every real resize the origin returns to the
            // centre, so any pan offset is dropped.
            if (e.NewSize.Width > 0 && e.NewSize.Height > 0)
            {
                Width = e.NewSize.Width;
                Height = e.NewSize.Height;

                _origin = new Point(Width / 2, Height / 2);

                SyncCoordinate();
                UpdateCoordinate();
            }
        };

        // Computes the initial visible range from the constructor's size and origin before the
        // control has loaded.
        SyncCoordinate();
        RegisterEventHandlers();
    }

    private void RegisterEventHandlers()
    {
        // IsResizable is read only here, so the wheel handler is attached or not once per
        // instance; IsMovable, by contrast, is checked on each mouse move.
        if (Options.IsResizable) MouseWheel += OnMouseWheelZoom;
        MouseLeftButtonDown += OnCanvasMouseDown;
        MouseLeftButtonUp += OnCanvasMouseUp;
        MouseMove += OnCanvasMouseMove;
        MouseLeave += OnCanvasMouseLeave;
    }

    /// <summary>
    /// 함수 식(표현식)을 지정한 색으로 도화지에 추가한다. 인코딩/보간은 식으로부터 자동 유도된다.
    /// </summary>
    public PlottedFunction AddFunction(
        string expression,
        Brush stroke,
        double strokeThickness = 2,
        string? name = null)
    {
        // Adding to Functions fires OnFunctionsChanged, which resamples this data over the current
        // visible range and redraws.
        var data = new FunctionData(expression, FunctionSamplingMode.Continuous, 1);
        var plotted = new PlottedFunction(data, stroke, strokeThickness, name);
        Functions.Add(plotted);
        return plotted;
    }

    /// <summary>
    /// 식(표현식)을 지정한 X 샘플 위치들로 평가해 추가한다. 유한차분 연속성 판별은 건너뜀.
    /// </summary>
    public PlottedFunction AddFunctionAtPoints(
        string expression,
        IEnumerable<double> xValues,
        Brush stroke,
        PlotStyle style = PlotStyle.Points,
        double strokeThickness = 2,
        string? name = null)
    {
        // Samples only the given X values; since FunctionData is built from a fixed list,
        // resampling on pan or zoom depends on that type.
        var data = new FunctionData(expression, xValues, style);
        var plotted = new PlottedFunction(data, stroke, strokeThickness, name);
        Functions.Add(plotted);
        return plotted;
    }

    /// <summary>
    /// 고정 점 목록을 지정한 색으로 추가한다. 줌/팬에 따른 재평가가 없다.
    /// </summary>
    public PlottedFunction AddPointData(
        IEnumerable<Point> points,
        Brush stroke,
        PlotStyle style = PlotStyle.Points,
        double strokeThickness = 2,
        string? name = null)
    {
        // The static source keeps the given points as they are; RefreshFunctionData skips it, so
        // it never changes with the view.
        var source = new StaticPointDataSource(points, style);
        var plotted = new PlottedFunction(source, stroke, strokeThickness, name);
        Functions.Add(plotted);
        return plotted;
    }

    /// <summary>
    /// 참조로 함수를 제거한다.
    /// </summary>
    public bool RemoveFunction(PlottedFunction plotted)
    {
        // Null returns false instead of reaching the collection; a function that is not present
        // also gives false.
        if (plotted == null) return false;
        return Functions.Remove(plotted);
    }

    /// <summary>
    /// 이름으로 함수를 제거한다 (null이 아닌 PlottedFunction.Name을 대상으로).
    /// </summary>
    public bool RemoveFunction(string name)
    {
        // Only the first function with a matching name is removed; returning right after Remove
        // avoids continuing to enumerate the modified collection.
        foreach (var f in Functions)
        {
            if (f.Name == name) return Functions.Remove(f);
        }
        return false;
    }

    public void ClearFunctions() => Functions.Clear();

    /// <summary>
    /// Resampling runs before the redraw so the new function is drawn with points covering the
    /// current visible range.
    /// </summary>
    private void OnFunctionsChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RefreshFunctionData();
        UpdateCoordinate();
    }

    private void OnMarkersChanged(object? sender, NotifyCollectionChangedEventArgs e) =>
        UpdateCoordinate();

    private void OnCoordinateChangedRefreshFunctions(object? sender, EventArgs e) =>
        RefreshFunctionData();

    /// <summary>
    /// 연속 함수의 샘플 X 리스트를 현재 보이는 X 범위·촘촘함에 맞춰 다시 뽑는다.
    /// StaticPointDataSource 는 IRefreshablePointDataSource 를 구현하지 않으므로 건너뛴다.
    /// </summary>
    private void RefreshFunctionData()
    {
        // Each refreshable source receives the visible X range and a step of one pixel in math
        // units, e.g. -4 to 4 with step 0.01.
        foreach (var f in Functions)
        {
            if (f.Data is IRefreshablePointDataSource refreshable)
                refreshable.Refresh(VisibleXStart, VisibleXEnd, SuggestedDataStep);
        }
    }

    public void ClearMarkers() => Markers.Clear();

    /// <summary>
    /// 값이 factor의 배수인지 부동소수점 오차를 반영해 판정한다.
    /// 간격이 소수로 계산될 때 offset/간격 누적 계산의 오차가 체크에 반영되도록 한다.
    /// </summary>
    private static bool IsApproximatelyMultiple(double value, double factor)
    {
        // Remainders close to 0 or close to the factor both count as multiples: with factor 100,
        // 200.2 leaves 0.2 and 99.8 leaves 99.8, where 100 - 99.8 = 0.2; both are under 0.5 and so
        // are accepted.
        if (factor <= 0) return false;
        var remainder = value % factor;
        return remainder < GuideLineCoincidenceEpsilonPixels
            || factor - remainder < GuideLineCoincidenceEpsilonPixels;
    }

    private void DrawFunctions()
    {
        // The Points style gives one dot per sample; every other style is drawn as polylines.
        foreach (var plotted in Functions)
        {
            if (plotted.Data.Style == PlotStyle.Points)
            {
                DrawAsPoints(plotted);
            }
            else
            {
                DrawAsLine(plotted);
            }
        }
    }

    private void DrawAsLine(PlottedFunction plotted)
    {
        foreach (var segment in plotted.Data.Segments)
        {
            // A segment needs two points to form a line, so in line mode single-point segments
            // draw nothing.
            if (segment.Count < 2) continue;

            var pc = new PointCollection();

            foreach (var mathPoint in segment)
            {
                // Each segment becomes its own polyline, so gaps between segments stay open
                // instead of being bridged.
                pc.Add(ToScreenPoint(mathPoint));
            }

            var polyline = new Polyline
            {
                Points = pc,
                Stroke = plotted.Stroke,
                StrokeThickness = plotted.StrokeThickness
            };

            Children.Add(polyline);
        }
    }

    /// <summary>
    /// 각 샘플 위치에 점(마커 스타일 원)만 찍는다.
    /// </summary>
    private void DrawAsPoints(PlottedFunction plotted)
    {
        // Dot radius is twice the stroke thickness: a thickness of 2 gives a 4 px radius and an 8
        // px wide dot.
        foreach (var segment in plotted.Data.Segments)
        {
            foreach (var mathPoint in segment)
            {
                var screen = ToScreenPoint(mathPoint);
                Children.Add(CreateMarkerDot(
                    screen,
                    plotted.Stroke,
                    plotted.StrokeThickness * 2));
            }
        }
    }

    private void DrawMarkers()
    {
        // Each marker gets a dot and a coordinate label; both are built again on every redraw from
        // the math point.
        foreach (var mathPoint in Markers)
        {
            var screen = ToScreenPoint(mathPoint);

            Children.Add(CreateMarkerDot(
                screen,
                Options.MarkerFill,
                Options.MarkerRadius));

            Children.Add(CreateCoordinateLabel(mathPoint, screen));
        }
    }

    /// <summary>
    /// Functions 컬렉션 변경에 맞춰 _hoverVisuals 풀을 동기화한다.
    /// </summary>
    private void SyncHoverVisualPool()
    {
        // Keys of removed functions are collected first and deleted after the loop, because
        // removing while enumerating the dictionary's keys would throw.
        var stale = new List<PlottedFunction>();
        foreach (var key in _hoverVisuals.Keys)
        {
            if (!Functions.Contains(key)) stale.Add(key);
        }
        foreach (var key in stale) _hoverVisuals.Remove(key);

        foreach (var plotted in Functions)
        {
            // Existing entries are kept, so a function's dot and label survive redraws and only
            // new functions get fresh hidden visuals.
            if (_hoverVisuals.ContainsKey(plotted)) continue;

            var dot = new Ellipse
            {
                Width = Options.HoverDotRadius * 2,
                Height = Options.HoverDotRadius * 2,
                Fill = plotted.Stroke,
                Stroke = Brushes.White,
                StrokeThickness = 1,
                IsHitTestVisible = false,
                Visibility = Visibility.Hidden,
            };
            var text = new TextBlock
            {
                Foreground = Options.MarkerLabelForeground,
                FontSize = 12,
            };
            var label = new Border
            {
                Background = Options.MarkerLabelBackground,
                BorderBrush = Brushes.Gray,
                BorderThickness = new Thickness(1),
                Padding = new Thickness(4, 2, 4, 2),
                Child = text,
                IsHitTestVisible = false,
                Visibility = Visibility.Hidden,
            };
            _hoverVisuals[plotted] = new HoverVisual(dot, label, text);
        }
    }

    /// <summary>
    /// 호버 시각물을 전부 Children에 부착한다. 평소 Visibility는 Hidden이라 그리지 않는다.
    /// </summary>
    private void AttachHoverVisuals()
    {
        // Must follow the drawing calls: Canvas children drawn later appear on top, and
        // Children.Clear has removed these objects.
        Children.Add(_hoverLine);
        foreach (var visual in _hoverVisuals.Values)
        {
            Children.Add(visual.Dot);
            Children.Add(visual.Label);
        }
    }

    /// <summary>
    /// 호버 세로선과 각 함수의 점·라벨을 현재 보이는 영역에 맞춰 재배치한다.
    /// 호버 중이 아니거나 그려지는 x 범위에 호버 지점이 없으면 모두 숨긴다.
    /// </summary>
    private void UpdateHoverVisuals()
    {
        // All three conditions must hold before positions are computed; otherwise the line and
        // every dot and label are hidden below.
        bool inRange = Options.VisibleHoverLine
            && _isHovering
            && _hoverMathX.HasValue;

        double screenX = 0;
        if (inRange)
        {
            screenX = ToScreenPoint(new Point(_hoverMathX!.Value, 0)).X;
            // A hover point that maps outside 0..Width, such as after a pan moves it off the
            // canvas, hides the visuals instead of placing them outside.
            if (screenX < 0 || screenX > Width) inRange = false;
        }

        if (inRange)
        {
            _hoverLine.X1 = screenX;
            _hoverLine.Y1 = 0;
            _hoverLine.X2 = screenX;
            _hoverLine.Y2 = Height;
            _hoverLine.Stroke = Options.HoverLineStroke;
            _hoverLine.StrokeThickness = Options.HoverLineThickness;
            _hoverLine.Visibility = Visibility.Visible;
        }
        else
        {
            _hoverLine.Visibility = Visibility.Hidden;
        }

        foreach (var pair in _hoverVisuals)
        {
            var plotted = pair.Key;
            var visual = pair.Value;

            // Each function is asked separately, so only functions that report a point at the
            // hovered X show a dot and label.
            if (inRange && plotted.Data.TryGetPoint(_hoverMathX!.Value, out var hitPoint))
            {
                var screenPoint = ToScreenPoint(hitPoint);
                Canvas.SetLeft(visual.Dot, screenPoint.X - Options.HoverDotRadius);
                Canvas.SetTop(visual.Dot, screenPoint.Y - Options.HoverDotRadius);
                visual.Dot.Visibility = Visibility.Visible;

                visual.LabelText.Text =
                    $"({hitPoint.X.ToString(Options.MarkerLabelFormat)}, {hitPoint.Y.ToString(Options.MarkerLabelFormat)})";

                // Width is estimated at 7 px per character plus 10 px of padding: a 12-character
                // label is taken as 94 px.
                double estimatedLabelWidth = visual.LabelText.Text.Length * 7 + 10;

                double labelLeft = screenPoint.X + Options.HoverDotRadius + 4;
                double labelTop = screenPoint.Y - 24;

                // The label sits to the right of and above the dot, moves to the left when it
                // would pass the right edge, and moves below when it would go above the top.
                if (labelLeft + estimatedLabelWidth > Width)
                    labelLeft = screenPoint.X - estimatedLabelWidth - Options.HoverDotRadius - 4;
                if (labelTop < 0)
                    labelTop = screenPoint.Y + Options.HoverDotRadius + 4;

                Canvas.SetLeft(visual.Label, labelLeft);
                Canvas.SetTop(visual.Label, labelTop);
                visual.Label.Visibility = Visibility.Visible;
            }
            else
            {
                visual.Dot.Visibility = Visibility.Hidden;
                visual.Label.Visibility = Visibility.Hidden;
            }
        }
    }

    /// <summary>
    /// Keeps the TextBlock alongside its Border so hover updates can change the text without
    /// casting Label.Child.
    /// </summary>
    private sealed class HoverVisual
    {
        public Ellipse Dot { get; }
        public Border Label { get; }
        public TextBlock LabelText { get; }

        public HoverVisual(Ellipse dot, Border label, TextBlock labelText)
        {
            Dot = dot;
            Label = label;
            LabelText = labelText;
        }
    }

    private Ellipse CreateMarkerDot(Point screenPoint, Brush fill, double radius)
    {
        var ellipse = new Ellipse
        {
            Width = radius * 2,
            Height = radius * 2,
            Fill = fill,
            Stroke = Brushes.White,
            StrokeThickness = 1,
            IsHitTestVisible = false
        };

        // Canvas positions the top-left corner, so subtracting the radius centres the circle on
        // the point.
        Canvas.SetLeft(ellipse, screenPoint.X - radius);
        Canvas.SetTop(ellipse, screenPoint.Y - radius);

        return ellipse;
    }

    private Border CreateCoordinateLabel(Point mathPoint, Point screenPoint)
    {
        string text = $"({mathPoint.X.ToString(Options.MarkerLabelFormat)}, {mathPoint.Y.ToString(Options.MarkerLabelFormat)})";

        var border = new Border
        {
            Background = Options.MarkerLabelBackground,
            BorderBrush = Brushes.Gray,
            BorderThickness = new Thickness(1),
            Padding = new Thickness(4, 2, 4, 2),
            Child = new TextBlock
            {
                Text = text,
                Foreground = Options.MarkerLabelForeground,
                FontSize = 12
            },
            IsHitTestVisible = false
        };

        // 라벨 위치를 마커 바로 옆으로 보정
        double estimatedLabelWidth = text.Length * 7 + 10;
        // Same placement rule as the hover label: right and above the dot, flipping left at the
        // right edge and below at the top edge.
        double left = screenPoint.X + Options.MarkerRadius + 4;
        double top = screenPoint.Y - 24;

        if (left + estimatedLabelWidth > Width)
            left = screenPoint.X - estimatedLabelWidth - Options.MarkerRadius - 4;
        if (top < 0)
            top = screenPoint.Y + Options.MarkerRadius + 4;

        Canvas.SetLeft(border, left);
        Canvas.SetTop(border, top);

        return border;
    }

    private void OnCanvasMouseDown(object? sender, MouseButtonEventArgs e)
    {
        // Both positions start at the press point; only _lastMousePosition moves as the pan
        // progresses.
        _lastMousePosition = e.GetPosition(this);
        _mouseDownPosition = _lastMousePosition;
        _isDragging = true;
        // Capturing the mouse lets the button-up event reach this canvas even when released
        // outside it, so dragging always ends.
        CaptureMouse();
    }

    private void OnCanvasMouseUp(object? sender, MouseButtonEventArgs e)
    {
        _isDragging = false;
        // The gesture counts as a click only if the release lies within 3 px of the press,
        // measured on the straight line between them.
        if (IsMouseCaptured) ReleaseMouseCapture();

        var upPosition = e.GetPosition(this);
        var delta = upPosition - _mouseDownPosition;

        // 누름과 뗌 사이 이동이 임계값 이하면 드래그가 아니라 클릭으로 판정
        if (delta.Length <= ClickDistanceThreshold)
        {
            HandleClick(upPosition);
        }
    }

    private void HandleClick(Point screenPoint)
    {
        // 1. 기존 마커 가까이 누른 경우 해당 마커를 제거
        for (int i = 0; i < Markers.Count; i++)
        {
            // Markers are tested in collection order, and only the first one within 8 px is
            // removed; the click then ends without adding anything.
            var markerScreen = ToScreenPoint(Markers[i]);
            if ((markerScreen - screenPoint).Length <= MarkerHitTestRadius)
            {
                Markers.RemoveAt(i);
                return;
            }
        }

        // 2. 클릭한 X 좌표가 실제로 그려진 어떤 함수 위에 있으면
        //    그 함수의 그래프 위 실제 점을 마커로 찍는다
        double mathX = ToMathPoint(screenPoint).X;
        bool snappedToFunction = false;

        // Every function that reports a point at the clicked X gets its own event and marker, so a
        // click where two curves share an X adds two markers.
        foreach (var plotted in Functions)
        {
            // Only the clicked X is used; the point's Y comes from the function, so a click
            // anywhere above or below the curve lands on it.
            if (!plotted.Data.TryGetPoint(mathX, out var hitPoint)) continue;

            // 정수 근접이라면 정수 좌표로 스냅한 값을 사용
            var finalPoint = SnapToNearbyInteger(hitPoint);

            // 콜백으로 먼저 알린 뒤 Markers에 추가한다
            PointClicked?.Invoke(this, finalPoint);

            if (Options.AddMarkerOnClick)
                Markers.Add(finalPoint);

            snappedToFunction = true;
        }

        if (snappedToFunction) return;

        // 3. 그려진 함수 밑의 클릭이 아니면 단순히 클릭한 위치를 잡음
        var plainPoint = SnapToNearbyInteger(ToMathPoint(screenPoint));
        // Reached only when no function reported a point, so the marker goes at the pointer's own
        // math position.
        PointClicked?.Invoke(this, plainPoint);

        if (Options.AddMarkerOnClick)
            Markers.Add(plainPoint);
    }

    /// <summary>
    /// 수학 좌표 하나를 근접 정수 스냅 설정(SnapMarkersToInteger 및
    /// SnapToIntegerThreshold)에 따라 정수로 스냅한다. 꺼져 있으면 그대로 돌려준다.
    /// 화면 픽셀이 아니라 수학 단위로 임계값을 판정하므로 줌 수준과 무관하게 일관적이다.
    /// </summary>
    public Point SnapToNearbyInteger(Point mathPoint)
    {
        // With snapping off the point is returned as it is, including for PointClicked handlers.
        if (!Options.SnapMarkersToInteger)
            return mathPoint;

        double x = mathPoint.X;
        double y = mathPoint.Y;

        // Each axis is snapped on its own: with a threshold of 0.05, (2.04, 1.93) becomes (2,
        // 1.93), since 1.93 is 0.07 from 2.
        double roundedX = Math.Round(x, MidpointRounding.AwayFromZero);
        if (Math.Abs(x - roundedX) <= Options.SnapToIntegerThreshold)
            x = roundedX;

        double roundedY = Math.Round(y, MidpointRounding.AwayFromZero);
        if (Math.Abs(y - roundedY) <= Options.SnapToIntegerThreshold)
            y = roundedY;

        return new Point(x, y);
    }

    private void OnCanvasMouseMove(object? sender, MouseEventArgs e)
    {
        var pos = e.GetPosition(this);

        // The hovered X is recorded on every move while the option is on, even during a drag.
        if (Options.VisibleHoverLine)
        {
            _hoverMathX = ToMathPoint(pos).X;
            _isHovering = true;
        }

        bool cameraMoved = false;
        if (Options.IsMovable && _isDragging)
        {
            // The length of the whole move is tested, so a drag in any direction pans once it
            // reaches 3 px. The last position stays put until then, so small moves add up.
            if ((pos - _lastMousePosition).Length >= ClickDistanceThreshold)
            {
                TranslateOrigin(pos - _lastMousePosition);
                _lastMousePosition = pos;
                cameraMoved = true;
            }
        }

        // A pan needs a full redraw, which already includes the hover update; otherwise only the
        // hover visuals are moved.
        if (cameraMoved)
            UpdateCoordinate();
        else if (Options.VisibleHoverLine)
            UpdateHoverVisuals();
    }

    private void OnCanvasMouseLeave(object? sender, MouseEventArgs e)
    {
        // Without this check, each leave would rerun UpdateHoverVisuals even when nothing is
        // shown.
        if (!_isHovering) return;
        _isHovering = false;
        UpdateHoverVisuals();
    }

    private void OnMouseWheelZoom(object? sender, MouseWheelEventArgs e)
    {
        // Wheel forward widens the intervals by 10 px per notch; past 200 px the unit halves and
        // the intervals reset to 100, so grid labels step in smaller values.
        if (e.Delta > 0)
        {
            _xCanvasInterval += MinCanvasInterval;
            _yCanvasInterval += MinCanvasInterval;
            // Zoom is centred on the origin, not the pointer, because Origin is never changed
            // here.
            if (_xCanvasInterval > 200)
            {
                XUnit *= .5;
                YUnit = XUnit / AxisRatio;
                _xCanvasInterval = 100;
                _yCanvasInterval = 100;
            }
        }
        else if (e.Delta < 0)
        {
            _xCanvasInterval = Math.Max(MinCanvasInterval, _xCanvasInterval - MinCanvasInterval);
            _yCanvasInterval = Math.Max(MinCanvasInterval, _yCanvasInterval - MinCanvasInterval);
            // Wheel back narrows the intervals by 10 px; from 100 px, five notches reach 50, then
            // the unit doubles and the intervals reset to 100.
            if (_xCanvasInterval <= 50 || _yCanvasInterval <= 50)
            {
                XUnit *= 2;
                YUnit = XUnit / AxisRatio;
                _xCanvasInterval = 100;
                _yCanvasInterval = 100;
            }
        }

        // Intervals were written to the fields directly, so this call is needed to recompute the
        // visible range and resample data before redrawing.
        SyncCoordinate();
        UpdateCoordinate();
    }

    private void SyncCoordinate()
    {
        // Inverse of ToMathPoint at the left screen edge: screen x 0 maps to -Origin.X px
        // converted to math units.
        VisibleXStart = -Origin.X * XUnit / XCanvasInterval;
        VisibleXEnd = VisibleXStart + Width * XUnit / XCanvasInterval;
        CoordinateChanged?.Invoke(this, EventArgs.Empty);
    }

    public Point ToScreenPoint(Point mathPoint)
    {
        // Screen Y grows downward, so math Y is subtracted: with origin (400, 400), units 1 and
        // intervals 100, math (2, 2) becomes pixel (600, 200).
        double x = Origin.X + mathPoint.X * XCanvasInterval / XUnit;
        double y = Origin.Y - mathPoint.Y * YCanvasInterval / YUnit;
        return new Point(x, y);
    }

    public Point ToMathPoint(Point screenPoint)
    {
        // Exact inverse of ToScreenPoint: pixel (600, 200) with the same settings returns math (2,
        // 2).
        double x = (screenPoint.X - Origin.X) * XUnit / XCanvasInterval;
        double y = -(screenPoint.Y - Origin.Y) * YUnit / YCanvasInterval;
        return new Point(x, y);
    }

    /// <summary>
    /// These only switch the option; the change appears on the next UpdateCoordinate.
    /// </summary>
    public void ShowGridLine() => Options.ShowGridLines = true;

    public void ShowGuideLine() => Options.ShowGuideLines = true;

    public void HideGridLine() => Options.ShowGridLines = false;
    public void HideGuideLine() => Options.ShowGuideLines = false;

    public void ShowHoverLine() => Options.VisibleHoverLine = true;
    public void HideHoverLine() => Options.VisibleHoverLine = false;

    /// <summary>
    /// Forwarders to Options; none of them redraws, so UpdateCoordinate is needed for the new style
    /// to appear.
    /// </summary>
    public void SetAxisOption(double thickness, Brush stroke) => Options.SetAxisOption(thickness, stroke);

    public void SetGridLineOption(double gridlinethickness, Brush gridColor) =>
        Options.SetGridLineOption(gridlinethickness, gridColor);

    public void SetGuideLineOption(double guidelinethickness, Brush guideColor, int segmentCount = 5) =>
        Options.SetGuideLineOption(guidelinethickness, guideColor, segmentCount);

    public void SetMarkingOption(double radius, Brush fillColor) => Options.SetMarkingOption(radius, fillColor);

    public void SetMarkLabelOption(Brush foreColor, Brush backColor) => Options.SetMarkLabelOption(foreColor, backColor);
    public void SetHoverLineOption(double radius, double thick, Brush strokeColor) => Options.SetHoverLineOption(radius, thick, strokeColor);



    public void UpdateCoordinate()
    {
        // Every element, including hover visuals and the hover line, is removed here and rebuilt
        // or reattached below.
        Children.Clear();

        DrawGuideLines();
        DrawAxis();
        if (Options.ShowGridLines)
            DrawGridLines();

        DrawFunctions();
        DrawMarkers();

        // The pool is synced before attaching so visuals of removed functions are not put back on
        // the canvas.
        SyncHoverVisualPool();
        AttachHoverVisuals();
        UpdateHoverVisuals();
    }
    private void DrawAxis()
    {
        // Axes span the full canvas at the origin's row and column; if the origin lies off-canvas
        // they are drawn off-canvas too.
        Line xAxis = new Line
        {
            X1 = 0,
            Y1 = Origin.Y,
            X2 = Width,
            Y2 = Origin.Y,
            Stroke = Options.AxisStroke,
            StrokeThickness = Options.AxisThickness,
        };
        Line yAxis = new Line
        {
            X1 = Origin.X,
            Y1 = 0,
            X2 = Origin.X,
            Y2 = Height,
            Stroke = Options.AxisStroke,
            StrokeThickness = Options.AxisThickness
        };

        Children.Add(xAxis);
        Children.Add(yAxis);
    }

    private void DrawGridLines()
    {
        // Four passes cover right of, left of, below and above the origin, each given the pixel
        // distance to that canvas edge.
        DrawGridLineAndLabel(Width - Origin.X, XCanvasInterval, true, true);
        DrawGridLineAndLabel(Origin.X, XCanvasInterval, false, true);
        DrawGridLineAndLabel(Height - Origin.Y, YCanvasInterval, true, false);
        DrawGridLineAndLabel(Origin.Y, YCanvasInterval, false, false);
    }

    private void DrawGridLineAndLabel(
        double axisLength,
        double canvasInterval,
        bool positiveDirection,
        bool isVerticalLine)
    {
        int index = 1;

        // Lines sit at origin ± interval × index: with the origin at x 400, an 800 px width and
        // 100 px spacing, the right pass draws x = 500, 600, 700 and 800.
        while (axisLength > 0)
        {
            var line = new Line
            {
                Stroke = Options.GridLineStroke,
                StrokeThickness = Options.GridLineThickness
            };

            var textLabel = new TextBlock();

            if (isVerticalLine)
            {
                double x = positiveDirection
                    ? Origin.X + canvasInterval * index
                    : Origin.X - canvasInterval * index;

                line.X1 = x;
                line.Y1 = 0;
                line.X2 = x;
                line.Y2 = Height;

                textLabel.Text = FormatUnitLabel(index, XUnit, positiveDirection);

                if (positiveDirection)
                    Canvas.SetLeft(textLabel, x + XLabelOffset);
                else
                    Canvas.SetRight(textLabel, Width - x + XLabelOffset);

                Canvas.SetTop(textLabel, Origin.Y + AxisLabelOffset);
            }
            else
            {
                double y = positiveDirection
                    ? Origin.Y + canvasInterval * index
                    : Origin.Y - canvasInterval * index;

                line.X1 = 0;
                line.Y1 = y;
                line.X2 = Width;
                line.Y2 = y;

                // Lines below the origin (positiveDirection true for Y) are negative math values,
                // so the sign flag is inverted for the Y axis.
                textLabel.Text = FormatUnitLabel(index, YUnit, !positiveDirection);

                Canvas.SetLeft(textLabel, Origin.X + AxisLabelOffset);
                Canvas.SetTop(textLabel, y - YLabelOffset);
            }

            // Lines outside the canvas are skipped with their labels; when the origin is off to
            // the left, the early indexes fall below x 0 and are dropped.
            if (line.X1 >= 0 && line.X2 <= Width && line.Y1 >= 0 && line.Y2 <= Height)
            {
                Children.Add(line);
                Children.Add(textLabel);
            }

            axisLength -= canvasInterval;
            index++;
        }
    }

    protected virtual string FormatUnitLabel(int index, double unit, bool isPositive)
    {
        // Integral units use integer maths so labels read "6" for index 3 and unit 2; other units
        // print the double product, e.g. "1.5" for index 3 and unit 0.5.
        string labelText = (unit - (int)unit == 0)
            ? (index * (int)unit).ToString()
            : (index * unit).ToString();

        return isPositive ? labelText : "-" + labelText;
    }

    private void DrawGuideLines() 
    {
        // A segment count of 1 or less would place guide lines only on grid positions, so nothing
        // is drawn.
        if (!Options.ShowGuideLines || Options.GuideLineSegmentCount <= 1)
            return;

        DrawGuideLineSet(Width - Origin.X, XCanvasInterval, true, true);
        DrawGuideLineSet(Origin.X, XCanvasInterval, false, true);
        DrawGuideLineSet(Height - Origin.Y, YCanvasInterval, true, false);
        DrawGuideLineSet(Origin.Y, YCanvasInterval, false, false);
    }

    private void DrawGuideLineSet(
        double axisLength,
        double canvasInterval,
        bool positiveDirection,
        bool isVerticalLine)
    {
        // Spacing is the interval split into segments: 100 px and 5 segments give lines every 20
        // px; 10 px and 5 segments give 2 px, under 3, and nothing is drawn.
        double spacing = canvasInterval / Options.GuideLineSegmentCount;
        if (spacing < MinGuideLinePixelSpacing) return;

        double offset = spacing;

        // The loop stops before the edge distance; offsets at grid positions such as 100 and 200
        // are skipped since grid lines or axes cover them.
        while (offset < axisLength)
        {
            if (!IsApproximatelyMultiple(offset, canvasInterval))
            {
                var line = new Line
                {
                    Stroke = Options.GuideLineStroke,
                    StrokeThickness = Options.GuideLineThickness,
                };

                if (isVerticalLine)
                {
                    double x = positiveDirection
                        ? Origin.X + offset
                        : Origin.X - offset;

                    line.X1 = x;
                    line.Y1 = 0;
                    line.X2 = x;
                    line.Y2 = Height;
                }
                else
                {
                    double y = positiveDirection
                        ? Origin.Y + offset
                        : Origin.Y - offset;

                    line.X1 = 0;
                    line.Y1 = y;
                    line.X2 = Width;
                    line.Y2 = y;
                }

                // Same bounds test as the grid: lines that fall outside the canvas are not added.
                if (line.X1 >= 0 && line.X2 <= Width && line.Y1 >= 0 && line.Y2 <= Height)
                    Children.Add(line);
            }

            offset += spacing;
        }
    }
}
