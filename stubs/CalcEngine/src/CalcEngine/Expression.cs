// Stands in for the CalcEngine expression library (not served; no served package evaluates complex-number
// expressions): parses a user formula once and evaluates it over System.Numerics.Complex values.
// Grammar: + - * /, unary minus, parentheses, numbers in the given culture, variables and the
// functions the calculated-signal dialog lists (ABS ACOS ASIN ATAN COS EXP LN PI POWER SIN TAN ANGLE CMP RE IM MOD
// ARG ARGDEG SPRG MGN). MGN(x) evaluates x over the instantaneous values of the variables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Numerics;

namespace CalcEngine
{
	public sealed class Expression
	{
		/// <summary>
		/// A parsed node: evaluates with the variable lookup (name, instantaneous) and the current mode.
		/// </summary>
		private delegate Complex Node(Func<string, bool, Complex> variable, bool instantaneous);

		private static readonly Dictionary<string, KeyValuePair<int, Func<Complex[], Complex>>> Functions =
			new Dictionary<string, KeyValuePair<int, Func<Complex[], Complex>>>(StringComparer.OrdinalIgnoreCase)
			{
				{ "ABS", F(1, a => a[0].Magnitude) },
				{ "ACOS", F(1, a => Complex.Acos(a[0])) },
				{ "ASIN", F(1, a => Complex.Asin(a[0])) },
				{ "ATAN", F(1, a => Complex.Atan(a[0])) },
				{ "COS", F(1, a => Complex.Cos(a[0])) },
				{ "EXP", F(1, a => Complex.Exp(a[0])) },
				{ "LN", F(1, a => Complex.Log(a[0])) },
				{ "PI", F(0, a => Math.PI) },
				{ "POWER", F(2, a => Complex.Pow(a[0], a[1])) },
				{ "SIN", F(1, a => Complex.Sin(a[0])) },
				{ "TAN", F(1, a => Complex.Tan(a[0])) },
				{ "ANGLE", F(2, a => Math.IEEERemainder(a[0].Phase - a[1].Phase, 2 * Math.PI)) },
				{ "CMP", F(2, a => new Complex(a[0].Real, a[1].Real)) },
				{ "RE", F(1, a => a[0].Real) },
				{ "IM", F(1, a => a[0].Imaginary) },
				{ "MOD", F(1, a => a[0].Magnitude) },
				{ "ARG", F(1, a => a[0].Phase) },
				{ "ARGDEG", F(1, a => a[0].Phase * 180 / Math.PI) },
				{ "SPRG", F(1, a => Complex.Conjugate(a[0])) },
				{ "MGN", F(1, a => a[0]) }
			};

		private readonly string mText;
		private readonly NumberFormatInfo mNumberFormat;
		private readonly string mListSeparator;
		private readonly Dictionary<string, int> mVariables = new Dictionary<string, int>();
		private readonly Node mRoot;
		private int mPos;

		/// <summary>
		/// Variable names in the order of their first use, with that order.
		/// </summary>
		public IReadOnlyDictionary<string, int> Variables => mVariables;

		private Expression(string text, CultureInfo culture)
		{
			mText = text ?? string.Empty;
			culture = culture ?? CultureInfo.InvariantCulture;
			mNumberFormat = culture.NumberFormat;
			mListSeparator = culture.TextInfo.ListSeparator;
			if (mListSeparator == mNumberFormat.NumberDecimalSeparator)
				mListSeparator = ";";
			mRoot = ParseSum();
			SkipSpaces();
			if (mPos < mText.Length)
				throw Error("лишний символ «" + mText[mPos] + "»");
		}

		/// <summary>
		/// Parses the text; a bad expression raises ExpressionException.
		/// </summary>
		public static Expression Parse(string text, CultureInfo culture)
		{
			return new Expression(text, culture);
		}

		/// <summary>
		/// Evaluates the expression; variable(name, instantaneous) gives the value of a variable, instantaneous being
		/// true inside MGN() or when the whole expression is evaluated in instantaneous values.
		/// </summary>
		public Complex Evaluate(Func<string, bool, Complex> variable, bool instantaneous = false)
		{
			return mRoot(variable, instantaneous);
		}

		private static KeyValuePair<int, Func<Complex[], Complex>> F(int argCount, Func<Complex[], Complex> f)
		{
			return new KeyValuePair<int, Func<Complex[], Complex>>(argCount, f);
		}

		private ExpressionException Error(string what)
		{
			return new ExpressionException(string.Format("Ошибка в формуле «{0}» (позиция {1}): {2}.", mText, mPos + 1, what));
		}

