/*
 * Turns a calculator expression into a MathNode tree, or returns null when the text has an
 * unexpected character or token or leaves input unread. Tokenize splits the text into numbers,
 * names, parentheses, commas and the operators + - * / ^, then appends an End token. The
 * recursive-descent methods walk that list through one shared index. From loosest to tightest
 * binding, the levels are + and -, then * and /, then unary signs, then ^. A name at the end of a
 * term becomes a unit.
 */
namespace JalsaVo.Models.Calc;

public static class MathParser
{
    /// <summary>
    /// Case-insensitive. It is consulted only to keep these names from being read as units; any
    /// name followed by "(" still parses as a call.
    /// </summary>
    private static readonly HashSet<string> Functions = new(StringComparer.OrdinalIgnoreCase)
        { "sqrt", "ln", "log", "log10", "exp", "sin", "cos", "tan", "asin", "acos", "atan", "abs", "max", "min" };

    public static MathNode? Parse(string text)
    {
        try
        {
            // Any exception from tokenizing or parsing, including an index past the end, is caught
            // below and becomes null.
            var toks = Tokenize(text);
            if (toks.Count == 0) return null;
            int pos = 0;
            var node = ParseExpr(toks, ref pos);
            // Unconsumed input is rejected: for "2 3", parsing stops before the second number and
            // null is returned.
            return toks[pos].Kind == TokKind.End ? node : null;
        }
        catch { return null; }
    }

    // ---- tokenizer ----
    private enum TokKind { Num, Ident, Op, LParen, RParen, Comma, End }
    private sealed record Tok(TokKind Kind, string Text);

