/*
 * Enumerates internal token kinds, from tag delimiters and names to text, comments and EOF.
 */
namespace Garsatra.Alert.HtmlConverter
{
    internal enum HtmlTokenType
    {
        OpeningTagStart,
        ClosingTagStart,
        TagEnd,
        EmptyTagEnd,
        EqualSign,
        Name,
        Atom,
        Text,
        Comment,
        EOF,
    }
}
