using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

// A formula of the game data ("target_damage * 0.5 + 2", "-(owner_ap - 1) / 2", "infinite"):
// numbers, variables, + - * /, unary minus and parentheses. The values of the variables come
// from the delegate given to Evaluate.
// An expression is a sum of terms: Parse makes one term, Add joins the terms of two expressions.
// Enumerating an expression gives its terms, so the changes they make can be applied one after
// another. zero has no terms; a formula that is the constant 0 (or nothing) parses to zero.
public class IgExpression : IEnumerable<IgExpression>
{
	public delegate float VariablesDelegate(string variableName);

	public static readonly IgExpression zero = new IgExpression(new Term[0]);

	readonly Term[] terms;

	IgExpression(Term[] terms)
	{
		this.terms = terms;
	}

	public static IgExpression Parse(string text)
	{
		if (string.IsNullOrEmpty(text) || text.Trim().Length == 0)
			return zero;

		Node root = new Parser(text).ParseAll();

		Constant constant = root as Constant;
		if (constant != null && constant.value == 0f)
			return zero;

		return new IgExpression(new Term[] { new Term(text.Trim(), root) });
	}

	public float Evaluate(VariablesDelegate variables)
	{
		float result = 0f;
		foreach (Term term in terms)
			result += term.root.Evaluate(variables);
		return result;
	}

	public IgExpression Add(IgExpression other)
	{
		if (other == null || other.terms.Length == 0)
			return this;
		if (terms.Length == 0)
			return other;

		Term[] sum = new Term[terms.Length + other.terms.Length];
		terms.CopyTo(sum, 0);
		other.terms.CopyTo(sum, terms.Length);
		return new IgExpression(sum);
	}

	// True for the expression that changes nothing (zero)
	public bool IsBaseExpression()
	{
		return terms.Length == 0;
	}

	public IEnumerator<IgExpression> GetEnumerator()
	{
		if (terms.Length == 1)
		{
			yield return this;
			yield break;
		}

		foreach (Term term in terms)
			yield return new IgExpression(new Term[] { term });
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public override string ToString()
	{
		if (terms.Length == 0)
			return "0";
		if (terms.Length == 1)
			return terms[0].source;

		StringBuilder text = new StringBuilder();
		foreach (Term term in terms)
		{
			if (text.Length > 0)
				text.Append(" + ");
			text.Append('(').Append(term.source).Append(')');
		}
		return text.ToString();
	}

	#region Terms and their trees

	class Term
	{
		public readonly string source;
		public readonly Node root;

		public Term(string source, Node root)
		{
			this.source = source;
			this.root = root;
		}
	}

	abstract class Node
	{
		public abstract float Evaluate(VariablesDelegate variables);
	}

	class Constant : Node
	{
		public readonly float value;

		public Constant(float value)
		{
			this.value = value;
		}

		public override float Evaluate(VariablesDelegate variables)
		{
			return value;
		}
	}

	class Variable : Node
	{
		readonly string name;

		public Variable(string name)
		{
			this.name = name;
		}

		public override float Evaluate(VariablesDelegate variables)
		{
			return variables != null ? variables(name) : 0f;
		}
	}

	class Negate : Node
	{
		readonly Node operand;

		public Negate(Node operand)
		{
			this.operand = operand;
		}

		public override float Evaluate(VariablesDelegate variables)
		{
			return -operand.Evaluate(variables);
		}
	}

	class Binary : Node
	{
		readonly char operation;
		readonly Node left;
		readonly Node right;

		public Binary(char operation, Node left, Node right)
		{
			this.operation = operation;
			this.left = left;
			this.right = right;
		}

		public override float Evaluate(VariablesDelegate variables)
		{
			return Apply(operation, left.Evaluate(variables), right.Evaluate(variables));
		}

		public static float Apply(char operation, float a, float b)
		{
			switch (operation)
			{
			case '+': return a + b;
			case '-': return a - b;
			case '*': return a * b;
			default: return a / b;
			}
		}
	}

	#endregion

	#region Parser

	// expression := product (('+' | '-') product)*
	// product    := unary (('*' | '/') unary)*
	// unary      := ('-' | '+') unary | primary
	// primary    := number | variable | '(' expression ')'
	// Parts made of constants only are folded into one constant.
	class Parser
	{
		readonly string text;
		int pos = 0;

		public Parser(string text)
		{
			this.text = text;
		}

		public Node ParseAll()
		{
			Node node = ParseSum();
			SkipSpaces();
			if (pos < text.Length)
				throw Error("unexpected '" + text[pos] + "'");
			return node;
		}

		Node ParseSum()
		{
			Node node = ParseProduct();
			while (true)
			{
				char c = Peek();
				if (c != '+' && c != '-')
					return node;
				pos++;
				node = MakeBinary(c, node, ParseProduct());
			}
		}

		Node ParseProduct()
		{
			Node node = ParseUnary();
			while (true)
			{
				char c = Peek();
				if (c != '*' && c != '/')
					return node;
				pos++;
				node = MakeBinary(c, node, ParseUnary());
			}
		}

		Node ParseUnary()
		{
			char c = Peek();
			if (c == '-')
			{
				pos++;
				Node operand = ParseUnary();
				Constant constant = operand as Constant;
				return constant != null ? new Constant(-constant.value) : (Node)new Negate(operand);
			}
			if (c == '+')
			{
				pos++;
				return ParseUnary();
			}
			return ParsePrimary();
		}

		Node ParsePrimary()
		{
			char c = Peek();
			if (c == '(')
			{
				pos++;
				Node node = ParseSum();
				if (Peek() != ')')
					throw Error("')' expected");
				pos++;
				return node;
			}
			if (char.IsDigit(c) || c == '.')
				return ParseNumber();
			if (char.IsLetter(c) || c == '_')
				return ParseVariable();
			if (c == '\0')
				throw Error("unexpected end");
			throw Error("unexpected '" + c + "'");
		}

		Node ParseNumber()
		{
			int start = pos;
			while (pos < text.Length && (char.IsDigit(text[pos]) || text[pos] == '.'))
				pos++;

			float value;
			if (!float.TryParse(text.Substring(start, pos - start), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out value))
				throw Error("bad number");
			return new Constant(value);
		}

		Node ParseVariable()
		{
			int start = pos;
			while (pos < text.Length && (char.IsLetterOrDigit(text[pos]) || text[pos] == '_'))
				pos++;
			return new Variable(text.Substring(start, pos - start));
		}

		static Node MakeBinary(char operation, Node left, Node right)
		{
			Constant a = left as Constant;
			Constant b = right as Constant;
			if (a != null && b != null)
				return new Constant(Binary.Apply(operation, a.value, b.value));
			return new Binary(operation, left, right);
		}

		char Peek()
		{
			SkipSpaces();
			return pos < text.Length ? text[pos] : '\0';
		}

		void SkipSpaces()
		{
			while (pos < text.Length && char.IsWhiteSpace(text[pos]))
				pos++;
		}

		FormatException Error(string message)
		{
			return new FormatException("Expression \"" + text + "\" at " + pos + ": " + message);
		}
	}

	#endregion
}
