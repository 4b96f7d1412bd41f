// Stand-in for the product's framework (Welririx), the host that loads the applets and can't be
// had here: results, data rules and components, with only the members that the applets call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Welririx.Core.Diagnostics;

namespace Welririx.Core
{
    /// <summary>
    /// The outcome of a step: success, or a failure with its message.
    /// </summary>
    public class Result
    {
        internal Result(string message)
        {
            Message = message;
        }

        public static Result Success
        {
            get { return new Result(null); }
        }

        public string Message { get; private set; }

        public bool IsSuccess
        {
            get { return Message == null; }
        }

        public bool HasFailed
        {
            get { return !IsSuccess; }
        }

        /// <summary>
        /// Fails when either side failed, keeping the first failure's message.
        /// </summary>
        public static Result operator +(Result left, Result right)
        {
            return left.HasFailed ? left : right;
        }
    }
}

namespace Welririx.Core.Diagnostics
{
    /// <summary>
    /// Makes the failed Result that says what went wrong.
    /// </summary>
    public static class Failure
    {
        public static Result Because(string message)
        {
            return new Result(message);
        }
    }
}

namespace Welririx.Core.Data
{
    public enum OrderByDirection { Ascending }

    public enum ComparisonOperator { Like }

    public class DBOperativeCollection : List<IDOperativeByCommonID>
    {
    }

    /// <summary>
    /// A rule on one column, named "Table.Column", that a collection's Load(rules) applies to each
    /// row: Like has the SQL meaning, % any run of characters and _ one character.
    /// </summary>
    public class IDOperativeByCommonID
    {
        private readonly string column;
        private readonly Regex pattern;

        public IDOperativeByCommonID(string product, string tableColumn, ComparisonOperator comparison, object value)
        {
            column = tableColumn.Substring(tableColumn.IndexOf('.') + 1);
            string like = Regex.Escape(value.ToString()).Replace("%", ".*").Replace("_", ".");
            pattern = new Regex("^" + like + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        internal bool Matches(DataRow row)
        {
            return pattern.IsMatch(Convert.ToString(row[column]));
        }
    }
}

namespace Welririx.Core.Business
{
    public interface IComponentCode
    {
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class CodeDefinitionAttribute : Attribute
    {
        public CodeDefinitionAttribute()
        {
            IsStandardCodeDefinition = true;
        }

        public bool IsStandardCodeDefinition { get; set; }
    }

    public static class MethodSet
    {
        public static T GetTypeAttribute<T>(Type type, bool inherit) where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(type, typeof(T), inherit);
        }
    }

    /// <summary>
    /// The signed-in user. The list of server licences that the user has bought starts empty.
    /// </summary>
    public class User
    {
        private readonly Hashtable purchasedServerLicences = new Hashtable();

        public Hashtable GetPurchasedServerLicList()
        {
            return purchasedServerLicences;
        }
    }

    public static class ServerApplication
    {
        public static object NewComponent(string className, object context, User user)
        {
            return NewComponent(className, user);
        }

        /// <summary>
        /// A new instance of the class of that full name among the loaded assemblies; null where
        /// there is none.
        /// </summary>
        public static object NewComponent(string className, User user)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies()
                .Select(assembly => assembly.GetType(className)).FirstOrDefault(found => found != null);
            return type == null ? null : Activator.CreateInstance(type);
        }

        /// <summary>
        /// The interface IX is made as the class X of its namespace.
        /// </summary>
        public static T NewComponent<T>() where T : class
        {
            return (T)NewComponent(typeof(T).Namespace + "." + typeof(T).Name.Substring(1), null);
        }
    }
}
