using System.Collections.Generic;
using Addins;
using Xunit;

namespace BranoMex.Tests.Addins
{
    public class TemplatePreprocessorTests
    {
        const string Template =
            "unit {##IDENTIFIER $name$.Main##};\n" +
            "{##IF WIN && !LINUX##}\n" +
            "uses Windows;\n" +
            "{##ELSE##}\n" +
            "uses Posix;\n" +
            "{##ENDIF##}\n" +
            "{##IF GUI || CONSOLE##}\n" +
            "{##IF GUI##}\n" +
            "uses Forms;\n" +
            "{##ENDIF##}\n" +
            "{##ENDIF##}\n" +
            "{##FOREACH Units##}\n" +
            "uses Units;\n" +
            "{##ENDFOR##}\n" +
            "begin $name$ end.\n";

        /// <summary>
        /// LINUX is defined, so "WIN &amp;&amp; !LINUX" is false and Posix is kept. GUI is defined,
        /// so both nested IFs keep Forms. "A||B" runs the loop body once per item with Units
        /// replaced. IDENTIFIER turns "My App.Main" into "My_App_Main". Directive lines vanish
        /// along with their line breaks.
        /// </summary>
        const string Expected =
            "unit My_App_Main;\n" +
            "uses Posix;\n" +
            "uses Forms;\n" +
            "uses A;\n" +
            "uses B;\n" +
            "begin My App end.\n";

        [Theory]
        [InlineData("\n")]
        [InlineData("\r\n")]
        public void ExpandsConditionsLoopsKeysAndIdentifiersWhateverTheLineBreaks(string lineBreak)
        {
            var defines = new HashSet<string> { "LINUX", "GUI" };
            var replacements = new Dictionary<string, string> { { "$name$", "My App" }, { "Units", "A||B" } };

            string result = TemplatePreprocessor.Process(Template.Replace("\n", lineBreak), defines, replacements);

            // The output keeps the template's own line breaks.
            Assert.Equal(Expected.Replace("\n", lineBreak), result);
        }

        [Fact]
        public void AnUnclosedBlockIsLeftAsWritten()
        {
            // An IF without ENDIF is left untouched even though X is defined.
            string source = "a\n{##IF X##}\nb\n";
            Assert.Equal(source, TemplatePreprocessor.Process(source, new HashSet<string> { "X" }, new Dictionary<string, string>()));
        }

        [Fact]
        public void ALoopWithoutAReplacementMapIsRemoved()
        {
            string source = "a\n{##FOREACH Units##}\nuses Units;\n{##ENDFOR##}\nb\n";
            // With no replacement map, the loop and its body are dropped.
            Assert.Equal("a\nb\n", TemplatePreprocessor.Process(source, new HashSet<string>(), null));
        }
    }
}
