namespace DrawGraph.Expressions;

/// <summary>
/// 토큰 스트림을 분석하여 수식 트리(<see cref="IExpressionNode"/>)를 생성하는
/// 재귀 하강(Recursive Descent) 파서입니다.
/// <para>
/// 문법 우선순위 (낮음 → 높음):<br/>
/// Expression := Term (('+' | '-') Term)*<br/>
/// Term       := Power (('*' | '/')? Power)*<br/>
/// Power      := Unary ('^' Power)?      // 우측 결합(right-associative)<br/>
/// Unary      := '-' Unary | '+' Unary | Primary<br/>
/// Primary    := Number | Identifier('(' Expression ')')? | '(' Expression ')'
/// </para>
/// </summary>
public sealed class ExpressionParser
{
    private readonly List<Token> _tokens;
    private int _position;

    /// <summary>
    /// The constructor is private, so a parser only exists inside Parse, whose token list always
    /// ends with End.
    /// </summary>
    private ExpressionParser(List<Token> tokens)
    {
        _tokens = tokens;
        _position = 0;
    }

    /// <summary>
    /// 수식 문자열을 파싱하여 수식 트리의 루트 노드를 반환합니다.
    /// 예: "2*x^2 + 3*x - 5" → BinaryOperationNode 트리
    /// </summary>
    /// <param name="expression">입력 수식 문자열</param>
    /// <returns>파싱된 수식 트리의 루트 노드</returns>
    /// <exception cref="FormatException">문법 오류가 있는 수식일 때 발생합니다.</exception>
    public static IExpressionNode Parse(string expression)
    {
        var tokens = ExpressionLexer.Tokenize(expression);
        var parser = new ExpressionParser(tokens);
        var result = parser.ParseExpression();
        // Without this check, trailing input such as "2)" would be dropped silently once a
        // complete expression has been parsed.
        parser.Expect(TokenType.End);
        return result;
    }

    // ---- 현재 토큰 도우미 ----

    private Token Current => _tokens[_position];

    /// <summary>
    /// Every caller checks Current before advancing, and only the final Expect consumes End, so
    /// Current never indexes past the list.
    /// </summary>
    private Token Advance()
    {
        var token = _tokens[_position];
        _position++;
        return token;
    }

    private void Expect(TokenType type)
    {
        if (Current.Type != type)
            throw new FormatException($"'{type}' 토큰이 필요하지만 '{Current.Text}'이(가) 나왔습니다.");
        _position++;
    }

    // ---- 재귀 하강 파서 메서드 (낮은 우선순위 → 높은 우선순위 순서) ----

    /// <summary>Expression := Term (('+' | '-') Term)* — 덧셈과 뺄셈</summary>
    private IExpressionNode ParseExpression()
    {
        var left = ParseTerm();

        // The loop builds a left-leaning tree, so 5-3-1 is (5-3)-1 = 1, not 5-(3-1) = 3.
        while (Current.Type == TokenType.Plus || Current.Type == TokenType.Minus)
        {
            char op = Current.Type == TokenType.Plus ? '+' : '-';
            Advance();
            var right = ParseTerm();
            left = new BinaryOperationNode(left, op, right);
        }

        return left;
    }

    /// <summary>Term := Power (('*' | '/')? Power)* — 곱셈과 나눗셈 (암시적 곱셈 포함)</summary>
    private IExpressionNode ParseTerm()
    {
        var left = ParsePower();

        while (true)
        {
            if (Current.Type == TokenType.Multiply)
            {
                Advance();
                var right = ParsePower();
                left = new BinaryOperationNode(left, '*', right);
            }
            else if (Current.Type == TokenType.Divide)
            {
                Advance();
                var right = ParsePower();
                left = new BinaryOperationNode(left, '/', right);
            }
            else if (CanStartImplicitFactor())
            {
                // 명시적인 연산자 없이 다음 인자가 바로 온 경우 (예: 2x, 2(3+1), x(2+3)) 곱셈으로 처리
                var right = ParsePower();
                // Implicit products join the same left-to-right chain as / and *. As a result,
                // 1/2x is (1/2)*x = 0.5x, not 1/(2x).
                left = new BinaryOperationNode(left, '*', right);
            }
            else
            {
                break;
            }
        }

        return left;
    }

