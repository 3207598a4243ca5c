/*
 * Checks that ExpressionParser.Parse builds trees whose Evaluate gives the expected values, with x
 * bound to 3 unless a test passes another value. Malformed syntax must throw FormatException while
 * parsing, but unknown functions or variables must parse and only throw InvalidOperationException
 * when evaluated.
 */
using DrawGraph.Expressions;
using Xunit;

namespace DrawGraph.Tests;

public class ExpressionParserTests
{
    private static double Evaluate(string text, double x = 3) =>
        ExpressionParser.Parse(text).Evaluate(new Dictionary<string, double> { ["x"] = x });

    /// <summary>
    /// The cases with x = 3 pin down the grammar. "2^3^2" = 2^9 = 512, so ^ groups right. "5-3-1" =
    /// 1, so minus groups left. "1/2x" = 1.5 = (1/2)*3, so an implicit product binds no tighter
    /// than division. "-2^2" = 4, so unary minus binds tighter than ^.
    /// </summary>
    [Theory]
    [InlineData("2+3*4", 14)]
    [InlineData("2^3^2", 512)]
    [InlineData("5-3-1", 1)]
    [InlineData("1/2x", 1.5)]
    [InlineData("2x", 6)]
    [InlineData("2(3+1)", 8)]
    [InlineData("x2", 6)]
    [InlineData("2 -3", -1)]
    [InlineData("-x", -3)]
    [InlineData("-2^2", 4)]
    [InlineData("+-x", -3)]
    public void Parse_FollowsPrecedenceAssociativityAndImplicitProducts(string text, double expected)
    {
        // Compares to 10 decimal places.
        Assert.Equal(expected, Evaluate(text), 10);
    }

    /// <summary>
    /// log is base 10 (log(1000) = 3), ln is natural, and names ignore case ("SIN"); pi and e
    /// ignore x.
    /// </summary>
    [Theory]
    [InlineData("sin(x)", 0.5, 0.479425538604203)]
    [InlineData("cos(x)", 0.5, 0.877582561890373)]
    [InlineData("tan(x)", 0.5, 0.546302489843790)]
    [InlineData("csc(x)", 0.5, 2.085829642933488)]
    [InlineData("sec(x)", 0.5, 1.139493927324549)]
    [InlineData("cot(x)", 0.5, 1.830487721712452)]
    [InlineData("asin(x)", 0.5, 0.523598775598299)]
    [InlineData("acos(x)", 0.5, 1.047197551196598)]
    [InlineData("atan(x)", 1, 0.785398163397448)]
    [InlineData("sqrt(x)", 16, 4)]
    [InlineData("log(x)", 1000, 3)]
    [InlineData("ln(x)", 1, 0)]
    [InlineData("abs(x)", -2.5, 2.5)]
    [InlineData("SIN(x)", 0.5, 0.479425538604203)]
    [InlineData("pi", 0, 3.141592653589793)]
    [InlineData("e", 0, 2.718281828459045)]
    public void Parse_KnowsFunctionsAndConstants(string text, double x, double expected)
    {
        Assert.Equal(expected, Evaluate(text, x), 12);
    }

    [Theory]
    [InlineData("2*")]
    [InlineData("(1+2")]
    [InlineData("2)")]
    [InlineData("1.2.3")]
    [InlineData("2 $ 3")]
    public void Parse_RejectsBadInput(string text)
    {
        Assert.Throws<FormatException>(() => ExpressionParser.Parse(text));
    }

    [Theory]
    [InlineData("foo(x)")]
    [InlineData("y+1")]
    public void Evaluate_ThrowsForUnknownFunctionOrVariable(string text)
    {
        // Parsing must succeed, because names are resolved only when the tree is evaluated.
        var tree = ExpressionParser.Parse(text);

        Assert.Throws<InvalidOperationException>(() => tree.Evaluate(new Dictionary<string, double> { ["x"] = 1 }));
    }
}
