/*
 * Helpers for HTML fragments: regex passes that strip tags while sparing a few formatting tags,
 * turn styled spans into b/i tags, and rewrite named Greek entities as numeric ones. Alongside
 * them sit several Latin-to-Greek letter tables. RtfToHtm runs RTF through Rtf2Html and then makes
 * three passes over the output. The first turns text in Symbol-font spans into entities through
 * GreekChar, using GetTag and GetSpecChar to step over tags and entities. The second removes every
 * tag except sub and sup. The third drops literal 'ω' characters. The only shared state is two
 * static arrays filled once by the static constructor, and null input returns null in some methods
 * and throws in others.
 */
using System ; 
using System.Text ; 
using System.Text.RegularExpressions ; 
using System.Collections.Generic;
using System.Linq;

using RenriNor.RtfParser;
namespace RenriNor.Helper 
{ 
     /// <summary>
     /// Stateless apart from the two arrays below, so every method can be called in any order once
     /// the static constructor has run.
     /// </summary>
     public static class HTMLHelper {
          /// <summary>
          /// Numeric Greek entity strings followed by a few named ones ("&amp;amp;", "&amp;lt;",
          /// "&amp;gt;", "&amp;quot;", "&amp;nbsp;", "&amp;sect;", "&amp;brvbar;"). It is a public,
          /// writable array, so callers share and can change its contents.
          /// </summary>
          public static  string [ ] StringArray ;
          /// <summary>
          /// The named entities that ConvertStringNameHtmlToDecimalHtml replaces, in this order. A
          /// name missing from this array is never converted, even if
          /// ConvertCharNameHtmlToDecimalHtml has a case for it. Changing an element here changes
          /// that method for every caller.
          /// </summary>
          public static  string [ ] StringGreechtmlNamed ;
          /// <summary>
          /// Runs once, before the first use of the class, and assigns both arrays.
          /// </summary>
          static HTMLHelper() {
              string[] htmlstringArray = { "&#945;", "&#946;", "&#933;", "&#948;", "&#949;", "&#950;", "&#951;", "&#952;", "&#954;"
                            , "&#955;", "&#956;", "&#957;", "&#958;", "&#959;", "&#960;", "&#961;", "&#962;", "&#963;", "&#964;", "&#982;"
                            , "&#967;", "&#936;", "&#969;", "&#913;", "&#914;", "&#915;", "&#916;", "&#917;", "&#918;", "&#919;", "&#920;"
                            , "&#921;", "&#922;", "&#923;", "&#924;", "&#925;", "&#926;", "&#927;", "&#928;", "&#929;", "&#931;", "&#932;"
                            , "&#965;", "&#934;", "&#935;", "&#968;", "&#937;", "&amp;", "&lt;","&gt;",  "&quot;"
                            , "&nbsp;","&sect;","&brvbar;"};

              StringArray = htmlstringArray;



              string[] greekArray = { "&alpha;", "&beta;", "&delta;", "&epsilon;", "&zeta;", "&eta;", "&theta;", "&iota;", "&kappa;"
                            , "&lambda;", "&mu;", "&nu;", "&xi;", "&omicron;", "&pi;", "&rho;", "&sigmaf;", "&sigma;", "&tau;", "&upsilon;"
                            , "&piv;", "&omega;", "&#958;", "&psi;", "&Alpha;", "&Beta;", "&Gamma;", "&gamma;", "&Delta;", "&Epsilon;", "&Zeta;"
                            , "&Eta;", "&Theta;", "&Iota;", "&Kappa;", "&Lambda;", "&Mu;", "&Nu;", "&Xi;", "&Omicron;", "&Pi;", "&Rho;", "&Sigma;"
                            , "&Tau;", "&Upsilon;", "&Phi;", "&Chi;", "&Psi;", "&Omega;"
              };
              StringGreechtmlNamed = greekArray;
          }



