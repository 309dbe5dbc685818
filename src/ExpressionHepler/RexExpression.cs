/*
 * Checks that a monitoring expression is well formed. ValidateExpressionFormat runs a fixed chain
 * of checks and returns false at the first failure: allowed characters only, marker suffixes
 * through ValidateExpressionExtention, the numbers in each [n,m] reference through
 * ValidateExpressionId, and then a trial parse by Expressions.Calculate. That parse runs on a copy
 * in which words and comparisons become + or - and each reference becomes 1.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;

namespace GALBERIX.Monitoring.Utility.ExpressionHepler
{
    public class RexExpression
    {
        private int equipmentTemplateId = 0;

        public int EquipmentTemplateId
        {
            get { return equipmentTemplateId; }
            set { equipmentTemplateId = value; }
        }   

        #region 

        //判断规则
        //[1]无符号按照Expression的判断规则来进行判断
        //[2]中括号内的数据应该是数字，并且不能为负数，符合int正数类型
        //[3]：、？、#、$、@、%、^、;只能用作标识符号，不能出现在单位之外

        private void ValidateExpression()
        {

        }

        public bool ValidateExpressionFormat(string source)
        {
            // Null or empty text counts as valid, which also keeps the Substring(0, 1) calls in
            // ValidateExpressionExtention away from an empty string.
            if (string.IsNullOrEmpty(source))
            {
                return true;
            }
            //验证括号数是否相同
            if (Regex.Matches(source, "\\[").Count != Regex.Matches(source, "\\]").Count)
            {
                return false;
            }

            if (Regex.Matches(source, "\\(").Count != Regex.Matches(source, "\\)").Count)
            {
                return false;
            }

            string str = source;

            // Everything the grammar allows is removed, and any leftover character fails. Because
            // == is removed before > and <, a lone = survives, so "[1,2]=3" fails; the words are
            // case-sensitive, so "and" leaves letters behind and fails too.
            str = Regex.Replace(str, "[0-9]", string.Empty);
            str = Regex.Replace(str, "AND", string.Empty);
            str = Regex.Replace(str, "OR", string.Empty);
            str = Regex.Replace(str, "NOT", string.Empty);

            str = str.Replace("+", string.Empty);
            str = str.Replace("-", string.Empty);
            str = str.Replace("*", string.Empty);
            str = str.Replace("/", string.Empty);
            str = str.Replace("==", string.Empty);
            str = str.Replace(">=", string.Empty);
            str = str.Replace("<=", string.Empty);
            str = str.Replace(">", string.Empty);
            str = str.Replace("<", string.Empty);
            str = str.Replace("(", string.Empty);
            str = str.Replace(")", string.Empty);
            str = str.Replace(":", string.Empty);
            str = str.Replace("?", string.Empty);
            str = str.Replace("#", string.Empty);
            str = str.Replace("$", string.Empty);
            str = str.Replace("@", string.Empty);
            str = str.Replace("%", string.Empty);
            str = str.Replace("^", string.Empty);
            str = str.Replace(";", string.Empty);
            str = str.Replace(" ", string.Empty);
            str = str.Replace(",", string.Empty);
            str = str.Replace("[", string.Empty);
            str = str.Replace("]", string.Empty);
            str = str.Replace(".", string.Empty);

            if (!string.IsNullOrEmpty(str))
            {
                return false;
            }

            // On success str holds the source with each marker-plus-digits suffix removed and
            // every ':' turned into '-', and all later steps work on that text.
            if(!this.ValidateExpressionExtention(source, out str))
            {
                return false;
            }

            //替换逻辑符号
            str = Regex.Replace(str, "AND", " + ");
            str = Regex.Replace(str, "OR", " + ");
            str = Regex.Replace(str, "NOT", " - ");
            str = str.Replace("==", " - ");
            str = str.Replace(">=", " - ");
            str = str.Replace("<=", " - ");
            str = str.Replace(">", " - ");
            str = str.Replace("<", " - ");
            str = str.Replace(":", "-");

            //验证[]的合法性
            string tmpStr = str.Replace(" ", string.Empty);
            // Collapsing spaces and replacing each reference with TMP exposes two references with
            // no operator between them: "[1,2] [3,4]" becomes "TMPTMP" and fails.
            tmpStr = Regex.Replace(tmpStr, @"\[\-?[0-9]+,[0-9]+\]", "TMP");

            if (tmpStr.Contains("TMPTMP"))
            {
                return false;
            }

            if(!this.ValidateExpressionId(source))
            {
                return false;
            }

            //替换[],防止出现计算中出现[]。
            str = Regex.Replace(str, @"\[\-?[0-9]+,\-?[0-9]+\]", " 1");

            if (str.Contains("[") || str.Contains("]"))
            {
                return false;
            }

            try
            {
                Expressions.Calculate(str);
            }
            catch (Exception)
            {
               return false;
            }

            // A minus directly followed by digits is a negative number rather than an operator, so
            // it is folded to 1 first. For example, "[1,2]>-5" is " 1 - -5" at this point, becomes
            // "1-1", and passes the pair checks below.
            string calstr = Regex.Replace(str, @"\-\d+", "1");

            calstr = calstr.Replace(" ", string.Empty);

            // Any two adjacent operators are rejected; "[1,2] AND NOT [3,4]", for instance, reads
            // "1+-1" by this point.
            if (calstr.Contains("--"))
            {
                return false;
            }

            if (calstr.Contains("++"))
            {
                return false;
            }

            if (calstr.Contains("**"))
            {
                return false;
            }

            if (calstr.Contains("//"))
            {
                return false;
            }

            if (calstr.Contains("-+"))
            {
                return false;
            }

            if (calstr.Contains("-*"))
            {
                return false;
            }

            if (calstr.Contains("-/"))
            {
                return false;
            }

            if (calstr.Contains("+-"))
            {
                return false;
            }

            if (calstr.Contains("*-"))
            {
                return false;
            }

            if (calstr.Contains("/-"))
            {
                return false;
            }

            if (calstr.Contains("+*"))
            {
                return false;
            }

            if (calstr.Contains("+/"))
            {
                return false;
            }

            if (calstr.Contains("*+"))
            {
                return false;
            }

            if (calstr.Contains("/+"))
            {
                return false;
            }

            if (calstr.Contains("*/"))
            {
                return false;
            }

            if (calstr.Contains("/*"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Each reference must hold two int values. "[-3,12]" splits into "[-3" and "12]", the
        /// outer bracket is cut from each part, and -3 and 12 parse; a value too big for int fails
        /// TryParse.
        /// </summary>
        private bool ValidateExpressionId(string source)
        {
            var idMatchs = Regex.Matches(source, @"\[\-?[0-9]+,[0-9]+\]");

            if (idMatchs.Count == 0)
            {
                return true;
            }

            foreach (Match idMatch in idMatchs)
            {
                string[] expressionIds = idMatch.Value.Split(',');
 
                if (expressionIds.Length != 2)
                {
                    return false;
                }
                string startId = expressionIds[0];
                string endId = expressionIds[1];

                if (string.IsNullOrEmpty(startId) || string.IsNullOrEmpty(endId))
                {
                    return false;
                }

                if (startId.Length < 2 || endId.Length < 2)
                {
                    return false;
                }

                int startValue;
                int endValue;
                if (!int.TryParse(startId.Trim().Substring(1, startId.Length - 1), out startValue)
                    || !int.TryParse(endId.Trim().Substring(0, endId.Length - 1), out endValue))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The marker characters : ? # $ @ % ^ ; may appear only directly after a ], each followed
        /// by digits, as in "[1,2]#3". On success the markers and their digits are removed from the
        /// text handed back in str; on failure str is null.
        /// </summary>
        private bool ValidateExpressionExtention(string source, out string str)
        {
            List<string> matchStringList = new List<string>();
            str = null;

            // Replacing ':' with '-' first means ':' is handled as a minus from here on and never
            // counts as a marker.
            source = source.Replace(":", "-");
            if (Regex.IsMatch(source.Substring(0, 1), @"[\:\?\#\$\@\%\^\;]"))
            {
                return false;
            }

            // Splitting on ] puts each marker at the start of the piece that follows its
            // reference: "[1,2]#3+[4,5]" gives "[1,2", "#3+[4,5" and "".
            string[] splitParameter = source.Split(']');

            foreach (var item in splitParameter)
            {
                if (!string.IsNullOrEmpty(item))
                {
                    // A piece that starts with a marker is kept for the checks below. A marker
                    // anywhere else in a piece did not follow a ], so "[1,2]+#3" fails on its
                    // piece "+#3".
                    if (Regex.IsMatch(item.Substring(0, 1), @"[\:\?\#\$\@\%\^\;]"))
                    {
                        matchStringList.Add(item);
                    }
                    else if(Regex.Matches(item,@"[\:\?\#\$\@\%\^\;]").Count > 0)
                    {
                        //如果列表中存在 逻辑标识符号，则认为格式不合法
                        return false;
                    }
                }
            }

            if (matchStringList.Count == 0)
            {
                str = source;
                return true;
            }

            foreach (string item in matchStringList)
            {
                // Markers chained directly leave empty parts, so "#3$4+[4,5" gives "", "" and
                // "+[4,5". The last part is the rest of the expression and is checked only if it
                // still holds a marker, as in "#x", which has no digits and fails.
                string[] splitParameterExtention = Regex.Split(item.Trim(), @"[\:\?\#\$\@\%\^\;]\d+");
                int maxCount = splitParameterExtention.Length - 1;

                if (Regex.Matches(splitParameterExtention[splitParameterExtention.Length - 1], @"[\:\?\#\$\@\%\^\;]").Count > 0)
                {
                    maxCount = splitParameterExtention.Length;
                }

                for (int i = 0; i < maxCount; i++)
                {
                    if (Regex.Matches(splitParameterExtention[i], @"[\:\?\#\$\@\%\^\;]").Count > 0)
                    {
                        return false;
                    }

                    if (splitParameterExtention[i] != string.Empty)
                    {
                        return false;
                    }
                }
            }

            str = Regex.Replace(source, @"[\:\?\#\$\@\%\^\;]\d+", string.Empty);

            return true;
        }

        #endregion
    }
}
