/*
 * Evaluates one binary arithmetic operator: both subtrees are evaluated with the same variables,
 * left first, and the results are combined by the stored operator character.
 */
namespace DrawGraph.Expressions;

/// <summary>
/// 이항 연산 (+, -, *, /, ^)을 표현하는 수식 노드입니다.
/// </summary>
internal sealed class BinaryOperationNode : IExpressionNode
{
    private readonly IExpressionNode _left;
    private readonly IExpressionNode _right;
    private readonly char _operator;

    public BinaryOperationNode(IExpressionNode left, char operatorSymbol, IExpressionNode right)
    {
        _left = left;
        _operator = operatorSymbol;
        _right = right;
    }

    public double Evaluate(IReadOnlyDictionary<string, double> variables)
    {
        double left = _left.Evaluate(variables);
        double right = _right.Evaluate(variables);

        switch (_operator)
        {
            case '+': return left + right;
            case '-': return left - right;
            case '*': return left * right;
            case '/': return left / right;   // 0으로 나누면 Infinity 또는 NaN
            // A negative base with a fractional exponent, such as Math.Pow(-8, 1.0/3), gives NaN
            // rather than a real root.
            case '^': return Math.Pow(left, right);
            default:
                // Only the five characters above are accepted, and any other one throws.
                throw new InvalidOperationException($"알 수 없는 연산자입니다: '{_operator}'");
        }
    }
}
