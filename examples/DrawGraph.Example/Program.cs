/*
 * Builds a CoordinatePlane with four series (a sin(x) curve, x^2/4 given at five x values, three
 * raw points and a discrete x/2 function) and shows it in a window whose title reports the
 * coordinates of each clicked point.
 */
using System.Windows;
using System.Windows.Media;
using DrawGraph;

namespace DrawGraph.Example;

public static class Program
{
    /// <summary>
    /// WPF requires the UI thread to run in a single-threaded apartment.
    /// </summary>
    [STAThread]
    public static void Main()
    {
        var plane = new CoordinatePlane();
        plane.AddFunction("sin(x)", Brushes.RoyalBlue, name: "sin(x)");
        plane.AddFunctionAtPoints("x^2/4", new[] { -3.0, -1.5, 0.0, 1.5, 3.0 }, Brushes.SeaGreen);
        plane.AddPointData(new[] { new Point(-2, 2), new Point(1, -1), new Point(3, 1) }, Brushes.DarkOrange);
        var discrete = new FunctionData("x/2", FunctionSamplingMode.Discrete, 0.5);
        plane.Functions.Add(new PlottedFunction(discrete, Brushes.Purple));

        var window = new Window { Title = "DrawGraph example", Content = plane, SizeToContent = SizeToContent.WidthAndHeight };
        // The format shows at most two decimals, e.g. (1.5, 0.3333) becomes "Clicked (1.5, 0.33)".
        plane.PointClicked += (s, p) => window.Title = $"Clicked ({p.X:0.##}, {p.Y:0.##})";

        new Application().Run(window);
    }
}
