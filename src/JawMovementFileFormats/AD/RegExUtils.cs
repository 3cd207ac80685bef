using System.Text.RegularExpressions;

namespace EvreNor.JawMovementFileFormats.AD
{
    /// <summary>
    /// Various Regular Expressions used for checking lines in AD files
    /// </summary>
    public class RegExUtils
    {
        /// <summary>
        /// Regex that recognizes the name of a section (a word between brackets)
        /// </summary>
        public const string sectionNameExpr = @"\[[^]]+\]";
        /// <summary>
        /// Regex that describes the opening of a block structure
        /// </summary>
        public const string openBlockExpr = @"^\s*\{\s*$";
        /// <summary>
        /// Regex that describes the closing of a block structure
        /// </summary>
        public const string closeBlockExpr = @"^\s*\}\s*$";
        /// <summary>
        /// Regex for an empty line
        /// </summary>
        public const string emptyLineExpr = @"^\s*$";
        /// <summary>
        /// This regular expression recognizes a 'key'-'value' pair for debug parameters
        /// </summary>
        public const string keyValuePairExpr = @"^" + @"[^:\n]" + @"+" + @":" + @"[^:\n]" + @"+" + @"$";
        /// <summary>
        /// Regular expression that describes a header line for the csv section
        /// </summary>
        public const string csvHeaderExpr = @"^" +
                                            @"[ \t]*" + "time" +
                                            @"[ \t]+" + "left.x" +
                                            @"[ \t]+" + "left.y" +
                                            @"[ \t]+" + "left.z" +
                                            @"[ \t]+" + "right.x" +
                                            @"[ \t]+" + "right.y" +
                                            @"[ \t]+" + "right.z" +
                                            @"[ \t]+" + "ant.x" +
                                            @"[ \t]+" + "ant.y" +
                                            @"[ \t]+" + "ant.z" +
                                            @"[ \t]*" + @"[\r\n]?" + @"$";
        /// <summary>
        /// Regex that recognizes a calibration line "calib x x x x x x x x x"
        /// </summary>
        public const string calibLineExpr = @"^" + @"[ \t]*" + @"calib" // a calib line begins with a word 'calib'
                                            + @"(" +@"[ \t]+" +
                                                    @"[-]?" + // a minus
                                                    @"[0-9]+" + // some numbers
                                                    @"([,.][0-9]+)?" + // optional a . or , and some more numbers
                                            @")" + @"{9}"+ // the above expression needs to be repeated exactly 9 times
                                            @"[ \t]*" + @"[\r\n]?" + @"$";

        /// <summary>
        /// Regex that recognizes a position line as defined in AD file data block
        /// </summary>
        public const string posLineExpr = @"^" + // this tells the regex engine to start comparison from start of line
                                          @"[ \t]*" + // a line may start with any number of spaces or tabs
                                          @"[0-9]+" + // starts with a number
                                          @"(" + @"[ \t]+" + // here follows a number of whitespace separated numbers...
                                                @"[-]?" +
                                                @"[0-9]+" +
                                                @"([,.][0-9]+)?" +
                                          @")" + @"{9}" +      // the above group has to match exactly 9 times

                                                                // Explanation of regular expressions
                                                                // A regex is kind of a equation of text and tells if a line matches it or not.
                                                                // The meaning of the most important characters:
                                                                // 1. '^' and '$' tell the regex engine to start/end matching of the whole line in this place
                                                                // 2. The square brackets '[' and ']' reference a list of characters. i.e. '[ \t]' matches
                                                                // a space or a tab character
                                                                // 3 round brackets '(' and ')' are used to group expressions.
                                                                // 4. '[0-9]' means any characters in range '0' till '9'
                                                                // 5. '*' means match any number of repetitions of the prefixed char or list or expression
                                                                // 6. '+' is like '*' but with a minimum of one repetition
                                                                // 7. '.' and ',' are just ordinary chars...
                                                                // 8. a '-' just means a '-' in this context...
                                                                // 9. after a block we can set a number of repetitions: '{9}' tells it has to match exactly 9 times
                                          @"[ \t]*" + @"[\r\n]?" + @"$"; // the end consists of any number of spaces or tabs, the carriage return and the end string
    }
}
