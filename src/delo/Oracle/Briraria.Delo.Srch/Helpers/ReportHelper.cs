/*
 * Helpers behind report searches: they check that the current user may build reports on the chosen
 * cards, turn "|"-separated DUE criteria into SQL WHERE fragments, and load command text from an
 * XML resource embedded in an assembly. ValidateCards and GetReportCards both go through
 * ValidateUserRights. That method reads the user's cards from WorkContext and the card departments
 * from GetAllDepartments. GetReportCards then repeats the checks in GetValidCardDues to return the
 * allowed DUEs. SubReplace_InLike uses GetInLikeString to split criteria into LIKE and IN parts;
 * Cutter chunks the IN part and BuildFinalInLikeString joins them. Errors leave as exceptions
 * through ShowError.
 */
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using Briraria.Delo.Common;
using Briraria.Delo96.Api;
using Briraria.Delo96.Api.Entities;

namespace Briraria.Delo.Srch.Helpers
{
    public static class ReportHelper
    {
        #region Card preparation handling
        /// <summary>
        /// Throws once, with every validation message joined by "&lt;br /&gt;"; it returns normally
        /// only when there are no messages.
        /// </summary>
        public static void ValidateCards(string DUEs)
        {
            List<string> errors = ValidateUserRights(DUEs);
            if (errors != null && errors.Count > 0)
            {
                ShowError(String.Join("<br />", errors));
            }
        }

        /// <summary>
        /// ShowError throws, so the first validation message ends the call. With no messages,
        /// GetValidCardDues reads the user's cards again and returns the permitted DUEs among the
        /// requested ones, joined by "|".
        /// </summary>
        public static string GetReportCards(string DUEs)
        {
            List<string> errors = ValidateUserRights(DUEs);
            if (errors != null && errors.Count > 0)
            {
                foreach (string error in errors)
                    ShowError(error);
            }
            return GetValidCardDues(DUEs);
        }

        /// <summary>
        /// Appends "%" to each "|"-separated item after removing any "%" already in it, so every
        /// value becomes a LIKE prefix pattern: "0.1.|0.2%" becomes "0.1.%|0.2%". Null or empty
        /// input gives an empty string.
        /// </summary>
        public static string AddPercentToDues(string dues)
        {
            return string.IsNullOrEmpty(dues) ? string.Empty : dues.Replace("%", "").Replace("|", "%|") + '%';
        }
        #endregion

        /// <summary>
        /// Format takes two placeholders, {0} and {1}, and dateValue is expected as "left:right". A
        /// side equal to "null" becomes "-". Both become "-" when the value is empty or does not
        /// split into exactly two parts: "5:null" fills "5" and "-", while "a:b:c" fills "-" and
        /// "-".
        /// </summary>
        public static string GetFormatedDataText(string Format, string dateValue)
        {
            string ret = string.Format(Format, "-", "-");
            if (!string.IsNullOrEmpty(dateValue))
            {
                string[] vals = dateValue.Split(':');
                if (vals.Count() == 2)
                {
                    ret = string.Format(Format,
                        vals[0] == "null" ? "-" : vals[0],
                        vals[1] == "null" ? "-" : vals[1]);
                }
                else
                {
                    ret = string.Format(Format, "-", "-");
                }
            }
            return ret;
        }

        /// <summary>
        /// Метод для создания текста команды для БД, который будет добавлен в условие where для sql-запроса
        /// </summary>
        /// <param name="strField">Имя поля</param>
        /// <param name="strDue">Критерии поля</param>
        /// <param name="numeric">Есть ли среди критериев в due числовые значения, по которым надо делать точное сравнение</param>
        public static string SubReplace_InLike(string strField, string strDue, bool numeric = false)
        {
            // используется, если поставить первым в параметре @not в выражении 'in'
            var isNotField = strField.ToUpper().StartsWith("@NOT ") && strField.ToUpper().EndsWith("@");
            string retVal;
            // The field arrives wrapped in one leading and one trailing character, as in "@X@",
            // and both are cut. A "@not " prefix in any case marks a negated condition, and its
            // five characters are cut too, so "@not X@" yields "X" with isNotField set.
            strField = isNotField ? strField[5..^1] : strField[1..^1];
            // An empty criterion places no restriction and gives "1=1".
            retVal = string.IsNullOrEmpty(strDue) ? "1=1" : GetInLikeString(strDue, strField, ref isNotField);
            // Если среди due есть числовые значения, то для них нужно делать точное сравнение
            if (numeric && !string.IsNullOrEmpty(strDue) && strDue != "%" && IsNumericDue(strDue))
            {
                // With numeric set and every item parsing as a decimal, all quotes are dropped so
                // the IN lists compare numbers: "X in ('1', '2')" becomes "X in (1, 2)".
                retVal = retVal.Replace("'", "");
            }
            // The parentheses keep the OR-joined parts together when the result is ANDed with
            // other conditions, and let the negation below cover the whole expression, as in "(not
            // (X in ('A')))".
            retVal = WrapInParentheses(retVal);
            if (isNotField)
            {
                retVal = WrapInNot(retVal);
                strField = "not " + strField;
            }
            return retVal;
        }

