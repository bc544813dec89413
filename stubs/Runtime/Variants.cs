// Stand-in for the robot runtime library: the variants that hold a job's variables.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace WinAutomation.Shared.Runtime.Variants
{
	public abstract class Variant : IEnumerable
	{
		public static Variant CreateVariant(object value)
		{
			return value as Variant ?? new TextVariant(Convert.ToString(value));
		}

		public Variant GetProperty(string propertyName)
		{
			return CreateVariant(GetType().GetProperty(propertyName).GetValue(this, null));
		}

		/// <summary>A single value is a list of one item.</summary>
		public virtual IEnumerator GetEnumerator()
		{
			yield return this;
		}

		public static Variant operator +(Variant left, Variant right)
		{
			return new TextVariant(string.Concat(left, right));
		}
	}

	public class TextVariant : Variant
	{
		private readonly string _Text;

		public TextVariant() : this("") { }

		public TextVariant(string text)
		{
			_Text = text ?? "";
		}

		public override string ToString()
		{
			return _Text;
		}
	}

	public class FolderVariant : TextVariant
	{
		public FolderVariant() { }

		public FolderVariant(string path) : base(path) { }
	}

	public class FileVariant : TextVariant
	{
		public FileVariant() { }

		public FileVariant(string path) : base(path) { }

		public FolderVariant Directory { get { return new FolderVariant(Path.GetDirectoryName(ToString())); } }
	}

	public class ListVariant<T> : Variant where T : Variant
	{
		public readonly List<T> Items = new List<T>();

		public override IEnumerator GetEnumerator()
		{
			return Items.GetEnumerator();
		}
	}

	public class NumericVariant : Variant
	{
		public NumericVariant(string text = "0")
		{
			Value = decimal.Parse(text, CultureInfo.InvariantCulture);
		}

		public decimal Value { get; set; }

		public static NumericVariant FromText(string text, bool invariantCulture)
		{
			return new NumericVariant { Value = decimal.Parse(text, invariantCulture ? CultureInfo.InvariantCulture : CultureInfo.CurrentCulture) };
		}

		public override string ToString()
		{
			return Value.ToString(CultureInfo.InvariantCulture);
		}
	}
}