    /// <summary>새로운 인자(숫자, 식별자, 또는 여는 괄호)로 직전의 인자를 곱할 수 있는지 확인합니다.</summary>
    private bool CanStartImplicitFactor()
    {
        // Plus and Minus are excluded, so "2 -3" stays a subtraction (-1) rather than becoming
        // 2*(-3).
        return Current.Type == TokenType.Number
            || Current.Type == TokenType.Identifier
            || Current.Type == TokenType.LeftParen;
    }

    /// <summary>Power := Unary ('^' Power)? — 거듭제곱 (우측 결합)</summary>
    private IExpressionNode ParsePower()
    {
        // The base comes from ParseUnary, so a leading minus binds tighter than ^. For example,
        // -2^2 evaluates to (-2)^2 = 4.
        var baseNode = ParseUnary();

        if (Current.Type == TokenType.Power)
        {
            Advance();
            // 우측 결합이므로 재귀 호출
            var exponent = ParsePower();
            baseNode = new BinaryOperationNode(baseNode, '^', exponent);
        }

        return baseNode;
    }

    /// <summary>Unary := '-' Unary | '+' Unary | Primary — 단항 연산자</summary>
    private IExpressionNode ParseUnary()
    {
        if (Current.Type == TokenType.Minus)
        {
            Advance();
            return new UnaryMinusNode(ParseUnary());
        }

        if (Current.Type == TokenType.Plus)
        {
            Advance();
            return ParseUnary();
        }

        return ParsePrimary();
    }

    /// <summary>
    /// Primary := Number | Identifier ('(' Expression ')')? | '(' Expression ')' — 기본 피연산자
    /// </summary>
    private IExpressionNode ParsePrimary()
    {
        // 숫자 리터럴
        if (Current.Type == TokenType.Number)
        {
            var token = Advance();
            return new NumberNode(token.NumberValue);
        }

        // 괄호로 감싸진 수식
        if (Current.Type == TokenType.LeftParen)
        {
            Advance();
            var inner = ParseExpression();
            Expect(TokenType.RightParen);
            return inner;
        }

        // 식별자: 변수(상수) 또는 함수 호출
        if (Current.Type == TokenType.Identifier)
        {
            // A name followed by '(' is always a call, and this is checked before the constants.
            // Any other bare name that is not pi or e becomes a variable that is only resolved at
            // evaluation.
            string name = Advance().Text;

            // 함수 호출: name(expression)
            if (Current.Type == TokenType.LeftParen)
            {
                // A call takes exactly one argument, because the lexer has no comma token.
                Advance(); // '(' 소비
                var argument = ParseExpression();
                Expect(TokenType.RightParen); // ')' 소비
                return new FunctionCallNode(name, argument);
            }

            // 내장 수학 상수
            if (TryGetConstant(name, out double constantValue))
                return new NumberNode(constantValue);

            // 변수
            return new VariableNode(name);
        }

        // Reached when an operand is expected but an operator, ')' or End arrives instead, as in
        // "2*" or "()".
        throw new FormatException($"예상치 못한 토큰입니다: '{Current.Text}'");
    }

    /// <summary>이름으로 내장 수학 상수 변환을 시도합니다.</summary>
    private static bool TryGetConstant(string name, out double value)
    {
        // Matching here is case-insensitive. Variable lookup in FunctionData is case-sensitive,
        // however, so X does not match the supplied "x".
        switch (name.ToLowerInvariant())
        {
            case "pi":  value = Math.PI; return true;
            case "e":   value = Math.E;  return true;
            default:    value = 0;       return false;
        }
    }
}