          /// <summary>
          /// Returns null for null input. Bold tags keep their attributes, while sup, i and sub are
          /// reduced to their bare form afterwards.
          /// </summary>
          public static string StripTagsRegexWithoutSome(string source) {
              if(source != null) { 
                  // The lookaheads spare tags that begin like sup, sub or b, the i tag itself, and
                  // their closing forms. Every other tag is removed, together with literal <body>,
                  // </body> and each "&nbsp;". Singleline lets ".*?" run across line breaks inside a
                  // tag.
                  string result = Regex.Replace(source, @"<(?!.?sup.)+(?!./sup.)+(?!b)+(?!/b)+(?!i\b)+(?!/i\b)+(?!.?sub.)+(?!./sub.).*?>|<body>|</body>|&nbsp;", string.Empty, RegexOptions.Singleline);
                  // This runs after the removal pass, so only spared tags are left to rewrite. For
                  // example, "<sup style=\"x\">2</sup>" becomes "<sup>2</sup>".
                  result = Regex.Replace(result, "<sup[^>]*>", "<sup>", RegexOptions.Singleline);
                  result = Regex.Replace(result, "<i[^>]*>", "<i>", RegexOptions.Singleline);
                  result = Regex.Replace(result, "<sub[^>]*>", "<sub>", RegexOptions.Singleline);

                  return result;
              }
              else
                  return null;
          }

          /// <summary>
          /// Same as StripTagsRegexWithoutSome, except closing paragraph tags become line breaks.
          /// For example, "&lt;p&gt;a&lt;/p&gt;&lt;p&gt;b&lt;/p&gt;" becomes
          /// "a&lt;br&gt;b&lt;br&gt;", because each opening "&lt;p&gt;" is removed by the first
          /// pass.
          /// </summary>
          public static string StripTagsRegexWithoutSomeAndParagraph(string source)
          {
              if (source != null)
              {
                  // The extra (?!/p) lookahead spares "</p>" so the next step can turn it into
                  // "<br>". Opening "<p>" tags are still removed. "<br>" and "<br/>" survive
                  // because they start with b.
                  string result = Regex.Replace(source, @"<(?!.?sup.)+(?!./sup.)+(?!b)+(?!/b)+(?!/p)+(?!i\b)+(?!/i\b)+(?!.?sub.)+(?!./sub.).*?>|<body>|</body>|&nbsp;", string.Empty, RegexOptions.Singleline);
                  result = Regex.Replace(result, "<sup[^>]*>", "<sup>", RegexOptions.Singleline);
                  result = Regex.Replace(result, "<i[^>]*>", "<i>", RegexOptions.Singleline);
                  // The "</p>" rewrite and the "<br/>" rewrite give one uniform "<br>". A "<br />"
                  // with a space is left as it is.
                  result = Regex.Replace(result, "</p>", "<br>", RegexOptions.Singleline);
                  result = Regex.Replace(result, "<br/>", "<br>", RegexOptions.Singleline);
                  result = Regex.Replace(result, "<sub[^>]*>", "<sub>", RegexOptions.Singleline);
                                  
                  return result;
              }
              else
                  return null;
          }



          /// <summary>
          /// Null comes back as null.
          /// </summary>
          public static string RemoveParagraphTags(string name) {

              if(name != null) { 
                  // Only bare paragraph tags match, with optional whitespace before '>': "<p>",
                  // "</p>" and "<p >" are removed, while "<p class=\"x\">" stays.
                  return Regex.Replace(name, @"</?p\s*>", string.Empty);
              }
              
              return name;
          }


          /// <summary>
          /// Removes every tag and every entity except those starting with "&amp;nbsp", and returns
          /// null for null.
          /// </summary>
          public static string StripTagsRegex( string source ) {
               if(source == null){
                    return null ;
               }
               // Both alternatives are lazy, so a tag ends at its first '>' and an entity at its
               // first ';'. A bare '&' also takes the text up to the next ';', so "a & b; c"
               // becomes "a  c".
               return Regex.Replace( source , @"<.*?>|&(?!nbsp).*?;" , string.Empty ) ;
          }


        /// <summary>
        /// Removes wbr tags and returns null unchanged.
        /// </summary>
        public static string ClearHtmlNamesRegex(string source) {

            if (source == null) 
                return source;

                // \W*? lets non-word characters such as '/' sit between '<' and "wbr", so "<wbr>",
                // "</wbr>" and "<wbr/>" are all removed.
                return Regex.Replace(source ,@"<\W*?wbr.*?>" , string.Empty);
        }
        


        /// <summary>
        /// True when the text, ignoring case, spaces and "&lt;BR&gt;" breaks, is one empty
        /// paragraph. For example, "&lt;p&gt; &lt;br&gt; &lt;/p&gt;" reduces to
        /// "&lt;P&gt;&lt;/P&gt;" and is empty. "&lt;br/&gt;" is not stripped, so
        /// "&lt;p&gt;&lt;br/&gt;&lt;/p&gt;" is not. A null string throws.
        /// </summary>
        public static bool HTMLIsEmpty( string s ) {
              return ( s.ToUpper().Replace(" " , "" ).Replace("<BR>","") == "<P></P>" ) ;
          }


