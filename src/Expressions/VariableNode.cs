namespace DrawGraph.Expressions;

/// <summary>
/// 변수를 표현하는 수식 노드입니다 (예: x).
/// 평가 시 변수 딕셔너리에서 해당 이름의 값을 조회합니다.
/// </summary>
internal sealed class VariableNode : IExpressionNode
{
    private readonly string _name;

    public VariableNode(string name) => _name = name;

    public double Evaluate(IReadOnlyDictionary<string, double> variables)
    {
        // A null dictionary is treated like one without the name. Both cases throw
        // InvalidOperationException, which FunctionData catches and records as an undefined point.
        if (variables != null && variables.TryGetValue(_name, out double value))
            return value;

        throw new InvalidOperationException($"정의되지 않은 변수입니다: '{_name}'");
    }
}