        /// <summary>
        /// Items ending in "%" become LIKE comparisons with quotes doubled. The other items are
        /// collected and turned into IN lists by Cutter, and BuildFinalInLikeString joins the two
        /// parts with OR. For "A%|B|C" on field F the result is "F like 'A%' or F in ('B', 'C')".
        /// isNotField is passed by reference but is not changed here.
        /// </summary>
        public static string GetInLikeString(string due, string fieldName, ref bool isNotField)
        {
            StringBuilder inPart = new StringBuilder();
            StringBuilder likePart = new StringBuilder();

            string[] dueItems = due.Split("|");

            foreach (string item in dueItems)
            {
                if (item.EndsWith('%'))
                {
                    if (likePart.Length > 0)
                    {
                        likePart.Append(" or ");
                    }
                    likePart.Append($"{fieldName} like '{item.Replace("'", "''")}'");
                }
                else
                {
                    if (inPart.Length > 0)
                    {
                        inPart.Append('|');
                    }
                    inPart.Append(item);
                }
            }

            if (inPart.Length > 0)
            {
                // The collected plain items are split again so Cutter can quote them and break
                // them into lists of at most 900 values.
                string[] items = inPart.ToString().Split("|");
                inPart.Clear();
                inPart.Append(Cutter(fieldName, items, 900));
            }
            return BuildFinalInLikeString(likePart.ToString(), inPart.ToString(), fieldName);
        }

        /// <summary>
        /// Every error path in this class ends here, and the message is raised as a plain Exception
        /// for the caller to handle.
        /// </summary>
        public static void ShowError(string text)
        {
            throw new Exception(text);
        }

        #region получение команд
        /// <summary>
        /// Assembly.GetCallingAssembly gives the assembly of the method that called this one, so
        /// each caller reads the resource "&lt;assembly&gt;.Dictionary.Cmd.xml" embedded in its own
        /// assembly.
        /// </summary>
        public static string GetCommand(string commandId)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            string assemblyName = GetAssemblyName(callingAssembly);

            string resourceNameAndType = $"{assemblyName}.Dictionary.Cmd.xml, {assemblyName}";
            // The "resource, assembly" string is split on the comma: the part after it is loaded
            // as the assembly, and the part before it is the manifest resource name.
            string[] str = resourceNameAndType.Split(',');
            using Stream stream = Assembly.Load(str[1].Trim()).GetManifestResourceStream(str[0].Trim());
            string xmlText = new StreamReader(stream).ReadToEnd();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlText);
            // The command is the node whose id attribute equals commandId, and its inner text is
            // returned.
            XmlNode xmlNode = xmlDocument.SelectSingleNode("//command[@id='" + commandId + "']");

            return xmlNode.InnerText;
        }

        /// <summary>
        /// Same lookup with the assembly given explicitly, for callers such as ViewCommand that sit
        /// inside this helper.
        /// </summary>
        public static string GetCommand(string commandId, string assemblyName)
        {
            string resourceNameAndType = $"{assemblyName}.Dictionary.Cmd.xml, {assemblyName}";
            string[] str = resourceNameAndType.Split(',');
            using Stream stream = Assembly.Load(str[1].Trim()).GetManifestResourceStream(str[0].Trim());
            string xmlText = new StreamReader(stream).ReadToEnd();
            XmlDocument xmlDocument = new XmlDocument();
            xmlDocument.LoadXml(xmlText);
            XmlNode xmlNode = xmlDocument.SelectSingleNode("//command[@id='" + commandId + "']");

            return xmlNode.InnerText;
        }
        #endregion
        #region Получение имени и нименования классификатора(ов) по DUE
        /// <summary>
        /// Searches classifier entries of type T that match the DUE criteria and joins their
        /// ISN_LCLASSIF values with separator; no matches give an empty string.
        /// </summary>
        public static string GetIsnsFromDues<T>(string dues, string separator) where T : ClassifTree
        {
            Query<T> query = new Query<T>(LoadMode.Current);
            query.SA.Criteria["DUE"] = dues;
            List<T> classifs = EntityHelper.Search<T>(query);
            return String.Join(separator, classifs.Select(x => x.ISN_LCLASSIF));
        }