          /// <summary>
          /// Compares only the first five characters with "{\rtf", ignoring case, so any text
          /// shorter than that cannot match.
          /// </summary>
          public static bool IsRTF( string rtfText  ) {

               return ( String.Compare( rtfText , 0 , "{\\rtf" , 0 , "{\\rtf".Length , StringComparison.OrdinalIgnoreCase ) == 0) ;  
          }



          /// <summary>
          /// Removes a "&lt;BR&gt;" that sits just before a closing "&lt;/P&gt;", either directly
          /// or behind a single closing SUP, SUB or FONT tag. Each replacement works on the result
          /// of the previous one.
          /// </summary>
          public static string RemoveLineBreak( string s ) {

               // Helpers.ReplaceText performs each substitution. Only the uppercase spellings are
               // passed to it.
               string t =  Helpers.ReplaceText( s, "<BR></P>" , "</P>" ) ;
               t =  Helpers.ReplaceText( t, "<BR></SUP></P>" ,  "</SUP></P>" ) ;
               t =  Helpers.ReplaceText( t, "<BR></SUB></P>" ,  "</SUB></P>" ) ;
               t =  Helpers.ReplaceText( t, "<BR></FONT></P>" ,  "</FONT></P>" ) ;
               

               return  t ;

          }

        /// <summary>
        /// Replaces spelled-out Greek letter names with the letter, ignoring case, for each value
        /// of the GreekWord enum in declaration order. Then 'ß' is mapped through RepairGreekChar.
        /// Null text throws from Regex.
        /// </summary>
        public static string ReplaceLetterToGreekChar(string text)
        {
            foreach (GreekWord gw in Enum.GetValues(typeof(GreekWord)))
            {
                // The lookarounds require the name to stand alone among ASCII letters. "alpha-1"
                // becomes "α-1", but "alphabet" stays. "beta" is not hit when the enum reaches
                // eta, because 'b' precedes it. Capitalized names also give the lowercase letter,
                // since ReturnGreec has only lowercase results.
                if (Regex.IsMatch(text, @"(?<![a-zA-Z])" + gw.ToString() + @"(?![a-zA-Z])", RegexOptions.IgnoreCase))
                    text = Regex.Replace(text, @"(?<![a-zA-Z])" + gw.ToString() + @"(?![a-zA-Z])", ReturnGreec(gw), RegexOptions.IgnoreCase);
            }


            return RepairGreekChar(text);
        }

        /// <summary>
        /// Swaps each 'ß' for 'β'. A null text throws.
        /// </summary>
        public static string RepairGreekChar(string text)
        { 
            return text.Replace("ß", "β");
        }


