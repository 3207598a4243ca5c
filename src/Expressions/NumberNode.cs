namespace DrawGraph.Expressions;

/// <summary>
/// 숫자 리터럴을 표현하는 수식 노드입니다 (예: 2.5, 10).
/// 변수 값과 무관하게 항상 같은 값을 반환합니다.
/// </summary>
internal sealed class NumberNode : IExpressionNode
{
    private readonly double _value;

    public NumberNode(double value) => _value = value;

    /// <summary>
    /// Ignores the dictionary entirely, so a literal never fails to evaluate, even when variables
    /// is null.
    /// </summary>
    public double Evaluate(IReadOnlyDictionary<string, double> variables) => _value;
}
