using System;
using System.Globalization;
using System.Linq;

namespace DorveMexView
{
    public partial class MainFragSiteCharacteristics
    {
        /// <summary>
        /// Tests a field's answer against a condition sent by the portal: a child field's show
        /// condition, a field's control condition or a dynamic observation's condition. An empty
        /// operator is no condition, so it holds. The comparison operators (=, ==, !=, &lt;&gt;,
        /// &gt;, &gt;=, &lt;, &lt;=) compare dates when isDateQuestion is set, numbers when both
        /// sides are numbers, and text otherwise. A missing answer is empty text, while an unset or
        /// unreadable date is no date, for which only != and &lt;&gt; hold. "in" holds when the
        /// answer is one of the value's comma-separated items, and "contains" when the value is one
        /// of the answer's, such as an option id in a checkbox group's answer "3,8". An unknown
        /// operator never holds.
        /// </summary>
        private bool CheckConditionMet(string answer, string logicValue, string logicOperator, bool isDateQuestion)
        {
            if (string.IsNullOrWhiteSpace(logicOperator))
            {
                return true;
            }

            answer = answer?.Trim() ?? string.Empty;
            logicValue = logicValue?.Trim() ?? string.Empty;

            // A null comparison (no date) is unequal to any value and neither before nor after it
            int? comparison = CompareAnswer(answer, logicValue, isDateQuestion);
            switch (logicOperator.Trim().ToLowerInvariant())
            {
                case "in":
                    return SplitItems(logicValue).Contains(answer);
                case "contains":
                    return SplitItems(answer).Contains(logicValue);
                case "=":
                case "==":
                    return comparison == 0;
                case "!=":
                case "<>":
                    return comparison != 0;
                case ">":
                    return comparison > 0;
                case ">=":
                    return comparison >= 0;
                case "<":
                    return comparison < 0;
                case "<=":
                    return comparison <= 0;
                default:
                    Console.WriteLine("Unknown condition operator " + logicOperator);
                    return false;
            }
        }

        /// <summary>
        /// Orders the answer against the value. A date answer is stored as "yyyy-MM-dd HH:mm:ss"
        /// and compared by its day with a value in "yyyy-MM-dd" form; the zero timestamp, an empty
        /// answer or an unreadable date gives null.
        /// </summary>
        private static int? CompareAnswer(string answer, string logicValue, bool isDateQuestion)
        {
            if (isDateQuestion)
            {
                try
                {
                    DateTime answerDate = DynamicDataTable.ConvertDateFromDatabase(answer);
                    if (answerDate == new DateTime())
                    {
                        return null;
                    }
                    return answerDate.Date.CompareTo(DynamicDataTable.ConvertLogicDateFromDatabase(logicValue));
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            if (double.TryParse(answer, NumberStyles.Float, CultureInfo.InvariantCulture, out double answerNumber)
                && double.TryParse(logicValue, NumberStyles.Float, CultureInfo.InvariantCulture, out double valueNumber))
            {
                return answerNumber.CompareTo(valueNumber);
            }

            return string.CompareOrdinal(answer, logicValue);
        }

        private static string[] SplitItems(string list)
        {
            return list.Split(',').Select(item => item.Trim()).ToArray();
        }
    }
}
