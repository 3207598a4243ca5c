using System.Windows.Media;

namespace DrawGraph;

/// <summary>
/// 그래프에 그릴 데이터와 선 스타일, 범례 이름을 묶어 저장하는 데이터 클래스
/// </summary>
public sealed class PlottedFunction
{
    /// <summary>
    /// 렌더러가 그리는 데이터 source.
    /// </summary>
    public IPointDataSource Data { get; }

    public Brush Stroke { get; set; }
    public double StrokeThickness { get; set; }

    /// <summary>
    /// 범례 이름. null이면 범례에 표시되지 않습니다.
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 데이터, 선 브러시, 선 굵기, 범례 이름으로 그릴 함수를 만듭니다.
    /// </summary>
    /// <param name="data">그릴 포인트 데이터 source</param>
    /// <param name="stroke">선 브러시 (단색 또는 그라디언트)</param>
    /// <param name="strokeThickness">선 굵기 (기본 2.0)</param>
    /// <param name="name">범례 이름 (null이면 표시 안 됨)</param>
    public PlottedFunction(IPointDataSource data, Brush stroke, double strokeThickness = 2.0, string? name = null)
    {
        // Data is fixed for the object's lifetime, while Stroke, StrokeThickness and Name can be
        // changed later.
        Data = data;
        Stroke = stroke;
        StrokeThickness = strokeThickness;
        // A null name keeps this curve out of the legend.
        Name = name;
    }
}