        /// <summary>
        /// Returns "" for null, empty or whitespace input. Otherwise the result is always wrapped
        /// in a single "&lt;p&gt;…&lt;/p&gt;".
        /// </summary>
        public static string RtfToHtm(string rtfText)
        {
            if (String.IsNullOrWhiteSpace(rtfText)) return "";

            var rtf2Html = new Rtf2Html();

            // A StringBuilder is used because the passes below remove and insert characters in
            // place, moving i to match each edit.
            var result = new StringBuilder(rtf2Html.ConvertFromRtfToHtml(rtfText));
            int i = 0;

            // First pass: find each tag and, if it opens a Symbol-font span, replace the span's
            // text with Greek entities up to the first "</span>".
            while (i < result.Length)
            {

                var ch = result[i];

                // The tag is read through its '>', leaving i just after it. Text outside tags is
                // skipped one character at a time.
                if (ch == '<')
                {
                    var position = i;

                    var tagbuilder = new StringBuilder();
                    tagbuilder.Append(ch);
                    i++;

                    while (i < result.Length)
                    {
                        ch = result[i];
                        tagbuilder.Append(ch);
                        if (result[i] == '>')
                        {
                            i++;
                            break;
                        }
                        i++;
                    }
                    // Only the opening prefix is compared. "<span
                    // style=\"font-family:Symbol;font-size:10pt\">" matches, while "<span
                    // style=\"font-size:10pt;font-family:Symbol;\">" does not.
                    tagbuilder.Length = Math.Min(tagbuilder.Length, "<span style=\"font-family:Symbol;".Length);
                    if (String.Equals(tagbuilder.ToString(), "<span style=\"font-family:Symbol;", StringComparison.OrdinalIgnoreCase))
                    {
                        // Inside the span, tags and entities are stepped over and every other
                        // character is converted. The loop also ends at the end of the text if
                        // "</span>" never comes.
                        while (i < result.Length)
                        {
                            ch = result[i];

                            if (ch == '<')
                            {
                                // GetTag leaves i on the tag's '>', not after it. Any tag other
                                // than "</span>" therefore reaches the '>' branch on the next
                                // turn. The first "</span>" ends the span, even if it closes a
                                // nested span.
                                string tag = GetTag(result.ToString(), ref i);
                                if (String.Equals(tag, "</span>"))
                                {
                                    break;
                                }
                            }
                            else if (ch == '>')
                            {
                                // Steps past the '>' that GetTag left i on.
                                i++;
                            }
                            else if (ch == '&')
                            {
                                // Steps i past the whole entity so existing entities are copied as
                                // they are. The returned text is not needed.
                                GetSpecChar(result.ToString(), ref i);
                            }
                            else
                            {
                                // Each plain character is swapped for its entity in place. For
                                // example, 'a' at index 10 becomes "&#945;", and i moves on by 6
                                // to the character after it.
                                result.Remove(i, 1);
                                // GreekChar returns "" for characters it has no case for, such as
                                // spaces or digits. Those characters are deleted, and i stays on
                                // the next one.
                                string greek = GreekChar(ch);
                                result.Insert(i, greek);
                                i += greek.Length;
                            }

                        }
                    }
                    tagbuilder.Clear();
                }
                else
                {
                    i = i + 1;
                }
            }

            i = 0;

            // Second pass: remove every tag except exactly "<sub>", "<sup>", "</sub>" and
            // "</sup>", ignoring case. A sub or sup tag with attributes is removed too.
            while (i < result.Length)
            {
                var ch = result[i];

                if (ch == '<')
                {
                    var position = i;
                    var tagbuilder = new StringBuilder();
                    tagbuilder.Append(ch);
                    i++;

                    // Unlike the first pass, this loop stops with i on the '>', which the removal
                    // length below relies on.
                    while (i < result.Length)
                    {
                        ch = result[i];
                        tagbuilder.Append(ch);
                        if (result[i] == '>')
                        {
                            break;
                        }

                        i++;
                    }
                    var tag = tagbuilder.ToString();
                    if (!String.Equals(tag, "<sub>", StringComparison.OrdinalIgnoreCase)
                                && !String.Equals(tag, "<sup>", StringComparison.OrdinalIgnoreCase)
                                && !String.Equals(tag, "</sub>", StringComparison.OrdinalIgnoreCase)
                                && !String.Equals(tag, "</sup>", StringComparison.OrdinalIgnoreCase))
                    {
                        // Removes from '<' through '>' and rescans from the same index. For
                        // example, "<b>x" with the tag at index 0 and '>' at 2 removes three
                        // characters, leaving "x" at index 0.
                        result.Remove(position, i - position + 1);
                        i = position;
                    }
                    else
                    {
                        // Kept tag: step past its '>'.
                        i++;
                    }
                }
                else
                {
                    i = i + 1;
                }
            }


            i = 0;
            // Third pass. tagSup starts false and the loop only ever sets it false. As a result,
            // each literal 'ω' character is removed, and every other character, 'ς' included, is
            // kept. Entities written by the first pass are plain text such as "&#969;" and are not
            // touched.
            bool tagSup = false;

            while (i < result.Length)
            {
                var ch = result[i];

                if (ch == 'ς')
                {
                    tagSup = false;
                    i++;
                    continue;
                }
                else if (ch == 'ω')
                {
                    if (tagSup)
                    {
                        tagSup = false;
                        i++;
                    }
                    else
                    {
                        // No increment after the removal: the next character has moved into index
                        // i.
                        result.Remove(i, 1);
                    }
                    continue;
                }
                else
                {
                    i++;
                    continue;
                }
            }
            return "<p>" + result.ToString() + "</p>";

        }


        /// <summary>
        /// Reads a tag starting at i. It returns the text through '&gt;' and leaves i on that
        /// '&gt;'. If there is no '&gt;', it returns "" with i at the end. If i is not on '&lt;',
        /// it returns "" and i is unchanged.
        /// </summary>
        private static string GetTag(string result, ref int i)
        {
            var ch = result[i];

            if (ch == '<')
            {
                var tagbuilder = new StringBuilder();
                tagbuilder.Append(ch);
                i = i + 1;

                while (i < result.Length)
                {
                    ch = result[i];
                    tagbuilder.Append(ch);
                    if (result[i] == '>')
                    {
                        return tagbuilder.ToString();
                    }
                    i = i + 1;
                }

            }
            return "";

        }

