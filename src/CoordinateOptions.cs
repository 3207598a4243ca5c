/*
 * Holds the drawing settings for a graph's axes, grid lines, guide lines, point markers and hover
 * line, each property starting from the default given in its initializer. The Show/Hide methods
 * only flip the matching boolean, and each Set method only assigns a group of related properties
 * in one call. The class keeps no other state.
 */
using System.Windows.Media;

namespace DrawGraph;

public class CoordinateOptions {
    public double AxisThickness { get; set; } = 2;
    public Brush AxisStroke { get; set; } = Brushes.Black;

    public bool ShowGridLines { get; set; } = true;
    public void ShowGridLine()
        => ShowGridLines = true;

    public void HideGridLine()
        => ShowGridLines = false;

    public double GridLineThickness { get; set; } = 0.5;
    public Brush GridLineStroke { get; set; } = Brushes.LightGray;

    /// <summary>
    /// Starts false, unlike grid lines and the hover line, which start visible.
    /// </summary>
    public bool ShowGuideLines { get; set; }
    public void ShowGuideLine()
        => ShowGuideLines = true;

    public void HideGuideLine()
        => ShowGuideLines = false;

    public int GuideLineSegmentCount { get; set; } = 5;
    public Brush GuideLineStroke { get; set; } = Brushes.LightGray;
    public double GuideLineThickness { get; set; } = 0.25;


    public double MarkerRadius { get; set; } = 4;
    public bool SnapMarkersToInteger { get; set; } = true;
    public double SnapToIntegerThreshold { get; set; } = 0.05;
    /// <summary>
    /// A .NET custom numeric format with at most two decimals and no trailing zeros, so 3.5 prints
    /// as "3.5" and 2.0 as "2".
    /// </summary>
    public string MarkerLabelFormat { get; set; } = "0.##";
    public Brush MarkerFill { get; set; } = Brushes.OrangeRed;
    public Brush MarkerLabelForeground { get; set; } = Brushes.Black;
    public Brush MarkerLabelBackground { get; set; } = Brushes.White;

    public bool AddMarkerOnClick { get; set; } = true;
    public bool IsResizable { get; set; }
    public bool IsMovable { get; set; }

    public bool VisibleHoverLine { get; set; } = true;
    public void ShowHoverLine()
        => VisibleHoverLine = true;

    public void HideHoverLine()
        => VisibleHoverLine = false;

    public double HoverDotRadius { get; set; } = 3.5;
    public Brush HoverLineStroke { get; set; } = Brushes.DarkGray;
    public double HoverLineThickness { get; set; } = 1;

    /// <summary>
    /// Like the other Set methods, it stores both values exactly as passed, with no range or null
    /// checks.
    /// </summary>
    public void SetAxisOption(double thickness, Brush stroke) {
        AxisThickness = thickness;
        AxisStroke = stroke;
    }

    public void SetGridLineOption(double thickness, Brush stroke) {
        GridLineThickness = thickness;
        GridLineStroke = stroke;
    }

    /// <summary>
    /// When segmentCount is left out, it becomes 5, the same as the property's initial value. A
    /// count changed earlier is then reset to 5.
    /// </summary>
    public void SetGuideLineOption(double thickness, Brush stroke, int segmentCount = 5) {
        GuideLineSegmentCount = segmentCount;
        GuideLineStroke = stroke;
        GuideLineThickness = thickness;
    }

    public void SetMarkingOption(double radius, Brush fill) {
        MarkerRadius = radius;
        MarkerFill = fill;
    }

    public void SetMarkLabelOption(Brush foreColor, Brush backColor) {
        MarkerLabelForeground = foreColor;
        MarkerLabelBackground = backColor;
    }

    public void SetHoverLineOption(double dotRadius, double thickness, Brush stroke) {
        HoverDotRadius = dotRadius;
        HoverLineThickness = thickness;
        HoverLineStroke = stroke;
    }
}