        /// <summary>
        /// Like GetIsnsFromDues but joins CLASSIF_NAME values, and returns the empty placeholder
        /// without querying when dues is null or empty.
        /// </summary>
        public static string GetClassifNamesFromDues<T>(string dues, string split, string empty) where T : ClassifTree
        {
            if (string.IsNullOrEmpty(dues))
            {
                return empty;
            }
            Query<T> query = new Query<T>(LoadMode.Current);
            query.SA.Criteria["DUE"] = dues;
            List<T> classifs = EntityHelper.Search<T>(query);
            return string.Join(split, classifs.Select(x => x.CLASSIF_NAME));
        }
        #endregion

        /// <summary>
        /// The calling assembly is resolved here and passed on, because GetCommand(cmdId) called
        /// from this method would see this helper's assembly as its caller. Each argument then
        /// replaces its "{key}" placeholder: key "due" with value "0.1" turns "{due}" into "0.1".
        /// Placeholders with no matching argument stay as written.
        /// </summary>
        public static string ViewCommand(string cmdId, CmdArguments args = null)
        {
            Assembly callingAssembly = Assembly.GetCallingAssembly();
            string assemblyName = GetAssemblyName(callingAssembly);

            string result = GetCommand(cmdId, assemblyName);
            if (args != null)
            {
                foreach (var argument in args)
                {
                    result = result.Replace("{" + argument.Key.ToString() + "}", argument.Value.ToString());
                }
            }
            return result;
        }

        private static string GetAssemblyName(Assembly assembly)
        {
            return assembly.GetName().Name;
        }

        private static string BuildFinalInLikeString(string likeStr, string inStr, string fieldName)
        {
            // " or " is inserted only when both parts have content. When both are empty, the
            // result matches every row with "like '%'".
            bool needJoin = string.IsNullOrEmpty(likeStr) == false && string.IsNullOrEmpty(inStr) == false;

            StringBuilder resultStr = new StringBuilder(likeStr);
            if (needJoin)
            {
                resultStr.Append(" or ");
            }
            resultStr.Append(inStr);
            return resultStr.Length > 0
                ? resultStr.ToString()
                : fieldName + " like '%'";
        }

