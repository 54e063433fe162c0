/*
 * Builds boolean filter expressions that can be combined at run time; True and False give neutral
 * starting points for And and Or chains.
 */
using System.Linq.Expressions;

namespace Common.Varie;

public static class PredicateBuilder
{
    public static Expression<Func<T, bool>> True<T>() =>
        f => true;

    public static Expression<Func<T, bool>> False<T>() =>
        f => false;

    public static Expression<Func<T, bool>> Or<T>
        (this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
    {
        if (expr1 == null && expr2 == null)
            return null;

        if (expr1 == null)
            return expr2;

        if (expr2 == null)
            return expr1;

        // Invoking expr2 on expr1's parameters lets two lambdas with separate parameter objects
        // share one, giving a single-parameter lambda built on OrElse.
        var invokedExpr = Expression.Invoke(expr2, expr1.Parameters
            .Cast<Expression>());

        return Expression
            .Lambda<Func<T, bool>>(Expression.OrElse(expr1.Body, invokedExpr), expr1.Parameters);


    }

    public static Expression<Func<T, bool>> And<T>
        (this Expression<Func<T, bool>> expr1, Expression<Func<T, bool>> expr2)
    {
        if (expr1 == null && expr2 == null)
            return null;

        if (expr1 == null)
            return expr2;

        if (expr2 == null)
            return expr1;

        // This is the same combination as Or, but with AndAlso, so expr2 is evaluated only when
        // expr1 is true.
        var invokedExpr = Expression.Invoke(expr2, expr1.Parameters
            .Cast<Expression>());

        return Expression
            .Lambda<Func<T, bool>>(Expression.AndAlso(expr1.Body, invokedExpr), expr1.Parameters);

    }
}
