using System.Globalization;

namespace DrawGraph.Expressions;

/// <summary>
/// 수식 문자열을 <see cref="Token"/> 스트림으로 분해하는 어휘 분석기입니다.
/// </summary>
internal static class ExpressionLexer
{
    /// <summary>
    /// 입력된 수식 문자열을 토큰 리스트로 변환합니다.
    /// 마지막에는 <see cref="TokenType.End"/> 토큰이 항상 포함됩니다.
    /// </summary>
    /// <param name="expression">변환할 수식 문자열</param>
    /// <returns>토큰 스트림</returns>
    public static List<Token> Tokenize(string expression)
    {
        if (expression is null) throw new ArgumentNullException(nameof(expression));

        var tokens = new List<Token>();
        int i = 0;

        while (i < expression.Length)
        {
            char c = expression[i];

            // 공백 건너뛰기
            if (char.IsWhiteSpace(c)) { i++; continue; }

            // 숫자 (정수 또는 소수점 포함 실수)
            if (char.IsDigit(c) || c == '.')
            {
                int start = i;
                // Digits and dots are gathered greedily, so "1.2.3" becomes a single token and
                // fails with a FormatException.
                while (i < expression.Length && (char.IsDigit(expression[i]) || expression[i] == '.'))
                    i++;

                string numText = expression[start..i];
                // Invariant culture keeps '.' as the decimal point regardless of the system
                // locale.
                if (!double.TryParse(numText, NumberStyles.Float, CultureInfo.InvariantCulture, out double numValue))
                    throw new FormatException($"'{numText}'을(를) 숫자로 해석할 수 없습니다.");

                tokens.Add(new Token(TokenType.Number, numText, numValue));
                continue;
            }

            // 식별자 (변수 또는 함수 이름: x, sin, cos 등)
            if (char.IsLetter(c))
            {
                int start = i;
                // Only letters are gathered. "x2" splits into x and 2, and the parser then
                // multiplies them, while "xy" is a single name.
                while (i < expression.Length && char.IsLetter(expression[i]))
                    i++;

                string idText = expression[start..i];
                tokens.Add(new Token(TokenType.Identifier, idText));
                continue;
            }

            // 연산자 및 구분자
            switch (c)
            {
                case '+': tokens.Add(new Token(TokenType.Plus,       "+")); break;
                case '-': tokens.Add(new Token(TokenType.Minus,      "-")); break;
                case '*': tokens.Add(new Token(TokenType.Multiply,   "*")); break;
                case '/': tokens.Add(new Token(TokenType.Divide,     "/")); break;
                case '^': tokens.Add(new Token(TokenType.Power,      "^")); break;
                case '(': tokens.Add(new Token(TokenType.LeftParen,  "(")); break;
                case ')': tokens.Add(new Token(TokenType.RightParen, ")")); break;
                default:
                    throw new FormatException($"알 수 없는 문자입니다: '{c}' (위치 {i}).");
            }
            i++;
        }

        // The End sentinel lets the parser read Current after the last real token without a bounds
        // check.
        tokens.Add(new Token(TokenType.End, string.Empty));
        return tokens;
    }
}