        /// <summary>
        /// Writes "column in (...)" with each item quoted and its inner quotes doubled. After every
        /// cutCount-th item that is not the last, the list closes and a new "or column in (" opens.
        /// With cutCount 900 and 901 items, the first 900 share one list and the last stands alone
        /// in a second.
        /// </summary>
        private static string Cutter(string columnName, string[] items, long cutCount)
        {
            StringBuilder strBld = new StringBuilder();
            strBld.Append($"{columnName} in (");
            for (int i = 0; i < items.Length; i++)
            {
                strBld.Append($"'{items[i].Replace("'", "''")}'");

                if (i != items.Length - 1)
                {
                    if ((i + 1) % cutCount == 0)
                    {
                        strBld.Append(")");
                        strBld.Append(" or ");
                        strBld.Append(columnName);
                        strBld.Append(" in (");
                    }
                    else
                    {
                        strBld.Append(", ");
                    }
                }
            }
            strBld.Append(")");
            return strBld.ToString();
        }

        private static string WrapInParentheses(string str)
        {
            return "(" + str + ")";
        }

        private static bool IsNumericDue(string due)
        {
            // The due counts as numeric only if each "|" item parses as a decimal under the
            // invariant culture with Float style, which allows a sign, a "." decimal point, an
            // exponent and surrounding white space. "1|2.5" passes and "1|A" does not.
            return due.Split('|').All(item =>
                decimal.TryParse(item, NumberStyles.Float, CultureInfo.InvariantCulture, out _));
        }

        private static string WrapInNot(string str)
        {
            return "(not " + str + ")";
        }

        /// <summary>
        /// A null or empty DUEs is treated as "%", meaning all cards. The user's cards are reduced
        /// to those whose CanGetReports flag is '1', and if none remain a single message is
        /// returned at once. Otherwise a message is added when none of the requested cards is
        /// permitted. For an explicit list, another message names any requested card department
        /// that lacks the right.
        /// </summary>
        private static List<string> ValidateUserRights(string DUEs)
        {
            if (String.IsNullOrEmpty(DUEs))
                DUEs = "%";

            List<string> errors = new List<string>();

            USER_CL_Entity user = WorkContext.Current.User();
            string[] arrDUEs = DUEs.Split('|');

            List<USERCARD_Entity> ucList =
                user.USERCARD_List.Where(uc => user.Rights.GetCardRightFlag(CardRight.CanGetReports, uc.DUE) ==
                                               '1').ToList();
            if (ucList.Count == 0)
            {
                errors.Add("У пользователя нет прав на получение отчетов!");
                return errors;
            }

            // Список всех подразделений
            List<DEPARTMENT_Entity> allCards = GetAllDepartments(DUEs);
            // Departments found for the criteria whose DUE matches none of the permitted cards.
            List<DEPARTMENT_Entity> CardsWithoutRights =
                allCards.Where(cr => !ucList.Any(c => c.DUE == cr.DUE)).ToList();

            // With "%" every permitted card is kept; otherwise only the cards whose DUE appears
            // exactly in the requested list are kept.
            ucList = ucList.Where(uc => string.IsNullOrEmpty(DUEs) || DUEs == "%" || arrDUEs.Contains(uc.DUE)).ToList();

            if (ucList.Count == 0)
            {
                errors.Add("Нет выбранных картотек с правом получения отчетов!");
            }

            // With "%" the departments without the right are not reported, so selecting everything
            // is not blocked by cards the user cannot use.
            if (DUEs != "%")
            {
                CardsWithoutRights =
                    CardsWithoutRights.Where(uc =>
                        string.IsNullOrEmpty(DUEs) || DUEs == "%" || arrDUEs.Contains(uc.DUE)).ToList();
                if (CardsWithoutRights.Count > 0)
                {
                    string cardNames =
                        String.Join(", ", CardsWithoutRights.Select(uc => uc.CARD_Ref.Entity.CARD_NAME));
                    errors.Add("Выбраны картотеки без права получения отчетов:<br />" + cardNames + ". " +
                               "<br />Удалите их из параметров!");
                }
            }

            return errors;
        }

        /// <summary>
        /// Finds departments that match the DUE criteria and have CARD_FLAG "1", that is,
        /// departments that are cards.
        /// </summary>
        private static List<DEPARTMENT_Entity> GetAllDepartments(string DUEs)
        {
            Query<DEPARTMENT_Entity> qCards = new Query<DEPARTMENT_Entity>(LoadMode.Current);
            qCards.SA.Criteria["DUE"] = DUEs;
            qCards.SA.Criteria["CARD_FLAG"] = "1";
            return EntityHelper.Search(qCards).ToList();
        }

        /// <summary>
        /// Runs the same checks as ValidateUserRights, but each failure throws through ShowError.
        /// There is no separate check for a user with no permitted card at all, so that user gets
        /// the "no selected cards" message. Returns the kept DUEs joined by "|".
        /// </summary>
        private static string GetValidCardDues(string DUEs)
        {
            if (String.IsNullOrEmpty(DUEs))
                DUEs = "%";

            USER_CL_Entity user = WorkContext.Current.User();
            var arrDUEs = DUEs.Split('|');

            List<USERCARD_Entity> ucList =
                user.USERCARD_List.Where(uc => user.Rights.GetCardRightFlag(CardRight.CanGetReports, uc.DUE) == '1')
                    .ToList();

            // Список всех подразделений
            List<DEPARTMENT_Entity> allCards = GetAllDepartments(DUEs);
            List<DEPARTMENT_Entity> CardsWithoutRights =
                allCards.Where(cr => !ucList.Any(c => c.DUE == cr.DUE)).ToList();

            ucList = ucList.Where(uc => string.IsNullOrEmpty(DUEs) || DUEs == "%" || arrDUEs.Contains(uc.DUE)).ToList();
            if (ucList.Count == 0)
            {
                ShowError("Нет выбранных картотек с правом получения отчетов!");
            }

            if (DUEs != "%")
            {
                CardsWithoutRights =
                    CardsWithoutRights.Where(uc =>
                        string.IsNullOrEmpty(DUEs) || DUEs == "%" || arrDUEs.Contains(uc.DUE)).ToList();
                if (CardsWithoutRights.Count > 0)
                {
                    string cardNames =
                        String.Join(", ", CardsWithoutRights.Select(uc => uc.CARD_Ref.Entity.CARD_NAME));
                    ShowError("Выбраны картотеки без права получения отчетов:<br />" + cardNames + ". " +
                              "<br />Удалите их из параметров!");
                }
            }

            return String.Join("|", ucList.Select(uc => uc.DUE));
        }
    }
}
