namespace DrawGraph.Expressions;

/// <summary>
/// 단항 마이너스 연산 (음수 부호)를 표현하는 수식 노드입니다 (예: -x, -(2+3)).
/// </summary>
internal sealed class UnaryMinusNode : IExpressionNode
{
    private readonly IExpressionNode _operand;

    public UnaryMinusNode(IExpressionNode operand) => _operand = operand;

    /// <summary>
    /// Negating NaN or Infinity keeps it undefined, so an undefined operand stays undefined after
    /// the sign.
    /// </summary>
    public double Evaluate(IReadOnlyDictionary<string, double> variables)
        => -_operand.Evaluate(variables);
}
