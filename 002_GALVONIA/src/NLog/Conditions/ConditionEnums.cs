/*
 * Enumerates relational operators and the token kinds of a condition expression tokenizer.
 */
namespace NLog.Conditions {
    internal enum ConditionRelationalOperator : int {
        Equal = 0,
        NotEqual = 1,
        Less = 2,
        Greater = 3,
        LessOrEqual = 4,
        GreaterOrEqual = 5,
    }
    internal enum ConditionTokenType : int {
        EOF = 0,
        BOF = 1,
        Number = 2,
        String = 3,
        Keyword = 4,
        Whitespace = 5,
        /// <summary>
        /// FirstPunct 6 and LastPunct 20 enclose the punctuation kinds 7 to 19, so a kind t with
        /// FirstPunct &lt; t &lt; LastPunct is punctuation.
        /// </summary>
        FirstPunct = 6,
        LT = 7,
        GT = 8,
        LE = 9,
        GE = 10,
        EQ = 11,
        NE = 12,
        LeftParen = 13,
        RightParen = 14,
        Dot = 15,
        Comma = 16,
        Not = 17,
        And = 18,
        Or = 19,
        LastPunct = 20,
        Invalid = 21,
    }
}
