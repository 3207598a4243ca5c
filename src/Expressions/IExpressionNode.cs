namespace DrawGraph.Expressions;

/// <summary>
/// 파싱된 수식의 트리를 표현하는 노드 인터페이스입니다.
/// 각 노드는 변수 값을 받아 자신을 평가하여 결과를 반환합니다.
/// </summary>
public interface IExpressionNode
{
    /// <summary>
    /// 변수 값들을 받아 이 노드를 평가합니다.
    /// </summary>
    /// <param name="variables">변수 이름과 값을 담은 읽기 전용 사전 (예: "x" → 3.0)</param>
    /// <returns>평가 결과</returns>
    double Evaluate(IReadOnlyDictionary<string, double> variables);
}
