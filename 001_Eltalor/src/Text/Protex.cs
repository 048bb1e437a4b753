/*
 * Compiles a small wildcard pattern language into a node array and matches byte input against it,
 * recording the consumed bytes and capture groups. The constructor strips spaces, appends a '\0'
 * terminator and parses recursively: ParsePattern hands '(a|b)' to ParseAlternatives, '[...]' or
 * '[name:...]' to ParseGroup, and everything else to ParseQuantifier. ParseQuantifier handles
 * literals, '?', '#', '_', '*', backslash escapes and '{m,n}' counts. Match resets the captures
 * and runs InternalMatch, which advances a node pointer one input byte at a time and recurses for
 * groups and alternatives. Runs and ranged counts end when the next literal byte appears. Capture
 * lists are created during parsing and refilled by each Match, so the indexers show only the last
 * match.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Eltalor.Text
{
    /// <summary>
    /// Match state lives in instance fields (cgroup, ingroup, the capture lists), so an instance
    /// runs one match at a time and results are read after Match returns.
    /// </summary>
    public class Protex
    {
        #region members

        /// <summary>
        /// Bytes accepted by a '#' node; ParseNumber also reads limit digits from this set.
        /// </summary>
        private const string NUMBER = "0123456789";
        /// <summary>
        /// Characters that are not literals unless escaped. They also end a group name, and none
        /// may directly follow '*' or a ranged count.
        /// </summary>
        private const string RESERVED = "*?#_${}[],:";
        /// <summary>
        /// Bytes accepted by a '_' node. Pattern spaces are removed before parsing, so a literal
        /// space in the pattern never reaches the parser.
        /// </summary>
        private const string WHITESPACE = " \r\n\t";

        /// <summary>
        /// The pattern without spaces and with a '\0' sentinel that stops every parse loop at the
        /// end.
        /// </summary>
        private string pattern = "";
        private Node[] root;
        /// <summary>
        /// Named groups map to the same list object that sits in groups, so filling one fills both.
        /// </summary>
        private Dictionary<string, List<byte>> groupByName = new Dictionary<string, List<byte>>();
        /// <summary>
        /// Indexed in the order ParseGroup registers groups, which matches the order Group nodes
        /// are met while matching.
        /// </summary>
        private List<List<byte>> groups = new List<List<byte>>();
        /// <summary>
        /// Receives each input byte visited by a non-Group node during the current match, including
        /// bytes later rolled back by Alt.
        /// </summary>
        private List<byte> matchData = new List<byte>();

        /// <summary>
        /// Index of the group entered last; -1 until the first Group node is reached.
        /// </summary>
        private Int32 cgroup = 0;
        /// <summary>
        /// True only while a group body is being matched, so bytes outside groups reach matchData
        /// only.
        /// </summary>
        private Boolean ingroup = false;

        private enum NodeType
        {
            Exact,
            Single,
            Number,
            Whitespace,
            Star,
            Span,
            Group,
            Alt,
            EON,
        }

        private enum MatchState
        {
            Finished,
            Exact,
            Single,
            Star,
            Span,
        };

        #endregion

        /// <summary>
        /// One parsed element. Which properties matter depends on Type: Char for Exact, Min and Max
        /// as text limits for Span, Name and the single body in Paths[0] for Group, and one node
        /// array per branch in Paths for Alt.
        /// </summary>
        private class Node
        {
            public Node(NodeType type)
            {
                Type = type;
                Min = "";
                Max = "";
                Char = '\0';
                Name = "";
                Base = "";
                Child = null;
                Paths = null;
            }

            public NodeType Type { get; set; }

            public String Min { get; set; }

            public String Max { get; set; }

            public char Char { get; set; }

            public String Name { get; set; }

            public String Base { get; set; }

            public Node Child { get; set; }

            public Node[][] Paths { get; set; }

            /// <summary>
            /// An Exact 'A' prints as "Exact: A", a {2,4} Span as "Span: 2, 4", and an Alt with
            /// three branches as "Alt: 3".
            /// </summary>
            public override string ToString()
            {
                string o = Type.ToString();

                switch (Type)
                {
                    case NodeType.Exact:
                        o += ": " + Char;
                        break;
                    case NodeType.Span:
                        o += ": " + Min + ", " + Max;
                        break;
                    case NodeType.Group:
                        o += ": " + Name + ", " + Base;
                        break;
                    case NodeType.Alt:
                        o += ": " + Paths.Length;
                        break;
                }

                return o;
            }
        }

        public Protex(string pattern)
        {
            // The '\0' terminator is the top-level delimiter ParsePattern stops on, and it ends
            // number and keyword scans at the end of the text.
            this.pattern = (pattern + '\0').Replace(" ", "");

            // Parsing also registers the capture lists, so the groups exist before any Match call.
            root = CreateTree();
        }

        /// <summary>
        /// ToArray returns a copy, so callers cannot change the recorded bytes.
        /// </summary>
        public byte[] MatchData
        {
            get { return matchData.ToArray(); }
        }

        /// <summary>
        /// Groups are numbered from 0 in pattern order, named or not; an index past the last group
        /// throws.
        /// </summary>
        public byte[] this[int index]
        {
            get { return groups[index].ToArray(); }
        }

        /// <summary>
        /// Only groups written as [name:...] are found here; an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public byte[] this[string value]
        {
            get { return groupByName[value].ToArray(); }
        }

        /// <summary>
        /// Clears captures because ParseGroup appends a fresh list for each group it parses.
        /// </summary>
        private Node[] CreateTree()
        {
            int index = 0;
            matchData.Clear();
            groups.Clear();
            groupByName.Clear();

            Node[] root = ParsePattern(ref index, "\0");

            return root.ToArray();
        }

        protected int SubstInt(string num)
        {
            // "$n" and "$(name)" take the decimal number captured by that group in the current
            // match. An empty limit, as in {$n,}, has no top. Otherwise the text must be a decimal
            // number or int.Parse throws.
            if (num == "")
                return int.MaxValue;
            // For "$(id)", Substring(2, Length - 3) drops "$(" and ")" and leaves "id".
            if (num[0] == '$')
                num = (num[1] == '(' ? groupByName[num.Substring(2, num.Length - 3)] : groups[int.Parse(num.Substring(1))]).ToAscii();
            return int.Parse(num);
        }

        /// <summary>
        /// matchData always receives the byte; the current group receives it only inside a group
        /// body.
        /// </summary>
        private void AddToGroups(byte ch)
        {
            matchData.Add(ch);
            if (cgroup >= 0 && ingroup)
                groups[cgroup].Add(ch);
        }

        public Boolean Match(byte[] input, Boolean toEnd)
        {
            int index = 0;

            // The lists are emptied, not replaced, because groupByName holds the same objects.
            foreach (List<byte> group in groups)
            {
                group.Clear();
            }

            matchData.Clear();

            // Starting at -1 lets the first Group node bring cgroup to 0, in step with the
            // parse-time numbering.
            cgroup = -1;

            Boolean eon;
            Boolean ret = InternalMatch(root, input, input.Length, ref index, out eon);

            // With toEnd, both the input and the pattern must be used up. Without it, a finished
            // pattern is enough, so "EXACT" matches "EXACTER" as a prefix but fails when toEnd is
            // true. "EXA" fails either way because the pattern is not finished.
            if (toEnd)
            {
                return ret ? eon : false;
            }
            else
            {
                return eon;
            }
        }

        public Boolean Match(byte[] input)
        {
            return Match(input, true);
        }

        /// <summary>
        /// Converts the string with ToBytesAscii and requires a full match.
        /// </summary>
        public Boolean Match(String input)
        {
            return Match(input.ToBytesAscii(), true);
        }
        
        public Boolean Match(String input, Boolean toEnd)
        {
            return Match(input.ToBytesAscii(), toEnd);
        }

        /// <summary>
        /// Matches nodes from input position start. The return value says whether index reached
        /// input.Length; eon says that every node was satisfied. On return, start holds the
        /// position of the last byte consumed, so a caller that recursed for a Group or Alt
        /// continues at the next byte after its own index++. Only Alt ever goes back in the input,
        /// to retry a branch. On empty input the loop never runs, so only a pattern that is a lone
        /// '*' or an end-reaching Span sets eon.
        /// </summary>
        private bool InternalMatch(Node[] nodes, byte[] input, int length, ref int start, out bool eon)
        {
            int index = 0;
            int nptr = 0;
            bool ret = false;

            int paren = -1;
            int rep = -1;
            int low = 0;
            int high = 0;

            eon = false;
            index = start;

            while (index < length)
            {
                // A Group's bytes are recorded by the recursive call on its body, so recording
                // them here would count them twice.
                if (nodes[nptr].Type != NodeType.Group)
                {
                    AddToGroups(input[index]);
                }
                switch (nodes[nptr].Type)
                {
                    case NodeType.Exact:
                        if (input[index] == nodes[nptr].Char)
                            nptr++;
                        else
                            return false;
                        break;
                    case NodeType.Single:
                        nptr++;
                        break;
                    case NodeType.Whitespace:
                        // The byte is widened to char so it can be looked up in the character set.
                        if (!WHITESPACE.Contains(new char[] { (char)input[index] }))
                            return false;
                        nptr++;
                        break;
                    case NodeType.Number:
                        if (!NUMBER.Contains(new char[] { (char)input[index] }))
                            return false;
                        nptr++;
                        break;
                    case NodeType.Star:
                        // The Star ends on the first byte equal to the following Exact's Char and
                        // skips both nodes, because that byte also satisfies the literal. For
                        // example, "*AN" on "12AN" takes 1 and 2, then A ends the Star, and N
                        // completes the pattern.
                        if (nptr < nodes.Length - 1 && input[index] == nodes[nptr + 1].Char)
                            nptr += 2;
                        break;
                    case NodeType.Span:
                        // paren records which Span already loaded its limits, so they are read
                        // once when the node is entered. A '$' limit reads a group captured
                        // earlier in this match: "[#]{$0}" on "3ABC" captures 3, and the Span then
                        // takes exactly three bytes.
                        if (paren != nptr)
                        {
                            rep = 0;
                            low = SubstInt(nodes[nptr].Min);
                            high = SubstInt(nodes[nptr].Max);
                            paren = nptr;
                        }
                        // rep counts bytes taken by this Span. Below low, every byte is taken
                        // unconditionally. At high the node ends, also when low equals high as in
                        // a {$n} substitution. In between, it ends early when the next Exact
                        // character is seen. For example, {2,4} followed by 'X' on "ABX" takes A
                        // and B and then ends on X.
                        if (rep++ >= low || rep == high)
                        {
                            if (rep == high)
                            {
                                nptr++;
                            }
                            else if (nptr < nodes.Length - 1 && input[index] == nodes[nptr + 1].Char)
                            {
                                nptr += 2;
                            }
                        }
                        break;
                    case NodeType.Group:
                        // Each Group node met advances to the next capture list, in pattern order.
                        cgroup++;
                        ingroup = true;
                        // ret receives the body's eon, so the group succeeds when its nodes are
                        // all satisfied; the body's own return value is not used. index comes back
                        // as the body's last byte.
                        InternalMatch(nodes[nptr].Paths[0], input, input.Length, ref index, out ret);
                        ingroup = false;
                        if (ret)
                            nptr++;
                        else
                            return false;
                        break;
                    case NodeType.Alt:
                        {
                            Int32 i;
                            Node[][] paths = nodes[nptr].Paths;
                            // Saves the input position and capture lengths so that a failed branch
                            // can be undone before the next one is tried.
                            Int32 altStart = index;
                            Int32 count = matchData.Count;
                            Int32 groupCount = cgroup >= 0 ? groups[cgroup].Count : 0;
                            for (i = 0; i < paths.Length; i++)
                            {
                                InternalMatch(paths[i], input, input.Length, ref index, out ret);
                                if (ret)
                                {
                                    nptr++;
                                    break;
                                }
                                // Rewinds the input and trims bytes the failed branch added, so
                                // each branch starts from the same state.
                                index = altStart;
                                matchData.RemoveRange(count, matchData.Count - count);
                                if (cgroup >= 0)
                                {
                                    groups[cgroup].RemoveRange(groupCount, groups[cgroup].Count - groupCount);
                                }
                            }
                            // No branch succeeded; an Alt with no branches, as from "(|)", always
                            // ends here.
                            if (i == paths.Length)
                            {
                                return false;
                            }
                            break;
                        }
                }

                // Lets a recursive caller resume right after the last byte this level consumed.
                start = index;
                index++;
                // Pattern exhausted: any remaining input stays unconsumed, which gives a prefix
                // match with a false return.
                if (nptr >= nodes.Length)
                {
                    eon = true;
                    break;
                }
            }

            Node lastNode = nodes[nodes.Length - 1];
            // Input ran out while a trailing Star was active. It may take zero bytes, so the
            // pattern still counts as finished.
            if (lastNode.Type == NodeType.Star && nptr == nodes.Length - 1)
            {
                eon = true;
            }

            // A trailing Span counts as finished once it has taken at least its minimum, e.g.
            // {2,4} on "AN".
            if (lastNode.Type == NodeType.Span && nptr == nodes.Length - 1 && rep >= low)
            {
                eon = true;
            }

            // True only when the whole input was consumed, regardless of eon.
            return index >= input.Length;
        }

        /// <summary>
        /// Reads consecutive digits from index and returns "" when there are none.
        /// </summary>
        private String ParseNumber(ref int index)
        {
            List<char> chars = new List<char>();
            while (NUMBER.Contains(new char[] { pattern[index] }))
            {
                chars.Add(pattern[index]);
                index++;
            }

            return chars.ToArray().ToStr();
        }

        /// <summary>
        /// Reads up to the first delimiter character and leaves index on it; reaching the '\0'
        /// terminator first throws.
        /// </summary>
        private String ParseKeyword(ref int index, string delimiters)
        {
            List<char> chars = new List<char>();

            while (!delimiters.Contains(new char[] { pattern[index] }))
            {
                if (pattern[index] == '\0')
                {
                    throw new Exception("Unexpected end of keyword.");
                }
                chars.Add(pattern[index]);
                index++;
            }

            return chars.ToArray().ToStr();
        }

        /// <summary>
        /// Called with index on '$'. It accepts "$(name)" or "$n" and returns that same text for
        /// SubstInt to resolve while matching.
        /// </summary>
        private String ParseSubstitution(ref int index)
        {
            index++;
            if (pattern[index] == '(')
            {
                index++;
                string str = ParseKeyword(ref index, ")");
                // A name is registered only after its group is fully parsed, so it must appear
                // before the substitution.
                if (!groupByName.ContainsKey(str))
                    throw new Exception("Group " + str + " not defined.");

                index++;
                // The substitution is kept as text; SubstInt reads the group when matching.
                return "$(" + str + ")";
            }
            else
            {
                // "$" with no digits gives int.Parse an empty string, which throws
                // FormatException.
                int grpId = int.Parse(ParseNumber(ref index));
                // grpId must name a group already registered.
                if (grpId > groups.Count - 1)
                    throw new Exception("Group " + grpId + " not defined.");

                return "$" + grpId;
            }
        }

        /// <summary>
        /// A limit is either a group substitution or a plain digit string; "" means the limit was
        /// left out.
        /// </summary>
        private String ParseLengthParam(ref int index)
        {
            String param = "";

            if (pattern[index] == '$')
            {
                param = ParseSubstitution(ref index);
            }
            else
            {
                param = ParseNumber(ref index);
            }

            return param;
        }

        /// <summary>
        /// Called with index on '{'. "{3}" gives Min = Max = "3", "{2,}" gives Max "", and "{2,4}"
        /// gives "2" and "4".
        /// </summary>
        private Node ParseLength(ref int index)
        {
            index++;

            String max = "";
            String min = ParseLengthParam(ref index);

            // A comma directly followed by '}' leaves max empty, meaning no upper limit.
            if (pattern[index] == ',')
            {
                index++;
                if (pattern[index] != '}')
                {
                    max = ParseLengthParam(ref index);
                }
            }
            else
            {
                // A single value fixes the count, so Min and Max are the same.
                max = min;
            }

            if (pattern[index] != '}')
            {
                throw new Exception("Expected '}' to close quantifier.");
            }

            index++;
            
            // {0,} becomes Star and {1} becomes Single. Every node keeps its text limits, which
            // ParseQuantifier reads.
            if (max == "" && min == "0")
            {
                return new Node(NodeType.Star) { Max = max, Min = min };
            }
            else if (max == "1" && min == "1")
            {
                return new Node(NodeType.Single) { Max = max, Min = min };
            }
            else
            {
                return new Node(NodeType.Span) { Max = max, Min = min };
            }
        }

        /// <summary>
        /// Decides whether a group is named by looking for an unescaped ':' before the first ']' or
        /// terminator. "name:{4}]" is named; "C\:x]" is not.
        /// </summary>
        private Boolean GroupLookAhead(int index)
        {
            int end = index;
            while (pattern[end] != ']' && pattern[end] != '\0')
            {
                if (pattern[end++] == ':')
                {
                    // end has already moved past the ':', so pattern[end - 2] is the character
                    // before it.
                    if (end > 0 && pattern[end - 2] != '\\')
                    {
                        return true;
                    }
                    if (end == 0)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called with index on '['. Parses the body up to ']' and returns a Group node with that
        /// body as its only path.
        /// </summary>
        private Node ParseGroup(ref int index)
        {
            Node[] sub;
            string name = "";
            index++;

            if (GroupLookAhead(index))
            {
                // The name runs to the first reserved character, which must be ':'; "[na?me:X]"
                // stops at '?' and throws.
                name = ParseKeyword(ref index, RESERVED);
                if (pattern[index] == ':')
                {
                    index++;
                    List<byte> capture = new List<byte>();
                    sub = ParsePattern(ref index, "]");
                    // Dictionary.Add throws ArgumentException when two groups share a name.
                    groups.Add(capture);
                    groupByName.Add(name, capture);
                }
                else
                {
                    throw new Exception("Expected ':' after name.");
                }
            }
            else
            {
                groups.Add(new List<byte>());
                sub = ParsePattern(ref index, "]");
            }

            // Checks the body and every branch of its alternatives, so "[(A|[B])]" is also
            // rejected.
            if (CheckForGroup(sub))
            {
                throw new Exception("Nested groups are not allowed.");
            }

            if (pattern[index] != ']')
            {
                throw new Exception("Expected ']' to close group.");
            }

            index++;

            return new Node(NodeType.Group) { Name = name, Paths = new Node[][] { sub }, Base = "" };
        }

        private Boolean CheckForGroup(Node[] nodes)
        {
            for (int i = 0; i < nodes.Length; i++)
            {
                if (nodes[i].Type == NodeType.Group)
                    return true;

                if (nodes[i].Type == NodeType.Alt)
                {
                    for (int j = 0; j < nodes[i].Paths.Length; j++)
                    {
                        if (CheckForGroup(nodes[i].Paths[j].ToArray()))
                            return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Called with index on '('. Branches are split on '|', and empty branches are dropped, so
        /// "(EXACT|)" has one path.
        /// </summary>
        private Node ParseAlternatives(ref int index)
        {
            List<Node> sub = new List<Node>();
            List<Node[]> alt = new List<Node[]>();

            index++;
            while (pattern[index] != ')')
            {
                if (pattern[index] == '|')
                {
                    index++;
                    if (sub.Count > 0)
                    {
                        alt.Add(sub.ToArray());
                        sub = new List<Node>();
                    }
                }
                else
                {
                    // ParsePattern stops on '|' or ')' and leaves it for this loop to handle.
                    sub.AddRange(ParsePattern(ref index, "|)"));
                }
            }
            if (sub.Count > 0)
            {
                alt.Add(sub.ToArray());
            }
            if (pattern[index] != ')')
            {
                throw new Exception("Expected ')' to close alternations.");
            }

            index++;
            return new Node(NodeType.Alt) { Paths = alt.ToArray() };
        }

        /// <summary>
        /// Parses one element at index. It returns an array because a fixed count such as {4}
        /// expands to several nodes.
        /// </summary>
        private Node[] ParseQuantifier(ref int index)
        {
            var res = new List<Node>();
            var c = pattern[index];
            switch (c)
            {
                case '*':
                    index++;
                    res.Add(new Node(NodeType.Star));
                    // A Star ends by comparing with the next node's Char, so that character must
                    // be a literal.
                    ValidateExact(index);
                    break;
                case '{':
                    var kind = ParseLength(ref index);
                    // Only ranged Spans end on a following literal; fixed counts stop by counting.
                    if (kind.Type == NodeType.Span && kind.Max != kind.Min)
                    {
                        ValidateExact(index);
                    }
                    // Fixed numeric counts become that many Single nodes ({4} gives four), and
                    // {2,} gives two Singles followed by a Star. {2,4}, {0,3}, {$0} and the Star
                    // made for {0,} are kept as one node.
                    if (kind.Min == kind.Max && kind.Min[0] != '$')
                    {
                        var times = int.Parse(kind.Min);
                        for (var i = 0; i < times; i++)
                        {
                            res.Add(new Node(NodeType.Single));
                        }
                    }
                    else if (kind.Min[0] != '0' && kind.Min[0] != '$' && kind.Max == "")
                    {
                        var times = int.Parse(kind.Min);
                        for (var i = 0; i < times; i++)
                        {
                            res.Add(new Node(NodeType.Single));
                        }
                        res.Add(new Node(NodeType.Star));
                    }
                    else
                    {
                        res.Add(kind);
                    }
                    break;
                case '?':
                    index++;
                    res.Add(new Node(NodeType.Single));
                    break;
                case '#':
                    index++;
                    res.Add(new Node(NodeType.Number));
                    break;
                case '_':
                    index++;
                    res.Add(new Node(NodeType.Whitespace));
                    break;
                case '\\':
                    index++;
                    // The character after a backslash is always literal, so "A\*N" matches "A*N".
                    res.Add(new Node(NodeType.Exact) { Char = pattern[index] });
                    index++;
                    break;
                default:
                    index++;
                    // Any other character is a literal unless it is reserved; an unescaped ',' or
                    // ':' here throws.
                    if (!RESERVED.Contains(new char[] { c }))
                    {
                        res.Add(new Node(NodeType.Exact) { Char = pattern[index - 1] });
                    }
                    else
                    {
                        throw new Exception("Unexpected literal '" + c + "'.");
                    }
                    break;
            }

            return res.ToArray();
        }

        /// <summary>
        /// index is the position just after the quantifier. A following reserved character such as
        /// "*?" throws, because the match could not end on a literal byte.
        /// </summary>
        private void ValidateExact(int index)
        {
            if (RESERVED.Contains(new char[] { pattern[index] }))
            {
                throw new Exception("Cannot lookahead on a non exact match.");
            }
        }

        /// <summary>
        /// Collects nodes until the current character is in delimiter: "\0" at the top level, "]"
        /// in a group, "|)" in alternatives.
        /// </summary>
        private Node[] ParsePattern(ref int index, string delimiter)
        {
            List<Node> exprs = new List<Node>();
            while(!delimiter.Contains(new char[] {pattern[index]}))
            {
                char ch = pattern[index];
                switch (ch)
                {
                    case '(':
                        exprs.Add(ParseAlternatives(ref index));
                        break;
                    case '[':
                        exprs.Add(ParseGroup(ref index));
                        break;
                    default:
                        exprs.AddRange(ParseQuantifier(ref index));
                        break;
                }
            }

            return exprs.ToArray();
        }

        /// <summary>
        /// Runs sample patterns through the constructor and Match. Results are discarded, so only
        /// exceptions show, and they are passed to Notice.Show.
        /// </summary>
        public static void Tests()
        {
            try
            {
                Protex p = new Protex("*C\\:Current\\:[{5}]\r");
                p.Match("E! ss C:Current:03 FC\r", false);
                p[0].ToAscii();
                p.Match("R:11111111-11111100-11100000 P:h\r", false);

                p = new Protex("EXACT");
                p.Match("EXACT");
                p.Match("EXA");
                p.Match("EXACTER");

                p = new Protex("????");
                p.Match("SOME");
                p.Match("SO");
                p.Match("SOMER");

                p = new Protex("A*N");
                p.Match("AN");
                p.Match("A1N");
                p.Match("A12N");
                p.Match("12N");
                p.Match("A12");

                p = new Protex("AN*");
                p.Match("AN");
                p.Match("AN1");
                p.Match("AN12");
                p.Match("AN123");
                p.Match("BM123");

                p = new Protex("*AN");
                p.Match("AN");
                p.Match("1AN");
                p.Match("12AN");
                p.Match("123AN");
                p.Match("123BM");

                p = new Protex("A\\*N");
                p.Match("A*N");

                p = new Protex("{4}");
                p.Match("1234");
                p.Match("12");
                p.Match("123456");

                p = new Protex("{2,}");
                p.Match("AN1234");
                p.Match("AN12");
                p.Match("AN");
                p.Match("A");

                p = new Protex("{2,4}");
                p.Match("AN12");
                p.Match("AN");
                p.Match("A");
                p.Match("AN123");
                p.Match("AN1234");

                p = new Protex("(EXACT|A??N)");
                p.Match("EXACT");
                p.Match("A12N");
                p.Match("NOTEX");

                p = new Protex("(EXACT|)");
                p.Match("EXACT");
                p.Match("A12N");
                p.Match("NOTEX");

                p = new Protex("(|A??N)");
                p.Match("EXACT");
                p.Match("A12N");
                p.Match("NOTEX");

                p = new Protex("(EXACT|A??N|B*M|{4})");
                p.Match("EXACT");
                p.Match("A12N");
                p.Match("B1234M");
                p.Match("1234");
                p.Match("EXA");
                p.Match("A12");
                p.Match("12345");

                p = new Protex("(EXACT|????)AN");
                p.Match("1234AN");
                
                p = new Protex("[A*N]");
                p.Match("A1234N");
                p.MatchData.ToAscii();
                p[0].ToAscii();

                p = new Protex("[A*N]-[????]");
                p.Match("A1234N9876");
                p.MatchData.ToAscii();
                p[0].ToAscii();
                p[1].ToAscii();

                p = new Protex("[name:{4}]");
                p.Match("1234");
                p[0].ToAscii();
                p["name"].ToAscii();
            }
            catch (Exception e)
            {
                Notice.Show(e);
            }
        }
    }
}
