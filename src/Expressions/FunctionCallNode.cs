/*
 * Applies a named one-argument math function: the name is lowercased once at construction, and
 * each evaluation computes the argument first, then matches the name to a Math call.
 */
namespace DrawGraph.Expressions;

/// <summary>
/// 수학 함수 호출을 표현하는 수식 노드입니다 (예: sin(x), sqrt(x+1) 등).
/// </summary>
internal sealed class FunctionCallNode : IExpressionNode
{
    private readonly string _functionName;
    private readonly IExpressionNode _argument;

    public FunctionCallNode(string functionName, IExpressionNode argument)
    {
        // Lowercasing here lets names such as SIN or Sqrt match the lowercase cases below.
        _functionName = functionName.ToLowerInvariant();
        _argument = argument;
    }

    public double Evaluate(IReadOnlyDictionary<string, double> variables)
    {
        double arg = _argument.Evaluate(variables);
        // The reciprocal forms return Infinity where the base is zero, as in csc(0). An unknown
        // name throws only when evaluated, not when the node is built.
        return _functionName switch
        {
            "sin"  => Math.Sin(arg),
            "cos"  => Math.Cos(arg),
            "tan"  => Math.Tan(arg),
            "csc"  => 1.0 / Math.Sin(arg),
            "sec"  => 1.0 / Math.Cos(arg),
            "cot"  => 1.0 / Math.Tan(arg),
            "asin" => Math.Asin(arg),
            "acos" => Math.Acos(arg),
            "atan" => Math.Atan(arg),
            "sqrt" => Math.Sqrt(arg),
            "log"  => Math.Log10(arg),
            "ln"   => Math.Log(arg),
            "abs"  => Math.Abs(arg),
            _      => throw new InvalidOperationException($"알 수 없는 함수입니다: '{_functionName}'")
        };
    }
}
