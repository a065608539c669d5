namespace BrimerelValvovia.UIComponents.ParserHelpers
{
    internal enum HtmlTokenType
    {
        OpeningTagStart, // Example: <tag
        ClosingTagStart, // Example: </tag 
        TagEnd, // Example: >
        EmptyTagEnd, // Example: />
        EqualSign, // Example: =
        Name, // Properties or elements names
        Atom, // A Name without an = sign, like style or formid
        Text, // Example: inner text in the tag
        Comment, // Example: <!-- Comment -->
        /// <summary>
        /// Marks the end of input so a tokenizer can stop without a sentinel character.
        /// </summary>
        EOF
    }
}
