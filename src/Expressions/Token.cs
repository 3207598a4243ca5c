namespace DrawGraph.Expressions;

/// <summary>
/// 수식을 토크나이징할 때 생성되는 토큰 종류입니다.
/// </summary>
internal enum TokenType
{
    /// <summary>숫자 리터럴 (예: 3.14)</summary>
    Number,

    /// <summary>식별자 — 변수(x) 또는 함수 이름(sin, cos 등)</summary>
    Identifier,

    /// <summary>덧셈 연산자 (+)</summary>
    Plus,

    /// <summary>뺄셈 연산자 (-)</summary>
    Minus,

    /// <summary>곱셈 연산자 (*)</summary>
    Multiply,

    /// <summary>나눗셈 연산자 (/)</summary>
    Divide,

    /// <summary>거듭제곱 연산자 (^)</summary>
    Power,

    /// <summary>여는 괄호 (</summary>
    LeftParen,

    /// <summary>닫는 괄호 )</summary>
    RightParen,

    /// <summary>수식 끝 센티널</summary>
    End
}

/// <summary>
/// 수식 문자열을 토크나이징한 결과인 개별 토큰을 나타냅니다.
/// </summary>
internal readonly struct Token
{
    /// <summary>토큰의 종류</summary>
    public TokenType Type { get; }

    /// <summary>원문 텍스트</summary>
    public string Text { get; }

    /// <summary>숫자 토큰인 경우 파싱된 실수 값 (그 외에는 0)</summary>
    public double NumberValue { get; }

    /// <summary>
    /// NumberValue is 0 for every non-number token, so it is only meaningful when Type is Number.
    /// </summary>
    public Token(TokenType type, string text, double numberValue = 0)
    {
        Type = type;
        // Text is kept so parser errors can quote the offending token. End always carries an empty
        // Text.
        Text = text;
        NumberValue = numberValue;
    }

    public override string ToString() => $"{Type}('{Text}')";
}