        /// <summary>
        /// Reads an entity starting at i. It returns the text through ';' and leaves i just after
        /// it. If the entity is unterminated, it returns "" with i at the end of the text.
        /// </summary>
        private static string GetSpecChar(string result, ref int i)
        {
            var ch = result[i];

            if (ch == '&')
            {
                var tagbuilder = new StringBuilder();
                tagbuilder.Append(ch);
                i = i + 1;

                while (i < result.Length)
                {
                    ch = result[i];
                    tagbuilder.Append(ch);
                    i = i + 1;
                    // i has already moved past the ';' here. This is the opposite of GetTag, so
                    // the caller needs no extra step.
                    if (ch == ';')
                    {
                        return tagbuilder.ToString();
                    }
                }
            }
            return "";
        }


        /// <summary>
        /// Walks StringGreechtmlNamed in order and replaces each name with its numeric form through
        /// ConvertCharNameHtmlToDecimalHtml.
        /// </summary>
        public static string ConvertStringNameHtmlToDecimalHtml(string text)
        { 
            string currentText = text;
            // This is an exact, case-sensitive replace, so "&Alpha;" and "&alpha;" map to
            // different code points. A null text throws.
            foreach (var greek in StringGreechtmlNamed)
            { 
                currentText =  currentText.Replace(greek , ConvertCharNameHtmlToDecimalHtml(greek));
            }
            return currentText;
        }

        /// <summary>
        /// Turns a span whose style holds both font-weight:bold and font-style:italic into
        /// "&lt;b&gt;&lt;i&gt;…&lt;/i&gt;&lt;/b&gt;". This has to run before
        /// ReplaceStyleBoldAttribute or ReplaceStyleItalicAttribute. Either of those would
        /// otherwise rewrite the span into just one of the two tags. A null source throws.
        /// </summary>
        public static string ReplaceStyleBoldAndItalicAttribute(string source ) { 

            // The lookahead and the main match start at the same '<', so both style tests apply to
            // one span. ${1}, the lookahead's lazy content, ends at the same first "</span>" as
            // the italic content. The styles must be written without spaces around ':'.
            return Regex.Replace(source, @"(?=\<span style=\""[^\>]*font\-weight\:bold[^\>]*\""\>(.*?)\<\/span\>)(\<span style=\""[^\>]*font\-style\:italic[^\>]*\""\>(.*?)\<\/span\>)", "<b><i>${1}</i></b>", RegexOptions.Singleline);
        }