    private static List<Tok> Tokenize(string s)
    {
        var list = new List<Tok>();
        int i = 0;
        while (i < s.Length)
        {
            char c = s[i];
            if (char.IsWhiteSpace(c)) { i++; continue; }
            // number (incl .5, 1., 1e-6)
            if (char.IsDigit(c) || (c == '.' && i + 1 < s.Length && char.IsDigit(s[i + 1])))
            {
                int st = i;
                while (i < s.Length && (char.IsDigit(s[i]) || s[i] == '.')) i++;
                if (i < s.Length && (s[i] == 'e' || s[i] == 'E') && i + 1 < s.Length &&
                    (char.IsDigit(s[i + 1]) || s[i + 1] == '-' || s[i + 1] == '+'))
                {
                    i++; if (s[i] == '-' || s[i] == '+') i++;
                    while (i < s.Length && char.IsDigit(s[i])) i++;
                }
                // Absorbing the percent here means "50%" is one number, and % never reaches the
                // operator branch.
                if (i < s.Length && s[i] == '%') i++; // trailing percent stays with the number
                list.Add(new Tok(TokKind.Num, s[st..i]));
                continue;
            }
            // % immediately followed by a unit name => percentage sign (4.5%A)
            if (c == '%' && i + 1 < s.Length && char.IsLetter(s[i + 1]))
            {
                // Reached only when % does not directly follow a number or name, since those
                // absorb it. "4.5 %A" gives the number "4.5" and the name "%A"; this loop does not
                // accept apostrophes.
                int st = i;
                i++;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
                list.Add(new Tok(TokKind.Ident, s[st..i]));
                continue;
            }
            if (char.IsLetter(c) || c == '_')
            {
                int st = i;
                while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_' || s[i] == '\'')) i++;
                if (i < s.Length && s[i] == '%') i++; // "NYY%": trailing percent is a sign, not an op
                list.Add(new Tok(TokKind.Ident, s[st..i]));
                continue;
            }
            if (c == '(') { list.Add(new Tok(TokKind.LParen, "(")); i++; continue; }
            if (c == ')') { list.Add(new Tok(TokKind.RParen, ")")); i++; continue; }
            if (c == ',') { list.Add(new Tok(TokKind.Comma, ",")); i++; continue; }
            if (c == '+' || c == '-' || c == '*' || c == '/' || c == '^') { list.Add(new Tok(TokKind.Op, c.ToString())); i++; continue; }
            // Any other character, such as "=", aborts the parse, and Parse turns that into null.
            throw new FormatException($"unexpected char '{c}'");
        }
        // The End sentinel lets the parser look at the current and next token without bounds
        // checks in the cases used.
        list.Add(new Tok(TokKind.End, ""));
        return list;
    }

    // ---- recursive descent ----
    // expr := term ((+|-) term)*
    private static MathNode ParseExpr(List<Tok> t, ref int p)
    {
        var left = ParseTerm(t, ref p);
        // Left-associative: "8-3-2" becomes (8-3)-2.
        while (t[p].Kind == TokKind.Op && (t[p].Text == "+" || t[p].Text == "-"))
        {
            char op = t[p].Text[0]; p++;
            var right = ParseTerm(t, ref p);
            left = new BinaryNode { Op = op, Left = left, Right = right };
        }
        return left;
    }

    // term := unary ((*|/) unary)*   then optional postfix unit
    private static MathNode ParseTerm(List<Tok> t, ref int p)
    {
        var left = ParseUnary(t, ref p);
        while (t[p].Kind == TokKind.Op && (t[p].Text == "*" || t[p].Text == "/"))
        {
            char op = t[p].Text[0]; p++;
            var right = ParseUnary(t, ref p);
            left = new BinaryNode { Op = op, Left = left, Right = right };
        }
        // postfix unit annotation: 120 V  /  380A  /  5.6 kA
        if (t[p].Kind == TokKind.Ident && !Functions.Contains(t[p].Text))
        {
            // unit at end or before a closing context
            if (t[p + 1].Kind == TokKind.End || IsClosingContext(t[p + 1]))
            {
                string unit = t[p].Text; p++;
                return new UnitNode { Value = left, Unit = unit };
            }
        }
        return left;
    }

    private static bool IsClosingContext(Tok next) =>
        next.Kind is TokKind.RParen or TokKind.Comma;

    // unary := - unary | power
    private static MathNode ParseUnary(List<Tok> t, ref int p)
    {
        // Signs nest: "--2" becomes Neg(Neg(2)).
        if (t[p].Kind == TokKind.Op && t[p].Text == "-")
        {
            p++;
            return new NegNode { Operand = ParseUnary(t, ref p) };
        }
        // unary plus is a no-op
        if (t[p].Kind == TokKind.Op && t[p].Text == "+")
        {
            p++;
            return ParseUnary(t, ref p);
        }
        return ParsePower(t, ref p);
    }

    // power := primary (^ unary)?   (right-assoc, binds tighter than unary minus)
    private static MathNode ParsePower(List<Tok> t, ref int p)
    {
        // Because signs are handled above this level, "-2^2" is Neg(2^2). The exponent goes back
        // through ParseUnary, so "2^3^2" is 2^(3^2) and "2^-1" is allowed.
        var b = ParsePrimary(t, ref p);
        if (t[p].Kind == TokKind.Op && t[p].Text == "^")
        {
            p++;
            var e = ParseUnary(t, ref p);
            return new BinaryNode { Op = '^', Left = b, Right = e };
        }
        return b;
    }

    private static MathNode ParsePrimary(List<Tok> t, ref int p)
    {
        var tok = t[p];
        if (tok.Kind == TokKind.Num)
        {
            p++;
            return new NumberNode { Text = tok.Text };
        }
        if (tok.Kind == TokKind.Ident)
        {
            // function call?
            if (t[p + 1].Kind == TokKind.LParen)
            {
                string name = tok.Text;
                p += 2;
                // At least one argument is required; "f()" throws on ")" and yields null.
                var args = new List<MathNode> { ParseExpr(t, ref p) };
                while (t[p].Kind == TokKind.Comma) { p++; args.Add(ParseExpr(t, ref p)); }
                Expect(t, ref p, TokKind.RParen);
                return new FuncNode { Name = name, Args = args };
            }
            p++;
            return new IdentNode { Text = tok.Text };
        }
        if (tok.Kind == TokKind.LParen)
        {
            p++;
            var inner = ParseExpr(t, ref p);
            Expect(t, ref p, TokKind.RParen);
            // The ParenNode keeps the grouping in the tree instead of returning the inner node
            // alone.
            return new ParenNode { Inner = inner };
        }
        throw new FormatException("unexpected token");
    }

    private static void Expect(List<Tok> t, ref int p, TokKind kind)
    {
        if (t[p].Kind != kind) throw new FormatException($"expected {kind}");
        p++;
    }
}
