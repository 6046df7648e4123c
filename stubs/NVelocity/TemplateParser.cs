// Stand-in for NVelocity's template parser: reads the Velocity subset the project's SQL and mail
// templates use into a tree. References: $name, ${name}, $!name, $a.B.C, $a.M(args), $a[i].
// Directives: #if/#elseif/#else/#end, #foreach($x in ...), #set($x = ...), ## and #* *# comments;
// #{else}/#{end} braces are allowed. Anything else (#temp, a lone $) stays text as written.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NVelocity.Runtime
{
    internal abstract class Node { }

    internal sealed class TextNode : Node
    {
        public string Text;
    }

    internal sealed class ReferenceNode : Node
    {
        public Reference Reference;
    }

    internal sealed class IfNode : Node
    {
        public readonly List<KeyValuePair<Expr, List<Node>>> Branches = new List<KeyValuePair<Expr, List<Node>>>();
        public List<Node> Else;
    }

    internal sealed class ForeachNode : Node
    {
        public string Variable;
        public Expr Items;
        public List<Node> Body;
    }

    internal sealed class SetNode : Node
    {
        public string Variable;
        public Expr Value;
    }

    /// <summary>$root followed by properties, method calls or indexes; Source is the text as written.</summary>
    internal sealed class Reference
    {
        public string Source;
        public bool Quiet;
        public string Root;
        public readonly List<Member> Members = new List<Member>();
    }

    internal sealed class Member
    {
        public string Name;
        /// <summary>Null for a property; the arguments for a method call.</summary>
        public List<Expr> Arguments;
        /// <summary>Set for $a[index].</summary>
        public Expr Index;
    }

    internal abstract class Expr { }

    internal sealed class LiteralExpr : Expr
    {
        public object Value;
    }

    /// <summary>A double-quoted string: rendered as a template of its own.</summary>
    internal sealed class InterpolatedExpr : Expr
    {
        public List<Node> Nodes;
    }

    internal sealed class ReferenceExpr : Expr
    {
        public Reference Reference;
    }

    internal sealed class ListExpr : Expr
    {
        public List<Expr> Items;
    }

    internal sealed class RangeExpr : Expr
    {
        public Expr From;
        public Expr To;
    }

    internal sealed class UnaryExpr : Expr
    {
        public string Op;
        public Expr Operand;
    }

    internal sealed class BinaryExpr : Expr
    {
        public string Op;
        public Expr Left;
        public Expr Right;
    }

    internal sealed class TemplateParser
    {
        private readonly string _s;
        private readonly string _logTag;
        private int _pos;

        public TemplateParser(string template, string logTag)
        {
            _s = template;
            _logTag = logTag;
        }

        public List<Node> Parse()
        {
            var nodes = ParseBlock(out var end);
            if (end != null) throw Error("#" + end + " without #if or #foreach");
            return nodes;
        }

        /// <summary>
        /// Reads nodes up to #end, #else or #elseif (returned in terminator, with the condition of
        /// #elseif in _pendingCondition) or to the end of the template (terminator null).
        /// </summary>
        private List<Node> ParseBlock(out string terminator)
        {
            var nodes = new List<Node>();
            var text = new StringBuilder();
            terminator = null;
            while (_pos < _s.Length)
            {
                var c = _s[_pos];
                if (c == '#')
                {
                    var start = _pos;
                    if (At("##"))
                    {
                        var lineStart = StartsLine(start);
                        var eol = _s.IndexOf('\n', _pos);
                        _pos = eol < 0 ? _s.Length : eol + 1;
                        if (lineStart) TrimIndent(text);
                        continue;
                    }
                    if (At("#*"))
                    {
                        var close = _s.IndexOf("*#", _pos + 2, StringComparison.Ordinal);
                        if (close < 0) throw Error("#* without *#");
                        var lineStart = StartsLine(start);
                        _pos = close + 2;
                        GobbleLine(lineStart, text);
                        continue;
                    }
                    var name = ReadDirectiveName();
                    if (name == null)
                    {
                        text.Append(c);
                        _pos++;
                        continue;
                    }
                    var ownLine = StartsLine(start);
                    switch (name)
                    {
                        case "end":
                        case "else":
                            GobbleLine(ownLine, text);
                            Flush(text, nodes);
                            terminator = name;
                            return nodes;
                        case "elseif":
                            _pendingCondition = ParseParenthesizedCondition();
                            GobbleLine(ownLine, text);
                            Flush(text, nodes);
                            terminator = name;
                            return nodes;
                        case "if":
                        {
                            var condition = ParseParenthesizedCondition();
                            GobbleLine(ownLine, text);
                            Flush(text, nodes);
                            nodes.Add(ParseIf(condition));
                            break;
                        }
                        case "foreach":
                        {
                            var node = ParseForeachHead();
                            GobbleLine(ownLine, text);
                            Flush(text, nodes);
                            node.Body = ParseBlock(out var end);
                            if (end != "end") throw Error("#foreach without #end");
                            nodes.Add(node);
                            break;
                        }
                        case "set":
                        {
                            var node = ParseSet();
                            GobbleLine(ownLine, text);
                            Flush(text, nodes);
                            nodes.Add(node);
                            break;
                        }
                        // Velocity directives such as #macro, #parse and #include also end up
                        // here, so this stub prints them as text where NVelocity would carry them
                        // out.
                        default:
                            // Not a directive of this subset: the text stays as written.
                            _pos = start;
                            text.Append(c);
                            _pos++;
                            break;
                    }
                    continue;
                }
                // A backslash before $ stays in the text, and the reference after it is still
                // read, unlike NVelocity, where \$name escapes the reference.
                if (c == '$')
                {
                    var reference = TryParseReference();
                    if (reference != null)
                    {
                        Flush(text, nodes);
                        nodes.Add(new ReferenceNode { Reference = reference });
                        continue;
                    }
                    text.Append(c);
                    _pos++;
                    continue;
                }
                text.Append(c);
                _pos++;
            }
            Flush(text, nodes);
            return nodes;
        }

        private Expr _pendingCondition;

        private IfNode ParseIf(Expr condition)
        {
            var node = new IfNode();
            while (true)
            {
                var body = ParseBlock(out var end);
                node.Branches.Add(new KeyValuePair<Expr, List<Node>>(condition, body));
                if (end == "end") return node;
                if (end == "elseif")
                {
                    condition = _pendingCondition;
                    continue;
                }
                if (end == "else")
                {
                    node.Else = ParseBlock(out end);
                    if (end != "end") throw Error("#else without #end");
                    return node;
                }
                throw Error("#if without #end");
            }
        }

        private ForeachNode ParseForeachHead()
        {
            ExpectOpenParen("#foreach");
            SkipSpace();
            var variable = TryParseReference();
            if (variable == null || variable.Members.Count > 0) throw Error("#foreach needs a $variable");
            SkipSpace();
            if (!AtWord("in")) throw Error("#foreach needs 'in'");
            _pos += 2;
            var items = ParseExpression();
            Expect(')');
            return new ForeachNode { Variable = variable.Root, Items = items };
        }

        private SetNode ParseSet()
        {
            ExpectOpenParen("#set");
            SkipSpace();
            var variable = TryParseReference();
            if (variable == null || variable.Members.Count > 0) throw Error("#set needs a $variable");
            SkipSpace();
            Expect('=');
            var value = ParseExpression();
            Expect(')');
            return new SetNode { Variable = variable.Root, Value = value };
        }

        private Expr ParseParenthesizedCondition()
        {
            ExpectOpenParen("#if");
            var condition = ParseExpression();
            Expect(')');
            return condition;
        }

        private void ExpectOpenParen(string directive)
        {
            while (_pos < _s.Length && char.IsWhiteSpace(_s[_pos])) _pos++;
            if (_pos >= _s.Length || _s[_pos] != '(') throw Error(directive + " needs '('");
            _pos++;
        }

        /// <summary>Reads #name or #{name} and returns the name, or null (position unchanged).</summary>
        private string ReadDirectiveName()
        {
            var p = _pos + 1;
            var braced = p < _s.Length && _s[p] == '{';
            if (braced) p++;
            var start = p;
            while (p < _s.Length && char.IsLetter(_s[p])) p++;
            if (p == start) return null;
            var name = _s.Substring(start, p - start);
            if (braced)
            {
                if (p >= _s.Length || _s[p] != '}') return null;
                p++;
            }
            _pos = p;
            return name;
        }

        /// <summary>True when only spaces or tabs stand between the line start and position.</summary>
        private bool StartsLine(int position)
        {
            for (var i = position - 1; i >= 0; i--)
            {
                if (_s[i] == '\n') return true;
                if (_s[i] != ' ' && _s[i] != '\t') return false;
            }
            return true;
        }

        /// <summary>
        /// A directive alone on its line leaves no trace: its indentation and the rest of the line
        /// up to and including the line break are dropped.
        /// </summary>
        private void GobbleLine(bool startsLine, StringBuilder text)
        {
            if (!startsLine) return;
            var p = _pos;
            while (p < _s.Length && (_s[p] == ' ' || _s[p] == '\t' || _s[p] == '\r')) p++;
            if (p < _s.Length && _s[p] != '\n') return;
            _pos = p < _s.Length ? p + 1 : p;
            TrimIndent(text);
        }

        private static void TrimIndent(StringBuilder text)
        {
            var n = text.Length;
            while (n > 0 && (text[n - 1] == ' ' || text[n - 1] == '\t')) n--;
            text.Length = n;
        }

        private static void Flush(StringBuilder text, List<Node> nodes)
        {
            if (text.Length == 0) return;
            nodes.Add(new TextNode { Text = text.ToString() });
            text.Clear();
        }

        #region References

        private static bool IsIdentStart(char c) => char.IsLetter(c) || c == '_';

        private static bool IsIdentPart(char c) => char.IsLetterOrDigit(c) || c == '_';

        private string ReadIdent(ref int p)
        {
            var start = p;
            while (p < _s.Length && IsIdentPart(_s[p])) p++;
            return _s.Substring(start, p - start);
        }

        /// <summary>Reads a reference at '$', or returns null with the position unchanged.</summary>
        private Reference TryParseReference()
        {
            var start = _pos;
            var p = _pos + 1;
            var reference = new Reference();
            if (p < _s.Length && _s[p] == '!')
            {
                reference.Quiet = true;
                p++;
            }
            var braced = p < _s.Length && _s[p] == '{';
            if (braced) p++;
            if (p >= _s.Length || !IsIdentStart(_s[p])) return null;
            reference.Root = ReadIdent(ref p);
            while (p < _s.Length)
            {
                if (_s[p] == '.' && p + 1 < _s.Length && IsIdentStart(_s[p + 1]))
                {
                    var q = p + 1;
                    var member = new Member { Name = ReadIdent(ref q) };
                    if (q < _s.Length && _s[q] == '(')
                    {
                        _pos = q + 1;
                        try
                        {
                            member.Arguments = ParseArguments(')');
                        }
                        catch (FormatException)
                        {
                            // Text such as "$name.Method(" with no argument list stays text.
                            break;
                        }
                        q = _pos;
                    }
                    reference.Members.Add(member);
                    p = q;
                    continue;
                }
                if (_s[p] == '[')
                {
                    _pos = p + 1;
                    try
                    {
                        var index = ParseExpression();
                        Expect(']');
                        reference.Members.Add(new Member { Index = index });
                        p = _pos;
                        continue;
                    }
                    catch (FormatException)
                    {
                        break;
                    }
                }
                break;
            }
            if (braced)
            {
                if (p >= _s.Length || _s[p] != '}')
                {
                    _pos = start;
                    return null;
                }
                p++;
            }
            _pos = p;
            reference.Source = _s.Substring(start, p - start);
            return reference;
        }

        private List<Expr> ParseArguments(char close)
        {
            var args = new List<Expr>();
            SkipSpace();
            if (_pos < _s.Length && _s[_pos] == close)
            {
                _pos++;
                return args;
            }
            while (true)
            {
                args.Add(ParseExpression());
                SkipSpace();
                if (_pos < _s.Length && _s[_pos] == ',')
                {
                    _pos++;
                    continue;
                }
                Expect(close);
                return args;
            }
        }

        #endregion

        #region Expressions

        private Expr ParseExpression() => ParseOr();

        private Expr ParseOr()
        {
            var left = ParseAnd();
            while (TryOperator("||", "or")) left = new BinaryExpr { Op = "||", Left = left, Right = ParseAnd() };
            return left;
        }

        private Expr ParseAnd()
        {
            var left = ParseEquality();
            while (TryOperator("&&", "and")) left = new BinaryExpr { Op = "&&", Left = left, Right = ParseEquality() };
            return left;
        }

        private Expr ParseEquality()
        {
            var left = ParseRelational();
            while (true)
            {
                if (TryOperator("==", "eq")) left = new BinaryExpr { Op = "==", Left = left, Right = ParseRelational() };
                else if (TryOperator("!=", "ne")) left = new BinaryExpr { Op = "!=", Left = left, Right = ParseRelational() };
                else return left;
            }
        }

        private Expr ParseRelational()
        {
            var left = ParseAdditive();
            while (true)
            {
                string op;
                if (TryOperator("<=", "le")) op = "<=";
                else if (TryOperator(">=", "ge")) op = ">=";
                else if (TryOperator("<", "lt")) op = "<";
                else if (TryOperator(">", "gt")) op = ">";
                else return left;
                left = new BinaryExpr { Op = op, Left = left, Right = ParseAdditive() };
            }
        }

        private Expr ParseAdditive()
        {
            var left = ParseMultiplicative();
            while (true)
            {
                SkipSpace();
                if (_pos >= _s.Length || (_s[_pos] != '+' && _s[_pos] != '-')) return left;
                var op = _s[_pos++].ToString();
                left = new BinaryExpr { Op = op, Left = left, Right = ParseMultiplicative() };
            }
        }

        private Expr ParseMultiplicative()
        {
            var left = ParseUnary();
            while (true)
            {
                SkipSpace();
                if (_pos >= _s.Length || (_s[_pos] != '*' && _s[_pos] != '/' && _s[_pos] != '%')) return left;
                var op = _s[_pos++].ToString();
                left = new BinaryExpr { Op = op, Left = left, Right = ParseUnary() };
            }
        }

        private Expr ParseUnary()
        {
            SkipSpace();
            if (_pos < _s.Length && _s[_pos] == '!' && !At("!=")) { _pos++; return new UnaryExpr { Op = "!", Operand = ParseUnary() }; }
            if (AtWord("not")) { _pos += 3; return new UnaryExpr { Op = "!", Operand = ParseUnary() }; }
            if (_pos < _s.Length && _s[_pos] == '-' && !(_pos + 1 < _s.Length && char.IsDigit(_s[_pos + 1])))
            {
                _pos++;
                return new UnaryExpr { Op = "-", Operand = ParseUnary() };
            }
            return ParsePrimary();
        }

        private Expr ParsePrimary()
        {
            SkipSpace();
            if (_pos >= _s.Length) throw Error("expression expected");
            var c = _s[_pos];
            if (c == '(')
            {
                _pos++;
                var inner = ParseExpression();
                Expect(')');
                return inner;
            }
            if (c == '$')
            {
                var reference = TryParseReference();
                if (reference == null) throw Error("reference expected");
                return new ReferenceExpr { Reference = reference };
            }
            if (c == '"' || c == '\'') return ParseString(c);
            if (char.IsDigit(c) || c == '-') return new LiteralExpr { Value = ParseNumber() };
            if (c == '[')
            {
                _pos++;
                SkipSpace();
                if (_pos < _s.Length && _s[_pos] == ']')
                {
                    _pos++;
                    return new ListExpr { Items = new List<Expr>() };
                }
                var first = ParseExpression();
                SkipSpace();
                if (At(".."))
                {
                    _pos += 2;
                    var to = ParseExpression();
                    Expect(']');
                    return new RangeExpr { From = first, To = to };
                }
                var items = new List<Expr> { first };
                SkipSpace();
                if (_pos < _s.Length && _s[_pos] == ',')
                {
                    _pos++;
                    items.AddRange(ParseArguments(']'));
                }
                else
                {
                    Expect(']');
                }
                return new ListExpr { Items = items };
            }
            if (IsIdentStart(c))
            {
                var p = _pos;
                var word = ReadIdent(ref p);
                object value;
                if (word.Equals("true", StringComparison.OrdinalIgnoreCase)) value = true;
                else if (word.Equals("false", StringComparison.OrdinalIgnoreCase)) value = false;
                else if (word == "null") value = null;
                else throw Error("unknown word '" + word + "'");
                _pos = p;
                return new LiteralExpr { Value = value };
            }
            throw Error("unexpected '" + c + "'");
        }

        private Expr ParseString(char quote)
        {
            var sb = new StringBuilder();
            _pos++;
            while (true)
            {
                if (_pos >= _s.Length) throw Error("string without end");
                var c = _s[_pos++];
                if (c == quote)
                {
                    // A doubled quote stands for the quote itself.
                    if (_pos < _s.Length && _s[_pos] == quote) { sb.Append(quote); _pos++; continue; }
                    break;
                }
                if (c == '\\' && _pos < _s.Length && _s[_pos] == quote) { sb.Append(quote); _pos++; continue; }
                sb.Append(c);
            }
            var text = sb.ToString();
            if (quote == '"' && (text.IndexOf('$') >= 0 || text.IndexOf('#') >= 0))
                return new InterpolatedExpr { Nodes = new TemplateParser(text, _logTag).Parse() };
            return new LiteralExpr { Value = text };
        }

        private object ParseNumber()
        {
            var start = _pos;
            if (_s[_pos] == '-') _pos++;
            while (_pos < _s.Length && char.IsDigit(_s[_pos])) _pos++;
            var isDecimal = _pos + 1 < _s.Length && _s[_pos] == '.' && char.IsDigit(_s[_pos + 1]);
            if (isDecimal)
            {
                _pos++;
                while (_pos < _s.Length && char.IsDigit(_s[_pos])) _pos++;
            }
            var text = _s.Substring(start, _pos - start);
            if (text == "-") throw Error("number expected");
            if (isDecimal) return double.Parse(text, CultureInfo.InvariantCulture);
            if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var i)) return i;
            return long.Parse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        }

        /// <summary>Takes the symbol or the word form of an operator (e.g. "&amp;&amp;" or "and").</summary>
        private bool TryOperator(string symbol, string word)
        {
            SkipSpace();
            if (At(symbol))
            {
                // "<" must not take the first character of "<=" and so on.
                if (symbol.Length == 1 && _pos + 1 < _s.Length && _s[_pos + 1] == '=') return false;
                _pos += symbol.Length;
                return true;
            }
            if (AtWord(word))
            {
                _pos += word.Length;
                return true;
            }
            return false;
        }

        private bool AtWord(string word)
        {
            if (string.CompareOrdinal(_s, _pos, word, 0, word.Length) != 0) return false;
            var end = _pos + word.Length;
            return end >= _s.Length || !IsIdentPart(_s[end]);
        }

        #endregion

        private bool At(string text) => string.CompareOrdinal(_s, _pos, text, 0, text.Length) == 0;

        private void SkipSpace()
        {
            while (_pos < _s.Length && char.IsWhiteSpace(_s[_pos])) _pos++;
        }

        private void Expect(char c)
        {
            SkipSpace();
            if (_pos >= _s.Length || _s[_pos] != c) throw Error("'" + c + "' expected");
            _pos++;
        }

        /// <summary>
        /// This stub reports every syntax error as a FormatException that carries the tag and the
        /// line; NVelocity raises ParseErrorException instead, so a handler written for one does
        /// not catch the other.
        /// </summary>
        private FormatException Error(string message)
        {
            var line = 1;
            for (var i = 0; i < _pos && i < _s.Length; i++)
                if (_s[i] == '\n') line++;
            return new FormatException($"Velocity template '{_logTag}', line {line}: {message}");
        }
    }
}
