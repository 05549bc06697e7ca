using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace PdfEditor.AI
{
    /// <summary>
    /// Grammar, spelling and style checks that run without a language model: the AI panel's
    /// "Suggest" when no local model is loaded. Each rule that fires adds a suggestion; the rules
    /// that have a sure fix also correct the text.
    /// </summary>
    public class LocalSmartEditService
    {
        // Sentences longer than this get a clarity suggestion (no automatic fix).
        private const int LongSentenceWords = 30;

        /// <summary>
        /// The lookup ignores case. Corrections are stored in lower case and only their first
        /// letter follows the text, so "TEH" becomes "The".
        /// </summary>
        private static readonly Dictionary<string, string> Misspellings = new(StringComparer.OrdinalIgnoreCase)
        {
            ["teh"] = "the", ["recieve"] = "receive", ["recieved"] = "received", ["seperate"] = "separate",
            ["definately"] = "definitely", ["occured"] = "occurred", ["untill"] = "until", ["wich"] = "which",
            ["accomodate"] = "accommodate", ["adress"] = "address", ["beleive"] = "believe",
            ["goverment"] = "government", ["enviroment"] = "environment", ["tommorow"] = "tomorrow",
            ["alot"] = "a lot", ["thier"] = "their", ["becuase"] = "because", ["wierd"] = "weird",
            ["existance"] = "existence", ["independant"] = "independent", ["neccessary"] = "necessary",
            ["publically"] = "publicly", ["reccomend"] = "recommend", ["succesful"] = "successful",
            ["truely"] = "truly", ["calender"] = "calendar", ["begining"] = "beginning",
            ["comming"] = "coming", ["acheive"] = "achieve", ["arguement"] = "argument",
            ["buisness"] = "business", ["foward"] = "forward", ["freind"] = "friend", ["occassion"] = "occasion",
            ["paralel"] = "parallel", ["posession"] = "possession", ["prefered"] = "preferred",
            ["refered"] = "referred", ["tounge"] = "tongue", ["writting"] = "writing", ["responsability"] = "responsibility",
        };

        private static readonly Regex WordRx = new(@"\b[A-Za-z]+\b", RegexOptions.Compiled);
        /// <summary>
        /// "had had" and "that that" can be correct, so they are excluded. Only spaces or tabs may
        /// sit between the pair, and the first word's casing is kept ("The the" becomes "The").
        /// </summary>
        private static readonly Regex RepeatedWordRx = new(@"\b(?!(?:had|that)\b)([A-Za-z]+)[ \t]+\1\b", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Only the letter is replaced, so "i'm" and "i'll" keep their endings. A period or hyphen
        /// after it, or a letter, apostrophe or period before it, blocks the match, as in "i.e.".
        /// </summary>
        private static readonly Regex LowerIRx = new(@"(?<![A-Za-z'’.])i(?=(?:['’](?:m|ve|ll|d))?\b)(?![.\-])", RegexOptions.Compiled);
        private static readonly Regex SpaceBeforePunctRx = new(@"(?<=\w)[ \t]+([,.;:!?])(?!\w)", RegexOptions.Compiled);
        private static readonly Regex MissingSpaceAfterCommaRx = new(@"(?<=[A-Za-z]),(?=[A-Za-z])", RegexOptions.Compiled);
        private static readonly Regex MissingSpaceAfterStopRx = new(@"(?<=[a-z])([.!?])(?=[A-Z][a-z])", RegexOptions.Compiled);
        private static readonly Regex MultiSpaceRx = new(@"(?<=\S)[ \t]{2,}(?=\S)", RegexOptions.Compiled);
        /// <summary>
        /// This is case-sensitive, so a capital "A" at a sentence start is not checked. "u", "one"
        /// and "once" are left out because they can start with a consonant sound.
        /// </summary>
        private static readonly Regex ArticleRx = new(@"\ba[ \t]+(?!one\b|once\b)([aeio][a-z]*)\b", RegexOptions.Compiled);
        /// <summary>
        /// The lookbehind keeps the word after "e.g.", "i.e.", "etc.", "vs." or "cf." lower case. A
        /// stop with no space after it does not start a sentence here.
        /// </summary>
        private static readonly Regex SentenceStartRx = new(@"(\A[ \t]*|(?<!\b(?:e\.g|i\.e|etc|vs|cf))[.!?][ \t]+)([a-z])", RegexOptions.Compiled);
        private static readonly Regex SentenceRx = new(@"[^.!?]+[.!?]*", RegexOptions.Compiled);

        /// <summary>
        /// A null text is checked as empty.
        /// </summary>
        public Task<SmartEditResult> GetSuggestionsAsync(string text, CancellationToken ct)
            => Task.Run(() => Check(text ?? "", ct), ct);

        private static SmartEditResult Check(string text, CancellationToken ct)
        {
            var result = new SmartEditResult { OriginalText = text };
            var s = text;

            // Spelling runs first so the later rules and the long-sentence count see corrected
            // words; for example, "alot" becomes "a lot".
            s = WordRx.Replace(s, m =>
            {
                if (!Misspellings.TryGetValue(m.Value, out var fix)) return m.Value;
                if (char.IsUpper(m.Value[0])) fix = char.ToUpperInvariant(fix[0]) + fix.Substring(1);
                result.Suggestions.Add($"Spelling: \"{m.Value}\" → \"{fix}\"");
                return fix;
            });

            s = RepeatedWordRx.Replace(s, m =>
            {
                result.Suggestions.Add($"Repeated word: \"{m.Value}\" → \"{m.Groups[1].Value}\"");
                return m.Groups[1].Value;
            });

            s = LowerIRx.Replace(s, m =>
            {
                result.Suggestions.Add("Grammar: the pronoun \"i\" is written \"I\"");
                return "I";
            });

            s = ArticleRx.Replace(s, m =>
            {
                result.Suggestions.Add($"Grammar: \"{m.Value}\" → \"an {m.Groups[1].Value}\"");
                return "an " + m.Groups[1].Value;
            });

            // Cancellation is observed only here. A cancel after this point lets the check finish.
            ct.ThrowIfCancellationRequested();

            s = SpaceBeforePunctRx.Replace(s, m =>
            {
                result.Suggestions.Add($"Punctuation: no space before \"{m.Groups[1].Value}\"");
                return m.Groups[1].Value;
            });

            s = MissingSpaceAfterCommaRx.Replace(s, m =>
            {
                result.Suggestions.Add("Punctuation: a space goes after a comma");
                return ", ";
            });

            s = MissingSpaceAfterStopRx.Replace(s, m =>
            {
                result.Suggestions.Add($"Punctuation: a space goes after \"{m.Groups[1].Value}\"");
                return m.Groups[1].Value + " ";
            });

            s = MultiSpaceRx.Replace(s, m =>
            {
                result.Suggestions.Add("Spacing: several spaces between words → one");
                return " ";
            });

            s = SentenceStartRx.Replace(s, m =>
            {
                result.Suggestions.Add($"Capitalization: a sentence starts with a capital letter (\"{m.Groups[2].Value}\")");
                return m.Groups[1].Value + m.Groups[2].Value.ToUpperInvariant();
            });

            foreach (Match sentence in SentenceRx.Matches(s))
            {
                // Only runs of ASCII letters count, so numbers are skipped and "don't" counts as
                // two words.
                int words = WordRx.Matches(sentence.Value).Count;
                if (words > LongSentenceWords)
                {
                    var start = string.Join(" ", sentence.Value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Take(6));
                    result.Suggestions.Add($"Clarity: the sentence \"{start}...\" has {words} words; consider splitting it");
                }
            }

            result.CorrectedText = s;
            return result;
        }
    }

    /// <summary>What <see cref="LocalSmartEditService"/> found in a text.</summary>
    public class SmartEditResult
    {
        public string OriginalText { get; set; } = "";

        /// <summary>Equal to <see cref="OriginalText"/> when nothing needed a fix.</summary>
        public string CorrectedText { get; set; } = "";

        public List<string> Suggestions { get; } = new();
    }
}
