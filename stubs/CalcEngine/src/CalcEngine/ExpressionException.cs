// Stands in for CalcEngine.ExpressionException of the CalcEngine expression library (not served): the error a
// user formula with bad syntax raises; its message is shown to the user.
using System;

namespace CalcEngine
{
	public class ExpressionException : Exception
	{
		public ExpressionException(string message) : base(message)
		{
		}
	}
}
