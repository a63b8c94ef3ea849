using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace DorreRel.Utilities
{
    /// <summary>
    /// Strongly typed property friendly event raisable binding method for use with MVVM
    /// </summary>
    public class PropertyHandler: INotifyPropertyChanged
    {
        /// <summary>
        /// event raised by DataBinding sources (Views)
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Method to raise the <seealso cref="PropertyChanged" /> event.
        /// </summary>
        /// <typeparam name="T">Inferred type of value being passed to model property.</typeparam>
        /// <param name="expr">The model property expression.</param>
        public void OnPropertyChanged<T>(Expression<Func<T>> expr)
        {
            // The expression is parsed only when someone is subscribed.
            if (PropertyChanged != null)
            {
                var memberName = PropertyHandler.GetPropertyName(expr);
                PropertyChanged(this, new PropertyChangedEventArgs(memberName));
            }
        }

        /// <summary>
        /// Method to get the strongly typed property name as string.
        /// </summary>
        /// <typeparam name="T">Inferred type of value being passed to model property.</typeparam>
        /// <param name="method">The property as a lamda expression.</param>
        /// <returns>String representation of property, i.e. prop => "prop".</returns>
        private static string GetPropertyName<T>(Expression<Func<T>> method)
        {
            var lambda = method as LambdaExpression;
            if (lambda == null) throw new ArgumentNullException("method");              //Should never really come to this stage

            MemberExpression memberExpr = null;
            // A Convert node appears when T is wider than the property type. For example,
            // OnPropertyChanged<object>(() => Count) wraps an int property, so the member is taken
            // from the operand.
            if (lambda.Body.NodeType == ExpressionType.Convert)
            {
                memberExpr = ((UnaryExpression)lambda.Body).Operand as MemberExpression;
            }
            else if (lambda.Body.NodeType == ExpressionType.MemberAccess)
            {
                memberExpr = lambda.Body as MemberExpression;
            }

            // Anything other than a plain member access, such as () => a + b, throws
            // ArgumentException.
            if (memberExpr == null) throw new ArgumentException("method");              //Should never really come to this stage

            // Only the last member's name is returned, so () => Model.Name raises "Name".
            return memberExpr.Member.Name;
        }
    }
}
