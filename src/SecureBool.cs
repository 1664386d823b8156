/*
 * Stores a bool as an array of integer shares whose sum is 1 for true and 0 for false, drawing
 * fresh shares on every assignment. Implicit conversions let it stand in for a plain bool.
 */
using System;

namespace GameKernel
{
	[System.Diagnostics.DebuggerNonUserCode]
	[System.Diagnostics.DebuggerStepThrough]
	public sealed class SecureBool : SecureNumberBase<bool>
	{
		/// <summary>
		/// A null SecureBool throws NullReferenceException here.
		/// </summary>
		public static implicit operator bool(SecureBool self)
		{
			return self.Value;
		}

		public static implicit operator SecureBool(bool value)
		{
			return new SecureBool(value);
		}

		public SecureBool()
		{
			int size = random.Next(5, 8);
			this.numbers = new int[size];
			this.hashSeed = random.Next(1, int.MaxValue);
			this.Value = false;
		}

		public SecureBool(bool value) : this()
		{
			this.Value = value;
		}

		public SecureBool(SecureBool other) : this(other.Value)
		{
		}

		public override bool Value
		{
			get
			{
				token.Check();
				int sum = 0;
				int i = 0;
				int length = this.numbers.Length;
				while (i < length)
				{
					sum += this.numbers[i];
					i++;
				}
				// Only a sum of exactly 1 reads as true; any other sum, such as one left by a
				// setTest edit, reads as false.
				return sum == 1;
			}
			set
			{
				if (value)
				{
					this.distributeNumber(1, -20, 20, false);
					this.updateSecure();
				}
				else
				{
					this.distributeNumber(0, -20, 20, false);
					this.updateSecure();
				}
			}
		}

		/// <summary>
		/// Every share is multiplied by the same constant, so the result is hashSeed plus 104729
		/// times the share sum, with wraparound. It therefore depends on the value and the
		/// per-instance seed, not on how the shares were split.
		/// </summary>
		public override int GetHashCode()
		{
			int hash = this.hashSeed;
			int i = 0;
			int length = this.numbers.Length;
			while (i < length)
			{
				hash += this.numbers[i] * 104729;
				i++;
			}
			return hash;
		}

		public override string ToString()
		{
			return this.Value.ToString();
		}

		public override TypeCode GetTypeCode()
		{
			return TypeCode.Boolean;
		}

		public override bool Equals(object obj)
		{
			IConvertible convertible = obj as IConvertible;
			// Compares by value with anything Convert.ToBoolean accepts; anything else gives false.
			try
			{
				return convertible != null && this.Value == Convert.ToBoolean(convertible);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void setTest(int index, int value)
		{
			this.numbers[index] = value;
		}

		/// <summary>
		/// All shares except the last come from random.Next(tokenMin, tokenMax), and the last takes
		/// the remainder, so the shares sum to value, or to -value when negative is set. Example
		/// with three shares and value 1: draws 7 and -12 leave a last share of 6, and 7 - 12 + 6 =
		/// 1.
		/// </summary>
		private void distributeNumber(int value, int tokenMin, int tokenMax, bool negative)
		{
			int remainder = value;
			int length = this.numbers.Length;
			for (int i = 0; i < length - 1; i++)
			{
				int share = random.Next(tokenMin, tokenMax);
				if (negative)
				{
					this.numbers[i] = -share;
				}
				else
				{
					this.numbers[i] = share;
				}
				remainder -= share;
			}
			if (negative)
			{
				this.numbers[length - 1] = -remainder;
				return;
			}
			this.numbers[length - 1] = remainder;
		}

		private int[] numbers;

		private int hashSeed;
	}

}
