/*
 * Immutable expression-tree node types, each set once through init: number and identifier leaves
 * keep their source text, while unit, binary, negation, function and parenthesis nodes wrap child
 * nodes, so a parsed expression can be shown as it was written.
 */
namespace JalsaVo.Models.Calc;

/// <summary>A node in a parsed expression tree.</summary>
public abstract class MathNode;

public sealed class NumberNode : MathNode { public required string Text { get; init; } }

public sealed class IdentNode : MathNode { public required string Text { get; init; } }

public sealed class UnitNode : MathNode
{
    public required MathNode Value { get; init; }
    public required string Unit { get; init; }
}

public sealed class BinaryNode : MathNode
{
    public required char Op { get; init; }
    public required MathNode Left { get; init; }
    public required MathNode Right { get; init; }
}

public sealed class NegNode : MathNode { public required MathNode Operand { get; init; } }

public sealed class FuncNode : MathNode
{
    public required string Name { get; init; }
    public required IReadOnlyList<MathNode> Args { get; init; }
    /// <summary>
    /// Shortcut to the first argument; it throws on an empty Args list.
    /// </summary>
    public MathNode Arg => Args[0];
}

public sealed class ParenNode : MathNode { public required MathNode Inner { get; init; } }
