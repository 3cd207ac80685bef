// Stand-in for the maker's DentalConfig assembly, type DentalConfig.GenericLibrary.TypeUtils.
using System.Linq.Expressions;

namespace DentalConfig.GenericLibrary;

// Names of members taken from expressions, e.g. GetPropertyName(() => SelectedObject) gives "SelectedObject".
public static partial class TypeUtils
{
    public static string GetPropertyName<T>(Expression<Func<T>> expression) => GetMemberName(expression?.Body);

    private static string GetMemberName(Expression body)
    {
        if (body is UnaryExpression unary && (unary.NodeType == ExpressionType.Convert || unary.NodeType == ExpressionType.ConvertChecked))
            body = unary.Operand;
        if (body is MemberExpression member)
            return member.Member.Name;
        if (body is MethodCallExpression call)
            return call.Method.Name;
        throw new ArgumentException("The expression does not name a member.", nameof(body));
    }
}
