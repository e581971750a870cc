using System;
using System.Linq.Expressions;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Reads member names of a class from lambda expressions, so that names handed to the
	/// property system follow renames.
	/// </summary>
	public static class ClassReflector<T>
	{
		/// <summary>
		/// Gets the name of the property the expression reads, e.g. "Width" for p => p.Width.
		/// </summary>
		public static string PropertyNameOf<TProperty>(Expression<Func<T, TProperty>> property)
		{
			if (property == null)
			{
				throw new ArgumentNullException("property");
			}
			var body = property.Body;
			// A value-type property read as object arrives wrapped in a conversion.
			var unary = body as UnaryExpression;
			if (unary != null && unary.NodeType == ExpressionType.Convert)
			{
				body = unary.Operand;
			}
			var member = body as MemberExpression;
			if (member == null)
			{
				throw new ArgumentException("The expression does not read a member.", "property");
			}
			return member.Member.Name;
		}
	}
}