		private void SkipSpaces()
		{
			while (mPos < mText.Length && char.IsWhiteSpace(mText[mPos]))
				mPos++;
		}

		private bool Take(string token)
		{
			SkipSpaces();
			if (string.CompareOrdinal(mText, mPos, token, 0, token.Length) != 0)
				return false;
			mPos += token.Length;
			return true;
		}

		private Node ParseSum()
		{
			var left = ParseProduct();
			while (true)
			{
				Node l = left, r;
				if (Take("+"))
				{
					r = ParseProduct();
					left = (v, m) => l(v, m) + r(v, m);
				}
				else if (Take("-"))
				{
					r = ParseProduct();
					left = (v, m) => l(v, m) - r(v, m);
				}
				else
					return left;
			}
		}

		private Node ParseProduct()
		{
			var left = ParseUnary();
			while (true)
			{
				Node l = left, r;
				if (Take("*"))
				{
					r = ParseUnary();
					left = (v, m) => l(v, m) * r(v, m);
				}
				else if (Take("/"))
				{
					r = ParseUnary();
					left = (v, m) => l(v, m) / r(v, m);
				}
				else
					return left;
			}
		}

		private Node ParseUnary()
		{
			if (Take("-"))
			{
				var operand = ParseUnary();
				return (v, m) => -operand(v, m);
			}
			if (Take("+"))
				return ParseUnary();
			return ParsePrimary();
		}

		private Node ParsePrimary()
		{
			SkipSpaces();
			if (mPos >= mText.Length)
				throw Error("ожидается значение");
			char c = mText[mPos];
			if (Take("("))
			{
				var inner = ParseSum();
				if (!Take(")"))
					throw Error("ожидается «)»");
				return inner;
			}
			if (char.IsDigit(c) || mText.IndexOf(mNumberFormat.NumberDecimalSeparator, mPos, StringComparison.Ordinal) == mPos)
				return ParseNumber();
			if (char.IsLetter(c) || c == '_')
				return ParseName();
			throw Error("недопустимый символ «" + c + "»");
		}

		private Node ParseNumber()
		{
			int start = mPos;
			string sep = mNumberFormat.NumberDecimalSeparator;
			while (mPos < mText.Length && (char.IsDigit(mText[mPos]) || string.CompareOrdinal(mText, mPos, sep, 0, sep.Length) == 0))
				mPos += char.IsDigit(mText[mPos]) ? 1 : sep.Length;
			if (mPos < mText.Length && (mText[mPos] == 'e' || mText[mPos] == 'E'))
			{
				int e = mPos + 1;
				if (e < mText.Length && (mText[e] == '+' || mText[e] == '-'))
					e++;
				if (e < mText.Length && char.IsDigit(mText[e]))
				{
					mPos = e;
					while (mPos < mText.Length && char.IsDigit(mText[mPos]))
						mPos++;
				}
			}
			double value;
			if (!double.TryParse(mText.Substring(start, mPos - start), NumberStyles.Float, mNumberFormat, out value))
			{
				mPos = start;
				throw Error("неверное число");
			}
			return (v, m) => value;
		}

		private Node ParseName()
		{
			int start = mPos;
			while (mPos < mText.Length && (char.IsLetterOrDigit(mText[mPos]) || mText[mPos] == '_'))
				mPos++;
			string name = mText.Substring(start, mPos - start);
			KeyValuePair<int, Func<Complex[], Complex>> function;
			if (!Take("("))
			{
				if (!mVariables.ContainsKey(name))
					mVariables.Add(name, mVariables.Count);
				return (v, m) => v(name, m);
			}
			if (!Functions.TryGetValue(name, out function))
			{
				mPos = start;
				throw Error("неизвестная функция «" + name + "»");
			}
			var args = new List<Node>();
			if (!Take(")"))
			{
				do
					args.Add(ParseSum());
				while (Take(mListSeparator));
				if (!Take(")"))
					throw Error("ожидается «)»");
			}
			if (args.Count != function.Key)
				throw Error(string.Format("функция {0} принимает аргументов: {1}", name.ToUpperInvariant(), function.Key));
			var f = function.Value;
			bool isInstantaneous = string.Equals(name, "MGN", StringComparison.OrdinalIgnoreCase);
			return (v, m) =>
			{
				var values = new Complex[args.Count];
				for (int i = 0; i < values.Length; i++)
					values[i] = args[i](v, m || isInstantaneous);
				return f(values);
			};
		}
	}
}