        /// <summary>
        /// The lazy (.*?) stops at the first "&lt;/span&gt;". Inside nested spans, "&lt;span
        /// style=\"font-weight:bold\"&gt;a&lt;span&gt;b&lt;/span&gt;c&lt;/span&gt;" becomes
        /// "&lt;b&gt;a&lt;span&gt;b&lt;/b&gt;c&lt;/span&gt;".
        /// </summary>
        public static string ReplaceStyleBoldAttribute(string source)
        {

            return Regex.Replace(source, @"\<span style=\""[^\>]*font\-weight\:bold[^\>]*\""\>(.*?)\<\/span\>", "<b>${1}</b>", RegexOptions.Singleline);
        }

        /// <summary>
        /// The italic counterpart of ReplaceStyleBoldAttribute, with the same first-"&lt;/span&gt;"
        /// rule. A null source throws.
        /// </summary>
        public static string ReplaceStyleItalicAttribute(string source)
        { 
            return Regex.Replace(source, @"\<span style=\""[^\>]*font\-style\:italic[^\>]*\""\>(.*?)\<\/span\>", "<i>${1}</i>", RegexOptions.Singleline);
        }
        
        /// <summary>
        /// Turns a name into plain words: it removes tags, replaces punctuation with spaces and,
        /// when withNumber is false, drops digits. A null source throws.
        /// </summary>
        public static string ClearHtmlTagsFromName(string source , bool withNumber = true) { 

            // This removes tags and numeric entities ("&#...;"). Named entities such as "&amp;"
            // are left in.
            String result = Regex.Replace(source, @"<(?!.?\s.)+(?!.\s.)+(?!.?\s.)+(?!\s).*?>|&#(\s*).*?;", string.Empty, RegexOptions.Singleline);
            // Each of + , . ( ) [ ] { } - < > / becomes a space. This includes any '<' or '>' that
            // was not removed as a tag, because a '<' followed by whitespace is not treated as
            // one.
            result = Regex.Replace(result, @"([+,\.\(\)\[\]\{\}\-\<\>\/])", " ", RegexOptions.Singleline);
            if (!withNumber)
            {
                result = Regex.Replace(result, @"[0-9]", string.Empty, RegexOptions.Singleline);
            }
            // A single pass halves runs of spaces rather than collapsing them: three spaces become
            // two. For example, "Na(2)" with withNumber false goes to "Na 2 ", then "Na  ", then
            // "Na ".
            return result.Replace("  "," ");

        }

        /// <summary>
        /// Maps a one-letter Greek string to the Latin letter at the same alphabet position.
        /// Unknown input is returned as it is.
        /// </summary>
        public static string GetLetter(string greek)
        {
            switch (greek)
            {

                case "α":
                    return "a";
                case "β":
                    return "b";
                case "γ":
                    return "c";
                case "δ":
                    return "d";
                case "ε":
                    return "e";
                case "ζ":
                    return "f";
                case "η":
                    return "g";
                case "θ":
                    return "h";
                case "ι":
                    return "i";
                case "κ":
                    return "j";
                case "λ":
                    return "k";
                case "μ":
                    return "l";
                case "ν":
                    return "m";
                case "ξ":
                    return "n";
                case "ο":
                    return "o";
                case "π":
                    return "p";
                case "ρ":
                    return "q";
                case "ς":
                    return "r";
                case "σ":
                    return "s";
                case "τ":
                    return "t";
                case "υ":
                    return "u";
                case "φ":
                    return "v";
                case "χ":
                    return "w";
                case "ψ":
                    return "x";
                case "ω":
                    return "y";
                case "Α":
                    return "A";
                case "Β":
                    return "B";
                case "Γ":
                    return "C";
                case "Δ":
                    return "D";
                case "Ε":
                    return "E";
                case "Ζ":
                    return "F";
                case "Η":
                    return "G";
                case "Θ":
                    return "H";
                case "Ι":
                    return "I";
                case "Κ":
                    return "J";
                case "Λ":
                    return "K";
                case "Μ":
                    return "L";
                case "Ν":
                    return "M";
                case "Ξ":
                    return "N";
                case "Ο":
                    return "O";
                case "Π":
                    return "P";
                case "Ρ":
                    return "Q";
                // Capital sigma maps to "R", matching the position of 'ς' in the lowercase table.
                // No Greek capital here gives "S", so GetGreek("S") followed by GetLetter returns
                // "R".
                case "Σ":
                    return "R";
                case "Τ":
                    return "T";
                case "Υ":
                    return "U";
                case "Φ":
                    return "V";
                case "Χ":
                    return "W";
                case "Ψ":
                    return "X";
                case "Ω":
                    return "Y";
                default:
                    return greek; ;

            }
        }

        /// <summary>
        /// The inverse of GetLetter. It maps the Latin letters a–y and A–Y by position, and
        /// everything else, including "z" and "Z", is returned unchanged.
        /// </summary>
        public static string GetGreek(string letter) {

            switch (letter) { 
            
                case "a":
                 return "α";
                case "b":
                     return "β";
                case "c":
                     return "γ";
                case "d":
                     return "δ";
                case "e":
                     return "ε";
                case "f":
                     return "ζ";
                case "g":
                     return "η";
                case "h":
                     return "θ";
                case "i":
                     return "ι";
                case "j":
                     return "κ";
                case "k":
                     return "λ";
                case "l":
                     return "μ";
                case "m":
                     return "ν";
                case "n":
                     return "ξ";
                case "o":
                     return "ο";
                case "p":
                     return "π";
                case "q":
                     return "ρ";
                case "r":
                     return "ς";
                case "s":
                     return "σ";
                case "t":
                     return "τ";
                case "u":
                     return "υ";
                case "v":
                     return "φ";
                case "w":
                     return "χ";
                case "x":
                     return "ψ";
                case "y":
                     return "ω";
                case "A":
                     return "Α";
                case "B":
                     return "Β";
                case "C":
                     return "Γ";
                case "D":
                     return "Δ";
                case "E":
                     return "Ε";
                case "F":
                     return "Ζ";
                case "G":
                     return "Η";
                case "H":
                     return "Θ";
                case "I":
                     return "Ι";
                case "J":
                     return "Κ";
                case "K":
                     return "Λ";
                case "L":
                     return "Μ";
                case "M":
                     return "Ν";
                case "N":
                     return "Ξ";
                case "O":
                     return "Ο";
                case "P":
                     return "Π";
                case "Q":
                     return "Ρ";
                // "R" and "S" both give capital sigma, because the capital alphabet has no
                // separate final form.
                case "R":
                     return "Σ";
                case "S":
                     return "Σ";
                case "T":
                     return "Τ";
                case "U":
                     return "Υ";
                case "V":
                     return "Φ";
                case "W":
                     return "Χ";
                case "X":
                    return "Ψ";
                case "Y":
                    return "Ω";
                default :
                return letter ;

            }
        }

        /// <summary>
        /// The Latin-to-Greek table RtfToHtm applies inside Symbol-font spans. It returns numeric
        /// entities rather than characters and pairs letters differently from GetGreek: 'g' goes
        /// with gamma and 'c' with chi, for example. An empty string means the caller deletes the
        /// character.
        /// </summary>
        public static string GreekChar(char latin)
        {

            switch (latin)
            {



                case 'a':
                    return "&#945;";
                case 'b':
                    return "&#946;";
                case 'g':
                    return "&#947;";
                case 'd':
                    return "&#948;";
                case 'e':
                    return "&#949;";
                case 'z':
                    return "&#950;";
                case 'h':
                    return "&#951;";
                case 'q':
                    return "&#952;";
                case 'i':
                    return "&#953;";
                case 'k':
                    return "&#954;";
                case 'l':
                    return "&#955;";
                case 'm':
                    return "&#956;";
                case 'n':
                    return "&#957;";
                case 'x':
                    return "&#958;";
                case 'o':
                    return "&#959;";
                case 'p':
                    return "&#960;";
                case 'r':
                    return "&#961;";
                case 's':
                    return "&#963;";
                case 't':
                    return "&#964;";
                case 'u':
                    return "&#965;";
                case 'f':
                    return "&#966;";
                case 'c':
                    return "&#967;";
                case 'y':
                    return "&#968;";
                case 'w':
                    return "&#969;";
                // 'j' returns the same entity as 'f'.
                case 'j':
                    return "&#966;";
                case 'v':
                    return "&#982;";
                case 'A':
                    return "&#913;";
                case 'B':
                    return "&#914;";
                case 'G':
                    return "&#915;";
                case 'D':
                    return "&#916;";
                case 'E':
                    return "&#917;";
                case 'Z':
                    return "&#918;";
                case 'H':
                    return "&#919;";
                case 'Q':
                    return "&#920;";
                case 'I':
                    return "&#921;";
                case 'K':
                    return "&#922;";
                case 'L':
                    return "&#923;";
                case 'M':
                    return "&#924;";
                case 'N':
                    return "&#925;";
                case 'X':
                    return "&#926;";
                case 'O':
                    return "&#927;";
                case 'P':
                    return "&#928;";
                case 'R':
                    return "&#929;";
                case 'S':
                    return "&#931;";
                case 'T':
                    return "&#932;";
                case 'U':
                    return "&#933;";
                case 'F':
                    return "&#934;";
                case 'C':
                    return "&#935;";
                case 'Y':
                    return "&#936;";
                case 'W':
                    return "&#937;";
                case 'J':
                    return "&#977;";
                case 'V':
                    return "&#962;";
                // These punctuation characters and the default case both give "", so RtfToHtm
                // removes them from Symbol spans.
                case '[':
                case '\\':
                case ']':
                case '^':
                case '_':
                case '`':
                    return "";
                // The middle dot is the one non-letter that gets its own entity.
                case '\u00B7':
                    return "&#8226;";
                default:
                    return "";

            }
        }

        /// <summary>
        /// Maps a GreekWord value to its lowercase letter, with plain σ for sigma. Values without a
        /// case give null.
        /// </summary>
        static string ReturnGreec(GreekWord word) {
            switch (word)
            {
                case GreekWord.alpha:
                    return "α";
                case GreekWord.beta:
                    return "β";
                case GreekWord.gamma:
                    return "γ";
                case GreekWord.delta:
                    return "δ";
                case GreekWord.epsilon:
                    return "ε";
                case GreekWord.zeta:
                    return "ζ";
                case GreekWord.eta:
                    return "η";
                case GreekWord.theta:
                    return "θ";
                case GreekWord.iota:
                    return "ι";
                case GreekWord.kappa:
                    return "κ";
                case GreekWord.lambda:
                    return "λ";
                case GreekWord.mu:
                    return "μ";
                case GreekWord.nu:
                    return "ν";
                case GreekWord.xi:
                    return "ξ";
                case GreekWord.omicron:
                    return "ο";
                case GreekWord.pi:
                    return "π";
                case GreekWord.rho:
                    return "ρ";
                case GreekWord.sigma:
                    return "σ";
                case GreekWord.tau:
                    return "τ";
                case GreekWord.upsilon:
                    return "υ";
                case GreekWord.phi:
                    return "φ";
                case GreekWord.chi:
                    return "χ";
                case GreekWord.psi:
                    return "ψ";
                case GreekWord.omega:
                    return "ω";
                default:
                    return null;
            }
                    
        }

        /// <summary>
        /// True only for the lowercase Greek letters listed here, both sigma forms included.
        /// Capitals, longer strings and null give false.
        /// </summary>
        public static bool IsGreekChar(string greek)
        { 
            switch (greek)
            {
                case "α":
                    return true;
                case "β":
                    return true;
                case "γ":
                    return true;
                case "δ":
                    return true;
                case "ε":
                    return true;
                case "ζ":
                    return true;
                case "η":
                    return true;
                case "θ":
                    return true;
                case "ι":
                    return true;
                case "κ":
                    return true;
                case "λ":
                    return true;
                case "μ":
                    return true;
                case "ν":
                    return true;
                case "ξ":
                    return true;
                case "ο":
                    return true;
                case "π":
                    return true;
                case "ρ":
                    return true;
                case "ς":
                    return true;
                case "σ":
                    return true;
                case "τ":
                    return true;
                case "υ":
                    return true;
                case "φ":
                    return true;
                case "χ":
                    return true;
                case "ψ":
                    return true;
                case "ω":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Maps a named Greek entity to its numeric form by exact, case-sensitive match. Any other
        /// string, including a name with no case here such as "&amp;phi;", is returned unchanged.
        /// </summary>
        public static string ConvertCharNameHtmlToDecimalHtml(string greek)
        {
            switch (greek)
            { 
                
                case "&alpha;":
                    return "&#945;";
                case "&beta;":
                    return "&#946;";
                case "&delta;":
                    return "&#948;";
                case "&epsilon;":
                    return "&#949;";
                case "&zeta;":
                    return "&#950;";
                case "&eta;":
                    return "&#951;";
                case "&theta;":
                    return "&#952;";
                case "&iota;":
                    return "&#953;";
                case "&kappa;":
                    return "&#954;";
                case "&lambda;":
                    return "&#955;";
                case "&mu;":
                    return "&#956;";
                case "&nu;":
                    return "&#957;";
                case "&xi;":
                    return "&#958;";
                case "&omicron;":
                    return "&#959;";
                case "&pi;":
                    return "&#960;";
                case "&rho;":
                    return "&#961;";
                case "&sigmaf;":
                    return "&#962;";
                case "&sigma;":
                    return "&#963;";
                case "&tau;":
                    return "&#964;";
                case "&upsilon;":
                    return "&#965;";
                case "&piv;":
                    return "&#982;";
                case "&omega;":
                    return "&#969;";
                // "&#958;" is already numeric and maps to itself, so its entry in
                // StringGreechtmlNamed changes nothing.
                case "&#958;":
                    return "&#958;";
                case "&psi;":
                    return "&#968;";
                case "&Alpha;":
                    return "&#913;";
                case "&Beta;":
                    return "&#914;";
                case "&Gamma;":
                    return "&#915;";
                case "&gamma;":
                    return "&#947;";
                case "&Delta;":
                    return "&#916;";
                case "&Epsilon;":
                    return "&#917;";
                case "&Zeta;":
                    return "&#918;";
                case "&Eta;":
                    return "&#919;";
                case "&Theta;":
                    return "&#920;";
                case "&Iota;":
                    return "&#921;";
                case "&Kappa;":
                    return "&#922;";
                case "&Lambda;":
                    return "&#923;";
                case "&Mu;":
                    return "&#924;";
                case "&Nu;":
                    return "&#925;";
                case "&Xi;":
                    return "&#926;";
                case "&Omicron;":
                    return "&#927;";
                case "&Pi;":
                    return "&#928;";
                case "&Rho;":
                    return "&#929;";
                case "&Sigma;":
                    return "&#931;";
                case "&Tau;":
                    return "&#932;";
                case "&Upsilon;":
                    return "&#933;";
                case "&Phi;":
                    return "&#934;";
                case "&Chi;":
                    return "&#935;";
                case "&Psi;":
                    return "&#936;";
                case "&Omega;":
                    return "&#937;";

                default:
                    return greek;
                      
            
            }
        }
        

    }

} 
