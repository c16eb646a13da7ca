/*
 * Validates the list-of-problems request held in ParamsBody by matching the string form of each
 * field against a regular expression and calling ThrowException with ParamError and the field name
 * on a mismatch. The count, problem type and is_random fields have no null allowance, while types,
 * letter, read_level, status and both issue times are checked only when not null.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using JaltaNex.BLL;
using JaltaNex.Common.Enums;
using Newtonsoft.Json.Linq;
using JaltaNex.Web;
using JaltaNex.Model;
using System.Data.SqlClient;
using JaltaNex.Common;

namespace JaltaNex.Web.Controllers.API
{
    /// <summary>
    /// 题目管理
    /// </summary>
    public partial class ProblemsController : CustomApiController
    {
        /// <summary>
        /// 检查参数-获取题库
        /// </summary>
        private void CheckParamForGetListOfProblems()
        {
            // count must be one or more digits only, so a sign, decimal point or spaces fail.
            Regex r1 = new Regex(
                            @"^\d+$",
                                RegexOptions.IgnoreCase
                        );
            if (r1.IsMatch(ParamsBody.count.ToString()) == false)
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{count}");
            }
            r1 = new Regex
                (
                    @"^\s+$|^\d+$|^\d+(,\d+)+$",
                        RegexOptions.IgnoreCase
                );
            // A null types is mapped to an empty string, which fails the pattern, but the null
            // test then skips the throw; a non-null empty string does throw. Accepted forms are
            // whitespace only, "3", or "1,2,3".
            if (!r1.IsMatch((ParamsBody.types ?? string.Empty).ToString()) && ParamsBody.types != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{types}");
            }
            // The pattern is the whole value as one of the ProblemTypeEnum member names joined by
            // "|", built again on every call.
            r1 = new Regex
                (
                    "^(" + Enum.GetValues(typeof(ProblemTypeEnum))
                        .Cast<object>()
                        .Aggregate(string.Empty, (current, obj) => current + obj + "|")
                        .TrimEnd('|') + ")$"
                );
            // The match is case-sensitive and anchored, so the value must equal one member name
            // exactly.
            if (r1.IsMatch(ParamsBody.type_enum.ToString()) == false)
            {
                ThrowException(ErrorCode.ParamError, "缺少参数-{problem_type}");
            }
            r1 = new Regex
                (
                    @"^\s+$|^[A-Za-z0-9]$|^[A-Za-z0-9](,[A-Za-z0-9])+$"
                );
            // Each letter item is a single character, so "A,B,3" passes while "AB" or "A," fails.
            if (!r1.IsMatch((ParamsBody.letter ?? string.Empty).ToString()) && ParamsBody.letter != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{letter}");
            }
            r1 = new Regex
                (
                    "^\\s+$|^\\d+$"
                );
            if (!r1.IsMatch((ParamsBody.read_level ?? string.Empty).ToString()) && ParamsBody.read_level != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{read_level}");
            }
            r1 = new Regex
                (
                    "^\\d+$",
                        RegexOptions.IgnoreCase
                );
            // Unlike the neighbouring checks, status has no whitespace-only alternative, so a
            // non-null blank value is rejected.
            if (!r1.IsMatch((ParamsBody.status ?? string.Empty).ToString()) && ParamsBody.status != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{status}");
            }
            // One pattern serves both issue times: a four-digit year not starting with 0, a
            // two-digit month and day, and an optional 24-hour hh:mm:ss after one space.
            r1 = new Regex
                (
                    @"^\s+$|^[1-9]\d{3}-(0[1-9]|1[0-2])-(0[1-9]|[1-2][0-9]|3[0-1])$|^[1-9]\d{3}-(0[1-9]|1[0-2])-(0[1-9]|[1-2][0-9]|3[0-1]) (20|21|22|23|[0-1]\d):[0-5]\d:[0-5]\d$",
                        RegexOptions.IgnoreCase
                );
            if (!r1.IsMatch((ParamsBody.issue_time1 ?? string.Empty).ToString()) && ParamsBody.issue_time1 != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{issue_time1}");
            }
            if (!r1.IsMatch((ParamsBody.issue_time2 ?? string.Empty).ToString()) && ParamsBody.issue_time2 != null)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{issue_time2}");
            }
            r1 = new Regex
                (
                    "^(true|false)$"
                );
            // Only lowercase "true" or "false" match, since this pattern has no IgnoreCase.
            if (r1.IsMatch(ParamsBody.is_random.ToString()) == false)
            {
                ThrowException(ErrorCode.ParamError, "格式错误-{is_random}");
            }
        }
    }
}
