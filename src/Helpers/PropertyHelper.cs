/*
 * Returns the name of an instance property written as a lambda, so that property names can be
 * passed without string literals.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;

namespace Welnevel.Ted.Editor.Helpers
{
	public static class PropertyHelper
	{
		/// <summary>
		/// http://mail.datamvc.com/finding-property-name-name-of-parameter-inside-method-124953.html
		/// </summary>
		public static string GetPropertyName<T>(Expression<Func<T>> propertyExpression)
		{
			if (propertyExpression == null)
			{
				throw new ArgumentNullException("propertyExpression");
			}

			// Only a direct member access is accepted. For example, () => Name returns "Name", and
			// () => a.B returns "B".
			var memberExpression = propertyExpression.Body as MemberExpression;
			if (memberExpression == null)
			{
				throw new ArgumentException("The expression is not a member access expression.", "propertyExpression");
			}

			var property = memberExpression.Member as PropertyInfo;
			if (property == null)
			{
				throw new ArgumentException("The member access expression does not access a property.", "propertyExpression");
			}

			// The true argument also finds non-public getters, so that static properties can be
			// rejected.
			var getMethod = property.GetGetMethod(true);
			if (getMethod.IsStatic)
			{
				throw new ArgumentException("The referenced property is a static property.", "propertyExpression");
			}

			return property.Name;
		}
	}
}
